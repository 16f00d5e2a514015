namespace Frontend
{
    /// <summary>
    /// Holders of the module-wide cached delegates VersionManager clears; nothing is kept in
    /// source form, so a version change has nothing to reset.
    /// </summary>
    internal static class GlobalStaticStateA
    {
        internal static void VersionChangeReset()
        {
        }
    }

    internal static class GlobalStaticStateB
    {
        internal static void VersionChangeReset()
        {
        }
    }
}
