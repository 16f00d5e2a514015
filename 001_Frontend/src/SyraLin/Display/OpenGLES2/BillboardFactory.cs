using System.Collections.Generic;
using System.Text;
using OpenTK.Graphics.ES20;
using SyraLin.Display.OpenGLES2.PipelineConfig;
using SyraLin.Display.Pipeline;
using SyraLin.Math;

namespace SyraLin.Display.OpenGLES2
{
	/// <summary>
	/// GLES2 pipeline of the "Billboard" configuration (Draw.Components.Billboard). Quads come as
	/// float2 POSITION (-0.5..0.5) and float2 TEXCOORD and are set up in object space: axes by
	/// OrientationMode from the object-space view direction ObjectToCamera, size by Scale, shift by
	/// Pivot, then AdditionalTransform and ObjectToWorld. BlendMode picks the blend state
	/// (1 add, 2 soft add, 3 subtract, 4 multiply, other values alpha blend, premultiplied).
	/// </summary>
	public class BillboardFactory : Factory
	{
		internal class ProgramInformation
		{
			public int m_Program;
			public DataSignature m_InputSignature;
			public Dictionary<string, int> m_Locations = new Dictionary<string, int>();
			public Matrix uObjToWorldShadow;
			public Matrix uWorldToClipShadow;
			public Matrix AdditionalTransformShadow;
		}

		protected DeviceState m_State = new DeviceState();
		protected Dictionary<uint, int> m_VertexShaders = new Dictionary<uint, int>();
		protected Dictionary<uint, int> m_PixelShaders = new Dictionary<uint, int>();
		private Dictionary<uint, ProgramInformation> m_Programs = new Dictionary<uint, ProgramInformation>();
		private int m_Revision;

		public BillboardFactory()
		{
			m_State.m_BlendEnabled = true;
			m_State.m_CullFaceEnabled = false;
			m_State.m_BlendSourceAlpha = ConvertBlendSource(BlendSource.Zero);
			m_State.m_BlendDestinationAlpha = ConvertBlendSource(BlendSource.One);
		}

		public override IPipelineConfiguration CreateInstance()
		{
			return new BillboardInstance(this);
		}

		public override void Reset()
		{
			m_VertexShaders.Clear();
			m_PixelShaders.Clear();
			m_Programs.Clear();
			++m_Revision;
		}

		public override int GetTextureSlot(string name)
		{
			switch (name)
			{
				case "Texture": return 0;
				case "MaskTexture": return 1;
				default: return -1;
			}
		}

		/// <summary>
		/// Slots follow BillboardInstance.SetParameter.
		/// </summary>
		public override int GetParameterSlot(string name)
		{
			return System.Array.IndexOf(BillboardInstance.s_ParameterNames, name);
		}

		public override string Name { get { return "Billboard"; } }

