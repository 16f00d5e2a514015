using SyraLin.Math;
using SyraLin.Display;

namespace SyraLin.Geometry
{
    public static partial class FullIntersection
    {
        internal static void VersionChangeReset()
        {
            // No static state to put back.
        }

        internal static void VersionChangeRestart()
        {
            // No static state to put back.
        }

        internal static void VersionChangeInit()
        {
            // No static state to put back.
        }

        private static readonly int[,] sOctantSelect = new int[,]
        {
            { 0, 1, 2, 3, 4, 5 },
            { 0, 1, 5, 3, 4, 2 },
            { 0, 4, 2, 3, 1, 5 },
            { 0, 4, 5, 3, 1, 2 },
            { 3, 1, 2, 0, 4, 5 },
            { 3, 1, 5, 0, 4, 2 },
            { 3, 4, 2, 0, 1, 5 },
            { 3, 4, 5, 0, 1, 2 }
        };

        /// <summary>
        /// Returns Out as soon as any plane rejects the box. It returns On if any plane is crossed,
        /// and In only when the box is inside all six planes.
        /// </summary>
        public static IntersectionType CheckIntersection(BoundingFrustum frustum, BoundingBox box)
        {
            var result = IntersectionType.In;
            for (var i = 0; i < 6; i++)
            {
                // The octant index for each plane picks a row of sOctantSelect, giving the box
                // corners to test against that plane.
                var chk = FullIntersection.CheckIntersection(frustum.GetPlane(i), frustum.GetPlaneOctant(i), box);
                switch (chk)
                {
                case IntersectionType.Out: return IntersectionType.Out;
                case IntersectionType.On: result = IntersectionType.On; break;
                }
            }
            return result;
        }
    }
}
