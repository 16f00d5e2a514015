// Stand-in for the game's servers: the identity/portal HTTP calls and the game WebSocket (reliable
// framing, EdgeClient RPC, events), one process on 127.0.0.1. Start: GameServer [port [accounts file]]
// (or env GAMESERVER_PORT; default 9000); the client's config points at it (Server/Game = ws://127.0.0.1:9000/).
// The accounts file keeps the accounts made for identities and their players' names across runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using K4os.Compression.LZ4;

namespace GameServer
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : int.Parse(Environment.GetEnvironmentVariable("GAMESERVER_PORT") ?? "9000");
			var server = new Server(port, args.Length > 1 ? args[1] : null);
			server.Start();
			Console.WriteLine("GameServer listening on http://127.0.0.1:{0}/ and ws://127.0.0.1:{0}/", port);
			Thread.Sleep(Timeout.Infinite);
		}
	}

	/// <summary>HTTP (accounts, shard list, asset updates) and WebSocket upgrades on one loopback port.</summary>
	public class Server
	{
		readonly HttpListener m_Listener = new HttpListener();
		readonly Dictionary<string, Session> m_Sessions = new Dictionary<string, Session>();
		Timer m_Timer;
		public readonly int Port;
		public readonly Game Game;

		public Server(int port, string accountsFile = null)
		{
			Port = port;
			Game = new Game(this, accountsFile);
			m_Listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
		}

		public void Start()
		{
			// The rules' static parts (time exchange, tech levels) read the master data the client way.
			GameStaticData.MDMain.Instance = Game.MD;
			m_Listener.Start();
			Task.Run(AcceptLoop);
			// The client closes a socket after 10 s without data: keep-alive every 3 s, and the
			// game clock (constructions, research) advances on the same tick.
			m_Timer = new Timer(_ => Tick(), null, 3000, 3000);
		}

		public void Stop()
		{
			m_Timer.Dispose();
			Game.StopCombatTimer();
			m_Listener.Close();
		}

		public List<Session> Sessions
		{
			get { lock (m_Sessions) return new List<Session>(m_Sessions.Values); }
		}

		/// <summary>Drops a session; its client, resuming, gets NoSession and logs in anew.</summary>
		public void Forget(Session session)
		{
			lock (m_Sessions)
			{
				foreach (KeyValuePair<string, Session> pair in m_Sessions)
					if (pair.Value == session)
					{
						m_Sessions.Remove(pair.Key);
						break;
					}
			}
		}

		void Tick()
		{
			foreach (Session s in Sessions)
				s.KeepAlive();
			Game.Tick();
		}

		async Task AcceptLoop()
		{
			while (m_Listener.IsListening)
			{
				HttpListenerContext ctx;
				try { ctx = await m_Listener.GetContextAsync(); }
				catch (Exception) { return; }
				_ = Task.Run(() => ctx.Request.IsWebSocketRequest ? HandleSocket(ctx) : Task.Run(() => HandleHttp(ctx)));
			}
		}

		void HandleHttp(HttpListenerContext ctx)
		{
			string path = ctx.Request.Url.AbsolutePath;
			if (Game.s_Log)
				Console.WriteLine("http " + ctx.Request.HttpMethod + " " + path);
			string body = null;
			if (path.Contains("/accounts/"))
			{
				// {"identities":[{"provider":"anonymous","token":"<guid>"}],...}: the account of each identity
				var accounts = new List<string>();
				using (var reader = new StreamReader(ctx.Request.InputStream))
				using (JsonDocument request = JsonDocument.Parse(reader.ReadToEnd()))
					foreach (JsonElement identity in request.RootElement.GetProperty("identities").EnumerateArray())
					{
						// a link code stands for the account it was made for (portal's tempcode)
						Game.Account account = identity.GetProperty("provider").GetString() == "tempcode" ? Game.AccountOfCode(identity.GetProperty("token").GetString())
							: Game.Identify(identity.GetProperty("provider").GetString() + ":" + identity.GetProperty("token").GetString());
						if (account != null)
							accounts.Add("{\"id\":" + account.Id + ",\"auth_token\":\"" + account.AuthToken + "\",\"country\":\"US\",\"language\":\"en-US\",\"type\":\"" +
								identity.GetProperty("provider").GetString() + "\",\"federated\":[]}");
					}
				body = "{\"accounts\":[" + string.Join(",", accounts) + "]}";
			}
			else if (path.Contains("/updates/"))
				body = "{\"active_Versions\":[" + Game.AssetVersion + "],\"packages\":[]}";
			else
				body = Game.Portal(path, new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd());
			byte[] data = Encoding.UTF8.GetBytes(body ?? "{}");
			ctx.Response.StatusCode = body == null ? 404 : 200;
			ctx.Response.ContentType = "application/json";
			ctx.Response.ContentLength64 = data.Length;
			ctx.Response.OutputStream.Write(data, 0, data.Length);
			ctx.Response.Close();
		}

		async Task HandleSocket(HttpListenerContext ctx)
		{
			string sessionId = ctx.Request.Headers["SessionId"] ?? Guid.NewGuid().ToString();
			bool resume = ctx.Request.Headers["ReconnectSession"] == "true";
			WebSocket socket = (await ctx.AcceptWebSocketAsync(null)).WebSocket;
			Session session;
			lock (m_Sessions)
			{
				if (!m_Sessions.TryGetValue(sessionId, out session) && !resume)
					m_Sessions[sessionId] = session = new Session(this);
			}
			if (session == null)
			{
				// A resumed session the server does not know: NoSession makes the client close.
				await socket.SendAsync(new ArraySegment<byte>(new byte[] { 0x0F }), WebSocketMessageType.Binary, true, CancellationToken.None);
				socket.Abort();
				return;
			}
			session.Attach(socket);
			var buffer = new byte[65536];
			var message = new MemoryStream();
			try
			{
				while (socket.State == WebSocketState.Open)
				{
					WebSocketReceiveResult r = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
					if (r.MessageType == WebSocketMessageType.Close)
					{
						await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
						break;
					}
					message.Write(buffer, 0, r.Count);
					if (!r.EndOfMessage)
						continue;
					byte[] frame = message.ToArray();
					message.SetLength(0);
					session.OnFrame(frame);
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("socket: " + e.Message);
			}
			session.Detach(socket);
		}
	}

	/// <summary>
	/// One client session (kept across reconnects by its SessionId header): numbers and acks the
	/// messages both ways, keeps unacked output for resending, writes the EdgeClient reply and event
	/// heads.
	/// </summary>
	public class Session
	{
		const int c_CompressFrom = 1024;
		const int c_MaxUnacked = 1000;

		readonly Server m_Server;
		readonly object m_Lock = new object();
		readonly SortedDictionary<int, byte[]> m_Unacked = new SortedDictionary<int, byte[]>();
		WebSocket m_Socket;
		int m_NextIn;
		int m_NextOut;
		int m_EventSequence;
		public bool LoggedIn;
		public Game.Account Account;
		public Game.Player Player;

		public Session(Server server)
		{
			m_Server = server;
		}

		public void Attach(WebSocket socket)
		{
			lock (m_Lock)
			{
				m_Socket = socket;
				foreach (KeyValuePair<int, byte[]> pair in m_Unacked)
					Write(pair.Key, pair.Value);
			}
		}

		public void Detach(WebSocket socket)
		{
			lock (m_Lock)
			{
				if (m_Socket == socket)
					m_Socket = null;
			}
		}

		public void OnFrame(byte[] m)
		{
			// 1-byte frames are the client's rolling counter after each message.
			if (m.Length < 2)
				return;
			int ind = 0;
			while (ind + 5 <= m.Length)
			{
				byte command = m[ind];
				int id = m[ind + 1] << 24 | m[ind + 2] << 16 | m[ind + 3] << 8 | m[ind + 4];
				ind += 5;
				if (command == 1)
				{
					lock (m_Lock)
					{
						var acked = new List<int>();
						foreach (int key in m_Unacked.Keys)
							if (key <= id)
								acked.Add(key);
						foreach (int key in acked)
							m_Unacked.Remove(key);
					}
					continue;
				}
				byte[] payload = new byte[m.Length - ind];
				Array.Copy(m, ind, payload, 0, payload.Length);
				ind = m.Length;
				// A lower id is a resend after a reconnect, already handled.
				if (id != m_NextIn)
					continue;
				m_NextIn++;
				m_Server.Game.OnRequest(this, payload);
			}
		}

		public void KeepAlive()
		{
			lock (m_Lock)
			{
				SendFrame(new byte[] { 0x0E });
			}
		}

		/// <summary>EdgeClient response: 0x01 requestId result.</summary>
		public void Reply(uint requestId, byte[] result)
		{
			var w = new W();
			w.Write((byte)0x01);
			w.Write(requestId);
			w.Write(result);
			Send(w.ToArray());
		}

		/// <summary>EdgeClient event: 0x04 sequence eventId payload; sequences run from 1 per session.</summary>
		public void Event(uint eventId, byte[] payload)
		{
			lock (m_Lock)
			{
				var w = new W();
				w.Write((byte)0x04);
				w.Write(++m_EventSequence);
				w.Write(eventId);
				w.Write(payload);
				Send(w.ToArray());
			}
		}

		void Send(byte[] payload)
		{
			lock (m_Lock)
			{
				int id = m_NextOut++;
				m_Unacked[id] = payload;
				Write(id, payload);
				// A client gone for good would keep its output here forever.
				if (m_Socket == null && m_Unacked.Count > c_MaxUnacked)
				{
					LoggedIn = false;
					m_Server.Forget(this);
				}
			}
		}

		/// <summary>[0x01 ack(BE)] 0x00 id(BE) payload, then the trailer byte (compression, length bytes).</summary>
		void Write(int id, byte[] payload)
		{
			var ms = new MemoryStream();
			if (m_NextIn > 0)
				WriteCommand(ms, 1, m_NextIn - 1);
			WriteCommand(ms, 0, id);
			ms.Write(payload, 0, payload.Length);
			byte[] frame = ms.ToArray();
			if (frame.Length >= c_CompressFrom)
			{
				byte[] packed = new byte[LZ4Codec.MaximumOutputSize(frame.Length) + 5];
				int n = LZ4Codec.Encode(frame, 0, frame.Length, packed, 0, packed.Length - 5);
				BitConverter.GetBytes(frame.Length).CopyTo(packed, n);
				packed[n + 4] = 0x41;
				Array.Resize(ref packed, n + 5);
				SendFrame(packed);
			}
			else
			{
				Array.Resize(ref frame, frame.Length + 1);
				SendFrame(frame);
			}
		}

		static void WriteCommand(Stream s, byte command, int id)
		{
			s.WriteByte(command);
			s.WriteByte((byte)(id >> 24));
			s.WriteByte((byte)(id >> 16));
			s.WriteByte((byte)(id >> 8));
			s.WriteByte((byte)id);
		}

		void SendFrame(byte[] frame)
		{
			if (m_Socket == null || m_Socket.State != WebSocketState.Open)
				return;
			try
			{
				m_Socket.SendAsync(new ArraySegment<byte>(frame), WebSocketMessageType.Binary, true, CancellationToken.None).GetAwaiter().GetResult();
			}
			catch (Exception e)
			{
				Console.WriteLine("send: " + e.Message);
			}
		}
	}
}
