/*
 * Drives three messenger window views by queuing changes through NuiManager.Instance.SendUpdate,
 * whose callback gets a ProxyFactory that finds widgets by path strings and sets their properties.
 * The contacts part loads recent, alliance, friend and ignored data into fields, fills four
 * virtual list boxes, and refills the visible rows on scroll. The general options part turns
 * stored settings into switch indexes and writes clicked switches back, then redraws. The new
 * conversation part keeps a shared list of selected (id, name) tuples,
 * m_NewConversationSelectedPlayer, capped together with the current channel's participants, and
 * either creates a group channel or adds participants.
 */
using System;
using System.Linq;
using Frontend.UI.Windows;
using SyraLin.Localization;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using Messenger.Shared;
using IChannel = MessengerFrontend.Data.IChannel;
using InteractionData = Messenger.InteractionData;

namespace MessengerFrontend
{
	public partial class MessengerWindow : IBtnBackBehaviour
	{
		/// switch the selected contacts tab
		private void ContactsViewTabSelected(ETabContacts _eNewTab)
		{
			// Returning on the same tab means no UI update is sent when nothing would change.
			if(m_eContactsCurrentTab == _eNewTab)
				return;

			m_eContactsCurrentTab = _eNewTab;

			// The lambda reads the field, not _eNewTab, so it draws whichever tab is current when
			// it runs.
			NuiManager.Instance.SendUpdate(_factory =>
			{
				ButtonProxy btnRecent = _factory.Create<ButtonProxy>("MessengerWindow.grpContacts.btnRecent@");
				// Only the active tab's button is disabled, so it can't be clicked again; the
				// other three stay enabled.
				btnRecent.Enabled = !(m_eContactsCurrentTab == ETabContacts.Recent);

				ButtonProxy btnAlliance = _factory.Create<ButtonProxy>("MessengerWindow.grpContacts.btnAlliance@");
				btnAlliance.Enabled = !(m_eContactsCurrentTab == ETabContacts.Alliance);

				ButtonProxy btnFriends = _factory.Create<ButtonProxy>("MessengerWindow.grpContacts.btnFriends@");
				btnFriends.Enabled = !(m_eContactsCurrentTab == ETabContacts.Friends);

				ButtonProxy btnIgnored = _factory.Create<ButtonProxy>("MessengerWindow.grpContacts.btnIgnored@");
				btnIgnored.Enabled = !(m_eContactsCurrentTab == ETabContacts.Ignored);

				SwitchProxy swtParticipants = _factory.Create<SwitchProxy>("MessengerWindow.grpContacts@swtParticipants");
				// The child name comes from the enum name, e.g. ETabContacts.Friends gives
				// "grpFriends", so each tab value shown here needs a child group named that way.
				swtParticipants.SetCurrentIndexByChildName("grp" + m_eContactsCurrentTab );
			});
		}

		/// Callback from the ui for changed scroll position.
		private void ContactsViewScrollPosChangedEventHandle(EventProperties _eventProperties)
		{
			// The cast expects a ListBoxVisibleItemsEventData payload; any other payload type
			// throws InvalidCastException.
			ListBoxVisibleItemsEventData eventData = (ListBoxVisibleItemsEventData)_eventProperties.Data;

			// The source name picks the list box and its data; an unknown name does nothing. The
			// end bound is StartIndex + Count, e.g. start 20 and count 8 pass 28.
			if(_eventProperties.SourceName == "vlbRecent")
			{
				NuiManager.Instance.SendUpdate(_factory =>
				{
					ContactsViewSetPlayerInfoRecent(_factory.Create<VirtualListBoxProxy>(kVlbRecent), eventData.StartIndex, eventData.StartIndex + eventData.Count);
				});
			}
			else if(_eventProperties.SourceName == "vlbAlliance")
			{
				NuiManager.Instance.SendUpdate(_factory =>
				{
					ContactsViewSetPlayerInfoAlliance(_factory.Create<VirtualListBoxProxy>(kVlbAlliance), eventData.StartIndex, eventData.StartIndex + eventData.Count);
				});
			}
			else if(_eventProperties.SourceName == "vlbFriends")
			{
				NuiManager.Instance.SendUpdate(_factory =>
				{
					ContactsViewSetPlayerInfoFriends(_factory.Create<VirtualListBoxProxy>(kVlbFriends), eventData.StartIndex, eventData.StartIndex + eventData.Count);
				});
			}
			else if(_eventProperties.SourceName == "vlbIgnored")
			{
				NuiManager.Instance.SendUpdate(_factory =>
				{
					ContactsViewSetPlayerInfoIgnored(_factory.Create<VirtualListBoxProxy>(kVlbIgnored), eventData.StartIndex, eventData.StartIndex + eventData.Count);
				});
			}
		}

