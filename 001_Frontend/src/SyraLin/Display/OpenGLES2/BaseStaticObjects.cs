/*
 * Builds and binds OpenGL ES 2 shader programs for drawing static objects with a diffuse map and
 * light map, plus optional clouds, projected shadows and fog. BaseStaticObjectsFactory hands out
 * BaseStaticObjectsInstance objects. Callers fill an instance's textures and values through
 * properties or numbered slots, then call its Update, which has the factory choose the shader
 * variant that matches the instance's flags. The factory compiles each vertex and pixel shader
 * variant once from embedded source with prepended #define lines, links one program per flag
 * combination, and caches all three until Reset. A revision counter compared against each instance
 * makes instances forget their remembered program after a Reset.
 */
using System;
using System.Text;
using System.Collections.Generic;
using OpenTK.Graphics.ES20;

namespace SyraLin.Display.OpenGLES2
{
	public class BaseStaticObjectsFactory : PipelineConfig.Factory
	{
		/// <summary>
		/// Bumped by Reset; Update compares it with the instance's copy, so a program remembered
		/// from before the caches were cleared is never reused.
		/// </summary>
		private int m_Revision;
		/// <summary>
		/// One state object reused for every Update; only its program and vertex input signature
		/// are rewritten before it is applied.
		/// </summary>
		protected DeviceState m_State = new DeviceState();

		/// <summary>
		/// Compiled shader handles keyed by their feature bits: at most 4 vertex variants (2 bits)
		/// and 8 pixel variants (3 bits), each shared by every program that needs it.
		/// </summary>
		protected Dictionary<uint, int> m_VertexShaders = new Dictionary<uint, int>();
		protected Dictionary<uint, int> m_PixelShaders = new Dictionary<uint, int>();

		/// <summary>
		/// Linked programs keyed by the combined mask from Update, so at most 32 entries, each
		/// holding its uniform locations and last stored values.
		/// </summary>
		private Dictionary<uint, ProgramInformation> m_Programs = new Dictionary<uint, ProgramInformation>();

		public BaseStaticObjectsFactory ()
		{
		}

		public override IPipelineConfiguration CreateInstance()
		{
			return new BaseStaticObjectsInstance (this);
		}

		/// <summary>
		/// Empties all three caches, so the next Update on any instance compiles and links again
		/// through the new revision.
		/// </summary>
		public override void Reset ()
		{
			m_VertexShaders.Clear ();
			m_PixelShaders.Clear ();
			m_Programs.Clear ();

			++m_Revision;
		}

		/// <summary>
		/// Texture units for the named maps; they must agree with the SetTexture units and the
		/// sampler values written by SetInt in Update. Unknown names give -1.
		/// </summary>
		public override int GetTextureSlot(string name)
		{
			switch (name)
			{
			case "DiffuseMap": return 0;
			case "LightMap": return 1;
			case "CloudMap": return 2;
			case "FogMap": return 3;
			case "ShadowMap": return 4;
			}

			return -1;
		}

		public override string Name
		{
			get { return "BaseStaticObjects"; }
		}

		/// <summary>
		/// Per-program record: the linked handle, its vertex input signature, and for each uniform
		/// its location (-1 when the program has no such active uniform) paired with a stored copy
		/// that the Set*Shadow helpers receive by ref.
		/// </summary>
		internal class ProgramInformation
		{
			public int m_Program;
			public DataSignature m_InputSignature;

			public int m_cloudTextureScaleAndOffsetLocation;
			public Math.Vector4 cloudTextureScaleAndOffsetShadow;
			public int m_ambientLightColorLocation;
			public Math.Vector3 ambientLightColorShadow;
			public int m_diffuseLightColorLocation;
			public Math.Vector3 diffuseLightColorShadow;
			public int m_diffuseLightDirectionLocation;
			public Math.Vector3 diffuseLightDirectionShadow;
			public int m_fogColorLocation;
			public Math.Vector3 fogColorShadow;
			public int m_lightScaleLocation;
			public Math.Vector3 lightScaleShadow;
			public int m_FogParameterLocation;
			public Math.Vector2 FogParameterShadow;
			public int m_uObjToWorldLocation;
			public Math.Matrix uObjToWorldShadow;
			public int m_uWorldToClipLocation;
			public Math.Matrix uWorldToClipShadow;
			public int m_CameraPositionLocation;
			public Math.Vector3 CameraPositionShadow;
			public int m_cloudScaleAndOffsetLocation;
			public Math.Vector2 cloudScaleAndOffsetShadow;
			public int m_shadowParameterLocation;
			public Math.Vector4 shadowParameterShadow;
			public int m_shadowResponseLocation;
			public Math.Vector3 shadowResponseShadow;
		}

