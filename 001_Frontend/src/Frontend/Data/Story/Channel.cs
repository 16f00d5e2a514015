/*
 * Provides the read-only story channel to the messenger UI through IChannel. Story and info
 * messages share one dictionary keyed by message Id. A new Id is stored, announced through
 * MessageAdded and becomes LastMessage, while a repeated Id only replaces the stored object.
 * Display switches are read from and written to the client configuration on every access rather
 * than cached. Callers move the unread counter through IncreaseUnreadCounter and
 * DecreaseUnreadCounter, and each actual change is reported through NumUnreadMessagesChanged; most
 * other IChannel members return fixed values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyraLin.Config;
using Messenger.Shared;
using MessengerFrontend;
using MessengerFrontend.Data;


namespace Frontend.Data.Story
{
    public class Channel : IChannel
    {
        /// <summary>
        /// Resetting NumUnreadMessages through its setter raises NumUnreadMessagesChanged if the
        /// count was not already zero; no event reports the removed messages.
        /// </summary>
        public void Clear()
        {
            m_Messages.Clear();
            NumUnreadMessages = 0;
            m_LastMessage = null;
            m_LastTextMessage = null;
        }

        public void AddMessage(StoryMessage _message, bool _bNotifyMessenger)
        {
            // A repeated Id swaps in the new object without raising MessageAdded or moving
            // LastMessage, so resending a message never shows a second bubble.
            if (m_Messages.ContainsKey(_message.Id))
            {
                m_Messages.Remove(_message.Id);
                m_Messages.Add(_message.Id,_message);
            }
            else
            {
                m_Messages.Add(_message.Id, _message);

                if (MessageAdded != null)
                {
                    // The bubble flag is true only when the caller asks for it and the ShowBubbles
                    // setting is on.
                    MessageAdded(this, _message, BubblesEnabled && _bNotifyMessenger);
                }
                // LastMessage is the most recently added new Id, not the message with the latest
                // SendTime.
                m_LastMessage = _message;
            }
        }

        public void AddMessage(EventInfoMessage _message, bool _bNotifyMessenger)
        {
            // Same handling as the StoryMessage overload; both kinds share the dictionary, so an
            // info message and a story message with equal Id replace each other.
            if (m_Messages.ContainsKey(_message.Id))
            {
                m_Messages.Remove(_message.Id);
                m_Messages.Add(_message.Id, _message);
            }
            else
            {
                m_Messages.Add(_message.Id, _message);

                if (MessageAdded != null)
                {
                    MessageAdded(this, _message, BubblesEnabled && _bNotifyMessenger);
                }
                m_LastMessage = _message;
            }
        }

        public void RemoveMessageById(long _id)
        {
        }

        /// <summary>
        /// Reports every message as read and always succeeds.
        /// </summary>
        public bool CheckMessagReadStatus(Message _message, out EMessageReadStatus _status)
        {
            _status = EMessageReadStatus.Read;
            return true;
        }

        public void IncreaseUnreadCounter(Message _message)
        {
            // Messages built from MessageData or by CreateFakeTextMessage start as Invalid, so
            // they only count once their status has been set to Unread.
            if(_message.ReadStatus == EMessageReadStatus.Unread)
            {
                ++NumUnreadMessages;
            }
        }

        public void DecreaseUnreadCounter()
        {
            // No floor is applied: called at zero, the count becomes -1 and the change event
            // fires.
            --NumUnreadMessages;
        }

        public void ResetNumUnreadMessages()
        {
        }

        #region events
        public event MessengerFrontend.Data.Changed<IChannel> OldestLastSeenChanged;

        public event MessengerFrontend.Data.Changed<IChannel> NumUnreadMessagesChanged;

        public event MessengerFrontend.Data.Changed<IChannel, Message, Boolean> MessageAdded;

#pragma warning disable 67
        /// <summary>
        /// These events are declared for IChannel but never raised here, which is why warning 67
        /// (event never used) is silenced around them.
        /// </summary>
        public event MessengerFrontend.Data.Changed<IChannel> ParticipantAdded;

        public event MessengerFrontend.Data.Changed<IChannel> ParticipantRemoved;
        public event MessengerFrontend.Data.Changed<IChannel> Changed;
#pragma warning restore 67

        #endregion

        #region properties

        public long Id
        {
            get
            {
                return 0;
            }
        }

        public string Name
        {
            get
            {
                return SyraLin.Localization.Localization.Translate("Messenger_StoryChannel");
            }
        }

        public string OwnerName
        {
            get
            {
                return "";
            }
        }

        public long OwnerId
        {
            get
            {
                return 0;
            }
        }

        public List<Participant> Participants
        {
            get
            {
                return m_Participants;
            }
        }

        /// <summary>
        /// Stored as "on" or "off". The getter compares against exactly "on" with a default of
        /// "on", so a missing key means enabled and any other text means disabled.
        /// ShowIncreaseMessageCounter and PushNotificationsEnabled follow the same pattern with
        /// their own keys.
        /// </summary>
        public bool BubblesEnabled
        {
            set
            {
                ConfigManager.SetValue("clientConfig", "Story", "ShowBubbles", value ? "on" : "off");
            }
            get
            {
                return string.Compare(ConfigManager.GetValue("Story", "ShowBubbles", "on"), "on") == 0; 
            }
        }

        public bool ShowIncreaseMessageCounter
        {
            set
            {
                ConfigManager.SetValue("clientConfig", "Story", "IncreaseCounter", value ? "on" : "off");
            }
            get
            {
                return string.Compare(ConfigManager.GetValue("Story", "IncreaseCounter", "on"), "on") == 0;
            }
        }

        public bool PushNotificationsEnabled
        {
            set
            {
                ConfigManager.SetValue("clientConfig", "Story", "LocalNotifications", value ? "on" : "off");
            }
            get
            {
                return string.Compare(ConfigManager.GetValue("Story", "LocalNotifications", "on"), "on") == 0;
            }
        }

        public DateTime CreationDate
        {
            get
            {
                return DateTime.MinValue;
            }
        }

        public int  NumUnreadMessages
        {
            get
            {
                return m_NumUnreadMessages;
            }
            // Equal values return early, so NumUnreadMessagesChanged fires only on a real change.
            private set
            {
                if (m_NumUnreadMessages == value)
                {
                    return;
                }
                m_NumUnreadMessages = value;
                if (NumUnreadMessagesChanged != null)
                {
                    NumUnreadMessagesChanged(this);
                }
            }
        }


        public List<Message> Messages
        {
            get
            {
                // Builds a new list on each call; editing it does not change the channel.
                return m_Messages.Values.ToList();
            }
        }

        public Message LastMessage
        {
            get
            {
                return m_LastMessage;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return true;
            }
        }

        public bool CanLeave
        {
            get
            {
                return false;
            }
        }

        public EChannelType ChannelType
        {
            get
            {
                return EChannelType.Story;
            }
        }

        public string Input
        {
            get
            {
                return "";
            }
            set
            {
            }
        }

        public bool IsFetchingMessages
        {
            get
            {
                return false;
            }
        }

        #endregion

        #region member vars

        int m_NumUnreadMessages = 0;
        Message m_LastMessage;
		Message m_LastTextMessage;
        /// <summary>
        /// Nothing in this class adds participants; Participants hands out this same list instance.
        /// </summary>
        List<Participant> m_Participants = new List<Participant>();
        Dictionary<long, Message> m_Messages = new Dictionary<long, Message>();
        #endregion
    }
}
