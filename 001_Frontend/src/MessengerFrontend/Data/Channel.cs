using System;
using System.Collections.Generic;
using System.Linq;
using Messenger;
using Messenger.Shared;

namespace MessengerFrontend.Data {
  /// <summary>
  /// Three generic event signatures sharing one name, told apart by how many type arguments they
  /// take.
  /// </summary>
  public delegate void Changed<R, S, T>(R _arg, S _arg1, T _arg2);
  public delegate void Changed();
  public delegate void Changed<R>(R _arg);

  /// <summary>
  /// The client's view of one messenger channel.
  /// </summary>
  public interface IChannel {
    long Id { get; }
    string Name { get; }
    string OwnerName { get; }
    long OwnerId { get; }
    List<Participant> Participants { get; }
    bool BubblesEnabled { get; set; }
    bool ShowIncreaseMessageCounter { get; set; }
    bool PushNotificationsEnabled { get; set; }
    DateTime CreationDate { get; }
    /// <summary>
    /// Goes up through IncreaseUnreadCounter and back to zero through ResetNumUnreadMessages;
    /// NumUnreadMessagesChanged fires on a change.
    /// </summary>
    int NumUnreadMessages { get; }
    List<Message> Messages { get; }
    Message LastMessage { get; }
    bool IsReadOnly { get; }
    bool IsFetchingMessages { get; }
    bool CanLeave { get; }
    EChannelType ChannelType { get; }
    void RemoveMessageById(long _id);
    /// <summary>
    /// Returns whether a status could be worked out; only then is _status meaningful.
    /// </summary>
    bool CheckMessagReadStatus(Message _message, out EMessageReadStatus _status);
    void IncreaseUnreadCounter(Message _message);
    void ResetNumUnreadMessages();

    /// <summary>
    /// Text typed in the channel but not yet sent.
    /// </summary>
    string Input { get; set; }

    event Changed<IChannel> Changed;
    event Changed<IChannel> NumUnreadMessagesChanged;
    event Changed<IChannel> OldestLastSeenChanged;
    event Changed<IChannel> ParticipantAdded;
    event Changed<IChannel> ParticipantRemoved;
    /// <summary>
    /// The handler gets the channel, the message and a flag.
    /// </summary>
    event Changed<IChannel, Message, bool> MessageAdded;
  }
  /// <summary>
  /// Whether text can be written into a channel (read-only channels take no input).
  /// </summary>
  public enum EChatMode {
    Enabled,
    ReadOnly
  }

  /// <summary>
  /// A channel the messenger server knows (or, with a negative id, a local conversation placeholder
  /// until the server creates it). Filled from ChannelData and kept up to date by MessengerManager.
  /// </summary>
  public class Channel : IChannel {
    protected long m_iId;
    string m_sName;
    string m_sOwnerName;
    long m_iOwnerId;
    EChannelType m_eChannelType;
    DateTime m_CreationDate;
    DateTime m_OldestLastSeen;
    bool m_bIsReadOnly;
    bool m_bBubblesEnabled = true;
    bool m_bShowIncreaseMessageCounter = true;
    bool m_bPushNotificationsEnabled = true;
    int m_iNumUnreadMessages;
    Message m_LastMessage;
    List<Participant> m_Participants = new List<Participant>();
    List<Message> m_Messages = new List<Message>();

    /// <summary>
    /// True once the full history was fetched (or nothing is to fetch).
    /// </summary>
    public bool IsInitialized { get; set; }
    public bool IsFetchingMessages { get; set; }
    public string Input { get; set; }

    public event Changed<IChannel> Changed;
    public event Changed<IChannel> NumUnreadMessagesChanged;
    public event Changed<IChannel> OldestLastSeenChanged;
    public event Changed<IChannel> ParticipantAdded;
    public event Changed<IChannel> ParticipantRemoved;
    public event Changed<IChannel, Message, bool> MessageAdded;
    public event Changed<IChannel> BubblesEnabledChanged;
    public event Changed<IChannel> ShowIncreaseMessageCounterChanged;
    public event Changed<IChannel> PushNotificationsEnabledChanged;

    protected Channel() {
      Input = "";
    }

    public Channel(ChannelData _data) : this() {
      Update(_data);
      m_iNumUnreadMessages = _data.NumUnreadMessages;
      if (_data.LastMessage != null)
        m_LastMessage = Message.CreateMessage(_data.LastMessage);
    }

