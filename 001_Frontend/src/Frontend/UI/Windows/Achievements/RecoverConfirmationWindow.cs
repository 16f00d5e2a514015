/*
 * Shows a popup asking the player to confirm a paid recovery, either of a mission or of a
 * resource, and reports the answer through a callback. Each Open overload records the kind and the
 * callback, resets both opt-out flags to true, and fills title, description, question, cost and
 * button texts in one NuiManager update before showing the window. The toggle flips the flag for
 * the current kind. The action button stores a cleared flag in the player's client config, then
 * closes the window and calls back true; the close button calls back false. Only one request is
 * tracked at a time, since a new Open replaces the stored callback and kind.
 */
using System;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SimulationShared;
using GameStaticData;
using SyraLin.Localization;
using SyraLin.Util;
using GameState;
using Frontend.Data;
using Frontend.UI.Util;

namespace Frontend.UI.Windows.Achievements {
    public class RecoverConfirmationWindow : Window<MainUI> {
        /// <summary>
        /// Set by each Open and replaced by the next one; both click paths check it for null before
        /// calling it.
        /// </summary>
        private Action<bool> m_Callback;
        /// <summary>
        /// True means keep asking next time. The switch shows true as index 0 and false as index 1.
        /// </summary>
        private bool m_bRecoverAchievementsConfirmation = true;
        private bool m_bRecoverResourceConfirmation = true;
        /// <summary>
        /// Decides which of the two flags the toggle and the action button act on.
        /// </summary>
        private EKind m_eKind;

        /// <summary>
        /// Only ControlClicked is routed, so close, toggle and action buttons all go through
        /// OnControlClicked by source name.
        /// </summary>
        public RecoverConfirmationWindow(MainUI _mainUI) : base(_mainUI, "GUI/Achievements/RecoverConfirmationWindow.raw.nui", EWindowLayer.Popup2, "", true) {
            EventHandlers[EventType.ControlClicked] = OnControlClicked;
        }

        /// <summary>
        /// Uses the same layout path as the constructor so the template is available before the
        /// first Open.
        /// </summary>
        public static void PreloadElements(PreloadTracker _tracker) {
            AddTemplate(_tracker, "GUI/Achievements/RecoverConfirmationWindow.raw.nui", false);
        }

        /// <summary>
        /// Shows nothing and never calls the callback unless the own player exists and its
        /// RecoverAchievementsConfirmation setting is true, so with the setting off no answer
        /// arrives.
        /// </summary>
        public void Open(IPlayerMission _mission, int _iPremiumCost, Action<bool> _Callback) {
            if(DataManager.OwnPlayer != null && DataManager.OwnPlayer.ClientConfig.RecoverAchievementsConfirmation == true) {
                m_eKind = EKind.RecoverMission;
                m_Callback = _Callback;
                m_bRecoverAchievementsConfirmation = true;
                m_bRecoverResourceConfirmation = true;
                NuiManager.Instance.SendUpdate(_factory => {
                    LabelProxy lblTitle = _factory.Create<LabelProxy>(Name + "@lblTitle");
                    lblTitle.Text = Localization.Translate("RecoverMissionConfirmationTitle");

                    LabelProxy lblDescription = _factory.Create<LabelProxy>(Name + "@lblDesctiption");
                    // MissionResetTime is read as a DateTime binary value, converted to local time
                    // and formatted with the short time pattern "t", for example 14:30 or 2:30 PM
                    // depending on culture.
                    lblDescription.Text = Localization.TranslateFormat("RecoverMissionConfirmationDescription", DateTime.FromBinary(DataManager.World.WorldConfig.MissionResetTime).ToLocalTime().ToString("t"));

                    LabelProxy lblConfirmation = _factory.Create<LabelProxy>(Name + "@lblConfirmation");
                    lblConfirmation.Text = Localization.Translate("RecoverMissionConfirmationQuestion");

                    SwitchProxy swtToggle = _factory.Create<SwitchProxy>(Name + "@swtToggle");
                    // Index 0 matches the flag that was just reset to true.
                    swtToggle.CurrentIndex = 0;

                    LabelProxy lblCostToIgnore = _factory.Create<LabelProxy>(Name + "@lblText");
                    lblCostToIgnore.Text = Util.Numbers.Format(_iPremiumCost);

                    LabelProxy lblButtonAction = _factory.Create<LabelProxy>(Name + "@lblButtonAction");
                    lblButtonAction.Text = Localization.Translate("Reactivate");
                });
                Open(false);
            }
        }

