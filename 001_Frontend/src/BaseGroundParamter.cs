/// <summary>
/// Parameter slots of the BaseGround pipeline (BaseGroundFactory.GetParameterSlot,
/// BaseGroundInstance.SetParameter).
/// </summary>
public enum BaseGroundParamter
{
	ObjectToWorld,
	WorldToClip,
	AmbientLightColor,
	DiffuseLightColor,
	DiffuseLightDirection,
	CameraPosition,
	FogParameter,
	FogColor,
	LightScale,
	OwnerSamplePositions,
	OwnerSampleOffset,
	StepHeight,
	ShowBorders,
	GroundTextureScaleAndOffset,
	CloudTextureScaleAndOffset,
	ShadowParameter,
	CloudParameter,
}
