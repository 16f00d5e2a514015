/*
 * Shows an overlay warning that the player is under attack, in two modes picked by the swtClose
 * and swtButton switches. OpenBase (index 0) stores a callback and watches the window state: once
 * fully opened, the overlay closes by itself shortly after, and the callback runs when closing
 * begins. OpenRegion (index 1) instead listens to changes of the player's main base and closes
 * once no attack is incoming. The spectate button switches to a combat view in spectate mode.
 */
using System;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using GameState;
using SyraLin.Localization;
using SyraLin.Network;
using SyraLin.Util;
using SimulationShared.Combat;
using Frontend.Data;
using Frontend.DataExtensions;
using Frontend.View;

namespace Frontend.UI.Windows.Main{
    public class UnderAttackOverlayWindow : Window<MainUI>
    {
        #region - class members

        private Action m_Callback;
        /// <summary>
        /// Timer time at which the overlay finished opening; -1 disables the auto-close in
        /// OnNextFrame.
        /// </summary>
        private float m_StartTime;
        #endregion

        #region - methods

        public UnderAttackOverlayWindow(MainUI _UI, string _postfix) 
            : base(_UI, "GUI/Main/UnderAttackOverlayWindow.raw.nui", EWindowLayer.TopMostOverlay, _postfix, true) {
            EventHandlers[EventType.ControlClicked] = OnButtonClicked;
        }

        public static void PreloadElements(PreloadTracker _tracker) {
            AddTemplate(_tracker, "GUI/Main/UnderAttackOverlayWindow.raw.nui");
        }
        
        public void OpenBase(string _sAttackerName, Action _callback) {
            m_Callback = _callback;
            NuiManager.Instance.SendUpdate(_factory => {
                SwitchProxy switchProxy = _factory.Create<SwitchProxy>(Name + "@swtClose");
                switchProxy.CurrentIndex = 0;

                switchProxy = _factory.Create<SwitchProxy>(Name + "@swtButton");
                switchProxy.CurrentIndex = 0;

                LabelProxy labelProxy = _factory.Create<LabelProxy>(Name + "@lblMessage");
                // A null, empty or blank attacker name falls back to the generic text.
                if (string.IsNullOrWhiteSpace(_sAttackerName)) {
                    labelProxy.Text = Localization.Translate("UnderAttack");
                } else {
                    labelProxy.Text = Localization.TranslateFormat("UnderAttackOverlay_UnderAttackByX", _sAttackerName);
                }
            });
            m_StartTime = -1;

            // Removing the handler before adding it keeps a single subscription when the overlay
            // is opened more than once.
            WindowStateChanged -= OnWindowStateChanged;
            WindowStateChanged += OnWindowStateChanged;
            Open(false);
        }

        public void OpenRegion(string _sAttackerName) {
            NuiManager.Instance.SendUpdate(_factory => {
                SwitchProxy switchProxy = _factory.Create<SwitchProxy>(Name + "@swtClose");
                switchProxy.CurrentIndex = 1;

                switchProxy = _factory.Create<SwitchProxy>(Name + "@swtButton");
                switchProxy.CurrentIndex = 1;

                LabelProxy labelProxy = _factory.Create<LabelProxy>(Name + "@lblMessage");
                if (string.IsNullOrWhiteSpace(_sAttackerName)) {
                    labelProxy.Text = Localization.Translate("UnderAttack");
                } else {
                    labelProxy.Text = Localization.TranslateFormat("UnderAttackOverlay_UnderAttackByX", _sAttackerName);
                }
            });

            m_StartTime = -1;

            ListenForBaseChangeEvent(true);
            
            Open(false);
        }

        public void Close() {
            ListenForBaseChangeEvent(false);
            Close(false);
        }

        public override void OnNextFrame(float _deltaTime) {
            base.OnNextFrame(_deltaTime);
            // Closes once more than 1 has passed on the application timer since opening finished.
            // For example, opened at 20.0, it closes on the first frame after 21.0.
            // OnWindowStateChanged is what sets m_StartTime.
            if (m_StartTime > 0 && Application.Instance.Timer.Time - m_StartTime > 1) {
                Close();
                m_StartTime = -1;
            }
        }
        #endregion

        #region - private methods

        private void OnWindowStateChanged(EWindowState _old, EWindowState _new) {
            // The change from Opening to Opened arms the auto-close. The change from Opened to
            // Closing runs the callback and unsubscribes, so the callback fires once per base
            // opening, whatever closed the window.
            if (_old == EWindowState.Opening && _new == EWindowState.Opened) {
                m_StartTime = Application.Instance.Timer.Time;
            } else if (_old == EWindowState.Opened && _new == EWindowState.Closing) {
                if (m_Callback != null) {
                    m_Callback();
                }

                WindowStateChanged -= OnWindowStateChanged;
            }
        }

        private void OnButtonClicked(EventProperties _eventProperties) {
            switch (_eventProperties.SourceName) {
                case "btnClose":
                    Close();
                    break;
                // Spectating needs the own player's main base with a positive incoming attack id;
                // otherwise the overlay just closes. When spectating, Close runs from the callback
                // given to SwitchToView.
                case "btnSpectacte":
                    if (DataManager.OwnPlayer != null) {
                        IBase mainBase = DataManager.OwnPlayer.GetMainBase();
                        if (mainBase != null && mainBase.IncomingAttackId > 0) {
                            Application.Instance.SwitchToView(EViewType.Combat,
                                new CombatViewParameter(ECombatMode.Spectate, DataManager.OwnPlayer.MainBase,
                                    CombatSetup.ETargetType.PlayerBase),
                                null,
                                () => {
                                    Close();
                                }
                            );
                        } else {
                            Close();
                        }
                    } else {
                        Close();
                    }
                    break;
            }
        }

        private void OnOwnBaseChange(ChangeReason _changeReason) {
            IPlayer player = DataManager.OwnPlayer;
            IBase mainBase = player.GetMainBase();
            // A zero or negative incoming attack id means no attack is incoming any more.
            if (mainBase.IncomingAttackId <= 0) {
                Close();
            }
        }

        /// <summary>
        /// Does nothing without a player or a main base. The handler is always removed first, so
        /// listening twice never subscribes twice, and passing false simply stops listening.
        /// </summary>
        private void ListenForBaseChangeEvent(bool _bListen) {
            IPlayer player = DataManager.OwnPlayer;
            if (player == null) {
                return;
            }

            IBase mainBase = player.GetMainBase();
            if (mainBase == null) {
                return;
            }

            mainBase.OnChange -= OnOwnBaseChange;
            if (_bListen) {
                mainBase.OnChange += OnOwnBaseChange;
            }
        }
        #endregion
    }
}
