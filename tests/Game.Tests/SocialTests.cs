using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using GameStateServer;
using Newtonsoft.Json.Linq;
using SimulationShared;
using Xunit;
using Connection = Game.Tests.GameServerTests.Connection;

namespace Game.Tests
{
	// The progress and social jobs through the client's own RPC classes and result parsers, against the
	// server stand-in.
	public class SocialTests
	{
		// The rankings window's model asks for a page and for the row of a player: every player the
		// server holds is ranked.
		[Fact]
		public void PlayerRankingsRankEveryPlayerHeld()
		{
			using (var a = new Connection())
			using (var b = new Connection(a.Server))
			{
				a.CreatePlayer("Alice");
				b.CreatePlayer("Bob");
				b.Pump(() => b.Connected.Count == 2);

				PlayerRankingResult page = Call(a, cb => a.Master.BeginGetPlayerRankings((int)EPlayerRankingType.PlayerName, 0, 0, 20, cb), a.Master.EndGetPlayerRankings);
				PlayerRankingResult bob = Call(a, cb => a.Master.BeginGetPlayerRankings((int)EPlayerRankingType.PlayerName, b.Connected[1], 0, 1, cb), a.Master.EndGetPlayerRankings);

				Assert.Equal(page.TotalCount, page.Rankings.Length);
				Assert.Equal(page.Rankings.Select(e => e.PlayerName).OrderBy(n => n, StringComparer.Ordinal), page.Rankings.Select(e => e.PlayerName));
				Assert.Equal(new[] { "Alice", "Bob" }, page.Rankings.Select(e => e.PlayerName).Where(n => n == "Alice" || n == "Bob"));
				Assert.Equal("Bob", page.Rankings[bob.FirstIndex].PlayerName);
			}
		}

		// Joining follows the alliance's join setting: invite only refuses the join until a member
		// invites; the alliance record then pushed to the members holds the new member.
		[Fact]
		public void AllianceJoinFollowsItsJoinSetting()
		{
			using (var a = new Connection())
			using (var b = new Connection(a.Server))
			{
				long wolves = Wolves(a, b, 0);

				int refused = Call(b, cb => b.Master.BeginAllianceJoin(wolves, cb), b.Master.EndAllianceJoin);
				Assert.Equal(0, Call(a, cb => a.Master.BeginAllianceInvite(b.Connected[1], cb), a.Master.EndAllianceInvite));
				int seen = a.Updates.Count;
				int joined = Call(b, cb => b.Master.BeginAllianceJoin(wolves, cb), b.Master.EndAllianceJoin);
				a.Pump(() => a.Updates.Count > seen);

				Assert.Equal((int)ESimulationErrorCode.AllianceJoinConditionNotMet, refused);
				Assert.Equal(0, joined);
				Assert.True(Contains(a.Updates.Last(), Key(0x8A1DEB63u, BitConverter.GetBytes(b.Connected[1])))); // Alliance.Members
			}
		}

		// The achievements window's collect: a completed achievement pays its reward once and stays
		// collected.
		[Fact]
		public void AchievementRewardIsCollectedOnce()
		{
			using (var c = new Connection())
			{
				c.CreatePlayer("Alice");
				int achievement = (int)GameStaticData.EAchievement.TutUpgradeBase;

				int first = Call(c, cb => c.Master.BeginPlayerCollectAchievementReward(achievement, cb), c.Master.EndPlayerCollectAchievementReward);
				byte[] pushed = c.Updates.Last();
				int again = Call(c, cb => c.Master.BeginPlayerCollectAchievementReward(achievement, cb), c.Master.EndPlayerCollectAchievementReward);

				Assert.Equal(0, first);
				Assert.Equal((int)ESimulationErrorCode.InvalidAchievementState, again);
				Assert.True(Contains(pushed, Key(0xC913A506u, BitConverter.GetBytes(achievement), BitConverter.GetBytes(0x54DE2225u), BitConverter.GetBytes(achievement),
					BitConverter.GetBytes(0x6252FDFFu), new byte[] { (byte)EAchievementState.Collected })));
			}
		}

