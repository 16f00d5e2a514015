/*
 * Takes the same amount check, play-out type and id as the can-play-out query, but returns
 * condition data instead of a bool.
 */
using GameStaticData;
using Frontend.Achievements.StepConditions;

namespace Frontend.Achievements.StepConditions
{
	public interface IAchievementDataProviderCombatPlayedOut
	{
		MDGuidedAchievementStepConditionCombatPlayedOut GetCombatPlayedOut(ECombatPlayOutAmountCheck _eCombatPlayOutAmountCheck, ECombatPlayOutType _eCombatPlayoutType, int _iMDId);
	}
}
