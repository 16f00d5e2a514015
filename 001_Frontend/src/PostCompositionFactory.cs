/*
 * Sets up and binds the GLES2 program for a full-screen pass that adds a blurred texture onto a
 * source texture. Compiled shaders and linked programs are cached by variant key. Reset empties
 * those caches and bumps a revision counter, which each PostCompositionInstance checks so that it
 * drops its stale program. Each Update applies the program in a device state with depth writes and
 * depth testing off, then binds the instance's two textures to units 0 and 1.
 */
using System;
using System.Collections.Generic;
using SyraLin.Display;
using SyraLin.Display.OpenGLES2;
using PipelineConfig = SyraLin.Display.OpenGLES2.PipelineConfig;
using SyraLin.Math;

public class PostCompositionFactory : PipelineConfig.Factory
{
    /// <summary>
    /// One linked program plus the vertex input signature read from it, shared by every instance
    /// whose variant key matches.
    /// </summary>
    internal class ProgramInformation
    {
        public int m_Program;
        public DataSignature m_InputSignature;
    }
    
    /// <summary>
    /// Bumped by Reset; an instance holding a different revision treats its cached program as
    /// stale.
    /// </summary>
    private int m_Revision = 0;
    protected DeviceState m_State = new DeviceState();
    /// <summary>
    /// Keyed by variant mask, so one compiled shader can serve several programs.
    /// </summary>
    protected Dictionary<uint, int> m_VertexShaders = new Dictionary<uint, int>();
    protected Dictionary<uint, int> m_PixelShaders = new Dictionary<uint, int>();
    private Dictionary<uint, ProgramInformation> m_Programs = new Dictionary<uint, ProgramInformation>();
    #region GLSL
    private string VertexShaderCode
    {
        get
        {
            return @"attribute vec4 POSITION;
attribute vec2 TEXCOORD;

varying vec2 vTexCoords;

void main()
{
	vTexCoords = TEXCOORD;
	// the source was drawn into a render target, whose clip space is flipped; the back buffer is not
	gl_Position = vec4(POSITION.x, -POSITION.y, POSITION.z, POSITION.w);
} ";
        }
    }

    private string PixelShaderCode
    {
        get
        {
            return @"precision mediump float;
varying highp vec2 vTexCoords;

uniform sampler2D tSource;
uniform sampler2D tBlur;

void main()
{
	vec4 color = texture2D(tSource, vTexCoords);

	// the blurred, down-filtered copy is added as glow
	color.rgb += texture2D(tBlur, vTexCoords).rgb;

	gl_FragColor = color;
}
";
        }

    }
    #endregion

    public PostCompositionFactory()	
    {
        m_State.m_DepthMask = false;
        // the back buffer's depth is not cleared before this full-screen pass
        m_State.m_DepthTestEnabled = false;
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
    
    /// <summary>
    /// These unit numbers must agree with the SetInt and SetTexture calls in Update; any other name
    /// gives -1.
    /// </summary>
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
    
    /// <summary>
    /// This pass takes no parameters, so every name gives -1.
    /// </summary>
    public override int GetParameterSlot(string name)
    {
      switch (name)
      {
      }
      return -1;
    }
    
    public override string Name {get {return "PostComposition";}}
    /// <summary>
    /// Always returns true. The key puts the vertex mask in the high 16 bits and the pixel mask in
    /// the low 16; with both masks 0 the key is 0.
    /// </summary>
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
                
            // On a miss, any shader not yet cached is compiled, the pair is linked and its input
            // signature is read; isInit records that the sampler uniforms still need values.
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

        // The uniform writes below come after SetDeviceState has been given this program.
        m_State.m_Program = programInformation.m_Program;

        m_State.m_VertexInputSignature = programInformation.m_InputSignature;
  		m_Device.SetDeviceState(m_State);

		// Samplers are tied to units only once per newly linked program; a location of -1 means
		// the shader lacks that uniform.
		if(isInit)
		{
			int index = m_Device.GetUniformLocation(programInformation.m_Program, "tSource");
			if (index != -1)
                SetInt(index, 0);
            index = m_Device.GetUniformLocation(programInformation.m_Program, "tBlur");
            if (index != -1)
                SetInt(index, 1);
        }

		// Textures belong to the instance while the program is shared, so they are bound on every
		// call.
		m_Device.SetTexture(0, instance.SourceMap);
		m_Device.SetTexture(1, instance.BlurMap);

		return true;
	}
}
