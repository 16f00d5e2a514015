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
}
