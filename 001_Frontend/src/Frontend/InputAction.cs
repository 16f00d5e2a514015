/*
 * Input actions. Each camera move direction has a Start and an End value, distance changes run
 * begin, change and end, and raw pointer events, taps and Cancel follow. None is zero.
 */
namespace Frontend
{
	public enum InputAction
	{
		None,
		CameraMoveForwardStart,
		CameraMoveBackwardStart,
		CameraMoveLeftStart,
		CameraMoveRightStart,
		CameraMoveUpStart,
		CameraMoveDownStart,
		CameraMoveForwardEnd,
		CameraMoveBackwardEnd,
		CameraMoveLeftEnd,
		CameraMoveRightEnd,
		CameraMoveUpEnd,
		CameraMoveDownEnd,
		CameraScaleDistance,
		CameraBeginChangeDistance,
		CameraChangeDistance,
		CameraEndChangeDistance,
		RawDown,
		RawMove,
		RawUp,
		RawClick,
		SingleTap,
		DoubleTap,
		Cancel
	}
}
