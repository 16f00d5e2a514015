namespace Magma.NUI
{
    /// <summary>
    /// Stored as a byte, so at most 256 members.
    /// </summary>
    public enum Unit : byte
    {
        Point,
        Pixel,
        ScaledPoint, // Point value will always be scaled based on user screen size recomendation. Unit size is still in point. Use this for items with size independent on the number of pixels on the screen
        /// <summary>
        /// Example: 0.5f on a 1000-pixel-wide screen is 500 pixels, whatever the parent's size.
        /// </summary>
        Screen // Unit will be in percentage of the screen size 0%=0.0f 100%=1.0f (1.2f is on the edge). Parent size is ignored
    }

    /// <summary>
    /// Byte-backed. The first three values are pinned and the rest follow by position, so insert
    /// only at the end.
    /// </summary>
    public enum NodeType
        : byte
    {
        Node = 0,
        Bevel = 1,
        Bitmap = 2,
        Button,
        ScrollGroup,
        Control,
        Group,
        Label,
        ListBox,
        Reference,
        Visual,
        Window,
        Slider,
        Switch,
        Choice,
        Pie,
        TextBox,
        Mesh,
        ContentContainer,
        ControlGroup,
        AnimationNode,
        VirtualListBox
    }
}
