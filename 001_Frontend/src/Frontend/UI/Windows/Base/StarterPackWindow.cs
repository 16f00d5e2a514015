/*
 * Shows a starter pack offer and lets the player buy it through the client premium currency shop.
 * Open registers back-button handling and a click handler and subscribes to player, product status
 * and shop catalog changes, and Close undoes all of it. Each of those three events calls
 * UpdateLogic, which re-checks whether the offer exists, stores its native shop id in
 * m_sNativeShopId, and then either refreshes the layout or closes the window. UpdateLayout
 * combines shop catalog amounts, the store price and the player's current state into one proxy
 * update that switches each section between a showcase and a detail view.
 */
using System.Linq;
using SyraLin.Network;
using SyraLin.Util;
using Frontend.UI.Windows.Main;
using Frontend.UI.Windows.Base;
using Frontend.Data;
using GameStaticData;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using GameState;
using SyraLin.IAP;
using SyraLin.Localization;
using SimulationShared.Shop;
using DataExtensions = Frontend.DataExtensions;
using Frontend.Helper;
using Frontend.DataExtensions;

namespace Frontend.UI.Windows.Base
{
    public class StarterPackWindow : Window<MainUI>, IBtnBackBehaviour
    {
        #region Members

        /// <summary>
        /// Native shop id of the starter pack as of the last UpdateLogic, or null when no offer is
        /// available; it keys the catalog lookups, the status query and BuyItem.
        /// </summary>
        private string m_sNativeShopId;

        #endregion


        #region Constructor + Init

        /// <summary>
        /// Uses the same template path that PreloadElements registers.
        /// </summary>
        public StarterPackWindow(MainUI _mainUI)
            : base(_mainUI, "GUI/Shop/StarterPackWindow.raw.nui", EWindowLayer.ShopPremiumInfoWindows, "", true)
        {}

        public static void PreloadElements(PreloadTracker _tracker)
        {
            AddTemplate(_tracker, "GUI/Shop/StarterPackWindow.raw.nui");
        }

        #endregion


        #region IBtnBackBehaviour implementation

        /// <summary>
        /// The back button behaves like btnClose.
        /// </summary>
        void IBtnBackBehaviour.OnBtnBackPressed()
        {
			Close();
        }

        #endregion


        #region External interface

        public void Open()
        {
            // register window for back-button handling
			BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);

            base.Open();

            EventHandlers[EventType.ControlClicked] = OnControlClicked;

            // The subscriptions come before UpdateLogic, so if it closes the window at once, Close
            // finds every handler attached and removes it.
            DataManager.OwnPlayer.OnChange += OnPlayerChanged;

            var clientPremiumCurrencyShop = Application.Instance.ClientPremiumCurrencyShop;
            clientPremiumCurrencyShop.ProductStatusChanged += OnProductStatusChanged;
            clientPremiumCurrencyShop.IAPShopCatalogChanged += OnIAPManager_ShopCatalogChanged;

            // Draws the initial layout, or closes the window immediately if no offer or shop id is
            // available.
            UpdateLogic();
        }

        public void Close()
        {
            base.Close();

			// unregister window for back-button handling
			BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);

            EventHandlers[EventType.ControlClicked] = null;

            // Skips unsubscribing from the player when there is no player to remove the handler
            // from.
            if (DataManager.OwnPlayer != null)
            {
                DataManager.OwnPlayer.OnChange -= OnPlayerChanged;
            }

