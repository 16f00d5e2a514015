/*
 * Shows a floating menu next to a selected base building, with up to three circle buttons plus
 * info, abort and speedup buttons whose actions depend on the building's kind, its construction
 * and research state, FTUE unlocks and static data. Open attaches a building, hides its HUD and
 * progress bars, and subscribes to building, base, player, support-info and position changes;
 * Close removes those subscriptions and shows the HUD and progress bars again. Change handlers
 * re-run UpdateLayout, which picks an action for each slot and sends proxy edits through
 * NuiManager, while OnUIUpdateTick refreshes timers, progress sliders and costs. Clicks are routed
 * back to actions through the slot-to-action dictionary that UpdateCircleButton fills, and camera
 * or building movement repositions and rescales the window and reports its screen placement
 * through two events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Frontend.Achievements;
using Frontend.Data;
using Frontend.UI.Util;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using GameState;
using SyraLin.Localization;
using SyraLin.Math;
using SyraLin.Network;
using SyraLin.Scene;
using SyraLin.Util;
using Frontend.View;
using Frontend.View.Base;
using Frontend.View.Base.VisEntities;
using GameStateServer;
using Frontend.DataExtensions;
using GameStaticData;
using SimulationShared;
using SyraLin.Sound;
using Frontend.Sound;
using Frontend.UI.Windows.Support;
using Time = Frontend.UI.Util.Time;

namespace Frontend.UI.Windows.Base
{
	/// <summary>
	/// Context menu bound to one building at a time through m_VisEntity. While open it is
	/// registered with AchievementController as a movable guide highlight, and it reports its
	/// screen placement through ScreenVisibilityChanged and ScreenPositionChanged.
	/// </summary>
	public class BuildingContextMenuWindow : Window<BaseUI>, IMovableGuideUIHighlight
	{
		#region Enums

		/// <summary>
		/// Physical button slots in the layout. GetButtonLayoutName maps every slot except NONE to
		/// an element name, and only LEFT, CENTER and RIGHT also have a counter switch.
		/// </summary>
		private enum EButtons
		{
			NONE,
			LEFT,
			CENTER,
			RIGHT,
			INFO,
			ABORT,
			SPEEDUP
		}

		/// <summary>
		/// What a slot does when pressed. The same action can sit in different slots depending on
		/// building state, so click routing goes through m_LookupButtonAction and not through the
		/// slot itself.
		/// </summary>
		private enum EButtonAction
		{
			NONE,
			INFO,
			BUILDING_LEVEL_UP,
			COLLECT_RESOURCES,
			REBUILD_UNITS,
			SPEEDUP_BUILDING_CONSTRUCTION,
			SPEEDUP_UNIT_RESEARCH,
			CANCEL_BUILDING_CONSTRUCTION,
			CANCEL_UNIT_LEVEL_UP,
			UNIT_RESEARCH_DEFENSE,
			UNIT_RESEARCH_OFFENSE,
			USE_FUEL_ROD,
			CANCEL_USE_FUEL_ROD,
			FINISH_USE_FUEL_ROD,
			SUPPORT_BASE,
			OPEN_CAPACITY_SHOP
		}

		#endregion

		#region Fields

		/// <summary>
		/// Building the menu is attached to, or null while closed. Most handlers test it first and
		/// treat null as the menu no longer being attached. Several places cast it to VisBuilding
		/// without a check, so only buildings may be passed to Open.
		/// </summary>
		private VisEntity m_VisEntity;
		/// <summary>
		/// Premium cost of finishing the running fuel rod burn. UpdateFuelRodBurnDynamicElements
		/// recomputes it on each call, and UseFuelRodFinishConfirmed later sends it as the amount
		/// to spend.
		/// </summary>
		private long m_iCurrentFuelRodBurnPremiumCost;
		/// <summary>
		/// Countdown tick sound played during the last three seconds of a construction, research or
		/// fuel rod burn. Open creates it when the field is null, and Close disposes it and resets
		/// the field.
		/// </summary>
		private SyraLin.Sound.Node m_LevelUpCounterSoundNode;
		/// <summary>
		/// Placement last reported through ScreenVisibilityChanged, kept so that the event fires
		/// only when the placement changes.
		/// </summary>
		private EScreenVisibility m_eVisibility;

		/// <summary>
		/// Maps a button's layout name (btnLeft, btnCenter and so on) to the action it currently
		/// performs. UpdateCircleButton writes it and uses it to skip redundant texture updates,
		/// and GetButtonActionFromEvent reads it to turn a click back into an action. Nothing here
		/// clears it, so entries carry over from one Open to the next.
		/// </summary>
		private Dictionary<string, EButtonAction> m_LookupButtonAction = new Dictionary<string, EButtonAction>();

		#endregion

		#region Constructor

		/// <summary>
		/// Loads the window layout on the ContextMenu layer and routes NUI events. Button presses,
		/// disabled-button presses, mouse-downs and touch starts all go through OnButtonClicked,
		/// and only ButtonPressed reports the button as enabled.
		/// </summary>
		public BuildingContextMenuWindow(BaseUI _baseUI)
			: base(_baseUI, "GUI/Base/BuildingContextMenuWindow.raw.nui", EWindowLayer.ContextMenu, "", true)
		{
			EventHandlers[EventType.ButtonPressed] = (EventProperties _eventProperties) =>
			{
				OnButtonClicked(_eventProperties, true);
			};
			// The other three input events pass false. Handlers that return early on a disabled
			// button ignore them, while the collect, level-up and capacity-shop handlers use the
			// false case to show an explanatory message instead.
			EventHandlers[EventType.ButtonDisabledPressed] = (EventProperties _eventProperties) =>
			{
				OnButtonClicked(_eventProperties, false);
			};
			EventHandlers[EventType.MouseButtonDown] = (EventProperties _eventProperties) =>
			{
				OnButtonClicked(_eventProperties, false);
			};
			EventHandlers[EventType.TouchStart] = (EventProperties _eventProperties) =>
			{
				OnButtonClicked(_eventProperties, false);
			};
			// Size changes drive the screen-placement calculation in OnSizeChanged, and
			// UpdatePosition requests one after each move.
			EventHandlers[EventType.SizeChanged] = (EventProperties _eventProperties) =>
			{
				OnSizeChanged(_eventProperties);
			};
		}

		#endregion

		#region Properties

		public VisEntity VisEntity
		{
			get
			{
				return m_VisEntity;
			}
		}

		#endregion

		#region Events

		/// <summary>
		/// Raised from OnSizeChanged with the base view type, the new placement and the center of
		/// the tracked strip, only when the placement differs from m_eVisibility.
		/// </summary>
		public event Changed<EViewType, EScreenVisibility, Vector2> ScreenVisibilityChanged;

		/// <summary>
		/// Raised on every SizeChanged event of this window, with the center of the tracked strip,
		/// whether or not the placement changed.
		/// </summary>
		public event Changed<Vector2> ScreenPositionChanged;

		#endregion

		#region Public methods

		/// <summary>
		/// Registers the layout template with the preload tracker under the same path the
		/// constructor loads.
		/// </summary>
		public static void PreloadElements(PreloadTracker _tracker)
		{
			AddTemplate(_tracker, "GUI/Base/BuildingContextMenuWindow.raw.nui", false);
		}

		/// <summary>
		/// Attaches the menu to a building and shows it. Order matters here. UpdateLayout fills the
		/// buttons before the window opens, and UpdatePosition and UpdateScale run after
		/// Open(false) because both return early while the window is closed. Each subscription made
		/// here has a matching removal in Close. Calling Open twice without Close in between would
		/// add every handler twice.
		/// </summary>
		public void Open(VisEntity _entity)
		{
			// The node is built only when the field is null. Close disposes it and nulls the
			// field, so every Open that follows a Close builds a new node.
			if (m_LevelUpCounterSoundNode == null)
			{
				m_LevelUpCounterSoundNode = new SyraLin.Sound.Node(UI.View.SoundScene, null, SyraLin.Sound.Node.EStopMode.KeyOff, SyraLin.Sound.Node.EStoppedBehavior.DoNothing);
				m_LevelUpCounterSoundNode.Load(AudioEvents.ui_counter, null, SyraLin.Sound.Node.ELoadBehavior.Replace);
			}

			// Moving the building in the world re-runs UpdatePosition, so the menu follows it.
			m_VisEntity = _entity;
			m_VisEntity.PositionWorldChanged += OnPositionWorldChanged;

			UpdateLayout();
			Open(false);
			UpdatePosition();
			UpdateScale();

			// Main base changes re-run UpdateLayout through OnBaseChanged. Close looks the base up
			// again to unsubscribe.
			IPlayer ownPlayer = DataManager.OwnPlayer;
			IBase mainBase = ownPlayer.GetBase(ownPlayer.MainBase);
			mainBase.OnChange += OnBaseChanged;

			UI.View.SupportInfoChanged += OnSupportInfoChanged;

			AchievementController.Instance.RegisterMovableGuideHighlight(this);

			// Hard cast. An entity that is not a VisBuilding throws InvalidCastException here,
			// after the window has opened and the subscriptions above were made.
			VisBuilding visBuilding = (VisBuilding)m_VisEntity;
			visBuilding.BuildingObject.OnChange += OnBuildingChanged;
			visBuilding.SetHealthbarVisibility(false);
			UI.HideBuildingInformationHUD(visBuilding);

			// if a research is going on, close its progress bar and listen for unit level changes
			if (visBuilding.BuildingObject.IsOffenseResearch() || visBuilding.BuildingObject.IsDefenseResearch())
			{
				// Offense takes precedence when choosing which research queue to check. A positive
				// remaining time means a research is running. Its standalone progress bar is then
				// closed, and unit level changes of that side are watched so the layout refreshes.
				ELevelUpResearchType researchType = visBuilding.BuildingObject.IsOffenseResearch() ? ELevelUpResearchType.Offense : ELevelUpResearchType.Defense;
				long researchTime = ownPlayer.GetCurrentResearchRemainingTimeSeconds(researchType);
				if (researchTime > 0)
				{
					// a research is already running : close unit LevelUpUI
					UI.CloseUnitLevelUpProgressBar(researchType);
					StartListeningForUnitLevelChanges(researchType);
				}
			}

			// if a building construction is on going, hide the build progress bar
			if (visBuilding.BuildingObject.BuildStartStep > 0)
			{
				// The standalone construction progress bar is hidden while the menu shows its own
				// progress. Close shows it again unless it is closing everything.
				UI.CloseBuildingConstructionProgressBar(visBuilding);
			}

			// If a FuelRod is active, close use fuel rod progress bar
			if (visBuilding.BuildingObject.IsNuclearPowerPlant() && mainBase.FuelRodActiveSlotStartStep > 0)
			{
				UI.CloseFuelRodBurnProgressBar();
			}

			// Player changes rebuild the unit-level subscriptions and the layout through
			// OnPlayerChanged.
			ownPlayer.OnChange += OnPlayerChanged;

			// Runs one tick at once, so timers, sliders and costs have values before the first
			// regular UI tick.
			OnUIUpdateTick();
		}

		/// <summary>
		/// Detaches the menu and undoes the subscriptions Open made. With _bCloseAll true, the
		/// research, construction and fuel rod progress bars are not shown again. The null checks
		/// on the player, main base and entity let it run when any of them is already gone.
		/// </summary>
		public void Close(bool _bCloseAll = false)
		{
			base.Close(false);
			AchievementController.Instance.DeregisterMovableGuideHighlight(this);

			IPlayer player = DataManager.OwnPlayer;
			IBase mainBase = null;
			UI.View.SupportInfoChanged -= OnSupportInfoChanged;

			if (player != null)
			{
				player.OnChange -= OnPlayerChanged;
				mainBase = player.GetBase(player.MainBase);
			}

			if (mainBase != null)
			{
				mainBase.OnChange -= OnBaseChanged;
			}

			if (m_VisEntity != null)
			{
				m_VisEntity.PositionWorldChanged -= OnPositionWorldChanged;

				VisBuilding visBuilding = (VisBuilding)m_VisEntity;
				// A disposed building skips every restore step. Only the position subscription
				// above is removed for it.
				if (!visBuilding.IsDisposed)
				{
					visBuilding.BuildingObject.OnChange -= OnBuildingChanged;

					visBuilding.SetHealthbarVisibility(true);
					UI.ShowBuildingInformationHUD(visBuilding);
					// A nuclear power plant holding resources (ResourceAmount > 0) also gets its
					// collect-resource icon shown again.
					if (visBuilding.BuildingObject.IsNuclearPowerPlant() && visBuilding.BuildingObject.ResourceAmount > 0)
					{
						UI.ShowBuildingCollectResourceIcon(visBuilding);
					}
					// if any research is going on, stop listening for unit level changes
					if (visBuilding.BuildingObject.IsOffenseResearch() || visBuilding.BuildingObject.IsDefenseResearch())
					{
						StopListeningForUnitLevelChanges();
					}

					if (!_bCloseAll && player != null)
					{
						// if any research is going on, show unit LevelUpUI
						ELevelUpResearchType researchType = visBuilding.BuildingObject.IsOffenseResearch() ? ELevelUpResearchType.Offense : ELevelUpResearchType.Defense;
						long researchTime = player.GetCurrentResearchRemainingTimeSeconds(researchType);
						if (researchTime > 0)
						{
							UI.ShowUnitLevelUpProgressBar(researchType);
						}
					}

					// if a building construction is on going, show build progress bar
					if (!_bCloseAll && visBuilding.BuildingObject.BuildStartStep > 0)
					{
						UI.ShowBuildingConstructionProgressBar(visBuilding);
					}

					// If a FuelRod is active, open FuelRodProgressBar
					if (!_bCloseAll && mainBase != null && mainBase.FuelRodActiveSlotStartStep > 0)
					{
						UI.View.CheckFuelRodBurnProgressBar();
					}
				}
			}

			// Cleared after the restore steps, which still need the building. From here on,
			// OnUIUpdateTick, UpdateLayout and OnPlayerChanged return early.
			m_VisEntity = null;

			// Dispose(false) and nulling the field pair with the creation check in Open, so the
			// next Open builds a new node.
			if (m_LevelUpCounterSoundNode != null)
			{
				m_LevelUpCounterSoundNode.Dispose(false);
				m_LevelUpCounterSoundNode = null;
			}
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Derives the static state of the menu from the building and the player. It decides which
		/// action each slot gets, how many circle buttons show, and whether the busy panel, health
		/// bar, level label, storage timer and support checkmark are visible. Rules run in order,
		/// and later ones override earlier ones: construction state first, then building kind, then
		/// static-data limits, then FTUE, then busy trimming inside the update. Every change
		/// handler re-runs it.
		/// </summary>
		private void UpdateLayout()
		{
			if (m_VisEntity == null)
			{
				return;
			}

			string sDisplayName = "";
			string sResearchIcon = "";
			short iEntityLevel = 0;
			// Number of circle buttons, from 0 to 3. It is written as the index of swtButtons, so
			// 0 hides them all.
			int iButtonAmount = 1;
			bool bBuildingConstructionVisible = false;
			bool bBurnFuelRodVisible = false;
			bool bUnitProductionVisible = false;
			int iAvailableItemsCountLeftSide = 0;
			bool bBtnBuildingLevelUpEnabled = true;
			int iSwtRightButtonCheckmarkTypeIndex = 0;
			bool bBtnResourceCollectionEnabled = false;
			bool bShowBuildingLevel = true;
			bool bShowResourceStorageFullTimer = false;
			bool bRightButtonCheckmarkVisible = false;
			double fHitPointRatio = 1;
			EButtonAction eButtonActionLeft = EButtonAction.NONE;
			EButtonAction eButtonActionCenter = EButtonAction.NONE;
			EButtonAction eButtonActionRight = EButtonAction.NONE;
			EButtonAction eButtonActionAbort = EButtonAction.NONE;
			EButtonAction eButtonActionSpeedup = EButtonAction.NONE;

			VisBuilding visBuilding = m_VisEntity as VisBuilding;
			IBuilding building = visBuilding.BuildingObject;
			// A building without a master-data id returns before any update is sent, so the
			// previous layout stays on screen.
			if (building == null || visBuilding.BuildingObject.MDBuildingId == 0)
			{
				return;
			}

			IPlayer player = DataManager.OwnPlayer;

			iEntityLevel = building.UpgradeLevel;
			sDisplayName = building.GetDisplayName().DynamicTranslate();

			// True whenever BuildStartStep is anything but -1. The resource branch below needs it
			// false, which means BuildStartStep == -1.
			bool bComplete = building.BuildStartStep != -1;
			bool bBusy = building.IsConstructionRunning;
			bShowBuildingLevel = !bBusy;

			// FTUE unlock flags for the storage-extension and building-upgrade components. The
			// resource and offense research layouts use fewer buttons when these are not unlocked.
			bool bStorageExtensionItemUnlocked = player.HasFTUEComponentUnlocked(EUIUnlockableComponents.BuildingContextStorageExtension);
			bool bLevelUpItemUnlocked = player.HasFTUEComponentUnlocked(EUIUnlockableComponents.BuildingUpgrade);

			//building constructing state
			if (building.BuildStartStep > 0)
			{
				// During construction, level-up sits in the center and is enabled when
				// MaxLevelReached(true) is false, and speedup and cancel target the construction.
				// Otherwise level-up sits in both right and center and is checked with
				// MaxLevelReached(false). Later branches may replace these slots.
				bBuildingConstructionVisible = true;
				bBtnBuildingLevelUpEnabled = !building.MaxLevelReached(true);
				eButtonActionSpeedup = EButtonAction.SPEEDUP_BUILDING_CONSTRUCTION;
				eButtonActionAbort = EButtonAction.CANCEL_BUILDING_CONSTRUCTION;
				eButtonActionCenter = EButtonAction.BUILDING_LEVEL_UP;
			} else
			{
				// right is default button for level up
				eButtonActionRight = EButtonAction.BUILDING_LEVEL_UP;
				eButtonActionCenter = EButtonAction.BUILDING_LEVEL_UP;
				bBtnBuildingLevelUpEnabled = !building.MaxLevelReached(false);
			}

			// Resource building with BuildStartStep == -1 and no construction running. There are
			// four layouts by unlock. Both unlocked gives collect, level-up and capacity shop (3
			// buttons). Storage only gives collect and shop (2). Level-up only gives collect and
			// level-up (2). Neither gives collect alone in the center (1).
			if (building.IsResourceBuilding() && !bBusy && !bComplete)
			{
				//res building, not busy, not damaged
				if (bStorageExtensionItemUnlocked)
				{
					//storage counter is unlocked
					if (bLevelUpItemUnlocked)
					{
						//resource building allows level up and storage ext.
						eButtonActionLeft = EButtonAction.COLLECT_RESOURCES;
						eButtonActionCenter = EButtonAction.BUILDING_LEVEL_UP;
						eButtonActionRight = EButtonAction.OPEN_CAPACITY_SHOP;
						iButtonAmount = 3;
					} else
					{
						//level up not visible, not in center, counter visible
						eButtonActionLeft = EButtonAction.COLLECT_RESOURCES;
						eButtonActionRight = EButtonAction.OPEN_CAPACITY_SHOP;
						iButtonAmount = 2;
					}
				} else
				{
					if (bLevelUpItemUnlocked)
					{
						//level up visible, storage counter shows up in center
						eButtonActionLeft = EButtonAction.COLLECT_RESOURCES;
						eButtonActionRight = EButtonAction.BUILDING_LEVEL_UP;
						iButtonAmount = 2;
					} else
					{
						//level up and counter not visible, collect resource visible in center
						eButtonActionCenter = EButtonAction.COLLECT_RESOURCES;
						iButtonAmount = 1;
					}
				}

				// The storage-full timer is turned on only in this idle resource case. The collect
				// button is enabled by CanCollectResources.
				bShowResourceStorageFullTimer = true;
				bBtnResourceCollectionEnabled = visBuilding.BuildingObject.CanCollectResources();
			}

			// Defense research gets three buttons here: research on the left, level-up in the
			// center and support on the right. A running defense research adds the busy panel with
			// its icon, speedup and cancel.
			if (building.IsDefenseResearch() && !bBusy)
			{
				eButtonActionLeft = EButtonAction.UNIT_RESEARCH_DEFENSE;
				// for event window FTUE
				eButtonActionCenter = EButtonAction.BUILDING_LEVEL_UP;
				eButtonActionRight = EButtonAction.SUPPORT_BASE;

				//defense research is not busy : if any research is going on, offer to speed it up
				ILevelUpgrade currentResearch = DataManager.OwnPlayer.GetCurrentResearchInProgress(ELevelUpResearchType.Defense);
				if (currentResearch != null)
				{
					bUnitProductionVisible = true;
					sResearchIcon = GetResearchIconTextureName(currentResearch);
					eButtonActionSpeedup = EButtonAction.SPEEDUP_UNIT_RESEARCH;
					eButtonActionAbort = EButtonAction.CANCEL_UNIT_LEVEL_UP;
				}

				// The left counter shows how many defense research items are available.
				// UpdateButtonCounter draws it only when the count is above zero.
				iButtonAmount = 3;
				iAvailableItemsCountLeftSide = player.GetAvailableResearchItemCount(ELevelUpResearchType.Defense);

				// SupportSentState 3 is tested first, so it wins over an exhausted limit. With
				// SupportLimit 5 and SupportSent 5 and any other state, the second mark is used.
				if (UI.View.CurrentSupportInfo != null)
				{
					if (UI.View.CurrentSupportInfo.SupportSentState == 3)
					{
						// mark support button with a green checkmark
						bRightButtonCheckmarkVisible = true;
						iSwtRightButtonCheckmarkTypeIndex = 0;
					} else if (UI.View.CurrentSupportInfo.SupportLimit - UI.View.CurrentSupportInfo.SupportSent == 0)
					{
						// mark support button with a red checkmark
						bRightButtonCheckmarkVisible = true;
						iSwtRightButtonCheckmarkTypeIndex = 1;
					}
				}
			}

			// Offense research with level-up unlocked shows research on the left and level-up on
			// the right (2 buttons). Otherwise research sits alone in the center. A running
			// offense research adds the busy panel, as in the defense case.
			if (building.IsOffenseResearch() && !bBusy)
			{
				if (bLevelUpItemUnlocked)
				{
					eButtonActionLeft = EButtonAction.UNIT_RESEARCH_OFFENSE;
					eButtonActionRight = EButtonAction.BUILDING_LEVEL_UP;
					iButtonAmount = 2;
				} else
				{
					eButtonActionCenter = EButtonAction.UNIT_RESEARCH_OFFENSE;
					iButtonAmount = 1;
				}

				//offense research is not busy : if any research is going on, offer to speed it up
				ILevelUpgrade currentResearch = DataManager.OwnPlayer.GetCurrentResearchInProgress(ELevelUpResearchType.Offense);
				if (currentResearch != null)
				{
					bUnitProductionVisible = true;
					sResearchIcon = GetResearchIconTextureName(currentResearch);
					eButtonActionSpeedup = EButtonAction.SPEEDUP_UNIT_RESEARCH;
					eButtonActionAbort = EButtonAction.CANCEL_UNIT_LEVEL_UP;
				}
				iAvailableItemsCountLeftSide = player.GetAvailableResearchItemCount(ELevelUpResearchType.Offense);
			}
			// Nuclear power plant not under construction: fuel rod use on the left, level-up on
			// the right. A positive FuelRodActiveSlotStartStep on the main base means a rod is
			// burning, which turns on the busy panel.
			if (building.IsNuclearPowerPlant() && !building.IsConstructionRunning)
			{
				eButtonActionLeft = EButtonAction.USE_FUEL_ROD;
				eButtonActionRight = EButtonAction.BUILDING_LEVEL_UP;
				IPlayer ownPlayer = DataManager.OwnPlayer;
				IBase mainBase = ownPlayer.GetBase(ownPlayer.MainBase);
				if (mainBase != null && mainBase.FuelRodActiveSlotStartStep > 0)
				{
					// a FuelRod is active // already burning
					bBurnFuelRodVisible = true;
				}
				iButtonAmount = 2;
			}

			// A HealthRatio below 1 makes the health bar visible in the update. At exactly 1 it
			// stays hidden.
			fHitPointRatio = visBuilding.HealthRatio;


			// Static-data limits override everything above. Auto-levelling buildings and buildings
			// with at most one level show no circle buttons, and the latter also hide the level
			// label.
			MDBuilding mdBuilding = MDMain.Instance.Buildings.GetById(visBuilding.BuildingObject.MDBuildingId);
			if (mdBuilding.IsAutoLevelUp)
			{
				iButtonAmount = 0;
			}

			if (mdBuilding.LevelInformation.Count <= 1)
			{
				//building has no level
				bShowBuildingLevel = false;
				iButtonAmount = 0;
			}

			// A lone center level-up is dropped while the upgrade component is locked. For
			// example, a building under construction keeps the default count of 1 with level-up in
			// the center, so without the unlock no circle button shows.
			if (iButtonAmount == 1 && eButtonActionCenter == EButtonAction.BUILDING_LEVEL_UP && !bLevelUpItemUnlocked)
			{
				iButtonAmount = 0;
			}

			// All proxy edits go into one SendUpdate. The lambda also changes the captured
			// iButtonAmount and slot actions in the busy case, so every step after that switch
			// sees the trimmed layout.
			NuiManager.Instance.SendUpdate((ProxyFactory factory) =>
			{
				SwitchProxy infoSwitch = factory.Create<SwitchProxy>(Name + "@swtInfoButton");
				infoSwitch.CurrentIndex = 0;    //0 = show button : 1 = hide button

				SwitchProxy buildingLevelSwitch = factory.Create<SwitchProxy>(Name + "@swtShowBuildingLevel");
				// swtShowBuildingLevel uses index 1 to show the level and 0 to hide it.
				buildingLevelSwitch.CurrentIndex = bShowBuildingLevel ? 1 : 0;

				SwitchProxy healthSwitch = factory.Create<SwitchProxy>(Name + "@swtHealthbarVisible");
				healthSwitch.CurrentIndex = 0;
				// The health percentage is truncated, so a ratio of 0.456 gives 45.
				if (fHitPointRatio < 1)
				{
					healthSwitch.CurrentIndex = 1;
					SliderProxy healthSlider = factory.Create<SliderProxy>(Name + "@sliderHealthBar.sliderConstructionProgress");
					healthSlider.Value = (int)(fHitPointRatio * 100);
				}

				BevelProxy backGroundBevel = factory.Create<BevelProxy>(Name + "@sliderHealthBar.bvlBackGround");
				BevelProxy barBevel = factory.Create<BevelProxy>(Name + "@sliderHealthBar.sliderConstructionProgress.bvlFront");
				// Bar colors depend on context: blue in the own player's base, red when no
				// GameBase is loaded, yellow otherwise.
				if (UI.View.IsOwnPlayerBase)
				{
					backGroundBevel.Texture = "HealthbarBlueFrame";
					barBevel.Texture = "HealthbarBlue";
				} else if (UI.View.GameBase == null)
				{
					backGroundBevel.Texture = "HealthbarRedFrame";
					barBevel.Texture = "HealthbarRed";
				} else
				{
					backGroundBevel.Texture = "HealthbarYellowFrame";
					barBevel.Texture = "HealthbarYellow";
				}

				SwitchProxy buildingUpgradeSwitch = factory.Create<SwitchProxy>(Name + "@swtBusy");
				buildingUpgradeSwitch.CurrentIndex = 0;
				// A running construction, research or fuel rod burn switches to the busy panel.
				// swtIsUnitUpgrade selects the research variant, which shows the researched unit
				// or weapon icon.
				if (bUnitProductionVisible || bBuildingConstructionVisible || bBurnFuelRodVisible)
				{
					buildingUpgradeSwitch.CurrentIndex = 1;
					SwitchProxy unitUpgradeSwitch = factory.Create<SwitchProxy>(Name + "@swtIsUnitUpgrade");
					BitmapProxy unitIcon = factory.Create<BitmapProxy>(Name + "@imgUnitIcon");
					if (bUnitProductionVisible)
					{
						unitUpgradeSwitch.CurrentIndex = 1;
						unitIcon.Texture = sResearchIcon;
					} else
					{
						unitUpgradeSwitch.CurrentIndex = 0;
					}

					// hide level up button if busy
					switch (iButtonAmount)
					{
						// Busy trimming removes the level-up slot. With one button, a center
						// level-up disappears and no circle button remains.
						case 1:
							if (eButtonActionCenter == EButtonAction.BUILDING_LEVEL_UP)
							{
								eButtonActionCenter = EButtonAction.NONE;
								iButtonAmount--;
							}
							break;
						// With two buttons, a right-side level-up is removed and the left action
						// is copied into the center. For example, a burning power plant goes from
						// fuel rod plus level-up to a single centered fuel rod button. Left keeps
						// USE_FUEL_ROD as well, so both the left and center entries map to it.
						case 2:
							if (eButtonActionRight == EButtonAction.BUILDING_LEVEL_UP)
							{
								eButtonActionRight = EButtonAction.NONE;
								iButtonAmount--;
								eButtonActionCenter = eButtonActionLeft;
							}
							break;
						// With three buttons, a center level-up is cleared and left and right
						// remain. For example, a defense research building with a running research
						// shows research and support.
						case 3:
							if (eButtonActionCenter == EButtonAction.BUILDING_LEVEL_UP)
							{
								eButtonActionCenter = EButtonAction.NONE;
								iButtonAmount--;
							}
							break;
						default:
							break;
					}
				}


				// Written after the busy trimming, so the count matches the slots that remain.
				SwitchProxy buttonsSwitch = factory.Create<SwitchProxy>(Name + "@swtButtons");
				buttonsSwitch.CurrentIndex = iButtonAmount;

				//Display Name
				LabelProxy displayNameLabel = factory.Create<LabelProxy>(Name + "@lblBuildingName");
				displayNameLabel.Text = sDisplayName;

				SwitchProxy buildingLevelUpSwitch = factory.Create<SwitchProxy>(Name + "@swtBuildingLevel");
				// swtBuildingLevel index 0 shows the level number, and index 1 is used for level
				// 0.
				if (iEntityLevel > 0)
				{
					LabelProxy buildingLevelLabel = factory.Create<LabelProxy>(Name + "@lblBuildingLevel");
					buildingLevelLabel.Text = iEntityLevel.ToString();
					buildingLevelUpSwitch.CurrentIndex = 0;
				} else
				{
					buildingLevelUpSwitch.CurrentIndex = 1;
				}

				//left - still specific as this is already placed in the window, but should better be done generally
				UpdateCircleButton(factory, EButtons.LEFT, eButtonActionLeft);
				// Left-slot enabling: collect depends on CanCollectResources, and every other
				// action is enabled. For fuel rods, the left counter is replaced by the base's
				// current fuel rod use count, which is read only when a GameBase is loaded.
				if (eButtonActionLeft == EButtonAction.COLLECT_RESOURCES)
				{
					SetCircleButtonEnabled(factory, EButtons.LEFT, bBtnResourceCollectionEnabled);
				} else if (eButtonActionLeft == EButtonAction.USE_FUEL_ROD)
				{
					int iFuelRodTotalAmount;
					if (UI.View.GameBase != null)
					{
						iAvailableItemsCountLeftSide = (int)UI.View.GameBase.GetCurrentFuelRodUseCount(out iFuelRodTotalAmount);
					}
					SetCircleButtonEnabled(factory, EButtons.LEFT, true);
				} else
				{
					SetCircleButtonEnabled(factory, EButtons.LEFT, true);
				}

				// right
				if (UI.View.CurrentSupportInfo != null)
				{
					// show count of remaining sendable support
					LabelProxy supportSentLabel = factory.Create<LabelProxy>(string.Format("{0}@lblSupportSendable", Name));
					supportSentLabel.Text = "XPercent".TranslateFormat(UI.View.CurrentSupportInfo.SupportStrengthPercent.ToString());
					// Remaining support is SupportLimit − SupportSent. When a GameBase is loaded,
					// a remainder of 1 is shown as 0. For example, limit 3 and sent 2 gives 0
					// there and 1 elsewhere. The label is visible only while the right slot is
					// SUPPORT_BASE.
					int supportLeft = UI.View.CurrentSupportInfo.SupportLimit - UI.View.CurrentSupportInfo.SupportSent;
					// change count for gamebase to only differentiate between the cases 0 and != 0 for easy use of the button enabled switch
					if (supportLeft == 1 && UI.View.GameBase != null)
					{
						supportLeft = 0;
					}
					UpdateButtonLabel(factory, EButtons.RIGHT, eButtonActionRight == EButtonAction.SUPPORT_BASE, supportLeft.ToString());
				}



				// When right is level-up, right and center share the level-up enabled flag, so
				// neither can start a level-up the building cannot take.
				UpdateCircleButton(factory, EButtons.RIGHT, eButtonActionRight);
				UpdateCircleButton(factory, EButtons.CENTER, eButtonActionCenter);
				if (eButtonActionRight == EButtonAction.BUILDING_LEVEL_UP)
				{
					//prevent instant level up
					SetCircleButtonEnabled(factory, EButtons.RIGHT, bBtnBuildingLevelUpEnabled);
					SetCircleButtonEnabled(factory, EButtons.CENTER, bBtnBuildingLevelUpEnabled);
				} else
				{
					// The capacity shop is enabled only when GetExtendCurrentStorageCapStatus
					// returns Ok. The disabled-click handler explains the other statuses.
					if (eButtonActionRight == EButtonAction.OPEN_CAPACITY_SHOP)
					{
						int iMaxCapDiff;
						SetCircleButtonEnabled(factory, EButtons.RIGHT, DataManager.OwnPlayer.GetExtendCurrentStorageCapStatus(out iMaxCapDiff) == EExtendResourceCapStatus.Ok);
					} else
					{
						SetCircleButtonEnabled(factory, EButtons.RIGHT, true);
					}

					if (eButtonActionCenter == EButtonAction.BUILDING_LEVEL_UP)
					{
						SetCircleButtonEnabled(factory, EButtons.CENTER, bBtnBuildingLevelUpEnabled);
					} else
					{
						SetCircleButtonEnabled(factory, EButtons.CENTER, true);
					}
				}

				// A center collect button, from a resource building with neither unlock, overrides
				// the enabling above with CanCollectResources.
				if (eButtonActionCenter == EButtonAction.COLLECT_RESOURCES)
				{
					SetCircleButtonEnabled(factory, EButtons.CENTER, bBtnResourceCollectionEnabled);
				}
				UpdateCircleButton(factory, EButtons.INFO, EButtonAction.INFO);
				// Abort and speedup are pushed on every run, even with NONE, so their entries in
				// m_LookupButtonAction follow the layout. The textures for these two slots are
				// fixed by slot, not by action.
				UpdateCircleButton(factory, EButtons.ABORT, eButtonActionAbort);
				UpdateCircleButton(factory, EButtons.SPEEDUP, eButtonActionSpeedup);

				// Reset to the priced variant here. The dynamic updates switch it to index 1 when
				// the speedup costs nothing.
				SwitchProxy speedUpSwitch = factory.Create<SwitchProxy>(Name + "@swtFreeSpeedup");
				speedUpSwitch.CurrentIndex = 0;

				if (bBuildingConstructionVisible)
				{
					UpdateBuildingConstructionDynamicElements(factory);
				}

				if (bUnitProductionVisible)
				{
					UpdateUnitProductionDynamicElements(factory);
				}

				// A burning fuel rod re-points abort and speedup to the fuel rod actions after the
				// generic update, so clicks on them cancel or finish the burn.
				if (bBurnFuelRodVisible)
				{
					UpdateCircleButton(factory, EButtons.ABORT, EButtonAction.CANCEL_USE_FUEL_ROD);
					UpdateCircleButton(factory, EButtons.SPEEDUP, EButtonAction.FINISH_USE_FUEL_ROD);
					UpdateFuelRodBurnDynamicElements(factory);
				}

				// Index 1 shows the storage countdown. It is filled at once instead of waiting for
				// the next tick.
				SwitchProxy collectResourceStorageTimerSwitch = factory.Create<SwitchProxy>(string.Format("{0}@swtTimeUntilStorageFull", Name));
				if (bShowResourceStorageFullTimer)
				{
					collectResourceStorageTimerSwitch.CurrentIndex = 1;
					UpdateResourceStorageFullTimer(factory);
				} else
				{
					collectResourceStorageTimerSwitch.CurrentIndex = 0;
				}

				// The left counter is hidden when the count is zero or negative.
				UpdateButtonCounter(factory, EButtons.LEFT, iAvailableItemsCountLeftSide > 0, iAvailableItemsCountLeftSide);

				SwitchProxy checkmarkVisibleSwitch = factory.Create<SwitchProxy>(string.Format("{0}@swtRightButtonCheckmarkVisible", Name));
				checkmarkVisibleSwitch.CurrentIndex = bRightButtonCheckmarkVisible ? 1 : 0;

				SwitchProxy checkmarkTypeSwitch = factory.Create<SwitchProxy>(string.Format("{0}@swtRightButtonCheckmarkType", Name));
				checkmarkTypeSwitch.CurrentIndex = iSwtRightButtonCheckmarkTypeIndex;
			});
		}

		/// <summary>
		/// Method that takes care of updating the button according to the passed action.
		/// </summary>
		private void UpdateCircleButton(ProxyFactory _factory, EButtons _eLeftCircleButton, EButtonAction _eButtonAction)
		{
			// Slots without a layout name are ignored.
			string sButtonLayoutName = GetButtonLayoutName(_eLeftCircleButton);
			if (sButtonLayoutName == null)
			{
				return;
			}
			// Sending textures again is skipped when the slot already holds this action. Collect,
			// support and level-up are the exceptions, because their icons depend on live state
			// (resource type, support strength, HQ level) and are rebuilt on every call.
			if (m_LookupButtonAction.ContainsKey(sButtonLayoutName) && 
			    			m_LookupButtonAction[sButtonLayoutName] == _eButtonAction &&
			    			_eButtonAction != EButtonAction.COLLECT_RESOURCES &&
			    			_eButtonAction != EButtonAction.SUPPORT_BASE &&
			    			_eButtonAction != EButtonAction.BUILDING_LEVEL_UP)
			{
				return; // nothing to update
			}
			// This entry is recorded before the textures are chosen, and it is what makes clicks
			// on the slot reach the new action.
			m_LookupButtonAction[sButtonLayoutName] = _eButtonAction;


			string sTextureName = "";
			string sHighlightTextureName = "";
			string sDisabledTextureName = "";
			string sPressedTextureName = "";

			// depending on the action, this is the spacing of the icon within in the buttons
			Measure margin = new Measure { Unit = Unit.ScaledPoint, Count = 0 };

			// Abort and speedup slots use fixed icons whatever action they carry, and other slots
			// choose icons by action. An action without a case, such as NONE, leaves all four
			// textures empty.
			switch (_eLeftCircleButton)
			{
				case EButtons.SPEEDUP:
					sTextureName = "IconSpeedupUpgradeNormal";
					sHighlightTextureName = sPressedTextureName = "IconSpeedupUpgradeNormal";
					sDisabledTextureName = "IconSpeedupUpgradeNormal";
					break;
				case EButtons.ABORT:
					sTextureName = "IconCancelNormal";
					sHighlightTextureName = sPressedTextureName = "IconCancelPressed";
					sDisabledTextureName = "IconCancelDisabled";
					break;
				default:
					switch (_eButtonAction)
					{
						case EButtonAction.INFO:
							sTextureName = "BtnIconInfoNormal";
							sHighlightTextureName = sPressedTextureName = "BtnIconInfoPressed";
							sDisabledTextureName = "BtnIconInfoDisabled";
							break;
						case EButtonAction.SPEEDUP_UNIT_RESEARCH:
						case EButtonAction.SPEEDUP_BUILDING_CONSTRUCTION:
							sTextureName = "IconSpeedupUpgradeNormal";
							sHighlightTextureName = sPressedTextureName = "IconSpeedupUpgradeNormal";
							sDisabledTextureName = "IconSpeedupUpgradeNormal";
							break;
						case EButtonAction.BUILDING_LEVEL_UP:
							{
								VisBuilding visBuilding = m_VisEntity as VisBuilding;
								int currentHQLevel = DataManager.OwnPlayer.GetMainBase().PlayerHqLevel;
								// The warning icon shows when the building level exceeds the HQ
								// level, or equals it while BuildStartStep > -1 and no
								// construction runs. For example, HQ 5 and a level-5 building with
								// BuildStartStep 0 gets the warning. && binds tighter than ||, so
								// the last three conditions form one group.
								if (visBuilding.BuildingObject.UpgradeLevel > currentHQLevel ||
								    visBuilding.BuildingObject.UpgradeLevel == currentHQLevel && visBuilding.BuildingObject.BuildStartStep > -1 &&
								    !visBuilding.BuildingObject.IsConstructionRunning)
								{
									sTextureName = "IconUpgradeObjectWarning";
									sHighlightTextureName = sPressedTextureName = "IconUpgradeObjectWarningPressed";
								} else
								{
									sTextureName = "BtnIconUpgradeObjectNormal";
									sHighlightTextureName = sPressedTextureName = "BtnIconUpgradeObjectPressed";

								}
								sDisabledTextureName = "BtnIconUpgradeObjectDisabled";
							}
							break;
						case EButtonAction.COLLECT_RESOURCES:
							{
								VisBuilding visBuilding = m_VisEntity as VisBuilding;
								string resName = "";
								string resDisableName = "";
								switch (visBuilding.BuildingObject.GetResourceProductionType())
								{
									case EResourceType.GrindResource:
										resName = "IconGrindingResourceResBar";
										resDisableName = "IconGrindingResourceResBarDisabled";
										break;
									case EResourceType.ProgressResource:
										resName = "IconProgressionResBar";
										resDisableName = "IconProgressionResourceResBarDisabled";
										break;
									case EResourceType.SpeedupResource:
										resName = "IconSpeedUpResBar";
										resDisableName = "IconSpeedUpResourceResBarDisabled";
										break;
								}
								sTextureName = resName;
								sHighlightTextureName = sPressedTextureName = resName;
								sDisabledTextureName = resDisableName;
								// Resource icons are drawn with a margin of 5 scaled points on
								// every side, and all other icons use 0.
								margin.Count = 5;
							}
							break;
						case EButtonAction.REBUILD_UNITS:
							sTextureName = "BtnIconRebuildUnitNormal";
							sHighlightTextureName = sPressedTextureName = "BtnIconRebuildUnitPressed";
							sDisabledTextureName = "BtnIconRebuildUnitDisabled";
							break;
						case EButtonAction.UNIT_RESEARCH_DEFENSE:
						case EButtonAction.UNIT_RESEARCH_OFFENSE:
							sTextureName = "BtnIconUpgradeUnitNormal";
							sHighlightTextureName = sPressedTextureName = "BtnIconUpgradeUnitPressed";
							sDisabledTextureName = "BtnIconUpgradeUnitDisabled";
							break;
						case EButtonAction.USE_FUEL_ROD:
							sTextureName = "BtnIconEnergyNormal";
							sHighlightTextureName = sPressedTextureName = "BtnIconEnergyPressed";
							sDisabledTextureName = "BtnIconEnergyDisabled";
							break;
						case EButtonAction.OPEN_CAPACITY_SHOP:
							// The capacity shop uses one texture for all four button states.
							sTextureName = sHighlightTextureName = sPressedTextureName = sDisabledTextureName = "IconStorage";
							break;
						case EButtonAction.SUPPORT_BASE:
							SupportInfoResult supportInfo = UI.View.CurrentSupportInfo;
							if (supportInfo != null)
							{
								// The support icon depends on the strength percent and on whether
								// the current base already has support. Without support info, the
								// textures stay empty.
								SupportIcons.ButtonIcon buttonIcon = SupportIcons.GetButtonTextureBySupportStrength(supportInfo.SupportStrengthPercent, DataManager.Support.HasSupport(UI.View.CurrentBaseId));
								sTextureName = buttonIcon.BtnTextureNormal;
								sHighlightTextureName = buttonIcon.BtnTextureHighlight;
								sPressedTextureName = buttonIcon.BtnTextureHighlight;
								sDisabledTextureName = buttonIcon.BtnTextureDisabled;
								// text in the button is added in UpdateLayout
							}
							break;
					}
					break;
			}

			// Each button has four bitmap children (normal, pressed, highlight, disabled), and all
			// of them get a texture and the same margin.
			string sButtonName = string.Format("{0}@{1}", Name, sButtonLayoutName);

			BitmapProxy imgNormal = _factory.Create<BitmapProxy>(string.Format("{0}.imgNormal", sButtonName));
			imgNormal.Texture = sTextureName;
			imgNormal.MarginLeft = imgNormal.MarginRight = imgNormal.MarginTop = imgNormal.MarginBottom = margin;
			BitmapProxy imgPressed = _factory.Create<BitmapProxy>(string.Format("{0}.imgPressed", sButtonName));
			imgPressed.Texture = sPressedTextureName;
			imgPressed.MarginLeft = imgPressed.MarginRight = imgPressed.MarginTop = imgPressed.MarginBottom = margin;
			BitmapProxy imgHighlight = _factory.Create<BitmapProxy>(string.Format("{0}.imgHighlight", sButtonName));
			imgHighlight.Texture = sHighlightTextureName;
			imgHighlight.MarginLeft = imgHighlight.MarginRight = imgHighlight.MarginTop = imgHighlight.MarginBottom = margin;
			BitmapProxy imgDisabled = _factory.Create<BitmapProxy>(string.Format("{0}.imgDisabled", sButtonName));
			imgDisabled.Texture = sDisabledTextureName;
			imgDisabled.MarginLeft = imgDisabled.MarginRight = imgDisabled.MarginTop = imgDisabled.MarginBottom = margin;

		}

		/// <summary>
		/// Formats the number and passes it to UpdateButtonLabel.
		/// </summary>
		private void UpdateButtonCounter(ProxyFactory _factory, EButtons _eCircleButton, bool _bVisible, int _iNumber)
		{
			UpdateButtonLabel(_factory, _eCircleButton, _bVisible, _iNumber.ToString());
		}

		/// <summary>
		/// Toggles a slot's counter switch, and sets its label text only when it is visible. Slots
		/// without a counter switch (abort, speedup, info) are ignored.
		/// </summary>
		private void UpdateButtonLabel(ProxyFactory _factory, EButtons _eCircleButton, bool _bVisible, string _sText)
		{
			string sSwitchName = GetButtonCounterSwitchLayoutName(_eCircleButton);
			if (sSwitchName == null)
			{
				return;
			}

			SwitchProxy swt = _factory.Create<SwitchProxy>(string.Format("{0}@{1}", Name, sSwitchName));
			swt.CurrentIndex = _bVisible ? 1 : 0;
			if (_bVisible)
			{
				LabelProxy lblButtonCounter = _factory.Create<LabelProxy>(string.Format("{0}@{1}.lblButtonCounter", Name, sSwitchName));
				lblButtonCounter.Text = _sText;
			}
		}

		/// <summary>
		/// Icon for the running research: a unit's combat icon or a tactical weapon's research
		/// icon, chosen by the upgrade type decoded through LevelUpgradeId. Returns an empty string
		/// when the type is neither or the master-data lookup finds nothing.
		/// </summary>
		private string GetResearchIconTextureName(ILevelUpgrade currentResearch)
		{
			string sResearchIcon = "";

			LevelUpgradeId levelUpgradeId = new LevelUpgradeId(currentResearch.UpgradeIdAndType);
			switch (levelUpgradeId.UpgradeType)
			{
				case EUpgradeType.UnitLevel:
					MDUnit mdUnit = MDMain.Instance.Units.GetByKey((EUnitType)currentResearch.GetMDUnitId());
					if (mdUnit != null)
					{
						sResearchIcon = mdUnit.Visuals.IconCombat;
					}
					break;
				case EUpgradeType.TacticalWeapon:
					MDTacticalWeapon mdTactWeap = MDMain.Instance.TacticalWeapons.GetByKey((ETacticalWeapon)currentResearch.GetMDTacticlaWeaponId());
					if (mdTactWeap != null)
					{
						sResearchIcon = mdTactWeap.Visuals.IconResearch;
					}
					break;
			}
			return sResearchIcon;
		}

		#region update

		/// <summary>
		/// Moves the window to the building's screen position, lifted in world space by a quarter
		/// of the grid resolution's Y. It returns early while the window is closed, which is why
		/// Open calls it after opening.
		/// </summary>
		private void UpdatePosition()
		{
			if (!IsOpen)
			{
				return;
			}

			Vector2 screen = UI.View.ConvertWorldToScreen(m_VisEntity.PositionWorld + new Vector3(0, UI.View.GridResolution.Y / 4.0f, 0), false);

			NuiManager.Instance.SendUpdate((ProxyFactory factory) =>
			{
				WindowProxy window = factory.Create<WindowProxy>(Name + "@");
				window.TranslationX = new Measure {Count = screen.X, Unit = Unit.Pixel};
				window.TranslationY = new Measure {Count = screen.Y, Unit = Unit.Pixel};
				// Requests a SizeChanged event, which OnSizeChanged handles to recompute the
				// screen placement for the new position.
				window.SendSizeChangedEvent();
			});
		}

		private void UpdateScale()
		{
			if (!IsOpen)
			{
				return;
			}

			// The scale follows the camera zoom, interpolated between 1.2 and 0.9 by ZoomFactor.
			float fScale = MathTools.Lerp(1.2f, 0.9f, UI.View.Camera.ZoomFactor);

			NuiManager.Instance.SendUpdate((ProxyFactory factory) =>
			{
				WindowProxy window = factory.Create<WindowProxy>(string.Format("{0}@", Name));
				window.Scale = new Vector2(fScale, fScale);
			});
		}

		// Update dynamic elements like remaining time and gauge
		private void UpdateBuildingConstructionDynamicElements(ProxyFactory _factory)
		{
			// Fills the busy panel for a construction: time left, progress, speedup cost and its
			// color. UpdateLayout calls it, and so does every tick while BuildStartStep > 0.
			if (m_VisEntity != null)
			{
				VisBuilding visBuilding = (VisBuilding)m_VisEntity;
				IPlayer player = DataManager.OwnPlayer;
				// Times and costs come from the currently viewed base, not the main base.
				IBase currentBase = player.GetBase(UI.View.CurrentBaseId);

				int iTechLevel = visBuilding.BuildingObject.UpgradeLevel;
				int timeLeft = currentBase.GetBuildingConstructionTimeLeftForTechLevel(visBuilding.BuildingObject, iTechLevel);

				// get agregate costs
				int buildTime = 0;
				currentBase.GetBuildingConstructionCosts(visBuilding.BuildingObject, out buildTime);

				string sTimeLeft = Time.FormatSeconds(timeLeft);

				LabelProxy lblTimeLeft = _factory.Create<LabelProxy>(Name + ".grpBody.swtBusy@progressBar.lblTimeLeft");
				lblTimeLeft.Text = sTimeLeft;

				SliderProxy sliderProgress = _factory.Create<SliderProxy>(Name + ".grpBody.swtBusy@sliderConstructionProgress");
				// Progress is 100 − timeLeft / buildTime · 100, rounded by Convert.ToInt32. For
				// example, 30 s left of 120 gives 75. Zero time left or zero build time shows 100
				// and avoids dividing by zero.
				if (timeLeft == 0 || buildTime == 0)
				{
					sliderProgress.Value = 100;
				} else
				{
					sliderProgress.Value = 100 - Convert.ToInt32(timeLeft / (double)buildTime * 100);
				}

				// Restarts the countdown sound on each call during the last three seconds (1 to 3
				// s left).
				if (timeLeft <= 3 && timeLeft > 0)
				{
					m_LevelUpCounterSoundNode.Start(SyraLin.Sound.Node.EStartMode.RestartIfStarted);
				}

				long iPremiumCost = MDTimeExchange.GetConstructionPremiumExchange(timeLeft);
				LabelProxy lblSpeedupCost = _factory.Create<LabelProxy>(Name + ".grpBody.swtBusy@lblSpeedupCost");
				lblSpeedupCost.Text = Numbers.Format(iPremiumCost);

				SwitchProxy speedUpSwitch = _factory.Create<SwitchProxy>(Name + "@swtFreeSpeedup");
				// swtFreeSpeedup index 1 marks a free speedup (cost 0), and index 0 shows the
				// priced one.
				speedUpSwitch.CurrentIndex = iPremiumCost > 0 ? 0 : 1;

				// The cost is shown white when the spendable premium currency covers it and red
				// otherwise.
				if (iPremiumCost <= DataManager.User.Inventory.GetSpendablePremiumCurrency())
				{
					lblSpeedupCost.TextColor = "CodeWhite";
				} else
				{
					lblSpeedupCost.TextColor = "CodeRed";
				}
			}
		}

		/// <summary>
		/// Busy panel for a running unit or tactical weapon research. The remaining time comes from
		/// the player, and the total time is the cost lookup for the next researchable level of the
		/// researched item in the main base.
		/// </summary>
		private void UpdateUnitProductionDynamicElements(ProxyFactory _factory)
		{
			if (m_VisEntity != null)
			{
				IPlayer player = DataManager.OwnPlayer;
				IBase mainBase = player.GetBase(player.MainBase);

				long remainingResearchTime = 0;
				int researchTime = 0;
				long iPremiumCost = 0;
				if (m_VisEntity.Type == EEntityType.Building)
				{
					VisBuilding visBuilding = m_VisEntity as VisBuilding;
					IBuilding building = visBuilding.BuildingObject;
					// check if building is in research
					bool bOffenseResearch = building.IsOffenseResearch();
					bool bDefenseResearch = building.IsDefenseResearch();
					ELevelUpResearchType researchType = ELevelUpResearchType.None;
					if (bOffenseResearch)
					{
						researchType = ELevelUpResearchType.Offense;
					} else if (bDefenseResearch)
					{
						researchType = ELevelUpResearchType.Defense;
					}
					if (researchType != ELevelUpResearchType.None)
					{
						remainingResearchTime = player.GetCurrentResearchRemainingTimeSeconds(researchType);
						ILevelUpgrade researchingUpgrade = player.GetCurrentResearchInProgress(researchType);
						LevelUpgradeId researchId = new LevelUpgradeId(researchingUpgrade.UpgradeIdAndType);
						short researchLevel = 0;
						short maxLevel = 0;
						switch (researchId.UpgradeType)
						{
							case EUpgradeType.UnitLevel:
								mainBase.GetUnitNextResearchableLevel(researchId.MDBId, out researchLevel, out maxLevel);
								mainBase.GetUnitLevelUpCosts(researchId.MDBId, researchLevel, out researchTime);
								iPremiumCost = MDTimeExchange.GetResearchPremiumExchange(remainingResearchTime);
								break;
							case EUpgradeType.TacticalWeapon:
								mainBase.GetTacticalWeaponNextResearchableLevel(researchId.MDBId, out researchLevel, out maxLevel);
								mainBase.GetTacticalWeaponLevelUpCosts(researchId.MDBId, researchLevel, out researchTime);
								iPremiumCost = MDTimeExchange.GetResearchPremiumExchange(remainingResearchTime);
								break;
						}
					}
				}

				if (remainingResearchTime <= 3 && remainingResearchTime > 0)
				{
					m_LevelUpCounterSoundNode.Start(SyraLin.Sound.Node.EStartMode.RestartIfStarted);
				}

				string remainingTimeIsString = Time.FormatSeconds(remainingResearchTime);
				LabelProxy buildingProgressLabel = _factory.Create<LabelProxy>(Name + ".grpBody.swtBusy@progressBar.lblTimeLeft");
				buildingProgressLabel.Text = remainingTimeIsString;

				SliderProxy buildingProgress = _factory.Create<SliderProxy>(Name + ".grpBody.swtBusy@sliderConstructionProgress");
				// Progress is capped: remaining / total · 100 is limited to 100 before
				// subtracting, then truncated by the int cast. For example, 50 s of 200 gives 75,
				// and a remaining time above the total gives 0.
				buildingProgress.Value = 100 - (int)Math.Min((double)remainingResearchTime / (double)researchTime * 100.0, 100.0);

				LabelProxy lblSpeedupCost = _factory.Create<LabelProxy>(Name + ".grpBody.swtBusy@lblSpeedupCost");
				lblSpeedupCost.Text = Numbers.Format(iPremiumCost);

				SwitchProxy speedUpSwitch = _factory.Create<SwitchProxy>(Name + "@swtFreeSpeedup");
				speedUpSwitch.CurrentIndex = iPremiumCost > 0 ? 0 : 1;

				if (iPremiumCost <= DataManager.User.Inventory.GetSpendablePremiumCurrency())
				{
					lblSpeedupCost.TextColor = "CodeWhite";
				} else
				{
					lblSpeedupCost.TextColor = "CodeRed";
				}
			}
		}

		/// <summary>
		/// Busy panel for a burning fuel rod. Progress is measured against the world's configured
		/// burn length, and the finish cost is priced by the building's level and the remaining
		/// time.
		/// </summary>
		private void UpdateFuelRodBurnDynamicElements(ProxyFactory _factory)
		{
			//the currently selected building must stay the same i.e. player is not clicked away
			if (m_VisEntity != null && m_VisEntity.Type == EEntityType.Building)
			{
				IPlayer player = DataManager.OwnPlayer;
				if (player != null)
				{
					IBase mainBase = player.GetBase(player.MainBase);
					if (mainBase != null)
					{
						long FuelRodRemainingTime = mainBase.GetRemainingFuelRodBurnTimeInSeconds();
						int FuelRodTotalBurnTime = DataManager.World.WorldConfig.PlayerBaseFuelRodUseSeconds;

						if (FuelRodRemainingTime <= 3 && FuelRodRemainingTime > 0)
						{
							m_LevelUpCounterSoundNode.Start(SyraLin.Sound.Node.EStartMode.RestartIfStarted);
						}

						// update fuelrod status
						string remainingTimeIsString = Time.FormatSeconds(FuelRodRemainingTime);
						LabelProxy buildingProgressLabel = _factory.Create<LabelProxy>(Name + ".grpBody.swtBusy@progressBar.lblTimeLeft");
						buildingProgressLabel.Text = remainingTimeIsString;

						SwitchProxy isUnitUpgradeSwitch = _factory.Create<SwitchProxy>(Name + "@swtIsUnitUpgrade");
						isUnitUpgradeSwitch.CurrentIndex = 0;

						SliderProxy buildingProgress = _factory.Create<SliderProxy>(Name + ".grpBody.swtBusy@sliderConstructionProgress");
						// For example, 600 s left of 3600 gives 100 − 17 = 83, since 16.67 is
						// rounded by Convert.ToInt32.
						buildingProgress.Value = 100 - Convert.ToInt32(FuelRodRemainingTime / (double)FuelRodTotalBurnTime * 100);

						SwitchProxy speedUpSwitch = _factory.Create<SwitchProxy>(Name + "@swtFreeSpeedup");
						speedUpSwitch.CurrentIndex = m_iCurrentFuelRodBurnPremiumCost > 0 ? 0 : 1;

						// Kept in the field because UseFuelRodFinishConfirmed sends this value
						// when the player confirms.
						m_iCurrentFuelRodBurnPremiumCost = (long)MDMain.Instance.Exchange.GetCostFromFuelRodBurnExchangeRateForTime(EResourceType.Premium, ((VisBuilding)m_VisEntity).BuildingObject.UpgradeLevel, FuelRodRemainingTime);
						LabelProxy lblSpeedupCost = _factory.Create<LabelProxy>(Name + ".grpBody.swtBusy@lblSpeedupCost");
						lblSpeedupCost.Text = Numbers.Format(m_iCurrentFuelRodBurnPremiumCost);
						if (m_iCurrentFuelRodBurnPremiumCost <= DataManager.User.Inventory.GetSpendablePremiumCurrency())
						{
							lblSpeedupCost.TextColor = "CodeWhite";
						} else
						{
							lblSpeedupCost.TextColor = "CodeRed";
						}
					}
				}
			}
		}

		/// <summary>
		/// Storage-full countdown for resource buildings. A time of zero or less, including the
		/// case with no attached building, shows "0" in red.
		/// </summary>
		private void UpdateResourceStorageFullTimer(ProxyFactory _factory)
		{
			long timeInSeconds = 0;
			if (m_VisEntity != null && m_VisEntity.Type == EEntityType.Building)
			{
				VisBuilding visBuilding = m_VisEntity as VisBuilding;
				timeInSeconds = visBuilding.BuildingObject.GetTimeUntilStorageFullSeconds();
			}
			string sTimeUntilGlobalStorageFullString, sColor;
			if (timeInSeconds <= 0)
			{
				sColor = "CodeRed";
				sTimeUntilGlobalStorageFullString = "0";
			}
			else
			{
				sColor = "CodeWhite";
				sTimeUntilGlobalStorageFullString = Time.FormatSeconds(timeInSeconds);
			}
			LabelProxy lblTimeUntilStorageFull = _factory.Create<LabelProxy>(string.Format("{0}@lblTimeUntilStorageFull", Name));
			lblTimeUntilStorageFull.Text = sTimeUntilGlobalStorageFullString;
			lblTimeUntilStorageFull.Color = sColor;
		}

		/// <summary>
		/// Enables or disables a slot's whole button. Slots without a layout name are ignored.
		/// </summary>
		private void SetCircleButtonEnabled(ProxyFactory _factory, EButtons _eLeftCircleButton, bool _bEnabled)
		{
			string sButtonLayoutName = GetButtonLayoutName(_eLeftCircleButton);
			if (sButtonLayoutName != null)
			{
				ButtonProxy btn = _factory.Create<ButtonProxy>(string.Format("{0}@{1}", Name, sButtonLayoutName));
				btn.Enabled = _bEnabled;
			}
		}

		#endregion

		#region Events

		/// <summary>
		/// Zoom changes both where the building projects on screen and the menu's scale.
		/// </summary>
		public override void OnCameraZoomFactorChanged()
		{
			base.OnCameraZoomFactorChanged();
			// this takes care of the dynamic tracking of the context menu window

			UpdatePosition();
			UpdateScale();
		}

		/// <summary>
		/// Panning only moves the projection, so the scale is left as it is.
		/// </summary>
		public override void OnCameraPositionChanged()
		{
			base.OnCameraPositionChanged();
			// this takes care of the dynamic tracking of the context menu window

			UpdatePosition();
		}

		private void OnPositionWorldChanged()
		{
			UpdatePosition();
		}

		/// <summary>
		/// Support info drives the support button icon, the remaining count and the checkmark, so
		/// the whole layout is rebuilt.
		/// </summary>
		private void OnSupportInfoChanged(SupportInfoResult _supportResult)
		{
			UpdateLayout();
		}

		/// <summary>
		/// Per-tick refresh of live values, without reassigning slot actions. One building kind
		/// applies per tick, because resource, offense research, defense research and nuclear plant
		/// are tested in that order with else-if. The research, fuel rod and storage-timer updates
		/// run after the health bar, in the same batch.
		/// </summary>
		public override void OnUIUpdateTick()
		{
			base.OnUIUpdateTick();
			//the currently selected building must stay the same i.e. player is not clicked away
			if (m_VisEntity == null)
			{
				return;
			}
			NuiManager.Instance.SendUpdate((ProxyFactory factory) =>
			{
				bool bShowBuildingStatus = false;
				bool bShowFuelRodStatus = false;
				bool bShowResourceStorageFullTimer = false;

				VisBuilding visBuilding = (VisBuilding)m_VisEntity;
				if (!visBuilding.IsDisposed)
				{
					IBuilding building = visBuilding.BuildingObject;
					// if the building is in construction, update the labels
					if (building.BuildStartStep > 0)
					{
						UpdateBuildingConstructionDynamicElements(factory);
					}

					// The collect button follows CanCollectResources on every tick, so it turns
					// off as soon as nothing can be collected.
					if (building.IsResourceBuilding())
					{
						// The collect button on the top right corner has to be disable once a building is storage full
						bool bCollectResourceEnabled = visBuilding.BuildingObject.CanCollectResources();
						SetCircleButtonEnabled(factory, EButtons.LEFT, bCollectResourceEnabled);
						bShowResourceStorageFullTimer = true;
					} else if (building.IsOffenseResearch())
					{
						ILevelUpgrade currentResearch = DataManager.OwnPlayer.GetCurrentResearchInProgress(ELevelUpResearchType.Offense);
						if (currentResearch != null)
						{
							bShowBuildingStatus = true;
						}
					} else if (building.IsDefenseResearch())
					{
						ILevelUpgrade currentResearch = DataManager.OwnPlayer.GetCurrentResearchInProgress(ELevelUpResearchType.Defense);
						if (currentResearch != null)
						{
							bShowBuildingStatus = true;
						}
					} else if (building.IsNuclearPowerPlant())
					{
						IPlayer player = DataManager.OwnPlayer;
						if (player != null)
						{
							IBase mainBase = player.GetBase(player.MainBase);
							if (mainBase != null && mainBase.FuelRodActiveSlotStartStep > 0)
							{
								bShowFuelRodStatus = true;
							}
						}
					}

					// Below full health only the slider value is refreshed. At full health the bar
					// is hidden.
					double fHitPointRatio = visBuilding.HealthRatio;
					if (fHitPointRatio < 1)
					{
						SliderProxy healthSlider = factory.Create<SliderProxy>(Name + "@sliderHealthBar.sliderConstructionProgress");
						healthSlider.Value = (int)(fHitPointRatio * 100);
					} else
					{
						SwitchProxy healthSwitch = factory.Create<SwitchProxy>(Name + "@swtHealthbarVisible");
						healthSwitch.CurrentIndex = 0;
					}
				}

				if (bShowBuildingStatus)
				{
					UpdateUnitProductionDynamicElements(factory);
				}
				if (bShowFuelRodStatus)
				{
					UpdateFuelRodBurnDynamicElements(factory);
				}
				if (bShowResourceStorageFullTimer)
				{
					UpdateResourceStorageFullTimer(factory);
				}
			});
		}

		/// <summary>
		/// Turns the clicked element into its current action and dispatches it. Unknown sources
		/// give NONE and do nothing. The enabled flag is passed on, so each handler decides what a
		/// disabled press means.
		/// </summary>
		private void OnButtonClicked(EventProperties _eventProperties, bool _bButtonEnabled)
		{
			EButtonAction eButtonAction = GetButtonActionFromEvent(_eventProperties);
			switch (eButtonAction)
			{
				case EButtonAction.INFO :
					OnClickBuildingInfo(_bButtonEnabled);
					break;
				case EButtonAction.CANCEL_BUILDING_CONSTRUCTION :
					OnClickCancelBuildingConstruction(_bButtonEnabled);
					break;
				case EButtonAction.SPEEDUP_BUILDING_CONSTRUCTION :
					OnClickSpeedUpBuildingConstruction(_bButtonEnabled);
					break;
				case EButtonAction.BUILDING_LEVEL_UP :
					OnClickBuildingLevelUp(_bButtonEnabled);
					break;
				case EButtonAction.COLLECT_RESOURCES:
					OnClickCollectResources(_bButtonEnabled);
					break;
				case EButtonAction.UNIT_RESEARCH_DEFENSE :
					OnClickResearchDefense(_bButtonEnabled);
					break;
				case EButtonAction.UNIT_RESEARCH_OFFENSE :
					OnClickResearchOffense(_bButtonEnabled);
					break;
				case EButtonAction.CANCEL_UNIT_LEVEL_UP :
					OnClickCancelUnitLevelUp(_bButtonEnabled);
					break;
				case EButtonAction.SPEEDUP_UNIT_RESEARCH :
					OnClickSpeedupUnitResearch(_bButtonEnabled);
					break;
				case EButtonAction.USE_FUEL_ROD:
					OnClickUseFuelRod(_bButtonEnabled);
					break;
				case EButtonAction.SUPPORT_BASE:
					OnClickOpenSupportWindow(_bButtonEnabled);
					break;
				case EButtonAction.FINISH_USE_FUEL_ROD:
					OnClickSpeedupFuelRodBurn(_bButtonEnabled);
					break;
				case EButtonAction.CANCEL_USE_FUEL_ROD:
					OnClickCancelFuelRodBurn(_bButtonEnabled);
					break;
				case EButtonAction.OPEN_CAPACITY_SHOP:
					OnClickOpenCapacityShop(_bButtonEnabled);
					break;
			}
		}

		private void OnClickUseFuelRod(bool _bButtonEnabled)
		{
			if (!_bButtonEnabled)
			{
				return;
			}
			UI.OpenUseFuelRodInformationWindow();
		}

		private void OnClickOpenSupportWindow(bool _bButtonEnabled)
		{
			if (!_bButtonEnabled)
			{
				return;
			}
			UI.OpenSupportMenuWindow(UI.View.CurrentBaseId, UI.View.CurrentBaseType);
		}

		/// <summary>
		/// Opens the level-up confirmation for the research queue this building owns, if something
		/// is being researched in it.
		/// </summary>
		private void OnClickSpeedupUnitResearch(bool _bButtonEnabled)
		{
			if (!_bButtonEnabled)
			{
				return;
			}
			if (m_VisEntity != null && m_VisEntity.Type == EEntityType.Building)
			{
				VisBuilding visBuilding = m_VisEntity as VisBuilding;
				IBuilding building = visBuilding.BuildingObject;

				ELevelUpResearchType eResearchType = ELevelUpResearchType.None;
				if (building.IsOffenseResearch())
				{
					eResearchType = ELevelUpResearchType.Offense;
				} else if (building.IsDefenseResearch())
				{
					eResearchType = ELevelUpResearchType.Defense;
				}
				if (eResearchType != ELevelUpResearchType.None)
				{
					IPlayer ownPlayer = DataManager.OwnPlayer;
					ILevelUpgrade levelUpgrade = ownPlayer.GetCurrentResearchInProgress(eResearchType);
					if (levelUpgrade != null)

					{
						UI.OpenLevelUpConfirmationWindow(levelUpgrade, eResearchType);
					}
				}
			}
		}

		/// <summary>
		/// Cancels the running research after confirmation. The refund is the progress-resource
		/// part of the costs for the next level (UpgradeLevel + 1), and a missing or non-positive
		/// amount refunds 0.
		/// </summary>
		private void OnClickCancelUnitLevelUp(bool _bButtonEnabled)
		{
			if (!_bButtonEnabled)
			{
				return;
			}
			if (m_VisEntity != null && m_VisEntity.Type == EEntityType.Building)
			{
				IPlayer ownPlayer = DataManager.OwnPlayer;
				IBase currentBase = ownPlayer.GetBase(UI.View.CurrentBaseId);
				if (currentBase != null)
				{
					VisBuilding visBuilding = m_VisEntity as VisBuilding;
					IBuilding building = visBuilding.BuildingObject;

					ILevelUpgrade levelUpgrade = null;
					if (building.IsOffenseResearch())
					{
						levelUpgrade = ownPlayer.GetCurrentResearchInProgress(ELevelUpResearchType.Offense);
					} else if (building.IsDefenseResearch())
					{
						levelUpgrade = ownPlayer.GetCurrentResearchInProgress(ELevelUpResearchType.Defense);
					}

					if (levelUpgrade != null)
					{
						int iRemainingTime;
						MDCollection<EResourceType, MDResourceAmount> costs = null;
						LevelUpgradeId researchId = new LevelUpgradeId(levelUpgrade.UpgradeIdAndType);
						switch (researchId.UpgradeType)
						{
							case EUpgradeType.UnitLevel:
								costs = currentBase.GetUnitLevelUpCosts(researchId.MDBId, levelUpgrade.UpgradeLevel + 1, out iRemainingTime);
								break;
							case EUpgradeType.TacticalWeapon:
								costs = currentBase.GetTacticalWeaponLevelUpCosts(researchId.MDBId, levelUpgrade.UpgradeLevel + 1, out iRemainingTime);
								break;
						}


						MDResourceAmount progressPoints = costs.GetByKey(EResourceType.ProgressResource);
						double fProgressRefund = 0;
						if (progressPoints != null && progressPoints.Amount > 0)
						{
							fProgressRefund = progressPoints.Amount;
						}

						// The base call runs only when the player confirms, using the refund
						// captured above.
						UI.OpenUnitLevelUpCancelWindow(costs, researchId.UpgradeType, (bool result) =>
						{
							if (result)
							{
								Application.Instance.PlaySoundOnce(AudioEvents.ui_cancel);
								currentBase.LevelUpgradeCancel(researchId, fProgressRefund);
							}
						});
					}
				}
			}
		}

		private void OnClickResearchDefense(bool _bButtonEnabled)
		{
			if (!_bButtonEnabled)
			{
				return;
			}
			UI.OpenUnitLevelUpWindow(ELevelUpResearchType.Defense);
		}

		private void OnClickResearchOffense(bool _bButtonEnabled)
		{
			if (!_bButtonEnabled)
			{
				return;
			}
			UI.OpenUnitLevelUpWindow(ELevelUpResearchType.Offense);
		}

		/// <summary>
		/// A disabled press explains that there is nothing to collect. Otherwise a globally full
		/// storage for the produced resource type blocks collection with a message naming that
		/// storage. If not, the viewed base collects and the left button is disabled at once.
		/// </summary>
		private void OnClickCollectResources(bool _bButtonEnabled)
		{
			if (!_bButtonEnabled)
			{
				Application.Instance.MainUI.ShowFadingErrorText("NothingToCollect".Translate(), "CodeRed");
				return;
			}

			if (m_VisEntity != null && m_VisEntity.Type == EEntityType.Building)
			{
				var visBuilding = m_VisEntity as VisBuilding;

				// check if the global storage is full
				if (visBuilding.BuildingObject.GetBuildingCollectResourceState(DataManager.OwnPlayer, visBuilding.LastCollectionTime, true)
				    == EBuildingCollectResourceState.GlobalFull)
				{
					string kindOfStorage = "";
					switch (visBuilding.BuildingObject.GetResourceProductionType())
					{
						case EResourceType.GrindResource:
							kindOfStorage = "GrindStorageName".TranslateFormat();
							break;
						case EResourceType.ProgressResource:
							kindOfStorage = "ProgressStorageName".TranslateFormat();
							break;
						case EResourceType.SpeedupResource:
							kindOfStorage = "SpeedUpStorageName".TranslateFormat();
							break;
					}

					string sErrorMessage = "GlobalStorageFullUpgradeStorageName".TranslateFormat(kindOfStorage);
					Application.Instance.MainUI.ShowFadingErrorText(sErrorMessage, "CodeRed");
					return;
				}

				IBase currentBase = DataManager.OwnPlayer.GetBase(Application.Instance.BaseView.CurrentBaseId);
				currentBase.BuildingCollect(visBuilding.BuildingObject);

				// disable the collect button, even though we might have collected 0
				NuiManager.Instance.SendUpdate((ProxyFactory factory) =>
				{
					// It stays disabled until a later tick finds CanCollectResources true again.
					SetCircleButtonEnabled(factory, EButtons.LEFT, false);
				});
			}
		}

		private void OnClickBuildingInfo(bool _bButtonEnabled)
		{
			if (!_bButtonEnabled)
			{
				return;
			}
			if (m_VisEntity != null)
			{
				UI.OpenBuildingInformation(m_VisEntity, false);
			}
		}

		/// <summary>
		/// Cancels the construction after confirmation and plays a cancel effect at the building.
		/// </summary>
		private void OnClickCancelBuildingConstruction(bool _bButtonEnabled)
		{
			if (!_bButtonEnabled)
			{
				return;
			}
			if (m_VisEntity != null)

			{
				IBase currentBase = DataManager.OwnPlayer.GetBase(UI.View.CurrentBaseId);
				VisBuilding visBuilding = (VisBuilding)m_VisEntity;
				int iBuildTime;
				MDCollection<EResourceType, MDResourceAmount> buildingConstructionCosts = UI.View.GameBase.GetBuildingConstructionCosts(visBuilding.BuildingObject, out iBuildTime, visBuilding.BuildingObject.UpgradeLevel);
				double fProgressRefund = 0;
				UI.OpenBuildingConstructionCancelWindow(buildingConstructionCosts, visBuilding.BuildingObject.IsConstructionRunning, (bool result) =>
				{
					if (result)
					{
						Application.Instance.PlaySoundOnce(AudioEvents.ui_cancel);
						// When construction is still running, the menu closes and deselects the
						// building first. Clearing m_VisEntity before Close makes Close skip its
						// per-building restore block.
						if (visBuilding.BuildingObject.IsConstructionRunning)
						{
							m_VisEntity = null;
							Close(false);
							UI.View.SelectedEntity = null;
						}
						currentBase.BuildingCancel(visBuilding.BuildingObject, fProgressRefund);
						if (Version.UseOldVersion)
						{
							UI.CloseBuildingInformationHUD(visBuilding);
						} else
						{
							UI.HideBuildingInformationHUD(visBuilding);
						}

						// The cancel effect is placed at the building's world position, with a
						// sort order taken from its grid cell.
						MDBuildingEffectPaths paths = visBuilding.BuildingEffectPaths;
						VisEffect visDeleteBuildingEffect = new VisEffect(UI.View.Scene, UI.View.SoundScene, paths.ConstructionCanceled, visBuilding.PositionWorld, UI.View.GetSortOrderBaseEffect(visBuilding.PositionGrid.X, visBuilding.PositionGrid.Y, EBaseEffectSortOrder.Cancel), false, false, false);
						visDeleteBuildingEffect.SchedulePhase(CRCs.Effect.PhasePrepare, 1);
					}
				});
			}
		}

		/// <summary>
		/// Finishes construction with premium currency after confirmation. When there is no
		/// attached building or no viewed base, the menu closes with _bCloseAll true.
		/// </summary>
		private void OnClickSpeedUpBuildingConstruction(bool _bButtonEnabled)
		{
			if (Version.UseOldVersion)
			{
				OnClickSpeedUpBuildingConstructionV1(_bButtonEnabled);
				return;
			}
			if (!_bButtonEnabled)
			{
				return;
			}
			IPlayer player = DataManager.OwnPlayer;
			IBase currentBase = player.GetBase(UI.View.CurrentBaseId);
			if (m_VisEntity != null && currentBase != null)
			{
				VisBuilding visBuilding = m_VisEntity as VisBuilding;
				UI.OpenBuildingFinishConfirmationWindow(visBuilding.BuildingObject, false, (bool result, long premiumSpendingLimit) =>
				{
					if (result)
					{
						// BuildStartStep is checked again when the dialog answers, so a
						// construction that ended in the meantime is not sent to BuildingFinish.
						if (visBuilding.BuildingObject.BuildStartStep > 0)
						{
							currentBase.BuildingFinish(visBuilding.BuildingObject, premiumSpendingLimit, OnBuildingOrUnitResearchFinish);
						}
					}
				});
			} else
			{
				Close(true);
			}
		}

		/// <summary>
		/// Same flow as the handler above, without the null check on the base and without closing.
		/// </summary>
		private void OnClickSpeedUpBuildingConstructionV1(bool _bButtonEnabled)
		{
			if (!_bButtonEnabled)
			{
				return;
			}
			IPlayer player = DataManager.OwnPlayer;
			IBase currentBase = player.GetBase(UI.View.CurrentBaseId);
			if (m_VisEntity != null)
			{
				VisBuilding visBuilding = m_VisEntity as VisBuilding;
				UI.OpenBuildingFinishConfirmationWindow(visBuilding.BuildingObject, false, (bool result, long premiumSpendingLimit) =>
				{
					if (result)
					{
						if (visBuilding.BuildingObject.BuildStartStep > 0)
						{
							currentBase.BuildingFinish(visBuilding.BuildingObject, premiumSpendingLimit, OnBuildingOrUnitResearchFinish);
						}
					}
				});
			}
		}

		/// <summary>
		/// After a successful finish, refreshes the tech level. In the own base in OwnBase mode, it
		/// then opens the level-up window once per building and level, from UpgradeLevel − 1 to
		/// UpgradeLevel.
		/// </summary>
		private void OnBuildingOrUnitResearchFinish(ESimulationErrorCode _eErrorCode)
		{
			if (_eErrorCode == ESimulationErrorCode.Success)
			{
				Application.Instance.MainUI.UpdateTechLevel();
				if (m_VisEntity is VisBuilding)
				{
					VisBuilding visBuilding = m_VisEntity as VisBuilding;
					if (visBuilding.BuildingObject.ShowsLevelUpWindow())
					{
						if (Application.Instance.BaseView.IsOwnPlayerBase && Application.Instance.BaseView.Mode == EBaseViewMode.OwnBase)
						{
							IBuilding building = (m_VisEntity as VisBuilding).BuildingObject;
							if (!UI.BuildingLevelUpWindowHasOpenedFor(building.MDBuildingId, building.UpgradeLevel))
							{
								UI.OpenBuildingLevelUpWindow(building.MDBuildingId, building.UpgradeLevel - 1, building.UpgradeLevel, building.IsNewCreatedNotification, false);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// An enabled press opens the building information with its second argument true. A
		/// disabled press shows a max-level message when MaxLevelReached(true) holds, and nothing
		/// otherwise.
		/// </summary>
		private void OnClickBuildingLevelUp(bool _bButtonEnabled)
		{
			if (m_VisEntity != null)
			{
				if (_bButtonEnabled)
				{
					UI.OpenBuildingInformation(m_VisEntity, true);
				} else
				{
					if (m_VisEntity is VisBuilding)
					{
						var visBuilding = m_VisEntity as VisBuilding;
						IBuilding building = visBuilding.BuildingObject;

						//check for max building level
						string sBuildingBtnDisabledText = "";

						if (building.MaxLevelReached(true))
						{
							sBuildingBtnDisabledText = "Building reached max level".Translate();
						}

						if (!string.IsNullOrEmpty(sBuildingBtnDisabledText))
						{
							Application.Instance.MainUI.ShowFadingErrorText(sBuildingBtnDisabledText, "CodeRed");
						}
					}
				}
			}
		}

		/// <summary>
		/// Asks for confirmation, then requests the finish. On success the layout and the base
		/// view's fuel rod button are refreshed.
		/// </summary>
		private void OnClickSpeedupFuelRodBurn(bool _bButtonEnabled)
		{
			if (!_bButtonEnabled)
			{
				return;
			}
			UI.OpenFuelRodBurnFinishConfirmationWindow((bool result2, long iPremiumCost) =>
			{
				if (result2)
				{
					UseFuelRodFinishConfirmed((ESimulationErrorCode result) =>
					{
						if (result == ESimulationErrorCode.Success)
						{
							UpdateLayout();
							UI.View.CheckFuelRodUseAvailableButton();
						}
					});
				}
			});
		}

		private void OnClickCancelFuelRodBurn(bool _bButtonEnabled)
		{
			if (!_bButtonEnabled)
			{
				return;
			}
			UseFuelRodCancel();
		}

		/// <summary>
		/// A disabled press explains why storage cannot be extended: max cap reached, or HQ level
		/// too low with iMaxCapDiff passed into the message. Other statuses show nothing.
		/// </summary>
		private void OnClickOpenCapacityShop(bool _bButtonEnabled)
		{
			if (!_bButtonEnabled)
			{
				int iMaxCapDiff = -1;
				string sErrorMessage = null;
				EExtendResourceCapStatus eResult = DataManager.OwnPlayer.GetExtendCurrentStorageCapStatus(out iMaxCapDiff);

				switch (eResult)
				{
					case EExtendResourceCapStatus.MaxCapReached:
						sErrorMessage = "ExtendResourceCapError: Max Cap Reached".Translate();
						break;
					case EExtendResourceCapStatus.HQLevelTooLow:
						sErrorMessage = "ExtendResourceCapError: HQ Level Too Low".TranslateFormat(iMaxCapDiff);
						break;
				}
				if (!string.IsNullOrEmpty(sErrorMessage))
				{
					Application.Instance.MainUI.ShowFadingErrorText(sErrorMessage, "CodeRed");
				}
				return;
			}
			Application.Instance.MainUI.OpenCapacityShopWindow();
		}

		/// <summary>
		/// Turns the window's screen bounds into a placement flag set for guide highlights. Only
		/// this window's own SizeChanged events are handled.
		/// </summary>
		private void OnSizeChanged(EventProperties _eventProperties)
		{
			if (_eventProperties.SourceName == Name)
			{
				WindowSizeEventData eventData = (WindowSizeEventData)_eventProperties.Data;
				BoundingRect boundsInScreenSpace = Matrix3x2.TransformRect(eventData.NodeToScreenMatrix, eventData.BoundingRectLocal);
				BoundingRect viewPort = Application.Instance.UIViewPort;
				// Thresholds are fractions of the UI viewport. For example, 1200×900 gives Y
				// limits of 150 and 750, with maxXForWindow 400 and minXForWindow 800.
				float maxYForWindow = viewPort.Height * (5f / 6f);
				float minYForWindow = viewPort.Height * (1f / 6f);
				float minXForWindow = viewPort.Width * (2f / 3f);
				float maxXForWindow = viewPort.Width * (1f / 3f);
				Vector2 topRight = boundsInScreenSpace.BottomRight;
				Vector2 topLeft = boundsInScreenSpace.BottomLeft;
				// The tracked rectangle spans the full width of the bounds but only a strip 30% of
				// their height, measured from the BottomLeft/BottomRight Y.
				Vector2 bottomLeft = new Vector2(boundsInScreenSpace.TopLeft.X, boundsInScreenSpace.BottomLeft.Y - (boundsInScreenSpace.Height * (0.3f)));
				Vector2 bottomRight = new Vector2(boundsInScreenSpace.TopRight.X, boundsInScreenSpace.BottomRight.Y - (boundsInScreenSpace.Height * (0.3f)));

				BoundingRect buildingWindowBounds = new BoundingRect(bottomLeft, topRight);

				if (ScreenPositionChanged != null)
				{
					ScreenPositionChanged(buildingWindowBounds.Center);
				}

				EScreenVisibility eVisibility = EScreenVisibility.Undefined;
				// Off screen gives NotVisible. Otherwise edge flags are OR-ed: a left edge past
				// minXForWindow sets VisibleRight, a right edge below maxXForWindow sets
				// VisibleLeft, and similar Y tests set top and bottom. With the 1200-wide example,
				// a left edge at 850 sets VisibleRight.
				if (Application.Instance.UIScreenManager.IsVisible(buildingWindowBounds.Center) == false)
				{
					eVisibility = EScreenVisibility.NotVisible;
				} else
				{
					if (bottomLeft.X > minXForWindow)
					{
						eVisibility |= EScreenVisibility.VisibleRight;
					}
					if (bottomRight.X < maxXForWindow)
					{
						eVisibility |= EScreenVisibility.VisibleLeft;
					}
					if (topLeft.Y < minYForWindow)
					{
						eVisibility |= EScreenVisibility.VisibleTop;
					}
					if (bottomLeft.Y > maxYForWindow)
					{
						eVisibility |= EScreenVisibility.VisibleBottom;
					}
				}
				bool bIsCompletelyVisible = (eVisibility.HasFlag(EScreenVisibility.VisibleRight))
				                            || (eVisibility.HasFlag(EScreenVisibility.VisibleLeft))
				                            || (eVisibility.HasFlag(EScreenVisibility.VisibleBottom))
				                            || (eVisibility.HasFlag(EScreenVisibility.VisibleTop))
				                            || (eVisibility.HasFlag(EScreenVisibility.NotVisible));
				// With no edge flag set, the strip sits in the middle area and is reported as
				// VisibleCenter.
				if (!bIsCompletelyVisible)
				{
					eVisibility = EScreenVisibility.VisibleCenter;
				}

				if (eVisibility != m_eVisibility)
				{
					m_eVisibility = eVisibility;
					if (ScreenVisibilityChanged != null)
					{
						ScreenVisibilityChanged(EViewType.Base, m_eVisibility, buildingWindowBounds.Center);
					}
				}
			}
		}

		/// <summary>
		/// Subscribes to level upgrades whose research has started (ResearchStartStep &gt; 0) and
		/// that belong to the given side. Tactical weapons count as offense, and units count by
		/// ECombatSide.Offense for offense and by IsMobileDefense for defense.
		/// </summary>
		private void StartListeningForUnitLevelChanges(ELevelUpResearchType _eUnitLevelUpResearchType)
		{
			IPlayer ownPlayer = DataManager.OwnPlayer;
			if (ownPlayer != null)
			{
				var units = MDMain.Instance.Units;
				foreach (ILevelUpgrade levelUpgrade in (from q in ownPlayer.AllUpgradeLevels where q.ResearchStartStep > 0 select q))
				{
					LevelUpgradeId levelUpgradeId = new LevelUpgradeId(levelUpgrade.UpgradeIdAndType);
					bool listenForChange = false;
					switch (levelUpgradeId.UpgradeType)
					{
						case EUpgradeType.TacticalWeapon:
							if (_eUnitLevelUpResearchType == ELevelUpResearchType.Offense)
							{
								listenForChange = true;
							}
							break;
						case EUpgradeType.UnitLevel:
							MDUnit mdUnit = units.GetByKey((EUnitType)(short)levelUpgradeId.MDBId);
							if (mdUnit != null)
							{
								if ((mdUnit.Side == ECombatSide.Offense && _eUnitLevelUpResearchType == ELevelUpResearchType.Offense) || (mdUnit.IsMobileDefense && _eUnitLevelUpResearchType == ELevelUpResearchType.Defense))
								{
									listenForChange = true;
								}
							}
							break;
					}
					if (listenForChange)
					{
						levelUpgrade.OnChange += OnUnitLevelChanged;
					}
				}
			}
		}

		/// <summary>
		/// Removes the handler from every upgrade of the player, which covers everything Start
		/// could have subscribed.
		/// </summary>
		private void StopListeningForUnitLevelChanges()
		{
			IPlayer ownPlayer = DataManager.OwnPlayer;
			if (ownPlayer != null)
			{
				foreach (ILevelUpgrade levelUpgrade in ownPlayer.AllUpgradeLevels)
				{
					levelUpgrade.OnChange -= OnUnitLevelChanged;
				}
			}
		}

		/// <summary>
		/// Finishes the burn on the main base, spending the cost stored by the last fuel rod
		/// update.
		/// </summary>
		private void UseFuelRodFinishConfirmed(Action<ESimulationErrorCode> _callback)
		{
			IPlayer ownPlayer = DataManager.OwnPlayer;
			if (ownPlayer != null)
			{
				IBase mainBase = ownPlayer.GetBase(ownPlayer.MainBase);
				mainBase.UseFuelRodFinish(m_iCurrentFuelRodBurnPremiumCost, _callback);
			}
		}

		/// <summary>
		/// The confirmation text differs when the current burn uses a double charge. After a
		/// confirmed and successful cancel, a sound plays and the layout is rebuilt.
		/// </summary>
		private void UseFuelRodCancel()
		{
			IPlayer ownPlayer = DataManager.OwnPlayer;
			if (ownPlayer != null)
			{
				IBase mainBase = ownPlayer.GetBase(ownPlayer.MainBase);
				string sCancelFuelRodText = mainBase.FuelRodUseDoubleCharge ? "CancelFuelrodBurnWithDoubleChargeConfirmationDescription".Translate() : "CancelFuelrodBurnConfirmationDescription".Translate();
				Application.Instance.MainUI.OpenMessageConfirmationWindow("CancelFuelrodBurnConfirmationTitle".Translate(), sCancelFuelRodText, (bool ack) =>
				{
					if (ack)
					{
						UseFuelRodCancelConfirmed((ESimulationErrorCode result) =>
						{
							if (result == ESimulationErrorCode.Success)
							{
								Application.Instance.PlaySoundOnce(AudioEvents.ui_cancel);
								UpdateLayout();
							}
						});
					}
				});
			}
		}

		private void UseFuelRodCancelConfirmed(Action<ESimulationErrorCode> _callback)
		{
			IPlayer ownPlayer = DataManager.OwnPlayer;
			if (ownPlayer != null)
			{
				IBase mainBase = ownPlayer.GetBase(ownPlayer.MainBase);
				mainBase.UseFuelRodCancel(_callback);
			}
		}

		private void OnBuildingChanged(ChangeReason reason)
		{
			UpdateLayout();
		}


		/// <summary>
		/// For research buildings the unit-level subscriptions are rebuilt, stop first and then
		/// start, so they follow the upgrades now being researched without subscribing twice. The
		/// layout is refreshed afterwards.
		/// </summary>
		private void OnPlayerChanged(ChangeReason reason)
		{
			if (m_VisEntity == null)
			{
				return;
			}

			ELevelUpResearchType eResearchType = ELevelUpResearchType.None;
			switch (m_VisEntity.Type)
			{
				case EEntityType.Building:
					VisBuilding visBuilding = m_VisEntity as VisBuilding;
					if (visBuilding.BuildingObject.IsOffenseResearch())
					{
						eResearchType = ELevelUpResearchType.Offense;
					} else if (visBuilding.BuildingObject.IsDefenseResearch())
					{
						eResearchType = ELevelUpResearchType.Defense;
					}
					break;
			}

			if (eResearchType != ELevelUpResearchType.None)
			{
				StopListeningForUnitLevelChanges();
				StartListeningForUnitLevelChanges(eResearchType);
			}
			UpdateLayout();
		}

		/// <summary>
		/// Unit level and main base changes only rebuild the layout.
		/// </summary>
		private void OnUnitLevelChanged(ChangeReason reason)
		{
			UpdateLayout();
		}

		private void OnBaseChanged(ChangeReason reason)
		{
			UpdateLayout();
		}

		#endregion

		#region Helper methods

		/// <summary>
		/// Maps a slot to its layout element name. NONE yields null, which callers treat as no such
		/// button.
		/// </summary>
		private string GetButtonLayoutName(EButtons _eLeftCircleButton)
		{
			string buttonName = null;
			switch (_eLeftCircleButton)
			{
				case EButtons.LEFT:
					buttonName = "btnLeft";
					break;
				case EButtons.CENTER:
					buttonName = "btnCenter";
					break;
				case EButtons.RIGHT:
					buttonName = "btnRight";
					break;
				case EButtons.ABORT:
					buttonName = "btnAbort";
					break;
				case EButtons.SPEEDUP:
					buttonName = "btnSpeedup";
					break;
				case EButtons.INFO:
					buttonName = "btnInfo";
					break;
			}
			return buttonName;
		}

		private string GetButtonCounterSwitchLayoutName(EButtons _eCircleButton)
		{
			string swtName = null;
			switch (_eCircleButton)
			{
				case EButtons.LEFT:
					swtName = "swtButtonLeftCounterVisible";
					break;
				case EButtons.CENTER:
					swtName = "swtButtonCenterCounterVisible";
					break;
				case EButtons.RIGHT:
					swtName = "swtButtonRightCounterVisible";
					break;
			}
			return swtName;
		}

		/// <summary>
		/// Any source path containing .btnInfo is the info button. Otherwise the last dot-separated
		/// path element is looked up in m_LookupButtonAction, so a path ending in btnLeft gives
		/// whatever UpdateCircleButton last assigned to the left slot. Elements never assigned give
		/// NONE.
		/// </summary>
		private EButtonAction GetButtonActionFromEvent(EventProperties _eventProperties)
		{
			EButtonAction eButtonAction = EButtonAction.NONE;
			if (_eventProperties.SourcePath.Contains(".btnInfo"))
			{
				eButtonAction = EButtonAction.INFO;
			} else
			{
				string[] pathElements = _eventProperties.SourcePath.Split('.');
				if (pathElements.Length > 0)
				{
					string lastElement = pathElements[pathElements.Length - 1];
					if (!m_LookupButtonAction.TryGetValue(lastElement, out eButtonAction))
					{
						return EButtonAction.NONE;
					}
				}
			}
			return eButtonAction;
		}

		#endregion

		#endregion

		/// <summary>
		/// No static state: nothing to clear on a version change.
		/// </summary>
		internal static void VersionChangeReset()
		{
		}
	}
}
