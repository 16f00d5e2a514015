using System;
using System.Reflection;

namespace SyraLin.Math {

    /// <summary>
    /// Struct representing a 2D vector
    /// </summary>
    [Serializable]
    [DefaultMember("Item")]
    public struct Vector2 : IEquatable<Vector2>
    {
        /// <summary>
        /// These fields are written only by their initialisers and by ResetStatics. The public
        /// properties hand out copies.
        /// </summary>
        private static Vector2 mZero = new Vector2(0, 0);
        private static Vector2 mOne = new Vector2(1, 1);
        private static Vector2 mMaxValue = new Vector2(float.MaxValue, float.MaxValue);
        private static Vector2 mMinValue = new Vector2(float.MinValue, float.MinValue);

        /// <summary>
        /// Vector2 Constructor
        /// </summary>
        /// <param name="x">X component</param>
        /// <param name="y">Y component</param>
        public Vector2(float x, float y)
        {
            this.X = x;
            this.Y = y;
        }

        /// <summary>
        /// Vector2 string representation
        /// </summary>
        public override string ToString()
        {
            return ToString(null);
        }

        /// <summary>
        /// Vector2 specific format string representation
        /// </summary>
        public string ToString(string format)
        {
            return string.Format("({0}, {1})", X.ToString(format), Y.ToString(format));
        }

        /// <summary>
        /// X component
        /// </summary>
        public float X;

        /// <summary>
        /// Y component
        /// </summary>
        public float Y;

        #region Properties

        /// <summary>
        /// Vector2 with both components 0
        /// </summary>
        public static Vector2 Zero
        {
            get { return mZero; }
        }

        /// <summary>
        /// Vector2 with both components 1
        /// </summary>
        public static Vector2 One
        {
            get { return mOne; }
        }

        /// <summary>
        /// Vector2 holding the maximum float in both components
        /// </summary>
        public static Vector2 MaxValue
        {
            get { return mMaxValue; }
        }

        /// <summary>
        /// Vector2 holding the minimum float in both components
        /// </summary>
        public static Vector2 MinValue
        {
            get { return mMinValue; }
        }

        /// <summary>
        /// Returns a normalized vector from the original vector
        /// </summary>
        public Vector2 Normalized
        {
            get
            {
                float length = this.Length();
                // As in Vector3, a zero-length vector cannot be normalized.
                if (length != 0)
                {
                    float one_over_length = 1 / length;
                    Vector2 r;
                    r.X = this.X * one_over_length;
                    r.Y = this.Y * one_over_length;
                    return r;
                }
                else
                {
                    throw new InvalidOperationException("Error: can not normalize vector, the vector length is zero.");
                }
            }
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// Returns the length of the vector
        /// </summary>
        public float Length()
        {
            return (float)System.Math.Sqrt(X * X + Y * Y);
        }
        #endregion

        #region Static Functions
        /// <summary>
        /// Computes the distance between the two vectors
        /// </summary>
        public static float Distance(Vector2 left, Vector2 right)
        {
            return (float)System.Math.Sqrt(DistanceSquared(left, right));
        }

        /// <summary>
        /// Distance squared between the two vectors
        /// </summary>
        public static float DistanceSquared(Vector2 left, Vector2 right)
        {
            float dif_x = left.X - right.X;
            float dif_y = left.Y - right.Y;
            return dif_x * dif_x + dif_y * dif_y;
        }

        /// <summary>
        /// Component wise minimum of the two vectors
        /// </summary>
        public static Vector2 Min(Vector2 value1, Vector2 value2)
        {
            Vector2 min;
            min.X = System.Math.Min(value1.X, value2.X);
            min.Y = System.Math.Min(value1.Y, value2.Y);
            return min;
        }

        /// <summary>
        /// Component wise maximum of the two vectors
        /// </summary>
        public static Vector2 Max(Vector2 value1, Vector2 value2)
        {
            Vector2 max;
            max.X = System.Math.Max(value1.X, value2.X);
            max.Y = System.Math.Max(value1.Y, value2.Y);
            return max;
        }

        /// <summary>
        /// Linear interpolation v = v1 + amount * (v2 - v1); the amount is not clamped
        /// </summary>
        public static Vector2 Lerp(Vector2 value1, Vector2 value2, float amount)
        {
            Vector2 lerp;
            lerp.X = value1.X + amount * (value2.X - value1.X);
            lerp.Y = value1.Y + amount * (value2.Y - value1.Y);
            return lerp;
        }

        /// <summary>
        /// Transforms the point by the matrix (row vector, z = 0, w = 1, so the translation row applies)
        /// </summary>
        public static Vector2 Transform(Vector2 vector, Matrix matrix)
        {
            Vector2 transformed;
            transformed.X = vector.X * matrix.M11 + vector.Y * matrix.M21 + matrix.M41;
            transformed.Y = vector.X * matrix.M12 + vector.Y * matrix.M22 + matrix.M42;
            return transformed;
        }
        #endregion

        #region Contract implementation
        /// <summary>
        /// Exact component comparison
        /// </summary>
        public bool Equals(Vector2 other)
        {
            return X == other.X && Y == other.Y;
        }

        public override bool Equals(object obj)
        {
            return (obj is Vector2) ? Equals((Vector2)obj) : false;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() + Y.GetHashCode();
        }
        #endregion

        #region Operators
        public static bool operator ==(Vector2 left, Vector2 right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Vector2 left, Vector2 right)
        {
            return !left.Equals(right);
        }

        public static Vector2 operator +(Vector2 left, Vector2 right)
        {
            return new Vector2(left.X + right.X, left.Y + right.Y);
        }

        public static Vector2 operator -(Vector2 left, Vector2 right)
        {
            return new Vector2(left.X - right.X, left.Y - right.Y);
        }

        /// <summary>
        /// Component wise multiplication, as in Vector3
        /// </summary>
        public static Vector2 operator *(Vector2 left, Vector2 right)
        {
            return new Vector2(left.X * right.X, left.Y * right.Y);
        }

        public static Vector2 operator *(Vector2 left, float right)
        {
            return new Vector2(left.X * right, left.Y * right);
        }

        public static Vector2 operator *(float left, Vector2 right)
        {
            return new Vector2(right.X * left, right.Y * left);
        }

        /// <summary>
        /// Component wise division
        /// </summary>
        public static Vector2 operator /(Vector2 left, Vector2 right)
        {
            return new Vector2(left.X / right.X, left.Y / right.Y);
        }

        public static Vector2 operator /(Vector2 left, float right)
        {
            float one_over_val = 1 / right;
            return new Vector2(left.X * one_over_val, left.Y * one_over_val);
        }
        #endregion

        #region Static State Reset
        /// <summary>
        /// Restores all static vectors to their initial values
        /// </summary>
        public static void ResetStatics()
        {
            // These values must stay identical to the field initialisers at the top of the struct.
            mZero = new Vector2(0, 0);
            mOne = new Vector2(1, 1);
            mMaxValue = new Vector2(float.MaxValue, float.MaxValue);
            mMinValue = new Vector2(float.MinValue, float.MinValue);
        }

        /// <summary>
        /// Version change: puts the static vectors back to their initial values
        /// </summary>
        internal static void VersionChangeReset()
        {
            ResetStatics();
        }

        /// <summary>
        /// Version change: sets up what the static initialisers set up
        /// </summary>
        internal static void VersionChangeRestart()
        {
            ResetStatics();
        }

        /// <summary>
        /// Version change: sets up what the static initialisers set up
        /// </summary>
        internal static void VersionChangeInit()
        {
            ResetStatics();
        }
        #endregion
    }
}
