/*
 * Runs a tabbed window that lists achievements, daily missions and recoverable items (missed daily
 * missions and overflowed resources), and renders them into one virtual list box through NUI proxy
 * updates. Open reads player data into local lists, rebuilds the tab bar and then either jumps to
 * a tab with collectable achievements or rebuilds the list of m_eCurrentTab. After that,
 * controller events, tab changes and each UI tick rebuild the list, and list-box visibility events
 * render only the rows in view. Card buttons carry comma-separated tags holding kind, id and row
 * index, which OnControlClicked parses to collect rewards, open info windows or spend premium
 * currency on recoveries. While Version.UseOldVersion is set, most entry points hand off to the
 * _V0 methods, which run an older two-tab achievement layout keyed by EAchievementTab.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Magma.NUI;
using Magma.NUI.Proxy;
using Magma.NUI.Events;
using GameState;
using SyraLin.Identity;
using SyraLin.Localization;
using Frontend;
using Frontend.Data;
using Frontend.UI;
using Frontend.UI.Windows;
using Frontend.UI.Windows.Main;
using Frontend.UI.Components;
using Frontend.UI.Util;
using Frontend.Achievements;
using Frontend.Achievements.StepConditions;
using Frontend.Helper;
using SyraLin.Util;
using GameStaticData;
using Frontend.DataExtensions;
using Frontend.UI.Windows.Shop;

namespace Frontend.UI.Windows.Achievements
{
	/// <summary>
	/// Handling windows-specific events
	/// </summary>
	public class AchievementsWindow: VirtualShopWindow<MainUI>,  IAchievementDataProviderUIWindowOpen, IBtnBackBehaviour
	{
		#region Members
		//AVM-Members
		private List<IPlayerAchievement> m_VirtualListBoxItems = null;
		/// <summary>
		/// Row indices whose "new" animation has already started since the list was last rebuilt.
		/// UpdateAchievementsList clears it, and rendering the same index again stops the animation
		/// on its end track instead of restarting it, so scrolling a card out of view and back does
		/// not replay it.
		/// </summary>
		private List<int> m_VirtualListBoxItemsNewShown;
		/// <summary>
		/// Row count pushed to the list box's ItemCount, taken from m_VirtualListBoxItems after
		/// each achievement list rebuild.
		/// </summary>
		private int m_iAvmCount = 0;
		/// <summary>
		/// Tab on screen. Its int value serves directly as the tab id in the tab bar and as the
		/// index of the content switch in SwitchToTab, so EMissionTab values must match the tab ids
		/// and the switch children.
		/// </summary>
		private EMissionTab m_eCurrentTab = EMissionTab.Base;
		/// <summary>
		/// Recreated by CreateTabBar whenever the daily or recovery tab has to appear or disappear,
		/// so code must not hold on to an older TabBar or its buttons.
		/// </summary>
		private TabBar m_TabBar = null;

		/// <summary>
		/// AchievementController singleton captured at construction. The rest of the code uses both
		/// this field and AchievementController.Instance for the same controller.
		/// </summary>
		private AchievementController m_AvmController;

		// only active when window is open
		private Tuple<int, int> m_ShownAvmInterval;

		//daily missions
		private List<IPlayerMission> m_aActiveDailyMissions = null;

		//recoveries
		private List<RecoverableItem> m_aRecoverableItems = null;
		/// <summary>
		/// Localized texts per daily mission database id, cached the first time a card is rendered.
		/// Index 0 is the title, 1 the short description and 2 the long description that the info
		/// popup shows. No entry is ever removed, so the info click for a daily mission works only
		/// after its card has been rendered.
		/// </summary>
		private Dictionary<long, List<string>> m_dDailyMissionTexts;
		/// <summary>
		/// Per-instance rank of each resource type, used by SortRecoverables to order recoverable
		/// resource items. Lower ranks sort first.
		/// </summary>
		private Dictionary<EResourceType, int> m_dRecoverableResourceSortOrder;
		/// <summary>
		/// Daily missions collected through this window, keyed by mission id. SetData puts them
		/// back into the active list, and rendering treats a mission found here as collected
		/// whatever state the server reports, so the card keeps its collected look.
		/// </summary>
		private Dictionary<long, IPlayerMission> m_dCollectedPlayerMissions;
		/// <summary>
		/// Recoverable items already paid for, keyed by their row index at purchase time. SetData
		/// appends them again so their cards stay on screen. A recorded mission item also blocks a
		/// fresh RecoverableMissionItem with the same DbId.
		/// </summary>
		private Dictionary<int, RecoverableItem> m_dRecoveredItems;
		/// <summary>
		/// Requested highlight for the Recovery tab button. It is set only while the window is
		/// closed, through HighlightRecoveryTabAtNextOpen, and cleared when the user enters the
		/// Recovery tab.
		/// </summary>
		private bool m_bHighlightRecovery = false;
		#endregion
		
		#region Static
		/// <summary>
		/// At construction m_aRecoverableItems is still null, so the Recovery tab is added here
		/// only if it was visited before. Open calls SetData and UpdateTabBar, which rebuilds the
		/// bar once the data exists.
		/// </summary>
		public AchievementsWindow(MainUI _mainUI)
			: base(_mainUI)
		{
			m_AvmController = AchievementController.Instance;
			m_VirtualListBoxItems = new List<IPlayerAchievement>();
			m_VirtualListBoxItemsNewShown = new List<int>();
			m_dDailyMissionTexts = new Dictionary<long, List<string>>();
			m_dCollectedPlayerMissions = new Dictionary<long, IPlayerMission>();
			m_dRecoveredItems = new Dictionary<int, RecoverableItem>();
			// Each instance builds its own rank map. The static m_dResourceSortPrio below is
			// shared and built only when null, so after ResetStaticData the next constructed
			// window rebuilds it. SortAchievements reads it without a null check and depends on
			// this having run.
			m_dRecoverableResourceSortOrder = CreateResourceSortOrder();
			if (m_dResourceSortPrio == null)
				m_dResourceSortPrio = CreateResourceSortOrder();

			// Window events are routed by type: every click goes through OnControlClicked, and the
			// virtual list box's request for freshly visible rows goes through
			// OnVisibleItemsChanged.
			EventHandlers[EventType.ControlClicked] = OnControlClicked;
			EventHandlers[EventType.VisibleItemsChanged] = OnVisibleItemsChanged;

			// setup TabBar
			CreateTabBar();
			// Index 1 of the swtTabBar switch shows the bar; SetTabBarVisible(false) would select
			// index 0.
			SetTabBarVisible(true);
		}

		/// <summary>
		/// Reward resources in the order the achievement button prefers them (progress, premium,
		/// speedup, grind), then every other resource type, so each type has a rank.
		/// </summary>
		private static Dictionary<EResourceType, int> CreateResourceSortOrder()
		{
			// Worked ranks: ProgressResource 0, Premium 1, SpeedupResource 2, GrindResource 3,
			// then every remaining type from 4 upward in the order Enum.GetValues returns them.
			List<EResourceType> order = new List<EResourceType> { EResourceType.ProgressResource, EResourceType.Premium, EResourceType.SpeedupResource, EResourceType.GrindResource };
			foreach (EResourceType type in Enum.GetValues(typeof(EResourceType)))
			{
				// The Contains check keeps the four preferred types from being added a second
				// time. Every enum value therefore gets exactly one rank, and the dictionary
				// lookups in the sort comparisons find a key for any resource type.
				if (!order.Contains(type))
					order.Add(type);
			}
			Dictionary<EResourceType, int> sortOrder = new Dictionary<EResourceType, int>();
			for (int i = 0; i < order.Count; i++)
				sortOrder[order[i]] = i;
			return sortOrder;
		}

		/// <summary>
		/// Preloading is left entirely to the base shop window; this window registers nothing extra
		/// with the tracker.
		/// </summary>
		public static void PreloadElements(PreloadTracker _tracker)
		{
			VirtualShopWindow<MainUI>.PreloadElements(_tracker);
		}

		/// <summary>
		/// Clears both shared statics. The next constructor rebuilds the resource ranks, and the
		/// next SortAchievements or SortAvms_V0 call rebuilds the guided-achievement key set.
		/// </summary>
		public static void ResetStaticData()
		{
			m_dResourceSortPrio = null;
			GUIDESKEYS = null;
		}

		/// <summary>
		/// Clears only the guided-achievement key set, which the next sort rebuilds from
		/// MDMain.Instance.GuidedAchievements.
		/// </summary>
		public static void ResetGuideKeys()
		{
			GUIDESKEYS = null;
		}

		/// <summary>
		/// The MethodImpl flags tell the JIT neither to inline nor to optimize this method, so the
		/// increment runs as its own separate call.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
		public static void IncreaseResetCounter()
		{
			VersionManager.ResetCounter++;
		}
		#endregion


		#region AVMMethods

		/// <summary>
		/// Each UI tick refreshes the Daily and Recovery lists, so countdowns and overflow amounts
		/// stay current. The achievement tabs are refreshed only by controller events and tab
		/// switches.
		/// </summary>
		public override void OnUIUpdateTick()
		{
			UpdateCurrentTabDynamicValues();
		}
		#endregion

		#region Overrides
		public override void OnNextFrame(float _deltaTime)
		{
			base.OnNextFrame(_deltaTime);
		}

		/// <summary>
		/// The subscriptions and registrations made below are undone one for one in Close. The
		/// window is registered as the controller's data provider after base.Open, and the back
		/// button is registered last.
		/// </summary>
		public override void Open()
		{
			if (Version.UseOldVersion)
			{
				Open_V0();
				return;
			}

			// The daily and recovery tabs come and go with the data, so the data is read first.
			SetData();
			// UpdateTabBar rebuilds the bar only if the daily or recovery tab has to appear or
			// disappear, and reselects m_eCurrentTab if it does.
			UpdateTabBar();
			// SwitchToNextCollectableTab returns true only when it switched tabs, and the switch
			// already rebuilds the list. The explicit rebuild with scroll-to-collectable runs only
			// when the tab stays the same.
			if (!SwitchToNextCollectableTab())
			{
				UpdateMissionsAchievements(true);
			}
			// Badge counts are refreshed after the tab bar settles, because a rebuilt bar has new
			// buttons whose labels start empty.
			UpdateNewAchievementCounts();
			UpdateCurrentTabDynamicValues();

			// Register for events
			AchievementController.Instance.AchievementAdded += OnAchievementAdded;
			AchievementController.Instance.AchievementRemoved += OnAchievementRemoved;
			AchievementController.Instance.AchievementChanged += OnAchievementChanged;
			AchievementController.Instance.NewAchievementCountChanged += UpdateNewAchievementCounts;
			// MissionChanged is subscribed only in this layout. Close_V0 and Open_V0 never touch
			// it.
			AchievementController.Instance.MissionChanged += OnMissionChanged;

			base.Open();

			AchievementController.Instance.RegisterDataProvider(this);
			AchievementController.Instance.UpdateCurrentAchievement(false);
			AchievementController.Instance.AchievementWindowOpened();

			// Register to BtnBackController
			BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);
		}

		/// <summary>
		/// Close stamps the last visit time of both EMissionTab.None and the current tab with the
		/// same instant. On the next open, cards whose VisibleTime is later than their tab's stamp
		/// show the "new" marker.
		/// </summary>
		public override void Close()
		{
			if (Version.UseOldVersion)
			{
				Close_V0();
				return;
			}

			// Deregister from events
			AchievementController.Instance.AchievementAdded -= OnAchievementAdded;
			AchievementController.Instance.AchievementRemoved -= OnAchievementRemoved;
			AchievementController.Instance.AchievementChanged -= OnAchievementChanged;
			AchievementController.Instance.NewAchievementCountChanged -= UpdateNewAchievementCounts;
			AchievementController.Instance.MissionChanged -= OnMissionChanged;
			// Releases every achievement that ExemptAchievementFromDoneTab recorded on collect
			// clicks during this session.
			m_AvmController.ClearExemptFromDoneTabList();

			DateTime utcNow = DateTime.UtcNow;
			AchievementController.Instance.UpdateLastVisitTime(EMissionTab.None, utcNow);
			AchievementController.Instance.UpdateLastVisitTime(m_eCurrentTab, utcNow);

			base.Close();

			AchievementController.Instance.DeregisterDataProvider(this);
			// UpdateCurrentAchievement runs again after deregistering, just as Open runs it after
			// registering, so the controller re-evaluates without this window as its provider.
			AchievementController.Instance.UpdateCurrentAchievement(false);
			// Deregister from BtnBackController
			BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
		}
		#endregion 

		/// <summary>
		/// Rebuilds m_aActiveDailyMissions and m_aRecoverableItems from player and controller data.
		/// Without an own player or a main base it returns before touching either list, so the
		/// lists from the previous call stay in use.
		/// </summary>
		private void SetData()
		{
			if (DataManager.OwnPlayer == null) return;

			IBase mainbase = DataManager.OwnPlayer.GetMainBase();
			if (mainbase == null) return;
			IPlayer ownPlayer = DataManager.OwnPlayer;

			//daily missions
			m_aActiveDailyMissions = AchievementController.Instance.ActiveDailyMissions;
			// Missions collected in this session are added back when the controller no longer
			// lists them as active, so their card stays in the Daily tab with the collected look
			// until the window object is discarded.
			foreach (KeyValuePair<long, IPlayerMission> dailyMission in m_dCollectedPlayerMissions)
			{
				if (!m_aActiveDailyMissions.Contains(dailyMission.Value))
				{
					m_aActiveDailyMissions.Add(dailyMission.Value);
				}
			}

			//recoveries
			m_aRecoverableItems = new List<RecoverableItem>();

			// Every missed daily mission becomes a mission recovery candidate, unless a recovered
			// entry with the same DbId already exists.
			List<IPlayerMission> aRecoverableMissions = ownPlayer.MissionList.AllPlayerMissions.Where(el => (el.IsMissedDaily())).ToList();
			foreach (IPlayerMission IRecoverableMission in aRecoverableMissions)
			{
				// Prevent first frame dupes until event arrives
				if (!m_dRecoveredItems.Values.Any(el => el.DbId == IRecoverableMission.Id))
				{
					m_aRecoverableItems.Add(new RecoverableMissionItem(IRecoverableMission));
				}
			}
				
			//recoverable resources
			ResourceOverflowController overflowController = Application.Instance.OverflowController;
			// Overflow values are refreshed before they are compared with the thresholds below.
			overflowController.UpdateResourceOverflows();

			int hqLevel = mainbase.PlayerHqLevel;
			foreach (EResourceType eResource in overflowController.RecoverableResourceTypes)
			{
				// Worked example: with an overflow of 1500, a Threshold of 100 and a PacketSize of
				// 1000, both checks pass. The list gets a full item of 1500 and a package item of
				// 1000. With an overflow of 600, only the full item is added.
				if (overflowController.ResourceOverflows[eResource] > overflowController.ResourceRecoveryValues[eResource].Threshold)
				{
					m_aRecoverableItems.Add(new RecoverableResourceItem(eResource, overflowController.ResourceOverflows[eResource], hqLevel, false));
				}

				if (overflowController.ResourceOverflows[eResource] > overflowController.ResourceRecoveryValues[eResource].PacketSize)
				{
					m_aRecoverableItems.Add(new RecoverableResourceItem(eResource, overflowController.ResourceRecoveryValues[eResource].PacketSize, hqLevel, true));
				}
			}

			//all recent recovered items
			foreach (KeyValuePair<int, RecoverableItem> recoverableContainerMission in m_dRecoveredItems)
			{
				// Prevent first frame dupes until event arrives
				if (!m_aRecoverableItems.Contains(recoverableContainerMission.Value))
				{
					// Recorded purchases are appended after the fresh entries so their collected
					// cards remain. Contains compares references here, since RecoverableItem does
					// not override Equals, so only the very same object is skipped.
					m_aRecoverableItems.Add(recoverableContainerMission.Value);
				}
			}
		}

		/// <summary>
		/// The Daily tab stays once it has been visited, which shows as a last visit time later
		/// than DateTime.MinValue. Until then it appears only if the player owns at least one
		/// mission for which IsActiveDaily holds.
		/// </summary>
		private bool ShowDailyMissionsEnabled()
		{
			//show it always when it was visited at least once
			if (AchievementController.Instance.GetLastVisitTime(EMissionTab.Daily) > DateTime.MinValue)
			{
				return true;
			}

			//if at least one daily mission is there, we show it
			if (DataManager.OwnPlayer != null && DataManager.OwnPlayer.MissionList.AllPlayerMissionsKeys.Count() > 0)
			{
				return DataManager.OwnPlayer.MissionList.AllPlayerMissions.Any(el => (el.IsActiveDaily()));
			}
			return false;
		}

		/// <summary>
		/// Depends on m_aRecoverableItems, so callers must call SetData first to get an answer
		/// based on current data. Before any SetData the list is null and only a past visit makes
		/// the tab show.
		/// </summary>
		private bool ShowRecoveryEnabled()
		{
			//show it always when it was visited at least once
			if (AchievementController.Instance.GetLastVisitTime(EMissionTab.Recovery) > DateTime.MinValue)
			{
				return true;
			}

			//if data is there we show it
			return m_aRecoverableItems != null && m_aRecoverableItems.Count > 0;
		}


		/// <summary>
		/// Keeps the current tab when no tab has collectable achievements or the current tab has
		/// some, turning None into Base. Otherwise it moves to the controller's first collectable
		/// tab. Example: current Daily, nothing collectable there, FirstCollectableTab Base, so the
		/// target is Base and the method returns true.
		/// </summary>
		private bool SwitchToNextCollectableTab()
		{
			if(Version.UseOldVersion)
			{
				return SwitchToNextCollectableTab_V0();
			}

			EMissionTab eNewActiveTab = m_eCurrentTab;
			EMissionTab iFirstCollectible = AchievementController.Instance.FirstCollectableTab;

			// if the current avm is not collectable but we have collectable avms, switch to the next collectable avm tab
			if (iFirstCollectible == EMissionTab.None || AchievementController.Instance.CollectableAchievementsInTab(m_eCurrentTab))
			{
				if (m_eCurrentTab == EMissionTab.None)
				{
					eNewActiveTab = EMissionTab.Base;
				}
			}
			else
			{
				eNewActiveTab = iFirstCollectible;
			}

			// if target tab is Completed the current tab is already known
			if (eNewActiveTab != m_eCurrentTab)
			{
				// update tab on screen and SwitchToTab
				if (m_TabBar.ActiveTabId != (int)eNewActiveTab)
				{
					// If the bar shows a different tab, SetActiveTab moves its selection. If the
					// bar already shows the target but m_eCurrentTab differs, SwitchToTab is
					// called directly to bring the content and state in line.
					m_TabBar.SetActiveTab((int)eNewActiveTab);
				}
				else
				{
					SwitchToTab((int)eNewActiveTab);
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// A new achievement may make another tab collectable. If no switch happens, the current
		/// list is rebuilt and scrolled to the first completed card.
		/// </summary>
		private void OnAchievementAdded(IPlayerAchievement _avm)
		{
			if (Version.UseOldVersion)
			{
				OnAvmAdded_V0(_avm);
				return;
			}

			if (!SwitchToNextCollectableTab())
			{
				UpdateMissionsAchievements(true);
			}
		}

		/// <summary>
		/// Handled exactly like an addition: switch to a collectable tab if needed, otherwise
		/// rebuild the current list.
		/// </summary>
		private void OnAchievementRemoved(IPlayerAchievement _avm)
		{
			if(Version.UseOldVersion)
			{
				OnAvmRemoved_V0( _avm );
				return;
			}

			// No event to inform about an absent AVM, but unlikely someone needs to collect this event in the first place
			if(!SwitchToNextCollectableTab())
			{
				UpdateMissionsAchievements(true);
			}
		}

		/// <summary>
		/// Only the changed card is re-rendered, and only if the achievement is in
		/// m_VirtualListBoxItems. IndexOf returns -1 for others, and they are ignored.
		/// </summary>
		private void OnAchievementChanged(IPlayerAchievement _avm)
		{
			UpdateAchievement(_avm);
		}

		/// <summary>
		/// Ignored while the window is closed. When open, the mission lists are re-read before the
		/// tab bar check, because whether the Daily and Recovery tabs show depends on that data.
		/// </summary>
		private void OnMissionChanged(IPlayerMission _mission)
		{
			if (IsOpen)
			{
				//new mission
				SetData();

				//refresh daily tab and the same time we could have unlocked a new daily
				UpdateTabBar();
				UpdateMissionsAchievements(true);
			}
		}

		/// <summary>
		/// The Base tab badge sums the new counts of the Base, Combat, War and Other categories,
		/// because the Base tab lists all four together. An empty label is used instead of "0".
		/// </summary>
		private void UpdateNewAchievementCounts()
		{
			if(Version.UseOldVersion)
			{
				UpdateNewAvmCounts_V0();
				return;
			}

			int iNewAchievements = 0;
			iNewAchievements += AchievementController.Instance.GetNewAchievementCount(EMissionTab.Base);
			iNewAchievements += AchievementController.Instance.GetNewAchievementCount(EMissionTab.Combat);
			iNewAchievements += AchievementController.Instance.GetNewAchievementCount(EMissionTab.War);
			iNewAchievements += AchievementController.Instance.GetNewAchievementCount(EMissionTab.Other);

			// Recovery and Daily badges come from the same controller count, asked with their own
			// tab values.
			int iRecoveriesCount = AchievementController.Instance.GetNewAchievementCount(EMissionTab.Recovery);
			int iDailyCount = AchievementController.Instance.GetNewAchievementCount(EMissionTab.Daily);

			// Tabs one-to-one match to label
			var achiTab = m_TabBar.GetButtonById((int)EMissionTab.Base);
			if (achiTab != null)
			{
				achiTab.SetNewItemCountLabel(iNewAchievements == 0 ? "" : iNewAchievements.ToString());
			}

			var dailyTab = m_TabBar.GetButtonById((int)EMissionTab.Daily);
			if (dailyTab != null)
			{
				dailyTab.SetNewItemCountLabel(iDailyCount == 0 ? "" : iDailyCount.ToString());
			}

			var recoveriesTab = m_TabBar.GetButtonById((int)EMissionTab.Recovery);
			if (recoveriesTab != null)
			{
				// With nothing new to report, the badge text is cleared but the highlight follows
				// m_bHighlightRecovery. A highlight requested through
				// HighlightRecoveryTabAtNextOpen therefore survives until the tab is entered.
				if (iRecoveriesCount == 0)
				{
					// clear text but keep current highlight state
					recoveriesTab.SetNewItemCountLabel("");
					recoveriesTab.Highlighted = m_bHighlightRecovery;
				}
				else
				{
					// text and highlight state are always set
					recoveriesTab.SetNewItemCountLabel(iRecoveriesCount.ToString());
					recoveriesTab.Highlighted = true;
				}
			}

			// this tab name both contains tab type and number of avms, remove the tab type
			var completedTab = m_TabBar.GetButtonById((int)EMissionTab.Completed);
			if (completedTab != null)
			{
				// The Completed badge takes the controller's preformatted string as is, rather
				// than formatting a number here.
				completedTab.SetNewItemCountLabel(AchievementController.Instance.GetNewAchievementCountString(EMissionTab.Completed));
			}
		}

		/**
		 * Requests data of all visible items.
		 */
		private void OnVisibleItemsChanged(EventProperties _eventProperties)
		{
			if(Version.UseOldVersion)
			{
				OnVisibleItemsChanged_V0( _eventProperties );
				return;
			}

			// StartIndex and Count describe the rows now in view. Only those rows are rendered,
			// which keeps long lists cheap.
			ListBoxVisibleItemsEventData data = (ListBoxVisibleItemsEventData) _eventProperties.Data;
			// For the Completed tab the cutoff is DateTime.MaxValue. No VisibleTime can exceed it,
			// so no completed card shows the "new" marker.
			DateTime __lastVisitTime = m_eCurrentTab != EMissionTab.Completed ? AchievementController.Instance.GetLastVisitTime(m_eCurrentTab) : DateTime.MaxValue;
			
			NuiManager.Instance.SendUpdate((ProxyFactory factory) => {
				VirtualListBoxProxy listBox = factory.Create<VirtualListBoxProxy>(Name + "@vlstItems0");

				for( int i = data.StartIndex; i < data.StartIndex + data.Count; i++ )
				{
					// Rows are filled by whichever renderer matches the tab on screen. For any
					// other tab value nothing is drawn.
					switch (m_eCurrentTab)
					{
					case EMissionTab.Base:
					case EMissionTab.Completed:
						UpdateAchievementListBoxItem(listBox, i, __lastVisitTime);
						break;

					case EMissionTab.Daily:
						UpdateActiveDailyListBoxItem(listBox, i);
						break;

					case EMissionTab.Recovery:
						UpdateRecoverListBoxItem(listBox, i);
						break;
					}
				}
			} );

			// Stored as a half-open range: StartIndex 10 with Count 6 gives (10, 16).
			m_ShownAvmInterval = new Tuple<int, int>( data.StartIndex, data.StartIndex + data.Count );
		}


		/// <summary>
		/// The size of the muliple-row listbox doesn't support further rows, so we cannot enable animations of all visible items.
		/// But we can enable animations for the active items only.
		/// </summary>
		public void UpdateAchievement(IPlayerAchievement _avm)
		{
			// Finds the card by the list's default equality on IPlayerAchievement. Achievements
			// that are not in the current list are skipped.
			int iIndex = m_VirtualListBoxItems.IndexOf( _avm );
			if (iIndex >= 0)
			{
				UpdateAchievement(iIndex);
			}
		}

		private void UpdateAchievement(int _idx)
		{
			if(Version.UseOldVersion)
			{
				UpdateAchievement_V0( _idx );
				return;
			}

			// The visit-time cutoff is read at call time, so a card re-rendered after a tab switch
			// is judged against that tab's stamp.
			DateTime __lastVisitTime = m_eCurrentTab != EMissionTab.Completed ? AchievementController.Instance.GetLastVisitTime(m_eCurrentTab) : DateTime.MaxValue;
			
			NuiManager.Instance.SendUpdate((ProxyFactory factory) => {
				VirtualListBoxProxy listBox = factory.Create<VirtualListBoxProxy>(Name + "@vlstItems0");
				UpdateAchievementListBoxItem(listBox, _idx, __lastVisitTime);
			} );
		}

		/// <summary>
		/// The empty-list label is cleared first. The Daily and Recovery rebuilds set it again when
		/// their list is empty, while the achievement tabs leave it blank.
		/// </summary>
		private void UpdateMissionsAchievements(bool _bJumpToCollectable = false)
		{
			NuiManager.Instance.SendUpdate((ProxyFactory factory) => {
				LabelProxy lblListEmpty = factory.Create<LabelProxy>(Name + "@lblListEmpty");
				lblListEmpty.Text = "";
			});

			switch (m_eCurrentTab)
			{
				case EMissionTab.Base:
				case EMissionTab.Completed:
					UpdateAchievementsList(m_eCurrentTab, _bJumpToCollectable);
					break;

				case EMissionTab.Daily:
					UpdateDailyMissionList();
					break;

				case EMissionTab.Recovery:
					UpdateRecoveryList();
					break;
			}
		}

	
		/// <summary>
		/// Sorts the shared daily list in place on every call. Because the per-tick refresh calls
		/// this method, the order is re-evaluated each tick, as missions complete or days change.
		/// </summary>
		private void UpdateDailyMissionList()
		{
			if (m_aActiveDailyMissions != null)
			{
				SortDailyMissions(m_aActiveDailyMissions);

				NuiManager.Instance.SendUpdate((ProxyFactory factory) => {
					VirtualListBoxProxy listBox = factory.Create<VirtualListBoxProxy>(Name + "@vlstItems0");
					listBox.ItemCount = m_aActiveDailyMissions.Count;

					for (int i = 0; i < m_aActiveDailyMissions.Count; i++)
					{
						UpdateActiveDailyListBoxItem(listBox, i);
					}

					LabelProxy lblListEmpty = factory.Create<LabelProxy>(Name + "@lblListEmpty");
					// The empty label appears only when the list exists but has no entries; a null
					// list falls back to Base below instead.
					lblListEmpty.Text = m_aActiveDailyMissions.Count > 0 ? "" : Localization.Translate("DailyItemListEmpty");
				});
			}
			else
			{
				// no daily mission, switch to next tab
				m_eCurrentTab = EMissionTab.Base;
				UpdateMissionsAchievements();
			}
		}


		private void UpdateRecoveryList()
		{
			if (m_aRecoverableItems != null)
			{
				// Refreshed before sorting so that UpdateOverflowValue, called while each resource
				// row is rendered, reads current overflow amounts.
				Application.Instance.OverflowController.UpdateResourceOverflows();
				SortRecoverables(m_aRecoverableItems);

				NuiManager.Instance.SendUpdate((ProxyFactory factory) => {
					VirtualListBoxProxy listBox = factory.Create<VirtualListBoxProxy>(Name + "@vlstItems0");
					listBox.ItemCount = m_aRecoverableItems.Count;

					for (int i = 0; i < m_aRecoverableItems.Count; i++)
					{
						UpdateRecoverListBoxItem(listBox, i);
					}

					LabelProxy lblListEmpty = factory.Create<LabelProxy>(Name + "@lblListEmpty");
					lblListEmpty.Text = m_aRecoverableItems.Count > 0 ? "" : Localization.Translate("RecoveryItemListEmpty");
				});
			}
			else
			{
				// no recoverable, switch to next tab
				m_eCurrentTab = EMissionTab.Daily;
				UpdateMissionsAchievements();
			}
		}


		/// <summary>
		/// Builds m_VirtualListBoxItems for the achievement tabs. Completed lists only completed
		/// achievements, newest completion first and ties by id. Any other tab merges the Base,
		/// Combat, War and Other categories and orders them with SortAchievements.
		/// </summary>
		private void UpdateAchievementsList(EMissionTab _eTabType, bool _bJumpToCollectable = false)
		{
			IEnumerable<IPlayerAchievement> playerAchievements = Frontend.Data.DataManager.OwnPlayer.AchievementsList.AllAchievements;
			DateTime lastVisitTime = _eTabType != EMissionTab.Completed ? AchievementController.Instance.GetLastVisitTime(_eTabType) : DateTime.MaxValue;
			m_VirtualListBoxItemsNewShown.Clear();

			this.m_VirtualListBoxItems.Clear();

			if (_eTabType == EMissionTab.Completed)
			{
				m_VirtualListBoxItems = AchievementController.Instance.GetAchievementsInTab(_eTabType);
				m_VirtualListBoxItems = m_VirtualListBoxItems.OrderByDescending(el => el.CompletedTime).ThenBy(el => el.AchievementId).ToList();
			}
			else
			{
				m_VirtualListBoxItems = AchievementController.Instance.GetAchievementsInTab(EMissionTab.Base);
				m_VirtualListBoxItems = m_VirtualListBoxItems.Concat(AchievementController.Instance.GetAchievementsInTab(EMissionTab.Combat)).ToList();
				m_VirtualListBoxItems = m_VirtualListBoxItems.Concat(AchievementController.Instance.GetAchievementsInTab(EMissionTab.War)).ToList();
				m_VirtualListBoxItems = m_VirtualListBoxItems.Concat(AchievementController.Instance.GetAchievementsInTab(EMissionTab.Other)).ToList();

				SortAchievements(m_VirtualListBoxItems);
			}
			
			m_iAvmCount = m_VirtualListBoxItems.Count;
			
			// ItemCount is set before the rows are filled, so the list box knows every index that
			// follows.
			NuiManager.Instance.SendUpdate((ProxyFactory factory) => {

				VirtualListBoxProxy listBox = factory.Create<VirtualListBoxProxy>(Name + "@vlstItems0");
				listBox.ItemCount = m_iAvmCount;
				// Rows that have not been rendered yet use the default item, made transparent
				// here. Each rendered card sets its own background to CodeWhite.
				GroupProxy avmGroup = listBox.GetDefaultItem<GroupProxy>("grpAchievementCard");
				avmGroup.Color = "ColTransparent";


				int jumpIndex = -1;
				for (int i = 0; i < m_VirtualListBoxItems.Count; i++)
				{
					UpdateAchievementListBoxItem(listBox, i, lastVisitTime);
					
					// The first row in Completed state becomes the scroll target. For states
					// [Running, Completed, Completed], jumpIndex is 1. Rows are scanned after
					// sorting, so the target follows the sort order.
					if (jumpIndex == -1 && m_VirtualListBoxItems[i].State == (int) SimulationShared.EAchievementState.Completed)
					{
						jumpIndex = i;
					}
				}

				// A target is found on every rebuild, but the list scrolls only when the caller
				// asked to jump to collectables.
				if (jumpIndex >= 0 && _bJumpToCollectable)
				{
					listBox.ScrollToItem(jumpIndex);
				}
			} );
		}

		/// <summary>
		/// Fills one achievement card from player state and master data. Cards whose master data is
		/// missing or marked hidden are left untouched.
		/// </summary>
		private void UpdateAchievementListBoxItem(VirtualListBoxProxy _listBox, int _index, DateTime _lastVisitTime)
		{
			IPlayerAchievement playerAvm = m_VirtualListBoxItems[_index];
			
			MDAchievement mdAvm = MDMain.Instance.Achievements.GetByKey((EAchievement)playerAvm.AchievementId);
			if(mdAvm != null && !mdAvm.IsHidden)
			{
				MDGuidedAchievement mdGuidedAvm = MDMain.Instance.GuidedAchievements.GetByKey((EAchievement)playerAvm.AchievementId);
				// Kind 0 is written as the first field of every tag on this card. OnControlClicked
				// parses that field back as EKind to choose the achievement branch.
				int iKind = 0;

				SwitchProxy swtKind = _listBox.GetItem<SwitchProxy>(_index, "swtKind");
				swtKind.CurrentIndex = iKind;

				ButtonProxy btngCollect = _listBox.GetItem<ButtonProxy>(_index, "btnCollect");
				// Collect tag format is "kind,achievementId,rowIndex". The click handler plays the
				// collected animation on that row and collects by id.
				btngCollect.Tag = string.Format("{0},{1},{2}", iKind, mdAvm.Id, _index);


				//reset card background
				GroupProxy grpAchievementCard = _listBox.GetItem<GroupProxy>(_index, "grpAchievementCard");
				grpAchievementCard.Color = "CodeWhite";

				LabelProxy lblName = _listBox.GetItem<LabelProxy>(_index, "lblName");
				lblName.Text = Localization.DynamicTranslate(mdAvm.Visuals.DisplayName);

				LabelProxy lblDescription = _listBox.GetItem<LabelProxy>(_index, "lblDescription");
				lblDescription.Text = Localization.DynamicTranslate(mdAvm.Visuals.Description);

				AnimationProxy aniAvmNewState = _listBox.GetItem<AnimationProxy>(_index, "aniAvmNewState");
				// The animation is first reset to a None start, then reassigned below if the card
				// counts as new. Each render therefore ends with a defined animation state for the
				// row.
				aniAvmNewState.CurrentState = new AnimationProxy.State { StartTrack = Magma.NUI.Proxy.EAnimationTrack.None, NextTrack = Magma.NUI.Proxy.EAnimationTrack.Custom0Begin };

				SwitchProxy swtInfoButton = _listBox.GetItem<SwitchProxy>(_index, "swtInfoButton");
				swtInfoButton.CurrentIndex = 0;

				BitmapProxy bmpMissionIcon = _listBox.GetItem<BitmapProxy>(_index, "bmpMissionIcon");
				bmpMissionIcon.Texture = mdAvm.Visuals.Icon;

				//linked platform achievement
				SwitchProxy swtLinkedMission = _listBox.GetItem<SwitchProxy>(_index, "swtLinkedMission");
				swtLinkedMission.CurrentIndex = 0;
				// swtLinkedMission index: 0 when there is no link, 1 when the primary identity is
				// Google Play Games and the achievement has a Play Games id, 2 when it is Game
				// Center and an Apple id exists.
				if (IdentityControl.PrimaryIdentityType == IdentityType.GooglePlayGames && mdAvm.GooglePlayGamesId != null)
				{
					swtLinkedMission.CurrentIndex = 1;
				}
				else if (IdentityControl.PrimaryIdentityType == IdentityType.iosGameCenter && mdAvm.AppleGameCenterId != null)
				{
					swtLinkedMission.CurrentIndex = 2;
				}
				
				SwitchProxy swtAvmNewState = _listBox.GetItem<SwitchProxy>(_index, "swtAvmNewState");
				// New means made visible after the tab's last visit stamp. Switch index 2 marks a
				// guided achievement and 1 any other one.
				if (playerAvm.VisibleTime > _lastVisitTime)
				{
					swtAvmNewState.CurrentIndex = (mdGuidedAvm == null ? 1 : 2);

					//only play if not already played
					if (!m_VirtualListBoxItemsNewShown.Contains(_index))
					{
						//enable animation
						aniAvmNewState.CurrentState = new AnimationProxy.State { StartTrack = Magma.NUI.Proxy.EAnimationTrack.Custom0Begin, NextTrack = Magma.NUI.Proxy.EAnimationTrack.Custom0End };
						m_VirtualListBoxItemsNewShown.Add(_index);
					}
					else
					{
						//disable animation (stop at finish track)
						aniAvmNewState.CurrentState = new AnimationProxy.State { StartTrack =  Magma.NUI.Proxy.EAnimationTrack.Custom0End, NextTrack = Magma.NUI.Proxy.EAnimationTrack.Custom0End };
					}
				}
				else
				{
					swtAvmNewState.CurrentIndex = 0;
				}
				
				//update description long
				swtAvmNewState = _listBox.GetItem<SwitchProxy>(_index, "swtAvmInfoButton");
				// The info button appears only when a long description exists. Without one, no
				// info tag is written for the row.
				if (!string.IsNullOrWhiteSpace(mdAvm.Visuals.DescriptionLong))
				{
					swtAvmNewState.CurrentIndex = 1;

					//set button tag
					ButtonProxy btnInfo = _listBox.GetItem<ButtonProxy>(_index, "btnInfo");
					// Info tag format is "kind,achievementId,stateName,rowIndex". The state is
					// formatted through its enum name, so Enum.Parse in the click handler reads it
					// back.
					btnInfo.Tag = string.Format("{0},{1},{2},{3}", iKind, playerAvm.AchievementId, (SimulationShared.EAchievementState)playerAvm.State, _index);
				}
				else
				{
					swtAvmNewState.CurrentIndex = 0;
				}

				//update reward and done
				if (mdAvm.Reward != null)
				{
					// The name label variable is reused for the reward amount, which is formatted
					// with floor rounding.
					lblName = _listBox.GetItem<LabelProxy>(_index, "icnlblReward.lblText");
					lblName.Text = Frontend.UI.Util.Numbers.Format(mdAvm.Reward.Amount, Frontend.UI.Util.Numbers.ERoundingMode.Floor);

					BitmapProxy bmpAvmIcon = _listBox.GetItem<BitmapProxy>(_index, "icnlblReward.imgIcon");
					bmpAvmIcon.Texture = MDResourceType.GetIcon(mdAvm.Reward.Id);
				}

				SwitchProxy swtAvmState = _listBox.GetItem<SwitchProxy>(_index, "swtAvmState");
				SwitchProxy swtMissionStateBackground = _listBox.GetItem<SwitchProxy>(_index, "swtMissionStateBackground");
				SwitchProxy swtAvmProgress = _listBox.GetItem<SwitchProxy>(_index, "swtAvmProgress");
				SwitchProxy swtAvmDescription = _listBox.GetItem<SwitchProxy>(_index, "swtAvmDescription");
				SwitchProxy swtAvmReward = _listBox.GetItem<SwitchProxy>(_index, "swtAvmReward");

				BitmapProxy imgAvmIcon = _listBox.GetItem<BitmapProxy>(_index, "imgAvmIcon");
				imgAvmIcon.Texture = mdAvm.Visuals.Icon;

				// Sets the description, reward, state and background switches for each achievement
				// state. An unlisted state leaves those switches as they were.
				switch ((SimulationShared.EAchievementState)playerAvm.State)
				{
					case SimulationShared.EAchievementState.Running:
						//update progress
						swtAvmDescription.CurrentIndex = 1;
						swtAvmReward.CurrentIndex = 1;

						swtAvmState.CurrentIndex = 0;
						swtMissionStateBackground.CurrentIndex = 0;

						// Progress is taken from the first condition of the first
						// completion-condition set only.
						MDAchievementCondition mdCondition = mdAvm.CompletionConditions[0].Conditions[0];

						// CompletionOffset shifts both ends. With a max of 10, an offset of 2 and
						// progress of 3, the slider runs to 12, sits at 5, and the label reads
						// "5/12".
						long iProgressEnd = mdCondition.GetMaxProgress() + mdAvm.Visuals.CompletionOffset;
						long iProgressAcutal = playerAvm.Progress + mdAvm.Visuals.CompletionOffset;

						SliderProxy sliderConstructionProgress = _listBox.GetItem<SliderProxy>(_index, "sliderConstructionProgress");
						LabelProxy lblTimeLeft = _listBox.GetItem<LabelProxy>(_index, "lblTimeLeft");

						switch (mdAvm.ProgressType)
						{
							case EProgressType.None:
								swtAvmProgress.CurrentIndex = 0;
								break;

							case EProgressType.OnlyCurrentValue:
								swtAvmProgress.CurrentIndex = 1;
								// OnlyCurrentValue shows only the current number; the slider is
								// pinned at 0.
								sliderConstructionProgress.Value = 0;
								lblTimeLeft.Text = Numbers.Format((double)iProgressAcutal);
								break;

							case EProgressType.Normal:
								swtAvmProgress.CurrentIndex = 1;
								sliderConstructionProgress.Maximum = (int)iProgressEnd;
								sliderConstructionProgress.Value = (int)iProgressAcutal;
								lblTimeLeft.Text = string.Format("{0}/{1}", Numbers.Format((double)iProgressAcutal), Numbers.Format((double)iProgressEnd));
								break;
						}

						// An end value of 1 or less hides progress whatever the ProgressType, so a
						// one-step achievement never shows "0/1".
						if (iProgressEnd <= 1)
						{
							swtAvmProgress.CurrentIndex = 0;
						}
						break;

					case SimulationShared.EAchievementState.Completed:
						swtAvmDescription.CurrentIndex = 1;
						swtAvmReward.CurrentIndex = 1;

						swtAvmState.CurrentIndex = 1;
						swtMissionStateBackground.CurrentIndex = 1;

						swtAvmProgress.CurrentIndex = 0;

						// A completed card replaces its description with the collect prompt.
						lblDescription.Text = Localization.Translate("AvmCollectReward");
						break;

					case SimulationShared.EAchievementState.Collected:
						swtAvmDescription.CurrentIndex = 2;
						swtAvmReward.CurrentIndex = 0;

						swtAvmState.CurrentIndex = 2;
						swtMissionStateBackground.CurrentIndex =2;

						swtAvmProgress.CurrentIndex = 0;

						// For collected cards the variable is pointed at the completion-time
						// label, which shows the completion time in local time.
						lblDescription = _listBox.GetItem<LabelProxy>(_index, "lblTimeCompleted");
						lblDescription.Text =  Frontend.UI.Util.Time.FormatDateTimeShort(playerAvm.CompletedTime.ToLocalTime());
						break;
				}
			}
		}


		//daily missions widget
		private void UpdateActiveDailyListBoxItem(VirtualListBoxProxy _listBox, int _index)
		{
			// A null or empty daily list leaves the row untouched.
			if (m_aActiveDailyMissions != null && m_aActiveDailyMissions.Count > 0)
			{
				int iKind = 1;
				IPlayerMission currentDailyMission = m_aActiveDailyMissions[_index];
				// Mission master data is found by a linear search. A missing entry leaves
				// mdMission null, which the progress and icon code below would dereference.
				MDMission mdMission = MDMain.Instance.Missions.FirstOrDefault(el => el.Id == currentDailyMission.IdMDMission);
			
				//save localized texts
				if (!m_dDailyMissionTexts.ContainsKey(currentDailyMission.Id))
				{
					m_dDailyMissionTexts.Add(currentDailyMission.Id, currentDailyMission.GetLocalizedMissionTexts());
				}

				bool bIsCompleted = currentDailyMission.State == (int) SimulationShared.EMissionState.Completed;
				// Collected status comes from this window's own record, not from the mission
				// state.
				bool bIsCollected = m_dCollectedPlayerMissions.ContainsKey(currentDailyMission.Id);

				//button callback
				SwitchProxy swtInfoButton = _listBox.GetItem<SwitchProxy>(_index, "swtInfoButton");
				swtInfoButton.CurrentIndex = 0;

				SwitchProxy swtState = _listBox.GetItem<SwitchProxy>(_index, "swtState");
				// The collect state (index 1) shows only for a mission that is completed but not
				// yet collected here.
				swtState.CurrentIndex = bIsCompleted && !bIsCollected ? 1 : 0;

				SwitchProxy swtMissionStateBackground = _listBox.GetItem<SwitchProxy>(_index, "swtMissionStateBackground");
				if (bIsCollected)
				{
					// Background index 2 means collected, 1 completed, 0 still running. Collected
					// wins over completed.
					swtMissionStateBackground.CurrentIndex = 2;
				}
				else if (bIsCompleted)
				{
					swtMissionStateBackground.CurrentIndex = 1;
				}
				else
				{
					swtMissionStateBackground.CurrentIndex = 0;
				}
				
				SwitchProxy swtProgress = _listBox.GetItem<SwitchProxy>(_index, "swtProgress");
				SwitchProxy swtTimeLeft = _listBox.GetItem<SwitchProxy>(_index, "swtTimeLeft");
				swtProgress.CurrentIndex = 0;
				swtTimeLeft.CurrentIndex = 0;

				// Finished or collected missions show the done view instead of a countdown and
				// progress bar.
				if (bIsCompleted || bIsCollected)
				{
					swtTimeLeft.CurrentIndex = 1;
				}
				else
				{
					swtTimeLeft.CurrentIndex = 0;

					//active daily, not collected, not completed
					//time left label
					LabelProxy lblMissionTimeLeft = _listBox.GetItem<LabelProxy>(_index, "lblMissionTimeLeft");
					// A daily runs 86400 seconds from DateStarted. Started 10 hours ago (36000 s),
					// it has 50400 s left; Math.Ceiling turns 50399.2 into 50400 so the label
					// never shows a fraction.
					double iTimeLeft = (24 * 60 * 60) - (DateTime.UtcNow - currentDailyMission.DateStarted).TotalSeconds;
					iTimeLeft = Math.Ceiling(iTimeLeft);
					lblMissionTimeLeft.Text = Localization.TranslateFormat("Daily_TimeLeft", Frontend.UI.Util.Time.FormatSeconds(iTimeLeft, false, false));

					//progress slider
					swtProgress.CurrentIndex = 1;
					SliderProxy sliderConstructionProgress = _listBox.GetItem<SliderProxy>(_index, "sliderConstructionProgress");
					LabelProxy lblTimeLeft = _listBox.GetItem<LabelProxy>(_index, "lblTimeLeft");

					long iProgressMax = 0;
					long iCurrentProgress = 0;
					iProgressMax = mdMission.Conditions[0].GetMaxProgress();
					iCurrentProgress = currentDailyMission.Progress;

					// The slider takes int values, so the long progress values are cast.
					sliderConstructionProgress.Maximum = (int)iProgressMax;
					sliderConstructionProgress.Value = (int)iCurrentProgress;
					lblTimeLeft.Text = string.Format("{0}/{1}", Numbers.Format((double)iCurrentProgress), Numbers.Format((double)iProgressMax));
				}

				//reward
				MDMissionLevelInformation mdInfo = mdMission.MissionLevelInformations.FirstOrDefault(el => el.Id == currentDailyMission.HQLevelStart);
				// The reward row is chosen by the HQ level at which the mission started. If no row
				// matches that level, the reward label and icon are not written.
				if (mdInfo != null)
				{
					if (mdInfo.RewardResource != null)
					{
						LabelProxy lblOverflowValue = _listBox.GetItem<LabelProxy>(_index, "icnlblReward.lblText");
						lblOverflowValue.Text = Numbers.Format(mdInfo.RewardResource.Amount, Numbers.ERoundingMode.Floor);

						BitmapProxy bmpAvmIcon = _listBox.GetItem<BitmapProxy>(_index, "icnlblReward.imgIcon");
						bmpAvmIcon.Texture = MDResourceType.GetIcon(mdInfo.RewardResource.Id);
					}
				}

				// Each card's icon is taken from its mission line.
				MDMissionLine lineInformation = MDMain.Instance.MissionLines.FirstOrDefault(el => el.Id == mdMission.MissionLine);
				
				//icon
				BitmapProxy missionImage = _listBox.GetItem<BitmapProxy>(_index, "bmpMissionIcon");
				missionImage.Texture = lineInformation.Icon;

				//texts
				List<string> translations = m_dDailyMissionTexts[currentDailyMission.Id];

				SwitchProxy swtReward = _listBox.GetItem<SwitchProxy>(_index, "swtReward");
				// The reward block is hidden once the mission has been collected here.
				swtReward.CurrentIndex = bIsCollected ? 0 : 1;

				SwitchProxy swtDone = _listBox.GetItem<SwitchProxy>(_index, "swtDone");
				swtDone.CurrentIndex = 0;
				
				SwitchProxy swtKind = _listBox.GetItem<SwitchProxy>(_index, "swtKind");
				swtKind.CurrentIndex = iKind;

				SwitchProxy swtDescription = _listBox.GetItem<SwitchProxy>(_index, "swtDescription");
				swtDescription.CurrentIndex = 1;
				LabelProxy lblDescription;

				LabelProxy lblName = _listBox.GetItem<LabelProxy>(_index, "lblName");
				lblName.Text = translations[0];

				lblDescription = _listBox.GetItem<LabelProxy>(_index, "lblDescription");
				// Description: the collect prompt when ready to collect, empty once collected,
				// otherwise the cached short description (index 1).
				if (bIsCompleted && !bIsCollected)
				{
					lblDescription.Text = Localization.Translate("AvmCollectReward");
				}
				else if (bIsCollected)
				{
					lblDescription.Text = "";
				}
				else
				{
					lblDescription.Text = translations[1];
				}

				//short description
				ButtonProxy btngGuideInfo = _listBox.GetItem<ButtonProxy>(_index, "btnInfo");
				// Info and collect tags both use "kind,missionId,rowIndex", with kind 1 for daily
				// missions. The click handler reads the mission id from field 1 and the row from
				// field 2.
				btngGuideInfo.Tag = string.Format("{0},{1},{2}", iKind, currentDailyMission.Id, _index);

				ButtonProxy btnLevelUp = _listBox.GetItem<ButtonProxy>(_index, "btnCollect");
				btnLevelUp.Tag = string.Format("{0},{1},{2}", iKind, currentDailyMission.Id, _index);

				LabelProxy btngCollectLevel = _listBox.GetItem<LabelProxy>(_index, "btnCollect.lblText");
				btngCollectLevel.Text = Localization.Translate("Collect");
			}
		}
		
		/// <summary>
		/// Fills one recovery card, for either a missed mission or an overflowed resource. A null
		/// or empty list leaves the row untouched.
		/// </summary>
		private void UpdateRecoverListBoxItem(VirtualListBoxProxy _listBox, int _index)
		{
			if (m_aRecoverableItems != null && m_aRecoverableItems.Count > 0)
			{
				bool bIsRecovered = m_aRecoverableItems[_index].Collected;

				SwitchProxy swtMissionStateBackground = _listBox.GetItem<SwitchProxy>(_index, "swtMissionStateBackground");
				swtMissionStateBackground.CurrentIndex = bIsRecovered ? 1 : 0;

				LabelProxy lblName = _listBox.GetItem<LabelProxy>(_index, "lblName");
				lblName.Text = m_aRecoverableItems[_index].LocalizedTitle;

				LabelProxy lblDescription = _listBox.GetItem<LabelProxy>(_index, "lblDescription");
				LabelProxy lblButtonAction = _listBox.GetItem<LabelProxy>(_index, "lblButtonAction");

				SwitchProxy swtInfoButton = _listBox.GetItem<SwitchProxy>(_index, "swtInfoButton");

				SwitchProxy swtCollectButton = _listBox.GetItem<SwitchProxy>(_index, "swtCollectButton");
				swtCollectButton.CurrentIndex = bIsRecovered ? 1 : 0;

				SwitchProxy swtReward = _listBox.GetItem<SwitchProxy>(_index, "swtReward");
				swtReward.CurrentIndex = bIsRecovered ? 0 : 1;

				int premiumCosts = m_aRecoverableItems[_index].RecoverPremiumCosts;
				long premiumCount = DataManager.User.Inventory.GetSpendablePremiumCurrency();
				// Example: costs of 40 against 25 spendable premium draw the price in CodeRed; 25
				// against 40 draws it in CodeWhite. Buying is still allowed; the click handler
				// sends the user to the shop instead.
				bool drawCostsRed = premiumCosts > premiumCount;

				LabelProxy btnCollectLevel = _listBox.GetItem<LabelProxy>(_index, "BtnLevelUp.lblText");
				btnCollectLevel.Text = Numbers.Format(premiumCosts);
				btnCollectLevel.Color = drawCostsRed ? "CodeRed" : "CodeWhite";

				if (m_aRecoverableItems[_index].EKind == EKind.RecoverMission)
				{
					RecoverableMissionItem currentRecoverMission = m_aRecoverableItems[_index] as RecoverableMissionItem;
					int iKind = (int)currentRecoverMission.EKind;

					// Once recovered, the card shows a fixed message instead of the mission
					// description.
					lblDescription.Text = bIsRecovered ? Localization.Translate("MissionRecoveredMessage") : m_aRecoverableItems[_index].LocalizedDescription;

					MDMission mdMission = MDMain.Instance.Missions.FirstOrDefault(el => el.Id == currentRecoverMission.MDId);
					MDMissionLine lineInformation = MDMain.Instance.MissionLines.FirstOrDefault(el => el.Id == mdMission.MissionLine);

					BitmapProxy missionImage = _listBox.GetItem<BitmapProxy>(_index, "bmpMissionIcon");
					missionImage.Texture = lineInformation.Icon;

					swtInfoButton.CurrentIndex = 0;

					SwitchProxy swtKind = _listBox.GetItem<SwitchProxy>(_index, "swtKind");
					swtKind.CurrentIndex = iKind;

					ButtonProxy btnLevelUp = _listBox.GetItem<ButtonProxy>(_index, "BtnLevelUp");
					// Mission tag format is "kind,rowIndex,dbId". BtnLevelUp reads the row from
					// field 1 and the database id from field 2; the button is disabled once
					// recovered.
					btnLevelUp.Tag = string.Format("{0},{1},{2}", iKind, _index, currentRecoverMission.DbId); //iDbId is for missions only
					btnLevelUp.Enabled = !bIsRecovered;
				
					ButtonProxy btngGuideInfo = _listBox.GetItem<ButtonProxy>(_index, "btnInfo");
					btngGuideInfo.Tag = string.Format("{0},{1},{2}", iKind, _index, currentRecoverMission.DbId);

					LabelProxy lblDailyMissionExpiredDate = _listBox.GetItem<LabelProxy>(_index, "lblDailyMissionExpiredDate");
					// The mission expires one day after it was created; that moment is shown in
					// local time.
					lblDailyMissionExpiredDate.Text = Frontend.UI.Util.Time.FormatDateTimeShort(m_aRecoverableItems[_index].DateCreated.AddDays(1).ToLocalTime());

					MDMissionLevelInformation mdInfo = mdMission.MissionLevelInformations.FirstOrDefault(el => el.Id == currentRecoverMission.HQLevelStart);
					if (mdInfo != null && mdInfo.RewardResource != null)
					{
						LabelProxy lblOverflowValue = _listBox.GetItem<LabelProxy>(_index, "icnlblReward.lblText");
						lblOverflowValue.Text = Numbers.Format(mdInfo.RewardResource.Amount, Numbers.ERoundingMode.Floor);

						BitmapProxy bmpAvmIcon = _listBox.GetItem<BitmapProxy>(_index, "icnlblReward.imgIcon");
						bmpAvmIcon.Texture = MDResourceType.GetIcon(mdInfo.RewardResource.Id);
					}

					lblButtonAction.Text = Localization.Translate("Reactivate");
				}
				else if (m_aRecoverableItems[_index].EKind == EKind.RecoverResource)
				{
					RecoverableResourceItem currentRecoverResource = m_aRecoverableItems[_index] as RecoverableResourceItem;
					// Full (non-package) items take the latest overflow amount before it is
					// displayed. Packages and recovered items keep their amount.
					currentRecoverResource.UpdateOverflowValue();
					int iKind = (int)currentRecoverResource.EKind;

					SwitchProxy swtKind = _listBox.GetItem<SwitchProxy>(_index, "swtKind");
					swtKind.CurrentIndex = iKind;

					swtInfoButton.CurrentIndex = 1;
					
					ButtonProxy btngGuideInfo = _listBox.GetItem<ButtonProxy>(_index, "btnInfo");
					// Resource tags have only "kind,rowIndex". The click handler finds the item by
					// row, so the row index must still match m_aRecoverableItems when the click
					// arrives.
					btngGuideInfo.Tag = string.Format("{0},{1}", iKind, _index);

					lblDescription.Text = bIsRecovered ? Localization.Translate("ResourceRecoveredMessage") : m_aRecoverableItems[_index].LocalizedDescription;

					ButtonProxy btnLevelUp = _listBox.GetItem<ButtonProxy>(_index, "BtnLevelUp");
					btnLevelUp.Tag = string.Format("{0},{1}", iKind, _index);
					btnLevelUp.Enabled = !bIsRecovered;

					BitmapProxy bmpAvmReward = _listBox.GetItem<BitmapProxy>(_index, "icnlblReward.imgIcon");
					bmpAvmReward.Texture = MDResourceType.GetIcon(currentRecoverResource.ResourceType);

					BitmapProxy bmpAvmIcon = _listBox.GetItem<BitmapProxy>(_index, "bmpMissionIcon");
					bmpAvmIcon.Texture = MDResourceType.GetIconLarge(currentRecoverResource.ResourceType);

					LabelProxy lblOverflowValue = _listBox.GetItem<LabelProxy>(_index, "icnlblReward.lblText");
					lblOverflowValue.Text = Numbers.Format(currentRecoverResource.Amount);

					lblButtonAction.Text = Localization.Translate("Recover");
				}
			}
		}

		/// <summary>
		/// Orders achievements in place through a chain of comparisons. Each step runs only if the
		/// ones before it tie: running guide, state, guided, reward resource rank, tutorial group,
		/// chain order, date, and finally id.
		/// </summary>
		public static void SortAchievements(List<IPlayerAchievement> _aAch)
		{
			// The guided key set is built on first use after a reset, before the version branch,
			// so both sort variants find it ready.
			GUIDESKEYS = GUIDESKEYS ?? new HashSet<EAchievement>(MDMain.Instance.GuidedAchievements.Keys);
			if(Version.UseOldVersion)
			{
				SortAvms_V0( _aAch );
				return;
			}

			Comparison<IPlayerAchievement> sortRunningGuideFirst = delegate(IPlayerAchievement x, IPlayerAchievement y)
			{
				// Any running guided x sorts first at once. Otherwise y sorts first if its guide
				// is running.
				if (AchievementController.Instance.IsGuidedAchievementRunning((EAchievement) x.AchievementId))
				{
					return -1;
				}

				return AchievementController.Instance.IsGuidedAchievementRunning((EAchievement) y.AchievementId) ? 1 : 0;
			};

			Comparison<IPlayerAchievement> sortGuideFirst = delegate(IPlayerAchievement x, IPlayerAchievement y)
			{
				// GUIDESKEYS, the guided achievements' keys, is built at the top of the sort after
				// ResetStaticData and ResetGuideKeys null it.
				bool blX = GUIDESKEYS.Contains((EAchievement) x.AchievementId);
				// Guided achievements come before unguided ones; two of the same kind tie here.
				bool blY = GUIDESKEYS.Contains((EAchievement) y.AchievementId);

				if (blX && !blY)
				{
					return -1;
				}

				if (!blX && blY)
				{
					return 1;
				}

				return 0;
			};

			Comparison<IPlayerAchievement> sortByDate = delegate(IPlayerAchievement x, IPlayerAchievement y)
			{
				// When both are at least Completed, earlier completion comes first; otherwise the
				// earlier visible time comes first.
				if (x.State >= (int) SimulationShared.EAchievementState.Completed && y.State >= (int) SimulationShared.EAchievementState.Completed)
				{
					return x.CompletedTime.CompareTo(y.CompletedTime);
				}

				return x.VisibleTime.CompareTo(y.VisibleTime);
			};

			Comparison<IPlayerAchievement> sortTutorialFirst = delegate(IPlayerAchievement x, IPlayerAchievement y)
			{
				// The group is the id divided by 100. Group 1 goes before every other group: 105
				// (group 1) sorts before 203 (group 2), and two other groups tie, for example 203
				// against 310.
				int idX = (int)x.AchievementId / 100;
				int idY = (int)y.AchievementId / 100;

				if (idX != idY)
				{
					if (idX == 1 || idY == 1)
					{
						return idX == 1 ? -1 : 1;
					}
				}

				return 0;
			};

			//within the same avm type (combat, research, structure), chain order is: 101 -> 102 -> 201 -> 202 -> 203 and so on
			Comparison<IPlayerAchievement> sortByChainOrder = delegate(IPlayerAchievement x, IPlayerAchievement y)
			{
				// Inside one group other than 1, lower ids come first (201 before 203). Group 1
				// ties here and is left to the later steps.
				int idX = (int)x.AchievementId / 100;
				int idY = (int)y.AchievementId / 100;

				if (idX == idY)
				{
					return idX == 1 ? 0 : x.AchievementId.CompareTo(y.AchievementId);
				}

				return 0;
			};

			// A higher numeric state sorts first, because the arguments are swapped.
			Comparison<IPlayerAchievement> sortByState = (x, y) => y.State.CompareTo(x.State);

			Comparison<IPlayerAchievement> sortResourcePrio = (x, y) =>
			{
				MDAchievement avmX = MDMain.Instance.Achievements.GetByKey((EAchievement)x.AchievementId);
				MDAchievement avmY = MDMain.Instance.Achievements.GetByKey((EAchievement)y.AchievementId);

				// Reward ranks come from m_dResourceSortPrio, where lower comes first. When x's
				// reward is XP the step ties, whatever y's reward is.
				return avmX.Reward.Id != EResourceType.XP ? m_dResourceSortPrio[avmX.Reward.Id].CompareTo(m_dResourceSortPrio[avmY.Reward.Id]) : 0;
			};

			// The final id comparison makes the chain return 0 only for equal ids, so the result
			// is settled before List.Sort can fall back on its unstable order.
			_aAch.Sort((x, y) =>
			{
				int iResult = sortRunningGuideFirst(x, y);

				if (iResult == 0)
				{
					iResult = sortByState(x, y);
				}

				if (iResult == 0)
				{
					iResult = sortGuideFirst(x, y);
				}

				if (iResult == 0)
				{
					iResult = sortResourcePrio(x, y);
				}

				if (iResult == 0)
				{
					iResult = sortTutorialFirst(x, y);
				}

				if (iResult == 0)
				{
					iResult = sortByChainOrder(x, y);
				}

				if (iResult == 0)
				{
					iResult = sortByDate(x, y);
				}

				if (iResult == 0)
				{
					iResult = x.AchievementId.CompareTo(y.AchievementId);
				}

				return iResult;
			});
		}

		/// <summary>
		/// The hardware or system back button closes the window, through the same path as the close
		/// button.
		/// </summary>
		void IBtnBackBehaviour.OnBtnBackPressed()
		{
			Close();
		}

		/// <summary>
		/// Orders daily missions in place. Ties are broken step by step: completed first, then
		/// created on the current date, then older creation first, then master-data UISortOrder,
		/// then database id.
		/// </summary>
		public static void SortDailyMissions(List<IPlayerMission> _aMission)
		{
			// Completed missions first
			Comparison<IPlayerMission> sortCompletedFirst = (x, y) =>
			{
				bool missionXIsCompleted = x.IsCompleted();
				bool missionYIsCompleted = y.IsCompleted();

				if ((missionXIsCompleted && missionYIsCompleted))
				{
					return 0;
				}
				else if (x.IsCompleted())
				{
					return -1;
				}
				else if (y.IsCompleted())
				{
					return 1;
				}

				return 0;
			};

			Comparison<IPlayerMission> sortTodaysMissionsFirst = (x, y) =>
			{
				// Each mission's creation date in local time is compared with the current UTC
				// date. Only one side matching moves that mission forward.
				var today = DateTime.UtcNow.Date;
				var dateXLocal = x.DateCreated.ToLocalTime().Date;
				var dateYLocal = y.DateCreated.ToLocalTime().Date;

				var xisToday = dateXLocal == today;
				var yisToday = dateYLocal == today;

				if (xisToday && !yisToday)
				{
					return -1;
				}
				else if (yisToday && !xisToday)
				{
					return 1;
				}
				
				return 0;
			};

			Comparison<IPlayerMission> sortByCreatedDate = (x, y) => x.DateCreated.CompareTo(y.DateCreated);

			Comparison<IPlayerMission> sortByUISortOrder = (x, y) =>
			{
				// UISortOrder breaks ties only when both missions have master data; otherwise this
				// step ties.
				MDMission valX = MDMain.Instance.Missions.FirstOrDefault(el => el.Id == x.IdMDMission);
				MDMission valY = MDMain.Instance.Missions.FirstOrDefault(el => el.Id == y.IdMDMission);

				if (valX != null && valY != null)
				{
					return valX.UISortOrder.CompareTo(valY.UISortOrder);
				}

				return 0;
			};

			Comparison<IPlayerMission> sortByDBId = (x, y) => x.Id.CompareTo(y.Id);

			_aMission.Sort((x, y) =>
			{
				int iResult = sortCompletedFirst(x, y);

				if (iResult == 0)
				{
					iResult = sortTodaysMissionsFirst(x, y);
				}

				if (iResult == 0)
				{
					iResult = sortByCreatedDate(x, y);
				}

				if (iResult == 0)
				{
					iResult = sortByUISortOrder(x, y);
				}

				if(iResult == 0)
				{
					iResult = sortByDBId(x, y);
				}

				return iResult;
			});
		}

		/// <summary>
		/// Orders recoverables in place: by the numeric EKind value, then resource rank, then
		/// package before full, then creation date, then UISortOrder, then recovered items first.
		/// </summary>
		private void SortRecoverables(List<RecoverableItem> _aRecoverableItems)
		{
			Comparison<RecoverableItem> sortMissionFirst = delegate(RecoverableItem x, RecoverableItem y)
			{
				// Mission and resource items are separated by the underlying numeric value of
				// their EKind.
				return x.EKind.CompareTo(y.EKind);
			};

			Comparison<RecoverableItem> sortPackagesFirst = delegate(RecoverableItem x, RecoverableItem y)
			{
				// For two resource items, a package sorts before a full item, because the
				// arguments are swapped. Mixed kinds tie here.
				return x.EKind == EKind.RecoverResource && y.EKind == EKind.RecoverResource ? ((RecoverableResourceItem)y).IsPackage.CompareTo(((RecoverableResourceItem)x).IsPackage) : 0;
			};

			Comparison<RecoverableItem> sortByRecoverResourceType = delegate(RecoverableItem x, RecoverableItem y)
			{
				// Example ranks: Premium (1) sorts before GrindResource (3). Combined with the
				// package step, each resource's package lands right before its full item, which
				// RecoverResourcesConfirmed relies on when it checks the previous row.
				return x.EKind == EKind.RecoverResource && y.EKind == EKind.RecoverResource ? m_dRecoverableResourceSortOrder[((RecoverableResourceItem)x).ResourceType].CompareTo(m_dRecoverableResourceSortOrder[((RecoverableResourceItem)y).ResourceType]) : 0;
			};

			Comparison<RecoverableItem> sortByCreatedDate = delegate(RecoverableItem x, RecoverableItem y)
			{
				return x.DateCreated.CompareTo(y.DateCreated);
			};

			Comparison<RecoverableItem> sortByUISortOrder = delegate(RecoverableItem x, RecoverableItem y)
			{
				return x.UISortOrder.CompareTo(y.UISortOrder);
			};

			Comparison<RecoverableItem> sortByCollectedState = delegate(RecoverableItem x, RecoverableItem y)
			{
				// Recovered items come first among otherwise equal entries, because the arguments
				// are swapped.
				return y.Collected.CompareTo(x.Collected);
			};

			_aRecoverableItems.Sort((x, y) =>
			{
				int iResult = sortMissionFirst(x, y);

				if (iResult == 0)
				{
					iResult = sortByRecoverResourceType(x, y);
				}

				if (iResult == 0)
				{
					iResult = sortPackagesFirst(x, y);
				}

				if (iResult == 0)
				{
					iResult = sortByCreatedDate(x, y);
				}

				if (iResult == 0)
				{
					iResult = sortByUISortOrder(x, y);
				}

				if (iResult == 0)
				{
					iResult = sortByCollectedState(x, y);
				}

				return iResult;
			});
		}

		/// <summary>
		/// The tab bar sees every click first, and a click it consumed stops here. Other sources
		/// are matched by control name, and most actions parse the button's comma-separated Tag.
		/// </summary>
		private void OnControlClicked(EventProperties _eventProperties)
		{
			if(Version.UseOldVersion)
			{
				OnControlClicked_V0( _eventProperties );
				return;
			}

			if (m_TabBar.OnParentWindowControlClicked(_eventProperties))
			{
				return;
			}
			
			ButtonEventData data = (ButtonEventData)_eventProperties.Data;
			int index = -1;

			switch (_eventProperties.SourceName)
			{
				case "btnAreaCloseShop":
					Close();
					break;

				case "btnInfo":
					// Field 0 of the tag is the EKind, and each kind reads the remaining fields in
					// its own layout.
					string[] splitTag = data.Tag.Split(new char[] { ',' });
					EKind eType = (EKind) Enum.Parse(typeof(EKind), splitTag[0]);
					switch (eType)
					{
						case EKind.Achievement:
							EAchievement eAvmInfo = (EAchievement)Enum.Parse(typeof(EAchievement), splitTag[1]);
							SimulationShared.EAchievementState eAvmState = (SimulationShared.EAchievementState)Enum.Parse(typeof(SimulationShared.EAchievementState), splitTag[2]);
							UI.OpenMissionInfoWindow(eAvmInfo, eAvmState);
							break;
							
						case EKind.DailyMission:
							// Collected missions are looked up in this window's record first, so
							// their info popup still works after the player's list has dropped
							// them.
							long id = Convert.ToInt64(splitTag[1]);

							IPlayerMission selectedMission = null;
							if (m_dCollectedPlayerMissions.ContainsKey(id))
							{
								selectedMission = m_dCollectedPlayerMissions[id];
							}
							else
							{
								selectedMission = Frontend.Data.DataManager.OwnPlayer.MissionList.AllPlayerMissions.FirstOrDefault(el => el.Id == id);
							}
							
							//calc left ticks
							double iTimeLeft = selectedMission.State == (int) SimulationShared.EMissionState.Completed ? 0 : (24 * 60 * 60) - (DateTime.UtcNow - selectedMission.DateStarted).TotalSeconds;
							iTimeLeft = Math.Ceiling(iTimeLeft);

							MDMission mdMission = MDMain.Instance.Missions.FirstOrDefault(el => el.Id == selectedMission.IdMDMission);
							MDMissionLine lineInformation = MDMain.Instance.MissionLines.FirstOrDefault(el => el.Id == mdMission.MissionLine);

							// The title (index 0) and long description (index 2) come from the
							// cache filled when the card was rendered.
							this.UI.OpenMissionInfoWindow(m_dDailyMissionTexts[id][0], m_dDailyMissionTexts[id][2], iTimeLeft, lineInformation.Icon, eType, null);
							break;

						case EKind.RecoverMission:
							// A recovery mission is found by the database id in field 2, not by
							// the row index.
							long idRecover = Convert.ToInt64(splitTag[2]);
							RecoverableMissionItem currentRecoverMission = m_aRecoverableItems.FirstOrDefault(el => el.DbId == idRecover) as RecoverableMissionItem;

							mdMission = MDMain.Instance.Missions.FirstOrDefault(el => el.Id == currentRecoverMission.MDId);
							lineInformation = MDMain.Instance.MissionLines.FirstOrDefault(el => el.Id == mdMission.MissionLine);

							if (currentRecoverMission != null)
							{
								this.UI.OpenMissionInfoWindow(currentRecoverMission.LocalizedTitle, currentRecoverMission.LocalizedDescriptionLong, -1, lineInformation.Icon, eType, currentRecoverMission.DateCreated.AddDays(1));
							}
							break;

						case EKind.RecoverResource:
							// A resource item is found by the row index in field 1.
							index = Convert.ToInt32(splitTag[1]);
							RecoverableItem resourceItem = m_aRecoverableItems[index];
							RecoverableResourceItem currentRecoverResource = resourceItem as RecoverableResourceItem;

							if (resourceItem != null)
							{
								this.UI.OpenMissionInfoWindow(resourceItem.LocalizedTitle, resourceItem.LocalizedDescriptionLong, 0, MDResourceType.GetIcon(currentRecoverResource.ResourceType), eType, null);
							}
							break;

					}
					break;

				
				case "btnGooglePlay":
				case "btniosGameCenter":

					// Without a platform identity these buttons do nothing.
					if (IdentityControl.PrimaryIdentityType == IdentityType.Unknown)
					{
						break;
					}

					IIdentityProvider platformIdentityProvider = IdentityManager.GetProvider(IdentityControl.PrimaryIdentityType);

					// When logged in, the platform's own achievements screen is shown, provided
					// the provider implements IAchievementsProvider. When not logged in, the
					// window closes and the external login app is launched.
					if (platformIdentityProvider != null && platformIdentityProvider.Status == Status.LoggedIn)
					{
						IAchievementsProvider achievementProvider = platformIdentityProvider as IAchievementsProvider;
						if (achievementProvider == null)
						{
							break;
						}
						achievementProvider.Show();
					}
					else
					{
						Close();
						Frontend.Data.AccountLinking.LaunchExternalProviderLoginApplication(IdentityControl.PrimaryIdentityType);
					}

					break;

				case "btnCollect":
					string[] splitTagCollect = data.Tag.Split(new char[] { ',' });

					// Tags with fewer than two fields are ignored.
					if (splitTagCollect == null || splitTagCollect.Length <= 1)
					{
						break;
					}

					EKind type = (EKind)Enum.Parse(typeof(EKind), splitTagCollect[0]);
					
					switch (type)
					{
						case EKind.Achievement:
							EAchievement eAvmCollect = (EAchievement)Enum.Parse(typeof(EAchievement), splitTagCollect[1]);
							int avmIndex = Convert.ToInt32(splitTagCollect[2]);

							MDAchievement mdAvm = MDMain.Instance.Achievements.GetByKey(eAvmCollect);
							// The effect starts at this card's reward icon. Everything up to
							// ".grpContent" names the card, so "X.grpContent.btnCollect" becomes
							// "X.grpContent.grpReward.icnlblReward.imgIcon".
							string sEffectSourcePath = _eventProperties.SourcePath.Substring(0, _eventProperties.SourcePath.IndexOf(".grpContent"));
							string sCollectEffectSourcePath = sEffectSourcePath + ".grpContent.grpReward.icnlblReward.imgIcon";
							string sAchivementModel = "avm" + eAvmCollect.ToString();

							//set index
							index = avmIndex;
							// The card switches to its collected look at once, before the
							// controller collects.
							PlayAchievementItemCollect(index);

							m_AvmController.ExemptAchievementFromDoneTab(eAvmCollect);

							if (mdAvm != null)
							{
								// The number of flying icons is capped at 50: a reward of 120
								// shows 50, a reward of 7 shows 7.
								int iCollectEffectDisplayAmount = Math.Min((int) mdAvm.Reward.Amount, 50);
								Action fnCallback = null;

								if (mdAvm.Reward.Id == EResourceType.XP)
								{
									fnCallback = delegate()
									{
										Application.Instance.MainUI.MainWindow.PowerLevelContainer.TryPlayAddPowerEffect(mdAvm.Reward.Amount);
									};
								}

								// Collection is started before the effect plays. For XP rewards,
								// the effect's finish callback triggers the power-level gain
								// effect.
								m_AvmController.CollectAchievementReward(eAvmCollect);
								UI.PlayResourceCollectEffect2D(mdAvm.Reward.Id, sAchivementModel, sCollectEffectSourcePath, iCollectEffectDisplayAmount, fnCallback);
							}
							break;

						case EKind.DailyMission:
							if (DataManager.OwnPlayer == null)
							{
								break;
							}

							// Daily tags carry the mission id in field 1 and the row index in
							// field 2.
							index = Convert.ToInt32(splitTagCollect[2]);
							long iMissionId = Convert.ToInt64(splitTagCollect[1]);
							IPlayerMission mission = DataManager.OwnPlayer.MissionList.AllPlayerMissions.FirstOrDefault(el => el.Id == iMissionId);

							PlayDailyMissionItemCollect(index);

							if (mission != null)
							{
								lock (m_dCollectedPlayerMissions)
								{
									// The mission is recorded as collected before the server
									// answers, so SetData and rendering already treat it as
									// collected.
									m_dCollectedPlayerMissions.Add(mission.Id, mission);
								}

								MDMission mdMissionDaily = MDMain.Instance.Missions.FirstOrDefault(el => el.Id == mission.IdMDMission);
								MDMissionLevelInformation mdInfoDaily = mdMissionDaily.MissionLevelInformations.FirstOrDefault(el => el.Id == mission.HQLevelStart);

								if (mdInfoDaily != null && mdInfoDaily.RewardResource != null)
								{
									int iCollectEffectDisplayAmount = Math.Min((int)mdInfoDaily.RewardResource.Amount, 50);
									Action fnCallback = null;

									sEffectSourcePath = _eventProperties.SourcePath.Substring(0, _eventProperties.SourcePath.IndexOf(".grpContent"));
									sCollectEffectSourcePath = sEffectSourcePath + ".grpContent.grpReward.icnlblReward.imgIcon";
									sAchivementModel = "daily" + mission.Id.ToString();

									// Only a successful collection triggers a list rebuild; other
									// results leave the list as it is.
									mission.CollectReward((collectResult) => 
									{
										if (collectResult == SimulationShared.ESimulationErrorCode.Success)
										{
											// Update new daily tab
											UpdateMissionsAchievements();
										}
									});

									UI.PlayResourceCollectEffect2D(mdInfoDaily.RewardResource.Id, sAchivementModel, sCollectEffectSourcePath, iCollectEffectDisplayAmount, fnCallback);
								}
							}

							break;
					}
					break;

				case "BtnLevelUp":
					// BtnLevelUp tags carry the row index in field 1 for both recovery kinds.
					string[] splitTagUpgrade = data.Tag.Split(new char[] { ',' });

					//set index
					index = Convert.ToInt32(splitTagUpgrade[1]);

					if (splitTagUpgrade != null && splitTagUpgrade.Length > 1 && DataManager.OwnPlayer != null)
					{
						EKind eRecoverKind = (EKind)Enum.Parse(typeof(EKind), splitTagUpgrade[0]);
						RecoverableItem recoverable = m_aRecoverableItems[index];
						int iPremiumCosts = recoverable.RecoverPremiumCosts;
						long currentSpendablePremium = DataManager.User.Inventory.GetSpendablePremiumCurrency();

						switch (eRecoverKind)
						{
							case EKind.RecoverMission:
								long iDBId = Convert.ToInt64(splitTagUpgrade[2]);				//iDBId is for missions only
								IPlayerMission missedMission = DataManager.OwnPlayer.MissionList.AllPlayerMissions.FirstOrDefault(el => el.Id == iDBId);
								// A mission can be reactivated only while it still exists and is
								// in Missed state; otherwise the click does nothing.
								if (missedMission == null
									|| missedMission.State != (int)SimulationShared.EMissionState.Missed)
								{
									break;
								}

								// Example: costs of 30 with 12 spendable premium ask the shop
								// window for 18 premium. If that window reports true, this window
								// closes.
								if (iPremiumCosts > currentSpendablePremium)
								{
									MDResourceAmount resourceAmount = new MDResourceAmount();
									resourceAmount.Id = EResourceType.Premium;
									resourceAmount.Amount = iPremiumCosts - currentSpendablePremium;

									// send to shop
									UI.OpenMissingCurrencyWindow(Localization.Translate("ReactivateMissionTitleGotoShop"), Localization.Translate("ReactivateMissionMessageGotoShop"), resourceAmount, delegate(bool result)
									{
										if (result)
										{
											Close();
										}
									});

									break;
								}

								// The player's setting decides whether a confirmation window comes
								// first. Without it, the reactivation runs right away.
								if (DataManager.OwnPlayer.ClientConfig.RecoverAchievementsConfirmation)
								{
									Application.Instance.MainUI.OpenRecoverConfirmationWindow(missedMission, iPremiumCosts, delegate(bool result) 
									{
										if (result)
										{
											ReactivateMissionConfirmed(index, recoverable, iPremiumCosts, missedMission, OnRecover);
										}
									});

									break;
								}
								else
								{
									ReactivateMissionConfirmed(index, recoverable, iPremiumCosts, missedMission, OnRecover);
								}
								break;

							case EKind.RecoverResource:
								RecoverableResourceItem item = m_aRecoverableItems[index] as RecoverableResourceItem;

								if (m_aRecoverableItems[index].EKind == EKind.RecoverResource)
								{
									Action collectEffectFinished = null;

									//calc here, because the item may not exist anymore...
									int iCollectEffectDisplayAmount = item.Amount < 10 ? item.Amount : (10 * (int)Math.Log10(item.Amount));

									if (iPremiumCosts > currentSpendablePremium)
									{
										MDResourceAmount resourceAmount = new MDResourceAmount();
										resourceAmount.Id = EResourceType.Premium;
										resourceAmount.Amount = iPremiumCosts - currentSpendablePremium;

										// send to shop
										UI.OpenMissingCurrencyWindow(Localization.Translate("RecoverResourceTitleGotoShop"), Localization.TranslateFormat("RecoverResourceMessageGotoShop", Numbers.Format(resourceAmount.Amount, Numbers.ERoundingMode.Ceiling), Localization.DynamicTranslate(MDResourceType.GetDisplayName(EResourceType.Premium)), Numbers.Format(item.Amount), item.LocalizedResourceName), resourceAmount, delegate(bool result)
										{
											if (result)
											{
												Close();
											}
										});

										break;
									}
									else
									{
										string sEffectSourcePath = _eventProperties.SourcePath.Substring(0, _eventProperties.SourcePath.IndexOf(".grpContent")) + ".grpContent.icnlblReward.imgIcon";
										// The effect id combines resource type, row index and
										// current overflow, so repeated recoveries of the same
										// resource get different ids.
										string sUniqueId = "recover_" + item.ResourceType.ToString() + "_" + index.ToString() + "_" + (int)Application.Instance.OverflowController.ResourceOverflows[item.ResourceType];

										// Recovering the progress resource also plays the
										// power-level gain effect once the collect effect
										// finishes.
										if (item.ResourceType == EResourceType.ProgressResource)
										{
											collectEffectFinished = delegate()
											{
												Application.Instance.MainUI.MainWindow.PowerLevelContainer.TryPlayAddPowerEffect(item.Amount);
											};
										}

										//show confirmation-window when enabled by player settings
										if (DataManager.OwnPlayer.ClientConfig.RecoverResourceConfirmation)
										{
											// Both the effect and the recovery run only after the
											// player confirms; declining does nothing.
											Action<bool> callback = (bool recoverResult) => 
											{
												if (recoverResult)
												{
													UI.PlayResourceCollectEffect2D(item.ResourceType, sUniqueId, sEffectSourcePath, iCollectEffectDisplayAmount, collectEffectFinished);
													RecoverResourcesConfirmed(index, recoverable, item.ResourceType, item.IsPackage, iPremiumCosts, OnRecover);
												}
											};

											Application.Instance.MainUI.OpenRecoverConfirmationWindow(item.ResourceType, iPremiumCosts, item.IsPackage, item.Amount, callback);
											break;
										}
										else
										{
											UI.PlayResourceCollectEffect2D(item.ResourceType, sUniqueId, sEffectSourcePath, iCollectEffectDisplayAmount, collectEffectFinished);
											RecoverResourcesConfirmed(index, recoverable, item.ResourceType, item.IsPackage, iPremiumCosts, OnRecover);
										}
									}

								}
								break;
						}

					}
					break;
			}
		}

		/// <summary>
		/// Marks the item recovered locally, plays the card animation for full items, then asks the
		/// server to recover the amount. The premium spend is capped at the given limit, and the
		/// result is passed to _callback with bIsMission false.
		/// </summary>
		private void RecoverResourcesConfirmed(int iIndex, RecoverableItem _item, EResourceType _eType, bool _bUsePackage, long _iPremiumSpendingLimit, Action<SimulationShared.ESimulationErrorCode, bool> _callback)
		{
			if (Frontend.Data.DataManager.OwnPlayer != null)
			{
				RecoverableResourceItem recoverResourceItem = _item as RecoverableResourceItem;

				if (recoverResourceItem.IsPackage)
				{
					ResourceOverflowController overflowController = Application.Instance.OverflowController;

					// check if the package and the residual (normal) resources are completely recovered
					if ((overflowController.ResourceOverflows[_eType] - recoverResourceItem.Amount) <= overflowController.ResourceRecoveryValues[_eType].PacketSize)
					{
						// A package counts as recovered only if what remains after it still fits
						// within one packet. Example: overflow 1500 and package 1000 leave 500,
						// which is at most 1000, so it is marked. With overflow 2500, 1500 remains
						// and the package card stays buyable.
						lock (m_dRecoveredItems)
						{
							m_dRecoveredItems.Add(iIndex, _item);
							_item.Collected = true;
						}
					}
				}
				else
				{
					lock (m_dRecoveredItems)
					{
						m_dRecoveredItems.Add(iIndex, _item);
						_item.Collected = true;

						// A full recovery also marks the row above it, when that row is the same
						// resource and not yet recorded. Because of the sort, that row is this
						// resource's package.
						if (iIndex > 0)
						{
							int iPackageIndex = iIndex - 1;
							if (m_aRecoverableItems[iPackageIndex].EKind == EKind.RecoverResource && recoverResourceItem.ResourceType == ((RecoverableResourceItem)m_aRecoverableItems[iPackageIndex]).ResourceType && !m_dRecoveredItems.ContainsKey(iPackageIndex))
							{
								m_dRecoveredItems.Add(iPackageIndex, m_aRecoverableItems[iPackageIndex]);
								m_aRecoverableItems[iPackageIndex].Collected = true;
							}
						}
					}

					PlayRecoverCollect(iIndex);
				}
				
				// The server request runs whether or not the item was marked locally. Recovery
				// success is judged by the result code given to _callback.
				Frontend.Data.DataManager.OwnPlayer.RecoverResource(_eType, recoverResourceItem.Amount, _iPremiumSpendingLimit, delegate(SimulationShared.ESimulationErrorCode recoverResult) 
				{ 
					if (_callback != null) 
					{ 
						_callback.Invoke(recoverResult,false); 
					} 
				});
			}
		}

		/// <summary>
		/// Marks the mission card recovered and plays its animation before the controller spends
		/// the premium and reactivates the mission. The controller receives _callback for the
		/// result.
		/// </summary>
		private void ReactivateMissionConfirmed(int iIndex, RecoverableItem _item, int iPremiumCosts, IPlayerMission _mission, Action<SimulationShared.ESimulationErrorCode, bool> _callback)
		{
			lock(m_dRecoveredItems)
			{ 
				m_dRecoveredItems.Add(iIndex, _item); 
				_item.Collected = true;
			}

			PlayRecoverCollect(iIndex);
			AchievementController.Instance.ReactivateMissionConfirmed(iPremiumCosts, _mission, _callback);
		}

		/// <summary>
		/// On success the lists, tab bar and dynamic values are refreshed. Mission results also
		/// re-read the data through SetData. Any failure closes the window.
		/// </summary>
		private void OnRecover(SimulationShared.ESimulationErrorCode _recoverResult, bool bIsMission)
		{
			if (_recoverResult == SimulationShared.ESimulationErrorCode.Success)
			{
				if (bIsMission)
				{
					//refresh mission-data (to be independend from overflow data)
					SetData();
				}

				//refresh daily tab and the same time we could have unlocked a new daily
				UpdateTabBar();
				UpdateMissionsAchievements();

				//refresh recover - overflow values
				UpdateCurrentTabDynamicValues();
			}
			else
			{
				//avoid dublicated handling - the simulation will handle this automatically and send an event to the UI
				Close();
			}
		}

		/// <summary>
		/// Switches an achievement card to its collected look and plays the card animation, without
		/// waiting for the controller.
		/// </summary>
		protected void PlayAchievementItemCollect(int _iCardIndex)
		{
			NuiManager.Instance.SendUpdate((ProxyFactory _factory) =>
			{
				VirtualListBoxProxy listBox = _factory.Create<VirtualListBoxProxy>(Name + "@vlstItems0");

				SwitchProxy swtAvmState = listBox.GetItem<SwitchProxy>(_iCardIndex, "swtAvmState");
				SwitchProxy swtAvmProgress = listBox.GetItem<SwitchProxy>(_iCardIndex, "swtAvmProgress");
				SwitchProxy swtAvmDescription = listBox.GetItem<SwitchProxy>(_iCardIndex, "swtAvmDescription");
				SwitchProxy swtAvmReward = listBox.GetItem<SwitchProxy>(_iCardIndex, "swtAvmReward");
				LabelProxy lblDescription = listBox.GetItem<LabelProxy>(_iCardIndex, "lblTimeCompleted");
				lblDescription.Text = "";


				swtAvmDescription.CurrentIndex = 0;
				swtAvmReward.CurrentIndex = 0;
				swtAvmState.CurrentIndex = 2;
				swtAvmProgress.CurrentIndex = 0;

				//enable animation
				AnimationProxy aniAvmCard = listBox.GetItem<AnimationProxy>(_iCardIndex, "aniAvmCard");
				aniAvmCard.CurrentState = new AnimationProxy.State { StartTrack = Magma.NUI.Proxy.EAnimationTrack.None, NextTrack = Magma.NUI.Proxy.EAnimationTrack.Custom0Begin };
			});
		}

		/// <summary>
		/// Switches a daily card to the done view and hides reward, progress and collect state
		/// before the server confirms.
		/// </summary>
		protected void PlayDailyMissionItemCollect(int _iCardIndex)
		{
			NuiManager.Instance.SendUpdate((ProxyFactory _factory) =>
			{
				VirtualListBoxProxy listBox = _factory.Create<VirtualListBoxProxy>(Name + "@vlstItems0");

				SwitchProxy swtReward = listBox.GetItem<SwitchProxy>(_iCardIndex, "swtReward");
				swtReward.CurrentIndex = 0;

				SwitchProxy swtMissionState = listBox.GetItem<SwitchProxy>(_iCardIndex, "swtTimeLeft");
				swtMissionState.CurrentIndex = 1;

				SwitchProxy swtProgress = listBox.GetItem<SwitchProxy>(_iCardIndex, "swtProgress");
				swtProgress.CurrentIndex = 0;

				SwitchProxy swtState = listBox.GetItem<SwitchProxy>(_iCardIndex, "swtState");
				swtState.CurrentIndex = 0;
				
				SwitchProxy swtMissionStateBackground = listBox.GetItem<SwitchProxy>(_iCardIndex, "swtMissionStateBackground");
				swtMissionStateBackground.CurrentIndex = 1;

				//enable animation
				AnimationProxy aniAvmCard = listBox.GetItem<AnimationProxy>(_iCardIndex, "aniAvmCard");
				aniAvmCard.CurrentState = new AnimationProxy.State { StartTrack = Magma.NUI.Proxy.EAnimationTrack.None, NextTrack = Magma.NUI.Proxy.EAnimationTrack.Custom0Begin };
			});
		}

		/// <summary>
		/// Shows a recovery card as done and disables its buy button, so it cannot be bought a
		/// second time while the request runs.
		/// </summary>
		protected void PlayRecoverCollect(int _iCardIndex)
		{
			NuiManager.Instance.SendUpdate((ProxyFactory _factory) =>
			{
				VirtualListBoxProxy listBox = _factory.Create<VirtualListBoxProxy>(Name + "@vlstItems0");

				SwitchProxy swtMissionStateBackground = listBox.GetItem<SwitchProxy>(_iCardIndex, "swtMissionStateBackground");
				swtMissionStateBackground.CurrentIndex = 1;

				ButtonProxy btinLevelUp = listBox.GetItem<ButtonProxy>(_iCardIndex, "BtnLevelUp");
				btinLevelUp.Enabled = false;

				//enable animation
				AnimationProxy aniAvmCard = listBox.GetItem<AnimationProxy>(_iCardIndex, "aniAvmCard");
				aniAvmCard.CurrentState = new AnimationProxy.State { StartTrack = Magma.NUI.Proxy.EAnimationTrack.None, NextTrack = Magma.NUI.Proxy.EAnimationTrack.Custom0Begin };
			});
		}

		/// <summary>
		/// Only the Daily and Recovery tabs have per-tick content. For the achievement tabs this
		/// does nothing.
		/// </summary>
		private void UpdateCurrentTabDynamicValues()
		{
			if (Version.UseOldVersion)
			{
				UpdateCurrentTabDynamicValues_V0();
				return;
			}

			if (m_eCurrentTab == EMissionTab.Daily)
			{
				UpdateDailyMissionList();
			}
			else if (m_eCurrentTab == EMissionTab.Recovery)
			{
				UpdateRecoveryList();
			}
		}

		/// <summary>
		/// Builds a new TabBar. The handler is unsubscribed from the old bar first, so a discarded
		/// bar no longer drives tab switches.
		/// </summary>
		private void CreateTabBar()
		{
			if(Version.UseOldVersion)
			{
				CreateTabBar_V0();
				return;
			}

			if (m_TabBar != null )
			{
				m_TabBar.ActiveTabChanged -= OnActiveTabChanged;
			}

			m_TabBar = new TabBar(Name + "." + "ShopBar.swtTabBar.TabBar");
			int iHeight = 16;
			int iTabWidth = 80;
			
			bool showDailyMissions = ShowDailyMissionsEnabled();

			if (showDailyMissions)
			{
				m_TabBar.AddTab((int)EMissionTab.Daily, Localization.Translate("Daily_TabName"), iTabWidth, iHeight);
			}

			// The height argument is 16 for the first tab added and 0 for the rest. Daily comes
			// first when shown, otherwise Base.
			m_TabBar.AddTab((int)EMissionTab.Base, Localization.Translate("Avm_Achievements"), iTabWidth, showDailyMissions ? 0 : iHeight);
			m_TabBar.AddTab((int)EMissionTab.Completed, Localization.Translate("Avm_Completed"), iTabWidth, 0);
			
			if (ShowRecoveryEnabled())
			{
				m_TabBar.AddTab((int)EMissionTab.Recovery, Localization.Translate("Recovery_TabName"), iTabWidth, 0);
			}
			
			// Init runs before the handler is subscribed, so setting up the bar does not trigger
			// OnActiveTabChanged.
			m_TabBar.Init();
			m_TabBar.ActiveTabChanged += OnActiveTabChanged;
		}

		/// <summary>
		/// Rebuilds the bar when the presence of the Daily or Recovery tab no longer matches its
		/// show rule, then reselects m_eCurrentTab on the new bar.
		/// </summary>
		private void UpdateTabBar()
		{
			//update tabbar
			if (m_TabBar != null)
			{
				bool bUpdateTabs = false;
				bool bShowDailyMissions = ShowDailyMissionsEnabled();
				bool bShowRecovery = ShowRecoveryEnabled();

				TabButton recoveryTab = m_TabBar.GetButtonById((int)EMissionTab.Recovery);
				TabButton dailyTab = m_TabBar.GetButtonById((int)EMissionTab.Daily);
				if (dailyTab == null)
				{
					if (bShowDailyMissions)
					{
						bUpdateTabs = true;
					}
				}

				if (dailyTab != null && !bShowDailyMissions)
				{
					bUpdateTabs = true;
				}

				if (recoveryTab == null)
				{
					if (bShowRecovery)
					{
						bUpdateTabs = true;
					}
				}

				if (recoveryTab != null && !bShowRecovery)
				{
					// Before the bar is rebuilt, a pending recovery highlight is written to the
					// old button.
					bUpdateTabs = true;
					//avoid recovery lost flag if the daily is in it's creation state
					if (m_bHighlightRecovery)
					{
						recoveryTab.Highlighted = true;
					}
				}


				if (bUpdateTabs)
				{
					CreateTabBar();
					m_TabBar.SetActiveTab((int)m_eCurrentTab);
				}
			}
		}

		/// <summary>
		/// After switching, SetupShopItemCardEffect runs only while open. In this class it is an
		/// empty override.
		/// </summary>
		private void OnActiveTabChanged(int _iTabId)
		{
			SwitchToTab(_iTabId);
			UpdateCurrentTabDynamicValues();

			if (IsOpen)
			{
				SetupShopItemCardEffect();
			}
		}

		/// <summary>
		/// Switches the visible content, stamps the visit time of the tab being left, then rebuilds
		/// the list for the new tab with scroll-to-collectable.
		/// </summary>
		private void SwitchToTab(int _iTabId)
		{
			if(Version.UseOldVersion)
			{
				SwitchToTab_V0( _iTabId );
				return;
			}

			NuiManager.Instance.SendUpdate((ProxyFactory factory) => {
				SwitchProxy swtShopContent = factory.Create<SwitchProxy>(Name + ".swtShopContent@");
				swtShopContent.CurrentIndex = _iTabId;
			});

			// Leaving None records no visit time. Entering Recovery clears both the pending
			// highlight and the button's highlight.
			if (m_eCurrentTab != EMissionTab.None)
			{
				AchievementController.Instance.UpdateLastVisitTime(m_eCurrentTab, DateTime.UtcNow);

				//hide new-avm-flag after tab switch
				if (_iTabId == (int)EMissionTab.Recovery)
				{
					m_bHighlightRecovery = false;
					TabButton recoverTab = m_TabBar.GetButtonById((int)EMissionTab.Recovery);
					if (recoverTab != null)
					{
						recoverTab.Highlighted = false;
					}
				}
			}

			m_eCurrentTab = (EMissionTab)_iTabId;
			// m_eCurrentTab is updated before the rebuild, because UpdateMissionsAchievements
			// chooses its list from it.
			UpdateMissionsAchievements(true);

			//cascading is(at least) needed for performance optimization regarding the virtual listbox-requests
			ClearCascadingEffect();
		}

		/// <summary>
		/// Selects index 1 of swtTabBar to show the bar and 0 to hide it.
		/// </summary>
		private void SetTabBarVisible(bool _bVisible)
		{
			if(Version.UseOldVersion)
			{
				SetTabBarVisible_V0( _bVisible );
				return;
			}

			NuiManager.Instance.SendUpdate((ProxyFactory factory) => {
				SwitchProxy swtTabBar = factory.Create<SwitchProxy>( string.Format( "{0}.{1}@", Name, "swtTabBar" ) );
				swtTabBar.CurrentIndex = _bVisible ? 1 : 0;
			} );
		}

		/// <summary>
		/// Shows animated cards
		/// </summary>
		protected override void SetupShopItemCardEffect()
		{
			//use null-object-behaviour for errors here
		}

		/// <summary>
		/// Hides animated cards
		/// </summary>
		protected override void HideShopItemCards(bool _bHideAll = true)
		{
			//use null-object-behaviour for errors here
		}

		#region Properties from interface
		/// <summary>
		/// Write-only. The value is ignored while the window is open, so the highlight can be
		/// requested only for the next opening.
		/// </summary>
		public bool HighlightRecoveryTabAtNextOpen
		{
			set
			{
				if (!IsOpen)
				{
					m_bHighlightRecovery = value;
				}
			}
		}
		/// <summary>
		/// Describes this window as the achievements window. The controller can query it while the
		/// window is registered as its data provider, from Open until Close.
		/// </summary>
		MDGuidedAchievementStepConditionUIWindowOpen IAchievementDataProviderUIWindowOpen.GetUIWindowOpen()
		{
			MDGuidedAchievementStepConditionUIWindowOpen uiWindowOpen = new MDGuidedAchievementStepConditionUIWindowOpen
			{
				UIWindow = MDGuidedAchievementStepConditionUIWindowOpen.EUIWindow.AchievementsWindow
			};

			return uiWindowOpen;
		}
		#endregion

		#region V0
		/// <summary>
		/// Open_V0 relies on SwitchToNextCollectableTab routing to the V0 variant while the
		/// old-version flag is set. Unlike the current Open, it always rebuilds the list
		/// afterwards.
		/// </summary>
		public virtual void Open_V0()
		{
			SwitchToNextCollectableTab();
			UpdateAchievementsList( m_eAchievementTabType, true );
			UpdateNewAchievementCounts();
			UpdateCurrentTabDynamicValues();

			// Register for events
			AchievementController.Instance.AchievementAdded += OnAchievementAdded;
			AchievementController.Instance.AchievementRemoved += OnAchievementRemoved;
			AchievementController.Instance.AchievementChanged += OnAchievementChanged;
			AchievementController.Instance.NewAchievementCountChanged += UpdateNewAchievementCounts;

			base.Open();

			AchievementController.Instance.RegisterDataProvider(this);
			AchievementController.Instance.UpdateCurrentAchievement( false );
			AchievementController.Instance.AchievementWindowOpened();

			// Register to BtnBackController
			BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);
		}

		/// <summary>
		/// Mirrors Open_V0: it drops the same four subscriptions and stamps visit times on
		/// EAchievementTab values instead of EMissionTab.
		/// </summary>
		public virtual void Close_V0()
		{
			// Deregister from events
			AchievementController.Instance.AchievementAdded -= OnAchievementAdded;
			AchievementController.Instance.AchievementRemoved -= OnAchievementRemoved;
			AchievementController.Instance.AchievementChanged -= OnAchievementChanged;
			AchievementController.Instance.NewAchievementCountChanged -= UpdateNewAchievementCounts;
			m_AvmController.ClearExemptFromDoneTabList();

			DateTime utcNow = DateTime.UtcNow;
			AchievementController.Instance.UpdateLastVisitTime(EAchievementTab.None, utcNow);
			AchievementController.Instance.UpdateLastVisitTime(m_eAchievementTabType, utcNow);

			base.Close();

			AchievementController.Instance.DeregisterDataProvider(this);
			AchievementController.Instance.UpdateCurrentAchievement( false );
			// Deregister from BtnBackController
			BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
		}

		/// <summary>
		/// Same decision as the current version, but on EAchievementTab values. The controller's
		/// FirstCollectableTab is cast to EAchievementTab.
		/// </summary>
		private bool SwitchToNextCollectableTab_V0()
		{
			// if the current avm is not collectable but we have collectable avms, switch to the next collectable avm tab
			EAchievementTab eCurrentActiveTab = m_eAchievementTabType;
			if ((EAchievementTab)AchievementController.Instance.FirstCollectableTab != EAchievementTab.None 
				&& !AchievementController.Instance.CollectableAchievementsInTab(m_eAchievementTabType))
			{
				eCurrentActiveTab = (EAchievementTab)AchievementController.Instance.FirstCollectableTab;
			}
			else if (m_eAchievementTabType == EAchievementTab.None)
			{
				eCurrentActiveTab = EAchievementTab.Base;
			}

			// if target tab is Completed the current tab is already known
			if (eCurrentActiveTab != m_eAchievementTabType)
			{
				// update tab on screen and SwitchToTab
				if (m_TabBar.ActiveTabId != (int)eCurrentActiveTab)
				{
					m_TabBar.SetActiveTab( (int)eCurrentActiveTab );
				}
				else
				{
					SwitchToTab( (int)eCurrentActiveTab );
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// If no tab switch happens, the achievement list is rebuilt directly.
		/// </summary>
		private void OnAvmAdded_V0(IPlayerAchievement _avm)
		{
			if (!SwitchToNextCollectableTab_V0())
			{
				UpdateAchievementsList( m_eAchievementTabType, true );
			}
		}

		private void OnAvmRemoved_V0(IPlayerAchievement _avm)
		{
			// No event to inform about an absent AVM, but unlikely someone needs to collect this event in the first place
			if (!SwitchToNextCollectableTab_V0())
			{
				UpdateAchievementsList( m_eAchievementTabType, true );
			}
		}

		/// <summary>
		/// Adds up the four category counts, which the controller hands back as strings; empty
		/// strings count as zero. For example "3", "", "1", "" give 4.
		/// </summary>
		private void UpdateNewAvmCounts_V0()
		{
			string sBaseAvms = AchievementController.Instance.GetNewAchievementCountString( EAchievementTab.Base );
			string sCombatAvms = AchievementController.Instance.GetNewAchievementCountString( EAchievementTab.Combat );
			string sWarAvms = AchievementController.Instance.GetNewAchievementCountString( EAchievementTab.War );
			string sOtherAvms = AchievementController.Instance.GetNewAchievementCountString( EAchievementTab.Other );

			int iNewForStruct = 0;
			if (!string.IsNullOrEmpty( sBaseAvms ))
			{
				iNewForStruct += Convert.ToInt32( sBaseAvms );
			}
			if (!string.IsNullOrEmpty( sCombatAvms ))
			{
				iNewForStruct += Convert.ToInt32( sCombatAvms );
			}
			if (!string.IsNullOrEmpty( sWarAvms ))
			{
				iNewForStruct += Convert.ToInt32( sWarAvms );
			}
			if (!string.IsNullOrEmpty( sOtherAvms ))
			{
				iNewForStruct += Convert.ToInt32( sOtherAvms );
			}

			m_TabBar.GetButtonById( (int)EAchievementTab.Base ).SetNewItemCountLabel( iNewForStruct == 0 ? "" : iNewForStruct.ToString() );

			// this tab name both contains tab type and number of avms, remove the tab type
			m_TabBar.GetButtonById( (int)EAchievementTab.Completed ).SetNewItemCountLabel( AchievementController.Instance.GetNewAchievementCountString( EAchievementTab.Completed ) );
		}

		/// <summary>
		/// Renders only the rows in view, always as achievement cards, since the old layout has no
		/// other kinds.
		/// </summary>
		private void OnVisibleItemsChanged_V0(EventProperties _eventProperties)
		{
			ListBoxVisibleItemsEventData data = (ListBoxVisibleItemsEventData) _eventProperties.Data;
			DateTime __lastVisitTime = m_eAchievementTabType != EAchievementTab.Completed ? AchievementController.Instance.GetLastVisitTime(m_eAchievementTabType) : DateTime.MaxValue;

			NuiManager.Instance.SendUpdate((ProxyFactory factory) => {
				VirtualListBoxProxy listBox = factory.Create<VirtualListBoxProxy>(Name + "@vlstItems0");

				for( int i = data.StartIndex; i < data.StartIndex + data.Count; i++ )
				{
					UpdateVirtualListBoxItem(listBox, i, __lastVisitTime);
				}
			} );

			m_ShownAvmInterval = new Tuple<int, int>( data.StartIndex, data.StartIndex + data.Count );
		}

		/// <summary>
		/// Re-renders one achievement card using the cutoff of the tab on screen.
		/// </summary>
		private void UpdateAchievement_V0(int _idx)
		{
			DateTime __lastVisitTime = m_eAchievementTabType != EAchievementTab.Completed ? AchievementController.Instance.GetLastVisitTime(m_eAchievementTabType) : DateTime.MaxValue;
			NuiManager.Instance.SendUpdate((ProxyFactory factory) => {
				VirtualListBoxProxy listBox = factory.Create<VirtualListBoxProxy>(Name + "@vlstItems0");

				UpdateVirtualListBoxItem(listBox, _idx, __lastVisitTime);
			} );
		}

		/// <summary>
		/// Same list building as UpdateAchievementsList for EMissionTab, but over EAchievementTab
		/// and sorted with SortAvms_V0.
		/// </summary>
		public void UpdateAchievementsList(EAchievementTab _eTabType, bool _bJumpToCollectable = false)
		{
			IEnumerable<IPlayerAchievement> playerAchievements = Frontend.Data.DataManager.OwnPlayer.AchievementsList.AllAchievements;
			DateTime lastVisitTime = _eTabType != EAchievementTab.Completed ? AchievementController.Instance.GetLastVisitTime(_eTabType) : DateTime.MaxValue;
			m_VirtualListBoxItemsNewShown.Clear();

			this.m_VirtualListBoxItems.Clear();
			if (_eTabType == EAchievementTab.Completed)
			{
				this.m_VirtualListBoxItems = AchievementController.Instance.GetAchievementsInTab( _eTabType );
				this.m_VirtualListBoxItems = this.m_VirtualListBoxItems.OrderByDescending( a => a.CompletedTime ).ThenBy( a => a.AchievementId ).ToList();
			}
			else
			{
				this.m_VirtualListBoxItems = AchievementController.Instance.GetAchievementsInTab( EAchievementTab.Base );
				this.m_VirtualListBoxItems = this.m_VirtualListBoxItems.Concat( AchievementController.Instance.GetAchievementsInTab( EAchievementTab.Combat ) ).ToList();
				this.m_VirtualListBoxItems = this.m_VirtualListBoxItems.Concat( AchievementController.Instance.GetAchievementsInTab( EAchievementTab.War ) ).ToList();

				this.m_VirtualListBoxItems = this.m_VirtualListBoxItems.Concat( AchievementController.Instance.GetAchievementsInTab( EAchievementTab.Other ) ).ToList();
				SortAvms_V0(this.m_VirtualListBoxItems);
			}
			this.m_iAvmCount = this.m_VirtualListBoxItems.Count;

			//placeholders, will be changed at singe-item-updates
			NuiManager.Instance.SendUpdate((ProxyFactory factory) => {
				VirtualListBoxProxy listBox = factory.Create<VirtualListBoxProxy>(Name + "@vlstItems0");
				listBox.ItemCount = this.m_iAvmCount;
				GroupProxy avmGroup = listBox.GetDefaultItem<GroupProxy>("grpAchievementCard");
				avmGroup.Color = "ColTransparent";


				int jumpIndex = -1;
				for (int i = 0; i < m_VirtualListBoxItems.Count; i++)
				{
					UpdateVirtualListBoxItem(listBox, i, lastVisitTime);
					
					if (jumpIndex == -1 && m_VirtualListBoxItems[i].State == (int) SimulationShared.EAchievementState.Completed)
					{
						jumpIndex = i;
					}
				}

				if (jumpIndex >= 0 && _bJumpToCollectable)
				{
					listBox.ScrollToItem(jumpIndex);
				}
			} );
		}

		/// <summary>
		/// Renders an old-layout achievement card, which also has guide start and stop buttons and
		/// an icon-type switch.
		/// </summary>
		private void UpdateVirtualListBoxItem(VirtualListBoxProxy _listBox, int _index, DateTime _lastVisitTime)
		{
			IPlayerAchievement playerAvm = m_VirtualListBoxItems[_index];
			
			MDAchievement mdAvm = MDMain.Instance.Achievements.GetByKey((EAchievement) playerAvm.AchievementId);
			if(mdAvm != null && !mdAvm.IsHidden)
			{
				MDGuidedAchievement mdGuidedAvm = MDMain.Instance.GuidedAchievements.GetByKey((EAchievement) playerAvm.AchievementId);

				ButtonProxy btngGuideStart = _listBox.GetItem<ButtonProxy>( _index, "btnStartGuide" );
				// Old tags carry no kind: "achievementId,rowIndex" for the guide and collect
				// buttons.
				btngGuideStart.Tag = string.Format( "{0},{1}", mdAvm.Id, _index );
				ButtonProxy btngGuideStop = _listBox.GetItem<ButtonProxy>( _index, "btnStopGuide" );
				btngGuideStop.Tag = string.Format( "{0},{1}", mdAvm.Id, _index );
				ButtonProxy btngCollect = _listBox.GetItem<ButtonProxy>( _index, "btnCollect" );
				btngCollect.Tag = string.Format( "{0},{1}", mdAvm.Id, _index );


				//reset card background
				GroupProxy grpAchievementCard = _listBox.GetItem<GroupProxy>(_index, "grpAchievementCard");
				grpAchievementCard.Color = "CodeWhite";

				LabelProxy lblName = _listBox.GetItem<LabelProxy>(_index, "lblName");
				lblName.Text = Localization.DynamicTranslate(mdAvm.Visuals.DisplayName);

				LabelProxy lblDescription = _listBox.GetItem<LabelProxy>(_index, "lblDescription");
				lblDescription.Text = Localization.DynamicTranslate(mdAvm.Visuals.Description);

				AnimationProxy aniAvmNewState = _listBox.GetItem<AnimationProxy>(_index, "aniAvmNewState");
				aniAvmNewState.CurrentState = new AnimationProxy.State { StartTrack = Magma.NUI.Proxy.EAnimationTrack.None, NextTrack = Magma.NUI.Proxy.EAnimationTrack.Custom0Begin };

				SwitchProxy swtAvmNewState = _listBox.GetItem<SwitchProxy>(_index, "swtAvmNewState");

				SwitchProxy swtAvmIconType = _listBox.GetItem<SwitchProxy>(_index, "swtAvmIconType");
				// An icon type without a case here leaves the switch on its previous child.
				switch (mdAvm.Visuals.IconType)
				{
					case EAchievementIconType.Icon:
						swtAvmIconType.SetCurrentIndexByChildName("grpIcon");
						break;
					case EAchievementIconType.SquadAir:
						swtAvmIconType.SetCurrentIndexByChildName("grpSquadAir");
						break;
					case EAchievementIconType.SquadStruct:
						swtAvmIconType.SetCurrentIndexByChildName("grpSquadStruct");
						break;
					case EAchievementIconType.SquadVeh:
						swtAvmIconType.SetCurrentIndexByChildName("grpSquadVeh");
						break;
					case EAchievementIconType.SquadInf:
						swtAvmIconType.SetCurrentIndexByChildName("grpSquadInf");
						break;
					case EAchievementIconType.Units:
						swtAvmIconType.SetCurrentIndexByChildName("grpUnits");
						break;
					case EAchievementIconType.Structures:
						swtAvmIconType.SetCurrentIndexByChildName("grpStructures");
						break;
				}

				SwitchProxy swtProgressBarColor = _listBox.GetItem<SwitchProxy>(_index, "swtProgressBarColor");
				SwitchProxy swtAvmGuideRunning = _listBox.GetItem<SwitchProxy>(_index, "swtAvmGuideRunning");
				SwitchProxy swtAvmGuideOrNot = _listBox.GetItem<SwitchProxy>(_index, "swtAvmGuideOrNot");
				// Guided achievements use child 0 and others child 1.
				swtAvmGuideOrNot.CurrentIndex = mdGuidedAvm != null ? 0 : 1;
				SwitchProxy swtAvmProgress = _listBox.GetItem<SwitchProxy>(_index, "swtAvmProgress");
				SwitchProxy swtAvmDescription = _listBox.GetItem<SwitchProxy>(_index, "swtAvmDescription");
				SwitchProxy swtAvmDone = _listBox.GetItem<SwitchProxy>(_index, "swtAvmDone");
				SwitchProxy swtAvmReward = _listBox.GetItem<SwitchProxy>(_index, "swtAvmReward");
				BitmapProxy imgAvmIcon = _listBox.GetItem<BitmapProxy>(_index, "imgAvmIcon");

				imgAvmIcon.Texture = mdAvm.Visuals.Icon;

				swtProgressBarColor.CurrentIndex = 0;

				if (playerAvm.VisibleTime > _lastVisitTime)
				{
					swtAvmNewState.CurrentIndex = (mdGuidedAvm == null ? 1 : 2);

					//only play if not already played
					if (!m_VirtualListBoxItemsNewShown.Contains(_index))
					{
						//enable animation
						aniAvmNewState.CurrentState = new AnimationProxy.State { StartTrack = Magma.NUI.Proxy.EAnimationTrack.Custom0Begin, NextTrack = Magma.NUI.Proxy.EAnimationTrack.Custom0End };
						m_VirtualListBoxItemsNewShown.Add(_index);
					}
					else
					{
						//disable animation (stop at finish track)
						aniAvmNewState.CurrentState = new AnimationProxy.State { StartTrack =  Magma.NUI.Proxy.EAnimationTrack.Custom0End, NextTrack = Magma.NUI.Proxy.EAnimationTrack.Custom0End };
					}
				}
				else
				{
					swtAvmNewState.CurrentIndex = 0;
				}
				
				//update description long
				swtAvmNewState = _listBox.GetItem<SwitchProxy>(_index, "swtAvmInfoButton");
				if (!string.IsNullOrWhiteSpace(mdAvm.Visuals.DescriptionLong))
				{
					swtAvmNewState.CurrentIndex = 1;

					//set button tag
					ButtonProxy btnInfo = _listBox.GetItem<ButtonProxy>(_index, "btnInfo");
					btnInfo.Tag = string.Format("{0},{1},{2}", playerAvm.AchievementId, (SimulationShared.EAchievementState)playerAvm.State, _index);
				}
				else
				{
					swtAvmNewState.CurrentIndex = 0;
				}

				//update reward and done
				if (mdAvm.Reward != null)
				{
					lblDescription = _listBox.GetItem<LabelProxy>(_index, "icnlblReward.lblText");
					lblDescription.Text = Frontend.UI.Util.Numbers.Format(mdAvm.Reward.Amount, Frontend.UI.Util.Numbers.ERoundingMode.Floor);


					BitmapProxy bmpAvmIcon = _listBox.GetItem<BitmapProxy>(_index, "icnlblReward.imgIcon");
					bmpAvmIcon.Texture = MDResourceType.GetIcon(mdAvm.Reward.Id);
				}

				SwitchProxy swtAvmState = _listBox.GetItem<SwitchProxy>(_index, "swtAvmState");
				SwitchProxy swtAvmStateBackground = _listBox.GetItem<SwitchProxy>(_index, "swtAvmStateBackground");

				switch ((SimulationShared.EAchievementState)playerAvm.State)
				{
					case SimulationShared.EAchievementState.Running:
						//update progress
						swtAvmDone.CurrentIndex = 0;
						swtAvmDescription.CurrentIndex = 1;
						swtAvmReward.CurrentIndex = 1;
						swtAvmState.CurrentIndex = 0;
						swtAvmStateBackground.CurrentIndex = 0;

						if (mdGuidedAvm != null)
						{
							swtAvmProgress.CurrentIndex = 0;
							// The guided achievement that is currently running gets background 3,
							// the running marker and the second progress bar color.
							if (m_AvmController.CurrentActiveAchievement != null && m_AvmController.CurrentActiveAchievement.AchievementId == mdGuidedAvm.Id)
							{
								swtAvmStateBackground.CurrentIndex = 3;
								swtAvmGuideRunning.CurrentIndex = 1;
								swtProgressBarColor.CurrentIndex = 1;
							}
							else
							{
								swtAvmGuideRunning.CurrentIndex = 0;
							}
						}

                        MDAchievementCondition mdCondition = mdAvm.CompletionConditions[0].Conditions[0];

						long iProgressEnd = mdCondition.GetMaxProgress() + mdAvm.Visuals.CompletionOffset;
						long iProgressAcutal = playerAvm.Progress + mdAvm.Visuals.CompletionOffset;

						SliderProxy sliderConstructionProgress = _listBox.GetItem<SliderProxy>(_index, "sliderConstructionProgress");
						LabelProxy lblTimeLeft = _listBox.GetItem<LabelProxy>(_index, "lblTimeLeft");

						switch (mdAvm.ProgressType)
						{
							case EProgressType.None:
								swtAvmProgress.CurrentIndex = 0;
								break;

							case EProgressType.OnlyCurrentValue:
								swtAvmProgress.CurrentIndex = 1;
								sliderConstructionProgress.Value = 0;
								lblTimeLeft.Text = Numbers.Format((double)iProgressAcutal);
								break;

							case EProgressType.Normal:
								swtAvmProgress.CurrentIndex = 1;
								sliderConstructionProgress.Maximum = (int)iProgressEnd;
								sliderConstructionProgress.Value = (int)iProgressAcutal;
								lblTimeLeft.Text = string.Format("{0}/{1}", Numbers.Format((double)iProgressAcutal), Numbers.Format((double)iProgressEnd));
								break;
						}

						if (iProgressEnd <= 1)
						{
							swtAvmProgress.CurrentIndex = 0;
						}
						break;

					case SimulationShared.EAchievementState.Completed:
						swtAvmGuideRunning.CurrentIndex = 0;
						// Completed cards in the old layout show the done view and hide the
						// description.
						swtAvmDone.CurrentIndex = 1;
						swtAvmDescription.CurrentIndex = 0;
						swtAvmReward.CurrentIndex = 1;

						swtAvmState.CurrentIndex = 1;
						swtAvmStateBackground.CurrentIndex = 1;
						swtAvmProgress.CurrentIndex = 0;
						break;

					case SimulationShared.EAchievementState.Collected:
						swtAvmGuideRunning.CurrentIndex = 0;
						swtAvmDone.CurrentIndex = 0;
						swtAvmDescription.CurrentIndex = 0;
						swtAvmReward.CurrentIndex = 0;

						swtAvmState.CurrentIndex = 2;
						swtAvmStateBackground.CurrentIndex = 2;
						swtAvmProgress.CurrentIndex = 0;

						lblDescription = _listBox.GetItem<LabelProxy>(_index, "lblTimeCompleted");
						lblDescription.Text =  Frontend.UI.Util.Time.FormatDateTimeShort(playerAvm.CompletedTime.ToLocalTime());
						break;
				}
			}
		}

		/// <summary>
		/// Same comparison chain as the current SortAchievements.
		/// </summary>
		public static void SortAvms_V0(List<IPlayerAchievement> _aAch)
		{
			GUIDESKEYS = GUIDESKEYS ?? new HashSet<EAchievement>(MDMain.Instance.GuidedAchievements.Keys);
			Comparison<IPlayerAchievement> sortRunningGuideFirst = delegate(IPlayerAchievement x, IPlayerAchievement y)
			{
				if (AchievementController.Instance.IsGuidedAchievementRunning((EAchievement) x.AchievementId))
				{
					return -1;
				}

				return AchievementController.Instance.IsGuidedAchievementRunning((EAchievement) y.AchievementId) ? 1 : 0;
			};

			Comparison<IPlayerAchievement> sortGuideFirst = delegate(IPlayerAchievement x, IPlayerAchievement y)
			{
				bool blX = GUIDESKEYS.Contains((EAchievement) x.AchievementId);
				bool blY = GUIDESKEYS.Contains((EAchievement) y.AchievementId);

				if (blX && !blY)
				{
					return -1;
				}

				if (!blX && blY)
				{
					return 1;
				}

				return 0;
			};

			Comparison<IPlayerAchievement> sortByDate = delegate(IPlayerAchievement x, IPlayerAchievement y)
			{
				if (x.State >= (int) SimulationShared.EAchievementState.Completed && y.State >= (int) SimulationShared.EAchievementState.Completed)
				{
					return x.CompletedTime.CompareTo(y.CompletedTime);
				}

				return x.VisibleTime.CompareTo(y.VisibleTime);
			};

			Comparison<IPlayerAchievement> sortTutorialFirst = delegate(IPlayerAchievement x, IPlayerAchievement y)
			{
				int idX = (int)x.AchievementId / 100;
				int idY = (int)y.AchievementId / 100;

				if (idX != idY)
				{
					if (idX == 1 || idY == 1)
					{
						return idX == 1 ? -1 : 1;
					}
				}

				return 0;
			};

			//within the same avm type (combat, research, structure), chain order is: 101 -> 102 -> 201 -> 202 -> 203 and so on
			Comparison<IPlayerAchievement> sortByChainOrder = delegate(IPlayerAchievement x, IPlayerAchievement y)
			{
				int idX = (int)x.AchievementId / 100;
				int idY = (int)y.AchievementId / 100;

				if (idX == idY)
				{
					return idX == 1 ? 0 : x.AchievementId.CompareTo(y.AchievementId);
				}

				return 0;
			};

			Comparison<IPlayerAchievement> sortByState = (x, y) => y.State.CompareTo(x.State);

			Comparison<IPlayerAchievement> sortResourcePrio = (x, y) =>
			{
				MDAchievement avmX = MDMain.Instance.Achievements.GetByKey((EAchievement)x.AchievementId);
				MDAchievement avmY = MDMain.Instance.Achievements.GetByKey((EAchievement)y.AchievementId);

				return avmX.Reward.Id != EResourceType.XP ? m_dResourceSortPrio[avmX.Reward.Id].CompareTo(m_dResourceSortPrio[avmY.Reward.Id]) : 0;
			};

			_aAch.Sort((x, y) =>
			{
				int iResult = sortRunningGuideFirst(x, y);

				if (iResult == 0)
				{
					iResult = sortByState(x, y);
				}

				if (iResult == 0)
				{
					iResult = sortGuideFirst(x, y);
				}

				if (iResult == 0)
				{
					iResult = sortResourcePrio(x, y);
				}

				if (iResult == 0)
				{
					iResult = sortTutorialFirst(x, y);
				}

				if (iResult == 0)
				{
					iResult = sortByChainOrder(x, y);
				}

				if (iResult == 0)
				{
					iResult = sortByDate(x, y);
				}

				if (iResult == 0)
				{
					iResult = x.AchievementId.CompareTo(y.AchievementId);
				}

				return iResult;
			});
		}

		/// <summary>
		/// Old-layout clicks: close, info, guide start and stop, and collect, all with tags that
		/// have no kind field.
		/// </summary>
		private void OnControlClicked_V0(EventProperties _eventProperties)
		{
			if (m_TabBar.OnParentWindowControlClicked(_eventProperties))
			{
				return;
			}

			ButtonEventData data = (ButtonEventData) _eventProperties.Data;

			switch (_eventProperties.SourceName)
			{
				case "btnAreaCloseShop":
					Close();
					break;

				case "btnInfo":
					string[] splitTag = data.Tag.Split(new char[] { ',' });

					EAchievement eAvmInfo = (EAchievement)Enum.Parse(typeof(EAchievement), splitTag[0]);
					SimulationShared.EAchievementState eAvmState = (SimulationShared.EAchievementState)Enum.Parse(typeof(SimulationShared.EAchievementState), splitTag[1]);

					UI.OpenAchievementInfoWindow(eAvmInfo, eAvmState);
					break;

				case "btnStartGuide":
					string[] splitTagStart = data.Tag.Split(new char[] { ',' });

					EAchievement eAvmStart = (EAchievement)Enum.Parse(typeof(EAchievement), splitTagStart[0]);
					AchievementController.Instance.GenerateAchievementBIEvent(eAvmStart, "resume");
					// Field 1 holds the row index that is re-rendered after the guide state
					// changes.
					int iCardIndex = int.Parse(splitTagStart[1]);

					// With no active guide, guiding is enabled and the clicked achievement starts.
					if (m_AvmController.CurrentActiveAchievement == null)
					{
						m_AvmController.SetAchievementGuideEnabled(true);
						m_AvmController.StartAchievement(eAvmStart);
					}
					else
					{
						// Otherwise the active guide is stopped and its card re-rendered, if it is
						// in this list, before the new one starts.
						int iEndIndex = -1;
						if (m_AvmController.CurrentActiveAchievement.AchievementObject != null)
						{
							iEndIndex = m_VirtualListBoxItems.IndexOf(AchievementController.Instance.CurrentActiveAchievement.AchievementObject); 
						}

						m_AvmController.StopCurrentAchievement();

						if (iEndIndex > -1)
						{
							UpdateAchievement(iEndIndex);
						}

						m_AvmController.StartAchievement(eAvmStart);
					}

					UpdateAchievement(iCardIndex);
					break;

				case "btnStopGuide":
					string[] splitTagStop = data.Tag.Split(new char[] { ',' });

					EAchievement eAvmStop = (EAchievement)Enum.Parse(typeof(EAchievement), splitTagStop[0]);
					AchievementController.Instance.GenerateAchievementBIEvent(eAvmStop, "pause");
					int iCardStopIndex = int.Parse(splitTagStop[1]);

					// Stopping disables the guide feature as well as the running achievement, then
					// refreshes the clicked card.
					m_AvmController.SetAchievementGuideEnabled(false);
					m_AvmController.StopCurrentAchievement();
					
					UpdateAchievement(iCardStopIndex);
					break;

				case "btnCollect":
					string[] splitTagCollect = data.Tag.Split(new char[] { ',' });

					// Old collect tags are "achievementId,rowIndex"; the effect path is built just
					// as in the current handler.
					if (splitTagCollect != null && splitTagCollect.Length > 1)
					{
						EAchievement eAvmCollect = (EAchievement)Enum.Parse(typeof(EAchievement), splitTagCollect[0]);
						MDAchievement mdAvm = MDMain.Instance.Achievements.GetByKey(eAvmCollect);
						string sEffectSourcePath = _eventProperties.SourcePath.Substring(0, _eventProperties.SourcePath.IndexOf(".grpContent"));
						string sCollectEffectSourcePath = sEffectSourcePath + ".grpContent.grpReward.icnlblReward.imgIcon";
						string sAchivementModel = "avm" + eAvmCollect.ToString();

						int iCollectCardIndex = Convert.ToInt32(splitTagCollect[1]);

						Action fnCallback = null;

						PlayShopItemCollect(iCollectCardIndex);

						m_AvmController.ExemptAchievementFromDoneTab(eAvmCollect);

						if (mdAvm != null)
						{
							int iCollectEffectDisplayAmount = Math.Min((int)mdAvm.Reward.Amount, 50);
							if (mdAvm.Reward.Id == EResourceType.XP)
							{
								fnCallback = delegate()
								{
									Application.Instance.MainUI.MainWindow.PowerLevelContainer.TryPlayAddPowerEffect(mdAvm.Reward.Amount);
								};
							}

							m_AvmController.CollectAchievementReward(eAvmCollect);
							UI.PlayResourceCollectEffect2D(mdAvm.Reward.Id, sAchivementModel, sCollectEffectSourcePath, iCollectEffectDisplayAmount, fnCallback);
						}


					}
					break;
			}
		}

		/// <summary>
		/// Old-layout counterpart of PlayAchievementItemCollect that also resets the done switch.
		/// </summary>
		protected void PlayShopItemCollect(int _iCardIndex)
		{
			NuiManager.Instance.SendUpdate((ProxyFactory _factory) => {
				VirtualListBoxProxy listBox = _factory.Create<VirtualListBoxProxy>(Name + "@vlstItems0");

				SwitchProxy swtAvmState = listBox.GetItem<SwitchProxy>(_iCardIndex, "swtAvmState");
				SwitchProxy swtAvmProgress = listBox.GetItem<SwitchProxy>(_iCardIndex, "swtAvmProgress");
				SwitchProxy swtAvmDescription = listBox.GetItem<SwitchProxy>(_iCardIndex, "swtAvmDescription");
				SwitchProxy swtAvmDone = listBox.GetItem<SwitchProxy>(_iCardIndex, "swtAvmDone");
				SwitchProxy swtAvmReward = listBox.GetItem<SwitchProxy>(_iCardIndex, "swtAvmReward");
				LabelProxy lblDescription = listBox.GetItem<LabelProxy>(_iCardIndex, "lblTimeCompleted");
				lblDescription.Text = "";


				swtAvmDone.CurrentIndex = 0;
				swtAvmDescription.CurrentIndex = 0;
				swtAvmReward.CurrentIndex = 0;
				swtAvmState.CurrentIndex = 2;
				swtAvmProgress.CurrentIndex = 0;

				//enable animation
				AnimationProxy aniAvmCard = listBox.GetItem<AnimationProxy>(_iCardIndex, "aniAvmCard");
				aniAvmCard.CurrentState = new AnimationProxy.State { StartTrack = Magma.NUI.Proxy.EAnimationTrack.None, NextTrack = Magma.NUI.Proxy.EAnimationTrack.Custom0Begin };
			});
		}

		/// <summary>
		/// The active tab id is cast to EAchievementType and passed to UpdateTabContent, which does
		/// nothing.
		/// </summary>
		private void UpdateCurrentTabDynamicValues_V0()
		{
			UpdateTabContent((GameStaticData.EAchievementType)m_TabBar.ActiveTabId);
		}

		#region Tab stuff
		private void UpdateTabContent(GameStaticData.EAchievementType _eAchievementType)
		{
			//nothing todo; exists for compatibility with the new merged ui, where each tab-type needs different content
		}

		/// <summary>
		/// Builds the old two-tab bar with wider tabs. It subscribes OnActiveTabChanged, whose
		/// switch runs SwitchToTab_V0 while the flag holds.
		/// </summary>
		private void CreateTabBar_V0()
		{
			m_TabBar = new TabBar( Name + "." + "ShopBar.swtTabBar.TabBar" );
			int iHeight = 16;
			int iTabWidth = 100;
			m_TabBar.AddTab( (int)EAchievementTab.Base, Localization.Translate("Avm_Achievements"), iTabWidth, iHeight );
			m_TabBar.AddTab( (int)EAchievementTab.Completed, Localization.Translate("Avm_Completed"), iTabWidth, 0 );
			m_TabBar.Init();
			m_TabBar.ActiveTabChanged += OnActiveTabChanged;
		}

		/// <summary>
		/// Like SwitchToTab, but it tracks m_eAchievementTabType and always rebuilds the
		/// achievement list.
		/// </summary>
		private void SwitchToTab_V0(int _iTabId)
		{
			NuiManager.Instance.SendUpdate((ProxyFactory factory) => {
				SwitchProxy swtShopContent = factory.Create<SwitchProxy>(Name + ".swtShopContent@");
				swtShopContent.CurrentIndex = _iTabId;
			});

			if (m_eAchievementTabType != EAchievementTab.None)
			{
				AchievementController.Instance.UpdateLastVisitTime(m_eAchievementTabType, DateTime.UtcNow);
			}

			m_eAchievementTabType = (EAchievementTab)_iTabId;
			UpdateAchievementsList(m_eAchievementTabType, true);

			//cascading is(at least) needed for performance optimization regarding the virtual listbox-requests
			ClearCascadingEffect();
		}

		private void SetTabBarVisible_V0(bool _bVisible)
		{
			NuiManager.Instance.SendUpdate((ProxyFactory factory) => {
				SwitchProxy swtTabBar = factory.Create<SwitchProxy>( string.Format( "{0}.{1}@", Name, "swtTabBar" ) );
				swtTabBar.CurrentIndex = _bVisible ? 1 : 0;
			} );
		}
		#endregion
		#endregion

		#region Members
		/// <summary>
		/// Keys of all guided achievements. Both sort variants build it lazily, and ResetStaticData
		/// and ResetGuideKeys clear it.
		/// </summary>
		public static HashSet<EAchievement> GUIDESKEYS = null;

		#region Structs
		/// <summary>
		/// Common data for a recovery card. MDId and DbId stay -1 and EKind stays None until a
		/// subclass sets them, and Collected marks an item as already paid for.
		/// </summary>
		private abstract class RecoverableItem
		{
			public int MDId = -1;
			public long DbId = -1;
			public string LocalizedTitle;
			public string LocalizedDescription;
			public string LocalizedDescriptionLong;
			public int RecoverPremiumCosts;
			public int UISortOrder;
			public DateTime DateCreated;
			public EKind EKind = EKind.None;
			public bool Collected = false;
		}
		/// <summary>
		/// Built from a missed daily mission. Texts, premium cost and sort order come from its
		/// master data and the level information for its starting HQ level.
		/// </summary>
		private class RecoverableMissionItem : RecoverableItem
		{
			private MDMission MDMission;
			public SimulationShared.EMissionState State;
			public byte HQLevelStart;
			public RecoverableMissionItem(IPlayerMission _mission)
			{
				MDMission = MDMain.Instance.Missions.FirstOrDefault(el => el.Id == _mission.IdMDMission);
				MDId = _mission.IdMDMission;
				DbId = _mission.Id;
				List<string> localizedTexts = _mission.GetLocalizedMissionTexts();
				LocalizedTitle        = localizedTexts[0];
				LocalizedDescription  = localizedTexts[1];
				LocalizedDescriptionLong = localizedTexts[2];

				MDMissionLevelInformation mdInfo = MDMission.MissionLevelInformations.FirstOrDefault(el => el.Id == _mission.HQLevelStart);
				// The premium cost is read from the recover costs for the HQ level at which the
				// mission started, truncated to int.
				RecoverPremiumCosts = (int)mdInfo.RecoverCosts.GetByKey(EResourceType.Premium).Amount;
				EKind = EKind.RecoverMission;
				State = (SimulationShared.EMissionState)_mission.State;
				UISortOrder = MDMission.UISortOrder;
				DateCreated = _mission.DateCreated;
				HQLevelStart = _mission.HQLevelStart;
			}
		}
		/// <summary>
		/// Built from a resource overflow. It is either a package of one PacketSize or the full
		/// overflow, and the texts for the two cases use different keys.
		/// </summary>
		private class RecoverableResourceItem : RecoverableItem
		{
			public EResourceType ResourceType;
			public int Amount;
			public bool IsPackage;
			public string LocalizedResourceName;
			public RecoverableResourceItem(EResourceType _eType, double _fAmount, int _iLevel, bool _bIsPackage)
			{
				EKind = EKind.RecoverResource;

				ResourceType = _eType;
				// The displayed amount is floored, so 1499.7 becomes 1499. The premium cost below
				// is computed from the unrounded amount.
				Amount = (int)Math.Floor(_fAmount);
				IsPackage = _bIsPackage;
				RecoverPremiumCosts = (int)MDMain.Instance.Exchange.GetPremiumCostForResourceRecover(_eType, _fAmount, _iLevel);

				LocalizedResourceName = Localization.DynamicTranslate(MDResourceType.GetDisplayName(ResourceType));
				if (_bIsPackage)
				{
					LocalizedTitle = Localization.TranslateFormat("RecoverPackageResourceXTitle", LocalizedResourceName);
					LocalizedDescription = Localization.TranslateFormat("RecoverPackageResourceXDescription", LocalizedResourceName);
					LocalizedDescriptionLong = Localization.Translate("RecoverResourceConfirmationPackageDescription");
				}
				else
				{
					LocalizedTitle = Localization.TranslateFormat("RecoverAllResourceXTitle", LocalizedResourceName);
					LocalizedDescription = Localization.TranslateFormat("RecoverAllResourceXDescription", LocalizedResourceName);
					LocalizedDescriptionLong = Localization.Translate("RecoverAllResourceConfirmationDescription");
				}
			}

			/// <summary>
			/// Only a full item that has not been recovered follows the live overflow. Packages
			/// keep their packet size, and recovered items keep the amount that was paid for.
			/// </summary>
			public void UpdateOverflowValue()
			{
				ResourceOverflowController overflowController = Application.Instance.OverflowController;
				if (!IsPackage && !Collected)
				{
					Amount = (int)Math.Floor(overflowController.ResourceOverflows[ResourceType]);
				}
			}
		}
		#endregion

		/// <summary>
		/// Resource ranks shared by every window instance. Constructors build it when null, and
		/// SortAchievements reads it for reward priority.
		/// </summary>
		private static Dictionary<EResourceType, int> m_dResourceSortPrio = null;

		#region V0
		/// <summary>
		/// Tab on screen in the old layout; the V0 methods use it in place of m_eCurrentTab.
		/// </summary>
		private EAchievementTab m_eAchievementTabType = EAchievementTab.Base;
		#endregion
		#endregion

		/// <summary>
		/// Version-change hook that clears both shared statics through ResetStaticData.
		/// </summary>
		internal static void VersionChangeReset()
		{
			ResetStaticData();
		}

		/// <summary>
		/// Version-change hook that clears only the guided-achievement keys.
		/// </summary>
		internal static void VersionChangeRestart()
		{
			ResetGuideKeys();
		}

		/// <summary>
		/// Version-change hook that raises VersionManager.ResetCounter by one.
		/// </summary>
		internal static void VersionChangeInit()
		{
			IncreaseResetCounter();
		}
	}
}
