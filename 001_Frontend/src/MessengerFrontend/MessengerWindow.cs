/*
 * Drives the instant-messenger window. It opens and closes the window, animates it sliding in and
 * out, switches between its views and passes player actions such as friend, ignore and messaging
 * to the messenger manager, then refreshes the active view. The Open methods set CurrentChannel
 * and the active view and tell the manager which channel is being viewed, and Close undoes that.
 * SwitchToView deactivates the old view, activates the new one and sends the switch indices to the
 * UI in a SendUpdate batch. OnNextFrame moves a 0 to 1 slide position based on elapsed wall-clock
 * time. UIUpdate refreshes the active view and steps through the message-bubble queue, but only
 * while the manager is connected.
 */
using System;
using System.Collections.Generic;
using Frontend.UI.Windows;
using Magma.NUI;
using Magma.NUI.Proxy;
using Frontend.Helper;
using System.Linq;
using Messenger.Shared;
using SyraLin.Localization;
using MessengerFrontend.Data;
using SyraLin.Math;
using Messenger;
using Frontend;

namespace MessengerFrontend
{
    /// <summary>
    /// Interface for the IM window
    /// </summary>
    public partial class MessengerWindow : IBtnBackBehaviour
    {
        /// <summary>
        /// Opens the IM window
        /// </summary>
        public void Open()
        {
            // Calling Open on an already open window does nothing, so the setup below runs once
            // for each time the window is opened.
            if (IsOpen)
                return;

            NuiManager.Instance.SendUpdate((_factory) =>
            {
                WindowProxy wndBubbleWindow = _factory.Create<WindowProxy>("MessengerBubbleWindow@");
                // The bubble window fills the part of the viewport not covered by the messenger.
                // For example, a viewport of 1920 and a WindowWidth of 400 give a width of 1520
                // pixels.
                wndBubbleWindow.DesiredWidth = new Measure() { Unit = Unit.Pixel, Count = m_fViewportWidth - WindowWidth };
                wndBubbleWindow.GrowHorizontal = false;

                SwitchProxy swtGlobalOptions = _factory.Create<SwitchProxy>("MessengerWindow.swtGlobalOptionsVisible@");
                // Index 1 of the global options switch is used only in the channel list view.
                // Every other view gets 0, the same rule SwitchToView applies.
                swtGlobalOptions.CurrentIndex = m_eCurrentView == EView.ChannelList ? 1 : 0;
            });

            NuiManager.Instance.BringToFrontWindow("MessengerWindow");

            // SendMessage callbacks and TryFakeCombatChannelReadState refresh views only while
            // IsOpen is true.
            IsOpen = true;

            UpdateCurrentView();

            // Tells the manager that this channel is being viewed. Close sends the matching
            // StopViewingChannel for CurrentChannel.
            if (CurrentChannel != null)
                m_MessengerManager.StartViewingChannel(CurrentChannel);

            NuiManager.Instance.ShowWindow(m_NUIWindowMessenger, false);
        }

        /// <summary>
        /// Starts the slide-in and switches to the requested view. SwitchToView does nothing if
        /// that view is already active, so no refresh happens in that case.
        /// </summary>
        public void Open(EView _eViewType)
        {
            SlideInMessengerWindow();

            SwitchToView(_eViewType);
        }

        /// <summary>
        /// Opens the IM window with a specific channel
        /// </summary>
        /// <param name="_channel">Channel to select when opening the IM window</param>
        public void OpenChannel(IChannel _channel)
        {
            SlideInMessengerWindow();

            CurrentChannel = _channel;

            // UpdateCurrentView follows SwitchToView because SwitchToView returns early when the
            // channel view is already active, and the new channel must still be drawn.
            SwitchToView(EView.Channel);

            UpdateCurrentView();

            if (CurrentChannel != null)
                m_MessengerManager.StartViewingChannel(CurrentChannel);
        }

