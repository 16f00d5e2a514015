/*
 * Holds the per-instance inputs of a UI mesh material: textures, transforms, bone matrices,
 * lighting and color values. SetParameter assigns most of them by slot number, CopyFrom takes all
 * of them from another IUIMesh, and Update hands the instance to its UIMeshFactory. The uppercase
 * flag properties turn the presence of bone matrices, a normal map or the faction-color switch
 * into numeric values.
 */
using System;
using SyraLin.Display;
using SyraLin.Math;
using SyraLin.Draw;
using SyraLin.Geometry;
using SyraLin.RemoteBridge;

public class UIMeshInstance : SyraLin.Display.OpenGLES2.PipelineConfig.Instance, IUIMesh, SyraLin.Display.IPipelineConfiguration
{
    #region Content
    private SyraLin.Display.ITexture m_DiffuseMap;
    public SyraLin.Display.ITexture DiffuseMap { get { return m_DiffuseMap; } set { m_DiffuseMap = value; } }

    private SyraLin.Display.ITexture m_ParameterMap;
    public SyraLin.Display.ITexture ParameterMap { get { return m_ParameterMap; } set { m_ParameterMap = value; } }

    private SyraLin.Display.ITexture m_NormalMap;
    public SyraLin.Display.ITexture NormalMap { get { return m_NormalMap; } set { m_NormalMap = value; } }

    private SyraLin.Math.Matrix m_ObjectToWorld;
    public SyraLin.Math.Matrix ObjectToWorld { get { return m_ObjectToWorld; } set { m_ObjectToWorld = value; } }

    SyraLin.Math.Matrix m_WorldToClip;
    public SyraLin.Math.Matrix WorldToClip { get { return m_WorldToClip; } set { m_WorldToClip = value; } }

    private float[] m_BoneMatrices;
    public float[] BoneMatrices { get { return m_BoneMatrices; } set { m_BoneMatrices = value; } }

    private SyraLin.Math.Vector3 m_AmbientLightColor;
    public SyraLin.Math.Vector3 AmbientLightColor { get { return m_AmbientLightColor; } set { m_AmbientLightColor = value; } }

    private SyraLin.Math.Vector3 m_DiffuseLightColor;
    public SyraLin.Math.Vector3 DiffuseLightColor { get { return m_DiffuseLightColor; } set { m_DiffuseLightColor = value; } }

    private SyraLin.Math.Vector3 m_DiffuseLightDirection;
    public SyraLin.Math.Vector3 DiffuseLightDirection { get { return m_DiffuseLightDirection; } set { m_DiffuseLightDirection = value; } }

    private SyraLin.Math.Vector3 m_CameraPosition;
    public SyraLin.Math.Vector3 CameraPosition { get { return m_CameraPosition; } set { m_CameraPosition = value; } }

    private bool m_EnableFactionColor;
    public bool EnableFactionColor { get { return m_EnableFactionColor; } set { m_EnableFactionColor = value; } }

    private SyraLin.Math.Vector3 m_ColorFaction;
    public SyraLin.Math.Vector3 ColorFaction { get { return m_ColorFaction; } set { m_ColorFaction = value; } }

    private SyraLin.Math.Vector4 m_Color;
    public SyraLin.Math.Vector4 Color { get { return m_Color; } set { m_Color = value; } }

    private SyraLin.Math.Vector4 m_ColorAdditive;
    public SyraLin.Math.Vector4 ColorAdditive { get { return m_ColorAdditive; } set { m_ColorAdditive = value; } }
    #endregion
    #region Material
    /// <summary>
    /// Yields 4 when a bone array is set, even an empty one, and 0 for null.
    /// </summary>
    internal uint SKINNING { get { return BoneMatrices != null ? 4u : 0u; } }
    /// <summary>
    /// Both normal-mapping flags depend only on whether NormalMap is set, so they are always equal.
    /// </summary>
    internal uint VSNORMALMAPPING { get { return NormalMap != null ? 1u : 0u; } }
    internal uint PSNORMALMAPPING { get { return NormalMap != null ? 1u : 0u; } }
    internal uint PSFACTIONCOLOR { get { return EnableFactionColor ? 1u : 0u; } }

    internal uint m_CurrentProgrammVariant = 0xffffffff;
    internal UIMeshFactory.ProgramInformation m_CurrentProgram;
    #endregion

    internal int m_Revision;

    public UIMeshInstance(UIMeshFactory factory)
        : base(factory)
    {
    }
    /// <summary>
    /// Slots 0 to 10 map to the properties in declaration order after the three textures, which
    /// have no slot; any other slot is ignored. The value must be exactly the slot's type: a wrong
    /// boxed type throws InvalidCastException, and null throws for every value-type slot, while
    /// slot 2 accepts null and turns SKINNING to 0.
    /// </summary>
    public override void SetParameter(int slot, object value)
    {
        switch (slot)
        {
            case 0: ObjectToWorld = (SyraLin.Math.Matrix)value; break;
            case 1: WorldToClip = (SyraLin.Math.Matrix)value; break;
            case 2: BoneMatrices = (float[])value; break;
            case 3: AmbientLightColor = (SyraLin.Math.Vector3)value; break;
            case 4: DiffuseLightColor = (SyraLin.Math.Vector3)value; break;
            case 5: DiffuseLightDirection = (SyraLin.Math.Vector3)value; break;
            case 6: CameraPosition = (SyraLin.Math.Vector3)value; break;
            case 7: EnableFactionColor = (bool)value; break;
            case 8: ColorFaction = (SyraLin.Math.Vector3)value; break;
            case 9: Color = (SyraLin.Math.Vector4)value; break;
            case 10: ColorAdditive = (SyraLin.Math.Vector4)value; break;
        }
    }
    /// <summary>
    /// Returns whatever the factory's Update reports for this instance; m_Factory must be a
    /// UIMeshFactory or the cast throws.
    /// </summary>
    public override bool Update()
    {
        return ((UIMeshFactory)m_Factory).Update(this);
    }

    /// <summary>
    /// Textures and the bone array are copied by reference, so both instances share the same float
    /// array afterward. m_Revision and the current program fields are not copied.
    /// </summary>
    public void CopyFrom(IUIMesh source)
    {
        DiffuseMap = source.DiffuseMap;
        ParameterMap = source.ParameterMap;
        NormalMap = source.NormalMap;

        ObjectToWorld = source.ObjectToWorld; 
        WorldToClip = source.WorldToClip;
        BoneMatrices = source.BoneMatrices;
        AmbientLightColor = source.AmbientLightColor;
        DiffuseLightColor = source.DiffuseLightColor;
        DiffuseLightDirection = source.DiffuseLightDirection;
        CameraPosition = source.CameraPosition;
        EnableFactionColor = source.EnableFactionColor;
        ColorFaction = source.ColorFaction;
        Color = source.Color;
        ColorAdditive = source.ColorAdditive;
    }
}
