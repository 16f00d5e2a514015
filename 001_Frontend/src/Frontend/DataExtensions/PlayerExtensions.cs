/*
 * Extends the game-state player interface with client-side helpers for resources, research levels,
 * attack checks, region searches, super weapons, client config values and FTUE gates. Read-only
 * helpers work from the player, from its main base looked up through DataManager.World, and from
 * static data under MDMain.Instance. Every server request goes through
 * DataManager.GameStateCommand. Its begin delegate may first change local player data through
 * Changeable and then starts the channel call, and its end delegate finishes the call and passes
 * the result to an optional callback. Resource amounts travel as ResourceInfo copies:
 * GetResourceInfo builds one from player fields, callers read or change it at the current server
 * step, and SetResourceInfo writes it back. A tech-level cache, a crane maximum and the
 * OwnPlayerAllianceLoaded event live in static members shared by all players and are cleared by
 * the reset methods at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SyraLin.Math;
using SyraLin.Network;
using SyraLin.Config;

using GameState;
using GameStateUser;
using GameStateServer;

using SimulationShared;
using SimulationShared.Combat;

using GameStaticData;

using Frontend.Data;

using Frontend.View;
using Frontend.View.Region;
using Frontend.View.Region.VisEntities;


/*
 * EXTENSION METHOD file for GameState::Player 
 */
namespace Frontend.DataExtensions
{
    /// <summary>
    /// Everything here is static, so the tech-level cache, the crane maximum and the
    /// OwnPlayerAllianceLoaded event are shared by every player passed in rather than kept per
    /// player.
    /// </summary>
    public static class PlayerExtensions
    {
        // -----------------------------------------------------------------------
        // Internal caching
        // -----------------------------------------------------------------------
        private static long s_iPlayerTechPower = -1;
        /// <summary>
        /// Holds the level cached for the TechPower stored in s_iPlayerTechPower, the field above.
        /// Both start at -1, so the first GetTechLevel call does a lookup unless TechPower is
        /// itself -1.
        /// </summary>
        private static int s_iPlayerTechLevel = -1;
        /// <summary>
        /// Filled only by CalculateMaxAmountPurchasableConstructionCranes. Until that runs, and
        /// again after either reset method, GetMaxAmountPurchasableConstructionCranes returns 0.
        /// </summary>
        private static int s_iMaxAmountPurchasableConstructionCranes = 0;

        // -----------------------------------------------------------------------
        // Helper
        // -----------------------------------------------------------------------
        /// <summary>
        /// Gets the faction asset type a certain player and alliance would get. 
        /// The own faction relation is most important, because that 'overwrites' all unfriendly relations
        /// </summary>
        /// <param name="_player">The own player.</param>
        /// <param name="_iIdPlayer">The id of the other player to check.</param>
        /// <param name="_iIdAlliance">The id of the other alliance to check.</param>
        /// <returns>The faction relation.</returns>
        public static EAssetType GetFactionAssetType(this GameState.IPlayer _player, long _iIdPlayer, long _iIdAlliance)
        {
            // The own player id is tested before any alliance id, so the player's own asset is
            // Player1 even when an alliance id is passed with it. Example: for own player 7 in
            // alliance 3, the query (7, 9) gives Player1 and the query (8, 3) gives Alliance1.
            if (_iIdPlayer == _player.PlayerId)
            {
                return EAssetType.Player1;
            }
            else if (_iIdAlliance > 0)
            {
                // From here on a positive alliance id alone decides the result and the player id
                // is not looked at again. Another player inside the own alliance therefore counts
                // as Alliance1, not Player2.
                if (_iIdAlliance == _player.AllianceId)
                {
                    return EAssetType.Alliance1;
                }
                else
                {
                    // Relations are read from the own player's alliance as GetAlliance resolves
                    // it. When no alliance is found, every foreign alliance ends as Alliance2.
                    GameState.IAlliance alliance = _player.GetAlliance();
                    if (alliance != null)
                    {
                        EAllianceRelation relation = alliance.GetAllianceRelation(_iIdAlliance);

                        // Relations other than Allied, Enemy and NAP fall out of the switch and
                        // reach the Alliance2 return below.
                        switch (relation)
                        {
                            case EAllianceRelation.Allied:
                            {
                                return EAssetType.AlliedAlliance;
                            }

                            case EAllianceRelation.Enemy:
                            {
                                return EAssetType.EnemyAlliance;
                            }

                            case EAllianceRelation.NAP:
                            {
                                return EAssetType.NAP;
                            }
                        }
                    }

                    return EAssetType.Alliance2;
                }
            }
            else if (_iIdPlayer > 0)
            {
                // Reached only when the alliance id is zero or negative. Any other player id above
                // zero is then Player2.
                return EAssetType.Player2;
            }


            // A player id and an alliance id that are both zero or negative, and not the own
            // player id, mean the asset has no owner, so it is treated as NPC.
            return EAssetType.NPC;
        }

        /// <summary>
        /// Gets the base that is owned by the player with the id given as a param.
        /// </summary>
        /// <param name="_player">The player.</param>
        /// <param name="_baseId">The base id.</param>
        /// <returns>The base, null if the player does not own a base with the given id.</returns>
        public static GameState.IBase GetBase(this GameState.IPlayer _player, long _baseId)
        {
            // Only the main base counts as owned. Any other base id returns null even if the world
            // holds that base, and a missing world or null player also gives null.
            if (_player != null && _player.MainBase == _baseId && DataManager.World != null)
            {
                return DataManager.World.GetBases(_baseId);
            }

            return null;
        }

        /// <summary>
        /// Gets the main base that is owned by the player.
        /// </summary>
        /// <param name="_player">The player.</param>
        /// <returns>The main base, null if the player does not own a main base.</returns>
        public static GameState.IBase GetMainBase(this GameState.IPlayer _player)
        {
            // Looks up the player's MainBase id in the world. The result is null when the player
            // or DataManager.World is null.
            if (_player != null && DataManager.World != null)
            {
                return DataManager.World.GetBases(_player.MainBase);
            }

            return null;
        }

        /// <summary>
        /// Checks if the base with the given id is owned by the given player.
        /// </summary>
        /// <param name="_player">The player.</param>
        /// <param name="_baseId">The base id.</param>
        /// <returns>True if the player owns the base, false otherwise.</returns>
        public static bool IsOwnBase(this GameState.IPlayer _player, long _baseId)
        {
            // Uses the same ownership rule as GetBase: only the MainBase id matches, and the world
            // is not consulted.
            return _player != null && _player.MainBase == _baseId;
        }

        /// <summary>
        /// Gets the tech level of the given player.
        /// </summary>
        /// <param name="_player">The own player.</param>
        /// <returns>The current tech level of the player.</returns>
        public static int GetTechLevel(this GameState.IPlayer _player)
        {
            // The cache is keyed only by TechPower and is shared by all players. That is enough
            // here because the level is derived from TechPower alone.
            if (_player.TechPower == s_iPlayerTechPower)
            {
                // already cached
                return s_iPlayerTechLevel;
            }

            s_iPlayerTechPower = _player.TechPower;
            // MDPlayerTechLevel.TechLevelByTechPower maps the raw power to a level. A result of -1
            // is handled as "no level" below.
            s_iPlayerTechLevel = MDPlayerTechLevel.TechLevelByTechPower(_player.TechPower);

            // A -1 level resets the cache key. Without this, later calls with the same power would
            // return the cached -1 instead of repeating the lookup.
            if (s_iPlayerTechLevel == -1)
            {
                s_iPlayerTechPower = -1;
            }

            return s_iPlayerTechLevel;
        }

        /// <summary>
        /// Checks whether the given _player would be eligible for the RateMyApp trigger.
        /// </summary>
        /// <param name="_player">The player.</param>
        /// <returns>True if the player can trigger RateMyApp dialog.</returns>
        public static bool CheckRateMyAppTrigger(this GameState.IPlayer _player)
        {
            // A null player never triggers the dialog.
            if (_player == null)
            {
                return false;
            }

            string uniqueKey = DataManager.UniqueWorldPlayerKey;
            
            // The build number last rated is stored per world and player under uniqueKey. Once it
            // equals the running build number, this method returns false for the rest of that
            // build.
            int iRatedVersion = ConfigManager.GetValue<int>("ratemyapp", uniqueKey + "_ratedversion", 0);
            int iClientBuildNumber = Version.Build;

            if(iRatedVersion != iClientBuildNumber)
            {
                // One is added to BurnedFuelRods, so the check runs against the count the player
                // is about to reach.
                int iMyNumBurnedFuelRods = _player.BurnedFuelRods + 1;

                // Running sum of trigger amounts. Each value it takes is one threshold that can
                // trigger the dialog.
                int iCheckNumBurnedFuelRods = 0;
                int iIndex = 0;
                // Adds trigger amounts in list order until the sum reaches or passes the player's
                // count. Past the end of the list, the last entry repeats. Example with amounts 5
                // and 10: the thresholds are 5, 15, 25, 35 and so on, so counts 5, 15 or 25 match,
                // while 6 stops at 15 without a match. The list must hold at least one entry,
                // because Last() throws on an empty sequence, and the amounts must be positive for
                // the loop to end.
                do 
                {
                    if (iIndex < MDMain.Instance.Globals.RateMyAppFuelRodTriggerCounts.Count)
                    {
                        MDRateMyAppFuelRodTrigger data = MDMain.Instance.Globals.RateMyAppFuelRodTriggerCounts[iIndex];
                        iCheckNumBurnedFuelRods += data.AmountBurnedFuelRods;
                    }
                    else
                    {
                        MDRateMyAppFuelRodTrigger data = MDMain.Instance.Globals.RateMyAppFuelRodTriggerCounts.Last();
                        iCheckNumBurnedFuelRods += data.AmountBurnedFuelRods;
                    }

                    ++iIndex;

                } while (iCheckNumBurnedFuelRods < iMyNumBurnedFuelRods);
                
                
                // The count checked last time is stored under uniqueKey + "_burnedrods". Seeing
                // the same count again returns false, so repeated calls at one count trigger at
                // most once.
                int iBurnedRodsNoDebounce = ConfigManager.GetValue<int>("ratemyapp", uniqueKey + "_burnedrods", 0);
                if(iMyNumBurnedFuelRods == iBurnedRodsNoDebounce)
                {
                    return false;
                }
                
                // The count is stored before the result is known, so it is recorded whether or not
                // this call triggers.
                ConfigManager.SetValue("clientConfig", "ratemyapp", uniqueKey + "_burnedrods", iMyNumBurnedFuelRods);
                
                // True only on an exact threshold hit. A count between two thresholds, such as 6
                // in the example above, gives false.
                return iMyNumBurnedFuelRods == iCheckNumBurnedFuelRods;
            }

            // Reached when the running build has already been rated.
            return false;
        }

        /// <summary>
        /// Gets the MDPlayerTechLevel of the given player.
        /// </summary>
        /// <param name="_player">The own player.</param>
        /// <returns>The current MDPlayerTechLevel of the player.</returns>
        public static MDPlayerTechLevel GetMDTechLevel(this GameState.IPlayer _player)
        {
            // Keyed by the main base's PlayerHqLevel, unlike GetTechLevel, which is keyed by
            // TechPower. The result is null without a main base or when no entry has that Id.
            GameState.IBase mainBase = _player.GetMainBase();
            if (mainBase == null)
            {
                return null;
            }

            byte iHQLevel = mainBase.PlayerHqLevel;
            return MDMain.Instance.PlayerTechLevels.FirstOrDefault(l => l.Id == iHQLevel);
        }

        /// <summary>
        /// Calculates the current tech progress (current tech progressing towards the target tech) of the given player.
        /// </summary>
        /// <param name="_player">The own player.</param>
        /// <returns>The amount of progressed tech in the current research.</returns>
        public static double CalculateTechProgress(this GameState.IPlayer _player, int _iHQLevel = -1)
        {
            // -1 means "use the main base's PlayerHqLevel". If there is no main base, -1 is
            // returned.
            if (_iHQLevel == -1)
            {
                IBase baseFrom = _player.GetMainBase();
                if (baseFrom == null)
                {
                    return -1;
                }
                _iHQLevel = baseFrom.PlayerHqLevel;
            }
            // Static levels are matched by Id against the HQ level and the HQ level plus one, and
            // both entries must exist for a ratio to be computed.
            MDPlayerTechLevel currentMdTechLevel = MDMain.Instance.PlayerTechLevels.FirstOrDefault(techLevel => techLevel.Id == _iHQLevel);
            MDPlayerTechLevel nextMdTechLevel = MDMain.Instance.PlayerTechLevels.FirstOrDefault(techLevel => techLevel.Id == _iHQLevel + 1);
            
            if (currentMdTechLevel != null && nextMdTechLevel != null)
            {
                // Progress is measured inside the span between the current level's TechPowerNeeded
                // and the next level's TechPowerNeeded.
                long iTechPowerRequiredBetweenLevels = nextMdTechLevel.TechPowerNeeded - currentMdTechLevel.TechPowerNeeded;
                long iTechCurrentProgress = _player.TechPower - currentMdTechLevel.TechPowerNeeded;
                
                // Power beyond the next level's threshold is measured against the following span
                // and returned as a value above 1. Example with thresholds 100, 300 and 600 for
                // Ids 3, 4 and 5, at HQ 3: TechPower 200 gives 100 / 200 = 0.5, TechPower 450
                // gives 1 + 150 / 300 = 1.5, and exactly 300 does not pass this strict test and
                // gives 200 / 200 = 1.0.
                if (iTechCurrentProgress > iTechPowerRequiredBetweenLevels)
                {
                    //Proceed to the next tech level
                    MDPlayerTechLevel nextToNextMdTechLevel = MDMain.Instance.PlayerTechLevels.FirstOrDefault(techLevel => techLevel.Id == _iHQLevel + 2);
                    if (nextToNextMdTechLevel == null)
                    {
                        // When no level exists after the next one, the result stops at 1 however
                        // much power is left over.
                        return 1;
                    }
                    else
                    {
                        iTechPowerRequiredBetweenLevels = nextToNextMdTechLevel.TechPowerNeeded - nextMdTechLevel.TechPowerNeeded;
                        iTechCurrentProgress = _player.TechPower - nextMdTechLevel.TechPowerNeeded;
                        // Power at or below the next threshold is clamped to 0 before dividing by
                        // the following span.
                        return 1 + (Math.Max(0, iTechCurrentProgress) / (double)iTechPowerRequiredBetweenLevels);
                    }
                }
                
                // Power below the current threshold is clamped to 0 rather than giving a negative
                // ratio.
                return Math.Max(0, iTechCurrentProgress) / (double)iTechPowerRequiredBetweenLevels;
            }
            // -1 when either the current or the next level is missing from static data.
            return -1;
        }

        // ----------------------------------------------------------------
        // Resources
        // ----------------------------------------------------------------
        /// <summary>
        /// Gets the amount of a resource the given player currently has.
        /// </summary>
        /// <param name="_player">The own player.</param>
        /// <param name="_type">The type.</param>
        /// <returns>The amount of the resource, -1 if something went wrong.</returns>
        public static double GetResourceCount(this GameState.IPlayer _player, EResourceType _type)
        {
            // Premium currency is read from the user inventory, not from player fields.
            if (_type == EResourceType.Premium)
            {
                return DataManager.User.Inventory.GetSpendablePremiumCurrency();
            }
            else
            {
                // GetResourceInfo returns null for types it does not map, and those end in -1. A
                // caller comparing -1 against a positive amount then sees a shortfall.
                ResourceInfo? resInfo = _player.GetResourceInfo(_type);
                if(resInfo.HasValue)
                {
                    // The value is evaluated at the current server step rather than read from the
                    // stored base amount.
                    return resInfo.Value.GetValue(DataManager.GetCurrentServerStep());
                }
            }

            return -1;
        }
        
        /// <summary>
        /// Checks if the given player has the required amount of the given resource.
        /// </summary>
        /// <param name="_player">The own player.</param>
        /// <param name="_resources">The resources.</param>
        /// <returns>True if the player has all of the resources.</returns>
        public static bool HasResources(this GameState.IPlayer _player, MDCollection<EResourceType, MDResourceAmount> _resources, bool bIncludeProgressResource = true)
        {
            // Returns false at the first resource below its amount. An empty collection returns
            // true.
            foreach(MDResourceAmount res in _resources)
            {
                // Unmapped types report -1 from GetResourceCount, so they count as missing.
                if (_player.GetResourceCount(res.Id) < res.Amount)
                {
                    // is progress resource
                    if (bIncludeProgressResource == false && res.Id == EResourceType.ProgressResource)
                    {
                        // ignore that one, otherwise skipping tutorial will result in zero units recruitable
                        continue;
                    }
                    // Any shortfall other than the progress resource skipped above fails the whole
                    // check.
                    return false;
                }
            }
            return true;
        }
        
        /// <summary>
        /// Checks if the given player has the required amount of the given resource.
        /// </summary>
        /// <param name="_player">The own player.</param>
        /// <param name="_resources">The resources.</param>
        /// <returns>True if the player has all of the resources.</returns>
        public static EResourceCheckResult HasResourcesDetailed(this GameState.IPlayer _player, MDCollection<EResourceType, MDResourceAmount> _resources)
        {
            EResourceCheckResult result;
            double iTotalMissingResourcePremiumCost = 0;

            // Reads the main base's PlayerHqLevel before anything else, so the player must own a
            // main base. This level sets the premium exchange price used below.
            int iHQLevel = _player.GetMainBase().PlayerHqLevel;

            // The progress resource is checked on its own first. When it is short, NoProgress is
            // returned even if premium could cover every other shortfall.
            MDResourceAmount progressResource = _resources.GetByKey(EResourceType.ProgressResource);
            if (progressResource != null && progressResource.Amount > _player.GetResourceCount(EResourceType.ProgressResource))
            {
                return EResourceCheckResult.NoProgress;
            }

            // Every other missing amount is converted to its premium cost, and the costs are
            // summed.
            foreach (MDResourceAmount res in _resources)
            {
                double iResourceCount = _player.GetResourceCount(res.Id);
                if (iResourceCount < res.Amount)
                {
                    // The progress resource is left out of the sum because its shortfall was
                    // already handled above.
                    if (res.Id != EResourceType.ProgressResource)
                    {
                        iTotalMissingResourcePremiumCost += MDMain.Instance.Exchange.GetPremiumCostForResource(res.Id, res.Amount - iResourceCount, iHQLevel);
                    }
                }
            }

            // The summed cost is compared with the premium the player holds. Example: 40 grind
            // missing at a cost of 12 and 10 speedup missing at a cost of 5 sum to 17, which gives
            // NoResourcesHasDiamonds with 20 premium and NoResourcesNoDiamonds with 15.
            if (iTotalMissingResourcePremiumCost > 0)
            {
                result = iTotalMissingResourcePremiumCost <= _player.GetResourceCount(EResourceType.Premium)
                    ? EResourceCheckResult.NoResourcesHasDiamonds
                    : EResourceCheckResult.NoResourcesNoDiamonds;
            }
            else
            {
                // Nothing is missing, so no premium cost arose.
                result = EResourceCheckResult.HasResources;
            }

            return result;
        }