		internal bool Update(BillboardInstance instance)
		{
			uint vertexVariant = ((uint)instance.OrientationMode & 7u) | (((uint)instance.CameraOffsetMode & 3u) << 3);
			uint pixelVariant = (instance.AlphaMask ? 1u : 0u)
				| ((instance.AlphaTestRef > 0.0f ? 1u : 0u) << 1)
				| (((uint)instance.BlendMode & 7u) << 2)
				| (instance.TEXTUREALPHA << 5);
			uint programId = (vertexVariant << 16) | pixelVariant;

			if (m_Revision != instance.m_Revision)
			{
				instance.m_Revision = m_Revision;
				instance.m_CurrentProgrammVariant = uint.MaxValue;
			}

			ProgramInformation rProg;
			bool rNew = false;
			if (programId == instance.m_CurrentProgrammVariant)
			{
				rProg = instance.m_CurrentProgram;
			}
			else
			{
				instance.m_CurrentProgrammVariant = programId;
				if (!m_Programs.TryGetValue(programId, out rProg))
				{
					int programVs;
					if (!m_VertexShaders.TryGetValue(vertexVariant, out programVs))
					{
						var sb = new StringBuilder();
						sb.Append("#define ORIENTATION ").Append(vertexVariant & 7u).AppendLine();
						sb.Append("#define CAMERA_OFFSET_MODE ").Append((vertexVariant >> 3) & 3u).AppendLine();
						programVs = m_Device.CreateShader(All.VertexShader, VertexShaderCode, sb.ToString());
						m_VertexShaders.Add(vertexVariant, programVs);
					}
					int programFs;
					if (!m_PixelShaders.TryGetValue(pixelVariant, out programFs))
					{
						var sb = new StringBuilder();
						sb.Append("#define PS_ALPHAMASK ").Append(pixelVariant & 1u).AppendLine();
						sb.Append("#define ALPHATEST ").Append((pixelVariant >> 1) & 1u).AppendLine();
						sb.Append("#define BLENDMODE ").Append((pixelVariant >> 2) & 7u).AppendLine();
						sb.Append("#define TEXTUREALPHA ").Append((pixelVariant >> 5) & 1u).AppendLine();
						programFs = m_Device.CreateShader(All.FragmentShader, PixelShaderCode, sb.ToString());
						m_PixelShaders.Add(pixelVariant, programFs);
					}

					rProg = new ProgramInformation();
					rProg.m_Program = m_Device.CreateProgramm(programVs, programFs);
					rProg.m_InputSignature = (DataSignature)m_Device.CreateDataSignature(m_Device.GetProgramInputSignature(rProg.m_Program), 0);
					m_Programs.Add(programId, rProg);
					rNew = true;
				}
				instance.m_CurrentProgram = rProg;
			}

			m_State.m_Program = rProg.m_Program;
			m_State.m_VertexInputSignature = rProg.m_InputSignature;
			m_State.m_DepthMask = instance.DepthWrite;
			SetBlendState(instance.BlendMode);
			m_Device.SetDeviceState(m_State);

			if (rNew)
			{
				string[] samplers = { "tTexture", "tTextureAlpha", "tMaskTexture" };
				for (int i = 0; i < samplers.Length; ++i)
				{
					int sampler = m_Device.GetUniformLocation(rProg.m_Program, samplers[i]);
					if (sampler != -1)
						SetInt(sampler, i);
				}
			}

			m_Device.SetTexture(0, instance.Texture);
			m_Device.SetTexture(2, instance.MaskTexture);

			int location = Location(rProg, "uObjToWorld");
			if (location != -1) SetMat4Shadow(location, instance.ObjectToWorld, ref rProg.uObjToWorldShadow);
			location = Location(rProg, "uWorldToClip");
			if (location != -1) SetMat4ClipShadow(location, instance.WorldToClip, ref rProg.uWorldToClipShadow);
			location = Location(rProg, "AdditionalTransform");
			if (location != -1) SetMat4Shadow(location, instance.AdditionalTransform, ref rProg.AdditionalTransformShadow);

			SetVec4Uniform(rProg, "Scale", instance.Scale);
			SetVec4Uniform(rProg, "Color", instance.Color);
			SetVec4Uniform(rProg, "Pivot", instance.Pivot);
			SetVec4Uniform(rProg, "ObjectToCamera", instance.ObjectToCamera);
			SetVec4Uniform(rProg, "TextureOffsetZoom", instance.TextureOffsetZoom);
			SetVec3Uniform(rProg, "BillboardObjectXAxis", instance.BillboardObjectXAxis);
			SetVec3Uniform(rProg, "BillboardObjectYAxis", instance.BillboardObjectYAxis);
			SetFloatUniform(rProg, "OffsetToCamera", instance.OffsetToCamera);
			SetFloatUniform(rProg, "LodBias", instance.LodBias);
			SetFloatUniform(rProg, "AlphaTestRef", instance.AlphaTestRef);
			SetFloatUniform(rProg, "HighlightFactor", instance.HighlightFactor);
			return true;
		}

		private void SetBlendState(int blendMode)
		{
			BlendFunction function = BlendFunction.Add;
			BlendSource source = BlendSource.One;
			BlendSource destination = BlendSource.OneMinusSourceAlpha;
			switch (blendMode)
			{
				case 1: destination = BlendSource.One; break;
				case 2: source = BlendSource.OneMinusDestinationColor; destination = BlendSource.One; break;
				case 3: function = BlendFunction.ReverseSubtract; destination = BlendSource.One; break;
				case 4: source = BlendSource.DestinationColor; destination = BlendSource.Zero; break;
			}
			m_State.m_BlendEquationRGB = ConvertFunction(function);
			m_State.m_BlendSourceRGB = ConvertBlendSource(source);
			m_State.m_BlendDestinationRGB = ConvertBlendSource(destination);
		}

