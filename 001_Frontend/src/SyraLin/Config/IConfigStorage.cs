/*
 * Stores object values keyed by group and entry; reads and writes report success as bool, and
 * outside changes raise OnExternalChange.
 */
namespace SyraLin.Config
{
    public delegate void StorageValueChanged(string group, string name, object value);

    public interface IConfigStorage
    {
        bool TryGetValue(string group, string entry, out object value);

        bool SetValue(string group, string entry, object value);

        event StorageValueChanged OnExternalChange;
    }
}
