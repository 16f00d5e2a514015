/*
 * Disposable loaded memory block with pointer, stream and accessor access, plus the callbacks for
 * finished block loads and opened views.
 */
using System;
using System.IO;

namespace SyraLin.Storage
{
	public delegate void MemoryViewOpened(string _sourcePath, IDataMemoryView view);

	public delegate void MemoryBlockLoaded(string _sourcePath, IMemoryBlock _data);

	public interface IMemoryBlock : IDisposable
	{
		IntPtr Pointer { get; }

		Stream GetStream();

		UnmanagedMemoryAccessor GetAccessor();
	}
}
