using System;
using System.Collections.Generic;
using SyraLin.Display;
using SyraLin.Display.OpenGLES2;
using PipelineConfig = SyraLin.Display.OpenGLES2.PipelineConfig;
using SyraLin.Math;

public class PostCompositionFactory : PipelineConfig.Factory
{
    internal class ProgramInformation
    {
        public int m_Program;
        public DataSignature m_InputSignature;
    }
    
    private int m_Revision = 0;
    protected DeviceState m_State = new DeviceState();
    protected Dictionary<uint, int> m_VertexShaders = new Dictionary<uint, int>();
    protected Dictionary<uint, int> m_PixelShaders = new Dictionary<uint, int>();
    private Dictionary<uint, ProgramInformation> m_Programs = new Dictionary<uint, ProgramInformation>();
    #region GLSL
    private string VertexShaderCode
    {
        get
        {
            return @"attribute vec3 POSITION;
attribute vec2 TEXCOORD;
attribute vec3 NORMAL;

#if SKINNING == 4
	attribute vec4 BLENDINDICES;
	attribute vec3 BLENDWEIGHT;
#endif

#if VSNORMALMAPPING == 1
	attribute vec4 TANGENT;
#endif

uniform vec4 uBoneMatrices[80*3];
uniform mat4 uObjToWorld;
uniform mat4 uWorldToClip;
uniform vec3 CameraPosition;
uniform vec2 FogParameter;
uniform vec4 LightGridScaleAndOffset;

#if VSSHOWCLOUDS == 1
uniform vec4 cloudTextureScaleAndOffset;
#endif

#if VSSHOWDISTANCECOLOR == 1
uniform vec4 distanceColorScaleAndOffset;
#endif


varying vec2 vTexCoords;
varying vec2 vLightGridCoords;
varying vec3 vNormal;
varying vec3 vViewDirection;
varying float vFog;

#if VSNORMALMAPPING == 1
	varying vec3 vTangent;
	varying vec3 vBinormal;
#endif

#if VSSHOWDISTANCECOLOR == 1
	varying float vDistance;
#endif

#if VSSHOWCLOUDS == 1
	varying vec2 vCloudCoords;
#endif


void main()
{
   #if SKINNING == 4
	   vec4 objPos = vec4 (POSITION, 1);
	   vec4 pos = vec4 (0,0,0,1);
	   int index = int(BLENDINDICES.x)*3;
	   vec4 joint1 = BLENDWEIGHT.x * uBoneMatrices[index+0];
	   vec4 joint2 = BLENDWEIGHT.x * uBoneMatrices[index+1];
	   vec4 joint3 = BLENDWEIGHT.x * uBoneMatrices[index+2];

	   index = int(BLENDINDICES.y)*3;
	   joint1 += BLENDWEIGHT.y * uBoneMatrices[index+0];
	   joint2 += BLENDWEIGHT.y * uBoneMatrices[index+1];
	   joint3 += BLENDWEIGHT.y * uBoneMatrices[index+2];

	   index = int(BLENDINDICES.z)*3;
	   joint1 += BLENDWEIGHT.z * uBoneMatrices[index+0];
	   joint2 += BLENDWEIGHT.z * uBoneMatrices[index+1];
	   joint3 += BLENDWEIGHT.z * uBoneMatrices[index+2];

	   index = int(BLENDINDICES.w)*3;
	   float weight = 1.0-BLENDWEIGHT.x-BLENDWEIGHT.y-BLENDWEIGHT.z;
	   joint1 += weight * uBoneMatrices[index+0];
	   joint2 += weight * uBoneMatrices[index+1];
	   joint3 += weight * uBoneMatrices[index+2];
	  
	   pos.x = dot (joint1, objPos);
	   pos.y = dot (joint2, objPos);
	   pos.z = dot (joint3, objPos);

	   vec3 normal = vec3 (dot (joint1.xyz, NORMAL), dot (joint2.xyz, NORMAL), dot (joint3.xyz, NORMAL));
   #else
	   vec4 pos =  vec4 (POSITION, 1);
	   vec3 normal = NORMAL;
   #endif

   pos =  uObjToWorld * pos;
   
   vTexCoords = TEXCOORD;
   vLightGridCoords = vec2 ((pos.x + LightGridScaleAndOffset.z) * LightGridScaleAndOffset.x , (pos.z + LightGridScaleAndOffset.w) * LightGridScaleAndOffset.y);

#if VSSHOWDISTANCECOLOR == 1
	vec2 delta = abs(pos.xz - CameraPosition.xz);
	delta *= distanceColorScaleAndOffset.xy;
	vDistance = dot(delta, delta);
#endif

#if VSSHOWCLOUDS == 1
	vCloudCoords = (vec2 (pos.x, pos.z) + cloudTextureScaleAndOffset.xy) * cloudTextureScaleAndOffset.zw;
#endif

   vViewDirection = normalize(CameraPosition - pos.xyz);
   vNormal = mat3(uObjToWorld) * normal;

#if VSNORMALMAPPING == 1
	vTangent = mat3(uObjToWorld) * TANGENT.xyz;
	vBinormal = mat3(uObjToWorld) * (cross (NORMAL, TANGENT.xyz) * TANGENT.w);
#endif

   pos =  uWorldToClip * pos;

   vFog = clamp((FogParameter.y - pos.z) / (FogParameter.y - FogParameter.x), 0.0, 1.0);

   gl_Position = pos;
} ";
        }
    }

