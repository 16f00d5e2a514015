/*
 * Lets the player choose how others may join an alliance, then sends that choice to the alliance
 * object. The join rule is kept as one number: 0 for the chInviteOnly row, 1 for the chNone row,
 * and any value of 2 or more for a minimum player level taken from the slider. Open reads the
 * alliance's JoinMinLevel and sets the three radio switches and the slider to match. Choice and
 * slider events then change the pending value, and Apply sends it through SetJoinMinLevel. Each
 * radio switch shows index 0 for the selected row and 1 for the others.
 */
using Frontend.DataExtensions;
using Frontend.Helper;
using Frontend.UI.Util;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SyraLin.Localization;
using SyraLin.Util;
using SimulationShared;

namespace Frontend.UI.Windows.Alliance
{
    public class AllianceJoinRequirementsWindow : Window<MainUI>, IBtnBackBehaviour
    {
        /// <summary>
        /// Last slider level, kept apart from the join rule so that choosing the level row again
        /// after another choice brings it back. Starts at 2, the lowest level the end labels show.
        /// </summary>
        private int m_iCurrentSliderValue = 2;

        /// <summary>
        /// Pending join rule (0, 1 or a level) that btnApply sends. Closing any other way discards
        /// it.
        /// </summary>
        private int m_iCurrentJoinRequirement;

        private GameState.IAlliance m_Alliance;

        public AllianceJoinRequirementsWindow(MainUI _mainUI) : base(_mainUI, "GUI/Alliance/AllianceJoinRequirementsWindow.raw.nui", EWindowLayer.Popup2)
        {
            EventHandlers[EventType.ControlClicked] = OnButtonClicked;
            EventHandlers[EventType.ChoiceChanged] = OnChoiceChanged;
            EventHandlers[EventType.SliderValueChanged] = OnSliderValueChanged;
        }

        public static void PreloadElements(PreloadTracker _tracker)
        {
            AddTemplate(_tracker, "GUI/Alliance/AllianceJoinRequirementsWindow.raw.nui", true);
        }

        public void Open(GameState.IAlliance _alliance)
        {
            // Registered here and deregistered in Close, so the back button calls OnBtnBackPressed
            // while the window is open.
            BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);

            m_Alliance = _alliance;
            m_iCurrentJoinRequirement = m_Alliance.JoinMinLevel;

            CreateWindowObjects(m_Alliance.JoinMinLevel);

            base.Open(true);
        }

        public void Close(bool _bRefreshAllianceWindow = false)
        {
            BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);

            // Closing without applying refreshes the alliance information window. Apply closes
            // without a refresh and refreshes only when the request fails, in OnSetJoinMinLevel.
            if (_bRefreshAllianceWindow)
            {
                UI.RefreshAllianceInformationWindow();
            }

