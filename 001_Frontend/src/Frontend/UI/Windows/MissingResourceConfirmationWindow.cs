/*
 * Asks the player to confirm paying premium currency for resources they lack, and reports the
 * decision through a callback taking a confirmed flag and a premium amount. Each Open overload
 * reduces its input to a cost collection plus per-resource levels and ends in Init. Init registers
 * the back-button and click handlers, stores the texts, resets the premium total and builds the
 * window. UpdateWindow lists each resource short of its cost and sums the premium price of the
 * shortfall. The Ok button then either hands that sum to the callback or, when the player cannot
 * afford it, opens the missing-currency window for the difference and stays open.
 */
using SyraLin.Util;
using System;
using System.Collections.Generic;

namespace Frontend.UI.Windows
{
    public class MissingResourceConfirmationWindow : Window<UI>, IBtnBackBehaviour
    {
        /// <summary>
        /// Receives false and 0 on close or back, and true with the premium total on Ok.
        /// </summary>
        System.Action<bool, long> m_Callback;

        private GameStaticData.MDCollection<GameStaticData.EResourceType, GameStaticData.MDResourceAmount> m_ResourceAmountCosts;
        /// <summary>
        /// Level per resource type passed to the premium exchange. It needs an entry for every
        /// resource in the cost collection.
        /// </summary>
        private Dictionary<GameStaticData.EResourceType, int> m_iLevels;
        /// <summary>
        /// Running premium total of all shortfalls. UpdateWindow builds it up, and both click
        /// handlers read it.
        /// </summary>
        private long m_iPremiumCost;
        private string m_WindowMessageBody;
        private string m_WindowMessageTitle;
        private string m_WindowGotoShopBody;
        private string m_WindowGotoShopTitle;

        /// <summary>
        /// The three constructors differ only in the owning UI, whose concrete type later decides
        /// which OpenMissingCurrencyWindow is called.
        /// </summary>
        public MissingResourceConfirmationWindow(MainUI _mainUI)
            : base(_mainUI, "GUI/ConfirmationWindow.raw.nui", EWindowLayer.Popup2)
        {
        }

        public MissingResourceConfirmationWindow(RegionUI _regionUI)
            : base(_regionUI, "GUI/ConfirmationWindow.raw.nui", EWindowLayer.Popup2)
        {
        }

        public MissingResourceConfirmationWindow(BaseUI _baseUI)
            : base(_baseUI, "GUI/ConfirmationWindow.raw.nui", EWindowLayer.Popup2)
        {
        }

        public static void PreloadElements(PreloadTracker _tracker)
        {

            AddTemplate(_tracker, "GUI/ConfirmationWindow.raw.nui", false);
        }

        public void Open(Action<bool, long> _callback, GameStaticData.MDCollection<GameStaticData.EResourceType, GameStaticData.MDResourceAmount> _costs, Dictionary<GameStaticData.EResourceType, int> _iLevels, String _titleText, String _bodyText, String _gotoShopTitleText, String _gotoShopBodyText)
        {
            Init(_callback, _costs, _iLevels, _titleText, _bodyText, _gotoShopTitleText, _gotoShopBodyText);
        }

        /// <summary>
        /// Wraps one cost into a one-item collection and a levels dictionary keyed by that cost's
        /// resource, which satisfies the level lookup in UpdateWindow.
        /// </summary>
        public void Open(Action<bool, long> _callback, GameStaticData.MDResourceAmount _cost, int _iLevel, String _titleText, String _bodyText, String _gotoShopTitleText, String _gotoShopBodyText)
        {
            //Create Collection with single cost;
            Action<bool, long> callback = _callback;
            GameStaticData.MDCollection<GameStaticData.EResourceType, GameStaticData.MDResourceAmount> costs = new GameStaticData.MDCollection<GameStaticData.EResourceType, GameStaticData.MDResourceAmount> { _cost };
            Open(callback, costs, new Dictionary<GameStaticData.EResourceType, int>() { { _cost.Id, _iLevel } }, _titleText, _bodyText, _gotoShopTitleText, _gotoShopBodyText);
        }

        public void Open(Action<bool, long> _callback, GameStaticData.EResourceType _resourceType, double _resourceAmount, int _iLevel, String _titleText, String _bodyText, String _gotoShopTitleText, String _gotoShopBodyText)
        {
            // Builds the cost from a bare type and amount, then goes through the single-cost
            // overload.
            Open(_callback, new GameStaticData.MDResourceAmount { Id = _resourceType, Amount = _resourceAmount }, _iLevel, _titleText, _bodyText, _gotoShopTitleText, _gotoShopBodyText);
        }

        private void Init(Action<bool, long> _callback, GameStaticData.MDCollection<GameStaticData.EResourceType, GameStaticData.MDResourceAmount> _costs, Dictionary<GameStaticData.EResourceType, int> _iLevels, String _titleText, String _bodyText, String _gotoShopTitleText, String _gotoShopBodyText)
        {
            // Register Back-Button-Behaviour
            Frontend.Helper.BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);

