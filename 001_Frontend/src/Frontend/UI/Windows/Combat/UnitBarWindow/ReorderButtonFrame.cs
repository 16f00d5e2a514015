/*
 * Builds a reorder frame button that starts disabled and uses its bar position as its layout item
 * id.
 */
namespace Frontend.UI.Windows.Combat.UnitBarWindow
{
    public class ReorderButtonFrame : UnitBarButtonBaseClass
    {
        public ReorderButtonFrame(ButtonInitializeData _buttonData)
            : base(_buttonData)
        {
            // ButtonPosition is already set by the base constructor, so this copies the position
            // from the button data.
            LayoutItemId = ButtonPosition;

            Enabled = false;
        }
    }
}
