
namespace Frontend.View.Base.ViewModes
{
    /// <summary>
    /// Input modes of the base view.
    /// </summary>
    public enum EModeType
    {
        CameraDrag,
        CameraScale,
        CameraResync,
        Select,
        SelectScoutBase,
        Move,
        CreateBuilding
    }
}
