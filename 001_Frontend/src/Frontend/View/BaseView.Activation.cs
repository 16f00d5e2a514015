/*
 * Switches the base view on and off and routes each activation to the loader for the kind of base
 * being shown. Activate reads a BaseViewParameter and decides whether the shown base changed. It
 * then clears the placed objects if needed and branches to the own-base, player-base or NPC-base
 * path. Remote bases first ask the game-state channel to ensure unit data, then create a tracker
 * whose active callback runs OnBaseDataLoaded; the own base calls OnBaseDataLoaded directly. The
 * ...Finished methods center the camera, and for the own base they also show building indicators
 * and subscribe to player and upgrade events. Deactivate and FullClean undo those subscriptions,
 * cancel pending commands, close the UI and pause the timer; FullClean also forgets the current
 * base so the next activation reloads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Frontend.Achievements;
using Frontend.Achievements.StepConditions;
using Frontend.Data;
using Frontend.DataExtensions;
using Frontend.Sound;
using Frontend.View.Base;
using Frontend.View.Base.ViewModes;
using Frontend.View.Base.VisEntities;
using GameState;
using GameStateServer;
using GameStaticData;
using SyraLin.Base;
using SyraLin.Draw;
using SyraLin.Input;
using SyraLin.Math;
using SyraLin.Network;
using SimulationShared;
using SimulationShared.Combat;

using IBuilding = GameState.IBuilding;
using BaseExtensions = Frontend.DataExtensions.BaseExtensions;

namespace Frontend.View
{
    using IBase = GameState.IBase;
    public partial class BaseView : ViewEx<ViewMode<EModeType, BaseView>, EModeType, BaseView>, IAchievementDataProviderCurrentViewMode, IAchievementDataProviderBaseCurrentSelection, IAchievementDataProviderCombatPointsState, IAchievementDataProviderBaseResearchState, IAchievementDataProviderBaseFuelRodCount, IAchievementDataProviderBaseFuelRodUseCount, IAchievementDataProviderPlayerHasResources, IAchievementDataProviderPlayerHasItem
    {
        /// <summary>
        /// Warms the resource cache for a building's UI mesh at a given level. A level of 0 means
        /// the HQ level of the own player's main base. For example, a building with 3 asset sets
        /// gets 3 GetMeshUI lookups, each loading a mesh and, when named, a skeleton and an effect
        /// set.
        /// </summary>
        public void PreloadBuildingUIMesh(int id, int level = 0)
        {
            // Because 0 is the marker for "use HQ level", level 0 itself can never be requested
            // explicitly.
            if (level == 0)
            {
                level = PlayerExtensions.GetMainBase(DataManager.OwnPlayer).PlayerHqLevel;
            }

            MDBuilding buildingData = MDMain.Instance.Buildings.GetById(id);
            // Max(1, …) makes a building with no asset sets still get one pass, with assetSet 0.
            int assetSetCount = System.Math.Max(1, buildingData.Visuals.AssetSets.Count);
            for (int assetSet = 0; assetSet < assetSetCount; assetSet++)
            {
                MDMeshInfo meshInfo = buildingData.GetMeshUI(level, AssetType, EMeshState.Default, assetSet);
                // An asset set with no UI mesh for this level is skipped rather than stopping the
                // loop.
                if (meshInfo == null)
                    continue;

                // Only the mesh load is tied to s_ResourceSet, whose Active flag Activate and
                // Deactivate toggle; the animation and effect-set loads below are not given the
                // set.
                Application.Instance.ResManager.LoadMesh("DATA:" + meshInfo.FileName, OnBuildingUIMeshLoaded, null, s_ResourceSet);
                if (!string.IsNullOrEmpty(meshInfo.SkeletonFileName))
                {
                    Application.Instance.ResManager.LoadAnimation("DATA:" + meshInfo.SkeletonFileName, OnBuildingUIAnimationLoaded, null);
                }
                if (!string.IsNullOrEmpty(meshInfo.EffectSet))
                {
                    Application.Instance.ResManager.LoadEffectSet("DATA:" + meshInfo.EffectSet, OnBuildingUIEffectSetLoaded, null);
                }
            }
        }

        /// <summary>
        /// Unit counterpart of PreloadBuildingUIMesh. It looks the unit up by its EUnitType key
        /// instead of an id, and otherwise runs the same level fallback, asset-set loop and
        /// optional skeleton and effect loads.
        /// </summary>
        public void PreloadUnitUIMesh(EUnitType type, int level = 0)
        {
            if (level == 0)
            {
                level = PlayerExtensions.GetMainBase(DataManager.OwnPlayer).PlayerHqLevel;
            }

            MDUnit unitData = MDMain.Instance.Units.GetByKey(type);
            int assetSetCount = System.Math.Max(1, unitData.Visuals.AssetSets.Count);
            for (int assetSet = 0; assetSet < assetSetCount; assetSet++)
            {
                MDMeshInfo meshInfo = unitData.GetMeshUI(level, AssetType, EMeshState.Default, assetSet);
                if (meshInfo == null)
                    continue;

                Application.Instance.ResManager.LoadMesh("DATA:" + meshInfo.FileName, OnUnitUIMeshLoaded, null, s_ResourceSet);
                if (!string.IsNullOrEmpty(meshInfo.SkeletonFileName))
                {
                    Application.Instance.ResManager.LoadAnimation("DATA:" + meshInfo.SkeletonFileName, OnUnitUIAnimationLoaded, null);
                }
                if (!string.IsNullOrEmpty(meshInfo.EffectSet))
                {
                    Application.Instance.ResManager.LoadEffectSet("DATA:" + meshInfo.EffectSet, OnUnitUIEffectSetLoaded, null);
                }
            }
        }

        // The UI preloads only warm the resource cache (as LoadUIMeshs does); the windows that
        // show a mesh load it again by path, so the loaded data is not kept here.
        private static void OnBuildingUIMeshLoaded(IMesh _mesh, object _context) { }
        private static void OnBuildingUIAnimationLoaded(SyraLin.Skeletalanimation.AnimationData _data, object _context) { }
        private static void OnBuildingUIEffectSetLoaded(SyraLin.Draw.FX.EffectSetData _data, object _context) { }
        private static void OnUnitUIMeshLoaded(IMesh _mesh, object _context) { }
        private static void OnUnitUIAnimationLoaded(SyraLin.Skeletalanimation.AnimationData _data, object _context) { }
        private static void OnUnitUIEffectSetLoaded(SyraLin.Draw.FX.EffectSetData _data, object _context) { }

        /// <summary>
        /// PostFX takes precedence over shadows: with both enabled, ForwardPostFX is returned and
        /// ForwardShadow is never chosen.
        /// </summary>
        public override RenderMode RenderMode
        {
            get
            {
                if (PostFX)
                    return RenderMode.ForwardPostFX;
                if (ShowShadows)
                    return RenderMode.ForwardShadow;
                return RenderMode.Forward;
            }
        }

        /// <summary>
        /// Full teardown of the view's base state, stronger than Deactivate. It also drops the
        /// tracker, resets CurrentBaseId to -1, clears the placed base objects and nulls m_Base and
        /// m_NpcBase. It does not call base.Deactivate, m_VisEnvironment.Deactivate or toggle
        /// s_ResourceSet. After it runs, the next Activate sees CurrentBaseId differ from any real
        /// base id and so reloads the base.
        /// </summary>
        public void FullClean()
        {
            // The base change handlers are removed before m_Base and m_NpcBase are nulled at the
            // end, so the old base objects no longer call back into this view.
            if (m_Base != null)
            {
                m_Base.OnChange -= OnBaseChanged;
            }
            if (m_NpcBase != null)
            {
                m_NpcBase.OnChange -= OnBaseChanged;
            }

            // Disabling and nulling the tracker makes ActivatePlayerBase and ActivateNPC create a
            // fresh one on the next visit.
            if (m_BaseTracker != null)
            {
                m_BaseTracker.Disable(false);
                m_BaseTracker = null;
            }

            // Each pending server command is cancelled and its field nulled, so a later Deactivate
            // finds nothing left to cancel.
            if (m_CommandGetPlayersState!=null)
            {
                m_CommandGetPlayersState.Cancel();
                m_CommandGetPlayersState = null;
            }

            if (m_CommandGetSupportInfo != null)
            {
                m_CommandGetSupportInfo.Cancel();
                m_CommandGetSupportInfo = null;
            }

            if (m_CommandGetTargetInfo != null)
            {
                m_CommandGetTargetInfo.Cancel();
                m_CommandGetTargetInfo = null;
            }

            if (m_CommandBaseEnsureUnitData != null)
            {
                m_CommandBaseEnsureUnitData.Cancel();
                m_CommandBaseEnsureUnitData = null;
            }

            // -1 and None act as "no base shown" values; they also make m_bBaseChanged true on the
            // next Activate.
            CurrentBaseId = -1;
            CurrentBaseType = CombatSetup.ETargetType.None;
            m_iPlayerAllianceId = -1;

            if (DataManager.OwnPlayer != null)
            {
                DataManager.OwnPlayer.OnChange -= OnPlayerChanged;
            
                DataExtensions.BaseExtensions.BuildingUpgradeStarted -= OnBuildingUpgraded;
                DataExtensions.BaseExtensions.BuildingUpgradeTechLevelUp -= OnBuildingUpgradeTechLevelUp;
                DataExtensions.BaseExtensions.LevelUpgradeStarted -= OnLevelUpgradeStarted;
                DataExtensions.BaseExtensions.LevelUpgradeTechLevelUp -= OnLevelUpgradeTechLevelUp;
            }

            // A CreateBuilding mode additionally owns the confirmation context window, so that
            // window is closed and the mode disposed along with the cancel.
            if (ViewMode != null)
            {
                ViewMode.Cancel();

                if (ViewMode.Type == EModeType.CreateBuilding)
                {
                    Application.Instance.MainUI.CloseConfirmationContextWindow();
                    ViewMode.Dispose();
                }
            }

            // Buildings still being dragged are returned with CancelMove before the view modes and
            // base objects are cleared.
            foreach (VisBuilding eachBuilding in m_PlacedBuildings.Where(p => p.IsBeingMoved))
            {
                eachBuilding.CancelMove();
            }
            ClearViewEffects();
            ClearViewModes();

            SelectedEntity = null;
            SelectedEntityChanged -= OnSelectedEntityChanged;
            ClearBaseObjects();

            UI.CloseAll();
            UI.Deactivate();

            m_bShowBaseUIElements = false;

            m_Timer.Pause();

            Camera.ClearDrivers();

           
            // The superweapon launch steps are kept per base, so they are dropped together with
            // the base references.
            m_SuperWeaponLastIncomingLaunchedStep.Clear();
            m_Base = null;
            m_NpcBase = null;
        }

        /// <summary>
        /// Shows a base described by _parameter, which must be a BaseViewParameter: the `as` cast
        /// yields null otherwise, and the next fields read from it would then throw. The resource
        /// set and environment are activated before base.Activate, and the timer is resumed last.
        /// </summary>
        public override void Activate(ViewParameter _parameter)
        {
            s_ResourceSet.Active = true;
            m_VisEnvironment.Activate();

            base.Activate(_parameter);

            BaseViewParameter viewParameter = _parameter as BaseViewParameter;

            AchievementController.Instance.IgnoreUIUpdates = false;
            ClearViewModes();

            // The base counts as changed when the id differs or ForceClearBase is set. For
            // example, current id 42 with parameter id 42 and no force gives false, so the
            // existing objects and tracker are reused.
            m_bBaseChanged = CurrentBaseId != viewParameter.BaseId || viewParameter.ForceClearBase;

            CurrentBaseId = viewParameter.BaseId;
            CurrentBaseType = viewParameter.TargetType;
            // Seeding with the base id gives the same random sequence each time the same base is
            // activated; the id is cast to int for the seed.
            m_RND = new Random((int)CurrentBaseId);

            Mode = viewParameter.Mode;

            m_bShowBaseUIElements = true;
            // On a base change, the alliance id is reset and the old base's change handlers are
            // removed. The UI is deactivated here and reactivated near the end of this method.
            if (m_bBaseChanged)
            {
                m_iPlayerAllianceId = -1;
                if (m_Base != null)
                {
                    m_Base.OnChange -= OnBaseChanged;
                }
                if (m_NpcBase != null)
                {
                    m_NpcBase.OnChange -= OnBaseChanged;
                }
                UI.Deactivate();
            }
            switch(viewParameter.Mode)
            {
                case EBaseViewMode.OwnBase:
                    // OwnBase mode does anything only when the id is the own main base; with any
                    // other id the switch loads nothing, but the rest of Activate still runs.
                    if (DataManager.OwnPlayer.MainBase == viewParameter.BaseId)
                    {
                        if (m_bBaseChanged)
                        {
                            ClearBaseObjects();
                        }
                        ActivateOwnBase(m_bBaseChanged);
                    }
                    break;
                case EBaseViewMode.VisitBase:
                case EBaseViewMode.Scout:
                    {
                        switch (viewParameter.TargetType)
                        {
                            case CombatSetup.ETargetType.PlayerBase:
                                // A player base is always treated as changed, so its objects are
                                // cleared and reloaded even on a revisit with the same id. If the
                                // id is the own main base, the objects are cleared but
                                // ActivatePlayerBase is not called.
                                m_bBaseChanged = true;
                                ClearBaseObjects();

                                if (DataManager.OwnPlayer.MainBase != viewParameter.BaseId)
                                {
                                    ActivatePlayerBase(m_bBaseChanged);
                                }

                                break;
                            // NPC bases keep their objects and tracker when the id is unchanged.
                            case CombatSetup.ETargetType.NPCBase:
                                if (m_bBaseChanged)
                                {
                                    ClearBaseObjects();
                                }
                                ActivateNPC(m_bBaseChanged);
                                break;
                        }
                    }
                    break;
            }

            // Removing the handler before adding it keeps a repeated Activate from subscribing it
            // twice; ActivateOwnBaseFinished uses the same pattern.
            SelectedEntityChanged -= OnSelectedEntityChanged;
            SelectedEntityChanged += OnSelectedEntityChanged;


            // This handler is added without a prior removal, and of the methods here only
            // Deactivate removes it, so each Activate needs a Deactivate before the next Activate
            // to avoid a second subscription.
            AchievementController.Instance.CurrentAchievementChanged += OnCurrentAchievementChanged;

            Application.Instance.MainUI.Activate();
            UI.Activate();

            if (Application.Instance.MusicHandler != null)
                Application.Instance.MusicHandler.ViewType = BackgroundMusicHandler.EViewType.Base;

            // The zoom handler is run directly after the reset, so zoom-dependent state matches
            // the default zoom.
            Camera.SetDefaultZoom();
            OnCameraZoomFactorChanged();

            // The timer is paused again by Deactivate and FullClean.
            m_Timer.Resume();
        }

        /// <summary>
        /// The own base needs no ensure request to the server: it pushes the Select mode, loads the
        /// base data at once and then refreshes the achievement state.
        /// </summary>
        private void ActivateOwnBase(bool _bBaseChanged)
        {
            PushViewMode(new Select());
            OnBaseDataLoaded();
            OnCurrentAchievementChanged();

        }

        /// <summary>
        /// Finishes the own-base load. The old-version path only shows the placed buildings.
        /// Otherwise it caches the fuel rod state, puts resource, construction and fuel rod
        /// indicators on each building, runs the upgrade, level-up and incoming-attack checks,
        /// centers the camera and subscribes to player and upgrade events.
        /// </summary>
        private void ActivateOwnBaseFinished()
        {
            if (Version.UseOldVersion)
            {
                ShowPlacedBuildings();
                return;
            }

            int fuelRodUseCountNextUpdate;
            // The next-update value from the out parameter is not used; the use count is cast to
            // int.
            m_iCurrentFuelRodUseCount = (int)m_Base.GetCurrentFuelRodUseCount(out fuelRodUseCountNextUpdate);
            m_iFuelRodActiveSlot = m_Base.FuelRodActiveSlot;
            int iFuelRodSlotAmount = m_Base.GetAmountFuelRodSlots(false);

            foreach (VisBuilding eachVisBuilding in PlacedBuildings)
            {
                eachVisBuilding.CheckSparklingNew();

                if (eachVisBuilding.BuildingObject.IsResourceBuilding())
                {
                    UI.ShowBuildingCollectResourceIcon(eachVisBuilding);
                }
                // A BuildStartStep of -1 is read as "no construction running"; any other value
                // shows the progress bar.
                if (eachVisBuilding.BuildingObject.BuildStartStep != -1)
                {
                    UI.ShowBuildingConstructionProgressBar(eachVisBuilding);
                }
                // A nuclear plant holding a resource amount gets the fuel rod button, shown only
                // when uses remain and it is not under construction. For example, a use count of 2
                // with BuildStartStep -1 gives a visible button; the same count with
                // BuildStartStep 500 hides it.
                if (eachVisBuilding.BuildingObject.IsNuclearPowerPlant() && eachVisBuilding.BuildingObject.ResourceAmount > 0.0d)
                {
                    bool bUnderConstruction = eachVisBuilding.BuildingObject.BuildStartStep != -1;
                    UI.SetFuelRodUseAvailableButtonVisible(eachVisBuilding, m_iCurrentFuelRodUseCount > 0 && !bUnderConstruction, iFuelRodSlotAmount);

                    UI.ShowBuildingCollectResourceIcon(eachVisBuilding);
                }
            }

            CheckUpgradesAvailable();
            CheckUnitLevelUpSparklingNew();
            CheckIncomingAttacksPlayerBase();

            int avgX = 0;
            int avgY = 0;

            // The camera aims at the mean building grid position, truncated to int. For example,
            // buildings at X 10 and 21 give avgX = (int)15.5 = 15. With no buildings it uses the
            // middle of the base area instead.
            if (m_PlacedBuildings.Count > 0)
            {
                avgX = (int)m_PlacedBuildings.Average(p => p.BaseBuildingPosition.X);
                avgY = (int)m_PlacedBuildings.Average(p => p.BaseBuildingPosition.Y);
            }
            else
            {
                avgX = (int)m_VisEnvironment.AreaBase.Width / 2;
                avgY = (int)m_VisEnvironment.AreaBase.Height / 2;
            }

            // Grid Y is passed negated, matching the sign CenterViewOnGridPosition expects for the
            // vertical axis.
            CenterViewOnGridPosition(avgX, -avgY);

            DataManager.OwnPlayer.OnChange -= OnPlayerChanged;
            DataManager.OwnPlayer.OnChange += OnPlayerChanged;

            DataExtensions.BaseExtensions.BuildingUpgradeStarted -= OnBuildingUpgraded;
            DataExtensions.BaseExtensions.BuildingUpgradeStarted += OnBuildingUpgraded;
            DataExtensions.BaseExtensions.BuildingUpgradeTechLevelUp -= OnBuildingUpgradeTechLevelUp;
            DataExtensions.BaseExtensions.BuildingUpgradeTechLevelUp += OnBuildingUpgradeTechLevelUp;

            DataExtensions.BaseExtensions.LevelUpgradeTechLevelUp -= OnLevelUpgradeTechLevelUp;
            DataExtensions.BaseExtensions.LevelUpgradeTechLevelUp += OnLevelUpgradeTechLevelUp;

            DataExtensions.BaseExtensions.LevelUpgradeStarted -= OnLevelUpgradeStarted;
            DataExtensions.BaseExtensions.LevelUpgradeStarted += OnLevelUpgradeStarted;

            SupportInfoChanged -= OnSupportInfoChanged;
            SupportInfoChanged += OnSupportInfoChanged;
        }

        /// <summary>
        /// Loads another player's base. It removes the own-base indicators and pushes
        /// SelectScoutBase. On a base change, or when there is no tracker, it disables the old
        /// tracker and sends an ensure-unit-data request through GameStateCommand, whose first
        /// callback begins the request and whose second ends it.
        /// </summary>
        private void ActivatePlayerBase(bool _bBaseChanged)
        {
            UI.CloseBuildingConstructionProgressBar(null);
            UI.CloseAllBuildingCollectResourceIcons();
            PushViewMode(new SelectScoutBase());

            if (m_BaseTracker == null || _bBaseChanged)
            {
                if (m_BaseTracker != null)
                {
                    m_BaseTracker.Disable(false);
                }

                DataManager.GameStateCommand((ss) =>
                {
                    // The command is stored so that Deactivate or FullClean can cancel it while it
                    // is pending.
                    m_CommandBaseEnsureUnitData = DataManager.GameStateChannel.BeginBaseEnsureUnitData(CurrentBaseId, 1, ss);
                },
                (ss) =>
                {
                    SimulationShared.ESimulationErrorCode eSubsystemEventCode = (SimulationShared.ESimulationErrorCode)DataManager.GameStateChannel.EndBaseEnsureUnitData(ss);
                    if (eSubsystemEventCode == SimulationShared.ESimulationErrorCode.Success)
                    {
                        // The tracker calls back with an active flag, and only an active tracker
                        // triggers OnBaseDataLoaded.
                        m_BaseTracker = Tracker.CreateBasesTracker(CurrentBaseId, (bool active) => {
                            if (active)
                                OnBaseDataLoaded();
                        }, false);
                    }
                    else
                    {
                        // Any result other than Success leaves the base view for the region view.
                        Application.Instance.SwitchToView(EViewType.Region);
                    }
                    // The field is cleared on both success and failure, because the request has
                    // ended either way.
                    m_CommandBaseEnsureUnitData = null;
                }
                );
            }
            else
            {
                //"Bases are often already ensured so go directly when not changed
                OnBaseDataLoaded();
            }
        }

        /// <summary>
        /// Centers horizontally on the base area and vertically on the largest building Y. This
        /// expects at least one placed building, since Max throws on an empty sequence.
        /// </summary>
        private void ActivatePlayerBaseFinished()
        {
            CheckIncomingAttacksPlayerBase();

            int avgX = (int)m_VisEnvironment.AreaBase.Center.X;
            int avgY = m_PlacedBuildings.Max(p => p.BaseBuildingPosition.Y);

            CenterViewOnGridPosition(avgX, -avgY);
        }

        /// <summary>
        /// NPC counterpart of ActivatePlayerBase. The old-version path hands straight to
        /// InitiateBaseViewLoad. Otherwise it behaves like the player path, except that it also
        /// cancels a pending ensure request before sending a new one.
        /// </summary>
        private void ActivateNPC(bool _bBaseChanged)
        {
            if (Version.UseOldVersion)
            {
                InitiateBaseViewLoad(_bBaseChanged);
                return;
            }

            UI.CloseBuildingConstructionProgressBar(null);
            UI.CloseAllBuildingCollectResourceIcons();
            PushViewMode(new SelectScoutBase());

            if (m_BaseTracker == null || _bBaseChanged)
            {
                if (m_BaseTracker != null)
                {
                    m_BaseTracker.Disable(false);
                }
                // Cancelling first means the field is not overwritten while an earlier request is
                // still outstanding.
                if (m_CommandBaseEnsureUnitData != null)
                {
                    m_CommandBaseEnsureUnitData.Cancel();
                    m_CommandBaseEnsureUnitData = null;
                }

                DataManager.GameStateCommand((ss) =>
                {
                    m_CommandBaseEnsureUnitData = DataManager.GameStateChannel.BeginBaseEnsureUnitData(CurrentBaseId, 1, ss);
                },
                (ss) =>
                {
                    SimulationShared.ESimulationErrorCode eSubsystemEventCode = (SimulationShared.ESimulationErrorCode)DataManager.GameStateChannel.EndBaseEnsureUnitData(ss);
                    if (eSubsystemEventCode == SimulationShared.ESimulationErrorCode.Success)
                    {
                        m_BaseTracker = Tracker.CreateBasesTracker(CurrentBaseId, (bool active) =>
                        {
                            if (active)
                                OnBaseDataLoaded();
                        }, false);
                    }
                    else
                    {
                        Application.Instance.SwitchToView(EViewType.Region);
                    }
                    m_CommandBaseEnsureUnitData = null;
                }
                );
            }
            else
            {
                //"Bases are often already ensured so go directly when not changed
                OnBaseDataLoaded();
            }
        }

        /// <summary>
        /// Uses the same centering rule as ActivatePlayerBaseFinished, including its need for at
        /// least one placed building.
        /// </summary>
        private void ActivateNPCFinished()
        {
            int avgX = (int)m_VisEnvironment.AreaBase.Center.X;
            int avgY = m_PlacedBuildings.Max(p => p.BaseBuildingPosition.Y);
            CenterViewOnGridPosition(avgX, -avgY);
        }

        /// <summary>
        /// Raised when the base view has been deactivated.
        /// </summary>
        public event Changed Deactivated;

        /// <summary>
        /// Reverse of Activate. Unlike FullClean it keeps CurrentBaseId, m_Base, m_NpcBase, the
        /// tracker and the placed objects, so reactivating the same base without ForceClearBase
        /// reuses them. The Deactivated event is raised only after base.Deactivate has run.
        /// </summary>
        public override void Deactivate()
        {
            s_ResourceSet.Active = false;
            m_VisEnvironment.Deactivate();

            if (DataManager.OwnPlayer != null)
            {
                DataManager.OwnPlayer.OnChange -= OnPlayerChanged;
    
                DataExtensions.BaseExtensions.BuildingUpgradeStarted -= OnBuildingUpgraded;
                DataExtensions.BaseExtensions.BuildingUpgradeTechLevelUp -= OnBuildingUpgradeTechLevelUp;
                DataExtensions.BaseExtensions.LevelUpgradeStarted -= OnLevelUpgradeStarted;
                DataExtensions.BaseExtensions.LevelUpgradeTechLevelUp -= OnLevelUpgradeTechLevelUp;
            }

            if (m_Base != null)
            {
                m_Base.OnChange -= OnBaseChanged;
            }
            if (m_NpcBase != null)
            {
                m_NpcBase.OnChange -= OnBaseChanged;
            }

            // NPC loot data is emptied on every deactivation, so it does not carry over into the
            // next visit.
            if (m_NpcLootData != null)
            {
                m_NpcLootData.Clear();
            }


            // ViewMode is used here without a null check, so a view mode must be set when
            // Deactivate runs.
            ViewMode.Cancel();

            if (ViewMode.Type == EModeType.CreateBuilding)
            {
                Application.Instance.MainUI.CloseConfirmationContextWindow();
                ViewMode.Dispose();
            }

            foreach (VisBuilding eachBuilding in m_PlacedBuildings.Where(p => p.IsBeingMoved))
            {
                eachBuilding.CancelMove();
            }
            ClearViewEffects();

            AchievementController.Instance.CurrentAchievementChanged -= OnCurrentAchievementChanged;

            SupportInfoChanged -= OnSupportInfoChanged;

            m_bShowBaseUIElements = false;

            UI.ClearGuideDistanceMarkers();

            // Each guided achievement effect is disposed before the dictionary is cleared, so the
            // visuals are released and not just dropped from the map.
            if (m_dGuidedAchievementEffects != null)
            {
                foreach (KeyValuePair<Vector3, VisEffect> pair in m_dGuidedAchievementEffects)
                {
                    pair.Value.Dispose();
                }
                m_dGuidedAchievementEffects.Clear();
            }

            if (m_dCurrentHighlights != null)
            {
                m_dCurrentHighlights.Clear();
            }

            UI.CloseAll();
            UI.Deactivate();

            // The main window's backdrop ratio is reset to 0, and the camera's TopBorderRatio is
            // likewise reset to 0 below.
            if (Application.Instance.MainUI.MainWindow != null)
            {
                Application.Instance.MainUI.MainWindow.SetBackdropRatio(0.0f);
            }
            SelectedEntity = null;
            SelectedEntityChanged -= OnSelectedEntityChanged;
        
            m_Timer.Pause();
        
            Camera.ClearDrivers();
            Camera.TopBorderRatio = 0;

            if (m_CommandGetPlayersState != null)
            {
                m_CommandGetPlayersState.Cancel();
                m_CommandGetPlayersState = null;
            }
            if (m_CommandGetSupportInfo != null)
            {
                m_CommandGetSupportInfo.Cancel();
                m_CommandGetSupportInfo = null;
            }

            if (m_CommandGetTargetInfo != null)
            {
                m_CommandGetTargetInfo.Cancel();
                m_CommandGetTargetInfo = null;
            }

            // Cancelling the ensure request here keeps its completion from creating a tracker or
            // switching views after the base view is gone.
            if (m_CommandBaseEnsureUnitData != null)
            {
                m_CommandBaseEnsureUnitData.Cancel();
                m_CommandBaseEnsureUnitData = null;
            }

            // The NPC up-to-date flag is reset so its value is not carried into the next
            // activation.
            m_bNPCUpToDate = false;

            base.Deactivate();

            // Raised last, after base.Deactivate, so subscribers see a fully deactivated view.
            if (Deactivated != null)
            {
                Deactivated();
            }
        }

        /// <summary>
        /// Records the UTC time viewing started. For the own base, the "BaseViewOwn" placement is
        /// reset whenever ShowPlacement reports false for it.
        /// </summary>
        public override void BecomeVisible()
        {
            m_StartViewing = DateTime.UtcNow;
            if (IsOwnPlayerBase)
            {
                if (!DataManager.ShowPlacement("BaseViewOwn"))
                {
                    DataManager.ResetPlacement("BaseViewOwn");
                }
            }
        }

        /// <summary>
        /// Subscribed only after the own base finishes loading; it ignores the reason and refreshes
        /// the main window, the level-up and upgrade markers and the current achievement.
        /// </summary>
        private void OnPlayerChanged(ChangeReason reason)
        {
            Application.Instance.MainUI.UpdateMainWindow();
            CheckUnitLevelUpSparklingNew();
            CheckUpgradesAvailable();
            AchievementController.Instance.UpdateCurrentAchievement(false);
        }

        /// <summary>
        /// Shows the information HUD and health ratio for each placed building; the old-version
        /// path uses ShowBuildingInformationHUDs instead. A building with no BuildingObject still
        /// gets its HUD but is skipped by the resource check.
        /// </summary>
        private void ShowBuildingIndicators()
        {
            if (Version.UseOldVersion)
            {
                ShowBuildingInformationHUDs();
                return;
            }

            foreach (VisBuilding eachBuilding in PlacedBuildings)
            {
                UI.ShowBuildingInformationHUD(eachBuilding);
                UI.UpdateBuildingHealthRatio(eachBuilding, (float)eachBuilding.HealthRatio);
                if (eachBuilding.BuildingObject != null && eachBuilding.BuildingObject.IsResourceBuilding())
                {
                    //prevent the constant refresh of claimed resources on remote bases:
                    eachBuilding.IgnoreCollectionCooldown = true;   
                }
            }
        }
    }
}
