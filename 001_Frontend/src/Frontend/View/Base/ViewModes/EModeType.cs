
/*
 * Interaction modes of the base view. None is 0 and the default, and CreateBuilding is 7.
 */
namespace Frontend.View.Base.ViewModes
{
    public enum EModeType
    {
        None,
        CameraDrag,
        CameraScale,
        CameraResync,
        Select,
        SelectScoutBase,
        Move,
        CreateBuilding
    }
}
