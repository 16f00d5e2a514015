using System;
using System.Collections.Generic;
using SyraLin.Math;

namespace Frontend.ExtensionMethods
{
    /// <summary>
    /// Grid helpers on IntVector2 cells and Vector2 positions.
    /// </summary>
    public static class MathExtensionMethods
    {
        /// <summary>
        /// The grid cell as a world vector on the X/Z plane (Y = 0): grid Y goes to Z.
        /// </summary>
        public static Vector3 ToVector3X0Y(this IntVector2 _v)
        {
            return new Vector3(_v.X, 0f, _v.Y);
        }

        /// <summary>
        /// As ToVector3X0Y, each axis multiplied by the matching scale component.
        /// </summary>
        public static Vector3 ToVector3X0Y(this IntVector2 _v, Vector3 _scale)
        {
            return new Vector3(_v.X * _scale.X, 0f, _v.Y * _scale.Z);
        }

        public static Vector3 ToVector3X0Y(this Vector2 _v)
        {
            return new Vector3(_v.X, 0f, _v.Y);
        }

        public static Vector3 ToVector3X0Y(this Vector2 _v, Vector3 _scale)
        {
            return new Vector3(_v.X * _scale.X, 0f, _v.Y * _scale.Z);
        }

        /// <summary>
        /// All cells a straight line from _start to _end passes, both ends included, in order
        /// (Bresenham).
        /// </summary>
        public static List<IntVector2> GetFieldsOnLine(IntVector2 _start, IntVector2 _end)
        {
            List<IntVector2> fields = new List<IntVector2>();
            int x = _start.X, y = _start.Y;
            int dx = System.Math.Abs(_end.X - x), sx = x < _end.X ? 1 : -1;
            int dy = -System.Math.Abs(_end.Y - y), sy = y < _end.Y ? 1 : -1;
            int err = dx + dy;
            while (true)
            {
                fields.Add(new IntVector2(x, y));
                if (x == _end.X && y == _end.Y)
                    break;
                int e2 = 2 * err;
                if (e2 >= dy) { err += dy; x += sx; }
                if (e2 <= dx) { err += dx; y += sy; }
            }
            return fields;
        }
    }
}
