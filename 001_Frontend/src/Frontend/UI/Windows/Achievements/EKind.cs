/*
 * Entry kind in the achievements window. None is declared last with value 4, so default(EKind) is
 * Achievement.
 */
namespace Frontend.UI.Windows.Achievements
{
    public enum EKind
    {
        Achievement,
        DailyMission,
        RecoverMission,
        RecoverResource,
        None
    }
}
