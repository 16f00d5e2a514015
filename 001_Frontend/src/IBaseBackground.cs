using SyraLin.Display;
using SyraLin.Math;

/// <summary>
/// Unlike IBase, the properties are readable, which CopyFrom relies on.
/// </summary>
public interface IBaseBackground : IPipelineConfiguration
{
	//
	// Methods
	//
	void CopyFrom( IBaseBackground source );

	//
	// Properties
	//

	/// <summary>
	/// Texture and TextureSampler
	/// </summary>
	ITexture DiffuseMap {get;set;}

	/// <summary>
	/// Texture and TextureSampler
	/// </summary>
	ITexture FogMap {get;set;}
	
	/// <summary>
	/// Packs scale and offset into one Vector4.
	/// </summary>
	Vector4 ScaleAndOffset {get;set;}
}
