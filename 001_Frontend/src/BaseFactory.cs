using System.Collections.Generic;
using SyraLin.Display;
using SyraLin.Display.OpenGLES2;
using SyraLin.Display.OpenGLES2.PipelineConfig;
using SyraLin.Math;


public class BaseFactory : Factory
{
	#region "Inner Classes"

	protected class ProgramInformation {
		public int 			m_Program;
		public DataSignature 	m_InputSignature;
		public int			m_ambientLightColorLocation;
		public int			m_diffuseLightColorLocation;
		public int			m_diffuseLightDirectionLocation;
		public int			m_fogColorLocation;
		public int			m_FogParameterLocation;
		public int			m_uObjToWorldLocation;
		public int			m_uWorldToClipLocation;
		public int			m_CameraPositionLocation;
		public int			m_alphaLocation;
		public int			m_uBoneMatricesLocation;
		public int			m_LightGridScaleAndOffsetLocation;
	}

	#endregion

	protected DeviceState m_State = new DeviceState();

	protected Dictionary<uint,int> m_VertexShaders = new Dictionary<uint, int>();
	protected Dictionary<uint,int> m_PixelShaders = new Dictionary<uint, int>();
	protected Dictionary<uint, ProgramInformation> m_Programs = new Dictionary<uint, ProgramInformation>();

	public override IPipelineConfiguration CreateInstance()
	{
		return new BaseInstance(this);
	}

	public override void Reset()
	{
		m_VertexShaders.Clear();
		m_PixelShaders.Clear();
		m_Programs.Clear();
	}

	public override int GetTextureSlot (string name)
	{
		switch (name)
		{
		case "DiffuseMap":
			return 0;
		case "DiffuseRampMap":
			return 1;
		case "ParameterMap":
			return 2;
		case "NormalMap":
			return 3;
		case "AmbientLightGridMap":
			return 4;
		}
	
		return -1;
	}

	public override int GetParameterSlot (string name)
	{
		switch (name)
		{
		case "ObjectToWorld":
			return 0;
		case "WorldToClip":
			return 1;
		case "Alpha":
			return 2;
		case "BoneMatrices":
			return 3;
		case "AmbientLightColor":
			return 4;
		case "DiffuseLightColor":
			return 5;
		case "DiffuseLightDirection":
			return 6;
		case "CameraPosition":
			return 7;
		case "FogParameter":
			return 8;
		case "FogColor":
			return 9;
		case "LightGridScaleAndOffset":
			return 10;
		}

		return -1;
	}

	public override string Name
	{
		get
		{
			return "Base";
		}
	}

