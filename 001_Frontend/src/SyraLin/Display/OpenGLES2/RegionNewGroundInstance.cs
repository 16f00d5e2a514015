/*
 * Holds every input for one draw of a region ground pass: nine textures plus matrices, lighting,
 * fog, owner, border, water and FOW values. Values arrive through typed properties, through
 * SetParameter's numeric slots, or all at once from another IRegionNewGround through CopyFrom.
 * Update passes the instance to its RegionNewGroundFactory. The internal program-tracking fields
 * and the 0/1 flag properties are readable within the assembly. Each flag is derived on every read
 * from which textures are non-null and from the ShowBorders and DisableRoads switches, and each PS
 * flag has a VS twin that applies the identical test.
 */
using System;
using SyraLin.Display;
using SyraLin.Display.Pipeline;
using SyraLin.Math;
using OpenTK.Graphics.ES20;

namespace SyraLin.Display.OpenGLES2
{
  public class RegionNewGroundInstance : PipelineConfig.Instance, IRegionNewGround, IPipelineConfiguration
  {
    /// <summary>
    /// The nine textures have no SetParameter slot, so they change only through their properties or
    /// CopyFrom.
    /// </summary>
    private ITexture m_DiffuseMap;
    /// <summary>
    /// A null OwnerMap forces SHOWOWNER, SHOWBORDER and their VS twins to 0, whatever ShowBorders
    /// holds.
    /// </summary>
    private ITexture m_OwnerMap;
    /// <summary>
    /// No flag below tests BorderMap or BorderHistoryMap, so SHOWBORDER can be 1 while either is
    /// null.
    /// </summary>
    private ITexture m_BorderMap;
    private ITexture m_BorderHistoryMap;
    /// <summary>
    /// A null CloudMap turns PSSHOWCLOUDS and VSSHOWCLOUDS to 0.
    /// </summary>
    private ITexture m_CloudMap;
    /// <summary>
    /// FOWMaskMap, WaterMap and WaterColorMap, like the border maps, feed no flag in this class.
    /// </summary>
    private ITexture m_FOWMaskMap;
    private ITexture m_WaterMap;
    private ITexture m_WaterColorMap;
    /// <summary>
    /// RoadsMap is read twice: its presence gates both roads flags, and HasSeperatedAlpha on it
    /// decides ROADSMAPALPHA.
    /// </summary>
    private ITexture m_RoadsMap;

    /// <summary>
    /// The fields from here down to m_DisableRoads are SetParameter slots 0 to 22, in declaration
    /// order.
    /// </summary>
    private SyraLin.Math.Matrix m_ObjectToWorld;

    private SyraLin.Math.Matrix m_WorldToClip;

    private SyraLin.Math.Vector3 m_AmbientLightColor;

    private SyraLin.Math.Vector3 m_DiffuseLightColor;

    private SyraLin.Math.Vector3 m_DiffuseLightDirection;

    private SyraLin.Math.Vector3 m_CameraPosition;

    private SyraLin.Math.Vector2 m_FogParameter;

    private SyraLin.Math.Vector3 m_FogColor;

    private SyraLin.Math.Vector4 m_OwnerSamplePositions;

    private float m_OwnerSampleOffset;

    private float m_BorderBlendFactor;

    private float m_StepHeight;

    /// <summary>
    /// Slot 12, which affects SHOWBORDER only while OwnerMap is non-null.
    /// </summary>
    private bool m_ShowBorders;

    private float m_MinOwnerTint;

    private SyraLin.Math.Vector4 m_GroundTextureScaleAndOffset;

    private SyraLin.Math.Vector4 m_CloudTextureScaleAndOffset;

    private SyraLin.Math.Vector4 m_WaterTextureScaleAndOffset1;

    private SyraLin.Math.Vector4 m_WaterTextureScaleAndOffset2;

    private SyraLin.Math.Vector4 m_WaterParameter1;

