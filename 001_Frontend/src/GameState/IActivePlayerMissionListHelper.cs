using System;
using System.Collections.Generic;
using SyraLin.Network;

namespace GameState
{
    /// <summary>
    /// One mission instance. Id is the instance key, and IdMDMission refers to the mission
    /// definition.
    /// </summary>
    public interface IPlayerMission
    {
        long Id { get; }

        int IdMDMission { get; }

        /// <summary>
        /// A raw byte code, so no enum constrains its values.
        /// </summary>
        byte State { get; }

        byte HQLevelStart { get; }

        DateTime DateCreated { get; }

        DateTime DateStarted { get; }

        DateTime DateCompleted { get; }

        int Progress { get; }

        event Change OnChange;
    }

    public interface IPlayerMissionListHelper
    {
        /// <summary>
        /// Missions and their keys are enumerated separately. Pairing them by position is not
        /// guaranteed by this interface.
        /// </summary>
        IEnumerable<GameState.IPlayerMission> AllPlayerMissions { get; }


        IEnumerable<long> AllPlayerMissionsKeys { get; }


        /// <summary>
        /// List-level notification, separate from each mission's own OnChange.
        /// </summary>
        event Change OnChange;
    }

    /// <summary>
    /// Client-side view of the IPlayerMission server entity; the client object syncs it from its shadow.
    /// </summary>
    public interface IPlayerMissionChangeable : IPlayerMission, SyraLin.Network.ISync
    {
    }

    /// <summary>
    /// Client-side view of the IPlayerMissionListHelper server entity; the client object syncs it from its shadow.
    /// </summary>
    public interface IPlayerMissionListHelperChangeable : IPlayerMissionListHelper, SyraLin.Network.ISync
    {
    }
}
