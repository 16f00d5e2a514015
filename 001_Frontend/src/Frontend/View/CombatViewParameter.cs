/*
 * Identifies one combat view: either a live combat against a base and target type, or a replay of
 * a stored combat report. Equals decides whether two parameters describe the same combat.
 */
using Frontend.Data;
using Frontend.View.Camera;
using SyraLin.Draw;
using SyraLin.Math;
using SimulationShared;
using SimulationShared.Combat;

namespace Frontend.View
{
	public class CombatViewParameter : ViewParameter
	{
		public long BaseId;
		public ECombatMode Mode;
		public CombatSetup.ETargetType TargetType;
		public CombatReport ReplayCombatReport;

		public CombatViewParameter(ECombatMode _eMode, long _baseId, CombatSetup.ETargetType _eTargetType)
		{
			Mode = _eMode;
			BaseId = _baseId;
			TargetType = _eTargetType;
			ReplayCombatReport = null;
		}

		/// <summary>
		/// For replays, BaseId is set to -1 and the target type is taken from the report, so the
		/// report must not be null.
		/// </summary>
		public CombatViewParameter(ECombatMode _eMode, CombatReport _replayCombatReport)
		{
			Mode = _eMode;
			BaseId = -1;
			ReplayCombatReport = _replayCombatReport;
			TargetType = ReplayCombatReport.TargetType;
		}

		public override bool Equals(object obj)
		{
			// Anything that is not a CombatViewParameter, including null, is never equal.
			CombatViewParameter _other = obj as CombatViewParameter;
			if (_other == null)
				return false;
			if (_other.Mode != Mode)
				return false;

			// Replays compare by report: the same instance or both null counts as equal, otherwise
			// the report guids decide. BaseId and TargetType are ignored.
			if (_other.Mode == ECombatMode.Replay)
			{
				if (ReplayCombatReport == _other.ReplayCombatReport)
					return true;

				if (ReplayCombatReport == null || _other.ReplayCombatReport == null)
					return false;

				return ReplayCombatReport.CombatReportGuid == _other.ReplayCombatReport.CombatReportGuid;
			}

			return (_other.BaseId == BaseId) && (_other.TargetType == TargetType);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}
}
