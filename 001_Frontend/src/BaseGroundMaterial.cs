/*
 * Sets up a ground material with a diffuse map and a light map on one device pipeline
 * configuration. Both textures follow the same path-or-direct flow into TextureLoaded, told apart
 * by the int context 0 or 1. The light scale is the one value that can be set by tag. On each
 * draw, Apply fills lighting, fog, cloud, shadow and transform values from instance data and then
 * binds the pipeline.
 */
using System;
using SyraLin.Draw;
using SyraLin.Math;
using SyraLin.Display;

public class BaseGroundMaterialFactory : IMaterialFactory
{
	public IMaterial Create( IDevice device )
	{
		return new BaseGround( device );
	}

	public string Name
	{
		get
		{
			return "BaseGround";
		}
	}
}

public class BaseGround : IMaterial
{






	private  ITexture m_DiffuseMap;
	private  string m_DiffuseMapPath;
	private  ITexture m_LightMap;
	private  string m_LightMapPath;
	private IBaseGround m_COLORPipeline;
	
	public BaseGround( IDevice device )
	{
		m_COLORPipeline = ( IBaseGround )device.CreatePipelineConfiguration( "BaseGround" );
	}

    public bool Apply( uint renderPass, IDeviceContext deviceContext, IInstanceData[] instanceData, CoordinateSystem position )
	{
		switch ( renderPass )
		{

		    case 2432862809u: //INFOCOLOR
            {
				// Every instance value is read again on each call. A tag missing from all entries
				// therefore resets its field to the default (null, zero or identity) instead of
				// keeping the last draw's value. The object-to-world matrix comes from the
				// position argument, not from instance data.
				m_COLORPipeline.CloudMap                  = GetInstanceValue<ITexture>( instanceData,2790505435u, null, int.MaxValue );
				m_COLORPipeline.CloudParameter            = GetInstanceValue<Vector2>( instanceData,1006266007u, Vector2.Zero, int.MaxValue );
				m_COLORPipeline.ShadowMap                 = GetInstanceValue<ITexture>( instanceData,2841089534u, null, int.MaxValue );
				m_COLORPipeline.CloudTextureScaleAndOffset = GetInstanceValue<Vector4>( instanceData,3184470244u, Vector4.Zero, int.MaxValue );
				m_COLORPipeline.ObjectToWorld             = position.Matrix;
				m_COLORPipeline.WorldToClip               = GetInstanceValue<Matrix>( instanceData,2620251871u, Matrix.Identity, int.MaxValue );
				m_COLORPipeline.AmbientLightColor         = GetInstanceValue<Vector3>( instanceData,2420393779u, Vector3.Zero, int.MaxValue );
				m_COLORPipeline.DiffuseLightColor         = GetInstanceValue<Vector3>( instanceData,637233006u, Vector3.Zero, int.MaxValue );
				m_COLORPipeline.DiffuseLightDirection     = GetInstanceValue<Vector3>( instanceData,2309590114u, Vector3.Zero, int.MaxValue );
				m_COLORPipeline.CameraPosition            = GetInstanceValue<Vector3>( instanceData,3416548898u, Vector3.Zero, int.MaxValue );
				m_COLORPipeline.FogParameter              = GetInstanceValue<Vector2>( instanceData,452177557u, Vector2.Zero, int.MaxValue );
				m_COLORPipeline.FogColor                  = GetInstanceValue<Vector3>( instanceData,2204796701u, Vector3.Zero, int.MaxValue );
				m_COLORPipeline.FogMap                    = GetInstanceValue<ITexture>( instanceData,2180076221u, null, int.MaxValue );
				m_COLORPipeline.ShadowParameter           = GetInstanceValue<Vector4>( instanceData,2522133277u, Vector4.Zero, int.MaxValue );
				deviceContext.SetPipelineConfiguration( m_COLORPipeline );
				return true;
            }

		}
		return false;
	}

