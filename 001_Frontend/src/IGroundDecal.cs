/*
 * Pipeline configuration for ground decals: decal, fog, cloud and shadow textures plus a
 * world-to-clip matrix and fog, cloud and shadow tuning values. A shadows toggle is included, and
 * CopyFrom takes another ground decal configuration as its source.
 */
using SyraLin.Math;
using SyraLin.Display;
using SyraLin.Display.Pipeline;

public interface IGroundDecal : IPipelineConfiguration
{
	// Properties
	ITexture DecalMap { get; set; }
	ITexture FogMap { get; set; }
	ITexture CloudMap { get; set; }
	ITexture ShadowMap { get; set; }
	Matrix WorldToClip { get; set; }
	Vector2 FogParameter { get; set; }
	Vector3 FogColor { get; set; }
	bool Shadows { get; set; }
	Vector4 CloudTextureScaleAndOffset { get; set; }
	Vector4 ShadowParameter { get; set; }
	Vector2 CloudParameter { get; set; }

	// Methods
	void CopyFrom(IGroundDecal source);
}
