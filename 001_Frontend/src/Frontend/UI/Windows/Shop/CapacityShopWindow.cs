/*
 * Shows a modal popup where the player steps through resource-building capacity tiers sorted by
 * Amount, sees the premium price difference and the resulting storage time, and buys the selected
 * tier. Open picks a starting tier, draws it through UpdateLayout, and then wires the click,
 * disabled-click and pointer-up handlers, which Close removes again. The field
 * m_iCurrentSelectedStorageItemId is set when the window opens and by the increase and decrease
 * buttons, and it is read by the layout and purchase paths. m_Rect, kept current by size-change
 * events, turns pointer positions into offsets from the window center for tooltips.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Frontend.Data;
using Frontend.DataExtensions;
using Frontend.Helper;
using Frontend.UI.Windows.Main;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SyraLin.Localization;
using SyraLin.Math;
using SyraLin.Util;
using SimulationShared;

namespace Frontend.UI.Windows.Shop
{
    /// <summary>
    /// Summary description for CapacityShopWindow.
    /// </summary>
    class CapacityShopWindow : Window<MainUI>, IBtnBackBehaviour
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="CapacityShopWindow"/> class.
        /// </summary>
        public CapacityShopWindow(MainUI _ui)
          : base(_ui, "GUI/Shop/CapacityShopWindow.raw.nui", EWindowLayer.Popup1)
        {
            // The size handler is registered in the constructor rather than in Open, so m_Rect
            // keeps following the window's bounds even while the other input handlers are
            // detached.
            EventHandlers[Magma.NUI.Events.EventType.SizeChanged] = OnSizeChanged;
        }
        #endregion

        #region Preload
        /// <summary>
        /// preloads the necessary resources for this window.
        /// </summary>
        /// <param name="_tracker">holds all preloaded resources.</param>
        public static void PreloadElements(PreloadTracker _tracker)
        {
            // Registers the same layout path the constructor passes to the base class, so the
            // template is already loaded before the first instance is built.
            AddTemplate(_tracker, "GUI/Shop/CapacityShopWindow.raw.nui");
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Opens the window.
        /// </summary>
        public new void Open()
        {
            // Must run before UpdateLayout, because the layout reads
            // m_iCurrentSelectedStorageItemId to find the price and hours to show.
            OnWindowOpen();
            UpdateLayout();
            OpenModal();

            // The input handlers are attached only after the window is drawn and made modal, and
            // Close sets each one back to null, so a closed window ignores further clicks and
            // touches.
            EventHandlers[Magma.NUI.Events.EventType.ControlClicked] = OnControlClicked;
            EventHandlers[Magma.NUI.Events.EventType.ControlDisabledClicked] = OnControlDisabledClicked;
            EventHandlers[Magma.NUI.Events.EventType.MouseButtonUp] = OnInputDeviceUp;
            EventHandlers[Magma.NUI.Events.EventType.TouchEnd] = OnInputDeviceUp;

            // Registers the window so the back button routes to OnBtnBackPressed, which closes it
            // the same way the close button does.
            BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);
        }

        /// <summary>
        /// Hides the base Close so that every close path detaches the input handlers and the
        /// back-button registration before the base Close(false) call.
        /// </summary>
        public new void Close()
        {
            EventHandlers[Magma.NUI.Events.EventType.ControlClicked] = null;
            EventHandlers[Magma.NUI.Events.EventType.ControlDisabledClicked] = null;
            EventHandlers[Magma.NUI.Events.EventType.MouseButtonUp] = null;
            EventHandlers[Magma.NUI.Events.EventType.TouchEnd] = null;

            BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);

            // Calls the base overload with false.
            Close(false);
        }

        /// <summary>
        /// Explicit interface member: the back controller reaches it only through
        /// IBtnBackBehaviour, and it runs the same teardown as the close button.
        /// </summary>
        void IBtnBackBehaviour.OnBtnBackPressed()
        {
            Close();
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Called when [control clicked].
        /// </summary>
        private void OnControlClicked(EventProperties _eventProperties)
        {
            // Dispatches on the clicked control's name; names with no case here are ignored.
            switch (_eventProperties.SourceName)
            {
                case "btnClose":
                    {
                        Close();
                    }
                    break;
                case "btnOk":
                    {
                        // Does not buy directly; it opens a confirmation window whose callback
                        // performs the purchase.
                        PurchaseSelectedStorageItem();
                    }
                    break;
                case "btnDecrease":
                    {
                        // Moves one tier down the Amount-sorted list; ChangeSelectedProduct
                        // ignores a step past either end.
                        ChangeSelectedProduct(-1);
                    }
                    break;
                case "btnIncrease":
                    {
                        ChangeSelectedProduct(+1);
                    }
                    break;
                case "btnInfo":
                    {
                        // The info tooltip is anchored at the click point, measured from the
                        // window center using m_Rect from the last size-change event.
                        ButtonEventData eventData = (ButtonEventData)_eventProperties.Data;

                        float fMouseXRelativeToWindowCenter = eventData.X - m_Rect.Center.X;
                        float fMouseYRelativeToWindowCenter = eventData.Y - m_Rect.Center.Y;

                        Application.Instance.MainUI.OpenBasicToolTip(EBasicToolTipType.HugeDescription, fMouseXRelativeToWindowCenter, fMouseYRelativeToWindowCenter,
                          Localization.Translate("TT CapacityShopWindow info Title"),
                          Localization.Translate("TT CapacityShopWindow info Description"),
                          EBasicToolTipPosition.Top);
                    }
                    break;
            }
        }

        /// <summary>
        /// Fires when a disabled button is clicked, so the player learns why the increase button is
        /// off.
        /// </summary>
        private void OnControlDisabledClicked(EventProperties _eventProperties)
        {
            switch (_eventProperties.SourceName)
            {
                case "btnDecrease":
                    {
                    }
                    break;
                case "btnIncrease":
                    {
                        int iPlayerStorageItemId;
                        // Asks for the status of stepping one tier up from the selected tier; the
                        // out value is used below as the format argument of the HQ-level message.
                        EExtendResourceCapStatus eStatus = DataManager.OwnPlayer.GetPurchaseStorageItemIdStatus(m_iCurrentSelectedStorageItemId, out iPlayerStorageItemId, 1);

                        string sErrorMessage = null;
                        // Only two statuses produce a message; any other status leaves
                        // sErrorMessage null and nothing is shown.
                        switch (eStatus)
                        {
                            case EExtendResourceCapStatus.MaxCapReached:
                                {
                                    sErrorMessage = Localization.Translate("This is the highest capacity upgrade available");
                                }
                                break;
                            case EExtendResourceCapStatus.HQLevelTooLow:
                                {
                                    // The value passed into the message is the out parameter
                                    // filled by GetPurchaseStorageItemIdStatus above.
                                    sErrorMessage = Localization.TranslateFormat("HQ level X required for next upgrade", iPlayerStorageItemId);
                                }
                                break;
                        }

                        if (!String.IsNullOrEmpty(sErrorMessage))
                        {
                            Application.Instance.MainUI.ShowFadingErrorText(sErrorMessage, "CodeRed");
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Shows a tooltip for the resource building that was touched.
        /// </summary>
        private void OnInputDeviceUp(EventProperties _eventProperties)
        {
            // Runs on every mouse-up or touch-end in the window; sources other than the four
            // bitmaps leave the id at 0, and no tooltip opens.
            int iBuildingId = 0;
            switch (_eventProperties.SourceName)
            {
                case "bmpIron":
                    {
                        // Each bitmap name maps to a fixed building id, which is then looked up in
                        // the static building data.
                        iBuildingId = 2;
                    }
                    break;
                case "bmpPower":
                    {
                        iBuildingId = 3;
                    }
                    break;
                case "bmpFuel":
                    {
                        iBuildingId = 4;
                    }
                    break;
                case "bmpNuclearPowerplant":
                    {
                        iBuildingId = 27;
                    }
                    break;
            }

            string sTitle = "";
            string sDescription = "";
            // The empty title doubles as the "no tooltip" marker: an unknown source, a missing
            // building or an empty translated name all skip the tooltip.
            if (iBuildingId > 0)
            {
                GameStaticData.MDBuilding pBuilding = GameStaticData.MDMain.Instance.Buildings.GetById(iBuildingId);
                if (pBuilding != null)
                {
                    sTitle = Localization.DynamicTranslate(pBuilding.Visuals.DisplayName);
                    sDescription = Localization.DynamicTranslate(pBuilding.Visuals.Description);
                }
            }

            if (!String.IsNullOrEmpty(sTitle))
            {
                // The cast assumes the event carries MouseEventData; the same handler is also
                // registered for TouchEnd.
                MouseEventData eventData = (MouseEventData)_eventProperties.Data;

                float fMouseXRelativeToWindowCenter = eventData.X - m_Rect.Center.X;
                float fMouseYRelativeToWindowCenter = eventData.Y - m_Rect.Center.Y;

                Application.Instance.MainUI.OpenBasicToolTip(EBasicToolTipType.Description, fMouseXRelativeToWindowCenter, fMouseYRelativeToWindowCenter,
                  sTitle,
                  sDescription,
                  EBasicToolTipPosition.Center);
            }
        }

        /// <summary>
        /// On window open.
        /// </summary>
        private void OnWindowOpen()
        {
            // Reset on every open, so a selection made during an earlier open is not carried over.
            m_iCurrentSelectedStorageItemId = -1;

            // Determine the currently selected storage item.
            GameStaticData.MDCollection<GameStaticData.MDResourceBuildingStorageItem> lstStorageItems = GameStaticData.MDMain.Instance.Commerce.ResourceBuildingStorageItems;

            // Tiers are ordered by Amount, and that order defines "next" and "previous" here and
            // in ChangeSelectedProduct.
            List<GameStaticData.MDResourceBuildingStorageItem> sortedItems = lstStorageItems.OrderBy(q => q.Amount).ToList();

            GameState.IPlayer player = DataManager.OwnPlayer;
            // Reads the main base through DataManager.World, while UpdateLayout reads it through
            // player.GetBase.
            GameState.IBase baseOwn = DataManager.World.GetBases(player.MainBase);
            int iHeadquartersLevel = baseOwn.GetHeadquartersLevel();

            // A value of 0 or less is treated as "no tier owned yet".
            int iPlayerStorageItemId = player.ResourceBuildingCapacityUnlock;

            if (iPlayerStorageItemId > 0)
            {
                // Select the item following the player's current upgrade,
                // if there is one and the HQ level allows it.

                for (int i = 0, iCount = sortedItems.Count; i < iCount; ++i)
                {
                    if (sortedItems[i].Id == iPlayerStorageItemId)
                    {
                        // If the player's tier is the last one, or the next needs a higher HQ
                        // level, the player's own tier stays selected.
                        m_iCurrentSelectedStorageItemId = iPlayerStorageItemId;
                        // Example: owned tiers sorted A, B, C with the player on B; if C's
                        // LevelRequirement is 5 and the HQ is level 5, C is selected, but at level
                        // 4 B stays selected.
                        if (i < iCount - 1)
                        {
                            if (sortedItems[i + 1].LevelRequirement <= iHeadquartersLevel)
                            {
                                m_iCurrentSelectedStorageItemId = sortedItems[i + 1].Id;
                            }
                        }
                        break;
                    }
                }
            }

            // Still -1 when the player owns no tier or the owned id is not in the collection, so
            // the first and smallest tier is chosen; this indexing needs at least one item.
            if (m_iCurrentSelectedStorageItemId < 0)
            {
                m_iCurrentSelectedStorageItemId = sortedItems[0].Id;
            }
        }

        /// <summary>
        /// Called when [size changed].
        /// </summary>
        private void OnSizeChanged(EventProperties _eventProperties)
        {
            // Only size changes of this window itself update m_Rect; child controls raise the same
            // event type.
            if (_eventProperties.SourceName == Name)
            {
                WindowSizeEventData eventData = (WindowSizeEventData)_eventProperties.Data;

                // Converts the local bounding rect to screen space, so that pointer coordinates
                // can be compared with m_Rect.Center.
                m_Rect = Matrix3x2.TransformRect(eventData.NodeToScreenMatrix, eventData.BoundingRectLocal);
            }
        }

        /// <summary>
        /// Changes the selected product.
        /// </summary>
        /// <param name="_iOffset">The _i offset.</param>
        private void ChangeSelectedProduct(int _iOffset)
        {
            // Determine the currently selected storage item.
            GameStaticData.MDCollection<GameStaticData.MDResourceBuildingStorageItem> lstStorageItems = GameStaticData.MDMain.Instance.Commerce.ResourceBuildingStorageItems;
            // The list is sorted again on every step, so the order always matches the click
            // handler and the open logic.
            List<GameStaticData.MDResourceBuildingStorageItem> sortedItems = lstStorageItems.OrderBy(q => q.Amount).ToList();

            for (int i = 0, iCount = sortedItems.Count; i < iCount; ++i)
            {
                if (sortedItems[i].Id == m_iCurrentSelectedStorageItemId)
                {
                    int iIndex = i + _iOffset;

                    // Example: with three tiers and index 2 selected, +1 gives 3, which is out of
                    // range, so the selection stays put but the layout is still redrawn.
                    if (iIndex >= 0 && iIndex < iCount)
                    {
                        m_iCurrentSelectedStorageItemId = sortedItems[iIndex].Id;
                    }
                    // If the selected id is not found, nothing changes and only UpdateLayout runs.
                    break;
                }
            }
            UpdateLayout();
        }

        /// <summary>
        /// Updates the layout.
        /// </summary>
        private void UpdateLayout()
        {
            GameState.IPlayer player = DataManager.OwnPlayer;
            // The values below start at zero and stay zero if the selected tier cannot be found,
            // which shows a price of 0 and both buttons disabled.
            GameState.IBase baseOwn = player.GetBase(player.MainBase);
            // Determine the currently selected storage item.

            int iCostInPremiumCurrency = 0;

            int iAmountHours = 0;

            GameStaticData.MDCollection<GameStaticData.MDResourceBuildingStorageItem> lstStorageItems = GameStaticData.MDMain.Instance.Commerce.ResourceBuildingStorageItems;

            int iPlayerStorageItemId = player.ResourceBuildingCapacityUnlock;

            GameStaticData.MDResourceBuildingStorageItem pStorageItemPrevious = null;
            if (iPlayerStorageItemId > 0)
            {
                pStorageItemPrevious = lstStorageItems.GetById(iPlayerStorageItemId);
            }

            EExtendResourceCapStatus eCanPurchasePreviousItemStatus = EExtendResourceCapStatus.Unknown;
            EExtendResourceCapStatus eCanPurchaseNextItemStatus = EExtendResourceCapStatus.Unknown;

            int iPlayerStorageItemIdNextItem = -1;
            GameStaticData.MDResourceBuildingStorageItem pStorageItemCurrent = lstStorageItems.GetById(m_iCurrentSelectedStorageItemId);
            if (pStorageItemCurrent != null)
            {
                // Shows the price difference against the tier already owned; for example, an owned
                // price of 100 and a selected price of 250 show 150.
                iCostInPremiumCurrency = pStorageItemCurrent.Price;

                // Hours are the selected tier's Amount plus the base's own storage hours; for
                // example, 4 plus 8 gives 12, shown as 43200 seconds.
                iAmountHours = pStorageItemCurrent.Amount + (int)baseOwn.GetBuildingStorageHours();

                if (pStorageItemPrevious != null)
                {
                    iCostInPremiumCurrency -= pStorageItemPrevious.Price;
                }

                int iUselessState;
                // Steps -1 and +1 from the selected tier decide whether the decrease and increase
                // buttons are enabled; only the status matters for the decrease step, so its out
                // value is dropped.
                eCanPurchasePreviousItemStatus = player.GetPurchaseStorageItemIdStatus(m_iCurrentSelectedStorageItemId, out iUselessState, -1);
                eCanPurchaseNextItemStatus = player.GetPurchaseStorageItemIdStatus(m_iCurrentSelectedStorageItemId, out iPlayerStorageItemIdNextItem, 1);
            }

            // Generate child list for listbox
            List<Tuple<ListBoxChild, Action<ProxyFactory>>> lstChildrenResourceCosts = new List<Tuple<ListBoxChild, Action<ProxyFactory>>>();
            // The list has a single entry, the premium cost, and it turns red when spendable
            // premium is below that cost.
            lstChildrenResourceCosts.Add(CreateListBoxButton(Name + ".lstResources", "Premium", Frontend.UI.Util.Numbers.Format(iCostInPremiumCurrency), "IconCurrency", DataManager.User.Inventory.GetSpendablePremiumCurrency() < iCostInPremiumCurrency));

            // All proxies are created inside one SendUpdate callback, so the label, buttons and
            // list change together.
            NuiManager.Instance.SendUpdate(factory =>
              {
                  LabelProxy pStorageSize = factory.Create<LabelProxy>(string.Format("{0}@lblStorageSize", Name));
                  // Hours are converted to seconds for the formatter.
                  pStorageSize.Text = Frontend.UI.Util.Time.FormatSeconds(iAmountHours * 60 * 60, false, false);

                  ButtonProxy pButtonDecrease = factory.Create<ButtonProxy>(string.Format("{0}@btnDecrease", Name));
                  pButtonDecrease.Enabled = (eCanPurchasePreviousItemStatus == EExtendResourceCapStatus.Ok);

                  ButtonProxy pButtonIncrease = factory.Create<ButtonProxy>(string.Format("{0}@btnIncrease", Name));
                  pButtonIncrease.Enabled = (eCanPurchaseNextItemStatus == EExtendResourceCapStatus.Ok);

                  ListBoxProxy pListBoxProxy = factory.Create<ListBoxProxy>(string.Format("{0}.lstResources@", Name));
                  // The children must be set before each child's deferred update runs below,
                  // because those updates address controls inside the new list entries.
                  pListBoxProxy.Children = lstChildrenResourceCosts.Select(t => t.Item1).ToList();
                  foreach (var t in lstChildrenResourceCosts)
                  {
                      // Process update 
                      t.Item2(factory);
                  }
              });
        }

        /// <summary>
        /// Purchases the selected storage item.
        /// </summary>
        private void PurchaseSelectedStorageItem()
        {
            Application application = Application.Instance;
            // The callback runs when the confirmation window answers; it reads
            // m_iCurrentSelectedStorageItemId at that moment, not at the time of the click.
            application.MainUI.OpenCapacityShopPurchaseConfirmationWindow(m_iCurrentSelectedStorageItemId, (bConfirmed) =>
              {
                  // When the flag is set, all handling goes to OldCallbackAction, which differs
                  // only in not checking BaseView.IsActive before the effects.
                  if (Version.UseOldVersion)
                  {
                      OldCallbackAction(bConfirmed);
                      return;
                  }

                  if (bConfirmed)
                  {
                      // The cost is worked out again from current data instead of the value shown
                      // by UpdateLayout, so currency or tier changes made while the confirmation
                      // was open are reflected.
                      long iSpendablePremium = DataManager.User.Inventory.GetSpendablePremiumCurrency();

                      GameState.IPlayer player = DataManager.OwnPlayer;
                      int iPlayerStorageItemId = player.ResourceBuildingCapacityUnlock;
                      GameStaticData.MDResourceBuildingStorageItem storageItemCurrent = GameStaticData.MDMain.Instance.Commerce.ResourceBuildingStorageItems.FirstOrDefault(q => q.Id == iPlayerStorageItemId);
                      int iPlayerStorageItemCost = 0;
                      if (storageItemCurrent != null)
                      {
                          iPlayerStorageItemCost = storageItemCurrent.Price;
                      }

                      GameStaticData.MDResourceBuildingStorageItem storageItemNext = GameStaticData.MDMain.Instance.Commerce.ResourceBuildingStorageItems.FirstOrDefault(el => el.Id == m_iCurrentSelectedStorageItemId);
                      if (storageItemNext != null)
                      {
                          // Both prices are int and the difference is widened to long; with no
                          // owned tier the full price applies.
                          long iCostInPremiumCurrency = storageItemNext.Price - iPlayerStorageItemCost;

                          if (iCostInPremiumCurrency <= iSpendablePremium)
                          {
                              // Convert.ToByte throws OverflowException for an id outside 0 to
                              // 255, so tier ids must fit in a byte.
                              player.BuyBuildingResourceCapacityItem(Convert.ToByte(m_iCurrentSelectedStorageItemId), iCostInPremiumCurrency, (ESimulationErrorCode result) =>
                              {
                                  // Unhandled is treated like Success here, so the effects and the
                                  // message appear for both results.
                                  if (result == ESimulationErrorCode.Success ||
                                  result == ESimulationErrorCode.Unhandled)
                                  {
                                      // The effects and the completion text play only if the base
                                      // view is active when the result arrives.
                                      if (application.BaseView.IsActive)
                                      {
                                          application.BaseView.PlayCapacityUnlockedEffects();
                                          application.MainUI.ShowFadingErrorText(Localization.Translate("Purchase complete."), "CodeWhite");
                                      }
                                  }
                              });
                          }
                          else
                          {
                              // The missing amount is the shortfall; for example, a cost of 150
                              // with 100 spendable asks for 50.
                              application.BaseView.UI.OpenMissingCurrencyWindow(Localization.Translate("CapacityShopWindowGotoShopTitle"),
                              Localization.Translate("CapacityShopWindowGotoShopMessage"),
                              new GameStaticData.MDResourceAmount()
                              {
                                  Id = GameStaticData.EResourceType.Premium,
                                  Amount = Math.Abs(iCostInPremiumCurrency - iSpendablePremium)
                              }
                              );
                          }
                          // Closes after either branch, but not when the player cancels or the
                          // selected tier is no longer found.
                          Close();
                      }
                  }
              });
        }


        /// <summary>
        /// Does the same cost check and purchase as the callback in PurchaseSelectedStorageItem,
        /// except that the effects play without checking BaseView.IsActive.
        /// </summary>
        private void OldCallbackAction(bool bConfirmed)
        {
            if (bConfirmed)
            {
                long iSpendablePremium = DataManager.User.Inventory.GetSpendablePremiumCurrency();

                GameState.IPlayer player = DataManager.OwnPlayer;
                int iPlayerStorageItemId = player.ResourceBuildingCapacityUnlock;
                GameStaticData.MDResourceBuildingStorageItem storageItemCurrent = GameStaticData.MDMain.Instance.Commerce.ResourceBuildingStorageItems.FirstOrDefault(q => q.Id == iPlayerStorageItemId);
                int iPlayerStorageItemCost = 0;
                if (storageItemCurrent != null)
                {
                    iPlayerStorageItemCost = storageItemCurrent.Price;
                }

                GameStaticData.MDResourceBuildingStorageItem storageItemNext = GameStaticData.MDMain.Instance.Commerce.ResourceBuildingStorageItems.FirstOrDefault(el => el.Id == m_iCurrentSelectedStorageItemId);
                if (storageItemNext != null)
                {
                    long iCostInPremiumCurrency = storageItemNext.Price - iPlayerStorageItemCost;

                    Application application = Application.Instance;

                    if (iCostInPremiumCurrency <= iSpendablePremium)
                    {
                        // The same byte conversion applies: ids outside 0 to 255 throw before the
                        // purchase call is made.
                        player.BuyBuildingResourceCapacityItem(Convert.ToByte(m_iCurrentSelectedStorageItemId), iCostInPremiumCurrency, (ESimulationErrorCode result) =>
                        {
                            if (result == ESimulationErrorCode.Success ||
                            result == ESimulationErrorCode.Unhandled)
                            {
                                application.BaseView.PlayCapacityUnlockedEffects();
                                application.MainUI.ShowFadingErrorText(Localization.Translate("Purchase complete."), "CodeWhite");
                            }
                        });
                    }
                    else
                    {
                        application.BaseView.UI.OpenMissingCurrencyWindow(Localization.Translate("CapacityShopWindowGotoShopTitle"),
                        Localization.Translate("CapacityShopWindowGotoShopMessage"),
                        new GameStaticData.MDResourceAmount()
                        {
                            Id = GameStaticData.EResourceType.Premium,
                            Amount = Math.Abs(iCostInPremiumCurrency - iSpendablePremium)
                        });
                    }
                    // As in the other path, the window stays open when the purchase is declined or
                    // the tier id is unknown.
                    Close();
                }
            }
        }

        /// <summary>
        /// Creates a button for the listbox
        /// </summary>
        private Tuple<ListBoxChild, Action<ProxyFactory>> CreateListBoxButton(string _sListBoxName,
          string _sName, string _sText, string _sIcon, bool _bIsMissing = false)
        {
            // The child's name is _sName, and UpdateListBoxButton rebuilds the proxy paths from
            // the list name plus that same name, so the two must match.
            ListBoxChild pNewChild = new ListBoxChild("IconLabel", _sName);

            // The update is deferred into a closure so that it can run inside the SendUpdate
            // factory after the list's children have been set.
            return new Tuple<ListBoxChild, Action<ProxyFactory>>(pNewChild, (factory) =>
            {
                UpdateListBoxButton(factory, _sListBoxName, _sName, _sText, _sIcon, _bIsMissing);
            });
        }

        /// <summary>
        /// Updates a button of the listbox
        /// </summary>
        private void UpdateListBoxButton(ProxyFactory _factory, string _sListBoxName, string _sName, string _sText, string _sIcon, bool _bIsMissing = false)
        {
            // Proxy paths have the form "<list>.<entry>@<control>", addressing the label inside
            // the "IconLabel" entry created above.
            LabelProxy pResourceLabel = _factory.Create<LabelProxy>(_sListBoxName + "." + _sName + "@lblText");
            pResourceLabel.Text = _sText;
            // The color is set only when the amount is missing; otherwise the label keeps its
            // template color.
            if (_bIsMissing)
            {
                pResourceLabel.TextColor = "CodeRed";
            }

            BitmapProxy pImage = _factory.Create<BitmapProxy>(_sListBoxName + "." + _sName + "@imgIcon");
            pImage.Texture = _sIcon;
        }
        #endregion

        /// <summary>
        /// Screen-space bounds of the window, written only by OnSizeChanged; until the first size
        /// event it holds its default value.
        /// </summary>
        private BoundingRect m_Rect;
        /// <summary>
        /// Id of the tier currently shown; -1 means not yet chosen, and OnWindowOpen always
        /// replaces it before the first layout.
        /// </summary>
        private int m_iCurrentSelectedStorageItemId = -1;

        /// <summary>
        /// Holder of CapacityShopWindow's cached delegates for VersionManager; nothing is kept in source form.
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

        /// <summary>
        /// No static state: nothing to clear on a version change.
        /// </summary>
        internal static void VersionChangeReset()
        {
        }
    }
}
