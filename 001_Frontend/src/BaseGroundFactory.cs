using System;
using System.Collections.Generic;
using System.Text;
using SyraLin.Display;
using SyraLin.Display.OpenGLES2;
using OpenTK.Graphics.ES20;

public class BaseGroundFactory : SyraLin.Display.OpenGLES2.PipelineConfig.Factory
{
    readonly protected DeviceState m_State = new DeviceState();
    readonly protected Dictionary<uint, int> m_VertexShaders = new Dictionary<uint, int>();
    readonly protected Dictionary<uint, int> m_PixelShaders = new Dictionary<uint, int>();
    readonly private Dictionary<uint, ProgramInformation> m_Programs = new Dictionary<uint, ProgramInformation>();

    int m_Revision = 0;
    public BaseGroundFactory()
    {
    }

    public override IPipelineConfiguration CreateInstance()
    {
        return new BaseGroundInstance(this);
    }

    public override void Reset()
    {
        m_VertexShaders.Clear();
        m_PixelShaders.Clear();
        m_Programs.Clear();
        m_Revision++;
    }

    public override int GetTextureSlot(string name)
    {
        switch (name)
        {
            case "DiffuseMap":
                return 0;
            case "LightMap":
                return 1;
            case "CloudMap":
                return 2;
            case "ShadowMap":
                return 3;
            case "FogMap":
                return 4;
        }
        return -1;
    }

    public override string Name
    {
        get { return "BaseGround"; }
    }

    internal bool Update(BaseGroundInstance instance)
    {
        uint vertexShader = 0;
        vertexShader |= (instance.VSSHOWCLOUDS & 1U) << 0;
        vertexShader |= (instance.VSUSEINVARIANT & 1U) << 1;

        uint pixelShader = 0;
        pixelShader |= (instance.PSSHOWCLOUDS & 1U) << 0;

        uint variant = (vertexShader << 16) | pixelShader;

        ProgramInformation programInfo = null;

        bool update = false;

        if (m_Revision != instance.m_Revision)
        {
            instance.m_Revision = m_Revision;
            instance.m_CurrentProgrammVariant = uint.MaxValue;
        }

        if (variant == instance.m_CurrentProgrammVariant)
        {
            programInfo = instance.m_CurrentProgram;
        }
        else
        {
            instance.m_CurrentProgrammVariant = variant;
            if (!m_Programs.TryGetValue(variant, out programInfo))
            {
                int vShader, pShader;

                if (!m_VertexShaders.TryGetValue(vertexShader, out vShader))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("#define ");
                    sb.Append("VSSHOWCLOUDS");
                    sb.Append(' ');
                    sb.Append(vertexShader & 1U);
                    sb.AppendLine();
                    sb.Append("#define ");
                    sb.Append("VSUSEINVARIANT");
                    sb.Append(' ');
                    sb.Append((vertexShader >> 1) & 1U);
                    sb.AppendLine();
                    vShader = m_Device.CreateShader(All.VertexShader, VertexShaderCode, sb.ToString());
                    m_VertexShaders.Add(vertexShader, vShader);
                }

                if (!m_PixelShaders.TryGetValue(pixelShader, out pShader))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("#define ");
                    sb.Append("PSSHOWCLOUDS");
                    sb.Append(' ');
                    sb.Append(pixelShader & 1U);
                    sb.AppendLine();
                    pShader = m_Device.CreateShader(All.FragmentShader, PixelShaderCode, sb.ToString());
                    m_PixelShaders.Add(pixelShader, pShader);
                }

                programInfo = new ProgramInformation();
                programInfo.m_Program = m_Device.CreateProgramm(vShader, pShader);
                DataSignatureElement[] inputSignature = m_Device.GetProgramInputSignature(programInfo.m_Program);
                programInfo.m_InputSignature = (DataSignature)m_Device.CreateDataSignature(inputSignature, 0);
                m_Programs.Add(variant, programInfo);
                update = true;
            }

