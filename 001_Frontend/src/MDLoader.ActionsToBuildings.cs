/*
 * Decodes a tree of static game-data records from a binary stream, with one private static reader
 * per record type in the partial MDLoader class. Each reader first reads a tag byte. A 0 yields
 * null, a 1 yields an already decoded object found by an Int32 index into the shared references
 * array, and any other value means the record's fields follow inline. Inline fields are read in
 * initializer order, and nested records, lists, collections and arrays are decoded by recursive
 * calls that pass the same reader and references array along. The stream's byte layout is
 * therefore fixed by the textual order of these initializers, and no reader here writes to
 * references.
 */
using GameStaticData;
using System.IO;

public static partial class MDLoader
{
	#region MDSfActions

	/// <summary>
	/// Reads the action visuals. The support, attack and move-base groups each mix trail
	/// sub-records from LoadMDActionTrail, optional effect names and asset references from
	/// LoadMDAssetReference, and three float trail heights come last.
	/// </summary>
	private static GameStaticData.MDActions LoadMDActions (BinaryReader reader, object[] references)
	{
		// Only tag values 0 and 1 are special; every value from 2 to 255 falls to the default
		// branch and is treated as an inline body.
		switch (reader.ReadByte ()) {
		case 0:
			return null;
		case 1:
			// The index is read only in this branch. An index outside the array throws
			// IndexOutOfRangeException, an entry of another type throws InvalidCastException, and
			// a null entry comes back as null.
			return (GameStaticData.MDActions)references [reader.ReadInt32 ()];
		default:
			// C# evaluates object-initializer assignments top to bottom, so moving one line
			// changes which bytes that field receives and shifts every field read after it. Each
			// optional string is a presence byte, followed by a length-prefixed BinaryReader
			// string only when that byte is non-zero, so a null string costs one byte.
			return new GameStaticData.MDActions { 
				SupportTrail = LoadMDActionTrail (reader, references), 
				SupportDropEffect = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				SupportEffect = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				SupportVehicle = LoadMDAssetReference (reader, references), 
				SupportCrate = LoadMDAssetReference (reader, references), 
				RecentAttackTrail = LoadMDActionTrail (reader, references), 
				AttackTrail = LoadMDActionTrail (reader, references), 
				AttackEffect = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				AttackVehicle = LoadMDAssetReference (reader, references), 
				MoveBaseTrail = LoadMDActionTrail (reader, references), 
				MoveBaseEffect = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				MoveBaseAsset = LoadMDAssetReference (reader, references), 
				MoveBaseVehicle = LoadMDAssetReference (reader, references), 
				TrailMinHeightSmallDistance = reader.ReadSingle (), 
				TrailMinHeight = reader.ReadSingle (), 
				TrailMaxHeight = reader.ReadSingle (), 
			};
		}
	}

	#endregion

	#region MDSfActionTrail

