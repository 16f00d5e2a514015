using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using SyraLin.Math.Attributes;

namespace SyraLin.Math {

    /// <summary>
    /// Struct representing a 3D vector
    /// </summary>
    [Serializable]
    [DefaultMember("Item")]
    public struct Vector3 : IEquatable<Vector3>
    {
        /// <summary>
        /// These fields are written only by their initialisers and by ResetStatics. The public
        /// properties hand out copies, so no caller can alter them through the properties.
        /// </summary>
        private static Vector3 mZero = new Vector3(0, 0, 0);
        private static Vector3 mOne = new Vector3(1, 1, 1);
        private static Vector3 mUnitX = new Vector3(1, 0, 0);
        private static Vector3 mUnitY = new Vector3(0, 1, 0);
        private static Vector3 mUnitZ = new Vector3(0, 0, 1);
        private static Vector3 mMaxValue = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        private static Vector3 mMinValue = new Vector3(float.MinValue, float.MinValue, float.MinValue);
        private static Vector3 mForward = new Vector3(0, 0, 1);
        private static Vector3 mUp = new Vector3(0, 1, 0);

        /// <summary>
        /// Vector3 Constructor 
        /// </summary>
        /// <param name="x">X component</param>
        /// <param name="y">Y component</param>
        /// <param name="z">Z component</param>
        public Vector3(float x, float y, float z)
        {
            // A struct constructor must assign every field before it returns, so all three are set
            // even when a caller only cares about some.
            this.X = x;
            this.Y = y;
            this.Z = z;
        }

        /// <summary>
        /// Vector3 Constructor from a Vector2 and a Z component
        /// </summary>
        /// <param name="vector">Vector holding the X and Y components</param>
        /// <param name="z">Z component</param>
        public Vector3(Vector2 vector, float z)
        {
            // The Vector2 is copied by value, so later changes to it do not affect this vector.
            this.X = vector.X;
            this.Y = vector.Y;
            this.Z = z;
        }

        /// <summary>
        /// Vector3 string representation
        /// </summary>
        /// <returns>String representation</returns>
        public override string ToString()
        {
            // A null format gives each float its default formatting.
            return ToString(null);
        }

        /// <summary>
        /// Vector3 specific format string representation
        /// </summary>
        /// <param name="format">Format</param>
        /// <returns>String representation</returns>
        public string ToString(string format)
        {
            // Each component is formatted with the current culture. Where the decimal separator is
            // a comma, (1.5, 2, 3) prints as (1,5, 2, 3).
            return string.Format("({0}, {1}, {2})", X.ToString(format), Y.ToString(format), Z.ToString(format));
        }

        /// <summary>
        /// X component
        /// </summary>
        public float X;

        /// <summary>
        /// Y component
        /// </summary>
        public float Y;

        /// <summary>
        /// Z component
        /// </summary>
        public float Z;

        /// <summary>
        /// X component, exposed for interpolation and animation
        /// </summary>
        [DisplayName("X")]
        [CanInterpolate]
        [CanAnimate]
        public float _X
        {
            // The property has no setter, so the public field X remains the only way to write the
            // component.
            get { return X; }
        }

        /// <summary>
        /// Y component, exposed for interpolation and animation
        /// </summary>
        [CanAnimate]
        [DisplayName("Y")]
        [CanInterpolate]
        public float _Y
        {
            get { return Y; }
        }

        /// <summary>
        /// Z component, exposed for interpolation and animation
        /// </summary>
        [CanInterpolate]
        [CanAnimate]
        [DisplayName("Z")]
        public float _Z
        {
            get { return Z; }
        }
        
        #region Properties

        /// <summary>
        /// Vector3 with all 0 (zero) component values
        /// </summary>
        public static Vector3 Zero
        {
            // Vector3 is a struct, so each read returns a copy. Vector3.Zero.Add(v) changes only
            // that temporary and leaves the stored value untouched.
            get { return mZero; }
        }

        /// <summary>
        /// X, Y and Z component values, all one
        /// </summary>
        public static Vector3 One
        {
            get { return mOne; }
        }

        /// <summary>
        /// Unit vector for x axis
        /// </summary>
        public static Vector3 UnitX
        {
            get { return mUnitX; }
        }

        /// <summary>
        /// Unit vector for y axis
        /// </summary>
        public static Vector3 UnitY
        {
            get { return mUnitY; }
        }

        /// <summary>
        /// Unit vector for z axis
        /// </summary>
        public static Vector3 UnitZ
        {
            get { return mUnitZ; }
        }

        /// <summary>
        /// Vector3 representing maximum value of float (x, y, z)
        /// </summary>
        public static Vector3 MaxValue
        {
            get { return mMaxValue; }
        }

        /// <summary>
        /// Vector with the min values of a float
        /// </summary>
        public static Vector3 MinValue
        {
            get { return mMinValue; }
        }

        /// <summary>
        /// Forward direction (+Z, left-handed)
        /// </summary>
        public static Vector3 Forward
        {
            get { return mForward; }
        }

        /// <summary>
        /// Up direction (+Y)
        /// </summary>
        public static Vector3 Up
        {
            get { return mUp; }
        }

