// Stand-in for the game's servers: each player's progress (achievements, daily missions, items, the player
// story events and the news clips read, points production, resources lost over storage), taken from the
// master data the client loads (Binary/MasterData.bin, read with the client's own MDLoader), and the calls
// that change it.
using System;
using System.Collections.Generic;
using System.Linq;
using GameStaticData;

namespace GameServer
{
	public partial class Game
	{
		#region Master data
		/// <summary>This server's resource name of a master-data resource ("Premium" for the premium currency; null: none held).</summary>
		static string ResourceName(EResourceType type)
		{
			return s_ResourceTypes.TryGetValue(type, out string name) ? name : type == EResourceType.Premium ? "Premium" : null;
		}

		static bool Compare(long value, ENumericComparisonType comparison, long target)
		{
			switch (comparison)
			{
				case ENumericComparisonType.Equal: return value == target;
				case ENumericComparisonType.Less: return value < target;
				case ENumericComparisonType.LessOrEqual: return value <= target;
				case ENumericComparisonType.Greater: return value > target;
				default: return value >= target;
			}
		}
		#endregion

		const byte c_AvmHidden = 0, c_AvmRunning = 1, c_AvmCompleted = 2, c_AvmCollected = 3;         // EAchievementState
		const byte c_MissionRunning = 1, c_MissionCompleted = 2, c_MissionMissed = 3, c_MissionCollected = 4; // EMissionState
		const int c_InvalidAchievementId = 43, c_InvalidAchievementState = 44, c_NoProductionRunning = 82,
			c_InsufficientPremiumCurrency = 89, c_SpendingLimitReached = 90;
		const uint c_RemoveItems = 2437667105;
		static readonly string[] s_Overflows = { "Grind", "Progress", "Speedup", "Coolant" };

		class PlayerAchievement
		{
			public int Id;
			public byte State;
			public DateTime VisibleTime, CompletedTime;
			public long Progress;
		}

		class PlayerMission
		{
			public long Id;
			public int MDId, Progress;
			public byte State, HQLevelStart;
			public DateTime Created, Started, Completed;
		}

		/// <summary>What a player has beyond the core records: achievements, missions, items, story events.</summary>
		class PlayerProgress
		{
			public readonly Dictionary<int, PlayerAchievement> Achievements = new Dictionary<int, PlayerAchievement>();
			public readonly Dictionary<long, PlayerMission> Missions = new Dictionary<long, PlayerMission>();
			public readonly Dictionary<int, int> Items = new Dictionary<int, int>();
			public readonly Dictionary<int, long> Stories = new Dictionary<int, long>();     // MD story event id, start step
			public readonly List<long> StoryRead = new List<long>();                         // event id << 32 | clip id
			public readonly Dictionary<string, double> Overflow = new Dictionary<string, double>();
			public DateTime MissionDay;
			public readonly HashSet<string> Producing = new HashSet<string>();        // the points being produced
			public readonly List<NPCBase> CampsDestroyed = new List<NPCBase>();       // the NPC bases whose headquarters the player's attacks destroyed
		}

		readonly Dictionary<long, PlayerProgress> m_Progress = new Dictionary<long, PlayerProgress>();

		/// <summary>A player's progress; a new player starts with every achievement of master data, a stack of each item and the day's missions.</summary>
		PlayerProgress Progress(Player me)
		{
			if (m_Progress.TryGetValue(me.Id, out PlayerProgress p))
				return p;
			p = m_Progress[me.Id] = new PlayerProgress();
			foreach (MDAchievement md in MD.Achievements)
				p.Achievements[(int)md.Id] = new PlayerAchievement { Id = (int)md.Id };
			foreach (MDItem item in MD.Items)
				p.Items[item.Id] = item.MaxStackSize;
			foreach (string name in s_Overflows)
				p.Overflow[name] = 0;
			UpdateAchievements(me, p);
			StartMissionDay(me, p);
			return p;
		}

		#region State records
		/// <summary>The progress fields of a player record.</summary>
		void ProgressFields(W w, Player me)
		{
			PlayerProgress p = Progress(me);
			w.F("TechPower", me.TechPower);
			w.T("AchievementsList");
			foreach (PlayerAchievement a in p.Achievements.Values)
				AchievementRecord(w, a);
			w.End();
			w.T("MissionList");
			foreach (PlayerMission m in p.Missions.Values)
				MissionRecord(w, m);
			w.End();
			foreach (KeyValuePair<int, int> item in p.Items)
				ItemRecord(w, item.Key, item.Value);
			StoryFields(w, p);
			OverflowFields(w, p);
		}

