using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GameStateServer;
using GameStaticData;
using Newtonsoft.Json.Linq;
using SyraLin.Network;
using Xunit;

// The combat and the game data read one MDMain.Instance per process, which the rules tests set to their own
// records: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	public class GameServerTests
	{
		// A new identity's account has no player: GameConnected(0) after the login; CreatePlayer
		// refuses an empty name (InvalidName, as the name window reads it), then creates the player
		// under the name sent and reports it with GameConnected.
		[Fact]
		public void NewAccountCreatesItsPlayerOnce()
		{
			using (var c = new Connection())
			{
				Assert.Equal(new List<long> { 0 }, c.Connected);

				Assert.Equal(4, c.CreatePlayer(""));
				Assert.Equal(new List<long> { 0 }, c.Connected);

				int seen = c.Updates.Count;
				Assert.Equal(0, c.CreatePlayer("Alice"));
				c.Pump(() => c.Connected.Count == 2);
				Assert.NotEqual(0, c.Connected[1]);
				Assert.Contains(c.Updates.GetRange(seen, c.Updates.Count - seen), u => Contains(u, Encoding.UTF8.GetBytes("Alice")));
			}
		}

		// Through the client's own socket, framing and RPC classes: after login, a build command
		// gets its state change pushed (the new building under its cell key) before its reply.
		[Fact]
		public void BuildingCreatePushesStateBeforeReply()
		{
			using (var c = new Connection())
			{
				Assert.Equal(0, c.CreatePlayer("Builder"));
				c.Pump(() => c.Connected.Count == 2);

				int seen = c.Updates.Count, seenAtReply = -1, result = -1;
				c.Master.BeginBuildingCreate(2, 12, 13, 0, (a) => { seenAtReply = c.Updates.Count; result = c.Master.EndBuildingCreate(a); }, null);
				c.Pump(() => result != -1);

				Assert.Equal(0, result);
				Assert.Equal(seen + 1, seenAtReply);
				byte[] key = new byte[8];
				BitConverter.GetBytes(0x18A03404u).CopyTo(key, 0); // tag of Base.Buildings
				BitConverter.GetBytes((12 << 16) | 13).CopyTo(key, 4);
				Assert.True(Contains(c.Updates[seen], key));
			}
		}

		// Research of a unit's first level takes that level's costs as the research window reads them
		// (master data, the research building's level), a second research waits, and the cancel gives
		// the costs back.
		[Fact]
		public void ResearchTakesTheLevelsCostsAndCancelGivesThemBack()
		{
			using (var c = new Connection())
			{
				Assert.Equal(0, c.CreatePlayer("Researcher"));
				c.Pump(() => c.Connected.Count == 2);
				double grind = c.Last("GrindResourceAmount"), progress = c.Last("ProgressResourceAmount");
				MDCollection<EResourceType, MDResourceAmount> costs = c.MD.Units.GetByKey(EUnitType.OFFInfVsInf).LevelInformation.GetById(1).ResearchResourceRequirements;

				Assert.Equal(0, c.Call(a => c.Master.BeginLevelUpgrade(0, (byte)EUpgradeType.UnitLevel, (int)EUnitType.OFFInfVsInf, 0, a, null), c.Master.EndLevelUpgrade));
				Assert.Equal(grind - costs.GetByKey(EResourceType.GrindResource).Amount, c.Last("GrindResourceAmount"), 0);
				Assert.Equal(progress - costs.GetByKey(EResourceType.ProgressResource).Amount, c.Last("ProgressResourceAmount"), 0);
				Assert.Equal(67, c.Call(a => c.Master.BeginLevelUpgrade(0, (byte)EUpgradeType.UnitLevel, (int)EUnitType.OFFVehVsInf, 0, a, null), c.Master.EndLevelUpgrade));

				Assert.Equal(0, c.Call(a => c.Master.BeginLevelUpgradeCancel(0, (byte)EUpgradeType.UnitLevel, (int)EUnitType.OFFInfVsInf, a, null), c.Master.EndLevelUpgradeCancel));
				Assert.Equal(grind, c.Last("GrindResourceAmount"), 0);
				Assert.Equal(progress, c.Last("ProgressResourceAmount"), 0);
			}
		}

		// A building other than the HQ upgrades only below the HQ's level (BaseExtensions.CanUpgradeBuilding).
		[Fact]
		public void UpgradeAboveTheHeadquartersIsRefused()
		{
			using (var c = new Connection())
			{
				Assert.Equal(0, c.CreatePlayer("Upgrader"));
				c.Pump(() => c.Connected.Count == 2);
				long collector = c.BuildingId(16, 10);
				Assert.Equal(64, c.Call(a => c.Master.BeginBuildingUpgrade(collector, false, 0, a, null), c.Master.EndBuildingUpgrade));
			}
		}

		// The headquarters' level 2 holds the BaseTerrainLevel aspect: its upgrade (tech level 2 from a burned
		// fuel rod, the upgrade finished at once) pushes the base's terrain level 2 and the terrain of that
		// level's area, which the level-up window's expansion loads.
		[Fact]
		public void HeadquartersLevelExpandsTheTerrain()
		{
			using (var c = new Connection())
			{
				Assert.Equal(0, c.CreatePlayer("Expander"));
				c.Pump(() => c.Connected.Count == 2);
				Assert.Equal(0, c.Call(a => c.Master.BeginUseFuelRod(3, false, a, null), c.Master.EndUseFuelRod));
				Assert.Equal(0, c.Call(a => c.Master.BeginUseFuelRodFinish(500, a, null), c.Master.EndUseFuelRodFinish));
				Assert.Equal(0, c.Call(a => c.Master.BeginBuildingUpgrade(c.BuildingId(10, 10), true, 500, a, null), c.Master.EndBuildingUpgrade));
				MDBaseArea area = c.MD.Base.Areas.GetById(2);
				Assert.Equal(2, (byte)c.LastLong("TerrainLevel"));
				Assert.Equal((area.X1 + area.Width) * c.MD.Base.BaseSizeY + 2, (int)c.LastLong("TerrainRawData"));
			}
		}

		// A string of 254 or 65535 UTF-8 bytes (a chat message of 127 Cyrillic letters is 254) reads back
		// whole as EdgeClient.ParseString and the stand-in read it: its length is no null marker (0xFE)
		// and no escape (0xFFFF), and the field after it stays in step.
		[Theory]
		[InlineData(254)]
		[InlineData(65535)]
		public void StringOfEveryLengthReadsBack(int length)
		{
			var channel = new SentChannel();
			var message = new EdgeClient.Message(new EdgeClient(channel), false);
			string text = new string('a', length);
			message.Append(text);
			message.Append(7);
			message.Send(null, null);

			int offset = 5; // flags, request id
			Assert.Equal(text, EdgeClient.ParseString(channel.Sent, ref offset));
			Assert.Equal(7, BitConverter.ToInt32(channel.Sent, offset));
			var server = new GameServer.R(channel.Sent, 5);
			Assert.Equal(text, server.Str());
			Assert.Equal(7, server.Int());
		}

		class SentChannel : IClientChannel
		{
			public byte[] Sent;
			public void Send(byte[] message) { Sent = message; }
			public void Close() { }
			public event RecieveMessage OnRecieve { add { } remove { } }
		}

		/// <summary>A server stand-in (or the one given) and a client logged in with an anonymous identity (a new one unless given).</summary>
		internal class Connection : IDisposable
		{
			public readonly GameServer.Server Server;
			readonly bool m_OwnServer;
			readonly WebSocketClient m_Socket;
			readonly EdgeClient m_Edge;
			public readonly GameStateMaster Master;
			public readonly List<byte[]> Updates = new List<byte[]>();
			public readonly List<long> Connected = new List<long>();
			public readonly string Identity, Token;

			public Connection(GameServer.Server server = null, string identity = null)
			{
				if (server == null)
				{
					var probe = new TcpListener(IPAddress.Loopback, 0);
					probe.Start();
					int free = ((IPEndPoint)probe.LocalEndpoint).Port;
					probe.Stop();
					server = new GameServer.Server(free);
					server.Start();
					m_OwnServer = true;
				}
				Server = server;
				int port = server.Port;

				// The identity request as IdentityManager.RequestAccounts sends it.
				Identity = identity ?? Guid.NewGuid().ToString();
				string body = "{\"identities\":[{\"provider\":\"anonymous\", \"token\":\"" + Identity + "\"}],\"language\":\"en-US\",\"client_type\":\"android\"}";
				string reply;
				using (var http = new HttpClient())
					reply = http.PostAsync("http://127.0.0.1:" + port + "/2/accounts/IDENTITY_CLIENT_ID?clientVersion=68470", new StringContent(body)).Result.Content.ReadAsStringAsync().Result;
				string token = Token = (string)JObject.Parse(reply)["accounts"][0]["auth_token"];

				m_Socket = new WebSocketClient("ws://127.0.0.1:" + port + "/", Guid.NewGuid().ToString());
				var opened = new ManualResetEventSlim();
				m_Socket.OnOpen += (client) => opened.Set();
				m_Edge = new EdgeClient(new WebSocketClientChannel(m_Socket));
				Master = new GameStateMaster(m_Edge);
				Master.OnGameStateUpdate += (data) => Updates.Add(data);
				Master.OnGameConnected += (id) => Connected.Add(id);
				m_Socket.Open();
				Assert.True(opened.Wait(10000));

				AuthTokenResult auth = null;
				Master.BeginSetAuthToken(-1, token, (a) => auth = Master.EndSetAuthToken(a), null);
				Pump(() => Connected.Count > 0);
				Assert.Equal(0, auth.ErrorCode);
			}

			public MDMain MD { get { return Server.Game.MD; } }

			public EdgeClient Edge { get { return m_Edge; } }

			public int CreatePlayer(string name)
			{
				return Call(a => Master.BeginCreatePlayer(name, a, null), Master.EndCreatePlayer);
			}

			/// <summary>Sends a call and waits for its result.</summary>
			public int Call(Action<AsyncCallback> begin, Func<IAsyncResult, int> end)
			{
				int result = int.MinValue;
				begin(a => result = end(a));
				Pump(() => result != int.MinValue);
				return result;
			}

			/// <summary>The last value pushed for a double shadow field.</summary>
			public double Last(string field)
			{
				return BitConverter.ToDouble(LastField(field, out int at), at);
			}

			/// <summary>The last value pushed for a long shadow field, or the key of a node container's last record.</summary>
			public long LastLong(string field)
			{
				return BitConverter.ToInt64(LastField(field, out int at), at);
			}

			/// <summary>The update holding the last value pushed for a shadow field (tag, value) and the value's offset.</summary>
			byte[] LastField(string field, out int at)
			{
				byte[] tag = BitConverter.GetBytes(GameServer.W.Crc(field));
				for (int u = Updates.Count - 1; u >= 0; u--)
					for (at = Updates[u].Length - 12; at >= 0; at--)
						if (Contains(Updates[u], tag, at))
						{
							at += 4;
							return Updates[u];
						}
				throw new InvalidOperationException(field + " not pushed");
			}

			/// <summary>The id of the main base's building at a cell, from the base fetched as the client fetches a node.</summary>
			public long BuildingId(int x, int y)
			{
				var path = new List<byte>(BitConverter.GetBytes(GameServer.W.Crc("Bases")));
				path.AddRange(LastField("MainBase", out int at).AsSpan(at, 8).ToArray());
				byte[] node = null;
				Master.BeginFetchGameState(path.ToArray(), true, a => node = Master.EndFetchGameState(a), null);
				Pump(() => node != null);
				var key = new List<byte>(BitConverter.GetBytes(GameServer.W.Crc("Buildings")));
				key.AddRange(BitConverter.GetBytes((x << 16) | y));
				key.AddRange(BitConverter.GetBytes(GameServer.W.Crc("Id")));
				for (int i = 0; i + key.Count + 8 <= node.Length; i++)
					if (Contains(node, key.ToArray(), i))
						return BitConverter.ToInt64(node, i + key.Count);
				throw new InvalidOperationException("no building at " + x + "," + y);
			}

			public void Pump(Func<bool> done)
			{
				DateTime until = DateTime.UtcNow.AddSeconds(10);
				while (!done() && DateTime.UtcNow < until)
				{
					m_Edge.Update();
					Thread.Sleep(10);
				}
			}

			public void Dispose()
			{
				m_Socket.Close();
				if (m_OwnServer)
					Server.Stop();
			}
		}

		static bool Contains(byte[] data, byte[] part)
		{
			for (int i = 0; i + part.Length <= data.Length; i++)
				if (Contains(data, part, i))
					return true;
			return false;
		}

		static bool Contains(byte[] data, byte[] part, int at)
		{
			int n = 0;
			while (n < part.Length && at + n < data.Length && data[at + n] == part[n])
				n++;
			return n == part.Length;
		}
	}
}