        /// <summary>
        /// Checks if the given player has the required amount of the given resource.
        /// </summary>
        /// <param name="_player">The own player.</param>
        /// <param name="_resource">The resource.</param>
        /// <returns>True if the player has the resource.</returns>
        public static bool HasResources(this GameState.IPlayer _player, MDResourceAmount _resource)
        {
            // Wraps the single amount in a collection so the collection overload does the check.
            // bIncludeProgressResource keeps its default of true, so a progress-resource shortfall
            // fails here.
            MDCollection<EResourceType, MDResourceAmount> allResources = new MDCollection<EResourceType, MDResourceAmount>();
            allResources.Add(_resource);
            return _player.HasResources(allResources);
        }

        /// <summary>
        /// Checks if the given player has the required amount of the given resource.
        /// </summary>
        /// <param name="_player">The own player.</param>
        /// <param name="_eResourceType">Type of the resource.</param>
        /// <param name="_fValue">The amount to check.</param>
        /// <returns>True if the player has the required amount.</returns>
        public static bool HasResources(this GameState.IPlayer _player, EResourceType _eResourceType, float _fValue)
        {
            // The float amount becomes the Amount of a one-off MDResourceAmount that is then
            // checked like any static cost.
            MDResourceAmount res = new MDResourceAmount{ Id = _eResourceType, Amount = _fValue };
            return _player.HasResources(res);
        }
        
        /// <summary>
        /// Removes the given amount of resources from the player.
        /// It DOES NOT check if the player has any of the resources though.
        /// 
        /// If a resource has any values <= 0, it will be ignored!
        /// </summary>
        /// <param name="_player"></param>
        /// <param name="_resources"></param>
        /// <param name="_premiumSpendingLimit"></param>
        public static bool RemoveResources(this GameState.IPlayer _player, MDCollection<EResourceType, MDResourceAmount> _resources, int _iLevel, long _premiumSpendingLimit)
        {
            // Both passes use one server step, so the amounts that are priced and the amounts that
            // are removed come from the same moment.
            long currentServerStep = DataManager.GetCurrentServerStep();
            
            long iPremiumCosts = 0;
            // The first pass only prices the shortfall and changes nothing.
            foreach(MDResourceAmount res in _resources)
            {
                ResourceInfo? resInfo = _player.GetResourceInfo(res.Id);
                if(resInfo.HasValue)
                {
                    ResourceInfo info = resInfo.Value;
                    double dResourceCount = info.GetValue(currentServerStep);
                    // Example: 100 grind required with 60 held leaves 40 missing, which the
                    // exchange prices at _iLevel.
                    if (dResourceCount < res.Amount)
                    {
                        double dMissingResources = res.Amount - dResourceCount;
                        iPremiumCosts += MDMain.Instance.Exchange.GetPremiumCostForResource(res.Id, dMissingResources, _iLevel);
                    }
                }
            }
            
            // make sure to ignore resources amounts <= 0, probably a result of incorrect 
            // static data within the game. The server handles resources the same way.
            if((DataManager.User != null && DataManager.User.Inventory != null && DataManager.User.Inventory.GetSpendablePremiumCurrency() < iPremiumCosts) || iPremiumCosts > _premiumSpendingLimit)
            {
                return false;
            }
            
            // Obtained here, but the amounts are written back through SetResourceInfo below.
            IPlayerChangeable _playerChangeable = _player.Changeable;
            // The second pass removes each positive amount, but never more than is held, so a
            // short resource drops to zero instead of going negative. In the example above, 60
            // grind is removed and grind ends at 0. The priced shortfall is not deducted from
            // premium here.
            foreach (MDResourceAmount resource in _resources.Where(q => q.Amount > 0))
            {
                ResourceInfo? resInfo = _player.GetResourceInfo(resource.Id);
                if(resInfo.HasValue)
                {
                    ResourceInfo info = resInfo.Value;
                    double dResourceCount = info.GetValue(currentServerStep);
                    double dReduceValue = Math.Min(resource.Amount, dResourceCount);

                    // info is a copy of the player's fields, so the change only reaches the player
                    // once SetResourceInfo writes it back on the next line.
                    info.AddValue(currentServerStep, -dReduceValue);
                    
                    // SetResourceInfo only stores the six non-premium types, so a premium entry in
                    // the collection is not written back here.
                    _player.SetResourceInfo(resource.Id, info);
                }
            }
            
            // True only means the local removal ran. Whether the server agrees is not known at
            // this point.
            return true;
        }

        /// <summary>
        /// Adds the resources to the given player.
        /// </summary>
        /// <param name="_player">The player.</param>
        /// <param name="_resources">The resources to add.</param>
        public static void AddResources(this GameState.IPlayer _player, MDCollection<EResourceType, MDResourceAmount> _resources, bool _bAllowOverflow = false)
        {
            // One step is used for the whole batch.
            long currentServerStep = DataManager.GetCurrentServerStep();
            
            IPlayerChangeable _playerChangeable = _player.Changeable;

            foreach (MDResourceAmount resource in _resources)
            {
                ResourceInfo? resInfo = _player.GetResourceInfo(resource.Id);
                if(resInfo.HasValue)
                {
                    ResourceInfo info = resInfo.Value;

                    // _bAllowOverflow chooses AddValue over AddValueCapped. The player fields are
                    // only rewritten when the chosen call reports a change.
                    if (_bAllowOverflow ? info.AddValue(currentServerStep, resource.Amount) : info.AddValueCapped(currentServerStep, resource.Amount))
                    {
                        // update zero point value if value has changed
                        _player.SetResourceInfo(resource.Id, info);
                    }
                    
                    // update self
                    switch(resource.Id)
                    {
                        // For these three types the Amount field is set again from the value at
                        // the current step, replacing any base value SetResourceInfo stored above.
                        // This runs even when no change was reported. The other types keep only
                        // what SetResourceInfo wrote.
                        case EResourceType.GrindResource:
                        {
                            _playerChangeable.GrindResourceAmount = info.GetValue(DataManager.GetCurrentServerStep());
                        } break;

                        case EResourceType.ProgressResource:
                        {
                            _playerChangeable.ProgressResourceAmount = info.GetValue(DataManager.GetCurrentServerStep());
                        } break;
                        
                        case EResourceType.SpeedupResource:
                        {
                            _playerChangeable.SpeedupResourceAmount = info.GetValue(DataManager.GetCurrentServerStep());
                        } break;
                    }
                }
            }
        }
        
        /// <summary>
        /// Buys the building resource capacity item.
        /// </summary>
        /// <param name="_player">The player.</param>
        /// <param name="_iMDItemId">Resource ID</param>
        public static void BuyBuildingResourceCapacityItem(this GameState.IPlayer _player, byte _iMDItemId, long _iPrice, Action<ESimulationErrorCode> _callback = null)
        {
            // The begin delegate writes the bought item id to the local player before the request
            // is sent. The end delegate only passes on the error code and leaves the local value
            // as set.
            DataManager.GameStateCommand(
                _begin =>
                {
                    IPlayerChangeable _playerChangeable = _player.Changeable;
                    // Written through Changeable so that local readers such as
                    // GetExtendCurrentStorageCapStatus see the new item before the server answers.
                    _playerChangeable.ResourceBuildingCapacityUnlock = _iMDItemId;
                    
                    DataManager.GameStateChannel.BeginBuyBuildingResourceCapacityItem(_iMDItemId, _begin, null);
                },
                _end =>
                {
                    // The raw channel result is cast to ESimulationErrorCode and handed to the
                    // callback, if one was given.
                    ESimulationErrorCode iErrorCode = (ESimulationErrorCode) DataManager.GameStateChannel.EndBuyBuildingResourceCapacityItem(_end);

                    if(_callback != null)
                    {
                        _callback(iErrorCode);
                    }
                });
        }        

        /// <summary>
        /// Buys an additional more builder.
        /// </summary>
        /// <param name="_player">The player.</param>
        /// <param name="_iMDItemId">The MDItem id.</param>
        /// <param name="_iPrice">The price.</param>
        /// <param name="_callback">The callback.</param>
        public static void BuyItemAdditionalBuilderUnlock(this GameState.IPlayer _player, byte _iMDItemId, long _iPrice, Action<ESimulationErrorCode> _callback = null)
        {
            // Uses the same pattern as the storage purchase: the builder unlock item id is set
            // locally in the begin delegate, then the request is sent.
            DataManager.GameStateCommand(
                _begin =>
                {
                    IPlayerChangeable _playerChangeable = _player.Changeable;
                    _playerChangeable.ItemAdditionalBuilderUnlock = _iMDItemId;
                    
                    DataManager.GameStateChannel.BeginBuyItemAdditionalBuilderUnlock(_iMDItemId, _begin, null);
                },
                _end =>
                {
                    // The error code reaches the callback unchanged. A failure leaves
                    // ItemAdditionalBuilderUnlock as the begin delegate set it.
                    ESimulationErrorCode iErrorCode = (ESimulationErrorCode)DataManager.GameStateChannel.EndBuyItemAdditionalBuilderUnlock(_end);

                    if (_callback != null)
                    {
                        _callback(iErrorCode);
                    }
                });
        }

        // ----------------------------------------------------------------
        // Region mapping
        // ----------------------------------------------------------------
        public static void FindNpcOnRegionAsync(this GameState.IPlayer _player, int _iRange, int _iNumRequired, GameStaticData.EAvmRegionObjectType _iCampType, int _iMinLevel, int _iMaxLevel, int _iMinResourceAvailable, GameStaticData.EResourceType _iMinResourceAvailableType, bool _bCanBeConquered, GameStaticData.ERegionObjectCheckDirection _eSearchDirection, Action<Tuple<int, int[]>> _callback = null)
        {
            // Server-side counterpart of FindNpcOnRegion. The enum arguments travel as int or
            // byte, and the callback receives the server's command result together with the found
            // positions.
            DataManager.GameStateCommand(
                _begin=>
                {
                    // _iCampType goes as int, while resource type and direction go as bytes,
                    // matching the channel signature.
                    DataManager.GameStateChannel.BeginPlayerFindNpcOnRegion(_iRange, _iNumRequired, (int)_iCampType, _iMinLevel, _iMaxLevel, _iMinResourceAvailable, (byte)_iMinResourceAvailableType, _bCanBeConquered, (byte)_eSearchDirection, _begin, null);
                },
                _end=>
                {
                    GameStateServer.FindNpcOnRegionResult result = DataManager.GameStateChannel.EndPlayerFindNpcOnRegion(_end);

                    if (_callback != null)
                    {
                        // The tuple pairs CommandResult with FoundNPCs, in the same shape
                        // FindNpcOnRegion returns on the client.
                        _callback(new Tuple<int, int[]>(result.CommandResult, result.FoundNPCs));
                    }
                });
        }

        /// <summary>
        /// Runs _action on _obj and returns _obj, so a list can be adjusted inside an expression.
        /// </summary>
        private static T Do<T>(this T _obj, Action<T> _action)
        {
            // The action runs on the same instance, so changes it makes to a list are present in
            // the returned value. This lets FindNpcOnRegion reorder the radial list inside the
            // foreach header.
            _action(_obj);
            return _obj;
        }

        public static List<Tuple<long, int>> GetNextFTUECamps(this GameState.IPlayer _player, int _iRange, int _iNumRequired, GameStaticData.EAvmRegionObjectType _eCampType, int _iMinLevel, int _iMaxLevel, int _iMinResourceAvailable, GameStaticData.EResourceType _iMinResourceAvailableType, bool _bCanBeConquered, GameStaticData.ERegionObjectCheckDirection _eSearchDirection)
        {
            // An empty list is returned when the player has no FTUE data.
            var results = new List<Tuple<long, int>>();
            if (_player.FTUE == null)
            {
                return results;
            }
            
            // The main base must exist, because its position is the origin of the range check.
            GameState.IBase mainBase = _player.GetMainBase();
            var ownPosition = new IntVector2(mainBase.Position);

            // sorted by camp type
            var personalCampIds = "A,A1,A2,A3,A4,A5,B,B1,B2,B3,B4,B5,C,C1,C2,C3,C4,C5,D,D1,D2,D3,D4,D5,E,E1,E2,E3,E4,E5,F,F1,F2,F3,F4,F5,G,G1,G2,G3,G4,G5,H,H1,H2,H3,H4,H5,I,I1,I2,I3,I4,I5,J,J1,J2,J3,J4,J5,K,K1,K2,K3,K4,K5,L,L1,L2,L3,L4,L5,M,M1,M2,M3,M4,M5,N,N1,N2,N3,N4,N5,";
            // The order of these unit-variation names sets the order in which personal camps are
            // picked. The first string ends with a comma and the second starts directly with a
            // name, so the joined text splits without an empty entry.
            personalCampIds += "O,O1,O2,O3,O4,O5,P,P1,P2,P3,P4,P5,Q,Q1,Q2,Q3,Q4,Q5,R,R1,R2,R3,R4,R5,S,S1,S2,S3,S4,S5,T,T1,T2,T3,T4,T5,U,U1,U2,U3,U4,U5,V,V1,V2,V3,V4,V5,W,W1,W2,W3,W4,W5,X,X1,X2,X3,X4,X5,Y,Y1,Y2,Y3,Y4,Y5,Z,Z1,Z2,Z3,Z4,Z5";

            // after the spec camp phase, we change the ordering here to target the boss camps first
            EFTUEProgress playerFTUEProgress = (EFTUEProgress) _player.FTUEProgress;
            // From this FTUE progress step on, the same order is used without the A group, so the
            // first pass searches for B.
            if (playerFTUEProgress >= EFTUEProgress.S2_AfterDefeatAllSteelCampsAndBossCamp1)
            {
                personalCampIds = "B,B1,B2,B3,B4,B5,C,C1,C2,C3,C4,C5,D,D1,D2,D3,D4,D5,E,E1,E2,E3,E4,E5,F,F1,F2,F3,F4,F5,G,G1,G2,G3,G4,G5,H,H1,H2,H3,H4,H5,I,I1,I2,I3,I4,I5,J,J1,J2,J3,J4,J5,K,K1,K2,K3,K4,K5,L,L1,L2,L3,L4,L5,M,M1,M2,M3,M4,M5,N,N1,N2,N3,N4,N5,";
                personalCampIds += "O,O1,O2,O3,O4,O5,P,P1,P2,P3,P4,P5,Q,Q1,Q2,Q3,Q4,Q5,R,R1,R2,R3,R4,R5,S,S1,S2,S3,S4,S5,T,T1,T2,T3,T4,T5,U,U1,U2,U3,U4,U5,V,V1,V2,V3,V4,V5,W,W1,W2,W3,W4,W5,X,X1,X2,X3,X4,X5,Y,Y1,Y2,Y3,Y4,Y5,Z,Z1,Z2,Z3,Z4,Z5";   
            }
            
            // Split yields the names in order. idIndex walks through them, one name per pass.
            var ids = personalCampIds.Split(',');
            // Index of the variation name searched in the current pass.
            int idIndex = 0;
            ENPCCampUnitVariation campUnitVariation;
            // Each pass searches every personal camp for one variation. Once the names run out or
            // one fails to parse, the variation becomes None, which accepts any variation, and
            // that pass is the last. A pass also ends early once enough results exist.
            do 
            {
                // A name that does not parse as ENPCCampUnitVariation ends the ordered search at
                // once, in the same way as running past the last name.
                if (ids.Length == 0 || idIndex >= ids.Length || !Enum.TryParse(ids[idIndex], out campUnitVariation))
                {
                    //searched all camps and didn't find anything...
                    campUnitVariation = ENPCCampUnitVariation.None;
                }

                // Records whether the current pass matched anything.
                bool found = false;
                
                foreach (var personalCamp in _player.FTUE.AllPersonalCamps)
                {
                    // Camp types outside the five mapped ones stay None and are never taken.
                    EAvmRegionObjectType campType = EAvmRegionObjectType.None;
                    switch((ECampType)personalCamp.Type)
                    {
                        case ECampType.GrindCamp:
                        {
                            campType = EAvmRegionObjectType.CampGrind;
                        } break;

                        case ECampType.ProgressCamp:
                        {
                            campType = EAvmRegionObjectType.CampProgress;
                        } break;

                        case ECampType.SpeedupCamp:
                        {
                            campType = EAvmRegionObjectType.CampSpeedup;
                        } break;
                        
                        case ECampType.BossCamp:
                        {
                            campType = EAvmRegionObjectType.CampBoss;
                        } break;
                        
                        case ECampType.ItemCamp:
                        {
                            campType = EAvmRegionObjectType.CampItem;
                        } break;
                    }
                    
                    // Distance from the main base, compared against _iRange together with the
                    // other filters below.
                    double distance = IntVector2.GetDistance(ownPosition, new IntVector2(personalCamp.Position));
                    // _eCampType is used as a flag set. A camp matches when all bits of its type
                    // are in the mask, so a mask combining CampGrind and CampBoss accepts both
                    // kinds. Level bounds are inclusive.
                    if (campType != EAvmRegionObjectType.None &&
                        (_eCampType & campType) == campType &&
                        personalCamp.Level <= _iMaxLevel &&
                        personalCamp.Level >= _iMinLevel &&
                        distance <= _iRange)
                    {
                        // A camp is taken when its UnitVariation byte equals the searched
                        // variation, or on the final None pass.
                        if ((byte)campUnitVariation == personalCamp.UnitVariation || campUnitVariation == ENPCCampUnitVariation.None)
                        {
                            found = true;
                            // Every match moves idIndex on by one, so a pass that matches two
                            // camps also moves two names forward.
                            idIndex += 1;
                            results.Add(new Tuple<long, int>(personalCamp.Id, (int)personalCamp.Position));

                            // we've found our requested targets, no need to loop further
                            if (results.Count >= _iNumRequired)
                            {
                                // Setting None ends the outer do-while after this pass.
                                campUnitVariation = ENPCCampUnitVariation.None;
                                break;
                            }
                        }
                    }
                }

                if(!found)
                {
                    // A pass without a match moves on to the next name.
                    idIndex += 1;
                }
                
            } while (campUnitVariation != ENPCCampUnitVariation.None);

            // Each entry pairs a camp Id with its packed position. FindNpcOnRegion keeps only the
            // positions.
            return results;
        }
        
