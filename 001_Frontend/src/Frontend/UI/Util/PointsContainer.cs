/*
 * Drives the on-screen bar, timer and action button for a support-points or command-points
 * resource, and sends the player's start-production and finish-production (speedup) requests for
 * it. Values are pushed to the UI through NuiManager.SendUpdate, with proxies found by
 * "{name}@control" paths. Each frame, OnNextFrame decides whether the container is locked,
 * refreshes the countdown and recomputes the button state. Each UI tick and each Update recompute
 * the premium speedup cost, which the finish dialog and the free-speedup switch read. The start
 * and finish requests set PendingServerCallback until their server callback runs, and
 * CheckButtonState shows that as the Loading state. Version.UseOldVersion sends start requests to
 * legacy variants kept in the OLD_Version region.
 */
using System;
using System.Linq;
using Frontend.DataExtensions;
using SyraLin.Math;
using Magma.NUI;
using Magma.NUI.Proxy;
using GameStaticData;
using GameState;
using Frontend.Achievements;
using Frontend.Data;
using Frontend.View;
using Frontend.UI.Util;
using Frontend.UI.Windows.Main;
using SyraLin.Localization;

using Math = System.Math;

namespace Frontend.UI.Util
{
    public class PointsContainer : ResourceContainer
    {
        /// <summary>
        /// The ButtonState setter sends these values, cast to int, as the swtButton switch index,
        /// so each number must match the position of the matching child in that switch.
        /// </summary>
        protected enum EButtonState : int
        {
            FinishProduction = 0,
            StartProduction = 1,
            MaxStorageFull = 2,
            None = 3,
            Loading = 4
        }
        
        /// <summary>
        /// Cached so that the TimerEnabled setter only sends a UI update when the value really
        /// changes.
        /// </summary>
        protected bool m_TimerEnabled = false;
        /// <summary>
        /// Starts as None, and CheckButtonState never returns None, so the constructor's first
        /// check always sends a swtButton update.
        /// </summary>
        protected EButtonState m_ButtonState = EButtonState.None;
        /// <summary>
        /// Recomputed by UpdateCost. Zero selects the "Free" dialog texts in FinishProduction and
        /// index 1 of the swtFreeSpeedup switch.
        /// </summary>
        protected long m_iPremiumCostsForSpeedup = 0;
        
        
        public PointsContainer(string _name, EResourceType _type)
            : base(_name, _type)
        {
            // Runs the button check at once, so the button and timer switches get a value before
            // the first frame.
            CheckButtonState();
        }

        /// <summary>
        /// Asks the player to confirm in PointsConfirmationWindow, then sends the start request
        /// with the spending limit chosen in that window. The grind-resource cost covers the points
        /// still missing from MaxStorage: with MaxStorage 20 and Value 15, the exchange converts 5
        /// points at the current research level. Types other than support and command points do
        /// nothing.
        /// </summary>
        public void StartProduction(Action _callback = null)
        {
            if (Version.UseOldVersion)
            {
                StartProduction_OLD(_callback);
                return;
            }

            Action callback = _callback;
            
            if (!CanStartProduction)
            {
                return;
            }
            if (m_Type == EResourceType.SupportPoints || m_Type == EResourceType.CommandPoints)
            {
                // Support points use the defense research level and command points use the offense
                // research level, cast to short for the exchange and the request.
                short iLevel = (short)(m_Type == EResourceType.SupportPoints ? DataManager.OwnPlayer.GetMainBase().GetDefenseResearchLevel() : DataManager.OwnPlayer.GetMainBase().GetOffenseResearchLevel());
                // The clamp keeps the amount at zero instead of negative when Value already
                // exceeds MaxStorage.
                double costs = MDMain.Instance.Exchange.GetExchangeAmount(m_Type, EResourceType.GrindResource, Math.Max(0.0, MaxStorage - Value), iLevel);
                
                MDResourceAmount amount = new MDResourceAmount {Amount = costs, Id = EResourceType.GrindResource};

                Application.Instance.MainUI.PointsConfirmationWindow.Open(
                    m_Type, 
                    (bool result, long _fSpendingLimit) =>
                    {
                        if (result)
                        {
                            // Set before the request is sent, so CheckButtonState shows Loading
                            // until the server callback clears it.
                            PendingServerCallback = true;

                            DataManager.OwnPlayer.StartResourceProduction(m_Type, _fSpendingLimit, amount, iLevel, () =>
                            {
                                PendingServerCallback = false;
                                
                                // Only this confirmed path refreshes the current achievement;
                                // StartProductionDirectly does not.
                                Achievements.AchievementController.Instance.UpdateCurrentAchievement();

                                if (callback != null)
                                    callback();
                            });
                        }
                    });
            }
        }

