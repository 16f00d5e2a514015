/*
 * Pairs an axis vector with an angle as a serializable value type with exact value equality. Three
 * private static instances for the unit axes at zero angle are rebuilt by ResetStaticState, which
 * each of the three version-change hooks calls. ClearStaticState leaves them untouched.
 */
using SyraLin.Math.Attributes;
using System;

namespace SyraLin.Math
{
    [Serializable]
    public struct AxisAngle : IEquatable<AxisAngle>
    {
        public Vector3 Axis;
        public float Angle;

        public AxisAngle(Vector3 aAxis, float aAngle)
        {
            this.Axis = aAxis;
            this.Angle = aAngle;
        }

        public override string ToString()
        {
            return ToString(null);
        }

        /// <summary>
        /// Passes the same format string to both the axis and the angle; the parameterless ToString
        /// passes null for the default form.
        /// </summary>
        public string ToString(string format)
        {
            return string.Format("({0}, {1})", this.Axis.ToString(format), this.Angle.ToString(format));
        }

        public bool Equals(AxisAngle other)
        {
            // Compares exactly with no tolerance, so values that differ only by rounding are
            // unequal, and a NaN angle never equals itself.
            return this.Axis == other.Axis && this.Angle == other.Angle;
        }

        public override bool Equals(object obj)
        {
            // Any object that is not a boxed AxisAngle, null included, compares unequal.
            return obj is AxisAngle && this.Equals((AxisAngle)obj);
        }

        public override int GetHashCode()
        {
            // Combines the two component hashes by addition.
            return this.Axis.GetHashCode() + this.Angle.GetHashCode();
        }

        
        private static AxisAngle mUnitX = new AxisAngle(Vector3.UnitX, 0);
        private static AxisAngle mUnitY = new AxisAngle(Vector3.UnitY, 0);
        private static AxisAngle mUnitZ = new AxisAngle(Vector3.UnitZ, 0);
        public static void ClearStaticState()
        {
        }
        public static void ResetStaticState()
        {
            mUnitX = new AxisAngle(Vector3.UnitX, 0);
            mUnitY = new AxisAngle(Vector3.UnitY, 0);
            mUnitZ = new AxisAngle(Vector3.UnitZ, 0);
        }
        /// <summary>
        /// NoInlining and NoOptimization keep this increment of the shared reset counter as a real
        /// call.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute((System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.NoOptimization))]
        public static void IncrementResetCounter()
        {
            global::Frontend.VersionManager.ResetCounter++;
        }

        /// <summary>
        /// Version change: puts the static fields back to their initial values.
        /// </summary>
        internal static void VersionChangeReset()
        {
            ResetStaticState();
        }

        internal static void VersionChangeRestart()
        {
            ResetStaticState();
        }

        internal static void VersionChangeInit()
        {
            ResetStaticState();
        }
    }
}
