/*
 * Declares the game's static-data enumerations: mostly plain value lists, plus a few [Flags] bit
 * sets that are combined with | and tested with &. Many declare a byte or short base type, so
 * every member must fit that range. A member without an explicit value takes the previous value
 * plus one, so inserting, removing or reordering one renumbers everything after it, while explicit
 * values and gaps keep ranges apart. An unset enum field holds 0, which is not always the member
 * named None. GameData.cs uses ENPCBaseType as the key of MDNPCBaseTypeData and EHotspotType as
 * the key of its Hotspots.
 */
using System;

namespace GameStaticData
{
    /// <summary>
    /// Values count up from None at 0, with GrindProductionPerHourBuilding at 1, through
    /// SpeedupStorageBuildingSlots at 32; DefWall is then pinned to 35, leaving 33 and 34 unnamed.
    /// </summary>
    public enum EAspectType : byte
    {
        None,

        GrindProductionPerHourBuilding,
        GrindStorageHoursBuilding,

        GrindProductionPerHour,
        GrindStorage,
        ProgressProductionPerHour,
        ProgressStorage,
        SpeedupProductionPerHour,
        SpeedupStorage,

        UNUSED_OffenseTransporterArmySize,
        UNUSED_OffenseTransporters,
        Headquarters,
        OffenseHQ,
        UNUSED_OffenseArmySize,

        ProgressProductionPerHourBuilding,
        ProgressStorageHoursBuilding,

        SpeedupProductionPerHourBuilding,
        SpeedupStorageHoursBuilding,

        GrindProductionBuildingSlots,
        ProgressProductionBuildingSlots,
        SpeedupProductionBuildingSlots,

        BaseTerrainLevel,

        UNUSED_DefenseTransporterArmySize,
        UNUSED_DefenseTransporters,
        DefenseHQ,
        UNUSED_DefenseArmySize,
        OffenseResearch,
        DefenseResearch,

        OutpostHQ_Unused,
        AllianceHQ_Unused,

        GrindStorageBuildingSlots,
        ProgressStorageBuildingSlots,
        SpeedupStorageBuildingSlots,
        /// <summary>
        /// Later members count on from 35: DefWallSlots is 36, ParallelBuildCount works out to 70
        /// and ResourceOilStorageBonus to 81, inside the byte range. If three members were inserted
        /// above, SpeedupStorageBuildingSlots would reach 35 and share DefWall's value, which C#
        /// accepts without error.
        /// </summary>
        DefWall = 35,

        DefWallSlots,

        DefInfVsVehStationary,
        DefInfVsVehStationarySlots,
        DefInfVsInfStationary,
        DefInfVsInfStationarySlots,
        DefStrVsInf,
        DefStrVsInfSlots,
        DefStrVsVeh,
        DefStrVsVehSlots,

        NuclearPowerPlant,
        FuelRodSlotsMax,
        FuelRodDoubleCharges,

        DefInfVsAirStationary,
        DefInfVsAirStationarySlots,
        DefVehVsAirStationary,
        DefVehVsAirStationarySlots,
        DefStrVsAir,
        DefStrVsAirSlots,
        DefObstacleVsInf,
        DefObstacleVsInfSlots,
        DefObstacleVsVeh,
        DefObstacleVsVehSlots,
        DefVehVsVehStationary,
        DefVehVsVehStationarySlots,

        CoolantProductionPerHour,       // max gain from base
        CoolantStorage,                 // storable

        CommandPointStorage,            // max gain from cp camps
        CommandPointProductionPerHour,  // passive

        SupportPointStorage,            // max gain from series camps
        SupportPointProductionPerHour,  // passive

        DEFSpawner,                     // amount of unique used spawner items
        DEFSpawnerSlots,                // amount of unique available spawner items

        NeutTerrainMud,                 // amount of unique used mud items
        NeutTerrainMudSlots,            // amount of unique available mud items

        ParallelBuildCount,             // max buildings under construction or upgrade at the same time

        /// <summary>
        /// Named by the client's first-time flow (orbital slots) and storage list
        /// (BaseExtensions.ComputeAspects); no record of the shipped data carries them.
        /// </summary>
        Orbital,
        /// <summary>
        /// ResourceDeposit is 72, and the run ends at 81. Appending after the last member is the
        /// only change that leaves every existing value as it is.
        /// </summary>
        ResourceDeposit,
        ResourceMetalStorage,
        ResourcePremiumInvestedStorage,
        ConvertBonusResourceGrindAmount,
        ResourceGrindStorageRaid,
        ResourcePlasmaStorage,
        ResourcePremiumStorage,
        ResourceGrindStorageBonus,
        ResourceMetalStorageBonus,
        ResourceOilStorageBonus,
    }