    private string PixelShaderCode
    {
        get
        {
            return @"precision mediump float;
varying highp vec2 vTexCoords;
varying highp vec2 vLightGridCoords;
varying highp vec3 vNormal;
varying highp vec3 vViewDirection;
varying highp float vFog;

#if PSNORMALMAPPING == 1
	varying highp vec3 vTangent;
	varying highp vec3 vBinormal;
#endif

#if PSSHOWDISTANCECOLOR == 1
	varying highp float vDistance;
#endif

#if PSSHOWCLOUDS == 1
	varying highp vec2 vCloudCoords;
#endif

uniform sampler2D tDiffuse;
uniform sampler2D tParameter;
uniform sampler2D tNormal;
uniform sampler2D tAmbientLightGrid;
uniform sampler2D tCloud;

uniform float alpha;

uniform vec3 ambientLightColor;
uniform float ambientFactor;

uniform vec3 diffuseLightColor;
uniform vec3 diffuseLightDirection;

uniform vec3 fogColor;
uniform float fogFactor;

uniform vec4 colorTransferRed;
uniform vec4 colorTransferGreen;
uniform vec4 colorTransferBlue;

uniform vec4 colorFaction;

uniform sampler2D tDistanceColor;

uniform vec4 psdistanceColorScaleAndOffset;

void main()
{
	vec4 color =  texture2D(tDiffuse, vTexCoords);
	vec4 parameter =  texture2D(tParameter, vTexCoords);

#if PSFACTIONCOLOR
	color.xyz *= mix(vec3 (1,1,1), colorFaction.xyz, parameter.z);
#endif

#if PSNORMALMAPPING == 1
	vec3 normal = texture2D(tNormal, vTexCoords).xyz * 2.0 - 1.0 ;
	normal = normal.x * vTangent + normal.y * vBinormal + normal.z * vNormal;
	normal = normalize(normal);
#else
	vec3 normal = vNormal;
#endif

#if PSSHOWDISTANCECOLOR == 1
	float dist = clamp(((vDistance * psdistanceColorScaleAndOffset.z) + psdistanceColorScaleAndOffset.w), 0.0, 1.0);
	vec4 distanceColor = texture2D(tDistanceColor, vec2 (0.5, dist));
    color.rgb = color.rgb * distanceColor.w + distanceColor.rgb;
#endif

	vec3 lightColor = vec3 (0,0,0);

	// ambient
	vec3 ambient = ambientLightColor;

/*	vec4 lightGrid = texture2D(tAmbientLightGrid, vLightGridCoords);

	lightColor +=  lightGrid.xyz;*/

	lightColor += ambient * ambientFactor;

	// Check for schadows

	//diffuse

	float diffuseIntense = clamp(dot(diffuseLightDirection, normal), 0.0, 1.0);

#if PSSHOWCLOUDS == 1
	diffuseIntense *=  texture2D(tCloud, vCloudCoords).x;
#endif

    lightColor += diffuseIntense *diffuseLightColor; // * lightGrid.w;

	//specular

	if (diffuseIntense > 0.0)
	{
		vec3 reflection = normalize(2.0 * diffuseIntense * normal - diffuseLightDirection);
		float specularPower = 16.0;

		float specular = pow(clamp(dot(reflection, vViewDirection), 0.0, 1.0), specularPower) * parameter.x;

		lightColor += vec3(1.0, 1.0, 1.0) * specular;
	}

#if PSCOLORTRANSFER
	color = vec4 (dot(color, colorTransferRed), dot(color, colorTransferGreen), dot(color, colorTransferBlue), 1.0);
#endif

	// fog

	color.w *= alpha;
	color.rgb = color.rgb * lightColor + color.rgb * parameter.y;

	float fog = vFog * fogFactor;

	color.rgb = fog * color.rgb + (1.0 - fog) * fogColor;

	gl_FragColor = color;
}
";
        }

    }
    #endregion