        public void OpenPlayerConversation(long _iPlayerId, string _sPlayerName)
        {
            // A negative player id ends the call before the manager is asked for a conversation.
            if (_iPlayerId < 0)
                return;

            IChannel channel = m_MessengerManager.OpenPlayerConversation(_iPlayerId, _sPlayerName);

            SlideInMessengerWindow();

            IChannel oldChannel = CurrentChannel;
            CurrentChannel = channel;

            // When the channel view is already active, SwitchToView would return without
            // reactivating it. The view is therefore reactivated by hand, but only when the
            // channel actually changed, and then refreshed.
            if (m_eCurrentView == EView.Channel)
            {
                if (oldChannel != CurrentChannel)
                    ChannelViewActivate();

                UpdateCurrentView();
            }
            else
                SwitchToView(EView.Channel);

            // The keyboard is opened on both paths, whether the view was reused or switched.
            ChannelViewOpenKeyboard();
        }

        public void OpenChannelSelection(Action<long> _callback)
        {
            ChannelSelectionOpen(_callback);
        }

        public void OpenContextMenu(string _sTitle, long _iPlayerId, float _fX, float _fY, EContextPosition _ePosition, List<EMessengerContextAction> _entries, Action<EMessengerContextAction, long, string> _callback)
        {
            // A request that arrives while a context menu is already open is ignored. The open
            // menu is not replaced.
            if (m_bContextMenuOpen == false)
            {
                NuiManager.Instance.BringToFrontWindow("MessengerDropdown");
                NuiManager.Instance.ShowWindowDeferred(m_NUIWindowContext, false);

                MessengerContextMenuOpen(_sTitle, _iPlayerId, _fX, _fY, _ePosition, _entries, _callback);
            }
        }

        public void MessengerTooltipOpen(float _fX, float _fY, string _sTitle, string _content, ETooltipPosition _ePosition)
        {
            NuiManager.Instance.BringToFrontWindow("MessengerDropdown");
            NuiManager.Instance.ShowWindow(m_NUIWindowTooltip, false);

            TooltipOpen(_fX, _fY, _sTitle, _content, _ePosition);
        }

        public void MessengerTooltipClose()
        {
            if (m_NUIWindowTooltip != null)
                NuiManager.Instance.HideWindow(m_NUIWindowTooltip);
        }

        /// <summary>
        /// Resets the slide state to fully out (position 0 in pixels and relative terms) and stops
        /// any running animation before hiding the slide button window.
        /// </summary>
        public void MessengerSliderClose()
        {
            if (m_NUIWindowSlider != null)
            {
                SetMessengerSlidePosition(0, 0);
                m_bMessengerSlidingIn = false;
                m_bMessengerSlidingOut = false;
                m_bMessengerButtonMoving = false;
                m_fMessengerXPositionRelative = 0f;
                m_fMessengerXPositionPixels = 0f;

                NuiManager.Instance.HideWindow(m_NUIWindowSlider);
            }
        }

        public void MessengerSliderOpen()
        {
            NuiManager.Instance.BringToFrontWindow("MessengerSlideButtonWindow");
            NuiManager.Instance.ShowWindow(m_NUIWindowSlider, false);
        }

        public void ShowCloseButtonX(bool _bShowXButton)
        {
            NuiManager.Instance.SendUpdate((_factory) =>
            {
                // Both windows carry a swtSlideButtonOrX switch. Each gets the same index, 1 when
                // _bShowXButton is true and 0 otherwise, so they stay in step.
                SwitchProxy swtSlideButtonOrX = _factory.Create<SwitchProxy>("MessengerWindow@swtSlideButtonOrX");
                swtSlideButtonOrX.CurrentIndex = _bShowXButton == true ? 1 : 0;

                swtSlideButtonOrX = _factory.Create<SwitchProxy>("MessengerSlideButtonWindow@swtSlideButtonOrX");
                swtSlideButtonOrX.CurrentIndex = _bShowXButton == true ? 1 : 0;
            });
        }

        /// <summary>
        /// Closes the IM Window
        /// </summary>
        public void Close()
        {
            // Without a created messenger window there is nothing to hide, and the viewing state
            // is left as it is.
            if (m_NUIWindowMessenger == null)
                return;

            NuiManager.Instance.SendUpdate((_factory) =>
            {
                SwitchProxy swtGlobalOptions = _factory.Create<SwitchProxy>("MessengerWindow.swtGlobalOptionsVisible@");
                // Resets the global options switch to index 1, the same index used by the channel
                // list view.
                swtGlobalOptions.CurrentIndex = 1;
            });

            NuiManager.Instance.HideWindow(m_NUIWindowMessenger);

            m_MessengerManager.StopViewingChannel(CurrentChannel);

            IsOpen = false;

            // Also closes the popups that belong to the messenger: channel selection, context menu
            // and tooltip.
            ChannelSelectionClose();
            MessengerContextMenuClose();
            MessengerTooltipClose();
        }

