/*
 * Supplies guided-step condition data for the current view type.
 */
using GameStaticData;
using Frontend.Achievements.StepConditions;

namespace Frontend.Achievements.StepConditions
{
	public interface IAchievementDataProviderCurrentViewType
	{
		MDGuidedAchievementStepConditionCurrentViewType GetCurrentViewType();
	}
}
