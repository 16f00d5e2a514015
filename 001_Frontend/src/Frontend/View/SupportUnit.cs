/*
 * Mirrors an ISupportUnit into plain public fields. The constructor copies the unit id, slot,
 * upgrade level and last merge result and subscribes to the unit's OnChange. Each later change
 * recopies those four fields and then raises Changed.
 */
using GameState;
using SyraLin.Network;

namespace Frontend.View
{
    public class SupportUnit
    {
        public int MDUnitId;
        public byte Slot;
        public short UpgradeLevel;
        public byte LastMergeResult;

        private ISupportUnit m_ISupportUnit;

        public SupportUnit(ISupportUnit _unit)
        {
            m_ISupportUnit = _unit;

            MDUnitId = m_ISupportUnit.MDUnitId;
            Slot = m_ISupportUnit.Slot;
            UpgradeLevel = m_ISupportUnit.UpgradeLevel;
            LastMergeResult = m_ISupportUnit.LastMergeResult;

            m_ISupportUnit.OnChange += OnChange;
        }

        private void OnChange(ChangeReason reason)
        {
            MDUnitId = m_ISupportUnit.MDUnitId;
            Slot = m_ISupportUnit.Slot;
            UpgradeLevel = m_ISupportUnit.UpgradeLevel;
            LastMergeResult = m_ISupportUnit.LastMergeResult;

            // The fields are refreshed before Changed is raised, so handlers already read the new
            // values.
            if (Changed != null)
            {
                Changed();
            }
        }

        public override bool Equals(object obj)
        {
            // Only an ISupportUnit is compared by value. This class declares no interfaces, so
            // comparing two SupportUnit objects falls through to base.Equals.
            if (obj is ISupportUnit)
            {
                return Equals(obj as ISupportUnit);
            }

            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        private bool Equals(ISupportUnit _unit)
        {
            return MDUnitId == _unit.MDUnitId &&
                Slot == _unit.Slot &&
                UpgradeLevel == _unit.UpgradeLevel &&
                LastMergeResult == _unit.LastMergeResult;
        }

        public event Changed Changed;
    }
}
