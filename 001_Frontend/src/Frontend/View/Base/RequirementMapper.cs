using System;
using System.Collections.Generic;
using System.Linq;
using Frontend.Data;
using SimulationShared;
using GameStaticData;

using GameState;

using Frontend.DataExtensions;
using Frontend.MDExtensions;

namespace Frontend.View.Base
{
    /// <summary>
    /// Static cache of slot counts, unlock levels and HQ requirements per aspect. Update must run
    /// before the getters are read; after ResetStatics every dictionary is null until InitStatics
    /// runs again.
    /// </summary>
    public static class RequirementMapper
    {
        /// <summary>
        /// Cache for the buildings that unlock specific aspects
        /// </summary>
        static private Dictionary<EAspectType, int> m_LookupSlotAspectUnlockedByBuildingMDId;

        /// <summary>
        /// Update the cache that that maps the buildings that unlock the specific aspects
        /// </summary>
        public static void OnSwitchToGame()
        {
            // initialize
            m_LookupSlotAspectUnlockedByBuildingMDId = new Dictionary<EAspectType, int>();

            // Rebuilt from scratch on every call, so stale aspect links never survive a switch to
            // the game.
            MDCollection<MDBuilding> buildings = MDMain.Instance.Buildings;
            foreach (MDBuilding building in buildings)
            {
                // A building whose slot aspect is None and that has no match in the branch below
                // ends up stored under None with -1.
                EAspectType aspectType = EAspectType.None;
                // -1 means no unlocking building was found; GetUnlockBuildingMDIdForSlotAspect
                // returns the same value for unknown aspects.
                int unlockBuildingMDId = -1;

                // if the unique building cannot be upgraded
                if (building.IsUnique() && !building.IsHeadquarters())
                {
                    // Unique non-HQ buildings are linked to the headquarters; First throws if the
                    // master data holds no headquarters.
                    aspectType = building.GetUniqueAspect();
                    // link aspect to unlock building md id
                    unlockBuildingMDId = buildings.First(q => q.IsHeadquarters()).Id;
                }
                else
                {
                    // for now: only take the aspectType from the md data file
                    aspectType = building.SlotAspect;

                    // now we have to loop over the buildings again, to find the first building with the aspectType
                    // this way we get the display for Farm3-1 (not the one with "none") in LabelHUDFood
                    foreach (MDBuilding tempBuilding in buildings)
                    {
                        // Stops at the first building (in collection order) whose levels mention
                        // the aspect, so an earlier building wins over later ones. An Id of 0
                        // would not stop the search.
                        if(unlockBuildingMDId > 0)
                        {
                            // no need to check other buildings
                            break;
                        }

                        foreach (var levelInformation in tempBuilding.LevelInformation)
                        {
                            // Any level that lists the aspect counts, even with a value of zero.
                            if(levelInformation.Aspects.GetByKey(aspectType) != null)
                            {
                                // aspect found: store building id and exit loop
                                unlockBuildingMDId = tempBuilding.Id;
                                break; // exit foreach levelInformation
                            }
                        }
                    }
                }
                // The indexer overwrites, so when several buildings share an aspect the last one
                // in the collection decides the stored id.
                m_LookupSlotAspectUnlockedByBuildingMDId[aspectType] = unlockBuildingMDId;
            }
        }

