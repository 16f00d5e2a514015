using System;

namespace SyraLin.Math {

    /// <summary>
    /// Integer grid cell (X, Y). A cell packs into one int key as (X &lt;&lt; 16) | Y, the layout of
    /// the server's coordinates and the map data (e.g. 0x00050003 is X 5, Y 3).
    /// </summary>
    [Serializable]
    public struct IntVector2 : IEquatable<IntVector2>
    {
        private static IntVector2 mZero = new IntVector2(0, 0);

        /// <summary>
        /// X component
        /// </summary>
        public int X;

        /// <summary>
        /// Y component
        /// </summary>
        public int Y;

        /// <summary>
        /// IntVector2 Constructor
        /// </summary>
        public IntVector2(int x, int y)
        {
            this.X = x;
            this.Y = y;
        }

        /// <summary>
        /// Unpacks a key made by ToInt: X from the high 16 bits, Y from the low 16 bits
        /// </summary>
        public IntVector2(int key)
        {
            this.X = key >> 16;
            this.Y = key & 0xFFFF;
        }

        /// <summary>
        /// Unpacks an unsigned key: X from the high 16 bits, Y from the low 16 bits
        /// </summary>
        public IntVector2(uint key)
        {
            this.X = (int)(key >> 16);
            this.Y = (int)(key & 0xFFFF);
        }

        public override string ToString()
        {
            return string.Format("({0}, {1})", X, Y);
        }

        #region Properties
        /// <summary>
        /// Cell (0, 0)
        /// </summary>
        public static IntVector2 Zero
        {
            get { return mZero; }
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// Packs the cell into one key, X in the high 16 bits and Y in the low 16 bits
        /// </summary>
        public int ToInt()
        {
            return (X << 16) | (Y & 0xFFFF);
        }
        #endregion

        #region Static Functions
        /// <summary>
        /// Euclidean distance between two cells
        /// </summary>
        public static double GetDistance(IntVector2 left, IntVector2 right)
        {
            return System.Math.Sqrt(GetDistanceSquared(left, right));
        }

        /// <summary>
        /// Squared Euclidean distance between two cells
        /// </summary>
        public static int GetDistanceSquared(IntVector2 left, IntVector2 right)
        {
            int dif_x = left.X - right.X;
            int dif_y = left.Y - right.Y;
            return dif_x * dif_x + dif_y * dif_y;
        }
        #endregion

        #region Contract implementation
        public bool Equals(IntVector2 other)
        {
            return X == other.X && Y == other.Y;
        }

        public override bool Equals(object obj)
        {
            return (obj is IntVector2) ? Equals((IntVector2)obj) : false;
        }

        public override int GetHashCode()
        {
            return ToInt();
        }
        #endregion

        #region Operators
        public static bool operator ==(IntVector2 left, IntVector2 right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(IntVector2 left, IntVector2 right)
        {
            return !left.Equals(right);
        }

        public static IntVector2 operator +(IntVector2 left, IntVector2 right)
        {
            return new IntVector2(left.X + right.X, left.Y + right.Y);
        }

        public static IntVector2 operator -(IntVector2 left, IntVector2 right)
        {
            return new IntVector2(left.X - right.X, left.Y - right.Y);
        }

        /// <summary>
        /// Component wise multiplication, e.g. by (1, -1) to flip an axis
        /// </summary>
        public static IntVector2 operator *(IntVector2 left, IntVector2 right)
        {
            return new IntVector2(left.X * right.X, left.Y * right.Y);
        }
        #endregion

        #region Static State Reset
        /// <summary>
        /// Restores the static cell to its initial value
        /// </summary>
        public static void ResetStatics()
        {
            mZero = new IntVector2(0, 0);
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
