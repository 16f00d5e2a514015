/*
 * Pipeline configuration for region ground rendering. It groups textures for terrain, owner,
 * borders, border history, clouds, fog of war, water and roads together with object and clip
 * transforms, lighting, camera and fog values, and owner, border, water and cloud tuning values.
 * Every property can be read and written, and CopyFrom takes another region ground configuration
 * as its source.
 */
using SyraLin.Math;
using SyraLin.Display;
using SyraLin.Display.Pipeline;

public interface IRegionNewGround : IPipelineConfiguration
{
	// Properties
	ITexture DiffuseMap { get; set; }
	ITexture OwnerMap { get; set; }
	ITexture BorderMap { get; set; }
	ITexture BorderHistoryMap { get; set; }
	ITexture CloudMap { get; set; }
	ITexture FOWMaskMap { get; set; }
	ITexture WaterMap { get; set; }
	ITexture WaterColorMap { get; set; }
	ITexture RoadsMap { get; set; }
	Matrix ObjectToWorld { get; set; }
	Matrix WorldToClip { get; set; }
	Vector3 AmbientLightColor { get; set; }
	Vector3 DiffuseLightColor { get; set; }
	Vector3 DiffuseLightDirection { get; set; }
	Vector3 CameraPosition { get; set; }
	Vector2 FogParameter { get; set; }
	Vector3 FogColor { get; set; }
	Vector4 OwnerSamplePositions { get; set; }
	float OwnerSampleOffset { get; set; }
	float BorderBlendFactor { get; set; }
	float StepHeight { get; set; }
	bool ShowBorders { get; set; }
	float MinOwnerTint { get; set; }
	Vector4 GroundTextureScaleAndOffset { get; set; }
	Vector4 CloudTextureScaleAndOffset { get; set; }
	Vector4 WaterTextureScaleAndOffset1 { get; set; }
	Vector4 WaterTextureScaleAndOffset2 { get; set; }
	Vector4 WaterParameter1 { get; set; }
	Vector4 WaterParameter2 { get; set; }
	Vector2 FOWParameter { get; set; }
	/// <summary>
	/// A float array rather than a vector type, so the type does not fix how many elements it
	/// holds.
	/// </summary>
	float[] BorderType { get; set; }
	bool DisableRoads { get; set; }

	// Methods
	void CopyFrom(IRegionNewGround source);
}
