/*
 * Shows a modal popup that confirms the purchase of a resource building storage capacity item.
 * Open works out the new storage hours and the premium cost, which is the difference from the item
 * the player has already unlocked. It sends both values to the UI in one NuiManager update and
 * stores a callback. The OK button reports true. The close button, the back button and Close
 * report false, and each of these paths first deregisters from the back-button controller and
 * closes the window.
 */
using Frontend.DataExtensions;
using Frontend.Helper;
using GameStaticData;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SyraLin.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Frontend.UI.Windows
{
	public class CapacityShopPurchaseConfirmationWindow : Window<MainUI>, IBtnBackBehaviour
	{
		/// <summary>
		/// Receives the outcome: true only from btnOk, false from every other closing path. Open
		/// sets it before the window is shown.
		/// </summary>
		private Action<bool> m_Callback;

		public CapacityShopPurchaseConfirmationWindow(MainUI _ui) : base(_ui, "GUI/Shop/CapacityShopPurchaseConfirmationWindow.raw.nui", Frontend.UI.Windows.EWindowLayer.Popup2, "", true)
		{
			this.EventHandlers[Magma.NUI.Events.EventType.ControlClicked] = new Magma.NUI.Events.NuiEventHandler(this.OnButtonClicked);
		}

		public static void PreloadElements(PreloadTracker _tracker)
		{
			AddTemplate(_tracker, "GUI/Shop/CapacityShopPurchaseConfirmationWindow.raw.nui", false);
		}

		/// <summary>
		/// Registers for back-button handling first so that every close path can deregister it.
		/// When the item id is unknown, cost and hours both stay 0, so the popup shows a zero
		/// premium cost and a zero duration.
		/// </summary>
		public void Open(int _iStorageItemId, Action<bool> _callback)
		{
			BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);
			int num = 0;
			int iStorageHours = 0;
			long spendablePremiumCurrency = Frontend.Data.DataManager.User.Inventory.GetSpendablePremiumCurrency();
			MDResourceBuildingStorageItem byId = MDMain.Instance.Commerce.ResourceBuildingStorageItems.GetById(_iStorageItemId);
			if (byId != null)
			{
				GameState.IPlayer ownPlayer = Frontend.Data.DataManager.OwnPlayer;
				GameState.IBase mainBase = ownPlayer.GetBase(ownPlayer.MainBase);
				int iPlayerStorageItemId = ownPlayer.ResourceBuildingCapacityUnlock;
				MDResourceBuildingStorageItem mDResourceBuildingStorageItem = MDMain.Instance.Commerce.ResourceBuildingStorageItems.FirstOrDefault((MDResourceBuildingStorageItem q) => q.Id == iPlayerStorageItemId);
				// The new total is the item's amount added to the main base's current storage
				// hours; for example, an amount of 4 with 8 current hours gives 12 hours.
				iStorageHours = byId.Amount + (int)mainBase.GetBuildingStorageHours();
				// Price of the item the player has already unlocked. It stays 0 when that item is
				// not found in the catalogue.
				int num2 = 0;
				if (mDResourceBuildingStorageItem != null)
				{
					num2 = mDResourceBuildingStorageItem.Price;
				}
				MDResourceBuildingStorageItem mDResourceBuildingStorageItem2 = MDMain.Instance.Commerce.ResourceBuildingStorageItems.FirstOrDefault((MDResourceBuildingStorageItem el) => el.Id == _iStorageItemId);
				if (mDResourceBuildingStorageItem2 != null)
				{
					// Only the upgrade difference is charged: a 300 item over an unlocked 100 item
					// costs 200.
					num = mDResourceBuildingStorageItem2.Price - num2;
				}
			}
			List<Tuple<ListBoxChild, Action<Magma.NUI.Proxy.ProxyFactory>>> lstChildrenResourceCosts = new List<Tuple<ListBoxChild, Action<Magma.NUI.Proxy.ProxyFactory>>>();
			// A single premium row. Its flag turns the text red when spendable premium is below
			// the cost, e.g. 150 spendable against a cost of 200.
			lstChildrenResourceCosts.Add(this.CreateListBoxButton(base.Name + ".lstResources", "Premium", Frontend.UI.Util.Numbers.Format(num), MDResourceType.GetIcon(EResourceType.Premium), spendablePremiumCurrency < (long)num));
			NuiManager.Instance.SendUpdate(delegate(Magma.NUI.Proxy.ProxyFactory factory)
			{
				Magma.NUI.Proxy.LabelProxy labelProxy = factory.Create<Magma.NUI.Proxy.LabelProxy>(string.Format("{0}@lblAmountHours.lblText", base.Name));
				// Hours are converted to seconds for the formatter, so 12 hours become 43200.
				labelProxy.Text = Frontend.UI.Util.Time.FormatSeconds(iStorageHours * 60 * 60, false, false);
				Magma.NUI.Proxy.ListBoxProxy listBoxProxy = factory.Create<Magma.NUI.Proxy.ListBoxProxy>(base.Name + ".lstResources@");
				// The rows are assigned to the list first. Then each row's updater sets its label
				// and icon through the same factory.
				listBoxProxy.Children = lstChildrenResourceCosts.Select((Tuple<ListBoxChild, Action<Magma.NUI.Proxy.ProxyFactory>> t) => t.Item1).ToList<ListBoxChild>();
				foreach (Tuple<ListBoxChild, Action<Magma.NUI.Proxy.ProxyFactory>> tuple in lstChildrenResourceCosts)
				{
					tuple.Item2(factory);
				}
			});
			this.m_Callback = _callback;
			base.OpenModal(false);
		}

		/// <summary>
		/// Does nothing if the window is not open, so a repeated call does not invoke the callback
		/// again.
		/// </summary>
		public void Close()
		{
			if (!this.IsOpen)
			{
				return;
			}
			BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
			base.Close(false);
			this.m_Callback(false);
		}

		/// <summary>
		/// The back button counts as a cancel, so the callback receives false.
		/// </summary>
		void IBtnBackBehaviour.OnBtnBackPressed()
		{
			BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
			base.Close(false);
			this.m_Callback(false);
		}

		/// <summary>
		/// Any other source name, or a null one, is ignored and the window stays open.
		/// </summary>
		private void OnButtonClicked(EventProperties _eventProperties)
		{
			string sourceName;
			if ((sourceName = _eventProperties.SourceName) != null)
			{
				if (!(sourceName == "btnOk"))
				{
					if (!(sourceName == "btnClose"))
					{
						return;
					}
				}
				else
				{
					BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
					base.Close(false);
					this.m_Callback(true);
					return;
				}
				BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
				base.Close(false);
				this.m_Callback(false);
			}
		}

		/// <summary>
		/// Pairs a list child built from the IconLabel template with an updater that captures the
		/// row values. The row's proxies are created later, inside a SendUpdate factory.
		/// </summary>
		private Tuple<ListBoxChild, Action<ProxyFactory>> CreateListBoxButton(string _sListBoxName, string _sName, string _sText, string _sIcon, bool _bIsMissing = false)
		{
			ListBoxChild listBoxChild = new ListBoxChild("IconLabel", _sName);
			return new Tuple<ListBoxChild, Action<ProxyFactory>>(listBoxChild, delegate(Magma.NUI.Proxy.ProxyFactory factory)
			{
				this.UpdateListBoxButton(factory, _sListBoxName, _sName, _sText, _sIcon, _bIsMissing);
			});
		}

		/// <summary>
		/// Addresses the row's controls by list name, row name and the control name after '@', e.g.
		/// Name.lstResources.Premium@lblText.
		/// </summary>
		private void UpdateListBoxButton(ProxyFactory _factory, string _sListBoxName, string _sName, string _sText, string _sIcon, bool _bIsMissing = false)
		{
			LabelProxy labelProxy = _factory.Create<LabelProxy>(string.Concat(new string[]
			{
				_sListBoxName,
				".",
				_sName,
				"@lblText"
			}));
			labelProxy.Text = _sText;
			if (_bIsMissing)
			{
				labelProxy.TextColor = "CodeRed";
			}
			BitmapProxy bitmapProxy = _factory.Create<BitmapProxy>(string.Concat(new string[]
			{
				_sListBoxName,
				".",
				_sName,
				"@imgIcon"
			}));
			bitmapProxy.Texture = _sIcon;
		}

		/// <summary>
		/// Holder of CapacityShopPurchaseConfirmationWindow's cached delegates for VersionManager; nothing is kept in source form.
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
