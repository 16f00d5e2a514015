// Stand-in for the game's servers: military support. Units (mobile defence units, SupportPointCost)
// sent from a player's base to an alliance member's base (paid in support points and the fuel for the way)
// stay there until scrapped; SupportGetInfo
// answers them with the receiver's limit (its headquarters' DefenseHQ aspect in master data),
// SupportGetSupporters lists their senders, the SupportList/SupportAdded/SupportRemoved events keep the
// sender's list of supported bases, and a combat on a supported base leaves the supporters a reward at
// its cell that SupportRewardCollect pays (premium currency).
using System;
using System.Collections.Generic;
using System.Linq;
using GameStaticData;
using SyraLin.Math;

namespace GameServer
{
	public partial class Game
	{
		const uint c_SupportList = 3764003221, c_SupportAdded = 2575708329, c_SupportRemoved = 3829982384;
		const uint c_RemoveSupportUnits = 0x5DD20214, c_RemoveSupportRewards = 2666646923;
		const int c_SupportRewardPerUnit = 5;

		public class SupportUnit
		{
			public long Id, SenderPlayerId, ReceiverBaseId;
			public int MDUnitId;
			public short UpgradeLevel = 1;
			public byte Slot;
		}

		readonly List<SupportUnit> m_SupportUnits = new List<SupportUnit>();
		// per player: support reward amounts by cell
		readonly Dictionary<long, Dictionary<int, int>> m_SupportRewards = new Dictionary<long, Dictionary<int, int>>();

		int SupportCost(IEnumerable<SupportUnit> units)
		{
			MDMain md = MasterData();
			return units.Sum(u => md.Units.GetByKey((EUnitType)u.MDUnitId).SupportPointCost);
		}

		int SupportStrength(long baseId)
		{
			int limit = SupportLimit(null, baseId);
			return limit == 0 ? 0 : 100 * SupportCost(m_SupportUnits.Where(u => u.ReceiverBaseId == baseId)) / limit;
		}

		/// <summary>Support points a base takes: its headquarters' DefenseHQ aspect; -1 (none sendable) for a base the player may not support.</summary>
		int SupportLimit(Player sender, long baseId)
		{
			if (!m_Bases.TryGetValue(baseId, out Base receiver) || sender != null && !MaySupport(sender, receiver))
				return sender == null ? 0 : -1;
			MDMain md = MasterData();
			return receiver.Buildings.Values.Select(b => md.Buildings.GetById(b.MDBuildingId)).Where(b => b != null && b.Aspects.ContainsKey(EAspectType.DefenseHQ))
				.Select(b => (int)b.Aspects.GetByKey(EAspectType.DefenseHQ).Value).DefaultIfEmpty(0).Max();
		}

		bool MaySupport(Player sender, Base receiver)
		{
			Player owner = m_Players[receiver.PlayerId];
			return owner != sender && sender.AllianceId != 0 && owner.AllianceId == sender.AllianceId;
		}

		int SupportSentBy(Player sender, long baseId)
		{
			return sender == null ? 0 : SupportCost(m_SupportUnits.Where(u => u.ReceiverBaseId == baseId && u.SenderPlayerId == sender.Id));
		}

		static void SupportEntries(W w, List<SupportUnit> units)
		{
			w.ArrayHead(units.Count);
			foreach (SupportUnit u in units)
			{
				w.Write((byte)1); w.Write(u.Id); w.Write(u.MDUnitId); w.Write(u.UpgradeLevel); w.Write(u.Slot);
			}
		}

		/// <summary>SupportInfoResult: result, own units, others' units, defence HQ level, strength, limit, sent, sent state, others sent.</summary>
		bool SupportInfo(W w, Player me, long baseId, int result)
		{
			if (!m_Bases.TryGetValue(baseId, out Base receiver))
				return false;
			var all = m_SupportUnits.Where(u => u.ReceiverBaseId == baseId).ToList();
			int limit = SupportLimit(null, baseId), sent = SupportCost(all), mine = SupportSentBy(me, baseId);
			bool more = MaySupport(me, receiver) && sent < limit;
			w.Write((byte)1); w.Write(result);
			SupportEntries(w, all.Where(u => u.SenderPlayerId == me.Id).ToList());
			SupportEntries(w, all.Where(u => u.SenderPlayerId != me.Id).ToList());
			w.Write(HqLevel(receiver)); w.Write((short)SupportStrength(baseId)); w.Write((short)limit); w.Write((short)sent);
			w.Write((byte)(mine > 0 ? (more ? 4 : 3) : (more ? 2 : 1)));    // ESupportSentState
			w.Write(all.Any(u => u.SenderPlayerId != me.Id));
			return true;
		}

