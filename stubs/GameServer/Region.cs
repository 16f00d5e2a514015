// Stand-in for the game's servers: the region's other objects. The points of interest of the master data
// (PointsOfInterestsStatic; each of a type placed by the types' PlacementWeight, its level from its Relevance)
// belong to the alliance whose territory holds their cell: the alliance's POI overview, a POI's gain/loss info
// and its link (AllianceGetPOIOverview, PlayerGetPoiGainLossInfo, CreateLinkMessagePoi). An outpost stands near
// the first player (its info is its NPCBases record, its link CreateLinkMessageNpcBase). A recon scan
// (PlayerScanItemCamps) finds item camps around the own base: personal NPC bases, the player's special camps,
// until they despawn. A player base destroyed in a combat leaves a ruin where it stood and respawns on a free
// cell (Base.IsRespawned, RuinCoord; GetRuinTargetInfo, RuinMarkerOff, BaseRemoveIsRespawned). The achievement
// guide's searches (PlayerFindNpcOnRegion, PlayerFindSupportableObjectOnRegion) and a cell's defence boost
// (CalcDefenseBoost, from the share of fields around it that the player's side holds) read the same world. An
// alliance holding POIs of a super weapon's type produces its charges for the members (AllianceGetSuperWeaponInfo);
// SuperWeaponUse fires one: the nuke lands after its prepare time, takes resources from the bases it hits, leaves
// ruins of the camps and outposts it destroys and reports to both sides (report links; CreateLinkMessageSuperWeaponReport,
// CopyMessageToChannel).
using System;
using System.Collections.Generic;
using System.Linq;
using GameStaticData;
using SimulationShared;
using ERuinType = Frontend.Data.RegionMapSector.ERuinType;

namespace GameServer
{
	public partial class Game
	{
		const int c_MapPOI = 4, c_MapOutpost = 5, c_MapSuperWeapon = 6, c_MapRuin = 7;   // RegionMapSector.ElementType
		const int c_ScanRange = 6;                         // the cells around the own base a recon scan sweeps (RegionView's ItemScanEffect)
		const int c_SearchRangeMax = 100;                  // the widest region search (PlayerExtensions.FindNpcOnRegion)
		const int c_OutOfRange = 80, c_InvalidReportGuid = 42, c_InvalidPosition = 46;
		const uint c_SpecialCampsRemoved = 3705860945;

		class Poi
		{
			public long Id;
			public MDPointOfInterest MD;
			public EPointOfInterestType Type;
			public byte Level;
			public uint Position { get { return (uint)MD.X << 16 | (uint)MD.Y; } }
		}

		class Ruin
		{
			public long Id, OwnerPlayerId, OwnerAllianceId, Step;
			public uint Position;
			public byte Type, Level, ReportType;
			public string Name, ReportGuid;
		}

		class Nuke
		{
			public long Id, PlayerId, Step, ImpactStep = -1;
			public uint Target, Cell;                      // the cell hit; the free cell nearest to it that shows the nuke
			public byte Type, Level;
		}

		/// <summary>What the region holds of a player: its recon scans, the item camps they found, its super weapon charges (POI type, level).</summary>
		class RegionPlayer
		{
			public byte NormalScansLeft;
			public long NormalScanStep = long.MinValue / 4, AdvancedScanStep = long.MinValue / 4, ExpertScanStep = long.MinValue / 4, NormalScansResetStep = long.MinValue;
			public int CampsFound;
			public readonly List<long> SpecialCamps = new List<long>();
			public readonly SortedDictionary<byte, byte> Charges = new SortedDictionary<byte, byte>();
		}

		class RegionBase
		{
			public bool IsRespawned, RuinMarker;
			public uint RuinCoord;
		}

		static readonly Dictionary<ENPCBaseType, Tuple<ECampType, EAvmRegionObjectType, int, ERuinType>> s_CampTypes = new Dictionary<ENPCBaseType, Tuple<ECampType, EAvmRegionObjectType, int, ERuinType>>
		{
			// the NPCBases record's type, the region search's type, the region map's camp type (ENPCCampType), its ruin's type
			{ ENPCBaseType.GrindCamp, Tuple.Create(ECampType.GrindCamp, EAvmRegionObjectType.CampGrind, 0, ERuinType.RuinGrindCamp) },
			{ ENPCBaseType.ProgressCamp, Tuple.Create(ECampType.ProgressCamp, EAvmRegionObjectType.CampProgress, 1, ERuinType.RuinProgressCamp) },
			{ ENPCBaseType.SpeedupCamp, Tuple.Create(ECampType.SpeedupCamp, EAvmRegionObjectType.CampSpeedup, 2, ERuinType.RuinSpeedupCamp) },
			{ ENPCBaseType.Outpost, Tuple.Create(ECampType.Outpost, EAvmRegionObjectType.Outpost, -1, ERuinType.RuinOutpost) },
			{ ENPCBaseType.Fort, Tuple.Create(ECampType.Fort, EAvmRegionObjectType.Fort, -1, ERuinType.RuinFort) },
			{ ENPCBaseType.ItemCamp, Tuple.Create(ECampType.ItemCamp, EAvmRegionObjectType.CampItem, 4, ERuinType.RuinItemCamp) },
			{ ENPCBaseType.BossCamp, Tuple.Create(ECampType.BossCamp, EAvmRegionObjectType.CampBoss, 5, ERuinType.RuinBossCamp) },
		};

		readonly List<Poi> m_Pois = new List<Poi>();
		readonly List<Ruin> m_Ruins = new List<Ruin>();
		readonly List<Nuke> m_Nukes = new List<Nuke>();
		readonly Dictionary<long, RegionPlayer> m_RegionPlayers = new Dictionary<long, RegionPlayer>();
		readonly Dictionary<long, RegionBase> m_RegionBases = new Dictionary<long, RegionBase>();
		// per alliance and POI type: the step its super weapon's current charge is produced
		readonly Dictionary<Tuple<long, byte>, long> m_Production = new Dictionary<Tuple<long, byte>, long>();
		// the links of the nuke reports, by report
		readonly Dictionary<Guid, string> m_NukeLinks = new Dictionary<Guid, string>();

		#region World
		/// <summary>The points of interest of the master data and an outpost near the base given.</summary>
		void MakeRegion(Base near)
		{
			foreach (MDPointOfInterest md in MD.PointsOfInterestsStatic)
				m_Pois.Add(new Poi { Id = m_NextId++, MD = md, Type = PoiType(md), Level = PoiLevel(md) });
			NewCamp(near.Position + (2u << 16) - 3, (byte)ENPCBaseType.Outpost, 1);
		}

