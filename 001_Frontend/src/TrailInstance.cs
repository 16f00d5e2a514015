/*
 * Holds the per-draw settings of a trail render configuration for the OpenGL ES 2 pipeline and
 * hands them to its TrailFactory. Values arrive either by slot number through SetParameter or
 * through the ITrail properties; both write the same fields, so the last write wins whichever
 * route it took. CopyFrom clones another ITrail's settings in one call. The upper-case internal
 * uint properties reduce these settings to 0/1 flags or mode numbers. Update passes the whole
 * instance to TrailFactory.Update and returns its answer.
 */
using ES2 = OpenTK.Graphics.ES20;
using SyraLin.Display;
using SyraLin.Display.OpenGLES2;
using SyraLin.Display.Pipeline;
using SyraLin.Math;

public class TrailInstance : global::SyraLin.Display.OpenGLES2.PipelineConfig.Instance, ITrail
{
	#region Fields
	private ITexture m_Texture = null;
	private ITexture m_NormalTexture = null;
	private ITexture m_ParamTexture = null;
	private Matrix m_Model;
	private Matrix m_ObjectToWorld;
	private Matrix m_WorldToClip;
	private int m_TextureMapping;
	/// <summary>
	/// Color is the only setting with a non-default start value, opaque white (1,1,1,1); every
	/// other field starts at its type's default (zero, false or null) until set.
	/// </summary>
	private Vector4 m_Color = new Vector4( 1, 1, 1, 1 );
	private Vector4 m_TextureSplits;
	private int m_TextureClipMode;
	private int m_PositionOffset;
	private BlendFunction m_BlendOperation;
	private BlendSource m_SourceBlend;
	private BlendSource m_DestinationBlend;
	private BlendSource m_DestinationBlendAlpha;
	private BlendSource m_SourceBlendAlpha;
	private float m_TrailWidth;
	private float m_TextureOffset;
	private float m_RangeStart;
	private float m_RangeEnd;
	private float m_FadeStart;
	private float m_FadeEnd;
	private bool m_DepthWrite;
	private bool m_DepthTestEnabled;
	private float m_AlphaTest;
	private Vector3 m_CameraPosition;
	private Vector3 m_AmbientLightColor;
	private Vector3 m_DiffuseLightColor;
	private Vector3 m_DiffuseLightDirection;
	private bool m_Light;

	// Factory State
	internal TrailFactory.ProgramInformation m_CurrentProgram = null;
	/// <summary>
	/// The program and variant start as null and uint.MaxValue rather than a real variant number,
	/// and the revision starts at 0; these internal fields are never touched by this class's own
	/// methods.
	/// </summary>
	internal uint m_CurrentProgrammVariant = uint.MaxValue;
	internal int m_Revision = 0;
	#endregion

	#region Constructor
	/// <summary>
	/// The constructor only accepts a TrailFactory, which keeps the cast in Update valid for
	/// instances built here.
	/// </summary>
	public TrailInstance( TrailFactory factory )
		: base( factory )
	{
	}
	#endregion

	#region Properties
	public ITexture Texture
	{
		get { return m_Texture; }
		set { m_Texture = value; }
	}

	public ITexture NormalTexture
	{
		get { return m_NormalTexture; }
		set { m_NormalTexture = value; }
	}

	public ITexture ParamTexture
	{
		get { return m_ParamTexture; }
		set { m_ParamTexture = value; }
	}
	#endregion