        /// <summary>
        /// Returns a normalized vector from the original vector
        /// </summary>
        public Vector3 Normalized
        {
            get
            {
                float length = this.Length();
                // This check is an exact comparison with zero. A zero-length vector throws
                // InvalidOperationException, while a NaN length passes and yields NaN components.
                if (length != 0)
                {
                    float one_over_length = 1 / length;
                    // Each component of this uninitialised local must be assigned before it is
                    // returned. The same pattern appears throughout the struct, so adding a field
                    // to the struct means updating every such local.
                    Vector3 r;

                    r.X = this.X * one_over_length;
                    r.Y = this.Y * one_over_length;
                    r.Z = this.Z * one_over_length;
                    return r;
                }
                else
                {
                    throw new InvalidOperationException("Error: can not normalize vector, the vector length is zero.");
                }
            }
        }

        /// <summary>
        /// Returns the major axis of this Vector3 i.e. the axis with the highest value
        /// </summary>
        public int MajorAxis
        {
            get
            {
                float x = System.Math.Abs(this.X);
                float y = System.Math.Abs(this.Y);
                float z = System.Math.Abs(this.Z);

                // Ties go to the later axis: with equal magnitudes in X and Y the else branch
                // runs, so (2, 2, 1) gives 1, and (3, 1, 3) gives 2. Signs are ignored, so (-5, 1,
                // 1) gives 0, and the zero vector gives 2.
                if (x > y)
                {
                    if (x > z) return 0;
                }
                else if (y > z)
                {
                    return 1;
                }
                return 2;
            }
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// Returns the length of the vector
        /// </summary>
        /// <returns><b>float</b>Square root of the sum of the squared components of the vector</returns>
        public float Length()
        {
            // Squares are summed in float, so a component beyond about 1.8e19 overflows the sum to
            // infinity. MaxValue.Length() is therefore infinity.
            return (float)System.Math.Sqrt(X * X + Y * Y + Z * Z);
        }

        /// <summary>
        /// Returns the lenght squared
        /// </summary>
        /// <returns><b>float</b>Sum of the squared components of the vector</returns>
        public float LengthSquared()
        {
            // This skips the square root, so it is cheaper for comparing lengths. The ordering
            // matches Length for finite values.
            return (X * X + Y * Y + Z * Z);
        }

        /// <summary>
        /// Normalizes the current vector
        /// </summary>
        /// <exception cref="System.Exception">Calculated vector length is zero</exception> 
        public void Normalize()
        {
            float length = this.Length();
            // This mutates the vector in place and throws System.Exception on zero length, unlike
            // Normalized, which throws InvalidOperationException. Components large enough for the
            // sum of squares to overflow give an infinite length and a reciprocal of 0, leaving
            // the zero vector.
            if (length != 0)
            {
                float one_over_length = 1 / length;
                this.X *= one_over_length;
                this.Y *= one_over_length;
                this.Z *= one_over_length;                
            }
            else
            {
                throw new Exception("Error: can not normalize vector, the vector length is zero.");
            }
        }

        /// <summary>
        /// Computes the sum of this vector and <b>other</b> and changes the current vector to hold the result
        /// </summary>
        /// <param name="other">Vector to compute the sum with</param>
        public void Add(Vector3 other)
        {
            // This mutates the vector in place. Called on a property result or a readonly field,
            // it changes only a copy.
            X += other.X;
            Y += other.Y;
            Z += other.Z;
        }

        /// <summary>
        /// Multiplies all of the vector components with <b>scalar</b>
        /// </summary>
        /// <param name="scalar">Scalar to multiply with</param>
        public void Multiply(float scalar)
        {
            // This mutates the vector in place, with the same copy caveat as Add. A scalar of 0
            // gives the zero vector, which Normalize will then reject.
            X *= scalar;
            Y *= scalar;
            Z *= scalar;
        }

        /// <summary>
        /// Converts a Cartesian vector to spherical ones
        /// </summary>
        /// <returns><b>Vector3</b>Spherical representation of the vector</returns>
        public Vector3 ConvertToSpherical()
        {
            Vector3 s;
            s.X = this.Length();
            // The result holds radius in X, elevation in Y and azimuth in Z, all angles in
            // radians. Elevation is measured from the XZ plane and lies in [-π/2, π/2]. Azimuth is
            // measured from +Z towards +X and lies in [-π, π]. Example: (1, 0, 0) becomes (1, 0,
            // π/2). The zero vector becomes (0, 0, 0) because Atan2(0, 0) is 0.
            s.Y = (float)System.Math.Atan2(Y, XZ.Length());
            s.Z = (float)System.Math.Atan2(X, Z);
            return s;
        }

        /// <summary>
        /// Converts a spherical vector (radius, elevation, azimuth) to Cartesian coordinates
        /// </summary>
        /// <returns><b>Vector3</b>Cartesian representation of the vector</returns>
        public Vector3 ConvertToCartesianCoordinates()
        {
            Vector3 cart;

            // This reverses ConvertToSpherical. X is read as the radius, Y as the elevation and Z
            // as the azimuth, with the same axes and units. The trigonometry runs in double and is
            // cast once per component, so a round trip can leave tiny residues: (1, 0, π/2) comes
            // back with a Z near -4e-8 rather than exactly 0.
            cart.X = (float)(X * System.Math.Cos(Y) * System.Math.Sin(Z));
            cart.Y = (float)(X * System.Math.Sin(Y));
            cart.Z = (float)(X * System.Math.Cos(Y) * System.Math.Cos(Z));

            return cart;
        }
        #endregion

        #region Static Functions
        /// <summary>
        /// Computes the length from the specified vector
        /// </summary>
        /// <param name="value">Vector whose length will be computed</param>
        /// <returns><b>float</b>The length of the vector</returns>
        public static float Length(Vector3 value)
        {
            return value.Length();
        }

        /// <summary>
        /// Computes the distance between the source and destination vector
        /// </summary>
        /// <param name="left">First vector</param>
        /// <param name="right">Second vector</param>
        /// <returns><b>float</b>Distance between the two vectors</returns>
        public static float Distance(Vector3 left, Vector3 right)
        {
            float dif_x = left.X - right.X;
            float dif_y = left.Y - right.Y;
            float dif_z = left.Z - right.Z;
            // This gives the same result as (left - right).Length() without building an
            // intermediate vector.
            return (float)System.Math.Sqrt(dif_x * dif_x + dif_y * dif_y + dif_z * dif_z);
        }

        /// <summary>
        /// Distance squared from source to destination
        /// </summary>
        /// <param name="left">First vector</param>
        /// <param name="right">Second vector</param>
        /// <returns><b>float</b>Distance squared between the two vectors</returns>
        public static float DistanceSquared(Vector3 left, Vector3 right)
        {
            float dif_x = left.X - right.X;
            float dif_y = left.Y - right.Y;
            float dif_z = left.Z - right.Z;
            // Comparing squared distances keeps the same order as comparing distances, so
            // nearest-point searches can skip the square root.
            return (dif_x * dif_x + dif_y * dif_y + dif_z * dif_z);
        }

        /// <summary>
        /// Dot product of the specified vectors
        /// </summary>
        /// <param name="left">First vector</param>
        /// <param name="right">Second vector</param>
        /// <returns><b>float</b>Dot product of the two vectors</returns>
        public static float Dot(Vector3 left, Vector3 right)
        {
            // Example: (1, 2, 3) · (4, 5, 6) = 4 + 10 + 18 = 32. The sign tells whether the
            // vectors point into the same half-space.
            return left.X * right.X + left.Y * right.Y + left.Z * right.Z;
        }

        /// <summary>
        /// Cross product of the specified vectors
        /// </summary>
        /// <param name="left">First vector</param>
        /// <param name="right">Second vector</param>
        /// <returns><b>Vector3</b>Cross product of the specified vectors</returns>
        public static Vector3 Cross(Vector3 left, Vector3 right)
        {
            Vector3 cross;
            // This follows the right-hand rule: Cross(UnitX, UnitY) is UnitZ. Swapping the
            // arguments negates the result, and parallel inputs give the zero vector.
            cross.X = left.Y * right.Z - left.Z * right.Y;
            cross.Y = left.Z * right.X - left.X * right.Z;
            cross.Z = left.X * right.Y - left.Y * right.X;
            return cross;
        }
        
        /// <summary>
        /// Normalizes the vector passed as argument
        /// </summary>
        /// <param name="value">Vector to normalize</param>
        /// <returns><b>Vector3</b>Normalized vector</returns>
        public static Vector3 Normalize(Vector3 value)
        {
            return value.Normalized;
        }

        /// <summary>
        /// Component wise minimum of the two vectors passed as arguments
        /// </summary>
        /// <param name="value1">First vector</param>
        /// <param name="value2">Second vector</param>
        /// <returns><b>Vector3</b>Vector holding the smaller components</returns>
        public static Vector3 Min(Vector3 value1, Vector3 value2)
        {
            Vector3 min;
            // System.Math.Min returns NaN when either argument is NaN, so a NaN component
            // propagates to the result; the same holds for Max below.
            min.X = System.Math.Min(value1.X, value2.X);
            min.Y = System.Math.Min(value1.Y, value2.Y);
            min.Z = System.Math.Min(value1.Z, value2.Z);
            return min;
        }

        /// <summary>
        /// Component wise maximum of the two vectors passed as arguments
        /// </summary>
        /// <param name="value1">First vector</param>
        /// <param name="value2">Second vector</param>
        /// <returns><b>Vector3</b>Vector holding the larger components</returns>
        public static Vector3 Max(Vector3 value1, Vector3 value2)
        {
            Vector3 max;
            max.X = System.Math.Max(value1.X, value2.X);
            max.Y = System.Math.Max(value1.Y, value2.Y);
            max.Z = System.Math.Max(value1.Z, value2.Z);
            return max;
        }

        /// <summary>
        /// Returns a negated version of the vector passed as argument
        /// </summary>
        /// <param name="value">The vector to negate</param>
        /// <returns><b>Vector3</b>Negated vector</returns>
        public static Vector3 Negate(Vector3 value)
        {
            Vector3 negated;
            negated.X = -value.X;
            negated.Y = -value.Y;
            negated.Z = -value.Z;
            return negated;
        }

        /// <summary>
        /// Adds the two vectors passed as argument
        /// </summary>
        /// <param name="value1">First vector</param>
        /// <param name="value2">Second vector</param>
        /// <returns><b>Vector3</b>Sum of the two vectors</returns>
        public static Vector3 Add(Vector3 value1, Vector3 value2)
        {
            Vector3 sum;
            sum.X = value1.X + value2.X;
            sum.Y = value1.Y + value2.Y;
            sum.Z = value1.Z + value2.Z;
            return sum;
        }

        /// <summary>
        /// Subtracts <b>value2</b> from <b>value1</b>
        /// </summary>
        /// <param name="value1">First vector</param>
        /// <param name="value2">Second vector</param>
        /// <returns><b>Vector3</b>Difference between <b>value1</b> and <b>value2</b></returns>
        public static Vector3 Subtract(Vector3 value1, Vector3 value2)
        {
            Vector3 sub;
            sub.X = value1.X - value2.X;
            sub.Y = value1.Y - value2.Y;
            sub.Z = value1.Z - value2.Z;
            return sub;
        }

        /// <summary>
        /// Computes the multiplication of <b>value1</b> and <b>value2</b>
        /// </summary>
        /// <param name="value1">First vector</param>
        /// <param name="value2">Second vector</param>
        /// <returns><b>Vector3</b>The result of the multiplication</returns>
        public static Vector3 Multiply(Vector3 value1, Vector3 value2)
        {
            Vector3 mult;
            mult.X = value1.X * value2.X;
            mult.Y = value1.Y * value2.Y;
            mult.Z = value1.Z * value2.Z;
            return mult;
        }

        /// <summary>
        /// Computes the multiplication of <b>value</b> and <b>scalar</b>
        /// </summary>
        /// <param name="value">A vector</param>
        /// <param name="scalar">A scalar</param>
        /// <returns><b>Vector3</b>The result of the multiplication</returns>
        public static Vector3 Multiply(Vector3 value, float scalar)
        {
            Vector3 mult;
            mult.X = value.X * scalar;
            mult.Y = value.Y * scalar;
            mult.Z = value.Z * scalar;
            return mult;
        }

        /// <summary>
        /// Component wise division between <b>value1</b> and <b>value2</b>
        /// </summary>
        /// <param name="value1">A vector that represents the dividend</param>
        /// <param name="value2">A vector that represents the divisor</param>
        /// <returns><b>Vector3</b>The component wise result of the division</returns>
        public static Vector3 Divide(Vector3 value1, Vector3 value2)
        {
            Vector3 div;
            // Each component is divided on its own with IEEE float rules, so a zero component in
            // value2 yields an infinity or NaN in that slot, not an exception.
            div.X = value1.X / value2.X;
            div.Y = value1.Y / value2.Y;
            div.Z = value1.Z / value2.Z;
            return div;
        }

        /// <summary>
        /// Computes the division between <b>value</b> and <b>divider</b>
        /// </summary>
        /// <param name="value">A vector that represents the dividend</param>
        /// <param name="divider">A float that represents the divisor</param>
        /// <returns><b>Vector3</b>The result of the division</returns>
        public static Vector3 Divide(Vector3 value, float divider)
        {
            // The divisor is inverted once and each component is multiplied by it, so results can
            // differ in the last bit from true division. A zero divisor throws nothing: (2, 0, -4)
            // / 0 gives (+∞, NaN, -∞), since 0 times infinity is NaN.
            float one_over_val = 1 / divider;
            Vector3 div;
            div.X = value.X * one_over_val;
            div.Y = value.Y * one_over_val;
            div.Z = value.Z * one_over_val;
            return div;
        }

        /// <summary>
        /// Computes the linear ineterpolation between <b>value1</b> and <b>value2</b>. This method's formula is
        /// v = v1 + x(v2 - v1)
        /// </summary>
        /// <param name="value1">A vector that represents the first vector</param>
        /// <param name="value2">A vector that represents the second vector</param>
        /// <param name="amount">A scalar amount (value should be between 0 and 1)</param>
        /// <returns><b>Vector3</b>Linear interpolated vector</returns>
        public static Vector3 Lerp(Vector3 value1, Vector3 value2, float amount)
        {
            Vector3 lerp;
            // An amount of 0 returns value1 exactly. An amount of 1 gives value1 + (value2 -
            // value1), which rounding can leave slightly off value2. Amounts outside 0..1 are not
            // clamped and extrapolate. Example: from (0, 0, 0) to (10, 20, 30) with 0.25 gives
            // (2.5, 5, 7.5).
            lerp.X = value1.X + amount * (value2.X - value1.X);
            lerp.Y = value1.Y + amount * (value2.Y - value1.Y);
            lerp.Z = value1.Z + amount * (value2.Z - value1.Z);

            return lerp;
        }

        /// <summary>
        /// Computes the Vector3 transfromation by the Quaternion constructed in the parameters of the Transform function. 
        /// </summary>
        /// <param name="vector">A vector that represents the vector to transform</param>
        /// <param name="quaternion">A quaternion that represents the quaternion to transform by</param>
        /// <returns> <b>Vector3</b> a new vector that represents the tranformed vector</returns>
        public static Vector3 Transform(Vector3 vector, Quaternion quaternion)
        {
            Quaternion v = new Quaternion(vector.X, vector.Y, vector.Z, 0);
            // Placing the pure quaternion between the rotation and its inverse rotates the vector.
            // The product order matters because quaternion multiplication does not commute, and
            // swapping the outer factors rotates the other way. Only the first three components of
            // the product are kept.
            Quaternion trans = quaternion * v * Quaternion.Inverse(quaternion);

            return new Vector3(trans.X, trans.Y, trans.Z);
        }

        /// <summary>
        /// Computes the Vector3 transformation by the Matrix constructed in the parameters of the Transform function. 
        /// </summary>
        /// <param name="vector">A vector that represents the vector to transform</param>
        /// <param name="matrix">A matrix that represents the matrix to transform</param>
        /// <returns><b>Vector3</b>a new vector that represents the transformed vector</returns>
        public static Vector3 Transform(Vector3 vector, Matrix matrix)
        {
            Vector3 transformed;

            // This uses the row-vector convention, v * M with an implied w of 1. The fourth row
            // (M41..M43) is added as a translation, and the fourth column is never read, so no
            // perspective divide happens. Example: with an identity matrix whose M41 is 5, (1, 0,
            // 0) becomes (6, 0, 0).
            transformed.X = vector.X * matrix.M11 + vector.Y * matrix.M21 + vector.Z * matrix.M31 + matrix.M41;
            transformed.Y = vector.X * matrix.M12 + vector.Y * matrix.M22 + vector.Z * matrix.M32 + matrix.M42;
            transformed.Z = vector.X * matrix.M13 + vector.Y * matrix.M23 + vector.Z * matrix.M33 + matrix.M43;

            return transformed;
        }

        /// <summary>
        /// Computes the Vector3 transformation by the Normal constucted from the Matrix. 
        /// </summary>
        /// <param name="vector">A vector that represents the vector to transform</param>
        /// <param name="matrix">A matrix that represents the matrix to transform</param>
        /// <returns><b>Vector3</b>a new vector that represents the transferred vector</returns>
        public static Vector3 TransformNormal(Vector3 vector, Matrix matrix)
        {
            Vector3 transformed;

            // This is the same row-vector product as Transform but with an implied w of 0, so the
            // translation row is skipped. It suits directions and offsets: with M41 = 5 on an
            // identity matrix, (1, 0, 0) stays (1, 0, 0).
            transformed.X = vector.X * matrix.M11 + vector.Y * matrix.M21 + vector.Z * matrix.M31;
            transformed.Y = vector.X * matrix.M12 + vector.Y * matrix.M22 + vector.Z * matrix.M32;
            transformed.Z = vector.X * matrix.M13 + vector.Y * matrix.M23 + vector.Z * matrix.M33;

            return transformed;
        }
        #endregion

        #region Contract implementation
        /// <summary>
        /// Compares this vector with <b>other</b> for equality
        /// </summary>
        /// <param name="other">Vector to compare with</param>
        /// <returns>True if all components are equal</returns>
        public bool Equals(Vector3 other)
        {
            // Comparison is exact, with no tolerance, so results of different arithmetic paths may
            // compare unequal. Any NaN component makes the vector unequal to everything, itself
            // included, so v == v is false.
            return X == other.X && Y == other.Y && Z == other.Z;
        }

        /// <summary>
        /// Compares this vector with <b>obj</b> for equality
        /// </summary>
        /// <param name="obj">Object to compare with</param>
        /// <returns>True if <b>obj</b> is a Vector3 with equal components</returns>
        public override bool Equals(object obj)
        {
            // Only a boxed Vector3 can compare equal. Null or any other type returns false.
            return (obj is Vector3) ?  Equals((Vector3)obj) :  false;
        }

        /// <summary>
        /// Hash code calculation
        /// </summary>
        /// <returns>An integer that represents the hash value</returns>        
        public override int GetHashCode()
        {
            // Equal vectors hash the same because the same component hashes are summed. Addition
            // ignores component order, so (1, 2, 3) and (3, 2, 1) share a hash code.
            return X.GetHashCode() + Y.GetHashCode() + Z.GetHashCode();
        }
        #endregion

        #region Operators
        /// <summary>
        /// Compares <b>left</b> and <b>right</b> for equality
        /// </summary>
        /// <param name="left">First vector</param>
        /// <param name="right">Second vector</param>
        /// <returns>Boolean value that shows if the two vectors are equal</returns>
        public static bool operator ==(Vector3 left, Vector3 right)
        {
            return left.Equals(right);
        }

        /// <summary>
        /// Compares <b>left</b> and <b>right</b> for inequality
        /// </summary>
        /// <param name="left">First vector</param>
        /// <param name="right">Second vector</param>
        /// <returns>Boolean value that shows if the two vectors are not equal</returns>
        public static bool operator !=(Vector3 left, Vector3 right)
        {
            return !left.Equals(right);
        }

        /// <summary>
        /// Returns a negated version of the vector 
        /// </summary>
        /// <param name="value">Vector to use for this operator</param>
        /// <returns>Negated version of the vector passed as argument</returns>
        public static Vector3 operator -(Vector3 value)
        {
            // Negation flips the sign of each component, so zero components become -0. Those still
            // compare equal to 0 under Equals.
            return Vector3.Negate(value);
        }

        /// <summary>
        /// Computes the sum of the <b>left</b> and <b>right</b> vectors
        /// </summary>
        /// <param name="left">First vector</param>
        /// <param name="right">Second vector</param>
        /// <returns>The sum of the two vectors</returns>
        public static Vector3 operator +(Vector3 left, Vector3 right)
        {
            return Add(left, right);
        }

        /// <summary>
        /// Computes the difference between <b>left</b> and <b>right</b> vectors
        /// </summary>
        /// <param name="left">First vector</param>
        /// <param name="right">Second vector</param>
        /// <returns>The difference of the two vectors</returns>
        public static Vector3 operator -(Vector3 left, Vector3 right)
        {
            return Subtract(left, right);
        }

        /// <summary>
        /// Computes the outcome of the multiplication <b>left</b> * <b>right</b>
        /// </summary>
        /// <param name="left">First vector</param>
        /// <param name="right">Second vector</param>
        /// <returns>The multiplication outcome</returns>
        public static Vector3 operator *(Vector3 left, Vector3 right)
        {
            // Vector times vector is component-wise here, (1, 2, 3) * (4, 5, 6) = (4, 10, 18). It
            // is neither Dot nor Cross.
            return Multiply(left, right);
        }

        /// <summary>
        /// Scales the vector <b>left</b> with <b>right</b>
        /// </summary>
        /// <param name="left">Vector to scale</param>
        /// <param name="right">Scalar</param>
        /// <returns>The scaling outcome</returns>
        public static Vector3 operator *(Vector3 left, float right)
        {
            return Multiply(left, right);
        }

        /// <summary>
        /// Scales the vector <b>right</b> with <b>left</b>
        /// </summary>
        /// <param name="left">Scalar</param>
        /// <param name="right">Vector to scale</param>
        /// <returns>The scaling outcome</returns>
        public static Vector3 operator *(float left, Vector3 right)
        {
            // Operands are swapped so a scalar on the left scales the same way as one on the
            // right.
            return Multiply(right, left);
        }

        /// <summary>
        /// Computes the resulting vector of the component wise division of the <b>left</b> and <b>right</b> vectors
        /// </summary>
        /// <param name="left">First vector</param>
        /// <param name="right">Second vector</param>
        /// <returns>The result of the division</returns>
        public static Vector3 operator /(Vector3 left, Vector3 right)
        {
            return Divide(left, right);
        }
        
        /// <summary>
        /// Computes the resulting vector of the division of the <b>left</b> vector and <b>right</b> scalar
        /// </summary>
        /// <param name="left">Vector dividend</param>
        /// <param name="right">Scalar divisor</param>
        /// <returns>The result of the division</returns>
        public static Vector3 operator /(Vector3 left, float right)
        {
            return Divide(left, right);
        }        
        #endregion

        #region Swizzle
        /// <summary>
        /// Returns a Vector2 swizzle with X being X, Y being X
        /// </summary>
        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never )]
        public Vector2 XX
        {
            // The attributes hide this property from property grids and debugger views. Every
            // swizzle in this region returns a new value, and writing to it never changes this
            // vector.
            get
            {
                Vector2 returnValue;
                returnValue.X = X;
                returnValue.Y = X;
                return returnValue;
            }
        }

