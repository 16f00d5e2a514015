/*
 * Returns whether the player has the given amount of a resource type; the condition is passed
 * along with them.
 */
using GameStaticData;
using Frontend.Achievements.StepConditions;

namespace Frontend.Achievements.StepConditions
{
	public interface IAchievementDataProviderPlayerHasResources
	{
		bool GetPlayerHasResources (MDGuidedAchievementStepConditionPlayerHasResources _condition, EResourceType _eResourceType, int _iAmount);
	}
}
