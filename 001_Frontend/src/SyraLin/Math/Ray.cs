using System;

namespace SyraLin.Math {

    /// <summary>
    /// Picking ray from Origin along Direction
    /// </summary>
    [Serializable]
    public struct Ray : IEquatable<Ray>
    {
        private static Ray mEmpty = new Ray();

        public Vector3 Origin;

        public Vector3 Direction;

        public override string ToString()
        {
            return string.Format("Origin:{0}, Direction:{1}", Origin, Direction);
        }

        /// <summary>
        /// Ray with zero origin and direction, returned where no ray can be made
        /// </summary>
        public static Ray Empty
        {
            get { return mEmpty; }
        }

        public bool Equals(Ray other)
        {
            return Origin == other.Origin && Direction == other.Direction;
        }

        public override bool Equals(object obj)
        {
            return (obj is Ray) ? Equals((Ray)obj) : false;
        }

        public override int GetHashCode()
        {
            return Origin.GetHashCode() + Direction.GetHashCode();
        }

        #region Static State Reset
        /// <summary>
        /// Restores the empty ray
        /// </summary>
        public static void ResetStatics()
        {
            mEmpty = new Ray();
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
