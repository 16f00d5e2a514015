/*
 * Drives the replay and spectate control bar for a running combat view. Open stores the combat
 * length and start offset, and sets up the buttons for the current combat mode. It fills the
 * player panels from the combat setup, subscribes to simulation and view events, and then shows
 * the window. OnNextFrame turns the simulation's current step into a remaining-time label. Button
 * clicks route through OnButtonClicked into speed, pause, restart, live-mode and player-info
 * actions. Close unsubscribes the same handlers and resets speed, so each Open should be paired
 * with a Close to avoid attaching the event handlers twice.
 */
using System;
using Frontend.Data;
using Magma.NUI;
using Magma.NUI.Proxy;
using SyraLin.Localization;
using GameStaticData;
using Frontend.UI.Util;
using Frontend.UI.Windows.Combat.UnitBarWindow;
using SimulationShared.Combat;
using Frontend;

namespace Frontend.UI.Windows.Combat
{
    public class SpectateControlWindow : Window<CombatUI>
    {
        /// <summary>
        /// Last speed chosen through SetSpectateSpeed; pausing does not overwrite it, so resuming
        /// and fast-forward cycling continue from this value.
        /// </summary>
        private CombatUI.ESpectateSpeed m_eSpectateSpeed = CombatUI.ESpectateSpeed.Normal;
        /// <summary>
        /// Added to the displayed step only while the simulation still reports step 0, so a replay
        /// that starts partway through shows the right remaining time before the first step runs.
        /// </summary>
        private long m_iReplayStartOffsetStep;
        private int m_iFullCombatLengthSteps;
        private int m_iTickCnt = 0;
        /// <summary>
        /// Last whole-second value pushed to the time label; -1 means nothing has been shown yet
        /// and forces a refresh on the next frame.
        /// </summary>
        private int m_iDisplaySeconds;

        /// <summary>
        /// The layout path must match the one preloaded in PreloadElements; the click handler is
        /// registered once here and serves every later Open.
        /// </summary>
        public SpectateControlWindow(CombatUI _combatUI)
            : base(_combatUI, "GUI/Combat/ReplayControlWindow.raw.nui", EWindowLayer.ContextMenu, "", true)
        {
            EventHandlers[Magma.NUI.Events.EventType.ControlClicked] = OnButtonClicked;
        }

        public static void PreloadElements(SyraLin.Util.PreloadTracker _tracker)
        {
            AddTemplate(_tracker, "GUI/Combat/ReplayControlWindow.raw.nui", false);
        }

        /// <summary>
        /// Call order matters: fields are set first so OnNextFrame sees the new length, the
        /// mode-specific setup runs before InitLayout, and handlers are attached before the window
        /// is shown.
        /// </summary>
        public void Open(int _iFullCombatLengthSteps, long _iReplayStartOffsetStep = 0)
        {
            // Resetting to -1 makes the first OnNextFrame after opening update the time label,
            // even on an odd tick.
            m_iDisplaySeconds = -1;
            m_iFullCombatLengthSteps = _iFullCombatLengthSteps;
            m_iReplayStartOffsetStep = _iReplayStartOffsetStep;
            // Spectate shows the live-mode buttons, and a delayed spectate starts at Times4 speed;
            // every other mode forces live mode off and Normal speed.
            if (UI.View.CombatMode == Frontend.View.ECombatMode.Spectate)
            {
                //Show Live Mode Buttons
                SetLiveModeButtonVisible(true);

                SetDelayed(UI.View.IsSpectateDelayed);
                SetSpectateSpeed(UI.View.IsSpectateDelayed ? CombatUI.ESpectateSpeed.Times4 : CombatUI.ESpectateSpeed.Normal);
            }
            else
            {
                Application.Instance.CombatView.UI.SetSpectateLiveMode(false, UI.View.CombatMode);
                //Hide Live Mode Buttons
                SetLiveModeButtonVisible(false);

                SetSpectateSpeed(CombatUI.ESpectateSpeed.Normal);
                // Replay additionally enables fast-forward and hides the live-mode button, because
                // a replay has no live edge to jump to.
                if (UI.View.CombatMode == Frontend.View.ECombatMode.Replay)
                {
                    InitLayoutForReplayMode();
                }
            }
            ShowWaiting(false);
            InitLayout();
            // These subscriptions must be mirrored in Close; opening twice without closing would
            // run each label update twice per change.
            CombatSimulation combatSim = UI.View.CombatController.Simulation;
            combatSim.TacticalWeaponResourceChanged += OnTacticalWeaponResourceChanged;
            combatSim.CommandPointsChanged += OnCommandPointsChanged;

            UI.View.ModeChanged += OnViewCombatModeChanged;

            base.Open(false);
        }

