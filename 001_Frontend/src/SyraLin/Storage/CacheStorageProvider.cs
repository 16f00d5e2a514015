using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace SyraLin.Storage
{
	/// <summary>
	/// Serves files from a disk cache and falls back to the source provider. Requests for the same
	/// path made while one is pending share a single source fetch.
	/// </summary>
	public class CacheStorageProvider : IDataProvider
	{
		private int total;

		protected string m_CachePath;

		protected IDataProvider m_SourceProvider;

		protected Dictionary<string, List<DataLoaded>> m_OutstandingRequets = new Dictionary<string, List<DataLoaded>>();

		public CacheStorageProvider(string cachePath, IDataProvider sourceProvider)
		{
			this.m_CachePath = cachePath;
			this.m_SourceProvider = sourceProvider;
			char directorySeparatorChar = Path.DirectorySeparatorChar;
			bool flag = cachePath[cachePath.Length - 1] != directorySeparatorChar;
			if (flag)
			{
				cachePath += directorySeparatorChar;
			}
			// The cache folder is made before the separator is added. Later paths are built by
			// plain string joining, so the separator has to be there.
			bool flag2 = !Directory.Exists(this.m_CachePath);
			if (flag2)
			{
				Directory.CreateDirectory(this.m_CachePath);
			}
			bool flag3 = this.m_CachePath[this.m_CachePath.Length - 1] != directorySeparatorChar;
			if (flag3)
			{
				this.m_CachePath += directorySeparatorChar;
			}
		}

		public bool LoadData(string path, DataLoaded loaded)
		{
			bool flag = loaded == null;
			if (flag)
			{
				return false;
			}
			lock (this.m_OutstandingRequets)
			{
				List<DataLoaded> list;
				// A fetch is already running for this path. This callback joins it.
				bool flag3 = this.m_OutstandingRequets.TryGetValue(path, out list);
				if (flag3)
				{
					list.Add(loaded);
					return true;
				}
			}
			string fullPath = this.GetCacheFilePath(path);
			bool flag4 = fullPath == null;
			if (flag4)
			{
				return false;
			}
			bool flag5 = File.Exists(fullPath);
			if (flag5)
			{
				int startT = Environment.TickCount;
				Stream inputStream = new System.IO.FileStream(fullPath, FileMode.Open, FileAccess.Read);
				byte[] buffer = new byte[inputStream.Length];
				inputStream.BeginRead(buffer, 0, buffer.Length, delegate(IAsyncResult ar)
				{
					// A short read is reported as null data.
					bool flag6 = inputStream.EndRead(ar) == buffer.Length;
					if (flag6)
					{
						int endT = Environment.TickCount;
						Interlocked.Add(ref this.total, endT - startT);
						loaded(path, buffer);
					}
					else
					{
						loaded(path, null);
					}
					inputStream.Dispose();
				}, null);
				return true;
			}
			// The check is made again under the lock, since another caller may have started the
			// fetch after the first check.
			lock (this.m_OutstandingRequets)
			{
				List<DataLoaded> list2;
				bool flag7 = this.m_OutstandingRequets.TryGetValue(path, out list2);
				if (flag7)
				{
					list2.Add(loaded);
					return true;
				}
				list2 = new List<DataLoaded>();
				this.m_OutstandingRequets.Add(path, list2);
				list2.Add(loaded);
			}
			bool flag8 = this.m_SourceProvider.LoadData(path, delegate(string sourcePath, byte[] data)
			{
				bool flag10 = data != null;
				if (flag10)
				{
					try
					{
						string directory = Path.GetDirectoryName(fullPath);
						bool flag11 = !Directory.Exists(directory);
						if (flag11)
						{
							Directory.CreateDirectory(directory);
						}
						// CreateNew fails if the file already exists. Any write failure is
						// ignored, and the data is still handed to the callers.
						using (Stream s = new System.IO.FileStream(fullPath, FileMode.CreateNew, FileAccess.Write))
						{
							s.Write(data, 0, data.Length);
						}
					}
					catch (Exception)
					{
					}
				}
				List<DataLoaded> loadeds;
				lock (this.m_OutstandingRequets)
				{
					// The waiting list is taken out under the lock, but the callbacks run outside
					// it, so a callback may call LoadData again.
					bool flag13 = this.m_OutstandingRequets.TryGetValue(path, out loadeds);
					if (flag13)
					{
						this.m_OutstandingRequets.Remove(path);
					}
				}
				bool flag14 = loadeds != null;
				if (flag14)
				{
					foreach (DataLoaded current in loadeds)
					{
						current(sourcePath, data);
					}
				}
			});
			bool flag15 = flag8;
			if (flag15)
			{
				return flag8;
			}
			// If the source refused, every caller waiting on this path gets null.
			lock (this.m_OutstandingRequets)
			{
				List<DataLoaded> list3;
				bool flag17 = this.m_OutstandingRequets.TryGetValue(path, out list3);
				if (flag17)
				{
					foreach (DataLoaded current2 in list3)
					{
						current2(path, null);
					}
				}
				this.m_OutstandingRequets.Remove(path);
			}
			return false;
		}

		public string GetUri(string path)
		{
			return null;
		}

		private string GetCacheFilePath(string path)
		{
			try
			{
				string basePath = Path.GetFullPath(this.m_CachePath);
				string fullPath = Path.GetFullPath(this.m_CachePath + path);
				// A path that leaves the cache folder, for example through "..", gives null and
				// the load is refused.
				return fullPath.StartsWith(basePath, StringComparison.Ordinal) ? fullPath : null;
			}
			catch (Exception)
			{
				return null;
			}
		}

		public bool OpenMemoryView(string path, MemoryViewOpened opened, bool readOnly = true)
		{
			return this.LoadData(path, delegate(string p, byte[] d)
			{
				bool flag = d != null;
				if (flag)
				{
					MemoryBlockStorageMemoryView view = new MemoryBlockStorageMemoryView(d);
					opened(path, view);
				}
				else
				{
					opened(path, null);
				}
			});
		}

		public bool Load(string path, MemoryBlockLoaded loaded)
		{
			bool flag = loaded == null;
			bool result;
			if (flag)
			{
				result = false;
			}
			else
			{
				result = this.LoadData(path, delegate(string url, byte[] data)
				{
					bool flag2 = data == null;
					if (flag2)
					{
						loaded(url, null);
					}
					else
					{
						loaded(url, new MemoryBlock(data));
					}
				});
			}
			return result;
		}
	}
}