            instance.m_CurrentProgram = programInfo;
        }

        m_State.m_Program = programInfo.m_Program;
        m_State.m_VertexInputSignature = programInfo.m_InputSignature;
        m_Device.SetDeviceState(m_State);

        if (update)
        {
            int loc;
            loc = m_Device.GetUniformLocation(programInfo.m_Program, "tDiffuse");
            if (loc != -1)
            {
                SetInt(loc, 0);
            }
            loc = m_Device.GetUniformLocation(programInfo.m_Program, "tLight");
            if (loc != -1)
            {
                SetInt(loc, 1);
            }
            loc = m_Device.GetUniformLocation(programInfo.m_Program, "tCloud");
            if (loc != -1)
            {
                SetInt(loc, 2);
            }
            loc = m_Device.GetUniformLocation(programInfo.m_Program, "tShadow");
            if (loc != -1)
            {
                SetInt(loc, 3);
            }
            loc = m_Device.GetUniformLocation(programInfo.m_Program, "tFog");
            if (loc != -1)
            {
                SetInt(loc, 4);
            }
            programInfo.m_groundTextureScaleAndOffsetLocation = m_Device.GetUniformLocation(programInfo.m_Program, "groundTextureScaleAndOffset");
            programInfo.m_cloudTextureScaleAndOffsetLocation = m_Device.GetUniformLocation(programInfo.m_Program, "cloudTextureScaleAndOffset");
            programInfo.m_ambientLightColorLocation = m_Device.GetUniformLocation(programInfo.m_Program, "ambientLightColor");
            programInfo.m_diffuseLightColorLocation = m_Device.GetUniformLocation(programInfo.m_Program, "diffuseLightColor");
            programInfo.m_diffuseLightDirectionLocation = m_Device.GetUniformLocation(programInfo.m_Program, "diffuseLightDirection");
            programInfo.m_fogColorLocation = m_Device.GetUniformLocation(programInfo.m_Program, "fogColor");
            programInfo.m_FogParameterLocation = m_Device.GetUniformLocation(programInfo.m_Program, "FogParameter");
            programInfo.m_lightScaleLocation = m_Device.GetUniformLocation(programInfo.m_Program, "lightScale");
            programInfo.m_uObjToWorldLocation = m_Device.GetUniformLocation(programInfo.m_Program, "uObjToWorld");
            programInfo.m_uWorldToClipLocation = m_Device.GetUniformLocation(programInfo.m_Program, "uWorldToClip");
            programInfo.m_CameraPositionLocation = m_Device.GetUniformLocation(programInfo.m_Program, "CameraPosition");
            programInfo.m_shadowParameterLocation = m_Device.GetUniformLocation(programInfo.m_Program, "shadowParameter");
            programInfo.m_cloudScaleAndOffsetLocation = m_Device.GetUniformLocation(programInfo.m_Program, "cloudScaleAndOffset");
        }

        m_Device.SetTexture(0, instance.DiffuseMap);
        m_Device.SetTexture(1, instance.LightMap);
        m_Device.SetTexture(2, instance.CloudMap);
        m_Device.SetTexture(3, instance.ShadowMap);
        m_Device.SetTexture(4, instance.FogMap);

        if (programInfo.m_groundTextureScaleAndOffsetLocation != -1)
        {
            SetVec4Shadow(programInfo.m_groundTextureScaleAndOffsetLocation, instance.GroundTextureScaleAndOffset, ref programInfo.groundTextureScaleAndOffsetShadow);
        }
        if (programInfo.m_cloudTextureScaleAndOffsetLocation != -1)
        {
            SetVec4Shadow(programInfo.m_cloudTextureScaleAndOffsetLocation, instance.CloudTextureScaleAndOffset, ref programInfo.cloudTextureScaleAndOffsetShadow);
        }
        if (programInfo.m_ambientLightColorLocation != -1)
        {
            SetVec3Shadow(programInfo.m_ambientLightColorLocation, instance.AmbientLightColor, ref programInfo.ambientLightColorShadow);
        }
        if (programInfo.m_diffuseLightColorLocation != -1)
        {
            SetVec3Shadow(programInfo.m_diffuseLightColorLocation, instance.DiffuseLightColor, ref programInfo.diffuseLightColorShadow);
        }
        if (programInfo.m_diffuseLightDirectionLocation != -1)
        {
            SetVec3Shadow(programInfo.m_diffuseLightDirectionLocation, instance.DiffuseLightDirection, ref programInfo.diffuseLightDirectionShadow);
        }
        if (programInfo.m_fogColorLocation != -1)
        {
            SetVec3Shadow(programInfo.m_fogColorLocation, instance.FogColor, ref programInfo.fogColorShadow);
        }
        if (programInfo.m_FogParameterLocation != -1)
        {
            SetVec2Shadow(programInfo.m_FogParameterLocation, instance.FogParameter, ref programInfo.FogParameterShadow);
        }
        if (programInfo.m_lightScaleLocation != -1)
        {
            SetVec3Shadow(programInfo.m_lightScaleLocation, instance.LightScale, ref programInfo.lightScaleShadow);
        }
        if (programInfo.m_uObjToWorldLocation != -1)
        {
            SetMat4Shadow(programInfo.m_uObjToWorldLocation, instance.ObjectToWorld, ref programInfo.uObjToWorldShadow);
        }
        if (programInfo.m_uWorldToClipLocation != -1)
        {
            SetMat4Shadow(programInfo.m_uWorldToClipLocation, instance.WorldToClip, ref programInfo.uWorldToClipShadow);
        }
        if (programInfo.m_CameraPositionLocation != -1)
        {
            SetVec3Shadow(programInfo.m_CameraPositionLocation, instance.CameraPosition, ref programInfo.CameraPositionShadow);
        }
        if (programInfo.m_shadowParameterLocation != -1)
        {
            SetVec4Shadow(programInfo.m_shadowParameterLocation, instance.ShadowParameter, ref programInfo.shadowParameterShadow);
        }
        if (programInfo.m_cloudScaleAndOffsetLocation != -1)
        {
            SetVec2Shadow(programInfo.m_cloudScaleAndOffsetLocation, instance.CloudParameter, ref programInfo.cloudScaleAndOffsetShadow);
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
attribute vec2 TEXCOORD2;

varying vec2 vTexCoords;
varying vec2 vTexCoords2;
varying float vFog;
varying vec2 vShadowCoords;

#if VSSHOWCLOUDS == 1
varying vec2 vCloudCoords;
#endif

uniform mat4 uObjToWorld;
uniform mat4 uWorldToClip;

uniform vec3 CameraPosition;
uniform vec2 FogParameter;

uniform vec4 cloudTextureScaleAndOffset;

uniform vec4 shadowParameter;

#if VSUSEINVARIANT == 1
invariant gl_Position;
#endif

void main()
{
	vec4 pos = vec4 (POSITION.x, POSITION.y, POSITION.z, 1.0);

	vec4 vPosition = uObjToWorld * pos;

#if VSSHOWCLOUDS == 1
	vCloudCoords = (vec2 (vPosition.x, vPosition.z) + cloudTextureScaleAndOffset.xy) * cloudTextureScaleAndOffset.zw;
#endif

	vShadowCoords = vec2 (vPosition.x * shadowParameter.x + shadowParameter.y, vPosition.z * shadowParameter.z + shadowParameter.w);

	vPosition = uWorldToClip * vPosition;
	vFog = clamp((vPosition.z - FogParameter.x) / (FogParameter.y - FogParameter.x), 0.0, 1.0);
	vTexCoords = TEXCOORD;
	vTexCoords2 = TEXCOORD2;

	

	gl_Position = vPosition;
}
 ";
        }
    }

    string PixelShaderCode
    {
        get
        {
            return
@"precision mediump float;

varying highp vec2 vTexCoords;
varying highp vec2 vTexCoords2;
varying highp float vFog;
varying highp vec2 vShadowCoords;

#if PSSHOWCLOUDS == 1
varying highp vec2 vCloudCoords;
#endif

uniform sampler2D tDiffuse;
uniform sampler2D tLight;
uniform sampler2D tCloud;
uniform sampler2D tShadow;
uniform sampler2D tFog;

uniform vec3 ambientLightColor;

uniform vec3 diffuseLightColor;
uniform vec3 diffuseLightDirection;

uniform vec3 fogColor;
uniform float fogFactor;

uniform vec3 lightScale;

#if PSSHOWCLOUDS == 1
uniform vec2 cloudScaleAndOffset;
#endif

void main()
{
	vec4 color = texture2D(tDiffuse, vTexCoords); 

#if PSSHOWCLOUDS == 1
	float shadow = texture2D(tCloud, vCloudCoords).x *  cloudScaleAndOffset.x +  cloudScaleAndOffset.y;
#else
	float shadow = 1.0;
#endif

	vec3 projShadows = texture2D(tShadow, vShadowCoords).xyz;

	shadow -= clamp(projShadows.x + projShadows.y + projShadows.z, 0.0, 1.0) * 0.5;

    vec3 light = texture2D(tLight, vTexCoords2).xyz * lightScale;

	color.rgb = color.rgb * (light * shadow);

	vec4 fog = texture2D(tFog, vec2 (0.5, vFog));

	color.xyz = fog.w * color.xyz + fog.xyz;

	gl_FragColor = color;
}
";
        }
    }

    public override int GetParameterSlot(string name)
    {
        switch (name)
        {
            case "ObjectToWorld":
                return (int)BaseGroundParamter.ObjectToWorld;
            case "WorldToClip":
                return (int)BaseGroundParamter.WorldToClip;
            case "AmbientLightColor":
                return (int)BaseGroundParamter.AmbientLightColor;
            case "DiffuseLightColor":
                return (int)BaseGroundParamter.DiffuseLightColor;
            case "DiffuseLightDirection":
                return (int)BaseGroundParamter.DiffuseLightDirection;
            case "CameraPosition":
                return (int)BaseGroundParamter.CameraPosition;
            case "FogParameter":
                return (int)BaseGroundParamter.FogParameter;
            case "FogColor":
                return (int)BaseGroundParamter.FogColor;
            case "LightScale":
                return (int)BaseGroundParamter.LightScale;
            case "OwnerSamplePositions":
                return (int)BaseGroundParamter.OwnerSamplePositions;
            case "OwnerSampleOffset":
                return (int)BaseGroundParamter.OwnerSampleOffset;
            case "StepHeight":
                return (int)BaseGroundParamter.StepHeight;
            case "ShowBorders":
                return (int)BaseGroundParamter.ShowBorders;
            case "GroundTextureScaleAndOffset":
                return (int)BaseGroundParamter.GroundTextureScaleAndOffset;
            case "CloudTextureScaleAndOffset":
                return (int)BaseGroundParamter.CloudTextureScaleAndOffset;
            case "ShadowParameter":
                return (int)BaseGroundParamter.ShadowParameter;
            case "CloudParameter":
                return (int)BaseGroundParamter.CloudParameter;
        }
        return -1;
    }

    internal class ProgramInformation
    {
        public int m_Program;
        public DataSignature m_InputSignature;
        public int m_groundTextureScaleAndOffsetLocation;
        public SyraLin.Math.Vector4 groundTextureScaleAndOffsetShadow;
        public int m_cloudTextureScaleAndOffsetLocation;
        public SyraLin.Math.Vector4 cloudTextureScaleAndOffsetShadow;
        public int m_ambientLightColorLocation;
        public SyraLin.Math.Vector3 ambientLightColorShadow;
        public int m_diffuseLightColorLocation;
        public SyraLin.Math.Vector3 diffuseLightColorShadow;
        public int m_diffuseLightDirectionLocation;
        public SyraLin.Math.Vector3 diffuseLightDirectionShadow;
        public int m_fogColorLocation;
        public SyraLin.Math.Vector3 fogColorShadow;
        public int m_FogParameterLocation;
        public SyraLin.Math.Vector2 FogParameterShadow;
        public int m_lightScaleLocation;
        public SyraLin.Math.Vector3 lightScaleShadow;
        public int m_uObjToWorldLocation;
        public SyraLin.Math.Matrix uObjToWorldShadow;
        public int m_uWorldToClipLocation;
        public SyraLin.Math.Matrix uWorldToClipShadow;
        public int m_CameraPositionLocation;
        public SyraLin.Math.Vector3 CameraPositionShadow;
        public int m_shadowParameterLocation;
        public SyraLin.Math.Vector4 shadowParameterShadow;
        public int m_cloudScaleAndOffsetLocation;
        public SyraLin.Math.Vector2 cloudScaleAndOffsetShadow;
    }
}
