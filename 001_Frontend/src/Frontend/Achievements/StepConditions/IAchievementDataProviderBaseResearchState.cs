/*
 * Supplies guided-step base research condition data for a given combat side, research item kind
 * and id.
 */
using GameStaticData;

namespace Frontend.Achievements.StepConditions
{
	public interface IAchievementDataProviderBaseResearchState
	{
		MDGuidedAchievementStepConditionBaseResearchState GetBaseResearchState (ECombatSide _eCombatSide, MDGuidedAchievementStepConditionBaseResearchState.EBaseResearchItem _eBaseResearchItem, int _iMDId);
	}
}