		[Handles(791536334)] // SupportGetInfo (long receiverBaseId, int targetType) -> SupportInfoResult
		bool SupportGetInfo(Session s, R r, W w)
		{
			return SupportInfo(w, s.Player, r.Long(), c_Success);
		}

		[Handles(1647508149)] // SupportSend (long senderBaseId, long receiverBaseId, int targetType, int[] units, long premiumLimit) -> SupportInfoResult
		bool SupportSend(Session s, R r, W w)
		{
			Player me = s.Player;
			r.Long();
			long baseId = r.Long();
			r.Int();
			int count = Math.Max(r.Int(), 0);
			var units = new List<SupportUnit>();
			for (int i = 0; i < count; i++)
				units.Add(new SupportUnit { Id = m_NextId++, SenderPlayerId = me.Id, ReceiverBaseId = baseId, MDUnitId = r.Int() });
			long limit = r.Long();
			MDMain md = MasterData();
			if (!m_Bases.TryGetValue(baseId, out Base receiver) || units.Count == 0 || !MaySupport(me, receiver)
				|| units.Any(u => md.Units.GetByKey((EUnitType)u.MDUnitId) == null || md.Units.GetByKey((EUnitType)u.MDUnitId).Side != ECombatSide.Defense))
				return SupportInfo(w, me, baseId, c_InvalidArguments);
			int cost = SupportCost(units);
			if (SupportCost(m_SupportUnits.Where(u => u.ReceiverBaseId == baseId)) + cost > SupportLimit(null, baseId))
				return SupportInfo(w, me, baseId, c_InvalidArguments);
			// the fuel for the way (SpeedupResource, SupportMenuWindow's send cost), what lacks paid in premium up to the limit
			Base home = m_Bases[me.MainBase];
			MDPlayerTechLevel tl = TechLevel(home);
			double fuel = IntVector2.GetDistance(new IntVector2((int)home.Position), new IntVector2((int)receiver.Position)) * (tl == null ? 0 : tl.SupportFuelCostsPerField) * cost;
			var fuelCost = new MDCollection<EResourceType, MDResourceAmount> { new MDResourceAmount { Id = EResourceType.SpeedupResource, Amount = fuel } };
			if (me.Resources["SupportPoint"].Value(Step) < cost || !Pay(me, fuelCost, HqLevel(home), limit) || !SpendPoints(me, "SupportPoint", cost))
				return SupportInfo(w, me, baseId, c_NotEnoughResources);
			bool first = !m_SupportUnits.Any(u => u.ReceiverBaseId == baseId && u.SenderPlayerId == me.Id);
			foreach (SupportUnit u in units)
				u.Slot = (byte)m_SupportUnits.Count(x => x.ReceiverBaseId == baseId);
			m_SupportUnits.AddRange(units);
			m_MapActions.Add(new MapAction { Id = (int)units[0].Id, Type = 2, Source = m_Bases[me.MainBase].Position, Target = receiver.Position, StartStep = Step, PlayerId = me.Id, AllianceId = me.AllianceId });
			Push(me, PlayerResources(me, s_Resources));
			PushUser(me);
			PushSupportUnits(receiver);
			if (first)
				Broadcast(new[] { me.Id }, c_SupportAdded, x => x.Write(baseId));
			PushMaps();
			return SupportInfo(w, me, baseId, c_Success);
		}

		[Handles(1957835134)] // SupportScrap (long receiverBaseId, int targetType, long unitId; -1: all the sender's) -> SupportInfoResult
		bool SupportScrap(Session s, R r, W w)
		{
			Player me = s.Player;
			long baseId = r.Long();
			r.Int();
			long unitId = r.Long();
			var units = m_SupportUnits.Where(u => (unitId == -1 || u.Id == unitId) && u.ReceiverBaseId == baseId && u.SenderPlayerId == me.Id).ToList();
			if (units.Count == 0)
				return SupportInfo(w, me, baseId, c_InvalidArguments);
			m_SupportUnits.RemoveAll(units.Contains);
			Base receiver = m_Bases[baseId];
			PushSupportUnits(receiver, units);
			if (!m_SupportUnits.Any(u => u.ReceiverBaseId == baseId && u.SenderPlayerId == me.Id))
				Broadcast(new[] { me.Id }, c_SupportRemoved, x => x.Write(baseId));
			return SupportInfo(w, me, baseId, c_Success);
		}

