// Stand-in for the game's servers: the guided counter-attack. A guided achievement's step asks for it on
// entering (MDGuidedAchievementStep.EActionOnEnterStep TriggerGuidedCounterAttack1..3, AchievementStep):
// TriggerGuidedCounterAttack has another player (of the player's shard first) attack the player's base, the
// stand-in playing the attacker's units as it plays the second player's incoming attack (Combat.cs); the
// attack's end counts for the player's counter-attack achievements (MDAchievementConditionCounterAttackAmount).
using System.Collections.Generic;
using System.Linq;
using GameStaticData;

namespace GameServer
{
	public partial class Game
	{
		static readonly MDGuidedAchievementStep.EActionOnEnterStep[] s_CounterAttackSteps = { MDGuidedAchievementStep.EActionOnEnterStep.TriggerGuidedCounterAttack1,
			MDGuidedAchievementStep.EActionOnEnterStep.TriggerGuidedCounterAttack2, MDGuidedAchievementStep.EActionOnEnterStep.TriggerGuidedCounterAttack3 };

		readonly HashSet<long> m_CounterAttacks = new HashSet<long>();                       // running counter-attacks (attack ids)
		readonly Dictionary<long, int> m_CounterAttacksEnded = new Dictionary<long, int>();   // player id: counter-attacks ended on its base

		[Handles(3436957058)] // TriggerGuidedCounterAttack (int achievementId) -> int
		bool TriggerGuidedCounterAttack(Session s, R r, W w)
		{
			Player me = s.Player;
			int id = r.Int();
			MDGuidedAchievement guide = MD.GuidedAchievements.GetByKey((EAchievement)id);
			if (guide == null || !guide.CompletionSteps.Any(step => s_CounterAttackSteps.Contains(step.ActionOnEnterStep)))
				return Result(w, c_InvalidAchievementId);
			if (!Progress(me).Achievements.TryGetValue(id, out PlayerAchievement achievement) || achievement.State != c_AvmRunning)
				return Result(w, c_InvalidAchievementState);
			// a guide started again finds its counter-attack running
			if (m_Attacks.Values.Any(a => m_CounterAttacks.Contains(a.Id) && a.DefenderBaseId == me.MainBase && a.State != c_Ended))
				return Result(w, c_Success);
			if (IsUnderAttack(me.MainBase))
				return Result(w, c_DefenderBusy);
			// the attacker: another player, of the player's shard and outside its alliance first (the shards share the one world map)
			Player attacker = m_Players.Values.Where(p => p != me).OrderBy(p => p.Shard != me.Shard).ThenBy(p => me.AllianceId != 0 && p.AllianceId == me.AllianceId).FirstOrDefault();
			if (attacker == null)
				return Result(w, c_Fail);
			m_CounterAttacks.Add(BeginAttack(attacker, me.MainBase, c_PlayerBase, true).Id);
			StartCombatTimer();
			return Result(w, c_Success);
		}

		/// <summary>An ended counter-attack counts for its defender's achievements.</summary>
		void CounterAttackEnded(Attack a)
		{
			if (!m_CounterAttacks.Remove(a.Id) || !m_Players.TryGetValue(a.DefenderPlayerId, out Player p))
				return;
			m_CounterAttacksEnded[p.Id] = CounterAttacksEnded(p) + 1;
			PushAchievements(p, Progress(p));
		}

		int CounterAttacksEnded(Player p)
		{
			return m_CounterAttacksEnded.TryGetValue(p.Id, out int n) ? n : 0;
		}
	}
}