		/// <summary>An NPC base (ENPCBaseType) with a headquarters and a defence tower.</summary>
		NPCBase NewCamp(uint position, byte type, byte level)
		{
			var camp = new NPCBase { Id = m_NextId++, Position = position, Type = type, Level = level, SpawnStep = Step };
			camp.Units.Add(new NPCUnit { Id = m_NextId++, MDUnitId = c_UnitHeadquarters, Position = (9 << 16) | 9 });
			camp.Units.Add(new NPCUnit { Id = m_NextId++, MDUnitId = c_UnitDefenseTower, Position = (12 << 16) | 12 });
			m_NPCBases[camp.Id] = camp;
			return camp;
		}

		/// <summary>Washington is the end game; the others take the types' PlacementWeight in turn by their id.</summary>
		EPointOfInterestType PoiType(MDPointOfInterest md)
		{
			if (MD.Washington != null && md.Id == MD.Washington.Id)
				return EPointOfInterestType.EndGame;
			var types = MD.PointOfInterestTypes.Where(t => t.PlacementWeight > 0).ToList();
			double pick = types.Sum(t => t.PlacementWeight) * (md.Id * 0.618034 % 1);
			foreach (MDPointOfInterestTypeData t in types)
			{
				if (pick < t.PlacementWeight)
					return t.Id;
				pick -= t.PlacementWeight;
			}
			return EPointOfInterestType.Decorational;
		}

		/// <summary>Level 1 plus the adjustment of the Relevance tier (MDGlobals.POILevelCalc*) it falls in.</summary>
		byte PoiLevel(MDPointOfInterest md)
		{
			MDGlobals g = MD.Globals;
			var tiers = new[] { new[] { g.POILevelCalc1RelevanceMin, g.POILevelCalc1RelevanceMax, g.POILevelCalc1AdjustmentMin, g.POILevelCalc1AdjustmentMax },
				new[] { g.POILevelCalc2RelevanceMin, g.POILevelCalc2RelevanceMax, g.POILevelCalc2AdjustmentMin, g.POILevelCalc2AdjustmentMax },
				new[] { g.POILevelCalc3RelevanceMin, g.POILevelCalc3RelevanceMax, g.POILevelCalc3AdjustmentMin, g.POILevelCalc3AdjustmentMax } };
			double[] tier = tiers.FirstOrDefault(t => md.Relevance >= t[0] && md.Relevance <= t[1]) ?? tiers[2];
			return (byte)(1 + Math.Round(tier[2] + (tier[3] - tier[2]) * (md.Relevance - tier[0]) / Math.Max(tier[1] - tier[0], 1)));
		}

		/// <summary>The alliance whose territory holds the POI's cell (0: none).</summary>
		long PoiAlliance(Poi p)
		{
			long owner = Owner(X(p.Position), Y(p.Position));
			return owner >> 60 == 2 ? owner & 0x0FFFFFFFFFFFFFFFL : 0;
		}

		List<byte> Held(long allianceId, EPointOfInterestType type, Poi without = null, Poi with = null)
		{
			var levels = m_Pois.Where(p => p != without && p.Type == type && allianceId != 0 && PoiAlliance(p) == allianceId).Select(p => p.Level).ToList();
			if (with != null && allianceId != 0)
				levels.Add(with.Level);
			return levels;
		}

		byte CampType(NPCBase camp)
		{
			return (byte)s_CampTypes[(ENPCBaseType)camp.Type].Item1;
		}

		RegionPlayer RegionOf(Player me)
		{
			if (!m_RegionPlayers.TryGetValue(me.Id, out RegionPlayer rp))
				m_RegionPlayers[me.Id] = rp = new RegionPlayer();
			// the free normal scans refill at the daily reset time
			DateTime now = DateTime.UtcNow, reset = now.Date + TimeSpan.Parse(MD.Globals.ScanItemCampsNormalDailyResetTime ?? "05:00:00");
			long resetStep = (long)((reset > now ? reset.AddDays(-1) : reset) - m_ZeroStepTime).TotalMilliseconds / c_StepMs;
			if (rp.NormalScansResetStep < resetStep)
			{
				rp.NormalScansResetStep = resetStep;
				rp.NormalScansLeft = (byte)MD.Globals.ScanItemCampsNormalFreeAmountPerIntervall;
			}
			return rp;
		}

		RegionBase RegionOf(Base home)
		{
			if (!m_RegionBases.TryGetValue(home.Id, out RegionBase rb))
				m_RegionBases[home.Id] = rb = new RegionBase();
			return rb;
		}

		static long Steps(double seconds)
		{
			return (long)(seconds * 1000 / c_StepMs);
		}

		static double Distance(uint a, uint b)
		{
			return Math.Sqrt(Math.Pow(X(a) - X(b), 2) + Math.Pow(Y(a) - Y(b), 2));
		}

		/// <summary>Whether a cell lies inside the world map the client loads.</summary>
		static bool InMap(int x, int y)
		{
			return x >= 0 && y >= 0 && x < s_WorldMapSize.Value.Item1 && y < s_WorldMapSize.Value.Item2;
		}
		#endregion

		#region Records and map entries
		void RegionPlayerFields(W w, Player me)
		{
			RegionPlayer rp = RegionOf(me);
			w.F("ScanItemCampsNormalAmountLeft", rp.NormalScansLeft);
			w.F("ScanItemCampsNormalUseStep", rp.NormalScanStep);
			w.F("ScanItemCampsAdvancedUseStep", rp.AdvancedScanStep);
			w.F("ScanItemCampsExpertUseStep", rp.ExpertScanStep);
			foreach (long id in rp.SpecialCamps)
				SpecialCampRecord(w, m_NPCBases[id]);
			ChargeFields(w, rp);
		}

		static void ChargeFields(W w, RegionPlayer rp)
		{
			w.T("SuperWeaponTypes"); w.Write(rp.Charges.Count);
			foreach (byte type in rp.Charges.Keys)
				w.Write(type);
			w.T("SuperWeaponLevels"); w.Write(rp.Charges.Count);
			foreach (byte level in rp.Charges.Values)
				w.Write(level);
		}

		void SpecialCampRecord(W w, NPCBase camp)
		{
			w.T("SpecialCamps"); w.Write(camp.Id);
			w.F("Id", camp.Id);
			w.F("Position", camp.Position);
			w.F("Level", camp.Level);
			w.F("Type", CampType(camp));
			w.F("UnitVariation", (byte)0);
			w.F("IdMDItem", camp.IdMDItemLoot);
			w.F("SpawnStep", camp.SpawnStep);
			w.End();
		}

