/*
 * Interpolates float keyframes with a cubic through the previous, current, next and following key
 * values, using the float interpolator.
 */
namespace SyraLin.Control.Math
{
    public class CubicSingleInterpolate : InterpolateBase<float>
    {
		#region Constructors
        public CubicSingleInterpolate(RequestSingle x, Pair[] values)
            :base(x, values)
        {
        }
		#endregion
		#region Methods
        protected override float GetValue(float y0, float y1, float y2, float y3, float t)
        {
            return m_Interpolator.Cubic(y0, y1, y2, y3, t);
        }
		#endregion
    }
}