		/// <summary>
		/// The old build's fill of the contacts' friends list.
		/// </summary>
		private void UpdateContactsViewFriendsVirtualListBox_600_4_000(ProxyFactory _factory)
		{
			// ItemCount is set from the friends data before the default item widgets are set and
			// the rows are filled.
			VirtualListBoxProxy vlbFriends = _factory.Create<VirtualListBoxProxy>("MessengerWindow.grpContacts.vlbFriends@");
			vlbFriends.ItemCount = m_ContactsViewFriendsRelationData.Count;

			LabelProxy lblPlayerName = vlbFriends.GetDefaultItem<LabelProxy>("lblPlayerName");
			lblPlayerName.Text = ""; // placeholder (for proper spacing)

			SwitchProxy swtIcon = vlbFriends.GetDefaultItem<SwitchProxy>("swtIcon");
			// The default item starts with the icon and time switches on child 0.
			swtIcon.CurrentIndex = 0;

			SwitchProxy swtTime = vlbFriends.GetDefaultItem<SwitchProxy>("swtTime");
			swtTime.CurrentIndex = 0;

			// Every row from 0 to Count is filled at once, unlike the recent and alliance lists,
			// which fill only the first ten.
			ContactsViewSetPlayerInfoFriends(vlbFriends, 0, m_ContactsViewFriendsRelationData.Count);

			SwitchProxy swtFriends = _factory.Create<SwitchProxy>("MessengerWindow.grpContacts@swtFriends");
			// Child 1 is shown when there is at least one friend and child 0 when the list is
			// empty.
			swtFriends.CurrentIndex = m_ContactsViewFriendsRelationData.Count > 0 ? 1 : 0;
		}

		/// <summary>
		/// The old build's fill of the contacts' ignored list.
		/// </summary>
		private void UpdateContactsViewIgnoredVirtualListBox_600_4_000(ProxyFactory _factory)
		{
			VirtualListBoxProxy vlbIgnored = _factory.Create<VirtualListBoxProxy>("MessengerWindow.grpContacts.vlbIgnored@");
			vlbIgnored.ItemCount = m_ContactsViewIgnoredRelationData.Count;

			LabelProxy lblPlayerName = vlbIgnored.GetDefaultItem<LabelProxy>("lblPlayerName");
			lblPlayerName.Text = ""; // placeholder (for proper spacing)

			SwitchProxy swtIcon = vlbIgnored.GetDefaultItem<SwitchProxy>("swtIcon");
			swtIcon.CurrentIndex = 0;

			SwitchProxy swtTime = vlbIgnored.GetDefaultItem<SwitchProxy>("swtTime");
			swtTime.CurrentIndex = 0;

			// As with friends, all ignored rows are filled here, not only the visible ones.
			ContactsViewSetPlayerInfoIgnored(vlbIgnored, 0, m_ContactsViewIgnoredRelationData.Count);

			SwitchProxy swtIgnored = _factory.Create<SwitchProxy>("MessengerWindow.grpContacts@swtIgnored");
			swtIgnored.CurrentIndex = m_ContactsViewIgnoredRelationData.Count > 0 ? 1 : 0;

			SwitchProxy swtIgnoredTabVisible = _factory.Create<SwitchProxy>("MessengerWindow.grpContacts.swtIgnoredTabVisible@");
			// The mapping is the reverse of swtIgnored: child 0 when the list has entries, child 1
			// when it is empty.
			swtIgnoredTabVisible.CurrentIndex = m_ContactsViewIgnoredRelationData.Count > 0 ? 0 : 1;
		}

