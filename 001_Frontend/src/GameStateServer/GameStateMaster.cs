/*
 * Turns game-state traffic over an EdgeClient into typed calls and events. Each Begin method
 * starts a message, appends a numeric request identifier and then its arguments in a fixed order,
 * and sends it with a callback. The matching End method takes the completed IAsyncResult, gets the
 * response bytes and decodes them. In the other direction, the constructor registers one parser
 * per event identifier, and each parser decodes its payload and raises a public event. All
 * decoding uses the static helpers near the end, which share one rule: a leading zero byte means
 * null, and a by-ref offset moves forward past each value read.
 */
using System;
using System.Linq;

using Simulation;
using Simulation.Communication;
using SyraLin.Network;

namespace GameStateServer
{
	/// <summary>
	/// Keeps no state of its own beyond the client reference, so every request, response and event
	/// passes through the single EdgeClient handed to the constructor. Each Begin call returns its
	/// own result object, and that object is what the matching End call decodes. Passing a result
	/// from one request to a different End method would decode its bytes with the wrong layout.
	/// </summary>
	public class GameStateMaster
	{
		/// <summary>
		/// Receives the Int64 read first from the event payload and the CombatStateData decoded
		/// right after it. _stateData is null when that part's presence byte is zero, so handlers
		/// must allow for it.
		/// </summary>
		public delegate void CombatProgressUpdate(long _combatIdDb, CombatStateData _stateData);
		/// <summary>
		/// Handlers of the byte[] delegates receive the payload exactly as ParseByteArray returns
		/// it: a new array copied out of the message buffer, or null when the presence byte is
		/// zero. Nothing in this class decodes the contents further.
		/// </summary>
		public delegate void ContinentMapUpdate(byte[] data);
		/// <summary>
		/// Receives the single Int32 that EdgeClient.ParseInt32 reads from the payload, passed on
		/// as a plain int.
		/// </summary>
		public delegate void ForceDisconnect(int reason);
		/// <summary>
		/// Receives the single Int64 read from the payload, which is the only value parsed for this
		/// event.
		/// </summary>
		public delegate void GameConnected(long ownPlayerId);
		public delegate void GameStateUpdate(byte[] data);
		public delegate void OwnerMapUpdate(byte[] data);
		public delegate void RegionActionMapUpdate(byte[] data);
		public delegate void RegionMapUpdate(byte[] data);
		public delegate void RegionUpdate(byte[] data);
		/// <summary>
		/// The added and removed notifications each carry one Int64 and no other data.
		/// </summary>
		public delegate void SupportAdded(long id);
		/// <summary>
		/// Receives the array from ParseInt64Array, which is null rather than empty when the
		/// presence byte is zero, and has zero elements when the encoded length is 0.
		/// </summary>
		public delegate void SupportList(long[] ids);
		public delegate void SupportRemoved(long id);
		public delegate void UserUpdate(byte[] data);

		/// <summary>
		/// An event is raised only from its parser below, and only after the client delivers a
		/// message with the identifier registered for that parser in the constructor. While an
		/// event has no handlers its payload is not decoded at all, so events that arrive before
		/// subscribers attach are dropped rather than queued.
		/// </summary>
		public event GameConnected					OnGameConnected;
		public event GameStateUpdate				OnGameStateUpdate;
		public event UserUpdate						OnUserUpdate;
		public event RegionUpdate					OnRegionUpdate;
		public event CombatProgressUpdate			OnCombatProgressUpdate;
		public event ForceDisconnect				OnForceDisconnect;
		public event OwnerMapUpdate					OnOwnerMapUpdate;
		public event RegionMapUpdate				OnRegionMapUpdate;
		public event RegionActionMapUpdate			OnRegionActionMapUpdate;
		public event ContinentMapUpdate				OnContinentMapUpdate;
		public event SupportList					OnSupportList;
		public event SupportAdded					OnSupportAdded;
		public event SupportRemoved					OnSupportRemoved;

		/// <summary>
		/// Has the ParseEvent shape the client calls with the whole message buffer and the
		/// payload's start. The offset parameter is a copy, so reading through ref offset moves
		/// only this method's local position and never the client's.
		/// </summary>
		private void ParseGameConnected(byte[] data, int offset)
		{
			// The null test skips both the call and the decoding when no handler is attached; the
			// same pattern repeats in every parser below.
			if(OnGameConnected != null)
			{
				OnGameConnected(EdgeClient.ParseInt64(data, ref offset));
			}
		}
		/// <summary>
		/// The whole payload is one nullable byte array; with a nonzero presence byte and a stored
		/// length of 3, the handler gets a new three-byte array.
		/// </summary>
		private void ParseGameStateUpdate(byte[] data, int offset)
		{
			if(OnGameStateUpdate != null)
			{
				OnGameStateUpdate(ParseByteArray(data, ref offset));
			}
		}
		/// <summary>
		/// Same layout as the game-state update: a presence byte, four unread bytes, a length and
		/// that many bytes, handed over without further decoding.
		/// </summary>
		private void ParseUserUpdate(byte[] data, int offset)
		{
			if(OnUserUpdate != null)
			{
				OnUserUpdate(ParseByteArray(data, ref offset));
			}
		}
		/// <summary>
		/// Region updates also arrive as one opaque byte array; an empty array, from an encoded
		/// length of 0, and null are distinct cases for the handler.
		/// </summary>
		private void ParseRegionUpdate(byte[] data, int offset)
		{
			if(OnRegionUpdate != null)
			{
				OnRegionUpdate(ParseByteArray(data, ref offset));
			}
		}
		/// <summary>
		/// Reads two values in sequence from one offset: the Int64 first, then the CombatStateData
		/// starting at the byte after it.
		/// </summary>
		private void ParseCombatProgressUpdate(byte[] data, int offset)
		{
			if(OnCombatProgressUpdate != null)
			{
				// C# evaluates arguments left to right, so the Int64 is read and offset advanced
				// before the combat data parser starts; reading the state data first would start
				// it eight bytes too early.
				OnCombatProgressUpdate(EdgeClient.ParseInt64(data, ref offset), ParseGameStateServer_CombatStateData(data, ref offset));
			}
		}
		/// <summary>
		/// The reason arrives as one Int32 and is passed through without mapping it to any named
		/// value.
		/// </summary>
		private void ParseForceDisconnect(byte[] data, int offset)
		{
			if(OnForceDisconnect != null)
			{
				OnForceDisconnect(EdgeClient.ParseInt32(data, ref offset));
			}
		}
		/// <summary>
		/// The owner, region, region-action and continent map parsers below share one shape: each
		/// hands a nullable byte array to its event and leaves interpretation to the handler.
		/// </summary>
		private void ParseOwnerMapUpdate(byte[] data, int offset)
		{
			if(OnOwnerMapUpdate != null)
			{
				OnOwnerMapUpdate(ParseByteArray(data, ref offset));
			}
		}
		private void ParseRegionMapUpdate(byte[] data, int offset)
		{
			if(OnRegionMapUpdate != null)
			{
				OnRegionMapUpdate(ParseByteArray(data, ref offset));
			}
		}
		private void ParseRegionActionMapUpdate(byte[] data, int offset)
		{
			if(OnRegionActionMapUpdate != null)
			{
				OnRegionActionMapUpdate(ParseByteArray(data, ref offset));
			}
		}
		private void ParseContinentMapUpdate(byte[] data, int offset)
		{
			if(OnContinentMapUpdate != null)
			{
				OnContinentMapUpdate(ParseByteArray(data, ref offset));
			}
		}
		/// <summary>
		/// Decodes a length-prefixed block of Int64 values in one copy; a zero presence byte gives
		/// the handler null.
		/// </summary>
		private void ParseSupportList(byte[] data, int offset)
		{
			if(OnSupportList != null)
			{
				OnSupportList(ParseInt64Array(data, ref offset));
			}
		}
		/// <summary>
		/// The added and removed parsers read exactly one Int64 each; any bytes after it in the
		/// payload are left unread.
		/// </summary>
		private void ParseSupportAdded(byte[] data, int offset)
		{
			if(OnSupportAdded != null)
			{
				OnSupportAdded(EdgeClient.ParseInt64(data, ref offset));
			}
		}
		private void ParseSupportRemoved(byte[] data, int offset)
		{
			if(OnSupportRemoved != null)
			{
				OnSupportRemoved(EdgeClient.ParseInt64(data, ref offset));
			}
		}

