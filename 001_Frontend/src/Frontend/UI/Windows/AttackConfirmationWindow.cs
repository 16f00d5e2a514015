/*
 * Decides whether a requested attack needs the player's confirmation and, when it does, shows a
 * popup whose callback runs the attack only on a true result. While the popup is open it also
 * tracks command points. Every UI tick and every player change re-reads the command point
 * resource, recomputes grind and premium costs, and pushes button, label and switch states.
 * Ordering command points sends a start-production request if production is not running, then a
 * finish-production request whose callback closes the window and reports true. Open must run
 * before the state updates, because UpdateCommandPointState does nothing unless IsOpen. Close
 * undoes Open's event and back-button registrations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Frontend.Data;
using Frontend.DataExtensions;
using Frontend.Helper;
using Frontend.UI.Util;
using GameStaticData;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SyraLin.Localization;
using SyraLin.Network;
using SyraLin.Util;
using Frontend.View.Region.VisEntities;
using Frontend.Achievements;

namespace Frontend.UI.Windows
{
    using IBase = GameState.IBase;
    /// <summary>
    /// Implements IBtnBackBehaviour so a back press counts as cancelling. One instance is reused
    /// across opens, so Open resets its per-open flags.
    /// </summary>
    public class AttackConfirmationWindow<T> : Window<T>, IBtnBackBehaviour where T : UI
    {
        /// <summary>
        /// Receives true when the player confirms, or when ordered command points have been
        /// finished. Receives false on close or back. Open replaces it each time.
        /// </summary>
        private Action<bool> m_Callback;
        /// <summary>
        /// Snapshot of the command point resource, refreshed by UpdateCommandPointState before any
        /// cost calculation or button update reads it.
        /// </summary>
        private SimulationShared.ResourceInfo m_CommandPointInfo;
        private string m_sMessage1;
        private string m_sMessage2;
        /// <summary>
        /// Set once the window has seen storage below maximum; when storage later reaches maximum
        /// the window closes itself. Open resets it, so a window opened with full storage stays
        /// open.
        /// </summary>
        private bool m_bCommandPointsLessThanStorageDuringOpen;
        /// <summary>
        /// Grind to be paid for a restore: the full restore cost if the player holds enough,
        /// otherwise all the grind the player has.
        /// </summary>
        private double m_fCurrentGrindCost;
        /// <summary>
        /// Sum of the premium for missing grind and the premium for the speedup. It is shown on the
        /// order button and compared against spendable premium.
        /// </summary>
        private double m_fTotalPremiumCost;
        private double m_fPremiumCostsForMissingGrind;
        private double m_fPremiumCostsForSpeedup;
        /// <summary>
        /// True from sending an order request until Close or the next Open. It disables the OK and
        /// order buttons and blocks a second order click.
        /// </summary>
        private bool m_bPendingServerResponse;
        /// <summary>
        /// Guards the one-time creation of m_lgCommandPoints in CreateWindowObjects, so later opens
        /// reuse the same controller.
        /// </summary>
        private bool m_bGroupControllersInitialised;
        private LoadedGroupController m_lgCommandPoints;

        /// <summary>
        /// Routes clicks on enabled controls to OnButtonClicked and clicks on disabled controls to
        /// OnButtonDisabledClicked.
        /// </summary>
        public AttackConfirmationWindow(T _UI, string _postfix) : base(_UI, "GUI/AttackConfirmationWindow.raw.nui", EWindowLayer.Popup1, _postfix, true)
        {
            EventHandlers[EventType.ControlClicked] = OnButtonClicked;
            EventHandlers[EventType.ControlDisabledClicked] = OnButtonDisabledClicked;
        }

        /// <summary>
        /// Registers the window's layout template with the preload tracker so it is loaded before
        /// the first open.
        /// </summary>
        public static void PreloadElements(PreloadTracker _tracker)
        {
            AddTemplate(_tracker, "GUI/AttackConfirmationWindow.raw.nui", false);
        }

        /// <summary>
        /// Either runs _attackFunction at once or opens the popup with a callback that runs it only
        /// on true; a false result drops the attack. Checks go in priority order: a loot item id
        /// above zero first, then alliance membership, then the player's own shield for base
        /// targets. When DataManager.OwnPlayer is null, neither the popup nor the attack happens.
        /// </summary>
        public void AttackOrOpenWindow(GameState.IAlliance _allianceOfViewingPlayer, long _iTargetAllianceId, EEntityType _targetType, string _sTargetPlayerName, int _iLootItemMDId, Action _attackFunction)
        {
            bool fOpenAttackImmediately = false;
            string sMessage1 = null;
            string sMessage2 = null;
            string sMessage3 = null;

            if (DataManager.OwnPlayer != null)
            {
                // Shield state of the player's own main base, not the target's. Only the
                // base-target branches below use it.
                var isProtected = DataManager.OwnPlayer.GetBase(DataManager.OwnPlayer.MainBase).IsProtected();
                

                // Case 1: Player wants to attack item
                if (_iLootItemMDId > 0)
                {
                    // Check if the maximum amount of this item has been gathered
                    if (Application.Instance.PlayerInventory != null)
                    {
                        // If the inventory or the item's metadata is missing,
                        // fOpenAttackImmediately stays false, so neither the popup nor the attack
                        // runs.
                        MDItem mdItem = MDMain.Instance.Items.GetById(_iLootItemMDId);
                        if (mdItem != null)
                        {
                            // Holding at least MaxStackSize of the loot item asks for confirmation
                            // first; holding fewer attacks directly.
                            if (Application.Instance.PlayerInventory.GetAmountItemsById(_iLootItemMDId) >= mdItem.MaxStackSize) 
                            {
                                sMessage1 = Localization.Translate("AttackConfirmationMaxItemReachedTitle");
                                sMessage2 = Localization.Translate("AttackConfirmationMaxItemReachedText");
                                Open(sMessage1, sMessage2, sMessage3, (result) =>
                                {
                                    if(result)
                                    {
                                        _attackFunction();
                                    }
                                });
                            }
                            else
                            {
                                fOpenAttackImmediately = true;
                            }
                        }
                    }
                }
                // Case 2: Player is a member of an alliance, regardless of base or base part
                else if (_allianceOfViewingPlayer != null)
                {
                    
                    // Case 2.1: Player is attacking a base
                    if (_targetType == EEntityType.Base)
                    {
                        // Case 2.1.1: Player is attacking the base of another Player of the same alliance 
                        if (_iTargetAllianceId == _allianceOfViewingPlayer.Id)
                        {
                            // A base of the player's own alliance always asks for confirmation.
                            // With a shield up, the shield text becomes the secondary line here,
                            // and again in the shared shield check below.
                            sMessage1 = Localization.Translate("AttackOwnAllianceBaseConfirmationWindowTitle");
                            sMessage2 = Localization.Translate("AttackOwnAllianceBaseConfirmationWindowBody");

                            if (isProtected)
                            {
                                sMessage3 = Localization.Translate("AttackConfirmationRemoveShield");
                            }
                        }
                        else // Case 2.1.2: Player is attacking a base of a player in another alliance
                        {                    
                            // Stays 0 when no relation entry matches the target alliance. Only the
                            // values 1 and 2 produce a message; any other value leaves both
                            // messages null.
                            byte relation = 0;

                            // Takes the first relation whose other alliance id matches and stops
                            // searching.
                            foreach (GameState.IAllianceRelation rel in _allianceOfViewingPlayer.AllRelations)
                            {
                                if (rel.OtherAllianceId == _iTargetAllianceId)
                                {
                                    relation = rel.Relation;
                                    break;                                
                                }
                            }

                            switch (relation)
                            {
                                // No special relation
                                default:
                                    break;
                                // Case 2.1.3: Player is attacking a base of a player in an Allied Alliance
                                case 1:
                                    sMessage1 = Localization.Translate("AttackAlliedAllianceBaseConfirmationWindowTitle");
                                    sMessage2 = Localization.Translate("AttackAlliedAllianceBaseConfirmationWindowBody");
                                    break;
                                // Case 2.1.4: Player is attacking a base of a player in an Alliance which has NAP Status with Players Alliance
                                case 2:
                                    sMessage1 = Localization.Translate("AttackNAPAllianceBaseConfirmationWindowTitle");
                                    sMessage2 = Localization.Translate("AttackNAPAllianceBaseConfirmationWindowBody");
                                    break;
                            }
                        }
                        // With a shield up, an existing relation message keeps its title and gets
                        // the shield text as its secondary line. Without a relation message, the
                        // shield text becomes the body and the title carries the target player's
                        // name. The popup opens only when title and body are both set; an
                        // unshielded attack on an alliance with relation 0 runs immediately.
                        if (isProtected)
                        {
                            if (string.IsNullOrEmpty(sMessage2))
                            {
                                sMessage1 = Localization.TranslateFormat("AttackConfirmationRemoveShieldTitle", _sTargetPlayerName);
                                sMessage2 = Localization.Translate("AttackConfirmationRemoveShield");
                            }
                            else
                            {
                                sMessage3 = Localization.Translate("AttackConfirmationRemoveShield");
                            }                            
                        }

                        // Create the windows
                        if(sMessage1 != null  && sMessage2 != null)
                        {
                            Open(sMessage1, sMessage2, sMessage3, (result) =>
                            {
                                if (result)
                                {
                                    _attackFunction();
                                }
                            });
                        }
                        else
                        {
                            fOpenAttackImmediately = true;
                        }
                    }
                    // Case 2.2: Player is attacking an alliance fort
                    else
                    {
                        // Fort attacks ignore the shield. Only a fort of the player's own alliance
                        // asks for confirmation; any other fort is attacked directly.
                        if (_iTargetAllianceId == _allianceOfViewingPlayer.Id) // Case 2.2.1: Player is attacking an Alliance Fort of the Alliance they are with
                        {
                            sMessage1 = Localization.Translate("AttackOwnAllianceFortConfirmationWindowTitle");
                            sMessage2 = Localization.Translate("AttackOwnAllianceFortConfirmationWindowBody");
                            Open(sMessage1, sMessage2, null, (result) =>
                            {
                                if (result)
                                {
                                    _attackFunction();
                                }
                            });
                        }
                        else // Fall through, no other case should lead here 
                        {
                            fOpenAttackImmediately = true;
                        }
                    }
                }
                // Case 3: Player is going to attack a base while their own base has a shield up
                else if (isProtected && _targetType == EEntityType.Base)
                {
                    // Reached only by players without an alliance attacking a base with no loot
                    // item. An unshielded player, or a non-base target, falls to the immediate
                    // attack below.
                    sMessage1 = Localization.TranslateFormat("AttackConfirmationRemoveShieldTitle", _sTargetPlayerName);
                    sMessage2 = Localization.Translate("AttackConfirmationRemoveShield");
                    Open(sMessage1, sMessage2, null, (result) =>
                    {
                        if (result)
                        {
                            _attackFunction();
                        }
                    });
                }
                else
                {
                    fOpenAttackImmediately = true;
                }
            }

            if(fOpenAttackImmediately)
            {
                _attackFunction();
            }
        }

        /// <summary>
        /// _sTitle fills the title label, _sMessage1 the body and _sMessage2 the optional secondary
        /// line. It resets the pending and storage flags, subscribes to player changes and
        /// registers back handling. It then shows the window, and only afterwards builds controls
        /// and refreshes the command point state, since that refresh checks IsOpen.
        /// </summary>
        public void Open(string _sTitle, string _sMessage1, string _sMessage2, Action<bool> _callback)
        {
            m_sMessage1 = _sMessage1;
            m_sMessage2 = _sMessage2;
            m_bCommandPointsLessThanStorageDuringOpen = false;
            m_bPendingServerResponse = false;
            NuiManager.Instance.SendUpdate(factory =>
            {
                LabelProxy title = factory.Create<LabelProxy>(Name + "@lblTitle");
                title.Text = _sTitle;

                LabelProxy message1 = factory.Create<LabelProxy>(Name + "@lblMessage1");
                message1.Text = _sMessage1;

                SwitchProxy swtSecondaryMessage = factory.Create<SwitchProxy>(Name + "@swtSecondaryMessage");
                // A null or empty secondary text selects switch index 1 and skips creating the
                // secondary label. Index 0 shows that label with the text.
                if (string.IsNullOrEmpty(_sMessage2))
                {
                    swtSecondaryMessage.CurrentIndex = 1;
                }
                else
                {
                    swtSecondaryMessage.CurrentIndex = 0;
                    LabelProxy message2 = factory.Create<LabelProxy>(Name + "@lblMessage2");
                    message2.Text = _sMessage2;
                }
            });

            if (DataManager.OwnPlayer != null)
            {
                // Close removes this handler, so every Open needs a matching Close to keep the
                // subscription single.
                DataManager.OwnPlayer.OnChange += OnPlayerChanged;        
            }

            BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);
            m_Callback = _callback;
            Open(false);
            CreateWindowObjects();
            UpdateCommandPointState();
        }

        #region IBtnBackBehaviour implementation

        /// <summary>
        /// Back counts as cancel: the window closes and the callback receives false.
        /// </summary>
        void IBtnBackBehaviour.OnBtnBackPressed()
        {
            Close();
            m_Callback(false);
        }

        #endregion

        /// <summary>
        /// Clears the loading indicator if the controller exists, undoes the back-button and
        /// player-change registrations, and clears the pending flag. It does not call m_Callback;
        /// callers invoke it after Close.
        /// </summary>
        public void Close()
        {
            if(m_lgCommandPoints != null)
            {
                NuiManager.Instance.SendUpdate(factory =>
                {
                    m_lgCommandPoints.ShowLoadingState(false, factory);
                });
            }
            BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
            Close(false);
            m_bPendingServerResponse = false;

            if (DataManager.OwnPlayer != null)
            {
                DataManager.OwnPlayer.OnChange -= OnPlayerChanged; 
            }  
        }

        /// <summary>
        /// The controller wraps the lgCommandPoints label. It is created on the first call only,
        /// and its loading state is cleared on every open.
        /// </summary>
        private void CreateWindowObjects()
        {
            NuiManager.Instance.SendUpdate(factory =>
            {
                if(!m_bGroupControllersInitialised)
                {
                    m_lgCommandPoints = new LoadedGroupController(LoadedGroupController.ELoadedGroupControllerType.Label, factory, Name + "@lgCommandPoints", null);
                    m_bGroupControllersInitialised = true;
                }
                m_lgCommandPoints.ShowLoadingState(false, factory);
            });
        }

        /// <summary>
        /// Recomputes the grind and premium figures used by the order button. It reads
        /// m_CommandPointInfo, so UpdateCommandPointState must refresh that snapshot first.
        /// </summary>
        private void UpdateRestoreFinishCosts()
        {
            if (DataManager.OwnPlayer != null)
            {
                long iCurrentBattleStep = DataManager.GetCurrentServerStep();
                GameState.IPlayer player = DataManager.OwnPlayer;
                short iResearchLevel = player.GetMainBase().GetOffenseResearchLevel();
                m_CommandPointInfo.GetValue(iCurrentBattleStep);
                m_CommandPointInfo.PredictResourceAvailabilityStep(iCurrentBattleStep, m_CommandPointInfo.Storage);

                // Example: maximum 100, current 40 and Delta 0.5 give (100 - 40) / 0.5 = 120
                // seconds. That time is priced in premium at the main base's HQ level and rounded
                // up.
                double timeForFullStorageSeconds = (DataManager.OwnPlayer.CommandPointResourceMaxStorage - m_CommandPointInfo.GetValue(iCurrentBattleStep)) / m_CommandPointInfo.Delta;
                m_fPremiumCostsForSpeedup = Math.Ceiling(MDMain.Instance.Exchange.GetCostFromRecruitOffenseExchangeRateForTime(EResourceType.Premium, DataManager.OwnPlayer.GetMainBase().PlayerHqLevel, timeForFullStorageSeconds));
                double iCurrentRestoreCosts = GetCurrentRestoreCosts();
                double iCommandPointMaxStorage = player.CommandPointResourceMaxStorage;
                double iGrindAmount = player.GetResourceCount(EResourceType.GrindResource);

                double iMaxGrindNecessaryForRestore = (long)Math.Floor(MDMain.Instance.Exchange.GetExchangeAmount(EResourceType.CommandPoints, EResourceType.GrindResource, iCommandPointMaxStorage, iResearchLevel));

                // Missing grind is measured against the current shortfall.
                double iMaxGrindPossibleWithCurrentAmount = Math.Min(iGrindAmount, iCurrentRestoreCosts);
                // Example: a restore costs 50 grind and the player holds 30, so 30 can be paid and
                // 20 is missing. With 80 held, nothing is missing.
                double iAmountGrindMissing = iCurrentRestoreCosts - iMaxGrindPossibleWithCurrentAmount;
                m_fPremiumCostsForMissingGrind = 0;
                
                // Get premium for the missing grind
                if (iCurrentRestoreCosts - iGrindAmount > 0) 
                {
                    // Only the missing grind is bought with premium, while the grind paid is
                    // capped at what the player holds. In the 50/30 case m_fCurrentGrindCost is
                    // 30; with 80 held it is 50.
                    m_fPremiumCostsForMissingGrind = MDMain.Instance.Exchange.GetPremiumCostForResource(EResourceType.GrindResource, iAmountGrindMissing, iResearchLevel);
                    m_fCurrentGrindCost = iGrindAmount;
                }
                else
                {
                    m_fCurrentGrindCost = iCurrentRestoreCosts;
                }

                // The order charges both parts: premium for missing grind plus premium for
                // skipping the wait until storage is full.
                m_fTotalPremiumCost = m_fPremiumCostsForMissingGrind + m_fPremiumCostsForSpeedup;
            }
        }

        /// <summary>
        /// Does nothing while the window is closed or there is no own player. Otherwise it
        /// refreshes the resource snapshot, recomputes costs and queues a UI update that sets the
        /// button states.
        /// </summary>
        private void UpdateCommandPointState()
        {
            if (IsOpen && DataManager.OwnPlayer != null)
            {
                m_CommandPointInfo = DataManager.OwnPlayer.GetResourceInfo(EResourceType.CommandPoints).Value;
                UpdateRestoreFinishCosts();

                NuiManager.Instance.SendUpdate(factory => UpdateCommandPointButtons(factory));
            }        
        }

        /// <summary>
        /// With Version.UseOldVersion set, UpdateCommandPointButtonsRevert handles the update
        /// instead. Switch index 0 shows the full-storage state and index 1 the restore offer.
        /// </summary>
        private void UpdateCommandPointButtons(ProxyFactory _factory)
        {
            /*************************** Start Revert ***************************/
            if(Version.UseOldVersion)
            {
                UpdateCommandPointButtonsRevert(_factory);
                return;
            }
            /*************************** End Revert ***************************/

            long iCurrentBattleStep = DataManager.GetCurrentServerStep();
            if (DataManager.OwnPlayer != null)
            {
                SwitchProxy swtCommandPointState = _factory.Create<SwitchProxy>(Name + "@swtCommandPointState");
                // Spendable premium, compared below against the total premium cost to colour the
                // price.
                long premiumAmount = DataManager.User.Inventory.GetSpendablePremiumCurrency();

                double commandPointStorage = m_CommandPointInfo.GetValue(iCurrentBattleStep);

                // Below maximum, the restore offer and its costs are shown. At or above maximum,
                // only the plain confirmation state remains.
                if (commandPointStorage < DataManager.OwnPlayer.CommandPointResourceMaxStorage)
                {
                    double minCommandPointCost = 0;
                    List<MDUnit> validOffenseUnits = DataManager.OwnPlayer.GetAllUnlockedOffenseUnits();

                    if (validOffenseUnits != null && validOffenseUnits.Count > 0)
                    {
                        // The cheapest unlocked offense unit sets the minimum. With no units it
                        // stays 0, so OK is enabled whenever nothing is pending.
                        minCommandPointCost = validOffenseUnits.Min(el => el.CommandPointCost);
                    }

                    // Remembered so that when storage later fills, the branch below closes the
                    // window.
                    m_bCommandPointsLessThanStorageDuringOpen = true;
                    swtCommandPointState.CurrentIndex = 1;

                    #region Missing Command Points

                    SwitchProxy swt1 = _factory.Create<SwitchProxy>(Name + "@swtCostVisible1");
                    // Index 0 shows the grind cost. The cost is hidden when no grind is due or
                    // production is already running.
                    swt1.CurrentIndex = m_fCurrentGrindCost > 0 && !m_CommandPointInfo.IsProducing(iCurrentBattleStep) ? 0 : 1;

                    LabelProxy lblCommandPointCost = _factory.Create<LabelProxy>(Name + "@lblCost1.lblText");
                    lblCommandPointCost.Text = Frontend.UI.Util.Numbers.Format(m_fCurrentGrindCost, Frontend.UI.Util.Numbers.ERoundingMode.Floor);
                    #endregion

                    #region Order Command Points

                    SwitchProxy swt2 = _factory.Create<SwitchProxy>(Name + "@swtCostVisible2");
                    // The premium cost is hidden when it is zero. This label rounds up, while the
                    // grind label above rounds down.
                    swt2.CurrentIndex = m_fTotalPremiumCost > 0 ? 0 : 1;

                    LabelProxy lblSpecialCost = _factory.Create<LabelProxy>(Name + "@lblCost2.lblText");
                    lblSpecialCost.Text = Frontend.UI.Util.Numbers.Format(m_fTotalPremiumCost, Frontend.UI.Util.Numbers.ERoundingMode.Ceiling);
                    // Red warns that spendable premium is below the total. The order click then
                    // opens the missing-currency window instead of ordering.
                    lblSpecialCost.Color = premiumAmount < m_fTotalPremiumCost ? "CodeRed" : "CodeWhite";

                    ButtonProxy btnOkProxy = _factory.Create<ButtonProxy>(Name + "@btnOk");
                    // OK needs enough points for at least the cheapest unit: storage 5 against a
                    // minimum cost of 5 enables it. While an order waits for the server, both
                    // buttons are disabled.
                    btnOkProxy.Enabled = commandPointStorage >= minCommandPointCost && !m_bPendingServerResponse;

                    ButtonProxy orderCommandPointsProxy = _factory.Create<ButtonProxy>(Name + "@btnOrderCommandPoints");
                    orderCommandPointsProxy.Enabled = !m_bPendingServerResponse;

                    SwitchProxy switchFreeSpeedup = _factory.Create<SwitchProxy>(Name + "@swtFreeSpeedup");
                    // Index 1 is chosen only when the total premium is zero and either no grind is
                    // due or production is already running.
                    switchFreeSpeedup.CurrentIndex = m_fTotalPremiumCost > 0 || (m_fCurrentGrindCost > 0 && !m_CommandPointInfo.IsProducing(iCurrentBattleStep)) ? 0 : 1;
                    #endregion
                }
                else
                {
                    // With full storage, only a pending order disables OK.
                    ButtonProxy btnOkProxy = _factory.Create<ButtonProxy>(Name + "@btnOk");
                    btnOkProxy.Enabled = !m_bPendingServerResponse;

                    swtCommandPointState.CurrentIndex = 0;

                    // Closes automatically when storage has reached maximum after the window had
                    // seen it lower. m_Callback is not invoked on this path.
                    if(m_bCommandPointsLessThanStorageDuringOpen)
                    {
                        Close(); 
                    }
                }
            }
        }

        /// <summary>
        /// Runs every UI tick so the displayed costs and button states follow the changing storage
        /// while the window is open.
        /// </summary>
        public override void OnUIUpdateTick()
        {
            base.OnUIUpdateTick();
            UpdateCommandPointState();
        }

        /// <summary>
        /// Grind needed to refill the missing command points at the main base's offense research
        /// level. Math.Max keeps the shortfall at 0 when storage is at or above maximum, e.g.
        /// maximum 100 and storage 100 exchange an amount of 0.
        /// </summary>
        private double GetCurrentRestoreCosts()
        {
            IBase mainBase = DataManager.OwnPlayer.GetBase(DataManager.OwnPlayer.MainBase);
            short iResearchLevel = mainBase.GetOffenseResearchLevel();
            double fMaxCommandPoints = DataManager.OwnPlayer.CommandPointResourceMaxStorage;

            double commandPointsStorage = m_CommandPointInfo.GetValue(DataManager.GetCurrentServerStep());
            return MDMain.Instance.Exchange.GetExchangeAmount(EResourceType.CommandPoints, EResourceType.GrindResource, Math.Max(0, fMaxCommandPoints - commandPointsStorage), iResearchLevel);
        }

        #region Observers

        /// <summary>
        /// The change reason is ignored; every player change triggers a full refresh.
        /// </summary>
        private void OnPlayerChanged(ChangeReason reason)
        {
            UpdateCommandPointState();
        }

        #endregion

        #region Button States

        /// <summary>
        /// The second step of an order: asks the server to finish production, paying the speedup
        /// premium cast to long. Nothing is sent when the predicted step is not positive;
        /// m_bPendingServerResponse then stays set until Close.
        /// </summary>
        private void FinishCommandPointProduction()
        {
            long iCurrentBattleStep = DataManager.GetCurrentServerStep();
            // Predicted server step at which the amount m_CommandPointInfo.Storage becomes
            // available, based on the current step.
            long iTimeCommandPointMaxStorageReached = m_CommandPointInfo.PredictResourceAvailabilityStep(iCurrentBattleStep, m_CommandPointInfo.Storage);

            if (iTimeCommandPointMaxStorageReached > 0)
            {
                PointsContainer pointsContainer = Application.Instance.MainUI.MainWindow.CommandPointsContainer;
                pointsContainer.PendingServerCallback = true;
                // The server callback clears the points container's pending flag, closes this
                // window and reports true so the attack proceeds, then updates achievements.
                DataManager.OwnPlayer.FinishResourceProduction(EResourceType.CommandPoints, (long)m_fPremiumCostsForSpeedup, () =>
                {
                    pointsContainer.PendingServerCallback = false;                    
    

                    Close();
                    m_Callback(true);
                    AchievementController.Instance.UpdateCurrentAchievement(false);
                });
            }
        }

        #endregion

        #region EventHandlers

        /// <summary>
        /// Buttons are matched by Contains on the source path, tested in this order, so btnOk wins
        /// over the later checks.
        /// </summary>
        private void OnButtonClicked(EventProperties _eventProperties)
        {
            /*************************** Start Revert ***************************/
            if (Version.UseOldVersion)
            {
                OnButtonClickedRevert(_eventProperties);
                return;
            }
            /*************************** End Revert ***************************/

            if (_eventProperties.SourcePath.Contains("btnOk"))
            {
                // OK closes before reporting true, so the callback runs after the window has been
                // torn down.
                Close();
                m_Callback(true);
            }
            else if (_eventProperties.SourcePath.Contains("btnClose"))
            {
                Close();
                m_Callback(false);
            }
            else if (_eventProperties.SourcePath.Contains("btnOrderCommandPoints") && !m_bPendingServerResponse)
            {
                // Compares against the total from the latest update. If the player is short, the
                // missing-currency window asks for the whole total, not the difference.
                long spendablePremiumAmount = DataManager.User.Inventory.GetSpendablePremiumCurrency();
                if (m_fTotalPremiumCost > spendablePremiumAmount)
                {
                    string title = Localization.Translate("AttackBaseMissingResourcesConfirmationWindowTitleGotoShop");
                    string message = Localization.Translate("AttackBaseMissingResourcesConfirmationWindowMessageGotoShop");
                    Application.Instance.MainUI.OpenMissingCurrencyWindow(title, message, new MDResourceAmount { Amount = m_fTotalPremiumCost, Id = EResourceType.Premium }, null);
                }
                else
                {
                    // Shows the loading state, marks the order as pending and recomputes costs
                    // before sending anything. It then refreshes button states so both buttons are
                    // disabled at once.
                    NuiManager.Instance.SendUpdate(factory =>
                    {
                        m_lgCommandPoints.ShowLoadingState(true, factory);
                    });
                    m_bPendingServerResponse = true;
                    UpdateRestoreFinishCosts();

                    long iCurrentBattleStep = DataManager.GetCurrentServerStep();
                    UpdateCommandPointState();

                    // If production is already running, only the finish request is needed.
                    // Otherwise production is started first, paying the grind plus premium for
                    // missing grind, and the finish request follows in the start callback.
                    if (m_CommandPointInfo.IsProducing(iCurrentBattleStep))
                    {
                        FinishCommandPointProduction();
                    }
                    else
                    {
                        PointsContainer pointsContainer = Application.Instance.MainUI.MainWindow.CommandPointsContainer;
                        
                        IBase mainBase = DataManager.OwnPlayer.GetBase(DataManager.OwnPlayer.MainBase);
                        short iResearchLevel = mainBase.GetOffenseResearchLevel();
                        // Recomputed from current storage rather than taken from
                        // m_fCurrentGrindCost, so it holds the full restore cost even when the
                        // player holds less grind.
                        MDResourceAmount grindCost = new MDResourceAmount { Amount = GetCurrentRestoreCosts(), Id = EResourceType.GrindResource };
                        pointsContainer.PendingServerCallback = true;
                        // The callback refreshes the snapshot before finishing, so
                        // FinishCommandPointProduction works from the resource state after the
                        // start request.
                        DataManager.OwnPlayer.StartResourceProduction(EResourceType.CommandPoints, (long)m_fPremiumCostsForMissingGrind, grindCost, iResearchLevel, () =>
                        {
                            pointsContainer.PendingServerCallback = false;
                            AchievementController.Instance.UpdateCurrentAchievement(false);
                            UpdateCommandPointState();
                            FinishCommandPointProduction();
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Compares SourceName exactly, unlike the Contains matching for enabled clicks. Only the
        /// disabled OK button gets feedback: a fading red error about missing command points.
        /// </summary>
        private void OnButtonDisabledClicked(EventProperties _eventProperties)
        {
            if (_eventProperties.SourceName == "btnOk")
            {
                Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("AttackErrorMissingCommandPoints"), "CodeRed");
            }
        }

        #endregion

        /*************************** Start Revert ***************************/
        #region Revert Button States
        
        private void UpdateCommandPointButtonsRevert(ProxyFactory _factory)
        {
            // Used when Version.UseOldVersion is set; it matches UpdateCommandPointButtons except
            // at the OK button. There OK needs storage strictly above the cheapest unit cost, so
            // storage 5 against a cost of 5 keeps it disabled.
            long iCurrentBattleStep = DataManager.GetCurrentServerStep();
            if (DataManager.OwnPlayer != null)
            {
                SwitchProxy swtCommandPointState = _factory.Create<SwitchProxy>(Name + "@swtCommandPointState");
                long premiumAmount = DataManager.User.Inventory.GetSpendablePremiumCurrency();

                double commandPointStorage = m_CommandPointInfo.GetValue(iCurrentBattleStep);

                if (commandPointStorage < DataManager.OwnPlayer.CommandPointResourceMaxStorage)
                {
                    double minCommandPointCost = 0;
                    List<MDUnit> validOffenseUnits = DataManager.OwnPlayer.GetAllUnlockedOffenseUnits();

                    if (validOffenseUnits != null && validOffenseUnits.Count > 0)
                    {
                        minCommandPointCost = validOffenseUnits.Min(el => el.CommandPointCost);
                    }

                    m_bCommandPointsLessThanStorageDuringOpen = true;
                    swtCommandPointState.CurrentIndex = 1;

                    #region Missing Command Points

                    SwitchProxy swt1 = _factory.Create<SwitchProxy>(Name + "@swtCostVisible1");
                    swt1.CurrentIndex = m_fCurrentGrindCost > 0 && !m_CommandPointInfo.IsProducing(iCurrentBattleStep) ? 0 : 1;

                    LabelProxy lblCommandPointCost = _factory.Create<LabelProxy>(Name + "@lblCost1.lblText");
                    lblCommandPointCost.Text = Frontend.UI.Util.Numbers.Format(m_fCurrentGrindCost, Frontend.UI.Util.Numbers.ERoundingMode.Floor);
                    #endregion

                    #region Order Command Points

                    SwitchProxy swt2 = _factory.Create<SwitchProxy>(Name + "@swtCostVisible2");
                    swt2.CurrentIndex = m_fTotalPremiumCost > 0 ? 0 : 1;

                    LabelProxy lblSpecialCost = _factory.Create<LabelProxy>(Name + "@lblCost2.lblText");
                    lblSpecialCost.Text = Frontend.UI.Util.Numbers.Format(m_fTotalPremiumCost, Frontend.UI.Util.Numbers.ERoundingMode.Ceiling);
                    lblSpecialCost.Color = premiumAmount < m_fTotalPremiumCost ? "CodeRed" : "CodeWhite";

                    ButtonProxy btnOkProxy = _factory.Create<ButtonProxy>(Name + "@btnOk");
                    btnOkProxy.Enabled = commandPointStorage > minCommandPointCost && !m_bPendingServerResponse;

                    ButtonProxy orderCommandPointsProxy = _factory.Create<ButtonProxy>(Name + "@btnOrderCommandPoints");
                    orderCommandPointsProxy.Enabled = !m_bPendingServerResponse;

                    SwitchProxy switchFreeSpeedup = _factory.Create<SwitchProxy>(Name + "@swtFreeSpeedup");
                    switchFreeSpeedup.CurrentIndex = m_fTotalPremiumCost > 0 || (m_fCurrentGrindCost > 0 && !m_CommandPointInfo.IsProducing(iCurrentBattleStep)) ? 0 : 1;
                    #endregion
                }
                else
                {
                    ButtonProxy btnOkProxy = _factory.Create<ButtonProxy>(Name + "@btnOk");
                    btnOkProxy.Enabled = !m_bPendingServerResponse;

                    swtCommandPointState.CurrentIndex = 0;

                    // Same auto-close rule as in UpdateCommandPointButtons: the window closes
                    // without invoking m_Callback.
                    if (m_bCommandPointsLessThanStorageDuringOpen)
                    {
                        Close();
                    }
                }
            }
        }
        #endregion
        
        #region Revert EventHandlers

        /// <summary>
        /// Used when Version.UseOldVersion is set; it follows the same click flow as
        /// OnButtonClicked.
        /// </summary>
        private void OnButtonClickedRevert(EventProperties _eventProperties)
        {
            if (_eventProperties.SourcePath.Contains("btnOk"))
            {
                Close();
                m_Callback(true);
            }
            else if (_eventProperties.SourcePath.Contains("btnClose"))
            {
                Close();
                m_Callback(false);
            }
            else if (_eventProperties.SourcePath.Contains("btnOrderCommandPoints") && !m_bPendingServerResponse)
            {
                long spendablePremiumAmount = DataManager.User.Inventory.GetSpendablePremiumCurrency();
                if (m_fTotalPremiumCost > spendablePremiumAmount)
                {
                    string title = Localization.Translate("AttackBaseMissingResourcesConfirmationWindowTitleGotoShop");
                    string message = Localization.Translate("AttackBaseMissingResourcesConfirmationWindowMessageGotoShop");
                    // Here OpenMissingCurrencyWindow is called without the trailing null argument
                    // that OnButtonClicked passes.
                    Application.Instance.MainUI.OpenMissingCurrencyWindow(title, message, new MDResourceAmount { Amount = m_fTotalPremiumCost, Id = EResourceType.Premium });
                }
                else
                {
                    NuiManager.Instance.SendUpdate(factory =>
                    {
                        m_lgCommandPoints.ShowLoadingState(true, factory);
                    });
                    m_bPendingServerResponse = true;
                    UpdateRestoreFinishCosts();

                    long iCurrentBattleStep = DataManager.GetCurrentServerStep();
                    UpdateCommandPointState();

                    if (m_CommandPointInfo.IsProducing(iCurrentBattleStep))
                    {
                        FinishCommandPointProduction();
                    }
                    else
                    {
                        PointsContainer pointsContainer = Application.Instance.MainUI.MainWindow.CommandPointsContainer;
                        
                        IBase mainBase = DataManager.OwnPlayer.GetBase(DataManager.OwnPlayer.MainBase);
                        short iResearchLevel = mainBase.GetOffenseResearchLevel();
                        MDResourceAmount grindCost = new MDResourceAmount { Amount = GetCurrentRestoreCosts(), Id = EResourceType.GrindResource };
                        pointsContainer.PendingServerCallback = true;
                        DataManager.OwnPlayer.StartResourceProduction(EResourceType.CommandPoints, (long)m_fPremiumCostsForMissingGrind, grindCost, iResearchLevel, () =>
                        {
                            pointsContainer.PendingServerCallback = false;
                            AchievementController.Instance.UpdateCurrentAchievement(false);
                            UpdateCommandPointState();
                            FinishCommandPointProduction();
                        });
                    }
                }
            }
        }

        #endregion
        /*************************** End Revert ***************************/
    }
}
