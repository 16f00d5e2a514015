using SyraLin.Network;

namespace GameState
{
    /// <summary>
    /// Has no OnChange of its own. Changes arrive only through the list's OnChange.
    /// </summary>
    public interface IPlayerStoryEvent
    {
        int StoryEventMDId { get; }

        long StartStep { get; }

        /// <summary>
        /// May hold a name string that is empty or unset.
        /// </summary>
        string AllianceNamePlayer { get; }

        int POIMDId { get; }
    }

    public interface IPlayerStoryEventListHelper
    {
        System.Collections.Generic.IEnumerable<IPlayerStoryEvent> AllStoryEvents { get; }

        event Change OnChange;
    }

    /// <summary>
    /// Client-side view of the IPlayerStoryEvent server entity; the client object syncs it from its shadow.
    /// </summary>
    public interface IPlayerStoryEventChangeable : IPlayerStoryEvent, SyraLin.Network.ISync
    {
    }

    /// <summary>
    /// Client-side view of the IPlayerStoryEventListHelper server entity; the client object syncs it from its shadow.
    /// </summary>
    public interface IPlayerStoryEventListHelperChangeable : IPlayerStoryEventListHelper, SyraLin.Network.ISync
    {
    }
}
