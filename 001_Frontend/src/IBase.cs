using SyraLin.Math;
using SyraLin.Display;

// In a namespace of its own (not global) so that IBase in game code still means GameState.IBase.
namespace SyraLin.Display.OpenGLES2.PipelineConfig;

/// <summary>
/// Write-only parameters, so this configuration cannot be copied through the interface.
/// </summary>
public interface IBase : IPipelineConfiguration
{
	/// <summary>
	/// Texture and TextureSampler
	/// </summary>
	ITexture DiffuseMap {set;}
	/// <summary>
	/// Ramp texture and TextureSampler
	/// </summary>
	ITexture DiffuseRampMap {set;}
	/// <summary>
	/// Parameter maps and TextureSamplers for reflection and transparency effect
	/// </summary>
	ITexture ParameterMap {set;}
	/// <summary>
	/// AmbientLightGrid
	/// </summary>
	ITexture  AmbientLightGridMap {set;}
	/// <summary>
	/// Base Transformation
	/// </summary>
	Matrix ObjectToWorld{set;}
	/// <summary>
	/// Together with ObjectToWorld this forms the base transformation.
	/// </summary>
	Matrix WorldToClip{set;}
	/// <summary>
	/// Alpha map and DynamicAlpha
	/// </summary>
	float Alpha{set;}
	/// <summary>
	/// Bone matrices are passed flattened into one float array.
	/// </summary>
	float[] BoneMatrices {set;}
	/// <summary>
	/// AmbientLight component
	/// </summary>
	Vector3 AmbientLightColor {set;}
	/// <summary>
	/// DiffuseLight component
	/// </summary>
	Vector3 DiffuseLightColor {set;}
	/// <summary>
	/// Pairs with DiffuseLightColor.
	/// </summary>
	Vector3 DiffuseLightDirection {set;}
	/// <summary>
	/// Global EyePosition component
	/// </summary>
	Vector3 CameraPosition {set;}
	/// <summary>
	/// Fog parameter component
	/// </summary>
	Vector2 FogParameter{set;}
	/// <summary>
	/// Pairs with FogParameter.
	/// </summary>
	Vector3 FogColor{set;}

	/// <summary>
	/// LightGridScaleAndOffset component
	/// </summary>
	Vector4 LightGridScaleAndOffset {set;}
}