    private SyraLin.Math.Vector4 m_WaterParameter2;

    private SyraLin.Math.Vector2 m_FOWParameter;

    /// <summary>
    /// Slot 21 stores the caller's array reference without copying it, so later edits to its
    /// elements are visible here. A null value also passes the cast.
    /// </summary>
    private float[] m_BorderType;

    /// <summary>
    /// Slot 22; true forces both roads flags to 0 even when RoadsMap is set.
    /// </summary>
    private bool m_DisableRoads;

    /// <summary>
    /// Update later casts m_Factory back to RegionNewGroundFactory, so the factory given here is
    /// the one whose Update runs for this instance.
    /// </summary>
    public RegionNewGroundInstance(RegionNewGroundFactory factory) : base((PipelineConfig.Factory)factory)
    {
    }

    public ITexture DiffuseMap
    {
      get
      {
        return this.m_DiffuseMap;
      }

      set
      {
        this.m_DiffuseMap = value;
      }
    }

    public ITexture OwnerMap
    {
      get
      {
        return this.m_OwnerMap;
      }

      set
      {
        this.m_OwnerMap = value;
      }
    }

    public ITexture BorderMap
    {
      get
      {
        return this.m_BorderMap;
      }

      set
      {
        this.m_BorderMap = value;
      }
    }

    public ITexture BorderHistoryMap
    {
      get
      {
        return this.m_BorderHistoryMap;
      }

      set
      {
        this.m_BorderHistoryMap = value;
      }
    }

    public ITexture CloudMap
    {
      get
      {
        return this.m_CloudMap;
      }

      set
      {
        this.m_CloudMap = value;
      }
    }

    public ITexture FOWMaskMap
    {
      get
      {
        return this.m_FOWMaskMap;
      }

      set
      {
        this.m_FOWMaskMap = value;
      }
    }

    public ITexture WaterMap
    {
      get
      {
        return this.m_WaterMap;
      }

      set
      {
        this.m_WaterMap = value;
      }
    }

    public ITexture WaterColorMap
    {
      get
      {
        return this.m_WaterColorMap;
      }

      set
      {
        this.m_WaterColorMap = value;
      }
    }

    public ITexture RoadsMap
    {
      get
      {
        return this.m_RoadsMap;
      }

      set
      {
        this.m_RoadsMap = value;
      }
    }

    /// <summary>
    /// Each slot is unboxed to its exact field type. A boxed double sent to float slot 9, or an int
    /// sent to bool slot 12, throws InvalidCastException, and a null sent to any value-type slot
    /// throws NullReferenceException. A slot outside 0 to 22 matches no case and is ignored without
    /// error.
    /// </summary>
    public override void SetParameter(int slot, object value)
    {
      switch (slot)
      {
        case 0: this.m_ObjectToWorld = (SyraLin.Math.Matrix)value; break;
        case 1: this.m_WorldToClip = (SyraLin.Math.Matrix)value; break;
        case 2: this.m_AmbientLightColor = (SyraLin.Math.Vector3)value; break;
        case 3: this.m_DiffuseLightColor = (SyraLin.Math.Vector3)value; break;
        case 4: this.m_DiffuseLightDirection = (SyraLin.Math.Vector3)value; break;
        case 5: this.m_CameraPosition = (SyraLin.Math.Vector3)value; break;
        case 6: this.m_FogParameter = (SyraLin.Math.Vector2)value; break;
        case 7: this.m_FogColor = (SyraLin.Math.Vector3)value; break;
        case 8: this.m_OwnerSamplePositions = (SyraLin.Math.Vector4)value; break;
        case 9: this.m_OwnerSampleOffset = (float)value; break;
        case 10: this.m_BorderBlendFactor = (float)value; break;
        case 11: this.m_StepHeight = (float)value; break;
        case 12: this.m_ShowBorders = (bool)value; break;
        case 13: this.m_MinOwnerTint = (float)value; break;
        case 14: this.m_GroundTextureScaleAndOffset = (SyraLin.Math.Vector4)value; break;
        case 15: this.m_CloudTextureScaleAndOffset = (SyraLin.Math.Vector4)value; break;
        case 16: this.m_WaterTextureScaleAndOffset1 = (SyraLin.Math.Vector4)value; break;
        case 17: this.m_WaterTextureScaleAndOffset2 = (SyraLin.Math.Vector4)value; break;
        case 18: this.m_WaterParameter1 = (SyraLin.Math.Vector4)value; break;
        case 19: this.m_WaterParameter2 = (SyraLin.Math.Vector4)value; break;
        case 20: this.m_FOWParameter = (SyraLin.Math.Vector2)value; break;
        case 21: this.m_BorderType = (float[])value; break;
        case 22: this.m_DisableRoads = (bool)value; break;
      }
    }

