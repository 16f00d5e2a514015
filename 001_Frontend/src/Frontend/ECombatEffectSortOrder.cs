/*
 * Combat effect sort values with gaps between them; COUNT, 200, lies above them all.
 */
namespace Frontend
{
	public enum ECombatEffectSortOrder
	{
		Trails = 0, 
		EffectSet = 5, 
		Buffs = 10, 
		AchievementMarker = 15, 
		Explosion = 20, 
		Muzzle = 25, 
		Spawn = 35, 
		Die = 45, 
		Dust = 55, 
		COUNT = 200
	}
}