		/// <summary>
		/// Picks, creates if needed, and binds the program for the instance's flags, then binds its
		/// textures and uploads its uniform values. Always returns true.
		/// </summary>
		internal bool Update(BaseStaticObjectsInstance instance)
		{
			// Bits 0 and 1 come from the VS* flags and select the vertex shader variant; the
			// vertex shader cache is keyed by this value.
			uint psMask = 0;
			psMask |= (instance.VSSHOWSHADOWS & 1);
			psMask |= ((instance.VSSHOWCLOUDS & 1) << 1);

			// Bits 0 to 2 come from the PS* flags and select the pixel shader variant. Example:
			// shadows, clouds and fog all on give psMask 3, vsMask 7, and mask 3 << 16 | 7 =
			// 196615.
			uint vsMask = 0;
			vsMask |= (instance.PSSHOWSHADOWS & 1);
			vsMask |= ((instance.PSSHOWCLOUDS & 1) << 1);
			vsMask |= ((instance.PSSHOWFOG & 1) << 2);

			// Shift binds tighter than |, so the two masks occupy separate bit ranges and each
			// combination gives a distinct key.
			uint mask = psMask << 16 | vsMask;


			ProgramInformation program = null;

			bool programChanged = false;

			// After a Reset the instance's cached program points into cleared dictionaries;
			// setting the variant to uint.MaxValue, which no mask can equal, forces the lookup
			// below.
			if (m_Revision != instance.m_Revision)
			{
				instance.m_Revision = m_Revision;
				instance.m_CurrentProgrammVariant = uint.MaxValue;
			}

			// Fast path: same flags as the last call on this instance, so no dictionary lookup and
			// no new uniform locations are needed.
			if (mask == instance.m_CurrentProgrammVariant)
			{
				program = instance.m_CurrentProgram;
			}
			else
			{
				instance.m_CurrentProgrammVariant = mask;
				if (!m_Programs.TryGetValue (mask, out program))
				{
					int vertexShader;
					if (!m_VertexShaders.TryGetValue (psMask, out vertexShader))
					{
						var definitions = new StringBuilder ();
						// Each flag becomes a "#define NAME 0" or "#define NAME 1" line, which the
						// shader source tests with #if NAME == 1.
						definitions.Append ("#define ").Append ("VSSHOWSHADOWS").Append (' ').Append (psMask & 1);

						definitions.AppendLine ()
							.Append ("#define ").Append ("VSSHOWCLOUDS").Append (' ').Append ((psMask >> 1) & 1);

						definitions.AppendLine ();

						vertexShader = m_Device.CreateShader (All.VertexShader, VertexShaderCode, definitions.ToString ());
						m_VertexShaders.Add (psMask, vertexShader);
					}

					int pixelShaders;
					if (!m_PixelShaders.TryGetValue (vsMask, out pixelShaders))
					{
						var definitions = new StringBuilder ();
						definitions.Append ("#define ").Append ("PSSHOWSHADOWS").Append (' ').Append (vsMask & 1);

						definitions.AppendLine ()
							.Append ("#define ").Append ("PSSHOWCLOUDS").Append (' ').Append ((vsMask >> 1) & 1);

						definitions.AppendLine ()
							.Append ("#define ").Append ("PSSHOWFOG").Append (' ').Append ((vsMask >> 2) & 1);

						definitions.AppendLine ();

						pixelShaders = m_Device.CreateShader (All.FragmentShader, PixelShaderCode, definitions.ToString ());
						m_PixelShaders.Add (vsMask, pixelShaders);
					}

					// New program: link, derive its vertex input signature, cache it, and mark it
					// so that locations and sampler units are fetched once below.
					program = new ProgramInformation ();
					program.m_Program = m_Device.CreateProgramm (vertexShader, pixelShaders);

					var inputSignature = m_Device.GetProgramInputSignature (program.m_Program);
					program.m_InputSignature = (DataSignature)m_Device.CreateDataSignature (inputSignature, 0);
					m_Programs.Add (mask, program);
					programChanged = true;
				}

				instance.m_CurrentProgram = program;
			}

			// The state carrying the program is applied before any uniform is written, because GL
			// uniform calls act on the program currently in use.
			m_State.m_Program = program.m_Program;
			m_State.m_VertexInputSignature = program.m_InputSignature;
			m_Device.SetDeviceState (m_State);

			// Only a newly linked program needs this; its locations are kept in the record, and
			// the sampler unit values written here stay with the program object.
			if (programChanged)
			{
				int location;

				location = m_Device.GetUniformLocation (program.m_Program, "tDiffuse");
				if (location != -1)
				{
					// Sampler tDiffuse reads unit 0, matching SetTexture(0, DiffuseMap) and
					// GetTextureSlot("DiffuseMap").
					SetInt (location, 0);
				}

				location = m_Device.GetUniformLocation (program.m_Program, "tLight");
				if (location != -1)
				{
					SetInt (location, 1);
				}

				location = m_Device.GetUniformLocation (program.m_Program, "tCloud");
				if (location != -1)
				{
					SetInt (location, 2);
				}

				location = m_Device.GetUniformLocation (program.m_Program, "tFog");
				if (location != -1)
				{
					SetInt (location, 3);
				}

				// Uniforms that a variant compiles out report -1; each upload below is skipped for
				// those.
				program.m_cloudTextureScaleAndOffsetLocation = m_Device.GetUniformLocation (program.m_Program, "cloudTextureScaleAndOffset");
				program.m_ambientLightColorLocation = m_Device.GetUniformLocation (program.m_Program, "ambientLightColor");
				program.m_diffuseLightColorLocation = m_Device.GetUniformLocation (program.m_Program, "diffuseLightColor");
				program.m_diffuseLightDirectionLocation = m_Device.GetUniformLocation (program.m_Program, "diffuseLightDirection");
				program.m_fogColorLocation = m_Device.GetUniformLocation (program.m_Program, "fogColor");
				program.m_lightScaleLocation = m_Device.GetUniformLocation (program.m_Program, "lightScale");
				program.m_FogParameterLocation = m_Device.GetUniformLocation (program.m_Program, "FogParameter");
				program.m_uObjToWorldLocation = m_Device.GetUniformLocation (program.m_Program, "uObjToWorld");
				program.m_uWorldToClipLocation = m_Device.GetUniformLocation (program.m_Program, "uWorldToClip");
				program.m_CameraPositionLocation = m_Device.GetUniformLocation (program.m_Program, "CameraPosition");
				program.m_cloudScaleAndOffsetLocation = m_Device.GetUniformLocation (program.m_Program, "cloudScaleAndOffset");

				location = m_Device.GetUniformLocation (program.m_Program, "tShadow");
				if (location != -1)
				{
					SetInt (location, 4);
				}

				program.m_shadowParameterLocation = m_Device.GetUniformLocation (program.m_Program, "shadowParameter");
				program.m_shadowResponseLocation = m_Device.GetUniformLocation (program.m_Program, "shadowResponse");
			}

			// Textures are bound on every call, including when the flags leave a map unused by the
			// current variant.
			m_Device.SetTexture (0, instance.DiffuseMap);
			m_Device.SetTexture (1, instance.LightMap);
			m_Device.SetTexture (2, instance.CloudMap);

			m_Device.SetTexture (3, instance.FogMap);
			if (program.m_cloudTextureScaleAndOffsetLocation != -1)
			{
				// Each upload passes the instance's current value and the program's stored copy,
				// so each program keeps its own record of what it was last given.
				SetVec4Shadow (program.m_cloudTextureScaleAndOffsetLocation, instance.CloudTextureScaleAndOffset, ref program.cloudTextureScaleAndOffsetShadow);
			}

			if (program.m_ambientLightColorLocation != -1)
			{
				SetVec3Shadow (program.m_ambientLightColorLocation, instance.AmbientLightColor, ref program.ambientLightColorShadow);
			}

			if (program.m_diffuseLightColorLocation != -1)
			{
				SetVec3Shadow (program.m_diffuseLightColorLocation, instance.DiffuseLightColor, ref program.diffuseLightColorShadow);
			}

			if (program.m_diffuseLightDirectionLocation != -1)
			{
				SetVec3Shadow (program.m_diffuseLightDirectionLocation, instance.DiffuseLightDirection, ref program.diffuseLightDirectionShadow);
			}

			if (program.m_fogColorLocation != -1)
			{
				SetVec3Shadow (program.m_fogColorLocation, instance.FogColor, ref program.fogColorShadow);
			}

			if (program.m_lightScaleLocation != -1)
			{
				SetVec3Shadow (program.m_lightScaleLocation, instance.LightScale, ref program.lightScaleShadow);
			}

			if (program.m_FogParameterLocation != -1)
			{
				// FogParameter x and y are the clip-space depths where fog goes from 0 to 1.
				// Example: (10, 110) with depth 60 gives vFog 0.5.
				SetVec2Shadow (program.m_FogParameterLocation, instance.FogParameter, ref program.FogParameterShadow);
			}

			if (program.m_uObjToWorldLocation != -1)
			{
				SetMat4Shadow (program.m_uObjToWorldLocation, instance.ObjectToWorld, ref program.uObjToWorldShadow);
			}

			if (program.m_uWorldToClipLocation != -1)
			{
				SetMat4Shadow (program.m_uWorldToClipLocation, instance.WorldToClip, ref program.uWorldToClipShadow);
			}

			if (program.m_CameraPositionLocation != -1)
			{
				SetVec3Shadow (program.m_CameraPositionLocation, instance.CameraPosition, ref program.CameraPositionShadow);
			}

			if (program.m_cloudScaleAndOffsetLocation != -1)
			{
				// CloudParameter feeds the cloudScaleAndOffset uniform: the cloud texel is
				// multiplied by x and y is added.
				SetVec2Shadow (program.m_cloudScaleAndOffsetLocation, instance.CloudParameter, ref program.cloudScaleAndOffsetShadow);
			}

			// The shadow map goes to unit 4, which the sampler value set from the tShadow location
			// points at.
			m_Device.SetTexture (4, instance.ShadowMap);
			if (program.m_shadowParameterLocation != -1)
			{
				SetVec4Shadow (program.m_shadowParameterLocation, instance.ShadowParameter, ref program.shadowParameterShadow);
			}

			if (program.m_shadowResponseLocation != -1)
			{
				SetVec3Shadow (program.m_shadowResponseLocation, instance.ShadowResponse, ref program.shadowResponseShadow);
			}

			return true;
		}

