using SimulationShared;
using SyraLin.Network;
namespace GameState
{
    /// <summary>
    /// Interface for the level upgrade server entity.
    /// </summary>
    public interface ILevelUpgrade
    {
        /// <summary>
        /// Returns the <see cref="ILevelUpgradeChangeable"/>.
        /// </summary>
        ILevelUpgradeChangeable Changeable { get; }

        /// <summary>
        /// Returns the ID of the level upgrade.
        /// </summary>
        long Id { get; }

        /// <summary>
        /// Returns the upgrade id.
        /// </summary>
        int UpgradeIdAndType { get; }

        /// <summary>
        /// Returns the current upgrade level.
        /// </summary>
        short UpgradeLevel { get; }

        /// <summary>
        /// Returns the step the research started.
        /// </summary>
        long ResearchStartStep { get; }

        /// <summary>
        /// Returns <c>true</c>, if the unit has been upgraded newly (we need a new flag to show this).
        /// </summary>
        bool SparklingNew { get; }


        /// <summary>
        /// Is called whenever a relevant change has happened.
        /// </summary>
        event Change OnChange;
    }
}
