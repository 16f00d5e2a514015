/*
 * Popup for buying the next construction crane (additional builder) pack with premium currency.
 * Open registers the window with the back-button controller, lets OnWindowOpen pick the next
 * purchasable pack id, and only then calls UpdateLayout, which reads that id. Pressing OK charges
 * the difference between the next pack's price and the owned pack's price. If the player can
 * afford it, a pending flag is set, the layout is redrawn and the purchase is sent. Otherwise the
 * missing-currency window is opened. The pack id and the pending flag are the state shared by
 * these steps.
 */
using System;
using System.Linq;
using Frontend.Data;
using Frontend.DataExtensions;
using Frontend.Helper;
using Frontend.UI.Util;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SyraLin.Localization;
using SyraLin.Util;

namespace Frontend.UI.Windows.Shop
{
	/// <summary>
	/// Open registers with BtnBackController and Close deregisters, so every path that hides the
	/// window should go through Close().
	/// </summary>
	internal class ConstructionCraneShopWindow : Window<MainUI>, IBtnBackBehaviour
	{
		/// <summary>
		/// Id of the next pack to offer, or -1 when no pack id is above the owned one. UpdateLayout
		/// and both purchase methods read it.
		/// </summary>
		private int m_iPurchasableItemId = -1;
		/// <summary>
		/// True from sending a purchase until its result callback runs. While it is set,
		/// UpdateLayout shows switch index 1 instead of 0.
		/// </summary>
		private bool m_bPendingServerCallback;

		public ConstructionCraneShopWindow(MainUI _ui) : base(_ui, "GUI/Shop/ConstructionCraneShopWindow.raw.nui", EWindowLayer.Popup1, "", true)
		{
			// The click handler is set once for the window's lifetime, not on each open.
			EventHandlers[EventType.ControlClicked] = OnControlClicked;
		}

		public static void PreloadElements(PreloadTracker _tracker)
		{
			AddTemplate(_tracker, "GUI/Shop/ConstructionCraneShopWindow.raw.nui", false);
		}

		public void Open()
		{
			BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);
			// Must run before UpdateLayout, because the layout reads the id and flag that this
			// call resets.
			OnWindowOpen();
			UpdateLayout();
			OpenModal(false);
		}

		public void Close()
		{
			BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
			Close(false);
		}

		void IBtnBackBehaviour.OnBtnBackPressed()
		{
			Close();
		}

		private void OnControlClicked(EventProperties _eventProperties)
		{
			// Only btnClose and btnOk are handled; clicks on any other control are ignored.
			switch (_eventProperties.SourceName)
			{
				case "btnClose":
				{
					Close();
				}
				break;
				case "btnOk":
				{
					PurchaseConstructionCrane();
				}
				break;
			}
		}

		private void OnWindowOpen()
		{
			// Both fields are reset on every open, so a previous session's state does not carry
			// over into the button state.
			m_bPendingServerCallback = false;
			m_iPurchasableItemId = -1;
			GameState.IPlayer ownPlayer = DataManager.OwnPlayer;
			// Id of the pack already owned; the price code treats any value not above 0 as no pack
			// owned.
			int iCurrentBuilderByPackId = ownPlayer.ItemAdditionalBuilderUnlock;
			// Packs are scanned in ascending Id and the first id above the owned one wins. For
			// example, owning 2 with ids 1–4 picks 3. If no id is higher, the field stays -1.
			foreach (GameStaticData.MDItemAdditionalBuilder item in GameStaticData.MDMain.Instance.Commerce.ItemAdditionalBuilder.OrderBy(q => q.Id))
			{
				if (item.Id > iCurrentBuilderByPackId)
				{
					m_iPurchasableItemId = item.Id;
					break;
				}
			}
		}

