using System;
using SyraLin.Network;

namespace GameState
{
    /// <summary>
    /// Position is unsigned, so it never holds a negative coordinate.
    /// </summary>
    public interface ISpecialCamp
    {
        long Id { get; }

        uint Position { get; }

        byte Level { get; }

        byte Type { get; }

        byte UnitVariation { get; }

        /// <summary>
        /// Signed 16-bit item reference, unlike the int ids used elsewhere.
        /// </summary>
        short IdMDItem { get; }

        long SpawnStep { get; }

        event Change OnChange;
    }

    /// <summary>
    /// Client-side view of the ISpecialCamp server entity; the client object syncs it from its shadow.
    /// </summary>
    public interface ISpecialCampChangeable : ISpecialCamp, SyraLin.Network.ISync
    {
    }
}