		/// <summary>
		/// Vertex shader: cloud coordinates are (world xz + cloudTextureScaleAndOffset.xy) * .zw;
		/// shadow coordinates use shadowParameter as x/z scale and offset pairs and are produced
		/// only when clouds are on as well; fog is a clamped 0 to 1 depth ratio.
		/// </summary>
		private string VertexShaderCode
		{
			get
			{
				return "attribute vec3 POSITION;\r\nattribute vec2 TEXCOORD;\r\nattribute vec2 TEXCOORD2;\r\n\r\nvarying vec2 vTexCoords;\r\nvarying vec2 vTexCoords2;\r\nvarying float vFog;\r\n\r\n#if VSSHOWCLOUDS == 1\r\nvarying vec2 vCloudCoords;\r\n#if VSSHOWSHADOWS == 1\r\nvarying vec2 vShadowCoords;\r\n#endif\r\n#endif\r\n\r\nuniform mat4 uObjToWorld;\r\nuniform mat4 uWorldToClip;\r\n\r\nuniform vec3 CameraPosition;\r\nuniform vec2 FogParameter;\r\n\r\nuniform vec4 cloudTextureScaleAndOffset;\r\nuniform vec4 shadowParameter;\r\n\r\nvoid main()\r\n{\r\n\tvec4 pos = vec4 (POSITION.x, POSITION.y, POSITION.z, 1.0);\r\n\r\n\tvec4 vPosition = uObjToWorld * pos;\r\n\r\n#if VSSHOWCLOUDS == 1\r\n\tvCloudCoords = (vec2 (vPosition.x, vPosition.z) + cloudTextureScaleAndOffset.xy) * cloudTextureScaleAndOffset.zw;\r\n\r\n#if VSSHOWSHADOWS == 1\r\n\tvShadowCoords = vec2 (vPosition.x * shadowParameter.x + shadowParameter.y, vPosition.z * shadowParameter.z + shadowParameter.w);\r\n#endif\r\n#endif\r\n\r\n\tvPosition = uWorldToClip * vPosition;\r\n\tvFog = clamp((vPosition.z - FogParameter.x) / (FogParameter.y - FogParameter.x), 0.0, 1.0);\r\n\tvTexCoords = TEXCOORD;\r\n\tvTexCoords2 = TEXCOORD2;\r\n\r\n\tgl_Position = vPosition;\r\n}\r\n ";
			}
		}

