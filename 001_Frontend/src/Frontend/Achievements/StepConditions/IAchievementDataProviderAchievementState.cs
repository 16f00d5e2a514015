/*
 * Supplies guided-step condition data about the state of a single given achievement.
 */
using GameStaticData;
using Frontend.Achievements.StepConditions;

namespace Frontend.Achievements.StepConditions
{
	public interface IAchievementDataProviderAchievementState
	{	
		MDGuidedAchievementStepConditionAchievementState GetAchievementState(EAchievement _eAchievement);
	}
}
