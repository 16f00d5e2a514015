/*
 * Holds one draw's worth of shader inputs for the WOTDefault material: textures, transforms,
 * lighting, fog, clouds, shadows and colour options. Values arrive through typed properties or
 * through numbered slots in SetParameter. Update hands the instance to WOTDefaultFactory.Update,
 * which reads these values together with the internal flag properties and the program-tracking
 * fields. The flags are derived on every read from which textures are set and from the enable or
 * disable switches, so they change as soon as a texture or switch does. CopyFrom transfers every
 * value from another IWOTDefault.
 */
using SyraLin.Display;
using SyraLin.Display.OpenGLES2.PipelineConfig;
using SyraLin.Math;
using OpenTK.Graphics.ES20;

public class WOTDefaultInstance : Instance, IWOTDefault
{
	/// <summary>
	/// Texture units of the WOTDefault samplers (see WOTDefaultFactory.Update).
	/// </summary>
	internal enum SamplerStages
	{
		/// <summary>
		/// Values number from 0 in declaration order, so DiffuseMap is 0 and ShadowMap is 6.
		/// </summary>
		DiffuseMap,
		NormalMap,
		FogMap,
		ParameterMap,
		LightMap,
		CloudMap,
		ShadowMap,
	}

	public WOTDefaultInstance(WOTDefaultFactory factory) : base(factory)
	{
	}

	public ITexture DiffuseMap
	{
		get { return m_DiffuseMap; }
		set { m_DiffuseMap = value; }
	}

	public ITexture ParameterMap
	{
		get { return m_ParameterMap; }
		set { m_ParameterMap = value; }
	}

	public ITexture NormalMap
	{
		get { return m_NormalMap; }
		set { m_NormalMap = value; }
	}

	public ITexture AmbientLightGridMap
	{
		get { return m_AmbientLightGridMap; }
		set { m_AmbientLightGridMap = value; }
	}

	public ITexture CloudMap
	{
		get { return m_CloudMap; }
		set { m_CloudMap = value; }
	}

	public ITexture FogMap
	{
		get { return m_FogMap; }
		set { m_FogMap = value; }
	}

	public ITexture ShadowMap
	{
		get { return m_ShadowMap; }
		set { m_ShadowMap = value; }
	}

	/// <summary>
	/// Each slot unboxes value to one exact type, and a mismatch throws InvalidCastException: a
	/// boxed double passed to slot 2 fails, because only a boxed float is accepted there. Slots
	/// outside 0 to 24 fall through the switch and are ignored.
	/// </summary>
	public override void SetParameter(int slot, object value)
	{
		switch (slot)
		{
			case 0: // Object To World
				m_ObjectToWorld = (Matrix) value;
				break;
			case 1: // World To Clip
				m_WorldToClip = (Matrix) value;
				break;
			case 2: // Alpha
				m_Alpha = (float) value;
				break;
			case 3: // Ambient Factor
				m_AmbientFactor = (float) value;
				break;
			case 4: // BoneMatrices
				m_BoneMatrices = (float[]) value;
				break;
			case 5:
				m_AmbientLightColor = (Vector3) value;
				break;
			case 6:
				m_DiffuseLightColor = (Vector3) value;
				break;
			case 7:
				m_DiffuseLightDirection = (Vector3) value;
				break;
			case 8:
				m_CameraPosition = (Vector3) value;
				break;
			case 9:
				m_FogParameter = (Vector2) value;
				break;
			case 10:
				m_FogColor = (Vector3) value;
				break;
			case 11:
				m_FogFactor = (float) value;
				break;
			case 12:
				m_LightGridScaleAndOffset = (Vector4) value;
				break;
			case 13:
				m_EnableColorTransfer = (bool) value;
				break;
			case 14:
				m_ColorTransferRed = (Vector4) value;
				break;
			case 15:
				m_ColorTransferGreen = (Vector4) value;
				break;
			case 16:
				m_ColorTransferBlue = (Vector4) value;
				break;
			case 17:
				m_EnableFactionColor = (bool) value;
				break;
			case 18:
				m_ColorFaction = (Vector4) value;
				break;
			case 19:
				m_CloudTextureScaleAndOffset = (Vector4) value;
				break;
			case 20:
				m_CloudParameter = (Vector2) value;
				break;
			case 21:
				m_DisableClouds = (bool) value;
				break;
			case 22:
				m_ShadowParameter = (Vector4) value;
				break;
			case 23:
				m_ShadowResponse = (Vector3) value;
				break;
			case 24:
				m_DisableDiffuseLight = (bool) value;
				break;
		}
	}

