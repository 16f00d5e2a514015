/*
 * Manages the overlay windows, progress bars and HUD markers of the base screen, standing between
 * BaseView and the many window objects it creates in its constructor. Callers open and close
 * windows through its methods, which mostly forward to the owned window after checking the view
 * (own base or not, current mode, whether the building context menu is already open).
 * ActivateInternal shows the persistent elements and subscribes to the view's selection event and
 * the static BuildingCollected event; DeactiveInternal closes everything and unsubscribes, so the
 * two must stay paired. Construction progress bars, floating collect texts and guide distance
 * markers are pooled or cached in collections and reused rather than recreated each time. When
 * Version.UseOldVersion is set, preloading, the pop-up check and CloseAll switch to _OldPatch
 * variants, which also cover the offense unit order confirmation window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Frontend.Data;
using Frontend.DataExtensions;
using Frontend.UI.Windows;
using Frontend.UI.Windows.Base;
using Frontend.UI.Windows.Combat;
using Frontend.UI.Windows.Combat.UnitBarWindow;
using Frontend.UI.Windows.Region;
using Frontend.UI.Windows.Shared;
using Frontend.UI.Windows.Shop;
using Frontend.UI.Windows.Support;
using Frontend.View;
using Frontend.View.Base.VisEntities;
using GameState;
using GameStaticData;
using Magma.NUI.Proxy;
using SyraLin.Localization;
using SyraLin.Math;
using SyraLin.Util;
using SimulationShared;
using SimulationShared.Combat;

namespace Frontend.UI {
    /// <summary>
    /// View comes from the generic UI&lt;BaseView&gt; base and is used throughout to decide whether
    /// the player is looking at their own base, another player's base, or a scout or visit mode.
    /// </summary>
    public class BaseUI : UI<BaseView> {
        /// <summary>
        /// The building context menu acts as a gate for several other elements: progress bars, the
        /// fuel rod bar, collect icons and HUDs are not shown while it is open. This keeps them
        /// from overlapping the entity the menu is showing.
        /// </summary>
        private BuildingContextMenuWindow m_BuildingContextMenuWindow;

        protected BuildingInformationWindow m_BuildingInformationWindow;
        private UnitInformationWindow m_UnitInformationWindow;
        protected BuildingInformationScoutWindow m_BuildingInformationScoutWindow;
        protected BuildingCreateConfirmationWindow m_BuildingCreateConfirmationWindow;
        protected BuildingFinishConfirmationWindow m_BuildingFinishConfirmationWindow;
        protected BuildingLevelUpConfirmationWindow m_BuildingLevelUpConfirmationWindow;
        /// <summary>
        /// ResourcesConfirmationWindow is reused for four separate fields, each its own instance,
        /// so a removal, construction-cancel, level-up-cancel and speed-up prompt can each be open
        /// or closed independently.
        /// </summary>
        protected ResourcesConfirmationWindow m_RemoveFinishedOffenseUnitConfirmationWindow;

        /// <summary>
        /// Single controller for per-building HUD elements: collect icons, fuel rod buttons, health
        /// bars, research hints and target markers are all routed through it, keyed by the visual
        /// entity.
        /// </summary>
        protected BaseEntityInformationHUDController m_BaseEntityInformationHUDController;
        /// <summary>
        /// Offense and defense research each have their own progress bar instance, selected by
        /// ELevelUpResearchType in ShowUnitLevelUpProgressBar, CloseUnitLevelUpProgressBar and
        /// GetUnitLevelUpProgressBar.
        /// </summary>
        private UnitLevelUpProgressBar m_OffenseUnitLevelUpProgressBar;
        private UnitLevelUpProgressBar m_DefenseUnitLevelUpProgressBar;

        protected ResourcesConfirmationWindow m_BuildingConstructionCancelWindow;
        private ResourcesConfirmationWindow m_UnitLevelUpCancelWindow;
        private ResourcesConfirmationWindow m_UnitInstantSpeedUpConfirmationWindow;
        private UnitBarScoutWindow m_UnitBarWindow;
        private ResearchUpgradeWindow m_ResearchUpgradeWindowOffense;
        private ResearchUpgradeWindow m_ResearchUpgradeWindowDefense;
        private UnitLevelUpConfirmationWindow m_UnitLevelUpConfirmationWindow;
        private AttackBaseMissingResourcesConfirmationWindow m_AttackBaseMissingResourcesConfirmationWindow;
        private UseFuelRodMenuWindow m_UseFuelRodMenuWindow;

        private BaseShopWindow m_BaseShopWindow;
        private MissingResourceConfirmationWindow m_MissingResourceConfirmationWindow;
        private MissingCurrencyWindow m_MissingCurrencyWindow;

        /// <summary>
        /// Pool of floating collect texts; entries are never removed, only reused when they are
        /// neither open nor closing, so the list grows to the largest number shown at once.
        /// </summary>
        private List<BuildingCollectResourceFloatingTextWindow> m_lCollectResourceFloatingTextWindows;
        private LootOverviewWindow<BaseUI> m_LootOverviewWindow;
        private CombatInfoWindow<BaseUI> m_CombatInfoWindow;
        private BuildingLevelUpWindow m_BuildingLevelUpWindow;
        private FuelRodBurnProgressBar m_FuelRodBurnProgressBar;
        private FuelRodBurnFinishConfirmationWindow m_FuelRodBurnFinishConfirmationWindow;
        private BaseExpansionTransitionWindow m_BaseExpansionTransitionWindow;
        private SupportMenuWindow m_SupportMenuWindow;
        private SupporterListWindow m_SupporterListWindow;
        private ScrapSupportConfirmationWindow m_ScrapSupportConfirmationWindow;
        /// <summary>
        /// Unit category whose preferred-target markers are currently shown; None means no markers.
        /// Only written by the CurrentShownPreferedTarget setter.
        /// </summary>
        private EUnitCategory m_eCurrentShownPreferedTarget = EUnitCategory.None;
        /// <summary>
        /// Guide markers placed at world positions, keyed by exact Vector3 equality, so two
        /// positions that differ by any amount get separate windows.
        /// </summary>
        private Dictionary<Vector3, DistanceMarkerWindow<BaseUI, BaseView>> m_GuideDistanceMarkerWindows;
        /// <summary>
        /// Guide markers placed on screen, keyed by an integer built from an achievement and step
        /// in OpenOrCreateGuideUIDistanceMarker.
        /// </summary>
        private Dictionary<int, DistanceMarkerWindow<BaseUI, BaseView>> m_GuideUIDistanceMarkerWindows;

        /// <summary>
        /// Pool of construction progress bars, one bar bound to one building at a time; see the
        /// nested class at the end of this type.
        /// </summary>
        private BuildingConstructionProgressBarPool m_BuildingConstructionProgressBarPool;

        private DefBoostEntityMarkers m_DefBoostEntityMarkers;
        /// <summary>
        /// Used only by the _OldPatch methods, which add it to preloading, the pop-up check and
        /// CloseAll.
        /// </summary>
        protected OrderOffenseUnitConfirmationWindow m_OrderOffenseUnitConfirmationWindow;

        /// <summary>
        /// Creates every window up front with this instance, so the Open and Close calls below
        /// never meet a null field. Collections for pooled and cached windows start empty and fill
        /// on demand.
        /// </summary>
        public BaseUI(BaseView _view)
            : base(_view) {
            m_BuildingContextMenuWindow = new BuildingContextMenuWindow(this);
            m_BuildingInformationWindow = new BuildingInformationWindow(this);
            m_UnitInformationWindow = new UnitInformationWindow(this);
            m_BuildingInformationScoutWindow = new BuildingInformationScoutWindow(this);
            m_BuildingCreateConfirmationWindow = new BuildingCreateConfirmationWindow(this);
            m_BuildingFinishConfirmationWindow = new BuildingFinishConfirmationWindow(this);
            m_BuildingLevelUpConfirmationWindow = new BuildingLevelUpConfirmationWindow(this);
            m_RemoveFinishedOffenseUnitConfirmationWindow = new ResourcesConfirmationWindow(this);
            m_BaseEntityInformationHUDController = new BaseEntityInformationHUDController(this);
            // The two progress bars and the two research windows are told apart by the research
            // type and a suffix string passed at construction.
            m_OffenseUnitLevelUpProgressBar = new UnitLevelUpProgressBar(this, ELevelUpResearchType.Offense, "_Offense");
            m_DefenseUnitLevelUpProgressBar = new UnitLevelUpProgressBar(this, ELevelUpResearchType.Defense, "_Defense");
            m_BuildingConstructionCancelWindow = new ResourcesConfirmationWindow(this);
            m_UnitLevelUpCancelWindow = new ResourcesConfirmationWindow(this);
            m_UnitInstantSpeedUpConfirmationWindow = new ResourcesConfirmationWindow(this);
            m_UnitBarWindow = new UnitBarScoutWindow(this);
            m_ResearchUpgradeWindowOffense = new ResearchUpgradeWindow(this, ELevelUpResearchType.Offense, "_Offense");
            m_ResearchUpgradeWindowDefense = new ResearchUpgradeWindow(this, ELevelUpResearchType.Defense, "_Defense");
            m_UnitLevelUpConfirmationWindow = new UnitLevelUpConfirmationWindow(this);
            m_AttackBaseMissingResourcesConfirmationWindow = new AttackBaseMissingResourcesConfirmationWindow(this);
            m_UseFuelRodMenuWindow = new UseFuelRodMenuWindow(this);
            m_BaseShopWindow = new BaseShopWindow(this);
            m_MissingResourceConfirmationWindow = new MissingResourceConfirmationWindow(this);
            m_MissingCurrencyWindow = new MissingCurrencyWindow(this);
            m_lCollectResourceFloatingTextWindows = new List<BuildingCollectResourceFloatingTextWindow>();
            m_LootOverviewWindow = new LootOverviewWindow<BaseUI>(this);
            m_CombatInfoWindow = new CombatInfoWindow<BaseUI>(this);
            m_BuildingLevelUpWindow = new BuildingLevelUpWindow(this);
            m_FuelRodBurnProgressBar = new FuelRodBurnProgressBar(this, "");
            m_FuelRodBurnFinishConfirmationWindow = new FuelRodBurnFinishConfirmationWindow(this);
            m_BaseExpansionTransitionWindow = new BaseExpansionTransitionWindow(this);
            m_SupportMenuWindow = new SupportMenuWindow(this);
            m_SupporterListWindow = new SupporterListWindow(this);
            m_ScrapSupportConfirmationWindow = new ScrapSupportConfirmationWindow(this);
            m_GuideDistanceMarkerWindows = new Dictionary<Vector3, DistanceMarkerWindow<BaseUI, BaseView>>();
            m_GuideUIDistanceMarkerWindows = new Dictionary<int, DistanceMarkerWindow<BaseUI, BaseView>>();
            m_BuildingConstructionProgressBarPool = new BuildingConstructionProgressBarPool(this);
            m_DefBoostEntityMarkers = new DefBoostEntityMarkers(this);
            m_OrderOffenseUnitConfirmationWindow = new OrderOffenseUnitConfirmationWindow(this);
            // Subscribed once in the constructor; any mode change on the view closes every window
            // through CloseAll.
            View.ModeChanged += OnViewModeChanged;
        }

        private void OnViewModeChanged() {
            CloseAll();
        }

        /// <summary>
        /// Registers the UI elements of every window and HUD type this class can show with the
        /// tracker. When Version.UseOldVersion is set the _OldPatch list is used instead, which
        /// differs by also registering OrderOffenseUnitConfirmationWindow.
        /// </summary>
        public static void PreloadElements(PreloadTracker _tracker) {
            if (Version.UseOldVersion) {
                PreloadElements_OldPatch(_tracker);
                return;
            }

            BuildingConstructionProgressBar.PreloadElements(_tracker);
            UnitLevelUpProgressBar.PreloadElements(_tracker);
            BuildingContextMenuWindow.PreloadElements(_tracker);
            BuildingInformationWindow.PreloadElements(_tracker);
            UnitInformationWindow.PreloadElements(_tracker);
            BuildingInformationScoutWindow.PreloadElements(_tracker);
            BuildingCreateConfirmationWindow.PreloadElements(_tracker);
            ResourcesConfirmationWindow.PreloadElements(_tracker);
            BuildingFinishConfirmationWindow.PreloadElements(_tracker);
            MessageConfirmationWindow<BaseUI>.PreloadElements(_tracker);
            AttackConfirmationWindow<BaseUI>.PreloadElements(_tracker);
            ResearchUpgradeWindow.PreloadElements(_tracker);
            UnitLevelUpConfirmationWindow.PreloadElements(_tracker);
            UnitBarWindow.PreloadElements(_tracker);
            BuildingCollectResourceFloatingTextWindow.PreloadElements(_tracker);
            MissingCurrencyWindow.PreloadElements(_tracker);
            MissingResourceConfirmationWindow.PreloadElements(_tracker);
            UseFuelRodMenuWindow.PreloadElements(_tracker);
            BuildingLevelUpConfirmationWindow.PreloadElements(_tracker);
            AttackBaseMissingResourcesConfirmationWindow.PreloadElements(_tracker);
            BaseShopWindow.PreloadElements(_tracker);
            LootOverviewWindow<BaseUI>.PreloadElements(_tracker);
            CombatInfoWindow<BaseUI>.PreloadElements(_tracker);
            BuildingLevelUpWindow.PreloadElements(_tracker);
            FuelRodBurnProgressBar.PreloadElements(_tracker);
            FuelRodBurnFinishConfirmationWindow.PreloadElements(_tracker);
            BaseExpansionTransitionWindow.PreloadElements(_tracker);
            SupportMenuWindow.PreloadElements(_tracker);
            SupporterListWindow.PreloadElements(_tracker);
            ScrapSupportConfirmationWindow.PreloadElements(_tracker);
            AchievementDistanceMarkerWindow<BaseUI, BaseView>.PreloadElements(_tracker);
            ScoutSpawnerHUD.PreloadElements(_tracker);
            NuclearPowerPlantHUD.PreloadElements(_tracker);
            ResearchHUD.PreloadElements(_tracker);
            DefaultHUD.PreloadElements(_tracker);
            ResourceProductionHUD.PreloadElements(_tracker);
            DefBoostMarker.PreloadElements(_tracker);
        }

        /// <summary>
        /// Shows progress bars for all buildings under construction, the unit bar (only when
        /// another player's base is viewed) and all entity HUDs, then subscribes to selection
        /// changes and resource collection.
        /// </summary>
        protected override void ActivateInternal() {
            ShowBuildingConstructionProgressBar();

            OpenUnitBarWindow();
            m_BaseEntityInformationHUDController.ShowAll();

            View.SelectedEntityChanged += OnSelectedEntityChanged;
            // BuildingCollected is a static event, so this handler keeps receiving calls from any
            // base until DeactiveInternal removes it; every activation must be matched by a
            // deactivation to avoid a second subscription.
            BaseExtensions.BuildingCollected += OnBuildingCollected;
        }

        /// <summary>
        /// Closes windows first, then disposes guide markers and clears defense boost markers, and
        /// finally unsubscribes the two handlers added in ActivateInternal.
        /// </summary>
        protected override void DeactiveInternal() {
            CloseAll();
            ClearGuideDistanceMarkers();
            m_DefBoostEntityMarkers.Clear();

            View.SelectedEntityChanged -= OnSelectedEntityChanged;
            BaseExtensions.BuildingCollected -= OnBuildingCollected;
        }

        /// <summary>
        /// Reports whether any of the listed modal windows is open. Only these windows count: the
        /// context menu, scout information window, unit bar, progress bars, HUDs, loot, combat info
        /// and level-up windows are not considered, so they do not make this return true.
        /// </summary>
        public bool IsAnyPopUpOpen() {
            if(Version.UseOldVersion) {
                return IsAnyPopUpOpen_OldPatch();
            }

            return m_BuildingInformationWindow.IsOpen ||
                m_BuildingCreateConfirmationWindow.IsOpen ||
                m_RemoveFinishedOffenseUnitConfirmationWindow.IsOpen ||
                m_BuildingFinishConfirmationWindow.IsOpen ||
                m_BuildingLevelUpConfirmationWindow.IsOpen ||
                m_BuildingConstructionCancelWindow.IsOpen ||
                m_MissingCurrencyWindow.IsOpen ||
                m_UseFuelRodMenuWindow.IsOpen ||
                m_BaseShopWindow.IsOpen || 
                m_ResearchUpgradeWindowDefense.IsOpen ||
                m_ResearchUpgradeWindowOffense.IsOpen ||
                m_UnitInformationWindow.IsOpen ||
                m_FuelRodBurnFinishConfirmationWindow.IsOpen ||
                m_SupportMenuWindow.IsOpen ||
                m_SupporterListWindow.IsOpen ||
                m_ScrapSupportConfirmationWindow.IsOpen;
        }

        /// <summary>
        /// Does nothing unless the view shows the player's own base; the same guard applies to the
        /// id-based overload and to OpenUnitInformation.
        /// </summary>
        public void OpenBuildingInformation(VisEntity _visEntity, bool _bShowUpgrade = false) {
            if (View.IsOwnPlayerBase) {
                m_BuildingInformationWindow.Open(_visEntity, _bShowUpgrade);
            }
        }

        public void OpenBuildingInformation(int _iMDBuildingId) {
            if (View.IsOwnPlayerBase) {
                m_BuildingInformationWindow.Open(_iMDBuildingId);
            }
        }
        
        public void OpenUnitInformation(EUpgradeType _eUpgradeType, int _iMDUnitId, UnitInformationWindow.EInformationType _eInformationType) {
            if (View.IsOwnPlayerBase) {
                m_UnitInformationWindow.Open(_eUpgradeType, _iMDUnitId, _eInformationType);
            }
        }

        public void OpenUseFuelRodInformationWindow() {
            m_UseFuelRodMenuWindow.Open();
        }

        public bool BuildingLevelUpWindowHasOpenedFor(int _iMDBuildingId, int _iLevel) {
            return m_BuildingLevelUpWindow.HasOpenedFor(_iMDBuildingId, _iLevel);
        }

        /// <summary>
        /// If the level-up window is already showing, the request is queued through OpenOnClose
        /// instead of replacing the current content. The debug flag is only passed on the
        /// direct-open path.
        /// </summary>
        public void OpenBuildingLevelUpWindow(int _iMDBuildingId, int _iLevel1, int _iLevel2, bool _bIsNewCreated, bool _bDebugVisible = false) {
            if (m_BuildingLevelUpWindow.IsOpen) {
                m_BuildingLevelUpWindow.OpenOnClose(_iMDBuildingId, _iLevel1, _iLevel2, _bIsNewCreated);
            } else {
                m_BuildingLevelUpWindow.Open(_iMDBuildingId, _iLevel1, _iLevel2, _bIsNewCreated, _bDebugVisible);
            }
        }

        public bool IsBuildingLevelUpWindowOpen() {
            return m_BuildingLevelUpWindow.IsOpen;
        }

        /// <summary>
        /// Plain pass-through; the callback, costs and texts go unchanged to the missing-resource
        /// window.
        /// </summary>
        public void OpenMissingResourceConfirmationWindow(
            Action<bool, long> _callback,
            MDCollection<EResourceType, MDResourceAmount> _resourceCosts,
            Dictionary<EResourceType, int> _levels,
            string _titleText, string _bodyText,
            string _gotoShopTitleText, string _gotoShopBodyText)
        {
            m_MissingResourceConfirmationWindow.Open(_callback, _resourceCosts, _levels, _titleText, _bodyText, _gotoShopTitleText, _gotoShopBodyText);
        }

        /// <summary>
        /// Wraps a single requirement in a new collection so both overloads end in the same window
        /// call. A call with only three arguments binds to the overload without the optional
        /// callback further down, because C# prefers the candidate that needs no default
        /// parameters.
        /// </summary>
        public void OpenMissingCurrencyWindow(string _title, string _message, MDResourceAmount _resourceRequirement, Action<bool> _callback = null) {
            MDCollection<EResourceType, MDResourceAmount> costs = new MDCollection<EResourceType, MDResourceAmount>();
            costs.Add(_resourceRequirement);
            OpenMissingCurrencyWindow(_title, _message, costs, _callback);
        }

        public void OpenMissingCurrencyWindow(string _title, string _message, MDCollection<EResourceType, MDResourceAmount> _costs, Action<bool> _callback = null) {
            m_MissingCurrencyWindow.Open(_title, _message, _costs, _callback);
        }

        public void CloseMissingCurrencyWindow() {
            m_MissingCurrencyWindow.Close();
        }

        public void OpenBuildingFinishConfirmationWindow(IBuilding _building, bool _bNewBuildingConstructionWillBeInitiated, Action<bool, long> _callback) {
            m_BuildingFinishConfirmationWindow.Open(_building, _bNewBuildingConstructionWillBeInitiated, _callback);
        }

        public void OpenBuildingFinishConfirmationWindowForLevelUp(IBuilding _building, IBuilding _buildingForLevelUp, bool _bInstantLevelUp, Action<bool, long> _callback) {
            m_BuildingFinishConfirmationWindow.OpenForLevelUp(_building, _buildingForLevelUp, _bInstantLevelUp, _callback);
        }

        public void CloseBuildingFinishConfirmationWindow() {
            m_BuildingFinishConfirmationWindow.Close(false);
        }

        public void CloseUnitLevelUpConfirmationWindow() {
            m_UnitLevelUpConfirmationWindow.Close();
        }

        public void OpenBuildingCreateConfirmationWindow(int _mdBuildingId, Action<bool, long> _callback) {
            m_BuildingCreateConfirmationWindow.Open(_mdBuildingId, _callback);
        }

        public void CloseBuildingCreateConfirmationWindow() {
            m_BuildingCreateConfirmationWindow.Close();
        }

        public void CloseRemoveFinishedOffenseUnitConfirmationWindow() {
            m_RemoveFinishedOffenseUnitConfirmationWindow.Close();
        }

        public void OpenLevelUpConfirmationWindow(LevelUpgradeId _upgradeRequested, ILevelUpgrade _unitLevelUpFinishFirst, ELevelUpResearchType _eLevelUpResearchType) {
            m_UnitLevelUpConfirmationWindow.Open(_upgradeRequested, _unitLevelUpFinishFirst, _eLevelUpResearchType);
        }

        public void OpenLevelUpConfirmationWindow(LevelUpgradeId _upgradeRequested, IBuilding _buildingLevelUpFinishFirst) {
            m_UnitLevelUpConfirmationWindow.Open(_upgradeRequested, _buildingLevelUpFinishFirst);
        }
        
        public void OpenLevelUpConfirmationWindow(LevelUpgradeId _upgradeRequested) {
            m_UnitLevelUpConfirmationWindow.Open(_upgradeRequested);
        }

        public void OpenLevelUpConfirmationWindow(ILevelUpgrade _unitLevelUpInstantFinish, ELevelUpResearchType _eLevelUpResearchType) {
            m_UnitLevelUpConfirmationWindow.Open(_unitLevelUpInstantFinish, _eLevelUpResearchType);
        }

        public void OpenFuelRodBurnFinishConfirmationWindow(Action<bool, long> _callback) {
            m_FuelRodBurnFinishConfirmationWindow.Open(_callback);
        }

        public void CloseFuelRodBurnFinishConfirmationWindow() {
            m_FuelRodBurnFinishConfirmationWindow.Close();
        }

        /// <summary>
        /// Opens the unit bar only when a base other than the player's own is shown and the mode is
        /// not VisitBase; an already open bar is left as is, so repeated calls are harmless.
        /// </summary>
        public void OpenUnitBarWindow() {
            if (!View.IsOwnPlayerBase && View.Mode != EBaseViewMode.VisitBase && !m_UnitBarWindow.IsOpen) {
                m_UnitBarWindow.Open();
            }
        }

        /// <summary>
        /// All defender details are handed straight to the combat info window;
        /// CombatInfoWindowUpdateDefender later refreshes boost and protection values without
        /// reopening it.
        /// </summary>
        public void OpenCombatInfoWindow(long _iDefenderBaseId, string _sPlayerNameDefender, short _iTechLevelDefender, double _fHPBoost, double _fMinBoost, CombatSetup.ETargetType _eTargetType, bool _bProtected, long _iProtectionEndStep, bool _bSuppressProtectionOverlay = false) {
            m_CombatInfoWindow.Open(_iDefenderBaseId, _sPlayerNameDefender, _iTechLevelDefender, _fHPBoost, _fMinBoost, _eTargetType, _bProtected, _iProtectionEndStep, _bSuppressProtectionOverlay);
        }

        public void CombatInfoWindowUpdateDefender(ProxyFactory _factory, double _fHPBoost, double _fMinBoost, bool _bProtected, long _iProtectionEndStep) {
            m_CombatInfoWindow.UpdateDefenderInfo(_factory, _fHPBoost, _fMinBoost, _bProtected, _iProtectionEndStep);
        }

        public void CloseUnitBarWindow() {
            if (m_UnitBarWindow.IsOpen) {
                m_UnitBarWindow.Close();
            }
        }

        /// <summary>
        /// Nothing is shown on foreign bases or when the view hides base UI elements. With no
        /// argument, every placed building whose BuildStartStep is not -1 gets a bar from the pool.
        /// With a building, the bar is skipped when the context menu is open on that same building,
        /// so the menu and the bar do not both show for it.
        /// </summary>
        public void ShowBuildingConstructionProgressBar(VisBuilding _visBuilding = null) {
            if (View.IsOwnPlayerBase && View.ShowBaseUIElements) {
                
                if (_visBuilding == null) {
                    foreach (VisBuilding visBuilding in View.PlacedBuildings.Where(q=>q.BuildingObject.BuildStartStep != -1)) {
                        m_BuildingConstructionProgressBarPool.ShowFor(visBuilding);
                    }
                } else {
                    bool hasOpenAndConstructionContextMenu = true;
                    if (m_BuildingContextMenuWindow.IsOpen) {
                        VisEntity visEntity = m_BuildingContextMenuWindow.VisEntity;
                        if (visEntity != null) {
                            // The context menu's entity is cast to VisBuilding to compare it with
                            // the requested building by reference.
                            VisBuilding visBuilding = (VisBuilding)visEntity;
                            if (visBuilding == _visBuilding) {
                                hasOpenAndConstructionContextMenu = false;
                            }
                        }
                    }

                    if (hasOpenAndConstructionContextMenu) {
                        m_BuildingConstructionProgressBarPool.ShowFor(_visBuilding);
                    }
                }
            }
        }

        /// <summary>
        /// A null argument closes every pooled bar; a building closes only the bar bound to it.
        /// Closed bars stay in the pool for reuse.
        /// </summary>
        public void CloseBuildingConstructionProgressBar(VisBuilding _visBuilding = null) {
            if (_visBuilding == null) {
                m_BuildingConstructionProgressBarPool.CloseAll();
            } else {
                m_BuildingConstructionProgressBarPool.CloseFor(_visBuilding);
            }
        }

        /// <summary>
        /// Closes the bar for the given research type only if it is open; any other enum value
        /// falls through both cases and does nothing.
        /// </summary>
        public void CloseUnitLevelUpProgressBar(ELevelUpResearchType _eUnitLevelUpResearchType) {
            switch (_eUnitLevelUpResearchType) {
                case ELevelUpResearchType.Offense:
                    if (m_OffenseUnitLevelUpProgressBar.IsOpen) {
                        m_OffenseUnitLevelUpProgressBar.Close();
                    }
                    break;
                case ELevelUpResearchType.Defense:
                    if (m_DefenseUnitLevelUpProgressBar.IsOpen) {
                        m_DefenseUnitLevelUpProgressBar.Close();
                    }
                    break;
            }
        }

        /// <summary>
        /// The fuel rod bar is a single shared instance, so a second request while it is open is
        /// ignored, and it is not opened while the context menu is showing.
        /// </summary>
        public void ShowFuelRodBurnProgressBar(VisBuilding _visBuilding) {
            if (!m_FuelRodBurnProgressBar.IsOpen && !m_BuildingContextMenuWindow.IsOpen) {
                m_FuelRodBurnProgressBar.Open(_visBuilding);
            }
        }

        public void CloseFuelRodBurnProgressBar() {
            m_FuelRodBurnProgressBar.Close();
        }

        /// <summary>
        /// Collects all placed buildings plus only those spawners that currently hold a support
        /// unit, then lets the marker set show the boost value over each of them.
        /// </summary>
        public void PlayDefBoostEntityWarning(int _iBoostValue) {
            List<VisEntity> lVisEntity = new List<VisEntity>();
            lVisEntity.AddRange(View.PlacedBuildings);

            foreach (VisSpawner visSpawner in View.PlacedSpawners.Where(s => s.CurrentSupportUnit != null)) {
                lVisEntity.Add(visSpawner);
            }
            m_DefBoostEntityMarkers.ShowMarkers(lVisEntity, _iBoostValue);
        }

        /// <summary>
        /// The collect icon is not shown while the context menu is open;
        /// IsBuildingCollectResourceIconOpen reports the controller's state for a building.
        /// </summary>
        public void ShowBuildingCollectResourceIcon(VisBuilding _visBuilding) {
            if (!m_BuildingContextMenuWindow.IsOpen) {
                m_BaseEntityInformationHUDController.SetCollectResourceVisible(_visBuilding, true);
            }
        }

        /// <summary>
        /// Hiding is always forwarded; showing is forwarded only when neither the fuel rod bar nor
        /// the context menu is open. For example _bVisible true with the bar open does nothing,
        /// while _bVisible false always hides the button.
        /// </summary>
        public void SetFuelRodUseAvailableButtonVisible(VisBuilding _visBuilding, bool _bVisible, int _iFuelRodAmount) {
            if ((_bVisible && !m_FuelRodBurnProgressBar.IsOpen && !m_BuildingContextMenuWindow.IsOpen) || !_bVisible) {
                m_BaseEntityInformationHUDController.SetFuelRodButtonVisible(_visBuilding, _bVisible, _iFuelRodAmount);
            }
        }

        public void CloseAllBuildingCollectResourceIcons() {
            m_BaseEntityInformationHUDController.CloseAll();
        }

        public bool IsBuildingCollectResourceIconOpen(VisBuilding _visBuilding) {
            return m_BaseEntityInformationHUDController.IsCollectResourceVisible(_visBuilding);
        }

        /// <summary>
        /// Force-closes every pooled floating text that is open or mid-close, leaving the windows
        /// in the list for later reuse by OnBuildingCollected.
        /// </summary>
        public void CloseAllBuildingCollectResourceFloatingTextWindows() {
            for (int i = 0; i < m_lCollectResourceFloatingTextWindows.Count; i++) {
                if (m_lCollectResourceFloatingTextWindows[i].IsOpenOrClosing()) {
                    m_lCollectResourceFloatingTextWindows[i].ForceClose();
                }
            }
        }

        /// <summary>
        /// Requires the context menu to be closed and base UI elements to be enabled on the view;
        /// hiding has no such guard.
        /// </summary>
        public void ShowBuildingInformationHUD(VisBuilding _visBuilding) {
            if (!m_BuildingContextMenuWindow.IsOpen && View.ShowBaseUIElements) {
                m_BaseEntityInformationHUDController.Show(_visBuilding);
            }
        }

        public void HideBuildingInformationHUD(VisBuilding _visBuilding) {
            m_BaseEntityInformationHUDController.Hide(_visBuilding);
        }

        public void ClearAllBuildingInformationHUDs() {
            m_BaseEntityInformationHUDController.Clear();
        }

        public void DisposeAllBuildingInformationHUDs() {
            m_BaseEntityInformationHUDController.DisposeAll();
        }

        /// <summary>
        /// Hides the HUD of each placed building one by one through the controller; CloseAll calls
        /// this before DisposeAllBuildingInformationHUDs.
        /// </summary>
        public void HideAllBuildingInformationHUDs() {
            foreach (VisBuilding visBuilding in View.PlacedBuildings) {
                m_BaseEntityInformationHUDController.Hide(visBuilding);
            }
        }

        public void CloseBuildingInformationHUD(VisBuilding _visBuilding) {
            m_BaseEntityInformationHUDController.CloseEntityHUD(_visBuilding);
        }

        public void SetBuildingHealthbarVisible(VisBuilding _visBuilding, bool _bVisible) {
            m_BaseEntityInformationHUDController.SetHealthbarVisible(_visBuilding, _bVisible);
        }

        public void UpdateBuildingHealthRatio(VisBuilding _visBuilding, float _fRatio) {
            m_BaseEntityInformationHUDController.SetHealthRatio(_visBuilding, _fRatio);
        }

        /// <summary>
        /// Asks the controller to re-evaluate both research types, offense first, then defense.
        /// </summary>
        public void CheckResearchUpgradeAvailable() {
            m_BaseEntityInformationHUDController.CheckResearchUpgradeAvailable(ELevelUpResearchType.Offense);
            m_BaseEntityInformationHUDController.CheckResearchUpgradeAvailable(ELevelUpResearchType.Defense);
        }
        
        /// <summary>
        /// Requires the own base and a loaded own player. For each research type the bar is
        /// suppressed while the context menu is open on the matching research building and that
        /// research still has time remaining, because the menu is showing that building. Otherwise
        /// it opens on the research building found by the view, unless there is none, the building
        /// is being moved, or the bar is already open.
        /// </summary>
        public void ShowUnitLevelUpProgressBar(ELevelUpResearchType _eUnitLevelUpResearchType) {
            if (!View.IsOwnPlayerBase) {
                return;
            }

            IPlayer player = DataManager.OwnPlayer;
            if (player == null) {
                return;
            }

            switch (_eUnitLevelUpResearchType) {
                case ELevelUpResearchType.Offense: {
                        bool showOffense = true;
                        if (m_BuildingContextMenuWindow.IsOpen) {
                            VisEntity visEntity = m_BuildingContextMenuWindow.VisEntity;
                            if (visEntity != null && visEntity.Type == EEntityType.Building) {
                                VisBuilding visBuilding = (VisBuilding)visEntity;
                                if (visBuilding.BuildingObject.IsOffenseResearch() && player.GetCurrentResearchRemainingTimeSeconds(ELevelUpResearchType.Offense) > 0) {
                                    showOffense = false;
                                }
                            }
                        }
                        if (showOffense) {
                            VisBuilding visResearchBuilding = View.GetUnitResearchBuilding(_eUnitLevelUpResearchType);
                            if (visResearchBuilding != null && !visResearchBuilding.IsInMoveState && !m_OffenseUnitLevelUpProgressBar.IsOpen) {
                                m_OffenseUnitLevelUpProgressBar.Open(visResearchBuilding);
                            }
                        }

                        break;
                    }
                case ELevelUpResearchType.Defense: {
                        bool showDefense = true;
                        if (m_BuildingContextMenuWindow.IsOpen) {
                            VisEntity visEntity = m_BuildingContextMenuWindow.VisEntity;
                            if (visEntity != null && visEntity.Type == EEntityType.Building) {
                                VisBuilding visBuilding = (VisBuilding)visEntity;
                                if (visBuilding.BuildingObject.IsDefenseResearch() && player.GetCurrentResearchRemainingTimeSeconds(ELevelUpResearchType.Defense) > 0) {
                                    showDefense = false;
                                }
                            }
                        }
                        if (showDefense) {

                            VisBuilding visResearchBuilding = View.GetUnitResearchBuilding(_eUnitLevelUpResearchType);
                            if (visResearchBuilding != null && !visResearchBuilding.IsInMoveState && !m_DefenseUnitLevelUpProgressBar.IsOpen) {
                                m_DefenseUnitLevelUpProgressBar.Open(visResearchBuilding);
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Picks the offense or defense research window only if it is not already open, and opens
        /// it with a callback that runs once the player chooses an upgrade.
        /// </summary>
        public void OpenUnitLevelUpWindow(ELevelUpResearchType _eResearchType) {
            ResearchUpgradeWindow upgradeUnitWindow = null;
            Action<bool, LevelUpgradeId> openUpgradeCallback = null;

            switch (_eResearchType) {
                case ELevelUpResearchType.Offense:
                    if (!m_ResearchUpgradeWindowOffense.IsOpen) {
                        upgradeUnitWindow = m_ResearchUpgradeWindowOffense;
                    }
                    break;
                case ELevelUpResearchType.Defense:
                    if (!m_ResearchUpgradeWindowDefense.IsOpen) {
                        upgradeUnitWindow = m_ResearchUpgradeWindowDefense;
                    }
                    break;
            }

            if (upgradeUnitWindow != null && !upgradeUnitWindow.IsOpen) {
                if (openUpgradeCallback == null) {
                    // Runs when the research window reports a choice; a false result does nothing.
                    // It first works out the next researchable level and its costs, then tries, in
                    // this order: report research already running, report the research building
                    // still under construction, report missing resources, and only if none apply
                    // start the upgrade.
                    openUpgradeCallback = delegate (bool bResult, LevelUpgradeId newUpgrade) {
                        if (bResult) {
                            // Get Base
                            IPlayer rPlayer = DataManager.OwnPlayer;
                            IBase rBase = rPlayer.GetBase(View.CurrentBaseId);

                            // Check Resources, if not enough, open resource confirmation window, otherwise open wait confirmation window
                            MDCollection<EResourceType, MDResourceAmount> rCosts = null;
                            short iLevel = 0;
                            short iSecondLevel = 0;
                            // Units and tactical weapons use different master data tables and
                            // level/cost lookups; for any other upgrade type rCosts stays null and
                            // iLevel stays 0.
                            switch (newUpgrade.UpgradeType) {
                                case EUpgradeType.UnitLevel: {
                                        // Get Unit
                                        MDUnit rUnit = MDMain.Instance.Units.GetByKey((EUnitType)(short)newUpgrade.MDBId);

                                        // Get Level
                                        rBase.GetUnitNextResearchableLevel((short)rUnit.Id, out iLevel, out iSecondLevel);

                                        // Get costs now
                                        int iTechLevel;
                                        rCosts = rBase.GetUnitLevelUpCosts((short)rUnit.Id, iLevel, out iTechLevel);

                                        break;
                                    }

                                case EUpgradeType.TacticalWeapon: {
                                        // Get Tactical Weapon
                                        MDTacticalWeapon rTacticalWeapon = MDMain.Instance.TacticalWeapons.GetByKey((ETacticalWeapon)newUpgrade.MDBId);

                                        // Get Level
                                        rBase.GetTacticalWeaponNextResearchableLevel((int)rTacticalWeapon.Id, out iLevel, out iSecondLevel);

                                        // Get costs now
                                        int iTechLevel;
                                        rCosts = rBase.GetTacticalWeaponLevelUpCosts((int)rTacticalWeapon.Id, iLevel, out iTechLevel);
                                        break;
                                    }
                            }

                            // Check if something is running already
                            bool bHasStarted = false;

                            // Research of the same type already in progress takes priority: the
                            // confirmation window is opened with both the requested upgrade and
                            // the running one.
                            ILevelUpgrade levelUpgrade = rPlayer.GetCurrentResearchInProgress(_eResearchType);
                            if (levelUpgrade != null) {
                                OpenLevelUpConfirmationWindow(newUpgrade, levelUpgrade, _eResearchType);
                                bHasStarted = true;
                            }

                            if (!bHasStarted) {
                                IBuilding researchBuilding = null;
                                switch (_eResearchType) {
                                    case ELevelUpResearchType.Offense:
                                        researchBuilding = rBase.GetOffenseResearchBuilding();
                                        break;
                                    case ELevelUpResearchType.Defense:
                                        researchBuilding = rBase.GetDefenseResearchBuilding();
                                        break;
                                }

                                // A research building counts as under construction when
                                // BuildStartStep is non-negative and construction time remains;
                                // the request is then shown against that building instead of
                                // starting.
                                if (researchBuilding != null && researchBuilding.BuildStartStep >= 0 && rBase.GetBuildingConstructionTimeLeft(researchBuilding) > 0) {
                                    OpenLevelUpConfirmationWindow(newUpgrade, researchBuilding);
                                    bHasStarted = true;
                                }
                            }

                            // If player do not have enough resources, open a confirmation window (only if there are no research in progress)
                            if (!bHasStarted && !rPlayer.HasResources(rCosts, true)) {
                                OpenLevelUpConfirmationWindow(newUpgrade);
                                bHasStarted = true;
                            }

                            // Start levelup
                            if (!bHasStarted) {
                                // No blocking condition was found, so the upgrade is started on
                                // the current base with 0 as the second argument.
                                rBase.LevelUpgrade(newUpgrade, 0);
                                bHasStarted = true;
                            }
                        }
                    };
                }

                upgradeUnitWindow.Open(openUpgradeCallback);
            }
        }

        /// <summary>
        /// Closes the research window of the given type if it is open; other enum values leave the
        /// window reference null and nothing happens.
        /// </summary>
        public void CloseUnitLevelUpWindow(ELevelUpResearchType _eResearchType) {
            ResearchUpgradeWindow upgradeUnitWindow = null;
            switch (_eResearchType) {
                case ELevelUpResearchType.Offense:
                    upgradeUnitWindow = m_ResearchUpgradeWindowOffense;
                    break;
                case ELevelUpResearchType.Defense:
                    upgradeUnitWindow = m_ResearchUpgradeWindowDefense;
                    break;
            }

            if (upgradeUnitWindow != null && upgradeUnitWindow.IsOpen) {
                upgradeUnitWindow.Close();
            }
        }
        
        /// <summary>
        /// Same as CloseContextWindow; the flag is passed through to the context menu's Close.
        /// </summary>
        public void CloseAllContextWindows(bool _bCloseAll = false) {
            CloseContextWindow(_bCloseAll);
        }

        public void CloseContextWindow(bool _bCloseAll = false) {
            if (m_BuildingContextMenuWindow.IsOpen) {
                m_BuildingContextMenuWindow.Close(_bCloseAll);
            }
        }
        
        /// <summary>
        /// Ignored while the cancel window is already open. The title and body keys depend on
        /// whether the initial construction or a later upgrade is being cancelled; both cases share
        /// the same window instance.
        /// </summary>
        public void OpenBuildingConstructionCancelWindow(MDCollection<EResourceType, MDResourceAmount> _resources, bool _bInitialConstruction, Action<bool> _callback) {
            if (!m_BuildingConstructionCancelWindow.IsOpen) {
                string title = null;
                string body = null;

                // if it's level 0 -> construction aborting
                if (_bInitialConstruction) {
                    title = Localization.Translate("BuildingConstructionCancelWindowTitle");
                    body = Localization.Translate("BuildingConstructionCancelWindowText");
                } else {
                    title = Localization.Translate("BuildingUpgradeCancelWindowTitle");
                    body = Localization.Translate("BuildingUpgradeCancelWindowText");
                }

                m_BuildingConstructionCancelWindow.Open(title, body, _resources, _callback, false);
            }
        }

        /// <summary>
        /// Uses its own window instance, separate from building cancellation. Upgrade types other
        /// than tactical weapon and unit level keep empty title and body strings.
        /// </summary>
        public void OpenUnitLevelUpCancelWindow(MDCollection<EResourceType, MDResourceAmount> _resources, EUpgradeType _eUpgradeType, Action<bool> _callback) {
            if (!m_UnitLevelUpCancelWindow.IsOpen) {
                string title = "";
                string body = "";

                switch (_eUpgradeType) {
                    case EUpgradeType.TacticalWeapon:
                        title = Localization.Translate("TacticalWeaponLevelUpCancelWindowTitle");
                        body = Localization.Translate("TacticalWeaponLevelUpCancelWindowText");
                        break;
                    case EUpgradeType.UnitLevel:
                        title = Localization.Translate("UnitLevelUpCancelWindowTitle");
                        body = Localization.Translate("UnitLevelUpCancelWindowText");
                        break;
                }

                m_UnitLevelUpCancelWindow.Open(title, body, _resources, _callback, false);
            }
        }

        /// <summary>
        /// The speed-up cost and callback are passed in reversed order to the window; a second call
        /// while it is open is ignored.
        /// </summary>
        public void OpenAttackBaseMissingResourcesConfirmationWindow(double _speedupCost, Action<bool> _callback) {
            if (!m_AttackBaseMissingResourcesConfirmationWindow.IsOpen) {
                m_AttackBaseMissingResourcesConfirmationWindow.Open(_callback, _speedupCost);
            }
        }

        public void ForceCloseBuildingConstructionCancelWindow() {
            if (m_BuildingConstructionCancelWindow.IsOpen) {
                m_BuildingConstructionCancelWindow.ForceClose();
            }
        }

        /// <summary>
        /// Closes or disposes every element this class owns, plus the capacity shop on the main UI
        /// and the base and outpost information windows of the region view. HUDs are hidden before
        /// they are disposed. Called on every view mode change and on deactivation.
        /// </summary>
        public void CloseAll() {
            if (Version.UseOldVersion) {
                CloseAll_OldPatch();
            } else {
                HideAllBuildingInformationHUDs();
                DisposeAllBuildingInformationHUDs();
                CloseContextWindow(true);
                CloseBuildingInformationWindow();
                CloseUnitInformationWindow();
                CloseBuildingInformationScoutWindow();
                CloseUnitBarWindow();
                CloseAllBuildingCollectResourceIcons();
                CloseAllBuildingCollectResourceFloatingTextWindows();
                CloseBuildingConstructionProgressBar();
                CloseUnitLevelUpProgressBar(ELevelUpResearchType.Offense);
                CloseUnitLevelUpProgressBar(ELevelUpResearchType.Defense);
                Application.Instance.MainUI.CloseCapacityShopWindow();
                CloseUnitLevelUpWindow(ELevelUpResearchType.Offense);
                CloseUnitLevelUpWindow(ELevelUpResearchType.Defense);
                CloseMissingCurrencyWindow();
                CloseBuildingCreateConfirmationWindow();
                CloseBuildingFinishConfirmationWindow();
                CloseBuildingLevelUpConfirmationWindow();
                CloseUseFuelRodMenuWindow();
                CloseRemoveFinishedOffenseUnitConfirmationWindow();
                CloseUnitLevelUpConfirmationWindow();
                CloseUnitLevelUpWindow(ELevelUpResearchType.Offense);
                CloseUnitLevelUpWindow(ELevelUpResearchType.Defense);
                CloseShopWindow();
                LootOverviewWindow.Close();
                m_CombatInfoWindow.Close();
                CloseFuelRodBurnProgressBar();
                CloseFuelRodBurnFinishConfirmationWindow();
                CloseSupportMenuWindow();
                CloseSupporterListWindow();
                CloseScrapSupportConfirmationWindow();
                m_BuildingLevelUpWindow.CloseForce();
                Application.Instance.RegionView.UI.BaseInformationWindow.Close(true);
                Application.Instance.RegionView.UI.OutpostInformationWindow.Close();
            }
        }

        /// <summary>
        /// On the own base, selection goes to the context-menu logic. On other bases the scout
        /// window is always closed first and reopened for the new selection, so selecting a
        /// different entity refreshes its content and deselecting just closes it.
        /// </summary>
        protected void OnSelectedEntityChanged(VisEntity _oldSelection, VisEntity _newSelection) {
            if (View.IsOwnPlayerBase) {
                ProcessOwnPlayerEntitySelection(_newSelection);
            } else {
                m_BuildingInformationScoutWindow.Close();
                if (_newSelection != null) {
                    m_BuildingInformationScoutWindow.Open(_newSelection);
                }
            }
        }

        public void CloseBuildingInformationWindow() {
            if (m_BuildingInformationWindow.IsOpen)  {
                m_BuildingInformationWindow.Close();
            }
        }

        public void CloseUnitInformationWindow() {
            if (m_UnitInformationWindow.IsOpen) {
                m_UnitInformationWindow.Close();
            }
        }

        public void CloseBuildingInformationScoutWindow() {
            if (m_BuildingInformationScoutWindow.IsOpen) {
                m_BuildingInformationScoutWindow.Close();
            }
        }

        public void CloseUseFuelRodMenuWindow() {
            if (m_UseFuelRodMenuWindow.IsOpen) {
                m_UseFuelRodMenuWindow.Close();
            }
        }

        public void OpenSupportMenuWindow(long _baseId, CombatSetup.ETargetType _targetType) {
            m_SupportMenuWindow.Open(_baseId, _targetType);
        }

        public void CloseSupportMenuWindow() {
            m_SupportMenuWindow.Close(false);
        }
        
        public void OpenSupporterListWindow(long _targetBaseId, CombatSetup.ETargetType _targetType, string _sPlayerOrAllianceName, IPlayer _sourcePlayer, IPlayer _targetPlayer, Action _backBtnCallback) {
            m_SupporterListWindow.Open(_targetBaseId, _targetType, _sPlayerOrAllianceName, _sourcePlayer, _targetPlayer, _backBtnCallback);
        }

        public void CloseSupporterListWindow() {
            m_SupporterListWindow.Close();
        }

        public void OpenScrapSupportConfirmationWindow(Action<SupportMenuWindow.EScrapCommand> _callback) {
            m_ScrapSupportConfirmationWindow.Open(_callback);
        }

        public void CloseScrapSupportConfirmationWindow() {
            m_ScrapSupportConfirmationWindow.Close();
        }

        /// <summary>
        /// Decides between the scout information window and the context menu for the player's own
        /// base. Spawners use the scout window in Scout mode or when they hold a support unit,
        /// otherwise the context menu; resources and terrain objects always use the scout window;
        /// every other entity uses the context menu. A null selection closes the context menu.
        /// </summary>
        private void ProcessOwnPlayerEntitySelection(VisEntity _selection) {
            m_BuildingInformationScoutWindow.Close();
            if (_selection != null) {
                if (_selection is VisSpawner) {
                    VisSpawner visSpawner = (_selection as VisSpawner);
                    if (View.Mode == EBaseViewMode.Scout || visSpawner.CurrentSupportUnit != null) {
                        m_BuildingContextMenuWindow.Close(false);
                        m_BuildingInformationScoutWindow.Open(_selection);
                    } else {
                        // The context menu is only closed when it shows a different entity, so
                        // selecting the same entity again keeps it open instead of reopening it.
                        if (m_BuildingContextMenuWindow.IsOpen && m_BuildingContextMenuWindow.VisEntity != _selection) {
                            m_BuildingContextMenuWindow.Close(false);
                        }

                        if (!m_BuildingContextMenuWindow.IsOpen) {
                            m_BuildingContextMenuWindow.Open(_selection);
                        }
                    }
                } else if (_selection is VisResource || _selection is VisTerrainObject) {
                    m_BuildingContextMenuWindow.Close(false);
                    m_BuildingInformationScoutWindow.Open(_selection);
                } else {
                    if (m_BuildingContextMenuWindow.IsOpen && m_BuildingContextMenuWindow.VisEntity != _selection) {
                        m_BuildingContextMenuWindow.Close(false);
                    }

                    if (!m_BuildingContextMenuWindow.IsOpen) {
                        m_BuildingContextMenuWindow.Open(_selection);
                    }
                }
            } else {
                m_BuildingContextMenuWindow.Close(false);
            }
        }

        /// <summary>
        /// Ignores collections on bases that are not the player's own. Reuses the first floating
        /// text that is neither open nor closing, or creates one named by its list index. If no
        /// placed building matches the building id, the window receives a null building.
        /// </summary>
        private void OnBuildingCollected(IBase _base, IBuilding _building, double _amountCollected) {
            if (!_base.IsOwnPlayerBase()) {
                return;
            }

            // Try to find unused window or create new one
            BuildingCollectResourceFloatingTextWindow window = null;
            if (_building != null && View != null) {
                for (int i = 0; i < m_lCollectResourceFloatingTextWindows.Count; i++) {
                    if (!m_lCollectResourceFloatingTextWindows[i].IsOpenOrClosing()) {
                        window = m_lCollectResourceFloatingTextWindows[i];
                        break;
                    }
                }
                VisBuilding visBuilding = View.PlacedBuildings.Where(b => b.BuildingObject.Id == _building.Id).FirstOrDefault();
                if (window == null) {
                    window = new BuildingCollectResourceFloatingTextWindow(this, m_lCollectResourceFloatingTextWindows.Count);
                    m_lCollectResourceFloatingTextWindows.Add(window);
                }

                double count = DataManager.OwnPlayer.GetResourceCount(_building.GetResourceProductionType());
                // Adds the fractional part of the player's current resource count to the collected
                // amount. For example a count of 105.7 and a collection of 20 gives 20.7.
                _amountCollected += count - Math.Floor(count);
                
                window.Open(visBuilding, _amountCollected);
            }
        }

        /// <summary>
        /// Ignored while the window is already open; the missing resources and the other building
        /// are passed unchanged.
        /// </summary>
        public void OpenBuildingLevelUpConfirmationWindow(IBuilding _Building, MDCollection<EResourceType, MDResourceAmount> _missingResources, IBuilding _otherBuilding, Action<bool, long, long> _callback) {
            if (!m_BuildingLevelUpConfirmationWindow.IsOpen) {
                m_BuildingLevelUpConfirmationWindow.Open(_Building, _missingResources, _otherBuilding, _callback);
            }
        }
        
        public void CloseBuildingLevelUpConfirmationWindow()  {
            if (m_BuildingLevelUpConfirmationWindow.IsOpen) {
                m_BuildingLevelUpConfirmationWindow.Close();
            }
        }

        public void OpenShopWindow() {
            m_BaseShopWindow.Open();
        }

        public void CloseShopWindow() {
            m_BaseShopWindow.Close();
        }

        /// <summary>
        /// Closes and disposes every cached guide marker, then empties both caches, so the next
        /// OpenOrCreate call builds new windows and their names start again at "0".
        /// </summary>
        public void ClearGuideDistanceMarkers() {

            foreach (var it in m_GuideDistanceMarkerWindows.Values) {
                it.Close();
                it.Dispose();
            }
            m_GuideDistanceMarkerWindows.Clear();

            foreach (var it in m_GuideUIDistanceMarkerWindows.Values) {
                it.Close();
                it.Dispose();
            }
            m_GuideUIDistanceMarkerWindows.Clear();
        }
        /// <summary>
        /// Reuses the marker already created for this exact world position; otherwise creates one
        /// named after the current cache size. The marker is opened again on every call.
        /// </summary>
        public void OpenOrCreateGuideDistanceMarker(Vector3 _positionWorld) {
            DistanceMarkerWindow<BaseUI, BaseView> distanceMarkerWindow;
            if (!m_GuideDistanceMarkerWindows.TryGetValue(_positionWorld, out distanceMarkerWindow)) {
                distanceMarkerWindow = new AchievementDistanceMarkerWindow<BaseUI, BaseView>(this, m_GuideDistanceMarkerWindows.Count.ToString(),null);
                m_GuideDistanceMarkerWindows.Add(_positionWorld, distanceMarkerWindow);
            }

            distanceMarkerWindow.Open(_positionWorld,false);
        }

        public void OpenOrCreateGuideUIDistanceMarker(EAchievement _eAchievement, int step, Vector2 _screenPosition) {
            DistanceMarkerWindow<BaseUI, BaseView> distanceMarkerWindow;
            // Builds the key by appending the step's decimal digits to the achievement's numeric
            // value: achievement 12 with step 3 gives "123", parsed to 123. Convert.ToInt32 throws
            // if the combined text exceeds the int range.
            int mapKey  = Convert.ToInt32((int)_eAchievement + step.ToString());
            if (!m_GuideUIDistanceMarkerWindows.TryGetValue(mapKey, out distanceMarkerWindow)) {
                distanceMarkerWindow = new AchievementDistanceMarkerWindow<BaseUI, BaseView>(this, m_GuideUIDistanceMarkerWindows.Count.ToString(), null);
                m_GuideUIDistanceMarkerWindows.Add(mapKey, distanceMarkerWindow);
            }

            distanceMarkerWindow.Open(_screenPosition, false);
        }

        /// <summary>
        /// Returns the bar for the research type, or null for any value other than Offense and
        /// Defense.
        /// </summary>
        public UnitLevelUpProgressBar GetUnitLevelUpProgressBar(ELevelUpResearchType eUnitLevelUpResearchType) {
            switch (eUnitLevelUpResearchType) {
                case ELevelUpResearchType.Offense:
                    return m_OffenseUnitLevelUpProgressBar;
                case ELevelUpResearchType.Defense:
                    return m_DefenseUnitLevelUpProgressBar;
                default:
                    return null;
            }
        }


        /// <summary>
        /// Maps the boolean to the two marker statuses Visible and Hidden for one object.
        /// </summary>
        public void SetTargetMarkerVisible(VisObject _visObject, bool _bVisible) {
            m_BaseEntityInformationHUDController.SetTargetMarkerVisibleStatus(_visObject, _bVisible ? EPreferedTargetMarkerHUDStatus.Visible : EPreferedTargetMarkerHUDStatus.Hidden);
        }

        public EUnitCategory CurrentShownPreferedTarget {
            get { return m_eCurrentShownPreferedTarget; }
            // Every assignment first hides all target markers, then shows markers on all entities
            // whose attached unit category matches the new value; assigning None only hides them.
            // Setting the same value again repeats this work.
            set {
                m_BaseEntityInformationHUDController.HideAllTargetMarkers();
                if (value != EUnitCategory.None) {
                    List<VisEntity> lEntityMarkers = View.GetEntitiesByAttachedUnitCategory(value);
                    // Show all entity markers.
                    foreach (VisEntity visEntity in lEntityMarkers) {
                        m_BaseEntityInformationHUDController.SetTargetMarkerVisibleStatus(visEntity, EPreferedTargetMarkerHUDStatus.Visible);
                    }
                }

                m_eCurrentShownPreferedTarget = value;
            }
        }

        public BaseExpansionTransitionWindow BaseExpansionTransitionWindow { get { return m_BaseExpansionTransitionWindow; } }
        public ResearchUpgradeWindow ResearchUpgradeWindowOffense { get { return m_ResearchUpgradeWindowOffense; } }
        public ResearchUpgradeWindow ResearchUpgradeWindowDefense { get { return m_ResearchUpgradeWindowDefense; } }

        public LootOverviewWindow<BaseUI> LootOverviewWindow { get { return m_LootOverviewWindow; } }
        public BuildingContextMenuWindow BuildingContextMenuWindow { get { return m_BuildingContextMenuWindow; } }

        /// <summary>
        /// Same registration list as PreloadElements, with OrderOffenseUnitConfirmationWindow
        /// added.
        /// </summary>
        public static void PreloadElements_OldPatch(PreloadTracker _tracker) {
            BuildingConstructionProgressBar.PreloadElements(_tracker);
            UnitLevelUpProgressBar.PreloadElements(_tracker);
            BuildingContextMenuWindow.PreloadElements(_tracker);
            BuildingInformationWindow.PreloadElements(_tracker);
            UnitInformationWindow.PreloadElements(_tracker);
            BuildingInformationScoutWindow.PreloadElements(_tracker);
            BuildingCreateConfirmationWindow.PreloadElements(_tracker);
            OrderOffenseUnitConfirmationWindow.PreloadElements(_tracker);
            ResourcesConfirmationWindow.PreloadElements(_tracker);
            BuildingFinishConfirmationWindow.PreloadElements(_tracker);
            MessageConfirmationWindow<BaseUI>.PreloadElements(_tracker);
            AttackConfirmationWindow<BaseUI>.PreloadElements(_tracker);
            ResearchUpgradeWindow.PreloadElements(_tracker);
            UnitLevelUpConfirmationWindow.PreloadElements(_tracker);
            UnitBarWindow.PreloadElements(_tracker);
            BuildingCollectResourceFloatingTextWindow.PreloadElements(_tracker);
            MissingCurrencyWindow.PreloadElements(_tracker);
            MissingResourceConfirmationWindow.PreloadElements(_tracker);
            UseFuelRodMenuWindow.PreloadElements(_tracker);
            BuildingLevelUpConfirmationWindow.PreloadElements(_tracker);
            AttackBaseMissingResourcesConfirmationWindow.PreloadElements(_tracker);
            BaseShopWindow.PreloadElements(_tracker);
            LootOverviewWindow<BaseUI>.PreloadElements(_tracker);
            CombatInfoWindow<BaseUI>.PreloadElements(_tracker);
            BuildingLevelUpWindow.PreloadElements(_tracker);
            FuelRodBurnProgressBar.PreloadElements(_tracker);
            FuelRodBurnFinishConfirmationWindow.PreloadElements(_tracker);
            BaseExpansionTransitionWindow.PreloadElements(_tracker);
            SupportMenuWindow.PreloadElements(_tracker);
            SupporterListWindow.PreloadElements(_tracker);
            ScrapSupportConfirmationWindow.PreloadElements(_tracker);
            AchievementDistanceMarkerWindow<BaseUI, BaseView>.PreloadElements(_tracker);
            ScoutSpawnerHUD.PreloadElements(_tracker);
            NuclearPowerPlantHUD.PreloadElements(_tracker);
            ResearchHUD.PreloadElements(_tracker);
            DefaultHUD.PreloadElements(_tracker);
            ResourceProductionHUD.PreloadElements(_tracker);
            DefBoostMarker.PreloadElements(_tracker);
        }

        /// <summary>
        /// Same check as IsAnyPopUpOpen, with the offense unit order confirmation window also
        /// counted.
        /// </summary>
        public bool IsAnyPopUpOpen_OldPatch() {
            return m_BuildingInformationWindow.IsOpen ||
                m_BuildingCreateConfirmationWindow.IsOpen ||
                m_OrderOffenseUnitConfirmationWindow.IsOpen ||
                m_RemoveFinishedOffenseUnitConfirmationWindow.IsOpen ||
                m_BuildingFinishConfirmationWindow.IsOpen ||
                m_BuildingLevelUpConfirmationWindow.IsOpen ||
                m_BuildingConstructionCancelWindow.IsOpen ||
                m_MissingCurrencyWindow.IsOpen ||
                m_UseFuelRodMenuWindow.IsOpen ||
                m_BaseShopWindow.IsOpen ||
                m_ResearchUpgradeWindowDefense.IsOpen ||
                m_ResearchUpgradeWindowOffense.IsOpen ||
                m_UnitInformationWindow.IsOpen ||
                m_FuelRodBurnFinishConfirmationWindow.IsOpen ||
                m_SupportMenuWindow.IsOpen ||
                m_SupporterListWindow.IsOpen ||
                m_ScrapSupportConfirmationWindow.IsOpen;
        }

        /// <summary>
        /// Three-argument overloads without a callback; a call with exactly these arguments binds
        /// here rather than to the optional-callback versions above.
        /// </summary>
        public void OpenMissingCurrencyWindow(string _title, string _message, MDResourceAmount _resourceRequirement) {
            MDCollection<EResourceType, MDResourceAmount> costs = new MDCollection<EResourceType, MDResourceAmount>();
            costs.Add(_resourceRequirement);
            OpenMissingCurrencyWindow(_title, _message, costs);
        }

        public void OpenMissingCurrencyWindow(string _title, string _message, MDCollection<EResourceType, MDResourceAmount> _costs) {
            m_MissingCurrencyWindow.Open(_title, _message, _costs);
        }

        public void CloseOrderOffenseUnitConfirmationWindow() {
            m_OrderOffenseUnitConfirmationWindow.Close();
        }

        /// <summary>
        /// Same sequence as the non-old branch of CloseAll, with the offense unit order
        /// confirmation window also closed after the building level-up confirmation.
        /// </summary>
        public void CloseAll_OldPatch() {
            HideAllBuildingInformationHUDs();
            DisposeAllBuildingInformationHUDs();
            CloseContextWindow(true);
            CloseBuildingInformationWindow();
            CloseUnitInformationWindow();
            CloseBuildingInformationScoutWindow();
            CloseUnitBarWindow();
            CloseAllBuildingCollectResourceIcons();
            CloseAllBuildingCollectResourceFloatingTextWindows();
            CloseBuildingConstructionProgressBar();
            CloseUnitLevelUpProgressBar(ELevelUpResearchType.Offense);
            CloseUnitLevelUpProgressBar(ELevelUpResearchType.Defense);
            Application.Instance.MainUI.CloseCapacityShopWindow();
            CloseUnitLevelUpWindow(ELevelUpResearchType.Offense);
            CloseUnitLevelUpWindow(ELevelUpResearchType.Defense);
            CloseMissingCurrencyWindow();
            CloseBuildingCreateConfirmationWindow();
            CloseBuildingFinishConfirmationWindow();
            CloseBuildingLevelUpConfirmationWindow();
            CloseOrderOffenseUnitConfirmationWindow();
            CloseUseFuelRodMenuWindow();
            CloseRemoveFinishedOffenseUnitConfirmationWindow();
            CloseUnitLevelUpConfirmationWindow();
            CloseUnitLevelUpWindow(ELevelUpResearchType.Offense);
            CloseUnitLevelUpWindow(ELevelUpResearchType.Defense);
            CloseShopWindow();
            LootOverviewWindow.Close();
            m_CombatInfoWindow.Close();
            CloseFuelRodBurnProgressBar();
            CloseFuelRodBurnFinishConfirmationWindow();
            CloseSupportMenuWindow();
            CloseSupporterListWindow();
            CloseScrapSupportConfirmationWindow();
            m_BuildingLevelUpWindow.CloseForce();
            Application.Instance.RegionView.UI.BaseInformationWindow.Close(true);
            Application.Instance.RegionView.UI.OutpostInformationWindow.Close();
        }

        /// <summary>
        /// Keeps construction progress bars for reuse across buildings. Bars are never removed; a
        /// closed bar keeps its last building reference until another building claims it.
        /// </summary>
        private class BuildingConstructionProgressBarPool {
            private List<BuildingConstructionProgressBar> m_Pool;
            private BaseUI m_BaseUI;

            public BuildingConstructionProgressBarPool(BaseUI _baseUI) {
                m_BaseUI = _baseUI;
                m_Pool = new List<BuildingConstructionProgressBar>();
            }

            /// <summary>
            /// Closes every bar in the pool; the bars stay in the list for later reuse.
            /// </summary>
            public void CloseAll() {
                foreach (BuildingConstructionProgressBar pool in m_Pool) {
                    pool.Close();
                }
            }

            public void CloseFor(VisBuilding _visBuilding) {
                foreach (BuildingConstructionProgressBar pool in m_Pool) {
                    if (pool.VisBuilding == _visBuilding) {
                        pool.Close();
                        // There should be only one VisBuilding per pool
                        break;
                    }
                }
            }

            /// <summary>
            /// Reopens the bar already bound to this building, else rebinds the first closed bar,
            /// else creates a new bar named by its pool index. For example with bar 0 open on A and
            /// bar 1 closed, ShowFor(C) rebinds bar 1, and ShowFor(A) reopens bar 0.
            /// </summary>
            public void ShowFor(VisBuilding _visBuilding) {
                bool found = false;
                // First check if there is progress bar for given _visBuilding
                foreach (BuildingConstructionProgressBar pool in m_Pool) {
                    if (pool.VisBuilding == _visBuilding) {
                        pool.Open(_visBuilding);
                        found = true;
                        break;
                    }
                }
                // If not, check if there is closed progress bar that could be reused
                if (!found) {
                    foreach (BuildingConstructionProgressBar pool in m_Pool) {
                        if (!pool.IsOpen) {
                            pool.Open(_visBuilding);
                            found = true;
                            break;
                        }
                    }
                }
                // Finaly if there is no such progress bar we need to create it
                if (!found) {
                    // The new bar is opened before being added, so its name uses the pool size
                    // before insertion: 0, 1, 2 and so on.
                    BuildingConstructionProgressBar newProgressBar = new BuildingConstructionProgressBar(m_BaseUI, m_Pool.Count.ToString());
                    newProgressBar.Open(_visBuilding);
                    m_Pool.Add(newProgressBar);
                }
            }
        }

        /// <summary>
        /// No static state: nothing to clear on a version change.
        /// </summary>
        internal static void VersionChangeReset()
        {
        }
    }
}
