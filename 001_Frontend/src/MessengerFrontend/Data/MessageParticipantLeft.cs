/*
 * Builds a notice that one or more participants left a channel, from content of alternating id and
 * name pairs, recording a Participant for each and listing their names.
 */
using System;
using System.Collections.Generic;
using SyraLin.Localization;

namespace MessengerFrontend.Data
{
    public class MessageParticipantLeft : Message
    {
        private List<Participant> Participants = new List<Participant>();

        public MessageParticipantLeft(Messenger.MessageData _data) : base(_data)
        {
            var sPlayerNames = "";

            var sPlayerIds = _data.Content.Split(",".ToCharArray());
            // Steps by two over id,name pairs; a pair whose id fails to parse is skipped. Each
            // kept name is followed by ", ".
            for (int iId = 0; iId < sPlayerIds.Length; iId += 2)
            {
                long iPlayerId;
                if (long.TryParse(sPlayerIds[iId], out iPlayerId))
                {
                    var sPlayerName = sPlayerIds[iId + 1];
                    Participants.Add(new Participant(_data.ChannelId, iPlayerId, sPlayerName, DateTime.UtcNow));
                    sPlayerNames = sPlayerNames + sPlayerName + ", ";
                }
            }
            // Substring drops the final ", ", so "A, B, " becomes "A, B"; if no id parsed, the
            // list is empty, the length becomes -2 and Substring throws.
            Content = Localization.TranslateFormat("Messenger_ChannelInfoParticipantsLeft", sPlayerNames.Substring(0, sPlayerNames.Length - 2));
        }
    }
}
