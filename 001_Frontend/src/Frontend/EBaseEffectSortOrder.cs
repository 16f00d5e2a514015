/*
 * Sort order for base effects; COUNT is set to 20, above the used values 0 to 3.
 */
namespace Frontend
{
	public enum EBaseEffectSortOrder
	{
		EffectSet = 0, 
		Indicator = 1, 
		Cancel = 2, 
		AchievementMarker = 3, 
		COUNT = 20
	}
}
