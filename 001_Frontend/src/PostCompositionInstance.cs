/*
 * Holds the source and blur textures for the composition pass, plus cache fields that
 * PostCompositionFactory.Update reads and rewrites; Update hands all of its work to that factory.
 */
using System;
using SyraLin.Display;
using SyraLin.Display.OpenGLES2;
using PipelineConfig = SyraLin.Display.OpenGLES2.PipelineConfig;
using SyraLin.Math;

public class PostCompositionInstance : PipelineConfig.Instance
	, IPostComposition
	
{
    private ITexture m_SourceMap; 
    private ITexture m_BlurMap; 
    internal PostCompositionFactory.ProgramInformation m_CurrentProgram = null;
    internal int m_Revision = 0;
	/// <summary>
	/// No real key equals UInt32.MaxValue, so the first Update always looks up a program.
	/// </summary>
	internal uint m_CurrentProgrammVariant = UInt32.MaxValue;
    
	public PostCompositionInstance(PostCompositionFactory factory) : base(factory)
	{
	}

    public ITexture SourceMap
    {
        get { return m_SourceMap; }
        set { m_SourceMap = value; }
    }
    
    public ITexture BlurMap
    {
        get { return m_BlurMap; }
        set { m_BlurMap = value; }
    }
    
    /// <summary>
    /// The pass has no parameters, so every slot is ignored.
    /// </summary>
    public override void SetParameter(int slot, object value)
    {
        switch (slot)
        {
        }
    }
    
    public override bool Update()
    {
		return (((PostCompositionFactory)m_Factory).Update(this));
    }
};
