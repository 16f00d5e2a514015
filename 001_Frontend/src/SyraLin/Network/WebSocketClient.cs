/*
 * Keeps an ordered byte-message stream over a WebSocket that may drop and be reopened. Send gives
 * each payload a 4-byte id and keeps it in m_Messages until the server acks it, and SendAsync
 * writes that store out in id order on the thread pool. Socket_DataReceived unpacks incoming
 * frames, which may be LZ4-compressed, passes messages to OnData only in id order, and drops
 * outgoing messages once they are acked. After an unexpected close, Socket_Closed reopens with a
 * backoff under the same SessionId, and Socket_Opened then rewinds output to resend what was not
 * acked. Close, and each protocol error through ForceClose, sets m_Closeing, so no reopen follows
 * and OnClose is raised.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using WebSocket4Net;
using SuperSocket.ClientEngine;
using LZ4n;

namespace SyraLin.Network
{
	public class WebSocketClient
	{
		internal enum Command
		{
			Message = 0,
			Ack = 1
		}

		public event WebSocketOpened OnOpen;
		public event WebSocketOpened OnReconnect;

		public event WebSocketClosed OnClose;
		public event WebSocketData OnData;

		bool m_Sending;
		string m_Url;
		WebSocket m_ConnectingSocket;
		WebSocket m_ActiveSocket;
		/// <summary>
		/// Outgoing frames keyed by send id, each holding the full bytes built by Send; an entry is
		/// removed only when an incoming Ack covers its id.
		/// </summary>
		Dictionary<int, byte[]> m_Messages = new Dictionary<int, byte[]>();
		bool m_Open;
		Timer m_CheckTimer;
		int m_Timeout = 10000; //10s
		Timer m_ConnectTimer;
		int m_ConnectTimeout = 5000; //5s
		DateTime m_LastDataTime;

		private bool m_FirstOpen = true;

		bool m_Closeing;

		string m_LastConnectionError;
		int m_LastConnectionErrorCode;

		public string LastConnectionError	
		{
			get { return m_LastConnectionError; }
		}

		public int LastConnectionErrorCode 
		{
			get { return m_LastConnectionErrorCode; }
		}

		string m_ClientId;

		/// <summary>
		/// Fixed for the life of the instance, so every connection this client opens carries the
		/// same SessionId header.
		/// </summary>
		private Guid m_SessionId = Guid.NewGuid();

		public WebSocketClient(string serverUri, string clientId)
		{
			m_Url = serverUri;
			m_ClientId = clientId;
		}

		public void Open()
		{
			lock (this)
			{
				if (m_ConnectingSocket != null)
					return;

				var customerHeaderItems = new List<KeyValuePair<string, string>> ();
				customerHeaderItems.Add (new KeyValuePair<string, string> ("SessionId", m_SessionId.ToString ()));
				customerHeaderItems.Add (new KeyValuePair<string, string> ("ClientId", m_ClientId));
				// Once any id has moved off zero (something was sent or received), the header
				// marks the connection as a resumed session.
				if (m_NextSendId != 0 || m_NextInputId != 0)
					customerHeaderItems.Add (new KeyValuePair<string, string> ("ReconnectSession", "true"));

				WebSocket webSocket = new WebSocket (m_Url, "", null, customerHeaderItems, "", "",
					                      WebSocketVersion.None, null);
				webSocket.Closed += Socket_Closed;
				webSocket.Error += Socket_Error;
				webSocket.MessageReceived += Socket_MessageReceived;
				webSocket.DataReceived += Socket_DataReceived;
				webSocket.Opened += Socket_Opened;
				webSocket.EnableAutoSendPing = false;
				m_ConnectingSocket = webSocket;
			}

			// Backoff before a reopen: 2^counter × 125 ms capped at 2000, so attempt 1 waits 250
			// ms, 2 waits 500, 3 waits 1000, and 4 and later wait 2000.
			ThreadPool.UnsafeQueueUserWorkItem ((o) => 
			{
				if (m_ReopenCounter > 0) 
				{
					int delay = System.Math.Min ((int)System.Math.Pow (2, m_ReopenCounter) * 125, 2000);
					Thread.Sleep (delay);
				}
				WebSocket webSocket;
				lock (this) 
				{
					webSocket = m_ConnectingSocket;
				}
				if (webSocket != null)
				{
					webSocket.Open ();
					// ConnectTimeout gets this socket as its state, fires once after 5 s and acts
					// only if the socket is still the connecting one.
					m_ConnectTimer = new Timer (ConnectTimeout, webSocket, m_ConnectTimeout, Timeout.Infinite);
				}
			}, null);
		}

		int m_ReopenCounter;

		// WebSocket4Net's connect for .NET Standard misses a connect that completes at once (it
		// ignores ConnectAsync returning false), and that socket stays connecting with no event: one
		// still connecting after the connect timeout is taken as closed, and a new one is opened.
		// The lock keeps a socket that opens meanwhile from being taken as the active one closed.
		void ConnectTimeout(object o)
		{
			lock (this)
			{
				if (o == m_ConnectingSocket && ((WebSocket)o).State == WebSocketState.Connecting)
					Socket_Closed (o, EventArgs.Empty);
			}
		}

		internal bool Reopen()
		{
			// Socket_Opened resets the counter, so only consecutive failures count: the 16th gives
			// up and sets m_Closeing, which makes Socket_Closed raise OnClose.
			m_ReopenCounter++;
			if (m_ReopenCounter > 15) 
			{
				m_Closeing = true;
				return false;
			}
				
			Open ();
			return true;
		}

		public void Close()
		{
			m_Closeing = true;

			ThreadPool.UnsafeQueueUserWorkItem ((o) => 
			{
				lock (this) 
				{
					if (m_ActiveSocket != null && m_ActiveSocket.State == WebSocketState.Open) 
					{
						try 
						{
							m_ActiveSocket.Close ();
						} 
						catch 
						{
						}
					}
				}
			}, null);
		}

		public void Send(byte[] message)
		{
			lock (this)
			{
				// Layout is [0][id, 4 bytes big-endian][payload], with [1][ack id, 4 bytes] in
				// front when input is unacked; a 3-byte payload gives 8 bytes, or 13 with the ack.
				int size = message.Length + 5;
				if (m_AckInputId < m_NextInputId)
					size += 5;

				byte[] m = new byte[size];
				int ind = 0;
				if (m_AckInputId < m_NextInputId)
				{
					// The ack rides on the next outgoing frame and acknowledges every input up to
					// the last id received.
					m_AckInputId = m_NextInputId - 1;
					m[ind++] = (byte)Command.Ack;
					m[ind++] = (byte)((m_AckInputId >> 24) & 0xff);
					m[ind++] = (byte)((m_AckInputId >> 16) & 0xff);
					m[ind++] = (byte)((m_AckInputId >> 8) & 0xff);
					m[ind++] = (byte)((m_AckInputId & 0xff));
				}

				m[ind++] = (byte)Command.Message;
				m[ind++] = (byte)((m_NextSendId >> 24) & 0xff);
				m[ind++] = (byte)((m_NextSendId >> 16) & 0xff);
				m[ind++] = (byte)((m_NextSendId >> 8) & 0xff);
				m[ind++] = (byte)((m_NextSendId & 0xff));
				Array.Copy(message, 0, m, ind, message.Length);

				m_Messages.Add(m_NextSendId, m);
				m_NextSendId++;

				lock (this)
				{
					// With no active socket the frame stays queued under its id, and a later
					// SendAsync pass that reaches that id writes it.
					if (m_ActiveSocket == null)
						return;
				}

				// At most one SendAsync loop runs at a time; a running loop picks up this id
				// itself.
				if (!m_Sending)
				{
					m_Sending = true;
					ThreadPool.UnsafeQueueUserWorkItem(SendAsync, null);
				}
			}
		}

		/// <summary>
		/// Id expected for the next incoming Message; anything below it is a repeat.
		/// </summary>
		int m_NextInputId;
		int m_AckInputId;
		int m_NextSendId;
		/// <summary>
		/// Highest outgoing id the server has acked; -1 before any ack.
		/// </summary>
		int m_AckSendId = -1;
		/// <summary>
		/// Next id SendAsync will write; Socket_Opened moves it back to resend unacked frames.
		/// </summary>
		int m_NextOutputId;

		byte[] m_SmallMsg = new byte[1];

		void SendAsync(object o)
		{
			byte[] m;
			lock (this)
			{
				// Clearing m_Sending in the same lock as the failed lookup means a concurrent Send
				// either sees the loop still running or starts a new one, so no frame is left
				// unsent.
				if (m_Messages.TryGetValue(m_NextOutputId, out m))
					m_NextOutputId++;
				else
					m_Sending = false;
			}
			while (m != null)
			{
				try
				{
					WebSocket socket;
					lock (this)
					{
						socket = m_ActiveSocket;
					}
					if (socket != null)
					{
						// Failures are swallowed; the frame stays in m_Messages until acked, and a
						// reopen resends it from the ack point.
						socket.Send(m, 0, m.Length);
						m_SmallMsg[0]++;
						socket.Send(m_SmallMsg, 0, 1);
					}
				}
				catch (Exception)
				{

				}

				lock (this)
				{	
					if (m_Messages.TryGetValue (m_NextOutputId, out m))
						m_NextOutputId++;
					else
						m_Sending = false;
				}
			}
		}

		public bool IsOpen
		{
			get { return m_Open; }
		}

		public bool IsConnecting
		{
			get { return m_ConnectingSocket != null; }
		}

		void Socket_Opened(object sender, EventArgs e)
		{
			m_ReopenCounter = 0;
			m_LastConnectionError = null;
			m_LastConnectionErrorCode = 0;

			var s = (WebSocket)sender;
			bool first = false;
			lock (this)
			{
				if (s != m_ConnectingSocket)
					return;

				m_ActiveSocket = s;
				m_LastDataTime = DateTime.Now;
				m_ConnectingSocket = null;

				// Idle check runs every second, starting now.
				m_CheckTimer = new Timer(CheckSocket, null, 0, 1000);

				m_Open = true;
				// Close was called while this socket was connecting, so it is closed as soon as it
				// opens.
				if (m_Closeing)
				{
					ForceClose();
					return;
				}

				if (m_FirstOpen)
				{
					m_FirstOpen = false;
					first = true;
				}
				else
				{
					lock (this)
					{
						// Example: ids 0–4 sent (m_NextSendId 5) and 2 acked, so output restarts
						// at 3.
						if (m_AckSendId < m_NextSendId - 1)
						{
							m_NextOutputId = m_AckSendId + 1;
							if (!m_Sending)
							{
								m_Sending = true;
								ThreadPool.UnsafeQueueUserWorkItem(SendAsync, null);
							}
						}
					}
				}
			}

			if (first)
			{
				if (OnOpen != null)
					OnOpen(this);
			}
			else
			{
				if (OnReconnect != null)
					OnReconnect(this);
			}
		}

		void Socket_Closed(object sender, EventArgs e)
		{
			var s = (WebSocket)sender;
			lock (this)
			{
				// Events from a replaced or abandoned socket are ignored.
				if (s != m_ActiveSocket && s != m_ConnectingSocket)
					return;

				if (s == m_ConnectingSocket)
					m_ConnectingSocket = null;

				if (s == m_ActiveSocket)
				{
					m_ActiveSocket = null;
					if (m_CheckTimer != null)
					{
						m_CheckTimer.Dispose();
						m_CheckTimer = null;
					}
				}
				// Monitor locks are re-entrant, so Reopen can call Open, which takes the same
				// lock, while it is held here.
				if (!m_Closeing && Reopen())
					return;
			}

			if (OnClose != null)
			{
				if (OnClose != null)
					OnClose(this);
			}
		}

		void Socket_Error(object sender, ErrorEventArgs e)
		{
			var s = (WebSocket)sender;
			lock (this)
			{
				if (s != m_ActiveSocket && s != m_ConnectingSocket)
					return;

                // Kept for LastConnectionError and LastConnectionErrorCode until the next
                // successful open clears them.
                if (e.Exception != null)
                {
                    m_LastConnectionError = e.Exception.Message;
                    m_LastConnectionErrorCode = e.Exception.HResult;
                }
			}
		}

		void Socket_DataReceived(object sender, DataReceivedEventArgs e)
		{
			WebSocket s = (WebSocket)sender;
			if (s != m_ActiveSocket)
				return;
			m_LastDataTime = DateTime.Now;

			if (m_Closeing)
			{
				ForceClose();
				return;
			}

			byte[] m = e.Data;

			if (m == null || m.Length == 0)
				return;

			// A single byte is a control frame from the server rather than a message.
			if (m.Length == 1) 
			{
				switch ((CompressionMode)m [0]) 
				{
				case CompressionMode.NoSession:
					{
						ForceClose ();
						break;
					}
				case CompressionMode.KeepAlive:
					{
						return;
					}
				}
			}

			// Trailer byte: low nibble is the compression mode, high nibble the count of length
			// bytes before it; with 2 length bytes in a 100-byte frame, the payload is bytes 0–96
			// and the length is bytes 97–98.
			CompressionMode compMethod = (CompressionMode)(m [m.Length - 1] & 0xf);
			int lenBytes = ((m [m.Length - 1] >> 4) & 0xf);

			switch (compMethod) 
			{
			case CompressionMode.None:
				Array.Resize(ref m, m.Length - 1);
				break;
			case CompressionMode.LZ4:
			case CompressionMode.LZ4HC:
				int payloadLength = m.Length - lenBytes - 1;
				if (payloadLength < 0)
				{
					ForceClose();
					return;
				}
				int lenOrg = 0;
				switch (lenBytes) {
					case 0:
						break;
					case 1:
						lenOrg = m[m.Length - 2];
						break;
					case 2:
						// BitConverter reads in the machine's byte order.
						lenOrg = BitConverter.ToUInt16 (m, m.Length - 3);
						break;
					case 4:
						lenOrg = BitConverter.ToInt32 (m, m.Length - 5);
						break;
				}
				// A length that is negative or more than 255 times the payload is refused before
				// decoding.
				if (lenOrg < 0 || lenOrg > payloadLength * 255L)
				{
					ForceClose();
					return;
				}
				try
				{
					m = LZ4Codec.Decode32 (m, 0, payloadLength, lenOrg);
				}
				catch (Exception)
				{
					ForceClose();
					return;
				}
				break;
			}

			int ind = 0;
			while (ind < m.Length)
			{
				switch ((Command) m[ind])
				{
					case Command.Message: 
						ind ++;
						if (ind + 4 > m.Length)
						{
							ForceClose();
							return;
						}
						int id = m[ind] << 24 | m[ind + 1] << 16 | m[ind + 2] << 8 | m[ind + 3];
						ind += 4;

						// A lower id is a repeat from a resend and is dropped; a gap ends the
						// session.
						if (id == m_NextInputId)
						{
							byte[] msg = new byte[m.Length - ind];
							Array.Copy(m, ind, msg, 0, msg.Length);

							m_NextInputId++;
							if (OnData != null)
								OnData(this, msg);
						}
						else if (id > m_NextInputId)
							ForceClose();

						// A Message takes the rest of the frame, which is why Send puts the Ack
						// before it.
						ind += m.Length - ind;

						break;
					case Command.Ack:
						ind ++;
						if (ind + 4 > m.Length)
						{
							ForceClose();
							return;
						}
						int ackId = m[ind] << 24 | m[ind + 1] << 16 | m[ind + 2] << 8 | m[ind + 3];
						ind += 4;

						lock (this)
						{
							if (ackId >= m_NextSendId)
								ForceClose();

							// Removes every outgoing frame up to ackId; an ack of 3 after 1
							// removes 2 and 3.
							while (m_AckSendId < ackId)
							{
								m_AckSendId++;
								m_Messages.Remove(m_AckSendId);
							}
						}
						break;
					default:
						ForceClose();
						return;
				}
			}
		}

		void Socket_MessageReceived(object sender, MessageReceivedEventArgs e)
		{
			WebSocket s = (WebSocket)sender;
			if (s != m_ActiveSocket)
				return;

			if (m_Closeing)
				ForceClose();
		}

		public void ForceClose()
		{
			// Same as Close: m_Closeing is set, so no reopen follows.
			Close();
		}

		void CheckSocket(object o)
		{
			lock (this)
			{
				// WebSocket4Net 0.15 has no NoDataTime: the idle time is kept in m_LastDataTime.
				// No data for more than 10s closes the socket, which then reconnects through
				// Socket_Closed; the 1-byte frames keep it from going idle.
				if (m_ActiveSocket != null && m_ActiveSocket.State == WebSocketState.Open && (DateTime.Now - m_LastDataTime).TotalMilliseconds > m_Timeout)
				{
					m_ActiveSocket.Close("Timeout check");
					if (m_CheckTimer != null)
					{
						m_CheckTimer.Dispose();
						m_CheckTimer = null;
					}
				}
			}
		}
	}
}
