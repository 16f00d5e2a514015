/*
 * Shows a modal window after a premium shop purchase that lists what the bought package granted,
 * and plays the purchase effects when the window closes. Open stores the native shop id, builds
 * the layout and opens the window; UpdateLayout turns the matching catalog item into entries for
 * currency, storage, cranes and coolant, and SendLayoutUpdates pushes them to the UI in two
 * passes. The stored id is shared state: it is read again on Close, which notifies the premium
 * currency shop, shows a success text and plays the collect effect. The back button, btnClose and
 * btnOk all lead to the same Close path.
 */
using System.Collections.Generic;
using System.Linq;
using Magma.NUI;
using Magma.NUI.Proxy;
using GameState;
using Magma.NUI.Events;
using SyraLin.Localization;
using SyraLin.Util;
using Frontend.Data;
using Frontend.DataExtensions;
using Frontend.Helper;
using Frontend.UI.Util;

#pragma warning disable 108

namespace Frontend.UI.Windows.Shop
{
    class ShopPurchaseConfirmationWindow : Window<MainUI>, IBtnBackBehaviour
    {
        /// <summary>
        /// One row of the confirmation list, holding its id, icon and description. The id is both
        /// the ListBoxChild name and the last segment of the path used to fill the row, so ids must
        /// be distinct within one list; the four ids used here are distinct literals.
        /// </summary>
        private class ShopPurchaseConfirmationItemEntry 
		{
			private ListBoxChild m_UIElement;
			
			/// <summary>
			/// The identifier.
			/// </summary>
			private readonly string m_sId;

            /// <summary>
            /// The icon.
            /// </summary>
            private readonly string m_sIcon;

            /// <summary>
            /// The description.
            /// </summary>
            private readonly string m_sDescription;

			/// <summary>
			/// Only stores the values; nothing reaches the UI until UIElement is added to the list
			/// box and UpdateLayout is called with that child's path.
			/// </summary>
			public ShopPurchaseConfirmationItemEntry(string _sId, string _sIcon, string _sDescription)
			{
				m_sId = _sId;

                m_sIcon = _sIcon;
                m_sDescription = _sDescription;
			}

			/// <summary>
			/// Expects the child to exist already, which is why SendLayoutUpdates calls this in a
			/// second update after the list's children are set. Sub-controls are addressed as
			/// path@name, for example "Win.lstShopItemInfo.storage@bmpItemIcon".
			/// </summary>
			public void UpdateLayout(ProxyFactory _factory, string _sFullPath)
			{
                var bmpItemIcon = _factory.Create<BitmapProxy>(string.Format("{0}@bmpItemIcon", _sFullPath));
                bmpItemIcon.Texture = m_sIcon;

			    var lblDescription = _factory.Create<LabelProxy>(string.Format("{0}@lblDescription", _sFullPath));
                lblDescription.Text = m_sDescription;
			}

            /// <summary>
            /// Created on first access and cached, so repeated reads on one entry return the same
            /// child; UpdateLayout builds new entries on every call, so each rebuild gets new
            /// children.
            /// </summary>
            public ListBoxChild UIElement
			{
				get
				{
					if (m_UIElement == null)
					{
						m_UIElement = new ListBoxChild("ShopPurchaseConfirmationItemEntry", m_sId);
					}
					return m_UIElement;
				}
			}
			
			public string Id
			{
				get { return m_sId; }
			}
		}

        /// <summary>
        /// Native shop identifier for the purchased item
        /// </summary>
        private string m_sNativeShopId;

        /// <summary>
        /// Registers the click handler once here; Open must still be called to set the shop id and
        /// fill the content before the window is shown.
        /// </summary>
        public ShopPurchaseConfirmationWindow(MainUI _ui) : base(_ui, "GUI/Shop/ShopPurchaseConfirmationWindow.raw.nui", EWindowLayer.ShopPremiumInfoWindows, "", true)
        {
            EventHandlers[EventType.ControlClicked] = OnControlClicked;
        }

        /// <summary>
        /// Uses the same template path as the constructor so the layout can be loaded ahead of the
        /// first Open.
        /// </summary>
        public static void PreloadElements(PreloadTracker _tracker)
        {
            AddTemplate(_tracker, "GUI/Shop/ShopPurchaseConfirmationWindow.raw.nui", false);
        }

		/// <summary>
		/// Order matters: the id is stored before UpdateLayout, which looks up the catalog item by
		/// it, and the content is sent before the modal opens.
		/// </summary>
		public void Open(string _sNativeShopId)
        {
            BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);
			m_sNativeShopId = _sNativeShopId;
			UpdateLayout();
			OpenModal(false);
		}
        
		/// <summary>
		/// The stored id is read after back-button deregistration, so Open must have run first;
		/// with no matching catalog item the effect step does nothing. The base Close(false) runs
		/// last, after the shop is notified and the effects are started.
		/// </summary>
		public void Close()
		{
            BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);

