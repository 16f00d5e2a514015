/*
 * Holds the textures and parameter values for one ground draw and hands them to its factory for
 * binding. Callers fill it through the typed properties, through SetParameter with a slot number
 * from the factory's GetParameterSlot, or through CopyFrom. Update then asks the factory to pick
 * or build the shader program for this instance's variant flags, bind the five textures to slots 0
 * to 4 and upload the uniforms. Only the factory writes the cached program, variant and revision
 * fields, and they let repeated Updates skip the program lookup.
 */
using SyraLin.Display;
using SyraLin.Math;
using SyraLin.Display.OpenGLES2;
using OpenTK.Graphics.ES20;

public class BaseGroundInstance : SyraLin.Display.OpenGLES2.PipelineConfig.Instance, IBaseGround
{
    ITexture m_DiffuseMap;
    ITexture m_LightMap;
    /// <summary>
    /// Whether this is null decides the cloud variant: PSSHOWCLOUDS and VSSHOWCLOUDS both read it,
    /// so setting or clearing it switches the program on the next Update.
    /// </summary>
    ITexture m_CloudMap;
    ITexture m_ShadowMap;
    ITexture m_FogMap;

    Matrix m_ObjectToWorld;
    Matrix m_WorldToClip;

    Vector3 m_AmbientLightColor;
    Vector3 m_DiffuseLightColor;
    Vector3 m_DiffuseLightDirection;

    Vector3 m_CameraPosition;
    Vector2 m_FogParameter;
    Vector3 m_FogColor;
    Vector3 m_LightScale;

    Vector4 m_OwnerSamplePositions;
    float m_OwnerSampleOffset;
    float m_StepHeight;
    bool m_ShowBorders;

    Vector4 m_GroundTextureScaleAndOffset;
    Vector4 m_CloudTextureScaleAndOffset;

    Vector4 m_ShadowParameter;
    Vector2 m_CloudParameter;

    /// <summary>
    /// The program chosen on the last Update; it is reused while the computed variant equals
    /// m_CurrentProgrammVariant and the revision still matches the factory's.
    /// </summary>
    internal BaseGroundFactory.ProgramInformation m_CurrentProgram;
    /// <summary>
    /// uint.MaxValue never equals a real variant, whose largest value is (3 &lt;&lt; 16) | 1 =
    /// 196609, so the first Update always looks the program up in the factory.
    /// </summary>
    internal uint m_CurrentProgrammVariant = uint.MaxValue;
    /// <summary>
    /// Compared with the factory's revision, which Reset increments after clearing its caches; on a
    /// mismatch the variant is reset to uint.MaxValue, so a program from before the reset is not
    /// reused.
    /// </summary>
    internal int m_Revision;

	public BaseGroundInstance(BaseGroundFactory factory)
        : base(factory)
    {

    }

    public ITexture DiffuseMap
    {
        get { return m_DiffuseMap; }
        set { m_DiffuseMap = value; }
    }

    public ITexture LightMap
    {
        get { return m_LightMap; }
        set { m_LightMap = value; }
    }

    public ITexture CloudMap
    {
        get { return m_CloudMap; }
        set { m_CloudMap = value; }
    }

    public ITexture ShadowMap
    {
        get { return m_ShadowMap; }
        set { m_ShadowMap = value; }
    }

    public ITexture FogMap
    {
        get { return m_FogMap; }
        set { m_FogMap = value; }
    }

