using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Frontend.Data;
using GameStateServer;
using GameStaticData;
using SimulationShared.Combat;
using System.Reflection;
using Magma.Math.Base;
using Xunit;
using Connection = Game.Tests.GameServerTests.Connection;

namespace Game.Tests
{
	public class WorldTests
	{
		const int c_PlayerBase = 1, c_NPCBase = 2;       // CombatSetup.ETargetType

		// The region map tracker serves the sector around the player as the client's RegionMapSector
		// decodes it: the own base, the second player's base and the NPC camp.
		[Fact]
		public void RegionMapShowsTheThreeBases()
		{
			using (var c = Player("Mapper"))
			{
				var map = Region(c);
				Assert.Equal(new[] { "Mapper", "Rival" }, map.Where(e => e.Item1 == RegionMapSector.ElementType.Base).Select(e => e.Item3).OrderBy(n => n));
				Assert.Single(map, e => e.Item1 == RegionMapSector.ElementType.NPCCamp);
			}
		}

		// The world serves the bases it holds, refuses one it doesn't, and an attack on the own base.
		[Fact]
		public void UnknownBaseAndOwnBaseAreRefused()
		{
			using (var c = Player("Scout"))
			{
				var map = Region(c);
				Assert.Equal(0, c.Call(a => c.Master.BeginBaseEnsureUnitData(Id(map, RegionMapSector.ElementType.NPCCamp), c_NPCBase, a, null), c.Master.EndBaseEnsureUnitData));
				Assert.NotEqual(0, c.Call(a => c.Master.BeginBaseEnsureUnitData(0, c_NPCBase, a, null), c.Master.EndBaseEnsureUnitData));
				long own = Id(map, RegionMapSector.ElementType.Base, "Scout");
				Assert.NotEqual(0, StartCombat(c, own, own, c_PlayerBase).CommandResult);
			}
		}

		// An attack on the second player's base plays to its end in the simulation; the report id
		// it answers opens the report (GetReport), which holds the combat's setup for the replay.
		[Fact]
		public void AttackEndsWithAReportThatGetReportAnswers()
		{
			using (var c = Player("Attacker"))
			{
				var map = Region(c);
				long rival = Id(map, RegionMapSector.ElementType.Base, "Rival");
				StartCombatResult start = StartCombat(c, Id(map, RegionMapSector.ElementType.Base, "Attacker"), rival, c_PlayerBase);
				Assert.Equal(0, start.CommandResult);
				CombatSetup setup = CombatSetup.Deserialize(start.CombatSetup);
				Assert.Equal(rival, setup.DefenderBaseId);

				CombatEndResult end = null;
				c.Master.BeginFinishCombat(setup.CombatIdDb, new byte[0], 0, a => end = c.Master.EndFinishCombat(a), null);
				c.Pump(() => end != null);
				Assert.Equal(0, end.CommandResult);
				byte[] report = null;
				c.Master.BeginGetReport(new Guid(end.ReportGuid), a => report = c.Master.EndGetReport(a), null);
				c.Pump(() => report != null);
				Assert.NotEmpty(report);
				Assert.NotEqual(0, StartCombat(c, 0, 0, c_PlayerBase).CommandResult);
			}
		}

		// The attacker's played-out unit, sent by UpdateCombat before the retreat, costs its command points
		// (CombatSimulation spends them; the points and their storage stay that much below full, which the
		// points production offers to buy back) and is in the report GetReport answers, so the report
		// window offers its replay (CombatReport.ReplayAvailable).
		[Fact]
		public void RetreatedAttackReportHoldsThePlayoutForTheReplay()
		{
			using (var c = Player("Replayer"))
			{
				var map = Region(c);
				double full = c.Last("CommandPointResourceAmount");
				CombatSetup setup = CombatSetup.Deserialize(StartCombat(c, Id(map, RegionMapSector.ElementType.Base, "Replayer"), Id(map, RegionMapSector.ElementType.Base, "Rival"), c_PlayerBase).CombatSetup);
				var playout = new CombatUnitPlayout { PlayerId = setup.AttackerPlayerId, Step = 5, SlotId = setup.AttackerSlots[0].SlotId, PositionX = 6 * MDMain.Instance.Combat.GridResolution, PositionY = setup.GridHeight - MDMain.Instance.Combat.GridResolution };
				Assert.Equal(0, c.Call(a => c.Master.BeginUpdateCombat(setup.CombatIdDb, CombatUserInteraction.Serialize(new List<CombatUserInteraction> { playout }), 10, a, null), c.Master.EndUpdateCombat));
				CombatEndResult end = null;
				c.Master.BeginRetreatFromCombat(setup.CombatIdDb, new byte[0], a => end = c.Master.EndRetreatFromCombat(a), null);
				c.Pump(() => end != null);
				Assert.Equal(full - setup.AttackerSlots[0].MDUnit.CommandPointCost, c.Last("CommandPointResourceAmount"));
				Assert.Equal(full - setup.AttackerSlots[0].MDUnit.CommandPointCost, c.Last("CommandPointResourceStorage"));
				byte[] report = null;
				c.Master.BeginGetReport(new Guid(end.ReportGuid), a => report = c.Master.EndGetReport(a), null);
				c.Pump(() => report != null);
				CombatReport replay = CombatReport.Parse(report);
				Assert.True(replay.ReplayAvailable);
				Assert.Equal(4, replay.FirstAttackerInteractionStep);
			}
		}

