/*
 * Drives the in-combat HUD for a CombatView. It owns one instance of each combat window and opens
 * or closes them according to the view's combat mode. It also forwards resource, effect and
 * selection calls from the view to the unit bar, the loot overview and the entity HUD controller.
 * ActivateInternal and DeactiveInternal bracket a combat. OnCombatSimulationStarted opens either
 * the timer or the spectate controls, plus the info window and unit bar, and OnCombatFinished
 * leads to a result window, a boss unlock window or a view switch. Guide distance markers and
 * playout cost popups are created on demand and kept in collections so they can be closed and
 * disposed later.
 */
#region

using Frontend.Data;
using Frontend.UI.Components;
using Frontend.UI.Util;
using Frontend.UI.Windows;
using Frontend.UI.Windows.Combat;
using GameStaticData;
using Magma.NUI.Proxy;
using SyraLin.Localization;
using SyraLin.Math;
using SyraLin.Util;
using System.Collections.Generic;
using System.Linq;
using Frontend.UI.Windows.Combat.UnitBarWindow;
using Frontend.View;
using Frontend.View.Combat.VisEntities;
using SimulationShared.Combat;
using Frontend.UI.Windows.Region;

#endregion

namespace Frontend.UI
{
    public class CombatUI : UI<CombatView>
    {
        //GUI Windows
        private CombatInfoWindow<CombatUI> m_wndCombatInfo;
        /// <summary>
        /// Tracks the HUD of each combat entity, such as health ratios and target markers, and is
        /// emptied through DisposeAll when the UI deactivates.
        /// </summary>
        protected CombatEntityInformationHUDController m_CombatEntityInformationHUDController;
        private CombatTimerWindow m_wndCombatTimer;
        private ReplayFrameWindow m_wndReplayFrame;
        private UnitBarCombatWindow m_wndUnitBar;
        private MessageConfirmationWindow<CombatUI> m_wndRetreatConfirmation;
        private SpectateControlWindow m_wndSpectateControl;
        private CombatResultWindow m_wndCombatResult;

        private LootOverviewWindow<CombatUI> m_wndLootOverview;
        /// <summary>
        /// Multiplier for each spectate speed, e.g. Times4 maps to 4 and Paused to 0.
        /// </summary>
        public readonly Dictionary<ESpectateSpeed, float> LOOKUP_SPECTATE_SPEED = new Dictionary<ESpectateSpeed, float>
        {
            {ESpectateSpeed.Paused, 0},
            {ESpectateSpeed.Normal, 1},
            {ESpectateSpeed.Times2, 2},
            {ESpectateSpeed.Times4, 4},
        };

        /// <summary>
        /// Guide markers keyed by their exact world position, so opening a marker at the same
        /// Vector3 twice reuses one window instead of creating a second.
        /// </summary>
        private readonly Dictionary<Vector3, DistanceMarkerWindow<CombatUI, CombatView>> m_GuideDistanceMarkerWindows;
        /// <summary>
        /// Category whose prefered-target markers are currently shown; the enum's default value
        /// means none. ShowPreferedTarget reads it to fade out the previous markers before it
        /// overwrites the field.
        /// </summary>
        private EUnitCategory m_eCurrentShownPreferedTarget;
        /// <summary>
        /// Playout cost popups that are still tracked; entries leave only through
        /// RemovePlayoutCostsWindow, which also disposes them.
        /// </summary>
        private readonly List<PlayoutCostsWindow> m_PlayoutCostsWindows = new List<PlayoutCostsWindow>();

        /// <summary>
        /// Creates every window once, up front; opening them is left to activation, simulation
        /// start and the callbacks below.
        /// </summary>
        public CombatUI(CombatView _view)
            : base(_view)
        {
            m_wndCombatTimer = new CombatTimerWindow(this);
            m_wndUnitBar = new UnitBarCombatWindow(this);
            m_wndRetreatConfirmation = new MessageConfirmationWindow<CombatUI>(this);
            m_wndSpectateControl = new SpectateControlWindow(this);
            m_wndCombatResult = new CombatResultWindow(this);
            m_wndLootOverview = new LootOverviewWindow<CombatUI>(this);
            m_wndCombatInfo = new CombatInfoWindow<CombatUI>(this);
            m_wndReplayFrame = new ReplayFrameWindow(this);
            m_CombatEntityInformationHUDController = new CombatEntityInformationHUDController(this);
            m_GuideDistanceMarkerWindows = new Dictionary<Vector3, DistanceMarkerWindow<CombatUI, CombatView>>();
        }

