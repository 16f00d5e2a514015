using System.Collections.Generic;
using System.Text;
using OpenTK.Graphics.ES20;
using SyraLin.Display.OpenGLES2;
using PipelineConfig = SyraLin.Display.OpenGLES2.PipelineConfig;
using SyraLin.Math;

public class WOTDefaultFactory : PipelineConfig.Factory
	{
        int m_Revision;
		public WOTDefaultFactory (){}

        internal class ProgramInformation
        {
            public int m_Program;
            public DataSignature m_InputSignature;

            public int m_ambientLightColorLocation;
            public Vector3 ambientLightColorShadow;


            public int m_ambientFactorLocation;
            public float ambientFactorShadow;

            public int m_diffuseLightColorLocation;
            public Vector3 diffuseLightColorShadow;

            public int m_diffuseLightDirectionLocation;
            public Vector3 diffuseLightDirectionShadow;

            public int m_fogColorLocation;
            public Vector3 fogColorShadow;


            public int m_fogFactorLocation;
            public float fogFactorShadow;

            public int m_FogParameterLocation;
            public Vector2 FogParameterShadow;

            public int m_uObjToWorldLocation;
            public Matrix uObjToWorldShadow;

            public int m_uWorldToClipLocation;
            public Matrix uWorldToClipShadow;

            public int m_CameraPositionLocation;
            public Vector3 CameraPositionShadow;

            public int m_alphaLocation;
            public float alphaShadow;

            public int m_uBoneMatricesLocation;
            public int m_LightGridScaleAndOffsetLocation;
            public Vector4 LightGridScaleAndOffsetShadow;

            public int m_colorTransferRedLocation;
            public Vector4 colorTransferRedShadow;

            public int m_colorTransferGreenLocation;
            public Vector4 colorTransferGreenShadow;

            public int m_colorTransferBlueLocation;
            public Vector4 colorTransferBlueShadow;

            public int m_colorFactionLocation;
            public Vector4 colorFactionShadow;

            public int m_cloudTextureScaleAndOffsetLocation;
            public Vector4 cloudTextureScaleAndOffsetShadow;

            public int m_cloudScaleAndOffsetLocation;
            public Vector2 cloudScaleAndOffsetShadow;

            public int m_shadowParameterLocation;
            public Vector4 shadowParameterShadow;

            public int m_shadowResponseLocation;
            public Vector3 shadowResponseShadow;
        }

		protected DeviceState m_State = new DeviceState();

		protected Dictionary<uint, int> m_VertexShaders = new Dictionary<uint, int>();
		protected Dictionary<uint, int> m_PixelShaders = new Dictionary<uint, int>();
		private Dictionary<uint, ProgramInformation> m_Programs = new Dictionary<uint, ProgramInformation>();

		public override SyraLin.Display.IPipelineConfiguration CreateInstance ()
		{
			return new WOTDefaultInstance (this);
		}
		public override void Reset ()
		{
			m_VertexShaders.Clear ();
			m_PixelShaders.Clear ();
			m_Programs.Clear ();
			m_Revision++;
		}

	public override string Name 
	{
		get 
		{
			return "WOTDefault";
		}
	}
	
	internal bool Update (WOTDefaultInstance instance)
	{
		uint VS = 0;
		VS |= instance.SKINNING & 7;
		VS |= (instance.VSNORMALMAPPING & 1) << 3;
		VS |= (instance.VSSHOWCLOUDS & 1) << 4;
		VS |= (instance.VSSHOWSHADOWS & 1) << 5;

		uint PS = 0;
		PS |= instance.PSNORMALMAPPING & 1;
		PS |= (instance.PSCOLORTRANSFER & 1) << 1;
		PS |= (instance.PSFACTIONCOLOR & 1) << 2;
		PS |= (instance.PSSHOWCLOUDS & 1) << 3;
		PS |= (instance.PSUSEFOGMAP & 1) << 4;
		PS |= (instance.PSSHOWSHADOWS & 1) << 5;
		PS |= (instance.PSUSEDIFFUSE & 1) << 6;

		uint ProgramVariant = (VS << 16) | PS;

		ProgramInformation info = null;
		bool FirstTimeCreated = false;

		if (m_Revision != instance.m_Revision)
		{
			instance.m_Revision = m_Revision;
			instance.m_CurrentProgrammVariant = uint.MaxValue;
		}

		// Use ProgramInformation from cache
		if(ProgramVariant == instance.m_CurrentProgrammVariant)
		{
			info = instance.m_CurrentProgram;
		}
		else
		{
			instance.m_CurrentProgrammVariant = ProgramVariant;
			if(m_Programs.TryGetValue(ProgramVariant, out info) == false)
			{
				int VertexShader, PixelShader;
				if(m_VertexShaders.TryGetValue(VS, out VertexShader) == false)
				{
					StringBuilder defines = new StringBuilder();

					defines.Append("#define ");
					defines.Append("SKINNING");
					defines.Append(' ');
					defines.Append(VS & 7);
					defines.AppendLine();

					defines.Append("#define ");
					defines.Append("VSNORMALMAPPING");
					defines.Append(' ');
					defines.Append((VS >> 3) & 1);
					defines.AppendLine();

					defines.Append("#define ");
					defines.Append("VSSHOWCLOUDS");
					defines.Append(' ');
					defines.Append((VS >> 4) & 1);
					defines.AppendLine();

					defines.Append("#define ");
					defines.Append("VSSHOWSHADOWS");
					defines.Append(' ');
					defines.Append((VS >> 5) & 1);
					defines.AppendLine();
										

					VertexShader = m_Device.CreateShader(All.VertexShader, VertexShaderCode, defines.ToString());
					m_VertexShaders.Add(VS, VertexShader);
				}
				if(m_PixelShaders.TryGetValue(PS, out PixelShader) == false)
				{
					StringBuilder defines = new StringBuilder();

					defines.Append("#define ");
					defines.Append("PSNORMALMAPPING");
					defines.Append(' ');
					defines.Append((PS) & 1);
					defines.AppendLine();

					defines.Append("#define ");
					defines.Append("PSCOLORTRANSFER");
					defines.Append(' ');
					defines.Append((PS >> 1) & 1);
					defines.AppendLine();

					defines.Append("#define ");
					defines.Append("PSFACTIONCOLOR");
					defines.Append(' ');
					defines.Append((PS >> 2) & 1);
					defines.AppendLine();

					defines.Append("#define ");
					defines.Append("PSSHOWCLOUDS");
					defines.Append(' ');
					defines.Append((PS >> 3) & 1);
					defines.AppendLine();


					defines.Append("#define ");
					defines.Append("PSUSEFOGMAP");
					defines.Append(' ');
					defines.Append((PS >> 4) & 1);
					defines.AppendLine();


					defines.Append("#define ");
					defines.Append("PSSHOWSHADOWS");
					defines.Append(' ');
					defines.Append((PS >> 5) & 1);
					defines.AppendLine();

					defines.Append("#define ");
					defines.Append("PSUSEDIFFUSE");
					defines.Append(' ');
					defines.Append((PS >> 6) & 1);
					defines.AppendLine();


					PixelShader = m_Device.CreateShader(All.FragmentShader, PixelShaderCode, defines.ToString());
					m_PixelShaders.Add(PS, PixelShader);
				}


				info = new ProgramInformation();
				info.m_Program = m_Device.CreateProgramm(VertexShader, PixelShader);

				SyraLin.Display.DataSignatureElement[] inputSignature = m_Device.GetProgramInputSignature(info.m_Program);

				info.m_InputSignature = (DataSignature)m_Device.CreateDataSignature(inputSignature, 0);
				m_Programs.Add(ProgramVariant, info);

				FirstTimeCreated = true;
				
			}

			instance.m_CurrentProgram = info;
		}

		m_State.m_Program = info.m_Program;
		m_State.m_VertexInputSignature = info.m_InputSignature;

		m_Device.SetDeviceState(m_State);


        if(FirstTimeCreated)
        {
            int samplerlocation  = m_Device.GetUniformLocation (info.m_Program, "tDiffuse");
            if(samplerlocation != (int)ProgramParameterLocation.Unknown)
                SetInt(samplerlocation, (int)WOTDefaultInstance.SamplerStages.DiffuseMap);

            samplerlocation  = m_Device.GetUniformLocation (info.m_Program, "tNormal");
            if(samplerlocation != (int)ProgramParameterLocation.Unknown)
                SetInt(samplerlocation, (int)WOTDefaultInstance.SamplerStages.NormalMap);
            
            samplerlocation  = m_Device.GetUniformLocation (info.m_Program, "tFog");
            if(samplerlocation != (int)ProgramParameterLocation.Unknown)
                SetInt(samplerlocation, (int)WOTDefaultInstance.SamplerStages.FogMap);

            samplerlocation  = m_Device.GetUniformLocation (info.m_Program, "tParameter");
            if(samplerlocation != (int)ProgramParameterLocation.Unknown)
                SetInt(samplerlocation, (int)WOTDefaultInstance.SamplerStages.ParameterMap);

            samplerlocation  = m_Device.GetUniformLocation (info.m_Program, "tAmbientLightGrid");
            if(samplerlocation != (int)ProgramParameterLocation.Unknown)
                SetInt(samplerlocation, (int)WOTDefaultInstance.SamplerStages.LightMap);

            samplerlocation  = m_Device.GetUniformLocation (info.m_Program, "tCloud");
            if(samplerlocation != (int)ProgramParameterLocation.Unknown)
                SetInt(samplerlocation, (int)WOTDefaultInstance.SamplerStages.CloudMap);

            info.m_ambientLightColorLocation  = m_Device.GetUniformLocation (info.m_Program, "ambientLightColor");
            info.m_ambientFactorLocation      = m_Device.GetUniformLocation (info.m_Program, "ambientFactor");
            info.m_diffuseLightColorLocation  = m_Device.GetUniformLocation (info.m_Program, "diffuseLightColor");
            info.m_diffuseLightDirectionLocation = m_Device.GetUniformLocation (info.m_Program, "diffuseLightDirection");
            info.m_fogColorLocation = m_Device.GetUniformLocation (info.m_Program, "fogColor");
            info.m_fogFactorLocation = m_Device.GetUniformLocation (info.m_Program, "fogFactor");
            info.m_FogParameterLocation = m_Device.GetUniformLocation (info.m_Program, "FogParameter");
            info.m_uObjToWorldLocation = m_Device.GetUniformLocation (info.m_Program, "uObjToWorld");
            info.m_uWorldToClipLocation = m_Device.GetUniformLocation (info.m_Program, "uWorldToClip");
            info.m_CameraPositionLocation = m_Device.GetUniformLocation (info.m_Program, "CameraPosition");
            info.m_alphaLocation      = m_Device.GetUniformLocation (info.m_Program, "alpha");
            info.m_uBoneMatricesLocation = m_Device.GetUniformLocation (info.m_Program, "uBoneMatrices");
            info.m_LightGridScaleAndOffsetLocation = m_Device.GetUniformLocation (info.m_Program, "LightGridScaleAndOffset");
            info.m_colorTransferRedLocation = m_Device.GetUniformLocation (info.m_Program, "colorTransferRed");
            info.m_colorTransferGreenLocation = m_Device.GetUniformLocation (info.m_Program, "colorTransferGreen");
            info.m_colorTransferBlueLocation = m_Device.GetUniformLocation (info.m_Program, "colorTransferBlue");
            info.m_colorFactionLocation = m_Device.GetUniformLocation (info.m_Program, "colorFaction");
            info.m_cloudTextureScaleAndOffsetLocation = m_Device.GetUniformLocation (info.m_Program, "cloudTextureScaleAndOffset");
            info.m_cloudScaleAndOffsetLocation = m_Device.GetUniformLocation (info.m_Program, "cloudScaleAndOffset");

            samplerlocation  = m_Device.GetUniformLocation (info.m_Program, "tShadow");
            if(samplerlocation != (int)ProgramParameterLocation.Unknown)
                SetInt(samplerlocation, (int)WOTDefaultInstance.SamplerStages.ShadowMap);

            info.m_shadowParameterLocation = m_Device.GetUniformLocation (info.m_Program, "shadowParameter");
            info.m_shadowResponseLocation = m_Device.GetUniformLocation (info.m_Program, "shadowResponse");



        }

        m_Device.SetTexture((int)WOTDefaultInstance.SamplerStages.DiffuseMap, instance.DiffuseMap);
        m_Device.SetTexture((int)WOTDefaultInstance.SamplerStages.NormalMap, instance.NormalMap);
        m_Device.SetTexture((int)WOTDefaultInstance.SamplerStages.FogMap, instance.FogMap);
        m_Device.SetTexture((int)WOTDefaultInstance.SamplerStages.ParameterMap, instance.ParameterMap);
        m_Device.SetTexture((int)WOTDefaultInstance.SamplerStages.LightMap, instance.AmbientLightGridMap);
        m_Device.SetTexture((int)WOTDefaultInstance.SamplerStages.CloudMap, instance.CloudMap);


        if (info.m_ambientLightColorLocation != (int)ProgramParameterLocation.Unknown)
            SetVec3Shadow (info.m_ambientLightColorLocation, instance.AmbientLightColor, ref info.ambientLightColorShadow);

        if (info.m_ambientFactorLocation != (int)ProgramParameterLocation.Unknown)
            SetFloatShadow (info.m_ambientFactorLocation, instance.AmbientFactor, ref info.ambientFactorShadow);

        if (info.m_diffuseLightColorLocation != (int)ProgramParameterLocation.Unknown)
            SetVec3Shadow (info.m_diffuseLightColorLocation, instance.DiffuseLightColor, ref info.diffuseLightColorShadow);

        if (info.m_diffuseLightDirectionLocation != (int)ProgramParameterLocation.Unknown)
            SetVec3Shadow (info.m_diffuseLightDirectionLocation, instance.DiffuseLightDirection, ref info.diffuseLightDirectionShadow);

        if (info.m_fogColorLocation != (int)ProgramParameterLocation.Unknown)
            SetVec3Shadow (info.m_fogColorLocation, instance.FogColor, ref info.fogColorShadow);

        if (info.m_fogFactorLocation != (int)ProgramParameterLocation.Unknown)
            SetFloatShadow (info.m_fogFactorLocation, instance.FogFactor, ref info.fogFactorShadow);

        if (info.m_FogParameterLocation != (int)ProgramParameterLocation.Unknown)
            SetVec2Shadow (info.m_FogParameterLocation, instance.FogParameter, ref info.FogParameterShadow);

        if (info.m_uObjToWorldLocation != (int)ProgramParameterLocation.Unknown)
            SetMat4Shadow (info.m_uObjToWorldLocation, instance.ObjectToWorld, ref info.uObjToWorldShadow);

        if (info.m_uWorldToClipLocation != (int)ProgramParameterLocation.Unknown)
            SetMat4Shadow (info.m_uWorldToClipLocation, instance.WorldToClip, ref info.uWorldToClipShadow);

        if (info.m_CameraPositionLocation != (int)ProgramParameterLocation.Unknown)
            SetVec3Shadow (info.m_CameraPositionLocation, instance.CameraPosition, ref info.CameraPositionShadow);

        if (info.m_alphaLocation != (int)ProgramParameterLocation.Unknown)
            SetFloatShadow (info.m_alphaLocation, instance.Alpha, ref info.alphaShadow);

        if (info.m_uBoneMatricesLocation != (int)ProgramParameterLocation.Unknown)
            SetFloatArray (info.m_uBoneMatricesLocation, instance.BoneMatrices);

        if(info.m_LightGridScaleAndOffsetLocation != (int)ProgramParameterLocation.Unknown)
            SetVec4Shadow(info.m_LightGridScaleAndOffsetLocation, instance.LightGridScaleAndOffset, ref info.LightGridScaleAndOffsetShadow);

        if(info.m_colorTransferRedLocation != (int)ProgramParameterLocation.Unknown)
            SetVec4Shadow(info.m_colorTransferRedLocation, instance.ColorTransferRed, ref info.colorTransferRedShadow);

        if(info.m_colorTransferGreenLocation != (int)ProgramParameterLocation.Unknown)
            SetVec4Shadow(info.m_colorTransferGreenLocation, instance.ColorTransferGreen, ref info.colorTransferGreenShadow);

        if(info.m_colorTransferBlueLocation != (int)ProgramParameterLocation.Unknown)
            SetVec4Shadow(info.m_colorTransferBlueLocation, instance.ColorTransferBlue, ref info.colorTransferBlueShadow);

        if(info.m_colorFactionLocation != (int)ProgramParameterLocation.Unknown)
            SetVec4Shadow(info.m_colorFactionLocation, instance.ColorFaction, ref info.colorFactionShadow);

        if(info.m_cloudTextureScaleAndOffsetLocation != (int)ProgramParameterLocation.Unknown)
            SetVec4Shadow(info.m_cloudTextureScaleAndOffsetLocation, instance.CloudTextureScaleAndOffset, ref info.cloudTextureScaleAndOffsetShadow);

        if(info.m_cloudScaleAndOffsetLocation != (int)ProgramParameterLocation.Unknown)
            SetVec2Shadow(info.m_cloudScaleAndOffsetLocation, instance.CloudParameter, ref info.cloudScaleAndOffsetShadow);

        m_Device.SetTexture((int)WOTDefaultInstance.SamplerStages.ShadowMap, instance.ShadowMap);

        if(info.m_shadowParameterLocation != (int)ProgramParameterLocation.Unknown)
            SetVec4Shadow(info.m_shadowParameterLocation, instance.ShadowParameter, ref info.shadowParameterShadow);

        if(info.m_shadowResponseLocation != (int)ProgramParameterLocation.Unknown)
            SetVec3Shadow(info.m_shadowResponseLocation, instance.ShadowResponse, ref info.shadowResponseShadow);

        return true;		
	}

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

uniform vec4 uBoneMatrices[70*3];
uniform mat4 uObjToWorld;
uniform mat4 uWorldToClip;
uniform vec3 CameraPosition;
uniform vec2 FogParameter;
uniform vec4 LightGridScaleAndOffset;

#if VSSHOWCLOUDS == 1
uniform vec4 cloudTextureScaleAndOffset;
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

#if VSSHOWCLOUDS == 1
	varying vec2 vCloudCoords;
#endif

#if VSSHOWSHADOWS == 1
varying vec2 vShadowCoords;
#endif

uniform vec4 shadowParameter;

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

#if VSSHOWCLOUDS == 1
	vCloudCoords = (vec2 (pos.x, pos.z) + cloudTextureScaleAndOffset.xy) * cloudTextureScaleAndOffset.zw;
#endif

#if VSSHOWSHADOWS == 1
	vShadowCoords = vec2 (pos.x * shadowParameter.x + shadowParameter.y, pos.z * shadowParameter.z + shadowParameter.w);
#endif

   mat3 objToWorld3 = mat3( uObjToWorld[0].xyz, uObjToWorld[1].xyz, uObjToWorld[2].xyz);

   vViewDirection = normalize(CameraPosition - pos.xyz);
   vNormal = objToWorld3 * normal;

#if VSNORMALMAPPING == 1
	vTangent = objToWorld3 * TANGENT.xyz;
	vBinormal = objToWorld3 * (cross (NORMAL, TANGENT.xyz) * TANGENT.w);
#endif

   pos =  uWorldToClip * pos;

   vFog = clamp((pos.z - FogParameter.x) / (FogParameter.y - FogParameter.x), 0.0, 1.0);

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
//varying highp vec2 vLightGridCoords;
varying highp vec3 vNormal;
varying highp vec3 vViewDirection;
varying highp float vFog;

#if PSNORMALMAPPING == 1
	varying highp vec3 vTangent;
	varying highp vec3 vBinormal;
#endif

#if PSSHOWCLOUDS == 1
	varying highp vec2 vCloudCoords;
#endif

#if PSSHOWSHADOWS == 1
varying highp vec2 vShadowCoords;
#endif

uniform sampler2D tDiffuse;
uniform sampler2D tParameter;
uniform sampler2D tNormal;
uniform sampler2D tAmbientLightGrid;
uniform sampler2D tCloud;
uniform sampler2D tFog;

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

#if PSSHOWCLOUDS == 1
uniform vec2 cloudScaleAndOffset;
#endif

#if PSSHOWSHADOWS == 1
uniform sampler2D tShadow;
uniform vec3 shadowResponse;
#endif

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

	vec3 lightColor = vec3 (0,0,0);

	// ambient
	vec3 ambient = ambientLightColor;

/*	vec4 lightGrid = texture2D(tAmbientLightGrid, vLightGridCoords);

	lightColor +=  lightGrid.xyz;*/

	lightColor += ambient * ambientFactor;

	// Check for schadows

	//diffuse

#if PSUSEDIFFUSE
	float diffuseIntense = clamp(dot(diffuseLightDirection, normal), 0.0, 1.0);
#else
	float diffuseIntense = 0.0;
#endif

#if PSSHOWCLOUDS == 1
	float shadow =  texture2D(tCloud, vCloudCoords).x* cloudScaleAndOffset.x +  cloudScaleAndOffset.y;

#if PSSHOWSHADOWS
	vec3 projShadows = texture2D(tShadow, vShadowCoords).xyz;

	float ps = clamp(dot (projShadows, shadowResponse), 0.0, 1.0) * 0.5;
	
	lightColor *= (1.0 - ps);

	shadow -= ps;
#endif

	diffuseIntense *= shadow;

#endif

    lightColor += diffuseIntense *diffuseLightColor; // * lightGrid.w;

	//specular

	vec4 colorOut = vec4 (0,0,0,0);

	if (diffuseIntense > 0.0)
	{
		vec3 reflection = normalize(2.0 * diffuseIntense * normal - diffuseLightDirection);
		float specularPower = 16.0;

		float specular = pow(clamp(dot(reflection, vViewDirection), 0.0, 1.0), specularPower) * parameter.x;

		colorOut.xyz = vec3(1.0, 1.0, 1.0) * specular;
	}

#if PSCOLORTRANSFER
	color = vec4 (dot(color, colorTransferRed), dot(color, colorTransferGreen), dot(color, colorTransferBlue), 1.0);
#endif

	// fog

	colorOut.w = 1.0;
	colorOut.rgb += color.rgb * lightColor + color.rgb * parameter.y;

#if PSUSEFOGMAP == 1
	vec4 fog = texture2D(tFog, vec2 (0.5, vFog));

	colorOut.xyz = fog.w * colorOut.xyz + fog.xyz;
#else
	float fog = vFog * fogFactor;

	colorOut.rgb = (1.0-fog) * colorOut.rgb + fog * fogColor;
#endif

	gl_FragColor = colorOut;
}
";
        }
    }
    public override int GetTextureSlot(string name) {
        switch(name) {
            case "DiffuseMap":
                return (int)WOTDefaultInstance.SamplerStages.DiffuseMap;
            case "ParameterMap":
                return (int)WOTDefaultInstance.SamplerStages.ParameterMap;
            case "NormalMap":
                return (int)WOTDefaultInstance.SamplerStages.NormalMap;
            case "AmbientLightGridMap":
                return (int)WOTDefaultInstance.SamplerStages.LightMap;
            case "CloudMap":
                return (int)WOTDefaultInstance.SamplerStages.CloudMap;
            case "FogMap":
                return (int)WOTDefaultInstance.SamplerStages.FogMap;
            case "ShadowMap":
                return (int)WOTDefaultInstance.SamplerStages.ShadowMap;
        }
        return -1;
    }
    public override int GetParameterSlot(string name) {
        switch(name) {
            case "ObjectToWorld":
                return 0;
            case "WorldToClip":
                return 1;
            case "Alpha":
                return 2;
            case "AmbientFactor":
                return 3;
            case "BoneMatrices":
                return 4;
            case "AmbientLightColor":
                return 5;
            case "DiffuseLightColor":
                return 6;
            case "DiffuseLightDirection":
                return 7;
            case "CameraPosition":
                return 8;
            case "FogParameter":
                return 9;
            case "FogColor":
                return 10;
            case "FogFactor":
                return 11;
            case "LightGridScaleAndOffset":
                return 12;
            case "EnableColorTransfer":
                return 13;
            case "ColorTransferRed":
                return 14;
            case "ColorTransferGreen":
                return 15;
            case "ColorTransferBlue":
                return 16;
            case "EnableFactionColor":
                return 17;
            case "ColorFaction":
                return 18;
            case "CloudTextureScaleAndOffset":
                return 19;
            case "CloudParameter":
                return 20;
            case "DisableClouds":
                return 21;
            case "ShadowParameter":
                return 22;
            case "ShadowResponse":
                return 23;
            case "DisableDiffuseLight":
                return 24;
        }
        return -1;
    }
	}
