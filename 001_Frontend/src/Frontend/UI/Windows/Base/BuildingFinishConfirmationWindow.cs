/*
 * Shows a modal popup that asks the player to pay premium currency to finish the building now
 * under construction, possibly so that another building can be levelled up next, and reports the
 * answer through a callback. Open and OpenForLevelUp store the buildings and the callback, build
 * the full layout in CreateWindowLayout, then call UpdateValues, which runs again on every UI tick
 * to refresh the remaining time and price. The price always comes from the remaining construction
 * time, and once that time reaches zero the window closes itself and fires the callback. Button
 * clicks and the back button also end in Close, which undoes the registrations made on opening. A
 * version flag sends updates and clicks to the older variants at the end.
 */
using System;
using Frontend.Achievements;
using Frontend.Achievements.StepConditions;
using Frontend.Data;
using Frontend.DataExtensions;
using Frontend.Helper;
using Frontend.UI.Util;
using GameState;
using GameStaticData;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SyraLin.Localization;
using SyraLin.Util;
using Time = Frontend.UI.Util.Time;

namespace Frontend.UI.Windows.Base
{
    /// <summary>
    /// Implements IBtnBackBehaviour so that, while registered, the back button is routed to
    /// OnBtnBackPressed, and IAchievementDataProviderUIWindowOpen so guided achievements can detect
    /// that this window is open.
    /// </summary>
    public class BuildingFinishConfirmationWindow : Window<BaseUI>, IAchievementDataProviderUIWindowOpen, IBtnBackBehaviour
    {
        /// <summary>
        /// Receives (confirmed, premium amount to spend); the cancel paths pass (false, 0).
        /// </summary>
        private Action<bool, long> m_Callback;
        private IBuilding m_CurrentUnderConstructionbuilding;
        private IBuilding m_BuildingForLevelUp;
        /// <summary>
        /// Set only by OpenForLevelUp; Open resets it to false.
        /// </summary>
        private bool m_bInstantLevelUpOtherBuilding;

        /// <summary>
        /// Picks the texts about starting a new construction and lets the busy-cranes hint appear;
        /// Close resets it to false.
        /// </summary>
        private bool m_bNewBuildingConstructionWillBeInitiated;
        
        /// <summary>
        /// Price for finishing now: the building speed-up cost plus the research speed-up cost, and
        /// the research part is 0 on every path in this class.
        /// </summary>
        private long m_iPremiumCostsTotal;
        // we need to know the previous prem costs, so that we can update the layout if the costs suddenly become 0
        private long m_iPreviousPremiumCostsTotal;
        // to keep track of the amount of currency actually being spent
        private long m_iPremiumSpendingLimit;
        /// <summary>
        /// Research share of the spend, set together with m_iPremiumSpendingLimit; every assignment
        /// in this class gives it 0.
        /// </summary>
        private long m_iPremiumSpendingLimitSecond;

        public BuildingFinishConfirmationWindow(BaseUI _ui)
            : base(_ui, "GUI/FinishUpgradeConfirmationWindow.raw.nui", EWindowLayer.Popup2)
        {
        }

        public static void PreloadElements(PreloadTracker _tracker)
        {
            AddTemplate(_tracker, "GUI/FinishUpgradeConfirmationWindow.raw.nui");
        }
        
        /// <summary>
        /// Entry point for finishing a construction when no level-up follows. Back-button
        /// registration and the click handler come before UpdateValues, because if the construction
        /// has already finished, UpdateValues calls Close, which deregisters again; the reverse
        /// order would leave a stale registration.
        /// </summary>
        public void Open( IBuilding _Building, bool _bNewBuildingConstructionWillBeInitiated, Action<bool, long> _callback)
        {
            BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);
            
            EventHandlers[Magma.NUI.Events.EventType.ControlClicked] = OnButtonClicked;
            m_Callback = _callback;

            CurrentUnderConstructionBuilding = _Building;
            m_bNewBuildingConstructionWillBeInitiated = _bNewBuildingConstructionWillBeInitiated;
            // Clears a level-up target left over from an earlier OpenForLevelUp, so the level-up
            // texts are not shown.
            BuildingForLevelUp = null;
            m_bInstantLevelUpOtherBuilding = false;

