/*
 * Supplies guided-step condition data for the current placement state of a base building; it takes
 * no arguments.
 */
using GameStaticData;
using Frontend.Achievements.StepConditions;

namespace Frontend.Achievements.StepConditions
{
	public interface IAchievementDataProviderBaseBuildingPlacementState
	{
		MDGuidedAchievementStepConditionBaseBuildingPlacementState GetBaseBuildingPlacementState();
	}
}
