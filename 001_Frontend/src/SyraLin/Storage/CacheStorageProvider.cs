/*
 * A disk cache in front of another IDataProvider. LoadData joins a pending source request for the
 * same path if there is one. Otherwise it reads the cached file asynchronously if it exists, or
 * registers the path and asks the source. When the source answers, the data is written into the
 * cache and handed to every queued callback. OpenMemoryView and Load wrap LoadData and turn the
 * bytes into a view or a MemoryBlock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace SyraLin.Storage
{
	public class CacheStorageProvider : IDataProvider
	{
		/// <summary>
		/// Milliseconds spent on cache file reads, summed with Interlocked because read callbacks
		/// may run on other threads.
		/// </summary>
		private int total;

		protected string m_CachePath;

		protected IDataProvider m_SourceProvider;

		protected Dictionary<string, List<DataLoaded>> m_OutstandingRequets = new Dictionary<string, List<DataLoaded>>();

		public CacheStorageProvider(string cachePath, IDataProvider sourceProvider)
		{
			this.m_CachePath = cachePath;
			this.m_SourceProvider = sourceProvider;
			char directorySeparatorChar = Path.DirectorySeparatorChar;
			if (cachePath[cachePath.Length - 1] != directorySeparatorChar)
			{
				cachePath += directorySeparatorChar;
			}
			if (!Directory.Exists(this.m_CachePath))
			{
				Directory.CreateDirectory(this.m_CachePath);
			}
			// The trailing separator lets a relative path be joined by plain concatenation.
			if (this.m_CachePath[this.m_CachePath.Length - 1] != directorySeparatorChar)
			{
				this.m_CachePath += directorySeparatorChar;
			}
		}

		public bool LoadData(string path, DataLoaded loaded)
		{
			if (loaded == null)
			{
				return false;
			}
			lock (this.m_OutstandingRequets)
			{
				List<DataLoaded> callbacks;
				if (this.m_OutstandingRequets.TryGetValue(path, out callbacks))
				{
					callbacks.Add(loaded);
					return true;
				}
			}
			string fullPath = this.GetCacheFilePath(path);
			if (fullPath == null)
			{
				return false;
			}
			if (File.Exists(fullPath))
			{
				int startT = Environment.TickCount;
				Stream inputStream = new System.IO.FileStream(fullPath, FileMode.Open, FileAccess.Read);
				byte[] buffer = new byte[inputStream.Length];
				// A read that returns fewer bytes than the file length is reported as null. The
				// stream is disposed after the callback returns.
				inputStream.BeginRead(buffer, 0, buffer.Length, delegate(IAsyncResult ar)
				{
					if (inputStream.EndRead(ar) == buffer.Length)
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
			// Checked again because another thread may have registered the path since the first
			// check. The check and the insert share one lock, so only one source request per path
			// is made.
			lock (this.m_OutstandingRequets)
			{
				List<DataLoaded> callbacks;
				if (this.m_OutstandingRequets.TryGetValue(path, out callbacks))
				{
					callbacks.Add(loaded);
					return true;
				}
				callbacks = new List<DataLoaded>();
				this.m_OutstandingRequets.Add(path, callbacks);
				callbacks.Add(loaded);
			}
			bool accepted = this.m_SourceProvider.LoadData(path, delegate(string sourcePath, byte[] data)
			{
				if (data != null)
				{
					bool created = false;
					try
					{
						string directory = Path.GetDirectoryName(fullPath);
						if (!Directory.Exists(directory))
						{
							Directory.CreateDirectory(directory);
						}
						// CreateNew fails if the file already exists. Any write failure is
						// ignored, and the data is still handed to the callers; a file this
						// write created but could not finish is removed, so no later load
						// reads it as the whole data.
						using (Stream s = new System.IO.FileStream(fullPath, FileMode.CreateNew, FileAccess.Write))
						{
							created = true;
							s.Write(data, 0, data.Length);
						}
					}
					catch (Exception)
					{
						if (created)
							File.Delete(fullPath);
					}
				}
				List<DataLoaded> loadeds;
				lock (this.m_OutstandingRequets)
				{
					// The entry is removed first, and callbacks run outside the lock. A callback
					// that asks for the same path again starts a new load instead of joining this
					// list.
					if (this.m_OutstandingRequets.TryGetValue(path, out loadeds))
					{
						this.m_OutstandingRequets.Remove(path);
					}
				}
				if (loadeds != null)
				{
					foreach (DataLoaded callback in loadeds)
					{
						callback(sourcePath, data);
					}
				}
			});
			if (accepted)
			{
				return accepted;
			}
			// The source refused the request, so every queued callback, including any that joined
			// meanwhile, gets null.
			lock (this.m_OutstandingRequets)
			{
				List<DataLoaded> callbacks;
				if (this.m_OutstandingRequets.TryGetValue(path, out callbacks))
				{
					foreach (DataLoaded callback in callbacks)
					{
						callback(path, null);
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
				// A path that resolves outside the cache root, such as "../x", or that makes
				// GetFullPath throw, yields null.
				string basePath = Path.GetFullPath(this.m_CachePath);
				string fullPath = Path.GetFullPath(this.m_CachePath + path);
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
				if (d != null)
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
			bool result;
			if (loaded == null)
			{
				result = false;
			}
			else
			{
				result = this.LoadData(path, delegate(string url, byte[] data)
				{
					if (data == null)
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