	/// <summary>
	/// Reads one trail: three optional names, then a four-byte float speed. LoadMDActions calls
	/// this for four separate slots, and each slot carries its own tag, so each can independently
	/// be null, shared or inline.
	/// </summary>
	private static GameStaticData.MDActionTrail LoadMDActionTrail (BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte ()) {
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDActionTrail)references [reader.ReadInt32 ()];
		default:
			// Example: the bytes tag 2, then 0, then 1 followed by a string, then 0, then four
			// float bytes give Effect null, Texture set, NormalTexture null and the float as
			// Speed.
			return new GameStaticData.MDActionTrail { 
				Effect = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				Texture = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				NormalTexture = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				Speed = reader.ReadSingle (), 
			};
		}
	}

	#endregion

	#region MDSfAllianceRole

	/// <summary>
	/// Reads an alliance role: an optional display name, five permission flags and a role id.
	/// </summary>
	private static GameStaticData.MDAllianceRole LoadMDAllianceRole (BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte ()) {
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDAllianceRole)references [reader.ReadInt32 ()];
		default:
			// ReadBoolean consumes one byte and treats any non-zero value as true. The final Id
			// byte is cast to EAllianceRole without a range check, so an unknown value becomes an
			// unnamed enum value rather than an error.
			return new GameStaticData.MDAllianceRole { 
				DisplayName = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				CanInvite = reader.ReadBoolean (), 
				CanKick = reader.ReadBoolean (), 
				CanPromoteDemote = reader.ReadBoolean (), 
				CanRepresent = reader.ReadBoolean (), 
				CanEditSettings = reader.ReadBoolean (), 
				Id = (GameStaticData.EAllianceRole)reader.ReadByte (), 
			};
		}
	}

	#endregion

	#region MDSfAspect

	/// <summary>
	/// Reads one aspect value. Value is an eight-byte double, IsPercentage is one byte,
	/// CalculationGroup is a four-byte little-endian integer and Id is one byte, so an inline
	/// aspect takes 1 + 8 + 1 + 4 + 1 = 15 bytes including its tag.
	/// </summary>
	private static GameStaticData.MDAspect LoadMDAspect (BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte ()) {
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDAspect)references [reader.ReadInt32 ()];
		default:
			return new GameStaticData.MDAspect { 
				Value = reader.ReadDouble (), 
				IsPercentage = reader.ReadBoolean (), 
				CalculationGroup = reader.ReadInt32 (), 
				Id = (GameStaticData.EAspectType)reader.ReadByte (), 
			};
		}
	}

	#endregion

	#region MDSfAspectInformation

	/// <summary>
	/// Reads the display data for one aspect type: icon, title and description names, then its
	/// EAspectType id. LoadMDBase reads these records through
	/// LoadMDCollection_2_EAspectType_MDAspectInformation.
	/// </summary>
	private static GameStaticData.MDAspectInformation LoadMDAspectInformation (BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte ()) {
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDAspectInformation)references [reader.ReadInt32 ()];
		default:
			// Id comes last in the stream even though it identifies the entry, so the three
			// optional strings must be consumed before the id is known.
			return new GameStaticData.MDAspectInformation { 
				IconTexture = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				DisplayTitle = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				DisplayDescription = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				Id = (GameStaticData.EAspectType)reader.ReadByte (), 
			};
		}
	}

	#endregion

	#region MDSfAssetProjectileBehaviour

	/// <summary>
	/// Reads projectile firing behaviour: a flag, a float reload time and the burst list.
	/// LoadMDAssetWeapon reaches it through its Behaviour field, after the weapon's strings and
	/// projectile asset.
	/// </summary>
	private static GameStaticData.MDAssetProjectileBehaviour LoadMDAssetProjectileBehaviour (BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte ()) {
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDAssetProjectileBehaviour)references [reader.ReadInt32 ()];
		default:
			return new GameStaticData.MDAssetProjectileBehaviour { 
				Random = reader.ReadBoolean (), 
				ReloadTime = reader.ReadSingle (), 
				Bursts = LoadList_1_MDAssetProjectileBurst (reader, references), 
			};
		}
	}

	#endregion

	#region MDSfAssetProjectileBurst

	/// <summary>
	/// A burst holds only a UInt32 locator list. Because the burst has its own tag, a tag of 1 lets
	/// several places in the stream resolve to one burst instance.
	/// </summary>
	private static GameStaticData.MDAssetProjectileBurst LoadMDAssetProjectileBurst (BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte ()) {
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDAssetProjectileBurst)references [reader.ReadInt32 ()];
		default:
			return new GameStaticData.MDAssetProjectileBurst { 
				Locators = LoadList_1_UInt32 (reader, references), 
			};
		}
	}

	#endregion

	#region MDSfAssetReference

	/// <summary>
	/// Reads the general asset reference used by actions, the base's construction meshes and other
	/// records. It carries type info keyed by EAssetType and two flags, then picking boxes, shadow
	/// decals, an optional effect-set name, local locators and scale.
	/// </summary>
	private static GameStaticData.MDAssetReference LoadMDAssetReference (BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte ()) {
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDAssetReference)references [reader.ReadInt32 ()];
		default:
			// PickingBoxSet through Scale appear in the same order in LoadMDAssetReferenceCombat,
			// LoadMDAssetReferenceSimple and LoadMDBackgroundDecoObject, so a layout change to
			// that shared tail has to be repeated in each reader.
			return new GameStaticData.MDAssetReference { 
				Types = LoadMDCollection_2_EAssetType_MDAssetTypeInfo (reader, references), 
				IsAnimated = reader.ReadBoolean (), 
				CanRotate360 = reader.ReadBoolean (), 
				PickingBoxSet = LoadList_1_MDPickingBox (reader, references), 
				ShadowDecals = LoadMDAssetShadowDecals (reader, references), 
				EffectSet = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				LocalLocators = LoadList_1_MDLocalLocator (reader, references), 
				Scale = LoadMDVector3 (reader, references), 
			};
		}
	}

	#endregion

	#region MDSfAssetReferenceCombat

	/// <summary>
	/// The combat variant of an asset reference. It starts with a weapon record, keys its type info
	/// with MDAssetTypeInfoCombat entries and has no IsAnimated or CanRotate360 flags; the rest
	/// follows the shared tail order.
	/// </summary>
	private static GameStaticData.MDAssetReferenceCombat LoadMDAssetReferenceCombat (BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte ()) {
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDAssetReferenceCombat)references [reader.ReadInt32 ()];
		default:
			// Weapon is decoded completely, including its nested projectile asset and behaviour,
			// before the Types collection's first byte is read.
			return new GameStaticData.MDAssetReferenceCombat { 
				Weapon = LoadMDAssetWeapon (reader, references), 
				Types = LoadMDCollection_2_EAssetType_MDAssetTypeInfoCombat (reader, references), 
				PickingBoxSet = LoadList_1_MDPickingBox (reader, references), 
				ShadowDecals = LoadMDAssetShadowDecals (reader, references), 
				EffectSet = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				LocalLocators = LoadList_1_MDLocalLocator (reader, references), 
				Scale = LoadMDVector3 (reader, references), 
			};
		}
	}

	#endregion

	#region MDSfAssetReferenceSimple

	/// <summary>
	/// The single-mesh variant of an asset reference: one MDMeshInfo replaces the per-type
	/// collection. The weapon projectile, the ground visuals and the base's FlocBird are all read
	/// through it.
	/// </summary>
	private static GameStaticData.MDAssetReferenceSimple LoadMDAssetReferenceSimple (BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte ()) {
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDAssetReferenceSimple)references [reader.ReadInt32 ()];
		default:
			return new GameStaticData.MDAssetReferenceSimple { 
				Mesh = LoadMDMeshInfo (reader, references), 
				PickingBoxSet = LoadList_1_MDPickingBox (reader, references), 
				ShadowDecals = LoadMDAssetShadowDecals (reader, references), 
				EffectSet = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				LocalLocators = LoadList_1_MDLocalLocator (reader, references), 
				Scale = LoadMDVector3 (reader, references), 
			};
		}
	}

	#endregion

	#region MDSfAssetShadowDecals

	/// <summary>
	/// Reads four optional decal names in up, down, left, right order. With all four null, an
	/// inline record takes five bytes after its tag.
	/// </summary>
	private static GameStaticData.MDAssetShadowDecals LoadMDAssetShadowDecals (BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte ()) {
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDAssetShadowDecals)references [reader.ReadInt32 ()];
		default:
			return new GameStaticData.MDAssetShadowDecals { 
				Up = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				Down = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				Left = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				Right = reader.ReadByte () == 0 ? null : reader.ReadString (), 
			};
		}
	}

	#endregion

	#region MDSfAssetTypeInfo

	/// <summary>
	/// Reads the mesh states of one asset type, then the EAssetType id byte that comes after the
	/// collection.
	/// </summary>
	private static GameStaticData.MDAssetTypeInfo LoadMDAssetTypeInfo (BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte ()) {
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDAssetTypeInfo)references [reader.ReadInt32 ()];
		default:
			return new GameStaticData.MDAssetTypeInfo { 
				MeshStates = LoadMDCollection_2_EMeshState_MDMeshInfo (reader, references), 
				Id = (GameStaticData.EAssetType)reader.ReadByte (), 
			};
		}
	}

	#endregion

	#region MDSfAssetTypeInfoCombat

	/// <summary>
	/// Same layout as LoadMDAssetTypeInfo, but the mesh-state collection holds MDMeshInfoCombat
	/// entries, read by a different collection reader.
	/// </summary>
	private static GameStaticData.MDAssetTypeInfoCombat LoadMDAssetTypeInfoCombat (BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte ()) {
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDAssetTypeInfoCombat)references [reader.ReadInt32 ()];
		default:
			return new GameStaticData.MDAssetTypeInfoCombat { 
				MeshStates = LoadMDCollection_2_EMeshState_MDMeshInfoCombat (reader, references), 
				Id = (GameStaticData.EAssetType)reader.ReadByte (), 
			};
		}
	}

	#endregion

	#region MDSfAssetWeapon

	/// <summary>
	/// Reads a weapon's visuals and sounds. Projectile is a full MDAssetReferenceSimple, so its
	/// mesh, picking boxes, decals, locators and scale are read between MuzzleFlashSound and
	/// ProjectileEffect, and Behaviour is the last field.
	/// </summary>
	private static GameStaticData.MDAssetWeapon LoadMDAssetWeapon (BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte ()) {
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDAssetWeapon)references [reader.ReadInt32 ()];
		default:
			return new GameStaticData.MDAssetWeapon { 
				MuzzleFlashEffect = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				MuzzleFlashSound = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				Projectile = LoadMDAssetReferenceSimple (reader, references), 
				ProjectileEffect = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				ProjectileSound = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				ImpactEffect = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				Behaviour = LoadMDAssetProjectileBehaviour (reader, references), 
			};
		}
	}

	#endregion

	#region MDSfBackgroundDecoObject

	/// <summary>
	/// Reads a background decoration. A one-byte EBackgroundDecoShape comes first, then exactly the
	/// fields of a simple asset reference in the same order. LoadMDBaseGroundVisuals reads two
	/// lists of these.
	/// </summary>
	private static GameStaticData.MDBackgroundDecoObject LoadMDBackgroundDecoObject (BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte ()) {
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDBackgroundDecoObject)references [reader.ReadInt32 ()];
		default:
			// The Shape byte is cast without a range check, like the other enum ids in these
			// readers.
			return new GameStaticData.MDBackgroundDecoObject { 
				Shape = (GameStaticData.EBackgroundDecoShape)reader.ReadByte (), 
				Mesh = LoadMDMeshInfo (reader, references), 
				PickingBoxSet = LoadList_1_MDPickingBox (reader, references), 
				ShadowDecals = LoadMDAssetShadowDecals (reader, references), 
				EffectSet = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				LocalLocators = LoadList_1_MDLocalLocator (reader, references), 
				Scale = LoadMDVector3 (reader, references), 
			};
		}
	}

	#endregion

	#region MDSfBase

	/// <summary>
	/// Reads the base configuration: scene bounds and camera, grid sizes and HQ coordinates,
	/// repair, fuel-rod, loot, move-cooldown, respawn and protection tuning, then construction
	/// meshes, keyed effect and aspect collections, areas, terrain counts, ground data, move-cost
	/// reductions, effect and icon name sets, terrain objects and land-cover ground types.
	/// </summary>
	private static GameStaticData.MDBase LoadMDBase (BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte ()) {
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDBase)references [reader.ReadInt32 ()];
		default:
			// Int32 and double fields are interleaved here, and each field's read call decides
			// whether it consumes four or eight bytes, so changing one ReadInt32 to ReadDouble
			// shifts every later field. GrindingField, SpeedupField and ProgressionField each pass
			// through LoadMDTerrainObjectArray with their own tag, so two of them may resolve to
			// one shared array.
			return new GameStaticData.MDBase { 
				SceneBoundingBox = LoadMDBoundingBox (reader, references), 
				CameraSettings = LoadCameraSettings (reader, references), 
				BaseSizeX = reader.ReadInt32 (), 
				BaseSizeY = reader.ReadInt32 (), 
				PreBaseSizeY = reader.ReadInt32 (), 
				ReserveSizeY = reader.ReadInt32 (), 
				HQCoordX = reader.ReadInt32 (), 
				HQCoordY = reader.ReadInt32 (), 
				BaseSizeOffenseX = reader.ReadInt32 (), 
				BaseSizeDefenseX = reader.ReadInt32 (), 
				BaseSizeDefenseY = reader.ReadInt32 (), 
				BaseSizeExtensionX = reader.ReadInt32 (), 
				BaseSizeExtensionY = reader.ReadInt32 (), 
				AutoCameraMaxStartSpeed = reader.ReadDouble (), 
				MaxRepairTimeSeconds = reader.ReadInt32 (), 
				InstantRepairPercentage = reader.ReadDouble (), 
				InstantRepairPercentageDefenseAcademyBonus = reader.ReadDouble (), 
				FuelRodHistoryDeclineIntervalSeconds = reader.ReadInt32 (), 
				FuelRodHistoryDeclinePercent = reader.ReadInt32 (), 
				FuelRodHistoryDeclineMaxPercent = reader.ReadInt32 (), 
				FuelRodUseCostCoolant = reader.ReadInt32 (), 
				FuelRodUseSeconds = reader.ReadInt32 (), 
				LootContingentIncreaseDurationSeconds = reader.ReadInt32 (), 
				LootContingentIncreasePercent = reader.ReadDouble (), 
				BossLootContingent = reader.ReadDouble (), 
				MoveCoolDownMinLevel = reader.ReadInt32 (), 
				MoveCoolDownThresholdDistance = reader.ReadDouble (), 
				MoveCoolDownSecondsMax = reader.ReadInt32 (), 
				MoveCoolDownSecondsMin = reader.ReadInt32 (), 
				NPCCampRespawnSecondsMin = reader.ReadInt32 (), 
				NPCCampRespawnSecondsMax = reader.ReadInt32 (), 
				RespawnMinDistance = reader.ReadInt32 (), 
				RespawnSearchRange = reader.ReadInt32 (), 
				RespawnWorldLevelDiffPercentMax = reader.ReadDouble (), 
				ProtectionEndLevel = reader.ReadInt32 (), 
				ProtectionDurationSeconds = reader.ReadInt32 (), 
				DedicatedGrindCampTerritoryLevelMin = reader.ReadInt32 (), 
				DedicatedGrindCampTerritoryLevelMax = reader.ReadInt32 (), 
				DedicatedSpeedupCampTerritoryLevelMin = reader.ReadInt32 (), 
				DedicatedSpeedupCampTerritoryLevelMax = reader.ReadInt32 (), 
				BuildingConstructionMesh1x1 = LoadMDAssetReference (reader, references), 
				BuildingConstructionMesh2x2 = LoadMDAssetReference (reader, references), 
				DecorationObjects = LoadMDCollection_1_MDDecorationObject (reader, references), 
				BuildingEffects = LoadMDCollection_2_EBuildingShape_MDBuildingEffectPaths (reader, references), 
				UnitEffects = LoadMDCollection_2_EBuildingShape_MDUnitEffectPaths (reader, references), 
				AspectInformations = LoadMDCollection_2_EAspectType_MDAspectInformation (reader, references), 
				Areas = LoadMDCollection_1_MDBaseArea (reader, references), 
				TerrainNodesTotalMin = reader.ReadInt32 (), 
				TerrainNodesRock = reader.ReadInt32 (), 
				TerrainNodesThornHedge = reader.ReadInt32 (), 
				TerrainNodesBoulder = reader.ReadInt32 (), 
				Ground = LoadMDBaseGroundArray (reader, references), 
				GroundSceneParameters = LoadMDCollection_2_EBaseGroundType_MDBaseGroundSceneParameter (reader, references), 
				MoveCostReductions = LoadMDBaseMoveCostReductionArray (reader, references), 
				Effects = LoadMDBaseEffects (reader, references), 
				Icons = LoadMDBaseIcons (reader, references), 
				GrindingField = LoadMDTerrainObjectArray (reader, references), 
				SpeedupField = LoadMDTerrainObjectArray (reader, references), 
				ProgressionField = LoadMDTerrainObjectArray (reader, references), 
				Boulder = LoadMDTerrainObject (reader, references), 
				Rock = LoadMDTerrainObject (reader, references), 
				Mud = LoadMDTerrainObject (reader, references), 
				ThornHedge = LoadMDTerrainObject (reader, references), 
				SpawnHatch = LoadMDTerrainObject (reader, references), 
				FlocBird = LoadMDAssetReferenceSimple (reader, references), 
				LandCoverBaseGround = LoadEBaseGroundTypeArray (reader, references), 
			};
		}
	}

	#endregion

	#region MDSfBaseArea

	/// <summary>
	/// Reads one base area: placement integers, counts of resource fields, two-by-two areas and
	/// spawn hatches, an optional camera-track name, then a numeric Id and an optional IdString.
	/// </summary>
	private static GameStaticData.MDBaseArea LoadMDBaseArea (BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte ()) {
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDBaseArea)references [reader.ReadInt32 ()];
		default:
			// Eleven Int32 fields come before the first string, so an inline area with both
			// strings null takes 1 + 44 + 1 + 4 + 1 = 51 bytes.
			return new GameStaticData.MDBaseArea { 
				X1 = reader.ReadInt32 (), 
				Y1 = reader.ReadInt32 (), 
				Width = reader.ReadInt32 (), 
				RubbleAreaLeft = reader.ReadInt32 (), 
				RubbleAreaTop = reader.ReadInt32 (), 
				AmountFieldsResourceGrind = reader.ReadInt32 (), 
				AmountFieldsResourceProgress = reader.ReadInt32 (), 
				AmountFieldsResourceSpeedup = reader.ReadInt32 (), 
				TwoByTwoAreas = reader.ReadInt32 (), 
				SpawnHatches1 = reader.ReadInt32 (), 
				SpawnHatches2 = reader.ReadInt32 (), 
				ExpansionCameraTrack = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				Id = reader.ReadInt32 (), 
				IdString = reader.ReadByte () == 0 ? null : reader.ReadString (), 
			};
		}
	}

	#endregion

	#region MDSfBaseEffects

	/// <summary>
	/// Reads eleven optional effect names for collection, lightning, support-change, expansion and
	/// scrap visuals. With all of them null, an inline record takes 1 + 11 = 12 bytes.
	/// </summary>
	private static GameStaticData.MDBaseEffects LoadMDBaseEffects (BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte ()) {
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDBaseEffects)references [reader.ReadInt32 ()];
		default:
			return new GameStaticData.MDBaseEffects { 
				CollectGrindingResource = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				CollectProgressionResource = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				CollectXPResource = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				CollectSpeedupResources = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				Lightning = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				LightningImpact = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				LightningIcon = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				SupportChangeEffect = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				ExpansionExplosion = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				ScrapInfantry = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				ScrapVehicle = reader.ReadByte () == 0 ? null : reader.ReadString (), 
			};
		}
	}

	#endregion

	#region MDSfBaseGround

	/// <summary>
	/// Reads one ground layout: four Int32 sizes, two Vector2 texture corners, four float
	/// movement-border extensions, and the per-ground-type visuals collection last.
	/// </summary>
	private static GameStaticData.MDBaseGround LoadMDBaseGround (BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte ()) {
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDBaseGround)references [reader.ReadInt32 ()];
		default:
			return new GameStaticData.MDBaseGround { 
				BaseWidth = reader.ReadInt32 (), 
				BaseHeight = reader.ReadInt32 (), 
				GroundWidth = reader.ReadInt32 (), 
				GroundHeight = reader.ReadInt32 (), 
				TextureTopLeft = LoadMDVector2 (reader, references), 
				TextureBottomRight = LoadMDVector2 (reader, references), 
				MovementBorderExtensionTop = reader.ReadSingle (), 
				MovementBorderExtensionLeft = reader.ReadSingle (), 
				MovementBorderExtensionBottom = reader.ReadSingle (), 
				MovementBorderExtensionRight = reader.ReadSingle (), 
				Visuals = LoadMDCollection_2_EBaseGroundType_MDBaseGroundVisuals (reader, references), 
			};
		}
	}

	#endregion

	#region MDSfBaseGroundArray

	/// <summary>
	/// Decodes the base's ground array. The tag works as it does for single records, so tag 1
	/// returns an array already in references as a whole, without reading a count.
	/// </summary>
	private static GameStaticData.MDBaseGround[] LoadMDBaseGroundArray (BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte ()) {
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDBaseGround[])references [reader.ReadInt32 ()];
		default:
			// The count is an Int32 read right after the tag. A count of 0 yields an empty array,
			// which differs from the null given by tag 0, and a negative count makes the
			// allocation throw OverflowException.
			int count = reader.ReadInt32 ();
			GameStaticData.MDBaseGround[] values = new GameStaticData.MDBaseGround[count];
			for (int i = 0; i < count; i++) {
				// Each element is read with its own tag, so the new array may hold null entries or
				// entries shared with other parts of the stream.
				values [i] = LoadMDBaseGround (reader, references);
			}
			return values;
		}
	}

	#endregion

	#region MDSfBaseGroundSceneParameter

	/// <summary>
	/// Pairs the scene parameters from LoadSceneParameter with an EBaseGroundType id. LoadMDBase
	/// stores these in a collection keyed by that type.
	/// </summary>
	private static GameStaticData.MDBaseGroundSceneParameter LoadMDBaseGroundSceneParameter (BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte ()) {
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDBaseGroundSceneParameter)references [reader.ReadInt32 ()];
		default:
			return new GameStaticData.MDBaseGroundSceneParameter { 
				SceneParameter = LoadSceneParameter (reader, references), 
				Id = (GameStaticData.EBaseGroundType)reader.ReadByte (), 
			};
		}
	}

	#endregion

	#region MDSfBaseGroundVisuals

	/// <summary>
	/// Reads the visuals for one ground type: six simple asset references, six optional texture
	/// names, a Vector2 shadow grid size, three bounding rectangles, two background-decoration
	/// lists and the id byte.
	/// </summary>
	private static GameStaticData.MDBaseGroundVisuals LoadMDBaseGroundVisuals (BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte ()) {
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDBaseGroundVisuals)references [reader.ReadInt32 ()];
		default:
			// The six simple asset references come first and may each be inline, so the first
			// texture name can start far into the stream. Each null texture name costs one byte,
			// and a set one costs one byte plus the string.
			return new GameStaticData.MDBaseGroundVisuals { 
				Asset = LoadMDAssetReferenceSimple (reader, references), 
				AssetBackgroundPart1 = LoadMDAssetReferenceSimple (reader, references), 
				AssetBackgroundPart2 = LoadMDAssetReferenceSimple (reader, references), 
				AssetSky = LoadMDAssetReferenceSimple (reader, references), 
				AssetRubbleTop = LoadMDAssetReferenceSimple (reader, references), 
				AssetRubbleSide = LoadMDAssetReferenceSimple (reader, references), 
				GroundColorTexture = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				MainGroundLightTexture = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				CloudTexture = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				FogTexture = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				SkyTexture = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				ShadowTexture = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				ShadowTextureGridSize = LoadMDVector2 (reader, references), 
				ShadowRubbleTopTexture = LoadMDBoundingRect (reader, references), 
				ShadowRubbleSideTexturePart1 = LoadMDBoundingRect (reader, references), 
				ShadowRubbleSideTexturePart2 = LoadMDBoundingRect (reader, references), 
				BackgroundDecoObjects = LoadList_1_MDBackgroundDecoObject (reader, references), 
				BackgroundPart1DecoObjects = LoadList_1_MDBackgroundDecoObject (reader, references), 
				Id = (GameStaticData.EBaseGroundType)reader.ReadByte (), 
			};
		}
	}

	#endregion

	#region MDSfBaseIcons

	/// <summary>
	/// Reads thirteen optional icon and decal names in a fixed order. With every name null, an
	/// inline record takes 1 + 13 = 14 bytes.
	/// </summary>
	private static GameStaticData.MDBaseIcons LoadMDBaseIcons (BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte ()) {
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDBaseIcons)references [reader.ReadInt32 ()];
		default:
			return new GameStaticData.MDBaseIcons { 
				CollectCoolantResource = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				CollectGrindingResourceSheet = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				CollectProgressionResourceSheet = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				CollectXPResourceSheet = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				CollectSpeedupResourcesSheet = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				CollectPremiumCurrencySheet = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				CollectTacticalWeaponSheet = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				CollectCommandPointSheet = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				RangeDecal = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				ExpansionNewFieldDecal = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				BuildingIndicatorPower = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				BuildingIndicatorSteel = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				BuildingIndicatorDone = reader.ReadByte () == 0 ? null : reader.ReadString (), 
			};
		}
	}

	#endregion

	#region MDSfBaseMoveCostReduction

	/// <summary>
	/// Reads a move-cost reduction step as two doubles, so an inline entry takes 1 + 16 = 17 bytes
	/// including its tag.
	/// </summary>
	private static GameStaticData.MDBaseMoveCostReduction LoadMDBaseMoveCostReduction (BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte ()) {
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDBaseMoveCostReduction)references [reader.ReadInt32 ()];
		default:
			return new GameStaticData.MDBaseMoveCostReduction { 
				FromDistance = reader.ReadDouble (), 
				ReductionPercent = reader.ReadDouble (), 
			};
		}
	}

	#endregion

	#region MDSfBaseMoveCostReductionArray

	/// <summary>
	/// Decodes the move-cost reduction array with the same tag, count and per-element pattern as
	/// LoadMDBaseGroundArray.
	/// </summary>
	private static GameStaticData.MDBaseMoveCostReduction[] LoadMDBaseMoveCostReductionArray (BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte ()) {
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDBaseMoveCostReduction[])references [reader.ReadInt32 ()];
		default:
			// As for the ground array, a zero count gives an empty array and a negative count
			// throws OverflowException during allocation.
			int count = reader.ReadInt32 ();
			GameStaticData.MDBaseMoveCostReduction[] values = new GameStaticData.MDBaseMoveCostReduction[count];
			for (int i = 0; i < count; i++) {
				// Elements are read in stream order, so index i holds the i-th reduction entry in
				// the stream.
				values [i] = LoadMDBaseMoveCostReduction (reader, references);
			}
			return values;
		}
	}

	#endregion

	#region MDSfBossTableData

	/// <summary>
	/// Reads one boss table entry: a double level, a one-byte variation, a loot item reference,
	/// requirement, sequence and spawn-delay integers, optional newbie boss data, then Id and
	/// IdString.
	/// </summary>
	private static GameStaticData.MDBossTableData LoadMDBossTableData (BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte ()) {
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDBossTableData)references [reader.ReadInt32 ()];
		default:
			// The newbie boss data is decoded before Id, so its full inline size must be consumed
			// before the entry's id is available.
			return new GameStaticData.MDBossTableData { 
				Level = reader.ReadDouble (), 
				Variation = (GameStaticData.ENPCCampUnitVariation)reader.ReadByte (), 
				LootItem = LoadMDItemReference (reader, references), 
				AttackLevelRequierement = reader.ReadInt32 (), 
				SequenceNumber = reader.ReadInt32 (), 
				SpawnDelaySecodsMin = reader.ReadInt32 (), 
				SpawnDelaySecodsMax = reader.ReadInt32 (), 
				NewbieBossData = LoadMDNewbieBossData (reader, references), 
				Id = reader.ReadInt32 (), 
				IdString = reader.ReadByte () == 0 ? null : reader.ReadString (), 
			};
		}
	}

	#endregion

	#region MDSfBuilding

	/// <summary>
	/// Reads a building definition: its type, five flags, unit and slot aspect, shape, level data,
	/// aspect and requirement collections, visuals, and its ids.
	/// </summary>
	private static GameStaticData.MDBuilding LoadMDBuilding (BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte ()) {
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDBuilding)references [reader.ReadInt32 ()];
		default:
			// Unit is the only enum in these readers taken from ReadInt16, so it takes two bytes;
			// every other enum cast here takes one, and changing a type's stored width means
			// changing the matching read call. LevelInformationSet is read before
			// LevelInformation.
			return new GameStaticData.MDBuilding { 
				BuildingType = (GameStaticData.EBuildingType)reader.ReadByte (), 
				IsUserBuildable = reader.ReadBoolean (), 
				NeedsUnlock = reader.ReadBoolean (), 
				IsAutoLevelUp = reader.ReadBoolean (), 
				IsAutoBuild = reader.ReadBoolean (), 
				IsInitialAutoBuild = reader.ReadBoolean (), 
				Unit = (GameStaticData.EUnitType)reader.ReadInt16 (), 
				SlotAspect = (GameStaticData.EAspectType)reader.ReadByte (), 
				Shape = (GameStaticData.EBuildingShape)reader.ReadByte (), 
				LevelInformationSet = LoadMDBuildingLevelInformationSetReference (reader, references), 
				LevelInformation = LoadMDCollection_1_MDBuildingLevelData (reader, references), 
				Aspects = LoadMDCollection_2_EAspectType_MDAspect (reader, references), 
				BuildingRequirements = LoadMDCollection_2_EAspectType_MDBuildingRequirement (reader, references), 
				Visuals = LoadMDBuildingVisuals (reader, references), 
				Id = reader.ReadInt32 (), 
				IdString = reader.ReadByte () == 0 ? null : reader.ReadString (), 
			};
		}
	}

	#endregion

	#region MDSfBuildingEffectPaths

	/// <summary>
	/// Reads nineteen optional effect names for selection, movement, grid-validity, construction
	/// and upgrade feedback, then an EBuildingShape id. LoadMDBase reads these keyed by building
	/// shape.
	/// </summary>
	private static GameStaticData.MDBuildingEffectPaths LoadMDBuildingEffectPaths (BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte ()) {
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDBuildingEffectPaths)references [reader.ReadInt32 ()];
		default:
			// Id is read only after all nineteen presence bytes and their strings, so an inline
			// record with every name null takes 1 + 19 + 1 = 21 bytes.
			return new GameStaticData.MDBuildingEffectPaths { 
				Selected = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				MoveBuildingScout = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				MoveArrows = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				OnFingerMove = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				OnFingerCreate = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				OnGridValid = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				OnGridInvalid = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				CapacityUnlockedEffect = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				ConstructionStarted = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				ConstructionCanceled = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				UpgradeStarted = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				UpgradeFinished = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				LevelUpgradeStarted = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				LevelUpgradeFinished = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				LevelUpgradeIndicatorTechLvlReq = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				LevelUpgradeIndicatorPower = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				LevelUpgradeIndicatorNoPower = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				GuidedAchievementHighlight = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				MoveBuildingTarget = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				Id = (GameStaticData.EBuildingShape)reader.ReadByte (), 
			};
		}
	}

	#endregion

	#region MDSfBuildingLevelData

	/// <summary>
	/// Reads one building level: build, upgrade and collect times in seconds, a requirement
	/// collection, build and upgrade resource collections read back to back through the same
	/// reader, an aspect collection, then Id and IdString.
	/// </summary>
	private static GameStaticData.MDBuildingLevelData LoadMDBuildingLevelData (BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte ()) {
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDBuildingLevelData)references [reader.ReadInt32 ()];
		default:
			return new GameStaticData.MDBuildingLevelData { 
				BuildTimeSeconds = reader.ReadInt32 (), 
				UpgradeTimeSeconds = reader.ReadInt32 (), 
				CollectTimeSeconds = reader.ReadInt32 (), 
				BuildingRequirements = LoadMDCollection_2_EAspectType_MDBuildingRequirement (reader, references), 
				BuildResourceRequirements = LoadMDCollection_2_EResourceType_MDResourceAmount (reader, references), 
				UpgradeResourceRequirements = LoadMDCollection_2_EResourceType_MDResourceAmount (reader, references), 
				Aspects = LoadMDCollection_2_EAspectType_MDAspect (reader, references), 
				Id = reader.ReadInt32 (), 
				IdString = reader.ReadByte () == 0 ? null : reader.ReadString (), 
			};
		}
	}

	#endregion

	#region MDSfBuildingLevelInformationSet

	/// <summary>
	/// Reads a level information set: a level-information collection followed by its Id and
	/// optional IdString.
	/// </summary>
	private static GameStaticData.MDBuildingLevelInformationSet LoadMDBuildingLevelInformationSet (BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte ()) {
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDBuildingLevelInformationSet)references [reader.ReadInt32 ()];
		default:
			return new GameStaticData.MDBuildingLevelInformationSet { 
				LevelInformation = LoadMDCollection_1_MDBuildingLevelInfromation (reader, references), 
				Id = reader.ReadInt32 (), 
				IdString = reader.ReadByte () == 0 ? null : reader.ReadString (), 
			};
		}
	}

	#endregion

	#region MDSfBuildingLevelInformationSetReference

	/// <summary>
	/// Reads a reference to a level information set, with build and upgrade resource factor
	/// collections, two double time factors and the referenced set's ids.
	/// </summary>
	private static GameStaticData.MDBuildingLevelInformationSetReference LoadMDBuildingLevelInformationSetReference (BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte ()) {
		case 0:
			return null;
		case 1:
			return (GameStaticData.MDBuildingLevelInformationSetReference)references [reader.ReadInt32 ()];
		default:
			// Reference is decoded last, after ReferenceId and ReferenceIdString. With tag 1 it
			// resolves to a set already in references, so several set references can point to one
			// set object.
			return new GameStaticData.MDBuildingLevelInformationSetReference { 
				BuildResourceRequirementsFactor = LoadMDCollection_2_EResourceType_MDResourceAmount (reader, references), 
				UpgradeResourceRequirementsFactor = LoadMDCollection_2_EResourceType_MDResourceAmount (reader, references), 
				BuildTimeSecondsFactor = reader.ReadDouble (), 
				UpgradeTimeSecondsFactor = reader.ReadDouble (), 
				ReferenceId = reader.ReadInt32 (), 
				ReferenceIdString = reader.ReadByte () == 0 ? null : reader.ReadString (), 
				Reference = LoadMDBuildingLevelInformationSet (reader, references), 
			};
		}
	}

	#endregion
}
