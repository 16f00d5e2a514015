/*
 * Interpolates float keyframes linearly between the two keys around the input, ignoring the outer
 * neighbours the base supplies.
 */
namespace SyraLin.Control.Math
{
    public class LinearSingleInterpolate : InterpolateBase<float>
    {
		#region Constructors
        public LinearSingleInterpolate(RequestSingle x, Pair[] values)
            :base(x, values)
        {
        }
		#endregion
		#region Methods
        protected override float GetValue(float y0, float y1, float y2, float y3, float t)
        {
            return m_Interpolator.Linear(y1, y2, t);
        }
		#endregion
    }
}
