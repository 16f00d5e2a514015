/*
 * Declares the settings a billboard render pass accepts. These cover textures, transforms, scale,
 * colour and orientation axes, soft and distortion parameters, the pivot and camera-offset values,
 * and the orientation, camera-offset and blend modes. It also covers alpha masking and testing,
 * highlight and depth write, and CopyFrom takes another configuration as its source.
 */
using SyraLin.Math;
using SyraLin.Display;

public interface IBillboard : IPipelineConfiguration
{
	ITexture Texture {get;set;}
	ITexture MaskTexture {get;set;}


	Matrix ObjectToWorld {get;set;}
	Matrix WorldToClip {get;set;}

	Vector4 Scale {get;set;}
	Vector4 Color {get;set;}
	float LodBias {get;set;}

	Vector3 BillboardObjectXAxis {get;set;}
	Vector3 BillboardObjectYAxis {get;set;}
	Vector4 SoftBillboardParams {get;set;}
	Vector4 DistortionBillboardParams {get;set;}
	Matrix AdditionalTransform {get;set;}

	//====== NEUE ATTRIBUTE, DER ALTE CLIENT ARBEITET NICHT DAMIT ===========
	
	Vector4 Pivot {get;set;}
	Vector4 ObjectToCamera {get;set;}
	float OffsetToCamera {get;set;}
	Vector4 TextureOffsetZoom {get;set;}
	bool AlphaMask {get;set;}
	int OrientationMode {get;set;}
	int CameraOffsetMode {get;set;}
	float AlphaTestRef {get;set;}
	int BlendMode {get;set;}
	float HighlightFactor {get;set;}
	bool DepthWrite {get;set;}
	void CopyFrom(IBillboard source);
}
