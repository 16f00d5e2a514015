/*
 * Builds binary requests, sends them over a client channel and routes incoming frames by their
 * first flag byte. Event frames carry a sequence number and are delivered strictly in order to
 * parsers registered per message-type id. Reply frames carry a request id and complete the
 * matching pending Request. Both kinds are handled in one of three ways: immediately on the
 * receiving thread, queued until Update is called, or handed to the application thread. The static
 * Parse helpers read values back out of reply buffers and advance a caller-held offset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using SyraLin.Application;

namespace SyraLin.Network
{
	public class EdgeClient
	{
		IClientChannel m_Channel;
		/// <summary>
		/// Parsers keyed by the message-type id that follows an event's sequence number.
		/// </summary>
		Dictionary<uint, EventParserData> m_EventParser = new Dictionary<uint,EventParserData>();
		protected uint m_RequestId;
		protected uint m_SequenceId;
		/// <summary>
		/// Sequence number of the next event to deliver; the first expected event is 1.
		/// </summary>
		protected int m_NextEvent = 1;
		/// <summary>
		/// Events that arrived ahead of m_NextEvent, keyed by sequence number, each with the offset
		/// just past its sequence number.
		/// </summary>
		Dictionary<int, EventData> m_StoredEvents = new Dictionary<int, EventData>();
		/// <summary>
		/// Requests awaiting a reply, keyed by request id; an entry leaves when its reply arrives.
		/// </summary>
		protected Dictionary<uint,Request> m_OpenRequest = new Dictionary<uint, Request>();
		/// <summary>
		/// Parsers and callbacks deferred to whichever thread calls Update.
		/// </summary>
		protected Queue<Action> m_CachedData = new Queue<Action>();


		private struct EventData
		{
			public byte[] Data;
			public int Offset;

			public EventData(byte[] data, int offset)
			{
				Data = data;
				Offset = offset;
			}
		};

		private struct EventParserData
		{
			public ParseEvent m_Parser;
			public EventDispatchMode m_Mode;

			public EventParserData(ParseEvent parser, EventDispatchMode mode)
			{
				m_Parser = parser;
				m_Mode = mode;
			}
		}

		public EdgeClient(IClientChannel channel)
		{
			m_Channel = channel;
			m_Channel.OnRecieve += OnRecieve;
		}

		public void Dispose()
		{
			m_Channel.OnRecieve -= OnRecieve;
		}

		/// <summary>
		/// Runs deferred work in arrival order on the calling thread. The lock is held throughout,
		/// so other threads that queue work wait until the queue is empty. Work queued by a
		/// callback on this same thread runs within the same call.
		/// </summary>
		public void Update()
		{
			lock (m_CachedData)
			{
				while (m_CachedData.Count > 0)
				{
					m_CachedData.Dequeue()();
				}
			}
		}

		/// <summary>
		/// Age in milliseconds of the oldest pending request that is neither answered nor
		/// cancelled, or 0 when there is none. Timestamps come from Environment.TickCount; when now
		/// is below the stored tick, the second formula is used.
		/// </summary>
		public int GetCurrentWaitTime()
		{
			lock (m_OpenRequest)
			{
				if (m_OpenRequest.Count == 0)
				{
					return 0;
				}
			
				int now = Environment.TickCount;
				
				int maxWait = 0;
				foreach (Request req in m_OpenRequest.Values)
				{
					if (!req.IsCompleted && !req.IsCanceled)
					{
						int ts = req.Timestamp;
						int wait = (now >= ts) ? now - ts : (int.MaxValue - ts + now); 
						maxWait = System.Math.Max(maxWait, wait);
					}
				}
				
				return maxWait;
			}
			
		}

		/// <summary>
		/// Dictionary.Add throws if the id is already registered. Parsers must be registered before
		/// frames of that type arrive, because events with no parser are dropped.
		/// </summary>
		public void RegisterEventParser(uint id, ParseEvent parser, EventDispatchMode mode = EventDispatchMode.GameThread)
		{
			m_EventParser.Add(id, new EventParserData(parser, mode));
		}

		public Message BeginNewMessage(bool sequence)
		{
			return new Message(this, sequence);
		}

		/// <summary>
		/// The Event bit is tested first, so a frame with both bits set is handled as an event. A
		/// frame with neither bit, or an empty one, is ignored.
		/// </summary>
		public void Dispatch(byte[] data)
		{
			if (data == null || data.Length < 1)
			{
				return;
			}
			
			MessageHeadFlags flag = (MessageHeadFlags)data[0];
			if ((flag & MessageHeadFlags.Event) == MessageHeadFlags.Event)
			{
				this.DispatchEvent(data, 1);
			}
			else if ((flag & MessageHeadFlags.Request) == MessageHeadFlags.Request)
			{
				this.DispatchRequestResult(data, 1);
			}
		}

		private void OnRecieve(byte[] message)
		{
			this.Dispatch(message);
		}

        /// <summary>
        /// Returns the current value and then increments it, so the first id is 0.
        /// </summary>
        public uint GetNextRequestId()
        {
            uint returnId = m_RequestId;
            m_RequestId++;

            return returnId;
        }

        public uint GetNextSequenceId()
        {
            uint returnId = m_SequenceId;
            m_SequenceId++;

            return returnId;
        }

		/// <summary>
		/// The request is registered before the bytes go out, so a reply that arrives at once on
		/// another thread still finds it; otherwise DispatchRequestResult would close the channel.
		/// </summary>
		internal ICancelableAssyncResult Send(uint id, byte[] message, AsyncCallback callback, object asyncState, RequestDispatchMode mode)
		{
			Request request = new Request(Environment.TickCount, callback, asyncState, message, mode);

			lock (m_OpenRequest)
			{
				m_OpenRequest.Add(id, request);
			}

			m_Channel.Send(message);

			return request;
		}


		protected void DispatchEvent(byte[] data, int offset)
		{
			int sequence = BitConverter.ToInt32(data, offset);
			offset += 4;

			lock (m_StoredEvents)
			{
				// Late events throw and early ones wait. Example: with m_NextEvent at 1, events 3
				// and 2 are stored; event 1 is then parsed and the loop delivers 2 and 3, leaving
				// m_NextEvent at 4. A second pending event with the same sequence number makes Add
				// throw.
				if (sequence < m_NextEvent)
				{
					throw new Exception();
				}
				else if (sequence > m_NextEvent)
				{
					// store for later dispatching
					m_StoredEvents.Add(sequence, new EventData(data, offset));
				}
				else
				{
					// dispatch it!
					this.ParseEvent(data, offset);
					m_NextEvent++;

					// dispatch an stored events
					EventData ed;
					while (m_StoredEvents.TryGetValue(m_NextEvent, out ed))
					{
						m_StoredEvents.Remove(m_NextEvent);
						this.ParseEvent(ed.Data, ed.Offset);

						m_NextEvent++;
					}
				}
			}
		}

		protected void DispatchRequestResult(byte[] data, int offset)
		{
			uint requestId = BitConverter.ToUInt32(data, offset);
			offset += 4;

			Request request = null;
			lock (m_OpenRequest)
			{
				if (m_OpenRequest.TryGetValue(requestId, out request))
				{
					m_OpenRequest.Remove(requestId);
				}
			}

			// Reached when the id is unknown or already answered, for example on a second reply to
			// the same request.
			if (request == null)
			{
				// invalid data, close connection
				m_Channel.Close();
			}
			else
			{
				request.Dispatch(this, data, offset);
			}
		}

		protected void ParseEvent(byte[] data, int offset)
		{
			EventParserData parser;

			var messageType = BitConverter.ToUInt32(data, offset);
			offset += 4;

			if (m_EventParser.TryGetValue(messageType, out parser))
			{
				// The queued lambdas capture the offset just past the type id, so deferred parsers
				// read the same payload position as immediate ones.
				switch (parser.m_Mode)
				{
					case EventDispatchMode.Free:
						parser.m_Parser(data, offset);
						break;

					case EventDispatchMode.GameThread:
						lock (m_CachedData)
						{
							m_CachedData.Enqueue(() =>
								parser.m_Parser(data, offset)
							);
						}
						break;

					case EventDispatchMode.GameThreadPaused:
						SyraLin.Application.Application.Current.ExecuteOnAppThread(() =>
						{
							parser.m_Parser(data, offset);

						}, true);
						break;
				}
			}
		}

		protected class Request : ICancelableAssyncResult
		{
			protected int m_Timestamp;
			protected object m_AsyncState;
			protected AsyncCallback m_Callback;
			protected ArraySegment<byte> m_Result;
			protected byte[] m_Message;
			private RequestDispatchMode m_Mode;

			public Request(int timestamp, AsyncCallback callback, object state, byte[] message, RequestDispatchMode mode)
			{
				m_Timestamp = timestamp;
				m_Callback = callback;
				m_AsyncState = state;
				m_Message = message;
				m_Mode = mode;
			}

			public object AsyncState
			{ 
				get
				{
					return m_AsyncState;
				}
			}
			public System.Threading.WaitHandle AsyncWaitHandle
			{
				get
				{
					throw new NotImplementedException();	
				}
			}
			public bool CompletedSynchronously
			{
				get
				{
					throw new NotImplementedException();	
				}
			}
			public bool IsCompleted
			{
				get
				{
					// Completion means Dispatch has stored a result, whether or not a callback
					// ran.
					return m_Result.Array != null;
				}
			}

			public int Timestamp
			{
				get
				{
					return m_Timestamp;
				}
			}

			/// <summary>
			/// Cancelling only drops the callback. A later reply still stores its result and
			/// removes the pending entry.
			/// </summary>
			public void Cancel()
			{
				m_Callback = null;
			}

			public bool IsCanceled
			{
				get
				{
					return m_Callback == null;
				}
			}

			/// <summary>
			/// The result segment covers the rest of the frame after the request id and shares the
			/// received array rather than copying it.
			/// </summary>
			internal void Dispatch(EdgeClient client, byte[] data, int offset)
			{
				// get segment of data with the request result
				m_Result = new ArraySegment<byte>(data, offset, data.Length - offset);

				if (m_Callback == null)
				{
					return;
				}

				switch (m_Mode)
				{
					case RequestDispatchMode.Free:
						if (m_Callback != null)
						{
							m_Callback(this);
						}
						break;

					case RequestDispatchMode.GameThread:
						lock (client.m_CachedData)
						{
							// The callback is checked again when the deferred work runs, so a
							// Cancel between queueing and running suppresses it.
							client.m_CachedData.Enqueue(() =>
							{
								if (m_Callback != null)
								{
									m_Callback(this);
								}
							});
						}
						break;

					case RequestDispatchMode.GameThreadPaused:
						SyraLin.Application.Application.Current.ExecuteOnAppThread(() =>
						{
							if (m_Callback != null)
							{
								m_Callback(this);
							}
						}, true);
						break;
				}
			}

			internal ArraySegment<byte> GetResult()
			{
				return m_Result;
			}
		}

		[Flags]
		private enum MessageHeadFlags
		{
			Request = 0x01,
			Sequence = 0x02,
			Event = 0x04,
			Extended = 0x80
		};

		public enum RequestDispatchMode
		{
			Free,
			GameThread,
			GameThreadPaused,
		}

		public class Message
		{
			protected EdgeClient m_Client;
			protected uint m_RequestId;
			protected MemoryStream m_Buffer;
			protected BinaryWriter m_Writer;

			/// <summary>
			/// Header layout: one flag byte (Request, plus Sequence if asked for), then a uint
			/// sequence id for sequenced messages only, then the uint request id. Append calls add
			/// the payload after this header.
			/// </summary>
			public Message(EdgeClient client, bool sequence)
			{
				m_Client = client;
				m_Buffer = new MemoryStream();
				m_Writer = new BinaryWriter(m_Buffer);

				MessageHeadFlags flags = MessageHeadFlags.Request;

				if (sequence)
				{
					flags |= MessageHeadFlags.Sequence;
				}

                m_RequestId = client.GetNextRequestId();

				m_Writer.Write((byte)flags);

				if (sequence)
				{
                    m_Writer.Write(client.GetNextSequenceId());
				}

				m_Writer.Write(m_RequestId);
			}

			public void Append(bool value)
			{
				m_Writer.Write(value);
			}

			public void Append(byte value)
			{
				m_Writer.Write(value);
			}

			public void Append(Int16 value)
			{
				m_Writer.Write(value);
			}

			public void Append(Int32 value)
			{
				m_Writer.Write(value);
			}

			public void Append(UInt32 value)
			{
				m_Writer.Write(value);
			}

			public void Append(Int64 value)
			{
				m_Writer.Write(value);
			}

			public void Append(Single value)
			{
				m_Writer.Write(value);
			}

			/// <summary>
			/// Length prefix: 0xFE for null, one byte for lengths 0–253, 0xFF plus a UInt16 for
			/// 254–65534, and 0xFF, 0xFFFF plus an Int32 beyond that. For example, 300 bytes gives
			/// 0xFF followed by 300 as a UInt16. Lengths 254 and 255 need the long form because
			/// those byte values are the null and escape markers.
			/// </summary>
			public void Append(string value)
			{
				if (value == null)
				{
					m_Writer.Write((byte)0xFE);
				}
				else
				{
					byte[] temp = Encoding.UTF8.GetBytes((string)value);

					if (temp.Length >= 65535)
					{
						m_Writer.Write((byte)0xFF);
						m_Writer.Write((UInt16)65535);
						m_Writer.Write(temp.Length);
					}
					else if (temp.Length >= 254)
					{
						m_Writer.Write((byte)0xFF);
						m_Writer.Write((UInt16)temp.Length);
					}
					else
					{
						m_Writer.Write((byte)temp.Length);
					}

					m_Writer.Write(temp);
				}
			}

			/// <summary>
			/// Writes an Int32 length (-1 for null) followed by the raw bytes.
			/// </summary>
			public void Append(byte[] value)
			{
				if (value == null)
				{
					m_Writer.Write((Int32)(-1));
				}
				else
				{
					m_Writer.Write((Int32)value.Length);
					m_Writer.BaseStream.Write(value, 0, value.Length);
				}
			}

			/// <summary>
			/// ToArray copies the buffer at this call, so later Appends do not change the message
			/// that was sent.
			/// </summary>
			public ICancelableAssyncResult Send(AsyncCallback callback, object asyncState, RequestDispatchMode mode = RequestDispatchMode.GameThread)
			{
				return m_Client.Send(m_RequestId, m_Buffer.ToArray(), callback, asyncState, mode);
			}
		}

		/// <summary>
		/// Works only on results returned by Send; any other IAsyncResult makes the cast throw.
		/// </summary>
		public static ArraySegment<byte> GetResponseData(IAsyncResult result)
		{
			return ((Request)result).GetResult();
		}

		/// <summary>
		/// Reads the prefix written by Message.Append(string) and advances offset past both the
		/// prefix and the text.
		/// </summary>
		public static string ParseString(byte[] data, ref int offset)
		{
			int length = data[offset++];

			if (length == 0xFE)
			{
				return null;
			}
			else if (length == 0xFF)
			{
				length = BitConverter.ToUInt16(data, offset);
				offset += 2;
				if (length == 0xFFFF)
				{
					length = BitConverter.ToInt32(data, offset);
					offset += 4;
				}
			}

			string ret = Encoding.UTF8.GetString(data, offset, length);
			offset += length;

			return ret;
		}

		/// <summary>
		/// Each of these helpers reads at offset and advances it by the size of the value read.
		/// </summary>
		public static UInt32 ParseUInt32(byte[] data, ref int offset)
		{
			UInt32 ret = BitConverter.ToUInt32(data, offset);
			offset += 4;
			return ret;
		}

		public static Int16 ParseInt16(byte[] data, ref int offset)
		{
			Int16 ret = BitConverter.ToInt16(data, offset);
			offset += 2;
			return ret;
		}

		public static Int32 ParseInt32(byte[] data, ref int offset)
		{
			Int32 ret = BitConverter.ToInt32(data, offset);
			offset += 4;
			return ret;
		}

		public static Int64 ParseInt64(byte[] data, ref int offset)
		{
			Int64 ret = BitConverter.ToInt64(data, offset);
			offset += 8;
			return ret;
		}

		public static Boolean ParseBoolean(byte[] data, ref int offset)
		{
			Boolean ret = data[offset] != 0;
			offset += 1;
			return ret;
		}

		public static Byte ParseByte(byte[] data, ref int offset)
		{
			Byte ret = data[offset];
			offset += 1;
			return ret;
		}

		public static Single ParseSingle(byte[] data, ref int offset)
		{
			Single ret = BitConverter.ToSingle(data, offset);
			offset += 4;
			return ret;
		}

		public static Double ParseDouble(byte[] data, ref int offset)
		{
			Double ret = BitConverter.ToDouble(data, offset);
			offset += 8;
			return ret;
		}

		/// <summary>
		/// Reads 8 bytes of ticks followed by one byte for the DateTimeKind, 9 bytes in all.
		/// </summary>
		public static DateTime ParseDateTime(byte[] data, ref int offset)
		{
			DateTime ret = new DateTime(BitConverter.ToInt64(data, offset), (DateTimeKind)data[offset + 8]);
			offset += 9;
			return ret;
		}
	}
}
