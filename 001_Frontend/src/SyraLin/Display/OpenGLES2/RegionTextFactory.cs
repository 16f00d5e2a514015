/*
 * Builds and caches the one GLES2 shader program used to draw text glyphs, and applies it along
 * with the per-draw values of a RegionTextInstance. The constructor fixes a device state with
 * blending on (source One, destination OneMinusSourceAlpha) and depth testing off. Update resolves
 * the program variant, compiles shaders and links the program only on first need, applies the
 * state, binds the glyph texture to unit 0, and uploads two matrices. Reset empties the caches and
 * bumps m_Revision, which makes every instance drop its cached program on its next Update.
 */
using System;
using System.Collections.Generic;
using OpenTK.Graphics.ES20;
using SyraLin.Display;
using SyraLin.Display.Pipeline;

namespace SyraLin.Display.OpenGLES2
{
  public class RegionTextFactory : PipelineConfig.Factory
  {
    /// <summary>
    /// Bumped by Reset. Update compares it with each instance's copy to detect programs that Reset
    /// has discarded.
    /// </summary>
    private int m_Revision;

    protected DeviceState m_State = new DeviceState();

    /// <summary>
    /// Compiled shader handles are keyed by variant number, so a vertex or fragment shader is
    /// compiled once and reused by every program that needs it.
    /// </summary>
    protected Dictionary<uint, int> m_VertexShaders = new Dictionary<uint, int>();

    protected Dictionary<uint, int> m_PixelShaders = new Dictionary<uint, int>();

    /// <summary>
    /// Linked programs are keyed by the combined variant (vs &lt;&lt; 16) | ps.
    /// </summary>
    private Dictionary<uint, ProgramInformation> m_Programs = new Dictionary<uint, ProgramInformation>();

    public RegionTextFactory()
    {
      m_State.m_BlendEnabled = true;
      // With these factors the blend result is source + destination × (1 − source alpha).
      m_State.m_BlendDestinationRGB = ConvertBlendSource(Pipeline.BlendSource.OneMinusSourceAlpha);
      m_State.m_BlendSourceRGB = ConvertBlendSource(Pipeline.BlendSource.One);
      m_State.m_DepthTestEnabled = false;
    }

    public override IPipelineConfiguration CreateInstance()
    {
      return new RegionTextInstance(this);
    }

    public override void Reset()
    {
      m_VertexShaders.Clear();
      m_PixelShaders.Clear();
      m_Programs.Clear();

      m_Revision++;
    }

    /// <summary>
    /// "GlyphTexture" is the only known name and maps to unit 0, the unit Update binds. Every other
    /// name gives -1.
    /// </summary>
    public override int GetTextureSlot(string name)
    {
      switch (name)
      {
        case "GlyphTexture": return 0;
      }
      return -1;
    }

    /// <summary>
    /// These numbers match the cases in RegionTextInstance.SetParameter: 0 is ObjectToWorld and 1
    /// is WorldToClip.
    /// </summary>
    public override int GetParameterSlot(string name)
    {
      switch (name)
      {
        case "ObjectToWorld": return 0;
        case "WorldToClip": return 1;
      }
      
      return -1;
    }

    public override string Name
    {
      get
      {
        return "RegionText";
      }
    }

