/*
 * Fills three parts of the messenger window: the channel-selection list, the contacts view with
 * its Recent, Alliance, Friends and Ignored tabs, and the general options view. Each part is drawn
 * by setting properties on UI proxies, addressed by path strings, inside
 * NuiManager.Instance.SendUpdate batches. Most entry points first check
 * Frontend.Version.UseOldVersion and, when it is set, hand off to a matching ...Old method and
 * return. ContactsViewCreateLists caches the four contact lists in m_ContactsView* fields. The
 * row-fill methods write each row's index into its button Tag, and the click handler reads that
 * Tag to index the same cache, so the cached lists must keep the order their rows were drawn in.
 * Virtual list boxes ask only for the rows in view, through ContactsViewOnVisibleItemsChanged, or
 * in full from ChannelSelectionUpdateAllChannels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Frontend.UI.Windows;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using MessengerFrontend.Data;
using Messenger;
using Messenger.Shared;

namespace MessengerFrontend
{
    public partial class MessengerWindow : IBtnBackBehaviour
    {
        /// <summary>
        /// Fills rows _startIndex to _startIndex + _count - 1 of the channel list box from
        /// m_ChannelSelectionSortedChannels, so that range must lie inside the cached list. For
        /// each row it sets the background switch from ChannelListGetChannelUIType (cast to int),
        /// the channel name, a preview of the last message, its send time and the unread marker.
        /// </summary>
        void ChannelSelectionUpdateChannels(VirtualListBoxProxy _listBox, int _startIndex, int _count)
        {
            // The time is taken once, so every row in one pass is formatted against the same
            // reference moment.
            var now = DateTime.UtcNow;
            
            for(var index = _startIndex; index < _startIndex + _count; index ++)
            {
                var swtIconProxy = _listBox.GetItem<SwitchProxy>(index, "swtBackGrounds");
                var lblLastMessageProxyTemp = _listBox.GetItem<LabelProxy>(index, "lblChannelLastMessage");
                
                swtIconProxy.CurrentIndex = (int) ChannelListGetChannelUIType(m_ChannelSelectionSortedChannels[index]);
                var lblChannelNameProxy = _listBox.GetItem<LabelProxy>(index, "lblChannelName");
                lblChannelNameProxy.Text = m_ChannelSelectionSortedChannels[index].Name;

                var lastMessage = m_ChannelSelectionSortedChannels[index].LastMessage;
                var lblLastMessageProxy = _listBox.GetItem<LabelProxy>(index, "lblChannelLastMessage");
                var lblTimeOfLastMessageProxy = _listBox.GetItem<LabelProxy>(index, "lblChannelTimeOfLastMessage");
                // A channel with no last message gets both its preview and time labels blanked.
                // The unread switch is only set in the branch that has a message.
                if(lastMessage != null)
                {
                    // The preview is cleared first, so alliance invitation channels, which skip
                    // the preview block below, show an empty preview but still get a time and an
                    // unread marker.
                    lblLastMessageProxy.Text = string.Empty;

                    if (m_ChannelSelectionSortedChannels[index].ChannelType !=
                        EChannelType.AllianceInvitationChannel)
                    {
                        var lastChatMessage = lastMessage.Content;

                        // The profanity filter runs on the raw message text before it is wrapped
                        // in a localized format, so the sender name added below does not pass
                        // through the filter.
                        if (MessengerProfanityFilter.MessageFilterActive)
                            lastChatMessage = MessengerProfanityFilter.FilterString(lastChatMessage);
                        
                        // Channels whose type is in m_MultiUserChannels prefix every preview with
                        // its sender. Own messages use Messenger_SentByMe with the text as the
                        // only argument. Other players' messages use Messenger_SentByPlayer with
                        // the sender name and then the text.
                        if(m_MultiUserChannels.Contains(m_ChannelSelectionSortedChannels[index].ChannelType))
                        {
                            if(lastMessage.SenderId == OwnPlayerId)
                                lastChatMessage = SyraLin.Localization.Localization.TranslateFormat(
                                    "Messenger_SentByMe", new object[]
                                    {
                                        lastChatMessage
                                    });
                            else
                                lastChatMessage = SyraLin.Localization.Localization.TranslateFormat(
                                    "Messenger_SentByPlayer", new object[]
                                    {
                                        lastMessage.SenderName, lastChatMessage
                                    });
                        }
                        else if(m_ChannelSelectionSortedChannels[index].ChannelType ==
                                EChannelType.ConversationChannel && lastMessage.SenderId == OwnPlayerId)
                        {
                            lastChatMessage =
                                SyraLin.Localization.Localization.TranslateFormat("Messenger_SentByMe",
                                    new object[]
                                    {
                                       lastChatMessage
                                    });
                        }

                        // Escaping is the last step, so the whole string, localized wrapper
                        // included, goes through LabelProxy.EscapeBBControlChars before it reaches
                        // the label.
                        lblLastMessageProxy.Text = LabelProxy.EscapeBBControlChars(lastChatMessage);
                    }

                    // The interval runs from the message's send time to the shared 'now'. The
                    // third argument is true here, while the recent-contacts list passes false.
                    lblTimeOfLastMessageProxy.Text = Time.FormatInterval(lastMessage.SendTime, now, true);

                    var swtUnreadIconProxy = _listBox.GetItem<SwitchProxy>(index, "swtUnread");
                    // Any positive unread count selects index 1. For example, 3 unread gives 1 and
                    // 0 unread gives 0.
                    swtUnreadIconProxy.CurrentIndex = m_ChannelSelectionSortedChannels[index].NumUnreadMessages > 0
                        ? 1
                        : 0;
                }
                else
                {
                    lblLastMessageProxy.Text = string.Empty;
                    lblTimeOfLastMessageProxy.Text = string.Empty;
                }
            }
        }

        /// <summary>
        /// Rebuilds the sorted channel cache and redraws every row of the channel-selection list in
        /// one update.
        /// </summary>
        void ChannelSelectionUpdateAllChannels()
        {
            if(Frontend.Version.UseOldVersion)
            {
                ChannelSelectionUpdateAllChannelsOld();
                return;
            }
            
            // The cache is replaced by a fresh sort, and alliance invitation channels are then
            // removed from it. After this, list position equals row index in the list box, which
            // ChannelSelectionUpdateChannels relies on.
            m_ChannelSelectionSortedChannels = SortChannels();

            m_ChannelSelectionSortedChannels.RemoveAll(_channel => _channel.ChannelType == EChannelType.AllianceInvitationChannel);
            
            NuiManager.Instance.SendUpdate(factory =>
            {
                var swtChannelListProxy = factory.Create<SwitchProxy>("MessengerChannelSelectionWindow.swtChannelList@");
                // The outer switch picks index 1 when at least one channel remains and index 0
                // when the filtered list is empty.
                swtChannelListProxy.CurrentIndex = m_ChannelSelectionSortedChannels.Count > 0 ? 1 : 0;

                var vlbChannelListBoxProxy = factory.Create<VirtualListBoxProxy>("MessengerChannelSelectionWindow@vlbChannelListBox");
                // The item count is set before the rows are filled, and all rows from 0 to Count
                // are written, not only the visible ones.
                vlbChannelListBoxProxy.ItemCount = m_ChannelSelectionSortedChannels.Count;
                ChannelSelectionUpdateChannels(vlbChannelListBoxProxy, 0, m_ChannelSelectionSortedChannels.Count);
            });
        }

        /// <summary>
        /// On the first opening the current tab is still None, so a default tab is chosen before
        /// the lists are refreshed. Because the tab is chosen before ContactsViewUpdate reloads the
        /// lists, the alliance check in ContactsViewSwitchToDefaultTab sees whatever alliance data
        /// was cached earlier, or null.
        /// </summary>
        void ContactsViewActivate()
        {
            if (m_eContactsCurrentTab == ETabContacts.None)
            {
                ContactsViewUpdateTabs(false);
            }

            ContactsViewUpdate();
        }

        void ContactsViewDeactivate()
        {
            // Removes the disabled-click handler that ContactsViewUpdate may have installed, so
            // clicks on disabled controls no longer route to OnContactsDisabledButtonClicked after
            // leaving this view.
            m_NUIWindowMessenger.EventHandlers[EventType.ControlDisabledClicked] = null;
        }
        
        /// <summary>
        /// Refreshes the alliance button state, sets up the disabled-click handler to match it, and
        /// then reloads all four contact lists.
        /// </summary>
        void ContactsViewUpdate()
        {
            if (Frontend.Version.UseOldVersion)
            {
                ContactsViewUpdateOld();
                return;
            }

            NuiManager.Instance.SendUpdate(_factory =>
            {
                var swtAllianceButtonProxy =
                    _factory.Create<SwitchProxy>("MessengerWindow.grpContacts.swtAllianceButton@");
                // Index 1 is shown when the player is in an alliance and index 0 when not.
                swtAllianceButtonProxy.CurrentIndex = IsInAlliance() ? 1 : 0;

                var btnAllianceJoinCreateProxy =
                    _factory.Create<ButtonProxy>("MessengerWindow.grpContacts@btnAllianceJoinCreate");
                btnAllianceJoinCreateProxy.Enabled = CanJoinCreateAlliancesEnabled;
            });

            // The window-wide ControlDisabledClicked slot is overwritten in both branches. While
            // join/create is locked, clicks on the disabled button reach
            // OnContactsDisabledButtonClicked. Otherwise the slot is cleared.
            if (!CanJoinCreateAlliancesEnabled)
            {
                m_NUIWindowMessenger.EventHandlers[EventType.ControlDisabledClicked] = OnContactsDisabledButtonClicked;
            }
            else
            {
                m_NUIWindowMessenger.EventHandlers[EventType.ControlDisabledClicked] = null;
            }

            // The lists are rebuilt after the button state has been sent.
            ContactsViewCreateLists();
        }

        /// <summary>
        /// Decides whether to leave the current tab. A forced call always switches to the default
        /// tab, and so does an unset tab (None). A data tab switches only when its cached list has
        /// been loaded and is empty; a null cache keeps the tab. For example, removing the last
        /// ignored player while on Ignored leaves a loaded list with Count 0, which triggers the
        /// switch.
        /// </summary>
        void ContactsViewUpdateTabs(bool bForce = false)
        {
            if (Frontend.Version.UseOldVersion)
            {
                ContactsViewUpdateTabsOld(bForce);
                return;
            }

            bool bSwitchToDefaultTab = false;
            
            if(bForce)
                bSwitchToDefaultTab = true;
            else
            {
                switch (m_eContactsCurrentTab)
                {
                    case ETabContacts.None: // currently opening window
                        bSwitchToDefaultTab = true;
                        break;

                    case ETabContacts.Alliance:
                        if (m_ContactsViewAllianceInteractionData != null)
                        {
                            bSwitchToDefaultTab = m_ContactsViewAllianceInteractionData.Count == 0;
                        }
                        break;

                    case ETabContacts.Friends:
                        if (m_ContactsViewFriendsRelationData != null)
                        {
                            bSwitchToDefaultTab = m_ContactsViewFriendsRelationData.Count == 0;
                        }
                        break;

                    case ETabContacts.Recent:
                        if (m_ContactsViewRecentInteractionData != null)
                        {
                            // Recent data is an array, so it is checked by Length, while the other
                            // three caches are checked by Count.
                            bSwitchToDefaultTab = m_ContactsViewRecentInteractionData.Length == 0;
                        }
                        break;

                    case ETabContacts.Ignored:
                        if (m_ContactsViewIgnoredRelationData != null)
                        {
                            bSwitchToDefaultTab = m_ContactsViewIgnoredRelationData.Count == 0;
                        }
                        break;
                }
            }

            if(bSwitchToDefaultTab)
            {
                ContactsViewSwitchToDefaultTab();
            }
        }
        
        /// <summary>
        /// Priority is Friends, then Alliance, then Recent. Friends are queried fresh through
        /// GetPlayersWithRelation, while Alliance uses the cached member list. Recent is the
        /// fallback even when it is empty, and Ignored is never picked. For example, no friends and
        /// 5 cached alliance members gives Alliance.
        /// </summary>
        void ContactsViewSwitchToDefaultTab()
        {
            ETabContacts eNewTab = ETabContacts.Recent;

            if (GetPlayersWithRelation(EPlayerRelationType.Friend).Count > 0)
            {
                eNewTab = ETabContacts.Friends;
            }
            else if(m_ContactsViewAllianceInteractionData != null && m_ContactsViewAllianceInteractionData.Count > 0)
            {
                eNewTab = ETabContacts.Alliance;
            }

            ContactsSwitchToTab(eNewTab);
        }

        /// <summary>
        /// Handles clicks in the contacts view. It returns true for every source name listed below,
        /// even when the click leads to no action, and false for any other source.
        /// </summary>
        private bool ContactsViewOnButtonClicked(EventProperties _eventProperties)
        {
            // Data is cast to ButtonEventData before the source name is checked, so every event
            // routed here must carry ButtonEventData.
            var data = (ButtonEventData) _eventProperties.Data;

            if (_eventProperties.SourceName == "btnRecent")
            {
                ContactsSwitchToTab(ETabContacts.Recent);
                return true;
            }
            if (_eventProperties.SourceName == "btnAlliance")
            {
                ContactsSwitchToTab(ETabContacts.Alliance);
                return true;
            }
            if (_eventProperties.SourceName == "btnFriends")
            {
                ContactsSwitchToTab(ETabContacts.Friends);
                return true;
            }
            if (_eventProperties.SourceName == "btnIgnored")
            {
                ContactsSwitchToTab(ETabContacts.Ignored);
                return true;
            }
            // A contact row was clicked. Its Tag holds the row index written by the
            // ContactsViewSetPlayerInfo* methods, and the source path tells which tab's list box
            // the row belongs to, so the same index is looked up in that tab's cache.
            if (_eventProperties.SourceName == "MessengerContactInfo")
            {
                int index;
                var buttonEventData = (ButtonEventData) _eventProperties.Data;
                int x = buttonEventData.X;
                int y = buttonEventData.Y;

                // If the Tag does not parse as an int, nothing happens, but the event still counts
                // as handled.
                if (int.TryParse(data.Tag, out index))
                {
                    // -1 marks "no player". If the source path matches none of the four list
                    // boxes, the id stays -1 and the check below opens no menu.
                    long playerId = -1;
                    string playerName = "";

                    if (_eventProperties.SourcePath.Contains("vlbRecent"))
                    {
                        playerId = m_ContactsViewRecentInteractionData[index].OtherPlayerId;
                        playerName = m_ContactsViewRecentInteractionData[index].OtherPlayerName;
                    }
                    else if (_eventProperties.SourcePath.Contains("vlbAlliance"))
                    {
                        playerId = m_ContactsViewAllianceInteractionData[index].PlayerId;
                        playerName = m_ContactsViewAllianceInteractionData[index].PlayerName;
                    }
                    else if(_eventProperties.SourcePath.Contains("vlbFriends"))
                    {
                        playerId = m_ContactsViewFriendsRelationData[index].OtherPlayerId;
                        playerName = m_ContactsViewFriendsRelationData[index].OtherPlayerName;
                    }
                    else if(_eventProperties.SourcePath.Contains("vlbIgnored"))
                    {
                        playerId = m_ContactsViewIgnoredRelationData[index].OtherPlayerId;
                        playerName = m_ContactsViewIgnoredRelationData[index].OtherPlayerName;
                    }
                    
                    // Only a positive player id opens the menu.
                    if(playerId > 0)
                    {
                        // Menu entries are added in a fixed order: PlayerInfo, then Show only when
                        // CanShowOtherPlayers is set, then Message, then the friend and ignore
                        // entries that GetFriendIgnoreContextEntries returns for this player. The
                        // menu is centered on the click position, and the chosen entry is passed
                        // to ParseContextMenuAction.
                        List<EMessengerContextAction> playerContextEntries = new List<EMessengerContextAction>();
                        
                        playerContextEntries.Add(EMessengerContextAction.PlayerInfo);
                        if (CanShowOtherPlayers)
                        {
                            playerContextEntries.Add(EMessengerContextAction.Show);
                        }
                        playerContextEntries.Add(EMessengerContextAction.Message);
                        playerContextEntries.AddRange(GetFriendIgnoreContextEntries(playerId));
                        OpenContextMenu(playerName, playerId, x,
                            y, EContextPosition.Center,
                            playerContextEntries,
                            ParseContextMenuAction);
                    }
                }
                return true;
            }
            // The join/create click is handled even when no callback is subscribed; the delegate
            // is invoked only when it is not null.
            if (_eventProperties.SourceName == "btnAllianceJoinCreate")
            {
                if(m_AllianceJoinCreateButtonClicked != null)
                    m_AllianceJoinCreateButtonClicked.Invoke();
                
                return true;
            }

            return false;
        }

        /// <summary>
        /// Installed by ContactsViewUpdate only while join/create is locked. A click on that
        /// disabled button shows the translated FTUEErrorNotUnlocked text with the MsgrCodeRed
        /// style, and clicks on other disabled controls are ignored.
        /// </summary>
        private void OnContactsDisabledButtonClicked(EventProperties _eventProperties)
        {
            if(_eventProperties.SourceName == "btnAllianceJoinCreate")
            {
                ShowErrorText(SyraLin.Localization.Localization.Translate("FTUEErrorNotUnlocked"), "MsgrCodeRed");
            }
        }

        /// <summary>
        /// Does nothing if the requested tab is already current, so repeated clicks, or a default
        /// tab that equals the current one, send no update. Otherwise it records the new tab and
        /// redraws the tab buttons and the content switch.
        /// </summary>
        void ContactsSwitchToTab(ETabContacts _eNewTab)
        {
            if (Frontend.Version.UseOldVersion)
            {
                ContactsSwitchToTabOld(_eNewTab);
                return;
            }
            
            if (m_eContactsCurrentTab == _eNewTab)
                return;
            
            m_eContactsCurrentTab = _eNewTab;
            
            NuiManager.Instance.SendUpdate(_factory =>
            {
                var btnRecent = _factory.Create<ButtonProxy>("MessengerWindow.grpContacts.btnRecent@");
                // The active tab's button is disabled and the other three are enabled. For
                // example, switching to Friends disables btnFriends only.
                btnRecent.Enabled = m_eContactsCurrentTab == ETabContacts.Recent ? false : true;
                btnRecent = _factory.Create<ButtonProxy>("MessengerWindow.grpContacts.btnAlliance@");
                btnRecent.Enabled = m_eContactsCurrentTab == ETabContacts.Alliance ? false : true;
                btnRecent = _factory.Create<ButtonProxy>("MessengerWindow.grpContacts.btnFriends@");
                btnRecent.Enabled = m_eContactsCurrentTab == ETabContacts.Friends ? false : true;
                btnRecent = _factory.Create<ButtonProxy>("MessengerWindow.grpContacts.btnIgnored@");
                btnRecent.Enabled = m_eContactsCurrentTab == ETabContacts.Ignored ? false : true;

                var swtParticipants = _factory.Create<SwitchProxy>("MessengerWindow.grpContacts@swtParticipants");
                // The content switch picks its child by name, "grp" plus the enum member name; for
                // example, Ignored gives "grpIgnored". Child names in the layout must match
                // ETabContacts member names for this to work.
                swtParticipants.SetCurrentIndexByChildName("grp" + m_eContactsCurrentTab);
            });
        }

        /// <summary>
        /// Fills only the rows a virtual list box reports as newly visible. The fill methods take
        /// an exclusive end index, so StartIndex 10 and Count 6 fill rows 10 to 15 from the
        /// matching cache.
        /// </summary>
        void ContactsViewOnVisibleItemsChanged(EventProperties _eventProperties)
        {
            if(Frontend.Version.UseOldVersion)
            {
                ContactsViewOnVisibleItemsChangedOld(_eventProperties);
                return;
            }

            // The event data is cast to ListBoxVisibleItemsEventData before the source is checked.
            var eventData = (ListBoxVisibleItemsEventData)_eventProperties.Data;

            if(_eventProperties.SourceName == "vlbRecent")
            {
                NuiManager.Instance.SendUpdate(factory =>
                {
                    var vlbProxy = factory.Create<VirtualListBoxProxy>("MessengerWindow.grpContacts.vlbRecent@");
                    ContactsViewSetPlayerInfoRecent(vlbProxy, eventData.StartIndex, eventData.StartIndex + eventData.Count);
                });
            }
            else if(_eventProperties.SourceName == "vlbAlliance")
            {
                NuiManager.Instance.SendUpdate(factory =>
                {
                    var vlbProxy = factory.Create<VirtualListBoxProxy>("MessengerWindow.grpContacts.vlbAlliance@");
                    ContactsViewSetPlayerInfoAlliance(vlbProxy, eventData.StartIndex, eventData.StartIndex + eventData.Count);
                });
            }
            else if(_eventProperties.SourceName == "vlbFriends")
            {
                NuiManager.Instance.SendUpdate(factory =>
                {
                    var vlbProxy = factory.Create<VirtualListBoxProxy>("MessengerWindow.grpContacts.vlbFriends@");
                    ContactsViewSetPlayerInfoFriends(vlbProxy, eventData.StartIndex, eventData.StartIndex + eventData.Count);
                });
            }
            else if(_eventProperties.SourceName == "vlbIgnored")
            {
                NuiManager.Instance.SendUpdate(factory =>
                {
                    var vlbProxy = factory.Create<VirtualListBoxProxy>("MessengerWindow.grpContacts.vlbIgnored@");
                    ContactsViewSetPlayerInfoIgnored(vlbProxy, eventData.StartIndex, eventData.StartIndex + eventData.Count);
                });
            }
        }
        
        /// <summary>
        /// Reloads all four contact caches and redraws each list. Recent interactions arrive
        /// through a callback from m_MessengerManager, while alliance members, friends and ignored
        /// players are read directly and drawn in their own update batches.
        /// </summary>
        void ContactsViewCreateLists()
        {
            if(Frontend.Version.UseOldVersion)
            {
                ContactsViewCreateListsOld();
                return;
            }
            // contact recent
            m_MessengerManager.GetRecentInteractions(interactionData =>
            {
                // A null result becomes an empty array, so the Length checks here and in
                // ContactsViewUpdateTabs work. The array is then ordered newest first by
                // InteractionTime, and the row indices stored in Tags refer to this sorted order.
                m_ContactsViewRecentInteractionData = interactionData ?? new InteractionData[0];
                m_ContactsViewRecentInteractionData = m_ContactsViewRecentInteractionData.OrderByDescending(_data => _data.InteractionTime).ToArray();

                NuiManager.Instance.SendUpdate(_factory =>
                {
                    var vlbRecentProxy = _factory.Create<VirtualListBoxProxy>("MessengerWindow.grpContacts.vlbRecent@");
                    vlbRecentProxy.ItemCount = m_ContactsViewRecentInteractionData.Length;
                    // The list's default item is set to a blank name with both the icon and time
                    // switches at index 0 before the rows are filled.
                    var lblPlayerNameRecentProxy = vlbRecentProxy.GetDefaultItem<LabelProxy>("lblPlayerName");
                    lblPlayerNameRecentProxy.Text = "";
                    var swtIconRecentProxy = vlbRecentProxy.GetDefaultItem<SwitchProxy>("swtIcon");
                    swtIconRecentProxy.CurrentIndex = 0;
                    var swtTimeRecentProxy = vlbRecentProxy.GetDefaultItem<SwitchProxy>("swtTime");
                    swtTimeRecentProxy.CurrentIndex = 0;
                    // Every row is filled at once here. Later scrolling refreshes rows through
                    // ContactsViewOnVisibleItemsChanged.
                    ContactsViewSetPlayerInfoRecent(vlbRecentProxy, 0, m_ContactsViewRecentInteractionData.Length);
                    var swtRecentProxy = _factory.Create<SwitchProxy>("MessengerWindow.grpContacts@swtRecent");
                    // The outer recent switch shows index 1 when there is at least one interaction
                    // and index 0 when there are none.
                    swtRecentProxy.CurrentIndex = m_ContactsViewRecentInteractionData.Length > 0 ? 1 : 0;
                });
            });

            // contact alliance
            m_ContactsViewAllianceInteractionData = GetAllianceMembers();

            // Alliance members are drawn with the same pattern as recent: item count, blank
            // default item, all rows filled, then the outer switch set to 1 if the list has any
            // entries and 0 if not.
            NuiManager.Instance.SendUpdate(_factory =>
            {
                var vlbAllianceProxy = _factory.Create<VirtualListBoxProxy>("MessengerWindow.grpContacts.vlbAlliance@");
                vlbAllianceProxy.ItemCount = m_ContactsViewAllianceInteractionData.Count;
                var lblPlayerNameAllianceProxy = vlbAllianceProxy.GetDefaultItem<LabelProxy>("lblPlayerName");
                lblPlayerNameAllianceProxy.Text = "";
                var swtIconAllianceProxy = vlbAllianceProxy.GetDefaultItem<SwitchProxy>("swtIcon");
                swtIconAllianceProxy.CurrentIndex = 0;
                var swtTimeAllianceProxy = vlbAllianceProxy.GetDefaultItem<SwitchProxy>("swtTime");
                swtTimeAllianceProxy.CurrentIndex = 0;
                ContactsViewSetPlayerInfoAlliance(vlbAllianceProxy, 0,
                    m_ContactsViewAllianceInteractionData.Count);
                var swtAllianceProxy = _factory.Create<SwitchProxy>("MessengerWindow.grpContacts@swtAlliance");
                swtAllianceProxy.CurrentIndex = m_ContactsViewAllianceInteractionData.Count > 0 ? 1 : 0;
            });

            // contact friends
            m_ContactsViewFriendsRelationData = GetPlayersWithRelation(EPlayerRelationType.Friend);

            // Friends come from GetPlayersWithRelation(EPlayerRelationType.Friend) and are drawn
            // like the alliance list, with swtFriends at 1 only when at least one friend exists.
            NuiManager.Instance.SendUpdate(_factory =>
            {
                var vlbFriendsProxy = _factory.Create<VirtualListBoxProxy>("MessengerWindow.grpContacts.vlbFriends@");
                vlbFriendsProxy.ItemCount = m_ContactsViewFriendsRelationData.Count;
                var lblPlayerNameFriendsProxy = vlbFriendsProxy.GetDefaultItem<LabelProxy>("lblPlayerName");
                lblPlayerNameFriendsProxy.Text = "";
                var swtIconFriendsProxy = vlbFriendsProxy.GetDefaultItem<SwitchProxy>("swtIcon");
                swtIconFriendsProxy.CurrentIndex = 0;
                var swtTimeFriendsProxy = vlbFriendsProxy.GetDefaultItem<SwitchProxy>("swtTime");
                swtTimeFriendsProxy.CurrentIndex = 0;
                ContactsViewSetPlayerInfoFriends(vlbFriendsProxy, 0,
                    m_ContactsViewFriendsRelationData.Count);
                var swtFriendsProxy = _factory.Create<SwitchProxy>("MessengerWindow.grpContacts@swtFriends");
                swtFriendsProxy.CurrentIndex = m_ContactsViewFriendsRelationData.Count > 0 ? 1 : 0;
            });
            
            // contact ignored
            m_ContactsViewIgnoredRelationData = GetPlayersWithRelation(EPlayerRelationType.Ignore);

            // Ignored players come from GetPlayersWithRelation(EPlayerRelationType.Ignore) and are
            // drawn the same way. Their row indices are what a context-menu click on vlbIgnored
            // looks up.
            NuiManager.Instance.SendUpdate(_factory =>
            {
                var vlbIgnoredProxy = _factory.Create<VirtualListBoxProxy>("MessengerWindow.grpContacts.vlbIgnored@");
                vlbIgnoredProxy.ItemCount = m_ContactsViewIgnoredRelationData.Count;
                var lblPlayerNameIgnoredProxy = vlbIgnoredProxy.GetDefaultItem<LabelProxy>("lblPlayerName");
                lblPlayerNameIgnoredProxy.Text = "";
                var swtIconIgnoredProxy = vlbIgnoredProxy.GetDefaultItem<SwitchProxy>("swtIcon");
                swtIconIgnoredProxy.CurrentIndex = 0;
                var swtTimeIgnoredProxy = vlbIgnoredProxy.GetDefaultItem<SwitchProxy>("swtTime");
                swtTimeIgnoredProxy.CurrentIndex = 0;
                ContactsViewSetPlayerInfoIgnored(vlbIgnoredProxy, 0, m_ContactsViewIgnoredRelationData.Count);
                var swtIgnoredProxy = _factory.Create<SwitchProxy>("MessengerWindow.grpContacts@swtIgnored");
                swtIgnoredProxy.CurrentIndex = m_ContactsViewIgnoredRelationData.Count > 0 ? 1 : 0;
            });
        }

        /// <summary>
        /// Fills friend rows from _iStartIndex up to, but not including, _iEndIndex. The Tag stores
        /// the row index for ContactsViewOnButtonClicked. Only the name is set from data, and both
        /// the time and icon switches are put at index 0, unlike recent rows, which use 1 for both.
        /// </summary>
        void ContactsViewSetPlayerInfoFriends(VirtualListBoxProxy _vlb, int _iStartIndex, int _iEndIndex)
        {
            for (int i = _iStartIndex; i < _iEndIndex; i++)
            {
                var button = _vlb.GetItem<ButtonProxy>(i, "MessengerContactInfo");
                button.Tag = i.ToString();

                var lblPlayerName = _vlb.GetItem<LabelProxy>(i, "lblPlayerName");
                lblPlayerName.Text = m_ContactsViewFriendsRelationData[i].OtherPlayerName;
                
                var swtTime = _vlb.GetItem<SwitchProxy>(i, "swtTime");
                swtTime.CurrentIndex = 0;
                
                var swtIcon = _vlb.GetItem<SwitchProxy>(i, "swtIcon");
                swtIcon.CurrentIndex = 0;
            }
        }

        /// <summary>
        /// Same row layout as friends, read from the ignored cache. The index written to the Tag is
        /// looked up in m_ContactsViewIgnoredRelationData on click.
        /// </summary>
        void ContactsViewSetPlayerInfoIgnored(VirtualListBoxProxy _vlb, int _iStartIndex, int _iEndIndex)
        {
            for (int i = _iStartIndex; i < _iEndIndex; i++)
            {
                var button = _vlb.GetItem<ButtonProxy>(i, "MessengerContactInfo");
                button.Tag = i.ToString();

                var lblPlayerName = _vlb.GetItem<LabelProxy>(i, "lblPlayerName");
                lblPlayerName.Text = m_ContactsViewIgnoredRelationData[i].OtherPlayerName;
                
                var swtTime = _vlb.GetItem<SwitchProxy>(i, "swtTime");
                swtTime.CurrentIndex = 0;
                
                var swtIcon = _vlb.GetItem<SwitchProxy>(i, "swtIcon");
                swtIcon.CurrentIndex = 0;
            }
        }

        /// <summary>
        /// Same row layout as friends, but the name comes from the alliance member's PlayerName
        /// rather than OtherPlayerName.
        /// </summary>
        void ContactsViewSetPlayerInfoAlliance(VirtualListBoxProxy _vlb, int _iStartIndex, int _iEndIndex)
        {
            for (int i = _iStartIndex; i < _iEndIndex; i++)
            {
                var button = _vlb.GetItem<ButtonProxy>(i, "MessengerContactInfo");
                button.Tag = i.ToString();

                var lblPlayerName = _vlb.GetItem<LabelProxy>(i, "lblPlayerName");
                lblPlayerName.Text = m_ContactsViewAllianceInteractionData[i].PlayerName;

                var swtTime = _vlb.GetItem<SwitchProxy>(i, "swtTime");
                swtTime.CurrentIndex = 0;

                var swtIcon = _vlb.GetItem<SwitchProxy>(i, "swtIcon");
                swtIcon.CurrentIndex = 0;
            }
        }

        /// <summary>
        /// Fills recent rows over the half-open range [_iStartIndex, _iEndIndex). Unlike the other
        /// tabs, each row also shows a formatted interaction time and an icon chosen by interaction
        /// type, with both switches set to index 1.
        /// </summary>
        void ContactsViewSetPlayerInfoRecent(VirtualListBoxProxy _vlb, int _iStartIndex, int _iEndIndex)
        {
            for (int i = _iStartIndex; i < _iEndIndex; i++)
            {
                var button = _vlb.GetItem<ButtonProxy>(i, "MessengerContactInfo");
                button.Tag = i.ToString();

                var lblPlayerName = _vlb.GetItem<LabelProxy>(i, "lblPlayerName");
                lblPlayerName.Text = m_ContactsViewRecentInteractionData[i].OtherPlayerName;

                // The lblPlayerName variable is reused here for the lblTime label. The interval
                // runs from the interaction time to the current UTC time, with false as the third
                // argument.
                lblPlayerName = _vlb.GetItem<LabelProxy>(i, "lblTime");
                lblPlayerName.Text = Time.FormatInterval(m_ContactsViewRecentInteractionData[i].InteractionTime, DateTime.UtcNow, false);

                var swtTime = _vlb.GetItem<SwitchProxy>(i, "swtTime");
                swtTime.CurrentIndex = 1;

                var imgIcon = _vlb.GetItem<BitmapProxy>(i, "imgIcon");

                // The stored InteractionType is cast to EInteractionType. A value that matches
                // none of these cases leaves the bitmap's texture unchanged.
                switch ((EInteractionType) m_ContactsViewRecentInteractionData[i].InteractionType)
                {
                    case EInteractionType.HasAttackedPlayer:
                        imgIcon.Texture = "MsgrIcnContactsAttackedPlayer";
                        break;
                    case EInteractionType.HasBeenAttackeByPlayer:
                        imgIcon.Texture = "MsgrIcnContactsAttackedByPlayer";
                        break;
                    case EInteractionType.HasScoutedPlayer:
                        imgIcon.Texture = "MsgrIcnContactsScoutedPlayer";
                        break;
                    case EInteractionType.InvitedToAlliance:
                        imgIcon.Texture = "MsgrIcnContactsAllianceInvitation";
                        break;
                    case EInteractionType.WatchedPlayerInfo:
                        imgIcon.Texture = "MsgrIcnContactsWatchedPlayerInfo";
                        break;
                    case EInteractionType.MessageContact:
                        imgIcon.Texture = "MsgrIcnContactsMessagedPlayer";
                        break;
                }

                var swtIcon = _vlb.GetItem<SwitchProxy>(i, "swtIcon");
                swtIcon.CurrentIndex = 1;
            }
        }

        /// <summary>
        /// Draws the options only on the first activation. Once m_bGeneralOptionsActivated is true,
        /// later activations skip the refresh.
        /// </summary>
        void GeneralOptionsViewActivate()
        {
            if(!m_bGeneralOptionsActivated)
            {
                GeneralOptionsViewUpdate();
                m_bGeneralOptionsActivated = true;
            }
        }

        /// <summary>
        /// Nothing is undone on deactivation, and the activation flag is left set.
        /// </summary>
        void GeneralOptionsViewDeactivate()
        {
        }

        /// <summary>
        /// Maps the current settings onto the option toggles. Each notification sub-toggle uses a
        /// four-state switch: while notifications are on, 1 means on and 0 means off, and the
        /// toggle button is enabled. While they are off, 3 means on and 2 means off, and the button
        /// is disabled. So each sub-setting's own value still picks a state while the master switch
        /// is off. For example, NotificationsEnabled false with
        /// NotificationsAddedToNewConversationEnabled true gives index 3.
        /// </summary>
        void GeneralOptionsViewUpdate()
        {
            if (Frontend.Version.UseOldVersion)
            {
                GeneralOptionsViewUpdateOld();
                return;
            }

            NuiManager.Instance.SendUpdate(factory =>
            {
                // Block strangers and the profanity filter use plain two-state switches that do
                // not depend on NotificationsEnabled.
                var switchBlockStrangers = factory.Create<SwitchProxy>("MessengerWindow.grpGeneralOptions@tbBlockStrangers.swtStates");
                switchBlockStrangers.CurrentIndex = BlockStrangersEnabled ? 1 : 0;
                
                var switchProfanityFilter = factory.Create<SwitchProxy>("MessengerWindow.grpGeneralOptions@tbProfanityFilter.swtStates");
                switchProfanityFilter.CurrentIndex = ProfanityFilterEnabled ? 1 : 0;

                var switchNotifyAllChannels = factory.Create<SwitchProxy>("MessengerWindow.grpGeneralOptions@tbAllChannels.swtStates");

                var switchNotifyAddedToNewGroupChannel = factory.Create<SwitchProxy>("MessengerWindow.grpGeneralOptions@tbAddedToGroupChannel.swtStates");
                var switchNotifyAddedToNewConversation = factory.Create<SwitchProxy>("MessengerWindow.grpGeneralOptions@tbNewPrivateConversation.swtStates");
                var switchNotifyNewGroupChannelDefault = factory.Create<SwitchProxy>("MessengerWindow.grpGeneralOptions@tbGroupChannelDefault.swtStates");
                var switchNotifyNewPrivateChannelDefault = factory.Create<SwitchProxy>("MessengerWindow.grpGeneralOptions@tbPrivateChannelDefault.swtStates");

                var buttonNotifyAddedToNewGroupChannel = factory.Create<ButtonProxy>("MessengerWindow.grpGeneralOptions@tbAddedToGroupChannel");
                var buttonNotifyAddedToNewConversation = factory.Create<ButtonProxy>("MessengerWindow.grpGeneralOptions@tbNewPrivateConversation");
                var buttonNotifyNewGroupChannelDefault = factory.Create<ButtonProxy>("MessengerWindow.grpGeneralOptions@tbGroupChannelDefault");
                var buttonNotifyNewPrivateChannelDefault = factory.Create<ButtonProxy>("MessengerWindow.grpGeneralOptions@tbPrivateChannelDefault");

                // The master notifications switch uses only indices 0 and 1, while the sub-toggles
                // below use 0 to 3.
                if (NotificationsEnabled)
                {
                    switchNotifyAllChannels.CurrentIndex = 1;
                    switchNotifyAddedToNewGroupChannel.CurrentIndex = NotificationsAddedToNewGroupChannelEnabled ? 1 : 0;
                    switchNotifyAddedToNewConversation.CurrentIndex = NotificationsAddedToNewConversationEnabled ? 1 : 0;
                    switchNotifyNewGroupChannelDefault.CurrentIndex = NotificationsNewGroupChannelDefaultEnabled ? 1 : 0;
                    switchNotifyNewPrivateChannelDefault.CurrentIndex = NotificationsNewConversationDefaultEnabled ? 1 : 0;

                    buttonNotifyAddedToNewGroupChannel.Enabled = true;
                    buttonNotifyAddedToNewConversation.Enabled = true;
                    buttonNotifyNewGroupChannelDefault.Enabled = true;
                    buttonNotifyNewPrivateChannelDefault.Enabled = true;
                }
                else
                {
                    switchNotifyAllChannels.CurrentIndex = 0;
                    switchNotifyAddedToNewGroupChannel.CurrentIndex = NotificationsAddedToNewGroupChannelEnabled ? 3 : 2;
                    switchNotifyAddedToNewConversation.CurrentIndex = NotificationsAddedToNewConversationEnabled ? 3 : 2;
                    switchNotifyNewGroupChannelDefault.CurrentIndex = NotificationsNewGroupChannelDefaultEnabled ? 3 : 2;
                    switchNotifyNewPrivateChannelDefault.CurrentIndex = NotificationsNewConversationDefaultEnabled ? 3 : 2;
                    
                    buttonNotifyAddedToNewGroupChannel.Enabled = false;
                    buttonNotifyAddedToNewConversation.Enabled = false;
                    buttonNotifyNewGroupChannelDefault.Enabled = false;
                    buttonNotifyNewPrivateChannelDefault.Enabled = false;
                }

                // The alliance notification toggle is shown only when m_Channels holds an
                // AllianceChannel; the first such channel is used. With none, the visibility
                // switch goes to index 1 and the update stops there.
                var allianceChannel = m_Channels.FirstOrDefault(_channel => _channel.ChannelType == EChannelType.AllianceChannel);
                var switchAllianceChannelButtonVisible = factory.Create<SwitchProxy>("MessengerWindow.grpGeneralOptions@swtAllianceChannelButtonVisible");
                switchAllianceChannelButtonVisible.CurrentIndex = allianceChannel != null ? 0 : 1;
                if (allianceChannel == null)
                {
                    switchAllianceChannelButtonVisible.CurrentIndex = 1;
                    // This return leaves only the update lambda, after all the proxies above have
                    // already been set.
                    return;
                }

                switchAllianceChannelButtonVisible.CurrentIndex = 0;

                // The alliance channel toggle reads the channel's own PushNotificationsEnabled
                // flag, not a window-level setting.
                var switchNotifyAllianceChannel = factory.Create<SwitchProxy>("MessengerWindow.grpGeneralOptions@tbAllianceChannelNotification.swtStates");
                var buttonNotifyAllianceChannel = factory.Create<ButtonProxy>("MessengerWindow.grpGeneralOptions@tbAllianceChannelNotification");

                // The same four-state encoding as the other sub-toggles applies: 1 and 0 when
                // notifications are on, 3 and 2 with the button disabled when they are off.
                if (NotificationsEnabled)
                {
                    switchNotifyAllianceChannel.CurrentIndex = allianceChannel.PushNotificationsEnabled ? 1 : 0;
                    buttonNotifyAllianceChannel.Enabled = true;
                }
                else
                {
                    switchNotifyAllianceChannel.CurrentIndex = allianceChannel.PushNotificationsEnabled ? 3 : 2;
                    buttonNotifyAllianceChannel.Enabled = false;
                }
            });
        }
    }
}
