/*
 * Write side of IPlayer: each property is redeclared with new and only a setter, covering the
 * resource amount, step, storage and delta values and two unlock bytes, plus methods to add or
 * remove upgrade levels by int key. Members not redeclared here, such as MaxStorage and the
 * premium currency counters, stay read-only through this interface.
 */
namespace GameState
{
    public interface IPlayerChangeable : GameState.IPlayer
    {
        new double CoolantResourceAmount { set; }

        new long CoolantResourceStep { set; }

        new double CoolantResourceStorage { set; }

        new double CoolantResourceDelta { set; }

        new double GrindResourceAmount { set; }

        new long GrindResourceStep { set; }

        new double GrindResourceStorage { set; }

        new double GrindResourceDelta { set; }

        new double ProgressResourceAmount { set; }

        new long ProgressResourceStep { set; }

        new double ProgressResourceStorage { set; }

        new double ProgressResourceDelta { set; }

        new double SpeedupResourceAmount { set; }

        new long SpeedupResourceStep { set; }

        new double SpeedupResourceStorage { set; }

        new double SpeedupResourceDelta { set; }

        new double CommandPointResourceAmount { set; }

        new long CommandPointResourceStep { set; }

        new double CommandPointResourceStorage { set; }

        new double CommandPointResourceDelta { set; }

        new double SupportPointResourceAmount { set; }

        new long SupportPointResourceStep { set; }

        new double SupportPointResourceStorage { set; }

        new double SupportPointResourceDelta { set; }


        new byte ResourceBuildingCapacityUnlock { set; }

        new byte ItemAdditionalBuilderUnlock { set; }


        /// <summary>
        /// Returns an ILevelUpgradeChangeable for the given key, the same key used by
        /// GetUpgradeLevels.
        /// </summary>
        GameState.ILevelUpgradeChangeable AddUpgradeLevels(int index);

        void RemoveUpgradeLevels(int index);
    }
}
