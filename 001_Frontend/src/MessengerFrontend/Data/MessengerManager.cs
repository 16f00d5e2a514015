/*
 * Keeps the client's messenger state, a dictionary of channels and a per-type table of player
 * relations, and mirrors it to and from a MessengerMaster built on DataManager.EdgeClient. Init
 * hooks DataManager connection events. Each connect builds a fresh MessengerMaster, rewires its
 * push events to the private handlers in the Network region and sends ClientReady, and
 * OnStartSession then reconciles the channel set against the server's snapshot. Public calls such
 * as SendMessage or AddFriend run as Begin/End pairs through DataManager.GameStateCommand and
 * report back through optional callbacks or the RaiseError event. Conversations not yet created on
 * the server are held as local placeholder channels under the negated player id until
 * CreateConversationChannel drops them.
 */
using Frontend.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using Messenger.Shared;
using Messenger;

namespace MessengerFrontend.Data
{
    public class MessengerManager
    {
        /// <summary>
        /// Channels keyed by id. Server channels sit under their own Id, while placeholder
        /// conversations from OpenPlayerConversation sit under the negated id of the other player,
        /// for example -42 for player 42.
        /// </summary>
        private Dictionary<long, Channel> m_Channels = new Dictionary<long, Channel>();
        /// <summary>
        /// Relation lists per relation type, filled from OnStartSession and the relation push
        /// events; every read and write inside this class takes a lock on this dictionary.
        /// </summary>
        private Dictionary<EPlayerRelationType, List<PlayerRelationData>> m_PlayerRelations = new Dictionary<EPlayerRelationType, List<PlayerRelationData>>();

        public event Changed<string> RaiseError;
        public event Changed<IChannel> ChannelAdded;
        public event Changed<IChannel> ChannelRemoved;
        public event Changed ConnectionClosed;
        public event Changed ConnectionOpened;
        public event Changed InteractionsUpdated;

        public event Changed<EPlayerRelationType> RelationAdded;
        public event Changed<EPlayerRelationType> RelationRemoved;

        private bool m_bIsConnected;

        private MessengerMaster m_MessengerMasterChannel;
        /// <summary>
        /// Static, so one value is shared by every MessengerManager instance; it is used to tell
        /// the own participant apart from the others and is set back to zero by VersionChangeReset.
        /// </summary>
        private static long m_OwnPlayerId;
        private string m_OwnPlayerName;

        /// <summary>
        /// Channel types for which StartViewingChannel and StopViewingChannel notify the server;
        /// viewing a channel of any other type sends no viewing request.
        /// </summary>
        EChannelType[] m_AllowedChannelTypesForLastSeenUpdate = new EChannelType[] { 
            EChannelType.AllianceChannel, 
            EChannelType.AllianceOfficerChannel,
            EChannelType.AllianceInvitationChannel,
            EChannelType.ConversationChannel,
            EChannelType.GroupChannel,
            EChannelType.CombatReportChannel 
        };

        public static long OwnPlayerId { get { return m_OwnPlayerId; } }

        public MessengerManager()
        {
        }

        /// <summary>
        /// Subscribes to DataManager's connection events and, when a connection already exists,
        /// opens the messenger session at once instead of waiting for the next GameConnected. Each
        /// call adds another pair of subscriptions.
        /// </summary>
        public void Init()
        {
            DataManager.OnGameServerConnectionChanged += ServerConnectionChanged;
            DataManager.OnGameConnected += GameConnected;

            if (DataManager.IsConnected)
            {
                OnConnectionOpen();
            }
        }

        /// <summary>
        /// OpenPlayerConversation, CreateGroupConversationChannel and the participant matching in
        /// OnNewChannel read these values, so calls made before this one see whatever id and name
        /// were stored earlier.
        /// </summary>
        public void SetOwnPlayer(long _iPlayerId, string _sPlayerName)
        {
            m_OwnPlayerId = _iPlayerId;
            m_OwnPlayerName = _sPlayerName;
        }

        /// <summary>
        /// Returns an existing conversation channel that lists the player as a participant.
        /// Otherwise it builds a local placeholder from both players' ids and names and stores it
        /// under the negated player id, which raises ChannelAdded. The server is not contacted
        /// here.
        /// </summary>
        public IChannel OpenPlayerConversation(long _iPlayerId, string _sPlayerName)
        {
            Channel channel = m_Channels.Values.FirstOrDefault(c => c.ChannelType == EChannelType.ConversationChannel && c.Participants.Any(p => p.PlayerId == _iPlayerId));

            if (channel == null)
            {
                channel = Channel.CreateFakeConversationChannel(_iPlayerId, _sPlayerName, _sPlayerName, m_OwnPlayerId, m_OwnPlayerName);

                AddChannel(-_iPlayerId, channel);
            }

            return channel;
        }