        /// <summary>
        /// Returns a Vector2 swizzle with X being X, Y being Y
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [Browsable(false)]
        public Vector2 XY
        {
            get
            {
                Vector2 returnValue;
                returnValue.X = X;
                returnValue.Y = Y;
                return returnValue;
            }
        }
        /// <summary>
        /// Returns a Vector2 swizzle with X being X, Y being Z
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [Browsable(false)]
        public Vector2 XZ
        {
            get
            {
                Vector2 returnValue;
                returnValue.X = X;
                returnValue.Y = Z;
                return returnValue;
            }
        }
        /// <summary>
        /// Returns a Vector2 swizzle with X being Y, Y being X
        /// </summary>
        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public Vector2 YX
        {
            get
            {
                Vector2 returnValue;
                returnValue.X = Y;
                returnValue.Y = X;
                return returnValue;
            }
        }

        /// <summary>
        /// Returns a Vector2 swizzle with X being Y, Y being Y
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [Browsable(false)]
        public Vector2 YY
        {
            get
            {
                Vector2 returnValue;
                returnValue.X = Y;
                returnValue.Y = Y;
                return returnValue;
            }
        }

        /// <summary>
        /// Returns a Vector2 swizzle with X being Y, Y being Z
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [Browsable(false)]
        public Vector2 YZ
        {
            get
            {
                Vector2 returnValue;
                returnValue.X = Y;
                returnValue.Y = Z;
                return returnValue;
            }
        }

