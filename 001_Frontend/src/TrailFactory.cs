using System.Collections.Generic;
using System.Linq;
using System.Text;
using SyraLin.Math;
using OpenTK.Graphics.ES20;

public class TrailFactory : SyraLin.Display.OpenGLES2.PipelineConfig.Factory
{
	protected SyraLin.Display.OpenGLES2.DeviceState m_State = new SyraLin.Display.OpenGLES2.DeviceState();

	protected Dictionary<uint, int> m_VertexShaders = new Dictionary<uint, int>();
	protected Dictionary<uint, int> m_PixelShaders = new Dictionary<uint, int>();
	private Dictionary<uint, ProgramInformation> m_Programs = new Dictionary<uint, ProgramInformation>();

	private int m_Revision;

	public TrailFactory()
	{
		m_State.m_BlendEnabled = true;
	}

	public override SyraLin.Display.IPipelineConfiguration CreateInstance()
	{
		return new TrailInstance(this);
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
			case "NormalTexture": return 1;
			case "ParamTexture": return 2;
			default: return -1;
		}
	}

	public override string Name { get { return "Trail"; } }

	internal bool Update(TrailInstance instance)
	{
		uint headerProgram = 0;
		headerProgram |= (instance.VSLIGHT & 0x1);
		headerProgram |= ((instance.VSNORMALMAPPING & 0x1) << 1);

		uint programVariant = 0;
		programVariant |= (instance.PSLIGHT & 0x1);
		programVariant |= ((instance.PSNORMALMAPPING & 0x1) << 1);
		programVariant |= ((instance.TEXTUREMAPPING & 0x3) << 2);
		programVariant |= ((instance.TEXTURECLIP & 0x1) << 4);
		programVariant |= ((instance.ALPHATEST & 0x1) << 5);
		programVariant |= ((instance.TEXTUREALPHA & 0x1) << 6);
		programVariant |= ((instance.PARAMTEXTUREALPHA & 0x1) << 7);

		uint programId = (headerProgram << 16) | programVariant;

		ProgramInformation rProg = null;
		bool rNew = false;

		if (m_Revision != instance.m_Revision)
		{
			instance.m_Revision = m_Revision;
			instance.m_CurrentProgrammVariant = uint.MaxValue;
		}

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
				if (!m_VertexShaders.TryGetValue(headerProgram, out programVs))
				{
					var sb = new StringBuilder();
					sb.Append("#define ");
					sb.Append("VSLIGHT");
					sb.Append(" ");
					sb.Append(headerProgram & 0x1);
					sb.AppendLine();
					sb.Append("#define ");
					sb.Append("VSNORMALMAPPING");
					sb.Append(" ");
					sb.Append((headerProgram >> 1) & 0x1);
					sb.AppendLine();

					programVs = m_Device.CreateShader(All.VertexShader, VertexShaderCode, sb.ToString());
					m_VertexShaders.Add(headerProgram, programVs);
				}

				int programFs;
				if (!m_PixelShaders.TryGetValue(programVariant, out programFs))
				{
					var sb = new StringBuilder();
					sb.Append("#define ");
					sb.Append("PSLIGHT");
					sb.Append(" ");
					sb.Append(programVariant & 0x1);
					sb.AppendLine();
					sb.Append("#define ");
					sb.Append("PSNORMALMAPPING");
					sb.Append(" ");
					sb.Append((programVariant >> 1) & 0x1);
					sb.AppendLine();
					sb.Append("#define ");
					sb.Append("TEXTUREMAPPING");
					sb.Append(" ");
					sb.Append((programVariant >> 2) & 0x3);
					sb.AppendLine();
					sb.Append("#define ");
					sb.Append("TEXTURECLIP");
					sb.Append(" ");
					sb.Append((programVariant >> 4) & 0x1);
					sb.AppendLine();
					sb.Append("#define ");
					sb.Append("ALPHATEST");
					sb.Append(" ");
					sb.Append((programVariant >> 5) & 0x1);
					sb.AppendLine();
					sb.Append("#define ");
					sb.Append("TEXTUREALPHA");
					sb.Append(" ");
					sb.Append((programVariant >> 6) & 0x1);
					sb.AppendLine();
					sb.Append("#define ");
					sb.Append("PARAMTEXTUREALPHA");
					sb.Append(" ");
					sb.Append((programVariant >> 7) & 0x1);
					sb.AppendLine();

					programFs = m_Device.CreateShader(All.FragmentShader, PixelShaderCode, sb.ToString());
					m_PixelShaders.Add(programVariant, programFs);
				}

				rProg = new ProgramInformation();
				rProg.m_Program = m_Device.CreateProgramm(programVs, programFs);
				var info = m_Device.GetProgramInputSignature(rProg.m_Program);
				rProg.m_InputSignature = (SyraLin.Display.OpenGLES2.DataSignature)m_Device.CreateDataSignature(info, 0);

				m_Programs.Add(programId, rProg);
				rNew = true;
			}

			instance.m_CurrentProgram = rProg;
		}

		m_State.m_Program = rProg.m_Program;
		m_State.m_VertexInputSignature = rProg.m_InputSignature;
		m_State.m_BlendEquationRGB = ConvertFunction(instance.BlendOperation);
		m_State.m_BlendSourceRGB = ConvertBlendSource(instance.SourceBlend);
		m_State.m_BlendDestinationRGB = ConvertBlendSource(instance.DestinationBlend);
		m_State.m_BlendDestinationAlpha = ConvertBlendSource(instance.DestinationBlendAlpha);
		m_State.m_BlendSourceAlpha = ConvertBlendSource(instance.SourceBlendAlpha);
		m_State.m_DepthMask = instance.DepthWrite;
		m_State.m_DepthTestEnabled = instance.DepthTestEnabled;
		
		m_Device.SetDeviceState(m_State);
		
		if (rNew)
		{
			int uniform;

			uniform = m_Device.GetUniformLocation(rProg.m_Program, "tTexture");
			if (uniform != -1)
			{
				SetInt(uniform, 0);
			}
			uniform = m_Device.GetUniformLocation(rProg.m_Program, "tTextureAlpha");
			if (uniform != -1)
			{
				SetInt(uniform, 1);
			}
			uniform = m_Device.GetUniformLocation(rProg.m_Program, "tNormalTexture");
			if (uniform != -1)
			{
				SetInt(uniform, 2);
			}
			uniform = m_Device.GetUniformLocation(rProg.m_Program, "tParamTexture");
			if (uniform != -1)
			{
				SetInt(uniform, 3);
			}
			uniform = m_Device.GetUniformLocation(rProg.m_Program, "tParamTextureAlpha");
			if (uniform != -1)
			{
				SetInt(uniform, 4);
			}

			rProg.m_uObjToWorldLocation = m_Device.GetUniformLocation(rProg.m_Program, "uObjToWorld");
			rProg.m_uWorldToClipLocation = m_Device.GetUniformLocation(rProg.m_Program, "uWorldToClip");
			rProg.m_uModelLocation = m_Device.GetUniformLocation(rProg.m_Program, "uModel");
			rProg.m_ColorLocation = m_Device.GetUniformLocation(rProg.m_Program, "Color");
			rProg.m_TextureSplitsLocation = m_Device.GetUniformLocation(rProg.m_Program, "TextureSplits");
			rProg.m_TrailWidthLocation = m_Device.GetUniformLocation(rProg.m_Program, "TrailWidth");
			rProg.m_TextureOffsetLocation = m_Device.GetUniformLocation(rProg.m_Program, "TextureOffset");
			rProg.m_RangeStartLocation = m_Device.GetUniformLocation(rProg.m_Program, "RangeStart");
			rProg.m_RangeEndLocation = m_Device.GetUniformLocation(rProg.m_Program, "RangeEnd");
			rProg.m_FadeStartLocation = m_Device.GetUniformLocation(rProg.m_Program, "FadeStart");
			rProg.m_FadeEndLocation = m_Device.GetUniformLocation(rProg.m_Program, "FadeEnd");
			rProg.m_AlphaTestLocation = m_Device.GetUniformLocation(rProg.m_Program, "AlphaTest");
			rProg.m_CameraPositionLocation = m_Device.GetUniformLocation(rProg.m_Program, "CameraPosition");
			rProg.m_ambientLightColorLocation = m_Device.GetUniformLocation(rProg.m_Program, "ambientLightColor");
			rProg.m_diffuseLightColorLocation = m_Device.GetUniformLocation(rProg.m_Program, "diffuseLightColor");
			rProg.m_diffuseLightDirectionLocation = m_Device.GetUniformLocation(rProg.m_Program, "diffuseLightDirection");
		}

		m_Device.SetTexture(0, instance.Texture);
		m_Device.SetTexture(2, instance.NormalTexture);
		m_Device.SetTexture(3, instance.ParamTexture);

		if (rProg.m_uObjToWorldLocation != -1) { SetMat4Shadow(rProg.m_uObjToWorldLocation, instance.ObjectToWorld, ref rProg.uObjToWorldShadow); }
		if (rProg.m_uWorldToClipLocation != -1) { SetMat4Shadow(rProg.m_uWorldToClipLocation, instance.WorldToClip, ref rProg.uWorldToClipShadow); }
		if (rProg.m_uModelLocation != -1) { SetMat4Shadow(rProg.m_uModelLocation, instance.Model, ref rProg.uModelShadow); }
		if (rProg.m_ColorLocation != -1) { SetVec4Shadow(rProg.m_ColorLocation, instance.Color, ref rProg.ColorShadow); }
		if (rProg.m_TextureSplitsLocation != -1) { SetVec4Shadow(rProg.m_TextureSplitsLocation, instance.TextureSplits, ref rProg.TextureSplitsShadow); }
		if (rProg.m_TrailWidthLocation != -1) { SetFloatShadow(rProg.m_TrailWidthLocation, instance.TrailWidth, ref rProg.TrailWidthShadow); }
		if (rProg.m_TextureOffsetLocation != -1) { SetFloatShadow(rProg.m_TextureOffsetLocation, instance.TextureOffset, ref rProg.TextureOffsetShadow); }
		if (rProg.m_RangeStartLocation != -1) { SetFloatShadow(rProg.m_RangeStartLocation, instance.RangeStart, ref rProg.RangeStartShadow); }
		if (rProg.m_RangeEndLocation != -1) { SetFloatShadow(rProg.m_RangeEndLocation, instance.RangeEnd, ref rProg.RangeEndShadow); }
		if (rProg.m_FadeStartLocation != -1) { SetFloatShadow(rProg.m_FadeStartLocation, instance.FadeStart, ref rProg.FadeStartShadow); }
		if (rProg.m_FadeEndLocation != -1) { SetFloatShadow(rProg.m_FadeEndLocation, instance.FadeEnd, ref rProg.FadeEndShadow); }
		if (rProg.m_AlphaTestLocation != -1) { SetFloatShadow(rProg.m_AlphaTestLocation, instance.AlphaTest, ref rProg.AlphaTestShadow); }
		if (rProg.m_CameraPositionLocation != -1) { SetVec3Shadow(rProg.m_CameraPositionLocation, instance.CameraPosition, ref rProg.CameraPositionShadow); }
		if (rProg.m_ambientLightColorLocation != -1) { SetVec3Shadow(rProg.m_ambientLightColorLocation, instance.AmbientLightColor, ref rProg.ambientLightColorShadow); }
		if (rProg.m_diffuseLightColorLocation != -1) { SetVec3Shadow(rProg.m_diffuseLightColorLocation, instance.DiffuseLightColor, ref rProg.diffuseLightColorShadow); }
		if (rProg.m_diffuseLightDirectionLocation != -1) { SetVec3Shadow(rProg.m_diffuseLightDirectionLocation, instance.DiffuseLightDirection, ref rProg.diffuseLightDirectionShadow); }

		return true;
	}

	private string VertexShaderCode
	{
		get
		{
			return
@"attribute vec3 POSITION;
attribute vec3 TEXCOORD;
attribute vec4 TANGENT;
attribute vec3 NORMAL;

uniform mat4 uObjToWorld;
uniform mat4 uWorldToClip;
uniform mat4 uModel;

#if VSLIGHT == 1
uniform vec3 CameraPosition;
#endif

varying highp vec3 vTexCoord;

#if VSLIGHT == 1
varying highp vec3 vNormal;
#if VSNORMALMAPPING == 1
varying highp vec3 vTangent;
varying highp vec3 vBinormal;
#endif
varying highp vec3 vViewDirection;
#endif

void main()
{
	vec3 worldPosition = (uModel * vec4(POSITION + vec3(uObjToWorld[0][3], uObjToWorld[1][3], uObjToWorld[2][3]), 1.0)).xyz;
	vec4 clipPosition = uWorldToClip * vec4(worldPosition, 1.0);

	gl_Position = clipPosition;
	vTexCoord = TEXCOORD;

#if VSLIGHT == 1
	vNormal = NORMAL;
#if VSNORMALMAPPING == 1
	vTangent = TANGENT.xyz;
	vBinormal = normalize(cross(NORMAL, TANGENT.xyz) * TANGENT.w);
#endif
	vViewDirection = normalize(CameraPosition - clipPosition.xyz);
#endif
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
varying highp vec3 vTexCoord;
#if PSLIGHT == 1
varying highp vec3 vNormal;
#if PSNORMALMAPPING == 1
varying highp vec3 vTangent;
varying highp vec3 vBinormal;
#endif
varying highp vec3 vViewDirection;
#endif

uniform sampler2D tTexture;
#if TEXTUREALPHA == 1
uniform sampler2D tTextureAlpha;
#endif

#if PSNORMALMAPPING == 1
uniform sampler2D tNormalTexture;
#endif

uniform sampler2D tParamTexture;

uniform vec4 Color;
uniform vec4 TextureSplits;
uniform float TrailWidth;
uniform float TextureOffset;
uniform float RangeStart;
uniform float RangeEnd;
uniform float FadeStart;
uniform float FadeEnd;
uniform float AlphaTest;

#if PSLIGHT == 1
uniform vec3 ambientLightColor;
uniform vec3 diffuseLightColor;
uniform vec3 diffuseLightDirection;
#endif

#if ALPHATEST == 1
void DoAlphaTest(float alpha)
{
	if (alpha < AlphaTest)
		discard;
}
#else
void DoAlphaTest(float alpha)
{
}
#endif

vec2 GetTexCoord(vec2 uv, out float alpha)
{
	alpha = 1.0;
	vec2 result = uv;
	result.x /= TrailWidth;
	if (result.x < RangeStart)
		discard;
	if (RangeEnd < result.x)
		discard;

#if TEXTURECLIP == 1
	float length = RangeEnd - RangeStart;
	result.x = (result.x - RangeStart) / length;
#else
	alpha = smoothstep(RangeStart, RangeStart + FadeStart, result.x) * smoothstep(-RangeEnd, -RangeEnd + FadeEnd, -result.x);
#endif

#if TEXTUREMAPPING == 0
	// Stretch
#elif TEXTUREMAPPING == 1
	// Bevel
	if (uv.x > TextureSplits.x && uv.x < TrailWidth - TextureSplits.z)
	{
		float l = TextureSplits.x;
		float r = TextureSplits.z;
		float w = TrailWidth;
		float x = uv.x;
		result.x = (l * -w + l * x + l + r * x - x) / (l + r - w);
	}
	else if (uv.x <= TextureSplits.x)
	{
		result.x *= TrailWidth;
	}
	else
	{
		result.x = 1.0 - (TrailWidth - (result.x * TrailWidth));
	}

	if (uv.y > TextureSplits.y && uv.y < 1.0 - TextureSplits.w)
	{
		float l = TextureSplits.y;
		float r = TextureSplits.w;
		float w = 1.0;
		float x = uv.y;
		result.y = (l * -w + l * x + l + r * x - x) / (l + r - w);
	}
#else
	// Tile
	result.x *= TrailWidth;
#endif

	result.x += TextureOffset;
	return result;
}

void main()
{
	vec2 uv = vTexCoord.xy / vTexCoord.z;

	float alpha = 1.0;
	vec2 st = GetTexCoord(uv, alpha);

#if TEXTUREALPHA == 1
	alpha *= texture2D(tTextureAlpha, st).y;
#endif

	vec4 color = texture2D(tTexture, st) * Color;
	color.a *= alpha;
	DoAlphaTest(color.a);
	uv.x /= TrailWidth;
	color *= texture2D(tParamTexture, min(vec2(1.0), max(vec2(0.0), uv)));

#if PSLIGHT == 1

#if PSNORMALMAPPING == 1
	vec3 normal = texture2D(tNormalTexture, st).xyz * 2.0 - 1.0;
	normal = normal.x * vTangent + normal.y * vBinormal + normal.z * vNormal;
	normal = normalize(normal);
#else
	vec3 normal = vNormal;
#endif

	color *= vec4(ambientLightColor + vec3(min(1.0, max(0.0, dot(diffuseLightDirection, normal)))) * diffuseLightColor, 1.0);
#endif

	gl_FragColor = color;
}

";
		}
	}

	public override int GetParameterSlot(string name)
	{
		switch (name)
		{
			case "Model": return 0;
			case "ObjectToWorld": return 1;
			case "WorldToClip": return 2;
			case "TextureMapping": return 3;
			case "Color": return 4;
			case "TextureSplits": return 5;
			case "TextureClipMode": return 6;
			case "PositionOffset": return 7;
			case "BlendOperation": return 8;
			case "SourceBlend": return 9;
			case "DestinationBlend": return 10;
			case "DestinationBlendAlpha": return 11;
			case "SourceBlendAlpha": return 12;
			case "TrailWidth": return 13;
			case "TextureOffset": return 14;
			case "RangeStart": return 15;
			case "RangeEnd": return 16;
			case "FadeStart": return 17;
			case "FadeEnd": return 18;
			case "DepthWrite": return 19;
			case "DepthTestEnabled": return 20;
			case "AlphaTest": return 21;
			case "CameraPosition": return 22;
			case "AmbientLightColor": return 23;
			case "DiffuseLightColor": return 24;
			case "DiffuseLightDirection": return 25;
			case "Light": return 26;
			default: return -1;
		}
	}

	internal class ProgramInformation
	{
		public int m_Program;
		public SyraLin.Display.OpenGLES2.DataSignature m_InputSignature;
		public int m_uObjToWorldLocation;
		public Matrix uObjToWorldShadow;
		public int m_uWorldToClipLocation;
		public Matrix uWorldToClipShadow;
		public int m_uModelLocation;
		public Matrix uModelShadow;
		public int m_ColorLocation;
		public Vector4 ColorShadow;
		public int m_TextureSplitsLocation;
		public Vector4 TextureSplitsShadow;
		public int m_TrailWidthLocation;
		public float TrailWidthShadow;
		public int m_TextureOffsetLocation;
		public float TextureOffsetShadow;
		public int m_RangeStartLocation;
		public float RangeStartShadow;
		public int m_RangeEndLocation;
		public float RangeEndShadow;
		public int m_FadeStartLocation;
		public float FadeStartShadow;
		public int m_FadeEndLocation;
		public float FadeEndShadow;
		public int m_AlphaTestLocation;
		public float AlphaTestShadow;
		public int m_CameraPositionLocation;
		public Vector3 CameraPositionShadow;
		public int m_ambientLightColorLocation;
		public Vector3 ambientLightColorShadow;
		public int m_diffuseLightColorLocation;
		public Vector3 diffuseLightColorShadow;
		public int m_diffuseLightDirectionLocation;
		public Vector3 diffuseLightDirectionShadow;
	}
}