		private int Location(ProgramInformation prog, string name)
		{
			int location;
			if (!prog.m_Locations.TryGetValue(name, out location))
			{
				location = m_Device.GetUniformLocation(prog.m_Program, name);
				prog.m_Locations.Add(name, location);
			}
			return location;
		}

		private void SetFloatUniform(ProgramInformation prog, string name, float value)
		{
			int location = Location(prog, name);
			if (location != -1) SetFloat(location, value);
		}

		private void SetVec3Uniform(ProgramInformation prog, string name, Vector3 value)
		{
			int location = Location(prog, name);
			if (location != -1) SetVec3(location, value);
		}

		private void SetVec4Uniform(ProgramInformation prog, string name, Vector4 value)
		{
			int location = Location(prog, name);
			if (location != -1) SetVec4(location, value);
		}

		private string VertexShaderCode
		{
			get
			{
				return
@"attribute vec2 POSITION;
attribute vec2 TEXCOORD;

uniform mat4 uObjToWorld;
uniform mat4 uWorldToClip;
uniform mat4 AdditionalTransform;
uniform vec4 Scale;
uniform vec4 Pivot;
uniform vec4 ObjectToCamera;
uniform float OffsetToCamera;
uniform vec4 TextureOffsetZoom;
uniform vec3 BillboardObjectXAxis;
uniform vec3 BillboardObjectYAxis;

varying vec2 vTexCoord;
varying vec2 vMaskCoord;

void main()
{
	// object-space direction to the camera
	vec3 toCamera = normalize(ObjectToCamera.xyz + vec3(0.0, 0.0, 0.00001));
	vec3 X;
	vec3 Y;
#if ORIENTATION == 1
	Y = normalize(BillboardObjectYAxis);
	X = normalize(cross(Y, toCamera));
#elif ORIENTATION == 3
	X = normalize(BillboardObjectXAxis);
	Y = normalize(cross(toCamera, X));
#elif ORIENTATION == 4
	X = normalize(cross(normalize(BillboardObjectYAxis), toCamera));
	Y = cross(toCamera, X);
#else
	X = BillboardObjectXAxis;
	Y = BillboardObjectYAxis;
#endif

	vec2 corner = (POSITION - Pivot.xy) * Scale.xy;
	vec3 local = (AdditionalTransform * vec4(X * corner.x + Y * corner.y, 1.0)).xyz;

#if CAMERA_OFFSET_MODE == 1
	local += toCamera * OffsetToCamera * ObjectToCamera.w;
#elif CAMERA_OFFSET_MODE == 2
	local += toCamera * OffsetToCamera;
#endif
	vec3 world = (uObjToWorld * vec4(local, 1.0)).xyz;
#if CAMERA_OFFSET_MODE == 3
	world += normalize((uObjToWorld * vec4(toCamera, 0.0)).xyz) * OffsetToCamera;
#endif

	gl_Position = uWorldToClip * vec4(world, 1.0);
	vTexCoord = TEXCOORD * TextureOffsetZoom.zw + TextureOffsetZoom.xy;
	vMaskCoord = TEXCOORD;
}
";
			}
		}

		private string PixelShaderCode
		{
			get
			{
				return
@"precision mediump float;
varying highp vec2 vTexCoord;
varying highp vec2 vMaskCoord;

uniform sampler2D tTexture;
#if TEXTUREALPHA == 1
uniform sampler2D tTextureAlpha;
#endif
#if PS_ALPHAMASK == 1
uniform sampler2D tMaskTexture;
#endif
uniform vec4 Color;
uniform float LodBias;
uniform float AlphaTestRef;
uniform float HighlightFactor;

void main()
{
	vec4 result = texture2D(tTexture, vTexCoord, LodBias);
#if TEXTUREALPHA == 1
	result.a = texture2D(tTextureAlpha, vTexCoord, LodBias).y;
#endif
	result *= Color;
#if PS_ALPHAMASK == 1
	result.a *= texture2D(tMaskTexture, vMaskCoord).a;
#endif
#if ALPHATEST == 1
	if (result.a < AlphaTestRef)
		discard;
#endif
#if BLENDMODE >= 1 && BLENDMODE <= 3
	result.rgb *= HighlightFactor;
#endif
#if BLENDMODE == 4
	// multiply: transparent parts leave the target as it is
	result.rgb = mix(vec3(1.0), result.rgb, result.a);
#else
	result.rgb *= result.a;
#endif
	gl_FragColor = result;
}
";
			}
		}
	}

