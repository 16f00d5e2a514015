/*
 * Loads pak archives into one lookup table and serves their entries to callers. AddPak reads a
 * pak's footer and, for a bundle, picks a chain of update pieces. Each piece or plain pak is
 * parsed by a PakFile subclass, which appends itself to m_Files and writes its entries into
 * m_PakEntries under their stored path, so later paks replace earlier entries with the same path.
 * LoadData and Load queue requests that thread-pool workers drain through LoadJob and
 * Load(object), calling back with the bytes, a memory block or null. OpenMemoryView does its
 * lookup synchronously on the caller's thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.IO.MemoryMappedFiles;
using System.Threading;

namespace SyraLin.Storage
{
	public partial class PAKStorageProvider : IDataProvider
	{
		#region Constructor
		public PAKStorageProvider()
		{
			// Allows as many concurrent load workers as there are logical processors, replacing
			// the field's default of 1.
			m_MaxOnFly = Environment.ProcessorCount;
		}
		
		#endregion
		
		#region Public methods
		
		/// <summary>
		/// Adds a pak that may be a bundle of update pieces; size 0 means the whole file. When the
		/// last 8 bytes of the range equal the bundle marker, the 8 bytes before them give the
		/// table position relative to offset. The table holds a version (1), a count, then four
		/// Int64 values per piece: from version, to version, relative offset and size. Any invalid
		/// table value makes it return without adding anything.
		/// </summary>
		public void AddPak(string path, int offset = 0, int size = 0, int version = 0, bool directAccess = false)
		{
			bool isBundle = false;
			
			List<PakBundleEntry> bundle = new List<PakBundleEntry>();
			
			using (FileStream file = new FileStream(path, FileMode.Open, FileAccess.Read))
			{
				if (size == 0)
					size = (int)file.Length;
				BinaryReader reader = new BinaryReader(file);
				
				file.Seek(offset + size - 8, SeekOrigin.Begin);
				long identifier = reader.ReadInt64();
				
				if (identifier == -22589789660337217L)
				{
					isBundle = true;
					
					// bundle.
					file.Seek(offset + size - 16, SeekOrigin.Begin);
					long bundleData = reader.ReadInt64();
					
					if (bundleData < 0 || bundleData > size - 16)
						return; // invalid bundle data location.
					
					file.Seek(offset + bundleData, SeekOrigin.Begin);
					
					// version of the bundle.
					int bundleVersion = reader.ReadInt32();
					if (bundleVersion != 1)
						return; // invalid or not supported version.
					
					// bundle has sequential update data pieces.
					int updates = reader.ReadInt32();
					if (updates < 0)
						return; // invalid update count.
					for (int i = 0; i < updates; i++)
					{
						PakBundleEntry entry;
						entry.from = reader.ReadInt64();
						entry.to = reader.ReadInt64();
						long relativeOffset = reader.ReadInt64();
						// The absolute offset is kept for the recursive AddPak call, while the
						// checks below use the relative one.
						entry.offset = relativeOffset + offset;
						entry.size = reader.ReadInt64();
						
						// Each piece must be non-empty and lie wholly inside the range; the test
						// is written as relativeOffset > size - entry.size so the sum is never
						// formed.
						if (relativeOffset < 0 || entry.size <= 0 || entry.size > size || relativeOffset > size - entry.size)
							return; // invalid update piece.
						
						bundle.Add(entry);
					}
				}
			}
			
			if (isBundle)
			{
				// add bundle data to the main storage, based on bundle version.
				int needVersion;
				
				// Version 0 asks for the newest state: the largest 'to' among the pieces becomes
				// the target.
				if (version == 0)
				{
					// find the biggest.
					for (needVersion = 0; needVersion < bundle.Count; needVersion++)
					{
						if (bundle[needVersion].to > version)
							version = (int)bundle[needVersion].to;
					}
				}
				
				// Walks back from the target, each step taking a piece that ends at the current
				// version and moving to its 'from'. It stops at version 0, when no piece matches,
				// or after one step per piece. Example: pieces 0→1, 1→2, 2→3 with version 0 give
				// target 3 and addList [2, 1, 0]; version 2 gives [1, 0].
				int[] addList = new int[bundle.Count];
				int addIndex = 0;
				
				while (version != 0 && addIndex < addList.Length)
				{
					bool found = false;
					for (int j = 0; j < bundle.Count; j++)
					{
						if (bundle[j].to == version)
						{
							addList[addIndex++] = j;
							version = (int)bundle[j].from;
							found = true;
							break;
						}
					}
					if (!found)
						break;
				}
				
				// Pieces are added oldest first, the reverse of addList, so entries from later
				// pieces overwrite the same paths in m_PakEntries.
				for (int k = addIndex - 1; k >= 0; k--)
				{
					int index = addList[k];
					// The bool argument selects the four-parameter overload, so each piece is
					// parsed as an ordinary pak at its absolute range.
					AddPak(path, (int)bundle[index].offset, (int)bundle[index].size, directAccess);
				}
			}
			else
				AddPak(path, offset, size, directAccess);
		}
		
		/// <summary>
		/// Parses one plain pak range at most once, keyed by path, offset and size. The key is
		/// recorded before parsing, so a range that fails to parse is not retried by a later call.
		/// </summary>
		public void AddPak(string path, int offset = 0, int size = 0, bool directAccess = false)
		{
			string fileIdentifier = string.Format("{0}:{1}:{2}", path, offset, size);
			if (m_LoadedPaks.Contains(fileIdentifier))
				return;
			
			m_LoadedPaks.Add(fileIdentifier);
			
			try
			{
				if (directAccess)
					PakFileDirect.ParseFile(this, path, offset, size);
				else
					PakFileMemoryMapped.ParseFile(this, path, offset, size);
			} catch (Exception e)
			{
				// A whole-file pak (a downloaded one, which the next update fetches again) whose data
				// fails to parse is removed from disk before the error is rethrown; a range of a
				// bundle, or a file that could not be read, stays.
				if (size == 0 && (!(e is IOException) || e is EndOfStreamException))
					File.Delete(path);
				throw;
			}
		}
		
		/// <summary>
		/// Queues an asynchronous byte-array load. The path is lowercased here and normalized by
		/// GetPath on the worker. The callback runs on a thread-pool thread and gets null content
		/// when the entry is missing or unreadable. Returns false only for an empty path or a null
		/// callback.
		/// </summary>
		public bool LoadData(string path, DataLoaded loaded)
		{
			if (string.IsNullOrEmpty(path) || loaded == null)
				return false;

			lock (this)
			{
				LoadRequest job = new LoadRequest(path.ToLowerInvariant());
				job.Requester = loaded;
				m_Queue.Add(job);
				
				// A new worker starts only while fewer than m_MaxOnFly are running. Workers check
				// the queue and decrement m_ThreadsRunning under the same lock, so a queued job is
				// picked up by either a running worker or a new one.
				if (m_ThreadsRunning < m_MaxOnFly)
				{
					m_ThreadsRunning++;
					ThreadPool.UnsafeQueueUserWorkItem(LoadJob, null);
				}
			}
			
			return true;
		}
		
		/// <summary>
		/// Looks up the path exactly as given, without the lowercasing and GetPath normalization
		/// that queued loads use. The callback is invoked synchronously, with a null view when the
		/// entry is missing or GetView throws.
		/// </summary>
		public bool OpenMemoryView(string path, MemoryViewOpened opened, bool readOnly = true)
		{
			if (string.IsNullOrEmpty(path) || opened == null)
				return false;
			
			IDataMemoryView view = null;
			try
			{
				PakEntry entry;
				if (m_PakEntries.TryGetValue(path.ToString(), out entry))
				{
					view = m_Files[entry.File].GetView(entry, readOnly);
				}
			}
			catch (Exception)
			{
			}

			opened.Invoke(path, view);
			
			return true;
		}
		
		/// <summary>
		/// Queues a load the same way as LoadData, but the worker answers through MemoryRequester
		/// with an IMemoryBlock.
		/// </summary>
		public bool Load(string path, MemoryBlockLoaded loaded)
		{
			if (string.IsNullOrEmpty(path) || loaded == null)
				return false;

			lock (this)
			{
				LoadRequest job = new LoadRequest(path.ToLowerInvariant());
				job.MemoryRequester = loaded;
				m_Queue.Add(job);
				
				if (m_ThreadsRunning < m_MaxOnFly)
				{
					m_ThreadsRunning++;
					ThreadPool.UnsafeQueueUserWorkItem(LoadJob, null);
				}
			}
			
			return true;
		}
		
		/// <summary>
		/// Checks a plain pak without parsing its entries: the footer must point at a version-1
		/// header with a non-negative count. The bytes between the count and the footer must
		/// average at least 20 per entry. Example: length 1000, header at 900 and 3 entries give
		/// 1000 − 900 − 16 = 84 bytes, 28 per entry, so it passes. Read errors return false, but
		/// opening the file is outside the try.
		/// </summary>
		public static bool ValidatePak(string path)
		{
			using (FileStream file = new FileStream(path, FileMode.Open, FileAccess.Read))
			{
				try
				{
					long length = file.Length;
					if (length <= 8)
						return false;
					
					BinaryReader reader = new BinaryReader(file);
					file.Seek(length - 8, SeekOrigin.Begin);
					long headerOffset = reader.ReadInt64();
					if (headerOffset < 0 || headerOffset > length - 8)
						return false;
					
					file.Seek(headerOffset, SeekOrigin.Begin);
					int pakVersion = reader.ReadInt32();
					if (pakVersion != 1)
						return false;
					
					int elements = reader.ReadInt32();
					if (elements < 0)
						return false;
					
					// header data between element count and the footer.
					long headerSize = length - headerOffset - 8 - 8;
					if (elements == 0)
						return headerSize == 0;
					
					long entrySize = headerSize / elements;
					if (entrySize < 20)
						return false;
				}
				catch (Exception)
				{
					return false;
				}
			}
			
			return true;
		}
		
		#endregion
		
		#region Private methods
		
		/// <summary>
		/// Normalizes a relative path by scanning its segments from the end. '.' is dropped, each
		/// '..' skips the next earlier name, and the remaining names are joined with '/'. Example:
		/// 'a/b/../c/./d' gives 'a/c/d'; a surplus leading '..', as in '../x', is dropped to give
		/// 'x'.
		/// </summary>
		private string GetPath(string uri)
		{
			string input = uri;
			string[] lines = input.Split(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
			
			string output = string.Empty;
			int upCount = 0;
			for (int i = lines.Length - 1; i >= 0; i--)
			{
				string line = lines[i];
				switch (line)
				{
					case ".": continue;
					case "..": upCount++; continue;
					default:
					{
						if (upCount == 0)
						{
							if (output.Length > 0)
								output = line + '/' + output;
							else
								output = line;
						}
						else
							upCount--;
					}
					break;
				}
			}
			
			return output;
		}
		
		#endregion
		
		#region Private fields
		
		/// <summary>
		/// Number of LoadJob workers queued or running; changed only under lock(this).
		/// </summary>
		protected int m_ThreadsRunning;
		private HashSet<string> m_LoadedPaks = new HashSet<string>();

		/// <summary>
		/// PakEntry.File indexes this list, so items are only ever appended.
		/// </summary>
		private List<PakFile> m_Files = new List<PakFile>();
		private Dictionary<string, PakEntry> m_PakEntries = new Dictionary<string, PakEntry>();
		
		#endregion
		
		#region LoadJob class
		
		/// <summary>
		/// One queued request; LoadData sets only Requester and Load sets only MemoryRequester.
		/// </summary>
		protected class LoadRequest
		{
			public LoadRequest(string path)
			{
				this.m_Path = path;
			}

			
			protected string m_Path;
			
			public DataLoaded Requester;
			public MemoryBlockLoaded MemoryRequester;
			
			public string Path { get { return this.m_Path; } }
		}
		
		/// <summary>
		/// FIFO of pending requests, shared by all workers and guarded by lock(this).
		/// </summary>
		protected List<LoadRequest> m_Queue = new List<LoadRequest>();
		
		protected int m_MaxOnFly = 1;
		
		/// <summary>
		/// Takes requests from the front of the queue until it is empty, then decrements
		/// m_ThreadsRunning inside the same locked section. The load itself runs outside the lock.
		/// </summary>
		private void LoadJob(object o)
		{
			while (true)
			{
				LoadRequest job;
				lock (this)
				{
					if (m_Queue.Count == 0)
					{
						m_ThreadsRunning--;
						break;
					}
					job = m_Queue[0];
					m_Queue.RemoveAt(0);
				}
				Load(job);
			}
		}
		
		/// <summary>
		/// Any exception while reading becomes null content, so the callback is still called.
		/// </summary>
		private void Load(object job)
		{
			LoadRequest loadJob = (LoadRequest)job;
			string loadPath = GetPath(loadJob.Path);
			
			if (loadJob.Requester != null)
			{
				byte[] content = null;
				try
				{
					PakEntry entry;
					if (m_PakEntries.TryGetValue(loadPath.ToString(), out entry))
					{
						content = m_Files[entry.File].Read(entry);
					}
				}
				catch (Exception)
				{
					content = null;
				}
				
				loadJob.Requester(loadPath, content);
			}
			
			if (loadJob.MemoryRequester != null)
			{
				IMemoryBlock content = null;
				try
				{
					PakEntry entry;
					if (m_PakEntries.TryGetValue(loadPath.ToString(), out entry))
					{
						content = m_Files[entry.File].ReadMemoryBlock(entry);
					}
				}
				catch (Exception)
				{
					content = null;
				}
				
				loadJob.MemoryRequester(loadPath, content);
			}
		}
		
		#endregion
		
		#region PakEntry Structure
		/// <summary>
		/// For compressed entries Size is the decompressed length, because the readers allocate and
		/// fill Size bytes from the gzip stream.
		/// </summary>
		internal struct PakEntry
		{
			public PakEntry(EntryType type, long offset, long size, int file)
			{
				this.m_Type = type;
				this.m_Offset = offset;
				this.m_Size = size;
				this.m_File = file;
			}
			
			private EntryType m_Type;
			private long m_Offset;
			private long m_Size;
			private int m_File;
			
			[Flags]
			public enum EntryType
			{
				Compressed = 1
			}
			
			public EntryType Type { get { return this.m_Type; } }
			public int File { get { return this.m_File; } }
			public long Offset { get { return this.m_Offset; } }
			public long Size { get { return this.m_Size; } }
		}
		
		#endregion
		
		#region PakFile classes
		
		internal abstract class PakFile
		{
			#region Static Reading Methods
			/// <summary>
			/// Reads an Int32 version, an Int32 count, then per entry an Int32 type, a
			/// BinaryReader.ReadString path, an Int64 offset relative to the range and an Int64
			/// size. A version other than 1 returns silently with no entries added. Negative
			/// values, or sizes above int.MaxValue, throw InvalidDataException.
			/// </summary>
			protected static void ReadHeader(PAKStorageProvider provider, BinaryReader reader, int offset, int fileIndex)
			{
				int pakVersion = reader.ReadInt32();
				if (pakVersion != 1)
					return;
				
				int elements = reader.ReadInt32();
				if (elements < 0)
					throw new InvalidDataException();
				for (int i = 0; i < elements; i++)
				{
					// first is compression.
					PakEntry.EntryType entryType = (PakEntry.EntryType)reader.ReadInt32();
					
					string filePath;				
					filePath = reader.ReadString();
					
					long relativeOffset = reader.ReadInt64();
					long entrySize = reader.ReadInt64();
					if (relativeOffset < 0 || entrySize < 0 || entrySize > int.MaxValue)
						throw new InvalidDataException();
					
					long entryOffset = offset + relativeOffset;
					
					// Keys are the path as stored, but Load looks paths up lowercased and
					// '/'-joined, so only keys stored in that form are reachable from it.
					provider.m_PakEntries[filePath] = new PakEntry(entryType, entryOffset, entrySize, fileIndex);
				}
			}
			#endregion
			
			#region Public methods
			internal abstract byte[] Read(PakEntry entry);
			internal abstract IMemoryBlock ReadMemoryBlock(PakEntry entry);
			internal abstract IDataMemoryView GetView(PakEntry entry, bool readOnly);
			#endregion
		}
		
		
		#endregion
		
		#region PakFileMemoryMapped
		
		internal partial class PakFileMemoryMapped : PakFile
		{
			/// <summary>
			/// Maps the whole file read-only and reads the footer at the end of the range. The
			/// PakFile is added before the header is read, so fileIndex is its position in m_Files.
			/// On failure the mapping is disposed and the exception rethrown to AddPak.
			/// </summary>
			public static void ParseFile(PAKStorageProvider provider, string path, int offset = 0, int size = 0)
			{
				MemoryMappedFile mmf = null;
				
				try
				{
					if (size == 0)
					{
						FileInfo fileInfo = new FileInfo(path);
						size = (int)fileInfo.Length;
					}
					
					mmf = MemoryMappedFile.CreateFromFile(path, FileMode.Open, null, 0, MemoryMappedFileAccess.Read);
					int fileIndex = provider.m_Files.Count;
					
					MemoryMappedViewAccessor footerAccessor = mmf.CreateViewAccessor(offset + size - 8, 8, MemoryMappedFileAccess.Read);
					
					long headerOffset = footerAccessor.ReadInt64(0);
					footerAccessor.Dispose();
					
					if (headerOffset < 0 || headerOffset > size - 8)
						throw new InvalidDataException();
					
					provider.m_Files.Add(new PakFileMemoryMapped(mmf, offset, headerOffset + 1));
					
					// The header stream runs from the header to the end of the range, footer
					// included.
					using (MemoryMappedViewStream vs = mmf.CreateViewStream(offset + headerOffset, size - headerOffset, MemoryMappedFileAccess.Read))
					{
						BinaryReader reader = new BinaryReader(vs);
						ReadHeader(provider, reader, offset, fileIndex);
					}
				}
				catch (Exception)
				{
					if (mmf != null)
						mmf.Dispose();
					throw;
				}
			}
			
			/// <summary>
			/// Acquires a raw pointer to the start of a read-only view of size bytes from offset.
			/// </summary>
			public unsafe PakFileMemoryMapped(MemoryMappedFile file, long offset, long size)
			{
				m_File = file;
				m_Offset = offset;
				m_Size = size;
				m_Accessor = file.CreateViewAccessor(offset, size, MemoryMappedFileAccess.Read);
				m_Accessor.SafeMemoryMappedViewHandle.AcquirePointer(ref m_MemPointer);
			}
			
			private MemoryMappedFile m_File;
			private MemoryMappedViewAccessor m_Accessor;
			
			private unsafe byte* m_MemPointer;
		}
		
		#endregion
		
		#region PakFileDirect
		
		internal class PakFileDirect : PakFile
		{
			/// <summary>
			/// The first stream serves for header parsing, as the file-name source for
			/// GetFileStream and for m_File.Length checks. It is registered at fileIndex before the
			/// header is read.
			/// </summary>
			public static void ParseFile(PAKStorageProvider provider, string path, int offset = 0, int size = 0)
			{
				FileStream file = null;
				
				try
				{
					if (size == 0)
					{
						FileInfo fileInfo = new FileInfo(path);
						size = (int)fileInfo.Length;
					}
					
					file = new FileStream(path, FileMode.Open, FileAccess.Read);
					int fileIndex = provider.m_Files.Count;
					provider.m_Files.Add(new PakFileDirect(file));
					
					file.Seek(offset + size - 8, SeekOrigin.Begin);
					BinaryReader reader = new BinaryReader(file);

					long headerOffset = reader.ReadInt64();
					if (headerOffset < 0 || headerOffset > size - 8)
						throw new InvalidDataException();
					
					file.Seek(offset + headerOffset, SeekOrigin.Begin);
					ReadHeader(provider, reader, offset, fileIndex);
				} catch (Exception)
				{
					if (file != null)
						file.Dispose();
					throw;
				}
			}
			
			private FileStream m_File;
			
			public PakFileDirect(FileStream file)
			{
				this.m_File = file;
			}
			
			/// <summary>
			/// Reads on a pooled stream and returns the stream to the pool afterwards. Compressed
			/// data is read until Size bytes arrive or the stream ends, and any remainder stays
			/// zero.
			/// </summary>
			internal override byte[] Read(PakEntry entry)
			{
				if ((entry.Type & PakEntry.EntryType.Compressed) == 0 && entry.Offset + entry.Size > m_File.Length)
					throw new InvalidDataException();
				
				FileStream file = GetFileStream();
				
				byte[] output = new byte[entry.Size];
				
				file.Seek(entry.Offset, SeekOrigin.Begin);
				if ((entry.Type & PakEntry.EntryType.Compressed) != 0)
				{
					// leaveOpen is true, so disposing the GZipStream keeps the pooled stream
					// usable.
					using (GZipStream gz = new GZipStream(file, CompressionMode.Decompress, true))
					{
						int read = 0;
						while (read < (int)entry.Size)
						{
							int count = gz.Read(output, read, (int)entry.Size - read);
							if (count <= 0)
								break;
							read += count;
						}
					}
				}
				else
				{
					file.Read(output, 0, (int)entry.Size);
				}
				
				lock (this)
				{
					m_Files.Push(file);
				}
				
				return output;
			}
			
			/// <summary>
			/// Entries under 4096 bytes go through Read and are wrapped; larger ones are streamed
			/// straight into a MemoryBlock of Size bytes.
			/// </summary>
			internal MemoryBlock ReadMemoryBlockInternal(PakEntry entry)
			{
				if (entry.Size < 4096)
				{
					return new MemoryBlock(Read(entry));
				}
				
				if ((entry.Type & PakEntry.EntryType.Compressed) == 0 && entry.Offset + entry.Size > m_File.Length)
					throw new InvalidDataException();
				
				FileStream file = GetFileStream();
				
				MemoryBlock output = new MemoryBlock((int)entry.Size);
				
				file.Seek(entry.Offset, SeekOrigin.Begin);
				if ((entry.Type & PakEntry.EntryType.Compressed) != 0)
				{
					using (GZipStream gz = new GZipStream(file, CompressionMode.Decompress, true))
					{
						output.CopyFrom(gz, (int)entry.Size);
					}
				}
				else
				{
					output.CopyFrom(file, (int)entry.Size);
				}
				
				lock (this)
				{
					m_Files.Push(file);
				}
				
				return output;
			}
			
			/// <summary>
			/// Idle read streams, guarded by lock(this); each concurrent reader takes its own, so
			/// their seeks do not interfere.
			/// </summary>
			private Stack<FileStream> m_Files = new Stack<FileStream>();
			
			protected FileStream GetFileStream()
			{
				FileStream file;
				lock (this)
				{
					if (m_Files.Count == 0)
					{
						file = new FileStream(m_File.Name, FileMode.Open, FileAccess.Read, FileShare.Read);
					}
					else
					{
						file = m_Files.Pop();
					}
				}
				return file;
			}
			
			internal override IMemoryBlock ReadMemoryBlock(PAKStorageProvider.PakEntry entry)
			{
				return ReadMemoryBlockInternal(entry);
			}
			
			/// <summary>
			/// readOnly is not used; the view is a MemoryBlock filled with the entry's bytes, as in
			/// ReadMemoryBlock.
			/// </summary>
			internal override IDataMemoryView GetView(PakEntry entry, bool readOnly)
			{
				return ReadMemoryBlockInternal(entry);
			}
		}
		
		#endregion
		
		#region PakBundle handling
		
		/// <summary>
		/// One bundle piece, taking the data from version 'from' to 'to', at an absolute offset
		/// inside the file.
		/// </summary>
		protected struct PakBundleEntry
		{
			public long from;
			public long to;
			public long offset;
			public long size;
		}
		
		#endregion
	}
}
