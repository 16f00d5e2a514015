/*
 * Holds the messenger window's public state, the player's messenger settings and the behaviour of
 * the channel view. Each settings setter does nothing when the value is unchanged. Otherwise most
 * of them raise PlayerConfigSet with their own config key, and the profanity setter also
 * re-renders. The CurrentChannel setter pairs StopViewingChannel and StartViewingChannel calls on
 * m_MessengerManager. Channel view methods hand off to their Legacy counterparts when
 * Frontend.Version.UseOldVersion is set. Otherwise they queue widget changes through
 * NuiManager.Instance.SendUpdate, finding proxies by path string.
 */
using System;
using System.Collections.Generic;
using Frontend;
using Frontend.UI;
using Frontend.UI.Windows;
using SyraLin.Math;
using MessengerFrontend.Data;
using Messenger.Shared;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using Newtonsoft.Json;
using Simulation;
using SimulationShared;

namespace MessengerFrontend
{
	public partial class MessengerWindow : IBtnBackBehaviour
	{
		#region public declarations
		public SyraLin.Math.BoundingRect WindowRect { get; private set; }
		public float WindowWidth { get; private set; }
		/// <summary>
		/// Write-only: the value lands in m_fWindowHeight and there is no getter.
		/// </summary>
		private float WindowHeight { set { m_fWindowHeight = value; } }

		/// <summary>
		/// m_IsOpenChanged fires only on a real change, so setting true twice notifies once.
		/// </summary>
		public bool IsOpen {
			get { return m_bIsOpen; }
			set
			{
				if (m_bIsOpen == value)
					return;

				m_bIsOpen = value;
				if (m_IsOpenChanged != null)
					m_IsOpenChanged();
			}
		}

		/// <summary>
		/// These events wrap private delegates so the setters below can invoke them directly; with
		/// no subscribers the null checks make the calls silent.
		/// </summary>
		public event Action<EClientConfigKey, bool> PlayerConfigSet {
			add { m_PlayerConfigSet += value; }
			remove { m_PlayerConfigSet -= value; }
		}
		public event Action<string, object> LocalConfigSet {
			add { m_LocalConfigSet += value; }
			remove { m_LocalConfigSet -= value; }
		}
		public event Action AllianceJoinCreateButtonClicked {
			add { m_AllianceJoinCreateButtonClicked += value; }
			remove { m_AllianceJoinCreateButtonClicked -= value; }
		}

		public event Action MessageSend {
			add { m_MessageSend += value; }
			remove { m_MessageSend -= value; }
		}
		public event Action MessageReceived {
			add { m_MessageReceived += value; }
			remove { m_MessageReceived -= value; }
		}

		/// <summary>
		/// The setter is private, unlike the other settings, and reports under
		/// MessengerPushNotifications.
		/// </summary>
		public bool NotificationsEnabled {
			get { return m_bNotificationsEnabled; }
			private set
			{
				if (m_bNotificationsEnabled == value)
					return;

				m_bNotificationsEnabled = value;
				if (m_PlayerConfigSet != null)
					m_PlayerConfigSet(EClientConfigKey.MessengerPushNotifications, value);
			}
		}

		public bool NotificationsAddedToNewConversationEnabled {
			get { return m_bNotificationsAddedToNewConversationEnabled; }
			set
			{
				if (m_bNotificationsAddedToNewConversationEnabled == value)
					return;

				m_bNotificationsAddedToNewConversationEnabled = value;
				if (m_PlayerConfigSet != null)
					m_PlayerConfigSet(EClientConfigKey.PNMessengerNewConversation, value);
			}
		}

		public bool NotificationsAddedToNewGroupChannelEnabled {
			get { return m_bNotificationsAddedToNewGroupChannelEnabled; }
			set
			{
				if (m_bNotificationsAddedToNewGroupChannelEnabled == value)
					return;

				m_bNotificationsAddedToNewGroupChannelEnabled = value;
				if (m_PlayerConfigSet != null)
					m_PlayerConfigSet(EClientConfigKey.PNMessengerNewGroupChat, value);
			}
		}

		public bool NotificationsNewConversationDefaultEnabled {
			get { return m_bNotificationsNewConversationDefaultEnabled; }
			set
			{
				if (m_bNotificationsNewConversationDefaultEnabled == value)
					return;

				m_bNotificationsNewConversationDefaultEnabled = value;
				if (m_PlayerConfigSet != null)
					m_PlayerConfigSet(EClientConfigKey.PNMessengerConversationChannelDefault, value);
			}
		}

