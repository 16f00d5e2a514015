/*
 * Contract with one parameterless method that returns the UI-window-open achievement condition.
 */
using Frontend.Achievements;
using GameStaticData;
using Frontend.UI.Windows.Achievements;

namespace Frontend.Achievements.StepConditions
{
    public interface IAchievementDataProviderUIWindowOpen
    {
        MDGuidedAchievementStepConditionUIWindowOpen GetUIWindowOpen();
    }
}