    /// <summary>
    /// The result is whatever RegionNewGroundFactory.Update returns for this instance. This method
    /// adds no logic of its own.
    /// </summary>
    public override bool Update()
    {
      return ((RegionNewGroundFactory)m_Factory).Update(this);
    }

    /// <summary>
    /// These three fields are not copied by CopyFrom, so a copied instance keeps its own program
    /// tracking.
    /// </summary>
    internal RegionNewGroundFactory.ProgramInformation m_CurrentProgram;

    internal int m_Revision;

    /// <summary>
    /// Starts at uint.MaxValue, the same sentinel that RegionTextFactory.Update treats as "no
    /// variant chosen yet".
    /// </summary>
    internal uint m_CurrentProgrammVariant = uint.MaxValue;

    public SyraLin.Math.Matrix ObjectToWorld
    {
      get
      {
        return this.m_ObjectToWorld;
      }

      set
      {
        this.m_ObjectToWorld = value;
      }
    }

    public SyraLin.Math.Matrix WorldToClip
    {
      get
      {
        return this.m_WorldToClip;
      }

      set
      {
        this.m_WorldToClip = value;
      }
    }

    public SyraLin.Math.Vector3 AmbientLightColor
    {
      get
      {
        return this.m_AmbientLightColor;
      }

      set
      {
        this.m_AmbientLightColor = value;
      }
    }

    public SyraLin.Math.Vector3 DiffuseLightColor
    {
      get
      {
        return this.m_DiffuseLightColor;
      }

      set
      {
        this.m_DiffuseLightColor = value;
      }
    }

    public SyraLin.Math.Vector3 DiffuseLightDirection
    {
      get
      {
        return this.m_DiffuseLightDirection;
      }

      set
      {
        this.m_DiffuseLightDirection = value;
      }
    }

    public SyraLin.Math.Vector3 CameraPosition
    {
      get
      {
        return this.m_CameraPosition;
      }

      set
      {
        this.m_CameraPosition = value;
      }
    }

    public SyraLin.Math.Vector2 FogParameter
    {
      get
      {
        return this.m_FogParameter;
      }

      set
      {
        this.m_FogParameter = value;
      }
    }

    public SyraLin.Math.Vector3 FogColor
    {
      get
      {
        return this.m_FogColor;
      }

      set
      {
        this.m_FogColor = value;
      }
    }

    public SyraLin.Math.Vector4 OwnerSamplePositions
    {
      get
      {
        return this.m_OwnerSamplePositions;
      }

      set
      {
        this.m_OwnerSamplePositions = value;
      }
    }

    public float OwnerSampleOffset
    {
      get
      {
        return this.m_OwnerSampleOffset;
      }

      set
      {
        this.m_OwnerSampleOffset = value;
      }
    }

    public float BorderBlendFactor
    {
      get
      {
        return this.m_BorderBlendFactor;
      }

      set
      {
        this.m_BorderBlendFactor = value;
      }
    }

    public float StepHeight
    {
      get
      {
        return this.m_StepHeight;
      }

      set
      {
        this.m_StepHeight = value;
      }
    }

