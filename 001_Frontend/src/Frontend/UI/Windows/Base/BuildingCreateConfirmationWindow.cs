/*
 * Asks the player to confirm building something they cannot fully afford, with the gap paid in
 * premium currency. Open looks up the building's costs for the main base HQ level. It then either
 * answers through the callback at once, or builds the layout and shows the window modally with a
 * back-button hook. CreateWindowLayout adds up the premium price of every missing resource into
 * PremiumSpendingLimit and stores any premium shortfall in m_MissingCurrency. The OK, Close and
 * back handlers read both, deregister the back-button hook and report the outcome through the
 * callback.
 */
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using Frontend.UI.Util;
using System;
using System.Collections.Generic;
using GameStaticData;
using GameState;
using Frontend.Data;
using SyraLin.Util;
using Frontend.DataExtensions;
using Frontend.Helper;
using SyraLin.Localization;
using System.Linq;
namespace Frontend.UI.Windows.Base
{
	/// <summary>
	/// Window to confirm the costs of building something.
	/// </summary>
	public class BuildingCreateConfirmationWindow : Window<BaseUI>, IBtnBackBehaviour
	{
		
		/// <summary>
		/// Receives the outcome: the flag says whether to build, and the long is how much premium
		/// currency to spend (0 when nothing is spent or the player declined).
		/// </summary>
		private Action<bool, long> m_Callback;
		
		/// <summary>
		/// Total premium price of all missing non-progress resources. It is recomputed on each
		/// layout pass and handed to the callback when OK is pressed without a shortfall.
		/// </summary>
		private long m_PremiumSpendingLimit;
		/// <summary>
		/// Non-null only when the premium price exceeds the player's spendable premium, and then
		/// holds the shortfall. This turns OK into a trip to the missing-currency window instead of
		/// a build.
		/// </summary>
		private MDResourceAmount m_MissingCurrency;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="Frontend.UI.Windows.Base.BuildingCreateConfirmationWindow"/> class.
		/// </summary>
		public BuildingCreateConfirmationWindow(BaseUI _ui) : base(_ui, "GUI/ConfirmationWindow.raw.nui", EWindowLayer.Popup2, "", true)
		{
			
		}
		
		/// <summary>
		/// Registers the UI component in the Preloader.
		/// </summary>
		/// <param name="_tracker">Preload tracker.</param>
		public static void PreloadElements(PreloadTracker _tracker)
		{
			AddTemplate(_tracker, "GUI/ConfirmationWindow.raw.nui", false);
		}
		
		/// <summary>
		/// Opens the window.
		/// </summary>
		/// <param name="_mdBuildingId">MDBuilding ID to create.</param>
		/// <param name="_callback">A callback called as soon as the user has decided.</param>
		public void Open(int _mdBuildingId, Action<bool, long> _callback)
		{
			// the building is buildable when the cost checking process was skipped or all non-special resources can be afforded or payed with premium currency
			
			EventHandlers[EventType.ControlClicked] = OnButtonClicked;
			m_Callback = _callback;
			
			MDBuilding mdBuilding = MDMain.Instance.Buildings.GetById(_mdBuildingId);
			if (mdBuilding != null)
			{
				IPlayer player = DataManager.OwnPlayer;
				player.GetBase(UI.View.CurrentBaseId);
				
				// Costs come from the main base's HQ level, not from the base currently being
				// viewed.
				MDCollection<EResourceType, MDResourceAmount> costs = mdBuilding.GetCompleteBuildResourceRequirements((int)player.GetMainBase().PlayerHqLevel);
				
				// When the player can already afford the costs, the callback fires at once with no
				// premium spend and the window never opens, so it takes no back button. An unknown
				// building id also goes straight to the callback with success.
				if (player.HasResources(costs, false))
				{
					m_Callback(true, 0);
				}
				else
				{
					// Registered only on this path because only here does the window appear; every
					// close path below deregisters it again.
					BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);
					CreateWindowLayout(mdBuilding, costs);
					OpenModal(false);
				}
			}
			else
			{
				m_Callback(true, 0);
			}
		}
		
