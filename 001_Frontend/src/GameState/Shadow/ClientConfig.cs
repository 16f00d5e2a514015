/*
 * Holds the latest received values of a fixed set of client configuration settings and passes
 * changes on to the client config created in the constructor. ParseUpdateData reads a stream of
 * records, each a 32-bit member tag followed by that member's payload, until a zero tag. A value
 * that differs is stored here and, when the client object's CanSync is true, handed to its
 * matching setter. If any setter reports a change, the client object is added to changedObjects
 * once at the end. The interface properties expose the stored values read-only, and
 * ParseUpdateDataLegacy decodes the same tags when Frontend.Version.UseOldVersion is set.
 */
using System;
using System.Collections.Generic;
using SyraLin.Network;
using System.IO;

namespace GameState
{
    namespace Shadow
    {
        public class ClientConfig : IClientConfig
        {
            /// <summary>
            /// The client object is built around this instance and m_ClientObject is assigned
            /// nowhere else in this class, so each shadow keeps one client config for its lifetime.
            /// </summary>
            public ClientConfig()
            {
                m_ClientObject = new GameState.ClientConfig(this);
            }
            public GameState.ClientConfig ClientObject
            {
                get { return m_ClientObject; }
            }

            /// <summary>
            /// changedObjects collects objects that need a change notification. It may be null, in
            /// which case the report at the end is skipped.
            /// </summary>
            internal void ParseUpdateData(BinaryReader reader, System.Collections.Generic.HashSet<SyraLin.Network.ISync> changedObjects)
            {
                // The flag is read on every call, so the choice between the two decoders can
                // differ from one update to the next.
                if (Frontend.Version.UseOldVersion)
                {
                ParseUpdateDataLegacy(reader, changedObjects);
                }
                else
                {
                // Becomes true only through a client setter's result. An update whose records only
                // change shadow fields, or change nothing, leaves the client object out of
                // changedObjects.
                bool changed = false;
                while (true)
                {
                    // Tags are matched, not ordered, so members may arrive in any order and any
                    // number of times, and the last value wins. A stream that ends before the zero
                    // tag makes ReadUInt32 throw EndOfStreamException.
                    uint member = reader.ReadUInt32();
                    // A tag with no case here reads no payload, so the next four bytes are taken
                    // as the following tag.
                    switch (member)
                    {
                        case 2609778736: // m_PreferredLocale
                            {
                                // Nullable strings carry a presence byte. A 0 means null and
                                // nothing more is read. Any other byte is followed by a
                                // BinaryReader string: a 7-bit-encoded length, then UTF-8 bytes.
                                // Example: bytes 01 02 followed by two ASCII letters give a
                                // two-character string.
                                string value = reader.ReadByte() == 0 ? null : reader.ReadString();
                                // String != compares contents, so an equal string in a new
                                // instance is not treated as a change.
                                if (m_PreferredLocale != value)
                                {
                                    // The shadow field is set before the client is asked, so it
                                    // records the received value even when CanSync is false and
                                    // the client keeps its old one.
                                    m_PreferredLocale = value;
                                    if (m_ClientObject != null)
                                    {
                                        // Without CanSync the value does not reach the client and
                                        // changed is untouched. Nothing in this method flags the
                                        // client for a later catch-up.
                                        if (m_ClientObject.CanSync)
                                            changed |= m_ClientObject.SetPreferredLocale(value);
                                    }
                                }
                                break;
                            }
                        case 1382612821: // m_PushNotifications
                            {
                                // ReadBoolean consumes one byte and treats any nonzero byte as
                                // true.
                                bool value = reader.ReadBoolean();
                                // Example: m_PushNotifications starts false, so an incoming false
                                // is dropped here without calling the client. Only a true byte is
                                // stored and passed on.
                                if (m_PushNotifications != value)
                                {
                                    m_PushNotifications = value;
                                    if (m_ClientObject != null)
                                    {
                                        if (m_ClientObject.CanSync)
                                            changed |= m_ClientObject.SetPushNotifications(value);
                                    }
                                }
                                break;
                            }
                        case 1954956872: // m_PNSound
                            {
                                bool value = reader.ReadBoolean();
                                // Example: a stream that carries PNSound true twice, starting from
                                // false, calls SetPNSound once, because the repeat matches the
                                // stored value.
                                if (m_PNSound != value)
                                {
                                    m_PNSound = value;
                                    if (m_ClientObject != null)
                                    {
                                        if (m_ClientObject.CanSync)
                                            changed |= m_ClientObject.SetPNSound(value);
                                    }
                                }
                                break;
                            }
                        case 1208191775: // m_PNVibration
                            {
                                bool value = reader.ReadBoolean();
                                // The setter's bool result, not the comparison above, decides
                                // whether this record counts toward changed. So a record can
                                // update the shadow and still leave changed false.
                                if (m_PNVibration != value)
                                {
                                    m_PNVibration = value;
                                    if (m_ClientObject != null)
                                    {
                                        if (m_ClientObject.CanSync)
                                            changed |= m_ClientObject.SetPNVibration(value);
                                    }
                                }
                                break;
                            }
                        case 535473076: // m_PNMessengerNewConversation
                            {
                                // Each boolean record is exactly five bytes: the four-byte tag and
                                // one value byte.
                                bool value = reader.ReadBoolean();
                                if (m_PNMessengerNewConversation != value)
                                {
                                    m_PNMessengerNewConversation = value;
                                    if (m_ClientObject != null)
                                    {
                                        if (m_ClientObject.CanSync)
                                            changed |= m_ClientObject.SetPNMessengerNewConversation(value);
                                    }
                                }
                                break;
                            }
                        case 3006254251: // m_PNMessengerConversationChannelDefault
                            {
                                // Example: this tag, then byte 01, with the field false and
                                // CanSync true, sets m_PNMessengerConversationChannelDefault to
                                // true and calls SetPNMessengerConversationChannelDefault(true).
                                bool value = reader.ReadBoolean();
                                if (m_PNMessengerConversationChannelDefault != value)
                                {
                                    m_PNMessengerConversationChannelDefault = value;
                                    if (m_ClientObject != null)
                                    {
                                        if (m_ClientObject.CanSync)
                                            changed |= m_ClientObject.SetPNMessengerConversationChannelDefault(value);
                                    }
                                }
                                break;
                            }
                        case 3248959961: // m_PNMessengerNewGroupChat
                            {
                                bool value = reader.ReadBoolean();
                                // CanSync is checked again for every record rather than once per
                                // update, so each setting is forwarded or skipped on its own.
                                if (m_PNMessengerNewGroupChat != value)
                                {
                                    m_PNMessengerNewGroupChat = value;
                                    if (m_ClientObject != null)
                                    {
                                        if (m_ClientObject.CanSync)
                                            changed |= m_ClientObject.SetPNMessengerNewGroupChat(value);
                                    }
                                }
                                break;
                            }
                        case 4104608797: // m_PNMessengerGroupChatChannelDefault
                            {
                                bool value = reader.ReadBoolean();
                                // Example with CanSync false: a true byte sets the field, the
                                // setter is not called and changed keeps its value. Unless another
                                // record changed something, the client object stays out of
                                // changedObjects.
                                if (m_PNMessengerGroupChatChannelDefault != value)
                                {
                                    m_PNMessengerGroupChatChannelDefault = value;
                                    if (m_ClientObject != null)
                                    {
                                        if (m_ClientObject.CanSync)
                                            changed |= m_ClientObject.SetPNMessengerGroupChatChannelDefault(value);
                                    }
                                }
                                break;
                            }
                        case 2476270834: // m_AchievementLastVisitedDate
                            {
                                // The date setting is the only 64-bit payload. ReadInt64 takes
                                // eight little-endian bytes, so this record is twelve bytes with
                                // its tag. Because the field starts at 0, an incoming 0 is not
                                // forwarded until some other value has been stored.
                                long value = reader.ReadInt64();
                                if (m_AchievementLastVisitedDate != value)
                                {
                                    m_AchievementLastVisitedDate = value;
                                    if (m_ClientObject != null)
                                    {
                                        if (m_ClientObject.CanSync)
                                            changed |= m_ClientObject.SetAchievementLastVisitedDate(value);
                                    }
                                }
                                break;
                            }
                        case 2354063110: // m_MessengerBlockStrangers
                            {
                                bool value = reader.ReadBoolean();
                                // Records are independent, so this setting can change in the same
                                // update as the conversation settings above. Each setter call
                                // happens in stream order, not in case order.
                                if (m_MessengerBlockStrangers != value)
                                {
                                    m_MessengerBlockStrangers = value;
                                    if (m_ClientObject != null)
                                    {
                                        if (m_ClientObject.CanSync)
                                            changed |= m_ClientObject.SetMessengerBlockStrangers(value);
                                    }
                                }
                                break;
                            }
                        case 350496510: // m_MessengerProfanityFilterEnabled
                            {
                                // If the stream ends after this tag, ReadBoolean throws. Fields
                                // from earlier records of this update are already stored and
                                // forwarded, and changedObjects has not been updated.
                                bool value = reader.ReadBoolean();
                                if (m_MessengerProfanityFilterEnabled != value)
                                {
                                    m_MessengerProfanityFilterEnabled = value;
                                    if (m_ClientObject != null)
                                    {
                                        if (m_ClientObject.CanSync)
                                            changed |= m_ClientObject.SetMessengerProfanityFilterEnabled(value);
                                    }
                                }
                                break;
                            }
                        case 2465494668: // m_PNMilitary
                            {
                                // Example of a cleared setting: with m_PNMilitary true, a 00 byte
                                // stores false and passes false to SetPNMilitary.
                                bool value = reader.ReadBoolean();
                                if (m_PNMilitary != value)
                                {
                                    m_PNMilitary = value;
                                    if (m_ClientObject != null)
                                    {
                                        if (m_ClientObject.CanSync)
                                            changed |= m_ClientObject.SetPNMilitary(value);
                                    }
                                }
                                break;
                            }
                        case 1250267886: // m_PNEconomy
                            {
                                bool value = reader.ReadBoolean();
                                if (m_PNEconomy != value)
                                {
                                    // The IClientConfig.PNEconomy getter returns this field, so it
                                    // sees the new value as soon as this assignment runs, before
                                    // the zero tag is read.
                                    m_PNEconomy = value;
                                    if (m_ClientObject != null)
                                    {
                                        if (m_ClientObject.CanSync)
                                            changed |= m_ClientObject.SetPNEconomy(value);
                                    }
                                }
                                break;
                            }
                        case 943801239: // m_PNArmyProductionFinished
                            {
                                bool value = reader.ReadBoolean();
                                // Example within one update: PNArmyProductionFinished true, then
                                // false, starting from false. Both records differ from the stored
                                // value, so the setter is called with true and then false, and the
                                // field ends false.
                                if (m_PNArmyProductionFinished != value)
                                {
                                    m_PNArmyProductionFinished = value;
                                    if (m_ClientObject != null)
                                    {
                                        if (m_ClientObject.CanSync)
                                            changed |= m_ClientObject.SetPNArmyProductionFinished(value);
                                    }
                                }
                                break;
                            }
                        case 2210501602: // m_PNSupportProductionFinished
                            {
                                // Any byte other than 00 counts as true, so 01 and FF both set
                                // m_PNSupportProductionFinished to true.
                                bool value = reader.ReadBoolean();
                                if (m_PNSupportProductionFinished != value)
                                {
                                    m_PNSupportProductionFinished = value;
                                    if (m_ClientObject != null)
                                    {
                                        if (m_ClientObject.CanSync)
                                            changed |= m_ClientObject.SetPNSupportProductionFinished(value);
                                    }
                                }
                                break;
                            }
                        case 1378156246: // m_PNBaseDestroyed
                            {
                                bool value = reader.ReadBoolean();
                                // Example of the report: if this is the only record that changes
                                // and SetPNBaseDestroyed returns true, the zero tag adds the
                                // client object to changedObjects. If it returns false, nothing is
                                // added.
                                if (m_PNBaseDestroyed != value)
                                {
                                    m_PNBaseDestroyed = value;
                                    if (m_ClientObject != null)
                                    {
                                        if (m_ClientObject.CanSync)
                                            changed |= m_ClientObject.SetPNBaseDestroyed(value);
                                    }
                                }
                                break;
                            }
                        case 1832263718: // m_PNSuperweaponReady
                            {
                                bool value = reader.ReadBoolean();
                                if (m_PNSuperweaponReady != value)
                                {
                                    // The shadow keeps no history. After this assignment the
                                    // previous value is gone, and nothing here records which
                                    // members changed, only whether any did.
                                    m_PNSuperweaponReady = value;
                                    if (m_ClientObject != null)
                                    {
                                        if (m_ClientObject.CanSync)
                                            changed |= m_ClientObject.SetPNSuperweaponReady(value);
                                    }
                                }
                                break;
                            }
                        case 141224770: // m_PNBuildingFinished
                            {
                                // Tag values are fixed 32-bit constants that must equal the
                                // sender's. The same constants appear in ParseUpdateDataLegacy.
                                bool value = reader.ReadBoolean();
                                if (m_PNBuildingFinished != value)
                                {
                                    m_PNBuildingFinished = value;
                                    if (m_ClientObject != null)
                                    {
                                        if (m_ClientObject.CanSync)
                                            changed |= m_ClientObject.SetPNBuildingFinished(value);
                                    }
                                }
                                break;
                            }
                        case 3534917621: // m_PNUnitOrTWFinished
                            {
                                bool value = reader.ReadBoolean();
                                // Example with CanSync true: the field is false, byte 01 arrives
                                // and SetPNUnitOrTWFinished returns false. The field is now true,
                                // but this record leaves changed as it was.
                                if (m_PNUnitOrTWFinished != value)
                                {
                                    m_PNUnitOrTWFinished = value;
                                    if (m_ClientObject != null)
                                    {
                                        if (m_ClientObject.CanSync)
                                            changed |= m_ClientObject.SetPNUnitOrTWFinished(value);
                                    }
                                }
                                break;
                            }
                        case 2010546744: // m_PNPowerProduction
                            {
                                // Example of a full update that carries only this member: tag, 01,
                                // then four zero bytes. With the field false, the value is stored
                                // and forwarded, and the update ends.
                                bool value = reader.ReadBoolean();
                                if (m_PNPowerProduction != value)
                                {
                                    m_PNPowerProduction = value;
                                    if (m_ClientObject != null)
                                    {
                                        if (m_ClientObject.CanSync)
                                            changed |= m_ClientObject.SetPNPowerProduction(value);
                                    }
                                }
                                break;
                            }
                        case 231503849: // m_PNCoolantProduction
                            {
                                bool value = reader.ReadBoolean();
                                if (m_PNCoolantProduction != value)
                                {
                                    // The setter is called inside the parse loop, before later
                                    // records are read. So the client object has only the records
                                    // so far applied when SetPNCoolantProduction runs.
                                    m_PNCoolantProduction = value;
                                    if (m_ClientObject != null)
                                    {
                                        if (m_ClientObject.CanSync)
                                            changed |= m_ClientObject.SetPNCoolantProduction(value);
                                    }
                                }
                                break;
                            }
                        case 1554456897: // m_MessengerPushNotifications
                            {
                                // Separate from the PushNotifications tag near the top. Each has
                                // its own field, getter and setter, and a record for one never
                                // touches the other.
                                bool value = reader.ReadBoolean();
                                if (m_MessengerPushNotifications != value)
                                {
                                    m_MessengerPushNotifications = value;
                                    if (m_ClientObject != null)
                                    {
                                        if (m_ClientObject.CanSync)
                                            changed |= m_ClientObject.SetMessengerPushNotifications(value);
                                    }
                                }
                                break;
                            }
                        case 2086245397: // m_AttackUnitLayout
                            {
                                // Same presence-byte string form as the locale. A 0 byte while the
                                // field is still null is no change. A 0 byte after a non-null
                                // layout sets it back to null and forwards null to
                                // SetAttackUnitLayout.
                                string value = reader.ReadByte() == 0 ? null : reader.ReadString();
                                if (m_AttackUnitLayout != value)
                                {
                                    m_AttackUnitLayout = value;
                                    if (m_ClientObject != null)
                                    {
                                        if (m_ClientObject.CanSync)
                                            changed |= m_ClientObject.SetAttackUnitLayout(value);
                                    }
                                }
                                break;
                            }
                        case 198285336: // m_RecoverAchievementsConfirmation
                            {
                                // Both confirmation settings are plain booleans read with
                                // ReadBoolean. Like every member, they are reported only through
                                // the shared changed flag, not one by one.
                                bool value = reader.ReadBoolean();
                                if (m_RecoverAchievementsConfirmation != value)
                                {
                                    m_RecoverAchievementsConfirmation = value;
                                    if (m_ClientObject != null)
                                    {
                                        if (m_ClientObject.CanSync)
                                            changed |= m_ClientObject.SetRecoverAchievementsConfirmation(value);
                                    }
                                }
                                break;
                            }
                        case 2301083094: // m_RecoverResourceConfirmation
                            {
                                // A new member follows this same shape: a case here, a backing
                                // field below and an IClientConfig getter returning it.
                                bool value = reader.ReadBoolean();
                                if (m_RecoverResourceConfirmation != value)
                                {
                                    m_RecoverResourceConfirmation = value;
                                    if (m_ClientObject != null)
                                    {
                                        if (m_ClientObject.CanSync)
                                            changed |= m_ClientObject.SetRecoverResourceConfirmation(value);
                                    }
                                }
                                break;
                            }
                        // Zero is the end marker, so no member can use tag 0. The client object is
                        // added at most once per call, however many setters returned true.
                        case 0:
                            if (changed && changedObjects != null)
                                changedObjects.Add(m_ClientObject);
                            return;
                    }
                }
                }
            }


