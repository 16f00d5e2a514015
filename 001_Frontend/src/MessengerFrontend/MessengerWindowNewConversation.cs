/*
 * Handles the messenger window's general-options events and the view where the player picks
 * contacts, either to start a new group conversation or to add people to the current channel. The
 * picks live in m_NewConversationSelectedPlayer as (player id, name) pairs. Row clicks toggle
 * entries in that list, and UpdateCreateButton and UpdateSelection then redraw the create button,
 * the title, the chosen-participant list and every row's selection switch from it.
 * m_bNewConversationMode chooses between creating a channel and adding to CurrentChannel; in add
 * mode, rows for players already in the channel get a third switch state and ignore clicks. When
 * Frontend.Version.UseOldVersion is set, several methods hand off to their Old-prefixed
 * counterpart and return at once.
 */
namespace MessengerFrontend
{
	using System;
	using System.Linq;
	using SyraLin.Localization;
	using Messenger;
	using Messenger.Shared;
	using MessengerFrontend.Data;
	using Magma.NUI;
	using Frontend;
	using Magma.NUI.Events;
	using Magma.NUI.Proxy;
	using Newtonsoft.Json.Linq;
	
	public partial class MessengerWindow
	{
		#region old events
		/// <summary>
		/// Opens a tooltip at the click coordinates for the two notification info buttons and
		/// reports the click as handled. The first button anchors its tooltip bottom-left and the
		/// second top-left. Any other source returns false, so the caller treats the click as not
		/// handled here.
		/// </summary>
		private bool GeneralOptionsViewOnButtonClicked(EventProperties _eventProperties)
		{
			ButtonEventData buttonEventData = (ButtonEventData) _eventProperties.Data;
			int x = buttonEventData.X;
			int y = buttonEventData.Y;
			if (_eventProperties.SourceName == "btnInfoNewChannels")
			{
				MessengerTooltipOpen(x, y, Localization.Translate("Messenger_NewChannelNotificationTitle"),
				                     Localization.Translate("Messenger_NewChannelNotificationDescription"),
				                     ETooltipPosition.BottomLeft);
				return true;
			}
			if (_eventProperties.SourceName == "btnInfoNewMessage")
			{
				MessengerTooltipOpen(x, y, Localization.Translate("Messenger_NewMessageNotificationTitle"),
				                     Localization.Translate("Messenger_NewMessageNotificationDescription"),
				                     ETooltipPosition.TopLeft);
				return true;
			}
			return false;
		}
		
		private void GeneralOptionsViewOnChoiceChanged(EventProperties _eventProperties)
		{
			if (Frontend.Version.UseOldVersion){OldGeneralOptionsViewOnChoiceChanged(_eventProperties); return;}
			
			ChoiceEventData choiceEventData = (ChoiceEventData) _eventProperties.Data;
			// Each toggle in this view is a two-choice control whose choice 1 means on, so every
			// branch below receives the same flag.
			bool bEnabled = choiceEventData.Index == 1;
			
			if (_eventProperties.SourceName == "tbBlockStrangers")
			{
				SetBlockStrangers(bEnabled);
			}
			else if (_eventProperties.SourceName == "tbAllianceChannelNotification")
			{
				// The first channel of type AllianceChannel gets the setting; with no alliance
				// channel in m_Channels the toggle changes nothing.
				IChannel channelAlliance = m_Channels.FirstOrDefault(_channel => _channel is AllianceChannel);
				if (channelAlliance != null)
				{
					channelAlliance.PushNotificationsEnabled = bEnabled;
				}
			}
			else if (_eventProperties.SourceName == "tbAddedToGroupChannel")
			{
				NotificationsAddedToNewGroupChannelEnabled = bEnabled;
			}
			else if (_eventProperties.SourceName == "tbNewPrivateConversation")
			{
				NotificationsAddedToNewConversationEnabled = bEnabled;
			}
			else if (_eventProperties.SourceName == "tbGroupChannelDefault")
			{
				NotificationsNewGroupChannelDefaultEnabled = bEnabled;
			}
			else if (_eventProperties.SourceName == "tbPrivateChannelDefault")
			{
				NotificationsNewConversationDefaultEnabled = bEnabled;
			}
			else if (_eventProperties.SourceName == "tbProfanityFilter")
			{
				ProfanityFilterEnabled = bEnabled;
			}
			else if (_eventProperties.SourceName == "tbAllChannels")
			{
				// Turning the master toggle off while notifications are on asks for confirmation
				// first. A confirmed answer (true) disables notifications; a cancelled one
				// re-enables them, so the toggle springs back.
				if (!bEnabled && NotificationsEnabled)
				{
					string sTitle = Localization.Translate("Messenger_DisableChannelPNConfirmationTitle");
					string sLine2 = Localization.Translate("Messenger_DisableChannelPNConfirmationDescription");
					string sOk = Localization.Translate("Messenger_OK");
					Action<bool> callback = result =>
						{
							SetNotificationsEnabled(!result);
						};
					OpenConfirmationWindow(sTitle, sLine2, sOk, callback);
				}
				else
				{
					// Turning the toggle on, or any case where notifications are already off, ends
					// here and enables notifications.
					SetNotificationsEnabled(true);
				}
			}
			
			// Runs after every branch, including an unknown source, so the options view is redrawn
			// from the current settings.
			GeneralOptionsViewUpdate();
		}
		#endregion
		