		// A ground item used in an attack: the client checks its drop with the unit type of the item's
		// CombatUnitPlacement effect (PlayOutConsumableItem.UpdateUnitType; without one no drop is valid and
		// no UseItem is sent), and UpdateCombat's CombatItemUse takes it from the stack the next attack lists.
		[Fact]
		public void GroundItemUsedInAnAttackIsTakenFromTheStack()
		{
			using (var c = Player("Bomber"))
			{
				var map = Region(c);
				long own = Id(map, RegionMapSector.ElementType.Base, "Bomber"), rival = Id(map, RegionMapSector.ElementType.Base, "Rival");
				CombatSetup setup = CombatSetup.Deserialize(StartCombat(c, own, rival, c_PlayerBase).CombatSetup);
				MDItem item = MDMain.Instance.Items.First(i => i.Target == EItemTarget.BaseGround && setup.Items.ContainsKey((short)i.Id));
				var use = new CombatItemUse { PlayerId = setup.AttackerPlayerId, Step = 5, IdMDItem = (short)item.Id, PositionX = 6 * MDMain.Instance.Combat.GridResolution, PositionY = setup.GridHeight - MDMain.Instance.Combat.GridResolution };
				EUnitType unit = item.Effects.OfType<MDItemEffectCombatUnitPlacement>().First().UnitType;
				Assert.True(new CombatSimulation(setup, null).SceneManager.CanPlaceUnit(use.PositionX, use.PositionY, (int)unit, false));

				Assert.Equal(0, c.Call(a => c.Master.BeginUpdateCombat(setup.CombatIdDb, CombatUserInteraction.Serialize(new List<CombatUserInteraction> { use }), 10, a, null), c.Master.EndUpdateCombat));
				CombatEndResult end = null;
				c.Master.BeginRetreatFromCombat(setup.CombatIdDb, new byte[0], a => end = c.Master.EndRetreatFromCombat(a), null);
				c.Pump(() => end != null);
				Assert.Equal(setup.Items[use.IdMDItem] - 1, CombatSetup.Deserialize(StartCombat(c, own, rival, c_PlayerBase).CombatSetup).Items[use.IdMDItem]);
			}
		}

		// An attack whose infantry against structures destroys the NPC camp's headquarters completes the tutorial
		// achievement TutDefeatFirstNPC (NpcDestroyed), the one after which the client asks for its push token.
		[Fact]
		public void DestroyingTheCampCompletesTutDefeatFirstNPC()
		{
			using (var c = Player("Camper"))
			{
				var map = Region(c);
				CombatSetup setup = CombatSetup.Deserialize(StartCombat(c, Id(map, RegionMapSector.ElementType.Base, "Camper"), Id(map, RegionMapSector.ElementType.NPCCamp), c_NPCBase).CombatSetup);
				int grid = MDMain.Instance.Combat.GridResolution, slot = setup.AttackerSlots.First(s => s.MDUnit.Id == EUnitType.OFFInfVsStr).SlotId;
				var playout = new CombatUnitPlayout { PlayerId = setup.AttackerPlayerId, Step = 5, SlotId = slot, PositionX = 9 * grid, PositionY = 14 * grid };
				Assert.Equal(0, c.Call(a => c.Master.BeginUpdateCombat(setup.CombatIdDb, CombatUserInteraction.Serialize(new List<CombatUserInteraction> { playout }), 10, a, null), c.Master.EndUpdateCombat));
				CombatEndResult end = null;
				c.Master.BeginFinishCombat(setup.CombatIdDb, new byte[0], 0, a => end = c.Master.EndFinishCombat(a), null);
				c.Pump(() => end != null);
				byte[] id = BitConverter.GetBytes((int)EAchievement.TutDefeatFirstNPC);
				byte[] completed = SocialTests.Key(0xC913A506u, id, BitConverter.GetBytes(0x54DE2225u), id, BitConverter.GetBytes(0x6252FDFFu), new byte[] { (byte)SimulationShared.EAchievementState.Completed });
				c.Pump(() => c.Updates.Any(u => SocialTests.Contains(u, completed)));
				Assert.Contains(c.Updates, u => SocialTests.Contains(u, completed));
			}
		}

