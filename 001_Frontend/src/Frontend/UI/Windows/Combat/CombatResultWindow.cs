/*
 * Shows the end-of-combat result screen and keeps it current while it is open. Open stores the
 * combat controller, wires the input handlers, fills the resource count-up list and its labels,
 * builds the layout from the combat report, and registers with the back-button and achievement
 * controllers; Close clears those handlers, drops the list and undoes the registrations. Each
 * frame after a 700 ms delay the looted resource labels count up over one second. Each UI tick
 * recomputes the restore command points section, and that also refreshes guidance state and the
 * layout. Size-changed events record the screen rectangles that place the looted item tooltip, and
 * Version.UseOldVersion sends sharing, restoring and layout through separate handlers.
 */
using System;
using System.Collections.Generic;
using Frontend.Achievements;
using Frontend.Achievements.StepConditions;
using Frontend.Data;
using Frontend.DataExtensions;
using Frontend.Helper;
using Frontend.MDExtensions;
using Frontend.Sound;
using Frontend.UI.Util;
using Frontend.UI.Windows.Combat;
using Frontend.UI.Windows.Inventory;
using Frontend.UI.Windows.Main;
using Frontend.View;
using GameState;
using GameStaticData;
using SyraLin.Localization;
using SyraLin.Math;
using SyraLin.Sound;
using SyraLin.Util;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using MessengerFrontend;
using SimulationShared;
using SimulationShared.Combat;
using Time = Frontend.UI.Util.Time;

namespace Frontend.UI.Windows.Combat
{
	/// <summary>
	/// Windows that gets opened at the end of a Combat. NUI
	/// </summary>
	public class CombatResultWindow : Window<CombatUI>, IAchievementDataProviderUIWindowOpen, IBtnBackBehaviour
	{

		/// <summary>
		/// One looted resource in the count-up: the final amount to reach and which label
		/// UpdateResourceTicker writes it to.
		/// </summary>
		class ResourceTicker
		{
			/// <summary>
			/// Final amount of the resource. Count-up values are this amount times progress, capped
			/// at the amount.
			/// </summary>
			public long iResourceValue;
			public GameStaticData.EResourceType eResourceType;
		}

		/// <summary>
		/// Screen-space bounds of the whole window, recorded in OnSizeChanged when the event comes
		/// from this window. OnInputDeviceUp measures tooltip offsets from its centre.
		/// </summary>
		private BoundingRect m_Rect;
		/// <summary>
		/// Controller of the finished combat, set in Open before anything reads the report or
		/// simulation through it.
		/// </summary>
		private CombatController m_CombatController;
		/// <summary>
		/// UTC time of the last Open. OnNextFrame measures both the 700 ms delay and the count-up
		/// progress from it.
		/// </summary>
		private DateTime m_TimeWindowOpen;
		/// <summary>
		/// Entries still counting up. Null once the count-up passes progress 1 or after Close, and
		/// OnNextFrame only drives the ticker while it is non-null.
		/// </summary>
		private List<ResourceTicker> m_aResourceTicker;

		/// <summary>
		/// Screen bounds of the consumable reward item, filled from its "InventoryDisplayItem"
		/// size-changed event and used to place the item tooltip.
		/// </summary>
		private BoundingRect m_RectConsumableRewardItem;
		/// <summary>
		/// Screen bounds of the unlocked (auto-consumed) item, filled from its "wndUnlockItem"
		/// size-changed event.
		/// </summary>
		private BoundingRect m_RectUnlockedItem;
		/// <summary>
		/// Static data id of the item looted in this combat, read from the report in
		/// InitResourceTicker. A value of 0 or less means no item was looted, and the tooltip and
		/// rect requests are skipped.
		/// </summary>
		private int m_iLootedItemMDId;

		/// <summary>
		/// True from the moment this window starts a command point production request until its
		/// completion callback runs. CheckRestoreCommandPoints then shows index 2 of the restore
		/// switch instead of the button or the timer.
		/// </summary>
		private bool PendingCommandPointRestore { get; set; }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="_combatUI">The combat UI owning this window.</param>
		public CombatResultWindow(CombatUI _combatUI)
			: base(_combatUI, "GUI/Combat/CombatResultWindow.raw.nui", EWindowLayer.EndOfCombatScreen, "", true)
		{
			// Registered in the constructor rather than in Open, so size changes are recorded
			// before the first opening. Close does not clear it.
			EventHandlers[EventType.SizeChanged] = OnSizeChanged;

			// Keys are appended to Name to address buttons. UpdateButtonForcedEnabledState goes
			// through every key to set the enabled state, and the values name the animated
			// highlight element for each button.
			AchievementHighlightMap = new Dictionary<string, string>()
			{
				{ "@btnShare", "" },
				{ "@btnScout", "btnAniScout" },
				{ "@btnBase", "btnAniBase" },
				{ "@btnRegion", "btnAniRegion" },
				{ "@btnRestoreCommandPoints", "btnAniRestoreCombatPoints" }
			};
		}


		/// <summary>
		/// Preloads the elements that are required to build the NUI elements.
		/// </summary>
		/// <param name="_tracker">Data structure handling the tracking of preloaded elements.</param>
		public static void PreloadElements(PreloadTracker _tracker)
		{
			// Preloads the same template path that the constructor passes to the base window.
			AddTemplate(_tracker, "GUI/Combat/CombatResultWindow.raw.nui");
		}


		/// <summary>
		/// Opens the window and updates the layout
		/// </summary>
		/// <param name="_combatController">Controller of the finished combat.</param>
		public void Open(CombatController _combatController)
		{
			// Opening an already open window does nothing, so handlers, ticker state and the
			// achievement subscription are not set up twice.
			if (IsOpen == true)
			{
				return;
			}

			// Must be stored first: InitResourceTicker, CheckRestoreCommandPoints and UpdateLayout
			// all read the combat through this field.
			m_CombatController = _combatController;

			// Prevent tooltip staying and showing over opening endscreen, when user interrupts clicking/dragging sequence.
			Application.Instance.CloseAnyOpenToolTip();

			// These input handlers are set on every Open and set to null in Close, so a closed
			// window stops reacting to clicks and releases.
			EventHandlers[EventType.ControlClicked] = OnButtonClicked;
			EventHandlers[EventType.TouchEnd] = OnInputDeviceUp;
			EventHandlers[EventType.MouseButtonUp] = OnInputDeviceUp;

			// The start time and the ticker list are set together. InitResourceTicker also resets
			// the visible loot labels to "0" and chooses the looted item display.
			m_TimeWindowOpen = DateTime.UtcNow;
			InitResourceTicker();

			// Clears a pending flag left from an earlier opening before the first restore section
			// update is sent.
			PendingCommandPointRestore = false;
			CheckRestoreCommandPoints();

			// The base Open comes before UpdateLayout because UpdateLayout returns without sending
			// anything unless IsOpen is true.
			Open(false);
			UpdateLayout();

			// Applies guidance or FTUE enabled states to the buttons. Both of its branches call
			// UpdateLayout again.
			UpdateButtonForcedEnabledState();

			BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);

			// The window registers as a data provider before the achievement update, so a "UI
			// window open" step condition can see it. The subscription added afterwards is removed
			// again in Close.
			AchievementController.Instance.CheckQeuedGuideSwap();
			AchievementController.Instance.RegisterDataProvider(this);
			AchievementController.Instance.UpdateCurrentAchievement(false);
			AchievementController.Instance.CurrentAchievementChanged += CurrentAchievementChanged;

			// Play Sounds
			switch (_combatController.CombatReport.SimCombatResult.CombatResult)
			{
				case CombatSimulation.ECombatResult.HQDestroyed:
					Application.Instance.PlaySoundOnce(AudioEvents.ui_jingle_battle_report_success);
					break;

				case CombatSimulation.ECombatResult.AttackerRetreated:
					Application.Instance.PlaySoundOnce(AudioEvents.ui_jingle_battle_report_concede);
					break;

				case CombatSimulation.ECombatResult.AttackerDefeated:
					Application.Instance.PlaySoundOnce(AudioEvents.ui_jingle_battle_report_failure);
					break;
			}

			// Reset the scroll position of the army section, which otherwise keeps the position from last time
			NuiManager.Instance.SendUpdate(delegate(ProxyFactory _factory)
			{
				var scrollGroupProxy = _factory.Create<ScrollGroupProxy>(string.Format("{0}@scrollUnits", Name));
				scrollGroupProxy.ScrollToHome();

				var resourceProxy = _factory.Create<SwitchProxy>(Name + "@swtButton");
				resourceProxy.CurrentIndex = 3;
			});
		}
		
		/// <summary>
		/// Called on window close
		/// </summary>
		public void Close()
		{
			// The deferred condition is set while this window is still registered as a provider
			// and before the base Close runs.
			AchievementController.Instance.SetCurrentAchievementDeferredConditionTrue(MDGuidedAchievement.EDeferredCondition.CombatResultClosed);

			Close(false);

			// The size-changed handler from the constructor stays in place. Only the handlers
			// added in Open are removed here.
			EventHandlers[EventType.ControlClicked] = null;
			EventHandlers[EventType.TouchEnd] = null;
			EventHandlers[EventType.MouseButtonUp] = null;

			// Stops an unfinished count-up. OnNextFrame checks this field for null before it calls
			// UpdateResourceTicker.
			m_aResourceTicker = null;

			// Deregistration mirrors Open. The achievement update after DeregisterDataProvider
			// lets conditions notice that the window is gone.
			BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);

