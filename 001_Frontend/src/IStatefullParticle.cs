/*
 * Pipeline configuration for particles that keep their own state: color and mask textures, clip
 * and view-depth transforms, billboard axes, soft and distortion parameters, pivot, camera offset,
 * texture offset and tiling, alpha and depth settings. CopyFrom takes another instance as its
 * source.
 */
using SyraLin.Math;
using SyraLin.Display;
using SyraLin.Display.Pipeline;

public interface IStatefullParticle : IPipelineConfiguration
{
	// Properties
	ITexture Texture { get; set; }
	ITexture MaskTexture { get; set; }
	Vector4 WorldToViewZ { get; set; }
	Matrix WorldToClip { get; set; }
	Vector4 Scale { get; set; }
	Vector4 Color { get; set; }
	float LodBias { get; set; }
	Vector3 BillboardObjectXAxis { get; set; }
	Vector3 BillboardObjectYAxis { get; set; }
	Vector4 SoftBillboardParams { get; set; }
	Vector4 DistortionBillboardParams { get; set; }
	Matrix AdditionalTransform { get; set; }
	Vector4 Pivot { get; set; }
	Vector4 ObjectToCamera { get; set; }
	float OffsetToCamera { get; set; }
	Vector4 TextureOffsetZoom { get; set; }
	Vector4 TextureScaleTiling { get; set; }
	bool AlphaMask { get; set; }
	/// <summary>
	/// These modes are plain ints, so the type does not limit them to a set of valid values.
	/// </summary>
	int OrientationMode { get; set; }
	int CameraOffsetMode { get; set; }
	float AlphaTestRef { get; set; }
	/// <summary>
	/// Blend mode is an int here, while the trail and stateless particle configurations use the
	/// BlendSource type.
	/// </summary>
	int BlendMode { get; set; }
	float HighlightFactor { get; set; }
	bool DepthWrite { get; set; }

	// Methods
	void CopyFrom(IStatefullParticle source);
}
