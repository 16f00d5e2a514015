/*
 * Pairs a local bounding rectangle with a node-to-screen transform matrix.
 */
using SyraLin.Math;

namespace Magma.NUI.Events
{
    public struct WindowSizeEventData
	{
		public BoundingRect BoundingRectLocal;
		public Matrix3x2 NodeToScreenMatrix;
	}
}