			AchievementController.Instance.DeregisterDataProvider(this);
			AchievementController.Instance.UpdateCurrentAchievement(false);
			AchievementController.Instance.CurrentAchievementChanged -= CurrentAchievementChanged;
		}


		/// <summary>
		/// Is called by the BtnBackController if the back button is pressed
		/// Note: If your window cannot be closed you don't have to register it in at the BtnBackController
		/// </summary>
		void IBtnBackBehaviour.OnBtnBackPressed()
		{
			// Closes first and then picks a view. If the region button is unlocked for the player
			// it goes to the region; otherwise it uses the same choice as btnBase.
			Close();

			if (DataManager.OwnPlayer.HasFTUEComponentUnlocked(EUIUnlockableComponents.BaseGotoRegionButton))
			{
				Application.Instance.SwitchToView(EViewType.Region);
			}
			else
			{
				// A positive IncomingAttackId on the own main base sends the player to spectate
				// that combat. Otherwise the own base view opens.
				var ownBase = DataManager.World.GetBases(DataManager.OwnPlayer.MainBase);
				if (ownBase.IncomingAttackId > 0)
				{
					Application.Instance.SwitchToView(EViewType.Combat, new CombatViewParameter(ECombatMode.Spectate, ownBase.Id, CombatSetup.ETargetType.PlayerBase));
				}
				else
				{
					Application.Instance.SwitchToView(EViewType.Base, new BaseViewParameter(EBaseViewMode.OwnBase, ownBase.Id, CombatSetup.ETargetType.PlayerBase, false));
				}
			}
		}

		/// <summary>
		/// Regular UI update, keeps the restore command points section up to date
		/// </summary>
		public override void OnUIUpdateTick()
		{
			// Runs on every UI tick. CheckRestoreCommandPoints ends by updating the current
			// achievement and calling UpdateButtonForcedEnabledState, which calls UpdateLayout, so
			// the whole layout is sent again on each tick.
			CheckRestoreCommandPoints();
			base.OnUIUpdateTick();
		}

		/// <summary>
		/// Drives the countup of the looted resources once the window has been open for a moment
		/// </summary>
		/// <param name="_deltaTime">Time passed since the last frame.</param>
		public override void OnNextFrame(float _deltaTime)
		{
			// The list is null after Close and after the count-up finishes, so no further label
			// updates are sent.
			if (m_aResourceTicker != null)
			{
				// Progress is (ms open − 700) / 1000, so the count-up starts at 0.7 s and reaches
				// 1 at 1.7 s. For example, at 1200 ms the progress is 0.5, and 20000 looted steel
				// shows 10000.
				var fMillisecondsOpen = (DateTime.UtcNow - m_TimeWindowOpen).TotalMilliseconds;
				if (fMillisecondsOpen >= 700.0)
				{
					UpdateResourceTicker((fMillisecondsOpen - 700.0) / 1000.0);
				}
			}

			base.OnNextFrame(_deltaTime);
		}

		/// <summary>
		/// Called when any of the buttons are pressed
		/// </summary>
		/// <param name="_eventProperties">The properties of the click event.</param>
		private void OnButtonClicked(EventProperties _eventProperties)
		{
			// Clicks are ignored while there is no world data, because every branch below reads
			// DataManager.World or the own player.
			if (DataManager.World == null)
			{
				return;
			}

			// Quick and dirty solution to make the whole window not respond to click events when the window has already been closed. 
			// Ideally we should rewrite the windows in the menu frontend to be event driven instead of polling the touch device data, which is responsible
			// for creating this mess of segfault errors.
			if (_eventProperties.SourceName == "BtnLevelUp")
			{
				OnClickBtnRestoreCommandPoints();
				return;
			}

			// Every other button only acts while the window is fully opened.
			if (WindowState != EWindowState.Opened)
			{
				return;
			}


			switch (_eventProperties.SourceName)
			{
				// Each navigation button closes the window before switching view, which removes
				// the input handlers and the achievement registration.
				case "btnRegion":
					{
						Close();
						Application.Instance.SwitchToView(EViewType.Region);
						break;
					}
				case "btnBase":
					{
						Close();
						// Same choice as the back button's fallback: spectate the own main base
						// when its IncomingAttackId is positive, otherwise open the own base view.
						var ownBase = DataManager.World.GetBases(DataManager.OwnPlayer.MainBase);
						if (ownBase.IncomingAttackId > 0)
						{
							Application.Instance.SwitchToView(EViewType.Combat, new CombatViewParameter(ECombatMode.Spectate, ownBase.Id, CombatSetup.ETargetType.PlayerBase));
						}
						else
						{
							Application.Instance.SwitchToView(EViewType.Base, new BaseViewParameter(EBaseViewMode.OwnBase, ownBase.Id, CombatSetup.ETargetType.PlayerBase, false));
						}
						break;
					}
				case "btnScout":
					{
						Close();
						var app = Application.Instance;
						// The combat view's current base id is looked up both as a player base and
						// as an NPC base. The first match with a positive IncomingAttackId opens
						// spectating with the matching target type; otherwise the scout view opens
						// with the combat view's own base type.
						var baseData = DataManager.World.GetBases(app.CombatView.CurrentBaseId);
						var npcBaseData = DataManager.World.GetNPCBases(app.CombatView.CurrentBaseId);

						if (baseData != null && baseData.IncomingAttackId > 0)
						{
							app.SwitchToView(EViewType.Combat, new CombatViewParameter(ECombatMode.Spectate, baseData.Id, CombatSetup.ETargetType.PlayerBase));
						}
						else if (npcBaseData != null && npcBaseData.IncomingAttackId > 0)
						{
							app.SwitchToView(EViewType.Combat, new CombatViewParameter(ECombatMode.Spectate, npcBaseData.Id, CombatSetup.ETargetType.NPCBase));
						}
						else
						{
							app.SwitchToView(EViewType.Base, new BaseViewParameter(EBaseViewMode.Scout, app.CombatView.CurrentBaseId, app.CombatView.CurrentBaseType, false));
						}
						break;
					}

				case "btnShare":
					{
						// The messenger asks the player for a channel and then calls back with its
						// id. The old version hands that id to OpenChannelSelectionForOldVersion;
						// the current version needs a positive id and a combat controller on the
						// view.
						var messenger = Application.Instance.Messenger;
						messenger.OpenChannelSelection(delegate(long _channelId)
						{
							if (Version.UseOldVersion)
							{
								OpenChannelSelectionForOldVersion(_channelId);
								return;
							}

							if (_channelId > 0 && UI.View.CombatController != null)
							{
								// The first delegate starts the link request, and the second ends
								// it and casts the result to an error code. Only InvalidReportGuid
								// shows an error text; any other code shows nothing.
								DataManager.GameStateCommand(_gsLink =>
								{
									DataManager.GameStateChannel.BeginCreateLinkMessageReport(_channelId, UI.View.CombatController.CombatReportGuid, 1, _gsLink, null);
								}, asynciar =>
								{
									var messageReportResult = (ESimulationErrorCode)DataManager.GameStateChannel.EndCreateLinkMessageReport(asynciar);
									if (messageReportResult == ESimulationErrorCode.InvalidReportGuid)
									{
										// let user know about the error
										Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("SharedLinkErrorReportInvalid"), "CodeRed");
									}
								});
							}
						});

						break;
					}
			}
		}

		/// <summary>
		/// Shares the combat report into the chosen channel (old version)
		/// </summary>
		/// <param name="_channelId">The selected messenger channel.</param>
		private void OpenChannelSelectionForOldVersion(long _channelId)
		{
			// Same link request as the share callback in OnButtonClicked. The only gate is a
			// positive channel id.
			if (_channelId > 0)
			{
				DataManager.GameStateCommand(_gsLink =>
				{
					DataManager.GameStateChannel.BeginCreateLinkMessageReport(_channelId, UI.View.CombatController.CombatReportGuid, 1, _gsLink, null);
				}, asynciar =>
				{
					var messageReportResult = (ESimulationErrorCode)DataManager.GameStateChannel.EndCreateLinkMessageReport(asynciar);
					if (messageReportResult == ESimulationErrorCode.InvalidReportGuid)
					{
						Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("SharedLinkErrorReportInvalid"), "CodeRed");
					}
				});
			}
		}

		/// <summary>
		/// Input device has been released
		/// </summary>
		/// <param name="_eventProperties">The properties of the input event.</param>
		private void OnInputDeviceUp(EventProperties _eventProperties)
		{
			// A tooltip is shown only for releases whose source path lies inside the consumable
			// reward item or the unlock item. Releases anywhere else in the window do nothing.
			var isItemNode = false;

			var consumableOffset = 0f;
			var consumableHeight = 0f;

			if (_eventProperties.SourcePath.Contains(".consumableRewardItem."))
			{
				// The offset is the item's centre X minus the window's centre X, and the height is
				// the item's top Y minus the window's centre Y. For example, a window centred at
				// (400,300) and an item centred at x 520 with its top at 180 give offset 120 and
				// height −120.
				consumableOffset = m_RectConsumableRewardItem.Center.X - m_Rect.Center.X;
				consumableHeight = m_RectConsumableRewardItem.TopLeft.Y - m_Rect.Center.Y;
				isItemNode = true;
			}
			else if (_eventProperties.SourcePath.Contains(".wndUnlockItem."))
			{
				consumableOffset = m_RectUnlockedItem.Center.X - m_Rect.Center.X;
				consumableHeight = m_RectUnlockedItem.TopLeft.Y - m_Rect.Center.Y;
				isItemNode = true;
			}

			if (isItemNode)
			{
				Application.Instance.MainUI.ShowConsumableItemTooltip(m_iLootedItemMDId, consumableOffset, consumableHeight);
			}
		}


		/// <summary>
		/// Called when user clicks the "Restore Command Points" on user interface action
		/// </summary>
		private void OnClickBtnRestoreCommandPoints()
		{
			// The old version adds a refusal while the player has an incoming attack and otherwise
			// follows the same flow.
			if (Version.UseOldVersion)
			{
				OnClickBtnRestoreCommandPointsForOldVersion();
				return;
			}

			var ownPlayer = DataManager.OwnPlayer;
			var ownBase = ownPlayer.GetMainBase();
			// The offense research level feeds both the exchange cost and the production request,
			// so the cost shown matches the cost requested.
			var iLevel = ownBase.GetOffenseResearchLevel();
			var eResourceType = EResourceType.CommandPoints;
			var currentResourceInfo = ownPlayer.GetResourceInfo(eResourceType).Value;
			var fCommandPointMaxStorage = ownPlayer.CommandPointResourceMaxStorage;
			// Restoring goes ahead when the command point Delta is zero or storage is below the
			// maximum. If neither holds, only the refresh at the end runs.
			if (currentResourceInfo.Delta.FloatEqual(0.0) || currentResourceInfo.Storage < fCommandPointMaxStorage)
			{
				// calculate costs and compare them to resources on hand
				var fExchangeAmount = MDMain.Instance.Exchange.GetExchangeAmount(eResourceType, EResourceType.GrindResource, System.Math.Max(0, fCommandPointMaxStorage - currentResourceInfo.Storage), iLevel);
				var costs = new MDResourceAmount { Amount = fExchangeAmount, Id = EResourceType.GrindResource };

				// Used only by the confirmation window. If the player confirms, production starts
				// with the spending limit chosen there, and the completion callback clears the
				// pending flag and refreshes the section.
				Action<bool, long> openPointConfirmationWindow = delegate(bool _bResult, long _fSpendingLimit)
				{
					if (_bResult)
					{
						PendingCommandPointRestore = true;
						DataManager.OwnPlayer.StartResourceProduction(eResourceType, _fSpendingLimit, costs, iLevel, delegate()
						{
							PendingCommandPointRestore = false;
							CheckRestoreCommandPoints();
						});
					}
				};

				// With enough GrindResource, production starts at once with spending limit 0.
				// Without it, the points confirmation window decides.
				if (DataManager.OwnPlayer.HasResources(costs))
				{
					PendingCommandPointRestore = true;
					DataManager.OwnPlayer.StartResourceProduction(eResourceType, 0, costs, iLevel, delegate()
					{
						PendingCommandPointRestore = false;
						CheckRestoreCommandPoints();
					});
				}
				else
				{
					Application.Instance.MainUI.PointsConfirmationWindow.Open(EResourceType.CommandPoints, openPointConfirmationWindow);
				}
			}

			// Refreshes right away, so a request that was just started shows the pending state
			// (index 2) while it is in flight.
			CheckRestoreCommandPoints();
		}

		/// <summary>
		/// Restores the command points (old version), which is not possible while the own base is under attack
		/// </summary>
		private void OnClickBtnRestoreCommandPointsForOldVersion()
		{
			var ownPlayer = DataManager.OwnPlayer;
			var ownBase = ownPlayer.GetMainBase();
			var iLevel = ownBase.GetOffenseResearchLevel();
			var eResourceType = EResourceType.CommandPoints;
			var currentResourceInfo = ownPlayer.GetResourceInfo(eResourceType).Value;
			var fCommandPointMaxStorage = ownPlayer.CommandPointResourceMaxStorage;

			// While the player has an incoming attack, the old version refuses to restore and
			// shows a fading error that includes the translated resource name.
			if (DataManager.OwnPlayer.HasIncomingAttack())
			{
				var sResourceName = Localization.DynamicTranslate(MDResourceType.GetDisplayName(EResourceType.CommandPoints));
				Application.Instance.MainUI.ShowFadingErrorText(Localization.TranslateFormat("PointStartProductionErrorUnderAttack", sResourceName), "CodeRed");
				return;
			}

			// From here on the old version repeats the current flow: cost from the clamped missing
			// amount, direct start when affordable, and the confirmation window otherwise.
			if (currentResourceInfo.Delta.FloatEqual(0.0) || currentResourceInfo.Storage < fCommandPointMaxStorage)
			{
				var fExchangeAmount = MDMain.Instance.Exchange.GetExchangeAmount(eResourceType, EResourceType.GrindResource, System.Math.Max(0, fCommandPointMaxStorage - currentResourceInfo.Storage), iLevel);
				var costs = new MDResourceAmount { Amount = fExchangeAmount, Id = EResourceType.GrindResource };

				Action<bool, long> openPointConfirmationWindow = delegate(bool _bResult, long _fSpendingLimit)
				{
					if (_bResult)
					{
						PendingCommandPointRestore = true;
						DataManager.OwnPlayer.StartResourceProduction(eResourceType, _fSpendingLimit, costs, iLevel, delegate()
						{
							PendingCommandPointRestore = false;
							CheckRestoreCommandPoints();
						});
					}
				};

				if (DataManager.OwnPlayer.HasResources(costs))
				{
					PendingCommandPointRestore = true;
					DataManager.OwnPlayer.StartResourceProduction(eResourceType, 0, costs, iLevel, delegate()
					{
						PendingCommandPointRestore = false;
						CheckRestoreCommandPoints();
					});
				}
				else
				{
					Application.Instance.MainUI.PointsConfirmationWindow.Open(EResourceType.CommandPoints, openPointConfirmationWindow);
				}
			}

			CheckRestoreCommandPoints();
		}

		/// <summary>
		/// Values from the combat are gathered first and captured by the SendUpdate delegate, which
		/// writes all proxies. The old version branch runs inside that delegate as a local function
		/// over the same captured values.
		/// </summary>
		private void UpdateLayout()
		{
			var ownPlayer = DataManager.OwnPlayer;
			// Does nothing before the base window is open or while there is no own player. Open
			// and UpdateButtonForcedEnabledState depend on this guard.
			if (!IsOpen || ownPlayer == null)
			{
				return;
			}

			// The scout button is hidden after an HQDestroyed result and shown for every other
			// result.
			var bShowScoutButton = (m_CombatController.Simulation.CombatResult != CombatSimulation.ECombatResult.HQDestroyed);

			var report = m_CombatController.CombatReport;
			var combatSetup = report.CombatSetup;
			var spentCommandPoints = 0;
			// Spent command points are the CommandPointCost of each destroyed Offense entity,
			// taken from static unit data by id. For example, destroyed units costing 5 and 8 give
			// 13, shown as −13.
			foreach (var entity in m_CombatController.Simulation.SceneManager.DestroyedEntities)
			{
				if (entity.MDUnit.Side == ECombatSide.Offense)
				{
					var mdUnit = MDMain.Instance.Units.GetByKey(entity.MDUnit.Id);
					spentCommandPoints += mdUnit.CommandPointCost;
				}
			}

			short initialCommandPoints = combatSetup.CommandPoints;
			// The larger of the setup maximum and the initial points is used as the divisor, so
			// the storage slider never goes above 100.
			int iMaxCommandPoints = Math.Max(combatSetup.CommandPointsMax, initialCommandPoints);

			// Calculate the report title
			var sTitle = CombatReport.GetCombatReportTitle(report);
			
			NuiManager.Instance.SendUpdate(delegate(ProxyFactory _factory) 
			{
                if (Version.UseOldVersion)
                {
                    UpdateLayoutForOldVersion(_factory);
                    return;
                }

				var swtBackgroundProxy = _factory.Create<SwitchProxy>(string.Format("{0}@swtBackground", Name));
				// Background index 0 is used for an HQDestroyed result and index 1 for anything
				// else, in both layout versions.
				swtBackgroundProxy.CurrentIndex = m_CombatController.Simulation.CombatResult == CombatSimulation.ECombatResult.HQDestroyed ? 0 : 1;

				var lblProxyTitle = _factory.Create<LabelProxy>(string.Format("{0}@lblTitle", Name));
				lblProxyTitle.Text = sTitle;

				var lblTechLevel = _factory.Create<LabelProxy>(string.Format("{0}@lblTechLevel", Name));
				lblTechLevel.Text = report.PlayerTechLevelDefender.ToString();

				var swtShowInfo = _factory.Create<SwitchProxy>(string.Format("{0}@swtShowInfo", Name));

				var swtInfoType = _factory.Create<SwitchProxy>(string.Format("{0}@swtInfoType", Name));
				var swtInfoShowBaseState = _factory.Create<SwitchProxy>(string.Format("{0}@swtInfoShowBaseState", Name));
				var lblBaseStateInfo = _factory.Create<LabelProxy>(string.Format("{0}@icnlblBaseState.lblText", Name));

				var swtInfoShowFuelRod = _factory.Create<SwitchProxy>(string.Format("{0}@swtInfoShowFuelRod", Name));
				var lblFuelRodInfo = _factory.Create<LabelProxy>(string.Format("{0}@lblFuelRodInfo", Name));

				var lblConquerInfo = _factory.Create<LabelProxy>(string.Format("{0}@lblConquerInfo", Name));

				var lblDefenseAcademyInfo = _factory.Create<LabelProxy>(string.Format("{0}@icnlblDefenseAcademy.lblText", Name));
				var swtInfoShowDefenseAcademyState = _factory.Create<SwitchProxy>(string.Format("{0}@swtInfoShowDefenseAcademyState", Name));

				var swtHeaderDefenseBoost = _factory.Create<SwitchProxy>(string.Format("{0}@swtShowHeaderDefenseBoost", Name));
				// The defense boost header is visible only for a positive boost percent, and the
				// header text is that number followed by "%".
				if (m_CombatController.Simulation.Setup.DefenderBoostPercent > 0)
				{
					swtHeaderDefenseBoost.CurrentIndex = 1;
					LabelProxy lblHeader = _factory.Create<LabelProxy>(string.Format("{0}@lblHeaderDefenseBoost", Name));
					lblHeader.Text = string.Format("{0}%", m_CombatController.Simulation.Setup.DefenderBoostPercent);
				}
				else
				{
					swtHeaderDefenseBoost.CurrentIndex = 0;
				}

				var btnShare = _factory.Create<ButtonProxy>(string.Format("{0}@btnShare", Name));
				btnShare.Enabled = ownPlayer.HasFTUEComponentUnlocked(EUIUnlockableComponents.MessengerButton);
				// Defaults for every case: the info panel is shown with the
				// "grpInfoDefBoostFuelRod" group, and the base state, academy and fuel rod rows
				// are hidden. The switch below overrides only what each case needs.
				swtShowInfo.CurrentIndex = 1;
				swtInfoType.SetCurrentIndexByChildName("grpInfoDefBoostFuelRod");
				swtInfoShowBaseState.CurrentIndex = 0;
				swtInfoShowDefenseAcademyState.CurrentIndex = 0;
				swtInfoShowFuelRod.CurrentIndex = 0;

				switch (report.SimCombatResult.CombatResult)
				{
					// When the HQ is destroyed, NPC bases branch on their type. Grind and speedup
					// camps hide the info panel, progress camps show a fuel rod text, and forts
					// and outposts switch to the conquered group only if TargetConquered is set.
					case CombatSimulation.ECombatResult.HQDestroyed:
						switch (report.SimCombatResult.TargetType)
						{
							case CombatSetup.ETargetType.NPCBase:
								var baseType = (ENPCBaseType)report.CombatSetup.NpcBaseType;
								switch (baseType)
								{
									case ENPCBaseType.GrindCamp:
										swtShowInfo.CurrentIndex = 0;
										break;
									case ENPCBaseType.ProgressCamp:
										swtInfoShowFuelRod.CurrentIndex = 1;
										// The fuel rod text is picked in a fixed order: fully
										// plundered, then the TooLow loot reason, then "secured by
										// enemy". A complete plunder wins even when a reason is
										// also set.
										if (report.SimCombatResult.DedicatedResourcePlunderedCompletely)
										{
											lblFuelRodInfo.Text = Localization.TranslateFormat("Fuel rod {0} looted", Numbers.Format(report.SimCombatResult.DedicatedResourcePlundered, Numbers.ERoundingMode.Floor));
										}
										else if(report.SimCombatResult.ProgressLootReason==EProgressLootReason.TooLow){
											lblFuelRodInfo.Text = Localization.TranslateFormat("Fuel rod {0} too weak", Numbers.Format(report.SimCombatResult.DedicatedResourcePlundered, Numbers.ERoundingMode.Floor));
										}else{
											lblFuelRodInfo.Text = Localization.TranslateFormat("Fuel rod secured by enemy");
										}
										break;
									case ENPCBaseType.SpeedupCamp:
										swtShowInfo.CurrentIndex = 0;
										break;
									case ENPCBaseType.Fort:
										if (report.SimCombatResult.TargetConquered)
										{
											swtInfoType.SetCurrentIndexByChildName("grpInfoConquered");
											lblConquerInfo.Text = Localization.TranslateFormat("Fort conquered by {0}", report.SimCombatResult.PlayerNameSource);
										}

										break;

									case ENPCBaseType.Outpost:
										if (report.SimCombatResult.TargetConquered)
										{
											swtInfoType.SetCurrentIndexByChildName("grpInfoConquered");
											lblConquerInfo.Text = Localization.TranslateFormat("Outpost conquered by {0}", report.SimCombatResult.PlayerNameSource);
										}

										break;
								}
								break;
							case CombatSetup.ETargetType.PlayerBase:
								swtInfoShowBaseState.CurrentIndex = 1;
								// A player base whose HQ was destroyed shows only the relocated
								// text, without a health percent or academy row.
								lblBaseStateInfo.Text = Localization.TranslateFormat("PlayerBase relocated");
								break;
						}
						break;

					// Every result other than HQDestroyed shows the target health percent for
					// forts, outposts and player bases, together with the defense academy row.
					default:
						switch (report.SimCombatResult.TargetType)
						{
							case CombatSetup.ETargetType.NPCBase:
								var eType = (ENPCBaseType)report.CombatSetup.NpcBaseType;
								switch (eType)
								{
									case ENPCBaseType.Fort:
										swtInfoShowBaseState.CurrentIndex = 1;
										lblBaseStateInfo.Text = Localization.TranslateFormat("Fort after combat {0}", report.SimCombatResult.BaseHealthPercentTarget);
										swtInfoShowDefenseAcademyState.CurrentIndex = 1;
										break;

									case ENPCBaseType.GrindCamp:
										swtShowInfo.CurrentIndex = 0;
										break;

									case ENPCBaseType.Outpost:
										swtInfoShowBaseState.CurrentIndex = 1;
										lblBaseStateInfo.Text = Localization.TranslateFormat("Outpost after combat {0}", report.SimCombatResult.BaseHealthPercentTarget);
										swtInfoShowDefenseAcademyState.CurrentIndex = 1;
										break;

									case ENPCBaseType.ProgressCamp:
										// For a progress camp that was not destroyed, "secured by
										// enemy" appears only when the camp's health is not
										// exactly 100.
										if (report.SimCombatResult.BaseHealthPercentTarget != 100)
										{
											lblFuelRodInfo.Text = Localization.TranslateFormat("Fuel rod secured by enemy");
											swtInfoShowFuelRod.CurrentIndex = 1;
										}
										break;

									case ENPCBaseType.SpeedupCamp:
										swtShowInfo.CurrentIndex = 0;
										break;
								}
								break;

							case CombatSetup.ETargetType.PlayerBase:
								swtInfoShowBaseState.CurrentIndex = 1;
								lblBaseStateInfo.Text = Localization.TranslateFormat("PlayerBase after combat {0}", report.SimCombatResult.BaseHealthPercentTarget);
								swtInfoShowDefenseAcademyState.CurrentIndex = 1;
								break;
						}
						break;
				}

				// 255 selects the "No DefAcademy" text, 0 or less selects "destroyed", and any
				// other value selects "survived". All three show the instant repair percent.
				if (m_CombatController.AfterCombatDefenseAcademyHealthPercent != 255)
				{
					if (m_CombatController.AfterCombatDefenseAcademyHealthPercent <= 0)
					{
						lblDefenseAcademyInfo.Text = Localization.TranslateFormat("DefAcademy destroyed, inst rep {0}", m_CombatController.AfterCombatInstantRepairPercent);
					}
					else
					{
						lblDefenseAcademyInfo.Text = Localization.TranslateFormat("DefAcademy survived, inst rep {0}", m_CombatController.AfterCombatInstantRepairPercent);
					}
				}
				else
				{
					lblDefenseAcademyInfo.Text = Localization.TranslateFormat("No DefAcademy, inst rep {0}", m_CombatController.AfterCombatInstantRepairPercent);
				}

				var swtScoutButton = _factory.Create<SwitchProxy>(string.Format("{0}@swtScoutButton", Name));
				swtScoutButton.CurrentIndex = bShowScoutButton ? 1 : 0;
				
				//Base commandPoints = current points - spent + used by current item
				var commandPoints = initialCommandPoints + UI.View.GetItemUsedAmount(EResourceType.CommandPoints) - spentCommandPoints;
				var sldPoints = _factory.Create<SliderProxy>(string.Format("{0}@sldPoints", Name));
				sldPoints.Value = Math.Min(commandPoints * 100 / iMaxCommandPoints, 100);
				var sldStorage = _factory.Create<SliderProxy>(string.Format("{0}@sldStorage", Name));
				sldStorage.Value = Math.Min(initialCommandPoints * 100 / iMaxCommandPoints, 100);
				var lblPoints = _factory.Create<LabelProxy>(string.Format("{0}@lblPoints", Name));
				lblPoints.Text = Numbers.Format(commandPoints, Numbers.ERoundingMode.Floor);
				var lblCommandPointAmount = _factory.Create<LabelProxy>(string.Format("{0}@lblCommandPointAmount", Name));
				// The spent amount is negated for display, so 13 spent shows as −13.
				lblCommandPointAmount.Text = Numbers.Format(spentCommandPoints * -1);

				var swtRewards = _factory.Create<SwitchProxy>(string.Format("{0}@swtRewards", Name));
				// The rewards section is shown (index 1) for any looted item, any attacker
				// resource reward or any looted progress resource. Otherwise it is hidden only
				// when the defender is a player, the target is not a progress camp, or the target
				// was attacked before, so a first attack on a progress camp with no loot still
				// shows it.
				if (m_CombatController.CombatReport.SimCombatResult.IdMDItemLoot > 0)
				{
					swtRewards.CurrentIndex = 1;
				}
				else
				if (m_CombatController.Simulation.AttackerResourceRewards == null || m_CombatController.Simulation.AttackerResourceRewards.Count == 0)
				{
					if (m_CombatController.AfterCombatLootedProgressResource == 0)
					{
						var bNotWin = m_CombatController.DefenderPlayerId > 0 || m_CombatController.Simulation.Setup.NpcBaseType != (int)ENPCBaseType.ProgressCamp || m_CombatController.HasBeenAttackedBefore;
						swtRewards.CurrentIndex = bNotWin ? 0 : 1;
					}
					else
					{
						swtRewards.CurrentIndex = 1;
					}
				}
				else
				{
					swtRewards.CurrentIndex = 1;
				}
				
				var commandPointInfo = DataManager.OwnPlayer.GetResourceInfo(EResourceType.CommandPoints);
				// The restore arrow logic counts points as missing when the current value at the
				// server step is below max storage. Missing resource info counts as not missing.
				var bRebuildArmyVisible = commandPointInfo.HasValue && commandPointInfo.Value.GetValue(DataManager.GetCurrentServerStep()) < DataManager.OwnPlayer.CommandPointResourceMaxStorage;
				UpdateAchievementArrows(_factory, bRebuildArmyVisible);
			});

			// Layout of the window for the old version, without the command points used by items
			void UpdateLayoutForOldVersion(ProxyFactory _factory)
			{
				// The old version layout writes the same proxies as the current branch. Grind and
				// speedup camps share a case, and the type and result checks are flattened into
				// if/else.
				var swtBackground = _factory.Create<SwitchProxy>(string.Format("{0}@swtBackground", Name));
				swtBackground.CurrentIndex = m_CombatController.Simulation.CombatResult == CombatSimulation.ECombatResult.HQDestroyed ? 0 : 1;

				var lblTitle = _factory.Create<LabelProxy>(string.Format("{0}@lblTitle", Name));
				lblTitle.Text = sTitle;

				var lblTechLevelDefender = _factory.Create<LabelProxy>(string.Format("{0}@lblTechLevel", Name));
				lblTechLevelDefender.Text = report.PlayerTechLevelDefender.ToString();

				var swtInfoVisible = _factory.Create<SwitchProxy>(string.Format("{0}@swtShowInfo", Name));
				var swtInfoKind = _factory.Create<SwitchProxy>(string.Format("{0}@swtInfoType", Name));
				var swtBaseStateVisible = _factory.Create<SwitchProxy>(string.Format("{0}@swtInfoShowBaseState", Name));
				var lblBaseState = _factory.Create<LabelProxy>(string.Format("{0}@icnlblBaseState.lblText", Name));
				var swtFuelRodVisible = _factory.Create<SwitchProxy>(string.Format("{0}@swtInfoShowFuelRod", Name));
				var lblFuelRod = _factory.Create<LabelProxy>(string.Format("{0}@lblFuelRodInfo", Name));
				var lblConquer = _factory.Create<LabelProxy>(string.Format("{0}@lblConquerInfo", Name));
				var lblDefenseAcademy = _factory.Create<LabelProxy>(string.Format("{0}@icnlblDefenseAcademy.lblText", Name));
				var swtDefenseAcademyVisible = _factory.Create<SwitchProxy>(string.Format("{0}@swtInfoShowDefenseAcademyState", Name));

				var swtDefenseBoost = _factory.Create<SwitchProxy>(string.Format("{0}@swtShowHeaderDefenseBoost", Name));
				if (m_CombatController.Simulation.Setup.DefenderBoostPercent > 0)
				{
					swtDefenseBoost.CurrentIndex = 1;
					var lblDefenseBoost = _factory.Create<LabelProxy>(string.Format("{0}@lblHeaderDefenseBoost", Name));
					lblDefenseBoost.Text = string.Format("{0}%", m_CombatController.Simulation.Setup.DefenderBoostPercent);
				}
				else
				{
					swtDefenseBoost.CurrentIndex = 0;
				}

				var btnShareReport = _factory.Create<ButtonProxy>(string.Format("{0}@btnShare", Name));
				btnShareReport.Enabled = ownPlayer.HasFTUEComponentUnlocked(EUIUnlockableComponents.MessengerButton);
				swtInfoVisible.CurrentIndex = 1;
				swtInfoKind.SetCurrentIndexByChildName("grpInfoDefBoostFuelRod");
				swtBaseStateVisible.CurrentIndex = 0;
				swtDefenseAcademyVisible.CurrentIndex = 0;
				swtFuelRodVisible.CurrentIndex = 0;

				var result = report.SimCombatResult;
				if (result.CombatResult == CombatSimulation.ECombatResult.HQDestroyed)
				{
					if (result.TargetType == CombatSetup.ETargetType.NPCBase)
					{
						switch ((ENPCBaseType)report.CombatSetup.NpcBaseType)
						{
							case ENPCBaseType.GrindCamp:
							case ENPCBaseType.SpeedupCamp:
								swtInfoVisible.CurrentIndex = 0;
								break;

							case ENPCBaseType.ProgressCamp:
								swtFuelRodVisible.CurrentIndex = 1;
								if (result.DedicatedResourcePlunderedCompletely)
								{
									lblFuelRod.Text = Localization.TranslateFormat("Fuel rod {0} looted", Numbers.Format(result.DedicatedResourcePlundered, Numbers.ERoundingMode.Floor));
								}
								else if (result.ProgressLootReason == EProgressLootReason.TooLow)
								{
									lblFuelRod.Text = Localization.TranslateFormat("Fuel rod {0} too weak", Numbers.Format(result.DedicatedResourcePlundered, Numbers.ERoundingMode.Floor));
								}
								else
								{
									lblFuelRod.Text = Localization.TranslateFormat("Fuel rod secured by enemy");
								}
								break;

							case ENPCBaseType.Fort:
								if (result.TargetConquered)
								{
									swtInfoKind.SetCurrentIndexByChildName("grpInfoConquered");
									lblConquer.Text = Localization.TranslateFormat("Fort conquered by {0}", result.PlayerNameSource);
								}
								break;

							case ENPCBaseType.Outpost:
								if (result.TargetConquered)
								{
									swtInfoKind.SetCurrentIndexByChildName("grpInfoConquered");
									lblConquer.Text = Localization.TranslateFormat("Outpost conquered by {0}", result.PlayerNameSource);
								}
								break;
						}
					}
					else if (result.TargetType == CombatSetup.ETargetType.PlayerBase)
					{
						swtBaseStateVisible.CurrentIndex = 1;
						lblBaseState.Text = Localization.TranslateFormat("PlayerBase relocated");
					}
				}
				else if (result.TargetType == CombatSetup.ETargetType.NPCBase)
				{
					switch ((ENPCBaseType)report.CombatSetup.NpcBaseType)
					{
						case ENPCBaseType.Fort:
							swtBaseStateVisible.CurrentIndex = 1;
							lblBaseState.Text = Localization.TranslateFormat("Fort after combat {0}", result.BaseHealthPercentTarget);
							swtDefenseAcademyVisible.CurrentIndex = 1;
							break;

						case ENPCBaseType.Outpost:
							swtBaseStateVisible.CurrentIndex = 1;
							lblBaseState.Text = Localization.TranslateFormat("Outpost after combat {0}", result.BaseHealthPercentTarget);
							swtDefenseAcademyVisible.CurrentIndex = 1;
							break;

						case ENPCBaseType.GrindCamp:
						case ENPCBaseType.SpeedupCamp:
							swtInfoVisible.CurrentIndex = 0;
							break;

						case ENPCBaseType.ProgressCamp:
							if (result.BaseHealthPercentTarget != 100)
							{
								lblFuelRod.Text = Localization.TranslateFormat("Fuel rod secured by enemy");
								swtFuelRodVisible.CurrentIndex = 1;
							}
							break;
					}
				}
				else if (result.TargetType == CombatSetup.ETargetType.PlayerBase)
				{
					swtBaseStateVisible.CurrentIndex = 1;
					lblBaseState.Text = Localization.TranslateFormat("PlayerBase after combat {0}", result.BaseHealthPercentTarget);
					swtDefenseAcademyVisible.CurrentIndex = 1;
				}

				if (m_CombatController.AfterCombatDefenseAcademyHealthPercent == 255)
				{
					lblDefenseAcademy.Text = Localization.TranslateFormat("No DefAcademy, inst rep {0}", m_CombatController.AfterCombatInstantRepairPercent);
				}
				else if (m_CombatController.AfterCombatDefenseAcademyHealthPercent <= 0)
				{
					lblDefenseAcademy.Text = Localization.TranslateFormat("DefAcademy destroyed, inst rep {0}", m_CombatController.AfterCombatInstantRepairPercent);
				}
				else
				{
					lblDefenseAcademy.Text = Localization.TranslateFormat("DefAcademy survived, inst rep {0}", m_CombatController.AfterCombatInstantRepairPercent);
				}

				var swtScout = _factory.Create<SwitchProxy>(string.Format("{0}@swtScoutButton", Name));
				swtScout.CurrentIndex = bShowScoutButton ? 1 : 0;

				// Remaining command points = initial points - spent
				var iRemainingCommandPoints = initialCommandPoints - spentCommandPoints;
				var sldRemainingPoints = _factory.Create<SliderProxy>(string.Format("{0}@sldPoints", Name));
				sldRemainingPoints.Value = Math.Min(iRemainingCommandPoints * 100 / iMaxCommandPoints, 100);
				var sldInitialPoints = _factory.Create<SliderProxy>(string.Format("{0}@sldStorage", Name));
				sldInitialPoints.Value = Math.Min(initialCommandPoints * 100 / iMaxCommandPoints, 100);
				var lblRemainingPoints = _factory.Create<LabelProxy>(string.Format("{0}@lblPoints", Name));
				lblRemainingPoints.Text = Numbers.Format(iRemainingCommandPoints, Numbers.ERoundingMode.Floor);
				var lblSpentPoints = _factory.Create<LabelProxy>(string.Format("{0}@lblCommandPointAmount", Name));
				lblSpentPoints.Text = Numbers.Format(spentCommandPoints * -1);

				var swtRewardsVisible = _factory.Create<SwitchProxy>(string.Format("{0}@swtRewards", Name));
				var resourceRewards = m_CombatController.Simulation.AttackerResourceRewards;
				// The same decision as the nested rewards branches in the current version, written
				// as one condition: the section is hidden only when every loot source is empty and
				// the defender/camp/attacked-before test holds.
				var bNoRewards = m_CombatController.CombatReport.SimCombatResult.IdMDItemLoot <= 0
					&& (resourceRewards == null || resourceRewards.Count == 0)
					&& m_CombatController.AfterCombatLootedProgressResource == 0
					&& (m_CombatController.DefenderPlayerId > 0 || m_CombatController.Simulation.Setup.NpcBaseType != (int)ENPCBaseType.ProgressCamp || m_CombatController.HasBeenAttackedBefore);
				swtRewardsVisible.CurrentIndex = bNoRewards ? 0 : 1;

				var ownCommandPointInfo = DataManager.OwnPlayer.GetResourceInfo(EResourceType.CommandPoints);
				var bCommandPointsMissing = ownCommandPointInfo.HasValue && ownCommandPointInfo.Value.GetValue(DataManager.GetCurrentServerStep()) < DataManager.OwnPlayer.CommandPointResourceMaxStorage;
				UpdateAchievementArrows(_factory, bCommandPointsMissing);
			}
		}

		/// <summary>
		/// Init countup ticker of the resources in letter window
		/// </summary>
		private void InitResourceTicker()
		{
			// Builds the list in the order steel, oil, progression, adding only amounts above
			// zero. The same amounts decide the initial label and visibility updates below.
			m_aResourceTicker = new List<ResourceTicker>();
			var resourceRewards = m_CombatController.Simulation.AttackerResourceRewards;

			var iAmountSteel = 0L;
			if (resourceRewards != null)
			{
				// TryGetValue leaves the amount at 0 for a missing key, so a resource that is
				// absent is treated like no loot.
				resourceRewards.TryGetValue(EResourceType.GrindResource, out iAmountSteel);
			}
			if (iAmountSteel > 0)
			{
				m_aResourceTicker.Add(new ResourceTicker() { iResourceValue = iAmountSteel, eResourceType = GameStaticData.EResourceType.GrindResource });
			}

			var iAmountOil = 0L;
			if (resourceRewards != null)
			{
				resourceRewards.TryGetValue(EResourceType.SpeedupResource, out iAmountOil);
			}
			if (iAmountOil > 0)
			{
				m_aResourceTicker.Add(new ResourceTicker() { iResourceValue = iAmountOil, eResourceType = GameStaticData.EResourceType.SpeedupResource });
			}

			// Looted progress resource comes from the controller, not from the reward dictionary,
			// and is cast to long to match the ticker field.
			var iAmountProgression = (long)m_CombatController.AfterCombatLootedProgressResource;
			if (iAmountProgression > 0)
			{
				m_aResourceTicker.Add(new ResourceTicker() { iResourceValue = iAmountProgression, eResourceType = GameStaticData.EResourceType.ProgressResource });
			}

			NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
			{
				// Each loot row uses index 0 with its label reset to "0" when there is an amount,
				// and index 1 when there is none.
				var swtSteelLoot = factory.Create<SwitchProxy>(string.Format("{0}@swtSteelLootVisibility", Name));
				if (iAmountSteel > 0)
				{
					var lblSteel = factory.Create<LabelProxy>(string.Format("{0}@icnlblSteel.lblText", Name));
					lblSteel.Text = "0";
					swtSteelLoot.CurrentIndex = 0;
				}
				else
				{
					swtSteelLoot.CurrentIndex = 1;
				}

				var swtOilLootProxy = factory.Create<SwitchProxy>(string.Format("{0}@swtOilLootVisibility", Name));
				if (iAmountOil > 0)
				{
					var lblOil = factory.Create<LabelProxy>(string.Format("{0}@icnlblOil.lblText", Name));
					lblOil.Text = "0";
					swtOilLootProxy.CurrentIndex = 0;
				}
				else
				{
					swtOilLootProxy.CurrentIndex = 1;
				}

				var swtFuelRodProxy = factory.Create<SwitchProxy>(string.Format("{0}@swtFuelRodLootVisibility", Name));
				// The fuel rod row uses index 1 when the target was attacked before. Otherwise, a
				// positive amount starts power at "0" with a count of "1"; a player defender or a
				// non-progress camp uses index 1; and the remaining case shows "None" with a count
				// of "0".
				if (m_CombatController.HasBeenAttackedBefore)
				{
					swtFuelRodProxy.CurrentIndex = 1;
				}
				else
				{
					LabelProxy LblPowerProxy = factory.Create<LabelProxy>(string.Format("{0}@lblFuelRodPower", Name));
					LabelProxy lblFuelRodProxy = factory.Create<LabelProxy>(string.Format("{0}@icnlblProgression.lblText", Name));
					if (iAmountProgression > 0)
					{
						LblPowerProxy.Text = "0";
						lblFuelRodProxy.Text = "1";
						swtFuelRodProxy.CurrentIndex = 0;
					}
					else
						if (m_CombatController.DefenderPlayerId > 0 || m_CombatController.Simulation.Setup.NpcBaseType != (int)ENPCBaseType.ProgressCamp)
						{
							swtFuelRodProxy.CurrentIndex = 1;
						}
						else
						{
							LblPowerProxy.Text = Localization.Translate("None");
							lblFuelRodProxy.Text = "0";
							swtFuelRodProxy.CurrentIndex = 0;
						}
				}
				//Item loot
				var swtLootedItem = factory.Create<SwitchProxy>(string.Format("{0}@swtLootedItem", Name));
				// The looted item id is stored here and read later by the tooltip, the end of the
				// count-up and UpdateLootedItemRect.
				m_iLootedItemMDId = m_CombatController.CombatReport.SimCombatResult.IdMDItemLoot;
				if (m_iLootedItemMDId > 0)
				{
					var mdItem = MDMain.Instance.Items.GetById(m_iLootedItemMDId);
					// Auto-consume items show the unlock group with their icon. Other items are
					// laid out as an inventory item under ".consumableRewardItem", which is the
					// path OnInputDeviceUp looks for.
					if (mdItem.IsCategoryAutoConsume)
					{
						swtLootedItem.SetCurrentIndexByChildName("grpUnlockItem");
						var bmpUnlockImage = factory.Create<BitmapProxy>(Name + "@bmpUnlockImage");
						bmpUnlockImage.Texture = mdItem.GetIconReference();
					}
					else
					{
						swtLootedItem.SetCurrentIndexByChildName("grpConsumableItem");
						InventoryDisplayItem.UpdateLayout(factory, Name + ".consumableRewardItem", m_iLootedItemMDId);
					}

					//here for the first time we use SendSizeChangedEvent up and we need to call the UpdateLootedItemRect
					//but we need to ensure that this nui has been rendered before, else the event for size changed arrives too
					//late
					UpdateLootedItemRect();
				}
				else
				{
					// With no looted item the empty group is shown and no rectangle is requested.
					swtLootedItem.SetCurrentIndexByChildName("grpEmpty");
				}
			});
		}

		/// <summary>
		/// Called for every tick of resource countup
		/// </summary>
		/// <param name="fProgress">Percentage of duration passed till ticker stops</param>
		private void UpdateResourceTicker(double fProgress)
		{
			// The count is read before SendUpdate, while the entries are read inside the delegate.
			// Each label gets min(total, total × progress) truncated to long; for example, 3333 at
			// progress 0.5 shows 1666.
			var iSizeResourceTicker = m_aResourceTicker.Count;
			NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
			{
				for (var index = 0; index < iSizeResourceTicker; index++)
				{
					var resource = m_aResourceTicker[index];
					var value = (long)Math.Min(resource.iResourceValue, resource.iResourceValue * fProgress);
					switch (resource.eResourceType)
					{
						case EResourceType.GrindResource:
							{
								var LblSteelGainedProxy = factory.Create<LabelProxy>(string.Format("{0}@icnlblSteel.lblText", Name));
								LblSteelGainedProxy.Text = Numbers.Format(value, Numbers.ERoundingMode.Floor);
								break;
							}

						case EResourceType.SpeedupResource:
							{
								var LblOilGainedProxy = factory.Create<LabelProxy>(string.Format("{0}@icnlblOil.lblText", Name));
								LblOilGainedProxy.Text = Numbers.Format(value, Numbers.ERoundingMode.Floor);
								break;
							}

						case EResourceType.ProgressResource:
							{
								var lblFuelRodGainedProxy = factory.Create<LabelProxy>(string.Format("{0}@lblFuelRodPower", Name));
								lblFuelRodGainedProxy.Text = Numbers.Format(value, Numbers.ERoundingMode.Floor);
								break;
							}
					}
				}
			});

			// The list is dropped only once progress is above 1. Because of that, one last update
			// with every value capped at its total is always sent before the count-up stops.
			if (fProgress > 1)
			{
				m_aResourceTicker = null;
				// we need to wait till countup animation has finished
				if (m_iLootedItemMDId > 0)
				{
					UpdateLootedItemRect();
				}
			}
		}

		/// <summary>
		/// Requests a size changed event of the looted item window, so the rectangle used for its tooltip gets updated
		/// </summary>
		private void UpdateLootedItemRect()
		{
			// The window path depends on the item category: "@wndUnlockItem" for auto-consume
			// items, "@InventoryDisplayItem" for others. It stays empty when there is no item, and
			// then nothing is sent.
			var sWndPath = string.Empty;
			if (m_iLootedItemMDId > 0)
			{
				var mdItem = MDMain.Instance.Items.GetById(m_iLootedItemMDId);
				sWndPath = mdItem.IsCategoryAutoConsume ? "@wndUnlockItem" : "@InventoryDisplayItem";
			}

			if (!string.IsNullOrEmpty(sWndPath))
			{
				NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
				{
					// SendSizeChangedEvent makes the item window report its size. The event
					// arrives in OnSizeChanged under the matching source name.
					var WndProxy = factory.Create<WindowProxy>(Name + sWndPath);
					WndProxy.SendSizeChangedEvent();
				});
			}
		}

		/// <summary>
		/// Window size has changed
		/// </summary>
		private void OnSizeChanged(EventProperties _eventProperties)
		{
			// adding check for source name is very important!
			// if we register the handler to all these windows then we get resource leaks.
			if (_eventProperties.SourceName == Name)
			{
				// The local bounding rect is mapped to screen space through the node-to-screen
				// matrix, so all three stored rects share one coordinate space for the tooltip
				// offsets.
				var data = (WindowSizeEventData)_eventProperties.Data;
				m_Rect = Matrix3x2.TransformRect(data.NodeToScreenMatrix, data.BoundingRectLocal);
				return;
			}

			//here we handle the CommonItem Size event, which we need to ensure from being called twice
			if (_eventProperties.SourceName == "InventoryDisplayItem")
			{
				var data = (WindowSizeEventData)_eventProperties.Data;
				// Stores the consumable item's screen rect. OnInputDeviceUp uses it for releases
				// inside ".consumableRewardItem.".
				m_RectConsumableRewardItem = Matrix3x2.TransformRect(data.NodeToScreenMatrix, data.BoundingRectLocal);
				return;
			}

			if (_eventProperties.SourceName == "wndUnlockItem")
			{
				// Stores the unlock item's screen rect. OnInputDeviceUp uses it for releases
				// inside ".wndUnlockItem.".
				var data = (WindowSizeEventData)_eventProperties.Data;
				m_RectUnlockedItem = Matrix3x2.TransformRect(data.NodeToScreenMatrix, data.BoundingRectLocal);
				return;
			}
		}

		/// <summary> Update and enable/disable controls under achievement guidance.</summary>
		private void UpdateButtonForcedEnabledState()
		{
			// Refreshes IsUnderGuideForceClick and the forced click paths before the branch below
			// reads them.
			TrySetForceClickMode();

			if (IsUnderGuideForceClick)
			{
				// Under forced guidance the layout is refreshed first, and then the guided enabled
				// state is applied through TrySetAchievementForceClickEnabledState.
				UpdateLayout();
				TrySetAchievementForceClickEnabledState(false);
			}
			else
			{
				// Buttons without guidance should be generally disabled
				foreach (var kvp in AchievementHighlightMap)
				{
					// One update per map entry. The share and region buttons follow their FTUE
					// unlocks, and clicking them while disabled shows the "not unlocked" error.
					// Every other mapped button is enabled.
					NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
					{
						var button = factory.Create<ButtonProxy>(Name + kvp.Key);

						if (kvp.Key.Contains("btnShare"))
						{
							var enabled = DataManager.OwnPlayer.HasFTUEComponentUnlocked(EUIUnlockableComponents.MessengerButton);
							button.Enabled = enabled;
							if (!enabled && !IsUnderGuideForceClick)
							{
								EventHandlers[EventType.ControlDisabledClicked] = OnControlDisabledClickFTUE;
							}
						}
						else if (kvp.Key.Contains("btnRegion"))
						{
							var enabled = DataManager.OwnPlayer.HasFTUEComponentUnlocked(EUIUnlockableComponents.BaseGotoRegionButton);
							button.Enabled = enabled;
							if (!enabled && !IsUnderGuideForceClick)
							{
								EventHandlers[EventType.ControlDisabledClicked] = OnControlDisabledClickFTUE;
							}
						}
						else
						{
							button.Enabled = true;
						}

						// Deactivate the arrows for all (optional) highlighted buttons.
						var arrowPath = "CombatResultWindow.grpButtons.btnAniRegion@aniTutorialButton" + ".swtArrowVisible";
						var arrowVisibleProxy = factory.Create<SwitchProxy>(arrowPath);
						arrowVisibleProxy.CurrentIndex = 0;
					});
				}

				UpdateLayout();
			}

			// Runs after either branch, so the region button's enabled state always ends up
			// matching its FTUE unlock, even under guidance.
			NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
			{
				var bRegionUnlocked = DataManager.OwnPlayer.HasFTUEComponentUnlocked(EUIUnlockableComponents.BaseGotoRegionButton);
				var btnRegion = factory.Create<ButtonProxy>(Name + "@btnRegion");
				btnRegion.Enabled = bRegionUnlocked;
				if (!bRegionUnlocked && !IsUnderGuideForceClick)
				{
					EventHandlers[EventType.ControlDisabledClicked] = OnControlDisabledClickFTUE;
				}
			});
		}

		/// <summary> Try to get achievement states and activate them. </summary>
		private void TrySetForceClickMode()
		{
			// The achievement controller fills m_aAchievementForceClickPaths through the out
			// parameter. Under guidance, clicks on disabled controls show the "follow the guide"
			// message; the FTUE handler is only installed when guidance is off.
			IsUnderGuideForceClick = AchievementController.Instance.IsUnderForceClick(this, out m_aAchievementForceClickPaths);
			if (IsUnderGuideForceClick)
			{
				EventHandlers[EventType.ControlDisabledClicked] = OnControlDisabledClickForcedGuidance;
			}
		}

		/// <summary> Called when the user clicks on a disabled nui element. Used to show an information message.</summary>
		/// <param name="_eventProperties">The event properties.</param>
		private void OnControlDisabledClickForcedGuidance(EventProperties _eventProperties)
		{
			// Checked again at click time, because guidance can end while this handler is still
			// installed.
			if (IsUnderGuideForceClick)
			{
				Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("FTUEErrorFollowGuide"), "CodeRed");
			}
		}

		/// <summary> Called when the user clicks on a disabled nui element. Used to show an information message.</summary>
		/// <param name="_eventProperties">The event properties.</param>
		private void OnControlDisabledClickFTUE(EventProperties _eventProperties)
		{
			// Shown for share or region clicks while the FTUE component is still locked.
			Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("FTUEErrorNotUnlocked"), "CodeRed");
		}

		/// <summary> A Current Achievement has changed.</summary>
		private void CurrentAchievementChanged()
		{
			// With CheatHideGuideHighlights set, achievement changes leave the buttons as they
			// are.
			if (AchievementController.Instance.CheatHideGuideHighlights)
			{
				return;
			}

			// Applies the new achievement's guidance to the buttons, and that also refreshes the
			// layout.
			UpdateButtonForcedEnabledState();
		}

		/// <summary>
		/// Checks if the player can restore his command points. Will update the window, if neccessary.
		/// </summary>
		private void CheckRestoreCommandPoints()
		{
			// No separate handling of the old version needed here.
			var ownPlayer = DataManager.OwnPlayer;
			// Without an own player nothing is computed and nothing is sent.
			if (ownPlayer == null)
			{
				return;
			}

			// The current value is evaluated at the current server step, while Storage and Delta
			// come from the stored resource info.
			var currentResourceInfo = ownPlayer.GetResourceInfo(EResourceType.CommandPoints).Value;
			var commandPoints = currentResourceInfo.GetValue(DataManager.GetCurrentServerStep());

			// The button is shown when storage is below the maximum. The timer is shown only when
			// the button is not shown, Delta is positive, and the current value is still below
			// storage.
			bool bShowRestoreCommandPointsButton = currentResourceInfo.Storage < ownPlayer.CommandPointResourceMaxStorage;
			bool bShowRestoreCommandPointsTimer = !bShowRestoreCommandPointsButton && currentResourceInfo.Delta > 0 && commandPoints < currentResourceInfo.Storage;

			NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
			{
				var showRestorePointInfoIndex = 0;
				var showRestoreCommandPointsIndex = 0;
				// Priority order: pending request (index 2), refill timer (index 3), restore
				// button (index 1), and otherwise restore index 0 with the info background at
				// index 1.
				if (PendingCommandPointRestore)
				{
					showRestoreCommandPointsIndex = 2;
				}
				else if (bShowRestoreCommandPointsTimer)
				{
					showRestoreCommandPointsIndex = 3;
					// Predicts the server step at which the value reaches storage. The difference
					// to the current step is turned into seconds and then into a time label.
					var predictedStepFull = currentResourceInfo.PredictResourceAvailabilityStep(DataManager.GetCurrentServerStep(), currentResourceInfo.Storage);
					var proxyRestoreCommandPointsTime = factory.Create<LabelProxy>(string.Format("{0}@lblRestoreCommandPointsTime", Name));
					proxyRestoreCommandPointsTime.Text = Time.FormatSeconds(DataManager.GetSecondsForSteps(predictedStepFull - DataManager.GetCurrentServerStep()), false, true);
				}
				else if (bShowRestoreCommandPointsButton)
				{
					showRestoreCommandPointsIndex = 1;
					// Uses the same cost formula as the restore click: the clamped missing amount
					// is exchanged into GrindResource at the offense research level. It is shown
					// rounded up and coloured by whether the player holds that much GrindResource.
					var fCommandPointsToRestore = MDMain.Instance.Exchange.GetExchangeAmount(EResourceType.CommandPoints, EResourceType.GrindResource, Math.Max(0, ownPlayer.CommandPointResourceMaxStorage - currentResourceInfo.Storage), ownPlayer.GetMainBase().GetOffenseResearchLevel());
					var proxyCommandPointsCostsLabel = factory.Create<LabelProxy>(string.Format("{0}@btnRestoreCommandPoints.lblText", Name));
					proxyCommandPointsCostsLabel.Text = Numbers.Format(fCommandPointsToRestore, Numbers.ERoundingMode.Ceiling);
					proxyCommandPointsCostsLabel.Color = ownPlayer.HasResources(EResourceType.GrindResource, (float)fCommandPointsToRestore) ? "CodeWhite" : "CodeNoResWithDiamonds";
				}
				else
				{
					showRestorePointInfoIndex = 1;
				}

				var swtRightLossesBackground = factory.Create<SwitchProxy>(string.Format("{0}@swtRightLossesBackground", Name));
				swtRightLossesBackground.CurrentIndex = showRestorePointInfoIndex;

				var swtShowRestoreCommandPoints = factory.Create<SwitchProxy>(string.Format("{0}@swtShowRestoreCommandPoints", Name));
				swtShowRestoreCommandPoints.CurrentIndex = showRestoreCommandPointsIndex;
			});

			// Ends with the achievement update and the button state refresh. Because of that, each
			// call, including the one on every UI tick, also sends the layout again.
			AchievementController.Instance.UpdateCurrentAchievement(false);
			UpdateButtonForcedEnabledState();
		}

		/// <summary>
		/// Only acts while the current achievement has combat result screen guidance. With missing
		/// command points, the arrow and animation move to the restore button and the fully
		/// qualified highlights are hidden; without missing points the reverse happens. With no
		/// such guidance, only the restore arrow is hidden.
		/// </summary>
		private void UpdateAchievementArrows(ProxyFactory _factory, bool _bRebuildArmyVisible)
		{
			if (AchievementController.Instance.CurrentActiveAchievement != null && AchievementController.Instance.CurrentActiveAchievement.MDGAvm.CombatResultScreenGuidance)
			{
				if (_bRebuildArmyVisible)
				{
					var swtArrowVisible = _factory.Create<SwitchProxy>(string.Format("{0}@btnAniRestoreCombatPoints.swtArrowVisible", Name));
					swtArrowVisible.CurrentIndex = 1;

					var aniTutorialButton = _factory.Create<AnimationProxy>(string.Format("{0}@btnAniRestoreCombatPoints.aniTutorialButton", Name));
					// Starts the restore button's custom animation track, while the loop below
					// stops the animation on each fully qualified highlight.
					aniTutorialButton.CurrentState = new AnimationProxy.State { StartTrack = EAnimationTrack.None, NextTrack = EAnimationTrack.Custom0Begin };

					// The arrow highlighting is independent for each possible highlighting on this screen.
					foreach (var currentAchievementHighlight in AchievementController.Instance.GetCurrentUIHighlights())
					{
						if (currentAchievementHighlight.UIElement == MDGuidedAchievementHighlightUIElement.EUIElement.FullQualifiedNUIElement)
						{
							aniTutorialButton = _factory.Create<AnimationProxy>(currentAchievementHighlight.NUIPath);
							aniTutorialButton.CurrentState = new AnimationProxy.State { StartTrack = EAnimationTrack.Custom0Begin, NextTrack = EAnimationTrack.None };

							var lastChar = currentAchievementHighlight.NUIPath[currentAchievementHighlight.NUIPath.Length - 1];
							string connectionChar = lastChar == '.' || lastChar == '@' ? "" : ".";
							var swtArrowVisiblePath = currentAchievementHighlight.NUIPath + connectionChar + "swtArrowVisible";
							swtArrowVisible = _factory.Create<SwitchProxy>(swtArrowVisiblePath);
							swtArrowVisible.CurrentIndex = 0;
						}
					}
				}
				else
				{
					// With no command points missing, the restore arrow is hidden and its
					// animation stopped, and the arrows and animations of the other highlights are
					// turned on.
					var swtArrowVisible = _factory.Create<SwitchProxy>(string.Format("{0}@btnAniRestoreCombatPoints.swtArrowVisible", Name));
					swtArrowVisible.CurrentIndex = 0;

					var aniTutorialButton = _factory.Create<AnimationProxy>(string.Format("{0}@btnAniRestoreCombatPoints.aniTutorialButton", Name));
					aniTutorialButton.CurrentState = new AnimationProxy.State { StartTrack = EAnimationTrack.Custom0Begin, NextTrack = EAnimationTrack.None };
					
					foreach (var currentAchievementHighlight in AchievementController.Instance.GetCurrentUIHighlights())
					{
						if (currentAchievementHighlight.UIElement == MDGuidedAchievementHighlightUIElement.EUIElement.FullQualifiedNUIElement)
						{
							var lastChar = currentAchievementHighlight.NUIPath[currentAchievementHighlight.NUIPath.Length - 1];
							string connectionChar = lastChar == '.' || lastChar == '@' ? "" : ".";
							var swtArrowVisiblePath = currentAchievementHighlight.NUIPath + connectionChar + "swtArrowVisible";
							swtArrowVisible = _factory.Create<SwitchProxy>(swtArrowVisiblePath);
							swtArrowVisible.CurrentIndex = 1;

							aniTutorialButton = _factory.Create<AnimationProxy>(currentAchievementHighlight.NUIPath);
							aniTutorialButton.CurrentState = new AnimationProxy.State { StartTrack = EAnimationTrack.None, NextTrack = EAnimationTrack.Custom0Begin };
						}
					}
				}
			}
			else
			{
				// Without combat result screen guidance, only the restore arrow is hidden. Other
				// highlight arrows keep their state.
				var swtArrowVisible = _factory.Create<SwitchProxy>(string.Format("{0}@btnAniRestoreCombatPoints.swtArrowVisible", Name));
				swtArrowVisible.CurrentIndex = 0;
			}
		}

		/// <summary>
		/// Reports this window as the combat result window to "UI window open" achievement step
		/// conditions while it is registered as a data provider.
		/// </summary>
		MDGuidedAchievementStepConditionUIWindowOpen IAchievementDataProviderUIWindowOpen.GetUIWindowOpen()
		{
			return new MDGuidedAchievementStepConditionUIWindowOpen { UIWindow = MDGuidedAchievementStepConditionUIWindowOpen.EUIWindow.CombatResultWindow };
		}

		/// <summary>
		/// No static state: nothing to clear on a version change.
		/// </summary>
		internal static void VersionChangeReset()
		{
		}
	}
}
