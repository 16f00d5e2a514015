using System;
using System.Collections.Generic;
using System.Linq;
using Frontend.Data;
using Frontend.DataExtensions;
using Frontend.UI.Windows.Achievements;
using Frontend.View;
using GameState;
using GameStaticData;
using SimulationShared;
using SyraLin.Config;
using SyraLin.Math;
using SyraLin.Network;

namespace Frontend.Achievements
{
	/// <summary>
	/// Runs the guided achievements (one at a time: its current step, conditions, highlights) and
	/// keeps the player's achievements and missions for the UI: per-tab lists, "new" counters
	/// against the tab's last visit, collectable rewards, and added/changed/removed events. Step
	/// conditions read the game through the data providers registered here.
	/// </summary>
	public class AchievementController
	{
		#region Singleton
		private static AchievementController s_Instance = new AchievementController();

		public static AchievementController Instance
		{
			get { return s_Instance; }
		}
		#endregion

		private const string c_ConfigGroup = "Achievements";

		private List<object> m_DataProviders = new List<object>();
		private List<IMovableGuideUIHighlight> m_MovableHighlights = new List<IMovableGuideUIHighlight>();

		private Dictionary<int, Achievement> m_Achievements = new Dictionary<int, Achievement>();
		private Dictionary<long, Mission> m_Missions = new Dictionary<long, Mission>();
		private List<IPlayerMission> m_ActiveDailyMissions = new List<IPlayerMission>();
		private Dictionary<EMissionTab, int> m_NewCounts = new Dictionary<EMissionTab, int>();
		private HashSet<int> m_ExemptFromDoneTab = new HashSet<int>();
		private IPlayer m_Player;

		private GuidedAchievement m_CurrentAchievement;
		private GuidedAchievement m_QueuedAchievement;
		private bool m_bAchievementsEnabled = true;
		private bool m_bIgnoreUIUpdates;
		private bool m_bUpdateDeferred;

		public event Changed CurrentAchievementChanged;
		public event Changed NewAchievementCountChanged;
		public event Changed<IPlayerAchievement> AchievementAdded;
		public event Changed<IPlayerAchievement> AchievementChanged;
		public event Changed<IPlayerAchievement> AchievementRemoved;
		public event Changed<IPlayerMission> MissionAdded;
		public event Changed<IPlayerMission> MissionChanged;
		public event Changed<IPlayerMission> MissionRemoved;

		public GuidedAchievement CurrentActiveAchievement { get { return m_CurrentAchievement; } }

		public bool CheatHideGuideHighlights { get; set; }

		public bool WasNPCFortScouted { get; private set; }

		public bool WasAvmWindowOpened { get; private set; }

		public List<IPlayerMission> ActiveDailyMissions { get { return m_ActiveDailyMissions; } }

		/// <summary>
		/// While true (view transitions, pending server answers) step checks wait; the update asked
		/// for meanwhile runs when it turns false again.
		/// </summary>
		public bool IgnoreUIUpdates
		{
			get { return m_bIgnoreUIUpdates; }
			set
			{
				m_bIgnoreUIUpdates = value;
				if (!value && m_bUpdateDeferred)
				{
					m_bUpdateDeferred = false;
					UpdateCurrentAchievement(true);
				}
			}
		}

		/// <summary>
		/// Off stops step checks (e.g. while a building window runs its own tutorial).
		/// </summary>
		public bool AchievementsEnabled
		{
			get { return m_bAchievementsEnabled; }
			set { m_bAchievementsEnabled = value; }
		}

		public void SetAchievementGuideEnabled(bool _bEnabled)
		{
			AchievementsEnabled = _bEnabled;
		}

		#region Data providers
		public void RegisterDataProvider(object _provider)
		{
			if (_provider != null && !m_DataProviders.Contains(_provider))
				m_DataProviders.Add(_provider);
		}

		public void DeregisterDataProvider(object _provider)
		{
			m_DataProviders.Remove(_provider);
		}

		/// <summary>
		/// All registered providers of the given kind, oldest first (never null).
		/// </summary>
		public void GetDataProvider<T>(out List<T> _providers)
		{
			_providers = m_DataProviders.OfType<T>().ToList();
		}
		#endregion

