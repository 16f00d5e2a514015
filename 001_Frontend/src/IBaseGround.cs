using SyraLin.Display;
using SyraLin.Math;

/// <summary>
/// OwnerSamplePositions, OwnerSampleOffset, StepHeight, ShowBorders and GroundTextureScaleAndOffset
/// have only getters, so they cannot be assigned through this interface.
/// </summary>
public interface IBaseGround : IPipelineConfiguration
{
	/// <summary>
	/// Base texture and TextureSampler
	/// </summary>
	ITexture DiffuseMap{get;set;}
	/// <summary>
	/// Light map and TextureSampler
	/// </summary>
	ITexture LightMap {get;set;}
	/// <summary>
	/// Cloud texture and TextureSampler
	/// </summary>
	ITexture CloudMap {get;set;}
	/// <summary>
	/// Texture and TextureSample
	/// </summary>
	ITexture ShadowMap {get;set;}
	/// <summary>
	/// Fog texture and TextureSample
	/// </summary>
	ITexture FogMap {get;set;}
		
	/// <summary>
	/// Base Transformation
	/// </summary>
	Matrix ObjectToWorld{get;set;}
	/// <summary>
	/// Together with ObjectToWorld this forms the base transformation.
	/// </summary>
	Matrix WorldToClip{get;set;}

	/// <summary>
	/// AmbientLight color
	/// </summary>
	Vector3 AmbientLightColor {get;set;}
	/// <summary>
	/// DiffuseLight color
	/// </summary>
	Vector3 DiffuseLightColor {get;set;}
	/// <summary>
	/// Pairs with DiffuseLightColor.
	/// </summary>
	Vector3 DiffuseLightDirection {get;set;}
	/// <summary>
	/// Devices EyePosition
	/// </summary>
	Vector3 CameraPosition {get;set;}
	/// <summary>
	/// Parameters for linear fog
	/// </summary>
	Vector2 FogParameter {get;set;}
	/// <summary>
	/// The fog color
	/// </summary>
	Vector3 FogColor {get;set;}
	/// <summary>
	/// The light scale
	/// </summary>
	Vector3 LightScale {get;set;}
	/// <summary>
	/// Positions of the ground faces samples texels from the owner
	/// </summary>
	Vector4 OwnerSamplePositions {get;}

	/// <summary>
	/// The half texel size
	/// </summary>
	float OwnerSampleOffset {get;}
	/// <summary>
	/// The height between ground layers
	/// </summary>
	float StepHeight {get;}
	/// <summary>
	/// Show borders
	/// </summary>
	bool ShowBorders {get;}

	/// <summary>
	/// Texture scale and offset component
	/// </summary>
	Vector4 GroundTextureScaleAndOffset {get;}

	/// <summary>
	/// Texture scale and offset component
	/// </summary>
	Vector4 CloudTextureScaleAndOffset {get;set;}
	/// <summary>
	/// CloudSoftDistance and CloudDensityScaleOffset component, dynamic
	/// </summary>
	Vector4 ShadowParameter {get;set;}
	/// <summary>
	/// ShadowSoftness and ShadowShiftScale component, dynamic
	/// </summary>
	Vector2 CloudParameter {get;set;}
	/// <summary>
	/// The getter-only members cannot be set through this interface, so how they carry over is up
	/// to the implementation.
	/// </summary>
	void CopyFrom(IBaseGround source);
}