    /// <summary>
    /// Byte values 0 to 8 in declaration order; an unset field reads as None.
    /// </summary>
    public enum EAssetType : byte
    {
        None,
        Player1,
        Player2,
        Alliance1,
        Alliance2,
        NPC,
        NAP,
        EnemyAlliance,
        AlliedAlliance
    }

    /// <summary>
    /// Any is 0, so an unset field means Any. True is 1 and False is 2, so these numbers do not
    /// match a bool read as 0 or 1.
    /// </summary>
    public enum EAttackRangeCheck
    {
        Any,
        True,
        False
    }

    /// <summary>
    /// Each object kind owns one bit from 1 to 512, so one value can hold several kinds: Fort |
    /// Outpost is 8 | 16 = 24. Test membership with (value &amp; kind) != 0.
    /// </summary>
    [Flags]
    public enum EAvmRegionObjectType
    {
        None = 0,

        CampGrind = 1 << 0,
        CampProgress = 1 << 1,
        CampSpeedup = 1 << 2,
        /// <summary>
        /// CampAny is 1 | 2 | 4 = 7 and covers only these three camps; CampBoss and CampItem are
        /// outside it.
        /// </summary>
        CampAny = (CampGrind | CampProgress | CampSpeedup),

        Fort = 1 << 3,
        Outpost = 1 << 4,

        POI = 1 << 5,

        OwnBase = 1 << 6,
        OtherBase = 1 << 7,

        CampBoss = 1 << 8,
        CampItem = 1 << 9,

        /// <summary>
        /// Any sets all ten bits, giving 1023. A new kind added as 1 &lt;&lt; 10 stays outside Any
        /// until it is also ORed in here.
        /// </summary>
        Any = (OwnBase | OtherBase | Fort | Outpost | CampAny | POI | CampBoss | CampItem)
    }

    /// <summary>
    /// Starts at 1, so the 0 held by an unset field names no shape.
    /// </summary>
    public enum EBackgroundDecoShape : byte
    {
        Square_1x1 = 1,
        Square_2x2 = 2
    }

    public enum EBaseGroundType : byte
    {
        None,
        NatureDesert,
        NatureWood,
    }

    public enum EBaseSelectionUpgradeability
    {
        Any,
        UpgradeableWithoutDiamonds,
        Upgradeable,
        NotUpgradable,
    }

    /// <summary>
    /// Codes run 1 to 5 and 0 is unnamed. Square_1x2 and Square_2x1 are distinct values, so
    /// orientation is part of the code.
    /// </summary>
    public enum EBuildingShape : byte
    {
        Square_1x1 = 1,
        Square_1x2 = 2,
        Square_2x1 = 3,
        Square_2x2 = 4,
        Cross_3x3 = 5
    }

    public enum EBuildingType : byte
    {
        Civil,
        Military,
        Other
    }

    /// <summary>
    /// Amount is 0, so an unset field means Amount.
    /// </summary>
    public enum ECombatPlayOutAmountCheck
    {
        Amount, // any number but not none
        Cheapest,
    }

    /// <summary>
    /// Any is 0 and None is 1, so an unset field means Any, not None.
    /// </summary>
    public enum ECombatPlayOutType
    {
        Any,
        None,
        Unit,
        TacticalWeapon,
        Item,
    }

    /// <summary>
    /// Starts at 1; a field left at 0 matches none of the three sides.
    /// </summary>
    public enum ECombatSide : byte
    {
        Defense = 1,
        Offense = 2,
        Neutral = 3
    }

    /// <summary>
    /// Any is 0, so an unset field selects Any rather than a concrete state.
    /// </summary>
    public enum EConstructionState
    {
        Any,
        InConstruction,
        InUpgrade,
        Complete,
    }

    public enum ECycleType
    {
        None,
        Daily
    }

    public enum EDecorationType
    {
        Rock,
        Tree
    }

    /// <summary>
    /// The order differs from EResourceType: Time sits at 1 and Coolant at 9. A cast between the
    /// two therefore does not keep names; EResourceType.GrindResource (1) becomes
    /// EExchangeType.Time.
    /// </summary>
    public enum EExchangeType
    {
        None,
        Time,
        GrindResource,
        ProgressResource,
        SpeedupResource,
        Premium,
        TWResource,
        CommandPointResource,
        SupportPointResource,
        Coolant,
    }

