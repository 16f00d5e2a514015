/*
 * Fills the messenger's list-box rows for the open channel, the channel list and the
 * channel-selection popup, and handles their clicks. ChannelViewSetMessages turns each message of
 * CurrentChannel into one row, choosing a report layout, a news-clip layout or a plain text
 * layout. ChannelListUpdateAllChannels sorts m_Channels into m_ChannelListSortedChannels, and row
 * indices, click handlers and visible-item refreshes all index that list, so it must reflect the
 * latest sort. The channel-selection popup stores a callback on open; close and back report -1 to
 * it, and picking a row reports the chosen channel's Id. All widget writes go through proxies,
 * mostly inside NuiManager.Instance.SendUpdate lambdas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Messenger.Shared;
using Magma;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SyraLin.Localization;
using SyraLin.Util;
using SimulationShared;
using SimulationShared.Combat;
using Frontend.Data.Story;
using Frontend;
using Frontend.Helper;
using Frontend.MDExtensions;
using Frontend.UI.Util;
using Frontend.UI.Windows;
using GameStaticData;
using SyraLin.Scene;
using MessengerFrontend.Data;
using Magma.NUI;
using SharedChannelType = Messenger.Shared.EChannelType;

namespace MessengerFrontend
{
    public partial class MessengerWindow : IBtnBackBehaviour
    {
        #region CHANNELLIST / GLOBAL UI

        /// <summary>
        /// Writes rows _iStartIndex up to but not including _iEndIndex. The row index i is both the
        /// index into CurrentChannel.Messages and the list item index, so the list box must mirror
        /// the message order. Every local is reset for each row, so values from one message never
        /// carry into the next. _bUpdateReadStatus only matters for rows whose view type is Me.
        /// </summary>
        private void ChannelViewSetMessages (VirtualListBoxProxy _vlb, int _iStartIndex, int _iEndIndex, bool _bUpdateReadStatus)
        {
            for (int i = _iStartIndex; i < _iEndIndex; i++) {
                string buttonText                               = null;
                Int16  senderType                               = 0;
                Int16  itemType                                 = 0;
                string iconTexture                              = "";
                MessageLink msgLink                             = null;
                MessageCombatReport msgCombatReport             = null;
                bool isReport                                   = false;
                bool isSharedReport                             = false;
                string playerName                               = "";
                string headerColor                              = "";
                string textColor                                = "";
                int    backgroundOffset                         = 0;
                string secondaryText                            = "";
                string techLevel                                = "";
                string targetBaseLevel                          = "";
                bool debrisCamp                                 = false;
                bool mainHall                                   = false;
                bool instanceCamp                               = false;
                string lootIconTexture                          = "";
                Int64  numLootedResources                       = 0;
                int    itemSwitchIndex                          = 0;
                int    lootedItemId                             = 0;
                string itemName                                 = "";

                // A local copy, so the superweapon branches can force the Report layout without
                // changing the message itself.
                var msgViewType = CurrentChannel.Messages[i].ViewType;
                var msgType     = CurrentChannel.Messages[i].MessageType;

                if (msgType == EMessageType.LinkMessage)
                {
                    // The cast expects every LinkMessage to be a MessageLink; the combat report
                    // branch further expects a MessageCombatReport and
                    // CombatReportMessageLinkData.
                    msgLink         = (MessageLink) CurrentChannel.Messages[i];
                    buttonText      = msgLink.ButtonText;
                    EMessageLinkType msgLinkType = msgLink.LinkData.Type;
                    if (msgLinkType == EMessageLinkType.CombatReport || msgLinkType == EMessageLinkType.SharedCombatReport)
                    {
                        isReport                            = true;
                        isSharedReport                      = msgLink.LinkData.Type == EMessageLinkType.SharedCombatReport;
                        msgCombatReport                     = (MessageCombatReport) msgLink;
                        var msgCombatReportLinkData         = msgCombatReport.LinkData as CombatReportMessageLinkData;
                        iconTexture                         = msgCombatReport.TargetIcon;
                        // itemType is 1 for Offense reports and 0 otherwise; further down, only
                        // itemType > 0 puts the target icon into bmpOther.
                        itemType                            = (Int16) (msgCombatReportLinkData.CombatReportType ==
                            SimCombatResult.ECombatReportType.Offense ? 1 : 0);
                        if (msgLink.LinkData.Type == EMessageLinkType.SharedCombatReport)
                        {
                            // Only shared reports set senderType: 1 when the own player sent it, 2
                            // when someone else did. Non-shared reports keep 0. The value becomes
                            // the swtReportType index.
                            senderType = (Int16)(CurrentChannel.Messages[i].SenderId == OwnPlayerId ? 1 : 2);
                        }
                       
                        //Report header
                        var combatReport                    = (MessageCombatReport) msgLink;
                        playerName                          = combatReport.TargetPlayerName;
                        secondaryText                       = combatReport.SecondaryText;
                        techLevel                           = combatReport.ActorTechLevel.ToString();
                        targetBaseLevel                     = combatReport.TargetTechLevel.ToString();
                        debrisCamp                          = combatReport.CombatTargetType == CombatSetup.ETargetType.NPCBase;
                        mainHall                            = combatReport.NpcBaseType == ENPCBaseType.Fort;
                        instanceCamp                        = combatReport.NpcBaseType == ENPCBaseType.Outpost;
                        numLootedResources                  = combatReport.LootedMainResource;
                        // itemSwitchIndex selects the swtPlayerNameOrLoot page. Example: an
                        // NPCBase target that is not a Fort or Outpost, with 500 looted resources
                        // and no loot item, gets 1. With LootItemId 7 and a Defeat state it gets
                        // 3. Fort and Outpost get 2, and any other target type gets 0.
                        if (debrisCamp)
                        {
                            if (mainHall || instanceCamp)
                            {
                                itemSwitchIndex             = 2;
                            }
                            else
                            {
                                if (numLootedResources > 0)
                                {
                                    itemSwitchIndex         = 1;
                                }

                                //Experimental Loot Item: 
                                if (combatReport.LootItemId > 0)
                                {
                                    lootedItemId = combatReport.LootItemId;
                                    // The item is looked up by the link data's IdMDItemLoot, while
                                    // the guard tests combatReport.LootItemId. The result supplies
                                    // both the loot icon and the display name.
                                    var MDItem 				= GameStaticData.MDMain.Instance.Items.GetById(msgCombatReportLinkData.IdMDItemLoot);
                                    itemSwitchIndex         = combatReport.CombatState == MessageCombatReport.EReportCombatState.Success
                                        ? 1 : 3;
                                    lootIconTexture 		= MDItem.GetIconReference();
								    itemName 				= MDItem.GetTranslatedDisplayName();
                                }

                                // Runs after the item check, so 3 applies only when neither
                                // resources nor an item were looted.
                                if (combatReport.LootItemId == 0 && numLootedResources == 0)
                                {
                                    itemSwitchIndex         = 3;
                                }
                            }
                        }
                        else
                        {
                            itemSwitchIndex                 = 0;
                        }

                        //Only Npcs have managable ENPCBaseType
                        switch (combatReport.NpcBaseType)
                        {
                            case ENPCBaseType.GrindCamp :
                                lootIconTexture             = "IconGrindingResource";
                                break;
                            case ENPCBaseType.ProgressCamp:
                                lootIconTexture             = "IconResFuelRods";
                                break;
                            case ENPCBaseType.SpeedupCamp:
                                lootIconTexture             = "IconSpeedUpResource";
                                break;
                        }

                        //Combat state
                        switch (combatReport.CombatState)
                        {
                            case MessageCombatReport.EReportCombatState.Neutral:
                                headerColor                 = "MsgrCombatReportNeutral";
                                textColor                   = "MsgrCombatReportNeutral";
                                if (isSharedReport) break;
                                backgroundOffset            = 0;
                                break;
                            case MessageCombatReport.EReportCombatState.Success:
                                headerColor                 = "MsgrCombatReportSuccess";
                                textColor                   = "MsgrCombatReportSuccess";
                                if (isSharedReport) break;
                                backgroundOffset            = 1;
                                break;
                            case MessageCombatReport.EReportCombatState.Defeat:
                                headerColor                 = "MsgrCombatReportHeaderDefeat";
                                textColor                   = "MsgrCombatReportDefeat";
                                if (isSharedReport) break;
                                backgroundOffset            = 2;
                                break;
                        }
                    }
                    else if (msgLinkType == EMessageLinkType.SuperWeaponReportOld)
                    {
                        // Superweapon reports reuse the report layout with neutral colours, the
                        // nuke icon and loot page 2. Forcing msgViewType to Report makes swtKind
                        // pick the report template whatever view type the message carried.
                        isReport                            = true;
                        isSharedReport                      = false;
                        var msgSuperWeaponReportOld         = (MessageSuperWeaponReportOld) msgLink;
                        var msgSuperWeaponReportOldLinkData = msgSuperWeaponReportOld.LinkData as SuperWeaponReportOldMessageLinkData;
                        playerName                          = msgSuperWeaponReportOldLinkData.AttackerPlayerName;
                        secondaryText                       = msgSuperWeaponReportOld.Content;
                        headerColor                         = "MsgrCombatReportNeutral";
                        textColor                           = "MsgrCombatReportNeutral";
                        techLevel                           = msgSuperWeaponReportOldLinkData.AttackerPlayerLevel.ToString();
                        targetBaseLevel                     = msgSuperWeaponReportOldLinkData.Level.ToString();
                        iconTexture                         = "IconSuperweaponNuke";
                        itemSwitchIndex                     = 2;
                        msgViewType                         = EMessageViewType.Report;
                    }
                    else if (msgLinkType == EMessageLinkType.SuperWeaponReport)
                    {
                        isReport                            = true;
                        isSharedReport                      = false;
                        var superWeaponReport               = (MessageSuperWeaponReport) msgLink;
                        var msgSuperWeaponReportLinkData    = superWeaponReport.LinkData as SuperWeaponReportMessageLinkData;
                        playerName                          = msgSuperWeaponReportLinkData.SourcePlayerName;
                        secondaryText                       = superWeaponReport.Content;
                        headerColor                         = "MsgrCombatReportNeutral";
                        textColor                           = "MsgrCombatReportNeutral";
                        techLevel                           = msgSuperWeaponReportLinkData.SourcePlayerLevel.ToString();
                        targetBaseLevel                     = msgSuperWeaponReportLinkData.NukeLevel.ToString();
                        iconTexture                         = "IconSuperweaponNuke";
                        itemSwitchIndex                     = 2;
                        msgViewType                         = EMessageViewType.Report;
                    }
                    else if (msgLinkType == EMessageLinkType.StoryMessage)
                    {
                        // Story links fill their news-clip widgets directly and leave isReport
                        // false, so they also take the plain message path below. Their time label
                        // comes from the clip's SentTime, which is why the generic time write
                        // further down skips them.
                        var storyMessageLinkData = msgLink.LinkData as StoryMessageLinkData;
                        var targetButton = _vlb.GetItem<ButtonProxy> (i, "btnNewsClip");
                        // The row index is stored as a string tag, so the click on the news clip
                        // can find its message again.
                        targetButton.Tag        = i.ToString();
                        var newsClip            = storyMessageLinkData.StoryNewsClip;

                        var targetSwitch        = _vlb.GetItem<SwitchProxy> (i, "swtUnread");
                        // Index 1 shows the unread marker while the clip is unread.
                        targetSwitch.CurrentIndex = newsClip.IsRead ? 0 : 1;

                        var targetLabel     = _vlb.GetItem<LabelProxy> (i, "lblTime");
						targetLabel.Text	= Time.FormatInterval(newsClip.SentTime, System.DateTime.UtcNow, false);

                        var lblSecondaryText  = _vlb.GetItem<LabelProxy> (i, "lblSecondaryText");
                        lblSecondaryText.Text = msgLink.Content;
                    }
                }
                var btnPlayer = _vlb.GetItem<ButtonProxy> (i, "btnPlayer");
                // The same row-index tag as the news clip button, applied to every row's sender
                // button.
                btnPlayer.Tag = i.ToString();
                LabelProxy lblMessage = _vlb.GetItem<LabelProxy>(i, "lblSender");
                // A null sender name is shown as an empty label.
                lblMessage.Text = CurrentChannel.Messages[i].SenderName != null ? CurrentChannel.Messages[i].SenderName : "";

                var headline = CurrentChannel.Messages[i].Headline;

                var headlineSwitchProxy = _vlb.GetItem<SwitchProxy>(i, "swtHeadline");
                var headlineLabel = _vlb.GetItem<LabelProxy>(i, "lblHeadline");
                // A null or empty headline hides the headline widget with page 0. Otherwise page 1
                // shows it in the subheader colour, which report rows then override.
                if (string.IsNullOrEmpty(headline))
                {
                    headlineSwitchProxy.CurrentIndex = 0;
                }
                else
                {
                    headlineSwitchProxy.CurrentIndex = 1;
                    headlineLabel.Text = headline;
                    headlineLabel.TextColor = "MsgrSubheader";
                }

                if (isReport)
                {
                    // Background pages are 0 for neutral, 1 for success, 2 for defeat and 3 for
                    // any shared report, which overrides the state page. Superweapon reports keep
                    // 0.
                    SwitchProxy swtReportBg = _vlb.GetItem<SwitchProxy>(i, "grpReportMessage.swtReportBackground");
                    swtReportBg.CurrentIndex = backgroundOffset;

                    if (isSharedReport)
                    {
                        swtReportBg.CurrentIndex = 3;
                    }

                    // For a state outside the three handled above, headerColor is an empty string
                    // here.
                    headlineLabel.TextColor = headerColor;

                    lblMessage = _vlb.GetItem<LabelProxy>(i, "grpReportMessage.lblNewMessage");
                    // Rows whose index is below NumUnreadMessages get the new-message label. For
                    // example, with 2 unread, rows 0 and 1 show it and row 2 does not.
                    lblMessage.Text = i < CurrentChannel.NumUnreadMessages ? 
                        Localization.Translate("MessengerNewMessage") : "";
                    lblMessage = _vlb.GetItem<LabelProxy>(i, "grpReportMessage.lblPlayerName");
                    lblMessage.Text = playerName;
                    lblMessage.TextColor = textColor;
                    lblMessage = _vlb.GetItem<LabelProxy>(i, "grpReportMessage.lblSecondaryText");
                    lblMessage.Text = secondaryText;
                    lblMessage.TextColor = textColor;

                    lblMessage = _vlb.GetItem<LabelProxy>(i, "grpReportMessage.lblTechLevel");
                    lblMessage.Text = techLevel;
                    
                    BitmapProxy bmp = _vlb.GetItem<BitmapProxy>(i, "grpReportMessage.bmpTargetIcon");
                    bmp.Texture = iconTexture;
                    lblMessage = _vlb.GetItem<LabelProxy>(i, "grpReportMessage.lblTargetBaseLevel");
                    lblMessage.Text = targetBaseLevel;
                    
                    SwitchProxy swtLoot = _vlb.GetItem<SwitchProxy>(i, "grpReportMessage.swtPlayerNameOrLoot");
                    swtLoot.CurrentIndex = itemSwitchIndex;

                    // Any loot forces page 1, whatever itemSwitchIndex chose, so a defeated report
                    // with an item still shows the loot page. An item name takes precedence over
                    // the resource count. Example: 1234 resources and no item shows the count
                    // formatted with floor rounding.
                    if (numLootedResources > 0 || lootedItemId > 0)
                    {
                        swtLoot.CurrentIndex = 1;
                        lblMessage = _vlb.GetItem<LabelProxy> (i, "grpReportMessage.lblLootResourceAmount");
                        
                        if (string.IsNullOrEmpty(itemName))
                        {
                            lblMessage.Text = Frontend.UI.Util.Numbers.Format(
                                numLootedResources, Frontend.UI.Util.Numbers.ERoundingMode.Floor);	
                        } 
                        else 
                        {
                            lblMessage.Text                     = itemName;
                        }

                        lblMessage.TextColor                    = textColor;
                        bmp                                     = _vlb.GetItem<BitmapProxy>(i, "grpReportMessage.bmpLootResource");
                        bmp.Texture                             = lootIconTexture;
                    }
                }
                else
                {
                    // Non-report rows show the raw content. The profanity filter applies only to
                    // Text messages in channels that are not read-only, so read-only channel
                    // content is shown unfiltered.
                    lblMessage                                  = _vlb.GetItem<LabelProxy>(i, "lblMessage");
                    var msgContent                              = CurrentChannel.Messages[i].Content;
                    if (msgType == EMessageType.Text && MessengerProfanityFilter.MessageFilterActive 
                        && !CurrentChannel.IsReadOnly)
                    {
                        msgContent                              = MessengerProfanityFilter.FilterString(msgContent);
                    }
                    lblMessage.Text                             = msgContent;
                }

                // Every row except story links gets its time here, from the message's SendTime
                // relative to the current UTC time.
                if (msgLink == null || msgLink.LinkData.Type != EMessageLinkType.StoryMessage)
                {
                    lblMessage                                  = _vlb.GetItem<LabelProxy> (i, "lblTime");
                    lblMessage.Text                             = Time.FormatInterval(CurrentChannel.Messages[i].SendTime, System.DateTime.UtcNow, false);
                }
                
                SwitchProxy swtKind                             = _vlb.GetItem<SwitchProxy>(i, "swtKind");

                // The switch index is the integer value of EMessageViewType, so the swtKind pages
                // must stay in the enum's order.
                swtKind.CurrentIndex                            = (int)msgViewType;

                // messages as well as reports are displayed by the same event
                if (msgViewType == EMessageViewType.Me)
                {
                    // for received messages we need to update the readstatus here since we dont actively request this update
                    // from elsewhere 
                    if (_bUpdateReadStatus)
                    {
                        
                        EMessageReadStatus readStatus;
                        // When CheckMessagReadStatus returns true, its out status is stored on the
                        // message and the read-status animation starts at Custom0Begin. When it
                        // returns false, the out value is ignored.
                        var doAnimate = CurrentChannel.CheckMessagReadStatus(CurrentChannel.Messages[i],out readStatus);
                        
                        if (doAnimate)
                        {
                            CurrentChannel.Messages[i].ReadStatus = readStatus;
                            var animationProxy = _vlb.GetItem<AnimationProxy>(i, "aniReadstatus");
                            animationProxy.CurrentState = new AnimationProxy.State
                                {
                                    StartTrack = EAnimationTrack.None,
                                    NextTrack = EAnimationTrack.Custom0Begin,
                                };
                        }
                    }
                    
                    // Shown whether or not an animation ran. The page index is the integer value
                    // of EMessageReadStatus.
                    EMessageReadStatus messageReadStatus = CurrentChannel.Messages[i].ReadStatus;
                    swtKind = _vlb.GetItem<SwitchProxy>(i, "swtReadstatus");
                    swtKind.CurrentIndex = (int) messageReadStatus;
                }
                // reports
                else if (msgViewType == EMessageViewType.Report)
                {
                    swtKind = _vlb.GetItem<SwitchProxy>(i, "swtReportType");
                    swtKind.CurrentIndex = senderType;

                    // Only offense reports (itemType 1) put the target icon into bmpOther.
                    if (itemType > 0)
                    {
                        var bmp = _vlb.GetItem<BitmapProxy>(i, "bmpOther");
                        bmp.Texture = iconTexture;
                    }
                }

                swtKind = _vlb.GetItem<SwitchProxy>(i, "swtLink");
                // buttonText is set only for link messages and can still be null there. Page 1,
                // with the button tagged with the row index, appears only when a text exists.
                swtKind.CurrentIndex = (buttonText == null) ? 0 : 1;
                
                if (buttonText != null)
                {
                    btnPlayer = _vlb.GetItem<ButtonProxy>(i, "btnLink");
                    btnPlayer.Tag = i.ToString();
                    lblMessage = _vlb.GetItem<LabelProxy>(i, "btnLink.lblText");
                    lblMessage.Text = buttonText; 
                }
            }
        }

        /// <summary>
        /// When Frontend.Version.UseOldVersion is set, the _old method handles the call and the
        /// update below never runs.
        /// </summary>
        private void ChannelViewOpenKeyboard()
        {
            if (Frontend.Version.UseOldVersion)
            {
                ChannelViewOpenKeyboard_old();
                return;
            }

            NuiManager.Instance.SendUpdate(OpenKeyboard);
        }

        /// <summary>
        /// Shows footer page 1 for read-only channels and page 0 otherwise; it does nothing while
        /// no channel is open.
        /// </summary>
        private void ChannelViewUpdateFooterVisibility (ProxyFactory _factory)
        {
            if (CurrentChannel != null)
            {
                var swtFooter = _factory.Create<SwitchProxy>("MessengerWindow.grpChannel.swtFooter@");
                swtFooter.CurrentIndex = CurrentChannel.IsReadOnly ? 1 : 0;
            }
        }
        private void ChannelViewSendMessage()
        {
            if (Frontend.Version.UseOldVersion)
            {
                ChannelViewSendMessage_old();
                return;
            }
            
            ETextValidationReason reason;
            if (IsMessageValid(CurrentChannel.Input, out reason))
            {
                // Pre-incrementing gives the fake message ids -1, -2 and so on, distinct for the
                // window's lifetime. The same negative id is passed to SendMessage.
                m_tmpuid++;
                var message = Data.Message.CreateFakeTextMessage(-(long)m_tmpuid, CurrentChannel.Id, OwnPlayerName, OwnPlayerId, CurrentChannel.Input);
                // The local copy is appended and the list redrawn before sending, so the text
                // appears immediately.
                CurrentChannel.Messages.Add(message);
                ChannelViewUpdateMessages();

                // CurrentChannel.Input is passed before it is cleared on the next line; swapping
                // these two lines would send an empty string.
                SendMessage(CurrentChannel.Id, CurrentChannel.Input, -(long)this.m_tmpuid);
                CurrentChannel.Input = "";

                // Clearing Input alone does not touch the widget, so the text box is updated to
                // match through a UI update.
                NuiManager.Instance.SendUpdate((_factory) =>
                    {
                        var textBox = _factory.Create<TextBoxProxy>("MessengerWindow.grpChannel.txtMessage@");
                        textBox.Text = CurrentChannel.Input;
                    } 
                );
            }
            else
            {
                // Only the two length limits show an error; any other reason fails silently.
                switch (reason)
                {
                    case ETextValidationReason.MaxCharacterLimit:
                        {
                            ShowErrorText(Localization.Translate("Messenger_ErrorMessageMaxCharacterLimit"), "MsgrCodeRed");
                            break;
                        }
                    case ETextValidationReason.MinCharacterLimit:
                        {
                            ShowErrorText(Localization.Translate("Messenger_ErrorMessageMinCharacterLimit"), "MsgrCodeRed");
                            break;
                        }
                }
            }
        }
        #endregion CHANNEL UI

        #region CHANNELLIST / GLOBAL LOGIC 
        /// <summary>
        /// Activating the list view just runs a full refresh.
        /// </summary>
        private void ChannelListViewActivate()
        {
            ChannelListViewUpdate();
        }

        private void ChannelListViewDeactivate()
        {
            // empty function
        }

        private void ChannelListViewUpdate()
        {
            ChannelListUpdateAllChannels();
        }

        /// <summary>
        /// Fills rows _startIndex to _startIndex + _count - 1 from m_ChannelListSortedChannels.
        /// Callers must keep that range inside the list: ChannelListUpdateAllChannels passes the
        /// full count, and the visible-items handler clamps it.
        /// </summary>
        private void ChannelListUpdateChannels(VirtualListBoxProxy _listBox, int _startIndex, int _count)
        {
            DateTime now = DateTime.UtcNow;
            for (int n = _startIndex; n < _startIndex + _count; n++)
            {
                IChannel channel = m_ChannelListSortedChannels[n];

                SwitchProxy swtBackGrounds = _listBox.GetItem<SwitchProxy>(n, "swtBackGrounds");
                // The background page is the integer value of the mapped EChannelUIType.
                swtBackGrounds.CurrentIndex = (int) ChannelListGetChannelUIType(channel);

                LabelProxy lblName = _listBox.GetItem<LabelProxy>(n, "lblChannelName");
                lblName.Text = channel.Name;

                Data.Message lastMessage = channel.LastMessage;
                LabelProxy lblLastMessage = _listBox.GetItem<LabelProxy>(n, "lblChannelLastMessage");
                LabelProxy lblTimeOfLastMessage = _listBox.GetItem<LabelProxy>(n, "lblChannelTimeOfLastMessage");
                if (lastMessage != null)
                {
                    lblLastMessage.Text = string.Empty;

                    string msg = lastMessage.Content;
                    // In multi-user channels, text previews carry the sender: own messages use
                    // Messenger_SentByMe, and others use Messenger_SentByPlayer with the name. In
                    // one-to-one conversations only own text messages get a prefix. All other
                    // cases show the raw content.
                    if (m_MultiUserChannels.Contains(channel.ChannelType))
                    {
                        if (lastMessage.MessageType == EMessageType.Text)
                        {
                            if (lastMessage.SenderId == OwnPlayerId)
                            {
                                msg = Localization.TranslateFormat("Messenger_SentByMe",lastMessage.Content);
                            }
                            else
                            {
                                msg = Localization.TranslateFormat("Messenger_SentByPlayer",lastMessage.SenderName,lastMessage.Content);
                            }
                        }
                        else
                        {
                            msg = lastMessage.Content;
                        }
                    }
                    else if (channel.ChannelType == SharedChannelType.ConversationChannel && lastMessage.SenderId == OwnPlayerId)
                    {
                        if (lastMessage.MessageType == EMessageType.Text)
                        {
                            msg = Localization.TranslateFormat("Messenger_SentByMe", lastMessage.Content);
                        }
                        else
                        {
                            msg = lastMessage.Content;
                        }
                    }

                    // Story channel previews keep BB control characters; all other previews are
                    // escaped before the filter runs.
                    if (channel.ChannelType != SharedChannelType.Story)
                    {
                        msg = LabelProxy.EscapeBBControlChars(msg);
                    }
                    
                    // Unlike the channel view, the preview is filtered whenever the filter is
                    // active, including for read-only channels.
                    if (MessengerProfanityFilter.MessageFilterActive)
                    {
                        msg = MessengerProfanityFilter.FilterString(msg);
                    }

                    lblLastMessage.Text = msg;
                    lblTimeOfLastMessage.Text = Time.FormatInterval(lastMessage.SendTime, now, true);

                    SwitchProxy swtUnread = _listBox.GetItem<SwitchProxy>(n, "swtUnread");
                    // The unread dot is written only in this branch; rows without a last message
                    // do not set it.
                    swtUnread.CurrentIndex = (channel.NumUnreadMessages > 0) ? 1 : 0;
                }
                else
                {
                    lblLastMessage.Text = string.Empty;
                    lblTimeOfLastMessage.Text = string.Empty;
                }
            }
        }

        private void ChannelListUpdateVisibleChannels()
        {
            ChannelListUpdateAllChannels();
        }

        /// <summary>
        /// A full refresh: the list is sorted again, then one UI update sets the list layout, the
        /// item count and every row. The lambda reads m_ChannelListSortedChannels when it runs, not
        /// when it is queued.
        /// </summary>
        private void ChannelListUpdateAllChannels()
        {
            if (Frontend.Version.UseOldVersion)
            {
                ChannelListUpdateAllChannels_old();
                return;
            }
            
            m_ChannelListSortedChannels = SortChannels();

            NuiManager.Instance.SendUpdate((factory) =>
            {
                var swtList = factory.Create<SwitchProxy>("MessengerWindow.grpChannelList.swtChannelList@");
                // Page 1 is chosen once there are more than three channels, for example four or
                // more.
                swtList.CurrentIndex = (m_ChannelListSortedChannels.Count > 3) ? 1 : 0;

                var vlb = factory.Create<VirtualListBoxProxy>("MessengerWindow.grpChannelList@vlbChannelListBox");
                vlb.ItemCount = m_ChannelListSortedChannels.Count;
        
                ChannelListUpdateChannels(vlb, 0, m_ChannelListSortedChannels.Count);
            });
        }

        private List<IChannel> SortChannels()
        {
            if (Frontend.Version.UseOldVersion)
            {
                return SortChannels_old();
            }

            // Lower values sort first, and ties fall back to the newest last message. Setting
            // Global to 10 inside an alliance moves it behind any channel type whose priority is
            // below 10. Every channel type present in m_Channels needs an entry, or the lookup
            // throws.
            m_dChannelSortPriority[SharedChannelType.Global] = IsInAlliance() ? 10 : 1; 

            return m_Channels
                .OrderBy(_channel => m_dChannelSortPriority[_channel.ChannelType])
                .ThenByDescending(_channel => LastMessageDate(_channel))
                .ToList();
        }

        /// <summary>
        /// Maps the shared channel type to the background page. Both alliance channel types share
        /// one page, Story maps to NewsChannel, and any other unlisted type falls back to Global.
        /// </summary>
        private EChannelUIType ChannelListGetChannelUIType(IChannel _channelData)
        {
            switch(_channelData.ChannelType)
            {
                case SharedChannelType.ConversationChannel:
                    return EChannelUIType.ConversationChannel;

                case SharedChannelType.GroupChannel:
                    return EChannelUIType.GroupChannel;

                case SharedChannelType.AllianceOfficerChannel :
                    return EChannelUIType.Officers;

                case SharedChannelType.Global:
                    return EChannelUIType.Global;

                case SharedChannelType.CombatReportChannel :
                    return EChannelUIType.CombatReportChannel;

                case SharedChannelType.AllianceChannel:
                case SharedChannelType.AllianceInvitationChannel:
                    return EChannelUIType.AllianceChannel;
				
			    default:
                    return _channelData.ChannelType == SharedChannelType.Story ? EChannelUIType.NewsChannel : EChannelUIType.Global;
            }
        }

        private void ChannelListViewUIUpdate()
        {
            // do scheduled update
            DateTime now = DateTime.UtcNow;
            // Throttled refresh: it runs only when more than m_iUIUpdateInterval seconds have
            // passed. m_LastTickTime is shared with ChannelSelectionUIUpdate, so a refresh in one
            // view also resets the other's timer.
            if ((now - m_LastTickTime).TotalSeconds > m_iUIUpdateInterval)
            {
                // only update visible channels
                ChannelListUpdateVisibleChannels();
                m_LastTickTime = DateTime.UtcNow;
            }
        }
        #endregion CHANNELLIST / GLOBAL LOGIC

        #region CHANNELLIST / GLOBAL BUTTON CALLBACK

        /// <summary>
        /// Returns true when the click was one of this view's buttons, so the caller can stop
        /// routing it.
        /// </summary>
        private bool ChannelListViewOnButtonClicked(EventProperties _eventProperties)
        {
            if (_eventProperties.SourceName == "btnNewConversation")
            {
                // The channel limit is checked against the sorted list's count, so that list must
                // be current when the button is pressed.
                if (this.m_ChannelListSortedChannels.Count < MessengerConfig.UserMaxChannels)
                {
                    m_bNewConversationMode = true;
                    SwitchToView(EView.NewConversation);
                }
                else
                {
                    ShowErrorText(Localization.Translate("Messenger_ErrorAddChannelsMaxLimitReached"), "MsgrCodeRed");
                }
                return true;
            }

            // open contact
            if (_eventProperties.SourceName == "btnContacts")
            {
                SwitchToView(EView.Contacts);
                return true;
            }

            // click on a list item
            if (_eventProperties.SourceName == "MessengerChannelListItem")
            {
                // The row index comes from the second-to-last path segment with "Item" removed.
                // For example, a path ending in "Item4.MessengerChannelListItem" gives 4, which
                // indexes the sorted list. A non-numeric segment changes nothing but still counts
                // as handled.
                string[] path = _eventProperties.SourcePath.Split(new char[] { '.' });
                string itemIndex = path[path.Length - 2].Replace("Item", "");

                int channelIndex;
                if (int.TryParse(itemIndex, out channelIndex))
                {
                    CurrentChannel = m_ChannelListSortedChannels[channelIndex];
                    SwitchToView(EView.Channel);
                }
                return true;
            }
            return false;
        }

        private void ChannelListViewOnVisibleItemsChanged(EventProperties _eventProperties)
        {
            if (Frontend.Version.UseOldVersion)
            {
                ChannelListViewOnVisibleItemsChanged_old(_eventProperties);
                return;
            }
            
            if (_eventProperties.SourceName == "vlbChannelListBox")
            {
                // all of this has to be done in one call to make sure the list is
                // containing the right items at the right places
                // im not quite sure of what might happen if we do the above
                // mentioned operations in separate calls
                ListBoxVisibleItemsEventData items = (ListBoxVisibleItemsEventData)_eventProperties.Data;
                NuiManager.Instance.SendUpdate((factory) =>
                {
                    VirtualListBoxProxy listBox = factory.Create<VirtualListBoxProxy>("MessengerWindow.grpChannelList@vlbChannelListBox");
                    // The count is clamped to the channels left after StartIndex. Example:
                    // StartIndex 8, Count 5 and 10 channels draws rows 8 and 9 only.
                    ChannelListUpdateChannels(listBox, items.StartIndex, System.Math.Min(items.Count, m_ChannelListSortedChannels.Count - items.StartIndex));
                });
            }
        }
        #endregion CHANNELLIST BUTTON CALLBACK

        #region CHANNELSELECTION / LOGIC
        /// <summary>
        /// The callback is stored before the window is shown, so a close or back press right after
        /// opening still reaches it. The window is brought to front, shown, then filled.
        /// </summary>
        private void ChannelSelectionOpen(Action<long> _callback)
        {
            //do not try to close any other window expect channel selection when back button is pressed
            //else the other windows might open up while channel selection is being closed.
            //this is due to how BtnBackController works
            BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);

            m_ChannelSelectionCallback = _callback;
            NuiManager.Instance.BringToFrontWindow("MessengerChannelSelectionWindow");
            m_bIsOpenChannelSelection = true;
            NuiManager.Instance.ShowWindow(m_NUIWindowChannelSelection, true);
            ChannelSelectionUpdate();
        }

        /// <summary>
        /// The back-button registration is removed before hiding. m_ChannelSelectionCallback is not
        /// cleared here, so it stays set until the next open.
        /// </summary>
        private void ChannelSelectionClose()
        {
            BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);

            m_bIsOpenChannelSelection = false;
            NuiManager.Instance.HideWindow(m_NUIWindowChannelSelection);
        }

        private void ChannelSelectionUpdate()
        {
            ChannelSelectionUpdateAllChannels();
        }
        private void ChannelSelectionUIUpdate()
        {
            // do scheduled update
            DateTime now = DateTime.UtcNow;
            // The same throttle as ChannelListViewUIUpdate, using the shared m_LastTickTime.
            if ((now - m_LastTickTime).TotalSeconds > m_iUIUpdateInterval)
            {
                ChannelSelectionUpdateAllChannels();
                m_LastTickTime = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// A back press reports -1 to the callback, the same value btnClose reports; a picked
        /// channel reports its Id instead.
        /// </summary>
        private void HandleBtnBackChannelSelection()
        {
            ChannelSelectionClose();
            if (m_ChannelSelectionCallback != null)
            {
                m_ChannelSelectionCallback(-1);
            }
        }
        #endregion CHANNELSELECTION / LOGIC

        #region CHANNELSELECTION / BUTTON CALLBACK
        /// <summary>
        /// Close and row clicks are tested independently, not as else-if, so both checks run for
        /// every event.
        /// </summary>
        private void OnChannelSelectionButtonClicked(EventProperties _eventProperties)
        {
            // close
            if (_eventProperties.SourceName == "btnClose")
            {
                ChannelSelectionClose();
                if (m_ChannelSelectionCallback != null)
                {
                    m_ChannelSelectionCallback(-1);
                }
            }

            // click on a list item
            if (_eventProperties.SourceName == "MessengerChannelListItem")
            {
                string[] path = _eventProperties.SourcePath.Split(new char[] { '.' });
                string itemIndex = path[path.Length - 2].Replace("Item", "");

                int channelIndex;
                if (int.TryParse(itemIndex, out channelIndex))
                {
                    // A row click does nothing without a stored callback. With one, the popup
                    // closes first, then the channel opens and the messenger slides in, and the
                    // callback receives the channel Id last, after CurrentChannel is set.
                    if (m_ChannelSelectionCallback != null)
                    {
                        ChannelSelectionClose();

                        // add message to channel
                        CurrentChannel = m_ChannelSelectionSortedChannels[channelIndex];
                        SwitchToView(EView.Channel);

                        SlideInMessengerWindow();

                        m_ChannelSelectionCallback(CurrentChannel.Id);
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors ChannelListUpdateChannels row for row, but reads
        /// m_ChannelSelectionSortedChannels and targets the popup's list box. Any change to preview
        /// formatting, escaping or filtering has to be made in both places.
        /// </summary>
        private void OnChannelSelectionVisibleItemsChanged(EventProperties _eventProperties)
        {
            
            if (Frontend.Version.UseOldVersion)
            {
                OnChannelSelectionVisibleItemsChanged_old(_eventProperties);
                return;
            }
            
            if (_eventProperties.SourceName == "vlbChannelListBox")
            {
                // all of this has to be done in one call to make sure the list is
                // containing the right items at the right places
                // im not quite sure of what might happen if we do the above
                // mentioned operations in separate calls
                ListBoxVisibleItemsEventData items = (ListBoxVisibleItemsEventData)_eventProperties.Data;
                NuiManager.Instance.SendUpdate((factory) =>
                {
                    DateTime now = DateTime.UtcNow;

                    VirtualListBoxProxy listBox = factory.Create<VirtualListBoxProxy>("MessengerChannelSelectionWindow@vlbChannelListBox");
                    // The loop ends at the smaller of StartIndex + Count and the list size.
                    // Example: StartIndex 6, Count 6 and 9 channels draws rows 6 to 8.
                    for (int i = items.StartIndex; i < System.Math.Min(items.StartIndex + items.Count, m_ChannelSelectionSortedChannels.Count); ++i)
                    {
                        var channel = m_ChannelSelectionSortedChannels[i];

                        var swtBackGrounds = listBox.GetItem<SwitchProxy>(i, "swtBackGrounds");
                        swtBackGrounds.CurrentIndex = (int) ChannelListGetChannelUIType(channel);

                        var lblName = listBox.GetItem<LabelProxy>(i, "lblChannelName");
                        lblName.Text = channel.Name;

                        Data.Message lastMessage = channel.LastMessage;
                        var lblLastMessage = listBox.GetItem<LabelProxy>(i, "lblChannelLastMessage");
                        var lblTimestamp = listBox.GetItem<LabelProxy>(i, "lblChannelTimeOfLastMessage");

                        if (lastMessage != null)
                        {
                            lblLastMessage.Text = string.Empty;
                            // The same formatting as the channel list: sender prefixes for
                            // multi-user text, a prefix for own one-to-one text, and raw content
                            // otherwise.
                            var msg = lastMessage.Content;

                            if (m_MultiUserChannels.Contains(channel.ChannelType))
                            {
                                if (lastMessage.MessageType == EMessageType.Text)
                                {
                                    if (lastMessage.SenderId == OwnPlayerId)
                                    {
                                        msg = Localization.TranslateFormat("Messenger_SentByMe", lastMessage.Content);
                                    }
                                    else
                                    {
                                        msg = Localization.TranslateFormat("Messenger_SentByPlayer", lastMessage.SenderName, lastMessage.Content);
                                    }
                                }
                                else
                                {
                                    msg = lastMessage.Content;
                                }
                            }
                            else if (channel.ChannelType == SharedChannelType.ConversationChannel && lastMessage.SenderId == OwnPlayerId)
                            {
                                if (lastMessage.MessageType == EMessageType.Text)
                                {
                                    msg = Localization.TranslateFormat("Messenger_SentByMe", lastMessage.Content);
                                }
                                else
                                {
                                    msg = lastMessage.Content;
                                }
                            }

                            // Story previews skip escaping, and filtering applies whenever the
                            // filter is active.
                            if (channel.ChannelType != SharedChannelType.Story)
                            {
                                msg = LabelProxy.EscapeBBControlChars(msg);
                            }

                            if (MessengerProfanityFilter.MessageFilterActive)
                            {
                                msg = MessengerProfanityFilter.FilterString(msg);
                            }

                            lblLastMessage.Text = msg;
                            
                            lblTimestamp.Text = Time.FormatInterval(lastMessage.SendTime, now, true);

                            var swtUnread = listBox.GetItem<SwitchProxy>(i, "swtUnread");
                            swtUnread.CurrentIndex = (channel.NumUnreadMessages > 0) ? 1 : 0;
                        }
                        else
                        {
                            lblLastMessage.Text = string.Empty;
                            lblTimestamp.Text = string.Empty;
                        }
                    }
                });
            }
        }
        #endregion CHANNELSELECTION BUTTON CALLBACKS
    }
}