		/// update contacts window data
		private void ContactsViewUpdateOld()
		{
			// The alliance, friends and ignored fills below don't use this callback's data, so
			// they are not held up by it.
			m_MessengerManager.GetRecentInteractions((interactionData)=>
			{
				// A null result becomes an empty array, so the sort and Length below still work.
				m_ContactsViewRecentInteractionData = interactionData ?? new InteractionData[0];
				// Sorted so the newest interaction comes first.
				m_ContactsViewRecentInteractionData = (m_ContactsViewRecentInteractionData).OrderByDescending(item => item.InteractionTime).ToArray();

				NuiManager.Instance.SendUpdate(_factory =>
				{
					VirtualListBoxProxy vlbRecent = _factory.Create<VirtualListBoxProxy>(kVlbRecent);
					vlbRecent.ItemCount = m_ContactsViewRecentInteractionData.Length;
					
					LabelProxy lblPlayerName = vlbRecent.GetDefaultItem<LabelProxy>(kLblPlayerName);
					lblPlayerName.Text = ""; // placeholder (for proper spacing)
					
					SwitchProxy swtIcon = vlbRecent.GetDefaultItem<SwitchProxy>(kSwtIcon);
					swtIcon.CurrentIndex = 0;
					
					SwitchProxy swtTime = vlbRecent.GetDefaultItem<SwitchProxy>(kSwtTime);
					swtTime.CurrentIndex = 0;

					// Only rows 0 to 10 are filled here, whatever ItemCount is; the scroll handler
					// fills other rows as they become visible.
					ContactsViewSetPlayerInfoRecent(vlbRecent, 0, 10);
				});
			});
			
			// The field is set before the update is queued, because the update lambda reads it.
			m_ContactsViewAllianceInteractionData = GetAllianceMembers();
			NuiManager.Instance.SendUpdate(_factory =>
			{
				VirtualListBoxProxy vlbAlliance = _factory.Create<VirtualListBoxProxy>(kVlbAlliance);
				vlbAlliance.ItemCount = m_ContactsViewAllianceInteractionData.Count;
				
				LabelProxy lblPlayerName = vlbAlliance.GetDefaultItem<LabelProxy>(kLblPlayerName);
				lblPlayerName.Text = ""; // placeholder (for proper spacing)
				
				SwitchProxy swtIcon = vlbAlliance.GetDefaultItem<SwitchProxy>(kSwtIcon);
				swtIcon.CurrentIndex = 0;

				SwitchProxy swtTime = vlbAlliance.GetDefaultItem<SwitchProxy>(kSwtTime);
				swtTime.CurrentIndex = 0;

				ContactsViewSetPlayerInfoAlliance(vlbAlliance, 0, 10);
			});

			m_ContactsViewFriendsRelationData = GetPlayersWithRelation(EPlayerRelationType.Friend);
			// The method is passed as the update callback; it reads
			// m_ContactsViewFriendsRelationData, which is assigned just above.
			NuiManager.Instance.SendUpdate(UpdateContactsViewFriendsVirtualListBox_600_4_000);

			
			m_ContactsViewIgnoredRelationData = GetPlayersWithRelation(EPlayerRelationType.Ignore);
			// The same order holds here: data first, then the update that reads it.
			NuiManager.Instance.SendUpdate(UpdateContactsViewIgnoredVirtualListBox_600_4_000);
		}
	}

