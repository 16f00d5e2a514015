/*
 * Lets the player choose a diplomatic relation toward another alliance from four radio-style
 * choices, and applies it only if it differs from the relation the window opened with. Open stores
 * the other alliance's id and the starting relation, registers with BtnBackController and draws
 * the current choice. Each choice event redraws all four switches and records the new selection.
 * Apply sends the change through AllianceExtensions.SetAllianceDiplomacy, and the result callback
 * reports errors and refreshes the alliance information window. Every close path deregisters from
 * BtnBackController, matching the registration in Open.
 */
using Frontend.DataExtensions;
using Frontend.Helper;
using Frontend.UI.Util;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SyraLin.Util;
using SimulationShared;

namespace Frontend.UI.Windows.Alliance
{
    public class AllianceDiplomacyWindow : Window<MainUI>, IBtnBackBehaviour
    {
        /// <summary>
        /// Relation at Open time. Apply compares against it and skips a request that would change
        /// nothing.
        /// </summary>
        private byte m_iInitialStatus;
        /// <summary>
        /// Starts equal to the initial relation and changes only through OnChoiceChanged.
        /// </summary>
        private byte m_iSelectedStatus;
        /// <summary>
        /// Target alliance passed to SetAllianceDiplomacy on Apply.
        /// </summary>
        private long m_iOtherAllianceId;

        public AllianceDiplomacyWindow(MainUI _mainUI) : base(_mainUI, "GUI/Alliance/AllianceDiplomacyWindow.raw.nui", EWindowLayer.Popup2, "", true) {
            
            EventHandlers[EventType.ControlClicked] = OnButtonClicked;
            EventHandlers[EventType.ChoiceChanged] = OnChoiceChanged;
        }
        #region Other
        public static void PreloadElements(PreloadTracker _tracker) {
            AddTemplate(_tracker, "GUI/Alliance/AllianceDiplomacyWindow.raw.nui", true);
        }

        /// <summary>
        /// Registering first lets the back button close this window through OnBtnBackPressed.
        /// </summary>
        public void Open(byte _iRelation, long _iOtherAllianceId) {
            BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);
            
            m_iInitialStatus = _iRelation;
            m_iSelectedStatus = _iRelation;
            m_iOtherAllianceId = _iOtherAllianceId;

            // Draws the starting choice before the window is shown.
            CreateWindowObjects(_iRelation);
            Open(true);
        }

        /// <summary>
        /// The default of false is used right after a request is sent, because the result callback
        /// refreshes later. The other close paths pass true to refresh at once.
        /// </summary>
        public void Close(bool _bRefreshAllianceWindow = false) {
            BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
            if(_bRefreshAllianceWindow) {
                UI.RefreshAllianceInformationWindow();
            }
            base.Close(true);
        }

        /// <summary>
        /// No per-frame or per-tick work. All updates come from click and choice events.
        /// </summary>
        public override void OnNextFrame(float _deltaTime) {
        }

        public override void OnUIUpdateTick() {
        }
        #endregion Other

        #region private methods
        /// <summary>
        /// Index 0 marks a switch as selected and 1 as unselected, so each case gives exactly one
        /// switch 0. A relation matching none of the four cases leaves the switches unchanged in
        /// this update.
        /// </summary>
        private void CreateWindowObjects(byte _iRelation) {
            NuiManager.Instance.SendUpdate(factory => {

                SwitchProxy chNoneChecked = factory.Create<SwitchProxy>(Name + "@grpContent.chNone.radio.swtRadioSelectionImages");
                SwitchProxy chAlliedChecked = factory.Create<SwitchProxy>(Name + "@grpContent.chAllied.radio.swtRadioSelectionImages");
                SwitchProxy chNapChecked = factory.Create<SwitchProxy>(Name + "@grpContent.chNAP.radio.swtRadioSelectionImages");
                SwitchProxy chEnamyChecked = factory.Create<SwitchProxy>(Name + "@grpContent.chEnemy.radio.swtRadioSelectionImages");


                switch(_iRelation) {
                    case AllianceHelpers.EALLIANCE_RELATION.EAR_NEUTRAL: {
                        chNoneChecked.CurrentIndex = 0;
                        chAlliedChecked.CurrentIndex = 1;
                        chNapChecked.CurrentIndex = 1;
                        chEnamyChecked.CurrentIndex = 1;
                        break;
                    }
                    case AllianceHelpers.EALLIANCE_RELATION.EAR_ALLIED: {
                        chNoneChecked.CurrentIndex = 1;
                        chAlliedChecked.CurrentIndex = 0;
                        chNapChecked.CurrentIndex = 1;
                        chEnamyChecked.CurrentIndex = 1;
                        break;
                    }
                    case AllianceHelpers.EALLIANCE_RELATION.EAR_HOSTILE: {
                        chNoneChecked.CurrentIndex = 1;
                        chAlliedChecked.CurrentIndex = 1;
                        chNapChecked.CurrentIndex = 1;
                        chEnamyChecked.CurrentIndex = 0;
                        break;
                    }
                    case AllianceHelpers.EALLIANCE_RELATION.EAR_NAP: {
                        chNoneChecked.CurrentIndex = 1;
                        chAlliedChecked.CurrentIndex = 1;
                        chNapChecked.CurrentIndex = 0;
                        chEnamyChecked.CurrentIndex = 1;
                        break;
                    }
                }
            });
        }
        #endregion private methods