		static void AchievementRecord(W w, PlayerAchievement a)
		{
			w.T("Achievements"); w.Write(a.Id);
			w.F("AchievementId", a.Id);
			w.F("State", a.State);
			w.F("VisibleTime", a.VisibleTime);
			w.F("CompletedTime", a.CompletedTime);
			w.F("Progress", a.Progress);
			w.End();
		}

		static void MissionRecord(W w, PlayerMission m)
		{
			w.T("PlayerMissions"); w.Write(m.Id);
			w.F("Id", m.Id);
			w.F("IdMDMission", m.MDId);
			w.F("State", m.State);
			w.F("HQLevelStart", m.HQLevelStart);
			w.F("DateCreated", m.Created);
			w.F("DateStarted", m.Started);
			w.F("DateCompleted", m.Completed);
			w.F("Progress", m.Progress);
			w.End();
		}

		/// <summary>An item stack, or its removal once used up.</summary>
		static void ItemRecord(W w, int id, int amount)
		{
			if (amount <= 0)
			{
				w.Write(c_RemoveItems); w.Write(id);
				return;
			}
			w.T("Items"); w.Write(id);
			w.F("MDItemId", id);
			w.F("Amount", amount);
			w.End();
		}

		static void StoryFields(W w, PlayerProgress p)
		{
			w.T("StoryEventList");
			foreach (KeyValuePair<int, long> story in p.Stories)
			{
				w.T("StoryEvents"); w.Write(story.Key);
				w.F("StoryEventMDId", story.Key);
				w.F("StartStep", story.Value);
				w.F("AllianceNamePlayer", (string)null);
				w.F("POIMDId", 0);
				w.End();
			}
			w.End();
			w.T("StoryEventRead"); w.Write(p.StoryRead.Count);
			p.StoryRead.ForEach(w.Write);
		}

		static void OverflowFields(W w, PlayerProgress p)
		{
			foreach (KeyValuePair<string, double> overflow in p.Overflow)
				w.F("ResourceOverflow" + overflow.Key, overflow.Value);
		}

		/// <summary>Pushes the given achievements (null: none) and mission to the player, with the resources and user record a reward changed.</summary>
		void PushProgress(Player me, IEnumerable<PlayerAchievement> achievements, PlayerMission mission, List<string> resources, bool stories = false)
		{
			PlayerProgress p = Progress(me);
			Push(me, PlayerRecord(me, w =>
			{
				if (achievements != null)
				{
					w.T("AchievementsList");
					foreach (PlayerAchievement a in achievements)
						AchievementRecord(w, a);
					w.End();
				}
				if (mission != null)
				{
					w.T("MissionList"); MissionRecord(w, mission); w.End();
				}
				foreach (string name in resources.Where(n => n != "Premium"))
					ResourceFields(w, me, name);
				if (stories)
					StoryFields(w, p);
				OverflowFields(w, p);
			}));
			if (resources.Contains("Premium"))
				PushUser(me);
		}
		#endregion

		#region Rewards and costs
		/// <summary>Adds a master-data resource amount to the player; what passes the storage is lost to the overflow the player may recover.</summary>
		void Give(Player me, MDResourceAmount amount, List<string> changed)
		{
			string name = amount == null ? null : ResourceName(amount.Id);
			if (name == null)
				return;
			changed.Add(name);
			if (name == "Premium")
			{
				me.Premium += (long)amount.Amount;
				return;
			}
			Res res = me.Resources[name];
			long step = Step;
			double value = res.Value(step), room = Math.Max(0, res.Storage - value);
			res.Amount = value + Math.Min(room, amount.Amount);
			res.Step = step;
			if (amount.Amount > room && Progress(me).Overflow.ContainsKey(name))
				Progress(me).Overflow[name] += amount.Amount - room;
		}

		#endregion