		// Support goes only to an alliance member's base: refused before joining the second
		// player's alliance, after it the sender shows in the base's supporter list and is rewarded
		// for a combat there; scrapping all (-1) takes back every unit the sender has there.
		[Fact]
		public void SupportSentToAnAllianceMemberShowsInTheSupporterList()
		{
			using (var c = Player("Helper"))
			{
				var map = Region(c);
				long rival = Id(map, RegionMapSector.ElementType.Base, "Rival"), own = Id(map, RegionMapSector.ElementType.Base, "Helper");
				int[] units = { (int)EUnitType.DEFInfVsInfMobile };
				Assert.NotEqual(0, SupportSend(c, own, rival, units));

				RegiontargetInfoResult info = null;
				c.Master.BeginGetRegionTargetInfo(rival, c_PlayerBase, a => info = c.Master.EndGetRegionTargetInfo(a), null);
				c.Pump(() => info != null);
				Assert.Equal(0, c.Call(a => c.Master.BeginAllianceJoin(info.OwnerAllianceId, a, null), c.Master.EndAllianceJoin));
				Assert.Equal(0, SupportSend(c, own, rival, units));

				SupportersResult supporters = null;
				c.Master.BeginSupportGetSupporters(rival, c_PlayerBase, a => supporters = c.Master.EndSupportGetSupporters(a), null);
				c.Pump(() => supporters != null);
				Assert.Contains(supporters.Supporters, s => s.PlayerName == "Helper");

				// a combat on the supported base leaves a reward that SupportRewardCollect pays once
				Assert.NotEqual(0, c.Call(a => c.Master.BeginSupportRewardCollect(-1, a, null), c.Master.EndSupportRewardCollect));
				using (var raider = Player("Raider", c.Server))
				{
					CombatSetup setup = CombatSetup.Deserialize(StartCombat(raider, Id(Region(raider), RegionMapSector.ElementType.Base, "Raider"), rival, c_PlayerBase).CombatSetup);
					CombatEndResult end = null;
					raider.Master.BeginFinishCombat(setup.CombatIdDb, new byte[0], 0, a => end = raider.Master.EndFinishCombat(a), null);
					raider.Pump(() => end != null);
				}
				Assert.Equal(0, c.Call(a => c.Master.BeginSupportRewardCollect(-1, a, null), c.Master.EndSupportRewardCollect));
				Assert.NotEqual(0, c.Call(a => c.Master.BeginSupportRewardCollect(-1, a, null), c.Master.EndSupportRewardCollect));

				Assert.Equal(0, SupportSend(c, own, rival, units));
				SupportInfoResult scrapped = null;
				c.Master.BeginSupportScrap(rival, c_PlayerBase, -1, a => scrapped = c.Master.EndSupportScrap(a), null);
				c.Pump(() => scrapped != null);
				Assert.Equal(0, scrapped.CommandResult);
				Assert.Empty(scrapped.MySupportUnits);
			}
		}

		// A base moves to a free cell inside the world map (the region map shows it there), the way's
		// speedups paid (in premium up to the limit sent, as a new player holds none); a cell
		// outside the map or one another base holds is refused. A move past the threshold distance
		// starts the cooldown it announces (MoveCoolDownEndStep), which refuses the next such move.
		[Fact]
		public void BaseMovesOnlyToAFreeCellInsideTheMap()
		{
			using (var c = Player("Mover"))
			{
				Assert.NotEqual(0, c.Call(a => c.Master.BeginBaseMove(128, 100, 0, a, null), c.Master.EndBaseMove));
				Assert.NotEqual(0, c.Call(a => c.Master.BeginBaseMove(100, 100, 0, a, null), c.Master.EndBaseMove));
				Assert.Equal(0, c.Call(a => c.Master.BeginBaseMove(110, 105, 100, a, null), c.Master.EndBaseMove));
				var sector = Region(c);
				Assert.Contains(sector, e => e.Item3 == "Mover" && e.Item4 == (110u << 16 | 105u));
				Assert.True(c.LastLong("MoveCoolDownEndStep") > 0);
				Assert.Equal(73, c.Call(a => c.Master.BeginBaseMove(102, 105, 0, a, null), c.Master.EndBaseMove));
			}
		}

