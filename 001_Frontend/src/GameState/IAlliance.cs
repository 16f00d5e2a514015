using SyraLin.Network;
using System.Collections.Generic;

namespace GameState
{
    /// <summary>
    /// Interface for the server entity providing alliance data.
    /// </summary>
    public interface IAlliance
    {
        /// <summary>
        /// Returns the <see cref="IAllianceChangeable"/>.
        /// </summary>
        IAllianceChangeable Changeable { get; }

        /// <summary>
        /// Returns the alliance ID.
        /// </summary>
        long Id { get; }

        /// <summary>
        /// Returns the alliance name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Returns the alliance rank.
        /// </summary>
        int Rank { get; }

        /// <summary>
        /// Returns the alliance description text.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Returns the minimum required player level to join the alliance.
        /// </summary>
        short JoinMinLevel { get; }

        /// <summary>
        /// Returns all members of the alliance.
        /// </summary>
        IEnumerable<IAllianceMember> AllMembers { get; }

        /// <summary>
        /// Returns all relations of the alliance.
        /// </summary>
        IEnumerable<IAllianceRelation> AllRelations { get; }

        /// <summary>
        /// Returns an array with SuperWeaponTypes;
        /// </summary>
        byte[] SuperWeaponTypes { get; }

        /// <summary>
        /// Returns an array with SuperWeaponLevels;
        /// </summary>
        byte[] SuperWeaponLevels { get; }

        /// <summary>
        /// Returns an array with SuperWeaponSteps;
        /// </summary>
        long[] SuperWeaponProductionEndSteps { get; }

        /// <summary>
        /// Is called whenever a (relevant) state change has happend.
        /// </summary>
        event Change OnChange;
    }
}