		/// <summary>
		/// Pixel shader: diffuse times light-map color times lightScale times a shadow factor.
		/// Example: cloud texel 0.8 with cloudScaleAndOffset (0.5, 0.5) gives 0.9; a shadow dot
		/// product of 1 lowers it by 0.5 to 0.4. With fog on, color becomes fog.w * color +
		/// fog.rgb.
		/// </summary>
		private string PixelShaderCode
		{
			get
			{
				return "precision mediump float;\r\n\r\nvarying highp vec2 vTexCoords;\r\nvarying highp vec2 vTexCoords2;\r\nvarying highp float vFog;\r\n\r\n#if PSSHOWCLOUDS == 1\r\nvarying highp vec2 vCloudCoords;\r\n#endif\r\n\r\n#if PSSHOWSHADOWS == 1\r\nvarying highp vec2 vShadowCoords;\r\n#endif\r\n\r\nuniform sampler2D tDiffuse;\r\nuniform sampler2D tLight;\r\nuniform sampler2D tCloud;\r\nuniform sampler2D tFog;\r\n\r\nuniform vec3 ambientLightColor;\r\n\r\nuniform vec3 diffuseLightColor;\r\nuniform vec3 diffuseLightDirection;\r\n\r\nuniform vec3 fogColor;\r\nuniform float fogFactor;\r\n\r\nuniform vec3 lightScale;\r\n\r\n#if PSSHOWCLOUDS == 1\r\nuniform vec2 cloudScaleAndOffset;\r\n#endif\r\n\r\n#if PSSHOWSHADOWS == 1\r\nuniform sampler2D tShadow;\r\nuniform vec3 shadowResponse;\r\n#endif\r\n\r\nvoid main()\r\n{\r\n\tvec4 color;\r\n\t\r\n\tcolor.w = 1.0;\r\n\tcolor.xyz = texture2D(tDiffuse, vTexCoords).xyz; \r\n\r\n\tfloat shadow = 1.0;\r\n\r\n#if PSSHOWCLOUDS == 1\r\n\tshadow = texture2D(tCloud, vCloudCoords).x * cloudScaleAndOffset.x +  cloudScaleAndOffset.y;\r\n\r\n#if PSSHOWSHADOWS\r\n\tvec3 projShadows = texture2D(tShadow, vShadowCoords).xyz;\r\n\r\n\tshadow -= clamp(dot (projShadows, shadowResponse), 0.0, 1.0) * 0.5;\r\n#endif\r\n\r\n#endif\r\n\r\n    vec3 light = texture2D(tLight, vTexCoords2).xyz * lightScale;\r\n\r\n\tcolor.rgb = color.rgb * light * shadow;\r\n\r\n#if PSSHOWFOG == 1\r\n\tvec4 fog = texture2D(tFog, vec2 (0.5, vFog));\r\n\r\n\tcolor.xyz = fog.w * color.xyz + fog.xyz;\r\n#endif\r\n\r\n\tgl_FragColor = color;\r\n}\r\n";
			}
		}

