/*
 * Presents an existing pointer and size as a view without owning the memory, so CloseView releases
 * nothing.
 */
using System;

namespace SyraLin.Storage
{
	internal class PakStorageMemoryView: IDataMemoryView
    {
        IntPtr m_Pointer;

		public PakStorageMemoryView(IntPtr pointer, int size)
		{
            m_Pointer = pointer;
            Length = size;
		}

        public int Length {
			get;
			private set;
		}

        public IntPtr Pointer {
            get { return m_Pointer; }
		}

		public void CloseView() {
		}
	}
}
