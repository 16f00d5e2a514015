using SyraLin.Network;

namespace GameState
{
    /// <summary>
    /// Interface for the UI to retrieve alliance relation data.
    /// </summary>
    public interface IAllianceRelation
    {
        /// <summary>
        /// Returns the other alliance ID.
        /// </summary>
        long OtherAllianceId { get; }

        /// <summary>
        /// Returns the relation.
        /// </summary>
        byte Relation { get; }


        /// <summary>
        /// Is called whenever a relevant state change has happend.
        /// </summary>
        event Change OnChange;

    }

    /// <summary>
    /// Client-side view of the IAllianceRelation server entity; the client object syncs it from its shadow.
    /// </summary>
    public interface IAllianceRelationChangeable : IAllianceRelation, SyraLin.Network.ISync
    {
    }
}