		#region Player achievements and missions
		/// <summary>
		/// Binds to the own player's achievement and mission lists when the game view is entered.
		/// </summary>
		public void OnSwitchToGame()
		{
			IPlayer player = DataManager.OwnPlayer;
			if (player == m_Player)
				return;
			if (m_Player != null)
			{
				m_Player.AchievementsList.OnChange -= OnAchievementsListChange;
				m_Player.MissionList.OnChange -= OnMissionListChange;
			}
			foreach (Achievement avm in m_Achievements.Values)
				avm.SetAchievement(null);
			foreach (Mission mission in m_Missions.Values)
				mission.SetMission(null);
			m_Achievements.Clear();
			m_Missions.Clear();
			m_ActiveDailyMissions.Clear();

			m_Player = player;
			if (m_Player == null)
				return;
			m_Player.AchievementsList.OnChange += OnAchievementsListChange;
			m_Player.MissionList.OnChange += OnMissionListChange;
			OnAchievementsListChange(ChangeReason.Syncronisation);
			OnMissionListChange(ChangeReason.Syncronisation);
		}

		private void OnAchievementsListChange(ChangeReason _reason)
		{
			Dictionary<int, IPlayerAchievement> current = m_Player.AchievementsList.AllAchievements.ToDictionary(a => a.AchievementId);
			foreach (int id in m_Achievements.Keys.Where(k => !current.ContainsKey(k)).ToList())
			{
				IPlayerAchievement removed = m_Achievements[id].PlayerAchievement;
				m_Achievements[id].SetAchievement(null);
				m_Achievements.Remove(id);
				if (AchievementRemoved != null) AchievementRemoved(removed);
			}
			foreach (IPlayerAchievement playerAvm in current.Values)
			{
				Achievement avm;
				if (m_Achievements.TryGetValue(playerAvm.AchievementId, out avm))
				{
					avm.SetAchievement(playerAvm);
					continue;
				}
				avm = new Achievement();
				avm.SetAchievement(playerAvm);
				avm.Changed += OnAchievementChanged;
				m_Achievements.Add(playerAvm.AchievementId, avm);
				if (AchievementAdded != null) AchievementAdded(playerAvm);
			}
			UpdateNewAchievementCount();
		}

		private void OnAchievementChanged(Achievement _avm)
		{
			if (AchievementChanged != null) AchievementChanged(_avm.PlayerAchievement);
			UpdateNewAchievementCount();
			UpdateCurrentAchievement(false);
		}

		private void OnMissionListChange(ChangeReason _reason)
		{
			Dictionary<long, IPlayerMission> current = m_Player.MissionList.AllPlayerMissions.ToDictionary(m => m.Id);
			foreach (long id in m_Missions.Keys.Where(k => !current.ContainsKey(k)).ToList())
			{
				IPlayerMission removed = m_Missions[id].PlayerMission;
				m_Missions[id].SetMission(null);
				m_Missions.Remove(id);
				m_ActiveDailyMissions.Remove(removed);
				if (MissionRemoved != null) MissionRemoved(removed);
			}
			foreach (IPlayerMission playerMission in current.Values)
			{
				Mission mission;
				if (m_Missions.TryGetValue(playerMission.Id, out mission))
				{
					mission.SetMission(playerMission);
					continue;
				}
				mission = new Mission();
				mission.SetMission(playerMission);
				mission.Changed += OnMissionChanged;
				m_Missions.Add(playerMission.Id, mission);
				if (MissionAdded != null) MissionAdded(playerMission);
			}
			m_ActiveDailyMissions.RemoveAll(m => !current.ContainsKey(m.Id));
			foreach (IPlayerMission playerMission in current.Values)
			{
				if (IsActiveMission(playerMission) && !m_ActiveDailyMissions.Contains(playerMission))
					m_ActiveDailyMissions.Add(playerMission);
			}
			UpdateNewAchievementCount();
		}

		private void OnMissionChanged(Mission _mission)
		{
			if (MissionChanged != null) MissionChanged(_mission.PlayerMission);
			UpdateNewAchievementCount();
		}

		private static bool IsActiveMission(IPlayerMission _mission)
		{
			return _mission.State == (int)EMissionState.Running || _mission.State == (int)EMissionState.Completed;
		}

		private IEnumerable<IPlayerAchievement> PlayerAchievements
		{
			get
			{
				if (DataManager.OwnPlayer == null || DataManager.OwnPlayer.AchievementsList == null)
					return Enumerable.Empty<IPlayerAchievement>();
				return DataManager.OwnPlayer.AchievementsList.AllAchievements;
			}
		}