		private void UpdateLayout()
		{
			GameState.IPlayer player = DataManager.OwnPlayer;
			NuiManager.Instance.SendUpdate(
				(factory) =>
				{
					LabelProxy currentpayloadLabel = factory.Create<LabelProxy>(String.Format("{0}@lblCranesOwned", Name));
					// Shows current parallel build slots over the purchasable maximum, for example
					// "2 / 5".
					currentpayloadLabel.Text = String.Format("{0} / {1}", player.ParallelBuildCountMax,
					                                         player.GetMaxAmountPurchasableConstructionCranes());
					SwitchProxy btnOkSwitchProxy = factory.Create<SwitchProxy>(String.Format("{0}@swtShowBuyButton", Name));
					// Switch index 0 means ready to buy, 1 means waiting for the server, and 2
					// means there is no further pack to buy.
					if (this.m_iPurchasableItemId >= 0)
					{
						btnOkSwitchProxy.CurrentIndex = m_bPendingServerCallback ? 1 : 0;
						// The displayed cost is an upgrade difference. With a next pack priced 300
						// and an owned pack priced 100, the player sees 200.
						int cost =
							GameStaticData.MDMain.Instance.Commerce.ItemAdditionalBuilder.GetById(m_iPurchasableItemId).Price;
						int iCurrentPack = player.ItemAdditionalBuilderUnlock;
						if (iCurrentPack > 0)
						{
							cost -= GameStaticData.MDMain.Instance.Commerce.ItemAdditionalBuilder.GetById(iCurrentPack).Price;
						}
						System.Collections.Generic.List<System.Tuple<ListBoxChild, System.Action<ProxyFactory>>> lstChildren = new System.Collections.Generic.List<System.Tuple<ListBoxChild, System.Action<ProxyFactory>>>();
						// The single premium entry turns red when spendable premium is below the
						// cost.
						lstChildren.Add(this.CreateListBoxButton(Name + ".lstResources", "Premium", Numbers.Format(cost), "IconCurrency",
						                                         DataManager.User.Inventory.GetSpendablePremiumCurrency() < cost));
						ListBoxProxy lstChildrenClient = factory.Create<ListBoxProxy>(Name + ".lstResources@");
						// The list's children are assigned before each child's delegate fills its
						// label and icon, all inside the same update.
						lstChildrenClient.Children = lstChildren.Select(t => t.Item1).ToList();
						foreach (System.Tuple<ListBoxChild, System.Action<ProxyFactory>> tuple in lstChildren)
						{
							tuple.Item2(factory);
						}
					}
					else
					{
						// Reached when OnWindowOpen found no pack id above the owned one.
						btnOkSwitchProxy.CurrentIndex = 2;
					}
				}
				);
		}

		private void PurchaseConstructionCrane()
		{
			if (Version.UseOldVersion)
			{
				PurchaseConstructionCraneOld();
				return;
			}

			// The balance is read at click time, not taken from what the layout showed.
			long premiumAmount = DataManager.User.Inventory.GetSpendablePremiumCurrency();
			GameState.IPlayer player = DataManager.OwnPlayer;
			Application application = Application.Instance;
			// When the id is -1 or matches no pack, this yields null and the click does nothing.
			GameStaticData.MDItemAdditionalBuilder neededBuilderEntry =
				GameStaticData.MDMain.Instance.Commerce.ItemAdditionalBuilder.FirstOrDefault(el => el.Id == m_iPurchasableItemId);
			if (neededBuilderEntry != null)
			{
				// Same difference as in UpdateLayout, so the price charged matches the price
				// shown.
				long price = neededBuilderEntry.Price;
				int iHasItemId = player.ItemAdditionalBuilderUnlock;
				if (iHasItemId > 0)
				{
					price -= GameStaticData.MDMain.Instance.Commerce.ItemAdditionalBuilder.GetById(iHasItemId).Price;
				}

				// A balance exactly equal to the price is enough.
				if (price <= premiumAmount)
				{
					// The flag is set before the redraw so the switch shows the waiting state
					// while the request is outstanding.
					m_bPendingServerCallback = true;
					UpdateLayout();
					// Convert.ToByte throws OverflowException for ids above 255. The price passed
					// is the upgrade difference computed above.
					player.BuyItemAdditionalBuilderUnlock(Convert.ToByte(m_iPurchasableItemId), price,
					                                      (result) =>
					                                      {
						                                      // Cleared first so that either branch below redraws
						                                      // or closes from the non-pending state.
						                                      m_bPendingServerCallback = false;
						                                      // Unhandled gets the same treatment as Success: the
						                                      // completion text is shown in white and the window
						                                      // closes.
						                                      if (result == SimulationShared.ESimulationErrorCode.Success ||
						                                          result == SimulationShared.ESimulationErrorCode.Unhandled
						                                          )
						                                      {
							                                      application.MainUI.ShowFadingErrorText(Localization.Translate("Purchase complete."), "CodeWhite");
							                                      Close();
						                                      }
						                                      else
						                                      {
							                                      // The pack id is not recomputed here, so the same
							                                      // pack is offered again.
							                                      UpdateLayout(); // Refresh UI state for his that can still buy
						                                      }
					                                      }
						);
				}
				else
				{
					// The shortfall is price minus balance. For price 200 and balance 150, the
					// window asks for 50. Math.Abs keeps it positive, since price exceeds the
					// balance in this branch.
					application.BaseView.UI.OpenMissingCurrencyWindow(Localization.Translate("ConstructionCraneShopWindowGotoShopTitle"),
					                                                  Localization.Translate("ConstructionCraneShopWindowGotoShopMessage"),
					                                                  new GameStaticData.MDResourceAmount()
					                                                  {
						                                                  Id = GameStaticData.EResourceType.Premium,
						                                                  Amount = Math.Abs(price - premiumAmount)
					                                                  }, null);
					// The shop closes right after the missing-currency window is opened.
					Close();
				}
			}
		}

