/*
 * Returns a bool directly: whether the player holds the item the condition describes.
 */
using GameStaticData;

namespace Frontend.Achievements.StepConditions
{
	public interface IAchievementDataProviderPlayerHasItem
	{		
		bool GetPlayerHasItem (MDGuidedAchievementStepConditionPlayerHasItem _condition);
	}
}
