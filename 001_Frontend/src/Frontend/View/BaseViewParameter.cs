/*
 * Carries the arguments a base view is activated with: a mode, a base id, a combat target type and
 * a flag that forces clearing the base. Equals compares all four values, so two separately built
 * parameters with the same values count as equal.
 */
using SimulationShared.Combat;

namespace Frontend.View
{
    public class BaseViewParameter : ViewParameter
    {
        public long BaseId = 0;
        public EBaseViewMode Mode;

        public CombatSetup.ETargetType TargetType;

        public bool ForceClearBase = false;

        public BaseViewParameter(EBaseViewMode _eMode, long _baseId, CombatSetup.ETargetType _eTargetType, bool _bForceClearBase = false)
        {
            Mode = _eMode;
            BaseId = _baseId;
            TargetType = _eTargetType;
            ForceClearBase = _bForceClearBase;
        }

        public override bool Equals(object obj)
        {
            BaseViewParameter param = obj as BaseViewParameter;
            if (param == null)
            {
                return false;
            }

            return param.Mode == this.Mode && param.BaseId == this.BaseId && param.TargetType == this.TargetType && param.ForceClearBase == this.ForceClearBase;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
