/*
 * Callback for a config change, given group, entry and new value.
 */
namespace SyraLin.Config
{
    public delegate void ConfigChanged(string group, string entry, object value);
}
