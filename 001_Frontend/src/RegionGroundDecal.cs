/*
 * Material for the "RegionGroundDecal" pipeline with one decal texture. In the COLOR pass, Apply
 * sets WorldToClip and the cloud values from instance data and binds the pipeline, leaving fog and
 * shadow unset. The decal texture comes from a path load or from SetTexture, and both end in
 * TextureLoaded. Clone uses the stored path or texture to set the decal on the copy.
 */
using SyraLin.Display;
using SyraLin.Draw;
using SyraLin.Math;

// ReSharper disable RedundantCast
public class RegionGroundDecal : IMaterial
{
 private ITexture m_DecalMap;
 private string m_DecalMapPath;
 private IRegionGroundDecal m_COLORPipeline;

 public RegionGroundDecal(IDevice device)
 {
  m_COLORPipeline = (IRegionGroundDecal)device.CreatePipelineConfiguration("RegionGroundDecal");
 }

 public bool Apply(uint renderPass, IDeviceContext deviceContext, IInstanceData[] instanceData, CoordinateSystem position)
 {
  switch (renderPass)
  {
   case 0x91028A59: // COLOR
    m_COLORPipeline.WorldToClip = GetInstanceValue(instanceData, 0x9C2DDEDF, Matrix.Identity);
    m_COLORPipeline.CloudMap = GetInstanceValue<ITexture>(instanceData, 0xA653BBDB, null);
    m_COLORPipeline.CloudParameter = GetInstanceValue<Vector2>(instanceData, 0x3BFA6697, Vector2.Zero);
    m_COLORPipeline.CloudTextureScaleAndOffset = GetInstanceValue<Vector4>(instanceData, 0xBDCF28E4, Vector4.Zero);
    deviceContext.SetPipelineConfiguration(m_COLORPipeline);
    return true;
  }

  return false;
 }

 public void SetDecalMap(ResourceManager resManager, string path)
 {
  // A repeated path returns early, so the texture loads only when the path changes.
  if (path == m_DecalMapPath)
   return;
  m_DecalMapPath = path;
  resManager.LoadTexture(path, TextureLoaded, 0);
 }

 public void SetTexture(int slot, ITexture texture)
 {
  if (slot != 0) return;

  // Clearing the path lets a later SetDecalMap with the former path load again.
  m_DecalMapPath = string.Empty;
  TextureLoaded(texture, 0);
 }
 
 /// <summary>
 /// Accepts no tags and stores nothing.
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
  var m = new RegionGroundDecal(manager.Device);
  // Copying settings first and setting the texture afterwards keeps the copy's DecalMap field and
  // its pipeline in step.
  m.m_COLORPipeline.CopyFrom(m_COLORPipeline);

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
  m_COLORPipeline.DecalMap = texture;
 }

 /// <summary>
 /// Scans backwards and skips nulls; the last entry with the tag wins, otherwise defaultValue is
 /// returned.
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

public class RegionGroundDecalMaterialFactory : IMaterialFactory
{
 public IMaterial Create(IDevice device)
 {
  return new RegionGroundDecal(device);
 }

 public string Name
 {
  get { return "RegionGroundDecal"; }
 }
}