        /// <summary>
        /// Fired on the view's mode change; it returns to Normal speed and, when switching into
        /// Replay, applies the replay button layout.
        /// </summary>
        void OnViewCombatModeChanged()
        {
            SetSpectateSpeed(CombatUI.ESpectateSpeed.Normal);
            Frontend.View.ECombatMode combatMode = Application.Instance.CombatView.CombatMode;
            if (combatMode == Frontend.View.ECombatMode.Replay)
            {
                InitLayoutForReplayMode();
            }
        }

        /// <summary>
        /// Resets speed and live mode before unsubscribing, and null-checks the controller and
        /// simulation, since they may already be gone when the window closes.
        /// </summary>
        public void Close()
        {
            SetSpectateSpeed(CombatUI.ESpectateSpeed.Normal);
            Application.Instance.CombatView.UI.SetSpectateLiveMode(false, UI.View.CombatMode);
            if (UI.View.CombatController != null)
            {
                CombatSimulation combatSim = UI.View.CombatController.Simulation;
                if (combatSim != null)
                {
                    combatSim.TacticalWeaponResourceChanged -= OnTacticalWeaponResourceChanged;
                    combatSim.CommandPointsChanged -= OnCommandPointsChanged;
                }
            }
            UI.View.ModeChanged -= OnViewCombatModeChanged;
            Close(false);
        }

        /// <summary>
        /// A non-delayed stream is already at the live edge, so speed drops to Normal, and both the
        /// go-to-live and fast-forward buttons are enabled only while delayed.
        /// </summary>
        public void SetDelayed(bool _bDelayed)
        {
            if (!_bDelayed)
            {
                SetSpectateSpeed(CombatUI.ESpectateSpeed.Normal);
            }
            NuiManager.Instance.SendUpdate(_factory =>
            {
                ButtonProxy buttonGotoLive = _factory.Create<ButtonProxy>(Name + ".btnLiveMode@");
                buttonGotoLive.Enabled = _bDelayed;

                SetBtnFFEnabled(_factory, _bDelayed);
            });
            // Live mode is the inverse of the delay flag: delayed means not live.
            Application.Instance.CombatView.UI.SetSpectateLiveMode(!_bDelayed, Application.Instance.CombatView.CombatMode);
        }

        /// <summary>
        /// Recomputes remaining time on every second frame, or on any frame while m_iDisplaySeconds
        /// is still -1 after Open, and only redraws the label when the whole-second value changes.
        /// </summary>
        public override void OnNextFrame(float _deltaTime)
        {
            m_iTickCnt++;
            if (m_iDisplaySeconds < 0 || m_iTickCnt % 2 == 0)
            {
                CombatSimulation sim = UI.View.CombatController.Simulation;
                if (sim != null)
                {
                    long currentCombatStep = sim.CombatStep;
                    if (currentCombatStep == 0)
                    {
                        // Set offset if combat is not started
                        currentCombatStep += m_iReplayStartOffsetStep;
                    }
                    // Remaining steps are divided by steps per second with integer division and
                    // clamped at 0. For example, with 3000 total steps, current step 1200 and 10
                    // steps per second, (3000-1200)/10 = 180 seconds; past the end the negative
                    // result becomes 0.
                    int iNewDisplaySeconds = Math.Max(0, (m_iFullCombatLengthSteps - (int)currentCombatStep) / MDMain.Instance.Combat.StepsPerSecond);
                    if (iNewDisplaySeconds != m_iDisplaySeconds)
                    {
                        m_iDisplaySeconds = iNewDisplaySeconds;
                        UpdateDisplayedTime();
                    }
                }
            }
            base.OnNextFrame(_deltaTime);
        }

