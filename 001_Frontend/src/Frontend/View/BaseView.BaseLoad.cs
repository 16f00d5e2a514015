/*
 * Loads a player or NPC base into the base view and fills the combat and building UI around it.
 * InitiateBaseViewLoad either reuses the existing base tracker or asks the server to ensure the
 * base's unit data before tracking it. LoadBaseDataCached reads the base from the world cache into
 * the view's fields and rebuilds terrain and support helpers. For a foreign base it also opens
 * combat and loot windows and asks for target info. Several asynchronous replies call
 * CheckViewLoadingFinished. ShowPlacedBuildings adds per-building icons, centres the camera and
 * hooks change events. ClickedEntity picks a selection sound, and a static per-base dictionary is
 * shared by all views.
 */
namespace Frontend.View
{
    using Frontend.Achievements;
    using Frontend.Achievements.StepConditions;
    using Frontend.Data;
    using Frontend.DataExtensions;
    using Frontend.Sound;
    using Frontend.View.Base.VisEntities;
    using Frontend.View.Base.ViewModes;
    using GameState;
    using GameStateServer;
    using GameStaticData;
    using SyraLin.Localization;
    using SyraLin.Math;
    using SyraLin.Network;
    using SyraLin.Scene;
    using SyraLin.Sound;
    using Magma.NUI.Proxy;
    using SimulationShared;
    using SimulationShared.Combat;
    using SimulationShared.Support;
    using Magma.NUI;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;

    public partial class BaseView : ViewEx<ViewMode<Frontend.View.Base.ViewModes.EModeType, BaseView>, Frontend.View.Base.ViewModes.EModeType, BaseView>, IAchievementDataProviderCurrentViewMode, IAchievementDataProviderBaseCurrentSelection, IAchievementDataProviderCombatPointsState, IAchievementDataProviderBaseResearchState, IAchievementDataProviderBaseFuelRodCount, IAchievementDataProviderBaseFuelRodUseCount, IAchievementDataProviderPlayerHasResources, IAchievementDataProviderPlayerHasItem
    {
        /// <summary>
        /// Maps a player or NPC base id to that base's SuperWeaponLastIncomingLaunchedStep and is
        /// written on every cached load. Being static, it is shared across all BaseView instances.
        /// After ReleaseStaticData the field is null, so ResetStaticData has to run before the next
        /// load writes to it.
        /// </summary>
        private static Dictionary<long, long> m_SuperWeaponLastIncomingLaunchedStep = new Dictionary<long, long>();

        /// <summary>
        /// Set by the old build's target-info reply, whatever it held. The request it answers is
        /// complete by then, which is what CheckViewLoadingFinished waits on.
        /// </summary>
        private bool m_bInfoWindowUpToDate;