        /// <summary>
        /// Unlike the mission overload, this one opens whatever the player's
        /// RecoverResourceConfirmation setting holds.
        /// </summary>
        public void Open(EResourceType _eType, int _iPremiumCost, bool _bIsPackage, int _iAmount, Action<bool> _callback) {
            m_eKind = EKind.RecoverResource;
            m_Callback = _callback;
            m_bRecoverAchievementsConfirmation = true;
            m_bRecoverResourceConfirmation = true;
            // The resource name is translated once and reused in the title and the question.
            String sLocalizedResourceName = Localization.DynamicTranslate(MDResourceType.GetDisplayName(_eType));
            
            NuiManager.Instance.SendUpdate(_factory => {
                LabelProxy lblTitle = _factory.Create<LabelProxy>(Name + "@lblTitle");

                LabelProxy lblDescription = _factory.Create<LabelProxy>(Name + "@lblDesctiption");

                LabelProxy lblConfirmation = _factory.Create<LabelProxy>(Name + "@lblConfirmation");

                // Both branches put the formatted amount first and the resource name second in the
                // question. _bIsPackage only picks the package texts over the recover-all texts.
                if(_bIsPackage == true) {
                    lblTitle.Text = Localization.TranslateFormat("RecoverResourceConfirmationPackageTitle", sLocalizedResourceName);
                    lblDescription.Text = Localization.Translate("RecoverResourceConfirmationPackageDescription");
                    lblConfirmation.Text = Localization.TranslateFormat("RecoverResourceConfirmationPackageQuestion", Util.Numbers.Format(_iAmount), sLocalizedResourceName);
                } else {
                    lblTitle.Text = Localization.TranslateFormat("RecoverAllResourceConfirmationTitle", sLocalizedResourceName);
                    lblDescription.Text = Localization.Translate("RecoverAllResourceConfirmationDescription");
                    lblConfirmation.Text = Localization.TranslateFormat("RecoverAllResourceConfirmationQuestion", Util.Numbers.Format(_iAmount), sLocalizedResourceName);
                }

                SwitchProxy swtToggle = _factory.Create<SwitchProxy>(Name + "@swtToggle");
                swtToggle.CurrentIndex = 0;

                LabelProxy lblCostToIgnore = _factory.Create<LabelProxy>(Name + "@lblText");
                lblCostToIgnore.Text = Util.Numbers.Format(_iPremiumCost);

                LabelProxy lblButtonAction = _factory.Create<LabelProxy>(Name + "@lblButtonAction");
                lblButtonAction.Text = Localization.Translate("Recover");
            });
            Open(false);
        }

        /// <summary>
        /// Hides the window only; the callback is not invoked here.
        /// </summary>
        public void Close() {
            Close(true);
        }

        private void OnControlClicked(EventProperties _eventProperties) {
            // SourceName is compared exactly, so a control with any other name is ignored.
            switch(_eventProperties.SourceName) {
                case "btnClose": {
                        // The window closes before the callback runs, so a callback that reopens
                        // this window is not undone by the close.
                        Close();
                        if(m_Callback != null) {
                            m_Callback(false);
                        }
                        break;
                    } //closed btn clicked
                case "btnToggle": {
                        if(m_eKind == EKind.RecoverMission) {
                            // The flag is flipped and then mirrored on the switch: true gives
                            // index 0, false gives index 1.
                            m_bRecoverAchievementsConfirmation = !m_bRecoverAchievementsConfirmation;                        
                            NuiManager.Instance.SendUpdate(_factory => {
                                SwitchProxy swtToggle = _factory.Create<SwitchProxy>(Name + "@swtToggle");
                                swtToggle.CurrentIndex = m_bRecoverAchievementsConfirmation == true ? 0 : 1;
                            });
                        } else if(m_eKind == EKind.RecoverResource) {
                            m_bRecoverResourceConfirmation = !m_bRecoverResourceConfirmation;
                            NuiManager.Instance.SendUpdate(_factory => {
                                SwitchProxy swtToggle = _factory.Create<SwitchProxy>(Name + "@swtToggle");
                                swtToggle.CurrentIndex = m_bRecoverResourceConfirmation == true ? 0 : 1;
                            });
                        }
                        break;
                    } //toggle btn

                case "BtnLevelUp": {
                        // A flag is written only when it was turned off, and the stored value is
                        // false.ToString(), "False". Leaving it on writes nothing, so this window
                        // never switches the setting back on.
                        if(m_bRecoverAchievementsConfirmation == false && m_eKind == EKind.RecoverMission) {
                            DataExtensions.PlayerExtensions.SetPlayerConfigValue(DataManager.OwnPlayer, EClientConfigKey.RecoverAchievementsConfirmation, m_bRecoverAchievementsConfirmation.ToString());
                            DataManager.GenerateOptionChangeEvent(EConfigChangeEventCategory.Notifications, "RecoverAchievementsConfirmation", m_bRecoverAchievementsConfirmation.ToString());
                        } else if(m_bRecoverResourceConfirmation == false && m_eKind == EKind.RecoverResource) {
                            DataExtensions.PlayerExtensions.SetPlayerConfigValue(DataManager.OwnPlayer, EClientConfigKey.RecoverResourceConfirmation, m_bRecoverResourceConfirmation.ToString());
                            DataManager.GenerateOptionChangeEvent(EConfigChangeEventCategory.Notifications, "RecoverResourceConfirmation", m_bRecoverResourceConfirmation.ToString());
                        }
                        // Same order as the close button: close first, then report true.
                        Close();
                        if(m_Callback != null) {
                            m_Callback(true);
                        }
                        break;
                    }
            }
        }
    }
}