	// This is part of the GeneralOptions
	public partial class MessengerWindow : IBtnBackBehaviour
	{
		/// switch states for gui options based on loaded settings
		private void GeneralOptionsViewUpdateOld()
		{
			// Each setting maps to a switch index: 1 or 0 while notifications are on, 3 or 2 while
			// they are off. The stored value stays visible either way. Example:
			// NotificationsAddedToNewGroupChannelEnabled true with NotificationsEnabled false
			// gives index 3.
			NuiManager.Instance.SendUpdate(factory => {
				SwitchProxy swtBlockStrangers = factory.Create<SwitchProxy>("MessengerWindow.grpGeneralOptions@tbBlockStrangers.swtStates");
				swtBlockStrangers.CurrentIndex = BlockStrangersEnabled ? 1 : 0;
				
				SwitchProxy swtProfanityFilter = factory.Create<SwitchProxy>("MessengerWindow.grpGeneralOptions@tbProfanityFilter.swtStates");
				swtProfanityFilter.CurrentIndex = ProfanityFilterEnabled ? 1 : 0;
				
				SwitchProxy swtAllChannels = factory.Create<SwitchProxy>("MessengerWindow.grpGeneralOptions@tbAllChannels.swtStates");
				SwitchProxy swtGroupChannel = factory.Create<SwitchProxy>("MessengerWindow.grpGeneralOptions@tbAddedToGroupChannel.swtStates");
				SwitchProxy swtNewConversation = factory.Create<SwitchProxy>("MessengerWindow.grpGeneralOptions@tbNewPrivateConversation.swtStates");
				SwitchProxy swtDefaultGroupChannel = factory.Create<SwitchProxy>("MessengerWindow.grpGeneralOptions@tbGroupChannelDefault.swtStates");
				SwitchProxy swtDefaultConversation = factory.Create<SwitchProxy>("MessengerWindow.grpGeneralOptions@tbPrivateChannelDefault.swtStates");

				// The master setting also decides whether the four dependent toggle buttons can be
				// clicked.
				if(NotificationsEnabled)
				{
					swtAllChannels.CurrentIndex = 1;
					swtGroupChannel.CurrentIndex = NotificationsAddedToNewGroupChannelEnabled ? 1 : 0;
					swtNewConversation.CurrentIndex = NotificationsAddedToNewConversationEnabled ? 1 : 0;
					swtDefaultGroupChannel.CurrentIndex = NotificationsNewGroupChannelDefaultEnabled ? 1 : 0;
					swtDefaultConversation.CurrentIndex = NotificationsNewConversationDefaultEnabled ? 1 : 0;

					ButtonProxy tbGroupChannelNotification = factory.Create<ButtonProxy>("MessengerWindow.grpGeneralOptions@tbAddedToGroupChannel");
					ButtonProxy tbConversationNotification = factory.Create<ButtonProxy>("MessengerWindow.grpGeneralOptions@tbNewPrivateConversation");
					ButtonProxy tbGroupChannelDefault = factory.Create<ButtonProxy>("MessengerWindow.grpGeneralOptions@tbGroupChannelDefault");
					ButtonProxy tbConversationDefault = factory.Create<ButtonProxy>("MessengerWindow.grpGeneralOptions@tbPrivateChannelDefault");

					tbGroupChannelNotification.Enabled = true;
					tbConversationNotification.Enabled = true;
					tbGroupChannelDefault.Enabled = true;
					tbConversationDefault.Enabled = true;

				}
				else
				{
					swtAllChannels.CurrentIndex = 0;
					swtGroupChannel.CurrentIndex = NotificationsAddedToNewGroupChannelEnabled ? 3 : 2;
					swtNewConversation.CurrentIndex = NotificationsAddedToNewConversationEnabled ? 3 : 2;
					swtDefaultGroupChannel.CurrentIndex = NotificationsNewGroupChannelDefaultEnabled ? 3 : 2;
					swtDefaultConversation.CurrentIndex = NotificationsNewConversationDefaultEnabled ? 3 : 2;
					
					ButtonProxy tbGroupChannelNotification = factory.Create<ButtonProxy>("MessengerWindow.grpGeneralOptions@tbAddedToGroupChannel");
					ButtonProxy tbConversationNotification = factory.Create<ButtonProxy>("MessengerWindow.grpGeneralOptions@tbNewPrivateConversation");
					ButtonProxy tbGroupChannelDefault = factory.Create<ButtonProxy>("MessengerWindow.grpGeneralOptions@tbGroupChannelDefault");
					ButtonProxy tbConversationDefault = factory.Create<ButtonProxy>("MessengerWindow.grpGeneralOptions@tbPrivateChannelDefault");

					tbGroupChannelNotification.Enabled = false;
					tbConversationNotification.Enabled = false;
					tbGroupChannelDefault.Enabled = false;
					tbConversationDefault.Enabled = false;
				}

				// The first alliance channel in m_Channels is used, or null when there is none.
				IChannel allianceChannel = m_Channels.FirstOrDefault(c => c.ChannelType == EChannelType.AllianceChannel);
				SwitchProxy swtGroupNameVisible = factory.Create<SwitchProxy>("MessengerWindow.grpGeneralOptions@swtAllianceChannelButtonVisible");
				
				// With no alliance channel, the switch shows child 1 and the lambda returns, so
				// the alliance notification widgets are left as they are.
				if(allianceChannel == null)
				{
					swtGroupNameVisible.CurrentIndex = 1;
					return;
				}
				else
				{
					swtGroupNameVisible.CurrentIndex = 0;
				
					SwitchProxy swtAllianceChannelNotification = factory.Create<SwitchProxy>("MessengerWindow.grpGeneralOptions@tbAllianceChannelNotification.swtStates");
					ButtonProxy tbAllianceChannelNotification = factory.Create<ButtonProxy>("MessengerWindow.grpGeneralOptions@tbAllianceChannelNotification");
					if(NotificationsEnabled)
					{
						// The alliance toggle reads the channel's own PushNotificationsEnabled but
						// uses the same 1/0 and 3/2 scheme as the other settings.
						swtAllianceChannelNotification.CurrentIndex = allianceChannel.PushNotificationsEnabled ? 1 : 0;
						tbAllianceChannelNotification.Enabled = true;
					}
					else
					{
						swtAllianceChannelNotification.CurrentIndex = allianceChannel.PushNotificationsEnabled ? 3 : 2;
						tbAllianceChannelNotification.Enabled = false;
					}
				}
			});
		}

