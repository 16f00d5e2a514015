// Stand-in for the game's servers: combat. StartCombat answers a CombatSetup (the layout
// SimulationShared.Combat.CombatSetup reads, format 14) built from the attacker's units and the
// defender's base; UpdateCombat records the attacker's interactions; FinishCombat and RetreatFromCombat
// replay them in the project's own SimulationShared.Combat.CombatSimulation (Frontend assembly) for the
// result (the loot, the command points the played-out units cost), record the report (CombatReportShared) and post its link in each side's combat report channel;
// GetReport answers it. SpectateCombat, GetCombatInformation and the CombatProgressUpdate event serve
// spectators; with GAMESERVER_INCOMING_ATTACK=<seconds> the second player attacks the first player's
// base that long after the first login, the stand-in playing its units that fight structures while its command points last.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameStaticData;
using SimulationShared.Combat;
using SyraLin.Math;

namespace GameServer
{
	public partial class Game
	{
		const uint c_CombatProgressUpdate = 1158897521;
		const byte c_Running = 1, c_Ended = 4;             // CombatSimulation.ECombatSimulationState
		const byte c_LinkMessage = 9, c_CombatReportChannel = 6;
		static readonly int s_IncomingAttackSeconds = int.Parse(Environment.GetEnvironmentVariable("GAMESERVER_INCOMING_ATTACK") ?? "-1");
		static MDMain s_MasterData;

		/// <summary>A running or ended combat.</summary>
		public class Attack
		{
			public long Id, AttackerPlayerId, AttackerBaseId, DefenderBaseId, DefenderPlayerId, CombatStep, Sequence;
			public byte TargetType, State = c_Running;
			public byte[] Setup;
			public string ReportGuid;
			public bool ByServer;
			public DateTime Started = DateTime.UtcNow;
			public readonly List<CombatUserInteraction> Interactions = new List<CombatUserInteraction>();
			public readonly HashSet<Session> Spectators = new HashSet<Session>();
		}

		readonly Dictionary<long, Attack> m_Attacks = new Dictionary<long, Attack>();
		readonly Dictionary<Guid, byte[]> m_Reports = new Dictionary<Guid, byte[]>();
		System.Threading.Timer m_CombatTimer;
		bool m_IncomingAttackStarted, m_IncomingAttackBegun;
		DateTime m_FirstLogin = DateTime.MinValue;

		/// <summary>The game's master data (data/Binary/MasterData.bin, found from the working or program folder up), as MDMain.Instance.</summary>
		static MDMain MasterData()
		{
			if (s_MasterData == null)
				s_MasterData = LoadMasterData();
			MDMain.Instance = s_MasterData;
			return s_MasterData;
		}


		bool IsUnderAttack(long baseId)
		{
			return m_Attacks.Values.Any(a => a.DefenderBaseId == baseId && a.State != c_Ended);
		}

		static long Hitpoints(MDUnit unit, int level)
		{
			return (long)(MDMain.Instance.Combat.HpResolution * unit.GetHitpoints(level) + 0.5);
		}

		/// <summary>The player's attack units: every user-buildable offense unit, at its researched level (at least 1).</summary>
		IEnumerable<Tuple<MDUnit, int>> OffenseUnits(Player p)
		{
			foreach (MDUnit unit in MDMain.Instance.Units.Where(u => u.Side == ECombatSide.Offense && u.IsUserBuildable))
				yield return Tuple.Create(unit, Math.Max(1, p.UpgradeLevels.Values.Where(u => (u.UpgradeIdAndType & 0xFFFF) == (int)unit.Id).Select(u => (int)u.UpgradeLevel).DefaultIfEmpty(1).Max()));
		}

