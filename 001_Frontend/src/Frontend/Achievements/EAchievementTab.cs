/*
 * Tabs that group achievements; None is the zero default.
 */
namespace Frontend.Achievements
{
	public enum EAchievementTab
	{
		None,
		Base,
		Combat,
		War,
		Other,
		Completed
	}
}