        /// <summary>
        /// Returns a Vector2 swizzle with X being Z, Y being X
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [Browsable(false)]
        public Vector2 ZX
        {
            get
            {
                Vector2 returnValue;
                returnValue.X = Z;
                returnValue.Y = X;
                return returnValue;
            }
        }

        /// <summary>
        /// Returns a Vector2 swizzle with X being Z, Y being Y
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [Browsable(false)]
        public Vector2 ZY
        {
            get
            {
                Vector2 returnValue;
                returnValue.X = Z;
                returnValue.Y = Y;
                return returnValue;
            }
        }

        /// <summary>
        /// Returns a Vector2 swizzle with X being Z, Y being Z
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [Browsable(false)]
        public Vector2 ZZ
        {
            get
            {
                Vector2 returnValue;
                returnValue.X = Z;
                returnValue.Y = Z;
                return returnValue;
            }
        }

        /// <summary>
        /// Gets a Vector3 using X as X, X as Y, and X as Z
        /// </summary>
        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public Vector3 XXX
        {
            get
            {
                Vector3 returnValue;
                returnValue.X = X;
                returnValue.Y = X;
                returnValue.Z = X;
                return returnValue;
            }
        }

        /// <summary>
        /// Gets a Vector3 using X as X, X as Y, and Y as Z
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [Browsable(false)]
        public Vector3 XXY
        {
            get
            {
                Vector3 returnValue;
                returnValue.X = X;
                returnValue.Y = X;
                returnValue.Z = Y;
                return returnValue;
            }
        }

