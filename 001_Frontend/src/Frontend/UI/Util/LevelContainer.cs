/*
 * Drives the HQ tech-level widget: a level label, two progress sliders and effects that play when
 * progress is gained or an upgrade becomes available. Progress for the cached HQ level is kept as
 * a target value, while a displayed value moves toward it frame by frame in OnNextFrame and is
 * pushed to the sliders through UpdatePowerPie. All UI changes go through NuiManager.SendUpdate
 * callbacks, which address proxies by names built from Name. Init must run first because it
 * creates m_lgTechLevel and seeds the power values that the other methods use.
 */
using System;

using Frontend.DataExtensions;
using Magma.NUI;
using Magma.NUI.Proxy;

namespace Frontend.UI.Util
{
    public class LevelContainer
    {
        private string m_Name;

        LoadedGroupController m_lgTechLevel;

        /// <summary>
        /// The HQ level that progress is computed for; it changes only in Init and
        /// UpdateBaseChanged.
        /// </summary>
        int m_iCurrentHqLevel;

        /// <summary>
        /// The value currently drawn on the sliders; OnNextFrame moves it toward m_fTargetPower.
        /// </summary>
        double m_fDisplayedPower;
        double m_fTargetPower;
        /// <summary>
        /// The per-frame step, which carries over between frames; it is reset to 0 only once the
        /// displayed value reaches the target.
        /// </summary>
        double m_AmountToChange;
        /// <summary>
        /// The time the progress-gained feedback was last shown, used for the 900 ms timeout in
        /// OnNextFrame.
        /// </summary>
        DateTime m_CheckDate;
        bool m_bCanCheckUpdatePower = false;
        bool m_bUpdatingPower;

        /// <summary>
        /// Tracks the upgrade animation state so that ShowHQUpgradeEffect sends an update only when
        /// the state changes.
        /// </summary>
        bool m_bHQUpgradeAvailable;

        public LevelContainer(string _name)
        {
            m_Name = _name;
        }

        public void Init()
        {
            GameState.IPlayer player = Frontend.Data.DataManager.OwnPlayer;

            // Without a main base the level stays at its previous value and the displayed power is
            // left as it was. On first use both are 0, so the target is also 0.
            GameState.IBase hq = player.GetMainBase();
            if (hq != null)
            {
                m_iCurrentHqLevel = hq.PlayerHqLevel;
                m_fDisplayedPower = player.CalculateTechProgress(m_iCurrentHqLevel);
            }
            m_fTargetPower = m_fDisplayedPower;

            NuiManager.Instance.SendUpdate((factory) =>
            {
                // m_lgTechLevel is only assigned inside this callback, and UpdateBaseChanged
                // relies on it.
                m_lgTechLevel = new LoadedGroupController(LoadedGroupController.ELoadedGroupControllerType.Label, factory, Name + "@lgTechLevel", Name + ".grpTechLevelOwn@lblTechLevel");

                AnimationProxy proxy = factory.Create<AnimationProxy>(Name + "@aniHQUpgradable");
                // Starts the upgrade animation in its "not upgradable" state, matching the default
                // false of m_bHQUpgradeAvailable.
                proxy.CurrentState = new AnimationProxy.State() { StartTrack = EAnimationTrack.Custom1Begin, NextTrack = EAnimationTrack.Custom1End };

                SwitchProxy switchProxy = factory.Create<SwitchProxy>(Name + "@swtProgressGained");
                // Index 0 hides the progress-gained view; TryPlayAddPowerEffect switches it to 1.
                switchProxy.CurrentIndex = 0;

                m_lgTechLevel.SetText("" + m_iCurrentHqLevel, factory);
            });

            UpdatePowerPie(m_fDisplayedPower);
        }

        public void Update()
        {
            GameState.IPlayer player = Frontend.Data.DataManager.OwnPlayer;
            if (player != null)
            {
                // Only the target changes here; the sliders catch up in OnNextFrame.
                m_fTargetPower = player.CalculateTechProgress(m_iCurrentHqLevel);
            }
        }

        public void UpdateBaseChanged()
        {
            GameState.IPlayer player = Frontend.Data.DataManager.OwnPlayer;
            if (player != null)
            {
                GameState.IBase hq = player.GetMainBase();
                if (hq != null)
                {
                    if (hq.PlayerHqLevel != m_iCurrentHqLevel)
                    {
                        m_iCurrentHqLevel = hq.PlayerHqLevel;
                        // On a level change the display restarts at 0, so the sliders animate up
                        // from empty to the progress toward the new level.
                        m_fDisplayedPower = 0;
                        m_fTargetPower = Frontend.Data.DataManager.OwnPlayer.CalculateTechProgress(m_iCurrentHqLevel);

                        NuiManager.Instance.SendUpdate((factory) =>
                        {
                            m_lgTechLevel.SetText("" + m_iCurrentHqLevel, factory);
                        });

                        UpdatePowerPie(m_fDisplayedPower);
                    }
                }
            }
            
        }

        public void TryPlayAddPowerEffect(double _amountCollected)
        {
            // While the sliders are still animating, new gains show no popup.
            if (!m_bUpdatingPower)
            {
                m_bUpdatingPower = false;
                m_bCanCheckUpdatePower = true;
                m_CheckDate = DateTime.UtcNow;

                NuiManager.Instance.SendUpdate((factory) =>
                {
                    SwitchProxy switchProxy = factory.Create<SwitchProxy>(Name + "@swtProgressGained");
                    switchProxy.CurrentIndex = 1;

                    LabelProxy labelProxy = factory.Create<LabelProxy>(Name + "@lblProgressValue");
                    labelProxy.Text = Numbers.Format(_amountCollected, Numbers.ERoundingMode.Floor);

                    AnimationProxy proxy = factory.Create<AnimationProxy>(Name + "@aniProgressFeedback");
                    proxy.CurrentState = new AnimationProxy.State() { StartTrack = EAnimationTrack.None, NextTrack = EAnimationTrack.Custom0Begin };
                });
            }
        }