    /// <summary>
    /// None is -1, so default(EFOWBubble) and any unset field are Bubble0, not None. "No bubble"
    /// has to be assigned explicitly.
    /// </summary>
    public enum EFOWBubble
    {
        None = -1,
        Bubble0 = 0,
        Bubble1 = 1,
        Bubble2 = 2,
    }

    /// <summary>
    /// Stored as short, so the maximum is 32767. Values rise with progress, so ordering checks such
    /// as progress &gt;= S3_AfterHqUpgradeLevel3 (3011) follow the sequence, and the gaps leave
    /// room for steps between neighbours.
    /// </summary>
    public enum EFTUEProgress : short
    {
        GameStart = 0,

        S1_AfterFirstCounterAttack = 10,

        S1_AfterTrainingCenterBuild = 20,

        S1_AfterIntroduceCP = 30,

        S2_AfterDefeatFirstNPC = 2000,

        S2_AfterDefeatAllSteelCampsAndBossCamp1 = 2001,

        S2_AfterHqUpgradeLevel2 = 2010,

        S3_AfterBuildWallAndCounterAttack2 = 3000,

        S3_AfterKillBossCamp2 = 3005,

        S3_AfterDefeatFuelCamp = 3010,

        S3_AfterHqUpgradeLevel3 = 3011,

        S4_AfterBaseMove = 4000,

        S4_AfterKillBossCamp3 = 4100,

        S4_AfterBaseMove2 = 4101,

        S4_AfterDefeatLastCamps = 4200,

        S4_AfterHelperItemCampSpawn = 4201,

        S4_AfterRaidConsumable = 4400,

        S4_AfterUseConsumableAndKillBossCamp4 = 4401,

        /// <summary>
        /// Prefixed S5 but valued 4990, which is below S5_AfterHqUpgradeLevel4 at 5000 and above
        /// every S4 step. The number, not the prefix, sets its place in the order.
        /// </summary>
        S5_AfterHqUpgradeLevel4Initiated = 4990,

        S5_AfterHqUpgradeLevel4 = 5000,
        S5_AfterHqUpgradeLevel5Initiated = 5005,
        S5_AfterHqUpgradeLevel5 = 5010,

        S6_AfterTcUpgradeLevel6 = 6100,
        S6_AfterBossBattle7 = 6200,

        /// <summary>
        /// 10000 is above every other step, so progress &gt;= FTUEComplete holds only once this
        /// value is reached.
        /// </summary>
        FTUEComplete = 10000,
    }

    public enum EGuidedAchievementHighlightType
    {
        None,
        UIElement,
        WorldElement
    }

    /// <summary>
    /// Explicit starts group the conditions by hundreds: general conditions 0 to 8, base 100 to
    /// 106, then 202 and 203, region 300 to 303 and combat 400 to 405. A member added at the end of
    /// a group takes the next number; one after BaseFuelRodUseCount would be 107.
    /// </summary>
    public enum EGuidedAchievementStepConditionType
    {
        None,
        CurrentViewType,
        CurrentViewMode,
        UIWindowOpen,

        CollectReward,
        PlayerHasResources,
        PlayerSupportSent,
        AchievementState,
        PlayerHasItem,

        BaseBuildingConstructionState = 100,
        BaseBuildingPlacementState,
        BaseCurrentSelection,
        BaseTechLevel,
        BaseResearchState,
        BaseFuelRodCount,
        BaseFuelRodUseCount,

        /// <summary>
        /// Starts at 202, leaving 200 and 201 unnamed; CombatPointsState follows as 203.
        /// </summary>
        RecruitmentRebuildArmyAvailable = 202,
        CombatPointsState,

        RegionObjectInRange = 300,
        RegionCurrentSelection,
        RegionMoveBase,
        RegionSupportableObjectInRange,

        CombatState = 400,
        CombatResult,
        CombatPlayedOut,
        CombatTWState,
        CombatPlayOutSelection,
        CombatCanPlayOut,

        LetGoHack = 500
    }

    /// <summary>
    /// Values 0 to 11 in order, with Random last at 11. This is the key type of the Hotspots
    /// collection in MDNPCBaseTypeData.
    /// </summary>
    public enum EHotspotType
    {
        Headquaters,
        Academy,
        ResearchFacility,
        Factory,
        ResourceProductionGrind,
        ResourceProductionProgress,
        ResourceProductionSpeedup,
        ResourceStorageGrind,
        ResourceStorageProgress,
        ResourceStorageSpeedup,
        DefSpawner,

        Random
    }

    public enum EItemCategory : byte
    {
        None = 0,
        Combat = 1,     // items to be used in combat
        AutoConsume = 2, // auto consumed on event occurance
    }