		void RegionBaseFields(W w, Base home)
		{
			RegionBase rb = RegionOf(home);
			w.F("IsRespawned", rb.IsRespawned);
			w.F("IsRuinMarkerVisible", rb.RuinMarker);
			w.F("RuinCoord", rb.RuinCoord);
			double boost = DefenseBoost(home, X(home.Position), Y(home.Position));
			w.F("DefenseBoostBase", boost);
			w.F("DefenseBoostMin", boost);
			w.F("DefenseBoostDelta", 0.0);
			w.F("DefenseBoostStep", Step);
		}

		/// <summary>The super weapons the alliance produces: their POI types, levels and the steps their charges are done.</summary>
		void SuperWeaponFields(W w, Alliance a)
		{
			var production = m_Production.Where(p => p.Key.Item1 == a.Id).OrderBy(p => p.Key.Item2).ToList();
			w.T("SuperWeaponTypes"); w.Write(production.Count);
			production.ForEach(p => w.Write(p.Key.Item2));
			w.T("SuperWeaponLevels"); w.Write(production.Count);
			production.ForEach(p => w.Write(Held(a.Id, (EPointOfInterestType)p.Key.Item2).DefaultIfEmpty().Max()));
			w.T("SuperWeaponProductionEndSteps"); w.Write(production.Count);
			production.ForEach(p => w.Write(p.Value));
		}

		/// <summary>A camp (state: level, under attack, camp type in bits 10-12) or an outpost (13 state bits, VisFort's).</summary>
		MapEntry NPCEntry(NPCBase camp)
		{
			var state = (ushort)(camp.Level | (IsUnderAttack(camp.Id) ? 0x80 : 0));
			int mapType = s_CampTypes[(ENPCBaseType)camp.Type].Item3;
			if (mapType < 0)
				return new MapEntry { Position = camp.Position, Type = c_MapOutpost, Id = camp.Id, Write = b => { b.Var(camp.Id, 8); b.Bits(state, 13); } };
			return new MapEntry { Position = camp.Position, Type = 2, Id = camp.Id, State = (ushort)(state | mapType << 10) };
		}

		/// <summary>POIs (MD id, owner alliance, level and type), ruins (type and level, a base's owner, id, a base's name) and nukes.</summary>
		IEnumerable<MapEntry> RegionEntries()
		{
			foreach (Poi p in m_Pois)
			{
				long alliance = PoiAlliance(p);
				yield return new MapEntry { Position = p.Position, Type = c_MapPOI, Id = p.Id, Write = b => { b.Bits(p.MD.Id, 13); b.Var(alliance, 8); b.Bits(p.Level | (int)p.Type << 5, 8); } };
			}
			foreach (Ruin r in m_Ruins)
			{
				bool isBase = r.Type == (byte)ERuinType.RuinPlayerBase;
				long alliance = m_Players.TryGetValue(r.OwnerPlayerId, out Player owner) ? owner.AllianceId : 0;
				yield return new MapEntry { Position = r.Position, Type = c_MapRuin, Id = r.Id, Write = b =>
				{
					b.Bits(r.Type | r.Level << 4, 11);
					if (isBase)
					{
						b.Bit(alliance != 0);
						b.Var(alliance != 0 ? alliance : r.OwnerPlayerId, 8);
					}
					b.Var(r.Id, 8);
					if (isBase)
						b.Name(r.Name);
				} };
			}
			// state: prepare (1) until it lands, then the crater (2)
			foreach (Nuke n in m_Nukes)
				yield return new MapEntry { Position = n.Cell, Type = c_MapSuperWeapon, Id = n.Id, Write = b =>
				{
					b.Bits(n.ImpactStep < 0 ? 1 : 2, 2);
					b.Var(n.PlayerId, 8);
					b.Var(n.Step, 4);
					b.Bits(X(n.Target), 12); b.Bits(Y(n.Target), 11);
					b.Var(n.Id, 8);
				} };
		}
		#endregion

		#region POIs and outposts
		/// <summary>Minutes a super weapon's charge takes for the levels of the POIs of its type held (the highest sets the level, the others cut the time); -1: none.</summary>
		int ProductionMinutes(EPointOfInterestType type, List<byte> levels)
		{
			MasterData();
			MDSuperWeaponProductionTime t = levels.Count == 0 ? null : MDSuperWeaponProductionTime.GetSuperWeaponProductionTime(type, levels.Max());
			if (t == null)
				return -1;
			int level = levels.Max(), minutes = t.DefaultProductionTimeMinutes;
			foreach (byte l in levels.OrderByDescending(x => x).Skip(1))
				minutes -= l == level ? t.BonusSameLevelMinutes : l == level - 1 ? t.BonusBelowLevelMinutes : l == level - 2 ? t.BonusBelowLevel2Minutes : 0;
			return Math.Max(minutes, t.MinProductionTimeMinutes);
		}

		/// <summary>Minutes the POI saves the alliance's production: as it holds it (gain false), or would with it (gain true).</summary>
		long Speedup(long allianceId, Poi p, bool gain)
		{
			int without = ProductionMinutes(p.Type, Held(allianceId, p.Type, p)), with = ProductionMinutes(p.Type, Held(allianceId, p.Type, p, gain ? p : null).Concat(gain ? new byte[0] : new[] { p.Level }).ToList());
			return without < 0 || with < 0 ? 0 : Math.Max(0, without - with);
		}

		long ProductionEnd(long allianceId, EPointOfInterestType type)
		{
			return m_Production.TryGetValue(Tuple.Create(allianceId, (byte)type), out long end) ? end : -1;
		}

		[Handles(768609892)] // AllianceGetPOIOverview (long allianceId) -> AllianceGetPOIOverviewResult: the POIs it holds (MD id, type, level, minutes saved)
		bool AllianceGetPOIOverview(Session s, R r, W w)
		{
			long id = r.Long();
			var held = m_Alliances.ContainsKey(id) ? m_Pois.Where(p => PoiAlliance(p) == id).ToList() : new List<Poi>();
			w.Write((byte)1); w.Write(m_Alliances.ContainsKey(id) ? c_Success : c_InvalidAllianceId);
			w.ArrayHead(held.Count);
			foreach (Poi p in held)
			{
				w.Write((byte)1); w.Write(p.MD.Id); w.Write((byte)p.Type); w.Write(p.Level); w.Write((int)Speedup(id, p, false));
			}
			return true;
		}

