using System;

namespace SyraLin.Math {

    /// <summary>
    /// Float helpers: clamping, interpolation, angle conversion and Bezier points
    /// </summary>
    public static class MathTools
    {
        public const float Pi = (float)System.Math.PI;
        public const float PIOverTwo = (float)(System.Math.PI / 2);
        public const float TWO_PI = (float)(System.Math.PI * 2);

        /// <summary>
        /// Tolerance of FloatEqual
        /// </summary>
        private const double Epsilon = 1e-6;

        public static float DegreesToRadians(float degrees)
        {
            return degrees * (Pi / 180f);
        }

        public static float RadiansToDegrees(float radians)
        {
            return radians * (180f / Pi);
        }

        public static float Clamp(float value, float min, float max)
        {
            return value < min ? min : (value > max ? max : value);
        }

        public static double Clamp(double value, double min, double max)
        {
            return value < min ? min : (value > max ? max : value);
        }

        public static T Clamp<T>(T value, T min, T max) where T : IComparable<T>
        {
            if (value.CompareTo(min) < 0)
                return min;
            if (value.CompareTo(max) > 0)
                return max;
            return value;
        }

        /// <summary>
        /// from + amount * (to - from); the amount is not clamped
        /// </summary>
        public static float Lerp(float from, float to, float amount)
        {
            return from + amount * (to - from);
        }

        /// <summary>
        /// True if the two values differ by less than 1e-6 (also called as value.FloatEqual(other))
        /// </summary>
        public static bool FloatEqual(this double a, double b)
        {
            return System.Math.Abs(a - b) < Epsilon;
        }

        /// <summary>
        /// Point at t (0..1) on the cubic Bezier curve p0..p3
        /// </summary>
        public static Vector3 CalculateBezierPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
        {
            float u = 1 - t;
            return p0 * (u * u * u) + p1 * (3 * u * u * t) + p2 * (3 * u * t * t) + p3 * (t * t * t);
        }

        /// <summary>
        /// Point at t (0..1) on the Bezier curve from p0 over the control point p1 to p2
        /// </summary>
        public static Vector3 CalculateCubicPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2)
        {
            float u = 1 - t;
            return p0 * (u * u) + p1 * (2 * u * t) + p2 * (t * t);
        }

        /// <summary>
        /// Point at t (0..1) on the Bezier curve over points[start .. start + count - 1] (de Casteljau)
        /// </summary>
        public static Vector3 GetBezierPoint(float t, Vector3[] points, int start, int count)
        {
            Vector3[] work = new Vector3[count];
            Array.Copy(points, start, work, 0, count);
            for (int level = count - 1; level > 0; --level)
            {
                for (int i = 0; i < level; ++i)
                {
                    work[i] = Vector3.Lerp(work[i], work[i + 1], t);
                }
            }
            return work[0];
        }

        #region Static State Reset
        // MathTools has only constants, so the version change hooks have nothing to do.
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