    internal bool Update(RegionTextInstance instance)
    {
      // Both parts are fixed at 0, so variant is always 0 and there is only one program to build.
      uint vs = 0;
      uint ps = 0;

      uint variant = (vs << 16) | ps;
      ProgramInformation info = null;
      bool newProgram = false;

      // After a Reset, the instance's cached variant is set to uint.MaxValue. That value never
      // equals 0, so the lookup below runs against the now-empty cache and rebuilds the program.
      if (m_Revision != instance.m_Revision)
      {
        instance.m_Revision = m_Revision;
        instance.m_CurrentProgrammVariant = uint.MaxValue;
      }

      if (variant == instance.m_CurrentProgrammVariant)
      {
        info = instance.m_CurrentProgram;
      }
      else
      {
        instance.m_CurrentProgrammVariant = variant;

        if (m_Programs.TryGetValue(variant, out info) == false)
        {
          int vertexShader;
          if (m_VertexShaders.TryGetValue(vs, out vertexShader) == false)
          {
            vertexShader = m_Device.CreateShader(All.VertexShader, VertexShaderCode, null);
            m_VertexShaders.Add(vs, vertexShader);
          }

          int pixelShader;
          if (m_PixelShaders.TryGetValue(ps, out pixelShader) == false)
          {
            pixelShader = m_Device.CreateShader(All.FragmentShader, PixelShaderCode, null);
            m_PixelShaders.Add(ps, pixelShader);
          }

          info = new ProgramInformation();
          info.m_Program = m_Device.CreateProgramm(vertexShader, pixelShader);
          DataSignatureElement[] elements = m_Device.GetProgramInputSignature(info.m_Program);
          info.m_InputSignature = (DataSignature)m_Device.CreateDataSignature(elements, 0);

          m_Programs.Add(variant, info);
          newProgram = true;
        }

        instance.m_CurrentProgram = info;
      }

      m_State.m_Program = info.m_Program;
      m_State.m_VertexInputSignature = info.m_InputSignature;

      // The state carries the new program, and it is applied before the sampler and matrix
      // uniforms below are written.
      m_Device.SetDeviceState(m_State);

      // Uniform locations and the sampler unit are fetched only when a program is first linked,
      // then kept in its ProgramInformation.
      if (newProgram)
      {
        int uTexture = m_Device.GetUniformLocation(info.m_Program, "tGlyph");

        if (uTexture != -1)
        {
          // Points the tGlyph sampler at texture unit 0, where GlyphTexture is bound just below.
          SetInt(uTexture, 0);
        }

        info.m_uObjToWorldLocation = m_Device.GetUniformLocation(info.m_Program, "uObjToWorld");
        info.m_uWorldToClipLocation = m_Device.GetUniformLocation(info.m_Program, "uWorldToClip");
      }

      m_Device.SetTexture(0, instance.GlyphTexture);

      // A location of -1 means the program has no such active uniform, so the write is skipped.
      if (info.m_uObjToWorldLocation != -1)
      {
        SetMat4Shadow(info.m_uObjToWorldLocation, instance.ObjectToWorld, ref info.uObjToWorldShadow);
      }
      if (info.m_uWorldToClipLocation != -1)
      {
        SetMat4Shadow(info.m_uWorldToClipLocation, instance.WorldToClip, ref info.uWorldToClipShadow);
      }

      // Always returns true.
      return true;
    }

    private string VertexShaderCode
    {
      get
      {
        // Each 2D position becomes (x, y, 0, 1) and is multiplied by uObjToWorld, then by
        // uWorldToClip. The two colors are passed through unchanged.
        return "attribute vec2 POSITION;\r\nattribute vec2 TEXCOORD;\r\nattribute vec4 COLOR1;\r\nattribute vec4 COLOR2;\r\n\r\nuniform mat4 uObjToWorld;\r\nuniform mat4 uWorldToClip;\r\n\r\nvarying vec2 vTexCoords;\r\nvarying vec4 vColor1;\r\nvarying vec4 vColor2;\r\n\r\nvoid main()\r\n{\r\n   vec4 pos =  vec4 (POSITION.x, POSITION.y, 0, 1);\r\n   pos =  uObjToWorld * pos;\r\n   pos =  uWorldToClip * pos;\r\n   gl_Position = pos;\r\n   vTexCoords = TEXCOORD;\r\n   vColor1 = COLOR1;\r\n   vColor2 = COLOR2;\r\n} ";
      }
    }

    private string PixelShaderCode
    {
      get
      {
        // RGB is glyph.x × color1 + glyph.y × color2, and alpha is the product of the three
        // alphas. For example, glyph (1, 0, ·, 0.5) with color1 alpha 1 and color2 alpha 0.8 gives
        // color1's RGB at alpha 0.4.
        return "precision mediump float;\r\n\r\nvarying highp vec2 vTexCoords;\r\nuniform sampler2D tGlyph;\r\nvarying lowp vec4 vColor1;\r\nvarying lowp vec4 vColor2;\r\n\r\nvoid main()\r\n{\r\n\tvec2 tex = vec2 (vTexCoords.x, vTexCoords.y);\r\n\tvec4 glyph = texture2D(tGlyph,tex);\r\n\t\r\n\tvec4 color;\r\n\t\r\n\tcolor.xyz = glyph.x * vColor1.xyz + glyph.y * vColor2.xyz;\r\n\tcolor.w = glyph.w * vColor1.w * vColor2.w;\r\n\t\r\n\tgl_FragColor = color;\r\n}";
      }
    }
    
    /// <summary>
    /// One entry per linked program, holding its input signature, its uniform locations and a
    /// matrix field per uniform that is passed by ref to SetMat4Shadow.
    /// </summary>
    internal class ProgramInformation
    {
      public int m_Program;
      public DataSignature m_InputSignature;

      public int m_uObjToWorldLocation;
      public SyraLin.Math.Matrix uObjToWorldShadow;

      public int m_uWorldToClipLocation;
      public SyraLin.Math.Matrix uWorldToClipShadow;
    }
  }
}