		[Handles(2287963463)] // PlayerGetPoiGainLossInfo (short poiMdId) -> PlayerGetPoiGainLossInfoResult
		bool PlayerGetPoiGainLossInfo(Session s, R r, W w)
		{
			short mdId = r.Short();
			Poi p = m_Pois.FirstOrDefault(x => x.MD.Id == mdId);
			if (p == null)
				return false;
			long owner = PoiAlliance(p), viewer = s.Player.AllianceId;
			w.Write((byte)1); w.Write(c_Success);
			w.Write(p.Id); w.Write((short)p.MD.Id); w.Write(p.Level); w.Write(owner); w.Str(owner == 0 ? null : m_Alliances[owner].Name);
			w.Write(p.Position); w.Write((byte)p.Type);
			w.Write(ProductionEnd(owner, p.Type)); w.Write(ProductionEnd(viewer, p.Type));
			w.Write(Speedup(owner, p, false)); w.Write(viewer == owner ? 0L : Speedup(viewer, p, true));
			w.Write(owner != 0 && Held(owner, p.Type).Count == 1); w.Write(Held(viewer, p.Type).Count == 0);
			return true;
		}

		/// <summary>A link message in a channel of the player's (false: none such).</summary>
		bool PostLink(Player me, long channelId, params object[] content)
		{
			Channel c = ShareChannel(me, channelId);
			if (c == null)
				return false;
			AddMessage(c, me.Id, string.Join(",", content), c_LinkMessage);
			return true;
		}

		[Handles(91948862)] // CreateLinkMessagePoi (long channelId, short poiMdId) -> int: OpenPoi link (MD id, name, level, type)
		bool CreateLinkMessagePoi(Session s, R r, W w)
		{
			long channel = r.Long();
			short mdId = r.Short();
			Poi p = m_Pois.FirstOrDefault(x => x.MD.Id == mdId);
			return Result(w, p != null && PostLink(s.Player, channel, (int)EMessageLinkType.OpenPoi, p.MD.Id, LinkText(p.MD.Name), p.Level, (byte)p.Type) ? c_Success : c_InvalidArguments);
		}

		[Handles(649826283)] // CreateLinkMessageNpcBase (long channelId, long baseId) -> int: OpenNpcBase link (id, level, camp type)
		bool CreateLinkMessageNpcBase(Session s, R r, W w)
		{
			long channel = r.Long();
			bool known = m_NPCBases.TryGetValue(r.Long(), out NPCBase camp) && (camp.PersonalPlayerId == 0 || camp.PersonalPlayerId == s.Player.Id);
			return Result(w, known && PostLink(s.Player, channel, (int)EMessageLinkType.OpenNpcBase, camp.Id, camp.Level, CampType(camp)) ? c_Success : c_InvalidArguments);
		}

		[Handles(1287504879)] // CopyMessageToChannel (long messageId, long sourceChannelId, long targetChannelId) -> int
		bool CopyMessageToChannel(Session s, R r, W w)
		{
			long id = r.Long(), from = r.Long(), to = r.Long();
			Message m = ShareChannel(s.Player, from)?.Messages.FirstOrDefault(x => x.Id == id);
			Channel target = ShareChannel(s.Player, to);
			if (m == null || target == null)
				return Result(w, c_Fail);
			AddMessage(target, s.Player.Id, m.Content, m.Type);
			return Result(w, c_Success);
		}
		#endregion

		#region Recon scan
		[Handles(2917105184)] // PlayerScanItemCamps (byte setting, long premiumLimit) -> ScanItemCampsResult: the item camps found
		bool PlayerScanItemCamps(Session s, R r, W w)
		{
			var setting = (EScanSetting)r.Byte();
			long limit = r.Long(), step = Step;
			Player me = s.Player;
			RegionPlayer rp = RegionOf(me);
			MasterData();
			MDScanSetting md = MD.Globals.ScanSettings.GetByKey(setting);
			MDScanSettingLevelInformation costs = md?.LevelInformation.GetById(MDPlayerTechLevel.TechLevelByTechPower(me.TechPower)) ?? md?.LevelInformation.LastOrDefault();
			if (costs == null)
				return ScanResult(w, c_InvalidArguments, null);
			// ReconWindow: the normal scan is free while free uses are left (and its delay since the last use is over), the others when their delay is over
			MDGlobals g = MD.Globals;
			bool normal = setting == EScanSetting.Normal || setting == EScanSetting.NormalMulti, advanced = setting == EScanSetting.Advanced || setting == EScanSetting.AdvancedMulti;
			bool free = setting == EScanSetting.Normal ? rp.NormalScansLeft > 0 && step - rp.NormalScanStep >= Steps(g.ScanItemCampsNormalPerUseDelaySeconds)
				: setting == EScanSetting.Advanced ? step - rp.AdvancedScanStep >= Steps(g.ScanItemCampsAdvancedFreeUseDelaySeconds)
				: setting == EScanSetting.Expert && step - rp.ExpertScanStep >= Steps(g.ScanItemCampsExpertFreeUseDelaySeconds);
			if (!free && !Pay(me, costs.ResourceCosts, HqLevel(m_Bases[me.MainBase]), limit))
				return ScanResult(w, c_NotEnoughResources, null);
			if (free && setting == EScanSetting.Normal)
				rp.NormalScansLeft--;
			if (free)
			{
				if (normal) rp.NormalScanStep = step;
				else if (advanced) rp.AdvancedScanStep = step;
				else rp.ExpertScanStep = step;
			}
			MDItemEffectSpawnItemCamp spawn = MD.Items.GetById(md.Item.ReferenceId)?.Effects.OfType<MDItemEffectSpawnItemCamp>().FirstOrDefault();
			List<NPCBase> found = SpawnItemCamps(me, spawn == null ? 1 : spawn.Amount);
			Push(me, PlayerResources(me, s_Resources), PlayerRecord(me, x => RegionPlayerFields(x, me)));
			PushUser(me);
			return ScanResult(w, c_Success, found.Select(c => c.Id).ToList());
		}

		static bool ScanResult(W w, int code, List<long> ids)
		{
			w.Write((byte)1); w.Write(code);
			w.ArrayHead(ids == null ? 0 : ids.Count);
			ids?.ForEach(w.Write);
			return true;
		}