		#region Achievements
		/// <summary>The value a condition measures on what this server holds (conditions on what it does not hold measure 0).</summary>
		long Measure(Player me, MDAchievementCondition condition)
		{
			Base home = m_Bases[me.MainBase];
			switch (condition)
			{
				case MDAchievementConditionBuildingAmount c:
					return home.Buildings.Values.Count(b => (c.MDBuildingId == 0 || b.MDBuildingId == c.MDBuildingId) && !b.IsConstructionRunning && Compare(b.UpgradeLevel, c.LevelComparisonType, c.Level));
				case MDAchievementConditionUpgradeLevel c:
					return me.UpgradeLevels.Values.Where(u => u.UpgradeIdAndType == ((int)c.UpgradeType << 16 | (c.MdUpgradeId & 0xFFFF))).Select(u => (long)u.UpgradeLevel).DefaultIfEmpty(0).Max();
				case MDAchievementConditionAllianceJoined c:
					return me.AllianceId != 0 ? 1 : 0;
				case MDAchievementConditionPlayerHasItem c:
					return Progress(me).Items.TryGetValue(c.IdMDItem, out int amount) ? amount : 0;
				case MDAchievementConditionResourceStored c:
					string name = ResourceName(c.ResourceType);
					return name == null || name == "Premium" ? 0 : (long)me.Resources[name].Value(Step);
				case MDAchievementConditionAchievementState c:
					return Progress(me).Achievements.TryGetValue((int)c.Achievement, out PlayerAchievement a) ? a.State : 0;
				case MDAchievementConditionCounterAttackAmount c:
					return CounterAttacksEnded(me);
				case MDAchievementConditionNpcDestroyed c:
					return Progress(me).CampsDestroyed.Count(n => IsNpcType((ENPCBaseType)n.Type, c.NpcType) && Compare(n.Level, c.LevelComparisonType, c.Level));
				default:
					return 0;
			}
		}

		/// <summary>Whether an NPC base of this type is one a NpcDestroyed condition counts (camps: all but forts and outposts).</summary>
		static bool IsNpcType(ENPCBaseType type, MDAchievementConditionNpcDestroyed.ENpcType npcType)
		{
			switch (npcType)
			{
				case MDAchievementConditionNpcDestroyed.ENpcType.Any: return true;
				case MDAchievementConditionNpcDestroyed.ENpcType.AnyCamp: return type != ENPCBaseType.Fort && type != ENPCBaseType.Outpost;
				case MDAchievementConditionNpcDestroyed.ENpcType.AnyGrindAndSpeedup: return type == ENPCBaseType.GrindCamp || type == ENPCBaseType.SpeedupCamp;
				default: return npcType.ToString() == type.ToString();
			}
		}

		bool Met(Player me, MDAchievementCondition condition)
		{
			long value = Measure(me, condition);
			switch (condition)
			{
				case MDAchievementConditionBuildingAmount c: return Compare(value, c.AmountComparisonType, c.Amount);
				case MDAchievementConditionUpgradeLevel c: return Compare(value, c.ComparisonType, c.Level);
				case MDAchievementConditionPlayerHasItem c: return Compare(value, c.ComparisonType, c.Amount);
				case MDAchievementConditionResourceStored c: return Compare(value, c.ComparisonType, c.Amount);
				case MDAchievementConditionCounterAttackAmount c: return Compare(value, c.ComparisonType, c.Amount);
				case MDAchievementConditionAchievementState c: return value >= (long)c.State;
				case MDAchievementConditionNpcDestroyed c: return Compare(value, c.ComparisonType, c.Amount);
				default: return value >= condition.GetMaxProgress() && condition.GetMaxProgress() > 0;
			}
		}

		/// <summary>Any group with all its conditions met (no groups: met).</summary>
		bool Met(Player me, List<MDAchievementConditionGroup> groups)
		{
			return groups == null || groups.Count == 0 || groups.Any(g => g.Conditions.All(c => Met(me, c)));
		}

		/// <summary>Shows the achievements whose visibility conditions are met, measures the running ones and completes those whose conditions are met; returns the changed.</summary>
		List<PlayerAchievement> UpdateAchievements(Player me, PlayerProgress p)
		{
			var changed = new List<PlayerAchievement>();
			foreach (PlayerAchievement a in p.Achievements.Values)
			{
				MDAchievement md = MD.Achievements.GetByKey((EAchievement)a.Id);
				byte state = a.State;
				long progress = a.Progress;
				if (a.State == c_AvmHidden && Met(me, md.VisibilityConditions)
					&& (md.RequiredAchievement == null || md.RequiredAchievement.Achievement == EAchievement.None || Met(me, md.RequiredAchievement)))
				{
					a.State = c_AvmRunning;
					a.VisibleTime = DateTime.UtcNow;
				}
				if (a.State == c_AvmRunning)
				{
					if (md.CompletionConditions.Count > 0 && md.CompletionConditions[0].Conditions.Count > 0)
						a.Progress = Math.Min(Measure(me, md.CompletionConditions[0].Conditions[0]), md.CompletionConditions[0].Conditions[0].GetMaxProgress());
					if (md.CompletionConditions.Count > 0 && Met(me, md.CompletionConditions))
						Complete(me, p, a, md);
				}
				if (a.State != state || a.Progress != progress)
					changed.Add(a);
			}
			return changed;
		}