			Application.Instance.ClientPremiumCurrencyShop.OnCloseShopPurchaseConfirmationWindow(m_sNativeShopId);
			PlayPurchaseFinishedEffects(m_sNativeShopId, null);

			Close(false);
		}

        /// <summary>
        /// Routes the back button through the same Close as the buttons, so the shop notification
        /// and effects also run there.
        /// </summary>
        void IBtnBackBehaviour.OnBtnBackPressed()
        {
            Close();
        }

        /// <summary>
        /// Any other clicked source is ignored.
        /// </summary>
        private void OnControlClicked(EventProperties _eventProperties)
        {
            switch (_eventProperties.SourceName)
            {
                case "btnClose":
                case "btnOk":
                    Close();
                    break;
            }
        }

        /// <summary>
        /// Play the effect for adding items and so on.
        /// </summary>
        private void PlayPurchaseFinishedEffects(string _sNativeShopId, System.Action _onFinish)
        {
            // First catalog item whose native shop id matches; if none matches, no text or effect
            // is shown.
            var shopItem = Data.DataManager.ShopCatalog.Items.FirstOrDefault(q => q.NativeShopId == _sNativeShopId);
            if (shopItem != null)
            {
                var app = Application.Instance;

                MainUI mainUI = app.MainUI;
                string sShopItemName = Localization.DynamicTranslate(shopItem.DisplayNameLocaTag);
                mainUI.ShowFadingErrorText(Localization.TranslateFormat("Item title {0} was successfully bought", sShopItemName), "CodeWhite");

                // The target is the full control path of the icon inside the list, built from the
                // window name and the shop item id, so the effect flies toward that icon.
                string sTargetWindow = string.Format("{0}ShopPurchaseConfirmationWindow.ConfirmationWindow.PopupWindowSmall.PopupWindowSmall.WindowContentMargins.Content.grpInfo.scrollItemInfo.lstShopItemInfo.{1}.{2}",
                    this.Name, shopItem.Id, "bmpItemIcon");

                string sEffectId = "premium" + shopItem.Id;
                // The displayed amount is the currency divided by 100 with integer division: 250
                // gives 2, and anything under 100 gives 0.
                mainUI.PlayResourceCollectEffect2D(GameStaticData.EResourceType.Premium, sEffectId, sTargetWindow, shopItem.GetAmountCurrency() / 100, _onFinish);

                // Capacity effects play only in the base view and only when the item grants
                // storage hours.
                if (app.CurrentViewType == Frontend.View.EViewType.Base)
                {
                    int iAmountStorageHours = shopItem.GetAmountStorageHours();
                    if (iAmountStorageHours > 0)
                    {
                        app.BaseView.PlayCapacityUnlockedEffects();
                    }
                }
            }
        }

        /// <summary>
        /// Updates content layout.
        /// </summary>
        private void UpdateLayout()
        {
            // The old variant differs only in showing the cranes entry without the starter-pack
            // check below.
            if (Version.UseOldVersion)
            {
                UpdateLayout_OldVersion();
                return;
            }

            // Without a player or main base the method returns before SendLayoutUpdates, so no
            // title, header or list update is sent.
            IPlayer ownPlayer = DataManager.OwnPlayer;
            if (ownPlayer == null)
            {
                return;
            }

            IBase mainBase = ownPlayer.GetMainBase();
            if (mainBase == null)
            {
                return;
            }

            string sWindowTitle = "";
            string sPackageHeader = "";
            int iAmountCurrency = 0;
            int iAmountStorageHours = 0;
            int iAdditionalBuilder = 0;
            var entries = new List<ShopPurchaseConfirmationItemEntry>();

            // If no catalog item matches, title and header stay empty and an empty list is still
            // sent.
            var shopItem = Data.DataManager.ShopCatalog.Items.FirstOrDefault(q => q.NativeShopId == m_sNativeShopId);
            if (shopItem != null)
            {
                string sItemTitle = Localization.DynamicTranslate(shopItem.DisplayNameLocaTag);
                sWindowTitle = Localization.TranslateFormat("Item was added", sItemTitle);
                sPackageHeader = Localization.TranslateFormat("The package X with the specifications below has been added to your storage:", sItemTitle);

                iAmountCurrency = shopItem.GetAmountCurrency();
                if (iAmountCurrency > 0)
                {
                    entries.Add(new ShopPurchaseConfirmationItemEntry("currency", 
                        GameStaticData.MDResourceType.GetIcon(GameStaticData.EResourceType.Premium),
                        Localization.TranslateFormat("+Amount currency", Numbers.Format(iAmountCurrency))));
                }

                // The storage row is added whenever hours are granted, even if the storage item
                // cannot be resolved; it then has a null icon and an empty description.
                iAmountStorageHours = shopItem.GetAmountStorageHours();
                if (iAmountStorageHours > 0)
                {
                    string sDescription = "";
                    string sIcon = null;

                    var grantedItem = shopItem.GrantedItems.FirstOrDefault(q => q.ItemType == SimulationShared.Shop.EGameItemType.ResourceBuildingStorageItem);
                    if (grantedItem != null)
                    {
                        int iItemEntryId = 0;
                        // The granted item id is a string; it must parse as an int to match a
                        // storage item in the static commerce data.
                        if (int.TryParse(grantedItem.Id, out iItemEntryId))
                        {
                            var storageItem = GameStaticData.MDMain.Instance.Commerce.ResourceBuildingStorageItems.FirstOrDefault(q => q.Id == iItemEntryId);
                            if (storageItem != null)
                            {
                                sIcon = storageItem.Icon;

                                if (shopItem.IsStarterPack())
                                {
                                    // Starter packs show the total after purchase: granted hours
                                    // plus the base's current storage hours truncated to int, for
                                    // example 24 + 48 shows 72.
                                    sDescription = Localization.TranslateFormat("StarterPack confirmation storage", iAmountStorageHours + (int)mainBase.GetBuildingStorageHours());
                                }
                                else if (iAmountStorageHours > 48)
                                {
                                    // Above 48 hours the value is shown in whole days with integer
                                    // division: 72 gives 3, 60 gives 2. Exactly 48 still shows
                                    // "+48h".
                                    int iDays = iAmountStorageHours / 24;
                                    sDescription = Localization.TranslateFormat("+{0}d storage", iDays);
                                }
                                else
                                {
                                    sDescription = Localization.TranslateFormat("+{0}h storage", iAmountStorageHours);
                                }
                            }
                        }
                    }

                    entries.Add(new ShopPurchaseConfirmationItemEntry("storage", 
                        sIcon,
                        sDescription));
                }

                iAdditionalBuilder = shopItem.GetAmountAdditionalBuilderUnlock();
                if (iAdditionalBuilder > 0)
                {
                    if (shopItem.IsStarterPack())
                    {
                        // A starter pack's builder count is raised by one before display, so 1
                        // unlocked builder shows as 2.
                        iAdditionalBuilder++;
                    }

                    // For a starter pack the row is only shown when the player's maximum parallel
                    // builds is at most the raised count: with a count of 2, a maximum of 2 shows
                    // it and 3 hides it. Other items always show it.
                    if (!shopItem.IsStarterPack() || ownPlayer.ParallelBuildCountMax <= iAdditionalBuilder)
                    {
                        entries.Add(new ShopPurchaseConfirmationItemEntry("cranes", 
                            shopItem.GetConstructionCranesIcon(),
                            Localization.TranslateFormat("X cranes", Numbers.Format(iAdditionalBuilder))));
                    }
                }

                // Coolant storage uses the id "fuelRods"; the row appears only for a positive
                // amount.
                int iAmountCoolant = shopItem.GetAmountCoolantStorage();
                if (iAmountCoolant > 0)
                {
                    entries.Add(new ShopPurchaseConfirmationItemEntry("fuelRods",
                        shopItem.GetCoolantStorageIcon(),
                        Localization.TranslateFormat("+X coolant storage", Numbers.Format(iAmountCoolant))));
                }
            }

            // Entry order in the list is currency, storage, cranes, coolant, following the order
            // of the checks above.
            SendLayoutUpdates(sWindowTitle, sPackageHeader, entries);
        }

        /// <summary>
        /// Updates content layout, old variant: the cranes entry is always shown.
        /// </summary>
        private void UpdateLayout_OldVersion()
        {
            // Same steps as UpdateLayout, except the cranes row is shown whenever builders are
            // granted.
            IPlayer ownPlayer = DataManager.OwnPlayer;
            if (ownPlayer == null)
            {
                return;
            }

            IBase mainBase = ownPlayer.GetMainBase();
            if (mainBase == null)
            {
                return;
            }

            string sWindowTitle = "";
            string sPackageHeader = "";
            var entries = new List<ShopPurchaseConfirmationItemEntry>();

            var shopItem = Data.DataManager.ShopCatalog.Items.FirstOrDefault(q => q.NativeShopId == m_sNativeShopId);
            if (shopItem != null)
            {
                string sItemTitle = Localization.DynamicTranslate(shopItem.DisplayNameLocaTag);
                sWindowTitle = Localization.TranslateFormat("Item was added", sItemTitle);
                sPackageHeader = Localization.TranslateFormat("The package X with the specifications below has been added to your storage:", sItemTitle);

                int iAmountCurrency = shopItem.GetAmountCurrency();
                if (iAmountCurrency > 0)
                {
                    entries.Add(new ShopPurchaseConfirmationItemEntry("currency",
                        GameStaticData.MDResourceType.GetIcon(GameStaticData.EResourceType.Premium),
                        Localization.TranslateFormat("+Amount currency", Numbers.Format(iAmountCurrency))));
                }

                int iAmountStorageHours = shopItem.GetAmountStorageHours();
                if (iAmountStorageHours > 0)
                {
                    string sDescription = "";
                    string sIcon = null;

                    var grantedItem = shopItem.GrantedItems.FirstOrDefault(q => q.ItemType == SimulationShared.Shop.EGameItemType.ResourceBuildingStorageItem);
                    if (grantedItem != null)
                    {
                        int iItemEntryId = 0;
                        if (int.TryParse(grantedItem.Id, out iItemEntryId))
                        {
                            var storageItem = GameStaticData.MDMain.Instance.Commerce.ResourceBuildingStorageItems.FirstOrDefault(q => q.Id == iItemEntryId);
                            if (storageItem != null)
                            {
                                sIcon = storageItem.Icon;

                                if (shopItem.IsStarterPack())
                                {
                                    sDescription = Localization.TranslateFormat("StarterPack confirmation storage", iAmountStorageHours + (int)mainBase.GetBuildingStorageHours());
                                }
                                else if (iAmountStorageHours > 48)
                                {
                                    int iDays = iAmountStorageHours / 24;
                                    sDescription = Localization.TranslateFormat("+{0}d storage", iDays);
                                }
                                else
                                {
                                    sDescription = Localization.TranslateFormat("+{0}h storage", iAmountStorageHours);
                                }
                            }
                        }
                    }

                    entries.Add(new ShopPurchaseConfirmationItemEntry("storage",
                        sIcon,
                        sDescription));
                }

                // The starter-pack increment still applies here, but there is no check against the
                // player's parallel build maximum.
                int iAdditionalBuilder = shopItem.GetAmountAdditionalBuilderUnlock();
                if (iAdditionalBuilder > 0)
                {
                    if (shopItem.IsStarterPack())
                    {
                        iAdditionalBuilder++;
                    }

                    entries.Add(new ShopPurchaseConfirmationItemEntry("cranes",
                        shopItem.GetConstructionCranesIcon(),
                        Localization.TranslateFormat("X cranes", Numbers.Format(iAdditionalBuilder))));
                }

                int iAmountCoolant = shopItem.GetAmountCoolantStorage();
                if (iAmountCoolant > 0)
                {
                    entries.Add(new ShopPurchaseConfirmationItemEntry("fuelRods",
                        shopItem.GetCoolantStorageIcon(),
                        Localization.TranslateFormat("+X coolant storage", Numbers.Format(iAmountCoolant))));
                }
            }

            // Sends the same title, header and entry list shape as the current variant.
            SendLayoutUpdates(sWindowTitle, sPackageHeader, entries);
        }

        /// <summary>
        /// Sends title, header and item entries to the UI.
        /// </summary>
        private void SendLayoutUpdates(string sWindowTitle, string sPackageHeader, List<ShopPurchaseConfirmationItemEntry> entries)
        {
            // First pass: sets both labels and replaces the list's children with the entries'
            // cached elements, in list order.
            NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
            {
                LabelProxy pWindowTitle = factory.Create<LabelProxy>(this.Name + "@lblTitle");
                pWindowTitle.Text = sWindowTitle;

                LabelProxy pPackageHeader = factory.Create<LabelProxy>(this.Name + "@lblPackageHeader");
                pPackageHeader.Text = sPackageHeader;

                var pItems = new List<ListBoxChild>();
                foreach (var entry in entries)
                {
                    pItems.Add(entry.UIElement);
                }

                // Assigning Children replaces the whole list, so rows from an earlier Open are not
                // kept.
                ListBoxProxy shopItemInfo = factory.Create<ListBoxProxy>(string.Format("{0}@{1}", this.Name, "lstShopItemInfo"));
                shopItemInfo.Children = pItems;
            });

            // Second pass: runs after the children are set, so each row's path resolves to a
            // created child before its icon and description are written.
            NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
            {
                int iCountEntries = entries.Count;
                for (int i=0; i<iCountEntries; ++i)
                {
                    var entry = entries[i];

                    // The row path uses dots between window, list and child id, while
                    // SendLayoutUpdates reaches the labels with "@"; entry.UpdateLayout then adds
                    // "@" for the row's own controls.
                    string sFullPath = string.Format("{0}.{1}.{2}", this.Name, "lstShopItemInfo", entry.Id);
                    entry.UpdateLayout(factory, sFullPath);
                }
            });
        }

        /// <summary>
        /// No static state: nothing to clear on a version change.
        /// </summary>
        internal static void VersionChangeReset()
        {
        }
    }
}
