/*
 * Wraps a device pipeline configuration for emitter-driven particles, whose motion, path, sprite
 * animation and randomness settings are all pushed to the GPU-side pipeline rather than simulated
 * here. Setters and the tag dispatch in SetByHashId write straight into that pipeline object, and
 * a global flag can reroute the dispatch to SetByHashIdOld. Two textures are held: a color texture
 * in slot 0 and a parameter texture in slot 1, each set by path through the ResourceManager or
 * directly, with TextureLoaded as the single point that stores them and hands them to the
 * pipeline. Apply sets the emitter's transform from the draw position and the world-to-clip matrix
 * from instance data, then binds the pipeline for the color pass only.
 */
using System;
using System.Linq;

using SyraLin.Math;
using SyraLin.Display;
using SyraLin.Draw;
using SyraLin.Display.Pipeline;

public class StatelessParticle : IMaterial
{
	/// <summary>
	/// The explicit cast throws InvalidCastException if the device returns a configuration that
	/// does not implement IStatelessParticle.
	/// </summary>
	public StatelessParticle(IDevice device)
	{
		m_COLORPipeline = (IStatelessParticle)device.CreatePipelineConfiguration("StatelessParticle");
	}
	
	/// <summary>
	/// Only the color pass binds the pipeline; any other pass returns false. Both Position and
	/// WorldToClip are rewritten on every color-pass call, so values given earlier through those
	/// properties or their tags do not survive to the draw. Without a WorldToClip entry in the
	/// instance data the identity matrix is used.
	/// </summary>
	public bool Apply(uint renderPass, IDeviceContext deviceContext, IInstanceData[] instanceData, SyraLin.Math.CoordinateSystem position)
	{
		switch(renderPass)
		{
			case 0x91028a59: //Color pass
			{
				m_COLORPipeline.Position = position.Matrix;
				m_COLORPipeline.WorldToClip = GetInstanceValue(instanceData, 0x9c2ddedf, SyraLin.Math.Matrix.Identity, int.MaxValue);
				deviceContext.SetPipelineConfiguration(m_COLORPipeline);
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// An unchanged path returns early and issues no second load; the loaded texture comes back
	/// through TextureLoaded with context 0.
	/// </summary>
	public void SetTexture(ResourceManager resManager, string path)
	{
		if (path == m_TexturePath) return;
		
		m_TexturePath		= path;
		
		resManager.LoadTexture(path, TextureLoaded, 0);
	}

	/// <summary>
	/// Same as SetTexture by path, but context 1 stores the result as the parameter texture.
	/// </summary>
	public void SetParamTexture(ResourceManager resManager, string path)
	{
		if (path == m_ParamTexturePath) return;

		m_ParamTexturePath	= path;

		resManager.LoadTexture(path, TextureLoaded, 1);
	}

	/// <summary>
	/// Assigns a ready texture to slot 1 and clears the path to null; Clone treats null and the
	/// empty string set by SetTexture(int, ITexture) alike through IsNullOrEmpty, so the clone
	/// shares this texture object.
	/// </summary>
	public void SetParamTexture(ITexture texture)
	{
		m_ParamTexturePath	= null;

		TextureLoaded(texture, 1);
	}

	/// <summary>
	/// Write-only pass-throughs; the pipeline keeps the only copy of each value, so nothing here
	/// can be read back or compared.
	/// </summary>
	public System.Single PhaseTime { set { m_COLORPipeline.PhaseTime  = value; } }
	public SyraLin.Math.Matrix WorldToClip { set { m_COLORPipeline.WorldToClip  = value; } }
	public SyraLin.Math.Matrix Position { set { m_COLORPipeline.Position  = value; } }
	public SyraLin.Math.Vector2 Size { set { m_COLORPipeline.Size  = value; } }
	public SyraLin.Math.Vector4 WorldToViewZ { set { m_COLORPipeline.WorldToViewZ  = value; } }
	public System.Boolean DepthWrite { set { m_COLORPipeline.DepthWrite  = value; } }
	public System.Single LifeTime { set { m_COLORPipeline.LifeTime  = value; } }
	public SyraLin.Math.Vector4 DeltaPosition { set { m_COLORPipeline.DeltaPosition  = value; } }
	public SyraLin.Math.Vector4 DeltaAngle { set { m_COLORPipeline.DeltaAngle  = value; } }
	public SyraLin.Math.Vector3 TargetPosition { set { m_COLORPipeline.TargetPosition  = value; } }
	public System.Single AlphaTestRef { set { m_COLORPipeline.AlphaTestRef  = value; } }
	public System.Int32 Shape { set { m_COLORPipeline.Shape  = value; } }
	public System.Int32 PathMode { set { m_COLORPipeline.PathMode  = value; } }
	public System.Int32 AlignMode { set { m_COLORPipeline.AlignMode  = value; } }
	public System.Single[] PathData { set { m_COLORPipeline.PathData  = value; } }
	public System.Single[] ScaleSamples { set { m_COLORPipeline.ScaleSamples  = value; } }
	public System.Single Gravity { set { m_COLORPipeline.Gravity  = value; } }
	public System.Boolean StopOnZeroVelocity { set { m_COLORPipeline.StopOnZeroVelocity  = value; } }
	public System.Single Thickness { set { m_COLORPipeline.Thickness  = value; } }
	public System.Single FramesPerSecond { set { m_COLORPipeline.FramesPerSecond  = value; } }
	public System.Single SpriteColumns { set { m_COLORPipeline.SpriteColumns  = value; } }
	public System.Single SpriteRows { set { m_COLORPipeline.SpriteRows  = value; } }
	public System.Single InitialFrame { set { m_COLORPipeline.InitialFrame  = value; } }
	public System.Int32 AnimationMode { set { m_COLORPipeline.AnimationMode  = value; } }
	public System.Boolean RandomFlipH { set { m_COLORPipeline.RandomFlipH  = value; } }
	public System.Boolean RandomFlipV { set { m_COLORPipeline.RandomFlipV  = value; } }
	public SyraLin.Math.Vector3 EmitterScale { set { m_COLORPipeline.EmitterScale  = value; } }
	public System.Int32 Distribution { set { m_COLORPipeline.Distribution  = value; } }
	public System.Single Spread { set { m_COLORPipeline.Spread  = value; } }
	public System.Single ParticleCount { set { m_COLORPipeline.ParticleCount  = value; } }
	public System.Single Burst { set { m_COLORPipeline.Burst  = value; } }
	public SyraLin.Math.Vector4 Color { set { m_COLORPipeline.Color  = value; } }
	public SyraLin.Math.Vector2 SizeRandomness { set { m_COLORPipeline.SizeRandomness  = value; } }
	public System.Single LifeTimeRandomness { set { m_COLORPipeline.LifeTimeRandomness  = value; } }
	public System.Int32 EmitterSpreadMode { set { m_COLORPipeline.EmitterSpreadMode  = value; } }
	public System.Boolean SizeRandomnessKeepAspect { set { m_COLORPipeline.SizeRandomnessKeepAspect  = value; } }
	public System.Boolean IsBlendTargetEnabled { set { m_COLORPipeline.IsBlendTargetEnabled  = value; } }
	public SyraLin.Display.Pipeline.BlendSource DestinationBlend { set { m_COLORPipeline.DestinationBlend  = value; } }
	public System.Single ClampMaxTime { set { m_COLORPipeline.ClampMaxTime  = value; } }

	/// <summary>
	/// Clears the matching path before storing, so Clone passes the texture object on and a later
	/// path call with the former path loads again. Other slot numbers are ignored.
	/// </summary>
	public void SetTexture(int slot, ITexture texture)
	{
		switch (slot)
		{
		case 0: //m_Texture
			m_TexturePath = string.Empty;
			TextureLoaded(texture, 0);
			break;
		case 1: //m_ParamTexture
			m_ParamTexturePath = string.Empty;
			TextureLoaded(texture, 1);
			break;
		}
	}

	/// <summary>
	/// The flag is checked on every call; when it is set the whole dispatch goes to SetByHashIdOld
	/// and the switch below is never reached.
	/// </summary>
	public void SetByHashId(uint tag, object value)
	{
	  if (Frontend.Version.UseOldVersion)
	  {
	    SetByHashIdOld(tag, value);
	    return;
	  }
		// Unknown tags are ignored. Each case unboxes, so the boxed value must be exactly the
		// property's type: a boxed double sent for the Single tags, or a boxed float sent for the
		// Int32 tags, throws InvalidCastException.
		switch (tag)
		{
			case 0x8812c6b2: //_PhaseTime
			{
				PhaseTime = (System.Single)value;
				break;
			}
			// Stored in the pipeline, but Apply replaces it with the instance-data value or
			// identity on each color pass.
			case 0x9c2ddedf: //_WorldToClip
			{
				WorldToClip = (SyraLin.Math.Matrix)value;
				break;
			}
			// Likewise overwritten by Apply from the draw position's matrix.
			case 0xbf5a86a3: //_Position
			{
				Position = (SyraLin.Math.Matrix)value;
				break;
			}
			case 0x57f28b54: //Size
			{
				Size = (SyraLin.Math.Vector2)value;
				break;
			}
			case 0x96c9329f: //_WorldToViewZ
			{
				WorldToViewZ = (SyraLin.Math.Vector4)value;
				break;
			}
			case 0x4877419e: //_DepthWrite
			{
				DepthWrite = (System.Boolean)value;
				break;
			}
			case 0x64a3fde0: //_LifeTime
			{
				LifeTime = (System.Single)value;
				break;
			}
			case 0xf6bd4b97: //_DeltaPosition
			{
				DeltaPosition = (SyraLin.Math.Vector4)value;
				break;
			}
			case 0x39860b64: //_DeltaAngle
			{
				DeltaAngle = (SyraLin.Math.Vector4)value;
				break;
			}
			case 0xcd1ea66d: //_TargetPosition
			{
				TargetPosition = (SyraLin.Math.Vector3)value;
				break;
			}
			case 0x818160c6: //_AlphaTestRef
			{
				AlphaTestRef = (System.Single)value;
				break;
			}
			case 0x1cf1d0dc: //_Shape
			{
				Shape = (System.Int32)value;
				break;
			}
			case 0x32882f2c: //_PathMode
			{
				PathMode = (System.Int32)value;
				break;
			}
			case 0x93c57e6f: //_AlignMode
			{
				AlignMode = (System.Int32)value;
				break;
			}
			// The array is handed on unchanged; an array of any other element type, such as
			// double[], fails the cast.
			case 0x08b19be4: //_PathData
			{
				PathData = (System.Single[])value;
				break;
			}
			case 0xae3cbc1e: //_ScaleSamples
			{
				ScaleSamples = (System.Single[])value;
				break;
			}
			case 0x95a01c3b: //_Gravity
			{
				Gravity = (System.Single)value;
				break;
			}
			case 0xf8e58a42: //_StopOnZeroVelocity
			{
				StopOnZeroVelocity = (System.Boolean)value;
				break;
			}
			case 0xecee0e0c: //_Thickness
			{
				Thickness = (System.Single)value;
				break;
			}
			case 0xfc692a0b: //_FramesPerSecond
			{
				FramesPerSecond = (System.Single)value;
				break;
			}
			case 0xdf994212: //_SpriteColumns
			{
				SpriteColumns = (System.Single)value;
				break;
			}
			case 0xfbcd3a5a: //_SpriteRows
			{
				SpriteRows = (System.Single)value;
				break;
			}
			case 0x7b489c67: //_InitialFrame
			{
				InitialFrame = (System.Single)value;
				break;
			}
			case 0x15bcd656: //_AnimationMode
			{
				AnimationMode = (System.Int32)value;
				break;
			}
			case 0xca99cb11: //_RandomFlipH
			{
				RandomFlipH = (System.Boolean)value;
				break;
			}
			case 0x3096f672: //_RandomFlipV
			{
				RandomFlipV = (System.Boolean)value;
				break;
			}
			case 0x9433cdac: //_EmitterScale
			{
				EmitterScale = (SyraLin.Math.Vector3)value;
				break;
			}
			case 0xbc79ec79: //_Distribution
			{
				Distribution = (System.Int32)value;
				break;
			}
			case 0x7b19a54e: //_Spread
			{
				Spread = (System.Single)value;
				break;
			}
			case 0xd4542be0: //_ParticleCount
			{
				ParticleCount = (System.Single)value;
				break;
			}
			case 0xbcff8fb4: //_Burst
			{
				Burst = (System.Single)value;
				break;
			}
			case 0xa79767ed: //_Color
			{
				Color = (SyraLin.Math.Vector4)value;
				break;
			}
			case 0x60d3800e: //_SizeRandomness
			{
				SizeRandomness = (SyraLin.Math.Vector2)value;
				break;
			}
			case 0x64705d85: //_LifeTimeRandomness
			{
				LifeTimeRandomness = (System.Single)value;
				break;
			}
			case 0xd7ac0e3b: //_EmitterSpreadMode
			{
				EmitterSpreadMode = (System.Int32)value;
				break;
			}
			case 0xda124418: //_SizeRandomnessKeepAspect
			{
				SizeRandomnessKeepAspect = (System.Boolean)value;
				break;
			}
			case 0xeafe5725: //_IsBlendTargetEnabled
			{
				IsBlendTargetEnabled = (System.Boolean)value;
				break;
			}
			// This tag is handled only on this path; SetByHashIdOld has no case for it, so it is
			// ignored while the old mode is on.
			case 0x83e7dc7b: //_DestinationBlend
			{
				DestinationBlend = (SyraLin.Display.Pipeline.BlendSource)value;
				break;
			}
			case 0x988bb492: //_ClampMaxTime
			{
				ClampMaxTime = (System.Single)value;
				break;
			}
		}
	}

	/// <summary>
	/// Slot numbers match those accepted by SetTexture(int, ITexture) and TextureLoaded; -1 means
	/// the tag is not one of this material's two textures.
	/// </summary>
	public int GetTextureSlotByHash(uint tag)
	{
		switch (tag)
		{
			case 0x4ddb34ee: return 0; //Texture
			case 0xf4094b23: return 1; //ParamTexture
		}
		return -1;
	}


	/// <summary>
	/// Builds a fresh instance on the manager's device and copies pipeline state before restoring
	/// textures. A texture that came from a path is requested again, so the clone receives it
	/// through its own TextureLoaded; a directly set texture is passed as the same reference. With
	/// neither, that slot is left as CopyFrom left it.
	/// </summary>
	public IMaterial Clone(ResourceManager manager)
	{
		StatelessParticle clone = new StatelessParticle(manager.Device);

		clone.m_COLORPipeline.CopyFrom(m_COLORPipeline);

		if (!string.IsNullOrEmpty(m_TexturePath))
		{
			clone.SetTexture(manager, m_TexturePath);
		}
		else if (m_Texture != null)
		{
			clone.SetTexture(0, m_Texture);
		}

		if (!string.IsNullOrEmpty(m_ParamTexturePath))
		{
			clone.SetParamTexture(manager, m_ParamTexturePath);
		}
		else if (m_ParamTexture != null)
		{
			clone.SetTexture(1, m_ParamTexture);
		}

		return clone;
	}

	/// <summary>
	/// Sole place where textures reach the pipeline, whether from a finished load or a direct
	/// assignment. The context must be a boxed int, or the unboxing cast throws; values other than
	/// 0 and 1 change nothing.
	/// </summary>
	public void TextureLoaded(ITexture texture, object context)
	{
		switch ((int)context)
		{
		case 0:
			m_Texture = texture;
			m_COLORPipeline.Texture = texture;
			break;
		case 1:
			m_ParamTexture = texture;
			m_COLORPipeline.ParamTexture = texture;
			break;
		}
	}

	/// <summary>
	/// Walks backwards from the last entry, so the newest instance data takes priority, and stops
	/// after maxScan entries. Example: 3 entries with maxScan 1 give i = 2, so only index 2 is
	/// read; with int.MaxValue the start clamps to 0. Null entries are skipped, and an empty array
	/// returns defaultValue directly.
	/// </summary>
	private T GetInstanceValue<T>(IInstanceData[] instanceData, uint tag, T defaultValue, int maxScan = int.MaxValue)
	{
		for (int i = Math.Max(0, instanceData.Length - maxScan), c = instanceData.Length - 1; c >= i; c--)
		{
			var data = instanceData[c];
			
			if (null != data)
			{
				int slot = data.GetSlotByTag(tag);

				if (slot != -1)
					return (T)data.GetValue(slot);
			}
		}
		
		return defaultValue;
	}

  /// <summary>
  /// Handles the same tags with the same casts as SetByHashId, except DestinationBlend, which has
  /// no case here and falls through without effect.
  /// </summary>
  public void SetByHashIdOld(uint tag, object value)
  {
    switch (tag)
    {
      case 0x8812c6b2: //_PhaseTime
        {
          PhaseTime = (System.Single)value;
          break;
        }
      case 0x9c2ddedf: //_WorldToClip
        {
          WorldToClip = (SyraLin.Math.Matrix)value;
          break;
        }
      case 0xbf5a86a3: //_Position
        {
          Position = (SyraLin.Math.Matrix)value;
          break;
        }
      case 0x57f28b54: //Size
        {
          Size = (SyraLin.Math.Vector2)value;
          break;
        }
      case 0x96c9329f: //_WorldToViewZ
        {
          WorldToViewZ = (SyraLin.Math.Vector4)value;
          break;
        }
      case 0x4877419e: //_DepthWrite
        {
          DepthWrite = (System.Boolean)value;
          break;
        }
      case 0x64a3fde0: //_LifeTime
        {
          LifeTime = (System.Single)value;
          break;
        }
      case 0xf6bd4b97: //_DeltaPosition
        {
          DeltaPosition = (SyraLin.Math.Vector4)value;
          break;
        }
      case 0x39860b64: //_DeltaAngle
        {
          DeltaAngle = (SyraLin.Math.Vector4)value;
          break;
        }
      case 0xcd1ea66d: //_TargetPosition
        {
          TargetPosition = (SyraLin.Math.Vector3)value;
          break;
        }
      case 0x818160c6: //_AlphaTestRef
        {
          AlphaTestRef = (System.Single)value;
          break;
        }
      case 0x1cf1d0dc: //_Shape
        {
          Shape = (System.Int32)value;
          break;
        }
      case 0x32882f2c: //_PathMode
        {
          PathMode = (System.Int32)value;
          break;
        }
      case 0x93c57e6f: //_AlignMode
        {
          AlignMode = (System.Int32)value;
          break;
        }
      case 0x08b19be4: //_PathData
        {
          PathData = (System.Single[])value;
          break;
        }
      case 0xae3cbc1e: //_ScaleSamples
        {
          ScaleSamples = (System.Single[])value;
          break;
        }
      case 0x95a01c3b: //_Gravity
        {
          Gravity = (System.Single)value;
          break;
        }
      case 0xf8e58a42: //_StopOnZeroVelocity
        {
          StopOnZeroVelocity = (System.Boolean)value;
          break;
        }
      case 0xecee0e0c: //_Thickness
        {
          Thickness = (System.Single)value;
          break;
        }
      case 0xfc692a0b: //_FramesPerSecond
        {
          FramesPerSecond = (System.Single)value;
          break;
        }
      case 0xdf994212: //_SpriteColumns
        {
          SpriteColumns = (System.Single)value;
          break;
        }
      case 0xfbcd3a5a: //_SpriteRows
        {
          SpriteRows = (System.Single)value;
          break;
        }
      case 0x7b489c67: //_InitialFrame
        {
          InitialFrame = (System.Single)value;
          break;
        }
      case 0x15bcd656: //_AnimationMode
        {
          AnimationMode = (System.Int32)value;
          break;
        }
      case 0xca99cb11: //_RandomFlipH
        {
          RandomFlipH = (System.Boolean)value;
          break;
        }
      case 0x3096f672: //_RandomFlipV
        {
          RandomFlipV = (System.Boolean)value;
          break;
        }
      case 0x9433cdac: //_EmitterScale
        {
          EmitterScale = (SyraLin.Math.Vector3)value;
          break;
        }
      case 0xbc79ec79: //_Distribution
        {
          Distribution = (System.Int32)value;
          break;
        }
      case 0x7b19a54e: //_Spread
        {
          Spread = (System.Single)value;
          break;
        }
      case 0xd4542be0: //_ParticleCount
        {
          ParticleCount = (System.Single)value;
          break;
        }
      case 0xbcff8fb4: //_Burst
        {
          Burst = (System.Single)value;
          break;
        }
      case 0xa79767ed: //_Color
        {
          Color = (SyraLin.Math.Vector4)value;
          break;
        }
      case 0x60d3800e: //_SizeRandomness
        {
          SizeRandomness = (SyraLin.Math.Vector2)value;
          break;
        }
      case 0x64705d85: //_LifeTimeRandomness
        {
          LifeTimeRandomness = (System.Single)value;
          break;
        }
      case 0xd7ac0e3b: //_EmitterSpreadMode
        {
          EmitterSpreadMode = (System.Int32)value;
          break;
        }
      case 0xda124418: //_SizeRandomnessKeepAspect
        {
          SizeRandomnessKeepAspect = (System.Boolean)value;
          break;
        }
      case 0xeafe5725: //_IsBlendTargetEnabled
        {
          IsBlendTargetEnabled = (System.Boolean)value;
          break;
        }
      case 0x988bb492: //_ClampMaxTime
        {
          ClampMaxTime = (System.Single)value;
          break;
        }
    }
  }


	/// <summary>
	/// Color texture as last delivered to TextureLoaded, kept so Clone can pass it on when no path
	/// is stored.
	/// </summary>
	private ITexture m_Texture;
	/// <summary>
	/// Last requested path; null or empty means the texture was assigned directly or never set, and
	/// Clone then falls back to m_Texture.
	/// </summary>
	private string m_TexturePath;
	/// <summary>
	/// Parameter texture as last delivered to TextureLoaded with context 1.
	/// </summary>
	private ITexture m_ParamTexture;
	/// <summary>
	/// Last requested parameter texture path, cleared by both direct-assignment overloads.
	/// </summary>
	private string m_ParamTexturePath;

	/// <summary>
	/// Created once in the constructor and never replaced; every property setter and texture writes
	/// into it.
	/// </summary>
	private IStatelessParticle m_COLORPipeline;
}
