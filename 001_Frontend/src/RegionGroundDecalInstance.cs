/*
 * Holds the settings for one region ground decal draw: decal and cloud textures, the world-to-clip
 * matrix and the cloud scale values. Its Update hands this state to the factory, which derives
 * shader flags from it, then picks, builds or reuses a program and binds the textures and
 * uniforms. The factory's revision counter and the cached program let repeated updates skip the
 * lookup until the factory is reset.
 */
using SyraLin.Display;
using SyraLin.Display.OpenGLES2;
using PipelineConfig = SyraLin.Display.OpenGLES2.PipelineConfig;
using SyraLin.Display.Pipeline;
using SyraLin.Math;

public class RegionGroundDecalInstance : PipelineConfig.Instance, IRegionGroundDecal
{
    public RegionGroundDecalInstance(RegionGroundDecalFactory factory) : base(factory) {}

    #region IRegionGroundDecal Variables

    private ITexture m_DecalMap;
    private ITexture m_CloudMap;
    private Matrix m_WorldToClip;
    private Vector4 m_CloudTextureScaleAndOffset;
    private Vector2 m_CloudParameter;

    #endregion

    #region externaly uses variables

    public ITexture DecalMap { set { m_DecalMap = value; } get { return m_DecalMap; } }
    public ITexture CloudMap { set { m_CloudMap = value; } get { return m_CloudMap; } }

    /// <summary>
    /// Slot numbers match the factory's GetParameterSlot: 0 is WorldToClip, 1 is
    /// CloudTextureScaleAndOffset and 2 is CloudParameter; other slots are ignored. The value must
    /// box the matching type or the cast throws.
    /// </summary>
    public override void SetParameter(int slot, object value)
    {
        switch (slot)
        {
            case 0:
                m_WorldToClip = (Matrix)value;
                break;
            case 1:
                m_CloudTextureScaleAndOffset   = (Vector4)value;
                break;
            case 2:
                m_CloudParameter              = (Vector2)value;
                break;            
        }
    }

    #endregion

    #region internaly variables

    /// <summary>
    /// Written by the factory's Update. uint.MaxValue marks no cached variant, and a revision that
    /// differs from the factory's after Reset also forces a fresh lookup.
    /// </summary>
    internal RegionGroundDecalFactory.ProgramInformation m_CurrentProgram;
    internal int m_Revision = 0;
    internal uint m_CurrentProgrammVariant = uint.MaxValue;

    #endregion

    public override bool Update()
    {
        return ((RegionGroundDecalFactory)m_Factory).Update(this);
    }

    #region IRegionGroundDecal variable access

    public Matrix WorldToClip { set { m_WorldToClip = value; } get { return m_WorldToClip; } }
    public Vector4 CloudTextureScaleAndOffset { set { m_CloudTextureScaleAndOffset = value; } get { return m_CloudTextureScaleAndOffset; } }
    public Vector2 CloudParameter { set { m_CloudParameter = value; } get { return m_CloudParameter; } }

    #endregion

    #region calculated variables / Update() boolean conditions

    /// <summary>
    /// Both flags test the same cloud texture, so the vertex and pixel stages agree on whether the
    /// cloud coordinates are passed.
    /// </summary>
    internal uint PSSHOWCLOUDS
    {
        get { return CloudMap != null ? 1u : 0u; }
    }

    internal uint VSSHOWCLOUDS
    {
        get { return CloudMap != null ? 1u : 0u; }
    }

    internal uint VSUSEINVARIANT
    {
        get { return Factory.Device.SupportsPositionInvariance ? 1u : 0u; }
    }
    internal uint DECALMAPALPHA
    {
        get { return HasSeperatedAlpha(m_DecalMap) ? 1u : 0u; }
    }
    #endregion

    #region build-in factory and instanmce construction
    public void CopyFrom(IRegionGroundDecal source)
    {
        DecalMap = source.DecalMap;
        CloudMap = source.CloudMap;
        WorldToClip = source.WorldToClip;
        CloudTextureScaleAndOffset = source.CloudTextureScaleAndOffset;
        CloudParameter = source.CloudParameter;
    }
    #endregion
}
