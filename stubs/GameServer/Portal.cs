// Stand-in for the game's servers: the portal's calls on the accounts this server holds (Server/Portal
// in the client's config): the shard list of the accounts' games (with the player's name and level the
// options' games tab reads) and account linking (a temporary code made for one device's account, which a
// second device then links its own identity to).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace GameServer
{
	public partial class Game
	{
		const int c_CodeSeconds = 120;                     // ConnectDevicesWindow counts the code down from 2 minutes
		const string c_CodeLetters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

		class LinkCode
		{
			public long AccountId;
			public DateTime Expires;
		}

		readonly Dictionary<string, LinkCode> m_LinkCodes = new Dictionary<string, LinkCode>();
		readonly Random m_CodeRandom = new Random();

		/// <summary>The portal's reply to a path (null: not a portal call).</summary>
		public string Portal(string path, string body)
		{
			lock (m_Lock)
			{
				string[] parts = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
				if (path.Contains("/tempcode/"))
					return TempCode(body);
				if (path.Contains("/linkaccounts/") && parts.Length >= 2)
					return LinkAccounts(Uri.UnescapeDataString(parts[parts.Length - 2]), Uri.UnescapeDataString(parts[parts.Length - 1]));
				if (path.IndexOf("/prestart/", StringComparison.OrdinalIgnoreCase) >= 0 && parts.Length >= 3)
					return Prestart(parts[parts.Length - 3], Uri.UnescapeDataString(parts.Last()));
				if (path.Contains("/shards/"))
					return WorldBrowser();
				if (path.Contains("shards/"))
					return Shards(Uri.UnescapeDataString(parts.Last()));
				return null;
			}
		}

		/// <summary>The games of each account of the tokens (";"-separated): one on each shard it plays, with the account's player there as the portal's meta.</summary>
		string Shards(string tokens)
		{
			var shards = new List<string>();
			foreach ((Account a, long shard, Player p) in tokens.Split(';').Select(AccountByToken).Where(a => a != null).Distinct().SelectMany(Games))
			{
				string meta = null;
				if (p != null)
					meta = JsonSerializer.Serialize(new Dictionary<string, object> { { "name", p.Name }, { "level", (int)HqLevel(m_Bases[p.MainBase]) } });
				shards.Add(JsonSerializer.Serialize(new Dictionary<string, object>
				{
					{ "accountId", a.Id }, { "shardId", shard }, { "shard_uri", ShardUri }, { "shard_asset_version", AssetVersion },
					{ "last_seen", DateTime.UtcNow.ToString("o") }, { "shard_mode", 0 }, { "shard_maintenance", null }, { "shard_hidden", false },
					{ "shard_online", true }, { "shard_binary_version", BinaryVersion },
					{ "shard_meta", JsonSerializer.Serialize(new Dictionary<string, object> { { "name", ShardName(shard) } }) }, { "meta", meta },
				}));
			}
			return "{\"qa_entitled\":" + QaEntitled + ",\"cert_entitled\":false,\"shards\":[" + string.Join(",", shards) + "]}";
		}

		/// <summary>A code for the account of the identity in the body ({"identity":{"provider","token"}}), valid for two minutes.</summary>
		string TempCode(string body)
		{
			JsonElement identity = JsonDocument.Parse(body).RootElement.GetProperty("identity");
			Account a = Identify(identity.GetProperty("provider").GetString() + ":" + identity.GetProperty("token").GetString());
			if (a == null)
				return null;
			string code;
			do
				code = new string(Enumerable.Range(0, 6).Select(_ => c_CodeLetters[m_CodeRandom.Next(c_CodeLetters.Length)]).ToArray());
			while (m_LinkCodes.ContainsKey(code));
			m_LinkCodes[code] = new LinkCode { AccountId = a.Id, Expires = DateTime.UtcNow.AddSeconds(c_CodeSeconds) };
			SaveLinkCodes();
			return JsonSerializer.Serialize(new Dictionary<string, object> { { "id", a.Id }, { "auth_token", code } });
		}

		/// <summary>The account a link code stands for while the code is valid (the "tempcode" identity of the accounts call).</summary>
		public Account AccountOfCode(string code)
		{
			lock (m_Lock)
			{
				LoadLinkCodes();
				if (code == null || !m_LinkCodes.TryGetValue(code.Trim().ToUpperInvariant(), out LinkCode link) || link.Expires < DateTime.UtcNow)
					return null;
				return m_Accounts.TryGetValue(link.AccountId, out Account a) ? a : null;
			}
		}

		/// <summary>The link codes file beside the accounts file: the codes live on when the server is restarted within their two minutes.</summary>
		string LinkCodesFile { get { return m_AccountsFile == null ? null : Path.Combine(Path.GetDirectoryName(Path.GetFullPath(m_AccountsFile)), "gameserver-linkcodes.txt"); } }

		void SaveLinkCodes()
		{
			if (LinkCodesFile != null)
				File.WriteAllLines(LinkCodesFile, m_LinkCodes.Select(c => string.Join("\t", c.Key, c.Value.AccountId, c.Value.Expires.Ticks)));
		}

		void LoadLinkCodes()
		{
			if (m_LinkCodes.Count > 0 || LinkCodesFile == null || !File.Exists(LinkCodesFile))
				return;
			foreach (string[] line in File.ReadAllLines(LinkCodesFile).Select(l => l.Split('\t')))
				m_LinkCodes[line[0]] = new LinkCode { AccountId = long.Parse(line[1]), Expires = new DateTime(long.Parse(line[2]), DateTimeKind.Utc) };
		}

		/// <summary>Links the device account of the first token to the account of the second: the device plays that account's game from now
		/// (an account without a game yet, e.g. a Google account linked first, takes the device's game).</summary>
		string LinkAccounts(string deviceToken, string otherToken)
		{
			Account device = AccountByToken(deviceToken), other = AccountByToken(otherToken);
			if (device == null || other == null || other.PlayerId == 0 && device.PlayerId == 0)
				return null;
			if (other.PlayerId == 0)
				other.PlayerId = device.PlayerId;
			device.PlayerId = other.PlayerId;
			foreach (string code in m_LinkCodes.Where(c => c.Value.AccountId == other.Id).Select(c => c.Key).ToList())
				m_LinkCodes.Remove(code);
			SaveAccounts();
			SaveLinkCodes();
			return "{}";
		}
	}
}
