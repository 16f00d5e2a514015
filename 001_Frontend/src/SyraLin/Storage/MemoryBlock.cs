/*
 * Wraps a fixed-size block of bytes behind a SafeBuffer, which holds either fresh unmanaged memory
 * or a pinned managed array. The block is exposed as a raw pointer, a read stream, an accessor and
 * an IDataMemoryView. The pointer is acquired lazily and held until Dispose. Dispose releases it
 * and then the buffer, which frees the memory or the pin.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using Microsoft.Win32.SafeHandles;

namespace SyraLin.Storage
{
    public class SafeBufferNative : SafeBuffer
    {
        public SafeBufferNative(int size)
            : base(true)
        {
            // AllocHGlobal memory is not zeroed. Initialize sets ByteLength, which every stream
            // and accessor below uses as the block's size.
            var ptr = Marshal.AllocHGlobal(size);
            SetHandle(ptr);
            Initialize((ulong)size);
        }

        protected override bool ReleaseHandle()
        {
            Marshal.FreeHGlobal(handle);
            return true;
        }

    }

    public class SafeBufferManaged : SafeBuffer
    {
        GCHandle m_Handel;
        byte[] m_Data;

        public SafeBufferManaged(byte[] data)
            : base(true)
        {
            m_Data = data;
            // The array stays pinned at a fixed address until the buffer is disposed and
            // ReleaseHandle frees the handle.
            m_Handel = GCHandle.Alloc(m_Data, GCHandleType.Pinned);
            SetHandle(m_Handel.AddrOfPinnedObject());
            Initialize((ulong)data.Length);
        }

        protected override bool ReleaseHandle()
        {
            m_Handel.Free();
            m_Data = null;
            return true;
        }
    }

    class MemoryBlock : IMemoryBlock, IDisposable, IDataMemoryView
    {
        SafeBuffer m_Buffer;
        IntPtr m_Pointer;

        #region -= public =-

        public MemoryBlock(int size)
        {
            m_Buffer = new SafeBufferNative(size);
        }

        public MemoryBlock(byte[] data)
        {
            m_Buffer = new SafeBufferManaged(data);
        }

        /// <summary>
        /// Acquires the buffer on first use and caches the address. Later reads add no further
        /// reference, so the one ReleasePointer in Dispose balances it.
        /// </summary>
        public IntPtr Pointer
        {
            get
            {
                if (m_Pointer != IntPtr.Zero)
                    return m_Pointer;

                unsafe
                {
                    byte* memPointer = null;
                    m_Buffer.AcquirePointer(ref memPointer);
                    m_Pointer = new IntPtr(memPointer);
                }
                return m_Pointer;
            }
        }

        /// <summary>
        /// Each call gives a new read-only stream positioned at the start of the whole block.
        /// </summary>
        public Stream GetStream()
        {
            return new UnmanagedMemoryStream(m_Buffer, 0, (long)m_Buffer.ByteLength, System.IO.FileAccess.Read);
        }

        /// <summary>
        /// NOTE: accessor created with default 0 size by calling new UnmanagedMemoryAccessor() must not be used
        /// because of bug with access beyond byte[].Length causes java.lang.FatalSignalException
        /// </summary>
        public UnmanagedMemoryAccessor GetAccessor()
        {
            return new UnmanagedMemoryAccessor(m_Buffer, 0, (long)m_Buffer.ByteLength);
        }


        public void Dispose()
        {
            if (m_Pointer != IntPtr.Zero)
            {
                m_Buffer.ReleasePointer();
                m_Pointer = IntPtr.Zero;
            }
            m_Buffer.Dispose();
        } 

        #endregion

        #region -= internal =-

        /// <summary>
        /// Copies until the input ends. The target stream cannot grow past ByteLength, so a longer
        /// input makes the write throw.
        /// </summary>
        internal void CopyFrom(Stream input)
        {
            using (var writeTo = new UnmanagedMemoryStream(m_Buffer, 0, (long)m_Buffer.ByteLength, System.IO.FileAccess.Write))
            {
                input.CopyTo(writeTo);
            }
        }

        /// <summary>
        /// Copies at most size bytes in chunks of up to 4096: size 10000 reads 4096, 4096, then
        /// 1808. Size 0 copies nothing.
        /// </summary>
        internal void CopyFrom(Stream input, int size)
        {
            byte[] bb = new byte[System.Math.Min(size, 4096)];
            using (var writeTo = new UnmanagedMemoryStream(m_Buffer, 0, (long)m_Buffer.ByteLength, System.IO.FileAccess.Write))
            {
                while (size > 0)
                {
                    int actualBlockSize = System.Math.Min(size, bb.Length);
                    // Only the bytes actually read are written; the copy stops at end of input.
                    actualBlockSize = input.Read(bb, 0, actualBlockSize);
                    if (actualBlockSize <= 0)
                        break;
                    writeTo.Write(bb, 0, actualBlockSize);
                    size -= actualBlockSize;
                }
            }
        } 

        #endregion

        #region -= IDataMemoryView =-

        IntPtr IDataMemoryView.Pointer
        {
            get { return Pointer; }
        }

        int IDataMemoryView.Length
        {
            get { return (int)m_Buffer.ByteLength; }
        }

        /// <summary>
        /// Closing the view disposes the whole block, so its stream, accessor and pointer must not
        /// be used afterwards.
        /// </summary>
        void IDataMemoryView.CloseView()
        {
            Dispose();
        } 

        #endregion
    }
}
