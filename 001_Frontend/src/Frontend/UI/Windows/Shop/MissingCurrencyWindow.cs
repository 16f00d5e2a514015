/*
 * Popup that lists the resources a player lacks and offers a button leading to the premium
 * currency shop. Each Open overload registers the back-button and click handlers and stores or
 * clears the callback. It refuses to show while the main base has an incoming attack, and
 * otherwise subscribes to base changes so an attack that arrives while the window is open closes
 * it. Each cost becomes a ResourceLabel list entry whose fill delegate runs in the same NUI update
 * that sets the title and message. Close undoes the handler, back-button and subscription
 * registrations.
 */
using System;
using System.Collections.Generic;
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
	public class MissingCurrencyWindow : Window<UI>, IBtnBackBehaviour
	{
		/// <summary>
		/// Base whose OnChange is subscribed while the window is open. Close sets it to null, which
		/// also makes OnOwnBaseChanged ignore late notifications.
		/// </summary>
		private GameState.IBase m_ownBase;
		/// <summary>
		/// Called with true after btnOk and with false after any other click. It is null when the
		/// window was opened through the overload without a callback.
		/// </summary>
		private System.Action<bool> m_Callback;

		public MissingCurrencyWindow(UI _ui) : base(_ui, "GUI/Shop/MissingCurrencyWindow.raw.nui", EWindowLayer.Popup2, "", true)
		{
		}

		public static void PreloadElements(PreloadTracker _tracker)
		{
			AddTemplate(_tracker, "GUI/Shop/MissingCurrencyWindow.raw.nui", false);
		}

		public void Open(string _title, string _message, GameStaticData.MDCollection<GameStaticData.EResourceType, GameStaticData.MDResourceAmount> _costs, Action<bool> _callback)
		{
			BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);

			// Set on each open and cleared in Close, so clicks after closing are not handled here.
			EventHandlers[EventType.ControlClicked] = OnButtonClicked;

			m_Callback = _callback;

			GameState.IPlayer ownPlayer = DataManager.OwnPlayer;
			// Without an own player, nothing is drawn or opened.
			if (ownPlayer == null)
			{
				return;
			}
			m_ownBase = DataManager.World.GetBases(ownPlayer.MainBase);
			// Checked before subscribing, so a base already under attack closes the window without
			// ever adding the handler.
			if (m_ownBase.IncomingAttackId > 0)
			{
				OnPlayerUnderAttack();
				return;
			}
			// Must stay paired with the removal in Close.
			m_ownBase.OnChange += OnOwnBaseChanged;

			List<System.Tuple<ListBoxChild, System.Action<ProxyFactory>>> lstChildren = new List<System.Tuple<ListBoxChild, System.Action<ProxyFactory>>>();
			foreach (GameStaticData.MDResourceAmount amount in _costs)
			{
				// Shortfall equals the required amount minus the amount owned. For example, cost
				// 500 with 320 owned shows 180. Resource types without a case below get no entry.
				double missingResouce = amount.Amount - ownPlayer.GetResourceCount(amount.Id);
				switch (amount.Id)
				{
				case GameStaticData.EResourceType.GrindResource:
					lstChildren.Add(CreateListBoxButton(Name + ".lstResources", amount.Id.ToString(), missingResouce.ToString(), "IconGrindingResource", GameStaticData.EResourceType.GrindResource, true, true));
					break;
				case GameStaticData.EResourceType.ProgressResource:
					lstChildren.Add(CreateListBoxButton(Name + ".lstResources", amount.Id.ToString(), missingResouce.ToString(), "IconProgressionResourceFail", GameStaticData.EResourceType.ProgressResource, true, true));
					break;
				case GameStaticData.EResourceType.Premium:
					// Premium shows the given amount unchanged, not a shortfall. Callers such as
					// the crane shop already pass the missing amount.
					lstChildren.Add(CreateListBoxButton(Name + ".lstResources", amount.Id.ToString(), amount.Amount.ToString(), "IconCurrency", GameStaticData.EResourceType.Premium, true, true));
					break;
				}
			}

			List<ListBoxChild> lstBoxChildren = new List<ListBoxChild>();
			lstBoxChildren.AddRange(lstChildren.Select(t => t.Item1));

			NuiManager.Instance.SendUpdate(
				(factory) =>
				{
					ListBoxProxy lstChildrenClient = factory.Create<ListBoxProxy>(Name + ".lstResources@");
					lstChildrenClient.Children = lstBoxChildren;
					foreach (System.Tuple<ListBoxChild, System.Action<ProxyFactory>> tuple in lstChildren)
					{
						tuple.Item2(factory);
					}

					{
						LabelProxy txtResourcesLabel = factory.Create<LabelProxy>(Name + "@lblTitle");
						txtResourcesLabel.Text = _title;

						txtResourcesLabel = factory.Create<LabelProxy>(Name + "@lblMessage");
						// The message is a format string: {0} receives the localized display name
						// of the premium currency, whatever costs are listed.
						txtResourcesLabel.Text = string.Format(_message, Localization.DynamicTranslate(GameStaticData.MDResourceType.GetDisplayName(GameStaticData.EResourceType.Premium)));
					}
				}
				);
			Open(true);
			BringToFront();
		}

		public void Close()
		{
			// Clearing the handler first stops further click dispatch while the rest of the
			// teardown runs.
			EventHandlers[EventType.ControlClicked] = null;


			BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
			// The null check covers Close being called again after the base has already been
			// released.
			if (m_ownBase != null)
			{
				m_ownBase.OnChange -= OnOwnBaseChanged;
			}
			m_ownBase = null;

			Close(false);
		}

		void IBtnBackBehaviour.OnBtnBackPressed()
		{
			Close();
		}

		private void OnButtonClicked(EventProperties _eventProperties)
		{
			if (Version.UseOldVersion)
			{
				OnButtonClickedOld(_eventProperties);
				return;
			}

			switch (_eventProperties.SourceName)
			{
			// Every click closes the window. btnOk first opens the premium shop and reports true;
			// any other source, including close, reports false.
			case "btnOk":
				Application.Instance.MainUI.OpenPremiumCurrencyShopWindow();
				if (m_Callback != null)
				{
					m_Callback(true);
				}
				break;
			default:
				if (m_Callback != null)
				{
					m_Callback(false);
				}
				break;
			}
			Close();
		}

		/// <summary>
		/// Also reached from OnOwnBaseChanged, so an attack that begins while the window is open
		/// closes it with the same red message.
		/// </summary>
		private void OnPlayerUnderAttack()
		{
			Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("You cannot perform this action while being under attack"), "CodeRed");
			Close();
		}

		private void OnOwnBaseChanged(SyraLin.Network.ChangeReason reason)
		{
			// The change reason is ignored; every base change rechecks the incoming attack id.
			if (m_ownBase != null && m_ownBase.IncomingAttackId > 0)
			{
				OnPlayerUnderAttack();
			}
		}

		/// <summary>
		/// The flag picks the ResourceLabel or IconLabel template. Every caller in this class
		/// passes true, so entries use ResourceLabel.
		/// </summary>
		private System.Tuple<ListBoxChild, System.Action<ProxyFactory>> CreateListBoxButton(string _listBoxName, string _name, string _text, string _icon, GameStaticData.EResourceType _eResourceType, 
																							bool _bIsResourceLabel, bool _isMissing = false)
		{
			ListBoxChild pItem;
			if (_bIsResourceLabel)
			{
				pItem = new ListBoxChild("ResourceLabel", _name);
			}
			else
			{
				pItem = new ListBoxChild("IconLabel", _name);
			}

			return new System.Tuple<ListBoxChild, System.Action<ProxyFactory>>(pItem,
				delegate(ProxyFactory factory)
				{
					UpdateListBoxButton(factory, _listBoxName, _name, _text, _icon, _eResourceType, _bIsResourceLabel, _isMissing);
				});
		}

		private void UpdateListBoxButton(ProxyFactory _factory, string _listBoxName, string _name, string _text, string _icon, GameStaticData.EResourceType _eResourceType,
										 bool _bIsResourceLabel, bool _isMissing = false)
		{
			if(_bIsResourceLabel)
			{
				// Resource labels are filled by NUIHelper using the combined name, for example
				// "<Name>.lstResources.Premium".
				NUIHelper.SetResourceLabelState(_factory, _listBoxName + "." + _name, _eResourceType, _text, _isMissing, false);
			}
			else
			{
				LabelProxy lblText = _factory.Create<LabelProxy>(_listBoxName + "." + _name + "@lblText");
				lblText.Text = _text;
				if (_isMissing)
				{
					// On the IconLabel path, missing premium or progress resource text turns
					// CodeRed, and other types use CodeNoResWithDiamonds.
					if (_eResourceType == GameStaticData.EResourceType.Premium || _eResourceType == GameStaticData.EResourceType.ProgressResource)
					{
						lblText.TextColor = "CodeRed";
					}
					else
					{
						lblText.TextColor = "CodeNoResWithDiamonds";
					}
				}

				BitmapProxy imgIcon = _factory.Create<BitmapProxy>(_listBoxName + "." + _name + "@imgIcon");
				imgIcon.Texture = _icon;
			}
		}

		/// <summary>
		/// This overload takes no callback, so m_Callback is cleared and no earlier callback is
		/// invoked.
		/// </summary>
		public void Open(string _title, string _message, GameStaticData.MDCollection<GameStaticData.EResourceType, GameStaticData.MDResourceAmount> _costs)
		{
			// Performs the same steps as the callback overload, so both must be kept in step when
			// either changes.
			BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);

			EventHandlers[EventType.ControlClicked] = OnButtonClicked;

			m_Callback = null;

			GameState.IPlayer ownPlayer = DataManager.OwnPlayer;
			if(ownPlayer == null)
			{
				return;
			}

			m_ownBase = DataManager.World.GetBases(ownPlayer.MainBase);
			if(m_ownBase.IncomingAttackId > 0)
			{
				OnPlayerUnderAttack();
				return;
			}
			m_ownBase.OnChange += OnOwnBaseChanged;

			List<System.Tuple<ListBoxChild, System.Action<ProxyFactory>>> lstChildren = new List<System.Tuple<ListBoxChild, System.Action<ProxyFactory>>>();
			// Same cost-to-entry mapping as the callback overload: shortfall for GrindResource and
			// ProgressResource, and the raw amount for Premium.
			foreach (GameStaticData.MDResourceAmount amount in _costs)
			{
				double missingResouce = amount.Amount - ownPlayer.GetResourceCount(amount.Id);
				switch (amount.Id)
				{
				case GameStaticData.EResourceType.GrindResource:
					lstChildren.Add(CreateListBoxButton(Name + ".lstResources", amount.Id.ToString(), missingResouce.ToString(), "IconGrindingResource", GameStaticData.EResourceType.GrindResource, true, true));
					break;
				case GameStaticData.EResourceType.ProgressResource:
					lstChildren.Add(CreateListBoxButton(Name + ".lstResources", amount.Id.ToString(), missingResouce.ToString(), "IconProgressionResourceFail", GameStaticData.EResourceType.ProgressResource, true, true));
					break;
				case GameStaticData.EResourceType.Premium:
					lstChildren.Add(CreateListBoxButton(Name + ".lstResources", amount.Id.ToString(), amount.Amount.ToString(), "IconCurrency", GameStaticData.EResourceType.Premium, true, true));
					break;
				}
			}

			List<ListBoxChild> lstBoxChildren = new List<ListBoxChild>();
			lstBoxChildren.AddRange(lstChildren.Select(t => t.Item1));

			NuiManager.Instance.SendUpdate(
				(factory) =>
				{
					ListBoxProxy lstChildrenClient = factory.Create<ListBoxProxy>(Name + ".lstResources@");
					lstChildrenClient.Children = lstBoxChildren;
					foreach (System.Tuple<ListBoxChild, System.Action<ProxyFactory>> tuple in lstChildren)
					{
						tuple.Item2(factory);
					}

					{
						LabelProxy txtResourcesLabel = factory.Create<LabelProxy>(Name + "@lblTitle");
						txtResourcesLabel.Text = _title;

						txtResourcesLabel = factory.Create<LabelProxy>(Name + "@lblMessage");
						txtResourcesLabel.Text = string.Format(_message, Localization.DynamicTranslate(GameStaticData.MDResourceType.GetDisplayName(GameStaticData.EResourceType.Premium)));
					}
				}
				);
			Open(true);
			BringToFront();
		}

		/// <summary>
		/// Only btnOk and btnClose close the window here. Other clicks leave it open, and
		/// m_Callback is never invoked on this path.
		/// </summary>
		private void OnButtonClickedOld(EventProperties _eventProperties)
		{
			switch (_eventProperties.SourceName)
			{
			case "btnOk":
				Application.Instance.MainUI.OpenPremiumCurrencyShopWindow();
				Close();
				break;
			case "btnClose":
				Close();
				break;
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
