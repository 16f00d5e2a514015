/*
 * Combat view modes: camera drag or scale, or playing out a unit, tactical weapon or consumable
 * item.
 */
namespace Frontend.View.Combat.ViewModes
{
    public enum EModeType
    {
        None,
        CameraDrag,
        CameraScale,
        PlayOutUnit,
        PlayOutTacticalWeapon,
        PlayOutConsumableItem
    }
}