		/// <summary>CombatSetup, format 14: slots, defenders, supporters, weapons, items, grid and the two sides.</summary>
		byte[] CombatSetupData(Attack a)
		{
			MDMain md = MasterData();
			int grid = md.Combat.GridResolution;
			Player attacker = m_Players[a.AttackerPlayerId];
			Base from = m_Bases[a.AttackerBaseId];
			m_Bases.TryGetValue(a.DefenderBaseId, out Base target);
			m_NPCBases.TryGetValue(a.DefenderBaseId, out NPCBase camp);
			Player defender = target == null ? null : m_Players[target.PlayerId];
			var w = new W();
			w.Write((byte)14);
			w.Write(a.Id);
			var slots = OffenseUnits(attacker).ToList();
			w.Write(slots.Count);
			for (int i = 0; i < slots.Count; i++)
			{
				w.Write(a.Id * 100 + i); w.Write(i); w.Write((int)slots[i].Item1.Id);
				w.Write(Hitpoints(slots[i].Item1, slots[i].Item2)); w.Write(slots[i].Item2);
			}
			// defenders: the base's buildings with a combat unit, or the camp's stationary units (cells)
			var defenders = new List<Tuple<MDUnit, long, int, int, double, byte>>();
			if (target != null)
				foreach (Building b in target.Buildings.Values)
				{
					MDBuilding building = md.Buildings.GetById(b.MDBuildingId);
					MDUnit unit = building == null ? null : md.Units.GetByKey(building.Unit);
					if (unit != null)
						defenders.Add(Tuple.Create(unit, b.Id, (int)b.UpgradeLevel, b.Coord, 1.0, (byte)(b.IsConstructionRunning ? 1 : b.BuildStartStep > 0 ? 2 : 0)));
				}
			else
				foreach (NPCUnit u in camp.Units)
					defenders.Add(Tuple.Create(md.Units.GetByKey((EUnitType)u.MDUnitId), u.Id, (int)u.UpgradeLevel, u.Position, u.HitpointRatio, (byte)0));
			w.Write(defenders.Count);
			foreach (var d in defenders)
			{
				long hitpoints = Hitpoints(d.Item1, d.Item3);
				w.Write((int)d.Item1.Id); w.Write(d.Item2); w.Write(hitpoints); w.Write((long)(hitpoints * d.Item5)); w.Write(d.Item3);
				w.Write(d.Item4 >> 16); w.Write(d.Item4 & 0xFFFF); w.Write(d.Item6);
				w.Write(d.Item1.IsHeadquarters && defender != null ? (long)(defender.Resources["Grind"].Value(Step) / 10) : 0L); w.Write(0L);
			}
			w.Write(0);                                  // supporters
			w.Write(0);                                  // tactical weapons
			var items = ItemsOf(attacker).Where(i => md.Items.GetById(i.Key)?.IsCategoryCombat == true).ToList();
			w.Write((short)items.Count);                 // items: the attacker's combat items
			items.ForEach(i => { w.Write((short)i.Key); w.Write((short)i.Value); });
			MDNPCLevelData level = camp == null ? null : md.NPCBaseData.TypeData.GetByKey((ENPCBaseType)camp.Type).Levels.GetById(camp.Level);
			w.Write((level == null ? TerrainWidth(target) : level.BaseAreaWidth) * grid);
			w.Write((level == null ? md.Base.BaseSizeY : level.BaseAreaHeight) * grid + (md.Base.PreBaseSizeY + md.Base.ReserveSizeY) * grid);
			w.Write((long)(md.Combat.StandardDurationSeconds * md.Combat.StepsPerSecond));
			w.Write(attacker.Id); w.Write(HqLevel(from)); w.Write(from.Id);
			w.Write(defender == null ? 0L : defender.Id); w.Write(defender == null ? 0L : defender.Id);
			w.Write(target == null ? (short)camp.Level : HqLevel(target)); w.Write(a.DefenderBaseId);
			w.Write(camp == null ? TerrainLevel(target) : (int)camp.Level);  // base area (MDBase.Areas) or NPC level
			w.Write((short)0);                           // defence boost
			w.Write(camp == null ? (byte)0 : camp.Type);
			w.Write(0); w.Write(0); w.Write(false);      // cheat flags, story, double attack charge
			w.Write(attacker.AllianceId); w.Write(defender == null ? 0L : defender.AllianceId);
			Res points = attacker.Resources["CommandPoint"];
			w.Write((short)points.Value(Step)); w.Write((short)points.MaxStorage);
			w.Write(target == null ? camp.Position : target.Position);
			w.Write((byte)HqLevel(from));
			return w.ToArray();
		}

		Attack BeginAttack(Player attacker, long defenderBaseId, byte targetType, bool byServer)
		{
			var a = new Attack { Id = m_NextId++, AttackerPlayerId = attacker.Id, AttackerBaseId = attacker.MainBase, DefenderBaseId = defenderBaseId, TargetType = targetType, ByServer = byServer };
			if (m_Bases.TryGetValue(defenderBaseId, out Base target))
				a.DefenderPlayerId = target.PlayerId;
			a.Setup = CombatSetupData(a);
			m_Attacks[a.Id] = a;
			m_MapActions.Add(new MapAction { Id = (int)a.Id, Type = 0, Source = m_Bases[a.AttackerBaseId].Position, Target = TargetPosition(a.DefenderBaseId), StartStep = Step, PlayerId = attacker.Id, AllianceId = attacker.AllianceId });
			PushAttackState(a);
			return a;
		}