        /// <summary>
        /// Adds a channel to the list of all channels
        /// </summary>
        /// <param name="_channel">The channel to add</param>
        public void AddChannel(IChannel _channel)
        {
            // Subscribes six handlers. RemoveChannel must detach exactly the same set. Adding the
            // same channel twice would subscribe its handlers twice and store it twice in
            // m_Channels.
            _channel.MessageAdded += OnChannelMessageAdded;
            _channel.Changed += OnChannelChanged;
            _channel.ParticipantAdded += OnChannelParticipantsChanged;
            _channel.ParticipantRemoved += OnChannelParticipantsChanged;
            _channel.NumUnreadMessagesChanged += OnChannelNumUnreadMessagesChanged;
            _channel.OldestLastSeenChanged += OnChannelOldestLastSeenChanged;

            m_Channels.Add(_channel);
        }

        /// <summary>
        /// Removes a channel from the list of all channels
        /// </summary>
        /// <param name="_channel">The channel to remove</param>
        public void RemoveChannel(IChannel _channel)
        {
            _channel.MessageAdded -= OnChannelMessageAdded;
            _channel.Changed -= OnChannelChanged;
            _channel.ParticipantAdded -= OnChannelParticipantsChanged;
            _channel.ParticipantRemoved -= OnChannelParticipantsChanged;
            _channel.NumUnreadMessagesChanged -= OnChannelNumUnreadMessagesChanged;
            _channel.OldestLastSeenChanged -= OnChannelOldestLastSeenChanged;

            // List.Remove drops only the first matching entry.
            m_Channels.Remove(_channel);
        }

        public void AddRecentInteraction(long _iPlayerId, EInteractionType _type)
        {
            // The manager calls back when the interaction is recorded. Only the new-conversation
            // and contacts views rebuild their lists, and any other active view is left untouched.
            m_MessengerManager.AddRecentInteraction(_iPlayerId, _type, () =>
            {
                switch (m_eCurrentView)
                {
                    case EView.NewConversation:
                        NewConversationViewCreateLists();
                        break;
                    case EView.Contacts:
                        ContactsViewUpdate();
                        break;
                }
            });
        }

        public void SendMessage(long _iChannelId, string _sMessageContent, long _tmpUID)
        {
            // A negative channel id is treated as the negated id of the other player, so -42 means
            // player 42. The message is then sent by asking the manager to create the conversation
            // channel.
            if (_iChannelId < 0)
            {
                long iOtherPlayerId = -_iChannelId;
                m_MessengerManager.CreateConversationChannel(iOtherPlayerId, _sMessageContent, (_iNewChannelId) =>
                {
                    // On success, the channel with the returned id is looked up in m_Channels. If
                    // it is found, entries with the negative id are dropped, the new channel
                    // becomes current, the temporary message with Id _tmpUID is removed, the
                    // channel is marked initialized and viewing starts. The view is refreshed
                    // either way.
                    IChannel newChannel = m_Channels.FirstOrDefault(c => c.Id == _iNewChannelId);
                    if (newChannel != null)
                    {
                        m_Channels.RemoveAll(c => c.Id == _iChannelId);
                        CurrentChannel = newChannel;
                        CurrentChannel.Messages.RemoveAll(x => x.Id == _tmpUID);
                        (newChannel as Channel).IsInitialized = true;

                        m_MessengerManager.StartViewingChannel(CurrentChannel);
                    }

                    UpdateCurrentView();
                },
                () =>
                {
                    // On failure, the current channel is removed via RemoveFakeChannel and the
                    // window returns to the channel list.
                    if (CurrentChannel != null)
                    {
                        RemoveFakeChannel(CurrentChannel);
                        SwitchToView(EView.ChannelList);
                    }
                });
            }
            else
            {
                // Captures the channel now, so the callback removes the temporary message from the
                // channel it was sent in even if the user has switched channels meanwhile.
                IChannel currentChannel = CurrentChannel;
                m_MessengerManager.SendMessage(_iChannelId, _sMessageContent, () =>
                {
                    currentChannel.RemoveMessageById(_tmpUID);
                    // The channel view is redrawn only while the window is open and that view is
                    // showing.
                    if (IsOpen == true && m_eCurrentView == EView.Channel)
                        ChannelViewUpdate();
                });
            }
        }