		void Complete(Player me, PlayerProgress p, PlayerAchievement a, MDAchievement md)
		{
			a.State = c_AvmCompleted;
			a.CompletedTime = DateTime.UtcNow;
			StartStory(p, md.PlayerStoryEventOnCompleted);
		}

		/// <summary>A player story event of master data (0: none) joins the player's story events from now.</summary>
		bool StartStory(PlayerProgress p, int mdStoryEvent)
		{
			if (mdStoryEvent <= 0 || MD.StoryEvents.GetById(mdStoryEvent) == null || p.Stories.ContainsKey(mdStoryEvent))
				return false;
			p.Stories[mdStoryEvent] = Step;
			return true;
		}

		[Handles(3163755575)] // PlayerUpdateAchievements
		bool PlayerUpdateAchievements(Session s, R r, W w)
		{
			PushAchievements(s.Player, Progress(s.Player));
			return Result(w, c_Success);
		}

		/// <summary>Updates the player's achievements and pushes those changed (with the story events an achievement started).</summary>
		void PushAchievements(Player me, PlayerProgress p)
		{
			int stories = p.Stories.Count;
			List<PlayerAchievement> changed = UpdateAchievements(me, p);
			if (changed.Count > 0)
				PushProgress(me, changed, null, new List<string>(), p.Stories.Count != stories);
		}

		[Handles(3942180565)] // PlayerSetAchievementSolved
		bool PlayerSetAchievementSolved(Session s, R r, W w)
		{
			PlayerProgress p = Progress(s.Player);
			if (!p.Achievements.TryGetValue(r.Int(), out PlayerAchievement a))
				return Result(w, c_InvalidAchievementId);
			MDAchievement md = MD.Achievements.GetByKey((EAchievement)a.Id);
			if (!md.IsSetSolvedAllowed || a.State != c_AvmRunning)
				return Result(w, c_InvalidAchievementState);
			Complete(s.Player, p, a, md);
			PushProgress(s.Player, new[] { a }, null, new List<string>(), true);
			return Result(w, c_Success);
		}

		[Handles(991826097)] // PlayerCollectAchievementReward
		bool PlayerCollectAchievementReward(Session s, R r, W w)
		{
			PlayerProgress p = Progress(s.Player);
			if (!p.Achievements.TryGetValue(r.Int(), out PlayerAchievement a))
				return Result(w, c_InvalidAchievementId);
			if (a.State != c_AvmCompleted)
				return Result(w, c_InvalidAchievementState);
			MDAchievement md = MD.Achievements.GetByKey((EAchievement)a.Id);
			var resources = new List<string>();
			a.State = c_AvmCollected;
			Give(s.Player, md.Reward, resources);
			StartStory(p, md.PlayerStoryEventOnCollect);
			var changed = UpdateAchievements(s.Player, p);
			changed.Insert(0, a);
			PushProgress(s.Player, changed, null, resources, true);
			return Result(w, c_Success);
		}
		#endregion

		#region Missions
		static readonly TimeSpan s_MissionDay = TimeSpan.FromDays(1);

		/// <summary>The next daily mission reset (midnight UTC), WorldConfig.MissionResetTime.</summary>
		static DateTime MissionResetTime { get { return DateTime.UtcNow.Date + s_MissionDay; } }

		/// <summary>A new mission day: the running missions of the last are missed; each enabled mission of master data whose requirements the player meets starts.</summary>
		List<PlayerMission> StartMissionDay(Player me, PlayerProgress p)
		{
			var changed = new List<PlayerMission>();
			foreach (PlayerMission m in p.Missions.Values.Where(m => m.State == c_MissionRunning))
			{
				m.State = c_MissionMissed;
				changed.Add(m);
			}
			p.MissionDay = DateTime.UtcNow.Date;
			short hq = HqLevel(m_Bases[me.MainBase]);
			foreach (MDMission md in MD.Missions.Where(md => md.IsEnabled && md.CycleType == ECycleType.Daily))
			{
				if (md.Requirements != null && md.Requirements.OfType<MDMissionRequirementHQLevel>().Any(q => !Compare(hq, q.ComparisonType, q.Level)))
					continue;
				var m = new PlayerMission { Id = m_NextId++, MDId = md.Id, State = c_MissionRunning, HQLevelStart = (byte)hq, Created = DateTime.UtcNow, Started = DateTime.UtcNow };
				p.Missions[m.Id] = m;
				changed.Add(m);
			}
			return changed;
		}

