using System;

namespace SyraLin.Math {

    /// <summary>
    /// Rotation quaternion (X, Y, Z vector part, W scalar part). The product is the Hamilton
    /// product, so Vector3.Transform(v, a * b) rotates by b first, then by a.
    /// </summary>
    [Serializable]
    public struct Quaternion : IEquatable<Quaternion>
    {
        /// <summary>
        /// Written only by its initialiser and by ResetStatics.
        /// </summary>
        private static Quaternion mIdentity = new Quaternion(0, 0, 0, 1);

        public float X;
        public float Y;
        public float Z;
        public float W;

        /// <summary>
        /// Quaternion Constructor
        /// </summary>
        public Quaternion(float x, float y, float z, float w)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
            this.W = w;
        }

        public override string ToString()
        {
            return string.Format("({0}, {1}, {2}, {3})", X, Y, Z, W);
        }

        #region Properties
        /// <summary>
        /// The rotation that leaves every vector unchanged
        /// </summary>
        public static Quaternion Identity
        {
            get { return mIdentity; }
        }

        /// <summary>
        /// The quaternion scaled to unit length; a zero quaternion gives Identity
        /// </summary>
        public Quaternion Normalized
        {
            get
            {
                float length = Length();
                if (length == 0)
                    return mIdentity;
                float inv = 1 / length;
                return new Quaternion(X * inv, Y * inv, Z * inv, W * inv);
            }
        }
        #endregion

        #region Public Functions
        public float Length()
        {
            return (float)System.Math.Sqrt(X * X + Y * Y + Z * Z + W * W);
        }
        #endregion

        #region Static Functions
        /// <summary>
        /// Rotation by angle (radians) about the unit axis; matches Matrix.FromRotationX/Y/Z for the unit axes
        /// </summary>
        public static Quaternion FromAxisAngle(Vector3 axis, float angle)
        {
            float half = angle * 0.5f;
            float s = (float)System.Math.Sin(half);
            return new Quaternion(axis.X * s, axis.Y * s, axis.Z * s, (float)System.Math.Cos(half));
        }

        public static Quaternion FromRotationX(float angle)
        {
            return FromAxisAngle(Vector3.UnitX, angle);
        }

        public static Quaternion FromRotationY(float angle)
        {
            return FromAxisAngle(Vector3.UnitY, angle);
        }

        /// <summary>
        /// Rotation part of a matrix whose first three rows are orthonormal (inverse of Matrix.FromQuaternion)
        /// </summary>
        public static Quaternion FromMatrix(Matrix m)
        {
            Quaternion q;
            float trace = m.M11 + m.M22 + m.M33;
            // The largest of w, x, y, z is computed from the diagonal first to keep the division stable.
            if (trace > 0)
            {
                float s = (float)System.Math.Sqrt(trace + 1) * 2;
                q.W = 0.25f * s;
                q.X = (m.M23 - m.M32) / s;
                q.Y = (m.M31 - m.M13) / s;
                q.Z = (m.M12 - m.M21) / s;
            }
            else if (m.M11 > m.M22 && m.M11 > m.M33)
            {
                float s = (float)System.Math.Sqrt(1 + m.M11 - m.M22 - m.M33) * 2;
                q.W = (m.M23 - m.M32) / s;
                q.X = 0.25f * s;
                q.Y = (m.M12 + m.M21) / s;
                q.Z = (m.M13 + m.M31) / s;
            }
            else if (m.M22 > m.M33)
            {
                float s = (float)System.Math.Sqrt(1 + m.M22 - m.M11 - m.M33) * 2;
                q.W = (m.M31 - m.M13) / s;
                q.X = (m.M12 + m.M21) / s;
                q.Y = 0.25f * s;
                q.Z = (m.M23 + m.M32) / s;
            }
            else
            {
                float s = (float)System.Math.Sqrt(1 + m.M33 - m.M11 - m.M22) * 2;
                q.W = (m.M12 - m.M21) / s;
                q.X = (m.M13 + m.M31) / s;
                q.Y = (m.M23 + m.M32) / s;
                q.Z = 0.25f * s;
            }
            return q;
        }

