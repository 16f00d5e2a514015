namespace Magma.NUI
{
    /// <summary>
    /// Enumeration of possible UI elements alignment.
    /// </summary>
    public enum Orientation
    {
        /// <summary>
        /// Axis along which UI elements are aligned.
        /// </summary>
        Horizontal,
        Vertical
    }
}
