/*
 * Runs the recon purchase popup of the region view, which has three rows, each pairing a single
 * scan setting with its multi counterpart (Normal/NormalMulti, Advanced/AdvancedMulti,
 * Expert/ExpertMulti). Open builds one ScanItem per configured scan setting from static data.
 * UpdateUI then pushes each row's texts and prices through NuiManager updates, and every UI tick
 * refreshes the free-use switches and countdowns. A buy click resolves its row and button to a
 * scan setting and picks free use, premium payment, own resources or a missing-resource dialog;
 * ScanItemCampsConfirmed then sends the server command. m_bWaitingForServerResponse is raised
 * while a scan or achievement request is pending, which disables the buy buttons and makes clicks
 * return early until OnScanItemCamps or OnAchievementSolved clears it.
 */
using GameStaticData;
using System;
using System.Collections.Generic;
using System.Linq;

using Frontend.Helper;
using Frontend.UI.Util;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SyraLin.Network;
using SyraLin.Localization;
using Frontend.Data;
using Frontend.DataExtensions;
using Frontend.Achievements.StepConditions;
using Frontend.Achievements;
using SimulationShared;

namespace Frontend.UI.Windows.Region
{
    public class ReconWindow : Window<RegionUI>, IAchievementDataProviderUIWindowOpen, IBtnBackBehaviour
    {
        /// <summary>
        /// Holds the localized texts and the cost of one scan setting, resolved once when the
        /// window opens; the free flag passed in only decides which of the two button texts gets
        /// filled.
        /// </summary>
        internal class ScanItem
        {
            public string LocalizedTitle;
            public string LocalizedSaleText;
            public string LocalizedDescription;
            public string LocalizedDescriptionShort;
            public string LocalizedButtonText;
            public string LocalizedButtonTextFree;
            public List<Tuple<EResourceType, int>> Costs;
            public EScanSetting Setting;

            /// <summary>
            /// Every text field starts as "" and is replaced only when the static data has a
            /// non-empty source string, so the labels receive "" rather than null for missing data.
            /// </summary>
            public ScanItem(MDScanSetting _mdSetting, EScanSetting _eSetting, bool _bIsFree)
            {
                Setting = _eSetting;
                LocalizedTitle = "";
                if (!string.IsNullOrEmpty(_mdSetting.DisplayName))
                {
                    LocalizedTitle = Localization.DynamicTranslate(_mdSetting.DisplayName);
                }

                LocalizedButtonText = "";
                LocalizedButtonTextFree = "";
                // The item referenced by the setting supplies the button text; if no item is
                // found, both button texts stay empty.
                MDItem mdItem = MDMain.Instance.Items.GetById(_mdSetting.Item.ReferenceId);
                if (mdItem != null)
                {
                    // Only one button text is filled: a free setting gets the "Free!" text and a
                    // paid one gets the buy text, while the other stays empty.
                    if (_bIsFree)
                    {
                        LocalizedButtonTextFree = Localization.Translate("Free!");
                    }
                    else
                    {
                        // The first effect of type MDItemEffectSpawnItemCamp supplies the shown
                        // amount, e.g. Amount 3 formats ItemButtonBuyX with "3"; without such an
                        // effect LocalizedButtonText stays empty.
                        MDItemEffectSpawnItemCamp mdEffectSpawnCamps =
                            (MDItemEffectSpawnItemCamp)mdItem.Effects.FirstOrDefault(_mdEffect => (_mdEffect is MDItemEffectSpawnItemCamp));

                        if (mdEffectSpawnCamps != null)
                        {
                            LocalizedButtonText = Localization.TranslateFormat("ItemButtonBuyX", mdEffectSpawnCamps.Amount.ToString());
                        }
                    }
                }

                LocalizedSaleText = "";
                if (!string.IsNullOrEmpty(_mdSetting.SaleText))
                {
                    LocalizedSaleText = Localization.DynamicTranslate(_mdSetting.SaleText);
                }

                LocalizedDescription = "";
                if (!string.IsNullOrEmpty(_mdSetting.Description))
                {
                    LocalizedDescription = Localization.DynamicTranslate(_mdSetting.Description);
                }

                // The short description falls back to the full description when the setting has no
                // short text of its own.
                LocalizedDescriptionShort = LocalizedDescription;
                if (!string.IsNullOrEmpty(_mdSetting.DescriptionShort))
                {
                    LocalizedDescriptionShort = Localization.DynamicTranslate(_mdSetting.DescriptionShort);
                }

                Costs = new List<Tuple<EResourceType, int>>();
                // The costs come from the level entry for the player's tech level, which is
                // derived from TechPower, so the prices reflect the player's state when the window
                // was opened.
                MDScanSettingLevelInformation mdLevelInformation =
                    _mdSetting.LevelInformation.GetById(MDPlayerTechLevel.TechLevelByTechPower(DataManager.OwnPlayer.TechPower));
                foreach (MDResourceAmount resourceCost in mdLevelInformation.ResourceCosts)
                {
                    // Fractional amounts are rounded up, e.g. 12.3 becomes 13. This integer is
                    // both displayed and later deducted by ScanItemCampsConfirmed.
                    Costs.Add(new Tuple<EResourceType, int>(resourceCost.Id, (int)Math.Ceiling(resourceCost.Amount)));
                }
                // Puts premium costs ahead of all others, e.g. [X, Premium] becomes [Premium, X];
                // two non-premium entries compare equal and keep no defined order.
                Costs.Sort((x, y) => ((x.Item1 == y.Item1) ? 0 : (x.Item1 == EResourceType.Premium ? -1 : (y.Item1 == EResourceType.Premium ? 1 : 0))));
                // Callers read only Costs[0], so a setting with more than one cost entry is
                // rejected with an exception; zero entries pass and leave Costs empty.
                if (Costs.Count > 1)
                {
                    throw new Exception("Resource checks support only one cost per item");
                }
            }

            /// <summary>
            /// No static state: nothing to clear on a version change.
            /// </summary>
            internal static void VersionChangeReset()
            {
            }
        };

        /// <summary>
        /// Per-row view state for rows 0 to 2. It is pushed to each row's swtOverview switch and
        /// read by GetUIWindowOpen to report whether any row shows its details.
        /// </summary>
        private Dictionary<int, EItemViewState> m_dItemStates;
        /// <summary>
        /// One ScanItem per scan setting, rebuilt by SetItemData on each Open; the UI methods index
        /// it by all six settings and throw KeyNotFoundException if one is missing.
        /// </summary>
        private Dictionary<EScanSetting, ScanItem> m_dItems;
        /// <summary>
        /// Set while a scan or achievement request awaits the server. It disables the buy buttons,
        /// switches the loading group on and makes both click handlers return early.
        /// </summary>
        private bool m_bWaitingForServerResponse;
        /// <summary>
        /// LoadedGroup widget of the buttons to control their visibility (ShowLoadedGroup will hide the buttons and show that widget)
        /// </summary>
        private Frontend.UI.Util.LoadedGroupController m_lgBuyButtons;

