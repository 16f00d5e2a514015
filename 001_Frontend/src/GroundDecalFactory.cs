/*
 * Builds and selects GLSL ES 2.0 program variants for drawing ground decals, and pushes each
 * instance's textures and uniforms to the device. A GroundDecalInstance stores the parameters, and
 * its Update call is forwarded to GroundDecalFactory.Update. That method turns the instance's
 * flags into vertex and fragment keys, and it compiles or reuses shaders and programs cached per
 * key. It then applies the shared blend state and uploads the uniforms. Reset empties every cache
 * and bumps a revision counter, so each instance drops its cached program on its next Update.
 */
using SyraLin.Display.OpenGLES2;
using OpenTK.Graphics.ES20;
using System;
using System.Collections.Generic;
using System.Text;

public class GroundDecalFactory : SyraLin.Display.OpenGLES2.PipelineConfig.Factory
{
	/// <summary>
	/// Per-program cache of uniform locations, with one "Shadow" field for each uniform that is
	/// handed by ref to the base setter. This keeps each linked variant's uniform state separate
	/// from the others.
	/// </summary>
	internal class ProgramInformation
	{
		public int m_Program;

		public SyraLin.Display.OpenGLES2.DataSignature m_InputSignature;

		public int m_uWorldToClipLocation;

		public SyraLin.Math.Matrix uWorldToClipShadow;

		public int m_fogColorLocation;

		public SyraLin.Math.Vector3 fogColorShadow;

		public int m_FogParameterLocation;

		public SyraLin.Math.Vector2 FogParameterShadow;

		public int m_cloudTextureScaleAndOffsetLocation;

		public SyraLin.Math.Vector4 cloudTextureScaleAndOffsetShadow;

		public int m_shadowParameterLocation;

		public SyraLin.Math.Vector4 shadowParameterShadow;

		public int m_cloudScaleAndOffsetLocation;

		public SyraLin.Math.Vector2 cloudScaleAndOffsetShadow;
	}

	/// <summary>
	/// Raised by Reset, and compared against GroundDecalInstance.m_Revision so that instances
	/// holding a program from before the reset look it up again.
	/// </summary>
	private int m_Revision;

	/// <summary>
	/// Blending is One / OneMinusSourceAlpha on RGB, which matches the fragment shader multiplying
	/// rgb by alpha. On alpha it is Zero / One, so the destination alpha is kept. This one object
	/// is shared by all instances; Update overwrites its program and input signature before each
	/// SetDeviceState.
	/// </summary>
	protected DeviceState m_State = new DeviceState
	{
		m_BlendEnabled = true,
		m_BlendDestinationRGB = SyraLin.Display.OpenGLES2.PipelineConfig.Factory.ConvertBlendSource(SyraLin.Display.Pipeline.BlendSource.OneMinusSourceAlpha),
		m_BlendSourceRGB = SyraLin.Display.OpenGLES2.PipelineConfig.Factory.ConvertBlendSource(SyraLin.Display.Pipeline.BlendSource.One),
		m_BlendDestinationAlpha = SyraLin.Display.OpenGLES2.PipelineConfig.Factory.ConvertBlendSource(SyraLin.Display.Pipeline.BlendSource.One),
		m_BlendSourceAlpha = SyraLin.Display.OpenGLES2.PipelineConfig.Factory.ConvertBlendSource(SyraLin.Display.Pipeline.BlendSource.Zero)
	};

	/// <summary>
	/// Compiled shader handles, keyed by the 3-bit vertex key and fragment key built in Update. A
	/// fragment shader can therefore be shared by programs with different vertex keys.
	/// </summary>
	protected Dictionary<uint, int> m_VertexShaders = new Dictionary<uint, int>();

	protected Dictionary<uint, int> m_PixelShaders = new Dictionary<uint, int>();

	/// <summary>
	/// Linked programs keyed by vertexKey &lt;&lt; 16 | fragmentKey.
	/// </summary>
	private Dictionary<uint, ProgramInformation> m_Programs = new Dictionary<uint, ProgramInformation>();

