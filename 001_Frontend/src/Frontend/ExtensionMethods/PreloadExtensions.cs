namespace Frontend.ExtensionMethods
{
    /// <summary>
    /// Holder of the preload helpers' static state for VersionManager; it keeps none, so a version
    /// change has nothing to reset.
    /// </summary>
    public static class PreloadExtensions
    {
        internal static void VersionChangeReset()
        {
        }
    }
}
