/*
 * Shows a modal popup that asks the player to confirm paying premium currency to finish a building
 * upgrade. The cost covers the remaining construction time and any missing grind resource, for one
 * building and optionally a second. Open stores the buildings, the missing resources and the
 * callback, and registers back-button and click handling. CreateWindowLayout then prices
 * everything, decides whether the player can afford it, and pushes the texts and two resource
 * lists to the UI in a single update. The spending limits and the shortfall it stores are later
 * read by the click handlers, so the layout must run before any click is handled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Frontend.Data;
using Frontend.DataExtensions;
using Frontend.UI.Util;
using GameState;
using GameStaticData;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SyraLin.Localization;
using SyraLin.Util;

namespace Frontend.UI.Windows.Base
{
	public class BuildingLevelUpConfirmationWindow : Window<BaseUI>, Frontend.UI.Windows.IBtnBackBehaviour
	{
		/// <summary>
		/// Missing resource amounts passed to Open. Only the GrindResource entry is read here.
		/// </summary>
		private MDCollection<EResourceType, MDResourceAmount> m_MissingResources = null;

		private IBuilding m_Building = null;
		private IBuilding m_OtherBuilding = null;
		/// <summary>
		/// Premium amount the confirm callback reports for the main building. It is reset to zero
		/// at the start of each layout and set only when the combined cost is affordable.
		/// </summary>
		private long m_PremiumSpendingLimit = 0;
		private long m_PremiumSpendingLimitOtherBuilding = 0;
		/// <summary>
		/// Non-null only when the combined premium exceeds what the player can spend. It holds the
		/// shortfall and makes confirm open the missing-currency window instead of proceeding.
		/// </summary>
		private MDResourceAmount m_MissingCurrency = null;

		/// <summary>
		/// Called with (confirmed, premium for the main building, premium for the other building);
		/// every cancel path passes (false, 0, 0).
		/// </summary>
		private Action<Boolean, long, long> m_Callback = null;

		public BuildingLevelUpConfirmationWindow(BaseUI _ui)
			: base(_ui, "GUI/ConfirmationWindow.raw.nui", EWindowLayer.Popup2)
		{
		}

		/// <summary>
		/// Registers the popup's layout template with the preload tracker so it can be loaded ahead
		/// of use.
		/// </summary>
		public static new void PreloadElements(PreloadTracker _tracker)
		{
			AddTemplate(_tracker, "GUI/ConfirmationWindow.raw.nui", false);
		}

		public void Open(IBuilding _Building, MDCollection<EResourceType, MDResourceAmount> _missingResources, IBuilding _otherBuilding, Action<bool, long, long> _callback)
		{
			// Registered before the layout is built so that a back press while the popup is open
			// is routed to OnBtnBackPressed.
			Helper.BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);
			EventHandlers[EventType.ControlClicked] = OnButtonClicked;
			
			m_Callback = _callback;
			m_MissingResources = _missingResources;
			m_Building = _Building;
			m_OtherBuilding = _otherBuilding;

			// CreateWindowLayout always returns true, so the popup always opens modally.
			if (CreateWindowLayout())
			{
				OpenModal();
			}
		}

		/// <summary>
		/// Deregisters back handling and detaches the click handler before closing.
		/// </summary>
		public void Close()
		{
			Helper.BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
			EventHandlers[EventType.ControlClicked] = null;
			Close(false);
		}

		private bool CreateWindowLayout()
		{
			// Cleared on every layout so that a shortfall from an earlier opening cannot carry
			// over.
			m_PremiumSpendingLimit = 0;
			m_MissingCurrency = null;
			
			IPlayer player = DataManager.OwnPlayer;
			IBase playerBase = player.GetBase(this.UI.View.CurrentBaseId);
			// Upgrade level used to price the grind resource; it starts from the main building's
			// level.
			int privateBuildingServerLevel = m_Building.UpgradeLevel;
			long premiumRequired = 0;
			long premiumRequiredOtherBuilding = 0;
			long premiumSpendable = DataManager.User.Inventory.GetSpendablePremiumCurrency();

			double resourcesMissing = 0;

			var lstChildrenMissingResources = new List<Tuple<ListBoxChild, Action<ProxyFactory>>>();
			var lstChildrenResourceCosts = new List<Tuple<ListBoxChild, Action<ProxyFactory>>>();

			if (m_Building != null)
			{
				int missingTimeS = playerBase.GetBuildingConstructionTimeLeft(m_Building);

				// With no construction running, the purchase starts the next level, so pricing
				// uses level + 1. For example, idle at level 4 prices at 5, while level 4 under
				// construction stays 4.
				if (!m_Building.IsConstructionRunning)
					privateBuildingServerLevel = privateBuildingServerLevel + 1;

				// The main building's premium is derived from its seconds left; no time row is
				// listed for it.
				premiumRequired = MDTimeExchange.GetConstructionPremiumExchange(missingTimeS);
			}

			if (m_OtherBuilding != null)
			{
				int missingTimeS2 = playerBase.GetBuildingConstructionTimeLeft(m_OtherBuilding);
				// The level is overwritten with the other building's level, so when a second
				// building is given, the grind cost is priced at that building's target level.
				privateBuildingServerLevel = m_OtherBuilding.UpgradeLevel;

				if (!m_OtherBuilding.IsConstructionRunning)
					privateBuildingServerLevel = privateBuildingServerLevel + 1;

				// Only the other building gets a time row, shown as formatted seconds with a clock
				// icon.
				lstChildrenMissingResources.Add(CreateListBoxButton(Name + ".lstResourcesMissing", "Time", missingTimeS2.FormatSeconds(), "IconClock", EResourceType.None, false));

				premiumRequiredOtherBuilding = MDTimeExchange.GetConstructionPremiumExchange(missingTimeS2);
			}

			if (m_MissingResources.GetByKey(EResourceType.GrindResource) != null)
			{
				// Rounded up so that fractional amounts are priced and shown as whole units: 12.3
				// becomes 13.
				resourcesMissing = Math.Ceiling(m_MissingResources.GetByKey(EResourceType.GrindResource).Amount);
				// The grind premium is added to the main building's amount, not to the other
				// building's.
				premiumRequired = premiumRequired + MDMain.Instance.Exchange.GetPremiumCostForResource(EResourceType.GrindResource, resourcesMissing, privateBuildingServerLevel);
				lstChildrenMissingResources.Add(CreateListBoxButton(Name + ".lstResourcesMissing", "Grind", resourcesMissing.Format(Numbers.ERoundingMode.Ceiling), MDResourceType.GetIcon(EResourceType.GrindResource), EResourceType.GrindResource, true, true));
			}

			// Affordability is judged on the combined total. For example, 30 + 20 = 50 against 60
			// spendable stores limits of 30 and 20, while against 40 spendable it records a
			// shortfall of 10.
			if (premiumRequired + premiumRequiredOtherBuilding <= premiumSpendable)
			{
				m_PremiumSpendingLimit = premiumRequired;
				m_PremiumSpendingLimitOtherBuilding = premiumRequiredOtherBuilding;
				lstChildrenResourceCosts.Add(CreateListBoxButton(Name + ".lstResources", "Premium", ((double)(premiumRequired + premiumRequiredOtherBuilding)).Format(Numbers.ERoundingMode.Floor), MDResourceType.GetIcon(EResourceType.Premium), EResourceType.Premium, false));
			}
			else
			{
				m_MissingCurrency = new MDResourceAmount();
				m_MissingCurrency.Id = EResourceType.Premium;
				m_MissingCurrency.Amount = premiumRequired + premiumRequiredOtherBuilding - premiumSpendable;
				// Same premium row as the affordable case, but flagged as missing so it renders in
				// the warning colour.
				lstChildrenResourceCosts.Add(CreateListBoxButton(Name + ".lstResources", "Premium", ((double)(premiumRequired + premiumRequiredOtherBuilding)).Format(Numbers.ERoundingMode.Floor), MDResourceType.GetIcon(EResourceType.Premium), EResourceType.Premium, false, true));
			}

			// Text settings
			string sTitle = Localization.Translate("BuildingLevelUpConfirmationWindowTitle");
			string sText = Localization.Translate("BuildingLevelUpConfirmationWindowMessage");

			if (m_Building != null)
			{
				MDBuilding building = MDMain.Instance.Buildings.FirstOrDefault(el => el.Id == m_Building.MDBuildingId);
				if (building != null)
				{
					// The title carries the premium name. The message carries the grind amount,
					// the grind name, the building's display name and the premium name.
					sTitle = Localization.TranslateFormat("BuildingLevelUpConfirmationWindowTitle", Localization.DynamicTranslate(MDResourceType.GetDisplayName(EResourceType.Premium)));
					sText = Localization.TranslateFormat("BuildingLevelUpConfirmationWindowMessage", resourcesMissing.Format(Numbers.ERoundingMode.Ceiling), Localization.DynamicTranslate(MDResourceType.GetDisplayName(EResourceType.GrindResource)), Localization.DynamicTranslate(building.Visuals.DisplayName), Localization.DynamicTranslate(MDResourceType.GetDisplayName(EResourceType.Premium)));
				}

				if (m_OtherBuilding != null)
				{
					MDBuilding building2 = MDMain.Instance.Buildings.FirstOrDefault(el => el.Id == m_OtherBuilding.MDBuildingId);
					if (building2 != null)
					{
						// A second building found in static data replaces both texts with variants
						// naming both buildings.
						sTitle = Localization.TranslateFormat("BuildingLevelUpConfirmationWindowTitleOtherBuilding", Localization.DynamicTranslate(MDResourceType.GetDisplayName(EResourceType.Premium)));
						sText = Localization.TranslateFormat("BuildingLevelUpConfirmationWindowMessageOtherBuilding", Localization.DynamicTranslate(building2.Visuals.DisplayName), Localization.DynamicTranslate(building.Visuals.DisplayName));
					}
				}
			}
			
			// Everything goes out in one update. Each list's children are assigned first, then
			// each deferred action fills in that child's label and icon proxies by name.
			NuiManager.Instance.SendUpdate(factory =>
			{
				// Text properties
				LabelProxy lblTitle = factory.Create<LabelProxy>(Name + "@lblTitle");
				lblTitle.Text = sTitle;

				LabelProxy lblMessage = factory.Create<LabelProxy>(Name + "@lblMessage");
				lblMessage.Text = sText;

				ListBoxProxy lstResourcesMissing = factory.Create<ListBoxProxy>(Name + ".lstResourcesMissing@");
				lstResourcesMissing.Children = lstChildrenMissingResources.Select(t => t.Item1).ToList();
				foreach (var t in lstChildrenMissingResources)
				{
					t.Item2(factory);
				}

				ListBoxProxy lstResources = factory.Create<ListBoxProxy>(Name + ".lstResources@");
				lstResources.Children = lstChildrenResourceCosts.Select(t => t.Item1).ToList();
				foreach (var t in lstChildrenResourceCosts)
				{
					t.Item2(factory);
				}
			});

			return true;
		}

		/// <summary>
		/// Back behaves like btnClose: it reports a cancel with zeros and closes with true.
		/// </summary>
		void Frontend.UI.Windows.IBtnBackBehaviour.OnBtnBackPressed()
		{
			Helper.BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);

			if (m_Callback != null)
			{
				m_Callback.Invoke(false, 0, 0);
			}

			Close(true);
		}
		
		private void OnButtonClicked(EventProperties _eventProperties)
		{
			// When the old-version flag is set, clicks go to OnButtonClickedOld, which handles the
			// same buttons.
			if (Version.UseOldVersion)
			{
				OnButtonClickedOld(_eventProperties);
				return;
			}

			switch (_eventProperties.SourceName)
			{
				case "btnOk":
				{
					Helper.BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);

					// The popup closes before either follow-up, so the callback or the
					// missing-currency window runs with this popup already gone.
					Close(false);
					// With a shortfall, the shop window opens with the missing amount and the
					// callback reports false with zeros. The break skips the confirming call
					// below.
					if (m_MissingCurrency != null)
					{
						if (m_MissingCurrency.Id == EResourceType.Premium)
						{
							UI.OpenMissingCurrencyWindow(Localization.Translate("BuildingLevelUpConfirmationWindowTitleGotoShop"), Localization.Translate("BuildingLevelUpConfirmationWindowMessageGotoShop"), m_MissingCurrency);
							m_Callback(false, 0, 0);
							break;
						}
					}
					
					// Confirms with the per-building premium limits stored during the layout.
					m_Callback(true, m_PremiumSpendingLimit, m_PremiumSpendingLimitOtherBuilding);
					break;
				}
				case "btnClose":
				{
					Helper.BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);

					if (m_Callback != null)
					{
						m_Callback.Invoke(false, 0, 0);
					}

					Close(true);
					break;
				}

				default:
					break;
			}
		}

		/// <summary>
		/// Pairs a list child, using the "ResourceLabel" or "IconLabel" template chosen by the
		/// flag, with an action that captures the arguments. The action fills the child's proxies
		/// later, inside the window's single SendUpdate.
		/// </summary>
		private Tuple<ListBoxChild, Action<ProxyFactory>> CreateListBoxButton(string _listBoxName, string _name, string _text, string _icon, EResourceType _eResourceType, bool _bIsResourceLabel, bool _isMissing = false)
		{
			var lblResourceNeeded = _bIsResourceLabel ? new ListBoxChild("ResourceLabel", _name) : new ListBoxChild("IconLabel", _name);
			var createAction = new Action<ProxyFactory>(factory =>
			{
				UpdateListBoxButton(factory, _listBoxName, _name, _text, _icon, _eResourceType, _bIsResourceLabel, _isMissing);
			});

			return new Tuple<ListBoxChild, Action<ProxyFactory>>(lblResourceNeeded, createAction);
		}

		/// <summary>
		/// Resource labels are delegated to NUIHelper. Icon labels get their text, an optional
		/// colour and their icon through element names built as list name, dot, child name.
		/// </summary>
		private void UpdateListBoxButton(ProxyFactory _factory, string _listBoxName, string _name, string _text, string _icon, EResourceType _eResourceType, bool _bIsResourceLabel, bool _isMissing = false)
		{
			if (_bIsResourceLabel)
			{
				NUIHelper.SetResourceLabelState(_factory, _listBoxName + "." + _name, _eResourceType, _text, _isMissing);
			}
			else
			{
				LabelProxy lblText = _factory.Create<LabelProxy>(_listBoxName + "." + _name + "@lblText");
				lblText.Text = _text;

				if (_isMissing)
				{
					// Missing premium, progress resource or None (the time row) are coloured
					// CodeRed; any other missing type uses CodeNoResWithDiamonds.
					if (_eResourceType == EResourceType.Premium || _eResourceType == EResourceType.ProgressResource || _eResourceType == EResourceType.None)
						lblText.TextColor = "CodeRed";
					else
						lblText.TextColor = "CodeNoResWithDiamonds";
				}

				BitmapProxy imgIcon = _factory.Create<BitmapProxy>(_listBoxName + "." + _name + "@imgIcon");
				imgIcon.Texture = _icon;
			}
		}

		/// <summary>
		/// Click handler used when Version.UseOldVersion is set. It runs the same confirm and
		/// cancel steps as OnButtonClicked.
		/// </summary>
		private void OnButtonClickedOld(EventProperties _eventProperties)
		{
			switch (_eventProperties.SourceName)
			{
				case "btnOk":
				{
					Helper.BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);

					Close(false);
					if (m_MissingCurrency != null)
					{
						if (m_MissingCurrency.Id == EResourceType.Premium)
						{
							UI.OpenMissingCurrencyWindow(Localization.Translate("BuildingLevelUpConfirmationWindowTitleGotoShop"), Localization.Translate("BuildingLevelUpConfirmationWindowMessageGotoShop"), m_MissingCurrency);
							m_Callback(false, 0, 0);
							break;
						}
					}

					m_Callback(true, m_PremiumSpendingLimit, m_PremiumSpendingLimitOtherBuilding);
					break;
				}
				case "btnClose":
				{
					Helper.BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);

					if (m_Callback != null)
					{
						m_Callback.Invoke(false, 0, 0);
					}

					Close(true);
					break;
				}

				default:
					break;
			}
		}

		/// <summary>
		/// Holder of BuildingLevelUpConfirmationWindow's cached delegates for VersionManager; nothing is kept in source form.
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
