/*
 * Shows a popup of actions the local player may take on one alliance member: player info, promote,
 * demote and kick. CreateButtons works out which rows exist and which are enabled from the local
 * player's role, the target's role and the number of leaders. It stores them in a dictionary keyed
 * by row index, and UpdateButtons copies that dictionary into a virtual list on every UI tick and
 * whenever the loading state changes. A click on a row is mapped back to its index and runs the
 * stored action, which sends a request to the alliance and closes the popup once the result
 * arrives. While the popup is open, a change to either member closes it and reports true to the
 * close callback.
 */
using System;
using System.Linq;
using Frontend.Data;
using Frontend.DataExtensions;
using Frontend.Helper;
using Frontend.UI.Util;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SyraLin.Localization;
using SyraLin.Util;
using SimulationShared;

namespace Frontend.UI.Windows.Base
{
    public class AllianceMemberRosterOptionsPopupWindow : Window<MainUI>, IBtnBackBehaviour
    {
        /// <summary>
        /// One popup row: its label, whether it may be pressed and what it runs. Disabled rows are
        /// still listed.
        /// </summary>
        struct ButtonNameAction
        {
            public string sButtonName;
            public bool bButtonEnabled;
            public Action ButtonAction;
        }

        private GameState.IAlliance m_Alliance;
        /// <summary>
        /// Both members are watched through OnChange while the popup is open. Close(), the player
        /// info path and the demote path remove the handlers.
        /// </summary>
        private GameState.IAllianceMember m_TargetMember;
        private GameState.IAllianceMember m_OwnMember;
        /// <summary>
        /// Called with true when the roster window should close as well (member change, close
        /// button, back, successful action) and with false after player info is opened.
        /// </summary>
        private Action<bool> m_closeCallback;
        /// <summary>
        /// Used only to reopen the roster window after player info.
        /// </summary>
        private Action m_ParentCallback;
        /// <summary>
        /// While true, every row is disabled and the loading switch shows its busy index.
        /// </summary>
        private bool m_bLoading;

        /// <summary>
        /// Keys must run from 0 to Count-1 with no gaps, because UpdateButtons and OnButtonClicked
        /// look rows up by index below Count.
        /// </summary>
        private System.Collections.Generic.Dictionary<int, ButtonNameAction> m_dButtonAction;

        public AllianceMemberRosterOptionsPopupWindow(MainUI _mainUI) : base(_mainUI, "GUI/Alliance/AllianceMemberRosterOptionsPopupWindow.raw.nui", EWindowLayer.Popup2)
        {
            EventHandlers[EventType.ControlClicked] = OnButtonClicked;
            EventHandlers[EventType.VisibleItemsChanged] = OnVisibleItemsChanged;
        }

        public static void PreloadElements(PreloadTracker _tracker)
        {
            AddTemplate(_tracker, "GUI/Alliance/AllianceMemberRosterOptionsPopupWindow.raw.nui", false);
        }

        public void Open(GameState.IAlliance _alliance, GameState.IAllianceMember _ownMember, GameState.IAllianceMember _targetMember, Action _ParentCallback, Action<bool> _closeCallback = null)
        {
            BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);

            m_Alliance = _alliance;
            m_TargetMember = _targetMember;
            m_OwnMember = _ownMember;
            m_ParentCallback = _ParentCallback;
            m_closeCallback = _closeCallback;

            //If one of the members this window belongs to changes, close this window.
            m_TargetMember.OnChange += OnChangeMember;
            m_OwnMember.OnChange += OnChangeMember;

            NuiManager.Instance.SendUpdate(delegate (ProxyFactory factory)
            {
                var titleLabel = factory.Create<LabelProxy>(Name + "@lblTitle");
                titleLabel.Text = _targetMember.PlayerName;
            });

            // CreateButtons fills the dictionary before anything reads it. It ends with
            // UpdateButtons, and Update sends the same list again.
            CreateButtons();
            Update();

