/*
 * Supplies guided-step condition data for the current view mode.
 */
using GameStaticData;
using Frontend.Achievements.StepConditions;

namespace Frontend.Achievements.StepConditions
{
	public interface IAchievementDataProviderCurrentViewMode
	{
		MDGuidedAchievementStepConditionCurrentViewMode GetCurrentViewMode();
	}
}
