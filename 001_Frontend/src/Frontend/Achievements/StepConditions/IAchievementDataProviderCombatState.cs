/*
 * Supplies guided-step condition data for the current combat state.
 */
using GameStaticData;
using Frontend.Achievements.StepConditions;

namespace Frontend.Achievements.StepConditions
{
	public interface IAchievementDataProviderCombatState
	{
		MDGuidedAchievementStepConditionCombatState GetCombatState();
	}
}
