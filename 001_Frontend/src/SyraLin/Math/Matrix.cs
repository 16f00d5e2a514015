using System;

namespace SyraLin.Math {

    /// <summary>
    /// Row-major 4x4 matrix for row vectors (v * M), left-handed as in Direct3D: the translation
    /// sits in the fourth row (M41..M43) and A * B applies A first, then B.
    /// </summary>
    [Serializable]
    public struct Matrix : IEquatable<Matrix>
    {
        /// <summary>
        /// Written only by its initialiser and by ResetStatics.
        /// </summary>
        private static Matrix mIdentity = new Matrix(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1);

        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        /// <summary>
        /// Matrix Constructor, row by row
        /// </summary>
        public Matrix(float m11, float m12, float m13, float m14,
                      float m21, float m22, float m23, float m24,
                      float m31, float m32, float m33, float m34,
                      float m41, float m42, float m43, float m44)
        {
            M11 = m11; M12 = m12; M13 = m13; M14 = m14;
            M21 = m21; M22 = m22; M23 = m23; M24 = m24;
            M31 = m31; M32 = m32; M33 = m33; M34 = m34;
            M41 = m41; M42 = m42; M43 = m43; M44 = m44;
        }

        public override string ToString()
        {
            return string.Format("[({0}, {1}, {2}, {3}) ({4}, {5}, {6}, {7}) ({8}, {9}, {10}, {11}) ({12}, {13}, {14}, {15})]",
                M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44);
        }

        #region Properties
        /// <summary>
        /// The identity matrix
        /// </summary>
        public static Matrix Identity
        {
            get { return mIdentity; }
        }

        /// <summary>
        /// The fourth row (the translation with M44)
        /// </summary>
        public Vector4 Row4
        {
            get { return new Vector4(M41, M42, M43, M44); }
        }