		/// <summary>
		/// Prepares the picker each time it is shown: it sets the title for the current mode, picks
		/// a starting tab only on first use, and then rebuilds the lists and selection state.
		/// </summary>
		private void NewConversationViewActivate()
		{
			if (Frontend.Version.UseOldVersion){OldNewConversationViewActivate(); return;}
			
			if (m_bNewConversationMode)
			{
				NuiManager.Instance.SendUpdate(_factory =>
				                               {
				                               	string headerText = Localization.Translate("Messenger_NewConversation");
				                               	// This title and the add-mode one below are sent
				                               	// again by UpdateSelection, reached through
				                               	// NewConversationViewUpdate at the end of this
				                               	// method, which sends its own title text afterwards.
				                               	_factory.Create<LabelProxy>("MessengerWindow.grpNewConversation@lblTitle").Text = headerText;
				                               });
			}
			else
			{
				NuiManager.Instance.SendUpdate(_factory =>
				                               {
				                               	LabelProxy lblTitle =
				                               	_factory.Create<LabelProxy>("MessengerWindow.grpNewConversation@lblTitle");
				                               	lblTitle.Text =
				                               	Localization.TranslateFormat("Messenger_AddParticipants",
				                               	                             CurrentChannel.Name);
				                               	
				                               	SwitchProxy swtParticipants =
				                               	_factory.Create<SwitchProxy>(
				                               		"MessengerWindow.grpNewConversation.swtParticipantsList@");
				                               	// Index 0 of this switch is the state with no chosen
				                               	// participants; UpdateSelection sets it to 1 once
				                               	// the selection is non-empty.
				                               	swtParticipants.CurrentIndex = 0;
				                               	
				                               	ScrollGroupProxy scrGroup =
				                               	_factory.Create<ScrollGroupProxy>("MessengerWindow.grpNewConversation.scrParticipants@");
				                               	scrGroup.ScrollToEnd();
				                               });
			}
			
			// The tab stays None until the first activation, so later activations keep whatever
			// tab the player last chose.
			if (m_eNewConversationCurrentTab == MessengerWindow.ETabContacts.None)
			{
				NewConversationUpdateTabs(false);
			}
			
			NewConversationViewUpdate();
		}
		
		private void NewConversationViewDeactivate()
		{
			
		}
		
		/// <summary>
		/// Order matters: the row lists must exist before UpdateSelection sets a selection switch
		/// on each row by index.
		/// </summary>
		private void NewConversationViewUpdate()
		{
			NewConversationViewCreateLists();
			UpdateCreateButton();
			UpdateSelection();
		}
		
		/// <summary>
		/// Moves to the default tab when forced, when no tab is set yet, or when the current tab's
		/// data is empty. The Ignored tab is not checked, so it is never left here unless forced.
		/// </summary>
		private void NewConversationUpdateTabs(bool bForce = false)
		{
			bool bSwitchTab = false;
			if (bForce)
			{
				bSwitchTab = true;
			}
			else
			{
				switch (m_eNewConversationCurrentTab)
				{
					case ETabContacts.None:
						bSwitchTab = true;
						break;
					case ETabContacts.Alliance:
						bSwitchTab = (m_NewConversationAllianceInteractionData.Count == 0);
						break;
					case ETabContacts.Friends:
						bSwitchTab = (m_NewConversationFriendsRelationData.Count == 0);
						break;
					case ETabContacts.Recent:
						bSwitchTab = (m_NewConversationRecentInteractionData.Length == 0);
						break;
				}
			}
			
			if (bSwitchTab)
			{
				NewConversationSwitchToDefaultTab();
			}
		}
		