    /// <summary>
    /// All values are explicit, 0 to 10, so a member keeps its number if the source order changes.
    /// </summary>
    public enum EItemEffect
    {
        None = 0,

        CombatTacticalWeaponPlayout = 1,
        CombatUnitPlacement = 2,

        GrantCommandPoints = 3,
        GrantTacticalWeaponPoints = 4,

        GrantXP = 5,

        SetFTUEProgress = 6,
        SpawnItemCamp = 7,

        UnlockBuilding = 8,
        UnlockTacticalWeapon = 9,
        UnlockUnitOffense = 10
    }

    /// <summary>
    /// Byte values 0 to 4, rising from Common (1) to Epic (4), so rarities can be compared with
    /// &lt; and &gt;. None is 0.
    /// </summary>
    public enum EItemRarity : byte
    {
        None,
        Common,
        Uncommon,
        Rare,
        Epic,
    }

    public enum EItemTarget : byte
    {
        None = 0,

        Player = 1,
        Base = 2,
        BaseGround = 3,
        BaseFree = 4,
    }

    public enum EMeshState : byte
    {
        Default = 0,
    }

    public enum EMissionCondition
    {
        None = 0,
        FortsConquered = 1,
        FortsLost = 2,
    }

    public enum EMissionLine
    {
        None = 0,
        FortsConquered = 1,
        FortsConqueredPlayerBasedLevel = 2,
    }

    public enum EMissionRequirement
    {
        None = 0,

        HQLevel = 1,

        TechLevel = 2,
        FTUEStep = 3,
    }

    /// <summary>
    /// Each CombatNN member equals NN, so (ENPCBaseLayout)7 is Combat07. PlayerStartBase stands
    /// apart at 9999, and 100 to 9998 are unnamed.
    /// </summary>
    public enum ENPCBaseLayout
    {
        None = 0,
        Combat01 = 1,
        Combat02 = 2,
        Combat03 = 3,
        Combat04 = 4,
        Combat05 = 5,
        Combat06 = 6,
        Combat07 = 7,
        Combat08 = 8,
        Combat09 = 9,
        Combat10 = 10,
        Combat11 = 11,
        Combat12 = 12,
        Combat13 = 13,
        Combat14 = 14,
        Combat15 = 15,
        Combat16 = 16,
        Combat17 = 17,
        Combat18 = 18,
        Combat19 = 19,
        Combat20 = 20,
        Combat21 = 21,
        Combat22 = 22,
        Combat23 = 23,
        Combat24 = 24,
        Combat25 = 25,
        Combat26 = 26,
        Combat27 = 27,
        Combat28 = 28,
        Combat29 = 29,
        Combat30 = 30,
        Combat31 = 31,
        Combat32 = 32,
        Combat33 = 33,
        Combat34 = 34,
        Combat35 = 35,
        Combat36 = 36,
        Combat37 = 37,
        Combat38 = 38,
        Combat39 = 39,
        Combat40 = 40,
        Combat41 = 41,
        Combat42 = 42,
        Combat43 = 43,
        Combat44 = 44,
        Combat45 = 45,
        Combat46 = 46,
        Combat47 = 47,
        Combat48 = 48,
        Combat49 = 49,
        Combat50 = 50,
        Combat51 = 51,
        Combat52 = 52,
        Combat53 = 53,
        Combat54 = 54,
        Combat55 = 55,
        Combat56 = 56,
        Combat57 = 57,
        Combat58 = 58,
        Combat59 = 59,
        Combat60 = 60,
        Combat61 = 61,
        Combat62 = 62,
        Combat63 = 63,
        Combat64 = 64,
        Combat65 = 65,
        Combat66 = 66,
        Combat67 = 67,
        Combat68 = 68,
        Combat69 = 69,
        Combat70 = 70,
        Combat71 = 71,
        Combat72 = 72,
        Combat73 = 73,
        Combat74 = 74,
        Combat75 = 75,
        Combat76 = 76,
        Combat77 = 77,
        Combat78 = 78,
        Combat79 = 79,
        Combat80 = 80,
        Combat81 = 81,
        Combat82 = 82,
        Combat83 = 83,
        Combat84 = 84,
        Combat85 = 85,
        Combat86 = 86,
        Combat87 = 87,
        Combat88 = 88,
        Combat89 = 89,
        Combat90 = 90,
        Combat91 = 91,
        Combat92 = 92,
        Combat93 = 93,
        Combat94 = 94,
        Combat95 = 95,
        Combat96 = 96,
        Combat97 = 97,
        Combat98 = 98,
        Combat99 = 99,
        PlayerStartBase = 9999
    }

