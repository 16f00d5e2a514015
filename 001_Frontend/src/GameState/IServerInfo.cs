using System;
using SyraLin.Network;

namespace GameState
{
    /// <summary>
    /// Server descriptor. StartDate is wall-clock time, while StartStep counts in game steps.
    /// </summary>
    public interface IServerInfo
    {
        string Name { get; }

        long Id { get; }

        /// <summary>
        /// A raw byte mode code, so no enum constrains its values.
        /// </summary>
        byte Mode { get; }

        DateTime StartDate { get; }

        long StartStep { get; }

        DateTime MaintenanceStartDate { get; }

        bool IsPreprodWorld { get; }

        event Change OnChange;
    }

    /// <summary>
    /// Client-side view of the IServerInfo server entity; the client object syncs it from its shadow.
    /// </summary>
    public interface IServerInfoChangeable : IServerInfo, SyraLin.Network.ISync
    {
    }
}
