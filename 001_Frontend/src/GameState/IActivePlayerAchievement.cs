/*
 * Read-only achievement record with a Changeable view that redeclares State and CompletedTime with
 * setters, so only those two fields are writable through it.
 */
using System;
using SyraLin.Network;

namespace GameState
{
    public interface IPlayerAchievement
    {
        IPlayerAchievementChangeable Changeable { get; }

        int AchievementId { get; }

        byte State { get; }

        DateTime VisibleTime { get; }

        DateTime CompletedTime { get; }

        long Progress { get; }

        event Change OnChange;
    }

    public interface IPlayerAchievementChangeable : GameState.IPlayerAchievement
    {
        /// <summary>
        /// Redeclaring State with new and only a setter hides the inherited getter by name within
        /// this interface.
        /// </summary>
        new byte State { set; }

        new DateTime CompletedTime { set; }
    }
}
