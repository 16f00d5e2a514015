/*
 * Alliance ranking sort keys; NumOf, which is 6, counts the keys before it.
 */
namespace SimulationShared
{
	public enum EAllianceRankingType
	{
    TotalPower,
    AveragePower,
		AllianceName,
    MemberCount,
    FortsConquered,
    FortsCurrent,
    NumOf
	}
}
