using System;

namespace SyraLin.Display
{
    /// <summary>
    /// Memory available to user for updating content of the buffer fest
    /// </summary>
    public interface IMappedBuffer
    {
        /// <summary>
        /// Mapped pointer, usually directly to graphics memory
        /// </summary>
        IntPtr Memory { get; }
    }
}