        /// <summary>
        /// Gets a Vector3 using X as X, X as Y, and Z as Z
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [Browsable(false)]
        public Vector3 XXZ
        {
            get
            {
                Vector3 returnValue;
                returnValue.X = X;
                returnValue.Y = X;
                returnValue.Z = Z;
                return returnValue;
            }
        }

        /// <summary>
        /// Gets a Vector3 using X as X, Y as Y, and X as Z
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [Browsable(false)]
        public Vector3 XYX
        {
            get
            {
                Vector3 returnValue;
                returnValue.X = X;
                returnValue.Y = Y;
                returnValue.Z = X;
                return returnValue;
            }
        }

        /// <summary>
        /// Gets a Vector3 using X as X, Y as Y, and Y as Z
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [Browsable(false)]
        public Vector3 XYY
        {
            get
            {
                Vector3 returnValue;
                returnValue.X = X;
                returnValue.Y = Y;
                returnValue.Z = Y;
                return returnValue;
            }
        }

        /// <summary>
        /// Gets a Vector3 using X as X, Y as Y, and Z as Z
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [Browsable(false)]
        public Vector3 XYZ
        {
            get
            {
                Vector3 returnValue;
                returnValue.X = X;
                returnValue.Y = Y;
                returnValue.Z = Z;
                return returnValue;
            }
        }
        /// <summary>
        /// Gets a Vector3 using X as X, Z as Y, and X as Z
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [Browsable(false)]
        public Vector3 XZX
        {
            get
            {
                Vector3 returnValue;
                returnValue.X = X;
                returnValue.Y = Z;
                returnValue.Z = X;
                return returnValue;
            }
        }
        /// <summary>
        /// Gets a Vector3 using X as X, Z as Y, and Y as Z
        /// </summary>
        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public Vector3 XZY
        {
            get
            {
                Vector3 returnValue;
                returnValue.X = X;
                returnValue.Y = Z;
                returnValue.Z = Y;
                return returnValue;
            }
        }
        /// <summary>
        /// Gets a Vector3 using X as X, Z as Y, and Z as Z
        /// </summary>
        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public Vector3 XZZ
        {
            get
            {
                Vector3 returnValue;
                returnValue.X = X;
                returnValue.Y = Z;
                returnValue.Z = Z;
                return returnValue;
            }
        }
        /// <summary>
        /// Gets a Vector3 using Y as X, X as Y, and X as Z
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [Browsable(false)]
        public Vector3 YXX
        {
            get
            {
                Vector3 returnValue;
                returnValue.X = Y;
                returnValue.Y = X;
                returnValue.Z = X;
                return returnValue;
            }
        }

