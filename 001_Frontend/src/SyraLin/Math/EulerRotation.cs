using System;

namespace SyraLin.Math {

    /// <summary>
    /// Euler angles in radians: X pitch, Y yaw, Z roll (Matrix.FromEulerRotation builds the matrix)
    /// </summary>
    [Serializable]
    public struct EulerRotation
    {
        public float X;
        public float Y;
        public float Z;

        public EulerRotation(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public override string ToString()
        {
            return string.Format("({0}, {1}, {2})", X, Y, Z);
        }

        /// <summary>
        /// Angles of a rotation matrix made by Matrix.FromEuler (roll, then pitch, then yaw)
        /// </summary>
        public static EulerRotation FromMatrix(Matrix m)
        {
            float sinX = MathTools.Clamp(-m.M32, -1f, 1f);
            float x = (float)System.Math.Asin(sinX);
            if (System.Math.Abs(sinX) > 0.9999f)
            {
                // Looking straight up or down: yaw and roll turn about the same axis, so all of it
                // goes to yaw.
                return new EulerRotation(x, (float)System.Math.Atan2(-m.M13, m.M11), 0);
            }
            return new EulerRotation(x, (float)System.Math.Atan2(m.M31, m.M33), (float)System.Math.Atan2(m.M12, m.M22));
        }

        #region Static State Reset
        // EulerRotation has no static state, so the version change hooks have nothing to do.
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
