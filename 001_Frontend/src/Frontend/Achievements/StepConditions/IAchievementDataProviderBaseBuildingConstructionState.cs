/*
 * Supplies guided-step condition data for the current construction state of a base building; it
 * takes no arguments.
 */
using GameStaticData;
using Frontend.Achievements.StepConditions;

namespace Frontend.Achievements.StepConditions
{
	public interface IAchievementDataProviderBaseBuildingConstructionState
	{
		MDGuidedAchievementStepConditionBaseBuildingConstructionState GetBaseBuildingConstructionState();
	}
}
