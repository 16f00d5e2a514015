using SyraLin.Math;
using SyraLin.Display;

/// <summary>
/// Write-only parameters, so values can be pushed but never read back.
/// </summary>
public interface IBATCHUI : IPipelineConfiguration
{
	/// <summary>
	/// Glyph texture
	/// </summary>
	ITexture GlyphTexture {set;}

	/// <summary>
	/// Texture
	/// </summary>
	ITexture ColorTexture {set;}

	/// <summary>
	/// Alpha texture
	/// </summary>
	ITexture AlphaTexture {set;}

	/// <summary>
	/// Base Transformation
	/// </summary>
	Matrix WorldToClip{set;}
}
