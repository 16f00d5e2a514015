/*
 * Builds the screens for choosing players for a new or extended conversation and for a channel's
 * options page, and handles clicks on the options page. Each method changes window state on the
 * class (the selected-player list, the three candidate lists, the mode flag and the recipients
 * list) and then pushes widget changes through NuiManager.Instance.SendUpdate, addressing widgets
 * by path strings. NewConversationUpdateLists loads the recent, alliance and friends lists. The
 * fill methods and the selection refresh then mark each row as selected, unselected or already in
 * the channel. OptionsViewButtonClicked moves between views and calls OptionsViewUpdate-style
 * methods to redraw the options page.
 */
#region Using Statements

#region System
using System;
using System.Linq;
#endregion

#region Magma
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
#endregion

#region Messenger
using Messenger;
using Messenger.Shared;
#endregion

#region MessengerFrontend
using MessengerFrontend.Data;
#endregion

#region Frontend
#endregion

#region MagmaEngine
using SyraLin.Localization;
#endregion
#endregion


namespace MessengerFrontend
{
  /// <summary>
  /// The messenger menu.
  /// </summary>
  public partial class MessengerWindow
    : Frontend.UI.Windows.IBtnBackBehaviour
  {
    /// <summary>
    /// Allows creating a conversation only when at least one player is picked. An empty
    /// m_NewConversationSelectedPlayer disables the button.
    /// </summary>
    private void NewConversationUpdateCreateButton()
    {
      NuiManager.Instance.SendUpdate(_factory =>
      {
        ButtonProxy btnCreate = _factory.Create<ButtonProxy>("MessengerWindow.grpNewConversation.btnCreateConversation@");
        btnCreate.Enabled = m_NewConversationSelectedPlayer.Count > 0;
      });
    }

    /// <summary>
    /// Fills only the rows a virtual list box has just scrolled into view. The range runs from
    /// StartIndex up to, but not including, StartIndex + Count. For example, StartIndex 20 and
    /// Count 10 fill rows 20 to 29. An event from any list not named below is ignored.
    /// </summary>
    private void NewConversationVisibleItemsChanged(EventProperties _eventProperties)
    {
      // The cast assumes every event routed here carries ListBoxVisibleItemsEventData; other data
      // would throw InvalidCastException.
      ListBoxVisibleItemsEventData eventData = (ListBoxVisibleItemsEventData)_eventProperties.Data;

      if (_eventProperties.SourceName == "vlbRecent")
      {
        NuiManager.Instance.SendUpdate(_factory =>
        {
          VirtualListBoxProxy vlb = _factory.Create<VirtualListBoxProxy>("MessengerWindow.grpNewConversation.vlbRecent@");
          NewConversationSetPlayerInfoRecent(vlb, eventData.StartIndex, eventData.StartIndex + eventData.Count);
        });
        return;
      }

      if (_eventProperties.SourceName == "vlbAlliance")
      {
        NuiManager.Instance.SendUpdate(_factory =>
        {
          VirtualListBoxProxy vlb = _factory.Create<VirtualListBoxProxy>("MessengerWindow.grpNewConversation.vlbAlliance@");
          NewConversationSetPlayerInfoAlliance(vlb, eventData.StartIndex, eventData.StartIndex + eventData.Count);
        });
        return;
      }

      if (_eventProperties.SourceName == "vlbFriends")
      {
        NuiManager.Instance.SendUpdate(_factory =>
        {
          VirtualListBoxProxy vlb = _factory.Create<VirtualListBoxProxy>("MessengerWindow.grpNewConversation.vlbFriends@");
          NewConversationSetPlayerInfoFriends(vlb, eventData.StartIndex, eventData.StartIndex + eventData.Count);
        });
        return;
      }

      if (_eventProperties.SourceName == "vlbParticipants")
      {
        NuiManager.Instance.SendUpdate(_factory =>
        {
          VirtualListBoxProxy vlb = _factory.Create<VirtualListBoxProxy>("MessengerWindow.grpNewConversation.vlbParticipants@");
          NewConversationSetParticipants(vlb, eventData.StartIndex, eventData.StartIndex + eventData.Count);
        });
      }
    }

    /// <summary>
    /// Redraws everything that depends on the current selection: the title, the participants strip
    /// and the selection switch on every row of all three candidate lists. Row names are left as
    /// they are.
    /// </summary>
    private void OldUpdateSelection()
    {
      NuiManager.Instance.SendUpdate(_factory =>
      {
        // GetSelectedPlayerName turns each selected tuple into display text. Ordering follows
        // m_NewConversationSelectedPlayer, so names appear in the order players were picked.
        string[] selectedNames = m_NewConversationSelectedPlayer.Select(GetSelectedPlayerName).ToArray();
        string title;
        string names;

        // In new-conversation mode the title is the joined names, such as "Ann, Bo", or the
        // localized default when nothing is picked. In add-participants mode the names are
        // formatted into a localized text, even when the names are empty.
        if (m_bNewConversationMode)
        {
          names = string.Join(", ", selectedNames);
          if (string.IsNullOrEmpty(names))
          {
            title = Localization.Translate("Messenger_NewConversation");
          }
          else
          {
            title = names;
          }
        }
        else
        {
          names = string.Join(", ", selectedNames);
          title = Localization.TranslateFormat("Messenger_AddParticipants", new object[] { names });
        }

        LabelProxy lblTitle = _factory.Create<LabelProxy>("MessengerWindow.grpNewConversation@lblTitle");
        lblTitle.Text = title;

        SwitchProxy swtSelection = _factory.Create<SwitchProxy>("MessengerWindow.grpNewConversation.swtParticipantsList@");
        // Index 1 shows the participants list once anyone is picked, and index 0 shows the empty
        // state.
        swtSelection.CurrentIndex = m_NewConversationSelectedPlayer.Count > 0 ? 1 : 0;

        VirtualListBoxProxy vlb = _factory.Create<VirtualListBoxProxy>("MessengerWindow.grpNewConversation.vlbParticipants@");
        // ItemCount is set before the fill so that every index from 0 to Count - 1 exists when
        // NewConversationSetParticipants writes to it.
        vlb.ItemCount = m_NewConversationSelectedPlayer.Count;
        NewConversationSetParticipants(vlb, 0, m_NewConversationSelectedPlayer.Count);

        vlb = _factory.Create<VirtualListBoxProxy>("MessengerWindow.grpNewConversation.vlbRecent@");
        // Row switch states used in all three lists: 2 marks a player already in CurrentChannel
        // (add mode only), 0 marks a player in the selection, and 1 marks everyone else. The early
        // continue keeps state 2 from being overwritten.
        for (int i = 0; i < m_NewConversationRecentInteractionData.Length; i++)
        {
          swtSelection = vlb.GetItem<SwitchProxy>(i, "swtSelection");
          long playerId = m_NewConversationRecentInteractionData[i].OtherPlayerId;
          if (!m_bNewConversationMode)
          {
            if (CurrentChannel.Participants.Any(p => p.PlayerId == playerId))
            {
              swtSelection.CurrentIndex = 2;
              continue;
            }
          }
          swtSelection.CurrentIndex = m_NewConversationSelectedPlayer.Any(t => t.Item1 == playerId) ? 0 : 1;
        }

        vlb = _factory.Create<VirtualListBoxProxy>("MessengerWindow.grpNewConversation.vlbAlliance@");
        for (int i = 0; i < m_NewConversationAllianceInteractionData.Count; i++)
        {
          swtSelection = vlb.GetItem<SwitchProxy>(i, "swtSelection");
          long playerId = m_NewConversationAllianceInteractionData[i].PlayerId;
          if (!m_bNewConversationMode)
          {
            if (CurrentChannel.Participants.Any(p => p.PlayerId == playerId))
            {
              swtSelection.CurrentIndex = 2;
              continue;
            }
          }
          swtSelection.CurrentIndex = m_NewConversationSelectedPlayer.Any(t => t.Item1 == playerId) ? 0 : 1;
        }

        vlb = _factory.Create<VirtualListBoxProxy>("MessengerWindow.grpNewConversation.vlbFriends@");
        for (int i = 0; i < m_NewConversationFriendsRelationData.Count; i++)
        {
          swtSelection = vlb.GetItem<SwitchProxy>(i, "swtSelection");
          long playerId = m_NewConversationFriendsRelationData[i].OtherPlayerId;
          if (!m_bNewConversationMode)
          {
            if (CurrentChannel.Participants.Any(p => p.PlayerId == playerId))
            {
              swtSelection.CurrentIndex = 2;
              continue;
            }
          }
          swtSelection.CurrentIndex = m_NewConversationSelectedPlayer.Any(t => t.Item1 == playerId) ? 0 : 1;
        }
      });
    }

    /// <summary>
    /// Reloads the three candidate lists. The recent list arrives through a callback from
    /// m_MessengerManager, while the alliance and friends lists are read at once and queued
    /// straight away. The recent list may therefore appear after the other two.
    /// </summary>
    private void NewConversationUpdateLists()
    {
      // Keeps the current selection only when the NewConversation view is already showing and
      // something is picked. In every other case the selection starts empty.
      if (m_eCurrentView != EView.NewConversation || m_NewConversationSelectedPlayer.Count <= 0)
      {
        m_NewConversationSelectedPlayer.Clear();
      }

      m_MessengerManager.GetRecentInteractions(interactionData =>
      {
        // A null result becomes an empty array so that the sort and later indexing never meet
        // null. The list is then ordered newest first by GetInteractionTimeForSort.
        m_NewConversationRecentInteractionData = interactionData ?? new InteractionData[0];
        m_NewConversationRecentInteractionData = m_NewConversationRecentInteractionData.OrderByDescending(GetInteractionTimeForSort).ToArray();
        NuiManager.Instance.SendUpdate(NewConversationInitRecent);
      });

      m_NewConversationAllianceInteractionData = GetAllianceMembers();
      NuiManager.Instance.SendUpdate(_factory =>
      {
        VirtualListBoxProxy vlb = _factory.Create<VirtualListBoxProxy>("MessengerWindow.grpNewConversation.vlbAlliance@");
        // The default item gets an empty name and switch state 1 (unselected). This makes rows
        // that are not yet filled look blank and unselected.
        vlb.ItemCount = m_NewConversationAllianceInteractionData.Count;
        LabelProxy lblPlayerName = vlb.GetDefaultItem<LabelProxy>("lblPlayerName");
        lblPlayerName.Text = "";
        SwitchProxy swt = vlb.GetDefaultItem<SwitchProxy>("swtSelection");
        swt.CurrentIndex = 1;
        NewConversationSetPlayerInfoAlliance(vlb, 0, m_NewConversationAllianceInteractionData.Count);
        swt = _factory.Create<SwitchProxy>("MessengerWindow.grpNewConversation@swtAlliance");
        // swtAlliance uses index 1 when there are alliance members and index 0 for the empty
        // placeholder.
        swt.CurrentIndex = m_NewConversationAllianceInteractionData.Count > 0 ? 1 : 0;
      });

      m_NewConversationFriendsRelationData = GetPlayersWithRelation(EPlayerRelationType.Friend);
      NuiManager.Instance.SendUpdate(CheckBoxSelectionStateAndSetPlayerNames_600_4_000);
    }

    /// <summary>
    /// The old build's fill of the new conversation's friends list.
    /// </summary>
    private void CheckBoxSelectionStateAndSetPlayerNames_600_4_000(ProxyFactory _factory)
    {
      VirtualListBoxProxy vlb = _factory.Create<VirtualListBoxProxy>("MessengerWindow.grpNewConversation.vlbFriends@");
      vlb.ItemCount = m_NewConversationFriendsRelationData.Count;
      LabelProxy lblPlayerName = vlb.GetDefaultItem<LabelProxy>("lblPlayerName");
      lblPlayerName.Text = "";
      SwitchProxy swt = vlb.GetDefaultItem<SwitchProxy>("swtSelection");
      swt.CurrentIndex = 1;
      NewConversationSetPlayerInfoFriends(vlb, 0, m_NewConversationFriendsRelationData.Count);
      swt = _factory.Create<SwitchProxy>("MessengerWindow.grpNewConversation@swtFriends");
      swt.CurrentIndex = m_NewConversationFriendsRelationData.Count > 0 ? 1 : 0;
    }

    /// <summary>
    /// Writes the name and selection state for friends rows from _iStartIndex up to, but not
    /// including, _iEndIndex. Indices must lie within m_NewConversationFriendsRelationData, or the
    /// indexer throws.
    /// </summary>
    private void NewConversationSetPlayerInfoFriendsOld(VirtualListBoxProxy _vlb, int _iStartIndex, int _iEndIndex)
    {
      for (int i = _iStartIndex; i < _iEndIndex; i++)
      {
        ButtonProxy btnPlayerInfo = _vlb.GetItem<ButtonProxy>(i, "MessengerPlayerInfo");
        // The row index is stored as text in the button's Tag, so that a click handler can parse
        // it back into an index into the matching data list.
        btnPlayerInfo.Tag = i.ToString();
        LabelProxy lblPlayerName = _vlb.GetItem<LabelProxy>(i, "lblPlayerName");
        lblPlayerName.Text = m_NewConversationFriendsRelationData[i].OtherPlayerName;
        SwitchProxy swtSelection = _vlb.GetItem<SwitchProxy>(i, "swtSelection");
        long playerId = m_NewConversationFriendsRelationData[i].OtherPlayerId;
        // Outside new-conversation mode (adding to an existing channel), a player already among
        // CurrentChannel's participants gets state 2 and skips the selection check.
        if (!m_bNewConversationMode)
        {
          if (CurrentChannel.Participants.Any(p => p.PlayerId == playerId))
          {
            swtSelection.CurrentIndex = 2;
            continue;
          }
        }
        swtSelection.CurrentIndex = m_NewConversationSelectedPlayer.Any(t => t.Item1 == playerId) ? 0 : 1;
      }
    }

    /// <summary>
    /// Same row fill as the friends variant, but it reads PlayerName and PlayerId from
    /// m_NewConversationAllianceInteractionData.
    /// </summary>
    private void NewConversationSetPlayerInfoAllianceOld(VirtualListBoxProxy _vlb, int _iStartIndex, int _iEndIndex)
    {
      for (int i = _iStartIndex; i < _iEndIndex; i++)
      {
        ButtonProxy btnPlayerInfo = _vlb.GetItem<ButtonProxy>(i, "MessengerPlayerInfo");
        btnPlayerInfo.Tag = i.ToString();
        LabelProxy lblPlayerName = _vlb.GetItem<LabelProxy>(i, "lblPlayerName");
        lblPlayerName.Text = m_NewConversationAllianceInteractionData[i].PlayerName;
        SwitchProxy swtSelection = _vlb.GetItem<SwitchProxy>(i, "swtSelection");
        long playerId = m_NewConversationAllianceInteractionData[i].PlayerId;
        if (!m_bNewConversationMode)
        {
          if (CurrentChannel.Participants.Any(p => p.PlayerId == playerId))
          {
            swtSelection.CurrentIndex = 2;
            continue;
          }
        }
        swtSelection.CurrentIndex = m_NewConversationSelectedPlayer.Any(t => t.Item1 == playerId) ? 0 : 1;
      }
    }

    /// <summary>
    /// Same row fill for the recent list. Here the participant check also requires CurrentChannel
    /// to be non-null, so with no channel the rows fall through to the plain selected or unselected
    /// state.
    /// </summary>
    private void NewConversationSetPlayerInfoRecentOld(VirtualListBoxProxy _vlb, int _iStartIndex, int _iEndIndex)
    {
      for (int i = _iStartIndex; i < _iEndIndex; i++)
      {
        ButtonProxy btnPlayerInfo = _vlb.GetItem<ButtonProxy>(i, "MessengerPlayerInfo");
        btnPlayerInfo.Tag = i.ToString();
        LabelProxy lblPlayerName = _vlb.GetItem<LabelProxy>(i, "lblPlayerName");
        lblPlayerName.Text = m_NewConversationRecentInteractionData[i].OtherPlayerName;
        SwitchProxy swtSelection = _vlb.GetItem<SwitchProxy>(i, "swtSelection");
        long playerId = m_NewConversationRecentInteractionData[i].OtherPlayerId;
        if (!m_bNewConversationMode && CurrentChannel != null)
        {
          if (CurrentChannel.Participants.Any(p => p.PlayerId == playerId))
          {
            swtSelection.CurrentIndex = 2;
            continue;
          }
        }
        swtSelection.CurrentIndex = m_NewConversationSelectedPlayer.Any(t => t.Item1 == playerId) ? 0 : 1;
      }
    }

    /// <summary>
    /// Queues the channel-options text box update before OptionsViewUpdate. SendUpdate batches are
    /// therefore issued in that order.
    /// </summary>
    private void OptionsViewOpen()
    {
      NuiManager.Instance.SendUpdate(ChannelViewShowChannelOptionsTextbox);
      OptionsViewUpdate();
    }

    /// <summary>
    /// Copies CurrentChannel's settings into the options page. It first derives the editable name,
    /// then sets the name widget, the notification toggles, the recipient list and the initiator
    /// label in one SendUpdate batch.
    /// </summary>
    private void OptionsViewUpdateOld()
    {
      OptionsViewChannelName = CurrentChannel.Name;
      // The editable copy is cut to MessengerConfig.ChannelMaxNameLength characters. For example,
      // a 25-character name with a limit of 20 keeps its first 20 characters.
      // OptionsViewChannelName keeps the full name.
      if (OptionsViewChannelName.Length > MessengerConfig.ChannelMaxNameLength)
      {
        OptionsViewChannelNameShortened = OptionsViewChannelName.Substring(0, MessengerConfig.ChannelMaxNameLength);
      }
      else
      {
        OptionsViewChannelNameShortened = OptionsViewChannelName;
      }

      NuiManager.Instance.SendUpdate(_factory =>
      {
        SwitchProxy swt = _factory.Create<SwitchProxy>("MessengerWindow.grpOptions.swtChannelName@");
        // Only group channels get the editable text box, which shows the shortened name. Other
        // channel types show the full name in a label, with BB control characters escaped so the
        // name is shown as plain text.
        if (CurrentChannel.ChannelType == EChannelType.GroupChannel)
        {
          TextBoxProxy txtChannelName = _factory.Create<TextBoxProxy>("MessengerWindow.grpOptions.txtChannelName.txtText@");
          txtChannelName.Text = OptionsViewChannelNameShortened;
          swt.CurrentIndex = 0;
        }
        else
        {
          LabelProxy lblChannelName = _factory.Create<LabelProxy>("MessengerWindow.grpOptions.lblChannelName@lblCaption");
          lblChannelName.Text = LabelProxy.EscapeBBControlChars(CurrentChannel.Name);
          swt.CurrentIndex = 1;
        }

        swt = _factory.Create<SwitchProxy>("MessengerWindow.grpOptions.swtPushNotificationsEnabled@");
        swt.CurrentIndex = NotificationsEnabled ? 1 : 0;
        ChoiceProxy tbPushNotifications = _factory.Create<ChoiceProxy>("MessengerWindow.grpOptions@tbPushNotifications");
        // The per-channel push choice is enabled only when notifications are enabled overall.
        tbPushNotifications.Enabled = NotificationsEnabled;

        swt = _factory.Create<SwitchProxy>("MessengerWindow.grpOptions.swtRecipient@");
        // swtRecipient uses index 1 for conversation channels, 0 for group channels and 2 for any
        // other type.
        if (CurrentChannel.ChannelType == EChannelType.ConversationChannel)
        {
          swt.CurrentIndex = 1;
        }
        else if (CurrentChannel.ChannelType == EChannelType.GroupChannel)
        {
          swt.CurrentIndex = 0;
        }
        else
        {
          swt.CurrentIndex = 2;
        }

        ButtonProxy btn = _factory.Create<ButtonProxy>("MessengerWindow.grpOptions.btnLeave@");
        btn.Enabled = CurrentChannel.CanLeave;
        btn = _factory.Create<ButtonProxy>("MessengerWindow.grpOptions.btnAddParticipants@");
        btn.Enabled = CurrentChannel.ChannelType == EChannelType.GroupChannel;

        SwitchProxy swtNotification = _factory.Create<SwitchProxy>("MessengerWindow.grpOptions.tbNotification.swtStates@");
        swtNotification.CurrentIndex = CurrentChannel.BubblesEnabled ? 1 : 0;

        SwitchProxy swtPushNotifications = _factory.Create<SwitchProxy>("MessengerWindow.grpOptions.tbPushNotifications.swtStates@");
        // The push switch has two pairs of states. States 0 and 1 are used when notifications are
        // enabled, and 2 and 3 when they are off. In both pairs the higher index means the
        // channel's own push setting is on.
        if (NotificationsEnabled)
        {
          swtPushNotifications.CurrentIndex = CurrentChannel.PushNotificationsEnabled ? 1 : 0;
        }
        else
        {
          swtPushNotifications.CurrentIndex = CurrentChannel.PushNotificationsEnabled ? 3 : 2;
        }

        SwitchProxy swtNewMessageCounter = _factory.Create<SwitchProxy>("MessengerWindow.grpOptions.tbNewMessageCounter.swtStates@");
        swtNewMessageCounter.CurrentIndex = CurrentChannel.ShowIncreaseMessageCounter ? 1 : 0;

        // The list is rebuilt from scratch on each update. The own player is left out for group
        // and conversation channels, while every participant is listed for other channel types.
        m_OptionsViewRecipients.Clear();
        for (int i = 0; i < CurrentChannel.Participants.Count; i++)
        {
          if ((CurrentChannel.ChannelType != EChannelType.GroupChannel && CurrentChannel.ChannelType != EChannelType.ConversationChannel)
            || CurrentChannel.Participants[i].PlayerId != OwnPlayerId)
          {
            m_OptionsViewRecipients.Add(new Tuple<long, string>(CurrentChannel.Participants[i].PlayerId, CurrentChannel.Participants[i].PlayerName));
          }
        }

        VirtualListBoxProxy vlbRecipients = _factory.Create<VirtualListBoxProxy>("MessengerWindow.grpOptions.vlbRecipients@");
        vlbRecipients.ItemCount = m_OptionsViewRecipients.Count;
        // ItemCount is set first, so the full range 0 to Count - 1 can be filled.
        OptionsViewSetRecipientInfo(vlbRecipients, 0, m_OptionsViewRecipients.Count);

        LabelProxy lblInitiator = _factory.Create<LabelProxy>("MessengerWindow.grpOptions.btnInitiator@lblCaption");
        swt = _factory.Create<SwitchProxy>("MessengerWindow.grpOptions.swtChannelInitiator@");
        // With no owner name the switch shows index 1 and the label is emptied. The return only
        // ends this update lambda, and nothing after it is skipped except the owner branch.
        if (string.IsNullOrEmpty(CurrentChannel.OwnerName))
        {
          swt.CurrentIndex = 1;
          lblInitiator.Text = string.Empty;
          return;
        }
        swt.CurrentIndex = 0;
        lblInitiator.Text = CurrentChannel.OwnerName;
      });
    }

    /// <summary>
    /// The old build's answer to "start a new conversation" on a local-only channel: the new
    /// conversation starts with the channel's other participants selected.
    /// </summary>
    private void StartNewConversationFromFakeChannel_600_4_000(bool _result)
    {
      // A false result (the dialog was declined) leaves everything unchanged.
      if (_result)
      {
        m_bNewConversationMode = true;
        SwitchToView(EView.NewConversation);
        // The view switch happens first. The selection is then rebuilt from CurrentChannel's other
        // participants and redrawn, and RemoveFakeChannel is called only after the participants
        // have been copied.
        m_NewConversationSelectedPlayer.Clear();
        foreach (Participant participant in CurrentChannel.Participants)
        {
          if (participant.PlayerId != OwnPlayerId)
          {
            m_NewConversationSelectedPlayer.Add(new Tuple<long, string>(participant.PlayerId, participant.PlayerName));
          }
        }
        UpdateSelection();
        RemoveFakeChannel(CurrentChannel);
      }
    }

    /// <summary>
    /// Returns true for btnLeave, btnAddParticipants, btnNewConversation, btnSave and
    /// MessengerButtonPlayer. It returns false for btnBack, btnEdit, btnInitiator and any unmatched
    /// source.
    /// </summary>
    private bool OptionsViewButtonClicked(EventProperties _eventProperties)
    {
      // The cast runs for every event before the source is checked, so any event reaching this
      // method must carry ButtonEventData.
      ButtonEventData buttonData = (ButtonEventData)_eventProperties.Data;

      if (_eventProperties.SourceName == "btnBack")
      {
        // The stored name is cleared before ChannelViewChannelOptionsSetName is queued.
        OptionsViewChannelName = string.Empty;
        NuiManager.Instance.SendUpdate(ChannelViewChannelOptionsSetName);
        return false;
      }

      if (_eventProperties.SourceName == "btnLeave")
      {
        OpenConfirmationWindow(
          Localization.Translate("Messenger_LeaveConversation_Title"),
          Localization.Translate("Messenger_ConfirmLeaveConversation"),
          Localization.Translate("Messenger_OK"),
          LeaveChannelConfirmed);
        return true;
      }

      if (_eventProperties.SourceName == "btnAddParticipants")
      {
        // The new-conversation screen opens only while the participant count is below
        // ChannelMaxParticipants - 1. With a limit of 10, for example, a channel of 8 may open it,
        // while a channel of 9 gets the red error text.
        if (CurrentChannel.Participants.Count < MessengerConfig.ChannelMaxParticipants - 1)
        {
          // False puts the selection screen into add-participants mode, where existing members
          // show state 2.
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
        // A negative Id marks a fake channel. The user must confirm, and
        // StartNewConversationFromFakeChannel_600_4_000 carries out the switch. Channels with a
        // non-negative Id follow the same steps at once, without removing any channel.
        if (CurrentChannel.Id < 0L)
        {
          OpenConfirmationWindow(
            Localization.Translate("Messenger_P2PChannelWillBeDeleted_Title"),
            Localization.Translate("Messenger_P2PChannelWillBeDeleted_Message"),
            Localization.Translate("Messenger_P2PChannelWillBedDleted_Button"),
            StartNewConversationFromFakeChannel_600_4_000);
        }
        else
        {
          m_bNewConversationMode = true;
          SwitchToView(EView.NewConversation);
          m_NewConversationSelectedPlayer.Clear();
          foreach (Participant participant in CurrentChannel.Participants)
          {
            if (participant.PlayerId != OwnPlayerId)
            {
              m_NewConversationSelectedPlayer.Add(new Tuple<long, string>(participant.PlayerId, participant.PlayerName));
            }
          }
          UpdateSelection();
        }
        return true;
      }

      if (_eventProperties.SourceName == "btnEdit")
      {
        NuiManager.Instance.SendUpdate(_factory =>
        {
          // Switches the field to its editing button state and reloads the shortened name into the
          // text box before StartEdit. Edits therefore always begin from the stored name, not from
          // leftover text.
          SwitchProxy swtButton = _factory.Create<SwitchProxy>("MessengerWindow.grpOptions.txtChannelName.swtButton@");
          swtButton.CurrentIndex = 1;
          TextBoxProxy txtChannelName = _factory.Create<TextBoxProxy>("MessengerWindow.grpOptions.txtChannelName.txtText@");
          txtChannelName.Text = OptionsViewChannelNameShortened;
          txtChannelName.StartEdit();
        });
      }
      else
      {
        if (_eventProperties.SourceName == "btnSave")
        {
          OptionsViewSetChannelName();
          return true;
        }

        if (_eventProperties.SourceName == "btnInitiator")
        {
          if (m_PlayerClicked != null)
          {
            m_PlayerClicked(CurrentChannel.OwnerId, EMessengerContextAction.PlayerInfo);
          }
        }
        else if (_eventProperties.SourceName == "MessengerButtonPlayer")
        {
          int index;
          // The button's Tag holds the row index into m_OptionsViewRecipients. A non-numeric Tag
          // or a missing m_PlayerClicked handler makes the click do nothing, but the event still
          // returns true.
          if (int.TryParse(buttonData.Tag, out index) && m_PlayerClicked != null)
          {
            m_PlayerClicked(m_OptionsViewRecipients[index].Item1, EMessengerContextAction.PlayerInfo);
          }
          return true;
        }
      }
      return false;
    }
  }
}
