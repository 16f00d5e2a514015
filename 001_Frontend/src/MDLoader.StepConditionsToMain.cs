/*
 * Rebuilds game static-data objects from a binary stream, with one Load method per type, all
 * sharing one BinaryReader and one references array. Each method first reads a tag byte: 0 yields
 * null, 1 is followed by an Int32 index whose references entry is cast and returned, and any other
 * value means a full record follows inline. A full record is read field by field in initializer
 * order. Nested objects, lists and collections are read by calling their own Load methods at that
 * exact point, so the reader's position threads through the whole object graph. The references
 * array is only read here, never written, so its entries must already be in place before any
 * back-reference is resolved.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

public static partial class MDLoader
{
    #region GameStaticData.MDGuidedAchievementStepConditionCurrentViewMode

    /// <summary>
    /// Full record after the tag: ViewMode and CampType as Int32 enums, two booleans, MinLevel,
    /// MaxLevel, CheckIfInAttackRange, IsConquerableFort, an 8-byte double Range,
    /// RangeComparisionType, Negate and StepConditionType. Counting the tag, that is
    /// 1+4+4+1+1+4+4+4+1+8+4+1+4 = 41 bytes. A record of this type must therefore be exactly that
    /// long, or every later read in the stream goes out of step.
    /// </summary>
    private static GameStaticData.MDGuidedAchievementStepConditionCurrentViewMode LoadMDGuidedAchievementStepConditionCurrentViewMode(BinaryReader reader, object[] references)
    {
        // This tag byte chooses between null, a back-reference and an inline record. Every Load
        // method in this class, including the array loaders, starts with this same three-way
        // switch.
        switch (reader.ReadByte())
        {
            case 0:
                // Tag 0 stands for a null field and consumes nothing more, so the next field's
                // bytes begin right after this single byte.
                return null;
            case 1:
                // Tag 1 means the next Int32 indexes references. An index outside the array throws
                // IndexOutOfRangeException, and an entry of another type throws
                // InvalidCastException. The cast returns the stored instance itself, so a record
                // referenced from several places ends up as one shared object.
                return (GameStaticData.MDGuidedAchievementStepConditionCurrentViewMode)references[reader.ReadInt32()];
            // Any tag other than 0 or 1, such as 2 or 255, is treated as an inline record.
            default:
                // C# evaluates object-initializer assignments left to right, so the order of the
                // entries below is the field order in the stream. Swapping two entries hands each
                // field the other's bytes and misaligns every read after it. Casting an Int32 to
                // an enum does no range check, so an undefined number is stored unchanged.
                return new GameStaticData.MDGuidedAchievementStepConditionCurrentViewMode() {ViewMode = (GameStaticData.MDGuidedAchievementStepConditionCurrentViewMode.EViewMode)reader.ReadInt32(), CampType = (GameStaticData.EAvmRegionObjectType)reader.ReadInt32(), HasBetterFuelRodCheck = reader.ReadBoolean(), LevelOffsetsAbsolute = reader.ReadBoolean(), MinLevel = reader.ReadInt32(), MaxLevel = reader.ReadInt32(), CheckIfInAttackRange = (GameStaticData.EAttackRangeCheck)reader.ReadInt32(), IsConquerableFort = reader.ReadBoolean(), Range = reader.ReadDouble(), RangeComparisionType = (GameStaticData.ENumericComparisonType)reader.ReadInt32(), Negate = reader.ReadBoolean(), StepConditionType = (GameStaticData.EGuidedAchievementStepConditionType)reader.ReadInt32()};
        }
    }

    #endregion

    #region GameStaticData.MDGuidedAchievementStepConditionCurrentViewType

    /// <summary>
    /// This is the smallest step-condition record: an Int32 ViewType, a one-byte Negate and an
    /// Int32 StepConditionType, which makes 10 bytes with the tag.
    /// </summary>
    private static GameStaticData.MDGuidedAchievementStepConditionCurrentViewType LoadMDGuidedAchievementStepConditionCurrentViewType(BinaryReader reader, object[] references)
    {
        switch (reader.ReadByte())
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDGuidedAchievementStepConditionCurrentViewType)references[reader.ReadInt32()];
            default:
                // Negate and then StepConditionType close every step-condition record in this file
                // except the group record, which has neither.
                return new GameStaticData.MDGuidedAchievementStepConditionCurrentViewType() {ViewType = (GameStaticData.MDGuidedAchievementStepConditionCurrentViewType.EViewType)reader.ReadInt32(), Negate = reader.ReadBoolean(), StepConditionType = (GameStaticData.EGuidedAchievementStepConditionType)reader.ReadInt32()};
        }
    }

    #endregion

    #region GameStaticData.MDGuidedAchievementStepConditionGroup

    /// <summary>
    /// A group record holds only its list of nested step conditions and nothing else.
    /// </summary>
    private static GameStaticData.MDGuidedAchievementStepConditionGroup LoadMDGuidedAchievementStepConditionGroup(BinaryReader reader, object[] references)
    {
        switch (reader.ReadByte())
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDGuidedAchievementStepConditionGroup)references[reader.ReadInt32()];
            default:
                // The list is read by its own loader straight after the tag, so its bytes,
                // including each element's tag, sit inline inside this record.
                return new GameStaticData.MDGuidedAchievementStepConditionGroup() {Steps = LoadList_1_MDGuidedAchievementStepCondition(reader, references)};
        }
    }

    #endregion

    #region GameStaticData.MDGuidedAchievementStepConditionLetGoHack

    private static GameStaticData.MDGuidedAchievementStepConditionLetGoHack LoadMDGuidedAchievementStepConditionLetGoHack(BinaryReader reader, object[] references)
    {
        switch (reader.ReadByte())
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDGuidedAchievementStepConditionLetGoHack)references[reader.ReadInt32()];
            default:
                // The layout is LetGoHackCheck (Int32), then Negate and StepConditionType, 10
                // bytes in total with the tag.
                return new GameStaticData.MDGuidedAchievementStepConditionLetGoHack() {LetGoHackCheck = (GameStaticData.MDGuidedAchievementStepConditionLetGoHack.ELetGoHackCheck)reader.ReadInt32(), Negate = reader.ReadBoolean(), StepConditionType = (GameStaticData.EGuidedAchievementStepConditionType)reader.ReadInt32()};
        }
    }

    #endregion

    #region GameStaticData.MDGuidedAchievementStepConditionPlayerHasItem

    private static GameStaticData.MDGuidedAchievementStepConditionPlayerHasItem LoadMDGuidedAchievementStepConditionPlayerHasItem(BinaryReader reader, object[] references)
    {
        switch (reader.ReadByte())
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDGuidedAchievementStepConditionPlayerHasItem)references[reader.ReadInt32()];
            default:
                // The full record is 14 bytes: the tag, Int32 MDItemId, Int32 Amount, a one-byte
                // Negate and Int32 StepConditionType.
                return new GameStaticData.MDGuidedAchievementStepConditionPlayerHasItem() {MDItemId = reader.ReadInt32(), Amount = reader.ReadInt32(), Negate = reader.ReadBoolean(), StepConditionType = (GameStaticData.EGuidedAchievementStepConditionType)reader.ReadInt32()};
        }
    }

    #endregion

    #region GameStaticData.MDGuidedAchievementStepConditionPlayerHasResources

    private static GameStaticData.MDGuidedAchievementStepConditionPlayerHasResources LoadMDGuidedAchievementStepConditionPlayerHasResources(BinaryReader reader, object[] references)
    {
        switch (reader.ReadByte())
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDGuidedAchievementStepConditionPlayerHasResources)references[reader.ReadInt32()];
            default:
                // ResourceType is read with ReadByte, one byte, while the enums around it take
                // four. If the stream stored it in four bytes, MDBuildingId and every later field
                // would be read three bytes early.
                return new GameStaticData.MDGuidedAchievementStepConditionPlayerHasResources() {ResourceCondition = (GameStaticData.MDGuidedAchievementStepConditionPlayerHasResources.EResourceCondition)reader.ReadInt32(), ResourceType = (GameStaticData.EResourceType)reader.ReadByte(), Amount = reader.ReadInt32(), ComparisonType = (GameStaticData.ENumericComparisonType)reader.ReadInt32(), MDBuildingId = reader.ReadInt32(), MDResearchId = reader.ReadInt32(), ResearchType = (GameStaticData.MDGuidedAchievementStepConditionPlayerHasResources.EResearchType)reader.ReadInt32(), TargetLevel = reader.ReadInt32(), Negate = reader.ReadBoolean(), StepConditionType = (GameStaticData.EGuidedAchievementStepConditionType)reader.ReadInt32()};
        }
    }

    #endregion

    #region GameStaticData.MDGuidedAchievementStepConditionPlayerSupportSent

    private static GameStaticData.MDGuidedAchievementStepConditionPlayerSupportSent LoadMDGuidedAchievementStepConditionPlayerSupportSent(BinaryReader reader, object[] references)
    {
        switch (reader.ReadByte())
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDGuidedAchievementStepConditionPlayerSupportSent)references[reader.ReadInt32()];
            default:
                // Three booleans take one byte each, so with the tag and StepConditionType the
                // record is 1+1+1+1+4 = 8 bytes.
                return new GameStaticData.MDGuidedAchievementStepConditionPlayerSupportSent() {OwnPlayerIsTarget = reader.ReadBoolean(), HasSent = reader.ReadBoolean(), Negate = reader.ReadBoolean(), StepConditionType = (GameStaticData.EGuidedAchievementStepConditionType)reader.ReadInt32()};
        }
    }

    #endregion

    #region GameStaticData.MDGuidedAchievementStepConditionRecruitmentRebuildArmyAvailable

    private static GameStaticData.MDGuidedAchievementStepConditionRecruitmentRebuildArmyAvailable LoadMDGuidedAchievementStepConditionRecruitmentRebuildArmyAvailable(BinaryReader reader, object[] references)
    {
        switch (reader.ReadByte())
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDGuidedAchievementStepConditionRecruitmentRebuildArmyAvailable)references[reader.ReadInt32()];
            default:
                // CombatSide is a one-byte enum here, so the record is 1+1+1+1+4 = 8 bytes
                // including the tag.
                return new GameStaticData.MDGuidedAchievementStepConditionRecruitmentRebuildArmyAvailable() {CombatSide = (GameStaticData.ECombatSide)reader.ReadByte(), CanRebuild = reader.ReadBoolean(), Negate = reader.ReadBoolean(), StepConditionType = (GameStaticData.EGuidedAchievementStepConditionType)reader.ReadInt32()};
        }
    }

    #endregion

    #region GameStaticData.MDGuidedAchievementStepConditionRegionCurrentSelection

    private static GameStaticData.MDGuidedAchievementStepConditionRegionCurrentSelection LoadMDGuidedAchievementStepConditionRegionCurrentSelection(BinaryReader reader, object[] references)
    {
        switch (reader.ReadByte())
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDGuidedAchievementStepConditionRegionCurrentSelection)references[reader.ReadInt32()];
            default:
                // The record has fifteen fields, with ResourceType as one byte and Range as an
                // 8-byte double. The inline record sums to 1+4+1+4+1+4+4+1+4+1+8+4+1+1+4 = 43
                // bytes, or 44 with the tag.
                return new GameStaticData.MDGuidedAchievementStepConditionRegionCurrentSelection() {IsSelected = reader.ReadBoolean(), SelectionTargetType = (GameStaticData.EAvmRegionObjectType)reader.ReadInt32(), ResourceType = (GameStaticData.EResourceType)reader.ReadByte(), MinLootValue = reader.ReadInt32(), LevelOffsetsAbsolute = reader.ReadBoolean(), MinLevelOffset = reader.ReadInt32(), MaxLevelOffset = reader.ReadInt32(), IsSupportable = reader.ReadBoolean(), CheckIfInAttackRange = (GameStaticData.EAttackRangeCheck)reader.ReadInt32(), IsConquerableFort = reader.ReadBoolean(), Range = reader.ReadDouble(), RangeComparisionType = (GameStaticData.ENumericComparisonType)reader.ReadInt32(), IsForcedFTUE = reader.ReadBoolean(), Negate = reader.ReadBoolean(), StepConditionType = (GameStaticData.EGuidedAchievementStepConditionType)reader.ReadInt32()};
        }
    }

    #endregion

    #region GameStaticData.MDGuidedAchievementStepConditionRegionMoveBase

    private static GameStaticData.MDGuidedAchievementStepConditionRegionMoveBase LoadMDGuidedAchievementStepConditionRegionMoveBase(BinaryReader reader, object[] references)
    {
        switch (reader.ReadByte())
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDGuidedAchievementStepConditionRegionMoveBase)references[reader.ReadInt32()];
            default:
                // The 8-byte MoveDistance sits between ResourcesCheck and BaseMoved. The record is
                // 1+1+4+4+4+1+4+8+1+1+4+1+4 = 38 bytes after the tag.
                return new GameStaticData.MDGuidedAchievementStepConditionRegionMoveBase() {CheckFutureMove = reader.ReadBoolean(), CanMove = reader.ReadBoolean(), MoveBaseDirection = (GameStaticData.ERegionObjectCheckDirection)reader.ReadInt32(), RadiusMin = reader.ReadInt32(), RadiusMax = reader.ReadInt32(), PlayerCanAffordMove = reader.ReadBoolean(), ResourcesCheck = (GameStaticData.EResourcesCheck)reader.ReadInt32(), MoveDistance = reader.ReadDouble(), BaseMoved = reader.ReadBoolean(), BaseAtDifferentCoordThanAtStart = reader.ReadBoolean(), MoveDistanceComparisionMethod = (GameStaticData.ENumericComparisonType)reader.ReadInt32(), Negate = reader.ReadBoolean(), StepConditionType = (GameStaticData.EGuidedAchievementStepConditionType)reader.ReadInt32()};
        }
    }

    #endregion

    #region GameStaticData.MDGuidedAchievementStepConditionRegionObjectInRange

    private static GameStaticData.MDGuidedAchievementStepConditionRegionObjectInRange LoadMDGuidedAchievementStepConditionRegionObjectInRange(BinaryReader reader, object[] references)
    {
        switch (reader.ReadByte())
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDGuidedAchievementStepConditionRegionObjectInRange)references[reader.ReadInt32()];
            default:
                // Range comes second as an 8-byte double, and ResourceType is a single byte. All
                // other enums and counts here are four bytes wide.
                return new GameStaticData.MDGuidedAchievementStepConditionRegionObjectInRange() {TerrainObjectType = (GameStaticData.EAvmRegionObjectType)reader.ReadInt32(), Range = reader.ReadDouble(), ResourceType = (GameStaticData.EResourceType)reader.ReadByte(), MinResourceAmount = reader.ReadInt32(), Amount = reader.ReadInt32(), AmountComparisonType = (GameStaticData.ENumericComparisonType)reader.ReadInt32(), LevelOffsetsAbsolute = reader.ReadBoolean(), MinLevelOffset = reader.ReadInt32(), MaxLevelOffset = reader.ReadInt32(), IsConquerable = reader.ReadBoolean(), RegionObjectCheckDirection = (GameStaticData.ERegionObjectCheckDirection)reader.ReadInt32(), Negate = reader.ReadBoolean(), StepConditionType = (GameStaticData.EGuidedAchievementStepConditionType)reader.ReadInt32()};
        }
    }

    #endregion

    #region GameStaticData.MDGuidedAchievementStepConditionRegionSupportableObjectInRange

    private static GameStaticData.MDGuidedAchievementStepConditionRegionSupportableObjectInRange LoadMDGuidedAchievementStepConditionRegionSupportableObjectInRange(BinaryReader reader, object[] references)
    {
        switch (reader.ReadByte())
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDGuidedAchievementStepConditionRegionSupportableObjectInRange)references[reader.ReadInt32()];
            default:
                // Range is read here with ReadInt32, four bytes, whereas the other range
                // conditions read an 8-byte double. The width must match what the stream holds for
                // this type, or Amount and every later field shift.
                return new GameStaticData.MDGuidedAchievementStepConditionRegionSupportableObjectInRange() {Range = reader.ReadInt32(), Amount = reader.ReadInt32(), AmountComparisonType = (GameStaticData.ENumericComparisonType)reader.ReadInt32(), Owner = (GameStaticData.ERegionSearchOwner)reader.ReadInt32(), ObjecType = (GameStaticData.ERegionSearchObjectType)reader.ReadInt32(), RegionObjectCheckDirection = (GameStaticData.ERegionObjectCheckDirection)reader.ReadInt32(), Negate = reader.ReadBoolean(), StepConditionType = (GameStaticData.EGuidedAchievementStepConditionType)reader.ReadInt32()};
        }
    }

    #endregion

    #region GameStaticData.MDGuidedAchievementStepConditionUIWindowOpen

    private static GameStaticData.MDGuidedAchievementStepConditionUIWindowOpen LoadMDGuidedAchievementStepConditionUIWindowOpen(BinaryReader reader, object[] references)
    {
        switch (reader.ReadByte())
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDGuidedAchievementStepConditionUIWindowOpen)references[reader.ReadInt32()];
            default:
                // UIWindow and MDBuildingId are both Int32, followed by the shared Negate and
                // StepConditionType tail, 14 bytes with the tag.
                return new GameStaticData.MDGuidedAchievementStepConditionUIWindowOpen() {UIWindow = (GameStaticData.MDGuidedAchievementStepConditionUIWindowOpen.EUIWindow)reader.ReadInt32(), MDBuildingId = reader.ReadInt32(), Negate = reader.ReadBoolean(), StepConditionType = (GameStaticData.EGuidedAchievementStepConditionType)reader.ReadInt32()};
        }
    }

    #endregion

    #region GameStaticData.MDGuidedAchievementStepVisuals

    private static GameStaticData.MDGuidedAchievementStepVisuals LoadMDGuidedAchievementStepVisuals(BinaryReader reader, object[] references)
    {
        switch (reader.ReadByte())
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDGuidedAchievementStepVisuals)references[reader.ReadInt32()];
            default:
                // DisplayName uses a presence byte. A value of 0 gives null and reads nothing
                // more. Any other value is followed by a BinaryReader string: a 7-bit-encoded byte
                // length and then UTF-8 bytes, for example length 3 and three bytes for "abc".
                // InstructionTexts follows with its own tag.
                return new GameStaticData.MDGuidedAchievementStepVisuals() {DisplayName = (reader.ReadByte() == 0) ? null : reader.ReadString(), InstructionTexts = LoadMDCollection_1_MDInstructionText(reader, references)};
        }
    }

    #endregion

    #region GameStaticData.MDHotspot

    private static GameStaticData.MDHotspot LoadMDHotspot(BinaryReader reader, object[] references)
    {
        switch (reader.ReadByte())
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDHotspot)references[reader.ReadInt32()];
            default:
                // All five fields are Int32 and Id is read last, so the record is always 21 bytes
                // with the tag.
                return new GameStaticData.MDHotspot() {HotspotPriorityPercentMin = reader.ReadInt32(), HotspotPriorityPercentMax = reader.ReadInt32(), UpperThirdPlacementPercent = reader.ReadInt32(), LowerThirdPlacementPercent = reader.ReadInt32(), Id = (GameStaticData.EHotspotType)reader.ReadInt32()};
        }
    }

    #endregion

    #region GameStaticData.MDInstructionText

    private static GameStaticData.MDInstructionText LoadMDInstructionText(BinaryReader reader, object[] references)
    {
        switch (reader.ReadByte())
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDInstructionText)references[reader.ReadInt32()];
            default:
                // Two nullable strings, each with its own presence byte, surround the Int32
                // Character and Id. This makes the record variable in length, and the Id position
                // depends on the Instruction text before it.
                return new GameStaticData.MDInstructionText() {Instruction = (reader.ReadByte() == 0) ? null : reader.ReadString(), Character = (GameStaticData.MDInstructionText.EGuideCharacter)reader.ReadInt32(), Id = reader.ReadInt32(), IdString = (reader.ReadByte() == 0) ? null : reader.ReadString()};
        }
    }

    #endregion

    #region GameStaticData.MDItem

    private static GameStaticData.MDItem LoadMDItem(BinaryReader reader, object[] references)
    {
        switch (reader.ReadByte())
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDItem)references[reader.ReadInt32()];
            default:
                // The four leading nullable strings are followed by Int32 UIOrder, then Rarity,
                // Category and Target as one byte each, then four Int32 values and the Effects
                // list. Id and IdString come after that variable-length list, so their position
                // can only be reached by reading Effects first.
                return new GameStaticData.MDItem() {DisplayName = (reader.ReadByte() == 0) ? null : reader.ReadString(), Description = (reader.ReadByte() == 0) ? null : reader.ReadString(), Texture = (reader.ReadByte() == 0) ? null : reader.ReadString(), Icon = (reader.ReadByte() == 0) ? null : reader.ReadString(), UIOrder = reader.ReadInt32(), Rarity = (GameStaticData.EItemRarity)reader.ReadByte(), Category = (GameStaticData.EItemCategory)reader.ReadByte(), Target = (GameStaticData.EItemTarget)reader.ReadByte(), Cost = reader.ReadInt32(), MaxStackSize = reader.ReadInt32(), LevelMin = reader.ReadInt32(), LevelMax = reader.ReadInt32(), Effects = LoadList_1_MDItemEffectBase(reader, references), Id = reader.ReadInt32(), IdString = (reader.ReadByte() == 0) ? null : reader.ReadString()};
        }
    }

    #endregion

    #region GameStaticData.MDItemAdditionalBuilder

    private static GameStaticData.MDItemAdditionalBuilder LoadMDItemAdditionalBuilder(BinaryReader reader, object[] references)
    {
        switch (reader.ReadByte())
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDItemAdditionalBuilder)references[reader.ReadInt32()];
            default:
                // Four Int32 values are followed by a nullable IdString, so the record is 17 bytes
                // plus the tag, plus the string bytes when the presence byte is nonzero.
                return new GameStaticData.MDItemAdditionalBuilder() {Amount = reader.ReadInt32(), Price = reader.ReadInt32(), LevelRequirement = reader.ReadInt32(), Id = reader.ReadInt32(), IdString = (reader.ReadByte() == 0) ? null : reader.ReadString()};
        }
    }

    #endregion

    #region GameStaticData.MDItemEffectCombatTacticalWeaponPlayout

    private static GameStaticData.MDItemEffectCombatTacticalWeaponPlayout LoadMDItemEffectCombatTacticalWeaponPlayout(BinaryReader reader, object[] references)
    {
        switch (reader.ReadByte())
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDItemEffectCombatTacticalWeaponPlayout)references[reader.ReadInt32()];
            default:
                // Every item-effect record in this file ends with the Int32 ItemEffect. Here it is
                // preceded by a single Int32 TacticalWeapon.
                return new GameStaticData.MDItemEffectCombatTacticalWeaponPlayout() {TacticalWeapon = (GameStaticData.ETacticalWeapon)reader.ReadInt32(), ItemEffect = (GameStaticData.EItemEffect)reader.ReadInt32()};
        }
    }

    #endregion

    #region GameStaticData.MDItemEffectCombatUnitPlacement

    private static GameStaticData.MDItemEffectCombatUnitPlacement LoadMDItemEffectCombatUnitPlacement(BinaryReader reader, object[] references)
    {
        switch (reader.ReadByte())
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDItemEffectCombatUnitPlacement)references[reader.ReadInt32()];
            default:
                // UnitType is read as Int16, two bytes, so the record is 1+2+4 = 7 bytes with the
                // tag.
                return new GameStaticData.MDItemEffectCombatUnitPlacement() {UnitType = (GameStaticData.EUnitType)reader.ReadInt16(), ItemEffect = (GameStaticData.EItemEffect)reader.ReadInt32()};
        }
    }

    #endregion

    #region GameStaticData.MDItemEffectGrantCommandPoints

    private static GameStaticData.MDItemEffectGrantCommandPoints LoadMDItemEffectGrantCommandPoints(BinaryReader reader, object[] references)
    {
        switch (reader.ReadByte())
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDItemEffectGrantCommandPoints)references[reader.ReadInt32()];
            default:
                // The layout is the same as for the tactical-weapon-points and XP effects: Int32
                // Amount and then Int32 ItemEffect. The bytes alone cannot tell these types apart,
                // so the type is fixed by which loader the caller invokes.
                return new GameStaticData.MDItemEffectGrantCommandPoints() {Amount = reader.ReadInt32(), ItemEffect = (GameStaticData.EItemEffect)reader.ReadInt32()};
        }
    }

    #endregion

    #region GameStaticData.MDItemEffectGrantTacticalWeaponPoints

    private static GameStaticData.MDItemEffectGrantTacticalWeaponPoints LoadMDItemEffectGrantTacticalWeaponPoints(BinaryReader reader, object[] references)
    {
        switch (reader.ReadByte())
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDItemEffectGrantTacticalWeaponPoints)references[reader.ReadInt32()];
            default:
                // This record is 9 bytes with the tag, the same shape as the command-points and XP
                // effects.
                return new GameStaticData.MDItemEffectGrantTacticalWeaponPoints() {Amount = reader.ReadInt32(), ItemEffect = (GameStaticData.EItemEffect)reader.ReadInt32()};
        }
    }

    #endregion

    #region GameStaticData.MDItemEffectGrantXP

    private static GameStaticData.MDItemEffectGrantXP LoadMDItemEffectGrantXP(BinaryReader reader, object[] references)
    {
        switch (reader.ReadByte())
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDItemEffectGrantXP)references[reader.ReadInt32()];
            default:
                // Amount is followed by ItemEffect, the same 9-byte shape as the other two grant
                // effects above.
                return new GameStaticData.MDItemEffectGrantXP() {Amount = reader.ReadInt32(), ItemEffect = (GameStaticData.EItemEffect)reader.ReadInt32()};
        }
    }

    #endregion

    #region GameStaticData.MDItemEffectSetFTUEProgress

    private static GameStaticData.MDItemEffectSetFTUEProgress LoadMDItemEffectSetFTUEProgress(BinaryReader reader, object[] references)
    {
        switch (reader.ReadByte())
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDItemEffectSetFTUEProgress)references[reader.ReadInt32()];
            default:
                // Progress is read as Int16, two bytes, so the record is 7 bytes including the
                // tag.
                return new GameStaticData.MDItemEffectSetFTUEProgress() {Progress = (GameStaticData.EFTUEProgress)reader.ReadInt16(), ItemEffect = (GameStaticData.EItemEffect)reader.ReadInt32()};
        }
    }

    #endregion

    #region GameStaticData.MDItemEffectSpawnItemCamp

    private static GameStaticData.MDItemEffectSpawnItemCamp LoadMDItemEffectSpawnItemCamp(BinaryReader reader, object[] references)
    {
        switch (reader.ReadByte())
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDItemEffectSpawnItemCamp)references[reader.ReadInt32()];
            default:
                // Seven Int32 amounts and chances are read in pairs (a once value, then a
                // repeating value for each rarity), then ItemEffect, 33 bytes with the tag.
                return new GameStaticData.MDItemEffectSpawnItemCamp() {Amount = reader.ReadInt32(), SpawnChanceUncommonOnce = reader.ReadInt32(), SpawnChanceUncommon = reader.ReadInt32(), SpawnChanceRareOnce = reader.ReadInt32(), SpawnChanceRare = reader.ReadInt32(), SpawnChanceEpicOnce = reader.ReadInt32(), SpawnChanceEpic = reader.ReadInt32(), ItemEffect = (GameStaticData.EItemEffect)reader.ReadInt32()};
        }
    }

    #endregion

    #region GameStaticData.MDItemEffectUnlockBuilding

    private static GameStaticData.MDItemEffectUnlockBuilding LoadMDItemEffectUnlockBuilding(BinaryReader reader, object[] references)
    {
        switch (reader.ReadByte())
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDItemEffectUnlockBuilding)references[reader.ReadInt32()];
            default:
                // A building id and Level are followed by ItemEffect, three Int32 values and 13
                // bytes with the tag, the same shape as the two unlock effects below.
                return new GameStaticData.MDItemEffectUnlockBuilding() {IdMDBuilding = reader.ReadInt32(), Level = reader.ReadInt32(), ItemEffect = (GameStaticData.EItemEffect)reader.ReadInt32()};
        }
    }

    #endregion

    #region GameStaticData.MDItemEffectUnlockTacticalWeapon

    private static GameStaticData.MDItemEffectUnlockTacticalWeapon LoadMDItemEffectUnlockTacticalWeapon(BinaryReader reader, object[] references)
    {
        switch (reader.ReadByte())
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDItemEffectUnlockTacticalWeapon)references[reader.ReadInt32()];
            default:
                // This is the same 13-byte layout as the building unlock, with a tactical-weapon
                // id as the first Int32.
                return new GameStaticData.MDItemEffectUnlockTacticalWeapon() {IdMDTacticalWeapon = reader.ReadInt32(), Level = reader.ReadInt32(), ItemEffect = (GameStaticData.EItemEffect)reader.ReadInt32()};
        }
    }

    #endregion

    #region GameStaticData.MDItemEffectUnlockUnitOffense

    private static GameStaticData.MDItemEffectUnlockUnitOffense LoadMDItemEffectUnlockUnitOffense(BinaryReader reader, object[] references)
    {
        switch (reader.ReadByte())
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDItemEffectUnlockUnitOffense)references[reader.ReadInt32()];
            default:
                // This is the same 13-byte layout again, with a unit id as the first Int32.
                return new GameStaticData.MDItemEffectUnlockUnitOffense() {IdMDUnit = reader.ReadInt32(), Level = reader.ReadInt32(), ItemEffect = (GameStaticData.EItemEffect)reader.ReadInt32()};
        }
    }

    #endregion

    #region GameStaticData.MDItemReference

    private static GameStaticData.MDItemReference LoadMDItemReference(BinaryReader reader, object[] references)
    {
        switch (reader.ReadByte())
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDItemReference)references[reader.ReadInt32()];
            default:
                // Reference is read inline after both id fields and carries its own tag, so it may
                // be null, a back-reference or a full MDItem. ReferenceId and ReferenceIdString
                // are read whichever of these it turns out to be.
                return new GameStaticData.MDItemReference() {ReferenceId = reader.ReadInt32(), ReferenceIdString = (reader.ReadByte() == 0) ? null : reader.ReadString(), Reference = LoadMDItem(reader, references)};
        }
    }

    #endregion

    #region GameStaticData.MDLevelAssetReference

    private static GameStaticData.MDLevelAssetReference LoadMDLevelAssetReference(BinaryReader reader, object[] references)
    {
        switch (reader.ReadByte())
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDLevelAssetReference)references[reader.ReadInt32()];
            default:
                // Asset and AssetUI are both read by LoadMDAssetReference, one after the other,
                // and each has its own tag.
                return new GameStaticData.MDLevelAssetReference() {Level = reader.ReadInt32(), Asset = LoadMDAssetReference(reader, references), AssetUI = LoadMDAssetReference(reader, references)};
        }
    }

    /// <summary>
    /// This reads an array of level asset references whose tag covers the array as a whole, so an
    /// entire array can be null or shared from references.
    /// </summary>
    private static GameStaticData.MDLevelAssetReference[] LoadMDLevelAssetReferenceArray(BinaryReader reader, object[] references)
    {
        switch (reader.ReadByte())
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDLevelAssetReference[])references[reader.ReadInt32()];
            default:
                // The count is a raw Int32. A count of 0 gives an empty array, which is distinct
                // from tag 0's null, while a negative count makes the allocation throw
                // OverflowException.
                int count = reader.ReadInt32();
                GameStaticData.MDLevelAssetReference[] value = new GameStaticData.MDLevelAssetReference[count];
                for (int i = 0; i < count; i++)
                {
                    // Each element carries its own tag, so entries may be null or shared. For
                    // example, count 2 followed by element tags 0 and then 1 with index 4 yields {
                    // null, references[4] }.
                    value[i] = LoadMDLevelAssetReference(reader, references);
                }
                return value;
        }
    }

    #endregion

    #region GameStaticData.MDLevelAssetReferenceCombat

    private static GameStaticData.MDLevelAssetReferenceCombat LoadMDLevelAssetReferenceCombat(BinaryReader reader, object[] references)
    {
        switch (reader.ReadByte())
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDLevelAssetReferenceCombat)references[reader.ReadInt32()];
            default:
                // The combat variant reads Asset with LoadMDAssetReferenceCombat, but AssetUI
                // still uses the plain LoadMDAssetReference.
                return new GameStaticData.MDLevelAssetReferenceCombat() {Level = reader.ReadInt32(), Asset = LoadMDAssetReferenceCombat(reader, references), AssetUI = LoadMDAssetReference(reader, references)};
        }
    }

    /// <summary>
    /// This mirrors the plain array loader: a whole-array tag, an Int32 count, then one tagged
    /// element after another.
    /// </summary>
    private static GameStaticData.MDLevelAssetReferenceCombat[] LoadMDLevelAssetReferenceCombatArray(BinaryReader reader, object[] references)
    {
        switch (reader.ReadByte())
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDLevelAssetReferenceCombat[])references[reader.ReadInt32()];
            default:
                int count = reader.ReadInt32();
                GameStaticData.MDLevelAssetReferenceCombat[] value = new GameStaticData.MDLevelAssetReferenceCombat[count];
                for (int i = 0; i < count; i++)
                {
                    // Elements are read strictly in index order, so element i's bytes start where
                    // element i-1's record ended.
                    value[i] = LoadMDLevelAssetReferenceCombat(reader, references);
                }
                return value;
        }
    }

    #endregion

    #region GameStaticData.MDLevelExchangeRate

    private static GameStaticData.MDLevelExchangeRate LoadMDLevelExchangeRate(BinaryReader reader, object[] references)
    {
        switch (reader.ReadByte())
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDLevelExchangeRate)references[reader.ReadInt32()];
            default:
                // Eight 8-byte doubles are followed by an Int32 Id, so the record is always 1+64+4
                // = 69 bytes.
                return new GameStaticData.MDLevelExchangeRate() {Amount = reader.ReadDouble(), RecruitOffense = reader.ReadDouble(), RecruitSupport = reader.ReadDouble(), Construction = reader.ReadDouble(), ResearchOffense = reader.ReadDouble(), ResearchSupport = reader.ReadDouble(), ResearchTacticalWeapons = reader.ReadDouble(), FuelRodBurn = reader.ReadDouble(), Id = reader.ReadInt32()};
        }
    }

    #endregion

    #region GameStaticData.MDLocalLocator

    private static GameStaticData.MDLocalLocator LoadMDLocalLocator(BinaryReader reader, object[] references)
    {
        switch (reader.ReadByte())
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDLocalLocator)references[reader.ReadInt32()];
            default:
                // Id is a nullable string here rather than an Int32. Position and Orientation are
                // read between Name and Id by their own loaders, each with its own tag.
                return new GameStaticData.MDLocalLocator() {Name = (reader.ReadByte() == 0) ? null : reader.ReadString(), Position = LoadMDVector3(reader, references), Orientation = LoadMDQuaternion(reader, references), Id = (reader.ReadByte() == 0) ? null : reader.ReadString()};
        }
    }

    #endregion

    #region GameStaticData.MDLocatorList

    private static GameStaticData.MDLocatorList LoadMDLocatorList(BinaryReader reader, object[] references)
    {
        switch (reader.ReadByte())
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDLocatorList)references[reader.ReadInt32()];
            default:
                // Ten UInt32 lists are read in the fixed order Static through Deco, then the
                // string-keyed Local collection. Each list has its own tag, so any of them can be
                // null.
                return new GameStaticData.MDLocatorList() {Static = LoadList_1_UInt32(reader, references), Impact = LoadList_1_UInt32(reader, references), Muzzle = LoadList_1_UInt32(reader, references), Dust = LoadList_1_UInt32(reader, references), SteamrollFront = LoadList_1_UInt32(reader, references), SteamrollBack = LoadList_1_UInt32(reader, references), FrontEffect = LoadList_1_UInt32(reader, references), Upgrade = LoadList_1_UInt32(reader, references), Rotors = LoadList_1_UInt32(reader, references), Deco = LoadList_1_UInt32(reader, references), Local = LoadMDCollection_2_String_MDLocalLocator(reader, references)};
        }
    }

    #endregion

    #region GameStaticData.MDMain

    /// <summary>
    /// Reads the top-level MDMain record, whose sections are pulled in one after another through
    /// the collection and object loaders of this class.
    /// </summary>
    private static GameStaticData.MDMain LoadMDMain(BinaryReader reader, object[] references)
    {
		// This check runs before any tag byte is read. When UseOldVersion is true, the
		// older-format loader starts at the first byte of this record and the switch below is
		// skipped entirely.
		if (Frontend.Version.UseOldVersion)
		{
			return LoadMDMain_OldBinaryFormat(reader, references);
		}
        // This is the same three-way tag as every other loader, applied here to the MDMain record
        // itself.
        switch (reader.ReadByte())
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDMain)references[reader.ReadInt32()];
            default:
				// The sections are read strictly in the order written, from
				// BuildingLevelInformationSets through ResourceTypes. Each section is variable in
				// length, so the start of one is only known after the previous one has been read
				// completely; inserting, removing or reordering an entry shifts every section
				// after it.
				return new GameStaticData.MDMain() {
					BuildingLevelInformationSets = LoadMDCollection_1_MDBuildingLevelInformationSet(reader, references), 
					UnitLevelInformationSets = LoadMDCollection_1_MDUnitLevelInformationSet(reader, references), 
					TacticalWeaponLevelInformationSets = LoadMDCollection_1_MDTacticalWeaponLevelInformationSet(reader, references), 
					Combat = LoadMDCombat(reader, references), 
					Units = LoadMDCollection_2_EUnitType_MDUnit(reader, references), TacticalWeapons = 
					LoadMDCollection_2_ETacticalWeapon_MDTacticalWeapon(reader, references), Buildings = 
					LoadMDCollection_1_MDBuilding(reader, references), AllianceRoles = 
					LoadMDCollection_2_EAllianceRole_MDAllianceRole(reader, references), Globals = 
					LoadMDGlobals(reader, references), Region = LoadMDRegion(reader, references), Base = 
					LoadMDBase(reader, references), FTUE = LoadMDFTUE(reader, references), 
                    PointsOfInterestsStatic = LoadMDCollection_1_MDPointOfInterest(reader, references), 
                    PointsOfInterestsAdminStatic = LoadMDCollection_1_MDPointOfInterestAdmin(reader, references), 
                    PointOfInterestTypes = LoadMDCollection_2_EPointOfInterestType_MDPointOfInterestTypeData(reader, references), 
					UnitBlockingDefinitions = LoadMDCollection_1_MDUnitBlockingDefinition(reader, references), 
                    Commerce = LoadMDCommerce(reader, references), 
                    NPCBaseData = LoadMDNPCBase(reader, references), 
                    NPCBaseLayouts = LoadMDCollection_2_ENPCBaseLayout_MDNPCBaseLayout(reader, references), 
                    NPCBaseLayoutTranslations = LoadMDCollection_2_String_MDNPCBaseLayoutTranslation(reader, references), 
                    PlayerTechLevels = LoadMDCollection_1_MDPlayerTechLevel(reader, references), 
                    CounterAttack = LoadMDCounterAttack(reader, references), 
                    Items = LoadMDCollection_1_MDItem(reader, references), 
                    BossData = LoadMDCollection_1_MDBossTableData(reader, references), 
                    StoryEvents = LoadMDCollection_1_MDStoryEvent(reader, references), 
                    NewsRooms = LoadMDCollection_2_ENewsroom_MDNewsRoom(reader, references), 
                    Achievements = LoadMDCollection_2_EAchievement_MDAchievement(reader, references), 
                    GuidedAchievements = LoadMDCollection_2_EAchievement_MDGuidedAchievement(reader, references), 
                    Missions = LoadMDCollection_1_MDMission(reader, references), 
                    MissionLines = LoadMDCollection_2_EMissionLine_MDMissionLine(reader, references), 
                    Exchange = LoadMDExchange(reader, references), 
                    Colors = LoadMDColors(reader, references), 
                    UnitFormations = LoadMDCollection_2_EUnitFormationType_MDUnitFormation(reader, references), 
                    SuperWeapons = LoadMDCollection_2_ESuperWeaponType_MDSuperWeapon(reader, references), 
                    ResourceTypes = LoadMDCollection_2_EResourceType_MDResourceType(reader, references)
				};
        }
	}

    #endregion

    #region GameStaticData.MDMathValues

    private static GameStaticData.MDMathValues LoadMDMathValues(BinaryReader reader, object[] references)
    {
        switch (reader.ReadByte())
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDMathValues)references[reader.ReadInt32()];
            default:
                // Two Int32 values, ShiftAmount and PI, make this a fixed 9-byte record including
                // the tag.
                return new GameStaticData.MDMathValues() {ShiftAmount = reader.ReadInt32(), PI = reader.ReadInt32()};
        }
    }

    #endregion
}
