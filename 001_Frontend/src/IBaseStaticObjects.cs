using SyraLin.Math;
using SyraLin.Display;

/// <summary>
/// Same parameter set as IBaseGround without the owner sampling members, plus ShadowResponse and
/// switches for clouds and fog.
/// </summary>
public interface IBaseStaticObjects : IPipelineConfiguration
{
	/// <summary>
	/// Base texture and TextureSampler
	/// </summary>
	ITexture DiffuseMap {get;set;}
	/// <summary>
	/// Light map and TextureSampler
	/// </summary>
	ITexture LightMap {get;set;}
	/// <summary>
	/// Cloud texture and TextureSampler
	/// </summary>
	ITexture CloudMap {get;set;}
	/// <summary>
	/// Fog texture and TextureSampler
	/// </summary>
	ITexture FogMap {get;set;}
	/// <summary>
	/// Texture and TextureSampler
	/// </summary>
	ITexture ShadowMap {get;set;}
	
	/// <summary>
	/// Base Transformation
	/// </summary>
	Matrix ObjectToWorld{get;set;}
	/// <summary>
	/// Together with ObjectToWorld this forms the base transformation.
	/// </summary>
	Matrix WorldToClip{get;set;}

	Vector3 AmbientLightColor{get;set;}
	Vector3 DiffuseLightColor{get;set;}
	Vector3 DiffuseLightDirection{get;set;}
	Vector3 CameraPosition{get;set;}
	Vector2 FogParameter{get;set;}
	Vector3 FogColor{get;set;}
	/// <summary>
	/// Texture scale and offset component
	/// </summary>
	Vector4 CloudTextureScaleAndOffset{get;set;}
	/// <summary>
	/// Light scale component
	/// </summary>
	Vector3 LightScale{get;set;}
	Vector2 CloudParameter{get;set;}
	/// <summary>
	/// CloudSoftDistance and CloudDensityScaleOffset component, dynamic
	/// </summary>
	Vector4 ShadowParameter{get;set;}
	/// <summary>
	/// ShadowSoftness and ShadowShiftScale component, dynamic
	/// </summary>
	Vector3 ShadowResponse{get;set;}

	/// <summary>
	/// These flags sit beside CloudMap and FogMap, which stay assigned even when disabled.
	/// </summary>
	bool DisableClouds {get;set;}
	bool DisableFog {get;set;}

	/// <summary>
	/// Every member here is readable and writable, so the full state is reachable for copying.
	/// </summary>
	void CopyFrom(IBaseStaticObjects source);
}