        /// <summary>
        /// Sends the same start request as StartProduction, with the same cost and level, but
        /// without a confirmation window. The caller supplies the spending limit.
        /// </summary>
        public void StartProductionDirectly(long _fSpendingLimit, Action _callback = null)
        {
            if (Version.UseOldVersion)
            {
                StartProductionDirectly_OLD(_fSpendingLimit, _callback);
                return;
            }

            Action callback = _callback;

            if (!CanStartProduction)
            {
                return;
            }
            if (m_Type == EResourceType.SupportPoints || m_Type == EResourceType.CommandPoints)
            {
                short iLevel = (short)(m_Type == EResourceType.SupportPoints ? DataManager.OwnPlayer.GetMainBase().GetDefenseResearchLevel() : DataManager.OwnPlayer.GetMainBase().GetOffenseResearchLevel());


                double costs = MDMain.Instance.Exchange.GetExchangeAmount(m_Type, EResourceType.GrindResource, Math.Max(0.0, MaxStorage - Value), iLevel);

                MDResourceAmount amount = new MDResourceAmount {Amount = costs, Id = EResourceType.GrindResource};


                PendingServerCallback = true;

                DataManager.OwnPlayer.StartResourceProduction(m_Type, _fSpendingLimit, amount, iLevel,
                () =>
                {
                    PendingServerCallback = false;
                    
                    if (callback != null)
                        callback();
                });
            }
        }

