using SyraLin.Math;

namespace Magma.NUI
{
    /// <summary>
    /// Values are explicit and not in declaration order, so keep the numbers when reordering or
    /// adding members.
    /// </summary>
    public enum KeyboardType
    {
        Default=0,
        TextNoSugestion=3,
        Number=2,
        Email=1
    }
	/// <summary>
	/// Types of action buttons to be used in keyboard input
	/// </summary>
	public enum KeyboardActionButtonType
	{
		/// <summary>
		/// Default one - just text as given or return key symbol.
		/// </summary>
		Default=0,	
		/// <summary>
		/// Go button
		/// </summary>
		Go,
		/// <summary>
		/// Google
		/// </summary>
		Google,
		/// <summary>
		/// Join
		/// </summary>
		Join,
		/// <summary>
		/// Next
		/// </summary>
		Next,
		/// <summary>
		/// Route
		/// </summary>
		Route,
		/// <summary>
		/// Search
		/// </summary>
		Search,
		/// <summary>
		/// Send
		/// </summary>
		Send,
		/// <summary>
		/// Yahoo
		/// </summary>
		Yahoo,
		/// <summary>
		/// Done
		/// </summary>
		Done,
		/// <summary>
		/// For searching emergency place
		/// </summary>
		Emergency,
	};

    /// <summary>
    /// The bool tells whether editing ended through the keyboard action button.
    /// </summary>
    public delegate void OnEditCompleteDelegate(string _sEditedText, bool _bActionButtonPressed);
    public delegate void OnEditContentChangedDelegate(string _sNewContent);
    /// <summary>
    /// Receives the rectangle still visible above the on-screen keyboard, so content can be moved
    /// out from under it.
    /// </summary>
    public delegate void OnKeyboardSlideInDelegate(BoundingRect _VisibleRectAbove);

    /// <summary>
    /// Only one query is driven at a time. FinishInputQuery ends it, and InputMove repositions it
    /// without restarting.
    /// </summary>
    public interface ITextInput
    {
        void FinishInputQuery();
        /// <summary>
        /// maxTextLength limits the edit length. buttonText is the label for the Default action
        /// button.
        /// </summary>
        void InputQuery(string actualValue, bool multiline,int maxTextLength, KeyboardType keyboardType, KeyboardActionButtonType buttonType, string buttonText, UiLocationHint uiLocationHint, OnEditCompleteDelegate onEditCompleteDelegate, OnEditContentChangedDelegate onEditContentChangedDelegate, OnKeyboardSlideInDelegate onKeyboardSlideInDelegate);
        void InputMove(UiLocationHint uiLocationHint);
    }
}