		uint TargetPosition(long defenderBaseId)
		{
			return m_Bases.TryGetValue(defenderBaseId, out Base target) ? target.Position : m_NPCBases[defenderBaseId].Position;
		}

		/// <summary>
		/// The speedups for the way, as PlayerExtensions.GetAttackCost (the attack button's cost): the tech level's cost per field
		/// by the target's level (a base's HQ, a camp's level), over the distance.
		/// </summary>
		MDCollection<EResourceType, MDResourceAmount> AttackCost(Player me, long defenderBaseId)
		{
			Base home = m_Bases[me.MainBase];
			int hq = HqLevel(home), level = m_Bases.TryGetValue(defenderBaseId, out Base target) ? HqLevel(target) : m_NPCBases[defenderBaseId].Level;
			double perField = (TechLevel(home)?.AttackSpeedUpCostPerField ?? 0)
				* (target != null ? (level <= hq + 1 ? 3 + hq - level : 1) : level > hq - 4 ? (level - hq + 6f) / 6 : 1d / 3d);
			double distance = IntVector2.GetDistance(new IntVector2((int)home.Position), new IntVector2((int)TargetPosition(defenderBaseId)));
			return new MDCollection<EResourceType, MDResourceAmount> { new MDResourceAmount { Id = EResourceType.SpeedupResource, Amount = distance * perField } };
		}

		/// <summary>The defending base's incoming attack (Base.IncomingAttack*, NPCBase.IncomingAttackId) to both sides, and the map.</summary>
		void PushAttackState(Attack a)
		{
			Player attacker = m_Players[a.AttackerPlayerId];
			long incoming = a.State == c_Ended ? 0 : a.Id;
			Action<W> record;
			if (m_Bases.TryGetValue(a.DefenderBaseId, out Base target))
				record = BaseRecord(target, w => { w.F("IncomingAttackId", incoming); w.F("IncomingAttackIsNPC", false); w.F("IncomingAttackPlayerName", attacker.Name); });
			else
				record = w => { w.T("NPCBases"); w.Write(a.DefenderBaseId); w.F("IncomingAttackId", incoming); w.End(); };
			Push(attacker, record);
			if (a.DefenderPlayerId != 0)
				Push(m_Players[a.DefenderPlayerId], record);
			PushMaps();
		}

		/// <summary>The defending base's state fields a base record carries.</summary>
		void AttackFields(W w, Base home)
		{
			Attack a = m_Attacks.Values.FirstOrDefault(x => x.DefenderBaseId == home.Id && x.State != c_Ended);
			w.F("IncomingAttackId", a == null ? 0L : a.Id);
			w.F("IncomingAttackIsNPC", false);
			w.F("IncomingAttackPlayerName", a == null ? null : m_Players[a.AttackerPlayerId].Name);
		}

		[Handles(3900207740)] // StartCombat (long attackerBaseId, long defenderBaseId, int targetType, long premiumLimit) -> StartCombatResult
		bool StartCombat(Session s, R r, W w)
		{
			r.Long();
			long defenderBaseId = r.Long();
			byte targetType = (byte)r.Int();
			long limit = r.Long();
			Player me = s.Player;
			bool known = m_Bases.ContainsKey(defenderBaseId) && defenderBaseId != me.MainBase || m_NPCBases.ContainsKey(defenderBaseId);
			int refused = !known ? c_InvalidArguments : IsProtected(defenderBaseId) ? c_NewbieProtection : IsUnderAttack(defenderBaseId) ? c_Fail
				: !Pay(me, AttackCost(me, defenderBaseId), HqLevel(m_Bases[me.MainBase]), limit) ? c_NotEnoughResources : c_Success;
			if (refused != c_Success)
			{
				w.Write((byte)1); w.Write(refused); w.Bytes(null); w.Str(""); w.Str("");
				return true;
			}
			Push(me, PlayerResources(me, s_Resources));
			PushUser(me);
			Attack a = BeginAttack(me, defenderBaseId, targetType, false);
			string defender = a.DefenderPlayerId == 0 ? "" : m_Players[a.DefenderPlayerId].Name;
			w.Write((byte)1); w.Write(c_Success); w.Bytes(a.Setup); w.Str(defender); w.Str(defender);
			return true;
		}

