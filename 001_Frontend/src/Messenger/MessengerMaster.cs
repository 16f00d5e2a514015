/*
 * Wraps an EdgeClient as a messenger protocol client. The constructor registers one parser per
 * incoming event id, and each parser decodes its payload and raises the matching C# event.
 * Outgoing calls come in Begin/End pairs: a Begin method appends a request id and its arguments to
 * a new message and sends it, and the matching End method decodes the response bytes into an int
 * or a data object. All decoding goes through the static Parse helpers. These read a one-byte
 * presence flag before each object or array and advance one offset passed by reference, so fields
 * must be read in the order they appear on the wire.
 */
using System;

namespace Messenger
{
	#region Messenger Master
	/// <summary>
	/// Holds a single EdgeClient from construction on; every event registration and every outgoing
	/// request goes through it.
	/// </summary>
	public class MessengerMaster
	{
		public delegate void NewChannel(ChannelData _data);
		public event NewChannel OnNewChannel;
		/// <summary>
		/// EdgeClient calls this for its registered event id. When no handler is attached the
		/// payload is never parsed, so a malformed payload only throws while something is
		/// listening.
		/// </summary>
		private void ParseNewChannel(byte[] data, int offset)
		{
			if (this.OnNewChannel != null)
			{
				// offset arrives by value from EdgeClient and is advanced locally through the ref
				// call, so the caller's copy is left as it was.
				this.OnNewChannel(MessengerMaster.ParseMessenger_ChannelData(data, ref offset));
			}
		}
		public delegate void LeftChannel(long _iChannelId);
		public event LeftChannel OnLeftChannel;
		private void ParseLeftChannel(byte[] data, int offset)
		{
			if (this.OnLeftChannel != null)
			{
				// This payload is a bare Int64 channel id with no presence flag in front of it,
				// unlike the object payloads above.
				this.OnLeftChannel(SyraLin.Network.EdgeClient.ParseInt64(data, ref offset));
			}
		}
		public delegate void ChannelDataChanged(ChannelData _data);
		public event ChannelDataChanged OnChannelDataChanged;
		private void ParseChannelDataChanged(byte[] data, int offset)
		{
			if (this.OnChannelDataChanged != null)
			{
				this.OnChannelDataChanged(MessengerMaster.ParseMessenger_ChannelData(data, ref offset));
			}
		}
		public delegate void ChannelOldestLastSeenChanged(long _iChannelId, DateTime _oldestLastSeen);
		public event ChannelOldestLastSeenChanged OnChannelOldestLastSeenChanged;
		private void ParseChannelOldestLastSeenChanged(byte[] data, int offset)
		{
			if (this.OnChannelOldestLastSeenChanged != null)
			{
				// C# evaluates arguments left to right, so the Int64 id is read before the
				// DateTime and both share the advancing offset. Swapping the arguments would
				// misread the payload.
				this.OnChannelOldestLastSeenChanged(SyraLin.Network.EdgeClient.ParseInt64(data, ref offset), SyraLin.Network.EdgeClient.ParseDateTime(data, ref offset));
			}
		}
		public delegate void NewMessage(MessageData _data);
		public event NewMessage OnNewMessage;
		private void ParseNewMessage(byte[] data, int offset)
		{
			if (this.OnNewMessage != null)
			{
				this.OnNewMessage(MessengerMaster.ParseMessenger_MessageData(data, ref offset));
			}
		}
		public delegate void NewParticipant(long _iChannelId, ParticipantData[] _newParticipant);
		public event NewParticipant OnNewParticipant;
		private void ParseNewParticipant(byte[] data, int offset)
		{
			if (this.OnNewParticipant != null)
			{
				// The channel id is read first, then a flag-prefixed participant array, which
				// comes back null when its flag byte is zero.
				this.OnNewParticipant(SyraLin.Network.EdgeClient.ParseInt64(data, ref offset), MessengerMaster.ParseParticipantDataArray(data, ref offset));
			}
		}
		public delegate void ParticipantLeft(ParticipantData _participant);
		public event ParticipantLeft OnParticipantLeft;
		private void ParseParticipantLeft(byte[] data, int offset)
		{
			if (this.OnParticipantLeft != null)
			{
				this.OnParticipantLeft(MessengerMaster.ParseMessenger_ParticipantData(data, ref offset));
			}
		}
		public delegate void StartSession(ChannelData[] _lChannelData, PlayerRelationData[] _lRelations);
		public event StartSession OnStartSession;
		private void ParseStartSession(byte[] data, int offset)
		{
			if (this.OnStartSession != null)
			{
				// The channel array is parsed completely before the relation array begins, because
				// both advance the same offset; either one can be null.
				this.OnStartSession(MessengerMaster.ParseChannelDataArray(data, ref offset), MessengerMaster.ParsePlayerRelationDataArray(data, ref offset));
			}
		}
		public delegate void InteractionUpdated(InteractionData _interactionData);
		public event InteractionUpdated OnInteractionUpdated;
		private void ParseInteractionUpdated(byte[] data, int offset)
		{
			if (this.OnInteractionUpdated != null)
			{
				this.OnInteractionUpdated(MessengerMaster.ParseMessenger_InteractionData(data, ref offset));
			}
		}
		public delegate void PlayerRelationAdded(PlayerRelationData _relationData);
		public event PlayerRelationAdded OnPlayerRelationAdded;
		private void ParsePlayerRelationAdded(byte[] data, int offset)
		{
			if (this.OnPlayerRelationAdded != null)
			{
				this.OnPlayerRelationAdded(MessengerMaster.ParseMessenger_PlayerRelationData(data, ref offset));
			}
		}
		public delegate void PlayerRelationRemoved(PlayerRelationData _relationData);
		public event PlayerRelationRemoved OnPlayerRelationRemoved;
		private void ParsePlayerRelationRemoved(byte[] data, int offset)
		{
			if (this.OnPlayerRelationRemoved != null)
			{
				this.OnPlayerRelationRemoved(MessengerMaster.ParseMessenger_PlayerRelationData(data, ref offset));
			}
		}
		/// <summary>
		/// Set once in the constructor and used to build every outgoing message.
		/// </summary>
		private SyraLin.Network.EdgeClient m_Client;
		public MessengerMaster(SyraLin.Network.EdgeClient client)
		{
			this.m_Client = client;
			// Each call maps a fixed event id to one parser with GameThread dispatch, so every
			// event above is raised on that thread. An id that does not match the incoming event
			// id means the handler is never called.
			this.m_Client.RegisterEventParser(2649932350u, new SyraLin.Network.ParseEvent(this.ParseNewChannel), SyraLin.Network.EventDispatchMode.GameThread);
			this.m_Client.RegisterEventParser(1123371853u, new SyraLin.Network.ParseEvent(this.ParseLeftChannel), SyraLin.Network.EventDispatchMode.GameThread);
			this.m_Client.RegisterEventParser(67698645u, new SyraLin.Network.ParseEvent(this.ParseChannelDataChanged), SyraLin.Network.EventDispatchMode.GameThread);
			this.m_Client.RegisterEventParser(2510951380u, new SyraLin.Network.ParseEvent(this.ParseChannelOldestLastSeenChanged), SyraLin.Network.EventDispatchMode.GameThread);
			this.m_Client.RegisterEventParser(1176100752u, new SyraLin.Network.ParseEvent(this.ParseNewMessage), SyraLin.Network.EventDispatchMode.GameThread);
			this.m_Client.RegisterEventParser(2448075783u, new SyraLin.Network.ParseEvent(this.ParseNewParticipant), SyraLin.Network.EventDispatchMode.GameThread);
			this.m_Client.RegisterEventParser(2061792716u, new SyraLin.Network.ParseEvent(this.ParseParticipantLeft), SyraLin.Network.EventDispatchMode.GameThread);
			this.m_Client.RegisterEventParser(303319766u, new SyraLin.Network.ParseEvent(this.ParseStartSession), SyraLin.Network.EventDispatchMode.GameThread);
			this.m_Client.RegisterEventParser(670106878u, new SyraLin.Network.ParseEvent(this.ParseInteractionUpdated), SyraLin.Network.EventDispatchMode.GameThread);
			this.m_Client.RegisterEventParser(977916803u, new SyraLin.Network.ParseEvent(this.ParsePlayerRelationAdded), SyraLin.Network.EventDispatchMode.GameThread);
			this.m_Client.RegisterEventParser(2117302142u, new SyraLin.Network.ParseEvent(this.ParsePlayerRelationRemoved), SyraLin.Network.EventDispatchMode.GameThread);
		}
		public SyraLin.Network.ICancelableAssyncResult BeginClientReady(AsyncCallback callback, object asyncState)
		{
			// Every request here is built the same way: a new message, the request id, then the
			// arguments. The order of the Append calls defines the byte layout of the request.
			SyraLin.Network.EdgeClient.Message message = this.m_Client.BeginNewMessage(false);
			message.Append(3826355533u);
			return message.Send(callback, asyncState, SyraLin.Network.EdgeClient.RequestDispatchMode.GameThread);
		}
		/// <summary>
		/// Reads nothing from the result, since this request hands no value back to the caller.
		/// </summary>
		public void EndClientReady(IAsyncResult result)
		{
		}
		public SyraLin.Network.ICancelableAssyncResult BeginAddRecentInteraction(long _iOtherPlayerId, byte _interactionType, AsyncCallback callback, object asyncState)
		{
			SyraLin.Network.EdgeClient.Message message = this.m_Client.BeginNewMessage(false);
			// The other player's id comes before the interaction type here; BeginAddPlayerRelation
			// uses the opposite order for its byte and id.
			message.Append(1524747036);
			message.Append(_iOtherPlayerId);
			message.Append(_interactionType);
			return message.Send(callback, asyncState, SyraLin.Network.EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndAddRecentInteraction(IAsyncResult result)
		{
			// The response bytes sit inside the segment's array starting at its Offset, so parsing
			// starts there and not at index zero.
			ArraySegment<byte> responseData = SyraLin.Network.EdgeClient.GetResponseData(result);
			int offset = responseData.Offset;

			// The result is a raw Int32 with no presence flag in front of it, unlike the object
			// results returned by other End methods.
			return SyraLin.Network.EdgeClient.ParseInt32(responseData.Array, ref offset);
		}
		public SyraLin.Network.ICancelableAssyncResult BeginGetRecentInteractions(AsyncCallback callback, object asyncState)
		{
			SyraLin.Network.EdgeClient.Message message = this.m_Client.BeginNewMessage(false);
			message.Append(1777846294);
			return message.Send(callback, asyncState, SyraLin.Network.EdgeClient.RequestDispatchMode.GameThread);
		}
		public InteractionData[] EndGetRecentInteractions(IAsyncResult result)
		{
			ArraySegment<byte> responseData = SyraLin.Network.EdgeClient.GetResponseData(result);
			int offset = responseData.Offset;

			// Returns null when the array's flag byte is zero; otherwise returns an array whose
			// individual entries may also be null.
			return MessengerMaster.ParseInteractionDataArray(responseData.Array, ref offset);
		}
		public SyraLin.Network.ICancelableAssyncResult BeginGetAllChannelMessages(long _iChannelId, AsyncCallback callback, object asyncState)
		{
			SyraLin.Network.EdgeClient.Message message = this.m_Client.BeginNewMessage(false);
			message.Append(4240407213u);
			message.Append(_iChannelId);
			return message.Send(callback, asyncState, SyraLin.Network.EdgeClient.RequestDispatchMode.GameThread);
		}
		public MessageData[] EndGetAllChannelMessages(IAsyncResult result)
		{
			ArraySegment<byte> responseData = SyraLin.Network.EdgeClient.GetResponseData(result);
			int offset = responseData.Offset;

			return MessengerMaster.ParseMessageDataArray(responseData.Array, ref offset);
		}
		public SyraLin.Network.ICancelableAssyncResult BeginCreateConversationChannel(long _iOtherPlayerId, string _initialMessage, AsyncCallback callback, object asyncState)
		{
			SyraLin.Network.EdgeClient.Message message = this.m_Client.BeginNewMessage(false);
			message.Append(2186892281u);
			message.Append(_iOtherPlayerId);
			// The string is appended after the player id, so the id occupies a fixed position at
			// the start of the arguments.
			message.Append(_initialMessage);
			return message.Send(callback, asyncState, SyraLin.Network.EdgeClient.RequestDispatchMode.GameThread);
		}
		public CreateChannelResult EndCreateConversationChannel(IAsyncResult result)
		{
			ArraySegment<byte> responseData = SyraLin.Network.EdgeClient.GetResponseData(result);
			int offset = responseData.Offset;

			// The result object is flag-prefixed, so a zero first byte yields null instead of a
			// CreateChannelResult.
			return MessengerMaster.ParseMessenger_CreateChannelResult(responseData.Array, ref offset);
		}
		public SyraLin.Network.ICancelableAssyncResult BeginCreateGroupChannel(long[] _playerIds, string _channelName, AsyncCallback callback, object asyncState)
		{
			SyraLin.Network.EdgeClient.Message message = this.m_Client.BeginNewMessage(false);
			message.Append(2133632759);

			// A null list is sent as count -1 with no elements, which keeps it distinct from an
			// empty list sent as count 0. For { 5, 9 } the message holds 2, then 5, then 9.
			if (_playerIds == null)
			{
				message.Append(-1);
			}
			else
			{
				message.Append(_playerIds.Length);

				foreach (long item in _playerIds)
				{
					message.Append(item);
				}
			}

			// The channel name follows the id list, so where it lands in the message depends on
			// how many ids were appended before it.
			message.Append(_channelName);

			return message.Send(callback, asyncState, SyraLin.Network.EdgeClient.RequestDispatchMode.GameThread);
		}
		public CreateChannelResult EndCreateGroupChannel(IAsyncResult result)
		{
			ArraySegment<byte> responseData = SyraLin.Network.EdgeClient.GetResponseData(result);
			int offset = responseData.Offset;

			return MessengerMaster.ParseMessenger_CreateChannelResult(responseData.Array, ref offset);
		}
		public SyraLin.Network.ICancelableAssyncResult BeginAddParticipantToGroupChannel(long _iChannelId, long[] _playerIds, AsyncCallback callback, object asyncState)
		{
			SyraLin.Network.EdgeClient.Message message = this.m_Client.BeginNewMessage(false);
			message.Append(1219599057);
			message.Append(_iChannelId);

			// Uses the same -1 convention for a null id list as BeginCreateGroupChannel, written
			// after the channel id.
			if (_playerIds == null)
			{
				message.Append(-1);
			}
			else
			{
				message.Append(_playerIds.Length);

				foreach (long item in _playerIds)
				{
					message.Append(item);
				}
			}

			return message.Send(callback, asyncState, SyraLin.Network.EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndAddParticipantToGroupChannel(IAsyncResult result)
		{
			ArraySegment<byte> responseData = SyraLin.Network.EdgeClient.GetResponseData(result);
			int offset = responseData.Offset;

			return SyraLin.Network.EdgeClient.ParseInt32(responseData.Array, ref offset);
		}
		public SyraLin.Network.ICancelableAssyncResult BeginSendMessage(long _iChannelId, string _messageContent, AsyncCallback callback, object asyncState)
		{
			SyraLin.Network.EdgeClient.Message message = this.m_Client.BeginNewMessage(false);
			message.Append(3898804822u);
			message.Append(_iChannelId);
			message.Append(_messageContent);
			return message.Send(callback, asyncState, SyraLin.Network.EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndSendMessage(IAsyncResult result)
		{
			ArraySegment<byte> responseData = SyraLin.Network.EdgeClient.GetResponseData(result);
			int offset = responseData.Offset;

			return SyraLin.Network.EdgeClient.ParseInt32(responseData.Array, ref offset);
		}
		public SyraLin.Network.ICancelableAssyncResult BeginLeaveChannel(long _iChannelId, AsyncCallback callback, object asyncState)
		{
			SyraLin.Network.EdgeClient.Message message = this.m_Client.BeginNewMessage(false);
			message.Append(2788356919u);
			message.Append(_iChannelId);
			return message.Send(callback, asyncState, SyraLin.Network.EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndLeaveChannel(IAsyncResult result)
		{
			ArraySegment<byte> responseData = SyraLin.Network.EdgeClient.GetResponseData(result);
			int offset = responseData.Offset;

			return SyraLin.Network.EdgeClient.ParseInt32(responseData.Array, ref offset);
		}
		public SyraLin.Network.ICancelableAssyncResult BeginStartViewingChannel(long _iChannelId, AsyncCallback callback, object asyncState)
		{
			SyraLin.Network.EdgeClient.Message message = this.m_Client.BeginNewMessage(false);
			message.Append(1802866115);
			message.Append(_iChannelId);
			return message.Send(callback, asyncState, SyraLin.Network.EdgeClient.RequestDispatchMode.GameThread);
		}
		/// <summary>
		/// The view result is flag-prefixed like the channel-creation result, so it can come back
		/// null.
		/// </summary>
		public ViewChannelResult EndStartViewingChannel(IAsyncResult result)
		{
			ArraySegment<byte> responseData = SyraLin.Network.EdgeClient.GetResponseData(result);
			int offset = responseData.Offset;

			return MessengerMaster.ParseMessenger_ViewChannelResult(responseData.Array, ref offset);
		}
		public SyraLin.Network.ICancelableAssyncResult BeginStopViewingChannel(long _iChannelId, AsyncCallback callback, object asyncState)
		{
			SyraLin.Network.EdgeClient.Message message = this.m_Client.BeginNewMessage(false);
			message.Append(70901408);
			message.Append(_iChannelId);
			return message.Send(callback, asyncState, SyraLin.Network.EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndStopViewingChannel(IAsyncResult result)
		{
			ArraySegment<byte> responseData = SyraLin.Network.EdgeClient.GetResponseData(result);
			int offset = responseData.Offset;

			return SyraLin.Network.EdgeClient.ParseInt32(responseData.Array, ref offset);
		}
		public SyraLin.Network.ICancelableAssyncResult BeginChangeChannelName(long _iChannelId, string _name, AsyncCallback callback, object asyncState)
		{
			SyraLin.Network.EdgeClient.Message message = this.m_Client.BeginNewMessage(false);
			message.Append(3564801514u);
			message.Append(_iChannelId);
			message.Append(_name);
			return message.Send(callback, asyncState, SyraLin.Network.EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndChangeChannelName(IAsyncResult result)
		{
			ArraySegment<byte> responseData = SyraLin.Network.EdgeClient.GetResponseData(result);
			int offset = responseData.Offset;

			return SyraLin.Network.EdgeClient.ParseInt32(responseData.Array, ref offset);
		}
		/// <summary>
		/// Arguments go out as channel id, option id and then the boolean value, in that order.
		/// </summary>
		public SyraLin.Network.ICancelableAssyncResult BeginChangeChannelOption(long _iChannelId, int _iOptionId, bool _bValue, AsyncCallback callback, object asyncState)
		{
			SyraLin.Network.EdgeClient.Message message = this.m_Client.BeginNewMessage(false);
			message.Append(1934349166);
			message.Append(_iChannelId);
			message.Append(_iOptionId);
			message.Append(_bValue);
			return message.Send(callback, asyncState, SyraLin.Network.EdgeClient.RequestDispatchMode.GameThread);
		}
		/// <summary>
		/// The relation type byte is appended before the other player's id, the reverse of the
		/// argument order in BeginAddRecentInteraction.
		/// </summary>
		public SyraLin.Network.ICancelableAssyncResult BeginAddPlayerRelation(byte _iRelationType, long _iOtherPlayerId, AsyncCallback callback, object asyncState)
		{
			SyraLin.Network.EdgeClient.Message message = this.m_Client.BeginNewMessage(false);
			message.Append(553670590);
			message.Append(_iRelationType);
			message.Append(_iOtherPlayerId);
			return message.Send(callback, asyncState, SyraLin.Network.EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndAddPlayerRelation(IAsyncResult result)
		{
			ArraySegment<byte> responseData = SyraLin.Network.EdgeClient.GetResponseData(result);
			int offset = responseData.Offset;

			return SyraLin.Network.EdgeClient.ParseInt32(responseData.Array, ref offset);
		}
		public SyraLin.Network.ICancelableAssyncResult BeginRemovePlayerRelation(byte _iRelationType, long _iOtherPlayerId, AsyncCallback callback, object asyncState)
		{
			SyraLin.Network.EdgeClient.Message message = this.m_Client.BeginNewMessage(false);
			// Takes the same arguments in the same order as BeginAddPlayerRelation; only the
			// request id differs.
			message.Append(3392384092u);
			message.Append(_iRelationType);
			message.Append(_iOtherPlayerId);
			return message.Send(callback, asyncState, SyraLin.Network.EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndRemovePlayerRelation(IAsyncResult result)
		{
			ArraySegment<byte> responseData = SyraLin.Network.EdgeClient.GetResponseData(result);
			int offset = responseData.Offset;

			return SyraLin.Network.EdgeClient.ParseInt32(responseData.Array, ref offset);
		}
		/// <summary>
		/// Throws when count is negative or larger than the bytes left after offset. With 20 bytes,
		/// offset 9 and count 12, 12 &gt; 11 throws before any array is allocated, so a corrupt
		/// count cannot trigger a huge allocation.
		/// </summary>
		private static void CheckArrayLength(byte[] data, int offset, int count)
		{
			// every element takes at least its one-byte presence flag
			if (count < 0 || count > data.Length - offset)
			{
				throw new IndexOutOfRangeException();
			}
		}
		internal static ChannelData ParseMessenger_ChannelData(byte[] data, ref int offset)
		{
			// A zero flag byte means null. Any nonzero byte means a ChannelData follows, and its
			// constructor takes the same offset by reference to continue reading.
			if (data[offset++] == 0)
			{
				return null;
			}
			else
			{
				return new ChannelData(data, ref offset);
			}
		}
		internal static MessageData ParseMessenger_MessageData(byte[] data, ref int offset)
		{
			// Follows the same flag rule as ParseMessenger_ChannelData; messages inside
			// ParseMessageDataArray are each read through here.
			if (data[offset++] == 0)
			{
				return null;
			}
			else
			{
				return new MessageData(data, ref offset);
			}
		}
		internal static ParticipantData[] ParseParticipantDataArray(byte[] data, ref int offset)
		{
			if (data[offset++] == 0)
			{
				return null;
			}
			else
			{
				// After the presence flag, four bytes are passed over and the next four are read
				// as the element count. BitConverter uses the machine's byte order. offset then
				// points at the first element.
				offset += 4;
				int count = BitConverter.ToInt32(data, offset);
				offset += 4;
				// The count is checked before allocating. A count of 0 yields an empty array
				// rather than null, so the flag byte is the only source of a null result.
				MessengerMaster.CheckArrayLength(data, offset, count);
				ParticipantData[] participants = new ParticipantData[count];

				// Each element carries its own presence flag, so single entries can be null even
				// inside a non-null array.
				for (int i = 0; i < count; i++)
				{
					participants[i] = MessengerMaster.ParseMessenger_ParticipantData(data, ref offset);
				}

				return participants;
			}
		}
		internal static ParticipantData ParseMessenger_ParticipantData(byte[] data, ref int offset)
		{
			// A participant removed through the left event and the entries of a participant array
			// are both decoded here, so they share one layout.
			if (data[offset++] == 0)
			{
				return null;
			}
			else
			{
				return new ParticipantData(data, ref offset);
			}
		}
		internal static ChannelData[] ParseChannelDataArray(byte[] data, ref int offset)
		{
			if (data[offset++] == 0)
			{
				return null;
			}
			else
			{
				// Uses the same layout as the participant array: a flag, four bytes passed over,
				// an Int32 count, then flagged elements.
				offset += 4;
				int count = BitConverter.ToInt32(data, offset);
				offset += 4;
				MessengerMaster.CheckArrayLength(data, offset, count);
				ChannelData[] channels = new ChannelData[count];

				for (int i = 0; i < count; i++)
				{
					// Channels are read one after another from the shared offset, so each
					// ChannelData constructor must consume exactly its own bytes for the next one
					// to line up.
					channels[i] = MessengerMaster.ParseMessenger_ChannelData(data, ref offset);
				}

				return channels;
			}
		}
		internal static PlayerRelationData[] ParsePlayerRelationDataArray(byte[] data, ref int offset)
		{
			if (data[offset++] == 0)
			{
				return null;
			}
			else
			{
				// Used while parsing a session start right after the channel array, so it begins
				// wherever that array's last element left offset.
				offset += 4;
				int count = BitConverter.ToInt32(data, offset);
				offset += 4;
				MessengerMaster.CheckArrayLength(data, offset, count);
				PlayerRelationData[] relations = new PlayerRelationData[count];

				for (int i = 0; i < count; i++)
				{
					relations[i] = MessengerMaster.ParseMessenger_PlayerRelationData(data, ref offset);
				}

				return relations;
			}
		}
		internal static InteractionData ParseMessenger_InteractionData(byte[] data, ref int offset)
		{
			// Decodes both single interaction updates and the entries of the recent-interactions
			// array.
			if (data[offset++] == 0)
			{
				return null;
			}
			else
			{
				return new InteractionData(data, ref offset);
			}
		}
		internal static PlayerRelationData ParseMessenger_PlayerRelationData(byte[] data, ref int offset)
		{
			// Both the added and the removed relation events decode through here, so they share
			// one payload layout.
			if (data[offset++] == 0)
			{
				return null;
			}
			else
			{
				return new PlayerRelationData(data, ref offset);
			}
		}
		internal static InteractionData[] ParseInteractionDataArray(byte[] data, ref int offset)
		{
			if (data[offset++] == 0)
			{
				return null;
			}
			else
			{
				// Same flag, skipped bytes and count sequence as the other array parsers,
				// validated by CheckArrayLength before allocation.
				offset += 4;
				int count = BitConverter.ToInt32(data, offset);
				offset += 4;
				MessengerMaster.CheckArrayLength(data, offset, count);
				InteractionData[] interactions = new InteractionData[count];

				for (int i = 0; i < count; i++)
				{
					interactions[i] = MessengerMaster.ParseMessenger_InteractionData(data, ref offset);
				}

				return interactions;
			}
		}
		internal static MessageData[] ParseMessageDataArray(byte[] data, ref int offset)
		{
			if (data[offset++] == 0)
			{
				return null;
			}
			else
			{
				// Returns the whole list for a channel in one array; any element whose flag byte
				// is zero stays null.
				offset += 4;
				int count = BitConverter.ToInt32(data, offset);
				offset += 4;
				MessengerMaster.CheckArrayLength(data, offset, count);
				MessageData[] messages = new MessageData[count];

				for (int i = 0; i < count; i++)
				{
					messages[i] = MessengerMaster.ParseMessenger_MessageData(data, ref offset);
				}

				return messages;
			}
		}
		internal static CreateChannelResult ParseMessenger_CreateChannelResult(byte[] data, ref int offset)
		{
			// Serves both conversation and group channel creation, so both responses share this
			// layout.
			if (data[offset++] == 0)
			{
				return null;
			}
			else
			{
				return new CreateChannelResult(data, ref offset);
			}
		}
		internal static ViewChannelResult ParseMessenger_ViewChannelResult(byte[] data, ref int offset)
		{
			// A zero flag byte yields null; otherwise ViewChannelResult reads its fields from the
			// offset just past the flag.
			if (data[offset++] == 0)
			{
				return null;
			}
			else
			{
				return new ViewChannelResult(data, ref offset);
			}
		}
	}
	#endregion
}