		/// <summary>
		/// Set once in the constructor and never reassigned, so an instance stays bound to the
		/// client it was built with; every Begin method starts its message from it.
		/// </summary>
		private EdgeClient	m_Client;

		/// <summary>
		/// Registers all thirteen event parsers before returning, so the instance is live as soon
		/// as it exists; events delivered before any handler is attached reach the null checks and
		/// are dropped.
		/// </summary>
		public GameStateMaster(EdgeClient client)
		{
			m_Client = client;
			// Each numeric identifier selects the parser for one event and must match what the
			// sender writes for that event; every registration here asks for
			// EventDispatchMode.GameThread.
			m_Client.RegisterEventParser(164313633, new ParseEvent(this.ParseGameConnected), EventDispatchMode.GameThread);
			m_Client.RegisterEventParser(1114636087, new ParseEvent(this.ParseGameStateUpdate), EventDispatchMode.GameThread);
			m_Client.RegisterEventParser(2729178818, new ParseEvent(this.ParseUserUpdate), EventDispatchMode.GameThread);
			m_Client.RegisterEventParser(1747163863, new ParseEvent(this.ParseRegionUpdate), EventDispatchMode.GameThread);
			m_Client.RegisterEventParser(1158897521, new ParseEvent(this.ParseCombatProgressUpdate), EventDispatchMode.GameThread);
			m_Client.RegisterEventParser(1139004778, new ParseEvent(this.ParseForceDisconnect), EventDispatchMode.GameThread);
			m_Client.RegisterEventParser(3992651635, new ParseEvent(this.ParseOwnerMapUpdate), EventDispatchMode.GameThread);
			m_Client.RegisterEventParser(2260176879, new ParseEvent(this.ParseRegionMapUpdate), EventDispatchMode.GameThread);
			m_Client.RegisterEventParser(484072843, new ParseEvent(this.ParseRegionActionMapUpdate), EventDispatchMode.GameThread);
			m_Client.RegisterEventParser(1024233418, new ParseEvent(this.ParseContinentMapUpdate), EventDispatchMode.GameThread);
			m_Client.RegisterEventParser(3764003221, new ParseEvent(this.ParseSupportList), EventDispatchMode.GameThread);
			m_Client.RegisterEventParser(2575708329, new ParseEvent(this.ParseSupportAdded), EventDispatchMode.GameThread);
			m_Client.RegisterEventParser(3829982384, new ParseEvent(this.ParseSupportRemoved), EventDispatchMode.GameThread);
		}

