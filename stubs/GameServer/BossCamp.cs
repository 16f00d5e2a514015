// Stand-in for the game's servers: the players' boss camps. The player of a user's account gets one, an NPC base
// of the boss camp type (ENPCBaseType.BossCamp) with the level and loot item of the master data's first boss
// (MDMain.BossData), on the first free cell MDCombat.BossCampSpawnDistance or more cells west of its base; the
// player holds it as its special camp (Player.SpecialCamps, ECampType.BossCamp), which the region view draws and
// points to with its distance marker. An attack that destroys the camp's headquarters loots the item (the report's
// SimCombatResult.IdMDItemLoot, one more in the player's items) and leaves the camp a ruin (ECampType.RuinBossCamp).
using System.Collections.Generic;
using System.Linq;
using GameStaticData;
using SimulationShared.Combat;

namespace GameServer
{
	public partial class Game
	{
		const byte c_NPCBossCamp = 6, c_CampBoss = 19, c_CampRuinBoss = 20;   // ENPCBaseType.BossCamp, ECampType.BossCamp, ECampType.RuinBossCamp
		// Each player's boss camp: player id, NPC base id.
		readonly Dictionary<long, long> m_BossCamps = new Dictionary<long, long>();

		void SpawnBossCamp(Player me, Base home)
		{
			MDBossTableData boss = MD.BossData.OrderBy(b => b.SequenceNumber).FirstOrDefault();
			if (boss == null)
				return;
			uint position = home.Position - ((uint)MD.Combat.BossCampSpawnDistance << 16);
			while (m_Bases.Values.Any(b => b.Position == position) || m_NPCBases.Values.Any(c => c.Position == position))
				position -= 1u << 16;
			NPCBase camp = NewCamp(position, c_NPCBossCamp, (byte)boss.Level);
			camp.IdMDItemLoot = (short)boss.LootItem.ReferenceId;
			m_BossCamps[me.Id] = camp.Id;
		}

		/// <summary>The player's boss camp as its special camp: alive, or a ruin once its headquarters is destroyed.</summary>
		void BossCampFields(W w, Player me)
		{
			if (!m_BossCamps.TryGetValue(me.Id, out long id))
				return;
			NPCBase camp = m_NPCBases[id];
			w.T("SpecialCamps"); w.Write(camp.Id);
			w.F("Id", camp.Id);
			w.F("Position", camp.Position);
			w.F("Level", camp.Level);
			w.F("Type", camp.Units.Any(u => u.MDUnitId == c_UnitHeadquarters && u.HitpointRatio <= 0) ? c_CampRuinBoss : c_CampBoss);
			w.F("IdMDItem", camp.IdMDItemLoot);
			w.End();
		}

		/// <summary>The item an attack loots: a boss camp's, when the attack destroyed its headquarters.</summary>
		short BossLoot(Attack a, CombatSimulation sim)
		{
			return m_NPCBases.TryGetValue(a.DefenderBaseId, out NPCBase camp) && camp.Type == c_NPCBossCamp
				&& sim.CombatResult == CombatSimulation.ECombatResult.HQDestroyed ? camp.IdMDItemLoot : (short)0;
		}

		/// <summary>After an attack that looted a boss camp: the item is the attacker's, and its camp a ruin.</summary>
		void BossCampDefeated(Player attacker, Attack a, CombatSimulation sim)
		{
			short loot = BossLoot(a, sim);
			if (loot <= 0)
				return;
			Dictionary<int, int> items = Progress(attacker).Items;
			items[loot] = (items.TryGetValue(loot, out int held) ? held : 0) + 1;
			Push(attacker, PlayerRecord(attacker, w => { ItemRecord(w, loot, items[loot]); BossCampFields(w, attacker); }));
		}
	}
}
