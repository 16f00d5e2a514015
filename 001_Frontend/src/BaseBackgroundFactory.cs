/*
 * Compiles and caches the GLSL program for a full-screen background pass, and pushes each
 * BaseBackgroundInstance's two textures and scale/offset vector to the device when that instance
 * calls Update. Shaders are cached per variant and programs per combined key. Reset clears all
 * three caches and bumps a revision, so every instance looks up its program again on its next
 * Update. The vertex shader maps a 0..1 texture coordinate into clip space and flips y. The pixel
 * shader tints the diffuse texel with a single fog texel.
 */
using System.Collections.Generic;
using OpenTK.Graphics.ES20;
using SyraLin.Display;
using SyraLin.Display.OpenGLES2;
using SyraLin.Display.OpenGLES2.PipelineConfig;
using SyraLin.Math;

// Factory
public class BaseBackgroundFactory : Factory
{
    protected DeviceState                                  m_State = new DeviceState();
    protected Dictionary<uint, int>                        m_VertexShaders = new Dictionary<uint,int>();
    protected Dictionary<uint, int>                        m_PixelShaders = new Dictionary<uint,int>();
    
    /// <summary>
    /// Per-program cache entry. scaleAndOffsetShadow holds the last value uploaded, so the uniform
    /// is only sent again when it changes. It lives here because each GL program keeps its own
    /// uniform storage.
    /// </summary>
    internal class ProgramInformation
    {
        public int                     m_Program;
        public DataSignature    m_InputSignature;
        public int                     m_scaleAndOffsetLocation;
        public   Vector4                scaleAndOffsetShadow;
    }
    
    private Dictionary<uint, ProgramInformation> m_Programs = new Dictionary<uint, ProgramInformation>();
    
    /// <summary>
    /// Bumped by Reset. Instances compare their own copy against it to find out that their cached
    /// program reference is stale.
    /// </summary>
    private int m_Revision;
    
    // default constructor
    public BaseBackgroundFactory()
    {
    }
   
    // factory interface
    public override  IPipelineConfiguration CreateInstance()
    {
        return new BaseBackgroundInstance(this);
    }
    
    public override void Reset()
    {
        m_VertexShaders.Clear();
        m_PixelShaders.Clear();
        m_Programs.Clear();
        m_Revision++;
    }

    // pipeline interface
    public override int GetTextureSlot(string name)
    {
        // Slots 0 and 1 match the sampler units given to tDiffuse and tFog and the units passed to
        // SetTexture in Update. Unknown names give -1.
        switch (name)
        {
            case "DiffuseMap" : return 0;
            case "FogMap" : return 1;
        }
        return -1;
    }

    public override int GetParameterSlot(string name)
    {
        switch (name)
        {
            case "ScaleAndOffset" : return 0;
        }
        return -1;
    }

    public override string Name 
    {
        get { return "BaseBackground"; }
    }
    
