/*
 * Region view modes. CameraAutoFocus is declared first, so it is the default value 0.
 */
namespace Frontend.View.Region.ViewModes
{
    public enum EModeType
    {
        CameraAutoFocus,
        CameraDrag,
        CameraScale,
        CameraResync,
        Select,
        MoveBase,
        PlayOutSuperWeapon,
    }
}
