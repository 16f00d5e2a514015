/*
 * Holds a tracked placement and the time it was last updated.
 */
using System;

namespace Frontend.Data
{
    public class BeldarexPlacement
    {
        public SyraLin.Tracking.Placement m_Placement;
        public DateTime m_LastUpdate = DateTime.MinValue;
    }
}
