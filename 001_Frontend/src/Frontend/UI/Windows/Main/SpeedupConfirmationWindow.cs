/*
 * Asks the player to confirm speeding up a timer that ends at a given server step, paying a
 * resource whose cost is computed from the seconds left. Open fills the fixed texts, then calls
 * Update, which also runs on each UI tick. Update recomputes the time left, the cost and the
 * resource amount, and closes the window once the time runs out. While open, the window is
 * registered with the back-button and achievement controllers, and Close removes it from both. The
 * caller learns the outcome through a callback that receives whether the speedup was accepted and
 * its cost.
 */
using System;
using System.Collections.Generic;
using Frontend.Achievements;
using Frontend.Achievements.StepConditions;
using Frontend.Data;
using Frontend.DataExtensions;
using Frontend.Helper;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using GameStaticData;
using SyraLin.Input;
using SyraLin.Util;

namespace Frontend.UI.Windows.Main
{
    public class SpeedupConfirmationWindow : Window<MainUI>, IAchievementDataProviderUIWindowOpen, IBtnBackBehaviour
    {
        #region - class members

        private EResourceType m_ResourceType;
        /// <summary>
        /// Maps the seconds left to a cost; called on every Update.
        /// </summary>
        private Func<long, long> m_CostsCallback;
        private long m_EndStep;
        /// <summary>
        /// Called with (false, 0) on cancel or back, and with (true, cost) on either OK button.
        /// </summary>
        private Action<bool, long> m_Callback;
        /// <summary>
        /// The cost from the latest Update, which is reported to the callback on confirmation.
        /// </summary>
        private long m_Costs;

        #endregion

        #region - c'tors

        public SpeedupConfirmationWindow(MainUI _UI) : base(_UI, "GUI/SpeedupConfirmationWindow.raw.nui", EWindowLayer.Popup2, "", true) {
            EventHandlers[EventType.ControlClicked] = OnButtonClicked;
        }
        
        public static void PreloadElements(PreloadTracker _tracker) {
            AddTemplate(_tracker, "GUI/SpeedupConfirmationWindow.raw.nui");
        }

        #endregion

        #region - public methods

        public void Open(string _windowTitle, string _windowMessage, EResourceType _resourceType, long _endStep, Func<long, long> _costsCallback, Action<bool, long> _callback) {
            m_ResourceType = _resourceType;
            m_EndStep = _endStep;
            m_Callback = _callback;
            m_CostsCallback = _costsCallback;

            NuiManager.Instance.SendUpdate(_factory => {
                LabelProxy title = _factory.Create<LabelProxy>(Name + "@lblTitle");
                title.Text = _windowTitle;
                
                title = _factory.Create<LabelProxy>(Name + ".grpDescription@lblText");
                title.Text = _windowMessage;

                BitmapProxy bitmap = _factory.Create<BitmapProxy>(Name + ".ResourceLabel@imgIcon");
                bitmap.Texture = MDResourceType.GetIcon(_resourceType);

                // Each of the two confirm buttons gets a list with one IconLabel child: lblPremium
                // for the paid button, lblPremiumFree for the free one. Update fills their texts
                // later.
                var premiumElements = new List<ListBoxChild>();
                var premiumFreeElements = new List<ListBoxChild>();

                ListBoxProxy listBox = _factory.Create<ListBoxProxy>(Name + ".btnOk@lstResources");
                listBox.Children = premiumElements;
                premiumElements.Add(new ListBoxChild("IconLabel", "lblPremium"));
                listBox = _factory.Create<ListBoxProxy>(Name + ".btnOkFree@lstResources");
                listBox.Children = premiumFreeElements;
                premiumFreeElements.Add(new ListBoxChild("IconLabel", "lblPremiumFree"));
            });

            // Filling the changing values right away means the time and cost are not left empty
            // until the first tick.
            Update();

            BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);

