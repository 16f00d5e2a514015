/*
 * Byte-coded projectile kinds: targeted (0) or splash (1).
 */
namespace SimulationShared.Combat
{
	public enum EProjectileType : byte
	{
		Targeted = 0x00,
		Splash = 0x01
	}
}