		/// <summary>Item camps of the player's level on free cells around its base, each holding a common item of the master data (not a scan's) in turn.</summary>
		List<NPCBase> SpawnItemCamps(Player me, int amount)
		{
			RegionPlayer rp = RegionOf(me);
			uint home = m_Bases[me.MainBase].Position;
			var taken = new HashSet<uint>(MapEntries().Select(e => e.Position).Concat(rp.SpecialCamps.Select(id => m_NPCBases[id].Position)));
			var items = MD.Items.Where(i => i.Rarity == EItemRarity.Common && !i.Effects.OfType<MDItemEffectSpawnItemCamp>().Any()).OrderBy(i => i.Id).ToList();
			var cells = new List<uint>();
			for (int dx = -c_ScanRange; dx <= c_ScanRange; dx++)
				for (int dy = -c_ScanRange; dy <= c_ScanRange; dy++)
					if (Math.Max(Math.Abs(dx), Math.Abs(dy)) >= 2 && dx * dx + dy * dy <= c_ScanRange * c_ScanRange && InMap(X(home) + dx, Y(home) + dy))
						cells.Add((uint)(X(home) + dx) << 16 | (uint)(Y(home) + dy));
			var found = new List<NPCBase>();
			// the cells in an order of their own (a hash of cell, player and scan), so that each scan finds others
			foreach (uint cell in cells.Where(c => !taken.Contains(c)).OrderBy(c => (c * 2654435761u) ^ (uint)(me.Id * 40503 + rp.CampsFound)).Take(amount))
			{
				NPCBase camp = NewCamp(cell, (byte)ENPCBaseType.ItemCamp, (byte)HqLevel(m_Bases[me.MainBase]));
				camp.PersonalPlayerId = me.Id;
				camp.IdMDItemLoot = items.Count == 0 ? (short)0 : (short)items[rp.CampsFound++ % items.Count].Id;
				rp.SpecialCamps.Add(camp.Id);
				found.Add(camp);
			}
			return found;
		}
		#endregion

		#region Ruins
		/// <summary>A player base destroyed in a combat: a ruin where it stood (its report the combat's), the base respawned on a free cell.</summary>
		void BaseDestroyed(Base target, Attack a)
		{
			Player owner = m_Players[target.PlayerId];
			uint old = target.Position;
			m_Ruins.Add(new Ruin { Id = m_NextId++, Position = old, Type = (byte)ERuinType.RuinPlayerBase, Level = (byte)HqLevel(target), OwnerPlayerId = owner.Id,
				OwnerAllianceId = owner.AllianceId, Name = owner.Name, ReportGuid = a.ReportGuid, ReportType = (byte)EReportType.Combat, Step = Step });
			target.Position = FreeCell(old, target, 2 * c_TerritoryRadius + 1);
			RegionBase rb = RegionOf(target);
			rb.IsRespawned = rb.RuinMarker = true;
			rb.RuinCoord = old;
			Push(owner, BaseRecord(target, w => { w.F("Position", target.Position); RegionBaseFields(w, target); }));
			PushMaps();
		}

		/// <summary>
		/// The first free cell inside the map on the rings around a cell from the ring given on; for a base that moves, one
		/// clear of the other bases' territories.
		/// </summary>
		uint FreeCell(uint from, Base moving, int firstRing)
		{
			var taken = new HashSet<uint>(MapEntries().Select(e => e.Position));
			for (int ring = firstRing; ring < s_WorldMapSize.Value.Item1; ring++)
				for (int dx = -ring; dx <= ring; dx++)
					for (int dy = -ring; dy <= ring; dy++)
					{
						int x = X(from) + dx, y = Y(from) + dy;
						uint cell = (uint)x << 16 | (uint)y;
						if (Math.Max(Math.Abs(dx), Math.Abs(dy)) == ring && InMap(x, y) && !taken.Contains(cell)
							&& (moving == null || m_Bases.Values.All(b => b == moving || Math.Max(Math.Abs(X(b.Position) - x), Math.Abs(Y(b.Position) - y)) > 2 * c_TerritoryRadius)))
							return cell;
					}
			return from;
		}

		[Handles(485688341)] // GetRuinTargetInfo (long ruinId) -> RuinTargetInfoResult: owner, level, the report of its end
		bool GetRuinTargetInfo(Session s, R r, W w)
		{
			long id = r.Long();
			Ruin ruin = m_Ruins.FirstOrDefault(x => x.Id == id);
			w.Write((byte)1); w.Write(ruin == null ? c_InvalidArguments : c_Success);
			w.Write(ruin == null ? 0L : ruin.OwnerPlayerId); w.Write(ruin == null ? 0L : ruin.OwnerAllianceId);
			w.Str(ruin?.Name); w.Str(ruin == null || !m_Alliances.TryGetValue(ruin.OwnerAllianceId, out Alliance a) ? null : a.Name);
			w.Write(ruin == null ? (byte)0 : ruin.Level); w.Str(ruin?.ReportGuid); w.Write(ruin == null ? (byte)0 : ruin.ReportType);
			return true;
		}

		[Handles(527957732)] // RuinMarkerOff () -> SimpleCommandResult: the marker of the own base's ruin goes
		bool RuinMarkerOff(Session s, R r, W w)
		{
			Base home = m_Bases[s.Player.MainBase];
			RegionOf(home).RuinMarker = false;
			Push(s.Player, BaseRecord(home, x => RegionBaseFields(x, home)));
			w.Write((byte)1); w.Write(c_Success);
			return true;
		}

		[Handles(1266365085)] // BaseRemoveIsRespawned () -> int: the player has seen where its base respawned
		bool BaseRemoveIsRespawned(Session s, R r, W w)
		{
			Base home = m_Bases[s.Player.MainBase];
			RegionOf(home).IsRespawned = false;
			Push(s.Player, BaseRecord(home, x => RegionBaseFields(x, home)));
			return Result(w, c_Success);
		}
		#endregion

		#region Searches and the defence boost
		/// <summary>A region search's range (negative: the widest; 0: the attack distance) and direction filter around the own base.</summary>
		static bool InSearch(uint home, uint position, int range, ERegionObjectCheckDirection direction)
		{
			int r = range < 0 ? c_SearchRangeMax : range == 0 ? (MDMain.Instance.Combat.MaxAttackDistanceRegion > 0 ? MDMain.Instance.Combat.MaxAttackDistanceRegion : c_SearchRangeMax) : Math.Min(range, c_SearchRangeMax);
			int dx = X(position) - X(home), dy = Y(position) - Y(home);
			return dx * dx + dy * dy <= r * r && (direction == ERegionObjectCheckDirection.Any || direction == ERegionObjectCheckDirection.East && dx > 0
				|| direction == ERegionObjectCheckDirection.West && dx < 0 || direction == ERegionObjectCheckDirection.North && dy > 0 || direction == ERegionObjectCheckDirection.South && dy < 0);
		}

