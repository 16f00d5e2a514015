/*
 * Supplies guided-step combat result condition data, chosen by the looted resource type.
 */
using GameStaticData;
using Frontend.Achievements.StepConditions;

namespace Frontend.Achievements.StepConditions
{
	public interface IAchievementDataProviderCombatResult
	{
		MDGuidedAchievementStepConditionCombatResult GetCombatResult(EResourceType _lootedResourceType);
	}
}
