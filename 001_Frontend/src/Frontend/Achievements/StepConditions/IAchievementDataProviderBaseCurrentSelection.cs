/*
 * Supplies guided-step condition data for whatever is currently selected in the base.
 */
using GameStaticData;
using Frontend.Achievements.StepConditions;

namespace Frontend.Achievements.StepConditions
{
	public interface IAchievementDataProviderBaseCurrentSelection
	{
		MDGuidedAchievementStepConditionBaseCurrentSelection GetBaseCurrentSelection();
	}
}