        /// <summary>
        /// Registers a channel and forwards its three option-change events to SendChannelOptions,
        /// so a change to a channel setting is sent to the server. Dictionary.Add throws
        /// ArgumentException if the id is already present.
        /// </summary>
        private void AddChannel(long _iId, Channel _channel)
        {
            m_Channels.Add(_iId, _channel);

            _channel.ShowIncreaseMessageCounterChanged += OnShowIncreaseMessageCounterChanged;
            _channel.PushNotificationsEnabledChanged += OnPushNotificationsEnabledChanged;
            _channel.BubblesEnabledChanged += OnBubblesEnabledChanged;

            if (ChannelAdded != null)
                ChannelAdded(_channel);
        }

        /// <summary>
        /// Counterpart of AddChannel: detaches the same three handlers before dropping the entry,
        /// so a removed channel's option changes are no longer sent, then raises ChannelRemoved.
        /// Unknown ids are ignored.
        /// </summary>
        private void RemoveChannel(long _iId)
        {
            Channel _channelToRemove;

            if (m_Channels.TryGetValue(_iId, out _channelToRemove))
            {
                _channelToRemove.ShowIncreaseMessageCounterChanged -= OnShowIncreaseMessageCounterChanged;
                _channelToRemove.PushNotificationsEnabledChanged -= OnPushNotificationsEnabledChanged;
                _channelToRemove.BubblesEnabledChanged -= OnBubblesEnabledChanged;

                m_Channels.Remove(_iId);

                if (ChannelRemoved != null)
                    ChannelRemoved(_channelToRemove);
            }
        }

        /// <summary>
        /// Each of these three handlers maps one channel property to its EChannelOption and pushes
        /// the current value; BubblesEnabled maps to ShowNotification.
        /// </summary>
        private void OnBubblesEnabledChanged(IChannel _arg)
        {
            SendChannelOptions(_arg.Id, EChannelOption.ShowNotification, _arg.BubblesEnabled);
        }

        private void OnPushNotificationsEnabledChanged(IChannel _arg)
        {
            SendChannelOptions(_arg.Id, EChannelOption.PushNotifications, _arg.PushNotificationsEnabled);
        }

        private void OnShowIncreaseMessageCounterChanged(IChannel _arg)
        {
            SendChannelOptions(_arg.Id, EChannelOption.IncreaseNewCounter, _arg.ShowIncreaseMessageCounter);
        }

        /// <summary>
        /// Asks the server to open a conversation with another player and post the initial message.
        /// On result 0 the placeholder stored under the negated player id is dropped and _callback
        /// receives the new channel id.
        /// </summary>
        public void CreateConversationChannel(long _iOtherPlayerId, string _sInitialMessage, Action<long> _callback = null, Action _callbackFailed = null)
        {
            DataManager.GameStateCommand((callback) =>
            {
                m_MessengerMasterChannel.BeginCreateConversationChannel(_iOtherPlayerId, _sInitialMessage, callback, null);
            },
            delegate(IAsyncResult asyncResult)
            {
                CreateChannelResult channelResult = this.m_MessengerMasterChannel.EndCreateConversationChannel(asyncResult);
                if (channelResult.Result == 0)
                {
                    // Removes the placeholder directly from the dictionary rather than through
                    // RemoveChannel, so no ChannelRemoved event is raised for it; a missing key is
                    // ignored by Dictionary.Remove.
                    this.m_Channels.Remove(-_iOtherPlayerId);
                    if (_callback != null)
                    {
                        _callback(channelResult.ChannelId);
                    }
                }
                else if (this.RaiseError != null)
                {
                    // Error handling is nested under the RaiseError check, so with no subscriber
                    // no text is shown and _callbackFailed is not invoked. BlockedByUser and
                    // UserMuted show a specific text, call _callbackFailed and return; every other
                    // code falls through to the general text without calling _callbackFailed.
                    switch ((EMessengerErrorCode)channelResult.Result)
                    {
                        case EMessengerErrorCode.BlockedByUser:
                            this.RaiseError(SyraLin.Localization.Localization.Translate("Messenger_ErrorChannelCreationFailedBlockedOrIgnored"));
                            if (_callbackFailed != null)
                            {
                                _callbackFailed();
                            }
                            return;

                        case EMessengerErrorCode.UserMuted:
                            this.RaiseError(SyraLin.Localization.Localization.Translate("Messenger_ErrorUserMuted"));
                            if (_callbackFailed != null)
                            {
                                _callbackFailed();
                            }
                            return;
                    }
                    this.RaiseError(SyraLin.Localization.Localization.Translate("Messenger_ErrorChannelCreationFailedGeneral"));
                }
            });
        }

