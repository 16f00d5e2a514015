/*
 * Byte-coded report kinds: combat and two nuke kinds, with None as 0.
 */
namespace SimulationShared
{
	public enum EReportType : byte
	{
		None = 0,
		Combat = 1,
		NukeImpact = 2,
    NukeHit=3
	}
}
