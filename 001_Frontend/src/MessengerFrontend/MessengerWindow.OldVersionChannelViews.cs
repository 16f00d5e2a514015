/*
 * Drives the messenger window's channel view, channel list, channel-selection list and contacts
 * tab choice from UI events. Click, text, focus, scroll and timer handlers update the window's
 * fields, mainly m_eCurrentView, CurrentChannel, m_bKeyboardOpen and
 * m_ChannelViewVisibleItemsRange. They then queue UI changes through
 * NuiManager.Instance.SendUpdate, whose lambdas look up proxies by path string and set their
 * properties. The sorted channel lists are stored in fields that the scroll handlers later read,
 * so a list must be rebuilt before its scroll events use its count.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Frontend.UI.Windows;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SyraLin.Localization;
using SyraLin.Math;
using Messenger;
using Messenger.Shared;
using MessengerFrontend.Data;

namespace MessengerFrontend
{
    public partial class MessengerWindow : IBtnBackBehaviour
    {
        // Contacts
        private List<PlayerRelationData> GetPlayerRelations(EPlayerRelationType _eType)
        {
            // A relation type with no entry in the manager's dictionary yields a new empty list
            // rather than null. A found list is copied in ascending OtherPlayerName order, leaving
            // the stored list's order unchanged.
            if (m_MessengerManager.PlayerRelations.TryGetValue(_eType, out List<PlayerRelationData> entry))
            {
                return entry.OrderBy(_r => _r.OtherPlayerName).ToList();
            }
            return new List<PlayerRelationData>();
        }

        private List<Participant> GetCurrentChannelParticipants()
        {
            // Null entries in m_Channels are skipped by the null-conditional test. If no channel
            // has CurrentChannelId, the result is an empty list; otherwise only participants in
            // Member state are returned, sorted by PlayerName.
            IChannel currentChannel = m_Channels.FirstOrDefault(_c => _c?.Id == CurrentChannelId);
            return currentChannel != null ? currentChannel.Participants.Where(_t => _t.State == EChannelParticipationState.Member).OrderBy(_t => _t.PlayerName).ToList() : new List<Participant>();
        }

        private bool HasAtLeastOneChannelCombatAlert()
        {
            // True as soon as one combat report channel has a positive unread count; an empty
            // channel list gives false.
            return m_Channels.Any(_c => _c.ChannelType == EChannelType.CombatReportChannel && _c.NumUnreadMessages > 0);
        }

        private void SwitchViewInternal()
        {
            // In channel view, messages are fetched again, and the refresh runs in the completion
            // callback so the view reflects the fetched messages rather than the cached ones.
            if (m_eCurrentView == EView.Channel)
            {
                if (CurrentChannel != null)
                {
                    // Get all messages for channel to refresh messages
                    m_MessengerManager.GetAllChannelMessages(CurrentChannel as Channel, () =>
                    {
                        UpdateCurrentView();
                        // Scrolling to the end is requested only after the refresh, so the newest
                        // fetched message is the one shown.
                        NuiManager.Instance.SendUpdate(_factory => ChannelViewScrollToEnd(_factory));
                    });
                }
                else
                {
                    // Channel view has nothing to show without a current channel, so the window
                    // falls back to the channel list and starts it at the top.
                    SwitchToView(EView.ChannelList);
                    NuiManager.Instance.SendUpdate(_factory => ChannelListScrollToTop(_factory));
                }
            }
            else
            {
                // Every view other than Channel is refreshed right away, and the channel list is
                // scrolled to the top.
                UpdateCurrentView();
                NuiManager.Instance.SendUpdate(_factory => ChannelListScrollToTop(_factory));
            }
        }

        private void SwitchViewInternalForced()
        {
            // Unlike SwitchViewInternal, this refreshes nothing and only requests the forced jump
            // to the top of the channel list.
            NuiManager.Instance.SendUpdate(_factory => ChannelListForcedSwitchToTop(_factory));
        }

        private void ProcessEventBubbleClicked(EventProperties _eventProperties)
        {
            if (m_MessengerManager.IsConnected == false)
            {
                // Bubble clicks are ignored while disconnected, so no channel is opened without a
                // connection.
                return;
            }
            if (_eventProperties.SourceName == "btnBubble")
            {
                if (m_BubbleQueue.Count > 0)
                {
                    // Peek leaves the bubble in the queue. If its channel id matches no known
                    // channel, the click has no effect.
                    Bubble currentBubble = m_BubbleQueue.Peek();
                    IChannel channel = m_Channels.FirstOrDefault(_c => _c.Id == currentBubble.ChannelId);
                    if (channel != null)
                    {
                        // The window slides in before the channel is set and the view switched, so
                        // the channel view is built for the bubble's channel.
                        SlideInMessengerWindow();
                        CurrentChannel = channel;
                        SwitchToView(EView.Channel);
                        UpdateCurrentView();
                        NuiManager.Instance.SendUpdate(_factory => ChannelViewScrollToEnd(_factory));
                    }
                }
            }
        }
        private void ProcessEventTextChanged(EventProperties _eventProperties)
        {
            // Any text change while the keyboard is open first ends editing. In channel view it
            // also undoes the footer slide-in from ProcessEventFocusChanged.
            if (m_bKeyboardOpen)
            {
                NuiManager.Instance.SendUpdate(TextboxStopEdit);
                switch (m_eCurrentView)
                {
                    case EView.Channel:
                        ChannelViewOnKeyboardSlideOut();
                        break;
                }
                // Clearing the flag keeps FocusTextField and later text changes from stopping the
                // edit a second time.
                m_bKeyboardOpen = false;
            }

            // The text is then handed to the current view's handler; views other than Options and
            // Channel ignore it.
            switch (m_eCurrentView)
            {
                case EView.Options:
                    OptionsViewOnTextChanged(_eventProperties);
                    break;
                case EView.Channel:
                    ChannelViewOnTextChanged(_eventProperties);
                    break;
                default:
                    break;
            }
        }

        private void ProcessEventFocusChanged(EventProperties _eventProperties)
        {
            if (m_eCurrentView == EView.Channel)
            {
                if (_eventProperties.SourceName == "txtMessage")
                {
                    // For this event, Data is cast to the message box's bounding rectangle. The
                    // footer is shifted by the gap between its bottom and the stored footer
                    // bottom; with a box bottom at 900 and a footer bottom at 1200, TranslationY
                    // becomes -300 pixels.
                    BoundingRect chatMessageRect = (BoundingRect)_eventProperties.Data;
                    int translation = (int)(chatMessageRect.BottomLeft.Y - m_ChannelViewFooterRect.BottomLeft.Y);
                    NuiManager.Instance.SendUpdate(_factory => _factory.Create<GroupProxy>("MessengerWindow.anchFooter@").TranslationY = new Measure() { Unit = Unit.Pixel, Count = translation });
                    ChannelViewOnKeyboardSlideIn();
                    // This flag tells ProcessEventTextChanged and FocusTextField to undo the slide
                    // and stop editing later.
                    m_bKeyboardOpen = true;
                }
            }
        }

        private void ChannelViewSwitchToChannel()
        {
            NuiManager.Instance.SendUpdate(_factory =>
            {
                // One update sets the header, footer, scroll position, loading state and text box
                // for the newly current channel.
                LabelProxy lbl = _factory.Create<LabelProxy>("MessengerWindow.grpChannel@lblChannelName");
                lbl.Text = CurrentChannel.Name;
                ChannelViewUpdateFooterVisibility(_factory);

                ScrollGroupProxy scroll = _factory.Create<ScrollGroupProxy>("MessengerWindow.grpChannel.scrMessages@");
                scroll.ScrollToEnd();

                VirtualListBoxProxy vlb = _factory.Create<VirtualListBoxProxy>("MessengerWindow.grpChannel.vlbMessages@");
                // Setting ItemCount to 0 drops the rows of the previous channel before the new
                // messages are filled in.
                vlb.ItemCount = 0; // clean the list box

                SwitchProxy loading = _factory.Create<SwitchProxy>("MessengerWindow.grpChannel@swtLoadingGroup");
                // Switch index 0 is shown while the channel is still fetching messages, index 1
                // otherwise.
                loading.CurrentIndex = (CurrentChannel.IsFetchingMessages) ? 0 : 1;

                TextBoxProxy txt = _factory.Create<TextBoxProxy>("MessengerWindow.grpChannel.txtMessage@");
                txt.ActionButtonType = KeyboardActionButtonType.Send;
                txt.ActionButtonText = Localization.Translate("Messenger_KeyboardSendButton");
                txt.KeyboardType = KeyboardType.Default;
                txt.MaxTextLength = MessengerConfig.MessageMaxContentLength;
                // The unsent draft is kept on each channel's Input, so switching channels restores
                // that channel's own text.
                txt.Text = CurrentChannel.Input;
            });

            // Clearing the saved range makes ChannelViewUpdateInternal fill from index 0, not from
            // a range saved for the previous channel.
            m_ChannelViewVisibleItemsRange = null;
            ChannelViewUpdate();
        }

        public void FocusTextField()
        {
            // This only acts when the keyboard is open in channel view. It then stops editing,
            // slides the footer back and clears the flag; otherwise it does nothing.
            if (m_bKeyboardOpen && m_eCurrentView == EView.Channel)
            {
                NuiManager.Instance.SendUpdate(TextboxStopEdit);
                ChannelViewOnKeyboardSlideOut();
                m_bKeyboardOpen = false;
            }
        }

        private void ProcessChannelViewTimer()
        {
            // Refreshes are throttled: with an interval of 5 and a last tick 6 seconds ago, the
            // message range 0..Count is rebuilt; at 4 seconds nothing happens.
            if ((DateTime.UtcNow - m_LastTickTime).TotalSeconds > m_iUIUpdateInterval)
            {
                NuiManager.Instance.SendUpdate(_factory =>
                    {
                        VirtualListBoxProxy vlb = _factory.Create<VirtualListBoxProxy>("MessengerWindow.grpChannel.vlbMessages@");
                        ChannelViewSetMessages(vlb, 0, CurrentChannel.Messages.Count, true);
                    });
                m_LastTickTime = DateTime.UtcNow; // Fixate last refresh time to avoid requests queue flood
            }
        }

        private bool ProcessEventChannelViewClick(EventProperties _eventProperties)
        {
            // The cast comes before the switch, so every click routed here must carry
            // ButtonEventData or the cast throws.
            ButtonEventData data = (ButtonEventData)_eventProperties.Data;
            switch (_eventProperties.SourceName)
            {
                case "btnClose":
                    // For a non-negative id the case breaks, and the method returns false, so the
                    // close is not handled here.
                    if (CurrentChannel.Id < 0)
                    {
                        // If the current channel is a 'fake' p2p channel, issue confirmation that it will be deleted on close.
                        string sTitle = Localization.Translate("Messenger_P2PChannelWillBeDeleted_Title");
                        string sText = Localization.Translate("Messenger_P2PChannelWillBeDeleted_Message");
                        string sButtonConfirm = Localization.Translate("Messenger_P2PChannelWillBedDleted_Button");
                        // Only a confirmed dialog slides the window out, removes the fake channel
                        // and returns to the list; cancelling leaves the channel open.
                        Action<bool> callback = _result =>
                            {
                                if (_result)
                                {
                                    SlideOutMessengerWindow();
                                    RemoveFakeChannel(CurrentChannel);
                                    SwitchToView(EView.ChannelList);
                                }
                            };
                        OpenConfirmationWindow(sTitle, sText, sButtonConfirm, callback);
                        return true;
                    }
                    break;
                case "btnBack":
                    // Same confirmation as btnClose, but a non-fake channel returns false, leaving
                    // the back action unhandled by this method.
                    if (CurrentChannel.Id < 0)
                    {
                        // If the current channel is a 'fake' p2p channel, issue confirmation that it will be deleted on close.
                        string sTitle = Localization.Translate("Messenger_P2PChannelWillBeDeleted_Title");
                        string sText = Localization.Translate("Messenger_P2PChannelWillBeDeleted_Message");
                        string sButtonConfirm = Localization.Translate("Messenger_P2PChannelWillBedDleted_Button");
                        // Unlike the close case, a confirmed back keeps the window in place and
                        // only removes the channel and shows the list.
                        Action<bool> callback = _result =>
                            {
                                if (_result)
                                {
                                    RemoveFakeChannel(CurrentChannel);
                                    SwitchToView(EView.ChannelList);
                                }
                            };
                        OpenConfirmationWindow(sTitle, sText, sButtonConfirm, callback);
                        return true;
                    }
                    break;
                case "btnOptions":
                    SwitchToView(EView.Options);
                    return true;
                case "btnSendMessage":
                    ChannelViewSendMessage();
                    return true;
                case "btnNewsClip":
                case "btnLink":
                    {
                        int index;
                        // The button Tag holds the message index as text. A non-numeric tag is
                        // ignored, but the click still counts as handled.
                        if (Int32.TryParse(data.Tag, out index))
                        {
                            Message m = CurrentChannel.Messages[index];
                            // Only link messages raise OnLinkMessageClicked, passing the message
                            // id, channel id and the link data from the MessageLink cast.
                            if (m.MessageType == EMessageType.LinkMessage)
                            {
                                if (OnLinkMessageClicked != null)
                                {
                                    OnLinkMessageClicked(m.Id, m.ChannelId, ((MessageLink)m).LinkData);
                                }
                            }
                        }
                        return true;
                    }
                case "btnPlayer":
                    {
                        // Show player context menu
                        ButtonEventData pos = (ButtonEventData)_eventProperties.Data;
                        int x = pos.X;
                        int y = pos.Y;

                        int index;
                        if (Int32.TryParse(data.Tag, out index))
                        {
                            // If this is a normal message and not  a system one and from another player,
                            // allow to send message from here.
                            if (CurrentChannel.Messages[index].SenderId > 0)
                            {
                                // Menu order is PlayerInfo, then Show only when
                                // CanShowOtherPlayers, then Message, then the friend and ignore
                                // entries for the sender.
                                List<EMessengerContextAction> contextActions = new List<EMessengerContextAction>();
                                contextActions.Add(EMessengerContextAction.PlayerInfo);
                                if (CanShowOtherPlayers)
                                {
                                    contextActions.Add(EMessengerContextAction.Show);
                                }
                                contextActions.Add(EMessengerContextAction.Message);
                                contextActions.AddRange(GetFriendIgnoreContextEntries(CurrentChannel.Messages[index].SenderId));

                                // The menu is titled with the sender's name and centred on the
                                // click position taken from the event data.
                                OpenContextMenu(CurrentChannel.Messages[index].SenderName, CurrentChannel.Messages[index].SenderId, x, y, EContextPosition.Center, contextActions, ParseContextMenuAction);
                            }
                        }
                        return true;
                    }
            }
            return false;
        }
        private void ChannelViewOnScroll(EventProperties _eventProperties)
        {
            ListBoxVisibleItemsEventData data = (ListBoxVisibleItemsEventData)_eventProperties.Data;
            switch (_eventProperties.SourceName)
            {
                case "vlbMessages":
                    NuiManager.Instance.SendUpdate(_factory =>
                        {
                            ScrollGroupProxy scroll = _factory.Create<ScrollGroupProxy>("MessengerWindow.grpChannel.scrMessages@");
                            ChannelViewOnScrollStateChanged(scroll, CurrentChannel.Messages.Count);

                            // If the visible range ends within one item of the last message, the
                            // view sticks to the end. With 50 messages, StartIndex 40 and Count 9,
                            // |50-49| = 1 scrolls to the end; StartIndex 20 and Count 10 gives 20,
                            // so the range is saved.
                            if (System.Math.Abs(CurrentChannel.Messages.Count - (data.StartIndex + data.Count)) <= 1)
                            {
                                scroll.ScrollToEnd();
                            }
                            else
                            {
                                // The range is stored inside the update lambda. Near the end it is
                                // not replaced, so a range saved earlier stays in place.
                                m_ChannelViewVisibleItemsRange = data;
                            }
                        });
                    break;
            }
        }

        private void ChannelViewUpdateInternal()
        {
            if (CurrentChannel != null)
            {
                NuiManager.Instance.SendUpdate(_factory =>
                    {
                        VirtualListBoxProxy vlb = _factory.Create<VirtualListBoxProxy>("MessengerWindow.grpChannel.vlbMessages@");
                        // ItemCount is set to the current message count before the rows are
                        // filled, so new messages get rows.
                        vlb.ItemCount = CurrentChannel.Messages.Count;
                        if (m_ChannelViewVisibleItemsRange != null) // update the previously visible items
                        {
                            // The saved range is clamped to the current count. With StartIndex 45,
                            // Count 10 and 48 messages, rows 45 to 48 are refreshed, since min(55,
                            // 48) = 48.
                            ChannelViewSetMessages(vlb, MathTools.Clamp(m_ChannelViewVisibleItemsRange.Value.StartIndex, 0, CurrentChannel.Messages.Count), Math.Min(m_ChannelViewVisibleItemsRange.Value.StartIndex + m_ChannelViewVisibleItemsRange.Value.Count, CurrentChannel.Messages.Count), true);
                        }
                        else // update the currently visible items
                        {
                            // With no saved range, every message from 0 to Count is refreshed.
                            ChannelViewSetMessages(vlb, 0, CurrentChannel.Messages.Count, true);
                        }
                    });
            }
        }

        private void ChannelViewUpdateAllInternal()
        {
            if (CurrentChannel != null)
            {
                NuiManager.Instance.SendUpdate(_factory =>
                    {
                        SwitchProxy loading = _factory.Create<SwitchProxy>("MessengerWindow.grpChannel@swtLoadingGroup");
                        loading.CurrentIndex = (CurrentChannel.IsFetchingMessages) ? 0 : 1;

                        ChannelViewUpdateFooterVisibility(_factory);

                        LabelProxy lbl = _factory.Create<LabelProxy>("MessengerWindow.grpChannel@lblChannelName");
                        lbl.Text = CurrentChannel.Name;

                        SwitchProxy info = _factory.Create<SwitchProxy>("MessengerWindow.grpChannel.swtInfoText@");
                        // The "only one in this channel" text appears only when the sole
                        // participant is the own player and the channel has no messages. Alliance
                        // invitation and combat report channels never show it.
                        if (CurrentChannel.Participants.Count == 1 && CurrentChannel.Participants[0].PlayerId == OwnPlayerId && CurrentChannel.Messages.Count == 0 && CurrentChannel.ChannelType != EChannelType.AllianceInvitationChannel && CurrentChannel.ChannelType != EChannelType.CombatReportChannel)
                        {
                            info.CurrentIndex = 1;
                            lbl = _factory.Create<LabelProxy>("MessengerWindow.grpChannel.lblInfoText@");
                            lbl.Text = Localization.Translate("Messenger_YouAreTheOnlyOneInThisChannel");
                        }
                        else
                        {
                            info.CurrentIndex = 0;

                            VirtualListBoxProxy vlb = _factory.Create<VirtualListBoxProxy>("MessengerWindow.grpChannel.vlbMessages@");
                            vlb.ItemCount = CurrentChannel.Messages.Count;
                            // The default row template's labels are blanked and its switches set,
                            // so rows not yet filled show no stale text.
                            lbl = vlb.GetDefaultItem<LabelProxy>("lblSender");
                            lbl.Text = "";
                            lbl = vlb.GetDefaultItem<LabelProxy>("lblMessage");
                            lbl.Text = "";
                            lbl = vlb.GetDefaultItem<LabelProxy>("lblTime");
                            lbl.Text = "";
                            info = vlb.GetDefaultItem<SwitchProxy>("swtKind");
                            info.CurrentIndex = 6;
                            info = vlb.GetDefaultItem<SwitchProxy>("swtReadstatus");
                            info.CurrentIndex = 0;
                            // Unlike the partial update, this full rebuild passes false as the
                            // last argument.
                            ChannelViewSetMessages(vlb, 0, CurrentChannel.Messages.Count, false);
                        }
                    });
            }
        }

        private void ChannelViewOnSendButtonClicked()
        {
            ETextValidationReason reason;
            if (IsMessageValid(CurrentChannel.Input, out reason))
            {
                // Add fake message and send the actual message
                m_tmpuid++;
                Message m = Message.CreateFakeTextMessage(-m_tmpuid, CurrentChannel.Id, OwnPlayerName, OwnPlayerId, CurrentChannel.Input);
                CurrentChannel.Messages.Add(m);
                ChannelViewUpdateMessages();
                // The same -5 is passed to SendMessage, so the request and the local placeholder
                // share that id.
                SendMessage(CurrentChannel.Id, CurrentChannel.Input, -m_tmpuid);

                // Input is cleared only after SendMessage has received the text, and then the text
                // box is emptied to match.
                CurrentChannel.Input = "";
                NuiManager.Instance.SendUpdate(_factory =>
                    {
                        TextBoxProxy txt = _factory.Create<TextBoxProxy>("MessengerWindow.grpChannel.txtMessage@");
                        txt.Text = CurrentChannel.Input;
                    });
            }
            else
            {
                // Only the maximum and minimum length reasons show an error. Any other reason
                // returns silently, and the input is kept either way.
                switch (reason)
                {
                    case ETextValidationReason.MaxCharacterLimit:
                        ShowErrorText(Localization.Translate("Messenger_ErrorMessageMaxCharacterLimit"), "MsgrCodeRed");
                        break;
                    case ETextValidationReason.MinCharacterLimit:
                        ShowErrorText(Localization.Translate("Messenger_ErrorMessageMinCharacterLimit"), "MsgrCodeRed");
                        break;
                }
                return;
            }
        }

        private void UpdateChannelListChannelsInternal()
        {
            // The sorted list is kept in a field because ChannelListOnScroll later reads its
            // count.
            m_ChannelListSortedChannels = SortChannels();

            NuiManager.Instance.SendUpdate(factory =>
                {
                    SwitchProxy swtChannelList = factory.Create<SwitchProxy>("MessengerWindow.grpChannelList.swtChannelList@");
                    // Index 1 is used for more than three channels; with 3 channels the switch
                    // shows 0, with 4 it shows 1.
                    swtChannelList.CurrentIndex = m_ChannelListSortedChannels.Count > 3 ? 1 : 0;

                    VirtualListBoxProxy vlb = factory.Create<VirtualListBoxProxy>("MessengerWindow.grpChannelList@vlbChannelListBox");
                    vlb.ItemCount = m_ChannelListSortedChannels.Count;
                    ChannelListUpdateChannels(vlb, 0, m_ChannelListSortedChannels.Count);
                });
        }

        private List<IChannel> SortChannels_old()
        {
            // This changes the shared priority map before sorting, giving alliance channels 10
            // inside an alliance and 1 outside. Lower priority sorts first, ties are broken by
            // newest last message, and every channel type in m_Channels must be a key or the
            // lookup throws.
            m_dChannelSortPriority[EChannelType.AllianceChannel] = IsInAlliance() ? 10 : 1;
            return m_Channels.OrderBy(channel => m_dChannelSortPriority[channel.ChannelType]).ThenByDescending(channel => LastMessageDate(channel)).ToList();
        }

        private void ChannelListOnScroll(EventProperties _eventProperties)
        {
            if (_eventProperties.SourceName == "vlbChannelListBox")
            {
                NuiManager.Instance.SendUpdate(_factory =>
                    {
                        ListBoxVisibleItemsEventData data = (ListBoxVisibleItemsEventData)_eventProperties.Data;
                        ScrollGroupProxy scroll = _factory.Create<ScrollGroupProxy>("MessengerWindow.grpChannelList.scrMessages@");
                        // The scroll state uses m_ChannelListSortedChannels, so it reflects the
                        // count from the last UpdateChannelListChannelsInternal call.
                        ChannelViewOnScrollStateChanged(scroll, m_ChannelListSortedChannels.Count);
                    });
            }
        }

        private void UpdateChannelListSelectionChannels()
        {
            m_ChannelSelectionSortedChannels = SortChannels();
            // Only channels with chat enabled can be picked. Each IChannel is cast to Channel, so
            // any other implementation would throw here.
            m_ChannelSelectionSortedChannels.RemoveAll(_chList => ((Channel)_chList).ChatMode != EChatMode.Enabled);

            NuiManager.Instance.SendUpdate(factory =>
                {
                    SwitchProxy swtChannelList = factory.Create<SwitchProxy>("MessengerChannelSelectionWindow.swtChannelList@");
                    // Index 1 is shown when at least one selectable channel remains, index 0 when
                    // the filtered list is empty.
                    swtChannelList.CurrentIndex = m_ChannelSelectionSortedChannels.Count > 0 ? 1 : 0;

                    VirtualListBoxProxy vlb = factory.Create<VirtualListBoxProxy>("MessengerChannelSelectionWindow@vlbChannelListBox");
                    vlb.ItemCount = m_ChannelSelectionSortedChannels.Count;
                    ChannelSelectionUpdateChannels(vlb, 0, m_ChannelSelectionSortedChannels.Count);
                });
        }

        private void ContactsViewOnAllianceJoinCreateButtonClicked()
        {
            NuiManager.Instance.SendUpdate(_factory =>
                {
                    SwitchProxy swt = _factory.Create<SwitchProxy>("MessengerWindow.grpContacts.swtAllianceButton@");
                    // The button switch shows index 1 inside an alliance and 0 outside, and the
                    // button's enabled state follows CanJoinCreateAlliancesEnabled.
                    swt.CurrentIndex = IsInAlliance() ? 1 : 0;

                    ButtonProxy btn = _factory.Create<ButtonProxy>("MessengerWindow.grpContacts@btnAllianceJoinCreate");
                    btn.Enabled = CanJoinCreateAlliancesEnabled;
                });

            if (!CanJoinCreateAlliancesEnabled)
            {
                // While the button is disabled, clicks on disabled controls go to
                // OnContactsDisabledButtonClicked. When it is enabled, the handler is cleared so
                // they are ignored again.
                m_NUIWindowMessenger.EventHandlers[EventType.ControlDisabledClicked] = OnContactsDisabledButtonClicked;
            }
            else
            {
                m_NUIWindowMessenger.EventHandlers[EventType.ControlDisabledClicked] = null;
            }

            // The contact lists are rebuilt after the button state is set.
            ContactsViewCreateLists();
        }

        private void ContactsViewSwitchToTab(bool bForce = false)
        {
            // Switching to the default tab happens when forced, when no tab is chosen yet, or when
            // the current tab has no entries. Being on Friends with zero friends switches; a
            // non-empty tab is kept.
            bool bSwitch = false;
            if (bForce)
            {
                bSwitch = true;
            }
            else
            {
                switch (m_eContactsCurrentTab)
                {
                    case ETabContacts.None:
                        bSwitch = true;
                        break;
                    case ETabContacts.Alliance:
                        bSwitch = m_ContactsViewAllianceInteractionData.Count == 0;
                        break;
                    case ETabContacts.Friends:
                        bSwitch = m_ContactsViewFriendsRelationData.Count == 0;
                        break;
                    case ETabContacts.Recent:
                        // Recent interactions are stored in an array, so emptiness is checked with
                        // Length, not Count.
                        bSwitch = m_ContactsViewRecentInteractionData.Length == 0;
                        break;
                    case ETabContacts.Ignored:
                        bSwitch = m_ContactsViewIgnoredRelationData.Count == 0;
                        break;
                }
            }

            if (bSwitch)
            {
                ContactsViewSwitchToDefaultTab();
            }
        }
    }
}