        public static Tuple<int, int[]> FindNpcOnRegion(this GameState.IPlayer _player, int _iRange, int _iNumRequired, GameStaticData.EAvmRegionObjectType _eCampType, int _iMinLevel, int _iMaxLevel, int _iMinResourceAvailable, GameStaticData.EResourceType _iMinResourceAvailableType, bool _bCanBeConquered, GameStaticData.ERegionObjectCheckDirection _eSearchDirection)
        {
            List<int> found = new List<int>();
            // A missing player, missing static data or missing combat data gives an empty result
            // with command result 0.
            if(_player == null || MDMain.Instance == null || MDMain.Instance.Combat == null)
            {
                return new Tuple<int, int[]>(0, found.ToArray());
            }

            IBase _base = _player.GetMainBase();
            if (_base != null)
            {
                // The search runs over the loaded region view. Without a region view or a main
                // base, the result stays empty.
                RegionView regionView = Application.Instance.RegionView;
                if (regionView != null)
                {
                    // Upper bound for the search radius on this path.
                    int MAX_RANGE = 100;

                    ERegionObjectCheckDirection eSearchDirection = _eSearchDirection;

                    var ownPosition = new IntVector2(_base.Position);
                    long iAllianceId = _player.AllianceId;

                    // while tutorial the result will be sorted by defined camps and search base won't be used for conditions
                    bool bUseCampResultListOnly = false;
                    
                    // Range rules: a negative range means 100. Zero marks a search for a battle
                    // target, which uses MaxAttackDistanceRegion when that is positive and 100
                    // otherwise, and turns on the attack-range filter. A positive range is capped
                    // at 100. Example: 250 becomes 100, and 40 stays 40.
                    int iRange = 0;
                    if (_iRange < 0)
                    {
                        iRange = MAX_RANGE;
                    }
                    else if(_iRange == 0)
                    {
                        // player is trying to find a target for a new battle
                        
                        bUseCampResultListOnly = true;
                        
                        if(MDMain.Instance.Combat.MaxAttackDistanceRegion > 0)
                        {
                            iRange = MDMain.Instance.Combat.MaxAttackDistanceRegion;
                        }
                        else
                        {
                            iRange = MAX_RANGE;
                        }
                    }
                    else
                    {
                        iRange = Math.Min(_iRange, MAX_RANGE);
                    }

                    // Until FTUEShowRegionCamps turns true, the answer comes from GetNextFTUECamps
                    // and the region view is not scanned at all. Only the packed positions of
                    // those camps are returned.
                    if (FTUEShowRegionCamps(_player) == false && _player.FTUE != null)
                    {
                        // User is still in tutorial
                        List<Tuple<long, int>> campIds = GetNextFTUECamps(_player, iRange, _iNumRequired, _eCampType, _iMinLevel, _iMaxLevel, _iMinResourceAvailable, _iMinResourceAvailableType, _bCanBeConquered, _eSearchDirection);
                        found = campIds.ConvertAll(el => el.Item2);
                        return new Tuple<int, int[]>(0, found.ToArray());
                    }

                    // while in tutorial, boss and item camps are only searched among the player's special camps
                    if (_eCampType == EAvmRegionObjectType.CampBoss || _eCampType == EAvmRegionObjectType.CampItem)
                    {
                        // Up to this FTUE progress step, searches whose mask is exactly CampBoss
                        // or exactly CampItem use AllSpecialCamps only, in list order, and return
                        // without scanning the region. A combined mask does not enter this branch.
                        if (_player.FTUEProgress <= (short)EFTUEProgress.S4_AfterUseConsumableAndKillBossCamp4)
                        {
                            foreach (var specialCamp in _player.AllSpecialCamps)
                            {
                                IntVector2 campPosition = new IntVector2(specialCamp.Position);

                                // Despite its name, bIsBossCamp also carries the item-camp match
                                // when _eCampType is CampItem.
                                bool bIsBossCamp = false;
                                if (_eCampType == EAvmRegionObjectType.CampBoss)
                                {
                                    bIsBossCamp = specialCamp.Type == (byte) ECampType.BossCamp;
                                }
                                
                                if (_eCampType == EAvmRegionObjectType.CampItem)
                                {
                                    bIsBossCamp = specialCamp.Type == (byte) ECampType.ItemCamp;
                                }
                                
                                if (bIsBossCamp)
                                {
                                    bool bIsInAttackRange = true;
                                    // On this path the range test uses only
                                    // PlayerAttackRangeNewbieArea, and only when it is positive.
                                    // It applies only to the range-0 battle-target search.
                                    if (bUseCampResultListOnly)
                                    {
                                        double camPosDistance = IntVector2.GetDistance(ownPosition, campPosition);
                                        if(MDMain.Instance.Combat.PlayerAttackRangeNewbieArea > 0 && camPosDistance > MDMain.Instance.Combat.PlayerAttackRangeNewbieArea)
                                        {
                                            // outside
                                            bIsInAttackRange = false;
                                        }
                                    }
                                    
                                    // Level bounds are inclusive.
                                    if (specialCamp.Level >= _iMinLevel && specialCamp.Level <= _iMaxLevel)
                                    {
                                        if(bIsInAttackRange)
                                        {
                                            // Positions are stored as packed ints through ToInt,
                                            // the same form the region scan below returns.
                                            found.Add(campPosition.ToInt());
                                            if (found.Count >= _iNumRequired)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                }
                            }

                            // Command result 0, with whatever special camps were found; an empty
                            // array means none matched.
                            return new Tuple<int, int[]>(0, found.ToArray());
                        }
                    }

                    // Reused for each cell in the scan below.
                    VisEntity visEntity = null;

                    // Reset to 0 for every cell, so an entity type without a level case compares
                    // as level 0.
                    int iLevel = 0;
                    
                    // check all entries within range
                    foreach (var pos in RadialSearch.GetSortedPositions(iRange, ownPosition).ToList().Do(it =>
                        {
                            // Moves the cell directly above the own position (Y + 1) from its
                            // sorted place to the end of the list, so that cell is checked last.
                            var ownPosIndex = it.IndexOf(new IntVector2(ownPosition.X, ownPosition.Y + 1));
                            it.Add(it[ownPosIndex]);
                            it.RemoveAt(ownPosIndex);
                        }))
                    {
                        // The direction filters are strict. East keeps only cells with X greater
                        // than the own X, so cells in the own column are skipped by East and West,
                        // and cells in the own row are skipped by North and South. Any other
                        // direction value keeps every cell.
                        switch (eSearchDirection)
                        {
                            case ERegionObjectCheckDirection.East:
                            {
                                if (pos.X <= ownPosition.X)
                                {
                                    continue;
                                }
                            } break;
                            
                            case ERegionObjectCheckDirection.West:
                            {
                                if (pos.X >= ownPosition.X)
                                {
                                    continue;
                                }
                            } break;
                            
                            case ERegionObjectCheckDirection.North:
                            {
                                if (pos.Y <= ownPosition.Y)
                                {
                                    continue;
                                }
                            } break;
                            
                            case ERegionObjectCheckDirection.South:
                            {
                                if (pos.Y >= ownPosition.Y)
                                {
                                    continue;
                                }
                            } break;
                        }

                        // Cells without an entity are skipped.
                        visEntity = regionView.GetVisEntityAtGridPosition(pos);

                        if (visEntity != null)
                        {
                            // get entity type
                            long iAllianceIdAtPos = regionView.GetAllianceIdAtGridPos(pos);
                            // Starts from the region view's territory flag. For forts it is
                            // replaced below by the fort's own relation flags.
                            bool bIsOwnTerritory = regionView.IsAllianceTerritory(pos);
                            bool bHasBeenConquered = false;

                            // Cleared per cell so a level from the previous entity never carries
                            // over.
                            iLevel = 0;
                            
                            bool bIsInAttackRange = true;
                            // Only the range-0 battle-target search filters by attack range.
                            if (bUseCampResultListOnly)
                            {
                                double camPosDistance = IntVector2.GetDistance(ownPosition, visEntity.PositionGrid);
                                // A positive MaxAttackDistanceRegion is a hard limit on the
                                // distance from the main base.
                                if(MDMain.Instance.Combat.MaxAttackDistanceRegion > 0 && camPosDistance > MDMain.Instance.Combat.MaxAttackDistanceRegion)
                                {
                                    // outside
                                    bIsInAttackRange = false;
                                }
                                // The newbie-area limit applies only when the target has no own
                                // territory next to it and the own base stands on a newbie field.
                                // Example with a newbie range of 10: a target at distance 12
                                // without own territory beside it is out of range, while the same
                                // target next to own territory stays in range.
                                if (bIsInAttackRange && !regionView.IsOwnTerritoryInRange(_player.PlayerId, iAllianceId, visEntity.PositionGrid, 0))
                                {
                                    if(regionView.IsNewbieField(ownPosition) && MDMain.Instance.Combat.PlayerAttackRangeNewbieArea > 0 && camPosDistance > MDMain.Instance.Combat.PlayerAttackRangeNewbieArea)
                                    {
                                        // outside
                                        bIsInAttackRange = false;
                                    }
                                    
                                }
                            }

                            // convert entity type to player camp type so we can easily compare both
                            EAvmRegionObjectType entityType = EAvmRegionObjectType.None;
                            switch(visEntity.Type)
                            {
                                case EEntityType.Fort:
                                {
                                    // The cast relies on Type matching the concrete entity class.
                                    VisFort fort = (VisFort)visEntity;
                                    iLevel = fort.Level;
                                    entityType = EAvmRegionObjectType.Fort;
                                    
                                    // For forts, own, own-alliance, NAP and allied forts count as
                                    // own territory, and those are dropped further down.
                                    bIsOwnTerritory = fort.IsOwnAlliance || fort.IsOwn || fort.IsNAPAlliance || fort.IsAlliedAlliance;
                                    // A fort not attacked recently counts as conquerable. A
                                    // recently attacked fort counts only while it is not damaged.
                                    if(fort.HasBeenAttackedRecently == false)
                                    {
                                        bHasBeenConquered = true;
                                    }
                                    else
                                    {
                                        bHasBeenConquered = fort.IsDamaged == false;
                                    }

                                } break;

                                case EEntityType.Outpost:
                                {
                                    // NPC
                                    VisOutpost outpost = (VisOutpost)visEntity;
                                    // For outposts bHasBeenConquered stays false, so passing
                                    // _bCanBeConquered as true rejects every outpost.
                                    iLevel = outpost.Level;
                                    entityType = EAvmRegionObjectType.Outpost;
                                    
                                } break;

                                case EEntityType.NPCCamp:
                                {
                                    VisNPCCamp camp = (VisNPCCamp)visEntity;
                                    iLevel = camp.Level;
                                    
                                    // Camp types outside the five mapped ones leave entityType as
                                    // None.
                                    switch(camp.CampType)
                                    {
                                        case ENPCCampType.GrindCamp:
                                        {
                                            entityType = EAvmRegionObjectType.CampGrind;
                                        } break;

                                        case ENPCCampType.ProgressCamp:
                                        {
                                            entityType = EAvmRegionObjectType.CampProgress;
                                        } break;

                                        case ENPCCampType.SpeedupCamp:
                                        {
                                            entityType = EAvmRegionObjectType.CampSpeedup;
                                        } break;
                                        
                                        case ENPCCampType.BossCamp:
                                        {
                                            entityType = EAvmRegionObjectType.CampBoss;
                                        } break;
                                        
                                        case ENPCCampType.ItemCamp:
                                        {
                                            entityType = EAvmRegionObjectType.CampItem;
                                        } break;
                                    }
                                    
                                } break;

                                case EEntityType.POI:
                                {
                                    // POI
                                    VisPOI poi = (VisPOI)visEntity;
                                    // POIs carry only a level and a type. Their target state is
                                    // always accepted below.
                                    iLevel = poi.Level;
                                    entityType = EAvmRegionObjectType.POI;
                                    
                                } break;
                            }

                            // check for type match
                            bool bTypeMatch = false;

                            // A specific mask is matched bitwise against the entity type. CampAny,
                            // or an entity that mapped to None, falls back to accepting only the
                            // five camp types, so forts, outposts and POIs never match CampAny.
                            if (_eCampType != EAvmRegionObjectType.CampAny && entityType != EAvmRegionObjectType.None)
                            {
                                bTypeMatch = (_eCampType & entityType) == entityType;
                            }
                            else
                            {
                                bTypeMatch = entityType == EAvmRegionObjectType.CampGrind
                                             || entityType == EAvmRegionObjectType.CampProgress
                                             || entityType == EAvmRegionObjectType.CampSpeedup
                                             || entityType == EAvmRegionObjectType.CampBoss
                                             || entityType == EAvmRegionObjectType.CampItem;
                            }

                            // check if entity is in the right level range
                            if (bTypeMatch && iLevel >= _iMinLevel && iLevel <= _iMaxLevel)
                            {
                                // check for required target state
                                bool bTargetState = true;
                                // The conquerable requirement only concerns forts and outposts.
                                if (entityType == EAvmRegionObjectType.Fort || entityType == EAvmRegionObjectType.Outpost)
                                {
                                    if (_bCanBeConquered == true && bHasBeenConquered == false)
                                    {
                                        bTargetState = false;
                                    }
                                }

                                // only include enemy forts now
                                if(entityType == EAvmRegionObjectType.Fort && bIsOwnTerritory)
                                {
                                    // Forts that count as own territory are never returned,
                                    // whatever the other filters say.
                                    bTargetState = false;
                                }

                                // if everything is ok, we can use this object as a result
                                if (bTargetState)
                                {
                                    // Targets out of attack range are dropped only here, after all
                                    // other checks have passed.
                                    if(bIsInAttackRange)
                                    {
                                        found.Add(visEntity.PositionGrid.ToInt());
                                        if (found.Count >= _iNumRequired)
                                        {
                                            // The scan stops as soon as _iNumRequired positions
                                            // are found. A required count of 0 or less still stops
                                            // after the first find.
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The command result is always 0 on this client path, and an empty array means nothing
            // matched.
            return new Tuple<int, int[]>(0, found.ToArray());
        }
        
        /// <summary>
        /// Server-side counterpart of FindSupportableObjectOnRegion, with owner, object type and
        /// direction sent as bytes.
        /// </summary>
        public static void FindSupportableObjectOnRegionAsync(this GameState.IPlayer _player, int _iRange, int _iNumRequired, GameStaticData.ERegionSearchOwner _eOwner,
            GameStaticData.ERegionSearchObjectType _eObjectType, int _iPlayerBaseMinLevel, GameStaticData.ERegionObjectCheckDirection _eSearchDirection, Action<Tuple<int, int[]>> _callback = null)
        {
            DataManager.GameStateCommand(
                _begin=>
                {
                    DataManager.GameStateChannel.BeginPlayerFindSupportableObjectOnRegion(_iRange, _iNumRequired, (byte)_eOwner, (byte)_eObjectType, _iPlayerBaseMinLevel, (byte)_eSearchDirection, _begin, null);
                },
                _end=>
                {
                    // The answer arrives in the same FindNpcOnRegionResult type the NPC search
                    // uses.
                    GameStateServer.FindNpcOnRegionResult result = DataManager.GameStateChannel.EndPlayerFindSupportableObjectOnRegion(_end);
    
                    if (_callback != null)
                    {
                        _callback(new Tuple<int, int[]>(result.CommandResult, result.FoundNPCs));
                    }
                });
        }
        
        /// <param name="_player">The own player.</param>
        /// <param name="_iRange">The search range.</param>
        /// <param name="_iMinLevel">The min level of the asset.</param>
        /// <param name="_iMaxLevel">The max level of the asset.</param>
        public static Tuple<int, int[]> FindSupportableObjectOnRegion(this GameState.IPlayer _player, int _iRange, int _iNumRequired, GameStaticData.ERegionSearchOwner _eOwner,
            GameStaticData.ERegionSearchObjectType _eObjectType, int _iPlayerBaseMinLevel, GameStaticData.ERegionObjectCheckDirection _eSearchDirection)
        {
            List<int> found = new List<int>();
            // A missing player, missing static data or missing combat data gives an empty result
            // with command result 0.
            if(_player == null || MDMain.Instance == null || MDMain.Instance.Combat == null)
            {
                return new Tuple<int, int[]>(0, found.ToArray());
            }

            IBase _base = _player.GetMainBase();
            if (_base != null)
            {
                RegionView regionView = Application.Instance.RegionView;
                if (regionView != null)
                {
                    // Unlike the NPC search, a non-positive required count or a negative base
                    // level returns InvalidArguments with an empty array.
                    if (_iNumRequired <= 0 || _iPlayerBaseMinLevel < 0)
                    {
                        return new Tuple<int, int[]>((int)ESimulationErrorCode.InvalidArguments, new int[0]);                        
                    }

                    // Smaller cap than the NPC search. A negative range means 30, and a positive
                    // one is capped, so 50 becomes 30 and 12 stays 12.
                    int MAX_RANGE = 30;

                    IntVector2 ownPosition = new IntVector2(_base.Position);

                    int iRange = 0;
                    if (_iRange < 0)
                    {
                        iRange = MAX_RANGE;
                    }
                    else
                    {
                        iRange = Math.Min(_iRange, MAX_RANGE);
                    }

                    VisEntity visEntity = null;

                    // check all entries within range
                    foreach (IntVector2 pos in RadialSearch.GetSortedPositions(iRange, ownPosition))
                    {
                        // Uses the same strict direction filters as FindNpcOnRegion, but walks the
                        // sorted order unchanged.
                        switch (_eSearchDirection)
                        {
                            case ERegionObjectCheckDirection.East:
                            {
                                if (pos.X <= ownPosition.X)
                                {
                                    continue;
                                }
                            } break;
                            
                            case ERegionObjectCheckDirection.West:
                            {
                                if (pos.X >= ownPosition.X)
                                {
                                    continue;
                                }
                            } break;
                            
                            case ERegionObjectCheckDirection.North:
                            {
                                if (pos.Y <= ownPosition.Y)
                                {
                                    continue;
                                }
                            } break;
                            
                            case ERegionObjectCheckDirection.South:
                            {
                                if (pos.Y >= ownPosition.Y)
                                {
                                    continue;
                                }
                            } break;
                        }

                        // Cells without an entity are skipped.
                        visEntity = regionView.GetVisEntityAtGridPosition(pos);

                        if (visEntity != null)
                        {
                            bool bTarget = false;

                            switch(visEntity.Type)
                            {
                                // A fort qualifies when the Fort flag is in _eObjectType, its
                                // owner class is in _eOwner and its level reaches
                                // FortSupportLevelMin.
                                case EEntityType.Fort:
                                {
                                    // check
                                    VisFort fort = (VisFort)visEntity;

                                    // owner
                                    bool bOwner = false;
                                    // Each fort asset type maps to one owner flag. Player2 and
                                    // asset types not listed leave bOwner false.
                                    switch(fort.AssetType)
                                    {
                                        case EAssetType.Alliance1:
                                        {
                                            bOwner = (_eOwner & ERegionSearchOwner.Alliance) != 0;
                                        } break;

                                        case EAssetType.NPC:
                                        {
                                            bOwner = (_eOwner & ERegionSearchOwner.NPC) != 0;
                                        } break;

                                        // Every foreign alliance relation counts as OtherAlliance
                                        // here, whether allied, NAP or enemy.
                                        case EAssetType.Alliance2:
                                        case EAssetType.NAP:
                                        case EAssetType.EnemyAlliance:
                                        case EAssetType.AlliedAlliance:
                                        {
                                            bOwner = (_eOwner & ERegionSearchOwner.OtherAlliance) != 0;
                                        } break;

                                        case EAssetType.Player1:
                                        {
                                            bOwner = (_eOwner & ERegionSearchOwner.OwnPlayer) != 0;
                                        } break;
                                    }

                                    // type
                                    bTarget = (_eObjectType & ERegionSearchObjectType.Fort) == ERegionSearchObjectType.Fort && bOwner == true && fort.Level >= MDMain.Instance.Globals.FortSupportLevelMin;

                                } break;
                                // Outposts only ever count as NPC-owned and use the same
                                // FortSupportLevelMin as forts.
                                case EEntityType.Outpost:
                                {
                                    // check + NPC
                                    VisOutpost fort = (VisOutpost)visEntity;

                                    // owner
                                    bool bOwner = (_eOwner & ERegionSearchOwner.NPC) != 0;

                                    // type
                                    bTarget = (_eObjectType & ERegionSearchObjectType.Outpost) == ERegionSearchObjectType.Outpost && bOwner == true && fort.Level >= MDMain.Instance.Globals.FortSupportLevelMin;

                                } break;

                                // Bases in the own alliance need the Alliance flag, other players'
                                // bases need the OtherAlliance flag, and the player's own base
                                // never qualifies. The base level must reach _iPlayerBaseMinLevel.
                                case EEntityType.Base:
                                {
                                    // PvP base
                                    VisBase base2 = (VisBase)visEntity;

                                    // owner
                                    bool bOwner = false;
                                    switch(base2.AssetType)
                                    {
                                        case EAssetType.Alliance1:
                                        {
                                            bOwner = (_eOwner & ERegionSearchOwner.Alliance) != 0;
                                        } break;

                                        // A base of a player without alliance (Player2) is grouped
                                        // with foreign alliances.
                                        case EAssetType.Player2:
                                        case EAssetType.Alliance2:
                                        case EAssetType.NAP:
                                        case EAssetType.EnemyAlliance:
                                        case EAssetType.AlliedAlliance:
                                        {
                                            bOwner = (_eOwner & ERegionSearchOwner.OtherAlliance) != 0;
                                        } break;

                                        case EAssetType.Player1:
                                        {
                                            // The player's own base is excluded even when
                                            // OwnPlayer is in _eOwner. OwnPlayer only affects
                                            // forts.
                                            bOwner = false;
                                        } break;
                                    }

                                    // type
                                    bTarget = ((_eObjectType & ERegionSearchObjectType.Base) == ERegionSearchObjectType.Base) && base2.Level >= _iPlayerBaseMinLevel && bOwner;

                                } break;
                            }

                            // if everything is ok, we can use this object as a result
                            if (bTarget)
                            {
                                // Stored as a packed grid position.
                                found.Add(visEntity.PositionGrid.ToInt());
                                if (found.Count >= _iNumRequired)
                                {
                                    // Stops once _iNumRequired positions are collected. The
                                    // earlier check ensures that count is at least 1.
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // Command result 0 whatever was found.
            return new Tuple<int, int[]>(0, found.ToArray());
        }
        
        /// <summary>
        /// Will be called by AchievementWindow if player really collects a reward.
        /// </summary>
        /// <param name="_player">The own player.</param>
        /// <param name="_eAchievement">The achievement which reward is collected.</param>
        public static void CollectReward(this GameState.IPlayer _player, GameStaticData.EAchievement _eAchievement, Action<ESimulationErrorCode> _callback = null)
        {
            DataManager.GameStateCommand(
                _begin =>
                {
                    // If the achievement exists in static data, its reward is added locally,
                    // capped because AddResources defaults to no overflow, before the request is
                    // sent.
                    MDAchievement mdAchievement = MDMain.Instance.Achievements.GetByKey(_eAchievement);
                    if (mdAchievement != null)
                    {
                        MDCollection<EResourceType, MDResourceAmount> resToAdd = new MDCollection<EResourceType, MDResourceAmount>();
                        resToAdd.Add(mdAchievement.Reward);
                        _player.AddResources(resToAdd);
                        
                        // set visual state of the player achievement that can be collected
                        IPlayerAchievement playerAchievement = _player.AchievementsList.AllAchievements.FirstOrDefault(avm => avm.AchievementId == (int)_eAchievement);
                        // The local achievement, if already loaded, is marked Collected so the UI
                        // shows it before the server answers.
                        if (playerAchievement != null)
                        {
                            IPlayerAchievementChangeable _playerAchievementChangeable = playerAchievement.Changeable;
                            _playerAchievementChangeable.State = (int)SimulationShared.EAchievementState.Collected;
                        }
                    }
                    
                    // The request is sent even when the static entry is missing and nothing
                    // changed locally.
                    DataManager.GameStateChannel.BeginPlayerCollectAchievementReward((int)_eAchievement, _begin, null);
                },
                _end =>
                {
                    // The server's error code reaches the callback. Local changes from the begin
                    // delegate stay as they are.
                    ESimulationErrorCode iErrorCode = (ESimulationErrorCode)DataManager.GameStateChannel.EndPlayerCollectAchievementReward(_end);

                    if (_callback != null)
                    {
                        _callback(iErrorCode);
                    }
                });
        }
        
        /// <summary>
        /// Triggers the base removed is respawned.
        /// </summary>
        /// <param name="_player">The player.</param>
        /// <param name="_callback"></param>
        public static void BaseRemoveIsRespawned(this GameState.IPlayer _player, Action<ESimulationErrorCode> _callback = null)
        {
            DataManager.GameStateCommand(
                a =>
                {
                    // With a null player neither the local flag nor the request is touched.
                    if (_player != null)
                    {
                        // The main base must exist. Its IsRespawned flag is cleared locally before
                        // the request goes out.
                        IBaseChangeable _playerMainBaseChangeable = _player.GetMainBase().Changeable;
                        _playerMainBaseChangeable.IsRespawned = false;
                        
                        DataManager.GameStateChannel.BeginBaseRemoveIsRespawned(a, null);
                    }
                },
                result =>
                {
                    // The error code is passed on. The flag cleared above is not restored on
                    // error.
                    ESimulationErrorCode iErrorCode = (ESimulationErrorCode) DataManager.GameStateChannel.EndBaseRemoveIsRespawned(result);
                    
                    if (_callback != null)
                    {
                        _callback(iErrorCode);
                    }
                });
        }

        /// <summary>
        /// Gets the suggested alliances.
        /// </summary>
        /// <param name="_player">The player.</param>
        /// <param name="_callback">The callback.</param>
        public static void SuggestedAlliances(this GameState.IPlayer _player, Action<AllianceSuggestResult> _callback = null)
        {
            DataManager.GameStateCommand(
                _begin => 
                { 
                    DataManager.GameStateChannel.BeginAllianceSuggest(10, _begin, null); 
                },
                _end =>
                {
                    // The suggestion result is handed to the callback unchanged.
                    var result = DataManager.GameStateChannel.EndAllianceSuggest(_end);

                    if(_callback != null)
                    {
                        _callback(result);
                    }
                });
        }
        
        /// <summary>
        /// Starts a resource production for the given resource in the players main base (Command_Center or Support_Center)
        /// </summary>
        /// <param name="_player"></param>
        /// <param name="_type"></param>
        public static void StartResourceProduction(this GameState.IPlayer _player, EResourceType _type, long _premiumSpendingLimit, MDResourceAmount _cost, int _iLevel, Action _callback = null)
        {
            // Only CommandPoints and SupportPoints can start production. Other types return
            // without a request and without calling the callback.
            if(_type != EResourceType.CommandPoints
                && _type != EResourceType.SupportPoints)
            {
                return;
            }
            
            DataManager.GameStateCommand(
                _begin =>
                {
                    // client change
                    _player.RemoveResources(new MDCollection<EResourceType, MDResourceAmount>{_cost}, _iLevel, _premiumSpendingLimit);
                    
                    // The cost was removed locally just above, using the given level and limit.
                    // The true or false result of that removal is not checked, so the request is
                    // sent either way.
                    DataManager.GameStateChannel.BeginStartResourceProduction((byte)_type, _premiumSpendingLimit, _begin, null);
                },
                _end =>
                {
                    // The end result is discarded. The callback takes no arguments and only
                    // signals that the call finished.
                    DataManager.GameStateChannel.EndStartResourceProduction(_end);

                    if (_callback != null)
                    {
                        _callback();
                    }
                });            
        }
        
        /// <summary>
        /// Buys a finish resource production instantly.
        /// </summary>
        /// <param name="_player"></param>
        /// <param name="_type"></param>
        public static void FinishResourceProduction(this GameState.IPlayer _player, EResourceType _type, long _premiumSpendingLimit, Action _callback = null)
        {
            // Applies the same type filter as StartResourceProduction. No local change is made
            // before this request.
            if(_type != EResourceType.CommandPoints
                && _type != EResourceType.SupportPoints)
            {
                return;
            }
            
            DataManager.GameStateCommand(
                _begin =>
                {
                    // The premium limit is forwarded for the server to apply.
                    DataManager.GameStateChannel.BeginFinishResourceProduction((byte)_type, _premiumSpendingLimit, _begin, null);
                },
                _end =>
                {
                    DataManager.GameStateChannel.EndFinishResourceProduction(_end);

                    if (_callback != null)
                    {
                        _callback();
                    }
                });
        }
        
        /// <summary>
        /// Helper function to easily select a resource by type.
        /// </summary>
        /// <param name="_player">The player.</param>
        /// <param name="_type">Field to select.</param>
        /// <returns>ResourceInfo about a Resourcetype.</returns>
        public static ResourceInfo? GetResourceInfo(this GameState.IPlayer _player, GameStaticData.EResourceType _type)
        {
            // A null player, or a type without a case, gives null.
            if(_player != null)
            {
                switch (_type)
                {               
                    case GameStaticData.EResourceType.GrindResource:
                        // Each case builds a ResourceInfo from the step, amount, delta and storage
                        // fields of one resource. Because ResourceInfo? wraps a value type,
                        // callers get a copy, and any change must be written back with
                        // SetResourceInfo.
                        return new ResourceInfo(_player.GrindResourceStep, _player.GrindResourceAmount, _player.GrindResourceDelta, _player.GrindResourceStorage);
                    
                    case GameStaticData.EResourceType.ProgressResource:
                        return new ResourceInfo(_player.ProgressResourceStep, _player.ProgressResourceAmount, _player.ProgressResourceDelta, _player.ProgressResourceStorage);
                    
                    case GameStaticData.EResourceType.SpeedupResource:
                        return new ResourceInfo(_player.SpeedupResourceStep, _player.SpeedupResourceAmount, _player.SpeedupResourceDelta, _player.SpeedupResourceStorage);
                    
                    case GameStaticData.EResourceType.Coolant:
                        return new ResourceInfo(_player.CoolantResourceStep, _player.CoolantResourceAmount, _player.CoolantResourceDelta, _player.CoolantResourceStorage);
                    
                    case GameStaticData.EResourceType.SupportPoints:
                        return new ResourceInfo(_player.SupportPointResourceStep, _player.SupportPointResourceAmount, _player.SupportPointResourceDelta, _player.SupportPointResourceStorage);
                    
                    case GameStaticData.EResourceType.CommandPoints:
                        return new ResourceInfo(_player.CommandPointResourceStep, _player.CommandPointResourceAmount, _player.CommandPointResourceDelta, _player.CommandPointResourceStorage);
                    
                    case GameStaticData.EResourceType.Premium:
                        // Premium is read from DataManager.User's inventory, with step, delta and
                        // storage set to zero. The user must be loaded for this case.
                        IInventory _inventory = DataManager.User.Inventory;
                        return new ResourceInfo(0, _inventory.GetSpendablePremiumCurrency(), 0, 0);
                }
            }
            
            return null;
        }

        /// <summary>
        /// Counterpart of GetResourceInfo for the six player-field types. Premium and any other
        /// type are ignored, so no premium change can be stored through it.
        /// </summary>
        public static void SetResourceInfo(this GameState.IPlayer _player, GameStaticData.EResourceType _type, ResourceInfo _resInfo)
        {
            // The player must not be null.
            IPlayerChangeable _playerChangeable = _player.Changeable;
            switch (_type)
            {
                case GameStaticData.EResourceType.GrindResource:
                {
                    _playerChangeable.GrindResourceStep = _resInfo.BaseValueStep;
                    _playerChangeable.GrindResourceAmount = _resInfo.BaseValue;
                    _playerChangeable.GrindResourceDelta = _resInfo.Delta;
                    _playerChangeable.GrindResourceStorage = _resInfo.Storage;
                } break;
                
                case GameStaticData.EResourceType.ProgressResource:
                {
                    _playerChangeable.ProgressResourceStep = _resInfo.BaseValueStep;
                    _playerChangeable.ProgressResourceAmount = _resInfo.BaseValue;
                    _playerChangeable.ProgressResourceDelta = _resInfo.Delta;
                    _playerChangeable.ProgressResourceStorage = _resInfo.Storage;
                } break;
                
                case GameStaticData.EResourceType.SpeedupResource:
                {
                    _playerChangeable.SpeedupResourceStep = _resInfo.BaseValueStep;
                    _playerChangeable.SpeedupResourceAmount = _resInfo.BaseValue;
                    _playerChangeable.SpeedupResourceDelta = _resInfo.Delta;
                    _playerChangeable.SpeedupResourceStorage = _resInfo.Storage;
                } break;
                
                case GameStaticData.EResourceType.Coolant:
                {
                    _playerChangeable.CoolantResourceStep = _resInfo.BaseValueStep;
                    _playerChangeable.CoolantResourceAmount = _resInfo.BaseValue;
                    _playerChangeable.CoolantResourceDelta = _resInfo.Delta;
                    _playerChangeable.CoolantResourceStorage = _resInfo.Storage;
                } break;
                
                case GameStaticData.EResourceType.SupportPoints:
                {
                    _playerChangeable.SupportPointResourceStep = _resInfo.BaseValueStep;
                    _playerChangeable.SupportPointResourceAmount = _resInfo.BaseValue;
                    _playerChangeable.SupportPointResourceDelta = _resInfo.Delta;
                    _playerChangeable.SupportPointResourceStorage = _resInfo.Storage;
                } break;
                
                case GameStaticData.EResourceType.CommandPoints:
                {
                    _playerChangeable.CommandPointResourceStep = _resInfo.BaseValueStep;
                    _playerChangeable.CommandPointResourceAmount = _resInfo.BaseValue;
                    _playerChangeable.CommandPointResourceDelta = _resInfo.Delta;
                    _playerChangeable.CommandPointResourceStorage = _resInfo.Storage;
                } break;
            }
        }
        
        /// <summary>
        /// Gets the target loot.
        /// </summary>
        /// <param name="_player">The own player.</param>
        /// <param name="_iBaseId">The base ID.</param>
        /// <param name="_eTargetType"></param>
        /// <param name="_callback">The callback.</param>
        public static void GetTargetLoot(this GameState.IPlayer _player, long _iBaseId, CombatSetup.ETargetType _eTargetType, Action<ResourceResult> _callback = null)
        {
            DataManager.GameStateCommand(
            @async =>
            {
                // The target type is sent as a byte. The base id alone identifies the target.
                DataManager.GameStateChannel.BeginCalculateLootableResources(_iBaseId, (byte)_eTargetType, @async, null);
            },
            @async =>
            {
                // The loot estimate from the server is handed to the callback.
                ResourceResult res = DataManager.GameStateChannel.EndCalculateLootableResources(@async);

                if (_callback != null)
                {
                    _callback(res);
                }
            });
        }
        
        /// <summary>
        /// Gets the unlocked units.
        /// </summary>
        /// <param name="_player">The own player.</param>
        /// <returns>All units units unlocked by the player.</returns>
        public static List<MDUnit> GetAllUnlockedOffenseUnits(this GameState.IPlayer _player)
        {
            var list = new List<MDUnit>();
            IBase mainBase = _player.GetMainBase();

            // Walks every static unit. Offense units that need unlocking count once the player has
            // an upgrade record for them. Other offense units count when they are user-buildable
            // and the main base meets their building requirements.
            foreach (var unit in MDMain.Instance.Units)
            {
                if (unit.Side == ECombatSide.Offense)
                {
                    if(unit.NeedsUnlock)
                    {
                        if(_player.HasUpgradeLevel(new LevelUpgradeId(EUpgradeType.UnitLevel, (short)unit.Id)))
                        {
                            list.Add(unit);
                        }
                    }
                    else if(unit.IsUserBuildable)
                    {
                        // The main base is only used for units without NeedsUnlock, but it must
                        // exist when such a unit is reached.
                        if(mainBase.CheckBuildRequirements(unit.BuildingRequirements))
                        {
                            list.Add(unit);
                        }
                    }
                }
            }

            return list;
        }
        
        public static List<MDUnit> GetAllUnlockedDefenseUnits(this GameState.IPlayer _player)
        {
            var list = new List<MDUnit>();
            IBase mainBase = _player.GetMainBase();

            foreach (var unit in MDMain.Instance.Units)
            {
                if (unit.Side == ECombatSide.Defense)
                {
                    // Only mobile, user-buildable defense units whose building requirements the
                    // main base meets are listed. No upgrade record is consulted.
                    if (unit.IsMobileDefense && unit.IsUserBuildable && mainBase.CheckBuildRequirements(unit.BuildingRequirements))
                    {
                        list.Add(unit);
                    }
                }
            }

            return list;
        }
        
        /// <summary>
        /// Gets all unlocked tactical weapons.
        /// </summary>
        /// <returns>Returns all unlocked TWs.</returns>
        public static List<MDTacticalWeapon> GetAllUnlockedTacticalWeapons(this GameState.IPlayer _player)
        {
            List<MDTacticalWeapon> unlockedWeapons = new List<MDTacticalWeapon>();
            IBase mainBase = _player.GetMainBase();
            
            // check all items for tactical weapon unlock effects that have a higher level than the current value.
            foreach (var mdWeapon in MDMain.Instance.TacticalWeapons
                     .Where(q => !q.ItemUseOnly))
            {
                short iResLevel, iNextResLevel;
                mainBase.GetTacticalWeaponNextResearchableLevel((int)mdWeapon.Id, out iResLevel, out iNextResLevel);
                
                // Uses the same unlock rule as offense units, with weapons marked ItemUseOnly left
                // out beforehand.
                if(mdWeapon.NeedsUnlock)
                {
                    if(_player.HasUpgradeLevel(new LevelUpgradeId(EUpgradeType.TacticalWeapon, (int)mdWeapon.Id)))
                    {
                        unlockedWeapons.Add(mdWeapon);
                    }
                }
                else if(mainBase.CheckBuildRequirements(mdWeapon.BuildingRequirements))
                {
                    // Weapons without NeedsUnlock need the main base's building requirements, so
                    // the main base must exist.
                    unlockedWeapons.Add(mdWeapon);
                }
            }

            return unlockedWeapons;
        }

        /// <summary>
        /// Gets the current defense/offence tier research the player is currently researching. Null if not researching.
        /// </summary>
        /// <param name="_player">The player.</param>
        /// <param name="_eLevelUpResearchType">The level up research type.</param>
        /// <returns>Level upgrade in progress. Null if no research is in progress</returns>
        public static ILevelUpgrade GetCurrentResearchInProgress(this GameState.IPlayer _player, ELevelUpResearchType _eLevelUpResearchType)
        {
            // A null player gives null.
            if (_player != null)
            {
                // filter out all entries without ResearchStartStep == 0, this are definetly thos ones the player is currently
                // researching and the lib will make no use of them, they're simply made for display purposes
                var filtered = _player.AllUpgradeLevels.Where(q => q.ResearchStartStep > 0);
                
                // The first matching upgrade, in AllUpgradeLevels order, is returned.
                foreach (ILevelUpgrade upgrade in filtered)
                {
                    // The raw UpgradeIdAndType is split into its upgrade type and static-data id.
                    LevelUpgradeId help = new LevelUpgradeId(upgrade.UpgradeIdAndType);
                    switch(help.UpgradeType)
                    {
                        case EUpgradeType.UnitLevel:
                        {
                            MDUnit mdUnit = MDMain.Instance.Units.GetByKey((EUnitType)help.MDBId);
                            if(mdUnit != null)
                            {
                                // Offense research covers offense units. Defense research covers
                                // mobile defense units only.
                                if ((mdUnit.Side == ECombatSide.Offense && _eLevelUpResearchType == ELevelUpResearchType.Offense)
                                    || (mdUnit.IsMobileDefense && _eLevelUpResearchType == ELevelUpResearchType.Defense))
                                {
                                    return upgrade;
                                }
                            }
                        } break;

                        case EUpgradeType.TacticalWeapon:
                        {
                            // Any tactical weapon research in progress counts as Offense research.
                            if (_eLevelUpResearchType == ELevelUpResearchType.Offense)
                            {
                                return upgrade;
                            }
                        } break;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Get a unit level on a player for a specific unit.
        /// </summary>
        /// <param name="_player">The Player.</param>
        /// <param name="_mdUnit">Unit from Static Data</param>
        /// <returns>Current level of the unit research</returns>
        public static int GetUnitUpgradeLevel(this GameState.IPlayer _player, MDUnit _mdUnit)
        {
            // 0 for a null player or unit, below the level 1 that GetUpgradeLevel uses as its
            // default.
            if (_player == null || _mdUnit == null)
            {
                return 0;
            }

            // The unit id is packed together with the UnitLevel type into the lookup key.
            return _player.GetUpgradeLevel(new LevelUpgradeId(EUpgradeType.UnitLevel, (short)_mdUnit.Id));
        }
        
        public static bool HasUpgradeLevel(this GameState.IPlayer _player, LevelUpgradeId _researchId)
        {
            // True when any upgrade record carries this raw id, whatever its level.
            ILevelUpgrade upgradeFound = _player.AllUpgradeLevels.FirstOrDefault(q => q.UpgradeIdAndType == _researchId.RawId);
            if(upgradeFound != null)
            {
                return true;
            }

            return false;
        }
        
        public static int GetUpgradeLevel(this GameState.IPlayer _player, LevelUpgradeId _researchId)
        {
            if(_player == null)
            {
                return 0;
            }

            // 1 is the level for ids that have neither a record nor a fallback below.
            int iLevel = 1;

            ILevelUpgrade upgradeFound = _player.AllUpgradeLevels.FirstOrDefault(q => q.UpgradeIdAndType == _researchId.RawId);
            if(upgradeFound != null)
            {
                // A stored record wins over every fallback.
                iLevel = upgradeFound.UpgradeLevel;
            }
            else
            {
                switch(_researchId.UpgradeType)
                {
                    case EUpgradeType.UnitLevel:
                    {
                        // The static unit must exist, because NeedsUnlock is read without a null
                        // check.
                        MDUnit mdUnit = MDMain.Instance.Units.GetByKey((EUnitType)_researchId.MDBId);
                        if(mdUnit.NeedsUnlock == false)
                        {
                            // units that can be unlocket by starting research have the same research level as their building
                            switch(mdUnit.Side)
                            {
                                // Units without NeedsUnlock follow the main base's research level
                                // for their side. A neutral-side unit keeps level 1.
                                case ECombatSide.Defense:
                                {
                                    iLevel = _player.GetMainBase().GetDefenseResearchLevel();
                                } break;

                                case ECombatSide.Offense:
                                {
                                    iLevel = _player.GetMainBase().GetOffenseResearchLevel();
                                } break;
                            }
                        }
                        else
                        {
                            // check all items for unit unlock effects
                            MDItem mdUnitUnlockItem = MDMain.Instance.Items.FirstOrDefault(i => i.IsUnlockUnitOffense(_researchId.MDBId));
                            // Item-unlocked units take the level of the first item whose effect
                            // unlocks them, and that level is returned at once. Without such an
                            // item or effect the level stays 1.
                            if (mdUnitUnlockItem != null)
                            {
                                MDItemEffectUnlockUnitOffense effect = null;
                                if (mdUnitUnlockItem.TryGetItemEffect(out effect))
                                {
                                    return effect.Level;
                                }
                            }
                        }
                    } break;

                    case EUpgradeType.TacticalWeapon:
                    {
                        // tactical weapons that can be unlocket by starting research have the same level as their building
                        
                        MDTacticalWeapon mdWeapon = MDMain.Instance.TacticalWeapons.GetByKey((ETacticalWeapon)_researchId.MDBId);
                        // The static weapon must exist. Weapons without NeedsUnlock follow the
                        // main base's offense research level.
                        if (mdWeapon.NeedsUnlock == false)
                        {
                            iLevel = _player.GetMainBase().GetOffenseResearchLevel();
                        }
                        else
                        {
                            // check all items for tactical weapon unlock effects
                            MDItem mdUnitUnlockItem = MDMain.Instance.Items.FirstOrDefault(i => i.IsUnlockTacticalWeapon(_researchId.MDBId));
                            // Uses the same item lookup as for units. The first unlocking item's
                            // effect level is returned directly.
                            if(mdUnitUnlockItem != null)
                            {
                                MDItemEffectUnlockTacticalWeapon effect = null;
                                if (mdUnitUnlockItem.TryGetItemEffect(out effect))
                                {
                                    return effect.Level;
                                }
                            }
                        }
                    } break;
                }
            }
            
            return iLevel;
        }
        
        /// <summary>
        /// Gets the current player unit level up research remaining time.
        /// </summary>
        /// <param name="_player">The player.</param>
        /// <param name="_eUnitLevelUpResearchType">The unit level up research type.</param>
        /// <returns>The remaining seconds of an unit level upgrade.</returns>
        public static long GetCurrentResearchRemainingTimeSeconds(this GameState.IPlayer _player, ELevelUpResearchType _eUnitLevelUpResearchType)
        {
            long result = 0;
            if (_player != null)
            {
                // Returns 0 when no research of this type is running.
                ILevelUpgrade resInProgress = _player.GetCurrentResearchInProgress(_eUnitLevelUpResearchType);
                if (resInProgress != null)
                {
                    // The remaining seconds come from the upgrade record itself.
                    result = resInProgress.GetRemainingResearchTimeForNextLevelSeconds();
                }
            }

            return result;
        }
        
        /// <summary>
        /// Checks wether the player can attack another player.
        /// </summary>
        /// <param name="_player">The player.</param>
        /// <returns>Validation flags</returns>
        public static EPlayerAttackValidation CanAttack(this GameState.IPlayer _player)
        {
            // Flags are OR-ed onto Ok. Invalid is added for a null player or for a main base
            // missing from the world.
            EPlayerAttackValidation validation = EPlayerAttackValidation.Ok;
            if (_player == null)
            {
                validation |= EPlayerAttackValidation.Invalid;
            }
            else
            {
                long ownBaseId = _player.MainBase;
                GameState.IBase ownBase = DataManager.World.GetBases(ownBaseId);
                if (ownBase != null)
                {
                    // check for at least one unit producing building
                    List<MDUnit> units = _player.GetAllUnlockedOffenseUnits();
                    // A player without any unlocked offense unit cannot attack.
                    if (units.Count <= 0)
                    {
                        validation |= EPlayerAttackValidation.NoOffenseUnits;
                    }
                }
                else
                {
                    validation |= EPlayerAttackValidation.Invalid;
                }
            }
            return validation;
        }
        
        /// <summary>
        /// Checks whether the a player can attack this target.
        /// </summary>
        /// <param name="_player">The player.</param>
        /// <param name="_base"></param>
        /// <returns>Validation flags.</returns>
        public static EPlayerAttackValidation CanAttackTarget(this GameState.IPlayer _player, GameState.IBase _base, out double _distance)
        {
            // A base counts as protected by its flag or by a protection end step still in the
            // future.
            bool isProtected = _base.IsProtected || _base.ProtectionEndStep > DataManager.GetCurrentServerStep();
            // For player bases both owner ids stay 0, so the ownership checks in the general
            // overload compare the own ids against 0. An alliance id of 0 never counts as
            // ownership, so a player without an alliance is not flagged AllianceOwnsTarget here.
            long iTargetAllianceId = 0;
            long iTargetOwnerPlayerId = 0;
            // Position packs two 16-bit halves. The high half becomes the first IntVector2
            // component and the low half the second, matching how the general overload decodes the
            // own base. Example: 5 × 65536 + 3 gives (5, 3).
            int posX = (int)_base.Position & 65535;
            int posY = (int)(_base.Position >> 16);
            var position = new IntVector2(posY, posX);
            bool bIsUnderAttack = _base.IncomingAttackId > 0;
            double dCosts = 0;
        
            // The cost uses the Base formula of GetAttackCost with the target's HQ level.
            dCosts = _player.GetAttackCost(_base);
        
            // A position that decodes to (0, 0) is treated as invalid, with distance 0.
            if(position != IntVector2.Zero)
            {
                return _player.CanAttackTarget(position, dCosts, bIsUnderAttack, isProtected, _base.IsOnNewbieField, iTargetAllianceId, iTargetOwnerPlayerId, false, 0, out _distance);
            }
            
            _distance = 0;
            return EPlayerAttackValidation.Invalid;
        }
        
        /// <summary>
        /// Checks whether the a player can attack this target.
        /// </summary>
        /// <param name="_player">The player.</param>
        /// <param name="_npcBase"></param>
        /// <returns>Validation flags.</returns>
        public static EPlayerAttackValidation CanAttackTarget(this GameState.IPlayer _player, GameState.INPCBase _npcBase, out double _distance)
        {
            int posX = (int)_npcBase.Position & 65535;
            int posY = (int)(_npcBase.Position >> 16);
            // Decoded the same way as for player bases, high half first.
            IntVector2 position = new IntVector2(posY, posX);
            bool bIsUnderAttack = _npcBase.IncomingAttackId > 0;
            double dCosts = _player.GetAttackCost(_npcBase);
            long iTargetAllianceId = _npcBase.OwnerAllianceId;
            long iTargetOwnerPlayerId = _npcBase.OwnerPlayerId;
            // Progress camps get the fuel-rod distance check. IdMDItemLoot identifies boss camps
            // through BossData in the general overload.
            bool bIsProgressCamp = _npcBase.Type == (byte)ECampType.ProgressCamp;
            // The newbie field comes from the region view at the decoded position, so the region
            // view must be loaded.
            bool bIsOnNewbieField = Application.Instance.RegionView.IsNewbieField(position);
            
            if(position != IntVector2.Zero)
            {
                return _player.CanAttackTarget(position, dCosts, bIsUnderAttack, false, bIsOnNewbieField, iTargetAllianceId, iTargetOwnerPlayerId, bIsProgressCamp, (int)_npcBase.IdMDItemLoot, out _distance);
            }

            _distance = 0;
            return EPlayerAttackValidation.Invalid;
        }

        /// <summary>
        /// Checks whether the a player can attack this target position.
        /// </summary>
        /// <param name="_player">The player.</param>
        /// <param name="_targetPosition">The target position.</param>
        /// <returns>Validation flags.</returns>
        public static EPlayerAttackValidation CanAttackTarget(this GameState.IPlayer _player, IntVector2 _targetPosition, double _attackCost, bool _bTargetUnderAttack, bool _bTargetProtected, bool _bTargetOnNewbieField, long _iTargetOwnerAllianceId, long _iTargetOwnerPlayerId, bool _bIsProgressCamp, int _iLootItemId, out double _distance)
        {
            // The general checks start from CanAttack and add flags. Every check that applies adds
            // its flag, not only the first one.
            EPlayerAttackValidation validation = _player.CanAttack();

            // Ownership by the player and ownership by the player's alliance are separate flags.
            if ((_player.PlayerId == _iTargetOwnerPlayerId))
            {
                validation |= EPlayerAttackValidation.PlayerOwnsTarget;
            }

            // The alliance test needs AllianceId above zero, so two players without alliance never
            // match on an owner id of 0.
            if (_player.AllianceId > 0 && _player.AllianceId == _iTargetOwnerAllianceId)
            {
                validation |= EPlayerAttackValidation.AllianceOwnsTarget;
            }
            
            /*
             * BASE DATA CHECK
             */
            
            long ownBaseId = DataManager.OwnPlayer.MainBase;
            // The distance is measured from DataManager.OwnPlayer's main base, not from _player's.
            GameState.IBase ownBase = DataManager.World.GetBases(ownBaseId);
            double fCurrentPvpDistance = 0;
            if (ownBase != null)
            {
                uint ownBasePosition = ownBase.Position;
                
                // The own base position is decoded high half first, in the same order as the
                // target positions.
                fCurrentPvpDistance = IntVector2.GetDistance(_targetPosition, new IntVector2((int)(ownBasePosition >> 16), (int)ownBasePosition & 65535));

                /*
                 * ATTACK COSTS CHECK
                 */
            
                if (_player.HasResources(EResourceType.CommandPoints, (float) _attackCost) == false)
                {
                    // The attack cost is compared against CommandPoints, as a float.
                    validation |= EPlayerAttackValidation.MissingResource;
                }

                /*
                 * UNDER ATTACK BASE CHECK
                 */
                if (_bTargetUnderAttack)
                {
                    validation |= EPlayerAttackValidation.UnderAttack;
                }
            
                /*
                 * PROTECTED TARGET CHECK
                 */
                if (_bTargetProtected)
                {
                    validation |= EPlayerAttackValidation.Protected;
                }
                
                /*
                 * RODS LOOT Distance CHECK
                 */
                if (_bIsProgressCamp && MDMain.Instance.Globals.MaxPowerRodLootDistance > 0 && fCurrentPvpDistance > MDMain.Instance.Globals.MaxPowerRodLootDistance)
                {
                    // outside of rod loot radius
                    validation |= EPlayerAttackValidation.OutOfFuelRodRange;
                }
                
                /*
                 * BOSS HQ LEVEL Distance CHECK
                 */
                if (_iLootItemId > 0)
                {
                    // Seems we're targeting a Boss camp. Look up the level as his requirement
                    MDBossTableData bossEntry = MDMain.Instance.BossData.FirstOrDefault(el => el.LootItem.ReferenceId == _iLootItemId);
                    // A loot id that matches a BossData entry marks a boss camp, and the player's
                    // HQ level must then reach AttackLevelRequierement. Ids without a match add
                    // nothing.
                    if (bossEntry != null)
                    {
                        // Uses _player's main base here, which must exist.
                        if (_player.GetMainBase().PlayerHqLevel < bossEntry.AttackLevelRequierement)
                        {
                            validation |= EPlayerAttackValidation.BossLevelTooHigh;
                        }
                    }
                }

                /*
                 * TERRITORY CHECK
                 */
                EPlayerAttackValidation eTerritoryValidation = _player.AllianceId > 0 ? EPlayerAttackValidation.OutOfAllianceRange : EPlayerAttackValidation.OutOfAttackRange;
                // On a newbie field the territory flag is added only when the target is beyond
                // PlayerAttackRangeNewbieArea and also has no own territory within
                // PlayerAttackTerritoryCheckRange. Elsewhere, missing own territory alone adds it.
                // The flag is OutOfAllianceRange for alliance members and OutOfAttackRange
                // otherwise.
                if (ownBase.IsOnNewbieField)
                {
                    if (fCurrentPvpDistance > MDMain.Instance.Combat.PlayerAttackRangeNewbieArea && !Application.Instance.RegionView.OwnedTerritoryAroundPosition(_targetPosition, DataManager.World.WorldConfig.PlayerAttackTerritoryCheckRange, DataManager.OwnPlayer))
                    {
                        validation |= eTerritoryValidation;
                    }
                }
                else if (!Application.Instance.RegionView.OwnedTerritoryAroundPosition(_targetPosition, DataManager.World.WorldConfig.PlayerAttackTerritoryCheckRange, DataManager.OwnPlayer))
                {
                    validation |= eTerritoryValidation;
                }

                /*
                 * ATTACK DISTANCE CHECK
                 */
                if (MDMain.Instance.Combat.MaxAttackDistanceRegion > 0 && fCurrentPvpDistance > MDMain.Instance.Combat.MaxAttackDistanceRegion)
                {
                    // Independent of territory, a positive MaxAttackDistanceRegion caps the
                    // distance, and exceeding it adds OutOfAttackRange.
                    validation |= EPlayerAttackValidation.OutOfAttackRange;
                }
            }
            else
            {
                fCurrentPvpDistance = 0;
                // Without an own base, the flags gathered so far are replaced by Invalid alone and
                // the distance is reported as 0.
                validation = EPlayerAttackValidation.Invalid;
            }
            // The measured distance is returned even when flags block the attack, so callers can
            // show it.
            _distance = fCurrentPvpDistance;
            
            return validation;
        }

        /// <summary>
        /// Checks if the given player has an outgoing attack.
        /// </summary>
        /// <param name="_player">The Player.</param>
        /// <returns>True if player has an outgoing attack.</returns>
        public static bool HasOutgoingAttack(this GameState.IPlayer _player)
        {
            // A null player has no outgoing attack.
            if (_player == null)
            {
                return false;
            }

            bool bHasOutgoingAttack = false;
            IBase mainBase = _player.GetMainBase();
            if (mainBase != null)
            {
                // Any positive attack id means an attack is in progress. A missing main base gives
                // false.
                bHasOutgoingAttack = mainBase.OutgoingAttackId > 0;
            }
            return bHasOutgoingAttack;
        }

        /// <summary>
        /// Checks if the given player has an incoming attack.
        /// </summary>
        /// <param name="_player">The Player.</param>
        /// <returns>True if player has an incoming attack.</returns>
        public static bool HasIncomingAttack(this GameState.IPlayer _player)
        {
            if (_player == null)
            {
                return false;
            }

            bool bHasIncommingAttack = false;
            IBase mainBase = _player.GetMainBase();
            if (mainBase != null)
            {
                // Uses the same rule as HasOutgoingAttack, applied to IncomingAttackId.
                bHasIncommingAttack = mainBase.IncomingAttackId > 0;
            }
            return bHasIncommingAttack;
        }

        /// <summary>
        /// Gets the attacks cost.
        /// </summary>
        /// <param name="_player">The player.</param>
        /// <param name="_targetGridPosition">The target grid position.</param>
        /// <param name="_targetPlayerLevel">The target player level.</param>
        /// <param name="_type">The type.</param>
        /// <returns>The attack costs.</returns>
        public static double GetAttackCost(this GameState.IPlayer _player, IntVector2 _targetGridPosition, int _targetPlayerLevel, EEntityType _type)
        {
            // The cost is 0 without a main base.
            IBase mainBase = _player.GetMainBase();
            if (mainBase == null)
            {
                return 0;
            }

            IntVector2 currentGridPos = new IntVector2((int)mainBase.Position);
            // The tech level entry for the current HQ level must exist. Its
            // AttackSpeedUpCostPerField is the base cost per field before the level factor.
            MDPlayerTechLevel tech = _player.GetMDTechLevel();
            double fCostFromFields = tech.AttackSpeedUpCostPerField;

            if(_type == EEntityType.Base)
            {
                // Player bases at most one level above the attacker multiply the cost by 3 plus
                // the level gap. Example at HQ 10: target 8 gives ×5, target 11 gives ×2, and
                // target 12 or higher keeps ×1.
                if (_targetPlayerLevel <= _player.GetMainBase().PlayerHqLevel + 1)
                {
                    fCostFromFields *= 3 + (_player.GetMainBase().PlayerHqLevel - _targetPlayerLevel);
                }
            }
            else
            {
                // Camps fewer than four levels below the attacker, or any level above, scale by
                // (target − HQ + 6) / 6. Example at HQ 10: target 10 gives ×1, target 7 gives
                // ×0.5, and target 13 gives ×1.5.
                if (_targetPlayerLevel > _player.GetMainBase().PlayerHqLevel - 4)
                {
                    fCostFromFields *= (_targetPlayerLevel - _player.GetMainBase().PlayerHqLevel + 6f) / 6;
                }
                else
                {
                    // Camps four or more levels below pay a third, for example target 6 at HQ 10.
                    // This equals what the formula above would give at that level.
                    fCostFromFields *= 1d / 3d;
                }
            }

            // Final cost = distance from the main base × adjusted cost per field.
            return GetDistanceCosts(_player, currentGridPos, _targetGridPosition, fCostFromFields);
        }
        
        /// <summary>
        /// Gets the attacks cost.
        /// </summary>
        /// <param name="_player">The player.</param>
        /// <param name="_base">The base.</param>
        /// <returns>The attack costs.</returns>
        public static double GetAttackCost(this GameState.IPlayer _player, GameState.IBase _base)
        {
            // The packed position is turned into an IntVector2 by that type's int constructor, and
            // the Base formula is used.
            return _player.GetAttackCost(new IntVector2((int)_base.Position), (int)_base.PlayerHqLevel, EEntityType.Base);
        }

        /// <summary>
        /// Gets the attacks cost.
        /// </summary>
        /// <param name="_player">The player.</param>
        /// <param name="_npcBase">The NPC base.</param>
        /// <returns>The attack costs.</returns>
        public static double GetAttackCost(this GameState.IPlayer _player, GameState.INPCBase _npcBase)
        {
            // NPC camps use their Level and the camp formula.
            return _player.GetAttackCost(new IntVector2((int) _npcBase.Position), (int) _npcBase.Level, EEntityType.NPCCamp);
        }

        /// <summary>
        /// Gets the distance costs.
        /// </summary>
        /// <param name="_player">The player.</param>
        /// <param name="_sourcePosition">The source position.</param>
        /// <param name="_targetPosition">The target position.</param>
        /// <param name="_fCostsPerField">The costs per field.</param>
        /// <returns>The distance costs.</returns>
        public static double GetDistanceCosts(GameState.IPlayer _player, IntVector2 _sourcePosition, IntVector2 _targetPosition, double _fCostsPerField)
        {
            // Example: a distance of 12 at 2.5 per field costs 30.
            double dDistance = IntVector2.GetDistance(_sourcePosition, _targetPosition);
            double dCosts = dDistance * _fCostsPerField;
            
            return dCosts;
        }

        /// <summary>
        /// Checks if target is outside of attackable neighborhood
        /// </summary>
        /// <param name="_player"></param>
        /// <param name="_targetPosition"></param>
        /// <returns></returns>
        public static bool IsInAttackRange(this GameState.IPlayer _player, IntVector2 _targetPosition)
        {
            if (_player == null)
            {
                return false;
            }

            IBase _base = _player.GetMainBase();
            if (_base == null)
            {
                return false;
            }

            // Needs Application.Instance.RegionView for the territory and newbie-field lookups.
            RegionView regionView = Application.Instance.RegionView;
            var ownPosition = new IntVector2(_base.Position);
            
            bool bIsInAttackRange = true;
            
            double camPosDistance = IntVector2.GetDistance(ownPosition, _targetPosition);
            // Applies the same rule as the range-0 search in FindNpcOnRegion. A positive
            // MaxAttackDistanceRegion is a hard limit.
            if(MDMain.Instance.Combat.MaxAttackDistanceRegion > 0 && camPosDistance > MDMain.Instance.Combat.MaxAttackDistanceRegion)
            {
                // outside
                bIsInAttackRange = false;
            }
            // The newbie-area limit only applies when the target has no own territory beside it
            // and the own base lies on a newbie field.
            if (bIsInAttackRange && !regionView.IsOwnTerritoryInRange(_player.PlayerId, _player.AllianceId, _targetPosition, 0))
            {
                if(regionView.IsNewbieField(ownPosition) && MDMain.Instance.Combat.PlayerAttackRangeNewbieArea > 0 && camPosDistance > MDMain.Instance.Combat.PlayerAttackRangeNewbieArea)
                {
                    // outside
                    bIsInAttackRange = false;
                }
            }

            
            
            return bIsInAttackRange;
        }
        
        /// <summary>
        /// Check how many unit research upgrades are possible but can't be done yet because the player can't afford those
        /// </summary>
        /// <param name="_eUnitLevelUpResearchType"></param>
        /// <returns></returns>
        public static int GetAvailableResearchItemCount(this GameState.IPlayer _player, ELevelUpResearchType _eUnitLevelUpResearchType)
        {
            int result = 0;
            // Only the base shown in BaseView counts, and only when it is the main base, because
            // GetBase returns null for any other id.
            GameState.IBase baseTo = _player.GetBase(Application.Instance.BaseView.CurrentBaseId);
            if (_player != null && baseTo != null)
            {
                // Any other research type stays Neutral and then counts neutral units.
                ECombatSide eTargetCombatSide = ECombatSide.Neutral;
                switch (_eUnitLevelUpResearchType)
                {
                    case ELevelUpResearchType.Offense:
                    {
                        eTargetCombatSide = ECombatSide.Offense;
                    } break;

                    case ELevelUpResearchType.Defense:
                    {
                        eTargetCombatSide = ECombatSide.Defense;
                    } break;
                }

                // Only units that can move are counted.
                var foundUnits = MDMain.Instance.Units.Where(q => q.Side == eTargetCombatSide && q.CanMove);
                foreach (MDUnit unit in foundUnits)
                {
                    // get unit level up object
                    Int16 unitType = (Int16)unit.Id;
                    Int16 currentResLevel = 0;
                    Int16 nextResLevel = 0;
                    // A unit counts only when its next level is researchable, that is, when the
                    // status is Ok.
                    EUnitLevelUpStatus res = baseTo.GetUnitNextResearchableLevel(unitType, out currentResLevel, out nextResLevel);
                    if (res == EUnitLevelUpStatus.Ok)
                    {
                        // check for base level requirements
                        if (unit.IsUserBuildable)
                        {
                            // Costs are taken for the unit's current research level.
                            int iPrice;
                            MDCollection<EResourceType, MDResourceAmount> levelUpCost = baseTo.GetUnitLevelUpCosts(unitType, currentResLevel, out iPrice);
                            if (_player.HasResources(levelUpCost, true)) // This time we check the progress resources! (otherwise the research will overlap consecutively and player gets unit which he should not have access to
                            {
                                ++result;
                            }
                        }
                    }
                }

                // Tactical weapons only add to the Offense count.
                if (_eUnitLevelUpResearchType == ELevelUpResearchType.Offense)
                {
                    // filter for all tactical weapons with research_level > the current one.
                    foreach (MDTacticalWeapon mdWeapon in MDMain.Instance.TacticalWeapons)
                    {
                        // get TW level up object
                        Int32 iTWDbId = (Int32)mdWeapon.Id;
                        Int16 iResLevel = 0, iNextResLevel = 0;
                        EUnitLevelUpStatus iLevelUpStatus = baseTo.GetTacticalWeaponNextResearchableLevel(iTWDbId, out iResLevel, out iNextResLevel);
                        if (iLevelUpStatus == EUnitLevelUpStatus.Ok)
                        {
                            int iPrice;
                            MDCollection<EResourceType, MDResourceAmount> upgradeCost = baseTo.GetTacticalWeaponLevelUpCosts(iTWDbId, iResLevel, out iPrice);
                            if (_player.HasResources(upgradeCost, true)) // This time we check the progress resources! (otherwise the research will overlap consecutively and player gets TW which he should not have access to
                            {
                                // make sure the count is raised by one, not by a lot
                                ++result;
                            }
                        }
                    }
                }

                // A running research of this type lowers the count by one, never below zero.
                // Example: 3 affordable upgrades with one research running give 2.
                if (_player.GetCurrentResearchInProgress(_eUnitLevelUpResearchType) != null)
                {
                    // if something is already researched right now, remove one from the amount because the player can't research something else at the moment
                    if (result > 0)
                    {
                        --result;
                    }
                }
            }

            return result;
        }
        
        /// <summary>
        /// Gets the alliance of the player.
        /// </summary>
        /// <param name="_player">The player.</param>
        /// <returns>The alliance of the player.</returns>
        public static GameState.IAlliance GetAlliance(this GameState.IPlayer _player)
        {
            // Looks up the player's AllianceId in the world as is.
            return DataManager.World.GetAlliances(_player.AllianceId);
        }

        /// <summary>
        /// Gets the alliance member object of the player.
        /// </summary>
        /// <param name="_player">The player.</param>
        /// <returns>The alliance member object of the player, null if he is in no alliance.</returns>
        public static GameState.IAllianceMember GetAllianceMemberObject(this GameState.IPlayer _player)
        {
            // Finds the player by id among the alliance's members. The result is null without an
            // alliance or without a matching member.
            GameState.IAlliance alliance = DataManager.World.GetAlliances(_player.AllianceId);
            if (alliance != null)
            {
                foreach (GameState.IAllianceMember member in alliance.AllMembers)
                {
                    if (member.PlayerId == _player.PlayerId)
                    {
                        return member;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The remaining move cooldown in seconds.
        /// </summary>
        /// <param name="_player">The player.</param>
        /// <returns>The remaining move cooldown in seconds.</returns>
        public static long GetRemainingMoveCooldownInSeconds(this GameState.IPlayer _player)
        {
            long playerBaseId = _player.MainBase;
            GameState.IBase playerBase = DataManager.World.GetBases(playerBaseId);
            if (playerBase != null)
            {
                // Remaining cooldown in steps. A cooldown that has ended returns 0, and the rest
                // is converted with DataManager.GetSecondsForSteps.
                long dif = playerBase.MoveCoolDownEndStep - DataManager.GetCurrentServerStep();
                if (dif <= 0)
                {
                    return 0;
                }
                return DataManager.GetSecondsForSteps(dif);
            }

            return 0;
        }

        /// <summary>
        /// Sets a client config value of the player, if it differs from the current one.
        /// </summary>
        /// <param name="_player">The player.</param>
        /// <param name="_eKey">The client key.</param>
        /// <param name="_sValue">The value.</param>
        public static void SetPlayerConfigValue(this GameState.IPlayer _player, EClientConfigKey _eKey, string _sValue)
        {
            // In old-version mode the old-key variant handles the whole call.
            if (Version.UseOldVersion)
            {
                _player.SetPlayerConfigValueOldVersion(_eKey, _sValue);
                return;
            }

            // nothing to do if the value did not change
            if (GetPlayerConfigValueString(_player, _eKey, false) == _sValue)
            {
                // The comparison is ordinal on the string form. Bools print as "True" or "False",
                // so passing "true" for a stored true counts as a change and is sent.
                return;
            }

            DataManager.GameStateCommand(
                @async =>
                {
                    // Local data is changed before the request is sent.
                    ApplyPlayerConfigValue(_player, _eKey, _sValue, Version.UseOldVersion);

                    DataManager.GameStateChannel.BeginPlayerSetConfigValue((int)_eKey, _sValue, @async, null);
                },
                @async =>
                {
                    // The end result is not inspected, and there is no callback.
                    DataManager.GameStateChannel.EndPlayerSetConfigValue(@async);
                });
        }
        
        /// <summary>
        /// Sets a client config value of the player, if it differs from the current one (old version).
        /// </summary>
        /// <param name="_player">The player.</param>
        /// <param name="_eKey">The client key.</param>
        /// <param name="_sValue">The value.</param>
        public static void SetPlayerConfigValueOldVersion(this GameState.IPlayer _player, EClientConfigKey _eKey, string _sValue)
        {
            // nothing to do if the value did not change
            if (GetPlayerConfigValueString(_player, _eKey, true) == _sValue)
            {
                // The same unchanged-value test, but with the old set of keys.
                return;
            }

            DataManager.GameStateCommand(
                @async =>
                {
                    // Passes Version.UseOldVersion as read at the time the begin delegate runs.
                    ApplyPlayerConfigValue(_player, _eKey, _sValue, Version.UseOldVersion);

                    DataManager.GameStateChannel.BeginPlayerSetConfigValue((int)_eKey, _sValue, @async, null);
                },
                @async =>
                {
                    DataManager.GameStateChannel.EndPlayerSetConfigValue(@async);
                });
        }

        /// <summary>
        /// Gets the current client config value of the player as string.
        /// </summary>
        /// <param name="_player">The player.</param>
        /// <param name="_eKey">The client key.</param>
        /// <param name="_bOldVersion">Whether the old set of keys is used.</param>
        /// <returns>The current value as string.</returns>
        private static string GetPlayerConfigValueString(GameState.IPlayer _player, EClientConfigKey _eKey, bool _bOldVersion)
        {
            // ClientConfig must not be null.
            var config = _player.ClientConfig;
            switch (_eKey)
            {
                case EClientConfigKey.AchievementLastVisitedDate:
                    // The returned text must have the same format callers pass in, or an unchanged
                    // value is sent again.
                    return config.AchievementLastVisitedDate.ToString();

                case EClientConfigKey.AttackUnitLayout:
                    return config.AttackUnitLayout;

                case EClientConfigKey.MessengerBlockStrangers:
                    return config.MessengerBlockStrangers.ToString();

                case EClientConfigKey.MessengerPushNotifications:
                    return config.MessengerPushNotifications.ToString();

                case EClientConfigKey.PNArmyProductionFinished:
                    return config.PNArmyProductionFinished.ToString();

                case EClientConfigKey.PNBaseDestroyed:
                    return config.PNBaseDestroyed.ToString();

                case EClientConfigKey.PNBuildingFinished:
                    return config.PNBuildingFinished.ToString();

                case EClientConfigKey.PNCoolantProduction:
                    return config.PNCoolantProduction.ToString();

                case EClientConfigKey.PNEconomy:
                    return config.PNEconomy.ToString();

                case EClientConfigKey.PNMessengerConversationChannelDefault:
                    return config.PNMessengerConversationChannelDefault.ToString();

                case EClientConfigKey.PNMessengerGroupChatChannelDefault:
                    return config.PNMessengerGroupChatChannelDefault.ToString();

                case EClientConfigKey.PNMessengerNewConversation:
                    return config.PNMessengerNewConversation.ToString();

                case EClientConfigKey.PNMessengerNewGroupChat:
                    return config.PNMessengerNewGroupChat.ToString();

                case EClientConfigKey.PNMilitary:
                    return config.PNMilitary.ToString();

                case EClientConfigKey.PNPowerProduction:
                    return config.PNPowerProduction.ToString();

                case EClientConfigKey.PNSound:
                    return config.PNSound.ToString();

                case EClientConfigKey.PNSuperweaponReady:
                    return config.PNSuperweaponReady.ToString();

                case EClientConfigKey.PNSupportProductionFinished:
                    return config.PNSupportProductionFinished.ToString();

                case EClientConfigKey.PNUnitOrTWFinished:
                    return config.PNUnitOrTWFinished.ToString();

                case EClientConfigKey.PNVibration:
                    return config.PNVibration.ToString();

                case EClientConfigKey.PreferredLocale:
                    return config.PreferredLocale.ToString();

                case EClientConfigKey.PushNotifications:
                    return config.PushNotifications.ToString();

                case EClientConfigKey.MessengerProfanityFilterEnabled:
                    return config.MessengerProfanityFilterEnabled.ToString();

                // In old-version mode the two recover keys break out of the switch and reach the
                // throw below.
                case EClientConfigKey.RecoverAchievementsConfirmation:
                {
                    if (!_bOldVersion)
                    {
                        return config.RecoverAchievementsConfirmation.ToString();
                    }
                } break;

                case EClientConfigKey.RecoverResourceConfirmation:
                {
                    if (!_bOldVersion)
                    {
                        return config.RecoverResourceConfirmation.ToString();
                    }
                } break;
            }

            // Any key without a case throws, so a new EClientConfigKey value needs a case here.
            throw new Exception("Please add a check here for the new type.");
        }

        /// <summary>
        /// Applies the given client config value to the local player data.
        /// </summary>
        /// <param name="_player">The player.</param>
        /// <param name="_eKey">The client key.</param>
        /// <param name="_sValue">The value.</param>
        /// <param name="_bOldVersion">Whether the old set of keys is used.</param>
        private static void ApplyPlayerConfigValue(GameState.IPlayer _player, EClientConfigKey _eKey, string _sValue, bool _bOldVersion)
        {
            // generate fake response..
            bool bValue = true;
            // Keys are applied only when the string parses as a bool, case-insensitively, for
            // example "true" or "False".
            if (Boolean.TryParse(_sValue, out bValue))
            {
                switch (_eKey)
                {
                    case EClientConfigKey.MessengerBlockStrangers:
                        _player.ClientConfig.Changeable.MessengerBlockStrangers = bValue;
                        break;

                    case EClientConfigKey.MessengerPushNotifications:
                        _player.ClientConfig.Changeable.MessengerPushNotifications = bValue;
                        break;

                    case EClientConfigKey.PNArmyProductionFinished:
                        _player.ClientConfig.Changeable.PNArmyProductionFinished = bValue;
                        break;

                    case EClientConfigKey.PNBaseDestroyed:
                        _player.ClientConfig.Changeable.PNBaseDestroyed = bValue;
                        break;

                    case EClientConfigKey.PNBuildingFinished:
                        _player.ClientConfig.Changeable.PNBuildingFinished = bValue;
                        break;

                    case EClientConfigKey.PNCoolantProduction:
                        _player.ClientConfig.Changeable.PNCoolantProduction = bValue;
                        break;

                    case EClientConfigKey.PNEconomy:
                        _player.ClientConfig.Changeable.PNEconomy = bValue;
                        break;

                    case EClientConfigKey.PNMessengerConversationChannelDefault:
                        _player.ClientConfig.Changeable.PNMessengerConversationChannelDefault = bValue;
                        break;

                    case EClientConfigKey.PNMessengerGroupChatChannelDefault:
                        _player.ClientConfig.Changeable.PNMessengerGroupChatChannelDefault = bValue;
                        break;

                    case EClientConfigKey.PNMessengerNewConversation:
                        _player.ClientConfig.Changeable.PNMessengerNewConversation = bValue;
                        break;

                    case EClientConfigKey.PNMessengerNewGroupChat:
                        _player.ClientConfig.Changeable.PNMessengerNewGroupChat = bValue;
                        break;

                    case EClientConfigKey.PNMilitary:
                        _player.ClientConfig.Changeable.PNMilitary = bValue;
                        break;

                    case EClientConfigKey.PNPowerProduction:
                        _player.ClientConfig.Changeable.PNPowerProduction = bValue;
                        break;

                    case EClientConfigKey.PNSound:
                        _player.ClientConfig.Changeable.PNSound = bValue;
                        break;

                    case EClientConfigKey.PNSuperweaponReady:
                        _player.ClientConfig.Changeable.PNSuperweaponReady = bValue;
                        break;

                    case EClientConfigKey.PNSupportProductionFinished:
                        _player.ClientConfig.Changeable.PNSupportProductionFinished = bValue;
                        break;

                    case EClientConfigKey.PNUnitOrTWFinished:
                        _player.ClientConfig.Changeable.PNUnitOrTWFinished = bValue;
                        break;

                    case EClientConfigKey.PNVibration:
                        _player.ClientConfig.Changeable.PNVibration = bValue;
                        break;

                    case EClientConfigKey.PushNotifications:
                        _player.ClientConfig.Changeable.PushNotifications = bValue;
                        break;

                    case EClientConfigKey.MessengerProfanityFilterEnabled:
                        _player.ClientConfig.Changeable.MessengerProfanityFilterEnabled = bValue;
                        break;

                    case EClientConfigKey.RecoverAchievementsConfirmation:
                        // The recover keys are applied only outside old-version mode.
                        if (!_bOldVersion)
                        {
                            _player.ClientConfig.Changeable.RecoverAchievementsConfirmation = bValue;
                        }
                        break;

                    case EClientConfigKey.RecoverResourceConfirmation:
                        if (!_bOldVersion)
                        {
                            _player.ClientConfig.Changeable.RecoverResourceConfirmation = bValue;
                        }
                        break;
                }
            }

            // A second parse as long handles AchievementLastVisitedDate. AttackUnitLayout and
            // PreferredLocale have no case in either switch, so only the server request carries
            // them.
            long iValue = 0;
            if (Int64.TryParse(_sValue, out iValue))
            {
                if (_eKey == EClientConfigKey.AchievementLastVisitedDate)
                {
                    _player.ClientConfig.Changeable.AchievementLastVisitedDate = iValue;
                }
            }
        }

        /// <summary>
        /// Collects the received reward of a palette.
        /// </summary>
        /// <param name="_player">The player.</param>
        /// <param name="_iCoord">The coord number.</param>
        /// <param name="_callback">The callback.</param>
        public static void CollectSupportReward(this GameState.IPlayer _player, int _iCoord, Action<ESimulationErrorCode> _callback = null)
        {
            DataManager.GameStateCommand(
                _begin => 
                { 
                    // _iCoord goes to the server unchanged.
                    DataManager.GameStateChannel.BeginSupportRewardCollect(_iCoord, _begin, null); 
                },
                _end =>
                {
                    var result = DataManager.GameStateChannel.EndSupportRewardCollect(_end);

                    if (_callback != null)
                    {
                        // The raw result is cast to ESimulationErrorCode for the callback.
                        _callback((ESimulationErrorCode)result);
                    }
                });
        }
        
        
        public static void TriggerGuidedCounterAttack(this GameState.IPlayer _player, EAchievement _eAchievement)
        {
            DataManager.GameStateCommand(
                _begin=>
                {
                    // The achievement id is sent as int. No result reaches the caller.
                    DataManager.GameStateChannel.BeginTriggerGuidedCounterAttack((int)_eAchievement, _begin, null);
                },
                _end => 
                { 
                    DataManager.GameStateChannel.EndTriggerGuidedCounterAttack(_end);
                });
        }

        /// <summary>
        /// Gets target info about the final battle.
        /// </summary>
        /// <param name="_player">The player.</param>
        /// <param name="_iCurrentTargetBaseId">The current target base id.</param>
        /// <param name="_eCurrentBaseType">Type of the current base.</param>
        /// <param name="_callback">The callback.</param>
        /// <returns>Dataholder.</returns>
        public static ICancelableAssyncResult GetTargetInfo(this GameState.IPlayer _player, long _iCurrentTargetBaseId, CombatSetup.ETargetType _eCurrentBaseType, Action<RegiontargetInfoResult> _callback)
        {
            // result is assigned inside the begin delegate. The handle returned is set only if
            // GameStateCommand ran that delegate before returning, otherwise null is returned.
            ICancelableAssyncResult result = null;

            DataManager.GameStateCommand(
            @async =>
            {
                result = DataManager.GameStateChannel.BeginGetRegionTargetInfo(_iCurrentTargetBaseId, (byte)_eCurrentBaseType, @async, null);
            },
            @async =>
            {
                RegiontargetInfoResult res = DataManager.GameStateChannel.EndGetRegionTargetInfo(@async);

                if (_callback != null)
                {
                    _callback(res);
                }
            });
            // May be null, as explained above.
            return result;
        }

        /// <summary>
        /// Gets the poi gain loss info.
        /// </summary>
        /// <param name="_player">The player.</param>
        /// <param name="_iPoiMdId">The poi md id.</param>
        /// <param name="_callback">The callback.</param>
        /// <returns></returns>
        public static ICancelableAssyncResult GetPoiGainLossInfo(this GameState.IPlayer _player, short _iPoiMdId, Action<GameStateServer.PlayerGetPoiGainLossInfoResult> _callback)
        {
            // Follows the same rule as GetTargetInfo: the returned handle is only set if the begin
            // delegate already ran.
            ICancelableAssyncResult result = null;

            DataManager.GameStateCommand(
            @async =>
             {
                result = DataManager.GameStateChannel.BeginPlayerGetPoiGainLossInfo(_iPoiMdId, @async, null);
             },
            @async =>
            {
                GameStateServer.PlayerGetPoiGainLossInfoResult res = DataManager.GameStateChannel.EndPlayerGetPoiGainLossInfo(@async);

                if (_callback != null)
                {
                    _callback(res);
                }
            });
            return result;
        }

        /// <summary>
        /// Gets the super weapons.
        /// </summary>
        /// <param name="_player">The player.</param>
        /// <returns>A collection of POIs by type.</returns>
        public static Dictionary<EPointOfInterestType, SuperWeaponInfo> GetSuperWeapons(this GameState.IPlayer _player)
        {
            var superWeapons = new Dictionary<EPointOfInterestType, SuperWeaponInfo>();

            // Both player arrays must exist, otherwise the dictionary stays empty.
            if (_player != null && _player.SuperWeaponLevels != null && _player.SuperWeaponTypes != null)
            {
                GameState.IBase mainBase = _player.GetMainBase();
                GameState.IAlliance alliance = _player.GetAlliance();

                // add super weapons from alliance
                if (mainBase != null && alliance != null && alliance.SuperWeaponLevels != null && alliance.SuperWeaponTypes != null && alliance.SuperWeaponProductionEndSteps != null)
                {
                    // The alliance arrays are indexed in parallel, so the level and end-step
                    // arrays must be at least as long as the type array. A type repeated in it
                    // makes Dictionary.Add throw.
                    for (int i = 0; i < alliance.SuperWeaponTypes.Length; i++)
                    {
                        // alliance wide super weapon levels will be capped based off the players level.
                        int effectiveLevel = Math.Min(alliance.SuperWeaponLevels[i], mainBase.PlayerHqLevel + MDMain.Instance.Globals.SuperWeaponLevelDifferenceCap);
                        // Alliance entries start as not ready. Example: with HQ 10 and a cap of 2,
                        // an alliance level of 15 is stored as 12.
                        superWeapons.Add((EPointOfInterestType)alliance.SuperWeaponTypes[i], new SuperWeaponInfo()
                        {
                            Level           = effectiveLevel,
                            ProductionEndStep = alliance.SuperWeaponProductionEndSteps[i],
                            IsReady         = false
                        });
                    }
                }

                // add weapons from player. These override any existing entry. This way we get player level in if available.

                for (int i = 0; i < _player.SuperWeaponTypes.Length; i++)
                {
                    SuperWeaponInfo swi;
                    // For a type already taken from the alliance, the player's own, uncapped level
                    // and IsReady are set on the found entry.
                    if (superWeapons.TryGetValue((EPointOfInterestType) _player.SuperWeaponTypes[i], out swi))
                    {
                        swi.Level   = _player.SuperWeaponLevels[i];
                        swi.IsReady = true;
                    }
                    else
                    {
                        // Types held only by the player are added with ProductionEndStep -1.
                        superWeapons.Add((EPointOfInterestType)_player.SuperWeaponTypes[i], new SuperWeaponInfo() 
                        {                             
                            Level           = _player.SuperWeaponLevels[i],
                            ProductionEndStep = -1,
                            IsReady           = true});
                    }
                }
            }

            return superWeapons;
        }
        
        /// <summary>
        /// Fire a super weapon at the given position.
        /// </summary>
        /// <param name="_player"></param>
        /// <param name="_type"></param>
        /// <param name="_targetGridPosition"></param>
        public static void SuperWeaponUse(this GameState.IPlayer _player,
                                          GameStaticData.EPointOfInterestType _type,
                                          SyraLin.Math.IntVector2 _targetGridPosition,
                                          Action<ESimulationErrorCode> _callback = null)
        {
            DataManager.GameStateCommand(
                    begin => 
                    {                         
                        // The target position is sent as separate X and Y values, with the type as
                        // a byte.
                        DataManager.GameStateChannel.BeginSuperWeaponUse((byte)_type, _targetGridPosition.X, _targetGridPosition.Y, @begin, null);
                    },
                    end =>
                    {
                        // The error code reaches the callback, if one was given.
                        ESimulationErrorCode result = (ESimulationErrorCode)DataManager.GameStateChannel.EndSuperWeaponUse(end);
                        if (_callback != null)
                        {
                            _callback(result);
                        }
                    });
        }

        /// <summary>
        /// Marks the given AVM as solved.
        /// </summary>
        /// <param name="_player"></param>
        /// <param name="_achievement"></param>
        public static void SetAchievementSolved(this GameState.IPlayer _player, int _iAchievementId, Action<ESimulationErrorCode> _callback = null)
        {
            DataManager.GameStateCommand(
            begin => 
            {
                // try to find... maybe client has not yet received the data
                IPlayerAchievement playerAchievement = _player.AchievementsList.AllAchievements.FirstOrDefault(avm => avm.AchievementId == _iAchievementId);
                // If the achievement is already in the local list, it is marked Completed with the
                // current UTC time before the request. Otherwise only the request is sent.
                if(playerAchievement != null)
                {
                    IPlayerAchievementChangeable _playerAchievementChangeable = playerAchievement.Changeable;
                    _playerAchievementChangeable.State = (int)SimulationShared.EAchievementState.Completed;
                    _playerAchievementChangeable.CompletedTime = DateTime.UtcNow;
                }
                
                DataManager.GameStateChannel.BeginPlayerSetAchievementSolved(_iAchievementId, begin, null);
            },
            end =>
            {
                // The error code reaches the callback. A local Completed state stays as set.
                ESimulationErrorCode _eErrorCode = (ESimulationErrorCode)DataManager.GameStateChannel.EndPlayerSetAchievementSolved(end);

                if (_callback != null)
                {
                    _callback(_eErrorCode);
                }
            });
        }
        
        /// <summary>
        /// Updates the players AVM list from server.
        /// </summary>
        /// <param name="_player"></param>
        /// <param name="_callback"></param>
        public static void PlayerUpdateAchievements(this GameState.IPlayer _player, Action<ESimulationErrorCode> _callback = null)
        {
            DataManager.GameStateCommand(
            @async =>
            {
                // The updated list arrives through the normal data channel. The callback only gets
                // the error code.
                DataManager.GameStateChannel.BeginPlayerUpdateAchievements(@async, null);
            },
            @async =>
            {
                ESimulationErrorCode _eErrorCode = (ESimulationErrorCode)DataManager.GameStateChannel.EndPlayerUpdateAchievements(@async);

                if (_callback != null)
                {
                    _callback(_eErrorCode);
                }
            });
        }
        /// <summary>
        /// Determines whether _player has the specified super weapon.
        /// </summary>
        /// <param name="_player">The player.</param>
        /// <param name="_type">The super weapon type.</param>
        /// <returns>True, if the player has the specified super weapon.</returns>
        public static bool HasSuperWeapon(this GameState.IPlayer _player, GameStaticData.EPointOfInterestType _type)
        {
            // Checks only the player's own list. Alliance super weapons do not count.
            return _player.SuperWeaponTypes != null && _player.SuperWeaponTypes.Contains((byte)_type);
        }

        /// <summary>
        /// Calculate current super weapon level for the player.
        /// </summary>
        /// <param name="_player">The player.</param>
        /// <param name="_type">The super weapon type.</param>
        /// <param name="_bIsClamped">Returns whether the value got clamped due to level difference. May be null.</param>
        /// <returns>The clamped super weapon level.</returns>
        public static int GetSuperWeaponLevel(this GameState.IPlayer _player, GameStaticData.EPointOfInterestType _type, out bool _bIsClamped)
        {
            // Stays false unless an alliance level had to be reduced.
            _bIsClamped = false;

            var selfSuprWpn = _player.SuperWeaponTypes;
            if (selfSuprWpn != null)
            {
                // check self inf	
                for (int i = 0; i < selfSuprWpn.Length; i++)
                {
                    // The player's own level is returned unclamped and takes priority over any
                    // alliance entry.
                    if (selfSuprWpn[i] == (byte) _type)
                    {
                        return _player.SuperWeaponLevels[i];
                    }
                }
            }

            GameState.IAlliance alliance = _player.GetAlliance();
            GameState.IBase mainBase = _player.GetMainBase();

            if (alliance != null && mainBase != null && alliance.SuperWeaponTypes != null)
            {
                // check alliance
                for (int i = 0; i < alliance.SuperWeaponTypes.Length; i++)
                {
                    if (alliance.SuperWeaponTypes[i] == (byte) _type)
                    {
                        // Example: HQ 10 with a cap of 2 and alliance level 15 returns 12 with
                        // _bIsClamped true. Alliance level 11 returns 11 with false.
                        _bIsClamped = alliance.SuperWeaponLevels[i] > mainBase.PlayerHqLevel + MDMain.Instance.Globals.SuperWeaponLevelDifferenceCap;
                        return Math.Min(alliance.SuperWeaponLevels[i], (int) mainBase.PlayerHqLevel + (int) MDMain.Instance.Globals.SuperWeaponLevelDifferenceCap);
                    }
                }
            }

            // -1 when neither the player nor the alliance has the type.
            return -1;
        }

        /// <summary>
        /// Raises the own player alliance loaded event.
        /// </summary>
        /// <param name="reason">The latest change reason of the player.</param>
        public static void FireOwnPlayerAllianceLoaded(ChangeReason reason)
        {
            // Copying the event into a local means that a handler removed between the null check
            // and the call cannot cause a null invocation.
            var eventCopy = OwnPlayerAllianceLoaded;

            if (eventCopy != null)
            {
                eventCopy(reason);
            }
        }

        /// <summary>
        /// Delegate for player alliance load event
        /// </summary>
        public static event Changed<ChangeReason> OwnPlayerAllianceLoaded;

        // ----------------------------------------------------------------
        // Cap Extension
        // ----------------------------------------------------------------
        /// <summary>
        /// Checks whether the current storage cap can be extended further and if so, which item is next.
        /// </summary>
        /// <param name="_player"></param>
        /// <returns></returns>
        public static EExtendResourceCapStatus GetExtendCurrentStorageCapStatus(this GameState.IPlayer _player, out int _iRequiredHQLevel)
        {
            // -1 unless a storage item lookup sets a level.
            _iRequiredHQLevel = -1;

            EExtendResourceCapStatus result = EExtendResourceCapStatus.Unknown;
            
            if(_player != null )
            {
                // get player bought item
                int iCurrentPlayerStorageItemId = (int)_player.ResourceBuildingCapacityUnlock;
                // Reports the status of the item after the owned one, using offset 1. With none
                // owned the answer is Ok at once, and a null player gives Unknown.
                if (iCurrentPlayerStorageItemId > 0)
                {
                    // check item is still valid
                    result = _player.GetPurchaseStorageItemIdStatus(iCurrentPlayerStorageItemId, out _iRequiredHQLevel, 1);
                }
                else
                {
                    // no item
                    result = EExtendResourceCapStatus.Ok;
                }
            }

            return result;
        }
        
        /// <summary>
        /// Checks whether the given storageItemId is still valid and if so, will check if the player can buy it.
        /// </summary>
        /// <param name="_player"></param>
        /// <param name="_iStorageItemId"></param>
        /// <returns></returns>
        public static EExtendResourceCapStatus GetPurchaseStorageItemIdStatus(this GameState.IPlayer _player, int _iStorageItemId, out int _iRequiredHQLevel, int _iOffset = 0)
        {
            EExtendResourceCapStatus result = EExtendResourceCapStatus.Unknown;
            _iRequiredHQLevel = -1;

            if (_player != null)
            {
                // check HQ level
                GameState.IBase _mainBase = DataManager.World.GetBases(_player.MainBase);
                // Unknown without a main base.
                if (_mainBase != null)
                {
                    // sort by amount
                    List<MDResourceBuildingStorageItem> storageItems = MDMain.Instance.Commerce.ResourceBuildingStorageItems
                        .OrderBy(q => q.Amount)
                        .ToList();
                    
                    // get player item
                    MDResourceBuildingStorageItem playerItem = null;

                    // The player's current item, if any, is found in the sorted list so amounts
                    // can be compared below.
                    int iPlayerStorageItemId = (int)_player.ResourceBuildingCapacityUnlock;
                    if(iPlayerStorageItemId > 0)
                    {
                        playerItem = storageItems.FirstOrDefault(q => q.Id == (short)iPlayerStorageItemId);
                    }

                    // check for queried item
                    int iMax = storageItems.Count;
                    // Finds the queried id in the list sorted by Amount and moves _iOffset places
                    // on. Example with amounts 100, 200 and 400: owning the 200 item and asking
                    // with offset 1 targets the 400 item, while asking for the 400 item with
                    // offset 1 gives MaxCapReached.
                    for(int i = 0; i < iMax; ++i)
                    {
                        if((int)storageItems[i].Id == _iStorageItemId)
                        {
                            int iFinalIndex = i + _iOffset;

                            // check for underflow
                            if (iFinalIndex < 0)
                            {
                                // A negative index skips this match and the loop goes on. If no
                                // other entry has the id, Unknown is returned.
                                continue;
                            }
                            else if(iFinalIndex >= iMax)
                            {
                                // maximum reached
                                return EExtendResourceCapStatus.MaxCapReached;
                            }

                            MDResourceBuildingStorageItem res = storageItems[iFinalIndex];
                            // _iRequiredHQLevel is reported even when the level check then fails.
                            _iRequiredHQLevel = res.LevelRequirement;
                            // Compared against the main base's GetHeadquartersLevel.
                            if (res.LevelRequirement > _mainBase.GetHeadquartersLevel())
                            {
                                return EExtendResourceCapStatus.HQLevelTooLow;
                            }

                            // check if already owned
                            if (playerItem != null && playerItem.Amount >= res.Amount)
                            {
                                // The cap counts as owned when the player's item holds at least
                                // the target amount. For example, owning the 400 item makes the
                                // 200 item PlayerOwnsCapAlready.
                                return EExtendResourceCapStatus.PlayerOwnsCapAlready;
                            }

                            // ok
                            return EExtendResourceCapStatus.Ok;
                        }
                    }
                }
            }
            
            // Unknown for a null player, a missing base, or an id that is not in the list.
            return result;
        }
        
        public static bool IsTargetConsideredFriendly(this GameState.IPlayer _player, long _iTargetAllianceId)
        {
            // if we're in player not in an alliance, the answer is always false
            bool bFriendly = false;
            
            if (_player != null)
            {
                // A player whose alliance is not found in the world is never friendly.
                GameState.IAlliance playerAlliance = DataManager.World.GetAlliances(_player.AllianceId);
                if (playerAlliance != null)
                {
                    // The own alliance is always friendly.
                    if (_iTargetAllianceId == playerAlliance.Id)
                    {
                        // That's a no brainer, same alliance = friendly
                        bFriendly = true;
                    }
                    else
                    {
                        // Check Alliance relation
                        
                        foreach (GameState.IAllianceRelation rel in playerAlliance.AllRelations)
                        {
                            // Only the first relation for the target alliance counts. Allied and
                            // NAP are friendly, and every other relation is not.
                            if (rel.OtherAllianceId == _iTargetAllianceId)
                            {
                                switch ((Frontend.DataExtensions.EAllianceRelation)rel.Relation)
                                {
                                    case Frontend.DataExtensions.EAllianceRelation.Allied:
                                    case Frontend.DataExtensions.EAllianceRelation.NAP:
                                    {
                                        bFriendly = true;
                                    } break;
                                }
                                // We only need to find the otherAlliance, no need to look further
                                break;
                            }
                        }
                    }
                }
            }
            return bFriendly;
        }
        
        // ----------------------------------------------------------------
        // Tech
        // ----------------------------------------------------------------
        /// <summary>
        /// Gets the maximum reachable tech level for the given player.
        /// </summary>
        /// <param name="_player"></param>
        /// <returns></returns>
        public static int GetMaxTechLevel(this GameState.IPlayer _player)
        {
            // The same constant for every player, whatever is passed in.
            return 30;
        }
        
        /// <summary>
        /// Checks if a UI component has been unlocked (higher FTUE level) for given player.
        /// </summary>
        /// <param name="_eFTUEComponent"></param>
        /// <returns></returns>
        public static bool HasFTUEComponentUnlocked(this GameState.IPlayer _player, GameStaticData.EUIUnlockableComponents _eFTUEComponent)
        {
            if (_player == null)
            {
                return false;
            }

            // The component must exist in UIUnlocks. Progress at or beyond its Phase unlocks it.
            return _player.FTUEProgress >= (Int16)MDMain.Instance.FTUE.UIUnlocks.GetByKey(_eFTUEComponent).Phase;
        }

        /// <summary>
        /// Checks if FTUE is completed
        /// </summary>
        /// <returns></returns>
        public static bool HasFTUECompleted(this GameState.IPlayer _player)
        {
            if (_player == null)
            {
                return false;
            }

            // Only exactly FTUEComplete counts as completed.
            return _player.FTUEProgress == (Int16) EFTUEProgress.FTUEComplete;
        }

        /// <summary>
        /// Checks if camps are to be shown within regions
        /// </summary>
        /// <returns></returns>
        public static bool FTUEShowRegionCamps(this GameState.IPlayer _player)
        {
            if (_player == null)
            {
                return false;
            }

            // A null player gives false. This gate also decides whether FindNpcOnRegion scans the
            // region or uses GetNextFTUECamps.
            return _player.FTUEProgress >= (Int16) EFTUEProgress.S1_AfterIntroduceCP;
        }

        /// <summary>
        /// Checks if all units and buildings are visible within game.
        /// 
        /// Otherwise are only boss, item and resource camps to be shown.
        /// </summary>
        /// <returns></returns>
        public static bool FTUEAllUnitAndBuildingInfoVisible(this GameState.IPlayer _player)
        {
            if (_player == null)
            {
                return false;
            }

            // The step from which the build info button is unlocked.
            return _player.HasFTUEComponentUnlocked(EUIUnlockableComponents.BuildInfoButton);
        }
        
        /// <summary>
        /// Checks if the player is able to join an alliance or create one.
        /// </summary>
        /// <returns>True, if the player is able to join an alliance or create one; otherwise, false.</returns>
        public static bool CanJoinOrCreateAlliance(this GameState.IPlayer _player)
        {
            // True when neither attack is pending. A null player also gives true, because both
            // checks return false for null.
            return !_player.HasOutgoingAttack() && !_player.HasIncomingAttack();
        }

        /// <summary>
        /// Checks if the player has the alliance feature unlocked.
        /// </summary>
        /// <returns>True, if the alliance feature is unlocked; otherwise, false.</returns>
        public static bool HasAllianceFeatureUnlocked(this GameState.IPlayer _player)
        {
            // Membership in an alliance unlocks the feature regardless of FTUE progress.
            return _player.AllianceId > 0 || _player.HasFTUEComponentUnlocked(EUIUnlockableComponents.AllianceInterface);
        }
        
        /// <summary>
        /// Returns the amount of free construction cranes
        /// </summary>
        /// <returns></returns>
        public static int GetAmountFreeConstructionCranes(this GameState.IPlayer _player)
        {
            int result = 0;
            if (_player != null)
            {
                // Free cranes are ParallelBuildCountMax minus the main base's upgrading buildings,
                // so a main base is needed. Example: a maximum of 3 with 1 building upgrading
                // leaves 2.
                result = _player.ParallelBuildCountMax - _player.GetMainBase().GetBuildingsUpgradingCount();
            }

            return result;
        }

        /// <summary>
        /// Calculate & caches how many construction cranes the player can unlock in total.
        /// </summary>
        public static void CalculateMaxAmountPurchasableConstructionCranes(this GameState.IPlayer _player)
        {
            // each HQ gives default construction cranes
            MDBuilding hqBuilding = MDMain.Instance.Buildings.FirstOrDefault(q => q.IsHeadquarters());
            // The first building flagged as headquarters, and its ParallelBuildCount aspect, must
            // exist.
            MDAspect currentLevelParallelBuildCount = hqBuilding.Aspects.GetByKey(EAspectType.ParallelBuildCount);
            int iConstructionCranesStart = (int)currentLevelParallelBuildCount.Value;
            
            // cap by the items max amount that is purchasable
            int iConstructionCranesMax = MDMain.Instance.Commerce.ItemAdditionalBuilder
                .OrderBy(q => q.Amount)
                .Last()
                .Amount;
            // Example: an aspect value of 2 plus a largest ItemAdditionalBuilder amount of 3
            // caches 5. ItemAdditionalBuilder must hold at least one item, because Last() throws
            // on an empty sequence.
            s_iMaxAmountPurchasableConstructionCranes = iConstructionCranesStart + iConstructionCranesMax;
        }

        /// <summary>
        /// Cached version Returns how many construction cranes the player can unlock in total.
        /// </summary>
        /// <returns></returns>
        public static int GetMaxAmountPurchasableConstructionCranes(this GameState.IPlayer _player)
        {
            // Returns only the cached value. CalculateMaxAmountPurchasableConstructionCranes must
            // run first, or this returns 0.
            return s_iMaxAmountPurchasableConstructionCranes;
        }
        
        // ----------------------------------------------------------------
        // EXPERIMENT WITH WORLD GROW
        // ----------------------------------------------------------------

        /***
         * Method: NeedExtendedAssets.
         * Return: Constant value of FTUEProgress.
         */
        public static bool NeedExtendedAssets(this GameState.IPlayer _player)
        {
            // Compares the same value as HasExtendedAssets, so both methods always agree.
            return _player.FTUEProgress >= (short)MDMain.Instance.FTUE.TerritoryGamePlayEnabled;
        }

        /// <summary>
        /// Method: HasExtendedAssets.
        /// Return: Constant value of FTUEProgress.
        /// </summary>
        /// <returns></returns>
        public static bool HasExtendedAssets(this GameState.IPlayer _player)
        {
            // Uses the same comparison as NeedExtendedAssets.
            return _player.FTUEProgress >= (short)MDMain.Instance.FTUE.TerritoryGamePlayEnabled;
        }

        
        /// <summary>
        /// Checks whether the given scanItem isn't yet finished using _tCurrentTime
        /// </summary>
        /// <param name="_player"></param>
        /// <param name="_eSetting"></param>
        /// <param name="dCurrentTime"></param>
        /// <returns></returns>
        public static bool ScanItemIsFree(this GameState.IPlayer _player, EScanSetting _eSetting, long _iCurrentStep)
        {
            bool bIsFree = false;
            if (_player != null)
            {
                switch (_eSetting)
                {
                    case EScanSetting.Advanced:
                    {
                        // Free again once the steps since the last use reach the delay converted
                        // to steps. Example: a 3600-second delay frees the scan
                        // GetStepsForSeconds(3600) steps after ScanItemCampsAdvancedUseStep.
                        if ((_iCurrentStep - _player.ScanItemCampsAdvancedUseStep) >= DataManager.GetStepsForSeconds(MDMain.Instance.Globals.ScanItemCampsAdvancedFreeUseDelaySeconds))
                        {
                            bIsFree = true;
                        }
                    } break;

                    case EScanSetting.Expert:
                    {
                        // The same rule as Advanced, with the expert use step and delay.
                        if ((_iCurrentStep - _player.ScanItemCampsExpertUseStep) >= DataManager.GetStepsForSeconds(MDMain.Instance.Globals.ScanItemCampsExpertFreeUseDelaySeconds))
                        {
                            bIsFree = true;
                        }
                    } break;

                    case EScanSetting.Normal:
                    {
                        // Normal scans depend on a remaining count rather than on time.
                        if(_player.ScanItemCampsNormalAmountLeft > 0)
                        {
                            bIsFree = true;
                        }
                    } break;
                }
            }

            return bIsFree;
        }

        /// <summary>
        /// Gets the ID of a player boss camp. If the player is in tutorial then it must be a tutorial boss camp
        /// </summary>
        /// <param name="_player"></param>
        /// <returns></returns>
        public static GameState.ISpecialCamp GetBossCamp(this GameState.IPlayer _player)
        {
            GameState.ISpecialCamp camp = null;
            if (_player != null)
            {
                // Boss camps among the special camps take priority. Personal FTUE camps are only
                // searched when none is found.
                camp = _player.AllSpecialCamps.FirstOrDefault(el => el.Type == (byte)ECampType.BossCamp);
                if (camp == null && _player.FTUE != null)
                {
                    camp = _player.FTUE.AllPersonalCamps.FirstOrDefault(el => el.Type == (byte)ECampType.BossCamp);
                }
            }
            return camp;
        }

        public static void RecoverResource(this GameState.IPlayer _player, EResourceType _eResource, int _iAmount, long iPremiumSpendingLimit, Action<ESimulationErrorCode> _callback)
        {
            // With a null player there is no request and the callback is never called.
            if (_player != null)
            {
                DataManager.GameStateCommand(
                    _begin =>
                    {
                        DataManager.GameStateChannel.BeginPlayerResourceRecover((byte)_eResource, _iAmount, iPremiumSpendingLimit, _begin, null);
                    },
                    _end =>
                    {
                        // The raw result is cast to ESimulationErrorCode for the callback.
                        ESimulationErrorCode iResult = (ESimulationErrorCode)DataManager.GameStateChannel.EndPlayerResourceRecover(_end);

                        if (_callback != null)
                        {
                            _callback(iResult);
                        }
                    }
                    );
            }
        }
        
        /// <summary>
        /// Returns the total amount of lost resources in all buildings and on player level.
        /// </summary>
        public static double GetTotalResourceOverflow(this GameState.IPlayer _player, EResourceType _eType)
        {
            double result = 0;
            if (_player != null)
            {
                double fResourceOverflowFromBuildings = 0;
                double fResourceOverflowFromPlayer = 0;

                // resource overflow could theoretically be present within every building, so traverse through them all.
                List<GameState.IBuilding> productionBuildings = _player.GetMainBase().AllBuildings.Where(b => b.GetResourceProductionType() == _eType).ToList();
                

                // a) resource overflow as collected by the LandingPad
                switch (_eType)
                {
                    // Player-level overflow for each type. Types without a case add 0 here.
                    case EResourceType.GrindResource:
                        fResourceOverflowFromPlayer = _player.ResourceOverflowGrind;
                        break;
                    case EResourceType.SpeedupResource:
                        fResourceOverflowFromPlayer = _player.ResourceOverflowSpeedup;
                        break;
                    case EResourceType.ProgressResource:
                        fResourceOverflowFromPlayer = _player.ResourceOverflowProgress;
                        break;
                    case EResourceType.Coolant:
                        fResourceOverflowFromPlayer = _player.ResourceOverflowCoolant;
                        // Coolant also adds the ResourceInfo overflow at the current step. This
                        // reads .Value, so Coolant must map to a ResourceInfo, which it does for
                        // any non-null player.
                        fResourceOverflowFromPlayer += _player.GetResourceInfo(EResourceType.Coolant).Value.GetOverflow(DataManager.GetCurrentServerStep());
                        break;
                }

                // b) iterate over every producing building, sum overflow if overflow > 0
                if (productionBuildings != null && productionBuildings.Count > 0)
                {
                    // Adds each producing building's overflow. Buildings are selected by
                    // production type, so the main base must exist.
                    foreach (GameState.IBuilding productionBuilding in productionBuildings)
                    {
                        fResourceOverflowFromBuildings += productionBuilding.GetResourceOverflow();
                    }
                }
                // Total = building overflow plus player-level overflow.
                result = fResourceOverflowFromBuildings + fResourceOverflowFromPlayer;
            }
            return result;
        }

        // ----------------------------------------------------------------
        // Static state
        // ----------------------------------------------------------------
        /// <summary>
        /// Clears the cached values and the event subscribers.
        /// </summary>
        public static void ClearStaticState()
        {
            // Zeroes the cache fields, unlike ResetStaticState, which restores -1, and drops every
            // OwnPlayerAllianceLoaded subscriber.
            s_iMaxAmountPurchasableConstructionCranes = 0;
            s_iPlayerTechLevel = 0;
            s_iPlayerTechPower = 0;
            OwnPlayerAllianceLoaded = null;
        }

        /// <summary>
        /// Resets the cached values to their initial state.
        /// </summary>
        public static void ResetStaticState()
        {
            // Restores the initial values of the fields, but leaves event subscribers in place.
            s_iPlayerTechPower = -1;
            s_iPlayerTechLevel = -1;
            s_iMaxAmountPurchasableConstructionCranes = 0;
        }

        /// <summary>
        /// Increments the reset counter of the version manager.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
        public static void IncrementResetCounter()
        {
            // Changes a static counter on VersionManager. MethodImpl keeps this call from being
            // inlined or optimized.
            VersionManager.ResetCounter++;
        }

        internal static void VersionChangeReset()
        {
            // The reset hook clears the caches and the event subscribers.
            ClearStaticState();
        }

        internal static void VersionChangeRestart()
        {
            // The restart hook only restores the cache fields and keeps subscribers.
            ResetStaticState();
        }

        internal static void VersionChangeInit()
        {
            // The init hook only increments the reset counter.
            IncrementResetCounter();
        }
    }

};
