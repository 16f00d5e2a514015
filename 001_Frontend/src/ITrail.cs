/*
 * Pipeline configuration for trails: color, normal and parameter textures, model and transform
 * matrices, texture mapping and splits, blend state, width, range and fade limits, depth and alpha
 * tests, and camera and lighting values. A Light toggle is included, and CopyFrom takes another
 * trail configuration as its source.
 */
using SyraLin.Math;
using SyraLin.Display;
using SyraLin.Display.Pipeline;

public interface ITrail : IPipelineConfiguration
{
	// Properties
	ITexture Texture { get; set; }
	ITexture NormalTexture { get; set; }
	ITexture ParamTexture { get; set; }
	Matrix Model { get; set; }
	Matrix ObjectToWorld { get; set; }
	Matrix WorldToClip { get; set; }
	/// <summary>
	/// Texture mapping, clip mode and position offset are plain ints, so the type does not bound
	/// them.
	/// </summary>
	int TextureMapping { get; set; }
	Vector4 Color { get; set; }
	Vector4 TextureSplits { get; set; }
	int TextureClipMode { get; set; }
	int PositionOffset { get; set; }
	/// <summary>
	/// Color and alpha each have their own source and destination blend factors, all under one
	/// blend function.
	/// </summary>
	BlendFunction BlendOperation { get; set; }
	BlendSource SourceBlend { get; set; }
	BlendSource DestinationBlend { get; set; }
	BlendSource DestinationBlendAlpha { get; set; }
	BlendSource SourceBlendAlpha { get; set; }
	float TrailWidth { get; set; }
	float TextureOffset { get; set; }
	float RangeStart { get; set; }
	float RangeEnd { get; set; }
	float FadeStart { get; set; }
	float FadeEnd { get; set; }
	bool DepthWrite { get; set; }
	bool DepthTestEnabled { get; set; }
	float AlphaTest { get; set; }
	Vector3 CameraPosition { get; set; }
	Vector3 AmbientLightColor { get; set; }
	Vector3 DiffuseLightColor { get; set; }
	Vector3 DiffuseLightDirection { get; set; }
	bool Light { get; set; }

	// Methods
	void CopyFrom(ITrail source);
}
