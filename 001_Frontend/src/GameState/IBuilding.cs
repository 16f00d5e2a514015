using SyraLin.Network;

namespace GameState
{
    /// <summary>
    /// The interface for the building server entities of a player base.
    /// </summary>
    public interface IBuilding
    {
        /// <summary>
        /// Returns the <see cref="IBuildingChangeable"/>.
        /// </summary>
        IBuildingChangeable Changeable { get; }

        /// <summary>
        /// Returns the building ID.
        /// </summary>
        long Id { get; }

        /// <summary>
        /// Returns the building coord that defines the buildings position
        /// on the base.
        /// </summary>
        int Coord { get; }

        /// <summary>
        /// Returns the current building level. If 0, the building logic (functions) is not active.
        /// Note: Construction is active if level is 0 and BuildStartStep is set.
        /// </summary>
        short UpgradeLevel { get; }

        /// <summary>
        /// Returns the ID for the static data.
        /// </summary>
        int MDBuildingId { get; }

        /// <summary>
        /// Returns the buildings current Hitpoint ratio.
        /// </summary>
        double HitpointRatio { get; }

        /// <summary>
        /// Returns the buildings Upgrade start point. If set (i.e. != 0), an upgrade is active.
        /// If set and UpgradeLevel == zero, it is the buildings construction (build step).
        /// </summary>
        long BuildStartStep { get; }

        /// <summary>
        /// Returns the amount of resources inside the building resource storage.
        /// </summary>
        double ResourceAmount { get; }

        /// <summary>
        /// Returns the resource production start step.
        /// </summary>
        long ResourceStep { get; }

        /// <summary>
        /// Returns the buildings resource storage.
        /// </summary>
        double ResourceStorage { get; }

        /// <summary>
        /// Returns the resource production delta per hour.
        /// </summary>
        double ResourceDelta { get; }

        /// <summary>
        /// Returns <c>true</c>, if the building has been built newly (we need a new flag to show this).
        /// </summary>
        bool SparklingNew { get; }

        /// <summary>
        /// Return <c>true</c>, if a resource upgrade is running
        /// </summary>
        bool IsConstructionRunning { get; }

        /// <summary>
        /// Flag the UI uses to show that a building was newly created.
        /// </summary>
        bool IsNewCreatedNotification { get; }

        /// <summary>
        /// Is called whenever a (relevant) state change has happend.
        /// </summary>
        event Change OnChange;
    }
}
