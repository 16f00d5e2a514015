/*
 * Returns a plain bool saying whether combat can play out for the given amount check, play-out
 * type and id.
 */
using GameStaticData;

namespace Frontend.Achievements.StepConditions
{
	public interface IAchievementDataProviderCombatCanPlayOut
	{
		bool GetCombatCanPlayOut(ECombatPlayOutAmountCheck _eCombatPlayOutAmountCheck, ECombatPlayOutType _eCombatPlayoutType, int _iMDId);
	}
}
