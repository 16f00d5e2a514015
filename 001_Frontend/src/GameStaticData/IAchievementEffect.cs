/*
 * Three achievement enums for the condition kind checked, the icon style and the category; all use
 * the default int underlying type and start at None = 0.
 */
namespace GameStaticData
{
    public enum EAchievementConditionType
    {
        None = 0,
        BuildingAmount = 1,
        TechLevel = 2,
        AchievementState = 3,
        ResourcePlundered = 4,
        UpgradeLevel = 5,
        NpcDestroyed = 6,
        NpcConquered = 7,
        BaseMoved = 8,
        TacticalWeaponUsed = 9,
        AllianceJoined = 10,
        FuelRodUsed = 11,
        DistanceMovedToWashington = 12,
        DistanceFromWashington = 13,
        FortsOwned = 14,
        PlayerBasesDestroyed = 15,
        FuelRodPlundered = 16,
        ExtractPower = 17,
        MoveFields = 18,
        TutorialFuelRodInUse = 19,
        ResourceStored = 20,
        SentSupportPoints = 21,
        TutorialHaveSelfSupport = 22,
        /// <summary>
        /// No member has the value 23, since values jump from 22 to 24, so casting 23 to this enum
        /// gives an unnamed value.
        /// </summary>
        MultipleBuildingsAmount = 24,
        CounterAttackAmount = 25,
        CounterAttackDefendedAmount = 26,
        CounterAttackGhostedAmount = 27,
        TutorialBuildingUpgradeAvailable = 28,
        TutorialResearchUpgradeAvailable = 29,
        TutorialFullResource = 30,
        TutorialDefenseAmount = 31,
        TutorialBaseOnOwnTerritory = 32,
        BossCampsDestroyed = 33,
        ItemCampsDestroyed = 34,
        PlayerHasItem = 35,
        /// <summary>
        /// FTUEProgress is the highest value, 36.
        /// </summary>
        FTUEProgress = 36
    }

    public enum EAchievementIconType
    {
        None = 0,
        Icon = 1,
        SquadAir = 2,
        SquadStruct = 3,
        SquadVeh = 4,
        SquadInf = 5,
        Units = 6,
        Structures = 7
    }

    public enum EAchievementType
    {
        /// <summary>
        /// Values here are implicit, so None is 0 and Other is 4; inserting a member would shift
        /// every later value.
        /// </summary>
        None,
        Base,
        Combat,
        War,
        Other
    }
}
