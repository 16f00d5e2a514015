/*
 * A step function over boolean keyframes: returns the Y of the last key whose X is at or below the
 * input. Inputs before the first key take the first key's value. Keys must be non-empty and in
 * ascending X.
 */
namespace SyraLin.Control.Math
{
    public class NoInterpolateBool
    {
        public struct Pair
        {
            public float X;
            public bool Y;
        }
		#region Constructors
        public NoInterpolateBool(RequestSingle x, Pair[] values)
        {
            m_Input = x;
            m_Values = values;
        }
		#endregion
		#region Fields
        private RequestSingle m_Input;
        private Pair[] m_Values;
		#endregion
		#region Methods
        public bool GetY()
        {
            float x = m_Input();

            if (x < m_Values[0].X)
            {
                return m_Values[0].Y;
            }

            int emax = m_Values.Length - 1;
            if (x >= m_Values[emax].X)
            {
                return m_Values[emax].Y;
            }

            int i = 0;
            while (x >= m_Values[i].X && i != emax)
            {
                ++i;
            }

            // For keys at X 0, 1 and 2 with x=1.5, the loop stops at i=2 and key 1's value is
            // returned. An input exactly on a key's X selects that key.
            return m_Values[i - 1].Y;
        }
		#endregion
    }
}