		/// <summary>
		/// Chooses Friends if the player has any friend relation, else Alliance if the contacts
		/// view's alliance data has entries, else Recent. Friends wins even when alliance data also
		/// exists.
		/// </summary>
		private void NewConversationSwitchToDefaultTab()
		{
			ETabContacts eNewTab = ETabContacts.Recent;
			if (GetPlayersWithRelation(EPlayerRelationType.Friend).Count > 0)
			{
				eNewTab = ETabContacts.Friends;
			}
			else if (m_ContactsViewAllianceInteractionData != null &&
			         m_ContactsViewAllianceInteractionData.Count > 0)
			{
				eNewTab = ETabContacts.Alliance;
			}
			
			NewConversationSwitchToTab(eNewTab);
		}
		
		private void NewConversationViewUIUpdate()
		{
		}
		
		private bool NewConversationViewOnButtonClicked(EventProperties _eventProperties)
		{
			if (Frontend.Version.UseOldVersion) return OldNewConversationViewOnButtonClicked(_eventProperties);
			
			// Tag on this event data carries the row or participant index that the row-level
			// buttons below parse.
			ButtonEventData buttonEventData = (ButtonEventData)_eventProperties.Data;
			
			if (_eventProperties.SourceName == "btnBack")
			{
				// Back is only intercepted when creating a new conversation with at least one
				// pick, so the picks are not dropped without a warning; in every other case it
				// falls through to the final return false.
				if (m_bNewConversationMode)
				{
					if (m_NewConversationSelectedPlayer.Count > 0)
					{
						string   sTitle = "";
						string   sLine1 = Localization.Translate("Messenger_ConfirmQuitAddParticipants");
						string   sLine2 = Localization.Translate("Messenger_OK");
						
						Action<bool> callback = result =>
			            {
			                // A cancelled answer keeps both the view and the selection as they
			                // are.
			                if (result)
							{
								SwitchToView(m_eLastView);
								m_NewConversationSelectedPlayer.Clear();
							}
			            };
						
						OpenConfirmationWindow(sTitle, sLine1, sLine2, callback);
						return true;
					}
				}
			}
			else if (_eventProperties.SourceName == "btnCreateConversation")
			{
				// In new-conversation mode the count may come from whatever channel is current,
				// which also makes the limit below stricter.
				int iOldCount = CurrentChannel == null ? 0 : CurrentChannel.Participants.Count;
				int iNewCount = m_NewConversationSelectedPlayer.Count;
				
				if (iNewCount > 0)
				{
					// Both counts together may reach at most ChannelMaxParticipants - 1. With a
					// limit of 10, an existing channel of 5 plus 4 picks gives 9, which is
					// accepted, as the selection check allows it.
					if (iNewCount + iOldCount <= MessengerConfig.ChannelMaxParticipants - 1) // -1 because of local player
					{
						long[] participantIds = m_NewConversationSelectedPlayer.Select(_pair => _pair.Item1).ToArray();
						if (m_bNewConversationMode)
						{
							// The selection is cleared and the view changed only when the server
							// answers with the new channel id. If that id is not yet in
							// m_Channels, the selection is still cleared but the view stays on the
							// picker.
							m_MessengerManager.CreateGroupConversationChannel(participantIds, null, (long channelId) =>
							{
								m_NewConversationSelectedPlayer.Clear();
								IChannel channel = m_Channels.FirstOrDefault(c => c.Id == channelId);
								if (channel != null)
								{
									CurrentChannel = channel;
									SwitchToView(EView.Channel);
								}
							}, (long error) =>
							{
								
							});
						}
						else
						{
							// Unlike create, adding does not wait for an answer: the view switches
							// and the selection clears at once.
							m_MessengerManager.AddParticipants(CurrentChannel.Id, participantIds);
							SwitchToView(EView.Channel);
							m_NewConversationSelectedPlayer.Clear();
							// Resets the mode so the next time the picker opens it creates a new
							// conversation unless add mode is set again.
							m_bNewConversationMode = true; // next time is this channel considered to be new conversation.
						}
						
						// Sent right after the request, before any create callback, so every row
						// switch shows index 1 (not selected) and the participant switch returns
						// to its empty state even while the create is pending.
						NuiManager.Instance.SendUpdate(_factory =>
						                               {
						                               	SwitchProxy swtParticipants =
						                               	_factory.Create<SwitchProxy>(
						                               		"MessengerWindow.grpNewConversation.swtParticipantsList@");
						                               	swtParticipants.CurrentIndex = 0;
						                               	
						                               	VirtualListBoxProxy vlbRecent =
						                               	_factory.Create<VirtualListBoxProxy>(
						                               		"MessengerWindow.grpNewConversation.vlbRecent@");
						                               	
						                               	for (int i = 0; i < m_NewConversationRecentInteractionData.Length; i++)
						                               	{
						                               		SwitchProxy item = vlbRecent.GetItem<SwitchProxy>(i, "swtSelection"); 
						                               		item.CurrentIndex = 1;
						                               	}
						                               	
						                               	VirtualListBoxProxy vlbAlliance =
						                               	_factory.Create<VirtualListBoxProxy>(
						                               		"MessengerWindow.grpNewConversation.vlbAlliance@");
						                               	
						                               	for (int i = 0; i < m_NewConversationAllianceInteractionData.Count; i++)
						                               	{
						                               		SwitchProxy item = vlbAlliance.GetItem<SwitchProxy>(i, "swtSelection");
						                               		item.CurrentIndex = 1;
						                               	}
						                               	
						                               	VirtualListBoxProxy vlbFriends =
						                               	_factory.Create<VirtualListBoxProxy>(
						                               		"MessengerWindow.grpNewConversation.vlbFriends@");
						                               	
						                               	for (int i = 0; i < m_NewConversationFriendsRelationData.Count; i++)
						                               	{
						                               		SwitchProxy item = vlbFriends.GetItem<SwitchProxy>(i, "swtSelection");
						                               		item.CurrentIndex = 1;
						                               	}
						                               });
					}
					else
					{
						// Example with a limit of 10: 6 existing participants plus 4 picks is 10,
						// above 9, so nothing is sent and the selection is kept.
						ShowErrorText(Localization.Translate("Messenger_ErrorAddParticipantsMaxLimitReached"), "MsgrCodeRed");
					}
				}
				return true;
			}
			else if (_eventProperties.SourceName == "btnRecent")
			{
				NewConversationSwitchToTab(ETabContacts.Recent);
				return true;
			}
			else if (_eventProperties.SourceName == "btnAlliance")
			{
				NewConversationSwitchToTab(ETabContacts.Alliance);
				return true;
			}
			else if (_eventProperties.SourceName == "btnFriends")
			{
				NewConversationSwitchToTab(ETabContacts.Friends);
				return true;
			}
			else if (_eventProperties.SourceName == "btnIgnored")
			{
				NewConversationSwitchToTab(ETabContacts.Ignored);
				return true;
			}
			else if (_eventProperties.SourceName == "MessengerPlayerInfo")
			{
				int iIndex;
				int iNewCount;
				
				// Tag is the row index in the data array or list behind the list box named in
				// SourcePath. A Tag that does not parse leaves the selection untouched but still
				// reports the click as handled.
				if (Int32.TryParse(buttonEventData.Tag, out iIndex))
				{
					int iOldCount = CurrentChannel == null ? 0 : CurrentChannel.Participants.Count;
					// Computed once before the toggle, so it counts existing participants plus the
					// picks made before this click.
					iNewCount = iOldCount + m_NewConversationSelectedPlayer.Count;
					
					if (_eventProperties.SourcePath.Contains("vlbRecent")) /// RECENT
					{
						// In add mode a click on someone already in the channel is ignored, and
						// the create button and selection are not redrawn.
						if (!m_bNewConversationMode && CurrentChannel.Participants.Any(_participant => _participant.PlayerId == m_NewConversationRecentInteractionData[iIndex].OtherPlayerId))
						{
							return true;
						}
						
						if (m_NewConversationSelectedPlayer.Any(_pair => _pair.Item1 == m_NewConversationRecentInteractionData[iIndex].OtherPlayerId))
						{
							// RemoveAll drops every pair with this id, so a second click always
							// deselects even if the id were listed twice.
							m_NewConversationSelectedPlayer.RemoveAll(_pair => _pair.Item1 == m_NewConversationRecentInteractionData[iIndex].OtherPlayerId);
						}
						else
						{
							// iNewCount was taken before this pick is added. A player can be
							// added only while existing plus selected is at most
							// ChannelMaxParticipants - 2, so the button check still passes after
							// the add.
							if (iNewCount < MessengerConfig.ChannelMaxParticipants - 1) // -1 because of local player
							{
								m_NewConversationSelectedPlayer.Add(new Tuple<long, string>(m_NewConversationRecentInteractionData[iIndex].OtherPlayerId,
								                                                            m_NewConversationRecentInteractionData[iIndex].OtherPlayerName));
							}
							else
							{
								ShowErrorText(Localization.Translate("Messenger_ErrorAddParticipantsMaxLimitReached"), "MsgrCodeRed");
							}
						}
					}
					else if (_eventProperties.SourcePath.Contains("vlbAlliance")) /// ALLIANCE
					{
						// Same toggle as the Recent branch, but alliance rows expose PlayerId and
						// PlayerName instead of OtherPlayerId and OtherPlayerName.
						if (!m_bNewConversationMode && CurrentChannel.Participants.Any(_participant => _participant.PlayerId == m_NewConversationAllianceInteractionData[iIndex].PlayerId))
						{
							return true;
						}
						
						if (m_NewConversationSelectedPlayer.Any(_pair => _pair.Item1 == m_NewConversationAllianceInteractionData[iIndex].PlayerId))
						{
							m_NewConversationSelectedPlayer.RemoveAll(_pair => _pair.Item1 == m_NewConversationAllianceInteractionData[iIndex].PlayerId);
						}
						else
						{
							if (iNewCount < MessengerConfig.ChannelMaxParticipants - 1) // -1 because of local player
							{
								m_NewConversationSelectedPlayer.Add(new Tuple<long, string>(m_NewConversationAllianceInteractionData[iIndex].PlayerId,
								                                                            m_NewConversationAllianceInteractionData[iIndex].PlayerName));
							}
							else
							{
								ShowErrorText(Localization.Translate("Messenger_ErrorAddParticipantsMaxLimitReached"), "MsgrCodeRed");
							}
						}
					}
					else if (_eventProperties.SourcePath.Contains("vlbFriends")) /// FRIENDS
					{
						// Same toggle as the Recent branch, reading the friends relation data at
						// the parsed row index.
						if (!m_bNewConversationMode && CurrentChannel.Participants.Any(_participant => _participant.PlayerId == m_NewConversationFriendsRelationData[iIndex].OtherPlayerId))
						{
							return true;
						}
						
						if (m_NewConversationSelectedPlayer.Any(_pair => _pair.Item1 == m_NewConversationFriendsRelationData[iIndex].OtherPlayerId))
						{
							m_NewConversationSelectedPlayer.RemoveAll(_pair => _pair.Item1 == m_NewConversationFriendsRelationData[iIndex].OtherPlayerId);
						}
						else
						{
							if (iNewCount < MessengerConfig.ChannelMaxParticipants - 1) // -1 because of local player
							{
								m_NewConversationSelectedPlayer.Add(new Tuple<long, string>(m_NewConversationFriendsRelationData[iIndex].OtherPlayerId,
								                                                            m_NewConversationFriendsRelationData[iIndex].OtherPlayerName));
							}
							else
							{
								ShowErrorText(Localization.Translate("Messenger_ErrorAddParticipantsMaxLimitReached"), "MsgrCodeRed");
							}
						}
					}
					
					// Both redraws run after any of the three branches, so the create button and
					// row switches match the new selection.
					UpdateCreateButton();
					UpdateSelection();
				}
				
				return true;
			}
			else if (_eventProperties.SourceName == "btnParticipant")
			{
				int iIndex;
				if (Int32.TryParse(buttonEventData.Tag, out iIndex))
				{
					if (ViewContextMenuOpenedHandler != null)
					{
						// Tag is an index into the selected-player list, and the handler receives
						// that player's id with no preset context action. Nothing happens if no
						// handler is attached.
						ViewContextMenuOpenedHandler(m_NewConversationSelectedPlayer[iIndex].Item1, EMessengerContextAction.None);
					}
				}
				
				return true;
			}
			else if (_eventProperties.SourceName == "btnRemoveParticipant")
			{
				int iIndex;
				if (Int32.TryParse(buttonEventData.Tag, out iIndex))
				{
					// Tag is the index of the pick in m_NewConversationSelectedPlayer; removing it
					// shifts later picks down by one, and UpdateSelection rebuilds the participant
					// list so row tags match again.
					m_NewConversationSelectedPlayer.RemoveAt(iIndex);
					UpdateSelection();
				}

				return true;
			}

			return false;
		}
		
