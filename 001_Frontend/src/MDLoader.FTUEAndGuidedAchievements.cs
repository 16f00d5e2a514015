/*
 * Reads game static data records from a BinaryReader: fog-of-war bubble radii, the
 * first-time-user-experience setup with its phases and camps, the global settings block, and
 * guided achievements with their steps, highlights and step conditions. Each loader reads a tag
 * byte first. A tag of 0 gives null, a tag of 1 reads an Int32 index and returns the object
 * already held at that slot of references, and any other value reads a new record field by field.
 * Nested records and collections go to further loaders that take the same reader and references
 * array, so one record is read in a single depth-first pass. Nothing in the stream marks field
 * boundaries, so the order and byte width of every read must match the writer exactly.
 */
using System;
using System.IO;

public static partial class MDLoader {
    /// <summary>
    /// Reads one fog-of-war bubble record. A new record takes 9 bytes: the tag, a 4-byte float
    /// radius and a 4-byte Id.
    /// </summary>
    private static GameStaticData.MDFOWBubbleData LoadMDFOWBubbleData(BinaryReader reader, object[] references) {
        // Any tag from 2 to 255 falls to default and builds a new object, not just the value 2.
        switch (reader.ReadByte()) {
            case 0:
                return null;
            case 1:
                // A reference index outside references throws IndexOutOfRangeException. An element
                // of another record type throws InvalidCastException. A null element is returned
                // as null.
                return (GameStaticData.MDFOWBubbleData)references[reader.ReadInt32()];
            default:
                // Object initializers assign in textual order, so FOWRadius is read before Id;
                // swapping the two lines would read Id's bytes as the radius. The new object is
                // not stored in references by this method.
                return new GameStaticData.MDFOWBubbleData {
                    FOWRadius = reader.ReadSingle(),
                    Id = (GameStaticData.EFOWBubble)reader.ReadInt32(),
                };
        }
    }