		private void CreateWindowLayout(MDBuilding _mdBuilding, MDCollection<EResourceType, MDResourceAmount> _costs)
		{
			long iUserPremiumCurrency;
			long iMissingPremiumCurrency;
			double fMissingGrind;
			List<Tuple<ListBoxChild, Action<Magma.NUI.Proxy.ProxyFactory>>> lstChildrenMissingResources;
			List<Tuple<ListBoxChild, Action<Magma.NUI.Proxy.ProxyFactory>>> lstChildrenResourceCosts;
			string sTitle;
			string sMessage;
			
			iUserPremiumCurrency = DataManager.User.Inventory.GetSpendablePremiumCurrency();
			iMissingPremiumCurrency = 0;
			// Both outputs are reset here so values from an earlier open of this window instance
			// do not carry over.
			PremiumSpendingLimit = 0;
			m_MissingCurrency = null;
			
			lstChildrenMissingResources = new List<Tuple<ListBoxChild, Action<Magma.NUI.Proxy.ProxyFactory>>>();
			lstChildrenResourceCosts = new List<Tuple<ListBoxChild, Action<Magma.NUI.Proxy.ProxyFactory>>>();
			
			// Stays at -1 when the costs hold no resource other than ProgressResource, which
			// leaves the message below empty.
			fMissingGrind = -1;
			foreach (MDResourceAmount costsForResource in _costs)
			{
				if (costsForResource.Id != EResourceType.ProgressResource)
				{
					// Owned stock is floored so fractions don't count. For example, a cost of 500
					// with 320.7 owned gives 500 - 320 = 180 missing.
					fMissingGrind = costsForResource.Amount - Math.Floor(DataManager.OwnPlayer.GetResourceCount(costsForResource.Id));
					if (fMissingGrind > 0)
					{
						// Each missing resource adds its premium price, priced at the main base HQ
						// level, to the running total.
						iMissingPremiumCurrency += MDMain.Instance.Exchange.GetPremiumCostForResource(costsForResource.Id, fMissingGrind, DataManager.OwnPlayer.GetMainBase().PlayerHqLevel);
						
						switch (costsForResource.Id)
						{
						// Only GrindResource gets a row in the missing list; other missing
						// resources still raise the premium total but get no row.
						case EResourceType.GrindResource:
							lstChildrenMissingResources.Add(CreateListBoxButton(Name + ".lstResourcesMissing", costsForResource.Id.ToString(), fMissingGrind.Format(Numbers.ERoundingMode.Ceiling), MDResourceType.GetIcon(EResourceType.GrindResource), EResourceType.GrindResource, true, true));
							break;
						}
					}
				}
			}
			PremiumSpendingLimit = iMissingPremiumCurrency;
			
			// The premium row appears only when something must be bought. It is flagged as missing
			// when the price exceeds what the player can spend.
			if (iMissingPremiumCurrency > 0)
			{
				lstChildrenResourceCosts.Add(CreateListBoxButton(Name + ".lstResources", "Premium", ((double)PremiumSpendingLimit).Format(Numbers.ERoundingMode.Floor), MDResourceType.GetIcon(EResourceType.Premium), EResourceType.Premium, false, iMissingPremiumCurrency > iUserPremiumCurrency));
			}
			
			// Example: a premium price of 50 against 30 spendable stores a shortfall of 20.
			if (iMissingPremiumCurrency > iUserPremiumCurrency)
			{
				m_MissingCurrency = new MDResourceAmount();
				m_MissingCurrency.Id = EResourceType.Premium;
				m_MissingCurrency.Amount = iMissingPremiumCurrency - iUserPremiumCurrency;
			}
			
			sTitle = SyraLin.Localization.Localization.TranslateFormat("BuildingCreateConfirmationWindowTitle", SyraLin.Localization.Localization.DynamicTranslate(MDResourceType.GetDisplayName(EResourceType.Premium)));
			sMessage = "";
			
			// The message uses the value fMissingGrind holds after the loop; when that value is
			// not positive, the message stays empty.
			if (fMissingGrind > 0)
			{
				sMessage = SyraLin.Localization.Localization.TranslateFormat("BuildingCreateConfirmationWindowMessage", fMissingGrind.Format(Numbers.ERoundingMode.Ceiling), SyraLin.Localization.Localization.DynamicTranslate(MDResourceType.GetDisplayName(EResourceType.GrindResource)), SyraLin.Localization.Localization.DynamicTranslate(_mdBuilding.Visuals.DisplayName), SyraLin.Localization.Localization.DynamicTranslate(MDResourceType.GetDisplayName(EResourceType.Premium)));
			}
			
			// Everything is written in one NUI update: each list gets its row templates first,
			// then each row's deferred action fills in that row.
			NuiManager.Instance.SendUpdate((_factory) =>
			{
				var lblTitle = _factory.Create<LabelProxy>(Name + "@lblTitle");
				lblTitle.Text = sTitle;

				lblTitle = _factory.Create<LabelProxy>(Name + "@lblMessage");
				lblTitle.Text = sMessage;

				var lstResourcesMissing = _factory.Create<ListBoxProxy>(Name + ".lstResourcesMissing@");
				lstResourcesMissing.Children = lstChildrenMissingResources.Select(t => t.Item1).ToList();

				foreach (Tuple<ListBoxChild, Action<Magma.NUI.Proxy.ProxyFactory>> tButton in lstChildrenMissingResources)
				{
					tButton.Item2(_factory);
				}

				var lstResources = _factory.Create<ListBoxProxy>(Name + ".lstResources@");
				lstResources.Children = lstChildrenResourceCosts.Select(t => t.Item1).ToList();

				foreach (Tuple<ListBoxChild, Action<Magma.NUI.Proxy.ProxyFactory>> tButton in lstChildrenResourceCosts)
				{
					tButton.Item2(_factory);
				}
			});
		}
		
