/*
 * Drives a modal confirmation popup for unit and tactical-weapon level-ups. It covers three cases:
 * instantly finishing a level-up already running, finishing a running building or level-up before
 * a requested one, and starting a requested upgrade whose grind shortfall is paid in premium
 * currency. Each Open overload stores the items involved and calls Init, which runs CalculateCosts
 * and builds the label lists. Every UI tick repeats the cost calculation, rebuilds label lists
 * only when their set of entries changes, and starts the requested upgrade once the blocking item
 * completes. Confirming calls HandleConfirmedAction, whose finish callbacks continue in
 * HandleRemainingUpgradeItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Frontend.Data;
using Frontend.DataExtensions;
using Frontend.Helper;
using Frontend.UI.Util;
using GameState;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SyraLin.Localization;
using SyraLin.Util;
using SimulationShared;
using Time = Frontend.UI.Util.Time;

namespace Frontend.UI.Windows.Base {
    /// <summary>
    /// The window also registers with BtnBackController while open, so the hardware back button
    /// closes it exactly like the close button.
    /// </summary>
    public class UnitLevelUpConfirmationWindow : Window<BaseUI>, IBtnBackBehaviour {
        /// <summary>
        /// Level-up already running that must be finished first, or that the player wants finished
        /// instantly; cleared once it completes or the finish request returns.
        /// </summary>
        private ILevelUpgrade m_LevelUpInProgress;
        /// <summary>
        /// Upgrade the player wants to start; null when the window only finishes something already
        /// running.
        /// </summary>
        private LevelUpgradeId? m_LevelUpRequested;
        /// <summary>
        /// Building construction that must complete before the requested upgrade can start; it
        /// takes precedence over the requested upgrade in CalculateCosts.
        /// </summary>
        private IBuilding m_BuildingUpgradeFinishFirst;
        /// <summary>
        /// Passed unchanged to LevelUpgradeFinish; reset to None by Close.
        /// </summary>
        private DataExtensions.ELevelUpResearchType m_eLevelUpResearchType;

        /// <summary>
        /// After CalculateCosts this is the grind paid from the player's own stock, capped at what
        /// they own; any excess moves into m_fGrindMissing.
        /// </summary>
        private double m_fGrindCost;
        /// <summary>
        /// Grind shortfall that is converted to premium and added to m_iPremiumCost.
        /// </summary>
        private double m_fGrindMissing;
        /// <summary>
        /// Total premium for the confirm button: the exchange price of the remaining time plus the
        /// price of any grind shortfall.
        /// </summary>
        private long m_iPremiumCost;
        /// <summary>
        /// Seconds left on the blocking item; zero when nothing is in progress, which
        /// CheckCompletedRequests and AllRequestsCompleted rely on.
        /// </summary>
        private int m_iUpgradeTimeRemaining;

        /// <summary>
        /// Label types currently built in each list box, kept so the lists are recreated only when
        /// their set of entries changes rather than on every tick.
        /// </summary>
        private List<ELabelType> m_aeCreatedMissingResourceLabel = new List<ELabelType>();
        private List<ELabelType> m_aeCreatedCostLabel = new List<ELabelType>();

        /// <summary>
        /// Static method used for preloading
        /// </summary>
        public static void PreloadElements(PreloadTracker _tracker) {
            // Uses the same template path the constructor passes to the base window, so the
            // preloaded asset is the one the window opens with.
            AddTemplate(_tracker, "GUI/ConfirmationWindow.raw.nui", false);
        }


        /// <summary>
        /// Constructor
        /// </summary>
        public UnitLevelUpConfirmationWindow(BaseUI _baseUI) : base(_baseUI, "GUI/ConfirmationWindow.raw.nui", EWindowLayer.Popup2, "_UnitLevelUpConfirmation", true) {
            // Both button handlers (old and new flow) are reached through this single click
            // handler.
            EventHandlers[EventType.ControlClicked] = OnButtonClicked;
        }

        /// <summary>
        /// Finish-first variant: the running level-up is finished with premium, then the requested
        /// upgrade starts.
        /// </summary>
        public void Open(LevelUpgradeId _requestedUpgrade, ILevelUpgrade _upgradeFinishFirst, DataExtensions.ELevelUpResearchType _eLevelUpResearchType) {
            BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);

            m_LevelUpRequested = _requestedUpgrade;
            m_LevelUpInProgress = _upgradeFinishFirst;
            m_eLevelUpResearchType = _eLevelUpResearchType;

            // Init must run before OpenModal so that costs, labels, title and body are already
            // filled in when the popup appears.
            Init();
            OpenModal(false);
        }
        
        /// <summary>
        /// Fields this overload does not set keep the values Close reset them to, so
        /// m_LevelUpInProgress stays null and CalculateCosts takes the building branch.
        /// </summary>
        public void Open(LevelUpgradeId _requestedUpgrade, IBuilding _buildingLevelUpFinishFirst) {
            BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);

            m_LevelUpRequested = _requestedUpgrade;
            m_BuildingUpgradeFinishFirst = _buildingLevelUpFinishFirst;

            Init();
            OpenModal(false);
        }

        /// <summary>
        /// With only a requested upgrade, CalculateCosts takes the grind branch, and the premium is
        /// nonzero only when the player owns too little grind.
        /// </summary>
        public void Open(LevelUpgradeId _requestedUpgrade) {
            BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);

            m_LevelUpRequested = _requestedUpgrade;

            Init();
            OpenModal(false);
        }

        /// <summary>
        /// Instant-finish variant with no follow-up upgrade; HandleConfirmedAction closes the
        /// window right after sending the finish request.
        /// </summary>
        public void Open(ILevelUpgrade _unitLevelUpInstantFinish, DataExtensions.ELevelUpResearchType _eLevelUpResearchType) {
            // Register Button Back Behaviour
            BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);

            m_LevelUpInProgress = _unitLevelUpInstantFinish;
            m_eLevelUpResearchType = _eLevelUpResearchType;

            Init();
            OpenModal(false);
        }
        
        /// <summary>
        /// Resets every request field so that the next Open starts from a clean state; the base
        /// Close(false) is called last.
        /// </summary>
        public void Close() {
            // Button Back Controller
            BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);

            // Init
            m_LevelUpInProgress     = null;
            m_LevelUpRequested      = null;
            m_BuildingUpgradeFinishFirst = null;

            // Values
            m_iUpgradeTimeRemaining = 0;
            m_iPremiumCost          = 0;    
            m_fGrindCost            = 0;
            m_fGrindMissing         = 0;

            // State
            m_eLevelUpResearchType  = DataExtensions.ELevelUpResearchType.None;

            // Close window
            Close(false);
        }

        /// <summary>
        /// Back button behaves the same as the close button and also deregisters the window.
        /// </summary>
        void IBtnBackBehaviour.OnBtnBackPressed() {
            Close();
        }


        /// <summary>
        /// Costs are recomputed on every tick because remaining time, owned grind and premium
        /// balance all change while the popup is open.
        /// </summary>
        public override void OnUIUpdateTick() {
            base.OnUIUpdateTick();
            CalculateCosts();

            // With no time remaining and no requested upgrade, nothing is left to confirm, so the
            // player is told and the window closes before any UI update is sent.
            if (AllRequestsCompleted()) {
                Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("Previous process has been completed"), "CodeWhite");
                Close();
                return;
            }

            // The list checks come before CheckCompletedRequests so the labels match this tick's
            // costs even if a completed request then triggers Init.
            CheckMissingResourceUIElements();
            CheckCostUIElements();

            CheckCompletedRequests();

            // Only numbers, colours and the switch change here; the lists themselves were rebuilt
            // above if needed.
            NuiManager.Instance.SendUpdate(factory => UpdateDynamicElements(factory));
        }

        private void OnButtonClicked(EventProperties _eventProperties) {
            // A global flag selects the older click flow, which does not close the window before
            // handling the confirm button.
            if (Version.UseOldVersion) {
                OnButtonClickedOld(_eventProperties);
                return;
            }

            switch (_eventProperties.SourceName) {
                case "btnClose": {
                    Close();
                    break;
                }
                case "btnOk": {
                    // Calls the base Close(bool), not this class's Close, so the request fields
                    // and back-button registration survive for the paths below.
                    Close(false);
                    IPlayer ownPlayer   = DataManager.OwnPlayer;
                    long iAvailablePremium  = DataManager.User.Inventory.GetSpendablePremiumCurrency();

                    // The premium cost already includes any grind shortfall converted to premium,
                    // so this single balance check covers both costs.
                    if(m_iPremiumCost > iAvailablePremium

                       ) {
                        GameStaticData.MDResourceAmount missing = new GameStaticData.MDResourceAmount();
                        missing.Id = GameStaticData.EResourceType.Premium;
                        // Only the shortfall is requested; for example a cost of 120 with 45
                        // available opens the shop window asking for 75.
                        missing.Amount = m_iPremiumCost-iAvailablePremium;
                        UI.OpenMissingCurrencyWindow (Localization.Translate("UnitUpgradeTitleGotoShop"), Localization.Translate("UnitUpgradeWindowMessageGotoShop"), missing, null);
                    } else {
                        // Reopens the window before HandleConfirmedAction, so IsOpen is true again
                        // when the finish callbacks reach HandleRemainingUpgradeItem.
                        base.Open(false);
                        HandleConfirmedAction();
                    }
                    break;
                }
            }
        }


        /// <summary>
        /// Calculates the remaining upgrade time and grind costs for unit upgrade window
        /// </summary>
        private void CalculateCosts() {
            // Branch priority is running level-up, then building, then requested upgrade; only the
            // last branch computes grind, so grind stays zero while anything is still blocking.
            IPlayer ownPlayer           = DataManager.OwnPlayer;
            IBase playerBase            = ownPlayer.GetBase(UI.View.CurrentBaseId);

            short iMaxCapLevel          = 0;
            short iNextResearchableLevel= 0;
            m_fGrindCost                = 0;

            // Calculate remaining upgradetime and premium cost of finishing remaining
            m_iUpgradeTimeRemaining     = 0;
            m_iPremiumCost              = 0;

            // Here the premium prices only the remaining research time via the research time
            // exchange.
            if (m_LevelUpInProgress != null) {
                LevelUpgradeId levelUpgradeIdInProgress     = new LevelUpgradeId (m_LevelUpInProgress.UpgradeIdAndType);


                m_iUpgradeTimeRemaining                     += m_LevelUpInProgress.GetRemainingResearchTimeForNextLevelSeconds();

                // Tactical weapons are priced directly; unit upgrades are priced only when their
                // unit master data is found, otherwise the premium stays 0.
                if(levelUpgradeIdInProgress.UpgradeType == GameStaticData.EUpgradeType.TacticalWeapon) {
                    m_iPremiumCost                          = GameStaticData.MDTimeExchange.GetResearchPremiumExchange (m_iUpgradeTimeRemaining);
                } else {
                    GameStaticData.MDUnit mdUnitToUpgrade       = GameStaticData.MDMain.Instance.Units.GetByKey ((GameStaticData.EUnitType)(short)m_LevelUpInProgress.GetMDUnitId ());
                    if (mdUnitToUpgrade != null ) {
                        m_iPremiumCost                          = GameStaticData.MDTimeExchange.GetResearchPremiumExchange (m_iUpgradeTimeRemaining);    
                    }
                }
            }
            else if (m_BuildingUpgradeFinishFirst != null) {
                // Building time is priced through the construction exchange rather than the
                // research exchange.
                m_iUpgradeTimeRemaining     += playerBase.GetBuildingConstructionTimeLeft(m_BuildingUpgradeFinishFirst);
                m_iPremiumCost              = GameStaticData.MDTimeExchange.GetConstructionPremiumExchange (m_iUpgradeTimeRemaining);
            }
            else if (m_LevelUpRequested != null) {
                // The next researchable level feeds the grind cost lookup and later the
                // grind-to-premium exchange below.
                if (m_LevelUpRequested.Value.UpgradeType == GameStaticData.EUpgradeType.UnitLevel) {
                    playerBase.GetUnitNextResearchableLevel(m_LevelUpRequested.Value.MDBId, out iNextResearchableLevel, out iMaxCapLevel);

                    int iGrindToStart;
                    GameStaticData.MDCollection<GameStaticData.EResourceType,GameStaticData.MDResourceAmount> costs = playerBase.GetUnitLevelUpCosts(m_LevelUpRequested.Value.MDBId, iNextResearchableLevel, out iGrindToStart);
                    GameStaticData.MDResourceAmount grindResource    = costs.GetByKey (GameStaticData.EResourceType.GrindResource);
                    if (grindResource != null) {
                        m_fGrindCost     = grindResource.Amount;
                    }
                } else {
                    playerBase.GetTacticalWeaponNextResearchableLevel(m_LevelUpRequested.Value.MDBId, out iNextResearchableLevel, out iMaxCapLevel);

                    int iGrindToStart;
                    GameStaticData.MDCollection<GameStaticData.EResourceType,GameStaticData.MDResourceAmount> costs = playerBase.GetTacticalWeaponLevelUpCosts(m_LevelUpRequested.Value.MDBId, iNextResearchableLevel, out iGrindToStart);
                    GameStaticData.MDResourceAmount grindResource    = costs.GetByKey (GameStaticData.EResourceType.GrindResource);
                    if (grindResource != null) {
                        m_fGrindCost     = grindResource.Amount;
                    }
                }
            }

            // Calculate missing grind and premium cost if grind is missing
            m_fGrindMissing = 0;
            // Example: cost 500 with 320 owned gives a shortfall of 180 and a grind cost of 320,
            // and the exchange price of 180 grind at the next researchable level is added to the
            // premium.
            if (m_fGrindCost > 0) {
                double dGrindOwned          = ownPlayer.GetResourceCount(GameStaticData.EResourceType.GrindResource);

                if (dGrindOwned < m_fGrindCost) {
                    m_fGrindMissing     += (m_fGrindCost - dGrindOwned);
                    m_fGrindCost        -= m_fGrindMissing;

                    // iNextResearchableLevel is only set in the requested branch, which is also
                    // the only branch that makes m_fGrindCost positive.
                    long iGrindPremiumCost  = GameStaticData.MDMain.Instance.Exchange.GetPremiumCostForResource (GameStaticData.EResourceType.GrindResource, m_fGrindMissing, iNextResearchableLevel);
                    m_iPremiumCost      += iGrindPremiumCost;
                }
            }
        }

        /// <summary>
        /// Returns whether all remaining and missing requests are already finished
        /// </summary>
        private bool AllRequestsCompleted() {
            // True once nothing is left to wait for and no upgrade is requested; an instant-finish
            // window therefore closes when its item completes on its own.
            if (m_iUpgradeTimeRemaining <= 0 && m_LevelUpRequested == null && m_LevelUpRequested == null) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks if elements in remaining missing resource list needs to be created or destroyed
        /// </summary>
        private void CheckMissingResourceUIElements() {
            // Time is listed as missing while a blocking item runs, and grind when the player owns
            // too little.
            List<ELabelType> aeMissingResourceLabelType = new List<ELabelType>();

            if (m_iUpgradeTimeRemaining > 0) aeMissingResourceLabelType.Add(ELabelType.Time);
            if (m_fGrindMissing > 0) aeMissingResourceLabelType.Add(ELabelType.GrindResource);

            bool bRecreateMissingResourceList = false;
            // Because each type is added at most once, comparing the counts and then checking
            // membership is enough to detect any change in the set.
            if (m_aeCreatedMissingResourceLabel.Count != aeMissingResourceLabelType.Count) bRecreateMissingResourceList = true;

            if (!bRecreateMissingResourceList) {
                foreach (ELabelType eType in aeMissingResourceLabelType) {
                    if (m_aeCreatedMissingResourceLabel.IndexOf(eType) == -1) {
                        bRecreateMissingResourceList = true;
                        break;
                    }
                }
            }

            // Title and body are refreshed together with the list, since both depend on which
            // costs exist.
            if (bRecreateMissingResourceList) {
                NuiManager.Instance.SendUpdate(factory => {
                    RecreateResourceLabels(factory, aeMissingResourceLabelType, ".lstResourcesMissing");
                    UpdateWindowTitle(factory);
                    UpdateWindowBody(factory);
                });

                // The new list replaces the stored one, so the next tick compares against what was
                // actually built.
                m_aeCreatedMissingResourceLabel = aeMissingResourceLabelType;
            }
        }

        /// <summary>
        /// Checks if elements in remaining cost list needs to be created or destroyed
        /// </summary>
        private void CheckCostUIElements() {
            List<ELabelType> aeCostLabelType = new List<ELabelType>();

            // Premium comes first, so it appears above grind in the cost list.
            if (m_iPremiumCost > 0) aeCostLabelType.Add(ELabelType.PremiumResource);
            if (m_fGrindCost > 0) aeCostLabelType.Add(ELabelType.GrindResource);

            bool bRecreateCostList = false;
            if (m_aeCreatedCostLabel.Count != aeCostLabelType.Count) bRecreateCostList = true;

            if (!bRecreateCostList) {
                foreach (ELabelType eType in aeCostLabelType) {
                    if (m_aeCreatedCostLabel.IndexOf(eType) == -1) {
                        bRecreateCostList = true;
                        break;
                    }
                }
            }

            // Unlike the missing list, a change here does not refresh the title or body.
            if (bRecreateCostList) {
                // Resource Labels
                NuiManager.Instance.SendUpdate(factory => {
                    RecreateResourceLabels(factory, aeCostLabelType, ".lstResources");
                });

                m_aeCreatedCostLabel = aeCostLabelType;
            }
        }

        /// <summary>
        /// Checks upgrade tasks that are already done and get started or close the confirmation window
        /// </summary>
        private void CheckCompletedRequests() {
            // Runs only after the blocking item's time has run out; the item is cleared before
            // costs are recomputed so they reflect just the requested upgrade.
            if (m_iUpgradeTimeRemaining <= 0) {
                bool bInitWindowOnActionDenied = false;

                if (m_LevelUpInProgress != null) {
                    m_LevelUpInProgress                 = null;
                    CalculateCosts();

                    // The requested upgrade starts automatically only if the grind is fully owned
                    // and the premium is affordable; otherwise the window is rebuilt to show the
                    // new costs.
                    if (m_LevelUpRequested != null && m_BuildingUpgradeFinishFirst == null && m_fGrindMissing <= 0 && m_iPremiumCost <= DataManager.User.Inventory.GetSpendablePremiumCurrency()) {
                        // If trainingupgrade is done, start requested upgrade
                        HandleConfirmedAction();
                    } else {
                        bInitWindowOnActionDenied   = true;
                    }
                } else if (m_BuildingUpgradeFinishFirst != null) {
                    // With the building cleared and no level-up in progress, HandleConfirmedAction
                    // falls through to starting the requested upgrade.
                    m_BuildingUpgradeFinishFirst        = null;
                    CalculateCosts();

                    if (m_LevelUpRequested != null && m_fGrindMissing <= 0 && m_iPremiumCost <= DataManager.User.Inventory.GetSpendablePremiumCurrency()) {
                        // If training upgrade  is done, start requested upgrade
                        HandleConfirmedAction();
                    } else {
                        bInitWindowOnActionDenied   = true;
                    }
                }

                // Init recomputes costs and resends the labels, title and body, so the player now
                // confirms the requested upgrade on its own.
                if (bInitWindowOnActionDenied) {
                    Init();
                }
            }
        }


        /// <summary>
        /// Shared by every Open overload and by the refresh paths; the order matters because the
        /// label checks and text builders read the fields CalculateCosts fills.
        /// </summary>
        private void Init() {
            CalculateCosts();
            CheckMissingResourceUIElements();
            CheckCostUIElements();

            NuiManager.Instance.SendUpdate(factory => {
                UpdateDynamicElements(factory);
                UpdateWindowTitle(factory);
                UpdateWindowBody(factory);
            });
        }

        /// <summary>
        /// Branch priority matches CalculateCosts: building first, then running level-up, then
        /// requested upgrade. Cases not covered fall through to an empty message.
        /// </summary>
        private string GetWindowMessageBody() {
            bool bInstantFinishNeedShopCurrency         = m_iPremiumCost > 0;
            bool bUpgradeNeedToShopForGrind             = m_fGrindCost > 0;

            string sReadableResearchName                = null;
            if (m_LevelUpRequested != null) {
                LevelUpgradeId requestedResearchType    = m_LevelUpRequested.Value;
                sReadableResearchName                   = Localization.DynamicTranslate(requestedResearchType.GetDisplayName());
            }
            
            if (m_BuildingUpgradeFinishFirst != null) {
                // Ask if user want upgrade a building after instant finishing building un progress
                string sBuildingName     = Localization.DynamicTranslate(m_BuildingUpgradeFinishFirst.GetDisplayName());

                // If the building finishes at no premium cost, no message is returned from this
                // branch.
                if (bInstantFinishNeedShopCurrency) {
                    // x are still leveling up. Spend y to finish, Want to upgrade z?
                    return Localization.TranslateFormat("Levelup building {0} in progress. Spend {1} to finish, then upgrade {2}?", sBuildingName, Localization.DynamicTranslate(GameStaticData.MDResourceType.GetDisplayName(GameStaticData.EResourceType.Premium)), sReadableResearchName);
                }
            } else if (m_LevelUpInProgress != null) {
                // Ask if user want to init "upgrade" the current instant training -> instant finish
                string sUnitName            = Localization.DynamicTranslate(m_LevelUpInProgress.GetDisplayName());


                string sReadableResearchTypeInProgress   = null;
                if (m_LevelUpRequested != null) {
                    LevelUpgradeId requestedResearchType    = m_LevelUpRequested.Value;
                    sReadableResearchTypeInProgress         = Localization.DynamicTranslate(requestedResearchType.GetDisplayName());
                }

                // The follow-up wording is used when a requested upgrade exists; otherwise the
                // text offers a plain instant finish.
                if (bInstantFinishNeedShopCurrency) {
                    if (sReadableResearchTypeInProgress != null) {
                        return Localization.TranslateFormat("<Unitname> is still leveling up. Finish it now to level up <newUnitName>?", sUnitName, sReadableResearchTypeInProgress);
                    } else {
                        return Localization.TranslateFormat("Instant finish unit {0}, Spend {1}?", sUnitName, Localization.DynamicTranslate(GameStaticData.MDResourceType.GetDisplayName(GameStaticData.EResourceType.Premium)));
                    }
                }

                // Reached when finishing costs no premium.
                return Localization.TranslateFormat("FinishXForFree", sUnitName);
            } else if (m_LevelUpRequested != null) {
                string sReadableName                        = Localization.DynamicTranslate(m_LevelUpRequested.Value.GetDisplayName());

                // Both grind and premium are costs only when the player owns some grind but not
                // enough, since a shortfall is what turns grind into premium.
                if (bUpgradeNeedToShopForGrind == true) {
                    if (bInstantFinishNeedShopCurrency == true) {
                        return Localization.TranslateFormat("Start upgrade unit {0}, Spend {1} and {2}?", sReadableName, Localization.DynamicTranslate(GameStaticData.MDResourceType.GetDisplayName(GameStaticData.EResourceType.GrindResource)), Localization.DynamicTranslate(GameStaticData.MDResourceType.GetDisplayName(GameStaticData.EResourceType.Premium)));
                    }
                }
                
                // A single cost names grind if any is spent, else premium.
                if (bInstantFinishNeedShopCurrency || bUpgradeNeedToShopForGrind) {
                    return Localization.TranslateFormat("Start upgrade unit {0}, Spend {1}?", sReadableName, bUpgradeNeedToShopForGrind ? Localization.DynamicTranslate(GameStaticData.MDResourceType.GetDisplayName(GameStaticData.EResourceType.GrindResource)) : Localization.DynamicTranslate(GameStaticData.MDResourceType.GetDisplayName(GameStaticData.EResourceType.Premium)));
                }
            }

            // Also returned for a requested upgrade with no grind and no premium cost.
            return "";
        }

        /// <summary>
        /// Declares the entry types used both to describe list contents and to build the list-box
        /// labels.
        /// </summary>
        private enum ELabelType {
            None,
            Time,
            SpeedupResource,
            GrindResource,
            PremiumResource
        }

        /// <summary>
        /// Builds in two phases: the list box children are assigned first so the child elements
        /// exist, then each deferred action fills in its child through the same factory.
        /// </summary>
        private void RecreateResourceLabels(ProxyFactory _factory,List<ELabelType> _aeRequiredLabelType, string _sListName) {
            List<Tuple<ListBoxChild, Action<ProxyFactory>>> aLabels = new List<Tuple<ListBoxChild, Action<ProxyFactory>>>();
            bool bIsMissing = false;

            foreach (ELabelType type in _aeRequiredLabelType) {
                switch (type) {
                    case ELabelType.Time: {
                        aLabels.Add(CreateListBoxTimeLabel(Name + _sListName, "Time", "", GameStaticData.EResourceType.None));
                        break;
                    }
                    case ELabelType.GrindResource: {
                        // Resource entries use the ResourceLabel template and missing styling only
                        // in the missing list; in the cost list they become plain icon labels.
                        bIsMissing = string.Equals(_sListName, ".lstResourcesMissing");
                        aLabels.Add(CreateListBoxLabel(Name + _sListName, "Grind", "", GameStaticData.MDResourceType.GetIcon(GameStaticData.EResourceType.GrindResource), GameStaticData.EResourceType.GrindResource, bIsMissing, bIsMissing));
                        break;
                    }
                    case ELabelType.SpeedupResource: {
                        bIsMissing = string.Equals(_sListName, ".lstResourcesMissing");
                        aLabels.Add(CreateListBoxLabel(Name + _sListName, "SpeedUpCost", "", GameStaticData.MDResourceType.GetIcon(GameStaticData.EResourceType.SpeedupResource), GameStaticData.EResourceType.SpeedupResource, bIsMissing, bIsMissing));
                        break;
                    }
                       case ELabelType.PremiumResource:{
                        bIsMissing = string.Equals(_sListName, ".lstResourcesMissing");
                        aLabels.Add(CreateListBoxLabel(Name + _sListName, "Premium", "", GameStaticData.MDResourceType.GetIcon(GameStaticData.EResourceType.Premium), GameStaticData.EResourceType.Premium, bIsMissing, bIsMissing));
                        break;
                    }
                }
            }
            
            // Names follow the pattern window name, list path, "@" and element, which is the same
            // scheme used in UpdateDynamicElements to reach the children.
            ListBoxProxy lstRemainingResourceMissing = _factory.Create<ListBoxProxy>(Name + _sListName + "@");

            lstRemainingResourceMissing.Children = aLabels.Select(t => t.Item1).ToList();
            // Invoke Action on proxy factory
            foreach (Tuple<ListBoxChild, Action<ProxyFactory>> label in aLabels) {
                // Each action fills its child after the list box has been given its children
                // above.
                label.Item2(_factory);
            }
        }

        /// <summary>
        /// Updates all elements that doesn't need to be destroyed and recreated like numbers due to ticking of the game
        /// </summary>
        /// <param name="_factory">Factory to use for updates</param>
        private void UpdateDynamicElements(ProxyFactory _factory) {
            // Each value is written only when its entry is present, so these names resolve only to
            // labels that RecreateResourceLabels has built.
            if (m_iUpgradeTimeRemaining > 0) {
                string sTime            = Time.FormatSeconds(m_iUpgradeTimeRemaining, false, false);

                LabelProxy lblTimeMissing = _factory.Create<LabelProxy>(Name + ".lstResourcesMissing.Time@lblText");
                lblTimeMissing.Text     = sTime;
            }

            if (m_fGrindMissing > 0) {
                // The shortfall is rounded up for display, for example 179.2 is shown as 180.
                GameStaticData.MDResourceAmount amountGrindMissing   = new GameStaticData.MDResourceAmount { Id = GameStaticData.EResourceType.GrindResource, Amount = Math.Ceiling(m_fGrindMissing) };
                NUIHelper.SetResourceLabelState(_factory, Name + ".lstResourcesMissing.Grind", amountGrindMissing, false);
            }
            

            LabelProxy lblUpgradeBtnCost    = _factory.Create<LabelProxy>(Name + ".btnOk@lblText");

            SwitchProxy swtFreeSpeedup      = _factory.Create<SwitchProxy>(Name + "@swtFreeSpeedup");

            // Switch index 0 shows the premium price and index 1 the free state.
            swtFreeSpeedup.CurrentIndex     = m_iPremiumCost > 0 ? 0 : 1;

            if (m_iPremiumCost > 0) {
                lblUpgradeBtnCost.Text      = Numbers.Format((double)m_iPremiumCost, Numbers.ERoundingMode.Floor);
                // The price turns red when the balance is below it, and this is re-evaluated every
                // tick as the balance changes.
                lblUpgradeBtnCost.TextColor = DataManager.User.Inventory.GetSpendablePremiumCurrency() < m_iPremiumCost ? "CodeRed" : "CodeWhite"; 
            }

            if (m_fGrindCost > 0) {
                LabelProxy lblGrindRes          = _factory.Create<LabelProxy>(Name + ".lstResources.Grind@lblText");
                // Owned grind to be spent, rounded up for display.
                lblGrindRes.Text                = Numbers.Format(m_fGrindCost, Numbers.ERoundingMode.Ceiling);
            }
        }

        
        /// <summary>
        /// Update window title
        /// </summary>
        private void UpdateWindowTitle(ProxyFactory _factory) {
            // Only the premium cost selects between a paid title and the free title; among paid
            // titles, a building to finish takes precedence.
            bool bIsShopCurrency            = m_iPremiumCost > 0;
            string sTitle                   = "";

            if (bIsShopCurrency) {
                if (m_BuildingUpgradeFinishFirst != null) {
                    sTitle                  = Localization.Translate("Finish building level up?");
                } else if (m_LevelUpInProgress != null && m_LevelUpRequested != null) {
                    sTitle                  = Localization.Translate("Finish previous unit?");

                } else {
                    sTitle                  = Localization.TranslateFormat("Use {0}?", Localization.DynamicTranslate(GameStaticData.MDResourceType.GetDisplayName(GameStaticData.EResourceType.Premium)));
                }
            } else {
                sTitle = Localization.Translate("FinishForFreeConfirmationTitle");
            }

            LabelProxy lblTitle     = _factory.Create<LabelProxy>(Name + "@lblTitle");
            lblTitle.Text           = sTitle;
        }

        /// <summary>
        /// Update window body
        /// </summary>
        private void UpdateWindowBody(ProxyFactory _factory) {
            LabelProxy lblMessage   = _factory.Create<LabelProxy>(Name + "@lblMessage");
            lblMessage.Text         = GetWindowMessageBody();
        }

        /// <summary>
        /// Creates a list box label with the given arguments
        /// </summary>
        private Tuple<ListBoxChild, Action<ProxyFactory>> CreateListBoxLabel(string _sListBoxName, string _sName, string _sText, string _sIcon, GameStaticData.EResourceType _eResourceType, bool _bIsResourceLabel, bool _bIsMissing = false) {
            // The flag picks both the child template and the update path in UpdateListBoxButton,
            // so the two must stay in step.
            ListBoxChild label  = _bIsResourceLabel ? new ListBoxChild("ResourceLabel", _sName) : new ListBoxChild("IconLabel", _sName);

            return new Tuple<ListBoxChild, Action<ProxyFactory>>(label, factory => {
                UpdateListBoxButton(factory, _sListBoxName, _sName, _sText, _eResourceType, _bIsResourceLabel, _sIcon, _bIsMissing);
            });
        }

        private Tuple<ListBoxChild, Action<ProxyFactory>> CreateListBoxTimeLabel(string _sListBoxName, string _sName, string _sText, GameStaticData.EResourceType _eResourceType) {
            // The time entry always uses its own template and the non-resource update path.
            ListBoxChild label  = new ListBoxChild("IconTimeLabel", _sName);

            return new Tuple<ListBoxChild, Action<ProxyFactory>>(label, factory => {
                UpdateListBoxButton(factory, _sListBoxName, _sName, _sText, _eResourceType, false);
            });
        }

        /// <summary>
        /// Updates the given list box button
        /// </summary>
        private void UpdateListBoxButton(ProxyFactory _factory, string _sListBoxName, string _sName, string _sText, GameStaticData.EResourceType _eResourceType, bool _bIsResourceLabel, string _sIcon = null, bool _bIsMissing = false) {
            // Resource labels are filled by NUIHelper; all other labels get their text, colour and
            // icon set directly below.
            if (_bIsResourceLabel) {
                if (_bIsResourceLabel){
                    NUIHelper.SetResourceLabelState(_factory, _sListBoxName + "." + _sName, _eResourceType, _sText, _bIsMissing, false);
                    }
            } else {
                LabelProxy lblButton    = _factory.Create<LabelProxy>(_sListBoxName + "." + _sName + "@lblText");
                lblButton.Text          = _sText;

                if (_bIsMissing) {
                    // Premium, progress resource and entries with no resource type use the red
                    // colour code, and every other type uses the other colour code.
                    if(_eResourceType == GameStaticData.EResourceType.Premium || _eResourceType == GameStaticData.EResourceType.ProgressResource || _eResourceType == GameStaticData.EResourceType.None) {
                        lblButton.TextColor = "CodeRed";
                    } else {
                        lblButton.TextColor = "CodeNoResWithDiamonds";
                    }

                }

                if (_sIcon != null) {
                    BitmapProxy imgIcon     = _factory.Create<BitmapProxy>(_sListBoxName + "." + _sName + "@imgIcon");
                    imgIcon.Texture         = _sIcon;
                }
            }
        }

        /// <summary>
        /// Uses the same branch priority as CalculateCosts and passes m_iPremiumCost as the payment
        /// for the step being taken.
        /// </summary>
        private void HandleConfirmedAction() {
            IPlayer ownPlayer           = DataManager.OwnPlayer;
            IBase playerBase            = ownPlayer.GetBase(UI.View.CurrentBaseId);

            if (m_LevelUpInProgress != null) {
                LevelUpgradeId levelUpId    = new LevelUpgradeId (m_LevelUpInProgress.UpgradeIdAndType);
                // The finish request completes through a callback; whatever the error code, the
                // item is cleared and HandleRemainingUpgradeItem decides what comes next.
                playerBase.LevelUpgradeFinish(m_eLevelUpResearchType, levelUpId,m_iPremiumCost, eErrorCode => {
                    if (eErrorCode == ESimulationErrorCode.Success) {
                        Application.Instance.MainUI.UpdateTechLevel ();
                    }

                    m_LevelUpInProgress          = null;
                    HandleRemainingUpgradeItem();
                });

                // With nothing requested, the window closes now, and the callback's
                // HandleRemainingUpgradeItem returns early when IsOpen is false.
                if (m_LevelUpRequested == null) {
                    Close();
                }
            } else if (m_BuildingUpgradeFinishFirst != null) {
                // This branch does not close the window, so the callback can start the requested
                // upgrade after the building finishes.
                playerBase.BuildingFinish(m_BuildingUpgradeFinishFirst, m_iPremiumCost, eErrorCode => {
                    if (eErrorCode == ESimulationErrorCode.Success) {
                        Application.Instance.MainUI.UpdateTechLevel ();
                    }

                    m_BuildingUpgradeFinishFirst    = null;
                    HandleRemainingUpgradeItem();
                });
            } else if (m_LevelUpRequested != null) {
                if (m_LevelUpRequested != null) {
                    // Here the premium covers the grind shortfall, and the window closes as soon
                    // as the request is sent.
                    playerBase.LevelUpgrade(m_LevelUpRequested.Value,m_iPremiumCost);
                    Close();
                }
            }
        }

        /// <summary>
        /// Continuation after a finish callback: it either starts the requested upgrade, rebuilds
        /// the window for the player to confirm it, or closes.
        /// </summary>
        private void HandleRemainingUpgradeItem() {
            if (!IsOpen) {
                // Window closed by completed upgrade
                return;
            }

            // Start requested upgrade
            if (m_LevelUpRequested != null && m_LevelUpRequested != null) {
                // Costs are recomputed because the finished item no longer adds time or premium.
                CalculateCosts();

                // If the requested upgrade cannot be paid for, Init shows its own costs and the
                // window stays open for another confirmation.
                if (m_iPremiumCost > DataManager.User.Inventory.GetSpendablePremiumCurrency() || m_fGrindMissing > 0) {
                    // User can't afford      
                    Init();
                    return;
                }

                IPlayer ownPlayer           = DataManager.OwnPlayer;
                IBase playerBase            = ownPlayer.GetBase(UI.View.CurrentBaseId);

                playerBase.LevelUpgrade(m_LevelUpRequested.Value, 0);
            }

            // Reached after starting the requested upgrade, or when none was requested.
            Close();
        }
        
        /// <summary>
        /// Older confirm flow: the window is closed only when the player cannot afford the premium
        /// and the shop window is opened.
        /// </summary>
        private void OnButtonClickedOld(EventProperties _eventProperties) {
            switch (_eventProperties.SourceName) {
                case "btnClose": {
                    Close();
                    break;
                }
                case "btnOk": {
                    IPlayer ownPlayer   = DataManager.OwnPlayer;
                    long iAvailablePremium = DataManager.User.Inventory.GetSpendablePremiumCurrency();

                    if(m_iPremiumCost > iAvailablePremium

                       ) {

                        Close(false);

                        var missing = new GameStaticData.MDResourceAmount();
                        missing.Id = GameStaticData.EResourceType.Premium;
                        missing.Amount = m_iPremiumCost-iAvailablePremium;

                        UI.OpenMissingCurrencyWindow (Localization.Translate("UnitUpgradeTitleGotoShop"), Localization.Translate("UnitUpgradeWindowMessageGotoShop"), missing);
                    } else {
                        // Called with the window still open, so the finish callbacks can continue
                        // with the requested upgrade.
                        HandleConfirmedAction ();
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// No static state: nothing to clear on a version change.
        /// </summary>
        internal static void VersionChangeReset()
        {
        }
    }
}
