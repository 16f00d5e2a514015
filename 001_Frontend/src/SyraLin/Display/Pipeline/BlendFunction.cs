namespace SyraLin.Display.Pipeline
{
    /// <summary>
    /// Function to be performed with the blend factors
    /// </summary>
    public enum BlendFunction
    {
        /// <summary>
        /// Operation that combines the weighted source and destination.
        /// </summary>
        Add,
        Subtract,
        ReverseSubtract,
    }
}