        void UpdatePowerPie(double _fDisplayPower)
        {
            double fLevel1 = 0;
            double fLevel2 = 0;

            // Values up to 1 fill the first slider, and any excess goes on the second. For
            // example, 0.25 gives sliders of 25 and 0, and 1.5 gives 100 and 50.
            if (_fDisplayPower < 1)
            {
                fLevel1 = _fDisplayPower;
                fLevel2 = 0;
            }
            else if (_fDisplayPower >= 1)
            {
                fLevel1 = 1;
                fLevel2 = _fDisplayPower - 1;
            }

            // The upgrade effect turns on once the first slider is full, meaning displayed power
            // of at least 1.
            ShowHQUpgradeEffect(fLevel1 >= 1);

            NuiManager.Instance.SendUpdate((factory) =>
            {
                SliderProxy techLevel = factory.Create<SliderProxy>(Name, "sldTechLevel@");
                techLevel.Value = (int)(100 * fLevel1);

                SliderProxy techLevel2 = factory.Create<SliderProxy>(Name, "sldTechLevel2@");
                techLevel2.Value = (int)(100 * fLevel2);
            });
        }

        public void UpdateOtherPowerlevel(int _iLevel)
        {
            NuiManager.Instance.SendUpdate((factory) =>
            {
                LabelProxy level = factory.Create<LabelProxy>(Name + ".grpTechLevelOther@lblTechLevel");
                level.Text = "" + _iLevel;
            });
        }

        public void PlayTechLevelUpEffect()
        {
        }

        public void OnUIUpdateTick()
        {

        }

        public void OnNextFrame(float _deltaTime)
        {
            if (m_bCanCheckUpdatePower)
            {
                DateTime now = DateTime.UtcNow;
                // The popup switch goes back to index 0 after 900 ms. If the HQ check below fails,
                // this repeats every frame until it passes.
                if ((now - m_CheckDate).TotalMilliseconds > 900)
                {
                    NuiManager.Instance.SendUpdate((factory) =>
                    {
                        SwitchProxy switchProxy = factory.Create<SwitchProxy>(Name + "@swtProgressGained");
                        switchProxy.CurrentIndex = 0;
                    });

                    if (Frontend.Data.DataManager.OwnPlayer != null)
                    {
                        // The popup state is only cleared once a main base exists and its level
                        // matches the cached one.
                        GameState.IBase hq = Frontend.Data.DataManager.OwnPlayer.GetMainBase();
                        if (hq != null && m_iCurrentHqLevel == hq.PlayerHqLevel)
                        {
                            m_fTargetPower = Frontend.Data.DataManager.OwnPlayer.CalculateTechProgress(m_iCurrentHqLevel);
                            m_bCanCheckUpdatePower = false;
                            m_bUpdatingPower = false;
                        }
                    }
                }
            }

            if (m_fTargetPower != m_fDisplayedPower)
            {
                m_bUpdatingPower = true;
                double dDelta = m_fTargetPower - m_fDisplayedPower;
                // Step is gap divided by 1000 × deltaTime. For example, target 0.6, displayed 0.2
                // and deltaTime 0.02 give 0.4 / 20 = 0.02 per frame. A deltaTime of 0 gives an
                // infinite step, which the clamp below cuts down to the target.
                double dAmountToChange = Math.Sign(dDelta) * (Math.Abs(dDelta) / (1000 * _deltaTime));

                // The step only grows in size or flips from negative to positive. It keeps the
                // largest rate seen instead of slowing down as the gap closes.
                if (Math.Abs(dAmountToChange) > Math.Abs(m_AmountToChange) || (m_AmountToChange < 0 && dAmountToChange > 0))
                {
                    m_AmountToChange = dAmountToChange;
                }
            }
            else
            {
                m_AmountToChange = 0;
                m_bUpdatingPower = false;
            }


            if (m_bUpdatingPower)
            {
                m_fDisplayedPower += m_AmountToChange;
            }

            if (m_AmountToChange != 0)
            {
                // Clamping to the target stops any overshoot, so the next frame sees equal values
                // and resets the step.
                m_fDisplayedPower = m_AmountToChange > 0 ? Math.Min(m_fDisplayedPower, m_fTargetPower) : Math.Max(m_fDisplayedPower, m_fTargetPower);
                UpdatePowerPie(m_fDisplayedPower);
            }
        }

        void ShowHQUpgradeEffect(bool _show)
        {
            // Skips the update when the state is unchanged, since UpdatePowerPie calls this every
            // animated frame.
            if (m_bHQUpgradeAvailable == _show) return;
            m_bHQUpgradeAvailable = _show;
            NuiManager.Instance.SendUpdate((_factory) =>
            {
                if (m_bHQUpgradeAvailable)
                {
                    AnimationProxy proxy = _factory.Create<AnimationProxy>(Name + "@aniHQUpgradable");
                    proxy.CurrentState = new AnimationProxy.State() { StartTrack = EAnimationTrack.None, NextTrack = EAnimationTrack.Custom1Begin };
                }
                else
                {
                    AnimationProxy proxy = _factory.Create<AnimationProxy>(Name + "@aniHQUpgradable");
                    proxy.CurrentState = new AnimationProxy.State() { StartTrack = EAnimationTrack.Custom1Begin, NextTrack = EAnimationTrack.Custom1End };
                }
            });
        }

        public string Name
        {
            get { return m_Name; }
        }
    }
}
