/*
 * Carries one text draw's glyph texture and its two matrices, set by property, by SetParameter
 * slot (0 ObjectToWorld, 1 WorldToClip) or by CopyFrom. Update hands the instance to
 * RegionTextFactory.Update, which reads these values and records its cached program, revision and
 * variant in the internal fields.
 */
using System;
using SyraLin.Display;
using SyraLin.Display.Pipeline;
using SyraLin.Math;
using OpenTK.Graphics.ES20;

namespace SyraLin.Display.OpenGLES2
{
  public class RegionTextInstance : PipelineConfig.Instance, IRegionText, IPipelineConfiguration
  {
    private ITexture m_GlyphTexture;

    private SyraLin.Math.Matrix m_ObjectToWorld;

    private SyraLin.Math.Matrix m_WorldToClip;

    public RegionTextInstance(RegionTextFactory factory) : base(factory)
    {
    }

    public ITexture GlyphTexture
    {
      get
      {
        return this.m_GlyphTexture;
      }

      set
      {
        this.m_GlyphTexture = value;
      }
    }

    /// <summary>
    /// The value must be a boxed Matrix, or the unboxing throws. Slots other than 0 and 1 are
    /// ignored.
    /// </summary>
    public override void SetParameter(int slot, object value)
    {
      switch (slot)
      {
        case 0: this.m_ObjectToWorld = (SyraLin.Math.Matrix)value; break;
        case 1: this.m_WorldToClip = (SyraLin.Math.Matrix)value; break;
      }
    }

    public override bool Update()
    {
      return ((RegionTextFactory)m_Factory).Update(this);
    }

    internal RegionTextFactory.ProgramInformation m_CurrentProgram;

    internal int m_Revision;

    /// <summary>
    /// uint.MaxValue never equals the factory's variant 0, so the first Update always looks up or
    /// builds the program.
    /// </summary>
    internal uint m_CurrentProgrammVariant = uint.MaxValue;

    public SyraLin.Math.Matrix ObjectToWorld
    {
      get
      {
        return this.m_ObjectToWorld;
      }

      set
      {
        this.m_ObjectToWorld = value;
      }
    }

    public SyraLin.Math.Matrix WorldToClip
    {
      get
      {
        return this.m_WorldToClip;
      }

      set
      {
        this.m_WorldToClip = value;
      }
    }

    /// <summary>
    /// Program-tracking fields are not copied, so the target resolves its own program on its next
    /// Update.
    /// </summary>
    public void CopyFrom(IRegionText source)
    {
      this.GlyphTexture = source.GlyphTexture;
      this.ObjectToWorld = source.ObjectToWorld;
      this.WorldToClip = source.WorldToClip;
    }
  }
}