    /// <summary>
    /// Reads the FTUE settings block. It starts with fixed-width scalars, then three keyed
    /// collections, each read by its own loader that continues from where the previous read
    /// stopped.
    /// </summary>
    private static GameStaticData.MDFTUE LoadMDFTUE(BinaryReader reader, object[] references) {
        // The tag is the only thing read before the branch, so a tag of 0 or 1 consumes no FTUE
        // fields at all.
        switch (reader.ReadByte()) {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDFTUE)references[reader.ReadInt32()];
            default:
                // The three EFTUEProgress values are read as Int16, 2 bytes each, between Int32
                // fields. Reading them as Int32 would shift every later field by 2 bytes. The enum
                // casts accept any number, including values that are not declared members.
                // UIUnlocks, Phases and FOWBubbles must stay in this order because each
                // collection's bytes follow the previous one's.
                return new GameStaticData.MDFTUE {
                    GuidedMoveOptimalDistance = reader.ReadInt32(),
                    GuidedMoveMinimalDistance = reader.ReadInt32(),
                    BaseMoveCost = reader.ReadInt32(),
                    ScanItemCampsFeatureEnable = (GameStaticData.EFTUEProgress)reader.ReadInt16(),
                    TerritoryGamePlayEnabled = (GameStaticData.EFTUEProgress)reader.ReadInt16(),
                    BaseMoveReducedCost = (GameStaticData.EFTUEProgress)reader.ReadInt16(),
                    BuildingOrUnitInfoLevelAvailable = reader.ReadInt32(),
                    UIUnlocks = LoadMDCollection_2_EUIUnlockableComponents_MDUIUnlock(reader, references),
                    Phases = LoadMDCollection_2_EFTUEProgress_MDFTUEPhaseData(reader, references),
                    FOWBubbles = LoadMDCollection_2_EFOWBubble_MDFOWBubbleData(reader, references),
                };
        }
    }

    /// <summary>
    /// Reads one camp entry of an FTUE phase. Widths are mixed: three single bytes, an 8-byte
    /// double Level, a 1-byte boolean, a 4-byte SpawnRemote, the nested LootItem, and a 4-byte Id.
    /// </summary>
    private static GameStaticData.MDFTUEPhaseCampData LoadMDFTUEPhaseCampData(BinaryReader reader, object[] references) {
        switch (reader.ReadByte()) {
            case 0:
                return null;
            case 1:
                // The cast makes a reference tag usable only if that slot of references holds a
                // camp record or null.
                return (GameStaticData.MDFTUEPhaseCampData)references[reader.ReadInt32()];
            default:
                // Before LootItem, 17 field bytes are read (1+1+1+8+1+4+1? no: 3 bytes, 8, 1 and 4
                // make 16, plus the tag makes 17). Id is read only after LoadMDItemReference has
                // consumed however many bytes its own record needs, so the position of Id depends
                // on that nested record.
                return new GameStaticData.MDFTUEPhaseCampData {
                    Type = (GameStaticData.ENPCBaseType)reader.ReadByte(),
                    VariationA = (GameStaticData.ENPCCampUnitVariation)reader.ReadByte(),
                    VariationB = (GameStaticData.ENPCCampUnitVariation)reader.ReadByte(),
                    Level = reader.ReadDouble(),
                    Respawn = reader.ReadBoolean(),
                    SpawnRemote = (GameStaticData.EFOWBubble)reader.ReadInt32(),
                    LootItem = LoadMDItemReference(reader, references),
                    Id = (GameStaticData.EPersonalCampID)reader.ReadInt32(),
                };
        }
    }

    /// <summary>
    /// Reads one FTUE phase: a bubble id, two cleanup flags, the camp collection, three more flags,
    /// a blocker index, and the phase Id.
    /// </summary>
    private static GameStaticData.MDFTUEPhaseData LoadMDFTUEPhaseData(BinaryReader reader, object[] references) {
        switch (reader.ReadByte()) {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDFTUEPhaseData)references[reader.ReadInt32()];
            default:
                // Camps is read in the middle of the initializer, so NoFOWinNewbieArea and the
                // fields after it start wherever the camp collection loader stops. Id is an Int16
                // read last. The fixed part of a new phase is 4+1+1 bytes before Camps and
                // 1+1+1+4+2 = 9 bytes after it.
                return new GameStaticData.MDFTUEPhaseData {
                    CurrentBubble = (GameStaticData.EFOWBubble)reader.ReadInt32(),
                    CleanupPreviousCamps = reader.ReadBoolean(),
                    CleanupRuins = reader.ReadBoolean(),
                    Camps = LoadMDCollection_2_EPersonalCampID_MDFTUEPhaseCampData(reader, references),
                    NoFOWinNewbieArea = reader.ReadBoolean(),
                    NoFOW = reader.ReadBoolean(),
                    DoNotConsumeItemsAfterLostCombat = reader.ReadBoolean(),
                    ShowBlockerIndex = reader.ReadInt32(),
                    Id = (GameStaticData.EFTUEProgress)reader.ReadInt16(),
                };
        }
    }

    /// <summary>
    /// Reads the global settings record using one of two stream layouts, chosen by a process-wide
    /// flag rather than by anything in the stream.
    /// </summary>
    private static GameStaticData.MDGlobals LoadMDGlobals(BinaryReader reader, object[] references) {
        // The flag is checked before the tag byte is read, so when it is set this method consumes
        // nothing and LoadMDGlobals_FrontendCommon_V88 receives the stream at the start of this
        // record.
        if (Frontend.Version.UseOldVersion) {
            return LoadMDGlobals_FrontendCommon_V88(reader, references);
        }
        // From here on the layout below applies. A stream written in the other layout would be
        // misread without any error until a read runs past the data or a cast fails.
        switch (reader.ReadByte()) {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDGlobals)references[reader.ReadInt32()];
            default:
                // Most fields are 4-byte Int32 or 8-byte double, and a single wrong width shifts
                // every later field. SupportReferenceDate and MissionDeleteDelaySeconds are 8-byte
                // Int64. The two reset-time strings each have a presence byte: 0 means null with
                // no string bytes, and any other value is followed by a BinaryReader string with a
                // 7-bit encoded length prefix. The lists, the keyed collections, Math and
                // DefenseBoostValues come last, each read by its own loader in this order.
                return new GameStaticData.MDGlobals {
                    StartResourceCoolant = reader.ReadInt32(),
                    StartResourceGrind = reader.ReadInt32(),
                    StartResourceProgress = reader.ReadInt32(),
                    StartResourceSpeedup = reader.ReadInt32(),
                    StartResourcePremium = reader.ReadInt32(),
                    StartResourceBuildingGrind = reader.ReadInt32(),
                    StartPositionX = reader.ReadDouble(),
                    StartPositionY = reader.ReadDouble(),
                    EndPositionX = reader.ReadDouble(),
                    EndPositionY = reader.ReadDouble(),
                    CampSpawnFuelRodCalculationIncreaseMax = reader.ReadInt32(),
                    CampSpawnFuelRodCalculationIncreaseMin = reader.ReadInt32(),
                    CampSpawnFuelRodSelectionChance1 = reader.ReadInt32(),
                    CampSpawnFuelRodSelectionChance2 = reader.ReadInt32(),
                    CampSpawnFuelRodSelectionChance3 = reader.ReadInt32(),
                    CampSpawnFuelRodSelectionChance4 = reader.ReadInt32(),
                    CampSpawnLevelCapOverwriteMax = reader.ReadInt32(),
                    CampSpawnLevelCapOverwriteMin = reader.ReadInt32(),
                    CampWeightGrind = reader.ReadInt32(),
                    CampWeightProgress = reader.ReadInt32(),
                    CampWeightSpeedup = reader.ReadInt32(),
                    FortSupportLevelMin = reader.ReadDouble(),
                    FortNPCCampRespawnSecondsMin = reader.ReadInt32(),
                    FortNPCCampRespawnSecondsMax = reader.ReadInt32(),
                    NPCCampMaxLevel = reader.ReadDouble(),
                    NewbieZoneMaxLevel = reader.ReadInt32(),
                    MaxPowerRodLootDistance = reader.ReadDouble(),
                    NPCProgressCampMinLevel = reader.ReadDouble(),
                    OutpostLevelVariation = reader.ReadDouble(),
                    OutpostRespawnMinMinutes = reader.ReadInt32(),
                    OutpostRespawnMaxMinutes = reader.ReadInt32(),
                    POILevelCalc1RelevanceMin = reader.ReadDouble(),
                    POILevelCalc1RelevanceMax = reader.ReadDouble(),
                    POILevelCalc1AdjustmentMin = reader.ReadDouble(),
                    POILevelCalc1AdjustmentMax = reader.ReadDouble(),
                    POILevelCalc2RelevanceMin = reader.ReadDouble(),
                    POILevelCalc2RelevanceMax = reader.ReadDouble(),
                    POILevelCalc2AdjustmentMin = reader.ReadDouble(),
                    POILevelCalc2AdjustmentMax = reader.ReadDouble(),
                    POILevelCalc3RelevanceMin = reader.ReadDouble(),
                    POILevelCalc3RelevanceMax = reader.ReadDouble(),
                    POILevelCalc3AdjustmentMin = reader.ReadDouble(),
                    POILevelCalc3AdjustmentMax = reader.ReadDouble(),
                    ServerMoveCostPremium = reader.ReadInt32(),
                    HasBeenAttackedIconDurationHours = reader.ReadInt32(),
                    AllianceMemberLimit = reader.ReadInt32(),
                    AllianceNewMemberSuperWeaponBlockDurationMinutes = reader.ReadInt32(),
                    RuinFortDespawnSeconds = reader.ReadInt32(),
                    RuinNPCCampDespawnSeconds = reader.ReadInt32(),
                    RuinOutpostDespawnSeconds = reader.ReadInt32(),
                    RuinPlayerBaseDespawnSeconds = reader.ReadInt32(),
                    SuperWeaponLevelDifferenceCap = reader.ReadInt32(),
                    SupportFullShuffleDurationSteps = reader.ReadInt32(),
                    SupportAmountReductionPerLevelDifference = reader.ReadDouble(),
                    SupportMaxLevelIncrease = reader.ReadDouble(),
                    SupportScaleBase = reader.ReadDouble(),
                    SupportRewardMaxLocations = reader.ReadInt32(),
                    SupportRewardStaticDefenseFactor = reader.ReadDouble(),
                    SupportRewardDefenderLossFactor = reader.ReadDouble(),
                    SupportRewardAttackerLossFactor = reader.ReadDouble(),
                    StartAreaBasesToPlacePercent = reader.ReadInt32(),
                    StartAreaCapacityModifier = reader.ReadDouble(),
                    StartAreaMinimumSelectionCapacityPercent = reader.ReadInt32(),
                    StartAreaOverflowBasesToPlaceCount = reader.ReadInt32(),
                    StartAreaSuspensionIfCapacityLessThenPercent = reader.ReadInt32(),
                    StartAreaSuspensionMinOfflineSeconds = reader.ReadInt32(),
                    StartAreaSuspensionOuterPercent = reader.ReadInt32(),
                    StartAreaSuspensionPercent = reader.ReadInt32(),
                    InactiveProtectedPlayerSuspensionTimeSeconds = reader.ReadInt32(),
                    IntroStoryEventId = reader.ReadInt32(),
                    StoryEventPauseMinSeconds = reader.ReadInt32(),
                    ScanItemCampsNormalDailyResetTime = reader.ReadByte() == 0 ? null : reader.ReadString(),
                    ScanItemCampsNormalPerUseDelaySeconds = reader.ReadInt32(),
                    ScanItemCampsNormalFreeAmountPerIntervall = reader.ReadInt32(),
                    ScanItemCampsAdvancedFreeUseDelaySeconds = reader.ReadInt32(),
                    ScanItemCampsExpertFreeUseDelaySeconds = reader.ReadInt32(),
                    SupportResetperiodDurationDays = reader.ReadInt32(),
                    SupportReferenceDate = reader.ReadInt64(),
                    MissionResetTime = reader.ReadByte() == 0 ? null : reader.ReadString(),
                    MissionDeleteDelaySeconds = reader.ReadInt64(),
                    ClientLanguages = LoadList_1_MDClientLanguage(reader, references),
                    ServerLanguages = LoadList_1_MDServerLanguage(reader, references),
                    ServerRegions = LoadMDCollection_2_Int32_MDServerRegion(reader, references),
                    ServerCountries = LoadMDCollection_2_String_MDServerCountry(reader, references),
                    ScanSettings = LoadMDCollection_2_EScanSetting_MDScanSetting(reader, references),
                    ResourceRecoverDiamondCosts = LoadMDCollection_2_EResourceType_MDResourceRecoverDiamondCost(reader, references),
                    RateMyAppFuelRodTriggerCounts = LoadList_1_MDRateMyAppFuelRodTrigger(reader, references),
                    Math = LoadMDMathValues(reader, references),
                    DefenseBoostValues = LoadMDDefenseBoostValues(reader, references),
                };
        }
    }

    /// <summary>
    /// Reads one guided achievement. It has 16 fixed bytes (three flags, PriorityOrder, two
    /// behaviour enums and one more flag, 1+1+4+1+4+4+1), then the step list, the disabled-button
    /// string list, and finally the Int32 Id.
    /// </summary>
    private static GameStaticData.MDGuidedAchievement LoadMDGuidedAchievement(BinaryReader reader, object[] references) {
        switch (reader.ReadByte()) {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDGuidedAchievement)references[reader.ReadInt32()];
            default:
                // Id is read after both lists, so its offset depends on how many steps and strings
                // precede it. DeferredBehaviour and DeferredCondition are nested enum types read
                // as Int32, and the casts do not check that the values are declared members.
                return new GameStaticData.MDGuidedAchievement {
                    InterruptingOthers = reader.ReadBoolean(),
                    IsInterruptable = reader.ReadBoolean(),
                    PriorityOrder = reader.ReadInt32(),
                    ShowGuideWindowInCombat = reader.ReadBoolean(),
                    DeferredBehaviour = (GameStaticData.MDGuidedAchievement.EDeferredBehaviour)reader.ReadInt32(),
                    DeferredCondition = (GameStaticData.MDGuidedAchievement.EDeferredCondition)reader.ReadInt32(),
                    CombatResultScreenGuidance = reader.ReadBoolean(),
                    CompletionSteps = LoadList_1_MDGuidedAchievementStep(reader, references),
                    DisabledButtons = LoadList_1_String(reader, references),
                    Id = (GameStaticData.EAchievement)reader.ReadInt32(),
                };
        }
    }

    /// <summary>
    /// Reads a highlight group, which holds nothing but one list of highlights.
    /// </summary>
    private static GameStaticData.MDGuidedAchievementHighlightGroup LoadMDGuidedAchievementHighlightGroup(BinaryReader reader, object[] references) {
        switch (reader.ReadByte()) {
            case 0:
                return null;
            case 1:
                // A reference tag returns the very instance held in references, so several steps
                // can point to one group object, and a change made through one of them is seen by
                // all.
                return (GameStaticData.MDGuidedAchievementHighlightGroup)references[reader.ReadInt32()];
            default:
                // An empty or null list is decided entirely by
                // LoadList_1_MDGuidedAchievementHighlight; this method adds no check of its own.
                return new GameStaticData.MDGuidedAchievementHighlightGroup {
                    Highlights = LoadList_1_MDGuidedAchievementHighlight(reader, references),
                };
        }
    }

    /// <summary>
    /// Reads a highlight aimed at a UI element: the element enum, an optional path string, the
    /// highlight type and condition, and a one-byte camp unit variation.
    /// </summary>
    private static GameStaticData.MDGuidedAchievementHighlightUIElement LoadMDGuidedAchievementHighlightUIElement(BinaryReader reader, object[] references) {
        switch (reader.ReadByte()) {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDGuidedAchievementHighlightUIElement)references[reader.ReadInt32()];
            default:
                // NUIPath uses a presence byte: 0 gives null and no string follows, so the next
                // read is HighlightType. NPCCampUnitVariation is read as a single byte, unlike the
                // Int32 enums before it. A new record without a path takes 1+4+1+4+4+1 = 15 bytes.
                return new GameStaticData.MDGuidedAchievementHighlightUIElement {
                    UIElement = (GameStaticData.MDGuidedAchievementHighlightUIElement.EUIElement)reader.ReadInt32(),
                    NUIPath = reader.ReadByte() == 0 ? null : reader.ReadString(),
                    HighlightType = (GameStaticData.EGuidedAchievementHighlightType)reader.ReadInt32(),
                    HighlightCondition = (GameStaticData.MDGuidedAchievementHighlight.EHighlightCondition)reader.ReadInt32(),
                    NPCCampUnitVariation = (GameStaticData.ENPCCampUnitVariation)reader.ReadByte(),
                };
        }
    }

    /// <summary>
    /// Reads a highlight aimed at a world element. It is the largest fixed-width record in this
    /// group: 28 fields and no nested loaders.
    /// </summary>
    private static GameStaticData.MDGuidedAchievementHighlightWorldElement LoadMDGuidedAchievementHighlightWorldElement(BinaryReader reader, object[] references) {
        switch (reader.ReadByte()) {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDGuidedAchievementHighlightWorldElement)references[reader.ReadInt32()];
            default:
                // WorldElement is read as an 8-byte Int64, UnitMDBuildingId as a 2-byte Int16, and
                // ResourceType and NPCCampUnitVariation as single bytes; the flags are single
                // bytes and everything else is an Int32. Adding up 8, twenty-one 4-byte fields, 2
                // and five 1-byte fields gives 99 bytes, or 100 with the tag. Any width change
                // here shifts every field after it.
                return new GameStaticData.MDGuidedAchievementHighlightWorldElement {
                    WorldElement = (GameStaticData.MDGuidedAchievementHighlightWorldElement.EWorldElement)reader.ReadInt64(),
                    WorldElementHighlightType = (GameStaticData.MDGuidedAchievementHighlightWorldElement.EWorldElementHighlightType)reader.ReadInt32(),
                    WorldElementHighlightForceClickGuidance = reader.ReadBoolean(),
                    Amount = reader.ReadInt32(),
                    ComparisonTypeAmount = (GameStaticData.ENumericComparisonType)reader.ReadInt32(),
                    BuildingMDBuildingId = reader.ReadInt32(),
                    UnitMDBuildingId = (GameStaticData.EUnitType)reader.ReadInt16(),
                    Upgradeability = (GameStaticData.EBaseSelectionUpgradeability)reader.ReadInt32(),
                    BuildingConstructionState = (GameStaticData.MDGuidedAchievementStepConditionBaseBuildingConstructionState.EBuildingConstructionState)reader.ReadInt32(),
                    Level = reader.ReadInt32(),
                    ComparisonTypeLevel = (GameStaticData.ENumericComparisonType)reader.ReadInt32(),
                    ResourceType = (GameStaticData.EResourceType)reader.ReadByte(),
                    MinResourceAmount = reader.ReadInt32(),
                    LevelOffsetsAbsolute = reader.ReadBoolean(),
                    MinLevelOffset = reader.ReadInt32(),
                    MaxLevelOffset = reader.ReadInt32(),
                    CanBeConquered = reader.ReadBoolean(),
                    MoveBaseMinRadius = reader.ReadInt32(),
                    MoveBaseMaxRadius = reader.ReadInt32(),
                    CheckDirection = (GameStaticData.ERegionObjectCheckDirection)reader.ReadInt32(),
                    ResourcesCheck = (GameStaticData.EResourcesCheck)reader.ReadInt32(),
                    Range = reader.ReadInt32(),
                    SupportableOwner = (GameStaticData.ERegionSearchOwner)reader.ReadInt32(),
                    SupportableObjectType = (GameStaticData.ERegionSearchObjectType)reader.ReadInt32(),
                    CombatLaneId = reader.ReadInt32(),
                    HighlightType = (GameStaticData.EGuidedAchievementHighlightType)reader.ReadInt32(),
                    HighlightCondition = (GameStaticData.MDGuidedAchievementHighlight.EHighlightCondition)reader.ReadInt32(),
                    NPCCampUnitVariation = (GameStaticData.ENPCCampUnitVariation)reader.ReadByte(),
                };
        }
    }

    /// <summary>
    /// Reads one step of a guided achievement: the enter action, two flags, two condition-group
    /// lists, fallback settings, the highlight group and the visuals.
    /// </summary>
    private static GameStaticData.MDGuidedAchievementStep LoadMDGuidedAchievementStep(BinaryReader reader, object[] references) {
        switch (reader.ReadByte()) {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDGuidedAchievementStep)references[reader.ReadInt32()];
            default:
                // StepCompletionConditions and StepStayConditions are read by the same loader in
                // this fixed order, so swapping the lines would swap their meaning without any
                // error. Highlights and Visuals are nested records with their own tag bytes, so
                // either can be null or shared through references.
                return new GameStaticData.MDGuidedAchievementStep {
                    ActionOnEnterStep = (GameStaticData.MDGuidedAchievementStep.EActionOnEnterStep)reader.ReadInt32(),
                    ActionOnEnterStepDoOnce = reader.ReadBoolean(),
                    ForceClickGuidance = reader.ReadBoolean(),
                    StepCompletionConditions = LoadList_1_MDGuidedAchievementStepConditionGroup(reader, references),
                    StepStayConditions = LoadList_1_MDGuidedAchievementStepConditionGroup(reader, references),
                    FallbackBehaviour = (GameStaticData.MDGuidedAchievementStep.EFallbackBehaviour)reader.ReadInt32(),
                    FallbackTargetStep = reader.ReadInt32(),
                    Highlights = LoadMDGuidedAchievementHighlightGroup(reader, references),
                    Visuals = LoadMDGuidedAchievementStepVisuals(reader, references),
                };
        }
    }

    /// <summary>
    /// Reads a step condition that tests an achievement's state. Like every step condition below,
    /// it ends with a one-byte Negate and an Int32 StepConditionType. A new record takes 4+4+1+4 =
    /// 13 bytes after the tag.
    /// </summary>
    private static GameStaticData.MDGuidedAchievementStepConditionAchievementState LoadMDGuidedAchievementStepConditionAchievementState(BinaryReader reader, object[] references) {
        switch (reader.ReadByte()) {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDGuidedAchievementStepConditionAchievementState)references[reader.ReadInt32()];
            default:
                // State uses the enum nested in MDAchievementConditionAchievementState, not a type
                // of its own, and the cast does not check its value.
                return new GameStaticData.MDGuidedAchievementStepConditionAchievementState {
                    Achievement = (GameStaticData.EAchievement)reader.ReadInt32(),
                    State = (GameStaticData.MDAchievementConditionAchievementState.EAchievementState)reader.ReadInt32(),
                    Negate = reader.ReadBoolean(),
                    StepConditionType = (GameStaticData.EGuidedAchievementStepConditionType)reader.ReadInt32(),
                };
        }
    }

    /// <summary>
    /// Reads a building construction-state condition: eight Int32 fields, then Negate and
    /// StepConditionType, 37 bytes after the tag.
    /// </summary>
    private static GameStaticData.MDGuidedAchievementStepConditionBaseBuildingConstructionState LoadMDGuidedAchievementStepConditionBaseBuildingConstructionState(BinaryReader reader, object[] references) {
        switch (reader.ReadByte()) {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDGuidedAchievementStepConditionBaseBuildingConstructionState)references[reader.ReadInt32()];
            default:
                // Two comparison enums are read: ComparisonType right after Level and
                // AmountComparisonType right after Amount. Keeping each next to its value keeps
                // the stream order.
                return new GameStaticData.MDGuidedAchievementStepConditionBaseBuildingConstructionState {
                    MDBuildingId = reader.ReadInt32(),
                    Selection = (GameStaticData.MDGuidedAchievementStepConditionBaseBuildingConstructionState.EBuildingSelection)reader.ReadInt32(),
                    ConstructionState = (GameStaticData.MDGuidedAchievementStepConditionBaseBuildingConstructionState.EBuildingConstructionState)reader.ReadInt32(),
                    Level = reader.ReadInt32(),
                    ComparisonType = (GameStaticData.ENumericComparisonType)reader.ReadInt32(),
                    BuildingPlacement = (GameStaticData.MDGuidedAchievementStepConditionBaseBuildingConstructionState.EBuildingPlacement)reader.ReadInt32(),
                    Amount = reader.ReadInt32(),
                    AmountComparisonType = (GameStaticData.ENumericComparisonType)reader.ReadInt32(),
                    Negate = reader.ReadBoolean(),
                    StepConditionType = (GameStaticData.EGuidedAchievementStepConditionType)reader.ReadInt32(),
                };
        }
    }

    /// <summary>
    /// Reads a building placement condition: MDBuildingId, a placement mode, Negate and
    /// StepConditionType, 13 bytes after the tag.
    /// </summary>
    private static GameStaticData.MDGuidedAchievementStepConditionBaseBuildingPlacementState LoadMDGuidedAchievementStepConditionBaseBuildingPlacementState(BinaryReader reader, object[] references) {
        switch (reader.ReadByte()) {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDGuidedAchievementStepConditionBaseBuildingPlacementState)references[reader.ReadInt32()];
            default:
                return new GameStaticData.MDGuidedAchievementStepConditionBaseBuildingPlacementState {
                    MDBuildingId = reader.ReadInt32(),
                    PlacementMode = (GameStaticData.MDGuidedAchievementStepConditionBaseBuildingPlacementState.EPlacementMode)reader.ReadInt32(),
                    Negate = reader.ReadBoolean(),
                    StepConditionType = (GameStaticData.EGuidedAchievementStepConditionType)reader.ReadInt32(),
                };
        }
    }

    /// <summary>
    /// Reads a current-selection condition. It starts with a one-byte IsSelected flag rather than
    /// an Int32, so a new record takes 1+4+4+4+4+1+4 = 22 bytes after the tag.
    /// </summary>
    private static GameStaticData.MDGuidedAchievementStepConditionBaseCurrentSelection LoadMDGuidedAchievementStepConditionBaseCurrentSelection(BinaryReader reader, object[] references) {
        switch (reader.ReadByte()) {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDGuidedAchievementStepConditionBaseCurrentSelection)references[reader.ReadInt32()];
            default:
                // BuildingConstructionState uses the enum nested in the construction-state
                // condition type, read as an Int32 like the other enums here.
                return new GameStaticData.MDGuidedAchievementStepConditionBaseCurrentSelection {
                    IsSelected = reader.ReadBoolean(),
                    Upgradeability = (GameStaticData.EBaseSelectionUpgradeability)reader.ReadInt32(),
                    MDBuildingId = reader.ReadInt32(),
                    SelectionTargetType = (GameStaticData.MDGuidedAchievementStepConditionBaseCurrentSelection.EBaseSelectionTargetType)reader.ReadInt32(),
                    BuildingConstructionState = (GameStaticData.MDGuidedAchievementStepConditionBaseBuildingConstructionState.EBuildingConstructionState)reader.ReadInt32(),
                    Negate = reader.ReadBoolean(),
                    StepConditionType = (GameStaticData.EGuidedAchievementStepConditionType)reader.ReadInt32(),
                };
        }
    }

    /// <summary>
    /// Reads a fuel-rod count condition: state enum, Amount, ComparisonType, Negate and
    /// StepConditionType, 17 bytes after the tag.
    /// </summary>
    private static GameStaticData.MDGuidedAchievementStepConditionBaseFuelRodCount LoadMDGuidedAchievementStepConditionBaseFuelRodCount(BinaryReader reader, object[] references) {
        switch (reader.ReadByte()) {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDGuidedAchievementStepConditionBaseFuelRodCount)references[reader.ReadInt32()];
            default:
                return new GameStaticData.MDGuidedAchievementStepConditionBaseFuelRodCount {
                    FuelRodState = (GameStaticData.MDGuidedAchievementStepConditionBaseFuelRodCount.EFuelRodState)reader.ReadInt32(),
                    Amount = reader.ReadInt32(),
                    ComparisonType = (GameStaticData.ENumericComparisonType)reader.ReadInt32(),
                    Negate = reader.ReadBoolean(),
                    StepConditionType = (GameStaticData.EGuidedAchievementStepConditionType)reader.ReadInt32(),
                };
        }
    }

    /// <summary>
    /// Reads a fuel-rod use-count condition. It has the same 13-byte layout as the tech-level
    /// condition below, but the two records differ in type, so a reference slot must hold the
    /// matching type or the cast fails.
    /// </summary>
    private static GameStaticData.MDGuidedAchievementStepConditionBaseFuelRodUseCount LoadMDGuidedAchievementStepConditionBaseFuelRodUseCount(BinaryReader reader, object[] references) {
        switch (reader.ReadByte()) {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDGuidedAchievementStepConditionBaseFuelRodUseCount)references[reader.ReadInt32()];
            default:
                return new GameStaticData.MDGuidedAchievementStepConditionBaseFuelRodUseCount {
                    Amount = reader.ReadInt32(),
                    ComparisonType = (GameStaticData.ENumericComparisonType)reader.ReadInt32(),
                    Negate = reader.ReadBoolean(),
                    StepConditionType = (GameStaticData.EGuidedAchievementStepConditionType)reader.ReadInt32(),
                };
        }
    }

    /// <summary>
    /// Reads a research-state condition. CombatSide is a single byte, followed by five Int32 fields
    /// and the shared Negate and StepConditionType tail, 26 bytes after the tag.
    /// </summary>
    private static GameStaticData.MDGuidedAchievementStepConditionBaseResearchState LoadMDGuidedAchievementStepConditionBaseResearchState(BinaryReader reader, object[] references) {
        switch (reader.ReadByte()) {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDGuidedAchievementStepConditionBaseResearchState)references[reader.ReadInt32()];
            default:
                // CombatSide is cast from a byte, so its writer must also write one byte. Writing
                // an Int32 here would misplace every later field.
                return new GameStaticData.MDGuidedAchievementStepConditionBaseResearchState {
                    CombatSide = (GameStaticData.ECombatSide)reader.ReadByte(),
                    ResearchItem = (GameStaticData.MDGuidedAchievementStepConditionBaseResearchState.EBaseResearchItem)reader.ReadInt32(),
                    ResearchState = (GameStaticData.MDGuidedAchievementStepConditionBaseResearchState.EBaseResearchState)reader.ReadInt32(),
                    MDId = reader.ReadInt32(),
                    Level = reader.ReadInt32(),
                    ComparisonType = (GameStaticData.ENumericComparisonType)reader.ReadInt32(),
                    Negate = reader.ReadBoolean(),
                    StepConditionType = (GameStaticData.EGuidedAchievementStepConditionType)reader.ReadInt32(),
                };
        }
    }

    /// <summary>
    /// Reads a tech-level condition: TechLevel, ComparisonType, Negate and StepConditionType. A new
    /// record takes 14 bytes including the tag.
    /// </summary>
    private static GameStaticData.MDGuidedAchievementStepConditionBaseTechLevel LoadMDGuidedAchievementStepConditionBaseTechLevel(BinaryReader reader, object[] references) {
        switch (reader.ReadByte()) {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDGuidedAchievementStepConditionBaseTechLevel)references[reader.ReadInt32()];
            default:
                return new GameStaticData.MDGuidedAchievementStepConditionBaseTechLevel {
                    TechLevel = reader.ReadInt32(),
                    ComparisonType = (GameStaticData.ENumericComparisonType)reader.ReadInt32(),
                    Negate = reader.ReadBoolean(),
                    StepConditionType = (GameStaticData.EGuidedAchievementStepConditionType)reader.ReadInt32(),
                };
        }
    }

    /// <summary>
    /// Reads a collect-reward condition made of two one-byte flags and StepConditionType, 6 bytes
    /// after the tag.
    /// </summary>
    private static GameStaticData.MDGuidedAchievementStepConditionCollectReward LoadMDGuidedAchievementStepConditionCollectReward(BinaryReader reader, object[] references) {
        switch (reader.ReadByte()) {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDGuidedAchievementStepConditionCollectReward)references[reader.ReadInt32()];
            default:
                return new GameStaticData.MDGuidedAchievementStepConditionCollectReward {
                    IsRewardCollected = reader.ReadBoolean(),
                    Negate = reader.ReadBoolean(),
                    StepConditionType = (GameStaticData.EGuidedAchievementStepConditionType)reader.ReadInt32(),
                };
        }
    }

    /// <summary>
    /// Reads a combat can-play-out condition: an id, an amount-check enum, Amount, a play-out type,
    /// Negate and StepConditionType, 21 bytes after the tag.
    /// </summary>
    private static GameStaticData.MDGuidedAchievementStepConditionCombatCanPlayOut LoadMDGuidedAchievementStepConditionCombatCanPlayOut(BinaryReader reader, object[] references) {
        switch (reader.ReadByte()) {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDGuidedAchievementStepConditionCombatCanPlayOut)references[reader.ReadInt32()];
            default:
                // The field order matches the played-out condition below, so both records read the
                // same 21 bytes, but each call builds only its own type.
                return new GameStaticData.MDGuidedAchievementStepConditionCombatCanPlayOut {
                    IMdId = reader.ReadInt32(),
                    PlayOutAmountCheck = (GameStaticData.ECombatPlayOutAmountCheck)reader.ReadInt32(),
                    Amount = reader.ReadInt32(),
                    CombatPlayOutType = (GameStaticData.ECombatPlayOutType)reader.ReadInt32(),
                    Negate = reader.ReadBoolean(),
                    StepConditionType = (GameStaticData.EGuidedAchievementStepConditionType)reader.ReadInt32(),
                };
        }
    }

    /// <summary>
    /// Reads a combat played-out condition with the same byte layout as the can-play-out condition
    /// above.
    /// </summary>
    private static GameStaticData.MDGuidedAchievementStepConditionCombatPlayedOut LoadMDGuidedAchievementStepConditionCombatPlayedOut(BinaryReader reader, object[] references) {
        switch (reader.ReadByte()) {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDGuidedAchievementStepConditionCombatPlayedOut)references[reader.ReadInt32()];
            default:
                // A reference tag here must point at a played-out record. A can-play-out object in
                // that slot throws InvalidCastException even though the bytes look alike.
                return new GameStaticData.MDGuidedAchievementStepConditionCombatPlayedOut {
                    IMdId = reader.ReadInt32(),
                    PlayOutAmountCheck = (GameStaticData.ECombatPlayOutAmountCheck)reader.ReadInt32(),
                    Amount = reader.ReadInt32(),
                    CombatPlayOutType = (GameStaticData.ECombatPlayOutType)reader.ReadInt32(),
                    Negate = reader.ReadBoolean(),
                    StepConditionType = (GameStaticData.EGuidedAchievementStepConditionType)reader.ReadInt32(),
                };
        }
    }

    /// <summary>
    /// Reads a combat play-out selection condition. Unlike the two conditions above,
    /// CombatPlayOutType comes before IMdId, so copying their field order would swap these two
    /// values.
    /// </summary>
    private static GameStaticData.MDGuidedAchievementStepConditionCombatPlayOutSelection LoadMDGuidedAchievementStepConditionCombatPlayOutSelection(BinaryReader reader, object[] references) {
        switch (reader.ReadByte()) {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDGuidedAchievementStepConditionCombatPlayOutSelection)references[reader.ReadInt32()];
            default:
                // The two flags IsSelected and Negate are adjacent single bytes, giving 4+4+1+1+4
                // = 14 bytes after the tag.
                return new GameStaticData.MDGuidedAchievementStepConditionCombatPlayOutSelection {
                    CombatPlayOutType = (GameStaticData.ECombatPlayOutType)reader.ReadInt32(),
                    IMdId = reader.ReadInt32(),
                    IsSelected = reader.ReadBoolean(),
                    Negate = reader.ReadBoolean(),
                    StepConditionType = (GameStaticData.EGuidedAchievementStepConditionType)reader.ReadInt32(),
                };
        }
    }

    /// <summary>
    /// Reads a combat-points condition: a one-byte CombatSide, a points-state enum, Negate and
    /// StepConditionType, 10 bytes after the tag.
    /// </summary>
    private static GameStaticData.MDGuidedAchievementStepConditionCombatPointsState LoadMDGuidedAchievementStepConditionCombatPointsState(BinaryReader reader, object[] references) {
        switch (reader.ReadByte()) {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDGuidedAchievementStepConditionCombatPointsState)references[reader.ReadInt32()];
            default:
                return new GameStaticData.MDGuidedAchievementStepConditionCombatPointsState {
                    CombatSide = (GameStaticData.ECombatSide)reader.ReadByte(),
                    CombatPointsState = (GameStaticData.MDGuidedAchievementStepConditionCombatPointsState.ECombatPointsState)reader.ReadInt32(),
                    Negate = reader.ReadBoolean(),
                    StepConditionType = (GameStaticData.EGuidedAchievementStepConditionType)reader.ReadInt32(),
                };
        }
    }

    /// <summary>
    /// Reads a combat-result condition. ResourceType is a single byte between two Int32 fields,
    /// giving 4+1+4+4+1+4 = 18 bytes after the tag.
    /// </summary>
    private static GameStaticData.MDGuidedAchievementStepConditionCombatResult LoadMDGuidedAchievementStepConditionCombatResult(BinaryReader reader, object[] references) {
        switch (reader.ReadByte()) {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDGuidedAchievementStepConditionCombatResult)references[reader.ReadInt32()];
            default:
                return new GameStaticData.MDGuidedAchievementStepConditionCombatResult {
                    CombatResult = (GameStaticData.MDGuidedAchievementStepConditionCombatResult.ECombatResult)reader.ReadInt32(),
                    ResourceType = (GameStaticData.EResourceType)reader.ReadByte(),
                    ResourceAmount = reader.ReadInt32(),
                    ResourceAmountComparisonType = (GameStaticData.ENumericComparisonType)reader.ReadInt32(),
                    Negate = reader.ReadBoolean(),
                    StepConditionType = (GameStaticData.EGuidedAchievementStepConditionType)reader.ReadInt32(),
                };
        }
    }

    /// <summary>
    /// Reads a combat-state condition, which holds the only double among the step conditions.
    /// </summary>
    private static GameStaticData.MDGuidedAchievementStepConditionCombatState LoadMDGuidedAchievementStepConditionCombatState(BinaryReader reader, object[] references) {
        switch (reader.ReadByte()) {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDGuidedAchievementStepConditionCombatState)references[reader.ReadInt32()];
            default:
                // Range is an 8-byte double, followed by its Int32 comparison enum. With the two
                // enums, the flag, two levels and two more flags before it, a new record takes
                // 4+4+1+4+4+1+1+8+4+1+4 = 36 bytes after the tag.
                return new GameStaticData.MDGuidedAchievementStepConditionCombatState {
                    CombatState = (GameStaticData.MDGuidedAchievementStepConditionCombatState.ECombatState)reader.ReadInt32(),
                    CombatTarget = (GameStaticData.MDGuidedAchievementStepConditionCombatState.ECombatTarget)reader.ReadInt32(),
                    LevelOffsetsAbsolute = reader.ReadBoolean(),
                    MinLevel = reader.ReadInt32(),
                    MaxLevel = reader.ReadInt32(),
                    HasBetterFuelRodCheck = reader.ReadBoolean(),
                    IsConquerableFort = reader.ReadBoolean(),
                    Range = reader.ReadDouble(),
                    RangeComparisionType = (GameStaticData.ENumericComparisonType)reader.ReadInt32(),
                    Negate = reader.ReadBoolean(),
                    StepConditionType = (GameStaticData.EGuidedAchievementStepConditionType)reader.ReadInt32(),
                };
        }
    }

    /// <summary>
    /// Reads a tactical-weapon-state condition: one flag, Negate and StepConditionType, the same
    /// 6-byte shape as the collect-reward condition.
    /// </summary>
    private static GameStaticData.MDGuidedAchievementStepConditionCombatTWState LoadMDGuidedAchievementStepConditionCombatTWState(BinaryReader reader, object[] references) {
        switch (reader.ReadByte()) {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDGuidedAchievementStepConditionCombatTWState)references[reader.ReadInt32()];
            default:
                // The property name TacticalWeaponResourceColleceted is used as it stands, because
                // the initializer must name the member exactly as the record type declares it.
                return new GameStaticData.MDGuidedAchievementStepConditionCombatTWState {
                    TacticalWeaponResourceColleceted = reader.ReadBoolean(),
                    Negate = reader.ReadBoolean(),
                    StepConditionType = (GameStaticData.EGuidedAchievementStepConditionType)reader.ReadInt32(),
                };
        }
    }
}
