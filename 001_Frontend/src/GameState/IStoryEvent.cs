using System;
using SyraLin.Network;

namespace GameState
{
    /// <summary>
    /// EndStep and StartStep are step counts, while ConquerDate is a DateTime.
    /// </summary>
    public interface IStoryEvent
    {
        long Id { get; }

        int IdMDStoryEvent { get; }

        long StartStep { get; }

        long EndStep { get; }

        int MDPOIId { get; }

        /// <summary>
        /// Owner and loser names are plain strings that can be empty.
        /// </summary>
        string AllianceOwnerName { get; }

        string AllianceLostName { get; }

        DateTime ConquerDate { get; }

        event Change OnChange;
    }

    /// <summary>
    /// Client-side view of the IStoryEvent server entity; the client object syncs it from its shadow.
    /// </summary>
    public interface IStoryEventChangeable : IStoryEvent, SyraLin.Network.ISync
    {
    }
}
