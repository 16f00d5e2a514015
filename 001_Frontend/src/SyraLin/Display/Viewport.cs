namespace SyraLin.Display
{
    /// <summary>
    /// Viewport (screen) region defining boundaries for rastering
    /// </summary>
    public struct Viewport
    {
        /// <summary>
        /// Left coordinate.
        /// </summary>
        public float TopLeftX;
        /// <summary>
        /// Top coordinate.
        /// </summary>
        public float TopLeftY;
        /// <summary>
        /// Width value.
        /// </summary>
        public float Width;
        /// <summary>
        /// Height value.
        /// </summary>
        public float Height;
        /// <summary>
        /// Rasterizer depth near distance.
        /// </summary>
        public float MinDepth;
        /// <summary>
        /// Rasterizer depth far distance.
        /// </summary>
        public float MaxDepth;
    }
}
