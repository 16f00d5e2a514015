/*
 * Supplies guided-step combat points condition data for the requested combat side.
 */
using GameStaticData;
using Frontend.Achievements.StepConditions;

namespace Frontend.Achievements.StepConditions
{
	public interface IAchievementDataProviderCombatPointsState
	{
		MDGuidedAchievementStepConditionCombatPointsState GetCombatPointsState(ECombatSide _eCombatSide);
	}
}
