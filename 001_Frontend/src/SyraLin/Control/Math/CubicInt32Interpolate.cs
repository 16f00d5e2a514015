/*
 * Interpolates integer keyframes with a cubic through the previous, current, next and following
 * key values, using the int interpolator.
 */
namespace SyraLin.Control.Math
{
    public class CubicInt32Interpolate : InterpolateBase<int>
    {
		#region Constructors
        public CubicInt32Interpolate(RequestSingle x, Pair[] values)
            :base(x, values)
        {
        }
		#endregion
		#region Methods
        protected override int GetValue(int y0, int y1, int y2, int y3, float t)
        {
            return m_Interpolator.Cubic(y0, y1, y2, y3, t);
        }
		#endregion
    }
}
