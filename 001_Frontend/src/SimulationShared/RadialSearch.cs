/*
 * Walks integer grid positions around a centre, nearest first. GetSortedOffsets builds a table of
 * offsets inside a disc of radius at least 32, sorted by distance and numbered by distance layer,
 * and caches it in s_SortedOffsets so smaller radii reuse it. GetSortedPositions wraps that table
 * in a RadialPositionList whose enumerator adds the centre to each offset and stops past the
 * requested distance. The VersionChange methods replace the cache with an empty list, so the next
 * call rebuilds it.
 */
using SyraLin.Math;
using System.Collections.Generic;
using System;

namespace SimulationShared
{
    public static class RadialSearch
    {
        private class RadialPositionList : IEnumerable<IntVector2>
        {
            private List<CoordOffset> m_SortedOffsets;
            private IntVector2 m_PosCenter;
            private double m_fMaxDistance;

            internal RadialPositionList(double _fMaxDistance, IntVector2 _PosCenter)
            {
                m_fMaxDistance = _fMaxDistance;
                // Keeps the table current at construction; a later rebuild assigns a new list to
                // s_SortedOffsets and leaves this reference as it is.
                m_SortedOffsets = GetSortedOffsets (_fMaxDistance);
                m_PosCenter = _PosCenter;
            }

            IEnumerator<IntVector2> IEnumerable<IntVector2>.GetEnumerator()
            {
                return new Enumerator (this);
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return new Enumerator (this);
            }

            private class Enumerator : IEnumerator<IntVector2>
            {
                private RadialPositionList m_Parent;
                private int m_iIndex; 

                public Enumerator (RadialPositionList _parent)
                {
                    m_Parent = _parent;
                    m_iIndex = -1;
                }

                public void Reset ()
                {
                    m_iIndex = -1;
                }

                IntVector2 IEnumerator<IntVector2>.Current {get {return m_Parent.m_SortedOffsets[m_iIndex].Coord + m_Parent.m_PosCenter;}}
                object System.Collections.IEnumerator.Current {get {return m_Parent.m_SortedOffsets[m_iIndex].Coord + m_Parent.m_PosCenter;}}

                public bool MoveNext ()
                {
                    m_iIndex++;
                    // The table is sorted, so the first entry past the limit ends the walk.
                    // Example: limit 1.5 around (5, 5) yields (5, 5), four neighbours at distance
                    // 1 and four diagonals at about 1.414, then stops at distance 2.
                    if (m_iIndex >= m_Parent.m_SortedOffsets.Count || m_Parent.m_SortedOffsets[m_iIndex].Distance > m_Parent.m_fMaxDistance)
                        return false;
                    return true;
                }

                public void Dispose() { }
            }
        }

        public struct CoordOffset
        {
            public IntVector2 Coord;
            public double Distance;
            /// <summary>
            /// Rank of the distinct distance: the origin is 0, distance 1 is 1, about 1.414 is 2
            /// and distance 2 is 3.
            /// </summary>
            public int Layer;
        }

        private static Comparison<CoordOffset> comparison;

        public static IEnumerable<IntVector2> GetSortedPositions(double _fMaxDistance, IntVector2 _PosCenter)
        {
            return new RadialPositionList (_fMaxDistance, _PosCenter);
        }

        static List<CoordOffset> s_SortedOffsets = new List<CoordOffset>(1024);
        public static List<CoordOffset> GetSortedOffsets(double _fMaxDistance)
        {
            List<CoordOffset> rtn = s_SortedOffsets;
            // Once built, the table is reused whenever its farthest entry reaches the request;
            // after a request of 10 it ends at distance 32, so requests up to 32 skip the rebuild.
            if (rtn.Count != 0 && rtn [rtn.Count-1].Distance >= _fMaxDistance)
                return rtn;

            // Never below 32, so small requests build a table that later larger ones can reuse.
            int max = Math.Max((int)Math.Ceiling(_fMaxDistance), 32);
            rtn = new List<CoordOffset>(max * max);
            CoordOffset c = new CoordOffset();
            c.Coord = IntVector2.Zero;
            for (int y=-max; y <= max; ++y)
                for (int x = -max; x <= max; ++x)
                {
                    int dSquared = x * x + y * y;
                    if(dSquared <= max*max)
                    {
                        c.Coord.X = x;
                        c.Coord.Y = y;
                        c.Distance = Math.Sqrt(dSquared);
                        c.Layer = 0;
                        rtn.Add(c);
                    }
                }

            if (comparison == null)
                comparison = (a, b) => a.Distance.CompareTo(b.Distance);
            // List.Sort is not stable, so offsets at equal distance have no fixed order among
            // themselves.
            rtn.Sort(comparison);

            int newLayer = 0;
            // Starts at 1 because the first entry, the origin, keeps layer 0.
            for(int i=1; i < rtn.Count; ++i)
            {
                c = rtn[i];
                if (c.Distance > rtn[i - 1].Distance)
                    newLayer++;

                c.Layer = newLayer;
                rtn[i] = c;
            }
            s_SortedOffsets = rtn;
            return rtn;
        
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
        static public void CctorBlocks() {
            Frontend.VersionManager.ResetCounter++;
        }
        static public void __AotBlock2_EnumeratorOverflow() {
            // Leaves s_SortedOffsets null, so __AotBlock3_EnumeratorOverflow has to follow before
            // GetSortedOffsets reads Count from it, as VersionChangeReset does.
            comparison = null;
            s_SortedOffsets = null;
        }

        static public void __AotBlock3_EnumeratorOverflow()
        {
            s_SortedOffsets = new List<CoordOffset>(1024);
        }

        /// <summary>
        /// Called by Frontend.VersionManager on a build switch: no comparison yet and an empty
        /// offset table, as the static initializers leave them.
        /// </summary>
        public static void VersionChangeReset()
        {
            __AotBlock2_EnumeratorOverflow();
            __AotBlock3_EnumeratorOverflow();
            CctorBlocks();
        }

        public static void VersionChangeRestart()
        {
            __AotBlock3_EnumeratorOverflow();
        }

        public static void VersionChangeInit()
        {
            __AotBlock3_EnumeratorOverflow();
        }
    }
}
