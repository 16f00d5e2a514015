namespace SimulationShared.Combat.Math
{
    /// <summary>
    /// Simple implementation of a circle with fixed point integer value for the radius.
    /// </summary>
    public class Circle
    {
        private FixedPointVector2 m_Position;
        private int m_iRadius;

        public FixedPointVector2 Center { get { return m_Position; } }

        public int Radius { get { return m_iRadius; } }

        public Circle(FixedPointVector2 _pos, int _iRadius)
        {
            m_Position = _pos;
            m_iRadius = _iRadius;
        }

        /// <summary>
        /// Checks to determine if a point is contained within this circle.
        /// </summary>
        /// <param name="_point">Point which needs to be checked.</param>
        /// <returns>Returns true if the given point is inside this circle; returns false otherwise.</returns>
        public bool Intersects(FixedPointVector2 _point)
        {
            long intSquared = FixedPointVector2.GetDistanceSquared(m_Position, _point);
            // The test is strict, so a point exactly on the edge counts as outside; radius 3 at
            // distance 3 gives false. Squaring in long avoids int overflow for radii above 46340.
            return intSquared < ((long)m_iRadius * (long)m_iRadius);
        }

        /// <summary>
        /// Checks to determine if a point is contained within this circle.
        /// </summary>
        /// <param name="_iX">X coordinate.</param>
        /// <param name="_iY">Y coordinate.</param>
        /// <returns>Returns true if the given point is inside this circle; returns false otherwise.</returns>
        public bool Intersects(int _iX, int _iY)
        {
            // Behaves the same as the vector overload, including the strict edge test.
            return Intersects(new FixedPointVector2(_iX, _iY));
        }
    }
}
