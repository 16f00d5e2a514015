using System;

namespace SyraLin.Math {

    /// <summary>
    /// Plane of the points p with Dot(Normal, p) + D = 0; points with a positive value lie in front.
    /// </summary>
    [Serializable]
    public struct Plane : IEquatable<Plane>
    {
        private const float Epsilon = 1e-6f;

        public Vector3 Normal;

        public float D;

        /// <summary>
        /// Plane Constructor from a normal and the distance term
        /// </summary>
        public Plane(Vector3 normal, float d)
        {
            Normal = normal;
            D = d;
        }

        /// <summary>
        /// Plane through three points; the normal is Cross(p2 - p1, p3 - p1), normalized
        /// </summary>
        public Plane(Vector3 p1, Vector3 p2, Vector3 p3)
        {
            Normal = Vector3.Cross(p2 - p1, p3 - p1).Normalized;
            D = -Vector3.Dot(Normal, p1);
        }

        public override string ToString()
        {
            return string.Format("Normal:{0}, D:{1}", Normal, D);
        }

        #region Properties
        /// <summary>
        /// Octant of the normal: 4 if X, 2 if Y and 1 if Z is negative. It picks the box corners
        /// nearest to and farthest from the plane (FullIntersection).
        /// </summary>
        public int Octant
        {
            get { return (Normal.X < 0 ? 4 : 0) | (Normal.Y < 0 ? 2 : 0) | (Normal.Z < 0 ? 1 : 0); }
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// Intersection of the ray with the plane; only points at or ahead of the origin count
        /// </summary>
        public PlaneIntersection IntersectsRay(Ray ray, out Vector3 point)
        {
            float denominator = Vector3.Dot(Normal, ray.Direction);
            float distance = Vector3.Dot(Normal, ray.Origin) + D;
            if (System.Math.Abs(denominator) < Epsilon)
            {
                point = ray.Origin;
                return System.Math.Abs(distance) < Epsilon ? PlaneIntersection.IN_PLANE : PlaneIntersection.PARALLEL;
            }
            float t = -distance / denominator;
            if (t < 0)
            {
                point = Vector3.Zero;
                return PlaneIntersection.NOT_INTERSECT;
            }
            point = ray.Origin + ray.Direction * t;
            return PlaneIntersection.INTERSECT;
        }
        #endregion

        #region Static Functions
        /// <summary>
        /// Scales normal and D so that the normal has unit length
        /// </summary>
        public static Plane Normalize(Plane plane)
        {
            float length = plane.Normal.Length();
            if (length == 0)
                return plane;
            float inv = 1 / length;
            return new Plane(plane.Normal * inv, plane.D * inv);
        }

        /// <summary>
        /// Side of the plane the point lies on; INSIDE means on the plane itself
        /// </summary>
        public static PointPlanePosition Position(Plane plane, Vector3 point)
        {
            float distance = Vector3.Dot(plane.Normal, point) + plane.D;
            if (distance > Epsilon)
                return PointPlanePosition.FRONT;
            if (distance < -Epsilon)
                return PointPlanePosition.BACK;
            return PointPlanePosition.INSIDE;
        }
        #endregion

        #region Contract implementation
        public bool Equals(Plane other)
        {
            return Normal == other.Normal && D == other.D;
        }

        public override bool Equals(object obj)
        {
            return (obj is Plane) ? Equals((Plane)obj) : false;
        }

        public override int GetHashCode()
        {
            return Normal.GetHashCode() + D.GetHashCode();
        }
        #endregion

        #region Operators
        public static bool operator ==(Plane left, Plane right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Plane left, Plane right)
        {
            return !left.Equals(right);
        }
        #endregion

        #region Static State Reset
        // Plane has no static state, so the version change hooks have nothing to do.
        internal static void VersionChangeReset()
        {
        }

        internal static void VersionChangeRestart()
        {
        }

        internal static void VersionChangeInit()
        {
        }
        #endregion
    }
}
