/*
 * Loads data by path as bytes, a memory block or a memory view, reporting results through
 * callbacks. Views default to read-only.
 */
namespace SyraLin.Storage
{
	public delegate void DataLoaded(string _sourcePath, byte[] _data);

	public interface IDataProvider
	{
		bool LoadData(string path, DataLoaded loaded);

		bool Load(string path, MemoryBlockLoaded loaded);

		string GetUri(string path);

		bool OpenMemoryView(string path, MemoryViewOpened opened, bool readOnly = true);
	}
}
