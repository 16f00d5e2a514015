/*
 * Identifies the running platform, with Unknown as the zero default.
 */
namespace SyraLin.Config
{
    public enum Platform
    {
        Unknown,
        Windows,
        Android,
        iOS
    }
}