    /// <summary>
    /// slot is expected to come from the factory's GetParameterSlot; a slot matching no case,
    /// including -1 for an unknown name, is ignored. value must be boxed as exactly the field's
    /// type, because an unboxing cast such as (float) on a boxed double throws
    /// InvalidCastException.
    /// </summary>
    public override void SetParameter(int slot, object value)
    {
        switch (slot)
        {
            case (int)BaseGroundParamter.ObjectToWorld:
                m_ObjectToWorld = (Matrix)value;
                break;
            case (int)BaseGroundParamter.WorldToClip:
                m_WorldToClip = (Matrix)value;
                break;
            case (int)BaseGroundParamter.AmbientLightColor:
                m_AmbientLightColor = (Vector3)value;
                break;
            case (int)BaseGroundParamter.DiffuseLightColor:
                m_DiffuseLightColor = (Vector3)value;
                break;
            case (int)BaseGroundParamter.DiffuseLightDirection:
                m_DiffuseLightDirection = (Vector3)value;
                break;
            case (int)BaseGroundParamter.CameraPosition:
                m_CameraPosition = (Vector3)value;
                break;
            case (int)BaseGroundParamter.FogParameter:
                m_FogParameter = (Vector2)value;
                break;
            case (int)BaseGroundParamter.FogColor:
                m_FogColor = (Vector3)value;
                break;
            case (int)BaseGroundParamter.LightScale:
                m_LightScale = (Vector3)value;
                break;
            case (int)BaseGroundParamter.OwnerSamplePositions:
                m_OwnerSamplePositions = (Vector4)value;
                break;
            case (int)BaseGroundParamter.OwnerSampleOffset:
                m_OwnerSampleOffset = (float)value;
                break;
            case (int)BaseGroundParamter.StepHeight:
                m_StepHeight = (float)value;
                break;
            case (int)BaseGroundParamter.ShowBorders:
                m_ShowBorders = (bool)value;
                break;
            case (int)BaseGroundParamter.GroundTextureScaleAndOffset:
                m_GroundTextureScaleAndOffset = (Vector4)value;
                break;
            case (int)BaseGroundParamter.CloudTextureScaleAndOffset:
                m_CloudTextureScaleAndOffset = (Vector4)value;
                break;
            case (int)BaseGroundParamter.ShadowParameter:
                m_ShadowParameter = (Vector4)value;
                break;
            case (int)BaseGroundParamter.CloudParameter:
                m_CloudParameter = (Vector2)value;
                break;
        }
    }

    /// <summary>
    /// Call this after setting the textures and parameters for the draw, since the factory reads
    /// them all here and binds the program, textures and uniforms on the device; it always returns
    /// true.
    /// </summary>
    public override bool Update()
    {
        return ((BaseGroundFactory)m_Factory).Update(this);
    }

    #region BaseGround Members

    public Matrix ObjectToWorld
    {
        get
        {
            return m_ObjectToWorld;
        }
        set
        {
            m_ObjectToWorld = value;
        }
    }

    public Matrix WorldToClip
    {
        get
        {
            return m_WorldToClip;
        }
        set
        {
            m_WorldToClip = value;
        }
    }

    public Vector3 AmbientLightColor
    {
        get
        {
            return m_AmbientLightColor;
        }
        set
        {
            m_AmbientLightColor = value;
        }
    }

    public Vector3 DiffuseLightColor
    {
        get
        {
            return m_DiffuseLightColor;
        }
        set
        {
            m_DiffuseLightColor = value;
        }
    }

    public Vector3 DiffuseLightDirection
    {
        get
        {
            return m_DiffuseLightDirection;
        }
        set
        {
            m_DiffuseLightDirection = value;
        }
    }

    public Vector3 CameraPosition
    {
        get
        {
            return m_CameraPosition;
        }
        set
        {
            m_CameraPosition = value;
        }
    }

    /// <summary>
    /// The vertex shader computes fog as clamp((clipZ - x) / (y - x), 0, 1) and uses it as the v
    /// coordinate into FogMap; with (10, 110), a vertex at clip z 60 gets 0.5.
    /// </summary>
    public Vector2 FogParameter
    {
        get
        {
            return m_FogParameter;
        }
        set
        {
            m_FogParameter = value;
        }
    }

    public Vector3 FogColor
    {
        get
        {
            return m_FogColor;
        }
        set
        {
            m_FogColor = value;
        }
    }

    public Vector3 LightScale
    {
        get
        {
            return m_LightScale;
        }
        set
        {
            m_LightScale = value;
        }
    }

    public Vector4 OwnerSamplePositions
    {
        get
        {
            return m_OwnerSamplePositions;
        }
        set
        {
            m_OwnerSamplePositions = value;
        }
    }

    public float OwnerSampleOffset
    {
        get
        {
            return m_OwnerSampleOffset;
        }
        set
        {
            m_OwnerSampleOffset = value;
        }
    }