		[Handles(203428936)] // UpdateCombat (long combatId, byte[] interactions, long step) -> int
		bool UpdateCombat(Session s, R r, W w)
		{
			if (!m_Attacks.TryGetValue(r.Long(), out Attack a) || a.State == c_Ended || a.AttackerPlayerId != s.Player.Id)
				return Result(w, c_InvalidArguments);
			CombatUserInteraction[] added = CombatUserInteraction.Deserialize(r.Bytes()) ?? new CombatUserInteraction[0];
			foreach (CombatItemUse use in added.OfType<CombatItemUse>())
				UseItem(s.Player, use.IdMDItem, 1);
			a.Interactions.AddRange(added);
			a.CombatStep = Math.Max(a.CombatStep, r.Long());
			Progress(a, added);
			return Result(w, c_Success);
		}

		[Handles(4261420983)] bool FinishCombat(Session s, R r, W w) { return EndCombat(s, r, w, false); }
		[Handles(271082195)] bool RetreatFromCombat(Session s, R r, W w) { return EndCombat(s, r, w, true); }

		/// <summary>FinishCombat/RetreatFromCombat (long combatId, byte[] trace[, byte reason]) -> CombatEndResult.</summary>
		bool EndCombat(Session s, R r, W w, bool retreat)
		{
			if (!m_Attacks.TryGetValue(r.Long(), out Attack a) || a.State == c_Ended || a.AttackerPlayerId != s.Player.Id)
				return false;
			byte[] trace = r.Bytes();
			CombatSimulation sim = Finish(a, retreat, trace);
			w.Write((byte)1); w.Write(c_Success); w.Str(a.ReportGuid);
			w.Write(BaseHealthPercent(sim)); w.Write(0); w.Write(false); w.Write((byte)0); w.Write((byte)100); w.Write((byte)0);
			w.Bytes(m_Reports[new Guid(a.ReportGuid)]);
			return true;
		}

		/// <summary>Health of the defender's structures left, in percent of their start.</summary>
		static byte BaseHealthPercent(CombatSimulation sim)
		{
			var entities = sim.SceneManager.AllEntities.Values.Concat(sim.SceneManager.DestroyedEntities).Where(e => e.MDUnit.Side == ECombatSide.Defense).ToList();
			long start = entities.Sum(e => e.HitpointsStart);
			return (byte)(start == 0 ? 0 : 100 * entities.Sum(e => Math.Max(0, e.HitpointsCurrent)) / start);
		}