        /// <summary>
        /// The third column; dotted with (x, y, z, 1) it gives the transformed z
        /// </summary>
        public Vector4 Column3
        {
            get { return new Vector4(M13, M23, M33, M43); }
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// Sets this matrix to scale, then rotate, then translate
        /// </summary>
        public void SetScaleQuaternionTranslation(Vector3 scale, Quaternion rotation, Vector3 translation)
        {
            this = FromScaleQuaternionTranslation(scale, rotation, translation);
        }
        #endregion

        #region Static Functions
        public static Matrix FromTranslation(Vector3 translation)
        {
            return FromTranslation(translation.X, translation.Y, translation.Z);
        }

        public static Matrix FromTranslation(float x, float y, float z)
        {
            Matrix m = mIdentity;
            m.M41 = x;
            m.M42 = y;
            m.M43 = z;
            return m;
        }

        public static Matrix FromScale(float x, float y, float z)
        {
            Matrix m = mIdentity;
            m.M11 = x;
            m.M22 = y;
            m.M33 = z;
            return m;
        }

        public static Matrix FromScale(Vector3 scale)
        {
            return FromScale(scale.X, scale.Y, scale.Z);
        }

        public static Matrix FromScaling(Vector3 scale)
        {
            return FromScale(scale.X, scale.Y, scale.Z);
        }

        /// <summary>
        /// Rotation about the X axis; positive angles turn Y towards Z
        /// </summary>
        public static Matrix FromRotationX(float angle)
        {
            float c = (float)System.Math.Cos(angle);
            float s = (float)System.Math.Sin(angle);
            Matrix m = mIdentity;
            m.M22 = c; m.M23 = s;
            m.M32 = -s; m.M33 = c;
            return m;
        }

        /// <summary>
        /// Rotation about the Y axis; positive angles turn Z towards X
        /// </summary>
        public static Matrix FromRotationY(float angle)
        {
            float c = (float)System.Math.Cos(angle);
            float s = (float)System.Math.Sin(angle);
            Matrix m = mIdentity;
            m.M11 = c; m.M13 = -s;
            m.M31 = s; m.M33 = c;
            return m;
        }

        /// <summary>
        /// Rotation about the Z axis; positive angles turn X towards Y
        /// </summary>
        public static Matrix FromRotationZ(float angle)
        {
            float c = (float)System.Math.Cos(angle);
            float s = (float)System.Math.Sin(angle);
            Matrix m = mIdentity;
            m.M11 = c; m.M12 = s;
            m.M21 = -s; m.M22 = c;
            return m;
        }

        /// <summary>
        /// Rotation matrix of a unit quaternion; v * FromQuaternion(q) equals Vector3.Transform(v, q)
        /// </summary>
        public static Matrix FromQuaternion(Quaternion q)
        {
            float xx = q.X * q.X, yy = q.Y * q.Y, zz = q.Z * q.Z;
            float xy = q.X * q.Y, xz = q.X * q.Z, yz = q.Y * q.Z;
            float xw = q.X * q.W, yw = q.Y * q.W, zw = q.Z * q.W;
            Matrix m = mIdentity;
            m.M11 = 1 - 2 * (yy + zz); m.M12 = 2 * (xy + zw); m.M13 = 2 * (xz - yw);
            m.M21 = 2 * (xy - zw); m.M22 = 1 - 2 * (xx + zz); m.M23 = 2 * (yz + xw);
            m.M31 = 2 * (xz + yw); m.M32 = 2 * (yz - xw); m.M33 = 1 - 2 * (xx + yy);
            return m;
        }

        /// <summary>
        /// Euler angles in radians (x pitch, y yaw, z roll), applied roll, pitch, yaw as in Direct3D
        /// </summary>
        public static Matrix FromEuler(float x, float y, float z)
        {
            return FromRotationZ(z) * FromRotationX(x) * FromRotationY(y);
        }

        /// <summary>
        /// Inverse of EulerRotation.FromMatrix
        /// </summary>
        public static Matrix FromEulerRotation(EulerRotation rotation)
        {
            return FromEuler(rotation.X, rotation.Y, rotation.Z);
        }

        /// <summary>
        /// Scale, then rotate, then translate
        /// </summary>
        public static Matrix FromScaleQuaternionTranslation(Vector3 scale, Quaternion rotation, Vector3 translation)
        {
            Matrix m = FromQuaternion(rotation);
            m.M11 *= scale.X; m.M12 *= scale.X; m.M13 *= scale.X;
            m.M21 *= scale.Y; m.M22 *= scale.Y; m.M23 *= scale.Y;
            m.M31 *= scale.Z; m.M32 *= scale.Z; m.M33 *= scale.Z;
            m.M41 = translation.X; m.M42 = translation.Y; m.M43 = translation.Z;
            return m;
        }

        /// <summary>
        /// Rotation that turns the local X axis to the (unit) direction
        /// </summary>
        public static Matrix RotationXToDirection(Vector3 direction)
        {
            Vector3 reference = System.Math.Abs(direction.Y) > 0.999f ? Vector3.UnitZ : Vector3.UnitY;
            Vector3 z = Vector3.Cross(direction, reference).Normalized;
            return FromAxes(direction, Vector3.Cross(z, direction), z);
        }

        /// <summary>
        /// Rotation that turns the local Y axis to the (unit) direction
        /// </summary>
        public static Matrix RotationYToDirection(Vector3 direction)
        {
            Vector3 reference = System.Math.Abs(direction.Z) > 0.999f ? Vector3.UnitX : Vector3.UnitZ;
            Vector3 x = Vector3.Cross(direction, reference).Normalized;
            return FromAxes(x, direction, Vector3.Cross(x, direction));
        }

        /// <summary>
        /// Rotation that turns the local Z axis to the (unit) direction, keeping Y towards Y
        /// </summary>
        public static Matrix RotationZToDirection(Vector3 direction)
        {
            return RotationZToDirection(direction, Vector3.UnitY);
        }

        /// <summary>
        /// Rotation that turns the local Z axis to the (unit) direction, keeping Y towards up
        /// </summary>
        public static Matrix RotationZToDirection(Vector3 direction, Vector3 up)
        {
            Vector3 cross = Vector3.Cross(up, direction);
            // Looking along up itself leaves no side axis; fall back to X.
            Vector3 x = cross.LengthSquared() < 1e-12f ? Vector3.UnitX : cross.Normalized;
            return FromAxes(x, Vector3.Cross(direction, x), direction);
        }

        private static Matrix FromAxes(Vector3 x, Vector3 y, Vector3 z)
        {
            return new Matrix(x.X, x.Y, x.Z, 0, y.X, y.Y, y.Z, 0, z.X, z.Y, z.Z, 0, 0, 0, 0, 1);
        }

        /// <summary>
        /// Left-handed view matrix looking from eye at target
        /// </summary>
        public static Matrix LookAtLH(Vector3 eye, Vector3 target, Vector3 up)
        {
            Vector3 zaxis = (target - eye).Normalized;
            Vector3 xaxis = Vector3.Cross(up, zaxis).Normalized;
            Vector3 yaxis = Vector3.Cross(zaxis, xaxis);
            return new Matrix(
                xaxis.X, yaxis.X, zaxis.X, 0,
                xaxis.Y, yaxis.Y, zaxis.Y, 0,
                xaxis.Z, yaxis.Z, zaxis.Z, 0,
                -Vector3.Dot(xaxis, eye), -Vector3.Dot(yaxis, eye), -Vector3.Dot(zaxis, eye), 1);
        }

        /// <summary>
        /// Left-handed perspective projection; depth maps to 0 (near) .. 1 (far)
        /// </summary>
        public static Matrix PerspectiveFovLH(float fovY, float aspect, float zNear, float zFar)
        {
            float yScale = (float)(1.0 / System.Math.Tan(fovY * 0.5));
            float xScale = yScale / aspect;
            float q = zFar / (zFar - zNear);
            return new Matrix(
                xScale, 0, 0, 0,
                0, yScale, 0, 0,
                0, 0, q, 1,
                0, 0, -q * zNear, 0);
        }

        /// <summary>
        /// Left-handed orthographic projection of the box left..right, bottom..top; depth maps to 0 .. 1
        /// </summary>
        public static Matrix OrthoOffCenterLH(float left, float right, float bottom, float top, float zNear, float zFar)
        {
            return new Matrix(
                2 / (right - left), 0, 0, 0,
                0, 2 / (top - bottom), 0, 0,
                0, 0, 1 / (zFar - zNear), 0,
                (left + right) / (left - right), (top + bottom) / (bottom - top), zNear / (zNear - zFar), 1);
        }

        /// <summary>
        /// Scales every element
        /// </summary>
        public static Matrix Multiply(Matrix m, float scalar)
        {
            return new Matrix(
                m.M11 * scalar, m.M12 * scalar, m.M13 * scalar, m.M14 * scalar,
                m.M21 * scalar, m.M22 * scalar, m.M23 * scalar, m.M24 * scalar,
                m.M31 * scalar, m.M32 * scalar, m.M33 * scalar, m.M34 * scalar,
                m.M41 * scalar, m.M42 * scalar, m.M43 * scalar, m.M44 * scalar);
        }

        /// <summary>
        /// Matrix product; left is applied first
        /// </summary>
        public static Matrix Multiply(Matrix a, Matrix b)
        {
            Matrix r;
            r.M11 = a.M11 * b.M11 + a.M12 * b.M21 + a.M13 * b.M31 + a.M14 * b.M41;
            r.M12 = a.M11 * b.M12 + a.M12 * b.M22 + a.M13 * b.M32 + a.M14 * b.M42;
            r.M13 = a.M11 * b.M13 + a.M12 * b.M23 + a.M13 * b.M33 + a.M14 * b.M43;
            r.M14 = a.M11 * b.M14 + a.M12 * b.M24 + a.M13 * b.M34 + a.M14 * b.M44;
            r.M21 = a.M21 * b.M11 + a.M22 * b.M21 + a.M23 * b.M31 + a.M24 * b.M41;
            r.M22 = a.M21 * b.M12 + a.M22 * b.M22 + a.M23 * b.M32 + a.M24 * b.M42;
            r.M23 = a.M21 * b.M13 + a.M22 * b.M23 + a.M23 * b.M33 + a.M24 * b.M43;
            r.M24 = a.M21 * b.M14 + a.M22 * b.M24 + a.M23 * b.M34 + a.M24 * b.M44;
            r.M31 = a.M31 * b.M11 + a.M32 * b.M21 + a.M33 * b.M31 + a.M34 * b.M41;
            r.M32 = a.M31 * b.M12 + a.M32 * b.M22 + a.M33 * b.M32 + a.M34 * b.M42;
            r.M33 = a.M31 * b.M13 + a.M32 * b.M23 + a.M33 * b.M33 + a.M34 * b.M43;
            r.M34 = a.M31 * b.M14 + a.M32 * b.M24 + a.M33 * b.M34 + a.M34 * b.M44;
            r.M41 = a.M41 * b.M11 + a.M42 * b.M21 + a.M43 * b.M31 + a.M44 * b.M41;
            r.M42 = a.M41 * b.M12 + a.M42 * b.M22 + a.M43 * b.M32 + a.M44 * b.M42;
            r.M43 = a.M41 * b.M13 + a.M42 * b.M23 + a.M43 * b.M33 + a.M44 * b.M43;
            r.M44 = a.M41 * b.M14 + a.M42 * b.M24 + a.M43 * b.M34 + a.M44 * b.M44;
            return r;
        }

        /// <summary>
        /// General inverse by cofactors. A singular matrix gives non-finite elements.
        /// </summary>
        public static Matrix Inverse(Matrix m)
        {
            float s0 = m.M11 * m.M22 - m.M21 * m.M12;
            float s1 = m.M11 * m.M23 - m.M21 * m.M13;
            float s2 = m.M11 * m.M24 - m.M21 * m.M14;
            float s3 = m.M12 * m.M23 - m.M22 * m.M13;
            float s4 = m.M12 * m.M24 - m.M22 * m.M14;
            float s5 = m.M13 * m.M24 - m.M23 * m.M14;
            float c5 = m.M33 * m.M44 - m.M43 * m.M34;
            float c4 = m.M32 * m.M44 - m.M42 * m.M34;
            float c3 = m.M32 * m.M43 - m.M42 * m.M33;
            float c2 = m.M31 * m.M44 - m.M41 * m.M34;
            float c1 = m.M31 * m.M43 - m.M41 * m.M33;
            float c0 = m.M31 * m.M42 - m.M41 * m.M32;
            float det = s0 * c5 - s1 * c4 + s2 * c3 + s3 * c2 - s4 * c1 + s5 * c0;
            float inv = 1 / det;
            Matrix r;
            r.M11 = (m.M22 * c5 - m.M23 * c4 + m.M24 * c3) * inv;
            r.M12 = (-m.M12 * c5 + m.M13 * c4 - m.M14 * c3) * inv;
            r.M13 = (m.M42 * s5 - m.M43 * s4 + m.M44 * s3) * inv;
            r.M14 = (-m.M32 * s5 + m.M33 * s4 - m.M34 * s3) * inv;
            r.M21 = (-m.M21 * c5 + m.M23 * c2 - m.M24 * c1) * inv;
            r.M22 = (m.M11 * c5 - m.M13 * c2 + m.M14 * c1) * inv;
            r.M23 = (-m.M41 * s5 + m.M43 * s2 - m.M44 * s1) * inv;
            r.M24 = (m.M31 * s5 - m.M33 * s2 + m.M34 * s1) * inv;
            r.M31 = (m.M21 * c4 - m.M22 * c2 + m.M24 * c0) * inv;
            r.M32 = (-m.M11 * c4 + m.M12 * c2 - m.M14 * c0) * inv;
            r.M33 = (m.M41 * s4 - m.M42 * s2 + m.M44 * s0) * inv;
            r.M34 = (-m.M31 * s4 + m.M32 * s2 - m.M34 * s0) * inv;
            r.M41 = (-m.M21 * c3 + m.M22 * c1 - m.M23 * c0) * inv;
            r.M42 = (m.M11 * c3 - m.M12 * c1 + m.M13 * c0) * inv;
            r.M43 = (-m.M41 * s3 + m.M42 * s1 - m.M43 * s0) * inv;
            r.M44 = (m.M31 * s3 - m.M32 * s1 + m.M33 * s0) * inv;
            return r;
        }

        /// <summary>
        /// Splits a scale-rotate-translate matrix into its parts. The scales are the lengths of the
        /// first three rows; a mirrored matrix gets a negative X scale.
        /// </summary>
        public static void Decompose(Matrix m, out Vector3 scale, out Quaternion rotation, out Vector3 translation)
        {
            translation = new Vector3(m.M41, m.M42, m.M43);
            Vector3 row1 = new Vector3(m.M11, m.M12, m.M13);
            Vector3 row2 = new Vector3(m.M21, m.M22, m.M23);
            Vector3 row3 = new Vector3(m.M31, m.M32, m.M33);
            scale = new Vector3(row1.Length(), row2.Length(), row3.Length());
            if (Vector3.Dot(Vector3.Cross(row1, row2), row3) < 0)
                scale.X = -scale.X;
            if (scale.X == 0 || scale.Y == 0 || scale.Z == 0)
            {
                rotation = Quaternion.Identity;
                return;
            }
            row1 = row1 / scale.X;
            row2 = row2 / scale.Y;
            row3 = row3 / scale.Z;
            rotation = Quaternion.FromMatrix(FromAxes(row1, row2, row3));
        }
        #endregion

        #region Contract implementation
        public bool Equals(Matrix other)
        {
            return M11 == other.M11 && M12 == other.M12 && M13 == other.M13 && M14 == other.M14 &&
                   M21 == other.M21 && M22 == other.M22 && M23 == other.M23 && M24 == other.M24 &&
                   M31 == other.M31 && M32 == other.M32 && M33 == other.M33 && M34 == other.M34 &&
                   M41 == other.M41 && M42 == other.M42 && M43 == other.M43 && M44 == other.M44;
        }

        public override bool Equals(object obj)
        {
            return (obj is Matrix) ? Equals((Matrix)obj) : false;
        }

        public override int GetHashCode()
        {
            return M11.GetHashCode() + M22.GetHashCode() + M33.GetHashCode() + M44.GetHashCode() +
                   M41.GetHashCode() + M42.GetHashCode() + M43.GetHashCode();
        }
        #endregion

        #region Operators
        public static bool operator ==(Matrix left, Matrix right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Matrix left, Matrix right)
        {
            return !left.Equals(right);
        }

        public static Matrix operator *(Matrix left, Matrix right)
        {
            return Multiply(left, right);
        }

        /// <summary>
        /// Lifts a 2D affine transform into the XY plane (lossless, so implicit)
        /// </summary>
        public static implicit operator Matrix(Matrix3x2 m)
        {
            return new Matrix(
                m.M11, m.M12, 0, 0,
                m.M21, m.M22, 0, 0,
                0, 0, 1, 0,
                m.M31, m.M32, 0, 1);
        }
        #endregion

        #region Static State Reset
        /// <summary>
        /// Restores the identity matrix
        /// </summary>
        public static void ResetStatics()
        {
            mIdentity = new Matrix(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1);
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