	#region Methods
	/// <summary>
	/// Slots 0 to 26 map one-to-one onto the fields in declaration order, from Model at 0 to Light
	/// at 26, while the three textures can only be set through their properties.
	/// </summary>
	public override void SetParameter( int slot, object value )
	{
		// A slot outside 0 to 26 matches no case and is ignored without error.
		switch ( slot )
		{
			case 0:
				m_Model = (Matrix)value;
				break;

			case 1:
				m_ObjectToWorld = (Matrix)value;
				break;

			case 2:
				m_WorldToClip = (Matrix)value;
				break;

			case 3:
				m_TextureMapping = (int)value;
				break;

			case 4:
				m_Color = (Vector4)value;
				break;

			case 5:
				m_TextureSplits = (Vector4)value;
				break;

			case 6:
				m_TextureClipMode = (int)value;
				break;

			case 7:
				m_PositionOffset = (int)value;
				break;

			case 8:
				m_BlendOperation = (BlendFunction)value;
				break;

			case 9:
				m_SourceBlend = (BlendSource)value;
				break;

			case 10:
				m_DestinationBlend = (BlendSource)value;
				break;

			case 11:
				m_DestinationBlendAlpha = (BlendSource)value;
				break;

			case 12:
				m_SourceBlendAlpha = (BlendSource)value;
				break;

			case 13:
				// Unboxing needs the exact boxed type: a boxed double such as 2.0 or a boxed int
				// such as 2 throws InvalidCastException here, while 2.0f works, and the same holds
				// for the int, bool, vector, matrix and enum slots.
				m_TrailWidth = (float)value;
				break;

			case 14:
				m_TextureOffset = (float)value;
				break;

			case 15:
				m_RangeStart = (float)value;
				break;

			case 16:
				m_RangeEnd = (float)value;
				break;

			case 17:
				m_FadeStart = (float)value;
				break;

			case 18:
				m_FadeEnd = (float)value;
				break;

			case 19:
				m_DepthWrite = (bool)value;
				break;

			case 20:
				m_DepthTestEnabled = (bool)value;
				break;

			case 21:
				m_AlphaTest = (float)value;
				break;

			case 22:
				m_CameraPosition = (Vector3)value;
				break;

			case 23:
				m_AmbientLightColor = (Vector3)value;
				break;

			case 24:
				m_DiffuseLightColor = (Vector3)value;
				break;

			case 25:
				m_DiffuseLightDirection = (Vector3)value;
				break;

			case 26:
				m_Light = (bool)value;
				break;
		}
	}

	/// <summary>
	/// m_Factory is the factory passed to the constructor, cast back to TrailFactory so its Update
	/// can receive this instance.
	/// </summary>
	public override bool Update()
	{
		return ((TrailFactory)m_Factory).Update( this );
	}
	#endregion

	#region ITrail Properties

	public Matrix Model
	{
		get { return m_Model; }
		set { m_Model = value; }
	}

	public Matrix ObjectToWorld
	{
		get { return m_ObjectToWorld; }
		set { m_ObjectToWorld = value; }
	}

	public Matrix WorldToClip
	{
		get { return m_WorldToClip; }
		set { m_WorldToClip = value; }
	}

	public int TextureMapping
	{
		get { return m_TextureMapping; }
		set { m_TextureMapping = value; }
	}

	public Vector4 Color
	{
		get { return m_Color; }
		set { m_Color = value; }
	}

	public Vector4 TextureSplits
	{
		get { return m_TextureSplits; }
		set { m_TextureSplits = value; }
	}

	public int TextureClipMode
	{
		get { return m_TextureClipMode; }
		set { m_TextureClipMode = value; }
	}

	public int PositionOffset
	{
		get { return m_PositionOffset; }
		set { m_PositionOffset = value; }
	}

	public BlendFunction BlendOperation
	{
		get { return m_BlendOperation; }
		set { m_BlendOperation = value; }
	}

	public BlendSource SourceBlend
	{
		get { return m_SourceBlend; }
		set { m_SourceBlend = value; }
	}

	public BlendSource DestinationBlend
	{
		get { return m_DestinationBlend; }
		set { m_DestinationBlend = value; }
	}

	public BlendSource DestinationBlendAlpha
	{
		get { return m_DestinationBlendAlpha; }
		set { m_DestinationBlendAlpha = value; }
	}

	public BlendSource SourceBlendAlpha
	{
		get { return m_SourceBlendAlpha; }
		set { m_SourceBlendAlpha = value; }
	}

	public float TrailWidth
	{
		get { return m_TrailWidth; }
		set { m_TrailWidth = value; }
	}

	public float TextureOffset
	{
		get { return m_TextureOffset; }
		set { m_TextureOffset = value; }
	}

	public float RangeStart
	{
		get { return m_RangeStart; }
		set { m_RangeStart = value; }
	}

	public float RangeEnd
	{
		get { return m_RangeEnd; }
		set { m_RangeEnd = value; }
	}

	public float FadeStart
	{
		get { return m_FadeStart; }
		set { m_FadeStart = value; }
	}

	public float FadeEnd
	{
		get { return m_FadeEnd; }
		set { m_FadeEnd = value; }
	}

	public bool DepthWrite
	{
		get { return m_DepthWrite; }
		set { m_DepthWrite = value; }
	}

	public bool DepthTestEnabled
	{
		get { return m_DepthTestEnabled; }
		set { m_DepthTestEnabled = value; }
	}

	public float AlphaTest
	{
		get { return m_AlphaTest; }
		set { m_AlphaTest = value; }
	}