        /// <summary>
        /// Updates the RequirementMapper cache on every construction start and finish
        /// </summary>
        /// <param name="_base">Local Data Manager User's room</param>
        public static void Update(IBase _base)
        {
            // All per-base tables are cleared first, so values from a previous base or
            // construction state never leak into this one.
            m_dCurrentBuiltAmountByAspectType.Clear();
            m_dNextSlotGrantingUnlockBuildingLevelByAspectType.Clear();
            m_dUnlockLevelsByAspectType.Clear();
            m_dCurrentMaxSlotAmountByAspectType.Clear();

            m_dHqRequirementByMDTWId.Clear();
            m_dHqRequirementByMDUnitId.Clear();
 
            //Fill in the requirements for all possible buildings, that lie in the future and could be built
            //theoretically

            foreach (var mdBuilding in MDMain.Instance.Buildings)
            {
                // Unique buildings are keyed by their unique aspect, and all other buildings by
                // their slot aspect.
                var eAspectType = GetBuildingSlotAspect(mdBuilding);

                // Only the first building per aspect is kept. This table is not cleared, so the
                // entry from the first Update persists.
                if (!m_dMDBuildingByAspectType.ContainsKey(eAspectType))
                {
                    m_dMDBuildingByAspectType.Add(eAspectType, mdBuilding);
                }

                // Buildings the user cannot build still go into the building-by-aspect table, but
                // they get no slot or unlock data.
                if (!mdBuilding.IsUserBuildable)
                {
                    continue;
                }

                //Check unlock of building
                UpdateUnlockLevelsBySlotType(_base, mdBuilding, eAspectType);
                // Must run after UpdateUnlockLevelsBySlotType, because for unique buildings it
                // reads the unlock level stored there.
                UpdateCurrentMaxSlotAmountBySlotType(_base, mdBuilding, eAspectType);
                // For unique buildings this also reads m_dUnlockLevelsByAspectType, so it has to
                // run after the unlock levels are filled.
                UpdateNextSlotGrantingUnlockBuildingLevelByAspectType(_base, mdBuilding, eAspectType);
            }

            // Only finished buildings are counted; a building still under construction does not
            // occupy a counted slot here.
            foreach (var building in _base.AllBuildings)
            {
                // if a construction is running
                if (building.IsConstructionRunning)
                {
                    continue;
                }

                MDBuilding mdBuilding = MDMain.Instance.Buildings.GetById(building.MDBuildingId);
                // A building id unknown to the master data is skipped instead of being counted
                // under None.
                if (mdBuilding == null || !mdBuilding.IsUserBuildable)
                {
                    continue;
                }

                var eAspectType = GetBuildingSlotAspect(mdBuilding);
                UpdateCurrentBuiltAmountByAspectType(eAspectType);
            }

            foreach (var mdUnit in MDMain.Instance.Units)
            {
                // HQ requirements are added with Add, so this relies on the clears at the top; a
                // duplicate unit id within one pass would throw.
                UpdateHqRequirementByMDUnit(mdUnit);
            }

            foreach (var mdTacticalWeapon in MDMain.Instance.TacticalWeapons)
            {
                UpdateHqRequirementByMDTW(mdTacticalWeapon);
            }
        }

        /// <summary>
        /// Gets the md id of the building that unlocked the specific slot aspect.
        /// </summary>
        /// <returns>The unlock building md id.</returns>
        public static int GetUnlockBuildingMDIdForSlotAspect(EAspectType _eAspectType)
        {
            int unlockBuildingMDId;
            if(m_LookupSlotAspectUnlockedByBuildingMDId.TryGetValue(_eAspectType, out unlockBuildingMDId))
            {
                return unlockBuildingMDId;
            }

            // -1 matches the "not found" value used when the cache was built.
            return -1;
        }

        public static int GetAmountBuiltBuilding(MDBuilding _mdBuilding)
        {
            var eAspectType = GetBuildingSlotAspect(_mdBuilding);
            if (m_dCurrentBuiltAmountByAspectType.ContainsKey(eAspectType))
            {
                return m_dCurrentBuiltAmountByAspectType[eAspectType];
            }

            return 0;
        }

        public static int GetCurrentMaxAmountBuilding(MDBuilding _mdBuilding)
        {
            var eAspectType = GetBuildingSlotAspect(_mdBuilding);
            if (m_dCurrentMaxSlotAmountByAspectType.ContainsKey(eAspectType))
            {
                return m_dCurrentMaxSlotAmountByAspectType[eAspectType];
            }

            return 0;
        }

        public static int GetTotalAmountBuilt()
        {
            var iTotal = 0;
            // None is skipped, so buildings without an aspect never count toward totals.
            foreach (var eAspectType in (EAspectType[])Enum.GetValues(typeof(EAspectType)))
            {
                if (eAspectType == EAspectType.None)
                {
                    continue;
                }

                if (m_dCurrentBuiltAmountByAspectType.ContainsKey(eAspectType))
                {
                    iTotal += m_dCurrentBuiltAmountByAspectType[eAspectType];
                }
            }

            return iTotal;
        }