		// A new player's base is protected for the master data's duration: the region target info
		// shows its end, and an attack on it is refused (NewbieProtection).
		[Fact]
		public void NewPlayersBaseIsProtected()
		{
			using (var d = Player("Newbie"))
			using (var c = Player("Prowler", d.Server))
			{
				var map = Region(c);
				long newbie = Id(map, RegionMapSector.ElementType.Base, "Newbie");
				RegiontargetInfoResult info = null;
				c.Master.BeginGetRegionTargetInfo(newbie, c_PlayerBase, a => info = c.Master.EndGetRegionTargetInfo(a), null);
				c.Pump(() => info != null);
				Assert.True(info.ProtectionEndStep > 0);
				Assert.Equal(51, StartCombat(c, 0, newbie, c_PlayerBase).CommandResult);
			}
		}

		// Ten infantry against structures destroy the headquarters of the player's boss camp (its
		// special camp); the won attack's report loots the camp's item, which the client's boss
		// unlock window shows.
		[Fact]
		public void WonAttackOnTheBossCampLootsItsItem()
		{
			using (var c = Player("Hunter"))
			{
				CombatSetup setup = CombatSetup.Deserialize(StartCombat(c, 0, c.LastLong("SpecialCamps"), c_NPCBase).CombatSetup);
				Assert.Equal(6, setup.NpcBaseType);
				int grid = MDMain.Instance.Combat.GridResolution;
				var slot = setup.AttackerSlots.First(s => s.MDUnit.Id == EUnitType.OFFInfVsStr);
				var playouts = Enumerable.Range(0, 10).Select(i => (CombatUserInteraction)new CombatUnitPlayout { PlayerId = setup.AttackerPlayerId, Step = 5 + 10 * i,
					SlotId = slot.SlotId, PositionX = (6 + i) * grid, PositionY = setup.GridHeight - grid }).ToList();
				Assert.Equal(0, c.Call(a => c.Master.BeginUpdateCombat(setup.CombatIdDb, CombatUserInteraction.Serialize(playouts), 100, a, null), c.Master.EndUpdateCombat));
				CombatEndResult end = null;
				c.Master.BeginFinishCombat(setup.CombatIdDb, new byte[0], 0, a => end = c.Master.EndFinishCombat(a), null);
				c.Pump(() => end != null);
				byte[] report = null;
				c.Master.BeginGetReport(new Guid(end.ReportGuid), a => report = c.Master.EndGetReport(a), null);
				c.Pump(() => report != null);
				Assert.Equal(c.MD.BossData.First().LootItem.ReferenceId, CombatReport.Parse(report).SimCombatResult.IdMDItemLoot);
			}
		}

		// The defender spectates a running attack on its base (the attacker's setup and state); a
		// combat that has ended is refused, not answered as a success without a combat state.
		[Fact]
		public void DefenderSpectatesTheRunningAttackOnly()
		{
			using (var d = new Connection())
			using (var c = Player("Raider", d.Server))
			{
				d.MD.Base.ProtectionDurationSeconds = 0;      // a defender the master data gives no protection
				Assert.Equal(0, d.CreatePlayer("Defender"));
				var map = Region(c);
				StartCombatResult start = StartCombat(c, Id(map, RegionMapSector.ElementType.Base, "Raider"), Id(map, RegionMapSector.ElementType.Base, "Defender"), c_PlayerBase);
				long combat = CombatSetup.Deserialize(start.CombatSetup).CombatIdDb;
				SpectateCombatResult watch = Spectate(d, combat);
				Assert.Equal(0, watch.CommandResult);
				Assert.Equal(combat, CombatSetup.Deserialize(watch.CombatState.CombatSetup).CombatIdDb);

				CombatEndResult end = null;
				c.Master.BeginRetreatFromCombat(combat, new byte[0], a => end = c.Master.EndRetreatFromCombat(a), null);
				c.Pump(() => end != null);
				watch = Spectate(d, combat);
				Assert.NotEqual(0, watch.CommandResult);
				Assert.Null(watch.CombatState);
			}
		}

		// The POI in a player's territory becomes its alliance's when it makes one: the overview lists it,
		// the gain/loss info names the alliance, and the alliance produces the POI type's super weapon.
		[Fact]
		public void AllianceHoldsThePOIInItsTerritory()
		{
			using (var c = Player("Holder"))
			{
				Assert.Null(Call(c, a => c.Master.BeginPlayerGetPoiGainLossInfo(2, a, null), c.Master.EndPlayerGetPoiGainLossInfo).PoiAllianceName);
				Assert.Equal(0, c.Call(a => c.Master.BeginAllianceCreate("Holders", "", false, a, null), c.Master.EndAllianceCreate));
				PlayerGetPoiGainLossInfoResult info = Call(c, a => c.Master.BeginPlayerGetPoiGainLossInfo(2, a, null), c.Master.EndPlayerGetPoiGainLossInfo);
				Assert.Equal("Holders", info.PoiAllianceName);
				Assert.Contains(Call(c, a => c.Master.BeginAllianceGetPOIOverview(info.PoiAllianceId, a, null), c.Master.EndAllianceGetPOIOverview).POIs, p => p.MDPOIId == 2);
				AllianceGetSuperWeaponInfoResult weapon = Call(c, a => c.Master.BeginAllianceGetSuperWeaponInfo(info.PoiAllianceId, info.PoiType, a, null), c.Master.EndAllianceGetSuperWeaponInfo);
				Assert.Equal(info.PoiLevel, weapon.CurrentChargeLevel);
				Assert.True(weapon.CurrentChargeProductionStep > 0);
			}
		}