		/// <summary>
		/// The tab an achievement shows in: collected ones under Completed (unless just collected in
		/// the open window, see ExemptAchievementFromDoneTab), the others under the tab of their
		/// type; hidden ones under none.
		/// </summary>
		private EMissionTab GetTab(IPlayerAchievement _avm)
		{
			MDAchievement md = MDMain.Instance.Achievements.GetByKey((EAchievement)_avm.AchievementId);
			if (md == null || md.IsHidden || _avm.State == (int)SimulationShared.EAchievementState.Hidden)
				return EMissionTab.None;
			if (_avm.State == (int)SimulationShared.EAchievementState.Collected && !m_ExemptFromDoneTab.Contains(_avm.AchievementId))
				return EMissionTab.Completed;
			switch (md.AchievementType)
			{
				case EAchievementType.Base: return EMissionTab.Base;
				case EAchievementType.Combat: return EMissionTab.Combat;
				case EAchievementType.War: return EMissionTab.War;
				default: return EMissionTab.Other;
			}
		}

		private bool InTab(IPlayerAchievement _avm, EMissionTab _eTab)
		{
			EMissionTab tab = GetTab(_avm);
			if (tab == EMissionTab.None)
				return false;
			return _eTab == EMissionTab.None || _eTab == EMissionTab.AllAchievements ? tab != EMissionTab.Completed : tab == _eTab;
		}

		public List<IPlayerAchievement> GetAchievementsInTab(EMissionTab _eTab)
		{
			return PlayerAchievements.Where(a => InTab(a, _eTab)).ToList();
		}

		public List<IPlayerAchievement> GetAchievementsInTab(EAchievementTab _eTab)
		{
			return GetAchievementsInTab((EMissionTab)_eTab);
		}

		public bool CollectableAchievementsInTab(EMissionTab _eTab)
		{
			return PlayerAchievements.Any(a => a.State == (int)SimulationShared.EAchievementState.Completed && InTab(a, _eTab));
		}

		public bool CollectableAchievementsInTab(EAchievementTab _eTab)
		{
			return CollectableAchievementsInTab((EMissionTab)_eTab);
		}

		/// <summary>
		/// The first achievement tab (Base, Combat, War, Other) holding a reward to collect, or None.
		/// </summary>
		public EMissionTab FirstCollectableTab
		{
			get
			{
				foreach (EMissionTab tab in new EMissionTab[] { EMissionTab.Base, EMissionTab.Combat, EMissionTab.War, EMissionTab.Other })
				{
					if (CollectableAchievementsInTab(tab))
						return tab;
				}
				return EMissionTab.None;
			}
		}

		/// <summary>
		/// The reward resources of all achievements waiting to be collected (each kind once).
		/// </summary>
		public List<EResourceType> CollectableRewards
		{
			get
			{
				List<EResourceType> rewards = new List<EResourceType>();
				foreach (IPlayerAchievement avm in PlayerAchievements.Where(a => a.State == (int)SimulationShared.EAchievementState.Completed))
				{
					MDAchievement md = MDMain.Instance.Achievements.GetByKey((EAchievement)avm.AchievementId);
					if (md != null && md.Reward != null && !rewards.Contains(md.Reward.Id))
						rewards.Add(md.Reward.Id);
				}
				return rewards;
			}
		}

		/// <summary>
		/// Progress of the running guided achievement (first condition of its first completion
		/// group, with the display offset), as the achievement list shows it.
		/// </summary>
		public bool GetFirstProgress(out int _iCurrent, out int _iTotal)
		{
			_iCurrent = 0;
			_iTotal = 0;
			if (m_CurrentAchievement == null || m_CurrentAchievement.AchievementObject == null)
				return false;
			MDAchievement md = MDMain.Instance.Achievements.GetByKey(m_CurrentAchievement.AchievementId);
			if (md == null || md.CompletionConditions.Count == 0 || md.CompletionConditions[0].Conditions.Count == 0)
				return false;
			_iTotal = (int)md.CompletionConditions[0].Conditions[0].GetMaxProgress() + md.Visuals.CompletionOffset;
			_iCurrent = (int)m_CurrentAchievement.AchievementObject.Progress + md.Visuals.CompletionOffset;
			return true;
		}
		#endregion

		#region New counters and last visit
		public DateTime GetLastVisitTime(EMissionTab _eTab)
		{
			long ticks = ConfigManager.GetValue<long>(c_ConfigGroup, "LastVisit" + _eTab, 0L);
			return ticks > 0 ? new DateTime(ticks, DateTimeKind.Utc) : DateTime.MinValue;
		}