        /// <summary>
        /// Switch index 1 shows the waiting message and index 0 hides it.
        /// </summary>
        public void ShowWaiting(bool _bShow)
        {
            NuiManager.Instance.SendUpdate(factory =>
            {
                SwitchProxy switchProxy = factory.Create<SwitchProxy>(Name + "@swtShowWaitingMessage");
                switchProxy.CurrentIndex = _bShow ? 1 : 0;
            });
        }

        /// <summary>
        /// The label shows the lookup speed truncated to an int, so a factor of 2.0 shows "2". The
        /// play/pause switch is reset to index 0, the playing state, because any speed change also
        /// resumes play.
        /// </summary>
        private void SetSpectateSpeed(CombatUI.ESpectateSpeed _eSpeed)
        {
            float fSpeed = UI.LOOKUP_SPECTATE_SPEED[_eSpeed];
            UI.View.SetCombatSpeed(_eSpeed);
            NuiManager.Instance.SendUpdate(_factory =>
            {
                LabelProxy lblSpeed = _factory.Create<LabelProxy>(Name + ".lblFF@");
                lblSpeed.Text = (int)fSpeed + "";

                SwitchProxy switchPlayPause = _factory.Create<SwitchProxy>(Name + ".swtPlayPause@");
                switchPlayPause.CurrentIndex = 0;
            });

            // Stored after applying so SetPause(false) and OnClickFastForward can reapply or
            // advance from it.
            m_eSpectateSpeed = _eSpeed;
        }

        /// <summary>
        /// Index 0 shows the live-mode buttons and index 1 hides them, which is the reverse of the
        /// waiting switch.
        /// </summary>
        private void SetLiveModeButtonVisible(bool _bVisible)
        {
            NuiManager.Instance.SendUpdate(factory =>
            {
                SwitchProxy switchLiveMode = factory.Create<SwitchProxy>(Name + ".swtLiveMode@");
                switchLiveMode.CurrentIndex = _bVisible ? 0 : 1;
            });
        }

        /// <summary>
        /// Pausing sets the view speed directly instead of going through SetSpectateSpeed, so
        /// m_eSpectateSpeed keeps the pre-pause speed. Resuming reapplies that speed and restores
        /// live mode only if the spectate is not delayed.
        /// </summary>
        void SetPause(bool _bIsPaused)
        {
            if (_bIsPaused)
            {
                UI.View.SetCombatSpeed(CombatUI.ESpectateSpeed.Paused);
                UI.SetSpectateLiveMode(false, UI.View.CombatMode);
            }
            else
            {
                SetSpectateSpeed(m_eSpectateSpeed);
                UI.SetSpectateLiveMode(!UI.View.IsSpectateDelayed, UI.View.CombatMode);
            }

            NuiManager.Instance.SendUpdate(_factory =>
            {
                SwitchProxy switchPlayPause = _factory.Create<SwitchProxy>(Name + ".swtPlayPause@");
                switchPlayPause.CurrentIndex = _bIsPaused ? 1 : 0;
            });
        }

        /// <summary>
        /// Takes the caller's factory so it can run inside an existing SendUpdate batch.
        /// </summary>
        private void SetBtnFFEnabled(ProxyFactory _factory, bool _bEnabled)
        {
            ButtonProxy buttonFastForward = _factory.Create<ButtonProxy>(Name + ".btnFF@");
            buttonFastForward.Enabled = _bEnabled;
        }

        /// <summary>
        /// Only Spectate and Replay have a restart; in any other mode the click does nothing.
        /// </summary>
        private void RestartReplay()
        {
            switch (UI.View.CombatMode)
            {
                case Frontend.View.ECombatMode.Spectate:
                    UI.View.RestartSpectate();
                    break;
                case Frontend.View.ECombatMode.Replay:
                    UI.View.RestartCombatReplay();
                    break;
            }
        }

        /// <summary>
        /// Only sets the controller's flag; the controller carries out the jump.
        /// </summary>
        private void GoToLiveMode()
        {
            UI.View.CombatController.GoToLiveMode = true;
        }

        /// <summary>
        /// Cycles Normal to Times2 to Times4 and back to Normal; any other stored speed leaves the
        /// click without effect.
        /// </summary>
        private void OnClickFastForward()
        {
            switch (m_eSpectateSpeed)
            {
                case CombatUI.ESpectateSpeed.Normal:
                    SetSpectateSpeed(CombatUI.ESpectateSpeed.Times2);
                    break;
                case CombatUI.ESpectateSpeed.Times2:
                    SetSpectateSpeed(CombatUI.ESpectateSpeed.Times4);
                    break;
                case CombatUI.ESpectateSpeed.Times4:
                    SetSpectateSpeed(CombatUI.ESpectateSpeed.Normal);
                    break;
            }
        }

