/*
 * Shows a timer bar for the fuel rod burn above a visual building, along with the building's
 * health and whether finishing is free. Open lazily creates a counter sound node, follows the
 * building's world moves, hides the building's own healthbar and its information HUD, then opens
 * and fills the bar. Close undoes these steps and disposes the sound node. Each UI tick refreshes
 * time and health, and the window closes itself when the burn time reaches zero. Camera moves,
 * camera zoom and building moves all reposition it over the building.
 */
using System;
using Frontend.Data;
using Frontend.DataExtensions;
using Frontend.Sound;
using Frontend.UI.Util;
using Frontend.View.Base.VisEntities;
using Magma.NUI;
using Magma.NUI.Proxy;
using SyraLin.Sound;
using SyraLin.Util;
using GameState;
using GameStaticData;
using Node = SyraLin.Sound.Node;
using Time = Frontend.UI.Util.Time;

namespace Frontend.UI.Windows.Base
{

    public class FuelRodBurnProgressBar : Window<BaseUI>
    {
        private VisBuilding m_VisBuilding;

        #region Constructor
        public FuelRodBurnProgressBar(BaseUI _baseUI, string _sPostfix)
            : base(
                _baseUI,
                "GUI/Base/FuelRodBurnProgressBar.raw.nui",
                EWindowLayer.GameOverlay,
                _sPostfix,
                true
                )
        {
        }

        public static void PreloadElements(PreloadTracker _tracker)
        {
            AddTemplate(_tracker, "GUI/Base/FuelRodBurnProgressBar.raw.nui");
        }

        #endregion

        #region FunctionCalls

        public void Open(VisBuilding _building)
        {
            // The node is built once per open cycle. Close disposes it and sets it to null, so the
            // next Open creates a new one.
            if (m_SoundNode == null)
            {
                m_SoundNode = new Node(UI.View.SoundScene, null, Node.EStopMode.KeyOff, Node.EStoppedBehavior.DoNothing);
                m_SoundNode.Load(AudioEvents.ui_counter, null, Node.ELoadBehavior.Replace);
            }

            m_VisBuilding = _building;
            m_VisBuilding.PositionWorldChanged += OnPositionWorldChanged;
            //Prevent the healthbar from showing! (-.-)
            m_VisBuilding.SetHealthbarVisibility(false);

            //Prevent overlapping of BuildingInformationHUD and FuelRodBuernProgressBar
            UI.CloseBuildingInformationHUD(m_VisBuilding);

            NuiManager.Instance.SendUpdate(factory =>
            {
                BitmapProxy bmpIcon = factory.Create<BitmapProxy>(Name + "@bmpIcon");

                bmpIcon.Texture = "IconProgressionResource";
            }
                                            );
            // Opened before the update calls, because UpdatePosition returns at once while the
            // window is closed.
            Open(false);

            UpdateHealthbar();
            UpdateTimeLeft();
            UpdatePosition();
        }

        public void Close()
        {
            // Null if Close runs before any Open. In that case there is no building to restore or
            // unsubscribe from.
            if (m_VisBuilding != null)
            {
                //Prevent overlapping of BuildingInformationHUD and FuelRodBuernProgressBar
                UI.ShowBuildingInformationHUD(m_VisBuilding);

                m_VisBuilding.SetHealthbarVisibility(true);
                m_VisBuilding.PositionWorldChanged -= OnPositionWorldChanged;
            }
            Close(false);

            if (m_SoundNode != null)
            {
                m_SoundNode.Dispose(false);
                m_SoundNode = null;
            }
        }
        #endregion

        #region Event handlers

        /// <summary>
        /// Does nothing per frame. All refreshes come from the UI tick and from the camera and move
        /// events.
        /// </summary>
        public override void OnNextFrame(float _deltaTime)
        {
        }

        public override void OnUIUpdateTick()
        {
            UpdateTimeLeft();
            UpdateHealthbar();
        }

        public override void OnCameraZoomFactorChanged()
        {
            base.OnCameraZoomFactorChanged();
            UpdatePosition();
        }

        public override void OnCameraPositionChanged()
        {
            base.OnCameraPositionChanged();
            UpdatePosition();
        }

        private void OnPositionWorldChanged()
        {
            UpdatePosition();
        }
        #endregion

        #region Update functions