		/// <summary>Plays the combat's interactions in the simulation to its end (or to the retreat), records the result and the report.</summary>
		CombatSimulation Finish(Attack a, bool retreat, byte[] trace)
		{
			MasterData();
			var sim = new CombatSimulation(CombatSetup.Deserialize(a.Setup), null);
			sim.StartCombat();
			sim.AddFutureUserInteractions(a.Interactions.ToArray());
			if (retreat)
			{
				sim.StepTo(a.CombatStep);
				sim.Retreat();
			}
			else
				sim.StepTo(sim.Setup.CombatMaxDurationSteps + 1);
			a.State = c_Ended;
			a.CombatStep = sim.CombatStep;
			Player attacker = m_Players[a.AttackerPlayerId];
			foreach (KeyValuePair<EResourceType, long> loot in sim.AttackerResourceRewards.Where(l => l.Key == EResourceType.GrindResource))
			{
				Pay(attacker, "Grind", -loot.Value);
				if (a.DefenderPlayerId != 0)
					Pay(m_Players[a.DefenderPlayerId], "Grind", loot.Value);
			}
			// the command points the played-out units cost (CombatSimulation.Execute; an evacuated unit's back) are spent
			SpendPoints(attacker, "CommandPoint", sim.Setup.CommandPoints - sim.CommandPoints);
			if (m_NPCBases.TryGetValue(a.DefenderBaseId, out NPCBase camp))
			{
				camp.LastCombatStep = Step;
				if (sim.CombatResult == CombatSimulation.ECombatResult.HQDestroyed)
					Progress(attacker).CampsDestroyed.Add(camp);     // achievements count it (NpcDestroyed) at the next tick
				foreach (NPCUnit u in camp.Units)
				{
					// a stationary unit keeps its cell (Position in grid units)
					CombatEntity e = sim.SceneManager.AllEntities.Values.Concat(sim.SceneManager.DestroyedEntities).FirstOrDefault(x => x.MDUnit.Side == ECombatSide.Defense
						&& x.Position.X == (u.Position >> 16) * MDMain.Instance.Combat.GridResolution && x.Position.Y == (u.Position & 0xFFFF) * MDMain.Instance.Combat.GridResolution);
					if (e != null)
						u.HitpointRatio = Math.Max(0, (double)e.HitpointsCurrent / e.HitpointsMax);
				}
			}
			Guid guid = Guid.NewGuid();
			a.ReportGuid = guid.ToString();
			m_Reports[guid] = ReportData(a, sim, trace);
			m_MapActions.RemoveAll(x => x.Id == (int)a.Id);
			m_MapActions.Add(new MapAction { Id = (int)a.Id, Type = 1, Source = m_Bases[a.AttackerBaseId].Position, Target = TargetPosition(a.DefenderBaseId), StartStep = Step, PlayerId = attacker.Id, AllianceId = attacker.AllianceId });
			RewardSupporters(a);
			BossCampDefeated(attacker, a, sim);
			if (sim.CombatResult == CombatSimulation.ECombatResult.HQDestroyed && m_Bases.TryGetValue(a.DefenderBaseId, out Base destroyed))
				BaseDestroyed(destroyed, a);
			PostReport(attacker, a, sim, 1);
			if (a.DefenderPlayerId != 0)
				PostReport(m_Players[a.DefenderPlayerId], a, sim, 2);
			Push(attacker, PlayerResources(attacker, "Grind", "CommandPoint"));
			Progress(a, new CombatUserInteraction[0]);
			PushAttackState(a);
			CounterAttackEnded(a);
			return sim;
		}

		string Name(long playerId)
		{
			return m_Players.TryGetValue(playerId, out Player p) ? p.Name : null;
		}

		string AllianceName(long playerId)
		{
			return m_Players.TryGetValue(playerId, out Player p) && m_Alliances.TryGetValue(p.AllianceId, out Alliance a) ? a.Name : null;
		}

		static void OptString(W w, string v)
		{
			w.Write(v != null);
			if (v != null)
				w.Write(v);
		}

		/// <summary>CombatReportShared, format 2: the result (SimCombatResult, format 11), the setup, the interactions and the trace.</summary>
		byte[] ReportData(Attack a, CombatSimulation sim, byte[] trace)
		{
			var w = new W();
			w.Write((byte)2);
			w.Write((byte)11);
			OptString(w, AllianceName(a.AttackerPlayerId)); OptString(w, AllianceName(a.DefenderPlayerId));
			OptString(w, Name(a.AttackerPlayerId)); OptString(w, Name(a.DefenderPlayerId)); OptString(w, Name(a.DefenderPlayerId));
			w.Write(sim.Setup.AttackerTechLevel); w.Write(sim.Setup.DefenderTechLevel);
			w.Write(BaseHealthPercent(sim)); w.Write((byte)100);
			w.Write((byte)sim.CombatResult); w.Write(a.TargetType);
			w.Write(DateTime.UtcNow.ToBinary());
			w.Write((int)sim.CombatStep);
			w.Write(false); w.Write(false); w.Write(false); w.Write(0L); w.Write(sim.Setup.DefenderTechLevel);
			w.Write((byte)0); w.Write((byte)100); w.Write((byte)0);
			w.Write((byte)(sim.CombatResult == CombatSimulation.ECombatResult.AttackerRetreated ? ECombatEndReason.UserRetreated : ECombatEndReason.None));
			w.Write(BossLoot(a, sim));
			var rewards = sim.AttackerResourceRewards.Where(l => l.Value > 0).ToList();
			w.Write((short)rewards.Count);
			rewards.ForEach(l => { w.Write((byte)l.Key); w.Write(l.Value); });
			w.Write((short)0);
			w.Write(a.Setup);
			byte[] interactions = CombatUserInteraction.Serialize(a.Interactions) ?? new byte[0];
			w.Write(interactions.Length); w.Write(interactions);
			trace = trace ?? new byte[0];
			w.Write(trace.Length); w.Write(trace);
			return w.ToArray();
		}