        public void AddToFriend(long _iOtherPlayerId, string _sOtherPlayerName)
        {
            // Adding is allowed while the friend count is below 100. With 99 friends the request
            // goes to the manager; with 100 only the limit message is shown.
            int iNumFriends = GetPlayersWithRelation(EPlayerRelationType.Friend).Count;
            int iMaxNumFriends = 100;

            if (iNumFriends < iMaxNumFriends)
            {
                m_MessengerManager.AddFriend(_iOtherPlayerId);

                // ShowErrorText also carries confirmations; passing "MsgrCodeWhite" overrides its
                // red default.
                ShowErrorText(Localization.TranslateFormat("Messenger_AddedToFriendsConfirmation", _sOtherPlayerName), "MsgrCodeWhite");
            }
            else
            {
                ShowErrorText(Localization.TranslateFormat("Messenger_MaxNumFriendsReached", iMaxNumFriends));
            }
        }

        public void RemoveFriend(long _iOtherPlayerId, string _sOtherPlayerName)
        {
            // The friend is removed only after the user confirms. Cancelling closes the dialog
            // without any further action.
            OpenConfirmationWindow(Localization.Translate("Messenger_RemoveFriendConfirmationTitle"),
                                    Localization.Translate("Messenger_RemoveFriendConfirmationDescription"),
                                    Localization.Translate("Messenger_OK"),
                                    (bool result) =>
                                    {
                                        if (result)
                                            RemoveFriendConfirmed(_iOtherPlayerId, _sOtherPlayerName);
                                    });
        }

        public void IgnorePlayer(string _playerName, long _iOtherPlayerId, string _sOtherPlayerName)
        {
            // Ignores have the same limit of 100. Under the limit a confirmation dialog is shown
            // first, and at the limit only the message appears.
            int iNumIgnored = GetPlayersWithRelation(EPlayerRelationType.Ignore).Count;
            int iMaxNumIgnored = 100;

            if (iNumIgnored < iMaxNumIgnored)
            {
                OpenConfirmationWindow(Localization.TranslateFormat("Messenger_IgnoreConfirmationTitle", _playerName),
                                    Localization.Translate("Messenger_IgnoreConfirmationDescription"),
                                    Localization.Translate("Messenger_OK"),
                                    (bool result) =>
                                    {
                                        if (result)
                                            IgnorePlayerConfirmed(_iOtherPlayerId, _sOtherPlayerName);
                                    });
            }
            else
            {
                ShowErrorText(Localization.Translate("Messenger_MaxNumIgnoredReached"));
            }
        }

        public void UnignorePlayer(long _iOtherPlayerId, string _sOtherPlayerName)
        {
            // Passes the current channel's id, or -1 when no channel is selected.
            m_MessengerManager.RemoveIgnore(_iOtherPlayerId, CurrentChannel != null ? CurrentChannel.Id : -1);

            ShowErrorText(Localization.TranslateFormat("Messenger_UnIgnoredConfirmation", _sOtherPlayerName), "MsgrCodeWhite");
        }

        public void SetBlockStrangers(bool _bBlock)
        {
            // Only turning blocking on from off asks for confirmation. Every other call takes the
            // else branch and switches blocking off, including _bBlock true while it is already
            // enabled.
            if (_bBlock == true && BlockStrangersEnabled == false)
            {
                OpenConfirmationWindow(Localization.Translate("Messenger_BlockStrangersConfirmationTitle"),
                                    Localization.Translate("Messenger_BlockStrangersConfirmationDescription"),
                                    Localization.Translate("Messenger_OK"),
                                    (bool result) =>
                                    {
                                        if (result == true)
                                        {
                                            BlockStrangersEnabled = true;
                                            SetBlockStrangersConfirmed(true);
                                        }
                                        else
                                            BlockStrangersEnabled = false;

                                        // The general options view is refreshed after either
                                        // answer, so the toggle shows the final state.
                                        GeneralOptionsViewUpdate();
                                    });
            }
            else
            {
                SetBlockStrangersConfirmed(false);
                BlockStrangersEnabled = false;
                GeneralOptionsViewUpdate();
            }
        }