    /// <summary>
    /// Byte values 0 to 6. This is the key type of MDNPCBaseTypeData through
    /// MDCollectionItem&lt;ENPCBaseType&gt;.
    /// </summary>
    public enum ENPCBaseType : byte
    {
        GrindCamp,
        ProgressCamp,
        SpeedupCamp,
        Outpost,
        Fort,
        ItemCamp,
        BossCamp
    }

    /// <summary>
    /// After None (0) the letters repeat in rounds of 26: value = 26 * round + letter position,
    /// with A = 1 and unsuffixed letters as round 0. So A is 1, Z is 26, A1 is 27, C2 = 52 + 3 =
    /// 55, and Z5 = 156, inside the byte range.
    /// </summary>
    public enum ENPCCampUnitVariation : byte
    {
        None,
        A,
        B,
        C,
        D,
        E,
        F,
        G,
        H,
        I,
        J,
        K,
        L,
        M,
        N,
        O,
        P,
        Q,
        R,
        S,
        T,
        U,
        V,
        W,
        X,
        Y,
        Z,
        A1,
        B1,
        C1,
        D1,
        E1,
        F1,
        G1,
        H1,
        I1,
        J1,
        K1,
        L1,
        M1,
        N1,
        O1,
        P1,
        Q1,
        R1,
        S1,
        T1,
        U1,
        V1,
        W1,
        X1,
        Y1,
        Z1,
        A2,
        B2,
        C2,
        D2,
        E2,
        F2,
        G2,
        H2,
        I2,
        J2,
        K2,
        L2,
        M2,
        N2,
        O2,
        P2,
        Q2,
        R2,
        S2,
        T2,
        U2,
        V2,
        W2,
        X2,
        Y2,
        Z2,
        A3,
        B3,
        C3,
        D3,
        E3,
        F3,
        G3,
        H3,
        I3,
        J3,
        K3,
        L3,
        M3,
        N3,
        O3,
        P3,
        Q3,
        R3,
        S3,
        T3,
        U3,
        V3,
        W3,
        X3,
        Y3,
        Z3,
        A4,
        B4,
        C4,
        D4,
        E4,
        F4,
        G4,
        H4,
        I4,
        J4,
        K4,
        L4,
        M4,
        N4,
        O4,
        P4,
        Q4,
        R4,
        S4,
        T4,
        U4,
        V4,
        W4,
        X4,
        Y4,
        Z4,
        A5,
        B5,
        C5,
        D5,
        E5,
        F5,
        G5,
        H5,
        I5,
        J5,
        K5,
        L5,
        M5,
        N5,
        O5,
        P5,
        Q5,
        R5,
        S5,
        T5,
        U5,
        V5,
        W5,
        X5,
        Y5,
        Z5,
    }

    public enum ENewsAnchor
    {
        JohnDoe,
        SarahSummers,
        FrankDMarshal,
        BernhardtHearst,
        NDPNDNZ,
        ThomasPHalfman,
        MarthaLedbetter,
        KirkRLennardt,
        GinaWilcox,
        EReserved,
    }

    public enum ENewsroom
    {
        NPB,
        FAN,
        KBL,
        TheRealAmerican,
        FATV,
        NPBOpEd,
        FANOpEd,
        TRA,
        FATOE,
        EReserved,
    }

    /// <summary>
    /// Equal is 0, so an unset comparison field means Equal.
    /// </summary>
    public enum ENumericComparisonType
    {
        Equal,
        Less,
        LessOrEqual,
        Greater,
        GreaterOrEqual
    }

    /// <summary>
    /// Camp N owns bit N - 1, so PersonalCamp5 is 1 &lt;&lt; 4 = 16, and camps 1 and 3 together are
    /// 1 | 4 = 5. The bits stop at 1 &lt;&lt; 30 (PersonalCamp31 = 1073741824); 1 &lt;&lt; 31 would
    /// be the int sign bit, int.MinValue.
    /// </summary>
    [Flags]
    public enum EPersonalCampID
    {
        None = 0,

