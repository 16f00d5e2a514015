/*
 * Player ranking sort keys; NumOf, which is 7, counts the keys before it.
 */
namespace SimulationShared
{
	public enum EPlayerRankingType
	{
		TotalPower,
    PlayerName,
    TechLevel,
    AllianceName,
    FortsConquered,
    BasesDestroyed,
    DistanceToWashington,
    NumOf

	}
}