	/// <summary>
	/// Fog is a linear 0..1 ramp of clip-space z between FogParameter.x and .y; for example, (10,
	/// 110) at z = 60 gives 0.5. With shadows on, vShadowCoords maps the NDC x and y into 0..1 with
	/// y flipped, and cloud coordinates come from world x and z offset by .xy and scaled by .zw.
	/// </summary>
	private string VertexShaderCode => "attribute vec3 POSITION;\r\nattribute vec2 TEXCOORD;\r\nattribute vec4 TEXLIMIT;\r\nattribute vec4 COLOR;\r\nattribute vec4 DATA;\r\n\r\nuniform mat4 uWorldToClip;\r\n\r\nvarying vec2 vTexCoords;\r\nvarying vec4 vTexLimits;\r\nvarying vec4 vColor;\r\nvarying float vFog;\r\n\r\n#if\tVSSHOWSHADOWS == 1\r\n\tvarying float vShadow;\r\n\r\n\tvarying vec2 vShadowCoords;\r\n\r\n#if VSSHOWCLOUDS == 1\r\n\tvarying vec2 vCloudCoords;\r\n#endif\r\n\r\n#endif\r\n\r\n\r\nuniform vec2 FogParameter;\r\n\r\nuniform vec4 cloudTextureScaleAndOffset;\r\n\r\n#if VSUSEINVARIANT == 1\r\ninvariant gl_Position;\r\n#endif\r\n\r\nvoid main()\r\n{\r\n\tvTexCoords = TEXCOORD;\r\n\tvTexLimits = TEXLIMIT;\r\n\tvColor = COLOR;\r\n\r\n\tvec4 pos =  vec4 (POSITION, 1);\r\n\r\n#if VSSHOWSHADOWS == 1\r\n#if VSSHOWCLOUDS == 1\r\n\t\tvCloudCoords = (vec2 (pos.x, pos.z) + cloudTextureScaleAndOffset.xy) * cloudTextureScaleAndOffset.zw;\r\n#endif\r\n#endif\r\n\r\n\tpos =  uWorldToClip * pos;\r\n\tvFog = clamp((pos.z - FogParameter.x) / (FogParameter.y - FogParameter.x), 0.0, 1.0);\r\n\r\n#if VSSHOWSHADOWS == 1\r\n\tvShadow = DATA.x;\r\n\tvShadowCoords = vec2 (((pos.x / pos.w) + 1.0) * 0.5, 1.0 - ((pos.y / pos.w) + 1.0) * 0.5);\r\n#endif\r\n\r\n\tgl_Position = pos;\r\n}  ";

	/// <summary>
	/// Texels outside vTexLimits (minX, minY, maxX, maxY) get alpha 0. The final rgb *= a then
	/// makes them add nothing under the premultiplied blend. The fog texel is read at (0.5, vFog)
	/// and applied as fog.w * color + fog.rgb. The shadow factor is max(cloud or 1 minus shadow-map
	/// darkening, vShadow).
	/// </summary>
	private string PixelShaderCode => "precision mediump float;\r\n\r\nvarying highp vec2 vTexCoords;\r\nvarying highp vec4 vTexLimits;\r\nvarying lowp vec4 vColor;\r\nvarying highp float vFog;\r\n\r\n#if\tPSSHOWSHADOWS == 1\r\n\tvarying lowp float vShadow;\r\n\r\n\tvarying highp vec2 vShadowCoords;\r\n\r\n#if PSSHOWCLOUDS == 1\r\n\tvarying highp vec2 vCloudCoords;\r\n#endif\r\n\r\n#endif\r\n\r\n\r\nuniform sampler2D tDecal;\r\n#if DECALMAPALPHA == 1\r\nuniform sampler2D tDecalAlpha;\r\n#endif\r\nuniform sampler2D tFog;\r\n\r\n#if\tPSSHOWSHADOWS == 1\r\n\r\nuniform sampler2D tShadow;\r\n\r\nuniform vec4 shadowParameter;\r\n\r\n#if PSSHOWCLOUDS == 1\r\nuniform vec2 cloudScaleAndOffset;\r\n\r\nuniform sampler2D  tCloud;\r\n\r\n#endif\r\n\r\n#endif\r\n\r\n\r\nvoid main()\r\n{\r\n\t#if DECALMAPALPHA == 1\r\n\t\tvec4 color;\r\n\t\t\r\n\t\tcolor.xyz = texture2D(tDecal, vTexCoords).xyz;\r\n\t\tcolor.w = texture2D(tDecalAlpha, vTexCoords).y;\r\n\r\n\t\tcolor *= vColor;\r\n\t#else\r\n\t\tvec4 color = texture2D(tDecal, vTexCoords) * vColor;\r\n\t#endif\r\n\r\n\tif (vTexCoords.x < vTexLimits.x ||\r\n\t    vTexCoords.x > vTexLimits.z ||\r\n\t\tvTexCoords.y < vTexLimits.y ||\r\n\t\tvTexCoords.y > vTexLimits.w)\r\n\t{\r\n\t\tcolor.a = 0.0;\r\n\t}\r\n\t\r\n\tvec4 fog = texture2D(tFog, vec2 (0.5, vFog));\r\n\tcolor.xyz = fog.w * color.xyz + fog.xyz;\r\n\r\n#if\tPSSHOWSHADOWS == 1\r\n\r\n#if PSSHOWCLOUDS == 1\r\n\tfloat shadow = texture2D(tCloud, vCloudCoords).x *  cloudScaleAndOffset.x +  cloudScaleAndOffset.y;\r\n#else\r\n\tfloat shadow = 1.0;\r\n#endif\r\n\r\n\tshadow -= texture2D(tShadow, vShadowCoords).x * shadowParameter.z;\r\n\r\n\tcolor.rgb = color.rgb * max (shadow, vShadow);\r\n#endif\r\n\r\n\tcolor.rgb *= color.a;\r\n\t\r\n\tgl_FragColor = color;\r\n}";
	public GroundDecalFactory()
	{
	}