        public static int GetTotalAmountBuilt(EBuildingType _eBuildingType)
        {
            var iTotal = 0;
            foreach (var eAspectType in (EAspectType[])Enum.GetValues(typeof(EAspectType)))
            {
                if (eAspectType == EAspectType.None)
                {
                    continue;
                }

                // Both tables must know the aspect; the building table supplies the type and the
                // built table supplies the count.
                if (!m_dMDBuildingByAspectType.ContainsKey(eAspectType) ||
                    !m_dCurrentBuiltAmountByAspectType.ContainsKey(eAspectType))
                {
                    continue;
                }

                var mdBuilding = m_dMDBuildingByAspectType[eAspectType];
                if (mdBuilding == null || mdBuilding.BuildingType != _eBuildingType)
                {
                    continue;
                }

                iTotal += m_dCurrentBuiltAmountByAspectType[eAspectType];
            }

            return iTotal;
        }

        public static int GetTotalAmountMax()
        {
            var iTotal = 0;
            foreach (var eAspectType in (EAspectType[])Enum.GetValues(typeof(EAspectType)))
            {
                if (eAspectType == EAspectType.None)
                {
                    continue;
                }

                if (m_dCurrentMaxSlotAmountByAspectType.ContainsKey(eAspectType))
                {
                    iTotal += m_dCurrentMaxSlotAmountByAspectType[eAspectType];
                }
            }

            return iTotal;
        }

        public static int GetTotalAmountMax(EFTUEProgress _progress)
        {
            var total = GetTotalAmountMax();

            // Before the initial research step of the first-time flow (the step that unlocks unit
            // research), orbital slots are excluded from the total.
            if (_progress < MDMain.Instance.FTUE.UIUnlocks.GetByKey(EUIUnlockableComponents.ResearchUnits).Phase &&
                m_dCurrentMaxSlotAmountByAspectType.ContainsKey(EAspectType.Orbital))
            {
                total -= m_dCurrentMaxSlotAmountByAspectType[EAspectType.Orbital];
            }

            return total;
        }

        public static int GetTotalAmountMax(EBuildingType _eBuildingType)
        {
            var iTotal = 0;
            foreach (var eAspectType in (EAspectType[])Enum.GetValues(typeof(EAspectType)))
            {
                if (eAspectType == EAspectType.None)
                {
                    continue;
                }

                if (!m_dMDBuildingByAspectType.ContainsKey(eAspectType) ||
                    !m_dCurrentMaxSlotAmountByAspectType.ContainsKey(eAspectType))
                {
                    continue;
                }

                var mdBuilding = m_dMDBuildingByAspectType[eAspectType];
                if (mdBuilding == null || mdBuilding.BuildingType != _eBuildingType)
                {
                    continue;
                }

                iTotal += m_dCurrentMaxSlotAmountByAspectType[eAspectType];
            }

            return iTotal;
        }

        public static int GetNextSlotGrantingUnlockBuildingLevelForBuilding(MDBuilding _mdBuilding)
        {
            var eAspectType = GetBuildingSlotAspect(_mdBuilding);
            if (m_dNextSlotGrantingUnlockBuildingLevelByAspectType.ContainsKey(eAspectType))
            {
                return m_dNextSlotGrantingUnlockBuildingLevelByAspectType[eAspectType];
            }

            // 0 means there is no further level that grants a slot.
            return 0;

        }
        

        public static int GetUnlockLevelBuilding(MDBuilding _mdBuilding)
        {
            //If a building must be unlocked don't check the aspect slots
            if (_mdBuilding.NeedsUnlock)
            {
                // Uses the first item whose effect unlocks this building; the effect's level is
                // the unlock level.
                var mdItem = MDMain.Instance.Items.FirstOrDefault(i => i.IsUnlockBuilding(_mdBuilding.Id));
                MDItemEffectUnlockBuilding mdItemEffectUnlockBuilding;
                if (mdItem != null && mdItem.TryGetItemEffect(out mdItemEffectUnlockBuilding))
                {
                    return mdItemEffectUnlockBuilding.Level;
                }
            }
            else
            {
                var aspect = GetBuildingSlotAspect(_mdBuilding);
                if (m_dUnlockLevelsByAspectType.ContainsKey(aspect))
                {
                    return m_dUnlockLevelsByAspectType[aspect];
                }
            }

            // 0 when neither an unlock item nor a cached level exists.
            return 0;
        }

