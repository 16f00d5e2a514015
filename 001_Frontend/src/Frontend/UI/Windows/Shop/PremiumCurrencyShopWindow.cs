/*
 * Shows a window of premium currency offers that players can buy with real money, and keeps its
 * cards in step with the purchase state. Each offer appears only if it is in both the
 * player-adapted shop catalog and the in-app purchase catalog, and each one is backed by a nested
 * layout object that builds its card and remembers the card's node path. Open subscribes to
 * product-status and catalog changes, and both events call UpdateLayout. UpdateLayout works out
 * which cards to add or remove, rebuilds the list only when that set changes, and then refreshes
 * every card through NUI updates. Clicks are routed by control name, and each card's tag carries
 * its native shop id to the buy or info handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SyraLin.Localization;
using SyraLin.IAP;

using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;

using SimulationShared.Shop;

using Frontend;
using Frontend.UI;
using Frontend.Data;
using Frontend.UI.Util;
using Frontend.DataExtensions;
using SyraLin.Util;
using Frontend.Helper;

using Version = Frontend.Version;

namespace Frontend.UI.Windows.Shop
{
	public class PremiumCurrencyShopWindow : ShopWindow<MainUI>, IBtnBackBehaviour
	{
		/// <summary>
		/// Registers the window on the ShopPremium layer under the name "PremiumCurrencyShop"; that
		/// name is the root of every card's node path.
		/// </summary>
		public PremiumCurrencyShopWindow(MainUI _mainUI)
			: base(_mainUI, EWindowLayer.ShopPremium, "PremiumCurrencyShop")
		{
			// Keyed by native store product id, the same id that UpdateLayout compares against
			// both catalogs.
			m_LookupPremiumShopLayoutItem = new Dictionary<string, PremiumShopLayoutItem>();
		}

		/// <summary>
		/// Adds nothing beyond the base shop window's preloading.
		/// </summary>
		public static void PreloadElements( PreloadTracker _tracker )
		{
			ShopWindow<MainUI>.PreloadElements( _tracker );
		}

		//
		// WINDOW
		//
		#region WINDOW
        private class PremiumShopLayoutItem
        {
            /// <summary>
            /// Created on first read of UIElement and set back to null by Destroy.
            /// </summary>
            private ListBoxChild m_UIElement;
            private PremiumCurrencyShopWindow m_ParentWindow;

            /// <summary>
            /// Cached the first time NodeFullPath is read, since it depends only on the parent
            /// window name and m_sShopId.
            /// </summary>
            private string m_sNodeFullPath;
            private string m_sNativeShopId;
            private string m_sShopId;
            /// <summary>
            /// Mirrors the background state last sent to swtShopCard, so SetBackgroundEnabled can
            /// skip updates that change nothing. It starts true.
            /// </summary>
            private bool m_bEnabled;

            public PremiumShopLayoutItem( PremiumCurrencyShopWindow _parentWindow, string _sNativeShopId )
            {
                m_ParentWindow = _parentWindow;
                m_sNativeShopId = _sNativeShopId;
                m_bEnabled = true;

                // Resolves the game-side shop id and sort order from the native id. If no item
                // matches, UiOrder stays 0 and m_sShopId stays null.
                ShopItem shopItem = DataManager.ShopCatalog.Items.FirstOrDefault( q => q.NativeShopId == m_sNativeShopId );
                if( shopItem != null )
                {
                    UiOrder = shopItem.UiOrder;
                    m_sShopId = shopItem.Id;
                }
            }

            public void UpdateLayout( ProxyFactory _factory )
            {
                ClientPremiumCurrencyShop clientPremiumCurrencyShop = Application.Instance.ClientPremiumCurrencyShop;

                string sShopItemName = "";
                string sShopItemDescription = "";
                string sIcon = "";
                string sIconDisabled = "";
                string sPrice = "";
                int iCurrency = 0;
                int iHours = 0;
                int iCoolant = 0;
                int iAdditionalBuilderUnlock = 0;
                bool isStarterPack = false;
                

                // The item is looked up again on every refresh, so changed names, icons or amounts
                // in the catalog show up without rebuilding the card.
                ShopItem shopItem = DataManager.ShopCatalog.Items.FirstOrDefault( q => q.Id == m_sShopId );
                if( shopItem != null )
                {
                    sShopItemName = Localization.DynamicTranslate( shopItem.DisplayNameLocaTag );
                    sIcon = shopItem.Icon;
                    sIconDisabled = shopItem.IconDisabled;

                    iCurrency = shopItem.GetAmountCurrency();
                    iHours = shopItem.GetAmountStorageHours();
                    iCoolant = shopItem.GetAmountCoolantStorage();
                    iAdditionalBuilderUnlock = shopItem.GetAmountAdditionalBuilderUnlock();
                    isStarterPack = shopItem.IsStarterPack();

                    if( iHours > 0 )
                    {
                        // Above 48 hours the storage is shown in whole days, rounded down by
                        // integer division: 72 gives "+3d storage", 50 gives "+2d storage", and 48
                        // stays "+48h storage".
                        if( iHours > 48 )
                        {
                            int days = iHours / 24;
                            sShopItemDescription = Localization.TranslateFormat ("+{0}d storage", days);
                        }
                        else
                        {
                            sShopItemDescription = Localization.TranslateFormat ("+{0}h storage", iHours);
                        }
                        
                    }
                    if( iCoolant > 0 )
                    {
                        // Each extra line is joined with "[br]" only if text is already there. For
                        // example, 24 hours and 2 rods give "+24h storage[br]+2 fuel rod".
                        if( !string.IsNullOrEmpty( sShopItemDescription ) )
                        {
                            sShopItemDescription += "[br]";
                        }
                        sShopItemDescription += Localization.TranslateFormat ("+{0} fuel rod", iCoolant);
                    }
                    if( iAdditionalBuilderUnlock > 0 )
                    {
                        if( !string.IsNullOrEmpty( sShopItemDescription ) )
                        {
                            sShopItemDescription += "[br]";
                        }
                        sShopItemDescription += Localization.TranslateFormat ("+{0} cranes", iAdditionalBuilderUnlock);
                    }
                }


                // The localized price comes from the store catalog. If the product is missing
                // there, the cost label is left empty.
                ICatalogItem catalogItem = IAPManager.Catalog.FirstOrDefault( q => q.ProductId == m_sNativeShopId );
                if( catalogItem != null )
                {
                    sPrice = catalogItem.Price;
                }


                bool enabled = true;
                string status = "grpActive";
                // Any status other than the two handled here keeps the card active and clickable.
                // A disabled card sends ControlDisabledClicked instead, and that shows the
                // "Purchase in progress" message.
                switch( clientPremiumCurrencyShop.GetShopItemStatus( m_sNativeShopId) )
                {
                    case ClientPremiumCurrencyShop.EShopItemStatus.PurchaseInProgress:
                        status = "grpPurchaseInProgress";
                        enabled = false;
                        break;
                    case ClientPremiumCurrencyShop.EShopItemStatus.PurchaseRequested:
                        status = "grpRequestInProgress";
                        enabled = false;
                        break;
                }

                ButtonProxy shopItemCard = _factory.Create<ButtonProxy>( NodeFullPath + "@BtnShopItemCard" );
                // The tag carries the native id back to OnControlClicked, which passes it to the
                // buy and info handlers.
                shopItemCard.Tag = m_sNativeShopId;
                shopItemCard.Enabled = enabled;

                ButtonProxy shopItemInfoButton = _factory.Create<ButtonProxy>( NodeFullPath + "@btnInfo" );
                shopItemInfoButton.Tag = m_sNativeShopId;

                LabelProxy lblShopItemName = _factory.Create<LabelProxy>( NodeFullPath + "@lblShopItemName" );
                lblShopItemName.Text = sShopItemName;

                BitmapProxy bmpShopItemImage = _factory.Create<BitmapProxy>( NodeFullPath + "@bmpShopItemImage" );
                bmpShopItemImage.Texture = sIcon;

                BitmapProxy bmpShopItemImageDisabled = _factory.Create<BitmapProxy>( NodeFullPath + "@bmpShopItemImageDisabled" );
                bmpShopItemImageDisabled.Texture = sIconDisabled;

                // isStarterPack stays false when the catalog no longer contains m_sShopId, so
                // such a card falls back to the regular layout.
                if( isStarterPack )
                {
                    LabelProxy lblShopCraneTotal = _factory.Create<LabelProxy>( NodeFullPath + "@lblShopCraneTotal" );
                    // The total counts one base crane on top of the unlocks, so an item that
                    // unlocks 2 additional builders shows "3 cranes".
                    lblShopCraneTotal.Text = Localization.TranslateFormat ("{0} cranes", iAdditionalBuilderUnlock + 1);

                    LabelProxy lblShopStorage = _factory.Create<LabelProxy>( NodeFullPath + "@lblShopStorage" );
                    // Adds the pack's hours to the main base's current building storage. The cast
                    // to int drops any fractional hour.
                    var shopStorage = iHours + (int)DataManager.OwnPlayer.GetMainBase ().GetBuildingStorageHours ();
                    lblShopStorage.Text = Localization.TranslateFormat ("and {0} storage", shopStorage);
                }
                else
                {
                    LabelProxy lblShopItemDescription = _factory.Create<LabelProxy>( NodeFullPath + "@lblShopItemDescription" );
                    lblShopItemDescription.Text = sShopItemDescription;
                }

                LabelProxy lblAmount = _factory.Create<LabelProxy>( NodeFullPath + "@lblAmount.lblText" );
                lblAmount.Text = Numbers.Format(iCurrency);

                LabelProxy lblCost = _factory.Create<LabelProxy>( NodeFullPath + "@lblCost.lblText" );
                lblCost.Text = sPrice;

                SwitchProxy swtShopCardResources = _factory.Create<SwitchProxy>( NodeFullPath + "@swtShopCardResources" );
                swtShopCardResources.SetCurrentIndexByChildName( status );

                SwitchProxy swtStarterPack = _factory.Create<SwitchProxy>( NodeFullPath + "@swtStarterPack" );
                // Index 1 shows the starter-pack layout and index 0 the regular one, matching the
                // label chosen above.
                swtStarterPack.CurrentIndex = isStarterPack ? 1 : 0;
            }

            public void SetBackgroundEnabled( bool _bEnabled, ProxyFactory _factory )
            {
                // Without this check, every refresh would send a switch update for each card even
                // when its state had not changed.
                if( m_bEnabled == _bEnabled )
                    return;

                m_bEnabled = _bEnabled;

                SwitchProxy swtShopCard = _factory.Create<SwitchProxy>( NodeFullPath + "@swtShopCard" );
                // Index 0 is the normal background and index 1 the dimmed one.
                swtShopCard.CurrentIndex = m_bEnabled ? 0 : 1;
            }

            public ListBoxChild UIElement
            {
                get
                {
                    if( m_UIElement == null )
                    {
                        // The child is named after m_sShopId, and NodeFullPath uses the same
                        // segment to address controls inside this card.
                        m_UIElement = new ListBoxChild( "PremiumShopItemCard", m_sShopId );
                    }
                    return m_UIElement;
                }
            }

            public string NodeFullPath
            {
                get
                {
                    if( string.IsNullOrEmpty( m_sNodeFullPath ) )
                    {
                        // Produces "<window name>.lstShopItems0.<shop id>". Callers append
                        // "@<control>" to reach a control inside the card.
                        m_sNodeFullPath = m_ParentWindow.Name + "." + "lstShopItems0" + "." + m_sShopId;
                    }
                    return m_sNodeFullPath;
                }
            }

            public void Destroy()
            {
                // Only drops the cached list child. The caller removes the entry from the lookup.
                m_UIElement = null;
            }

            public int UiOrder
            {
                get;
                set;
            }

            public string NativeShopId
            {
                get { return m_sNativeShopId; }
            }
        }

        private Dictionary<string, PremiumShopLayoutItem> m_LookupPremiumShopLayoutItem;

        public override void Open()
        {
            // Handlers and event subscriptions are set up before the first UpdateLayout and before
            // base.Open, so the opening window already shows current state.
            BtnBackController.Instance.RegisterBtnBackBehaviourWindow( this );

            ClientPremiumCurrencyShop clientPremiumCurrencyShop = Application.Instance.ClientPremiumCurrencyShop;
            // These subscriptions must be undone in Close, or status and catalog changes would
            // keep calling UpdateLayout on a closed window.
            clientPremiumCurrencyShop.ProductStatusChanged += OnProductStatusChanged;
            clientPremiumCurrencyShop.IAPShopCatalogChanged += OnIAPManager_ShopCatalogChanged;

            EventHandlers[ EventType.ControlClicked ] = OnControlClicked;
            EventHandlers[ EventType.ControlDisabledClicked ] = OnControlDisabledClicked;

            UpdateLayout();

            base.Open();
        }

        public override void Close()
        {
            ClientPremiumCurrencyShop clientPremiumCurrencyShop = Application.Instance.ClientPremiumCurrencyShop;
            clientPremiumCurrencyShop.ProductStatusChanged -= OnProductStatusChanged;
            clientPremiumCurrencyShop.IAPShopCatalogChanged -= OnIAPManager_ShopCatalogChanged;

            EventHandlers[ EventType.ControlClicked ] = null;
            EventHandlers[ EventType.ControlDisabledClicked ] = null;

            BtnBackController.Instance.DeregisterBtnBackBehaviourWindow( this );

            base.Close();
        }

        private void UpdateLayout()
        {
            // These are the ids the store can actually sell. A card is added only if its id
            // appears here as well as in the player-adapted catalog.
            string[] nativeShopIds = IAPManager.Catalog.Select( q => q.ProductId).ToArray();
            var clientPremiumCurrencyShop = Application.Instance.ClientPremiumCurrencyShop;
            var shopCatalog = clientPremiumCurrencyShop.GetPlayerAdaptedShopCatalog ();
            var shopIdsFromShopCatalog = shopCatalog.Items.Select( q => q.NativeShopId ).ToArray();

            bool needToReloadLayout = false;
            var shopItemsToAdd = new List<string>();
            // Collects cards whose id has left the player-adapted catalog. A card already shown is
            // not removed just because its id is missing from the store catalog.
            foreach( var kvp in m_LookupPremiumShopLayoutItem )
            {
                if( !shopIdsFromShopCatalog.Contains( kvp.Key ) )
                {
                    shopItemsToAdd.Add( kvp.Key );
                }
            }
            if( shopItemsToAdd.Count > 0 )
            {
                needToReloadLayout = true;
                foreach( var shopId in shopItemsToAdd )
                {
                    m_LookupPremiumShopLayoutItem[shopId].Destroy();
                    m_LookupPremiumShopLayoutItem.Remove( shopId );
                }
            }

            foreach (var shopId in shopIdsFromShopCatalog)
            {
                // Creates cards only for ids that are not shown yet, so repeated calls keep the
                // existing objects and their cached m_bEnabled state.
                if( Array.IndexOf( nativeShopIds, shopId ) != -1 && !m_LookupPremiumShopLayoutItem.ContainsKey( shopId ) )
                {
                    m_LookupPremiumShopLayoutItem[shopId] = new PremiumShopLayoutItem( this, shopId );
                    needToReloadLayout = true;
                }
            }

            // The list's children are sent again only when a card was added or removed, in the
            // order given by UiOrder.
            if (needToReloadLayout)
            {
                NuiManager.Instance.SendUpdate((ProxyFactory factory) =>
                {
                    var uiElements = new List<ListBoxChild>();
                    foreach( var shopCtrl in m_LookupPremiumShopLayoutItem.Values.OrderBy( q => q.UiOrder ) )
                    {
                        uiElements.Add( shopCtrl.UIElement );
                    }

                    // The bare "@" suffix addresses the list box node itself rather than a control
                    // inside a card.
                    ListBoxProxy lstShopItemCategories = factory.Create<ListBoxProxy>( Name + "." + "lstShopItems0" + "@" );
                    lstShopItemCategories.Children = uiElements;
                } );
            }

            int iUnfinishedTransactionCount = clientPremiumCurrencyShop.GetUnfinishedTransactionCount();
            KeyValuePair<string, ClientPremiumCurrencyShop.EShopItemStatus> unfinishedTransaction = clientPremiumCurrencyShop.GetUnfinishedTransaction();
            // This update is queued after the list rebuild and runs on every call, so status,
            // price and background changes reach all cards even when the set of cards did not
            // change.
            NuiManager.Instance.SendUpdate( (ProxyFactory factory) =>
            {
                SwitchProxy swtCannotReachShopMessage;
                if (!Version.UseOldVersion) {
                    swtCannotReachShopMessage = factory.Create<SwitchProxy>( Name + "." + "swtCannotReachShopMessage" );
                    // Index 0 shows the cannot-reach-shop message when no card passed both catalog
                    // checks. Index 1 hides it.
                    swtCannotReachShopMessage.CurrentIndex = m_LookupPremiumShopLayoutItem.Count() == 0 ? 0 : 1;
                }

                foreach (KeyValuePair<string, PremiumShopLayoutItem> shopCtrl in m_LookupPremiumShopLayoutItem)
                {
                    shopCtrl.Value.UpdateLayout( factory );

					// While a transaction is unfinished, only the card whose id matches that
					// transaction keeps its normal background. For example, with one pending
					// purchase of product A, cards B and C are dimmed and A is not.
					if (iUnfinishedTransactionCount > 0 && unfinishedTransaction.Key != shopCtrl.Value.NativeShopId) {
						shopCtrl.Value.SetBackgroundEnabled (false, factory);
					} else {
						shopCtrl.Value.SetBackgroundEnabled (true, factory);
					}
				}
            });
        }

        /// <summary>
        /// Raised while the window is open, and rebuilds the cards from the changed catalog.
        /// </summary>
        private void OnIAPManager_ShopCatalogChanged()
        {
            UpdateLayout();
        }

        /// <summary>
        /// Raised while the window is open, so each card's status and backgrounds follow the
        /// purchase.
        /// </summary>
        private void OnProductStatusChanged()
        {
            UpdateLayout();
        }
        #endregion


        //
        // IBtnBackBehaviour IMPLEMENTATION
        //
        #region IBtnBackBehaviour IMPLEMENTATION
        void IBtnBackBehaviour.OnBtnBackPressed ()
        {
            Close ();
        }
        #endregion


        //
        // CLICK HANDLING
        //
        #region CLICK HANDLING
        private void OnControlClicked( EventProperties _eventProperties )
        {
            // The data is cast to ButtonEventData before the switch, for every click event this
            // handler receives.
            var eventData = (ButtonEventData) _eventProperties.Data;
            string textValue = eventData.Tag;

			// Matching is done on the control's own name, so every card's buy and info buttons
			// reach the same cases. The tag tells them apart.
			switch ( _eventProperties.SourceName )
            {
                case "btnAreaCloseShop":
                    Close();
                    break;

                case "BtnShopItemCard":
                    HandleClickOnShopItem(textValue);
                    break;

                case "btnInfo":
                    HandleClickOnInfoButton(textValue);
                    break;
            }
        }

        /// <summary>
        /// Clicks on disabled cards arrive here, and the message is shown instead of a purchase.
        /// </summary>
        private void OnControlDisabledClicked( EventProperties _eventProperties )
        {
            Application.Instance.MainUI.ShowFadingErrorText( Localization.Translate("Purchase in progress"), "CodeRed" );
        }

        private void HandleClickOnShopItem( string _sNativeShopId )
        {
            ClientPremiumCurrencyShop clientPremiumCurrencyShop = Application.Instance.ClientPremiumCurrencyShop;

            // The card itself may still be enabled while another product's transaction is
            // unfinished. This check blocks a second purchase in that case.
            if( clientPremiumCurrencyShop.GetUnfinishedTransactionCount() > 0 )
            {
                Application.Instance.MainUI.ShowFadingErrorText( Localization.Translate("Purchase in progress"), "CodeRed" );
				return;
            }

            clientPremiumCurrencyShop.BuyItem(_sNativeShopId);
        }

        private void HandleClickOnInfoButton( string _sNativeShopId )
        {
            // Uses the unadapted shop catalog. Starter packs open their own window, and any other
            // id, including one with no matching item, opens the generic information window.
            ShopItem shopItem = DataManager.ShopCatalog.Items.FirstOrDefault(q => q.NativeShopId == _sNativeShopId);
            if( shopItem != null && shopItem.IsStarterPack() )
            {
                UI.OpenStarterPackWindow();
            }
            else
            {
                UI.OpenShopItemInformationWindow(_sNativeShopId);
            }
        }
        #endregion


        // CARD EFFECTS
        #region CARD EFFECTS
        protected override void SetupShopItemCardEffect()
        {
            // The scene timer is read once, and each card in UiOrder gets a start time 0.15 apart.
            // Four cards start at t, t+0.15, t+0.30 and t+0.45.
            float timeIndex = Application.Instance.CurrentView.Scene.Timer.Time;
            ClearCascadingEffect();

            const float delay = 0.15f;

            foreach( PremiumShopLayoutItem shopCtrl in m_LookupPremiumShopLayoutItem.Values.OrderBy( q => q.UiOrder ) )
            {
                AddCascadingEffect(timeIndex, shopCtrl.NodeFullPath);
                timeIndex += delay;
            }
        }

        protected override void HideShopItemCards()
        {
            // Goes through the same UiOrder sequence as the cascade, using each card's node path.
            foreach( PremiumShopLayoutItem shopCtrl in m_LookupPremiumShopLayoutItem.Values.OrderBy( q => q.UiOrder ) )
            {
                PlayShopItemCardHide( shopCtrl.NodeFullPath );
            }
        }
        #endregion

        /// <summary>
        /// No static state: nothing to clear on a version change.
        /// </summary>
        internal static void VersionChangeReset()
        {
        }
    }
}
