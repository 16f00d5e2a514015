/*
 * Builds and caches the GLES2 shader programs for a batched UI pipeline that draws glyph or
 * color-textured quads with premultiplied-alpha blending, depth testing off and scissoring on.
 * BATCHUIInstance holds the per-draw inputs: three textures and a world-to-clip matrix. Its Update
 * hands itself to the factory, which turns the instance state into a program key. The factory then
 * compiles and links shaders only for keys it has not seen before. Finally it applies the shared
 * device state, binds the textures to units 0 to 2 and uploads the matrix.
 */
using OpenTK.Graphics.ES20;
using System.Text;
using System.Collections.Generic;
using SyraLin.Display;
using SyraLin.Display.OpenGLES2.PipelineConfig;
using SyraLin.Math;

public class BATCHUIFactory : Factory
{
	public BATCHUIFactory() : base()
	{
		m_State.m_BlendEnabled = true;
		// Source RGB One with destination OneMinusSourceAlpha blends premultiplied color, which
		// matches the pixel shader multiplying rgb by alpha before output.
		m_State.m_BlendDestinationRGB = Factory.ConvertBlendSource(SyraLin.Display.Pipeline.BlendSource.OneMinusSourceAlpha);
		m_State.m_BlendSourceRGB = Factory.ConvertBlendSource(SyraLin.Display.Pipeline.BlendSource.One);
		// Source alpha Zero with destination alpha One leaves the framebuffer's alpha unchanged by
		// UI drawing.
		m_State.m_BlendDestinationAlpha = Factory.ConvertBlendSource(SyraLin.Display.Pipeline.BlendSource.One);
		m_State.m_BlendSourceAlpha = Factory.ConvertBlendSource(SyraLin.Display.Pipeline.BlendSource.Zero);

		m_State.m_DepthTestEnabled = false;
		m_State.m_ScissorTestEnabled = true;
	}

	public override IPipelineConfiguration CreateInstance()
	{
		return new BATCHUIInstance(this);
	}

	/// <summary>
	/// Only the managed caches are emptied, so the next Update for any key compiles and links its
	/// shaders again.
	/// </summary>
	public override void Reset()
	{
		m_VertexShaders.Clear();
		m_PixelShaders.Clear();
		m_Programs.Clear();
		++m_Revision;
	}

	/// <summary>
	/// These slot numbers are the texture units that Update binds and that the tGlyph, tColor and
	/// tAlpha samplers are set to; unknown names give -1.
	/// </summary>
	public override int GetTextureSlot(string name)
	{
		switch (name)
		{
			case "GlyphTexture" : return 0;
			case "ColorTexture" : return 1;
			case "AlphaTexture" : return 2;
		}
		return -1;
	}

	/// <summary>
	/// Slot 0 is the one that BATCHUIInstance.SetParameter stores as the WorldToClip matrix.
	/// </summary>
	public override int GetParameterSlot(string name)
	{
		switch (name)
		{
			case "WorldToClip" : return 0;
		}
		return -1;
	}

	public override string Name
	{
		get
		{
			return "BATCHUI";
		}
	}

