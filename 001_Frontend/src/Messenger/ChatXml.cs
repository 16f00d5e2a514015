/*
 * Decodes chat records from a byte buffer, one class per record kind. Every constructor takes the
 * buffer and a cursor passed by ref. It reads its fields in a fixed order through EdgeClient parse
 * helpers and leaves the cursor just past the record, so the caller can read the next record from
 * the same offset. The read order is the wire layout: moving, adding or dropping one read shifts
 * every later field. ChannelData is the nested case, handing the cursor to MessengerMaster helpers
 * for its participant array and two message records partway through its own fields.
 */
using System;
using Magma;
using SyraLin.Network;
namespace Messenger
{
    public class ChannelData
    {
        /// <summary>
        /// Reads fifteen values in the same order the fields are declared; the cursor must sit at
        /// the start of a channel record.
        /// </summary>
        public ChannelData(byte[] data, ref int offset)
        {
            Id = EdgeClient.ParseInt64(data, ref offset);
            Name = EdgeClient.ParseString(data, ref offset);
            OwnerId = EdgeClient.ParseInt64(data, ref offset);
            OwnerName = EdgeClient.ParseString(data, ref offset);
            ChannelType = EdgeClient.ParseByte(data, ref offset);
            // A helper decodes the participant array from the same cursor, so its length and
            // contents decide where the next field begins.
            Participants = MessengerMaster.ParseParticipantDataArray(data, ref offset);
            // Both message records come through the same helper and are told apart only by
            // position: the first read fills LastMessage, the second LastTextMessage.
            LastMessage = MessengerMaster.ParseMessenger_MessageData(data, ref offset);
            LastTextMessage = MessengerMaster.ParseMessenger_MessageData(data, ref offset);
            CreationDate = EdgeClient.ParseDateTime(data, ref offset);
            NumUnreadMessages = EdgeClient.ParseInt32(data, ref offset);
            OptionIncreaseNewCounter = EdgeClient.ParseBoolean(data, ref offset);
            OptionShowNotification = EdgeClient.ParseBoolean(data, ref offset);
            OptionPushNotifications = EdgeClient.ParseBoolean(data, ref offset);
            IsReadOnly = EdgeClient.ParseBoolean(data, ref offset);
            OldestLastSeen = EdgeClient.ParseDateTime(data, ref offset);
        }
        
        public long Id;
        
        public string Name;
        
        public long OwnerId;
        
        public string OwnerName;
        
        public byte ChannelType;
        
        public ParticipantData[] Participants;
        
        public MessageData LastMessage;
        
        public MessageData LastTextMessage;
        
        public System.DateTime CreationDate;
        
        public int NumUnreadMessages;
        
        public bool OptionIncreaseNewCounter;
        
        public bool OptionShowNotification;
        
        public bool OptionPushNotifications;
        
        public bool IsReadOnly;
        
        public System.DateTime OldestLastSeen;
    }
    
    public class MessageData
    {
        /// <summary>
        /// Reads seven values; here SenderName comes before SenderId, the reverse of the owner id
        /// and name order in the channel record.
        /// </summary>
        public MessageData(byte[] data, ref int offset)
        {
            Id = EdgeClient.ParseInt64(data, ref offset);
            ChannelId = EdgeClient.ParseInt64(data, ref offset);
            SenderName = EdgeClient.ParseString(data, ref offset);
            SenderId = EdgeClient.ParseInt64(data, ref offset);
            MessageType = EdgeClient.ParseByte(data, ref offset);
            Content = EdgeClient.ParseString(data, ref offset);
            SendTime = EdgeClient.ParseDateTime(data, ref offset);
        }
        
        public long Id;
        
        public long ChannelId;
        
        public string SenderName;
        
        public long SenderId;
        
        public byte MessageType;
        
        public string Content;
        
        public System.DateTime SendTime;
    }
    
    public class ParticipantData
    {
        /// <summary>
        /// Reads two 64-bit ids, then the name, then the last-seen time.
        /// </summary>
        public ParticipantData(byte[] data, ref int offset)
        {
            PlayerId = EdgeClient.ParseInt64(data, ref offset);
            ChannelId = EdgeClient.ParseInt64(data, ref offset);
            PlayerName = EdgeClient.ParseString(data, ref offset);
            LastSeen = EdgeClient.ParseDateTime(data, ref offset);
        }
        
        public long PlayerId;
        
        public long ChannelId;
        
        public string PlayerName;
        
        public System.DateTime LastSeen;
    }
    
    public class InteractionData
    {
        /// <summary>
        /// Reads the id, name, time and a one-byte type code, in that order.
        /// </summary>
        public InteractionData(byte[] data, ref int offset)
        {
            OtherPlayerId = EdgeClient.ParseInt64(data, ref offset);
            OtherPlayerName = EdgeClient.ParseString(data, ref offset);
            InteractionTime = EdgeClient.ParseDateTime(data, ref offset);
            InteractionType = EdgeClient.ParseByte(data, ref offset);
        }
        
        public long OtherPlayerId;
        
        public string OtherPlayerName;
        
        public System.DateTime InteractionTime;
        
        public byte InteractionType;
    }
    
    public class PlayerRelationData
    {
        /// <summary>
        /// Reads the id, name and a one-byte relation code, leaving the cursor right after that
        /// byte.
        /// </summary>
        public PlayerRelationData(byte[] data, ref int offset)
        {
            OtherPlayerId = EdgeClient.ParseInt64(data, ref offset);
            OtherPlayerName = EdgeClient.ParseString(data, ref offset);
            RelationType = EdgeClient.ParseByte(data, ref offset);
        }
        
        public long OtherPlayerId;
        
        public string OtherPlayerName;
        
        public byte RelationType;
    }
    
    public class CreateChannelResult
    {
        /// <summary>
        /// The 32-bit result code comes before the 64-bit channel id, so the record spans exactly
        /// these two reads.
        /// </summary>
        public CreateChannelResult(byte[] data, ref int offset)
        {
            Result = EdgeClient.ParseInt32(data, ref offset);
            ChannelId = EdgeClient.ParseInt64(data, ref offset);
        }
        
        public int Result;
        
        public long ChannelId;
    }
    
    public class ViewChannelResult
    {
        /// <summary>
        /// Reads a 32-bit error code followed by a date-time value.
        /// </summary>
        public ViewChannelResult(byte[] data, ref int offset)
        {
            ErrorCode = EdgeClient.ParseInt32(data, ref offset);
            PreviousLastSeen = EdgeClient.ParseDateTime(data, ref offset);
        }
        
        public int ErrorCode;
        
        public System.DateTime PreviousLastSeen;
    }
}
