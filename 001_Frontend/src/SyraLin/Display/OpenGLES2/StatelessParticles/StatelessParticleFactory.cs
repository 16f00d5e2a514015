using System.Collections.Generic;
using System.Text;
using OpenTK.Graphics.ES20;
using SyraLin.Display.OpenGLES2.PipelineConfig;
using SyraLin.Display.Pipeline;
using SyraLin.Math;

namespace SyraLin.Display.OpenGLES2.StatelessParticles
{
	/// <summary>
	/// GLES2 pipeline of the "StatelessParticle" configuration. Every particle is computed in the
	/// vertex shader from the phase time and the random values of its vertices, so nothing is
	/// simulated on the CPU: age from time and birth offset, start point from the emitter shape,
	/// motion from the path mode, size over life from ScaleSamples, frame from the sprite sheet.
	/// </summary>
	public class StatelessParticleFactory : Factory
	{
		internal class ProgramInformation
		{
			public int m_Program;
			public DataSignature m_InputSignature;
			public Dictionary<string, int> m_Locations = new Dictionary<string, int>();
			public Matrix uWorldToClipShadow;
			public Matrix uPositionShadow;
		}

		// Name and bit width of each shader switch, in the order they are packed.
		private static readonly string[] s_VertexSwitches = { "SHAPE", "PATHMODE", "ALIGNMODE", "SPRITESHEET", "RANDOMFLIPH", "RANDOMFLIPV", "ANIMATIONMODE", "DISTRIBUTION", "DAMPENING", "EMITTERSPREADMODE", "SIZERANDOMNESSKEEPASPECT", "BLENDTARGET" };
		private static readonly int[] s_VertexSwitchBits = { 2, 2, 2, 1, 1, 1, 2, 1, 1, 2, 1, 1 };
		private static readonly string[] s_PixelSwitches = { "ALPHATEST", "TEXTUREALPHA", "PARAMTEXTURE", "PARAMTEXTUREALPHA" };
		private static readonly int[] s_PixelSwitchBits = { 1, 1, 1, 1 };

		private static readonly string[] s_FloatUniforms = { "PhaseTime", "LifeTime", "LifeTimeRandomness", "ParticleCount", "Burst", "ClampMaxTime", "Gravity", "Thickness", "Spread", "FramesPerSecond", "SpriteColumns", "SpriteRows", "InitialFrame", "AlphaTestRef" };

		protected DeviceState m_State = new DeviceState();
		protected Dictionary<uint, int> m_VertexShaders = new Dictionary<uint, int>();
		protected Dictionary<uint, int> m_PixelShaders = new Dictionary<uint, int>();
		private Dictionary<ulong, ProgramInformation> m_Programs = new Dictionary<ulong, ProgramInformation>();
		private int m_Revision;

		public StatelessParticleFactory()
		{
			m_State.m_BlendEnabled = true;
			m_State.m_CullFaceEnabled = false;
			m_State.m_BlendEquationRGB = ConvertFunction(BlendFunction.Add);
			m_State.m_BlendSourceRGB = ConvertBlendSource(BlendSource.SourceAlpha);
			m_State.m_BlendSourceAlpha = ConvertBlendSource(BlendSource.Zero);
			m_State.m_BlendDestinationAlpha = ConvertBlendSource(BlendSource.One);
		}

		public override IPipelineConfiguration CreateInstance()
		{
			return new StatelessParticleInstance(this);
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
				case "ParamTexture": return 1;
				default: return -1;
			}
		}