        /// <summary>
        /// When Version.UseOldVersion is set, the click goes to OnButtonClicked_old, which handles
        /// the same button names with the same actions.
        /// </summary>
        private void OnButtonClicked(Magma.NUI.Events.EventProperties _eventProperties)
        {
            if (Version.UseOldVersion)
            {
                OnButtonClicked_old(_eventProperties);
                return;
            }

            switch (_eventProperties.SourceName)
            {
                case "btnFF":
                    OnClickFastForward();
                    break;
                case "btnPlay":
                    SetPause(false);
                    break;
                case "btnPause":
                    SetPause(true);
                    break;
                case "btnRestartReplay":
                    RestartReplay();
                    break;
                case "btnLiveMode":
                    GoToLiveMode();
                    break;
                case "btnPlayerInfoAttacker":
                    {
                        CombatSimulation combatSim = UI.View.CombatController.Simulation;

                        // Check if Attacker is a Base
                        long iBaseIdAttacker = combatSim.Setup.AttackerBaseId;
                        // Info is offered only when the attacker is a base (id > 0). A real
                        // attacker player opens that base's window; otherwise the counter-attack
                        // view is opened with the controller's attacker name and tech level.
                        if (iBaseIdAttacker > 0)
                        {
                            Application application = Application.Instance;

                            long attackerPlayerId = combatSim.Setup.AttackerPlayerId;
                            if (attackerPlayerId > 0)
                            {
                                application.RegionView.UI.BaseInformationWindow.Open(iBaseIdAttacker);
                            }
                            else
                            {
                                application.RegionView.UI.BaseInformationWindow.OpenCounterAttack(UI.View.CombatController.AttackerPlayerName, combatSim.Setup.AttackerTechLevel);
                            }
                        }
                    }
                    break;
                case "btnPlayerInfoDefender":
                    {
                        CombatSimulation combatSim = UI.View.CombatController.Simulation;
                        
                        // Check if Defender is a Base
                        long iBaseIdDefender = combatSim.Setup.DefenderBaseId;
                        // The defender's target type picks the window: NPC bases and own forts use
                        // the outpost window, and player bases use the base window. Any other type
                        // opens nothing.
                        if (iBaseIdDefender > 0)
                        {
                            Application application = Application.Instance;
                            CombatSetup.ETargetType currentBaseType = UI.View.CurrentBaseType;

                            if (currentBaseType == CombatSetup.ETargetType.NPCBase || currentBaseType == CombatSetup.ETargetType.OwnFort)
                            {
                                application.RegionView.UI.OutpostInformationWindow.Open(iBaseIdDefender);
                            }
                            else if (currentBaseType == CombatSetup.ETargetType.PlayerBase)
                            {
                                application.RegionView.UI.BaseInformationWindow.Open(iBaseIdDefender);
                            }
                        }
                    }
                    break;
            }
        }

        /**
         * Updates the Unratiated CommandPoints Label during the Replay.
         */
        private void OnCommandPointsChanged(long _iValue)
        {
            NuiManager.Instance.SendUpdate(factory =>
            {
                LabelProxy label = factory.Create<LabelProxy>(string.Format("{0}@lblCombatPoints", Name));
                label.Text = _iValue + "";
            });
        }

        /**
         * Updates the Unratiated TacticalWeaponPoints Label during the Replay.
         */
        private void OnTacticalWeaponResourceChanged(long _iValue)
        {
            NuiManager.Instance.SendUpdate(factory =>
            {
                LabelProxy label = factory.Create<LabelProxy>(string.Format("{0}@lblTacticalWeaponPoints", Name));
                label.Text = _iValue + "";
            });
        }