        public void RemoveFriendConfirmed(long _iOtherPlayerId, string _sOtherPlayerName)
        {
            m_MessengerManager.RemoveFriend(_iOtherPlayerId);

            ShowErrorText(Localization.TranslateFormat("Messenger_RemovedFromFriendsConfirmation", _sOtherPlayerName), "MsgrCodeWhite");
        }

        public void IgnorePlayerConfirmed(long _iOtherPlayerId, string _sOtherPlayerName)
        {
            m_MessengerManager.AddIgnore(_iOtherPlayerId);

            ShowErrorText(Localization.TranslateFormat("Messenger_IgnoredConfirmation", _sOtherPlayerName), "MsgrCodeWhite");
        }

        public void SetBlockStrangersConfirmed(bool _bBlock)
        {
        }

        public void ParseContextMenuAction(EMessengerContextAction _eAction, long _iPlayerId, string _playerName)
        {
            // Maps a context-menu choice to its handler. PlayerInfo and Show are forwarded to
            // m_PlayerClicked only when a delegate is set. Actions not listed here are ignored.
            switch (_eAction)
            {
                case EMessengerContextAction.PlayerInfo:
                    {
                        if (m_PlayerClicked != null)
                            m_PlayerClicked(_iPlayerId, EMessengerContextAction.PlayerInfo);
                        break;
                    }
                case EMessengerContextAction.Show:
                    {
                        if (m_PlayerClicked != null)
                            m_PlayerClicked(_iPlayerId, EMessengerContextAction.Show);
                        break;
                    }
                case EMessengerContextAction.AddFriend:
                    {
                        AddToFriend(_iPlayerId, _playerName);
                        break;
                    }
                case EMessengerContextAction.RemoveFriend:
                    {
                        RemoveFriend(_iPlayerId, _playerName);
                        break;
                    }
                case EMessengerContextAction.Ignore:
                    {
                        // The player's name is passed twice: once for the dialog title and once
                        // for the confirmation text.
                        IgnorePlayer(_playerName, _iPlayerId, _playerName);
                        break;
                    }
                case EMessengerContextAction.Unignore:
                    {
                        UnignorePlayer(_iPlayerId, _playerName);
                        break;
                    }
                case EMessengerContextAction.Message:
                    {
                        OpenPlayerConversation(_iPlayerId, _playerName);
                        break;
                    }
            }
        }

        public void TryFakeCombatChannelReadState()
        {
            // Looks for the channel with Id -1. When it holds exactly one unread message, the
            // manager gets a start/stop viewing pair and the local unread counter is reset.
            IChannel channel = m_Channels.FirstOrDefault(ch => ch.Id == -1);
            if (channel != null)
            {
                if (channel.NumUnreadMessages == 1)
                {
                    m_MessengerManager.StartViewingChannel(channel);
                    m_MessengerManager.StopViewingChannel(channel);
                    channel.ResetNumUnreadMessages();
                }
            }

            // The channel list is redrawn if it is visible, whether or not the channel was found.
            if (IsOpen == true && m_eCurrentView == EView.ChannelList)
                ChannelListUpdateVisibleChannels();
        }

        /// <summary>
        /// Shows a message in the fading text window. It sets the text and colour in one UI batch,
        /// shows the window and brings it to the front, then schedules it to hide again. The
        /// default colour is red.
        /// </summary>
        private void ShowErrorText(string _sText, string _sColor = "MsgrCodeRed")
        {
            NuiManager.Instance.SendUpdate((factory) =>
            {
                LabelProxy lblText = factory.Create<LabelProxy>("MessengerFadingErrorTextWindow@lblText");
                lblText.Text = _sText;
                lblText.TextColor = _sColor;
            });

            NuiManager.Instance.ShowWindow(m_NUIWindowFadingError, false);
            NuiManager.Instance.BringToFrontWindow("MessengerFadingErrorTextWindow");
            NuiManager.Instance.HideWindowDeferred(m_NUIWindowFadingError);
        }

        private void OpenConfirmationWindow(string _title, string _message, string _buttonText, Action<bool> _callback)
        {
            // While the dialog is open this window is registered for back-button handling, and
            // HideConfirmationWindow deregisters it.
            BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);
            NuiManager.Instance.ShowWindow(m_NUIWindowConfirmation, true);
            NuiManager.Instance.BringToFrontWindow("MessengerConfirmationWindow@");

