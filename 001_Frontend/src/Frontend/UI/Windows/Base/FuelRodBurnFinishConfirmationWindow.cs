/*
 * Asks the player to confirm finishing the current base's fuel rod burn at once for premium
 * currency, and reports the answer through a callback. Open registers the back button and the
 * click handler, then builds the layout from the remaining burn time, the power plant's upgrade
 * level and the spendable balance. If the cost is higher than the balance, the missing-currency
 * window opens instead and this one stays closed. While open, each UI tick recomputes time and
 * cost, rebuilds the layout when the cost drops to zero, and closes the window once the burn has
 * run out. The ok button reports true with a premium amount; the close button and the back button
 * report false and zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
    public class FuelRodBurnFinishConfirmationWindow : Window<BaseUI> ,IBtnBackBehaviour
    {

        #region Constructor
        public FuelRodBurnFinishConfirmationWindow(BaseUI _ui)
            : base(
                _ui,
                "GUI/ConfirmationWindow.raw.nui",
                EWindowLayer.Popup2,
                "",
                true
                )
        {
        }

        public static void PreloadElements(PreloadTracker _tracker)
        {
            AddTemplate(_tracker, "GUI/ConfirmationWindow.raw.nui");
        }
        #endregion

        #region Actions
        /// <summary>
        /// Receives (confirmed, premium amount to spend). It may be null, and every call site
        /// checks for that first.
        /// </summary>
        private Action<bool, long> m_Callback;
        #endregion

        #region Additional members
        /// <summary>
        /// Premium cost from the last computation: the fuel rod cost plus the time cost, both in
        /// whole units.
        /// </summary>
        private long m_iPremiumCostsTotal;

        /// <summary>
        /// Cost seen on the previous tick. UpdateValues compares it with the new cost to detect the
        /// change from paid to free.
        /// </summary>
        private long m_iPreviousPremiumCosts;

        /// <summary>
        /// Backing field for PremiumSpendingLimit, the amount handed to the callback when the
        /// player confirms.
        /// </summary>
        private long m_PremiumSpendingLimit;
        #endregion

        #region FunctionCalls
        /// <summary>
        /// Back-button and click handlers are registered before the layout is built, and are
        /// removed again when CreateWindowLayout returns false and the window never opens.
        /// </summary>
        public void Open(Action<bool, long> _callback)
        {
            BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);
            EventHandlers[EventType.ControlClicked] = OnButtonClicked;

            // Stored before the layout is built, so any later click or back press can report
            // through it.
            m_Callback = _callback;

            // False means the balance was too low and the missing-currency window has opened in
            // place of this one.
            if (CreateWindowLayout())
            {
                Open(false);
            }
            else
            {
                BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
                EventHandlers[EventType.ControlClicked] = null;
            }
        }

        public void Close()
        {
            // Undoes both registrations made by Open before closing. UpdateValues also calls this
            // once the burn time has run out.
            BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
            EventHandlers[EventType.ControlClicked] = null;
            Close(false);
        }
        #endregion

        #region Event handlers

        public override void OnUIUpdateTick()
        {
            base.OnUIUpdateTick();
            // Recomputes time and cost on each UI tick, so the countdown and the price stay
            // current while the window is open.
            UpdateValues();
        }
        #endregion

        #region Functions

        private void UpdateValues()
        {
            // Reset first, so the limit stays zero unless the balance covers the cost below.
            PremiumSpendingLimit = 0;

            IBase currentBase = DataManager.OwnPlayer.GetBase(UI.View.CurrentBaseId);
            var iRemainingTime = (int)currentBase.GetRemainingFuelRodBurnTimeInSeconds();
            // No time cost is computed here. This stays zero, so the total equals the fuel rod
            // cost and the time left equals the remaining burn time whenever that time is
            // positive.
            int iTimeLeftCosts = 0;

            //prepare premium currency costs
            IBuilding powerplant = currentBase.GetNuclearPowerPlantBuilding();
            // The price depends on the power plant's upgrade level and on the seconds still to
            // burn, so it changes from tick to tick as the time falls.
            double dPremiumCostsFuelRod = MDMain.Instance.Exchange.GetCostFromFuelRodBurnExchangeRateForTime(EResourceType.Premium, powerplant.UpgradeLevel, iRemainingTime);
            // The cost is cut toward zero, so a cost of 12.7 becomes 12.
            var iPremiumCostsFuelRod = (long)dPremiumCostsFuelRod;
            long iPremiumCostsTime = iTimeLeftCosts;

            //fetch own balances
            long iPremiumCount = DataManager.User.Inventory.GetSpendablePremiumCurrency();

            //summorize  costs
            m_iPremiumCostsTotal = iPremiumCostsFuelRod + iPremiumCostsTime;

            //deterine max remaining time
            var iTimeLeftTotal = Math.Max(iTimeLeftCosts, iRemainingTime);

            // Below one second, for example a remaining time of 0 or -2, the burn is over and the
            // window closes. Otherwise the time label and the cost label are refreshed.
            if (iTimeLeftTotal < 1)
            {
                Close();
            }
            else
            {
                NuiManager.Instance.SendUpdate(factory =>
                    {
                        LabelProxy lblTime = factory.Create<LabelProxy>(Name + ".lstResourcesMissing.Time@lblText");
                        lblTime.Text = Time.FormatSeconds(iTimeLeftTotal);

                        SwitchProxy spd = factory.Create<SwitchProxy>(Name + "@swtFreeSpeedup");

                        // Switch index 0 is used while a cost is due, and index 1 when finishing
                        // is free.
                        spd.CurrentIndex = m_iPremiumCostsTotal > 0 ? 0 : 1;

                        // The premium label is only rewritten when the balance covers the cost.
                        // For example, a cost of 40 with 25 spendable leaves the previous text in
                        // place.
                        if (m_iPremiumCostsTotal <= iPremiumCount)
                        {
                            PremiumSpendingLimit = iPremiumCostsFuelRod;
                            lblTime = factory.Create<LabelProxy>(Name + ".lstResources.Premium@lblText");
                            lblTime.Text = Numbers.Format(m_iPremiumCostsTotal, Numbers.ERoundingMode.Floor);
                        }
                    }
                                               );
            }

            //Force windows update on resource requirements 
            if (m_iPremiumCostsTotal == 0 && m_iPreviousPremiumCosts > 0)
            {
                // Runs only when the cost falls from above zero to exactly zero, for example 3 on
                // the last tick and 0 now, so the free title and message replace the paid ones.
                // The return value is ignored here.
                CreateWindowLayout();
            }
            // Saved after the check, so the next tick compares against this tick's cost.
            m_iPreviousPremiumCosts = m_iPremiumCostsTotal;
        }


        /// <summary>
        /// Computes time and cost, chooses the paid or free texts, and fills both list boxes in one
        /// UI update. Returns false without touching the window when the balance is too low.
        /// </summary>
        private bool CreateWindowLayout()
        {
            // Version.UseOldVersion switches to the v1 layout, which differs in the message
            // arguments and in how the time is clamped.
            if(Version.UseOldVersion)
            {
                return CreateWindowLayout_v1();
            }

            PremiumSpendingLimit = 0;

            IBase currentBase = DataManager.OwnPlayer.GetBase(UI.View.CurrentBaseId);
            var iRemainingTime = (int)currentBase.GetRemainingFuelRodBurnTimeInSeconds();

            //prepare premium currency costs
            IBuilding powerplant = currentBase.GetNuclearPowerPlantBuilding();
            double dPremiumCostsFuelRod = MDMain.Instance.Exchange.GetCostFromFuelRodBurnExchangeRateForTime(EResourceType.Premium, powerplant.UpgradeLevel, iRemainingTime);
            var iPremiumCostsFuelRod = (long)dPremiumCostsFuelRod;

            //fetch own balances
            long iPremiumCount = DataManager.User.Inventory.GetSpendablePremiumCurrency();

            // Time costs are fixed at zero here, so the total is the fuel rod cost alone.
            int iTimeLeftCosts = 0;
            long iPremiumCostsTime = 0;

            //summorize  costs
            m_iPremiumCostsTotal = iPremiumCostsFuelRod + iPremiumCostsTime;
            // Seeding the previous cost with the value just shown means the first tick after a
            // build only rebuilds if the cost really drops from this value to zero.
            m_iPreviousPremiumCosts = m_iPremiumCostsTotal;

            //deterine max remaining time
            var iTimeLeftTotal = Math.Max(iRemainingTime, iTimeLeftCosts);

            // Each entry pairs a list box child with an action that later fills that child's label
            // and icon. Inside the same update, the children are assigned to their list box first
            // and the actions run afterwards.
            var lstChildrenMissingResources = new List<Tuple<ListBoxChild, Action<ProxyFactory>>>();
            var lstChildrenResourceCosts = new List<Tuple<ListBoxChild, Action<ProxyFactory>>>();

            // The time row is always added. It shows the larger of the remaining time and the time
            // cost.
            lstChildrenMissingResources.Add(CreateListBoxButton(Name + ".lstResourcesMissing", "Time", Time.FormatSeconds(iTimeLeftTotal), "IconClock"));

            string sTitle;
            string sText;

            // A positive cost selects the texts that name the premium currency; a cost of zero
            // selects the free variants.
            if (m_iPremiumCostsTotal > 0)
            {
                sTitle = Localization.TranslateFormat("FuelRodBurnFinishConfirmationWindowTitle", new object[] { Localization.DynamicTranslate(MDResourceType.GetDisplayName(EResourceType.Premium)) });
                sText = Localization.TranslateFormat("FuelRodBurnFinishConfirmationWindowMessage", new object[] { Localization.DynamicTranslate(MDResourceType.GetDisplayName(EResourceType.Premium)) });
            }
            else
            {
                sTitle = Localization.Translate("FuelRodBurnFinishConfirmationWindowTitleFree");
                sText = Localization.Translate("FuelRodBurnFinishConfirmationWindowMessageFree");
            }


            // Equal amounts count as affordable. For example, a cost of 20 with 20 spendable adds
            // the premium row.
            if (m_iPremiumCostsTotal <= iPremiumCount)
            {
                PremiumSpendingLimit = iPremiumCostsFuelRod;
                lstChildrenResourceCosts.Add(CreateListBoxButton(Name + ".lstResources", "Premium", Numbers.Format(m_iPremiumCostsTotal, Numbers.ERoundingMode.Floor), MDResourceType.GetIcon(EResourceType.Premium)));
            }
            else
            {
                var pm = new MDResourceAmount(); 
                pm.Id = EResourceType.Premium;
                // The shortfall is passed on. For example, a cost of 30 with 12 spendable asks for
                // 18 more.
                pm.Amount = m_iPremiumCostsTotal - iPremiumCount;
                UI.OpenMissingCurrencyWindow(Localization.Translate("FuelRodBurnFinishConfirmationWindowTitleGotoShop"), Localization.Translate("FuelRodBurnFinishConfirmationWindowMessageGotoShop"), pm, null);
                
                // False tells Open to undo its registrations, and the window never opens.
                return false;

            }

            PremiumSpendingLimit = iPremiumCostsFuelRod;

            NuiManager.Instance.SendUpdate(factory =>
                {
                    LabelProxy lblTitle = factory.Create<LabelProxy>(Name + "@lblTitle");
                    lblTitle.Text = sTitle;

                    LabelProxy lblMessage = factory.Create<LabelProxy>(Name + "@lblMessage");
                    lblMessage.Text = sText;

                    // The suffix "@" addresses the list box itself. Each child is reached as
                    // listBoxName.childName, the name given to its ListBoxChild.
                    ListBoxProxy lstResourcesMissing = factory.Create<ListBoxProxy>(Name + ".lstResourcesMissing@");
                    lstResourcesMissing.Children = lstChildrenMissingResources.Select(t => t.Item1).ToList();

                    foreach (var lbz in lstChildrenMissingResources)
                    {
                        lbz.Item2(factory);
                    }

                    ListBoxProxy lstResources = factory.Create<ListBoxProxy>(Name + ".lstResources@");
                    lstResources.Children = lstChildrenResourceCosts.Select(t => t.Item1).ToList();

                    foreach (var lbz in lstChildrenResourceCosts)
                    {
                        lbz.Item2(factory);
                    }
                }
                                           );
            return true;
        }

        /// <summary>
        /// Follows the same cost and affordability rules as the current layout. Here, though, the
        /// paid message takes the speedup resource name as well as the premium name, and the
        /// shortfall is checked before the cost row is built.
        /// </summary>
        private bool CreateWindowLayout_v1()
        {
            PremiumSpendingLimit = 0;

            IBase currentBase = DataManager.OwnPlayer.GetBase(UI.View.CurrentBaseId);
            var iRemainingTime = (int)currentBase.GetRemainingFuelRodBurnTimeInSeconds();

            //prepare premium currency costs
            IBuilding powerplant = currentBase.GetNuclearPowerPlantBuilding();
            var iPremiumCostsFuelRod = (long)MDMain.Instance.Exchange.GetCostFromFuelRodBurnExchangeRateForTime(EResourceType.Premium, powerplant.UpgradeLevel, iRemainingTime);

            //fetch own balances
            long iPremiumCount = DataManager.User.Inventory.GetSpendablePremiumCurrency();

            m_iPremiumCostsTotal = iPremiumCostsFuelRod;
            m_iPreviousPremiumCosts = m_iPremiumCostsTotal;

            // Negative remaining time is shown as zero, so -5 becomes 0.
            var iTimeLeftTotal = Math.Max(iRemainingTime, 0);

            var lstChildrenMissingResources = new List<Tuple<ListBoxChild, Action<ProxyFactory>>>();
            var lstChildrenResourceCosts = new List<Tuple<ListBoxChild, Action<ProxyFactory>>>();

            lstChildrenMissingResources.Add(CreateListBoxButton(Name + ".lstResourcesMissing", "Time", Time.FormatSeconds(iTimeLeftTotal), "IconClock"));

            string sTitle;
            string sText;

            if (m_iPremiumCostsTotal > 0)
            {
                string sPremiumName = Localization.DynamicTranslate(MDResourceType.GetDisplayName(EResourceType.Premium));
                string sSpeedupName = Localization.DynamicTranslate(MDResourceType.GetDisplayName(EResourceType.SpeedupResource));
                sTitle = Localization.TranslateFormat("FuelRodBurnFinishConfirmationWindowTitle", new object[] { sPremiumName });
                sText = Localization.TranslateFormat("FuelRodBurnFinishConfirmationWindowMessage", new object[] { sSpeedupName, sPremiumName });
            }
            else
            {
                sTitle = Localization.Translate("FuelRodBurnFinishConfirmationWindowTitleFree");
                sText = Localization.Translate("FuelRodBurnFinishConfirmationWindowMessageFree");
            }

            // As in the current layout, only a cost strictly above the balance opens the
            // missing-currency window.
            if (m_iPremiumCostsTotal > iPremiumCount)
            {
                var missingPremium = new MDResourceAmount();
                missingPremium.Id = EResourceType.Premium;
                missingPremium.Amount = m_iPremiumCostsTotal - iPremiumCount;
                UI.OpenMissingCurrencyWindow(Localization.Translate("FuelRodBurnFinishConfirmationWindowTitleGotoShop"), Localization.Translate("FuelRodBurnFinishConfirmationWindowMessageGotoShop"), missingPremium);

                return false;
            }

            lstChildrenResourceCosts.Add(CreateListBoxButton(Name + ".lstResources", "Premium", Numbers.Format(m_iPremiumCostsTotal, Numbers.ERoundingMode.Floor), MDResourceType.GetIcon(EResourceType.Premium)));
            PremiumSpendingLimit = iPremiumCostsFuelRod;

            NuiManager.Instance.SendUpdate(factory =>
                {
                    LabelProxy lblTitle = factory.Create<LabelProxy>(Name + "@lblTitle");
                    lblTitle.Text = sTitle;

                    LabelProxy lblMessage = factory.Create<LabelProxy>(Name + "@lblMessage");
                    lblMessage.Text = sText;

                    ListBoxProxy lstResourcesMissing = factory.Create<ListBoxProxy>(Name + ".lstResourcesMissing@");
                    lstResourcesMissing.Children = lstChildrenMissingResources.Select(t => t.Item1).ToList();

                    foreach (var lbz in lstChildrenMissingResources)
                    {
                        lbz.Item2(factory);
                    }

                    ListBoxProxy lstResources = factory.Create<ListBoxProxy>(Name + ".lstResources@");
                    lstResources.Children = lstChildrenResourceCosts.Select(t => t.Item1).ToList();

                    foreach (var lbz in lstChildrenResourceCosts)
                    {
                        lbz.Item2(factory);
                    }
                }
                                           );
            return true;
        }

        /// <summary>
        /// A back press closes the window and reports a refusal with zero spend, the same as
        /// btnClose.
        /// </summary>
        void IBtnBackBehaviour.OnBtnBackPressed()
        {
            BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
            Close(false);
            if (m_Callback != null)
            {
                m_Callback(false, 0);
            }
        }

        private void OnButtonClicked(EventProperties _eventProperties)
        {

            // Only btnOk and btnClose react. Clicks on any other control fall through the switch.
            switch (_eventProperties.SourceName)
            {
                case "btnOk":
                    BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
                    Close(false);
                    if (m_Callback != null)
                    {
                        // Passes the fuel rod cost from the last computation, cut to whole units,
                        // or zero if the balance did not cover it at that time.
                        m_Callback(true, PremiumSpendingLimit);
                    }
                    break;
                case "btnClose":
                    BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
                    Close(false);
                    if (m_Callback != null)
                    {
                        m_Callback(false, 0);
                    }
                    break;
            }
        }

        /// <summary>
        /// Builds the child now but defers the label and icon writes to the returned action. That
        /// action needs a ProxyFactory, which the callers only have inside a SendUpdate call.
        /// </summary>
        private Tuple<ListBoxChild, Action<ProxyFactory>> CreateListBoxButton(string _listBoxName, string _name, string _text, string _icon, bool _isMissing = false)
        {
            var child = new ListBoxChild("IconLabel", _name);

            return new Tuple<ListBoxChild, Action<ProxyFactory>>(child, factory =>
                {
                    UpdateListBoxButton(factory, _listBoxName, _name, _text, _icon, _isMissing);
                }
                );
        }

        private void UpdateListBoxButton(ProxyFactory _factory, string _listBoxName, string _name, string _text, string _icon, bool _isMissing = false)
        {
            LabelProxy resourceCostLabel = _factory.Create<LabelProxy>(_listBoxName + "." + _name + "@lblText");
            resourceCostLabel.Text = _text;

            // The text turns red when _isMissing is true.
            if (_isMissing)
            {
                resourceCostLabel.TextColor = "CodeRed";
            }

            BitmapProxy resourceCostLabelIcon = _factory.Create<BitmapProxy>(_listBoxName + "." + _name + "@imgIcon");
            resourceCostLabelIcon.Texture = _icon;
        }
        #endregion

        #region Getter/Setters

        /// <summary>
        /// Reset to zero at the start of each cost computation, and set to the fuel rod cost only
        /// when the balance covers it.
        /// </summary>
        private long PremiumSpendingLimit
        {
            get
            {
                return m_PremiumSpendingLimit;
            }
            set
            {
                m_PremiumSpendingLimit = value;
            }
        }
        #endregion

        /// <summary>
        /// Holder of FuelRodBurnFinishConfirmationWindow's cached delegates for VersionManager; nothing is kept in source form.
        /// </summary>
        internal static class StaticState
        {
            /// <summary>
            /// No static state: nothing to clear on a version change.
            /// </summary>
            internal static void VersionChangeReset()
            {
            }
        }
    }



}