    public bool ShowBorders
    {
      get
      {
        return this.m_ShowBorders;
      }

      set
      {
        this.m_ShowBorders = value;
      }
    }

    public float MinOwnerTint
    {
      get
      {
        return this.m_MinOwnerTint;
      }

      set
      {
        this.m_MinOwnerTint = value;
      }
    }

    public SyraLin.Math.Vector4 GroundTextureScaleAndOffset
    {
      get
      {
        return this.m_GroundTextureScaleAndOffset;
      }

      set
      {
        this.m_GroundTextureScaleAndOffset = value;
      }
    }

    public SyraLin.Math.Vector4 CloudTextureScaleAndOffset
    {
      get
      {
        return this.m_CloudTextureScaleAndOffset;
      }

      set
      {
        this.m_CloudTextureScaleAndOffset = value;
      }
    }

    public SyraLin.Math.Vector4 WaterTextureScaleAndOffset1
    {
      get
      {
        return this.m_WaterTextureScaleAndOffset1;
      }

      set
      {
        this.m_WaterTextureScaleAndOffset1 = value;
      }
    }

    public SyraLin.Math.Vector4 WaterTextureScaleAndOffset2
    {
      get
      {
        return this.m_WaterTextureScaleAndOffset2;
      }

      set
      {
        this.m_WaterTextureScaleAndOffset2 = value;
      }
    }

    public SyraLin.Math.Vector4 WaterParameter1
    {
      get
      {
        return this.m_WaterParameter1;
      }

      set
      {
        this.m_WaterParameter1 = value;
      }
    }

    public SyraLin.Math.Vector4 WaterParameter2
    {
      get
      {
        return this.m_WaterParameter2;
      }

      set
      {
        this.m_WaterParameter2 = value;
      }
    }

    public SyraLin.Math.Vector2 FOWParameter
    {
      get
      {
        return this.m_FOWParameter;
      }

      set
      {
        this.m_FOWParameter = value;
      }
    }

    public float[] BorderType
    {
      get
      {
        return this.m_BorderType;
      }

      set
      {
        this.m_BorderType = value;
      }
    }

    public bool DisableRoads
    {
      get
      {
        return this.m_DisableRoads;
      }

      set
      {
        this.m_DisableRoads = value;
      }
    }

    /// <summary>
    /// Returns 1 exactly when OwnerMap is non-null, and 0 otherwise.
    /// </summary>
    internal uint SHOWOWNER
    {
      get
      {
        if (this.OwnerMap != null) {
          return 1;
        }
        return 0;
      }
    }

    /// <summary>
    /// Needs both OwnerMap and ShowBorders. For example, OwnerMap set with ShowBorders false gives
    /// 0, and OwnerMap null with ShowBorders true also gives 0.
    /// </summary>
    internal uint SHOWBORDER
    {
      get
      {
        if ((this.OwnerMap != null && this.ShowBorders)) {
          return 1;
        }
        return 0;
      }
    }

    internal uint PSGROUNDTEXTURE
    {
      get
      {
        if (this.DiffuseMap != null) {
          return 1;
        }
        return 0;
      }
    }

    internal uint PSSHOWCLOUDS
    {
      get
      {
        if (this.CloudMap != null) {
          return 1;
        }
        return 0;
      }
    }

    /// <summary>
    /// All three conditions must hold. A device whose MaxTextureCount is 8 yields 0 even with
    /// RoadsMap set and DisableRoads false, while a count of 9 yields 1.
    /// </summary>
    internal uint PSSHOWROADS
    {
      get
      {
        if ((this.RoadsMap != null && this.DisableRoads == false && (this.Factory.Device.MaxTextureCount > 8))) {
          return 1;
        }
        return 0;
      }
    }

    /// <summary>
    /// Applies the same test as SHOWOWNER, so on the same state the two return the same value.
    /// </summary>
    internal uint SHOWOWNERVS
    {
      get
      {
        if (this.OwnerMap != null) {
          return 1;
        }
        return 0;
      }
    }