        /// <summary>
        /// Replay has no live mode, so live mode is forced off, fast-forward is always enabled, and
        /// the live-mode buttons are hidden.
        /// </summary>
        private void InitLayoutForReplayMode()
        {
            //No Live Mode in the Replay, so there is no button to Enable
            UI.SetSpectateLiveMode(false, Frontend.View.ECombatMode.Replay);

            NuiManager.Instance.SendUpdate(_factory =>
            {
                SetBtnFFEnabled(_factory, true);
            });

            SetLiveModeButtonVisible(false);
        }

        /// <summary>
        /// Fills both player panels, the timer headline and the defence boost, then primes the two
        /// resource labels with the simulation's current values through the same handlers that
        /// later receive change events.
        /// </summary>
        private void InitLayout()
        {
            CombatController ctrl = UI.View.CombatController;
            CombatSetup setup = ctrl.Simulation.Setup;
            GameState.IPlayer ownPlayer = DataManager.OwnPlayer;

            string sPlayerNameAttacker = ctrl.AttackerPlayerName;
            long attackerPlayerId = ctrl.AttackerPlayerId;
            long defenderPlayerId = ctrl.DefenderPlayerId;

            // Identity is decided by comparing player ids with the local player's id, so "You"
            // replaces the name on whichever side the local player is on.
            bool bIsDefenderMe = defenderPlayerId == ownPlayer.PlayerId;
            bool bAttackerMe = attackerPlayerId == ownPlayer.PlayerId;

            string sPlayerNameDefender = "";
            // Defender name fallback chain: a defender player id > 0 gives "You" or the player
            // name; otherwise an owner id > 0 gives the owner's fort label; otherwise the NPC base
            // type gives the translated base name.
            if (ctrl.DefenderPlayerId > 0)
            {
                sPlayerNameDefender = bIsDefenderMe ? Localization.Translate("You") : ctrl.DefenderPlayerName;
            }
            else if (ctrl.DefenderOwnerPlayerId > 0) 
            {
                sPlayerNameDefender = Localization.TranslateFormat("XsFort", ctrl.DefenderOwnerPlayerName);
            }
            else
            {
                sPlayerNameDefender = CombatReport.GetTranslatedNPCBaseDisplayName((ENPCBaseType)setup.NpcBaseType);
            }

            // Attacker name: "You" for the local player, the npcFaction text when the controller
            // has no name, otherwise the name itself.
            sPlayerNameAttacker = bAttackerMe ? Localization.Translate("You") : string.IsNullOrEmpty(sPlayerNameAttacker) ? Localization.Translate("npcFaction") : sPlayerNameAttacker;

            int iTargetHPBoost = setup.DefenderBoostPercent;

            string sTimerHeadline = "";
            Frontend.View.ECombatMode combatMode = Application.Instance.CombatView.CombatMode;
            if (combatMode == Frontend.View.ECombatMode.Replay)
            {
                sTimerHeadline = Localization.Translate("replay ends in");
            }
            else
            {
                sTimerHeadline = Localization.Translate("battle ends in");
            }

            NuiManager.Instance.SendUpdate(factory =>
            {
                LabelProxy label = factory.Create<LabelProxy>(string.Format("{0}@lblPlayerNameAttacker", Name));
                label.Text = sPlayerNameAttacker;
                LabelProxy labelPlayerStatus = factory.Create<LabelProxy>(string.Format("{0}@lblPlayerLevelAttacker", Name));
                labelPlayerStatus.Text = setup.AttackerTechLevel + "";

                BitmapProxy bmpBgrAttacker = factory.Create<BitmapProxy>(string.Format("{0}@bmpBgrAttacker", Name));
                bmpBgrAttacker.Color = NUIColors.GetFactionColor(setup.AttackerPlayerId, setup.AttackerAllianceId);

                LabelProxy labelDefenderPlayer = factory.Create<LabelProxy>(string.Format("{0}@lblPlayerNameDefender", Name));
                labelDefenderPlayer.Text = sPlayerNameDefender;
                LabelProxy labelDefenderPlayerStatus = factory.Create<LabelProxy>(string.Format("{0}@lblPlayerLevelDefender", Name));
                labelDefenderPlayerStatus.Text = setup.DefenderTechLevel + "";

                // The defender's panel colour uses the owner's id when one exists, so a fort is
                // coloured by its owner rather than by the defender player id.
                long iFactionIdDefender = setup.DefenderPlayerId;
                if (setup.DefenderOwnerPlayerId > 0)
                {
                    iFactionIdDefender = setup.DefenderOwnerPlayerId;
                }
                BitmapProxy bmpBgrDefender = factory.Create<BitmapProxy>(string.Format("{0}@bmpBgrDefender", Name));
                bmpBgrDefender.Color = NUIColors.GetFactionColor(iFactionIdDefender, setup.DefenderAllianceId);

                LabelProxy timerHeadlineLabel = factory.Create<LabelProxy>(Name + "@lblTimerHeadline");
                timerHeadlineLabel.Text = sTimerHeadline;


                // Switch index 0 shows the HP boost label, and index 1 hides it when the boost
                // percent is 0 or less.
                SwitchProxy switchProxy = factory.Create<SwitchProxy>(Name + "@swtDefBoostVisible");

                if (iTargetHPBoost > 0)
                {
                    switchProxy.CurrentIndex = 0;

                    LabelProxy labelHPBoost = factory.Create<LabelProxy>(Name + "@lblHPBoost");
                    labelHPBoost.Text = Localization.TranslateFormat("PlusXHPBoost", Numbers.Format(iTargetHPBoost));
                }
                else
                {
                    switchProxy.CurrentIndex = 1;
                }
            });

            OnCommandPointsChanged(ctrl.Simulation.CommandPoints);
            OnTacticalWeaponResourceChanged(ctrl.Simulation.TacticalWeaponResourceAmount);
        }