        /// <summary>
        /// Gets a Vector3 using Y as X, X as Y, and Y as Z
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [Browsable(false)]
        public Vector3 YXY
        {
            get
            {
                Vector3 returnValue;
                returnValue.X = Y;
                returnValue.Y = X;
                returnValue.Z = Y;
                return returnValue;
            }
        }

        /// <summary>
        /// Gets a Vector3 using Y as X, X as Y, and Z as Z
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [Browsable(false)]
        public Vector3 YXZ
        {
            get
            {
                Vector3 returnValue;
                returnValue.X = Y;
                returnValue.Y = X;
                returnValue.Z = Z;
                return returnValue;
            }
        }

        /// <summary>
        /// Gets a Vector3 using Y as X, Y as Y, and X as Z
        /// </summary>
        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public Vector3 YYX
        {
            get
            {
                Vector3 returnValue;
                returnValue.X = Y;
                returnValue.Y = Y;
                returnValue.Z = X;
                return returnValue;
            }
        }

        /// <summary>
        /// Gets a Vector3 using Y as X, Y as Y, and Y as Z
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [Browsable(false)]
        public Vector3 YYY
        {
            get
            {
                Vector3 returnValue;
                returnValue.X = Y;
                returnValue.Y = Y;
                returnValue.Z = Y;
                return returnValue;
            }
        }