        /// <summary>
        /// Reuses a group channel only when it has no name and its participants other than the own
        /// player form exactly the requested set. HashSet.SetEquals ignores order and duplicates,
        /// so a request for 7, 9, 9 matches a channel holding the own player, 9 and 7. A match
        /// calls _callback with its id without a server round trip; otherwise a new group is
        /// requested from the server.
        /// </summary>
        public void CreateGroupConversationChannel(long[] _iOtherPlayerIds, string _channelName, Action<long> _callback = null, Action<long> _callbackFailed = null)
        {
            Channel channel = this.m_Channels.Values.FirstOrDefault(c => c.ChannelType == EChannelType.GroupChannel && new HashSet<long>(c.Participants.Where(p => p.PlayerId != m_OwnPlayerId).Select(p => p.PlayerId)).SetEquals(_iOtherPlayerIds));
            if ((channel != null) && (channel.Name == null))
            {
                if (_callback != null)
                {
                    _callback(channel.Id);
                }
            }
            else
            {
                DataManager.GameStateCommand(delegate(AsyncCallback callback)
                {
                    this.m_MessengerMasterChannel.BeginCreateGroupChannel(_iOtherPlayerIds, null, callback, null);
                },
                delegate(IAsyncResult asyncResult)
                {
                    CreateChannelResult channelResult = this.m_MessengerMasterChannel.EndCreateGroupChannel(asyncResult);
                    if (channelResult.Result == 0)
                    {
                        if (_callback != null)
                        {
                            _callback(channelResult.ChannelId);
                        }
                    }
                    else
                    {
                        if (this.RaiseError != null)
                        {
                            // Here _callbackFailed receives the ChannelId from the result.
                            // NoChange and UserMuted call it, while other codes only show the
                            // general text. As in CreateConversationChannel, nothing is reported
                            // without a RaiseError subscriber.
                            switch (channelResult.Result)
                            {

                                case (int)EMessengerErrorCode.NoChange:
                                    this.RaiseError(SyraLin.Localization.Localization.Translate("Messenger_ErrorChannelCreationFailedBlockedOrIgnored"));
                                    if (_callbackFailed != null)
                                    {
                                        _callbackFailed(channelResult.ChannelId);
                                    }
                                    break;

                                case (int)EMessengerErrorCode.UserMuted:
                                    this.RaiseError(SyraLin.Localization.Localization.Translate("Messenger_ErrorUserMuted"));
                                    if (_callbackFailed != null)
                                    {
                                        _callbackFailed(channelResult.ChannelId);
                                    }
                                    break;

                                default:
                                    this.RaiseError(SyraLin.Localization.Localization.Translate("Messenger_ErrorChannelCreationFailedGeneral"));
                                    break;
                            }
                        }
                    }

                });
            }
        }

        /// <summary>
        /// Posts a message to a channel. _callback runs as soon as the response arrives, whatever
        /// the result, and before any error text is raised. Only BlockedByUser and UserMuted
        /// produce an error; other non-zero codes are silent.
        /// </summary>
        public void SendMessage(long _iChannelId, string _sMessageContent, Action _callback)
        {
            DataManager.GameStateCommand((callback) =>
            {
                m_MessengerMasterChannel.BeginSendMessage(_iChannelId, _sMessageContent, callback, null);
            },
            ar =>
            {
                int iResult = m_MessengerMasterChannel.EndSendMessage(ar);

                if (_callback != null)
                    _callback();

                switch ((EMessengerErrorCode)iResult)
                {
                    case EMessengerErrorCode.BlockedByUser:
                        RaiseError(SyraLin.Localization.Localization.Translate("Messenger_ErrorChannelCreationFailedBlockedByUser"));
                        break;

                    case EMessengerErrorCode.UserMuted:
                        RaiseError(SyraLin.Localization.Localization.Translate("Messenger_ErrorUserMuted"));
                        break;
                }
            });
        }

        /// <summary>
        /// Adds players to a group channel on the server. The local participant list is not touched
        /// here; OnNewParticipant is the handler that changes it.
        /// </summary>
        public void AddParticipants(long _iChannelId, long[] _iPlayerIds)
        {
            DataManager.GameStateCommand((callback) =>
            {
                m_MessengerMasterChannel.BeginAddParticipantToGroupChannel(_iChannelId, _iPlayerIds, callback, null);
            },
            ar =>
            {
                m_MessengerMasterChannel.EndAddParticipantToGroupChannel(ar);
            });
        }