            Open(false);

        }

        /// <summary>
        /// Any change reason closes the popup, because the enabled rows were worked out once, from
        /// the roles at open time.
        /// </summary>
        private void OnChangeMember(SyraLin.Network.ChangeReason reason)
        {
            //Close this window, because the member data has changed. 
            if (m_closeCallback != null)
                m_closeCallback(true);

            Close();
        }

        public void Close()
        {
            // Makes repeated calls return at once, for example when OnChangeMember has closed the
            // window before a request callback calls Close().
            if( !IsOpen ) return;

            BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);

            m_OwnMember.OnChange -= OnChangeMember;
            m_TargetMember.OnChange -= OnChangeMember;

            // Clears m_bLoading and sets the loading switch back to index 0, so the next Open
            // starts with pressable rows.
            SetLoadingState(false);

            Close(true);
        }

        public override void OnNextFrame(float _deltaTime)
        {
        }

        public override void OnUIUpdateTick()
        {
            // Rows are rewritten every tick, so changes to m_bLoading show without extra calls.
            base.OnUIUpdateTick();

            UpdateButtons();
        }

        private void Update()
        {
            UpdateButtons();
        }

        private void UpdateButtons()
        {
            NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
            {
                VirtualListBoxProxy listProxy = factory.Create<VirtualListBoxProxy>(Name + "@lstButtons");

                // The row count follows the dictionary: none without a member object, 1 for Member
                // or below, otherwise 3 or 4 depending on whether the target is the local player.
                listProxy.ItemCount = m_dButtonAction.Count;

                for (int i = 0; i < m_dButtonAction.Count; i++)
                {
                    ButtonProxy buttonProxy = listProxy.GetItem<ButtonProxy>(i, "button");
                    // A row can be pressed only if CreateButtons enabled it and no request is
                    // running.
                    buttonProxy.Enabled = m_dButtonAction[i].bButtonEnabled && !m_bLoading;

                    LabelProxy labelProxy = listProxy.GetItem<LabelProxy>(i, "lblText");
                    labelProxy.Text = m_dButtonAction[i].sButtonName;
                }
            });
        }

        private void CreateButtons()
        {
            m_dButtonAction = new System.Collections.Generic.Dictionary<int, ButtonNameAction>();

            //Get the Role of the current player in this alliance to see what he can do.
            GameState.IAllianceMember ownMember = DataManager.OwnPlayer.GetAllianceMemberObject();

            string sShowInformation = Localization.Translate("btnplayerinfo");
            string sPromoteMember = Localization.Translate("btnplayerpromote");
            string sDemoteMember = Localization.Translate("btnplayerdemote");
            string sKickMember = Localization.Translate("btnplayerkick");

            // If the local player has no alliance member object, the dictionary stays empty and
            // the list shows no rows.
            if (ownMember != null)
            {
                // Roles are compared as integers, with higher values ranking higher, so Member and
                // below get only the info row.
                if (ownMember.Role <= (int) GameStaticData.EAllianceRole.Member)
                {
                    m_dButtonAction.Add(0,
                        new ButtonNameAction
                        {
                            sButtonName = sShowInformation,
                            bButtonEnabled = true,
                            ButtonAction = OnPlayerInfoClicked
                        });
                }
                else
                {
                    bool bTargetIsLeader = m_TargetMember.Role == (int) GameStaticData.EAllianceRole.Leader;
                    // ReSharper disable once ConvertClosureToMethodGroup
                    int numberOfLeaders = m_Alliance.AllMembers.Count(m => m.Role == (int) GameStaticData.EAllianceRole.Leader);

                    //Check if promote and demote buttons are enabled.
                    bool bPromotePressEnabled = ownMember.Role > m_TargetMember.Role && m_TargetMember.Role != (int) GameStaticData.EAllianceRole.Leader && m_TargetMember.PlayerId != ownMember.PlayerId;
                    // Demote needs a target above Recruit, not above the local player and, if the
                    // target is a Leader, at least one other Leader. With two Leaders, a Leader
                    // may demote the other.
                    bool bDemotePressEnabled = m_TargetMember.Role != (int) GameStaticData.EAllianceRole.Recruit && m_TargetMember.Role <= ownMember.Role && (!bTargetIsLeader || (bTargetIsLeader && numberOfLeaders > 1));
                    // && binds before ||, so the last part reads (target is Leader and more than
                    // one Leader) or target at most Officer. Example: an Officer viewing another
                    // Officer can demote and kick but not promote, because promote needs a
                    // strictly higher role.
                    bool bKickPressEnabled = m_TargetMember.Role <= ownMember.Role && ownMember.Role >= (int) GameStaticData.EAllianceRole.Officer && (bTargetIsLeader && numberOfLeaders > 1 || m_TargetMember.Role <= (int) GameStaticData.EAllianceRole.Officer);

                    m_dButtonAction.Add(0,
                        new ButtonNameAction
                        {
                            sButtonName = sShowInformation,
                            bButtonEnabled = true,
                            ButtonAction = OnPlayerInfoClicked
                        });

                    m_dButtonAction.Add(1,
                        new ButtonNameAction
                        {
                            sButtonName = sPromoteMember,
                            bButtonEnabled = bPromotePressEnabled,
                            ButtonAction = OnPromotePlayerClicked
                        });

                    m_dButtonAction.Add(2,
                        new ButtonNameAction
                        {
                            sButtonName = sDemoteMember,
                            bButtonEnabled = bDemotePressEnabled,
                            ButtonAction = OnDemotePlayerClicked
                        });

                    // No kick row for oneself, so the keys stop at 2 and stay gapless.
                    if (m_TargetMember.PlayerId != ownMember.PlayerId)
                    {
                        m_dButtonAction.Add(3,
                            new ButtonNameAction
                            {
                                sButtonName = sKickMember,
                                bButtonEnabled = bKickPressEnabled,
                                ButtonAction = OnKickPlayerClicked
                            });
                    }
                }
            }

            UpdateButtons();
        }

        void IBtnBackBehaviour.OnBtnBackPressed()
        {
            if (m_closeCallback != null)
                m_closeCallback(true);

            Close();
        }

        private void OnButtonClicked(EventProperties _eventProperties)
        {
            if (_eventProperties.SourcePath.Contains("btnClose"))
            {
                if (m_closeCallback != null)
                    m_closeCallback(true);

                Close();
                return;
            }

            // Every row button is named "button". The row that was hit comes from the ItemN
            // segment of the path.
            if (_eventProperties.SourceName == "button")
            {
                var itemIndex = ParseClickedItemIndex(_eventProperties.SourcePath);

                // The bounds check against Count depends on the gapless keys.
                if (itemIndex >= 0 && itemIndex < m_dButtonAction.Count)
                {
                    m_dButtonAction[itemIndex].ButtonAction();
                }
            }
        }

        private void OnPlayerInfoClicked()
        {
            // This path closes with the base Close(false) and skips the guarded Close(), so it
            // removes the handlers and the back-button registration itself.
            m_OwnMember.OnChange -= OnChangeMember;
            m_TargetMember.OnChange -= OnChangeMember;

            BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);

            Close(false);

            // The lambda passed to player info reopens the roster window for the same alliance,
            // passing on the stored parent callback.
            Application.Instance.RegionView.UI.OpenBaseInformationFromPlayer(m_TargetMember.PlayerId, () => UI.OpenAllianceMemberRosterWindow(m_Alliance, m_ParentCallback));

            if (m_closeCallback != null)
                m_closeCallback(false);
        }

        private void OnPromotePlayerClicked()
        {
            // The client-side checks show a fading error and send nothing. The server result is
            // still handled in the callback.
            if (m_TargetMember.Role == (int) GameStaticData.EAllianceRole.Leader)
            {
                UI.ShowFadingErrorText(Localization.Translate("AllianceCantPromoteFurther"), "CodeRed");

                return;
            }

            // An alliance with one member can neither promote nor demote, even oneself.
            if (m_Alliance.AllMembers.Count() == 1)
            {
                UI.ShowFadingErrorText(Localization.Translate("AllianceCantPromoteLastMember"), "CodeRed");

                return;
            }

            // Loading disables every row, so no second action can be pressed while this request
            // runs.
            SetLoadingState(true);

            m_Alliance.PromoteDemotePLayer(m_TargetMember.PlayerId, true, delegate(ESimulationErrorCode result)
            {
                ErrorHandling.OnPromoteDemotePlayerResult(result);

                if (result == ESimulationErrorCode.Success)
                {
                    Update();

                    // Close allianceMemberRosterWindow;
                    if (m_closeCallback != null)
                        m_closeCallback(true);
                }

                // Closes on success and failure alike. Close() also clears loading and removes the
                // member handlers.
                Close();
            });
        }

        private void OnDemotePlayerClicked()
        {
            if (m_TargetMember.Role == (int) GameStaticData.EAllianceRole.Recruit)
            {
                UI.ShowFadingErrorText(Localization.Translate("AllianceCantDemoteFurther"), "CodeRed");

                return;
            }

            if (m_Alliance.AllMembers.Count() == 1)
            {
                UI.ShowFadingErrorText(Localization.Translate("AllianceCantDemoteLastMember"), "CodeRed");

                return;
            }

            // ReSharper disable once ConvertClosureToMethodGroup
            int numberOfLeaders = m_Alliance.AllMembers.Count(m => m.Role == (int) GameStaticData.EAllianceRole.Leader);

            // Example: with one Leader, demoting that Leader stops here with an error. With two
            // Leaders, the request goes ahead.
            if (numberOfLeaders == 1 && m_TargetMember.Role == (int) GameStaticData.EAllianceRole.Leader)
            {
                UI.ShowFadingErrorText(Localization.Translate("AllianceCantDemoteLastLeader"), "CodeRed");

                return;
            }

            // After this, member changes no longer close the popup through OnChangeMember. Every
            // branch below closes it itself with the base Close(false).
            m_OwnMember.OnChange -= OnChangeMember;
            m_TargetMember.OnChange -= OnChangeMember;

            // Demoting oneself asks for confirmation first.
            if (m_TargetMember.PlayerId == DataManager.OwnPlayer.PlayerId)
            {
                string sTitle = Localization.Translate("DemoteOwnPlayeerConfirmationWindowTitle");
                string sMessage = Localization.Translate("DemoteOwnPlayeerConfirmationWindowMessage");
                // The role one step lower, never below Recruit, captured before the dialog opens.
                var targetRole = (GameStaticData.EAllianceRole) (byte) Math.Max(m_TargetMember.Role - 1, (int) GameStaticData.EAllianceRole.Recruit );

                UI.OpenMessageConfirmationWindow(sTitle, sMessage,
                    delegate(bool doDemote)
                    {
                        // The same value is computed again after confirmation, so the request is
                        // sent only if the role is unchanged since the dialog opened. Otherwise
                        // the popup closes without sending anything.
                        if (doDemote && (byte) targetRole == (byte)Math.Max(m_TargetMember.Role - 1, (int)GameStaticData.EAllianceRole.Recruit)) // Player rank changed
                        {
                            SetLoadingState(true);
                            m_Alliance.PromoteDemotePLayer(m_TargetMember.PlayerId, false, delegate(ESimulationErrorCode result)
                            {
                                ErrorHandling.OnPromoteDemotePlayerResult(result);

                                if (result == ESimulationErrorCode.Success)
                                {
                                    Update();

                                    // Close allianceMemberRosterWindow;
                                    if (m_closeCallback != null)
                                        m_closeCallback(true);
                                }

                                SetLoadingState(false);

                                // Deregistered by hand because Close(false) is the base close, not
                                // the local Close().
                                BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);

                                Close(false);
                            });
                        }
                        else
                        {
                            SetLoadingState(false);

                            BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);

                            Close(false);
                        }
                    });
                return;
            }

            SetLoadingState(true);

            // Demoting another member needs no confirmation.
            m_Alliance.PromoteDemotePLayer(m_TargetMember.PlayerId, false, delegate(ESimulationErrorCode result)
            {
                ErrorHandling.OnPromoteDemotePlayerResult(result);

                if (result == ESimulationErrorCode.Success)
                {
                    Update();

                    // Close allianceMemberRosterWindow;
                    if (m_closeCallback != null)
                        m_closeCallback(true);
                }

                SetLoadingState(false);

                BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);

                Close(false);
            });
        }

        private void OnKickPlayerClicked()
        {
            string sConfirmationWindowTitle = Localization.Translate("KickPlayerConfirmationWindowTitle");
            // The confirmation message is formatted with the target's name.
            string sConfirmationWindowMessage = Localization.TranslateFormat("KickPlayerConfirmationWindowMessage", m_TargetMember.PlayerName);

            UI.OpenMessageConfirmationWindow(sConfirmationWindowTitle, sConfirmationWindowMessage,
                delegate(bool result)
                {
                    if (result)
                    {
                        SetLoadingState(true);

                        m_Alliance.KickPlayer(m_TargetMember.PlayerId, delegate(ESimulationErrorCode rc)
                        {
                            ErrorHandling.OnKickPlayerResult(rc);

                            if (rc == ESimulationErrorCode.Success)
                            {
                                Update();

                                // Close allianceMemberRosterWindow;
                                if (m_closeCallback != null)
                                    m_closeCallback(true);
                            }

                            Close();
                        });
                    }
                    else
                    {
                        // Cancelling closes the popup without calling the close callback, so the
                        // roster window is left open.
                        Close();
                    }
                });
        }

        private void SetLoadingState(bool _bLoading)
        {
            // The flag is set before UpdateButtons so the rows pick up the new state in the same
            // update.
            m_bLoading = _bLoading;
            UpdateButtons();

            NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
            {
                SwitchProxy switchProxy = factory.Create<SwitchProxy>(Name + "@swtLoading");

                // Index 1 shows the loading view and 0 hides it. The animation is started when
                // loading begins, and this method does not stop it.
                switchProxy.CurrentIndex = _bLoading ? 1 : 0;

                if (_bLoading)
                {
                    AnimationProxy animation = factory.Create<AnimationProxy>(Name + "@aniLoading");
                    animation.CurrentState = new AnimationProxy.State
                    {
                        NextTrack = EAnimationTrack.Custom0Begin,
                        StartTrack = EAnimationTrack.None
                    };
                }
            });
        }

        private int ParseClickedItemIndex(string path)
        {
            string str = path.Substring(path.IndexOf(".Item") + 1);
            string[] source = str.Split('.');
            // ReSharper disable once ConvertClosureToMethodGroup
            str = source.FirstOrDefault(s => s.Contains("Item"));
            if (str != null)
            {
                return Convert.ToInt32(str.Substring(4));
            }
            // -1 fails the range check in OnButtonClicked, so a click path with no Item segment
            // runs nothing.
            return -1;
        }

        private void OnVisibleItemsChanged(EventProperties _eventProperties)
        {
            // Rewrites all rows whenever the visible items change, so newly visible rows get their
            // label and enabled state.
            UpdateButtons();
        }

        /// <summary>
        /// No static state: nothing to clear on a version change.
        /// </summary>
        internal static void VersionChangeReset()
        {
        }
    }
}
