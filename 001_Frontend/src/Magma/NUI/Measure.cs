/*
 * A value that pairs a numeric count with a unit. Two values are equal only when both fields
 * match, and the count is printed with invariant culture. It is read from a stream as a four-byte
 * single followed by a one-byte unit.
 */
using System;
using System.Globalization;
using System.IO;

namespace Magma.NUI
{
    public struct Measure
    {
        public float Count { get; set; }

        public Unit Unit { get; set; }

        public static bool operator ==(Measure _a, Measure _b)
        {
            return _a.Unit == _b.Unit && _a.Count == _b.Count;
        }

        public static bool operator !=(Measure _a, Measure _b)
        {
            return !(_a == _b);
        }

        public override bool Equals(Object _obj)
        {
            return _obj is Measure && this == (Measure)_obj;
        }

        public override int GetHashCode()
        {
            return Count.GetHashCode() ^ Unit.GetHashCode();
        }

        public override string ToString()
        {
            // Invariant culture keeps the decimal separator a dot, so a count of 1.5 prints as
            // "1.5", then a space, then the unit name, whatever the locale.
            return Convert.ToDouble(Count).ToString(CultureInfo.InvariantCulture) + " " + Unit;
        }

        public static Measure Deserialize(BinaryReader reader)
        {
            return new Measure
            {
                Count	= reader.ReadSingle(),
                Unit	= (Unit)reader.ReadByte()
            };
        }
    }
}