		public DateTime GetLastVisitTime(EAchievementTab _eTab)
		{
			return GetLastVisitTime((EMissionTab)_eTab);
		}

		public void UpdateLastVisitTime(EMissionTab _eTab, DateTime _time)
		{
			ConfigManager.SetValue("clientConfig", c_ConfigGroup, "LastVisit" + _eTab, _time.Ticks);
			UpdateNewAchievementCount();
		}

		public void UpdateLastVisitTime(EAchievementTab _eTab, DateTime _time)
		{
			UpdateLastVisitTime((EMissionTab)_eTab, _time);
		}

		/// <summary>
		/// Counts per tab what appeared since the tab was last visited (achievements by their
		/// visible time, daily missions by their creation); None sums the achievement tabs.
		/// </summary>
		public void UpdateNewAchievementCount()
		{
			Dictionary<EMissionTab, int> counts = new Dictionary<EMissionTab, int>();
			foreach (IPlayerAchievement avm in PlayerAchievements)
			{
				EMissionTab tab = GetTab(avm);
				if (tab == EMissionTab.None || tab == EMissionTab.Completed || avm.VisibleTime <= GetLastVisitTime(tab))
					continue;
				counts[tab] = (counts.ContainsKey(tab) ? counts[tab] : 0) + 1;
			}
			counts[EMissionTab.None] = counts.Values.Sum();
			DateTime dailyVisit = GetLastVisitTime(EMissionTab.Daily);
			counts[EMissionTab.Daily] = m_ActiveDailyMissions.Count(m => m.DateCreated > dailyVisit);

			bool bChanged = counts.Count != m_NewCounts.Count || counts.Any(c => !m_NewCounts.ContainsKey(c.Key) || m_NewCounts[c.Key] != c.Value);
			m_NewCounts = counts;
			if (bChanged && NewAchievementCountChanged != null)
				NewAchievementCountChanged();
		}

		public int GetNewAchievementCount(EMissionTab _eTab)
		{
			int count;
			return m_NewCounts.TryGetValue(_eTab, out count) ? count : 0;
		}

		public int GetNewAchievementCount(EAchievementTab _eTab)
		{
			return GetNewAchievementCount((EMissionTab)_eTab);
		}

		/// <summary>
		/// The counter as the tab badge shows it: empty when nothing is new.
		/// </summary>
		public string GetNewAchievementCountString(EMissionTab _eTab)
		{
			int count = GetNewAchievementCount(_eTab);
			return count > 0 ? count.ToString() : string.Empty;
		}

		public string GetNewAchievementCountString(EAchievementTab _eTab)
		{
			return GetNewAchievementCountString((EMissionTab)_eTab);
		}
		#endregion

		#region Guided achievement
		public bool IsGuidedAchievementRunning(EAchievement _eAchievement)
		{
			return m_CurrentAchievement != null && m_CurrentAchievement.AchievementId == _eAchievement;
		}

		/// <summary>
		/// Starts the guide of highest priority whose achievement is started or waits for its
		/// reward, if none runs. A guide that interrupts others replaces an interruptable one; in
		/// combat the swap waits for CheckQeuedGuideSwap. _bRestart stops the current guide first.
		/// </summary>
		public void CheckStartNextAvailableGuidedAchievement(bool _bRestart = false)
		{
			if (DataManager.OwnPlayer == null || MDMain.Instance == null || MDMain.Instance.GuidedAchievements == null)
				return;
			if (_bRestart)
				StopCurrentAchievement();

			if (m_CurrentAchievement != null && !m_CurrentAchievement.CanStartGuide() && !m_CurrentAchievement.CanCollectGuide())
				StopCurrentAchievement();

			MDGuidedAchievement next = MDMain.Instance.GuidedAchievements
				.Where(g => m_CurrentAchievement == null || g.Id != m_CurrentAchievement.AchievementId)
				.Where(g => PlayerAchievements.Any(a => a.AchievementId == (int)g.Id
					&& (a.State == (int)SimulationShared.EAchievementState.Running || a.State == (int)SimulationShared.EAchievementState.Completed)))
				.OrderByDescending(g => g.PriorityOrder)
				.FirstOrDefault();
			if (next == null)
				return;

			if (m_CurrentAchievement != null)
			{
				if (!next.InterruptingOthers || !m_CurrentAchievement.MDGAvm.IsInterruptable)
					return;
				if (Application.Instance != null && Application.Instance.CurrentViewType == EViewType.Combat)
				{
					m_QueuedAchievement = CreateGuide(next);
					return;
				}
				StopCurrentAchievement();
			}
			StartGuide(CreateGuide(next));
		}