		/// <summary>FindNpcOnRegionResult: the cells (x &lt;&lt; 16 | y) found, nearest first, as many as asked (0: all).</summary>
		static bool Found(W w, uint home, IEnumerable<uint> cells, int amount)
		{
			var found = cells.OrderBy(c => Distance(c, home)).Take(amount > 0 ? amount : int.MaxValue).ToList();
			w.Write((byte)1); w.Write(c_Success);
			w.ArrayHead(found.Count);
			found.ForEach(c => w.Write((int)c));
			return true;
		}

		[Handles(4060017839)] // PlayerFindNpcOnRegion (range, amount, EAvmRegionObjectType flags, min and max level, min resource and its type, conquerable, direction)
		bool PlayerFindNpcOnRegion(Session s, R r, W w)
		{
			int range = r.Int(), amount = r.Int();
			var types = (EAvmRegionObjectType)r.Int();
			int minLevel = r.Int(), maxLevel = r.Int(), minResource = r.Int();
			var resource = (EResourceType)r.Byte();
			r.Bool();
			var direction = (ERegionObjectCheckDirection)r.Byte();
			MasterData();
			Player me = s.Player;
			uint home = m_Bases[me.MainBase].Position;
			Func<EAvmRegionObjectType, int, uint, bool> match = (type, level, position) => (types & type) != 0 && level >= minLevel && level <= maxLevel && InSearch(home, position, range, direction);
			// a camp's loot: Grind, its level's worth (as CalculateLootableResources)
			var cells = m_NPCBases.Values.Where(c => (c.PersonalPlayerId == 0 || c.PersonalPlayerId == me.Id) && match(s_CampTypes[(ENPCBaseType)c.Type].Item2, c.Level, c.Position)
					&& (minResource <= 0 || resource == EResourceType.GrindResource && 100L * c.Level >= minResource)).Select(c => c.Position)
				.Concat(m_Pois.Where(p => match(EAvmRegionObjectType.POI, p.Level, p.Position)).Select(p => p.Position))
				.Concat(m_Bases.Values.Where(b => match(b.PlayerId == me.Id ? EAvmRegionObjectType.OwnBase : EAvmRegionObjectType.OtherBase, HqLevel(b), b.Position)).Select(b => b.Position));
			return Found(w, home, cells, amount);
		}

		[Handles(4529177)] // PlayerFindSupportableObjectOnRegion (range, amount, ERegionSearchOwner flags, ERegionSearchObjectType flags, min base level, direction)
		bool PlayerFindSupportableObjectOnRegion(Session s, R r, W w)
		{
			int range = r.Int(), amount = r.Int();
			var owners = (ERegionSearchOwner)r.Byte();
			var types = (ERegionSearchObjectType)r.Byte();
			int minLevel = r.Int();
			var direction = (ERegionObjectCheckDirection)r.Byte();
			MasterData();
			Player me = s.Player;
			uint home = m_Bases[me.MainBase].Position;
			Func<Base, ERegionSearchOwner> owner = b => b.PlayerId == me.Id ? ERegionSearchOwner.OwnPlayer
				: me.AllianceId != 0 && m_Players[b.PlayerId].AllianceId == me.AllianceId ? ERegionSearchOwner.Alliance : ERegionSearchOwner.OtherAlliance;
			var cells = m_Bases.Values.Where(b => (types & ERegionSearchObjectType.Base) != 0 && (owners & owner(b)) != 0 && HqLevel(b) >= minLevel).Select(b => b.Position)
				.Concat(m_NPCBases.Values.Where(c => (owners & ERegionSearchOwner.NPC) != 0 && (c.Type == (byte)ENPCBaseType.Outpost && (types & ERegionSearchObjectType.Outpost) != 0
					|| c.Type == (byte)ENPCBaseType.Fort && (types & ERegionSearchObjectType.Fort) != 0)).Select(c => c.Position));
			return Found(w, home, cells.Where(c => InSearch(home, c, range, direction)), amount);
		}

		[Handles(3640077649)] // CalcDefenseBoost (int x, int y) -> CommandResultWithDouble: the boost the own base has on the cell, the cell's field level
		bool CalcDefenseBoost(Session s, R r, W w)
		{
			int x = r.Int(), y = r.Int();
			Base home = m_Bases[s.Player.MainBase];
			w.Write((byte)1); w.Write(DefenseBoost(home, x, y)); w.Write((double)FieldLevel(home, x, y));
			return true;
		}

		/// <summary>
		/// The boost of a base on a cell (MDDefenseBoostValues): the share of the fields within RangeMax that its player's
		/// side (the player, or its alliance) holds picks the segment's value.
		/// </summary>
		double DefenseBoost(Base home, int x, int y)
		{
			MDDefenseBoostValues v = MD.Globals.DefenseBoostValues;
			Player me = m_Players[home.PlayerId];
			long side = me.AllianceId != 0 ? 2L << 60 | me.AllianceId : 1L << 60 | me.Id;
			int range = (int)v.RangeMax, all = 0, own = 0;
			for (int dx = -range; dx <= range; dx++)
				for (int dy = -range; dy <= range; dy++)
					if (dx * dx + dy * dy <= v.RangeMax * v.RangeMax)
					{
						all++;
						if (Owner(x + dx, y + dy) == side)
							own++;
					}
			double percent = 100.0 * own / all;
			double[] limits = { v.OwnedFieldsLimitPercent1, v.OwnedFieldsLimitPercent2, v.OwnedFieldsLimitPercent3, v.OwnedFieldsLimitPercent4, v.OwnedFieldsLimitPercent5 };
			double[] values = { v.SegmentBaseValuePercent1, v.SegmentBaseValuePercent2, v.SegmentBaseValuePercent3, v.SegmentBaseValuePercent4, v.SegmentBaseValuePercent5, v.SegmentBaseValuePercent6 };
			return values[limits.Count(l => percent >= l)];
		}

		/// <summary>The highest level of the other bases, camps and POIs within the boost range of the cell.</summary>
		int FieldLevel(Base home, int x, int y)
		{
			uint cell = (uint)x << 16 | (uint)y;
			double range = MD.Globals.DefenseBoostValues.RangeMax;
			return m_Bases.Values.Where(b => b != home && Distance(b.Position, cell) <= range).Select(b => (int)HqLevel(b))
				.Concat(m_NPCBases.Values.Where(c => c.PersonalPlayerId == 0 && Distance(c.Position, cell) <= range).Select(c => (int)c.Level))
				.Concat(m_Pois.Where(p => Distance(p.Position, cell) <= range).Select(p => (int)p.Level)).DefaultIfEmpty(0).Max();
		}
		#endregion

		#region Super weapons
		long JoinPenaltyStep(Player p)
		{
			return p.AllianceJoinStep + Steps(MD.Globals.AllianceNewMemberSuperWeaponBlockDurationMinutes * 60.0);
		}