	public override SyraLin.Display.IPipelineConfiguration CreateInstance()
	{
		return new GroundDecalInstance(this);
	}

	/// <summary>
	/// Only the dictionaries are cleared here; the revision bump is what makes live instances stop
	/// using their cached ProgramInformation.
	/// </summary>
	public override void Reset()
	{
		m_VertexShaders.Clear();
		m_PixelShaders.Clear();
		m_Programs.Clear();
		m_Revision++;
	}

	/// <summary>
	/// Names that are not listed return -1. These slot numbers differ from the texture units Update
	/// binds, which are 0, 2, 3 and 4.
	/// </summary>
	public override int GetTextureSlot(string name)
	{
		switch (name)
		{
			case "DecalMap":
				return 0;
			case "FogMap":
				return 1;
			case "CloudMap":
				return 2;
			case "ShadowMap":
				return 3;
			default:
				return -1;
		}
	}

	/// <summary>
	/// Each number returned here is the case index that GroundDecalInstance.SetParameter switches
	/// on, so the two must be changed together.
	/// </summary>
	public override int GetParameterSlot(string name)
	{
		switch (name)
		{
			case "WorldToClip":
				return 0;
			case "FogParameter":
				return 1;
			case "FogColor":
				return 2;
			case "Shadows":
				return 3;
			case "CloudTextureScaleAndOffset":
				return 4;
			case "ShadowParameter":
				return 5;
			case "CloudParameter":
				return 6;
			default:
				return -1;
		}
	}

	public override string Name => "GroundDecal";

