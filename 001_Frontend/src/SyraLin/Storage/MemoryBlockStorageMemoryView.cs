/*
 * Pins a byte array so native code can read it through Pointer until CloseView frees the pin.
 */
using System;
using System.Runtime.InteropServices;

namespace SyraLin.Storage
{
    class MemoryBlockStorageMemoryView: IDataMemoryView
    {
        byte[] m_Data;
        IntPtr m_Pointer;
        GCHandle m_Handle;

        public MemoryBlockStorageMemoryView(byte[] data)
        {
            m_Data = data;
            Length = m_Data.Length;

            m_Handle = GCHandle.Alloc(m_Data, GCHandleType.Pinned);
            m_Pointer = m_Handle.AddrOfPinnedObject();
        }

        public IntPtr Pointer
        {
            get { return m_Pointer; }
        }

        public int Length
        {
            get; 
            private set;
        }

        /// <summary>
        /// Only the first call frees the pin. After closing, Length keeps the array size while
        /// Pointer reads zero.
        /// </summary>
        public void CloseView()
        {
            if (m_Handle.IsAllocated)
            {
                m_Handle.Free();
                m_Pointer = IntPtr.Zero;
                m_Data = null;
            }
        }
    }
}