        /// <summary>
        /// Gets a Vector3 using Y as X, Y as Y, and Z as Z
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [Browsable(false)]
        public Vector3 YYZ
        {
            get
            {
                Vector3 returnValue;
                returnValue.X = Y;
                returnValue.Y = Y;
                returnValue.Z = Z;
                return returnValue;
            }
        }

        /// <summary>
        /// Gets a Vector3 using Y as X, Z as Y, and X as Z
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [Browsable(false)]
        public Vector3 YZX
        {
            get
            {
                Vector3 returnValue;
                returnValue.X = Y;
                returnValue.Y = Z;
                returnValue.Z = X;
                return returnValue;
            }
        }

        /// <summary>
        /// Gets a Vector3 using Y as X, Z as Y, and Y as Z
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [Browsable(false)]
        public Vector3 YZY
        {
            get
            {
                Vector3 returnValue;
                returnValue.X = Y;
                returnValue.Y = Z;
                returnValue.Z = Y;
                return returnValue;
            }
        }

        /// <summary>
        /// Gets a Vector3 using Y as X, Z as Y, and Z as Z
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [Browsable(false)]
        public Vector3 YZZ
        {
            get
            {
                Vector3 returnValue;
                returnValue.X = Y;
                returnValue.Y = Z;
                returnValue.Z = Z;
                return returnValue;
            }
        }