        /// <summary>
        /// Fuel rod state is read once before the loop, because the loop gates each power plant's
        /// fuel rod button on it. After the per-building UI, the camera is centred and the change
        /// handlers are attached.
        /// </summary>
        private void ShowPlacedBuildings()
        {
            int fuelRodUsageCount;
            // Only the returned use count is kept. A power plant's fuel rod button can show only
            // while this count is above zero.
            m_iCurrentFuelRodUseCount = (int)m_Base.GetCurrentFuelRodUseCount(out fuelRodUsageCount);
            m_iFuelRodActiveSlot = m_Base.FuelRodActiveSlot;
            int fuelRodSlotCount = m_Base.GetAmountFuelRodSlots(false);
            foreach (VisBuilding building in PlacedBuildings)
            {
                building.CheckSparklingNew();
                if (building.BuildingObject.IsResourceBuilding())
                {
                    UI.ShowBuildingCollectResourceIcon(building);
                }
                // A BuildStartStep of -1 means no construction is running. Any other value gets a
                // construction progress bar.
                if (building.BuildingObject.BuildStartStep != -1L)
                {
                    UI.ShowBuildingConstructionProgressBar(building);
                }
                // A nuclear plant holding a resource amount above zero gets a fuel rod button. The
                // button is visible only if at least one rod use remains and the plant is not
                // under construction.
                if (building.BuildingObject.IsNuclearPowerPlant() && building.BuildingObject.ResourceAmount > 0.0)
                {
                    bool isBuilding = building.BuildingObject.BuildStartStep != -1L;
                    UI.SetFuelRodUseAvailableButtonVisible(building, m_iCurrentFuelRodUseCount > 0 && !isBuilding, fuelRodSlotCount);
                    UI.ShowBuildingCollectResourceIcon(building);
                }
            }
            CheckUpgradesAvailable();
            CheckUnitLevelUpSparklingNew();
            CheckIncomingAttacksPlayerBase();
            // The camera starts at the mean grid position of the placed buildings, and the cast
            // truncates the result. For buildings at (2,4) and (5,8) the means are 3.5 and 6,
            // giving CenterViewOnGridPosition(3, -6). Average throws on an empty sequence, so at
            // least one placed building is required.
            int startX = (int)m_PlacedBuildings.Average(b => b.PositionGrid.X);
            int startY = (int)m_PlacedBuildings.Average(b => b.PositionGrid.Y);
            CenterViewOnGridPosition(startX, -startY);
            // Each handler is removed before it is added, so repeated calls leave one subscription
            // per event. Removing a handler that was never attached does nothing.
            Frontend.Data.DataManager.OwnPlayer.OnChange -= new Change(OnPlayerChanged);
            Frontend.Data.DataManager.OwnPlayer.OnChange += new Change(OnPlayerChanged);
            BaseExtensions.BuildingUpgradeStarted -= new Changed<IBuilding>(OnBuildingUpgraded);
            BaseExtensions.BuildingUpgradeStarted += new Changed<IBuilding>(OnBuildingUpgraded);
            BaseExtensions.BuildingUpgradeTechLevelUp -= new Changed<IBuilding>(OnBuildingUpgradeTechLevelUp);
            BaseExtensions.BuildingUpgradeTechLevelUp += new Changed<IBuilding>(OnBuildingUpgradeTechLevelUp);
            BaseExtensions.LevelUpgradeTechLevelUp -= new Changed<EUpgradeType, int>(OnLevelUpgradeTechLevelUp);
            BaseExtensions.LevelUpgradeTechLevelUp += new Changed<EUpgradeType, int>(OnLevelUpgradeTechLevelUp);
            BaseExtensions.LevelUpgradeStarted -= new Changed<EUpgradeType, int, int>(OnLevelUpgradeStarted);
            BaseExtensions.LevelUpgradeStarted += new Changed<EUpgradeType, int, int>(OnLevelUpgradeStarted);
            SupportInfoChanged -= new Changed<SupportInfoResult>(OnSupportInfoChanged);
            SupportInfoChanged += new Changed<SupportInfoResult>(OnSupportInfoChanged);
        }

        /// <summary>
        /// Clears building overlays and enters SelectScoutBase mode, then loads the base. If a
        /// tracker already exists and the base is unchanged, OnBaseDataLoaded runs at once.
        /// Otherwise the method returns early, and OnBaseDataLoaded runs later from the new
        /// tracker's callback.
        /// </summary>
        private void InitiateBaseViewLoad(bool _bBaseChanged)
        {
            UI.CloseBuildingConstructionProgressBar(null);
            UI.CloseAllBuildingCollectResourceIcons();
            PushViewMode(new SelectScoutBase());
            if (m_BaseTracker == null || _bBaseChanged)
            {
                if (m_BaseTracker != null)
                {
                    // The previous base's tracker is disabled before a tracker for CurrentBaseId
                    // replaces it.
                    m_BaseTracker.Disable(false);
                }
                // As in ActivatePlayerBase: the server ensures the base's unit data, then a
                // tracker calls OnBaseDataLoaded whenever the base becomes active.
                Frontend.Data.DataManager.GameStateCommand((ss) =>
                {
                    m_CommandBaseEnsureUnitData = Frontend.Data.DataManager.GameStateChannel.BeginBaseEnsureUnitData(CurrentBaseId, 1, ss);
                }, (ss) =>
                {
                    // The end half of the command converts the server reply to an error code. On
                    // any code other than Success, no tracker is created and the view switches to
                    // the region view.
                    SimulationShared.ESimulationErrorCode eErrorCode = (SimulationShared.ESimulationErrorCode)Frontend.Data.DataManager.GameStateChannel.EndBaseEnsureUnitData(ss);
                    if (eErrorCode == SimulationShared.ESimulationErrorCode.Success)
                    {
                        m_BaseTracker = GameState.Tracker.CreateBasesTracker(CurrentBaseId, (bool active) =>
                        {
                            if (active)
                                OnBaseDataLoaded();
                        }, false);
                    }
                    else
                    {
                        Application.Instance.SwitchToView(EViewType.Region);
                    }
                    // The command handle is cleared after the reply in both outcomes.
                    m_CommandBaseEnsureUnitData = null;
                });
                return;
            }
            OnBaseDataLoaded();
        }