		/// <summary>
		/// Name-to-slot table for SetParameter; the numbers must stay in step with that switch.
		/// Unknown names give -1.
		/// </summary>
		public override int GetParameterSlot(string name)
		{
			switch (name)
			{
			case "ObjectToWorld": return 0;
			case "WorldToClip": return 1;

			case "AmbientLightColor": return 2;
			case "DiffuseLightColor": return 3;
			case "DiffuseLightDirection": return 4;

			case "CameraPosition": return 5;
			case "FogParameter": return 6;
			case "FogColor": return 7;

			case "CloudTextureScaleAndOffset": return 8;

			case "LightScale": return 9;

			case "CloudParameter": return 10;

			case "ShadowParameter": return 11;
			case "ShadowResponse": return 12;
			case "DisableClouds": return 13;
			case "DisableFog": return 14;
			}

			return -1;
		}
	}

	public class BaseStaticObjectsInstance : PipelineConfig.Instance, IBaseStaticObjects, IPipelineConfiguration
	{
		private ITexture m_DiffuseMap;
		private ITexture m_LightMap;
		private ITexture m_CloudMap;
		private ITexture m_FogMap;
		private ITexture m_ShadowMap;

		private Math.Matrix m_ObjectToWorld;
		private Math.Matrix m_WorldToClip;