		/// save state of the switches that are referring to bool values
		private void GeneralOptionsViewSwitchProxyCallback(EventProperties _eventProperties)
		{
			ChoiceEventData eventData = (ChoiceEventData)_eventProperties.Data;
			// Only index 1 counts as enabled; index 0 and any other index give false.
			bool enabled = eventData.Index == 1;

			if(_eventProperties.SourceName == "tbBlockStrangers")
			{
				SetBlockStrangers(enabled);
			}
			else if(_eventProperties.SourceName == "tbAllianceChannelNotification")
			{
				// The alliance channel is looked up again; if there is none, the click changes no
				// setting.
				IChannel allianceChannel = m_Channels.FirstOrDefault(c => c.ChannelType == EChannelType.AllianceChannel);
				if(allianceChannel != null)
				{
					allianceChannel.PushNotificationsEnabled = enabled;
				}
			}
			else if(_eventProperties.SourceName == "tbAddedToGroupChannel")
			{
				NotificationsAddedToNewGroupChannelEnabled = enabled;
			}
			else if(_eventProperties.SourceName == "tbNewPrivateConversation")
			{
				NotificationsAddedToNewConversationEnabled = enabled;
			}
			else if(_eventProperties.SourceName == "tbGroupChannelDefault")
			{
				NotificationsNewGroupChannelDefaultEnabled = enabled;
			}
			else if(_eventProperties.SourceName == "tbPrivateChannelDefault")
			{
				NotificationsNewConversationDefaultEnabled = enabled;
			}
			else if(_eventProperties.SourceName == "tbProfanityFilter")
			{
				ProfanityFilterEnabled = enabled;
			}
			else if(_eventProperties.SourceName == "tbAllChannels")
			{
				// Turning the master switch off while it is on first asks for confirmation. The
				// answer is inverted: confirming (true) calls SetNotificationsEnabled(false),
				// while declining calls it with true. Every other case, including off while
				// already off, calls SetNotificationsEnabled(true).
				if(!enabled && NotificationsEnabled)
				{
					string title = Localization.Translate("Messenger_DisableChannelPNConfirmationTitle");
					string text = Localization.Translate("Messenger_DisableChannelPNConfirmationDescription");
					string confirmBtnText = Localization.Translate("Messenger_OK");

					OpenConfirmationWindow(title, text, confirmBtnText, result =>
					{
						SetNotificationsEnabled(!result);
					});
				}
				else
				{
					SetNotificationsEnabled(true);
				}
			}
			
			// The redraw runs for every source name, known or not, so the switches are rebuilt
			// from the stored settings.
			GeneralOptionsViewUpdate();
		}
	}