		/// <summary>
		/// Slots follow StatelessParticleInstance.SetValueOfSlotTo.
		/// </summary>
		public override int GetParameterSlot(string name)
		{
			string[] names = { "PhaseTime", "WorldToClip", "Position", "Size", "WorldToViewZ", "DepthWrite", "LifeTime", "DeltaPosition", "DeltaAngle", "TargetPosition", "AlphaTestRef", "PathMode", "AlignMode", "Shape", "PathData", "ScaleSamples", "Gravity", "StopOnZeroVelocity", "Thickness", "FramesPerSecond", "SpriteColumns", "SpriteRows", "InitialFrame", "AnimationMode", "RandomFlipH", "RandomFlipV", "EmitterScale", "Distribution", "Spread", "ParticleCount", "Burst", "Color", "SizeRandomness", "LifeTimeRandomness", "EmitterSpreadMode", "SizeRandomnessKeepAspect", "IsBlendTargetEnabled", "DestinationBlend", "ClampMaxTime" };
			return System.Array.IndexOf(names, name);
		}

		public override string Name { get { return "StatelessParticle"; } }

		private static uint Pack(uint[] values, int[] bits)
		{
			uint result = 0;
			int shift = 0;
			for (int i = 0; i < values.Length; ++i)
			{
				result |= (values[i] & ((1u << bits[i]) - 1)) << shift;
				shift += bits[i];
			}
			return result;
		}

		private static string Defines(uint variant, string[] names, int[] bits)
		{
			var sb = new StringBuilder();
			int shift = 0;
			for (int i = 0; i < names.Length; ++i)
			{
				sb.Append("#define ").Append(names[i]).Append(' ').Append((variant >> shift) & ((1u << bits[i]) - 1)).AppendLine();
				shift += bits[i];
			}
			return sb.ToString();
		}

