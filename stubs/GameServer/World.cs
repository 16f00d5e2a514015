// Stand-in for the game's servers: the world around the players. It holds the NPC bases and, besides the
// first player, a second player with its own alliance and a base with defence buildings; it answers the
// owner, region and region-action map trackers with the sectors asked for (bit blocks as
// Frontend.Data.OwnerMap, RegionMap and RegionActionMap read them), serves the other bases to the base
// trackers (BaseEnsureUnitData refuses a base it doesn't hold) and answers GetRegionTargetInfo.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace GameServer
{
	/// <summary>Writer of the map blocks: bits LSB first (Magma.Math.Base.BitReader).</summary>
	public class BitW
	{
		readonly MemoryStream m_Stream = new MemoryStream();
		int m_Byte, m_Bits;

		public void Bit(bool v)
		{
			if (v)
				m_Byte |= 1 << m_Bits;
			if (++m_Bits == 8)
				Align();
		}

		public void Bits(long v, int count)
		{
			for (int i = 0; i < count; i++)
				Bit(((v >> i) & 1) != 0);
		}

		/// <summary>16 bits, then while more is left a set bit and the next group of bits (ReadId: 8, ReadStep: 4).</summary>
		public void Var(long v, int group)
		{
			Bits(v, 16);
			for (v >>= 16; v != 0; v >>= group)
			{
				Bit(true);
				Bits(v, group);
			}
			Bit(false);
		}

		/// <summary>Length in 6 bits, then the UTF-8 bytes from the next byte on (ReadName).</summary>
		public void Name(string name)
		{
			byte[] b = Encoding.UTF8.GetBytes(name ?? "");
			if (b.Length > 63)
				Array.Resize(ref b, 63);
			Bits(b.Length, 6);
			Align();
			m_Stream.Write(b, 0, b.Length);
		}

		public void Align()
		{
			if (m_Bits == 0)
				return;
			m_Stream.WriteByte((byte)m_Byte);
			m_Byte = m_Bits = 0;
		}

		/// <summary>The block as a map chunk: big-endian 15-bit length (uncompressed), then the block.</summary>
		public byte[] Chunk()
		{
			Align();
			byte[] data = m_Stream.ToArray();
			var chunk = new byte[data.Length + 2];
			chunk[0] = (byte)(data.Length >> 8);
			chunk[1] = (byte)data.Length;
			data.CopyTo(chunk, 2);
			return chunk;
		}
	}

	public partial class Game
	{
		const int c_MDDefenseTower = 20;                   // MDBuilding of the second player's defence
		const int c_UnitHeadquarters = 3, c_UnitDefenseTower = 15;   // EUnitType: BLDHeadquarters, DEFStrVsInf
		const byte c_NPCGrindCamp = 0, c_CampGrind = 1;    // ENPCBaseType.GrindCamp, ECampType.GrindCamp
		const int c_TerritoryRadius = 3;
		const uint c_OwnerMapUpdate = 3992651635, c_RegionMapUpdate = 2260176879, c_RegionActionMapUpdate = 484072843;
		const byte c_PlayerBase = 1, c_NPCBase = 2;        // CombatSetup.ETargetType

		public class NPCUnit
		{
			public long Id;
			public int MDUnitId, Position;
			public short UpgradeLevel = 1;
			public double HitpointRatio = 1;
		}

		/// <summary>An NPC base (camp) on the region map; its stationary defence units are its buildings.</summary>
		public class NPCBase
		{
			public long Id, LastCombatStep, SpawnStep, PersonalPlayerId;   // PersonalPlayerId: the player a personal camp shows to (0: all)
			public uint Position;
			public short IdMDItemLoot;
			public byte Level = 1, Type = c_NPCGrindCamp;
			public readonly List<NPCUnit> Units = new List<NPCUnit>();
		}

		/// <summary>An action the region-action map shows (RegionActiontype: 0 active attack, 1 after attack, 2 after support, 3 after move).</summary>
		public class MapAction
		{
			public int Id, Type;
			public uint Source, Target;
			public long StartStep, PlayerId, AllianceId;
		}

		readonly Dictionary<long, NPCBase> m_NPCBases = new Dictionary<long, NPCBase>();
		readonly List<MapAction> m_MapActions = new List<MapAction>();
		// Per map tracker: the sectors each session asked for (the request value without its subscribe bit).
		readonly Dictionary<uint, Dictionary<Session, HashSet<uint>>> m_MapSubscriptions = new Dictionary<uint, Dictionary<Session, HashSet<uint>>>();

		/// <summary>The world around the first player: a second player with its alliance and defence, and an NPC camp.</summary>
		void MakeWorld()
		{
			Player first = m_Players.Values.FirstOrDefault();
			Player rival = NewPlayer(NewAccount(null), "Rival");
			Base rivalBase = m_Bases[rival.MainBase];
			AddBuilding(rivalBase, c_MDDefenseTower, 13, 12);
			AddBuilding(rivalBase, c_MDDefenseTower, 7, 12);
			var a = new Alliance { Id = m_NextId++, Name = "Rivals", Description = "", JoinMinLevel = 1, Members = { { rival.Id, c_AllianceLeader } } };   // open to join
			var c = new Channel { Id = m_NextId++, Name = a.Name, OwnerId = rival.Id, Type = 3, Participants = { rival.Id } };
			a.ChannelId = c.Id;
			m_Alliances[a.Id] = a;
			m_Channels[c.Id] = c;
			rival.AllianceId = a.Id;
			rival.AllianceJoinStep = Step;
			NewCamp(m_Bases[(first ?? rival).MainBase].Position + 3, c_NPCGrindCamp, 1);
			MakeRegion(m_Bases[(first ?? rival).MainBase]);
			StartIncomingAttack();
		}

		/// <summary>What a login sends besides the world: the bases the player supports; the first player's login starts the clock of the incoming attack.</summary>
		void WorldLogin(Session s)
		{
			SendSupportList(s);
			if (s.Player == m_Players.Values.First() && m_FirstLogin == DateTime.MinValue)
				m_FirstLogin = DateTime.UtcNow;
		}

		/// <summary>A player base or an NPC base by id; false for an id the world doesn't hold.</summary>
		bool Target(long id, out Base target, out NPCBase camp)
		{
			m_Bases.TryGetValue(id, out target);
			m_NPCBases.TryGetValue(id, out camp);
			return target != null || camp != null;
		}

		/// <summary>ResourceResult of a target's loot: Grind, a tenth of what its owner holds (a camp: its level's worth).</summary>
		void LootFields(W w, Base target, NPCBase camp)
		{
			long grind = target != null ? (long)(m_Players[target.PlayerId].Resources["Grind"].Value(Step) / 10) : 100L * camp.Level;
			w.Write((byte)1); w.Write(c_Success);
			w.ArrayHead(1); w.Write((byte)1);                // EResourceType.GrindResource
			w.ArrayHead(1); w.Write(grind);
		}

		[Handles(2417889176)] // CalculateLootableResources (long baseId, int targetType) -> ResourceResult
		bool CalculateLootableResources(Session s, R r, W w)
		{
			long id = r.Long();
			if (!Target(id, out Base target, out NPCBase camp))
				return false;
			LootFields(w, target, camp);
			return true;
		}

		static int X(uint position) { return (int)(position >> 16); }
		static int Y(uint position) { return (int)(position & 0xFFFF); }

		/// <summary>The NPC bases a player's tutorial camp search finds (Player.FTUE.PersonalCamps, SpecialCamp records).</summary>
		void FTUEFields(W w, Player me)
		{
			w.T("FTUE");
			w.T("CurrentBubble"); w.Write((sbyte)-1);
			foreach (NPCBase camp in m_NPCBases.Values.Where(c => c.Type == c_NPCGrindCamp))
			{
				w.T("PersonalCamps"); w.Write(camp.Id);
				w.F("Id", camp.Id);
				w.F("Position", camp.Position);
				w.F("Level", camp.Level);
				w.F("Type", c_CampGrind);
				w.End();
			}
			w.End();
		}

		void NPCBaseFields(W w, NPCBase camp)
		{
			w.F("Id", camp.Id);
			w.F("IsVisibleOnRegion", true);
			w.F("Position", camp.Position);
			w.F("Seed", 4321);
			w.F("Level", camp.Level);
			w.F("Health", (float)camp.Units.Average(u => u.HitpointRatio));
			w.F("Type", CampType(camp));
			w.F("LastCombatStep", camp.LastCombatStep);
			w.F("SpawnStep", camp.SpawnStep);
			w.F("IdMDItemLoot", camp.IdMDItemLoot);
			// flat ground, zone 0, as the player bases (BaseTerrain: cells, then width and height)
			byte[] terrain = new byte[20 * 20 + 2];
			terrain[400] = terrain[401] = 20;
			w.T("TerrainRawData"); w.Write(terrain.Length); w.Write(terrain);
			foreach (NPCUnit u in camp.Units)
			{
				w.T("StationaryDefenseUnits"); w.Write((int)u.Id);      // keyed by int (Shadow.NPCBase)
				w.F("Id", u.Id);
				w.F("MDUnitId", u.MDUnitId);
				w.F("Position", u.Position);
				w.F("UpgradeLevel", u.UpgradeLevel);
				w.F("HitpointRatio", u.HitpointRatio);
				w.End();
			}
		}

		/// <summary>A base tracker for an NPC base id, or the NPC base node: the camp as an NPCBases record (BaseView reads World.GetNPCBases, the camp's information window GetNPCBasesState; an attack's CombatView fetches it too).</summary>
		byte[] NPCNode(byte[] path, bool asUpdate)
		{
			var r = new R(path, 0);
			uint tag = r.UInt();
			if (tag != W.Crc("Bases") && tag != W.Crc("NPCBases") || !m_NPCBases.TryGetValue(r.Long(), out NPCBase camp))
				return null;
			var w = new W();
			if (asUpdate)
			{
				w.T("NPCBases"); w.Write(camp.Id);
			}
			NPCBaseFields(w, camp);
			w.End();
			if (asUpdate)
				w.End();
			return w.ToArray();
		}

		[Handles(4210629486)] // BaseEnsureUnitData (long baseId, int targetType) -> int
		bool BaseEnsureUnitData(Session s, R r, W w)
		{
			long id = r.Long();
			return Result(w, m_Bases.ContainsKey(id) || m_NPCBases.ContainsKey(id) ? c_Success : c_InvalidArguments);
		}

		#region Region map, owner map, region-action map
		/// <summary>One map object: RegionMapSector.ElementType, id, state bits, owner (alliance or player) and name.</summary>
		class MapEntry
		{
			public uint Position;
			public int Type;
			public long Id, OwnerId;
			public ushort State;
			public bool Alliance;
			public string Name;
			public Action<BitW> Write;      // the object's bits after its type, for the kinds other than bases and camps
		}

		IEnumerable<MapEntry> MapEntries()
		{
			foreach (Base b in m_Bases.Values)
			{
				Player p = m_Players[b.PlayerId];
				// state: level (bits 0-6), under attack (bit 7)
				yield return new MapEntry { Position = b.Position, Type = 1, Id = b.Id, State = (ushort)(HqLevel(b) | (IsUnderAttack(b.Id) ? 0x80 : 0) | (IsProtected(b.Id) ? 0x100 : 0)),
					Alliance = p.AllianceId != 0, OwnerId = p.AllianceId != 0 ? p.AllianceId : p.Id, Name = p.Name };
			}
			// a boss camp is its player's special camp (BossCampFields), a personal camp its player's (SpecialCampRecord)
			foreach (NPCBase camp in m_NPCBases.Values.Where(c => c.PersonalPlayerId == 0 && c.Type != c_NPCBossCamp))
				yield return NPCEntry(camp);
			foreach (MapEntry e in RegionEntries())
				yield return e;
		}

		/// <summary>Owner of a cell (OwnerMapSector.GetOwnerId: type 1 player, 2 alliance, in bits 60-63): the nearest player base within the territory radius.</summary>
		long Owner(int x, int y)
		{
			Base nearest = m_Bases.Values.Where(b => Math.Max(Math.Abs(X(b.Position) - x), Math.Abs(Y(b.Position) - y)) <= c_TerritoryRadius)
				.OrderBy(b => Math.Abs(X(b.Position) - x) + Math.Abs(Y(b.Position) - y)).FirstOrDefault();
			if (nearest == null)
				return 0;
			Player p = m_Players[nearest.PlayerId];
			return p.AllianceId != 0 ? 2L << 60 | p.AllianceId : 1L << 60 | p.Id;
		}

		/// <summary>A full region sector (16 x 16 cells): x, y, full bit, then per cell a presence bit and its object.</summary>
		byte[] RegionBlock(int sx, int sy)
		{
			var entries = MapEntries().Where(e => X(e.Position) / 16 == sx && Y(e.Position) / 16 == sy).ToDictionary(e => X(e.Position) % 16 + 16 * (Y(e.Position) % 16));
			var b = new BitW();
			b.Bits(sx, 8); b.Bits(sy, 8); b.Bit(true);
			for (int i = 0; i < 256; i++)
			{
				bool present = entries.TryGetValue(i, out MapEntry e);
				b.Bit(present);
				if (!present)
					continue;
				b.Bits(e.Type, 4);
				if (e.Write != null)
				{
					e.Write(b);
					continue;
				}
				b.Var(e.Id, 8);
				if (e.Type == 1)
				{
					b.Bits(e.State, 16);
					b.Bit(e.Alliance);
					b.Var(e.OwnerId, 8);
					b.Name(e.Name);
				}
				else
					b.Bits(e.State, 12);
			}
			return b.Chunk();
		}

		/// <summary>
		/// A full owner sector (32 x 32 cells of level 0, each level halving): x, y, level, full bit, the 1024
		/// change bits, the owner table (count - 1 in 10 bits; type, id) and, for more than one owner, each cell's index.
		/// </summary>
		byte[] OwnerBlock(int sx, int sy, int level)
		{
			var cells = new long[1024];
			for (int i = 0; i < 1024; i++)
				cells[i] = Owner((sx * 32 + i % 32) << level, (sy * 32 + i / 32) << level);
			List<long> owners = cells.Distinct().ToList();
			var b = new BitW();
			b.Bits(sx, 8); b.Bits(sy, 8); b.Bits(level, 3); b.Bit(true);
			b.Bits(0, 1024);
			b.Bits(owners.Count - 1, 10);
			foreach (long owner in owners)
			{
				b.Bits(owner >> 60, 2);
				b.Var(owner & 0x0FFFFFFFFFFFFFFFL, 8);
			}
			int bits = 0;
			while ((1 << bits) < owners.Count)
				bits++;
			if (owners.Count > 1)
				foreach (long cell in cells)
					b.Bits(owners.IndexOf(cell), bits);
			return b.Chunk();
		}

		/// <summary>A full region-action sector: x, y, full bit, each action touching the sector (id, type, source, target, start step, player, alliance), id 0.</summary>
		byte[] ActionBlock(int sx, int sy)
		{
			var b = new BitW();
			b.Bits(sx, 8); b.Bits(sy, 8); b.Bit(true);
			foreach (MapAction a in m_MapActions.Where(a => X(a.Source) / 16 == sx && Y(a.Source) / 16 == sy || X(a.Target) / 16 == sx && Y(a.Target) / 16 == sy))
			{
				b.Var(a.Id, 8);
				b.Bits(a.Type, 2);
				b.Bits(X(a.Source), 12); b.Bits(Y(a.Source), 11);
				b.Bits(X(a.Target), 12); b.Bits(Y(a.Target), 11);
				b.Var(a.StartStep, 4);
				b.Var(a.PlayerId, 8);
				b.Var(a.AllianceId, 8);
			}
			b.Var(0, 8);
			return b.Chunk();
		}

		byte[] MapBlock(uint tracker, uint sector)
		{
			if (tracker == c_OwnerMapUpdate)
				return OwnerBlock((int)(sector & 0xFFF), (int)(sector >> 12 & 0xFFF), (int)(sector >> 24 & 0x7F));
			if (tracker == c_RegionMapUpdate)
				return RegionBlock((int)(sector & 0xFFFF), (int)(sector >> 16));
			return ActionBlock((int)(sector & 0xFFFF), (int)(sector >> 16));
		}

		/// <summary>uint[] of sectors (bit 31 set: subscribe, else unsubscribe): pushes the sectors subscribed, then one bool per request.</summary>
		bool MapTracker(Session s, R r, W w, uint tracker)
		{
			int count = Math.Max(r.Int(), 0);
			if (!m_MapSubscriptions.TryGetValue(tracker, out var sessions))
				m_MapSubscriptions[tracker] = sessions = new Dictionary<Session, HashSet<uint>>();
			if (!sessions.TryGetValue(s, out HashSet<uint> sectors))
				sessions[s] = sectors = new HashSet<uint>();
			var update = new List<byte>();
			for (int i = 0; i < count; i++)
			{
				uint request = r.UInt();
				uint sector = request & 0x7FFFFFFF;
				if ((request & 0x80000000) == 0)
					sectors.Remove(sector);
				else if (sectors.Add(sector))
					update.AddRange(MapBlock(tracker, sector));
			}
			if (update.Count > 0)
				s.Event(tracker, ByteArg(update.ToArray()));
			w.ArrayHead(count);
			for (int i = 0; i < count; i++)
				w.Write(true);
			return true;
		}

		[Handles(2460138264)] bool BatchOwnerMapTracker(Session s, R r, W w) { return MapTracker(s, r, w, c_OwnerMapUpdate); }
		[Handles(3295891324)] bool BatchRegionMapTracker(Session s, R r, W w) { return MapTracker(s, r, w, c_RegionMapUpdate); }
		[Handles(1696475496)] bool BatchRegionActionMapTracker(Session s, R r, W w) { return MapTracker(s, r, w, c_RegionActionMapUpdate); }

		/// <summary>After a change on the map: every subscribed sector again, in full, to the sessions that asked for it.</summary>
		void PushMaps()
		{
			foreach (KeyValuePair<uint, Dictionary<Session, HashSet<uint>>> tracker in m_MapSubscriptions)
				foreach (KeyValuePair<Session, HashSet<uint>> session in tracker.Value)
				{
					if (!m_Server.Sessions.Contains(session.Key) || session.Value.Count == 0)
						continue;
					byte[] data = session.Value.SelectMany(sector => MapBlock(tracker.Key, sector)).ToArray();
					session.Key.Event(tracker.Key, ByteArg(data));
				}
		}
		#endregion

		[Handles(62115826)] // GetRegionTargetInfo (long baseId, int targetType) -> RegiontargetInfoResult
		bool GetRegionTargetInfo(Session s, R r, W w)
		{
			long id = r.Long();
			if (!Target(id, out Base target, out NPCBase camp))
				return NukeTargetInfo(w, id);
			Player owner = target == null ? null : m_Players[target.PlayerId];
			Alliance alliance = owner != null && owner.AllianceId != 0 ? m_Alliances[owner.AllianceId] : null;
			Attack attack = m_Attacks.Values.FirstOrDefault(a => a.DefenderBaseId == id);
			Player attacker = attack == null ? null : m_Players[attack.AttackerPlayerId];
			w.Write((byte)1); w.Write(c_Success);
			LootFields(w, target, camp);
			w.Write(owner == null ? 0L : owner.Id); w.Write(alliance == null ? 0L : alliance.Id);
			w.Str(owner == null ? null : owner.Name); w.Str(alliance == null ? null : alliance.Name);
			w.Write((short)0); w.Write((short)0);                                  // defence boost current, min
			w.Write((short)SupportStrength(id)); w.Write((short)SupportLimit(s.Player, id)); w.Write((byte)(SupportSentBy(s.Player, id) > 0 ? 1 : 0));
			w.Write((byte)(camp != null ? camp.Level : HqLevel(target))); w.Write((byte)(target != null ? HqLevel(target) : 0));
			w.Str(attacker == null ? null : attacker.Name); w.Write(attacker == null ? 0L : attacker.AllianceId);
			w.Write(attack == null ? 0 : (int)m_Bases[attacker.MainBase].Position); w.Write((int)(target != null ? target.Position : camp.Position));
			w.Write(false); w.Write(target != null ? target.ProtectionEndStep : -1L);   // no level protection; the timed one
			return true;
		}
	}
}
