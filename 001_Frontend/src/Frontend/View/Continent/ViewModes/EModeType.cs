
/*
 * Continent view modes. There is no None member, so the default value is CameraDrag.
 */
namespace Frontend.View.Continent.ViewModes
{
    public enum EModeType
    {
        CameraDrag,
        CameraScale,
        CameraResync,
        Select
    }
}
