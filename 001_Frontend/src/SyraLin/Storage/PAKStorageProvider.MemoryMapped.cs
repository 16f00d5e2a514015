using System;
using System.IO;
using System.IO.Compression;

namespace SyraLin.Storage
{
	public partial class PAKStorageProvider
	{
		/// <summary>
		/// Entries live inside the pak file, so they have no URI of their own.
		/// </summary>
		public string GetUri(string path)
		{
			return null;
		}

		internal partial class PakFileMemoryMapped
		{
			// Start (in the file) and length of the mapped view; entry offsets are file offsets.
			private long m_Offset;
			private long m_Size;

			/// <summary>
			/// Stream over the entry's bytes in the view; for a compressed entry it runs to the
			/// end of the view, since only the uncompressed size is recorded.
			/// </summary>
			private unsafe Stream OpenEntry(PakEntry entry)
			{
				long start = entry.Offset - m_Offset;
				long length = (entry.Type & PakEntry.EntryType.Compressed) != 0 ? m_Size - start : entry.Size;
				if (start < 0 || start + length > m_Size)
					throw new InvalidDataException();

				Stream stream = new UnmanagedMemoryStream(m_MemPointer + start, length);
				if ((entry.Type & PakEntry.EntryType.Compressed) != 0)
					stream = new GZipStream(stream, CompressionMode.Decompress);
				return stream;
			}

			internal override byte[] Read(PakEntry entry)
			{
				byte[] output = new byte[entry.Size];
				using (Stream stream = OpenEntry(entry))
				{
					int read = 0;
					while (read < output.Length)
					{
						int count = stream.Read(output, read, output.Length - read);
						if (count <= 0)
							break;
						read += count;
					}
				}
				return output;
			}

			internal override IMemoryBlock ReadMemoryBlock(PakEntry entry)
			{
				MemoryBlock output = new MemoryBlock((int)entry.Size);
				using (Stream stream = OpenEntry(entry))
				{
					output.CopyFrom(stream, (int)entry.Size);
				}
				return output;
			}

			/// <summary>
			/// A stored entry is viewed in place in the mapping; a compressed one is unpacked.
			/// </summary>
			internal override unsafe IDataMemoryView GetView(PakEntry entry, bool readOnly)
			{
				if ((entry.Type & PakEntry.EntryType.Compressed) != 0 || !readOnly)
					return (MemoryBlock)ReadMemoryBlock(entry);

				long start = entry.Offset - m_Offset;
				if (start < 0 || start + entry.Size > m_Size)
					throw new InvalidDataException();
				return new PakStorageMemoryView((IntPtr)(m_MemPointer + start), (int)entry.Size);
			}
		}
	}
}
