using System;

namespace SyraLin.Display
{
    /// <summary>
    /// Base class (abstract) for all hardware (GPU) resources. 
    /// </summary>
    public interface IResource : IDisposable
    {
        /// <summary>
        /// Destroys data cached in backing store of the resource to save memory bandwidth
        /// when (re)creating the resource again.
        /// <remarks>
        /// Make sure resource is up2date with datasource before calling this! Else could
        /// result in lost data!
        /// </remarks>
        /// </summary>
        void Purge();
    }
}
