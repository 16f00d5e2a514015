/*
 * Builds and runs a modal confirmation popup for an attack when the player lacks speedup
 * resources. Open registers the window with the back-button controller, hooks button clicks and
 * stores the callback and speedup cost. CreateWindowLayout then splits that cost into the part the
 * player owns and the missing part priced in premium currency, and sends the title, message and
 * two resource list boxes to the UI in one SendUpdate. Each list entry is a ListBoxChild paired
 * with a deferred action from CreateListBoxButton that fills it through UpdateListBoxButton. The
 * OK button either reports true to the callback or, if spendable premium is short, hands over to
 * the missing-currency window; the close button and the back button report false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using Frontend.Data;
using Frontend.Helper;
using Frontend.DataExtensions;
using Frontend.UI.Util;
using Frontend.UI.Windows;
using SyraLin.Localization;
using Version = Frontend.Version;
using SyraLin.Util;

namespace Frontend.UI.Windows.Base
{
    /// <summary>
    /// A confirmation window asking the player if he wants to use missing resources.
    /// Displays the missing resource amount and the premium costs.
    /// </summary>
    public class AttackBaseMissingResourcesConfirmationWindow : Window<BaseUI>, IBtnBackBehaviour
    {
        /// <summary>
        /// Receives true when the player confirms with enough premium, and false on close or back;
        /// it is not called when the missing-currency window takes over.
        /// </summary>
        private Action<bool> m_Callback;

        /// <summary>
        /// Premium price of the missing speedups, recomputed by each CreateWindowLayout call; zero
        /// when the player owns enough speedups.
        /// </summary>
        private long m_iPremiumCost;
        /// <summary>
        /// Set to the full requested cost by Open; after CreateWindowLayout it holds only the part
        /// covered by the player's own speedups.
        /// </summary>
        private double m_fSpeedupCost;
        /// <summary>
        /// Speedups the player lacks, which are the ones paid for with premium.
        /// </summary>
        private double m_fSpeedupMissing;

        /// <summary>
        /// Uses the shared confirmation layout on the Popup2 layer.
        /// </summary>
        public AttackBaseMissingResourcesConfirmationWindow(BaseUI _ui)
            : base(_ui, "GUI/ConfirmationWindow.raw.nui", EWindowLayer.Popup2)
        {
        }

        /// <summary>
        /// Preload the window.
        /// </summary>
        /// <param name="_tracker">Preload tracker.</param>
        public static void PreloadElements(PreloadTracker _tracker)
        {
            // Registers the same layout path the constructor uses, so it can be preloaded.
            Window<BaseUI>.AddTemplate(_tracker, "GUI/ConfirmationWindow.raw.nui", false);
        }

        public void Open(Action<bool> _callback, double _speedupCost)
        {
            // Registering lets the back button reach OnBtnBackPressed; Close deregisters it again.
            BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);

            EventHandlers[EventType.ControlClicked] = OnButtonClicked;

            m_Callback = _callback;
            // Must be stored before CreateWindowLayout, which reads it and then reduces it.
            m_fSpeedupCost = _speedupCost;

            CreateWindowLayout();
            // The layout update is queued before the modal open.
            OpenModal(false);
        }

        ////////////////////////////////////////////////////////////////
        // Window

        public new void Close()
        {
            // Undoes the registration and the click hook done in Open, then closes without the
            // animation flag.
            BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
            EventHandlers[EventType.ControlClicked] = null;
            base.Close(false);
        }

        private void CreateWindowLayout()
        {
            GameState.IPlayer ownPlayer = DataManager.OwnPlayer;

            // Reset so that reopening the window does not add to costs from an earlier call.
            m_iPremiumCost = 0;
            m_fSpeedupMissing = 0;

            if (m_fSpeedupCost > 0.0)
            {
                // calculate difference
                double fSpeedups = ownPlayer.GetResourceCount(GameStaticData.EResourceType.SpeedupResource);
                
                // Example: a cost of 10 with 4 owned gives 6 missing, the cost drops to 4 and the
                // premium price is asked for 6 at the player's HQ level. With no speedups owned,
                // the cost drops to 0.
                if (fSpeedups < m_fSpeedupCost)
                {
                    // Since the field was just reset to 0, this amounts to an assignment.
                    m_fSpeedupMissing += m_fSpeedupCost - fSpeedups;
                    
                    m_fSpeedupCost -= m_fSpeedupMissing;

                    long premiumCostForSpeedups = GameStaticData.MDMain.Instance.Exchange.GetPremiumCostForResource(GameStaticData.EResourceType.SpeedupResource, m_fSpeedupMissing, ownPlayer.GetMainBase().PlayerHqLevel);
                    m_iPremiumCost += premiumCostForSpeedups;
                }
            }

            // Each tuple pairs the list-box child with the action that fills its controls once the
            // child exists.
            List<Tuple<ListBoxChild, Action<ProxyFactory>>> lstChildrenMissingResources = new List<Tuple<ListBoxChild, Action<ProxyFactory>>>();
            List<Tuple<ListBoxChild, Action<ProxyFactory>>> lstChildrenResourceCosts = new List<Tuple<ListBoxChild, Action<ProxyFactory>>>();
            
            if (m_fSpeedupMissing > 0.0)
            {
                // The missing amount is rounded up for display, so a fractional shortfall never
                // shows as less than is needed.
                lstChildrenMissingResources.Add(CreateListBoxButton(Name + ".lstResourcesMissing",
                                             "Speedup",
                                             Numbers.Format(m_fSpeedupMissing, Numbers.ERoundingMode.Ceiling),
                                             GameStaticData.EResourceType.SpeedupResource,
                                             GameStaticData.MDResourceType.GetIcon(GameStaticData.EResourceType.SpeedupResource),
                                             true,
                                             true));               
            }
            
            // Owned speedups are shown rounded down, opposite to the missing row.
            if (m_fSpeedupCost > 0.0)
            {
                lstChildrenResourceCosts.Add(CreateListBoxButton(Name + ".lstResources",
                                             "Speedup",
                                             Numbers.Format(m_fSpeedupCost, Numbers.ERoundingMode.Floor),
                                             GameStaticData.EResourceType.SpeedupResource,
                                             GameStaticData.MDResourceType.GetIcon(GameStaticData.EResourceType.SpeedupResource),
                                             false,
                                             false));               
            }

            // Only added when the speedup shortfall produced a premium price.
            if (m_iPremiumCost > 0.0)
            {
                long delta = DataManager.User.Inventory.GetSpendablePremiumCurrency();

                // The last argument flags the premium row as missing when spendable premium is
                // below the price.
                lstChildrenResourceCosts.Add(CreateListBoxButton(Name + ".lstResources",
                                             "Premium",
                                             Numbers.Format(m_iPremiumCost, Numbers.ERoundingMode.Floor),
                                             GameStaticData.EResourceType.Premium,
                                             GameStaticData.MDResourceType.GetIcon(GameStaticData.EResourceType.Premium),
                                             false,
                                             delta < m_iPremiumCost));   
            }        

            string sTitle = "AttackBaseMissingResourcesConfirmationWindowTitle".TranslateFormat(GameStaticData.MDResourceType.GetDisplayName(GameStaticData.EResourceType.Premium).DynamicTranslate());
            
            string sText = string.Empty;
            // A positive remaining speedup cost means the player spends owned speedups as well, so
            // the message names both resources; otherwise only premium is named.
            if (m_fSpeedupCost > 0.0)
            {
                sText = "AttackBaseMissingResourcesConfirmationWindowMessage use {0} and {1}?".TranslateFormat(
                                                                GameStaticData.MDResourceType.GetDisplayName(GameStaticData.EResourceType.SpeedupResource).DynamicTranslate(),
                                                                GameStaticData.MDResourceType.GetDisplayName(GameStaticData.EResourceType.Premium).DynamicTranslate());

            }
            else
            {
                sText = "AttackBaseMissingResourcesConfirmationWindowMessage use {0}?".TranslateFormat(GameStaticData.MDResourceType.GetDisplayName(GameStaticData.EResourceType.Premium).DynamicTranslate());

            }        

            // All proxies are created inside one update so the title, message and both lists
            // change together.
            NuiManager.Instance.SendUpdate((ProxyFactory factory) =>
            {
                LabelProxy labelTitle = factory.Create<LabelProxy>(Name + "@lblTitle");
                labelTitle.Text = sTitle;

                LabelProxy labelMessage = factory.Create<LabelProxy>(Name + "@lblMessage");
                labelMessage.Text = sText;

                var lbxMissingResources = factory.Create<ListBoxProxy>(Name + ".lstResourcesMissing@");
                // Children are assigned before the per-child actions run; those actions address
                // the children by paths built from the list box name and the child name.
                lbxMissingResources.Children = lstChildrenMissingResources.Select(t => t.Item1).ToList();

                foreach (var item in lstChildrenMissingResources)
                {
                    item.Item2(factory);
                }

                var lbxResourceCosts = factory.Create<ListBoxProxy>(Name + ".lstResources@");
                lbxResourceCosts.Children = lstChildrenResourceCosts.Select(t => t.Item1).ToList();

                foreach (var item in lstChildrenResourceCosts)
                {
                    item.Item2(factory);
                }             
            });

        }

        ////////////////////////////////////////////////////////////////
        // IBtnBackBehaviour

        void IBtnBackBehaviour.OnBtnBackPressed()
        {
            // Back counts as a decline.
            if (m_Callback != null)
            {
                m_Callback(false);
            }

            Close();
        }

        ////////////////////////////////////////////////////////////////
        // Event Handling

        private void OnButtonClicked(EventProperties _eventProperties)
        {
            // Both branches handle btnOk and btnClose in the same way in the shown code.
            if (Version.UseOldVersion == true)
            {

                switch (_eventProperties.SourceName)
                {
                    case "btnOk":
                        double amount;
                        amount = DataManager.User.Inventory.GetSpendablePremiumCurrency();

                        // Example: a price of 50 with 30 spendable opens the shop prompt asking
                        // for 20 premium.
                        if (amount < m_iPremiumCost)
                        {
                            //Open missing premium currency window                      
                            // Window related                        
                            BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
                            // This resolves to the base window's Close(bool), not the Close above,
                            // which is why the back-button deregistration is done by hand just
                            // before it.
                            Close(false);

                            GameStaticData.MDResourceAmount premiumCurrencyResource = new GameStaticData.MDResourceAmount();
                            premiumCurrencyResource.Id = GameStaticData.EResourceType.Premium;
                            premiumCurrencyResource.Amount = m_iPremiumCost - amount;

                            UI.OpenMissingCurrencyWindow("AttackBaseMissingResourcesConfirmationWindowTitleGotoShop".Translate(), "AttackBaseMissingResourcesConfirmationWindowMessageGotoShop".Translate(), premiumCurrencyResource);
                        }
                        else
                        {
                            // Enough premium: confirm, then close through the Close above, which
                            // also unhooks the click handler.
                            m_Callback(true);
                            Close();
                        }
                        break;

                    case "btnClose":
                        if (m_Callback != null)
                        {
                            m_Callback(false);
                        }

                        Close();
                        break;
                }
            }
            else 
            {

                switch (_eventProperties.SourceName)
                {
                    case "btnOk":
                        double amount;
                        amount = DataManager.User.Inventory.GetSpendablePremiumCurrency();

                        // Same shortfall check as the branch above: the missing-currency window is
                        // asked for the difference between the price and the spendable premium.
                        if (amount < m_iPremiumCost)
                        {
                            //Open missing premium currency window                      
                            // Window related                        
                            BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
                            Close(false);

                            GameStaticData.MDResourceAmount premiumCurrencyResource = new GameStaticData.MDResourceAmount();
                            premiumCurrencyResource.Id = GameStaticData.EResourceType.Premium;
                            premiumCurrencyResource.Amount = m_iPremiumCost - amount;

                            UI.OpenMissingCurrencyWindow("AttackBaseMissingResourcesConfirmationWindowTitleGotoShop".Translate(), "AttackBaseMissingResourcesConfirmationWindowMessageGotoShop".Translate(), premiumCurrencyResource);
                        }
                        else
                        {
                            m_Callback(true);
                            Close();
                        }
                        break;

                    case "btnClose":
                        if (m_Callback != null)
                        {
                            m_Callback(false);
                        }
                        Close();
                        break;
                }
            }
        }

        /// <summary>
        /// Utility function to create a list box button for the resource cost display
        /// Also prepares the update proxy factory action using the UpdateResourceCostsListBoxButton function.
        /// </summary>
        /// <param name="_listBoxName">List box nui name.</param>
        /// <param name="_name">List box child name (unique).</param>
        /// <param name="_text">List box child display text.</param>
        /// <param name="_eResourceType">Resource type of the requested costs.</param>
        /// <returns>A tuple, consisting of the lb child and the update action.</returns>
        private Tuple<ListBoxChild, Action<ProxyFactory>> CreateListBoxButton(string _listBoxName,
                                                                              string _name,
                                                                              string _text,
                                                                              GameStaticData.EResourceType _eResourceType,
                                                                              string _icon,
                                                                              bool _bIsResourceLabel,
                                                                              bool _isMissing = false)
        {

            // Resource rows use the "ResourceLabel" template and cost rows use "IconLabel"; the
            // _name string becomes the child's name inside the list box.
            ListBoxChild lbcChild = _bIsResourceLabel ? new ListBoxChild("ResourceLabel", _name) : new ListBoxChild("IconLabel", _name);

            // The lambda captures all arguments, so the controls are only filled when the action
            // is invoked with a factory.
            return new Tuple<ListBoxChild, Action<ProxyFactory>>(lbcChild, factory =>
                {
                    UpdateListBoxButton(factory,
                                        _listBoxName,
                                        _name,
                                        _text,
                                        _eResourceType,
                                        _icon,
                                        _bIsResourceLabel,
                                        _isMissing);
                });
        }

        /// <summary>
        /// Proxy factory action for the NuiManager send update method.
        /// </summary>
        /// <param name="_factory">Factory (see Magma.NUI.NuiManager.SendUpdate).</param>
        private void UpdateListBoxButton(ProxyFactory _factory,
                                         string _listBoxName,
                                         string _name,
                                         string _text,
                                         GameStaticData.EResourceType _eResourceType,
                                         string _icon,
                                         bool _bIsResourceLabel,
                                         bool _isMissing = false)
        {
            // Resource labels are set up by the shared helper, which receives the missing flag;
            // icon labels are filled by hand below.
            if (_bIsResourceLabel == true)
            {
                NUIHelper.SetResourceLabelState(_factory,
                                       _listBoxName + "." + _name,
                                       _eResourceType,
                                       _text,
                                       _isMissing);
            }
            else
            {
                // Control paths follow "<list box>.<child>@<control>", matching the child created
                // in CreateListBoxButton.
                LabelProxy lbl = _factory.Create<LabelProxy>(_listBoxName + "." + _name + "@lblText");
                lbl.Text = _text;

                if (_isMissing == true)
                {
                    // Only the missing case changes the colour; otherwise the template's colour is
                    // left as it is.
                    lbl.TextColor = "CodeNoResWithDiamonds";
                }

                BitmapProxy img = _factory.Create<BitmapProxy>(_listBoxName + "." + _name + "@imgIcon");
                img.Texture = _icon;
            }
        }

        /// <summary>
        /// Holder of AttackBaseMissingResourcesConfirmationWindow's cached delegates for VersionManager; nothing is kept in source form.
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
