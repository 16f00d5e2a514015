/*
 * Open memory view with a pointer and a length, closed through CloseView.
 */
using System;

namespace SyraLin.Storage
{
	public interface IDataMemoryView
	{
		void CloseView();

		IntPtr Pointer { get; }

		int Length { get; }
	}
}