        private void ShowBuildingInformationHUDs()
        {
            foreach (VisBuilding building in PlacedBuildings)
            {
                UI.ShowBuildingInformationHUD(building);
                // The health ratio is cast to float for the HUD.
                UI.UpdateBuildingHealthRatio(building, (float)building.HealthRatio);
            }
        }

        /// <summary>
        /// Rebuilds the view's state for CurrentBaseType from cached world data, and sets
        /// m_iShowUIDefBoostWarningValueOnBaseCreated along the way. Foreign bases start a
        /// target-info request, and every base with data starts a support-info request. Owner
        /// lookups may also be deferred to asynchronous calls.
        /// </summary>
        private void LoadBaseDataCached()
        {
            // The warning value starts at 0 and is set only for a positive boost on a non-friendly
            // target. Math.Round rounds to even, so 12.6 becomes 13 and 12.5 becomes 12.
            m_iShowUIDefBoostWarningValueOnBaseCreated = 0;
            double fBoostInfo = 0.0;
            if (CurrentBaseType == SimulationShared.Combat.CombatSetup.ETargetType.PlayerBase)
            {
                IBase baseResult = Frontend.Data.DataManager.World.GetBases(m_iCurrentBaseId);
                // When the cache returns a different base, OnBaseChanged is unhooked from the old
                // one. A null result keeps the previous m_Base.
                if (baseResult != null && baseResult != m_Base)
                {
                    if (m_Base != null)
                    {
                        m_Base.OnChange -= OnBaseChanged;
                    }
                    m_Base = baseResult;
                }
                if (m_Base != null)
                {
                    // This runs for a base that is not the own main base. The owner is looked up
                    // among cached players by main base id and filled in at once when found.
                    // Otherwise it is fetched with GetPlayersState.
                    if (Frontend.Data.DataManager.OwnPlayer.MainBase != m_Base.Id)
                    {
                        Application.Instance.Messenger.AddRecentInteraction(m_Base.PlayerId, global::Messenger.Shared.EInteractionType.HasScoutedPlayer);
                        IPlayer playerResult = Frontend.Data.DataManager.World.AllPlayers.FirstOrDefault(p => p.MainBase == m_Base.Id);
                        if (playerResult != null)
                        {
                            bool bTargetIsFriendlyToOwnPlayer = Frontend.DataExtensions.PlayerExtensions.IsTargetConsideredFriendly(Frontend.Data.DataManager.OwnPlayer, playerResult.AllianceId);
                            // The defense boost is a time-dependent value, evaluated at the
                            // current server step.
                            fBoostInfo = m_Base.GetDefenseBoostInfo().GetValue(Frontend.Data.DataManager.GetCurrentServerStep());
                            UI.OpenCombatInfoWindow(m_Base.Id, playerResult.Name, m_Base.PlayerHqLevel, fBoostInfo, m_Base.DefenseBoostMin, CurrentBaseType, m_Base.IsProtected, m_Base.ProtectionEndStep, bTargetIsFriendlyToOwnPlayer);
                            Application.Instance.MainUI.UpdateDefender(playerResult.Name, playerResult.AllianceName, (short)m_Base.PlayerHqLevel, m_Base.GetDefenseBoostInfo().GetValue(Frontend.Data.DataManager.GetCurrentServerStep()), m_Base.DefenseBoostMin, m_Base.IsProtected, m_Base.ProtectionEndStep);

                            if (fBoostInfo > 0.0 && !bTargetIsFriendlyToOwnPlayer)
                            {
                                m_iShowUIDefBoostWarningValueOnBaseCreated = (int)Math.Round(fBoostInfo);
                            }
                        }
                        else
                        {
                            // The callback runs later. If no player comes back, the windows are
                            // skipped, but CheckViewLoadingFinished is still called.
                            m_CommandGetPlayersState = GameStateAccess.GetPlayersState(m_Base.PlayerId, false, delegate(IPlayer player)
                            {
                                if (player != null)
                                {
                                    m_iPlayerAllianceId = player.AllianceId;
                                    bool bTargetIsFriendlyToOwnPlayer = Frontend.DataExtensions.PlayerExtensions.IsTargetConsideredFriendly(Frontend.Data.DataManager.OwnPlayer, player.AllianceId);
                                    UI.OpenCombatInfoWindow(m_Base.Id, player.Name, m_Base.PlayerHqLevel, m_Base.GetDefenseBoostInfo().GetValue(Frontend.Data.DataManager.GetCurrentServerStep()), m_Base.DefenseBoostMin, CurrentBaseType, m_Base.IsProtected, m_Base.ProtectionEndStep, bTargetIsFriendlyToOwnPlayer);
                                    fBoostInfo = m_Base.GetDefenseBoostInfo().GetValue(Frontend.Data.DataManager.GetCurrentServerStep());
                                    Application.Instance.MainUI.UpdateDefender(player.Name, player.AllianceName, (short)m_Base.PlayerHqLevel, fBoostInfo, m_Base.DefenseBoostMin, m_Base.IsProtected, m_Base.ProtectionEndStep);
                                    if (fBoostInfo > 0.0 && !bTargetIsFriendlyToOwnPlayer)
                                    {
                                        m_iShowUIDefBoostWarningValueOnBaseCreated = (int)Math.Round(fBoostInfo);
                                    }
                                }
                                CheckViewLoadingFinished();
                            });
                        }
                    }
                    // Terrain, its level, support-unit wrappers and a SupportHelper seeded with
                    // the base seed are rebuilt on each load.
                    ComputeAspects(false);
                    m_iCurrentBasePosition = m_Base.Position;
                    m_BaseTerrain = new BaseTerrain(m_Base.TerrainRawData);
                    m_BaseTerrainLevel = m_Base.TerrainLevel;
                    m_aSupportUnits = (from u in m_Base.AllSupportUnits
                                       select new SupportUnit(u)).ToList<SupportUnit>();
                    m_SupportHelper = new SupportHelper(m_Base.Seed, m_BaseTerrain, m_BaseTerrainLevel);
                    m_SuperWeaponLastIncomingLaunchedStep[m_Base.Id] = m_Base.SuperWeaponLastIncomingLaunchedStep;
                }
            }
            else if (CurrentBaseType == SimulationShared.Combat.CombatSetup.ETargetType.NPCBase)
            {
                INPCBase npcbaseResult = Frontend.Data.DataManager.World.GetNPCBases(m_iCurrentBaseId);
                // Unlike the player branch, a null cache result here does replace m_NpcBase.
                // m_bNPCUpToDate becomes true at once, because the data comes from the cache and
                // not from a request.
                if (npcbaseResult != m_NpcBase)
                {
                    if (m_NpcBase != null)
                    {
                        m_NpcBase.OnChange -= OnBaseChanged;
                    }
                    m_NpcBase = npcbaseResult;
                }
                m_bNPCUpToDate = true;
                if (m_NpcBase != null)
                {
                    string defenderName = null;
                    // Only a positive owner id matching the own player gets the localized "XsFort"
                    // name built from the own player's name. Every other NPC base shows its
                    // translated display name.
                    if (m_NpcBase.OwnerPlayerId > 0 && m_NpcBase.OwnerPlayerId == Frontend.Data.DataManager.OwnPlayer.PlayerId)
                    {
                        defenderName = SyraLin.Localization.Localization.TranslateFormat("XsFort", Frontend.Data.DataManager.OwnPlayer.Name);
                    }
                    else
                    {
                        defenderName = m_NpcBase.GetTranslatedDisplayName();
                    }
                    // NPC bases store raw boost parameters, so a capped resource value is built
                    // from them and read at the current server step. Unlike the target-info reply,
                    // this path does not special-case a DefenseBoostStep of 0.
                    fBoostInfo = new ResourceInfoCapped(m_NpcBase.DefenseBoostStep, m_NpcBase.DefenseBoostBase, m_NpcBase.DefenseBoostDelta, 72057594037927936.0, m_NpcBase.DefenseBoostMin).GetValue(Frontend.Data.DataManager.GetCurrentServerStep());
                    bool bTargetIsFriendlyToOwnPlayer;
                    if (m_NpcBase.OwnerPlayerId == Frontend.Data.DataManager.OwnPlayer.PlayerId)
                    {
                        bTargetIsFriendlyToOwnPlayer = true;
                    }
                    else
                    {
                        bTargetIsFriendlyToOwnPlayer = Frontend.DataExtensions.PlayerExtensions.IsTargetConsideredFriendly(Frontend.Data.DataManager.OwnPlayer, m_NpcBase.OwnerAllianceId);
                    }
                    // NPC bases are always passed as unprotected, with protection end step 0 and
                    // an empty alliance name.
                    UI.OpenCombatInfoWindow(m_NpcBase.Id, defenderName, m_NpcBase.Level, fBoostInfo, m_NpcBase.DefenseBoostMin, CurrentBaseType, false, 0L, bTargetIsFriendlyToOwnPlayer);
                    Application.Instance.MainUI.UpdateDefender(defenderName, string.Empty, (short)m_NpcBase.Level, fBoostInfo, m_NpcBase.DefenseBoostMin, false, 0L);
                    if (fBoostInfo > 0.0 && !bTargetIsFriendlyToOwnPlayer)
                    {
                        m_iShowUIDefBoostWarningValueOnBaseCreated = (int)Math.Round(fBoostInfo);
                    }
                    // The NPC terrain level is fixed at 1, and the same level goes to
                    // SupportHelper. Support units come from the incoming list.
                    m_BaseTerrainLevel = 1;
                    m_BaseTerrain = new BaseTerrain(m_NpcBase.TerrainRawData);
                    m_aSupportUnits = (from u in m_NpcBase.AllIncomingSupportUnits
                                       select new SupportUnit(u)).ToList<SupportUnit>();
                    m_SupportHelper = new SupportHelper(m_NpcBase.Seed, m_BaseTerrain, 1);
                    m_SuperWeaponLastIncomingLaunchedStep[m_NpcBase.Id] = m_NpcBase.SuperWeaponLastIncomingLaunchedStep;
                }
            }
            // Foreign bases get the loot overview unless the mode is VisitBase. They also get a
            // target-info request, and own-base overlays are closed.
            if (!IsOwnPlayerBase)
            {
                if (Mode != EBaseViewMode.VisitBase)
                {
                    // A non-null NPC base wins whenever the type is not PlayerBase. Otherwise the
                    // player base is used, if present.
                    if (m_NpcBase != null && CurrentBaseType != SimulationShared.Combat.CombatSetup.ETargetType.PlayerBase)
                    {
                        UI.LootOverviewWindow.Open(m_NpcBase, true);
                    }
                    else if (m_Base != null)
                    {
                        UI.LootOverviewWindow.Open(m_Base, true);
                    }
                }
                m_CommandGetTargetInfo = Frontend.DataExtensions.PlayerExtensions.GetTargetInfo(Frontend.Data.DataManager.OwnPlayer, m_iCurrentBaseId, CurrentBaseType, delegate(RegiontargetInfoResult results)
                {
                    if (results != null)
                    {
                        // A non-null reply overrides the earlier warning value. It is reset to 0,
                        // and only the NPC branch sets it again, without the friendliness check
                        // used above.
                        m_iShowUIDefBoostWarningValueOnBaseCreated = 0;
                        if (CurrentBaseType == SimulationShared.Combat.CombatSetup.ETargetType.PlayerBase)
                        {
                            // The defender panel changes only when the reply names an owner,
                            // meaning an id above zero.
                            if (results.OwnerPlayerId > 0)
                            {
                                Application.Instance.MainUI.UpdateDefender(results.OwnerPlayerName, results.OwnerAllianceName, results.OwnerLevel, results.DefenseBoostCurrentPercent, results.DefenseBoostMinPercent, results.IsProtected, results.ProtectionEndStep);
                                m_iPlayerAllianceId = results.OwnerAllianceId;
                            }
                        }
                        else
                        {
                            Frontend.DataExtensions.NpcBaseExtensions.GetTranslatedDisplayName(m_NpcBase);
                            // A DefenseBoostStep of 0 means no boost is active. Otherwise the
                            // boost grows from its base value by the delta per step elapsed,
                            // capped from above and never below the minimum.
                            double defenseBoost = 0.0;
                            if (m_NpcBase.DefenseBoostStep != 0)
                            {
                                defenseBoost = new ResourceInfoCapped(m_NpcBase.DefenseBoostStep, m_NpcBase.DefenseBoostBase, m_NpcBase.DefenseBoostDelta, 72057594037927936.0, m_NpcBase.DefenseBoostMin).GetValue(Frontend.Data.DataManager.GetCurrentServerStep());
                                m_iShowUIDefBoostWarningValueOnBaseCreated = (int)Math.Round(defenseBoost);
                            }
                            // With no active boost, both the shown boost and its minimum are 0.
                            double minBoost = m_NpcBase.DefenseBoostStep != 0 ? m_NpcBase.DefenseBoostMin : 0.0;
                            // The NUI update gets a proxy factory, and the lambda captures the
                            // values computed above.
                            Magma.NUI.NuiManager.Instance.SendUpdate(delegate(Magma.NUI.Proxy.ProxyFactory factory)
                            {
                                UI.CombatInfoWindowUpdateDefender(factory, defenseBoost, minBoost, false, 0L);
                            });
                        }
                    }
                    // The flag is set whether or not results came back, so a null reply still
                    // counts as answered.
                    m_bInfoWindowUpToDate = true;
                    CheckViewLoadingFinished();
                });
                UI.CloseUnitLevelUpProgressBar(ELevelUpResearchType.Defense);
                UI.CloseUnitLevelUpProgressBar(ELevelUpResearchType.Offense);
                UI.CloseAllBuildingCollectResourceIcons();
                UI.CloseAllBuildingCollectResourceFloatingTextWindows();
            }
            else
            {
                UI.LootOverviewWindow.Close();
            }
            // The stale support result is dropped before the new request. The player base is used
            // only when CurrentBaseType is PlayerBase, so a leftover m_Base is ignored for NPC
            // views. Replies go to OnGetSupportInfoBaseDataLoaded.
            m_CurrentSupportResult = null;
            if (m_Base != null && CurrentBaseType == SimulationShared.Combat.CombatSetup.ETargetType.PlayerBase)
            {
                m_CommandGetSupportInfo = m_Base.GetSupportInfo(m_Base.Id, (byte)CurrentBaseType, OnGetSupportInfoBaseDataLoaded);
            }
            else if (m_NpcBase != null)
            {
                m_CommandGetSupportInfo = m_NpcBase.GetSupportInfo(m_NpcBase.Id, (byte)CurrentBaseType, OnGetSupportInfoBaseDataLoaded);
            }
            ShowBuildingIndicators();
        }

