namespace GameState
{
    /// <summary>
    /// Server-provided tuning values.
    /// </summary>
    public interface IWorldConfig
    {
        bool GlobalCheatsEnabled { get; }

        byte GlobalStarterPackABVariation { get; }

        long MissionResetTime { get; }


        int PlayerAttackTerritoryCheckRange { get; }

        int PlayerBaseFuelRodUseSeconds { get; }

        /// <summary>
        /// Move cooldown has a minimum and a maximum in seconds. Nothing here guarantees that Min
        /// is at most Max.
        /// </summary>
        long PlayerBaseMoveCoolDownSecondsMax { get; }

        long PlayerBaseMoveCoolDownSecondsMin { get; }

        short PlayerBaseMoveCoolDownMinLevel { get; }

        /// <summary>
        /// A double threshold, compared against distance values elsewhere.
        /// </summary>
        double PlayerBaseMoveCoolDownThresholdDistance { get; }


        double StoryEventModifier { get; }

        byte StoryEventPriorityFilter { get; }
    }

    /// <summary>
    /// Client-side view of the IWorldConfig server entity; the client object syncs it from its shadow.
    /// </summary>
    public interface IWorldConfigChangeable : IWorldConfig, SyraLin.Network.ISync
    {
    }
}
