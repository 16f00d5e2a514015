using System;

namespace SyraLin.Display
{
    /// <summary>
    /// Called when the buffer requires a reset, most likely due to device reset.
    /// </summary>
    public delegate void AfterReset(IDeviceContext context);

    /// <summary>
    /// Graphics resource for buffer of unformatted data.
    /// To be used as vertex and index buffer or to provide access to data from the shaders.
    /// </summary>
    public interface IBuffer : IResource
    {
        /// <summary>
        /// Signature can be used as input for draw operation
        /// </summary>
        void SetDataSiganture(IDataSignature signature);

        /// <summary>
        /// Recreates the buffer from description, taking its initial contents from data.
        /// </summary>
        void Reset(BufferDescription description, IntPtr data);

        /// <summary>
        /// The handler is called with a context after a reset so the buffer can refill its
        /// contents.
        /// </summary>
        void SetAutoResetHandler(AfterReset handler);
    }

    /// <summary>
    /// Element count of a buffer, visible only inside this assembly.
    /// </summary>
    internal interface IBufferInfo
    {
        int Elements { get; }
    }
}
