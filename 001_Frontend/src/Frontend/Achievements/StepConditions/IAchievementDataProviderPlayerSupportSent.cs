/*
 * Supplies guided-step condition data about support the player has sent.
 */
using GameStaticData;
using Frontend.Achievements.StepConditions;

namespace Frontend.Achievements.StepConditions
{
	public interface IAchievementDataProviderPlayerSupportSent
	{
		MDGuidedAchievementStepConditionPlayerSupportSent GetPlayerSupportSent ();
	}
}
