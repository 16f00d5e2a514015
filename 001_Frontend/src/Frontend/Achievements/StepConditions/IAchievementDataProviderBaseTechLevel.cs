/*
 * Supplies guided-step condition data for the current tech level of the base.
 */
using GameStaticData;
using Frontend.Achievements.StepConditions;

namespace Frontend.Achievements.StepConditions
{
	public interface IAchievementDataProviderBaseTechLevel
	{
		MDGuidedAchievementStepConditionBaseTechLevel GetBaseTechLevel();
	}
}