            NuiManager.Instance.SendUpdate((_factory) =>
                {
                    TextBoxProxy lblTitle = _factory.Create<TextBoxProxy>("MessengerConfirmationWindow@lblTitle");
                    lblTitle.Text = _title;

                    TextBoxProxy lblMessage = _factory.Create<TextBoxProxy>("MessengerConfirmationWindow@lblMessage");
                    lblMessage.Text = _message;

                    LabelProxy lblOk = _factory.Create<LabelProxy>("MessengerConfirmationWindow@btnOk.lblCaption");
                    lblOk.Text = _buttonText;
                });

            // Only one callback is kept, so opening a second dialog replaces the pending callback
            // of the first.
            m_ConfirmationWindowCallback = _callback;
        }

        private void HideConfirmationWindow()
        {
            BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
            NuiManager.Instance.HideWindow(m_NUIWindowConfirmation);
        }

        public string GetNumUnreadMessagesString()
        {
            // Adds up the unread messages of channels whose ShowIncreaseMessageCounter is true.
            // For example, 50, 40 and 20 give 110, which is over 99, so the translated cap string
            // is returned. A total of 0 gives an empty string.
            int iNumMessages = 0;
            foreach (IChannel channel in m_Channels)
                if (channel.ShowIncreaseMessageCounter == true)
                    iNumMessages += channel.NumUnreadMessages;

            if (iNumMessages > 0)
            {
                if (iNumMessages > 99)
                    return Localization.Translate("Messenger_MaxNumberUnreadMessages");
                else
                    return iNumMessages.ToString();
            }

            return string.Empty;
        }

        private void SwitchToView(EView _view)
        {
            // Switching to the view already shown does nothing, so there is no deactivate/activate
            // pair and no UI update.
            if (m_eCurrentView == _view)
                return;

            // Going from a channel or new conversation to the channel list removes a current
            // channel with a negative Id from m_Channels and clears CurrentChannel.
            if (m_eCurrentView == EView.Channel || m_eCurrentView == EView.NewConversation)
            {
                if (_view == EView.ChannelList)
                {
                    if (CurrentChannel != null && CurrentChannel.Id < 0)
                        m_Channels.Remove(CurrentChannel);

                    CurrentChannel = null;
                }
            }

            // The view being left is kept in m_eLastView.
            m_eLastView = m_eCurrentView;

            // Deactivates the old view before m_eCurrentView changes, then activates the new one.
            // Each of the six views has its own pair of methods.
            switch (m_eCurrentView)
            {
                case EView.ChannelList:
                    ChannelListViewDeactivate();
                    break;
                case EView.NewConversation:
                    NewConversationViewDeactivate();
                    break;
                case EView.Options:
                    OptionsViewDeactivate();
                    break;
                case EView.Channel:
                    ChannelViewDeactivate();
                    break;
                case EView.Contacts:
                    ContactsViewDeactivate();
                    break;
                case EView.GeneralOptions:
                    GeneralOptionsViewDeactivate();
                    break;
            }

            m_eCurrentView = _view;

            switch (m_eCurrentView)
            {
                case EView.ChannelList:
                    ChannelListViewActivate();
                    break;
                case EView.NewConversation:
                    NewConversationViewActivate();
                    break;
                case EView.Options:
                    OptionsViewActivate();
                    break;
                case EView.Channel:
                    ChannelViewActivate();
                    break;
                case EView.Contacts:
                    ContactsViewActivate();
                    break;
                case EView.GeneralOptions:
                    GeneralOptionsViewActivate();
                    break;
            }

            NuiManager.Instance.SendUpdate((_factory) =>
                {
                    // The view switch index is the enum's integer value, so the order of EView
                    // values must match the order of the switch pages.
                    SwitchProxy swtWindowIndex = _factory.Create<SwitchProxy>("MessengerWindow.swtView@");
                    swtWindowIndex.CurrentIndex = (int)m_eCurrentView;

                    swtWindowIndex = _factory.Create<SwitchProxy>("MessengerWindow.swtGlobalOptionsVisible@");
                    swtWindowIndex.CurrentIndex = m_eCurrentView == EView.ChannelList ? 1 : 0;
                });
        }