		MDMissionLevelInformation MissionLevel(PlayerMission m)
		{
			return MD.Missions.GetById(m.MDId).MissionLevelInformations.FirstOrDefault(l => l.Id == m.HQLevelStart);
		}

		[Handles(1638456297)] // PlayerMissionRewardCollect
		bool PlayerMissionRewardCollect(Session s, R r, W w)
		{
			if (!Progress(s.Player).Missions.TryGetValue(r.Long(), out PlayerMission m) || m.State != c_MissionCompleted)
				return Result(w, c_InvalidArguments);
			var resources = new List<string>();
			m.State = c_MissionCollected;
			Give(s.Player, MissionLevel(m)?.RewardResource, resources);
			PushProgress(s.Player, null, m, resources);
			return Result(w, c_Success);
		}

		[Handles(518961214)] // PlayerMissionRecover
		bool PlayerMissionRecover(Session s, R r, W w)
		{
			if (!Progress(s.Player).Missions.TryGetValue(r.Long(), out PlayerMission m) || m.State != c_MissionMissed)
				return Result(w, c_InvalidArguments);
			MDMissionLevelInformation level = MissionLevel(m);
			var costs = level == null ? new MDCollection<EResourceType, MDResourceAmount>() : level.RecoverCosts;
			if (!Pay(s.Player, costs, HqLevel(m_Bases[s.Player.MainBase]), r.Long()))
				return Result(w, c_NotEnoughResources);
			var resources = costs.Select(c => ResourceName(c.Id)).Where(n => n != null).Concat(new[] { "Premium" }).ToList();
			m.State = c_MissionCompleted;
			m.Completed = DateTime.UtcNow;
			PushProgress(s.Player, null, m, resources);
			return Result(w, c_Success);
		}
		#endregion

		#region Items
		/// <summary>A player's item stacks by master-data item id (the combat setup's items).</summary>
		internal IReadOnlyDictionary<int, int> ItemsOf(Player me)
		{
			return Progress(me).Items;
		}

		/// <summary>Uses up items the player used (sent with UpdateCombat) and pushes the stack; false when the player has too few.</summary>
		internal bool UseItem(Player me, int mdItemId, int amount)
		{
			PlayerProgress p = Progress(me);
			if (!p.Items.TryGetValue(mdItemId, out int held) || held < amount)
				return false;
			if (held == amount)
				p.Items.Remove(mdItemId);
			else
				p.Items[mdItemId] = held - amount;
			Push(me, PlayerRecord(me, w => ItemRecord(w, mdItemId, held - amount)));
			return true;
		}
		#endregion

		#region Story events
		/// <summary>int[] argument: count, then the values.</summary>
		static int[] Ints(R r)
		{
			int[] v = new int[Math.Max(r.Int(), 0)];
			for (int i = 0; i < v.Length; i++)
				v[i] = r.Int();
			return v;
		}

		/// <summary>CommandResultByteArray of SimResultWithDictionaryStringString: each loca tag with its text (this server's loca maps each tag to itself, as the client's data does).</summary>
		static bool LocaResult(W w, IEnumerable<string> tags)
		{
			var texts = new W();
			var distinct = tags.Where(t => !string.IsNullOrEmpty(t)).Distinct().ToList();
			texts.Write(distinct.Count);
			foreach (string tag in distinct)
			{
				texts.Write(tag);
				texts.Write(tag);
			}
			w.Write((byte)1);
			w.Bytes(texts.ToArray());
			return true;
		}

		[Handles(554295965)] // StoryEventLocaDescriptionTitleGet
		bool StoryEventLocaDescriptionTitleGet(Session s, R r, W w)
		{
			var events = Ints(r).Select(id => MD.StoryEvents.GetById(id)).Where(e => e != null);
			return LocaResult(w, events.SelectMany(e => new[] { e.EventName, e.EventStartedNotification, e.EventEndedNotification }.Concat(e.NewsClips.Select(c => c.HeadlineText))));
		}

