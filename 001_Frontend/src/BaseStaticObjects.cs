/*
 * Wraps a "BaseStaticObjects" pipeline configuration as a material with a diffuse map and a light
 * map. Textures arrive either by path through ResourceManager.LoadTexture or directly through
 * SetTexture, and both routes end in TextureLoaded, which stores the texture in a field and in the
 * pipeline. Apply handles the COLOR pass only: it pulls per-frame values out of the instance data
 * by tag hash and binds the pipeline on the device context. Clone reads the path and texture
 * fields to rebuild the same textures on a copy.
 */
using SyraLin.Display;
using SyraLin.Draw;
using SyraLin.Math;

// ReSharper disable RedundantCast
public class BaseStaticObjects : IMaterial
{
 private ITexture m_DiffuseMap;
 private string m_DiffuseMapPath;
 private ITexture m_LightMap;
 private string m_LightMapPath;
 private IBaseStaticObjects m_COLORPipeline;

 public BaseStaticObjects(IDevice device)
 {
  m_COLORPipeline = (IBaseStaticObjects)device.CreatePipelineConfiguration("BaseStaticObjects");
 }

 public bool Apply(uint renderPass, IDeviceContext deviceContext, IInstanceData[] instanceData, CoordinateSystem position)
 {
  switch (renderPass)
  {
   // Any other pass falls through to return false without touching the pipeline.
   case 0x91028A59: // COLOR
    // A tag found in no instance data falls back to the given default: a null texture, a zero
    // vector or the identity matrix.
    m_COLORPipeline.CloudMap = GetInstanceValue<ITexture>(instanceData, 0xA653BBDB, null);
    m_COLORPipeline.FogMap = GetInstanceValue<ITexture>(instanceData, 0x81F152BD, null);
    m_COLORPipeline.CloudTextureScaleAndOffset = GetInstanceValue<Vector4>(instanceData, 0xBDCF28E4, Vector4.Zero);
    m_COLORPipeline.CloudParameter = GetInstanceValue<Vector2>(instanceData, 0x3BFA6697, Vector2.Zero);
    m_COLORPipeline.ObjectToWorld = position.Matrix;
    m_COLORPipeline.WorldToClip = GetInstanceValue(instanceData, 0x9C2DDEDF, Matrix.Identity);
    m_COLORPipeline.AmbientLightColor = GetInstanceValue<Vector3>(instanceData, 0x90444733, Vector3.Zero);
    m_COLORPipeline.DiffuseLightColor = GetInstanceValue<Vector3>(instanceData, 0x25FB676E, Vector3.Zero);
    m_COLORPipeline.DiffuseLightDirection = GetInstanceValue<Vector3>(instanceData, 0x89A98C62, Vector3.Zero);
    m_COLORPipeline.CameraPosition = GetInstanceValue<Vector3>(instanceData, 0xCBA46622, Vector3.Zero);
    m_COLORPipeline.FogParameter = GetInstanceValue<Vector2>(instanceData, 0x1AF3AE95, Vector2.Zero);
    m_COLORPipeline.FogColor = GetInstanceValue<Vector3>(instanceData, 0x836A871D, Vector3.Zero);
    m_COLORPipeline.ShadowMap = GetInstanceValue<ITexture>(instanceData, 0xA95795FE, null);
    m_COLORPipeline.ShadowParameter = GetInstanceValue<Vector4>(instanceData, 0x9654B31D, Vector4.Zero);
    deviceContext.SetPipelineConfiguration(m_COLORPipeline);
    return true;
  }

  return false;
 }

 public void SetDiffuseMap(ResourceManager resManager, string path)
 {
  // Passing the current path again skips the reload. SetTexture resets the path to empty, so a
  // later call with a real path always loads again.
  if (path == m_DiffuseMapPath)
   return;
  m_DiffuseMapPath = path;
  // Context 0 routes the loaded texture into the diffuse slot in TextureLoaded.
  resManager.LoadTexture(path, TextureLoaded, 0);
 }

 public void SetLightMap(ResourceManager resManager, string path)
 {
  if (path == m_LightMapPath)
   return;
  m_LightMapPath = path;
  resManager.LoadTexture(path, TextureLoaded, 1);
 }