        /// <summary>
        /// Uses the same template path that PreloadElements registers, and shows the window on the
        /// Popup1 layer.
        /// </summary>
        public ReconWindow(RegionUI _ui) : base(_ui, "GUI/Region/ActivateReconWindow.raw.nui", EWindowLayer.Popup1, "", true) 
        {
            // Rows are pre-filled with OverView so that view toggles and GetUIWindowOpen find a
            // key for rows 0 to 2 even before Open runs.
            m_dItemStates = new Dictionary<int, EItemViewState>();
            for (int i = 0; i < 3; ++i)
            {
                m_dItemStates.Add(i, EItemViewState.OverView);
            }

            // Maps row button paths to achievement highlight names; only the first row's view
            // button and first buy button have non-empty entries.
            AchievementHighlightMap = new Dictionary<string, string>()
            {
                { ".Item0@btnView", "btnAniReconItemView" },
                { ".Item0@btnBuy0", "btnAniReconItemBuy" },
                { ".Item0@btnBuy1", "" },
                { ".Item1@btnView", "" },
                { ".Item1@btnBuy0", "" },
                { ".Item1@btnBuy1", "" },
                { ".Item2@btnView", "" },
                { ".Item2@btnBuy0", "" },
                { ".Item2@btnBuy1", "" }
            };
        }

        public static void PreloadElements(SyraLin.Util.PreloadTracker _tracker)
        {
            // Registers the same template path the constructor passes to the base class.
            AddTemplate(_tracker, "GUI/Region/ActivateReconWindow.raw.nui", false);
        }

        public void Open()
        {
            // The base Open runs first. The handlers, registrations and player subscription set up
            // below are undone again in Close.
            Open(false);

            BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);

            EventHandlers[EventType.ControlClicked] = this.OnButtonClicked;
            // The disabled-click handler is cleared here and only installed again by
            // TrySetForceClickMode when a guided force-click is active.
            EventHandlers[EventType.ControlDisabledClicked] = null;

            // UpdateButtonEnabledState, which SetItemData reaches through UpdateUI, calls
            // m_lgBuyButtons, so the update that creates the controller is issued before that one.
            NuiManager.Instance.SendUpdate((factory) =>
            {
                m_lgBuyButtons = new Frontend.UI.Util.LoadedGroupController(LoadedGroupController.ELoadedGroupControllerType.Custom, factory,
                    Name + "@lgLoading", null);
            });

            SetItemData();
            // Rows are reset to OverView on every open, so a row left in Details during an earlier
            // session starts collapsed.
            for (int i = 0; i < 3; ++i )
            {
                m_dItemStates[i] = EItemViewState.OverView;
                SetItemState(i, EItemViewState.OverView);
            }

            // make sure the achievements know that this window is opened
            AchievementController.Instance.RegisterDataProvider(this);
            // The window is registered first so that the achievement update already sees it as
            // open.
            AchievementController.Instance.UpdateCurrentAchievement(false);

            // force click?
            TrySetForceClickMode();
            // let's eventually hide a sign
            TrySetAchievementForceClickEnabledState(true);

            if (DataManager.OwnPlayer != null)
            {
                // Any player change re-runs UpdateUI. Close removes this subscription, so Open and
                // Close must stay paired to avoid double subscriptions.
                DataManager.OwnPlayer.OnChange += OnPlayerChanged;
            }
        }

        public override void OnUIUpdateTick()
        {
            base.OnUIUpdateTick();

            // Runs every UI tick so that the countdown labels in UpdateDynamicContent keep moving;
            // the static texts and prices are rewritten only by UpdateUI.
            NuiManager.Instance.SendUpdate((_factory) =>
            {
                UpdateDynamicContent(_factory);
            });
        }

        public void FullClean()
        {
            // Only releases the waiting flag, which re-enables clicks; the UI is not redrawn here.
            m_bWaitingForServerResponse = false;
        }

