/*
 * Finds the keyframe segment around the current input and hands four neighbouring Y values plus a
 * 0-to-1 position to the subclass. Inputs at or beyond either end return the first or last Y. A
 * neighbour past either end repeats the edge key. Keys must be non-empty and in ascending X.
 */
namespace SyraLin.Control.Math
{
    public abstract class InterpolateBase<T>
    {
        public struct Pair
        {
            public float X;
            public T Y;
        }

        protected SyraLin.Math.Interpolation.IInterpolator<T> m_Interpolator;
        public InterpolateBase(RequestSingle x, Pair[] values)
        {
            m_Input = x;
            m_Values = values;
            m_Interpolator = SyraLin.Math.Interpolation.Create<T>();
        }

        private RequestSingle m_Input;
        private Pair[] m_Values;

        public T GetY()
        {
            float x = m_Input();

            if (x <= m_Values[0].X)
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
            --i;
            Pair p0 = m_Values[i];
            if (i >= emax)
            {
                return p0.Y;
            }
            Pair p1 = m_Values[i + 1];
            // For keys at X 0, 10 and 20 with x=5, the loop stops at i=1 and then steps back to
            // i=0. That gives t=0.5, p_1 as key 0 repeated, and p2 as key 2.
            float t = (x - p0.X) / (p1.X - p0.X);
            Pair p_1 = i <= 0 ? p0 : m_Values[i - 1];
            Pair p2 = i >= m_Values.Length - 2 ? p1 : m_Values[i + 2];
            return GetValue(p_1.Y, p0.Y, p1.Y, p2.Y, t);
        }

        protected abstract T GetValue(T y0, T y1, T y2, T y3, float t);
    }
}
