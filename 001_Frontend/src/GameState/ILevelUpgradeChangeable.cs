/*
 * Adds setters that hide ILevelUpgrade's getters for upgrade id and type, level, research start
 * step and the new flag. Id and Changeable get no setter.
 */
namespace GameState
{
    public interface ILevelUpgradeChangeable : ILevelUpgrade
    {
        new int UpgradeIdAndType { set; }
        new short UpgradeLevel { set; }
        new long ResearchStartStep { set; }
        new bool SparklingNew { set; }
    }
}
