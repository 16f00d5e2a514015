/*
 * Runs the popup where the player picks one of four fuel rod slots of their main base and burns
 * it, optionally with a double charge. The slot widgets are FuelRodSlotItem objects keyed by
 * display position 0 to 3. UpdateSortIndices fills them from the base's four slot powers, sorted
 * highest first, and records which real slot each one shows; each item pushes its own label and
 * switch changes through NuiManager. Open must fetch the main base before CheckInitialized builds
 * the items once, then selects position 0 and runs Update followed by UpdateUI, and base changes,
 * clicks and confirmations repeat that pair. Burning sends a game state command with the real slot
 * id and the double charge flag, first offering to finish the power plant's BuildStartStep work or
 * a burn still running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Frontend.Achievements;
using Frontend.Achievements.StepConditions;
using Frontend.Data;
using Frontend.DataExtensions;
using Frontend.Helper;
using Frontend.MDExtensions;
using Frontend.UI.Util;
using Frontend.UI.Windows.Main;
using Frontend.View;
using GameState;
using GameStaticData;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SyraLin.Config;
using SyraLin.Localization;
using SyraLin.Math;
using SyraLin.Network;
using SyraLin.Util;
using SimulationShared;
using Time = Frontend.UI.Util.Time;

namespace Frontend.UI.Windows.Base
{
	public class UseFuelRodMenuWindow : Window<BaseUI>, IAchievementDataProviderUIWindowOpen, IBtnBackBehaviour
	{
		/// <summary>
		/// Visual state of one slot widget. Each value other than None maps to a child of the
		/// slot's swtState switch; None is only the starting value, so the first real assignment
		/// always counts as a change.
		/// </summary>
		private enum EFuelRodSlotState
		{
			None,
			FullSelected,
			FullUnselected,
			Empty,
			Locked
		}

		/// <summary>
		/// One slot widget at a fixed display position. Its setters compare against the cached
		/// value and only queue a NUI update on change, so repeated refreshes with the same data
		/// cost nothing.
		/// </summary>
		private class FuelRodSlotItem
		{
			private EFuelRodSlotState m_eState;

			private string m_sLayoutPath;

			private bool m_bSelected;

			private bool m_bActive;

			/// <summary>
			/// Starts at -1 so the first real value, including 0, differs and triggers a redraw.
			/// </summary>
			private long m_iTimeRemainingSeconds = -1L;

			/// <summary>
			/// Starts at -1 so that assigning a power of 0 on the first refresh still runs the
			/// setter and its UpdateState.
			/// </summary>
			private int m_iPowerValue = -1;

			private bool m_bEnabled = true;

			public int LayoutId { get; set; }

			/// <summary>
			/// Index of the base's real slot (0 to 3) whose rod this widget shows; it is reassigned
			/// on every sort and can differ from LayoutId.
			/// </summary>
			public short FuelRodSlotId { get; set; }

			/// <summary>
			/// Write-only: the level is not stored, it only fills the locked group's text.
			/// </summary>
			public int UnlockLevel
			{
				set
				{
					NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
					{
						LabelProxy labelProxy = factory.Create<LabelProxy>($"{m_sLayoutPath}.grpContent.swtState.grpLocked.lblUnlockedAtPowerplantLvl");
						labelProxy.Text = Localization.TranslateFormat("UnlockedAtNuclearPowerPlantLevelX", value);
					});
				}
			}

			public EFuelRodSlotState State
			{
				get
				{
					return m_eState;
				}
				// Changing only the field without the switch update would leave the widget showing
				// the old group; None has no child name, so setting it skips the UI call.
				set
				{
					if (m_eState != value)
					{
						m_eState = value;
						string sSwitchIndexName = "";
						switch (m_eState)
						{
						case EFuelRodSlotState.FullSelected:
							sSwitchIndexName = "grpFullSelected";
							break;
						case EFuelRodSlotState.FullUnselected:
							sSwitchIndexName = "grpFullUnselected";
							break;
						case EFuelRodSlotState.Empty:
							sSwitchIndexName = "grpEmpty";
							break;
						case EFuelRodSlotState.Locked:
							sSwitchIndexName = "grpLocked";
							break;
						}
						if (!string.IsNullOrEmpty(sSwitchIndexName))
						{
							NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
							{
								SwitchProxy switchProxy = factory.Create<SwitchProxy>($"{m_sLayoutPath}.grpContent.swtState");
								switchProxy.SetCurrentIndexByChildName(sSwitchIndexName);
							});
						}
					}
				}
			}

			public bool Selected
			{
				// Index 1 of swtSelection is the selected look. UpdateState then moves a full slot
				// between FullSelected and FullUnselected to match.
				set
				{
					if (m_bSelected != value)
					{
						m_bSelected = value;
						NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
						{
							SwitchProxy switchProxy = factory.Create<SwitchProxy>($"{m_sLayoutPath}.swtSelection");
							switchProxy.CurrentIndex = (m_bSelected ? 1 : 0);
						});
						UpdateState();
					}
				}
			}

			public int PowerValue
			{
				get
				{
					return m_iPowerValue;
				}
				// A positive power makes the slot full; 0 makes it Empty unless it is Locked,
				// through UpdateState.
				set
				{
					if (m_iPowerValue != value)
					{
						m_iPowerValue = value;
						NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
						{
							LabelProxy labelProxy = factory.Create<LabelProxy>($"{m_sLayoutPath}.lblPowerValue");
							labelProxy.Text = Numbers.Format(m_iPowerValue);
						});
						UpdateState();
					}
				}
			}

			public long TimeRemainingSeconds
			{
				// Progress is the remaining share of the configured burn time. For example, with
				// 3600 configured seconds and 900 left, fProgress is 0.25, so the finished bevel
				// gets weight 0.75 and the no-progress group 0.25. A config value of 0 keeps
				// progress at 0.
				set
				{
					if (m_iTimeRemainingSeconds != value)
					{
						m_iTimeRemainingSeconds = value;
						float fProgress = 0f;
						int playerBaseFuelRodUseSeconds = DataManager.World.WorldConfig.PlayerBaseFuelRodUseSeconds;
						if (playerBaseFuelRodUseSeconds > 0)
						{
							fProgress = (float)m_iTimeRemainingSeconds / (float)playerBaseFuelRodUseSeconds;
						}
						NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
						{
							LabelProxy labelProxy = factory.Create<LabelProxy>($"{m_sLayoutPath}.lblBurnTime");
							// The second argument is true once at least a minute remains.
							labelProxy.Text = Time.FormatSeconds(m_iTimeRemainingSeconds, m_iTimeRemainingSeconds > 59);
							BevelProxy bevelProxy = factory.Create<BevelProxy>($"{m_sLayoutPath}.bevFinishedBurnProgress");
							bevelProxy.GridWeight = 1f - fProgress;
							GroupProxy groupProxy = factory.Create<GroupProxy>($"{m_sLayoutPath}.grpNoProgress");
							groupProxy.GridWeight = fProgress;
						});
					}
				}
			}

			/// <summary>
			/// A burning slot shows switch index 1 and the burn time caption; otherwise it shows
			/// its contents caption.
			/// </summary>
			public bool Active
			{
				set
				{
					if (m_bActive != value)
					{
						m_bActive = value;
						NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
						{
							SwitchProxy switchProxy = factory.Create<SwitchProxy>(m_sLayoutPath + ".swtBurningState");
							switchProxy.CurrentIndex = (m_bActive ? 1 : 0);
							LabelProxy labelProxy = factory.Create<LabelProxy>(m_sLayoutPath + ".lblDescription");
							labelProxy.Text = (m_bActive ? Localization.Translate("Burning time") : Localization.Translate("Contains"));
						});
					}
				}
			}

			public FuelRodSlotItem(int _iId, UseFuelRodMenuWindow _parent)
			{
				LayoutId = _iId;
				// Widget names follow the pattern btnSlot0 to btnSlot3 under the window, matching
				// the display position.
				m_sLayoutPath = $"{_parent.Name}@btnSlot{LayoutId}";
			}

			/// <summary>
			/// Locked is never replaced by Empty here, so only an explicit State assignment can
			/// unlock an empty slot. A positive power, however, overrides Locked.
			/// </summary>
			private void UpdateState()
			{
				if (m_iPowerValue > 0)
				{
					State = (m_bSelected ? EFuelRodSlotState.FullSelected : EFuelRodSlotState.FullUnselected);
				}
				else if (State != EFuelRodSlotState.Locked)
				{
					State = EFuelRodSlotState.Empty;
				}
			}
		}

		/// <summary>
		/// Order matters: GetBurnCurrentlySelectedFuelRodStatus checks in the order of these values
		/// and returns the first failure.
		/// </summary>
		private enum EBurnSelectedFuelRodStatus
		{
			Ok,
			NoFuelRodSelected,
			InsufficientFuelRodAmount,
			InsufficientCoolantResource,
			SelectedFuelRodIsEmpty
		}

		private IBase m_Base;

		/// <summary>
		/// Keyed by display position 0 to 3. It is null until CheckInitialized has run.
		/// </summary>
		private Dictionary<int, FuelRodSlotItem> m_LookupFuelRodSlotItem;

		private FuelRodSlotItem m_SelectedFuelRodSlotItem;

		/// <summary>
		/// Window bounds in screen space, set by OnSizeChanged and used to place tooltips relative
		/// to the window center.
		/// </summary>
		private BoundingRect m_Rect;

		/// <summary>
		/// Number of slots the current power plant level allows. At -1 every display position
		/// counts as locked.
		/// </summary>
		private int m_iNumUnlockedSlots = -1;

		private bool m_bInitialized;

		private bool m_bUseDoubleCharge;

		/// <summary>
		/// First power plant level that adds double charges, found in CheckInitialized.
		/// </summary>
		private int m_iFirstDoubleChargeUnlockLevel = -1;

		private FuelRodSlotItem SelectedFuelRodSlotItem
		{
			get
			{
				return m_SelectedFuelRodSlotItem;
			}
			// Clears every item before marking the new one, so at most one widget looks selected.
			// Null leaves none selected.
			set
			{
				foreach (FuelRodSlotItem value2 in m_LookupFuelRodSlotItem.Values)
				{
					value2.Selected = false;
				}
				if (value != null)
				{
					value.Selected = true;
				}
				m_SelectedFuelRodSlotItem = value;
			}
		}

		private bool UseDoubleCharge
		{
			get
			{
				return m_bUseDoubleCharge;
			}
			// Each assignment redraws the whole panel through UpdateUI, even when the value is
			// unchanged.
			set
			{
				m_bUseDoubleCharge = value;
				UpdateUI();
			}
		}

		private bool DoubleChargeCheckboxVisible
		{
			set
			{
				NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
				{
					SwitchProxy switchProxy = factory.Create<SwitchProxy>($"{Name}@swtToggleDoubleCharge");
					// Index 0 of swtToggleDoubleCharge shows the checkbox and index 1 hides it.
					switchProxy.CurrentIndex = ((!value) ? 1 : 0);
				});
			}
		}

		public UseFuelRodMenuWindow(BaseUI _baseUI)
			: base(_baseUI, "GUI/Base/UseFuelRodMenuWindow.raw.nui", EWindowLayer.Popup1)
		{
			// Only the size handler lives for the whole window lifetime, so m_Rect stays current
			// while closed; the input handlers are attached in Open.
			base.EventHandlers[EventType.SizeChanged] = OnSizeChanged;
		}

		public static void PreloadElements(PreloadTracker _tracker)
		{
			Window<BaseUI>.AddTemplate(_tracker, "GUI/Base/UseFuelRodMenuWindow.raw.nui");
		}

		public void Open()
		{
			BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);
			// CheckInitialized reads m_Base, so the base must be fetched first.
			m_Base = DataManager.World.GetBases(DataManager.OwnPlayer.MainBase);
			CheckInitialized();
			if (m_Base != null)
			{
				m_Base.OnChange += OnBaseChange;
				// Position 0 holds the highest-powered slot after sorting, so opening always
				// starts on the fullest rod.
				SelectedFuelRodSlotItem = m_LookupFuelRodSlotItem[0];
				UseDoubleCharge = false;
				// Update must run before UpdateUI so the slot states and real slot ids are current
				// when the panel reads them.
				Update();
				UpdateUI();
				base.Open(false);
				AchievementController.Instance.RegisterDataProvider(this);
				AchievementController.Instance.UpdateCurrentAchievement();
			}
			// The input handlers are attached on every Open and cleared in Close, so clicks are
			// only handled while the window is in use.
			base.EventHandlers[EventType.ControlClicked] = OnControlClicked;
			base.EventHandlers[EventType.ChoiceChanged] = OnChoiceChanged;
			base.EventHandlers[EventType.ButtonDisabledPressed] = OnButtonDisabledPressed;
			base.EventHandlers[EventType.TouchEnd] = OnInputDeviceUp;
			base.EventHandlers[EventType.MouseButtonUp] = OnInputDeviceUp;
		}

		public void Close()
		{
			BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
			if (m_Base != null)
			{
				// Unsubscribing stops OnBaseChange from redrawing a closed window.
				m_Base.OnChange -= OnBaseChange;
			}
			base.Close(true);
			AchievementController.Instance.DeregisterDataProvider(this);
			AchievementController.Instance.UpdateCurrentAchievement();
			base.EventHandlers[EventType.ControlClicked] = null;
			base.EventHandlers[EventType.ChoiceChanged] = null;
			base.EventHandlers[EventType.ButtonDisabledPressed] = null;
			base.EventHandlers[EventType.TouchEnd] = null;
			base.EventHandlers[EventType.MouseButtonUp] = null;
		}

		MDGuidedAchievementStepConditionUIWindowOpen IAchievementDataProviderUIWindowOpen.GetUIWindowOpen()
		{
			MDGuidedAchievementStepConditionUIWindowOpen result = new MDGuidedAchievementStepConditionUIWindowOpen
			{
				UIWindow = MDGuidedAchievementStepConditionUIWindowOpen.EUIWindow.UseFuelRodMenuWindow
			};
			return result;
		}

		void IBtnBackBehaviour.OnBtnBackPressed()
		{
			Close();
		}

		/// <summary>
		/// _iSlot is the base's real slot index (FuelRodSlotId), not the display position.
		/// </summary>
		private void UseFuelRod(short _iSlot)
		{
			DataManager.GameStateCommand(delegate(AsyncCallback a)
			{
				DataManager.GameStateChannel.BeginUseFuelRod(_iSlot, m_bUseDoubleCharge, a, null);
			}, delegate(IAsyncResult a)
			{
				ESimulationErrorCode eSimulationErrorCode = (ESimulationErrorCode)DataManager.GameStateChannel.EndUseFuelRod(a);
				// Only on success does the window close; a failure is just logged and the popup
				// stays open.
				if (eSimulationErrorCode == ESimulationErrorCode.Success)
				{
					AchievementController.Instance.UpdateCurrentAchievement();
					if (DataManager.OwnPlayer.CheckRateMyAppTrigger())
					{
						string sClientConfigPrefix = DataManager.UniqueWorldPlayerKey;
						// A stored rated build above 0 means the player rated before, so the "new
						// version" wording is used instead.
						int value = ConfigManager.GetValue<int>("ratemyapp", sClientConfigPrefix + "_ratedversion", 0);
						string title = Localization.Translate("RateMyAppWindow_Title");
						string message = Localization.Translate("RateMyAppWindow_Message");
						if (value > 0)
						{
							title = Localization.Translate("RateMyAppWindowNewVersion_Title");
							message = Localization.Translate("RateMyAppWindowNewVersion_Message");
						}
						Application.Instance.MainUI.OpenRateMyAppWindow(title, message, delegate(bool rated)
						{
							if (rated)
							{
								int build = Version.Build;
								// Storing the current build marks it as rated for this world and
								// player key.
								ConfigManager.SetValue("clientConfig", "ratemyapp", sClientConfigPrefix + "_ratedversion", build);
							}
						});
					}
					Close();
				}
				else
				{
					LogManager.LogFormat("UseFuelRod failed: {0}", eSimulationErrorCode);
				}
			});
		}

		private void UseFuelRodFinishConfirmed(Action<ESimulationErrorCode> _callback)
		{
			// The premium cost is computed at confirmation time from the remaining burn seconds
			// and handed to the base as the spend amount.
			long speedUpCostForRemainingTime = GetSpeedUpCostForRemainingTime();
			m_Base.UseFuelRodFinish(speedUpCostForRemainingTime, _callback);
		}

		/// <summary>
		/// Refreshes the unlocked slot count from the power plant's current level data, then
		/// re-sorts the widgets. If the level has no slots-max aspect, the previous count is kept.
		/// </summary>
		private void Update()
		{
			IBuilding nuclearPowerPlantBuilding = m_Base.GetNuclearPowerPlantBuilding();
			MDBuilding mdBuilding = MDMain.Instance.Buildings.GetById(nuclearPowerPlantBuilding.MDBuildingId);
			MDBuildingLevelData levelData = mdBuilding.LevelInformation.GetById(nuclearPowerPlantBuilding.UpgradeLevel);
			MDAspect slotsMax = levelData.Aspects.GetByKey(EAspectType.FuelRodSlotsMax);
			if (slotsMax != null)
			{
				m_iNumUnlockedSlots = (int)slotsMax.Value;
			}
			UpdateSortIndices();
		}

		/// <summary>
		/// Fills display positions from the base's slots sorted by power, highest first. LINQ
		/// orderby is stable, so equal powers keep slot order.
		/// </summary>
		private void UpdateSortIndices()
		{
			if (m_Base != null)
			{
				List<int> slotPowers = new List<int>
				{
					m_Base.FuelRodSlot0,
					m_Base.FuelRodSlot1,
					m_Base.FuelRodSlot2,
					m_Base.FuelRodSlot3
				};
				// Each pair is (power, real slot index). For example, powers [0, 50, 20, 0] sort
				// to (50,1), (20,2), (0,0), (0,3).
				List<KeyValuePair<int, int>> sortedSlots = (from x in slotPowers.Select((int x, int i) => new KeyValuePair<int, int>(x, i))
					orderby x.Key descending
					select x).ToList();
				for (int i = 0; i < sortedSlots.Count; i++)
				{
					KeyValuePair<int, int> keyValuePair = sortedSlots[i];
					short slotId = (short)keyValuePair.Value;
					int key = keyValuePair.Key;
					FuelRodSlotItem fuelRodSlotItem = m_LookupFuelRodSlotItem[i];
					fuelRodSlotItem.PowerValue = key;
					fuelRodSlotItem.FuelRodSlotId = slotId;
					// With 3 unlocked slots, only position 3 locks (3 < 4). Continuing that
					// example, position 2 gets power 0 and becomes Empty.
					if (m_iNumUnlockedSlots < i + 1)
					{
						fuelRodSlotItem.State = EFuelRodSlotState.Locked;
					}
					else if (key == 0)
					{
						fuelRodSlotItem.State = EFuelRodSlotState.Empty;
					}
				}
			}
			if (SelectedFuelRodSlotItem == null)
			{
				return;
			}
			int layoutId = SelectedFuelRodSlotItem.LayoutId;
			// Position 0 is the fallback and is kept even when empty. Any other selection that
			// became empty or locked after a re-sort falls back to position 0.
			if (layoutId != 0)
			{
				EFuelRodSlotState state = SelectedFuelRodSlotItem.State;
				if (state == EFuelRodSlotState.Empty || state == EFuelRodSlotState.Locked)
				{
					SelectedFuelRodSlotItem = m_LookupFuelRodSlotItem[0];
				}
			}
		}

		/// <summary>
		/// Builds the info panel in one of two modes. If the selected slot is the one burning, it
		/// shows the power after burning and whether a double charge is in use, and hides the
		/// checkbox and cost area. Otherwise it shows what burning would gain, with the burn button
		/// and costs. All texts and switch names are worked out first, then sent in one NUI update.
		/// </summary>
		private void UpdateUI()
		{
			string sSwtDoubleChargeChildName = "grpEmpty";
			string sSwtInfoChildName = "grpEmpty";
			string sSwtBottomChildName = "grpEmpty";
			string sLblBurnThis = "";
			string sUseADoubleChargeLeft = "";
			string sUseADoubleChargeRight = "";
			int iDisplayAmountPower = 0;
			int iDoubleChargesAvailable = GetCalculatedDoubleChargesAvailable();
			bool bShowDoubleChargeAmountBubble = true;
			bool bShowChargeAmount = true;
			bool bShowDoubleChargeHighlight = false;
			if (HasDoubleChargesBeenUnlocked())
			{
				sSwtDoubleChargeChildName = "grpUseDoubleCharge";
			}
			if (SelectedFuelRodSlotItem != null)
			{
				// FuelRodActiveSlot is a real slot index, so it is compared with FuelRodSlotId
				// rather than the display position.
				if (m_Base.FuelRodActiveSlot == SelectedFuelRodSlotItem.FuelRodSlotId)
				{
					sSwtInfoChildName = "grpPowerafterburning";
					sLblBurnThis = Localization.Translate("AmountOfPowerAfterBurning:");
					iDisplayAmountPower = SelectedFuelRodSlotItem.PowerValue;
					if (m_Base.FuelRodUseDoubleCharge)
					{
						sUseADoubleChargeLeft = Localization.TranslateFormat("1 of X Double Charges", m_Base.FuelRodDoubleChargeLeftCount);
						// A double-charged burn shows twice the rod power, for example 120 becomes
						// 240.
						iDisplayAmountPower *= 2;
						bShowDoubleChargeHighlight = true;
					}
					else
					{
						sUseADoubleChargeLeft = Localization.Translate("No Double Charge");
					}
					sUseADoubleChargeRight = Localization.Translate("in use.");
					DoubleChargeCheckboxVisible = false;
					bShowDoubleChargeAmountBubble = false;
				}
				else
				{
					sSwtInfoChildName = "grpBurntogain";
					sSwtBottomChildName = "grpBurnCostsandButton";
					// An empty selection keeps the power at 0 and shows generic wording; this only
					// happens at position 0, because other empty selections were moved there.
					if (SelectedFuelRodSlotItem.State == EFuelRodSlotState.Empty)
					{
						sLblBurnThis = Localization.Translate("Burn a fuel rod to gain");
					}
					else
					{
						sLblBurnThis = Localization.Translate("BurnThisFuelRodToGain:");
						iDisplayAmountPower = SelectedFuelRodSlotItem.PowerValue;
						if (m_bUseDoubleCharge)
						{
							iDisplayAmountPower *= 2;
						}
					}
					// Uses the count with the running burn's charge taken off, so the checkbox
					// only shows when a charge is left for the next burn.
					if (iDoubleChargesAvailable > 0)
					{
						sUseADoubleChargeLeft = Localization.Translate("Use Double Charge");
						sUseADoubleChargeRight = "";
						DoubleChargeCheckboxVisible = true;
					}
					else
					{
						sUseADoubleChargeLeft = Localization.Translate("No double charges");
						sUseADoubleChargeRight = Localization.Translate("available");
						DoubleChargeCheckboxVisible = false;
					}
					if (m_bUseDoubleCharge)
					{
						bShowDoubleChargeHighlight = true;
					}
				}
			}
			NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
			{
				SwitchProxy swtDoubleCharge = factory.Create<SwitchProxy>($"{Name}@swtDoubleCharge");
				swtDoubleCharge.SetCurrentIndexByChildName(sSwtDoubleChargeChildName);
				SwitchProxy swtInfo = factory.Create<SwitchProxy>($"{Name}.swtInfo@");
				swtInfo.SetCurrentIndexByChildName(sSwtInfoChildName);
				SwitchProxy swtBottom = factory.Create<SwitchProxy>($"{Name}@swtBottom");
				swtBottom.SetCurrentIndexByChildName(sSwtBottomChildName);
				SwitchProxy swtDoubleChargeAmount = factory.Create<SwitchProxy>($"{Name}@swtDoubleChargeAmount");
				swtDoubleChargeAmount.CurrentIndex = ((!bShowDoubleChargeAmountBubble) ? 1 : 0);
				SwitchProxy swtDCHighlight = factory.Create<SwitchProxy>($"{Name}@swtDCHighlight");
				swtDCHighlight.CurrentIndex = (bShowDoubleChargeHighlight ? 1 : 0);
				LabelProxy lblAmountCharge = factory.Create<LabelProxy>($"{Name}@lblAmountCharge");
				lblAmountCharge.Text = Numbers.Format(iDisplayAmountPower);
				lblAmountCharge.Visible = bShowChargeAmount;
				LabelProxy lblBurnThis = factory.Create<LabelProxy>($"{Name}@lblBurnThis");
				lblBurnThis.Text = sLblBurnThis;
				LabelProxy lblUseADoubleChargeLeft = factory.Create<LabelProxy>($"{Name}@lblUseADoubleChargeLeft");
				lblUseADoubleChargeLeft.Text = sUseADoubleChargeLeft;
				LabelProxy lblUseADoubleChargeRight = factory.Create<LabelProxy>($"{Name}@lblUseADoubleChargeRight");
				lblUseADoubleChargeRight.Text = sUseADoubleChargeRight;
				LabelProxy lblDoubleChargeAmount = factory.Create<LabelProxy>($"{Name}@lblDoubleChargeAmount");
				lblDoubleChargeAmount.Text = iDoubleChargesAvailable.ToString();
				NUIHelper.SetFuelRodLabelState(factory, $"{Name}.UseFuelRodPopupWindow.grpContent.grpInfo.swtBottom.grpBurnCostsandButton.grpButtons.grpResourceCosts.resRods", 1);
				NUIHelper.SetResourceLabelState(factory, $"{Name}.UseFuelRodPopupWindow.grpContent.grpInfo.swtBottom.grpBurnCostsandButton.grpButtons.grpResourceCosts.resWater", new MDResourceAmount
				{
					Id = EResourceType.Coolant,
					Amount = MDMain.Instance.Base.FuelRodUseCostCoolant
				});
				// Marks each widget as burning when its real slot is the base's active slot; with
				// no active slot (-1), none match.
				for (int i = 0; i < 4; i++)
				{
					m_LookupFuelRodSlotItem[i].Active = (m_Base.FuelRodActiveSlot == m_LookupFuelRodSlotItem[i].FuelRodSlotId);
				}
				SwitchProxy swtToggleDoubleChargeStates = factory.Create<SwitchProxy>($"{Name}@cbToggleDoubleCharge.swtStates");
				swtToggleDoubleChargeStates.SetCurrentIndexByChildName(UseDoubleCharge ? "grpOn" : "grpOff");
			});
			// Both follow-up calls queue their own updates after the panel update, so they see the
			// selection and states set above.
			UpdateBurnFuelRodButtonStatus();
			UpdateActiveFuelRodRemainingTime();
		}

		private void UpdateBurnFuelRodButtonStatus()
		{
			NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
			{
				ButtonProxy buttonProxy = factory.Create<ButtonProxy>(Name + "@btnBurnFuelRod");
				// The button is enabled only when every burn check passes; pressing it while
				// disabled goes to OnButtonDisabledPressed instead of OnControlClicked.
				buttonProxy.Enabled = (GetBurnCurrentlySelectedFuelRodStatus() == EBurnSelectedFuelRodStatus.Ok);
			});
		}

		private void UpdateActiveFuelRodRemainingTime()
		{
			// -1 means no rod is burning, so there is no countdown to refresh.
			if (m_Base.FuelRodActiveSlot != -1)
			{
				FuelRodSlotItem fuelRodSlotItem = m_LookupFuelRodSlotItem.Values.FirstOrDefault((FuelRodSlotItem q) => q.FuelRodSlotId == m_Base.FuelRodActiveSlot);
				if (fuelRodSlotItem != null)
				{
					fuelRodSlotItem.TimeRemainingSeconds = m_Base.GetRemainingFuelRodBurnTimeInSeconds();
				}
			}
		}

		public override void OnUIUpdateTick()
		{
			if (IsOpen)
			{
				base.OnUIUpdateTick();
				// For an empty selection the status can never be Ok, so the per-tick button
				// refresh is skipped; the countdown still runs every tick.
				if (SelectedFuelRodSlotItem != null && SelectedFuelRodSlotItem.State != EFuelRodSlotState.Empty)
				{
					UpdateBurnFuelRodButtonStatus();
				}
				UpdateActiveFuelRodRemainingTime();
			}
		}

		private void OnControlClicked(EventProperties _eventProperties)
		{
			if (Version.UseOldVersion)
			{
				OnControlClickedLegacy(_eventProperties);
				return;
			}
			// Slot buttons are checked first by the last character of their name; other controls
			// fall through to the name checks below.
			FuelRodSlotItem fuelRodSlotItemFromEvent = TryGetFuelRodSlotItemFromEvent(_eventProperties);
			if (fuelRodSlotItemFromEvent != null)
			{
				if (fuelRodSlotItemFromEvent.State == EFuelRodSlotState.FullSelected || fuelRodSlotItemFromEvent.State == EFuelRodSlotState.FullUnselected)
				{
					// Switching to a different slot resets the double charge choice; clicking the
					// current slot keeps it. Locked slots fall through and do nothing.
					if (SelectedFuelRodSlotItem == null || fuelRodSlotItemFromEvent.LayoutId != SelectedFuelRodSlotItem.LayoutId)
					{
						UseDoubleCharge = false;
					}
					SelectedFuelRodSlotItem = fuelRodSlotItemFromEvent;
					UpdateUI();
				}
				else if (fuelRodSlotItemFromEvent.State == EFuelRodSlotState.Empty)
				{
					ButtonEventData buttonEventData = (ButtonEventData)_eventProperties.Data;
					// Tooltip coordinates are relative to the window center, taken from m_Rect.
					float x = buttonEventData.X - m_Rect.Center.X;
					float y = buttonEventData.Y - m_Rect.Center.Y;
					Application.Instance.MainUI.OpenBasicToolTip(EBasicToolTipType.Description, x, y, Localization.Translate("TT Empty fuel rod Title"), Localization.Translate("TT Empty fuel rod Description"), EBasicToolTipPosition.Top);
				}
				return;
			}
			string sourceName = _eventProperties.SourceName;
			if (sourceName != null)
			{
				// btnClose closes. btnBurnFuelRod falls through to the burn action. Any other name
				// does nothing.
				if (!(sourceName == "btnClose"))
				{
					if (!(sourceName == "btnBurnFuelRod"))
					{
						return;
					}
				}
				else
				{
					Close();
					return;
				}
				OnClickBurnFuelRod();
			}
		}

		public void OnInputDeviceUp(EventProperties _eventProperties)
		{
			// Tooltips for the double charge icon and the two cost icons; any other source is
			// ignored.
			MouseEventData mouseEventData = (MouseEventData)_eventProperties.Data;
			int x = mouseEventData.X - (int)m_Rect.Center.X;
			int y = mouseEventData.Y - (int)m_Rect.Center.Y;
			string sourceName = _eventProperties.SourceName;
			BasicToolTipIconListData value;
			if (sourceName == "bmpDoubleCharge")
			{
				value = default(BasicToolTipIconListData);
				value.Items = new List<BasicToolTipIconListItem>();
				value.Items.Add(new BasicToolTipIconListItem("IconDoubleChargeNumbers", Localization.TranslateFormat("TT DoubleCharge Amount: ", m_Base.FuelRodDoubleChargeLeftCount)));
				value.Description = Localization.Translate("TT DoubleCharge Description");
				Application.Instance.MainUI.OpenBasicToolTip(EBasicToolTipType.IconList, x, y, Localization.Translate("TT DoubleCharge Title"), value, EBasicToolTipPosition.Bottom);
			}
			else if (sourceName == "bmpResRodsHitTest")
			{
				Application.Instance.MainUI.OpenBasicToolTip(EBasicToolTipType.Description, x, y, Localization.Translate("TT Fuel Rods Title"), Localization.Translate("TT Fuel Rods Description"), EBasicToolTipPosition.Top);
			}
			else if (sourceName == "bmpResWaterHitTest")
			{
				Application.Instance.MainUI.OpenBasicToolTip(EBasicToolTipType.Description, x, y, Localization.Translate("TT Coolant Title"), Localization.Translate("TT Coolant Description"), EBasicToolTipPosition.Top);
			}
		}

		private void OnChoiceChanged(EventProperties _eventProperties)
		{
			ChoiceEventData choiceEventData = (ChoiceEventData)_eventProperties.Data;
			// Choice index 1 is off; any other index turns double charge on and redraws.
			UseDoubleCharge = (choiceEventData.Index != 1);
		}

		private void OnButtonDisabledPressed(EventProperties _eventProperties)
		{
			string sourceName = _eventProperties.SourceName;
			if (sourceName != null)
			{
				if (!(sourceName == "btnBurnFuelRod"))
				{
					return;
				}
				// Only missing coolant or missing fuel rods give feedback; the other statuses are
				// silent.
				switch (GetBurnCurrentlySelectedFuelRodStatus())
				{
				case EBurnSelectedFuelRodStatus.InsufficientCoolantResource:
					Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("Error - Insufficient Coolant Resource"), "CodeRed");
					return;
				case EBurnSelectedFuelRodStatus.InsufficientFuelRodAmount:
					break;
				default:
					return;
				}
				Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("Error - Insufficient Fuel Rod Amount"), "CodeRed");
			}
		}

		private void OnBaseChange(ChangeReason reason)
		{
			// Any base change re-reads the slots and redraws, keeping the popup in step with the
			// simulation.
			Update();
			UpdateUI();
		}

		private void OnSizeChanged(EventProperties _eventProperties)
		{
			if (_eventProperties.SourceName == Name)
			{
				WindowSizeEventData windowSizeEventData = (WindowSizeEventData)_eventProperties.Data;
				// Converts the window's local bounds to screen space so click positions can be
				// made relative to its center.
				m_Rect = Matrix3x2.TransformRect(windowSizeEventData.NodeToScreenMatrix, windowSizeEventData.BoundingRectLocal);
			}
		}

		/// <summary>
		/// Three paths: if the power plant has a BuildStartStep, the player is first asked to
		/// finish the building; if a burn is running, they are asked to pay to finish it; otherwise
		/// the selected rod burns at once.
		/// </summary>
		private void OnClickBurnFuelRod()
		{
			IBuilding nuclearPowerPlantBuilding = m_Base.GetNuclearPowerPlantBuilding();
			if (nuclearPowerPlantBuilding.BuildStartStep > 0)
			{
				BaseUI uI = base.UI;
				IBuilding building = nuclearPowerPlantBuilding;
				bool open = false;
				uI.OpenBuildingFinishConfirmationWindow(building, open, delegate(bool bResult, long iPremiumSpendingLimit)
				{
					// BuildStartStep is checked again because the building may have finished while
					// the dialog was open.
					if (bResult && nuclearPowerPlantBuilding.BuildStartStep > 0)
					{
						// OnBuildingUpgradeFinish receives the result of the finish request; the
						// burn command is issued right after it.
						m_Base.BuildingFinish(nuclearPowerPlantBuilding, iPremiumSpendingLimit, OnBuildingUpgradeFinish);
						UseFuelRod(SelectedFuelRodSlotItem.FuelRodSlotId);
					}
				});
			}
			else if (SelectedFuelRodSlotItem != null)
			{
				if (m_Base.FuelRodActiveSlotStartStep > 0)
				{
					BaseView baseView = Application.Instance.BaseView;
					BaseUI uI2 = baseView.UI;
					uI2.OpenFuelRodBurnFinishConfirmationWindow(delegate(bool result2, long iPremiumCost)
					{
						if (result2)
						{
							UseFuelRodFinishConfirmed(delegate(ESimulationErrorCode result)
							{
								if (result == ESimulationErrorCode.Success)
								{
									Update();
									UpdateUI();
									AchievementController.Instance.UpdateCurrentAchievement();
									// The panel is refreshed before burning, so
									// SelectedFuelRodSlotItem may have fallen back to position 0
									// by then.
									UseFuelRod(SelectedFuelRodSlotItem.FuelRodSlotId);
								}
							});
						}
					});
				}
				else
				{
					UseFuelRod(SelectedFuelRodSlotItem.FuelRodSlotId);
				}
			}
		}

		/// <summary>
		/// After a successful finish the tech level and the window both refresh, since the plant
		/// level can change the slot count.
		/// </summary>
		private void OnBuildingUpgradeFinish(ESimulationErrorCode _eErrorCode)
		{
			if (_eErrorCode == ESimulationErrorCode.Success)
			{
				Application.Instance.MainUI.UpdateTechLevel();
				Update();
				UpdateUI();
			}
		}

		private FuelRodSlotItem TryGetFuelRodSlotItemFromEvent(EventProperties _eventProperties)
		{
			// Takes the last character of the control name, so "btnSlot2" maps to position 2 while
			// "btnClose" fails to parse and gives null. Any control whose name ends in 0 to 3 is
			// treated as a slot.
			string s = _eventProperties.SourceName.Substring(_eventProperties.SourceName.Length - 1, 1);
			int result;
			if (int.TryParse(s, out result) && result >= 0 && result < 4)
			{
				return m_LookupFuelRodSlotItem[result];
			}
			return null;
		}

		/// <summary>
		/// Runs once per window instance. The labels are written on the first Open, and the unlock
		/// levels are taken from the power plant's level data.
		/// </summary>
		private void CheckInitialized()
		{
			if (!m_bInitialized)
			{
				NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
				{
					if (Version.UseOldVersion)
					{
						CheckInitializedLegacy(factory);
					}
					else
					{
						LabelProxy lblTitle = factory.Create<LabelProxy>(Name + "@lblTitle");
						lblTitle.Text = Localization.Translate("UseFuelRodWindowTitle");
						BitmapProxy imgBurnIcon = factory.Create<BitmapProxy>(Name + ".btnBurnFuelRod@imgIcon");
						imgBurnIcon.Texture = "IconClock";
						LabelProxy lblBurnTime = factory.Create<LabelProxy>(Name + ".btnBurnFuelRod@lblText");
						lblBurnTime.Text = Time.FormatSeconds(DataManager.World.WorldConfig.PlayerBaseFuelRodUseSeconds);
						// Slot number labels show 1 to 4 for display positions 0 to 3.
						for (int i = 0; i < 4; i++)
						{
							LabelProxy lblFuelRodNumber = factory.Create<LabelProxy>($"{Name}@lblFuelRodNumber{i}");
							lblFuelRodNumber.Text = (i + 1).ToString();
						}
					}
				});
				List<int> unlockLevels = new List<int>();
				IBuilding nuclearPowerPlantBuilding = m_Base.GetNuclearPowerPlantBuilding();
				if (nuclearPowerPlantBuilding != null)
				{
					MDBuilding mdBuilding = MDMain.Instance.Buildings.GetById(nuclearPowerPlantBuilding.MDBuildingId);
					// Walks the power plant levels 1 through 30 and looks at what each level-up
					// adds. The first level that adds double charges is remembered. Each added max
					// slot records its level once per slot, so unlockLevels[k] is the level that unlocks
					// the (k+1)th slot.
					for (int i = 1; i <= 30; i++)
					{
						Dictionary<EAspectType, double> aspectDiff = mdBuilding.GetAspectDiff(i - 1, i, false);
						foreach (KeyValuePair<EAspectType, double> item in aspectDiff)
						{
							if (item.Key == EAspectType.FuelRodDoubleCharges && m_iFirstDoubleChargeUnlockLevel < 0)
							{
								m_iFirstDoubleChargeUnlockLevel = i;
							}
							if (item.Key == EAspectType.FuelRodSlotsMax)
							{
								for (int j = 0; j < item.Value; j++)
								{
									unlockLevels.Add(i);
								}
							}
						}
					}
				}
				// Items are keyed by display position and also use it as LayoutId.
				m_LookupFuelRodSlotItem = new Dictionary<int, FuelRodSlotItem>();
				for (int slot = 0; slot < 4; slot++)
				{
					FuelRodSlotItem fuelRodSlotItem = new FuelRodSlotItem(slot, this);
					// This needs at least four slot unlocks across the 30 levels. It also needs a
					// power plant building, because unlockLevels stays empty when there is none. Without
					// them, indexing unlockLevels throws.
					fuelRodSlotItem.UnlockLevel = unlockLevels[slot];
					m_LookupFuelRodSlotItem[slot] = fuelRodSlotItem;
				}
				m_bInitialized = true;
			}
		}

		/// <summary>
		/// For example, with no fuel rods and no coolant the result is InsufficientFuelRodAmount,
		/// because that check runs first.
		/// </summary>
		private EBurnSelectedFuelRodStatus GetBurnCurrentlySelectedFuelRodStatus()
		{
			if (SelectedFuelRodSlotItem == null)
			{
				return EBurnSelectedFuelRodStatus.NoFuelRodSelected;
			}
			if (m_Base.GetAmountFuelRodSlots(false) < 1)
			{
				return EBurnSelectedFuelRodStatus.InsufficientFuelRodAmount;
			}
			if (DataManager.OwnPlayer.GetResourceCount(EResourceType.Coolant) < MDMain.Instance.Base.FuelRodUseCostCoolant)
			{
				return EBurnSelectedFuelRodStatus.InsufficientCoolantResource;
			}
			if (SelectedFuelRodSlotItem.State == EFuelRodSlotState.Empty)
			{
				return EBurnSelectedFuelRodStatus.SelectedFuelRodIsEmpty;
			}
			return EBurnSelectedFuelRodStatus.Ok;
		}

		/// <summary>
		/// A running double-charged burn has already taken one charge. For example, 3 left while
		/// burning with double charge gives 2. The result &gt; 0 check keeps it from going below 0.
		/// </summary>
		private int GetCalculatedDoubleChargesAvailable()
		{
			int result = m_Base.FuelRodDoubleChargeLeftCount;
			if (m_Base.FuelRodActiveSlotStartStep > 0 && m_Base.FuelRodUseDoubleCharge && result > 0)
			{
				result--;
			}
			return result;
		}

		private bool HasDoubleChargesBeenUnlocked()
		{
			IBuilding nuclearPowerPlantBuilding = m_Base.GetNuclearPowerPlantBuilding();
			if (nuclearPowerPlantBuilding == null)
			{
				return false;
			}
			// The double charge controls show once the plant's level reaches the first level that
			// grants them.
			return m_iFirstDoubleChargeUnlockLevel <= nuclearPowerPlantBuilding.UpgradeLevel;
		}

		/// <summary>
		/// Returns 0 when there is no base or no running burn; otherwise it is the premium cost for
		/// the remaining burn seconds at the plant's level.
		/// </summary>
		private long GetSpeedUpCostForRemainingTime()
		{
			if (m_Base != null && m_Base.FuelRodActiveSlotStartStep > 0)
			{
				int nuclearPowerPlantBuildingLevel = m_Base.GetNuclearPowerPlantBuildingLevel();
				return (long)MDMain.Instance.Exchange.GetCostFromFuelRodBurnExchangeRateForTime(EResourceType.Premium, nuclearPowerPlantBuildingLevel, m_Base.GetRemainingFuelRodBurnTimeInSeconds());
			}
			return 0L;
		}

		/// <summary>
		/// Same slot handling as OnControlClicked, used when Version.UseOldVersion is set.
		/// </summary>
		private void OnControlClickedLegacy(EventProperties _eventProperties)
		{
			FuelRodSlotItem fuelRodSlotItemFromEvent = TryGetFuelRodSlotItemFromEvent(_eventProperties);
			if (fuelRodSlotItemFromEvent != null)
			{
				if (fuelRodSlotItemFromEvent.State == EFuelRodSlotState.FullSelected || fuelRodSlotItemFromEvent.State == EFuelRodSlotState.FullUnselected)
				{
					if (SelectedFuelRodSlotItem == null || fuelRodSlotItemFromEvent.LayoutId != SelectedFuelRodSlotItem.LayoutId)
					{
						UseDoubleCharge = false;
					}
					SelectedFuelRodSlotItem = fuelRodSlotItemFromEvent;
					UpdateUI();
				}
				else if (fuelRodSlotItemFromEvent.State == EFuelRodSlotState.Empty)
				{
					ButtonEventData buttonEventData = (ButtonEventData)_eventProperties.Data;
					float x = buttonEventData.X - m_Rect.Center.X;
					float y = buttonEventData.Y - m_Rect.Center.Y;
					Application.Instance.MainUI.OpenBasicToolTip(EBasicToolTipType.Description, x, y, Localization.Translate("TT Empty fuel rod Title"), Localization.Translate("TT Empty fuel rod Description"), EBasicToolTipPosition.Top);
				}
				return;
			}
			string sourceName = _eventProperties.SourceName;
			if (sourceName != null && sourceName == "btnClose")
			{
				Close();
			}
			else if (sourceName == "btnBurnFuelRod")
			{
				OnClickBurnFuelRod();
			}
		}

		/// <summary>
		/// The older layout has a standalone burn time label instead of the icon and text inside
		/// the burn button.
		/// </summary>
		private void CheckInitializedLegacy(ProxyFactory factory)
		{
			LabelProxy lblTitle = factory.Create<LabelProxy>(Name + "@lblTitle");
			lblTitle.Text = Localization.Translate("UseFuelRodWindowTitle");
			LabelProxy lblBurnTime = factory.Create<LabelProxy>(Name + "@lblBurnTime");
			lblBurnTime.Text = Time.FormatSeconds(DataManager.World.WorldConfig.PlayerBaseFuelRodUseSeconds);
			for (int i = 0; i < 4; i++)
			{
				LabelProxy lblFuelRodNumber = factory.Create<LabelProxy>($"{Name}@lblFuelRodNumber{i}");
				lblFuelRodNumber.Text = (i + 1).ToString();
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