        /// <summary>
        /// Offers to finish the running production at once through SpeedupConfirmationWindow, but
        /// only when CanFinishProduction holds. The dialog gets a function that prices any
        /// remaining time in premium currency, and on confirmation the chosen premium limit goes to
        /// FinishResourceProduction.
        /// </summary>
        public void FinishProduction(Action _callback = null)
        {
            Action callback = _callback;

            if (!CanFinishProduction)
            {
                return;
            }
            if (m_Type == EResourceType.SupportPoints || m_Type == EResourceType.CommandPoints)
            {
                // Predicted from the current server step and m_Info.Storage. A result of zero or
                // less opens no dialog at all.
                long iPredictedResourceAvailabilityStep =
                    m_Info.PredictResourceAvailabilityStep(DataManager.GetCurrentServerStep(), m_Info.Storage);

                if (iPredictedResourceAvailabilityStep > 0)
                {
                    long iSecondsForSteps =
                        DataManager.GetSecondsForSteps(Math.Max(0,
                            iPredictedResourceAvailabilityStep - DataManager.GetCurrentServerStep()));

                    string sTitle;
                    string sMessage;

                    if (m_Type == EResourceType.SupportPoints)
                    {
                        // Reads the cost stored by the last UpdateCost call, so the free or paid
                        // texts match the last UI tick or Update, not this exact moment.
                        if (m_iPremiumCostsForSpeedup == 0)
                        {
                            sTitle = Localization.Translate("SupportPointsFinishProductionTitleFree");
                            sMessage = Localization.Translate("SupportPointsFinishProductionMessageFree");
                        }
                        else
                        {
                            sTitle = Localization.Translate("SupportPointsFinishProductionTitle");
                            sMessage =
                                Localization.TranslateFormat("SupportPointsFinishProductionMessage",
                                    Localization.DynamicTranslate(
                                        MDResourceType.GetDisplayName(EResourceType.Premium)));
                        }
                    }
                    else
                    {
                        if (m_iPremiumCostsForSpeedup == 0)
                        {
                            sTitle = Localization.Translate("CommandPointsFinishProductionTitleFree");
                            sMessage = Localization.Translate("CommandPointsFinishProductionMessageFree");
                        }
                        else
                        {
                            sTitle = Localization.Translate("CommandPointsFinishProductionTitle");
                            sMessage =
                                Localization.TranslateFormat("CommandPointsFinishProductionMessage",
                                    Localization.DynamicTranslate(
                                        MDResourceType.GetDisplayName(EResourceType.Premium)));
                        }
                    }

                    Application.Instance.MainUI.SpeedupConfirmationWindow.Open(
                        sTitle,
                        sMessage,
                        m_Type,
                        iPredictedResourceAvailabilityStep,
                        _timeLeft =>
                        {
                            return m_Type == EResourceType.SupportPoints
                                ? (long)Math.Ceiling(
                                    MDMain.Instance.Exchange.GetCostFromRecruitSupportExchangeRateForTime(
                                        EResourceType.Premium, DataManager.OwnPlayer.GetMainBase().PlayerHqLevel,
                                        _timeLeft))
                                : (long)Math.Ceiling(
                                    MDMain.Instance.Exchange.GetCostFromRecruitOffenseExchangeRateForTime(
                                        EResourceType.Premium, DataManager.OwnPlayer.GetMainBase().PlayerHqLevel,
                                        _timeLeft));
                        },
                        (bool _bResult, long _premiumSpendingLimit) =>
                        {
                            if (_bResult)
                            {
                                // Shows the Loading button until the finish callback clears the
                                // flag.
                                PendingServerCallback = true;
                                
                                

                                DataManager.OwnPlayer.FinishResourceProduction
                                (
                                    m_Type,
                                    _premiumSpendingLimit,
                                    () =>
                                    {
                                        PendingServerCallback = false;

                                        if (callback != null)
                                            callback();
                                    }
                                );
                            }
                        }
                    );
                }
            }
        }

        /// <summary>
        /// When locked, the bar stops ticking down and the button is set to None, without a state
        /// check. When unlocked, the check runs every frame. An enabled timer also forces a check.
        /// If the timer is still on while locked, that check turns it off, because IsProducing is
        /// false while locked.
        /// </summary>
        public override void OnNextFrame(float _deltaTime)
        {
            base.OnNextFrame(_deltaTime);

            bool bCheckButtonState = false;
            
            if (IsLocked)
            {
                TickingDownEnabled = false;
                ButtonState = EButtonState.None;
            }
            else
            {
                TickingDownEnabled = true;
                bCheckButtonState = true;
            }
            if (TimerEnabled)
            {
                bCheckButtonState = true;
                
                UpdateTime();
            }
            
            if(bCheckButtonState)
            {
                CheckButtonState();
            }
        }

        public override void OnUIUpdateTick()
        {
            // The speedup cost is refreshed before the base tick runs.
            UpdateCost();
            
            base.OnUIUpdateTick();
        }

        /// <summary>
        /// Converts the steps until the predicted availability into seconds and prices them in
        /// premium currency, rounded up. If nothing is predicted, the cost is set to zero. It
        /// returns early, keeping the old cost, when there is no own player or no main base.
        /// </summary>
        public void UpdateCost()
        {
            long iPredictedResourceAvailabilityStep =
                    m_Info.PredictResourceAvailabilityStep(DataManager.GetCurrentServerStep(), m_Info.Storage);

            if (DataManager.OwnPlayer == null)
            {
                return;
            }
            
            IBase playerMainBase = DataManager.OwnPlayer.GetMainBase();
            
            if (playerMainBase == null)
            {
                return;
            }
            
            if (iPredictedResourceAvailabilityStep > 0)
            {
                long iSecondsForSteps =
                    DataManager.GetSecondsForSteps(Math.Max(0,iPredictedResourceAvailabilityStep - DataManager.GetCurrentServerStep()));

                if (m_Type == EResourceType.SupportPoints)
                {
                    m_iPremiumCostsForSpeedup = (long)Math.Ceiling(MDMain.Instance.Exchange.GetCostFromRecruitSupportExchangeRateForTime(EResourceType.Premium, playerMainBase.PlayerHqLevel, iSecondsForSteps));
                }
                else
                {
                    m_iPremiumCostsForSpeedup = (long)Math.Ceiling(MDMain.Instance.Exchange.GetCostFromRecruitOffenseExchangeRateForTime(EResourceType.Premium, playerMainBase.PlayerHqLevel, iSecondsForSteps));
                }
            }
            else
            {
                m_iPremiumCostsForSpeedup = 0;
            }
        }

