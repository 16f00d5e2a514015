/*
 * Extension methods on IBase that the frontend uses to read a base's state (buildings, fuel rods,
 * research levels, aspects, defense boost) and to issue commands against it. Each command goes
 * through DataManager.GameStateCommand with two delegates. The first changes the local state
 * through the Changeable objects at once and begins the server request with the given
 * AsyncCallback. The second ends the request and passes the ESimulationErrorCode or result to the
 * caller's callback. Costs and times come from MDMain master data, and elapsed time is measured
 * against DataManager.GetCurrentServerStep. Static fields hold collect tracking, the last
 * ComputeAspects result (read by GetAspectValue) and a cached storage-hours value, and
 * VersionChangeReset restores them together with the events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using GameState;
using GameStaticData;
using SimulationShared;
using SyraLin.Math;
using Frontend.Data;
using GameStateServer;
using SyraLin.Network;
using Frontend.View.Base.VisEntities;

namespace Frontend.DataExtensions
{
	public static class BaseExtensions
	{
		/// <summary>
		/// Id of the base whose building was collected last. BuildingCollect writes it together
		/// with the two fields below, and VersionChangeReset sets it back to 0.
		/// </summary>
		private static long m_iCollectingBaseId = 0;
		/// <summary>
		/// Ids of the buildings in the latest collect. BuildingCollect clears the list before
		/// adding, so after a collect it holds exactly the one building of that call.
		/// </summary>
		private static List<long> m_lCollectingBuildings = new List<long>();
		/// <summary>
		/// Server step at which the latest BuildingCollect ran its local change.
		/// </summary>
		private static long m_lLastBuildingCollectStep = 0;
		
	    /// <summary>
	    /// Results of the latest ComputeAspects call, for whichever base it ran on. GetAspectValue
	    /// reads only this dictionary, so its answers belong to that base and not to the base it is
	    /// called on.
	    /// </summary>
	    private static Dictionary<EAspectType, double> m_dBaseAspectResults = new Dictionary<EAspectType, double>();

		
		/// <summary>
		/// -1 marks the storage hours as not yet looked up. GetBuildingStorageHours fills it on
		/// first use, and VersionChangeReset restores -1.
		/// </summary>
		private static double s_fBuildingStorageHours = -1;

		public static IntVector2 GetRuinGridPosition(this IBase _base)
		{
			return new IntVector2(_base.RuinCoord);
		}

		/// <summary>
		/// Returns the first building in AllBuildings order whose master-data id matches, so with
		/// several buildings of one type only the first is found. Returns null for a null base or
		/// no match.
		/// </summary>
		public static IBuilding GetBuildingByMDId(this IBase _base, long _iMDId)
		{
			if (_base == null)
			{
				return null;
			}

			return _base.AllBuildings.FirstOrDefault(b => b.MDBuildingId == _iMDId);
		}

		/// <summary>
		/// Reads the base's PlayerHqLevel field rather than looking up the headquarters building,
		/// and gives 0 for a null base.
		/// </summary>
		public static short GetHeadquartersLevel(this IBase _base)
		{
			if (_base == null)
			{
				return 0;
			}

			return _base.PlayerHqLevel;
		}

		/// <summary>
		/// Returns the first building for which BuildingExtensions.IsHeadquarters holds, or null
		/// for a null base or when no building matches.
		/// </summary>
		public static IBuilding GetHeadquartersBuilding(this IBase _base)
		{
		    if (_base == null)
		    {
		        return null;
		    }

		    IBuilding hqBuilding;
		    hqBuilding = _base.AllBuildings.FirstOrDefault(b => BuildingExtensions.IsHeadquarters(b));

		    if (hqBuilding != null)
		    {
		        return hqBuilding;
		    }

		    return null;
		}

		/// <summary>
		/// Level of the first defense research building, or 0 both for a null base and for a base
		/// without one, so 0 does not tell those cases apart from a building at level 0.
		/// </summary>
		public static short GetDefenseResearchLevel (this IBase _base)
		{
			if (_base == null)
			{
				return 0;
			}

		    IBuilding building = _base.AllBuildings.FirstOrDefault(b => BuildingExtensions.IsDefenseResearch(b));
		    if (building != null)
		    {
		        return building.UpgradeLevel;
		    }

		    return 0;
		}

		public static IBuilding GetDefenseResearchBuilding(this IBase _base)
		{
			return _base.AllBuildings.FirstOrDefault(b => BuildingExtensions.IsDefenseResearch(b));
		}

		/// <summary>
		/// Same lookup as the defense research level, for the offense research building; 0 when the
		/// base is null or has none.
		/// </summary>
		public static short GetOffenseResearchLevel (this IBase _base)
		{
			if (_base == null)
			{
				return 0;
			}

		    IBuilding building = _base.AllBuildings.FirstOrDefault(b => BuildingExtensions.IsOffenseResearch(b));
		    if (building != null)
		    {
		        return building.UpgradeLevel;
		    }

		    return 0;

		}

		public static IBuilding GetOffenseResearchBuilding (this IBase _base)
		{
			return _base.AllBuildings.FirstOrDefault(b => BuildingExtensions.IsOffenseResearch(b));
		}

        public static IBuilding GetNuclearPowerPlantBuilding(this IBase _base)
        {
            if (_base == null)
            {
                return null;
            }

            IBuilding building;
            building = _base.AllBuildings.FirstOrDefault(b => BuildingExtensions.IsNuclearPowerPlant(b));
            if (building != null)
            {
                return building;
            }

            return null;
        }

        /// <summary>
        /// Returns 0 for a null base but -1 for a base without a nuclear power plant, so callers
        /// can tell a missing plant from a plant at level 0.
        /// </summary>
        public static short GetNuclearPowerPlantBuildingLevel(this IBase _base)
        {
            if (_base == null)
            {
                return 0;
            }

            IBuilding nppBuilding = GetNuclearPowerPlantBuilding(_base);
            if (nppBuilding == null)
            {
                return -1;
            }

            return nppBuilding.UpgradeLevel;
        }

        /// <summary>
        /// Reads the FuelRodSlotsMax aspect from the plant's master-data entry for its current
        /// upgrade level. Returns 0 when the base, the plant, that level entry or the aspect is
        /// missing. The cast truncates, so a value of 3.0 gives 3.
        /// </summary>
        public static int GetMaxFuelRodSlots(this IBase _base)
        {
            if (_base != null)
            {
                IBuilding nppBuilding = GetNuclearPowerPlantBuilding(_base);
                if (nppBuilding != null)
                {
                    GameStaticData.MDBuilding nppMDBuilding = GameStaticData.MDMain.Instance.Buildings.GetById(nppBuilding.MDBuildingId);
                    GameStaticData.MDBuildingLevelData levelData = nppMDBuilding.LevelInformation.GetById(nppBuilding.UpgradeLevel);
                    if (levelData != null)
                    {
                        GameStaticData.MDAspect aspect = levelData.Aspects.GetByKey(GameStaticData.EAspectType.FuelRodSlotsMax);
                        if (aspect != null)
                        {
                            return (int)aspect.Value;
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Takes the highest of the four slot values of the own player's main base, read through
        /// DataManager.OwnPlayer rather than from _base. Example: slots 0, 2, 5, 0 give 5. Returns
        /// 0 when the player has no main base.
        /// </summary>
        public static int GetBestFuelRod(this IBase _base)
        {
            IBase mainBase = DataManager.OwnPlayer.GetMainBase();

            if (mainBase != null)
            {
                List<int> listFuelRodSlots = new List<int> { mainBase.FuelRodSlot0, mainBase.FuelRodSlot1, mainBase.FuelRodSlot2, mainBase.FuelRodSlot3 };

                return listFuelRodSlots.Max();
            }

            return 0;
        }

        /// <summary>
        /// Looks only at the first FuelRodSlotsMax slots. With _bReturnAmountFreeSlots true it
        /// counts the slots that hold 0; with false it counts the slots that hold anything else.
        /// Example: limit 3 and slots 5, 0, 2, 9 give 1 free or 2 occupied, since slot 3 is never
        /// looked at. Returns 0 when the plant or its level data is missing.
        /// </summary>
        public static int GetAmountFuelRodSlots(this IBase _base, bool _bReturnAmountFreeSlots = true)
        {
            int iretVal = 0;
            if (_base != null)
            {
                IBuilding nppBuilding = GetNuclearPowerPlantBuilding(_base);
                if (nppBuilding != null)
                {
                    GameStaticData.MDBuilding nppMDBuilding = GameStaticData.MDMain.Instance.Buildings.GetById(nppBuilding.MDBuildingId);
                    GameStaticData.MDBuildingLevelData levelData = nppMDBuilding.LevelInformation.GetById(nppBuilding.UpgradeLevel);
                    if (levelData != null)
                    {
                        GameStaticData.MDAspect aspect = levelData.Aspects.GetByKey(GameStaticData.EAspectType.FuelRodSlotsMax);
                        if (aspect != null)
                        {
                            List<int> listFuelRodSlots = new List<int> { _base.FuelRodSlot0, _base.FuelRodSlot1, _base.FuelRodSlot2, _base.FuelRodSlot3 };

                            // The limit from master data indexes the four-entry list, so it has to
                            // stay at most 4.
                            for (int i = 0; i < aspect.Value; i++)
                            {
                                if (listFuelRodSlots[i] == 0 && _bReturnAmountFreeSlots == true)
                                {
                                    iretVal++;
                                }
                                else if (listFuelRodSlots[i] != 0 && _bReturnAmountFreeSlots == false)
                                {
                                    iretVal++;
                                }
                            }
                        }
                    }
                }
            }
            return iretVal;
        }

        /// <summary>
        /// Start step of the active rod plus the world's burn duration, minus the current server
        /// step. Example: start 1000, duration 3600, now 2000 give 2600. Once the burn has run out
        /// the value turns negative. Returns -1 for a null base.
        /// </summary>
        public static long GetRemainingFuelRodBurnTimeInSeconds(this IBase _base)
        {
            if(_base != null) {
                return _base.FuelRodActiveSlotStartStep + DataManager.World.WorldConfig.PlayerBaseFuelRodUseSeconds - DataManager.GetCurrentServerStep();
            }
            return -1;
        }

        /// <summary>
        /// The out value is 1 whenever a base is given, because one execution is counted, and 0 for
        /// a null base, which also returns -1. Without an own player the method returns 0 uses.
        /// </summary>
        public static double GetCurrentFuelRodUseCount(this IBase _base, out int _iFuelRodUseCountTotal)
        {
            if (_base != null)
            {
                IPlayer player = DataManager.OwnPlayer;
                if (player != null)
                {
                    // 1 execute! not 4
                    _iFuelRodUseCountTotal = 1;

                    // The result is the smaller of the occupied slot count and the number of uses
                    // the player's coolant pays for at FuelRodUseCostCoolant each. Example: 3
                    // occupied slots and coolant for 2 uses give 2.
                    return System.Math.Min(GetAmountFuelRodSlots(_base, false), player.GetResourceCount(GameStaticData.EResourceType.Coolant) / GameStaticData.MDMain.Instance.Base.FuelRodUseCostCoolant);
                }

                _iFuelRodUseCountTotal = 1;
                return 0;
            }

            _iFuelRodUseCountTotal = 0;
            return -1;
        }

        /// <summary>
        /// Counts every building with a start step, which covers new constructions (BuildingCreate
        /// sets one) as well as upgrades. BuildingFinish and BuildingCancel put the step back to
        /// -1.
        /// </summary>
        public static int GetBuildingsUpgradingCount(this IBase _base)
        {
            if (_base != null)
            {
                return _base.AllBuildings.Where(q => q.BuildStartStep != -1).Count();
            }
            return 0;
        }

	    /// <summary>
	    /// Returns a lazy query that is evaluated again on each enumeration. A null base gives
	    /// null, not an empty sequence, so callers must check before iterating.
	    /// </summary>
	    public static IEnumerable<IBuilding> GetBuildingsUnderInitialConstruction(this IBase _base)
	    {
	        if (_base != null)
	        {
	            return _base.AllBuildings.Where(q => q.IsConstructionRunning);
	        }
	        return null;
	    }

        public static int GetBuildingsUnderInitialConstructionCount(this IBase _base)
        {
            if (_base != null)
            {
                return _base.AllBuildings.Where(q => q.IsConstructionRunning).Count();
            }
            return 0;
        }

        /// <summary>
        /// Picks, among the buildings with a start step, the one with the least time left. A single
        /// candidate is returned without computing its time, and with no candidates the result is
        /// null.
        /// </summary>
        public static IBuilding GetFirstFinishBuildingUnderConstruction(this IBase _base)
        {
            IBuilding building = null;
            if (_base != null)
            {
                var buildingCons = _base.AllBuildings.Where(q => q.BuildStartStep != -1);

                int buildingConsCount = buildingCons.Count();

                if (buildingConsCount == 1)
                {
                    building = buildingCons.First();
                }
                else if (buildingConsCount > 1)
                {
                    List<Tuple<IBuilding, int>> buildingTimeList = new List<Tuple<IBuilding, int>>();

                    foreach (IBuilding b in buildingCons)
                    {
                        // Time left is taken at a tech level equal to the building's own
                        // UpgradeLevel. For a new construction that is the headquarters level
                        // recorded when it was placed. For an upgrade the override is ignored and
                        // the next level's upgrade time is used.
                        buildingTimeList.Add(new Tuple<IBuilding, int>(b,_base.GetBuildingConstructionTimeLeftForTechLevel(b, b.UpgradeLevel)));
                    }

                    // Sorts ascending by seconds left. Example: 300 and 120 put the 120 building
                    // first. List.Sort is not stable, so ties may come out in either order.
                    buildingTimeList.Sort(delegate(Tuple<IBuilding, int> x, Tuple<IBuilding, int> y)
                    {
                        return x.Item2.CompareTo(y.Item2);
                    });

                    building = buildingTimeList.First().Item1;
                }
            }
            return building;
        }

		/// <summary>
		/// Remaining time is the start step plus the duration returned in dummy, minus the current
		/// step, clamped at 0. Example: start 500, duration 300, now 700 give 100.
		/// </summary>
		public static int GetBuildingConstructionTimeLeft(this IBase _base, IBuilding _building)
		{
		    int dummy;
		    GetBuildingConstructionCosts(_base, _building, out dummy);
			return (int)Math.Max(0, _building.BuildStartStep + dummy - DataManager.GetCurrentServerStep());
		}

		/// <summary>
		/// Same as GetBuildingConstructionTimeLeft, but the duration of a new construction is taken
		/// at _iTechLevel. Passing 0 falls back to the headquarters level.
		/// </summary>
		public static int GetBuildingConstructionTimeLeftForTechLevel(this IBase _base, IBuilding _building, int _iTechLevel)
		{
		    int dummy;
			GetBuildingConstructionCosts(_base, _building, out dummy, _iTechLevel);
			return (int)Math.Max(0, _building.BuildStartStep + dummy - DataManager.GetCurrentServerStep());
		}

		/// <summary>
		/// A new construction is priced with the building's complete build requirements at a tech
		/// level. Otherwise the entry for the next upgrade level is used. _iTime stays -1, and the
		/// collection stays empty, when the base, the master-data building or that level entry is
		/// missing.
		/// </summary>
		public static MDCollection<EResourceType,MDResourceAmount> GetBuildingConstructionCosts(this IBase _base, IBuilding _building, out int _iTime, int _iOverrideTechLevel = 0)
		{
			MDCollection<EResourceType,MDResourceAmount> collection = new MDCollection<EResourceType,MDResourceAmount>();

			_iTime = -1;
			if(_base != null)
			{
				MDBuilding building = GameStaticData.MDMain.Instance.Buildings.GetById(_building.MDBuildingId);
				if(building != null)
				{
					if(_building.IsConstructionRunning)
					{
						// An override of 0 means the own main base's headquarters level, so tech
						// level 0 itself cannot be asked for.
						int iTechLevel = _iOverrideTechLevel == 0 ? DataManager.OwnPlayer.GetMainBase().PlayerHqLevel : _iOverrideTechLevel;
						collection = building.GetCompleteBuildResourceRequirements(iTechLevel, out _iTime);
					}
					else
					{
						// An upgrade costs what the next level lists. Example: a building at level
						// 4 reads the level-5 entry, and a building at its top level gets no entry
						// and keeps the empty collection.
						MDBuildingLevelData levelData = building.LevelInformation.GetById(_building.UpgradeLevel + 1);
						if(levelData != null)
						{
							collection = levelData.UpgradeResourceRequirements;
							_iTime = levelData.UpgradeTimeSeconds;
						}
					}
				}
			}

			return collection;
		}

		/// <summary>
		/// Reads the upgrade requirements and time of the given level directly, without looking at
		/// the base. time stays -1 when the building or level is not in master data.
		/// </summary>
		public static MDCollection<EResourceType,MDResourceAmount> GetBuildingConstructionCosts(this IBase _base, int _iMDBuildingId, int _iBuildingLevel, out int time)
		{
			MDCollection<EResourceType,MDResourceAmount> collection = new MDCollection<EResourceType,MDResourceAmount>();

			MDBuilding building = GameStaticData.MDMain.Instance.Buildings.GetById(_iMDBuildingId);

			time = -1;
			if(building != null)
			{
				MDBuildingLevelData levelData = building.LevelInformation.GetById(_iBuildingLevel);
					
				if(levelData != null)
				{
					collection = levelData.UpgradeResourceRequirements;
					time = levelData.UpgradeTimeSeconds;
				}
			}

			return collection;
		}

		/// <summary>
		/// Sums the build costs of several unit types, each multiplied by the amount at the same
		/// index in _iAmounts, which must be at least as long as _iMDUnitIds. Costs are taken at
		/// the player's unit upgrade level plus _iLevelOffset. Example: unit A costing 10 metal ×3
		/// and unit B costing 5 metal ×2 give 40 metal.
		/// </summary>
		public static MDCollection<EResourceType,MDResourceAmount> GetPlayerUnitConstructionCosts(this IBase _base, int[] _iMDUnitIds, int[] _iAmounts, int _iLevelOffset = 0)
		{
			MDCollection<EResourceType,MDResourceAmount> collection = new MDCollection<EResourceType,MDResourceAmount>();
			MDCollection<EResourceType,MDResourceAmount> collection2 = new MDCollection<EResourceType,MDResourceAmount>();

			for (int i=0;i<_iMDUnitIds.Length;i++)
			{
				MDUnit mdu = GameStaticData.MDMain.Instance.Units.GetByKey((EUnitType)_iMDUnitIds[i]);
				if (mdu != null)
				{
					MDUnitLevelData mdul = mdu.LevelInformation.GetById(DataManager.OwnPlayer.GetUnitUpgradeLevel(mdu)+_iLevelOffset);
					if (mdul != null)
					{
						collection2 = mdul.BuildResourceRequirements;

						foreach (MDResourceAmount cost in collection2)
						{
							// Entries of the same resource are merged. Each first occurrence is
							// copied into a new MDResourceAmount, so the += only touches objects
							// created here and never the master-data entries.
							MDResourceAmount res = collection.FirstOrDefault(el => el.Id == cost.Id);
							if (res != null)
							{
								res.Amount += cost.Amount * _iAmounts[i];
							}
							else
							{
								collection.Add(new MDResourceAmount{ Id = cost.Id, Amount = cost.Amount * _iAmounts[i] });
							}
						}
					}
				}
			}

			return collection;
		}

		/// <summary>
		/// A base counts as protected if its flag is set or its protection end step is still ahead
		/// of the current server step.
		/// </summary>
		public static bool IsProtected(this IBase _base)
		{
			return _base.IsProtected || _base.ProtectionEndStep > DataManager.GetCurrentServerStep();
		}

		/// <summary>
		/// Places a new building: pays its complete build cost at the headquarters level, adds it
		/// to the grid locally as a running construction, and asks the server to create it. The
		/// callback gets the server's error code.
		/// </summary>
		public static void BuildingCreate(this IBase _base, Int32 _mdBuildingId, IntVector2 _gridPosition, Int64 _premiumSpendingLimit, Action<ESimulationErrorCode> _callback = null)
		{
			if(_base == null) { return; }

            DataManager.GameStateCommand(delegate(AsyncCallback _asyncCb)
            {
                MDBuilding mdBuilding = MDMain.Instance.Buildings.GetById(_mdBuildingId);
                if (mdBuilding != null)
                {
                    // The cost is taken at the own main base's headquarters level, the same level
                    // written into UpgradeLevel below.
                    MDCollection<EResourceType, MDResourceAmount> levelData = mdBuilding.GetCompleteBuildResourceRequirements((int)DataManager.OwnPlayer.GetMainBase().PlayerHqLevel);

                    foreach (MDResourceAmount cost in levelData)
                    {
                        // Rounds half away from zero, so 2.5 becomes 3 and 12.5 becomes 13, where
                        // the default rounding would give 2 and 12.
                        cost.Amount = Math.Round(cost.Amount, MidpointRounding.AwayFromZero);
                    }

                    // The local building is added only when the resources could be removed and,
                    // unless Version.UseOldVersion is true, no building key exists yet at that
                    // cell index.
                    if (DataManager.OwnPlayer.RemoveResources(levelData, DataManager.OwnPlayer.GetMainBase().PlayerHqLevel, _premiumSpendingLimit) == true)
                    {
                        int gridIndex = _gridPosition.ToInt();

                        IBaseChangeable baseChangeable = _base.Changeable;
                        if (Version.UseOldVersion || baseChangeable.AllBuildingsKeys.Contains(gridIndex) == false)
                        {
                            IBuildingChangeable buildingChangeable = baseChangeable.AddBuildings(gridIndex);
                            buildingChangeable.Id = 0;
                            buildingChangeable.MDBuildingId = _mdBuildingId;
                            buildingChangeable.Coord = gridIndex;
                            buildingChangeable.HitpointRatio = 1;
                            buildingChangeable.BuildStartStep = DataManager.GetCurrentServerStep();
                            // Storing the headquarters level here lets BuildingCancel refund the
                            // same complete build cost and lets BuildingFinish know the level the
                            // construction ends at.
                            buildingChangeable.UpgradeLevel = DataManager.OwnPlayer.GetMainBase().PlayerHqLevel;
                            buildingChangeable.IsConstructionRunning = true;
                            buildingChangeable.SparklingNew = false;
                        }
                    }

                    // The request is begun whenever the master-data building exists, even when the
                    // local resource removal failed, so the server's answer is what the callback
                    // reports.
                    DataManager.GameStateChannel.BeginBuildingCreate(_mdBuildingId, _gridPosition.X, _gridPosition.Y, _premiumSpendingLimit, _asyncCb);
                }
            }
                            , (IAsyncResult _asyncResult) =>
                            {
                                ESimulationErrorCode result = (ESimulationErrorCode)DataManager.GameStateChannel.EndBuildingCreate(_asyncResult);

                                if (_callback != null)
                                { _callback(result); }
                            }
            );
		}

		/// <summary>
		/// Moves a building by removing it from its old cell and adding a copy at the new one, then
		/// asks the server to do the same.
		/// </summary>
		public static void BuildingMove(this IBase _base, IBuilding _building, IntVector2 _gridPosition, Action<ESimulationErrorCode> _callback = null)
		{
			Int32 iBuildingIndex = _gridPosition.ToInt();

			// A null argument or a move onto the building's current cell returns before any
			// command, so the callback is never invoked.
			if(_base == null || _building == null || _building.Coord == iBuildingIndex) { return; }

			DataManager.GameStateCommand(delegate(AsyncCallback _asyncCb)
			{
				IBuilding building = _base.AllBuildings.FirstOrDefault(el => el.Id == _building.Id);
				if(building != null)
				{
					IBaseChangeable baseChangeable = _base.Changeable;

					// With another building already on the target cell, there is neither a local
					// change nor a server request.
					IBuilding existingBuilding = baseChangeable.AllBuildings.FirstOrDefault(b => b.Coord == iBuildingIndex);
					if(existingBuilding == null)
					{
						// The old cell is removed first and every field is copied onto the new
						// entry, so the building keeps its id, level, hitpoints and construction
						// state at the new coordinate.
						baseChangeable.RemoveBuildings(_building.Coord);
						IBuildingChangeable buildingChangeable = baseChangeable.AddBuildings(iBuildingIndex);
						buildingChangeable.Id = building.Id;
						buildingChangeable.MDBuildingId = building.MDBuildingId;
						buildingChangeable.Coord = _gridPosition.ToInt();
						buildingChangeable.HitpointRatio = building.HitpointRatio;
						buildingChangeable.BuildStartStep = building.BuildStartStep;
						buildingChangeable.UpgradeLevel = building.UpgradeLevel;
						buildingChangeable.IsConstructionRunning = building.IsConstructionRunning;
						buildingChangeable.SparklingNew = building.SparklingNew;

						DataManager.GameStateChannel.BeginBuildingMove(_building.Id, _gridPosition.X, _gridPosition.Y, _asyncCb);
					}
				}
			},
			(IAsyncResult _asyncResult) =>
			{
				ESimulationErrorCode result = (ESimulationErrorCode)DataManager.GameStateChannel.EndBuildingMove(_asyncResult);

				if(_callback != null) { _callback(result); }
			});
		}

		public static event Changed<IBase, IBuilding, double> BuildingCollected;

        /// <summary>
        /// Moves a producing building's stored resource into the player's storage, limited by the
        /// free storage, and tells the server. The BuildingCollected event gets the amount.
        /// </summary>
        public static void BuildingCollect(this IBase _base, IBuilding _building, Action<ESimulationErrorCode> _callback = null)
	    {
            if (_base == null || _building == null) { return; }

	        IPlayer player = DataManager.OwnPlayer;
	        EResourceType resourceProductionType = _building.GetResourceProductionType();
            ResourceInfo resourceInfo = player.GetResourceInfo(resourceProductionType).Value;

	        long currentStep = DataManager.GetCurrentServerStep();

            double currentResourceAmount = _building.GetCurrentResourceAmount();

	        // Example: storage 1000 with 800 held leaves 200 free, so a building holding 350 gives
	        // 200 and keeps 150.
	        double fCollectionAmount = Math.Min(resourceInfo.Storage - resourceInfo.GetValue(currentStep), currentResourceAmount);
	        // When storage is full or the building holds nothing, no command is issued and the
	        // callback is never invoked.
	        if (fCollectionAmount > 0)
	        {
                DataManager.GameStateCommand(delegate(AsyncCallback _asyncCb)
                {
                    MDCollection<EResourceType, MDResourceAmount> collect = new MDCollection<EResourceType, MDResourceAmount>();
                    collect.Add(new MDResourceAmount() { Id = resourceProductionType, Amount = fCollectionAmount });
                    player.AddResources(collect, false);

                    IBuildingChangeable buildingChangeable = _building.Changeable;
                    // The building's remaining amount and its step are written together, so the
                    // amount is counted again from the collect step.
                    buildingChangeable.ResourceAmount = currentResourceAmount - fCollectionAmount;
                    buildingChangeable.ResourceStep = currentStep;

                    DataManager.GameStateChannel.BeginBuildingCollect(new long[] { _building.Id }, _asyncCb);

                    // The list is cleared before the building is added, so the tracking always
                    // describes only this collect.
                    m_lCollectingBuildings.Clear();
                    m_iCollectingBaseId = _base.Id;
                    m_lLastBuildingCollectStep = currentStep;

                    m_lCollectingBuildings.Add(_building.Id);

                    // The event fires inside the command delegate, after the request has begun,
                    // with the amount added locally.
                    if (BuildingCollected != null)
                    {
                        BuildingCollected(_base, _building, fCollectionAmount);
                    }
                },
                    (IAsyncResult _asyncResult) =>
                    {
                        ESimulationErrorCode result = (ESimulationErrorCode)DataManager.GameStateChannel.EndBuildingCollect(_asyncResult);

                        if (_callback != null)
                        { _callback(result); }
                    }
                );
	        }
		}

		/// <summary>
		/// Ends a running construction or upgrade at once, for premium currency up to
		/// _iPremiumSpendingLimit, and asks the server to do the same.
		/// </summary>
		public static void BuildingFinish(this IBase _base, IBuilding _building, Int64 _iPremiumSpendingLimit, Action<ESimulationErrorCode> _callback = null)
		{
			if(_base == null || _building == null || !_base.AllBuildings.Any(b => b.Id == _building.Id)) { return; }

			DataManager.GameStateCommand(delegate(AsyncCallback _asyncCb)
			{
				IBuilding building = _base.AllBuildings.FirstOrDefault(b => b.Id == _building.Id);
				// A start step above 0 means a build is running. Otherwise nothing happens locally
				// and no request is sent.
				if(building != null && building.BuildStartStep > 0)
				{
					int time;
					_base.GetBuildingConstructionCosts(building, out time);
					// The local finish is applied only when the limit does not exceed the user's
					// spendable premium currency. Example: limit 50 with 40 spendable skips the
					// local change, but the request is still sent.
					if(_iPremiumSpendingLimit <= DataManager.User.Inventory.GetSpendablePremiumCurrency())
					{
						IBuildingChangeable buildingChangeable = building.Changeable;
						// A new construction ends at the headquarters level and gets the
						// new-created notification. An upgrade just rises by one level.
						if(building.IsConstructionRunning)
						{
							buildingChangeable.UpgradeLevel = DataManager.OwnPlayer.GetMainBase().PlayerHqLevel;
							buildingChangeable.IsConstructionRunning = false;
							buildingChangeable.IsNewCreatedNotification = true;
						}
						else
						{
							buildingChangeable.UpgradeLevel = (short)(building.UpgradeLevel + 1);
						}
						buildingChangeable.BuildStartStep = -1;
						buildingChangeable.SparklingNew = true;
					}

					DataManager.GameStateChannel.BeginBuildingFinish(building.Id, _iPremiumSpendingLimit, _asyncCb);
				}
			},
			(IAsyncResult _asyncResult) =>
			{
				ESimulationErrorCode result = (ESimulationErrorCode)DataManager.GameStateChannel.EndBuildingFinish(_asyncResult);

				if(_callback != null) { _callback(result); }
			});
		}

		/// <summary>
		/// Clears the building's new-created notification locally and on the server.
		/// </summary>
		public static void BuildingRemoveIsNewCreatedNotification(this IBase _base, IBuilding _building, Action<ESimulationErrorCode> _callback = null)
		{
			if (_base == null || _building == null || !_base.AllBuildings.Any(b => b.Id == _building.Id))
			{
				return;
			}

			Action action = delegate()
			{
				DataManager.GameStateCommand(delegate(AsyncCallback _asyncCb)
				    {
				        IBuilding building = _base.AllBuildings.FirstOrDefault(b => b.Id == _building.Id);
				        if (building != null)
				        {
				            IBuildingChangeable buildingChangeable = building.Changeable;
				            buildingChangeable.IsNewCreatedNotification = false;

				            DataManager.GameStateChannel.BeginBuildingRemoveIsNewCreatedNotification(building.Id,
				                _asyncCb);
				        }
				    },
				    (IAsyncResult _asyncResult) =>
				        {
				            ESimulationErrorCode result =
				                (ESimulationErrorCode) DataManager.GameStateChannel.EndBuildingRemoveIsNewCreatedNotification(_asyncResult);

				            if (_callback != null)
				            {
				                _callback(result);
				            }
				        });
			};

            // While a network transaction is current, the command is handed to
            // DeferredExecuteOnAppThread instead of being issued inside that transaction.
            if (SyraLin.Network.Transaction.Current != null)
			{
				Application.Instance.DeferredExecuteOnAppThread(action, false);
			}
			else
			{
				action();
			}
		}

		/// <summary>
		/// Same flow as BuildingRemoveIsNewCreatedNotification, for the SparklingNew flag,
		/// including the deferral while a transaction is current.
		/// </summary>
		public static void BuildingRemoveSparklingNew(this IBase _base, IBuilding _building, Action<ESimulationErrorCode> _callback = null)
		{
			if(_base == null || _building == null || !_base.AllBuildings.Any(b => b.Id == _building.Id)) { return; }

			Action action = delegate()
			{
				DataManager.GameStateCommand(delegate(AsyncCallback _asyncCb)
				{
				    IBuilding building = _base.AllBuildings.FirstOrDefault(b => b.Id == _building.Id);
				    if (building != null)
				    {
				        IBuildingChangeable buildingChangeable = building.Changeable;
				        buildingChangeable.SparklingNew = false;

				        DataManager.GameStateChannel.BeginBuildingRemoveSparklingNew(building.Id, _asyncCb);
				    }
				},
				    (IAsyncResult _asyncResult) =>
				    {
				        ESimulationErrorCode result =
				            (ESimulationErrorCode) DataManager.GameStateChannel.EndBuildingRemoveSparklingNew(_asyncResult);

				        if (_callback != null)
				        {
				            _callback(result);
				        }
				    });
			};

            if (SyraLin.Network.Transaction.Current != null)
			{
				Application.Instance.DeferredExecuteOnAppThread(action, false);
			}
			else
			{
				action();
			}
		}

		/// <summary>
		/// Stops a running build, refunds its cost, and removes a new construction from the grid
		/// entirely.
		/// </summary>
		public static void BuildingCancel(this IBase _base, IBuilding _building, double _fProgressRefund = 0, Action<ESimulationErrorCode> _callback = null)
		{
			if(_base == null || _building == null || !_base.AllBuildings.Any(b => b.Id == _building.Id)) { return; }

			DataManager.GameStateCommand(delegate(AsyncCallback _asyncCb)
			{
				IBuilding building = _base.AllBuildings.FirstOrDefault(b => b.Id == _building.Id);
				if(building != null)
				{
				    int dummy;
					// Passing UpgradeLevel as the tech level refunds, for a new construction, the
					// complete build cost at the level stored when it was placed. For an upgrade
					// the override is ignored and the next level's upgrade cost is refunded.
					MDCollection<EResourceType,MDResourceAmount> levelData = _base.GetBuildingConstructionCosts(building, out dummy, building.UpgradeLevel);
					DataManager.OwnPlayer.AddResources(levelData, true);

					IBaseChangeable baseChangeable = _base.Changeable;
					if(building.IsConstructionRunning)
					{
						// Only a new construction is removed; a cancelled upgrade keeps its
						// current level and just loses its start step.
						baseChangeable.RemoveBuildings(building.Coord);
					}

					IBuildingChangeable buildingChangeable = building.Changeable;
					buildingChangeable.BuildStartStep = -1;
					buildingChangeable.SparklingNew = false;

					DataManager.GameStateChannel.BeginBuildingCancel(building.Id, _asyncCb);
				}
			},
			(IAsyncResult _asyncResult) =>
			{
				ESimulationErrorCode result = (ESimulationErrorCode)DataManager.GameStateChannel.EndBuildingCancel(_asyncResult);

				if(_callback != null) { _callback(result); }
			});
		}

		public static event Changed<IBuilding> BuildingUpgradeStarted;
		public static event Changed<IBuilding> BuildingUpgradeTechLevelUp;

		/// <summary>
		/// Pays for the next level. With _bInstant the level rises at once; otherwise the upgrade
		/// timer starts at the current step.
		/// </summary>
		public static void BuildingUpgrade(this IBase _base, IBuilding _building, Boolean _bInstant, Int64 _iPremiumSpendingLimit, Action<ESimulationErrorCode> _callback = null)
		{
			if(_base == null || _building == null || !_base.AllBuildings.Any(b => b.Id == _building.Id))
			{
				return;
			}

			DataManager.GameStateCommand(delegate(AsyncCallback _asyncCb)
			{
				IBuilding building = _base.AllBuildings.FirstOrDefault(b => b.Id == _building.Id);
				if(building != null)
				{
					MDBuilding mdBuilding = MDMain.Instance.Buildings.GetById(building.MDBuildingId);

					if(mdBuilding != null)
					{
						// The costs depend on _bInstant and are rounded half away from zero, so
						// 2.5 becomes 3.
						MDCollection<EResourceType,MDResourceAmount> levelData = mdBuilding.GetUpgradeResourceRequirements(building.UpgradeLevel + 1, _bInstant);

						foreach (MDResourceAmount cost in levelData)
						{
							cost.Amount = Math.Round(cost.Amount, MidpointRounding.AwayFromZero);
						}

						// The level passed along with the costs is the level being upgraded to.
						if (DataManager.OwnPlayer.RemoveResources(levelData, (short)(building.UpgradeLevel + 1), _iPremiumSpendingLimit))
						{
							IBuildingChangeable buildingChangeable = building.Changeable;

							// An instant upgrade finishes immediately and marks the building as
							// new. A timed one sets its start step, which the time-left and count
							// methods above read.
							if (_bInstant)
							{
								buildingChangeable.BuildStartStep = -1;
								buildingChangeable.UpgradeLevel = (short)(building.UpgradeLevel + 1);
								buildingChangeable.SparklingNew = true;
							}
							else
							{
								buildingChangeable.SparklingNew = false;
								buildingChangeable.BuildStartStep = DataManager.GetCurrentServerStep();
							}

							if (BuildingUpgradeStarted != null)
							{
								BuildingUpgradeStarted(building);
							}
						}

					}
					// The request is begun whenever the building is found, even if the master-data
					// lookup or the local payment failed.
					DataManager.GameStateChannel.BeginBuildingUpgrade(building.Id, _bInstant, _iPremiumSpendingLimit, _asyncCb);
				}
			},
			(IAsyncResult _asyncResult) =>
			{
				ESimulationErrorCode result = (ESimulationErrorCode)DataManager.GameStateChannel.EndBuildingUpgrade(_asyncResult);

				if(_callback != null) { _callback(result); }
			});
		}

		#region upgrade research

		public static event Changed<EUpgradeType, int, int> LevelUpgradeStarted;
		public static event Changed<EUpgradeType, int> LevelUpgradeTechLevelUp;

		/// <summary>
		/// Finishes the active fuel rod for premium currency, playing the collect effect on the
		/// nuclear power plant for the amount in the active slot.
		/// </summary>
		public static void UseFuelRodFinish(this IBase _base, Int64 _iPremiumSpendingLimit, Action<ESimulationErrorCode> _callback)
		{
            double fAmount = 0;
            int activeFuelRodSlot = _base.FuelRodActiveSlot;
            // FuelRodActiveSlot selects one of the four slot values; any other value leaves the
            // amount at 0.
            switch (activeFuelRodSlot)
			{
                case 0:
                    fAmount = _base.FuelRodSlot0;
                    break;
                case 1:
                    fAmount = _base.FuelRodSlot1;
                    break;
                case 2:
                    fAmount = _base.FuelRodSlot2;
                    break;
                case 3:
                    fAmount = _base.FuelRodSlot3;
                    break;
		    }

            DataManager.GameStateCommand(delegate(AsyncCallback _asyncCb)
			{
                    // The effect is played only while the player's progress resource is below its
                    // storage.
                    if (DataManager.OwnPlayer.ProgressResourceAmount < DataManager.OwnPlayer.ProgressResourceStorage)
                    {
                        IBuilding nppBuilding = GetNuclearPowerPlantBuilding(_base);

                        VisBuilding visB = Application.Instance.BaseView.VisBuildingGetAtCoord(new IntVector2(nppBuilding.Coord));
                        visB.PlayCollectEffect(_base, nppBuilding, fAmount);
                    }

				DataManager.GameStateChannel.BeginUseFuelRodFinish(_iPremiumSpendingLimit, _asyncCb);
			},
			(IAsyncResult _asyncResult) =>
			{
				ESimulationErrorCode result = (ESimulationErrorCode)DataManager.GameStateChannel.EndUseFuelRodFinish(_asyncResult);

				if(_callback != null) { _callback(result); }
			});
		}

		/// <summary>
		/// Sends only the cancel request. No local state is changed, so the local view follows
		/// whatever the server sends back.
		/// </summary>
		public static void UseFuelRodCancel(this IBase _base, Action<ESimulationErrorCode> _callback)
		{
            DataManager.GameStateCommand(delegate(AsyncCallback _asyncCb)
			{
				DataManager.GameStateChannel.BeginUseFuelRodCancel(_asyncCb);
			},
			(IAsyncResult _asyncResult) =>
			{
				ESimulationErrorCode result = (ESimulationErrorCode)DataManager.GameStateChannel.EndUseFuelRodCancel(_asyncResult);

				if(_callback != null) { _callback(result); }
			});
		}

		/// <summary>
		/// Completes running research for premium currency: locally the entry rises one level and
		/// its research start step is cleared.
		/// </summary>
		public static void LevelUpgradeFinish(this IBase _base, ELevelUpResearchType _eResearchType, LevelUpgradeId _researchId, Int64 _iPremiumSpendingLimit, Action<ESimulationErrorCode> _callback = null)
		{
			if(_base == null) { return; }
			IPlayer currentPlayer = DataManager.OwnPlayer;

			DataManager.GameStateCommand(delegate(AsyncCallback _asyncCb)
			{
				// Entries are looked up by the combined id built from the upgrade type and
				// master-data id.
				Int32 iIdAndType = LevelUpgradeId.GetIdByMDBIdAndType(_researchId.UpgradeType, _researchId.MDBId);
				ILevelUpgrade upgradeLevel = currentPlayer.AllUpgradeLevels.FirstOrDefault(q => q.UpgradeIdAndType == iIdAndType);
				if(upgradeLevel != null)
				{
					// As in BuildingFinish, the local change needs the limit to fit the spendable
					// premium currency, while the request is sent either way.
					if(_iPremiumSpendingLimit <= DataManager.User.Inventory.GetSpendablePremiumCurrency())
					{
						ILevelUpgradeChangeable upgradeLevelChangeable = upgradeLevel.Changeable;
						upgradeLevelChangeable.UpgradeLevel = (short)(upgradeLevel.UpgradeLevel + 1);
						upgradeLevelChangeable.ResearchStartStep = -1;
						upgradeLevelChangeable.SparklingNew = true;
					}
				}
				DataManager.GameStateChannel.BeginLevelUpgradeFinish(_base.Id, (Byte)_researchId.UpgradeType, _researchId.MDBId, _iPremiumSpendingLimit, _asyncCb);
			},
			(IAsyncResult _asyncResult) =>
			{
				ESimulationErrorCode result = (ESimulationErrorCode)DataManager.GameStateChannel.EndLevelUpgradeFinish(_asyncResult);

				if(_callback != null) { _callback(result); }
			});
		}

		/// <summary>
		/// Starts research of the next level of a unit or tactical weapon: checks the status, pays
		/// the rounded cost, records the research locally and asks the server.
		/// </summary>
		public static void LevelUpgrade(this IBase _base, LevelUpgradeId _levelUpgradeId, Int64 _iPremiumSpendingLimit, Action<ESimulationErrorCode> _callback = null)
		{
			if(_base == null) { return; }

			short iLevel = 0;
		    short iNextUpgradeLevel = 0;
			EUnitLevelUpStatus status = EUnitLevelUpStatus.Invalid;
			MDCollection<EResourceType, MDResourceAmount> costs = null;
			int iResearchTime;
            EUpgradeType researchType = _levelUpgradeId.UpgradeType;
            // Both branches give the status, the next level and that level's research cost. The
            // research time output is not used here.
            switch (researchType)
            {
                case GameStaticData.EUpgradeType.UnitLevel:
                    status = _base.GetUnitNextResearchableLevel(_levelUpgradeId.MDBId, out iNextUpgradeLevel, out iLevel);
                    costs = _base.GetUnitLevelUpCosts(_levelUpgradeId.MDBId, iNextUpgradeLevel, out iResearchTime);
                    break;
                case GameStaticData.EUpgradeType.TacticalWeapon:
                    status = _base.GetTacticalWeaponNextResearchableLevel(_levelUpgradeId.MDBId, out iNextUpgradeLevel, out iLevel);
                    costs = _base.GetTacticalWeaponLevelUpCosts(_levelUpgradeId.MDBId, iNextUpgradeLevel, out iResearchTime);
                    break;
            }

			// Rounding changes the fresh collection built by the cost methods, not master data.
			foreach (MDResourceAmount cost in costs)
			{
				cost.Amount = Math.Round(cost.Amount, MidpointRounding.AwayFromZero);
			}

			// Any status other than Ok returns without a command, so the callback is never
			// invoked.
			if(status != EUnitLevelUpStatus.Ok) { return; }

			DataManager.GameStateCommand(delegate(AsyncCallback _asyncCb)
			{
				// When the resources cannot be removed locally, no request is sent and the
				// callback is never invoked.
				if(DataManager.OwnPlayer.RemoveResources(costs, iNextUpgradeLevel, _iPremiumSpendingLimit))
				{
					// An existing entry is reused; otherwise a new one is added under the same
					// combined id. In both cases the stored level is the level researched from,
					// e.g. 2 while level 3 is researched, and LevelUpgradeFinish adds the 1.
					if(DataManager.OwnPlayer.AllUpgradeLevelsKeys.Contains(_levelUpgradeId.RawId))
					{
						ILevelUpgrade upgradeLevel = DataManager.OwnPlayer.GetUpgradeLevels(_levelUpgradeId.RawId);

						upgradeLevel.Changeable.ResearchStartStep = DataManager.GetCurrentServerStep();
						upgradeLevel.Changeable.SparklingNew = false;

						// 0 will cause unlock without upgrade
						upgradeLevel.Changeable.UpgradeLevel = (short)Math.Max(0, iNextUpgradeLevel - 1);
					}
					else
					{
						IPlayerChangeable playerChangeable = DataManager.OwnPlayer.Changeable;
						ILevelUpgradeChangeable upgradeLevel = playerChangeable.AddUpgradeLevels(_levelUpgradeId.RawId);

						upgradeLevel.Changeable.ResearchStartStep = DataManager.GetCurrentServerStep();
						upgradeLevel.Changeable.SparklingNew = false;

						// 0 will cause unlock without upgrade
						upgradeLevel.Changeable.UpgradeLevel = (short)Math.Max(0, iNextUpgradeLevel - 1);
						upgradeLevel.Changeable.UpgradeIdAndType = _levelUpgradeId.RawId;
					}

					// The event passes the upgrade type, the combined id and the master-data id.
					if (LevelUpgradeStarted != null)
					{
						LevelUpgradeStarted(_levelUpgradeId.UpgradeType, _levelUpgradeId.RawId, _levelUpgradeId.MDBId);
					}

					DataManager.GameStateChannel.BeginLevelUpgrade(_base.Id, (Byte)_levelUpgradeId.UpgradeType, _levelUpgradeId.MDBId, _iPremiumSpendingLimit, _asyncCb);
				}
			},
			(IAsyncResult _asyncResult) =>
			{
				ESimulationErrorCode result = (ESimulationErrorCode)DataManager.GameStateChannel.EndLevelUpgrade(_asyncResult);
				if(_callback != null) { _callback(result); }
			});
		}

		/// <summary>
		/// Cancels running research: the cost of the level being researched is refunded and the
		/// entry is removed locally. _fProgressRefund is not read.
		/// </summary>
		public static void LevelUpgradeCancel(this IBase _base, LevelUpgradeId _researchId, double _fProgressRefund = 0, Action<ESimulationErrorCode> _callback = null)
		{
			if(_base == null) { return; }

			DataManager.GameStateCommand(delegate(AsyncCallback _asyncCb)
			{
				// Only an entry with a running research, one whose start step is not -1, can be
				// cancelled.
				ILevelUpgrade upgradeLevel = DataManager.OwnPlayer.AllUpgradeLevels.FirstOrDefault(q => q.UpgradeIdAndType == _researchId.RawId && q.ResearchStartStep != -1);
				if(upgradeLevel != null)
				{
                    short iLevel = 0;
                    short iNextUpgradeLevel = 0;
                    MDCollection<EResourceType, MDResourceAmount> costs = null;
                    int iResearchTime;

                    EUpgradeType researchType = _researchId.UpgradeType;
                    switch (researchType)
                    {
                        case GameStaticData.EUpgradeType.UnitLevel:
                            // With the entry present the next researchable level is its stored
                            // level plus one. Example: researching level 3 stores 2, so the
                            // level-3 research cost is refunded.
                            _base.GetUnitNextResearchableLevel(_researchId.MDBId, out iNextUpgradeLevel, out iLevel);
                            costs = _base.GetUnitLevelUpCosts(_researchId.MDBId, iNextUpgradeLevel, out iResearchTime);
                            break;
                        case GameStaticData.EUpgradeType.TacticalWeapon:
                            _base.GetTacticalWeaponNextResearchableLevel(_researchId.MDBId, out iNextUpgradeLevel, out iLevel);
                            costs = _base.GetTacticalWeaponLevelUpCosts(_researchId.MDBId, iNextUpgradeLevel, out iResearchTime);
                            break;
                    }

					// Removal happens after the refund lookup, so the level checks still see the
					// research entry for this id.
					DataManager.OwnPlayer.Changeable.RemoveUpgradeLevels(upgradeLevel.UpgradeIdAndType);

					// The refund returns the cost of the level under research.
					DataManager.OwnPlayer.AddResources(costs, false);

					DataManager.GameStateChannel.BeginLevelUpgradeCancel(_base.Id, (Byte)_researchId.UpgradeType, _researchId.MDBId, _asyncCb);
				}
			},
			(IAsyncResult _asyncResult) =>
			{
				ESimulationErrorCode result = (ESimulationErrorCode)DataManager.GameStateChannel.EndLevelUpgradeCancel(_asyncResult);

				if(_callback != null) { _callback(result); }
			});
		}

		/// <summary>
		/// Copies the research costs of one tactical weapon level into new entries, merging
		/// repeated resource ids. The research time stays -1 when the weapon or level is missing.
		/// </summary>
		public static MDCollection<EResourceType,MDResourceAmount> GetTacticalWeaponLevelUpCosts(this IBase _base, Int32 _iTWId, Int32 _iUpgradeLevel, out Int32 _iResearchTimeSeconds)
		{
			MDCollection<EResourceType,MDResourceAmount> collection = new MDCollection<EResourceType,MDResourceAmount>();
			MDCollection<EResourceType,MDResourceAmount> collection2 = new MDCollection<EResourceType,MDResourceAmount>();

			_iResearchTimeSeconds = -1;

			MDTacticalWeapon mdtw = GameStaticData.MDMain.Instance.TacticalWeapons.GetByKey((GameStaticData.ETacticalWeapon)_iTWId);
			if (mdtw != null)
			{
				MDTacticalWeaponLevelData mdtwl = mdtw.LevelInformation.GetById(_iUpgradeLevel);
				if (mdtwl != null)
				{
					collection2 = mdtwl.ResearchResourceRequirements;

					foreach (MDResourceAmount cost in collection2)
					{
						MDResourceAmount res = collection.FirstOrDefault(el => el.Id == cost.Id);
						if (res != null)
						{
							res.Amount += cost.Amount;
						}
						else
						{
							collection.Add(new MDResourceAmount{ Id = cost.Id, Amount = cost.Amount });
						}
					}

					_iResearchTimeSeconds = mdtwl.ResearchTimeSeconds;
				}
			}

			return collection;
		}

		/// <summary>
		/// Works out the next tactical weapon level the base could research and why it may not be
		/// possible. The checks run in a fixed order: master data, consumable unlock, offense
		/// research building, top level, headquarters level, offense research building level.
		/// </summary>
		public static EUnitLevelUpStatus GetTacticalWeaponNextResearchableLevel(this IBase _base, Int32 _iMDTWId, out Int16 _iLevel, out Int16 _iUnlockLevel)
		{
			_iLevel = 1;
			_iUnlockLevel = 1;

			MDTacticalWeapon mdtw = GameStaticData.MDMain.Instance.TacticalWeapons.GetByKey((GameStaticData.ETacticalWeapon)_iMDTWId);
			if (mdtw == null || mdtw.BuildingRequirements == null)
			{
				return EUnitLevelUpStatus.Invalid;
			}

			IPlayer player = DataManager.OwnPlayer;

            // A weapon that needs unlocking and has no research entry yet gets
            // UnitUnlockedByConsumable, with the unlock level taken from the first item whose
            // effect unlocks it.
            if (mdtw.NeedsUnlock && !player.HasUpgradeLevel(new LevelUpgradeId(EUpgradeType.TacticalWeapon, _iMDTWId)))
			{
				MDItem item = GameStaticData.MDMain.Instance.Items.FirstOrDefault(i => i.IsUnlockTacticalWeapon(_iMDTWId));
				if (item != null)
				{
					MDItemEffectUnlockTacticalWeapon obj;
					if (item.TryGetItemEffect<MDItemEffectUnlockTacticalWeapon>(out obj))
					{
						_iUnlockLevel = (short)obj.Level;
					}
				}

				return EUnitLevelUpStatus.UnitUnlockedByConsumable;
			}

			// The requirement keyed by the Headquarters aspect gives the headquarters level needed
			// before research is possible.
			MDBuildingRequirement offenseResearchRequirement = mdtw.BuildingRequirements.GetByKey(EAspectType.Headquarters);
			if (offenseResearchRequirement != null)
			{
				_iUnlockLevel = (short)offenseResearchRequirement.Level;
			}

			// The building is found through the master-data entry of each building in the base,
			// taking the first one that is offense research.
			IBuilding offenseResearchBuilding = _base.AllBuildings.FirstOrDefault(b => GameStaticData.MDMain.Instance.Buildings.GetById(b.MDBuildingId).IsOffenseResearch());
			if (offenseResearchBuilding == null)
			{
				return EUnitLevelUpStatus.OffenseResearchBuildingMissing;
			}

			ILevelUpgrade upgradeLevel = player.GetUpgradeLevels(LevelUpgradeId.GetIdByMDBIdAndType(GameStaticData.EUpgradeType.TacticalWeapon, _iMDTWId));
			// Without a research entry, the next level is the offense research building's level.
			// Example: building level 4 and no entry give 4.
			if(upgradeLevel == null) { _iLevel = (short)(offenseResearchBuilding.UpgradeLevel - 1); }
			else
			{
				_iLevel = upgradeLevel.UpgradeLevel;
			}
			_iLevel++;

			// A level missing from the weapon's level list means the current level is the top one.
			if (mdtw.LevelInformation.GetById(_iLevel) == null)
			{
				return EUnitLevelUpStatus.UnitReachedMaxLevel;
			}

			// Example: an unlock level of 5 with headquarters at level 4 gives UnitNotUnlocked
			// even when the research building is high enough.
			if (_base.PlayerHqLevel < _iUnlockLevel)
			{
				return EUnitLevelUpStatus.UnitNotUnlocked;
			}

			// The next level may not exceed the offense research building's level. Example: entry
			// at level 2 makes the next level 3, which a level-2 building refuses.
			if (offenseResearchBuilding.UpgradeLevel < _iLevel)
			{
				return EUnitLevelUpStatus.OffenseResearchBuildingTooLow;
			}

			return EUnitLevelUpStatus.Ok;
		}

		/// <summary>
		/// Same merge as the tactical weapon costs, for a unit level's research costs.
		/// </summary>
		public static MDCollection<EResourceType,MDResourceAmount> GetUnitLevelUpCosts(this IBase _base, Int32 _iMDUnitId, Int32 _iUpgradeLevel, out Int32 _iResearchTimeSeconds)
		{
			MDCollection<EResourceType,MDResourceAmount> collection = new MDCollection<EResourceType,MDResourceAmount>();
			MDCollection<EResourceType,MDResourceAmount> collection2 = new MDCollection<EResourceType,MDResourceAmount>();

			_iResearchTimeSeconds = -1;

			MDUnit mdu = GameStaticData.MDMain.Instance.Units.GetByKey((EUnitType)_iMDUnitId);
			if (mdu != null)
			{
				MDUnitLevelData mdul = mdu.LevelInformation.GetById(_iUpgradeLevel);
				if (mdul != null)
				{
					collection2 = mdul.ResearchResourceRequirements;

					foreach (MDResourceAmount cost in collection2)
					{
						MDResourceAmount res = collection.FirstOrDefault(el => el.Id == cost.Id);
						if (res != null)
						{
							res.Amount += cost.Amount;
						}
						else
						{
							collection.Add(new MDResourceAmount{ Id = cost.Id, Amount = cost.Amount });
						}
					}

					_iResearchTimeSeconds = mdul.ResearchTimeSeconds;
				}
			}

			return collection;
		}

		/// <summary>
		/// Research time of one unit level from master data; -1 for a null base or a missing unit
		/// or level.
		/// </summary>
		public static Int32 GetUnitResearchTimeSeconds(this IBase _base, Int32 _iMDUnitId, Int32 _iUpgradeLevel)
		{
			Int32 iResearchTimeInSeconds = -1;

			if (_base != null)
			{
				MDUnit mdu = GameStaticData.MDMain.Instance.Units.GetByKey((EUnitType)_iMDUnitId);
				if (mdu != null)
				{
					MDUnitLevelData mdul = mdu.LevelInformation.GetById(_iUpgradeLevel);
					if (mdul != null)
					{
						iResearchTimeInSeconds = mdul.ResearchTimeSeconds;
					}
				}
			}

			return iResearchTimeInSeconds;
		}

		/// <summary>
		/// Research time of one tactical weapon level; -1 when the base, weapon or level is
		/// missing.
		/// </summary>
		public static Int32 GetTacticalWeaponResearchTimeSeconds(this IBase _base, Int32 _iMDTacticalWeaponId, Int32 _iUpgradeLevel)
		{
			Int32 iResearchTimeInSeconds = -1;

			if (_base != null)
			{
				MDTacticalWeapon mdtw = GameStaticData.MDMain.Instance.TacticalWeapons.GetByKey((GameStaticData.ETacticalWeapon)_iMDTacticalWeaponId);
				if (mdtw != null)
				{
					MDTacticalWeaponLevelData mdtwl = mdtw.LevelInformation.GetById(_iUpgradeLevel);
					if (mdtwl != null)
					{
						iResearchTimeInSeconds = mdtwl.ResearchTimeSeconds;
					}
				}
			}

			return iResearchTimeInSeconds;
		}

		/// <summary>
		/// Works out the next unit level the base could research. Offense units depend on the
		/// offense research building, mobile defense units on the defense research building, and
		/// every other unit is Invalid.
		/// </summary>
		public static EUnitLevelUpStatus GetUnitNextResearchableLevel(this IBase _base, Int32 _iMDUnitId, out Int16 _iLevel, out Int16 _unlockLevel)
		{
			_iLevel = 1;
			_unlockLevel = 1;

			MDUnit mdu = GameStaticData.MDMain.Instance.Units.GetByKey((EUnitType)_iMDUnitId);
			if (mdu == null || mdu.BuildingRequirements == null)
			{
				return EUnitLevelUpStatus.Invalid;
			}

			IPlayer player = DataManager.OwnPlayer;

            // A unit that needs unlocking and has no entry yet gets UnitUnlockedByConsumable, with
            // the unlock level taken from the first item that unlocks it.
            if (mdu.NeedsUnlock == true && player.HasUpgradeLevel(new LevelUpgradeId(EUpgradeType.UnitLevel, _iMDUnitId)) == false)
			{
				MDItem item = GameStaticData.MDMain.Instance.Items.FirstOrDefault(i => i.IsUnlockUnitOffense(_iMDUnitId));
				if (item != null)
				{
					MDItemEffectUnlockUnitOffense obj;
					if (item.TryGetItemEffect<MDItemEffectUnlockUnitOffense>(out obj))
					{
						_unlockLevel = (short)obj.Level;
					}
				}

				return EUnitLevelUpStatus.UnitUnlockedByConsumable;
			}

			IBuilding neededResearchBuilding = null;
			var researchType = ELevelUpResearchType.None;

			if(mdu.Side == ECombatSide.Offense)
			{
				researchType = ELevelUpResearchType.Offense;
                neededResearchBuilding = _base.AllBuildings.FirstOrDefault(b => GameStaticData.MDMain.Instance.Buildings.GetById(b.MDBuildingId).IsOffenseResearch());
			}
			else if(mdu.IsMobileDefense)
			{
				researchType = ELevelUpResearchType.Defense;
				neededResearchBuilding = _base.AllBuildings.FirstOrDefault(b => GameStaticData.MDMain.Instance.Buildings.GetById(b.MDBuildingId).IsDefenseResearch());
			}
			else
			{
				return EUnitLevelUpStatus.Invalid;
			}

			MDBuildingRequirement buildingRequirement = null;

			switch (researchType)
			{
				case ELevelUpResearchType.Defense:
				case ELevelUpResearchType.Offense:
					// Both research types read the requirement keyed by the Headquarters aspect as
					// the unlock level.
					buildingRequirement = mdu.BuildingRequirements.GetByKey(EAspectType.Headquarters);
					break;
			}



			if (buildingRequirement != null)
			{
				_unlockLevel = (short)buildingRequirement.Level;
			}

			// A missing research building gets the status of its own type: offense or defense.
			if (neededResearchBuilding == null)
			{
				switch (researchType)
				{
					case ELevelUpResearchType.Offense:
						return EUnitLevelUpStatus.OffenseResearchBuildingMissing;
					case ELevelUpResearchType.Defense:
						return EUnitLevelUpStatus.DefenseResearchBuildingMissing;
				}
			}

			// Without an entry the next level is the research building's level; with an entry it
			// is one above the stored level. Example: building level 4 and no entry give 4, and an
			// entry at 2 gives 3.
			ILevelUpgrade upgradeLevel = player.GetUpgradeLevels(LevelUpgradeId.GetIdByMDBIdAndType(GameStaticData.EUpgradeType.UnitLevel, _iMDUnitId));
			if (upgradeLevel == null)
			{
				_iLevel = neededResearchBuilding.UpgradeLevel;
			}
			else
			{
				_iLevel = upgradeLevel.UpgradeLevel;
				_iLevel++;
			}



			if (mdu.LevelInformation.GetById(_iLevel) == null)
			{
				return EUnitLevelUpStatus.UnitReachedMaxLevel;
			}

			if (_base.PlayerHqLevel < _unlockLevel)
			{
				return EUnitLevelUpStatus.UnitNotUnlocked;
			}

			// The research building must be at least at the next level, and the status names which
			// building is too low.
			if (neededResearchBuilding.UpgradeLevel < _iLevel)
			{
				switch (researchType)
				{
					case ELevelUpResearchType.Offense:
						return EUnitLevelUpStatus.OffenseResearchBuildingTooLow;
					case ELevelUpResearchType.Defense:
						return EUnitLevelUpStatus.DefenseResearchBuildingTooLow;
				}
			}

			return EUnitLevelUpStatus.Ok;
		}

		#endregion upgrade research

		#region player efficiency

		/// <summary>
		/// The headquarters can rise only while the player's tech level is above it; any other
		/// building only while the headquarters is above it. Example: headquarters 5 allows a
		/// level-4 building to upgrade, but not a level-5 one.
		/// </summary>
		public static Boolean CanUpgradeBuilding(this IBase _base, IBuilding _building)
		{
			if(_building.IsHeadquarters())
			{
				return DataManager.OwnPlayer.GetTechLevel() > _building.UpgradeLevel;
			}
			else
			{
				return _base.GetHeadquartersLevel() > _building.UpgradeLevel;
			}
		}

		/// <summary>
		/// A base is the own player's base when its id matches the player's MainBase id.
		/// </summary>
		public static Boolean IsOwnPlayerBase(this IBase _base)
		{
			return DataManager.OwnPlayer.MainBase == _base.Id;
		}

        /// <summary>
        /// Sums the aspects of the base's finished buildings into a fresh dictionary and stores it
        /// as the shared result that GetAspectValue reads. It has to run again after any change to
        /// the buildings.
        /// </summary>
        public static void ComputeAspects(this IBase _base)
        {
	        IPlayer player = DataManager.OwnPlayer;
            Dictionary<EAspectType, double> dAspects = new Dictionary<EAspectType, double>(32);

            dAspects.Add(EAspectType.ResourceDeposit, 0);
            dAspects.Add(EAspectType.GrindStorage, 0);
            dAspects.Add(EAspectType.ResourceMetalStorage, 0);
            dAspects.Add(EAspectType.SpeedupStorage, 0);
            dAspects.Add(EAspectType.ResourcePremiumInvestedStorage, 0);
            dAspects.Add(EAspectType.ConvertBonusResourceGrindAmount, 0);
            dAspects.Add(EAspectType.ResourceGrindStorageRaid, 0);

            dAspects.Add(EAspectType.ResourcePlasmaStorage, 0);
            dAspects.Add(EAspectType.ProgressStorage, 0);
            dAspects.Add(EAspectType.ResourcePremiumStorage, 0);
            dAspects.Add(EAspectType.CoolantStorage, 0);

            dAspects.Add(EAspectType.ResourceGrindStorageBonus, 0);
            dAspects.Add(EAspectType.ResourceMetalStorageBonus, 0);
            dAspects.Add(EAspectType.ResourceOilStorageBonus, 0);

            // The storages of command and support points, and the production per hour the
            // resource tooltips and notifications read, are seeded too: the calculator only sums
            // the aspects it is given.
            dAspects.Add(EAspectType.CommandPointStorage, 0);
            dAspects.Add(EAspectType.SupportPointStorage, 0);

            dAspects.Add(EAspectType.GrindProductionPerHour, 0);
            dAspects.Add(EAspectType.GrindProductionPerHourBuilding, 0);
            dAspects.Add(EAspectType.ProgressProductionPerHour, 0);
            dAspects.Add(EAspectType.ProgressProductionPerHourBuilding, 0);
            dAspects.Add(EAspectType.SpeedupProductionPerHour, 0);
            dAspects.Add(EAspectType.SpeedupProductionPerHourBuilding, 0);
            dAspects.Add(EAspectType.CoolantProductionPerHour, 0);
    
	        // Every master-data building's slot aspect is seeded too. Dictionary.Add throws on a
	        // repeated key, so slot aspects must differ from each other and from the keys above.
	        foreach (MDBuilding b in GameStaticData.MDMain.Instance.Buildings)
	        {
		        if(b.SlotAspect != EAspectType.None) { dAspects.Add(b.SlotAspect, 0); }
	        }
            
	        ValueCalculator calc = new ValueCalculator(dAspects.Keys);

            // Buildings still under initial construction add nothing. Upgrading buildings add the
            // aspects of their current level, together with their building-wide aspects.
            foreach (IBuilding iBuilding in _base.AllBuildings)
            {
		        if (iBuilding.IsConstructionRunning == false)
		        {
			        MDBuilding mdBuilding = GameStaticData.MDMain.Instance.Buildings.GetById(iBuilding.MDBuildingId);
			        if (mdBuilding != null)
			        {
				        if (mdBuilding.Aspects != null)
				        {
					        calc.AddAspect(mdBuilding.Aspects);
				        }
				        MDBuildingLevelData mdBuildingLevel = mdBuilding.LevelInformation.GetById(iBuilding.UpgradeLevel);
				        if(mdBuildingLevel != null && mdBuildingLevel.Aspects != null)
				        {
					        calc.AddAspect(mdBuildingLevel.Aspects);
				        }
			        }
		        }
            }

	        // The results go into the same dictionary that was seeded, which then replaces the
	        // shared result for every caller.
	        calc.ComputeAdd(dAspects);

            m_dBaseAspectResults = dAspects;
        }

        /// <summary>
        /// Reads the last ComputeAspects result and ignores _base. An aspect that was not computed,
        /// or any aspect before the first ComputeAspects call, gives 0.
        /// </summary>
        public static double GetAspectValue(this IBase _base, EAspectType _aspectType)
        {
            double fValue;
            if (m_dBaseAspectResults.TryGetValue(_aspectType, out fValue))
            {
                return fValue;
            }
            return 0d;
        }

        /// <summary>
        /// For each requirement, counts the finished buildings at or above the required level that
        /// carry the required aspect, either for the whole building or for their current level. A
        /// null or empty requirement set passes.
        /// </summary>
        public static bool CheckBuildRequirements(this IBase _base, MDCollection<EAspectType, MDBuildingRequirement> _requirements)
        {
            if (_requirements != null)
            {
                foreach (MDBuildingRequirement requirement in _requirements)
                {
                    int iAmountFound = 0;

                    foreach (IBuilding building in _base.AllBuildings)
                    {
                        if (building.UpgradeLevel >= requirement.Level && building.IsConstructionRunning == false)
                        {
                            MDBuilding mdBuilding = GameStaticData.MDMain.Instance.Buildings.GetById(building.MDBuildingId);

                            EAspectType uniqueAspect = mdBuilding.GetUniqueAspect();

                            // A building with a unique aspect counts only for a requirement on
                            // that very aspect.
                            if (uniqueAspect == EAspectType.None || uniqueAspect == requirement.Id)
                            {
                                if (mdBuilding.Aspects != null && mdBuilding.Aspects.GetByKey(requirement.Id) != null)
                                {
                                    iAmountFound++;
                                }
                                else
                                {
                                    MDBuildingLevelData mdl = mdBuilding.LevelInformation.GetById(building.UpgradeLevel);
                                    if (mdl != null && mdl.Aspects != null && mdl.Aspects.GetByKey(requirement.Id) != null)
                                    {
                                        iAmountFound++;
                                    }
                                }
                            }
                        }
                    }

                    // Example: a requirement of amount 2 met by one building fails at once,
                    // without checking the remaining requirements.
                    if (iAmountFound < requirement.Amount)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Builds the capped boost info from the base's stored boost step, base value, delta and
        /// minimum.
        /// </summary>
        public static ResourceInfoCapped GetDefenseBoostInfo(this IBase _base)
        {
            return GetDefenseBoostInfo(_base.DefenseBoostStep, _base.DefenseBoostBase, _base.DefenseBoostDelta, _base.DefenseBoostMin);
        }

        private static ResourceInfoCapped GetDefenseBoostInfo(long _iStep, double _fBase, double _fDelta, double _fMin)
        {
            return new ResourceInfoCapped(_iStep, _fBase, _fDelta, 72057594037927936d, _fMin);
        }

        /// <summary>
        /// The client's NPC base object is its copy of the server's base.
        /// </summary>
        public static INPCBase GetICopy(this INPCBase _base)
        {
            return _base;
        }

        extension(IPlayer _player)
        {
            /// <summary>
            /// The boost of the player's main base, taken now.
            /// </summary>
            public BaseBoostInfo BaseBoostInfo
            {
                get
                {
                    // The boost is read from the base the world holds under the player's MainBase
                    // id and evaluated at the current server step.
                    IBase mainBase = DataManager.World.GetBases(_player.MainBase);
                    return new BaseBoostInfo(mainBase.GetDefenseBoostInfo(), DataManager.GetCurrentServerStep());
                }
            }
        }

        extension(INPCBase _base)
        {
            /// <summary>
            /// The NPC base's boost, taken now.
            /// </summary>
            public BaseBoostInfo BaseBoostInfo
            {
                // Evaluated at the current server step, like the player's main base boost.
                get { return new BaseBoostInfo(GetDefenseBoostInfo(_base.DefenseBoostStep, _base.DefenseBoostBase, _base.DefenseBoostDelta, _base.DefenseBoostMin), DataManager.GetCurrentServerStep()); }
            }

            // Goes through BaseBoostInfo, so each read evaluates the boost at the current step.
            public double CurrentDefenseBoost
            {
                get { return _base.BaseBoostInfo.CurrentDefenseBoost; }
            }

            /// <summary>
            /// The boost as the region network info holds it: taken at the step the server sent
            /// it for.
            /// </summary>
            public BaseBoostInfo RegionTargetNetworkInfo
            {
                get { return new BaseBoostInfo(GetDefenseBoostInfo(_base.DefenseBoostStep, _base.DefenseBoostBase, _base.DefenseBoostDelta, _base.DefenseBoostMin), _base.DefenseBoostStep); }
            }

            /// <summary>
            /// The highest boost a base reaches: the top tier of the master data's boost values.
            /// </summary>
            public double DefenseBoostMax
            {
                get { return MDMain.Instance.Globals.DefenseBoostValues.SegmentBaseValuePercent6; }
            }
        }

	    /// <summary>
	    /// Asks the server for support info about a receiving base. The SupportInfoChanged event
	    /// and then the callback get the result. The returned handle is set inside the command
	    /// delegate, so it is null if that delegate has not run yet when GameStateCommand returns.
	    /// </summary>
	    public static ICancelableAssyncResult GetSupportInfo(this IBase _base, Int64 _receiverBaseId, Int32 _targetType, Action<SupportInfoResult> _callback = null)
	    {
		    ICancelableAssyncResult result = null;
            DataManager.GameStateCommand(delegate(AsyncCallback _asyncCb)
		    {
		        result = DataManager.GameStateChannel.BeginSupportGetInfo(_receiverBaseId, _targetType, _asyncCb);
		    },
		        (IAsyncResult _asyncResult) =>
		        {
		            SupportInfoResult rval = DataManager.GameStateChannel.EndSupportGetInfo(_asyncResult);

		            if (SupportInfoChanged != null)
		            { SupportInfoChanged(rval); }

		            if (_callback != null)
		            { _callback(rval); }
		        });

		    return result;
	    }

	    /// <summary>
	    /// Pays the current speedup cost locally and sends the chosen units as support to the
	    /// receiving base.
	    /// </summary>
	    public static ICancelableAssyncResult SendSupport(this IBase _base, Int64 _receiverBaseId, Int32 _targetType, Int32[] _aMDUnitIds, Single _fCurrentSpeedupCost, Int64 _iPremiumSpendingLimit, Action<SupportInfoResult> _callback = null)
        {
            ICancelableAssyncResult result = null;
            DataManager.GameStateCommand(delegate(AsyncCallback _asyncCb)
            {
                    MDCollection<EResourceType, MDResourceAmount> costs = new MDCollection<EResourceType, MDResourceAmount>();
                    costs.Add(new MDResourceAmount { Id = GameStaticData.EResourceType.SpeedupResource, Amount = _fCurrentSpeedupCost });
                    // The speedup cost is taken locally, and the request is begun whatever
                    // RemoveResources returns.
                    DataManager.OwnPlayer.RemoveResources(costs, DataManager.OwnPlayer.GetMainBase().PlayerHqLevel, _iPremiumSpendingLimit);

                    result = DataManager.GameStateChannel.BeginSupportSend(_base.Id, _receiverBaseId, _targetType,
                        _aMDUnitIds, _iPremiumSpendingLimit, _asyncCb);
                },
                (IAsyncResult _asyncResult) =>
                {
                    SupportInfoResult rval = DataManager.GameStateChannel.EndSupportSend(_asyncResult);

                    if (SupportInfoChanged != null)
                    { SupportInfoChanged(rval); }

                    if (_callback != null)
                    { _callback(rval); }

                    // After the event and the callback, the base's support info is refreshed
                    // through BaseListenerController.
                    Data.BaseListenerController.UpdateSupportInfo(_base.Id);
                });

            return result;
        }

		/// <summary>
		/// Removes one supporting unit. It follows the same order as SendSupport: event, callback,
		/// then the support info refresh. There is no local resource change.
		/// </summary>
		public static ICancelableAssyncResult ScrapSupport(this IBase _base, Int64 _receiverBaseId, Int32 _targetType, Int64 _iUnitId, Action<SupportInfoResult> _callback = null)
        {
			ICancelableAssyncResult result = null;

            DataManager.GameStateCommand(delegate(AsyncCallback _asyncCb)
		    {
				result = DataManager.GameStateChannel.BeginSupportScrap(_receiverBaseId, _targetType, _iUnitId, _asyncCb);
            },
            (IAsyncResult _asyncResult) =>
            {
                SupportInfoResult rval = DataManager.GameStateChannel.EndSupportScrap(_asyncResult);

				if (SupportInfoChanged != null)
				{ SupportInfoChanged(rval); }

				if (_callback != null)
				{ _callback(rval); }

				Data.BaseListenerController.UpdateSupportInfo(_base.Id);
            });

            return result;
		}

		public static event Changed<SupportInfoResult> SupportInfoChanged;

        /// <summary>
        /// Finds the first master-data building whose level-1 production is the grind resource,
        /// reads its GrindStorageHoursBuilding aspect once, and caches the value. When no such
        /// building exists the value stays -1 and the scan repeats on every call.
        /// </summary>
        public static double GetBuildingStorageHours(this IBase _base)
        {
            if(s_fBuildingStorageHours<0) {
                MDCollection<MDBuilding> buildings = GameStaticData.MDMain.Instance.Buildings;
                foreach (MDBuilding building in buildings)
                {
                    double amount;
                    double duration;
                    EResourceType productionType = building.GetResourceProduction(1, out amount, out duration);
                    if (productionType == EResourceType.GrindResource)
                    {
                        s_fBuildingStorageHours = building.Aspects.GetByKey(EAspectType.GrindStorageHoursBuilding).Value;
                        break;
                    }
                }
            }
            return s_fBuildingStorageHours;
        }

	    /// <summary>
	    /// Finishes every running build whose remaining time has a premium price of 0.
	    /// _finishedAllCallback runs once all of those finishes report Ok, or at once when none of
	    /// the builds is free.
	    /// </summary>
	    public static void FinishAllFreeSpeedupConstrutions(this IBase _base, Action _finishedAllCallback = null)
	    {
	        if (_base != null)
	        {
	            var buildingsUnderConstruction = _base.AllBuildings.Where(q => q.BuildStartStep != -1);
	            int bucCount = buildingsUnderConstruction.Count();

	            if (bucCount > 0)
	            {
	                System.Action<ESimulationErrorCode> callback = null;

	                int iWaitForFinishBuilding = 0;

	                List<Tuple<IBuilding, int>> buildingTimeList = new List<Tuple<IBuilding, int>>();

	                foreach (IBuilding b in buildingsUnderConstruction)
	                {
	                    // Time left is taken at each building's own UpgradeLevel, and a finish is
	                    // free when the premium exchange for that many seconds is 0.
	                    int iTimeLeft = _base.GetBuildingConstructionTimeLeftForTechLevel(b, b.UpgradeLevel);

	                    long iExchange = MDTimeExchange.GetConstructionPremiumExchange(iTimeLeft);
	                    if (iExchange == 0)
	                    {
	                        iWaitForFinishBuilding++;
	                        // Each free finish raises the shared counter before it starts, and
	                        // every successful result lowers it. The finish is sent with a premium
	                        // limit of 0.
	                        _base.BuildingFinish(b, 0, callback = delegate(ESimulationErrorCode result)
	                        {
	                            if (result == ESimulationErrorCode.Success)
	                            {
	                                iWaitForFinishBuilding--;
	                            }
	                            if (iWaitForFinishBuilding == 0)
	                            {
	                                if (_finishedAllCallback != null)
	                                {
	                                    _finishedAllCallback();
	                                }
	                            }
	                        });
	                    }
	                }
	                // With no free finish started there is nothing to wait for.
	                if (iWaitForFinishBuilding == 0 && _finishedAllCallback != null)
	                {
	                    _finishedAllCallback();
	                }
	            }
	            else
	            {
	                if (_finishedAllCallback != null)
	                {
	                    _finishedAllCallback();
	                }
	            }
	        }
	    }

		#endregion player efficiency

		/// <summary>
		/// A version change puts the static fields back to their initial values.
		/// </summary>
		internal static void VersionChangeReset()
		{
			m_iCollectingBaseId = 0;
			m_lCollectingBuildings = new List<long>();
			m_lLastBuildingCollectStep = 0;
			m_dBaseAspectResults = new Dictionary<EAspectType, double>();
			// Restoring -1 makes the next GetBuildingStorageHours call read master data again.
			s_fBuildingStorageHours = -1;
			BuildingCollected = default;
			BuildingUpgradeStarted = default;
			BuildingUpgradeTechLevelUp = default;
			LevelUpgradeTechLevelUp = default;
			SupportInfoChanged = default;
		}

		internal static void VersionChangeRestart()
		{
		}

		internal static void VersionChangeInit()
		{
		}
	}
}
