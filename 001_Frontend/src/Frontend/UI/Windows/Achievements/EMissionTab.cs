/*
 * Tabs of the missions window. None is 0 and the default, and AllAchievements is 8.
 */
namespace Frontend.UI.Windows.Achievements
{
    public enum EMissionTab
    {
        None,
        Base,
        Combat,
        War,
        Other,
        Completed,
        Daily,
        Recovery,
        AllAchievements
    }
}