	public void SetDiffuseMap( ResourceManager resManager, string path )
	{
		if ( path == m_DiffuseMapPath )
		{
			return;
		}
		m_DiffuseMapPath = path;
		// The context 0 passed here is what TextureLoaded switches on to route the loaded texture
		// to the diffuse map.
		resManager.LoadTexture( path, TextureLoaded, 0,null, ResourceManager.ETextureFormat.Default );
	}


	public void SetLightMap( ResourceManager resManager, string path )
	{
		if ( path == m_LightMapPath )
		{
			return;
		}
		m_LightMapPath = path;
		// Context 1 routes the loaded texture to the light map instead.
		resManager.LoadTexture( path, TextureLoaded, 1,null, ResourceManager.ETextureFormat.Default );
	}




	public Vector3 LightScale
	{
		set
		{
			m_COLORPipeline.LightScale = value;
		}
	}

	public void SetTexture( int slot, ITexture texture )
	{
		switch ( slot )
		{

		case 0: //Texture_0
		{
			m_DiffuseMapPath = string.Empty;
			TextureLoaded( texture, 0 );
			break;
		}
		case 1: //Texture_1
		{
			m_LightMapPath = string.Empty;
			TextureLoaded( texture, 1 );
			break;
		}

		}
	}

    /// <summary>
    /// Tags without a case are ignored. The value is unboxed, so it must be a Vector3 for the light
    /// scale tag.
    /// </summary>
    public void SetByHashId( uint tag, object value )
	{
		switch ( tag )
		{

				case 2393743821u: //LightScale
				{
					this.LightScale = (Vector3)value;
                    break;
				}

									}
	}



	/// <summary>
	/// Maps a texture name tag to the slot index that SetTexture accepts, and returns -1 for any
	/// other tag.
	/// </summary>
	public int GetTextureSlotByHash( uint tag )
	{
		switch ( tag )
		{

case 3342671013u: //diffuseMap
{
return 0;
}
case 158400529u: //lightMap
{
return 1;
}
		}

		return -1;
	}

	public IMaterial Clone( ResourceManager manager )
	{
		BaseGround mtl = new BaseGround( manager.Device );
		// After CopyFrom copies from the source pipeline, textures are set slot by slot. A slot
		// reloads by path when a path is stored and otherwise takes the texture object. A slot
		// with neither is left as the new pipeline has it.
		mtl.m_COLORPipeline.CopyFrom( m_COLORPipeline );
		if ( !string.IsNullOrEmpty( m_DiffuseMapPath ) )
		{
			mtl.SetDiffuseMap( manager, m_DiffuseMapPath );
		}
		else if ( m_DiffuseMap != null)
		{
		    mtl.SetTexture( 0, m_DiffuseMap );
		}
		if ( !string.IsNullOrEmpty( m_LightMapPath ) )
		{
			mtl.SetLightMap( manager, m_LightMapPath );
		}
		else if ( m_LightMap != null)
		{
		    mtl.SetTexture( 1, m_LightMap );
		}


		return mtl;
	}

	public void TextureLoaded( ITexture texture, object context )
	{
		// The context is unboxed to int, so it must be the boxed 0 or 1 passed by the load calls
		// and SetTexture. Any other int changes nothing.
		switch ( ( int )context )
		{

		case 0: //DiffuseMap
		{
			m_DiffuseMap = texture;
			m_COLORPipeline.DiffuseMap = texture;
			break;
		}
		case 1: //LightMap
		{
			m_LightMap = texture;
			m_COLORPipeline.LightMap = texture;
			break;
		}
		}
	}

	private T GetInstanceValue<T>( IInstanceData[] instanceData, uint tag, T defaultValue, int maxScan = int.MaxValue )
	{
		int first = System.Math.Max( 0, instanceData.Length - maxScan );
		for ( int i = instanceData.Length - 1; i >= first; --i )
		{
			IInstanceData data = instanceData[i];
			if ( data == null )
			{
				continue;
			}
			int slot = data.GetSlotByTag( tag );
			if ( slot != -1 )
			{
				return ( T )data.GetValue( slot );
			}
		}
		return defaultValue;
	}
}