		private Math.Vector3 m_AmbientLightColor;
		private Math.Vector3 m_DiffuseLightColor;
		private Math.Vector3 m_DiffuseLightDirection;

		private Math.Vector3 m_CameraPosition;
		private Math.Vector2 m_FogParameter;
		private Math.Vector3 m_FogColor;

		private Math.Vector4 m_CloudTextureScaleAndOffset;

		private Math.Vector3 m_LightScale;

		private Math.Vector2 m_CloudParameter;

		private Math.Vector4 m_ShadowParameter;
		private Math.Vector3 m_ShadowResponse;

		private bool m_DisableClouds;
		private bool m_DisableFog;

		/// <summary>
		/// Last program chosen for this instance, valid only while m_Revision matches the factory
		/// and m_CurrentProgrammVariant matches the current flags.
		/// </summary>
		internal BaseStaticObjectsFactory.ProgramInformation m_CurrentProgram;
		/// <summary>
		/// Starts at uint.MaxValue so the first Update always goes through the lookup.
		/// </summary>
		internal uint m_CurrentProgrammVariant = uint.MaxValue;
		internal int m_Revision;

		public BaseStaticObjectsInstance (BaseStaticObjectsFactory factory) : base(factory)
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
		/// Casts the boxed value to the type the slot expects, so a value of the wrong type throws
		/// InvalidCastException. Slots outside 0 to 14 are ignored.
		/// </summary>
		public override void SetParameter(int slot, object value)
		{
			switch (slot)
			{
			case 0:
				m_ObjectToWorld = (Math.Matrix)value;
				return;

			case 1:
				m_WorldToClip = (Math.Matrix)value;
				return;

			case 2:
				m_AmbientLightColor = (Math.Vector3)value;
				return;

			case 3:
				m_DiffuseLightColor = (Math.Vector3)value;
				return;

			case 4:
				m_DiffuseLightDirection = (Math.Vector3)value;
				return;

			case 5:
				m_CameraPosition = (Math.Vector3)value;
				return;

			case 6:
				m_FogParameter = (Math.Vector2)value;
				return;

			case 7:
				m_FogColor = (Math.Vector3)value;
				return;

			case 8:
				m_CloudTextureScaleAndOffset = (Math.Vector4)value;
				return;

			case 9:
				m_LightScale = (Math.Vector3)value;
				return;

			case 10:
				m_CloudParameter = (Math.Vector2)value;
				return;

			case 11:
				m_ShadowParameter = (Math.Vector4)value;
				return;

			case 12:
				m_ShadowResponse = (Math.Vector3)value;
				return;

			case 13:
				m_DisableClouds = (bool)value;
				return;

			case 14:
				m_DisableFog = (bool)value;
				return;
			}
		}

		public override bool Update()
		{
			// Only valid for instances made by BaseStaticObjectsFactory.CreateInstance, since
			// m_Factory is cast back to that type.
			return ((BaseStaticObjectsFactory)m_Factory).Update (this);
		}

		#region IBaseStaticObjects Members
		public Math.Matrix ObjectToWorld
		{
			get { return m_ObjectToWorld; }
			set { m_ObjectToWorld = value; }
		}

		public Math.Matrix WorldToClip
		{
			get { return m_WorldToClip; }
			set { m_WorldToClip = value; }
		}

		public Math.Vector3 AmbientLightColor
		{
			get { return m_AmbientLightColor; }
			set { m_AmbientLightColor = value; }
		}

