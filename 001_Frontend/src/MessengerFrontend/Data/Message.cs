/*
 * Models a messenger message as public fields and turns server MessageData into the matching
 * subclass. CreateMessage switches on the numeric message type; for link messages it first
 * deserializes the content to read the link type and picks the class from that. The protected
 * constructor copies the shared fields, leaves ReadStatus Invalid and sets ViewType to Info. Text
 * messages instead become Me or Other by comparing the sender with MessengerManager.OwnPlayerId.
 * Any type the switches do not handle ends in NotImplementedException.
 */
using Messenger.Shared;
using SimulationShared;
using System;

namespace MessengerFrontend.Data
{
    public class Message
    {
        public long Id;
        public long ChannelId;
        public long SenderId;
        public string SenderName = "";
        public string Headline = "";
        public string Content = "";
        public EMessageType MessageType;
        public DateTime SendTime;
        public EMessageReadStatus ReadStatus;
        public EMessageViewType ViewType;

        //create messages by given message data in data
        public static Message CreateMessage(Messenger.MessageData _data)
        {
            // The raw int is cast without checking, so unknown numbers simply match no case.
            switch ((EMessageType)_data.MessageType)
            {
                case EMessageType.AllianceDescriptionChanged:
                    return new MessageAllianceDescriptionChanged(_data);

                case EMessageType.AllianceRename:
                    return new MessageAllianceRename(_data);
                
                case EMessageType.AllianceMemberJoined:
                    return new MessageAllianceMemberJoined(_data);
                
                case EMessageType.AllianceMemberLeft:
                    return new MessageAllianceMemberLeft(_data);

                case EMessageType.KickedFromAlliance:
                    return new MessageKickedFromAlliance(_data);
                
                case EMessageType.ParticipantLeft:
                    return new MessageParticipantLeft(_data);
                
                case EMessageType.ParticipantsAdded:
                    return new MessageParticipantsAdded(_data);

                case EMessageType.AllianceMemberPromoted:
                    return new MessageAllianceMemberPromoted(_data);

                case EMessageType.AllianceMemberDemoted:
                    return new MessageAllianceMemberDemoted(_data);

                case EMessageType.AllianceRelationChanged:
                    return new MessageAllianceRelationChanged(_data);

                case EMessageType.Text:
                    return new Message(_data);

                case EMessageType.LinkMessage:
                {
                    // Deserialize already throws for content it cannot parse or link types it does
                    // not know, before this switch is reached; here the content is parsed only to
                    // choose the class.
                    MessageLinkData msgLinkData = MessageLinkData.Deserialize(_data.Content);
					switch (msgLinkData.Type)
					{
						case EMessageLinkType.AllianceInvite:
							return new MessageAllianceInvite(_data);

						case EMessageLinkType.OpenAlliance:
							return new MessageOpenAlliance(_data);

						case EMessageLinkType.CombatReport:
						case EMessageLinkType.SharedCombatReport:
							return new MessageCombatReport(_data);

						case EMessageLinkType.OpenNpcBase:
							return new MessageOpenNpcBase(_data);

						case EMessageLinkType.OpenPlayerBase:
							return new MessageOpenPlayerBase(_data);

						case EMessageLinkType.OpenPoi:
							return new MessageOpenPoi(_data);

						case EMessageLinkType.PlayerSwitchedServer:
							return new MessagePlayerSwitchedServer(_data);

						case EMessageLinkType.PoiChange:
							return new MessagePoiChange(_data);

						case EMessageLinkType.SuperWeaponReportOld:
							return new MessageSuperWeaponReportOld(_data);
						
						case EMessageLinkType.SuperWeaponReport:
							return new MessageSuperWeaponReport(_data);
						
						case EMessageLinkType.SuperWeaponCharged:
							return new MessageSuperWeaponCharged(_data);			
					}
					// Link types that Deserialize accepts but this switch lacks, such as
					// GotoCoordinate, break out here and reach the NotImplementedException below.
					break;
				}
            }
            throw new NotImplementedException("MessageType " + _data.MessageType + " not implemented.");
        }

        /// <summary>
        /// Leaves Id 0, empty strings and default enum values; object initializers and subclasses
        /// fill in the rest.
        /// </summary>
        public Message()
        {
        }

        /// <summary>
        /// Builds a local text message that always shows as sent by the local player (Me)
        /// regardless of _senderId, stamped with the current UTC time.
        /// </summary>
        public static Message CreateFakeTextMessage(long _id, long _channelId, string _senderName, long _senderId, string _content)
        {
            return new Message
            {
                Id = _id,
                ChannelId = _channelId,
                SenderName = _senderName,
                SenderId = _senderId,
                MessageType = EMessageType.Text,
                Content = _content,
                SendTime = DateTime.UtcNow,
                ReadStatus = EMessageReadStatus.Invalid,
                ViewType = EMessageViewType.Me,
            };
        }

        protected Message(Messenger.MessageData _data)
        {
            Id = _data.Id;
            ChannelId = _data.ChannelId;
            SenderName = _data.SenderName;
            SenderId = _data.SenderId;
            MessageType = (EMessageType)_data.MessageType;
            Content = _data.Content;
            SendTime = _data.SendTime;
            // The status stays Invalid until something else sets it; Channel.IncreaseUnreadCounter
            // counts only Unread.
            ReadStatus = EMessageReadStatus.Invalid;
            ViewType = EMessageViewType.Info;

            // Only text messages get a sender-based view here; MessageLink's constructor runs
            // after this and sets the view again for link messages.
            switch (MessageType)
            {
                case EMessageType.Text:
                    ViewType = SenderId == MessengerManager.OwnPlayerId ? EMessageViewType.Me : EMessageViewType.Other;
                    break;
            }
        }
    }
}
