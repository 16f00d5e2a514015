/*
 * Byte-coded reasons a combat ended; timeout and lost connection sit at 0x64 and 0x65.
 */
namespace SimulationShared.Combat 
{
	public enum ECombatEndReason : byte
	{
		None = 0x00,
		UserRetreated = 0x01,
		NoMoreAttackerUnits = 0x02,
		AttackerVictory = 0x03,
		TimedOut = 0x64,
		ConnectionLost = 0x65
	}
}