    public PostCompositionFactory()	
    {
        m_State.m_DepthMask = false;
    }
    
    public override IPipelineConfiguration CreateInstance()
    {
        return new PostCompositionInstance(this);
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
        case "SourceMap" :
          return 0;
        case "BlurMap" :
          return 1;
      }
      return -1;
    }
    
    public override int GetParameterSlot(string name)
    {
      switch (name)
      {
      }
      return -1;
    }
    
    public override string Name {get {return "PostComposition";}}
    internal bool Update (PostCompositionInstance instance)
	{
        uint vertexProgramVariantMask = 0;
        uint pixelProgramVariantMask = 0;
            
        uint programVariant = vertexProgramVariantMask << 16 | pixelProgramVariantMask;  
        ProgramInformation programInformation = null; 

		bool isInit = false;

		// update the active shader program
        if (m_Revision != instance.m_Revision)
        {
            instance.m_Revision = m_Revision;
            instance.m_CurrentProgrammVariant = UInt32.MaxValue;
        }
        
        if (programVariant == instance.m_CurrentProgrammVariant) // detect program variant change
            programInformation = instance.m_CurrentProgram; 
        else
        {
            instance.m_CurrentProgrammVariant = programVariant;
                
            if (!m_Programs.TryGetValue(programVariant, out programInformation))
            {
                int vertexShader;
                
                    if (!m_VertexShaders.TryGetValue(vertexProgramVariantMask, out vertexShader))
                    {
                    vertexShader = m_Device.CreateShader(OpenTK.Graphics.ES20.All.VertexShader, VertexShaderCode, null);
                    m_VertexShaders.Add(vertexProgramVariantMask, vertexShader);
                    }

                int pixelShader;
                
                if (!m_PixelShaders.TryGetValue(pixelProgramVariantMask, out pixelShader))
                {
                    pixelShader = m_Device.CreateShader(OpenTK.Graphics.ES20.All.FragmentShader, PixelShaderCode, null);
                    m_PixelShaders.Add(pixelProgramVariantMask, pixelShader);
                    }

                programInformation = new ProgramInformation();
                programInformation.m_Program = m_Device.CreateProgramm(vertexShader, pixelShader);
                DataSignatureElement[] dataElements = m_Device.GetProgramInputSignature(programInformation.m_Program);
                programInformation.m_InputSignature = (DataSignature)m_Device.CreateDataSignature(dataElements, 0);
				m_Programs.Add(programVariant, programInformation);
				isInit = true;
		}
            
            instance.m_CurrentProgram = programInformation;
        }

        m_State.m_Program = programInformation.m_Program;

        m_State.m_VertexInputSignature = programInformation.m_InputSignature;
  		m_Device.SetDeviceState(m_State);

		if(isInit)
		{
			int index = m_Device.GetUniformLocation(programInformation.m_Program, "tSource");
			if (index != -1)
                SetInt(index, 0);
            index = m_Device.GetUniformLocation(programInformation.m_Program, "tBlur");
            if (index != -1)
                SetInt(index, 1);
        }

		m_Device.SetTexture(0, instance.SourceMap);
		m_Device.SetTexture(1, instance.BlurMap);

		return true;
	}
}
