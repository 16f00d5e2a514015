/*
 * Byte-coded player actions in combat, numbered 1 to 4; no entry has 0.
 */
namespace SimulationShared.Combat
{
	public enum EUserInteractionType : byte
	{
		UnitPlayout = 0x01,
		TacticalWeaponPlayout = 0x02,
		DoubleAttackChargeUse = 0x03,
    ItemUse = 0x04
	}
}
