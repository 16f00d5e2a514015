using SyraLin.Network;

namespace GameState
{
    /// <summary>
    /// Reward keyed by an int coordinate. The player's AllSupportRewardsKeys lists these keys.
    /// </summary>
    public interface ISupportReward
    {
        int Coord { get; }

        int Amount { get; }
    }

    /// <summary>
    /// Slot and LastMergeResult are bytes, so each holds 0–255.
    /// </summary>
    public interface ISupportUnit
    {
        int MDUnitId { get; }

        short UpgradeLevel { get; }

        byte Slot { get; }

        byte LastMergeResult { get; }

        event Change OnChange;
    }

    /// <summary>
    /// Client-side view of the ISupportReward server entity; the client object syncs it from its shadow.
    /// </summary>
    public interface ISupportRewardChangeable : ISupportReward, SyraLin.Network.ISync
    {
    }

    /// <summary>
    /// Client-side view of the ISupportUnit server entity; the client object syncs it from its shadow.
    /// </summary>
    public interface ISupportUnitChangeable : ISupportUnit, SyraLin.Network.ISync
    {
    }
}
