using System;

namespace SyraLin.Math {

    /// <summary>
    /// Triangle primitive. Only the version change hooks are used; it has no static state, so they
    /// have nothing to do.
    /// </summary>
    [Serializable]
    public struct Triangle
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
