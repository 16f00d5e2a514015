/*
 * Rebuilds static game-data records from a binary stream, with one private loader per record type,
 * each matching a fixed byte layout. Every loader first reads a one-byte tag. A tag of 0 yields
 * null, and a tag of 1 is followed by an Int32 index into the shared references array, whose entry
 * is cast and returned. Any other tag means the fields follow inline, read in object-initializer
 * order, with other loaders called for nested records and arrays, so one reader walks a record
 * tree depth-first. These loaders only read from references and never add to it. The
 * resource-exchange and resource-type loaders may hand the read to legacy loaders when a version
 * flag is set.
 */
using System;
using System.IO;
using GameStaticData;

public static partial class MDLoader
{
	#region Loading Methods
	
	/// <summary>
	/// Reads a nullable, shareable array of placeholder assets. On the inline path the tag is
	/// followed by an Int32 count and then that many elements. Example: tag 2, count 2, an element
	/// tag 0, then an element tag 1 with index 5 give a two-slot array holding null and
	/// references[5].
	/// </summary>
	private static GameStaticData.MDRegionPlaceholderAsset[] LoadMDRegionPlaceholderAssetArray(System.IO.BinaryReader reader, object[] references)
	{
		// The tag byte is consumed before any branch, so every path, including the null one, moves
		// the stream forward by at least one byte.
		switch (reader.ReadByte())
		{
		case 0: // NULL
			return null;
		case 1: // REFERENCE
			// An index outside references throws IndexOutOfRangeException, and an entry of another
			// type throws InvalidCastException. A null entry comes back as null, which looks the
			// same as tag 0.
			return (GameStaticData.MDRegionPlaceholderAsset[])references[reader.ReadInt32()];
		default:
			// Every tag value other than 0 or 1 lands here, so tags 2 through 255 all mean an
			// inline array. A count of 0 gives an empty array, not null, and a negative count
			// makes the allocation below throw OverflowException.
			int count = reader.ReadInt32();
			GameStaticData.MDRegionPlaceholderAsset[] result = new GameStaticData.MDRegionPlaceholderAsset[count];
			for (int i = 0; i < count; ++i) {
				// Each element carries its own tag byte, so any slot may be null, shared from
				// references, or read inline. The reader ends up just past the last element.
				result[i] = LoadMDRegionPlaceholderAsset(reader, references);
			}
			return result;
		}
	}
	