	// This is part of the NewConversation
	public partial class MessengerWindow : IBtnBackBehaviour
	{
		/// set title and tabs, then update window data
		private void NewConversationViewShow()
		{			
			// True means a new conversation is being started. False means participants are being
			// added to CurrentChannel, so that branch reads CurrentChannel.Name and needs
			// CurrentChannel to be set.
			if(m_bNewConversationMode)
			{
				NuiManager.Instance.SendUpdate(_factory =>
				{
					LabelProxy lblMsg = _factory.Create<LabelProxy>(kLblNewConversationTitle);
					lblMsg.Text = Localization.Translate("Messenger_NewConversation");
				});
			}
			else
			{
				NuiManager.Instance.SendUpdate(_factory =>
				{
					LabelProxy lblMsg = _factory.Create<LabelProxy>("MessengerWindow.grpNewConversation@lblTitle");			
					lblMsg.Text = Localization.TranslateFormat("Messenger_AddParticipants", CurrentChannel.Name);

					SwitchProxy swtParticipantsList = _factory.Create<SwitchProxy>("MessengerWindow.grpNewConversation.swtParticipantsList@");
					swtParticipantsList.CurrentIndex = 0;

					ScrollGroupProxy scrParticipants = _factory.Create<ScrollGroupProxy>("MessengerWindow.grpNewConversation.scrParticipants@");
					// The participants scroll group is moved to its end when adding to an existing
					// channel.
					scrParticipants.ScrollToEnd();
				});
			}

			// The tabs are set up only while no tab is chosen yet, so reopening the view keeps the
			// last tab.
			if(m_eNewConversationCurrentTab == ETabContacts.None) NewConversationUpdateTabs(false);
			
			NewConversationViewUpdate();
		}
		