        /// <summary>
        /// Refreshes the cost first, so the free-speedup switch in ResetValues reflects it. The
        /// full-bar animation plays only when the caller asks for it and the displayed amount
        /// equals the displayed maximum.
        /// </summary>
        public override void Update(bool bForceValues = false, bool bPlayFullAnimation = false)
        {
            UpdateCost();
            
            NuiManager.Instance.SendUpdate(factory =>
            {
                ResetValues(factory);

                if (m_DisplayAmount == m_DisplayMaxStorage)
                {
                    if (bPlayFullAnimation)
                    {
                        PlayFullAnimation(factory);
                    }
                }
            });
            
        }

        /// <summary>
        /// Writes the amount label and three sliders as percentages of MaxStorage, each capped at
        /// 100. For example, a displayed amount of 15 with MaxStorage 20 gives 75. The storage
        /// slider is forced to 0 when the container is unlocked and storage equals MaxStorage. The
        /// free-speedup switch shows index 0 when the speedup costs premium and 1 when it is free.
        /// </summary>
        public void ResetValues(ProxyFactory _factory)
        {
            LabelProxy label = _factory.Create<LabelProxy>(string.Format("{0}@lblPoints", m_Name));
            label.Text = Numbers.Format(m_DisplayAmount, Numbers.ERoundingMode.Floor);

            SliderProxy sliderProduction = _factory.Create<SliderProxy>(string.Format("{0}@sldPoints", m_Name));
            sliderProduction.Value = Math.Min((int)(m_DisplayAmount * 100 / MaxStorage), 100);

            SliderProxy sliderIntermediate = _factory.Create<SliderProxy>(string.Format("{0}@sldIntermediate", m_Name));
            sliderIntermediate.Value = Math.Min((int)(m_fDisplayIntermediateValue * 100 / MaxStorage), 100);

            sliderProduction = _factory.Create<SliderProxy>(string.Format("{0}@sldStorage", m_Name));
            sliderProduction.Value = !IsLocked && MathTools.FloatEqual(Storage, MaxStorage)
                ? 0
                : Math.Min((int)(m_DisplayStorage*100/MaxStorage), 100);

            SwitchProxy freeSpeedupSwitch = _factory.Create<SwitchProxy>(string.Format("{0}@swtFreeSpeedup", m_Name));
            freeSpeedupSwitch.CurrentIndex = m_iPremiumCostsForSpeedup > 0 ? 0 : 1;
        }

        /// <summary>
        /// The timer slider counts remaining seconds against the whole production span. Its maximum
        /// runs from m_Info.BaseValueStep to the predicted step. With a base step of 0, a predicted
        /// step of 100 and a current step of 40, the value is the seconds for 60 steps and the
        /// maximum is the seconds for 100. Storage is taken minus StorageDelta, as in
        /// CanFinishProduction and IsProducing.
        /// </summary>
        protected void UpdateTime()
        {
            long iCurrentServerStep = DataManager.GetCurrentServerStep();
            long iPredictedResourceAvailabilityStep = m_Info.PredictResourceAvailabilityStep(iCurrentServerStep, Storage - StorageDelta);
            long iRemaining = DataManager.GetSecondsForSteps(iPredictedResourceAvailabilityStep - iCurrentServerStep);
            
            int iValue = (int) iRemaining;
            int iMaximum = (int)DataManager.GetSecondsForSteps(iPredictedResourceAvailabilityStep - m_Info.BaseValueStep);

            NuiManager.Instance.SendUpdate(factory =>
            {
                LabelProxy label = factory.Create<LabelProxy>(string.Format("{0}@lblTime", m_Name));
                label.Text = Time.FormatSeconds(iRemaining, true, true);

                SliderProxy slider = factory.Create<SliderProxy>(m_Name + "@sldTimer");
                slider.Value = iValue;
                slider.Maximum = iMaximum;
            });
        }