	/// <summary>
	/// Always returns true. Shaders and programs are created lazily per key, so the first draw with
	/// a new texture combination pays the compile and link cost and later draws reuse the cached
	/// program.
	/// </summary>
	internal bool Update(BATCHUIInstance instance)
	{
		// The vertex shader has no variants, so its key is always 0; the upper 16 bits of the
		// program key are reserved for it.
		uint requestMask = 0;
		uint shaderMask = 0;

		shaderMask |= instance.PSUSEALPHATEXTURE & 1u;

		// Example: with an alpha texture set, shaderMask is 1 and programMask is (0 << 16) | 1 =
		// 1; without one, both are 0, so at most two programs are built here.
		uint programMask = (requestMask << 16) | shaderMask;

		ProgramInformation programInformation = null;
		bool modified = false;

		if (m_Revision != instance.m_Revision)
		{
			instance.m_Revision = m_Revision;
		}

		if (!m_Programs.TryGetValue(programMask, out programInformation))
		{
			int vertexShader;
			if (!m_VertexShaders.TryGetValue(requestMask, out vertexShader))
			{
				vertexShader = m_Device.CreateShader(All.VertexShader, VertexShaderCode, null);
				m_VertexShaders.Add(requestMask, vertexShader);
			}

			int pixelShader;
			if (!m_PixelShaders.TryGetValue(shaderMask, out pixelShader))
			{
				// The variant bit is injected as a preprocessor define, for example "#define
				// PSUSEALPHATEXTURE 1", which selects the #if branch in PixelShaderCode.
				StringBuilder headerBuilder = new StringBuilder();
				headerBuilder.Append("#define ");
				headerBuilder.Append("PSUSEALPHATEXTURE");
				headerBuilder.Append(' ');
				headerBuilder.Append(shaderMask & 1);
				headerBuilder.AppendLine();

				pixelShader = m_Device.CreateShader(All.FragmentShader, PixelShaderCode, headerBuilder.ToString());
				m_PixelShaders.Add(shaderMask, pixelShader);
			}

			programInformation = new ProgramInformation();
			programInformation.m_Program = m_Device.CreateProgramm(vertexShader, pixelShader);
			SyraLin.Display.DataSignatureElement[] inputSignatureDescription = m_Device.GetProgramInputSignature(programInformation.m_Program);
			// The input signature is read back from the linked program, so vertex layouts follow
			// the attribute names declared in VertexShaderCode.
			programInformation.m_InputSignature = (SyraLin.Display.OpenGLES2.DataSignature)m_Device.CreateDataSignature(inputSignatureDescription, 0);

			m_Programs.Add(programMask, programInformation);
			modified = true;
		}

		m_State.m_Program = programInformation.m_Program;
		m_State.m_VertexInputSignature = programInformation.m_InputSignature;
		// The device state now carries this program and its vertex signature, and it is applied
		// before the uniform writes below.
		m_Device.SetDeviceState(m_State);

		// Sampler units and the matrix location are looked up only once per new program, because
		// uniform values and locations stay with the program object.
		if (modified)
		{
			int location;

			// A location of -1 means the linker dropped or never declared the uniform, so it is
			// skipped.
			location = m_Device.GetUniformLocation(programInformation.m_Program, "tGlyph");
			if (location != -1)
				SetInt(location, 0);

			location = m_Device.GetUniformLocation(programInformation.m_Program, "tColor");
			if (location != -1)
				SetInt(location, 1);

			location = m_Device.GetUniformLocation(programInformation.m_Program, "tAlpha");
			if (location != -1)
				SetInt(location, 2);

			programInformation.m_uWorldToClipLocation = m_Device.GetUniformLocation(programInformation.m_Program, "uWorldToClip");
		}

		// The units here match the sampler values set above: glyph 0, color 1, alpha 2.
		m_Device.SetTexture(0, instance.GlyphTexture);
		m_Device.SetTexture(1, instance.ColorTexture);
		m_Device.SetTexture(2, instance.AlphaTexture);
		if (programInformation.m_uWorldToClipLocation != -1)
			SetMat4(programInformation.m_uWorldToClipLocation, instance.WorldToClip);
		return true;
	}

	private string VertexShaderCode
	{
		get
		{
			return
			"attribute vec2 POSITION;\r\n" +
			"attribute vec2 TEXCOORD;\r\n" +
			"attribute vec4 COLOR1;\r\n" +
			"attribute vec4 COLOR2;\r\n" +
			"attribute vec4 COLOR3;\r\n" +
			"attribute vec4 COLOR4;\r\n" +
			"\r\n" +
			"uniform mat4 uWorldToClip;\r\n" +
			"\r\n" +
			"varying vec2 vTexCoords;\r\n" +
			"varying vec4 vColor1;\r\n" +
			"varying vec4 vColor2;\r\n" +
			"varying vec4 vColor3;\r\n" +
			"varying vec4 vColor4;\r\n" +
			"\r\n" +
			"void main()\r\n" +
			"{\r\n" +
			"   vec4 pos =  vec4 (POSITION.x, POSITION.y, 0, 1);\r\n" +
			"   pos =  uWorldToClip * pos;\r\n" +
			"   gl_Position = pos;\r\n" +
			"   vTexCoords = TEXCOORD;\r\n" +
			"   vColor1 = COLOR1;\r\n" +
			"   vColor2 = COLOR2;\r\n" +
			"   vColor3 = COLOR3;\r\n" +
			"   vColor4 = COLOR4;\r\n" +
			"} \r\n";
		}
	}

