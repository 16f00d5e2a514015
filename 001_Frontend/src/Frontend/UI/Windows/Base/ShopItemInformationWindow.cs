/*
 * Shows a popup for one shop product: it finds the catalog item whose NativeShopId matches the
 * given id, builds one info row for each kind of grant it carries (currency, storage hours,
 * coolant, cranes) and optionally a starter-pack note. Open fills the layout before showing the
 * window, then registers with the back-button controller and hooks clicks; Close undoes those
 * steps. The layout goes out in two NUI updates: the first sets the title, the list children and
 * the starter-pack switch, and the second binds each row's widgets through a path built from the
 * window name, the list name and the row id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Frontend.Data;
using Frontend.DataExtensions;
using Frontend.Helper;
using Frontend.UI.Util;
using Frontend.UI.Windows;
using GameStaticData;
using SyraLin.Localization;
using SyraLin.Util;
using Magma.NUI;
using Magma.NUI.Proxy;
using SimulationShared.Shop;
using EWindowLayer = Frontend.UI.Windows.EWindowLayer;


namespace Frontend.UI.Windows.Base
{
    /// <summary>
    /// Shows Information about a Item in a Shop.
    /// </summary>
    public class ShopItemInformationWindow : Window<MainUI>, IBtnBackBehaviour
    {
      /// <summary>
      /// Holds the texts and icon for one list row. The id names the row's ListBoxChild and is the
      /// last segment of the path used to bind it, so ids must differ within one list; the window
      /// only uses the fixed ids "currency", "storage", "fuelRods" and "cranes", each at most once.
      /// </summary>
      private class ShopItemInfoEntry
        {
            #region Members

            private ListBoxChild m_UIElement;
            private string m_sId;
            private string m_sIcon;
            private string m_sTitle;
            private string m_sDescription;
            /// <summary>
            /// Defaults to false, so a row whose flag is never set shows the hidden-divider state.
            /// </summary>
            private bool m_bDividerVisible;

            #endregion

            #region Constructor

            public ShopItemInfoEntry(string _sId, string _sIcon, string _sTitle, string _sDescription)
            {
                m_sId = _sId;
                m_sIcon = _sIcon;
                m_sTitle = _sTitle;
                m_sDescription = _sDescription;
            }

            #endregion

            #region Properties

            /// <summary>
            /// Created on first access from the "ShopItemInfoEntry" template and reused after that,
            /// so repeated reads hand the list the same child object.
            /// </summary>
            public ListBoxChild UIElement
            {
                get
                {
                    if (m_UIElement == null)
                    {
                        m_UIElement = new ListBoxChild("ShopItemInfoEntry", m_sId);
                    }

                    return m_UIElement;
                }
            }

            public string Id
            {
                get { return m_sId; }
            }

            /// <summary>
            /// Write-only; the value is read only when UpdateLayout picks the divider switch index.
            /// </summary>
            public bool DividerVisible
            {
                set { m_bDividerVisible = value; }
            }

            #endregion

            #region Public Methods

            /// <summary>
            /// Each widget is addressed as "&lt;row path&gt;@&lt;widget name&gt;". A visible
            /// divider maps to switch index 0 and a hidden one to index 1.
            /// </summary>
            public void UpdateLayout(ProxyFactory _factory, string _sFullPath)
            {
                BitmapProxy bitmapIcon = _factory.Create<BitmapProxy>(string.Format("{0}@imgDisplayIcon", _sFullPath));
                bitmapIcon.Texture = m_sIcon;

                LabelProxy labelHeadline = _factory.Create<LabelProxy>(string.Format("{0}@lblHeadline", _sFullPath));
                labelHeadline.Text = m_sTitle;

                LabelProxy labelDescription = _factory.Create<LabelProxy>(string.Format("{0}@lblDescription", _sFullPath));
                labelDescription.Text = m_sDescription;

                SwitchProxy switchDivider = _factory.Create<SwitchProxy>(string.Format("{0}@swtDivider", _sFullPath));
                switchDivider.CurrentIndex = m_bDividerVisible ? 0 : 1;
            }

            #endregion
        }

        #region Constructor

        public ShopItemInformationWindow (MainUI _mainUI)
            : base (_mainUI, "GUI/Shop/ShopItemInformationWindow.raw.nui", EWindowLayer.ShopPremiumInfoWindows, "", true)
        {
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Registers the same template path that the constructor loads, so the tracker can load it
        /// before the window is first built.
        /// </summary>
        public static void PreloadElements(PreloadTracker _tracker)
        {
            AddTemplate(_tracker, "GUI/Shop/ShopItemInformationWindow.raw.nui", false);
        }

        #endregion

        #region Window events

        /// <summary>
        /// The layout is computed before Open(false), so the window shows already filled. The click
        /// handler is assigned rather than added, so it replaces any handler set before.
        /// </summary>
        public void Open(string _sShopProductId)
        {
            UpdateLayout(_sShopProductId);

            Open(false);
            
            BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);
            
            // register to click event
            EventHandlers[Magma.NUI.Events.EventType.ControlClicked] = OnControlClicked;
        }

        /// <summary>
        /// Mirrors Open in reverse: it closes the window, drops the back-button registration and
        /// clears the click handler so later clicks reach nothing here.
        /// </summary>
        public void Close()
        {
            Close(true);
            
            BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);

            // de-register to click event
            EventHandlers[Magma.NUI.Events.EventType.ControlClicked] = null;
        }

        #endregion

        #region IBtnBackBehaviour

        /// <summary>
        /// The back button has the same effect as the close button.
        /// </summary>
        void IBtnBackBehaviour.OnBtnBackPressed ()
        {
            Close();
        }

        #endregion

        #region Events

        /// <summary>
        /// Only "btnClose" is handled. Clicks from any other control fall through and are ignored.
        /// </summary>
        void OnControlClicked (Magma.NUI.Events.EventProperties _eventProperties)
        {
            switch (_eventProperties.SourceName)
            {
                case "btnClose":
                    Close();
                    break;
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// If no catalog item matches, the title stays empty, the list gets no rows and the
        /// starter-pack switch shows index 0. The player's main base is still read, because the
        /// starter-pack text adds its storage hours.
        /// </summary>
        private void UpdateLayout(string _sNativeShopId)
        {
            // get player
            GameState.IPlayer ownPlayer = DataManager.OwnPlayer;

            // get base
            GameState.IBase playerMainBase = PlayerExtensions.GetBase(ownPlayer, ownPlayer.MainBase);

            // get values from shop catalog
            string sWindowTitle = "";
            int iGrantedCurrency = 0;
            int iGrantedStorageHours = 0;
            int iGrantedCooling = 0;
            int iGrantedAdditionalBuilderUnlock = 0;
            bool bIsStarterPack = false;
            List<ShopItemInfoEntry> listGrantedEntries = new List<ShopItemInfoEntry>() ;
            // If several items share the id, only the first match is shown.
            ShopItem shopItem = DataManager.ShopCatalog.Items.FirstOrDefault(q => q.NativeShopId == _sNativeShopId);
            if(shopItem != null)
            {
                sWindowTitle = Localization.DynamicTranslate(shopItem.DisplayNameLocaTag);

                // get currency
                iGrantedCurrency = shopItem.GetAmountCurrency();
                // For a grant of 500, the title and the localized description are both formatted
                // with Numbers.Format(500). The row uses the shop item's own icon.
                if(iGrantedCurrency > 0)
                {
                    listGrantedEntries.Add(new ShopItemInfoEntry("currency",
                                                                 shopItem.Icon,
                                                                 Localization.TranslateFormat("Info title currency {0} diamonds", Numbers.Format(iGrantedCurrency)),
                                                                 Localization.DynamicTranslateFormat(shopItem.DisplayDescriptionLocaTag, Numbers.Format(iGrantedCurrency))));
                }

                // get storage hours
                iGrantedStorageHours = shopItem.GetAmountStorageHours();
                // The storage row is added whenever hours are granted. If no storage grant entry
                // exists, its id does not parse or no matching storage item is found, the row
                // keeps empty texts and a null icon.
                if(iGrantedStorageHours > 0)
                {
                    // get resource building storage item
                    string sTitle = "";
                    string sDescription = "";
                    string sIcon = null;
                    GrantedItemEntry grantedResourceStorageEntry = shopItem.GrantedItems.FirstOrDefault(q => q.ItemType == EGameItemType.ResourceBuildingStorageItem);
                    if(grantedResourceStorageEntry != null)
                    {
                        int iItemEntryId = 0;
                        // Grant ids are strings, while storage items are keyed by int, so the id
                        // must parse as a whole number before the lookup.
                        if(Int32.TryParse(grantedResourceStorageEntry.Id, out iItemEntryId))
                        {
                            MDResourceBuildingStorageItem storageItem = MDMain.Instance.Commerce.ResourceBuildingStorageItems.FirstOrDefault(q => q.Id == iItemEntryId);
                            if(storageItem != null)
                            {
                                sTitle = Localization.DynamicTranslate(storageItem.DisplayName);
                                sDescription = Localization.Translate("CapacityCardDetailedDescription");
                                sIcon = storageItem.Icon;
                            }
                        }
                    }

                    listGrantedEntries.Add(new ShopItemInfoEntry("storage",
                                                                 sIcon,
                                                                 sTitle,
                                                                 sDescription));
                }

                // get cooling
                iGrantedCooling = shopItem.GetAmountCoolantStorage();
                if(iGrantedCooling > 0)
                {
                    listGrantedEntries.Add(new ShopItemInfoEntry("fuelRods",
                                                                 shopItem.GetCoolantStorageIcon(),
                                                                 Localization.TranslateFormat("ShopInfo title {0} FuelRodUsage", Numbers.Format(iGrantedCooling)),
                                                                 Localization.Translate("ShopInfo description FuelRodUsage")));
                }

                // get cranes
                iGrantedAdditionalBuilderUnlock = shopItem.GetAmountAdditionalBuilderUnlock();
                if(iGrantedAdditionalBuilderUnlock > 0)
                {
                    listGrantedEntries.Add(new ShopItemInfoEntry("cranes",
                                                                 shopItem.GetConstructionCranesIcon(),
                                                                 Localization.TranslateFormat("ShopInfo title {0} Cranes", Numbers.Format(iGrantedAdditionalBuilderUnlock)),
                                                                 Localization.Translate("ShopInfo description Cranes")));
                }

                // is starter pack
                bIsStarterPack = shopItem.IsStarterPack();
            }

            // This update runs first and sets the list's children; the binding update below
            // addresses widgets inside those children.
            NuiManager.Instance.SendUpdate((factory) =>
                {
                    LabelProxy lblTitle = factory.Create<LabelProxy>(Name + ".informationPopupWindow@lblTitle");
                    lblTitle.Text = sWindowTitle;

                    List<ListBoxChild> listChildren = new List<ListBoxChild>();
                    foreach (ShopItemInfoEntry entry in listGrantedEntries)
                    {
                        listChildren.Add(entry.UIElement);
                    }

                    // The list is addressed as "<Name>.lstShopItemInfo@", and its rows are later
                    // addressed as "<Name>.lstShopItemInfo.<id>".
                    ListBoxProxy lbShopInfo = factory.Create<ListBoxProxy>(string.Format("{0}.{1}@", Name, "lstShopItemInfo"));
                    lbShopInfo.Children = listChildren;

                    SwitchProxy swtStarterPack = factory.Create<SwitchProxy>(string.Format("{0}@swtStarterPackInfo", Name));
                    if (bIsStarterPack)
                    {
                        swtStarterPack.CurrentIndex = 1;

                        LabelProxy lblStarterPackText = factory.Create<LabelProxy>(Name + "@lblStarterPackInfoText");
                        // Example: granting 1 crane and 24 storage hours, with a base holding 12
                        // storage hours, formats the text with 2 and 36. The base's storage hours
                        // are cast to int, which drops any fraction.
                        lblStarterPackText.Text = Localization.TranslateFormat("StarterPack info text. Cranes: X, StorageHours: Y", iGrantedAdditionalBuilderUnlock + 1, iGrantedStorageHours + (int)playerMainBase.GetBuildingStorageHours());
                    }
                    else
                    {
                        swtStarterPack.CurrentIndex = 0;
                    }
                });
            
            // This update binds the rows in list order, so the divider flags follow the order in
            // which the rows were added.
            NuiManager.Instance.SendUpdate((factory) =>
                {
                    // do itemInformaion data binding
                    for (int i = 0, iCount = listGrantedEntries.Count; i < iCount; i++)
                    {
                        ShopItemInfoEntry entry = listGrantedEntries[i];
                        // Only the last row hides its divider. With three rows, rows 0 and 1 show
                        // it and row 2 hides it; a single row shows none.
                        entry.DividerVisible = (i != iCount - 1);
                        entry.UpdateLayout(factory, string.Format("{0}.{1}.{2}", Name, "lstShopItemInfo", entry.Id));
                    }
                });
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
