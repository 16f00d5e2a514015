using SyraLin.Network;
namespace GameState
{
    /// <summary>
    /// One stationary defense unit of an NPC base.
    /// </summary>
    public interface INPCUnit
    {
        /// <summary>
        /// Return unit id (usally uniquie server room).
        /// </summary>
        long Id { get; }

        /// <summary>
        /// Returns that static data id of the unit class.
        /// </summary>
        int MDUnitId { get; }

        /// <summary>
        /// Returns the position of the unit inside the npc base.
        /// </summary>
        int Position { get; }

        /// <summary>
        /// Return the upgrade level defines the static stats values
        /// of this unit over static data.
        /// </summary>
        short UpgradeLevel { get; }

        /// <summary>
        /// Return the status of the current unit (0.0 dead - 1.0 full health).
        /// </summary>
        double HitpointRatio { get; }



        /// <summary>
        /// Is called whenever a relevant state change has happend.
        /// </summary>
        event Change OnChange;
    }

    /// <summary>
    /// Client-side view of the INPCUnit server entity; the client object syncs it from its shadow.
    /// </summary>
    public interface INPCUnitChangeable : INPCUnit, SyraLin.Network.ISync
    {
    }
}