    public float StepHeight
    {
        get
        {
            return m_StepHeight;
        }
        set
        {
            m_StepHeight = value;
        }
    }

    public bool ShowBorders
    {
        get
        {
            return m_ShowBorders;
        }
        set
        {
            m_ShowBorders = value;
        }
    }

    public Vector4 GroundTextureScaleAndOffset
    {
        get
        {
            return m_GroundTextureScaleAndOffset;
        }
        set
        {
            m_GroundTextureScaleAndOffset = value;
        }
    }

    /// <summary>
    /// Cloud coordinates are (world x, world z) plus xy, times zw; with xy (0, 0) and zw (0.01,
    /// 0.01), a vertex at world x 200 samples u 2. This applies only when CloudMap is set.
    /// </summary>
    public Vector4 CloudTextureScaleAndOffset
    {
        get
        {
            return m_CloudTextureScaleAndOffset;
        }
        set
        {
            m_CloudTextureScaleAndOffset = value;
        }
    }

    /// <summary>
    /// Maps world position to ShadowMap coordinates as (x * this.x + this.y, z * this.z + this.w).
    /// The summed shadow sample, clamped to 1, darkens the pixel by up to 0.5.
    /// </summary>
    public Vector4 ShadowParameter
    {
        get
        {
            return m_ShadowParameter;
        }
        set
        {
            m_ShadowParameter = value;
        }
    }

    /// <summary>
    /// Sent as cloudScaleAndOffset: the cloud sample's red channel becomes sample * x + y, so (0.5,
    /// 0.5) maps 0 to 0.5 and 1 to 1.0 as the light factor before shadows.
    /// </summary>
    public Vector2 CloudParameter
    {
        get
        {
            return m_CloudParameter;
        }
        set
        {
            m_CloudParameter = value;
        }
    }

    #endregion

    /// <summary>
    /// Both cloud flags must stay equal, because the vertex shader writes vCloudCoords only when
    /// its flag is 1 and the pixel shader reads it only when its own flag is 1.
    /// </summary>
    internal uint PSSHOWCLOUDS
    {
        get { return (CloudMap != null) ? 1U : 0U; }
    }

    internal uint VSSHOWCLOUDS
    {
        get { return (CloudMap != null) ? 1U : 0U; }
    }

    /// <summary>
    /// When the device supports it, adds the invariant gl_Position declaration to the vertex
    /// shader. The flag sits in bit 1 of the vertex key, so it also changes the variant; clouds
    /// plus invariance gives vertex key 3 and variant 196609.
    /// </summary>
    internal uint VSUSEINVARIANT
    {
        get { return Factory.Device.SupportsPositionInvariance ? 1U: 0U; }
    }

    #region IBaseGround Members

    /// <summary>
    /// Copies through the property setters, so texture references are shared with source. The
    /// program cache fields are left unchanged, and the next Update works out the variant again
    /// from the copied CloudMap.
    /// </summary>
    public void CopyFrom(IBaseGround source)
    {
        DiffuseMap = source.DiffuseMap;
        LightMap = source.LightMap;
        CloudMap = source.CloudMap;
        ShadowMap = source.ShadowMap;
        FogMap = source.FogMap;
        ObjectToWorld = source.ObjectToWorld;
        WorldToClip = source.WorldToClip;
        AmbientLightColor = source.AmbientLightColor;
        DiffuseLightColor = source.DiffuseLightColor;
        DiffuseLightDirection = source.DiffuseLightDirection;
        CameraPosition = source.CameraPosition;
        FogParameter = source.FogParameter;
        FogColor = source.FogColor;
        LightScale = source.LightScale;
        OwnerSamplePositions = source.OwnerSamplePositions;
        OwnerSampleOffset = source.OwnerSampleOffset;
        StepHeight = source.StepHeight;
        ShowBorders = source.ShowBorders;
        GroundTextureScaleAndOffset = source.GroundTextureScaleAndOffset;
        CloudTextureScaleAndOffset = source.CloudTextureScaleAndOffset;
        ShadowParameter = source.ShadowParameter;
        CloudParameter = source.CloudParameter;
    }

    #endregion

}
