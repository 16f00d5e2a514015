/*
 * Material that drives the "Trail" pipeline configuration. For the color pass, Apply writes the
 * object matrix and the per-instance camera and lighting values into the pipeline, then sets it on
 * the device context. Any other pass returns false. Three texture slots (0 diffuse, 1 normal, 2
 * param) are filled either from a path through ResourceManager.LoadTexture, with the slot number
 * as context, or directly. Both routes end in TextureLoaded. The write-only properties forward to
 * the pipeline, SetByHashId routes hashed tags to them, and Clone rebuilds the whole state on a
 * new instance.
 */
using System;
using SyraLin;
using SyraLin.Base;
using SyraLin.Math;
using SyraLin.Draw;
using SyraLin.Display;
using SyraLin.Display.Pipeline;


public class Trail : IMaterial
{
    private ITexture m_Texture;
    /// <summary>
    /// Each path field stores the last requested path so that a repeated request is skipped. Null
    /// or empty means the texture was set directly, and Clone then shares the texture object
    /// instead of reloading it.
    /// </summary>
    private string m_TexturePath;
    private ITexture m_NormalTexture;
    private string m_NormalTexturePath;
    private ITexture m_ParamTexture;
    private string m_ParamTexturePath;

    /// <summary>
    /// Created once per material. Every property setter and texture assignment writes into this
    /// object.
    /// </summary>
    private ITrail m_COLORPipeline;

    public Trail(IDevice device)
    {
        // The device must return something that implements ITrail for the name "Trail", otherwise
        // the cast throws.
        m_COLORPipeline = (ITrail)device.CreatePipelineConfiguration("Trail");
    }

    public bool Apply(uint renderPass, IDeviceContext deviceContext, IInstanceData[] instanceData, CoordinateSystem position)
    {
        switch (renderPass)
        {
        // This color-pass hash is the only pass handled.
        case 0x91028A59: { // RenderPass Color
            m_COLORPipeline.ObjectToWorld = position.Matrix;
            // When no instance-data entry carries a tag, the default is used: Identity for the
            // matrix and zero vectors for the lights and camera.
            m_COLORPipeline.WorldToClip = GetInstanceValue(instanceData, 0x9C2DDEDF, Matrix.Identity);
            m_COLORPipeline.AmbientLightColor = GetInstanceValue(instanceData, 0x90444733, Vector3.Zero);
            m_COLORPipeline.DiffuseLightColor = GetInstanceValue(instanceData, 0x25FB676E, Vector3.Zero);
            m_COLORPipeline.DiffuseLightDirection = GetInstanceValue(instanceData, 0x89A98C62, Vector3.Zero);
            m_COLORPipeline.CameraPosition = GetInstanceValue(instanceData, 0xCBA46622, Vector3.Zero);
            // Set only after all values are written, so the configuration the context receives is
            // complete.
            deviceContext.SetPipelineConfiguration(m_COLORPipeline);
            return true; }
        }
        // Any other pass returns false without touching the device context.
        return false;
    }

    public void SetTexture(ResourceManager resManager, string path)
    {
        // Passing the current path again does nothing.
        if (path == m_TexturePath) return;
        m_TexturePath = path;
        // Context 0 tells TextureLoaded to fill the diffuse slot.
        resManager.LoadTexture(path, TextureLoaded, 0); // Flag = Diffuse texture
    }

    public void SetTexture(ITexture texture)
    {
        // Clearing the path makes Clone share this texture object instead of loading from a path.
        m_TexturePath = null;
        TextureLoaded(texture, 0);
    }

    public void SetNormalTexture(ResourceManager resManager, string path)
    {
        if (path == m_NormalTexturePath) return;
        m_NormalTexturePath = path;
        resManager.LoadTexture(path, TextureLoaded, 1); // Flag = Normal texture
    }

    /// <summary>
    /// Same as the diffuse overload, for slot 1.
    /// </summary>
    public void SetNormalTexture(ITexture texture)
    {
        m_NormalTexturePath = null;
        TextureLoaded(texture, 1);
    }

