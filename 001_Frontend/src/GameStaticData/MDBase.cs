/*
 * Holds base-layout static data read from XML: grid sizes, timing and respawn tunables, terrain
 * objects, effect and icon collections, and ground variants. Its methods answer lookups against
 * that data and against the building list on MDMain.Instance. GetAspectInformation takes display
 * text from AspectInformations, or else from the first building whose slot aspect matches, found
 * through TryGetBuildingsViaAspectType. That method and GetUniqueBuildingUnlocksByHQLevel build
 * their dictionaries on the first call and reuse them afterwards, so the building list must
 * already be loaded by then.
 */
using System.Collections.Generic;
using System.ComponentModel;
using GameStaticData.Util;
using System.Xml.Serialization;

namespace GameStaticData
{
	[XmlType("MoveCostReduction")]
	public class MDBaseMoveCostReduction
	{
		public double FromDistance;
		public double ReductionPercent;
	}

	[XmlType("Base")]
	public class MDBase
	{

		public MDBoundingBox SceneBoundingBox;
		public CameraSettings CameraSettings;
		public int BaseSizeX;
		public int BaseSizeY;
		public int PreBaseSizeY;
		public int ReserveSizeY;
		public int HQCoordX;
		public int HQCoordY;
		public int BaseSizeOffenseX;
		public int BaseSizeDefenseX;
		public int BaseSizeDefenseY;
		public int BaseSizeExtensionX;
		public int BaseSizeExtensionY;
		public double AutoCameraMaxStartSpeed;

		/// <summary>
		/// Each tunable from here on pairs an initializer with an equal DefaultValue. An omitted
		/// element therefore loads the listed value, and an unchanged value is not written back.
		/// </summary>
		[DefaultValue(1200)]
		public int FuelRodUseCostCoolant = 1200;
		[DefaultValue(900)]
		public int FuelRodUseSeconds = 900;
		[DefaultValue(7200)]
		public int FuelRodHistoryDeclineIntervalSeconds = 7200;
		[DefaultValue(1)]
		public int FuelRodHistoryDeclinePercent = 1;
		[DefaultValue(15)]
		public int FuelRodHistoryDeclineMaxPercent = 15;
		[DefaultValue(3600)]
		public int LootContingentIncreaseDurationSeconds = 3600;
		[DefaultValue(2d)]
		public double LootContingentIncreasePercent = 2;
		/// <summary>
		/// The loot contingent, in percent like its increase, a boss camp starts with: all of it.
		/// </summary>
		[DefaultValue(100d)]
		public double BossLootContingent = 100;
		[DefaultValue(9)]
		public int MoveCoolDownMinLevel = 9;
		[DefaultValue(20d)]
		public double MoveCoolDownThresholdDistance = 20.0f;
		[DefaultValue(43200)]
		public int MoveCoolDownSecondsMax = 43200;
		[DefaultValue(600)]
		public int MoveCoolDownSecondsMin = 600;
		[DefaultValue(20)]
		public int NPCCampRespawnSecondsMin = 20;
		[DefaultValue(35)]
		public int NPCCampRespawnSecondsMax = 35;
		[DefaultValue(20)]
		public int RespawnMinDistance = 20;
		[DefaultValue(200)]
		public int RespawnSearchRange = 200;
		[DefaultValue(0.2)]
		public double RespawnWorldLevelDiffPercentMax = 0.2;
		[DefaultValue(9)]
		public int ProtectionEndLevel = 9;
		[DefaultValue(3600)]
		public int ProtectionDurationSeconds = 3600;
		[DefaultValue(1)]
		public int DedicatedGrindCampTerritoryLevelMin = 1;
		[DefaultValue(6)]
		public int DedicatedGrindCampTerritoryLevelMax = 6;
        [DefaultValue(1)]
		public int DedicatedSpeedupCampTerritoryLevelMin = 1;
        [DefaultValue(6)]
		public int DedicatedSpeedupCampTerritoryLevelMax = 6;
        
		public int TerrainNodesTotalMin;
		public int TerrainNodesRock;
		public int TerrainNodesThornHedge;
		public int TerrainNodesBoulder;

		public int MaxRepairTimeSeconds;
		public double InstantRepairPercentage;
		public double InstantRepairPercentageDefenseAcademyBonus;

		public MDAssetReference BuildingConstructionMesh1x1;
		public MDAssetReference BuildingConstructionMesh2x2;

		public MDTerrainObject Boulder;
		public MDTerrainObject Rock;
		public MDTerrainObject Mud;
		public MDTerrainObject ThornHedge;

