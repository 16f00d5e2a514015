/*
 * Extension methods on IBuilding that look up the building's master data by MDBuildingId in
 * MDMain.Instance.Buildings and answer frontend questions about it: footprint offset, building
 * type, meshes and shadow decals, repair progress and resource production. Resource values come
 * from wrapping the building's ResourceStep, ResourceAmount, ResourceDelta and ResourceStorage in
 * a ResourceInfo and evaluating it at DataManager.GetCurrentServerStep(), so results change as
 * server steps advance. Several methods branch on Version.UseOldVersion to the _Old variants at
 * the end of the class. The collect-state check chains GetResourceProductionType,
 * IsPackageCollectable, IsMinimumCollectableAmountReached and GetCurrentResourceAmount. Most
 * lookups return a neutral value such as a zero vector, false, an empty string, None or null when
 * master data is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyraLin.Math;
using GameState;
using SimulationShared;
using Frontend.Data;
using GameStaticData;
using SyraLin.Diagnostic;

namespace Frontend.DataExtensions
{
    /// <summary>
    /// Holds no fields; every method reads master data and the current server step at call time, so
    /// nothing is cached between calls.
    /// </summary>
    public static class BuildingExtensions
    {
        #region Extensions for IBuilding

        /// <summary>
        /// Returns half the footprint size on X and Z, with Y kept at 0; for example, Square_2x1
        /// gives (1.0, 0, 0.5). Shapes not listed in the switch, and buildings without master data,
        /// get Vector3.Zero.
        /// </summary>
        public static Vector3 GetGridCenterOffset(this IBuilding _building)
        {
            var mdBuilding = _building.GetMasterData();

            if (mdBuilding != null)
            {
                switch (mdBuilding.Shape)
                {
                case EBuildingShape.Square_1x1:
                    return new Vector3(0.5f, 0.0f, 0.5f);
                
                case EBuildingShape.Square_1x2:
                    return new Vector3(0.5f, 0.0f, 1.0f);

                case EBuildingShape.Square_2x1:
                    return new Vector3(1.0f, 0.0f, 0.5f);

                case EBuildingShape.Square_2x2:
                    return new Vector3(1.0f, 0.0f, 1.0f);
                }
            }

            return Vector3.Zero;
        }

        /// <summary>
        /// Unlike most methods here, this accepts a null building and returns false for it.
        /// </summary>
        public static bool IsHeadquarters(this IBuilding _building)
        {
            if (_building == null)
            {
                return false;
            }

            var mdBuilding = MDMain.Instance.Buildings.GetById(_building.MDBuildingId);
            return mdBuilding != null && mdBuilding.IsHeadquarters();
        }

        /// <summary>
        /// Only headquarters open the level-up window, so this rule lives in one place.
        /// </summary>
        public static bool ShowsLevelUpWindow(this IBuilding _building)
        {
            return _building.IsHeadquarters();
        }

        public static bool IsNuclearPowerPlant(this IBuilding _building)
        {
            var mdBuilding = MDMain.Instance.Buildings.GetById(_building.MDBuildingId);
            return mdBuilding != null && mdBuilding.IsNuclearPowerPlant();
        }

        /// <summary>
        /// Returns null when the id has no master data entry, which is the case that callers such
        /// as GetGridCenterOffset check for.
        /// </summary>
        public static MDBuilding GetMasterData(this IBuilding _building)
        {
            var mdBuilding = MDMain.Instance.Buildings.GetById(_building.MDBuildingId);
            return mdBuilding ?? null;
        }

        /// <summary>
        /// Looks up the building entry by id, then the unit by that entry's Unit key, and returns
        /// null if either lookup finds nothing.
        /// </summary>
        public static MDUnit GetMDUnit(this IBuilding _building)
        {
            var mdBuilding = MDMain.Instance.Buildings.GetById(_building.MDBuildingId);
            if (mdBuilding != null)
            {
                var mdUnit = MDMain.Instance.Units.GetByKey(mdBuilding.Unit);
                if (mdUnit != null)
                {
                    return mdUnit;
                }
            }

            return null;
        }

        /// <summary>
        /// An empty string rather than null is returned for missing master data, so callers can
        /// display the result directly.
        /// </summary>
        public static string GetDisplayName(this IBuilding _building)
        {
            var mdBuilding = MDMain.Instance.Buildings.GetById(_building.MDBuildingId);

            if (mdBuilding != null)
            {
                return mdBuilding.Visuals.DisplayName;
            }

            return string.Empty;
        }

        public static bool IsDefenseResearch(this IBuilding _building)
        {
            var mdBuilding = MDMain.Instance.Buildings.GetById(_building.MDBuildingId);

            return mdBuilding != null && mdBuilding.IsDefenseResearch();
        }

        public static bool IsOffenseResearch(this IBuilding _building)
        {
            var mdBuilding = MDMain.Instance.Buildings.GetById(_building.MDBuildingId);

            return mdBuilding != null && mdBuilding.IsOffenseResearch();
        }

        /// <summary>
        /// Only research buildings can be busy: a building counts as busy when its research track
        /// (offense or defense) has research in progress for the own player. A building of both
        /// kinds is busy if either track is running.
        /// </summary>
        public static bool IsBusy(this IBuilding _building)
        {
            if (_building.IsOffenseResearch() && DataManager.OwnPlayer.GetCurrentResearchInProgress(ELevelUpResearchType.Offense) != null)
            {
                return true;
            }

            if (_building.IsDefenseResearch() && DataManager.OwnPlayer.GetCurrentResearchInProgress(ELevelUpResearchType.Defense) != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The FTUE gate comes first: until the player has unlocked BuildingContextMove, no
        /// building is movable, whatever its master data says.
        /// </summary>
        public static bool IsUserMovable(this IBuilding _building, EFTUEProgress _eFTUEProgress)
        {
            if (!DataManager.OwnPlayer.HasFTUEComponentUnlocked(EUIUnlockableComponents.BuildingContextMove))
            {
                return false;
            }

            var mdBuilding = MDMain.Instance.Buildings.GetById(_building.MDBuildingId);
            return mdBuilding != null && mdBuilding.IsUserMovable();
        }

        public static bool IsResourceBuilding(this IBuilding _building)
        {
            var mdBuilding = MDMain.Instance.Buildings.GetById(_building.MDBuildingId);
            return mdBuilding != null && mdBuilding.IsResourceProductionBuilding();
        }

        /// <summary>
        /// A nuclear power plant is mapped to ProgressResource before the master data's own
        /// production type is consulted. A null building or missing master data gives None.
        /// </summary>
        public static EResourceType GetResourceProductionType(this IBuilding _building)
        {
            if (_building != null)
            {
                var mdBuilding = MDMain.Instance.Buildings.GetById(_building.MDBuildingId);
                
                if (mdBuilding != null)
                {
                    if (mdBuilding.IsNuclearPowerPlant())
                    {
                        return EResourceType.ProgressResource;
                    }
                    else
                    {
                        return mdBuilding.GetResourceProductionType();
                    }
                }
            }

            return EResourceType.None;
        }

        public static double GetResourceOverflow(this IBuilding _building)
        {
            // Overflow is evaluated at the current server step.
            return _building.GetResourceInfo().GetOverflow(DataManager.GetCurrentServerStep());
        }

        /// <summary>
        /// Builds a new ResourceInfo on each call from the four stored fields. These fields
        /// describe the resource state at ResourceStep, and GetValue and the prediction methods
        /// extrapolate from there.
        /// </summary>
        public static ResourceInfo GetResourceInfo(this IBuilding _building)
        {
            return new ResourceInfo(_building.ResourceStep, _building.ResourceAmount, _building.ResourceDelta, _building.ResourceStorage);
        }

        public static double GetCurrentResourceAmount(this IBuilding _building)
        {
            if (Version.UseOldVersion)
            {
                return GetCurrentResourceAmount_Old(_building);
            }

            return _building.GetResourceInfo().GetValue(DataManager.GetCurrentServerStep());
        }

        /// <summary>
        /// Asks ResourceInfo for the step at which the amount reaches ResourceStorage and converts
        /// the remaining steps to seconds. For example, at step 1000 with a predicted step of 1600,
        /// the 600 steps are converted; a predicted step of 900 is clamped to 0 steps.
        /// </summary>
        public static long GetTimeUntilStorageFullSeconds(this IBuilding _building)
        {
            if (Version.UseOldVersion)
            {
                return GetTimeUntilStorageFullSeconds_Old(_building);
            }

            long lCurrentStep = DataManager.GetCurrentServerStep();
            var resourceInfo = _building.GetResourceInfo();
            long lPredictedStep = resourceInfo.PredictResourceAvailabilityStep(lCurrentStep, _building.ResourceStorage);
            long lDeltaSteps = Math.Max(0, lPredictedStep - lCurrentStep);

            return DataManager.GetSecondsForSteps(lDeltaSteps);
        }

        /// <summary>
        /// The threshold is a whole unit: an amount of 0.99 is not collectable, while 1.0 is. A
        /// null building gives false.
        /// </summary>
        public static bool IsMinimumCollectableAmountReached(this IBuilding _building)
        {
            bool bIsCollectable = false;
            if (_building != null)
            {
                double amount = _building.GetCurrentResourceAmount();
                bIsCollectable = amount >= 1.0;
            }

            return bIsCollectable;
        }

        /// <summary>
        /// Picking boxes depend on both the upgrade level and the set index. A new empty list is
        /// returned for missing master data, so callers can iterate without a null check.
        /// </summary>
        public static List<MDPickingBox> GetPickingBoxes(this IBuilding _building, int _setIndex)
        {
            var mdBuilding = MDMain.Instance.Buildings.GetById(_building.MDBuildingId);

            if (mdBuilding != null)
            {
                return mdBuilding.GetPickingBoxSet(_building.UpgradeLevel, _setIndex);
            }

            return new List<MDPickingBox>();
        }

        /// <summary>
        /// Turns the repair-adjusted health ratio into a mesh state through
        /// MDAssetReference.GetMeshState and then performs the same lookup as the overload that
        /// takes an explicit state.
        /// </summary>
        public static MDMeshInfo GetMesh(this IBuilding _building, EAssetType _type, long _iLastCombatStep, int _setIndex)
        {
            var mdBuilding = MDMain.Instance.Buildings.GetById(_building.MDBuildingId);
            var meshState = MDAssetReference.GetMeshState(_building.GetCurrentHealthRatio(_iLastCombatStep));
            if (mdBuilding != null)
            {
                var mesh = mdBuilding.GetMesh(_building.UpgradeLevel, _type, meshState, _setIndex);
                return mesh;
            }

            return null;
        }

        public static MDMeshInfo GetMesh(this IBuilding _building, EAssetType _type, EMeshState _state, int _setIndex)
        {
            var mdBuilding = MDMain.Instance.Buildings.GetById(_building.MDBuildingId);
            if (mdBuilding != null)
            {
                var mesh = mdBuilding.GetMesh(_building.UpgradeLevel, _type, _state, _setIndex);
                return mesh;
            }

            return null;
        }

        /// <summary>
        /// A missing decal entry is thrown inside the try block, caught, and reported through
        /// DebugManager.ReportWarning, so the caller gets null instead of an exception. A direction
        /// outside the four cases also falls through to null.
        /// </summary>
        public static string GetMeshShadowDecal(this IBuilding _building, EDirection _direction, int _setIndex)
        {
            if (Version.UseOldVersion)
            {
                return GetMeshShadowDecal_Old(_building, _direction, _setIndex);
            }

            var mdBuilding = MDMain.Instance.Buildings.GetById(_building.MDBuildingId);
            if (mdBuilding != null)
            {
                try
                {
                    var shadowDecal = mdBuilding.GetShadowDecals(_building.UpgradeLevel, _setIndex);
                    if (shadowDecal == null)
                    {
                        throw new Exception(string.Format("BuildingExtensions.cs:GetMeshShadowDecal: ShadowDecals undefined for building with MDId {0}, Unit {1}, level {2}, setindex {3}", _building.MDBuildingId, mdBuilding.Unit.ToString(), _building.UpgradeLevel, _setIndex));
                    }

                    switch (_direction)
                    {
                        case EDirection.Up: return shadowDecal.Up;
                        case EDirection.Down: return shadowDecal.Down;
                        case EDirection.Left: return shadowDecal.Left;
                        case EDirection.Right: return shadowDecal.Right;
                    }
                }
                catch (Exception _e)
                {
                    DebugManager.ReportWarning(_e);
                }
            }

            return null;
        }

        public static double GetCurrentHealthRatio(this IBuilding _building, long _iLastCombatStep)
        {
            // A stored ratio at or above 1 returns exactly 1 without reading the server clock.
            if (_building.HitpointRatio >= 1.0)
            {
                return 1.0;
            }

            long lCurrentStep = DataManager.GetCurrentServerStep();
            // Health climbs linearly from the stored ratio by 1/MaxRepairTimeSeconds per second
            // since the last combat, and is capped at 1. For example, with 0.4 stored, a repair
            // time of 100 and 30 seconds elapsed, the result is 0.4 + 0.3 = 0.7. The step count is
            // converted to seconds first.
            long lStepDelta = lCurrentStep - _iLastCombatStep;

            return Math.Min(
                        1.0,
                        _building.HitpointRatio
                        + (1.0 / (double)MDMain.Instance.Base.MaxRepairTimeSeconds * (double)DataManager.GetSecondsForSteps(lStepDelta)));
        }

        /// <summary>
        /// A building is classified only when the player has a stockpile for its resource type and
        /// either the package is collectable or the delay is ignored. The checks then run in order:
        /// local amount at or below 1, then both below capacity, then global below capacity, else
        /// GlobalFull. Example: a local amount of 50/100 with a global amount of 900/1000 gives
        /// LocalNotFullGlobalNotFull; 100/100 with 900/1000 gives LocalFullGlobalNotFull; any local
        /// amount with 1000/1000 gives GlobalFull. An amount of exactly 1.0 passes
        /// IsMinimumCollectableAmountReached but is NotCollectable here, because this check uses
        /// &lt;=.
        /// </summary>
        public static EBuildingCollectResourceState GetBuildingCollectResourceState(this IBuilding _building, IPlayer _ownPlayer, long _iLastCollectionTime, bool _bIgnoreCollectionTimeDelay = false)
        {
            if (Version.UseOldVersion)
            {
                return GetBuildingCollectResourceState_Old(_building, _ownPlayer, _iLastCollectionTime, _bIgnoreCollectionTimeDelay);
            }

            EBuildingCollectResourceState state = EBuildingCollectResourceState.NotCollectable;

            var playerResourceStockpileOpt = _ownPlayer.GetResourceInfo(_building.GetResourceProductionType());
            if (playerResourceStockpileOpt.HasValue && (_building.IsPackageCollectable(_iLastCollectionTime) || _bIgnoreCollectionTimeDelay))
            {
                ResourceInfo playerResourceStockpile = playerResourceStockpileOpt.Value;

                double resourceAmount = _building.GetCurrentResourceAmount();
                double resourceStorage = _building.ResourceStorage;
                double playerResource = playerResourceStockpile.GetValue(DataManager.GetCurrentServerStep());
                double storageLevel = playerResourceStockpile.Storage;

                if (resourceAmount <= 1.0)
                {
                    state = EBuildingCollectResourceState.NotCollectable;
                }
                else if (resourceAmount < resourceStorage && playerResource < storageLevel)
                {
                    state = EBuildingCollectResourceState.LocalNotFullGlobalNotFull;
                }
                else if (playerResource < storageLevel)
                {
                    state = EBuildingCollectResourceState.LocalFullGlobalNotFull;
                }
                else
                {
                    state = EBuildingCollectResourceState.GlobalFull;
                }
            }
            else
            {
                state = EBuildingCollectResourceState.NotCollectable;
            }

            return state;
        }

        /// <summary>
        /// A non-producing building is collectable only if it is a nuclear power plant, which
        /// returns true without checking the amount or the delay. A producing building uses the
        /// CollectTimeSeconds of its current level (0 if the level entry or master data is
        /// missing). It must have at least 1.0 stored and either have passed the delay or belong to
        /// a player whose FTUE progress is at or before S1_AfterTrainingCenterBuild.
        /// _iLastCollectionTime is compared against server steps; for example, a last collection at
        /// step 1000 with a delay of 600 steps allows collection from step 1600 on.
        /// </summary>
        public static bool IsPackageCollectable(this IBuilding _building, long _iLastCollectionTime)
        {
            int iCollectSeconds = 0;
            var mdBuilding = MDMain.Instance.Buildings.GetById(_building.MDBuildingId);

            if (mdBuilding != null)
            {
                if (!mdBuilding.IsResourceProductionBuilding())
                {
                    if (mdBuilding.IsNuclearPowerPlant())
                    {
                        return true;
                    }

                    return false;
                }
                else
                {
                    var levelData = mdBuilding.LevelInformation.GetById(_building.UpgradeLevel);
                    if (levelData != null)
                    {
                        iCollectSeconds = levelData.CollectTimeSeconds;
                    }
                }
            }

            return _building.IsMinimumCollectableAmountReached() && ((_iLastCollectionTime + DataManager.GetStepsForSeconds(iCollectSeconds)) <= DataManager.GetCurrentServerStep() || DataManager.OwnPlayer.FTUEProgress <= (short)EFTUEProgress.S1_AfterTrainingCenterBuild);
        }

        /// <summary>
        /// Checks whether a level entry with id UpgradeLevel + 1 exists. When _bAccountForUpgrading
        /// is set and BuildStartStep &gt; 0, it looks for UpgradeLevel + 2, treating the running
        /// upgrade as done. Example: at level 3 while upgrading, with levels 1 to 4 defined, it
        /// looks for 5 and returns true. A null LevelInformation counts as max level, while a null
        /// building or missing master data returns false.
        /// </summary>
        public static bool MaxLevelReached(this IBuilding _building, bool _bAccountForUpgrading = false)
        {
            bool bReturn = false;
            if(_building != null)
            {
                var mdBuilding = MDMain.Instance.Buildings.GetById(_building.MDBuildingId);

                if(mdBuilding != null)
                {
                    int iIndex = 1;
                    if (_bAccountForUpgrading && _building.BuildStartStep > 0)
                    {
                        iIndex++;
                    }

                    bReturn = mdBuilding.LevelInformation == null || !mdBuilding.LevelInformation.Any(el => el.Id == (_building.UpgradeLevel + iIndex));
                }
            }

            return bReturn;
        }
        
        /// <summary>
        /// Any BuildStartStep other than -1 blocks collection, as does running construction or an
        /// amount below 1.0.
        /// </summary>
        public static bool CanCollectResources(this IBuilding _building)
        {
            if (_building.IsConstructionRunning || _building.BuildStartStep != -1 || !_building.IsMinimumCollectableAmountReached())
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Computes the same value as the ResourceInfo path in GetCurrentResourceAmount, evaluated
        /// at the current server step.
        /// </summary>
        public static double GetCurrentResourceAmount_Old(this IBuilding _building)
        {
            var resourceInfo = new ResourceInfo(_building.ResourceStep, _building.ResourceAmount, _building.ResourceDelta, _building.ResourceStorage);
            return resourceInfo.GetValue(DataManager.GetCurrentServerStep());
        }

        /// <summary>
        /// Uses the same prediction, clamp and step-to-seconds conversion as
        /// GetTimeUntilStorageFullSeconds.
        /// </summary>
        public static long GetTimeUntilStorageFullSeconds_Old(this IBuilding _building)
        {
            long lCurrentStep = DataManager.GetCurrentServerStep();
            var resourceInfo = new ResourceInfo(_building.ResourceStep, _building.ResourceAmount, _building.ResourceDelta, _building.ResourceStorage);
            long lPredictedStep = resourceInfo.PredictResourceAvailabilityStep(lCurrentStep, _building.ResourceStorage);
            long lDeltaSteps = Math.Max(0, lPredictedStep - lCurrentStep);

            return DataManager.GetSecondsForSteps(lDeltaSteps);
        }

        /// <summary>
        /// Picks the decal string for the direction from the entry for the building's level and set
        /// index. Missing master data or an unmatched direction returns null.
        /// </summary>
        public static string GetMeshShadowDecal_Old(this IBuilding _building, EDirection _direction, int _setIndex)
        {
            var mdBuilding = MDMain.Instance.Buildings.GetById(_building.MDBuildingId);
            if (mdBuilding != null)
            {
                var shadowDecal = mdBuilding.GetShadowDecals(_building.UpgradeLevel, _setIndex);

                switch (_direction)
                {
                    case EDirection.Up: return shadowDecal.Up;
                    case EDirection.Down: return shadowDecal.Down;
                    case EDirection.Left: return shadowDecal.Left;
                    case EDirection.Right: return shadowDecal.Right;
                }
            }

            return null;
        }

        /// <summary>
        /// Follows the same order as GetBuildingCollectResourceState, except that only an amount at
        /// or below 0 is NotCollectable. For example, 0.5 against a storage of 100, with global
        /// capacity free, gives LocalNotFullGlobalNotFull here but NotCollectable in the other
        /// method.
        /// </summary>
        public static EBuildingCollectResourceState GetBuildingCollectResourceState_Old(this IBuilding _building, IPlayer _ownPlayer, long _iLastCollectionTime, bool _bIgnoreCollectionTimeDelay = false)
        {
            var state = EBuildingCollectResourceState.NotCollectable;

            var playerResourceStockpileOpt = _ownPlayer.GetResourceInfo(_building.GetResourceProductionType());
            if (playerResourceStockpileOpt.HasValue && (_building.IsPackageCollectable(_iLastCollectionTime) || _bIgnoreCollectionTimeDelay))
            {
                ResourceInfo playerResourceStockpile = playerResourceStockpileOpt.Value;

                double resourceAmount = _building.GetCurrentResourceAmount();
                double resourceStorage = _building.ResourceStorage;
                double playerResource = playerResourceStockpile.GetValue(DataManager.GetCurrentServerStep());
                double storageLevel = playerResourceStockpile.Storage;

                if (resourceAmount <= 0.0)
                {
                    state = EBuildingCollectResourceState.NotCollectable;
                }
                else if (resourceAmount < resourceStorage && playerResource < storageLevel)
                {
                    state = EBuildingCollectResourceState.LocalNotFullGlobalNotFull;
                }
                else if (playerResource < storageLevel)
                {
                    state = EBuildingCollectResourceState.LocalFullGlobalNotFull;
                }
                else
                {
                    state = EBuildingCollectResourceState.GlobalFull;
                }
            }
            else
            {
                state = EBuildingCollectResourceState.NotCollectable;
            }

            return state;
        }

        #endregion
    }
}
