using SyraLin.Display;
using SyraLin.Math;

namespace SyraLin.Draw
{
    /// <summary>
    /// This object represents Mesh and object that can be drawn on screen
    /// </summary>
    public interface IDrawable
    {
        /// <summary>Draw and transform object. This is the call that should actually issue the draw commands to the GPU</summary>
        /// <param name="deviceContext">Context for access to the graphics device</param>
        void Draw(uint renderPassKey, IDeviceContext deviceContext, IInstanceData[] instanceData, CoordinateSystem position);

        /// <summary>
        /// Retrieves mesh bounding box.
        /// </summary>
        BoundingBox BoundingBox { get; }
    }
}
