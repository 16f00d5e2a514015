/*
 * Gives angle constants in radians; three are aliases of MathTools constants, so both classes
 * yield identical float values.
 */
using System;

namespace SyraLin.Math {

    /// <summary>
    /// Angle constants in radians
    /// </summary>
    public static class MathHelper
    {
        public const float Pi = MathTools.Pi;
        public const float PiOver2 = MathTools.PIOverTwo;
        /// <summary>
        /// MathTools has no quarter-pi constant, so this one is computed in double, then cast to
        /// float.
        /// </summary>
        public const float PiOver4 = (float)(System.Math.PI / 4);
        public const float TwoPi = MathTools.TWO_PI;
    }
}
