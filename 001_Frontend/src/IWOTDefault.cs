/*
 * Default pipeline configuration holding diffuse, parameter, normal, ambient light grid, cloud,
 * fog and shadow textures. It also carries transforms, alpha, ambient factor, bones, lighting,
 * camera and fog values, per-channel color transfer, faction color, and cloud and shadow tuning
 * values, with switches for clouds and diffuse light. CopyFrom takes another instance of the same
 * interface as its source.
 */
using SyraLin.Math;
using SyraLin.Display;
using SyraLin.Display.Pipeline;

public interface IWOTDefault : IPipelineConfiguration
{
	// Properties
	ITexture DiffuseMap { get; set; }
	ITexture ParameterMap { get; set; }
	ITexture NormalMap { get; set; }
	ITexture AmbientLightGridMap { get; set; }
	ITexture CloudMap { get; set; }
	ITexture FogMap { get; set; }
	ITexture ShadowMap { get; set; }
	Matrix ObjectToWorld { get; set; }
	Matrix WorldToClip { get; set; }
	float Alpha { get; set; }
	float AmbientFactor { get; set; }
	/// <summary>
	/// Bone matrices are flattened into a float array, so the type does not fix their count.
	/// </summary>
	float[] BoneMatrices { get; set; }
	Vector3 AmbientLightColor { get; set; }
	Vector3 DiffuseLightColor { get; set; }
	Vector3 DiffuseLightDirection { get; set; }
	Vector3 CameraPosition { get; set; }
	Vector2 FogParameter { get; set; }
	Vector3 FogColor { get; set; }
	float FogFactor { get; set; }
	Vector4 LightGridScaleAndOffset { get; set; }
	/// <summary>
	/// Turns on the per-channel red, green and blue transfer vectors that follow.
	/// </summary>
	bool EnableColorTransfer { get; set; }
	Vector4 ColorTransferRed { get; set; }
	Vector4 ColorTransferGreen { get; set; }
	Vector4 ColorTransferBlue { get; set; }
	bool EnableFactionColor { get; set; }
	/// <summary>
	/// Faction color here is a Vector4, unlike the Vector3 in the UI mesh configuration.
	/// </summary>
	Vector4 ColorFaction { get; set; }
	Vector4 CloudTextureScaleAndOffset { get; set; }
	Vector2 CloudParameter { get; set; }
	bool DisableClouds { get; set; }
	Vector4 ShadowParameter { get; set; }
	Vector3 ShadowResponse { get; set; }
	bool DisableDiffuseLight { get; set; }

	// Methods
	void CopyFrom(IWOTDefault source);
}
