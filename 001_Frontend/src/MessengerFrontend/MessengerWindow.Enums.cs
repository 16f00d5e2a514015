/*
 * Declares the messenger window's nested enums for channel kinds, text validation results, contact
 * tabs and views.
 */
using Frontend.UI.Windows;
using MessengerFrontend;
using MessengerFrontend.Data;
using Newtonsoft.Json;

namespace MessengerFrontend
{
    public partial class MessengerWindow : IBtnBackBehaviour
    {
        internal enum EChannelUIType
        {
            ConversationChannel,
            GroupChannel,
            Officers,
            Global,
            CombatReportChannel,
            AllianceChannel,
            NewsChannel
        }

        public enum ETextValidationReason
        {
            /// <summary>
            /// Valid is listed first, so it has value 0 and is the default of an unset
            /// ETextValidationReason.
            /// </summary>
            Valid,
            MinCharacterLimit,
            MaxCharacterLimit,
            IllegalCharacters
        }

        public enum ETabContacts
        {
            /// <summary>
            /// None has value 0, so an unset ETabContacts means no tab.
            /// </summary>
            None,
            Alliance,
            Recent,
            Friends,
            Ignored
        }

        public enum EView
        {
            ChannelList,
            NewConversation,
            Channel,
            Options,
            Contacts,
            GeneralOptions
        }
    }
}