		/// <summary>
		/// Starts the guide of the given achievement (chosen by the player), replacing the current.
		/// </summary>
		public void StartAchievement(EAchievement _eAchievement)
		{
			MDGuidedAchievement md = MDMain.Instance.GuidedAchievements.GetByKey(_eAchievement);
			if (md == null || IsGuidedAchievementRunning(_eAchievement))
				return;
			StopCurrentAchievement();
			StartGuide(CreateGuide(md));
		}

		/// <summary>
		/// Runs a guide swap that waited for the combat to end.
		/// </summary>
		public void CheckQeuedGuideSwap()
		{
			if (m_QueuedAchievement == null)
				return;
			GuidedAchievement queued = m_QueuedAchievement;
			m_QueuedAchievement = null;
			StopCurrentAchievement();
			StartGuide(queued);
		}

		private GuidedAchievement CreateGuide(MDGuidedAchievement _md)
		{
			IPlayerAchievement playerAvm = PlayerAchievements.FirstOrDefault(a => a.AchievementId == (int)_md.Id);
			return new GuidedAchievement(_md, playerAvm);
		}

		private void StartGuide(GuidedAchievement _guide)
		{
			m_CurrentAchievement = _guide;
			_guide.Start(_guide.CanCollectGuide());
			if (CurrentAchievementChanged != null)
				CurrentAchievementChanged();
		}

		public void StopCurrentAchievement()
		{
			if (m_CurrentAchievement == null)
				return;
			GuidedAchievement stopped = m_CurrentAchievement;
			m_CurrentAchievement = null;
			stopped.DetachEventHandler();
			stopped.Stop();
			if (CurrentAchievementChanged != null)
				CurrentAchievementChanged();
		}

		/// <summary>
		/// Checks the current guide's step conditions; a step change (or bForceUpdate) refreshes
		/// the guide UI and tells the listeners.
		/// </summary>
		public void UpdateCurrentAchievement(bool bForceUpdate = false)
		{
			if (m_bIgnoreUIUpdates)
			{
				m_bUpdateDeferred = true;
				return;
			}
			if (m_CurrentAchievement == null || !m_bAchievementsEnabled)
				return;
			int stepIndex = m_CurrentAchievement.CurrentStepIndex;
			bool bUpdated = m_CurrentAchievement.CheckCurrentStepConditions(bForceUpdate);
			if ((bUpdated || bForceUpdate || stepIndex != m_CurrentAchievement.CurrentStepIndex) && CurrentAchievementChanged != null)
				CurrentAchievementChanged();
		}

		public void SetCurrentAchievementDeferredConditionTrue(MDGuidedAchievement.EDeferredCondition _condition)
		{
			if (m_CurrentAchievement != null)
				m_CurrentAchievement.SetDeferredConditionTrue(_condition);
		}

		public void AchievementGuideWindowClosed()
		{
			UpdateCurrentAchievement(false);
		}

		public void AchievementWindowOpened()
		{
			WasAvmWindowOpened = true;
			UpdateCurrentAchievement(false);
		}

		public void EnemyFortScouted()
		{
			WasNPCFortScouted = true;
			UpdateCurrentAchievement(false);
		}

		/// <summary>
		/// Collects the reward; the callback gets whether the server accepted. A collected guide
		/// ends.
		/// </summary>
		/// <summary>
		/// Keeps an achievement collected in the open window in its tab until the window closes.
		/// </summary>
		public void ExemptAchievementFromDoneTab(EAchievement _eAchievement)
		{
			m_ExemptFromDoneTab.Add((int)_eAchievement);
		}

		public void ClearExemptFromDoneTabList()
		{
			m_ExemptFromDoneTab.Clear();
			UpdateNewAchievementCount();
		}

		public void CollectAchievementReward(EAchievement _eAchievement, Action<bool> _callback = null)
		{
			DataManager.OwnPlayer.CollectReward(_eAchievement, (ESimulationErrorCode _error) =>
			{
				bool bOk = _error == ESimulationErrorCode.Success;
				if (bOk && IsGuidedAchievementRunning(_eAchievement))
					StopCurrentAchievement();
				if (_callback != null)
					_callback(bOk);
			});
		}