            base.Close(true);
        }

        void IBtnBackBehaviour.OnBtnBackPressed()
        {
            Close(true);
        }

        public override void OnNextFrame(float _deltaTime)
        {
        }

        public override void OnUIUpdateTick()
        {
        }

        private void CreateWindowObjects(short _iJoinMinLevel)
        {
            NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
            {
                // The switch in inviteOnly sits under chNone and the one in showInSuggestions
                // under chInviteOnly. The control paths decide which row is shown as selected.
                SwitchProxy inviteOnly = factory.Create<SwitchProxy>(Name + "@grpContent.chNone.radio.swtRadioSelectionImages");
                SwitchProxy showInSuggestions = factory.Create<SwitchProxy>(Name + "@grpContent.chInviteOnly.radio.swtRadioSelectionImages");
                SwitchProxy requiresLevel = factory.Create<SwitchProxy>(Name + "@grpContent.chRequiresPlayerLevel.radio.swtRadioSelectionImages");

                SliderProxy levelSlider = factory.Create<SliderProxy>(Name + "@grpSlider.slider");

                LabelProxy textMin = factory.Create<LabelProxy>(Name + "@grpSlider.lblMinimum");
                LabelProxy textMax = factory.Create<LabelProxy>(Name + "@grpSlider.lblMaximum");
                LabelProxy textPlayerLevel = factory.Create<LabelProxy>(Name + "@lblRequiredPlayerLevel");

                // Example: JoinMinLevel 0 selects chInviteOnly, 1 selects chNone, and 15 selects
                // chRequiresPlayerLevel with the slider and label at 15. In the first two cases
                // the slider and m_iCurrentSliderValue reset to 2.
                switch (_iJoinMinLevel)
                {
                    case 0:
                        inviteOnly.CurrentIndex = 1;
                        showInSuggestions.CurrentIndex = 0;
                        requiresLevel.CurrentIndex = 1;

                        textPlayerLevel.Text = "2";
                        levelSlider.Value = 2;
                        m_iCurrentSliderValue = 2;

                        break;
                    case 1:
                        inviteOnly.CurrentIndex = 0;
                        showInSuggestions.CurrentIndex = 1;
                        requiresLevel.CurrentIndex = 1;

                        textPlayerLevel.Text = "2";
                        levelSlider.Value = 2;
                        m_iCurrentSliderValue = 2;

                        break;
                    default:
                        inviteOnly.CurrentIndex = 1;
                        showInSuggestions.CurrentIndex = 1;
                        requiresLevel.CurrentIndex = 0;

                        textPlayerLevel.Text = _iJoinMinLevel.ToString();
                        levelSlider.Value = _iJoinMinLevel;
                        m_iCurrentSliderValue = _iJoinMinLevel;

                        break;
                }

                // Fixed end labels. This method sets no range on the slider itself.
                textMin.Text = "2";
                textMax.Text = "30";
            });
        }

        private void OnButtonClicked(EventProperties _eventProperties)
        {
            if (_eventProperties.SourcePath.Contains("btnClose"))
            {
                Close(true);
            }
            else if (_eventProperties.SourcePath.Contains("btnApply"))
            {
                // The window closes at once, and the server result arrives later in
                // OnSetJoinMinLevel.
                m_Alliance.SetJoinMinLevel((short) m_iCurrentJoinRequirement, OnSetJoinMinLevel);

                Close();
            }
        }

        private void OnSetJoinMinLevel(ESimulationErrorCode _simResult)
        {
            // ErrorHandling reports the outcome. On any failure the alliance information window is
            // refreshed, because Apply closed without one.
            ErrorHandling.OnSetJoinMinLevel(_simResult);

            if (_simResult != ESimulationErrorCode.Success)
            {
                UI.RefreshAllianceInformationWindow();
            }
        }

        private void OnChoiceChanged(EventProperties _eventProperties)
        {
            var choiceData = (ChoiceEventData) _eventProperties.Data;

            NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
            {
                SwitchProxy inviteOnly = factory.Create<SwitchProxy>(Name + "@grpContent.chNone.radio.swtRadioSelectionImages");
                SwitchProxy showInSuggestions = factory.Create<SwitchProxy>(Name + "@grpContent.chInviteOnly.radio.swtRadioSelectionImages");
                SwitchProxy requiresLevel = factory.Create<SwitchProxy>(Name + "@grpContent.chRequiresPlayerLevel.radio.swtRadioSelectionImages");

                // Each branch selects its own row and stores the matching rule. The level row
                // takes the last stored slider value rather than reading the slider.
                if (_eventProperties.SourcePath.Contains("chNone"))
                {
                    inviteOnly.CurrentIndex = 0;
                    showInSuggestions.CurrentIndex = 1;
                    requiresLevel.CurrentIndex = 1;

                    m_iCurrentJoinRequirement = 1;
                }
                else if (_eventProperties.SourcePath.Contains("chInviteOnly"))
                {
                    inviteOnly.CurrentIndex = 1;
                    showInSuggestions.CurrentIndex = 0;
                    requiresLevel.CurrentIndex = 1;

                    m_iCurrentJoinRequirement = 0;
                }
                else if (_eventProperties.SourcePath.Contains("chRequiresPlayerLevel"))
                {
                    inviteOnly.CurrentIndex = 1;
                    showInSuggestions.CurrentIndex = 1;
                    requiresLevel.CurrentIndex = 0;

                    m_iCurrentJoinRequirement = m_iCurrentSliderValue;
                }
            });
        }

        private void OnSliderValueChanged(EventProperties _eventProperties)
        {
            var args = (SliderEventData) _eventProperties.Data;

            int iNewValue = args.Value;

            // Only events whose path contains "slider" are handled.
            if (!_eventProperties.SourcePath.Contains("slider")) return;

            // An event carrying the value already stored changes nothing, so the radio rows stay
            // as they are. Otherwise moving the slider also selects the level row: dragging to 7
            // shows 7, selects chRequiresPlayerLevel and sets the pending rule to 7.
            if (m_iCurrentSliderValue != iNewValue)
            {
                NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
                {
                    SwitchProxy inviteOnly = factory.Create<SwitchProxy>(Name + "@grpContent.chNone.radio.swtRadioSelectionImages");
                    SwitchProxy showInSuggestions = factory.Create<SwitchProxy>(Name + "@grpContent.chInviteOnly.radio.swtRadioSelectionImages");
                    SwitchProxy requiresLevel = factory.Create<SwitchProxy>(Name + "@grpContent.chRequiresPlayerLevel.radio.swtRadioSelectionImages");

                    inviteOnly.CurrentIndex = 1;
                    showInSuggestions.CurrentIndex = 1;
                    requiresLevel.CurrentIndex = 0;

                    LabelProxy textPlayerLevel = factory.Create<LabelProxy>(Name + "@lblRequiredPlayerLevel");
                    textPlayerLevel.Text = Numbers.Format(iNewValue);

                    m_iCurrentSliderValue = iNewValue;
                    m_iCurrentJoinRequirement = iNewValue;
                });
            }
        }
    }
}