 public Vector3 LightScale
 {
  set { m_COLORPipeline.LightScale = value; }
 }

 public bool DisableClouds
 {
  set { m_COLORPipeline.DisableClouds = value; }
 }

 public bool DisableFog
 {
  set { m_COLORPipeline.DisableFog = value; }
 }
 
 public Vector3 ShadowResponse
 {
  set { m_COLORPipeline.ShadowResponse = value; }
 }

 public void SetTexture(int slot, ITexture texture)
 {
  switch (slot)
  {
   case 0: // DiffuseMap
    // The empty path marks the texture as set directly, so Clone shares this texture instead of
    // loading it by path.
    m_DiffuseMapPath = string.Empty;
    TextureLoaded(texture, 0);
    break;
   case 1: // LightMap
    m_LightMapPath = string.Empty;
    TextureLoaded(texture, 1);
    break;
  }
 }

 /// <summary>
 /// Unknown tags are ignored, and a value of the wrong type throws on the cast.
 /// </summary>
 public void SetByHashId(uint tag, object value)
 {
  switch (tag)
  {
   case 0x8EADA1CD: // LightScale
    LightScale = (Vector3)value;
    break;
   case 0x9EEDEE4B: // DisableClouds
    DisableClouds = (bool)value;
    break;
   case 0xDBA768BC: // DisableFog
    DisableFog = (bool)value;
    break;
   case 0x9BDA1C4A: // ShadowResponse
    ShadowResponse = (Vector3)value;
    break;
  }
 }
 
 public int GetTextureSlotByHash(uint tag)
 {
  switch (tag)
  {
   case 0xC73D1CA5: return 0; // DiffuseMap
   case 0x09710011: return 1; // LightMap
  }
  return -1;
 }

 public IMaterial Clone(ResourceManager manager)
 {
  var m = new BaseStaticObjects(manager.Device);
  // This copies pipeline settings such as LightScale, which have no backing field here. The
  // textures are then set again so that the copy's own fields match.
  m.m_COLORPipeline.CopyFrom(m_COLORPipeline);

  if (!string.IsNullOrEmpty(m_DiffuseMapPath))
   m.SetDiffuseMap(manager, m_DiffuseMapPath);
  else if (m_DiffuseMap != null)
   m.SetTexture(0, m_DiffuseMap);

  // ReSharper disable once InvertIf
  if (!string.IsNullOrEmpty(m_LightMapPath))
   m.SetLightMap(manager, m_LightMapPath);
  else if (m_LightMap != null)
   m.SetTexture(1, m_LightMap);

  return m;
 }

 /// <summary>
 /// Context is the slot number given to LoadTexture or SetTexture; values other than 0 and 1 are
 /// ignored.
 /// </summary>
 public void TextureLoaded(ITexture texture, object context)
 {
  switch ((int)context)
  {
   case 0:
    m_DiffuseMap = texture;
    m_COLORPipeline.DiffuseMap = texture;
    break;
   case 1:
    m_LightMap = texture;
    m_COLORPipeline.LightMap = texture;
    break;
  }
 }

 /// <summary>
 /// Scans from the last entry backwards, so a later entry overrides an earlier one with the same
 /// tag, and null entries are skipped. With 5 entries and maxScan 2, i is 3 and only indices 4 and
 /// 3 are checked. The default int.MaxValue makes i clamp to 0, so every entry is searched.
 /// </summary>
 private T GetInstanceValue<T>(IInstanceData[] instanceData, uint tag, T defaultValue, int maxScan = int.MaxValue)
 {
  for (int i = System.Math.Max(0, instanceData.Length - maxScan), j = instanceData.Length - 1; j >= i; --j)
  {
   var m = instanceData[j];
   if (m == null) continue;

   int s = m.GetSlotByTag(tag);
   if (s != -1)
    return (T)m.GetValue(s);
  }

  return defaultValue;
 }
}

/// <summary>
/// Name matches the configuration name that the material passes to CreatePipelineConfiguration.
/// </summary>
public class BaseStaticObjectsMaterialFactory : IMaterialFactory
{
 public IMaterial Create(IDevice device)
 {
  return new BaseStaticObjects(device);
 }

 public string Name
 {
  get { return "BaseStaticObjects"; }
 }
}
