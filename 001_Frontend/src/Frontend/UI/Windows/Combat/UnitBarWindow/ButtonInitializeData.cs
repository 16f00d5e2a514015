/*
 * Value struct with a unit-bar button's static-data id, level, bar id, position and item type.
 */
namespace Frontend.UI.Windows.Combat.UnitBarWindow

{
    public struct ButtonInitializeData
    {
        public int iMDId;
        public int iLevel;
        public int iBarId;
        public int iButtonPosition;
        public EUnitBarButtonItemType eType;
    }
}
