/*
 * Combat effect kinds; only tactical weapon effects exist.
 */
namespace SimulationShared.Combat 
{
	public enum ECombatEffectType
	{
		TacticalWeaponEffect
	}
}
