/*
 * Rebuilds static game-data records from a binary stream, with one private loader for each record
 * type and each keyed-collection type. Apart from the old-format branch in LoadMDCombat, every
 * loader first reads a tag byte. A tag of 0 gives null. A tag of 1 gives an Int32 index into the
 * shared references array, and that entry is cast to the expected type. Any other tag means the
 * record's fields follow inline, read in the exact order of the object initializer, with nested
 * records decoded by calling their own loader on the same reader. Because all loaders advance one
 * shared stream position, each must consume exactly the bytes its writer produced, or every later
 * read is misaligned.
 */
using System;
using System.IO;
using EConstructionShape = GameStaticData.EBuildingShape;

    public static partial class MDLoader
    {
        /// <summary>
        /// Reads a collection of MDUIUnlock items, using the tag scheme shared by every loader
        /// here. Inline collections hold an Int32 count followed by that many item records. No key
        /// is read for any entry, so the stream carries only the items themselves.
        /// </summary>
        private static GameStaticData.MDCollection<GameStaticData.EUIUnlockableComponents, GameStaticData.MDUIUnlock> LoadMDCollection_2_EUIUnlockableComponents_MDUIUnlock(System.IO.BinaryReader reader, object[] references) 
        {
            // The tag byte is the only thing read before the branch. A null collection therefore
            // costs exactly one byte in the stream.
            switch (reader.ReadByte())
            {
				// A writer emits tag 0 for a null value, and nothing follows it.
				case 0:
					return null;
				// A shared instance is stored as tag 1 plus a 4-byte little-endian index. For
				// example, the bytes 01 03 00 00 00 return references[3]. An index outside the
				// array throws IndexOutOfRangeException, and an entry of another type throws
				// InvalidCastException.
				case 1:
					return (GameStaticData.MDCollection<GameStaticData.EUIUnlockableComponents, GameStaticData.MDUIUnlock>)references[reader.ReadInt32()];
				// Every tag from 2 to 255 lands here, so any non-zero, non-one byte is treated as
				// an inline collection.
				default:
					GameStaticData.MDCollection<GameStaticData.EUIUnlockableComponents, GameStaticData.MDUIUnlock> retVal = new GameStaticData.MDCollection<GameStaticData.EUIUnlockableComponents, GameStaticData.MDUIUnlock>();
					// A count of zero or below skips the loop, so an empty collection is returned
					// rather than null.
					int count = reader.ReadInt32();
					for (int i = 0; i < count; i++)
					{
						// Each item starts with its own tag byte. An entry can therefore itself be
						// null or a shared reference, and the item loader consumes exactly one
						// item record.
						GameStaticData.MDUIUnlock item = LoadMDUIUnlock(reader, references);
						// Items are added in the order they appear in the stream.
						retVal.Add(item);
					}
					// The new collection is returned directly, and the references array is left
					// unchanged in this method.
					return retVal;
            }
        }
        /// <summary>
        /// Reads a collection of MDUnitCategoryDamage records. It follows the same tag, count and
        /// item layout as the unlock collection above, and only the item loader differs.
        /// </summary>
        private static GameStaticData.MDCollection<GameStaticData.EUnitCategory, GameStaticData.MDUnitCategoryDamage> LoadMDCollection_2_EUnitCategory_MDUnitCategoryDamage(System.IO.BinaryReader reader, object[] references) 
        {
            switch (reader.ReadByte())
            {
				case 0:
					return null;
				case 1:
					return (GameStaticData.MDCollection<GameStaticData.EUnitCategory, GameStaticData.MDUnitCategoryDamage>)references[reader.ReadInt32()];
				default:
					GameStaticData.MDCollection<GameStaticData.EUnitCategory, GameStaticData.MDUnitCategoryDamage> retVal = new GameStaticData.MDCollection<GameStaticData.EUnitCategory, GameStaticData.MDUnitCategoryDamage>();
					int count = reader.ReadInt32();
					for (int i = 0; i < count; i++)
					{
						// An item tag of 0 here passes null to Add.
						GameStaticData.MDUnitCategoryDamage item = LoadMDUnitCategoryDamage(reader, references);
						retVal.Add(item);
					}
					return retVal;
            }
        }
        /// <summary>
        /// Reads a collection of MDUnitCounterAttackDanger records, using the same tag, count and
        /// item layout.
        /// </summary>
        private static GameStaticData.MDCollection<GameStaticData.EUnitCategory, GameStaticData.MDUnitCounterAttackDanger> LoadMDCollection_2_EUnitCategory_MDUnitCounterAttackDanger(System.IO.BinaryReader reader, object[] references) 
        {
            switch (reader.ReadByte())
            {
				case 0:
					return null;
				case 1:
					return (GameStaticData.MDCollection<GameStaticData.EUnitCategory, GameStaticData.MDUnitCounterAttackDanger>)references[reader.ReadInt32()];
				default:
					GameStaticData.MDCollection<GameStaticData.EUnitCategory, GameStaticData.MDUnitCounterAttackDanger> retVal = new GameStaticData.MDCollection<GameStaticData.EUnitCategory, GameStaticData.MDUnitCounterAttackDanger>();
					int count = reader.ReadInt32();
					for (int i = 0; i < count; i++)
					{
						GameStaticData.MDUnitCounterAttackDanger item = LoadMDUnitCounterAttackDanger(reader, references);
						retVal.Add(item);
					}
					return retVal;
            }
        }
        /// <summary>
        /// Reads a collection of MDUnitFormation records, using the same tag, count and item
        /// layout.
        /// </summary>
        private static GameStaticData.MDCollection<GameStaticData.EUnitFormationType, GameStaticData.MDUnitFormation> LoadMDCollection_2_EUnitFormationType_MDUnitFormation(System.IO.BinaryReader reader, object[] references) 
        {
            switch (reader.ReadByte())
            {
				case 0:
					return null;
				case 1:
					return (GameStaticData.MDCollection<GameStaticData.EUnitFormationType, GameStaticData.MDUnitFormation>)references[reader.ReadInt32()];
				default:
					GameStaticData.MDCollection<GameStaticData.EUnitFormationType, GameStaticData.MDUnitFormation> retVal = new GameStaticData.MDCollection<GameStaticData.EUnitFormationType, GameStaticData.MDUnitFormation>();
					int count = reader.ReadInt32();
					for (int i = 0; i < count; i++)
					{
						GameStaticData.MDUnitFormation item = LoadMDUnitFormation(reader, references);
						retVal.Add(item);
					}
					return retVal;
            }
        }
        /// <summary>
        /// Reads the collection of MDCounterAttackUnits records that
        /// LoadMDCounterAttackArmyVariation uses for its Units field. Each item is read by
        /// LoadMDCounterAttackUnits below.
        /// </summary>
        private static GameStaticData.MDCollection<GameStaticData.EUnitType, GameStaticData.MDCounterAttackUnits> LoadMDCollection_2_EUnitType_MDCounterAttackUnits(System.IO.BinaryReader reader, object[] references) 
        {
            switch (reader.ReadByte())
            {
				case 0:
					return null;
				case 1:
					return (GameStaticData.MDCollection<GameStaticData.EUnitType, GameStaticData.MDCounterAttackUnits>)references[reader.ReadInt32()];
				default:
					GameStaticData.MDCollection<GameStaticData.EUnitType, GameStaticData.MDCounterAttackUnits> retVal = new GameStaticData.MDCollection<GameStaticData.EUnitType, GameStaticData.MDCounterAttackUnits>();
					int count = reader.ReadInt32();
					for (int i = 0; i < count; i++)
					{
						GameStaticData.MDCounterAttackUnits item = LoadMDCounterAttackUnits(reader, references);
						retVal.Add(item);
					}
					return retVal;
            }
        }
        /// <summary>
        /// Reads a collection of MDUnit records, using the same tag, count and item layout.
        /// </summary>
        private static GameStaticData.MDCollection<GameStaticData.EUnitType, GameStaticData.MDUnit> LoadMDCollection_2_EUnitType_MDUnit(System.IO.BinaryReader reader, object[] references) 
        {
            switch (reader.ReadByte())
            {
				case 0:
					return null;
				case 1:
					return (GameStaticData.MDCollection<GameStaticData.EUnitType, GameStaticData.MDUnit>)references[reader.ReadInt32()];
				default:
					GameStaticData.MDCollection<GameStaticData.EUnitType, GameStaticData.MDUnit> retVal = new GameStaticData.MDCollection<GameStaticData.EUnitType, GameStaticData.MDUnit>();
					int count = reader.ReadInt32();
					for (int i = 0; i < count; i++)
					{
						GameStaticData.MDUnit item = LoadMDUnit(reader, references);
						retVal.Add(item);
					}
					return retVal;
            }
        }
        /// <summary>
        /// Reads a collection of MDUnitPlacement records, using the same tag, count and item
        /// layout.
        /// </summary>
        private static GameStaticData.MDCollection<GameStaticData.EUnitType, GameStaticData.MDUnitPlacement> LoadMDCollection_2_EUnitType_MDUnitPlacement(System.IO.BinaryReader reader, object[] references) 
        {
            switch (reader.ReadByte())
            {
				case 0:
					return null;
				case 1:
					return (GameStaticData.MDCollection<GameStaticData.EUnitType, GameStaticData.MDUnitPlacement>)references[reader.ReadInt32()];
				default:
					GameStaticData.MDCollection<GameStaticData.EUnitType, GameStaticData.MDUnitPlacement> retVal = new GameStaticData.MDCollection<GameStaticData.EUnitType, GameStaticData.MDUnitPlacement>();
					int count = reader.ReadInt32();
					for (int i = 0; i < count; i++)
					{
						GameStaticData.MDUnitPlacement item = LoadMDUnitPlacement(reader, references);
						retVal.Add(item);
					}
					return retVal;
            }
        }
        /// <summary>
        /// Reads a collection of MDUnitTypeDamage records, using the same tag, count and item
        /// layout.
        /// </summary>
        private static GameStaticData.MDCollection<GameStaticData.EUnitType, GameStaticData.MDUnitTypeDamage> LoadMDCollection_2_EUnitType_MDUnitTypeDamage(System.IO.BinaryReader reader, object[] references) 
        {
            switch (reader.ReadByte())
            {
				case 0:
					return null;
				case 1:
					return (GameStaticData.MDCollection<GameStaticData.EUnitType, GameStaticData.MDUnitTypeDamage>)references[reader.ReadInt32()];
				default:
					GameStaticData.MDCollection<GameStaticData.EUnitType, GameStaticData.MDUnitTypeDamage> retVal = new GameStaticData.MDCollection<GameStaticData.EUnitType, GameStaticData.MDUnitTypeDamage>();
					int count = reader.ReadInt32();
					for (int i = 0; i < count; i++)
					{
						GameStaticData.MDUnitTypeDamage item = LoadMDUnitTypeDamage(reader, references);
						retVal.Add(item);
					}
					return retVal;
            }
        }
        /// <summary>
        /// Reads the collection of MDTimeExchange records used by LoadMDExchange. The double key
        /// type has no effect on the stream, because only the items are read.
        /// </summary>
        private static GameStaticData.MDCollection<double, GameStaticData.MDTimeExchange> LoadMDCollection_2_Double_MDTimeExchange(System.IO.BinaryReader reader, object[] references) 
        {
            switch (reader.ReadByte())
            {
				case 0:
					return null;
				case 1:
					return (GameStaticData.MDCollection<double, GameStaticData.MDTimeExchange>)references[reader.ReadInt32()];
				default:
					GameStaticData.MDCollection<double, GameStaticData.MDTimeExchange> retVal = new GameStaticData.MDCollection<double, GameStaticData.MDTimeExchange>();
					int count = reader.ReadInt32();
					for (int i = 0; i < count; i++)
					{
						GameStaticData.MDTimeExchange item = LoadMDTimeExchange(reader, references);
						retVal.Add(item);
					}
					return retVal;
            }
        }
        /// <summary>
        /// Reads a collection of MDLevelExchangeRate records. Its int key is never read from the
        /// stream.
        /// </summary>
        private static GameStaticData.MDCollection<int, GameStaticData.MDLevelExchangeRate> LoadMDCollection_2_Int32_MDLevelExchangeRate(System.IO.BinaryReader reader, object[] references) 
        {
            switch (reader.ReadByte())
            {
				case 0:
					return null;
				case 1:
					return (GameStaticData.MDCollection<int, GameStaticData.MDLevelExchangeRate>)references[reader.ReadInt32()];
				default:
					GameStaticData.MDCollection<int, GameStaticData.MDLevelExchangeRate> retVal = new GameStaticData.MDCollection<int, GameStaticData.MDLevelExchangeRate>();
					int count = reader.ReadInt32();
					for (int i = 0; i < count; i++)
					{
						GameStaticData.MDLevelExchangeRate item = LoadMDLevelExchangeRate(reader, references);
						retVal.Add(item);
					}
					return retVal;
            }
        }
        /// <summary>
        /// Reads a collection of MDServerRegion records, using the same tag, count and item layout.
        /// </summary>
        private static GameStaticData.MDCollection<int, GameStaticData.MDServerRegion> LoadMDCollection_2_Int32_MDServerRegion(System.IO.BinaryReader reader, object[] references) 
        {
            switch (reader.ReadByte())
            {
				case 0:
					return null;
				case 1:
					return (GameStaticData.MDCollection<int, GameStaticData.MDServerRegion>)references[reader.ReadInt32()];
				default:
					GameStaticData.MDCollection<int, GameStaticData.MDServerRegion> retVal = new GameStaticData.MDCollection<int, GameStaticData.MDServerRegion>();
					int count = reader.ReadInt32();
					for (int i = 0; i < count; i++)
					{
						GameStaticData.MDServerRegion item = LoadMDServerRegion(reader, references);
						retVal.Add(item);
					}
					return retVal;
            }
        }
        /// <summary>
        /// Reads a collection of MDLocalLocator records. Its string key is never read from the
        /// stream; only the items are.
        /// </summary>
        private static GameStaticData.MDCollection<string, GameStaticData.MDLocalLocator> LoadMDCollection_2_String_MDLocalLocator(System.IO.BinaryReader reader, object[] references) 
        {
            switch (reader.ReadByte())
            {
				case 0:
					return null;
				case 1:
					return (GameStaticData.MDCollection<string, GameStaticData.MDLocalLocator>)references[reader.ReadInt32()];
				default:
					GameStaticData.MDCollection<string, GameStaticData.MDLocalLocator> retVal = new GameStaticData.MDCollection<string, GameStaticData.MDLocalLocator>();
					int count = reader.ReadInt32();
					for (int i = 0; i < count; i++)
					{
						GameStaticData.MDLocalLocator item = LoadMDLocalLocator(reader, references);
						retVal.Add(item);
					}
					return retVal;
            }
        }
        /// <summary>
        /// Reads a collection of MDNPCBaseLayoutTranslation records, using the same tag, count and
        /// item layout.
        /// </summary>
        private static GameStaticData.MDCollection<string, GameStaticData.MDNPCBaseLayoutTranslation> LoadMDCollection_2_String_MDNPCBaseLayoutTranslation(System.IO.BinaryReader reader, object[] references) 
        {
            switch (reader.ReadByte())
            {
				case 0:
					return null;
				case 1:
					return (GameStaticData.MDCollection<string, GameStaticData.MDNPCBaseLayoutTranslation>)references[reader.ReadInt32()];
				default:
					GameStaticData.MDCollection<string, GameStaticData.MDNPCBaseLayoutTranslation> retVal = new GameStaticData.MDCollection<string, GameStaticData.MDNPCBaseLayoutTranslation>();
					int count = reader.ReadInt32();
					for (int i = 0; i < count; i++)
					{
						GameStaticData.MDNPCBaseLayoutTranslation item = LoadMDNPCBaseLayoutTranslation(reader, references);
						retVal.Add(item);
					}
					return retVal;
            }
        }
        /// <summary>
        /// Reads a collection of MDServerCountry records, using the same tag, count and item
        /// layout.
        /// </summary>
        private static GameStaticData.MDCollection<string, GameStaticData.MDServerCountry> LoadMDCollection_2_String_MDServerCountry(System.IO.BinaryReader reader, object[] references) 
        {
            switch (reader.ReadByte())
            {
				case 0:
					return null;
				case 1:
					return (GameStaticData.MDCollection<string, GameStaticData.MDServerCountry>)references[reader.ReadInt32()];
				default:
					GameStaticData.MDCollection<string, GameStaticData.MDServerCountry> retVal = new GameStaticData.MDCollection<string, GameStaticData.MDServerCountry>();
					int count = reader.ReadInt32();
					for (int i = 0; i < count; i++)
					{
						GameStaticData.MDServerCountry item = LoadMDServerCountry(reader, references);
						retVal.Add(item);
					}
					return retVal;
            }
        }
        /// <summary>
        /// Reads a colour table: 18 optional hex strings followed by 18 raw UInt32 colour values.
        /// </summary>
        private static GameStaticData.MDColors LoadMDColors(System.IO.BinaryReader reader, object[] references) 
        {
            switch (reader.ReadByte())
            {
				case 0:
					return null;
				case 1:
					return (GameStaticData.MDColors)references[reader.ReadInt32()];
				// For an inline record, the C# object initializer evaluates its assignments top to
				// bottom. The order of the property lines below therefore is the stream order, and
				// reordering them changes how the bytes are decoded.
				default:
					// Each optional string is a presence byte, 0 meaning null, followed by a
					// length-prefixed string when present. If all 18 strings are null they take
					// only 18 bytes. The 18 UInt32 values that follow always take 4 bytes each, a
					// fixed 72-byte tail.
					return new GameStaticData.MDColors()
					{ 
						OwnPlayerColorHex = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						OwnPlayerTextColorHex = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						OtherPlayerColorHex = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						OtherPlayerTextColorHex = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						OwnAllianceColorHex = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						OwnAllianceTextColorHex = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						OtherAllianceColorHex = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						OtherAllianceTextColorHex = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						AlliedAllianceColorHex = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						AlliedAllianceTextColorHex = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						NAPAllianceColorHex = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						NAPAllianceTextColorHex = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						EnemyAllianceColorHex = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						EnemyAllianceTextColorHex = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						NPCColorHex = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						NPCTextColorHex = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						OutsidePlayAreaColorHex = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						NewbieAreaColorHex = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						OwnPlayerColor = reader.ReadUInt32(), 
						OwnPlayerTextColor = reader.ReadUInt32(), 
						OtherPlayerColor = reader.ReadUInt32(), 
						OtherPlayerTextColor = reader.ReadUInt32(), 
						OwnAllianceColor = reader.ReadUInt32(), 
						OwnAllianceTextColor = reader.ReadUInt32(), 
						OtherAllianceColor = reader.ReadUInt32(), 
						OtherAllianceTextColor = reader.ReadUInt32(), 
						AlliedAllianceColor = reader.ReadUInt32(), 
						AlliedAllianceTextColor = reader.ReadUInt32(), 
						NAPAllianceColor = reader.ReadUInt32(), 
						NAPAllianceTextColor = reader.ReadUInt32(), 
						EnemyAllianceColor = reader.ReadUInt32(), 
						EnemyAllianceTextColor = reader.ReadUInt32(), 
						NPCColor = reader.ReadUInt32(), 
						NPCTextColor = reader.ReadUInt32(), 
						OutsidePlayAreaColor = reader.ReadUInt32(), 
						NewbieAreaColor = reader.ReadUInt32(), 
					};
            }
        }
        /// <summary>
        /// Reads the combat settings record. Its layout depends on a global version flag, because
        /// the old format is decoded elsewhere.
        /// </summary>
        private static GameStaticData.MDCombat LoadMDCombat(System.IO.BinaryReader reader, object[] references) 
        {
			// The flag is checked before any byte is consumed. LoadOldMDCombat therefore starts at
			// the tag byte and must read the whole record itself.
			if (Frontend.Version.UseOldVersion)
			{
				return LoadOldMDCombat(reader, references);
			}
			else
			{
				// In the current format the same tag scheme applies as in every other loader here.
				switch (reader.ReadByte())
				{
					case 0:
						return null;
					case 1:
						return (GameStaticData.MDCombat)references[reader.ReadInt32()];
					// After tag 2 or higher, the scalars run in initializer order with mixed
					// widths. There are fourteen Int32 values, then doubles, further Int32 values,
					// one Int64 (IntAllowedAimDeviation) and one Single (CombatEndTimeout). Added
					// up, that is 164 bytes before the first nested record, so changing any
					// field's read width shifts every field after it.
					default:
						// The last five fields are nested records, each with its own tag byte.
						// They are read in this order: an asset reference, a ruin collection keyed
						// by building shape, the effects record, a shape-effects collection and
						// the icons record.
						return new GameStaticData.MDCombat()
						{ 
							MaxIndividualUnitLevel = reader.ReadInt32(), 
							MaxUnitLevel = reader.ReadInt32(), 
							MaxTacticalWeaponLevel = reader.ReadInt32(), 
							MaxAttackDistanceRegion = reader.ReadInt32(), 
							PlayerAttackRangeNewbieArea = reader.ReadInt32(), 
							PlayerAttackTerritoryCheckRange = reader.ReadInt32(), 
							BossCampFollowPlayerCheckRange = reader.ReadInt32(), 
							BossCampFollowPlayerCooldownSecondsMin = reader.ReadInt32(), 
							BossCampFollowPlayerCooldownSecondsMax = reader.ReadInt32(), 
							BossCampSpawnDistance = reader.ReadInt32(), 
							BossCampSpawnDistanceRelocate = reader.ReadInt32(), 
							BossCampSearchRadius = reader.ReadInt32(), 
							BossCampSearchRadiusRelocate = reader.ReadInt32(), 
							BossCampSearchSamples = reader.ReadInt32(), 
							BossCampTerrotoryLevelDelta = reader.ReadDouble(), 
							StepsPerSecond = reader.ReadInt32(), 
							HpResolution = reader.ReadInt32(), 
							LevelIncreaseFactorHitpoints = reader.ReadDouble(), 
							LevelIncreaseFactorDamage = reader.ReadDouble(), 
							StandardDurationSeconds = reader.ReadInt32(), 
							AttackerDurationToleranceSeconds = reader.ReadInt32(), 
							SimulationDurationToleranceSeconds = reader.ReadInt32(), 
							AllowedAimDeviation = reader.ReadDouble(), 
							IntAllowedAimDeviation = reader.ReadInt64(), 
							MobileDefenseLookDownFields = reader.ReadDouble(), 
							IntMobileDefenseLookDownFields = reader.ReadInt32(), 
							PlayoutDurationStageTwo = reader.ReadInt32(), 
							MinSpawnDelay = reader.ReadInt32(), 
							EvacuationDuration = reader.ReadInt32(), 
							MaxUnitPlayoutOffset = reader.ReadDouble(), 
							PlayoutDurationTacticalWeapon = reader.ReadInt32(), 
							CombatEndTimeout = reader.ReadSingle(), 
							ItemPointsCommon = reader.ReadInt32(), 
							ItemPointsEpic = reader.ReadInt32(), 
							EvacuationTransporter = LoadMDAssetReference(reader, references), 
							Ruins = LoadMDCollection_2_EBuildingShape_MDCombatRuin(reader, references), 
							Effects = LoadMDCombatEffects(reader, references), 
							EffectsShape = LoadMDCollection_2_EBuildingShape_MDCombatShapeEffects(reader, references), 
							Icons = LoadMDCombatIcons(reader, references), 
						};
				}
			}
        }

        /// <summary>
        /// Reads combat effect names. It takes eight optional strings, then a string array, then
        /// one more optional string.
        /// </summary>
        private static GameStaticData.MDCombatEffects LoadMDCombatEffects(System.IO.BinaryReader reader, object[] references) 
        {
            switch (reader.ReadByte())
            {
				case 0:
					return null;
				case 1:
					return (GameStaticData.MDCombatEffects)references[reader.ReadInt32()];
				default:
					// ImpactExplosions comes from LoadStringArray between the optional strings.
					// RotorBanana is therefore read only after the whole array has been consumed.
					return new GameStaticData.MDCombatEffects()
					{ 
						PlayoutGround = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						PlayoutAir = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						Evacuation = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						Spawner = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						Dust = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						SteamrollLift = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						SteamrollDamage = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						Shockwave = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						ImpactExplosions = LoadStringArray(reader, references), 
						RotorBanana = reader.ReadByte() == 0 ? null : reader.ReadString(), 
					};
            }
        }
        /// <summary>
        /// Reads the combat icon names: exactly 26 optional strings, each a presence byte plus a
        /// string when present.
        /// </summary>
        private static GameStaticData.MDCombatIcons LoadMDCombatIcons(System.IO.BinaryReader reader, object[] references) 
        {
            switch (reader.ReadByte())
            {
				case 0:
					return null;
				case 1:
					return (GameStaticData.MDCombatIcons)references[reader.ReadInt32()];
				default:
					// When every icon is null, the record body is 26 zero bytes after its tag.
					// There are no counts or nested records in this layout.
					return new GameStaticData.MDCombatIcons()
					{ 
						TacticalWeaponResourceIcon = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						LineValid = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						LineValidEnd = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						LineInvalid = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						LineInvalidEnd = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						UnitValidCenter = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						UnitValidCirclePart = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						UnitValidArrow = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						LaneTop = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						LaneBottom = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						LaneMiddle = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						LaneHighlight = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						LaneHighlightArrow = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						LaneHighlightCross = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						TacticalWeaponAirstrike1 = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						TacticalWeaponAirstrike2 = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						TacticalWeaponAirstrike3 = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						TacticalWeaponMissile1 = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						TacticalWeaponMissile2 = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						TacticalWeaponHeal1 = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						TacticalWeaponHeal2 = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						TacticalWeaponHeal3 = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						TacticalWeaponEMP1 = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						TacticalWeaponEMP2 = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						TacticalWeaponEMP3 = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						TacticalWeaponEMP4 = reader.ReadByte() == 0 ? null : reader.ReadString(), 
					};
            }
        }
        /// <summary>
        /// Reads a ruin entry made of a nested asset reference, an optional decal string and a
        /// shape id.
        /// </summary>
        private static GameStaticData.MDCombatRuin LoadMDCombatRuin(System.IO.BinaryReader reader, object[] references) 
        {
            switch (reader.ReadByte())
            {
				case 0:
					return null;
				case 1:
					return (GameStaticData.MDCombatRuin)references[reader.ReadInt32()];
				default:
					// The Id is read as a single byte and cast through the EConstructionShape
					// alias, so only shape values 0 to 255 fit in the stream. A byte that matches
					// no named member still casts without error.
					return new GameStaticData.MDCombatRuin()
					{ 
						Asset = LoadMDAssetReferenceSimple(reader, references), 
						Decal = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						Id = (EConstructionShape)reader.ReadByte(), 
					};
            }
        }
        /// <summary>
        /// Reads the effects for one building shape: two optional strings, two string arrays and a
        /// one-byte shape id.
        /// </summary>
        private static GameStaticData.MDCombatShapeEffects LoadMDCombatShapeEffects(System.IO.BinaryReader reader, object[] references) 
        {
            switch (reader.ReadByte())
            {
				case 0:
					return null;
				case 1:
					return (GameStaticData.MDCombatShapeEffects)references[reader.ReadInt32()];
				default:
					// Both arrays are read in full before the Id byte. The id is therefore the
					// final byte of this record.
					return new GameStaticData.MDCombatShapeEffects()
					{ 
						Heal = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						EmpEffect = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						Explosions = LoadStringArray(reader, references), 
						ExplosionsLow = LoadStringArray(reader, references), 
						Id = (EConstructionShape)reader.ReadByte(), 
					};
            }
        }
        /// <summary>
        /// Reads commerce settings: an optional starter-pack id string, then two single-type
        /// collections, each read by its own loader with its own tag.
        /// </summary>
        private static GameStaticData.MDCommerce LoadMDCommerce(System.IO.BinaryReader reader, object[] references) 
        {
            switch (reader.ReadByte())
            {
				case 0:
					return null;
				case 1:
					return (GameStaticData.MDCommerce)references[reader.ReadInt32()];
				default:
					return new GameStaticData.MDCommerce()
					{ 
						StarterPackItemId = reader.ReadByte() == 0 ? null : reader.ReadString(), 
						ResourceBuildingStorageItems = LoadMDCollection_1_MDResourceBuildingStorageItem(reader, references), 
						ItemAdditionalBuilder = LoadMDCollection_1_MDItemAdditionalBuilder(reader, references), 
					};
            }
        }
        /// <summary>
        /// Reads one row of the conquered-time priority table. An inline row is the tag plus two
        /// doubles, 1 + 8 + 8 = 17 bytes.
        /// </summary>
        private static GameStaticData.MDConqueredTimePriorityItem LoadMDConqueredTimePriorityItem(System.IO.BinaryReader reader, object[] references) 
        {
            switch (reader.ReadByte())
            {
				case 0:
					return null;
				case 1:
					return (GameStaticData.MDConqueredTimePriorityItem)references[reader.ReadInt32()];
				default:
					return new GameStaticData.MDConqueredTimePriorityItem()
					{ 
						TimeMinutes = reader.ReadDouble(), 
						PriorityPercent = reader.ReadDouble(), 
					};
            }
        }
        /// <summary>
        /// Reads the counter-attack settings. A block of scalars comes first, then three list
        /// tables and a collection of army setups.
        /// </summary>
        private static GameStaticData.MDCounterAttack LoadMDCounterAttack(System.IO.BinaryReader reader, object[] references) 
        {
            switch (reader.ReadByte())
            {
				case 0:
					return null;
				case 1:
					return (GameStaticData.MDCounterAttack)references[reader.ReadInt32()];
				default:
					// The doubles and Int32 values alternate irregularly here, for example
					// RowDangerFactor (8 bytes) sitting between two Int32 fields. Each read must
					// keep the width the writer used.
					return new GameStaticData.MDCounterAttack()
					{ 
						AttackBaseChance = reader.ReadDouble(), 
						AttackChanceIncreasePerHour = reader.ReadDouble(), 
						InitialAttackChance = reader.ReadDouble(), 
						CounterAttackMaxAmountForInitialChance = reader.ReadInt32(), 
						AttackDelaySeconds = reader.ReadInt32(), 
						FirstUnitPlayoutDelaySteps = reader.ReadInt32(), 
						UnitPlayoutDelayStepsPerApOnGrid = reader.ReadInt32(), 
						TacticalWeaponPlayoutDelayMinSteps = reader.ReadInt32(), 
						TacticalWeaponPlayoutDelayMaxSteps = reader.ReadInt32(), 
						TacticalWeaponPlayoutAreaCap = reader.ReadInt32(), 
						RowDangerFactor = reader.ReadDouble(), 
						GuidedAttackPlayoutInterval = reader.ReadInt32(), 
						LowAllianceMemberModifier = reader.ReadInt32(), 
						FirstAttackLevelIncrease = reader.ReadDouble(), 
						ConsecutiveAttackLevelIncrease = reader.ReadDouble(), 
						CounterAttacksPerHourTable = LoadList_1_MDCounterAttacksPerHourItem(reader, references), 
						ConqueredTimePriorityTable = LoadList_1_MDConqueredTimePriorityItem(reader, references), 
						FortsPerPlayerPriorityTable = LoadList_1_MDFortsPerPlayerPriorityItem(reader, references), 
						ArmySetups = LoadMDCollection_1_MDCounterAttackArmySetupItem(reader, references), 
					};
            }
        }
        /// <summary>
        /// Reads one army setup. Its Variations list comes before its Id and IdString, unlike the
        /// decoration records, where the Id follows the other fields.
        /// </summary>
        private static GameStaticData.MDCounterAttackArmySetupItem LoadMDCounterAttackArmySetupItem(System.IO.BinaryReader reader, object[] references) 
        {
            switch (reader.ReadByte())
            {
				case 0:
					return null;
				case 1:
					return (GameStaticData.MDCounterAttackArmySetupItem)references[reader.ReadInt32()];
				default:
					return new GameStaticData.MDCounterAttackArmySetupItem()
					{ 
						Variations = LoadList_1_MDCounterAttackArmyVariation(reader, references), 
						Id = reader.ReadInt32(), 
						IdString = reader.ReadByte() == 0 ? null : reader.ReadString(), 
					};
            }
        }
        /// <summary>
        /// Reads one army variation: an Int32 weight, a 2-byte CommandPoints value, a unit
        /// collection and a list of tactical weapons.
        /// </summary>
        private static GameStaticData.MDCounterAttackArmyVariation LoadMDCounterAttackArmyVariation(System.IO.BinaryReader reader, object[] references) 
        {
            switch (reader.ReadByte())
            {
				case 0:
					return null;
				case 1:
					return (GameStaticData.MDCounterAttackArmyVariation)references[reader.ReadInt32()];
				default:
					// CommandPoints is an Int16, so only values from -32768 to 32767 can come from
					// the stream.
					return new GameStaticData.MDCounterAttackArmyVariation()
					{ 
						VariationWeight = reader.ReadInt32(), 
						CommandPoints = reader.ReadInt16(), 
						Units = LoadMDCollection_2_EUnitType_MDCounterAttackUnits(reader, references), 
						AvailableTacticalWeapons = LoadList_1_ETacticalWeapon(reader, references), 
					};
            }
        }
        /// <summary>
        /// Reads one row of the attacks-per-hour table. An inline row is 1 + 8 + 4 = 13 bytes: a
        /// tag, a double ratio and an Int32 amount.
        /// </summary>
        private static GameStaticData.MDCounterAttacksPerHourItem LoadMDCounterAttacksPerHourItem(System.IO.BinaryReader reader, object[] references) 
        {
            switch (reader.ReadByte())
            {
				case 0:
					return null;
				case 1:
					return (GameStaticData.MDCounterAttacksPerHourItem)references[reader.ReadInt32()];
				default:
					return new GameStaticData.MDCounterAttacksPerHourItem()
					{ 
						NPCControlRatio = reader.ReadDouble(), 
						AttackAmount = reader.ReadInt32(), 
					};
            }
        }
        /// <summary>
        /// Reads one counter-attack unit entry, which is a chance value and a unit type id.
        /// </summary>
        private static GameStaticData.MDCounterAttackUnits LoadMDCounterAttackUnits(System.IO.BinaryReader reader, object[] references) 
        {
            switch (reader.ReadByte())
            {
				case 0:
					return null;
				case 1:
					return (GameStaticData.MDCounterAttackUnits)references[reader.ReadInt32()];
				default:
					// The unit type is read as an Int16 and cast to EUnitType. An inline record is
					// therefore 1 + 8 + 2 = 11 bytes.
					return new GameStaticData.MDCounterAttackUnits()
					{ 
						LevelIncreaseChance = reader.ReadDouble(), 
						Id = (GameStaticData.EUnitType)reader.ReadInt16(), 
					};
            }
        }
        /// <summary>
        /// Reads a decoration object: an Int32 decoration type cast to EDecorationType, a nested
        /// mesh asset reference, an Int32 Id and an optional IdString.
        /// </summary>
        private static GameStaticData.MDDecorationObject LoadMDDecorationObject(System.IO.BinaryReader reader, object[] references) 
        {
            switch (reader.ReadByte())
            {
				case 0:
					return null;
				case 1:
					return (GameStaticData.MDDecorationObject)references[reader.ReadInt32()];
				default:
					return new GameStaticData.MDDecorationObject()
					{ 
						DecorationType = (GameStaticData.EDecorationType)reader.ReadInt32(), 
						Mesh = LoadMDAssetReference(reader, references), 
						Id = reader.ReadInt32(), 
						IdString = reader.ReadByte() == 0 ? null : reader.ReadString(), 
					};
            }
        }
        /// <summary>
        /// Reads the defense-boost settings, a fixed-size record with no strings or nested records.
        /// </summary>
        private static GameStaticData.MDDefenseBoostValues LoadMDDefenseBoostValues(System.IO.BinaryReader reader, object[] references) 
        {
            switch (reader.ReadByte())
            {
				case 0:
					return null;
				case 1:
					return (GameStaticData.MDDefenseBoostValues)references[reader.ReadInt32()];
				default:
					// There are five OwnedFieldsLimitPercent/SegmentBaseValuePercent pairs, plus a
					// sixth segment value with no limit partner. With the three leading Int32
					// fields and two leading doubles, the body is 28 + 88 = 116 bytes after the
					// tag.
					return new GameStaticData.MDDefenseBoostValues()
					{ 
						RangeMax = reader.ReadDouble(), 
						ConquerBonusPercent = reader.ReadInt32(), 
						SpawnCampThresholdPercent = reader.ReadDouble(), 
						DeclineIntervalSeconds = reader.ReadInt32(), 
						DeclinePercent = reader.ReadInt32(), 
						OwnedFieldsLimitPercent1 = reader.ReadDouble(), 
						SegmentBaseValuePercent1 = reader.ReadDouble(), 
						OwnedFieldsLimitPercent2 = reader.ReadDouble(), 
						SegmentBaseValuePercent2 = reader.ReadDouble(), 
						OwnedFieldsLimitPercent3 = reader.ReadDouble(), 
						SegmentBaseValuePercent3 = reader.ReadDouble(), 
						OwnedFieldsLimitPercent4 = reader.ReadDouble(), 
						SegmentBaseValuePercent4 = reader.ReadDouble(), 
						OwnedFieldsLimitPercent5 = reader.ReadDouble(), 
						SegmentBaseValuePercent5 = reader.ReadDouble(), 
						SegmentBaseValuePercent6 = reader.ReadDouble(), 
					};
            }
        }
        /// <summary>
        /// Reads the exchange settings. A resource-exchange list comes first, then five Int64
        /// free-time values taking 40 bytes, then a time-exchange collection.
        /// </summary>
        private static GameStaticData.MDExchange LoadMDExchange(System.IO.BinaryReader reader, object[] references) 
        {
            switch (reader.ReadByte())
            {
				case 0:
					return null;
				case 1:
					return (GameStaticData.MDExchange)references[reader.ReadInt32()];
				default:
					return new GameStaticData.MDExchange()
					{ 
						ResourceExchanges = LoadList_1_MDResourceExchange(reader, references), 
						FreeTimeConstruction = reader.ReadInt64(), 
						FreeTimeResearch = reader.ReadInt64(), 
						FreeTimeCommandPoints = reader.ReadInt64(), 
						FreeTimeSupportPoints = reader.ReadInt64(), 
						FreeTimeSupportFuelRodBurn = reader.ReadInt64(), 
						TimeExchanges = LoadMDCollection_2_Double_MDTimeExchange(reader, references), 
					};
            }
        }
        /// <summary>
        /// Reads one row of the forts-per-player priority table. An inline row is a tag plus two
        /// doubles, 17 bytes, the same layout as the conquered-time row.
        /// </summary>
        private static GameStaticData.MDFortsPerPlayerPriorityItem LoadMDFortsPerPlayerPriorityItem(System.IO.BinaryReader reader, object[] references) 
        {
            switch (reader.ReadByte())
            {
				case 0:
					return null;
				case 1:
					return (GameStaticData.MDFortsPerPlayerPriorityItem)references[reader.ReadInt32()];
				default:
					return new GameStaticData.MDFortsPerPlayerPriorityItem()
					{ 
						AmountPerPlayer = reader.ReadDouble(), 
						PriorityPercent = reader.ReadDouble(), 
					};
            }
        }
    }
