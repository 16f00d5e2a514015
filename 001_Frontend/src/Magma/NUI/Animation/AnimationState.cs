namespace Magma.NUI.Animation
{
    /// <summary>
    /// This enum defines what type of control is animated
    /// </summary>
    public enum AnimationState
    {
        /// <summary>
        /// Animation state used for track defining animation of node without control.
        /// </summary>
        None,

        /// <summary>
        /// Animation state on window closed.
        /// </summary>
        WindowClosed,
        
        /// <summary>
        /// Animation state on window opened.
        /// </summary>
        WindowOpened,

        /// <summary>
        /// Animation state on control without any special state.
        /// </summary>
        ControlNormal,

        /// <summary>
        /// Animation state on control under pointer,
        /// </summary>
        ControlHighlighted,

        /// <summary>
        /// Animation state on pressed control.
        /// </summary>
        ControlPressed,

        /// <summary>
        /// Animation state on disabled control.
        /// </summary>
        ControlDisabled,

        /// <summary>
        /// Members are numbered implicitly, so inserting anywhere shifts every later value. New
        /// states were appended at the end for this reason.
        /// </summary>
        Slider,
        SliderPreKnob,
        SliderKnob,
        SliderPostKnob,

        /// <summary>
        /// Custom states come in Begin/End pairs, numbered 0 to 3.
        /// </summary>
        CustomNone,
        Custom0Begin,
        Custom0End,
        Custom1Begin,
        Custom1End,
        Custom2Begin,
        Custom2End,
        Custom3Begin,
        Custom3End,
        
        /// <summary>
        /// Animation state on control under pointer but disabled.
        /// </summary>
        ControlDisabledHighlighted,

        /// <summary>
        /// Animation state on pressed control that is disabled.
        /// </summary>
        ControlDisabledPressed
    }
}