        /// <summary>
        /// Updates the currently active view
        /// </summary>
        private void UpdateCurrentView()
        {
            // Calls the update method that matches the active view. An unlisted view value does
            // nothing.
            switch (m_eCurrentView)
            {
                case EView.ChannelList:
                    ChannelListViewUpdate();
                    break;
                case EView.NewConversation:
                    NewConversationViewUpdate();
                    break;
                case EView.Options:
                    OptionsViewUpdate();
                    break;
                case EView.Channel:
                    ChannelViewUpdate();
                    break;
                case EView.Contacts:
                    ContactsViewUpdate();
                    break;
                case EView.GeneralOptions:
                    GeneralOptionsViewUpdate();
                    break;
            }
        }

        /// <summary>
        /// Advances the slide animation by wall-clock time, not by _deltaTime. Each frame adds
        /// elapsed seconds divided by the slide time; for example, 0.1 s with a 0.5 s slide-in time
        /// adds 0.2. The value is then turned into pixels between 0 and WindowWidth.
        /// </summary>
        public void OnNextFrame(float _deltaTime)
        {
            if (m_bMessengerSlidingIn)
            {
                // Elapsed time is measured from m_MessengerSlideCheckDate, which is reset at the
                // end of this branch on every frame.
                TimeSpan slideInCheckTime = DateTime.UtcNow - m_MessengerSlideCheckDate;

                m_fMessengerXPositionRelative = m_fMessengerXPositionRelative + ((float)slideInCheckTime.TotalSeconds / m_fMessengerSlideInTime);

                // Clamps at fully open and stops sliding. Closing channel selection and
                // registering for the back button are queued through EnqueueAction rather than run
                // here.
                if (m_fMessengerXPositionRelative >= 1.0f)
                {
                    m_fMessengerXPositionRelative = 1.0f;
                    m_bMessengerSlidingIn = false;

                    Application.Instance.EnqueueAction(() => { ChannelSelectionClose(); BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this); });
                }

                m_fMessengerXPositionPixels = MathTools.Lerp(0, WindowWidth, m_fMessengerXPositionRelative);

                SetMessengerSlidePosition(m_fMessengerXPositionPixels, m_fMessengerXPositionRelative);

                m_MessengerSlideCheckDate = DateTime.UtcNow;
            }
            else if (m_bMessengerSlidingOut)
            {
                TimeSpan slideOutCheckTime = DateTime.UtcNow - m_MessengerSlideCheckDate;

                // Sliding out is the mirror image: the position falls by elapsed seconds divided
                // by m_fMessengerSlideOutTime and is clamped at 0.
                m_fMessengerXPositionRelative = m_fMessengerXPositionRelative - ((float)slideOutCheckTime.TotalSeconds / m_fMessengerSlideOutTime);

                if (m_fMessengerXPositionRelative <= 0.0f)
                {
                    m_fMessengerXPositionRelative = 0f;
                    m_bMessengerSlidingOut = false;

                    // Once fully out, showing the slide button window is queued through
                    // EnqueueAction.
                    Application.Instance.EnqueueAction(() => MessengerSliderOpen());
                }

                m_fMessengerXPositionPixels = MathTools.Lerp(0, WindowWidth, m_fMessengerXPositionRelative);

                SetMessengerSlidePosition(m_fMessengerXPositionPixels, m_fMessengerXPositionRelative);

                // The clamp above sets the position to exactly 0 on the final frame, so Close runs
                // once the slide-out finishes.
                if (m_fMessengerXPositionRelative == 0)
                    Close();

                m_MessengerSlideCheckDate = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Updates the currently active view by request of the UI thread.
        /// </summary>
        public void UIUpdate()
        {
            // While disconnected, nothing updates, including the bubble queue.
            if (!m_MessengerManager.IsConnected)
                return;

            CheckBubbleQueue();

            // Channel selection is updated whenever it is open, even when the messenger window
            // itself is closed.
            if (m_bIsOpenChannelSelection)
                ChannelSelectionUIUpdate();

            if (m_bIsOpen)
            {
                // Only four views have a UI-thread update. Contacts and GeneralOptions do nothing
                // here.
                switch (m_eCurrentView)
                {
                    case EView.ChannelList:
                        ChannelListViewUIUpdate();
                        break;
                    case EView.NewConversation:
                        NewConversationViewUIUpdate();
                        break;
                    case EView.Options:
                        OptionsViewUIUpdate();
                        break;
                    case EView.Channel:
                        ChannelViewUIUpdate();
                        break;
                }
            }
        }

        /// <summary>
        /// Returns one friend entry followed by one ignore entry, each chosen by the current state.
        /// For example, a friend who is not ignored gives RemoveFriend and Ignore.
        /// </summary>
        public List<EMessengerContextAction> GetFriendIgnoreContextEntries(long _iPlayerId)
        {
            List<EMessengerContextAction> entries = new List<EMessengerContextAction>();

            bool bIsFriend = m_MessengerManager.IsFriend(_iPlayerId);
            bool bIsIgnored = m_MessengerManager.IsIgnored(_iPlayerId);

            if (bIsFriend == false)
                entries.Add(EMessengerContextAction.AddFriend);
            else
                entries.Add(EMessengerContextAction.RemoveFriend);

            if (bIsIgnored == false)
                entries.Add(EMessengerContextAction.Ignore);
            else
                entries.Add(EMessengerContextAction.Unignore);

            return entries;
        }

        private List<PlayerRelationData> GetPlayersWithRelation(EPlayerRelationType _eType)
        {
            // With Frontend.Version.UseOldVersion set, the list comes from GetPlayerRelations.
            // Otherwise it is built from the manager's dictionary, and a missing relation type
            // gives an empty list.
            if (Frontend.Version.UseOldVersion)
            {
                return GetPlayerRelations(_eType);
            }
            else
            {
                List<PlayerRelationData> players = new List<PlayerRelationData>();

                List<PlayerRelationData> relations = null;
                if (m_MessengerManager.PlayerRelations.TryGetValue(_eType, out relations))
                {
                    foreach (PlayerRelationData rel in relations)
                    {
                        // A blank name is replaced with a translated placeholder on the stored
                        // relation object itself, so the change stays in the manager's data.
                        if (string.IsNullOrEmpty(rel.OtherPlayerName) == true)
                            rel.OtherPlayerName = Localization.Translate("Concealed Newbie Name");

                        players.Add(rel);
                    }
                }

                // Sorted by the player's name, with placeholder names sorting together.
                return players.OrderBy(x => x.OtherPlayerName).ToList();
            }
        }

        /// <summary>
        /// Time when the current bubble appeared. CheckBubbleQueue compares it with the display
        /// duration.
        /// </summary>
        private DateTime m_BubbleShownDate = DateTime.UtcNow;

        private void AddBubbleMessage(Message _message)
        {
            // The queue holds at most 20 messages, and messages arriving after that are dropped.
            if (m_BubbleQueue.Count == 20)
                return;

            // An empty queue means nothing is on screen, so the message is shown at once. It is
            // queued in every case, so the head of the queue is always the bubble being shown.
            if (m_BubbleQueue.Count == 0)
            {
                ShowMessageBubble(_message);
                m_BubbleShownDate = DateTime.UtcNow;
            }

            m_BubbleQueue.Enqueue(new KeyValuePair<DateTime, Message>(DateTime.UtcNow, _message));
        }

        private void CheckBubbleQueue()
        {
            if (m_BubbleQueue.Count > 0)
            {
                KeyValuePair<DateTime, Message> rnnmMsg = m_BubbleQueue.Peek();
                // The bubble shows for 3 seconds, or 6 when the message has more than 10
                // characters. "hi" gets 3 seconds, a longer sentence 6.
                int iSecondsVisible = 3;

                if (rnnmMsg.Value.Content.Length > 10)
                    iSecondsVisible = 6;

                if (m_BubbleShownDate.AddSeconds(iSecondsVisible) <= DateTime.UtcNow)
                {
                    // When time is up the shown message is removed. The next one is then displayed
                    // with a blink and its time is restarted, or the bubble is hidden if the queue
                    // is empty.
                    m_BubbleQueue.Dequeue();

                    if (m_BubbleQueue.Count > 0)
                    {
                        KeyValuePair<DateTime, Message> nextMsg = m_BubbleQueue.Peek();
                        ShowMessageBubble(nextMsg.Value);
                        m_BubbleShownDate = DateTime.UtcNow;
                        BlinkMessageBubble();
                    }
                    else
                        HideMessageBubble();
                }
            }
        }
    }
}