		[Handles(3459790682)] // StoryEventLocaNewsClipTextGet
		bool StoryEventLocaNewsClipTextGet(Session s, R r, W w)
		{
			MDStoryEvent e = MD.StoryEvents.GetById(r.Int());
			int clip = r.Int();
			MDNewsClip md = e?.NewsClips.GetById(clip);
			return LocaResult(w, md == null ? new string[0] : md.NewsClipTexts.Select(t => t.Text));
		}

		[Handles(837100464)] // PlayerSetStoryEventNewsClipRead
		bool PlayerSetStoryEventNewsClipRead(Session s, R r, W w)
		{
			PlayerProgress p = Progress(s.Player);
			int story = r.Int(), clip = r.Int();
			MDStoryEvent e = MD.StoryEvents.GetById(story);
			if (e == null || e.NewsClips.GetById(clip) == null)
				return Result(w, c_InvalidArguments);
			long read = (long)story << 32 | (uint)clip;
			if (!p.StoryRead.Contains(read))
				p.StoryRead.Add(read);
			Push(s.Player, PlayerRecord(s.Player, x => { x.T("StoryEventRead"); x.Write(p.StoryRead.Count); p.StoryRead.ForEach(x.Write); }));
			return Result(w, c_Success);
		}
		#endregion

		#region Points production and resource recovery
		/// <summary>The level of the player's offense (command points) or defense (support points) research building, as PointsContainer takes it.</summary>
		short ResearchLevel(Player me, EResourceType type)
		{
			return m_Bases[me.MainBase].Buildings.Values.Where(b =>
			{
				MDBuilding md = MD.Buildings.GetById(b.MDBuildingId);
				return md != null && (type == EResourceType.CommandPoints ? md.IsOffenseResearch() : md.IsDefenseResearch());
			}).Select(b => b.UpgradeLevel).DefaultIfEmpty((short)0).First();
		}

		/// <summary>The production arguments (resource type, premium limit): the player's points of that type (null: not points).</summary>
		static Res Points(Player me, R r, out EResourceType type, out long limit, out string name)
		{
			type = (EResourceType)r.Int();
			limit = r.Long();
			name = ResourceName(type);
			return type == EResourceType.CommandPoints || type == EResourceType.SupportPoints ? me.Resources[name] : null;
		}

		/// <summary>
		/// Production buys back the points spent from the storage (MaxStorage less Storage, as PointsConfirmationWindow
		/// prices them) for the grind they cost (the grind lacking bought with premium within the limit) and refills the
		/// points to the storage at the master data's seconds per point (Time to points exchange).
		/// </summary>
		[Handles(1671727701)] // StartResourceProduction
		bool StartResourceProduction(Session s, R r, W w)
		{
			Player me = s.Player;
			long step = Step;
			Res res = Points(me, r, out EResourceType type, out long limit, out string name);
			if (res == null)
				return Result(w, c_InvalidArguments);
			short level = ResearchLevel(me, type);
			var exchange = type == EResourceType.CommandPoints ? EExchangeType.CommandPointResource : EExchangeType.SupportPointResource;
			MDLevelExchangeRate time = MD.Exchange.GetExchangeRate(EExchangeType.Time, exchange, level);
			double missing = res.MaxStorage - res.Storage;
			if (Progress(me).Producing.Contains(name) || missing <= 0 || time == null || time.Amount <= 0)
				return Result(w, c_InvalidArguments);
			var grind = new MDCollection<EResourceType, MDResourceAmount> {
				new MDResourceAmount { Id = EResourceType.GrindResource, Amount = MD.Exchange.GetExchangeAmount(type, EResourceType.GrindResource, missing, level) } };
			if (!Pay(me, grind, level, Math.Max(limit, 0)))              // -1: paid with grind alone (PointsConfirmationWindow)
				return Result(w, c_NotEnoughResources);
			res.Amount = res.Value(step);
			res.Step = step;
			res.Storage = res.MaxStorage;
			res.Delta = c_StepMs / 1000.0 / time.Amount;
			Progress(me).Producing.Add(name);
			Push(me, PlayerResources(me, "Grind", name));
			PushUser(me);
			return Result(w, c_Success);
		}