	/// <summary>
	/// Settings of one billboard; the factory turns them into program variant, blend state and
	/// uniforms in Update.
	/// </summary>
	public class BillboardInstance : Instance, IBillboard
	{
		internal static readonly string[] s_ParameterNames = { "ObjectToWorld", "WorldToClip", "Scale", "Color", "LodBias", "BillboardObjectXAxis", "BillboardObjectYAxis", "SoftBillboardParams", "DistortionBillboardParams", "AdditionalTransform", "Pivot", "ObjectToCamera", "OffsetToCamera", "TextureOffsetZoom", "AlphaMask", "OrientationMode", "CameraOffsetMode", "AlphaTestRef", "BlendMode", "HighlightFactor", "DepthWrite" };

		internal BillboardFactory.ProgramInformation m_CurrentProgram;
		internal uint m_CurrentProgrammVariant = uint.MaxValue;
		internal int m_Revision;
		internal uint TEXTUREALPHA { get { return HasSeperatedAlpha(Texture) ? 1u : 0u; } }

		public BillboardInstance(BillboardFactory factory) : base(factory)
		{
			AdditionalTransform = Matrix.Identity;
			BillboardObjectXAxis = new Vector3(1, 0, 0);
			BillboardObjectYAxis = new Vector3(0, 1, 0);
			TextureOffsetZoom = new Vector4(0, 0, 1, 1);
			Scale = new Vector4(1, 1, 0, 0);
			Color = Vector4.One;
			HighlightFactor = 1.0f;
		}

		public ITexture Texture { get; set; }
		public ITexture MaskTexture { get; set; }
		public Matrix ObjectToWorld { get; set; }
		public Matrix WorldToClip { get; set; }
		public Vector4 Scale { get; set; }
		public Vector4 Color { get; set; }
		public float LodBias { get; set; }
		public Vector3 BillboardObjectXAxis { get; set; }
		public Vector3 BillboardObjectYAxis { get; set; }
		public Vector4 SoftBillboardParams { get; set; }
		public Vector4 DistortionBillboardParams { get; set; }
		public Matrix AdditionalTransform { get; set; }
		public Vector4 Pivot { get; set; }
		public Vector4 ObjectToCamera { get; set; }
		public float OffsetToCamera { get; set; }
		public Vector4 TextureOffsetZoom { get; set; }
		public bool AlphaMask { get; set; }
		public int OrientationMode { get; set; }
		public int CameraOffsetMode { get; set; }
		public float AlphaTestRef { get; set; }
		public int BlendMode { get; set; }
		public float HighlightFactor { get; set; }
		public bool DepthWrite { get; set; }

		public override void SetTexture(int slot, ITexture texture)
		{
			if (slot == 0) Texture = texture;
			else if (slot == 1) MaskTexture = texture;
		}

		/// <summary>
		/// Slots are the indices of s_ParameterNames; the value must be the boxed property type.
		/// </summary>
		public override void SetParameter(int slot, object value)
		{
			if (slot >= 0 && slot < s_ParameterNames.Length)
				GetType().GetProperty(s_ParameterNames[slot]).SetValue(this, value);
		}

		public override bool Update()
		{
			return ((BillboardFactory)m_Factory).Update(this);
		}

		public void CopyFrom(IBillboard source)
		{
			Texture = source.Texture;
			MaskTexture = source.MaskTexture;
			ObjectToWorld = source.ObjectToWorld;
			WorldToClip = source.WorldToClip;
			Scale = source.Scale;
			Color = source.Color;
			LodBias = source.LodBias;
			BillboardObjectXAxis = source.BillboardObjectXAxis;
			BillboardObjectYAxis = source.BillboardObjectYAxis;
			SoftBillboardParams = source.SoftBillboardParams;
			DistortionBillboardParams = source.DistortionBillboardParams;
			AdditionalTransform = source.AdditionalTransform;
			Pivot = source.Pivot;
			ObjectToCamera = source.ObjectToCamera;
			OffsetToCamera = source.OffsetToCamera;
			TextureOffsetZoom = source.TextureOffsetZoom;
			AlphaMask = source.AlphaMask;
			OrientationMode = source.OrientationMode;
			CameraOffsetMode = source.CameraOffsetMode;
			AlphaTestRef = source.AlphaTestRef;
			BlendMode = source.BlendMode;
			HighlightFactor = source.HighlightFactor;
			DepthWrite = source.DepthWrite;
		}
	}
}