		/// Callback from the ui for clicked a button.
		private bool NewConversationBtnClickedHandle(EventProperties _eventProperties)
		{
			// The button payload's Tag is parsed below as a row or selection index.
			ButtonEventData eventData = (ButtonEventData)_eventProperties.Data;

			// The back button returns true only when it opens the confirmation dialog. Otherwise
			// control falls through to the final return false, and this method leaves the event
			// unhandled.
			if (_eventProperties.SourceName == "btnBack")
			{
				if (m_bNewConversationMode && m_NewConversationSelectedPlayer.Count > 0)
				{
					// The confirmation dialog is shown with an empty title.
					string title = "";
					string text = Localization.Translate("Messenger_ConfirmQuitAddParticipants");
					string confirmBtnText = Localization.Translate("Messenger_OK");

					OpenConfirmationWindow(title, text, confirmBtnText, result =>
					{
						if (result)
						{
							// On confirm, the view goes back to the last view and only then is the
							// selection cleared.
							SwitchToView(m_eLastView);
							m_NewConversationSelectedPlayer.Clear();
						}
					});
					return true;
				}
			}
			else if (_eventProperties.SourceName == "btnCreateConversation")
			{
				// With no CurrentChannel, as for a brand new conversation, there are no existing
				// participants to count.
				int participantNum = CurrentChannel == null ? 0 : CurrentChannel.Participants.Count;
				int playerToCreateCount = m_NewConversationSelectedPlayer.Count;

				if (playerToCreateCount > 0)
				{
					// Selected players plus current participants may reach at most
					// ChannelMaxParticipants - 1, leaving room for the own player. Example: with a
					// limit of 10 and 3 participants, at most 6 more can be chosen, since 3 + 7 =
					// 10 fails the test.
					if (playerToCreateCount + participantNum <= MessengerConfig.ChannelMaxParticipants-1) // -1 for own player
					{
						// Only the player ids are sent; the names in Item2 serve the selection
						// display.
						long[] dbIds = m_NewConversationSelectedPlayer.Select(item => item.Item1).ToArray();

						if(m_bNewConversationMode)
						{
							// When the channel is created, the callback clears the selection. If
							// the channel then holds only the own player, it leaves that channel
							// and returns to the channel list.
							m_MessengerManager.CreateGroupConversationChannel(dbIds, null, OnChannelCreatedCallback, channelId =>
							{
								if(m_NewConversationSelectedPlayer.Count > 0)
								{
									m_NewConversationSelectedPlayer.Clear();
								}
								IChannel channel = m_Channels.FirstOrDefault(c => c.Id == channelId);
								if (channel != null && channel.Participants.Count == 1 && channel.Participants[0].PlayerId == OwnPlayerId)
								{
									m_MessengerManager.LeaveChannel(channel.Id, () =>
									{
										SwitchToView(EView.ChannelList);
									});
								}
							});
						}
						else
						{
							// Adding participants sends the ids, returns to the channel view,
							// clears the selection and sets m_bNewConversationMode back to true,
							// so the next opening of this view starts a new conversation.
							m_MessengerManager.AddParticipants(CurrentChannel.Id, dbIds);
							SwitchToView(EView.Channel);	
							m_NewConversationSelectedPlayer.Clear();
							m_bNewConversationMode = true;
						}

						// Both creation paths reset the back button switch to child 0.
						NuiManager.Instance.SendUpdate(_factory =>
						{
							SwitchProxy swtBackButton = _factory.Create<SwitchProxy>(kSwtBackButton);
							swtBackButton.CurrentIndex = 0;
						});
					}
					else
					{
						// Over the limit, nothing is sent and the selection is kept, so the user
						// can deselect players.
						ShowErrorText(Localization.Translate("Messenger_ErrorAddParticipantsMaxLimitReached"), "MsgrCodeRed");
					}
				}

				// With an empty selection the click does nothing but still counts as handled.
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
				int index;
				
				int participantNum = CurrentChannel == null ? 0 : CurrentChannel.Participants.Count;
				// The count already includes the existing participants. A player can be added only
				// while it is below ChannelMaxParticipants - 1. Example: limit 10, 3 participants
				// and 5 selected gives 8 < 9, so a sixth is added, making 9, which matches the
				// create button's test.
				int playerToCreateCount = participantNum + m_NewConversationSelectedPlayer.Count;

				// The Tag is the row index into the data of the list the click came from. A Tag
				// that doesn't parse skips the toggle and refresh but still returns true.
				if(int.TryParse(eventData.Tag, out index))
				{
					// Only the recent, alliance and friends lists toggle a selection; a click from
					// any other path just refreshes the create button and selection.
					if(_eventProperties.SourcePath.Contains("vlbRecent"))
					{
						// When adding to an existing channel, clicking someone already in it
						// returns at once, without a toggle or refresh.
						if(!m_bNewConversationMode)
						{
							if(CurrentChannel.Participants.Any(participant => participant.PlayerId == m_NewConversationRecentInteractionData[index].OtherPlayerId))
								return true;
						}
						
						// A click toggles the player: an already selected player is removed
						// (RemoveAll removes every matching entry), otherwise they are added if
						// there is room.
						if(m_NewConversationSelectedPlayer.Any(other => other.Item1 == m_NewConversationRecentInteractionData[index].OtherPlayerId))
						{
							m_NewConversationSelectedPlayer.RemoveAll(other => other.Item1 == m_NewConversationRecentInteractionData[index].OtherPlayerId);
						}
						else
						{
							// The limit applies only to additions; removing a player is always
							// allowed.
							if (playerToCreateCount < MessengerConfig.ChannelMaxParticipants - 1) // -1 for own player
							{
								m_NewConversationSelectedPlayer.Add(new Tuple<long, string>(m_NewConversationRecentInteractionData [index].OtherPlayerId, m_NewConversationRecentInteractionData [index].OtherPlayerName));			
							}
							else
							{
								ShowErrorText(Localization.Translate("Messenger_ErrorAddParticipantsMaxLimitReached"), "MsgrCodeRed");
							}
						}
					}
					else if(_eventProperties.SourcePath.Contains("vlbAlliance"))
					{
						if(!m_bNewConversationMode)
						{
							// Existing channel members are ignored the same way, matched on the
							// alliance data's PlayerId.
							if (CurrentChannel.Participants.Any(participant => participant.PlayerId == m_NewConversationAllianceInteractionData[index].PlayerId))
								return true;
						}

						// Toggle as for recent, keyed on PlayerId and PlayerName.
						if(m_NewConversationSelectedPlayer.Any(other => other.Item1 == m_NewConversationAllianceInteractionData[index].PlayerId))
						{
							m_NewConversationSelectedPlayer.RemoveAll(other => other.Item1 == m_NewConversationAllianceInteractionData[index].PlayerId);
						}
						else
						{
							if (playerToCreateCount < MessengerConfig.ChannelMaxParticipants - 1) // -1 for own player
							{
								m_NewConversationSelectedPlayer.Add(new Tuple<long, string>(m_NewConversationAllianceInteractionData [index].PlayerId, m_NewConversationAllianceInteractionData [index].PlayerName));			
							}
							else
							{
								ShowErrorText(Localization.Translate("Messenger_ErrorAddParticipantsMaxLimitReached"), "MsgrCodeRed");
							}
						}
					}
					else if(_eventProperties.SourcePath.Contains("vlbFriends"))
					{
						if(!m_bNewConversationMode)
						{
							// Friends use OtherPlayerId, as recent interactions do.
							if (CurrentChannel.Participants.Any(participant => participant.PlayerId == m_NewConversationFriendsRelationData[index].OtherPlayerId))
								return true;
						}
						
						if(m_NewConversationSelectedPlayer.Any(other => other.Item1 == m_NewConversationFriendsRelationData[index].OtherPlayerId))
						{
							m_NewConversationSelectedPlayer.RemoveAll(other => other.Item1 == m_NewConversationFriendsRelationData[index].OtherPlayerId);
						}
						else
						{
							if (playerToCreateCount < MessengerConfig.ChannelMaxParticipants - 1) // -1 for own player
							{
								m_NewConversationSelectedPlayer.Add(new Tuple<long, string>(m_NewConversationFriendsRelationData [index].OtherPlayerId, m_NewConversationFriendsRelationData [index].OtherPlayerName));			
							}
							else
							{
								ShowErrorText(Localization.Translate("Messenger_ErrorAddParticipantsMaxLimitReached"), "MsgrCodeRed");
							}
						}
					}
	
					// Both refreshes run after any toggle, including a refused addition.
					UpdateCreateButton();
					UpdateSelection();
				}
				return true;
			}
			else if (_eventProperties.SourceName == "btnParticipant")
			{
				int index;
				// Here the Tag indexes the selection list itself, not a contacts list. The player
				// info event fires only if something has subscribed to it.
				if(int.TryParse(eventData.Tag, out index))
				{
					if(OnShowPlayerInformation != null)
						OnShowPlayerInformation(m_NewConversationSelectedPlayer[index].Item1, EMessengerContextAction.None);
				}
				return true;
			}
			else if (_eventProperties.SourceName == "btnRemoveParticipant")
			{
				int index;
				if(int.TryParse(eventData.Tag, out index))
				{
					// Removing an entry shifts every later one down by one, and the selection
					// display is redrawn right away.
					m_NewConversationSelectedPlayer.RemoveAt(index);
					UpdateSelection();
				}
				return true;
			}
			// False is returned for unknown sources and for a back press that needed no
			// confirmation.
			return false;
		}