    public void SetParamTexture(ResourceManager resManager, string path)
    {
        if (path == m_ParamTexturePath) return;
        m_ParamTexturePath = path;
        resManager.LoadTexture(path, TextureLoaded, 2); // Flag = Param texture
    }

    /// <summary>
    /// Same as the diffuse overload, for slot 2.
    /// </summary>
    public void SetParamTexture(ITexture texture)
    {
        m_ParamTexturePath = null;
        TextureLoaded(texture, 2);
    }

    /**
     *  Custom properties
     */
    public int TextureMapping { set { m_COLORPipeline.TextureMapping = value; } }
    /// <summary>
    /// These properties are setter-only and write straight into the pipeline, so the material keeps
    /// no copy. Clone carries them over through CopyFrom.
    /// </summary>
    public int TextureClipMode { set { m_COLORPipeline.TextureClipMode = value; } }
    public int PositionOffset { set { m_COLORPipeline.PositionOffset = value; } }

    public Matrix Model { set { m_COLORPipeline.Model = value; } }
    public Matrix WorldToClip { set { m_COLORPipeline.WorldToClip = value; } }

    public Vector4 Color { set { m_COLORPipeline.Color = value; } }
    public Vector4 TextureSplits { set { m_COLORPipeline.TextureSplits = value; } }

    public BlendFunction BlendOperation { set { m_COLORPipeline.BlendOperation = value; } }
    public BlendSource SourceBlend { set { m_COLORPipeline.SourceBlend = value; } }
    public BlendSource DestinationBlend { set { m_COLORPipeline.DestinationBlend = value; } }
    public BlendSource DestinationBlendAlpha { set { m_COLORPipeline.DestinationBlendAlpha = value; } }
    public BlendSource SourceBlendAlpha { set { m_COLORPipeline.SourceBlendAlpha = value; } }

    public float TrailWidth { set { m_COLORPipeline.TrailWidth = value; } }
    public float TextureOffset { set { m_COLORPipeline.TextureOffset = value; } }

    public float RangeStart { set { m_COLORPipeline.RangeStart = value; } }
    public float RangeEnd { set { m_COLORPipeline.RangeEnd = value; } }
    public float FadeStart { set { m_COLORPipeline.FadeStart = value; } }
    public float FadeEnd { set { m_COLORPipeline.FadeEnd = value; } }

    public bool DepthWrite { set { m_COLORPipeline.DepthWrite = value; } }
    public bool DepthTestEnabled { set { m_COLORPipeline.DepthTestEnabled = value; } }

    public float AlphaTest { set { m_COLORPipeline.AlphaTest = value; } }

    public bool Light { set { m_COLORPipeline.Light = value; } }