		/// <summary>
		/// One of four requests sent with RequestDispatchMode.GameThreadPaused, together with
		/// CheckStatus, ReportEvent and ReportConnectionStats; every other request in this class
		/// uses GameThread.
		/// </summary>
		public ICancelableAssyncResult BeginGetServerVersions(int clientVersion, AsyncCallback callback, object asyncState = null)
		{
			// BeginNewMessage gets false here, as in every request except the four combat requests
			// for starting, updating, retreating from and finishing a combat, which pass true.
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			// Identifiers above int.MaxValue carry the u suffix and compile as uint literals;
			// smaller ones, such as the CheckStatus identifier, are int literals and bind to the
			// int overload of Append.
			newMessage_.Append(3795326707u);
			// The client version follows the identifier as one int, and no other field is sent.
			newMessage_.Append(clientVersion);
			// Send takes the callback and the caller's state object and returns the cancelable
			// result that must later be passed to EndGetServerVersions.
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThreadPaused);
		}
		/// <summary>
		/// Takes the result from BeginGetServerVersions and decodes the response as a
		/// ServerVersion, which is null when the response's presence byte is zero.
		/// </summary>
		public ServerVersion EndGetServerVersions(IAsyncResult result)
		{
			// The response comes back as an ArraySegment, which may sit inside a larger buffer.
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			// Parsing must begin at the segment's Offset, not at index 0, or bytes before the
			// segment would be read as the response; every End method below starts the same way.
			int offset = data_.Offset;
			return ParseGameStateServer_ServerVersion(data_.Array, ref offset);
		}
		/// <summary>
		/// Sends the client's wait time as one int after the identifier, on the paused dispatch
		/// mode shared with GetServerVersions.
		/// </summary>
		public ICancelableAssyncResult BeginCheckStatus(int clientWaitTime, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(1413620658);
			newMessage_.Append(clientWaitTime);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThreadPaused);
		}
		/// <summary>
		/// Decodes a nullable CheckStatusResult from the start of the response segment.
		/// </summary>
		public CheckStatusResult EndCheckStatus(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return ParseGameStateServer_CheckStatusResult(data_.Array, ref offset);
		}
		/// <summary>
		/// Encodes the string array as a count followed by each string in array order: null sends
		/// -1 and no items, an empty array sends 0, and an array holding "a" and "b" sends 2, "a",
		/// "b".
		/// </summary>
		public ICancelableAssyncResult BeginReportEvent(string[] data, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(3728510841u);
			// -1 marks a null array so the receiver can tell it from an empty one; the same marker
			// is used for every nullable array argument in this class.
			if(data == null)
			{
				newMessage_.Append(-1);
			}
			else
			{
				newMessage_.Append(data.Length);
				foreach(string item in data)
				{
					newMessage_.Append(item);
				}
			}
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThreadPaused);
		}
		/// <summary>
		/// Reads nothing: no response data is fetched or decoded, so the result passed in is not
		/// inspected.
		/// </summary>
		public void EndReportEvent(IAsyncResult result)
		{
		}
		/// <summary>
		/// Sends eight ints after the identifier in parameter order: ping min, max and average,
		/// client wait time min, max and average, then silent reconnects and disconnects. The
		/// fields carry no names in the message, so only their order identifies them.
		/// </summary>
		public ICancelableAssyncResult BeginReportConnectionStats(int ping_min, int ping_max, int ping_avg, int client_wait_time_min, int client_wait_time_max, int client_wait_time_avg, int silent_reconnects, int disconnects, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(2247882697u);
			newMessage_.Append(ping_min);
			newMessage_.Append(ping_max);
			newMessage_.Append(ping_avg);
			newMessage_.Append(client_wait_time_min);
			newMessage_.Append(client_wait_time_max);
			newMessage_.Append(client_wait_time_avg);
			newMessage_.Append(silent_reconnects);
			newMessage_.Append(disconnects);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThreadPaused);
		}
		/// <summary>
		/// Like EndReportEvent, it reads no response data.
		/// </summary>
		public void EndReportConnectionStats(IAsyncResult result)
		{
		}
		/// <summary>
		/// The node bytes are appended as one byte array, or -1 when null, followed by the
		/// includeChilds flag.
		/// </summary>
		public ICancelableAssyncResult BeginFetchGameState(byte[] node, bool includeChilds, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(3268974236u);
			if(node == null)
			{
				newMessage_.Append(-1);
			}
			else
			{
				newMessage_.Append(node);
			}
			newMessage_.Append(includeChilds);
			// Uses plain GameThread dispatch, unlike the four paused requests above.
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		/// <summary>
		/// Returns the response's byte array as ParseByteArray decodes it, which may be null.
		/// </summary>
		public byte[] EndFetchGameState(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return ParseByteArray(data_.Array, ref offset);
		}
		/// <summary>
		/// The batch payload is appended as one byte array, not as a count plus items as the
		/// uint-array trackers below do; null sends -1.
		/// </summary>
		public ICancelableAssyncResult BeginBatchGameStateTracker(byte[] data, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(2782975479u);
			if(data == null)
			{
				newMessage_.Append(-1);
			}
			else
			{
				newMessage_.Append(data);
			}
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		/// <summary>
		/// Decodes the response as a bool array, one byte per element, or null when the presence
		/// byte is zero.
		/// </summary>
		public bool[] EndBatchGameStateTracker(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return ParseBooleanArray(data_.Array, ref offset);
		}
		/// <summary>
		/// Encodes the uint array as its length followed by each element: {5, 9} sends 2, 5, 9,
		/// null sends -1, and an empty array sends only 0.
		/// </summary>
		public ICancelableAssyncResult BeginBatchOwnerMapTracker(uint[] data, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(2460138264u);
			if(data == null)
			{
				newMessage_.Append(-1);
			}
			else
			{
				newMessage_.Append(data.Length);
				foreach(uint item in data)
				{
					newMessage_.Append(item);
				}
			}
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		/// <summary>
		/// Reads the same bool-array response shape as the game-state tracker.
		/// </summary>
		public bool[] EndBatchOwnerMapTracker(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return ParseBooleanArray(data_.Array, ref offset);
		}
		/// <summary>
		/// Same layout as the owner map tracker; only the identifier differs, so the identifier
		/// alone tells which map the values belong to.
		/// </summary>
		public ICancelableAssyncResult BeginBatchRegionMapTracker(uint[] data, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(3295891324u);
			if(data == null)
			{
				newMessage_.Append(-1);
			}
			else
			{
				newMessage_.Append(data.Length);
				foreach(uint item in data)
				{
					newMessage_.Append(item);
				}
			}
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public bool[] EndBatchRegionMapTracker(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return ParseBooleanArray(data_.Array, ref offset);
		}
		public ICancelableAssyncResult BeginBatchRegionActionMapTracker(uint[] data, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			// This identifier is below int.MaxValue, so it has no u suffix and goes through the
			// int overload of Append, unlike the other batch tracker identifiers.
			newMessage_.Append(1696475496);
			if(data == null)
			{
				newMessage_.Append(-1);
			}
			else
			{
				newMessage_.Append(data.Length);
				foreach(uint item in data)
				{
					newMessage_.Append(item);
				}
			}
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public bool[] EndBatchRegionActionMapTracker(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return ParseBooleanArray(data_.Array, ref offset);
		}
		/// <summary>
		/// Same uint-array layout as the other map trackers, and the response is again a nullable
		/// bool array.
		/// </summary>
		public ICancelableAssyncResult BeginBatchContinentMapTracker(uint[] data, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(3131600516u);
			if(data == null)
			{
				newMessage_.Append(-1);
			}
			else
			{
				newMessage_.Append(data.Length);
				foreach(uint item in data)
				{
					newMessage_.Append(item);
				}
			}
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public bool[] EndBatchContinentMapTracker(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return ParseBooleanArray(data_.Array, ref offset);
		}
		/// <summary>
		/// Sends twenty-one values after the identifier, in parameter order: strings, ints, the two
		/// DPI floats and the long memory size are interleaved exactly as declared, so inserting or
		/// moving a parameter changes the message layout. A shorter overload near the end of the
		/// class sends the first nineteen under a different identifier.
		/// </summary>
		public ICancelableAssyncResult BeginSetDeviceInfo(string name, int platform, string deviceId, string osString, int deviceResolutioX, int deviceResolutioY, float vDPI, float hDPI, int renderResolutioX, int renderResolutioY, long memory, int cpuCores, string cpuType, string gpuType, string gpuAPI, int advertiserIdType, string advertiserId, int clientBuildVersion, string clientLoca, int androidSDKLevel, string playServiceVersion, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(4152841850u);
			newMessage_.Append(name);
			newMessage_.Append(platform);
			newMessage_.Append(deviceId);
			newMessage_.Append(osString);
			newMessage_.Append(deviceResolutioX);
			newMessage_.Append(deviceResolutioY);
			newMessage_.Append(vDPI);
			newMessage_.Append(hDPI);
			newMessage_.Append(renderResolutioX);
			newMessage_.Append(renderResolutioY);
			newMessage_.Append(memory);
			newMessage_.Append(cpuCores);
			newMessage_.Append(cpuType);
			newMessage_.Append(gpuType);
			newMessage_.Append(gpuAPI);
			newMessage_.Append(advertiserIdType);
			newMessage_.Append(advertiserId);
			newMessage_.Append(clientBuildVersion);
			newMessage_.Append(clientLoca);
			// androidSDKLevel and playServiceVersion are the two trailing fields this overload
			// sends beyond the shorter one.
			newMessage_.Append(androidSDKLevel);
			newMessage_.Append(playServiceVersion);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		/// <summary>
		/// Reads no response, so it can complete a request from either overload of
		/// BeginSetDeviceInfo.
		/// </summary>
		public void EndSetDeviceInfo(IAsyncResult result)
		{
		}
		/// <summary>
		/// Sends the selected account id as a long, then the token string.
		/// </summary>
		public ICancelableAssyncResult BeginSetAuthToken(long selectedAccountId, string token, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(1916106014);
			newMessage_.Append(selectedAccountId);
			newMessage_.Append(token);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		/// <summary>
		/// Decodes a nullable AuthTokenResult from the response.
		/// </summary>
		public AuthTokenResult EndSetAuthToken(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return ParseGameStateServer_AuthTokenResult(data_.Array, ref offset);
		}
		/// <summary>
		/// Sends only the requested name after the identifier.
		/// </summary>
		public ICancelableAssyncResult BeginCreatePlayer(string name, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(3385018645u);
			newMessage_.Append(name);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		/// <summary>
		/// The response is one Int32 read from the segment start; every End method in this class
		/// with an int result reads it the same way.
		/// </summary>
		public int EndCreatePlayer(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		/// <summary>
		/// Sends ranking type, player id as a long, first index and count, in that order.
		/// </summary>
		public ICancelableAssyncResult BeginGetPlayerRankings(int _iRankingType, long _iPlayerId, int _iFirstIndex, int _iCount, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(3801523310u);
			newMessage_.Append(_iRankingType);
			newMessage_.Append(_iPlayerId);
			newMessage_.Append(_iFirstIndex);
			newMessage_.Append(_iCount);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public PlayerRankingResult EndGetPlayerRankings(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return ParseGameStateServer_PlayerRankingResult(data_.Array, ref offset);
		}
		/// <summary>
		/// Same field order as the player ranking request, with an alliance id in place of the
		/// player id.
		/// </summary>
		public ICancelableAssyncResult BeginGetAllianceRankings(int _iRankingType, long _iAllianceId, int _iFirstIndex, int _iCount, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(1224972200);
			newMessage_.Append(_iRankingType);
			newMessage_.Append(_iAllianceId);
			newMessage_.Append(_iFirstIndex);
			newMessage_.Append(_iCount);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public AllianceRankingResult EndGetAllianceRankings(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return ParseGameStateServer_AllianceRankingResult(data_.Array, ref offset);
		}
		/// <summary>
		/// Guid.ToByteArray yields 16 bytes with its first three groups in little-endian order, and
		/// these are appended as a byte array, so the receiver must rebuild the Guid with the same
		/// layout.
		/// </summary>
		public ICancelableAssyncResult BeginGetReport(Guid _sReportGuid, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(376069850);
			newMessage_.Append(_sReportGuid.ToByteArray());
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		/// <summary>
		/// Returns the raw report bytes, or null when the presence byte is zero.
		/// </summary>
		public byte[] EndGetReport(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return ParseByteArray(data_.Array, ref offset);
		}
		/// <summary>
		/// Sends the token type string before the token string.
		/// </summary>
		public ICancelableAssyncResult BeginSetPushToken(string type, string token, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(3572172810u);
			newMessage_.Append(type);
			newMessage_.Append(token);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndSetPushToken(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		/// <summary>
		/// Sends the building id and then the premium spending limit, both as longs.
		/// </summary>
		public ICancelableAssyncResult BeginBuildingFinish(long buildingId, long premiumSpendingLimit, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(575413923);
			newMessage_.Append(buildingId);
			newMessage_.Append(premiumSpendingLimit);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndBuildingFinish(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		/// <summary>
		/// Sends a single long building id; the sparkling-new request below has the identical
		/// layout and differs only in identifier.
		/// </summary>
		public ICancelableAssyncResult BeginBuildingRemoveIsNewCreatedNotification(long _iBuildingId, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(1136857591);
			newMessage_.Append(_iBuildingId);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndBuildingRemoveIsNewCreatedNotification(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		public ICancelableAssyncResult BeginBuildingRemoveSparklingNew(long _iBuildingId, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(4213661428u);
			newMessage_.Append(_iBuildingId);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndBuildingRemoveSparklingNew(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		/// <summary>
		/// Sends the upgrade type as one byte and _iMDId as an int.
		/// </summary>
		public ICancelableAssyncResult BeginUpgradeLevelRemoveSparklingNew(byte _UpgradeType, int _iMDId, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(2118728823);
			newMessage_.Append(_UpgradeType);
			newMessage_.Append(_iMDId);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndUpgradeLevelRemoveSparklingNew(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		/// <summary>
		/// Sends target X and Y as ints, then the spending limit as a long.
		/// </summary>
		public ICancelableAssyncResult BeginBaseMove(int _iTargetX, int _iTargetY, long _iPremiumSpendingLimit, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(156226338);
			newMessage_.Append(_iTargetX);
			newMessage_.Append(_iTargetY);
			newMessage_.Append(_iPremiumSpendingLimit);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndBaseMove(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		/// <summary>
		/// The super weapon type goes first as a byte, then target X and Y.
		/// </summary>
		public ICancelableAssyncResult BeginSuperWeaponUse(byte _SuperWeaponType, int _iTargetX, int _iTargetY, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(422324422);
			newMessage_.Append(_SuperWeaponType);
			newMessage_.Append(_iTargetX);
			newMessage_.Append(_iTargetY);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndSuperWeaponUse(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		/// <summary>
		/// The slot is a short and the double-charge flag a bool, appended in that order.
		/// </summary>
		public ICancelableAssyncResult BeginUseFuelRod(short _iSlot, bool _bUseDoubleCharge, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(4078239301u);
			newMessage_.Append(_iSlot);
			newMessage_.Append(_bUseDoubleCharge);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndUseFuelRod(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		/// <summary>
		/// Carries no arguments: the message holds only the identifier.
		/// </summary>
		public ICancelableAssyncResult BeginUseFuelRodCancel(AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(912759172);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndUseFuelRodCancel(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		/// <summary>
		/// Sends only the spending limit after the identifier.
		/// </summary>
		public ICancelableAssyncResult BeginUseFuelRodFinish(long _iPremiumSpendingLimit, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(1301230654);
			newMessage_.Append(_iPremiumSpendingLimit);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndUseFuelRodFinish(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		/// <summary>
		/// Sends target X and Y; the response is decoded as CommandResultWithDouble rather than a
		/// plain int.
		/// </summary>
		public ICancelableAssyncResult BeginCalcDefenseBoost(int _iTargetX, int _iTargetY, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(3640077649u);
			newMessage_.Append(_iTargetX);
			newMessage_.Append(_iTargetY);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public CommandResultWithDouble EndCalcDefenseBoost(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return ParseGameStateServer_CommandResultWithDouble(data_.Array, ref offset);
		}
		/// <summary>
		/// Another request made only of its identifier.
		/// </summary>
		public ICancelableAssyncResult BeginBaseRemoveIsRespawned(AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(1266365085);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndBaseRemoveIsRespawned(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		/// <summary>
		/// Sends the building id, the instant flag, then the spending limit, so the flag sits
		/// between the two longs.
		/// </summary>
		public ICancelableAssyncResult BeginBuildingUpgrade(long _iBuildingId, bool _bInstant, long _iPremiumSpendingLimit, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(982263417);
			newMessage_.Append(_iBuildingId);
			newMessage_.Append(_bInstant);
			newMessage_.Append(_iPremiumSpendingLimit);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndBuildingUpgrade(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		/// <summary>
		/// Sends base id, upgrade type byte, the _iMDId int and the spending limit. The cancel
		/// request below sends the first three of these, and the finish request sends all four
		/// under its own identifier.
		/// </summary>
		public ICancelableAssyncResult BeginLevelUpgrade(long _iBaseId, byte _UpgradeType, int _iMDId, long _iPremiumSpendingLimit, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(3406419121u);
			newMessage_.Append(_iBaseId);
			newMessage_.Append(_UpgradeType);
			newMessage_.Append(_iMDId);
			newMessage_.Append(_iPremiumSpendingLimit);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndLevelUpgrade(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		public ICancelableAssyncResult BeginLevelUpgradeCancel(long _iBaseId, byte _UpgradeType, int _iMDId, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(469727670);
			newMessage_.Append(_iBaseId);
			newMessage_.Append(_UpgradeType);
			newMessage_.Append(_iMDId);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndLevelUpgradeCancel(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		public ICancelableAssyncResult BeginLevelUpgradeFinish(long _iBaseId, byte _UpgradeType, int _iMDId, long _iPremiumSpendingLimit, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(1535517399);
			newMessage_.Append(_iBaseId);
			newMessage_.Append(_UpgradeType);
			newMessage_.Append(_iMDId);
			newMessage_.Append(_iPremiumSpendingLimit);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndLevelUpgradeFinish(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		/// <summary>
		/// Sends one long building id.
		/// </summary>
		public ICancelableAssyncResult BeginBuildingCancel(long _iBuildingId, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(3275728136u);
			newMessage_.Append(_iBuildingId);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndBuildingCancel(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		/// <summary>
		/// Sends the building id followed by the new X and Y as ints.
		/// </summary>
		public ICancelableAssyncResult BeginBuildingMove(long _iBuildingId, int _iX, int _iY, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(1324254314);
			newMessage_.Append(_iBuildingId);
			newMessage_.Append(_iX);
			newMessage_.Append(_iY);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndBuildingMove(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		/// <summary>
		/// Encodes the building ids as a count and then each long: {10, 20} sends 2, 10, 20, null
		/// sends -1 and an empty array sends 0.
		/// </summary>
		public ICancelableAssyncResult BeginBuildingCollect(long[] _lbuildingIds, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(2828519717u);
			if(_lbuildingIds == null)
			{
				newMessage_.Append(-1);
			}
			else
			{
				newMessage_.Append(_lbuildingIds.Length);
				foreach(long item in _lbuildingIds)
				{
					newMessage_.Append(item);
				}
			}
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndBuildingCollect(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		/// <summary>
		/// Sends base id and target type; the region target info request below sends the same two
		/// fields but decodes a different result type.
		/// </summary>
		public ICancelableAssyncResult BeginCalculateLootableResources(long _iBaseId, int _eTargetType, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(2417889176u);
			newMessage_.Append(_iBaseId);
			newMessage_.Append(_eTargetType);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public ResourceResult EndCalculateLootableResources(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return ParseGameStateServer_ResourceResult(data_.Array, ref offset);
		}
		public ICancelableAssyncResult BeginGetRegionTargetInfo(long _iBaseId, int _eTargetType, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(62115826);
			newMessage_.Append(_iBaseId);
			newMessage_.Append(_eTargetType);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public RegiontargetInfoResult EndGetRegionTargetInfo(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return ParseGameStateServer_RegiontargetInfoResult(data_.Array, ref offset);
		}
		/// <summary>
		/// Sends only the base id for this lookup.
		/// </summary>
		public ICancelableAssyncResult BeginGetRuinTargetInfo(long _iNPCBaseId, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(485688341);
			newMessage_.Append(_iNPCBaseId);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public RuinTargetInfoResult EndGetRuinTargetInfo(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return ParseGameStateServer_RuinTargetInfoResult(data_.Array, ref offset);
		}
		/// <summary>
		/// Builds its message with BeginNewMessage(true), as do the update, retreat and finish
		/// combat requests; the spectating and information requests pass false.
		/// </summary>
		public ICancelableAssyncResult BeginStartCombat(long _iAttackerBaseId, long _iDefenderBaseId, int _iTargetType, long _iPremiumSpendingLimit, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(true);
			newMessage_.Append(3900207740u);
			// Sends attacker base id, defender base id, target type and spending limit in that
			// order.
			newMessage_.Append(_iAttackerBaseId);
			newMessage_.Append(_iDefenderBaseId);
			newMessage_.Append(_iTargetType);
			newMessage_.Append(_iPremiumSpendingLimit);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public StartCombatResult EndStartCombat(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return ParseGameStateServer_StartCombatResult(data_.Array, ref offset);
		}
		/// <summary>
		/// Sends the combat id, the interactions as one byte array or -1 when null, then the combat
		/// step as a long.
		/// </summary>
		public ICancelableAssyncResult BeginUpdateCombat(long _combatIdDb, byte[] _userInteractions, long _combatStep, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(true);
			newMessage_.Append(203428936);
			newMessage_.Append(_combatIdDb);
			if(_userInteractions == null)
			{
				newMessage_.Append(-1);
			}
			else
			{
				newMessage_.Append(_userInteractions);
			}
			newMessage_.Append(_combatStep);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndUpdateCombat(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		/// <summary>
		/// Sends the combat id and the trace data as a byte array, -1 when null.
		/// </summary>
		public ICancelableAssyncResult BeginRetreatFromCombat(long _combatIdDb, byte[] _traceData, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(true);
			newMessage_.Append(271082195);
			newMessage_.Append(_combatIdDb);
			if(_traceData == null)
			{
				newMessage_.Append(-1);
			}
			else
			{
				newMessage_.Append(_traceData);
			}
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public CombatEndResult EndRetreatFromCombat(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return ParseGameStateServer_CombatEndResult(data_.Array, ref offset);
		}
		/// <summary>
		/// Same start as the retreat request plus the end reason as a trailing byte; both decode a
		/// CombatEndResult.
		/// </summary>
		public ICancelableAssyncResult BeginFinishCombat(long _combatIdDb, byte[] _traceData, byte _endReason, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(true);
			newMessage_.Append(4261420983u);
			newMessage_.Append(_combatIdDb);
			if(_traceData == null)
			{
				newMessage_.Append(-1);
			}
			else
			{
				newMessage_.Append(_traceData);
			}
			newMessage_.Append(_endReason);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public CombatEndResult EndFinishCombat(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return ParseGameStateServer_CombatEndResult(data_.Array, ref offset);
		}
		/// <summary>
		/// Sends the combat id with BeginNewMessage(false), unlike the four combat requests above.
		/// </summary>
		public ICancelableAssyncResult BeginSpectateCombat(long _combatIdDb, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(89857051);
			newMessage_.Append(_combatIdDb);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public SpectateCombatResult EndSpectateCombat(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return ParseGameStateServer_SpectateCombatResult(data_.Array, ref offset);
		}
		public ICancelableAssyncResult BeginStopSpectatingCombat(long _combatIdDb, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(1688489855);
			newMessage_.Append(_combatIdDb);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndStopSpectatingCombat(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		/// <summary>
		/// Shares its response parser with SpectateCombat, so both End methods yield a
		/// SpectateCombatResult.
		/// </summary>
		public ICancelableAssyncResult BeginGetCombatInformation(long _combatIdDb, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(3967577002u);
			newMessage_.Append(_combatIdDb);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public SpectateCombatResult EndGetCombatInformation(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return ParseGameStateServer_SpectateCombatResult(data_.Array, ref offset);
		}
		/// <summary>
		/// Sends base id and target type.
		/// </summary>
		public ICancelableAssyncResult BeginBaseEnsureUnitData(long _iBaseId, int _iTargetType, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(4210629486u);
			newMessage_.Append(_iBaseId);
			newMessage_.Append(_iTargetType);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndBaseEnsureUnitData(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		/// <summary>
		/// Sends a single int _iCoord value.
		/// </summary>
		public ICancelableAssyncResult BeginSupportRewardCollect(int _iCoord, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(3792787587u);
			newMessage_.Append(_iCoord);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndSupportRewardCollect(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		/// <summary>
		/// Sends _iMDBuildingId, X and Y as ints, then the spending limit as a long.
		/// </summary>
		public ICancelableAssyncResult BeginBuildingCreate(int _iMDBuildingId, int x, int y, long premiumSpendingLimit, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(3357415893u);
			newMessage_.Append(_iMDBuildingId);
			newMessage_.Append(x);
			newMessage_.Append(y);
			newMessage_.Append(premiumSpendingLimit);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndBuildingCreate(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		/// <summary>
		/// Sends one int item id; the builder unlock purchase below has the same layout.
		/// </summary>
		public ICancelableAssyncResult BeginBuyBuildingResourceCapacityItem(int _iMDItemId, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(511813662);
			newMessage_.Append(_iMDItemId);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndBuyBuildingResourceCapacityItem(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		public ICancelableAssyncResult BeginBuyItemAdditionalBuilderUnlock(int _iMDItemId, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(4234556090u);
			newMessage_.Append(_iMDItemId);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndBuyItemAdditionalBuilderUnlock(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		/// <summary>
		/// Sends name and description strings, then the auto-name flag.
		/// </summary>
		public ICancelableAssyncResult BeginAllianceCreate(string _sName, string _sDescription, bool _bAutoName, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(142007187);
			newMessage_.Append(_sName);
			newMessage_.Append(_sDescription);
			newMessage_.Append(_bAutoName);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndAllianceCreate(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		/// <summary>
		/// Sends the alliance id as a long.
		/// </summary>
		public ICancelableAssyncResult BeginAllianceJoin(long _iAllianceId, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(2265216957u);
			newMessage_.Append(_iAllianceId);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndAllianceJoin(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		/// <summary>
		/// Identifier-only request.
		/// </summary>
		public ICancelableAssyncResult BeginAllianceLeave(AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(423471352);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndAllianceLeave(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		/// <summary>
		/// Sends one string after the identifier; the description request below has the same
		/// layout.
		/// </summary>
		public ICancelableAssyncResult BeginAllianceSetName(string _sName, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(3589076069u);
			newMessage_.Append(_sName);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndAllianceSetName(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		public ICancelableAssyncResult BeginAllianceSetDescription(string _sDescription, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(1828195250);
			newMessage_.Append(_sDescription);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndAllianceSetDescription(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		/// <summary>
		/// The minimum level is sent as a short, so callers cannot pass values above
		/// short.MaxValue.
		/// </summary>
		public ICancelableAssyncResult BeginAllianceSetJoinMinLevel(short _iJoinMinLevel, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(3151805997u);
			newMessage_.Append(_iJoinMinLevel);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndAllianceSetJoinMinLevel(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		/// <summary>
		/// Sends the other alliance's id and the relation as one byte.
		/// </summary>
		public ICancelableAssyncResult BeginAllianceSetRelation(long _iOtherAllianceId, byte _iRelation, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(1607869781);
			newMessage_.Append(_iOtherAllianceId);
			newMessage_.Append(_iRelation);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndAllianceSetRelation(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		/// <summary>
		/// Sends the player id and then the promotion flag as a bool.
		/// </summary>
		public ICancelableAssyncResult BeginAlliancePromoteDemote(long _iModifiedPlayerId, bool _bIsPromotion, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(2260482869u);
			newMessage_.Append(_iModifiedPlayerId);
			newMessage_.Append(_bIsPromotion);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndAlliancePromoteDemote(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		/// <summary>
		/// Sends one long player id; the invite request below has the same layout.
		/// </summary>
		public ICancelableAssyncResult BeginAllianceKick(long _iKickedPlayerId, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(139883251);
			newMessage_.Append(_iKickedPlayerId);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndAllianceKick(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		public ICancelableAssyncResult BeginAllianceInvite(long _iInvitedPlayerId, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(165232315);
			newMessage_.Append(_iInvitedPlayerId);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndAllianceInvite(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		/// <summary>
		/// Sends the number of entries wanted and decodes an AllianceSuggestResult.
		/// </summary>
		public ICancelableAssyncResult BeginAllianceSuggest(int _iNumOfEntries, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(521205346);
			newMessage_.Append(_iNumOfEntries);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public AllianceSuggestResult EndAllianceSuggest(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return ParseGameStateServer_AllianceSuggestResult(data_.Array, ref offset);
		}
		public ICancelableAssyncResult BeginAllianceGetPOIOverview(long _iAllianceId, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(768609892);
			newMessage_.Append(_iAllianceId);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public AllianceGetPOIOverviewResult EndAllianceGetPOIOverview(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return ParseGameStateServer_AllianceGetPOIOverviewResult(data_.Array, ref offset);
		}
		/// <summary>
		/// Sends the alliance id, then the super weapon type as a byte.
		/// </summary>
		public ICancelableAssyncResult BeginAllianceGetSuperWeaponInfo(long _iAllianceId, byte _SuperWeaponType, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(2991358594u);
			newMessage_.Append(_iAllianceId);
			newMessage_.Append(_SuperWeaponType);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public AllianceGetSuperWeaponInfoResult EndAllianceGetSuperWeaponInfo(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return ParseGameStateServer_AllianceGetSuperWeaponInfoResult(data_.Array, ref offset);
		}
		/// <summary>
		/// The id is sent as a short.
		/// </summary>
		public ICancelableAssyncResult BeginPlayerGetPoiGainLossInfo(short _iPoiMdId, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(2287963463u);
			newMessage_.Append(_iPoiMdId);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public PlayerGetPoiGainLossInfoResult EndPlayerGetPoiGainLossInfo(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return ParseGameStateServer_PlayerGetPoiGainLossInfoResult(data_.Array, ref offset);
		}
		/// <summary>
		/// Sends one string and decodes a PlayerNameSuggestResult.
		/// </summary>
		public ICancelableAssyncResult BeginPlayerNameSuggest(string _PlayerOriginalName, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(1941171054);
			newMessage_.Append(_PlayerOriginalName);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public PlayerNameSuggestResult EndPlayerNameSuggest(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return ParseGameStateServer_PlayerNameSuggestResult(data_.Array, ref offset);
		}
		/// <summary>
		/// Sends an int key, then a string value.
		/// </summary>
		public ICancelableAssyncResult BeginPlayerSetConfigValue(int _iConfigKey, string _sConfigValue, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(1541037147);
			newMessage_.Append(_iConfigKey);
			newMessage_.Append(_sConfigValue);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndPlayerSetConfigValue(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		public ICancelableAssyncResult BeginRuinMarkerOff(AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(527957732);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		/// <summary>
		/// The only End method that decodes through the SimpleCommandResult parser from the
		/// Simulation.Communication namespace.
		/// </summary>
		public SimpleCommandResult EndRuinMarkerOff(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return ParseSimulation_Communication_SimpleCommandResult(data_.Array, ref offset);
		}
		/// <summary>
		/// Sends sender base id, receiver base id, target type, the unit id array as a count plus
		/// ints (-1 for null), then the spending limit. With {3, 7} the middle part is 2, 3, 7.
		/// </summary>
		public ICancelableAssyncResult BeginSupportSend(long _senderBaseId, long _receiverBaseId, int _targetType, int[] _iMDUnitIds, long _iPremiumSpendingLimit, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(1647508149);
			newMessage_.Append(_senderBaseId);
			newMessage_.Append(_receiverBaseId);
			newMessage_.Append(_targetType);
			if(_iMDUnitIds == null)
			{
				newMessage_.Append(-1);
			}
			else
			{
				newMessage_.Append(_iMDUnitIds.Length);
				foreach(int item in _iMDUnitIds)
				{
					newMessage_.Append(item);
				}
			}
			newMessage_.Append(_iPremiumSpendingLimit);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		/// <summary>
		/// The send, scrap and get-info support requests all decode a SupportInfoResult.
		/// </summary>
		public SupportInfoResult EndSupportSend(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return ParseGameStateServer_SupportInfoResult(data_.Array, ref offset);
		}
		/// <summary>
		/// Sends receiver base id, target type and the unit id as a long.
		/// </summary>
		public ICancelableAssyncResult BeginSupportScrap(long _receiverBaseId, int _targetType, long _iUnitId, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(1957835134);
			newMessage_.Append(_receiverBaseId);
			newMessage_.Append(_targetType);
			newMessage_.Append(_iUnitId);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public SupportInfoResult EndSupportScrap(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return ParseGameStateServer_SupportInfoResult(data_.Array, ref offset);
		}
		public ICancelableAssyncResult BeginSupportGetInfo(long _receiverBaseId, int _targetType, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(791536334);
			newMessage_.Append(_receiverBaseId);
			newMessage_.Append(_targetType);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public SupportInfoResult EndSupportGetInfo(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return ParseGameStateServer_SupportInfoResult(data_.Array, ref offset);
		}
		/// <summary>
		/// Same two fields as the get-info request, but the response decodes as a SupportersResult.
		/// </summary>
		public ICancelableAssyncResult BeginSupportGetSupporters(long _receiverBaseId, int _targetType, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(883986499);
			newMessage_.Append(_receiverBaseId);
			newMessage_.Append(_targetType);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public SupportersResult EndSupportGetSupporters(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return ParseGameStateServer_SupportersResult(data_.Array, ref offset);
		}
		public ICancelableAssyncResult BeginPlayerRemoveIsNewCreatedNotification(AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(346625051);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndPlayerRemoveIsNewCreatedNotification(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		/// <summary>
		/// The scan setting is one byte, followed by the spending limit.
		/// </summary>
		public ICancelableAssyncResult BeginPlayerScanItemCamps(byte _iScanSetting, long _iPremiumSpendingLimit, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(2917105184u);
			newMessage_.Append(_iScanSetting);
			newMessage_.Append(_iPremiumSpendingLimit);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public ScanItemCampsResult EndPlayerScanItemCamps(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return ParseGameStateServer_ScanItemCampsResult(data_.Array, ref offset);
		}
		/// <summary>
		/// Sends the target world id as a long.
		/// </summary>
		public ICancelableAssyncResult BeginPlayerServerMove(long _iTargetWorldId, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(3956200310u);
			newMessage_.Append(_iTargetWorldId);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndPlayerServerMove(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		/// <summary>
		/// Sends two int ids, story event first.
		/// </summary>
		public ICancelableAssyncResult BeginPlayerSetStoryEventNewsClipRead(int _iMDStoryEventId, int _iMDStoryEventNewsClipId, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(837100464);
			newMessage_.Append(_iMDStoryEventId);
			newMessage_.Append(_iMDStoryEventNewsClipId);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndPlayerSetStoryEventNewsClipRead(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		/// <summary>
		/// Identifier-only request.
		/// </summary>
		public ICancelableAssyncResult BeginPlayerUpdateAchievements(AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(3163755575u);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndPlayerUpdateAchievements(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		public ICancelableAssyncResult BeginPlayerCollectAchievementReward(int _iAchievementId, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(991826097);
			newMessage_.Append(_iAchievementId);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndPlayerCollectAchievementReward(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		public ICancelableAssyncResult BeginPlayerMissionRewardCollect(long _iMissionId, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(1638456297);
			newMessage_.Append(_iMissionId);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndPlayerMissionRewardCollect(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		/// <summary>
		/// Sends mission id and spending limit, both longs.
		/// </summary>
		public ICancelableAssyncResult BeginPlayerMissionRecover(long _iMissionId, long _iPremiumSpendingLimit, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(518961214);
			newMessage_.Append(_iMissionId);
			newMessage_.Append(_iPremiumSpendingLimit);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndPlayerMissionRecover(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		/// <summary>
		/// Sends resource type as a byte, amount as an int, then the spending limit.
		/// </summary>
		public ICancelableAssyncResult BeginPlayerResourceRecover(byte _iResourceType, int _iAmount, long _iPremiumSpendingLimit, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(3585265899u);
			newMessage_.Append(_iResourceType);
			newMessage_.Append(_iAmount);
			newMessage_.Append(_iPremiumSpendingLimit);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndPlayerResourceRecover(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		/// <summary>
		/// Here the resource type is an int, not a byte as in the recover request above; the finish
		/// request below sends the same two fields.
		/// </summary>
		public ICancelableAssyncResult BeginStartResourceProduction(int _iResourceType, long _iPremiumSpendingLimit, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(1671727701);
			newMessage_.Append(_iResourceType);
			newMessage_.Append(_iPremiumSpendingLimit);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndStartResourceProduction(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		public ICancelableAssyncResult BeginFinishResourceProduction(int _iResourceType, long _iPremiumSpendingLimit, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(3993263069u);
			newMessage_.Append(_iResourceType);
			newMessage_.Append(_iPremiumSpendingLimit);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndFinishResourceProduction(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		public ICancelableAssyncResult BeginPlayerSetAchievementSolved(int _iAchievementId, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(3942180565u);
			newMessage_.Append(_iAchievementId);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndPlayerSetAchievementSolved(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		/// <summary>
		/// Sends nine search parameters in declaration order; the resource type and search
		/// direction are bytes and the conquer flag a bool, so their widths differ from the int
		/// fields around them.
		/// </summary>
		public ICancelableAssyncResult BeginPlayerFindNpcOnRegion(int _iRange, int _iNumRequired, int _iCampType, int _iMinLevel, int _iMaxLevel, int _iMinResourceAvailable, byte _iMinResourceAvailableType, bool _bCanBeConquered, byte _iSearchDirection, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(4060017839u);
			newMessage_.Append(_iRange);
			newMessage_.Append(_iNumRequired);
			newMessage_.Append(_iCampType);
			newMessage_.Append(_iMinLevel);
			newMessage_.Append(_iMaxLevel);
			newMessage_.Append(_iMinResourceAvailable);
			newMessage_.Append(_iMinResourceAvailableType);
			newMessage_.Append(_bCanBeConquered);
			newMessage_.Append(_iSearchDirection);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public FindNpcOnRegionResult EndPlayerFindNpcOnRegion(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return ParseGameStateServer_FindNpcOnRegionResult(data_.Array, ref offset);
		}
		/// <summary>
		/// This identifier is small enough to be an int literal. Sends range, required count, two
		/// byte flag sets, the minimum base level and the search direction byte; the response
		/// reuses the FindNpcOnRegionResult parser.
		/// </summary>
		public ICancelableAssyncResult BeginPlayerFindSupportableObjectOnRegion(int _iRange, int _iNumRequired, byte _iOwnerFlags, byte _iObjectTypeFlags, int _iPlayerBaseMinLevel, byte _iSearchDirection, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(4529177);
			newMessage_.Append(_iRange);
			newMessage_.Append(_iNumRequired);
			newMessage_.Append(_iOwnerFlags);
			newMessage_.Append(_iObjectTypeFlags);
			newMessage_.Append(_iPlayerBaseMinLevel);
			newMessage_.Append(_iSearchDirection);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public FindNpcOnRegionResult EndPlayerFindSupportableObjectOnRegion(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return ParseGameStateServer_FindNpcOnRegionResult(data_.Array, ref offset);
		}
		/// <summary>
		/// Encodes the ids as a count plus ints, -1 for null, and decodes a CommandResultByteArray.
		/// </summary>
		public ICancelableAssyncResult BeginStoryEventLocaDescriptionTitleGet(int[] _aMDStoryEventId, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(554295965);
			if(_aMDStoryEventId == null)
			{
				newMessage_.Append(-1);
			}
			else
			{
				newMessage_.Append(_aMDStoryEventId.Length);
				foreach(int item in _aMDStoryEventId)
				{
					newMessage_.Append(item);
				}
			}
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public CommandResultByteArray EndStoryEventLocaDescriptionTitleGet(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return ParseGameStateServer_CommandResultByteArray(data_.Array, ref offset);
		}
		/// <summary>
		/// Sends the story event id and the news clip id as ints, and decodes the same result type
		/// as the title request.
		/// </summary>
		public ICancelableAssyncResult BeginStoryEventLocaNewsClipTextGet(int _iMDStoryEventId, int _iMDStoryEventNewsClipId, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(3459790682u);
			newMessage_.Append(_iMDStoryEventId);
			newMessage_.Append(_iMDStoryEventNewsClipId);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public CommandResultByteArray EndStoryEventLocaNewsClipTextGet(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return ParseGameStateServer_CommandResultByteArray(data_.Array, ref offset);
		}
		/// <summary>
		/// Sends the command as one string; the response is decoded as a string by
		/// EdgeClient.ParseString.
		/// </summary>
		public ICancelableAssyncResult BeginServerCommand(string command, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(2198878778u);
			newMessage_.Append(command);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public string EndServerCommand(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseString(data_.Array, ref offset);
		}
		/// <summary>
		/// Sends the item id, then the receipt string.
		/// </summary>
		public ICancelableAssyncResult BeginIAPTransaction(string itemId, string receipt, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(2516057600u);
			newMessage_.Append(itemId);
			newMessage_.Append(receipt);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndIAPTransaction(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		/// <summary>
		/// Sends a single bool.
		/// </summary>
		public ICancelableAssyncResult BeginSetPlayerScreenStatus(bool background, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(1701736880);
			newMessage_.Append(background);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndSetPlayerScreenStatus(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		public ICancelableAssyncResult BeginTriggerGuidedCounterAttack(int _iAchievementId, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(3436957058u);
			newMessage_.Append(_iAchievementId);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndTriggerGuidedCounterAttack(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		/// <summary>
		/// The link-message requests all send the channel id first as a long; this one follows it
		/// with an alliance id.
		/// </summary>
		public ICancelableAssyncResult BeginCreateLinkMessageAlliance(long _iChannelId, long _iAllianceId, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(2055388606);
			newMessage_.Append(_iChannelId);
			newMessage_.Append(_iAllianceId);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndCreateLinkMessageAlliance(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		public ICancelableAssyncResult BeginCreateLinkMessagePlayerBase(long _iChannelId, long _iBaseId, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(2907562709u);
			newMessage_.Append(_iChannelId);
			newMessage_.Append(_iBaseId);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndCreateLinkMessagePlayerBase(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		public ICancelableAssyncResult BeginCreateLinkMessageNpcBase(long _iChannelId, long _iBaseId, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(649826283);
			newMessage_.Append(_iChannelId);
			newMessage_.Append(_iBaseId);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndCreateLinkMessageNpcBase(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		/// <summary>
		/// Here the second field is a short rather than a long.
		/// </summary>
		public ICancelableAssyncResult BeginCreateLinkMessagePoi(long _iChannelId, short _iPoiMdId, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(91948862);
			newMessage_.Append(_iChannelId);
			newMessage_.Append(_iPoiMdId);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndCreateLinkMessagePoi(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		/// <summary>
		/// Sends source message id, source channel id and target channel id, all longs.
		/// </summary>
		public ICancelableAssyncResult BeginCopyMessageToChannel(long _iSourceMessageId, long _iSourceChannelId, long _iTargetChannelId, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(1287504879);
			newMessage_.Append(_iSourceMessageId);
			newMessage_.Append(_iSourceChannelId);
			newMessage_.Append(_iTargetChannelId);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndCopyMessageToChannel(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		/// <summary>
		/// Sends the channel id, the report Guid as its 16-byte array, then the type int; the super
		/// weapon variant below has the same layout under another identifier.
		/// </summary>
		public ICancelableAssyncResult BeginCreateLinkMessageReport(long _iChannelId, Guid _reportGuid, int _type, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(2233157104u);
			newMessage_.Append(_iChannelId);
			newMessage_.Append(_reportGuid.ToByteArray());
			newMessage_.Append(_type);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndCreateLinkMessageReport(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		public ICancelableAssyncResult BeginCreateLinkMessageSuperWeaponReport(long _iChannelId, Guid _reportGuid, int _type, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(3461828050u);
			newMessage_.Append(_iChannelId);
			newMessage_.Append(_reportGuid.ToByteArray());
			newMessage_.Append(_type);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
		public int EndCreateLinkMessageSuperWeaponReport(IAsyncResult result)
		{
			ArraySegment<byte> data_ = EdgeClient.GetResponseData(result);
			int offset = data_.Offset;
			return EdgeClient.ParseInt32(data_.Array, ref offset);
		}
		/// <summary>
		/// Reads a presence byte, skips four bytes unread, reads a 32-bit length with BitConverter
		/// in the platform's byte order, and copies that many bytes into a new array. Example: at
		/// offset 10 with a nonzero byte there, offset becomes 11, then 15 after the skip; the
		/// length at 15 is 3, so bytes 19 to 21 are copied and offset ends at 22.
		/// </summary>
		internal static byte[] ParseByteArray(byte[] data, ref int offset)
		{
			// A zero presence byte means null and consumes only that one byte.
			if(data[offset++] == (byte)0)
			{
				return null;
			}
			offset += 4;
			int length = BitConverter.ToInt32(data, offset);
			offset += 4;
			// A negative length throws when the array is allocated, and a length past the end of
			// data makes BlockCopy throw; neither case is caught here.
			byte[] retVal = new byte[length];
			Buffer.BlockCopy(data, offset, retVal, 0, length);
			// Advancing by the copied length leaves offset on the first byte of the next value,
			// where the next parser starts.
			offset += length;
			return retVal;
		}
		/// <summary>
		/// After the presence byte, the CombatStateData constructor receives the same buffer and
		/// the offset by ref, so whatever it reads moves the caller's position too; every result
		/// parser below follows this pattern.
		/// </summary>
		internal static CombatStateData ParseGameStateServer_CombatStateData(byte[] data, ref int offset)
		{
			if(data[offset++] == (byte)0)
			{
				return null;
			}
			return new CombatStateData(data, ref offset);
		}
		/// <summary>
		/// Same header as ParseByteArray, but the length counts elements, so length * sizeof(long)
		/// bytes are copied: a length of 2 copies 16 bytes and moves offset 16 further. BlockCopy
		/// moves raw bytes, so the values keep the platform's byte order.
		/// </summary>
		internal static long[] ParseInt64Array(byte[] data, ref int offset)
		{
			if(data[offset++] == (byte)0)
			{
				return null;
			}
			offset += 4;
			int length = BitConverter.ToInt32(data, offset);
			offset += 4;
			long[] retVal = new long[length];
			Buffer.BlockCopy(data, offset, retVal, 0, length * sizeof(long));
			offset += length * sizeof(long);
			return retVal;
		}
		/// <summary>
		/// Returns null for a zero presence byte; otherwise ServerVersion's constructor continues
		/// reading from the advanced offset.
		/// </summary>
		internal static ServerVersion ParseGameStateServer_ServerVersion(byte[] data, ref int offset)
		{
			if(data[offset++] == (byte)0)
			{
				return null;
			}
			return new ServerVersion(data, ref offset);
		}
		internal static CheckStatusResult ParseGameStateServer_CheckStatusResult(byte[] data, ref int offset)
		{
			if(data[offset++] == (byte)0)
			{
				return null;
			}
			return new CheckStatusResult(data, ref offset);
		}
		/// <summary>
		/// Copies length bytes straight into the bool array, one byte per element; with length 3,
		/// three bytes are copied and offset moves 3.
		/// </summary>
		internal static bool[] ParseBooleanArray(byte[] data, ref int offset)
		{
			if(data[offset++] == (byte)0)
			{
				return null;
			}
			offset += 4;
			int length = BitConverter.ToInt32(data, offset);
			offset += 4;
			bool[] retVal = new bool[length];
			Buffer.BlockCopy(data, offset, retVal, 0, length);
			offset += length;
			return retVal;
		}
		internal static AuthTokenResult ParseGameStateServer_AuthTokenResult(byte[] data, ref int offset)
		{
			if(data[offset++] == (byte)0)
			{
				return null;
			}
			return new AuthTokenResult(data, ref offset);
		}
		internal static PlayerRankingResult ParseGameStateServer_PlayerRankingResult(byte[] data, ref int offset)
		{
			if(data[offset++] == (byte)0)
			{
				return null;
			}
			return new PlayerRankingResult(data, ref offset);
		}
		internal static AllianceRankingResult ParseGameStateServer_AllianceRankingResult(byte[] data, ref int offset)
		{
			if(data[offset++] == (byte)0)
			{
				return null;
			}
			return new AllianceRankingResult(data, ref offset);
		}
		internal static CommandResultWithDouble ParseGameStateServer_CommandResultWithDouble(byte[] data, ref int offset)
		{
			if(data[offset++] == (byte)0)
			{
				return null;
			}
			return new CommandResultWithDouble(data, ref offset);
		}
		internal static ResourceResult ParseGameStateServer_ResourceResult(byte[] data, ref int offset)
		{
			if(data[offset++] == (byte)0)
			{
				return null;
			}
			return new ResourceResult(data, ref offset);
		}
		internal static RegiontargetInfoResult ParseGameStateServer_RegiontargetInfoResult(byte[] data, ref int offset)
		{
			if(data[offset++] == (byte)0)
			{
				return null;
			}
			return new RegiontargetInfoResult(data, ref offset);
		}
		internal static RuinTargetInfoResult ParseGameStateServer_RuinTargetInfoResult(byte[] data, ref int offset)
		{
			if(data[offset++] == (byte)0)
			{
				return null;
			}
			return new RuinTargetInfoResult(data, ref offset);
		}
		internal static StartCombatResult ParseGameStateServer_StartCombatResult(byte[] data, ref int offset)
		{
			if(data[offset++] == (byte)0)
			{
				return null;
			}
			return new StartCombatResult(data, ref offset);
		}
		/// <summary>
		/// Used by both the retreat and the finish combat responses.
		/// </summary>
		internal static CombatEndResult ParseGameStateServer_CombatEndResult(byte[] data, ref int offset)
		{
			if(data[offset++] == (byte)0)
			{
				return null;
			}
			return new CombatEndResult(data, ref offset);
		}
		/// <summary>
		/// Shared by the spectate and combat-information responses.
		/// </summary>
		internal static SpectateCombatResult ParseGameStateServer_SpectateCombatResult(byte[] data, ref int offset)
		{
			if(data[offset++] == (byte)0)
			{
				return null;
			}
			return new SpectateCombatResult(data, ref offset);
		}
		internal static AllianceSuggestResult ParseGameStateServer_AllianceSuggestResult(byte[] data, ref int offset)
		{
			if(data[offset++] == (byte)0)
			{
				return null;
			}
			return new AllianceSuggestResult(data, ref offset);
		}
		internal static AllianceGetPOIOverviewResult ParseGameStateServer_AllianceGetPOIOverviewResult(byte[] data, ref int offset)
		{
			if(data[offset++] == (byte)0)
			{
				return null;
			}
			return new AllianceGetPOIOverviewResult(data, ref offset);
		}
		internal static AllianceGetSuperWeaponInfoResult ParseGameStateServer_AllianceGetSuperWeaponInfoResult(byte[] data, ref int offset)
		{
			if(data[offset++] == (byte)0)
			{
				return null;
			}
			return new AllianceGetSuperWeaponInfoResult(data, ref offset);
		}
		internal static PlayerGetPoiGainLossInfoResult ParseGameStateServer_PlayerGetPoiGainLossInfoResult(byte[] data, ref int offset)
		{
			if(data[offset++] == (byte)0)
			{
				return null;
			}
			return new PlayerGetPoiGainLossInfoResult(data, ref offset);
		}
		internal static PlayerNameSuggestResult ParseGameStateServer_PlayerNameSuggestResult(byte[] data, ref int offset)
		{
			if(data[offset++] == (byte)0)
			{
				return null;
			}
			return new PlayerNameSuggestResult(data, ref offset);
		}
		/// <summary>
		/// Builds a SimpleCommandResult from the Simulation.Communication namespace under the same
		/// presence-byte rule as the other result parsers.
		/// </summary>
		internal static SimpleCommandResult ParseSimulation_Communication_SimpleCommandResult(byte[] data, ref int offset)
		{
			if(data[offset++] == (byte)0)
			{
				return null;
			}
			return new SimpleCommandResult(data, ref offset);
		}
		/// <summary>
		/// Shared by the send, scrap and get-info support responses.
		/// </summary>
		internal static SupportInfoResult ParseGameStateServer_SupportInfoResult(byte[] data, ref int offset)
		{
			if(data[offset++] == (byte)0)
			{
				return null;
			}
			return new SupportInfoResult(data, ref offset);
		}
		internal static SupportersResult ParseGameStateServer_SupportersResult(byte[] data, ref int offset)
		{
			if(data[offset++] == (byte)0)
			{
				return null;
			}
			return new SupportersResult(data, ref offset);
		}
		internal static ScanItemCampsResult ParseGameStateServer_ScanItemCampsResult(byte[] data, ref int offset)
		{
			if(data[offset++] == (byte)0)
			{
				return null;
			}
			return new ScanItemCampsResult(data, ref offset);
		}
		/// <summary>
		/// Shared by both region search requests.
		/// </summary>
		internal static FindNpcOnRegionResult ParseGameStateServer_FindNpcOnRegionResult(byte[] data, ref int offset)
		{
			if(data[offset++] == (byte)0)
			{
				return null;
			}
			return new FindNpcOnRegionResult(data, ref offset);
		}
		/// <summary>
		/// Shared by both story event text requests.
		/// </summary>
		internal static CommandResultByteArray ParseGameStateServer_CommandResultByteArray(byte[] data, ref int offset)
		{
			if(data[offset++] == (byte)0)
			{
				return null;
			}
			return new CommandResultByteArray(data, ref offset);
		}
		/// <summary>
		/// Shorter overload: sends the first nineteen device fields, without androidSDKLevel and
		/// playServiceVersion, under its own identifier. Overload resolution picks it when a call
		/// passes nineteen device arguments, and EndSetDeviceInfo can complete either form since it
		/// reads nothing.
		/// </summary>
		public ICancelableAssyncResult BeginSetDeviceInfo(string name, int platform, string deviceId, string osString, int deviceResolutioX, int deviceResolutioY, float vDPI, float hDPI, int renderResolutioX, int renderResolutioY, long memory, int cpuCores, string cpuType, string gpuType, string gpuAPI, int advertiserIdType, string advertiserId, int clientBuildVersion, string clientLoca, AsyncCallback callback, object asyncState = null)
		{
			EdgeClient.Message newMessage_ = m_Client.BeginNewMessage(false);
			newMessage_.Append(3482818380u);
			newMessage_.Append(name);
			newMessage_.Append(platform);
			newMessage_.Append(deviceId);
			newMessage_.Append(osString);
			newMessage_.Append(deviceResolutioX);
			newMessage_.Append(deviceResolutioY);
			newMessage_.Append(vDPI);
			newMessage_.Append(hDPI);
			newMessage_.Append(renderResolutioX);
			newMessage_.Append(renderResolutioY);
			newMessage_.Append(memory);
			newMessage_.Append(cpuCores);
			newMessage_.Append(cpuType);
			newMessage_.Append(gpuType);
			newMessage_.Append(gpuAPI);
			newMessage_.Append(advertiserIdType);
			newMessage_.Append(advertiserId);
			newMessage_.Append(clientBuildVersion);
			newMessage_.Append(clientLoca);
			return newMessage_.Send(callback, asyncState, EdgeClient.RequestDispatchMode.GameThread);
		}
	}
}