        /// <summary>
        /// Leaves a channel on the server and then calls _callback. The local entry is not removed
        /// here; removal happens in OnLeftChannel.
        /// </summary>
        public void LeaveChannel(long _iChannelId, Action _callback)
        {
            DataManager.GameStateCommand((callback) =>
            {
                m_MessengerMasterChannel.BeginLeaveChannel(_iChannelId, callback, null);
            },
            ar =>
            {
                m_MessengerMasterChannel.EndLeaveChannel(ar);

                if (_callback != null)
                    _callback();
            });
        }

        /// <summary>
        /// Fetches a channel's full message list. A null channel completes immediately through
        /// _callback, so callers can chain on it either way. IsFetchingMessages is set inside the
        /// begin delegate and cleared in the response handler. A null result leaves the existing
        /// messages untouched but still clears the flag and calls _callback.
        /// </summary>
        public void GetAllChannelMessages(Channel _channel, Action _callback = null)
        {
            if (_channel == null)
            {
                if (_callback != null)
                    _callback();

                return;
            }

            DataManager.GameStateCommand((callback) =>
            {
                _channel.IsFetchingMessages = true;
                m_MessengerMasterChannel.BeginGetAllChannelMessages(_channel.Id, callback, null);
            },
            ar =>
            {
                MessageData[] messages = m_MessengerMasterChannel.EndGetAllChannelMessages(ar);

                _channel.IsFetchingMessages = false;

                if (messages != null)
                {
                    // Each MessageData is converted through Message.CreateMessage; the LINQ
                    // projection is lazy and is only enumerated inside UpdateMessages.
                    _channel.UpdateMessages(messages.Select(m => Message.CreateMessage(m)));
                }

                if (_callback != null)
                {
                    _callback();
                }
            });
        }

        /// <summary>
        /// Loads the recent interaction list. In the non-legacy path, entries without a name get a
        /// translated placeholder name written into the returned objects before _callback sees
        /// them.
        /// </summary>
        public void GetRecentInteractions(Action<InteractionData[]> _callback)
        {
            DataManager.GameStateCommand((callback) =>
            {
                m_MessengerMasterChannel.BeginGetRecentInteractions(callback, null);
            },
            ar =>
            {
                // Frontend.Version.UseOldVersion chooses between the two paths. Both read the same
                // End call, and the old path passes the array on unchanged.
                if (Frontend.Version.UseOldVersion)
                {
                    InteractionData[] oldInteractions = m_MessengerMasterChannel.EndGetRecentInteractions(ar);
                    if (_callback != null)
                        _callback(oldInteractions);
                }
                else
                {
                    InteractionData[] interactions = m_MessengerMasterChannel.EndGetRecentInteractions(ar);

                    foreach (InteractionData d in interactions)
                    {
                        if (string.IsNullOrEmpty(d.OtherPlayerName))
                        {
                            d.OtherPlayerName = SyraLin.Localization.Localization.Translate("Concealed Newbie Name");
                        }
                    }

                    if (_callback != null)
                        _callback(interactions);
                }
            });
        }

        /// <summary>
        /// Records an interaction of the given type with a player. The enum is narrowed to a byte
        /// for the request, and _callback fires only when the server returns 0, so failures are
        /// silent.
        /// </summary>
        public void AddRecentInteraction(long _iPlayerId, EInteractionType _interactionType, Action _callback)
        {
            DataManager.GameStateCommand((callback) =>
            {
                m_MessengerMasterChannel.BeginAddRecentInteraction(_iPlayerId, (byte)_interactionType, callback, null);
            },
            ar =>
            {
                int iResult = m_MessengerMasterChannel.EndAddRecentInteraction(ar);

                if (iResult == 0)
                {
                    if (_callback != null)
                        _callback();
                }
            });
        }

        /// <summary>
        /// Renames a channel on the server. The local Channel is not renamed here;
        /// OnChannelDataChanged is the handler that updates channel data.
        /// </summary>
        public void ChangeChannelName(long _iChannelId, string _sChannelName)
        {
            DataManager.GameStateCommand((callback) =>
            {
                m_MessengerMasterChannel.BeginChangeChannelName(_iChannelId, _sChannelName, callback, null);
            },
            ar =>
            {
                m_MessengerMasterChannel.EndChangeChannelName(ar);
            });
        }

