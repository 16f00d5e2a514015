/*
 * Supplies guided-step fuel rod count condition data for a single requested fuel rod state.
 */
using GameStaticData;

namespace Frontend.Achievements.StepConditions
{
	public interface IAchievementDataProviderBaseFuelRodCount
	{
		MDGuidedAchievementStepConditionBaseFuelRodCount GetBaseFuelRodCount(MDGuidedAchievementStepConditionBaseFuelRodCount.EFuelRodState _fuelRodState);
	}
}
