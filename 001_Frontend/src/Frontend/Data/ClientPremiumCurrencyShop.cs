/*
 * Runs premium-currency in-app purchases on the client. It sends the static shop catalog's native
 * product ids to the IAP manager, starts purchases, and keeps a status for each product. It also
 * records each purchase in a session history until the player has been shown that it succeeded.
 * Control comes in through the event subscriptions made in the constructor, through BuyItem,
 * through the consumed and failed callbacks, and through the per-tick calls from the base and
 * region views. A finished history entry stays in place until
 * OnCloseShopPurchaseConfirmationWindow or a failure removes it. GetPlayerAdaptedShopCatalog
 * separately builds the list of items the player is offered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameStaticData;
using Frontend.View;
using Frontend.DataExtensions;
using Frontend.UI;
using SimulationShared.Shop;
using GameState;
using SimulationShared;
using SyraLin.IAP;
using SyraLin.Localization;
using ShopCatalog = SimulationShared.Shop.ShopCatalog;

namespace Frontend.Data
{
    /// <summary>
    /// Holds two pieces of mutable state, a status table and a session history. Both are kept per
    /// instance, and both are changed only by the methods below.
    /// </summary>
    class ClientPremiumCurrencyShop
    {
        /// <summary>
        /// None means the id has no entry in the status table. PurchaseInProgress is set by
        /// BuyItem, or by the inventory sync for items that are not waiting for approval.
        /// PurchaseRequested is set for inventory items that are waiting for approval. Active is
        /// set after a failure, or when an id drops out of the IAP inventory.
        /// </summary>
        public enum EShopItemStatus
        {
            None = 0,
            Active,
            PurchaseInProgress,
            PurchaseRequested
        };

        #region SessionPurchaseHistory
        /// <summary>
        /// One purchase of one native shop id. Both timestamps use DateTime.MinValue to mean "not
        /// set yet".
        /// </summary>
        internal class SessionPurchaseHistoryEntry
        {
            public SessionPurchaseHistoryEntry(string _sNativeShopId)
            {
                m_sNativeShopId = _sNativeShopId;

                // The currency amount is read from the static catalog once, at creation. An id
                // that is not in the catalog keeps an amount of 0 and so adds nothing to
                // TotalAmountUnpaidCurrency.
                ShopItem purchasedItem = DataManager.ShopCatalog.Items.FirstOrDefault(q => q.NativeShopId == m_sNativeShopId);

                if (purchasedItem != null)
                    AmountCurrency = purchasedItem.GetAmountCurrency();
            }

            public DateTime PurchaseInitiated
            {
                set { m_PurchaseInitiated = value; }
            }

            public DateTime PurchaseFinished
            {
                get
                { 
                    return m_PurchaseFinished;
                }
                set
                {
                    m_PurchaseFinished = value; 
                }
            }

            public string NativeShopId
            {
                get
                {
                    return m_sNativeShopId;
                }
            }

            /// <summary>
            /// Returns true when no start time was recorded, or when the finish came after the
            /// start. For example, a start at 12:00:00 and a finish at 12:00:05 give 5 seconds,
            /// which is above 0, so the result is true. An unfinished entry has a finish of
            /// MinValue, so the difference is negative and the result is false.
            /// </summary>
            public bool WasDelayed
            {
                get
                {
                    if (m_PurchaseInitiated == DateTime.MinValue)
                        return true;

                    TimeSpan difference = (m_PurchaseFinished - m_PurchaseInitiated);

                    if (difference.TotalSeconds <= 0)
                        return false;
                    else
                        return true;
                }
            }

            public int AmountCurrency
            {
                get
                {
                    return m_iAmountCurrency;
                }
                set
                {
                    m_iAmountCurrency = value;
                }
            }

            private string m_sNativeShopId;
            private int m_iAmountCurrency;
            private DateTime m_PurchaseInitiated = DateTime.MinValue;
            private DateTime m_PurchaseFinished = DateTime.MinValue;

        }

        /// <summary>
        /// Entries are not unique per id. Every lookup by id uses FirstOrDefault, so it returns the
        /// earliest added entry with that id.
        /// </summary>
        internal class SessionPurchaseHistory
        {
            public SessionPurchaseHistory()
            {
                m_PendingTransactions = new List<SessionPurchaseHistoryEntry>();
                m_iFinishedTransactionCount = 0;
            }

            /// <summary>
            /// Adds a new entry on every call. Buying the same product twice therefore leaves two
            /// entries.
            /// </summary>
            public void OnTransactionInitated(string _sNativeShopId)
            {
                SessionPurchaseHistoryEntry entry = new SessionPurchaseHistoryEntry(_sNativeShopId);
                entry.PurchaseInitiated = DateTime.UtcNow;

                m_PendingTransactions.Add(entry);
            }

            /// <summary>
            /// Takes the earliest entry with this id whether or not it has already finished. With
            /// two purchases of one id, a second finish overwrites the first entry's finish time
            /// instead of finishing the second entry.
            /// </summary>
            public void OnTransactionFinished(string _sNativeShopId)
            {
                SessionPurchaseHistoryEntry entry = m_PendingTransactions.FirstOrDefault(q => q.NativeShopId == _sNativeShopId);

                if (entry == null)
                {
                    // A finish that has no recorded start still gets an entry, for example a
                    // purchase not begun through BuyItem. Its start stays MinValue, so WasDelayed
                    // is true and the confirmation window will be offered.
                    entry = new SessionPurchaseHistoryEntry(_sNativeShopId);
                    m_PendingTransactions.Add(entry);
                }

                entry.PurchaseFinished = DateTime.UtcNow;

                UpdateFinishedTransactionCount();
            }

            /// <summary>
            /// Ids with no entry are ignored. Otherwise only the first matching entry is dropped,
            /// whether or not it has finished.
            /// </summary>
            public void OnTransactionFailed(string _sNativeShopId)
            {
                SessionPurchaseHistoryEntry entry = m_PendingTransactions.FirstOrDefault(q => q.NativeShopId == _sNativeShopId);

                if (entry != null)
                {
                    RemoveEntry(entry);

                    UpdateFinishedTransactionCount();
                }
            }

            /// <summary>
            /// Unfinished entries sort first because their finish is MinValue, but the filter skips
            /// them. The result is the entry that finished earliest, or null if none has finished.
            /// </summary>
            public SessionPurchaseHistoryEntry GetNextFinishedEntry()
            {
                return m_PendingTransactions.OrderBy(q => q.PurchaseFinished).FirstOrDefault(q => q.PurchaseFinished != DateTime.MinValue);
            }

            public SessionPurchaseHistoryEntry GetFinishedEntry(string _sNativeShopId)
            {
                return m_PendingTransactions.FirstOrDefault(q => q.NativeShopId == _sNativeShopId && q.PurchaseFinished != DateTime.MinValue);
            }

            public void RemoveEntry(SessionPurchaseHistoryEntry _sessionPurchaseHistoryEntry)
            {
                m_PendingTransactions.Remove(_sessionPurchaseHistoryEntry);
                UpdateFinishedTransactionCount();
            }

            /// <summary>
            /// The count is cached. Every path that adds, removes or finishes an entry ends by
            /// calling this method, so the cached count matches the list.
            /// </summary>
            private void UpdateFinishedTransactionCount()
            {
                m_iFinishedTransactionCount = m_PendingTransactions.Count(q => q.PurchaseFinished != DateTime.MinValue);
            }

            public int FinishedTransactionCount
            {
                get
                {
                    return m_iFinishedTransactionCount;
                }
            }

            /// <summary>
            /// Sums the amounts of finished entries that are still in the list. For example,
            /// finished entries of 500 and 1200 plus one pending entry give 1700. The sum drops
            /// when the confirmation window closes or a failure removes an entry.
            /// </summary>
            public int TotalAmountUnpaidCurrency
            {
                get
                {
                    int iSum = 0;

                    if (m_iFinishedTransactionCount > 0)
                    {
                        foreach (SessionPurchaseHistoryEntry entry in m_PendingTransactions.Where(q => q.PurchaseFinished != DateTime.MinValue))
                            iSum += entry.AmountCurrency;
                    }

                    return iSum;
                }
            }

            private List<SessionPurchaseHistoryEntry> m_PendingTransactions;
            private int m_iFinishedTransactionCount;

            /// <summary>
            /// No static state: nothing to clear on a version change.
            /// </summary>
            internal static void VersionChangeReset()
            {
            }
        }
        #endregion

        /// <summary>
        /// Both public events only wrap private delegate fields. Raising them goes through null
        /// checks on those fields.
        /// </summary>
        public event Action ProductStatusChanged
        {
            add
            {
                m_OnProductStatusChanged += value;
            }
            remove
            {
                m_OnProductStatusChanged -= value;
            }
        }

        public event Action IAPShopCatalogChanged
        {
            add
            {
                m_OnIapShopCatalogChanged += value;
            }
            remove
            {
                m_OnIapShopCatalogChanged -= value;
            }
        }

        /// <summary>
        /// The IAP and data manager events are static, so this instance stays reachable from their
        /// handler lists for as long as it is subscribed.
        /// </summary>
        public ClientPremiumCurrencyShop()
        {
            m_LookupShopItemStatus = new Dictionary<string, EShopItemStatus>();
            m_SessionPurchaseHistory = new SessionPurchaseHistory();

            DataManager.OnShopCatalogChanged -= OnDataManager_ShopCatalogChanged;
            DataManager.OnShopCatalogChanged += OnDataManager_ShopCatalogChanged;

            IAPManager.OnInventoryChanged -= OnIAPManager_InventoryChanged;
            IAPManager.OnInventoryChanged += OnIAPManager_InventoryChanged;

            IAPManager.OnCatalogChanged -= OnIAPManager_ShopCatalogChanged;
            IAPManager.OnCatalogChanged += OnIAPManager_ShopCatalogChanged;
        }
        /// <summary>
        /// Registers the native ids of every catalog item, hidden ones included, and asks the IAP
        /// manager to refresh its product data. The refreshed data arrives through OnCatalogChanged
        /// and is passed on as IAPShopCatalogChanged. Nothing happens while the static catalog has
        /// not been loaded.
        /// </summary>
        public void UpdateCatalog()
        {
            if (DataManager.ShopCatalog == null)
                return;

            SyraLin.IAP.IAPManager.SetProducts(DataManager.ShopCatalog.Items.Select(q => q.NativeShopId).ToArray());
            SyraLin.IAP.IAPManager.UpdateCatalogItems();
        }

        private void OnIAPManager_InventoryChanged()
        {
            UpdateShopItemStatusFromInventory();
        }

        private void OnIAPManager_ShopCatalogChanged()
        {
            if (m_OnIapShopCatalogChanged != null)
                m_OnIapShopCatalogChanged.Invoke();
        }

        private void OnDataManager_ShopCatalogChanged()
        {
            UpdateCatalog();
        }

        /// <summary>
        /// Runs after every consumed item and on every view UI tick. Each call handles at most one
        /// finished purchase, and only when the UI allows it.
        /// </summary>
        private void CheckPurchaseSuccess()
        {
            if (m_SessionPurchaseHistory.FinishedTransactionCount > 0)
            {
                if(CanShowPurchaceSuccess())
                    ShowNextItemPurchasedInfo();
            }
        }

        /// <summary>
        /// Returns false while a confirmation window is open, so a finished entry is not shown
        /// again while it waits to be closed. In the base view it also waits for pop-ups to close
        /// and for any attack on the player's main base to end. The region view is always allowed,
        /// and every other view is blocked.
        /// </summary>
        private bool CanShowPurchaceSuccess()
        {
            Application application = Frontend.Application.Instance;

            if(application.MainUI.IsShopPurchaseConfirmationWindowOpen())
                return false;

            switch (application.CurrentViewType)
            {
                case EViewType.Base:
                    {
                        if(application.BaseView.UI.IsAnyPopUpOpen())
                            return false;

                        IPlayer player = DataManager.OwnPlayer;

                        if(player != null)
                        {
                            IBase ownerBase = player.GetBase(player.MainBase);

                            if(ownerBase != null)
                            {
                                if (ownerBase.IncomingAttackId > 0)
                                    return false;
                            }
                        }
                    }
                    break;

                case EViewType.Region:                    
                    break;

                default:
                    return false;
            }

            return true;
        }
        
        /// <summary>
        /// Both the store product and the static catalog item must exist. Otherwise nothing
        /// happens: no purchase, no history entry, no status change and no event.
        /// </summary>
        public void BuyItem(string _sNativeShopId)
        {
            SyraLin.IAP.ICatalogItem foundItem = IAPManager.Catalog.FirstOrDefault(q => { return q.ProductId == _sNativeShopId; });
            ShopItem foundShopItem = DataManager.ShopCatalog.Items.FirstOrDefault(q => q.NativeShopId == _sNativeShopId);

            if (foundItem != null && foundShopItem != null)
            {
                foundItem.Buy();
                m_SessionPurchaseHistory.OnTransactionInitated(_sNativeShopId);
                m_LookupShopItemStatus[_sNativeShopId] = EShopItemStatus.PurchaseInProgress;

                if (m_OnProductStatusChanged != null)
                    m_OnProductStatusChanged.Invoke();
            }
        }

        /// <summary>
        /// Records the finish first, so CheckPurchaseSuccess can see it. If the purchase was
        /// delayed and the UI allows it, CheckPurchaseSuccess opens the confirmation window and
        /// closes the premium shop. The following effect call then finds the shop closed and plays
        /// nothing. The status table is not changed here; the next inventory sync updates it.
        /// </summary>
        public void OnShopItemWasConsumed(string _sNativeShopId)
        {
            m_SessionPurchaseHistory.OnTransactionFinished(_sNativeShopId);

            CheckPurchaseSuccess();

            TryPlayPurchaseEffectAndClosePremiumShop(_sNativeShopId);
        }

        /// <summary>
        /// Removes the history entry, resets the status to Active, raises ProductStatusChanged and
        /// shows the failure text, in that order.
        /// </summary>
        public void OnShopItemTransactionFailed(string _sNativeShopId, ESimulationErrorCode _eSimulationErrorCode)
        {
            m_SessionPurchaseHistory.OnTransactionFailed(_sNativeShopId);
            m_LookupShopItemStatus[_sNativeShopId] = EShopItemStatus.Active;

            if(m_OnProductStatusChanged != null)
                m_OnProductStatusChanged.Invoke();

            ShowPurchaseFailedMessage();
        }

        public void OnBaseViewUIUpdateTick()
        {
            CheckPurchaseSuccess();
        }

        public void OnRegionViewUIUpdateTick()
        {
            CheckPurchaseSuccess();
        }

        /// <summary>
        /// Effects play only while the premium shop window is open. Closing that window is passed
        /// in as the effect's completion callback, so the window closes after the effect rather
        /// than before.
        /// </summary>
        public void TryPlayPurchaseEffectAndClosePremiumShop(string _sNativeShopId)
        {
            if(Frontend.Application.Instance.MainUI.PremiumCurrencyShopWindowIsOpen())
                PlayPurchaseFinishedEffects(_sNativeShopId, () => { Application.Instance.MainUI.ClosePremiumCurrencyShopWindow(); });
        }

        /// <summary>
        /// Removing the finished entry lowers FinishedTransactionCount. That lets the next tick's
        /// CheckPurchaseSuccess move on to the next finished purchase, or stop when none are left.
        /// </summary>
        public void OnCloseShopPurchaseConfirmationWindow(string _sNativeShopId)
        {
            var entry = m_SessionPurchaseHistory.GetFinishedEntry(_sNativeShopId);

            if (entry != null)
                m_SessionPurchaseHistory.RemoveEntry(entry);
        }
    
        /// <summary>
        /// Returns true only if the own player is loaded, has not bought the starter pack, and
        /// GetStarterPackShopId finds a pack.
        /// </summary>
        public bool IsStarterPackOfferAvailable()
        {
            bool bAvailable = false;
            IPlayer player = DataManager.OwnPlayer;

            if (player != null)
            {
                if (!player.HasStarterPackBought)
                {
                    bAvailable = GetStarterPackShopId() != null;
                }
            }

            return bAvailable;
        }

        /// <summary>
        /// Returns the first non-hidden starter pack, in catalog order, that is visible to the own
        /// player's group. Returns null if there is no catalog or no such item.
        /// </summary>
        public string GetStarterPackShopId()
        {
            string sShopId = null;
            ShopCatalog shopCatalog = DataManager.ShopCatalog;

            if (shopCatalog != null && shopCatalog.Items != null)
            {
                foreach (ShopItem shopItem in shopCatalog.Items.Where(q => { return q.IsHidden == false && q.IsStarterPack(); }))
                {
                    if (shopItem.IsVisibleToOwnPlayerGroup())
                    {
                        sShopId = shopItem.NativeShopId;
                        break;
                    }
                }
            }
            return sShopId;
        }

        /// <summary>
        /// Ids that were never bought or seen in the inventory return None.
        /// </summary>
        public EShopItemStatus GetShopItemStatus(string _sNativeShopId)
        {
            EShopItemStatus status = EShopItemStatus.None;

            if (m_LookupShopItemStatus.TryGetValue(_sNativeShopId, out status))
                return status;

            return EShopItemStatus.None;
        }

        /// <summary>
        /// Passes on the session history's int sum, widened to long.
        /// </summary>
        public long GetTotalAmountUnpaidCurrency()
        {
            return m_SessionPurchaseHistory.TotalAmountUnpaidCurrency;
        }

        /// <summary>
        /// A purchase counts as unfinished while its status is PurchaseInProgress or
        /// PurchaseRequested. Active and None do not count.
        /// </summary>
        public int GetUnfinishedTransactionCount()
        {
            return m_LookupShopItemStatus.Values.Count(q => q == EShopItemStatus.PurchaseInProgress || q == EShopItemStatus.PurchaseRequested);
        }

        /// <summary>
        /// When no purchase is unfinished, returns the default pair: a null key and None.
        /// </summary>
        public KeyValuePair<string, EShopItemStatus> GetUnfinishedTransaction()
        {
            return m_LookupShopItemStatus.FirstOrDefault(q => q.Value == EShopItemStatus.PurchaseInProgress || q.Value == EShopItemStatus.PurchaseRequested);
        }

        /// <summary>
        /// Builds a new catalog for the own player. It skips hidden items, starter packs the player
        /// has already bought, items not visible to the player's group, and replacement items,
        /// which appear only through another item's replace rule. Items without a rule are listed
        /// as they are. For ResourceBuildingStorageItemGEQ the rule parameter must parse as a byte
        /// (0–255), or byte.Parse throws. For example, with the parameter "3", an unlock level of 4
        /// lists the replacement item and a level of 2 lists the original. A missing player counts
        /// as level 0, and any other condition keeps the original.
        /// </summary>
        public ShopCatalog GetPlayerAdaptedShopCatalog()
        {
            List<ShopItem> containingShopItems = new List<ShopItem>();
            ShopCatalog shopCatalog = DataManager.ShopCatalog;

            if (shopCatalog != null && shopCatalog.Items != null)
            {
                byte bResourceStorageCapacityUnlockLevel = 0;
                IPlayer ownPlayer = DataManager.OwnPlayer;

                if (ownPlayer != null)
                    bResourceStorageCapacityUnlockLevel = ownPlayer.ResourceBuildingCapacityUnlock;

                foreach (ShopItem item in shopCatalog.Items)
                {
                    if (item.IsHidden)
                        continue;

                    if (item.IsStarterPack() && ownPlayer != null && ownPlayer.HasStarterPackBought)
                        continue;

                    if (!item.IsVisibleToOwnPlayerGroup())
                        continue;

                    if (item.IsReplacement)
                        continue;

                    if (item.ReplaceRule == null)
                    {
                        containingShopItems.Add(item);
                        continue;
                    }
                            
                    bool bReplace = false;

                    switch (item.ReplaceRule.Condition)
                    {
                        case EReplaceRuleConditionType.ResourceBuildingStorageItemGEQ:
                        {
                            byte bMinimumRequiredStoragePackNumber = byte.Parse(item.ReplaceRule.Parameters);

                            if (bResourceStorageCapacityUnlockLevel >= bMinimumRequiredStoragePackNumber)
                                bReplace = true;
                        }
                        break;
                    }


                    if (bReplace)
                    {
                        // The replacement is looked up by Id with none of the filters above
                        // applied. If no item has that Id, neither the replacement nor the
                        // original is listed.
                        ShopItem foundItem = shopCatalog.Items.FirstOrDefault(i => i.Id == item.ReplaceRule.ReplaceWith);

                        if (foundItem != null)
                            containingShopItems.Add(foundItem);

                    }
                    else
                    {
                        containingShopItems.Add(item);
                    }
                }
            }

            return new ShopCatalog { Items = containingShopItems.ToArray() };
        }

        #region private

        /// <summary>
        /// Brings the status table in line with the IAP inventory. Every inventory item gets
        /// PurchaseRequested or PurchaseInProgress, and the Active default is always overwritten.
        /// Only a change to an id that was already known raises ProductStatusChanged; an id
        /// appearing for the first time does not.
        /// </summary>
        private void UpdateShopItemStatusFromInventory()
        {
            bool bChanged = false;
            bool bFinished = false;
            // A snapshot of the known ids. Each id found in the inventory is struck off, so the
            // ids left over are those that have dropped out of the inventory.
            var itemsToBeDeleted = m_LookupShopItemStatus.Keys.ToList();

            foreach (IInventoryItem item in IAPManager.Inventory)
            {
                EShopItemStatus status = EShopItemStatus.Active;

                if (item.IsWaitingForApprove)
                    status = EShopItemStatus.PurchaseRequested;
                else
                    status = EShopItemStatus.PurchaseInProgress;

                EShopItemStatus prevStatus;

                if (m_LookupShopItemStatus.TryGetValue(item.ItemId, out prevStatus) && prevStatus != status)
                    bChanged = true;

                m_LookupShopItemStatus[item.ItemId] = status;
                itemsToBeDeleted.Remove(item.ItemId);

                // If any inventory item has failed, the failure text is shown once per sync,
                // however many items failed.
                if (item.HasFailed)
                    bFinished = true;
            }

            // The ids left over are absent from the inventory, so the lookup returns null and they
            // become Active. For example, an id that was PurchaseInProgress and is no longer in
            // the inventory becomes Active and raises the event.
            foreach (var itemId in itemsToBeDeleted)
            {
                var status = EShopItemStatus.Active;

                var inventoryItem = IAPManager.Inventory.FirstOrDefault(q => { return q.ItemId == itemId;} );

                if (inventoryItem != null)
                {
                    if (inventoryItem.IsWaitingForApprove)
                        status = EShopItemStatus.PurchaseRequested;
                    else
                        status = EShopItemStatus.PurchaseInProgress;
                }

                if (m_LookupShopItemStatus[itemId] != status)
                {
                    m_LookupShopItemStatus[itemId] = status;
                    bChanged = true;
                }
            }

            if (bChanged && m_OnProductStatusChanged != null)
                m_OnProductStatusChanged.Invoke();

            if(bFinished)
                ShowPurchaseFailedMessage();
        }

        /// <summary>
        /// Shows the translated failure text as fading text, with the "CodeRed" argument.
        /// </summary>
        private void ShowPurchaseFailedMessage()
        {
            Frontend.Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("Premium Currency Shop Item Transaction Failed"), "CodeRed");
        }

        /// <summary>
        /// The entry is never null here, because the only caller runs this when
        /// FinishedTransactionCount is above 0. The entry is not removed here; it stays until the
        /// confirmation window closes. A purchase that was not delayed opens no window.
        /// </summary>
        private void ShowNextItemPurchasedInfo()
        {
            SessionPurchaseHistoryEntry entry = m_SessionPurchaseHistory.GetNextFinishedEntry();
            MainUI mainUI = Application.Instance.MainUI;

            if (entry.WasDelayed)
            {
                mainUI.ShowShopPurchaseConfirmationWindow(entry.NativeShopId);
                mainUI.ClosePremiumCurrencyShopWindow();
            }
        }

        /// <summary>
        /// Does nothing, and never runs _onFinish, when the id is not in the static catalog.
        /// Otherwise it shows the success text and plays the premium collect effect, passing on
        /// _onFinish. In the base view it also plays the capacity-unlock effects when the item
        /// grants storage hours.
        /// </summary>
        private void PlayPurchaseFinishedEffects(string _sNativeShopId, Action _onFinish)
        {
            ShopItem purchasedItem = DataManager.ShopCatalog.Items.FirstOrDefault(q => q.NativeShopId == _sNativeShopId);

            if (purchasedItem != null)
            {
                Application app = Application.Instance;
                MainUI mainUI = app.MainUI;
                string sDisplayName = Localization.DynamicTranslate(purchasedItem.DisplayNameLocaTag);

                mainUI.ShowFadingErrorText(Localization.TranslateFormat("Item title {0} was successfully bought", sDisplayName), "CodeWhite");


                // The start is the amount icon of this item's row in the premium shop list. The
                // end is the target named "premium" followed by the item's Id.
                string startPath = string.Format("BaseShopWindowPremiumCurrencyShop.lstShopItems0.{0}.grpDescription.lblAmount.imgIcon", purchasedItem.Id);
                string endPath = "premium" + purchasedItem.Id;

                // The effect receives the currency amount divided by 100 with integer division.
                // For example, 2500 gives 25, and any amount under 100 gives 0.
                mainUI.PlayResourceCollectEffect2D(EResourceType.Premium, endPath, startPath, purchasedItem.GetAmountCurrency() / 100, _onFinish);

                if (app.CurrentViewType == EViewType.Base && purchasedItem.GetAmountStorageHours() > 0)
                {
                    app.BaseView.PlayCapacityUnlockedEffects();
                }
            }
        }

        #endregion

        /// <summary>
        /// Finished entries stay in this history until the confirmation window closes or a failure
        /// removes them.
        /// </summary>
        private SessionPurchaseHistory m_SessionPurchaseHistory;
        private Action m_OnProductStatusChanged;
        private Action m_OnIapShopCatalogChanged;
        /// <summary>
        /// Maps each native shop id to its status. BuyItem, failures and inventory syncs write to
        /// it, and no entry is ever removed.
        /// </summary>
        private Dictionary<string, EShopItemStatus> m_LookupShopItemStatus;

        /// <summary>
        /// No static state: nothing to clear on a version change.
        /// </summary>
        internal static void VersionChangeReset()
        {
        }
    }

}
