/*
 * Pipeline configuration for UI meshes: diffuse, parameter and normal textures, transforms, bone
 * data, lighting and camera values, and faction, tint and additive colors. CopyFrom takes another
 * instance as its source.
 */
using SyraLin.Math;
using SyraLin.Display;
using SyraLin.Display.Pipeline;

public interface IUIMesh : IPipelineConfiguration
{
	// Properties
	ITexture DiffuseMap { get; set; }
	ITexture ParameterMap { get; set; }
	ITexture NormalMap { get; set; }
	Matrix ObjectToWorld { get; set; }
	Matrix WorldToClip { get; set; }
	/// <summary>
	/// Bone matrices are passed flattened into a float array, so the type does not fix their count.
	/// </summary>
	float[] BoneMatrices { get; set; }
	Vector3 AmbientLightColor { get; set; }
	Vector3 DiffuseLightColor { get; set; }
	Vector3 DiffuseLightDirection { get; set; }
	Vector3 CameraPosition { get; set; }
	bool EnableFactionColor { get; set; }
	/// <summary>
	/// Faction color is a Vector3 here but a Vector4 in the default configuration.
	/// </summary>
	Vector3 ColorFaction { get; set; }
	Vector4 Color { get; set; }
	Vector4 ColorAdditive { get; set; }

	// Methods
	void CopyFrom(IUIMesh source);
}