    /// <summary>
    /// Alliance channels get their own type, so the window can tell them apart.
    /// </summary>
    public static Channel Create(ChannelData _data) {
      return _data.ChannelType == (byte)EChannelType.AllianceChannel ? new AllianceChannel(_data) : new Channel(_data);
    }

    /// <summary>
    /// Local conversation with one other player, keyed by the negated other player's id.
    /// </summary>
    public static Channel CreateFakeConversationChannel(long _iOtherPlayerId, string _sOtherPlayerName, string _sChannelName, long _iOwnPlayerId, string _sOwnPlayerName) {
      Channel channel = new Channel();
      channel.m_iId = -_iOtherPlayerId;
      channel.m_sName = _sChannelName;
      channel.m_iOwnerId = _iOwnPlayerId;
      channel.m_sOwnerName = _sOwnPlayerName;
      channel.m_eChannelType = EChannelType.ConversationChannel;
      channel.m_CreationDate = DateTime.UtcNow;
      channel.m_Participants.Add(new Participant(channel.m_iId, _iOwnPlayerId, _sOwnPlayerName, DateTime.UtcNow));
      channel.m_Participants.Add(new Participant(channel.m_iId, _iOtherPlayerId, _sOtherPlayerName, DateTime.MinValue));
      channel.IsInitialized = true;
      return channel;
    }

    /// <summary>
    /// Takes over the server's view of the channel; messages are left alone.
    /// </summary>
    public void Update(ChannelData _data) {
      m_iId = _data.Id;
      m_sName = _data.Name;
      m_iOwnerId = _data.OwnerId;
      m_sOwnerName = _data.OwnerName;
      m_eChannelType = (EChannelType)_data.ChannelType;
      m_CreationDate = _data.CreationDate;
      m_bIsReadOnly = _data.IsReadOnly;
      m_bShowIncreaseMessageCounter = _data.OptionIncreaseNewCounter;
      m_bBubblesEnabled = _data.OptionShowNotification;
      m_bPushNotificationsEnabled = _data.OptionPushNotifications;
      m_OldestLastSeen = _data.OldestLastSeen;
      m_Participants = _data.Participants != null ? _data.Participants.Select(p => new Participant(p)).ToList() : new List<Participant>();

      if (Changed != null)
        Changed(this);
    }

    public long Id { get { return m_iId; } }

    /// <summary>
    /// Channels without a name (conversations, unnamed groups) show the other participants.
    /// </summary>
    public string Name {
      get {
        if (!string.IsNullOrEmpty(m_sName))
          return m_sName;
        return string.Join(", ", m_Participants.Where(p => p.PlayerId != MessengerManager.OwnPlayerId).Select(p => p.PlayerName));
      }
    }

    public string OwnerName { get { return m_sOwnerName; } }
    public long OwnerId { get { return m_iOwnerId; } }
    public List<Participant> Participants { get { return m_Participants; } }
    public DateTime CreationDate { get { return m_CreationDate; } }
    public List<Message> Messages { get { return m_Messages; } }
    public Message LastMessage { get { return m_LastMessage; } }
    public bool IsReadOnly { get { return m_bIsReadOnly; } }
    public EChannelType ChannelType { get { return m_eChannelType; } }
    public EChatMode ChatMode { get { return m_bIsReadOnly ? EChatMode.ReadOnly : EChatMode.Enabled; } }

    /// <summary>
    /// Only conversations and group channels can be left; alliance and global channels follow
    /// membership.
    /// </summary>
    public virtual bool CanLeave {
      get { return m_eChannelType == EChannelType.ConversationChannel || m_eChannelType == EChannelType.GroupChannel; }
    }

    public bool BubblesEnabled {
      get { return m_bBubblesEnabled; }
      set {
        if (m_bBubblesEnabled == value)
          return;
        m_bBubblesEnabled = value;
        if (BubblesEnabledChanged != null)
          BubblesEnabledChanged(this);
      }
    }

    public bool ShowIncreaseMessageCounter {
      get { return m_bShowIncreaseMessageCounter; }
      set {
        if (m_bShowIncreaseMessageCounter == value)
          return;
        m_bShowIncreaseMessageCounter = value;
        if (ShowIncreaseMessageCounterChanged != null)
          ShowIncreaseMessageCounterChanged(this);
      }
    }

