/*
 * Holds the drawing state of one particle instance: two textures, transforms, billboard axes,
 * texture offsets and blend, alpha and depth settings. Values arrive one slot at a time through
 * SetParameter, directly through the public properties, or all at once through CopyFrom. Update
 * casts the factory passed to the constructor back to StatefullParticleFactory and hands it this
 * instance. The internal uint properties reduce the boolean, integer and float settings to 0/1 or
 * raw unsigned values, and the internal m_CurrentProgram, m_CurrentProgrammVariant and m_Revision
 * fields sit beside them for code outside this file to read and write.
 */
using System;
using OpenTK.Graphics.ES20;
using SyraLin.Math;

using SyraLin.Display;
using SyraLin.Display.OpenGLES2.PipelineConfig;


public class StatefullParticleInstance : Instance, IStatefullParticle
{
    /// <summary>
    /// The factory is passed to the base class, and Update later reads it back from m_Factory, so
    /// it must be a StatefullParticleFactory or that cast throws.
    /// </summary>
    public StatefullParticleInstance(StatefullParticleFactory factory) : base(factory) {}

    public ITexture Texture
    { 
        get { return m_Texture; } 
        set { m_Texture = value; } 
    }

    public ITexture MaskTexture
    { 
        get { return m_MaskTexture; } 
        set { m_MaskTexture = value; } 
    }
 
    /// <summary>
    /// Each slot unboxes value to the exact type of its property, so a boxed value of another type
    /// throws InvalidCastException; a boxed double or int sent to a float slot fails, for example.
    /// A slot that matches no case is ignored without error, and every setter stores the value with
    /// no further check.
    /// </summary>
    public override void SetParameter(int slot, object value)
    {
        switch(slot)
        {
            case (int)StatefullParticleFactory.ParameterMapping.WORLD_2_VIEW_Z:
                WorldToViewZ = (Vector4)value;
                break;
 
            case (int)StatefullParticleFactory.ParameterMapping.WORLD_2_CLIP:
                WorldToClip = (Matrix)value;
                break;
 
            case (int)StatefullParticleFactory.ParameterMapping.SCALE:
                Scale = (Vector4)value;
                break;
 
            case (int)StatefullParticleFactory.ParameterMapping.COLOR:
                Color = (Vector4)value;
                break;
 
            case (int)StatefullParticleFactory.ParameterMapping.LOD_BIAS:
                LodBias = (float)value;
                break;
 
            case (int)StatefullParticleFactory.ParameterMapping.BILLBOARD_OBJECT_X_AXIS:
                BillboardObjectXAxis = (Vector3)value;
                break;
 
            case (int)StatefullParticleFactory.ParameterMapping.BILLBOARD_OBJECT_Y_AXIS:
                BillboardObjectYAxis = (Vector3)value;
                break;
 
            case (int)StatefullParticleFactory.ParameterMapping.SOFT_BILLBOARD_PARAMS:
                SoftBillboardParams = (Vector4)value;
                break;
 
            case (int)StatefullParticleFactory.ParameterMapping.DISTORTION_BILLBOARD_PARAMS:
                DistortionBillboardParams = (Vector4)value;
                break;
 
            case (int)StatefullParticleFactory.ParameterMapping.ADDITIONAL_TRANSFORM:
                AdditionalTransform = (Matrix)value;
                break;
 
            case (int)StatefullParticleFactory.ParameterMapping.PIVOT:
                Pivot = (Vector4)value;
                break;
 
            case (int)StatefullParticleFactory.ParameterMapping.OBJECT_TO_CAMERA:
                ObjectToCamera = (Vector4)value;
                break;
 
            case (int)StatefullParticleFactory.ParameterMapping.OFFSET_TO_CAMERA:
                OffsetToCamera = (float)value;
                break;
 
            case (int)StatefullParticleFactory.ParameterMapping.TEXTURE_OFFSET_ZOOM:
                TextureOffsetZoom = (Vector4)value;
                break;
 
            case (int)StatefullParticleFactory.ParameterMapping.TEXTURE_SCALE_TILING:
                TextureScaleTiling = (Vector4)value;
                break;

            case (int)StatefullParticleFactory.ParameterMapping.ALPHA_MASK:
                AlphaMask = (bool)value;
                break;

            case (int)StatefullParticleFactory.ParameterMapping.ORIENTATION_MODE:
                OrientationMode = (int)value;
                break;

            case (int)StatefullParticleFactory.ParameterMapping.CAMERA_OFFSET_MODE:
                CameraOffsetMode = (int)value;
                break;

            case (int)StatefullParticleFactory.ParameterMapping.ALPHA_TEST_REF:
                AlphaTestRef = (float)value;
                break;

            case (int)StatefullParticleFactory.ParameterMapping.BLEND_MODE:
                BlendMode = (int)value;
                break;

            case (int)StatefullParticleFactory.ParameterMapping.HIGHLIGHT_FACTOR:
                HighlightFactor = (float)value;
                break;

            case (int)StatefullParticleFactory.ParameterMapping.DEPTH_WRITE:
                DepthWrite = (bool)value;
                break;
        }
    }
 
