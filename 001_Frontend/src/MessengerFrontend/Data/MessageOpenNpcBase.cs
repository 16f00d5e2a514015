/*
 * Turns a link message about an NPC base into localized button text and content.
 */
namespace MessengerFrontend.Data
{
	public class MessageOpenNpcBase : MessageLink
	{
		public MessageOpenNpcBase(Messenger.MessageData _data) : base(_data)
		{
			var linkData = LinkData as SimulationShared.OpenNpcBaseMessageLinkData;

			ButtonText = SyraLin.Localization.Localization.Translate("Messenger_OpenNpcBaseLinkButton");
			// The key ends with the camp name of the link's NPC type, and the level fills the
			// format. For example, NPCType 0x04 gives the suffix Fort.
			Content = SyraLin.Localization.Localization.TranslateFormat("Messenger_OpenNpcBaseLinkMessage_" + (ECampType)linkData.NPCType, linkData.Level);
		}

		/// <summary>
		/// Values match the SimulationShared.ECampType entries of the same names.
		/// </summary>
		public enum ECampType : byte
		{
			GrindCamp = 0x01,
			Outpost = 0x03,
			Fort = 0x04,
			ProgressCamp = 0x05,
			SpeedupCamp = 0x06
		}
	}

}