            /// <summary>
            /// The getters are explicit interface implementations that return the stored shadow
            /// values. They are reachable only through IClientConfig and show the last decoded
            /// value even when the client object was not updated.
            /// </summary>
            string IClientConfig.PreferredLocale
            {
                get { return m_PreferredLocale; }
            }

            bool IClientConfig.PushNotifications
            {
                get { return m_PushNotifications; }
            }

            bool IClientConfig.PNSound
            {
                get { return m_PNSound; }
            }

            bool IClientConfig.PNVibration
            {
                get { return m_PNVibration; }
            }

            bool IClientConfig.PNMessengerNewConversation
            {
                get { return m_PNMessengerNewConversation; }
            }

            bool IClientConfig.PNMessengerConversationChannelDefault
            {
                get { return m_PNMessengerConversationChannelDefault; }
            }

            bool IClientConfig.PNMessengerNewGroupChat
            {
                get { return m_PNMessengerNewGroupChat; }
            }

            bool IClientConfig.PNMessengerGroupChatChannelDefault
            {
                get { return m_PNMessengerGroupChatChannelDefault; }
            }

            /// <summary>
            /// The raw 64-bit value as received. No conversion to a date type happens here.
            /// </summary>
            long IClientConfig.AchievementLastVisitedDate
            {
                get { return m_AchievementLastVisitedDate; }
            }

