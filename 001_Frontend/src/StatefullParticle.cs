/*
 * Wraps a device pipeline configuration for billboard-style particles so a renderer can drive it
 * through IMaterial. Values arrive through write-only properties or through SetByHashId, which
 * maps tag hashes onto those properties, and each value is forwarded straight to the pipeline
 * object rather than kept here. Textures come in by path through the ResourceManager or directly
 * by slot, and both routes end in TextureLoaded, which records the texture and pushes it to the
 * pipeline. At draw time Apply looks up the world-to-clip matrix in the per-instance data and
 * binds the pipeline for the color pass only.
 */
using System;
using System.Linq;

using SyraLin.Math;
using SyraLin.Display;
using SyraLin.Draw;
using SyraLin.Display.Pipeline;

public class StatefullParticle : IMaterial
{
	/// <summary>
	/// The device must return an object implementing IStatefullParticle for this name, otherwise
	/// the explicit cast throws InvalidCastException and no material is built.
	/// </summary>
	public StatefullParticle(IDevice device)
	{
		m_COLORPipeline = (IStatefullParticle)device.CreatePipelineConfiguration("StatefullParticle");
	}
	
	/// <summary>
	/// Every pass except the color pass returns false without touching the context. WorldToClip is
	/// resolved again on each call from the instance data, and falls back to the identity matrix
	/// when no entry carries the tag; the position argument is not read.
	/// </summary>
	public bool Apply(uint renderPass, IDeviceContext deviceContext, IInstanceData[] instanceData, SyraLin.Math.CoordinateSystem position)
	{
		switch(renderPass)
		{
			case 0x91028a59: //Color pass
			{
				m_COLORPipeline.WorldToClip = GetInstanceValue(instanceData, 0x9c2ddedf, SyraLin.Math.Matrix.Identity, int.MaxValue);
				deviceContext.SetPipelineConfiguration(m_COLORPipeline);
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// A path equal to the last requested one returns early, so repeated calls issue no further
	/// load. The resource manager reports back through TextureLoaded with context 0, which selects
	/// the color texture.
	/// </summary>
	public void SetTexture(ResourceManager resManager, string path)
	{
		if (path == m_TexturePath) return;
		
		m_TexturePath		= path;
		
		resManager.LoadTexture(path, TextureLoaded, 0);
	}

	/// <summary>
	/// Same scheme as SetTexture, except context 1 routes the result to the mask texture.
	/// </summary>
	public void SetMaskTexture(ResourceManager resManager, string path)
	{
		if (path == m_MaskTexturePath) return;

		m_MaskTexturePath	= path;

		resManager.LoadTexture(path, TextureLoaded, 1);
	}

	/// <summary>
	/// Write-only pass-throughs: the pipeline is the only store, so current values cannot be read
	/// back from this class.
	/// </summary>
	public SyraLin.Math.Vector4 Scale { set { m_COLORPipeline.Scale = value; } }
	public SyraLin.Math.Vector4 Color { set { m_COLORPipeline.Color = value; } }
	public System.Single LodBias { set { m_COLORPipeline.LodBias  = value; } }
	public SyraLin.Math.Vector3 BillboardObjectXAxis { set { m_COLORPipeline.BillboardObjectXAxis  = value; } }
	public SyraLin.Math.Vector3 BillboardObjectYAxis { set { m_COLORPipeline.BillboardObjectYAxis  = value; } }
	public SyraLin.Math.Vector4 SoftBillboardParams { set { m_COLORPipeline.SoftBillboardParams  = value; } }
	public SyraLin.Math.Vector4 DistortionBillboardParams { set { m_COLORPipeline.DistortionBillboardParams  = value; } }
	public SyraLin.Math.Matrix AdditionalTransform { set { m_COLORPipeline.AdditionalTransform  = value; } }
	public SyraLin.Math.Vector4 Pivot { set { m_COLORPipeline.Pivot  = value; } }
	public SyraLin.Math.Vector4 ObjectToCamera { set { m_COLORPipeline.ObjectToCamera  = value; } }
	public System.Single OffsetToCamera { set { m_COLORPipeline.OffsetToCamera  = value; } }
	public SyraLin.Math.Vector4 TextureOffsetZoom { set { m_COLORPipeline.TextureOffsetZoom  = value; } }
	public SyraLin.Math.Vector4 TextureScaleTiling { set { m_COLORPipeline.TextureScaleTiling  = value; } }
	public System.Boolean AlphaMask { set { m_COLORPipeline.AlphaMask  = value; } }
	public System.Int32 OrientationMode { set { m_COLORPipeline.OrientationMode  = value; } }
	public System.Int32 CameraOffsetMode { set { m_COLORPipeline.CameraOffsetMode  = value; } }
	public System.Single AlphaTestRef { set { m_COLORPipeline.AlphaTestRef  = value; } }
	public System.Int32 BlendMode { set { m_COLORPipeline.BlendMode  = value; } }
	public System.Single HighlightFactor { set { m_COLORPipeline.HighlightFactor  = value; } }
	public SyraLin.Math.Vector4 WorldToViewZ { set { m_COLORPipeline.WorldToViewZ  = value; } }
	public System.Boolean DepthWrite { set { m_COLORPipeline.DepthWrite  = value; } }

	/// <summary>
	/// Clearing the stored path makes Clone hand over this texture object instead of reloading by
	/// path, and lets a later path call with the old path load again. Slots other than 0 and 1 are
	/// ignored.
	/// </summary>
	public void SetTexture(int slot, ITexture texture)
	{
		switch (slot)
		{
		case 0: //m_Texture
			m_TexturePath = string.Empty;
			TextureLoaded(texture, 0);
			break;
		case 1: //m_MaskTexture
			m_MaskTexturePath = string.Empty;
			TextureLoaded(texture, 1);
			break;
		}
	}

	/// <summary>
	/// Unknown tags are ignored. Each cast unboxes, so the boxed type must match exactly: a boxed
	/// double sent for a Single property throws InvalidCastException.
	/// </summary>
	public void SetByHashId(uint tag, object value)
	{
		switch (tag)
		{
			case 0x2d870a80: //Color
			{
				Scale = (SyraLin.Math.Vector4)value;
				break;
			}
			case 0xa79767ed: //_Color
			{
				Color = (SyraLin.Math.Vector4)value;
				break;
			}
			case 0x4826b608: //_LodBias
			{
				LodBias = (System.Single)value;
				break;
			}
			case 0xf789ed72: //_BillboardObjectXAxis
			{
				BillboardObjectXAxis = (SyraLin.Math.Vector3)value;
				break;
			}
			case 0xcae9c4c2: //_BillboardObjectYAxis
			{
				BillboardObjectYAxis = (SyraLin.Math.Vector3)value;
				break;
			}
			case 0xdba1a273: //_SoftBillboardParams
			{
				SoftBillboardParams = (SyraLin.Math.Vector4)value;
				break;
			}
			case 0xdf3fa05d: //_DistortionBillboardParams
			{
				DistortionBillboardParams = (SyraLin.Math.Vector4)value;
				break;
			}
			case 0x47d68cac: //_AdditionalTransform
			{
				AdditionalTransform = (SyraLin.Math.Matrix)value;
				break;
			}
			case 0x5d6e56f0: //_Pivot
			{
				Pivot = (SyraLin.Math.Vector4)value;
				break;
			}
			case 0xfda04dcc: //_ObjectToCamera
			{
				ObjectToCamera = (SyraLin.Math.Vector4)value;
				break;
			}
			case 0x734e1414: //_OffsetToCamera
			{
				OffsetToCamera = (System.Single)value;
				break;
			}
			case 0x2e2daca0: //_TextureOffsetZoom
			{
				TextureOffsetZoom = (SyraLin.Math.Vector4)value;
				break;
			}
			case 0x882b01cb: //_TextureScaleTiling
			{
				TextureScaleTiling = (SyraLin.Math.Vector4)value;
				break;
			}
			case 0xfa2006ed: //_AlphaMask
			{
				AlphaMask = (System.Boolean)value;
				break;
			}
			case 0x3206df0c: //_OrientationMode
			{
				OrientationMode = (System.Int32)value;
				break;
			}
			case 0xa8037f1c: //_CameraOffsetMode
			{
				CameraOffsetMode = (System.Int32)value;
				break;
			}
			case 0x818160c6: //_AlphaTestRef
			{
				AlphaTestRef = (System.Single)value;
				break;
			}
			case 0x005761b7: //_BlendMode
			{
				BlendMode = (System.Int32)value;
				break;
			}
			case 0xa2b5c20f: //_HighlightFactor
			{
				HighlightFactor = (System.Single)value;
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
		}
	}

	/// <summary>
	/// Returns the slot number used by SetTexture(int, ITexture) and TextureLoaded, or -1 when the
	/// tag names no texture of this material.
	/// </summary>
	public int GetTextureSlotByHash(uint tag)
	{
		switch (tag)
		{
			case 0x4ddb34ee: return 0; //Texture
			case 0xdc662227: return 1; //MaskTexture
		}
		return -1;
	}


	/// <summary>
	/// Pipeline state is copied first, then textures: a remembered path is requested again through
	/// the manager, while a directly assigned texture is passed on as the same reference.
	/// </summary>
	public IMaterial Clone(ResourceManager manager)
	{
		StatefullParticle clone = new StatefullParticle(manager.Device);

		clone.m_COLORPipeline.CopyFrom(m_COLORPipeline);

		if (!string.IsNullOrEmpty(m_TexturePath))
		{
			clone.SetTexture(manager, m_TexturePath);
		}
		else if (m_Texture != null)
		{
			clone.SetTexture(0, m_Texture);
		}

		if (!string.IsNullOrEmpty(m_MaskTexturePath))
		{
			clone.SetMaskTexture(manager, m_MaskTexturePath);
		}
		else if (m_MaskTexture != null)
		{
			clone.SetTexture(1, m_MaskTexture);
		}

		return clone;
	}

	/// <summary>
	/// Shared completion for both texture routes. The context is unboxed to int, so anything but a
	/// boxed int throws; values other than 0 and 1 are ignored.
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
			m_MaskTexture = texture;
			m_COLORPipeline.MaskTexture = texture;
			break;
		}
	}

	/// <summary>
	/// Scans from the last entry backwards, so later instance data wins, and checks at most maxScan
	/// entries. Example: 5 entries with maxScan 2 give i = 3, so only indices 4 and 3 are read. An
	/// empty array skips the loop and returns defaultValue; null entries are skipped.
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
	
	private ITexture								m_Texture;
	private string									m_TexturePath;
	private ITexture								m_MaskTexture;
	private string									m_MaskTexturePath;
	private IStatefullParticle						m_COLORPipeline = null;
}
