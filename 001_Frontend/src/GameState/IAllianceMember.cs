using SyraLin.Network;
using System;

namespace GameState
{
    /// <summary>
    /// Interface for the UI to retrieve alliance member data (minimap).
    /// </summary>
    public interface IAllianceMember
    {
        /// <summary>
        /// Returns the <see cref="IAllianceMemberChangeable"/>.
        /// </summary>
        IAllianceMemberChangeable Changeable { get; }

        /// <summary>
        /// Returns the member player id.
        /// </summary>
        long PlayerId { get; }

        /// <summary>
        /// Returns the member player level.
        /// </summary>
        short PlayerLevel { get; }

        /// <summary>
        /// Returns the member role.
        /// </summary>
        byte Role { get; }

        /// <summary>
        /// Returns the alliance member rank.
        /// </summary>
        int Rank { get; }

        /// <summary>
        /// Returns the step the player joined the alliance.
        /// </summary>
        long JoinStep { get; }

        /// <summary>
        /// Returns whether the member is online or offline.
        /// </summary>
        bool Online { get; }

        /// <summary>
        /// Returns the last time the member is seen.
        /// </summary>
        DateTime LastSeen { get; }


        /// <summary>
        /// Returns the players support score.
        /// </summary>
        int SupportScore { get; }

        /// <summary>
        /// Returns the players support statistics period.
        /// </summary>
        int SupportStatisticsPeriod { get; }

        /// <summary>
        /// Returns the member player name.
        /// </summary>
        string PlayerName { get; }


        /// <summary>
        /// Is called whenever a relevant state change has happend.
        /// </summary>
        event Change OnChange;

    }
}
