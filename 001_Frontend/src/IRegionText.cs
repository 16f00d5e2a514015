using SyraLin.Math;
using SyraLin.Display;
using SyraLin.Display.Pipeline;

/// <summary>
/// Glyph texture plus the object-to-world and world-to-clip transforms for region text.
/// </summary>
public interface IRegionText : IPipelineConfiguration
{
	// Properties
	ITexture GlyphTexture { get; set; }
	Matrix ObjectToWorld { get; set; }
	Matrix WorldToClip { get; set; }

	// Methods
	void CopyFrom(IRegionText source);
}