		internal bool Update(StatelessParticleInstance instance)
		{
			uint vertexVariant = Pack(new uint[] { instance.SHAPE, instance.PATHMODE, instance.ALIGNMODE, instance.SPRITESHEET, instance.RANDOMFLIPH, instance.RANDOMFLIPV, instance.ANIMATIONMODE, instance.DISTRIBUTION, instance.DAMPENING, instance.EMITTERSPREADMODE, instance.SIZERANDOMNESSKEEPASPECT, instance.BLENDTARGET }, s_VertexSwitchBits);
			uint pixelVariant = Pack(new uint[] { instance.ALPHATEST, instance.TEXTUREALPHA, instance.ParamTexture != null ? 1u : 0u, instance.PARAMTEXTUREALPHA }, s_PixelSwitchBits);
			ulong programId = ((ulong)vertexVariant << 32) | pixelVariant;

			if (m_Revision != instance.m_Revision)
			{
				instance.m_Revision = m_Revision;
				instance.m_CurrentProgrammVariant = uint.MaxValue;
			}

			ProgramInformation rProg;
			bool rNew = false;
			// The instance caches the program of its last variant; the 64-bit id is folded for it.
			uint cacheKey = vertexVariant ^ (pixelVariant << 24);
			if (cacheKey == instance.m_CurrentProgrammVariant && instance.m_CurrentProgram != null)
			{
				rProg = instance.m_CurrentProgram;
			}
			else
			{
				instance.m_CurrentProgrammVariant = cacheKey;
				if (!m_Programs.TryGetValue(programId, out rProg))
				{
					int programVs;
					if (!m_VertexShaders.TryGetValue(vertexVariant, out programVs))
					{
						programVs = m_Device.CreateShader(All.VertexShader, VertexShaderCode, Defines(vertexVariant, s_VertexSwitches, s_VertexSwitchBits));
						m_VertexShaders.Add(vertexVariant, programVs);
					}
					int programFs;
					if (!m_PixelShaders.TryGetValue(pixelVariant, out programFs))
					{
						programFs = m_Device.CreateShader(All.FragmentShader, PixelShaderCode, Defines(pixelVariant, s_PixelSwitches, s_PixelSwitchBits));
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
			m_State.m_BlendDestinationRGB = ConvertBlendSource(instance.DestinationBlend);
			m_Device.SetDeviceState(m_State);

			if (rNew)
			{
				string[] samplers = { "tTexture", "tTextureAlpha", "tParamTexture", "tParamTextureAlpha" };
				for (int i = 0; i < samplers.Length; ++i)
				{
					int sampler = m_Device.GetUniformLocation(rProg.m_Program, samplers[i]);
					if (sampler != -1)
						SetInt(sampler, i);
				}
			}

			m_Device.SetTexture(0, instance.Texture);
			m_Device.SetTexture(2, instance.ParamTexture);

			SetMat4Shadow(Location(rProg, "uWorldToClip"), instance.WorldToClip, ref rProg.uWorldToClipShadow);
			SetMat4Shadow(Location(rProg, "uPosition"), instance.Position, ref rProg.uPositionShadow);

			float[] floats = { instance.PhaseTime, instance.LifeTime, instance.LifeTimeRandomness, instance.ParticleCount, instance.Burst, instance.ClampMaxTime, instance.Gravity, instance.Thickness, instance.Spread, instance.FramesPerSecond, instance.SpriteColumns, instance.SpriteRows, instance.InitialFrame, instance.AlphaTestRef };
			for (int i = 0; i < floats.Length; ++i)
				SetUniform(rProg, s_FloatUniforms[i], floats[i]);

			SetVec2Uniform(rProg, "Size", instance.Size);
			SetVec2Uniform(rProg, "SizeRandomness", instance.SizeRandomness);
			SetVec4Uniform(rProg, "WorldToViewZ", instance.WorldToViewZ);
			SetVec4Uniform(rProg, "DeltaPosition", instance.DeltaPosition);
			SetVec4Uniform(rProg, "DeltaAngle", instance.DeltaAngle);
			SetVec4Uniform(rProg, "Color", instance.Color);
			SetVec3Uniform(rProg, "TargetPosition", instance.TargetPosition);
			SetVec3Uniform(rProg, "EmitterScale", instance.EmitterScale);
			SetArrayUniform(rProg, "PathData[0]", instance.PathData);
			SetArrayUniform(rProg, "ScaleSamples[0]", instance.ScaleSamples);
			return true;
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

		private void SetUniform(ProgramInformation prog, string name, float value)
		{
			int location = Location(prog, name);
			if (location != -1) SetFloat(location, value);
		}

		private void SetVec2Uniform(ProgramInformation prog, string name, Vector2 value)
		{
			int location = Location(prog, name);
			if (location != -1) SetVec2(location, value);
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

		private void SetArrayUniform(ProgramInformation prog, string name, float[] value)
		{
			int location = Location(prog, name);
			if (location != -1 && value != null) SetFloatArray(location, value);
		}

		private string VertexShaderCode
		{
			get
			{
				return
@"attribute vec4 RANDOMA;
attribute vec4 RANDOMB;
attribute vec4 RANDOMC;
attribute vec4 RANDOMD;
attribute vec2 POSITION;
attribute float SEQINDEX;

uniform mat4 uWorldToClip;
uniform mat4 uPosition;
uniform vec4 WorldToViewZ;
uniform float PhaseTime;
uniform float LifeTime;
uniform float LifeTimeRandomness;
uniform float ParticleCount;
uniform float Burst;
uniform float ClampMaxTime;
uniform float Gravity;
uniform float Thickness;
uniform float Spread;
uniform float FramesPerSecond;
uniform float SpriteColumns;
uniform float SpriteRows;
uniform float InitialFrame;
uniform vec2 Size;
uniform vec2 SizeRandomness;
uniform vec4 DeltaPosition;
uniform vec4 DeltaAngle;
uniform vec4 Color;
uniform vec3 TargetPosition;
uniform vec3 EmitterScale;
uniform vec4 PathData[32];
uniform vec4 ScaleSamples[8];

varying vec2 vTexCoord;
varying vec4 vColor;
varying float vLife;

float Sample(vec4 v, float i)
{
	if (i < 0.5) return v.x;
	if (i < 1.5) return v.y;
	if (i < 2.5) return v.z;
	return v.w;
}

float ScaleAt(float t)
{
	float x = clamp(t, 0.0, 1.0) * 31.0;
	float i0 = floor(x);
	float i1 = min(i0 + 1.0, 31.0);
	float a = Sample(ScaleSamples[int(i0 / 4.0)], mod(i0, 4.0));
	float b = Sample(ScaleSamples[int(i1 / 4.0)], mod(i1, 4.0));
	return mix(a, b, x - i0);
}

vec3 PathAt(float t)
{
	float x = clamp(t, 0.0, 1.0) * 31.0;
	float i0 = floor(x);
	float i1 = min(i0 + 1.0, 31.0);
	return mix(PathData[int(i0)].xyz, PathData[int(i1)].xyz, x - i0);
}

void main()
{
	// age: the cycle is LifeTime long, the particle lives a random part of it
	float life = max(LifeTime * (1.0 - LifeTimeRandomness * (RANDOMA.w * 0.5 + 0.5)), 0.0001);
#if DISTRIBUTION == 1
	float birth = fract(SEQINDEX / max(ParticleCount, 1.0));
#else
	float birth = RANDOMA.x * 0.5 + 0.5;
#endif
	float age = mod(PhaseTime + birth * Burst * LifeTime, max(LifeTime, 0.0001));
	float t = age / life;
	vLife = t;

	// start point in emitter space
	vec3 r = RANDOMB.xyz;
	float rl = max(length(r), 0.0001);
#if SHAPE == 0
	vec3 start = r * 0.5;
#elif SHAPE == 1
	vec3 start = r / rl * (RANDOMB.w * 0.25 + 0.25);
#elif SHAPE == 2
	vec3 start = r / rl * 0.5;
#else
	vec2 ring = normalize(r.xz + vec2(0.0001, 0.0));
	vec3 start = vec3(ring.x, 0.0, ring.y) * (0.5 + Thickness * (RANDOMB.w * 0.5 + 0.5));
#endif
	start *= EmitterScale;

	// emission direction around the emitter's Y axis
	vec2 cone = RANDOMC.xz;
#if EMITTERSPREADMODE == 0
	cone = normalize(cone + vec2(0.0001, 0.0));
#endif
#if EMITTERSPREADMODE == 2
	vec3 dir = normalize(RANDOMC.xyz + vec3(0.0, 0.0001, 0.0));
#else
	vec3 dir = normalize(vec3(cone.x * Spread, 1.0, cone.y * Spread));
#endif
	vec3 velocity = DeltaPosition.xyz + dir * DeltaPosition.w;

#if PATHMODE == 1
	float orbit = age * DeltaPosition.w;
	vec3 local = vec3(start.x * cos(orbit) - start.z * sin(orbit), start.y + DeltaPosition.y * age, start.x * sin(orbit) + start.z * cos(orbit));
	vec3 world = (uPosition * vec4(local, 1.0)).xyz;
#elif PATHMODE == 2
	vec3 world = PathAt(t) + (uPosition * vec4(start, 0.0)).xyz;
#else
	vec3 worldVelocity = (uPosition * vec4(velocity, 0.0)).xyz;
	float moving = age;
#if DAMPENING == 1
	if (Gravity > 0.0)
		moving = min(age, max(worldVelocity.y, 0.0) / Gravity);
#endif
	vec3 world = (uPosition * vec4(start, 1.0)).xyz + worldVelocity * moving;
	world.y -= 0.5 * Gravity * moving * moving;
#endif

#if BLENDTARGET == 1
	world = mix(world, TargetPosition, clamp(t, 0.0, 1.0));
#endif

	// quad orientation
	vec3 right;
	vec3 up;
#if ALIGNMODE == 0
	right = normalize(vec3(uWorldToClip[0][0], uWorldToClip[1][0], uWorldToClip[2][0]));
	up = normalize(vec3(uWorldToClip[0][1], uWorldToClip[1][1], uWorldToClip[2][1]));
#elif ALIGNMODE == 1
	up = normalize((uPosition * vec4(0.0, 1.0, 0.0, 0.0)).xyz);
	right = normalize(cross(up, WorldToViewZ.xyz));
#elif ALIGNMODE == 2
	up = normalize((uPosition * vec4(0.0, 1.0, 0.0, 0.0)).xyz);
	right = vec3(1.0, 0.0, 0.0);
#else
	right = normalize((uPosition * vec4(1.0, 0.0, 0.0, 0.0)).xyz);
	up = normalize((uPosition * vec4(0.0, 0.0, 1.0, 0.0)).xyz);
#endif

	// size over life
#if SIZERANDOMNESSKEEPASPECT == 1
	vec2 size = Size * (1.0 - SizeRandomness * (RANDOMD.z * 0.5 + 0.5));
#else
	vec2 size = Size * (1.0 - SizeRandomness * (RANDOMD.zw * 0.5 + 0.5));
#endif
	size *= ScaleAt(t);

	vec2 corner = POSITION - 0.5;
	float angle = DeltaAngle.z * age + DeltaAngle.w * RANDOMC.w * 3.14159265;
	corner = vec2(corner.x * cos(angle) - corner.y * sin(angle), corner.x * sin(angle) + corner.y * cos(angle));
	world += right * corner.x * size.x + up * corner.y * size.y;

	vec2 uv = vec2(POSITION.x, 1.0 - POSITION.y);
#if RANDOMFLIPH == 1
	if (RANDOMD.x < 0.0) uv.x = 1.0 - uv.x;
#endif
#if RANDOMFLIPV == 1
	if (RANDOMD.y < 0.0) uv.y = 1.0 - uv.y;
#endif
#if SPRITESHEET == 1
	float frames = max(SpriteColumns * SpriteRows, 1.0);
	float frame = floor(age * FramesPerSecond);
#if ANIMATIONMODE == 0
	frame = InitialFrame;
#elif ANIMATIONMODE == 1
	frame = mod(InitialFrame + frame, frames);
#else
	frame = mod(InitialFrame + frame, frames * 2.0);
	if (frame >= frames) frame = frames * 2.0 - 1.0 - frame;
#endif
	float column = mod(frame, SpriteColumns);
	float row = floor(frame / SpriteColumns);
	uv = (uv + vec2(column, row)) / vec2(SpriteColumns, SpriteRows);
#endif
	vTexCoord = uv;
	vColor = Color;

	gl_Position = uWorldToClip * vec4(world, 1.0);
	if (t > 1.0 || age > ClampMaxTime)
		gl_Position = vec4(0.0, 0.0, 2.0, 1.0);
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
varying vec4 vColor;
varying float vLife;

uniform sampler2D tTexture;
#if TEXTUREALPHA == 1
uniform sampler2D tTextureAlpha;
#endif
#if PARAMTEXTURE == 1
uniform sampler2D tParamTexture;
#if PARAMTEXTUREALPHA == 1
uniform sampler2D tParamTextureAlpha;
#endif
#endif
uniform float AlphaTestRef;

void main()
{
	vec4 color = texture2D(tTexture, vTexCoord);
#if TEXTUREALPHA == 1
	color.a = texture2D(tTextureAlpha, vTexCoord).y;
#endif
	color *= vColor;
#if PARAMTEXTURE == 1
	// colour over life
	vec2 lifeUV = vec2(clamp(vLife, 0.0, 1.0), 0.5);
	vec4 param = texture2D(tParamTexture, lifeUV);
#if PARAMTEXTUREALPHA == 1
	param.a = texture2D(tParamTextureAlpha, lifeUV).y;
#endif
	color *= param;
#endif
#if ALPHATEST == 1
	if (color.a < AlphaTestRef)
		discard;
#endif
	gl_FragColor = color;
}
";
			}
		}
	}
}