        /// <summary>
        /// Plays one selection sound per click, and the first matching check wins. The order is
        /// environment types, then military (spawn hatch or Military building), then non-1x1
        /// shapes, economy, mud, and finally other. For example, a 2x2 storage building plays the
        /// large-buildings sound, because shape is checked before economy.
        /// </summary>
        private void ClickedEntity(VisEntity _selectedEntity)
        {
            if (_selectedEntity == null)
            {
                return;
            }
            if (_selectedEntity.Type == EEntityType.ThornHedge || _selectedEntity.Type == EEntityType.Rock || _selectedEntity.Type == EEntityType.Mud || _selectedEntity.Type == EEntityType.Boulder || _selectedEntity.Type == EEntityType.EnvironmentObject)
            {
                Application.Instance.PlaySoundOnce(AudioEvents.ui_building_select_environment);
                return;
            }
            // Only building entities carry metadata. Every other type reaches the switch below
            // with mdbuilding null.
            MDBuilding mdbuilding = ((_selectedEntity.Type == EEntityType.Building) ? ((VisBuilding)_selectedEntity).MDBuilding : null);
            if (_selectedEntity.Type == EEntityType.SpawnHatch || (_selectedEntity.Type == EEntityType.Building && mdbuilding != null && mdbuilding.BuildingType == EBuildingType.Military))
            {
                Application.Instance.PlaySoundOnce(AudioEvents.ui_building_select_military);
                return;
            }
            if (mdbuilding != null)
            {
                if (mdbuilding.Shape != EBuildingShape.Square_1x1)
                {
                    Application.Instance.PlaySoundOnce(AudioEvents.ui_building_select_large_buildings);
                    return;
                }
                if (mdbuilding.IsResourceGlobalStorageBuilding() || mdbuilding.IsResourceProductionBuilding())
                {
                    Application.Instance.PlaySoundOnce(AudioEvents.ui_building_select_economy);
                    return;
                }
                if (mdbuilding.IsNeutTerrainMud())
                {
                    Application.Instance.PlaySoundOnce(AudioEvents.ui_building_select_environment);
                    return;
                }
                Application.Instance.PlaySoundOnce(AudioEvents.ui_building_select_other);
                return;
            }
            else
            {
                switch (_selectedEntity.Type)
                {
                    // A building entity without metadata is treated as a large building.
                    case EEntityType.Building:
                        Application.Instance.PlaySoundOnce(AudioEvents.ui_building_select_large_buildings);
                        return;
                    case EEntityType.SpawnHatch:
                        Application.Instance.PlaySoundOnce(AudioEvents.ui_building_select_military);
                        return;
                    default:
                        Application.Instance.PlaySoundOnce(AudioEvents.ui_building_select_other);
                        return;
                }
            }
        }