	internal bool Update(GroundDecalInstance instance)
	{
		// One bit per define. For example, Shadows on, CloudMap set and invariance supported give
		// key 7; with no separate decal alpha, key2 is 3.
		uint key = 0;
		key |= instance.VSSHOWSHADOWS & 1;
		key |= (instance.VSSHOWCLOUDS & 1) << 1;
		key |= (instance.VSUSEINVARIANT & 1) << 2;
		uint key2 = 0;
		key2 |= instance.PSSHOWSHADOWS & 1;
		key2 |= (instance.PSSHOWCLOUDS & 1) << 1;
		key2 |= (instance.DECALMAPALPHA & 1) << 2;
		// The key from the example above becomes 7 << 16 | 3 = 458755. The largest possible value
		// is 458759, so it can never equal uint.MaxValue.
		uint key3 = key << 16 | key2;
		ProgramInformation currentProgram = null;
		bool ClearUniform = false;
		// After a Reset, the uint.MaxValue sentinel forces the lookup below, because no real key
		// equals it.
		if (m_Revision != instance.m_Revision)
		{
			instance.m_Revision = m_Revision;
			instance.m_CurrentProgrammVariant = uint.MaxValue;
		}
		// Same variant as on the last call: reuse the program without touching the dictionaries.
		// ClearUniform stays false because that program's locations are already filled in.
		if (key3 == instance.m_CurrentProgrammVariant)
		{
			currentProgram = instance.m_CurrentProgram;
		}
		else
		{
			instance.m_CurrentProgrammVariant = key3;
			// When the program is found in the cache, its uniform locations and sampler units were
			// already set the time it was built.
			if (!m_Programs.TryGetValue(key3, out currentProgram))
			{
				int shader;
				if (!m_VertexShaders.TryGetValue(key, out shader))
				{
					// Produces lines such as "#define VSSHOWSHADOWS 1", one per bit of key. They
					// are given to CreateShader together with the shared source.
					StringBuilder stringBuilder = new StringBuilder();

					stringBuilder.Append("#define ");
					stringBuilder.Append("VSSHOWSHADOWS");
					stringBuilder.Append(' ');
					stringBuilder.Append((key >> 0) & 1);
					stringBuilder.AppendLine();

					stringBuilder.Append("#define ");
					stringBuilder.Append("VSSHOWCLOUDS");
					stringBuilder.Append(' ');
					stringBuilder.Append((key >> 1) & 1);
					stringBuilder.AppendLine();

					stringBuilder.Append("#define ");
					stringBuilder.Append("VSUSEINVARIANT");
					stringBuilder.Append(' ');
					stringBuilder.Append((key >> 2) & 1);
					stringBuilder.AppendLine();

					string Defines = stringBuilder.ToString();
					shader = m_Device.CreateShader(All.VertexShader, VertexShaderCode, Defines);
					m_VertexShaders.Add(key, shader);
				}
				int shader2;
				if (!m_PixelShaders.TryGetValue(key2, out shader2))
				{
					StringBuilder stringBuilder2 = new StringBuilder();

					stringBuilder2.Append("#define ");
					stringBuilder2.Append("PSSHOWSHADOWS");
					stringBuilder2.Append(' ');
					stringBuilder2.Append((key2 >> 0) & 1);
					stringBuilder2.AppendLine();

					stringBuilder2.Append("#define ");
					stringBuilder2.Append("PSSHOWCLOUDS");
					stringBuilder2.Append(' ');
					stringBuilder2.Append((key2 >> 1) & 1);
					stringBuilder2.AppendLine();

					stringBuilder2.Append("#define ");
					stringBuilder2.Append("DECALMAPALPHA");
					stringBuilder2.Append(' ');
					stringBuilder2.Append((key2 >> 2) & 1);
					stringBuilder2.AppendLine();

					string Defines2 = stringBuilder2.ToString();
					shader2 = m_Device.CreateShader(All.FragmentShader, PixelShaderCode, Defines2);
					m_PixelShaders.Add(key2, shader2);
				}
				// The input signature is built from the linked program's attributes, so it matches
				// this variant's vertex inputs.
				currentProgram = new ProgramInformation();
				currentProgram.m_Program = m_Device.CreateProgramm(shader, shader2);
				var desc = m_Device.GetProgramInputSignature(currentProgram.m_Program);
                currentProgram.m_InputSignature = (DataSignature)(object)m_Device.CreateDataSignature(desc, 0);
				m_Programs.Add(key3, currentProgram);
				ClearUniform = true;
			}
			instance.m_CurrentProgram = currentProgram;
		}
		// This has to run before the uniform writes below, because they apply to the program bound
		// here.
		m_State.m_Program = currentProgram.m_Program;
		m_State.m_VertexInputSignature = currentProgram.m_InputSignature;
		m_Device.SetDeviceState(m_State);
		// Runs only for a newly created program. Sampler units are assigned once, and missing
		// uniforms (-1) are skipped; fogColor is not declared by either shader source, so its
		// location is expected to come back as -1.
		if (ClearUniform)
		{
			// tDecal reads unit 0 and tDecalAlpha unit 1. Fog, cloud and shadow samplers are
			// mapped to units 2, 3 and 4, matching the SetTexture calls below.
			int location = m_Device.GetUniformLocation(currentProgram.m_Program, "tDecal");
			if (location != -1)
			{
				SetInt(location, 0);
			}
			location = m_Device.GetUniformLocation(currentProgram.m_Program, "tDecalAlpha");
			if (location != -1)
			{
				SetInt(location, 1);
			}
			currentProgram.m_uWorldToClipLocation = m_Device.GetUniformLocation(currentProgram.m_Program, "uWorldToClip");
			location = m_Device.GetUniformLocation(currentProgram.m_Program, "tFog");
			if (location != -1)
			{
				SetInt(location, 2);
			}
			location = m_Device.GetUniformLocation(currentProgram.m_Program, "tCloud");
			if (location != -1)
			{
				SetInt(location, 3);
			}
			location = m_Device.GetUniformLocation(currentProgram.m_Program, "tShadow");
			if (location != -1)
			{
				SetInt(location, 4);
			}
			currentProgram.m_fogColorLocation = m_Device.GetUniformLocation(currentProgram.m_Program, "fogColor");
			currentProgram.m_FogParameterLocation = m_Device.GetUniformLocation(currentProgram.m_Program, "FogParameter");
			currentProgram.m_cloudTextureScaleAndOffsetLocation = m_Device.GetUniformLocation(currentProgram.m_Program, "cloudTextureScaleAndOffset");
			currentProgram.m_shadowParameterLocation = m_Device.GetUniformLocation(currentProgram.m_Program, "shadowParameter");
			currentProgram.m_cloudScaleAndOffsetLocation = m_Device.GetUniformLocation(currentProgram.m_Program, "cloudScaleAndOffset");
		}
		// Textures are bound on every call, including null maps in variants that do not sample
		// them.
		m_Device.SetTexture(0, instance.DecalMap);
		if (currentProgram.m_uWorldToClipLocation != -1)
		{
			// Each uniform upload is guarded by its cached location and passes the per-program
			// shadow field by ref.
			SetMat4ClipShadow(currentProgram.m_uWorldToClipLocation, instance.WorldToClip, ref currentProgram.uWorldToClipShadow);
		}
		m_Device.SetTexture(2, instance.FogMap);
		m_Device.SetTexture(3, instance.CloudMap);
		m_Device.SetTexture(4, instance.ShadowMap);
		if (currentProgram.m_fogColorLocation != -1)
		{
			SetVec3Shadow(currentProgram.m_fogColorLocation, instance.FogColor, ref currentProgram.fogColorShadow);
		}
		if (currentProgram.m_FogParameterLocation != -1)
		{
			SetVec2Shadow(currentProgram.m_FogParameterLocation, instance.FogParameter, ref currentProgram.FogParameterShadow);
		}
		if (currentProgram.m_cloudTextureScaleAndOffsetLocation != -1)
		{
			SetVec4Shadow(currentProgram.m_cloudTextureScaleAndOffsetLocation, instance.CloudTextureScaleAndOffset, ref currentProgram.cloudTextureScaleAndOffsetShadow);
		}
		if (currentProgram.m_shadowParameterLocation != -1)
		{
			SetVec4Shadow(currentProgram.m_shadowParameterLocation, instance.ShadowParameter, ref currentProgram.shadowParameterShadow);
		}
		if (currentProgram.m_cloudScaleAndOffsetLocation != -1)
		{
			SetVec2Shadow(currentProgram.m_cloudScaleAndOffsetLocation, instance.CloudParameter, ref currentProgram.cloudScaleAndOffsetShadow);
		}
		return true;
	}
}