        PersonalCamp1 = 1 << 0,
        PersonalCamp2 = 1 << 1,
        PersonalCamp3 = 1 << 2,
        PersonalCamp4 = 1 << 3,
        PersonalCamp5 = 1 << 4,
        PersonalCamp6 = 1 << 5,
        PersonalCamp7 = 1 << 6,
        PersonalCamp8 = 1 << 7,
        PersonalCamp9 = 1 << 8,
        PersonalCamp10 = 1 << 9,
        PersonalCamp11 = 1 << 10,
        PersonalCamp12 = 1 << 11,
        PersonalCamp13 = 1 << 12,
        PersonalCamp14 = 1 << 13,
        PersonalCamp15 = 1 << 14,
        PersonalCamp16 = 1 << 15,
        PersonalCamp17 = 1 << 16,
        PersonalCamp18 = 1 << 17,
        PersonalCamp19 = 1 << 18,
        PersonalCamp20 = 1 << 19,
        PersonalCamp21 = 1 << 20,
        PersonalCamp22 = 1 << 21,
        PersonalCamp23 = 1 << 22,
        PersonalCamp24 = 1 << 23,
        PersonalCamp25 = 1 << 24,
        PersonalCamp26 = 1 << 25,
        PersonalCamp27 = 1 << 26,
        PersonalCamp28 = 1 << 27,
        PersonalCamp29 = 1 << 28,
        PersonalCamp30 = 1 << 29,
        PersonalCamp31 = 1 << 30,
    }

    /// <summary>
    /// Ground is 1, LowAir 2 and HighAir 3; 0 names no layer.
    /// </summary>
    public enum EPlacementLayer : byte // anything below 3 is seen as ground an cannot pass ground
    {
        Ground = 1,
        LowAir = 2,
        HighAir = 3
    }

    public enum EPointOfInterestType : byte
    {
        Decorational = 0,
        EndGame = 1,
        Nuke = 2,
        ProparandaTower = 3,
        Reinforcements = 4,
        Achievement = 5,

        /// <summary>
        /// None is 255, the byte maximum, so an unset field reads as Decorational (0), not None.
        /// </summary>
        None = 255,
    }

    public enum EPreloadBlock
    {
        Base,
        Extended
    }

    public enum EPreloadGroup
    {
        Base,
        Region,
        Combat,
        BaseUI,
        RegionUI,

        /// <summary>
        /// None is Int32.MinValue, so an unset field is Base (0), and None sorts below every other
        /// group.
        /// </summary>
        None = Int32.MinValue
    }

    /// <summary>
    /// Byte values 0 to 5; MDPreload pairs one of these with a Path.
    /// </summary>
    public enum EPreloadType : byte
    {
        Texture,
        Mesh,
        Effect,
        Skeleton,
        Effectset,
        Camera,
    }

    public enum EProgressType
    {
        None = 0,
        OnlyCurrentValue = 1,
        Normal = 2,
    }

    /// <summary>
    /// Any is 0, so an unset field means Any; the four directions follow as 1 to 4.
    /// </summary>
    public enum ERegionObjectCheckDirection
    {
        Any,
        North, // attacker to defender is in this direction ("north" gives the direction regardless of angle if the dominating axis is the Z axis)
        East,
        South,
        West,
    }

    /// <summary>
    /// Explicit byte codes 0 to 35. A ruin code is not a fixed offset from its live kind: GrindCamp
    /// 4 pairs with RuinGrindCamp 15 (+11), PersonalGrindCamp 19 with 22 (+3), and ItemCamp 28 with
    /// 29 (+1). Adding one constant cannot map between them.
    /// </summary>
    public enum ERegionObjectType : byte
    {
        OwnBase = 0,
        PlayerBase = 1,
        Outpost = 2,
        Fort = 3,
        GrindCamp = 4,
        ProgressCamp = 5,
        SpeedupCamp = 6,
        POIDecorational = 7,
        POINuke = 8,
        POIEndgame = 9,
        POIAchievement = 10,
        NukeImpact = 11,

        RuinPlayerBase = 12,
        RuinFort = 13,
        RuinOutpost = 14,
        RuinGrindCamp = 15,
        RuinProgressCamp = 16,
        RuinSpeedupCamp = 17,

        CounterAttackCamp = 18,

        PersonalGrindCamp = 19,
        PersonalProgressCamp = 20,
        PersonalSpeedupCamp = 21,
        RuinPersonalGrindCamp = 22,
        RuinPersonalProgressCamp = 23,
        RuinPersonalSpeedupCamp = 24,

        OwnMoveBlocker = 25,
        OtherMoveBlocker = 26,
        PersonalMoveBlocker = 27,

        ItemCamp = 28,
        RuinItemCamp = 29,

        PersonalItemCamp = 30,
        RuinPersonalItemCamp = 31,

        BossCamp = 32,
        RuinBossCamp = 33,

        PersonalBossCamp = 34,
        RuinPersonalBossCamp = 35
    }

    public enum ERegionPlaceholderType : byte
    {
        None,

        Country,
        Industry,
        Town,
        City
    }

