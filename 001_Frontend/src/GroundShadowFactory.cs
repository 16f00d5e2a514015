/*
 * Draws ground shadow quads with one fixed GLSL ES 2.0 program, using additive blending and no
 * depth test. It follows the same factory/instance pattern as the decal pipeline.
 * GroundShadowInstance.Update calls GroundShadowFactory.Update, which builds the single program on
 * first use and reuses it afterwards. That method then binds DecalMap to unit 0 and uploads
 * WorldToClip. Reset clears the caches and bumps a revision so instances fetch the program again.
 */
using SyraLin.Display.OpenGLES2;
using OpenTK.Graphics.ES20;
using System;
using System.Collections.Generic;


public class GroundShadowFactory : SyraLin.Display.OpenGLES2.PipelineConfig.Factory
{
	/// <summary>
	/// Caches the linked program, its input signature, and the uWorldToClip location along with the
	/// shadow value passed by ref to the base setter.
	/// </summary>
	internal class ProgramInformation
	{
		public int m_Program;

		public SyraLin.Display.OpenGLES2.DataSignature m_InputSignature;

		public int m_uWorldToClipLocation;

		public SyraLin.Math.Matrix uWorldToClipShadow;
	}

	private int m_Revision;

	/// <summary>
	/// One / One blending adds the premultiplied shadow color onto the target, and the depth test
	/// is disabled. This state object is shared and rewritten on every Update.
	/// </summary>
	protected DeviceState m_State = new DeviceState
	{
		m_BlendEnabled = true,
		m_BlendDestinationRGB = SyraLin.Display.OpenGLES2.PipelineConfig.Factory.ConvertBlendSource(SyraLin.Display.Pipeline.BlendSource.One),
		m_BlendSourceRGB = SyraLin.Display.OpenGLES2.PipelineConfig.Factory.ConvertBlendSource(SyraLin.Display.Pipeline.BlendSource.One),
		m_DepthTestEnabled = false
	};

	protected Dictionary<uint, int> m_VertexShaders = new Dictionary<uint, int>();

	protected Dictionary<uint, int> m_PixelShaders = new Dictionary<uint, int>();

	private Dictionary<uint, ProgramInformation> m_Programs = new Dictionary<uint, ProgramInformation>();

	private string VertexShaderCode => "attribute vec3 POSITION;\r\nattribute vec2 TEXCOORD;\r\nattribute vec4 TEXLIMIT;\r\nattribute vec4 COLOR;\r\n\r\nuniform mat4 uWorldToClip;\r\n\r\nvarying vec2 vTexCoords;\r\nvarying vec4 vTexLimits;\r\nvarying vec4 vColor;\r\n\r\nvoid main()\r\n{\r\n\tvTexCoords = TEXCOORD;\r\n\tvTexLimits = TEXLIMIT;\r\n\tvColor = COLOR;\r\n\r\n\tvec4 pos =  vec4 (POSITION, 1);\r\n\tpos =  uWorldToClip * pos;\r\n\tgl_Position = pos;\r\n}  ";

	/// <summary>
	/// Texels outside the TEXLIMIT rectangle get alpha 0. After rgb *= a they add nothing under the
	/// additive blend.
	/// </summary>
	private string PixelShaderCode => "precision mediump float;\r\n\r\nvarying highp vec2 vTexCoords;\r\nvarying highp vec4 vTexLimits;\r\nvarying lowp vec4 vColor;\r\n\r\nuniform sampler2D tDecal;\r\n\r\nvoid main()\r\n{\r\n\tvec4 color = texture2D(tDecal, vTexCoords) * vColor;\r\n\r\n\tif (vTexCoords.x < vTexLimits.x ||\r\n\t    vTexCoords.x > vTexLimits.z ||\r\n\t\tvTexCoords.y < vTexLimits.y ||\r\n\t\tvTexCoords.y > vTexLimits.w)\r\n\t{\r\n\t\tcolor.a = 0.0;\r\n\t}\r\n\r\n\tcolor.rgb *= color.a;\r\n\t\r\n\tgl_FragColor = color;\r\n}";

	public GroundShadowFactory()
	{
	}

	public override SyraLin.Display.IPipelineConfiguration CreateInstance()
	{
		return new GroundShadowInstance(this);
	}

	public override void Reset()
	{
		m_VertexShaders.Clear();
		m_PixelShaders.Clear();
		m_Programs.Clear();
		m_Revision++;
	}

	/// <summary>
	/// Only DecalMap has a slot; every other name returns -1.
	/// </summary>
	public override int GetTextureSlot(string name)
	{
		if (name != null && name == "DecalMap")
		{
			return 0;
		}
		return -1;
	}

