/*
 * Holds the source texture and sample offset for the downfilter pass, plus cache fields that
 * PostDownfilterFactory.Update reads and rewrites; Update hands all of its work to that factory.
 */
using System;
using SyraLin.Display;
using SyraLin.Display.OpenGLES2;
using PipelineConfig = SyraLin.Display.OpenGLES2.PipelineConfig;
using SyraLin.Math;

public class PostDownfilterInstance : PipelineConfig.Instance
	, IPostDownfilter
	
{
    private ITexture m_SourceMap; 
    private Vector2  m_PixelOffset;
    internal PostDownfilterFactory.ProgramInformation m_CurrentProgram = null;
    internal int m_Revision = 0;
	/// <summary>
	/// No real key equals UInt32.MaxValue, so the first Update always looks up a program.
	/// </summary>
	internal uint m_CurrentProgrammVariant = UInt32.MaxValue;
    
	public PostDownfilterInstance(PostDownfilterFactory factory) : base(factory)
	{
	}

    public ITexture SourceMap
    {
        get { return m_SourceMap; }
        set { m_SourceMap = value; }
    }
    
    /// <summary>
    /// Slot 0 unboxes value as Vector2, so any other type throws InvalidCastException; other slots
    /// are ignored.
    /// </summary>
    public override void SetParameter(int slot, object value)
    {
        switch (slot)
        {
      case 0:
        m_PixelOffset = (Vector2)value;
        break;
    }
    }
    
    public override bool Update()
    {
		return (((PostDownfilterFactory)m_Factory).Update(this));
    }
    
    public Vector2 PixelOffset
    {
        get { return m_PixelOffset; }
        set { m_PixelOffset = value; }
    }
};