        #region Event Handling
        /// <summary>
        /// The back button closes without a request and refreshes the alliance window, like the
        /// close button.
        /// </summary>
        void IBtnBackBehaviour.OnBtnBackPressed() {
           Close(true);
        }
        private void OnButtonClicked(EventProperties _eventProperties) {
            // Buttons are matched by substring of SourcePath, not by exact name.
            if(_eventProperties.SourcePath.Contains("btnClose")) {
                Close(true);
            } else if(_eventProperties.SourcePath.Contains("btnApply")) {
                // Example: opened as EAR_ALLIED and chEnemy picked gives EAR_HOSTILE, so a request
                // is sent. Picking chAllied again leaves the status equal, so the window only
                // closes and refreshes.
                if(m_iSelectedStatus != m_iInitialStatus) {
                    AllianceExtensions.SetAllianceDiplomacy(m_iOtherAllianceId, m_iSelectedStatus, OnSetAllianceDiplomacy);
                    Close();
                } else {
                    Close(true);
                }
            }
        }

        /// <summary>
        /// Runs when the request completes. The result goes through ErrorHandling.OnSetRelation,
        /// and the refresh happens whatever the result.
        /// </summary>
        private void OnSetAllianceDiplomacy(ESimulationErrorCode _simResult) {
            ErrorHandling.OnSetRelation(_simResult);
            UI.RefreshAllianceInformationWindow();
        }
        private void OnChoiceChanged(EventProperties _eventProperties) {
            ChoiceEventData data = (ChoiceEventData)_eventProperties.Data;


            // The selection is recorded inside the update callback, together with the redraw, so
            // both change when SendUpdate runs that callback.
            NuiManager.Instance.SendUpdate(factory => {

                SwitchProxy chNoneChecked = factory.Create<SwitchProxy>(Name + "@grpContent.chNone.radio.swtRadioSelectionImages");
                SwitchProxy chAlliedChecked = factory.Create<SwitchProxy>(Name + "@grpContent.chAllied.radio.swtRadioSelectionImages");
                SwitchProxy chNapChecked = factory.Create<SwitchProxy>(Name + "@grpContent.chNAP.radio.swtRadioSelectionImages");
                SwitchProxy chEnamyChecked = factory.Create<SwitchProxy>(Name + "@grpContent.chEnemy.radio.swtRadioSelectionImages");


                // None of the four names contains another, so at most one branch applies. An
                // unmatched path changes neither switches nor selection. chNone maps to
                // EAR_NEUTRAL and chEnemy to EAR_HOSTILE.
                if(_eventProperties.SourcePath.Contains("chNone")) {
                    chNoneChecked.CurrentIndex = 0;
                    chAlliedChecked.CurrentIndex = 1;
                    chNapChecked.CurrentIndex = 1;
                    chEnamyChecked.CurrentIndex = 1;

                    m_iSelectedStatus = AllianceHelpers.EALLIANCE_RELATION.EAR_NEUTRAL;

                } else if(_eventProperties.SourcePath.Contains("chAllied")) {
                    chNoneChecked.CurrentIndex = 1;
                    chAlliedChecked.CurrentIndex = 0;
                    chNapChecked.CurrentIndex = 1;
                    chEnamyChecked.CurrentIndex = 1;

                    m_iSelectedStatus = AllianceHelpers.EALLIANCE_RELATION.EAR_ALLIED;
                } else if(_eventProperties.SourcePath.Contains("chEnemy")) {
                    chNoneChecked.CurrentIndex = 1;
                    chAlliedChecked.CurrentIndex = 1;
                    chNapChecked.CurrentIndex = 1;
                    chEnamyChecked.CurrentIndex = 0;

                    m_iSelectedStatus = AllianceHelpers.EALLIANCE_RELATION.EAR_HOSTILE;
                } else if(_eventProperties.SourcePath.Contains("chNAP")) {
                    chNoneChecked.CurrentIndex = 1;
                    chAlliedChecked.CurrentIndex = 1;
                    chNapChecked.CurrentIndex = 0;
                    chEnamyChecked.CurrentIndex = 1;

                    m_iSelectedStatus = AllianceHelpers.EALLIANCE_RELATION.EAR_NAP;
                }
            });
        }
        #endregion Event Handling
    }
}