		private void NewConversationSwitchToTab(ETabContacts _eNewTab)
		{
			if (Frontend.Version.UseOldVersion) {OldNewConversationSwitchToTab(_eNewTab); return;}
			
			// Choosing the active tab does nothing, so a forced NewConversationUpdateTabs whose
			// default equals the current tab sends no UI update.
			if (m_eNewConversationCurrentTab == _eNewTab)
			{
				return;
			}
	
			m_eNewConversationCurrentTab = _eNewTab;
			NuiManager.Instance.SendUpdate(_factory =>
			{
				var btnRecent = _factory.Create<ButtonProxy> ("MessengerWindow.grpNewConversation.btnRecent@");
				// Each tab button is disabled while its tab is shown, leaving the other three
				// clickable.
				btnRecent.Enabled = !(m_eNewConversationCurrentTab == ETabContacts.Recent);

				var btnAlliance = _factory.Create<ButtonProxy> ("MessengerWindow.grpNewConversation.btnAlliance@");
				btnAlliance.Enabled = !(m_eNewConversationCurrentTab == ETabContacts.Alliance);

				var btnFriends = _factory.Create<ButtonProxy> ("MessengerWindow.grpNewConversation.btnFriends@");
				btnFriends.Enabled = !(m_eNewConversationCurrentTab == ETabContacts.Friends);

				var btnIgnored = _factory.Create<ButtonProxy> ("MessengerWindow.grpNewConversation.btnIgnored@");
				btnIgnored.Enabled = !(m_eNewConversationCurrentTab == ETabContacts.Ignored);

				var swtParticipants = _factory.Create<SwitchProxy> ("MessengerWindow.grpNewConversation@swtParticipants");
				// The switch child is found by name, made from "grp" plus the enum name, for
				// example "grpFriends" for ETabContacts.Friends, so each tab needs a matching
				// child group.
				swtParticipants.SetCurrentIndexByChildName("grp"+m_eNewConversationCurrentTab);
			});
		}
		
