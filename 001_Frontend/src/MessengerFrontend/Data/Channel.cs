using System;
using System.Collections.Generic;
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
}