		// Points production as PointsContainer starts and finishes it: support points spent on an ally's
		// base are produced back to their storage.
		[Fact]
		public void PointsProductionEndsWithThePoints()
		{
			using (var a = new Connection())
			using (var b = new Connection(a.Server))
			{
				long wolves = Wolves(a, b, 1);
				Call(b, cb => b.Master.BeginAllianceJoin(wolves, cb), b.Master.EndAllianceJoin);
				double full = a.Last("SupportPointResourceAmount");
				Call(a, cb => a.Master.BeginSupportSend(LastLong(a, "MainBase"), LastLong(b, "MainBase"), 1, new[] { (int)GameStaticData.EUnitType.DEFInfVsInfMobile }, 100, cb), a.Master.EndSupportSend);
				double spent = a.Last("SupportPointResourceAmount");
				int points = (int)GameStaticData.EResourceType.SupportPoints;

				int started = Call(a, cb => a.Master.BeginStartResourceProduction(points, 0, cb), a.Master.EndStartResourceProduction);
				int finished = Call(a, cb => a.Master.BeginFinishResourceProduction(points, 0, cb), a.Master.EndFinishResourceProduction);

				Assert.True(spent < full);
				Assert.Equal(0, started);
				Assert.Equal(0, finished);
				Assert.Equal(full, a.Last("SupportPointResourceAmount"));
			}
		}

		// The news view's clip texts come in the layout StoryManager reads (CommandResultByteArray of
		// SimResultWithDictionaryStringString): each text tag of the clip.
		[Fact]
		public void NewsClipTextsComeInStoryManagersLayout()
		{
			using (var c = new Connection())
			{
				c.CreatePlayer("Alice");

				CommandResultByteArray result = Call(c, cb => c.Master.BeginStoryEventLocaNewsClipTextGet(3, 1, cb), c.Master.EndStoryEventLocaNewsClipTextGet);
				var texts = new SimResultWithDictionaryStringString();
				texts.Deserialize(new BinaryReader(new MemoryStream(result.m_aResultStream)));

				Assert.Equal(new[] { "MD_STORY_3_CLIP_1_TEXT_0", "MD_STORY_3_CLIP_1_TEXT_1" }, texts.TagLoca.Keys);
			}
		}

		// Connect devices: the code made for one device's account, given on a second device, links it
		// (the calls AccountLinking sends); the second device then plays the first one's player, and
		// the options' games tab lists that player for it.
		[Fact]
		public void LinkCodeLinksASecondDevice()
		{
			using (var a = new Connection())
			using (var b = new Connection(a.Server))
			{
				a.CreatePlayer("Alice");
				a.Pump(() => a.Connected.Count == 2);
				string portal = "http://127.0.0.1:" + a.Server.Port;
				string code = (string)JObject.Parse(Post(portal + "/1/tempcode/wotan-prod", "{\"identity\":{\"provider\":\"anonymous\",\"token\":\"" + a.Identity + "\"}}"))["auth_token"];
				JToken accounts = JObject.Parse(Post(portal + "/2/accounts/IDENTITY_CLIENT_ID?clientVersion=68470",
					"{\"identities\":[{\"provider\":\"tempcode\", \"token\":\"" + code + "\"},{\"provider\":\"anonymous\", \"token\":\"" + b.Identity + "\"}]}"))["accounts"];
				Post(portal + "/1/linkaccounts/wotan-prod/" + b.Token + "/" + (string)accounts[0]["auth_token"], "");

				using (var again = new Connection(a.Server, b.Identity))
				{
					JObject shards = JObject.Parse(new HttpClient().GetStringAsync(portal + "/2/activeshards/APPLICATION_ID/" + b.Token + ";").Result);

					Assert.Equal(a.Connected[1], again.Connected[0]);
					Assert.Equal("Alice", (string)JObject.Parse((string)shards["shards"][0]["meta"])["name"]);
				}
			}
		}