        /// <summary>
        /// The priority is Loading, then FinishProduction, then StartProduction. MaxStorageFull is
        /// the fallback when none of these applies. The timer switch follows IsProducing on every
        /// check.
        /// </summary>
        protected void CheckButtonState()
        {
            EButtonState state = EButtonState.MaxStorageFull;

            if (PendingServerCallback)
            {
                state = EButtonState.Loading;
            }
            else
            {
                state = EButtonState.MaxStorageFull;
            
                if (CanFinishProduction)
                {
                    state = EButtonState.FinishProduction;
                }
                else if (CanStartProduction)
                {
                    state = EButtonState.StartProduction;
                }
            }


            TimerEnabled = IsProducing;
            ButtonState = state;
        }

        protected void PlayFullAnimation(ProxyFactory _factory)
        {
            AnimationProxy animationProxy = _factory.Create<AnimationProxy>(string.Format("{0}@aniBarOverglow", m_Name));
            animationProxy.CurrentState = new AnimationProxy.State
            {
                StartTrack = EAnimationTrack.None,
                NextTrack = EAnimationTrack.Custom0Begin,
            };
        }

        /// <summary>
        /// True when unlocked, MaxStorage is positive, and either there is no production delta or
        /// the value minus its delta is still below MaxStorage.
        /// </summary>
        public bool CanStartProduction
        {
            get
            {
                if (IsLocked)
                {
                    return false;
                }
                
                return (m_Info.Delta == 0 || Value - ValueDelta < MaxStorage) && MaxStorage > 0;
            }
        }

        /// <summary>
        /// Needs running production whose storage, minus its delta, exactly equals MaxStorage. The
        /// comparison uses ==, not a float tolerance.
        /// </summary>
        public bool CanFinishProduction
        {
            get
            {
                if (IsLocked)
                {
                    return false;
                }
                
                return IsProducing && Storage - StorageDelta == MaxStorage;
            }
        }

        /// <summary>
        /// True when unlocked with a positive delta and the value, minus its delta, still below the
        /// storage minus its delta.
        /// </summary>
        public bool IsProducing
        {
            get
            {
                if (IsLocked)
                {
                    return false;
                }
                
                return m_Info.Delta > 0 && Value - ValueDelta < Storage - StorageDelta;
            }
        }

        /// <summary>
        /// Set-only. It sends the switch index only when the state changes, so calling it every
        /// frame with the same state costs no update.
        /// </summary>
        protected EButtonState ButtonState
        {
            set
            {
                if (m_ButtonState == value)
                {
                    return;
                }

                m_ButtonState = value;

                NuiManager.Instance.SendUpdate(factory =>
                {
                    SwitchProxy switchProxy = factory.Create<SwitchProxy>(string.Format("{0}@swtButton", m_Name));
                    switchProxy.CurrentIndex = (int) m_ButtonState;
                });
            }
        }

        /// <summary>
        /// The swtTimer switch gets index 1 when the timer is on and 0 when it is off.
        /// </summary>
        protected bool TimerEnabled
        {
            get
            {
                return m_TimerEnabled;
            }
            set
            {
                if (m_TimerEnabled == value)
                {
                    return;
                }

                m_TimerEnabled = value;

                NuiManager.Instance.SendUpdate(factory =>
                {
                    SwitchProxy switchProxyTimer = factory.Create<SwitchProxy>(string.Format("{0}@swtTimer", m_Name));
                    switchProxyTimer.CurrentIndex = m_TimerEnabled ? 1 : 0;
                });
            }
        }

