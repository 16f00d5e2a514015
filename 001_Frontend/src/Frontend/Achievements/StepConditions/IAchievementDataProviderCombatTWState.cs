/*
 * Supplies guided-step condition data for the current combat TW state.
 */
using GameStaticData;
using Frontend.Achievements.StepConditions;

namespace Frontend.Achievements.StepConditions
{
	public interface IAchievementDataProviderCombatTWState
	{
		MDGuidedAchievementStepConditionCombatTWState GetCombatTWState ();
	}
}