		// The alliance window's and the base information window's share: each arrives in the chosen
		// channel as a link message the messenger reads as the alliance and the base its tap opens.
		[Fact]
		public void SharedAllianceAndBaseArriveAsTheirLinks()
		{
			using (var a = new Connection())
			using (var b = new Connection(a.Server))
			{
				long wolves = Wolves(a, b, 1), home = LastLong(b, "MainBase");
				Assert.Equal(0, Call(a, cb => a.Master.BeginCreateLinkMessageAlliance(1, wolves, cb), a.Master.EndCreateLinkMessageAlliance));
				Assert.Equal(0, Call(a, cb => a.Master.BeginCreateLinkMessagePlayerBase(1, home, cb), a.Master.EndCreateLinkMessagePlayerBase));
				var messenger = new Messenger.MessengerMaster(a.Edge);

				MessageLinkData[] links = Call(a, cb => messenger.BeginGetAllChannelMessages(1, cb, null), messenger.EndGetAllChannelMessages).Select(m => MessageLinkData.Deserialize(m.Content)).ToArray();

				Assert.Equal(wolves, ((AllianceMessageLinkData)links[0]).AllianceId);
				Assert.Equal("Bob", ((OpenPlayerBaseMessageLinkData)links[1]).PlayerName);
				Assert.Equal(home, ((OpenPlayerBaseMessageLinkData)links[1]).PlayerBaseId);
			}
		}

		// The transfer window's prestart and PlayerServerMove: the next login plays the player on the
		// second shard (ServerInfo as the client fetches it); the prestart of a shard where the account
		// has no game (a new game) has the next login create a player (GameConnected 0).
		[Fact]
		public void MovedPlayerPlaysOnTheOtherShardAtTheNextLogin()
		{
			using (var a = new Connection())
			{
				a.CreatePlayer("Alice");
				a.Pump(() => a.Connected.Count == 2);
				string prestart = "http://127.0.0.1:" + a.Server.Port + "/1/activeshards/wotan-prod/{0}/prestart/" + a.Token;
				Post(string.Format(prestart, 2), "{}");
				int moved = Call(a, cb => a.Master.BeginPlayerServerMove(2, cb), a.Master.EndPlayerServerMove);

				using (var again = new Connection(a.Server, a.Identity))
				{
					byte[] info = Call(again, cb => again.Master.BeginFetchGameState(BitConverter.GetBytes(GameServer.W.Crc("ServerInfo")), false, cb), again.Master.EndFetchGameState);
					Post(string.Format(prestart, 1), "{}");
					using (var newGame = new Connection(a.Server, a.Identity))
					{
						Assert.Equal(0, moved);
						Assert.Equal(a.Connected[1], again.Connected[0]);
						Assert.True(Contains(info, Key(GameServer.W.Crc("Id"), BitConverter.GetBytes(2L))));
						Assert.Equal(0, newGame.Connected[0]);
					}
				}
			}
		}

		// A guided achievement's step asks for the counter-attack once its achievement runs (after
		// the reward it requires is collected): an attack on the player's own base starts.
		[Fact]
		public void GuidedStepGetsTheCounterAttackOnItsRunningAchievement()
		{
			using (var c = new Connection())
			{
				c.CreatePlayer("Alice");
				c.Pump(() => c.Connected.Count == 2);
				int guided = (int)GameStaticData.EAchievement.TutCounterAttacks1;

				int early = Call(c, cb => c.Master.BeginTriggerGuidedCounterAttack(guided, cb), c.Master.EndTriggerGuidedCounterAttack);
				Call(c, cb => c.Master.BeginPlayerCollectAchievementReward((int)GameStaticData.EAchievement.TutUpgradeBase, cb), c.Master.EndPlayerCollectAchievementReward);
				int started = Call(c, cb => c.Master.BeginTriggerGuidedCounterAttack(guided, cb), c.Master.EndTriggerGuidedCounterAttack);

				Assert.Equal((int)ESimulationErrorCode.InvalidAchievementState, early);
				Assert.Equal(0, started);
				Assert.NotEqual(0L, LastLong(c, "IncomingAttackId"));
			}
		}

