/*
 * Read-only view of a player's account, alliance and resource state, linking to child collections
 * such as achievements, missions, story events, items and upgrade levels. Each of the six
 * resources is kept as Amount, Step, Storage and Delta. Writes go through the Changeable property,
 * whose interface adds setters for the resource fields and two unlock bytes and lets upgrade
 * levels be added or removed. OnChange is the one change notification this interface declares.
 */
namespace GameState
{
    public interface IPlayer
    {
        IPlayerChangeable Changeable { get; }

        long AccountId { get; }

        long PlayerId { get; }

        long CreationDate { get; }

        long AllianceId { get; }

        string Name { get; }

        bool Anonymous { get; }

        string AllianceName { get; }

        int Rank { get; }

        int AllianceRank { get; }


        long MainBase { get; }

        short FTUEProgress { get; }

        bool IsConcealed { get; }

        long TechPower { get; }

        bool IsNewCreatedNotification { get; }

        double CoolantResourceAmount { get; }

        long CoolantResourceStep { get; }

        double CoolantResourceStorage { get; }

        double CoolantResourceDelta { get; }

        double GrindResourceAmount { get; }

        long GrindResourceStep { get; }

        double GrindResourceStorage { get; }

        double GrindResourceDelta { get; }

        double ProgressResourceAmount { get; }

        long ProgressResourceStep { get; }

        double ProgressResourceStorage { get; }

        double ProgressResourceDelta { get; }

        double SpeedupResourceAmount { get; }

        long SpeedupResourceStep { get; }

        double SpeedupResourceStorage { get; }

        double SpeedupResourceDelta { get; }

        double CommandPointResourceAmount { get; }

        long CommandPointResourceStep { get; }

        double CommandPointResourceStorage { get; }

        double CommandPointResourceDelta { get; }

        /// <summary>
        /// Only command and support points expose a maximum storage next to their storage value,
        /// and IPlayerChangeable gives no setter for either maximum.
        /// </summary>
        double CommandPointResourceMaxStorage { get; }

        double SupportPointResourceAmount { get; }

        long SupportPointResourceStep { get; }

        double SupportPointResourceStorage { get; }

        double SupportPointResourceDelta { get; }

        double SupportPointResourceMaxStorage { get; }

        /// <summary>
        /// Premium currency is split into earned and paid-spent counters, and neither has a setter
        /// in IPlayerChangeable.
        /// </summary>
        long PremiumCurrencyAmountEarned { get; }

        long PremiumCurrencyAmountPaidSpent { get; }


        byte ResourceBuildingCapacityUnlock { get; }

        byte ItemAdditionalBuilderUnlock { get; }

        /// <summary>
        /// Unlike the two unlock bytes above, which get setters in IPlayerChangeable, this limit
        /// stays read-only there.
        /// </summary>
        byte ParallelBuildCountMax { get; }

        long ScanItemCampsAdvancedUseStep { get; }

        long ScanItemCampsExpertUseStep { get; }

        byte ScanItemCampsNormalAmountLeft { get; }

        long ScanItemCampsNormalUseStep { get; }

        bool HasStarterPackBought { get; }

        int CheatFlags { get; }

        int BurnedFuelRods { get; }

        /// <summary>
        /// Overflow values exist only for coolant, grind, progress and speedup, not for command or
        /// support points.
        /// </summary>
        double ResourceOverflowCoolant { get; }

        double ResourceOverflowGrind { get; }

        double ResourceOverflowProgress { get; }

        double ResourceOverflowSpeedup { get; }


        IClientConfig ClientConfig { get; }

        IAchievementsList AchievementsList { get; }

        IPlayerStoryEventListHelper StoryEventList { get; }

        IPlayerMissionListHelper MissionList { get; }

        IPlayerFTUE FTUE { get; }


        /// <summary>
        /// Looks up one upgrade level by int key; AllUpgradeLevelsKeys lists those keys, and
        /// IPlayerChangeable adds or removes entries by the same key.
        /// </summary>
        ILevelUpgrade GetUpgradeLevels(int index);

        System.Collections.Generic.IEnumerable<ILevelUpgrade> AllUpgradeLevels { get; }

        System.Collections.Generic.IEnumerable<int> AllUpgradeLevelsKeys { get; }


        System.Collections.Generic.IEnumerable<ISupportReward> AllSupportRewards { get; }

        System.Collections.Generic.IEnumerable<int> AllSupportRewardsKeys { get; }


        System.Collections.Generic.IEnumerable<IItem> AllItems { get; }


        System.Collections.Generic.IEnumerable<ISpecialCamp> AllSpecialCamps { get; }

        long[] StoryEventRead { get; }

        byte[] SuperWeaponTypes { get; }

        byte[] SuperWeaponLevels { get; }

        /// <summary>
        /// ECommandResult of the fetch the player was read from (GameStateAccess.GetPlayersState).
        /// </summary>
        int CommandResult { get; }

        /// <summary>
        /// Uses the Change delegate from SyraLin.Network, the same type the other state interfaces
        /// use for their OnChange events.
        /// </summary>
        event SyraLin.Network.Change OnChange;
    }
}
