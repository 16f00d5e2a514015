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
}