/// <summary>
/// Holds the parameter values for one ground decal draw setup. Update hands the instance to its
/// factory, which reads the flags and values and caches the chosen program in the internal fields.
/// </summary>
public class GroundDecalInstance : SyraLin.Display.OpenGLES2.PipelineConfig.Instance, IGroundDecal, SyraLin.Display.IPipelineConfiguration
{
	private SyraLin.Display.ITexture m_DecalMap;

	private SyraLin.Display.ITexture m_FogMap;

	private SyraLin.Display.ITexture m_CloudMap;

	private SyraLin.Display.ITexture m_ShadowMap;

	private SyraLin.Math.Matrix m_WorldToClip;

	private SyraLin.Math.Vector2 m_FogParameter;

	private SyraLin.Math.Vector3 m_FogColor;

	private bool m_Shadows;

	private SyraLin.Math.Vector4 m_CloudTextureScaleAndOffset;

	private SyraLin.Math.Vector4 m_ShadowParameter;

	private SyraLin.Math.Vector2 m_CloudParameter;

	/// <summary>
	/// Owned by the factory's cache, and valid only while m_Revision equals the factory's revision.
	/// </summary>
	internal GroundDecalFactory.ProgramInformation m_CurrentProgram;

	internal int m_Revision;

	/// <summary>
	/// Starts as the sentinel, so the first Update always performs a lookup.
	/// </summary>
	internal uint m_CurrentProgrammVariant = uint.MaxValue;

	public SyraLin.Display.ITexture DecalMap
	{
		get
		{
			return m_DecalMap;
		}
		set
		{
			m_DecalMap = value;
		}
	}

