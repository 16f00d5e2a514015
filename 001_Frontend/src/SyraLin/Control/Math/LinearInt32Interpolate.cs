/*
 * Interpolates integer keyframes linearly between the two keys around the input, ignoring the
 * outer neighbours.
 */
namespace SyraLin.Control.Math
{
    public class LinearInt32Interpolate : InterpolateBase<int>
    {
		#region Constructors
        public LinearInt32Interpolate(RequestSingle x, Pair[] values)
            :base(x, values)
        {
        }
		#endregion
		#region Methods
        protected override int GetValue(int y0, int y1, int y2, int y3, float t)
        {
            return m_Interpolator.Linear(y1, y2, t);
        }
		#endregion
    }
}