    public override bool Update()
    {
        // A base factory that is not a StatefullParticleFactory makes this cast throw
        // InvalidCastException.
        StatefullParticleFactory factory = (StatefullParticleFactory)m_Factory;

        // The returned flag is whatever the factory's Update reports for this instance.
        return factory.Update(this); 
    }

    public Vector4 WorldToViewZ 
    { 
        get { return m_WorldToViewZ; }
        set { m_WorldToViewZ = value; }
    }

    public Matrix  WorldToClip
    { 
        get { return m_WorldToClip; }
        set { m_WorldToClip = value; }
    }

    public Vector4 Scale
    { 
        get { return m_Scale; }
        set { m_Scale = value; }
    }
     
    public Vector4 Color 
    { 
        get { return m_Color; }
        set { m_Color = value; }
    }

    public float LodBias
    { 
        get { return m_LodBias; }
        set { m_LodBias = value; }
    }

    public Vector3 BillboardObjectXAxis
    { 
        get { return m_BillboardObjectXAxis; }
        set { m_BillboardObjectXAxis = value; }
    }

    public Vector3 BillboardObjectYAxis
    { 
        get { return m_BillboardObjectYAxis; }
        set { m_BillboardObjectYAxis = value; }
    }

    public Vector4 SoftBillboardParams
    { 
        get { return m_SoftBillboardParams; }
        set { m_SoftBillboardParams = value; }
    }

    public Vector4 DistortionBillboardParams
    { 
        get { return m_DistortionBillboardParams; }
        set { m_DistortionBillboardParams = value; }
    }

    public Matrix AdditionalTransform
    { 
        get { return m_AdditionalTransform; }
        set { m_AdditionalTransform = value; }
    }

    public Vector4 Pivot
    { 
        get { return m_Pivot; }
        set { m_Pivot = value; }
    }

    public Vector4 ObjectToCamera
    { 
        get { return m_ObjectToCamera; }
        set { m_ObjectToCamera = value; }
    }

    public float OffsetToCamera
    { 
        get { return m_OffsetToCamera; }
        set { m_OffsetToCamera = value; }
    }

    public Vector4 TextureOffsetZoom
    { 
        get { return m_TextureOffsetZoom; }
        set { m_TextureOffsetZoom = value; }
    }

    public Vector4 TextureScaleTiling
    { 
        get { return m_TextureScaleTiling; }
        set { m_TextureScaleTiling = value; }
    }

    public bool AlphaMask
    {
        get { return m_AlphaMask; }
        set { m_AlphaMask = value; }
    }

    public int OrientationMode
    {
        get { return m_OrientationMode; }
        set { m_OrientationMode = value; }
    }

    public int CameraOffsetMode
    {
        get { return m_CameraOffsetMode; }
        set { m_CameraOffsetMode = value; }
    }

    public float AlphaTestRef
    {
        get { return m_AlphaTestRef; }
        set { m_AlphaTestRef = value; }
    }

    public int BlendMode
    {
        get { return m_BlendMode; }
        set { m_BlendMode = value; }
    }

    public float HighlightFactor
    {
        get { return m_HighlightFactor; }
        set { m_HighlightFactor = value; }
    }

    public bool DepthWrite
    {
        get { return m_DepthWrite; }
        set { m_DepthWrite = value; }
    }

    /// <summary>
    /// Like PS_ALPHAMASK below, this reads AlphaMask, so the two always hold the same value, 1 when
    /// true and 0 when false.
    /// </summary>
    internal uint ALPHAMASK
    {
        get { return AlphaMask ? 1u : 0u; }
    }

    internal uint ORIENTATION
    {
        // The cast runs unchecked in a default build, so a negative mode wraps: -1 becomes
        // 4294967295 rather than throwing.
        get { return (uint)OrientationMode; }
    }

