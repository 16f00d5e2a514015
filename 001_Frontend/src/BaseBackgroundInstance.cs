/*
 * Holds the per-draw values of the background pipeline, namely two textures and a scale/offset
 * vector. On Update it hands itself to its factory, which compiles or reuses the program and
 * uploads these values. The program, revision and variant fields are written only by the factory
 * and record which program this instance last resolved.
 */
using OpenTK.Graphics.ES20;
using SyraLin.Display;
using SyraLin.Display.Pipeline;
using SyraLin.Display.OpenGLES2;
using SyraLin.Display.OpenGLES2.PipelineConfig;
using SyraLin.Math;

/// <summary>
/// instance that holds all the variating data that is needed to operate a pipeline
/// </summary>
public class BaseBackgroundInstance : Instance, IBaseBackground
{
    // pipeline fields
    private ITexture                      m_DiffuseMap;
    private ITexture                      m_FogMap;
    private Vector4                       m_ScaleAndOffset;
    internal BaseBackgroundFactory.ProgramInformation        m_CurrentProgram;
    internal int                          m_Revision;
    /// <summary>
    /// Starting at uint.MaxValue means the first Update never takes the fast path while the program
    /// is still null.
    /// </summary>
    internal uint                         m_CurrentProgrammVariant = 0xffffffff;
    
    
    // constructor
    public BaseBackgroundInstance(BaseBackgroundFactory factory) : base(factory)
    {
    }

    // ---- begin variable pipeline fields ----

	// DiffuseMap
	public ITexture DiffuseMap
    {
    	get { return m_DiffuseMap; }
    	set { m_DiffuseMap = value; }
    }

	// FogMap
	public ITexture FogMap
    {
    	get { return m_FogMap; }
    	set { m_FogMap = value; }
    }

    // ---- end variable pipeline fields ----

    // parameter setter
    public override void SetParameter(int slot, object value)
    {
        switch (slot)
        {
            // Slot 0 is the factory's "ScaleAndOffset" parameter slot. Other slots are ignored,
            // and a value that is not a boxed Vector4 throws when unboxed.
            case 0: m_ScaleAndOffset = (Vector4) value; break;
        }
    }

    public override bool Update()
    {
        return ((BaseBackgroundFactory)m_Factory).Update(this);
    }

	// ScaleAndOffset
	public Vector4 ScaleAndOffset
    {
    	get { return m_ScaleAndOffset; }
    	set { m_ScaleAndOffset = value; }
    }

    public void CopyFrom(IBaseBackground source)
	{
		DiffuseMap = source.DiffuseMap;
		FogMap = source.FogMap;
		ScaleAndOffset = source.ScaleAndOffset;
	}
    
}