        /*
         * 
         * Helper methods
         * 
         * 
        */

        /// <summary>
        /// The building slot aspect needed by shards or radar
        /// if _mdBuilding can't be upgraded, the unique aspect is returned
        /// </summary>
        /// <param name="_mdBuilding"></param>
        /// <returns>For buildings, it returns the slot aspect and for unique buildings the unique aspect/returns>
        private static EAspectType GetBuildingSlotAspect(MDBuilding _mdBuilding)
        {
            if (_mdBuilding == null)
            {
                return EAspectType.None;
            }

            // For example, a building with SlotAspect None and unique aspect X maps to X.
            return _mdBuilding.SlotAspect == EAspectType.None ? _mdBuilding.GetUniqueAspect() : _mdBuilding.SlotAspect;
        }

        private static void UpdateHqRequirementByMDUnit(MDUnit _mdUnit)
        {
            foreach (var buildingRequirement in _mdUnit.BuildingRequirements)
            {
                if (buildingRequirement.Id != EAspectType.Headquarters)
                {
                    continue;
                }

                // Only the first HQ requirement per unit is recorded.
                m_dHqRequirementByMDUnitId.Add((int)_mdUnit.Id, buildingRequirement.Level);
                return;
            }
        }

        private static void UpdateHqRequirementByMDTW(MDTacticalWeapon _mdTW)
        {
            foreach (var buildingRequirement in _mdTW.BuildingRequirements)
            {
                if (buildingRequirement.Id != EAspectType.Headquarters)
                {
                    continue;
                }

                m_dHqRequirementByMDTWId.Add((int)_mdTW.Id, buildingRequirement.Level);
                return;
            }
        }

        /// <summary>
        /// Update the current maximum amount of the slot type for the requirement tooltip
        /// </summary>
        private static void UpdateCurrentMaxSlotAmountBySlotType(IBase _base, MDBuilding _mdBuilding, EAspectType _eAspectType)
        {
            var iAmount = 0;
            if (_mdBuilding.IsUnique())
            {
                // A unique building counts as one slot only when it is unlocked (or needs no
                // unlock) and its unlocking building already stands at the required level;
                // otherwise it counts as 0.
                if (!_mdBuilding.NeedsUnlock ||
                    DataManager.OwnPlayer.HasUpgradeLevel(new LevelUpgradeId(EUpgradeType.Building, _mdBuilding.Id)))
                {
                    var unlockLevel = GetUnlockLevelBuilding(_mdBuilding);
                    var unlockBuilding = _base.GetBuildingByMDId(_mdBuilding.GetUnlockedByBuildingMDId());
                    if (unlockBuilding != null && unlockLevel <= unlockBuilding.UpgradeLevel)
                    {
                        iAmount = 1;
                    }
                }
            }
            else
            {
                // For regular buildings, the slot count is the base's current aspect value
                // truncated to an int.
                iAmount = (int)_base.GetAspectValue(_mdBuilding.SlotAspect);
            }

            if (m_dCurrentMaxSlotAmountByAspectType.ContainsKey(_eAspectType))
            {
                m_dCurrentMaxSlotAmountByAspectType[_eAspectType] = iAmount;
            }
            else
            {
                m_dCurrentMaxSlotAmountByAspectType.Add(_eAspectType, iAmount);
            }
        }