		private void UpdateCreateButton()
		{
			if (Frontend.Version.UseOldVersion) {OldUpdateCreateButton(); return;}
			
			NuiManager.Instance.SendUpdate (_factory => {
				var btnCreate = _factory.Create<ButtonProxy> ("MessengerWindow.grpNewConversation.btnCreateConversation@");
        		// Only emptiness is checked here; the participant limit is checked when the button
        		// is pressed.
        		btnCreate.Enabled = m_NewConversationSelectedPlayer.Count > 0;
			});
		}
		
		/// <summary>
		/// Sets the selection switch on rows as the list box reports them visible, covering
		/// StartIndex up to StartIndex + Count - 1 of the named list. It uses the same three states
		/// as UpdateSelection: 2 for someone already in the channel in add mode, 0 for a current
		/// pick, and 1 otherwise.
		/// </summary>
		private void NewConversationOnVisibleItemsChanged(EventProperties _eventProperties)
		{
			if (Frontend.Version.UseOldVersion) {OldNewConversationOnVisibleItemsChanged(_eventProperties); return;}
			
			ListBoxVisibleItemsEventData eventData = (ListBoxVisibleItemsEventData)_eventProperties.Data;
			
			if (_eventProperties.SourceName == "vlbRecent")
			{
				NuiManager.Instance.SendUpdate(_factory =>
				                               {
				                               	for (int i = eventData.StartIndex; i < eventData.StartIndex + eventData.Count; i++)
				                               	{
				                               		// The list box proxy is looked up again for each
				                               		// row; the row index i is the same index used into
				                               		// the data behind that list.
				                               		SwitchProxy item = _factory.Create<VirtualListBoxProxy>("MessengerWindow.grpNewConversation.vlbRecent@").GetItem<SwitchProxy>(i, "swtSelection");
				                               		
				                               		if (!m_bNewConversationMode && CurrentChannel.Participants.Any(_participant => _participant.PlayerId == m_NewConversationRecentInteractionData[i].OtherPlayerId))
				                               		{
				                               			item.CurrentIndex = 2;
				                               		}
				                               		else
				                               		{
				                               			item.CurrentIndex = m_NewConversationSelectedPlayer.Any(_pair => _pair.Item1 == m_NewConversationRecentInteractionData[i].OtherPlayerId) ? 0 : 1;
				                               		}
				                               	}
				                               });
			}
			else if (_eventProperties.SourceName == "vlbAlliance")
			{
				NuiManager.Instance.SendUpdate(_factory =>
				                               {
				                               	for (int i = eventData.StartIndex; i < eventData.StartIndex + eventData.Count; i++)
				                               	{
				                               		SwitchProxy item = _factory.Create<VirtualListBoxProxy>("MessengerWindow.grpNewConversation.vlbAlliance@").GetItem<SwitchProxy>(i, "swtSelection");
				                               		
				                               		if (!m_bNewConversationMode && CurrentChannel.Participants.Any(_participant => _participant.PlayerId == m_NewConversationAllianceInteractionData[i].PlayerId))
				                               		{
				                               			item.CurrentIndex = 2;
				                               		}
				                               		else
				                               		{
				                               			item.CurrentIndex = m_NewConversationSelectedPlayer.Any(_pair => _pair.Item1 == m_NewConversationAllianceInteractionData[i].PlayerId) ? 0 : 1;
				                               		}
				                               	}
				                               });
			}
			else if (_eventProperties.SourceName == "vlbFriends")
			{
				NuiManager.Instance.SendUpdate(_factory =>
				                               {
				                               	for (int i = eventData.StartIndex; i < eventData.StartIndex + eventData.Count; i++)
				                               	{
				                               		SwitchProxy item = _factory.Create<VirtualListBoxProxy>("MessengerWindow.grpNewConversation.vlbFriends@").GetItem<SwitchProxy>(i, "swtSelection");
				                               		
				                               		if (!m_bNewConversationMode && CurrentChannel.Participants.Any(_participant => _participant.PlayerId == m_NewConversationFriendsRelationData[i].OtherPlayerId))
				                               		{
				                               			item.CurrentIndex = 2;
				                               		}
				                               		else
				                               		{
				                               			item.CurrentIndex = m_NewConversationSelectedPlayer.Any(_pair => _pair.Item1 == m_NewConversationFriendsRelationData[i].OtherPlayerId) ? 0 : 1;
				                               		}
				                               	}
				                               });
			}
			else if (_eventProperties.SourceName == "vlbParticipants")
			{
				NuiManager.Instance.SendUpdate(_factory =>
				                               {
				                               	for (int i = eventData.StartIndex; i < eventData.StartIndex + eventData.Count; i++)
				                               	{
				                               		
				                               	}
				                               });
			}
		}
		