        /// <summary>
        /// Must stay in step with the window types this UI creates, so that their elements are
        /// loaded before combat. The marker entry preloads AchievementDistanceMarkerWindow, the
        /// concrete type that OpenOrCreateGuideDistanceMarker creates.
        /// </summary>
        public static void PreloadElements(PreloadTracker _tracker)
        {
            CombatTimerWindow.PreloadElements(_tracker);
            UnitBarWindow.PreloadElements(_tracker);
            MessageConfirmationWindow<CombatUI>.PreloadElements(_tracker);
            SpectateControlWindow.PreloadElements(_tracker);
            CombatResultWindow.PreloadElements(_tracker);
            LootOverviewWindow<CombatUI>.PreloadElements(_tracker);
            CombatInfoWindow<CombatUI>.PreloadElements(_tracker);
            ReplayFrameWindow.PreloadElements(_tracker);
            CombatEntityInformationHUD.PreloadElements(_tracker);
            AchievementDistanceMarkerWindow<CombatUI, CombatView>.PreloadElements(_tracker);
            PlayoutCostsWindow.PreloadElements(_tracker);
        }

        #region Open/Close

        /// <summary>
        /// Activates the base UI first, then prunes windows per mode. An attack hides the spectate
        /// and replay controls. Spectate and replay hide the attack-only unit bar and loot overview
        /// and show the replay frame.
        /// </summary>
        protected override void ActivateInternal()
        {
            Activate();

            // Deactivate all MainUI views and cleanup stuff
            switch (View.CombatMode)
            {
                case ECombatMode.Attack:
                    m_wndSpectateControl.Close();
                    m_wndReplayFrame.Close();
                    break;
                case ECombatMode.Spectate:
                case ECombatMode.Replay:
                {
                    //To prevent multiple open window if we want to "Spectate" immediately after opening the rankings windows/lists
                    Application.Instance.MainUI.CloseAnyOpenRankingsWindows();

                    m_wndUnitBar.Close();
                    m_wndLootOverview.Close();
                    m_wndReplayFrame.Open();

                    // Only live spectating subscribes to delay notifications. DeactiveInternal
                    // removes the handler, and removing a handler that was never added has no
                    // effect, so replays are unaffected.
                    if (View.CombatMode == ECombatMode.Spectate)
                    {
                        View.SpectateDelayed += OnSpectateDelayed;
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Closes every combat window whatever the mode, and disposes the entity HUDs and guide
        /// markers, so the next combat starts from an empty HUD.
        /// </summary>
        protected override void DeactiveInternal()
        {
            Deactivate();

            // close/cleanup stuff
            m_wndCombatTimer.Close();
            m_wndUnitBar.Close();
            m_wndSpectateControl.Close();
            m_wndCombatResult.Close();
            m_wndLootOverview.Close();
            m_wndCombatInfo.Close();
            m_wndReplayFrame.Close();
            DisposeAllsEnityHUDs();
            ClearGuideDistanceMarkers();
            // Intermediate value of command points is 0 when the size of the command points bar becomes animated in the combat view
            Frontend.UI.Util.ResourceContainer cmdpoints = Application.Instance.MainUI.MainWindow.CommandPointsContainer;
            // Undoes the storage value that OnCombatSimulationStarted sets for attacks.
            cmdpoints.IntermediateValue = 0;
            
            // Uses ForceClose, and only while the window is open, so a pending retreat question
            // cannot outlive the combat.
            if (m_wndRetreatConfirmation.IsOpen)
            {
                m_wndRetreatConfirmation.ForceClose();
            }

            View.SpectateDelayed -= OnSpectateDelayed;
        }

        /// <summary>
        /// While the spectate control is open, it shows the delay state itself. Otherwise the UI
        /// reacts directly: when the feed stops being delayed the speed returns to Normal, and the
        /// replay frame is in live mode exactly when not delayed. E.g. _bDelayed false gives Normal
        /// speed and live mode true.
        /// </summary>
        private void OnSpectateDelayed(bool _bDelayed)
        {
            if (m_wndSpectateControl.IsOpen)
            {
                m_wndSpectateControl.SetDelayed(_bDelayed);
            }
            else
            {
                if (!_bDelayed)
                {
                    View.SetCombatSpeed(ESpectateSpeed.Normal);
                }
                SetSpectateLiveMode(!_bDelayed, View.CombatMode);
            }
        }
        #endregion

        /// <summary>
        /// Checks CanRetreat on the application's combat view rather than on View. It opens the
        /// confirmation only once, so a second click while it is open does nothing. The answer
        /// arrives in OnRetreatConfirmed.
        /// </summary>
        public void OnRetreatButtonClicked()
        {
            if (!Application.Instance.CombatView.CanRetreat)
            {
                return;
            }

            if (!m_wndRetreatConfirmation.IsOpen)
            {
                var title = Localization.Translate("RetreatCombatConfirmationTitle");
                var msg = Localization.Translate("RetreatCombatConfirmationMessage");
                m_wndRetreatConfirmation.Open(title, msg, OnRetreatConfirmed);
            }
        }

        #region HUD Logic

        //Actions upon simulation started
        public void OnCombatSimulationStarted()
        {
            // Replay and spectate get playback controls instead of the countdown timer; attacks
            // get the timer and command point tracking.
            if (View.CombatMode == ECombatMode.Replay || View.CombatMode == ECombatMode.Spectate)
            {
                
                // Guided counter attacks skip the spectate control window. They run at Times4
                // while the spectate feed is delayed and at Normal otherwise, with the replay
                // frame in live mode.
                if(!View.IsGuidedCounterAttack())
                {
                    var iSteps = 0;
                    long iFirstAttackerInteractionStep = 0;
                    // A replay with a report uses its recorded length and first attacker
                    // interaction step. Otherwise the standard duration is converted to steps,
                    // e.g. 180 seconds at 10 steps per second gives 1800 steps, with a first
                    // interaction step of 0.
                    if (View.CombatMode == ECombatMode.Replay && View.ReplayCombatReport != null)
                    {
                        iSteps = View.ReplayCombatReport.CombatLengthSteps;
                        iFirstAttackerInteractionStep = View.ReplayCombatReport.FirstAttackerInteractionStep;
                    }
                    else
                    {
                        iSteps = MDMain.Instance.Combat.StandardDurationSeconds * MDMain.Instance.Combat.StepsPerSecond;
                    }
                    m_wndSpectateControl.Open(iSteps, iFirstAttackerInteractionStep);

                    m_wndSpectateControl.OnUIUpdateTick(); //DO THIS AT THE END will adjust the visibility of forecast end timer
                }
                else
                {
                    View.SetCombatSpeed(View.IsSpectateDelayed ? ESpectateSpeed.Times4 : ESpectateSpeed.Normal);

                    SetSpectateLiveMode(true, View.CombatMode);
                }
            }
            else
            {
                m_wndCombatTimer.SetHeadline(Localization.Translate("battle ends in"));
                // Counts down the standard combat length in steps, starting from step 0.
                m_wndCombatTimer.Open(MDMain.Instance.Combat.StandardDurationSeconds*MDMain.Instance.Combat.StepsPerSecond, 0L);

                //DO THIS AT THE END will adjust the visibility of forecast end timer
                m_wndCombatTimer.OnUIUpdateTick(); 

                //Using GameState.Attack instead of replay and spectate because replay and spectate both should show the enemies data for the time.

                // Hide on simulate as in some scenarios where the simulation is restarted (like replay/spectate) it would show
                // the defenders info, but we want the data to be updated as soon as the combat loading is done
                // This is a minor tradeoff in regards to performance and simplicity

                MainUI mainUI = Application.Instance.MainUI;
                mainUI.UpdateDefender(View.CombatController);

                Frontend.UI.Util.ResourceContainer cmdpoints = mainUI.MainWindow.CommandPointsContainer;
                // Sets the intermediate command points to the full storage at combat start;
                // DeactiveInternal resets the value to 0.
                cmdpoints.IntermediateValue = cmdpoints.Storage;
            }
            
            // The info window opens in every mode, but only attacks get the unit bar; Spectate and
            // Replay have no case in the switch.
            m_wndCombatInfo.Open(View.CombatController);

            switch (View.CombatMode)
            {
                case ECombatMode.Attack:
                    m_wndUnitBar.Open();
                    break;
            }
        }

        public void OnCombatSimulationStopped()
        {
            m_wndCombatTimer.Close();
        }

        /// <summary>
        /// Closes each marker before disposing it, then empties the map, so later calls with the
        /// same positions create new windows.
        /// </summary>
        public void ClearGuideDistanceMarkers()
        {
            foreach (DistanceMarkerWindow<CombatUI, CombatView> distanceMarkerWindow in m_GuideDistanceMarkerWindows.Values)
            {
                distanceMarkerWindow.Close();
                distanceMarkerWindow.Dispose();
            }
            m_GuideDistanceMarkerWindows.Clear();
        }

        /// <summary>
        /// Looks up a marker by exact position. A new marker is named after the current marker
        /// count, e.g. the third distinct position gets "2". An existing marker is reopened at its
        /// position. _WorldPositionObject is used only when the window is first created.
        /// </summary>
        public void OpenOrCreateGuideDistanceMarker(Vector3 _positionWorld, IPositionWorld _WorldPositionObject = null)
        {
            DistanceMarkerWindow<CombatUI, CombatView> window;

            if (!m_GuideDistanceMarkerWindows.TryGetValue(_positionWorld, out window))
            {
                window = new AchievementDistanceMarkerWindow<CombatUI, CombatView>(this, m_GuideDistanceMarkerWindows.Count.ToString(), _WorldPositionObject);
                m_GuideDistanceMarkerWindows.Add(_positionWorld, window);
            }
            window.Open(_positionWorld, false);
        }

        /// <summary>
        /// Unknown positions are ignored. A found marker is closed, disposed and removed, so the
        /// position can be used again.
        /// </summary>
        public void DisposeGuideDistanceMarker(Vector3 _positionWorld)
        {
            DistanceMarkerWindow<CombatUI, CombatView> window;
            if (m_GuideDistanceMarkerWindows.TryGetValue(_positionWorld, out window))
            {
                window.Close();
                window.Dispose();
                m_GuideDistanceMarkerWindows.Remove(_positionWorld);
            }
        }

        #endregion
        public void OpenCombatResultWindow(CombatController _CombatController)
        {
            m_wndCombatResult.Open(_CombatController);
        }

        /// <summary>
        /// Replay has no case here, so finishing a replay leaves the UI as it is.
        /// </summary>
        public void OnCombatFinished(CombatController _combatController)
        {
            switch (View.CombatMode)
            {
                // Attacks force-close any pending retreat question. They open the boss unlock
                // window when the result names a loot item id above 0 and the setup's NpcBaseType
                // equals 6, and the normal result window otherwise.
                case ECombatMode.Attack:
                    // remove potentially open retreat confirmation
                    m_wndRetreatConfirmation.ForceClose();
                    //Boss mission: Player win -> show boss unlock window
                    if (_combatController.CombatReport.SimCombatResult.IdMDItemLoot > 0 && _combatController.Simulation.Setup.NpcBaseType == 6)
                    {
                        Application.Instance.MainUI.OpenBossUnlockWindow(_combatController.CombatReport.SimCombatResult.IdMDItemLoot, _combatController, false);
                        
                    }
                    else
                    {
                        OpenCombatResultWindow(_combatController);
                    }
                    break;

                case ECombatMode.Spectate:
                    // Spectating ends with a view switch. It goes back to the region when there
                    // was no defending player (id 0 or below) and the HQ was destroyed. It goes to
                    // the own base when the spectated player base is the own main base, and to
                    // that base in scout mode otherwise.
                    if (_combatController.Simulation.Setup.DefenderPlayerId <= 0 && _combatController.Simulation.CombatResult == CombatSimulation.ECombatResult.HQDestroyed)
                    {
                        Application.Instance.SwitchToView(EViewType.Region);
                    }
                    else
                    if (View.CurrentBaseType == CombatSetup.ETargetType.PlayerBase && DataManager.OwnPlayer.MainBase == View.CurrentBaseId)
                    {
                        Application.Instance.SwitchToView(EViewType.Base, new BaseViewParameter(EBaseViewMode.OwnBase, View.CurrentBaseId, View.CurrentBaseType));
                    }
                    else
                    {
                        Application.Instance.SwitchToView(EViewType.Base, new BaseViewParameter(EBaseViewMode.Scout, View.CurrentBaseId, View.CurrentBaseType));
                    }
                    break;
            }
        }

        #region Callbacks

        //Callback from the message confirmation window when the player pressed the confirm or cancel button
        private void OnRetreatConfirmed(bool _bResult)
        {
            // Only a confirmed answer retreats; cancel leaves the combat running.
            if (_bResult)
            {
                View.Retreat();
            }
        }

        /// <summary>
        /// Mirrors playout free mode into the unit bar's drag state.
        /// </summary>
        public void OnChangePlayOutFreeModeActive(bool _bActive)
        {
            m_wndUnitBar.IsInDragMode = _bActive;
        }

        public bool GetUnitBarDragInWindow()
        {
            return m_wndUnitBar.DragWasInsideWindow;
        }

        public void SetUnitBarDragInWindow(bool _bInside)
        {
            m_wndUnitBar.DragWasInsideWindow = _bInside;
        }

        public void OnTacticalWeaponResourceChanged(long _iAmount)
        {
            m_wndUnitBar.OnTacticalWeaponResourceChanged(_iAmount);
        }

        public void OnPlayoutArmyPointsResourceChanged(long _iAmount)
        {
            m_wndUnitBar.OnPlayoutArmyPointsResourceChanged(_iAmount);
        }

        public void ModifyLoot(EResourceType _eType, long _iAmount)
        {
            m_wndLootOverview.ModifyResource(_eType, _iAmount);
        }

        public void PlayCommandPointsCollectEffect()
        {
            m_wndUnitBar.PlayCommandPointsCollectEffect();
        }

        public void PlayCommandPointsGainEffect()
        {
            m_wndUnitBar.PlayCommandPointsGainEffect();
        }

        public void PlayTacticalWeaponPointsGainEffect()
        {
            m_wndUnitBar.PlayTacticalWeaponPointsGainEffect();
        }

        /// <summary>
        /// Looks up the item's static data and plays a gain effect for each matching effect type;
        /// an item that grants both command and tactical weapon points plays both effects.
        /// </summary>
        public void OnItemUsed(short _iIdMDItem)
        {
            var item = MDMain.Instance.Items.GetById(_iIdMDItem);
            if (item.Effects.Any(el => el.ItemEffect == EItemEffect.GrantCommandPoints))
            {
                PlayCommandPointsGainEffect();
            }
            if (item.Effects.Any(el => el.ItemEffect == EItemEffect.GrantTacticalWeaponPoints))
            {
              PlayTacticalWeaponPointsGainEffect();
            }
          }

        #endregion

        /// <summary>
        /// Closes only the attack HUD windows. The spectate control, replay frame, result window
        /// and entity HUDs are left untouched.
        /// </summary>
        public void HideCombatUI()
        {
            m_wndCombatTimer.Close();
            m_wndUnitBar.Close();
            m_wndLootOverview.Close();
            m_wndCombatInfo.Close();
        }

        public int SelectedUnitBarButtonItemId
        {
            get { return m_wndUnitBar.SelectedButtonItemId; }
        }

        public EUnitBarButtonItemType SelectedUnitBarButtonItemType
        {
            get { return m_wndUnitBar.SelectedButtonItemType; }
        }

        public void SetSpectateLiveMode(bool _bSpectateLivemode, ECombatMode _eCombatMode)
        {
            m_wndReplayFrame.SetSpectateLivemode(_bSpectateLivemode, _eCombatMode);
        }

        public CombatTimerWindow CombatTimerWindow
        {
            get { return m_wndCombatTimer; }
        }

        public SpectateControlWindow SpectateControlWindow
        {
            get { return m_wndSpectateControl; }
        }

        public LootOverviewWindow<CombatUI> LootOverviewWindow
        {
            get { return m_wndLootOverview; }
        }

        public CombatResultWindow CombatResultWindow
        {
            get { return m_wndCombatResult; }
        }

        public UnitBarCombatWindow CombatUnitBar
        {
            get { return m_wndUnitBar; }
        }

        /// <summary>
        /// Schedules the update for the unit bar window, needed if the loot data is loaded after we open the window
        /// </summary>
        public void ScheduleUnitBarWindowUpdate()
        {
            m_wndUnitBar.Dirty = true;
        }

        /// <summary>
        /// In drag mode the markers fade: the previous category's non-offense entities fade out and
        /// the new category's fade in. Outside drag mode all target markers are hidden at once and
        /// the new ones are shown directly. In both branches the enum's default value means no
        /// category, and the new category is stored either way.
        /// </summary>
        public void ShowPreferedTarget(EUnitCategory _eUnitCategory, bool _bDragMode)
        {
            // remove previous unit square
            if (_bDragMode)
            {
                if (m_eCurrentShownPreferedTarget != default(EUnitCategory))
                {
                    List<VisEntity> aOldPreferedEntities = View.GetNoneOffenseEntitiesByAttachedUnitCategory(m_eCurrentShownPreferedTarget);
                    foreach (VisEntity visEntity in aOldPreferedEntities)
                    {
                        m_CombatEntityInformationHUDController.SetTargetMarkerVisibleStatus(visEntity, Windows.Shared.EPreferedTargetMarkerHUDStatus.FadeOutCombat);
                    }
                }

                if (_eUnitCategory != default(EUnitCategory))
                {
                    List<VisEntity> aNewPreferedEntities = View.GetNoneOffenseEntitiesByAttachedUnitCategory(_eUnitCategory);
                    foreach (VisEntity visEntity in aNewPreferedEntities)
                    {
                        m_CombatEntityInformationHUDController.SetTargetMarkerVisibleStatus(visEntity, Windows.Shared.EPreferedTargetMarkerHUDStatus.FadeInCombat);
                    }
                }
            }
            else
            {
                m_CombatEntityInformationHUDController.HideAllTargetMarkers();
                if (_eUnitCategory != default(EUnitCategory))
                {
                    List<VisEntity> aNewPreferedEntities = View.GetNoneOffenseEntitiesByAttachedUnitCategory(_eUnitCategory);
                    foreach (VisEntity visEntity in aNewPreferedEntities)
                    {
                        m_CombatEntityInformationHUDController.SetTargetMarkerVisibleStatus(visEntity, Windows.Shared.EPreferedTargetMarkerHUDStatus.Visible);
                    }
                }
            }

            m_eCurrentShownPreferedTarget = _eUnitCategory;
        }

        public void PlayTacticalWeaponResourceCollectEffect()
        {
            m_wndUnitBar.PlayTacticalWeaponPointsCollectEffect();
        }

        public void UpdateBuildingHealthRatio(VisObject _visObject, float _fRatio)
        {
            m_CombatEntityInformationHUDController.SetHealthRatio(_visObject, _fRatio);
        }

        public void DisposeCombatEntityHUD(VisObject _visObject)
        {
            m_CombatEntityInformationHUDController.DisposeEntityHUD(_visObject);
        }

        public void DisposeAllsEnityHUDs()
        {
            m_CombatEntityInformationHUDController.DisposeAll();
        }

        /// <summary>
        /// Each popup is named from the list count at creation, e.g. "0" for the first when none
        /// are tracked, and opens at once at the world position.
        /// </summary>
        public void AddPlayoutCostsWindow(Vector3 _positionWorld, float _fAmount, CombatSceneManager.EUnitChangeReason _eReason, EResourceType _type)
        {
            var window = new PlayoutCostsWindow(this, m_PlayoutCostsWindows.Count.ToString());
            m_PlayoutCostsWindows.Add(window);
            window.Open(_positionWorld, _fAmount, _eReason, _type);
        }

        /// <summary>
        /// Disposes only windows this UI still tracks, so removing the same window a second time
        /// does nothing.
        /// </summary>
        public void RemovePlayoutCostsWindow(PlayoutCostsWindow _window)
        {
            if (m_PlayoutCostsWindows.Remove(_window))
                _window.Dispose();
        }

        public Vector2 GetResourceIconScreenPosition(EResourceType _type)
        {
            return m_wndUnitBar.GetResourceIconScreenPosition(_type);
        }

        /// <summary>
        /// Keys of LOOKUP_SPECTATE_SPEED; Paused maps to the multiplier 0.
        /// </summary>
        public enum ESpectateSpeed
        {
            Paused,
            Normal,
            Times2,
            Times4,
        }

        /// <summary>
        /// No static state: nothing to clear on a version change.
        /// </summary>
        internal static void VersionChangeReset()
        {
        }
    }
}