            // CreateWindowLayout returns true on every path, so the modal branch is always taken.
            if (CreateWindowLayout())
            {
                OpenModal(false);
                BringToFront();
            }

            // Checks the remaining time right away; with no building or no time left, the window
            // closes again at once and the callback fires.
            UpdateValues();
        }

        /// <summary>
        /// Same sequence as Open, but the texts say that finishing the current construction allows
        /// _buildingForLevelUp to be levelled up. m_bNewBuildingConstructionWillBeInitiated keeps
        /// its value, which is false after any earlier Close.
        /// </summary>
        public void OpenForLevelUp(IBuilding _Building, IBuilding _buildingForLevelUp, bool _bInstantLevelUp, Action<bool, long> _callback)
        {
            BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);
            
            EventHandlers[Magma.NUI.Events.EventType.ControlClicked] = OnButtonClicked;
            m_Callback = _callback;

            CurrentUnderConstructionBuilding = _Building;
            BuildingForLevelUp = _buildingForLevelUp;
            m_bInstantLevelUpOtherBuilding = _bInstantLevelUp;

            if (CreateWindowLayout())
            {
                OpenModal(false);
                BringToFront();
            }

            UpdateValues();
        }

        /// <summary>
        /// Can run when the window is already closed: the handler and flag are cleared either way,
        /// but base.Close and achievement deregistration run only while IsOpen. Callers invoke
        /// m_Callback after Close, so the callback always sees a closed window.
        /// </summary>
        public void Close(bool _bDeferred = false)
        {
            BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
            
            m_bNewBuildingConstructionWillBeInitiated = false;
            
            // Removing the handler keeps later clicks from reaching OnButtonClicked.
            EventHandlers[Magma.NUI.Events.EventType.ControlClicked] = null;
            if (IsOpen)
            {
                base.Close(_bDeferred);
                AchievementController.Instance.DeregisterDataProvider( this );
                AchievementController.Instance.UpdateCurrentAchievement();
            }
        }

        public override void OnUIUpdateTick()
        {
            base.OnUIUpdateTick();

            // Keeps the countdown and the price current on every UI update tick.
            UpdateValues();
        }

        /// <summary>
        /// Recomputes the remaining time and the price from the current base. Example: if
        /// GetConstructionPremiumExchange returns 120 and the player can spend 100, only the time
        /// label changes and both limits stay 0; with 150 spendable, the limits become 120 and 0
        /// and the OK label shows 120.
        /// </summary>
        private void UpdateValues()
        {
            if (Version.UseOldVersion)
            {
                UpdateValues_OLD();
                return;
            }

            // Reset first, so an unaffordable price leaves 0 as the amount passed on.
            PremiumSpendingLimit = 0;
            PremiumSpendingLimitSecond = 0;
            
            IBase current = DataManager.OwnPlayer.GetBase(UI.View.CurrentBaseId);
            int cost = 0; // unused at the moment

            int iTimeLeft = 0;
            long iCostToSpeedUpBuilding = 0;
            long iCostToSpeedUpResearch = 0;

            // Without a building, iTimeLeft stays 0 and the branch below closes the window.
            if (CurrentUnderConstructionBuilding != null)
            {
                current.GetBuildingConstructionCosts(CurrentUnderConstructionBuilding, out cost, 0);
                iTimeLeft = current.GetBuildingConstructionTimeLeft(CurrentUnderConstructionBuilding);
                iCostToSpeedUpBuilding = MDTimeExchange.GetConstructionPremiumExchange(iTimeLeft);
            }

            // The construction finished while the popup was open. The callback gets true only when
            // a level-up was requested, so the caller can go on with it, and PremiumSpendingLimit
            // is still the 0 set above, since nothing has to be paid.
            if (iTimeLeft < 1)
            {
                Close();
                if(m_BuildingForLevelUp != null)
                {
                    // The error text appears only in the level-up case; a plain finish
                    // confirmation closes without a message.
                    Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("Previous process has been completed"));
                }

                if (m_Callback != null)
                {
                    m_Callback(m_BuildingForLevelUp != null, PremiumSpendingLimit);
                }
            }
            else
            {
                m_iPremiumCostsTotal = iCostToSpeedUpBuilding + iCostToSpeedUpResearch;

                NuiManager.Instance.SendUpdate( factory =>
                {
                    LabelProxy l3 = factory.Create<LabelProxy>( string.Format( "{0}@lblTimeLeft", Name ) );
                    l3.Text = Time.FormatSeconds(iTimeLeft);

                    // The OK label is rewritten only while the price is affordable;
                    // CreateWindowLayout already drew it, in red when unaffordable.
                    if (m_iPremiumCostsTotal <= DataManager.User.Inventory.GetSpendablePremiumCurrency())
                    {
                        PremiumSpendingLimit = iCostToSpeedUpBuilding;
                        PremiumSpendingLimitSecond = iCostToSpeedUpResearch;

                        LabelProxy l1 = factory.Create<LabelProxy>(string.Format("{0}.btnOk@lblText", Name));
                        l1.Text = Numbers.Format((double) m_iPremiumCostsTotal, Numbers.ERoundingMode.Floor);
                    }
                } );

                // A drop to 0 (for example, previous 5, now 0) rebuilds the layout so the free
                // title, text and swtFreeSpeedup state replace the paid ones; a rise from 0 causes
                // no rebuild.
                if (m_iPremiumCostsTotal == 0 && m_iPreviousPremiumCostsTotal > 0)
                {
                    CreateWindowLayout();
                }
                m_iPreviousPremiumCostsTotal = m_iPremiumCostsTotal;
            }
        }
        
        /// <summary>
        /// Fills every title, message, label, icon and switch from the current state. It registers
        /// the window as an achievement data provider each time it runs, including rebuilds
        /// triggered from UpdateValues, while Close deregisters it with a single call.
        /// </summary>
        private bool CreateWindowLayout()
        {
            AchievementController.Instance.RegisterDataProvider(this);
            AchievementController.Instance.UpdateCurrentAchievement();
            
            PremiumSpendingLimit = 0;
            PremiumSpendingLimitSecond = 0;
            
            IPlayer currentPlayer = DataManager.OwnPlayer;
            IBase currentBase = currentPlayer.GetBase(UI.View.CurrentBaseId);

            int iTimeLeft = 0;
            long iCostToSpeedUpBuilding = 0;
            long iCostToSpeedupResearch = 0;
            
            if (CurrentUnderConstructionBuilding != null)
            {
                int cost;
                currentBase.GetBuildingConstructionCosts(CurrentUnderConstructionBuilding, out cost, 0);
                iTimeLeft = currentBase.GetBuildingConstructionTimeLeft(CurrentUnderConstructionBuilding);
                iCostToSpeedUpBuilding = MDTimeExchange.GetConstructionPremiumExchange(iTimeLeft);
            }

            m_iPremiumCostsTotal = iCostToSpeedUpBuilding + iCostToSpeedupResearch;
            // Syncing the previous total stops the next UpdateValues from triggering a rebuild
            // straight away.
            m_iPreviousPremiumCostsTotal = m_iPremiumCostsTotal;

            string sTitle = "";
            string sText = "";
            string sWorkOrderName = "";
            string sWorkOrderIcon = "";

            // Base texts: a free or paid title, and a message that depends on whether a new
            // construction follows the finish.
            if (CurrentUnderConstructionBuilding != null)
            {
                MDBuilding mdBuilding = CurrentUnderConstructionBuilding.GetMasterData();

                sWorkOrderName = Localization.DynamicTranslate(mdBuilding.Visuals.DisplayName);
                sWorkOrderIcon = mdBuilding.Visuals.Icon;

                string sPremiumCurrency = Localization.DynamicTranslate( MDResourceType.GetDisplayName( EResourceType.Premium ) );
                
                if (m_iPremiumCostsTotal == 0)
                {
                    sTitle = Localization.Translate("BuildingFinishConfirmationWindowTitleFree");
                }
                else
                {
                    sTitle = Localization.TranslateFormat("BuildingFinishConfirmationWindowTitleOtherBuilding", sPremiumCurrency);
                }

                if (m_bNewBuildingConstructionWillBeInitiated)
                {
                    if (m_iPremiumCostsTotal == 0)
                    {
                        sText = Localization.TranslateFormat(
                        "BuildingFinishConfirmationWindowDescriptionOtherBuildingFree",
                        sWorkOrderName);
                    }
                    else
                    {
                        sText = Localization.TranslateFormat("Spend X to finish works on Y now?",
                        sPremiumCurrency, sWorkOrderName);
                    }
                    
                }
                else
                {
                    if (m_iPremiumCostsTotal == 0)
                    {
                        sText = Localization.Translate("BuildingFinishConfirmationWindowMessageFinishForFree");
                    }
                    else
                    {
                        sText = Localization.TranslateFormat(
                            "Do you want to spend <DiamondsNameParameter> to finish the construction?",
                            sPremiumCurrency);
                    }
                }

            }

            // Set here without the affordability check that UpdateValues applies; the next
            // UpdateValues resets both and sets them again only when the price is affordable.
            PremiumSpendingLimit = iCostToSpeedUpBuilding;
            PremiumSpendingLimitSecond = iCostToSpeedupResearch;
            
            // level up
            if (BuildingForLevelUp != null && CurrentUnderConstructionBuilding != null)
            {
                // Level-up texts replace the base texts. The key set depends on
                // IsConstructionRunning of the building being finished; each set has a free and a
                // paid variant, both formatted with the two buildings' display names.
                if (!CurrentUnderConstructionBuilding.IsConstructionRunning)
                {
                    if (m_iPremiumCostsTotal == 0)
                    {
                        sTitle = Localization.Translate("BuildingFinishLevelUpConfirmationWindowTitleForLevelUpFree");
                        sText = Localization.TranslateFormat("BuildingFinishLevelUpConfirmationWindowMessageForLevelUpFree",
                            Localization.DynamicTranslate(CurrentUnderConstructionBuilding.GetDisplayName()),
                                                        Localization.DynamicTranslate(BuildingForLevelUp.GetDisplayName()));
                    }
                    else
                    {
                        sTitle = Localization.Translate("BuildingFinishLevelUpConfirmationWindowTitleForLevelUp");
                        sText = Localization.TranslateFormat("BuildingFinishLevelUpConfirmationWindowMessageForLevelUp",
                            Localization.DynamicTranslate(CurrentUnderConstructionBuilding.GetDisplayName()),
                                                        Localization.DynamicTranslate(BuildingForLevelUp.GetDisplayName()));
                    }
                    
                }
                else
                {
                    if (m_iPremiumCostsTotal == 0)
                    {
                        sTitle = Localization.Translate("BuildingFinishConfirmationWindowTitleForLevelUpFree");
                        sText = Localization.TranslateFormat("BuildingFinishConfirmationWindowMessageForLevelUpFree",
                            Localization.DynamicTranslate(CurrentUnderConstructionBuilding.GetDisplayName()),
                                                                            Localization.DynamicTranslate(BuildingForLevelUp.GetDisplayName()));
                    }
                    else
                    {
                        sTitle = Localization.Translate("BuildingFinishConfirmationWindowTitleForLevelUp");
                        sText = Localization.TranslateFormat("BuildingFinishConfirmationWindowMessageForLevelUp",
                            Localization.DynamicTranslate(CurrentUnderConstructionBuilding.GetDisplayName()), 
                            Localization.DynamicTranslate(BuildingForLevelUp.GetDisplayName()));
                    }
                }
            }  

            // Example: 0 free cranes, a pending level-up and the FreeConstructionCranes component
            // unlocked give true; any free crane, or a plain finish with no new construction,
            // gives false.
            bool bShowAllCranesBusy = currentPlayer.GetAmountFreeConstructionCranes() == 0 
                && ( m_bNewBuildingConstructionWillBeInitiated || BuildingForLevelUp != null )
                && currentPlayer.HasFTUEComponentUnlocked( EUIUnlockableComponents.FreeConstructionCranes );
            // An unaffordable price is still shown, only in red.
            bool bMissingCurrency = DataManager.User.Inventory.GetSpendablePremiumCurrency() < m_iPremiumCostsTotal;
            
            NuiManager.Instance.SendUpdate( factory =>
            {
                SwitchProxy c1 = factory.Create<SwitchProxy>( string.Format( "{0}@swtCranesBusyVisible", Name ) );
                c1.CurrentIndex = bShowAllCranesBusy ? 0 : 1; // use the switch that has a background image
                
                LabelProxy l1 = factory.Create<LabelProxy>( Name + "@lblTitle" );
                l1.Text = sTitle;
                
                LabelProxy l2 = factory.Create<LabelProxy>( Name + "@lblMessage" );
                l2.Text = sText;
                
                LabelProxy l3 = factory.Create<LabelProxy>( string.Format( "{0}@lblWorkOrderName", Name ) );
                l3.Text = sWorkOrderName;
                
                BitmapProxy b1 = factory.Create<BitmapProxy>( string.Format( "{0}@bmpWorkOrderIcon", Name ) );
                b1.Texture = sWorkOrderIcon;
                
                LabelProxy l4 = factory.Create<LabelProxy>( string.Format( "{0}@lblTimeLeft", Name ) );
                l4.Text = Time.FormatSeconds( iTimeLeft );

                LabelProxy l6 = factory.Create<LabelProxy>( string.Format( "{0}.btnOk@lblText", Name ) );
                l6.Text = Numbers.Format( (double) m_iPremiumCostsTotal, Numbers.ERoundingMode.Floor );
                l6.TextColor = bMissingCurrency ? "CodeRed" : "CodeWhite";

                SwitchProxy c2 = factory.Create<SwitchProxy>( Name + "@swtFreeSpeedup" );
                // Index 0 for a paid speed-up, 1 when finishing is free.
                c2.CurrentIndex = iCostToSpeedUpBuilding > 0 ? 0 : 1;
            } );
            
            return true;
        }

        /// <summary>
        /// The back button counts as a cancel: the window closes and the callback gets (false, 0).
        /// </summary>
        public void OnBtnBackPressed()
        {
            Close();

            if (m_Callback != null)
            {
                m_Callback(false, 0);
            }
        }
        
        /// <summary>
        /// Dispatches on the clicked control's name; other names fall through and leave the window
        /// open.
        /// </summary>
        private void OnButtonClicked(EventProperties _eventProperties)
        {
            if (Version.UseOldVersion)
            {
                OnButtonClicked_OLD(_eventProperties);
                return;
            }

            switch (_eventProperties.SourceName)
            {
		        case "BtnLevelUp":
                    // The window closes before the checks, so every outcome below leaves it
                    // closed: the missing-currency window, the error text, or the confirming
                    // callback.
                    Close();

                    // Example: a price of 120 with 100 spendable opens the missing-currency window
                    // for the difference of 20, and the callback is not invoked.
                    if (m_iPremiumCostsTotal > DataManager.User.Inventory.GetSpendablePremiumCurrency())
                    {
                        MDResourceAmount amount = new MDResourceAmount();
                        amount.Id = EResourceType.Premium;
                        amount.Amount = m_iPremiumCostsTotal - DataManager.User.Inventory.GetSpendablePremiumCurrency();
						UI.OpenMissingCurrencyWindow(Localization.Translate("BuildingFinishConfirmationWindowTitleGotoShop"), Localization.Translate("BuildingFinishConfirmationWindowMessageGotoShop"), amount, null);
                        return;
                    }

		            // The time is read again because the construction may have finished since the
		            // last tick; in that case nothing is paid and the callback is not invoked.
		            int iTimeLeft = DataManager.OwnPlayer.GetBase(UI.View.CurrentBaseId).GetBuildingConstructionTimeLeft(CurrentUnderConstructionBuilding);
	
		            if (iTimeLeft < 1)
		            {
                        Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("Previous process has been completed"));
                        return;
		            }

		            if (m_Callback != null)
		            {
		                // Confirms with the limit from the last update, which is 0 if the price
		                // was not affordable then.
		                m_Callback(true, PremiumSpendingLimit);
		            }
                    break;
		
		        case "btnClose":
                    Close();

		            if (m_Callback != null)
		            {
		                m_Callback(false, 0);
		            }
                    break;
            }
        }
        
        /// <summary>
        /// Tells the achievement system which window this data provider represents.
        /// </summary>
        public MDGuidedAchievementStepConditionUIWindowOpen GetUIWindowOpen()
        {
            MDGuidedAchievementStepConditionUIWindowOpen condition = new MDGuidedAchievementStepConditionUIWindowOpen
            {
                UIWindow = MDGuidedAchievementStepConditionUIWindowOpen.EUIWindow.BuildingFinishConfirmationWindow
            };
            return condition;
        }

        private IBuilding CurrentUnderConstructionBuilding
        {
            get { return m_CurrentUnderConstructionbuilding; }
            set { m_CurrentUnderConstructionbuilding = value; }
        }

        /// <summary>
        /// Public so callers can read the level-up target; Open clears it and OpenForLevelUp sets
        /// it.
        /// </summary>
        public IBuilding BuildingForLevelUp
        {
            get { return m_BuildingForLevelUp; }
            set { m_BuildingForLevelUp = value; }
        }

        private long PremiumSpendingLimit
        {
            get { return m_iPremiumSpendingLimit; }
            set { m_iPremiumSpendingLimit = value; }
        }

        public long PremiumSpendingLimitSecond
        {
            set { m_iPremiumSpendingLimitSecond = value; }
        }

        #region OLD

        /// <summary>
        /// Older form of UpdateValues: it shows the completion error text in every case, not only
        /// for level-ups, and shows it before Close.
        /// </summary>
        private void UpdateValues_OLD()
        {
            PremiumSpendingLimit = 0;
            PremiumSpendingLimitSecond = 0;
            
            IBase current = DataManager.OwnPlayer.GetBase(UI.View.CurrentBaseId);
            int cost = 0; // unused at the moment

            int iTimeLeft = 0;
            long iCostToSpeedUpBuilding = 0;
            long iCostToSpeedUpResearch = 0;

            if (CurrentUnderConstructionBuilding != null)
            {
                current.GetBuildingConstructionCosts(CurrentUnderConstructionBuilding, out cost, 0);
                iTimeLeft = current.GetBuildingConstructionTimeLeft(CurrentUnderConstructionBuilding);
                iCostToSpeedUpBuilding = MDTimeExchange.GetConstructionPremiumExchange(iTimeLeft);
            }

            if (iTimeLeft < 1)
            {
                Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("Previous process has been completed"));
                Close();
                if (m_Callback != null)
                {
                    m_Callback(m_BuildingForLevelUp != null, PremiumSpendingLimit);
                }
            }
            else
            {
                m_iPremiumCostsTotal = iCostToSpeedUpBuilding + iCostToSpeedUpResearch;

                NuiManager.Instance.SendUpdate( factory =>
                {
                    LabelProxy l3 = factory.Create<LabelProxy>( string.Format( "{0}@lblTimeLeft", Name ) );
                    l3.Text = Time.FormatSeconds(iTimeLeft);

                    if (m_iPremiumCostsTotal <= DataManager.User.Inventory.GetSpendablePremiumCurrency())
                    {
                        PremiumSpendingLimit = iCostToSpeedUpBuilding;
                        PremiumSpendingLimitSecond = iCostToSpeedUpResearch;

                        LabelProxy l1 = factory.Create<LabelProxy>(string.Format("{0}.btnOk@lblText", Name));
                        l1.Text = Numbers.Format((double) m_iPremiumCostsTotal, Numbers.ERoundingMode.Floor);
                    }
                } );

                if (m_iPremiumCostsTotal == 0 && m_iPreviousPremiumCostsTotal > 0)
                {
                    CreateWindowLayout();
                }
                m_iPreviousPremiumCostsTotal = m_iPremiumCostsTotal;
            }
        }
        
        /// <summary>
        /// Older click handling: unlike OnButtonClicked, it confirms without reading the remaining
        /// time again, and it opens the missing-currency window without the fourth argument.
        /// </summary>
        private void OnButtonClicked_OLD(EventProperties _eventProperties)
        {
            switch (_eventProperties.SourceName)
            {
		        case "BtnLevelUp":
                    Close();

                    if (m_iPremiumCostsTotal > DataManager.User.Inventory.GetSpendablePremiumCurrency())
                    {
                        MDResourceAmount amount = new MDResourceAmount();
                        amount.Id = EResourceType.Premium;
                        amount.Amount = m_iPremiumCostsTotal - DataManager.User.Inventory.GetSpendablePremiumCurrency();
						UI.OpenMissingCurrencyWindow(Localization.Translate("BuildingFinishConfirmationWindowTitleGotoShop"), Localization.Translate("BuildingFinishConfirmationWindowMessageGotoShop"), amount);
                        return;
                    }

		            if (m_Callback != null)
		            {
		                m_Callback(true, PremiumSpendingLimit);
		            }
                    break;
		
		        case "btnClose":
                    Close();

		            if (m_Callback != null)
		            {
		                m_Callback(false, 0);
		            }
                    break;
            }
        }
        #endregion
    }
}