    // instance updates itself from factory values
    internal bool Update(BaseBackgroundInstance instance)
    {
        // compile current variant
        uint vertexVariant = 0u;
        uint pixelVariant = 0u; 
        // Both variants are fixed at zero, so the key is always 0. With other variants, e.g.
        // vertex 1 and pixel 2, the shift gives 0x10002.
        uint cacheKey = vertexVariant << 16 | pixelVariant;

        ProgramInformation p = null;
        bool createdNew = false;
        
        // validate instance
        if (m_Revision != instance.m_Revision)
        {
            instance.m_Revision = m_Revision;
            // uint.MaxValue never equals a key built here, which forces the slow path. The
            // instance then drops a program reference that Reset removed from the cache.
            instance.m_CurrentProgrammVariant = uint.MaxValue;
        }
        
        // check if switching program
        if(cacheKey == instance.m_CurrentProgrammVariant)
        {
            // fast path
            p = instance.m_CurrentProgram;
        }
        else
        {   
            instance.m_CurrentProgrammVariant = cacheKey;
            
            // get - or compile program
            if(!m_Programs.TryGetValue(cacheKey, out p))
            {   
                // query shaders
                int vertexShader;
				if (!m_VertexShaders.TryGetValue(vertexVariant, out vertexShader))
				{
					vertexShader = m_Device.CreateShader(All.VertexShader, VertexShaderCode, null);
					m_VertexShaders.Add(vertexVariant, vertexShader);
				}

				int pixelShader;
				if (!m_PixelShaders.TryGetValue(pixelVariant, out pixelShader))
				{
					pixelShader = m_Device.CreateShader(All.FragmentShader, PixelShaderCode, null);
					m_PixelShaders.Add(pixelVariant, pixelShader);
				}


			    
                p = new ProgramInformation();
                p.m_Program = m_Device.CreateProgramm(vertexShader, pixelShader);
                
                // build program input signature
        		DataSignatureElement[] inputSignature = m_Device.GetProgramInputSignature(p.m_Program);
        		p.m_InputSignature = (DataSignature)m_Device.CreateDataSignature(inputSignature, 0);
            
                // store program
                m_Programs.Add(cacheKey, p);  
                createdNew = true;
            }
                   
            instance.m_CurrentProgram = p;
        }
        
        // device state
        m_State.m_Program = p.m_Program;
        m_State.m_VertexInputSignature = p.m_InputSignature;
             
        // apply device state
        m_Device.SetDeviceState(m_State);

        // GL.Uniform calls write to the program currently in use, so this block runs after the
        // device state carrying the program is applied. Sampler units are set only once per new
        // program because that setting stays with the program.
        if(createdNew)
        {
           // uniform setup

           int pos0 = m_Device.GetUniformLocation(p.m_Program, "tDiffuse");
           if (pos0 != -1) SetInt(pos0, 0);
           
           pos0 = m_Device.GetUniformLocation(p.m_Program, "tFog");
           if (pos0 != -1) SetInt(pos0, 1);
           
           // A location of -1 means the uniform is absent or optimised out, and the upload further
           // down is then skipped.
           p.m_scaleAndOffsetLocation = m_Device.GetUniformLocation(p.m_Program, "scaleAndOffset");
        }
        
    

        // apply texture bindings
        m_Device.SetTexture(0, instance.DiffuseMap);
        m_Device.SetTexture(1, instance.FogMap);

        // apply program settings

        
        if (p.m_scaleAndOffsetLocation != -1) SetVec4Shadow(p.m_scaleAndOffsetLocation, instance.ScaleAndOffset, ref p.scaleAndOffsetShadow);

      return true;
    }
    

    private string VertexShaderCode
    {
	    get
	    {
	        // Example: with scaleAndOffset (2, 2, -1, -1), TEXCOORD (0,0) lands at (-1,-1) and
	        // (1,1) lands at (1,1), before y is negated. z and w are fixed at 1.
	        return @"attribute vec2 TEXCOORD;

varying vec2 vTexCoords;

uniform vec4 scaleAndOffset;

void main()
{
	vTexCoords = TEXCOORD;

	gl_Position.xy = TEXCOORD * scaleAndOffset.xy + scaleAndOffset.zw;
	gl_Position.y *= -1.0;
	gl_Position.z = 1.0;
	gl_Position.w = 1.0;
}
 ";
	    }
    }

    private string PixelShaderCode
    {
	    get
	    {
	        // Fog is read from one fixed texel at (0.5, 1.0). Its alpha scales the diffuse color
	        // and its rgb is added, e.g. color 0.8 with fog.w 0.25 and fog.rgb 0.3 gives 0.5.
	        // Alpha passes through from the diffuse map.
	        return @"precision mediump float;

varying highp vec2 vTexCoords;

uniform sampler2D tDiffuse;
uniform sampler2D tFog;

void main()
{
	vec4 color = texture2D(tDiffuse, vTexCoords); 
	vec4 fog = texture2D(tFog, vec2 (0.5, 1.0));

	color.xyz = fog.w * color.xyz + fog.xyz;

	gl_FragColor = color;
}
";
	    }
    }
}
