using System;
using System.Collections.Generic;
using System.Linq;
using SyraLin.Math;
using Frontend.ExtensionMethods;
using GameState;
using GameStaticData;
using Frontend.View.Base.VisEntities;
using SimulationShared;
using SimulationShared.Combat;
using SimulationShared.Combat.Math;
using Frontend.View.Base.ViewModes;
using Frontend.Data;
using Frontend.DataExtensions;
using Frontend.Achievements;
using Frontend.Achievements.StepConditions;

namespace Frontend.View {
	public partial class BaseView : ViewEx<ViewMode<EModeType, BaseView>, EModeType, BaseView>,
	IAchievementDataProviderCurrentViewMode,
	IAchievementDataProviderBaseCurrentSelection,
	IAchievementDataProviderCombatPointsState,
	IAchievementDataProviderBaseResearchState,
	IAchievementDataProviderBaseFuelRodCount,
	IAchievementDataProviderBaseFuelRodUseCount,
	IAchievementDataProviderPlayerHasResources,
	IAchievementDataProviderPlayerHasItem
	{
		#region Support unit handling
		
		/// <summary>
		/// Creates support units which actually exist in the calculation.base object. this way positions are synchronized between clients
		/// </summary>
		private void CreateSupportUnits()
		{
			// empty all defender objects. the ones that are still used will get filled again later.
			Dictionary<int, SupportUnit> keyvalueSupportUnits = new Dictionary<int, SupportUnit>();
			
			// Spawners being moved are left out, so they neither receive nor lose a support unit
			// while in move state.
			List<VisSpawner> spawnerList = m_aPlacedSpawners.Where(s => !s.IsInMoveState).ToList();
			foreach(VisSpawner spawner in spawnerList)
			{
				// Every spawner starts with a null entry, so a spawner whose slot is no longer
				// filled gets its unit cleared when the map is applied below.
				keyvalueSupportUnits[spawner.PositionGrid.ToInt()] = null;
			}
			
			if(m_aSupportUnits.Count > 0)
			{
				// sorted list of placed spawner
				List<IntVector2> aGridCoordinatesSupport = spawnerList.OrderBy(s => s.CreationTime).Select(s => s.PositionGrid).ToList();
				
				// list of filled support slots and the next time a change will occur
				List<int> filledSlots;
				// Also stores the server step of the next rotation in m_iNextSupportChangeStep.
				m_SupportHelper.GetSlotToIndexMapping(spawnerList.Count, DataManager.GetCurrentServerStep(), out filledSlots, out m_iNextSupportChangeStep);
		
				// assign support units
				for(int i = 0; i < m_aSupportUnits.Count; i++)
				{
					// Units whose slot is beyond the filled slots stay unassigned this round.
					if(m_aSupportUnits[i].Slot < filledSlots.Count)
					{
						IntVector2 coord = aGridCoordinatesSupport[filledSlots[m_aSupportUnits[i].Slot]];
						// Keys are grid positions as ints; two units mapping to one position leave
						// only the later one.
						keyvalueSupportUnits[coord.ToInt()] = m_aSupportUnits[i];
					}
				}
			}
			
			// assign units to spawner
			foreach(var kvp in keyvalueSupportUnits)
			{
				VisSpawner target = spawnerList.FirstOrDefault(s => s.PositionGrid.ToInt() == kvp.Key);
				if(target != null)
				{
					target.ChangeUnit(kvp.Value);
				}
			}
		}
		
		/// <summary>
		/// Updates support units. This updates the 3d models and the player targeting information
		/// </summary>
		private void UpdateSupportUnits()
		{
			List<int> filledSlots = new List<int>();
			List<IntVector2> aGridCoordinatesSupport = new List<IntVector2>();
			
			List<VisSpawner> spawnerList = m_aPlacedSpawners.Where(s => !s.IsInMoveState).ToList();
			
			if(m_aSupportUnits.Count > 0)
			{
				// sorted list of placed spawners
				spawnerList = spawnerList.OrderBy(s => s.CreationTime).ToList();
				// Unlike CreateSupportUnits, this also refreshes the scout target markers for
				// spawners whose unit actually changed.
				aGridCoordinatesSupport = spawnerList.Where(s => !s.IsInMoveState).Select(s => s.PositionGrid).ToList();
				
				// list of filled support slots and the next time a change will occur
				m_SupportHelper.GetSlotToIndexMapping(spawnerList.Count, DataManager.GetCurrentServerStep(), out filledSlots, out m_iNextSupportChangeStep);
			}

			// empty all defender objects. the ones that are still used will get filled again later.
			Dictionary<int, SupportUnit> keyvalueSupportUnits = new Dictionary<int, SupportUnit>();

			foreach (var spawner in spawnerList)
			{
				keyvalueSupportUnits[spawner.PositionGrid.ToInt()] = null;
			}
			
			// assign support units
			for(int i = 0; i < m_aSupportUnits.Count; i++)
			{
				// With no support units filledSlots stays empty, so nothing is assigned and every
				// spawner is cleared.
				if(m_aSupportUnits[i].Slot < filledSlots.Count)
				{
					IntVector2 coord = aGridCoordinatesSupport[filledSlots[m_aSupportUnits[i].Slot]];
					keyvalueSupportUnits[coord.ToInt()] = m_aSupportUnits[i];
				}
			}

			// assign units to spawner
			foreach (var kvp in keyvalueSupportUnits)
			{
				VisSpawner target = spawnerList.FirstOrDefault(s => s.PositionGrid.ToInt() == kvp.Key);
				if (target != null)
				{
					SupportUnit oldUnit = target.CurrentSupportUnit;
					if(target.ChangeUnit(kvp.Value))
					{
						// Markers are only touched in scout mode with a preferred target category
						// shown.
						if (Mode == EBaseViewMode.Scout && UI.CurrentShownPreferedTarget != EUnitCategory.None)
						{
							bool oldShouldBeShown = false;
							bool shouldBeShown = false;
							
							if (oldUnit != null)
							{
								MDUnit oldMdUnit = MDMain.Instance.Units.GetByKey((EUnitType)oldUnit.MDUnitId);
								if (UI.CurrentShownPreferedTarget == oldMdUnit.UnitCategory)
								{
									oldShouldBeShown = true;
								}
							}
							if (target.CurrentSupportUnit != null)
							{
								MDUnit mdUnit = MDMain.Instance.Units.GetByKey((EUnitType)target.CurrentSupportUnit.MDUnitId);
								if (UI.CurrentShownPreferedTarget == mdUnit.UnitCategory)
								{
									shouldBeShown = true;
								}
							}
							// The marker is switched only when visibility differs between old and
							// new unit, which avoids redundant calls.
							if (oldShouldBeShown != shouldBeShown)
							{
								UI.SetTargetMarkerVisible(target, shouldBeShown);
							}
						}
					}
				}
			}
		}
		#endregion

		// Actual unsection from buildings and ressources and clearing the lists.
		private void ClearBaseObjects()
		{
			// Selection is cleared first so nothing keeps pointing at entities disposed below.
			SelectedEntity = null;

			foreach (VisBuilding building in m_PlacedBuildings)
			{
				building.Dispose();
			}
			foreach (VisResource rsc in m_dPlacedRessources.Values)
			{
				rsc.Dispose();
			}
			foreach (VisTerrainObject tOb in m_dPlacedTerrainObjects.Values)
			{
				tOb.Dispose();
			}
			foreach (VisRuin ruin in m_dPlacedRuins.Values)
			{
				ruin.Dispose();
			}

			m_PlacedBuildings.Clear();
			m_dPlacedRessources.Clear();
			m_dPlacedTerrainObjects.Clear();
			// Spawners are only removed from the list here, not disposed in this method.
			m_aPlacedSpawners.Clear();
			m_dPlacedRuins.Clear();

			// Cached special buildings are dropped since their objects were disposed above.
			m_NuclearPowerPlant = null;
			m_DefenseResearchBuilding = null;
			m_OffenseResearchBuilding = null;

			m_VisEnvironment.Destroy();
			UI.ClearAllBuildingInformationHUDs();
			UI.CloseAll();
		}

		private void CreateBaseTerrain(int _baseTerrainLevel)
		{
			if (CurrentBaseType == SimulationShared.Combat.CombatSetup.ETargetType.PlayerBase)
			{
				EBaseGroundType baseGroundType = m_VisEnvironment.GetGroundTypeFromPosition(GameBase.Position);
				m_VisEnvironment.CreatePlayerBase(baseGroundType, m_BaseTerrainLevel, Mode == EBaseViewMode.OwnBase, m_BaseTerrain.Width, m_BaseTerrain.Height, m_RND);

				Camera.MovementBorder = m_VisEnvironment.MovementBorder;
				BoundingRect rect = m_VisEnvironment.AreaBase;
				// The camera target is the base area centre moved forward by half its height, with
				// the grid Y axis mapped onto negative world Z and then scaled by the grid
				// resolution.
				Vector3 centerjump = ((rect.Center + new Vector2(0, m_VisEnvironment.AreaBase.Height / 2.0f)).ToVector3X0Y(new Vector3(1, 1, -1))) * GridResolution;
			
				// When viewing another base, depth is replaced by the farthest building's distance
				// from the grid origin, so the view starts at the outer edge. Max throws if the
				// base has no buildings.
				if (!IsOwnPlayerBase)
				{
					float max = GameBase.AllBuildings.Max(b => { IntVector2 c = new IntVector2(b.Coord); return new Vector2(c.X, c.Y).Length(); });
					centerjump.Z = -max * GridResolution.Z;
				}
			
				CenterViewOnWorldPosition(centerjump);
			}
			else
			{
				EBaseGroundType baseGroundType = m_VisEnvironment.GetGroundTypeFromPosition(NpcBase.Position);
				m_VisEnvironment.CreateNPCBase(baseGroundType, m_BaseTerrain.Width, m_BaseTerrain.Height, m_RND);

				Camera.MovementBorder = m_VisEnvironment.MovementBorder;
				BoundingRect rect = m_VisEnvironment.AreaBase;
				Vector3 centerjump = ((rect.Center + new Vector2(0, m_VisEnvironment.AreaBase.Height / 2.0f)).ToVector3X0Y(new Vector3(1, 1, -1))) * GridResolution;
			
				if (!IsOwnPlayerBase)
				{
					// Same rule as for player bases, measured over stationary defence units; an
					// NPC base with none makes Max throw.
					float max = m_NpcBase.AllStationaryDefenseUnits.Max(b => { IntVector2 c = new IntVector2(b.Position); return new Vector2(c.X, c.Y).Length(); });
					centerjump.Z = -max * GridResolution.Z;
				}
			
				CenterViewOnWorldPosition(centerjump);
			}
			
			
			// The layout array is seeded from the base id, so every visit to the same base draws
			// the same per-cell random values; it covers cells from zero up to the base area
			// maximum on each axis.
			m_RandomLayout = new int[(int)m_VisEnvironment.AreaBase.Max.X, (int)m_VisEnvironment.AreaBase.Max.Y];
			IntRandom rnd = new IntRandom((ulong)CurrentBaseId);
			for (int x = 0; x < m_RandomLayout.GetLength(0); ++x)
			{
				for (int z = 0; z < m_RandomLayout.GetLength(1); ++z)
				{
					m_RandomLayout[x, z] = rnd.Next(int.MaxValue);
				}
			}

			for (int x = 0; x < m_BaseTerrain.Width; ++x)
			{
				for (int z = 0; z < m_BaseTerrain.Height; ++z)
				{
					IntVector2 coord = new IntVector2(x, z);
					int zone = m_BaseTerrain.GetTerrainZone(coord);
					// Cells already holding a resource, terrain object or spawner are skipped, so
					// resource fields added here never duplicate an existing entry and Add cannot
					// hit a duplicate key.
					if (zone <= _baseTerrainLevel
						&& !m_dPlacedRessources.Any(kvp => kvp.Key == coord)
						&& !m_dPlacedTerrainObjects.Any(kvp => kvp.Key == coord)
						&& !m_aPlacedSpawners.Any(s => s.PositionGrid == coord)) // Skip terrain if building or resource was already created
					{
						// Found a resource field. If it is NOT a community field, create cubes that create the resource fields later
						switch (m_BaseTerrain.GetTerrainType(coord))
						{
							case BaseTerrain.ETerrainType.ResourceProgress:
								{
									// Progress resource fields are only created for player bases;
									// NPC bases leave these cells empty.
									if (CurrentBaseType == SimulationShared.Combat.CombatSetup.ETargetType.PlayerBase)
									{
										VisResource newRessource = new VisResource(this, coord, EEntityType.RessourceProgress);
										m_dPlacedRessources.Add(coord, newRessource);
									}
									break;
								}
						}
					}
				}
			}

			// Scene data is reset and set again only after terrain and resources exist, so it
			// reflects the finished layout.
			ResetSceneData();
			SetSceneData();
		}

		/// <summary>
		/// Checks if a building can be placed
		/// </summary>
		/// <param name="_Coord">Grid coordinates of region to check</param>
		/// <param name="_eShape">Shape of region to check</param>
		/// <param name="_iBuildingIgnore">An (optional) building can be ignored, so that it is not regarded as a blocking object</param>
		public bool CanPlaceBuilding(IntVector2 _Coord, EBuildingShape _eShape, long _iBuildingIgnore, int _iMDBuildingID)
		{
			MDBuilding building = MDMain.Instance.Buildings.GetById(_iMDBuildingID);
			if (building == null) { return false; }
			
			// Every cell of the shape must pass all checks; the first failing cell rejects the
			// placement.
			foreach (var buildingCoord in VisBuilding.BuildingCells[_eShape])
			{
				IEnumerable<VisBuilding> collidingBuildings = VisBuildingsGetAtCoord(_Coord + buildingCoord);
				foreach (VisBuilding b in collidingBuildings)
				{
					// The ignored id lets a building being moved test against its own current
					// cells.
					if (b != null && b.BuildingObject.Id != _iBuildingIgnore)
					{
						return false;
					}
				}

				// Resource buildings need resource cells of their own production type; others need
				// Normal terrain.
				if (building.PlacementNeedsResourceField())
				{
					if (m_BaseTerrain.GetTerrainType(_Coord + buildingCoord) != BaseTerrain.ETerrainType.Flat && building.GetResourceProductionType() == EResourceType.None)
					{
						return false;
					}
					if (m_BaseTerrain.GetTerrainType(_Coord + buildingCoord) == BaseTerrain.ETerrainType.Flat && building.GetResourceProductionType() != EResourceType.None)
					{
						return false;
					}
					if (GetResourceTypeOnGridCoord((_Coord + buildingCoord).X, (_Coord + buildingCoord).Y) != building.GetResourceProductionType())
					{
						return false;
					}
				}
				else if (m_BaseTerrain.GetTerrainType(_Coord + buildingCoord) != BaseTerrain.ETerrainType.Flat)
				{
					return false;
				}
				
				// lower zones are all buildable don also don't care about coord positions
				if(m_BaseTerrain.GetTerrainZone(_Coord + buildingCoord) > m_BaseTerrainLevel)
				{
					return false;
				}
				
				// Cells at or beyond the base area maximum are rejected; only upper bounds are
				// checked here.
				if ((_Coord + buildingCoord).Y >= m_VisEnvironment.AreaBase.Max.Y || (_Coord + buildingCoord).X >= m_VisEnvironment.AreaBase.Max.X)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Returns the building behind a grid coordinate
		/// </summary>
		/// <param name="_coord">Grid coordinates to check</param>
		/// <returns>Building behind the given coordinate, or null if no building exists there</returns>
		public IBuilding BuildingGetAtCoord(IntVector2 _coord)
		{
			IBuilding building = null;

			// Tries each shape's cell offsets and accepts a building only if its own shape matches
			// that offset, so any cell of a multi-cell building is found.
			foreach (var buildingCoord in VisBuilding.BuildingCells)
			{
				foreach (IntVector2 coord in buildingCoord.Value)
				{
					building = m_Base.AllBuildings.FirstOrDefault(b => b.Coord == (_coord - coord).ToInt());
					if (building != null)
					{
						MDBuilding mdBuilding = MDMain.Instance.Buildings.GetById(building.MDBuildingId);

						if (mdBuilding != null && mdBuilding.Shape == buildingCoord.Key)
						{
							return building;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the VisBuilding behind a grid coordinate
		/// </summary>
		/// <param name="_coord">Grid coordinates to check</param>
		/// <returns>VisBuilding behind the given coordinate, or null if no building exists there</returns>
		public VisBuilding VisBuildingGetAtCoord(IntVector2 _coord, bool _bIncludeMovingBuildings = false)
		{
			VisBuilding building = m_PlacedBuildings.FirstOrDefault(b => ((_bIncludeMovingBuildings || !b.IsInMoveState) && b.ContainsGridPosition(_coord)));
			if (building != null)
			{
				return building;
			}
			return null;
		}
		
		public IEnumerable<VisBuilding> VisBuildingsGetAtCoord(IntVector2 _coord)
		{
			return m_PlacedBuildings.Where(b => b.ContainsGridPosition(_coord));
		}

		public void AddRuin(VisRuin _ruin)
		{
			m_dPlacedRuins.Add(_ruin.PositionGrid, _ruin);
		}

		public void RemoveBuilding(VisBuilding _building)
		{
			_building.Dispose();
			m_PlacedBuildings.Remove(_building);
			
			UI.CloseBuildingInformationHUD(_building);
		}

		public IntVector2? GetFreeBuildingGridPosition(MDBuilding mdBuilding)
		{
			// get world position of screen position
			Ray ray = GetScreenToWorldRay(Application.Instance.ViewportWidth / 2f, Application.Instance.ViewportHeight / 2f);
			Vector3 buildHere = GetWorldPositionFromRay(ray);
			buildHere /= GridResolution;
			// The grid Z is taken as an absolute value because world Z grows negative for grid
			// rows.
			IntVector2 gridPosition = new IntVector2((int)buildHere.X, (int)Math.Abs(buildHere.Z));

			IntVector2? closestFreeCoord = null;
			double distanceToClosestFreeCoord = 0;
			// Starts far above any grid distance so the first free cell always wins.
			double distanceToClosestFreeCoordLowerBound = 99999;

			// Resource buildings only look for a single free cell of the right resource type,
			// ignoring shape.
			if (mdBuilding.PlacementNeedsResourceField())
			{
				EResourceType resourceType = mdBuilding.GetResourceProductionType();
				// we need to place this building on a resource field, check at its whole area
				for (int x = (int)CurrentBuildAreaRect.Min.X; x < (int)CurrentBuildAreaRect.Max.X; ++x)
				{
					for (int z = (int)CurrentBuildAreaRect.Min.Y; z < (int)CurrentBuildAreaRect.Max.Y; ++z)
					{
						IntVector2 coord = new IntVector2(x, z);

						if (BuildingGetAtCoord(coord) == null && GetResourceTypeOnGridCoord(x, z) == resourceType)
						{
							IntVector2 d = coord - gridPosition;
							distanceToClosestFreeCoord = Math.Sqrt(d.X * d.X + d.Y * d.Y);
							if (distanceToClosestFreeCoord < distanceToClosestFreeCoordLowerBound)
							{
								closestFreeCoord = coord;
								distanceToClosestFreeCoordLowerBound = distanceToClosestFreeCoord;
							}
						}
					}
				}
				return closestFreeCoord;	
			}

			IntVector2 HQPosition = new IntVector2(m_Base.GetHeadquartersBuilding().Coord);
			List<IntVector2> buildingCoords = VisBuilding.BuildingCells[mdBuilding.Shape];

			for (int x = (int)CurrentBuildAreaRect.Min.X; x < (int)CurrentBuildAreaRect.Max.X; ++x)
			{
				for (int z = (int)CurrentBuildAreaRect.Min.Y; z < (int)CurrentBuildAreaRect.Max.Y; ++z)
				{
					IntVector2 coord = new IntVector2(x, z);

					// Check for building, buildability and distance
					bool pushedBack = false;
					foreach (IntVector2 c in buildingCoords)
					{
						// A candidate is rejected if any shape cell is occupied, not Normal, or
						// past the terrain width or height.
						if (BuildingGetAtCoord(coord + c) != null || m_BaseTerrain.GetTerrainType(coord + c) != BaseTerrain.ETerrainType.Flat
							|| (coord + c).Y >= m_BaseTerrain.Height || (coord + c).X >= m_BaseTerrain.Width)
						{
							pushedBack = true;
							break;
						}
					}
					
					if (!pushedBack)
					{
						IntVector2 d = coord - gridPosition;
						distanceToClosestFreeCoord = Math.Sqrt(d.X * d.X + d.Y * d.Y);
						if (distanceToClosestFreeCoord < distanceToClosestFreeCoordLowerBound)
						{
							
							// During guided tutorials the nearest cell is narrowed to the spots
							// the tutorial expects; a rejected cell does not update the best
							// distance.
							if(AchievementController.Instance.IsGuidedAchievementRunning(EAchievement.TutCounterAttackPreparation))
							{
								// special placement only for this tut
								
								IBuilding firstWallBuilding = m_Base.AllBuildings.Where(b => b.MDBuildingId == 1301).FirstOrDefault();
								
								if(firstWallBuilding != null)
								{
									IntVector2 wall = new IntVector2(firstWallBuilding.Coord);
									
									// True when the cell lies outside the two columns starting at
									// the HQ X and from two rows past the HQ Y.
									bool isBuildingInTargetColumn = (coord.X < HQPosition.X || coord.X > HQPosition.X + 1 || coord.Y < HQPosition.Y + 2);
									bool isBuildingInTargetRow = (coord.Y == wall.Y);
								
									if(mdBuilding.Id == 14) // turret
									{
										if(isBuildingInTargetColumn) continue; // only build in the column next to the HQ
										else if(!isBuildingInTargetRow) continue; // only build in the wall row
									}
								}
							}
							else if(AchievementController.Instance.IsGuidedAchievementRunning(EAchievement.TutBuildWallAndDefend))
							{
								// special placement only for this tut
								
								IBuilding firstDefenseBuilding = m_Base.AllBuildings.Where(b => b.MDBuildingId == 1401).FirstOrDefault();
								
								if(firstDefenseBuilding != null)
								{
									IntVector2 turret = new IntVector2(firstDefenseBuilding.Coord);
									
									bool isWallInTargetColumn = (coord.X == turret.X);
									bool isWallInTargetRow = (coord.Y > turret.Y);
								
									if(mdBuilding.Id == 9) // wall
									{
										if(!isWallInTargetColumn) continue; // only build in the column next to the turret
										else if(!isWallInTargetRow) continue; // only build in the turret row
									}
								}
							}
							else if(AchievementController.Instance.IsGuidedAchievementRunning(EAchievement.TutTrainingCenter))
							{
								// special placement only for this tut
								
								bool isBuildingInTargetColumn = (coord.X >= HQPosition.X && coord.X <= HQPosition.X + 1 && coord.Y >= HQPosition.Y + 2);
								
								if(mdBuilding.Id == 16) // barracks
								{
									if(!isBuildingInTargetColumn) continue; // only build in the area next to the hq
								}
								
								// In this tutorial the first acceptable cell that is closer than
								// the best so far is returned at once, for any building type.
								return coord;
							}
							
							// Ties keep the earlier cell, since only strictly shorter distances
							// replace it.
							closestFreeCoord = coord;
							distanceToClosestFreeCoordLowerBound = distanceToClosestFreeCoord;
						}
					}
				}
			}

			return closestFreeCoord;
		}
		
		public void PlayCapacityUnlockedEffects()
		{
			foreach(VisBuilding building in PlacedBuildings)
			{
				building.PlayCapacityUnlockedEffect();
			}
		}
	}
}