		// A recon scan finds item camps on free cells around the own base; another free scan before the
		// normal scan's delay is over is not free, and with no premium allowed it is refused.
		[Fact]
		public void ScanFindsItemCampsAroundTheBase()
		{
			using (var c = Player("Scanner"))
			{
				ScanItemCampsResult scan = Call(c, a => c.Master.BeginPlayerScanItemCamps((byte)EScanSetting.Normal, 0, a, null), c.Master.EndPlayerScanItemCamps);
				Assert.Equal(0, scan.CommandResult);
				Assert.Equal(2, scan.NewCampIds.Length);
				Assert.Equal(0, c.Call(a => c.Master.BeginBaseEnsureUnitData(scan.NewCampIds[0], c_NPCBase, a, null), c.Master.EndBaseEnsureUnitData));
				Assert.Equal(29, Call(c, a => c.Master.BeginPlayerScanItemCamps((byte)EScanSetting.Normal, 0, a, null), c.Master.EndPlayerScanItemCamps).CommandResult);
			}
		}

		// The guide's search finds the camp whose loot holds the resource asked for, not one asked for more.
		[Fact]
		public void GuideSearchFindsTheCampWithLoot()
		{
			using (var c = Player("Guided"))
			{
				uint camp = Region(c).First(e => e.Item1 == RegionMapSector.ElementType.NPCCamp).Item4;
				Func<int, int[]> find = loot => Call(c, a => c.Master.BeginPlayerFindNpcOnRegion(-1, 1, (int)EAvmRegionObjectType.CampGrind, 0, 1, loot, (byte)EResourceType.GrindResource, false, 0, a, null), c.Master.EndPlayerFindNpcOnRegion).FoundNPCs;
				Assert.Equal(new[] { (int)camp }, find(1));
				Assert.Empty(find(1000));
			}
		}

		// A cell next to the own territory has a defence boost (MDDefenseBoostValues), a cell far off none.
		[Fact]
		public void DefenseBoostComesFromTheOwnFieldsAround()
		{
			using (var c = Player("Mover"))
			{
				Assert.True(Call(c, a => c.Master.BeginCalcDefenseBoost(104, 96, a, null), c.Master.EndCalcDefenseBoost).fResult1 > 0);
				Assert.Equal(0, Call(c, a => c.Master.BeginCalcDefenseBoost(40, 40, a, null), c.Master.EndCalcDefenseBoost).fResult1);
			}
		}

		// The alliance's nuke, charged a production time (one minute) after the alliance took the POI, fired at the
		// outpost flies on the free cell nearest it (the outpost keeps its own cell of the region block) and uses the
		// charge (a second shot is refused); landing after its prepare time it destroys the outpost, which leaves a ruin.
		[Fact]
		public void NukeDestroysTheOutpostItIsFiredAt()
		{
			using (var c = Player("Launcher"))
			{
				Assert.Equal(0, c.Call(a => c.Master.BeginAllianceCreate("Launchers", "", false, a, null), c.Master.EndAllianceCreate));
				Later(c, 61);
				uint outpost = Region(c).First(e => e.Item1 == RegionMapSector.ElementType.Outpost).Item4;
				Func<int> fire = () => c.Call(a => c.Master.BeginSuperWeaponUse((byte)EPointOfInterestType.Nuke, (int)(outpost >> 16), (int)(outpost & 0xffff), a, null), c.Master.EndSuperWeaponUse);
				Assert.Equal(0, fire());
				var map = Region(c);
				Assert.Contains(map, e => e.Item1 == RegionMapSector.ElementType.Outpost && e.Item4 == outpost);
				Assert.Contains(map, e => e.Item1 == RegionMapSector.ElementType.SuperWeapon && e.Item4 != outpost);
				Assert.NotEqual(0, fire());
				Later(c, 61);
				Assert.Contains(Region(c), e => e.Item1 == RegionMapSector.ElementType.Ruin && e.Item4 == outpost);
			}
		}