		/// <summary>
		/// Closes the window.
		/// </summary>
		public void Close()
		{
			// Close reports nothing through the callback, so a caller closing the window this way
			// gets no answer. Clearing the click handler keeps OnButtonClicked from being invoked
			// after the window is closed.
			BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
			EventHandlers[EventType.ControlClicked] = null;
			Close(false);
		}
		
		void IBtnBackBehaviour.OnBtnBackPressed()
		{
			BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
			if (m_Callback != null)
			{
				// Back counts as declining: the callback gets false and no premium spend.
				m_Callback(false, 0);
			}

			Close(true);
		}

		private void OnButtonClicked(EventProperties _eventProperties)
		{
			// Both branches handle btnOk and btnClose in the same way.
			if (Version.UseOldVersion)
			{
				OnButtonClickedOldVersion(_eventProperties);
			}
			else
			{
				switch(_eventProperties.SourceName)
				{
				case "btnOk":
					{
						BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
						// The window is closed before the callback runs, so the callback sees it
						// already closed.
						Close(true);
						
						// With a shortfall, the player is sent to the missing-currency window and
						// the build is reported as declined. Otherwise the computed premium amount
						// is passed on to be spent.
						if (m_MissingCurrency != null && m_MissingCurrency.Id == EResourceType.Premium)
						{
							UI.OpenMissingCurrencyWindow(
								SyraLin.Localization.Localization.Translate("BuildingLevelUpConfirmationWindowTitleGotoShop"),
								SyraLin.Localization.Localization.TranslateFormat("BuildingLevelUpConfirmationWindowMessageGotoShop", SyraLin.Localization.Localization.DynamicTranslate(MDResourceType.GetDisplayName(EResourceType.Premium))),
								m_MissingCurrency);
							
							m_Callback(false, 0);
						}
						else
						{
							m_Callback(true, PremiumSpendingLimit);
						}
					}
					break;
				case "btnClose":
					{
						BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
						if (m_Callback != null)
						{
							// Declining reports false with zero premium, the same as the back
							// button.
							m_Callback(false, 0);
						}
						
						Close(true);
					}
					break;
				}
			}
		}
		
		
		/// <summary>
		/// Creates a reusable button for this window.
		/// </summary>
		private Tuple<ListBoxChild, Action<Magma.NUI.Proxy.ProxyFactory>> CreateListBoxButton(string _listBoxName, string _name, string _text, string _icon, EResourceType _eResourceType, bool _bIsResourceLabel, bool _isMissing = false)
		{
			// Returns the row template together with a closure that fills the row later. That way
			// the row's proxies are written inside the NUI update that CreateWindowLayout sends.
			ListBoxChild elementButton;
						
			// ResourceLabel rows are filled through NUIHelper; IconLabel rows are filled by the
			// label and icon code in UpdateListBoxButton.
			if (_bIsResourceLabel == true)
			{
				elementButton = new ListBoxChild("ResourceLabel", _name);
			}
			else
			{
				elementButton = new ListBoxChild("IconLabel", _name);
			}
			
			Action<Magma.NUI.Proxy.ProxyFactory> update = (Magma.NUI.Proxy.ProxyFactory factory) =>
			{
				UpdateListBoxButton(factory, _listBoxName, _name, _text, _icon, _eResourceType, _bIsResourceLabel, _isMissing);
			};

			return new Tuple<ListBoxChild, Action<Magma.NUI.Proxy.ProxyFactory>>(elementButton, update);
		}

