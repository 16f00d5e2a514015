/*
 * Maps a whole file into memory and exposes its start address and size. CloseView releases the
 * pointer, the view and the mapping, in that order.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;

namespace SyraLin.Storage
{
    class LocalStorageMemoryView: IDataMemoryView
    {
        IntPtr m_Pointer;
        MemoryMappedFile m_File;
        MemoryMappedViewAccessor m_View;

        public unsafe LocalStorageMemoryView(string path, bool readOnly)
        {
            FileInfo fi = new FileInfo(path);

            var access = readOnly ? MemoryMappedFileAccess.Read : MemoryMappedFileAccess.ReadWrite;
            // No map name, so two views of the same file never share one named mapping (.NET on
            // Linux supports unnamed maps only).
            m_File = MemoryMappedFile.CreateFromFile(path, FileMode.Open, null, 0, access);

            // Offset 0 and size 0 map from the start of the file to its end.
            m_View = m_File.CreateViewAccessor(0, 0, access);
            Length = (int)fi.Length;

            byte* memPointer = null;
            // AcquirePointer adds a reference on the view handle, and CloseView must release it
            // before disposing the view.
            m_View.SafeMemoryMappedViewHandle.AcquirePointer(ref memPointer);
            m_Pointer = new IntPtr(memPointer);
        }

        public int Length
        {
            get; 
            private set;
        }

        public IntPtr Pointer
        {
            get { return m_Pointer; }
        }

        /// <summary>
        /// A second call finds m_Pointer zero and does nothing. Afterwards Pointer reads zero, but
        /// Length keeps the file size.
        /// </summary>
        public void CloseView()
        {
            if (m_Pointer != IntPtr.Zero)
            {
                m_View.SafeMemoryMappedViewHandle.ReleasePointer();
                m_View.Dispose();
                m_View = null;

                m_File.Dispose();
                m_File = null;
                m_Pointer = IntPtr.Zero;
            }
        }
    }
}
