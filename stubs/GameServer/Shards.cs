// Stand-in for the game's servers: the shards (game worlds) this one stand-in serves on its one port,
// "Local" and "Local 2". The portal lists every shard for the world browsers (StartNewGameWindow,
// TransferBaseWindow) and, for the options' games tab, the games an account has on them; the portal's
// prestart of a shard makes that shard the account's game, and PlayerServerMove takes the session's
// player with its base to another shard. The client's config names one game server (Server/Game), so the
// account's game decides what its next login plays: its player on that shard (ServerInfo names the
// shard), or none yet, and the client starts a new player there with the intro story. The shards share the
// stand-in's one world (region map, rankings, alliances).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace GameServer
{
	public partial class Game
	{
		static readonly string[] s_ShardNames = { "Local", "Local 2" };   // shard ids 1, 2, ...
		const int c_AllianceLeaderMayNotLeave = 22, c_AttackerBusy = 47, c_DefenderBusy = 48;

		/// <summary>A shard's name (null: not a shard of this stand-in).</summary>
		static string ShardName(long shard)
		{
			return shard >= ServerId && shard < ServerId + s_ShardNames.Length ? s_ShardNames[shard - ServerId] : null;
		}

		/// <summary>Where every shard is served: this stand-in's game socket.</summary>
		string ShardUri { get { return "ws://127.0.0.1:" + m_Server.Port + "/"; } }

		/// <summary>The portal's entitlement of this stand-in's accounts: QA accounts where the server allows cheats.</summary>
		static string QaEntitled { get { return AllowCheats ? "true" : "false"; } }

		/// <summary>The shard a session plays: its player's, before the player is created its account's.</summary>
		static long SessionShard(Session s)
		{
			return s.Player != null ? s.Player.Shard : s.Account != null ? s.Account.Shard : ServerId;
		}

		/// <summary>The account's player on a shard (null: no game there).</summary>
		Player PlayerOn(Account a, long shard)
		{
			return m_Players.Values.FirstOrDefault(p => (p.AccountId == a.Id || p.Id == a.PlayerId) && p.Shard == shard);
		}

		/// <summary>The account's games: its player on each shard, and its game not started yet (no player) on the shard it plays.</summary>
		IEnumerable<(Account, long, Player)> Games(Account a)
		{
			var games = m_Players.Values.Where(p => p.AccountId == a.Id || p.Id == a.PlayerId).Select(p => (a, p.Shard, p)).ToList();
			if (a.PlayerId == 0)
				games.Add((a, a.Shard, null));
			return games.OrderBy(g => g.Item2);
		}

		/// <summary>The accounts file's lines of an account: its games on other shards first, the game it plays last (the loader keeps the last line's).</summary>
		IEnumerable<string> AccountLines(Account a)
		{
			foreach (Player p in m_Players.Values.Where(p => p.AccountId == a.Id && p.Id != a.PlayerId))
				yield return string.Join("\t", a.Identity, a.Id, p.Id, p.Name, p.Shard);
			yield return string.Join("\t", a.Identity, a.Id, a.PlayerId, a.PlayerId == 0 ? "" : m_Players[a.PlayerId].Name, a.Shard);
		}

		/// <summary>The world browser's list (/2/shards): every shard, open to new players, in the accounts' language and country (the identity stand-in's).</summary>
		string WorldBrowser()
		{
			var shards = Enumerable.Range(0, s_ShardNames.Length).Select(i => JsonSerializer.Serialize(new Dictionary<string, object>
			{
				{ "shardId", ServerId + i }, { "shard_uri", ShardUri }, { "region", "US" }, { "language", "en-US" }, { "mode", 0 }, { "maintenance", null },
				{ "hidden", false }, { "online", true }, { "binary_version", BinaryVersion },
				{ "meta", JsonSerializer.Serialize(new Dictionary<string, object> { { "name", s_ShardNames[i] }, { "mode", 0 } }) },
			}));
			return "{\"qa_entitled\":" + QaEntitled + ",\"cert_entitled\":false,\"shards\":[" + string.Join(",", shards) + "]}";
		}

		/// <summary>The portal's prestart of the token's account on a shard: the account plays its game there from now (its player there, or a new one).</summary>
		string Prestart(string shardId, string token)
		{
			Account a = AccountByToken(token);
			if (a == null || !long.TryParse(shardId, out long shard) || ShardName(shard) == null)
				return null;
			a.Shard = shard;
			a.PlayerId = PlayerOn(a, shard)?.Id ?? 0;
			SaveAccounts();
			return JsonSerializer.Serialize(new Dictionary<string, object> { { "accountId", a.Id }, { "shardId", shard } });
		}

		/// <summary>PlayerServerMove (long targetWorldId) -> int: the player moves to the shard with its base, and the account plays it there; a refused move leaves the account on the player's shard.</summary>
		[Handles(3956200310)]
		bool PlayerServerMove(Session s, R r, W w)
		{
			Player me = s.Player;
			int result = MoveToShard(me, r.Long());
			s.Account.Shard = me.Shard;
			s.Account.PlayerId = me.Id;
			SaveAccounts();
			return Result(w, result);
		}

		int MoveToShard(Player me, long shard)
		{
			if (ShardName(shard) == null || shard == me.Shard)
				return c_InvalidArguments;
			if (IsUnderAttack(me.MainBase))
				return c_DefenderBusy;
			if (m_Attacks.Values.Any(a => a.AttackerPlayerId == me.Id && a.State != c_Ended))
				return c_AttackerBusy;
			// the alliance's last leader stays while it has other members (TransferBaseWindow asks the same)
			Alliance alliance = OwnAlliance(me);
			if (alliance != null && alliance.Members[me.Id] == c_AllianceLeader && alliance.Members.Count > 1 && alliance.Members.Values.Count(role => role == c_AllianceLeader) == 1)
				return c_AllianceLeaderMayNotLeave;
			if (!PayPremium(me, MD.Globals.ServerMoveCostPremium, MD.Globals.ServerMoveCostPremium))
				return c_InsufficientPremiumCurrency;
			if (alliance != null)
				RemoveMember(alliance, me);
			// the account's game there gives way (TransferBaseWindow's overwrite)
			foreach (Player old in m_Players.Values.Where(p => p.AccountId == me.AccountId && p.Shard == shard).ToList())
			{
				if (OwnAlliance(old) is Alliance oldAlliance)
					RemoveMember(oldAlliance, old);
				foreach (Channel c in m_Channels.Values.Where(c => c.Participants.Contains(old.Id)))
					c.Participants.Remove(old.Id);
				m_Bases.Remove(old.MainBase);
				m_Players.Remove(old.Id);
				m_Progress.Remove(old.Id);
			}
			me.Shard = shard;
			PushUser(me);
			PushMaps();
			return c_Success;
		}
	}
}
