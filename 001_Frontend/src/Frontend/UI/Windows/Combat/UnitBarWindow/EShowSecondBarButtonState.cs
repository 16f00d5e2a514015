/*
 * Three-state toggle for the second-bar button. None = 0 is the unset default.
 */
namespace Frontend.UI.Windows.Combat.UnitBarWindow

{
    public enum EShowSecondBarButtonState
    {
        None,
        Show,
        Hide
    }
}