        /// <summary>
        /// Shortest rotation that turns the unit vector from into the unit vector to
        /// </summary>
        public static Quaternion FromTwoNormalizedVectors(Vector3 from, Vector3 to)
        {
            float dot = Vector3.Dot(from, to);
            if (dot < -0.999999f)
            {
                // Opposite vectors: half a turn about any axis perpendicular to from.
                Vector3 axis = Vector3.Cross(Vector3.UnitX, from);
                if (axis.LengthSquared() < 1e-12f)
                    axis = Vector3.Cross(Vector3.UnitY, from);
                return FromAxisAngle(axis.Normalized, (float)System.Math.PI);
            }
            Vector3 cross = Vector3.Cross(from, to);
            return new Quaternion(cross.X, cross.Y, cross.Z, 1 + dot).Normalized;
        }

        /// <summary>
        /// The inverse rotation (conjugate divided by the squared length)
        /// </summary>
        public static Quaternion Inverse(Quaternion q)
        {
            float lengthSq = q.X * q.X + q.Y * q.Y + q.Z * q.Z + q.W * q.W;
            float inv = lengthSq != 0 ? 1 / lengthSq : 0;
            return new Quaternion(-q.X * inv, -q.Y * inv, -q.Z * inv, q.W * inv);
        }

        /// <summary>
        /// Component wise linear interpolation, not normalized (callers step with it and
        /// normalize the result themselves); the amount is not clamped
        /// </summary>
        public static Quaternion Lerp(Quaternion q1, Quaternion q2, float amount)
        {
            return new Quaternion(q1.X + amount * (q2.X - q1.X), q1.Y + amount * (q2.Y - q1.Y),
                q1.Z + amount * (q2.Z - q1.Z), q1.W + amount * (q2.W - q1.W));
        }
        #endregion

        #region Contract implementation
        public bool Equals(Quaternion other)
        {
            return X == other.X && Y == other.Y && Z == other.Z && W == other.W;
        }

        public override bool Equals(object obj)
        {
            return (obj is Quaternion) ? Equals((Quaternion)obj) : false;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() + Y.GetHashCode() + Z.GetHashCode() + W.GetHashCode();
        }
        #endregion

        #region Operators
        public static bool operator ==(Quaternion left, Quaternion right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Quaternion left, Quaternion right)
        {
            return !left.Equals(right);
        }

        /// <summary>
        /// Component wise sum (used when blending)
        /// </summary>
        public static Quaternion operator +(Quaternion left, Quaternion right)
        {
            return new Quaternion(left.X + right.X, left.Y + right.Y, left.Z + right.Z, left.W + right.W);
        }

        /// <summary>
        /// Component wise difference (used when blending)
        /// </summary>
        public static Quaternion operator -(Quaternion left, Quaternion right)
        {
            return new Quaternion(left.X - right.X, left.Y - right.Y, left.Z - right.Z, left.W - right.W);
        }

        /// <summary>
        /// Hamilton product
        /// </summary>
        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            Quaternion r;
            r.W = a.W * b.W - a.X * b.X - a.Y * b.Y - a.Z * b.Z;
            r.X = a.W * b.X + a.X * b.W + a.Y * b.Z - a.Z * b.Y;
            r.Y = a.W * b.Y - a.X * b.Z + a.Y * b.W + a.Z * b.X;
            r.Z = a.W * b.Z + a.X * b.Y - a.Y * b.X + a.Z * b.W;
            return r;
        }
        #endregion

        #region Static State Reset
        /// <summary>
        /// Restores the identity quaternion
        /// </summary>
        public static void ResetStatics()
        {
            mIdentity = new Quaternion(0, 0, 0, 1);
        }

        internal static void VersionChangeReset()
        {
            ResetStatics();
        }

        internal static void VersionChangeRestart()
        {
            ResetStatics();
        }

        internal static void VersionChangeInit()
        {
            ResetStatics();
        }
        #endregion
    }
}
