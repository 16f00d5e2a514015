/*
 * Touch event kinds: raw touches, taps, pinch scaling, scroll and long press. Mouse event kinds:
 * clicks, buttons, moves and wheel.
 */
using SyraLin.Math;

namespace SyraLin.Input {
  public enum TouchEvent {
    Down,
    Up,
    Move,
    Cancel,
    PointerDown,
    PointerUp,

    SingleTap,
    DoubleTap,

    StartScale,
    Scale,
    EndScale,

    Scroll,
    LongPressed
  }
  public enum MouseEvent {
    Click,
    DoubleClick,
    Down,
    Up,
    Move,
    Wheel
  }
}