    /// <summary>
    /// Bits start at 1 &lt;&lt; 1, so Base is 2, Fort 4 and Outpost 8. Base | Fort is 6, and a
    /// value of 1 names no type.
    /// </summary>
    [Flags]
    public enum ERegionSearchObjectType
    {
        None = 0,
        Base = 1 << 1,
        Fort = 1 << 2,
        Outpost = 1 << 3
    }

    /// <summary>
    /// Four owner bits, 1, 2, 4 and 8; all owners together are 15.
    /// </summary>
    [Flags]
    public enum ERegionSearchOwner
    {
        None = 0,
        OwnPlayer = 1 << 0,
        OtherAlliance = 1 << 1,
        Alliance = 1 << 2,
        NPC = 1 << 3
    }

    /// <summary>
    /// None is 0, then GrindResource 1 through XP 9 in declaration order.
    /// </summary>
    public enum EResourceType : byte
    {
        None = 0,
        GrindResource,
        ProgressResource,
        SpeedupResource,
        Premium,
        TWResource,
        Coolant,
        CommandPoints,
        SupportPoints,
        XP
    }

    public enum EBaseState
    {
        RevengeAttack
    }

    public enum EWorldMapSelectionType
    {
        None
    }

    public enum EResourcesCheck
    {
        NoCheck,
        HasResources,
        HasDiamonds
    }

    /// <summary>
    /// Byte values 0 to 6. Each level has a plain value and a Multi value side by side, from Normal
    /// 1 and NormalMulti 2 up to Expert 5 and ExpertMulti 6.
    /// </summary>
    public enum EScanSetting : byte
    {
        None,
        Normal,
        NormalMulti,
        Advanced,
        AdvancedMulti,
        Expert,
        ExpertMulti,
    }

    public enum EStoryModifierType
    {
        None = 0,

        UnitBuff = 1,
        TacticalWeaponBuff = 2
    }

    public enum ESuperWeaponType
    {
        None = 0,
        Nuke = 1
    }

    /// <summary>
    /// Explicit codes with gaps: 1, 11 and 12, 21, then 30 and 40. Casting any other number gives
    /// an unnamed value that Enum.IsDefined reports as not defined.
    /// </summary>
    public enum ETacticalWeapon
    {
        None = 0,
        TWHeal = 1,
        TWDamageSmall = 11,
        TWDamageLarge = 12,
        TWDisable = 21,
        ItemDamageFullAreaMinMax = 30,
        ItemDisableFullArea = 40
    }

    /// <summary>
    /// Explicit int values 0 to 4. They are a separate numbering from ETacticalWeapon:
    /// TWDamageSmall is 11 there, while Damage is 2 here.
    /// </summary>
    public enum ETacticalWeaponType : int
    {
        None = 0,
        Heal = 1,
        Damage = 2,
        Disable = 3,
        DamageMOAB = 4
    }

    /// <summary>
    /// Values run 1 to 5 in sequence and the type has no [Flags] attribute: Boulder 1, Rock 2, Mud
    /// 3, ThornHedge 4, SpawnHatch 5.
    /// </summary>
    public enum ETerrainObjectType : byte
    {
        None = 0,

        Boulder,        // flag/bit this renders this field invalid for placements

        Rock,           // flag/bit this renders this field invalid for placements
        Mud,

        ThornHedge,

        SpawnHatch
    }

    /// <summary>
    /// Values are positional from None (0) to Inventory (41), so inserting or removing a member
    /// shifts every later value. RegionMarkerOwnBase is 27 only because the member before it holds
    /// 26.
    /// </summary>
    public enum EUIUnlockableComponents
    {
        None,

        PlayerNamePlate,
        PlayerInfoScreenButtonsExceptAlliance,
        PlayerInfoScreenButtonsAll,
        ResourcePremium,
        ResourceGrind,
        ResourceProgress,
        ResourceSpeedup,
        ResourceCoolant,
        ResourceCommandPoints,
        ResourceSupportPoints,
        ResourceTacticalWeaponPoints,
        BuildCivil,
        BuildMilitary,
        BuildOther,
        BuildInfoButton,
        BuildingUpgrade,
        ResearchUnits,
        ResearchTacticalWeapons,
        BuildingContextMove,
        BuildingConstructionMovable,
        BuildingContextStorageExtension,
        OptionButton,
        MessengerButton,
        FreeConstructionCranes,
        AchievementButton,
        RegionMarkerWashington, // deprecated
        RegionMarkerOwnBase,
        RegionDefaultZoom,
        LootPreview,
        RegionContextTravel,
        RegionContextSupport,
        RegionContextEnter,
        RegionContextScout,
        ScoutRearrangeArmy,
        BaseScoutNextFTUECampButton,
        BaseGotoRegionButton,
        AllianceInterface,
        ServerMove,
        SupportPlayers,
        ConsumableSystem,
        Inventory,
    }

