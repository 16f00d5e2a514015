public static partial class MDLoader
{
    /// <summary>
    /// Reads one mesh record. Every loader in this class uses the same tag-byte protocol. The first
    /// byte chooses between null, a back-reference and an inline record. The reader is left just
    /// past whatever bytes were consumed, so the next loader starts at the right place.
    /// </summary>
    private static GameStaticData.MDMeshInfo LoadMDMeshInfo(System.IO.BinaryReader reader, object[] references)
    {
        // The tag is read before anything else. A tag of 0 consumes only this byte and gives null.
        // A tag of 1 is followed by an Int32 index into references. Any other value, such as 2 or
        // 255, falls through to an inline record.
        byte id = reader.ReadByte();
        switch(id)
        {
            case 0:
                return null;
            case 1:
                // A back-reference consumes 5 bytes: the tag plus a 4-byte little-endian index. An
                // index outside references throws IndexOutOfRangeException. An entry of another
                // type throws InvalidCastException at this cast.
                return (GameStaticData.MDMeshInfo) references[reader.ReadInt32()];
        }

        // Object initializer assignments run in the order they are written, so these reads must
        // follow the byte order of the stream. Swapping two lines would shift every later read.
        // Each optional string starts with a presence byte. A 0 byte gives null and costs one
        // byte. A nonzero byte is followed by a length-prefixed string, so "abc" takes 1 + 1 + 3 =
        // 5 bytes. Id is read as one byte, so only mesh-state values 0 to 255 can be stored.
        return new GameStaticData.MDMeshInfo()
        {
            FileName = reader.ReadByte() == 0 ? null : reader.ReadString(),
            SkeletonFileName = reader.ReadByte() == 0 ? null : reader.ReadString(),
            Locators = LoadMDLocatorList(reader, references),
            Scale = LoadMDVector3(reader, references),
            CanRotate360 = reader.ReadBoolean(),
            EffectSet = reader.ReadByte() == 0 ? null : reader.ReadString(),
            Id = (GameStaticData.EMeshState)reader.ReadByte(),
        };
    }

    /// <summary>
    /// Has the same layout as the plain mesh reader, except that a weapon record is read first. A
    /// stream written for one of the two cannot be read with the other.
    /// </summary>
    private static GameStaticData.MDMeshInfoCombat LoadMDMeshInfoCombat(System.IO.BinaryReader reader, object[] references)
    {
        byte id = reader.ReadByte();
        switch(id)
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDMeshInfoCombat) references[reader.ReadInt32()];
        }

        // Weapon is loaded before FileName, and its loader consumes its own bytes first. The
        // shared mesh fields then follow in the same order and widths as in LoadMDMeshInfo.
        return new GameStaticData.MDMeshInfoCombat()
        {
            Weapon = LoadMDAssetWeapon(reader, references),
            FileName = reader.ReadByte() == 0 ? null : reader.ReadString(),
            SkeletonFileName = reader.ReadByte() == 0 ? null : reader.ReadString(),
            Locators = LoadMDLocatorList(reader, references),
            Scale = LoadMDVector3(reader, references),
            CanRotate360 = reader.ReadBoolean(),
            EffectSet = reader.ReadByte() == 0 ? null : reader.ReadString(),
            Id = (GameStaticData.EMeshState)reader.ReadByte(),
        };
    }

    /// <summary>
    /// Reads a mission record. Plain numeric fields come first, then three nested collections, then
    /// Id and IdString.
    /// </summary>
    private static GameStaticData.MDMission LoadMDMission(System.IO.BinaryReader reader, object[] references)
    {
        byte id = reader.ReadByte();
        switch(id)
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDMission) references[reader.ReadInt32()];
        }

        // MissionLine and CycleType are read as 4-byte integers and cast to their enums without
        // any check. A number the enum does not define is kept as that raw value. UISortOrder is
        // read between CycleType and the Requirements list.
        return new GameStaticData.MDMission()
        {
            MissionLine = (GameStaticData.EMissionLine)reader.ReadInt32(),
            IsEnabled = reader.ReadBoolean(),
            IsTargetAlliance = reader.ReadBoolean(),
            CycleType = (GameStaticData.ECycleType)reader.ReadInt32(),
            UISortOrder = reader.ReadInt32(),
            Requirements = LoadList_1_MDMissionRequirement(reader, references),
            Conditions = LoadList_1_MDMissionCondition(reader, references),
            MissionLevelInformations = LoadMDCollection_1_MDMissionLevelInformation(reader, references),
            Id = reader.ReadInt32(),
            IdString = reader.ReadByte() == 0 ? null : reader.ReadString(),
        };
    }

    /// <summary>
    /// Reads a conquered-forts condition. Its four Int32 fields use the same order and widths as
    /// the lost-forts condition, so the stream bytes of the two are interchangeable.
    /// </summary>
    private static GameStaticData.MDMissionConditionFortsConquered LoadMDMissionConditionFortsConquered(System.IO.BinaryReader reader, object[] references)
    {
        byte id = reader.ReadByte();
        switch(id)
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDMissionConditionFortsConquered) references[reader.ReadInt32()];
        }

        // Amount, StartLevelOffset, ComparisonType and Condition are consumed in this order. An
        // inline record with tag 2 therefore spans 1 + 16 = 17 bytes.
        return new GameStaticData.MDMissionConditionFortsConquered()
        {
            Amount = reader.ReadInt32(),
            StartLevelOffset = reader.ReadInt32(),
            ComparisonType = (GameStaticData.ENumericComparisonType)reader.ReadInt32(),
            Condition = (GameStaticData.EMissionCondition)reader.ReadInt32(),
        };
    }

    /// <summary>
    /// Uses the same byte layout as the conquered-forts reader. The stream carries positions, not
    /// field names, so the two readers must stay in step with their writers.
    /// </summary>
    private static GameStaticData.MDMissionConditionFortsLost LoadMDMissionConditionFortsLost(System.IO.BinaryReader reader, object[] references)
    {
        byte id = reader.ReadByte();
        switch(id)
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDMissionConditionFortsLost) references[reader.ReadInt32()];
        }

        return new GameStaticData.MDMissionConditionFortsLost()
        {
            Amount = reader.ReadInt32(),
            StartLevelOffset = reader.ReadInt32(),
            ComparisonType = (GameStaticData.ENumericComparisonType)reader.ReadInt32(),
            Condition = (GameStaticData.EMissionCondition)reader.ReadInt32(),
        };
    }

    /// <summary>
    /// Reads reward and recovery data for one mission level by calling two nested loaders before
    /// the numeric Id.
    /// </summary>
    private static GameStaticData.MDMissionLevelInformation LoadMDMissionLevelInformation(System.IO.BinaryReader reader, object[] references)
    {
        byte id = reader.ReadByte();
        switch(id)
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDMissionLevelInformation) references[reader.ReadInt32()];
        }

        // RewardResource is read before RecoverCosts. Each nested loader reads its own leading
        // bytes, so either result can be null or shared independently of this record.
        return new GameStaticData.MDMissionLevelInformation()
        {
            RewardResource = LoadMDResourceAmount(reader, references),
            RecoverCosts = LoadMDCollection_2_EResourceType_MDResourceAmount(reader, references),
            Id = reader.ReadInt32(),
            IdString = reader.ReadByte() == 0 ? null : reader.ReadString(),
        };
    }

    /// <summary>
    /// Reads a mission-line record, which is mostly optional text with one enum in the middle.
    /// </summary>
    private static GameStaticData.MDMissionLine LoadMDMissionLine(System.IO.BinaryReader reader, object[] references)
    {
        byte id = reader.ReadByte();
        switch(id)
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDMissionLine) references[reader.ReadInt32()];
        }

        // Four presence-byte strings come first. Next, IconType is read as a 4-byte integer
        // between Progress and Icon, so the strings are not one uniform run. Id is an EMissionLine
        // read from 4 bytes after the icon names.
        return new GameStaticData.MDMissionLine()
        {
            DisplayName = reader.ReadByte() == 0 ? null : reader.ReadString(),
            Description = reader.ReadByte() == 0 ? null : reader.ReadString(),
            DescriptionLong = reader.ReadByte() == 0 ? null : reader.ReadString(),
            Progress = reader.ReadByte() == 0 ? null : reader.ReadString(),
            IconType = (GameStaticData.EAchievementIconType)reader.ReadInt32(),
            Icon = reader.ReadByte() == 0 ? null : reader.ReadString(),
            IconCompleted = reader.ReadByte() == 0 ? null : reader.ReadString(),
            Id = (GameStaticData.EMissionLine)reader.ReadInt32(),
        };
    }

    /// <summary>
    /// Reads an FTUE-step requirement. Its first field is narrower than the fields of the other
    /// requirement readers.
    /// </summary>
    private static GameStaticData.MDMissionRequirementFTUEStep LoadMDMissionRequirementFTUEStep(System.IO.BinaryReader reader, object[] references)
    {
        byte id = reader.ReadByte();
        switch(id)
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDMissionRequirementFTUEStep) references[reader.ReadInt32()];
        }

        // FTUEProgress is read with ReadInt16 and takes 2 bytes, while the two enums after it take
        // 4 bytes each. An inline record therefore spans 1 + 2 + 4 + 4 = 11 bytes.
        return new GameStaticData.MDMissionRequirementFTUEStep()
        {
            FTUEProgress = (GameStaticData.EFTUEProgress)reader.ReadInt16(),
            ComparisonType = (GameStaticData.ENumericComparisonType)reader.ReadInt32(),
            MissionRequirement = (GameStaticData.EMissionRequirement)reader.ReadInt32(),
        };
    }

    /// <summary>
    /// Reads an HQ-level requirement: Level, ComparisonType and MissionRequirement, each 4 bytes,
    /// so 12 bytes follow the tag.
    /// </summary>
    private static GameStaticData.MDMissionRequirementHQLevel LoadMDMissionRequirementHQLevel(System.IO.BinaryReader reader, object[] references)
    {
        byte id = reader.ReadByte();
        switch(id)
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDMissionRequirementHQLevel) references[reader.ReadInt32()];
        }

        return new GameStaticData.MDMissionRequirementHQLevel()
        {
            Level = reader.ReadInt32(),
            ComparisonType = (GameStaticData.ENumericComparisonType)reader.ReadInt32(),
            MissionRequirement = (GameStaticData.EMissionRequirement)reader.ReadInt32(),
        };
    }

    /// <summary>
    /// Has the same field order and widths as the HQ-level reader. Only the returned type differs.
    /// </summary>
    private static GameStaticData.MDMissionRequirementTechLevel LoadMDMissionRequirementTechLevel(System.IO.BinaryReader reader, object[] references)
    {
        byte id = reader.ReadByte();
        switch(id)
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDMissionRequirementTechLevel) references[reader.ReadInt32()];
        }

        return new GameStaticData.MDMissionRequirementTechLevel()
        {
            Level = reader.ReadInt32(),
            ComparisonType = (GameStaticData.ENumericComparisonType)reader.ReadInt32(),
            MissionRequirement = (GameStaticData.EMissionRequirement)reader.ReadInt32(),
        };
    }

    /// <summary>
    /// Reads a pair of offsets.
    /// </summary>
    private static GameStaticData.MDNewbieBossData LoadMDNewbieBossData(System.IO.BinaryReader reader, object[] references)
    {
        byte id = reader.ReadByte();
        switch(id)
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDNewbieBossData) references[reader.ReadInt32()];
        }

        // Two 4-byte integers follow the tag. An inline record uses 9 bytes, a back-reference 5
        // and a null 1.
        return new GameStaticData.MDNewbieBossData()
        {
            OffsetX = reader.ReadInt32(),
            OffsetY = reader.ReadInt32(),
        };
    }

    /// <summary>
    /// Reads a news clip, recursing into the visuals reader and a text collection before the clip's
    /// own Id.
    /// </summary>
    private static GameStaticData.MDNewsClip LoadMDNewsClip(System.IO.BinaryReader reader, object[] references)
    {
        byte id = reader.ReadByte();
        switch(id)
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDNewsClip) references[reader.ReadInt32()];
        }

        // OffsetHours is an 8-byte double read ahead of the two 4-byte enums. Visuals goes through
        // LoadMDNewsClipVisuals, and the clip-text collection follows it. Id and IdString come
        // only after both nested reads have finished.
        return new GameStaticData.MDNewsClip()
        {
            OffsetHours = reader.ReadDouble(),
            NewsRoom = (GameStaticData.ENewsroom)reader.ReadInt32(),
            NewsAnchor = (GameStaticData.ENewsAnchor)reader.ReadInt32(),
            HeadlineText = reader.ReadByte() == 0 ? null : reader.ReadString(),
            PushNotificationText = reader.ReadByte() == 0 ? null : reader.ReadString(),
            Visuals = LoadMDNewsClipVisuals(reader, references),
            NewsClipTexts = LoadMDCollection_1_MDNewsClipText(reader, references),
            Id = reader.ReadInt32(),
            IdString = reader.ReadByte() == 0 ? null : reader.ReadString(),
        };
    }

    /// <summary>
    /// Reads one clip text: an optional Text, a 4-byte Id and an optional IdString. With Text
    /// absent, IdString absent and tag 2, the record spans 1 + 1 + 4 + 1 = 7 bytes.
    /// </summary>
    private static GameStaticData.MDNewsClipText LoadMDNewsClipText(System.IO.BinaryReader reader, object[] references)
    {
        byte id = reader.ReadByte();
        switch(id)
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDNewsClipText) references[reader.ReadInt32()];
        }

        return new GameStaticData.MDNewsClipText()
        {
            Text = reader.ReadByte() == 0 ? null : reader.ReadString(),
            Id = reader.ReadInt32(),
            IdString = reader.ReadByte() == 0 ? null : reader.ReadString(),
        };
    }

    /// <summary>
    /// Reads the visual data for a news clip.
    /// </summary>
    private static GameStaticData.MDNewsClipVisuals LoadMDNewsClipVisuals(System.IO.BinaryReader reader, object[] references)
    {
        byte id = reader.ReadByte();
        switch(id)
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDNewsClipVisuals) references[reader.ReadInt32()];
        }

        // The record holds one nested collection, so the inline body is just that collection's
        // bytes right after the tag.
        return new GameStaticData.MDNewsClipVisuals()
        {
            NewsClipTeaserImageTextures = LoadMDCollection_1_NewsClipTeaserImageTexture(reader, references),
        };
    }

    /// <summary>
    /// Reads a newsroom record.
    /// </summary>
    private static GameStaticData.MDNewsRoom LoadMDNewsRoom(System.IO.BinaryReader reader, object[] references)
    {
        byte id = reader.ReadByte();
        switch(id)
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDNewsRoom) references[reader.ReadInt32()];
        }

        // The background-effect list is read before the marker string and the 4-byte ENewsroom Id.
        // The Id is only known after the whole list has been consumed.
        return new GameStaticData.MDNewsRoom()
        {
            BackgroundEffects = LoadList_1_MDNewsRoomBackgroundEffect(reader, references),
            MapMarkerEffect = reader.ReadByte() == 0 ? null : reader.ReadString(),
            Id = (GameStaticData.ENewsroom)reader.ReadInt32(),
        };
    }

    /// <summary>
    /// Reads one background effect with its sizes.
    /// </summary>
    private static GameStaticData.MDNewsRoomBackgroundEffect LoadMDNewsRoomBackgroundEffect(System.IO.BinaryReader reader, object[] references)
    {
        byte id = reader.ReadByte();
        switch(id)
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDNewsRoomBackgroundEffect) references[reader.ReadInt32()];
        }

        // Four 4-byte dimensions come before the optional Effect string. AspectRatio is read last
        // as a stored 4-byte float; it is not computed from the width and height read above.
        return new GameStaticData.MDNewsRoomBackgroundEffect()
        {
            AspectRatioWidth = reader.ReadInt32(),
            AspectRatioHeight = reader.ReadInt32(),
            BillboardWidth = reader.ReadInt32(),
            BillboardHeight = reader.ReadInt32(),
            Effect = reader.ReadByte() == 0 ? null : reader.ReadString(),
            AspectRatio = reader.ReadSingle(),
        };
    }

    /// <summary>
    /// Reads an NPC base record.
    /// </summary>
    private static GameStaticData.MDNPCBase LoadMDNPCBase(System.IO.BinaryReader reader, object[] references)
    {
        byte id = reader.ReadByte();
        switch(id)
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDNPCBase) references[reader.ReadInt32()];
        }

        // The record's only content is a single nested collection.
        return new GameStaticData.MDNPCBase()
        {
            TypeData = LoadMDCollection_2_ENPCBaseType_MDNPCBaseTypeData(reader, references),
        };
    }

    /// <summary>
    /// Reads a base layout, with its size, its rows of text and an enum Id.
    /// </summary>
    private static GameStaticData.MDNPCBaseLayout LoadMDNPCBaseLayout(System.IO.BinaryReader reader, object[] references)
    {
        byte id = reader.ReadByte();
        switch(id)
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDNPCBaseLayout) references[reader.ReadInt32()];
        }

        // Width and Height come before Rows, which is read by the string-list loader. The 4-byte
        // ENPCBaseLayout Id closes the record.
        return new GameStaticData.MDNPCBaseLayout()
        {
            Width = reader.ReadInt32(),
            Height = reader.ReadInt32(),
            Rows = LoadList_1_String(reader, references),
            Id = (GameStaticData.ENPCBaseLayout)reader.ReadInt32(),
        };
    }

    /// <summary>
    /// Reads a layout translation entry.
    /// </summary>
    private static GameStaticData.MDNPCBaseLayoutTranslation LoadMDNPCBaseLayoutTranslation(System.IO.BinaryReader reader, object[] references)
    {
        byte id = reader.ReadByte();
        switch(id)
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDNPCBaseLayoutTranslation) references[reader.ReadInt32()];
        }

        // UnitType is read as a 2-byte value. Unlike most records here, Id is an optional string
        // rather than a number.
        return new GameStaticData.MDNPCBaseLayoutTranslation()
        {
            UnitType = (GameStaticData.EUnitType)reader.ReadInt16(),
            Id = reader.ReadByte() == 0 ? null : reader.ReadString(),
        };
    }

    /// <summary>
    /// Reads per-type NPC base settings: eight numeric fields, two collections and a one-byte Id.
    /// </summary>
    private static GameStaticData.MDNPCBaseTypeData LoadMDNPCBaseTypeData(System.IO.BinaryReader reader, object[] references)
    {
        byte id = reader.ReadByte();
        switch(id)
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDNPCBaseTypeData) references[reader.ReadInt32()];
        }

        // The eight 4-byte percentages and durations take 32 bytes after the tag. The hotspot and
        // level collections follow in that order. The Id is read last as one byte, so this Id only
        // spans 0 to 255.
        return new GameStaticData.MDNPCBaseTypeData()
        {
            OmittedHotspotsPercentMin = reader.ReadInt32(),
            OmittedHotspotsPercentMax = reader.ReadInt32(),
            ProximityTypeCrampedPercent = reader.ReadInt32(),
            ProximityTypeClosePercent = reader.ReadInt32(),
            SelectFromTopValidPositionsPercent = reader.ReadInt32(),
            CampDespawnAttackedSeconds = reader.ReadInt32(),
            CampDespawnDamagePercent = reader.ReadInt32(),
            CampDespawnSeconds = reader.ReadInt32(),
            Hotspots = LoadMDCollection_2_EHotspotType_MDHotspot(reader, references),
            Levels = LoadMDCollection_1_MDNPCLevelData(reader, references),
            Id = (GameStaticData.ENPCBaseType)reader.ReadByte(),
        };
    }

    /// <summary>
    /// Reads one NPC level entry.
    /// </summary>
    private static GameStaticData.MDNPCLevelData LoadMDNPCLevelData(System.IO.BinaryReader reader, object[] references)
    {
        byte id = reader.ReadByte();
        switch(id)
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDNPCLevelData) references[reader.ReadInt32()];
        }

        // Five 4-byte numbers come first, then the unit-variation collection, then the 4-byte Id
        // and the optional IdString.
        return new GameStaticData.MDNPCLevelData()
        {
            BaseAreaWidth = reader.ReadInt32(),
            BaseAreaHeight = reader.ReadInt32(),
            RandomHotspotAmountPercentMin = reader.ReadInt32(),
            RandomHotspotAmountPercentMax = reader.ReadInt32(),
            FuelRodValue = reader.ReadInt32(),
            UnitVariations = LoadMDCollection_2_ENPCCampUnitVariation_MDNPCLevelDataUnitVariation(reader, references),
            Id = reader.ReadInt32(),
            IdString = reader.ReadByte() == 0 ? null : reader.ReadString(),
        };
    }

    /// <summary>
    /// Reads one unit variation of an NPC level.
    /// </summary>
    private static GameStaticData.MDNPCLevelDataUnitVariation LoadMDNPCLevelDataUnitVariation(System.IO.BinaryReader reader, object[] references)
    {
        byte id = reader.ReadByte();
        switch(id)
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDNPCLevelDataUnitVariation) references[reader.ReadInt32()];
        }

        // BaseLayout is a 4-byte ENPCBaseLayout, while Id is read from one byte. IsSupportNoSwap
        // reads one byte, and any nonzero value counts as true.
        return new GameStaticData.MDNPCLevelDataUnitVariation()
        {
            Version = reader.ReadInt32(),
            Chance = reader.ReadInt32(),
            Units = LoadMDCollection_2_EUnitType_MDUnitPlacement(reader, references),
            BaseLayout = (GameStaticData.ENPCBaseLayout)reader.ReadInt32(),
            IsSupportNoSwap = reader.ReadBoolean(),
            Id = (GameStaticData.ENPCCampUnitVariation)reader.ReadByte(),
        };
    }

    /// <summary>
    /// Reads a picking box.
    /// </summary>
    private static GameStaticData.MDPickingBox LoadMDPickingBox(System.IO.BinaryReader reader, object[] references)
    {
        byte id = reader.ReadByte();
        switch(id)
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDPickingBox) references[reader.ReadInt32()];
        }

        // Position and Size both go through LoadMDVector3, with Orientation read between them.
        // This order alone decides which stored vector becomes the position and which the size.
        return new GameStaticData.MDPickingBox()
        {
            Position = LoadMDVector3(reader, references),
            Orientation = LoadMDQuaternion(reader, references),
            Size = LoadMDVector3(reader, references),
        };
    }

    /// <summary>
    /// Reads a player tech level. When Frontend.Version.UseOldVersion is set, the whole record is
    /// handed to the legacy loader instead.
    /// </summary>
    private static GameStaticData.MDPlayerTechLevel LoadMDPlayerTechLevel(System.IO.BinaryReader reader, object[] references)
    {
        // The check happens before the tag byte is read. On the legacy path this method consumes
        // nothing, and the other loader starts at the tag itself.
        if (Frontend.Version.UseOldVersion)
            return LoadMDPlayerTechLevelLegacy(reader, references);

        byte id = reader.ReadByte();
        switch(id)
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDPlayerTechLevel) references[reader.ReadInt32()];
        }

        // TechPowerNeeded is an 8-byte Int64 and the next eleven values are 8-byte doubles. That
        // makes 96 bytes of fixed fields after the tag, followed by the recovery-value collection,
        // Id and IdString. CampLevelModifierMax is read before CampLevelModifierMin.
        return new GameStaticData.MDPlayerTechLevel()
        {
            TechPowerNeeded = reader.ReadInt64(),
            BaseMoveSpeedUpCostPerField = reader.ReadDouble(),
            AttackSpeedUpCostPerField = reader.ReadDouble(),
            SupportFuelCostsPerField = reader.ReadDouble(),
            AdditionalCampsPlayerBase = reader.ReadDouble(),
            AdditionalCampsFort = reader.ReadDouble(),
            CampSpawnRange = reader.ReadDouble(),
            CampTypeCheckRange = reader.ReadDouble(),
            CampLevelModifierMax = reader.ReadDouble(),
            CampLevelModifierMin = reader.ReadDouble(),
            LootContingentGrind = reader.ReadDouble(),
            LootContingentSpeedup = reader.ReadDouble(),
            ResourceRecoveryValues = LoadMDCollection_2_EResourceType_MDPlayerTechLevelResourceRecoveryValue(reader, references),
            Id = reader.ReadInt32(),
            IdString = reader.ReadByte() == 0 ? null : reader.ReadString(),
        };
    }

    /// <summary>
    /// Reads a resource recovery value for a tech level.
    /// </summary>
    private static GameStaticData.MDPlayerTechLevelResourceRecoveryValue LoadMDPlayerTechLevelResourceRecoveryValue(System.IO.BinaryReader reader, object[] references)
    {
        byte id = reader.ReadByte();
        switch(id)
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDPlayerTechLevelResourceRecoveryValue) references[reader.ReadInt32()];
        }

        // Threshold and PacketSize are 4-byte integers and the EResourceType Id is one byte, so an
        // inline record holds 9 bytes after the tag.
        return new GameStaticData.MDPlayerTechLevelResourceRecoveryValue()
        {
            Threshold = reader.ReadInt32(),
            PacketSize = reader.ReadInt32(),
            Id = (GameStaticData.EResourceType)reader.ReadByte(),
        };
    }

    /// <summary>
    /// Reads a point of interest with its name, grid position and two small byte values.
    /// </summary>
    private static GameStaticData.MDPointOfInterest LoadMDPointOfInterest(System.IO.BinaryReader reader, object[] references)
    {
        byte id = reader.ReadByte();
        switch(id)
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDPointOfInterest) references[reader.ReadInt32()];
        }

        // X and Y are 4-byte integers. Relevance and Admin1Id are single bytes, so each holds 0 to
        // 255. The 4-byte Id follows them.
        return new GameStaticData.MDPointOfInterest()
        {
            Name = reader.ReadByte() == 0 ? null : reader.ReadString(),
            X = reader.ReadInt32(),
            Y = reader.ReadInt32(),
            Relevance = reader.ReadByte(),
            Admin1Id = reader.ReadByte(),
            Id = reader.ReadInt32(),
            IdString = reader.ReadByte() == 0 ? null : reader.ReadString(),
        };
    }

    /// <summary>
    /// Reads an administrative area record: three optional strings around a numeric Id.
    /// </summary>
    private static GameStaticData.MDPointOfInterestAdmin LoadMDPointOfInterestAdmin(System.IO.BinaryReader reader, object[] references)
    {
        byte id = reader.ReadByte();
        switch(id)
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDPointOfInterestAdmin) references[reader.ReadInt32()];
        }

        // Example: with Name "ab", no ISOCode and no IdString, an inline record spans 11 bytes.
        // That is tag 1, Name 1 + 1 + 2, ISOCode 1, Id 4 and IdString 1.
        return new GameStaticData.MDPointOfInterestAdmin()
        {
            Name = reader.ReadByte() == 0 ? null : reader.ReadString(),
            ISOCode = reader.ReadByte() == 0 ? null : reader.ReadString(),
            Id = reader.ReadInt32(),
            IdString = reader.ReadByte() == 0 ? null : reader.ReadString(),
        };
    }

    /// <summary>
    /// Reads per-type data for a point of interest.
    /// </summary>
    private static GameStaticData.MDPointOfInterestTypeData LoadMDPointOfInterestTypeData(System.IO.BinaryReader reader, object[] references)
    {
        byte id = reader.ReadByte();
        switch(id)
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDPointOfInterestTypeData) references[reader.ReadInt32()];
        }

        // SuperWeaponType is 4 bytes, followed by three 8-byte doubles, the production-time
        // collection and the visuals record. The Id comes last as one byte.
        return new GameStaticData.MDPointOfInterestTypeData()
        {
            SuperWeaponType = (GameStaticData.ESuperWeaponType)reader.ReadInt32(),
            PlacementWeight = reader.ReadDouble(),
            MinTerrainLevel = reader.ReadDouble(),
            MaxTerrainLevel = reader.ReadDouble(),
            SuperWeaponProductionTimes = LoadMDCollection_1_MDSuperWeaponProductionTime(reader, references),
            Visuals = LoadMDPointOfInterestTypeVisuals(reader, references),
            Id = (GameStaticData.EPointOfInterestType)reader.ReadByte(),
        };
    }

    /// <summary>
    /// Reads display text and an icon for a point-of-interest type.
    /// </summary>
    private static GameStaticData.MDPointOfInterestTypeVisuals LoadMDPointOfInterestTypeVisuals(System.IO.BinaryReader reader, object[] references)
    {
        byte id = reader.ReadByte();
        switch(id)
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDPointOfInterestTypeVisuals) references[reader.ReadInt32()];
        }

        // SortOrder is a 4-byte integer between DescriptionShort and Icon, so the four strings are
        // not read as one run.
        return new GameStaticData.MDPointOfInterestTypeVisuals()
        {
            Name = reader.ReadByte() == 0 ? null : reader.ReadString(),
            Description = reader.ReadByte() == 0 ? null : reader.ReadString(),
            DescriptionShort = reader.ReadByte() == 0 ? null : reader.ReadString(),
            SortOrder = reader.ReadInt32(),
            Icon = reader.ReadByte() == 0 ? null : reader.ReadString(),
        };
    }

    /// <summary>
    /// Reads a fuel-rod trigger.
    /// </summary>
    private static GameStaticData.MDRateMyAppFuelRodTrigger LoadMDRateMyAppFuelRodTrigger(System.IO.BinaryReader reader, object[] references)
    {
        byte id = reader.ReadByte();
        switch(id)
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDRateMyAppFuelRodTrigger) references[reader.ReadInt32()];
        }

        // Only two 4-byte integers follow the tag, so an inline record is 9 bytes long.
        return new GameStaticData.MDRateMyAppFuelRodTrigger()
        {
            AmountBurnedFuelRods = reader.ReadInt32(),
            Id = reader.ReadInt32(),
        };
    }

    /// <summary>
    /// Reads a region, the largest record here. Plain field reads are interleaved with nested
    /// loaders for scene, camera, water, effects, textures, objects, display data, placeholders and
    /// actions. Every nested call advances the same reader, so a width change in any of them shifts
    /// all later region fields.
    /// </summary>
    private static GameStaticData.MDRegion LoadMDRegion(System.IO.BinaryReader reader, object[] references)
    {
        byte id = reader.ReadByte();
        switch(id)
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDRegion) references[reader.ReadInt32()];
        }

        // The four camera-smoothing bounds are 4-byte floats, while AutoCameraMaxStartSpeed is an
        // 8-byte double. FOWScale and FOWOffset sit between the fog-of-war mask and the roads
        // texture. The item timer and the three trailing floats are read only after Actions.
        return new GameStaticData.MDRegion()
        {
            SceneParameter = LoadSceneParameter(reader, references),
            CameraSettings = LoadCameraSettings(reader, references),
            CameraMovementSmoothingHeightMin = reader.ReadSingle(),
            CameraMovementSmoothingHeightMax = reader.ReadSingle(),
            CameraMovementSmoothingRadiusMin = reader.ReadSingle(),
            CameraMovementSmoothingRadiusMax = reader.ReadSingle(),
            Water = LoadRegionWaterParameter(reader, references),
            AtlasTexture = reader.ReadByte() == 0 ? null : reader.ReadString(),
            CloudTexture = reader.ReadByte() == 0 ? null : reader.ReadString(),
            BorderTexture = reader.ReadByte() == 0 ? null : reader.ReadString(),
            BorderHistoryTexture = reader.ReadByte() == 0 ? null : reader.ReadString(),
            FOWMaskTexture = reader.ReadByte() == 0 ? null : reader.ReadString(),
            FOWScale = reader.ReadSingle(),
            FOWOffset = reader.ReadSingle(),
            RoadsTexture = reader.ReadByte() == 0 ? null : reader.ReadString(),
            AutoCameraMaxStartSpeed = reader.ReadDouble(),
            Effects = LoadMDRegionEffects(reader, references),
            Textures = LoadMDRegionTextures(reader, references),
            Objects = LoadMDCollection_2_ERegionObjectType_MDRegionObject(reader, references),
            DisplaySupportData = LoadMDRegionDisplaySupportDataArray(reader, references),
            FlocJet = LoadMDAssetReferenceSimple(reader, references),
            Placeholders = LoadMDCollection_2_ERegionPlaceholderType_MDRegionPlaceholder(reader, references),
            Actions = LoadMDActions(reader, references),
            ItemCampTimerMinutesBeforeDespawn = reader.ReadInt32(),
            OwnerTintZoomStart = reader.ReadSingle(),
            OwnerTintFactor = reader.ReadSingle(),
            GroundTextureRepeat = reader.ReadSingle(),
        };
    }

    /// <summary>
    /// Reads one display-support entry, used as an element of the region's array.
    /// </summary>
    private static GameStaticData.MDRegionDisplaySupportData LoadMDRegionDisplaySupportData(System.IO.BinaryReader reader, object[] references)
    {
        byte id = reader.ReadByte();
        switch(id)
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDRegionDisplaySupportData) references[reader.ReadInt32()];
        }

        // Two optional texture names come first, then MinThreshold and MaxThreshold as 4-byte
        // floats, with the minimum read first.
        return new GameStaticData.MDRegionDisplaySupportData()
        {
            TextureOwnPlayer = reader.ReadByte() == 0 ? null : reader.ReadString(),
            TextureOtherPlayer = reader.ReadByte() == 0 ? null : reader.ReadString(),
            MinThreshold = reader.ReadSingle(),
            MaxThreshold = reader.ReadSingle(),
        };
    }

    /// <summary>
    /// Reads an array of display-support entries. After the usual tag, an Int32 count sets the
    /// array length, and each element is loaded in turn.
    /// </summary>
    private static GameStaticData.MDRegionDisplaySupportData[] LoadMDRegionDisplaySupportDataArray(System.IO.BinaryReader reader, object[] references)
    {
        byte id = reader.ReadByte();
        switch(id)
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDRegionDisplaySupportData[]) references[reader.ReadInt32()];
        }

        // A count of 0 gives an empty array, not null; only a tag of 0 gives null. A negative
        // count makes the array allocation throw OverflowException.
        int arrayCountdown = reader.ReadInt32();
        var value = new GameStaticData.MDRegionDisplaySupportData[arrayCountdown];
        for (int i = 0; i < arrayCountdown; i++)
        {
            // Each element has its own tag, so it can be null, shared or inline. For example, with
            // count 2 and element tags 0 and 2, slot 0 stays null and slot 1 reads two strings and
            // two floats.
            value[i] = LoadMDRegionDisplaySupportData(reader, references);
        }

        return value;
    }

    /// <summary>
    /// Reads the region's named effects.
    /// </summary>
    private static GameStaticData.MDRegionEffects LoadMDRegionEffects(System.IO.BinaryReader reader, object[] references)
    {
        byte id = reader.ReadByte();
        switch(id)
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDRegionEffects) references[reader.ReadInt32()];
        }

        // Twenty optional effect names are read in this fixed order. Each costs one byte when
        // absent, so a record with none set spans 1 + 20 = 21 bytes.
        return new GameStaticData.MDRegionEffects()
        {
            OwnBaseMarker = reader.ReadByte() == 0 ? null : reader.ReadString(),
            UnderAttack = reader.ReadByte() == 0 ? null : reader.ReadString(),
            UnderAttackOwn = reader.ReadByte() == 0 ? null : reader.ReadString(),
            UnderAttackImpacts = reader.ReadByte() == 0 ? null : reader.ReadString(),
            AfterAttack = reader.ReadByte() == 0 ? null : reader.ReadString(),
            AfterAttackOwn = reader.ReadByte() == 0 ? null : reader.ReadString(),
            Damaged = reader.ReadByte() == 0 ? null : reader.ReadString(),
            DamagedOwn = reader.ReadByte() == 0 ? null : reader.ReadString(),
            BaseShield = reader.ReadByte() == 0 ? null : reader.ReadString(),
            BaseShieldEnemy = reader.ReadByte() == 0 ? null : reader.ReadString(),
            BaseShieldAlliance = reader.ReadByte() == 0 ? null : reader.ReadString(),
            MoveArrows = reader.ReadByte() == 0 ? null : reader.ReadString(),
            OnFingerMove = reader.ReadByte() == 0 ? null : reader.ReadString(),
            OnGridValid = reader.ReadByte() == 0 ? null : reader.ReadString(),
            OnGridInvalid = reader.ReadByte() == 0 ? null : reader.ReadString(),
            SpawnBaseEffect = reader.ReadByte() == 0 ? null : reader.ReadString(),
            SpawnEffect = reader.ReadByte() == 0 ? null : reader.ReadString(),
            FocusHighlight = reader.ReadByte() == 0 ? null : reader.ReadString(),
            GuidedAchievementHighlight = reader.ReadByte() == 0 ? null : reader.ReadString(),
            GuidedAchievementHighlightOwnBase = reader.ReadByte() == 0 ? null : reader.ReadString(),
        };
    }

    /// <summary>
    /// The base, blocker, nuke and ruin object readers share a tail: SelectionEffect, Visibility,
    /// Assets, AssetsUI and a one-byte ERegionObjectType Id. Only their first two strings differ.
    /// </summary>
    private static GameStaticData.MDRegionObjectBase LoadMDRegionObjectBase(System.IO.BinaryReader reader, object[] references)
    {
        byte id = reader.ReadByte();
        switch(id)
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDRegionObjectBase) references[reader.ReadInt32()];
        }

        // BackdropTexture and ExplosionEffect come before the shared tail. Assets and AssetsUI use
        // the same array loader, so only their position tells them apart.
        return new GameStaticData.MDRegionObjectBase()
        {
            BackdropTexture = reader.ReadByte() == 0 ? null : reader.ReadString(),
            ExplosionEffect = reader.ReadByte() == 0 ? null : reader.ReadString(),
            SelectionEffect = reader.ReadByte() == 0 ? null : reader.ReadString(),
            Visibility = LoadMDRegionVisibility(reader, references),
            Assets = LoadMDLevelAssetReferenceArray(reader, references),
            AssetsUI = LoadMDLevelAssetReferenceArray(reader, references),
            Id = (GameStaticData.ERegionObjectType)reader.ReadByte(),
        };
    }

    private static GameStaticData.MDRegionObjectBlocker LoadMDRegionObjectBlocker(System.IO.BinaryReader reader, object[] references)
    {
        byte id = reader.ReadByte();
        switch(id)
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDRegionObjectBlocker) references[reader.ReadInt32()];
        }

        // The second string here is SpawnEffect instead of ExplosionEffect. Both are presence-byte
        // strings, so the byte layout matches the base object.
        return new GameStaticData.MDRegionObjectBlocker()
        {
            BackdropTexture = reader.ReadByte() == 0 ? null : reader.ReadString(),
            SpawnEffect = reader.ReadByte() == 0 ? null : reader.ReadString(),
            SelectionEffect = reader.ReadByte() == 0 ? null : reader.ReadString(),
            Visibility = LoadMDRegionVisibility(reader, references),
            Assets = LoadMDLevelAssetReferenceArray(reader, references),
            AssetsUI = LoadMDLevelAssetReferenceArray(reader, references),
            Id = (GameStaticData.ERegionObjectType)reader.ReadByte(),
        };
    }

    private static GameStaticData.MDRegionObjectNuke LoadMDRegionObjectNuke(System.IO.BinaryReader reader, object[] references)
    {
        byte id = reader.ReadByte();
        switch(id)
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDRegionObjectNuke) references[reader.ReadInt32()];
        }

        // ImpactHighlightEffect and CraterDecal take the places of the two leading strings. The
        // rest of the reads match the other object types.
        return new GameStaticData.MDRegionObjectNuke()
        {
            ImpactHighlightEffect = reader.ReadByte() == 0 ? null : reader.ReadString(),
            CraterDecal = reader.ReadByte() == 0 ? null : reader.ReadString(),
            SelectionEffect = reader.ReadByte() == 0 ? null : reader.ReadString(),
            Visibility = LoadMDRegionVisibility(reader, references),
            Assets = LoadMDLevelAssetReferenceArray(reader, references),
            AssetsUI = LoadMDLevelAssetReferenceArray(reader, references),
            Id = (GameStaticData.ERegionObjectType)reader.ReadByte(),
        };
    }

    private static GameStaticData.MDRegionObjectRuin LoadMDRegionObjectRuin(System.IO.BinaryReader reader, object[] references)
    {
        byte id = reader.ReadByte();
        switch(id)
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDRegionObjectRuin) references[reader.ReadInt32()];
        }

        // Field names and byte layout match the blocker reader exactly; only the returned type
        // differs.
        return new GameStaticData.MDRegionObjectRuin()
        {
            BackdropTexture = reader.ReadByte() == 0 ? null : reader.ReadString(),
            SpawnEffect = reader.ReadByte() == 0 ? null : reader.ReadString(),
            SelectionEffect = reader.ReadByte() == 0 ? null : reader.ReadString(),
            Visibility = LoadMDRegionVisibility(reader, references),
            Assets = LoadMDLevelAssetReferenceArray(reader, references),
            AssetsUI = LoadMDLevelAssetReferenceArray(reader, references),
            Id = (GameStaticData.ERegionObjectType)reader.ReadByte(),
        };
    }

    /// <summary>
    /// Reads a region placeholder.
    /// </summary>
    private static GameStaticData.MDRegionPlaceholder LoadMDRegionPlaceholder(System.IO.BinaryReader reader, object[] references)
    {
        byte id = reader.ReadByte();
        switch(id)
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDRegionPlaceholder) references[reader.ReadInt32()];
        }

        // The asset array is read before the one-byte ERegionPlaceholderType Id.
        return new GameStaticData.MDRegionPlaceholder()
        {
            Assets = LoadMDRegionPlaceholderAssetArray(reader, references),
            Id = (GameStaticData.ERegionPlaceholderType)reader.ReadByte(),
        };
    }

    /// <summary>
    /// Reads one placeholder asset and its weight byte.
    /// </summary>
    private static GameStaticData.MDRegionPlaceholderAsset LoadMDRegionPlaceholderAsset(System.IO.BinaryReader reader, object[] references)
    {
        byte id = reader.ReadByte();
        switch(id)
        {
            case 0:
                return null;
            case 1:
                return (GameStaticData.MDRegionPlaceholderAsset) references[reader.ReadInt32()];
        }

        // The nested asset reference is consumed first. Properbility is read as one byte, so it
        // holds 0 to 255.
        return new GameStaticData.MDRegionPlaceholderAsset()
        {
            Asset = LoadMDAssetReference(reader, references),
            Properbility = reader.ReadByte(),
        };
    }
}
