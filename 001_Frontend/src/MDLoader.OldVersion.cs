public static partial class MDLoader {
  /// <summary>
  /// Reads one MDCombat record from a tagged stream: a leading tag byte picks between null, a
  /// shared instance taken from references, or a record stored inline. The inline layout is
  /// positional, so the field order and read widths below must match the writer byte for byte. One
  /// wrong width shifts every later field. This method only reads from references and never stores
  /// into it.
  /// </summary>
  private static GameStaticData.MDCombat LoadOldMDCombat(System.IO.BinaryReader reader, object[] references) {
	// The tag byte is consumed before anything else. Only 0 and 1 are special, so every tag from 2
	// to 255 selects the inline body.
	switch (reader.ReadByte()) {
		case 0: {
			// Tag 0 means no record. Only the tag byte itself is consumed, so the caller's next
			// read starts right after it.
			return null;
		}
		case 1: {
			// Tag 1 is followed by a four-byte index into references. An index outside the array
			// throws IndexOutOfRangeException, and a non-null entry of another type throws
			// InvalidCastException. The result is the object held in the array, so every holder of
			// that index shares one instance and sees any change made to it. In all, a tag-1
			// record takes five bytes of the stream.
			return (GameStaticData.MDCombat)references[reader.ReadInt32()];
		}
		default: {
			// C# runs object-initializer assignments in the order written, which is what makes
			// this list the wire order. The 32 scalar fields take 156 bytes after the tag: 24
			// Int32 values (96), six doubles (48), one Int64 (8) and one Single (4). So
			// EvacuationTransporter starts 157 bytes into the record, and the five nested readers
			// after it consume variable lengths. Similar-looking pairs differ in width:
			// IntAllowedAimDeviation is an Int64 while IntMobileDefenseLookDownFields is an Int32.
			GameStaticData.MDCombat combat = new GameStaticData.MDCombat() {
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
				BossCampSearchRadius = reader.ReadInt32(),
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
				EvacuationTransporter = MDLoader.LoadMDAssetReference(reader, references),
				Ruins = MDLoader.LoadMDCollection_2_EBuildingShape_MDCombatRuin(reader, references),
				Effects = MDLoader.LoadMDCombatEffects(reader, references),
				EffectsShape = MDLoader.LoadMDCollection_2_EBuildingShape_MDCombatShapeEffects(reader, references),
				Icons = MDLoader.LoadMDCombatIcons(reader, references)
			};
			// If a nested reader throws, for example EndOfStreamException when the data ends
			// early, no partial record is returned, and the bytes already consumed are not
			// rewound.
			return combat;
		}
	}
  }
  /// <summary>
  /// Reads one MDGlobals record with the same tag scheme as LoadOldMDCombat. The large inline block
  /// must match the writer field for field.
  /// </summary>
  private static GameStaticData.MDGlobals LoadMDGlobals_FrontendCommon_V88(System.IO.BinaryReader reader, object[] references) {
	switch (reader.ReadByte()) {
		case 0: {
			return null;
		}
		case 1: {
			return (GameStaticData.MDGlobals)references[reader.ReadInt32()];
		}
		default: {
			// The first 70 fields are fixed width: 42 Int32 values and 28 doubles, 392 bytes in
			// all, read top to bottom. Next comes ScanItemCampsNormalDailyResetTime, the only
			// optional string. It has a presence byte: 0 gives null in one byte, while any other
			// value is followed by a length-prefixed string, so with a UTF-8 reader the bytes 01
			// 03 'a' 'b' 'c' give "abc" in five bytes. Four Int32 values (16 bytes) and eight
			// nested readers follow.
			GameStaticData.MDGlobals globals = new GameStaticData.MDGlobals() {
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
				ScanItemCampsNormalDailyResetTime = (reader.ReadByte() == 0 ? null : reader.ReadString()),
				ScanItemCampsNormalPerUseDelaySeconds = reader.ReadInt32(),
				ScanItemCampsNormalFreeAmountPerIntervall = reader.ReadInt32(),
				ScanItemCampsAdvancedFreeUseDelaySeconds = reader.ReadInt32(),
				ScanItemCampsExpertFreeUseDelaySeconds = reader.ReadInt32(),
				ClientLanguages = MDLoader.LoadList_1_MDClientLanguage(reader, references),
				ServerLanguages = MDLoader.LoadList_1_MDServerLanguage(reader, references),
				ServerRegions = MDLoader.LoadMDCollection_2_Int32_MDServerRegion(reader, references),
				ServerCountries = MDLoader.LoadMDCollection_2_String_MDServerCountry(reader, references),
				ScanSettings = MDLoader.LoadMDCollection_2_EScanSetting_MDScanSetting(reader, references),
				RateMyAppFuelRodTriggerCounts = MDLoader.LoadList_1_MDRateMyAppFuelRodTrigger(reader, references),
				Math = MDLoader.LoadMDMathValues(reader, references),
				DefenseBoostValues = MDLoader.LoadMDDefenseBoostValues(reader, references)
			};
			// Each inline read builds a new MDGlobals. Two inline occurrences of identical data
			// therefore give two distinct objects, while two tag-1 entries with the same index
			// give the same object.
			return globals;
		}
	}
  }
  /// <summary>
  /// Reads the root MDMain record. After the tag byte, the inline body consists only of 33 nested
  /// readers called in the order written, so the record has no fixed-size part. Each reader must
  /// consume exactly its own bytes, or all following sections misalign. The same references array
  /// is passed to every section, so a tag-1 entry in any section returns an object held in that
  /// array.
  /// </summary>
  private static GameStaticData.MDMain LoadMDMain_OldBinaryFormat(System.IO.BinaryReader reader, object[] references) {
	switch (reader.ReadByte()) {
		case 0: {
			return null;
		}
		case 1: {
			// A tag-1 root returns the array entry as it is. None of the 33 sections below are
			// read, and the stream advances only five bytes.
			return (GameStaticData.MDMain)references[reader.ReadInt32()];
		}
		default: {
			// Combat and Globals are read through LoadMDCombat and LoadMDGlobals, not through
			// LoadOldMDCombat or LoadMDGlobals_FrontendCommon_V88 from this class, so editing
			// those two methods does not change how this record is read. Reordering any line here
			// changes the expected layout, because the initializers run top to bottom.
			GameStaticData.MDMain main = new GameStaticData.MDMain() {
				BuildingLevelInformationSets = MDLoader.LoadMDCollection_1_MDBuildingLevelInformationSet(reader, references),
				UnitLevelInformationSets = MDLoader.LoadMDCollection_1_MDUnitLevelInformationSet(reader, references),
				TacticalWeaponLevelInformationSets = MDLoader.LoadMDCollection_1_MDTacticalWeaponLevelInformationSet(reader, references),
				Combat = MDLoader.LoadMDCombat(reader, references),
				Units = MDLoader.LoadMDCollection_2_EUnitType_MDUnit(reader, references),
				TacticalWeapons = MDLoader.LoadMDCollection_2_ETacticalWeapon_MDTacticalWeapon(reader, references),
				Buildings = MDLoader.LoadMDCollection_1_MDBuilding(reader, references),
				AllianceRoles = MDLoader.LoadMDCollection_2_EAllianceRole_MDAllianceRole(reader, references),
				Globals = MDLoader.LoadMDGlobals(reader, references),
				Region = MDLoader.LoadMDRegion(reader, references),
				Base = MDLoader.LoadMDBase(reader, references),
				FTUE = MDLoader.LoadMDFTUE(reader, references),
				PointsOfInterestsStatic = MDLoader.LoadMDCollection_1_MDPointOfInterest(reader, references),
				PointsOfInterestsAdminStatic = MDLoader.LoadMDCollection_1_MDPointOfInterestAdmin(reader, references),
				PointOfInterestTypes = MDLoader.LoadMDCollection_2_EPointOfInterestType_MDPointOfInterestTypeData(reader, references),
				UnitBlockingDefinitions = MDLoader.LoadMDCollection_1_MDUnitBlockingDefinition(reader, references),
				Commerce = MDLoader.LoadMDCommerce(reader, references),
				NPCBaseData = MDLoader.LoadMDNPCBase(reader, references),
				NPCBaseLayouts = MDLoader.LoadMDCollection_2_ENPCBaseLayout_MDNPCBaseLayout(reader, references),
				NPCBaseLayoutTranslations = MDLoader.LoadMDCollection_2_String_MDNPCBaseLayoutTranslation(reader, references),
				PlayerTechLevels = MDLoader.LoadMDCollection_1_MDPlayerTechLevel(reader, references),
				CounterAttack = MDLoader.LoadMDCounterAttack(reader, references),
				Items = MDLoader.LoadMDCollection_1_MDItem(reader, references),
				BossData = MDLoader.LoadMDCollection_1_MDBossTableData(reader, references),
				StoryEvents = MDLoader.LoadMDCollection_1_MDStoryEvent(reader, references),
				NewsRooms = MDLoader.LoadMDCollection_2_ENewsroom_MDNewsRoom(reader, references),
				Achievements = MDLoader.LoadMDCollection_2_EAchievement_MDAchievement(reader, references),
				GuidedAchievements = MDLoader.LoadMDCollection_2_EAchievement_MDGuidedAchievement(reader, references),
				Exchange = MDLoader.LoadMDExchange(reader, references),
				Colors = MDLoader.LoadMDColors(reader, references),
				UnitFormations = MDLoader.LoadMDCollection_2_EUnitFormationType_MDUnitFormation(reader, references),
				SuperWeapons = MDLoader.LoadMDCollection_2_ESuperWeaponType_MDSuperWeapon(reader, references),
				ResourceTypes = MDLoader.LoadMDCollection_2_EResourceType_MDResourceType(reader, references)
			};
			return main;
		}
	}
  }
  /// <summary>
  /// Reads one MDPlayerTechLevel behind the usual tag byte. The inline body has an Int64, eleven
  /// doubles and an Int32, which is 100 fixed bytes, followed by IdString behind its presence byte.
  /// Id sits after the costs and ranges, at body offsets 96 through 99, not at the start.
  /// </summary>
  private static GameStaticData.MDPlayerTechLevel LoadMDPlayerTechLevelLegacy(System.IO.BinaryReader reader, object[] references) {
	switch (reader.ReadByte()) {
		case 0: {
			return null;
		}
		case 1: {
			return (GameStaticData.MDPlayerTechLevel)references[reader.ReadInt32()];
		}
		default: {
			GameStaticData.MDPlayerTechLevel playerTechLevel = new GameStaticData.MDPlayerTechLevel() {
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
				Id = reader.ReadInt32(),
				IdString = (reader.ReadByte() == 0 ? null : reader.ReadString())
			};
			// With IdString null, the whole inline record is 102 bytes: the tag, 100 fixed bytes
			// and a zero flag. The writer must emit the numeric Id before the optional string.
			return playerTechLevel;
		}
	}
  }
  /// <summary>
  /// Reads one MDResourceExchange: two Int32 values cast to EExchangeType, then a keyed Rates
  /// collection. A C# enum cast does not check the value, so a number with no named member is kept
  /// rather than rejected. With an inline tag, From starts one byte in, To five bytes in, and Rates
  /// at byte nine.
  /// </summary>
  private static GameStaticData.MDResourceExchange LoadMDResourceExchangeLegacy(System.IO.BinaryReader reader, object[] references) {
	switch (reader.ReadByte()) {
		case 0: {
			return null;
		}
		case 1: {
			// The tag-1 path skips From, To and Rates entirely and consumes only the tag and the
			// four-byte index.
			return (GameStaticData.MDResourceExchange)references[reader.ReadInt32()];
		}
		default: {
			GameStaticData.MDResourceExchange resourceExchange = new GameStaticData.MDResourceExchange() {
				From = (GameStaticData.EExchangeType)reader.ReadInt32(),
				To = (GameStaticData.EExchangeType)reader.ReadInt32(),
				Rates = MDLoader.LoadMDCollection_2_Int32_MDLevelExchangeRate(reader, references)
			};
			return resourceExchange;
		}
	}
  }
  /// <summary>
  /// Reads one MDResourceType: four optional strings, each behind its own presence byte, then Id
  /// from a single byte. Because Id is one byte, only values 0 through 255 can be carried, and like
  /// any enum cast it is not checked against named members.
  /// </summary>
  private static GameStaticData.MDResourceType LoadMDResourceTypeLegacy(System.IO.BinaryReader reader, object[] references) {
	switch (reader.ReadByte()) {
		case 0: {
			return null;
		}
		case 1: {
			return (GameStaticData.MDResourceType)references[reader.ReadInt32()];
		}
		default: {
			GameStaticData.MDResourceType resourceType = new GameStaticData.MDResourceType() {
				DisplayName = (reader.ReadByte() == 0 ? null : reader.ReadString()),
				Description = (reader.ReadByte() == 0 ? null : reader.ReadString()),
				Icon = (reader.ReadByte() == 0 ? null : reader.ReadString()),
				IconSmall = (reader.ReadByte() == 0 ? null : reader.ReadString()),
				Id = (GameStaticData.EResourceType)reader.ReadByte()
			};
			// Id comes after the four strings, so its offset depends on their lengths. With all
			// four strings null, the record is six bytes: the tag, four zero flags and the Id
			// byte.
			return resourceType;
		}
	}
  }
  /// <summary>
  /// Reads a list whose elements can be any of 34 condition types. After the tag byte come a
  /// four-byte count and then, for each element, a type-name string followed by that type's own
  /// bytes. The name selects the element reader, so the name must precede the payload.
  /// </summary>
  private static System.Collections.Generic.List<GameStaticData.MDAchievementCondition> LoadList_1_MDAchievementCondition_old(System.IO.BinaryReader reader, object[] references) {
	switch (reader.ReadByte()) {
		case 0: {
			return null;
		}
		case 1: {
			return (System.Collections.Generic.List<GameStaticData.MDAchievementCondition>)references[reader.ReadInt32()];
		}
		default: {
			System.Collections.Generic.List<GameStaticData.MDAchievementCondition> list = new System.Collections.Generic.List<GameStaticData.MDAchievementCondition>();
			int count;
			// The loop counts down from the stored count, so a count of zero or a negative count
			// gives an empty list, not null. There is no upper bound: a count larger than the data
			// keeps reading until BinaryReader fails, typically with EndOfStreamException.
			for (count = reader.ReadInt32(); count > 0; count--) {
				GameStaticData.MDAchievementCondition achievementCondition = null;
				// The type name is a length-prefixed string matched against the full names below.
				// A C# string switch compares ordinally, so the casing and namespace must match
				// exactly. For example, "GameStaticData.MDAchievementConditionMoveFields" sends
				// the following bytes to LoadMDAchievementConditionMoveFields.
				string str = reader.ReadString();
				switch (str) {
					case "GameStaticData.MDAchievementConditionFortsOwned": {
						achievementCondition = MDLoader.LoadMDAchievementConditionFortsOwned(reader, references);
						break;
					}
					case "GameStaticData.MDAchievementConditionFTUEProgress": {
						achievementCondition = MDLoader.LoadMDAchievementConditionFTUEProgress(reader, references);
						break;
					}
					case "GameStaticData.MDAchievementConditionPlayerHasItem": {
						achievementCondition = MDLoader.LoadMDAchievementConditionPlayerHasItem(reader, references);
						break;
					}
					case "GameStaticData.MDAchievementConditionDistanceFromWashington": {
						achievementCondition = MDLoader.LoadMDAchievementConditionDistanceFromWashington(reader, references);
						break;
					}
					case "GameStaticData.MDAchievementConditionBossCampsDestroyed": {
						achievementCondition = MDLoader.LoadMDAchievementConditionBossCampsDestroyed(reader, references);
						break;
					}
					case "GameStaticData.MDAchievementConditionFuelRodPlundered": {
						achievementCondition = MDLoader.LoadMDAchievementConditionFuelRodPlundered(reader, references);
						break;
					}
					case "GameStaticData.MDAchievementConditionTutorialFuelRodInUse": {
						achievementCondition = MDLoader.LoadMDAchievementConditionTutorialFuelRodInUse(reader, references);
						break;
					}
					case "GameStaticData.MDAchievementConditionTutorialBuildingUpgradeAvailable": {
						achievementCondition = MDLoader.LoadMDAchievementConditionTutorialBuildingUpgradeAvailable(reader, references);
						break;
					}
					case "GameStaticData.MDAchievementConditionTutorialResearchUpgradeAvailable": {
						achievementCondition = MDLoader.LoadMDAchievementConditionTutorialResearchUpgradeAvailable(reader, references);
						break;
					}
					case "GameStaticData.MDAchievementConditionTutorialFullResource": {
						achievementCondition = MDLoader.LoadMDAchievementConditionTutorialFullResource(reader, references);
						break;
					}
					case "GameStaticData.MDAchievementConditionResourceStored": {
						achievementCondition = MDLoader.LoadMDAchievementConditionResourceStored(reader, references);
						break;
					}
					case "GameStaticData.MDAchievementConditionSentSupportPoints": {
						achievementCondition = MDLoader.LoadMDAchievementConditionSentSupportPoints(reader, references);
						break;
					}
					case "GameStaticData.MDAchievementConditionTutorialHaveSelfSupport": {
						achievementCondition = MDLoader.LoadMDAchievementConditionTutorialHaveSelfSupport(reader, references);
						break;
					}
					case "GameStaticData.MDAchievementConditionCounterAttackAmount": {
						achievementCondition = MDLoader.LoadMDAchievementConditionCounterAttackAmount(reader, references);
						break;
					}
					case "GameStaticData.MDAchievementConditionCounterAttackDefendedAmount": {
						achievementCondition = MDLoader.LoadMDAchievementConditionCounterAttackDefendedAmount(reader, references);
						break;
					}
					case "GameStaticData.MDAchievementConditionCounterAttackGhostedAmount": {
						achievementCondition = MDLoader.LoadMDAchievementConditionCounterAttackGhostedAmount(reader, references);
						break;
					}
					case "GameStaticData.MDAchievementConditionTutorialDefenseAmount": {
						achievementCondition = MDLoader.LoadMDAchievementConditionTutorialDefenseAmount(reader, references);
						break;
					}
					case "GameStaticData.MDAchievementConditionTutorialBaseOnOwnTerritory": {
						achievementCondition = MDLoader.LoadMDAchievementConditionTutorialBaseOnOwnTerritory(reader, references);
						break;
					}
					case "GameStaticData.MDAchievementConditionMoveFields": {
						achievementCondition = MDLoader.LoadMDAchievementConditionMoveFields(reader, references);
						break;
					}
					case "GameStaticData.MDAchievementConditionItemCampsDestroyed": {
						achievementCondition = MDLoader.LoadMDAchievementConditionItemCampsDestroyed(reader, references);
						break;
					}
					case "GameStaticData.MDAchievementConditionPlayerBasesDestroyed": {
						achievementCondition = MDLoader.LoadMDAchievementConditionPlayerBasesDestroyed(reader, references);
						break;
					}
					case "GameStaticData.MDAchievementConditionBuildingAmount": {
						achievementCondition = MDLoader.LoadMDAchievementConditionBuildingAmount(reader, references);
						break;
					}
					case "GameStaticData.MDAchievementConditionMultipleBuildingsAmount": {
						achievementCondition = MDLoader.LoadMDAchievementConditionMultipleBuildingsAmount(reader, references);
						break;
					}
					case "GameStaticData.MDAchievementConditionTechLevel": {
						achievementCondition = MDLoader.LoadMDAchievementConditionTechLevel(reader, references);
						break;
					}
					case "GameStaticData.MDAchievementConditionAchievementState": {
						achievementCondition = MDLoader.LoadMDAchievementConditionAchievementState(reader, references);
						break;
					}
					case "GameStaticData.MDAchievementConditionResourcePlundered": {
						achievementCondition = MDLoader.LoadMDAchievementConditionResourcePlundered(reader, references);
						break;
					}
					case "GameStaticData.MDAchievementConditionUpgradeLevel": {
						achievementCondition = MDLoader.LoadMDAchievementConditionUpgradeLevel(reader, references);
						break;
					}
					case "GameStaticData.MDAchievementConditionNpcDestroyed": {
						achievementCondition = MDLoader.LoadMDAchievementConditionNpcDestroyed(reader, references);
						break;
					}
					case "GameStaticData.MDAchievementConditionNpcConquered": {
						achievementCondition = MDLoader.LoadMDAchievementConditionNpcConquered(reader, references);
						break;
					}
					case "GameStaticData.MDAchievementConditionBaseMoved": {
						achievementCondition = MDLoader.LoadMDAchievementConditionBaseMoved(reader, references);
						break;
					}
					case "GameStaticData.MDAchievementConditionTacticalWeaponUsed": {
						achievementCondition = MDLoader.LoadMDAchievementConditionTacticalWeaponUsed(reader, references);
						break;
					}
					case "GameStaticData.MDAchievementConditionAllianceJoined": {
						achievementCondition = MDLoader.LoadMDAchievementConditionAllianceJoined(reader, references);
						break;
					}
					case "GameStaticData.MDAchievementConditionFuelRodUsed": {
						achievementCondition = MDLoader.LoadMDAchievementConditionFuelRodUsed(reader, references);
						break;
					}
					case "GameStaticData.MDAchievementConditionDistanceMovedToWashington": {
						achievementCondition = MDLoader.LoadMDAchievementConditionDistanceMovedToWashington(reader, references);
						break;
					}
					default: {
						// An unknown name throws a plain Exception with no message. The partly
						// built list is dropped, and the reader is left just after the name
						// string.
						throw new System.Exception();
					}
				}
				// Whatever the element reader returns is added, including null, which List<T>
				// accepts. When no exception occurs and the stored count is positive, Count equals
				// that stored count.
				list.Add(achievementCondition);
			}
			// A list read inline is a new List on each call. Only the tag-1 path returns an
			// instance shared through references.
			return list;
		}
	}
  }
  /// <summary>
  /// Reads a polymorphic list of guided-achievement step conditions. It uses the same count,
  /// type-name, and record layout as LoadList_1_MDAchievementCondition_old.
  /// </summary>
  private static System.Collections.Generic.List<GameStaticData.MDGuidedAchievementStepCondition> LoadList_1_MDGuidedAchievementStepCondition_Original(System.IO.BinaryReader reader, object[] references) {
	switch (reader.ReadByte()) {
		case 0: {
			return null;
		}
		case 1: {
			return (System.Collections.Generic.List<GameStaticData.MDGuidedAchievementStepCondition>)references[reader.ReadInt32()];
		}
		default: {
			System.Collections.Generic.List<GameStaticData.MDGuidedAchievementStepCondition> list = new System.Collections.Generic.List<GameStaticData.MDGuidedAchievementStepCondition>();
			int num;
			// For example, a stored count of 3 runs the body three times and adds three entries,
			// while 0 or -5 gives an empty, non-null list.
			for (num = reader.ReadInt32(); num > 0; num--) {
				GameStaticData.MDGuidedAchievementStepCondition guidedAchievementStepCondition = null;
				string str = reader.ReadString();
				// Dispatch covers 28 full type names. A name with a different namespace or casing
				// matches none of them and falls through to the throw below.
				switch (str) {
					case "GameStaticData.MDGuidedAchievementStepConditionBaseFuelRodUseCount": {
						guidedAchievementStepCondition = MDLoader.LoadMDGuidedAchievementStepConditionBaseFuelRodUseCount(reader, references);
						break;
					}
					case "GameStaticData.MDGuidedAchievementStepConditionRegionMoveBase": {
						guidedAchievementStepCondition = MDLoader.LoadMDGuidedAchievementStepConditionRegionMoveBase(reader, references);
						break;
					}
					case "GameStaticData.MDGuidedAchievementStepConditionCombatState": {
						guidedAchievementStepCondition = MDLoader.LoadMDGuidedAchievementStepConditionCombatState(reader, references);
						break;
					}
					case "GameStaticData.MDGuidedAchievementStepConditionCombatTWState": {
						guidedAchievementStepCondition = MDLoader.LoadMDGuidedAchievementStepConditionCombatTWState(reader, references);
						break;
					}
					case "GameStaticData.MDGuidedAchievementStepConditionCollectReward": {
						guidedAchievementStepCondition = MDLoader.LoadMDGuidedAchievementStepConditionCollectReward(reader, references);
						break;
					}
					case "GameStaticData.MDGuidedAchievementStepConditionBaseFuelRodCount": {
						guidedAchievementStepCondition = MDLoader.LoadMDGuidedAchievementStepConditionBaseFuelRodCount(reader, references);
						break;
					}
					case "GameStaticData.MDGuidedAchievementStepConditionPlayerHasResources": {
						guidedAchievementStepCondition = MDLoader.LoadMDGuidedAchievementStepConditionPlayerHasResources(reader, references);
						break;
					}
					case "GameStaticData.MDGuidedAchievementStepConditionPlayerHasItem": {
						guidedAchievementStepCondition = MDLoader.LoadMDGuidedAchievementStepConditionPlayerHasItem(reader, references);
						break;
					}
					case "GameStaticData.MDGuidedAchievementStepConditionPlayerSupportSent": {
						guidedAchievementStepCondition = MDLoader.LoadMDGuidedAchievementStepConditionPlayerSupportSent(reader, references);
						break;
					}
					case "GameStaticData.MDGuidedAchievementStepConditionAchievementState": {
						guidedAchievementStepCondition = MDLoader.LoadMDGuidedAchievementStepConditionAchievementState(reader, references);
						break;
					}
					case "GameStaticData.MDGuidedAchievementStepConditionLetGoHack": {
						guidedAchievementStepCondition = MDLoader.LoadMDGuidedAchievementStepConditionLetGoHack(reader, references);
						break;
					}
					case "GameStaticData.MDGuidedAchievementStepConditionCurrentViewMode": {
						guidedAchievementStepCondition = MDLoader.LoadMDGuidedAchievementStepConditionCurrentViewMode(reader, references);
						break;
					}
					case "GameStaticData.MDGuidedAchievementStepConditionUIWindowOpen": {
						guidedAchievementStepCondition = MDLoader.LoadMDGuidedAchievementStepConditionUIWindowOpen(reader, references);
						break;
					}
					case "GameStaticData.MDGuidedAchievementStepConditionRegionCurrentSelection": {
						guidedAchievementStepCondition = MDLoader.LoadMDGuidedAchievementStepConditionRegionCurrentSelection(reader, references);
						break;
					}
					case "GameStaticData.MDGuidedAchievementStepConditionCombatPlayedOut": {
						guidedAchievementStepCondition = MDLoader.LoadMDGuidedAchievementStepConditionCombatPlayedOut(reader, references);
						break;
					}
					case "GameStaticData.MDGuidedAchievementStepConditionCombatCanPlayOut": {
						guidedAchievementStepCondition = MDLoader.LoadMDGuidedAchievementStepConditionCombatCanPlayOut(reader, references);
						break;
					}
					case "GameStaticData.MDGuidedAchievementStepConditionCombatPlayOutSelection": {
						guidedAchievementStepCondition = MDLoader.LoadMDGuidedAchievementStepConditionCombatPlayOutSelection(reader, references);
						break;
					}
					case "GameStaticData.MDGuidedAchievementStepConditionCombatResult": {
						guidedAchievementStepCondition = MDLoader.LoadMDGuidedAchievementStepConditionCombatResult(reader, references);
						break;
					}
					case "GameStaticData.MDGuidedAchievementStepConditionCurrentViewType": {
						guidedAchievementStepCondition = MDLoader.LoadMDGuidedAchievementStepConditionCurrentViewType(reader, references);
						break;
					}
					case "GameStaticData.MDGuidedAchievementStepConditionBaseTechLevel": {
						guidedAchievementStepCondition = MDLoader.LoadMDGuidedAchievementStepConditionBaseTechLevel(reader, references);
						break;
					}
					case "GameStaticData.MDGuidedAchievementStepConditionBaseBuildingConstructionState": {
						guidedAchievementStepCondition = MDLoader.LoadMDGuidedAchievementStepConditionBaseBuildingConstructionState(reader, references);
						break;
					}
					case "GameStaticData.MDGuidedAchievementStepConditionBaseBuildingPlacementState": {
						guidedAchievementStepCondition = MDLoader.LoadMDGuidedAchievementStepConditionBaseBuildingPlacementState(reader, references);
						break;
					}
					case "GameStaticData.MDGuidedAchievementStepConditionBaseCurrentSelection": {
						guidedAchievementStepCondition = MDLoader.LoadMDGuidedAchievementStepConditionBaseCurrentSelection(reader, references);
						break;
					}
					case "GameStaticData.MDGuidedAchievementStepConditionCombatPointsState": {
						guidedAchievementStepCondition = MDLoader.LoadMDGuidedAchievementStepConditionCombatPointsState(reader, references);
						break;
					}
					case "GameStaticData.MDGuidedAchievementStepConditionBaseResearchState": {
						guidedAchievementStepCondition = MDLoader.LoadMDGuidedAchievementStepConditionBaseResearchState(reader, references);
						break;
					}
					case "GameStaticData.MDGuidedAchievementStepConditionRecruitmentRebuildArmyAvailable": {
						guidedAchievementStepCondition = MDLoader.LoadMDGuidedAchievementStepConditionRecruitmentRebuildArmyAvailable(reader, references);
						break;
					}
					case "GameStaticData.MDGuidedAchievementStepConditionRegionObjectInRange": {
						guidedAchievementStepCondition = MDLoader.LoadMDGuidedAchievementStepConditionRegionObjectInRange(reader, references);
						break;
					}
					case "GameStaticData.MDGuidedAchievementStepConditionRegionSupportableObjectInRange": {
						guidedAchievementStepCondition = MDLoader.LoadMDGuidedAchievementStepConditionRegionSupportableObjectInRange(reader, references);
						break;
					}
					default: {
						// An unrecognized name aborts with a message-less Exception, and the
						// entries read so far are discarded along with the list.
						throw new System.Exception();
					}
				}
				// A null result from an element reader is kept in the list as a null entry rather
				// than skipped.
				list.Add(guidedAchievementStepCondition);
			}
			return list;
		}
	}
  }
}
