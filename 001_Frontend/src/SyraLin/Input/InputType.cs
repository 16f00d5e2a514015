using System;

namespace SyraLin.Input
{
    /// <summary>
    /// Type of possible input interfaces. This is also used to detect used input method on PC (Windows).
    /// </summary>
    public enum InputType
    {
        /// <summary>
        /// Identifies the input method.
        /// </summary>
        Keyboard,
        Mouse,
        Touch,
        GamePad,
    }
}
