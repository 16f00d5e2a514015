/*
 * Fills the three player lists of the new-conversation view (recent, alliance, friends) and the
 * channel options panel of the messenger window, and opens and closes the messenger context menu.
 * Every UI change is pushed through NuiManager.Instance.SendUpdate, using proxies addressed by
 * path strings. Most methods first hand off to an old-version counterpart when
 * Frontend.Version.UseOldVersion is set. The methods share state: the selection list
 * m_NewConversationSelectedPlayer, the mode flag m_bNewConversationMode, the recipient list
 * m_OptionsViewRecipients and the two channel name properties. Each list row stores its index in
 * its button Tag, and the click handlers parse that index back to find the row's entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Messenger.Shared;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SyraLin.Localization;
using MessengerFrontend.Data;
using Messenger;
using Frontend.Helper;
using Frontend.UI.Windows;

namespace MessengerFrontend
{
    public partial class MessengerWindow : IBtnBackBehaviour
    {
        #region Updates

        //==================================
        // NewConversationView
        //==================================
        private void NewConversationViewCreateLists()
        {
            #region OldVersion
            // Builds the recent, alliance and friends lists. The old-version path only calls
            // SetNewConversationMode and skips all list building below.
            if (Frontend.Version.UseOldVersion)
            {
                SetNewConversationMode();
                return;
            }
            #endregion
            
            // clear all player lists
            if(m_eCurrentView != EView.NewConversation || m_NewConversationSelectedPlayer.Count <= 0)
            {
                // An existing selection is kept only while this view is already the current one
                // and the selection holds at least one player. Any other entry into the view
                // starts with an empty selection.
                m_NewConversationSelectedPlayer.Clear();
            }
            
			// The recent list arrives asynchronously through this callback, so its UI update is
			// sent from inside the callback. The alliance and friends updates below are built
			// right away and can be sent before the recent list is filled.
			m_MessengerManager.GetRecentInteractions((interactionData) =>
            {
                // A null result is turned into an empty array, so the Length reads below never
                // fail and an empty recent tab shows zero items.
                m_NewConversationRecentInteractionData = interactionData ?? new InteractionData[0];
                // Newest interaction first. For example, interactions at times 300, 100 and 200
                // end up in the order 300, 200, 100, and the row index i used by
                // NewConversationSetPlayerInfoRecent follows this sorted order.
                m_NewConversationRecentInteractionData = m_NewConversationRecentInteractionData.OrderByDescending(data => data.InteractionTime).ToArray();
                NuiManager.Instance.SendUpdate((_factory) =>
                {
                    //Recent tab
                    VirtualListBoxProxy _vlbRecent = _factory.Create<VirtualListBoxProxy>("MessengerWindow.grpNewConversation.vlbRecent@");

                    // The virtual list gets one item per interaction. Every row index from 0 up to
                    // this count is then filled by the call below.
                    _vlbRecent.ItemCount = m_NewConversationRecentInteractionData.Length;

                    // the lbl_PlayerName of the vlb_recent
                    var _lblRecentPlayerName = _vlbRecent.GetDefaultItem<LabelProxy>("lblPlayerName");
                    // The default item is the template for rows that are not filled explicitly.
                    // Its name is blanked and its selection switch set to 1, the same value a
                    // filled row gets when the player is not selected.
                    _lblRecentPlayerName.Text = "";

                    var _swtRecentSelection = _vlbRecent.GetDefaultItem<SwitchProxy>("swtSelection");
                    _swtRecentSelection.CurrentIndex = 1;
                    // Fills every row at once, from 0 to Length. Later scrolling does not need to
                    // refill these rows for the recent tab.
                    NewConversationSetPlayerInfoRecent(_vlbRecent, 0, m_NewConversationRecentInteractionData.Length);

                    _swtRecentSelection = _factory.Create<SwitchProxy>("MessengerWindow.grpNewConversation@swtRecent");
                    // The tab switch shows state 1 when the list has entries and 0 when it is
                    // empty. The alliance and friends tabs use the same rule.
                    _swtRecentSelection.CurrentIndex = m_NewConversationRecentInteractionData.Length > 0 ? 1 : 0 ;
                });
            });

            //Alliance tab
            m_NewConversationAllianceInteractionData = GetAllianceMembers();
            // The alliance data is read synchronously through GetAllianceMembers before the update
            // is sent. The count used inside the update is the Count of that list.
            NuiManager.Instance.SendUpdate((_factory) =>
            {
                VirtualListBoxProxy _vlbAlliance = _factory.Create<VirtualListBoxProxy>("MessengerWindow.grpNewConversation.vlbAlliance@");

                // As with the recent tab, the item count must match the data list, because the
                // fill call below indexes it from 0 to Count.
                _vlbAlliance.ItemCount = m_NewConversationAllianceInteractionData.Count;

                // the lbl_PlayerName of the vlb_Alliance
                var _lblAlliancePlayerName = _vlbAlliance.GetDefaultItem<LabelProxy>("lblPlayerName");
                // The template row is cleared the same way as for the recent tab: empty name and
                // selection state 1.
                _lblAlliancePlayerName.Text = "";

                var _swtAllianceSelection = _vlbAlliance.GetDefaultItem<SwitchProxy>("swtSelection");
                _swtAllianceSelection.CurrentIndex = 1;
                // All alliance rows are written in this one update, with each row's Tag set to its
                // index in m_NewConversationAllianceInteractionData.
                NewConversationSetPlayerInfoAlliance(_vlbAlliance, 0, m_NewConversationAllianceInteractionData.Count);

                _swtAllianceSelection = _factory.Create<SwitchProxy>("MessengerWindow.grpNewConversation@swtAlliance");
                // The tab switch is 1 only when at least one alliance member is listed.
                _swtAllianceSelection.CurrentIndex = m_NewConversationAllianceInteractionData.Count > 0 ? 1 : 0;
            });            

            //Friends tab
            m_NewConversationFriendsRelationData = GetPlayersWithRelation(EPlayerRelationType.Friend);
            // Friends are the players whose relation type is EPlayerRelationType.Friend. They are
            // read synchronously, just like the alliance list.
            NuiManager.Instance.SendUpdate((_factory) =>
            {
                VirtualListBoxProxy _vlbFriends = _factory.Create<VirtualListBoxProxy>("MessengerWindow.grpNewConversation.vlbFriends@");
                // One list item per friend relation. Row i is later matched to
                // m_NewConversationFriendsRelationData[i].
                _vlbFriends.ItemCount = m_NewConversationFriendsRelationData.Count;

                // the lbl_PlayerName of the vlb_Friends
                var _lblFriendsPlayerName = _vlbFriends.GetDefaultItem<LabelProxy>("lblPlayerName");
                // The default item gets a blank name and unselected state 1, matching the other
                // two tabs.
                _lblFriendsPlayerName.Text = "";

                var _swtFriendsSelection = _vlbFriends.GetDefaultItem<SwitchProxy>("swtSelection");
                _swtFriendsSelection.CurrentIndex = 1;
                // Fills every friend row from 0 to Count in one pass.
                NewConversationSetPlayerInfoFriends(_vlbFriends, 0, m_NewConversationFriendsRelationData.Count);

                _swtFriendsSelection = _factory.Create<SwitchProxy>("MessengerWindow.grpNewConversation@swtFriends");
                // The friends tab switch is 1 when the list is non-empty, otherwise 0.
                _swtFriendsSelection.CurrentIndex = m_NewConversationFriendsRelationData.Count > 0 ? 1 : 0;
            });           
        }

        /// <summary>
        /// Writes rows _iStartIndex up to but not including _iEndIndex of the friends list. The
        /// caller must keep both bounds within m_NewConversationFriendsRelationData.
        /// </summary>
        private void NewConversationSetPlayerInfoFriends(VirtualListBoxProxy _vlb, int _iStartIndex, int _iEndIndex)
        {
            #region OldVersion
            if (Frontend.Version.UseOldVersion)
            {
                // The old-version fill replaces this loop completely.
                NewConversationSetPlayerInfoFriendsOld(_vlb, _iStartIndex, _iEndIndex);
                return;
            }
            #endregion
            // The selection switch has three states: 0 means the player is in
            // m_NewConversationSelectedPlayer, 1 means not selected, and 2 means already in the
            // channel while participants are being added.
            for (int i = _iStartIndex; i < _iEndIndex; ++i)
            {
                var _btnPlayer = _vlb.GetItem<ButtonProxy>(i, $"MessengerPlayerInfo");
                // The Tag stores the row index as text, so a click handler can map the pressed row
                // back to its entry in the friends list.
                _btnPlayer.Tag = i.ToString();
                var _lblName = _vlb.GetItem<LabelProxy>(i, $"lblPlayerName");
                // The row label shows the other player's name from the relation.
                _lblName.Text = m_NewConversationFriendsRelationData[i].OtherPlayerName;
                    

                SwitchProxy _swtSelection = _vlb.GetItem<SwitchProxy>(i, $"swtSelection");

                // New Group Creation
                if (!m_bNewConversationMode)
                {
                    // When m_bNewConversationMode is false, players are being added to
                    // CurrentChannel, so its current participants are marked with state 2 and
                    // their selection check is skipped. Unlike the recent list, CurrentChannel is
                    // not null-checked here.
                    if (CurrentChannel.Participants.Any(_participant => _participant.PlayerId == m_NewConversationFriendsRelationData[i].OtherPlayerId))
                    {
                        _swtSelection.CurrentIndex = 2;
                        continue;
                    }
                }

                // Matching uses the player id in Item1 of each selected tuple. For example, a
                // selected player with id 42 turns the switch of the row whose OtherPlayerId is 42
                // to 0.
                _swtSelection.CurrentIndex = m_NewConversationSelectedPlayer.Any(_player => _player.Item1 == m_NewConversationFriendsRelationData[i].OtherPlayerId) ? 0 : 1;
            }
        }

        /// <summary>
        /// Does the same as the friends fill, but for rows of
        /// m_NewConversationAllianceInteractionData, using its PlayerName and PlayerId fields.
        /// </summary>
        private void NewConversationSetPlayerInfoAlliance(VirtualListBoxProxy _vlb, int _iStartIndex, int _iEndIndex)
        {
            #region OldVersion
            if (Frontend.Version.UseOldVersion)
            {
                // In the old version the rows are filled by
                // NewConversationSetPlayerInfoAllianceOld instead.
                NewConversationSetPlayerInfoAllianceOld(_vlb, _iStartIndex, _iEndIndex);
                return;
            }
            #endregion

            // Uses the same three switch states as the friends list: 0 selected, 1 not selected, 2
            // already in the channel.
            for (int i = _iStartIndex; i < _iEndIndex; ++i)
            {
                var _btnPlayer = _vlb.GetItem<ButtonProxy>(i, $"MessengerPlayerInfo");
                // The row index becomes the button Tag, so a click on the row can find its
                // alliance entry.
                _btnPlayer.Tag = i.ToString();
                var _lblName = _vlb.GetItem<LabelProxy>(i, $"lblPlayerName");
                // Alliance entries carry PlayerName and PlayerId rather than the OtherPlayer
                // fields used by the recent and friends data.
                _lblName.Text = m_NewConversationAllianceInteractionData[i].PlayerName;                    

                SwitchProxy _swtSelection = _vlb.GetItem<SwitchProxy>(i, $"swtSelection");

                // New Group Creation
                if (!m_bNewConversationMode)
                {
                    // Outside new-conversation mode, alliance members who already take part in
                    // CurrentChannel get state 2 and skip the selection check.
                    if (CurrentChannel.Participants.Any(_participant => _participant.PlayerId == m_NewConversationAllianceInteractionData[i].PlayerId))
                    {
                        _swtSelection.CurrentIndex = 2;
                        continue;
                    }
                }

                // A member whose PlayerId appears as Item1 of a selected tuple gets state 0, any
                // other member gets 1.
                _swtSelection.CurrentIndex = m_NewConversationSelectedPlayer.Any(_player => _player.Item1 == m_NewConversationAllianceInteractionData[i].PlayerId) ? 0 : 1;
            }
        }

        /// <summary>
        /// Fills recent-interaction rows from _iStartIndex up to _iEndIndex, exclusive. The index
        /// refers to the array after its descending sort by InteractionTime.
        /// </summary>
        private void NewConversationSetPlayerInfoRecent(VirtualListBoxProxy _vlb, int _iStartIndex, int _iEndIndex)
        {
            #region OldVersion
            if (Frontend.Version.UseOldVersion)
            {
                // The old-version fill handles the recent rows instead of this loop.
                NewConversationSetPlayerInfoRecentOld(_vlb, _iStartIndex, _iEndIndex);
                return;
            }
            #endregion

            // Uses the same switch states as the other lists: 0 selected, 1 not selected, 2
            // already a participant.
            for (int i = _iStartIndex; i < _iEndIndex; ++i)
            {
                var _btnPlayer = _vlb.GetItem<ButtonProxy>(i, $"MessengerPlayerInfo");
                // The Tag holds the index into the sorted recent array.
                _btnPlayer.Tag = i.ToString();
                var _lblName = _vlb.GetItem<LabelProxy>(i, $"lblPlayerName");
                // The row label shows the other player of the interaction.
                _lblName.Text = m_NewConversationRecentInteractionData[i].OtherPlayerName;
                    
                    
                SwitchProxy _swtSelection = _vlb.GetItem<SwitchProxy>(i, $"swtSelection");

                // New Group Creation
                if (!m_bNewConversationMode && CurrentChannel != null )
                {
                    // Only this list also checks CurrentChannel for null, so with no current
                    // channel the participant check is skipped and the row falls through to the
                    // selection check.
                    if (CurrentChannel.Participants.Any(_participant => _participant.PlayerId == m_NewConversationRecentInteractionData[i].OtherPlayerId))
                    {
                        _swtSelection.CurrentIndex = 2;
                        continue;
                    }
                }

                // The row is marked 0 when OtherPlayerId matches the Item1 of any selected player,
                // otherwise 1.
                _swtSelection.CurrentIndex = m_NewConversationSelectedPlayer.Any(_player => _player.Item1 == m_NewConversationRecentInteractionData[i].OtherPlayerId) ? 0 : 1;
            }
        }

        /// <summary>
        /// Fills rows _iStartIndex up to _iEndIndex, exclusive, of the selected-player list. Both
        /// buttons of a row carry the same index, so a click on either one finds the same entry of
        /// m_NewConversationSelectedPlayer.
        /// </summary>
        private void NewConversationSetParticipants(VirtualListBoxProxy _vlb, int _iStartIndex, int _iEndIndex)
        {
            for (int i = _iStartIndex; i < _iEndIndex; ++i)
            {
                var _btn_Player = _vlb.GetItem<ButtonProxy>(i, $"btnParticipant");
                _btn_Player.Tag = i.ToString();
                _btn_Player = _vlb.GetItem<ButtonProxy>(i, $"btnRemoveParticipant");
                // The second lookup reuses the variable for the remove button. Both Tags end up as
                // the same index text.
                _btn_Player.Tag = i.ToString();
                
                var lblName = _vlb.GetItem<LabelProxy>(i, $"lblParticipantName");
                // Item2 of the selected tuple is the display name, and Item1 is the player id.
                lblName.Text = m_NewConversationSelectedPlayer[i].Item2;
            }
        }

        //==================================
        // OptionsView
        //==================================

        private void OptionsViewActivate()
        {
            #region OldVersion
            // Opening the options view first resets the name switch to its state 0, then fills the
            // whole panel through OptionsViewUpdate.
            if (Frontend.Version.UseOldVersion)
            {
                OptionsViewActivateOld();
                return;
            }
            #endregion
            
            NuiManager.Instance.SendUpdate((_factory) =>
            {
                // name / input field behavior
                var _swtChannelName = _factory.Create<SwitchProxy>("MessengerWindow.grpOptions.swtChannelName@");
                // State 0 is the starting state of the name area each time the panel opens.
                // OptionsViewUpdate then sets the final state from the channel type.
                _swtChannelName.CurrentIndex = 0;
            });

            // Called after the reset above, so the channel-type-specific state written by
            // OptionsViewUpdate takes effect over it.
            OptionsViewUpdate();
        }
		
        /// <summary>
        /// Nothing needs to be undone when the options view is left.
        /// </summary>
        private void OptionsViewDeactivate()
        {
        }

        /// <summary>
        /// Fills every control of the options panel from CurrentChannel and NotificationsEnabled.
        /// CurrentChannel must not be null here, since its Name is read before any check.
        /// </summary>
        private void OptionsViewUpdate()
        {
            #region OldVersion
            if (Frontend.Version.UseOldVersion)
            {
                OptionsViewUpdateOld();
                return;
            }
            #endregion
            // The setter runs the name through the profanity filter, so OptionsViewChannelName may
            // differ from CurrentChannel.Name.
            OptionsViewChannelName = CurrentChannel.Name;
            // The shortened name is cut to MessengerConfig.ChannelMaxNameLength characters. For
            // example, with a limit of 20, a 25-character name keeps its first 20, and a
            // 12-character name stays unchanged.
            if ( OptionsViewChannelName.Length > MessengerConfig.ChannelMaxNameLength )
            {
                OptionsViewChannelNameShortened = OptionsViewChannelName.Substring(0, MessengerConfig.ChannelMaxNameLength);
            }
            else
            {
                OptionsViewChannelNameShortened = OptionsViewChannelName;
            }
			// Inside this update one SwitchProxy variable is reused for several different
			// switches, each created again from its own path before use.
			NuiManager.Instance.SendUpdate((_factory) =>
            {
                // name / input field behavior
                var _swtChannelName = _factory.Create<SwitchProxy>("MessengerWindow.grpOptions.swtChannelName@");

                // Only group channels show an editable text box (state 0). Every other channel
                // type shows a read-only label (state 1) with the full name.
                if (CurrentChannel.ChannelType == EChannelType.GroupChannel)
                {
                    var _txtChannelName = _factory.Create<TextBoxProxy>("MessengerWindow.grpOptions.txtChannelName.txtText@");
                    _txtChannelName.Text = OptionsViewChannelNameShortened;
                    _swtChannelName.CurrentIndex = 0;
                }
                else
                {
                    var _lblChannelName = _factory.Create<LabelProxy>("MessengerWindow.grpOptions.lblChannelName@lblCaption");
                    // Bracket control characters in the name are escaped so the label shows the
                    // name as plain text.
                    _lblChannelName.Text = LabelProxy.EscapeBBControlChars(CurrentChannel.Name);

                    _swtChannelName.CurrentIndex = 1;
                }
                // notifications
                _swtChannelName = _factory.Create<SwitchProxy>("MessengerWindow.grpOptions.swtPushNotificationsEnabled@");
                // Reflects the global NotificationsEnabled flag, and the push-notification choice
                // below is enabled only when that flag is true.
                _swtChannelName.CurrentIndex = NotificationsEnabled ? 1 : 0;

                var _Choice = _factory.Create<ChoiceProxy>("MessengerWindow.grpOptions@tbPushNotifications");
                _Choice.Enabled = NotificationsEnabled;

                // participants
                _swtChannelName = _factory.Create<SwitchProxy>("MessengerWindow.grpOptions.swtRecipient@");
                // Channel types map to states: 1 for a conversation channel, 0 for a group
                // channel, and 2 for any other type.
                if (CurrentChannel.ChannelType == EChannelType.ConversationChannel)
                {
                    // 1:1
                    _swtChannelName.CurrentIndex = 1;
                }
                else if (CurrentChannel.ChannelType == EChannelType.GroupChannel)
                {
                    // Multi user
                    _swtChannelName.CurrentIndex = 0;
                }
                else
                {
                    // broadcast
                    _swtChannelName.CurrentIndex = 2;
                }

                // enable / disable leave button
                ButtonProxy _button = _factory.Create<ButtonProxy>("MessengerWindow.grpOptions.btnLeave@");
                // The leave button follows the channel's CanLeave flag.
                _button.Enabled = CurrentChannel.CanLeave;

                // enable / disable add player button
                _button = _factory.Create<ButtonProxy>("MessengerWindow.grpOptions.btnAddParticipants@");
                // Participants can be added only in group channels.
                _button.Enabled = CurrentChannel.ChannelType == EChannelType.GroupChannel;

                SwitchProxy _switch = _factory.Create<SwitchProxy>("MessengerWindow.grpOptions.tbNotification.swtStates@");
                // Bubble notifications: 1 when enabled for the channel, 0 when disabled.
                _switch.CurrentIndex = CurrentChannel.BubblesEnabled ? 1 : 0;

                // push notifications
                _switch = _factory.Create<SwitchProxy>("MessengerWindow.grpOptions.tbPushNotifications.swtStates@");
                // The four push states combine two flags: 0 and 1 when global notifications are
                // on, 2 and 3 when they are off. For example, a channel with push enabled while
                // global notifications are off shows state 3.
                if (NotificationsEnabled)
                {
                    _switch.CurrentIndex = CurrentChannel.PushNotificationsEnabled ? 1 : 0;
                }
                else
                {
                    _switch.CurrentIndex = CurrentChannel.PushNotificationsEnabled ? 3 : 2;
                }
                

                _switch = _factory.Create<SwitchProxy>("MessengerWindow.grpOptions.tbNewMessageCounter.swtStates@");
                // The new-message counter switch is 1 when ShowIncreaseMessageCounter is set,
                // otherwise 0.
                _switch.CurrentIndex = CurrentChannel.ShowIncreaseMessageCounter ? 1 : 0;
                
                // populate recipient list
				m_OptionsViewRecipients.Clear();
                
				// Rebuilds m_OptionsViewRecipients from scratch. Its indices must match the list
				// rows, because the MessengerButtonPlayer click handler reads this list through
				// the row Tag.
				for (int i = 0; i < CurrentChannel.Participants.Count; ++i)
                {
                    // The own player is skipped for group and conversation channels only. For any
                    // other channel type the own player stays in the list.
                    if ((CurrentChannel.ChannelType == EChannelType.GroupChannel ||
                         CurrentChannel.ChannelType == EChannelType.ConversationChannel) &&
                        CurrentChannel.Participants[i].PlayerId == OwnPlayerId)
                    {
                        // skip own player id. only for group channels
                        continue;
                    }

                    // Each entry is an id and name tuple. The id is what a row click passes to
                    // m_PlayerClicked.
                    m_OptionsViewRecipients.Add(new Tuple<Int64, string>(CurrentChannel.Participants[i].PlayerId, CurrentChannel.Participants[i].PlayerName));
                }
                
                // set list message
                var _vlbRecipientList = _factory.Create<VirtualListBoxProxy>("MessengerWindow.grpOptions.vlbRecipients@");
                // The item count must equal the number of recipients, because all rows from 0 to
                // Count are written right after.
                _vlbRecipientList.ItemCount = m_OptionsViewRecipients.Count;
                OptionsViewSetRecipientInfo(_vlbRecipientList, 0, m_OptionsViewRecipients.Count);
                
                // set initiator button
                var _lblInitiatorName = _factory.Create<LabelProxy>("MessengerWindow.grpOptions.btnInitiator@lblCaption");

                _swtChannelName = _factory.Create<SwitchProxy>("MessengerWindow.grpOptions.swtChannelInitiator@");
                // With no owner name, state 1 is shown and the label is emptied. Otherwise state 0
                // is shown and the label holds the owner name.
                if (string.IsNullOrEmpty(CurrentChannel.OwnerName))
                {
                    _swtChannelName.CurrentIndex = 1;
                    _lblInitiatorName.Text = string.Empty;
                }
                else
                {
                    _swtChannelName.CurrentIndex = 0;
                    _lblInitiatorName.Text = CurrentChannel.OwnerName;
                }
            });
        }

        private void OptionsViewUIUpdate()
        {
        }

        /// <summary>
        /// Handles clicks in the options panel. It returns true for btnLeave, btnAddParticipants,
        /// btnNewConversation, btnSave and MessengerButtonPlayer, and false for btnBack, btnEdit,
        /// btnInitiator and any unknown source.
        /// </summary>
        private bool OptionsViewOnButtonClicked(EventProperties _eventProperties)
        {
            #region OldVersion
            if (Frontend.Version.UseOldVersion)
            {
                return OptionsViewOnButtonClickedOld(_eventProperties);
            }
            #endregion
            
            // The event data is cast before any source check, so every event routed here must
            // carry ButtonEventData.
            ButtonEventData _eventData = (ButtonEventData)_eventProperties.Data;
            if (_eventProperties.SourceName == "btnBack")
            {
                // back to current channel view
                OptionsViewChannelName = string.Empty;
                NuiManager.Instance.SendUpdate((_factory) =>
                {
                    // name / input field behavior
                    var _swtChannelName = _factory.Create<SwitchProxy>("MessengerWindow.grpOptions.tbNewMessageCounter@swtAlarmLevel");
                    _swtChannelName.CurrentIndex = 0;
                });
                // btnBack is reported as not handled, even though the pending name was cleared and
                // the counter switch reset.
                return false;
            }
            if (_eventProperties.SourceName == "btnLeave")
            {
                string strTitle = Localization.Translate("Messenger_LeaveConversation_Title");
                string strText = Localization.Translate("Messenger_ConfirmLeaveConversation");
                string strButton = Localization.Translate("Messenger_OK");

                // The channel is left only after the user confirms, and the view changes to the
                // channel list only in LeaveChannel's completion callback.
                OpenConfirmationWindow(strTitle, strText, strButton, (result) => 
                {
                    if (result)
                    {
                        m_MessengerManager.LeaveChannel(CurrentChannel.Id, () =>
                        {
                            SwitchToView(EView.ChannelList);
                        });
                    }
                });
                return true;
            }
            
            if (_eventProperties.SourceName == "btnAddParticipants")
            {
                // The own player counts as a participant, so adding is allowed only while Count is
                // below the maximum minus one. For example, with a maximum of 10, adding works up
                // to 8 participants and fails at 9.
                if (CurrentChannel.Participants.Count < MessengerConfig.ChannelMaxParticipants - 1)
                {
                    // Clearing the mode flag makes the list fill methods mark current participants
                    // with state 2 instead of letting them be selected.
                    m_bNewConversationMode = false;
                    SwitchToView(EView.NewConversation);
                }
                else
                {
                    ShowErrorText(Localization.Translate("Messenger_ErrorAddParticipantsMaxLimitReached"), "MsgrCodeRed");
                }

                return true;
            }

            if (_eventProperties.SourceName == "btnNewConversation")
            {
                // A negative channel id goes to a confirmation that leaves and deletes the channel
                // instead of opening the new-conversation view.
                if (CurrentChannel.Id < 0)
                {
                    string strTitle = Localization.Translate("Messenger_P2PChannelWillBeDeleted_Title");
                    string strText = Localization.Translate("Messenger_P2PChannelWillBeDeleted_Message");
                    string strButton = Localization.Translate("Messenger_P2PChannelWillBedDleted_Button");

                    OpenConfirmationWindow(strTitle, strText, strButton, (result) =>
                        {
                            if (result)
                            {
                                m_MessengerManager.LeaveChannel(CurrentChannel.Id, () =>
                                {
                                    SwitchToView(EView.ChannelList);
                                });
                            }
                        });
                    return true;
                }
                
                // In new-conversation mode every listed player can be selected. The selection is
                // then seeded with the current participants, leaving out the own player.
                m_bNewConversationMode = true;
                SwitchToView(EView.NewConversation);
                // The selection is cleared and refilled after SwitchToView, so the players chosen
                // here are what UpdateSelection shows.
                m_NewConversationSelectedPlayer.Clear();
                foreach (Participant participant in CurrentChannel.Participants)
                {
                    if (participant.PlayerId == OwnPlayerId)
                    {
                        continue;
                    }
                    m_NewConversationSelectedPlayer.Add(new Tuple<Int64, string>(participant.PlayerId, participant.PlayerName));
                }
                // Shows the seeded selection in the new-conversation view.
                UpdateSelection();
                return true;
            }
            else if (_eventProperties.SourceName == "btnEdit")
            {
                NuiManager.Instance.SendUpdate((_factory) =>
                {
                    // name / input field behavior
                    var _swtChannelName = _factory.Create<SwitchProxy>("MessengerWindow.grpOptions.txtChannelName.swtButton@");
                    // Switches the name field into edit mode and starts editing with the current
                    // shortened name. This branch then falls through to return false.
                    _swtChannelName.CurrentIndex = 1;
                    var _txtChannelName = _factory.Create<TextBoxProxy>("MessengerWindow.grpOptions.txtChannelName.txtText@");
                    _txtChannelName.Text = OptionsViewChannelNameShortened;
                    _txtChannelName.StartEdit();
                });
            }
            else if (_eventProperties.SourceName == "btnSave")
            {
                // Validates and saves the pending name, or shows an error and restores the old
                // name.
                OptionsViewSetChannelName();
                return true;
            }
            else if (_eventProperties.SourceName == "btnInitiator")
            {
                if (m_PlayerClicked != null)
                {
                    // Opens the player info for the channel owner. Nothing happens when
                    // m_PlayerClicked is null, and the click still returns false.
                    m_PlayerClicked(CurrentChannel.OwnerId, EMessengerContextAction.PlayerInfo);
                }
            }
            else if (_eventProperties.SourceName == "MessengerButtonPlayer")
            {
                int iIndex = 0;
                // The tag holds the index into m_OptionsViewRecipients written by
                // OptionsViewSetRecipientInfo. Nothing happens if the tag does not parse or m_PlayerClicked is
                // null.
                if (int.TryParse(_eventData.Tag, out iIndex) && m_PlayerClicked != null)
                {
                    m_PlayerClicked(m_OptionsViewRecipients[iIndex].Item1, EMessengerContextAction.PlayerInfo);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// A choice index of 1 turns the chosen toggle on, and any other index turns it off. The
        /// panel is refreshed afterwards even when the source matches none of the three toggles.
        /// </summary>
        private void OptionsViewOnChoiceChanged(EventProperties _eventProperties)
        {
            ChoiceEventData eventData = (ChoiceEventData)_eventProperties.Data;
			// Uses the same index convention as OptionsViewUpdate, where switch state 1 means
			// enabled.
			bool bEnable = eventData.Index == 1;
			if (_eventProperties.SourceName == "tbNotification")
            {
				CurrentChannel.BubblesEnabled = bEnable;
            }
			else if (_eventProperties.SourceName == "tbNewMessageCounter")
            {
				CurrentChannel.ShowIncreaseMessageCounter = bEnable;
            }
			else if (_eventProperties.SourceName == "tbPushNotifications")
            {
				CurrentChannel.PushNotificationsEnabled = bEnable;
            }
            // Refreshing rebuilds all switch states, including the push-notification state that
            // also depends on the global flag.
            OptionsViewUpdate();
        }
        
        /// <summary>
        /// Handles typing in the channel name box. Text equal to the current channel name is
        /// ignored.
        /// </summary>
        private void OptionsViewOnTextChanged(EventProperties _eventProperties)
        {
            #region OldVersion
            if (Frontend.Version.UseOldVersion)
            {
                OptionsViewOnTextChangedOld(_eventProperties);
                return;
            }
            #endregion
            
            TextEventData eventData = (TextEventData) _eventProperties.Data;
            if (_eventProperties.SourceName == "txtText" && CurrentChannel.Name != eventData.Text)
            {
                // The typed text passes through the profanity-filtering setter before it is
                // stored.
                OptionsViewChannelName = eventData.Text;
                if (eventData.TextConfirmed)
                {
                    // Confirmed text is validated and saved right away.
                    OptionsViewSetChannelName();
                }
                else
                {
                    NuiManager.Instance.SendUpdate((_factory) =>
                    {
                        // name / input field behavior
                        SwitchProxy _swtChannelName = _factory.Create<SwitchProxy>("MessengerWindow.grpOptions.txtChannelName.swtButton@");
                        TextBoxProxy _txtChannelName = _factory.Create<TextBoxProxy>("MessengerWindow.grpOptions.txtChannelName.txtText@");
                        _swtChannelName.CurrentIndex = 0;
                        // Unconfirmed input sets the edit button back to state 0 and writes
                        // OptionsViewChannelNameShortened into the box. That property is not
                        // updated from the typed text in this method.
                        _txtChannelName.Text = OptionsViewChannelNameShortened;
                    });
                }
            }
        }

        /// <summary>
        /// Saves OptionsViewChannelName when it passes IsChannelNameValid, otherwise shows an error
        /// and rolls the field back to CurrentChannel.Name.
        /// </summary>
        private void OptionsViewSetChannelName()
        {
            #region OldVersion
            if (Frontend.Version.UseOldVersion)
            {
                OptionsViewSetChannelNameOld();
                return;
            }
            #endregion
            
            ETextValidationReason eReason;
            // validate
            if (IsChannelNameValid(OptionsViewChannelName, out eReason))
            {
                // The rename request is sent with the filtered pending name. The UI update below
                // only sets the edit switch back to 0 and does not change the displayed text.
                m_MessengerManager.ChangeChannelName(CurrentChannel.Id, OptionsViewChannelName);

                NuiManager.Instance.SendUpdate((_factory) =>
                {
                    // name / input field behavior
                    var _swtChannelName = _factory.Create<SwitchProxy>("MessengerWindow.grpOptions.txtChannelName@swtButton");
                    _swtChannelName.CurrentIndex = 0;
                });
            }
            else
            {
                // Each known validation reason shows its own error text in red. Any other reason
                // shows no message, but the rollback below still runs.
                switch (eReason)
                {
                    case ETextValidationReason.MaxCharacterLimit:
                        ShowErrorText(Localization.Translate("Messenger_ErrorChannelNameMaxCharacterLimit"), "MsgrCodeRed");
                        break;
                    case ETextValidationReason.MinCharacterLimit:
                        ShowErrorText(Localization.Translate("Messenger_ErrorChannelNameMinCharacterLimit"), "MsgrCodeRed");
                        break;
                    case ETextValidationReason.IllegalCharacters:
                        ShowErrorText(Localization.Translate("Messenger_ErrorChannelNameInvalidCharacters"), "MsgrCodeRed");
                        break;
                }

                NuiManager.Instance.SendUpdate((_factory) =>
                {
                    // name / input field behavior
                    var _txtChannelName = _factory.Create<TextBoxProxy>("MessengerWindow.grpOptions.txtChannelName.txtText@");
                    // The rollback reads the name inside the update and applies the same length
                    // cut as OptionsViewUpdate, so the box shows at most ChannelMaxNameLength
                    // characters.
                    OptionsViewChannelName = CurrentChannel.Name;
                    if ( OptionsViewChannelName.Length > MessengerConfig.ChannelMaxNameLength )
                    {
                        OptionsViewChannelNameShortened = OptionsViewChannelName.Substring(0, MessengerConfig.ChannelMaxNameLength);
                    }
                    else
                    {
                        OptionsViewChannelNameShortened = OptionsViewChannelName;
                    }
                    _txtChannelName.Text = OptionsViewChannelNameShortened;
                    
                    var _swtChannelName = _factory.Create<SwitchProxy>("MessengerWindow.grpOptions.txtChannelName.swtButton@");
                    _swtChannelName.CurrentIndex = 0;
                });
            }
        }

        /// <summary>
        /// Refills only the rows that came into view in the recipients list, for example StartIndex
        /// 5 and Count 4 fill rows 5 to 8.
        /// </summary>
        private void OptionsViewOnVisibleItemsChanged(EventProperties _eventProperties)
        {
            #region OldVersion
            if (Frontend.Version.UseOldVersion)
            {
                OptionsViewOnVisibleItemsChangedOld(_eventProperties);
                return;
            }
            #endregion
            
            ListBoxVisibleItemsEventData eventData = (ListBoxVisibleItemsEventData)_eventProperties.Data;
            if (_eventProperties.SourceName == "vlbRecipients")
            {
                NuiManager.Instance.SendUpdate((_factory) =>
                {
                    var _vlbParticipants = _factory.Create<VirtualListBoxProxy>("MessengerWindow.grpOptions.vlbRecipients@");
                    // The end index is exclusive, as the loop in OptionsViewSetRecipientInfo
                    // expects.
                    OptionsViewSetRecipientInfo(_vlbParticipants, eventData.StartIndex, eventData.StartIndex + eventData.Count);
                });
            }
        }

        /// <summary>
        /// Writes rows _iStartIndex up to _iEndIndex, exclusive, from m_OptionsViewRecipients. Both
        /// bounds must lie within that list.
        /// </summary>
        private void OptionsViewSetRecipientInfo(VirtualListBoxProxy _vlb, int _iStartIndex, int _iEndIndex)
        {
            for (int i = _iStartIndex; i < _iEndIndex; ++i)
            {
                var _btn_Player = _vlb.GetItem<ButtonProxy>(i, $"MessengerButtonPlayer");
                // This Tag is the index that the MessengerButtonPlayer click handler parses back.
                _btn_Player.Tag = i.ToString();
                var _lblCaption = _vlb.GetItem<LabelProxy>(i, $"lblCaption");
                _lblCaption.Text = m_OptionsViewRecipients[i].Item2;
            }
        }

        /// <summary>
        /// Holds the pending channel name. Any new value is run through
        /// MessengerProfanityFilter.FilterString before it is stored.
        /// </summary>
        public string OptionsViewChannelName
        {
            get { return m_sOptionsViewChannelName;}
            set
            {
                // The new value is compared with the stored, filtered value. So a value that the
                // filter changed is filtered and stored again on each set.
                if(m_sOptionsViewChannelName == value)
                {
                    return;
                }
                m_sOptionsViewChannelName = MessengerFrontend.Data.MessengerProfanityFilter.FilterString(value);
            }
        }
        
        /// <summary>
        /// The display copy of the name, at most ChannelMaxNameLength characters when set by this
        /// window. It is filtered the same way as OptionsViewChannelName.
        /// </summary>
        public string OptionsViewChannelNameShortened
        {
            get { return m_sOptionsViewChannelNameShortened;}
            set
            {
                if(m_sOptionsViewChannelNameShortened == value)
                {
                    return;
                }
                // Filtering after the cut can change the length again, depending on what
                // FilterString returns.
                m_sOptionsViewChannelNameShortened = MessengerFrontend.Data.MessengerProfanityFilter.FilterString(value);
            }
        }

        #endregion

        #region deal with context menu
		
        /// <summary>
        /// Opens the context menu for a player. It stores the title, id, actions and callback for
        /// later use, fills one row per action and then positions the menu.
        /// </summary>
        public void MessengerContextMenuOpen( string _sTitle, Int64 _iPlayerId, float _fX, float _fY, EContextPosition _ePosition, List<EMessengerContextAction> _contextActions, Action<EMessengerContextAction, Int64, string> _callback )
        {
            #region OldVersion
            if (Frontend.Version.UseOldVersion)
            {
                OpenDeferredOld(_sTitle, _iPlayerId, _fX, _fY, _ePosition, _contextActions, _callback);
                return;
            }
            #endregion
            // Registering lets the back button act on this window while the menu is open.
            // MessengerContextMenuClose removes the registration again.
            BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);
            
		    m_sContextMenuPlayerId = _iPlayerId;

            m_sContextMenuPlayerName = _sTitle;
            
            m_aActions = _contextActions;
            m_callback = _callback;
            
            // Runs before the list update and positioning, which rely on the context window being
            // ready.
            CheckContextInitialized();
            
            m_fXContext = _fX;
            m_fYContext = _fY;
            
            m_eContextPosition = _ePosition;
            
            // The item count equals the number of actions, and every row from 0 to that count is
            // filled by ContextMenuSetItems.
            NuiManager.Instance.SendUpdate((_factory) =>
                {
                    var _vlbContextMenu = _factory.Create<VirtualListBoxProxy>("MessengerWindow.vlbContextMenu@");
                    _vlbContextMenu.ItemCount = m_aActions.Count;
                    ContextMenuSetItems(_vlbContextMenu, 0, m_aActions.Count);
                });
            
            // Uses the coordinates and position mode stored just above.
            UpdateContextPosition();
            
            // The flag is set last. MessengerContextMenuClose does anything only while it is true.
            m_bContextMenuOpen = true;
        }

        public void MessengerContextMenuClose()
        {
            // Only an open menu deregisters: every touch closes the menu (CloseAnyOpenToolTip),
            // which must not take the back button from the slid-in messenger.
            if (m_NUIWindowContext != null && m_bContextMenuOpen)
            {
                BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
                NuiManager.Instance.HideWindowDeferred(m_NUIWindowContext);

                // Clearing the flag makes later close calls do nothing until the menu is opened
                // again.
                m_bContextMenuOpen = false;
            }
        }
        #endregion
        
    }
}