        /// <summary>
        /// Called from the per-channel option handlers wired in AddChannel as well as from outside;
        /// the option enum is sent as its int value.
        /// </summary>
        public void SendChannelOptions(long _iChannelId, EChannelOption _eOption, bool _value)
        {
            DataManager.GameStateCommand((callback) =>
            {
                m_MessengerMasterChannel.BeginChangeChannelOption(_iChannelId, (int)_eOption, _value, callback, null);
            },
            ar =>
            {
                m_MessengerMasterChannel.EndChangeChannelName(ar);
            });
        }

        /// <summary>
        /// Looks the channel up by its Id, so a channel not stored under that key sends nothing and
        /// loads nothing. For allowed types the server is told the channel is being viewed.
        /// _channel must not be null, since its Id is read first.
        /// </summary>
        public void StartViewingChannel(IChannel _channel)
        {
            Channel channel = null;

            if (m_Channels.TryGetValue(_channel.Id, out channel))
            {
                if (m_AllowedChannelTypesForLastSeenUpdate.Contains(channel.ChannelType))
                {
                    DataManager.GameStateCommand((callback) =>
                    {
                        m_MessengerMasterChannel.BeginStartViewingChannel(_channel.Id, callback, null);
                    },
                    ar =>
                    {
                        m_MessengerMasterChannel.EndStartViewingChannel(ar);
                    });
                }
            }

            // Runs independently of the viewing notification, so a stored channel of a type
            // outside the allowed list still gets its first message load. Channels with a negative
            // Id are never fetched.
            if (channel != null && channel.Id >= 0 && channel.IsInitialized == false)
            {
                GetAllChannelMessages(channel, null);
            }
        }

        /// <summary>
        /// Accepts null and acts only on Channel instances of an allowed type. Unlike
        /// StartViewingChannel, it does not require the channel to be in the dictionary.
        /// </summary>
        public void StopViewingChannel(IChannel _channel)
        {
            if (_channel != null && _channel is Channel && m_AllowedChannelTypesForLastSeenUpdate.Contains(_channel.ChannelType))
            {
                DataManager.GameStateCommand((callback) =>
                {
                    m_MessengerMasterChannel.BeginStopViewingChannel(_channel.Id, callback, null);
                },
                ar =>
                {
                    m_MessengerMasterChannel.EndStopViewingChannel(ar);
                });
            }
        }

        /// <summary>
        /// Shared by AddFriend and AddIgnore. The relation type is sent as a byte and the result is
        /// discarded, and m_PlayerRelations is not updated here but in OnPlayerRelationAdded.
        /// </summary>
        private void AddPlayerRelation(EPlayerRelationType _eRelationType, long _iOtherPlayerId)
        {
            DataManager.GameStateCommand((callback) =>
            {
                m_MessengerMasterChannel.BeginAddPlayerRelation((byte)_eRelationType, _iOtherPlayerId, callback, null);
            },
            ar =>
            {
                m_MessengerMasterChannel.EndAddPlayerRelation(ar);
            });
        }

        public void AddFriend(long _iOtherPlayerId)
        {
            AddPlayerRelation(EPlayerRelationType.Friend, _iOtherPlayerId);
        }

        public void AddIgnore(long _iOtherPlayerId)
        {
            AddPlayerRelation(EPlayerRelationType.Ignore, _iOtherPlayerId);
        }

        /// <summary>
        /// Removal counterpart of AddPlayerRelation. The optional _callback runs after the End call
        /// whatever it returned, and the local list is left to OnPlayerRelationRemoved.
        /// </summary>
        private void RemovePlayerRelation(EPlayerRelationType _eRelationType, long _iOtherPlayerId, Action _callback = null)
        {
            DataManager.GameStateCommand((callback) =>
            {
                m_MessengerMasterChannel.BeginRemovePlayerRelation((byte)_eRelationType, _iOtherPlayerId, callback, null);
            },
            ar =>
            {
                m_MessengerMasterChannel.EndRemovePlayerRelation(ar);

                if (_callback != null)
                    _callback();
            });
        }

        public void RemoveFriend(long _iOtherPlayerId)
        {
            RemovePlayerRelation(EPlayerRelationType.Friend, _iOtherPlayerId, null);
        }

