using SyraLin.Math;

namespace SyraLin.Input
{
    /// <summary>
    /// UserAction is the final user input. UserCancel and RequestCancel both mean the dialog was
    /// closed.
    /// </summary>
    public enum InputUpdateReason
    {
        UserAction,
        UserCancel,
        RequestCancel
    }

    /// <summary>
    /// This interface is used in <see cref="ISystemDialog"/> to provide information about user input to the application.
    /// </summary>
    public interface IInputResult
    {
        /// <summary>
        /// Called upon user's input. If <paramref name="reason"/> is <see cref="InputUpdateReason.UserAction"/> then the user input is final. In all other cases input dialog has been closed.
        /// Watch when calling <see cref="IInputDialog.Cancel"/> in this function as this can cause a cyclic event call process.
        /// </summary>
        /// <param name="input">Current content from the dialog's input field</param>
        /// <param name="reason">Cause of the event</param>
        void OnInput(string input, InputUpdateReason reason);

        /// <summary>
        /// Reports the text in the field while it is being edited.
        /// </summary>
        void OnTextContent(string _sContent);
        
        /// <summary>
        /// Supports not covering edit boxes with virtual keyboard, see landscape mode in the anonymous message composer
        /// </summary>
        void OnVisibleAreaChanged(BoundingRect rect);
    }

}