		/// <summary>
		/// Redraws everything that depends on the selection: the title, the participant switch, the
		/// participant list and every row switch in the Recent, Alliance and Friends lists. Unlike
		/// the visible-items handler, it walks every data row and not only the visible ones.
		/// </summary>
		private void UpdateSelection()
		{
			if (Frontend.Version.UseOldVersion) {OldUpdateSelection(); return;}
			
			NuiManager.Instance.SendUpdate(_factory =>
			                               {
			                               	string[] names = m_NewConversationSelectedPlayer.Select((_pair) => _pair.Item2).ToArray();
			                               	
			                               	string text;
			                               	if (m_bNewConversationMode)
			                               	{
			                               		string listOfNames = String.Join(", ", names);
			                               		// String.Join of an empty selection gives an empty
			                               		// string, so with no picks the title falls back to
			                               		// the new-conversation text.
			                               		if (String.IsNullOrEmpty(listOfNames))
			                               		{
			                               			text = Localization.Translate("Messenger_NewConversation");
			                               		}
			                               		else
			                               		{
			                               			text = listOfNames;
			                               		}
			                               	}
			                               	else
			                               	{
			                               		string listOfNames = String.Join(", ", names);
			                               		// In add mode the title always uses the
			                               		// add-participants format, filled with an empty name
			                               		// list when nothing is picked.
			                               		text = Localization.TranslateFormat("Messenger_AddParticipants", listOfNames);
			                               	}
			                               	LabelProxy lblTitle =_factory.Create<LabelProxy>("MessengerWindow.grpNewConversation@lblTitle");
			                               	lblTitle.Text = text;
			                               	
			                               	SwitchProxy swtListOrButton = _factory.Create<SwitchProxy>(
			                               		"MessengerWindow.grpNewConversation.swtParticipantsList@");
			                               	// 1 shows the participant list once anything is
			                               	// picked; 0 is the empty state also set on activation
			                               	// and after create.
			                               	swtListOrButton.CurrentIndex = m_NewConversationSelectedPlayer.Count > 0 ? 1 : 0;
			                               	
			                               	VirtualListBoxProxy vlbParticipants = _factory.Create<VirtualListBoxProxy>("MessengerWindow.grpNewConversation.vlbParticipants@");
			                               	vlbParticipants.ItemCount = m_NewConversationSelectedPlayer.Count;
			                               	// The item count is set first so that rows 0 up to the
			                               	// selection count exist for
			                               	// NewConversationSetParticipants to fill.
			                               	NewConversationSetParticipants(vlbParticipants,
			                               	                               0,
			                               	                               m_NewConversationSelectedPlayer.Count);
			                               	
			                               	VirtualListBoxProxy vlbRecent = _factory.Create<VirtualListBoxProxy>("MessengerWindow.grpNewConversation.vlbRecent@");
			                               	for (int i = 0; i < m_NewConversationRecentInteractionData.Length; i++)
			                               	{
			                               		SwitchProxy btn = vlbRecent.GetItem<SwitchProxy>(i, "swtSelection");
			                               		
			                               		// State 2 marks players already in the channel; it
			                               		// is only used in add mode, where CurrentChannel is
			                               		// the channel being extended.
			                               		if (!m_bNewConversationMode && CurrentChannel.Participants.Any(_participant => _participant.PlayerId == m_NewConversationRecentInteractionData[i].OtherPlayerId))
			                               		{
			                               			btn.CurrentIndex = 2;
			                               		}
			                               		else
			                               		{
			                               			// 0 marks a current pick and 1 an unpicked row,
			                               			// matching the toggle in the button handler.
			                               			btn.CurrentIndex = m_NewConversationSelectedPlayer.Any(_pair => _pair.Item1 == m_NewConversationRecentInteractionData[i].OtherPlayerId) ? 0 : 1;
			                               		}
			                               	}
			                               	
			                               	
			                               	VirtualListBoxProxy vlbAlliance = _factory.Create<VirtualListBoxProxy>("MessengerWindow.grpNewConversation.vlbAlliance@");
			                               	for (int i = 0; i < m_NewConversationAllianceInteractionData.Count; i++)
			                               	{
			                               		SwitchProxy btn = vlbAlliance.GetItem<SwitchProxy>(i, "swtSelection");
			                               		
			                               		if (!m_bNewConversationMode && CurrentChannel.Participants.Any(_participant => _participant.PlayerId == m_NewConversationAllianceInteractionData[i].PlayerId))
			                               		{
			                               			btn.CurrentIndex = 2;
			                               		}
			                               		else
			                               		{
			                               			// Alliance rows are matched by PlayerId, unlike the
			                               			// other two lists, which use OtherPlayerId.
			                               			btn.CurrentIndex = m_NewConversationSelectedPlayer.Any(_pair => _pair.Item1 == m_NewConversationAllianceInteractionData[i].PlayerId) ? 0 : 1;
			                               		}
			                               	}
			                               	
			                               	VirtualListBoxProxy vlbFriends = _factory.Create<VirtualListBoxProxy>("MessengerWindow.grpNewConversation.vlbFriends@");
			                               	for (int i = 0; i < m_NewConversationFriendsRelationData.Count; i++)
			                               	{
			                               		SwitchProxy btn = vlbFriends.GetItem<SwitchProxy>(i, "swtSelection");
			                               		
			                               		if (!m_bNewConversationMode && CurrentChannel.Participants.Any(_participant => _participant.PlayerId == m_NewConversationFriendsRelationData[i].OtherPlayerId))
			                               		{
			                               			btn.CurrentIndex = 2;
			                               		}
			                               		else
			                               		{
			                               			// Friends rows follow the same rule, so all three
			                               			// lists show a player picked from any tab as
			                               			// selected.
			                               			btn.CurrentIndex = m_NewConversationSelectedPlayer.Any(_pair => _pair.Item1 == m_NewConversationFriendsRelationData[i].OtherPlayerId) ? 0 : 1;
			                               		}
			                               	}
			                               });
		}
	}
}
