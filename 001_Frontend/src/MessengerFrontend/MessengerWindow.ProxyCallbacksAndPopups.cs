/*
 * Drives the messenger's popups and panels by queuing proxy updates through
 * NuiManager.Instance.SendUpdate, where each callback receives a ProxyFactory and sets switch
 * indices, texts, margins or scroll state on named nodes. Contact and new-conversation handlers
 * read and change the shared selection list, current channel and view, and some take a boolean
 * result and act only when it is true. The context menu and the tooltip share one positioning
 * scheme: a size event stores the popup's screen rectangle, and the position methods use half of
 * it to offset the stored anchor relative to the viewport centre. Most instance methods first
 * check Frontend.Version.UseOldVersion and, when it is set, hand the whole call to the matching
 * _600_4_000 method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Frontend.Data;
using Magma.NUI;
using Magma.NUI.Proxy;
using SyraLin.Math;
using Messenger;
using Messenger.Shared;
using MessengerFrontend.Data;
using Localization = SyraLin.Localization.Localization;
using Magma.NUI.Events;
using Frontend.UI;
using Frontend.UI.Windows;

namespace MessengerFrontend
{
    public partial class MessengerWindow : IBtnBackBehaviour
    {
        #region fields

        private static string[] s_UsedUITemplates = new string[0];

        /// <summary>
        /// Sort weight for each channel type, read by GetChannelSortPriority; eight types are
        /// listed and five of them share the weight 10. The dictionary indexer throws
        /// KeyNotFoundException for any channel type that is not in this table, so every channel
        /// type that can reach the sort needs an entry.
        /// </summary>
        private static Dictionary<EChannelType, int> m_dChannelSortPriority = new Dictionary<EChannelType, int>()
        {
            { (EChannelType)3, 1 },
            { (EChannelType)5, 2 },
            { (EChannelType)4, 10 },
            { (EChannelType)6, 4 },
            { (EChannelType)1, 10 },
            { (EChannelType)2, 10 },
            { (EChannelType)0, 10 },
            { (EChannelType)200, 10 }
        };

        #endregion fields

        #region nui proxy

        private static void OpenBubbleWindow(ProxyFactory _factory)
        {
            // Clears any fixed width and enables horizontal growth, so the bubble window's width
            // is no longer pinned to a set value.
            WindowProxy wndMessengerBubbleWindow = _factory.Create<WindowProxy>("MessengerBubbleWindow@");

            wndMessengerBubbleWindow.DesiredWidth = null;
            wndMessengerBubbleWindow.GrowHorizontal = true;
        }

        private static bool IsCombatReportChannel(IChannel c)
        {
            return c.ChannelType == EChannelType.CombatReportChannel;
        }

        private static void SendSlideButtonSizeChanged()
        {
            // Queues SendSlideButtonWindowSizeChangedEvent as a proxy update instead of touching
            // the proxy directly, because proxies are only created inside a SendUpdate callback
            // with its factory.
            NuiManager.Instance.SendUpdate(SendSlideButtonWindowSizeChangedEvent);
        }

        private static void SendSlideButtonSizeChangedOnPropertyChanged()
        {
            // Queues a size changed event on the same slide button window as
            // SendSlideButtonSizeChanged, through a second callback with the same body.
            NuiManager.Instance.SendUpdate(OnPropertyChangedSlideButtonWindow);
        }

        private static void SendSlideButtonWindowSizeChangedEvent(ProxyFactory _factory)
        {
            WindowProxy wndMessengerSlideButtonWindow = _factory.Create<WindowProxy>("MessengerSlideButtonWindow@wndMessengerButtonRestriction");
            wndMessengerSlideButtonWindow.SendSizeChangedEvent();
        }

        private static void OnPropertyChangedSlideButtonWindow(ProxyFactory factory)
        {
            WindowProxy wndMessengerSlideButtonWindow = factory.Create<WindowProxy>("MessengerSlideButtonWindow@wndMessengerButtonRestriction");
            wndMessengerSlideButtonWindow.SendSizeChangedEvent();
        }

        private static string GetOtherPlayerName(PlayerRelationData el)
        {
            return el.OtherPlayerName;
        }

        private static void ShowReceivedBubble(ProxyFactory _factory)
        {
            AnimationProxy aniBubble = _factory.Create<AnimationProxy>("MessengerBubbleWindow.aniBubble@");

            // Starts from no track and moves to the Custom1Begin track, so the bubble animation
            // starts at the beginning of that custom track.
            aniBubble.CurrentState = new AnimationProxy.State()
            {
                StartTrack = EAnimationTrack.None,
                NextTrack = EAnimationTrack.Custom1Begin
            };
        }

        private bool IsForbiddenChannelNameChar(char c)
        {
            // A character counts as forbidden only when ChannelNameCharIsAllowed rejects it and it
            // is not whitespace, so spaces and other whitespace are never reported here, even if
            // the allow check rejects them.
            return !ChannelNameCharIsAllowed(c) && !char.IsWhiteSpace(c);
        }

        private static bool IsAllianceChannel(IChannel c)
        {
            return c.ChannelType == EChannelType.AllianceChannel;
        }

        private static string GetParticipantName(Participant p)
        {
            return p.PlayerName;
        }

        private static bool IsAllianceChannelEntry(IChannel m)
        {
            return m.ChannelType == EChannelType.AllianceChannel;
        }

        private static void ShowConnectionLostNoAppointmentForAllianceChannel(ProxyFactory _factory)
        {
            // Shows loading group page 1 and connection-lost page 0; ShowConnectionLostWindow sets
            // the opposite pair, 0 and 1.
            SwitchProxy swtLoadingGroup = _factory.Create<SwitchProxy>("MessengerWindow.ConnectionLoading.swtLoadingGroup@");
            swtLoadingGroup.CurrentIndex = 1;

            SwitchProxy swtConnectionLostVisible = _factory.Create<SwitchProxy>("MessengerWindow@swtConnectionLostVisible");
            swtConnectionLostVisible.CurrentIndex = 0;
        }

        private static void ShowConnectionLostAllianceInvitationChannelNotAvailablePage(ProxyFactory _factory)
        {
            SwitchProxy swtLoadingGroup = _factory.Create<SwitchProxy>("MessengerWindow.ConnectionLoading.swtLoadingGroup@");
            swtLoadingGroup.CurrentIndex = 1;

            SwitchProxy swtConnectionLostVisible = _factory.Create<SwitchProxy>("MessengerWindow@swtConnectionLostVisible");
            swtConnectionLostVisible.CurrentIndex = 0;
        }

        private static void ShowConnectionLostAllianceChannel(ProxyFactory _factory)
        {
            SwitchProxy swtLoadingGroup = _factory.Create<SwitchProxy>("MessengerWindow.ConnectionLoading.swtLoadingGroup@");
            swtLoadingGroup.CurrentIndex = 1;

            SwitchProxy swtConnectionLostVisible = _factory.Create<SwitchProxy>("MessengerWindow@swtConnectionLostVisible");
            swtConnectionLostVisible.CurrentIndex = 0;
        }

        /// <summary>
        /// Puts the loading group on page 0 and makes the connection-lost switch show page 1, the
        /// reverse of the three alliance-related connection methods above.
        /// </summary>
        private static void ShowConnectionLostWindow(ProxyFactory _factory)
        {
            SwitchProxy swtLoadingGroup = _factory.Create<SwitchProxy>("MessengerWindow.ConnectionLoading.swtLoadingGroup@");
            swtLoadingGroup.CurrentIndex = 0;

            SwitchProxy swtConnectionLostVisible = _factory.Create<SwitchProxy>("MessengerWindow@swtConnectionLostVisible");
            swtConnectionLostVisible.CurrentIndex = 1;
        }

        private static void ScrollDownMessageVirtualListBox(ProxyFactory _factory)
        {
            ScrollGroupProxy scrMessages = _factory.Create<ScrollGroupProxy>("MessengerWindow.grpChannel.scrMessages@");
            scrMessages.ScrollToEnd();
        }

        private static void RevertLeanOnNewConversation(ProxyFactory _factory)
        {
            WindowProxy wndMessengerWindow = _factory.Create<WindowProxy>("MessengerWindow@");

            // Resets both vertical margins to zero pixels, so the window takes no vertical offset.
            wndMessengerWindow.MarginTop = new Measure() { Unit = Unit.Pixel, Count = 0 };
            wndMessengerWindow.MarginBottom = new Measure() { Unit = Unit.Pixel, Count = 0 };
        }

        private static void TextboxStopEdit(ProxyFactory _factory)
        {
            TextBoxProxy txtMessage = _factory.Create<TextBoxProxy>("MessengerWindow.grpChannel.txtMessage@");

            txtMessage.StopEdit();
        }

        private void ContactJoinAlliance(bool _result)
        {
            // Only a true result acts: the window slides out first, then the current channel is
            // removed with RemoveFakeChannel and the channel list is shown; on false nothing
            // changes.
            if (_result)
            {
                SlideOutMessengerWindow();
                RemoveFakeChannel(CurrentChannel);
                SwitchToView(EView.ChannelList);
            }
        }

        private void ContactLeave(bool _result)
        {
            // Does the same as ContactJoinAlliance without sliding the window out.
            if (_result)
            {
                RemoveFakeChannel(CurrentChannel);
                SwitchToView(EView.ChannelList);
            }
        }

        private static void MergeLeanOnNewConversation(ProxyFactory _factory)
        {
            ScrollGroupProxy scrMessages = _factory.Create<ScrollGroupProxy>("MessengerWindow.grpChannel.scrMessages@");

            scrMessages.ReverseHome = true;
        }

        private static void RevertMergeLeanOnNewConversation(ProxyFactory _factory)
        {
            ScrollGroupProxy scrMessages = _factory.Create<ScrollGroupProxy>("MessengerWindow.grpChannel.scrMessages@");

            scrMessages.ReverseHome = false;

            // With an offset of 0, MarginTop and MarginBottom both end up as zero pixels;
            // MarginBottom always takes the negated offset, so the two margins mirror each other.
            float offset = 0f;
            WindowProxy wndMessengerWindow = _factory.Create<WindowProxy>("MessengerWindow@");

            wndMessengerWindow.MarginTop = new Measure() { Unit = Unit.Pixel, Count = offset };
            wndMessengerWindow.MarginBottom = new Measure() { Unit = Unit.Pixel, Count = -offset };
        }

        private static void ScrollToStartMessageVirtualListBox(ProxyFactory _factory)
        {
            ScrollGroupProxy scrMessages = _factory.Create<ScrollGroupProxy>("MessengerWindow.grpChannel.scrMessages@");

            scrMessages.ScrollToEnd();
        }

        private static void TextboxStartEdit(ProxyFactory _factory)
        {
            TextBoxProxy txtMessage = _factory.Create<TextBoxProxy>("MessengerWindow.grpChannel.txtMessage@");

            txtMessage.StartEdit();
        }

        private static int GetChannelSortPriority(IChannel x)
        {
            // Looks up the weight for the channel's type, for example a channel of type
            // (EChannelType)6 returns 4; a type missing from m_dChannelSortPriority throws.
            return m_dChannelSortPriority[x.ChannelType];
        }

        private static DateTime GetChannelSortTime(IChannel x)
        {
            // Channels without any message fall back to their creation date, so an empty channel
            // sorts by when it was created, not by its last message time.
            return x.LastMessage != null ? x.LastMessage.SendTime : x.CreationDate;
        }

        private static bool IsFakeOrSystemChannel(IChannel c)
        {
            // True for any channel with a negative Id, whatever its type, and for invitation,
            // combat report and story channels whatever their Id.
            return c.Id < 0
                || c.ChannelType == EChannelType.AllianceInvitationChannel
                || c.ChannelType == EChannelType.CombatReportChannel
                || c.ChannelType == EChannelType.Story;
        }

        private void UpdateContactsViewFriendsVirtualListBox(ProxyFactory _factory)
        {
            // When the flag is set, the _600_4_000 variant handles the whole update and the code
            // below does not run.
            if (Frontend.Version.UseOldVersion)
            {
                UpdateContactsViewFriendsVirtualListBox_600_4_000(_factory);
                return;
            }
            VirtualListBoxProxy _vlbFriends = _factory.Create<VirtualListBoxProxy>("MessengerWindow.grpContacts.vlbFriends@");
            // Sets the item count to match m_ContactsViewFriendsRelationData before filling rows,
            // so the list box creates one row per relation entry.
            _vlbFriends.ItemCount = m_ContactsViewFriendsRelationData.Count;

            LabelProxy lblPlayerName = _vlbFriends.GetDefaultItem<LabelProxy>("lblPlayerName");
            // Resets the default item template, empty name and both switches on index 0, so rows
            // start from a known state before real data is written.
            lblPlayerName.Text = "";

            SwitchProxy _swtIcon = _vlbFriends.GetDefaultItem<SwitchProxy>("swtIcon");
            _swtIcon.CurrentIndex = 0;

            _swtIcon = _vlbFriends.GetDefaultItem<SwitchProxy>("swtTime");
            _swtIcon.CurrentIndex = 0;

            // Fills player info for every row, from index 0 up to the full count of friend
            // relations.
            ContactsViewSetPlayerInfoFriends(_vlbFriends, 0, m_ContactsViewFriendsRelationData.Count);
            _swtIcon = _factory.Create<SwitchProxy>("MessengerWindow.grpContacts@swtFriends");

            // Index 1 when at least one friend exists, index 0 when the list is empty.
            _swtIcon.CurrentIndex = m_ContactsViewFriendsRelationData.Count > 0 ? 1 : 0;
        }

        private void UpdateContactsViewIgnoredVirtualListBox(ProxyFactory _factory)
        {
            if (Frontend.Version.UseOldVersion)
            {
                UpdateContactsViewIgnoredVirtualListBox_600_4_000(_factory);
                return;
            }
            VirtualListBoxProxy _vlbIgnored = _factory.Create<VirtualListBoxProxy>("MessengerWindow.grpContacts.vlbIgnored@");
            _vlbIgnored.ItemCount = m_ContactsViewIgnoredRelationData.Count;

            LabelProxy lblPlayerName = _vlbIgnored.GetDefaultItem<LabelProxy>("lblPlayerName");
            lblPlayerName.Text = "";

            SwitchProxy _swtIcon = _vlbIgnored.GetDefaultItem<SwitchProxy>("swtIcon");
            _swtIcon.CurrentIndex = 0;

            _swtIcon = _vlbIgnored.GetDefaultItem<SwitchProxy>("swtTime");
            _swtIcon.CurrentIndex = 0;

            ContactsViewSetPlayerInfoIgnored(_vlbIgnored, 0, m_ContactsViewIgnoredRelationData.Count);

            _swtIcon = _factory.Create<SwitchProxy>("MessengerWindow.grpContacts@swtIgnored");
            // The swtIgnored switch goes to 1 when there are ignored players, while
            // swtIgnoredTabVisible goes the other way: 0 when the list has entries, 1 when it is
            // empty.
            _swtIcon.CurrentIndex = m_ContactsViewIgnoredRelationData.Count > 0 ? 1 : 0;

            _swtIcon = _factory.Create<SwitchProxy>("MessengerWindow.grpContacts.swtIgnoredTabVisible@");
            _swtIcon.CurrentIndex = m_ContactsViewIgnoredRelationData.Count > 0 ? 0 : 1;
        }

        private static DateTime GetInteractionTime(InteractionData d)
        {
            return d.InteractionTime;
        }

        private static bool MatchesAllianceChannel(IChannel c)
        {
            return c.ChannelType == EChannelType.AllianceChannel;
        }

        private static bool FindAllianceChannel(IChannel c)
        {
            return c.ChannelType == EChannelType.AllianceChannel;
        }

        private static void ShowNewConversationTitle(ProxyFactory _factory)
        {
            LabelProxy lblTitle = _factory.Create<LabelProxy>("MessengerWindow.grpNewConversation@lblTitle");
            // Sets the translated title, shows participants list page 0 and scrolls the
            // participant scroll group to its end.
            lblTitle.Text = Localization.Translate("Messenger_NewConversation");

            SwitchProxy swtParticipantsList = _factory.Create<SwitchProxy>("MessengerWindow.grpNewConversation.swtParticipantsList@");
            swtParticipantsList.CurrentIndex = 0;

            ScrollGroupProxy scrParticipants = _factory.Create<ScrollGroupProxy>("MessengerWindow.grpNewConversation.scrParticipants@");
            scrParticipants.ScrollToEnd();
        }

        private static void DisableBtnCreateConversation(ProxyFactory _factory)
        {
            ButtonProxy btnCreateConversation = _factory.Create<ButtonProxy>("MessengerWindow.grpNewConversation.btnCreateConversation@");
            btnCreateConversation.Enabled = false;
        }

        private void CreateNewConversation(bool _result)
        {
            // On a true result returns to m_eLastView and empties the selection; on false the view
            // and the selection stay as they are.
            if (_result)
            {
                SwitchToView(m_eLastView);
                m_NewConversationSelectedPlayer.Clear();
            }
        }

        private static long GetSelectedPlayerId(Tuple<long, string> e)
        {
            return e.Item1;
        }

        private void OpenCreatedChannel(long channelId)
        {
            // Clears the selection before the lookup, so it is emptied even when no channel with
            // channelId exists in m_Channels.
            m_NewConversationSelectedPlayer.Clear();
            // Takes the first channel with a matching Id; if none matches, the current channel and
            // view stay unchanged.
            IChannel selectedChannel = m_Channels.FirstOrDefault(c => c.Id == channelId);
            if (null != selectedChannel)
            {
                CurrentChannel = selectedChannel;
                SwitchToView(EView.Channel);
            }
        }

        private void FriendClicked(long channelId)
        {
            if (Frontend.Version.UseOldVersion)
            {
                FriendClicked_600_4_000(channelId);
                return;
            }
            IChannel fakeChannel = m_Channels.FirstOrDefault(c => c.Id == channelId);

            // The selection list is emptied on every call, whether or not the channel is found.
            if (m_NewConversationSelectedPlayer.Count > 0)
            {
                m_NewConversationSelectedPlayer.Clear();
            }

            if (fakeChannel != null)
            {
                // Leaves the channel only when it has exactly one participant and that participant
                // is the own player; the switch to the channel list runs in LeaveChannel's
                // completion callback.
                if (fakeChannel.Participants.Count == 1 && fakeChannel.Participants[0].PlayerId == OwnPlayerId)
                {
                    m_MessengerManager.LeaveChannel(fakeChannel.Id,()=>
                    {
                        SwitchToView(EView.ChannelList);
                    });
                }
            }
        }

        private static string GetSelectedPlayerName(Tuple<long, string> e)
        {
            return e.Item2;
        }

        private void CheckBoxSelectionStateAndSetPlayerNames(ProxyFactory _factory)
        {
            if (Frontend.Version.UseOldVersion)
            {
                CheckBoxSelectionStateAndSetPlayerNames_600_4_000(_factory);
                return;
            }
            VirtualListBoxProxy _vlbFriends = _factory.Create<VirtualListBoxProxy>("MessengerWindow.grpNewConversation.vlbFriends@");
            _vlbFriends.ItemCount = m_NewConversationFriendsRelationData.Count;

            LabelProxy lblPlayerName = _vlbFriends.GetDefaultItem<LabelProxy>("lblPlayerName");
            lblPlayerName.Text = "";

            SwitchProxy _swtSelection = _vlbFriends.GetDefaultItem<SwitchProxy>("swtSelection");
            // The default row's selection switch starts on index 1, unlike the contacts lists
            // whose default switches start on 0.
            _swtSelection.CurrentIndex = 1;

            // Fills every friend row, then sets the friends switch to 1 when the friend list has
            // entries and to 0 when it is empty.
            NewConversationSetPlayerInfoFriends(_vlbFriends, 0, m_NewConversationFriendsRelationData.Count);
            _swtSelection = _factory.Create<SwitchProxy>("MessengerWindow.grpNewConversation@swtFriends");
            _swtSelection.CurrentIndex = m_NewConversationFriendsRelationData.Count > 0 ? 1 : 0;
        }

        private static DateTime GetInteractionTimeForSort(InteractionData d)
        {
            return d.InteractionTime;
        }

        private static void ShowUpButton(ProxyFactory _factory)
        {
            // Configures the channel name text box's keyboard: a Send action button with a
            // translated label, the default keyboard, and input limited to
            // MessengerConfig.ChannelMaxNameLength characters.
            TextBoxProxy txtText = _factory.Create<TextBoxProxy>("MessengerWindow.grpOptions.txtChannelName.txtText@");
            txtText.ActionButtonType = KeyboardActionButtonType.Send;
            txtText.ActionButtonText = Localization.Translate("Messenger_KeyboardSendButton");
            txtText.KeyboardType = KeyboardType.Default;
            txtText.MaxTextLength = MessengerConfig.ChannelMaxNameLength;
        }

        private static void HideDownButton(ProxyFactory _factory)
        {
            SwitchProxy swtButton = _factory.Create<SwitchProxy>("MessengerWindow.grpOptions.txtChannelName.swtButton@");
            swtButton.CurrentIndex = 0;
        }

        private void StartNewConversationFromFakeChannel(bool _result)
        {
            if (Frontend.Version.UseOldVersion)
            {
                StartNewConversationFromFakeChannel_600_4_000(_result);
                return;
            }
            if (_result)
            {
                // Turns on new-conversation mode and opens that view before the selection list is
                // rebuilt.
                m_bNewConversationMode = true;
                SwitchToView(EView.NewConversation);
                m_NewConversationSelectedPlayer.Clear();
                // Copies every participant except the own player into the selection, so a channel
                // with players 10 and 20 (own id 10) selects only player 20.
                foreach (var participant in CurrentChannel.Participants)
                {
                    if (participant.PlayerId != OwnPlayerId)
                        m_NewConversationSelectedPlayer.Add(new Tuple<long, string>(participant.PlayerId, participant.PlayerName));
                }
                UpdateSelection();
                // The channel is removed last, after its participants have been read from
                // CurrentChannel into the selection.
                RemoveFakeChannel(CurrentChannel);
            }
        }

        private static void HideChannelNameButton(ProxyFactory _factory)
        {
            SwitchProxy swtButton = _factory.Create<SwitchProxy>("MessengerWindow.grpOptions.txtChannelName.swtButton@");
            swtButton.CurrentIndex = 0;
        }
        #endregion
        #region context menu
        #region methods

        private string GetItemText(EMessengerContextAction _action)
        {
            // Maps each listed action to a translated label; any other action, such as Cancel,
            // gets an empty string.
            switch (_action)
            {
                case EMessengerContextAction.AddFriend:
                    return Localization.Translate("MessengerAddToFriends");

                case EMessengerContextAction.RemoveFriend:
                    return Localization.Translate("MessengerRemoveFriend");

                case EMessengerContextAction.Ignore:
                    return Localization.Translate("MessengerIgnore");

                case EMessengerContextAction.Unignore:
                    return Localization.Translate("MessengerUnIgnore");

                case EMessengerContextAction.PlayerInfo:
                    return Localization.Translate("MessengerPlayerInfo");

                case EMessengerContextAction.Show:
                    return Localization.Translate("MessengerShowPlayerLocation");

                case EMessengerContextAction.Message:
                    return Localization.Translate("Send Message");

                default:
                    return "";
            }
        }

        private void HandleBtnBackButtonContextMenu()
        {
            // Closes the menu first, then reports Cancel with player id 0 and an empty name
            // through m_callback.
            MessengerContextMenuClose();
            m_callback(EMessengerContextAction.Cancel, 0, "");
        }

        private void OnContextMenuButtonClicked(EventProperties _eventProperties)
        {
            if (Frontend.Version.UseOldVersion)
            {
                OnContextMenuButtonClicked_600_4_000(_eventProperties);
                return;
            }
            // With no callback set, no action is reported, but the menu is still closed at the
            // end.
            if (m_callback != null)
            {
                if (_eventProperties.SourceName == "btnClose")
                {
                    m_callback(EMessengerContextAction.Cancel, 0, "");
                }
                else
                {
                    EMessengerContextAction index = EMessengerContextAction.Cancel;

                    // The button's Tag is first parsed as an action name; Enum.TryParse also
                    // accepts a numeric string, which maps to the enum value with that number.
                    if (Enum.TryParse(((ButtonEventData)_eventProperties.Data).Tag, out index) == true)
                    {
                        m_callback(index, m_sContextMenuPlayerId, m_sContextMenuPlayerName);
                    }
                    else
                    {
                        // Fallback when the Tag does not parse: the row index comes from the
                        // source path. For example "MessengerDropdown.lstItems.Item3.btnEntry"
                        // gives "Item3.btnEntry" after ".Item", the split picks "Item3", and
                        // Substring(4) skips "Item" to yield 3. If ".Item" is absent, IndexOf
                        // returns -1 and the whole path is searched.
                        string fullItemPath = _eventProperties.SourcePath.Substring(_eventProperties.SourcePath.IndexOf(".Item") + 1);

                        fullItemPath = fullItemPath.Split('.').FirstOrDefault(s => s.Contains("Item"));

                        if (fullItemPath != null)
                        {
                            int nIndex = Convert.ToInt32(fullItemPath.Substring(4));
                            // The row index selects from m_aActions, the same array and order
                            // OnContextMenuVisibleItemsChanged used to write the row labels.
                            m_callback(m_aActions[nIndex], m_sContextMenuPlayerId, m_sContextMenuPlayerName);
                        }
                    }
                }
            }

            // On the path below the version check, the menu closes after every click, whether or
            // not an action was reported.
            MessengerContextMenuClose();
        }

        private void OnContextMenuSizeChanged(EventProperties _eventProperties)
        {
            // Only size events from winContextPopup update the stored rectangle, but the position
            // is recomputed for every event.
            if (_eventProperties.SourceName == "winContextPopup")
            {
                var inputData = (WindowSizeEventData)_eventProperties.Data; ;
                // Turns the local bounding rectangle into screen coordinates with the
                // node-to-screen matrix, so the rectangle shares units with the anchor and the
                // viewport size.
                m_ContextMenuRect = Matrix3x2.TransformRect(inputData.NodeToScreenMatrix, inputData.BoundingRectLocal);
            }

            UpdateContextPosition();
        }

        private void OnContextMenuVisibleItemsChanged(EventProperties _eventProperties)
        {
            if (Frontend.Version.UseOldVersion)
            {
                OnContextMenuVisibleItemsChanged_600_4_000(_eventProperties);
                return;
            }
            NuiManager.Instance.SendUpdate((factory) =>
            {
                VirtualListBoxProxy lstItems = factory.Create<VirtualListBoxProxy>("MessengerDropdown@lstItems");
                int nIndex = 0;

                // Row nIndex gets the label for m_aActions[nIndex], so the row order follows the
                // action array.
                foreach (EMessengerContextAction messengerContextAction in m_aActions)
                {
                    LabelProxy lblEntry = lstItems.GetItem<LabelProxy>(nIndex, "lblEntry");
                    lblEntry.Text = GetItemText(messengerContextAction);
                    nIndex++;
                }
            });
        }

        private void UpdateContextPosition()
        {
            if (Frontend.Version.UseOldVersion)
            {
                UpdateContextPosition_600_4_000();
                return;
            }
            float fRelX = 0;
            float fRelY = 0;
            // Half the menu's width and height, the offsets that move the menu centre from the
            // anchor toward the requested side.
            float fWidth = m_ContextMenuRect.Width / 2;
            float fHeight = m_ContextMenuRect.Height / 2;
            switch (m_eContextPosition)
            {
                case EContextPosition.Top:
                    fRelY -= fHeight;
                    break;

                case EContextPosition.TopRight:
                    fRelX += fWidth;
                    fRelY -= fHeight;
                    break;

                case EContextPosition.Right:
                    fRelX += fWidth;
                    break;

                case EContextPosition.BottomRight:
                    fRelX += fWidth;
                    fRelY += fHeight;
                    break;

                case EContextPosition.Bottom:
                    fRelY += fHeight;
                    break;

                case EContextPosition.BottomLeft:
                    fRelX -= fWidth;
                    fRelY += fHeight;
                    break;

                case EContextPosition.Left:
                    fRelX -= fWidth;
                    break;

                case EContextPosition.TopLeft:
                    fRelX -= fWidth;
                    fRelY -= fHeight;
                    break;

                case EContextPosition.Center:
                    break;
            }

            // Check if we are inside the window
            m_fXContext = Math.Max(m_fXContext, fWidth * 1.1f); // Drift hard right
            // Clamps the anchor to at least 1.1 times the half size from the top and left edges;
            // for example a 200 pixel wide menu keeps X at 110 or more.
            m_fYContext = Math.Max(m_fYContext, fHeight * 1.1f); // Drift hard bottom
            m_fXContext = Math.Min(m_fXContext, m_fViewportWidth - fWidth * 1.1f); // Drift hard left
            // Clamps the anchor to at most the viewport size minus 1.1 times the half size; in a
            // 1000 pixel viewport the 200 pixel menu keeps X at 890 or less. The clamp writes back
            // into m_fXContext and m_fYContext, so the stored anchor itself moves.
            m_fYContext = Math.Min(m_fYContext, m_fViewportHeight - fHeight * 1.1f); // Drift hard top

            float fCenterX = m_fViewportWidth / 2;
            float fCenterY = m_fViewportHeight / 2;
            float fAlignedX = m_fXContext + fRelX - fCenterX;
            // Translation is measured from the viewport centre; for example anchor X 500, Right
            // position with half width 100 and viewport width 1000 gives 500 + 100 - 500 = 100.
            float fAlignedY = m_fYContext + fRelY - fCenterY;
            NuiManager.Instance.SendUpdate((factory) =>
            {
                WindowProxy winContextPos = factory.Create<WindowProxy>("MessengerDropdown@winContextPos");
                winContextPos.TranslationX = new Measure() { Unit = Unit.Pixel, Count = fAlignedX };
                winContextPos.TranslationY = new Measure() { Unit = Unit.Pixel, Count = fAlignedY };
            });
        }

        private void CheckContextInitialized()
        {
            if (s_bContextInitialized == true)
            {
                return;
            }

            // Sets the static flag on the first call; later calls return at once and do nothing
            // more.
            s_bContextInitialized = true;
        }

        #endregion methods
        #endregion
        #region tooltip
        #region fields

        private static bool s_bTooltipInitialized = false;

        #endregion fields

        #region methods

        /// <summary>
        /// Opens the tooltip and sets all its needed attributes.
        /// </summary>
        /// <param name="_fX">Horizontal center position</param>
        /// <param name="_fY">Vertical center position</param>
        /// <param name="_sTitle">Title</param>
        /// <param name="_content">Content</param>
        /// <param name="_ePosition">Defines, where the tooltip is positioned in relation to the position given with _fX and _fY</param>
        public void TooltipOpen(float _fX, float _fY, string _sTitle, object _content, ETooltipPosition _ePosition)
        {
            if (Frontend.Version.UseOldVersion)
            {
                TooltipOpen_600_4_000(_fX, _fY, _sTitle, _content, _ePosition);
                return;
            }
            // Stores the anchor and position first, so UpdateTooltipPosition and later size events
            // use this call's values.
            CheckTooltipInitialized();

            m_fXTooltip = _fX;
            m_fYTooltip = _fY;
            m_eTooltipPosition = _ePosition;
            NuiManager.Instance.SendUpdate((factory) =>
            {
                WindowProxy winToolTipPopup = factory.Create<WindowProxy>("MessengerToolTipPopup@");
                // Shows the tooltip window, then requests a size changed event so its new bounds
                // can be reported and stored.
                NuiManager.Instance.ShowWindow(m_NUIWindowTooltip, false);
                winToolTipPopup.SendSizeChangedEvent();

                SwitchProxy swtContent = factory.Create<SwitchProxy>("MessengerToolTipPopup.swtContent@");
                // Reads the switch node's current child directly from NuiManager, and the text
                // goes to a different label depending on whether that child is named "Text".
                Node currentItem = ((Switch)NuiManager.Instance.GetNodes("MessengerToolTipPopup.swtContent@")[0]).CurrentNode;

                if (currentItem.Name != "Text")
                {
                    // When the current content is not "Text", the nested text switch goes to index
                    // 1 and the title lands in lblTooltip; otherwise it lands in lblContent.
                    SwitchProxy swtText = factory.Create<SwitchProxy>("MessengerToolTipPopup.swtContent.swtText@");
                    swtText.CurrentIndex = 1;

                    LabelProxy lblTooltip = factory.Create<LabelProxy>("MessengerToolTipPopup.swtContent.swtText.lblTooltip@");
                    lblTooltip.Text = _sTitle;
                }
                else
                {
                    LabelProxy lblContent = factory.Create<LabelProxy>("MessengerToolTipPopup.swtContent.lblContent@");
                    lblContent.Text = _sTitle;
                }
            });

            // Runs with whatever m_TooltipRect was stored last; OnTooltipSizeChanged runs the
            // positioning again once it receives a winToolTipPopup size.
            UpdateTooltipPosition();
        }

        private void UpdateTooltipPosition()
        {
            if (Frontend.Version.UseOldVersion)
            {
                UpdateTooltipPosition_600_4_000();
                return;
            }
            float fRelX = 0;
            float fRelY = 0;
            // Same half-size offsets as the context menu, but the tooltip anchor is not clamped to
            // the viewport here, so it can be placed partly outside.
            float fWidth = m_TooltipRect.Width / 2;
            float fHeight = m_TooltipRect.Height / 2;
            switch (m_eTooltipPosition)
            {
                case ETooltipPosition.Top:
                    fRelY -= fHeight;
                    break;

                case ETooltipPosition.TopRight:
                    fRelX += fWidth;
                    fRelY -= fHeight;
                    break;

                case ETooltipPosition.Right:
                    fRelX += fWidth;
                    break;

                case ETooltipPosition.BottomRight:
                    fRelX += fWidth;
                    fRelY += fHeight;
                    break;

                case ETooltipPosition.Bottom:
                    fRelY += fHeight;
                    break;

                case ETooltipPosition.BottomLeft:
                    fRelX -= fWidth;
                    fRelY += fHeight;
                    break;

                case ETooltipPosition.Left:
                    fRelX -= fWidth;
                    break;

                case ETooltipPosition.TopLeft:
                    fRelX -= fWidth;
                    fRelY -= fHeight;
                    break;

                case ETooltipPosition.Center:
                    break;
            }

            float fCenterX = m_fViewportWidth / 2;
            float fCenterY = m_fViewportHeight / 2;
            float fAlignedX = m_fXTooltip + fRelX - fCenterX;
            // Centre-relative translation; for example anchor Y 300, Top position with half height
            // 40 and viewport height 800 gives 300 - 40 - 400 = -140.
            float fAlignedY = m_fYTooltip + fRelY - fCenterY;
            NuiManager.Instance.SendUpdate((factory) =>
            {
                WindowProxy scrToolTipPopupPadding = factory.Create<WindowProxy>("MessengerToolTipPopup@scrToolTipPopupPadding");
                scrToolTipPopupPadding.TranslationX = new Measure() { Unit = Unit.Pixel, Count = fAlignedX };
                scrToolTipPopupPadding.TranslationY = new Measure() { Unit = Unit.Pixel, Count = fAlignedY };
            });
        }

        private void OnTooltipSizeChanged(EventProperties _eventProperties)
        {
            if (_eventProperties.SourceName == "winToolTipPopup")
            {
                var inputData = (WindowSizeEventData)_eventProperties.Data; ;
                // Stores the tooltip's screen rectangle, the source of the half sizes in
                // UpdateTooltipPosition; size events from other sources leave it unchanged but
                // still reposition.
                m_TooltipRect = Matrix3x2.TransformRect(inputData.NodeToScreenMatrix, inputData.BoundingRectLocal);
            }

            UpdateTooltipPosition();
        }

        private void CheckTooltipInitialized()
        {
            if (s_bTooltipInitialized == true)
            {
                return;
            }

            // Sets the static flag once; later calls return early and change nothing more.
            s_bTooltipInitialized = true;
        }

        #endregion methods
        #endregion
    }
}
