/*
 * Pipeline configuration for region ground decals: decal and cloud textures, a world-to-clip
 * matrix, and cloud scale, offset and parameters. CopyFrom takes another instance of the same
 * interface as its source.
 */
using SyraLin.Math;
using SyraLin.Display;
using SyraLin.Display.Pipeline;

public interface IRegionGroundDecal : IPipelineConfiguration
{
	// Properties
	ITexture DecalMap { get; set; }
	ITexture CloudMap { get; set; }
	Matrix WorldToClip { get; set; }
	Vector4 CloudTextureScaleAndOffset { get; set; }
	Vector2 CloudParameter { get; set; }

	// Methods
	void CopyFrom(IRegionGroundDecal source);
}