		public bool NotificationsNewGroupChannelDefaultEnabled {
			get { return m_bNotificationsNewGroupChannelDefaultEnabled; }
			set
			{
				if (m_bNotificationsNewGroupChannelDefaultEnabled == value)
					return;

				m_bNotificationsNewGroupChannelDefaultEnabled = value;
				if (m_PlayerConfigSet != null)
					m_PlayerConfigSet(EClientConfigKey.PNMessengerGroupChatChannelDefault, value);
			}
		}

		public bool BlockStrangersEnabled {
			get { return m_bBlockStrangers; }
			set
			{
				if (m_bBlockStrangers == value)
					return;

				m_bBlockStrangers = value;
				if (m_PlayerConfigSet != null)
					m_PlayerConfigSet(EClientConfigKey.MessengerBlockStrangers, value);
			}
		}

		/// <summary>
		/// Besides reporting the key, this switches the static MessageFilterActive flag and calls
		/// UpdateCurrentView so shown messages are redrawn under the new filter state.
		/// </summary>
		public bool ProfanityFilterEnabled {
			get { return m_bProfanityFilterEnabled; }
			set
			{
				if (m_bProfanityFilterEnabled == value)
					return;

				m_bProfanityFilterEnabled = value;
				if (m_PlayerConfigSet != null)
					m_PlayerConfigSet(EClientConfigKey.MessengerProfanityFilterEnabled, m_bProfanityFilterEnabled);

				MessengerProfanityFilter.MessageFilterActive = m_bProfanityFilterEnabled;
				UpdateCurrentView();
			}
		}

		/// <summary>
		/// This and the next two settings only store the value; no PlayerConfigSet is raised for
		/// them.
		/// </summary>
		public bool CanReceiveMessagesEnabled {
			get { return m_bCanReceiveMessagesEnabled; }
			set
			{
				if (m_bCanReceiveMessagesEnabled == value)
					return;

				m_bCanReceiveMessagesEnabled = value;
			}
		}

		public bool CanJoinCreateAlliancesEnabled {
			get { return m_bCanJoinCreateAlliancesEnabled; }
			set
			{
				if (m_bCanJoinCreateAlliancesEnabled == value)
					return;

				m_bCanJoinCreateAlliancesEnabled = value;
			}
		}

		public bool CanShowOtherPlayers {
			get { return m_bCanShowOtherPlayers; }
			set
			{
				if (m_bCanShowOtherPlayers == value)
					return;

				m_bCanShowOtherPlayers = value;
			}
		}
		#endregion

		#region private declarations
		/// <summary>
		/// Setting a channel with the same Id as the current one only swaps the reference, so the
		/// manager is not told to stop and restart viewing the same channel.
		/// </summary>
		IChannel CurrentChannel {
			get { return m_CurrentChannel; }
			set
			{
				// Unregister from the current channel and register at the new.
				if ((m_CurrentChannel != null) && (value != null) && (m_CurrentChannel.Id == value.Id))
				{
					m_CurrentChannel = value;
					return;
				}

				// Stop is called before the field is overwritten so the manager receives the old
				// channel; start then gets the new one, and null skips either side.
				if (m_CurrentChannel != null)
					m_MessengerManager.StopViewingChannel(m_CurrentChannel);

				m_CurrentChannel = value;

				if (m_CurrentChannel != null)
					m_MessengerManager.StartViewingChannel(m_CurrentChannel);
			}
		}
		#endregion

