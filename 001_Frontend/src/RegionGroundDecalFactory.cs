using System.Collections.Generic;
using System.Text;
using SyraLin.Display.Pipeline;
using SyraLin.Display.OpenGLES2;
using PipelineConfig = SyraLin.Display.OpenGLES2.PipelineConfig;
using SyraLin.Math;

public class RegionGroundDecalFactory : PipelineConfig.Factory
{
    private int m_Revision = 0;
    protected DeviceState m_State = new DeviceState();

    protected Dictionary<uint, int> m_VertexShaders = new Dictionary<uint, int>();
    protected Dictionary<uint, int> m_PixelShaders = new Dictionary<uint, int>();
    private Dictionary<uint, ProgramInformation> m_Programs = new Dictionary<uint, ProgramInformation>();
    
    internal class ProgramInformation
    {
        public int m_Program;
        public DataSignature m_InputSignature;

        // Uniforms

        public int m_uWorldToClipLocation;
        public Matrix uWorldToClipShadow;

        public int m_cloudTextureScaleAndOffsetLocation;
        public Vector4 cloudTextureScaleAndOffsetShadow;

        public int m_cloudScaleAndOffsetLocation;
        public Vector2 cloudScaleAndOffsetShadow;
    }

    public RegionGroundDecalFactory()
    {
        m_State.m_BlendEnabled = true;
        m_State.m_BlendDestinationRGB = ConvertBlendSource(BlendSource.OneMinusSourceAlpha);
        m_State.m_BlendSourceRGB = ConvertBlendSource(BlendSource.One);
        m_State.m_BlendDestinationAlpha = ConvertBlendSource(BlendSource.One);
        m_State.m_BlendSourceAlpha = ConvertBlendSource(BlendSource.Zero);
    }

    public override SyraLin.Display.IPipelineConfiguration CreateInstance()
    {
        return new RegionGroundDecalInstance(this);
    }


    public override void Reset()
    {
        m_VertexShaders.Clear();
        m_PixelShaders.Clear();
        m_Programs.Clear();

        m_Revision++;
    }

    #region Instance binding

    public override int GetTextureSlot(string name)
    {
        switch (name)
        {
            case "DecalMap": return 0;
            case "CloudMap": return 1;
     
        }
        
        return -1;
    }

    public override int GetParameterSlot(string name)
    {
        switch (name)
        {
            case "WorldToClip": return 0;
            case "CloudTextureScaleAndOffset": return 1;
            case "CloudParameter": return 2;          
        }

        return -1;
    }

    public override string Name
    {
        get { return "RegionGroundDecal"; }
    }

    #endregion

    #region Instance convenience usage

    internal bool Update(RegionGroundDecalInstance instance)
    {
        // Update shader program

        uint VSFLAGS = 0;
	     VSFLAGS |= (uint) (instance.VSSHOWCLOUDS & 1); 
	     VSFLAGS |= (uint) ((instance.VSUSEINVARIANT & 1) << 1);

	    uint PSFLAGS = 0;
	     PSFLAGS |= (uint) (instance.PSSHOWCLOUDS & 1); 
	     PSFLAGS |= (uint) ((instance.DECALMAPALPHA & 1) << 1);

        uint variant = (VSFLAGS << 16) | PSFLAGS;

        ProgramInformation program = null;
        bool newlyCreated = false;

        if (m_Revision != instance.m_Revision)
        {
            instance.m_Revision = m_Revision;
            instance.m_CurrentProgrammVariant = uint.MaxValue;
        }

        if (variant == instance.m_CurrentProgrammVariant)
        {
            program = instance.m_CurrentProgram;
        }
        else
        {
            instance.m_CurrentProgrammVariant = variant;

            if (!m_Programs.TryGetValue(variant, out program))
            {
                // Vertex shader
                int vertexTest;

                if (!m_VertexShaders.TryGetValue(VSFLAGS, out vertexTest))
                {
                    StringBuilder defines = new StringBuilder();
                    defines.Append("#define ").Append("VSSHOWCLOUDS").Append(' ').Append(VSFLAGS & 1).AppendLine();
                    defines.Append("#define ").Append("VSUSEINVARIANT").Append(' ').Append((VSFLAGS >> 1) & 1).AppendLine();

                    vertexTest = m_Device.CreateShader(OpenTK.Graphics.ES20.All.VertexShader, VertexShaderCode, defines.ToString());

                    m_VertexShaders.Add(VSFLAGS, vertexTest);
                }

                // Pixel shader
                int pixelTest;

                if (!m_PixelShaders.TryGetValue(PSFLAGS, out pixelTest))
                {
                    StringBuilder defines = new StringBuilder();
                    defines.Append("#define ").Append("PSSHOWCLOUDS").Append(' ').Append(PSFLAGS & 1).AppendLine();
                    defines.Append("#define ").Append("DECALMAPALPHA").Append(' ').Append((PSFLAGS >> 1) & 1).AppendLine();

                    pixelTest = m_Device.CreateShader(OpenTK.Graphics.ES20.All.FragmentShader, PixelShaderCode, defines.ToString());

                    m_PixelShaders.Add(PSFLAGS, pixelTest);
                }

                // Link
                program = new ProgramInformation();
                program.m_Program = m_Device.CreateProgramm(vertexTest, pixelTest);

                // Get signature
                var inputSignature = m_Device.GetProgramInputSignature(program.m_Program);
                program.m_InputSignature = (DataSignature)m_Device.CreateDataSignature(inputSignature, 0);

                m_Programs.Add(variant, program);
                newlyCreated = true;
            }

            instance.m_CurrentProgram = program;
        }

        m_State.m_Program = program.m_Program;
        m_State.m_VertexInputSignature = program.m_InputSignature;

        m_Device.SetDeviceState(m_State);

        if (newlyCreated)
        {
            int location;

            location = m_Device.GetUniformLocation(program.m_Program, "tDecal");
            if (location != -1)
                SetInt(location, 0);

            location = m_Device.GetUniformLocation(program.m_Program, "tDecalAlpha");
            if (location != -1)
                SetInt(location, 1);
            
            program.m_uWorldToClipLocation = m_Device.GetUniformLocation(program.m_Program, "uWorldToClip");

            location = m_Device.GetUniformLocation(program.m_Program, "tCloud");
            if (location != -1)
                SetInt(location, 2);

            program.m_cloudTextureScaleAndOffsetLocation = m_Device.GetUniformLocation(program.m_Program, "cloudTextureScaleAndOffset");
            program.m_cloudScaleAndOffsetLocation = m_Device.GetUniformLocation(program.m_Program, "cloudScaleAndOffset");
        }

        // Set samplers:
        m_Device.SetTexture(0, instance.DecalMap);

        // Update uniforms
        if (program.m_uWorldToClipLocation != -1)
            SetMat4ClipShadow(program.m_uWorldToClipLocation, instance.WorldToClip, ref program.uWorldToClipShadow);
        
        m_Device.SetTexture(2, instance.CloudMap);
        if (program.m_cloudTextureScaleAndOffsetLocation != -1)
            SetVec4Shadow(program.m_cloudTextureScaleAndOffsetLocation, instance.CloudTextureScaleAndOffset, ref program.cloudTextureScaleAndOffsetShadow);
        if (program.m_cloudScaleAndOffsetLocation != -1)
            SetVec2Shadow(program.m_cloudScaleAndOffsetLocation, instance.CloudParameter, ref program.cloudScaleAndOffsetShadow);


        return true;
    }

