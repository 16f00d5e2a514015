namespace Magma.NUI.Events
{

    /// <summary>
    /// Groups start at fixed values spaced 16 apart, except control events at 256. Within a group
    /// members count up, so append only at the end of a group and keep each group under 16 entries.
    /// </summary>
    public enum EventType
    {
        #region Generic mouse/touch events

        MouseButtonDown,
        MouseButtonUp,
        MouseButtonClick,
        MouseButtonDoubleClick,
        MouseMove,
        MouseWheelUp,
        MouseWheelDown,
        /// <summary>
        /// Pinned to 16, leaving room for more mouse events before it.
        /// </summary>
        KeyDown = 16,
        KeyUp,
        KeyPress,
        
        /// <summary>
        /// Pinned to 32. Later values depend on the member count between here and PlayTrack at 48.
        /// </summary>
        TouchStart = 32,
        TouchEnd,
        TouchCancel,
        TouchLeave_Unused, // left in the enum not to shift the rest of the values
        TouchMove,
        TouchTap,
        TouchDoubleTap,
        PointerDown,
        PointerUp,
        StartScale,
        Scale,
        EndScale,
        Scroll,
        LongPressed,

        /// <summary>
        /// Pinned to 48, which LongPressed must not reach, so the touch group is full.
        /// </summary>
        PlayTrack = 48,
        SetAnimationPosition,

        BeginDrag = 64,
        Dragged,
        EndDrag,

        #endregion

        #region Control events

        /// <summary>
        /// Pinned to 256. Implicit members run through 267, below ButtonPressed at 272.
        /// </summary>
        ControlHighlighted = 256,
        ControlAttenuated,
        ControlFocus,
        ControlBlur,
        ControlActivated,
        ControlDeactivated,
        ControlEnabled,
        ControlDisabled,

        ControlDisabledActivated,
        ControlDisabledDeactivated,
        ControlDisabledFocus,
        ControlDisabledBlur,
        

        #endregion

        #region Button events

        /// <summary>
        /// Pinned to 272.
        /// </summary>
        ButtonPressed = 272,
        ButtonReleased,
        ControlClicked,
        ButtonDragged,
        ButtonDisabledPressed,
        ButtonDisabledReleased,
        ControlDisabledClicked,
        
        #endregion

        #region Slider events

        SliderValueChanged = 288,
        
        #endregion

        #region Choice events

        ChoiceChanged = 304,
        
        #endregion
        
        #region Text events

        TextChanged = 320,
        KeyboardSlideIn,
        TextEditInProgress,

        #endregion
        
        /// <summary>
        /// Pinned to 336. The window lifecycle events follow at 337 to 340.
        /// </summary>
        SizeChanged = 336,
        WindowOpening, // The window is opening, the animation of it related to it are still playing
        WindowOpened, // The window has finished opening and its event animation have stopped
        WindowClosing, // The window is closing, the animation of it related to it are still playing
        WindowClosed, // The window has finished closing and its event animation have stopped

        VisibleItemsChanged = 352, // Virtual list box, used in debug menus to keep resolution independent
      
        MeshEffectPhaseEnded = 368, // Deprecated. Please don't use
    }
}
