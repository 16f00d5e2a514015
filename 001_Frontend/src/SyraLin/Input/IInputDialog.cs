using Magma.NUI;
using SyraLin.Math;

namespace SyraLin.Input
{
    /// <summary>
    /// Wrapper interface for input text dialogs such as on notification with an edit box.
    /// </summary>
    public interface IInputDialog
    {
        /// <summary>
        /// Shows the dialog. The outcome reaches result through IInputResult.OnInput.
        /// </summary>
        void Show(
            // Title and text
            string title,
            string message,
            string currentValue, 

            // Edit properties
            bool singleLine,
            int maxTextLength,
            KeyboardType keyboardType,

            // Button properties
            KeyboardActionButtonType buttonType,
            string buttonText,

            // position
            UiLocationHint uiLocationHint,
            
            IInputResult result);
        /// <summary>
        /// Moves a dialog that is already open.
        /// </summary>
        void MoveInputDialog(UiLocationHint uiLocationHint);
        void Cancel();

        /// <summary>
        /// Tells whether a dialog is open.
        /// </summary>
        bool IsOpen { get; }
    }
}