            // Init sets the click handler and Close sets it to null, so it is present only while
            // the window is open.
            EventHandlers[Magma.NUI.Events.EventType.ControlClicked] = OnButtonClicked;

            m_Callback = _callback;
            m_iLevels = _iLevels;
            m_ResourceAmountCosts = _costs;
            m_WindowMessageBody = _bodyText;
            m_WindowMessageTitle = _titleText;
            m_WindowGotoShopBody = _gotoShopBodyText;
            m_WindowGotoShopTitle = _gotoShopTitleText;
            // Must be reset before the update, because UpdateWindow adds to the total rather than
            // assigning it.
            m_iPremiumCost = 0;

           
            // UpdateWindow runs inside this update and is where m_iPremiumCost gets its value.
            Magma.NUI.NuiManager.Instance.SendUpdate((factory) => { UpdateWindow(factory); });   
            Open(true);
        }

        public void Close()
        {
            // Deregister Back-Button-Behaviour
            Frontend.Helper.BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);

            EventHandlers[Magma.NUI.Events.EventType.ControlClicked] = null;
            Close(false);
        }

        public override void OnUIUpdateTick()
        {
            base.OnUIUpdateTick();
        }

        void IBtnBackBehaviour.OnBtnBackPressed()
        {
            // Back reports a refusal the same way the close button does, and skips the callback if
            // none was given.
            if (m_Callback != null) {
                m_Callback(false, 0);
            }
            Close();
        }

        private void OnButtonClicked(Magma.NUI.Events.EventProperties _eventProperties)
        {
            // Version.UseOldVersion routes every click to OnButtonClicked_Old, which skips the
            // handling below.
            if (Version.UseOldVersion)
            {
                OnButtonClicked_Old(_eventProperties);
                return;
            }

            switch (_eventProperties.SourceName)
            {
                case "btnClose":
                    if (m_Callback != null) {
                        m_Callback(false, 0);
                    }
                    Close();
                    break;
                case "btnOk":
                    // Affordability is checked against spendable premium at click time, not at the
                    // time the window was built.
                    long availablePremium = Frontend.DataExtensions.InventoryExtensions.GetSpendablePremiumCurrency(Frontend.Data.DataManager.User.Inventory);
                    if (availablePremium < m_iPremiumCost)
                    {

                        // Only the difference is requested: a total of 50 with 30 available asks
                        // for 20. The window then stays open and the callback is not called.
                        var cost = new GameStaticData.MDResourceAmount();
                        cost.Id = GameStaticData.EResourceType.Premium;
                        cost.Amount = m_iPremiumCost - availablePremium;

                        // The owner's concrete type, fixed by the constructor used, picks which UI
                        // opens the missing-currency window.
                        if (this.UI is BaseUI)
                        {
                            (this.UI as BaseUI).OpenMissingCurrencyWindow(m_WindowGotoShopTitle, m_WindowGotoShopBody, cost, null);
                        }
                        else if (this.UI is RegionUI)
                        {
                            (this.UI as RegionUI).OpenMissingCurrencyWindow(m_WindowGotoShopTitle, m_WindowGotoShopBody, cost, null);
                        }
                        else if (this.UI is MainUI)
                        {
                            (this.UI as MainUI).OpenMissingCurrencyWindow(m_WindowGotoShopTitle, m_WindowGotoShopBody, cost, null);
                        }
                        return;
                    }

                    // Reports acceptance with the premium amount. This window itself does not
                    // change the inventory.
                    m_Callback(true, m_iPremiumCost);
                    Close();
                    break;
            }
        }

        private void UpdateWindow(Magma.NUI.Proxy.ProxyFactory factory)
        {
            var titleLabel = factory.Create<Magma.NUI.Proxy.LabelProxy>(Name + "@lblTitle");
            titleLabel.Text = m_WindowMessageTitle;

            var messageLabel = factory.Create<Magma.NUI.Proxy.LabelProxy>(Name + "@lblMessage");
            messageLabel.Text = m_WindowMessageBody;

            // The child list is assigned to the list box first, and rows are added to it as
            // shortfalls are found.
            var missingItems = new List<Magma.NUI.ListBoxChild>();
            var missingListbox = factory.Create<Magma.NUI.Proxy.ListBoxProxy>(Name + ".lstResourcesMissing@");
            missingListbox.Children = missingItems;

            foreach (var resourceAmount in m_ResourceAmountCosts)
            {
                // The owned amount is floored before subtracting, so owning 12.7 against a cost of
                // 20 counts as 12 and leaves 8 missing. Costs already covered give 0 and are
                // skipped.
                double currentAmount = Math.Floor(Frontend.DataExtensions.PlayerExtensions.GetResourceCount(Frontend.Data.DataManager.OwnPlayer, resourceAmount.Id));
                var missingAmount = Math.Max(0, resourceAmount.Amount - currentAmount);

                if(missingAmount > 0)
                {
                    // Each short resource adds its exchange price, looked up with that resource's
                    // level. A cost whose resource has no level key throws here.
                    m_iPremiumCost += GameStaticData.MDMain.Instance.Exchange.GetPremiumCostForResource(resourceAmount.Id, missingAmount, m_iLevels[resourceAmount.Id]);
                    missingItems.Add(new Magma.NUI.ListBoxChild("ResourceLabel", resourceAmount.Id.ToString()));
                    // The resource type name serves as the row name for both the list child and
                    // the label path, and the missing amount is rounded up for display.
                    UpdateListBoxButton(factory, Name + ".lstResourcesMissing", resourceAmount.Id.ToString(), Frontend.UI.Util.Numbers.Format(missingAmount, Frontend.UI.Util.Numbers.ERoundingMode.Ceiling), GameStaticData.MDResourceType.GetIcon(resourceAmount.Id), resourceAmount.Id, true, missingAmount > 0);
                }
                
            }

            long availablePremium = Frontend.DataExtensions.InventoryExtensions.GetSpendablePremiumCurrency(Frontend.Data.DataManager.User.Inventory);
            var premiumItems = new List<Magma.NUI.ListBoxChild>();
            var listResources = factory.Create<Magma.NUI.Proxy.ListBoxProxy>(Name + ".lstResources@");
            listResources.Children = premiumItems;

            // The premium row is always added, even when the total is 0. It is marked missing when
            // spendable premium is below the total.
            premiumItems.Add(new Magma.NUI.ListBoxChild("IconLabel", "Premium"));
            UpdateListBoxButton(factory, Name + ".lstResources", "Premium", Frontend.UI.Util.Numbers.Format((double)m_iPremiumCost, Frontend.UI.Util.Numbers.ERoundingMode.Floor), GameStaticData.MDResourceType.GetIcon(GameStaticData.EResourceType.Premium), GameStaticData.EResourceType.Premium, false, availablePremium < m_iPremiumCost);

        }
        /// <summary>
        /// Resource rows go through NUIHelper.SetResourceLabelState. Other rows set the label text,
        /// the icon and, when missing, a text color directly.
        /// </summary>
        private void UpdateListBoxButton(Magma.NUI.Proxy.ProxyFactory _factory, string _listBoxName, string _name, string _text, string _icon, GameStaticData.EResourceType _eResourceType, bool _bIsResourceLabel, bool _isMissing = false)
        {
            if (_bIsResourceLabel)
            {
                Frontend.UI.Util.NUIHelper.SetResourceLabelState(
                    _factory, _listBoxName + "." + _name, _eResourceType, _text, _isMissing);
                return;
            }

            var label = _factory.Create<Magma.NUI.Proxy.LabelProxy>(_listBoxName + "." + _name + "@lblText");
            label.Text = _text;
            if (_isMissing)
            {
                // Premium, ProgressResource and None get CodeRed, and all other types get
                // CodeNoResWithDiamonds.
                if (_eResourceType == GameStaticData.EResourceType.Premium || _eResourceType == GameStaticData.EResourceType.ProgressResource || _eResourceType == GameStaticData.EResourceType.None)
                {
                     label.TextColor = "CodeRed";
                }
                else
                {
                    label.TextColor = "CodeNoResWithDiamonds";
                }
            }
            var icon = _factory.Create<Magma.NUI.Proxy.BitmapProxy>(_listBoxName + "." + _name + "@imgIcon");
            icon.Texture = _icon;
        }

        /// <summary>
        /// Same flow as OnButtonClicked, except that the OpenMissingCurrencyWindow calls take three
        /// arguments.
        /// </summary>
        private void OnButtonClicked_Old(Magma.NUI.Events.EventProperties _eventProperties)
        {
            switch (_eventProperties.SourceName)
            {
                case "btnClose":
                    if (m_Callback != null)
                    {
                        m_Callback(false, 0);
                    }
                    Close();
                    break;
                case "btnOk":
                    long availablePremium = Frontend.DataExtensions.InventoryExtensions.GetSpendablePremiumCurrency(Frontend.Data.DataManager.User.Inventory);
                    if (availablePremium < m_iPremiumCost)
                    {

                        var m_iPremiumCostResourceAmount = new GameStaticData.MDResourceAmount();
                        m_iPremiumCostResourceAmount.Id = GameStaticData.EResourceType.Premium;
                        m_iPremiumCostResourceAmount.Amount = m_iPremiumCost - availablePremium;

                        if (this.UI is BaseUI)
                        {
                            (this.UI as BaseUI).OpenMissingCurrencyWindow(m_WindowGotoShopTitle, m_WindowGotoShopBody, m_iPremiumCostResourceAmount);
                        } else if (this.UI is RegionUI)
                        {
                            (this.UI as RegionUI).OpenMissingCurrencyWindow(m_WindowGotoShopTitle, m_WindowGotoShopBody, m_iPremiumCostResourceAmount);
                        } else if (this.UI is MainUI)
                        {
                            (this.UI as MainUI).OpenMissingCurrencyWindow(m_WindowGotoShopTitle, m_WindowGotoShopBody, m_iPremiumCostResourceAmount);
                        }
                        return;
                    }

                    m_Callback(true, m_iPremiumCost);
                    Close();
                    break;
            }
        }

        
    }
}
