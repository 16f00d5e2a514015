
/*
 * Sorts event types into overlapping groups (mouse, touch, focus, active state, input) for code
 * that must treat each kind differently.
 */
namespace Magma.NUI.Events
{
     internal class EventTypeHelper
    {
        #region Public methods
        internal static bool IsMouseEvent(EventType type)
        {
            return type == EventType.MouseMove || type == EventType.MouseWheelUp || type == EventType.MouseWheelDown || type == EventType.MouseButtonDown || type == EventType.MouseButtonUp || type == EventType.MouseButtonClick || type == EventType.MouseButtonDoubleClick;
        }

        internal static bool IsTouchEvent(EventType type)
        {
            // Besides raw touches, this group also counts pointer down/up, the three scale events,
            // scroll and long press.
            return type == EventType.TouchStart || type == EventType.TouchEnd || type == EventType.TouchCancel || type == EventType.TouchMove || type == EventType.TouchTap || type == EventType.TouchDoubleTap ||
                   type == EventType.PointerDown || type == EventType.PointerUp || type == EventType.StartScale || type == EventType.Scale || type == EventType.EndScale ||
                   type == EventType.Scroll || type == EventType.LongPressed;

        }

        internal static bool IsFocusStateEvent(EventType type)
        {
            // Only the two press-start events, mouse button down and touch start, count here.
            return type == EventType.MouseButtonDown || type == EventType.TouchStart;
        }

        internal static bool IsActiveStateEvent(EventType type)
        {
            // Matches exactly the same set as IsMouseEvent.
            return IsMouseEvent(type);
        }

        internal static bool IsInputEvent(EventType type)
        {
            // Unlike the mouse group this leaves out MouseMove, and it adds key and drag events.
            // Touch events count, but pointer, scale, scroll and long-press events do not.
            return type == EventType.MouseWheelUp || type == EventType.MouseWheelDown || type == EventType.MouseButtonDown ||
                type == EventType.MouseButtonUp || type == EventType.MouseButtonClick || type == EventType.MouseButtonDoubleClick ||
                type == EventType.KeyDown || type == EventType.KeyUp || type == EventType.BeginDrag || type == EventType.Dragged || type == EventType.EndDrag ||
                type == EventType.TouchStart || type == EventType.TouchEnd || type == EventType.TouchCancel || type == EventType.TouchMove || type == EventType.TouchTap || type == EventType.TouchDoubleTap;
        }
        #endregion
    }
}