		/// <summary>
		/// Returns the list entry together with a delegate that fills it later. This lets the
		/// caller assign all children first and then run each delegate inside its own SendUpdate.
		/// </summary>
		private System.Tuple<ListBoxChild, System.Action<ProxyFactory>> CreateListBoxButton(string _sListBoxName, string _sName, string _sText,
		                                                                                    string _sIcon, bool _bIsMissing = false)
		{
			ListBoxChild pItem = new ListBoxChild("IconLabel", _sName);
			return new System.Tuple<ListBoxChild, System.Action<ProxyFactory>>(pItem,
			                                                                   delegate(ProxyFactory factory)
			                                                                   {
				                                                                   UpdateListBoxButton(factory, _sListBoxName, _sName,
				                                                                                       _sText, _sIcon, _bIsMissing);
			                                                                   }
				);
		}

		private void UpdateListBoxButton(ProxyFactory _factory, string _sListBoxName, string _sName, string _sText, string _sIcon,
		                                 bool _bIsMissing = false)
		{
			// Proxy names join list, child and element. For example, "<Name>.lstResources" and
			// "Premium" give "<Name>.lstResources.Premium@lblText".
			LabelProxy lblText = _factory.Create<LabelProxy>(_sListBoxName + "." + _sName + "@lblText");
			lblText.Text = _sText;
			// Only a missing amount recolours the text; otherwise the template's colour stays.
			if (_bIsMissing)
			{
				lblText.TextColor = "CodeRed";
			}

			BitmapProxy imgIcon = _factory.Create<BitmapProxy>(_sListBoxName + "." + _sName + "@imgIcon");
			imgIcon.Texture = _sIcon;
		}

		/// <summary>
		/// Performs the same steps as PurchaseConstructionCrane. The only difference is that
		/// OpenMissingCurrencyWindow is called without the trailing null argument.
		/// </summary>
		private void PurchaseConstructionCraneOld()
		{
			long premiumAmount = DataManager.User.Inventory.GetSpendablePremiumCurrency();
			GameState.IPlayer player = DataManager.OwnPlayer;
			Application application = Application.Instance;
			GameStaticData.MDItemAdditionalBuilder neededBuilderEntry =
				GameStaticData.MDMain.Instance.Commerce.ItemAdditionalBuilder.FirstOrDefault(el => el.Id == m_iPurchasableItemId);
			if (neededBuilderEntry != null)
			{
				long price = neededBuilderEntry.Price;
				int iHasItemId = player.ItemAdditionalBuilderUnlock;
				if (iHasItemId > 0)
				{
					price -= GameStaticData.MDMain.Instance.Commerce.ItemAdditionalBuilder.GetById(iHasItemId).Price;
				}

				if (price <= premiumAmount)
				{
					m_bPendingServerCallback = true;
					UpdateLayout();
					player.BuyItemAdditionalBuilderUnlock(Convert.ToByte(m_iPurchasableItemId), price,
					                                      (result) =>
					                                      {
						                                      m_bPendingServerCallback = false;
						                                      if (result == SimulationShared.ESimulationErrorCode.Success ||
						                                          result == SimulationShared.ESimulationErrorCode.Unhandled)
						                                      {
							                                      application.MainUI.ShowFadingErrorText(Localization.Translate("Purchase complete."), "CodeWhite");
							                                      Close();
						                                      }
						                                      else
						                                      {
							                                      UpdateLayout(); // Refresh UI state for his that can still buy
						                                      }
					                                      }
						);
				}
				else
				{
					application.BaseView.UI.OpenMissingCurrencyWindow(Localization.Translate("ConstructionCraneShopWindowGotoShopTitle"),
					                                                  Localization.Translate("ConstructionCraneShopWindowGotoShopMessage"),
					                                                  new GameStaticData.MDResourceAmount()
					                                                  {
						                                                  Id = GameStaticData.EResourceType.Premium,
						                                                  Amount = Math.Abs(price - premiumAmount)
					                                                  });
					Close();
				}
			}
		}

		/// <summary>
		/// Holder of ConstructionCraneShopWindow's cached delegates for VersionManager; nothing is kept in source form.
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
