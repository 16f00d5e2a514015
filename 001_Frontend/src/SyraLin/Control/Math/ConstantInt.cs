/*
 * Holds one integer fixed at construction; GetX serves as its producer delegate.
 */
namespace SyraLin.Control.Math
{
    class ConstantInt
    {
		#region Fields
        protected int m_X;
		#endregion
		#region Constructors
        public ConstantInt(int x)
        {
            m_X = x;
        }
		#endregion
		#region Methods
        public int GetX()
        {
            return m_X;
        }
		#endregion
    }
}