		#region channel view
		private void ChannelViewActivate()
		{
			if (Frontend.Version.UseOldVersion)
			{
				ChannelViewActivateLegacy();
				return;
			}

			// The queued update reads CurrentChannel.Name and Input, so a channel must be set
			// before activation.
			NuiManager.Instance.SendUpdate(_factory =>
			{
				LabelProxy channelName = _factory.Create<LabelProxy>("MessengerWindow.grpChannel@lblChannelName");
				channelName.Text = CurrentChannel.Name;

				ChannelViewUpdateFooterVisibility(_factory);

				ScrollGroupProxy scrollGroup = _factory.Create<ScrollGroupProxy>("MessengerWindow.grpChannel.scrMessages@");
				scrollGroup.ScrollToEnd();

				VirtualListBoxProxy messageList = _factory.Create<VirtualListBoxProxy>("MessengerWindow.grpChannel.vlbMessages@");
				// The list is emptied here; ChannelViewUpdate below sets the real item count.
				messageList.ItemCount = 0;

				SwitchProxy loadingSwitch = _factory.Create<SwitchProxy>("MessengerWindow.grpChannel@swtLoadingGroup");
				// Index 0 shows the loading group while messages are being fetched, index 1 the
				// normal content.
				loadingSwitch.CurrentIndex = CurrentChannel.IsFetchingMessages ? 0 : 1;

				TextBoxProxy messageInput = _factory.Create<TextBoxProxy>("MessengerWindow.grpChannel.txtMessage@");
				messageInput.ActionButtonType = KeyboardActionButtonType.Send;
				messageInput.ActionButtonText = SyraLin.Localization.Localization.Translate("Messenger_KeyboardSendButton");
				messageInput.KeyboardType = KeyboardType.Default;
				messageInput.MaxTextLength = MessengerConfig.MessageMaxContentLength;
				// Restores the draft that ChannelViewOnTextChanged keeps per channel.
				messageInput.Text = CurrentChannel.Input;
			});

			// Clearing the stored range makes ChannelViewUpdateVisibileReadStatus use the whole
			// list until vlbMessages reports visible items again.
			m_ChannelViewVisibleItemsRange = null;
			ChannelViewUpdate();
		}

		public void ChannelViewDeactivate()
		{
			if (Frontend.Version.UseOldVersion)
			{
				ChannelViewDeactivateLegacy();
				return;
			}

			// Only when the keyboard is up in the channel view: close it, run the slide-out
			// layout, then clear the flag.
			if (m_bKeyboardOpen && m_eCurrentView == EView.Channel)
			{
				NuiManager.Instance.SendUpdate(ChannelViewCloseKeyboard);
				ChannelViewOnKeyboardSlideOut();
				m_bKeyboardOpen = false;
			}
		}

		private void ChannelViewUpdate()
		{
			// Without a channel there is nothing to show, so the view falls back to the channel
			// list.
			if (CurrentChannel == null)
			{
				SwitchToView(EView.ChannelList);
				return;
			}

			ChannelViewUpdateMessages();

			// Unread messages are reset only after the messages have been queued for display.
			if (CurrentChannel != null && CurrentChannel.NumUnreadMessages > 0)
				CurrentChannel.ResetNumUnreadMessages();
		}

		private void ChannelViewUIUpdate()
		{
			if (Frontend.Version.UseOldVersion)
			{
				ChannelViewUIUpdateLegacy();
				return;
			}

			DateTime now = DateTime.UtcNow;
			// Throttled refresh: with an interval of 5, calls within 5 seconds of the last refresh
			// do nothing, and exactly 5 seconds does not qualify either because the test is
			// strictly greater.
			if ((now - m_LastTickTime).TotalSeconds > m_iUIUpdateInterval)
			{
				NuiManager.Instance.SendUpdate(_factory =>
				{
					VirtualListBoxProxy messageList = _factory.Create<VirtualListBoxProxy>("MessengerWindow.grpChannel.vlbMessages@");
					ChannelViewSetMessages(messageList, 0, CurrentChannel.Messages.Count, true);
				});
				m_LastTickTime = DateTime.UtcNow;
			}
		}