		private void UpdateListBoxButton(Magma.NUI.Proxy.ProxyFactory _factory, string _listBoxName, string _name, string _text, string _icon, EResourceType _eResourceType, bool _bIsResourceLabel, bool _isMissing = false)
		{
			if (_bIsResourceLabel == true)
			{
				NUIHelper.SetResourceLabelState(_factory, _listBoxName + "." + _name, _eResourceType, _text, _isMissing);
			}
			else
			{
				// Controls are addressed by list name, row name and control name, for example the
				// premium row's label inside lstResources.
				var lblText = _factory.Create<LabelProxy>(_listBoxName + "." + _name + "@lblText");
				lblText.Text = _text;

				if (_isMissing)
				{
					// Premium and progress shortfalls show in CodeRed; any other missing resource
					// uses CodeNoResWithDiamonds.
					if (_eResourceType == EResourceType.Premium || _eResourceType == EResourceType.ProgressResource)
					{
						lblText.TextColor = "CodeRed";
					}
					else
					{
						lblText.TextColor = "CodeNoResWithDiamonds";
					}
				}

				var imgIcon = _factory.Create<BitmapProxy>(_listBoxName + "." + _name + "@imgIcon");
				imgIcon.Texture = _icon;
			}
		}

		/// <summary>
		/// Gets or sets the premium spending limit.
		/// </summary>
		/// <value>The premium spending limit.</value>
		private long PremiumSpendingLimit
		{
			get
			{
				return m_PremiumSpendingLimit;
			}
			set
			{
				m_PremiumSpendingLimit = value;
			}
		}

		private void OnButtonClickedOldVersion(EventProperties _eventProperties)
		{
			switch(_eventProperties.SourceName)
			{
			// Behaves exactly like the btnOk case in OnButtonClicked.
			case "btnOk":
				{
					BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
					Close(true);
					
					if (m_MissingCurrency != null && m_MissingCurrency.Id == EResourceType.Premium)
					{
						UI.OpenMissingCurrencyWindow(
							SyraLin.Localization.Localization.Translate("BuildingLevelUpConfirmationWindowTitleGotoShop"),
							SyraLin.Localization.Localization.TranslateFormat("BuildingLevelUpConfirmationWindowMessageGotoShop", SyraLin.Localization.Localization.DynamicTranslate(MDResourceType.GetDisplayName(EResourceType.Premium))),
							m_MissingCurrency);
						
						m_Callback(false, 0);
					}
					else
					{
						m_Callback(true, PremiumSpendingLimit);
					}
				}
				break;
			case "btnClose":
				{
					BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
					if (m_Callback != null)
					{
						m_Callback(false, 0);
					}
					
					Close(true);
				}
				break;
			}
		}

		/// <summary>
		/// Holder of BuildingCreateConfirmationWindow's cached delegates for VersionManager; nothing is kept in source form.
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
