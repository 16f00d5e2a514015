/*
 * Combines two scalar producers into a vector producer; each GetX call evaluates x, then y, and
 * returns a new SyraLin.Math.Vector2.
 */
namespace SyraLin.Control.Math
{
    public class Vector2
    {
		#region Fields
        protected RequestSingle m_X;
        protected RequestSingle m_Y;
		#endregion
		#region Constructors
        public Vector2(RequestSingle x, RequestSingle y)
        {
            m_X = x;
            m_Y = y;
        }
		#endregion
		#region Methods
        public SyraLin.Math.Vector2 GetX()
        {
            return new SyraLin.Math.Vector2(m_X(), m_Y());
        }
		#endregion
    }
}
