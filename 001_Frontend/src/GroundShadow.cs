/*
 * Material for the "GroundShadow" pipeline that draws only in the SHADOW pass, where it sets
 * WorldToClip from instance data and binds the pipeline. A decal texture arrives either by path or
 * directly, as in the decal materials. Clone copies the pipeline settings and then restores that
 * texture.
 */
using SyraLin.Display;
using SyraLin.Draw;
using SyraLin.Math;

// ReSharper disable RedundantCast
public class GroundShadow : IMaterial
{
 private ITexture m_DecalMap;
 private string m_DecalMapPath;
 private IGroundShadow m_SHADOWPipeline;

 public GroundShadow(IDevice device)
 {
  m_SHADOWPipeline = (IGroundShadow)device.CreatePipelineConfiguration("GroundShadow");
 }

 public bool Apply(uint renderPass, IDeviceContext deviceContext, IInstanceData[] instanceData, CoordinateSystem position)
 {
  switch (renderPass)
  {
   // Other passes, including COLOR, return false.
   case 0x858E45AB: // SHADOW
    m_SHADOWPipeline.WorldToClip = GetInstanceValue(instanceData, 0x9C2DDEDF, Matrix.Identity);
    deviceContext.SetPipelineConfiguration(m_SHADOWPipeline);
    return true;
  }

  return false;
 }

 public void SetDecalMap(ResourceManager resManager, string path)
 {
  if (path == m_DecalMapPath)
   return;
  m_DecalMapPath = path;
  resManager.LoadTexture(path, TextureLoaded, 0);
 }

 public void SetTexture(int slot, ITexture texture)
 {
  if (slot != 0) return;

  m_DecalMapPath = string.Empty;
  TextureLoaded(texture, 0);
 }
 
 /// <summary>
 /// No tags are handled, so every value is ignored.
 /// </summary>
 public void SetByHashId(uint tag, object value)
 {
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
  var m = new GroundShadow(manager.Device);
  m.m_SHADOWPipeline.CopyFrom(m_SHADOWPipeline);

  // An empty path falls back to sharing the texture object directly.
  if (!string.IsNullOrEmpty(m_DecalMapPath))
   m.SetDecalMap(manager, m_DecalMapPath);
  else if (m_DecalMap != null)
   m.SetTexture(0, m_DecalMap);
  return m;
 }

 public void TextureLoaded(ITexture texture, object context)
 {
  if ((int)context != 0) return;
  m_DecalMap = texture;
  m_SHADOWPipeline.DecalMap = texture;
 }

 /// <summary>
 /// Searches instance data from the end and skips null entries; identity is returned for
 /// WorldToClip when no entry has the tag.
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

public class GroundShadowMaterialFactory : IMaterialFactory
{
 public IMaterial Create(IDevice device)
 {
  return new GroundShadow(device);
 }

 public string Name
 {
  get { return "GroundShadow"; }
 }
}