		/// <summary>
		/// Returns true when the click was handled here and false otherwise. btnClose and btnBack
		/// on a channel with a non-negative Id fall through to false.
		/// </summary>
		private bool ChannelViewOnButtonClicked(EventProperties _eventProperties)
		{
			if (Frontend.Version.UseOldVersion)
				return ChannelViewOnButtonClickedLegacy(_eventProperties);

			ButtonEventData buttonData = (ButtonEventData)_eventProperties.Data;

			switch (_eventProperties.SourceName)
			{
				case "btnClose":
					// A negative Id marks a channel that RemoveFakeChannel deletes. The user
					// confirms first, and true is returned at once, before the answer arrives.
					if (CurrentChannel.Id < 0L)
					{
						string title = SyraLin.Localization.Localization.Translate("Messenger_P2PChannelWillBeDeleted_Title");
						string message = SyraLin.Localization.Localization.Translate("Messenger_P2PChannelWillBeDeleted_Message");
						string button = SyraLin.Localization.Localization.Translate("Messenger_P2PChannelWillBedDleted_Button");
						OpenConfirmationWindow(title, message, button, _result =>
						{
							if (_result)
							{
								// The close path also slides the window out; the back path below
								// only removes the channel and returns to the list.
								SlideOutMessengerWindow();
								RemoveFakeChannel(CurrentChannel);
								SwitchToView(EView.ChannelList);
							}
						});
						return true;
					}
					break;

				case "btnBack":
					if (CurrentChannel.Id < 0L)
					{
						string title = SyraLin.Localization.Localization.Translate("Messenger_P2PChannelWillBeDeleted_Title");
						string message = SyraLin.Localization.Localization.Translate("Messenger_P2PChannelWillBeDeleted_Message");
						string button = SyraLin.Localization.Localization.Translate("Messenger_P2PChannelWillBedDleted_Button");
						OpenConfirmationWindow(title, message, button, _result =>
						{
							if (_result)
							{
								RemoveFakeChannel(CurrentChannel);
								SwitchToView(EView.ChannelList);
							}
						});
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
					int messageIndex;
					// The button tag carries the message index. A tag that does not parse is
					// ignored, yet the click still counts as handled.
					if (int.TryParse(buttonData.Tag, out messageIndex))
					{
						var message = CurrentChannel.Messages[messageIndex];
						// Only link messages raise m_LinkClicked, passing message id, channel id
						// and link data.
						if (message.MessageType == EMessageType.LinkMessage && m_LinkClicked != null)
							m_LinkClicked(message.Id, message.ChannelId, ((MessageLink)message).LinkData);
					}
					return true;
				}

				case "btnPlayer":
				{
					int x = buttonData.X;
					int y = buttonData.Y;
					int messageIndex;
					// Messages whose SenderId is zero or negative get no context menu.
					if (int.TryParse(buttonData.Tag, out messageIndex) && CurrentChannel.Messages[messageIndex].SenderId > 0L)
					{
						var sender = CurrentChannel.Messages[messageIndex];
						// Menu order is PlayerInfo, then Show if CanShowOtherPlayers, then
						// Message, then the friend/ignore entries for that sender.
						List<EMessengerContextAction> actions = new List<EMessengerContextAction>();
						actions.Add(EMessengerContextAction.PlayerInfo);
						if (CanShowOtherPlayers)
							actions.Add(EMessengerContextAction.Show);
						actions.Add(EMessengerContextAction.Message);
						actions.AddRange(GetFriendIgnoreContextEntries(sender.SenderId));
						OpenContextMenu(sender.SenderName, sender.SenderId, x, y, EContextPosition.Center, actions, ParseContextMenuAction);
					}
					return true;
				}
			}

			return false;
		}

		private void ChannelViewOnSizeChanged(EventProperties _eventProperties)
		{
			if (_eventProperties.SourceName == "wndFooter")
			{
				WindowSizeEventData sizeData = (WindowSizeEventData)_eventProperties.Data;
				// The footer rectangle is kept in screen coordinates by transforming its local
				// bounds with the node-to-screen matrix.
				m_ChannelViewFooterRect = Matrix3x2.TransformRect(sizeData.NodeToScreenMatrix, sizeData.BoundingRectLocal);
			}
		}

		private void ChannelViewOnTextChanged(EventProperties _eventProperties)
		{
			TextEventData textData = (TextEventData)_eventProperties.Data;
			if (_eventProperties.SourceName == "txtMessage")
			{
				// Every edit is stored as the channel's draft; a confirmed text, as from the
				// keyboard's send action, also sends it.
				CurrentChannel.Input = textData.Text;
				if (textData.TextConfirmed)
					ChannelViewSendMessage();
			}
		}

		private void ChannelViewOnVisibleItemsChanged(EventProperties _eventProperties)
		{
			if (Frontend.Version.UseOldVersion)
			{
				ChannelViewOnVisibleItemsChangedLegacy(_eventProperties);
				return;
			}

			ListBoxVisibleItemsEventData eventData = (ListBoxVisibleItemsEventData)_eventProperties.Data;
			// eventData is captured by the lambda and applied when the update runs.
			if (_eventProperties.SourceName == "vlbMessages")
				NuiManager.Instance.SendUpdate(_factory => ChannelViewUpdateVisibleItems(_factory, eventData));
		}

		private void ChannelViewOnKeyboardSlideIn()
		{
			if (Frontend.Version.UseOldVersion)
			{
				ChannelViewOnKeyboardSlideInLegacy();
				return;
			}

			NuiManager.Instance.SendUpdate(ChannelViewKeyboardSlideInUpdate);
		}

		private void ChannelViewOnKeyboardSlideOut()
		{
			if (Frontend.Version.UseOldVersion)
			{
				ChannelViewOnKeyboardSlideOutLegacy();
				return;
			}

			NuiManager.Instance.SendUpdate(ChannelViewKeyboardSlideOutUpdate);
		}

