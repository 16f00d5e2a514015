using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using GameStateServer;
using SyraLin.Network;
using Xunit;

namespace Game.Tests
{
	public class GameServerTests
	{
		// Through the client's own socket, framing and RPC classes: after login, a build command
		// gets its state change pushed (the new building under its cell key) before its reply.
		[Fact]
		public void BuildingCreatePushesStateBeforeReply()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			var server = new GameServer.Server(port);
			server.Start();
			var socket = new WebSocketClient("ws://127.0.0.1:" + port + "/", Guid.NewGuid().ToString());
			try
			{
				var opened = new ManualResetEventSlim();
				socket.OnOpen += (client) => opened.Set();
				var edge = new EdgeClient(new WebSocketClientChannel(socket));
				var master = new GameStateMaster(edge);
				var updates = new List<byte[]>();
				long ownPlayer = 0;
				master.OnGameStateUpdate += (data) => updates.Add(data);
				master.OnGameConnected += (id) => ownPlayer = id;
				socket.Open();
				Assert.True(opened.Wait(10000));

				AuthTokenResult auth = null;
				master.BeginSetAuthToken(-1, "token", (a) => auth = master.EndSetAuthToken(a), null);
				Pump(edge, () => ownPlayer != 0);
				Assert.Equal(0, auth.ErrorCode);

				int seen = updates.Count, seenAtReply = -1, result = -1;
				master.BeginBuildingCreate(2, 20, 21, 0, (a) => { seenAtReply = updates.Count; result = master.EndBuildingCreate(a); }, null);
				Pump(edge, () => result != -1);

				Assert.Equal(0, result);
				Assert.Equal(seen + 1, seenAtReply);
				byte[] key = new byte[8];
				BitConverter.GetBytes(0x18A03404u).CopyTo(key, 0); // tag of Base.Buildings
				BitConverter.GetBytes((20 << 16) | 21).CopyTo(key, 4);
				Assert.True(Contains(updates[seen], key));
			}
			finally
			{
				socket.Close();
				server.Stop();
			}
		}

		static void Pump(EdgeClient edge, Func<bool> done)
		{
			DateTime until = DateTime.UtcNow.AddSeconds(10);
			while (!done() && DateTime.UtcNow < until)
			{
				edge.Update();
				Thread.Sleep(10);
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