        /// <summary>
        /// The second FormatSeconds argument is true once the remaining time is 60 seconds or more.
        /// </summary>
        private void UpdateDisplayedTime()
        {
            NuiManager.Instance.SendUpdate(factory =>
            {
                LabelProxy labelProxy = factory.Create<LabelProxy>(Name + "@lblTime");

                labelProxy.Text = Frontend.UI.Util.Time.FormatSeconds(m_iDisplaySeconds, m_iDisplaySeconds > 59, true);
            });
        }

        /// <summary>
        /// Used when Version.UseOldVersion is set; it handles the same button names in the same way
        /// as OnButtonClicked.
        /// </summary>
        void OnButtonClicked_old(Magma.NUI.Events.EventProperties _eventProperties)
        {
            switch (_eventProperties.SourceName)
            {
                case "btnFF":
                    OnClickFastForward();
                    break;
                case "btnPlay":
                    SetPause(false);
                    break;
                case "btnPause":
                    SetPause(true);
                    break;
                case "btnRestartReplay":
                    RestartReplay();
                    break;
                case "btnLiveMode":
                    GoToLiveMode();
                    break;
                case "btnPlayerInfoAttacker":
                    {
                        CombatSimulation combatSim = UI.View.CombatController.Simulation;

                        // Check if Attacker is a Base
                        long iBaseIdAttacker = combatSim.Setup.AttackerBaseId;
                        if (iBaseIdAttacker > 0)
                        {
                            Application application = Application.Instance;

                            long attackerPlayerId = combatSim.Setup.AttackerPlayerId;
                            if (attackerPlayerId > 0)
                            {
                                application.RegionView.UI.BaseInformationWindow.Open(iBaseIdAttacker);
                            }
                            else
                            {
                                application.RegionView.UI.BaseInformationWindow.OpenCounterAttack(UI.View.CombatController.AttackerPlayerName, combatSim.Setup.AttackerTechLevel);
                            }
                        }
                    }
                    break;
                case "btnPlayerInfoDefender":
                    {
                        CombatSimulation combatSim = UI.View.CombatController.Simulation;
                        
                        // Check if Defender is a Base
                        long iBaseIdDefender = combatSim.Setup.DefenderBaseId;
                        if (iBaseIdDefender > 0)
                        {
                            Application application = Application.Instance;
                            CombatSetup.ETargetType currentBaseType = UI.View.CurrentBaseType;

                            if (currentBaseType == CombatSetup.ETargetType.NPCBase || currentBaseType == CombatSetup.ETargetType.OwnFort)
                            {
                                application.RegionView.UI.OutpostInformationWindow.Open(iBaseIdDefender);
                            }
                            else if (currentBaseType == CombatSetup.ETargetType.PlayerBase)
                            {
                                application.RegionView.UI.BaseInformationWindow.Open(iBaseIdDefender);
                            }
                        }
                    }
                    break;
            }
        }
    }
}