	/// <summary>
	/// Rendering preparation is delegated to the factory that created this instance. The cast
	/// assumes the base-class m_Factory holds a WOTDefaultFactory, which the constructor's
	/// parameter type ensures.
	/// </summary>
	public override bool Update()
	{
		return ((WOTDefaultFactory) m_Factory).Update(this);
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

	public float Alpha
	{
		get { return m_Alpha; }
		set { m_Alpha = value; }
	}

	public float AmbientFactor
	{
		get { return m_AmbientFactor; }
		set { m_AmbientFactor = value; }
	}

	public float[] BoneMatrices
	{
		get { return m_BoneMatrices; }
		set { m_BoneMatrices = value; }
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

	public Vector3 CameraPosition
	{
		get { return m_CameraPosition; }
		set { m_CameraPosition = value; }
	}

	public Vector2 FogParameter
	{
		get { return m_FogParameter; }
		set { m_FogParameter = value; }
	}

	public Vector3 FogColor
	{
		get { return m_FogColor; }
		set { m_FogColor = value; }
	}

	public float FogFactor
	{
		get { return m_FogFactor; }
		set { m_FogFactor = value; }
	}

	public Vector4 LightGridScaleAndOffset
	{
		get { return m_LightGridScaleAndOffset; }
		set { m_LightGridScaleAndOffset = value; }
	}

	public bool EnableColorTransfer
	{
		get { return m_EnableColorTransfer; }
		set { m_EnableColorTransfer = value; }
	}

	public Vector4 ColorTransferRed
	{
		get { return m_ColorTransferRed; }
		set { m_ColorTransferRed = value; }
	}

	public Vector4 ColorTransferGreen
	{
		get { return m_ColorTransferGreen; }
		set { m_ColorTransferGreen = value; }
	}

	public Vector4 ColorTransferBlue
	{
		get { return m_ColorTransferBlue; }
		set { m_ColorTransferBlue = value; }
	}

	public bool EnableFactionColor
	{
		get { return m_EnableFactionColor; }
		set { m_EnableFactionColor = value; }
	}

	public Vector4 ColorFaction
	{
		get { return m_ColorFaction; }
		set { m_ColorFaction = value; }
	}

	public Vector4 CloudTextureScaleAndOffset
	{
		get { return m_CloudTextureScaleAndOffset; }
		set { m_CloudTextureScaleAndOffset = value; }
	}

	public Vector2 CloudParameter
	{
		get { return m_CloudParameter; }
		set { m_CloudParameter = value; }
	}

	public bool DisableClouds
	{
		get { return m_DisableClouds; }
		set { m_DisableClouds = value; }
	}

	public Vector4 ShadowParameter
	{
		get { return m_ShadowParameter; }
		set { m_ShadowParameter = value; }
	}

	public Vector3 ShadowResponse
	{
		get { return m_ShadowResponse; }
		set { m_ShadowResponse = value; }
	}

	public bool DisableDiffuseLight
	{
		get { return m_DisableDiffuseLight; }
		set { m_DisableDiffuseLight = value; }
	}

	/// <summary>
	/// Each flag property is 0 or 1, except SKINNING, which is 0 or 4, and each is recomputed on
	/// every read. On a fresh instance with no textures, no bones and default switches, every flag
	/// is 0 except PSUSEDIFFUSE, which is 1.
	/// </summary>
	internal uint SKINNING
	{
		get { return (BoneMatrices != null) ? 4u : 0u; }
	}

	internal uint VSNORMALMAPPING
	{
		get { return (NormalMap != null) ? 1u : 0u; }
	}

	internal uint VSSHOWCLOUDS
	{
		get { return (!DisableClouds && (CloudMap != null)) ? 1u : 0u; }
	}

	internal uint PSNORMALMAPPING
	{
		get { return (NormalMap != null) ? 1u : 0u; }
	}

	internal uint PSCOLORTRANSFER
	{
		get { return (EnableColorTransfer) ? 1u : 0u; }
	}

	internal uint PSFACTIONCOLOR
	{
		get { return (EnableFactionColor) ? 1u : 0u; }
	}

	internal uint PSSHOWCLOUDS
	{
		get { return (!DisableClouds && (CloudMap != null)) ? 1u : 0u; }
	}

	internal uint PSUSEFOGMAP
	{
		get { return (FogMap != null) ? 1u : 0u; }
	}

	internal uint PSSHOWSHADOWS
	{
		// Shadows need both a shadow map and a non-zero ShadowResponse. Leaving ShadowResponse at
		// its default Vector3.Zero keeps both shadow flags at 0 even with a map set.
		get { return ((ShadowMap != null) && !(ShadowResponse == Vector3.Zero)) ? 1u : 0u; }
	}

	internal uint VSSHOWSHADOWS
	{
		get { return ((ShadowMap != null) && !(ShadowResponse == Vector3.Zero)) ? 1u : 0u; }
	}

	internal uint PSUSEDIFFUSE
	{
		get { return (!DisableDiffuseLight) ? 1u : 0u; }
	}

	private ITexture m_DiffuseMap;
	private ITexture m_ParameterMap;
	private ITexture m_NormalMap;
	private ITexture m_AmbientLightGridMap;
	private ITexture m_CloudMap;
	private ITexture m_FogMap;
	private ITexture m_ShadowMap;
	private Matrix m_ObjectToWorld;
	private Matrix m_WorldToClip;
	private float[] m_BoneMatrices;
	private Vector3 m_AmbientLightColor;
	private Vector3 m_DiffuseLightColor;
	private Vector3 m_DiffuseLightDirection;
	private Vector3 m_CameraPosition;
	private Vector2 m_FogParameter;
	private Vector3 m_FogColor;
	private Vector4 m_LightGridScaleAndOffset;
	private bool m_EnableColorTransfer;
	private Vector4 m_ColorTransferRed;
	private Vector4 m_ColorTransferGreen;
	private Vector4 m_ColorTransferBlue;
	private bool m_EnableFactionColor;
	private Vector4 m_ColorFaction;
	private Vector4 m_CloudTextureScaleAndOffset;
	private Vector2 m_CloudParameter;
	private bool m_DisableClouds;
	private Vector4 m_ShadowParameter;
	private Vector3 m_ShadowResponse;
	private bool m_DisableDiffuseLight;

	/// <summary>
	/// These three factors start at 1.0 rather than zero. Every other field starts at its type's
	/// default: null textures and bone array, zero vectors and matrices, and false switches.
	/// </summary>
	private float m_Alpha = 1.0f;
	private float m_AmbientFactor = 1.0f;
	private float m_FogFactor = 1.0f;

	/// <summary>
	/// Internal, so the factory in this assembly can read them. m_CurrentProgrammVariant starts at
	/// uint.MaxValue rather than 0.
	/// </summary>
	internal WOTDefaultFactory.ProgramInformation m_CurrentProgram;
	internal uint m_CurrentProgrammVariant = uint.MaxValue;
	internal int m_Revision;

	/// <summary>
	/// Assigns every property from the source in turn. Textures and the BoneMatrices array are
	/// reference types, so the copy shares those objects with the source rather than duplicating
	/// them.
	/// </summary>
	public void CopyFrom(IWOTDefault source)
	{
		DiffuseMap = source.DiffuseMap;
		ParameterMap = source.ParameterMap;
		NormalMap = source.NormalMap;
		AmbientLightGridMap = source.AmbientLightGridMap;
		CloudMap = source.CloudMap;
		FogMap = source.FogMap;
		ShadowMap = source.ShadowMap;

		ObjectToWorld = source.ObjectToWorld;
		WorldToClip = source.WorldToClip;
		Alpha = source.Alpha;
		AmbientFactor = source.AmbientFactor;
		BoneMatrices = source.BoneMatrices;
		AmbientLightColor = source.AmbientLightColor;
		DiffuseLightColor = source.DiffuseLightColor;
		DiffuseLightDirection = source.DiffuseLightDirection;
		CameraPosition = source.CameraPosition;
		FogParameter = source.FogParameter;
		FogColor = source.FogColor;
		FogFactor = source.FogFactor;
		LightGridScaleAndOffset = source.LightGridScaleAndOffset;
		EnableColorTransfer = source.EnableColorTransfer;
		ColorTransferRed = source.ColorTransferRed;
		ColorTransferGreen = source.ColorTransferGreen;
		ColorTransferBlue = source.ColorTransferBlue;
		EnableFactionColor = source.EnableFactionColor;
		ColorFaction = source.ColorFaction;
		CloudTextureScaleAndOffset = source.CloudTextureScaleAndOffset;
		CloudParameter = source.CloudParameter;
		DisableClouds = source.DisableClouds;
		ShadowParameter = source.ShadowParameter;
		ShadowResponse = source.ShadowResponse;
		DisableDiffuseLight = source.DisableDiffuseLight;
	}

}
