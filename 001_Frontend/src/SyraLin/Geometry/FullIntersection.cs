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

        /// <summary>
        /// Planes face inwards. The octant row gives the box corner least far along the normal
        /// (first three indices into min.xyz, max.xyz) and the one farthest along it (last three):
        /// Out when even the farthest is behind the plane, On when only the nearest is.
        /// </summary>
        public static IntersectionType CheckIntersection(Plane plane, int octant, BoundingBox box)
        {
            float[] corners = { box.Min.X, box.Min.Y, box.Min.Z, box.Max.X, box.Max.Y, box.Max.Z };
            Vector3 near = new Vector3(corners[sOctantSelect[octant, 0]], corners[sOctantSelect[octant, 1]], corners[sOctantSelect[octant, 2]]);
            Vector3 far = new Vector3(corners[sOctantSelect[octant, 3]], corners[sOctantSelect[octant, 4]], corners[sOctantSelect[octant, 5]]);
            if (Vector3.Dot(plane.Normal, far) + plane.D < 0)
                return IntersectionType.Out;
            if (Vector3.Dot(plane.Normal, near) + plane.D < 0)
                return IntersectionType.On;
            return IntersectionType.In;
        }
    }
}