		/// <summary>The report's link (MessageLinkData: CombatReport) in the player's combat report channel.</summary>
		void PostReport(Player p, Attack a, CombatSimulation sim, int reportType)
		{
			Channel c = ReportChannel(p);
			string target = a.DefenderPlayerId == 0 ? "" : Name(a.DefenderPlayerId);
			AddMessage(c, p.Id, string.Join(",", (int)SimulationShared.EMessageLinkType.CombatReport, sim.CombatResult, Name(a.AttackerPlayerId), target, a.ReportGuid,
				BaseHealthPercent(sim), (CombatSetup.ETargetType)a.TargetType, (SimCombatResult.ECombatReportType)reportType), c_LinkMessage);
		}

		/// <summary>The player's combat report channel (made on its first report).</summary>
		Channel ReportChannel(Player p)
		{
			Channel c = m_Channels.Values.FirstOrDefault(x => x.Type == c_CombatReportChannel && x.OwnerId == p.Id);
			if (c == null)
			{
				c = new Channel { Id = m_NextId++, OwnerId = p.Id, Type = c_CombatReportChannel, Participants = { p.Id } };
				m_Channels[c.Id] = c;
				Broadcast(c.Participants, c_NewChannel, x => ChannelData(x, c));
			}
			return c;
		}

		[Handles(376069850)] // GetReport (Guid) -> byte[]
		bool GetReport(Session s, R r, W w)
		{
			byte[] id = r.Bytes();
			if (id == null || id.Length != 16 || !m_Reports.TryGetValue(new Guid(id), out byte[] report))
				return false;
			w.Bytes(report);
			return true;
		}

		[Handles(2233157104)] // CreateLinkMessageReport (long channelId, Guid report, int type) -> int: a shared report link in the channel
		bool CreateLinkMessageReport(Session s, R r, W w)
		{
			long channel = r.Long();
			byte[] id = r.Bytes();
			if (!m_Channels.TryGetValue(channel, out Channel c) || !c.Participants.Contains(s.Player.Id) || id == null || id.Length != 16 || !m_Reports.TryGetValue(new Guid(id), out byte[] report))
				return Result(w, c_InvalidArguments);
			CombatReportShared shared = CombatReportShared.Deserialize(report);
			SimCombatResult result = shared.CombatResult;
			AddMessage(c, s.Player.Id, string.Join(",", (int)SimulationShared.EMessageLinkType.SharedCombatReport, result.CombatResult, result.PlayerNameSource, result.PlayerNameTarget,
				new Guid(id), result.BaseHealthPercentTarget, result.TargetType, SimCombatResult.ECombatReportType.Spectator), c_LinkMessage);
			return Result(w, c_Success);
		}

		#region Spectating
		/// <summary>SpectateCombatResult: result, CombatStateData, attacker name and tech level, defender and owner names.</summary>
		void SpectateResult(W w, Attack a)
		{
			w.Write((byte)1); w.Write(c_Success);
			w.Write((byte)1);
			CombatState(w, a, a.Interactions);
			w.Str(Name(a.AttackerPlayerId)); w.Write((long)HqLevel(m_Bases[a.AttackerBaseId]));
			w.Str(Name(a.DefenderPlayerId) ?? ""); w.Str(Name(a.DefenderPlayerId) ?? "");
		}

		/// <summary>CombatStateData: sequence, combat id, step, NPC max step, setup, interactions, simulation state, report id.</summary>
		void CombatState(W w, Attack a, IEnumerable<CombatUserInteraction> interactions)
		{
			w.Write(a.Sequence); w.Write(a.Id); w.Write(a.CombatStep); w.Write(a.CombatStep);
			w.Bytes(a.Setup);
			w.Bytes(CombatUserInteraction.Serialize(interactions.ToList()));
			w.Write(a.State);
			w.Str(a.ReportGuid);
		}

		[Handles(89857051)] // SpectateCombat (long combatId) -> SpectateCombatResult
		bool SpectateCombat(Session s, R r, W w)
		{
			if (!m_Attacks.TryGetValue(r.Long(), out Attack a) || a.State == c_Ended)
			{
				// no combat to watch: a failure without a combat state (a default "success" without one throws in CombatController)
				w.Write((byte)1); w.Write(c_InvalidArguments); w.Write((byte)0); w.Str(null); w.Write(0L); w.Str(null); w.Str(null);
				return true;
			}
			a.Spectators.Add(s);
			SpectateResult(w, a);
			return true;
		}