		public void ReactivateMissionConfirmed(int _iPremiumCosts, IPlayerMission _mission, Action<ESimulationErrorCode, bool> _callback)
		{
			_mission.Reactivate(_iPremiumCosts, (ESimulationErrorCode _error) =>
			{
				if (_callback != null)
					_callback(_error, _error == ESimulationErrorCode.Success);
			});
		}

		public void GenerateAchievementBIEvent(EAchievement _eAchievement, string _sStep)
		{
			if (DataManager.IsConnected)
				DataManager.GenerateBIEvent("guided_achievement", _eAchievement.ToString(), _sStep, m_CurrentAchievement != null ? m_CurrentAchievement.CurrentStepIndex.ToString() : "");
		}
		#endregion

		#region Highlights
		public List<MDGuidedAchievementHighlightUIElement> GetCurrentUIHighlights()
		{
			return GetCurrentHighlights<MDGuidedAchievementHighlightUIElement>();
		}

		public List<MDGuidedAchievementHighlightWorldElement> GetCurrentWorldHighlights()
		{
			return GetCurrentHighlights<MDGuidedAchievementHighlightWorldElement>();
		}

		private List<T> GetCurrentHighlights<T>() where T : MDGuidedAchievementHighlight
		{
			if (CheatHideGuideHighlights || m_CurrentAchievement == null || m_CurrentAchievement.CurrentStep == null)
				return new List<T>();
			return m_CurrentAchievement.CurrentStep.MDStep.Highlights.Highlights.OfType<T>().ToList();
		}

		/// <summary>
		/// A window is under a forced click when the current step highlights an element in it;
		/// _paths gets those element paths.
		/// </summary>
		public bool IsUnderForceClick<T>(Frontend.UI.Windows.Window<T> _window, out List<string> _paths) where T : Frontend.UI.UI
		{
			_paths = GetCurrentUIHighlights()
				.Where(h => h.UIElement == MDGuidedAchievementHighlightUIElement.EUIElement.FullQualifiedNUIElement && h.NUIPath.StartsWith(_window.Name))
				.Select(h => h.NUIPath).ToList();
			return _paths.Count > 0;
		}

		public void RegisterMovableGuideHighlight(IMovableGuideUIHighlight _highlight)
		{
			if (m_MovableHighlights.Contains(_highlight))
				return;
			m_MovableHighlights.Add(_highlight);
			_highlight.ScreenVisibilityChanged += OnScreenVisibilityChanged;
		}

		public void DeregisterMovableGuideHighlight(IMovableGuideUIHighlight _highlight)
		{
			if (m_MovableHighlights.Remove(_highlight))
				_highlight.ScreenVisibilityChanged -= OnScreenVisibilityChanged;
		}

		/// <summary>
		/// Keeps the current step's context menu arrow on screen: hidden while the menu is off
		/// screen, turned towards the edge the menu sticks out of, upright when fully visible.
		/// </summary>
		private void OnScreenVisibilityChanged(EViewType _eView, EScreenVisibility _eVisibility, Vector2 _position)
		{
			if (m_CurrentAchievement == null || m_CurrentAchievement.CurrentStep == null || !m_CurrentAchievement.CurrentStep.HasContextMenuHighlight())
				return;
			AchievementStep step = m_CurrentAchievement.CurrentStep;
			if (_eVisibility.HasFlag(EScreenVisibility.NotVisible))
			{
				step.HideContextMenuArrow();
				return;
			}
			int iAngle = 0;
			if (_eVisibility.HasFlag(EScreenVisibility.VisibleLeft)) iAngle = 90;
			else if (_eVisibility.HasFlag(EScreenVisibility.VisibleTop)) iAngle = 180;
			else if (_eVisibility.HasFlag(EScreenVisibility.VisibleRight)) iAngle = 270;
			step.ShowContextMenuArrow();
			step.RotateContextMenuArrow(iAngle);
		}
		#endregion

		#region Version change
		/// <summary>
		/// A version change starts with a fresh controller: no guide, providers or player bound.
		/// </summary>
		internal static void VersionChangeReset()
		{
			s_Instance = new AchievementController();
		}

		internal static void VersionChangeRestart()
		{
		}

		internal static void VersionChangeInit()
		{
		}
		#endregion
	}
}