        public void Close()
        {
            // The IsOpen guard turns repeated Close calls into no-ops, so the deregistrations and
            // the removal of the OnChange handler happen once per Open.
            if (IsOpen)
            {
                Close(false);

                EventHandlers[EventType.ControlClicked] = null;

                BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);

                AchievementController.Instance.DeregisterDataProvider(this);
                AchievementController.Instance.UpdateCurrentAchievement(false);

                if (DataManager.OwnPlayer != null)
                {
                    DataManager.OwnPlayer.OnChange -= OnPlayerChanged;
                }
            }
        }

        private void SetItemData()
        {            
            // The dictionary is replaced even when there is no player, which leaves it empty and
            // skips UpdateUI.
            m_dItems = new Dictionary<EScanSetting, ScanItem>();

            GameState.IPlayer player = DataManager.OwnPlayer;
            if (player != null)
            {
                // Each ScanItem gets its free state from the server step at this moment; that
                // state only chooses its button text.
                long iCurrentStep = DataManager.GetCurrentServerStep();

                foreach (MDScanSetting scanSetting in MDMain.Instance.Globals.ScanSettings)
                {
                    // Dictionary.Add throws ArgumentException if two scan settings share an Id.
                    m_dItems.Add(scanSetting.Id, new ScanItem(scanSetting, scanSetting.Id, player.ScanItemIsFree(scanSetting.Id, iCurrentStep)));
                }

                // UpdateUI and UpdateDynamicContent look up all six settings by name, so exactly
                // six entries are required.
                if (m_dItems.Count != 6)
                {
                    // we need this amount for the current design, if the design changes this exception needs to be touched, too.
                    throw new Exception("Scan item counts differ!");
                }

                UpdateUI();
            }
        }

        private void UpdateUI()
        {
            // Everything is written in one NuiManager update, in this order: the static texts and
            // prices of the three rows, then the countdowns, then the buy button state.
            NuiManager.Instance.SendUpdate((_factory) =>
            {
                // Row 0 pairs Normal with NormalMulti, row 1 pairs Advanced with AdvancedMulti,
                // and row 2 pairs Expert with ExpertMulti; the same pairing is used in
                // UpdateDynamicContent and OnButtonClicked.
                UpdateScanItemStatic(_factory, 0, m_dItems[EScanSetting.Normal], m_dItems[EScanSetting.NormalMulti]);
                UpdateScanItemStatic(_factory, 1, m_dItems[EScanSetting.Advanced], m_dItems[EScanSetting.AdvancedMulti]);
                UpdateScanItemStatic(_factory, 2, m_dItems[EScanSetting.Expert], m_dItems[EScanSetting.ExpertMulti]);

                UpdateDynamicContent(_factory);
                UpdateButtonEnabledState(_factory);
            });
        }

        /// <summary>
        /// Writes the texts and prices of one row: _ItemNormal is the single scan and _ItemExtended
        /// is the multi scan shown in the same row. Widget paths are built from Name + ".Item" +
        /// index, e.g. row 2 addresses Name.Item2@lblItemName.
        /// </summary>
        private void UpdateScanItemStatic(ProxyFactory _factory, int _iIndex, ScanItem _ItemNormal, ScanItem _ItemExtended)
        {
            string sItemName = Name + ".Item" + _iIndex.ToString();

            // fill in static attributes of each item
            if (DataManager.OwnPlayer == null)
            {
                return;
            }

            bool bHasResources;

            LabelProxy proxyItemName = _factory.Create<LabelProxy>(sItemName + "@lblItemName");
            proxyItemName.Text = _ItemNormal.LocalizedTitle;

            SwitchProxy proxyAvailableState = _factory.Create<SwitchProxy>(sItemName + "@swtAvailability");
            // Index 2 is written first; UpdateDynamicContent runs later in the same update and
            // overrides it for the rows whose free or timer state needs another index.
            proxyAvailableState.CurrentIndex = 2; // deactivate only if it's time locked

            SwitchProxy proxyItem2Sale = _factory.Create<SwitchProxy>(sItemName + "@swtItem2Sale");
            // Index 1 is used when the multi scan has no sale text, and index 0 when it has one.
            proxyItem2Sale.CurrentIndex = string.IsNullOrEmpty(_ItemExtended.LocalizedSaleText) ? 1 : 0;

            LabelProxy proxyItemSale = _factory.Create<LabelProxy>(sItemName + "@lblSale");
            proxyItemSale.Text = _ItemExtended.LocalizedSaleText;

            LabelProxy proxyItemDescription = _factory.Create<LabelProxy>(sItemName + "@lblDescription");
            // The row description comes from the multi scan; UpdateDynamicContent later overwrites
            // row 0's label with the free-use text.
            proxyItemDescription.Text = _ItemExtended.LocalizedDescription;

            // costs
            if(_ItemNormal.Costs.Count > 0)
            {
                // Checks only the first cost entry, which is the only one ScanItem allows. For
                // example, a cost of 500 with 300 in stock sets both error switches to index 1.
                bHasResources = DataManager.OwnPlayer.HasResources(_ItemNormal.Costs[0].Item1, _ItemNormal.Costs[0].Item2);

                // main price - two of them since they are exchanged when pressing the button
                LabelProxy proxyItemMainPrice = _factory.Create<LabelProxy>(sItemName + "@icnlblItemMainPrice1.lblText");
                // The main price label and the swtResourceCosts1 label below show the same value
                // of the single scan.
                proxyItemMainPrice.Text = Numbers.Format(_ItemNormal.Costs[0].Item2);

                BitmapProxy proxyItemMainPriceIcon = _factory.Create<BitmapProxy>(sItemName + "@icnlblItemMainPrice1.imgIcon");
                proxyItemMainPriceIcon.Texture = MDResourceType.GetIcon(_ItemNormal.Costs[0].Item1);


                LabelProxy proxyItemResourcePrice = _factory.Create<LabelProxy>(sItemName + "@swtResourceCosts1.icnlblItemPrice1.lblText");
                proxyItemResourcePrice.Text = Numbers.Format(_ItemNormal.Costs[0].Item2);

                BitmapProxy proxyItemResourcePriceIcon = _factory.Create<BitmapProxy>(sItemName + "@swtResourceCosts1.icnlblItemPrice1.imgIcon");
                proxyItemResourcePriceIcon.Texture = MDResourceType.GetIcon(_ItemNormal.Costs[0].Item1);

                SwitchProxy proxyItemMainPriceError = _factory.Create<SwitchProxy>(sItemName + "@icnlblItemMainPrice1.swtError");
                SwitchProxy proxyItemResourcePriceError = _factory.Create<SwitchProxy>(sItemName + "@swtResourceCosts1.icnlblItemPrice1.swtError");
                proxyItemMainPriceError.CurrentIndex = bHasResources ? 0 : 1;
                proxyItemResourcePriceError.CurrentIndex = bHasResources ? 0 : 1;
            }

            // The multi scan's price fills only the swtResourceCosts2 widgets; it has no main
            // price label.
            if(_ItemExtended.Costs.Count > 0)
            {
                bHasResources = DataManager.OwnPlayer.HasResources(_ItemExtended.Costs[0].Item1, _ItemExtended.Costs[0].Item2);

                LabelProxy proxyItemResourcePrice = _factory.Create<LabelProxy>(sItemName + "@swtResourceCosts2.icnlblItemPrice1.lblText");
                proxyItemResourcePrice.Text = Numbers.Format(_ItemExtended.Costs[0].Item2);

                BitmapProxy proxyItemResourcePriceIcon = _factory.Create<BitmapProxy>(sItemName + "@swtResourceCosts2.icnlblItemPrice1.imgIcon");
                proxyItemResourcePriceIcon.Texture = MDResourceType.GetIcon(_ItemExtended.Costs[0].Item1);

                SwitchProxy proxyItemResourcePriceError = _factory.Create<SwitchProxy>(sItemName + "@swtResourceCosts2.icnlblItemPrice1.swtError");
                proxyItemResourcePriceError.CurrentIndex = bHasResources ? 0 : 1;
            }
        }

        /// <summary>
        /// While a request is pending, both buy buttons are disabled and m_lgBuyButtons shows its
        /// loading state; clearing the flag and calling UpdateUI restores them.
        /// </summary>
        private void UpdateButtonEnabledState(ProxyFactory _factory)
        {
            ButtonProxy proxyButton = _factory.Create<ButtonProxy>(Name + "@btnBuy0");
            proxyButton.Enabled = !m_bWaitingForServerResponse;
            proxyButton = _factory.Create<ButtonProxy>(Name + "@btnBuy1");
            proxyButton.Enabled = !m_bWaitingForServerResponse;

            // show/hide loaded groups
            m_lgBuyButtons.ShowLoadingState(m_bWaitingForServerResponse, _factory);
        }

        /// <summary>
        /// Switches a row between its priced and its free display for the given server step, where
        /// index 1 means free and 0 means priced. swtResourceCosts and swtResourceCosts1 follow the
        /// single scan, and swtResourceCosts2 follows the multi scan.
        /// </summary>
        private void UpdateFreeScanState(ProxyFactory _factory, int _iIndex,
            ScanItem _ItemNormal, ScanItem _ItemExtended, long _iCurrentStep)
        {
            if (DataManager.OwnPlayer != null)
            {
                GameState.IPlayer player = DataManager.OwnPlayer;
                string sItemName = Name + ".Item" + _iIndex.ToString();

                bool bNormalFree = player.ScanItemIsFree(_ItemNormal.Setting, _iCurrentStep);
                bool bExtendedFree = player.ScanItemIsFree(_ItemExtended.Setting, _iCurrentStep);

                SwitchProxy proxyButtonResourceCosts = _factory.Create<SwitchProxy>(sItemName + "@swtResourceCosts");
                SwitchProxy proxyButtonResourceCosts1 = _factory.Create<SwitchProxy>(sItemName + "@swtResourceCosts1");
                SwitchProxy proxyButtonResourceCosts2 = _factory.Create<SwitchProxy>(sItemName + "@swtResourceCosts2");
                proxyButtonResourceCosts.CurrentIndex = bNormalFree ? 1 : 0;
                proxyButtonResourceCosts1.CurrentIndex = bNormalFree ? 1 : 0;
                proxyButtonResourceCosts2.CurrentIndex = bExtendedFree ? 1 : 0;

                LabelProxy proxyLblBuy0 = _factory.Create<LabelProxy>(sItemName + "@btnBuy0.lblText");
                // Picks the text that matches the current free state from the two texts prepared
                // in ScanItem.
                proxyLblBuy0.Text = bNormalFree ? _ItemNormal.LocalizedButtonTextFree : _ItemNormal.LocalizedButtonText;
                LabelProxy proxyLblBuy1 = _factory.Create<LabelProxy>(sItemName + "@btnBuy1.lblText");
                proxyLblBuy1.Text = bExtendedFree ? _ItemExtended.LocalizedButtonTextFree : _ItemExtended.LocalizedButtonText;
            }
        }

        /// <summary>
        /// Runs on every UI tick. It refreshes the free-or-priced switches of all rows, then sets
        /// each row's availability switch, info labels and countdown from the player's free-use
        /// counters and last use steps.
        /// </summary>
        private void UpdateDynamicContent(ProxyFactory _factory)
        {
            if (DataManager.OwnPlayer != null)
            {
                GameState.IPlayer player = DataManager.OwnPlayer;

                long iCurrentStep = DataManager.GetCurrentServerStep();

                UpdateFreeScanState(_factory, 0, m_dItems[EScanSetting.Normal], m_dItems[EScanSetting.NormalMulti], iCurrentStep);
                UpdateFreeScanState(_factory, 1, m_dItems[EScanSetting.Advanced], m_dItems[EScanSetting.AdvancedMulti], iCurrentStep);
                UpdateFreeScanState(_factory, 2, m_dItems[EScanSetting.Expert], m_dItems[EScanSetting.ExpertMulti], iCurrentStep);

                // normal free recon contextual information
                String sItemName = Name + ".Item0";

                LabelProxy proxyDescription = _factory.Create<LabelProxy>(sItemName + "@lblDescription");
                // Replaces row 0's description with the configured number of free normal scans per
                // interval, overriding the multi description written by UpdateScanItemStatic.
                proxyDescription.Text = Localization.TranslateFormat("ScanItemNormalFirstXFree", MDMain.Instance.Globals.ScanItemCampsNormalFreeAmountPerIntervall);

                SwitchProxy proxyAvailability = _factory.Create<SwitchProxy>(sItemName + "@swtAvailability");
                SwitchProxy proxyItemInfo1State = _factory.Create<SwitchProxy>(sItemName + "@swtItemInfo1");
                proxyItemInfo1State.CurrentIndex = 0;
                SwitchProxy proxyItemInfo2State = _factory.Create<SwitchProxy>(sItemName + "@swtItemInfo2");
                proxyItemInfo2State.CurrentIndex = 1;

                LabelProxy proxyLblAvailability = _factory.Create<LabelProxy>(sItemName + "@lblAvailability");
                LabelProxy proxyLblItemInfo1 = _factory.Create<LabelProxy>(sItemName + "@lblItemInfo1");
                LabelProxy proxyLblItemInfo2 = _factory.Create<LabelProxy>(sItemName + "@lblItemInfo2");
                proxyLblItemInfo1.Text = "";
                // Both info labels are cleared on every tick; the branches below fill only what
                // their state needs.
                proxyLblItemInfo2.Text = ""; // won't be showned, lbl is in switch, but shows default, therefore clear

                // Remaining steps until the next free normal scan: the delay converted to steps,
                // minus the steps since the last use. Example: a 600-step delay, current step 1000
                // and last use at step 700 give 600 - 1000 + 700 = 300, so the timer branch runs;
                // from step 1300 on the value is 0 or less.
                long iUseDelay = DataManager.GetStepsForSeconds(MDMain.Instance.Globals.ScanItemCampsNormalPerUseDelaySeconds) - iCurrentStep + player.ScanItemCampsNormalUseStep;
                // The checks run in order: no free uses left wins over a running delay, and a
                // running delay wins over the free check.
                if (player.ScanItemCampsNormalAmountLeft == 0)
                {
                    proxyLblItemInfo1.Text = proxyLblAvailability.Text = Localization.Translate("ScanItemsFreeChancesDepleted");
                    proxyAvailability.CurrentIndex = 1; // deactivated
                }
                else if (iUseDelay > 0L)
                {
                    proxyAvailability.CurrentIndex = 0; // activated; ALWAYS Switch to activated FIRST to make sure the time marker gets visible

                    // The same formatted time goes to the time marker and into the
                    // ReconAvailableInX info text.
                    String sTime = Time.FormatSeconds(iUseDelay, false, false);
                    LabelProxy proxyTimeLabel = _factory.Create<LabelProxy>(sItemName + "@TimeLabel.lblText");

                    proxyTimeLabel.Text = sTime;
                    proxyLblItemInfo1.Text = Localization.TranslateFormat("ReconAvailableInX", sTime);
                }
                else if (player.ScanItemIsFree(EScanSetting.Normal, iCurrentStep))
                {
                    // With more than one free use per interval the row shows "X of Y left", e.g. 2
                    // of 3, in the deactivated look. With exactly one, it shows the activated look
                    // without a time marker. If none of the three branches matches, this method
                    // leaves the availability switch untouched.
                    if (MDMain.Instance.Globals.ScanItemCampsNormalFreeAmountPerIntervall > 1)
                    {
                        proxyLblItemInfo1.Text = proxyLblAvailability.Text = Localization.TranslateFormat("ScanItemsXofYLeft",
                            player.ScanItemCampsNormalAmountLeft, MDMain.Instance.Globals.ScanItemCampsNormalFreeAmountPerIntervall);

                        proxyAvailability.CurrentIndex = 1; // deactivated
                    }
                    else
                    {
                        proxyAvailability.CurrentIndex = 2; // show 'activated' state but don't show the time sign
                    }
                }

                // advanced recon contextual information
                sItemName = Name + ".Item1";

                proxyAvailability = _factory.Create<SwitchProxy>(sItemName + "@swtAvailability");
                proxyItemInfo1State = _factory.Create<SwitchProxy>(sItemName + "@swtItemInfo1");
                proxyLblItemInfo1 = _factory.Create<LabelProxy>(sItemName + "@lblItemInfo1");
                proxyLblItemInfo2 = _factory.Create<LabelProxy>(sItemName + "@lblItemInfo2");
                // Row 1 always shows the multi scan's short description as its second info text.
                proxyLblItemInfo2.Text = m_dItems[EScanSetting.AdvancedMulti].LocalizedDescriptionShort;

                // While the advanced scan is free, the row shows the deactivated look and info
                // switch 1. Otherwise the countdown is computed like row 0's, from the advanced
                // delay and the advanced last use step.
                if (player.ScanItemIsFree(EScanSetting.Advanced, iCurrentStep))
                {
                    proxyAvailability.CurrentIndex = 1; // deactivated
                    proxyItemInfo1State.CurrentIndex = 1;
                }
                else
                {
                    proxyAvailability.CurrentIndex = 0; // activated; ALWAYS Switch to activated FIRST to make sure the time marker gets visible
                    proxyItemInfo1State.CurrentIndex = 0;

                    iUseDelay = DataManager.GetStepsForSeconds(MDMain.Instance.Globals.ScanItemCampsAdvancedFreeUseDelaySeconds) - iCurrentStep + player.ScanItemCampsAdvancedUseStep;
                    String sTime = Time.FormatSeconds(iUseDelay, false, false);
                    LabelProxy proxyTimeLabel = _factory.Create<LabelProxy>(sItemName + "@TimeLabel.lblText");
                    proxyTimeLabel.Text = sTime;

                    proxyLblItemInfo1.Text = Localization.TranslateFormat("ReconAvailableInX", sTime);
                }

                // expert recon contextual information
                sItemName = Name + ".Item2";
               
                proxyAvailability = _factory.Create<SwitchProxy>(sItemName + "@swtAvailability");
                proxyItemInfo1State = _factory.Create<SwitchProxy>(sItemName + "@swtItemInfo1");
                proxyLblItemInfo1 = _factory.Create<LabelProxy>(sItemName + "@lblItemInfo1");
                proxyLblItemInfo2 = _factory.Create<LabelProxy>(sItemName + "@lblItemInfo2");
                // Mirrors row 1, using the expert delay setting, the expert last use step and the
                // expert multi scan's short description.
                proxyLblItemInfo2.Text = m_dItems[EScanSetting.ExpertMulti].LocalizedDescriptionShort;

                if (player.ScanItemIsFree(EScanSetting.Expert, iCurrentStep))
                {
                    proxyAvailability.CurrentIndex = 1; // deactivated
                    proxyItemInfo1State.CurrentIndex = 1;
                }
                else
                {
                    proxyAvailability.CurrentIndex = 0; // activated; ALWAYS Switch to activated FIRST to make sure the time marker gets visible
                    proxyItemInfo1State.CurrentIndex = 0;

                    iUseDelay = DataManager.GetStepsForSeconds(MDMain.Instance.Globals.ScanItemCampsExpertFreeUseDelaySeconds) - iCurrentStep + player.ScanItemCampsExpertUseStep;
                    String sTime = Time.FormatSeconds(iUseDelay, false, false);
                    LabelProxy proxyTimeLabel = _factory.Create<LabelProxy>(sItemName + "@TimeLabel.lblText");
                    proxyTimeLabel.Text = sTime; 
                  
                    proxyLblItemInfo1.Text = Localization.TranslateFormat("ReconAvailableInX", sTime);
                }
            }
        }

        /// <summary>
        /// The enum value is used directly as the swtOverview index, so the order of OverView and
        /// Details must match the order of that switch's children.
        /// </summary>
        private void SetItemState(int _iIndex, EItemViewState _eState)
        {
            NuiManager.Instance.SendUpdate((_factory) =>
            {
                SwitchProxy proxyItemView = _factory.Create<SwitchProxy>(Name + ".Item" + _iIndex.ToString() + "@swtOverview");
                proxyItemView.CurrentIndex = (int)_eState;
            });
        }

        private void OnPlayerChanged(ChangeReason reason)
        {
            // The change reason is ignored; every change triggers a full UpdateUI, which redraws
            // the prices, error markers and countdowns.
            UpdateUI();
        }

        void IBtnBackBehaviour.OnBtnBackPressed()
        {
            // Close already updates the current achievement when the window was open; this second
            // update runs whether or not Close acted.
            Close();
            AchievementController.Instance.UpdateCurrentAchievement(false);
        }

        private void OnButtonClicked(EventProperties _eventProperties)
        {
            // When Version.UseOldVersion is set, every click goes to OnButtonClicked_old and
            // nothing below runs.
            if (Version.UseOldVersion)
            {
                OnButtonClicked_old(_eventProperties);
                return;
            }

            // Ignoring clicks while waiting keeps a second buy or achievement request from being
            // sent before the first one answers.
            if (m_bWaitingForServerResponse)
            {
                return;
            }

            // Determine which item was clicked ("Item" path prefix, index == row)
            int index = -1;

            // The branch is chosen by substring of the source path, checked in this order: close,
            // view toggle, back, buy.
            if (_eventProperties.SourcePath.Contains("btnClose"))
            {
                Close();
                AchievementController.Instance.UpdateCurrentAchievement(false);
            }
            else if (_eventProperties.SourcePath.Contains("btnView"))
            {
                // btnView toggles the row between OverView and Details. A parsed row index outside
                // 0 to 2 throws KeyNotFoundException on the dictionary read.
                if (GetIndexFromPath(_eventProperties.SourcePath, "Item", out index))
                {
                    EItemViewState state = (m_dItemStates[index] == EItemViewState.OverView) ? EItemViewState.Details : EItemViewState.OverView;
                    m_dItemStates[index] = state;

                    SetItemState(index, state);
                    AchievementController.Instance.UpdateCurrentAchievement(false);
                }
            }
            else if (_eventProperties.SourcePath.Contains("btnBack"))
            {
                // btnBack always returns the row to OverView and writes the index without reading
                // it first.
                if (GetIndexFromPath(_eventProperties.SourcePath, "Item", out index))
                {
                    EItemViewState state = EItemViewState.OverView;
                    m_dItemStates[index] = state;

                    SetItemState(index, state);
                    AchievementController.Instance.UpdateCurrentAchievement(false);
                }
            }
            else if (_eventProperties.SourcePath.Contains("btnBuy"))
            {
                // At or below this FTUE progress value, a buy click buys no scan: it marks
                // achievement 160 as solved and waits for OnAchievementSolved, with the buy
                // buttons disabled meanwhile.
                if (DataManager.OwnPlayer.FTUEProgress <= 4200)
                {
                    m_bWaitingForServerResponse = true;
                    UpdateUI();

                    DataManager.OwnPlayer.SetAchievementSolved(160, OnAchievementSolved);
                }
                else if (UI.View.RadarScanIsRunning())
                {
                    Close();
                    Application.Instance.MainUI.ShowFadingErrorText(
                        Localization.Translate("ScanErrorScanInProgress"),
                        "CodeRed"
                        );
                }
                else
                {
                    // Both the row index, from the segment starting with "Item", and the button
                    // index, from the segment starting with "btnBuy", must parse; otherwise the
                    // click sends nothing.
                    int iButtonIndex = -1;
                    if (GetIndexFromPath(_eventProperties.SourcePath, "Item", out index)
                        && GetIndexFromPath(_eventProperties.SourcePath, "btnBuy", out iButtonIndex))
                    {
                        EScanSetting eSetting = EScanSetting.None;

                        // there's 2 buttons: One for single and one for multi
                        if (index == 0)
                        {
                            // Button 0 selects the single scan and any other button index selects
                            // the multi scan, e.g. row 1 with button 1 gives AdvancedMulti. A row
                            // other than 0 to 2 leaves None, and nothing is sent.
                            eSetting = (iButtonIndex == 0 ? EScanSetting.Normal : EScanSetting.NormalMulti);
                        }
                        else if (index == 1)
                        {
                            eSetting = (iButtonIndex == 0 ? EScanSetting.Advanced : EScanSetting.AdvancedMulti);
                        }
                        else if (index == 2)
                        {
                            eSetting = (iButtonIndex == 0 ? EScanSetting.Expert : EScanSetting.ExpertMulti);
                        }

                        if (eSetting != EScanSetting.None && DataManager.OwnPlayer != null)
                        {
                            GameState.IPlayer player = DataManager.OwnPlayer;

                            long iMaxPremiumToSpend = 0;         // HQ uses a max premium, so all others also support this (may still be overridden if premium is chosen)
                            long iPremiumAmount = DataManager.User.Inventory.GetSpendablePremiumCurrency();    // current premium resources (isHardcurrency)

                            // Reads the single cost entry, which requires every setting to carry
                            // one, since ScanItem lets Costs be empty.
                            Tuple<EResourceType, int> cCosts = m_dItems[eSetting].Costs[0];
                            // When this flag ends up set, ScanItemCampsConfirmed is called
                            // directly at the end of this block; none of the branches that set it
                            // open a window.
                            bool bShowConfirmationWindow = false;
                            bool bFree = player.ScanItemIsFree(eSetting, DataManager.GetCurrentServerStep());

                            // A free scan is sent with a premium limit of 0, and
                            // ScanItemCampsConfirmed then removes no resources.
                            if(bFree)
                            {
                                bShowConfirmationWindow = true;
                            }
                            else if (cCosts.Item1 == EResourceType.Premium)
                            {
                                // just force usage of premium as payment if the recon will be paid with premium, to skip the conf. win ordering the player to pay with premium
                                iMaxPremiumToSpend = cCosts.Item2;

                                // if player don't have enough premium, open the "go to shop" confirmation window
                                if (iPremiumAmount < iMaxPremiumToSpend)
                                {
                                    MDResourceAmount mdResCosts = new MDResourceAmount();
                                    mdResCosts.Id = EResourceType.Premium;
                                    mdResCosts.Amount = iMaxPremiumToSpend - iPremiumAmount;

                                    UI.OpenMissingCurrencyWindow(
                                        Localization.Translate("ScanItemCampConfirmationWindowTitleGotoShop"),
                                        Localization.TranslateFormat("ScanItemCampConfirmationWindowMessageGotoShop",
                                        Numbers.Format(mdResCosts.Amount, Numbers.ERoundingMode.Floor),
                                        Localization.DynamicTranslate(MDResourceType.GetDisplayName(EResourceType.Premium))),
                                        mdResCosts,
                                        null
                                        );

                                    // close this Window
                                    Close();
                                    return;
                                }

                                bShowConfirmationWindow = true;
                            }
                            else if (player.HasResources(cCosts.Item1, cCosts.Item2))
                            {
                                bShowConfirmationWindow = true;
                            }
                            else
                            {
                                // Without enough of a non-premium resource, the shortfall is
                                // priced in premium at the player's HQ level and shown in a
                                // dialog, e.g. a cost of 100 with 40 in stock leaves 60 missing.
                                double dResourceAmount = player.GetResourceCount(cCosts.Item1);
                                double dResourceAmountMissing = cCosts.Item2 - dResourceAmount;

                                EResourceType resourceType = cCosts.Item1;
                                double dTotalCosts = (double)cCosts.Item2;

                                String sHQResName = Localization.DynamicTranslate(MDResourceType.GetDisplayName(EResourceType.Premium));
                                int iHQLevel = player.GetMainBase().PlayerHqLevel;
                                int iPremiumCost = (int)MDMain.Instance.Exchange.GetPremiumCostForResource(cCosts.Item1, dResourceAmountMissing, iHQLevel);

                                // The dialog's callback sends the command with the premium amount
                                // the dialog reports, and only on confirmation;
                                // bShowConfirmationWindow stays false on this path, so nothing is
                                // sent here directly.
                                UI.OpenMissingResourceConfirmationWindow(
                                    (confirmed, iPremium) =>
                                    {
                                        if (confirmed)
                                        {
                                            ScanItemCampsConfirmed(eSetting, iPremium, OnScanItemCamps);
                                        }
                                    },
                                    resourceType,
                                    dTotalCosts,
                                    iHQLevel,
                                    Localization.Translate("ScanItemCampConfirmationWindowTitle"),
                                    Localization.TranslateFormat("ScanItemCampConfirmationWindowMessage",
                                    Numbers.Format(dResourceAmountMissing, Numbers.ERoundingMode.Floor),
                                    Localization.DynamicTranslate(MDResourceType.GetDisplayName(cCosts.Item1)),
                                    iPremiumCost,
                                    sHQResName),
                                    Localization.Translate("ScanItemCampConfirmationWindowTitleGotoShop"),
                                    Localization.TranslateFormat("ScanItemCampConfirmationWindowMessageGotoShop",
                                    Numbers.Format((double)(iPremiumCost - iPremiumAmount), Numbers.ERoundingMode.Floor),
                                    sHQResName)
                                    );
                            }

                            if(bShowConfirmationWindow)
                            {
                                ScanItemCampsConfirmed(eSetting, iMaxPremiumToSpend, OnScanItemCamps);
                            }
                        }
                    }
                }
            }

            // Runs after every handled click, including clicks that closed the window; only the
            // missing-currency branch returns before reaching it.
            TrySetForceClickMode();
            TrySetAchievementForceClickEnabledState(false);
        }

        /// <summary>
        /// Splits the path on dots and parses what follows the prefix in the first segment starting
        /// with it, e.g. "Win.Item1.btnBuy0" gives 1 for "Item" and 0 for "btnBuy". With no
        /// matching segment the index stays -1. If the remainder is not an integer, as in
        /// "Item1@btnBuy0", int.TryParse sets it to 0. Both cases return false.
        /// </summary>
        private bool GetIndexFromPath(string _sPath, string _sPrefix, out int _iIndex)
        {
            _iIndex = -1;
            string[] asSplitText = _sPath.Split(new char[] { '.' });
            string sText = asSplitText.FirstOrDefault((_text) => _text.StartsWith(_sPrefix));
            return !string.IsNullOrEmpty(sText) && int.TryParse(sText.Substring(_sPrefix.Count()), out _iIndex);
        }

        /// <summary>
        /// Receives the server result of a scan command. The waiting flag is cleared first so the
        /// buttons return even on failure, and UpdateUI runs only if the window is still open. Only
        /// a success closes the window, plays the scan effect and passes the new camp ids to the
        /// view.
        /// </summary>
        private void OnScanItemCamps(GameStateServer.ScanItemCampsResult result)
        {
            m_bWaitingForServerResponse = false;
            if (IsOpen)
            {
                UpdateUI();
            }
            if (result.CommandResult == (byte)ESimulationErrorCode.Success)
            {
                AchievementController.Instance.UpdateCurrentAchievement(false);

                Close();
                UI.View.PlayItemScanEffect();
                UI.View.OnGetItemCampIds(result.NewCampIds);
            }
        }

        /// <summary>
        /// Asks the achievement controller whether a guided force-click is active for this window
        /// and stores the allowed paths in m_aAchievementForceClickPaths. This method only installs
        /// the disabled-click handler; Open clears it before calling this.
        /// </summary>
        private void TrySetForceClickMode()
        {
            // we need to disable some actions
            IsUnderGuideForceClick = AchievementController.Instance.IsUnderForceClick<RegionUI>(this, out m_aAchievementForceClickPaths);
            if (IsUnderGuideForceClick)
            {
                EventHandlers[EventType.ControlDisabledClicked] = this.OnControlDisabledClick;
            }
        }

        private void OnControlDisabledClick(EventProperties _eventProperties)
        {
            // Outside a force-click, clicks on disabled controls show nothing.
            if (IsUnderGuideForceClick)
            {
                Application.Instance.MainUI.ShowFadingErrorText(
                    Localization.Translate("FTUEErrorFollowGuide"),
                    "CodeRed"
                );
            }
        }

        /// <summary>
        /// Sends the scan command for _eSetting through DataManager.GameStateCommand. If the
        /// setting is unknown or there is no player, nothing happens and the waiting flag stays
        /// unchanged.
        /// </summary>
        private void ScanItemCampsConfirmed(EScanSetting _eSetting, long _iPremiumSpendingLimit, Action<GameStateServer.ScanItemCampsResult> _callback)
        {
            DataManager.EndCommand endCommand = null;
            if (m_dItems.ContainsKey(_eSetting) && DataManager.OwnPlayer != null)
            {
                GameState.IPlayer player = DataManager.OwnPlayer;
                // The server step is taken now, so the free check inside beginCommand uses the
                // moment of confirmation, not the moment the command starts.
                long iCurrentStep = DataManager.GetCurrentServerStep();

                MDCollection<EResourceType, MDResourceAmount> aCosts = new MDCollection<EResourceType, MDResourceAmount>();
                // The flag is raised and the UI redrawn before the command starts, which disables
                // the buy buttons until the callback clears the flag again.
                m_bWaitingForServerResponse = true;

                UpdateUI();

                // Runs when DataManager starts the command. For a paid scan it removes the costs
                // from the local player, allowing up to _iPremiumSpendingLimit premium, and then
                // sends the request with the setting cast to a byte.
                DataManager.BeginCommand beginCommand = (callback) =>
                {
                    // only remove resources if this recon isn't free (does this so that other methods can override and don't need to implement the PlayerExtension calls)
                    if (!player.ScanItemIsFree(_eSetting, iCurrentStep))
                    {
                        foreach (Tuple<EResourceType, int> cost in m_dItems[_eSetting].Costs)
                        {
                            aCosts.Add(new MDResourceAmount() { Id = cost.Item1, Amount = cost.Item2 });
                        }
                        player.RemoveResources(aCosts, player.GetMainBase().PlayerHqLevel, _iPremiumSpendingLimit);
                    }

                    DataManager.GameStateChannel.BeginPlayerScanItemCamps((byte)_eSetting, _iPremiumSpendingLimit, callback, null);
                };
                if (endCommand == null)
                {
                    endCommand = (asyncResult) =>
                    {
                        // Reads the result from the channel and forwards it to _callback, which
                        // may be null.
                        GameStateServer.ScanItemCampsResult result = DataManager.GameStateChannel.EndPlayerScanItemCamps(asyncResult);
                        if (_callback != null)
                        {
                            _callback(result);
                        }
                    };
                }
                DataManager.GameStateCommand(beginCommand, endCommand);
            }
        }

        /// <summary>
        /// Reports ReconWindowDetail if any row shows its details and ReconWindow otherwise, e.g.
        /// rows [OverView, Details, OverView] give ReconWindowDetail.
        /// </summary>
        MDGuidedAchievementStepConditionUIWindowOpen IAchievementDataProviderUIWindowOpen.GetUIWindowOpen()
        {
            MDGuidedAchievementStepConditionUIWindowOpen mdData = new MDGuidedAchievementStepConditionUIWindowOpen();
            mdData.UIWindow = MDGuidedAchievementStepConditionUIWindowOpen.EUIWindow.ReconWindow;

            foreach (KeyValuePair<int, EItemViewState> item in m_dItemStates)
            {
                if (item.Value == EItemViewState.Details)
                {
                    mdData.UIWindow = MDGuidedAchievementStepConditionUIWindowOpen.EUIWindow.ReconWindowDetail;
                    break;
                }
            }
            return mdData;
        }

        /// <summary>
        /// Answer to the FTUE path of a buy click. Like OnScanItemCamps, it clears the waiting flag
        /// and redraws if the window is open; a success closes the window and plays the scan
        /// effect, but passes no camp ids.
        /// </summary>
        private void OnAchievementSolved(SimulationShared.ESimulationErrorCode result)
        {
            m_bWaitingForServerResponse = false;
            if (IsOpen)
            {
                UpdateUI();
            }
            if (result == SimulationShared.ESimulationErrorCode.Success)
            {
                Close();
                UI.View.PlayItemScanEffect();
            }

            // update achievements
            AchievementController.Instance.UpdateCurrentAchievement(false);
            // The force-click sign state is refreshed even when the request failed.
            TrySetAchievementForceClickEnabledState(false);
        }

        /// <summary>
        /// OLD version, before UI got redone into one element per item (for easier UI work on the team side)
        /// </summary>
        /// <param name="_eventProperties"></param>
        private void OnButtonClicked_old(EventProperties _eventProperties)
        {
            // Follows the same flow as OnButtonClicked and is reached only when
            // Version.UseOldVersion is set; the missing currency window call below is the only
            // step whose arguments differ.
            if (m_bWaitingForServerResponse)
            {
                return;
            }

            // Determine which item was clicked ("Item" path prefix, index == row)
            int index = -1;

            if (_eventProperties.SourcePath.Contains("btnClose"))
            {
                Close();
                AchievementController.Instance.UpdateCurrentAchievement(false);
            }
            else if (_eventProperties.SourcePath.Contains("btnView"))
            {
                if (GetIndexFromPath(_eventProperties.SourcePath, "Item", out index))
                {
                    EItemViewState state = (m_dItemStates[index] == EItemViewState.OverView) ? EItemViewState.Details : EItemViewState.OverView;
                    m_dItemStates[index] = state;

                    SetItemState(index, state);
                    AchievementController.Instance.UpdateCurrentAchievement(false);
                }
            }
            else if (_eventProperties.SourcePath.Contains("btnBack"))
            {
                if (GetIndexFromPath(_eventProperties.SourcePath, "Item", out index))
                {
                    EItemViewState state = EItemViewState.OverView;
                    m_dItemStates[index] = state;

                    SetItemState(index, state);
                    AchievementController.Instance.UpdateCurrentAchievement(false);
                }
            }
            else if (_eventProperties.SourcePath.Contains("btnBuy"))
            {
                // As in OnButtonClicked, progress at or below 4200 takes the achievement path
                // instead of a purchase.
                if (DataManager.OwnPlayer.FTUEProgress <= 4200)
                {
                    m_bWaitingForServerResponse = true;
                    UpdateUI();

                    DataManager.OwnPlayer.SetAchievementSolved(160, OnAchievementSolved);
                }
                else if (UI.View.RadarScanIsRunning())
                {
                    Close();
                    Application.Instance.MainUI.ShowFadingErrorText(
                        Localization.Translate("ScanErrorScanInProgress"),
                        "CodeRed"
                        );
                }
                else
                {
                    int iButtonIndex = -1;
                    if (GetIndexFromPath(_eventProperties.SourcePath, "Item", out index)
                        && GetIndexFromPath(_eventProperties.SourcePath, "btnBuy", out iButtonIndex))
                    {
                        EScanSetting eSetting = EScanSetting.None;

                        // there's 2 buttons: One for single and one for multi
                        if (index == 0)
                        {
                            eSetting = (iButtonIndex == 0 ? EScanSetting.Normal : EScanSetting.NormalMulti);
                        }
                        else if (index == 1)
                        {
                            eSetting = (iButtonIndex == 0 ? EScanSetting.Advanced : EScanSetting.AdvancedMulti);
                        }
                        else if (index == 2)
                        {
                            eSetting = (iButtonIndex == 0 ? EScanSetting.Expert : EScanSetting.ExpertMulti);
                        }

                        if (eSetting != EScanSetting.None && DataManager.OwnPlayer != null)
                        {
                            GameState.IPlayer player = DataManager.OwnPlayer;

                            long iMaxPremiumToSpend = 0;         // HQ uses a max premium, so all others also support this (may still be overridden if premium is chosen)
                            long iPremiumAmount = DataManager.User.Inventory.GetSpendablePremiumCurrency();    // current premium resources (isHardcurrency)

                            // Requires every setting to carry one cost entry, just as in
                            // OnButtonClicked.
                            Tuple<EResourceType, int> cCosts = m_dItems[eSetting].Costs[0];
                            bool bShowConfirmationWindow = false;
                            bool bFree = player.ScanItemIsFree(eSetting, DataManager.GetCurrentServerStep());

                            if(bFree)
                            {
                                bShowConfirmationWindow = true;
                            }
                            else if (cCosts.Item1 == EResourceType.Premium)
                            {
                                // just force usage of premium as payment if the recon will be paid with premium, to skip the conf. win ordering the player to pay with premium
                                iMaxPremiumToSpend = cCosts.Item2;

                                // if player don't have enough premium, open the "go to shop" confirmation window
                                if (iPremiumAmount < iMaxPremiumToSpend)
                                {
                                    MDResourceAmount mdResCosts = new MDResourceAmount();
                                    mdResCosts.Id = EResourceType.Premium;
                                    mdResCosts.Amount = iMaxPremiumToSpend - iPremiumAmount;

                                    // This call passes only the title, the message and the cost,
                                    // without a further argument after mdResCosts.
                                    UI.OpenMissingCurrencyWindow(
                                        Localization.Translate("ScanItemCampConfirmationWindowTitleGotoShop"),
                                        Localization.TranslateFormat("ScanItemCampConfirmationWindowMessageGotoShop",
                                        Numbers.Format(mdResCosts.Amount, Numbers.ERoundingMode.Floor),
                                        Localization.DynamicTranslate(MDResourceType.GetDisplayName(EResourceType.Premium))),
                                        mdResCosts
                                        );

                                    // close this Window
                                    Close();
                                    return;
                                }

                                bShowConfirmationWindow = true;
                            }
                            else if (player.HasResources(cCosts.Item1, cCosts.Item2))
                            {
                                bShowConfirmationWindow = true;
                            }
                            else
                            {
                                double dResourceAmount = player.GetResourceCount(cCosts.Item1);
                                double dResourceAmountMissing = cCosts.Item2 - dResourceAmount;

                                EResourceType resourceType = cCosts.Item1;
                                double dTotalCosts = (double)cCosts.Item2;

                                String sHQResName = Localization.DynamicTranslate(MDResourceType.GetDisplayName(EResourceType.Premium));
                                int iHQLevel = player.GetMainBase().PlayerHqLevel;
                                int iPremiumCost = (int)MDMain.Instance.Exchange.GetPremiumCostForResource(cCosts.Item1, dResourceAmountMissing, iHQLevel);

                                // The dialog callback sends the command only on confirmation, with
                                // the premium amount the dialog reports.
                                UI.OpenMissingResourceConfirmationWindow(
                                    (confirmed, iPremium) =>
                                    {
                                        if (confirmed)
                                        {
                                            ScanItemCampsConfirmed(eSetting, iPremium, OnScanItemCamps);
                                        }
                                    },
                                    resourceType,
                                    dTotalCosts,
                                    iHQLevel,
                                    Localization.Translate("ScanItemCampConfirmationWindowTitle"),
                                    Localization.TranslateFormat("ScanItemCampConfirmationWindowMessage",
                                    Numbers.Format(dResourceAmountMissing, Numbers.ERoundingMode.Floor),
                                    Localization.DynamicTranslate(MDResourceType.GetDisplayName(cCosts.Item1)),
                                    iPremiumCost,
                                    sHQResName),
                                    Localization.Translate("ScanItemCampConfirmationWindowTitleGotoShop"),
                                    Localization.TranslateFormat("ScanItemCampConfirmationWindowMessageGotoShop",
                                    Numbers.Format((double)(iPremiumCost - iPremiumAmount), Numbers.ERoundingMode.Floor),
                                    sHQResName)
                                    );
                            }

                            if(bShowConfirmationWindow)
                            {
                                ScanItemCampsConfirmed(eSetting, iMaxPremiumToSpend, OnScanItemCamps);
                            }
                        }
                    }
                }
            }

            // Runs after every handled click, except after the missing-currency branch, which
            // returns earlier.
            TrySetForceClickMode();
            TrySetAchievementForceClickEnabledState(false);
        }
    }
}
