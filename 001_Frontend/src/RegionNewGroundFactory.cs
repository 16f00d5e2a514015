/*
 * Compiles, caches and applies GLES2 shader program variants for drawing region ground terrain,
 * then binds textures and uniform values for each draw. A RegionNewGroundInstance carries feature
 * flags, textures and parameters. Update turns its flags into a variant key, reuses or builds the
 * vertex shader, fragment shader and linked program, applies the device state, and then uploads
 * textures and uniforms. Compiled shaders and programs are shared by every instance of one
 * factory. Reset empties those caches and bumps a revision counter, so each instance drops its
 * remembered program on its next Update. GetTextureSlot and GetParameterSlot map names to fixed
 * slot numbers, and the texture slots match the units Update binds.
 */
using System.Collections.Generic;
using System.Text;
using SyraLin.Display;
using SyraLin.Display.OpenGLES2;
using PipelineConfig = SyraLin.Display.OpenGLES2.PipelineConfig;
using SyraLin.Math;
using OpenTK.Graphics.ES20;

public class RegionNewGroundFactory : PipelineConfig.Factory
{
	/// <summary>
	/// Revision counter, bumped by Reset. Update compares it with the instance's own copy to notice
	/// that the cached programs were thrown away.
	/// </summary>
	int m_Revision;

	/// <summary>
	/// One device state object is reused by every Update call. Only its program and vertex input
	/// signature are overwritten before it is applied, so its other fields keep whatever they
	/// already held.
	/// </summary>
	protected DeviceState m_State = new DeviceState();

	/// <summary>
	/// Compiled shader handles keyed by the bits of one stage only. Programs that differ only in
	/// fragment flags reuse the same vertex shader, and the reverse.
	/// </summary>
	protected Dictionary<uint, int> m_VertexShaders = new Dictionary<uint, int>();
	protected Dictionary<uint, int> m_PixelShaders = new Dictionary<uint, int>();

	/// <summary>
	/// Record for one linked program: its handle, its input signature, and for each uniform a
	/// location plus a shadow value. Locations are fetched once when the program is built.
	/// </summary>
	internal class ProgramInformation
	{
		public int m_Program;
		public DataSignature m_InputSignature;

		public int m_ownerSamplePositionsLocation;
		public Vector4 ownerSamplePositionsShadow;
		public int m_ownerSampleOffsetLocation;
		public float ownerSampleOffsetShadow;
		public int m_borderBlendFactorLocation;
		public float borderBlendFactorShadow;
		public int m_stepHeightLocation;
		public float stepHeightShadow;
		public int m_groundTextureScaleAndOffsetLocation;
		public Vector4 groundTextureScaleAndOffsetShadow;
		public int m_cloudTextureScaleAndOffsetLocation;
		public Vector4 cloudTextureScaleAndOffsetShadow;
		public int m_waterTextureScaleAndOffset1Location;
		public Vector4 waterTextureScaleAndOffset1Shadow;
		public int m_waterTextureScaleAndOffset2Location;
		public Vector4 waterTextureScaleAndOffset2Shadow;
		public int m_ambientLightColorLocation;
		public Vector3 ambientLightColorShadow;
		public int m_diffuseLightColorLocation;
		public Vector3 diffuseLightColorShadow;
		public int m_diffuseLightDirectionLocation;
		public Vector3 diffuseLightDirectionShadow;
		public int m_fowParameterLocation;
		public Vector2 fowParameterShadow;
		public int m_minOwnerTintLocation;
		public float minOwnerTintShadow;

		public int m_fogColorLocation;
		public Vector3 fogColorShadow;
		public int m_FogParameterLocation;
		public Vector2 FogParameterShadow;

		public int m_uObjToWorldLocation;
		public Matrix uObjToWorldShadow;
		public int m_uWorldToClipLocation;
		public Matrix uWorldToClipShadow;
		public int m_CameraPositionLocation;
		public Vector3 CameraPositionShadow;

		/// <summary>
		/// uBorderType has a location but no shadow field; the whole array is uploaded on every
		/// Update.
		/// </summary>
		public int m_uBorderTypeLocation;

		public int m_waterParameter1Location;
		public Vector4 waterParameter1Shadow;
		public int m_waterParameter2Location;
		public Vector4 waterParameter2Shadow;
	};

	/// <summary>
	/// Linked programs keyed by the combined variant, with vertex bits in the upper 16 bits and
	/// fragment bits in the lower 16.
	/// </summary>
	Dictionary<uint, ProgramInformation> m_Programs = new Dictionary<uint, ProgramInformation>();

	public RegionNewGroundFactory() : base()
	{
	}

	/// <summary>
	/// The new instance keeps a reference to this factory. Update later reads its flags, textures
	/// and parameters.
	/// </summary>
	public override IPipelineConfiguration CreateInstance()
	{
		return new RegionNewGroundInstance(this);
	}

	/// <summary>
	/// The revision bump matters as much as the clears: without it, an instance whose flags did not
	/// change would keep using a program record that is no longer in m_Programs.
	/// </summary>
	public override void Reset()
	{
		m_VertexShaders.Clear();
		m_PixelShaders.Clear();
		m_Programs.Clear();
		m_Revision++;
	}

	public override string Name
	{
		get	{ return "RegionNewGround"; }
	}