        private static void UpdateUnlockLevelsBySlotType(IBase _base, MDBuilding _mdBuilding, EAspectType _eAspectType)
        {
            if (_mdBuilding.IsUnique())
            {
                // A unique building unlocks at the HQ level named in its first Headquarters
                // requirement.
                foreach (var buildingRequirement in _mdBuilding.BuildingRequirements)
                {
                    if (buildingRequirement.Id != EAspectType.Headquarters)
                    {
                        continue;
                    }

                    if (m_dUnlockLevelsByAspectType.ContainsKey(_eAspectType))
                    {
                        m_dUnlockLevelsByAspectType[_eAspectType] = buildingRequirement.Level;
                    }
                    else
                    {
                        m_dUnlockLevelsByAspectType.Add(_eAspectType, buildingRequirement.Level);
                    }
                    break;
                }
            }
            else
            {
                // For a regular building, the unlock level is the first level of the unlocking
                // building whose aspect value is positive. For example, levels with values 0, 0, 2
                // give the third level's id.
                var mdBuildingUnlocksSlots = MDMain.Instance.Buildings.GetById(_mdBuilding.GetUnlockedByBuildingMDId());
                if (mdBuildingUnlocksSlots != null)
                {
                    foreach (var levelInformation in mdBuildingUnlocksSlots.LevelInformation)
                    {
                        var aspectType = _mdBuilding.SlotAspect;

                        var aspect = levelInformation.Aspects.GetByKey(aspectType);
                        if (aspect == null || aspect.Value <= 0)
                        {
                            continue;
                        }

                        if (m_dUnlockLevelsByAspectType.ContainsKey(_eAspectType))
                        {
                            m_dUnlockLevelsByAspectType[_eAspectType] = levelInformation.Id;
                        }
                        else
                        {
                            m_dUnlockLevelsByAspectType.Add(_eAspectType, levelInformation.Id);
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Update the current built amount of the slot type for the requirement tooltip
        /// </summary>
        private static void UpdateCurrentBuiltAmountByAspectType(EAspectType _eAspectType)
        {
            if (!m_dCurrentBuiltAmountByAspectType.ContainsKey(_eAspectType))
            {
                m_dCurrentBuiltAmountByAspectType.Add(_eAspectType, 0);
            }

            m_dCurrentBuiltAmountByAspectType[_eAspectType]++;
        }

        /// <summary>
        /// Update the level of the unlock building that grants the next slot of the slot type
        /// </summary>
        private static void UpdateNextSlotGrantingUnlockBuildingLevelByAspectType(IBase _base, MDBuilding _mdBuilding, EAspectType _eAspectType)
        {
            if (_mdBuilding.IsUnique())
            {
                var iLevel = GetUnlockLevelBuilding(_mdBuilding);
                if (m_dNextSlotGrantingUnlockBuildingLevelByAspectType.ContainsKey(_eAspectType))
                {
                    m_dNextSlotGrantingUnlockBuildingLevelByAspectType[_eAspectType] = iLevel;
                }
                else
                {
                    m_dNextSlotGrantingUnlockBuildingLevelByAspectType.Add(_eAspectType, iLevel);
                }

                return;
            }

            // flag if the next slot is found
            // if not found, the dictionary entry is cleared later
            var bFound = false;

            // get current slots count
            var eAspectType = _mdBuilding.SlotAspect;
            // The aspect value is truncated, so a value of 2.7 compares as 2 slots.
            var iCurrentSlots = (int) _base.GetAspectValue(eAspectType);

            // get building that unlocks the slots
            var mdBuildingUnlocksSlots = MDMain.Instance.Buildings.GetById(_mdBuilding.GetUnlockedByBuildingMDId());
            if (mdBuildingUnlocksSlots != null)
            {
                // loop the levels of the building
                foreach (var levelInformation in mdBuildingUnlocksSlots.LevelInformation)
                {
                    // get aspect of the level
                    var aspect = levelInformation.Aspects.GetByKey(eAspectType);
                    // Loops over all levels but records only the first level that exceeds the
                    // current count. For example, with current 2 and levels granting 1, 2, 3, 4,
                    // it records the level granting 3.
                    if (aspect != null)
                    {
                        // if not already found and this level grants more slots than we currently have
                        if (!bFound && aspect.Value > iCurrentSlots)
                        {
                            // found the next level that grants additional aspectType slots
                            if (m_dNextSlotGrantingUnlockBuildingLevelByAspectType.ContainsKey(_eAspectType))
                            {
                                m_dNextSlotGrantingUnlockBuildingLevelByAspectType[_eAspectType] = levelInformation.Id;
                            }
                            else
                            {
                                m_dNextSlotGrantingUnlockBuildingLevelByAspectType.Add(_eAspectType, levelInformation.Id);
                            }

                            bFound = true;
                        }
                    }
                }
            }

            // if no dictionary entry was found or set above
            if (!bFound)
            {
                // make sure the dictionary contains a zero entry for the current aspect type
                if (m_dNextSlotGrantingUnlockBuildingLevelByAspectType.ContainsKey(_eAspectType))
                {
                    // 0 is stored when no higher level exists, for example when the maximum slot
                    // count is already reached.
                    m_dNextSlotGrantingUnlockBuildingLevelByAspectType[_eAspectType] = 0;
                }
                else
                {
                    m_dNextSlotGrantingUnlockBuildingLevelByAspectType.Add(_eAspectType, 0);
                }
            }
        }

        /*
        * 
        * Helper containers
        * 
        * 
        */

        //Contains the current amount size of every aspect, which can be unlocked with a building
        private static Dictionary<EAspectType, int> m_dCurrentMaxSlotAmountByAspectType = new Dictionary<EAspectType, int>();
        //Contains the unlock levels of all not unique buildings, which unlock an aspect
        private static Dictionary<EAspectType, int> m_dUnlockLevelsByAspectType = new Dictionary<EAspectType, int>();
        //Contains the current existing buildings
        private static Dictionary<EAspectType, int> m_dCurrentBuiltAmountByAspectType = new Dictionary<EAspectType, int>();
        //Contains the unlock levels of the next upgrade to grant more slots, of all building by aspect
        private static Dictionary<EAspectType, int> m_dNextSlotGrantingUnlockBuildingLevelByAspectType = new Dictionary<EAspectType, int>();
        //Contains a reference to a mdBuilding by aspect
        private static Dictionary<EAspectType, MDBuilding> m_dMDBuildingByAspectType = new Dictionary<EAspectType, MDBuilding>();
        /// <summary>
        /// Key is the unit id cast to int, value is the required HQ level.
        /// </summary>
        private static Dictionary<int, int> m_dHqRequirementByMDUnitId = new Dictionary<int, int>();
        private static Dictionary<int, int> m_dHqRequirementByMDTWId = new Dictionary<int, int>();

        /// <summary>
        /// Nulls every table, so any getter or Update called before InitStatics throws.
        /// </summary>
        public static void ResetStatics()
        {
            m_dHqRequirementByMDTWId = null;
            m_dHqRequirementByMDUnitId = null;
            m_LookupSlotAspectUnlockedByBuildingMDId = null;
            m_dMDBuildingByAspectType = null;
            m_dNextSlotGrantingUnlockBuildingLevelByAspectType = null;
            m_dCurrentBuiltAmountByAspectType = null;
            m_dUnlockLevelsByAspectType = null;
            m_dCurrentMaxSlotAmountByAspectType = null;
        }

        /// <summary>
        /// The lookup built in OnSwitchToGame is not recreated here; it is only rebuilt by
        /// OnSwitchToGame.
        /// </summary>
        public static void InitStatics()
        {
            m_dCurrentMaxSlotAmountByAspectType = new Dictionary<EAspectType, int>();
            m_dUnlockLevelsByAspectType = new Dictionary<EAspectType, int>();
            m_dCurrentBuiltAmountByAspectType = new Dictionary<EAspectType, int>();
            m_dNextSlotGrantingUnlockBuildingLevelByAspectType = new Dictionary<EAspectType, int>();
            m_dMDBuildingByAspectType = new Dictionary<EAspectType, MDBuilding>();
            m_dHqRequirementByMDUnitId = new Dictionary<int, int>();
            m_dHqRequirementByMDTWId = new Dictionary<int, int>();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
        public static void IncrementResetCounter()
        {
            VersionManager.ResetCounter++;
        }

        internal static void VersionChangeReset()
        {
            ResetStatics();
        }

        internal static void VersionChangeRestart()
        {
            InitStatics();
        }

        internal static void VersionChangeInit()
        {
            IncrementResetCounter();
        }
    }
}
