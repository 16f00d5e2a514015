/*
 * Shows a tooltip about attack protection: either protection that lasts until a level, or timed
 * protection counted down from a server step. Open stores the state. On each tick, OnUIUpdateTick
 * recomputes the remaining time from the stored end step. It refreshes the labels while time is
 * left and closes the window once a timed protection runs out.
 */
using Magma.NUI;
using Magma.NUI.Proxy;
using GameStaticData;
using SyraLin.Util;
using Frontend.Data;
using Frontend.UI.Util;

namespace Frontend.UI.Windows.Main{
    public class ProtectionTooltip : Window<MainUI>
    {
        #region - class members

        private long m_iProtectionEndStep;
        private bool m_bProtected;
        private bool m_bCenter;
        #endregion

        #region - c'tors
    
        public ProtectionTooltip(MainUI _mainUI) : base(_mainUI, "GUI/Main/ProtectionTooltip.raw.nui", EWindowLayer.ToolTip, "", true) {}
        public static void PreloadElements(PreloadTracker _tracker) {
            AddTemplate(_tracker, "GUI/Main/ProtectionTooltip.raw.nui");
        }

        #endregion
    
        #region - public methods

        public void Open(bool _bProtected, long _iProtectionEndStep, bool _bCenter){
            m_bCenter = _bCenter;
            m_bProtected = _bProtected;
            m_iProtectionEndStep = _iProtectionEndStep;
            // The steps left are converted to seconds; e.g. end step 1000 at server step 940 with
            // 1000 ms steps shows 60 seconds.
            long secondsRemaining = DataManager.GetSecondsForSteps(m_iProtectionEndStep - DataManager.GetCurrentServerStep());

            // Opens only for level protection or when time remains. An end step already passed,
            // with _bProtected false, leaves the window closed.
            if (_bProtected || secondsRemaining > 0) {
                UpdateLabels(secondsRemaining);
                Open(false);
            }
        }

        /// <summary>
        /// The labels and the center switch are all sent in one update built from the stored
        /// fields, so Open has to set those fields before calling this.
        /// </summary>
        private void UpdateLabels(long _iSecondsRemaining) {
            NuiManager.Instance.SendUpdate(factory => {
                LabelProxy headlineLabel = factory.Create<LabelProxy>(Name + "@lblSubheadline");
                LabelProxy descriptionLabel = factory.Create<LabelProxy>(Name + "@lblDescription");
                // Level-protection texts use the protection end level from MDMain and ignore the
                // remaining time.
                if (m_bProtected) {
                    headlineLabel.Text = SyraLin.Localization.Localization.TranslateFormat("ProtectedFromAttacksUntilLevel", MDMain.Instance.Base.ProtectionEndLevel);
                    descriptionLabel.Text = SyraLin.Localization.Localization.TranslateFormat("ProtectionTooltipNewbieProtectionDescription", MDMain.Instance.Base.ProtectionEndLevel);
                } else {
                    headlineLabel.Text = SyraLin.Localization.Localization.TranslateFormat("ProtectedFromAttacksForX", Time.FormatSeconds(_iSecondsRemaining));
                    descriptionLabel.Text = SyraLin.Localization.Localization.Translate("ProtectionTooltipProtectionDescription");
                }

                SwitchProxy centerSwitch = factory.Create<SwitchProxy>(Name + "@swtCenter");
                // Index 0 is used when the tooltip is centered, 1 otherwise.
                centerSwitch.CurrentIndex = m_bCenter ? 0 : 1;
            });
        }

        public override void OnUIUpdateTick() {
            long secondsRemaining = DataManager.GetSecondsForSteps(m_iProtectionEndStep - DataManager.GetCurrentServerStep());

           // With _bProtected true and no time left, nothing changes and the window stays open,
           // since its texts do not depend on time.
           if (secondsRemaining > 0) {
                UpdateLabels(secondsRemaining);
            } else if (!m_bProtected) {
                Close(false);
            }
        }

        public void Close() {
            Close(false);
        }

        #endregion
    }
}