	/// <summary>
	/// Selects the program for the instance's current flags, building and caching it on first use.
	/// It then applies the program, binds nine textures and uploads each uniform the program
	/// actually has. Always returns true.
	/// </summary>
	internal bool Update(RegionNewGroundInstance instance)
	{
		// Each flag contributes only its lowest bit, so a flag value of 2 counts as off and 3 as
		// on. Vertex flags fill bits 0 to 4.
		uint vsVariant = 0;

		vsVariant |= ((instance.SHOWOWNERVS & 1u) << 0);
		vsVariant |= ((instance.SHOWBORDERVS & 1u) << 1);
		vsVariant |= ((instance.VSGROUNDTEXTURE & 1u) << 2);
		vsVariant |= ((instance.VSSHOWCLOUDS & 1u) << 3);
		vsVariant |= ((instance.VSSHOWROADS & 1u) << 4);

		// Fragment flags fill bits 0 to 5.
		uint psVariant = 0;

		psVariant |= ((instance.SHOWOWNER & 1u) << 0);
		psVariant |= ((instance.SHOWBORDER & 1u) << 1);
		psVariant |= ((instance.PSGROUNDTEXTURE & 1u) << 2);
		psVariant |= ((instance.PSSHOWCLOUDS & 1u) << 3);
		psVariant |= ((instance.PSSHOWROADS & 1u) << 4);
		psVariant |= ((instance.ROADSMAPALPHA & 1u) << 5);

		// Worked example: with SHOWOWNERVS and VSSHOWROADS set, vsVariant is 1 + 16 = 17. With
		// SHOWOWNER and SHOWBORDER set, psVariant is 3. The variant is then 17 << 16 | 3 =
		// 1114115. The largest possible key is 31 << 16 | 63.
		uint variant = (vsVariant << 16) | psVariant;

		ProgramInformation program = null;

		bool updateUniforms = false;

		// After a Reset, the instance's remembered variant becomes uint.MaxValue. No computed key
		// can equal that value, so the lookup below runs even when the flags are unchanged.
		if (m_Revision != instance.m_Revision)
		{
			instance.m_Revision = m_Revision;
			instance.m_CurrentProgrammVariant = uint.MaxValue;
		}

		// Fast path: with the same flags and the same revision, the program remembered on the
		// instance is reused without touching the dictionaries.
		if (variant == instance.m_CurrentProgrammVariant)
			program = instance.m_CurrentProgram;
		else
		{
			instance.m_CurrentProgrammVariant = variant;

			// A variant missing from m_Programs can still reuse a cached vertex or fragment
			// shader; only the missing stages are compiled.
			if (!m_Programs.TryGetValue(variant, out program))
			{
				int vertexShader;

				if (!m_VertexShaders.TryGetValue(vsVariant, out vertexShader))
				{
					// Every flag is always defined as either 0 or 1, for example "#define
					// VSSHOWROADS 1". The shader's "#if NAME == 1" tests therefore never meet an
					// undefined name.
					StringBuilder vsDefines = new StringBuilder();

					vsDefines.Append("#define ");
					vsDefines.Append ("SHOWOWNERVS");
					vsDefines.Append(' ');
					vsDefines.Append ((vsVariant >> 0) & 1u);
					vsDefines.AppendLine();
					vsDefines.Append("#define ");
					vsDefines.Append ("SHOWBORDERVS");
					vsDefines.Append(' ');
					vsDefines.Append ((vsVariant >> 1) & 1u);
					vsDefines.AppendLine();
					vsDefines.Append("#define ");
					vsDefines.Append ("VSGROUNDTEXTURE");
					vsDefines.Append(' ');
					vsDefines.Append ((vsVariant >> 2) & 1u);
					vsDefines.AppendLine();
					vsDefines.Append("#define ");
					vsDefines.Append ("VSSHOWCLOUDS");
					vsDefines.Append(' ');
					vsDefines.Append ((vsVariant >> 3) & 1u);
					vsDefines.AppendLine();
					vsDefines.Append("#define ");
					vsDefines.Append ("VSSHOWROADS");
					vsDefines.Append(' ');
					vsDefines.Append ((vsVariant >> 4) & 1u);
					vsDefines.AppendLine();

					// The define block is passed beside the source text, and the same source
					// serves all 32 vertex variants.
					vertexShader = m_Device.CreateShader(All.VertexShader, VertexShaderCode, vsDefines.ToString());
					m_VertexShaders.Add(vsVariant, vertexShader);
				}

				int pixelShader;

				// Fragment stage, built the same way with six flags, giving up to 64 fragment
				// variants.
				if (!m_PixelShaders.TryGetValue(psVariant, out pixelShader))
				{
					StringBuilder psDefines = new StringBuilder();

					psDefines.Append("#define ");
					psDefines.Append ("SHOWOWNER");
					psDefines.Append(' ');
					psDefines.Append ((psVariant >> 0) & 1u);
					psDefines.AppendLine();
					psDefines.Append("#define ");
					psDefines.Append ("SHOWBORDER");
					psDefines.Append(' ');
					psDefines.Append ((psVariant >> 1) & 1u);
					psDefines.AppendLine();
					psDefines.Append("#define ");
					psDefines.Append ("PSGROUNDTEXTURE");
					psDefines.Append(' ');
					psDefines.Append ((psVariant >> 2) & 1u);
					psDefines.AppendLine();
					psDefines.Append("#define ");
					psDefines.Append ("PSSHOWCLOUDS");
					psDefines.Append(' ');
					psDefines.Append ((psVariant >> 3) & 1u);
					psDefines.AppendLine();
					psDefines.Append("#define ");
					psDefines.Append ("PSSHOWROADS");
					psDefines.Append(' ');
					psDefines.Append ((psVariant >> 4) & 1u);
					psDefines.AppendLine();
					psDefines.Append("#define ");
					psDefines.Append ("ROADSMAPALPHA");
					psDefines.Append(' ');
					psDefines.Append ((psVariant >> 5) & 1u);
					psDefines.AppendLine();

					pixelShader = m_Device.CreateShader(All.FragmentShader, PixelShaderCode, psDefines.ToString());
					m_PixelShaders.Add(psVariant, pixelShader);
				}

				// New program: link the two stages, derive the vertex input signature from the
				// program's attributes, and cache the record. The flag set below makes sampler
				// bindings and uniform locations get fetched once for it.
				program = new ProgramInformation();
				program.m_Program = m_Device.CreateProgramm(vertexShader, pixelShader);
				var inputSignatureElements = m_Device.GetProgramInputSignature(program.m_Program);
				program.m_InputSignature = (DataSignature)m_Device.CreateDataSignature(inputSignatureElements, 0);
				m_Programs.Add(variant, program);

				updateUniforms = true;
			}

			instance.m_CurrentProgram = program;
		}

		// The shared device state takes this program before it is applied. The uniform writes that
		// follow go to the program in use, as GLES requires, so this step must come first.
		m_State.m_Program = program.m_Program;
		m_State.m_VertexInputSignature = program.m_InputSignature;
		m_Device.SetDeviceState(m_State);

		// Runs only for a newly linked program. Sampler uniforms get fixed texture units 0 to 9,
		// and units 0 to 8 match both the SetTexture calls below and GetTextureSlot. A sampler the
		// variant compiled out returns -1 and is skipped.
		if (updateUniforms)
		{
			int i;

			i = m_Device.GetUniformLocation(program.m_Program, "tDiffuse");
			if (i != -1) SetInt(i, 0);
			i = m_Device.GetUniformLocation(program.m_Program, "tOwner");
			if (i != -1) SetInt(i, 1);
			i = m_Device.GetUniformLocation(program.m_Program, "tBorder");
			if (i != -1) SetInt(i, 2);
			i = m_Device.GetUniformLocation(program.m_Program, "tBorderHistory");
			if (i != -1) SetInt(i, 3);
			i = m_Device.GetUniformLocation(program.m_Program, "tCloud");
			if (i != -1) SetInt(i, 4);
			i = m_Device.GetUniformLocation(program.m_Program, "tFOWMask");
			if (i != -1) SetInt(i, 5);
			i = m_Device.GetUniformLocation(program.m_Program, "tWaterMap");
			if (i != -1) SetInt(i, 6);
			i = m_Device.GetUniformLocation(program.m_Program, "tWaterColorMap");
			if (i != -1) SetInt(i, 7);
			i = m_Device.GetUniformLocation(program.m_Program, "tRoads");
			if (i != -1) SetInt(i, 8);
			i = m_Device.GetUniformLocation(program.m_Program, "tRoadsAlpha");
			if (i != -1) SetInt(i, 9);

			// Locations are stored on the record so later calls skip the name lookups. A name that
			// the variant's preprocessing removed or that the compiler dropped yields -1, and its
			// upload below is skipped.
			program.m_ownerSamplePositionsLocation = m_Device.GetUniformLocation(program.m_Program, "ownerSamplePositions");
			program.m_ownerSampleOffsetLocation = m_Device.GetUniformLocation(program.m_Program, "ownerSampleOffset");
			program.m_borderBlendFactorLocation = m_Device.GetUniformLocation(program.m_Program, "borderBlendFactor");
			program.m_stepHeightLocation = m_Device.GetUniformLocation(program.m_Program, "stepHeight");
			program.m_groundTextureScaleAndOffsetLocation = m_Device.GetUniformLocation(program.m_Program, "groundTextureScaleAndOffset");
			program.m_cloudTextureScaleAndOffsetLocation = m_Device.GetUniformLocation(program.m_Program, "cloudTextureScaleAndOffset");
			program.m_waterTextureScaleAndOffset1Location = m_Device.GetUniformLocation(program.m_Program, "waterTextureScaleAndOffset1");
			program.m_waterTextureScaleAndOffset2Location = m_Device.GetUniformLocation(program.m_Program, "waterTextureScaleAndOffset2");
			program.m_ambientLightColorLocation = m_Device.GetUniformLocation(program.m_Program, "ambientLightColor");
			program.m_diffuseLightColorLocation = m_Device.GetUniformLocation(program.m_Program, "diffuseLightColor");
			program.m_diffuseLightDirectionLocation = m_Device.GetUniformLocation(program.m_Program, "diffuseLightDirection");
			program.m_fowParameterLocation = m_Device.GetUniformLocation(program.m_Program, "fowParameter");
			program.m_minOwnerTintLocation = m_Device.GetUniformLocation(program.m_Program, "minOwnerTint");
			program.m_fogColorLocation = m_Device.GetUniformLocation(program.m_Program, "fogColor");
			program.m_FogParameterLocation = m_Device.GetUniformLocation(program.m_Program, "FogParameter");

			program.m_uObjToWorldLocation = m_Device.GetUniformLocation(program.m_Program, "uObjToWorld");
			program.m_uWorldToClipLocation = m_Device.GetUniformLocation(program.m_Program, "uWorldToClip");
			program.m_CameraPositionLocation = m_Device.GetUniformLocation(program.m_Program, "CameraPosition");

			program.m_uBorderTypeLocation = m_Device.GetUniformLocation(program.m_Program, "uBorderType");

			program.m_waterParameter1Location = m_Device.GetUniformLocation(program.m_Program, "waterParameter1");
			program.m_waterParameter2Location = m_Device.GetUniformLocation(program.m_Program, "waterParameter2");
		}

		// Textures are bound on every call, whatever the variant, on units 0 to 8 in the same
		// order as GetTextureSlot.
		m_Device.SetTexture(0, instance.DiffuseMap);
		m_Device.SetTexture(1, instance.OwnerMap);
		m_Device.SetTexture(2, instance.BorderMap);
		m_Device.SetTexture(3, instance.BorderHistoryMap);
		m_Device.SetTexture(4, instance.CloudMap);
		m_Device.SetTexture(5, instance.FOWMaskMap);
		m_Device.SetTexture(6, instance.WaterMap);
		m_Device.SetTexture(7, instance.WaterColorMap);
		m_Device.SetTexture(8, instance.RoadsMap);

		// Each value goes to a setter together with this program's own shadow field, passed by
		// ref. Shadows live on the program record, so instances that switch between variants keep
		// separate cached values per program.
		if (program.m_ownerSamplePositionsLocation != -1)
			SetVec4Shadow(program.m_ownerSamplePositionsLocation, instance.OwnerSamplePositions, ref program.ownerSamplePositionsShadow);
		if (program.m_ownerSampleOffsetLocation != -1)
			SetFloatShadow(program.m_ownerSampleOffsetLocation, instance.OwnerSampleOffset, ref program.ownerSampleOffsetShadow);
		if (program.m_borderBlendFactorLocation != -1)
			SetFloatShadow(program.m_borderBlendFactorLocation, instance.BorderBlendFactor, ref program.borderBlendFactorShadow);
		if (program.m_stepHeightLocation != -1)
			SetFloatShadow(program.m_stepHeightLocation, instance.StepHeight, ref program.stepHeightShadow);
		if (program.m_groundTextureScaleAndOffsetLocation != -1)
			SetVec4Shadow(program.m_groundTextureScaleAndOffsetLocation, instance.GroundTextureScaleAndOffset, ref program.groundTextureScaleAndOffsetShadow);
		if (program.m_cloudTextureScaleAndOffsetLocation != -1)
			SetVec4Shadow(program.m_cloudTextureScaleAndOffsetLocation, instance.CloudTextureScaleAndOffset, ref program.cloudTextureScaleAndOffsetShadow);
		if (program.m_waterTextureScaleAndOffset1Location != -1)
			SetVec4Shadow(program.m_waterTextureScaleAndOffset1Location, instance.WaterTextureScaleAndOffset1, ref program.waterTextureScaleAndOffset1Shadow);
		if (program.m_waterTextureScaleAndOffset2Location != -1)
			SetVec4Shadow(program.m_waterTextureScaleAndOffset2Location, instance.WaterTextureScaleAndOffset2, ref program.waterTextureScaleAndOffset2Shadow);
		if (program.m_ambientLightColorLocation != -1)
			SetVec3Shadow(program.m_ambientLightColorLocation, instance.AmbientLightColor, ref program.ambientLightColorShadow);
		if (program.m_diffuseLightColorLocation != -1)
			SetVec3Shadow(program.m_diffuseLightColorLocation, instance.DiffuseLightColor, ref program.diffuseLightColorShadow);
		if (program.m_diffuseLightDirectionLocation != -1)
			SetVec3Shadow(program.m_diffuseLightDirectionLocation, instance.DiffuseLightDirection, ref program.diffuseLightDirectionShadow);
		if (program.m_fowParameterLocation != -1)
			SetVec2Shadow(program.m_fowParameterLocation, instance.FOWParameter, ref program.fowParameterShadow);
		if (program.m_minOwnerTintLocation != -1)
			SetFloatShadow(program.m_minOwnerTintLocation, instance.MinOwnerTint, ref program.minOwnerTintShadow);
		if (program.m_fogColorLocation != -1)
			SetVec3Shadow(program.m_fogColorLocation, instance.FogColor, ref program.fogColorShadow);
		if (program.m_FogParameterLocation != -1)
			SetVec2Shadow(program.m_FogParameterLocation, instance.FogParameter, ref program.FogParameterShadow);
		if (program.m_uObjToWorldLocation != -1)
			SetMat4Shadow(program.m_uObjToWorldLocation, instance.ObjectToWorld, ref program.uObjToWorldShadow);
		if (program.m_uWorldToClipLocation != -1)
			SetMat4Shadow(program.m_uWorldToClipLocation, instance.WorldToClip, ref program.uWorldToClipShadow);
		if (program.m_CameraPositionLocation != -1)
			SetVec3Shadow(program.m_CameraPositionLocation, instance.CameraPosition, ref program.CameraPositionShadow);

		// Sent as a float array. The vertex shader declares this table as 64 vec4 entries and
		// indexes it by the ground type's w component.
		if (program.m_uBorderTypeLocation != -1)
			SetFloatArray(program.m_uBorderTypeLocation, instance.BorderType);

		if (program.m_waterParameter1Location != -1)
			SetVec4Shadow(program.m_waterParameter1Location, instance.WaterParameter1, ref program.waterParameter1Shadow);
		if (program.m_waterParameter2Location != -1)
			SetVec4Shadow(program.m_waterParameter2Location, instance.WaterParameter2, ref program.waterParameter2Shadow);

		return true;
	}