            bool IClientConfig.MessengerBlockStrangers
            {
                get { return m_MessengerBlockStrangers; }
            }

            bool IClientConfig.MessengerProfanityFilterEnabled
            {
                get { return m_MessengerProfanityFilterEnabled; }
            }

            bool IClientConfig.PNMilitary
            {
                get { return m_PNMilitary; }
            }

            bool IClientConfig.PNEconomy
            {
                get { return m_PNEconomy; }
            }

            bool IClientConfig.PNArmyProductionFinished
            {
                get { return m_PNArmyProductionFinished; }
            }

            bool IClientConfig.PNSupportProductionFinished
            {
                get { return m_PNSupportProductionFinished; }
            }

            bool IClientConfig.PNBaseDestroyed
            {
                get { return m_PNBaseDestroyed; }
            }

            bool IClientConfig.PNSuperweaponReady
            {
                get { return m_PNSuperweaponReady; }
            }

            bool IClientConfig.PNBuildingFinished
            {
                get { return m_PNBuildingFinished; }
            }

            bool IClientConfig.PNUnitOrTWFinished
            {
                get { return m_PNUnitOrTWFinished; }
            }

            bool IClientConfig.PNPowerProduction
            {
                get { return m_PNPowerProduction; }
            }

            bool IClientConfig.PNCoolantProduction
            {
                get { return m_PNCoolantProduction; }
            }