		public Math.Vector3 DiffuseLightColor
		{
			get { return m_DiffuseLightColor; }
			set { m_DiffuseLightColor = value; }
		}

		public Math.Vector3 DiffuseLightDirection
		{
			get { return m_DiffuseLightDirection; }
			set { m_DiffuseLightDirection = value; }
		}

		public Math.Vector3 CameraPosition
		{
			get { return m_CameraPosition; }
			set { m_CameraPosition = value; }
		}

		public Math.Vector2 FogParameter
		{
			get { return m_FogParameter; }
			set { m_FogParameter = value; }
		}

		public Math.Vector3 FogColor
		{
			get { return m_FogColor; }
			set { m_FogColor = value; }
		}

		public Math.Vector4 CloudTextureScaleAndOffset
		{
			get { return m_CloudTextureScaleAndOffset; }
			set { m_CloudTextureScaleAndOffset = value; }
		}

		public Math.Vector3 LightScale
		{
			get { return m_LightScale; }
			set { m_LightScale = value; }
		}

		public Math.Vector2 CloudParameter
		{
			get { return m_CloudParameter; }
			set { m_CloudParameter = value; }
		}

		public Math.Vector4 ShadowParameter
		{
			get { return m_ShadowParameter; }
			set { m_ShadowParameter = value; }
		}

		public Math.Vector3 ShadowResponse
		{
			get { return m_ShadowResponse; }
			set { m_ShadowResponse = value; }
		}

		public bool DisableClouds
		{
			get { return m_DisableClouds; }
			set { m_DisableClouds = value; }
		}

		public bool DisableFog
		{
			get { return m_DisableFog; }
			set { m_DisableFog = value; }
		}

		/// <summary>
		/// Shadow variants need both a shadow map and a nonzero ShadowResponse; a zero response
		/// turns the feature off even when a map is set.
		/// </summary>
		internal uint PSSHOWSHADOWS
		{
			get 
			{
				if (ShadowMap != null && ShadowResponse != Math.Vector3.Zero)
				{
					return 1;
				}

				return 0;
			}
		}

		internal uint VSSHOWSHADOWS
		{
			get 
			{
				if (ShadowMap != null && ShadowResponse != Math.Vector3.Zero)
				{
					return 1;
				}

				return 0;
			}
		}

		/// <summary>
		/// Clouds need a cloud map and DisableClouds false.
		/// </summary>
		internal uint PSSHOWCLOUDS
		{
			get 
			{
				if (!DisableClouds && CloudMap != null)
				{
					return 1;
				}

				return 0;
			}
		}

		internal uint VSSHOWCLOUDS
		{
			get 
			{
				if (!DisableClouds && CloudMap != null)
				{
					return 1;
				}

				return 0;
			}
		}

		/// <summary>
		/// Fog depends only on DisableFog; FogMap being null does not switch fog off.
		/// </summary>
		internal uint PSSHOWFOG
		{
			get 
			{
				if (!DisableFog)
				{
					return 1;
				}

				return 0;
			}
		}

		/// <summary>
		/// Copies every IBaseStaticObjects property through the setters; the textures are the same
		/// objects as the source's. The cached program and revision are not copied, so the next
		/// Update works them out again.
		/// </summary>
		public void CopyFrom(IBaseStaticObjects source)
		{
			DiffuseMap = source.DiffuseMap;
			LightMap = source.LightMap;

			CloudMap = source.CloudMap;
			FogMap = source.FogMap;
			ShadowMap = source.ShadowMap;

			ObjectToWorld = source.ObjectToWorld;
			WorldToClip = source.WorldToClip;

			AmbientLightColor = source.AmbientLightColor;
			DiffuseLightColor = source.DiffuseLightColor;
			DiffuseLightDirection = source.DiffuseLightDirection;

			CameraPosition = source.CameraPosition;
			FogParameter = source.FogParameter;
			FogColor = source.FogColor;
			CloudTextureScaleAndOffset = source.CloudTextureScaleAndOffset;

			LightScale = source.LightScale;

			CloudParameter = source.CloudParameter;

			ShadowParameter = source.ShadowParameter;
			ShadowResponse = source.ShadowResponse;

			DisableClouds = source.DisableClouds;
			DisableFog = source.DisableFog;
		}

		#endregion
	}
}
