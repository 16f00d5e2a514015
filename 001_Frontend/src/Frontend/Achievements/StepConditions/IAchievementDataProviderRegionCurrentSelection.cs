/*
 * Supplies region selection condition data. The target coordinate defaults to zero, and that
 * default applies only to calls made through this interface type.
 */
using GameStaticData;
using Frontend.Achievements.StepConditions;

namespace Frontend.Achievements.StepConditions
{
	public interface IAchievementDataProviderRegionCurrentSelection
	{
		MDGuidedAchievementStepConditionRegionCurrentSelection GetRegionCurrentSelection (int _iFTUENextTargetCoord = 0);
	}
}
