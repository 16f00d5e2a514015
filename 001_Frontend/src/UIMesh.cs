/*
 * Material that drives the "UIMesh" pipeline configuration, with the same structure as Trail. For
 * the color pass it also reads faction color, color, additive color and bone matrices from
 * instance data. Its texture slots are diffuse, normal and parameter maps. SetByHashId accepts no
 * tags, so the pipeline's other state can only come from CopyFrom in Clone.
 */
using System;
using SyraLin;
using SyraLin.Base;
using SyraLin.Math;
using SyraLin.Draw;
using SyraLin.Display;
using SyraLin.Display.Pipeline;


public class UIMesh : IMaterial
{
    private ITexture m_DiffuseMap;
    private string m_DiffuseMapPath;
    private ITexture m_NormalMap;
    private string m_NormalMapPath;
    private ITexture m_ParameterMap;
    private string m_ParameterMapPath;

    private IUIMesh m_COLORPipeline;

    public UIMesh(IDevice device)
    {
        // The device must return something that implements IUIMesh for "UIMesh", otherwise the
        // cast throws.
        m_COLORPipeline = (IUIMesh)device.CreatePipelineConfiguration("UIMesh");
    }

    public bool Apply(uint renderPass, IDeviceContext deviceContext, IInstanceData[] instanceData, CoordinateSystem position)
    {
        switch (renderPass)
        {
        case 0x91028A59: { // RenderPass Color
            m_COLORPipeline.ObjectToWorld = position.Matrix;
            m_COLORPipeline.WorldToClip = GetInstanceValue(instanceData, 0x9C2DDEDF, Matrix.Identity);
            // With no tag present, faction color is off and all color values are zero.
            m_COLORPipeline.EnableFactionColor = GetInstanceValue(instanceData, 0xFB42E17B, false);
            m_COLORPipeline.ColorFaction = GetInstanceValue(instanceData, 0x88A59085, Vector3.Zero);
            m_COLORPipeline.Color = GetInstanceValue(instanceData, 0xA79767ED, Vector4.Zero);
            m_COLORPipeline.ColorAdditive = GetInstanceValue(instanceData, 0x8BED86F9, Vector4.Zero);
            // maxScan 1 checks only the last instance-data entry. Bone matrices stored on an
            // earlier entry are not found, and null is passed. T is given explicitly because a
            // null default cannot infer it.
            m_COLORPipeline.BoneMatrices = GetInstanceValue<float[]>(instanceData, 0x387763C9, null, 1);
            m_COLORPipeline.AmbientLightColor = GetInstanceValue(instanceData, 0x90444733, Vector3.Zero);
            m_COLORPipeline.DiffuseLightColor = GetInstanceValue(instanceData, 0x25FB676E, Vector3.Zero);
            m_COLORPipeline.DiffuseLightDirection = GetInstanceValue(instanceData, 0x89A98C62, Vector3.Zero);
            m_COLORPipeline.CameraPosition = GetInstanceValue(instanceData, 0xCBA46622, Vector3.Zero);
            deviceContext.SetPipelineConfiguration(m_COLORPipeline);
            return true; }
        }
        return false;
    }
    public void SetDiffuseMap(ResourceManager resManager, string path)
    {
        // Passing the current path again does nothing. Context 0 fills the diffuse map in
        // TextureLoaded.
        if (path == m_DiffuseMapPath) return;
        m_DiffuseMapPath = path;
        resManager.LoadTexture(path, TextureLoaded, 0);
    }
    public void SetNormalMap(ResourceManager resManager, string path)
    {
        if (path == m_NormalMapPath) return;
        m_NormalMapPath = path;
        resManager.LoadTexture(path, TextureLoaded, 1);
    }
    public void SetParameterMap(ResourceManager resManager, string path)
    {
        if (path == m_ParameterMapPath) return;
        m_ParameterMapPath = path;
        resManager.LoadTexture(path, TextureLoaded, 2);
    }
    public void SetTexture(int slot, ITexture texture)
    {
        switch (slot)
        {
        // An empty path tells Clone to share this texture object instead of loading it.
        case 0: m_DiffuseMapPath = String.Empty; TextureLoaded(texture, 0); break;
        case 1: m_NormalMapPath = String.Empty; TextureLoaded(texture, 1); break;
        case 2: m_ParameterMapPath = String.Empty; TextureLoaded(texture, 2); break;
        }
    }
    /// <summary>
    /// Every tag and value is ignored.
    /// </summary>
    public void SetByHashId(UInt32 tag, object value)
    {
    }
    /// <summary>
    /// Returns the slot number for SetTexture(int, ITexture), or -1 for an unknown tag.
    /// </summary>
    public int GetTextureSlotByHash(uint tag)
    {
        switch (tag)
        {
        case 0xC73D1CA5u: return 0;
        case 0xB70C80A5u: return 1;
        case 0xA9C62945u: return 2;
        }
        return -1;
    }
    /// <summary>
    /// Reloads textures that have paths through the manager and shares those set directly. Pipeline
    /// settings come from CopyFrom.
    /// </summary>
    public IMaterial Clone(ResourceManager manager)
    {
        UIMesh copy = new UIMesh(manager.Device);
        copy.m_COLORPipeline.CopyFrom(m_COLORPipeline);
        if (!String.IsNullOrEmpty(m_DiffuseMapPath)) copy.SetDiffuseMap(manager, m_DiffuseMapPath);
        else if (m_DiffuseMap != null) copy.SetTexture(0, m_DiffuseMap);
        if (!String.IsNullOrEmpty(m_NormalMapPath)) copy.SetNormalMap(manager, m_NormalMapPath);
        else if (m_NormalMap != null) copy.SetTexture(1, m_NormalMap);
        if (!String.IsNullOrEmpty(m_ParameterMapPath)) copy.SetParameterMap(manager, m_ParameterMapPath);
        else if (m_ParameterMap != null) copy.SetTexture(2, m_ParameterMap);
        return copy;
    }
    /// <summary>
    /// The context must be a boxed int from 0 to 2, and other values are ignored.
    /// </summary>
    public void TextureLoaded(ITexture texture, object context)
    {
        switch ((int)context)
        {
        case 0: m_DiffuseMap = texture; m_COLORPipeline.DiffuseMap = texture; break;
        case 1: m_NormalMap = texture; m_COLORPipeline.NormalMap = texture; break;
        case 2: m_ParameterMap = texture; m_COLORPipeline.ParameterMap = texture; break;
        }
    }

    /// <summary>
    /// Same backward scan as Trail's: later entries win and null entries are skipped.
    /// </summary>
    private T GetInstanceValue<T>(IInstanceData[] instanceData, UInt32 tag, T defaultValue, int maxScan = int.MaxValue)
    {
        for (int i = Math.Max(0, instanceData.Length - maxScan), lastIndex = instanceData.Length - 1; i <= lastIndex; lastIndex--)
        {
            var instance = instanceData[lastIndex];
            if (instance != null)
            {
                int slot = instance.GetSlotByTag(tag);
                if (slot != -1) return (T)instance.GetValue(slot);
            }
        }
        return defaultValue;
    }

}
