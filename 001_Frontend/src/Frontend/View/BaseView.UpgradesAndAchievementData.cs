/*
 * Reacts to research and building upgrade events in the base view by playing effects on the
 * research buildings or placed buildings, and plays the terrain expansion effects when the base
 * terrain level changes. Builds a flat key/value list describing a scouting session and hands it
 * to DataManager as an event. Implements several achievement data provider interfaces, each of
 * which builds a fresh condition object from the own player's state and the view's current mode,
 * selection and viewed base or camp. The expansion methods share m_BaseTerrainLevel, which holds
 * the last level shown, so an effect runs only for the step from that level to the current one.
 * Most methods read DataManager.OwnPlayer and the static data in MDMain.Instance; only
 * CheckUnitLevelUpSparklingNew returns early when there is no own player.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Frontend.Data;
using Frontend.DataExtensions;
using Frontend.View.Base.Effects;
using Frontend.View.Base.ViewModes;
using Frontend.View.Base.VisEntities;
using GameState;
using GameStateServer;
using GameStaticData;
using SyraLin.Input;
using SyraLin.Math;
using SyraLin.Network;
using SyraLin.Util;
using SimulationShared;
using SimulationShared.Combat;
using Frontend.Achievements.StepConditions;

namespace Frontend.View
{
    /// <summary>
    /// Summary description for Base View.
    /// </summary>
    public partial class BaseView : ViewEx<ViewMode<EModeType, BaseView>, EModeType, BaseView>
        , IAchievementDataProviderCurrentViewMode
        , IAchievementDataProviderBaseCurrentSelection
        , IAchievementDataProviderCombatPointsState
        , IAchievementDataProviderBaseResearchState
        , IAchievementDataProviderBaseFuelRodCount
        , IAchievementDataProviderBaseFuelRodUseCount
        , IAchievementDataProviderPlayerHasResources
        , IAchievementDataProviderPlayerHasItem
    {
        /// <summary>
        /// Removes the sparkling new state of finished level upgrades and plays the finished effect in the research buildings
        /// </summary>
        private void CheckUnitLevelUpSparklingNew()
        {
            // Without an own player there are no upgrade levels to inspect, so the method does
            // nothing.
            var player = DataManager.OwnPlayer;

            if (player == null)
            {
                return;
            }

            string sparklingDuration = MDMain.Instance.Base.UnitEffects.GetByKey(EBuildingShape.Square_1x1).LevelUpgradeFinished;

            // Only upgrades still flagged as new and with ResearchStartStep of zero are handled,
            // so an upgrade whose research is still running keeps its flag until a later call
            // finds it finished.
            foreach (var upgrade in player.AllUpgradeLevels.Where((x) => { return x.SparklingNew && x.ResearchStartStep == 0; }))
            {
                // Each upgrade is looked up both as a unit and as a tactical weapon; whichever
                // lookup finds static data decides which research building plays the effect.
                MDUnit unitMD = MDMain.Instance.Units.GetByKey((EUnitType)(short)upgrade.GetMDUnitId());

                if (unitMD != null)
                {
                    // The unit's combat side picks the building: offense units use
                    // OffenseResearchBuilding and every other side uses DefenseResearchBuilding.
                    bool offensive = unitMD.Side == ECombatSide.Offense;

                    if (offensive)
                    {
                        // The flag is cleared before the effect is played, so the same upgrade is
                        // not picked up again on the next call even if the research building is
                        // missing.
                        upgrade.RemoveSparklingNew();

                        // also play in research buildings

                        if (OffenseResearchBuilding != null)
                        {
                            OffenseResearchBuilding.PlayLevelUpgradeFinishedEffect();
                        }
                    }
                    else
                    {
                        upgrade.RemoveSparklingNew();

                        // also play in research buildings

                        if (DefenseResearchBuilding != null)
                        {
                            DefenseResearchBuilding.PlayLevelUpgradeFinishedEffect();
                        }
                    }
                }

                // Tactical weapon upgrades always play their effect in OffenseResearchBuilding.
                MDTacticalWeapon twMD = MDMain.Instance.TacticalWeapons.GetByKey((ETacticalWeapon)upgrade.GetMDTacticlaWeaponId());

                if (twMD != null)
                {
                    upgrade.RemoveSparklingNew();

                    // also play in research buildings

                    if (OffenseResearchBuilding != null)
                    {
                        OffenseResearchBuilding.PlayLevelUpgradeFinishedEffect();
                    }
                }
            }
        }

        /// <summary>
        /// Will be called when a building is upgraded
        /// </summary>
        /// <param name="_building">The upgraded building</param>
        private void OnBuildingUpgraded(IBuilding _building)
        {
        }

        /// <summary>
        /// Will be called when a building gets a level up in its tech level
        /// </summary>
        /// <param name="_building">The building</param>
        private void OnBuildingUpgradeTechLevelUp(IBuilding _building)
        {
            // Matches by reference against the game state object behind each placed visual
            // building; if the building is not placed in this view, no effect is shown.
            VisBuilding building = m_PlacedBuildings.FirstOrDefault(b => b.BuildingObject == _building);
            if (building != null)
            {
                // The lightning effect is offset one unit upward, scaled by GridResolution, so it
                // appears above the building rather than at its ground position.
                AddViewEffect(new LightningTechLevelUpEffect(this, building, new Vector3(0f, 1f, 0f) * GridResolution), 0);
            }
        }

        /// <summary>
        /// Will be called when a unit or tactical weapon receives a level up in its tech level
        /// </summary>
        /// <param name="_eLevelUpgradeType">The level upgrade type</param>
        /// <param name="_iMDId">The md id</param>
        private void OnLevelUpgradeTechLevelUp(EUpgradeType _eLevelUpgradeType, int _iMDId)
        {
            // Only unit and tactical weapon upgrades play an effect; any other upgrade type falls
            // through without doing anything.
            switch (_eLevelUpgradeType)
            {
                case EUpgradeType.UnitLevel:
                    // The id is cast straight to EUnitType, so _iMDId must be a unit key here; an
                    // unknown key gives null and no effect.
                    MDUnit unitMD = MDMain.Instance.Units.GetByKey((EUnitType)_iMDId);

                    if (unitMD != null)
                    {
                        VisBuilding md = null;

                        // A side other than Defense or Offense leaves md null, so no effect is
                        // added.
                        switch (unitMD.Side)
                        {
                            case ECombatSide.Defense:
                                md = DefenseResearchBuilding;
                                break;

                            case ECombatSide.Offense:
                                md = OffenseResearchBuilding;
                                break;
                        }

                        if (md != null)
                        {
                            AddViewEffect(new LightningTechLevelUpEffect(this, md, new Vector3(0f, 1f, 0f) * GridResolution), 0);
                        }
                    }

                    break;

                case EUpgradeType.TacticalWeapon:
                    // tactical weapon always in OffenseResearchBuilding

                    if (OffenseResearchBuilding != null)
                    {
                        AddViewEffect(new LightningTechLevelUpEffect(this, OffenseResearchBuilding, new Vector3(0f, 1f, 0f) * GridResolution), 0);
                    }
                    break;
            }
        }

        /// <summary>
        /// Gets called when an upgrade is started
        /// </summary>
        /// <param name="_eLevelUpgradeType">The level upgrade type</param>
        /// <param name="_iLevelUpgradeId">The level id</param>
        /// <param name="_iMDId">The md id</param>
        private void OnLevelUpgradeStarted(EUpgradeType _eLevelUpgradeType, int _iLevelUpgradeId, int _iMDId)
        {
            VisBuilding md = null;

            // The upgrade is fetched from the own player by its level upgrade id, which is a
            // different id from the static data id in _iMDId.
            ILevelUpgrade upgrade = DataManager.OwnPlayer.GetUpgradeLevels(_iLevelUpgradeId);
            // OnLevelUpgradeChanged is subscribed every time this method runs, independently of
            // the dictionary check below.
            upgrade.OnChange += (OnLevelUpgradeChanged);

            // The check keeps Add from throwing when a start for the same level upgrade id is
            // reported more than once.
            if (!m_dOngoingLevelUpgrades.ContainsKey(_iLevelUpgradeId))
                m_dOngoingLevelUpgrades.Add(_iLevelUpgradeId, upgrade);

            switch (_eLevelUpgradeType)
            {
                case EUpgradeType.UnitLevel:
                    MDUnit unitMd = MDMain.Instance.Units.GetByKey((EUnitType)_iMDId);

                    // The unit's combat side picks the research building that plays the start
                    // effect.
                    switch (unitMd.Side)
                    {
                        case ECombatSide.Defense:
                            md = DefenseResearchBuilding;
                            break;

                        case ECombatSide.Offense:
                            md = OffenseResearchBuilding;
                            break;
                    }
                    break;

                case EUpgradeType.TacticalWeapon:
                    // For tactical weapons the id only needs to resolve to static data; the effect
                    // then always plays in OffenseResearchBuilding.
                    MDTacticalWeapon tacticalWeapon = MDMain.Instance.TacticalWeapons.GetByKey((ETacticalWeapon)_iMDId);

                    if (tacticalWeapon != null)
                    {
                        md = OffenseResearchBuilding;
                    }
                    break;
            }

            // When no building was chosen, or the chosen research building does not exist in the
            // view, nothing is played.
            if (md != null)
            {
                md.PlayLevelUpgradeStartedEffect();
            }
        }

        /// <summary>
        /// Method to expand the base field
        /// </summary>
        public void PlayExpansionEffect()
        {            
            // first clear guide highlights
            ClearGuideHighlights();

            // The new level is read from the base, while m_BaseTerrainLevel still holds the level
            // currently shown; the effect animates from the old level to the new one.
            int terrainLevelNew = m_Base.TerrainLevel;
            // The ground type at the base position is passed along so the expansion effect can
            // match the surrounding environment.
            EBaseGroundType groundType = m_VisEnvironment.GetGroundTypeFromPosition(m_Base.Position);

            m_ExpansionEffect = new ExpansionEffect(this, m_BaseTerrainLevel, terrainLevelNew, groundType);
            // The handler is attached so the reference is released and achievements are
            // re-evaluated once the effect ends.
            m_ExpansionEffect.Disposed += OnExpansionEffectDisposed;
            AddViewEffect(m_ExpansionEffect, 0);

            // Updating the stored level only after creating the effect keeps the old value
            // available for it and stops a later expansion from replaying this step.
            m_BaseTerrainLevel = terrainLevelNew;
        }

        /// <summary>
        /// Runs when the expansion effect is disposed; it unsubscribes, drops the reference and
        /// then refreshes the current achievement.
        /// </summary>
        private void OnExpansionEffectDisposed()
        {
            // The null check keeps a second notification from failing after the reference has
            // already been cleared.
            if (m_ExpansionEffect != null)
            {
                m_ExpansionEffect.Disposed -= OnExpansionEffectDisposed;
                m_ExpansionEffect = null;
            }

            // Achievement refresh is deferred to here so achievement steps are re-checked only
            // after the expansion animation has finished.
            OnCurrentAchievementChanged();
        }

        /// <summary>
        /// Method to expand an other player base
        /// </summary>
        public void CheckAndPlayExpansionOtherBaseEffect()
        {
            //check for expansion step
            int terrainLevelNew = m_Base.TerrainLevel;
            // For another player's base the effect plays only when the terrain level differs from
            // the last one shown; for example stored 2 and current 2 returns, stored 2 and current
            // 3 plays the 2 to 3 animation.
            if (m_BaseTerrainLevel == terrainLevelNew) return;

            EBaseGroundType groundType = m_VisEnvironment.GetGroundTypeFromPosition(m_Base.Position);

            // Uses the scout variant of the expansion effect and, unlike PlayExpansionEffect, does
            // not keep a reference or subscribe to its disposal.
            AddViewEffect(new ExpansionScoutEffect(this, m_BaseTerrainLevel, terrainLevelNew, groundType), 0);

            m_BaseTerrainLevel = terrainLevelNew;
        }

        /// <summary>
        /// Builds a flat list of alternating keys and values describing the scout session and sends
        /// it through DataManager.GenerateBIEvent; reason is stored as the value of the result
        /// entry.
        /// </summary>
        public void GenerateScoutEvent(string reason)
        {
            // Outside scout mode no event is produced.
            if (Mode != EBaseViewMode.Scout)
                return;

            List<string> customList = new List<string>();
            customList.Add("event");
            customList.Add("scout");
            customList.Add("result");
            customList.Add(reason);

            // Stays uint.MaxValue only until one of the target branches sets it; every path that
            // reaches the distance and position entries has replaced it with the viewed position.
            uint eventLocationIndex = uint.MaxValue; // no PvE info on viewed camp/base available!

            switch (CurrentBaseType)
            {
                // NPC bases and own forts are both reported with the data of m_NpcBase; if it is
                // missing, no event is sent at all.
                case CombatSetup.ETargetType.NPCBase:
                case CombatSetup.ETargetType.OwnFort:
                    if (m_NpcBase != null)
                    {
                        customList.Add("target_type");
                        customList.Add("npc");
                        customList.Add("target_subtype");
                        customList.Add(((ENpcBaseCampType)m_NpcBase.Type).ToString());
                        customList.Add("defender_level");
                        customList.Add(m_NpcBase.Level.ToString());
                        customList.Add("destruction_pre_combat");
                        // Destruction is derived from health: Health 0.75 gives (1.0 - 0.75) * 100
                        // = 25, formatted with invariant culture so the decimal separator is
                        // always a dot.
                        customList.Add(((1.0f - m_NpcBase.Health) * 100).ToString(CultureInfo.InvariantCulture.NumberFormat));

                        eventLocationIndex = m_NpcBase.Position;
                    }
                    else
                        return;
                    break;
                // Player bases report the owner's id and headquarters level as the defender data.
                case CombatSetup.ETargetType.PlayerBase:
                    if (m_Base != null)
                    {
                        customList.Add("target_type");
                        customList.Add("pc");
                        customList.Add("target_subtype");
                        customList.Add("base");
                        customList.Add("defender_uid");
                        customList.Add(m_Base.PlayerId.ToString());
                        customList.Add("defender_level");
                        customList.Add(m_Base.PlayerHqLevel.ToString());
                        customList.Add("destruction_pre_combat");
                        customList.Add(((1.0f - m_Base.Health) * 100).ToString(CultureInfo.InvariantCulture.NumberFormat));

                        eventLocationIndex = m_Base.Position;
                    }
                    else
                        return;
                    break;
                // Any other target type produces no event.
                default:
                    return;
            }

            long lootSteel;
            // Loot entries are added only when loot data exists for the viewed target; the three
            // resource types are reported as steel, fuel and power.
            if (m_NpcLootData != null)
            {
                m_NpcLootData.TryGetValue(GameStaticData.EResourceType.GrindResource, out lootSteel);
                customList.Add("steel");
                customList.Add(lootSteel.ToString());
                m_NpcLootData.TryGetValue(GameStaticData.EResourceType.SpeedupResource, out lootSteel);
                customList.Add("fuel");
                customList.Add(lootSteel.ToString());
                m_NpcLootData.TryGetValue(GameStaticData.EResourceType.ProgressResource, out lootSteel);
                customList.Add("power");
                customList.Add(lootSteel.ToString());
            }

            if (CurrentSupportInfo != null)
            {
                customList.Add("support_strength");
                customList.Add(CurrentSupportInfo.SupportStrengthPercent.ToString());
            }

            // The following entries describe the own player and primary base rather than the
            // viewed target.
            IPlayer ownPlayer = DataManager.OwnPlayer;
            IBase ownPrimaryBase = DataManager.OwnPrimaryBase;


            customList.Add("tech_power");
            customList.Add(ownPlayer.TechPower.ToString());

            customList.Add("tech_level");
            customList.Add(ownPlayer.GetTechLevel().ToString());

            customList.Add("hq_level");
            customList.Add(ownPrimaryBase.PlayerHqLevel.ToString());

            customList.Add("training_center_level");
            customList.Add(ownPrimaryBase.GetOffenseResearchLevel().ToString());

            // The stored position is a single packed index that IntVector2 turns into X and Y grid
            // coordinates, used for distance, position and the map coordinates.
            IntVector2 viewedLocation = new IntVector2(eventLocationIndex);

            customList.Add("distance");
            // Distance is measured from the own primary base to the viewed location on the grid.
            customList.Add(IntVector2.GetDistance(new IntVector2(ownPrimaryBase.Position), viewedLocation).ToString(CultureInfo.InvariantCulture));

            customList.Add("duration");
            // Duration is the number of seconds since m_StartViewing, in UTC, as a fractional
            // value.
            customList.Add((DateTime.UtcNow - m_StartViewing).TotalSeconds.ToString(CultureInfo.InvariantCulture));

            customList.Add("position_x");
            customList.Add(viewedLocation.X.ToString());
            customList.Add("position_y");
            customList.Add(viewedLocation.Y.ToString());
            customList.Add("longitude");
            // Longitude and latitude are derived from the grid X and Y through the static world
            // map.
            customList.Add(DataManager.StaticWorldMap.GetLongitude(viewedLocation.X).ToString(CultureInfo.InvariantCulture));
            customList.Add("latitude");
            customList.Add(DataManager.StaticWorldMap.GetLatitude(viewedLocation.Y).ToString(CultureInfo.InvariantCulture));

            DataManager.GenerateBIEvent(customList);
        }

        /// <summary>
        /// Cancels a running building movement
        /// </summary>
        public void StopBuildingMovement()
        {
            // Only the own base can be in move mode; cancelling goes through the active view mode
            // so it can restore the building itself.
            if (IsOwnPlayerBase && ViewMode != null && ViewMode.Type == EModeType.Move)
            {
                ViewMode.Cancel();
            }
        }

        /// <summary>
        /// Gets current view mode for achievement step condition. Will be accessed from an extension.
        /// </summary>
        /// <returns>Returns the view mode</returns>
        MDGuidedAchievementStepConditionCurrentViewMode IAchievementDataProviderCurrentViewMode.GetCurrentViewMode()
        {
            // Starts from a default condition; when the view is not active, it is returned
            // unchanged apart from the main base position being read.
            MDGuidedAchievementStepConditionCurrentViewMode condition = new MDGuidedAchievementStepConditionCurrentViewMode();

            // The own main base position is the reference point for every range computed below.
            IntVector2 mainBasePos = new IntVector2(DataManager.OwnPlayer.GetMainBase().Position);

            if (IsActive)
            {
                // View modes other than the three listed leave the condition's view mode at its
                // default.
                switch (Mode)
                {
                    case EBaseViewMode.OwnBase:
                        condition.ViewMode = MDGuidedAchievementStepConditionCurrentViewMode.EViewMode.BaseOwnBase;
                        break;
                    case EBaseViewMode.VisitBase:
                        condition.ViewMode = MDGuidedAchievementStepConditionCurrentViewMode.EViewMode.VisitBase;
                        break;
                    case EBaseViewMode.Scout:
                        condition.ViewMode = MDGuidedAchievementStepConditionCurrentViewMode.EViewMode.BaseScout;
                        break;
                }

                IntVector2 selectedBasePos;
                // Camp data is used only while scouting an NPC base whose data is marked current;
                // otherwise the method falls back to m_Base when that exists.
                if (Mode == EBaseViewMode.Scout && CurrentBaseType == CombatSetup.ETargetType.NPCBase && m_NpcBase != null && m_bNPCUpToDate)
                {
                    selectedBasePos = new IntVector2(m_NpcBase.Position);

                    // The camp type is mapped onto region object types; destroyed outposts and
                    // ruin item camps leave the camp type unset.
                    switch ((ECampType)m_NpcBase.Type)
                    {
                        case ECampType.GrindCamp:
                            condition.CampType = EAvmRegionObjectType.CampGrind;
                            break;
                        case ECampType.SpeedupCamp:
                            condition.CampType = EAvmRegionObjectType.CampSpeedup;
                            break;
                        case ECampType.ProgressCamp:
                            condition.CampType = EAvmRegionObjectType.CampProgress;
                            break;
                        case ECampType.BossCamp:
                            condition.CampType = EAvmRegionObjectType.CampBoss;
                            break;
                        case ECampType.ItemCamp:
                            condition.CampType = EAvmRegionObjectType.CampItem;
                            break;
                        case ECampType.Outpost:
                            condition.CampType = EAvmRegionObjectType.Outpost;
                            break;
                        case ECampType.Fort:
                            condition.CampType = EAvmRegionObjectType.Fort;

                            // A fort counts as conquerable when it has not been attacked recently,
                            // or when it has been attacked but is not damaged; only a recently
                            // attacked and damaged fort is not conquerable.
                            if (!m_NpcBase.HasBeenAttackedRecently)
                            {
                                condition.IsConquerableFort = true;
                            }
                            else
                            {
                                condition.IsConquerableFort = !m_NpcBase.IsDamaged;
                            }
                            break;
                        case ECampType.OutpostDestroyed:
                            break;
                        case ECampType.RuinItemCamp:
                            break;
                    }

                    // The grid distance is truncated to int, so a distance of 7.9 is stored as a
                    // range of 7.
                    condition.Range = (int)IntVector2.GetDistance(selectedBasePos, mainBasePos);
                    // The attack range check is answered by the own player for the viewed position
                    // and stored as the True or False enum value.
                    condition.CheckIfInAttackRange = DataManager.OwnPlayer.IsInAttackRange(selectedBasePos) ? EAttackRangeCheck.True : EAttackRangeCheck.False;
                }
                else if (m_Base != null)
                {
                    if (m_Base.IsOwnPlayerBase())
                    {
                        condition.CampType = EAvmRegionObjectType.OwnBase;
                    }
                    else
                    {
                        condition.CampType = EAvmRegionObjectType.OtherBase;
                    }

                    selectedBasePos = new IntVector2(m_Base.Position);
                    condition.Range = (int)IntVector2.GetDistance(selectedBasePos, mainBasePos);

                    condition.CheckIfInAttackRange = DataManager.OwnPlayer.IsInAttackRange(selectedBasePos) ? EAttackRangeCheck.True : EAttackRangeCheck.False;
                }

                // has better fuel rod check
                if (m_NpcLootData != null)
                {
                    int maxFuelRod = 0;
                    long power = 0;

                    // Only progress camps read a power loot value; for every other camp type power
                    // stays zero.
                    switch (condition.CampType)
                    {
                        case EAvmRegionObjectType.CampProgress:
                            m_NpcLootData.TryGetValue(GameStaticData.EResourceType.ProgressResource, out power);
                            break;
                    }

                    IBase mainBase = DataManager.OwnPlayer.GetMainBase();
                    if (mainBase != null)
                    {
                        List<int> fuelRods = new List<int>()
                            {
                                mainBase.FuelRodSlot0,
                                mainBase.FuelRodSlot1,
                                mainBase.FuelRodSlot2,
                                mainBase.FuelRodSlot3
                            };

                        // The highest value over the four fuel rod slots of the main base is
                        // compared against the camp's power loot.
                        maxFuelRod = fuelRods.Max();

                        // For example slots 2, 0, 5 and 3 give a maximum of 5; a progress camp
                        // offering power 7 sets the check to true, one offering 4 sets it to
                        // false.
                        condition.HasBetterFuelRodCheck = maxFuelRod < (int)power;
                    }

                    // The level range is pinned to the exact camp level so the condition matches
                    // only that level.
                    if (m_NpcBase != null && m_bNPCUpToDate)
                    {
                        condition.MinLevel = m_NpcBase.Level;
                        condition.MaxLevel = m_NpcBase.Level;
                    }
                }
            }

            return condition;
        }

        /// <summary>
        /// Gets the current base selection for the achievement step condition. Will be accessed from an extension.
        /// </summary>
        /// <returns>Returns the base current selection</returns>
        MDGuidedAchievementStepConditionBaseCurrentSelection IAchievementDataProviderBaseCurrentSelection.GetBaseCurrentSelection()
        {
            // The defaults describe an empty selection and are returned as they are when nothing,
            // or something other than a building, is selected.
            MDGuidedAchievementStepConditionBaseCurrentSelection condition = new MDGuidedAchievementStepConditionBaseCurrentSelection();
            condition.SelectionTargetType = MDGuidedAchievementStepConditionBaseCurrentSelection.EBaseSelectionTargetType.None;
            condition.IsSelected = false;

            if (SelectedEntity != null && SelectedEntity.Type == EEntityType.Building)
            {
                VisBuilding building = SelectedEntity as VisBuilding;

                // Visual buildings without a game state object, such as ones still being placed,
                // are treated as no selection.
                if (building.BuildingObject != null) // building needs to be a 'real'/server side game state building
                {
                    condition.SelectionTargetType = MDGuidedAchievementStepConditionBaseCurrentSelection.EBaseSelectionTargetType.Building;
                    condition.MDBuildingId = building.BuildingObject.MDBuildingId;
                    condition.IsSelected = true;

                    // check for upgradeability
                    int buildingTechLevelDependency;
                    // The construction costs of the next level are checked against the own
                    // player's resources; the tech level dependency is returned but not used here.
                    var costs = m_Base.GetBuildingConstructionCosts(building.BuildingObject, out buildingTechLevelDependency);
                    EResourceCheckResult result = DataManager.OwnPlayer.HasResourcesDetailed(costs);

                    condition.Upgradeability = EBaseSelectionUpgradeability.NotUpgradable;

                    bool maxReached = building.BuildingObject.MaxLevelReached(false);

                    // A building that the primary base cannot upgrade, or that has reached its
                    // maximum level, stays not upgradable regardless of resources.
                    if (!DataManager.OwnPrimaryBase.CanUpgradeBuilding(building.BuildingObject) || maxReached)
                    {
                        condition.Upgradeability = EBaseSelectionUpgradeability.NotUpgradable;
                    }
                    else if (result == EResourceCheckResult.HasResources)
                    {
                        // Enough resources means the upgrade can be paid without diamonds.
                        condition.Upgradeability = EBaseSelectionUpgradeability.UpgradeableWithoutDiamonds;
                    }
                    else if (result == EResourceCheckResult.NoResourcesHasDiamonds || result == EResourceCheckResult.NoResourcesNoDiamonds)
                    {
                        // Missing resources still count as upgradeable, whether or not the player
                        // has diamonds; any other check result keeps the not upgradable default.
                        condition.Upgradeability = EBaseSelectionUpgradeability.Upgradeable;
                    }

                    // check for building construction state
                    if (building.BuildingObject.IsConstructionRunning)
                    {
                        condition.BuildingConstructionState = MDGuidedAchievementStepConditionBaseBuildingConstructionState.EBuildingConstructionState.InConstruction;
                    }
                    else if (building.BuildingObject.BuildStartStep > 0)
                    {
                        condition.BuildingConstructionState = MDGuidedAchievementStepConditionBaseBuildingConstructionState.EBuildingConstructionState.Upgrading;
                    }
                    else
                    {
                        condition.BuildingConstructionState = MDGuidedAchievementStepConditionBaseBuildingConstructionState.EBuildingConstructionState.Complete;
                    }
                }
            }

            return condition;
        }

        /// <summary>
        /// Gets the current combat points state for the achievement step condition. Will be accessed from an extension.
        /// </summary>
        /// <param name="_eCombatSide">The combat side (offense or defense)</param>
        /// <returns>Returns the current combat points state</returns>
        MDGuidedAchievementStepConditionCombatPointsState IAchievementDataProviderCombatPointsState.GetCombatPointsState(ECombatSide _eCombatSide)
        {
            MDGuidedAchievementStepConditionCombatPointsState condition = new MDGuidedAchievementStepConditionCombatPointsState();
            condition.CombatSide = _eCombatSide;

            bool isDefenseSide = _eCombatSide == ECombatSide.Defense;
            // Offense reads the command points resource and defense reads the support points
            // resource; the resource info is expected to exist for both.
            ResourceInfo currentPoints = (!isDefenseSide) ? DataManager.OwnPlayer.GetResourceInfo(GameStaticData.EResourceType.CommandPoints).Value : DataManager.OwnPlayer.GetResourceInfo(GameStaticData.EResourceType.SupportPoints).Value;
            // The value is evaluated at the current server step, so production since the last
            // stored value is included.
            double currentPointsValue = currentPoints.GetValue(DataManager.GetCurrentServerStep());
            double maxStorage = isDefenseSide ? DataManager.OwnPlayer.SupportPointResourceMaxStorage : DataManager.OwnPlayer.CommandPointResourceMaxStorage;
            double production = currentPoints.Delta;

            // The points count as full once the value reaches or exceeds the maximum storage;
            // below it, the state tells whether production is still running at this server step.
            if (currentPointsValue < maxStorage)
            {
                if (currentPoints.IsProducing(DataManager.GetCurrentServerStep()))
                {
                    condition.CombatPointsState = MDGuidedAchievementStepConditionCombatPointsState.ECombatPointsState.InProduction;
                }
                else
                {
                    condition.CombatPointsState = MDGuidedAchievementStepConditionCombatPointsState.ECombatPointsState.NotFull;
                }
            }
            else
            {
                condition.CombatPointsState = MDGuidedAchievementStepConditionCombatPointsState.ECombatPointsState.Full;
            }

            return condition;
        }

        /// <summary>
        /// Gets the current base research state for the achievement step condition. Will be accessed from an extension.
        /// </summary>
        /// <param name="_eCombatSide">The combat side (attack or defense)</param>
        /// <param name="_eBaseResearchItem">Whether the info is about unit or tactical weapon</param>
        /// <param name="_iMDId">The asked md id</param>
        /// <returns>Returns the state for the base research</returns>
        MDGuidedAchievementStepConditionBaseResearchState IAchievementDataProviderBaseResearchState.GetBaseResearchState(ECombatSide _eCombatSide, MDGuidedAchievementStepConditionBaseResearchState.EBaseResearchItem _eBaseResearchItem, int _iMDId)
        {
            MDGuidedAchievementStepConditionBaseResearchState condition = new MDGuidedAchievementStepConditionBaseResearchState();

            // The combat side picks which research slot is asked for the research in progress; any
            // other side stays None.
            ELevelUpResearchType levelUpType = ELevelUpResearchType.None;

            switch (_eCombatSide)
            {
                case ECombatSide.Offense:
                    levelUpType = ELevelUpResearchType.Offense;
                    break;

                case ECombatSide.Defense:
                    levelUpType = ELevelUpResearchType.Defense;
                    break;
            }

            IEnumerable<ILevelUpgrade> upgrades;

            // An id of zero or less disables the id filter, so every upgrade level of the player
            // is considered.
            if (_eBaseResearchItem == MDGuidedAchievementStepConditionBaseResearchState.EBaseResearchItem.TacticalWeapon)
            {
                upgrades = DataManager.OwnPlayer.AllUpgradeLevels.Where(ul => _iMDId <= 0 || ul.GetMDTacticlaWeaponId() == _iMDId); // all the tactical weapon upgrades
            }
            else if (_eBaseResearchItem == MDGuidedAchievementStepConditionBaseResearchState.EBaseResearchItem.Unit)
            {
                upgrades = DataManager.OwnPlayer.AllUpgradeLevels.Where(ul => _iMDId <= 0 || ul.GetMDUnitId() == _iMDId); // all the unit upgrades
            }
            else
            {
                upgrades = DataManager.OwnPlayer.AllUpgradeLevels;
            }

            // Only one research per side is reported as in progress, and it is compared to each
            // upgrade by id.
            ILevelUpgrade lvlInProgress = DataManager.OwnPlayer.GetCurrentResearchInProgress(levelUpType);

            // Each matching upgrade overwrites the condition, so the last upgrade in the sequence
            // above level 1 or in progress decides the result.
            foreach (ILevelUpgrade upgrade in upgrades)
            {
                bool isInProgress = lvlInProgress != null && upgrade.Id == lvlInProgress.Id;
                // An upgrade at level 1 counts as unresearched unless it is currently in progress;
                // level 2 or higher counts as finished.
                if (upgrade.UpgradeLevel > 1 || isInProgress)
                {
                    condition.ResearchState = MDGuidedAchievementStepConditionBaseResearchState.EBaseResearchState.Finished;
                    condition.Level = upgrade.UpgradeLevel;
                    // The condition stores the requested id, which is zero or less when no id
                    // filter was applied.
                    condition.MDId = _iMDId;

                    // Being in progress takes precedence over finished, so a level 3 upgrade that
                    // is being researched further reports Upgrading.
                    if (isInProgress)
                    {
                        condition.ResearchState = MDGuidedAchievementStepConditionBaseResearchState.EBaseResearchState.Upgrading;
                    }
                }
            }

            return condition;
        }

        /// <summary>
        /// Gets the current fuel rod count for the achievement step condition. Will be accessed from an extension.
        /// </summary>
        /// <param name="_fuelRodState">For which state of the fuel rods the count is asked for</param>
        /// <returns>Returns the fuel rod count for the specified _fuelRodState</returns>
        MDGuidedAchievementStepConditionBaseFuelRodCount IAchievementDataProviderBaseFuelRodCount.GetBaseFuelRodCount(MDGuidedAchievementStepConditionBaseFuelRodCount.EFuelRodState _fuelRodState)
        {
            MDGuidedAchievementStepConditionBaseFuelRodCount condition = new MDGuidedAchievementStepConditionBaseFuelRodCount();
            // The main base is looked up by id in the world data; if it is not found, the amount
            // keeps its default and only the state is set.
            long iBaseId = DataManager.OwnPlayer.MainBase;
            IBase baseGameState = DataManager.World.GetBases(iBaseId);
            if (baseGameState != null)
            {
                if (_fuelRodState == MDGuidedAchievementStepConditionBaseFuelRodCount.EFuelRodState.Available)
                {
                    // Available asks the base for its fuel rod slot count, passing false as the
                    // flag.
                    condition.Amount = baseGameState.GetAmountFuelRodSlots(false);
                }
                else
                {
                    // Any other state reports at most one: 1 when an active slot has a start step
                    // above zero, otherwise 0.
                    condition.Amount = baseGameState.FuelRodActiveSlotStartStep > 0 ? 1 : 0;
                }
            }

            condition.FuelRodState = _fuelRodState;

            return condition;
        }

        /// <summary>
        /// Gets the current fuel rod use count for the achievement step condition. Will be accessed from an extension.
        /// </summary>
        /// <returns>Returns the current fuel rod use count</returns>
        MDGuidedAchievementStepConditionBaseFuelRodUseCount IAchievementDataProviderBaseFuelRodUseCount.GetBaseFuelRodUseCount()
        {
            MDGuidedAchievementStepConditionBaseFuelRodUseCount condition = new MDGuidedAchievementStepConditionBaseFuelRodUseCount();
            long iBaseId = DataManager.OwnPlayer.MainBase;
            // If the main base is not found in the world, the amount keeps its default.
            IBase baseGameState = DataManager.World.GetBases(iBaseId);
            if (baseGameState != null)
            {
                int currentNumberOfFuelRodsToUse;
                // The number of rods to use that the base returns alongside the count is ignored;
                // only the returned count is cast to int and stored.
                condition.Amount = (int)baseGameState.GetCurrentFuelRodUseCount(out currentNumberOfFuelRodsToUse);
            }

            return condition;
        }

        /// <summary>
        /// Gets whether the own player owns the item amount of the achievement step condition. Will be accessed from an extension.
        /// </summary>
        /// <param name="_condition">The condition with the item id and the amount</param>
        /// <returns>Returns true if the player has at least the asked amount of items</returns>
        bool IAchievementDataProviderPlayerHasItem.GetPlayerHasItem(MDGuidedAchievementStepConditionPlayerHasItem _condition)
        {
            // Without an own player the answer is always false.
            if (DataManager.OwnPlayer != null)
            {
                // A negative item id acts as a wildcard, counting every item the player owns; for
                // example Amount 3 with five items of any kind returns true.
                if (_condition.MDItemId < 0)
                {
                    return DataManager.OwnPlayer.AllItems.Count() >= _condition.Amount;
                }

                // Otherwise only items with the matching static data id are counted; an Amount of
                // zero or less is met even when the player owns none.
                return DataManager.OwnPlayer.AllItems.Where(item => item.MDItemId == _condition.MDItemId).Count() >= _condition.Amount;
            }

            return false;
        }
    }
}