        /// <summary>
        /// Gets a Vector3 using Z as X, X as Y, and X as Z
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [Browsable(false)]
        public Vector3 ZXX
        {
            get
            {
                Vector3 returnValue;
                returnValue.X = Z;
                returnValue.Y = X;
                returnValue.Z = X;
                return returnValue;
            }
        }

        /// <summary>
        /// Gets a Vector3 using Z as X, X as Y, and Y as Z
        /// </summary>
        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public Vector3 ZXY
        {
            get
            {
                Vector3 returnValue;
                returnValue.X = Z;
                returnValue.Y = X;
                returnValue.Z = Y;
                return returnValue;
            }
        }

        /// <summary>
        /// Gets a Vector3 using Z as X, X as Y, and Z as Z
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [Browsable(false)]
        public Vector3 ZXZ
        {
            get
            {
                Vector3 returnValue;
                returnValue.X = Z;
                returnValue.Y = X;
                returnValue.Z = Z;
                return returnValue;
            }
        }

        /// <summary>
        /// Gets a Vector3 using Z as X, Y as Y, and X as Z
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [Browsable(false)]
        public Vector3 ZYX
        {
            get
            {
                Vector3 returnValue;
                returnValue.X = Z;
                returnValue.Y = Y;
                returnValue.Z = X;
                return returnValue;
            }
        }

        /// <summary>
        /// Gets a Vector3 using Z as X, Y as Y, and Y as Z
        /// </summary>
        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public Vector3 ZYY
        {
            get
            {
                Vector3 returnValue;
                returnValue.X = Z;
                returnValue.Y = Y;
                returnValue.Z = Y;
                return returnValue;
            }
        }

        /// <summary>
        /// Gets a Vector3 using Z as X, Y as Y, and Z as Z
        /// </summary>
        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public Vector3 ZYZ
        {
            get
            {
                Vector3 returnValue;
                returnValue.X = Z;
                returnValue.Y = Y;
                returnValue.Z = Z;
                return returnValue;
            }
        }

        /// <summary>
        /// Gets a Vector3 using Z as X, Z as Y, and X as Z
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [Browsable(false)]
        public Vector3 ZZX
        {
            get
            {
                Vector3 returnValue;
                returnValue.X = Z;
                returnValue.Y = Z;
                returnValue.Z = X;
                return returnValue;
            }
        }

        /// <summary>
        /// Gets a Vector3 using Z as X, Z as Y, and Y as Z
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [Browsable(false)]
        public Vector3 ZZY
        {
            get
            {
                Vector3 returnValue;
                returnValue.X = Z;
                returnValue.Y = Z;
                returnValue.Z = Y;
                return returnValue;
            }
        }

        /// <summary>
        /// Gets a Vector3 using Z as X, Z as Y, and Z as Z
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [Browsable(false)]
        public Vector3 ZZZ
        {
            get
            {
                Vector3 returnValue;
                returnValue.X = Z;
                returnValue.Y = Z;
                returnValue.Z = Z;
                return returnValue;
            }
        }        
        #endregion

        #region Static State Reset
        /// <summary>
        /// Hook invoked before the static state is reset
        /// </summary>
        public static void BeginStaticReset()
        {
        }

        /// <summary>
        /// Restores all static vectors to their initial values
        /// </summary>
        public static void ResetStatics()
        {
            // These values must stay identical to the field initialisers at the top of the struct.
            // Otherwise the constants would change after the first reset.
            mZero = new Vector3(0, 0, 0);
            mOne = new Vector3(1, 1, 1);
            mUnitX = new Vector3(1, 0, 0);
            mUnitY = new Vector3(0, 1, 0);
            mUnitZ = new Vector3(0, 0, 1);
            mMaxValue = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            mMinValue = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            mForward = new Vector3(0, 0, 1);
            mUp = new Vector3(0, 1, 0);
        }

        /// <summary>
        /// Version change: puts the static vectors back to their initial values
        /// </summary>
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

        /// <summary>
        /// Increments the global reset counter
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public static void CountStaticReset()
        {
            // The increment is a read-modify-write and is not atomic. Callers on several threads
            // need their own synchronisation to keep the count exact. The method attributes keep
            // this call out of inlining and JIT optimisation.
            Frontend.VersionManager.ResetCounter++;
        }
        #endregion
    }
}