    /// <summary>
    /// Setting the path to empty has the same effect in Clone as null. Slot numbers other than 0 to
    /// 2 are ignored.
    /// </summary>
    public void SetTexture(int slot, ITexture texture)
    {
        switch (slot)
        {
        case 0: m_TexturePath = string.Empty; TextureLoaded(texture, 0); break;
        case 1: m_NormalTexturePath = string.Empty; TextureLoaded(texture, 1); break;
        case 2: m_ParamTexturePath = string.Empty; TextureLoaded(texture, 2); break;
        }
    }
    /// <summary>
    /// The value must box exactly the listed type, because unboxing does not convert. For example,
    /// a boxed double sent for TrailWidth throws InvalidCastException. Unknown tags are ignored.
    /// </summary>
    public void SetByHashId(UInt32 tag, object value)
    {
        switch (tag)
        {
        case 0xDD74434F: { // int TextureMapping
            TextureMapping = (int)value;
            return; }
        case 0x5C5F7324: { // int TextureClipMode
            TextureClipMode = (int)value;
            return; }
        case 0x953ABF7F: { // int PositionOffset
            PositionOffset = (int)value;
            return; }
        case 0x16545DDD: { // Matrix Model
            Model = (Matrix)value;
            return; }
        case 0x9C2DDEDF: { // Matrix WorldToClip
            WorldToClip = (Matrix)value;
            return; }
        case 0xA79767ED: { // Vector4 Color
            Color = (Vector4)value;
            return; }
        case 0x875B5BEA: { // Vector4 TextureSplits
            TextureSplits = (Vector4)value;
            return; }
        case 0xF2031B72: { // BlendFunction BlendOperation
            BlendOperation = (BlendFunction)value;
            return; }
        case 0xB06F24E3: { // BlendSource SourceBlend
            SourceBlend = (BlendSource)value;
            return; }
        case 0x83E7DC7B: { // BlendSource DestinationBlend
            DestinationBlend = (BlendSource)value;
            return; }
        case 0x4FA2CC3C: { // BlendSource DestinationBlendAlpha
            DestinationBlendAlpha = (BlendSource)value;
            return; }
        case 0xF64BB1AD: { // BlendSource SourceBlendAlpha
            SourceBlendAlpha = (BlendSource)value;
            return; }
        case 0x7B805E13: { // float TrailWidth
            TrailWidth = (float)value;
            return; }
        case 0xAF5E8B59: { // float TextureOffset
            TextureOffset = (float)value;
            return; }
        case 0x5EA07879: { // float RangeStart
            RangeStart = (float)value;
            return; }
        case 0x8D040286: { // float RangeEnd
            RangeEnd = (float)value;
            return; }
        case 0xE89AB58F: { // float FadeStart
            FadeStart = (float)value;
            return; }
        case 0xDEA5393D: { // float FadeEnd
            FadeEnd = (float)value;
            return; }
        case 0x4877419E: { // bool DepthWrite
            DepthWrite = (bool)value;
            return; }
        case 0xC584E96F: { // bool DepthTestEnabled
            DepthTestEnabled = (bool)value;
            return; }
        case 0x5D30BBD1: { // float AlphaTest
            AlphaTest = (float)value;
            return; }
        case 0xAADB73F3: { // bool Light
            Light = (bool)value;
            return; }
        }
    }
    /// <summary>
    /// Returns the slot number that SetTexture(int, ITexture) expects, or -1 for an unknown tag.
    /// </summary>
    public int GetTextureSlotByHash(uint tag)
    {
        switch (tag)
        {
        case 0x4DDB34EEu: return 0;
        case 0x8C658791u: return 1;
        case 0xF4094B23u: return 2;
        }
        return -1;
    }

    /// <summary>
    /// CopyFrom copies the pipeline settings. A texture with a path is loaded again through the
    /// manager. The new instance's paths start as null, so the same-path check does not skip the
    /// load. A texture without a path is shared as the same object.
    /// </summary>
    public IMaterial Clone(ResourceManager manager)
    {
        Trail copy = new Trail(manager.Device);
        copy.m_COLORPipeline.CopyFrom(m_COLORPipeline);
        if (!String.IsNullOrEmpty(m_TexturePath)) copy.SetTexture(manager, m_TexturePath);
        else if (m_Texture != null) copy.SetTexture(0, m_Texture);
        if (!String.IsNullOrEmpty(m_NormalTexturePath)) copy.SetNormalTexture(manager, m_NormalTexturePath);
        else if (m_NormalTexture != null) copy.SetTexture(1, m_NormalTexture);
        if (!String.IsNullOrEmpty(m_ParamTexturePath)) copy.SetParamTexture(manager, m_ParamTexturePath);
        else if (m_ParamTexture != null) copy.SetTexture(2, m_ParamTexture);
        return copy;
    }

    /// <summary>
    /// The context must be a boxed int, or the cast throws. Values other than 0 to 2 are ignored.
    /// The texture is stored both in a field, for Clone, and in the pipeline.
    /// </summary>
    public void TextureLoaded(ITexture texture, object context)
    {
        switch ((int)context)
        {
        case 0: m_Texture = texture; m_COLORPipeline.Texture = texture; break;
        case 1: m_NormalTexture = texture; m_COLORPipeline.NormalTexture = texture; break;
        case 2: m_ParamTexture = texture; m_COLORPipeline.ParamTexture = texture; break;
        }
    }

    /// <summary>
    /// Scans from the last entry backwards, so later entries override earlier ones, and null
    /// entries are skipped. maxScan limits the scan to the last maxScan entries. For example, with
    /// 5 entries and maxScan 1, i is 4 and only index 4 is checked. The cast throws if the stored
    /// value is not a T.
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
