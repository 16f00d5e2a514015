using GameState.Datahouses.AchievementsDatahouse;
using Frontend.Achievements;
using Frontend.Achievements.CloudMessages;
using GameStaticData;
using MagmaEngine.FrameWork;
using Frontend.UI.Windows.Achievements;

namespace Frontend.Achievements.StepConditions
{
    /// <summary>
    /// Supplies the window-open state that a guided achievement step checks.
    /// </summary>
    public interface IAchievementDataProviderUIWindowOpen
    {
        MDGuidedAchievementStepConditionUIWindowOpen GetUIWindowOpen();
    }
}