    public bool PushNotificationsEnabled {
      get { return m_bPushNotificationsEnabled; }
      set {
        if (m_bPushNotificationsEnabled == value)
          return;
        m_bPushNotificationsEnabled = value;
        if (PushNotificationsEnabledChanged != null)
          PushNotificationsEnabledChanged(this);
      }
    }

    /// <summary>
    /// The oldest time any participant last looked at the channel: own messages sent before it are
    /// read by everyone.
    /// </summary>
    public DateTime OldestLastSeen {
      get { return m_OldestLastSeen; }
      set {
        if (m_OldestLastSeen == value)
          return;
        m_OldestLastSeen = value;
        if (OldestLastSeenChanged != null)
          OldestLastSeenChanged(this);
      }
    }

    public int NumUnreadMessages {
      get { return m_iNumUnreadMessages; }
      private set {
        if (m_iNumUnreadMessages == value)
          return;
        m_iNumUnreadMessages = value;
        if (NumUnreadMessagesChanged != null)
          NumUnreadMessagesChanged(this);
      }
    }

    /// <summary>
    /// A message from another player counts as unread until the channel is viewed
    /// (ResetNumUnreadMessages); a message already held (same id) is not added twice.
    /// </summary>
    public void AddMessage(Message _message) {
      if (_message.Id >= 0 && m_Messages.Any(m => m.Id == _message.Id))
        return;

      m_Messages.Add(_message);
      m_LastMessage = _message;

      bool bFromOther = _message.SenderId != MessengerManager.OwnPlayerId;
      if (bFromOther)
        IncreaseUnreadCounter(_message);

      if (MessageAdded != null)
        MessageAdded(this, _message, m_bBubblesEnabled && bFromOther);
    }

    /// <summary>
    /// Replaces the history with the server's, oldest first.
    /// </summary>
    public void UpdateMessages(IEnumerable<Message> _messages) {
      m_Messages = _messages.OrderBy(m => m.SendTime).ToList();
      if (m_Messages.Count > 0)
        m_LastMessage = m_Messages[m_Messages.Count - 1];
      IsInitialized = true;

      if (Changed != null)
        Changed(this);
    }

    public void ClearMessages() {
      m_Messages.Clear();
    }

    /// <summary>
    /// Forgets the history so the next viewing fetches it again.
    /// </summary>
    public void Reset() {
      ClearMessages();
      IsInitialized = false;
    }

    public void RemoveMessageById(long _id) {
      m_Messages.RemoveAll(m => m.Id == _id);
    }

    public void AddParticipant(Participant _participant) {
      if (m_Participants.Any(p => p.PlayerId == _participant.PlayerId))
        return;

      m_Participants.Add(_participant);
      if (ParticipantAdded != null)
        ParticipantAdded(this);
    }

    public void RemoveParticipant(long _iPlayerId) {
      if (m_Participants.RemoveAll(p => p.PlayerId == _iPlayerId) > 0 && ParticipantRemoved != null)
        ParticipantRemoved(this);
    }

    /// <summary>
    /// Own messages are Pending until the server has them (negative local id), then Unread until
    /// every participant has seen the channel after they were sent, then Read. Returns true when
    /// the status differs from the one the message holds.
    /// </summary>
    public bool CheckMessagReadStatus(Message _message, out EMessageReadStatus _status) {
      _status = _message.ReadStatus;
      if (_message.SenderId != MessengerManager.OwnPlayerId)
        return false;

      if (_message.Id < 0)
        _status = EMessageReadStatus.Pending;
      else
        _status = m_OldestLastSeen >= _message.SendTime ? EMessageReadStatus.Read : EMessageReadStatus.Unread;

      return _status != _message.ReadStatus;
    }

    public void IncreaseUnreadCounter(Message _message) {
      _message.ReadStatus = EMessageReadStatus.Unread;
      ++NumUnreadMessages;
    }

    public void ResetNumUnreadMessages() {
      NumUnreadMessages = 0;
    }

    /// <summary>
    /// Version change: Channel has no static state.
    /// </summary>
    public static void VersionChangeReset() {
    }
  }

  /// <summary>
  /// The channel of the own alliance: it follows alliance membership and cannot be left by itself.
  /// </summary>
  public class AllianceChannel : Channel {
    public AllianceChannel(ChannelData _data) : base(_data) {
    }

    public override bool CanLeave { get { return false; } }
  }
}