	/// <summary>
	/// When vColor1.w is above zero, the fragment samples tColor; with the alpha variant, rgb comes
	/// from tColor and alpha from tAlpha's green channel. Otherwise it samples tGlyph. The sampled
	/// r, g and b then weight vColor1 to vColor3, vColor4 is added as an offset, and alpha is
	/// scaled by vColor2.w before rgb is premultiplied.
	/// </summary>
	private string PixelShaderCode
	{
		get
		{
			return
			"precision mediump float;\r\n" +
			"\r\n" +
			"varying highp vec2 vTexCoords;\r\n" +
			"uniform sampler2D tGlyph;\r\n" +
			"uniform sampler2D tColor;\r\n" +
			"uniform sampler2D tAlpha;\r\n" +
			"varying lowp vec4 vColor1;\r\n" +
			"varying lowp vec4 vColor2;\r\n" +
			"varying lowp vec4 vColor3;\r\n" +
			"varying lowp vec4 vColor4;\r\n" +
			"\r\n" +
			"void main()\r\n" +
			"{\r\n" +
			"	vec4 color;\r\n" +
			"\r\n" +
			"	if (vColor1.w > 0.0)\r\n" +
			"	{\r\n" +
			"#if PSUSEALPHATEXTURE == 1\r\n" +
			"	color.xyz = texture2D(tColor,vTexCoords).xyz;	\r\n" +
			"	color.w = texture2D(tAlpha,vTexCoords).y;	\r\n" +
			"#else\r\n" +
			"	color = texture2D(tColor,vTexCoords);	\r\n" +
			"#endif\r\n" +
			"	}\r\n" +
			"	else\r\n" +
			"		color = texture2D(tGlyph,vTexCoords);\r\n" +
			"	\r\n" +
			"	color.xyz = color.x * vColor1.xyz + color.y * vColor2.xyz + color.z * vColor3.xyz + vColor4.xyz;\r\n" +
			"	color.w *= vColor2.w;\r\n" +
			"\r\n" +
			"	color.xyz *= color.w;\r\n" +
			"	\r\n" +
			"	gl_FragColor = color;\r\n" +
			"}";
		}
	}

	/// <summary>
	/// Cached per program key, it holds the linked program, its vertex input signature and the
	/// uWorldToClip location, which is -1 when absent.
	/// </summary>
	protected class ProgramInformation
	{
		public int m_Program;
		public SyraLin.Display.OpenGLES2.DataSignature m_InputSignature;
		public int m_uWorldToClipLocation;
	}

	private int m_Revision;
	protected SyraLin.Display.OpenGLES2.DeviceState m_State = new SyraLin.Display.OpenGLES2.DeviceState();
	/// <summary>
	/// Keyed by requestMask, each value is a compiled shader handle reused across programs.
	/// </summary>
	protected Dictionary<uint, int> m_VertexShaders = new Dictionary<uint, int>();
	protected Dictionary<uint, int> m_PixelShaders = new Dictionary<uint, int>();
	/// <summary>
	/// Keyed by the combined (requestMask &lt;&lt; 16) | shaderMask value.
	/// </summary>
	protected Dictionary<uint, ProgramInformation> m_Programs = new Dictionary<uint, ProgramInformation>();
}


public class BATCHUIInstance : SyraLin.Display.OpenGLES2.PipelineConfig.Instance, IBATCHUI, SyraLin.Display.IPipelineConfiguration
{
	public BATCHUIInstance(BATCHUIFactory factory) : base(factory)
	{
	}

	public SyraLin.Display.ITexture GlyphTexture
	{
		get { return m_GlyphTexture; }
		set { m_GlyphTexture = value; }
	}
	public SyraLin.Display.ITexture ColorTexture
	{
		get { return m_ColorTexture; }
		set { m_ColorTexture = value; }
	}

	public SyraLin.Display.ITexture AlphaTexture
	{
		get { return m_AlphaTexture; }
		set { m_AlphaTexture = value; }
	}

	/// <summary>
	/// Only slot 0 is handled and other slots are ignored; the cast throws if value is not a
	/// Matrix.
	/// </summary>
	public override void SetParameter(int slot, object value)
	{
		switch (slot)
		{
			case 0:
				m_WorldToClip = (Matrix)value;
				break;
		}
	}

	public override bool Update()
	{
		return ((BATCHUIFactory)m_Factory).Update(this);
	}

	public Matrix WorldToClip
	{
		get { return m_WorldToClip; }
		set { m_WorldToClip = value; }
	}

	/// <summary>
	/// This is the single pixel-shader variant bit: 1 when an AlphaTexture is assigned, so the
	/// factory selects the split color and alpha sampling path.
	/// </summary>
	internal uint PSUSEALPHATEXTURE
	{
		get
		{
			return (AlphaTexture != null) ? (uint)1 : (uint)0;
		}
	}

	private SyraLin.Display.ITexture m_GlyphTexture;
	private SyraLin.Display.ITexture m_ColorTexture;
	private SyraLin.Display.ITexture m_AlphaTexture;
	private Matrix m_WorldToClip;
	internal int m_Revision;
}