    #endregion

    #region Shader code

	private string VertexShaderCode
	{
		get { return
@"attribute vec3 POSITION;
attribute vec2 TEXCOORD;
attribute vec4 TEXLIMIT;
attribute vec4 COLOR;

uniform mat4 uWorldToClip;

varying vec2 vTexCoords;
varying vec4 vTexLimits;
varying vec4 vColor;

#if VSSHOWCLOUDS == 1
	varying vec2 vCloudCoords;
#endif

uniform vec4 cloudTextureScaleAndOffset;

#if VSUSEINVARIANT == 1
invariant gl_Position;
#endif

void main()
{
	vTexCoords = TEXCOORD;
	vTexLimits = TEXLIMIT;
	vColor = COLOR;

	vec4 pos =  vec4 (POSITION, 1);

#if VSSHOWCLOUDS == 1
		vCloudCoords = (vec2 (pos.x, pos.z) + cloudTextureScaleAndOffset.xy) * cloudTextureScaleAndOffset.zw;
#endif

	pos =  uWorldToClip * pos;

	gl_Position = pos;
}  ";}
	}
	
	private string PixelShaderCode
	{
		get { return
@"precision mediump float;

varying highp vec2 vTexCoords;
varying highp vec4 vTexLimits;
varying lowp vec4 vColor;

#if PSSHOWCLOUDS == 1
	varying highp vec2 vCloudCoords;
#endif

uniform sampler2D tDecal;
#if DECALMAPALPHA == 1
uniform sampler2D tDecalAlpha;
#endif
uniform sampler2D tFog;

#if PSSHOWCLOUDS == 1
uniform vec2 cloudScaleAndOffset;

uniform sampler2D  tCloud;

#endif


void main()
{
	#if DECALMAPALPHA == 1
		vec4 color;
		
		color.xyz = texture2D(tDecal, vTexCoords).xyz;
		color.w = texture2D(tDecalAlpha, vTexCoords).y;

		color *= vColor;
	#else
		vec4 color = texture2D(tDecal, vTexCoords) * vColor;
	#endif

	if (vTexCoords.x < vTexLimits.x ||
	    vTexCoords.x > vTexLimits.z ||
		vTexCoords.y < vTexLimits.y ||
		vTexCoords.y > vTexLimits.w)
	{
		color.a = 0.0;
	}
	
#if PSSHOWCLOUDS == 1
	float shadow = texture2D(tCloud, vCloudCoords).x *  cloudScaleAndOffset.x +  cloudScaleAndOffset.y;

	color.rgb = color.rgb * shadow;
#endif

	color.rgb *= color.a;
	
	gl_FragColor = color;
}";}
	}
	
	#endregion
}