	/// <summary>
	/// Vertex shader source. It moves the vertex to world space and derives cloud and two water
	/// coordinates from world x and z as (xz + offset) * scale. It picks ground tiles from a 16 by
	/// 16 atlas, builds owner and border coordinates, and transforms to clip space. It packs fog,
	/// water depth, owner tint and fog-of-war flag into one vec4 varying.
	/// </summary>
	string VertexShaderCode
	{
		// Atlas example: GROUNDTYPE.x = 37 gives column mod(37, 16) = 5 and row floor(37 / 16) =
		// 2, so the tile starts at (5/16, 2/16) and TEXCOORDS are scaled by 1/16 into it. The
		// weight w is remapped as w * 0.8 + 0.9, so 0 becomes 0.9 and 1 becomes 1.7.
		get
		{
			// Border coordinates are BORDER.xy * 124/2048 plus uBorderType[GROUNDTYPE.w - 1], so w
			// must lie in 1 to 64 when SHOWOWNERVS is 1. The integer part carries flags: 1.35
			// gives hasOwnerTint 1 and coordinate 0.35. Fog example: with FogParameter (10, 50)
			// and clip z 30, the fog factor is (50 - 30) / 40 = 0.5, and any z at or below 10
			// clamps to 1.
			return  "attribute vec3 POSITION;\r\n" +
				"attribute vec2 TEXCOORDS;\r\n" +
				"attribute vec4 GROUNDTYPE;\r\n" +
				"attribute vec4 GROUNDWEIGHT;\r\n" +
				"attribute vec3 NORMAL;\r\n" +
				"attribute vec4 BORDER;\r\n" +
				"\r\n" +
				"#if VSSHOWROADS == 1\r\n" +
				"attribute vec2 ROADS;\r\n" +
				"#endif\r\n" +
				"\r\n" +
				"uniform mat4 uObjToWorld;\r\n" +
				"uniform mat4 uWorldToClip;\r\n" +
				"uniform vec3 CameraPosition;\r\n" +
				"uniform vec2 FogParameter;\r\n" +
				"\r\n" +
				"uniform vec4 ownerSamplePositions;\r\n" +
				"uniform float ownerSampleOffset;\r\n" +
				"uniform float stepHeight;\r\n" +
				"\r\n" +
				"uniform vec4 groundTextureScaleAndOffset;\r\n" +
				"uniform vec4 cloudTextureScaleAndOffset;\r\n" +
				"\r\n" +
				"uniform vec4 waterTextureScaleAndOffset1;\r\n" +
				"uniform vec4  waterTextureScaleAndOffset2;\r\n" +
				"\r\n" +
				"#if	VSGROUNDTEXTURE == 1\r\n" +
				"	varying vec4 vGroundTextureCoords01;\r\n" +
				"#if VSSHOWROADS == 1\r\n" +
				"	varying vec4 vGroundTextureCoords2;\r\n" +
				"#else\r\n" +
				"	varying vec2 vGroundTextureCoords2;\r\n" +
				"#endif\r\n" +
				"	varying vec4 vGroundWeight;\r\n" +
				"#endif\r\n" +
				"varying vec3 vNormal;\r\n" +
				"//varying vec3 vViewDirection;\r\n" +
				"varying vec4 vFogWaterTintFOW;\r\n" +
				"varying highp vec3 vWorldPos;\r\n" +
				"\r\n" +
				"#if VSSHOWCLOUDS == 1\r\n" +
				"	varying vec2 vCloudCoords;\r\n" +
				"#endif\r\n" +
				"\r\n" +
				"#if SHOWOWNERVS == 1\r\n" +
				"	varying vec2 vOwnerTexCoords;\r\n" +
				"	varying vec4 vBorderTexCoords;\r\n" +
				"	uniform vec4 uBorderType[64];\r\n" +
				"#endif\r\n" +
				"\r\n" +
				"varying vec4 vWaterCoords;\r\n" +
				"\r\n" +
				"uniform float minOwnerTint;\r\n" +
				"\r\n" +
				"void main()\r\n" +
				"{\r\n" +
				"	vec4 pos = vec4 (POSITION, 1);\r\n" +
				"\r\n" +
				"	pos =  uObjToWorld * pos;\r\n" +
				"\r\n" +
				"	vWorldPos = pos.xyz;\r\n" +
				"\r\n" +
				"#if VSSHOWCLOUDS == 1\r\n" +
				"	vCloudCoords = (vec2 (pos.x, pos.z) + cloudTextureScaleAndOffset.xy) * cloudTextureScaleAndOffset.zw;\r\n" +
				"#endif\r\n" +
				"\r\n" +
				"	vWaterCoords.xy = (vec2 (pos.x, pos.z) + waterTextureScaleAndOffset1.xy) * waterTextureScaleAndOffset1.zw;\r\n" +
				"	vWaterCoords.zw = (vec2 (pos.x, pos.z) + waterTextureScaleAndOffset2.xy) * waterTextureScaleAndOffset2.zw;\r\n" +
				"\r\n" +
				"#if	VSGROUNDTEXTURE == 1\r\n" +
				"	vec2 texSize = vec2 (1.0 / 16.0, 1.0 / 16.0);\r\n" +
				"	vec2 tex = TEXCOORDS * texSize;\r\n" +
				"\r\n" +
				"	vGroundTextureCoords01.xy = tex + vec2 (mod (GROUNDTYPE.x, 16.0), floor (GROUNDTYPE.x * 1.0 / 16.0)) * texSize;\r\n" +
				"	vGroundTextureCoords01.zw = tex + vec2 (mod (GROUNDTYPE.y, 16.0), floor (GROUNDTYPE.y * 1.0 / 16.0)) * texSize;\r\n" +
				"	vGroundTextureCoords2.xy = tex + vec2 (mod (GROUNDTYPE.z, 16.0), floor (GROUNDTYPE.z * 1.0 / 16.0)) * texSize;\r\n" +
				"\r\n" +
				"	vGroundWeight = GROUNDWEIGHT;\r\n" +
				"	vGroundWeight.w = vGroundWeight.w * 0.8 + 0.9;\r\n" +
				"\r\n" +
				"#if VSSHOWROADS == 1\r\n" +
				"	vGroundTextureCoords2.zw = ROADS.xy;\r\n" +
				"#endif\r\n" +
				"\r\n" +
				"#endif\r\n" +
				"\r\n" +
				"float hasOwnerTint = 0.0;\r\n" +
				"float hasFOW;\r\n" +
				"\r\n" +
				"#if SHOWOWNERVS == 1\r\n" +
				"	float samplePos = (GROUNDTYPE.w + ownerSampleOffset) * ownerSamplePositions.w;\r\n" +
				"	vOwnerTexCoords.xy = vec2 (ownerSamplePositions.x, samplePos);\r\n" +
				"\r\n" +
				"	vec4 bt = uBorderType[int(GROUNDTYPE.w) - 1];\r\n" +
				"	vec2 bd = BORDER.xy;\r\n" +
				"\r\n" +
				"	bd *= vec2 (124.0 / 2048.0, 124.0 / 2048.0);\r\n" +
				"\r\n" +
				"	vBorderTexCoords.xy = bd + bt.xy;\r\n" +
				"	hasOwnerTint = floor(vBorderTexCoords.x);\r\n" +
				"	hasFOW = floor(vBorderTexCoords.y);\r\n" +
				"	vBorderTexCoords.x = fract (vBorderTexCoords.x);\r\n" +
				"	vBorderTexCoords.y = fract (vBorderTexCoords.y);\r\n" +
				"	vBorderTexCoords.zw = bd + bt.zw;\r\n" +
				"#endif\r\n" +
				"\r\n" +
				"   pos =  uWorldToClip * pos;\r\n" +
				"   vNormal = NORMAL;\r\n" +
				"\r\n" +
				"   vFogWaterTintFOW.x = clamp((FogParameter.y - pos.z) / (FogParameter.y - FogParameter.x), 0.0, 1.0);\r\n"  +
				"   vFogWaterTintFOW.y = BORDER.z * 0.4;\r\n" +
				"   vFogWaterTintFOW.z = minOwnerTint * hasOwnerTint;\r\n" +
				"   vFogWaterTintFOW.w = hasFOW;\r\n" +
				"\r\n" +
				"   gl_Position = pos;\r\n" +
				"} ";
		}
	}

