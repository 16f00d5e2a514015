using Messenger.Shared;
using System.Collections.Generic;

namespace MessengerFrontend.Data
{
	public class MessageParticipantsAdded : Message
	{
		/// <summary>
		/// The participants this message reports as added.
		/// </summary>
		private List<Participant> Participants;
	}
}
