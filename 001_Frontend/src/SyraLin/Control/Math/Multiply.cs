/*
 * Returns the product of two scalar producers, evaluating both on every call.
 */
namespace SyraLin.Control.Math
{
    public class Multiply
    {
		public Multiply(RequestSingle a, RequestSingle b)
		{
			m_A = a;
			m_B = b;
		}
		
		public float GetX()
		{
			return m_A()*m_B();
		}
		
		protected RequestSingle m_A;
		protected RequestSingle m_B;
	}
}