        /// <summary>
        /// After the server replies, every channel containing that player is Reset. Only the
        /// channel whose id equals _currentChannelId is reloaded at once through
        /// GetAllChannelMessages; an id that matches no channel reloads none.
        /// </summary>
        public void RemoveIgnore(long _iOtherPlayerId, long _currentChannelId)
        {
            RemovePlayerRelation(EPlayerRelationType.Ignore, _iOtherPlayerId, () =>
            {
                foreach (Channel channel in m_Channels.Values)
                {
                    if (channel.Participants.Any(p => p.PlayerId == _iOtherPlayerId))
                    {
                        channel.Reset();

                        if (channel.Id == _currentChannelId)
                        {
                            GetAllChannelMessages(channel);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Reads under the same lock as the relation handlers; with no Friend list stored yet the
        /// answer is false.
        /// </summary>
        public bool IsFriend(long _iOtherPlayerId)
        {
            lock (m_PlayerRelations)
            {
                List<PlayerRelationData> test;

                if (m_PlayerRelations.TryGetValue(EPlayerRelationType.Friend, out test))
                {
                    return test.Any(d => d.OtherPlayerId == _iOtherPlayerId);
                }
            }

            return false;
        }

        /// <summary>
        /// Same lookup as IsFriend, against the Ignore list.
        /// </summary>
        public bool IsIgnored(long _iOtherPlayerId)
        {
            lock (m_PlayerRelations)
            {
                List<PlayerRelationData> test;

                if (m_PlayerRelations.TryGetValue(EPlayerRelationType.Ignore, out test))
                {
                    return test.Any(d => d.OtherPlayerId == _iOtherPlayerId);
                }
            }

            return false;
        }

        #region Network

        /// <summary>
        /// Builds a fresh MessengerMaster on DataManager.EdgeClient for every connect. The previous
        /// instance, if any, first loses all eleven handlers so its events no longer reach this
        /// manager. The new one gets the same eleven, the manager is marked connected, and
        /// ClientReady is sent. Channels and relations are kept and reconciled later in
        /// OnStartSession.
        /// </summary>
        private void OnConnectionOpen()
        {
            if (m_MessengerMasterChannel != null)
            {
                m_MessengerMasterChannel.OnStartSession -= OnStartSession;
                m_MessengerMasterChannel.OnNewMessage -= OnNewMessage;
                m_MessengerMasterChannel.OnNewChannel -= OnNewChannel;
                m_MessengerMasterChannel.OnLeftChannel -= OnLeftChannel;
                m_MessengerMasterChannel.OnChannelDataChanged -= OnChannelDataChanged;
                m_MessengerMasterChannel.OnNewParticipant -= OnNewParticipant;
                m_MessengerMasterChannel.OnParticipantLeft -= OnParticipantLeft;
                m_MessengerMasterChannel.OnInteractionUpdated -= OnInteractionUpdated;
                m_MessengerMasterChannel.OnChannelOldestLastSeenChanged -= OnChannelOldestLastSeenChanged;
                m_MessengerMasterChannel.OnPlayerRelationAdded -= OnPlayerRelationAdded;
                m_MessengerMasterChannel.OnPlayerRelationRemoved -= OnPlayerRelationRemoved;

                m_MessengerMasterChannel = null;
            }

            // The handler list here must mirror the removal list above; a handler added here but
            // missing there stays attached to the old instance after a reconnect.
            m_MessengerMasterChannel = new MessengerMaster(DataManager.EdgeClient);

            m_MessengerMasterChannel.OnStartSession += OnStartSession;
            m_MessengerMasterChannel.OnNewMessage += OnNewMessage;
            m_MessengerMasterChannel.OnNewChannel += OnNewChannel;
            m_MessengerMasterChannel.OnLeftChannel += OnLeftChannel;
            m_MessengerMasterChannel.OnChannelDataChanged += OnChannelDataChanged;
            m_MessengerMasterChannel.OnNewParticipant += OnNewParticipant;
            m_MessengerMasterChannel.OnParticipantLeft += OnParticipantLeft;
            m_MessengerMasterChannel.OnInteractionUpdated += OnInteractionUpdated;
            m_MessengerMasterChannel.OnChannelOldestLastSeenChanged += OnChannelOldestLastSeenChanged;
            m_MessengerMasterChannel.OnPlayerRelationAdded += OnPlayerRelationAdded;
            m_MessengerMasterChannel.OnPlayerRelationRemoved += OnPlayerRelationRemoved;

            m_bIsConnected = true;

            SendClientReady();
        }

        /// <summary>
        /// Announces readiness over the current MessengerMaster; the End result is discarded.
        /// </summary>
        private void SendClientReady()
        {
            DataManager.GameStateCommand((callback) =>
            {
                m_MessengerMasterChannel.BeginClientReady(callback, null);
            },
            ar =>
            {
                m_MessengerMasterChannel.EndClientReady(ar);
            });
        }

        /// <summary>
        /// Every GameConnected reopens the session, including after Init already opened one, and
        /// yields a new MessengerMaster each time.
        /// </summary>
        private void GameConnected(long playerId)
        {
            OnConnectionOpen();
        }

        /// <summary>
        /// Only disconnects are handled here; reconnects come through GameConnected.
        /// </summary>
        private void ServerConnectionChanged()
        {
            if (!DataManager.IsConnected)
            {
                OnConnectionClose();
            }
        }

        /// <summary>
        /// ConnectionClosed is raised before the flag is cleared, so its handlers still read
        /// IsConnected as true. The MessengerMaster and the channels are kept until the next
        /// OnConnectionOpen.
        /// </summary>
        private void OnConnectionClose()
        {
            if (ConnectionClosed != null)
                ConnectionClosed();

            m_bIsConnected = false;
        }

        /// <summary>
        /// Conversation channels are matched against a placeholder by the other participant's
        /// negated id. For example, with own id 5 and participants 5 and 42, the search looks for
        /// Id -42. A placeholder found that way has a negative Id, so a new Channel is still
        /// created from the data and stored under its own Id, and the placeholder is left for
        /// CreateConversationChannel to drop.
        /// </summary>
        private void OnNewChannel(ChannelData _data)
        {
            Channel channel;

            if (_data.ChannelType == (byte)EChannelType.ConversationChannel)
            {
                ParticipantData otherPlayer = _data.Participants.FirstOrDefault(p => p.PlayerId != m_OwnPlayerId);

                channel = m_Channels.Values.FirstOrDefault(c => c.Id == -otherPlayer.PlayerId);
                if (channel == null || channel.Id < 0)
                {
                    channel = Channel.Create(_data);

                    AddChannel(channel.Id, channel);
                }

                // Applies the data again even to a channel just created from it, because Create
                // and Update both receive the same ChannelData.
                channel.Update(_data);
            }
            else
            {
                // Channels of other types go straight into the dictionary; an Id already present
                // makes Dictionary.Add throw.
                channel = Channel.Create(_data);

                AddChannel(channel.Id, channel);
            }
        }

        /// <summary>
        /// Server-pushed removal; ids not in the dictionary are ignored by RemoveChannel.
        /// </summary>
        private void OnLeftChannel(long _iChannelId)
        {
            RemoveChannel(_iChannelId);
        }

        /// <summary>
        /// Updates only channels that are already known; pushes for other ids are dropped.
        /// </summary>
        private void OnChannelDataChanged(ChannelData _data)
        {
            Channel channel;

            if (m_Channels.TryGetValue(_data.Id, out channel))
            {
                channel.Update(_data);
            }
        }

        /// <summary>
        /// Stores the pushed oldest last-seen time on a known channel; other ids are ignored.
        /// </summary>
        private void OnChannelOldestLastSeenChanged(long _iChannelId, DateTime _oldestLastSeen)
        {
            Channel channel;

            if (m_Channels.TryGetValue(_iChannelId, out channel))
            {
                channel.OldestLastSeen = _oldestLastSeen;
            }
        }

        /// <summary>
        /// Reconciles local state with the snapshot delivered at session start. Unknown channels
        /// are added, while known ones have their messages cleared, their data updated and
        /// IsInitialized reset, so StartViewingChannel reloads them on the next view.
        /// ConnectionOpened is raised only after channels and relations are in place.
        /// </summary>
        private void OnStartSession(ChannelData[] _lChannelData, PlayerRelationData[] _lRelations)
        {
            Channel channel;

            foreach (ChannelData data in _lChannelData)
            {
                if (!m_Channels.TryGetValue(data.Id, out channel))
                {
                    AddChannel(data.Id, Channel.Create(data));
                }
                else
                {
                    channel.ClearMessages();
                    channel.Update(data);
                    channel.IsInitialized = false;
                }
            }

            // Iterates a copy of the keys because RemoveChannel modifies the dictionary. Channels
            // with a non-negative Id that are missing from the snapshot are removed, and
            // negative-Id placeholders always stay. For example, local ids 3, 8 and -42 with a
            // snapshot holding 3 leave 3 and -42.
            foreach (long key in m_Channels.Keys.ToArray())
            {
                if (m_Channels[key].Id >= 0)
                {
                    if (!_lChannelData.Any(c => c.Id == m_Channels[key].Id))
                    {
                        RemoveChannel(m_Channels[key].Id);
                    }
                }
            }

            // Relations are merged through the same handler as pushes, so RelationAdded fires once
            // per entry. Entries already stored are not duplicated, and stored relations missing
            // from the snapshot are not removed.
            foreach (PlayerRelationData d in _lRelations)
            {
                OnPlayerRelationAdded(d);
            }

            if (ConnectionOpened != null)
                ConnectionOpened();
        }

        /// <summary>
        /// The Message is built before the lookup, and messages for channels not in the dictionary
        /// are dropped.
        /// </summary>
        private void OnNewMessage(MessageData _data)
        {
            Message msg = Message.CreateMessage(_data);

            Channel channel;

            if (m_Channels.TryGetValue(_data.ChannelId, out channel))
            {
                channel.AddMessage(msg);
            }
        }

        /// <summary>
        /// Wraps each ParticipantData in a Participant and adds it to a known channel; unknown
        /// channel ids are ignored.
        /// </summary>
        private void OnNewParticipant(long _iChannelId, ParticipantData[] _newParticipants)
        {
            Channel channel;

            if (m_Channels.TryGetValue(_iChannelId, out channel))
            {
                foreach (ParticipantData participant in _newParticipants)
                {
                    channel.AddParticipant(new Participant(participant));
                }
            }
        }

        /// <summary>
        /// The channel id comes from the participant data itself; unknown channels are ignored.
        /// </summary>
        private void OnParticipantLeft(ParticipantData _participant)
        {
            Channel channel;

            if (m_Channels.TryGetValue(_participant.ChannelId, out channel))
            {
                channel.RemoveParticipant(_participant.PlayerId);
            }
        }

        /// <summary>
        /// The pushed interaction data is not used; subscribers only learn that something changed
        /// and can reload through GetRecentInteractions.
        /// </summary>
        private void OnInteractionUpdated(InteractionData _interactionData)
        {
            if (this.InteractionsUpdated != null)
            {
                this.InteractionsUpdated();
            }
        }

        /// <summary>
        /// Adds the relation under its type, creating the list on first use, and skips an entry
        /// whose OtherPlayerId is already listed. RelationAdded is raised outside the lock and also
        /// for such skipped duplicates, so an event does not always mean a new entry.
        /// </summary>
        private void OnPlayerRelationAdded(PlayerRelationData _data)
        {
            lock (m_PlayerRelations)
            {
                List<PlayerRelationData> lRelations;
                if (!m_PlayerRelations.TryGetValue((EPlayerRelationType)_data.RelationType, out lRelations))
                {
                    lRelations = new List<PlayerRelationData>();
                    m_PlayerRelations.Add((EPlayerRelationType)_data.RelationType, lRelations);
                }

                if (!lRelations.Any(r => r.OtherPlayerId == _data.OtherPlayerId))
                {
                    lRelations.Add(_data);
                }
            }

            if (RelationAdded != null)
                RelationAdded((EPlayerRelationType)_data.RelationType);
        }

        /// <summary>
        /// Removes every entry with that OtherPlayerId under the given type. A type with no list is
        /// ignored, but RelationRemoved is still raised.
        /// </summary>
        private void OnPlayerRelationRemoved(PlayerRelationData _data)
        {
            lock (m_PlayerRelations)
            {
                List<PlayerRelationData> lRelations;
                if (m_PlayerRelations.TryGetValue((EPlayerRelationType)_data.RelationType, out lRelations))
                {
                    lRelations.RemoveAll(d => d.OtherPlayerId == _data.OtherPlayerId);
                }
            }

            if (RelationRemoved != null)
                RelationRemoved((EPlayerRelationType)_data.RelationType);
        }
        #endregion

        /// <summary>
        /// Set true on connect and false after the ConnectionClosed handlers ran, so it reflects
        /// this manager's session rather than DataManager.IsConnected.
        /// </summary>
        public bool IsConnected { get { return m_bIsConnected; } }

        /// <summary>
        /// Returns the live dictionary itself, so callers reading it do not take the lock used by
        /// IsFriend, IsIgnored and the relation handlers.
        /// </summary>
        public Dictionary<EPlayerRelationType, List<PlayerRelationData>> PlayerRelations { get { return m_PlayerRelations; } }

        /// <summary>
        /// Version change: puts the own player id back to its initial value.
        /// </summary>
        public static void VersionChangeReset()
        {
            // Every instance sees the reset, since the field is static; the value stays 0 until
            // SetOwnPlayer runs again.
            m_OwnPlayerId = 0;
        }

        /// <summary>
        /// The two static holders VersionManager clears; MessengerManager keeps no static state in
        /// them, so there is nothing to reset.
        /// </summary>
        public static class StaticStateA
        {
            public static void VersionChangeReset()
            {
            }
        }

        public static class StaticStateB
        {
            public static void VersionChangeReset()
            {
            }
        }
    }
}