            bool IClientConfig.MessengerPushNotifications
            {
                get { return m_MessengerPushNotifications; }
            }

            /// <summary>
            /// Null when no layout was received or when the last record for it carried a 0 presence
            /// byte.
            /// </summary>
            string IClientConfig.AttackUnitLayout
            {
                get { return m_AttackUnitLayout; }
            }

            bool IClientConfig.RecoverAchievementsConfirmation
            {
                get { return m_RecoverAchievementsConfirmation; }
            }

            bool IClientConfig.RecoverResourceConfirmation { get { return m_RecoverResourceConfirmation; }}


            /// <summary>
            /// The shadow is read-only through IClientConfig, so asking for Changeable always
            /// throws NotSupportedException.
            /// </summary>
            public IClientConfigChangeable Changeable
            {
                get { throw new NotSupportedException(); }
            }
            /// <summary>
            /// Fields start at their defaults: null strings, false bools and 0 for the long. A
            /// first record equal to its default is therefore not forwarded, and the client object
            /// keeps whatever value it had.
            /// </summary>
            private string m_PreferredLocale;
            private bool m_PushNotifications;
            private bool m_PNSound;
            private bool m_PNVibration;
            private bool m_PNMessengerNewConversation;
            private bool m_PNMessengerConversationChannelDefault;
            private bool m_PNMessengerNewGroupChat;
            private bool m_PNMessengerGroupChatChannelDefault;
            private long m_AchievementLastVisitedDate;
            private bool m_MessengerBlockStrangers;
            private bool m_MessengerProfanityFilterEnabled;
            private bool m_PNMilitary;
            private bool m_PNEconomy;
            private bool m_PNArmyProductionFinished;
            private bool m_PNSupportProductionFinished;
            private bool m_PNBaseDestroyed;
            private bool m_PNSuperweaponReady;
            private bool m_PNBuildingFinished;
            private bool m_PNUnitOrTWFinished;
            private bool m_PNPowerProduction;
            private bool m_PNCoolantProduction;
            private bool m_MessengerPushNotifications;
            private string m_AttackUnitLayout;
            private bool m_RecoverAchievementsConfirmation;
            private bool m_RecoverResourceConfirmation;
            public event SyraLin.Network.Change OnChange;
            /// <summary>
            /// The client config created in the constructor. Every case null-checks it before
            /// calling a setter.
            /// </summary>
            private GameState.ClientConfig m_ClientObject;
            /// <summary>
            /// Decodes the same records as ParseUpdateData, with the same payload formats and
            /// forwarding rules, and is used when Frontend.Version.UseOldVersion is true. The two
            /// switches must stay in step for every tag they share.
            /// </summary>
            internal void ParseUpdateDataLegacy(BinaryReader reader, System.Collections.Generic.HashSet<SyraLin.Network.ISync> changedObjects)
            {
                bool changed = false;
                while (true)
                {
                    // Checking 0 first changes nothing, since switch matching does not depend on
                    // case order.
                    uint member = reader.ReadUInt32();
                    switch (member)
                    {
                        case 0:
                            // Ends the update exactly as the main decoder does: at most one
                            // report, and only when a set was passed.
                            if (changed && changedObjects != null)
                                changedObjects.Add(m_ClientObject);
                            return;
                        case 2609778736: // m_PreferredLocale
                            {
                                // Same presence-byte rule as the main decoder: a 0 byte yields
                                // null without reading a string.
                                string value = reader.ReadByte() == 0 ? null : reader.ReadString();
                                if (m_PreferredLocale != value)
                                {
                                    m_PreferredLocale = value;
                                    if (m_ClientObject != null)
                                    {
                                        if (m_ClientObject.CanSync)
                                            changed |= m_ClientObject.SetPreferredLocale(value);
                                    }
                                }
                                break;
                            }
                        case 1382612821: // m_PushNotifications
                            {
                                // Each shared case mirrors its twin in ParseUpdateData: same tag,
                                // same read, same comparison and same setter. A stream of shared
                                // tags therefore decodes to the same field values either way.
                                bool value = reader.ReadBoolean();
                                if (m_PushNotifications != value)
                                {
                                    m_PushNotifications = value;
                                    if (m_ClientObject != null)
                                    {
                                        if (m_ClientObject.CanSync)
                                            changed |= m_ClientObject.SetPushNotifications(value);
                                    }
                                }
                                break;
                            }
                        case 1954956872: // m_PNSound
                            {
                                bool value = reader.ReadBoolean();
                                if (m_PNSound != value)
                                {
                                    m_PNSound = value;
                                    if (m_ClientObject != null)
                                    {
                                        if (m_ClientObject.CanSync)
                                            changed |= m_ClientObject.SetPNSound(value);
                                    }
                                }
                                break;
                            }
                        case 1208191775: // m_PNVibration
                            {
                                bool value = reader.ReadBoolean();
                                if (m_PNVibration != value)
                                {
                                    m_PNVibration = value;
                                    if (m_ClientObject != null)
                                    {
                                        if (m_ClientObject.CanSync)
                                            changed |= m_ClientObject.SetPNVibration(value);
                                    }
                                }
                                break;
                            }
                        case 535473076: // m_PNMessengerNewConversation
                            {
                                bool value = reader.ReadBoolean();
                                if (m_PNMessengerNewConversation != value)
                                {
                                    m_PNMessengerNewConversation = value;
                                    if (m_ClientObject != null)
                                    {
                                        if (m_ClientObject.CanSync)
                                            changed |= m_ClientObject.SetPNMessengerNewConversation(value);
                                    }
                                }
                                break;
                            }
                        case 3006254251: // m_PNMessengerConversationChannelDefault
                            {
                                bool value = reader.ReadBoolean();
                                if (m_PNMessengerConversationChannelDefault != value)
                                {
                                    m_PNMessengerConversationChannelDefault = value;
                                    if (m_ClientObject != null)
                                    {
                                        if (m_ClientObject.CanSync)
                                            changed |= m_ClientObject.SetPNMessengerConversationChannelDefault(value);
                                    }
                                }
                                break;
                            }
                        case 3248959961: // m_PNMessengerNewGroupChat
                            {
                                bool value = reader.ReadBoolean();
                                if (m_PNMessengerNewGroupChat != value)
                                {
                                    m_PNMessengerNewGroupChat = value;
                                    if (m_ClientObject != null)
                                    {
                                        if (m_ClientObject.CanSync)
                                            changed |= m_ClientObject.SetPNMessengerNewGroupChat(value);
                                    }
                                }
                                break;
                            }
                        case 4104608797: // m_PNMessengerGroupChatChannelDefault
                            {
                                bool value = reader.ReadBoolean();
                                if (m_PNMessengerGroupChatChannelDefault != value)
                                {
                                    m_PNMessengerGroupChatChannelDefault = value;
                                    if (m_ClientObject != null)
                                    {
                                        if (m_ClientObject.CanSync)
                                            changed |= m_ClientObject.SetPNMessengerGroupChatChannelDefault(value);
                                    }
                                }
                                break;
                            }
                        case 2476270834: // m_AchievementLastVisitedDate
                            {
                                // Eight-byte payload as in the main decoder. Any other width would
                                // shift where every later tag is read.
                                long value = reader.ReadInt64();
                                if (m_AchievementLastVisitedDate != value)
                                {
                                    m_AchievementLastVisitedDate = value;
                                    if (m_ClientObject != null)
                                    {
                                        if (m_ClientObject.CanSync)
                                            changed |= m_ClientObject.SetAchievementLastVisitedDate(value);
                                    }
                                }
                                break;
                            }
                        case 2354063110: // m_MessengerBlockStrangers
                            {
                                bool value = reader.ReadBoolean();
                                if (m_MessengerBlockStrangers != value)
                                {
                                    m_MessengerBlockStrangers = value;
                                    if (m_ClientObject != null)
                                    {
                                        if (m_ClientObject.CanSync)
                                            changed |= m_ClientObject.SetMessengerBlockStrangers(value);
                                    }
                                }
                                break;
                            }
                        case 350496510: // m_MessengerProfanityFilterEnabled
                            {
                                bool value = reader.ReadBoolean();
                                if (m_MessengerProfanityFilterEnabled != value)
                                {
                                    m_MessengerProfanityFilterEnabled = value;
                                    if (m_ClientObject != null)
                                    {
                                        if (m_ClientObject.CanSync)
                                            changed |= m_ClientObject.SetMessengerProfanityFilterEnabled(value);
                                    }
                                }
                                break;
                            }
                        case 2465494668: // m_PNMilitary
                            {
                                bool value = reader.ReadBoolean();
                                if (m_PNMilitary != value)
                                {
                                    m_PNMilitary = value;
                                    if (m_ClientObject != null)
                                    {
                                        if (m_ClientObject.CanSync)
                                            changed |= m_ClientObject.SetPNMilitary(value);
                                    }
                                }
                                break;
                            }
                        case 1250267886: // m_PNEconomy
                            {
                                bool value = reader.ReadBoolean();
                                if (m_PNEconomy != value)
                                {
                                    m_PNEconomy = value;
                                    if (m_ClientObject != null)
                                    {
                                        if (m_ClientObject.CanSync)
                                            changed |= m_ClientObject.SetPNEconomy(value);
                                    }
                                }
                                break;
                            }
                        case 943801239: // m_PNArmyProductionFinished
                            {
                                bool value = reader.ReadBoolean();
                                if (m_PNArmyProductionFinished != value)
                                {
                                    m_PNArmyProductionFinished = value;
                                    if (m_ClientObject != null)
                                    {
                                        if (m_ClientObject.CanSync)
                                            changed |= m_ClientObject.SetPNArmyProductionFinished(value);
                                    }
                                }
                                break;
                            }
                        case 2210501602: // m_PNSupportProductionFinished
                            {
                                bool value = reader.ReadBoolean();
                                if (m_PNSupportProductionFinished != value)
                                {
                                    m_PNSupportProductionFinished = value;
                                    if (m_ClientObject != null)
                                    {
                                        if (m_ClientObject.CanSync)
                                            changed |= m_ClientObject.SetPNSupportProductionFinished(value);
                                    }
                                }
                                break;
                            }
                        case 1378156246: // m_PNBaseDestroyed
                            {
                                // Example: with m_PNBaseDestroyed false, CanSync true and a 01
                                // byte, the field becomes true and SetPNBaseDestroyed(true)
                                // decides whether changed turns true.
                                bool value = reader.ReadBoolean();
                                if (m_PNBaseDestroyed != value)
                                {
                                    m_PNBaseDestroyed = value;
                                    if (m_ClientObject != null)
                                    {
                                        if (m_ClientObject.CanSync)
                                            changed |= m_ClientObject.SetPNBaseDestroyed(value);
                                    }
                                }
                                break;
                            }
                        case 1832263718: // m_PNSuperweaponReady
                            {
                                bool value = reader.ReadBoolean();
                                if (m_PNSuperweaponReady != value)
                                {
                                    m_PNSuperweaponReady = value;
                                    if (m_ClientObject != null)
                                    {
                                        if (m_ClientObject.CanSync)
                                            changed |= m_ClientObject.SetPNSuperweaponReady(value);
                                    }
                                }
                                break;
                            }
                        case 141224770: // m_PNBuildingFinished
                            {
                                bool value = reader.ReadBoolean();
                                if (m_PNBuildingFinished != value)
                                {
                                    m_PNBuildingFinished = value;
                                    if (m_ClientObject != null)
                                    {
                                        if (m_ClientObject.CanSync)
                                            changed |= m_ClientObject.SetPNBuildingFinished(value);
                                    }
                                }
                                break;
                            }
                        case 3534917621: // m_PNUnitOrTWFinished
                            {
                                bool value = reader.ReadBoolean();
                                if (m_PNUnitOrTWFinished != value)
                                {
                                    m_PNUnitOrTWFinished = value;
                                    if (m_ClientObject != null)
                                    {
                                        if (m_ClientObject.CanSync)
                                            changed |= m_ClientObject.SetPNUnitOrTWFinished(value);
                                    }
                                }
                                break;
                            }
                        case 2010546744: // m_PNPowerProduction
                            {
                                bool value = reader.ReadBoolean();
                                if (m_PNPowerProduction != value)
                                {
                                    m_PNPowerProduction = value;
                                    if (m_ClientObject != null)
                                    {
                                        if (m_ClientObject.CanSync)
                                            changed |= m_ClientObject.SetPNPowerProduction(value);
                                    }
                                }
                                break;
                            }
                        case 231503849: // m_PNCoolantProduction
                            {
                                bool value = reader.ReadBoolean();
                                if (m_PNCoolantProduction != value)
                                {
                                    m_PNCoolantProduction = value;
                                    if (m_ClientObject != null)
                                    {
                                        if (m_ClientObject.CanSync)
                                            changed |= m_ClientObject.SetPNCoolantProduction(value);
                                    }
                                }
                                break;
                            }
                        case 1554456897: // m_MessengerPushNotifications
                            {
                                bool value = reader.ReadBoolean();
                                if (m_MessengerPushNotifications != value)
                                {
                                    m_MessengerPushNotifications = value;
                                    if (m_ClientObject != null)
                                    {
                                        if (m_ClientObject.CanSync)
                                            changed |= m_ClientObject.SetMessengerPushNotifications(value);
                                    }
                                }
                                break;
                            }
                        case 2086245397: // m_AttackUnitLayout
                            {
                                // Last case of this decoder. No recover-confirmation tags follow,
                                // so m_RecoverAchievementsConfirmation and
                                // m_RecoverResourceConfirmation are never written on this path.
                                string value = reader.ReadByte() == 0 ? null : reader.ReadString();
                                if (m_AttackUnitLayout != value)
                                {
                                    m_AttackUnitLayout = value;
                                    if (m_ClientObject != null)
                                    {
                                        if (m_ClientObject.CanSync)
                                            changed |= m_ClientObject.SetAttackUnitLayout(value);
                                    }
                                }
                                break;
                            }
                    }
                }
            }
        }
    }
}