		// VisSuperWeaponNukeSide looks up the impact marker of its cell by type: a support reward marker on that
		// cell is not one (it came back as a null entry, so a second impact marker was made).
		[Fact]
		public void NukeImpactMarkerLookupSkipsTheSupportRewardMarkerOfItsCell()
		{
			var cell = new SyraLin.Math.IntVector2(100, 100);
			var manager = new Frontend.View.Region.MarkerManager(null);
			var markers = (List<Frontend.View.Region.Markers.Marker>)typeof(Frontend.View.Region.MarkerManager).GetField("m_Marker", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);
			foreach (var (type, kind) in new[] { (typeof(Frontend.View.Region.Markers.SupportRewardMarker), Frontend.View.Region.Markers.EMarkerType.SupportReward), (typeof(Frontend.View.Region.Markers.SuperWeaponNukeImpactMarker), Frontend.View.Region.Markers.EMarkerType.SuperWeaponNukeImpact) })
			{
				var marker = (Frontend.View.Region.Markers.Marker)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
				typeof(Frontend.View.Region.Markers.Marker).GetField("<Type>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(marker, kind);
				typeof(Frontend.View.Region.Markers.Marker).GetField("m_PositionGrid", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(marker, cell);
				markers.Add(marker);
			}
			Assert.NotNull(Assert.Single(manager.GetMarkerAtGirdPositionByType<Frontend.View.Region.Markers.SuperWeaponNukeImpactMarker>(cell, Frontend.View.Region.Markers.EMarkerType.SuperWeaponNukeImpact)));
		}

		// A base whose headquarters is destroyed (twenty units against structures) leaves a ruin, its report the
		// combat's, and respawns on another cell.
		[Fact]
		public void DestroyedBaseLeavesARuinAndRespawns()
		{
			using (var d = new Connection())
			using (var c = Player("Raider", d.Server))
			{
				d.MD.Base.ProtectionDurationSeconds = 0;      // a victim the master data gives no protection
				Assert.Equal(0, d.CreatePlayer("Victim"));
				var map = Region(c);
				uint home = map.First(e => e.Item3 == "Victim").Item4;
				CombatSetup setup = CombatSetup.Deserialize(StartCombat(c, Id(map, RegionMapSector.ElementType.Base, "Raider"), Id(map, RegionMapSector.ElementType.Base, "Victim"), c_PlayerBase).CombatSetup);
				int grid = MDMain.Instance.Combat.GridResolution, slot = setup.AttackerSlots.First(x => x.MDUnit.Id == EUnitType.OFFInfVsStr).SlotId;
				var playouts = Enumerable.Range(0, 20).Select(i => (CombatUserInteraction)new CombatUnitPlayout { PlayerId = setup.AttackerPlayerId, Step = 5 + 10 * i, SlotId = slot, PositionX = (6 + 3 * (i % 4)) * grid, PositionY = setup.GridHeight - grid }).ToList();
				Assert.Equal(0, c.Call(a => c.Master.BeginUpdateCombat(setup.CombatIdDb, CombatUserInteraction.Serialize(playouts), 200, a, null), c.Master.EndUpdateCombat));
				CombatEndResult end = Call(c, a => c.Master.BeginFinishCombat(setup.CombatIdDb, new byte[0], 0, a, null), c.Master.EndFinishCombat);
				map = Region(d);
				Assert.DoesNotContain(map, e => e.Item1 == RegionMapSector.ElementType.Base && e.Item4 == home);
				long ruin = map.First(e => e.Item1 == RegionMapSector.ElementType.Ruin && e.Item4 == home).Item2;
				Assert.Equal(end.ReportGuid, Call(d, a => d.Master.BeginGetRuinTargetInfo(ruin, a, null), d.Master.EndGetRuinTargetInfo).ReportGuid);
			}
		}

		/// <summary>The data provider of a non-file Server/Data, its retry wait shortened.</summary>
		sealed class QuickRetryStorage : SyraLin.Storage.HTTPStorageProvider
		{
			public QuickRetryStorage(string host) : base(host) { m_RetryDelay = 10; }
		}

		// A data server that answers every request with an error: the download is tried again a few
		// times, then its requester gets null data, as for a missing file.
		[Fact]
		public void DataDownloadGivesUpOnAPersistentServerError()
		{
			var server = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			server.Start();
			int requests = 0;
			new System.Threading.Thread(() => {
				try {
					while (true)
						using (var client = server.AcceptTcpClient())
						using (var stream = client.GetStream())
						using (var reader = new StreamReader(stream))
						{
							while (!string.IsNullOrEmpty(reader.ReadLine())) { }
							System.Threading.Interlocked.Increment(ref requests);
							byte[] answer = System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 500 Internal Server Error\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
							stream.Write(answer, 0, answer.Length);
						}
				} catch (System.Net.Sockets.SocketException) { } catch (InvalidOperationException) { }   // stopped, also between two accepts
			}) { IsBackground = true }.Start();
			try {
				using (var answered = new System.Threading.ManualResetEventSlim())
				{
					byte[] data = new byte[0];
					new QuickRetryStorage("http://127.0.0.1:" + ((System.Net.IPEndPoint)server.LocalEndpoint).Port + "/").LoadData("Binary/MasterData.bin", (path, d) => { data = d; answered.Set(); });
					Assert.True(answered.Wait(10000), "the requester hears back");
					Assert.Null(data);
					Assert.Equal(5, requests);
				}
			} finally {
				server.Stop();
			}
		}

		// A pak that fails to load is deleted only when it is a whole downloaded file that is broken
		// (the next update fetches it again); a file another stream holds, or a broken range of a
		// bundle, stays on disk.
		[Fact]
		public void PakFileIsDeletedOnlyWhenAWholeFileIsBroken()
		{
			string path = Path.GetTempFileName();
			File.WriteAllBytes(path, Enumerable.Repeat((byte)0xFF, 32).ToArray());   // header offset -1
			using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
				Assert.ThrowsAny<IOException>(() => new SyraLin.Storage.PAKStorageProvider().AddPak(path, 0, 0, true));
			Assert.True(File.Exists(path), "a file that could not be opened stays");
			Assert.Throws<InvalidDataException>(() => new SyraLin.Storage.PAKStorageProvider().AddPak(path, 0, 16, true));
			Assert.True(File.Exists(path), "the bundle of a broken range stays");
			Assert.Throws<InvalidDataException>(() => new SyraLin.Storage.PAKStorageProvider().AddPak(path, 0, 0, true));
			Assert.False(File.Exists(path), "a broken whole file is removed");
		}

		/// <summary>A 128 x 128 world of land at terrain layer 25 whose cells 16..23 on both axes (sector (2, 2)) are land cover 14.</summary>
		sealed class BlockMap : Frontend.View.TerrainGeneratorNew.ITerrainAccess
		{
			public uint GetData(int x, int y) { return 25u | (x >= 16 && x < 24 && y >= 16 && y < 24 ? 14u << 11 : 0u); }
			public byte GetExtendedData(int x, int y) { return 0; }
			public int GetWidth() { return 128; }
			public int GetHeight() { return 128; }
		}

		/// <summary>The region view's terrain generator (grid 5, 3, 5) over <see cref="BlockMap"/>, without a device.</summary>
		static Frontend.View.TerrainGeneratorNew Generator()
		{
			var view = (Frontend.View.RegionView)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(Frontend.View.RegionView));
			view.GridResolution = new SyraLin.Math.Vector3(5f, 3f, 5f);
			var generator = (Frontend.View.TerrainGeneratorNew)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(Frontend.View.TerrainGeneratorNew));
			typeof(Frontend.View.TerrainGeneratorNew).GetField("m_View", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(generator, view);
			typeof(Frontend.View.TerrainGeneratorNew).GetField("m_Access", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(generator, new BlockMap());
			generator.m_GroundTypeTranslate = new byte[16];
			generator.HeightStep = 1f;
			return generator;
		}

		// A sector's land cover factors count its own 64 cells (the block is all land cover 14), and its placeholders
		// follow the widest ring of land cover 14 around a cell: the block's middle is a city, its edge a town.
		[Fact]
		public void SectorGeometryReadsTheSectorsOwnCells()
		{
			Type type = typeof(Frontend.View.TerrainGeneratorNew).GetNestedType("Instance", BindingFlags.NonPublic);
			object sector = Activator.CreateInstance(type);
			Func<string, object[], object> call = (name, args) => type.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(sector, args);
			call("Init", new object[] { Generator(), 2, 2 });
			Assert.Equal(1f, ((float[])call("CalculateLandCoverFactor", null))[14], 3);
			var placeholders = (ERegionPlaceholderType[])call("CalculatePlaceholders", null);
			Assert.Equal(ERegionPlaceholderType.City, placeholders[4 * 8 + 4]);
			Assert.Equal(ERegionPlaceholderType.Town, placeholders[2 * 8 + 0]);
		}

		// The region's decal system takes its node volume from the terrain: the whole map, 128 cells of 5 on X and Z;
		// a decal's vertices each hold ten words (position, texture coordinates and range, colour), then its instance data.
		[Fact]
		public void TerrainGivesTheDecalSystemItsBoxAndGeometry()
		{
			SyraLin.Terrain.ITerrainSystem terrain = Generator();
			Assert.Equal(new SyraLin.Math.Vector3(640f, 1000f, 640f), terrain.GetBoundingBox().Max);
			terrain.GenerateDecal(new SyraLin.Math.Vector2(50f, 50f), new SyraLin.Math.Vector2(60f, 50f), new SyraLin.Math.Vector2(50f, 60f), new SyraLin.Math.Vector2(60f, 60f),
				new SyraLin.Math.Vector4(0f, 0f, 1f, 1f), 0xFF0000FFu, new uint[] { 0x12345678u }, 1, out byte[] vertices, out ushort[] indices);
			for (int v = 0; v < vertices.Length / 44; v++)
			{
				Assert.Equal(0xFF0000FFu, BitConverter.ToUInt32(vertices, v * 44 + 36));
				Assert.Equal(0x12345678u, BitConverter.ToUInt32(vertices, v * 44 + 40));
			}
		}

		/// <summary>The game clock's tick now and <paramref name="seconds"/> later (its zero step that much earlier).</summary>
		static void Later(Connection c, double seconds)
		{
			c.Server.Game.Tick();
			FieldInfo zero = typeof(GameServer.Game).GetField("m_ZeroStepTime", BindingFlags.NonPublic | BindingFlags.Instance);
			zero.SetValue(c.Server.Game, ((DateTime)zero.GetValue(c.Server.Game)).AddSeconds(-seconds));
			c.Server.Game.Tick();
		}

		static T Call<T>(Connection c, Action<AsyncCallback> begin, Func<IAsyncResult, T> end) where T : class
		{
			T result = null;
			begin(a => result = end(a));
			c.Pump(() => result != null);
			return result;
		}

		static SpectateCombatResult Spectate(Connection c, long combat)
		{
			SpectateCombatResult result = null;
			c.Master.BeginSpectateCombat(combat, a => result = c.Master.EndSpectateCombat(a), null);
			c.Pump(() => result != null);
			return result;
		}

		static Connection Player(string name, GameServer.Server server = null)
		{
			var c = new Connection(server);
			Assert.Equal(0, c.CreatePlayer(name));
			c.Pump(() => c.Connected.Count == 2);
			return c;
		}

		/// <summary>The region sector of the start bases (cells 96..111, 96..111; dropped and tracked anew, so sent again), decoded by the client's RegionMapSector: type, id, name, cell.</summary>
		static List<Tuple<RegionMapSector.ElementType, long, string, uint>> Region(Connection c)
		{
			byte[] data = null;
			c.Master.OnRegionMapUpdate += d => data = d;
			c.Call(a => c.Master.BeginBatchRegionMapTracker(new uint[] { 6 << 16 | 6, 0x80000000 | 6 << 16 | 6 }, a, null), a => c.Master.EndBatchRegionMapTracker(a).Length);
			c.Pump(() => data != null);
			var sector = new RegionMapSector();
			using (var ms = new MemoryStream(data, 2, data.Length - 2))
			{
				var reader = new BitReader(ms);
				Assert.Equal(6, reader.ReadLSB(8));
				Assert.Equal(6, reader.ReadLSB(8));
				Assert.True(reader.ReadBit());
				typeof(RegionMapSector).GetMethod("DecodeFullBlock", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(sector, new object[] { new RegionMap(), 96, 96, reader });
			}
			var result = new List<Tuple<RegionMapSector.ElementType, long, string, uint>>();
			for (int i = 0; i < 256; i++)
			{
				var type = sector.GetElement(i % 16, i / 16, out long id, out string name, out uint state, out long second, out long step);
				if (type != RegionMapSector.ElementType.None)
					result.Add(Tuple.Create(type, id, name, (uint)(96 + i % 16) << 16 | (uint)(96 + i / 16)));
			}
			return result;
		}

		static long Id(List<Tuple<RegionMapSector.ElementType, long, string, uint>> map, RegionMapSector.ElementType type, string name = null)
		{
			return map.First(e => e.Item1 == type && (name == null || e.Item3 == name)).Item2;
		}

		static StartCombatResult StartCombat(Connection c, long from, long target, int type)
		{
			StartCombatResult result = null;
			c.Master.BeginStartCombat(from, target, type, 100, a => result = c.Master.EndStartCombat(a), null);
			c.Pump(() => result != null);
			return result;
		}

		static int SupportSend(Connection c, long from, long target, int[] units)
		{
			SupportInfoResult result = null;
			c.Master.BeginSupportSend(from, target, c_PlayerBase, units, 100, a => result = c.Master.EndSupportSend(a), null);
			c.Pump(() => result != null);
			return result.CommandResult;
		}
	}
}
