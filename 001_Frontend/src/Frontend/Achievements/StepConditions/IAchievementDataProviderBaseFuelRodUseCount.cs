/*
 * Supplies guided-step condition data on how often base fuel rods have been used.
 */
using GameStaticData;
using Frontend.Achievements.StepConditions;

namespace Frontend.Achievements.StepConditions
{
	public interface IAchievementDataProviderBaseFuelRodUseCount
	{
		MDGuidedAchievementStepConditionBaseFuelRodUseCount GetBaseFuelRodUseCount();
	}
}