            // Removes the handlers added in Open; without this a closed window would keep running
            // UpdateLogic on shop events.
            var clientPremiumCurrencyShop = Application.Instance.ClientPremiumCurrencyShop;
            clientPremiumCurrencyShop.ProductStatusChanged -= OnProductStatusChanged;
            clientPremiumCurrencyShop.IAPShopCatalogChanged -= OnIAPManager_ShopCatalogChanged;
        }

        #endregion


        #region Script state handling

        private void OnControlClicked(EventProperties _eventProperties)
        {
            switch (_eventProperties.SourceName)
            {
                case "btnClose":
                    Close();
                    break;
                case "btnPurchase":
                    OnClickBtnPurchase();
                    break;
                case "btnOpenTooltip":
                    var title = Localization.Translate("TT StarterPack Title");
                    var description = Localization.TranslateFormat("TT StarterPack Description");
                    var data = (ButtonEventData) _eventProperties.Data;
                    // Turns the click position into an offset from the viewport centre, e.g. a
                    // click at X 612 in a 1024-wide viewport gives xPos 100.
                    var xPos = data.X - Application.Instance.ViewportWidth / 2.0f;
                    var yPos = data.Y - Application.Instance.ViewportHeight / 2.0f;

                    Application.Instance.MainUI.OpenBasicToolTip(EBasicToolTipType.Description,
                                                                 xPos, yPos,
                                                                 title, description, EBasicToolTipPosition.Bottom);
                    break;
            }
        }


        private void OnIAPManager_ShopCatalogChanged()
        {
            // Update UI, because shop catalog contains the new price and new buildings and it's called initially.
            UpdateLogic();
        }

        private void OnProductStatusChanged()
        {
            // Update UI, because starter pack purchase has start or is complete or failed.
            UpdateLogic();
        }

        private void OnPlayerChanged(ChangeReason _reason)
        {
            // Update UI, because the player has changed by clan swap and pack has been bought on other account or other reason
            UpdateLogic();
        }

        private void OnClickBtnPurchase()
        {
            var clientPremiumCurrencyShop = Application.Instance.ClientPremiumCurrencyShop;
            // While the window is open the id is non-null, because UpdateLogic closes the window
            // whenever it would be null.
            clientPremiumCurrencyShop.BuyItem(m_sNativeShopId);
        }

        /// <summary>
        /// Decides whether the window may stay open: the offer must be available and a native shop
        /// id must exist for it.
        /// </summary>
        private void UpdateLogic()
        {
            var clientPremiumCurrencyShop = Application.Instance.ClientPremiumCurrencyShop;
            bool isOfferAvailable = clientPremiumCurrencyShop.IsStarterPackOfferAvailable();

            // Reset first so an id from an earlier call does not survive once the offer
            // disappears.
            m_sNativeShopId = null;

            if (isOfferAvailable)
            {
                m_sNativeShopId = Application.Instance.ClientPremiumCurrencyShop.GetStarterPackShopId();

                if (m_sNativeShopId == null)
                {
                    // If there is no Starter Pack Native Shop id available, hide the window because the purchase is not possible.
                    // Maybe it has become unavailable after all backend starterpack checks.
                    isOfferAvailable = false;
                }
            }

            if (isOfferAvailable)
            {
                UpdateLayout();
            }
            else
            {
                Close();
            }
        }

        #endregion


        #region UI update

        /// <summary>
        /// Returns without touching the UI if there is no player or main base; otherwise every
        /// value below is computed before one batched UI update.
        /// </summary>
        private void UpdateLayout()
        {
            IPlayer player = DataManager.OwnPlayer;

            if (player == null)
            {
                return;
            }

            IBase mainBase = player.GetMainBase();

            if (mainBase == null)
            {
                return;
            }

            // We need to compare the current value (not pack bought value). That is why the three buildings can have more than their amounts in game and it is meant to be that way.
            int productTotalCraneAmount = 0;
            int totalStorageHoursAfterProductPurchase = 0;

            // ***** Get Product Data *****
            int granedCurrency = 0;

            int productTotalAmountCranes = 0;

            int currentStorageHoursInMinutes = 0;
            int productStorageHours = 0;


            var price = "n/a";

            // If the catalog has no item with this id, all product amounts stay 0.
            ShopItem shopItem = DataManager.ShopCatalog.Items.FirstOrDefault(q => q.NativeShopId == m_sNativeShopId);

            if (shopItem != null)
            {
                // Currency amount
                granedCurrency = shopItem.GetAmountCurrency();

                // Crane amount
                productTotalAmountCranes = shopItem.GetAmountAdditionalBuilderUnlock() + 1;
                // The pack's crane total is its additional builder unlocks plus one, e.g. 2
                // additional unlocks give 3 cranes.
                productTotalCraneAmount = productTotalAmountCranes;

                // Storage
                productStorageHours = shopItem.GetAmountStorageHours();

                // The int cast drops any fractional part of the base's storage hours value.
                currentStorageHoursInMinutes = (int) mainBase.GetBuildingStorageHours();

                // Pack and current storage are added, e.g. 12 pack hours and 24 current hours show
                // as 36.
                totalStorageHoursAfterProductPurchase = productStorageHours + currentStorageHoursInMinutes;
                // ***** Get Product Data End *****
            }

            // Take the price from the native store catalog, "n/a" if the product is not listed there.
            var iapCatalogItem = IAPManager.Catalog.FirstOrDefault(q => q.ProductId == m_sNativeShopId);
            if (iapCatalogItem != null)
            {
                price = iapCatalogItem.Price;
            }

            // Gather player information if he already bought and owns the pack to show it as inactive.
            int playerStorageBuildingId = player.ResourceBuildingCapacityUnlock;
            MDResourceBuildingStorageItem playerOwnedStorageItem = null;
            

            // A capacity unlock id of zero or less leaves playerOwnedStorageItem null, which
            // forces the storage detail view.
            if (playerStorageBuildingId > 0)
            {
                playerOwnedStorageItem = MDMain.Instance.Commerce.ResourceBuildingStorageItems.GetById(playerStorageBuildingId);
            }

            // Any status other than the two in-progress ones shows the active purchase group.
            string sPurchaseStatusSwitchNodeName = "grpActive";

            switch (Application.Instance.ClientPremiumCurrencyShop.GetShopItemStatus(m_sNativeShopId))
            {
                case ClientPremiumCurrencyShop.EShopItemStatus.PurchaseInProgress:
                    sPurchaseStatusSwitchNodeName = "grpPurchaseInProgress";
                    break;

                case ClientPremiumCurrencyShop.EShopItemStatus.PurchaseRequested:
                    sPurchaseStatusSwitchNodeName = "grpRequestInProgress";
                    break;
            }


            // All label and switch changes are sent in one update, using the values computed
            // above.
            NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
            {

                factory.Create<LabelProxy>(Name + "@lblDiamonds").Text = Localization.TranslateFormat("X Diamonds", granedCurrency);

                // Builders
                var builderSwitch = factory.Create<SwitchProxy>(string.Format("{0}@swtHas3Builders", Name));
                
                // Showcase + Main base owns max cranes. 
                // (only works if player does not have more cranes from another pack) 
                if (player.ParallelBuildCountMax >= productTotalCraneAmount)
                {
                    builderSwitch.CurrentIndex = 1;
                }
                else
                {
                    // Otherwise the detail view is shown with the pack's crane total, e.g. a
                    // player with max 2 parallel builds and a 3-crane pack sees 3 here.
                    builderSwitch.CurrentIndex = 0;
                    factory.Create<LabelProxy>(Name + "@lblCraneAmount").Text = productTotalAmountCranes.ToString();
                    factory.Create<LabelProxy>(Name + "@lblCraneDescription").Text = Localization.TranslateFormat("StarterPack Crane Description", productTotalAmountCranes);
                }

                // Storages
                var storageSwitch = factory.Create<SwitchProxy>(string.Format("{0}@swtHasStorage", Name));

                // Showcase if the player already owns at least the pack's storage hours.
                if (playerOwnedStorageItem != null && playerOwnedStorageItem.Amount >= productStorageHours)
                {
                    storageSwitch.CurrentIndex = 1;
                }
                else
                {
                    // The detail view shows the combined hours followed by the translated hours
                    // postfix, e.g. "36" plus the postfix.
                    storageSwitch.CurrentIndex = 0;
                    factory.Create<LabelProxy>(Name + "@lblStorageHours").Text = string.Format("{0}{1}", totalStorageHoursAfterProductPurchase, Localization.Translate("TimeHoursPostfix"));
                    factory.Create<LabelProxy>(Name + "@lblStorageDescription").Text = Localization.TranslateFormat("StarterPack Storage Description", totalStorageHoursAfterProductPurchase);
                }

                // The price is the store string, or "n/a" when the store catalog does not list the
                // product.
                factory.Create<LabelProxy>(Name + "@btnPurchase.lblText").Text = Localization.TranslateFormat("Buy Starter Pack for X", price);

                SwitchProxy purchaseSwitch = factory.Create<SwitchProxy>(string.Format("{0}@swtPurchaseStatus", Name));
                // Picks the child group chosen from the shop item status.
                purchaseSwitch.SetCurrentIndexByChildName(sPurchaseStatusSwitchNodeName);

            });

            

        }

        #endregion
    }
}
