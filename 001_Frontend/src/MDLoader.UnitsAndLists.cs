/*
 * Rebuilds static game data objects from a binary stream, one Load method per type. Each method
 * first reads a tag byte: 0 yields null, 1 reads an Int32 index and returns the object already
 * held at that slot of the references array, and any other value builds a fresh instance by
 * reading its fields in a fixed order. Nested objects and lists are read by calling the sibling
 * loaders with the same reader and references array, so the stream is consumed depth-first. The
 * field order and the width of every read must match the writer byte for byte, or every later
 * value is misread. In these methods the references array is only read, never written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GameStaticData;

public static partial class MDLoader
{
	/// <summary>
	/// Builds a counter-attack value set: after the tag come four doubles (32 bytes), then a keyed
	/// collection that its own loader reads, starting with that collection's own tag byte.
	/// </summary>
	private static MDUnitCounterAttackValues LoadMDUnitCounterAttackValues(BinaryReader reader, object[] references)
	{
		// The tag byte decides the form. With 0 nothing more is read for this object. With 1 only
		// a four-byte index follows. Any other byte value, not only 2, falls to the default branch
		// and is treated as an inline object.
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			// Bytes 01 03 00 00 00 return references[3] with no further reads. An index outside
			// the array throws IndexOutOfRangeException, and an object of another type throws
			// InvalidCastException. The same shared instance can therefore be handed to several
			// owners.
			return (MDUnitCounterAttackValues)references[reader.ReadInt32()];
		default:
		{
			MDUnitCounterAttackValues mDUnitCounterAttackValues = new MDUnitCounterAttackValues();
			mDUnitCounterAttackValues.Attraction = reader.ReadDouble();
			mDUnitCounterAttackValues.Repulsion = reader.ReadDouble();
			mDUnitCounterAttackValues.TacticalWeaponAttraction = reader.ReadDouble();
			mDUnitCounterAttackValues.LaneFitnessReductionFactor = reader.ReadDouble();
			// The nested collection is read last, so its bytes follow the four doubles directly.
			mDUnitCounterAttackValues.DangerValues = LoadMDCollection_2_EUnitCategory_MDUnitCounterAttackDanger(reader, references);
			return mDUnitCounterAttackValues;
		}
		}
	}

	/// <summary>
	/// Reads four optional effect path strings, then a one-byte shape id.
	/// </summary>
	private static MDUnitEffectPaths LoadMDUnitEffectPaths(BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (MDUnitEffectPaths)references[reader.ReadInt32()];
		default:
		{
			MDUnitEffectPaths mDUnitEffectPaths = new MDUnitEffectPaths();
			// Each optional string is a presence byte followed, only if it is nonzero, by a
			// length-prefixed string from BinaryReader.ReadString. Byte 00 gives null and consumes
			// one byte. Bytes 01 03 then three characters give a three-character string.
			mDUnitEffectPaths.UpgradeStarted = ((reader.ReadByte() != 0) ? reader.ReadString() : null);
			mDUnitEffectPaths.UpgradeFinished = ((reader.ReadByte() != 0) ? reader.ReadString() : null);
			mDUnitEffectPaths.LevelUpgradeStarted = ((reader.ReadByte() != 0) ? reader.ReadString() : null);
			mDUnitEffectPaths.LevelUpgradeFinished = ((reader.ReadByte() != 0) ? reader.ReadString() : null);
			// The id is stored as a single byte and cast to the enum. Reading it with a wider call
			// would swallow the next object's tag byte.
			mDUnitEffectPaths.Id = (EBuildingShape)reader.ReadByte();
			return mDUnitEffectPaths;
		}
		}
	}

	/// <summary>
	/// Reads four optional effect strings in a fixed order. There is nothing else after them.
	/// </summary>
	private static MDUnitEffects LoadMDUnitEffects(BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (MDUnitEffects)references[reader.ReadInt32()];
		default:
		{
			MDUnitEffects mDUnitEffects = new MDUnitEffects();
			mDUnitEffects.DieEffect = ((reader.ReadByte() != 0) ? reader.ReadString() : null);
			mDUnitEffects.DamagedEffect = ((reader.ReadByte() != 0) ? reader.ReadString() : null);
			mDUnitEffects.RotorEffect = ((reader.ReadByte() != 0) ? reader.ReadString() : null);
			mDUnitEffects.BuffedEffect = ((reader.ReadByte() != 0) ? reader.ReadString() : null);
			return mDUnitEffects;
		}
		}
	}

	/// <summary>
	/// The offset list comes before the formation id, and the list carries its own tag and count.
	/// </summary>
	private static MDUnitFormation LoadMDUnitFormation(BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (MDUnitFormation)references[reader.ReadInt32()];
		default:
		{
			MDUnitFormation mDUnitFormation = new MDUnitFormation();
			// The list loader can return null, an empty list, or a shared list taken from
			// references.
			mDUnitFormation.Offsets = LoadList_1_MDVector3(reader, references);
			mDUnitFormation.Id = (EUnitFormationType)reader.ReadByte();
			return mDUnitFormation;
		}
		}
	}

	/// <summary>
	/// Builds per-level data: two resource collections, a loot amount, research time, hit points
	/// and identifiers.
	/// </summary>
	private static MDUnitLevelData LoadMDUnitLevelData(BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (MDUnitLevelData)references[reader.ReadInt32()];
		default:
		{
			MDUnitLevelData mDUnitLevelData = new MDUnitLevelData();
			// Build and research requirements use the same collection loader and are told apart
			// only by their position in the stream. Swapping the two calls would swap the values
			// silently.
			mDUnitLevelData.BuildResourceRequirements = LoadMDCollection_2_EResourceType_MDResourceAmount(reader, references);
			mDUnitLevelData.ResearchResourceRequirements = LoadMDCollection_2_EResourceType_MDResourceAmount(reader, references);
			mDUnitLevelData.LootReward = LoadMDResourceAmount(reader, references);
			// The research time is an Int32 (4 bytes), while the hit points after it are a double
			// (8 bytes).
			mDUnitLevelData.ResearchTimeSeconds = reader.ReadInt32();
			mDUnitLevelData.Hitpoints = reader.ReadDouble();
			mDUnitLevelData.Id = reader.ReadInt32();
			mDUnitLevelData.IdString = ((reader.ReadByte() != 0) ? reader.ReadString() : null);
			return mDUnitLevelData;
		}
		}
	}

	/// <summary>
	/// Same layout as the level data above, but with no loot reward and no hit points. The two byte
	/// layouts are not interchangeable even though most fields match.
	/// </summary>
	private static MDUnitLevelInformation LoadMDUnitLevelInformation(BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (MDUnitLevelInformation)references[reader.ReadInt32()];
		default:
		{
			MDUnitLevelInformation mDUnitLevelInformation = new MDUnitLevelInformation();
			mDUnitLevelInformation.BuildResourceRequirements = LoadMDCollection_2_EResourceType_MDResourceAmount(reader, references);
			mDUnitLevelInformation.ResearchResourceRequirements = LoadMDCollection_2_EResourceType_MDResourceAmount(reader, references);
			mDUnitLevelInformation.ResearchTimeSeconds = reader.ReadInt32();
			mDUnitLevelInformation.Id = reader.ReadInt32();
			mDUnitLevelInformation.IdString = ((reader.ReadByte() != 0) ? reader.ReadString() : null);
			return mDUnitLevelInformation;
		}
		}
	}

	/// <summary>
	/// Wraps a collection of level information entries with a numeric id and an optional string id.
	/// </summary>
	private static MDUnitLevelInformationSet LoadMDUnitLevelInformationSet(BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (MDUnitLevelInformationSet)references[reader.ReadInt32()];
		default:
		{
			MDUnitLevelInformationSet mDUnitLevelInformationSet = new MDUnitLevelInformationSet();
			// Each entry of this collection is read through the level information loader, which
			// consumes that entry's own tag byte.
			mDUnitLevelInformationSet.LevelInformation = LoadMDCollection_1_MDUnitLevelInformation(reader, references);
			mDUnitLevelInformationSet.Id = reader.ReadInt32();
			mDUnitLevelInformationSet.IdString = ((reader.ReadByte() != 0) ? reader.ReadString() : null);
			return mDUnitLevelInformationSet;
		}
		}
	}

	/// <summary>
	/// Reads scaling factors for build and research resources and for research time. It then reads
	/// the id of a referenced set and, last, the set itself.
	/// </summary>
	private static MDUnitLevelInformationSetReference LoadMDUnitLevelInformationSetReference(BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (MDUnitLevelInformationSetReference)references[reader.ReadInt32()];
		default:
		{
			MDUnitLevelInformationSetReference mDUnitLevelInformationSetReference = new MDUnitLevelInformationSetReference();
			mDUnitLevelInformationSetReference.BuildResourceRequirementsFactor = LoadMDCollection_2_EResourceType_MDResourceAmount(reader, references);
			mDUnitLevelInformationSetReference.ResearchResourceRequirementsFactor = LoadMDCollection_2_EResourceType_MDResourceAmount(reader, references);
			// This factor is a double, unlike the Int32 ResearchTimeSeconds in the level
			// information types.
			mDUnitLevelInformationSetReference.ResearchTimeSecondsFactor = reader.ReadDouble();
			mDUnitLevelInformationSetReference.ReferenceId = reader.ReadInt32();
			mDUnitLevelInformationSetReference.ReferenceIdString = ((reader.ReadByte() != 0) ? reader.ReadString() : null);
			// The referenced set is read inline after its id. With tag 1 it resolves to a set that
			// is already in references, so many references can share one set.
			mDUnitLevelInformationSetReference.Reference = LoadMDUnitLevelInformationSet(reader, references);
			return mDUnitLevelInformationSetReference;
		}
		}
	}

	/// <summary>
	/// Apart from the tag, a placement takes exactly 10 bytes: two Int32 percentages (4 + 4) and an
	/// Int16 unit type (2).
	/// </summary>
	private static MDUnitPlacement LoadMDUnitPlacement(BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (MDUnitPlacement)references[reader.ReadInt32()];
		default:
		{
			MDUnitPlacement mDUnitPlacement = new MDUnitPlacement();
			mDUnitPlacement.PercentMin = reader.ReadInt32();
			mDUnitPlacement.PercentMax = reader.ReadInt32();
			// The unit type is stored as an Int16, so it takes two bytes here, unlike the
			// byte-wide enums elsewhere in this file.
			mDUnitPlacement.Id = (EUnitType)reader.ReadInt16();
			return mDUnitPlacement;
		}
		}
	}

	/// <summary>
	/// Reads two doubles, a per-category damage collection, then two Int64 values.
	/// </summary>
	private static MDUnitProjectile LoadMDUnitProjectile(BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (MDUnitProjectile)references[reader.ReadInt32()];
		default:
		{
			MDUnitProjectile mDUnitProjectile = new MDUnitProjectile();
			mDUnitProjectile.ImpactRange = reader.ReadDouble();
			mDUnitProjectile.MovementSpeed = reader.ReadDouble();
			mDUnitProjectile.Damages = LoadMDCollection_2_EUnitCategory_MDUnitCategoryDamage(reader, references);
			// The Int64 fields are read from the stream as separate values and are not derived
			// from the doubles here. A stream must carry both forms, 16 more bytes after the
			// collection.
			mDUnitProjectile.IntImpactRange = reader.ReadInt64();
			mDUnitProjectile.IntMovementSpeed = reader.ReadInt64();
			return mDUnitProjectile;
		}
		}
	}

	/// <summary>
	/// Reads the per-level damage entries, then an Int64 array, then an Int16 unit type id.
	/// </summary>
	private static MDUnitTypeDamage LoadMDUnitTypeDamage(BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (MDUnitTypeDamage)references[reader.ReadInt32()];
		default:
		{
			MDUnitTypeDamage mDUnitTypeDamage = new MDUnitTypeDamage();
			mDUnitTypeDamage.LevelDamages = LoadMDCollection_1_MDUnitTypeDamageLevelData(reader, references);
			// The array is read by a sibling loader and is separate from the LevelDamages
			// collection read just before it.
			mDUnitTypeDamage.DamageAmountByLevel = LoadInt64Array(reader, references);
			mDUnitTypeDamage.Id = (EUnitType)reader.ReadInt16();
			return mDUnitTypeDamage;
		}
		}
	}

	/// <summary>
	/// One damage level: a double damage value, an Int32 id and an optional string id.
	/// </summary>
	private static MDUnitTypeDamageLevelData LoadMDUnitTypeDamageLevelData(BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (MDUnitTypeDamageLevelData)references[reader.ReadInt32()];
		default:
		{
			MDUnitTypeDamageLevelData mDUnitTypeDamageLevelData = new MDUnitTypeDamageLevelData();
			mDUnitTypeDamageLevelData.Damage = reader.ReadDouble();
			mDUnitTypeDamageLevelData.Id = reader.ReadInt32();
			mDUnitTypeDamageLevelData.IdString = ((reader.ReadByte() != 0) ? reader.ReadString() : null);
			return mDUnitTypeDamageLevelData;
		}
		}
	}

	/// <summary>
	/// Reads display data for a unit: an Int32 UI order, eight optional strings, flags, timing
	/// values, asset sets, nested effects, a formation byte, a sound path and a step count.
	/// </summary>
	private static MDUnitVisuals LoadMDUnitVisuals(BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (MDUnitVisuals)references[reader.ReadInt32()];
		default:
		{
			MDUnitVisuals mDUnitVisuals = new MDUnitVisuals();
			mDUnitVisuals.UIOrder = reader.ReadInt32();
			mDUnitVisuals.DisplayName = ((reader.ReadByte() != 0) ? reader.ReadString() : null);
			mDUnitVisuals.DescriptionShort = ((reader.ReadByte() != 0) ? reader.ReadString() : null);
			mDUnitVisuals.Description = ((reader.ReadByte() != 0) ? reader.ReadString() : null);
			mDUnitVisuals.Icon = ((reader.ReadByte() != 0) ? reader.ReadString() : null);
			mDUnitVisuals.IconDisabled = ((reader.ReadByte() != 0) ? reader.ReadString() : null);
			mDUnitVisuals.IconCombat = ((reader.ReadByte() != 0) ? reader.ReadString() : null);
			mDUnitVisuals.IconCombatDisabled = ((reader.ReadByte() != 0) ? reader.ReadString() : null);
			mDUnitVisuals.IconResearch = ((reader.ReadByte() != 0) ? reader.ReadString() : null);
			// ReadBoolean consumes one byte, and any nonzero byte gives true.
			mDUnitVisuals.UseDieAnimation = reader.ReadBoolean();
			// This delay is a four-byte float. The Int32 step count for the same delay is read
			// separately at the end.
			mDUnitVisuals.AttackEffectDelay = reader.ReadSingle();
			mDUnitVisuals.AssetSets = LoadList_1_MDLevelAssetReferenceCombatArray(reader, references);
			// The effects object carries its own tag, so it can be null, shared through
			// references, or inline.
			mDUnitVisuals.Effects = LoadMDUnitEffects(reader, references);
			// Formation here is only the enum byte, not an MDUnitFormation object. No offset list
			// is read for it.
			mDUnitVisuals.Formation = (EUnitFormationType)reader.ReadByte();
			mDUnitVisuals.AimingHackNeeded = reader.ReadBoolean();
			mDUnitVisuals.MovementSound = ((reader.ReadByte() != 0) ? reader.ReadString() : null);
			mDUnitVisuals.AttackEffectDelaySteps = reader.ReadInt32();
			return mDUnitVisuals;
		}
		}
	}

	/// <summary>
	/// Reads six doubles (48 bytes), an aiming mode byte, a nested projectile, five Int64 values
	/// (40 bytes) and an Int32 step count.
	/// </summary>
	private static MDUnitWeapon LoadMDUnitWeapon(BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (MDUnitWeapon)references[reader.ReadInt32()];
		default:
		{
			MDUnitWeapon mDUnitWeapon = new MDUnitWeapon();
			mDUnitWeapon.AttackRangeMax = reader.ReadDouble();
			mDUnitWeapon.AttackRangeMin = reader.ReadDouble();
			mDUnitWeapon.AimingRangeMax = reader.ReadDouble();
			mDUnitWeapon.AimingAngle = reader.ReadDouble();
			mDUnitWeapon.AimingTurnRate = reader.ReadDouble();
			mDUnitWeapon.SecondPerShot = reader.ReadDouble();
			// The aiming mode is a single byte cast to the enum.
			mDUnitWeapon.AimingMode = (EAimingMode)reader.ReadByte();
			// The projectile sits between the two groups of numbers, so its full encoded length
			// decides where IntAttackRangeMax starts.
			mDUnitWeapon.Projectile = LoadMDUnitProjectile(reader, references);
			// These five Int64 values come in the same order as the first five doubles.
			// SecondPerShot has no Int64 partner, and StepsPerShot takes its place as an Int32.
			mDUnitWeapon.IntAttackRangeMax = reader.ReadInt64();
			mDUnitWeapon.IntAttackRangeMin = reader.ReadInt64();
			mDUnitWeapon.IntAimingRangeMax = reader.ReadInt64();
			mDUnitWeapon.IntAimingAngle = reader.ReadInt64();
			mDUnitWeapon.IntAimingTurnRate = reader.ReadInt64();
			mDUnitWeapon.StepsPerShot = reader.ReadInt32();
			return mDUnitWeapon;
		}
		}
	}

	/// <summary>
	/// Reads an optional texture path, a marker flag byte, an Int32 id and an optional string id.
	/// </summary>
	private static NewsClipTeaserImageTexture LoadNewsClipTeaserImageTexture(BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (NewsClipTeaserImageTexture)references[reader.ReadInt32()];
		default:
		{
			NewsClipTeaserImageTexture newsClipTeaserImageTexture = new NewsClipTeaserImageTexture();
			newsClipTeaserImageTexture.Texture = ((reader.ReadByte() != 0) ? reader.ReadString() : null);
			newsClipTeaserImageTexture.ShowMapMarker = reader.ReadBoolean();
			newsClipTeaserImageTexture.Id = reader.ReadInt32();
			newsClipTeaserImageTexture.IdString = ((reader.ReadByte() != 0) ? reader.ReadString() : null);
			return newsClipTeaserImageTexture;
		}
		}
	}

	/// <summary>
	/// Reads two optional texture paths followed by twelve floats, 48 bytes in total.
	/// </summary>
	private static RegionWaterParameter LoadRegionWaterParameter(BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (RegionWaterParameter)references[reader.ReadInt32()];
		default:
		{
			RegionWaterParameter regionWaterParameter = new RegionWaterParameter();
			regionWaterParameter.WaterTexture = ((reader.ReadByte() != 0) ? reader.ReadString() : null);
			regionWaterParameter.WaterColorTexture = ((reader.ReadByte() != 0) ? reader.ReadString() : null);
			// The two layers are read as one group of three each, in the order move X, move Y,
			// repeat.
			regionWaterParameter.Layer1MoveX = reader.ReadSingle();
			regionWaterParameter.Layer1MoveY = reader.ReadSingle();
			regionWaterParameter.Layer1Repeat = reader.ReadSingle();
			regionWaterParameter.Layer2MoveX = reader.ReadSingle();
			regionWaterParameter.Layer2MoveY = reader.ReadSingle();
			regionWaterParameter.Layer2Repeat = reader.ReadSingle();
			regionWaterParameter.CoastRangeScale = reader.ReadSingle();
			regionWaterParameter.Coast = reader.ReadSingle();
			regionWaterParameter.CoastScale = reader.ReadSingle();
			regionWaterParameter.CoastMax = reader.ReadSingle();
			regionWaterParameter.Min = reader.ReadSingle();
			regionWaterParameter.Scale = reader.ReadSingle();
			return regionWaterParameter;
		}
		}
	}

	/// <summary>
	/// Reads nineteen floats (76 bytes) for the light, fog, cloud and shadow settings, then a
	/// nested vector.
	/// </summary>
	private static SceneParameter LoadSceneParameter(BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (SceneParameter)references[reader.ReadInt32()];
		default:
		{
			SceneParameter sceneParameter = new SceneParameter();
			sceneParameter.AmbientLightColorX = reader.ReadSingle();
			sceneParameter.AmbientLightColorY = reader.ReadSingle();
			sceneParameter.AmbientLightColorZ = reader.ReadSingle();
			sceneParameter.DiffuseLightColorX = reader.ReadSingle();
			sceneParameter.DiffuseLightColorY = reader.ReadSingle();
			sceneParameter.DiffuseLightColorZ = reader.ReadSingle();
			sceneParameter.DiffuseLightDirectionX = reader.ReadSingle();
			sceneParameter.DiffuseLightDirectionY = reader.ReadSingle();
			sceneParameter.DiffuseLightDirectionZ = reader.ReadSingle();
			sceneParameter.FogColorX = reader.ReadSingle();
			sceneParameter.FogColorY = reader.ReadSingle();
			sceneParameter.FogColorZ = reader.ReadSingle();
			sceneParameter.FogParameter1Min = reader.ReadSingle();
			sceneParameter.FogParameter1Max = reader.ReadSingle();
			sceneParameter.FogParameter2Min = reader.ReadSingle();
			sceneParameter.FogParameter2Max = reader.ReadSingle();
			// The cloud values are read Max first, then Min, the reverse of the fog pairs above.
			// The stream must keep that order.
			sceneParameter.CloudParameterMax = reader.ReadSingle();
			sceneParameter.CloudParameterMin = reader.ReadSingle();
			sceneParameter.ShadowOpacity = reader.ReadSingle();
			// The light scale vector has its own tag, so it may be null or shared instead of
			// inline.
			sceneParameter.LightScale = LoadMDVector3(reader, references);
			return sceneParameter;
		}
		}
	}

	/// <summary>
	/// A box is two nested vectors, each with its own tag. An inline box with two inline vectors
	/// takes 1 + 13 + 13 = 27 bytes.
	/// </summary>
	private static GameStaticData.Util.MDBoundingBox LoadMDBoundingBox(BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (GameStaticData.Util.MDBoundingBox)references[reader.ReadInt32()];
		default:
		{
			GameStaticData.Util.MDBoundingBox mDBoundingBox = new GameStaticData.Util.MDBoundingBox();
			mDBoundingBox.Min = LoadMDVector3(reader, references);
			mDBoundingBox.Max = LoadMDVector3(reader, references);
			return mDBoundingBox;
		}
		}
	}

	/// <summary>
	/// After the tag an inline rectangle is four floats, 16 bytes, in the order X, Y, Width,
	/// Height.
	/// </summary>
	private static GameStaticData.Util.MDBoundingRect LoadMDBoundingRect(BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (GameStaticData.Util.MDBoundingRect)references[reader.ReadInt32()];
		default:
		{
			GameStaticData.Util.MDBoundingRect mDBoundingRect = new GameStaticData.Util.MDBoundingRect();
			mDBoundingRect.X = reader.ReadSingle();
			mDBoundingRect.Y = reader.ReadSingle();
			mDBoundingRect.Width = reader.ReadSingle();
			mDBoundingRect.Height = reader.ReadSingle();
			return mDBoundingRect;
		}
		}
	}

	/// <summary>
	/// After the tag an inline quaternion is four floats, 16 bytes, in the order X, Y, Z, W.
	/// </summary>
	private static GameStaticData.Util.MDQuaternion LoadMDQuaternion(BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (GameStaticData.Util.MDQuaternion)references[reader.ReadInt32()];
		default:
		{
			GameStaticData.Util.MDQuaternion mDQuaternion = new GameStaticData.Util.MDQuaternion();
			mDQuaternion.X = reader.ReadSingle();
			mDQuaternion.Y = reader.ReadSingle();
			mDQuaternion.Z = reader.ReadSingle();
			mDQuaternion.W = reader.ReadSingle();
			return mDQuaternion;
		}
		}
	}

	/// <summary>
	/// After the tag an inline two-component vector is two floats, 8 bytes.
	/// </summary>
	private static GameStaticData.Util.MDVector2 LoadMDVector2(BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (GameStaticData.Util.MDVector2)references[reader.ReadInt32()];
		default:
		{
			GameStaticData.Util.MDVector2 mDVector = new GameStaticData.Util.MDVector2();
			mDVector.X = reader.ReadSingle();
			mDVector.Y = reader.ReadSingle();
			return mDVector;
		}
		}
	}

	/// <summary>
	/// After the tag an inline three-component vector is three floats, 12 bytes. Several other
	/// loaders here call it for their vector fields.
	/// </summary>
	private static GameStaticData.Util.MDVector3 LoadMDVector3(BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (GameStaticData.Util.MDVector3)references[reader.ReadInt32()];
		default:
		{
			GameStaticData.Util.MDVector3 mDVector = new GameStaticData.Util.MDVector3();
			mDVector.X = reader.ReadSingle();
			mDVector.Y = reader.ReadSingle();
			mDVector.Z = reader.ReadSingle();
			return mDVector;
		}
		}
	}

	/// <summary>
	/// Every list loader uses the same tag byte as the single objects, then an Int32 count, then
	/// that many elements, each read by its own element loader.
	/// </summary>
	private static List<ETacticalWeapon> LoadList_1_ETacticalWeapon(BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (List<ETacticalWeapon>)references[reader.ReadInt32()];
		default:
		{
			List<ETacticalWeapon> list = new List<ETacticalWeapon>();
			// A count of 0 gives an empty list, which is distinct from the null returned for tag
			// 0. A negative count also yields an empty list, because the loop body never runs.
			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				// Each element is read through its own loader, so each element is preceded by its
				// own encoding rather than raw enum bytes.
				ETacticalWeapon item = LoadETacticalWeapon(reader, references);
				list.Add(item);
			}
			return list;
		}
		}
	}

	/// <summary>
	/// Reads a list of achievement conditions of mixed subtypes. A type name in the stream picks
	/// the loader for each element.
	/// </summary>
	private static List<MDAchievementCondition> LoadList_1_MDAchievementCondition(BinaryReader reader, object[] references)
	{
		// The flag is checked before the tag byte, so when it is set the whole read is handed to
		// the old loader and nothing is consumed here.
		if (Frontend.Version.UseOldVersion)
		{
			return LoadList_1_MDAchievementCondition_old(reader, references);
		}
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (List<MDAchievementCondition>)references[reader.ReadInt32()];
		default:
		{
			List<MDAchievementCondition> list = new List<MDAchievementCondition>();
			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				MDAchievementCondition condition = null;
				// The type name is read with no presence byte in front of it, unlike the optional
				// strings elsewhere. It is the full type name, including its namespace.
				string typeName = reader.ReadString();
				if (typeName != null)
				{
					// Each name maps to exactly one subtype loader, which reads the rest of that
					// element. Supporting a new subtype needs a new case that matches the writer's
					// name exactly.
					switch (typeName)
					{
					case "GameStaticData.MDAchievementConditionCounterAttackDefendedAmount":
						condition = LoadMDAchievementConditionCounterAttackDefendedAmount(reader, references);
						break;
					case "GameStaticData.MDAchievementConditionTutorialDefenseAmount":
						condition = LoadMDAchievementConditionTutorialDefenseAmount(reader, references);
						break;
					case "GameStaticData.MDAchievementConditionBaseMoved":
						condition = LoadMDAchievementConditionBaseMoved(reader, references);
						break;
					case "GameStaticData.MDAchievementConditionTacticalWeaponUsed":
						condition = LoadMDAchievementConditionTacticalWeaponUsed(reader, references);
						break;
					case "GameStaticData.MDAchievementConditionAllianceJoined":
						condition = LoadMDAchievementConditionAllianceJoined(reader, references);
						break;
					case "GameStaticData.MDAchievementConditionFuelRodUsed":
						condition = LoadMDAchievementConditionFuelRodUsed(reader, references);
						break;
					case "GameStaticData.MDAchievementConditionDistanceMovedToWashington":
						condition = LoadMDAchievementConditionDistanceMovedToWashington(reader, references);
						break;
					case "GameStaticData.MDAchievementConditionDistanceFromWashington":
						condition = LoadMDAchievementConditionDistanceFromWashington(reader, references);
						break;
					case "GameStaticData.MDAchievementConditionCounterAttackAmount":
						condition = LoadMDAchievementConditionCounterAttackAmount(reader, references);
						break;
					case "GameStaticData.MDAchievementConditionPlayerBasesDestroyed":
						condition = LoadMDAchievementConditionPlayerBasesDestroyed(reader, references);
						break;
					case "GameStaticData.MDAchievementConditionPlayerHasItem":
						condition = LoadMDAchievementConditionPlayerHasItem(reader, references);
						break;
					case "GameStaticData.MDAchievementConditionItemCampsDestroyed":
						condition = LoadMDAchievementConditionItemCampsDestroyed(reader, references);
						break;
					case "GameStaticData.MDAchievementConditionBossCampsDestroyed":
						condition = LoadMDAchievementConditionBossCampsDestroyed(reader, references);
						break;
					case "GameStaticData.MDAchievementConditionFuelRodPlundered":
						condition = LoadMDAchievementConditionFuelRodPlundered(reader, references);
						break;
					case "GameStaticData.MDAchievementConditionTutorialFuelRodInUse":
						condition = LoadMDAchievementConditionTutorialFuelRodInUse(reader, references);
						break;
					case "GameStaticData.MDAchievementConditionTutorialBuildingUpgradeAvailable":
						condition = LoadMDAchievementConditionTutorialBuildingUpgradeAvailable(reader, references);
						break;
					case "GameStaticData.MDAchievementConditionTutorialResearchUpgradeAvailable":
						condition = LoadMDAchievementConditionTutorialResearchUpgradeAvailable(reader, references);
						break;
					case "GameStaticData.MDAchievementConditionTutorialFullResource":
						condition = LoadMDAchievementConditionTutorialFullResource(reader, references);
						break;
					case "GameStaticData.MDAchievementConditionResourceStored":
						condition = LoadMDAchievementConditionResourceStored(reader, references);
						break;
					case "GameStaticData.MDAchievementConditionSentSupportPoints":
						condition = LoadMDAchievementConditionSentSupportPoints(reader, references);
						break;
					case "GameStaticData.MDAchievementConditionTutorialHaveSelfSupport":
						condition = LoadMDAchievementConditionTutorialHaveSelfSupport(reader, references);
						break;
					case "GameStaticData.MDAchievementConditionNpcDestroyed":
						condition = LoadMDAchievementConditionNpcDestroyed(reader, references);
						break;
					case "GameStaticData.MDAchievementConditionTutorialBaseOnOwnTerritory":
						condition = LoadMDAchievementConditionTutorialBaseOnOwnTerritory(reader, references);
						break;
					case "GameStaticData.MDAchievementConditionMoveFields":
						condition = LoadMDAchievementConditionMoveFields(reader, references);
						break;
					case "GameStaticData.MDAchievementConditionFTUEProgress":
						condition = LoadMDAchievementConditionFTUEProgress(reader, references);
						break;
					case "GameStaticData.MDAchievementConditionFortsOwned":
						condition = LoadMDAchievementConditionFortsOwned(reader, references);
						break;
					case "GameStaticData.MDAchievementConditionNpcConquered":
						condition = LoadMDAchievementConditionNpcConquered(reader, references);
						break;
					case "GameStaticData.MDAchievementConditionCounterAttackGhostedAmount":
						condition = LoadMDAchievementConditionCounterAttackGhostedAmount(reader, references);
						break;
					case "GameStaticData.MDAchievementConditionBuildingAmount":
						condition = LoadMDAchievementConditionBuildingAmount(reader, references);
						break;
					case "GameStaticData.MDAchievementConditionMultipleBuildingsAmount":
						condition = LoadMDAchievementConditionMultipleBuildingsAmount(reader, references);
						break;
					case "GameStaticData.MDAchievementConditionTechLevel":
						condition = LoadMDAchievementConditionTechLevel(reader, references);
						break;
					case "GameStaticData.MDAchievementConditionAchievementState":
						condition = LoadMDAchievementConditionAchievementState(reader, references);
						break;
					case "GameStaticData.MDAchievementConditionResourcePlundered":
						condition = LoadMDAchievementConditionResourcePlundered(reader, references);
						break;
					case "GameStaticData.MDAchievementConditionUpgradeLevel":
						condition = LoadMDAchievementConditionUpgradeLevel(reader, references);
						break;
					default:
						// An unrecognized name throws a plain Exception with no message. This
						// aborts the whole load, because the length of the unknown element cannot
						// be known.
						throw new Exception();
					}
				}
				// The element is added in stream order, so list indices match the writer's order.
				list.Add(condition);
			}
			return list;
		}
		}
	}

	/// <summary>
	/// Reads a tagged list of condition groups, each read through its own element loader.
	/// </summary>
	private static List<MDAchievementConditionGroup> LoadList_1_MDAchievementConditionGroup(BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (List<MDAchievementConditionGroup>)references[reader.ReadInt32()];
		default:
		{
			List<MDAchievementConditionGroup> list = new List<MDAchievementConditionGroup>();
			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				MDAchievementConditionGroup item = LoadMDAchievementConditionGroup(reader, references);
				list.Add(item);
			}
			return list;
		}
		}
	}

	/// <summary>
	/// Reads a tagged list of projectile bursts, using the same tag and count pattern as the other
	/// list loaders.
	/// </summary>
	private static List<MDAssetProjectileBurst> LoadList_1_MDAssetProjectileBurst(BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (List<MDAssetProjectileBurst>)references[reader.ReadInt32()];
		default:
		{
			List<MDAssetProjectileBurst> list = new List<MDAssetProjectileBurst>();
			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				MDAssetProjectileBurst item = LoadMDAssetProjectileBurst(reader, references);
				list.Add(item);
			}
			return list;
		}
		}
	}

	/// <summary>
	/// Reads a tagged list of background decoration objects, using the same tag and count pattern.
	/// </summary>
	private static List<MDBackgroundDecoObject> LoadList_1_MDBackgroundDecoObject(BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (List<MDBackgroundDecoObject>)references[reader.ReadInt32()];
		default:
		{
			List<MDBackgroundDecoObject> list = new List<MDBackgroundDecoObject>();
			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				MDBackgroundDecoObject item = LoadMDBackgroundDecoObject(reader, references);
				list.Add(item);
			}
			return list;
		}
		}
	}

	/// <summary>
	/// Reads a tagged list of client languages, using the same tag and count pattern.
	/// </summary>
	private static List<MDClientLanguage> LoadList_1_MDClientLanguage(BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (List<MDClientLanguage>)references[reader.ReadInt32()];
		default:
		{
			List<MDClientLanguage> list = new List<MDClientLanguage>();
			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				MDClientLanguage item = LoadMDClientLanguage(reader, references);
				list.Add(item);
			}
			return list;
		}
		}
	}

	/// <summary>
	/// Reads a tagged list of conquered-time priority items, using the same tag and count pattern.
	/// </summary>
	private static List<MDConqueredTimePriorityItem> LoadList_1_MDConqueredTimePriorityItem(BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (List<MDConqueredTimePriorityItem>)references[reader.ReadInt32()];
		default:
		{
			List<MDConqueredTimePriorityItem> list = new List<MDConqueredTimePriorityItem>();
			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				MDConqueredTimePriorityItem item = LoadMDConqueredTimePriorityItem(reader, references);
				list.Add(item);
			}
			return list;
		}
		}
	}

	/// <summary>
	/// Reads a tagged list of army variations, using the same tag and count pattern.
	/// </summary>
	private static List<MDCounterAttackArmyVariation> LoadList_1_MDCounterAttackArmyVariation(BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (List<MDCounterAttackArmyVariation>)references[reader.ReadInt32()];
		default:
		{
			List<MDCounterAttackArmyVariation> list = new List<MDCounterAttackArmyVariation>();
			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				MDCounterAttackArmyVariation item = LoadMDCounterAttackArmyVariation(reader, references);
				list.Add(item);
			}
			return list;
		}
		}
	}

	/// <summary>
	/// Reads a tagged list of per-hour items, using the same tag and count pattern.
	/// </summary>
	private static List<MDCounterAttacksPerHourItem> LoadList_1_MDCounterAttacksPerHourItem(BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (List<MDCounterAttacksPerHourItem>)references[reader.ReadInt32()];
		default:
		{
			List<MDCounterAttacksPerHourItem> list = new List<MDCounterAttacksPerHourItem>();
			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				MDCounterAttacksPerHourItem item = LoadMDCounterAttacksPerHourItem(reader, references);
				list.Add(item);
			}
			return list;
		}
		}
	}

	/// <summary>
	/// Reads a tagged list of forts-per-player priority items, using the same tag and count
	/// pattern.
	/// </summary>
	private static List<MDFortsPerPlayerPriorityItem> LoadList_1_MDFortsPerPlayerPriorityItem(BinaryReader reader, object[] references)
	{
		switch (reader.ReadByte())
		{
		case 0:
			return null;
		case 1:
			return (List<MDFortsPerPlayerPriorityItem>)references[reader.ReadInt32()];
		default:
		{
			List<MDFortsPerPlayerPriorityItem> list = new List<MDFortsPerPlayerPriorityItem>();
			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				MDFortsPerPlayerPriorityItem item = LoadMDFortsPerPlayerPriorityItem(reader, references);
				list.Add(item);
			}
			return list;
		}
		}
	}
}
