/*
 * Base for messages that carry parsed link data. The parameterless constructor only marks the type
 * as LinkMessage. The MessageData constructor lets Message copy the fields, then parses the
 * content and shows combat reports as Report and other links as Me or Other.
 */
namespace MessengerFrontend.Data
{
	using Messenger.Shared;
	using SimulationShared;

	public abstract class MessageLink : Message
	{
		public MessageLinkData LinkData;
		public string ButtonText;

		public MessageLink():
			base()
		{
			MessageType = EMessageType.LinkMessage;
		}
        public MessageLink(Messenger.MessageData _data)
            : base(_data)
		{
			LinkData = MessageLinkData.Deserialize(_data.Content);
			switch (MessageType)
            {
				case EMessageType.LinkMessage:
				{
					switch (LinkData.Type)
					{
						case EMessageLinkType.CombatReport:
						case EMessageLinkType.SharedCombatReport:
							ViewType = EMessageViewType.Report;
							break;

						default:
							ViewType = SenderId == MessengerManager.OwnPlayerId ? EMessageViewType.Me : EMessageViewType.Other;
							break;
					}

					break;
				}

			}
		}
	}
}