            // Registering marks the window as open for achievement step conditions (see
            // GetUIWindowOpen), and the current achievement is then reevaluated.
            AchievementController.Instance.RegisterDataProvider(this);
            AchievementController.Instance.UpdateCurrentAchievement();
            Open(false);
        }

        public void Close() {
            AchievementController.Instance.DeregisterDataProvider(this);
            AchievementController.Instance.UpdateCurrentAchievement();
            BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
            Close(false);
        }

        public override void OnUIUpdateTick() {
            base.OnUIUpdateTick();
            Update();
        }

        #endregion

        #region - private methods

        private void Update() {
            // UpdateResourceLabel dereferences OwnPlayer, so nothing is refreshed while there is
            // no player.
            if (DataManager.OwnPlayer == null) {
                return;
            }

            // Steps past the end are clamped to 0. For example, end step 500 at server step 520
            // gives 0 seconds, and the window closes.
            long timeLeft = DataManager.GetSecondsForSteps(Math.Max(0, m_EndStep - DataManager.GetCurrentServerStep()));

            if (timeLeft <= 0) {
                Close();
                return;
            }

            NuiManager.Instance.SendUpdate(_factory => {
                UpdateResourceLabel(_factory);

                // The cost is computed from the same timeLeft that the time label shows.
                m_Costs = m_CostsCallback(timeLeft);

                LabelProxy label = _factory.Create<LabelProxy>(Name + ".TimeLabel@lblText");
                label.Text = Frontend.UI.Util.Time.FormatSeconds(timeLeft);

                label = _factory.Create<LabelProxy>(Name + ".btnOk.lstResources.lblPremium@lblText");
                label.Text = Frontend.UI.Util.Numbers.Format(m_Costs);

                label = _factory.Create<LabelProxy>(Name + ".btnOkFree.lstResources.lblPremiumFree@lblText");
                label.Text = SyraLin.Localization.Localization.Translate("FreeSpeedup");

                SwitchProxy freeSpeedUpSwitch = _factory.Create<SwitchProxy>(Name + "@swtFreeSpeedup");
                // Index 0 is used while the cost is above zero, index 1 when the speedup costs
                // nothing.
                freeSpeedUpSwitch.CurrentIndex = m_Costs > 0 ? 0 : 1;
            });
        }

        private void UpdateResourceLabel(ProxyFactory _factory) {
            var resourceCurrentAmount = DataManager.OwnPlayer.GetResourceInfo(m_ResourceType).Value;

            LabelProxy label = _factory.Create<LabelProxy>(Name + ".ResourceLabel@lblText");
            // Shows the capacity left for the selected resource at the current server step,
            // rounded up.
            label.Text = Frontend.UI.Util.Numbers.Format(resourceCurrentAmount.GetCapacityLeft(DataManager.GetCurrentServerStep()), Frontend.UI.Util.Numbers.ERoundingMode.Ceiling);
        }

        void IBtnBackBehaviour.OnBtnBackPressed() {
            if (m_Callback != null) {
                m_Callback(false, 0);
            }
            Close();
        }

        private void OnButtonClicked(EventProperties _eventProperties) {
            switch (_eventProperties.SourceName) {
                case "btnClose":
                    if (m_Callback != null) {
                        m_Callback(false, 0);
                    }
                    Close();
                    break;
                // Both buttons confirm with the latest computed cost.
                case "btnOk":
                case "btnOkFree":
                    if (m_Callback != null) {
                        m_Callback(true, m_Costs);
                    }
                    Close();
                    break;
            }
        }

        /// <summary>
        /// Reports this window as SpeedupConfirmationWindow for achievement UI-window conditions.
        /// </summary>
        MDGuidedAchievementStepConditionUIWindowOpen IAchievementDataProviderUIWindowOpen.GetUIWindowOpen() {
            return new MDGuidedAchievementStepConditionUIWindowOpen() {
                UIWindow = MDGuidedAchievementStepConditionUIWindowOpen.EUIWindow.SpeedupConfirmationWindow
            };
        }
        
        #endregion
    }
}