    /// <summary>
    /// Applies the same test as SHOWBORDER.
    /// </summary>
    internal uint SHOWBORDERVS
    {
      get
      {
        if ((this.OwnerMap != null && this.ShowBorders)) {
          return 1;
        }
        return 0;
      }
    }

    /// <summary>
    /// Applies the same test as PSGROUNDTEXTURE: 1 when DiffuseMap is non-null.
    /// </summary>
    internal uint VSGROUNDTEXTURE
    {
      get
      {
        if (this.DiffuseMap != null) {
          return 1;
        }
        return 0;
      }
    }

    internal uint VSSHOWCLOUDS
    {
      get
      {
        if (this.CloudMap != null) {
          return 1;
        }
        return 0;
      }
    }

    /// <summary>
    /// Applies the same three-way test as PSSHOWROADS, including the MaxTextureCount above 8 check.
    /// </summary>
    internal uint VSSHOWROADS
    {
      get
      {
        if ((this.RoadsMap != null && this.DisableRoads == false && (this.Factory.Device.MaxTextureCount > 8))) {
          return 1;
        }
        return 0;
      }
    }

    /// <summary>
    /// Reads m_RoadsMap directly and is not gated by DisableRoads or the texture count, so it can
    /// be 1 while both roads flags are 0.
    /// </summary>
    internal uint ROADSMAPALPHA
    {
      get
      {
        if (HasSeperatedAlpha(m_RoadsMap) == false) {
          return 0;
        }
        return 1;
      }
    }


    /// <summary>
    /// Assigns all nine textures and all 23 slot values through the properties. The
    /// program-tracking fields are left untouched, so the copy's cached program state stays its
    /// own.
    /// </summary>
    public void CopyFrom(IRegionNewGround source)
    {
      this.DiffuseMap = source.DiffuseMap;
      this.OwnerMap = source.OwnerMap;
      this.BorderMap = source.BorderMap;
      this.BorderHistoryMap = source.BorderHistoryMap;
      this.CloudMap = source.CloudMap;
      this.FOWMaskMap = source.FOWMaskMap;
      this.WaterMap = source.WaterMap;
      this.WaterColorMap = source.WaterColorMap;
      this.RoadsMap = source.RoadsMap;
      this.ObjectToWorld = source.ObjectToWorld;
      this.WorldToClip = source.WorldToClip;
      this.AmbientLightColor = source.AmbientLightColor;
      this.DiffuseLightColor = source.DiffuseLightColor;
      this.DiffuseLightDirection = source.DiffuseLightDirection;
      this.CameraPosition = source.CameraPosition;
      this.FogParameter = source.FogParameter;
      this.FogColor = source.FogColor;
      this.OwnerSamplePositions = source.OwnerSamplePositions;
      this.OwnerSampleOffset = source.OwnerSampleOffset;
      this.BorderBlendFactor = source.BorderBlendFactor;
      this.StepHeight = source.StepHeight;
      this.ShowBorders = source.ShowBorders;
      this.MinOwnerTint = source.MinOwnerTint;
      this.GroundTextureScaleAndOffset = source.GroundTextureScaleAndOffset;
      this.CloudTextureScaleAndOffset = source.CloudTextureScaleAndOffset;
      this.WaterTextureScaleAndOffset1 = source.WaterTextureScaleAndOffset1;
      this.WaterTextureScaleAndOffset2 = source.WaterTextureScaleAndOffset2;
      this.WaterParameter1 = source.WaterParameter1;
      this.WaterParameter2 = source.WaterParameter2;
      this.FOWParameter = source.FOWParameter;
      // Shares the source's BorderType array rather than cloning it, so element changes on either
      // side show in both.
      this.BorderType = source.BorderType;
      this.DisableRoads = source.DisableRoads;
    }
  }
}