		// A row's tap reaches its handler: a rankings row's ItemN is the path part 3 RankingsWindowBase reads
		// (its list sits in a group) and the row holds the name cell it handles; an achievement row's
		// btnCollect lies in grpContent, where AchievementsWindow's collect cuts the source path.
		[Fact]
		public void RowButtonsSitWhereTheirHandlersReadThePath()
		{
			Magma.NUI.Node rankings = Gui("Rankings/PlayerRankingsWindow"), row = Gui("Themes/ButtonLabel");
			Magma.NUI.Node list = Find(rankings, "ListRankingsTable");

			Assert.Same(rankings, list.Parent.Parent);
			Assert.NotNull(Find(row, "btnTD_PlayerName"));
			Assert.NotNull(Find(Find(row, "grpContent"), "btnCollect"));
		}

		/// <summary>Players Alice (a) and Bob (b); Alice's alliance Wolves with the join setting given, as Bob's alliance list offers it.</summary>
		static long Wolves(Connection a, Connection b, short joinMinLevel)
		{
			a.CreatePlayer("Alice");
			b.CreatePlayer("Bob");
			b.Pump(() => b.Connected.Count == 2);
			Call(a, cb => a.Master.BeginAllianceCreate("Wolves", "", false, cb), a.Master.EndAllianceCreate);
			Call(a, cb => a.Master.BeginAllianceSetJoinMinLevel(joinMinLevel, cb), a.Master.EndAllianceSetJoinMinLevel);
			AllianceSuggestResult suggested = Call(b, cb => b.Master.BeginAllianceSuggest(10, cb), b.Master.EndAllianceSuggest);
			return suggested.Alliances.Single(e => e.AllianceName == "Wolves").AllianceId;
		}

		static Magma.NUI.Node Gui(string template, [System.Runtime.CompilerServices.CallerFilePath] string source = null)
		{
			return DataFilesTests.Load(Path.Combine(Path.GetDirectoryName(source), "..", "..", "data", "GUI", template + ".raw.nui"));
		}

		static Magma.NUI.Node Find(Magma.NUI.Node node, string name)
		{
			return node.Name == name ? node : (node as Magma.NUI.Group)?.Children.Select(c => Find(c, name)).FirstOrDefault(f => f != null);
		}

		static T Call<T>(Connection c, Action<AsyncCallback> begin, Func<IAsyncResult, T> end)
		{
			bool done = false;
			T result = default(T);
			begin(a => { result = end(a); done = true; });
			c.Pump(() => done);
			return result;
		}

		internal static string Post(string url, string body)
		{
			using (var http = new HttpClient())
				return http.PostAsync(url, new StringContent(body, Encoding.UTF8)).Result.Content.ReadAsStringAsync().Result;
		}

		/// <summary>The last long value pushed to the client for a shadow field.</summary>
		static long LastLong(Connection c, string field)
		{
			byte[] tag = BitConverter.GetBytes(GameServer.W.Crc(field));
			byte[] update = c.Updates.Last(u => Contains(u, tag));
			int at = Enumerable.Range(0, update.Length - 11).Last(i => update.Skip(i).Take(4).SequenceEqual(tag));
			return BitConverter.ToInt64(update, at + 4);
		}

		internal static byte[] Key(uint tag, params byte[][] parts)
		{
			return BitConverter.GetBytes(tag).Concat(parts.SelectMany(p => p)).ToArray();
		}

		internal static bool Contains(byte[] data, byte[] part)
		{
			return Enumerable.Range(0, Math.Max(0, data.Length - part.Length + 1)).Any(i => data.Skip(i).Take(part.Length).SequenceEqual(part));
		}
	}
}
