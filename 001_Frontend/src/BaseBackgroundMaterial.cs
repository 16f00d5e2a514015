/*
 * Sets up a background material around one device pipeline configuration. Setters store state on
 * the pipeline, and that state stays between draws, while Apply reads only the fog map from
 * per-draw instance data. Textures come either by path through ResourceManager, which calls
 * TextureLoaded back, or directly through SetTexture. Both routes end in TextureLoaded. Clone uses
 * the stored path to choose between reloading the texture and reusing the texture object.
 */
using System;
using SyraLin.Draw;
using SyraLin.Math;
using SyraLin.Display;

public class BaseBackgroundMaterialFactory : IMaterialFactory
{
	public IMaterial Create( IDevice device )
	{
		return new BaseBackground( device );
	}

	public string Name
	{
		get
		{
			return "BaseBackground";
		}
	}
}

public class BaseBackground : IMaterial
{



	private  ITexture m_DiffuseMap;
	private  string m_DiffuseMapPath;
	private IBaseBackground m_COLORPipeline;
	
	public BaseBackground( IDevice device )
	{
		m_COLORPipeline = ( IBaseBackground )device.CreatePipelineConfiguration( "BaseBackground" );
	}

    public bool Apply( uint renderPass, IDeviceContext deviceContext, IInstanceData[] instanceData, CoordinateSystem position )
	{
		switch ( renderPass )
		{

		    // Only this pass is handled. Any other pass returns false without touching the device
		    // context.
		    case 2432862809u: //INFOCOLOR
            {
				m_COLORPipeline.FogMap    = GetInstanceValue<ITexture>( instanceData,2180076221u, null, int.MaxValue );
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
		resManager.LoadTexture( path, TextureLoaded, 0,null, ResourceManager.ETextureFormat.Default );
	}



	public Vector4 ScaleAndOffset
	{
		set
		{
			m_COLORPipeline.ScaleAndOffset = value;
		}
	}

	public void SetTexture( int slot, ITexture texture )
	{
		switch ( slot )
		{

		case 0: //Texture_0
		{
			// An empty path marks the texture as directly supplied, so Clone passes the texture
			// object on instead of loading a path.
			m_DiffuseMapPath = string.Empty;
			TextureLoaded( texture, 0 );
			break;
		}

		}
	}

    public void SetByHashId( uint tag, object value )
	{
		switch ( tag )
		{

				case 2064280003u: //ScaleAndOffset
				{
					this.ScaleAndOffset = (Vector4)value;
                    break;
				}

									}
	}



	public int GetTextureSlotByHash( uint tag )
	{
		switch ( tag )
		{

case 3342671013u: //diffuseMap
{
return 0;
}
		}

		return -1;
	}

	public IMaterial Clone( ResourceManager manager )
	{
		BaseBackground mtl = new BaseBackground( manager.Device );
		mtl.m_COLORPipeline.CopyFrom( m_COLORPipeline );
		if ( !string.IsNullOrEmpty( m_DiffuseMapPath ) )
		{
			mtl.SetDiffuseMap( manager, m_DiffuseMapPath );
		}
		else if ( m_DiffuseMap != null)
		{
		    mtl.SetTexture( 0, m_DiffuseMap );
		}



		return mtl;
	}

	public void TextureLoaded( ITexture texture, object context )
	{
		switch ( ( int )context )
		{

		case 0: //DiffuseMap
		{
			m_DiffuseMap = texture;
			m_COLORPipeline.DiffuseMap = texture;
			break;
		}
		}
	}

	private T GetInstanceValue<T>( IInstanceData[] instanceData, uint tag, T defaultValue, int maxScan = int.MaxValue )
	{
		// Searches only the last maxScan entries, newest first, so a later entry wins for the same
		// tag. With 5 entries and maxScan 2, first is 3 and indices 4 then 3 are tried. Null
		// entries are skipped, and if no entry has the tag, defaultValue is returned.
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