		/// switch the selected new conversation tab
		private void NewConversationTabSelected(ETabContacts _eNewTab)
		{
			// Mirrors the contacts tab switch, but keeps its own current tab and uses the
			// grpNewConversation widgets.
			if(m_eNewConversationCurrentTab == _eNewTab)
				return;

			m_eNewConversationCurrentTab = _eNewTab;
			
			NuiManager.Instance.SendUpdate(_factory =>
			{
				ButtonProxy btnRecent = _factory.Create<ButtonProxy>("MessengerWindow.grpNewConversation.btnRecent@");
				// The active tab's button is disabled; the others stay enabled.
				btnRecent.Enabled = !(m_eNewConversationCurrentTab == ETabContacts.Recent);
				
				ButtonProxy btnAlliance = _factory.Create<ButtonProxy>("MessengerWindow.grpNewConversation.btnAlliance@");
				btnAlliance.Enabled = !(m_eNewConversationCurrentTab == ETabContacts.Alliance);
				
				ButtonProxy btnFriends = _factory.Create<ButtonProxy>("MessengerWindow.grpNewConversation.btnFriends@");
				btnFriends.Enabled = !(m_eNewConversationCurrentTab == ETabContacts.Friends);
				
				ButtonProxy btnIgnored = _factory.Create<ButtonProxy>("MessengerWindow.grpNewConversation.btnIgnored@");
				btnIgnored.Enabled = !(m_eNewConversationCurrentTab == ETabContacts.Ignored);

				SwitchProxy swtParticipants = _factory.Create<SwitchProxy>("MessengerWindow.grpNewConversation@swtParticipants");
				// The child is chosen by name, e.g. ETabContacts.Alliance gives "grpAlliance".
				swtParticipants.SetCurrentIndexByChildName("grp" + m_eNewConversationCurrentTab);
			});
		}
	}
}
