/*
 * Groups camera tuning values as public float fields. None has an initializer or a default, so
 * each is 0 until a loader sets it. Nothing here checks that a Min stays at or below its Max, or
 * that the pitch and height limits agree, so any such rule must already hold in the data.
 */
namespace GameStaticData {
public class CameraSettings
{
    public float VisibleWidth;

    public float VisibleCameraHeight;
    
    public float CameraFOV;

    public float CameraMinPitch;

    public float CameraMaxPitch;

    public float CameraDefaultHeight;

    public float CameraMinHeight;

    public float CameraMaxHeight;

    public float TopBorderMaxPitch;

    public float TopBorderHeight;

    public float CameraZoomOverSize;

    public float MovementBorderExtensionTop;

    public float MovementBorderExtensionLeft;

    public float MovementBorderExtensionBottom;

    public float MovementBorderExtensionRight;

    public float MovementBorderOverSizeTop;

    public float MovementBorderOverSizeLeft;

    public float MovementBorderOverSizeBottom;

    public float MovementBorderOverSizeRight;
}
}//namespace GameStaticData
