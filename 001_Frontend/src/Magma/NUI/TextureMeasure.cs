/*
 * Pairs a float amount with a unit, compares values by both fields, and converts an amount into a
 * fraction of a dimension.
 */
namespace Magma.NUI
{
    public struct TextureMeasure
    {
        public float Count { get; set; }
        public TextureUnit Unit { get; set; }

        /// <summary>
        /// Values made here are always tagged as Percent.
        /// </summary>
        public static TextureMeasure FromCount(float count)
        {
            return new TextureMeasure { Count = count, Unit = TextureUnit.Percent };
        }

        public static bool operator ==(TextureMeasure a, TextureMeasure b)
        {
            return a.Unit == b.Unit && a.Count == b.Count;
        }

        public static bool operator !=(TextureMeasure a, TextureMeasure b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is TextureMeasure && (this == (TextureMeasure)obj);
        }

        public override int GetHashCode()
        {
            return Count.GetHashCode() ^ Unit.GetHashCode();
        }

        /// <summary>
        /// A Percent amount is returned unchanged; any other unit is divided by _fDimensions, so 64
        /// over 256 gives 0.25. A zero dimension yields infinity or NaN through float division
        /// rather than an exception.
        /// </summary>
        public static float GetPercent(float _fCount, TextureUnit _unit, float _fDimensions)
        {
            if (_unit == TextureUnit.Percent)
            {
                return _fCount;
            }
            else return _fCount / _fDimensions;
        }

        public override string ToString()
        {
            return Count + " " + Unit;
        }
    }
}