		[Handles(2991358594)] // AllianceGetSuperWeaponInfo (long allianceId, byte poiType) -> AllianceGetSuperWeaponInfoResult
		bool AllianceGetSuperWeaponInfo(Session s, R r, W w)
		{
			long id = r.Long();
			var type = (EPointOfInterestType)r.Byte();
			ProduceCharges(Step);
			List<byte> levels = Held(id, type);
			byte level = levels.DefaultIfEmpty().Max();
			w.Write((byte)1); w.Write(m_Alliances.ContainsKey(id) ? c_Success : c_InvalidAllianceId);
			w.Write(level); w.Write(level); w.Write(Math.Max(0, ProductionMinutes(type, levels)));
			w.Write(ProductionEnd(id, type)); w.Write(s.Player.AllianceId == id ? JoinPenaltyStep(s.Player) : 0L);
			return true;
		}

		[Handles(422324422)] // SuperWeaponUse (byte poiType, int x, int y) -> int: fires a charge at the cell
		bool SuperWeaponUse(Session s, R r, W w)
		{
			byte type = r.Byte();
			int x = r.Int(), y = r.Int();
			Player me = s.Player;
			RegionPlayer rp = RegionOf(me);
			MDSuperWeaponNuke nuke = MD.Nuke;
			uint home = m_Bases[me.MainBase].Position, target = (uint)x << 16 | (uint)y;
			if (!rp.Charges.TryGetValue(type, out byte level) || nuke == null || MD.PointOfInterestTypes.GetByKey((EPointOfInterestType)type)?.SuperWeaponType != ESuperWeaponType.Nuke)
				return Result(w, c_InvalidArguments);
			if (!InMap(x, y))
				return Result(w, c_InvalidPosition);
			if (Distance(home, target) > nuke.NukeAttackRange)
				return Result(w, c_OutOfRange);
			rp.Charges.Remove(type);
			m_Nukes.Add(new Nuke { Id = m_NextId++, PlayerId = me.Id, Step = Step, Target = target, Cell = FreeCell(target, null, 0), Type = type, Level = level });
			PushPlayer(me, p => ChargeFields(p, rp));
			PushMaps();
			return Result(w, c_Success);
		}

		/// <summary>The region's clock: charges produced, nukes landing and their craters going, item camps and ruins despawning.</summary>
		void RegionTick(long step)
		{
			bool map = ProduceCharges(step);
			MDSuperWeaponNuke md = MD.Nuke;
			foreach (Nuke n in m_Nukes.Where(n => n.ImpactStep < 0 && step >= n.Step + Steps(md.NukePrepareDurationSeconds)).ToList())
			{
				Impact(n, step);
				map = true;
			}
			map |= m_Nukes.RemoveAll(n => n.ImpactStep >= 0 && step >= n.ImpactStep + Steps(md.NukeCraterDurationMinutes * 60.0)) > 0;
			map |= m_Ruins.RemoveAll(x => step >= x.Step + Steps(x.Type == (byte)ERuinType.RuinPlayerBase ? MD.Globals.RuinPlayerBaseDespawnSeconds
				: x.Type == (byte)ERuinType.RuinOutpost ? MD.Globals.RuinOutpostDespawnSeconds : x.Type == (byte)ERuinType.RuinFort ? MD.Globals.RuinFortDespawnSeconds : MD.Globals.RuinNPCCampDespawnSeconds)) > 0;
			MDNPCBaseTypeData itemCamps = MD.NPCBaseData.TypeData.GetByKey(ENPCBaseType.ItemCamp);
			foreach (NPCBase camp in m_NPCBases.Values.Where(c => c.PersonalPlayerId != 0 && itemCamps != null && step >= c.SpawnStep + Steps(itemCamps.CampDespawnSeconds)).ToList())
			{
				m_NPCBases.Remove(camp.Id);
				RegionOf(m_Players[camp.PersonalPlayerId]).SpecialCamps.Remove(camp.Id);
				PushPlayer(m_Players[camp.PersonalPlayerId], x => { x.Write(c_SpecialCampsRemoved); x.Write(camp.Id); });
			}
			if (map)
				PushMaps();
		}

		/// <summary>
		/// Each alliance produces a charge of the super weapon of each POI type it holds; a charge done goes to the
		/// members past their join penalty that hold none of the type. Returns whether an alliance's production changed.
		/// </summary>
		bool ProduceCharges(long step)
		{
			var changed = new HashSet<Alliance>();
			foreach (Alliance a in m_Alliances.Values)
				foreach (var type in m_Pois.Where(p => MD.PointOfInterestTypes.GetByKey(p.Type)?.SuperWeaponType > ESuperWeaponType.None && PoiAlliance(p) == a.Id).Select(p => p.Type).Distinct())
				{
					var key = Tuple.Create(a.Id, (byte)type);
					int minutes = ProductionMinutes(type, Held(a.Id, type));
					bool running = m_Production.TryGetValue(key, out long end);
					if (minutes < 0 || running && step < end)
						continue;
					if (running)
						foreach (Player p in a.Members.Keys.Select(id => m_Players[id]).Where(p => JoinPenaltyStep(p) <= end && !RegionOf(p).Charges.ContainsKey((byte)type)))
						{
							RegionPlayer rp = RegionOf(p);
							rp.Charges[(byte)type] = Held(a.Id, type).Max();
							PushPlayer(p, x => ChargeFields(x, rp));
							AddMessage(ReportChannel(p), p.Id, string.Join(",", (int)EMessageLinkType.SuperWeaponCharged, (byte)type, rp.Charges[(byte)type]), c_LinkMessage);
						}
					m_Production[key] = step + Steps(minutes * 60.0);
					changed.Add(a);
				}
			foreach (var key in m_Production.Keys.Where(k => !m_Alliances.ContainsKey(k.Item1) || Held(k.Item1, (EPointOfInterestType)k.Item2).Count == 0).ToList())
			{
				m_Production.Remove(key);
				if (m_Alliances.TryGetValue(key.Item1, out Alliance a))
					changed.Add(a);
			}
			foreach (Alliance a in changed)
				PushMembers(a, AllianceRecord(a, x => SuperWeaponFields(x, a)));
			return changed.Count > 0;
		}

		/// <summary>The nuke's impact at a distance: ImpactAtRadiusOne up to one cell, falling to ImpactAtRadiusMax at the impact radius.</summary>
		static double ImpactAt(MDSuperWeaponNuke md, double d)
		{
			return d <= 1 ? md.ImpactAtRadiusOne : md.ImpactAtRadiusOne + (md.ImpactAtRadiusMax - md.ImpactAtRadiusOne) * (d - 1) / Math.Max(md.ImpactRadius - 1, 1);
		}

