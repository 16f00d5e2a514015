/*
 * Material for the "GroundDecal" pipeline with one decal texture. A path load and a direct texture
 * both end in TextureLoaded. For the COLOR pass, Apply fills the WorldToClip, fog, cloud and
 * shadow values from instance data, and Clone copies the settings and then restores the texture.
 */
using SyraLin.Display;
using SyraLin.Draw;
using SyraLin.Math;

// ReSharper disable RedundantCast
public class GroundDecal : IMaterial
{
 private ITexture m_DecalMap;
 private string m_DecalMapPath;
 private IGroundDecal m_COLORPipeline;

 public GroundDecal(IDevice device)
 {
  m_COLORPipeline = (IGroundDecal)device.CreatePipelineConfiguration("GroundDecal");
 }

 public bool Apply(uint renderPass, IDeviceContext deviceContext, IInstanceData[] instanceData, CoordinateSystem position)
 {
  switch (renderPass)
  {
   // No ObjectToWorld is set here, so the position argument goes unused.
   case 0x91028A59: // COLOR
    m_COLORPipeline.WorldToClip = GetInstanceValue(instanceData, 0x9C2DDEDF, Matrix.Identity);
    m_COLORPipeline.FogParameter = GetInstanceValue<Vector2>(instanceData, 0x1AF3AE95, Vector2.Zero);
    m_COLORPipeline.FogColor = GetInstanceValue<Vector3>(instanceData, 0x836A871D, Vector3.Zero);
    m_COLORPipeline.FogMap = GetInstanceValue<ITexture>(instanceData, 0x81F152BD, null);
    m_COLORPipeline.CloudMap = GetInstanceValue<ITexture>(instanceData, 0xA653BBDB, null);
    m_COLORPipeline.CloudParameter = GetInstanceValue<Vector2>(instanceData, 0x3BFA6697, Vector2.Zero);
    m_COLORPipeline.CloudTextureScaleAndOffset = GetInstanceValue<Vector4>(instanceData, 0xBDCF28E4, Vector4.Zero);
    m_COLORPipeline.ShadowMap = GetInstanceValue<ITexture>(instanceData, 0xA95795FE, null);
    m_COLORPipeline.ShadowParameter = GetInstanceValue<Vector4>(instanceData, 0x9654B31D, Vector4.Zero);
    deviceContext.SetPipelineConfiguration(m_COLORPipeline);
    return true;
  }

  return false;
 }

 public void SetDecalMap(ResourceManager resManager, string path)
 {
  // Passing the current path again skips the load.
  if (path == m_DecalMapPath)
   return;
  m_DecalMapPath = path;
  resManager.LoadTexture(path, TextureLoaded, 0);
 }

 public bool Shadows
 {
  set { m_COLORPipeline.Shadows = value; }
 }
 
 public void SetTexture(int slot, ITexture texture)
 {
  // Only slot 0 exists; any other slot is ignored.
  if (slot != 0) return;

  m_DecalMapPath = string.Empty;
  TextureLoaded(texture, 0);
 }

 public void SetByHashId(uint tag, object value)
 {
  // Only the Shadows tag is handled, and its value must be a bool or the cast throws.
  switch (tag) 
  {
   case 0x9119DC60: // Shadows
    Shadows = (bool)value;
    break;
  }
 }
 
 public int GetTextureSlotByHash(uint tag)
 {
  switch (tag)
  {
   case 0x1E182EC7: return 0; // DecalMap
  }
  return -1;
 }

 public IMaterial Clone(ResourceManager manager)
 {
  var m = new GroundDecal(manager.Device);
  m.m_COLORPipeline.CopyFrom(m_COLORPipeline);

  // An empty path means the texture was set directly, so the copy shares that texture object
  // rather than loading it.
  if (!string.IsNullOrEmpty(m_DecalMapPath))
   m.SetDecalMap(manager, m_DecalMapPath);
  else if (m_DecalMap != null)
   m.SetTexture(0, m_DecalMap);
  return m;
 }

 public void TextureLoaded(ITexture texture, object context)
 {
  // Context 0 is the only decal slot; any other context does nothing.
  if ((int)context != 0) return;
  m_DecalMap = texture;
  m_COLORPipeline.DecalMap = texture;
 }

 /// <summary>
 /// The last non-null entry that holds the tag wins; otherwise defaultValue is returned.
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

public class GroundDecalMaterialFactory : IMaterialFactory
{
 public IMaterial Create(IDevice device)
 {
  return new GroundDecal(device);
 }

 public string Name
 {
  get { return "GroundDecal"; }
 }
}