	/// <summary>
	/// Only WorldToClip is known, and its slot 0 is the only one GroundShadowInstance.SetParameter
	/// acts on.
	/// </summary>
	public override int GetParameterSlot(string name)
	{
		if (name != null && name == "WorldToClip")
		{
			return 0;
		}
		return -1;
	}

	public override string Name => "GroundShadow";

	internal bool Update(GroundShadowInstance instance)
	{
		// There are no defines, so all three keys are always 0 and the caches never hold more than
		// one entry.
		uint key = 0;
		uint key2 = 0;
		uint key3 = key | key2;
		ProgramInformation currentProgram = null;
		bool ClearUniform = false;
		// Even with a single variant this check is needed: after Reset the old program is gone
		// from m_Programs, and the sentinel forces a rebuild.
		if (m_Revision != instance.m_Revision)
		{
			instance.m_Revision = m_Revision;
			instance.m_CurrentProgrammVariant = uint.MaxValue;
		}
		if (key3 == instance.m_CurrentProgrammVariant)
		{
			currentProgram = instance.m_CurrentProgram;
		}
		else
		{
			instance.m_CurrentProgrammVariant = key3;
			if (!m_Programs.TryGetValue(key3, out currentProgram))
			{
				int shader;
				if (!m_VertexShaders.TryGetValue(key, out shader))
				{
					// A null defines string is passed because the sources contain no preprocessor
					// switches.
					shader = m_Device.CreateShader(All.VertexShader, VertexShaderCode, null);
					m_VertexShaders.Add(key, shader);
				}
				int shader2;
				if (!m_PixelShaders.TryGetValue(key2, out shader2))
				{
					shader2 = m_Device.CreateShader(All.FragmentShader, PixelShaderCode, null);
					m_PixelShaders.Add(key2, shader2);
				}
				currentProgram = new ProgramInformation();
				currentProgram.m_Program = m_Device.CreateProgramm(shader, shader2);
				var desc = m_Device.GetProgramInputSignature(currentProgram.m_Program);
                currentProgram.m_InputSignature = (DataSignature)(object)m_Device.CreateDataSignature(desc, 0);
				m_Programs.Add(key3, currentProgram);
				ClearUniform = true;
			}
			instance.m_CurrentProgram = currentProgram;
		}
		m_State.m_Program = currentProgram.m_Program;
		m_State.m_VertexInputSignature = currentProgram.m_InputSignature;
		m_Device.SetDeviceState(m_State);
		// True only when the program was just linked; it assigns unit 0 to tDecal and caches the
		// matrix location once.
		if (ClearUniform)
		{
			int location = m_Device.GetUniformLocation(currentProgram.m_Program, "tDecal");
			if (location != -1)
			{
				SetInt(location, 0);
			}
			currentProgram.m_uWorldToClipLocation = m_Device.GetUniformLocation(currentProgram.m_Program, "uWorldToClip");
		}
		// DecalMap is bound to unit 0 on every call, matching the tDecal assignment above.
		m_Device.SetTexture(0, instance.DecalMap);
		if (currentProgram.m_uWorldToClipLocation != -1)
		{
			SetMat4ClipShadow(currentProgram.m_uWorldToClipLocation, instance.WorldToClip, ref currentProgram.uWorldToClipShadow);
		}
		return true;
	}
}

public class GroundShadowInstance : SyraLin.Display.OpenGLES2.PipelineConfig.Instance, IGroundShadow, SyraLin.Display.IPipelineConfiguration
{
	private SyraLin.Display.ITexture m_DecalMap;

	private SyraLin.Math.Matrix m_WorldToClip;

	internal GroundShadowFactory.ProgramInformation m_CurrentProgram;

	internal int m_Revision;

	internal uint m_CurrentProgrammVariant = uint.MaxValue;

	public SyraLin.Display.ITexture DecalMap
	{
		get
		{
			return m_DecalMap;
		}
		set
		{
			m_DecalMap = value;
		}
	}

	/// <summary>
	/// Any slot other than 0 is ignored; a non-Matrix value in slot 0 throws on unboxing.
	/// </summary>
	public override void SetParameter(int slot, object value)
	{
		if (slot != 0)
		{
			return;
		}
		m_WorldToClip = (SyraLin.Math.Matrix)value;
	}

	public override bool Update()
	{
		return ((GroundShadowFactory)m_Factory).Update(this);
	}

	public GroundShadowInstance(GroundShadowFactory factory)
		: base(factory)
	{
	}

	public SyraLin.Math.Matrix WorldToClip
	{
		get
		{
			return m_WorldToClip;
		}
		set
		{
			m_WorldToClip = value;
		}
	}

	/// <summary>
	/// Copies both values; the texture is assigned by reference.
	/// </summary>
	public void CopyFrom(IGroundShadow source)
	{
		DecalMap = source.DecalMap;
		WorldToClip = source.WorldToClip;
	}
}