		[Handles(883986499)] // SupportGetSupporters (long receiverBaseId, int targetType) -> SupportersResult
		bool SupportGetSupporters(Session s, R r, W w)
		{
			long baseId = r.Long();
			var senders = m_SupportUnits.Where(u => u.ReceiverBaseId == baseId).GroupBy(u => u.SenderPlayerId).ToList();
			w.Write((byte)1); w.Write(c_Success);
			w.ArrayHead(senders.Count);
			foreach (var sender in senders)
			{
				Player p = m_Players[sender.Key];
				w.Write((byte)1); w.Write(SupportCost(sender)); w.Write(p.Id); w.Write(p.AllianceId); w.Str(p.Name); w.Str(AllianceName(p.Id));
			}
			return true;
		}

		/// <summary>The receiving base's support units (Base.SupportUnits, by unit id), to its owner and the senders.</summary>
		void PushSupportUnits(Base receiver, List<SupportUnit> removed = null)
		{
			removed = removed ?? new List<SupportUnit>();
			Action<W> record = BaseRecord(receiver, w => SupportUnitFields(w, receiver, removed));
			foreach (long player in m_SupportUnits.Where(u => u.ReceiverBaseId == receiver.Id).Select(u => u.SenderPlayerId).Append(receiver.PlayerId).Concat(removed.Select(u => u.SenderPlayerId)).Distinct())
				if (m_Players.TryGetValue(player, out Player p))
					Push(p, record);
		}

		void SupportUnitFields(W w, Base receiver, List<SupportUnit> removed = null)
		{
			foreach (SupportUnit u in removed ?? new List<SupportUnit>())
			{
				w.Write(c_RemoveSupportUnits); w.Write((int)u.Id);
			}
			foreach (SupportUnit u in m_SupportUnits.Where(x => x.ReceiverBaseId == receiver.Id))
			{
				w.T("SupportUnits"); w.Write((int)u.Id);
				w.F("MDUnitId", u.MDUnitId);
				w.F("UpgradeLevel", u.UpgradeLevel);
				w.F("Slot", u.Slot);
				w.End();
			}
		}

		/// <summary>After a combat on a base: each supporter gets a reward at the base's cell.</summary>
		void RewardSupporters(Attack a)
		{
			if (!m_Bases.TryGetValue(a.DefenderBaseId, out Base target))
				return;
			foreach (var sender in m_SupportUnits.Where(u => u.ReceiverBaseId == target.Id).GroupBy(u => u.SenderPlayerId))
			{
				if (!m_SupportRewards.TryGetValue(sender.Key, out Dictionary<int, int> rewards))
					m_SupportRewards[sender.Key] = rewards = new Dictionary<int, int>();
				int coord = (int)target.Position;
				rewards[coord] = (rewards.TryGetValue(coord, out int amount) ? amount : 0) + c_SupportRewardPerUnit * sender.Count();
				Player p = m_Players[sender.Key];
				PushPlayer(p, x => SupportRewardFields(x, p));
			}
		}

		/// <summary>Player.SupportRewards (by cell: Coord, Amount), with removals first.</summary>
		void SupportRewardFields(W w, Player p, IEnumerable<int> removed = null)
		{
			foreach (int coord in removed ?? new int[0])
			{
				w.Write(c_RemoveSupportRewards); w.Write(coord);
			}
			if (m_SupportRewards.TryGetValue(p.Id, out Dictionary<int, int> rewards))
				foreach (KeyValuePair<int, int> reward in rewards)
				{
					w.T("SupportRewards"); w.Write(reward.Key);
					w.F("Coord", reward.Key);
					w.F("Amount", reward.Value);
					w.End();
				}
		}

		[Handles(3792787587)] // SupportRewardCollect (int coord; -1: all) -> int
		bool SupportRewardCollect(Session s, R r, W w)
		{
			Player me = s.Player;
			int coord = r.Int();
			if (!m_SupportRewards.TryGetValue(me.Id, out Dictionary<int, int> rewards))
				return Result(w, c_InvalidArguments);
			var collected = rewards.Keys.Where(k => coord == -1 || k == coord).ToList();
			if (collected.Count == 0)
				return Result(w, c_InvalidArguments);
			foreach (int k in collected)
			{
				me.Premium += rewards[k];
				rewards.Remove(k);
			}
			PushPlayer(me, x => SupportRewardFields(x, me, collected));
			PushUser(me);
			return Result(w, c_Success);
		}

		/// <summary>At login: the bases the player supports (SupportList).</summary>
		void SendSupportList(Session s)
		{
			var bases = m_SupportUnits.Where(u => u.SenderPlayerId == s.Player.Id).Select(u => u.ReceiverBaseId).Distinct().ToList();
			var w = new W();
			w.ArrayHead(bases.Count);
			bases.ForEach(w.Write);
			s.Event(c_SupportList, w.ToArray());
		}
	}
}
