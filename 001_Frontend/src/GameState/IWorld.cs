using System.Collections.Generic;

namespace GameState
{
    /// <summary>
    /// Steps appear to be spaced Interval apart starting from ZeroStepTime. The unit of Interval is
    /// not stated here.
    /// </summary>
    public interface ITime
    {
        int Interval { get; }

        System.DateTime ZeroStepTime { get; }
    }

    public interface IWorld
    {
        /// <summary>
        /// Signals whether world data is complete, so other members may be unset before it is true.
        /// </summary>
        bool Complete { get; }

        GameState.IServerInfo ServerInfo { get; }

        GameState.ITime Time { get; }

        GameState.IWorldConfig WorldConfig { get; }


        GameState.IStoryEventHelper StoryEventHelper { get; }


        /// <summary>
        /// Lookup by int index, while bases, NPC bases and alliances are looked up by long id.
        /// </summary>
        GameState.IShopCatalog GetShopCatalogs(int index);


        IEnumerable<GameState.IPlayer> AllPlayers { get; }
        GameState.IBase GetBases(long index);
        GameState.INPCBase GetNPCBases(long index);
        GameState.IAlliance GetAlliances(long index);
    }

    /// <summary>
    /// Client-side view of the ITime server entity; the client object syncs it from its shadow.
    /// </summary>
    public interface ITimeChangeable : ITime, SyraLin.Network.ISync
    {
    }

    /// <summary>
    /// Client-side view of the IWorld server entity; the client object syncs it from its shadow.
    /// </summary>
    public interface IWorldChangeable : IWorld, SyraLin.Network.ISync
    {
    }
}
