/*
 * Builds the info text for players added to a channel from a comma-separated content string.
 */
using Messenger.Shared;
using System.Collections.Generic;

namespace MessengerFrontend.Data
{
	public class MessageParticipantsAdded : Message
	{
		private List<Participant> Participants = new List<Participant>();

		public MessageParticipantsAdded(Messenger.MessageData _data) : base(_data)
		{
			// Content alternates id and name, as in MessageParticipantLeft.
			var sParts = _data.Content.Split(',');
			// Id and name are read in pairs. A pair whose id does not parse is skipped, and an odd
			// trailing part is ignored. For example, "5,A,x,B,9" adds only A with id 5. The names
			// are then joined with ", " into the translated text.
			for (int i = 0; i + 1 < sParts.Length; i += 2)
			{
				long iPlayerId;
				if (long.TryParse(sParts[i], out iPlayerId))
					Participants.Add(new Participant(_data.ChannelId, iPlayerId, sParts[i + 1], System.DateTime.UtcNow));
			}
			Content = SyraLin.Localization.Localization.TranslateFormat("Messenger_ChannelInfoParticipantsAdded", _data.SenderName, string.Join(", ", Participants.ConvertAll(p => p.PlayerName)));
		}
	}
}