    internal uint CAMERA_OFFSET_MODE
    {
        // Like ORIENTATION, a negative CameraOffsetMode wraps to a large unsigned value in an
        // unchecked context.
        get { return (uint)CameraOffsetMode; }
    }

    internal uint PS_ALPHAMASK
    {
        get { return AlphaMask ? 1u : 0u; }
    }

    internal uint ALPHATEST
    {
        // Alpha testing counts as on for any nonzero reference, negative ones included: 0.5 gives
        // 1 and 0 gives 0. The test is an exact float comparison, so a tiny value such as 1e-7
        // still gives 1.
        get { return AlphaTestRef == 0 ? 0u : 1u; }
    }

    internal uint BLENDMODE
    {
        // Same unchecked cast as ORIENTATION, so a negative BlendMode wraps to a large unsigned
        // value.
        get { return (uint)BlendMode; }
    }

    internal uint TEXTUREALPHA
    {
        // The flag is 1 when HasSeperatedAlpha reports true for the main texture; the mask texture
        // plays no part in it.
        get { return HasSeperatedAlpha(m_Texture) ? 1u : 0u; }
    }
 
    #region Variables
    ITexture m_Texture;
    ITexture m_MaskTexture;
    /// <summary>
    /// Scale and Color start as (1,1,1,1), while every other vector, matrix, float, int and bool
    /// starts at its type's zero default, so a fresh instance has AlphaTestRef 0 and ALPHATEST
    /// gives 0.
    /// </summary>
    Vector4 m_Scale = new Vector4(1, 1, 1, 1);
    Vector4 m_Color = new Vector4(1, 1, 1, 1);
    Vector4 m_WorldToViewZ;
    Matrix m_WorldToClip;
    float m_LodBias;
    Vector3 m_BillboardObjectXAxis;
    Vector3 m_BillboardObjectYAxis;
    Vector4 m_SoftBillboardParams;
    Vector4 m_DistortionBillboardParams;
    Matrix m_AdditionalTransform;
    Vector4 m_Pivot;
    Vector4 m_ObjectToCamera;
    float m_OffsetToCamera;
    Vector4 m_TextureOffsetZoom;
    Vector4 m_TextureScaleTiling;
    bool m_AlphaMask;
    int m_OrientationMode;
    int m_CameraOffsetMode;
    float m_AlphaTestRef;
    int m_BlendMode;
    float m_HighlightFactor;
    bool m_DepthWrite;
 
    /// <summary>
    /// These three internal fields belong to no public property, and SetParameter and CopyFrom
    /// never touch them.
    /// </summary>
    internal StatefullParticleFactory.ProgramInformation m_CurrentProgram;
    /// <summary>
    /// The variant starts at UInt32.MaxValue instead of the default zero.
    /// </summary>
    internal UInt32 m_CurrentProgrammVariant = UInt32.MaxValue;
    internal int m_Revision;
    #endregion

    /// <summary>
    /// Every public setting goes through its property setter, and Texture and MaskTexture receive
    /// the same references the source holds. The internal m_CurrentProgram,
    /// m_CurrentProgrammVariant and m_Revision keep this instance's own values, so a copy does not
    /// take over the source's program fields.
    /// </summary>
    public void CopyFrom(IStatefullParticle source)
    {
        this.Texture = source.Texture;
        this.MaskTexture = source.MaskTexture;
        this.WorldToViewZ = source.WorldToViewZ;
        this.WorldToClip = source.WorldToClip;
        this.Scale = source.Scale;
        this.Color = source.Color;
        this.LodBias = source.LodBias;
        this.BillboardObjectXAxis = source.BillboardObjectXAxis;
        this.BillboardObjectYAxis = source.BillboardObjectYAxis;
        this.SoftBillboardParams = source.SoftBillboardParams;
        this.DistortionBillboardParams = source.DistortionBillboardParams;
        this.AdditionalTransform = source.AdditionalTransform;
        this.Pivot = source.Pivot;
        this.ObjectToCamera = source.ObjectToCamera;
        this.OffsetToCamera = source.OffsetToCamera;
        this.TextureOffsetZoom = source.TextureOffsetZoom;
        this.TextureScaleTiling = source.TextureScaleTiling;
        this.AlphaMask = source.AlphaMask;
        this.OrientationMode = source.OrientationMode;
        this.CameraOffsetMode = source.CameraOffsetMode;
        this.AlphaTestRef = source.AlphaTestRef;
        this.BlendMode = source.BlendMode;
        this.HighlightFactor = source.HighlightFactor;
        this.DepthWrite = source.DepthWrite;
    }
}