        /// <summary>
        /// Drops both static caches. ResetStaticData recreates only the superweapon dictionary and
        /// leaves s_ResourceSet null.
        /// </summary>
        public static void ReleaseStaticData()
        {
            s_ResourceSet = null;
            m_SuperWeaponLastIncomingLaunchedStep = null;
        }

        public static void ResetStaticData()
        {
            m_SuperWeaponLastIncomingLaunchedStep = new Dictionary<long, long>();
        }

        /// <summary>
        /// These attributes stop the JIT from inlining or optimizing the method, so each call is a
        /// real call that increments VersionManager.ResetCounter.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public static void IncrementResetCounter()
        {
            VersionManager.ResetCounter++;
        }

        /// <summary>
        /// Holds one world highlight: where it appears, which effect it uses, its highlight type
        /// and whether a distance marker is created.
        /// </summary>
        private struct CachedAvmHighlight
        {
            public SyraLin.Math.Vector3 PositionWorld;
            public string EffectPath;
            public MDGuidedAchievementHighlightWorldElement.EWorldElementHighlightType HighlightType;
            public bool CreateDistanceMarker;

            /// <summary>
            /// Equality compares position, effect path and highlight type, but not
            /// CreateDistanceMarker. The compared instance's EffectPath is dereferenced, so it must
            /// be non-null.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj is CachedAvmHighlight)
                {
                    CachedAvmHighlight other = (CachedAvmHighlight)obj;
                    return other.PositionWorld.Equals(PositionWorld) && other.EffectPath.Equals(EffectPath) && other.HighlightType.Equals(HighlightType);
                }
                return false;
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }
    }
}
