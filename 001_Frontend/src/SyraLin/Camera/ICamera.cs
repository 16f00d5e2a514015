using SyraLin.Base;
using SyraLin.Math;

namespace SyraLin.Camera
{
    /// <summary>
    /// Parameterless notification that a camera changed.
    /// </summary>
    public delegate void Changed();
    /// <summary>
    /// Defines a frustum based camera which is able to transform to coordinate systems into a per camera coordinate systems.
    /// Note that this class is composing classes for projection, where type is usually perspective and view
    /// when type is usually world to camera space.
    /// </summary>
    public interface ICamera
    { 
        /// <summary>
        /// Combined view and projection for a target of the given width and height. The aspect
        /// ratio comes from these two values.
        /// </summary>
        Matrix GetCameraMatrix (float width, float height);

        /// <summary>
        /// View part only, without projection.
        /// </summary>
        Matrix GetViewMatrix();

        /// <summary>
        /// Calculates camera's position in world coordinates
        /// <remarks>Use only to sort drawables to appropriate query (out layers vs inside layers of model) ASAP</remarks>
        /// </summary>
        Vector3 GetCameraPosition ();
    }
}