	/// <summary>
	/// Fragment shader source. It blends three atlas samples by the ground weights and scales by
	/// weight.w, then mixes roads over them by road alpha. Road alpha comes from the roads
	/// texture's alpha, or from the green channel of tRoadsAlpha when ROADSMAPALPHA is 1. It
	/// applies ambient light plus clamped N·L diffuse, then tints toward the owner color, replaces
	/// with water above a threshold, whitens under fog of war when SHOWBORDER is 0, and blends fog
	/// last.
	/// </summary>
	string PixelShaderCode
	{
		// Owner tint: current and history border samples from both border coordinate pairs are
		// mixed by borderBlendFactor, and the history value is scaled by owner alpha. Tint
		// strength is the largest of the history value, the border value and the vertex stage's
		// minimum tint, clamped to 0 to 1.
		get
		{
			// Water example: with depth 0.38, samples 0.8 and 0.5, and waterParameter1.x 0.2, wh =
			// 0.38 + (0.4 - 0.5) * 0.2 = 0.36. Above waterParameter1.y, the color ramp at
			// waterHeight blends in by clamp((p2.x + wh) * p2.y), then moves toward white by (1 -
			// clamp((wh - p1.y) * p1.z)) * p1.w, strongest just above the threshold. A final fog
			// factor of 1 keeps the color; 0 gives fogColor.
			return  "precision mediump float;\r\n" +
				"\r\n" +
				"uniform sampler2D tDiffuse;\r\n" +
				"uniform sampler2D tOwner;\r\n" +
				"uniform sampler2D tBorder;\r\n" +
				"uniform sampler2D tBorderHistory;\r\n" +
				"uniform sampler2D tLevelColor;\r\n" +
				"uniform sampler2D tCloud;\r\n" +
				"uniform sampler2D tFOWMask;\r\n" +
				"uniform sampler2D tWaterMap;\r\n" +
				"uniform sampler2D tWaterColorMap;\r\n" +
				"\r\n" +
				"#if PSSHOWROADS == 1\r\n" +
				"uniform sampler2D tRoads;\r\n" +
				"#if ROADSMAPALPHA == 1\r\n" +
				"uniform sampler2D tRoadsAlpha;\r\n" +
				"#endif\r\n" +
				"#endif\r\n" +
				"\r\n" +
				"uniform vec3 ambientLightColor;\r\n" +
				"\r\n" +
				"uniform vec3 diffuseLightColor;\r\n" +
				"uniform vec3 diffuseLightDirection;\r\n" +
				"\r\n" +
				"uniform vec3 fogColor;\r\n" +
				"\r\n" +
				"uniform float borderBlendFactor;\r\n" +
				"\r\n" +
				"uniform vec2 fowParameter;\r\n" +
				"\r\n" +
				"#if	PSGROUNDTEXTURE == 1\r\n" +
				"	varying highp vec4 vGroundTextureCoords01;\r\n" +
				"#if PSSHOWROADS == 1\r\n" +
				"	varying highp vec4 vGroundTextureCoords2;\r\n" +
				"#else\r\n" +
				"	varying highp vec2 vGroundTextureCoords2;\r\n" +
				"#endif\r\n" +
				"	varying mediump vec4 vGroundWeight;\r\n" +
				"#endif\r\n" +
				"varying highp vec3 vNormal;\r\n" +
				"//varying vec3 vViewDirection;\r\n" +
				"varying highp vec4 vFogWaterTintFOW;\r\n" +
				"varying highp vec3 vWorldPos;\r\n" +
				"\r\n" +
				"#if PSSHOWCLOUDS == 1 || SHOWBORDER == 0\r\n" +
				"	varying highp vec2 vCloudCoords;\r\n" +
				"#endif\r\n" +
				"\r\n" +
				"#if SHOWOWNER == 1 || SHOWBORDER == 0\r\n" +
				"	varying highp vec2 vOwnerTexCoords;\r\n" +
				"	varying highp vec4 vBorderTexCoords;\r\n" +
				"#endif\r\n" +
				"\r\n" +
				"varying vec4 vWaterCoords;\r\n" +
				"\r\n" +
				"varying highp vec2 vTexCoords3;\r\n" +
				"\r\n" +
				"uniform vec4 waterParameter1; //waterCoastRangeScale/waterCoast/waterCoastScale\r\n" +
				"uniform vec4 waterParameter2; //minWater/waterScale\r\n" +
				"\r\n" +
				"void main()\r\n" +
				"{\r\n" +
				"	vec4 color = vec4 (0.0,0.0,0.0,1.0);\r\n" +
				"	vec3 normal = vNormal;\r\n" +
				"\r\n" +
				"#if	PSGROUNDTEXTURE == 1\r\n" +
				"		color.xyz += texture2D(tDiffuse, vGroundTextureCoords01.xy).xyz * vGroundWeight.x;\r\n" +
				"		color.xyz += texture2D(tDiffuse, vGroundTextureCoords01.zw).xyz * vGroundWeight.y;\r\n" +
				"		color.xyz += texture2D(tDiffuse, vGroundTextureCoords2.xy).xyz * vGroundWeight.z;\r\n" +
				"		color.xyz *= vGroundWeight.w;\r\n" +
				"\r\n" +
				"#if PSSHOWROADS == 1\r\n" +
				"	#if ROADSMAPALPHA == 1\r\n" +
				"		vec4 roads;\r\n" +
				"		\r\n" +
				"		roads.xyz = texture2D(tRoads, vGroundTextureCoords2.zw).xyz;\r\n" +
				"		roads.w = texture2D(tRoadsAlpha, vGroundTextureCoords2.zw).y;\r\n" +
				"	#else\r\n" +
				"		vec4 roads = texture2D(tRoads, vGroundTextureCoords2.zw);\r\n" +
				"	#endif\r\n" +
				"\r\n" +
				"	color.rgb = mix(color.rgb, roads.rgb, roads.w);\r\n" +
				"#endif\r\n" +
				"#endif\r\n" +
				"\r\n" +
				"	vec3 lightColor = vec3 (0,0,0);\r\n" +
				"\r\n" +
				"	// ambient\r\n" +
				"	lightColor += ambientLightColor;\r\n" +
				"\r\n" +
				"	float diffuseIntense = clamp(dot(diffuseLightDirection, normal), 0.0, 1.0);\r\n" +
				"\r\n" +
				"#if PSSHOWCLOUDS == 1\r\n" +
				"//	diffuseIntense *=  texture2D(tCloud, vCloudCoords).x;\r\n" +
				"#endif\r\n" +
				"\r\n" +
				"    lightColor += diffuseIntense *diffuseLightColor;\r\n" +
				"\r\n" +
				"	color.rgb = color.rgb * lightColor;\r\n" +
				"\r\n" +
				"#if	SHOWBORDER == 1\r\n" +
				"#if SHOWOWNER == 1\r\n" +
				"	vec4 owner = texture2D(tOwner, vOwnerTexCoords.xy);\r\n" +
				"\r\n" +
				"	vec2 factor1;\r\n" +
				"	vec2 factor2;\r\n" +
				"\r\n" +
				"	factor1.x = texture2D(tBorderHistory, vBorderTexCoords.xy).y * owner.w;\r\n" +
				"	factor2.x = texture2D(tBorderHistory, vBorderTexCoords.zw).y * owner.w;\r\n" +
				"\r\n" +
				"	factor1.y = texture2D(tBorder, vBorderTexCoords.xy).y;\r\n" +
				"	factor2.y = texture2D(tBorder, vBorderTexCoords.zw).y;\r\n" +
				"\r\n" +
				"	vec2 factor = mix(factor1, factor2, borderBlendFactor);\r\n" +
				"\r\n" +
				"	factor.x = max (factor.x, factor.y);\r\n" +
				"	factor.x = max (factor.x, vFogWaterTintFOW.z);\r\n" +
				"\r\n" +
				"	color.rgb = mix(color.rgb, owner.rgb, clamp (factor.x, 0.0, 1.0));\r\n" +
				"#endif\r\n" +
				"#endif\r\n" +
				"\r\n" +
				"	//color.rgb = color.rgb * lightColor;\r\n" +
				"\r\n" +
				"/*\tfloat wPos = vWorldPos.y;\r\n" +
				"\r\n" +
				"	wPos +=  clamp(borderBlendFactor, 0.1, 0.9) / 20.0;\r\n" +
				"\r\n" +
				"	color.rgb = mix(color.rgb, vec3 (0.0/255.0,0.0/255.0,255.0/255.0), vFogWaterTintFOW.y); */\r\n" +
				"\r\n" +
				"	float wh = vFogWaterTintFOW.y;\r\n" +
				"\r\n" +
				"	float water1 = texture2D(tWaterMap, vWaterCoords.xy).x;\r\n" +
				"	float water2 = texture2D(tWaterMap, vWaterCoords.zw).y;\r\n" +
				"\r\n" +
				"	float waterHeight = water1 * water2;\r\n" +
				"\r\n" +
				"	wh += (waterHeight - 0.5) * waterParameter1.x;\r\n" +
				"\r\n" +
				"	if (wh > waterParameter1.y)\r\n" +
				"	{\r\n" +
				"		vec3 waterColor = texture2D(tWaterColorMap, vec2 (0.5, waterHeight)).rgb;\r\n" +
				"\r\n" +
				"		waterColor = mix(color.rgb, waterColor, clamp((waterParameter2.x + wh)*waterParameter2.y, 0.0, 1.0));\r\n" +
				"\r\n" +
				"		waterColor = mix(waterColor, vec3  (1.0, 1.0, 1.0), (1.0 - clamp((wh - waterParameter1.y) * waterParameter1.z, 0.0, 1.0)) * waterParameter1.w);\r\n" +
				"\r\n" +
				"		color.rgb = waterColor;\r\n" +
				"	}\r\n" +
				"\r\n" +
				"#if	SHOWBORDER == 0\r\n" +
				"	float cloud = texture2D(tCloud, vCloudCoords).x;\r\n" +
				"	float fowMask = texture2D(tFOWMask, vBorderTexCoords.xy).y;\r\n" +
				"\r\n" +
				"	color.rgb = mix(color.rgb, vec3  (1.0, 1.0, 1.0), (1.0 - (cloud * fowParameter.x + fowParameter.y)) * (vFogWaterTintFOW.w * fowMask));\r\n" +
				"#endif\r\n" +
				"\r\n" +
				"	color.rgb = vFogWaterTintFOW.x * color.rgb + (1.0 - vFogWaterTintFOW.x) * fogColor;\r\n" +
				"\r\n" +
				"	gl_FragColor = color;\r\n" +
				"}\r\n";
		}
	}

