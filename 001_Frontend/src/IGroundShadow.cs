/*
 * Pipeline configuration for ground shadows: a decal texture and a world-to-clip matrix, with
 * CopyFrom taking another instance as its source.
 */
using SyraLin.Math;
using SyraLin.Display;
using SyraLin.Display.Pipeline;

public interface IGroundShadow : IPipelineConfiguration
{
	// Properties
	ITexture DecalMap { get; set; }
	Matrix WorldToClip { get; set; }

	// Methods
	void CopyFrom(IGroundShadow source);
}
