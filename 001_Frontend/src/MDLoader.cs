public static partial class MDLoader
{
	/// <summary>
	/// Entry point for the current format. It checks a fixed 16-byte signature, skips four more
	/// 32-bit words, builds the shared reference table, then reads the root MDMain and lets it read
	/// its preload data from the same reader. Every read advances one forward-only stream, so the
	/// steps must stay in this order. A short stream surfaces as EndOfStreamException from the
	/// reader rather than as the signature exception.
	/// </summary>
	public static GameStaticData.MDMain Load(System.IO.BinaryReader reader)
	{
		// When this flag is set, the old layout is read instead, and none of the signature, header
		// or reference-table steps below run.
		if (Frontend.Version.UseOldVersion)
		{
			return LoadOld(reader);
		}
		// The four words must match in order. Because || short-circuits, reading stops at the
		// first mismatch, so a bad file consumes only 4, 8, 12 or 16 bytes before the throw.
		if (reader.ReadUInt32() != 1970031547u || reader.ReadUInt32() != 3733351929u || reader.ReadUInt32() != 2371608299u || reader.ReadUInt32() != 2553942204u)
		{
			// A plain Exception with no message is the only signal of a wrong signature. Callers
			// cannot tell it apart from the unknown-type-code failure in LoadReferenceObject
			// except by stack trace.
			throw new System.Exception();
		}
		// These four 32-bit words are read and discarded. Removing any of the four calls would
		// shift the reference count and every later field by 4 bytes.
		reader.ReadUInt32();
		reader.ReadUInt32();
		reader.ReadUInt32();
		reader.ReadUInt32();
		// This count sizes the table directly. Zero gives an empty table, so any later tag-1 read
		// fails. A negative value makes the array allocation throw before any entry is read.
		int referenceCount = reader.ReadInt32();
		object[] references = new object[referenceCount];
		// The shared table must be fully built before LoadMDMain runs, because any tag-1 read
		// there indexes into this array. An index at or past referenceCount throws
		// IndexOutOfRangeException.
		for (int i = 0; i < references.Length; i++)
		{
			// Entries are read strictly in index order, so entry i is the i-th object in the
			// stream. An index stored in a tag-1 record refers to that position.
			references[i] = LoadReferenceObject(reader);
		}
		// The table is passed down, so every nested loader that meets tag 1 resolves against these
		// already-built objects. Two tag-1 records with the same index yield the same instance,
		// not copies.
		GameStaticData.MDMain main = LoadMDMain(reader, references);
		// The preload data sits in the stream directly after the root object. It is read by the
		// root itself, using the same reader, so it only works once LoadMDMain has consumed
		// exactly the root's bytes.
		main.LoadPreload(reader);
		return main;
	}

	/// <summary>
	/// The old build's file has its own signature; its root loader reads the rest.
	/// </summary>
	private static GameStaticData.MDMain LoadOld(System.IO.BinaryReader reader)
	{
		// No reference table is built on this path. The reader is handed on exactly where the
		// caller left it.
		return LoadMDFileStructureRootBaked(reader);
	}

	/// <summary>
	/// Reads one table entry: a 32-bit type code followed by that type's data. Each loader here
	/// receives null instead of a table, so an entry's own nested tag-1 records cannot be resolved
	/// while the table is still being filled.
	/// </summary>
	private static object LoadReferenceObject(System.IO.BinaryReader reader)
	{
		// The code is a full Int32, not a byte, unlike the one-byte tags that the per-type loaders
		// read. Only codes 0 to 4 are accepted, and the order of the case labels does not matter.
		int typeCode = reader.ReadInt32();
		switch (typeCode)
		{
		case 3:
			return LoadMDBuildingLevelInformationSet(reader, null);
		case 4:
			return LoadMDItem(reader, null);
		case 2:
			return LoadMDTacticalWeaponLevelInformationSet(reader, null);
		case 0:
			return LoadMDUnitBlockingDefinition(reader, null);
		case 1:
			return LoadMDUnitLevelInformationSet(reader, null);
		// Any other code, including a negative one, aborts the whole load. There is no way to skip
		// an entry of unknown type, because its length is not known.
		default:
			throw new System.Exception();
		}
	}

	/// <summary>
	/// Reads CameraSettings using the shared tag scheme: a 0 byte gives null, a 1 byte gives a
	/// table lookup, and any other byte value means 19 single-precision floats follow inline. An
	/// inline record is therefore 1 + 19 × 4 = 77 bytes.
	/// </summary>
	private static GameStaticData.CameraSettings LoadCameraSettings(System.IO.BinaryReader reader, object[] references)
	{
		// The tag is a full byte, so values 2 to 255 all fall through to the inline branch below.
		// A corrupted tag is not rejected here; it shows up later as misaligned data.
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			// Example: tag 1 followed by Int32 5 returns references[5]. If that slot holds a
			// different type, the cast throws InvalidCastException. An index outside the table
			// throws IndexOutOfRangeException.
			return (GameStaticData.CameraSettings)references[reader.ReadInt32()];
		}
		// Object-initializer assignments run in source order, so the property order here is the
		// on-disk field order. Swapping two lines silently swaps the values they receive.
		return new GameStaticData.CameraSettings
		{
			VisibleWidth = reader.ReadSingle(),
			VisibleCameraHeight = reader.ReadSingle(),
			CameraFOV = reader.ReadSingle(),
			CameraMinPitch = reader.ReadSingle(),
			CameraMaxPitch = reader.ReadSingle(),
			CameraDefaultHeight = reader.ReadSingle(),
			CameraMinHeight = reader.ReadSingle(),
			CameraMaxHeight = reader.ReadSingle(),
			TopBorderMaxPitch = reader.ReadSingle(),
			TopBorderHeight = reader.ReadSingle(),
			CameraZoomOverSize = reader.ReadSingle(),
			MovementBorderExtensionTop = reader.ReadSingle(),
			MovementBorderExtensionLeft = reader.ReadSingle(),
			MovementBorderExtensionBottom = reader.ReadSingle(),
			MovementBorderExtensionRight = reader.ReadSingle(),
			MovementBorderOverSizeTop = reader.ReadSingle(),
			MovementBorderOverSizeLeft = reader.ReadSingle(),
			MovementBorderOverSizeBottom = reader.ReadSingle(),
			MovementBorderOverSizeRight = reader.ReadSingle()
		};
	}

	/// <summary>
	/// The enum is stored as a single byte, and the table parameter is unused. Any byte value
	/// converts without a check, so values that are not defined members come through unchanged.
	/// </summary>
	private static GameStaticData.EBaseGroundType LoadEBaseGroundType(System.IO.BinaryReader reader, object[] references)
	{
		GameStaticData.EBaseGroundType eBaseGroundType = (GameStaticData.EBaseGroundType)reader.ReadByte();
		return eBaseGroundType;
	}

	/// <summary>
	/// Arrays follow the same tag scheme as objects. Tag 1 shares one array instance through the
	/// table, so two holders of that index see the same array.
	/// </summary>
	private static GameStaticData.EBaseGroundType[] LoadEBaseGroundTypeArray(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (GameStaticData.EBaseGroundType[])references[reader.ReadInt32()];
		default:
		{
			// Example: tag 2, count 3, then 3 bytes gives a three-element array from 1 + 4 + 3 = 8
			// bytes. A count of 0 gives an empty array, which differs from tag 0's null. A
			// negative count makes the allocation throw.
			int count = reader.ReadInt32();
			GameStaticData.EBaseGroundType[] array = new GameStaticData.EBaseGroundType[count];
			for (int i = 0; i < count; i++)
			{
				// Elements carry no tag of their own. Each element is exactly one byte, read
				// through the single-value loader.
				array[i] = LoadEBaseGroundType(reader, references);
			}
			return array;
		}
		}
	}

	/// <summary>
	/// Unlike EBaseGroundType, this enum takes four bytes. Using the wrong width here would
	/// misalign everything read after it.
	/// </summary>
	private static GameStaticData.ETacticalWeapon LoadETacticalWeapon(System.IO.BinaryReader reader, object[] references)
	{
		GameStaticData.ETacticalWeapon eTacticalWeapon = (GameStaticData.ETacticalWeapon)reader.ReadInt32();
		return eTacticalWeapon;
	}

	/// <summary>
	/// Reads an achievement record. After the tag, the inline form mixes 32-bit enums, one-byte
	/// booleans and nested tagged objects. Two condition-group lists use the same list loader, and
	/// the Id comes last rather than first.
	/// </summary>
	private static GameStaticData.MDAchievement LoadMDAchievement(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDAchievement)references[reader.ReadInt32()];
		}
		// Field order is the stream order. The two platform id strings each carry a presence byte:
		// 0 gives null after one byte; any other value is followed by a length-prefixed
		// BinaryReader string. ReadBoolean consumes one byte, and any non-zero byte is true.
		return new GameStaticData.MDAchievement
		{
			AchievementType = (GameStaticData.EAchievementType)reader.ReadInt32(),
			RequiredAchievement = LoadMDAchievementConditionAchievementState(reader, references),
			VisibilityConditions = LoadList_1_MDAchievementConditionGroup(reader, references),
			CompletionConditions = LoadList_1_MDAchievementConditionGroup(reader, references),
			Reward = LoadMDResourceAmount(reader, references),
			FtueData = LoadMDAchievementFtueData(reader, references),
			ProgressType = (GameStaticData.EProgressType)reader.ReadInt32(),
			IsSetSolvedAllowed = reader.ReadBoolean(),
			IsHidden = reader.ReadBoolean(),
			PlayerStoryEventOnCompleted = reader.ReadInt32(),
			PlayerStoryEventOnCollect = reader.ReadInt32(),
			RateMyAppOnCollect = reader.ReadBoolean(),
			Visuals = LoadMDAchievementVisuals(reader, references),
			GooglePlayGamesId = ((reader.ReadByte() == 0) ? null : reader.ReadString()),
			AppleGameCenterId = ((reader.ReadByte() == 0) ? null : reader.ReadString()),
			ReportProgress = reader.ReadBoolean(),
			Id = (GameStaticData.EAchievement)reader.ReadInt32()
		};
	}

	/// <summary>
	/// References another achievement by Achievement id and State rather than by object. The inline
	/// form is three Int32 values, 12 bytes after the tag, ending with the condition type.
	/// </summary>
	private static GameStaticData.MDAchievementConditionAchievementState LoadMDAchievementConditionAchievementState(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDAchievementConditionAchievementState)references[reader.ReadInt32()];
		}
		// In every condition record in this file, ConditionType is the last field read. A record
		// is only known to have the right length once this last read lands where the next record
		// begins.
		return new GameStaticData.MDAchievementConditionAchievementState
		{
			Achievement = (GameStaticData.EAchievement)reader.ReadInt32(),
			State = (GameStaticData.MDAchievementConditionAchievementState.EAchievementState)reader.ReadInt32(),
			ConditionType = (GameStaticData.EAchievementConditionType)reader.ReadInt32()
		};
	}

	/// <summary>
	/// The inline form carries nothing but its ConditionType, so it is 1 + 4 = 5 bytes.
	/// </summary>
	private static GameStaticData.MDAchievementConditionAllianceJoined LoadMDAchievementConditionAllianceJoined(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDAchievementConditionAllianceJoined)references[reader.ReadInt32()];
		}
		return new GameStaticData.MDAchievementConditionAllianceJoined
		{
			ConditionType = (GameStaticData.EAchievementConditionType)reader.ReadInt32()
		};
	}

	/// <summary>
	/// Shares its exact layout with many loaders below: Amount, ComparisonType and ConditionType as
	/// three Int32 values, 13 bytes with the tag. Because these layouts are identical, a record
	/// read by the wrong one of them would not misalign the stream.
	/// </summary>
	private static GameStaticData.MDAchievementConditionBaseMoved LoadMDAchievementConditionBaseMoved(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDAchievementConditionBaseMoved)references[reader.ReadInt32()];
		}
		return new GameStaticData.MDAchievementConditionBaseMoved
		{
			Amount = reader.ReadInt32(),
			ComparisonType = (GameStaticData.ENumericComparisonType)reader.ReadInt32(),
			ConditionType = (GameStaticData.EAchievementConditionType)reader.ReadInt32()
		};
	}

	/// <summary>
	/// Same three-Int32 layout as LoadMDAchievementConditionBaseMoved. Only the type of the object
	/// created differs.
	/// </summary>
	private static GameStaticData.MDAchievementConditionBossCampsDestroyed LoadMDAchievementConditionBossCampsDestroyed(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDAchievementConditionBossCampsDestroyed)references[reader.ReadInt32()];
		}
		return new GameStaticData.MDAchievementConditionBossCampsDestroyed
		{
			Amount = reader.ReadInt32(),
			ComparisonType = (GameStaticData.ENumericComparisonType)reader.ReadInt32(),
			ConditionType = (GameStaticData.EAchievementConditionType)reader.ReadInt32()
		};
	}

	/// <summary>
	/// The inline form is seven Int32 values, 28 bytes after the tag. It pairs an amount and a
	/// level, each with its own comparison type, and the building is identified by an integer id,
	/// not a reference.
	/// </summary>
	private static GameStaticData.MDAchievementConditionBuildingAmount LoadMDAchievementConditionBuildingAmount(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDAchievementConditionBuildingAmount)references[reader.ReadInt32()];
		}
		return new GameStaticData.MDAchievementConditionBuildingAmount
		{
			MDBuildingId = reader.ReadInt32(),
			ConstructionState = (GameStaticData.EConstructionState)reader.ReadInt32(),
			Amount = reader.ReadInt32(),
			AmountComparisonType = (GameStaticData.ENumericComparisonType)reader.ReadInt32(),
			Level = reader.ReadInt32(),
			LevelComparisonType = (GameStaticData.ENumericComparisonType)reader.ReadInt32(),
			ConditionType = (GameStaticData.EAchievementConditionType)reader.ReadInt32()
		};
	}

	/// <summary>
	/// Uses the same Amount/ComparisonType/ConditionType layout, 12 bytes after the tag.
	/// </summary>
	private static GameStaticData.MDAchievementConditionCounterAttackAmount LoadMDAchievementConditionCounterAttackAmount(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDAchievementConditionCounterAttackAmount)references[reader.ReadInt32()];
		}
		return new GameStaticData.MDAchievementConditionCounterAttackAmount
		{
			Amount = reader.ReadInt32(),
			ComparisonType = (GameStaticData.ENumericComparisonType)reader.ReadInt32(),
			ConditionType = (GameStaticData.EAchievementConditionType)reader.ReadInt32()
		};
	}

	/// <summary>
	/// Identical layout to the counter-attack amount loader above; only the created type differs.
	/// </summary>
	private static GameStaticData.MDAchievementConditionCounterAttackDefendedAmount LoadMDAchievementConditionCounterAttackDefendedAmount(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDAchievementConditionCounterAttackDefendedAmount)references[reader.ReadInt32()];
		}
		return new GameStaticData.MDAchievementConditionCounterAttackDefendedAmount
		{
			Amount = reader.ReadInt32(),
			ComparisonType = (GameStaticData.ENumericComparisonType)reader.ReadInt32(),
			ConditionType = (GameStaticData.EAchievementConditionType)reader.ReadInt32()
		};
	}

	/// <summary>
	/// Identical three-Int32 layout again. The loader used decides only which condition class is
	/// created.
	/// </summary>
	private static GameStaticData.MDAchievementConditionCounterAttackGhostedAmount LoadMDAchievementConditionCounterAttackGhostedAmount(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDAchievementConditionCounterAttackGhostedAmount)references[reader.ReadInt32()];
		}
		return new GameStaticData.MDAchievementConditionCounterAttackGhostedAmount
		{
			Amount = reader.ReadInt32(),
			ComparisonType = (GameStaticData.ENumericComparisonType)reader.ReadInt32(),
			ConditionType = (GameStaticData.EAchievementConditionType)reader.ReadInt32()
		};
	}

	/// <summary>
	/// Amount is an Int32 here as well, so any distance value is a whole number within Int32 range.
	/// </summary>
	private static GameStaticData.MDAchievementConditionDistanceFromWashington LoadMDAchievementConditionDistanceFromWashington(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDAchievementConditionDistanceFromWashington)references[reader.ReadInt32()];
		}
		return new GameStaticData.MDAchievementConditionDistanceFromWashington
		{
			Amount = reader.ReadInt32(),
			ComparisonType = (GameStaticData.ENumericComparisonType)reader.ReadInt32(),
			ConditionType = (GameStaticData.EAchievementConditionType)reader.ReadInt32()
		};
	}

	/// <summary>
	/// Same layout as the distance-from-Washington loader just above.
	/// </summary>
	private static GameStaticData.MDAchievementConditionDistanceMovedToWashington LoadMDAchievementConditionDistanceMovedToWashington(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDAchievementConditionDistanceMovedToWashington)references[reader.ReadInt32()];
		}
		return new GameStaticData.MDAchievementConditionDistanceMovedToWashington
		{
			Amount = reader.ReadInt32(),
			ComparisonType = (GameStaticData.ENumericComparisonType)reader.ReadInt32(),
			ConditionType = (GameStaticData.EAchievementConditionType)reader.ReadInt32()
		};
	}

	/// <summary>
	/// Adds MinLevel between Amount and ComparisonType, giving four Int32 values (16 bytes after
	/// the tag). Moving MinLevel would shift the comparison and condition types.
	/// </summary>
	private static GameStaticData.MDAchievementConditionFortsOwned LoadMDAchievementConditionFortsOwned(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDAchievementConditionFortsOwned)references[reader.ReadInt32()];
		}
		return new GameStaticData.MDAchievementConditionFortsOwned
		{
			Amount = reader.ReadInt32(),
			MinLevel = reader.ReadInt32(),
			ComparisonType = (GameStaticData.ENumericComparisonType)reader.ReadInt32(),
			ConditionType = (GameStaticData.EAchievementConditionType)reader.ReadInt32()
		};
	}

	/// <summary>
	/// Progress is stored as a 16-bit value, so the inline form is 2 + 4 + 4 = 10 bytes after the
	/// tag, not 12 like its neighbours.
	/// </summary>
	private static GameStaticData.MDAchievementConditionFTUEProgress LoadMDAchievementConditionFTUEProgress(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDAchievementConditionFTUEProgress)references[reader.ReadInt32()];
		}
		// The Int16 read must stay an Int16. Reading four bytes here would take two bytes of
		// ComparisonType into Progress.
		return new GameStaticData.MDAchievementConditionFTUEProgress
		{
			Progress = (GameStaticData.EFTUEProgress)reader.ReadInt16(),
			ComparisonType = (GameStaticData.ENumericComparisonType)reader.ReadInt32(),
			ConditionType = (GameStaticData.EAchievementConditionType)reader.ReadInt32()
		};
	}

	/// <summary>
	/// Standard three-Int32 condition layout.
	/// </summary>
	private static GameStaticData.MDAchievementConditionFuelRodPlundered LoadMDAchievementConditionFuelRodPlundered(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDAchievementConditionFuelRodPlundered)references[reader.ReadInt32()];
		}
		return new GameStaticData.MDAchievementConditionFuelRodPlundered
		{
			Amount = reader.ReadInt32(),
			ComparisonType = (GameStaticData.ENumericComparisonType)reader.ReadInt32(),
			ConditionType = (GameStaticData.EAchievementConditionType)reader.ReadInt32()
		};
	}

	/// <summary>
	/// Same layout, but the first Int32 fills Size rather than Amount.
	/// </summary>
	private static GameStaticData.MDAchievementConditionFuelRodUsed LoadMDAchievementConditionFuelRodUsed(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDAchievementConditionFuelRodUsed)references[reader.ReadInt32()];
		}
		return new GameStaticData.MDAchievementConditionFuelRodUsed
		{
			Size = reader.ReadInt32(),
			ComparisonType = (GameStaticData.ENumericComparisonType)reader.ReadInt32(),
			ConditionType = (GameStaticData.EAchievementConditionType)reader.ReadInt32()
		};
	}

	/// <summary>
	/// A group holds nothing but its list of conditions. The list loader, which is not in this
	/// file, reads each entry, so this record's length depends entirely on that list.
	/// </summary>
	private static GameStaticData.MDAchievementConditionGroup LoadMDAchievementConditionGroup(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDAchievementConditionGroup)references[reader.ReadInt32()];
		}
		// A tag-1 group is shared by instance, so every achievement pointing at the same index
		// holds the same Conditions list.
		return new GameStaticData.MDAchievementConditionGroup
		{
			Conditions = LoadList_1_MDAchievementCondition(reader, references)
		};
	}

	/// <summary>
	/// Standard three-Int32 condition layout, 12 bytes after the tag.
	/// </summary>
	private static GameStaticData.MDAchievementConditionItemCampsDestroyed LoadMDAchievementConditionItemCampsDestroyed(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDAchievementConditionItemCampsDestroyed)references[reader.ReadInt32()];
		}
		return new GameStaticData.MDAchievementConditionItemCampsDestroyed
		{
			Amount = reader.ReadInt32(),
			ComparisonType = (GameStaticData.ENumericComparisonType)reader.ReadInt32(),
			ConditionType = (GameStaticData.EAchievementConditionType)reader.ReadInt32()
		};
	}

	/// <summary>
	/// Standard three-Int32 condition layout.
	/// </summary>
	private static GameStaticData.MDAchievementConditionMoveFields LoadMDAchievementConditionMoveFields(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDAchievementConditionMoveFields)references[reader.ReadInt32()];
		}
		return new GameStaticData.MDAchievementConditionMoveFields
		{
			Amount = reader.ReadInt32(),
			ComparisonType = (GameStaticData.ENumericComparisonType)reader.ReadInt32(),
			ConditionType = (GameStaticData.EAchievementConditionType)reader.ReadInt32()
		};
	}

	/// <summary>
	/// The building id array comes first and uses its own loader. The six Int32 fields after it (24
	/// bytes) start wherever that array ends, so a change to the array format moves all six.
	/// </summary>
	private static GameStaticData.MDAchievementConditionMultipleBuildingsAmount LoadMDAchievementConditionMultipleBuildingsAmount(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDAchievementConditionMultipleBuildingsAmount)references[reader.ReadInt32()];
		}
		return new GameStaticData.MDAchievementConditionMultipleBuildingsAmount
		{
			MDBuildingIds = LoadInt32Array(reader, references),
			AmountTotal = reader.ReadInt32(),
			ConstructionState = (GameStaticData.EConstructionState)reader.ReadInt32(),
			AmountComparisonType = (GameStaticData.ENumericComparisonType)reader.ReadInt32(),
			Level = reader.ReadInt32(),
			LevelComparisonType = (GameStaticData.ENumericComparisonType)reader.ReadInt32(),
			ConditionType = (GameStaticData.EAchievementConditionType)reader.ReadInt32()
		};
	}

	/// <summary>
	/// NpcType is a single byte while NpcDestroyed below stores its type as an Int32. The inline
	/// form here is 1 + 12 = 13 bytes after the tag.
	/// </summary>
	private static GameStaticData.MDAchievementConditionNpcConquered LoadMDAchievementConditionNpcConquered(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDAchievementConditionNpcConquered)references[reader.ReadInt32()];
		}
		return new GameStaticData.MDAchievementConditionNpcConquered
		{
			NpcType = (GameStaticData.ENPCBaseType)reader.ReadByte(),
			Amount = reader.ReadInt32(),
			ComparisonType = (GameStaticData.ENumericComparisonType)reader.ReadInt32(),
			ConditionType = (GameStaticData.EAchievementConditionType)reader.ReadInt32()
		};
	}

	/// <summary>
	/// Six Int32 values, 24 bytes after the tag. The amount and the level each have their own
	/// comparison type.
	/// </summary>
	private static GameStaticData.MDAchievementConditionNpcDestroyed LoadMDAchievementConditionNpcDestroyed(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDAchievementConditionNpcDestroyed)references[reader.ReadInt32()];
		}
		return new GameStaticData.MDAchievementConditionNpcDestroyed
		{
			NpcType = (GameStaticData.MDAchievementConditionNpcDestroyed.ENpcType)reader.ReadInt32(),
			Amount = reader.ReadInt32(),
			ComparisonType = (GameStaticData.ENumericComparisonType)reader.ReadInt32(),
			Level = reader.ReadInt32(),
			LevelComparisonType = (GameStaticData.ENumericComparisonType)reader.ReadInt32(),
			ConditionType = (GameStaticData.EAchievementConditionType)reader.ReadInt32()
		};
	}

	/// <summary>
	/// Standard three-Int32 condition layout.
	/// </summary>
	private static GameStaticData.MDAchievementConditionPlayerBasesDestroyed LoadMDAchievementConditionPlayerBasesDestroyed(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDAchievementConditionPlayerBasesDestroyed)references[reader.ReadInt32()];
		}
		return new GameStaticData.MDAchievementConditionPlayerBasesDestroyed
		{
			Amount = reader.ReadInt32(),
			ComparisonType = (GameStaticData.ENumericComparisonType)reader.ReadInt32(),
			ConditionType = (GameStaticData.EAchievementConditionType)reader.ReadInt32()
		};
	}

	/// <summary>
	/// Amount is read before IdMDItem. Both are Int32, so swapping them would not change the
	/// length, only the meaning, without any error.
	/// </summary>
	private static GameStaticData.MDAchievementConditionPlayerHasItem LoadMDAchievementConditionPlayerHasItem(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDAchievementConditionPlayerHasItem)references[reader.ReadInt32()];
		}
		return new GameStaticData.MDAchievementConditionPlayerHasItem
		{
			Amount = reader.ReadInt32(),
			IdMDItem = reader.ReadInt32(),
			ComparisonType = (GameStaticData.ENumericComparisonType)reader.ReadInt32(),
			ConditionType = (GameStaticData.EAchievementConditionType)reader.ReadInt32()
		};
	}

	/// <summary>
	/// Mixed widths: resource type (1 byte), Amount (4), InOneAttack (1), PlunderSource (4),
	/// ComparisonType (4), ConditionType (4), for 18 bytes after the tag.
	/// </summary>
	private static GameStaticData.MDAchievementConditionResourcePlundered LoadMDAchievementConditionResourcePlundered(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDAchievementConditionResourcePlundered)references[reader.ReadInt32()];
		}
		return new GameStaticData.MDAchievementConditionResourcePlundered
		{
			ResourceType = (GameStaticData.EResourceType)reader.ReadByte(),
			Amount = reader.ReadInt32(),
			InOneAttack = reader.ReadBoolean(),
			PlunderSource = (GameStaticData.MDAchievementConditionResourcePlundered.ETargetType)reader.ReadInt32(),
			ComparisonType = (GameStaticData.ENumericComparisonType)reader.ReadInt32(),
			ConditionType = (GameStaticData.EAchievementConditionType)reader.ReadInt32()
		};
	}

	/// <summary>
	/// Resource type byte plus three Int32 values, 13 bytes after the tag.
	/// </summary>
	private static GameStaticData.MDAchievementConditionResourceStored LoadMDAchievementConditionResourceStored(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDAchievementConditionResourceStored)references[reader.ReadInt32()];
		}
		return new GameStaticData.MDAchievementConditionResourceStored
		{
			ResourceType = (GameStaticData.EResourceType)reader.ReadByte(),
			Amount = reader.ReadInt32(),
			ComparisonType = (GameStaticData.ENumericComparisonType)reader.ReadInt32(),
			ConditionType = (GameStaticData.EAchievementConditionType)reader.ReadInt32()
		};
	}

	/// <summary>
	/// Standard three-Int32 condition layout.
	/// </summary>
	private static GameStaticData.MDAchievementConditionSentSupportPoints LoadMDAchievementConditionSentSupportPoints(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDAchievementConditionSentSupportPoints)references[reader.ReadInt32()];
		}
		return new GameStaticData.MDAchievementConditionSentSupportPoints
		{
			Amount = reader.ReadInt32(),
			ComparisonType = (GameStaticData.ENumericComparisonType)reader.ReadInt32(),
			ConditionType = (GameStaticData.EAchievementConditionType)reader.ReadInt32()
		};
	}

	/// <summary>
	/// Standard three-Int32 condition layout. The weapon kind is not stored in this record.
	/// </summary>
	private static GameStaticData.MDAchievementConditionTacticalWeaponUsed LoadMDAchievementConditionTacticalWeaponUsed(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDAchievementConditionTacticalWeaponUsed)references[reader.ReadInt32()];
		}
		return new GameStaticData.MDAchievementConditionTacticalWeaponUsed
		{
			Amount = reader.ReadInt32(),
			ComparisonType = (GameStaticData.ENumericComparisonType)reader.ReadInt32(),
			ConditionType = (GameStaticData.EAchievementConditionType)reader.ReadInt32()
		};
	}

	/// <summary>
	/// Same 12-byte shape, with TechLevel in the first slot instead of Amount.
	/// </summary>
	private static GameStaticData.MDAchievementConditionTechLevel LoadMDAchievementConditionTechLevel(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDAchievementConditionTechLevel)references[reader.ReadInt32()];
		}
		return new GameStaticData.MDAchievementConditionTechLevel
		{
			TechLevel = reader.ReadInt32(),
			ComparisonType = (GameStaticData.ENumericComparisonType)reader.ReadInt32(),
			ConditionType = (GameStaticData.EAchievementConditionType)reader.ReadInt32()
		};
	}

	/// <summary>
	/// Only the ConditionType is stored; the inline form is 5 bytes.
	/// </summary>
	private static GameStaticData.MDAchievementConditionTutorialBaseOnOwnTerritory LoadMDAchievementConditionTutorialBaseOnOwnTerritory(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDAchievementConditionTutorialBaseOnOwnTerritory)references[reader.ReadInt32()];
		}
		return new GameStaticData.MDAchievementConditionTutorialBaseOnOwnTerritory
		{
			ConditionType = (GameStaticData.EAchievementConditionType)reader.ReadInt32()
		};
	}

	/// <summary>
	/// The building id is read as Int64 here, although other building conditions use Int32. The
	/// inline form is 8 + 4 = 12 bytes after the tag.
	/// </summary>
	private static GameStaticData.MDAchievementConditionTutorialBuildingUpgradeAvailable LoadMDAchievementConditionTutorialBuildingUpgradeAvailable(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDAchievementConditionTutorialBuildingUpgradeAvailable)references[reader.ReadInt32()];
		}
		return new GameStaticData.MDAchievementConditionTutorialBuildingUpgradeAvailable
		{
			MdBuildingId = reader.ReadInt64(),
			ConditionType = (GameStaticData.EAchievementConditionType)reader.ReadInt32()
		};
	}

	/// <summary>
	/// Five Int32 values, 20 bytes after the tag: amount and level, each with a comparison type,
	/// then the condition type.
	/// </summary>
	private static GameStaticData.MDAchievementConditionTutorialDefenseAmount LoadMDAchievementConditionTutorialDefenseAmount(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDAchievementConditionTutorialDefenseAmount)references[reader.ReadInt32()];
		}
		return new GameStaticData.MDAchievementConditionTutorialDefenseAmount
		{
			Amount = reader.ReadInt32(),
			ComparisonType = (GameStaticData.ENumericComparisonType)reader.ReadInt32(),
			Level = reader.ReadInt32(),
			LevelComparisonType = (GameStaticData.ENumericComparisonType)reader.ReadInt32(),
			ConditionType = (GameStaticData.EAchievementConditionType)reader.ReadInt32()
		};
	}

	/// <summary>
	/// Only the ConditionType is stored; 5 bytes including the tag.
	/// </summary>
	private static GameStaticData.MDAchievementConditionTutorialFuelRodInUse LoadMDAchievementConditionTutorialFuelRodInUse(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDAchievementConditionTutorialFuelRodInUse)references[reader.ReadInt32()];
		}
		return new GameStaticData.MDAchievementConditionTutorialFuelRodInUse
		{
			ConditionType = (GameStaticData.EAchievementConditionType)reader.ReadInt32()
		};
	}

	/// <summary>
	/// A resource type byte, two one-byte booleans and the Int32 condition type, so 7 bytes after
	/// the tag. Each boolean is true for any non-zero byte.
	/// </summary>
	private static GameStaticData.MDAchievementConditionTutorialFullResource LoadMDAchievementConditionTutorialFullResource(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDAchievementConditionTutorialFullResource)references[reader.ReadInt32()];
		}
		return new GameStaticData.MDAchievementConditionTutorialFullResource
		{
			ResourceType = (GameStaticData.EResourceType)reader.ReadByte(),
			IsInProduction = reader.ReadBoolean(),
			IsNegated = reader.ReadBoolean(),
			ConditionType = (GameStaticData.EAchievementConditionType)reader.ReadInt32()
		};
	}

	/// <summary>
	/// Only the ConditionType is stored; 5 bytes including the tag.
	/// </summary>
	private static GameStaticData.MDAchievementConditionTutorialHaveSelfSupport LoadMDAchievementConditionTutorialHaveSelfSupport(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDAchievementConditionTutorialHaveSelfSupport)references[reader.ReadInt32()];
		}
		return new GameStaticData.MDAchievementConditionTutorialHaveSelfSupport
		{
			ConditionType = (GameStaticData.EAchievementConditionType)reader.ReadInt32()
		};
	}

	/// <summary>
	/// Byte, byte, Int64 and Int32, giving 1 + 1 + 8 + 4 = 14 bytes after the tag. The amount is
	/// 64-bit even though amounts elsewhere in this file are Int32.
	/// </summary>
	private static GameStaticData.MDAchievementConditionTutorialResearchUpgradeAvailable LoadMDAchievementConditionTutorialResearchUpgradeAvailable(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDAchievementConditionTutorialResearchUpgradeAvailable)references[reader.ReadInt32()];
		}
		return new GameStaticData.MDAchievementConditionTutorialResearchUpgradeAvailable
		{
			UpgradeType = (GameStaticData.EUpgradeType)reader.ReadByte(),
			AdditionalResource = (GameStaticData.EResourceType)reader.ReadByte(),
			AdditionalResourceAmount = reader.ReadInt64(),
			ConditionType = (GameStaticData.EAchievementConditionType)reader.ReadInt32()
		};
	}

	/// <summary>
	/// The upgrade type byte comes first, then four Int32 values, giving 17 bytes after the tag.
	/// </summary>
	private static GameStaticData.MDAchievementConditionUpgradeLevel LoadMDAchievementConditionUpgradeLevel(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDAchievementConditionUpgradeLevel)references[reader.ReadInt32()];
		}
		return new GameStaticData.MDAchievementConditionUpgradeLevel
		{
			UpgradeType = (GameStaticData.EUpgradeType)reader.ReadByte(),
			MdUpgradeId = reader.ReadInt32(),
			Level = reader.ReadInt32(),
			ComparisonType = (GameStaticData.ENumericComparisonType)reader.ReadInt32(),
			ConditionType = (GameStaticData.EAchievementConditionType)reader.ReadInt32()
		};
	}

	/// <summary>
	/// A single Int16 progress value after the tag. Tag 0 gives null, so callers must handle an
	/// achievement with no FTUE data.
	/// </summary>
	private static GameStaticData.MDAchievementFtueData LoadMDAchievementFtueData(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDAchievementFtueData)references[reader.ReadInt32()];
		}
		return new GameStaticData.MDAchievementFtueData
		{
			ProgressAfterComplete = (GameStaticData.EFTUEProgress)reader.ReadInt16()
		};
	}

	/// <summary>
	/// Holds eight optional strings. Each one costs one presence byte when absent, and one byte
	/// plus a length-prefixed string when present.
	/// </summary>
	private static GameStaticData.MDAchievementVisuals LoadMDAchievementVisuals(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDAchievementVisuals)references[reader.ReadInt32()];
		}
		// IconType sits between Progress and Icon, so the string fields are not contiguous.
		// Example: an absent DisplayName uses 1 byte, and a present two-character ASCII
		// Description uses 1 + 1 + 2 bytes with the default UTF-8 encoding. CompletionOffset is
		// the last four bytes.
		return new GameStaticData.MDAchievementVisuals
		{
			DisplayName = ((reader.ReadByte() == 0) ? null : reader.ReadString()),
			Description = ((reader.ReadByte() == 0) ? null : reader.ReadString()),
			DescriptionLong = ((reader.ReadByte() == 0) ? null : reader.ReadString()),
			Progress = ((reader.ReadByte() == 0) ? null : reader.ReadString()),
			IconType = (GameStaticData.EAchievementIconType)reader.ReadInt32(),
			Icon = ((reader.ReadByte() == 0) ? null : reader.ReadString()),
			IconCompleted = ((reader.ReadByte() == 0) ? null : reader.ReadString()),
			IconGuideActive = ((reader.ReadByte() == 0) ? null : reader.ReadString()),
			IconGuideInactive = ((reader.ReadByte() == 0) ? null : reader.ReadString()),
			CompletionOffset = reader.ReadInt32()
		};
	}
}