        /// <summary>
        /// True from sending a start or finish request until its callback runs. While true,
        /// CheckButtonState shows Loading.
        /// </summary>
        public bool PendingServerCallback { get; set; }

        
        /// <summary>
        /// True only in the combat view in attack mode. This blocks production, stops ticking down
        /// and hides the button.
        /// </summary>
        protected bool IsLocked
        {
            get
            {
                return Application.Instance.CurrentViewType == EViewType.Combat &&
                       Application.Instance.CombatView.CombatMode == ECombatMode.Attack;
            }
        }
        
        #region OLD_Version

        /// <summary>
        /// Works like StartProduction, but first refuses with a fading error when the own player
        /// has an incoming attack. It also passes false to UpdateCurrentAchievement.
        /// </summary>
        public void StartProduction_OLD(Action _callback = null)
        {
            Action callback = _callback;
            
            if (!CanStartProduction)
            {
                return;
            }
            if (m_Type == EResourceType.SupportPoints || m_Type == EResourceType.CommandPoints)
            {
                if  (DataManager.OwnPlayer.HasIncomingAttack())
                {
                    Application.Instance.MainUI.ShowFadingErrorText(Localization.TranslateFormat("PointStartProductionErrorUnderAttack",
                        Localization.DynamicTranslate(MDResourceType.GetDisplayName(m_Type))), "CodeRed");
                    return;
                }
                
                short iLevel = (short)(m_Type == EResourceType.SupportPoints ? DataManager.OwnPlayer.GetMainBase().GetDefenseResearchLevel() : DataManager.OwnPlayer.GetMainBase().GetOffenseResearchLevel());
                double costs = MDMain.Instance.Exchange.GetExchangeAmount(m_Type, EResourceType.GrindResource, Math.Max(0.0, MaxStorage - Value), iLevel);
                
                MDResourceAmount amount = new MDResourceAmount {Amount = costs, Id = EResourceType.GrindResource};

                Application.Instance.MainUI.PointsConfirmationWindow.Open(
                    m_Type, 
                    (bool result, long _fSpendingLimit) =>
                    {
                        if (result)
                        {
                            PendingServerCallback = true;

                            DataManager.OwnPlayer.StartResourceProduction(m_Type, _fSpendingLimit, amount, iLevel, () =>
                            {
                                PendingServerCallback = false;
                                
                                Achievements.AchievementController.Instance.UpdateCurrentAchievement(false);

                                if (callback != null)
                                    callback();
                            });
                        }
                    });
            }
        }

        /// <summary>
        /// Works like StartProductionDirectly, with the same refusal under an incoming attack.
        /// </summary>
        public void StartProductionDirectly_OLD(long _fSpendingLimit, Action _callback = null)
        {
            Action callback = _callback;

            if (!CanStartProduction)
            {
                return;
            }
            if (m_Type == EResourceType.SupportPoints || m_Type == EResourceType.CommandPoints)
            {
                if  (DataManager.OwnPlayer.HasIncomingAttack())
                {
                    Application.Instance.MainUI.ShowFadingErrorText(Localization.TranslateFormat("PointStartProductionErrorUnderAttack",
                        Localization.DynamicTranslate(MDResourceType.GetDisplayName(m_Type))), "CodeRed");
                    return;
                }
                
                short iLevel = (short)(m_Type == EResourceType.SupportPoints ? DataManager.OwnPlayer.GetMainBase().GetDefenseResearchLevel() : DataManager.OwnPlayer.GetMainBase().GetOffenseResearchLevel());
                

                double costs = MDMain.Instance.Exchange.GetExchangeAmount(m_Type, EResourceType.GrindResource, Math.Max(0.0, MaxStorage - Value), iLevel);
                
                MDResourceAmount amount = new MDResourceAmount { Amount = costs, Id = EResourceType.GrindResource };


                PendingServerCallback = true;

                    DataManager.OwnPlayer.StartResourceProduction(m_Type, _fSpendingLimit, amount, iLevel,
                    () =>
                    {
                        PendingServerCallback = false;
	                    
	                    if (callback != null)
	                        callback();
                    });

                
            }
        }
        #endregion OLD_version
    }
}
