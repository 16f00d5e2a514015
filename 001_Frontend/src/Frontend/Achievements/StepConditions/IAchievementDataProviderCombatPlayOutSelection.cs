/*
 * Supplies guided-step condition data for the current combat play-out selection.
 */
using GameStaticData;
using Frontend.Achievements.StepConditions;

namespace Frontend.Achievements.StepConditions
{
	public interface IAchievementDataProviderCombatPlayOutSelection
	{
		MDGuidedAchievementStepConditionCombatPlayOutSelection GetCombatPlayOutSelection();
	}
}
