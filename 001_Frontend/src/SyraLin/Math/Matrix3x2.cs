using System;

namespace SyraLin.Math {

    /// <summary>
    /// 2D affine transform of the UI for row vectors: (x, y) * M = (x*M11 + y*M21 + M31, x*M12 + y*M22 + M32).
    /// A * B applies A first, then B.
    /// </summary>
    [Serializable]
    public struct Matrix3x2 : IEquatable<Matrix3x2>
    {
        /// <summary>
        /// Written only by their initialisers and by ResetStatics.
        /// </summary>
        private static Matrix3x2 mIdentity = new Matrix3x2(1, 0, 0, 1, 0, 0);
        // A quarter turn the other way round: (x, y) becomes (y, -x).
        private static Matrix3x2 mRotation270deg = new Matrix3x2(0, -1, 1, 0, 0, 0);

        public float M11, M12;
        public float M21, M22;
        public float M31, M32;

        /// <summary>
        /// Matrix3x2 Constructor, row by row
        /// </summary>
        public Matrix3x2(float m11, float m12, float m21, float m22, float m31, float m32)
        {
            M11 = m11; M12 = m12;
            M21 = m21; M22 = m22;
            M31 = m31; M32 = m32;
        }

        public override string ToString()
        {
            return string.Format("[({0}, {1}) ({2}, {3}) ({4}, {5})]", M11, M12, M21, M22, M31, M32);
        }

        #region Properties
        public static Matrix3x2 Identity
        {
            get { return mIdentity; }
        }

        /// <summary>
        /// Rotation by 270 degrees
        /// </summary>
        public static Matrix3x2 Rotation270deg
        {
            get { return mRotation270deg; }
        }

        /// <summary>
        /// The translation row (M31, M32)
        /// </summary>
        public Vector2 TranslationVector
        {
            get { return new Vector2(M31, M32); }
            set
            {
                M31 = value.X;
                M32 = value.Y;
            }
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// Inverts this matrix in place
        /// </summary>
        public void Invert()
        {
            this = Invert(this);
        }
        #endregion

        #region Static Functions
        public static Matrix3x2 Translation(float x, float y)
        {
            return new Matrix3x2(1, 0, 0, 1, x, y);
        }

        /// <summary>
        /// Scale, then rotate by angle (radians), then translate
        /// </summary>
        public static Matrix3x2 Transformation(float scaleX, float scaleY, float angle, float offsetX, float offsetY)
        {
            float c = (float)System.Math.Cos(angle);
            float s = (float)System.Math.Sin(angle);
            return new Matrix3x2(scaleX * c, scaleX * s, -scaleY * s, scaleY * c, offsetX, offsetY);
        }

        /// <summary>
        /// Inverse transform. A singular matrix gives non-finite elements.
        /// </summary>
        public static Matrix3x2 Invert(Matrix3x2 m)
        {
            float inv = 1 / (m.M11 * m.M22 - m.M12 * m.M21);
            Matrix3x2 r;
            r.M11 = m.M22 * inv;
            r.M12 = -m.M12 * inv;
            r.M21 = -m.M21 * inv;
            r.M22 = m.M11 * inv;
            r.M31 = (m.M21 * m.M32 - m.M31 * m.M22) * inv;
            r.M32 = (m.M31 * m.M12 - m.M11 * m.M32) * inv;
            return r;
        }

        public static Vector2 TransformPoint(Matrix3x2 m, Vector2 point)
        {
            Vector2 r;
            r.X = point.X * m.M11 + point.Y * m.M21 + m.M31;
            r.Y = point.X * m.M12 + point.Y * m.M22 + m.M32;
            return r;
        }

        /// <summary>
        /// Axis aligned rectangle around the four transformed corners
        /// </summary>
        public static BoundingRect TransformRect(Matrix3x2 m, BoundingRect rect)
        {
            BoundingRect r = new BoundingRect(TransformPoint(m, rect.TopLeft));
            r.AddPoint(TransformPoint(m, rect.TopRight));
            r.AddPoint(TransformPoint(m, rect.BottomLeft));
            r.AddPoint(TransformPoint(m, rect.BottomRight));
            return r;
        }
        #endregion

        #region Contract implementation
        public bool Equals(Matrix3x2 other)
        {
            return M11 == other.M11 && M12 == other.M12 && M21 == other.M21 && M22 == other.M22 && M31 == other.M31 && M32 == other.M32;
        }

        public override bool Equals(object obj)
        {
            return (obj is Matrix3x2) ? Equals((Matrix3x2)obj) : false;
        }

        public override int GetHashCode()
        {
            return M11.GetHashCode() + M12.GetHashCode() + M21.GetHashCode() + M22.GetHashCode() + M31.GetHashCode() + M32.GetHashCode();
        }
        #endregion

        #region Operators
        public static bool operator ==(Matrix3x2 left, Matrix3x2 right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Matrix3x2 left, Matrix3x2 right)
        {
            return !left.Equals(right);
        }

        public static Matrix3x2 operator *(Matrix3x2 a, Matrix3x2 b)
        {
            Matrix3x2 r;
            r.M11 = a.M11 * b.M11 + a.M12 * b.M21;
            r.M12 = a.M11 * b.M12 + a.M12 * b.M22;
            r.M21 = a.M21 * b.M11 + a.M22 * b.M21;
            r.M22 = a.M21 * b.M12 + a.M22 * b.M22;
            r.M31 = a.M31 * b.M11 + a.M32 * b.M21 + b.M31;
            r.M32 = a.M31 * b.M12 + a.M32 * b.M22 + b.M32;
            return r;
        }
        #endregion

        #region Static State Reset
        /// <summary>
        /// Restores the static matrices to their initial values
        /// </summary>
        public static void ResetStatics()
        {
            mIdentity = new Matrix3x2(1, 0, 0, 1, 0, 0);
            mRotation270deg = new Matrix3x2(0, -1, 1, 0, 0, 0);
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
