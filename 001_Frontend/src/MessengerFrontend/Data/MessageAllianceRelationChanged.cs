/*
 * Describes a change in relation with another alliance. The content is
 * "otherName,oldCode,newCode", with both codes as bytes. Content is set only when both codes
 * parse. Each code is turned into translated text by the same mapping, and all three values fill
 * one format string.
 */
using System;
using SyraLin.Localization;

namespace MessengerFrontend.Data
{
    public class MessageAllianceRelationChanged : Message
    {
        public string sOtherAllianceName;
        public byte iOldRelation;
        public byte iNewRelation;
        public MessageAllianceRelationChanged(Messenger.MessageData _data) : base(_data)
        {
            var sMessage = _data.Content.Split(",".ToCharArray());
            // Position 2 is indexed, so at least three fields are needed. The alliance name is
            // stored only after both codes parse.
            if (byte.TryParse(sMessage[1], out iOldRelation) && byte.TryParse(sMessage[2], out iNewRelation))
            {
                var sOldRelation = "";
                var sNewRelation = "";
                sOtherAllianceName = sMessage[0];

                // Codes follow the inline labels: 0 none, 1 allied, 2 non-aggression pact, 3
                // enemy. Case order does not matter. A code above 3 leaves the text empty.
                switch (iOldRelation)
                {
                    case 0://Neutral
                        sOldRelation = Localization.Translate("None");
                        break;
                    case 1://Allied
                        sOldRelation = Localization.Translate("Allied");
                        break;
                    case 3://At War
                        sOldRelation = Localization.Translate("Enemy");
                        break;
                    case 2://Neutral (Non-aggression)
                        sOldRelation = Localization.Translate("Non_Aggression_Pact");
                        break;
                }

                // This mapping matches the one above. A new relation code must be added to both
                // switches, or the old and new texts will differ.
                switch (iNewRelation)
                {
                    case 0://Neutral
                        sNewRelation = Localization.Translate("None");
                        break;
                    case 1://Allied
                        sNewRelation = Localization.Translate("Allied");
                        break;
                    case 3://At War
                        sNewRelation = Localization.Translate("Enemy");
                        break;
                    case 2://Neutral (Non-aggression)
                        sNewRelation = Localization.Translate("Non_Aggression_Pact");
                        break;
                }

                Content = Localization.TranslateFormat("Messenger_AllianceRelationChanged", sOtherAllianceName, sOldRelation, sNewRelation);
            }
        }
    }
}