		[Handles(3967577002)] // GetCombatInformation (long combatId) -> SpectateCombatResult
		bool GetCombatInformation(Session s, R r, W w)
		{
			if (!m_Attacks.TryGetValue(r.Long(), out Attack a))
				return false;
			SpectateResult(w, a);
			return true;
		}

		[Handles(1688489855)] // StopSpectatingCombat (long combatId) -> int
		bool StopSpectatingCombat(Session s, R r, W w)
		{
			if (!m_Attacks.TryGetValue(r.Long(), out Attack a) || !a.Spectators.Remove(s))
				return Result(w, c_InvalidArguments);
			return Result(w, c_Success);
		}

		/// <summary>CombatProgressUpdate (combat id, CombatStateData with the new interactions) to the spectators.</summary>
		void Progress(Attack a, IEnumerable<CombatUserInteraction> added)
		{
			a.Sequence++;
			var w = new W();
			w.Write(a.Id);
			w.Write((byte)1);
			CombatState(w, a, added);
			byte[] data = w.ToArray();
			foreach (Session s in a.Spectators.Where(x => m_Server.Sessions.Contains(x)))
				s.Event(c_CombatProgressUpdate, data);
		}
		#endregion

		#region The attacks the stand-in plays
		/// <summary>On the setting, the second player attacks the first player's base once the first player is in.</summary>
		void StartIncomingAttack()
		{
			if (s_IncomingAttackSeconds < 0 || m_IncomingAttackStarted)
				return;
			m_IncomingAttackStarted = true;
			StartCombatTimer();
		}

		/// <summary>The clock of the attacks the stand-in plays (the second player's attack, guided counter-attacks).</summary>
		void StartCombatTimer()
		{
			if (m_CombatTimer == null)
				m_CombatTimer = new System.Threading.Timer(_ => CombatTick(), null, 500, 500);
		}

		/// <summary>The server stops: the attacks it plays stop with it.</summary>
		public void StopCombatTimer()
		{
			m_CombatTimer?.Dispose();
		}

		/// <summary>Every half second: starts the second player's attack when it is due and plays the running attacks of the stand-in.</summary>
		void CombatTick()
		{
			lock (m_Lock)
			{
				if (m_IncomingAttackStarted && !m_IncomingAttackBegun && m_FirstLogin != DateTime.MinValue && (DateTime.UtcNow - m_FirstLogin).TotalSeconds >= s_IncomingAttackSeconds)
				{
					m_IncomingAttackBegun = true;
					Player rival = m_Players.Values.Skip(1).First(), first = m_Players.Values.First();
					BeginAttack(rival, first.MainBase, c_PlayerBase, true);
				}
				foreach (Attack a in m_Attacks.Values.Where(x => x.ByServer && x.State != c_Ended).ToList())
					PlayAttack(a);
			}
		}

		/// <summary>Plays one of the attack's units a second while its command points last and advances it with the clock; ends it at its end.</summary>
		void PlayAttack(Attack a)
		{
			MDMain md = MasterData();
			CombatSetup setup = CombatSetup.Deserialize(a.Setup);
			long step = (long)((DateTime.UtcNow - a.Started).TotalSeconds * md.Combat.StepsPerSecond);
			var added = new List<CombatUserInteraction>();
			// the units that fight structures (a base is structures), else the first; while the command points last
			var slot = setup.AttackerSlots.FirstOrDefault(x => x.MDUnit.TargetUnitCategory == EUnitCategory.Structure) ?? setup.AttackerSlots.FirstOrDefault();
			if (slot != null && (a.Interactions.Count + 1) * slot.MDUnit.CommandPointCost <= setup.CommandPoints && step >= 10 * (a.Interactions.Count + 1))
			{
				int grid = md.Combat.GridResolution;
				added.Add(new CombatUnitPlayout { PlayerId = a.AttackerPlayerId, Step = step, SlotId = slot.SlotId,
					PositionX = (6 + 3 * (a.Interactions.Count % 4)) * grid, PositionY = setup.GridHeight - grid });
				a.Interactions.AddRange(added);
			}
			a.CombatStep = step;
			var sim = new CombatSimulation(setup, null);
			sim.StartCombat();
			sim.AddFutureUserInteractions(a.Interactions.ToArray());
			sim.StepTo(step);
			if (sim.HasEnded || step >= setup.CombatMaxDurationSteps)
				Finish(a, false, null);
			else
				Progress(a, added);
		}
		#endregion
	}
}