		/// <summary>
		/// A nuke lands: each base within its impact radius loses of the grind and speedups its owner holds (a tenth,
		/// the lootable share, times the impact at its distance); the units of the camps and outposts hit lose the
		/// impact times their damage factor of their hitpoints, and one left with none is a ruin (its report the
		/// launcher's). The launcher gets the impact report, each player hit a hit report.
		/// </summary>
		void Impact(Nuke n, long step)
		{
			MDSuperWeaponNuke md = MD.Nuke;
			n.ImpactStep = step;
			Player launcher = m_Players[n.PlayerId];
			var own = new short[3];                         // bases of the launcher's side, allied, enemy
			foreach (Base b in m_Bases.Values.Where(b => Distance(b.Position, n.Target) <= md.ImpactRadius).ToList())
			{
				double impact = md.DamageFactorBase * ImpactAt(md, Distance(b.Position, n.Target));
				Player hit = m_Players[b.PlayerId];
				long grind = (long)(hit.Resources["Grind"].Value(step) / 10 * impact), speedup = (long)(hit.Resources["Speedup"].Value(step) / 10 * impact);
				Pay(hit, "Grind", grind);
				Pay(hit, "Speedup", speedup);
				Push(hit, PlayerResources(hit, "Grind", "Speedup"));
				int side = hit == launcher || launcher.AllianceId != 0 && hit.AllianceId == launcher.AllianceId ? 0
					: launcher.AllianceId != 0 && Social(m_Alliances[launcher.AllianceId]).Relations.TryGetValue(hit.AllianceId, out byte relation) && relation == 1 ? 1 : 2;   // EAllianceRelation.Allied
				own[side]++;
				var hitReport = NukeReportHead(n, launcher);
				hitReport.Write(hit.Id); hitReport.Write((byte)HqLevel(b)); OptString(hitReport, hit.Name);
				hitReport.Write(true); hitReport.Write((short)0); hitReport.Write((short)0); hitReport.Write(grind); hitReport.Write(speedup);
				PostNukeReport(hit, n, launcher, EReportType.NukeHit, hitReport.ToArray(), hit.Name);
			}
			var near = m_NPCBases.Values.Where(c => c.PersonalPlayerId == 0 && Distance(c.Position, n.Target) <= md.ImpactRadius).ToList();
			foreach (NPCBase camp in near)
				foreach (NPCUnit u in camp.Units)
					u.HitpointRatio = Math.Max(0, u.HitpointRatio - ImpactAt(md, Distance(camp.Position, n.Target)) * (camp.Type == (byte)ENPCBaseType.Outpost ? md.DamageFactorOutpost : md.DamageFactorCamp));
			short outposts = (short)near.Count(c => c.Type == (byte)ENPCBaseType.Outpost);
			var report = NukeReportHead(n, launcher);
			foreach (short count in new short[] { own[0], own[2], own[1], 0, 0, 0, (short)(near.Count - outposts), outposts, 0, 0, 0 })
				report.Write(count);
			string guid = PostNukeReport(launcher, n, launcher, EReportType.NukeImpact, report.ToArray(), "");
			foreach (NPCBase camp in near.Where(c => c.Units.All(u => u.HitpointRatio <= 0)))
			{
				m_NPCBases.Remove(camp.Id);
				m_Ruins.Add(new Ruin { Id = m_NextId++, Position = camp.Position, Type = (byte)s_CampTypes[(ENPCBaseType)camp.Type].Item4, Level = camp.Level,
					ReportGuid = guid, ReportType = (byte)EReportType.NukeImpact, Step = step });
			}
		}

		/// <summary>SimReportDataNukeImpact's and SimReportDataNukeHit's head: version 1, time, cell, level, type, the launcher and its alliance.</summary>
		W NukeReportHead(Nuke n, Player launcher)
		{
			var w = new W();
			w.Write((byte)1); w.Write(DateTime.UtcNow.ToBinary()); w.Write((int)n.Target); w.Write(n.Level); w.Write(n.Type);
			w.Write(launcher.Id); w.Write((byte)HqLevel(m_Bases[launcher.MainBase])); OptString(w, launcher.Name);
			w.Write(launcher.AllianceId); OptString(w, AllianceName(launcher.Id));
			return w;
		}

		/// <summary>The report, answered by GetReport, and its link (SuperWeaponReport) in the player's report channel.</summary>
		string PostNukeReport(Player p, Nuke n, Player launcher, EReportType type, byte[] report, string target)
		{
			Guid guid = Guid.NewGuid();
			m_Reports[guid] = report;
			m_NukeLinks[guid] = string.Join(",", (int)EMessageLinkType.SuperWeaponReport, guid, (byte)type, DateTime.UtcNow.ToBinary(), n.Level, n.Type,
				HqLevel(m_Bases[launcher.MainBase]), launcher.Name, target);
			AddMessage(ReportChannel(p), p.Id, m_NukeLinks[guid], c_LinkMessage);
			return guid.ToString();
		}

		[Handles(3461828050)] // CreateLinkMessageSuperWeaponReport (long channelId, Guid report, int type) -> int: the report's link in the channel
		bool CreateLinkMessageSuperWeaponReport(Session s, R r, W w)
		{
			long channel = r.Long();
			byte[] id = r.Bytes();
			if (id == null || id.Length != 16 || !m_NukeLinks.TryGetValue(new Guid(id), out string link))
				return Result(w, c_InvalidReportGuid);
			return Result(w, PostLink(s.Player, channel, link) ? c_Success : c_InvalidArguments);
		}

		/// <summary>GetRegionTargetInfo of a nuke: its launcher and the launcher's alliance, no loot.</summary>
		bool NukeTargetInfo(W w, long id)
		{
			Nuke n = m_Nukes.FirstOrDefault(x => x.Id == id);
			if (n == null)
				return false;
			Player p = m_Players[n.PlayerId];
			w.Write((byte)1); w.Write(c_Success);
			w.Write((byte)1); w.Write(c_Success); w.ArrayHead(0); w.ArrayHead(0);
			w.Write(p.Id); w.Write(p.AllianceId); w.Str(p.Name); w.Str(AllianceName(p.Id));
			w.Write(0L); w.Write((byte)0); w.Write(n.Level); w.Write((byte)0);       // boosts and support (four shorts), support sent, levels
			w.Str(null); w.Write(0L); w.Write(0); w.Write((int)n.Target); w.Write(false); w.Write(-1L);
			return true;
		}
		#endregion
	}
}
