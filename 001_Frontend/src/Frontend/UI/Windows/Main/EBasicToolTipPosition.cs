/*
 * Byte-backed tooltip anchor: eight directions clockwise from Top (0), then Center (8).
 */
namespace Frontend.UI.Windows.Main
{
    public enum EBasicToolTipPosition : byte
    {
        Top,
        TopRight,
        Right,
        BottomRight,
        Bottom,
        BottomLeft,
        Left,
        TopLeft,
        Center
    }
}