		private void ChannelViewScrollToEnd()
		{
			if (Frontend.Version.UseOldVersion)
			{
				ChannelViewScrollToEndLegacy();
				return;
			}

			NuiManager.Instance.SendUpdate(ChannelViewScrollToEndUpdate);
		}

		private void ChannelViewUpdateVisibileReadStatus()
		{
			if (Frontend.Version.UseOldVersion)
			{
				ChannelViewUpdateVisibileReadStatusLegacy();
				return;
			}

			if (CurrentChannel != null)
			{
				NuiManager.Instance.SendUpdate(_factory =>
				{
					VirtualListBoxProxy messageList = _factory.Create<VirtualListBoxProxy>("MessengerWindow.grpChannel.vlbMessages@");
					// The item count is refreshed first so indices up to the current message count
					// are valid.
					messageList.ItemCount = CurrentChannel.Messages.Count;
					if (m_ChannelViewVisibleItemsRange.HasValue)
					{
						ListBoxVisibleItemsEventData range = m_ChannelViewVisibleItemsRange.Value;
						// Start is clamped to 0..Count and end is min(start + count, Count). With
						// 10 messages and a range starting at 8 with count 5, messages 8 to 10 are
						// refreshed.
						ChannelViewSetMessages(messageList,
							MathTools.Clamp(range.StartIndex, 0, CurrentChannel.Messages.Count),
							System.Math.Min(range.StartIndex + range.Count, CurrentChannel.Messages.Count),
							true);
						return;
					}
					// With no stored range, every message is refreshed.
					ChannelViewSetMessages(messageList, 0, CurrentChannel.Messages.Count, true);
				});
			}
		}

		private void ChannelViewUpdateMessages()
		{
			if (Frontend.Version.UseOldVersion)
			{
				ChannelViewUpdateMessagesLegacy();
				return;
			}

			if (CurrentChannel != null)
			{
				NuiManager.Instance.SendUpdate(_factory =>
				{
					SwitchProxy loadingSwitch = _factory.Create<SwitchProxy>("MessengerWindow.grpChannel@swtLoadingGroup");
					loadingSwitch.CurrentIndex = CurrentChannel.IsFetchingMessages ? 0 : 1;

					ChannelViewUpdateFooterVisibility(_factory);

					LabelProxy channelName = _factory.Create<LabelProxy>("MessengerWindow.grpChannel@lblChannelName");
					channelName.Text = CurrentChannel.Name;

					SwitchProxy infoTextSwitch = _factory.Create<SwitchProxy>("MessengerWindow.grpChannel.swtInfoText@");
					// The hint shows when the player is the only participant and there are no
					// messages, except in alliance-invitation and combat-report channels.
					// Returning here skips filling the message list.
					if (CurrentChannel.Participants.Count == 1
						&& CurrentChannel.Participants[0].PlayerId == OwnPlayerId
						&& CurrentChannel.Messages.Count == 0
						&& CurrentChannel.ChannelType != EChannelType.AllianceInvitationChannel
						&& CurrentChannel.ChannelType != EChannelType.CombatReportChannel)
					{
						infoTextSwitch.CurrentIndex = 1;
						LabelProxy infoText = _factory.Create<LabelProxy>("MessengerWindow.grpChannel.lblInfoText@");
						infoText.Text = SyraLin.Localization.Localization.Translate("Messenger_YouAreTheOnlyOneInThisChannel");
						return;
					}
					infoTextSwitch.CurrentIndex = 0;

					VirtualListBoxProxy messageList = _factory.Create<VirtualListBoxProxy>("MessengerWindow.grpChannel.vlbMessages@");
					messageList.ItemCount = CurrentChannel.Messages.Count;

					// The list's default item template is blanked, with kind index 6 and
					// read-status index 0, before the real messages are set.
					messageList.GetDefaultItem<LabelProxy>("lblSender").Text = "";
					messageList.GetDefaultItem<LabelProxy>("lblMessage").Text = "";
					messageList.GetDefaultItem<LabelProxy>("lblTime").Text = "";
					messageList.GetDefaultItem<SwitchProxy>("swtKind").CurrentIndex = 6;
					messageList.GetDefaultItem<SwitchProxy>("swtReadstatus").CurrentIndex = 0;

					// This full fill passes false as the last argument, while the periodic and
					// read-status refreshes pass true.
					ChannelViewSetMessages(messageList, 0, CurrentChannel.Messages.Count, false);
				});
			}
		}
		#endregion
	}
}
