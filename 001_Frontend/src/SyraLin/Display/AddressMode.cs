namespace SyraLin.Display
{
    /// <summary>
    /// Arguments determine behaviour of repeated textures in each axis.
    /// </summary>
    public enum AddressMode
    {
        /// <summary>
        /// UV are repeatedly reset to 0...1 regardless of texture coordinates crossing the boundaries.
        /// </summary>
        Wrap = 1,
        /// <summary>
        /// UV are repeatedly mirrored when crossing appropriate texture coordinate boundaries
        /// </summary>
        Mirror = 2,
        /// <summary>
        /// UV are clamped to 0...1 non-repeatable interval
        /// </summary>
        Clamp = 3,
        /// <summary>
        /// UV use outside of 0...1 interval are replaced by custom color
        /// </summary>
        Border = 4,
        /// <summary>
        /// UV are mirrored once when crossing appropriate texture coordinate boundaries, clamp the rest
        /// </summary>
        MirrotOnce = 5,
    }
}