    public enum EUnitCategory : byte
    {
        None = 0,

        Infantry = 1,
        Vehicle = 2,
        Air = 3,
        Structure = 4,
        Obstacle = 5,
        Spawner = 6,
    }

    /// <summary>
    /// None is 0 and the other three are single bits 1, 2 and 4. PassableByOffense |
    /// PassableByDefense is 3, and all three flags together are 7.
    /// </summary>
    [Flags]
    public enum EUnitFlag
    {
        None,

        PassableByOffense = 1 << 0,
        PassableByDefense = 1 << 1,

        NoHitpoints = 1 << 2,
    }

    /// <summary>
    /// Byte values 0 to 10 in order: Arrow4 is 1, ArrowUp3 to ArrowUp6 are 2 to 4, ArrowDown3 to
    /// ArrowDown6 are 5 to 7, and Line2 to Line5 are 8 to 10.
    /// </summary>
    public enum EUnitFormationType : byte
    {
        None,

        Arrow4,

        ArrowUp3,
        ArrowUp5,
        ArrowUp6,

        ArrowDown3,
        ArrowDown5,
        ArrowDown6,

        Line2,
        Line3,
        Line5
    }

    /// <summary>
    /// Short codes, mostly explicit, with gaps such as 9, 25 and 27 to 29 left unnamed.
    /// </summary>
    public enum EUnitType : short
    {
        None = 0,

        OFFInfVsInf = 1,
        OFFVehVsInf = 2,

        BLDHeadquarters = 3,

        BLDGrindProduction = 4,
        BLDProgressProduction = 5,
        BLDSpeedupProduction = 6,

        OFFLightCopter = 7,
        DEFResourceDepot = 8,

        DEFWall = 10,

        OFFInfVsStr = 11,
        OFFVehVsStr = 12,

        DEFInfVsVehStationary = 13,
        DEFInfVsInfStationary = 14,
        DEFStrVsInf = 15,
        DEFStrVsVeh = 16,

        BLDOffResearch = 17,
        BLDDefResearch = 18,

        DEFSpawner = 19,

        DEFInfVsInfMobile = 20,
        DEFInfVsVehMobile = 21,
        DEFVehVsInfMobile = 22,
        DEFVehVsVehMobile = 23,

        BLDNuclearPowerPlant = 24,

        DEFAllianceHQ = 26,

        BLDGrindStorage = 30,

        BLDProgressStorage = 60,
        BLDSpeedupStorage = 70,

        OFFAirVsInf = 71,
        OFFAirVsVeh = 72,
        OFFAirVsStr = 73,

        DEFInfVsAirMobile = 74,
        DEFInfVsAirStationary = 75,
        DEFVehVsAirMobile = 76,
        DEFVehVsAirStationary = 77,
        DEFStrVsAir = 78,
        DEFObstacleVsInf = 79,
        DEFObstacleVsVeh = 80,
        DEFVehVsVehStationary = 81,

        OFFVehVsVeh = 82,

        DEFStrVsInfBasic = 83, // only used for tooltips
        DEFStrVsVehBasic = 84, // only used for tooltips

        /// <summary>
        /// From here values are implicit, counting on from 84: this one is 85, DEFStrVsInf2 is 87,
        /// DEFStrVsAir1 is 93 and OFFVehVsVehItem is 99. An insertion in this run renumbers the
        /// rest of it.
        /// </summary>
        DEFInfVsInfStationaryBasic,
        DEFInfVsInfMobileBasic,

        DEFStrVsInf2,
        DEFStrVsInf3,
        DEFStrVsInf4,

        DEFStrVsVeh2,
        DEFStrVsVeh3,
        DEFStrVsVeh4,

        DEFStrVsAir1,
        DEFStrVsAir2,
        DEFStrVsAir3,
        DEFStrVsAir4,

        OFFInfVsInfBasic,
        OFFInfVsStrBasic,

        OFFVehVsVehItem,

        /// <summary>
        /// The jump to 1002 keeps these codes clear of the implicit run that ends at 99.
        /// </summary>
        NeutResourcePower = 1002,

        OFFInfVsVeh = 1003,

        NeutTerrainMud = 1006
    }

    public enum EUpgradeType : byte
    {
        None = 0,
        UnitLevel = 1,
        TacticalWeapon = 2,
        Building = 3,
    }
}
