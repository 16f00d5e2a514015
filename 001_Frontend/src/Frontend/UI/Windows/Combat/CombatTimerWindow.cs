using Magma.NUI;
using Magma.NUI.Proxy;
using SyraLin.Math;
using SimulationShared.Combat;
using System;

namespace Frontend.UI.Windows.Combat
{
    /// <summary>
    /// Countdown label for the remaining combat time, derived from the simulation step rather than
    /// wall-clock time.
    /// </summary>
    public class CombatTimerWindow : Window<CombatUI>
    {
        private int m_iFullCombatLengthSteps;

        public CombatTimerWindow (CombatUI _combatUI) : base(_combatUI, "GUI/Combat/CombatTimerWindow.raw.nui", EWindowLayer.GameOverlay)
        {
        }

        public static void PreloadElements (SyraLin.Util.PreloadTracker _tracker)
        {
            AddTemplate(_tracker, "GUI/Combat/CombatTimerWindow.raw.nui");
        }

        /// <summary>
        /// The replay start offset is accepted but not used; the countdown always measures from the
        /// full combat length.
        /// </summary>
        public void Open(int _iFullCombatLengthSteps, long _iReplayStartOffsetStep = 0)
        {
            m_iFullCombatLengthSteps = _iFullCombatLengthSteps;

            // Reset the waiting message so a reopened timer never starts out showing it.
            ShowWaiting(false);
            Open(false);
        }

        public void Close()
        {
            Close(false);
        }

        public void ShowWaiting(bool _bShow)
        {
            NuiManager.Instance.SendUpdate((factory) =>
            {
                SwitchProxy swtShowWaitingMessage = factory.Create<SwitchProxy>(Name + "@swtShowWaitingMessage");
                swtShowWaitingMessage.CurrentIndex = _bShow ? 1 : 0;
            });
        }

        public void SetHeadline(string _sHeadline)
        {
            NuiManager.Instance.SendUpdate((factory) =>
            {
                LabelProxy lblHeadline = factory.Create<LabelProxy>(Name + "@lblHeadline");
                lblHeadline.Text = _sHeadline;
            });
        }

        public override void OnUIUpdateTick()
        {
            base.OnUIUpdateTick();

            // Update time manually from simulation time.
            // NOTE: We _could_ have just called a virtual method "UpdateTime()" as we do for all other tickable
            // windows, but we have also stribuded our update time to the positioning of VisUnits in worldview,
            // thus 150ms is not a good enough time intervall.
            UpdateTime();
        }

        public override void OnNextFrame(float _deltaTime)
        {
            base.OnNextFrame(_deltaTime);
            // In accelerated combat the regular UI tick is too coarse, so the label is also
            // refreshed every frame.
            if (UI.View.AccelerateCombat)
            {
                // Update more than once per second for smooth countdown
                UpdateTime();
            }
        }

        private void UpdateTime()
        {
            string sTime = "";
            CombatSimulation sim = UI.View.CombatController.Simulation;
            if (sim != null)
            {
                // Integer division floors partial seconds, e.g. 900 steps left at 30 steps per
                // second shows 30, and 899 shows 29. The clamp keeps overtime from showing a
                // negative value.
                int iSecondsRemaining = Math.Max(0, (m_iFullCombatLengthSteps - (int)sim.CombatStep) / GameStaticData.MDMain.Instance.Combat.StepsPerSecond);
                // Minutes are only included once at least 60 seconds remain.
                sTime = Util.Time.FormatSeconds(iSecondsRemaining, iSecondsRemaining > 59, true);
            }

            // With no simulation the label is cleared to an empty string instead of keeping the
            // last value.
            NuiManager.Instance.SendUpdate((factory) =>
            {
                LabelProxy lblTime = factory.Create<LabelProxy>(Name + "@lblTime");
                lblTime.Text = sTime;
            });
        }
    }
}
