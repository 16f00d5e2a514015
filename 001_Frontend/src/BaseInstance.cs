/*
 * Holds the per-draw state of the "Base" pipeline: textures, transforms, lighting, fog and
 * light-grid values, written through properties or by slot number in SetParameter. Update passes
 * the instance to BaseFactory.Update, which picks or builds a shader program from SKINNING and
 * uploads these values to the device.
 */
using System;
using SyraLin.Display;
using SyraLin.Display.OpenGLES2.PipelineConfig;
using SyraLin.Math;


public class BaseInstance :	Instance,
							IBase
{
	internal uint SKINNING
	{
		get
		{
		
				// Setting BoneMatrices switches SKINNING between 4 and 0. The factory writes this
				// as the SKINNING define, and the vertex shader blends bones only when it equals
				// 4.
				if ((BoneMatrices != null))
					return 4;
				else
					return 0;
		}	
	}
					

	public BaseInstance (BaseFactory factory)
		:base(factory)
	{
	}

	#region "Read/Write properties"
				
	public ITexture DiffuseMap
	{
		get { return m_DiffuseMap; }
		set { m_DiffuseMap = (ITexture) value; }
	}
				
	public ITexture DiffuseRampMap
	{
		get { return m_DiffuseRampMap; }
		set { m_DiffuseRampMap = (ITexture) value; }
	}
				
	public ITexture ParameterMap
	{
		get { return m_ParameterMap; }
		set { m_ParameterMap = (ITexture) value; }
	}
				
	public ITexture NormalMap
	{
		get { return m_NormalMap; }
	}
				
	public ITexture AmbientLightGridMap
	{
		get { return m_AmbientLightGridMap; }
		set { m_AmbientLightGridMap = (ITexture) value; }
	}
				
	#endregion

	#region IPipelineConfiguration implementation

	/// <summary>
	/// Slot numbers match BaseFactory.GetParameterSlot. The value must unbox to the exact type, so
	/// slot 2 with a boxed double throws InvalidCastException; unknown slots are ignored.
	/// </summary>
	public override void SetParameter(int slot, object value)
	{
		switch (slot)
		{
		case 0:
			m_ObjectToWorld = (SyraLin.Math.Matrix) value;
			break;
		case 1:
			m_WorldToClip = (SyraLin.Math.Matrix) value;
			break;
		case 2:
			m_Alpha = (float) value;
			break;
		case 3:
			m_BoneMatrices = (float[]) value;
			break;
		case 4:
			m_AmbientLightColor = (SyraLin.Math.Vector3) value;
			break;
		case 5:
			m_DiffuseLightColor = (SyraLin.Math.Vector3) value;
			break;
		case 6:
			m_DiffuseLightDirection = (SyraLin.Math.Vector3) value;
			break;
		case 7:
			m_CameraPosition = (SyraLin.Math.Vector3) value;
			break;
		case 8:
			m_FogParameter = (SyraLin.Math.Vector2) value;
			break;
		case 9:
			m_FogColor = (SyraLin.Math.Vector3) value;
			break;
		case 10:
			m_LightGridScaleAndOffset = (SyraLin.Math.Vector4) value;
			break;
		}
	}

	public override bool Update()
	{
		return ((BaseFactory)m_Factory).Update(this);
	}
	#endregion

	#region Texture Accessor

	private ITexture m_DiffuseMap;
	private ITexture m_DiffuseRampMap;
	private ITexture m_ParameterMap;
	private ITexture m_NormalMap;
	private ITexture m_AmbientLightGridMap;
	#endregion

	#region Attribute Accessor

	private Matrix m_ObjectToWorld;
	private Matrix m_WorldToClip;
	private float m_Alpha;
	/// <summary>
	/// The array reference is stored as given. The shader reads it as 80*3 vec4 rows, three per
	/// bone, at BLENDINDICES*3.
	/// </summary>
	private float[] m_BoneMatrices;
	private Vector3 m_AmbientLightColor;
	private Vector3 m_DiffuseLightColor;
	private Vector3 m_DiffuseLightDirection;
	private Vector3 m_CameraPosition;
	/// <summary>
	/// The shader computes fog as clamp((y - z) / (y - x), 0, 1) on clip z. With x=10, y=110 and
	/// z=60 this gives 0.5, and 1 leaves the color unfogged.
	/// </summary>
	private Vector2 m_FogParameter;
	private Vector3 m_FogColor;
	/// <summary>
	/// Light-grid coordinates are ((world x + z) * x, (world z + w) * y); with scale 0.1 and offset
	/// 5, world x 15 maps to 2.
	/// </summary>
	private Vector4 m_LightGridScaleAndOffset;

	public Matrix ObjectToWorld
	{
		get { return m_ObjectToWorld; }
		set { m_ObjectToWorld = (Matrix) value; }
	}

	public Matrix WorldToClip
	{
		get { return m_WorldToClip; }
		set { m_WorldToClip = (Matrix) value; }
	}

	public float Alpha
	{
		get { return m_Alpha; }
		set { m_Alpha = (float) value; }
	}

	public float[] BoneMatrices
	{
		get { return m_BoneMatrices; }
		set { m_BoneMatrices = (float[]) value; }
	}

	public Vector3 AmbientLightColor
	{
		get { return m_AmbientLightColor; }
		set { m_AmbientLightColor = (Vector3) value; }
	}

	public Vector3 DiffuseLightColor
	{
		get { return m_DiffuseLightColor; }
		set { m_DiffuseLightColor = (Vector3) value; }
	}

	public Vector3 DiffuseLightDirection
	{
		get { return m_DiffuseLightDirection; }
		set { m_DiffuseLightDirection = (Vector3) value; }
	}

	public Vector3 CameraPosition
	{
		get { return m_CameraPosition; }
		set { m_CameraPosition = (Vector3) value; }
	}

	public Vector2 FogParameter
	{
		get { return m_FogParameter; }
		set { m_FogParameter = (Vector2) value; }
	}

	public Vector3 FogColor
	{
		get { return m_FogColor; }
		set { m_FogColor = (Vector3) value; }
	}

	public Vector4 LightGridScaleAndOffset
	{
		get { return m_LightGridScaleAndOffset; }
		set { m_LightGridScaleAndOffset = (Vector4) value; }
	}
	#endregion
}