	/// <summary>
	/// Maps an instance texture name to the unit Update binds it on, 0 to 8. Matching is exact and
	/// case-sensitive, and any other name returns -1.
	/// </summary>
	public override int GetTextureSlot(string name)
	{
		switch (name)
		{
			case "DiffuseMap":
			{
				return 0;
			}
			case "OwnerMap":
			{
				return 1;
			}
			case "BorderMap":
			{
				return 2;
			}
			case "BorderHistoryMap":
			{
				return 3;
			}
			case "CloudMap":
			{
				return 4;
			}
			case "FOWMaskMap":
			{
				return 5;
			}
			case "WaterMap":
			{
				return 6;
			}
			case "WaterColorMap":
			{
				return 7;
			}
			case "RoadsMap":
			{
				return 8;
			}
		}
		return -1;
	}
	/// <summary>
	/// Maps parameter names to fixed slots 0 to 22, and any other name returns -1. The slot numbers
	/// follow this switch's order, not the order in which Update uploads uniforms.
	/// </summary>
	public override int GetParameterSlot(string name)
	{
		switch (name)
		{
			case "ObjectToWorld":
			{
				return 0;
			}
			case "WorldToClip":
			{
				return 1;
			}
			case "AmbientLightColor":
			{
				return 2;
			}
			case "DiffuseLightColor":
			{
				return 3;
			}
			case "DiffuseLightDirection":
			{
				return 4;
			}
			case "CameraPosition":
			{
				return 5;
			}
			case "FogParameter":
			{
				return 6;
			}
			case "FogColor":
			{
				return 7;
			}
			case "OwnerSamplePositions":
			{
				return 8;
			}
			case "OwnerSampleOffset":
			{
				return 9;
			}
			case "BorderBlendFactor":
			{
				return 10;
			}
			case "StepHeight":
			{
				return 11;
			}
			case "ShowBorders":
			{
				return 12;
			}
			case "MinOwnerTint":
			{
				return 13;
			}
			case "GroundTextureScaleAndOffset":
			{
				return 14;
			}
			case "CloudTextureScaleAndOffset":
			{
				return 15;
			}
			case "WaterTextureScaleAndOffset1":
			{
				return 16;
			}
			case "WaterTextureScaleAndOffset2":
			{
				return 17;
			}
			case "WaterParameter1":
			{
				return 18;
			}
			case "WaterParameter2":
			{
				return 19;
			}
			case "FOWParameter":
			{
				return 20;
			}
			case "BorderType":
			{
				return 21;
			}
			case "DisableRoads":
			{
				return 22;
			}
		}
		return -1;
	}}