	internal bool Update(BaseInstance instance)
	{
		uint vertexFlags = 0;
					


			vertexFlags |= instance.SKINNING & 7;
						
		uint pixelFlags = 0;
					

		uint key = (vertexFlags << 16) | pixelFlags;

		ProgramInformation program = null;
	
		bool createProgram	= false;

		if (!m_Programs.TryGetValue(key, out program))
		{
			int vertexShaderKey;

			if (!m_VertexShaders.TryGetValue(vertexFlags, out vertexShaderKey))
			{
				var defines = new System.Text.StringBuilder();

				defines.Append("#define ");
				defines.Append("SKINNING");
				defines.Append(' ');
						
				defines.Append((vertexFlags & 7).ToString());
			
				defines.AppendLine();
				vertexShaderKey = m_Device.CreateShader(OpenTK.Graphics.ES20.All.VertexShader, VertexShaderCode, defines.ToString());
				m_VertexShaders.Add(vertexFlags,vertexShaderKey);
			}

			int pixelShaderKey;

			if (!m_PixelShaders.TryGetValue(pixelFlags, out pixelShaderKey))
			{
				pixelShaderKey = m_Device.CreateShader(OpenTK.Graphics.ES20.All.FragmentShader, PixelShaderCode);
				m_PixelShaders.Add(pixelFlags, pixelShaderKey);
			}
						
			program = new ProgramInformation();
			program.m_Program = m_Device.CreateProgramm(vertexShaderKey, pixelShaderKey);
						
			DataSignatureElement[] inputSignature = m_Device.GetProgramInputSignature(program.m_Program);
						
			program.m_InputSignature = (DataSignature) m_Device.CreateDataSignature(inputSignature, 0);
			
			m_Programs.Add(key, program);
			createProgram = true;
		}

		m_State.m_Program = program.m_Program;
		m_State.m_VertexInputSignature = program.m_InputSignature;

		m_Device.SetDeviceState(m_State);


		if (createProgram)
		{
						
			int location;
						
			location = m_Device.GetUniformLocation(program.m_Program, "tDiffuse");
						
			if (location != -1)
			{
				SetInt(location, 0);
			}
												
			location = m_Device.GetUniformLocation(program.m_Program, "tNormal");
						
			if (location != -1)
			{
				SetInt(location, 3);
			}
												
			location = m_Device.GetUniformLocation(program.m_Program, "tDiffuseRamp");
						
			if (location != -1)
			{
				SetInt(location, 1);
			}
												
			location = m_Device.GetUniformLocation(program.m_Program, "tParameter");
						
			if (location != -1)
			{
				SetInt(location, 2);
			}
												
			location = m_Device.GetUniformLocation(program.m_Program, "tAmbientLightGrid");
						
			if (location != -1)
			{
				SetInt(location, 4);
			}
												
			program.m_ambientLightColorLocation = m_Device.GetUniformLocation(program.m_Program, "ambientLightColor");
			program.m_diffuseLightColorLocation = m_Device.GetUniformLocation(program.m_Program, "diffuseLightColor");
			program.m_diffuseLightDirectionLocation = m_Device.GetUniformLocation(program.m_Program, "diffuseLightDirection");
			program.m_fogColorLocation = m_Device.GetUniformLocation(program.m_Program, "fogColor");
			program.m_FogParameterLocation = m_Device.GetUniformLocation(program.m_Program, "FogParameter");
			program.m_uObjToWorldLocation = m_Device.GetUniformLocation(program.m_Program, "uObjToWorld");
			program.m_uWorldToClipLocation = m_Device.GetUniformLocation(program.m_Program, "uWorldToClip");
			program.m_CameraPositionLocation = m_Device.GetUniformLocation(program.m_Program, "CameraPosition");
			program.m_alphaLocation = m_Device.GetUniformLocation(program.m_Program, "alpha");
			program.m_uBoneMatricesLocation = m_Device.GetUniformLocation(program.m_Program, "uBoneMatrices");
			program.m_LightGridScaleAndOffsetLocation = m_Device.GetUniformLocation(program.m_Program, "LightGridScaleAndOffset");
		}

		m_Device.SetTexture(0, instance.DiffuseMap);
		m_Device.SetTexture(3, instance.NormalMap);
		m_Device.SetTexture(1, instance.DiffuseRampMap);
		m_Device.SetTexture(2, instance.ParameterMap);
		m_Device.SetTexture(4, instance.AmbientLightGridMap);

		if (program.m_ambientLightColorLocation != -1)
		{
			SetVec3(program.m_ambientLightColorLocation, instance.AmbientLightColor);
		}
					
		if (program.m_diffuseLightColorLocation != -1)
		{
			SetVec3(program.m_diffuseLightColorLocation, instance.DiffuseLightColor);
		}
					
		if (program.m_diffuseLightDirectionLocation != -1)
		{
			SetVec3(program.m_diffuseLightDirectionLocation, instance.DiffuseLightDirection);
		}
					
		if (program.m_fogColorLocation != -1)
		{
			SetVec3(program.m_fogColorLocation, instance.FogColor);
		}
					
		if (program.m_FogParameterLocation != -1)
		{
			SetVec2(program.m_FogParameterLocation, instance.FogParameter);
		}
					
		if (program.m_uObjToWorldLocation != -1)
		{
			SetMat4(program.m_uObjToWorldLocation, instance.ObjectToWorld);
		}
					
		if (program.m_uWorldToClipLocation != -1)
		{
			SetMat4(program.m_uWorldToClipLocation, instance.WorldToClip);
		}
					
		if (program.m_CameraPositionLocation != -1)
		{
			SetVec3(program.m_CameraPositionLocation, instance.CameraPosition);
		}
					
		if (program.m_alphaLocation != -1)
		{
			SetFloat(program.m_alphaLocation, instance.Alpha);
		}
					
		if (program.m_uBoneMatricesLocation != -1)
		{
			SetFloatArray(program.m_uBoneMatricesLocation, instance.BoneMatrices);
		}
					
		if (program.m_LightGridScaleAndOffsetLocation != -1)
		{
			SetVec4(program.m_LightGridScaleAndOffsetLocation, instance.LightGridScaleAndOffset);
		}

		return true;
	}

