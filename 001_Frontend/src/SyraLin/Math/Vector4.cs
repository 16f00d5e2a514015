using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;

namespace SyraLin.Math {

    /// <summary>
    /// Struct representing a 4D vector; the UI also uses it as an RGBA colour with 0..1 channels
    /// </summary>
    [Serializable]
    [DefaultMember("Item")]
    public struct Vector4 : IEquatable<Vector4>
    {
        /// <summary>
        /// These fields are written only by their initialisers and by ResetStatics.
        /// </summary>
        private static Vector4 mZero = new Vector4(0, 0, 0, 0);
        private static Vector4 mOne = new Vector4(1, 1, 1, 1);

        /// <summary>
        /// Vector4 Constructor
        /// </summary>
        public Vector4(float x, float y, float z, float w)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
            this.W = w;
        }

        /// <summary>
        /// Vector4 Constructor from a Vector3 and a W component
        /// </summary>
        public Vector4(Vector3 vector, float w)
        {
            this.X = vector.X;
            this.Y = vector.Y;
            this.Z = vector.Z;
            this.W = w;
        }

        /// <summary>
        /// Vector4 Constructor from a Vector2 and the Z and W components
        /// </summary>
        public Vector4(Vector2 vector, float z, float w)
        {
            this.X = vector.X;
            this.Y = vector.Y;
            this.Z = z;
            this.W = w;
        }

        public override string ToString()
        {
            return ToString(null);
        }

        public string ToString(string format)
        {
            return string.Format("({0}, {1}, {2}, {3})", X.ToString(format), Y.ToString(format), Z.ToString(format), W.ToString(format));
        }

        /// <summary>
        /// X component (red)
        /// </summary>
        public float X;

        /// <summary>
        /// Y component (green)
        /// </summary>
        public float Y;

        /// <summary>
        /// Z component (blue)
        /// </summary>
        public float Z;

        /// <summary>
        /// W component (alpha)
        /// </summary>
        public float W;

        #region Properties
        /// <summary>
        /// Vector4 with all components 0
        /// </summary>
        public static Vector4 Zero
        {
            get { return mZero; }
        }

        /// <summary>
        /// Vector4 with all components 1 (opaque white as a colour)
        /// </summary>
        public static Vector4 One
        {
            get { return mOne; }
        }

        /// <summary>
        /// Returns a normalized vector from the original vector (all four components)
        /// </summary>
        public Vector4 Normalized
        {
            get
            {
                float length = (float)System.Math.Sqrt(LengthSquared());
                // As in Vector3, a zero-length vector cannot be normalized.
                if (length == 0)
                {
                    throw new InvalidOperationException("Error: can not normalize vector, the vector length is zero.");
                }
                return this / length;
            }
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// Returns the length squared
        /// </summary>
        public float LengthSquared()
        {
            return X * X + Y * Y + Z * Z + W * W;
        }
        #endregion

        #region Static Functions
        /// <summary>
        /// Linear interpolation v = v1 + amount * (v2 - v1); the amount is not clamped
        /// </summary>
        public static Vector4 Lerp(Vector4 value1, Vector4 value2, float amount)
        {
            Vector4 lerp;
            lerp.X = value1.X + amount * (value2.X - value1.X);
            lerp.Y = value1.Y + amount * (value2.Y - value1.Y);
            lerp.Z = value1.Z + amount * (value2.Z - value1.Z);
            lerp.W = value1.W + amount * (value2.W - value1.W);
            return lerp;
        }

        /// <summary>
        /// Row vector times matrix, v * M, all four components
        /// </summary>
        public static Vector4 Transform(Vector4 vector, Matrix matrix)
        {
            Vector4 transformed;
            transformed.X = vector.X * matrix.M11 + vector.Y * matrix.M21 + vector.Z * matrix.M31 + vector.W * matrix.M41;
            transformed.Y = vector.X * matrix.M12 + vector.Y * matrix.M22 + vector.Z * matrix.M32 + vector.W * matrix.M42;
            transformed.Z = vector.X * matrix.M13 + vector.Y * matrix.M23 + vector.Z * matrix.M33 + vector.W * matrix.M43;
            transformed.W = vector.X * matrix.M14 + vector.Y * matrix.M24 + vector.Z * matrix.M34 + vector.W * matrix.M44;
            return transformed;
        }
        #endregion

        #region Contract implementation
        public bool Equals(Vector4 other)
        {
            return X == other.X && Y == other.Y && Z == other.Z && W == other.W;
        }

        public override bool Equals(object obj)
        {
            return (obj is Vector4) ? Equals((Vector4)obj) : false;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() + Y.GetHashCode() + Z.GetHashCode() + W.GetHashCode();
        }
        #endregion

        #region Operators
        public static bool operator ==(Vector4 left, Vector4 right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Vector4 left, Vector4 right)
        {
            return !left.Equals(right);
        }

        public static Vector4 operator +(Vector4 left, Vector4 right)
        {
            return new Vector4(left.X + right.X, left.Y + right.Y, left.Z + right.Z, left.W + right.W);
        }

        public static Vector4 operator -(Vector4 left, Vector4 right)
        {
            return new Vector4(left.X - right.X, left.Y - right.Y, left.Z - right.Z, left.W - right.W);
        }

        /// <summary>
        /// Component wise multiplication (colour modulation)
        /// </summary>
        public static Vector4 operator *(Vector4 left, Vector4 right)
        {
            return new Vector4(left.X * right.X, left.Y * right.Y, left.Z * right.Z, left.W * right.W);
        }

        public static Vector4 operator *(Vector4 left, float right)
        {
            return new Vector4(left.X * right, left.Y * right, left.Z * right, left.W * right);
        }

        public static Vector4 operator /(Vector4 left, float right)
        {
            float one_over_val = 1 / right;
            return left * one_over_val;
        }
        #endregion

        #region Swizzle
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [Browsable(false)]
        public Vector2 XY
        {
            get { return new Vector2(X, Y); }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [Browsable(false)]
        public Vector2 ZW
        {
            get { return new Vector2(Z, W); }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [Browsable(false)]
        public Vector3 XYZ
        {
            get { return new Vector3(X, Y, Z); }
        }
        #endregion

        #region Static State Reset
        /// <summary>
        /// Restores all static vectors to their initial values
        /// </summary>
        public static void ResetStatics()
        {
            mZero = new Vector4(0, 0, 0, 0);
            mOne = new Vector4(1, 1, 1, 1);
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
