using System;

namespace SyraLin.Math {

    /// <summary>
    /// Scale, rotation (quaternion) and translation of a transform. Only the version change hooks
    /// are used; it has no static state, so they have nothing to do.
    /// </summary>
    [Serializable]
    public struct SQT
    {
        internal static void VersionChangeReset()
        {
        }

        internal static void VersionChangeRestart()
        {
        }

        internal static void VersionChangeInit()
        {
        }
    }
}