	string VertexShaderCode
	{
		get
		{

			return
@"attribute vec3 POSITION;
attribute vec2 TEXCOORD;
attribute vec3 NORMAL;

#if SKINNING == 4
	attribute vec4 BLENDINDICES;
	attribute vec3 BLENDWEIGHT;
#endif

uniform vec4 uBoneMatrices[80*3];
uniform mat4 uObjToWorld;
uniform mat4 uWorldToClip;
uniform vec3 CameraPosition;
uniform vec2 FogParameter;
uniform vec4 LightGridScaleAndOffset;

varying vec2 vTexCoords;
varying vec2 vLightGridCoords;
varying vec3 vNormal;
varying vec3 vViewDirection;
varying float vFog;


void main()
{
   #if SKINNING == 4
	   vec4 objPos = vec4 (POSITION, 1);
	   vec4 pos = vec4 (0,0,0,1);
	   int index = int(BLENDINDICES.x)*3;
	   pos.x += BLENDWEIGHT.x * dot (uBoneMatrices[index+0], objPos);
	   pos.y += BLENDWEIGHT.x * dot (uBoneMatrices[index+1], objPos);
	   pos.z += BLENDWEIGHT.x * dot (uBoneMatrices[index+2], objPos);
	   index = int(BLENDINDICES.y)*3;
	   pos.x += BLENDWEIGHT.y * dot (uBoneMatrices[index+0], objPos);
	   pos.y += BLENDWEIGHT.y * dot (uBoneMatrices[index+1], objPos);
	   pos.z += BLENDWEIGHT.y * dot (uBoneMatrices[index+2], objPos);
	   index = int(BLENDINDICES.z)*3;
	   pos.x += BLENDWEIGHT.z * dot (uBoneMatrices[index+0], objPos);
	   pos.y += BLENDWEIGHT.z * dot (uBoneMatrices[index+1], objPos);
	   pos.z += BLENDWEIGHT.z * dot (uBoneMatrices[index+2], objPos);
	   index = int(BLENDINDICES.w)*3;
	   float weight = 1.0-BLENDWEIGHT.x-BLENDWEIGHT.y-BLENDWEIGHT.z;
	   pos.x += weight * dot (uBoneMatrices[index+0], objPos);
	   pos.y += weight * dot (uBoneMatrices[index+1], objPos);
	   pos.z += weight * dot (uBoneMatrices[index+2], objPos);
   #else
	   vec4 pos =  vec4 (POSITION, 1);
   #endif

   pos =  uObjToWorld * pos;
   
   vTexCoords = TEXCOORD;
   vLightGridCoords = vec2 ((pos.x + LightGridScaleAndOffset.z) * LightGridScaleAndOffset.x , (pos.z + LightGridScaleAndOffset.w) * LightGridScaleAndOffset.y);
   vViewDirection = normalize(CameraPosition - pos.xyz);
   vNormal = mat3(uObjToWorld) * NORMAL;

   pos =  uWorldToClip * pos;

   vFog = clamp((FogParameter.y - pos.z) / (FogParameter.y - FogParameter.x), 0.0, 1.0);

   gl_Position = pos;
} ";
		
		}
	}

	string PixelShaderCode
	{
		get
		{

			return 
@"precision mediump float;
varying highp vec2 vTexCoords;
varying highp vec2 vLightGridCoords;
varying highp vec3 vNormal;
varying highp vec3 vViewDirection;
varying highp float vFog;

uniform sampler2D tDiffuse;
uniform sampler2D tDiffuseRamp;
uniform sampler2D tParameter;
uniform sampler2D tNormal;
uniform sampler2D tAmbientLightGrid;

uniform float alpha;

uniform vec3 ambientLightColor;

uniform vec3 diffuseLightColor;
uniform vec3 diffuseLightDirection;

uniform vec3 fogColor;

void main()
{
	//vec3 normal =  texture2D(tNormal, vTexCoords).xyz;
	vec3 normal = vNormal;
	vec4 color =  texture2D(tDiffuse, vTexCoords);
	vec4 parameter =  texture2D(tParameter, vTexCoords);

	vec3 lightColor = vec3 (0,0,0);

	// ambient
	//lightColor += ambientLightColor;

	vec4 lightGrid = texture2D(tAmbientLightGrid, vLightGridCoords);

	lightColor +=  lightGrid.xyz;

	// Check for schadows

	//diffuse

	float diffuseIntense = dot(diffuseLightDirection, normal);

	vec3 diffuseRampColor = texture2D(tDiffuseRamp, vec2 ((diffuseIntense * 0.5 + 0.5), 0.5)).xyz;

    lightColor += diffuseRampColor *diffuseLightColor * lightGrid.w;

	//specular

	if (diffuseIntense > 0.0)
	{
		vec3 reflection = normalize(2.0 * diffuseIntense * normal - diffuseLightDirection);
		float specularPower = 16.0;

		float specular = pow(clamp(dot(reflection, vViewDirection), 0.0, 1.0), specularPower) * parameter.x;

		lightColor += vec3(1.0, 1.0, 1.0) * specular;
	}

	// fog

	color.w *= alpha;
	color.rgb = color.rgb * lightColor + color.rgb * parameter.y;

	color.rgb = vFog * color.rgb + (1.0 - vFog) * fogColor;

	gl_FragColor = color;
}
";

		}
	}
}
