// Stand-in for Xamarin's OpenTK-1.0 OpenTK.Graphics.ES30 (buffer mapping only, as the game calls it), handing on to Mesa's libGLESv2.so.2.
using System;
using System.Runtime.InteropServices;

namespace OpenTK.Graphics.ES30
{
	public enum BufferTarget { ArrayBuffer = 0x8892, ElementArrayBuffer = 0x8893 }
	[Flags]
	public enum BufferAccessMask { MapReadBit = 0x0001, MapWriteBit = 0x0002 }

	public static class GL
	{
		public static IntPtr MapBufferRange(ES20.All target, IntPtr offset, IntPtr length, int access) { return glMapBufferRange((int)target, offset, length, access); }
		public static IntPtr MapBufferRange(BufferTarget target, IntPtr offset, IntPtr length, BufferAccessMask access) { return glMapBufferRange((int)target, offset, length, (int)access); }
		public static bool UnmapBuffer(ES20.All target) { return glUnmapBuffer((int)target) != 0; }
		public static bool UnmapBuffer(BufferTarget target) { return glUnmapBuffer((int)target) != 0; }

		[DllImport(ES20.GL.Lib)] static extern IntPtr glMapBufferRange(int target, IntPtr offset, IntPtr length, int access);
		[DllImport(ES20.GL.Lib)] static extern byte glUnmapBuffer(int target);
	}
}