		/// <summary>Finishes a running production at once for the premium its remaining time costs.</summary>
		[Handles(3993263069)] // FinishResourceProduction
		bool FinishResourceProduction(Session s, R r, W w)
		{
			Player me = s.Player;
			long step = Step;
			Res res = Points(me, r, out EResourceType type, out long limit, out string name);
			if (res == null)
				return Result(w, c_InvalidArguments);
			if (!Progress(me).Producing.Contains(name))
				return Result(w, c_NoProductionRunning);
			double seconds = (res.Storage - res.Value(step)) / res.Delta * c_StepMs / 1000.0;
			short hq = HqLevel(m_Bases[me.MainBase]);
			long premium = (long)Math.Ceiling(type == EResourceType.CommandPoints
				? MD.Exchange.GetCostFromRecruitOffenseExchangeRateForTime(EResourceType.Premium, hq, seconds)
				: MD.Exchange.GetCostFromRecruitSupportExchangeRateForTime(EResourceType.Premium, hq, seconds));
			if (!PayPremium(me, premium, limit))
				return Result(w, c_InsufficientPremiumCurrency);
			EndProduction(me, name, step);
			Push(me, PlayerResources(me, name));
			PushUser(me);
			return Result(w, c_Success);
		}

		/// <summary>The points are full; they go on refilling at their own production (UpdateResources).</summary>
		void EndProduction(Player me, string name, long step)
		{
			Res res = me.Resources[name];
			res.Amount = Math.Max(res.Value(step), res.Storage);
			res.Step = step;
			Progress(me).Producing.Remove(name);
			UpdateResources(me);
		}

		/// <summary>Recovers resources lost over storage (the player's overflow, then the collectors' past their storage) for premium.</summary>
		[Handles(3585265899)] // PlayerResourceRecover
		bool PlayerResourceRecover(Session s, R r, W w)
		{
			Player me = s.Player;
			var type = (EResourceType)r.Byte();
			int amount = r.Int();
			long limit = r.Long(), step = Step;
			string name = ResourceName(type);
			PlayerProgress p = Progress(me);
			Base home = m_Bases[me.MainBase];
			var collectors = home.Buildings.Values.Where(b => Production(b, out double perStep, out double storage) == type && perStep > 0 && !b.IsConstructionRunning).ToList();
			Func<Building, double> perStepOf = b => { Production(b, out double perStep, out double storage); return perStep; };
			Func<Building, double> lost = b =>
			{
				Production(b, out double perStep, out double storage);
				return Math.Max(0, b.ResourceAmount + (step - b.ResourceStep) * perStep - Math.Max(storage, b.ResourceAmount));
			};
			if (name == null || !p.Overflow.ContainsKey(name) || amount <= 0 || p.Overflow[name] + collectors.Sum(lost) < amount)
				return Result(w, c_InvalidArguments);
			long premium = MD.Exchange.GetPremiumCostForResourceRecover(type, amount, HqLevel(home));
			if (!PayPremium(me, premium, limit))
				return Result(w, c_InsufficientPremiumCurrency);
			double rest = amount, take = Math.Min(rest, p.Overflow[name]);
			p.Overflow[name] -= take;
			rest -= take;
			foreach (Building b in collectors.Where(b => lost(b) > 0))
			{
				take = Math.Min(rest, lost(b));
				b.ResourceStep += (long)Math.Ceiling(take / perStepOf(b));
				rest -= take;
			}
			Res res = me.Resources[name];
			res.Amount = res.Value(step) + amount;
			res.Step = step;
			Push(me, PlayerRecord(me, x => { ResourceFields(x, me, name); OverflowFields(x, p); }), BaseRecord(home, x => collectors.ForEach(b => BuildingRecord(x, b))));
			PushUser(me);
			return Result(w, c_Success);
		}
		#endregion

		/// <summary>Game clock of the progress: achievements follow what the player holds; productions that reached their storage end; a new day starts the day's missions.</summary>
		void ProgressTick(Player me, long step)
		{
			PlayerProgress p = Progress(me);
			PushAchievements(me, p);
			foreach (string name in p.Producing.ToList())
			{
				if (me.Resources[name].Value(step) >= me.Resources[name].Storage)
				{
					EndProduction(me, name, step);
					Push(me, PlayerResources(me, name));
				}
			}
			if (p.MissionDay != DateTime.UtcNow.Date)
				foreach (PlayerMission m in StartMissionDay(me, p))
					PushProgress(me, null, m, new List<string>());
		}
	}
}
