using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GameStateServer;
using Newtonsoft.Json.Linq;
using SyraLin.Network;
using Xunit;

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
				c.Master.BeginBuildingCreate(2, 20, 21, 0, (a) => { seenAtReply = c.Updates.Count; result = c.Master.EndBuildingCreate(a); }, null);
				c.Pump(() => result != -1);

				Assert.Equal(0, result);
				Assert.Equal(seen + 1, seenAtReply);
				byte[] key = new byte[8];
				BitConverter.GetBytes(0x18A03404u).CopyTo(key, 0); // tag of Base.Buildings
				BitConverter.GetBytes((20 << 16) | 21).CopyTo(key, 4);
				Assert.True(Contains(c.Updates[seen], key));
			}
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

			public int CreatePlayer(string name)
			{
				int result = -1;
				Master.BeginCreatePlayer(name, (a) => result = Master.EndCreatePlayer(a), null);
				Pump(() => result != -1);
				return result;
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
			{
				int n = 0;
				while (n < part.Length && data[i + n] == part[n])
					n++;
				if (n == part.Length)
					return true;
			}
			return false;
		}
	}
}
