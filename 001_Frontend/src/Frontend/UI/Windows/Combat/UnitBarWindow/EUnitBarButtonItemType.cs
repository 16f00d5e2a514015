/*
 * Byte-backed type of a unit-bar button item. None is 0 and the default.
 */
namespace Frontend.UI.Windows.Combat.UnitBarWindow
{
    public enum EUnitBarButtonItemType : byte
    {
        None,
        Unit,
        TacticalWeapon,
        ReorderButtonFrame,
        ConsumableItem,
    }
}