		public MDTerrainObject SpawnHatch;

		/// <summary>
		/// Lazy caches filled on first use from MDMain.Instance.Buildings and never rebuilt, so
		/// later changes to that list do not show up in lookups. Being private, XmlSerializer does
		/// not serialize them.
		/// </summary>
		private Dictionary<EAspectType, List<MDBuilding>> m_dBuildingsBySlotsAspect;
		private Dictionary<int, List<MDBuilding>> m_dUniqueBuildingUnlocksByHQLevel;

		public MDBaseMoveCostReduction[] MoveCostReductions;

		public MDAssetReferenceSimple FlocBird;

		public MDTerrainObject[] GrindingField;
		public MDTerrainObject[] SpeedupField;
		public MDTerrainObject[] ProgressionField;

		public MDCollection<MDDecorationObject> DecorationObjects = new MDCollection<MDDecorationObject>();
		public MDCollection<EBuildingShape, MDBuildingEffectPaths> BuildingEffects = new MDCollection<EBuildingShape, MDBuildingEffectPaths>();
		public MDCollection<EBuildingShape, MDUnitEffectPaths> UnitEffects = new MDCollection<EBuildingShape, MDUnitEffectPaths>();
		public MDCollection<EAspectType, MDAspectInformation> AspectInformations = new MDCollection<EAspectType, MDAspectInformation>();

		public MDCollection<MDBaseArea> Areas = new MDCollection<MDBaseArea>();
		public MDBaseGround[] Ground = new MDBaseGround[0];
		public MDCollection<EBaseGroundType, MDBaseGroundSceneParameter> GroundSceneParameters = new MDCollection<EBaseGroundType, MDBaseGroundSceneParameter>();
		public MDBaseEffects Effects = new MDBaseEffects();
		public MDBaseIcons Icons = new MDBaseIcons();

		public EBaseGroundType[] LandCoverBaseGround = new EBaseGroundType[16];

		/// <summary>
		/// Resolution order: an AspectInformations entry, then the first building whose SlotAspect
		/// equals the aspect, then a placeholder. With no entry and no building, the result has the
		/// title (Missing), a description naming the enum value and a null icon.
		/// </summary>
		public AspectInformation GetAspectInformation(EAspectType _eAspectType)
		{
            
			string oIconTexture = null;
			string oDisplayTitle = null;
			string oDisplayDescription = null;

			// The placeholder is set up front so that both not-found paths, no entry and no
			// matching building, return it unchanged.
			oDisplayTitle = "(Missing)";
			oDisplayDescription = "Missing Aspect Type Info: " + _eAspectType.ToString();
			MDAspectInformation oMDAspectInformation;
			if (AspectInformations.ContainsKey(_eAspectType))
			{
				oMDAspectInformation = AspectInformations.GetByKey(_eAspectType);

				oIconTexture = oMDAspectInformation.IconTexture;
				oDisplayTitle = oMDAspectInformation.DisplayTitle;
				oDisplayDescription = oMDAspectInformation.DisplayDescription;
			}
			else
			{
				// The chosen building follows the order of MDMain.Instance.Buildings, since the
				// cached lists keep that order.
				List<MDBuilding> pBuildingsBySlotsAspect = TryGetBuildingsViaAspectType(_eAspectType);
				if(pBuildingsBySlotsAspect != null && pBuildingsBySlotsAspect.Count > 0)
				{
					MDBuilding oMDBuilding = pBuildingsBySlotsAspect[0];

					oIconTexture = oMDBuilding.Visuals.Icon;
					oDisplayTitle = oMDBuilding.Visuals.DisplayName;
					oDisplayDescription = oMDBuilding.Visuals.Description;
				}
			}
			return new AspectInformation { DisplayTitle = oDisplayTitle, DisplayDescription = oDisplayDescription, IconTexture = oIconTexture };
		}

		/// <summary>
		/// Builds the slot-aspect map on the first call by walking every building. Buildings whose
		/// SlotAspect is None are left out, so asking for None always returns null. The returned
		/// list is the cached one, so changes a caller makes to it persist.
		/// </summary>
		public List<MDBuilding> TryGetBuildingsViaAspectType(EAspectType _eAspectType)
		{
			if(m_dBuildingsBySlotsAspect == null)
			{
				m_dBuildingsBySlotsAspect = new Dictionary<EAspectType, List<MDBuilding>>();
				foreach(MDBuilding oMDBuilding in MDMain.Instance.Buildings)
				{
					if(oMDBuilding.SlotAspect != EAspectType.None)
					{
						AddBuildingsBySlotsAspect(oMDBuilding.SlotAspect, oMDBuilding);
					}
				}
			}

			List<MDBuilding> pBuildingsBySlotsAspect;
			if(m_dBuildingsBySlotsAspect.TryGetValue(_eAspectType, out pBuildingsBySlotsAspect))
			{
				return pBuildingsBySlotsAspect;
			}

			return null;
		}