	public Vector3 CameraPosition
	{
		get { return m_CameraPosition; }
		set { m_CameraPosition = value; }
	}

	public Vector3 AmbientLightColor
	{
		get { return m_AmbientLightColor; }
		set { m_AmbientLightColor = value; }
	}

	public Vector3 DiffuseLightColor
	{
		get { return m_DiffuseLightColor; }
		set { m_DiffuseLightColor = value; }
	}

	public Vector3 DiffuseLightDirection
	{
		get { return m_DiffuseLightDirection; }
		set { m_DiffuseLightDirection = value; }
	}

	public bool Light
	{
		get { return m_Light; }
		set { m_Light = value; }
	}

	/// <summary>
	/// VSLIGHT and PSLIGHT both come from Light, so the vertex and pixel stage flags always agree.
	/// </summary>
	internal uint VSLIGHT
	{
		get
		{
			return ( this.Light ) ? 1U : 0U;
		}
	}

	internal uint PSLIGHT
	{
		get
		{
			return ( this.Light ) ? 1U : 0U;
		}
	}

	/// <summary>
	/// Normal mapping is switched on by the presence of a normal texture alone, so assigning null
	/// to NormalTexture turns both flags to 0.
	/// </summary>
	internal uint VSNORMALMAPPING
	{
		get
		{
			return ( this.NormalTexture != null ) ? 1U : 0U;
		}
	}

	internal uint PSNORMALMAPPING
	{
		get
		{
			return ( this.NormalTexture != null ) ? 1U : 0U;
		}
	}

	/// <summary>
	/// TEXTUREMAPPING and TEXTURECLIP pass the stored int modes through as uint without range
	/// checks.
	/// </summary>
	internal uint TEXTUREMAPPING
	{
		get
		{
			return (uint)this.TextureMapping;
		}
	}

	internal uint TEXTURECLIP
	{
		get
		{
			return (uint)this.TextureClipMode;
		}
	}

	/// <summary>
	/// Only a strictly positive threshold enables alpha testing: 0.5 gives 1, while 0, any negative
	/// value and NaN give 0.
	/// </summary>
	internal uint ALPHATEST
	{
		get
		{
			return ( this.AlphaTest > 0.0f ) ? 1U : 0U;
		}
	}

	/// <summary>
	/// Both alpha flags ask the base class's HasSeperatedAlpha about the current texture field, so
	/// the result changes whenever Texture or ParamTexture is reassigned.
	/// </summary>
	internal uint TEXTUREALPHA
	{
		get
		{
			return this.HasSeperatedAlpha( m_Texture ) ? 1U : 0U;
		}
	}

	internal uint PARAMTEXTUREALPHA
	{
		get
		{
			return this.HasSeperatedAlpha( m_ParamTexture ) ? 1U : 0U;
		}
	}

	/// <summary>
	/// CopyFrom copies all 30 ITrail properties through their setters but leaves m_CurrentProgram,
	/// m_CurrentProgrammVariant and m_Revision as they were.
	/// </summary>
	public void CopyFrom( ITrail source )
	{
		// The texture properties are interface references, so after copying both trails point at
		// the same texture objects.
		Texture = source.Texture;
		NormalTexture = source.NormalTexture;
		ParamTexture = source.ParamTexture;
		Model = source.Model;
		ObjectToWorld = source.ObjectToWorld;
		WorldToClip = source.WorldToClip;
		TextureMapping = source.TextureMapping;
		Color = source.Color;
		TextureSplits = source.TextureSplits;
		TextureClipMode = source.TextureClipMode;
		PositionOffset = source.PositionOffset;
		BlendOperation = source.BlendOperation;
		SourceBlend = source.SourceBlend;
		DestinationBlend = source.DestinationBlend;
		DestinationBlendAlpha = source.DestinationBlendAlpha;
		SourceBlendAlpha = source.SourceBlendAlpha;
		TrailWidth = source.TrailWidth;
		TextureOffset = source.TextureOffset;
		RangeStart = source.RangeStart;
		RangeEnd = source.RangeEnd;
		FadeStart = source.FadeStart;
		FadeEnd = source.FadeEnd;
		DepthWrite = source.DepthWrite;
		DepthTestEnabled = source.DepthTestEnabled;
		AlphaTest = source.AlphaTest;
		CameraPosition = source.CameraPosition;
		AmbientLightColor = source.AmbientLightColor;
		DiffuseLightColor = source.DiffuseLightColor;
		DiffuseLightDirection = source.DiffuseLightDirection;
		Light = source.Light;
	}

	#endregion
}
