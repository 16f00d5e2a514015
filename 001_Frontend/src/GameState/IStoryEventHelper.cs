using System.Collections.Generic;
using SyraLin.Network;

namespace GameState
{
    /// <summary>
    /// World-wide list of story events, as opposed to the player's own IPlayerStoryEventListHelper.
    /// </summary>
    public interface IStoryEventHelper
    {
        IEnumerable<GameState.IStoryEvent> AllStoryEvents { get; }

        event Change OnChange;
    }

    /// <summary>
    /// Client-side view of the IStoryEventHelper server entity; the client object syncs it from its shadow.
    /// </summary>
    public interface IStoryEventHelperChangeable : IStoryEventHelper, SyraLin.Network.ISync
    {
    }
}