		/// <summary>
		/// Groups every building that has a Headquarters requirement under that requirement's
		/// Level, built once on the first call. A building needing HQ level 4 appears only in the
		/// list for 4, and buildings for which GetByKey yields null are in no list. A level with no
		/// unlocks yields null, and the returned list is the shared cached one.
		/// </summary>
		public List<MDBuilding> GetUniqueBuildingUnlocksByHQLevel(int _iHQLevel)
		{
			if(m_dUniqueBuildingUnlocksByHQLevel == null)
			{
				m_dUniqueBuildingUnlocksByHQLevel = new Dictionary<int, List<MDBuilding>>();
				foreach(MDBuilding oMDBuilding in MDMain.Instance.Buildings)
				{
					MDBuildingRequirement oHQRequirement = oMDBuilding.BuildingRequirements.GetByKey(EAspectType.Headquarters);
					if(oHQRequirement != null)
					{
						if(!m_dUniqueBuildingUnlocksByHQLevel.ContainsKey(oHQRequirement.Level))
						{
							m_dUniqueBuildingUnlocksByHQLevel.Add(oHQRequirement.Level, new List<MDBuilding>());
						}
						m_dUniqueBuildingUnlocksByHQLevel[oHQRequirement.Level].Add(oMDBuilding);
					}
				}
			}

			List<MDBuilding> oBuildingUnlocks;
			if(m_dUniqueBuildingUnlocksByHQLevel.TryGetValue(_iHQLevel, out oBuildingUnlocks))
			{
				return oBuildingUnlocks;
			}

			return null;
		}

		/// <summary>
		/// Walks Areas in order and stops at the first area wider than width, so it expects Areas
		/// sorted by ascending Width. An exact match is returned at once; otherwise the last
		/// narrower area is returned. With widths 10, 20 and 30, asking for 25 gives 20, 40 gives
		/// 30 and 5 gives null.
		/// </summary>
		public MDBaseArea GetBaseArea(int width)
		{
			MDBaseArea foundArea = null;
			foreach (var area in Areas)
			{
				if (area.Width < width)
				{
					foundArea = area;
				}
				else if (area.Width == width)
				{
					return area;
				}
				else
				{
					break;
				}
			}

			return foundArea;
		}

		/// <summary>
		/// Picks the ground with the smallest BaseWidth times BaseHeight that covers both requested
		/// sizes, reading MDMain.Instance.Base.Ground rather than this instance's Ground. For 12 by
		/// 8 with grounds 10x10, 16x10 and 20x20, 10x10 is too narrow, and 16x10 (area 160) beats
		/// 20x20 (area 400). The strict comparison keeps the first of equal areas.
		/// </summary>
		public MDBaseGround GetBaseGround(int width, int height)
		{
			MDBaseGround result;
			// The search runs once; a size larger than every ground, or an empty ground list,
			// returns null.
			do
			{
				result = null;
				int smallestArea = int.MaxValue;
				foreach (var current in MDMain.Instance.Base.Ground)
				{
					if (current.BaseWidth >= width && current.BaseHeight >= height)
					{
						int area = current.BaseWidth * current.BaseHeight;
						if (area < smallestArea)
						{
							smallestArea = area;
							result = current;
						}
					}
				}
			}
			while (false);
			return result;
		}

		/// <summary>
		/// Creates the list for a slot aspect on its first building, then appends to it, so each
		/// list keeps building order.
		/// </summary>
		private void AddBuildingsBySlotsAspect(EAspectType _type, MDBuilding _building)
		{
			List<MDBuilding> oBuildingsBySlotsAspect;
			if(!m_dBuildingsBySlotsAspect.TryGetValue(_type, out oBuildingsBySlotsAspect))
			{
				oBuildingsBySlotsAspect = new List<MDBuilding>();
				m_dBuildingsBySlotsAspect.Add(_type, oBuildingsBySlotsAspect);
			}
			oBuildingsBySlotsAspect.Add(_building);
		}
	}
}