	public SyraLin.Display.ITexture FogMap
	{
		get
		{
			return m_FogMap;
		}
		set
		{
			m_FogMap = value;
		}
	}

	public SyraLin.Display.ITexture CloudMap
	{
		get
		{
			return m_CloudMap;
		}
		set
		{
			m_CloudMap = value;
		}
	}

	public SyraLin.Display.ITexture ShadowMap
	{
		get
		{
			return m_ShadowMap;
		}
		set
		{
			m_ShadowMap = value;
		}
	}

	/// <summary>
	/// Slots match GroundDecalFactory.GetParameterSlot, and unknown slots are ignored. Each value
	/// is unboxed to the exact type, so a mismatched value, such as a non-bool for slot 3, throws
	/// InvalidCastException.
	/// </summary>
	public override void SetParameter(int slot, object value)
	{
		switch (slot)
		{
			case 0:
				m_WorldToClip = (SyraLin.Math.Matrix)value;
				break;
			case 1:
				m_FogParameter = (SyraLin.Math.Vector2)value;
				break;
			case 2:
				m_FogColor = (SyraLin.Math.Vector3)value;
				break;
			case 3:
				m_Shadows = (bool)value;
				break;
			case 4:
				m_CloudTextureScaleAndOffset = (SyraLin.Math.Vector4)value;
				break;
			case 5:
				m_ShadowParameter = (SyraLin.Math.Vector4)value;
				break;
			case 6:
				m_CloudParameter = (SyraLin.Math.Vector2)value;
				break;
		}
	}

	public override bool Update()
	{
		return ((GroundDecalFactory)m_Factory).Update(this);
	}

	public GroundDecalInstance(GroundDecalFactory factory)
		: base(factory)
	{
	}

	public SyraLin.Math.Matrix WorldToClip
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

	public SyraLin.Math.Vector2 FogParameter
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

	public SyraLin.Math.Vector3 FogColor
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

	public bool Shadows
	{
		get
		{
			return m_Shadows;
		}
		set
		{
			m_Shadows = value;
		}
	}

	public SyraLin.Math.Vector4 CloudTextureScaleAndOffset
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

	public SyraLin.Math.Vector4 ShadowParameter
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

	public SyraLin.Math.Vector2 CloudParameter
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

	/// <summary>
	/// The vertex and fragment shadow flags both come from Shadows, so the two stages always agree
	/// on the shadow varyings they declare.
	/// </summary>
	internal uint PSSHOWSHADOWS
	{
		get
		{
			if (!Shadows)
			{
				return 0u;
			}
			return 1u;
		}
	}

	internal uint VSSHOWSHADOWS
	{
		get
		{
			if (!Shadows)
			{
				return 0u;
			}
			return 1u;
		}
	}

	/// <summary>
	/// A non-null CloudMap turns on cloud sampling in both stages; assigning or clearing it changes
	/// the program variant on the next Update.
	/// </summary>
	internal uint PSSHOWCLOUDS
	{
		get
		{
			if (CloudMap != null)
			{
				return 1u;
			}
			return 0u;
		}
	}

	internal uint VSSHOWCLOUDS
	{
		get
		{
			if (CloudMap != null)
			{
				return 1u;
			}
			return 0u;
		}
	}

	/// <summary>
	/// Depends on the device rather than the instance, so every instance on one device gets the
	/// same bit.
	/// </summary>
	internal uint VSUSEINVARIANT
	{
		get
		{
			if (!Factory.Device.SupportsPositionInvariance)
			{
				return 0u;
			}
			return 1u;
		}
	}

	internal uint DECALMAPALPHA
	{
		get
		{
			if (!HasSeperatedAlpha(m_DecalMap))
			{
				return 0u;
			}
			return 1u;
		}
	}

	/// <summary>
	/// Copies every value from the source through the public properties; textures are assigned by
	/// reference.
	/// </summary>
	public void CopyFrom(IGroundDecal source)
	{
		DecalMap = source.DecalMap;
		FogMap = source.FogMap;
		CloudMap = source.CloudMap;
		ShadowMap = source.ShadowMap;
		WorldToClip = source.WorldToClip;
		FogParameter = source.FogParameter;
		FogColor = source.FogColor;
		Shadows = source.Shadows;
		CloudTextureScaleAndOffset = source.CloudTextureScaleAndOffset;
		ShadowParameter = source.ShadowParameter;
		CloudParameter = source.CloudParameter;
	}
}