	/// <summary>
	/// Reads two optional strings. Each is preceded by a presence byte, and a presence byte of 0
	/// means null with no string bytes after it.
	/// </summary>
	private static GameStaticData.MDRegionTextures LoadMDRegionTextures(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0: // NULL
			return null;
		case 1: // REFERENCE
			return (GameStaticData.MDRegionTextures)references[reader.ReadInt32()];
		default:
			// Example: after an inline tag, a 0 byte and then a 1 byte followed by a
			// length-prefixed string leave MoveBaseMarker null and set ScanTexture to that string.
			// Any nonzero presence byte counts as present.
			return new GameStaticData.MDRegionTextures{ MoveBaseMarker = reader.ReadByte() == 0 ? null : reader.ReadString(), ScanTexture = reader.ReadByte() == 0 ? null : reader.ReadString() };
		}
	}
	
	/// <summary>
	/// Inline layout is three singles followed by a 16-bit progress value.
	/// </summary>
	private static GameStaticData.MDRegionVisibility LoadMDRegionVisibility(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0: // NULL
			return null;
		case 1: // REFERENCE
			return (GameStaticData.MDRegionVisibility)references[reader.ReadInt32()];
		default:
			// The enum comes from a 16-bit read and is cast without checking, so a number with no
			// named member survives as is. The writer must use the same width, because any
			// mismatch shifts every later read in the stream.
			return new GameStaticData.MDRegionVisibility{ UIBegin = reader.ReadSingle(), UIEnd = reader.ReadSingle(), Mesh = reader.ReadSingle(), FTUEProgress = (GameStaticData.EFTUEProgress) reader.ReadInt16() };
		}
	}
	
	/// <summary>
	/// Inline layout is an 8-byte double amount then a one-byte resource id, nine bytes after the
	/// tag.
	/// </summary>
	private static GameStaticData.MDResourceAmount LoadMDResourceAmount(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0: // NULL
			return null;
		case 1: // REFERENCE
			return (GameStaticData.MDResourceAmount)references[reader.ReadInt32()];
		default:
			return new GameStaticData.MDResourceAmount{ Amount = reader.ReadDouble(), Id = (GameStaticData.EResourceType) reader.ReadByte() };
		}
	}
	
	/// <summary>
	/// Uses the same count-then-elements layout as the placeholder array. The unit loader reads its
	/// per-level loot rewards through this method.
	/// </summary>
	private static GameStaticData.MDResourceAmount[] LoadMDResourceAmountArray(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0: // NULL
			return null;
		case 1: // REFERENCE
			return (GameStaticData.MDResourceAmount[])references[reader.ReadInt32()];
		default:
			int count = reader.ReadInt32();
			GameStaticData.MDResourceAmount[] result = new GameStaticData.MDResourceAmount[count];
			for (int i = 0; i < count; ++i) {
				result[i] = LoadMDResourceAmount(reader, references);
			}
			return result;
		}
	}
	
	/// <summary>
	/// Reads nine fields that mix optional strings and Int32 values.
	/// </summary>
	private static GameStaticData.MDResourceBuildingStorageItem LoadMDResourceBuildingStorageItem(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0: // NULL
			return null;
		case 1: // REFERENCE
			return (GameStaticData.MDResourceBuildingStorageItem)references[reader.ReadInt32()];
		default:
			// Fields come in this exact order: the name string, four Int32 values, two icon
			// strings, the Int32 Id and finally IdString. Any reordering on either side shifts
			// every field after it.
			return new GameStaticData.MDResourceBuildingStorageItem{ DisplayName = reader.ReadByte() == 0 ? null : reader.ReadString(), Amount = reader.ReadInt32(), CoolantStorage = reader.ReadInt32(), Price = reader.ReadInt32(), LevelRequirement = reader.ReadInt32(), Icon = reader.ReadByte() == 0 ? null : reader.ReadString(), CoolantIcon = reader.ReadByte() == 0 ? null : reader.ReadString(), Id = reader.ReadInt32(), IdString = reader.ReadByte() == 0 ? null : reader.ReadString() };
		}
	}
	
	/// <summary>
	/// Reads an exchange rule between two exchange types, or defers to the legacy layout.
	/// </summary>
	private static GameStaticData.MDResourceExchange LoadMDResourceExchange(System.IO.BinaryReader reader, object[] references)
	{
		// The flag is checked before the tag byte is read, so the legacy loader receives the
		// stream untouched, tag included. While the flag is set, the layout below is never used.
		if (Frontend.Version.UseOldVersion) {
			return LoadMDResourceExchangeLegacy(reader, references);
		}
		switch (reader.ReadByte())
		{
		case 0: // NULL
			return null;
		case 1: // REFERENCE
			return (GameStaticData.MDResourceExchange)references[reader.ReadInt32()];
		default:
			// From and To are Int32 enum values, followed by a double factor. The nested rates
			// collection is then read by its own loader, which consumes the bytes after
			// RecoverFactor.
			return new GameStaticData.MDResourceExchange{ From = (GameStaticData.EExchangeType) reader.ReadInt32(), To = (GameStaticData.EExchangeType) reader.ReadInt32(), RecoverFactor = reader.ReadDouble(), Rates = LoadMDCollection_2_Int32_MDLevelExchangeRate(reader, references) };
		}
	}
	
	/// <summary>
	/// Unlike MDResourceAmount, the amount here is an Int32.
	/// </summary>
	private static GameStaticData.MDResourceRecoverDiamondCost LoadMDResourceRecoverDiamondCost(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0: // NULL
			return null;
		case 1: // REFERENCE
			return (GameStaticData.MDResourceRecoverDiamondCost)references[reader.ReadInt32()];
		default:
			// Reads the Int32 amount and then the one-byte resource id, five bytes after the tag.
			return new GameStaticData.MDResourceRecoverDiamondCost{ Amount = reader.ReadInt32(), Id = (GameStaticData.EResourceType) reader.ReadByte() };
		}
	}
	
	/// <summary>
	/// Follows the same version gate as the exchange loader, checked before any byte is consumed.
	/// </summary>
	private static GameStaticData.MDResourceType LoadMDResourceType(System.IO.BinaryReader reader, object[] references)
	{
		if (Frontend.Version.UseOldVersion) {
			return LoadMDResourceTypeLegacy(reader, references);
		}
		switch (reader.ReadByte())
		{
		case 0: // NULL
			return null;
		case 1: // REFERENCE
			return (GameStaticData.MDResourceType)references[reader.ReadInt32()];
		default:
			// Reads five optional strings, each with its own presence byte, then the resource id
			// as a single byte.
			return new GameStaticData.MDResourceType{ DisplayName = reader.ReadByte() == 0 ? null : reader.ReadString(), Description = reader.ReadByte() == 0 ? null : reader.ReadString(), Icon = reader.ReadByte() == 0 ? null : reader.ReadString(), IconSmall = reader.ReadByte() == 0 ? null : reader.ReadString(), IconLarge = reader.ReadByte() == 0 ? null : reader.ReadString(), Id = (GameStaticData.EResourceType) reader.ReadByte() };
		}
	}
	
	/// <summary>
	/// Reads a scan setting whose first field is a nested item reference loaded with its own tag.
	/// </summary>
	private static GameStaticData.MDScanSetting LoadMDScanSetting(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0: // NULL
			return null;
		case 1: // REFERENCE
			return (GameStaticData.MDScanSetting)references[reader.ReadInt32()];
		default:
			// After the item reference come five optional strings and the per-level collection,
			// and the one-byte scan setting id is read last.
			return new GameStaticData.MDScanSetting{ Item = LoadMDItemReference(reader, references), DisplayName = reader.ReadByte() == 0 ? null : reader.ReadString(), ButtonText = reader.ReadByte() == 0 ? null : reader.ReadString(), SaleText = reader.ReadByte() == 0 ? null : reader.ReadString(), Description = reader.ReadByte() == 0 ? null : reader.ReadString(), DescriptionShort = reader.ReadByte() == 0 ? null : reader.ReadString(), LevelInformation = LoadMDCollection_1_MDScanSettingLevelInformation(reader, references), Id = (GameStaticData.EScanSetting) reader.ReadByte() };
		}
	}
	
	/// <summary>
	/// A nested resource-cost collection comes first, followed by the Int32 Id and the optional
	/// IdString. Several records in this file end with the same Id and IdString pair.
	/// </summary>
	private static GameStaticData.MDScanSettingLevelInformation LoadMDScanSettingLevelInformation(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0: // NULL
			return null;
		case 1: // REFERENCE
			return (GameStaticData.MDScanSettingLevelInformation)references[reader.ReadInt32()];
		default:
			return new GameStaticData.MDScanSettingLevelInformation{ ResourceCosts = LoadMDCollection_2_EResourceType_MDResourceAmount(reader, references), Id = reader.ReadInt32(), IdString = reader.ReadByte() == 0 ? null : reader.ReadString() };
		}
	}
	
	private static GameStaticData.MDServerCountry LoadMDServerCountry(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0: // NULL
			return null;
		case 1: // REFERENCE
			return (GameStaticData.MDServerCountry)references[reader.ReadInt32()];
		default:
			// The Int32 region id is read before the optional string that fills Id, so Id itself
			// can be null.
			return new GameStaticData.MDServerCountry{ RegionId = reader.ReadInt32(), Id = reader.ReadByte() == 0 ? null : reader.ReadString() };
		}
	}
	
	private static GameStaticData.MDServerLanguage LoadMDServerLanguage(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0: // NULL
			return null;
		case 1: // REFERENCE
			return (GameStaticData.MDServerLanguage)references[reader.ReadInt32()];
		default:
			// Reads two optional strings, short name first.
			return new GameStaticData.MDServerLanguage{ ShortName = reader.ReadByte() == 0 ? null : reader.ReadString(), Name = reader.ReadByte() == 0 ? null : reader.ReadString() };
		}
	}
	
	private static GameStaticData.MDServerRegion LoadMDServerRegion(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0: // NULL
			return null;
		case 1: // REFERENCE
			return (GameStaticData.MDServerRegion)references[reader.ReadInt32()];
		default:
			// Name is read before the Int32 Id.
			return new GameStaticData.MDServerRegion{ Name = reader.ReadByte() == 0 ? null : reader.ReadString(), Id = reader.ReadInt32() };
		}
	}
	
	/// <summary>
	/// Reads a story event, one of the longest layouts in this file.
	/// </summary>
	private static GameStaticData.MDStoryEvent LoadMDStoryEvent(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0: // NULL
			return null;
		case 1: // REFERENCE
			return (GameStaticData.MDStoryEvent)references[reader.ReadInt32()];
		default:
			// Priority is a single byte, followed by four doubles for the day values. Next come
			// two booleans of one byte each, where any nonzero byte is true, then three optional
			// strings. The modifier list and news clips are read by their own loaders, and Id and
			// IdString come last.
			return new GameStaticData.MDStoryEvent{ Priority = reader.ReadByte(), OffsetDays = reader.ReadDouble(), RandomDelayDaysMin = reader.ReadDouble(), RandomDelayDaysMax = reader.ReadDouble(), DurationDays = reader.ReadDouble(), IsPreStarted = reader.ReadBoolean(), IsPlayerStory = reader.ReadBoolean(), EventName = reader.ReadByte() == 0 ? null : reader.ReadString(), EventStartedNotification = reader.ReadByte() == 0 ? null : reader.ReadString(), EventEndedNotification = reader.ReadByte() == 0 ? null : reader.ReadString(), Modifiers = LoadList_1_MDStoryModifier(reader, references), NewsClips = LoadMDCollection_1_MDNewsClip(reader, references), Id = reader.ReadInt32(), IdString = reader.ReadByte() == 0 ? null : reader.ReadString() };
		}
	}
	
	private static GameStaticData.MDStoryTacticalWeaponModifier LoadMDStoryTacticalWeaponModifier(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0: // NULL
			return null;
		case 1: // REFERENCE
			return (GameStaticData.MDStoryTacticalWeaponModifier)references[reader.ReadInt32()];
		default:
			// Reads five Int32 values, three of which are cast to enums. TacticalWeapon is read
			// first and ModifierType last.
			return new GameStaticData.MDStoryTacticalWeaponModifier{ TacticalWeapon = (GameStaticData.ETacticalWeapon) reader.ReadInt32(), BonusDamagePercent = reader.ReadInt32(), BonusDurationSteps = reader.ReadInt32(), BonusActivationCost = reader.ReadInt32(), ModifierType = (GameStaticData.EStoryModifierType) reader.ReadInt32() };
		}
	}
	
	private static GameStaticData.MDStoryUnitModifier LoadMDStoryUnitModifier(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0: // NULL
			return null;
		case 1: // REFERENCE
			return (GameStaticData.MDStoryUnitModifier)references[reader.ReadInt32()];
		default:
			// UnitType is read as Int16 but ModifierType as Int32. Each enum's width is fixed per
			// field and is not shared across records.
			return new GameStaticData.MDStoryUnitModifier{ UnitType = (GameStaticData.EUnitType) reader.ReadInt16(), BonusProjectileDamagePercent = reader.ReadInt32(), ModifierType = (GameStaticData.EStoryModifierType) reader.ReadInt32() };
		}
	}
	
	private static GameStaticData.MDSuperWeaponNuke LoadMDSuperWeaponNuke(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0: // NULL
			return null;
		case 1: // REFERENCE
			return (GameStaticData.MDSuperWeaponNuke)references[reader.ReadInt32()];
		default:
			// Reads Int32 and double fields in a fixed mixed order, then two nested visuals
			// records, then the Int32 super-weapon id. Either visuals record may be null, shared
			// or inline on its own.
			return new GameStaticData.MDSuperWeaponNuke{ NukePrepareDurationSeconds = reader.ReadInt32(), NukeCraterDurationMinutes = reader.ReadInt32(), ImpactRadius = reader.ReadDouble(), NukeAttackRange = reader.ReadInt32(), ImpactAtRadiusOne = reader.ReadDouble(), ImpactAtRadiusMax = reader.ReadDouble(), DamageFactorBase = reader.ReadDouble(), DamageFactorFort = reader.ReadDouble(), DamageFactorOutpost = reader.ReadDouble(), DamageFactorCamp = reader.ReadDouble(), DamageFactorLevelDifference = reader.ReadDouble(), VisualsNuke = LoadMDSuperWeaponNukeVisuals(reader, references), Visuals = LoadMDSuperWeaponVisuals(reader, references), Id = (GameStaticData.ESuperWeaponType) reader.ReadInt32() };
		}
	}
	
	private static GameStaticData.MDSuperWeaponNukeVisuals LoadMDSuperWeaponNukeVisuals(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0: // NULL
			return null;
		case 1: // REFERENCE
			return (GameStaticData.MDSuperWeaponNukeVisuals)references[reader.ReadInt32()];
		default:
			// Reads ten optional strings, each behind a presence byte, so an inline record takes
			// at least ten bytes after its tag.
			return new GameStaticData.MDSuperWeaponNukeVisuals{ TargetValidEffect = reader.ReadByte() == 0 ? null : reader.ReadString(), TargetInvalidEffect = reader.ReadByte() == 0 ? null : reader.ReadString(), RangeDecal = reader.ReadByte() == 0 ? null : reader.ReadString(), IncomingEffect = reader.ReadByte() == 0 ? null : reader.ReadString(), LaunchEffect = reader.ReadByte() == 0 ? null : reader.ReadString(), ProjectileEffect = reader.ReadByte() == 0 ? null : reader.ReadString(), ImpactEffect = reader.ReadByte() == 0 ? null : reader.ReadString(), TargetEffect = reader.ReadByte() == 0 ? null : reader.ReadString(), TargetOwnAllianceEffect = reader.ReadByte() == 0 ? null : reader.ReadString(), TargetAlliedAllianceEffect = reader.ReadByte() == 0 ? null : reader.ReadString() };
		}
	}
	
	private static GameStaticData.MDSuperWeaponProductionTime LoadMDSuperWeaponProductionTime(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0: // NULL
			return null;
		case 1: // REFERENCE
			return (GameStaticData.MDSuperWeaponProductionTime)references[reader.ReadInt32()];
		default:
			// Reads five Int32 minute values, then the usual Id and IdString pair.
			return new GameStaticData.MDSuperWeaponProductionTime{ DefaultProductionTimeMinutes = reader.ReadInt32(), MinProductionTimeMinutes = reader.ReadInt32(), BonusBelowLevel2Minutes = reader.ReadInt32(), BonusBelowLevelMinutes = reader.ReadInt32(), BonusSameLevelMinutes = reader.ReadInt32(), Id = reader.ReadInt32(), IdString = reader.ReadByte() == 0 ? null : reader.ReadString() };
		}
	}
	
	private static GameStaticData.MDSuperWeaponVisuals LoadMDSuperWeaponVisuals(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0: // NULL
			return null;
		case 1: // REFERENCE
			return (GameStaticData.MDSuperWeaponVisuals)references[reader.ReadInt32()];
		default:
			// Reads two optional strings, name before icon.
			return new GameStaticData.MDSuperWeaponVisuals{ Name = reader.ReadByte() == 0 ? null : reader.ReadString(), Icon = reader.ReadByte() == 0 ? null : reader.ReadString() };
		}
	}
	
	private static GameStaticData.MDTacticalWeaponDamage LoadMDTacticalWeaponDamage(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0: // NULL
			return null;
		case 1: // REFERENCE
			return (GameStaticData.MDTacticalWeaponDamage)references[reader.ReadInt32()];
		default:
			// The damage, disable and heal loaders share a common tail from NeedsUnlock through Id
			// and differ only in their leading fields. Here those leading fields are two Int64
			// arrays with per-level minimum and maximum damage. Any change to the shared tail has
			// to match the writer for all three records.
			return new GameStaticData.MDTacticalWeaponDamage{ DamageAmountMinByLevel = LoadInt64Array(reader, references), DamageAmountMaxByLevel = LoadInt64Array(reader, references), NeedsUnlock = reader.ReadBoolean(), ItemUseOnly = reader.ReadBoolean(), Targets = LoadMDTacticalWeaponTargetArray(reader, references), Range = reader.ReadDouble(), IntRange = reader.ReadInt32(), EnergyCostPerActivation = LoadInt32Array(reader, references), LevelInformationSet = LoadMDTacticalWeaponLevelInformationSetReference(reader, references), LevelInformation = LoadMDCollection_1_MDTacticalWeaponLevelData(reader, references), BuildingRequirements = LoadMDCollection_2_EAspectType_MDBuildingRequirement(reader, references), Visuals = LoadMDTacticalWeaponVisuals(reader, references), Id = (GameStaticData.ETacticalWeapon) reader.ReadInt32() };
		}
	}
	
	private static GameStaticData.MDTacticalWeaponDisable LoadMDTacticalWeaponDisable(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0: // NULL
			return null;
		case 1: // REFERENCE
			return (GameStaticData.MDTacticalWeaponDisable)references[reader.ReadInt32()];
		default:
			// The leading fields are three Int32 duration values, followed by the shared
			// tactical-weapon tail.
			return new GameStaticData.MDTacticalWeaponDisable{ EffectDurationSteps = reader.ReadInt32(), EffectDurationStepsMinimum = reader.ReadInt32(), EffectDurationStepsDiminishingPerLevel = reader.ReadInt32(), NeedsUnlock = reader.ReadBoolean(), ItemUseOnly = reader.ReadBoolean(), Targets = LoadMDTacticalWeaponTargetArray(reader, references), Range = reader.ReadDouble(), IntRange = reader.ReadInt32(), EnergyCostPerActivation = LoadInt32Array(reader, references), LevelInformationSet = LoadMDTacticalWeaponLevelInformationSetReference(reader, references), LevelInformation = LoadMDCollection_1_MDTacticalWeaponLevelData(reader, references), BuildingRequirements = LoadMDCollection_2_EAspectType_MDBuildingRequirement(reader, references), Visuals = LoadMDTacticalWeaponVisuals(reader, references), Id = (GameStaticData.ETacticalWeapon) reader.ReadInt32() };
		}
	}
	
	private static GameStaticData.MDTacticalWeaponHeal LoadMDTacticalWeaponHeal(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0: // NULL
			return null;
		case 1: // REFERENCE
			return (GameStaticData.MDTacticalWeaponHeal)references[reader.ReadInt32()];
		default:
			// The leading fields are an Int64 per-level heal array and two Int32 pulse values,
			// followed by the shared tail.
			return new GameStaticData.MDTacticalWeaponHeal{ HealAmountByLevel = LoadInt64Array(reader, references), AmountHealPulses = reader.ReadInt32(), PulseIntervalInSteps = reader.ReadInt32(), NeedsUnlock = reader.ReadBoolean(), ItemUseOnly = reader.ReadBoolean(), Targets = LoadMDTacticalWeaponTargetArray(reader, references), Range = reader.ReadDouble(), IntRange = reader.ReadInt32(), EnergyCostPerActivation = LoadInt32Array(reader, references), LevelInformationSet = LoadMDTacticalWeaponLevelInformationSetReference(reader, references), LevelInformation = LoadMDCollection_1_MDTacticalWeaponLevelData(reader, references), BuildingRequirements = LoadMDCollection_2_EAspectType_MDBuildingRequirement(reader, references), Visuals = LoadMDTacticalWeaponVisuals(reader, references), Id = (GameStaticData.ETacticalWeapon) reader.ReadInt32() };
		}
	}
	
	private static GameStaticData.MDTacticalWeaponLevelData LoadMDTacticalWeaponLevelData(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0: // NULL
			return null;
		case 1: // REFERENCE
			return (GameStaticData.MDTacticalWeaponLevelData)references[reader.ReadInt32()];
		default:
			// Reads a resource collection, Int32 seconds, three doubles, then Id and IdString.
			return new GameStaticData.MDTacticalWeaponLevelData{ ResearchResourceRequirements = LoadMDCollection_2_EResourceType_MDResourceAmount(reader, references), ResearchTimeSeconds = reader.ReadInt32(), DamageMin = reader.ReadDouble(), DamageMax = reader.ReadDouble(), HealAmountTotal = reader.ReadDouble(), Id = reader.ReadInt32(), IdString = reader.ReadByte() == 0 ? null : reader.ReadString() };
		}
	}
	
	private static GameStaticData.MDTacticalWeaponLevelInformation LoadMDTacticalWeaponLevelInformation(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0: // NULL
			return null;
		case 1: // REFERENCE
			return (GameStaticData.MDTacticalWeaponLevelInformation)references[reader.ReadInt32()];
		default:
			// Uses the same layout as the level data loader minus its three double fields.
			return new GameStaticData.MDTacticalWeaponLevelInformation{ ResearchResourceRequirements = LoadMDCollection_2_EResourceType_MDResourceAmount(reader, references), ResearchTimeSeconds = reader.ReadInt32(), Id = reader.ReadInt32(), IdString = reader.ReadByte() == 0 ? null : reader.ReadString() };
		}
	}
	
	private static GameStaticData.MDTacticalWeaponLevelInformationSet LoadMDTacticalWeaponLevelInformationSet(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0: // NULL
			return null;
		case 1: // REFERENCE
			return (GameStaticData.MDTacticalWeaponLevelInformationSet)references[reader.ReadInt32()];
		default:
			// A set wraps a level-information collection plus the Id and IdString pair.
			return new GameStaticData.MDTacticalWeaponLevelInformationSet{ LevelInformation = LoadMDCollection_1_MDTacticalWeaponLevelInformation(reader, references), Id = reader.ReadInt32(), IdString = reader.ReadByte() == 0 ? null : reader.ReadString() };
		}
	}
	
	private static GameStaticData.MDTacticalWeaponLevelInformationSetReference LoadMDTacticalWeaponLevelInformationSetReference(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0: // NULL
			return null;
		case 1: // REFERENCE
			return (GameStaticData.MDTacticalWeaponLevelInformationSetReference)references[reader.ReadInt32()];
		default:
			// Reads the factor collection, a double time factor, ReferenceId and its string, then
			// the set itself through the set loader, which reads its own tag. Reference can
			// therefore be null, a shared entry from references, or inline. ReferenceId is only
			// stored here and is not used to look anything up.
			return new GameStaticData.MDTacticalWeaponLevelInformationSetReference{ ResearchResourceRequirementsFactor = LoadMDCollection_2_EResourceType_MDResourceAmount(reader, references), ResearchTimeSecondsFactor = reader.ReadDouble(), ReferenceId = reader.ReadInt32(), ReferenceIdString = reader.ReadByte() == 0 ? null : reader.ReadString(), Reference = LoadMDTacticalWeaponLevelInformationSet(reader, references) };
		}
	}
	
	private static GameStaticData.MDTacticalWeaponTarget LoadMDTacticalWeaponTarget(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0: // NULL
			return null;
		case 1: // REFERENCE
			return (GameStaticData.MDTacticalWeaponTarget)references[reader.ReadInt32()];
		default:
			// The only field is the combat side, read as a single byte.
			return new GameStaticData.MDTacticalWeaponTarget{ Side = (GameStaticData.ECombatSide) reader.ReadByte() };
		}
	}
	
	/// <summary>
	/// Uses the count-then-elements layout. All three tactical weapon loaders read their Targets
	/// through this method.
	/// </summary>
	private static GameStaticData.MDTacticalWeaponTarget[] LoadMDTacticalWeaponTargetArray(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0: // NULL
			return null;
		case 1: // REFERENCE
			return (GameStaticData.MDTacticalWeaponTarget[])references[reader.ReadInt32()];
		default:
			int count = reader.ReadInt32();
			GameStaticData.MDTacticalWeaponTarget[] result = new GameStaticData.MDTacticalWeaponTarget[count];
			for (int i = 0; i < count; ++i) {
				result[i] = LoadMDTacticalWeaponTarget(reader, references);
			}
			return result;
		}
	}
	
	private static GameStaticData.MDTacticalWeaponVisuals LoadMDTacticalWeaponVisuals(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0: // NULL
			return null;
		case 1: // REFERENCE
			return (GameStaticData.MDTacticalWeaponVisuals)references[reader.ReadInt32()];
		default:
			// Reads three optional strings, the Int32 UIOrder, then eight more optional strings in
			// a fixed order.
			return new GameStaticData.MDTacticalWeaponVisuals{ DisplayNameLocaTag = reader.ReadByte() == 0 ? null : reader.ReadString(), DescriptionLocaTag = reader.ReadByte() == 0 ? null : reader.ReadString(), DescriptionShort = reader.ReadByte() == 0 ? null : reader.ReadString(), UIOrder = reader.ReadInt32(), Icon = reader.ReadByte() == 0 ? null : reader.ReadString(), IconDisabled = reader.ReadByte() == 0 ? null : reader.ReadString(), IconCombat = reader.ReadByte() == 0 ? null : reader.ReadString(), IconCombatDisabled = reader.ReadByte() == 0 ? null : reader.ReadString(), IconResearch = reader.ReadByte() == 0 ? null : reader.ReadString(), ProjectileEffect = reader.ReadByte() == 0 ? null : reader.ReadString(), ImpactEffect = reader.ReadByte() == 0 ? null : reader.ReadString() };
		}
	}
	
	private static GameStaticData.MDTerrainObject LoadMDTerrainObject(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0: // NULL
			return null;
		case 1: // REFERENCE
			return (GameStaticData.MDTerrainObject)references[reader.ReadInt32()];
		default:
			// Mesh comes from the asset-reference loader with its own tag, followed by two
			// optional strings.
			return new GameStaticData.MDTerrainObject{ Mesh = LoadMDAssetReference(reader, references), Effect = reader.ReadByte() == 0 ? null : reader.ReadString(), Decal = reader.ReadByte() == 0 ? null : reader.ReadString() };
		}
	}
	
	/// <summary>
	/// Uses the count-then-elements layout over terrain objects, and each element has its own tag
	/// byte.
	/// </summary>
	private static GameStaticData.MDTerrainObject[] LoadMDTerrainObjectArray(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0: // NULL
			return null;
		case 1: // REFERENCE
			return (GameStaticData.MDTerrainObject[])references[reader.ReadInt32()];
		default:
			int count = reader.ReadInt32();
			GameStaticData.MDTerrainObject[] result = new GameStaticData.MDTerrainObject[count];
			for (int i = 0; i < count; ++i) {
				result[i] = LoadMDTerrainObject(reader, references);
			}
			return result;
		}
	}
	
	private static GameStaticData.MDTimeExchange LoadMDTimeExchange(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0: // NULL
			return null;
		case 1: // REFERENCE
			return (GameStaticData.MDTimeExchange)references[reader.ReadInt32()];
		default:
			// Reads three doubles. Id is also read as a double, so the writer must emit 8 bytes
			// for it.
			return new GameStaticData.MDTimeExchange{ PremiumCostConstruction = reader.ReadDouble(), PremiumCostResearch = reader.ReadDouble(), Id = reader.ReadDouble() };
		}
	}
	
	private static GameStaticData.MDUIUnlock LoadMDUIUnlock(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0: // NULL
			return null;
		case 1: // REFERENCE
			return (GameStaticData.MDUIUnlock)references[reader.ReadInt32()];
		default:
			// Phase is a 16-bit value and Id a 32-bit value, read in that order.
			return new GameStaticData.MDUIUnlock{ Phase = (GameStaticData.EFTUEProgress) reader.ReadInt16(), Id = (GameStaticData.EUIUnlockableComponents) reader.ReadInt32() };
		}
	}
	
	private static GameStaticData.MDUnit LoadMDUnit(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0: // NULL
			return null;
		case 1: // REFERENCE
			return (GameStaticData.MDUnit)references[reader.ReadInt32()];
		default:
			// Reads roughly forty fields strictly left to right, mixing bytes, booleans, 16-, 32-
			// and 64-bit integers, an unsigned 64-bit key, doubles and nested loaders. Speed,
			// acceleration, deceleration, shape size and steamroller speed each appear once as a
			// double and once as an integer, read separately with no conversion. The steamroll
			// collections come as two category-then-type pairs, and Id is read last as Int16.
			return new GameStaticData.MDUnit{ ArmyPoints = reader.ReadInt32(), Side = (GameStaticData.ECombatSide) reader.ReadByte(), PlacementLayer = (GameStaticData.EPlacementLayer) reader.ReadByte(), UnitCategory = (GameStaticData.EUnitCategory) reader.ReadByte(), IsUserBuildable = reader.ReadBoolean(), NeedsUnlock = reader.ReadBoolean(), NPCPlacementOrder = reader.ReadDouble(), TargetUnitCategory = (GameStaticData.EUnitCategory) reader.ReadByte(), MovementSpeed = reader.ReadDouble(), MovementAcceleration = reader.ReadDouble(), MovementDeceleration = reader.ReadDouble(), Flags = (GameStaticData.EUnitFlag) reader.ReadInt32(), ShapeWidth = reader.ReadDouble(), ShapeHeight = reader.ReadDouble(), CommandPointCost = reader.ReadInt32(), SupportPointCost = reader.ReadInt32(), PlacementBlocker = LoadMDUnitBlockingDefinitionReference(reader, references), Weapon = LoadMDUnitWeapon(reader, references), LevelInformationSet = LoadMDUnitLevelInformationSetReference(reader, references), LevelInformation = LoadMDCollection_1_MDUnitLevelData(reader, references), BuildingRequirements = LoadMDCollection_2_EAspectType_MDBuildingRequirement(reader, references), DestructionReward = LoadMDResourceAmount(reader, references), SteamrollerSpeed = reader.ReadDouble(), CountsForDestructionVictory = reader.ReadBoolean(), SteamrollCategoryDamage = LoadMDCollection_2_EUnitCategory_MDUnitCategoryDamage(reader, references), SteamrollDamage = LoadMDCollection_2_EUnitType_MDUnitTypeDamage(reader, references), SteamrollerCategoryDamage = LoadMDCollection_2_EUnitCategory_MDUnitCategoryDamage(reader, references), SteamrollerDamage = LoadMDCollection_2_EUnitType_MDUnitTypeDamage(reader, references), CounterAttack = LoadMDUnitCounterAttackValues(reader, references), Visuals = LoadMDUnitVisuals(reader, references), IntMovementSpeed = reader.ReadInt64(), IntMovementAcceleration = reader.ReadInt64(), IntMovementDeceleration = reader.ReadInt64(), HitpointsByLevel = LoadInt64Array(reader, references), IntShapeWidth = reader.ReadInt32(), IntShapeHeight = reader.ReadInt32(), ShapeKey = reader.ReadUInt64(), LootRewardByLevel = LoadMDResourceAmountArray(reader, references), IntSteamrollerSpeed = reader.ReadInt32(), Id = (GameStaticData.EUnitType) reader.ReadInt16() };
		}
	}
	
	private static GameStaticData.MDUnitBlockingDefinition LoadMDUnitBlockingDefinition(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0: // NULL
			return null;
		case 1: // REFERENCE
			return (GameStaticData.MDUnitBlockingDefinition)references[reader.ReadInt32()];
		default:
			// Reads two doubles, then three Int64 values, then the Id and IdString pair.
			return new GameStaticData.MDUnitBlockingDefinition{ BlockWidth = reader.ReadDouble(), BlockHeight = reader.ReadDouble(), IntBlockRadius = reader.ReadInt64(), IntBlockWidth = reader.ReadInt64(), IntBlockHeight = reader.ReadInt64(), Id = reader.ReadInt32(), IdString = reader.ReadByte() == 0 ? null : reader.ReadString() };
		}
	}
	
	private static GameStaticData.MDUnitBlockingDefinitionReference LoadMDUnitBlockingDefinitionReference(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0: // NULL
			return null;
		case 1: // REFERENCE
			return (GameStaticData.MDUnitBlockingDefinitionReference)references[reader.ReadInt32()];
		default:
			// Reads ReferenceId and its optional string, then the blocking definition through its
			// loader, which has its own tag. The definition can therefore be null, shared or
			// inline.
			return new GameStaticData.MDUnitBlockingDefinitionReference{ ReferenceId = reader.ReadInt32(), ReferenceIdString = reader.ReadByte() == 0 ? null : reader.ReadString(), Reference = LoadMDUnitBlockingDefinition(reader, references) };
		}
	}
	
	private static GameStaticData.MDUnitCategoryDamage LoadMDUnitCategoryDamage(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0: // NULL
			return null;
		case 1: // REFERENCE
			return (GameStaticData.MDUnitCategoryDamage)references[reader.ReadInt32()];
		default:
			// Reads the level damage collection, then the Int64 per-level array, then the category
			// id as one byte.
			return new GameStaticData.MDUnitCategoryDamage{ LevelDamages = LoadMDCollection_1_MDUnitTypeDamageLevelData(reader, references), DamageAmountByLevel = LoadInt64Array(reader, references), Id = (GameStaticData.EUnitCategory) reader.ReadByte() };
		}
	}
	
	private static GameStaticData.MDUnitCounterAttackDanger LoadMDUnitCounterAttackDanger(System.IO.BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0: // NULL
			return null;
		case 1: // REFERENCE
			return (GameStaticData.MDUnitCounterAttackDanger)references[reader.ReadInt32()];
		default:
			// Reads a double danger value followed by the one-byte unit category id.
			return new GameStaticData.MDUnitCounterAttackDanger{ Danger = reader.ReadDouble(), Id = (GameStaticData.EUnitCategory) reader.ReadByte() };
		}
	}
	#endregion
}