        public void UpdatePosition()
        {
            if (IsOpen == false)
            {
                return;
            }
            // The anchor is one grid step along Y from the building's world position, projected to
            // screen pixels for the group's translation.
            var screen = UI.View.ConvertWorldToScreen(m_VisBuilding.PositionWorld + new SyraLin.Math.Vector3(0, UI.View.GridResolution.Y, 0), false);

            NuiManager.Instance.SendUpdate(factory =>
                                           {
                                               GroupProxy spot = factory.Create<GroupProxy>(Name + ".grpFuelRodBurnWindow@");

                                               spot.TranslationX = new Measure { Count = screen.X, Unit = Unit.Pixel };
                                               spot.TranslationY = new Measure { Count = screen.Y, Unit = Unit.Pixel };
                                               
                                           }
                );
        }

        private void UpdateHealthbar()
        {
            
            // Health is read at the game base's last combat step.
            double fHitPointRatio = m_VisBuilding.BuildingObject.GetCurrentHealthRatio(UI.View.GameBase.LastCombatStep);

            NuiManager.Instance.SendUpdate(factory =>
            {
                var switchProxy = factory.Create<SwitchProxy>(Name + "@swtShowHealthbar");
                // Index 0 hides the health slider at full health. Below a ratio of 1.0, index 1
                // shows it; for example, 0.456 gives a value of 45 after truncation.
                switchProxy.CurrentIndex = 0;

                if (fHitPointRatio < 1.0)
                {
                    switchProxy.CurrentIndex = 1;
                    var sliderConstructionProgress = factory.Create<SliderProxy>(Name + "@swtShowHealthbar.sliderHealthBar.sliderConstructionProgress");
                    sliderConstructionProgress.Value = (int)(fHitPointRatio * 100);
                }

                var background = factory.Create<BevelProxy>(Name + "@swtShowHealthbar.sliderHealthBar.bvlBackGround");
                var foreground = factory.Create<BevelProxy>(Name + "@swtShowHealthbar.sliderHealthBar.sliderConstructionProgress.bvlFront");

                background.Texture = "HealthbarBlueFrame";
                foreground.Texture = "HealthbarBlue";
            }
                );
            
        }

        private void UpdateTimeLeft()
        {
            IPlayer player = DataManager.OwnPlayer;
            if (player != null)
            {
                IBase playerBase = player.GetBase(UI.View.CurrentBaseId);


                var iRemainingTime = (int)playerBase.GetRemainingFuelRodBurnTimeInSeconds();
                // The counter sound restarts on each tick while 3, 2 or 1 seconds are left.
                if (iRemainingTime <= 3 && iRemainingTime > 0)
                {
                    m_SoundNode.Start(Node.EStartMode.RestartIfStarted);
                }
                if (iRemainingTime <= 0)
                {
                    Close();
                }
                // Progress is measured against the full burn length from the world config, not
                // against the moment this burn started.
                var iCompleteProductionTime = (int)DataManager.World.WorldConfig.PlayerBaseFuelRodUseSeconds;
                // Priced for the full burn length, so the free-speedup switch reflects the cost of
                // a whole burn at this building's upgrade level.
                var iFuelRodBurnPremiumCost = (int)MDMain.Instance.Exchange.GetCostFromFuelRodBurnExchangeRateForTime(EResourceType.Premium, m_VisBuilding.BuildingObject.UpgradeLevel, iCompleteProductionTime);
                // Keeps the ratio below from dividing by zero.
                if (iCompleteProductionTime > 0)
                {
                    NuiManager.Instance.SendUpdate(factory =>
                    {
                        var switchFreeSpedup = factory.Create<SwitchProxy>(Name + "@swtFreeSpeedup");
                        switchFreeSpedup.CurrentIndex = iFuelRodBurnPremiumCost > 0 ? 0 : 1;

                        LabelProxy timeLeftLabel = factory.Create<LabelProxy>(Name + ".grpProgressBar@lblTimeLeft");

                        timeLeftLabel.Text = Time.FormatSeconds(iRemainingTime, false, true);

                        SliderProxy progressSlider = factory.Create<SliderProxy>(Name + ".grpProgressBar@sliderProgress");

                        // For example, 900 of 3600 seconds left gives 0.25, which becomes 25 after
                        // rounding and a slider value of 75.
                        progressSlider.Value = 100 - Convert.ToInt32(((iRemainingTime / (double)iCompleteProductionTime)) * 100);

                    }
                                                   );
                }
            }
        }
        #endregion

        #region Additional members
        /// <summary>
        /// Public property holding the counter sound. It is null before the first Open and after
        /// each Close.
        /// </summary>
        public Node m_SoundNode { get; set; }
        #endregion
    }
}
