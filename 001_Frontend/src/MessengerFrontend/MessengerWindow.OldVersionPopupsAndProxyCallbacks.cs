/*
 * Wires the messenger window's UI callbacks to its screen, with every visual change applied by
 * sending a callback to NuiManager.Instance.SendUpdate that creates proxies by path and sets their
 * properties. It covers the channel-options rename box, a context dropdown menu and a tooltip. The
 * dropdown is opened and positioned, its rows are filled, and clicks go back to a stored callback.
 * The tooltip's content depends on the runtime type of the payload. OpenViewContext must store the
 * actions and callback before ContextPopulateActions or ContextMenuButtonEvent use them.
 * ResetGlobals must run after Reset before SortChannels can look up channel priorities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using Messenger.Shared;
using MessengerFrontend.Data;
using MMagma = Magma;
using Frontend.UI;
using Frontend.UI.Windows;
using SyraLin.Localization;
using Messenger;
using Frontend.Helper;


namespace MessengerFrontend
{
    public partial class MessengerWindow : IBtnBackBehaviour
    {
        /// <summary>
        /// Handles text events from the rename box. Typed text is kept in OptionsViewChannelName. A
        /// confirmed entry is handed to OptionsViewSetChannelName and the method returns at once.
        /// An unconfirmed edit instead sets the rename switch back to index 0 and writes
        /// OptionsViewChannelNameShortened back into the box.
        /// </summary>
        private void ChannelViewChannelOptionsTextChanged(EventProperties _eventProperties)
        {
            // A direct cast, so event data of any other type throws InvalidCastException here.
            var eventData = (TextEventData)_eventProperties.Data;
            // Text equal to the current channel name is ignored, so confirming an unchanged name
            // never starts a rename.
            if (_eventProperties.SourceName == "txtText" && CurrentChannel.Name != eventData.Text)
            {
                OptionsViewChannelName = eventData.Text;

                if (eventData.TextConfirmed)
                {
                    OptionsViewSetChannelName();
                    return;
                }

                NuiManager.Instance.SendUpdate(_factory => 
                {
                    var btn = _factory.Create<SwitchProxy>("MessengerWindow.grpOptions.txtChannelName.swtButton@");
                    var text = _factory.Create<TextBoxProxy>("MessengerWindow.grpOptions.txtChannelName.txtText@");

                    btn.CurrentIndex = 0;
                    text.Text = OptionsViewChannelNameShortened;
                });
            }
        }

        /// <summary>
        /// Validates OptionsViewChannelName with IsChannelNameValid. If it is valid, the manager is
        /// asked to rename CurrentChannel and the rename switch returns to index 0. If not, a
        /// localized error is chosen from the validation reason and the box is restored to the
        /// channel's current name.
        /// </summary>
        private void ChannelViewChannelOptionsTextConfirmed()
        {
            ETextValidationReason reason;
            if (IsChannelNameValid(OptionsViewChannelName, out reason))
            {
                m_MessengerManager.ChangeChannelName(CurrentChannel.Id, OptionsViewChannelName);
                NuiManager.Instance.SendUpdate((_factory) =>
                {
                    var btn = _factory.Create<SwitchProxy>("MessengerWindow.grpOptions.txtChannelName.swtButton@");
                    btn.CurrentIndex = 0;
                });
            }
            else
            {
                // Only three reasons have messages; any other reason value shows no error, but the
                // text still gets restored below.
                switch (reason)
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

                // reset text back to correct value
                NuiManager.Instance.SendUpdate((_factory) =>
                {
                    var text = _factory.Create<TextBoxProxy>("MessengerWindow.grpOptions.txtChannelName.txtText@");

                    // The invalid input is discarded: the stored name is taken again from
                    // CurrentChannel.Name.
                    OptionsViewChannelName = CurrentChannel.Name;

                    // Names longer than the configured maximum are cut for display. For example,
                    // with a limit of 20, a 25-character name shows its first 20 characters, while
                    // OptionsViewChannelName keeps all 25.
                    if (OptionsViewChannelName.Length > MessengerConfig.ChannelMaxNameLength)
                    {
                        OptionsViewChannelNameShortened = OptionsViewChannelName.Substring(0, MessengerConfig.ChannelMaxNameLength);
                    }
                    else
                    {
                        OptionsViewChannelNameShortened = OptionsViewChannelName;
                    }

                    text.Text = OptionsViewChannelNameShortened;

                    var btn = _factory.Create<SwitchProxy>("MessengerWindow.grpOptions.txtChannelName.swtButton@");
                    btn.CurrentIndex = 0;
                });
            }
        }

        /// <summary>
        /// Refreshes only the recent-player rows the list reports as visible. With StartIndex 10
        /// and Count 5, NewConversationSetPlayerInfoRecent receives 10 and 15.
        /// </summary>
        private void NewConversationScrollRecentEvent(EventProperties _eventProperties)
        {
            var eventData = (ListBoxVisibleItemsEventData)_eventProperties.Data;
            // The source check names vlbRecent, the same list that gets refreshed.
            if (_eventProperties.SourceName == "vlbRecent")
            {
                NuiManager.Instance.SendUpdate((_factory) =>
                {
                    // Update info of visible player list items
                    var vlbRecent = _factory.Create<VirtualListBoxProxy>("MessengerWindow.grpNewConversation.vlbRecent@");
                    NewConversationSetPlayerInfoRecent(vlbRecent, eventData.StartIndex, eventData.StartIndex + eventData.Count);
                });
            }
        }

        /// <summary>
        /// Opens the dropdown for one player. The method registers the window with the back-button
        /// controller and stores the player id, title, action list and callback that later clicks
        /// use. It also stores the anchor point and placement mode. One update sets the title,
        /// opens the window, shows or hides the close group and picks the tick switch. Positioning
        /// then uses the stored anchor.
        /// </summary>
        public void OpenViewContext(string _sTitle, long _iPlayerId, float _fX, float _fY, EContextPosition _ePosition, List<EMessengerContextAction> _contextActions, Action<EMessengerContextAction, long, string> _callback)
        {
            Frontend.Helper.BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);

            m_sContextMenuPlayerId = _iPlayerId;
            m_sContextMenuPlayerName = _sTitle;
            m_aActions = _contextActions;
            m_callback = _callback;
            
            CheckContextInitialized();

            m_fXContext = _fX;
            m_fYContext = _fY;
            m_eContextPosition = _ePosition;

            NuiManager.Instance.SendUpdate((_factory) =>
            {
                var contextWindow = _factory.Create<WindowProxy>("MessengerDropdown@");

                var labelRef = _factory.Create<LabelProxy>("MessengerDropdown@lblTitle");
                labelRef.Text = _sTitle;
                
                contextWindow.IsOpened = true;
                var closeGroup = _factory.Create<GroupProxy>("MessengerDropdown@grpClose");
                // Scale (1,1) shows the close group and (0,0) collapses it; only one specific game
                // id gets a visible close group.
                if(Debug.Game.Is("mobsterrpg"))
                {
                    closeGroup.Scale = new SyraLin.Math.Vector2(1, 1);
                }
                else
                {
                    closeGroup.Scale = new SyraLin.Math.Vector2(0, 0);
                }

                var buttonTickDisable = _factory.Create<SwitchProxy>("MessengerDropdown@grpClose.swtTicks");
                // Instance Equals requires ProfileGUIAssetVariant to be non-null; only the one
                // named variant selects tick index 1.
                if (Settings.ProfileGUIAssetVariant.Equals("Royals"))
                {
                    buttonTickDisable.CurrentIndex = 1;
                }
                else
                {
                    buttonTickDisable.CurrentIndex = 0;

                }
            });

            // Runs after the update so it places the menu from the anchor and mode stored above.
            UpdateContextPosition();
            m_bContextMenuOpen = true;
        }

        /// <summary>
        /// Routes a dropdown click to the stored callback. btnClose reports Cancel with id 0 and an
        /// empty name. Otherwise the button tag is parsed as an EMessengerContextAction name;
        /// Enum.TryParse also accepts numeric text. If parsing fails, the row index is read from
        /// the source path instead. Without a callback nothing is reported, but the menu still
        /// closes.
        /// </summary>
        private void ContextMenuButtonEvent(EventProperties _eventProperties)
        {
            if (m_callback != null)
            {
                if (_eventProperties.SourceName == "btnClose")
                {
                    m_callback(EMessengerContextAction.Cancel, 0, "");
                }
                else
                {
                    var data = (ButtonEventData)_eventProperties.Data;
                    EMessengerContextAction action = EMessengerContextAction.Cancel;

                    if (Enum.TryParse(data.Tag, out action))
                    {
                        m_callback(action, m_sContextMenuPlayerId, m_sContextMenuPlayerName);
                    }
                    else 
                    {
                        // If ".Item" is absent, IndexOf gives -1, so the substring starts at 0 and
                        // the whole path is searched.
                        var item = _eventProperties.SourcePath.Substring(_eventProperties.SourcePath.IndexOf(".Item") + 1);
                        // For a path ending in ".lstItems.Item2.btnEntry", the substring is
                        // "Item2.btnEntry" and the first segment containing "Item" is "Item2".
                        string value = item.Split('.').FirstOrDefault(IsItemPathSegment);
                        if (value != null)
                        {
                            // Drops the four letters "Item", so "Item2" gives 2, which indexes
                            // m_aActions in the order OpenViewContext stored it.
                            int buttonIndex = Convert.ToInt32(value.Substring(4));
                            m_callback(m_aActions[buttonIndex], m_sContextMenuPlayerId, m_sContextMenuPlayerName);
                        }   
                    }
                }
            }
            // Runs after every click, whether or not the callback fired.
            MessengerContextMenuClose();
        }

        /// <summary>
        /// Writes each action's display text into the dropdown row with the same index, so row
        /// order follows m_aActions. The event argument is not read. m_aActions must be set first,
        /// because a null list makes the foreach throw.
        /// </summary>
        private void ContextPopulateActions(EventProperties _eventProperties)
        {
            NuiManager.Instance.SendUpdate((factory) =>
            {
                var menu = factory.Create<VirtualListBoxProxy>("MessengerDropdown@lstItems");

                var chatItemIndex = 0;
                foreach (var action in m_aActions)
                {
                    var label = menu.GetItem<LabelProxy>(chatItemIndex, "lblEntry");
                    label.Text = GetItemText(action);
                    chatItemIndex++;
                }
            });
        }

        /// <summary>
        /// Places the dropdown relative to its anchor. The placement mode moves the menu centre by
        /// half the menu size on each axis it names, and Center adds nothing. The anchor is then
        /// clamped into the viewport and both values are converted to pixel offsets from the
        /// viewport centre.
        /// </summary>
        private void UpdateContextPosition_600_4_000()
        {
            float fComputedX, fComputedY;

            fComputedX = 0.0f;
            fComputedY = 0.0f;
            var totalX = m_ContextMenuRect.Width / 2f;
            var totalY = m_ContextMenuRect.Height / 2f;
            switch (m_eContextPosition)
            {
                case EContextPosition.Top:
                fComputedY = fComputedY - totalY;
                break;

                case EContextPosition.TopRight:
                fComputedX = fComputedX + totalX;
                fComputedY = fComputedY - totalY;
                break;

                case EContextPosition.Right:
                fComputedX = fComputedX + totalX;
                break;

                case EContextPosition.BottomRight:
                fComputedX = fComputedX + totalX;
                fComputedY = fComputedY + totalY;
                break;

                case EContextPosition.Bottom:
                fComputedY = fComputedY + totalY;
                break;

                case EContextPosition.BottomLeft:
                fComputedX = fComputedX - totalX;
                fComputedY = fComputedY + totalY;
                break;

                case EContextPosition.Left:
                fComputedX = fComputedX - totalX;
                break;

                case EContextPosition.TopLeft:
                fComputedX = fComputedX - totalX;
                fComputedY = fComputedY - totalY;
                break;

                case EContextPosition.Center:
                break;
            }

            // The clamp keeps 1.1 times the half size between anchor and viewport edge, and it
            // overwrites the stored anchor. For a 1000-pixel viewport and a 200-pixel menu, totalX
            // is 100, so an anchor of 50 becomes 110. If the viewport is narrower than 2.2 times
            // totalX, the Min applied last wins.
            m_fXContext = Math.Max(m_fXContext, totalX * 1.1f);
            m_fYContext = Math.Max(m_fYContext, totalY * 1.1f);
            m_fXContext = Math.Min(m_fXContext, m_fViewportWidth - totalX * 1.1f);
            m_fYContext = Math.Min(m_fYContext, m_fViewportHeight - totalY * 1.1f);

            var halfViewportWidth = m_fViewportWidth / 2f;
            var halfViewportHeight = m_fViewportHeight / 2f;

            // Continuing that example with Right placement: 110 + 100 - 500 gives a translation of
            // -290 pixels.
            fComputedX = (m_fXContext + fComputedX) - halfViewportWidth;
            fComputedY = (m_fYContext + fComputedY) - halfViewportHeight;

            NuiManager.Instance.SendUpdate(delegate (ProxyFactory factory)
            {
                var menu = factory.Create<WindowProxy>("MessengerDropdown@");
                menu.TranslationX = new Measure() { Unit = Unit.Pixel, Count = fComputedX };
                menu.TranslationY = new Measure() { Unit = Unit.Pixel, Count = fComputedY };
            });
        }
        #region Tooltip

        // Shows a tooltip at the specified position
        public void ShowTooltipGeneral(float _fX, float _fY, string _sTitle, object _content, ETooltipPosition _ePosition)
        {
            // Prepares the shared tooltip, then stores the anchor and placement mode for
            // UpdateTooltipPosition.
            CheckTooltipInitialized();

            m_fXTooltip = _fX;
            m_fYTooltip = _fY;
            m_eTooltipPosition = _ePosition;

            NuiManager.Instance.SendUpdate((_factory) =>
            {
                var tooltipWindow = _factory.Create<WindowProxy>("MessengerTooltip@");
                var labelRef = _factory.Create<LabelProxy>("MessengerTooltip@lblTitle");
                labelRef.Text = _sTitle;

                var btnCode = _factory.Create<ButtonProxy>("MessengerTooltip@btnCode");
                var customDesc = _factory.Create<LabelProxy>("MessengerTooltip@lblCustomDesc");

                // The code button is collapsed and the custom description hidden for every content
                // type.
                btnCode.Scale = new SyraLin.Math.Vector2(0, 0);
                customDesc.Visible = false;

                // Content is matched by runtime type in this order. A null payload matches none of
                // the branches, so the tooltip then shows only its title.
                if (_content is string)
                {
                    var contentLabel = _factory.Create<LabelProxy>("MessengerTooltip.pnlTooltip.grpContentSwitch.ContentLabel.lblFirstText");
                    contentLabel.Text = (string)_content;
                    contentLabel.Visible = true;
                }
                else if(_content is PlayerTooltipContent)
                {
                    PlayerTooltipContent content = (PlayerTooltipContent)_content;

                    // Player content opens its own sub-window and fills only the rank label.
                    var contentPlayer = _factory.Create<WindowProxy>("MessengerTooltip.pnlTooltip.grpContentSwitch.ContentWindows.ContentPlayer@");
                    var lblRank = _factory.Create<LabelProxy>("MessengerTooltip.pnlTooltip.grpContentSwitch.ContentWindows.ContentPlayer@lblRank");
                    lblRank.Text = content.Rank;
                    contentPlayer.IsOpened = true;
                }
                else if (_content is ChannelTooltipContent)
                {
                    ChannelTooltipContent content = (ChannelTooltipContent)_content;

                    Debug.Log("MessengerWindow tooltip: channel" + content.LevelBeginner);
                    var contentChannel = _factory.Create<WindowProxy>("MessengerTooltip.pnlTooltip.grpContentSwitch.ContentWindows.ContentChannel@");
                    var lblBeginner = _factory.Create<LabelProxy>("MessengerTooltip.pnlTooltip.grpContentSwitch.ContentWindows.ContentChannel@lblBeginner");
                    // Only the exact string "0" shows "No"; any other value, including empty or
                    // null, shows "Yes".
                    if (content.LevelBeginner == "0")
                    {
                        lblBeginner.Text = "No";
                    }
                    else
                    {
                        lblBeginner.Text = "Yes";
                    }

                    var lblRank = _factory.Create<LabelProxy>("MessengerTooltip.pnlTooltip.grpContentSwitch.ContentWindows.ContentChannel@lblRank");
                    lblRank.Text = content.ContentRank;

                    // Only the listed GUI variants change the icon's texture rect, each to its own
                    // fixed value; other variants leave the icon as it was.
                    if (Settings.ProfileGUIAssetVariant.Equals("KingdomsRising") || Settings.ProfileGUIAssetVariant.Equals("KingdomsRisingSuperGang"))
                    {
                        var imgIcon = _factory.Create<BitmapProxy>("MessengerTooltip.pnlTooltip.grpContentSwitch.ContentWindows.ContentChannel@btnCode.imgIcon");
                        imgIcon.TextureUvRect = "0|0|70|70";
                    }
                    else if (Settings.ProfileGUIAssetVariant.Equals("Royals"))
                    {
                        var imgIcon = _factory.Create<BitmapProxy>("MessengerTooltip.pnlTooltip.grpContentSwitch.ContentWindows.ContentChannel@btnCode.imgIcon");
                        imgIcon.TextureUvRect = "0|0|84|84";
                    }

                    contentChannel.IsOpened = true;
                }
                else if (_content is SysmailContent)
                {
                    SysmailContent content = (SysmailContent)_content;

                    var contentMessenger = _factory.Create<WindowProxy>("MessengerTooltip.pnlTooltip.grpContentSwitch.ContentWindows.ContentMessage@");

                    _factory.Create<LabelProxy>("MessengerTooltip.pnlTooltip.grpContentSwitch.ContentWindows.ContentMessage@lblMessage").Text = content.Message;
                    _factory.Create<LabelProxy>("MessengerTooltip.pnlTooltip.grpContentSwitch.ContentWindows.ContentMessage@lblTime").Text = content.MessageTime;
                    contentMessenger.IsOpened = true;
                }
                else if (_content is TimeContent)
                {
                    TimeContent content = (TimeContent)_content;
                    
                    var contentTime = _factory.Create<WindowProxy>("MessengerTooltip.pnlTooltip.grpContentSwitch.ContentWindows.ContentTime@");

                    // The main time label gets the local date, and the label inside the zone group
                    // gets the server date.
                    _factory.Create<LabelProxy>("MessengerTooltip.pnlTooltip.grpContentSwitch.ContentWindows.ContentTime@lblTime").Text = content.Date_local;
                    contentTime.IsOpened = true;
                    
                    _factory.Create<LabelProxy>("MessengerTooltip.pnlTooltip.grpContentSwitch.ContentWindows.ContentTime@grpZoneTime.lblTime").Text = content.Date_server;
                }

                // The window opens only after its content is filled, within the same update.
                tooltipWindow.IsOpened = true;
            });

            // Runs after the content update, using the anchor and mode stored above.
            UpdateTooltipPosition();
        }
        
        /// <summary>
        /// Uses the same half-size offsets per placement mode as the dropdown, but applies no
        /// viewport clamp. It translates the tooltip's inner panel rather than the window. For an
        /// anchor of 300 in an 800-pixel viewport, with a 120-pixel tooltip placed Left: 300 - 60 -
        /// 400 gives -160.
        /// </summary>
        private void UpdateTooltipPosition_600_4_000()
        {
            float fComputedX, fComputedY;

            fComputedX = 0.0f;
            fComputedY = 0.0f;
            var totalX = m_TooltipRect.Width / 2f;
            var totalY = m_TooltipRect.Height / 2f;
            switch (m_eTooltipPosition)
            {
                case ETooltipPosition.Top:
                fComputedY = fComputedY - totalY;
                break;

                case ETooltipPosition.TopRight:
                fComputedX = fComputedX + totalX;
                fComputedY = fComputedY - totalY;
                break;

                case ETooltipPosition.Right:
                fComputedX = fComputedX + totalX;
                break;

                case ETooltipPosition.BottomRight:
                fComputedX = fComputedX + totalX;
                fComputedY = fComputedY + totalY;
                break;

                case ETooltipPosition.Bottom:
                fComputedY = fComputedY + totalY;
                break;

                case ETooltipPosition.BottomLeft:
                fComputedX = fComputedX - totalX;
                fComputedY = fComputedY + totalY;
                break;

                case ETooltipPosition.Left:
                fComputedX = fComputedX - totalX;
                break;

                case ETooltipPosition.TopLeft:
                fComputedX = fComputedX - totalX;
                fComputedY = fComputedY - totalY;
                break;

                case ETooltipPosition.Center:
                break;
            }

            var halfViewportWidth = m_fViewportWidth / 2f;
            var halfViewportHeight = m_fViewportHeight / 2f;

            fComputedX = (m_fXTooltip + fComputedX) - halfViewportWidth;
            fComputedY = (m_fYTooltip + fComputedY) - halfViewportHeight;

            NuiManager.Instance.SendUpdate(
            delegate (ProxyFactory factory)
            {
                WindowProxy window = factory.Create<WindowProxy>("MessengerTooltip@pnlTooltip@");
                // Floor rounds toward negative infinity, so -160.4 becomes -161. Casting a NaN or
                // infinite float to decimal throws OverflowException.
                window.TranslationX = new Measure() { Unit = Unit.Pixel, Count = (float)Math.Floor((decimal)fComputedX) };
                window.TranslationY = new Measure() { Unit = Unit.Pixel, Count = (float)Math.Floor((decimal)fComputedY) };
            }
            );
        }

        /// <summary>
        /// Filters out the local player by the static OwnPlayerId, which Reset sets to 0.
        /// </summary>
        private static bool ParticipantIsNotOwnPlayer(Participant p)
        {
            return p.PlayerId != OwnPlayerId;
        }

        /// <summary>
        /// Selector that projects a participant to its display name.
        /// </summary>
        private static string ParticipantNameSelector(Participant p)
        {
            return p.PlayerName;
        }

        /// <summary>
        /// Predicate that keeps only alliance channels.
        /// </summary>
        private static bool ChannelIsAllianceChannel(IChannel m)
        {
            return m.ChannelType == EChannelType.AllianceChannel;
        }
        #endregion
        #region Connection View
        /// <summary>
        /// Sets the loading group switch to 1 and the connection-lost switch to 0.
        /// </summary>
        private static void ConnectionLoadingDisplay(ProxyFactory _factory)
        {
            var loadingSwitch = _factory.Create<SwitchProxy>("MessengerWindow.ConnectionLoading.swtLoadingGroup@");
            loadingSwitch.CurrentIndex = 1;

            var lostSwitch = _factory.Create<SwitchProxy>("MessengerWindow@swtConnectionLostVisible");
            lostSwitch.CurrentIndex = 0;
        }

        /// <summary>
        /// Writes index 1 to the loading group switch and 0 to the connection-lost switch.
        /// </summary>
        private static void ConnectionLostDisplay(ProxyFactory _factory)
        {
            // set visible content
            var loadingSwitch = _factory.Create<SwitchProxy>("MessengerWindow.ConnectionLoading.swtLoadingGroup@");
            loadingSwitch.CurrentIndex = 1;

            var lostSwitch = _factory.Create<SwitchProxy>("MessengerWindow@swtConnectionLostVisible");
            lostSwitch.CurrentIndex = 0;
        }

        /// <summary>
        /// Sets the loading group switch to 0 and the connection-lost switch to 1.
        /// </summary>
        private static void ConnectionLoadingHide(ProxyFactory _factory)
        {
            var loadingSwitch = _factory.Create<SwitchProxy>("MessengerWindow.ConnectionLoading.swtLoadingGroup@");
            loadingSwitch.CurrentIndex = 0;

            var lostSwitch = _factory.Create<SwitchProxy>("MessengerWindow@swtConnectionLostVisible");
            lostSwitch.CurrentIndex = 1;
        }
        #endregion
        #region Channel View
        /// <summary>
        /// Scrolls the message list to its end.
        /// </summary>
        private static void ChannelViewScrollToEnd(ProxyFactory _factory)
        { 
            var scrollGroup = _factory.Create<ScrollGroupProxy>("MessengerWindow.grpChannel.scrMessages@");
            scrollGroup.ScrollToEnd();
        }

        /// <summary>
        /// Zeroes the window's top and bottom margins.
        /// </summary>
        private static void ChannelViewShowChannelOptions(ProxyFactory _factory)
        {
            var messengerWindow = _factory.Create<WindowProxy>("MessengerWindow@");
            messengerWindow.MarginTop = new Measure { Unit = Unit.Pixel, Count = 0f };
            messengerWindow.MarginBottom = new Measure { Unit = Unit.Pixel, Count = 0f };
        }

        /// <summary>
        /// Ends editing of the message box.
        /// </summary>
        private static void ChannelViewHideKeyboard(ProxyFactory _factory)
        {
            var textBox = _factory.Create<TextBoxProxy>("MessengerWindow.grpChannel.txtMessage@");
            textBox.StopEdit();
        }

        /// <summary>
        /// Acts only on a true result. CurrentChannel is passed to RemoveFakeChannel before the
        /// view switches to the channel list.
        /// </summary>
        private void LeaveChannelResult(bool _result)
        {
            if(_result)
            {
                SlideOutMessengerWindow();
                RemoveFakeChannel(CurrentChannel);
                SwitchToView(EView.ChannelList);
            }
        }

        /// <summary>
        /// Takes the same steps as LeaveChannelResult but without sliding the window out.
        /// </summary>
        private void ChannelViewLeaveChannelConfirmation(bool _result)
        {
            if (_result)
            {
                RemoveFakeChannel(CurrentChannel);
                SwitchToView(EView.ChannelList);
            }
        }

        /// <summary>
        /// Sets ReverseHome on the message scroll group.
        /// </summary>
        private static void ChannelViewLockScrollingTop(ProxyFactory _factory)
        {
            var scrollGroup = _factory.Create<ScrollGroupProxy>("MessengerWindow.grpChannel.scrMessages@");
            scrollGroup.ReverseHome = true;
        }

        /// <summary>
        /// Clears ReverseHome and returns both window margins to zero, since translation is 0.
        /// </summary>
        private static void ChannelViewLockScrollingNone(ProxyFactory _factory)
        {
            var scrollGroup = _factory.Create<ScrollGroupProxy>("MessengerWindow.grpChannel.scrMessages@");
            scrollGroup.ReverseHome = false;

            // Reset Vertical Expand margins
            var translation = 0f;  
            var messengerWindow = _factory.Create<WindowProxy>("MessengerWindow@");  
            messengerWindow.MarginTop = new Measure { Unit = Unit.Pixel, Count = translation };
            messengerWindow.MarginBottom = new Measure { Unit = Unit.Pixel, Count = -translation };
        }

        /// <summary>
        /// Scrolls the message list to its end.
        /// </summary>
        private static void ChannelViewScrollToButtons(ProxyFactory _factory)
        {
            var scrollGroup = _factory.Create<ScrollGroupProxy>("MessengerWindow.grpChannel.scrMessages@");
            scrollGroup.ScrollToEnd();
        }

        /// <summary>
        /// Starts editing of the message box.
        /// </summary>
        private static void ChannelViewShowKeyboard(ProxyFactory _factory)
        {
            var textBox = _factory.Create<TextBoxProxy>("MessengerWindow.grpChannel.txtMessage@");
            textBox.StartEdit();
        }

        /// <summary>
        /// Sort key for channels, where a lower priority sorts first. The lookup throws
        /// KeyNotFoundException for a type missing from the table. It throws NullReferenceException
        /// after Reset until ResetGlobals rebuilds the table.
        /// </summary>
        private static int SortChannels(IChannel x)
        {
            return m_dChannelSortPriority[x.ChannelType];
        }

        /// <summary>
        /// Channels with no messages sort by creation date instead.
        /// </summary>
        private static DateTime LastMessageDate(IChannel x)
        {
            return x.LastMessage != null ? x.LastMessage.SendTime : x.CreationDate;
        }

        /// <summary>
        /// A channel counts as fake if its id is negative or its type is invitation, combat report
        /// or story. A conversation channel with id -1 is therefore fake.
        /// </summary>
        private static bool IsIChannelFake(IChannel c)
        {
            return c.Id < 0 || c.ChannelType == EChannelType.AllianceInvitationChannel || c.ChannelType == EChannelType.CombatReportChannel || c.ChannelType == EChannelType.Story;
        }
        #endregion
        #region Contacts View
        /// <summary>
        /// Fills the alliance contacts list. The method sets the item count, blanks the default row
        /// template and fills every row from 0 to the count. The section switch is set to 1 only
        /// when there is at least one entry.
        /// </summary>
        private void ContactsViewAlliance(ProxyFactory _factory)
        {
            var vlbRecent = _factory.Create<VirtualListBoxProxy>("MessengerWindow.grpContacts.vlbAlliance@");
            vlbRecent.ItemCount = m_ContactsViewAllianceInteractionData.Count;

            var lblName = vlbRecent.GetDefaultItem<LabelProxy>("lblPlayerName");
            lblName.Text = "";

            var icon = vlbRecent.GetDefaultItem<SwitchProxy>("swtIcon");
            icon.CurrentIndex = 0;

            var time = vlbRecent.GetDefaultItem<SwitchProxy>("swtTime");
            time.CurrentIndex = 0;

            ContactsViewSetPlayerInfoAlliance(vlbRecent, 0, m_ContactsViewAllianceInteractionData.Count);

            var switchAlliance = _factory.Create<SwitchProxy>("MessengerWindow.grpContacts@swtAlliance");
            switchAlliance.CurrentIndex = m_ContactsViewAllianceInteractionData.Count > 0 ? 1 : 0;
        }
        /// <summary>
        /// Selector that projects interaction data to its interaction time.
        /// </summary>
        private static DateTime InteractionDataInteractionTimeSelector(InteractionData d)
        {
            return d.InteractionTime;
        }

        /// <summary>
        /// Fills the recent contacts list from the array, with the same template reset and
        /// empty-list switch rule as the alliance list.
        /// </summary>
        private void ContactsViewRecent(ProxyFactory _factory)
        {
            var vlbRecent = _factory.Create<VirtualListBoxProxy>("MessengerWindow.grpContacts.vlbRecent@");
            vlbRecent.ItemCount = m_ContactsViewRecentInteractionData.Length;

            var lblName = vlbRecent.GetDefaultItem<LabelProxy>("lblPlayerName");
            lblName.Text = "";

            var icon = vlbRecent.GetDefaultItem<SwitchProxy>("swtIcon");
            icon.CurrentIndex = 0;

            var time = vlbRecent.GetDefaultItem<SwitchProxy>("swtTime");
            time.CurrentIndex = 0;

            ContactsViewSetPlayerInfoRecent(vlbRecent, 0, m_ContactsViewRecentInteractionData.Length);

            var switchRecent = _factory.Create<SwitchProxy>("MessengerWindow.grpContacts@swtRecent");
            switchRecent.CurrentIndex = m_ContactsViewRecentInteractionData.Length > 0 ? 1 : 0;
        }

        /// <summary>
        /// Predicate that keeps only alliance channels.
        /// </summary>
        private static bool PlayerTooltipRankTitleSwitchEventSourceChannelSelector(IChannel c)
        {
            return c.ChannelType == EChannelType.AllianceChannel;
        }

        /// <summary>
        /// Predicate that keeps only alliance channels.
        /// </summary>
        private static bool PlayerTooltipMaxRankLabelEnabledEventSourceChannelSelector(IChannel c)
        {
            return c.ChannelType == EChannelType.AllianceChannel;
        }
        #endregion
        #region NewConversation View
        /// <summary>
        /// Resets the new-conversation header. It sets the localized title, selects
        /// participants-list switch index 0 and scrolls the participants group to its end.
        /// </summary>
        private static void NewConversationSetInfo(ProxyFactory _factory)
        {
            var lblTitle = _factory.Create<LabelProxy>("MessengerWindow.grpNewConversation@lblTitle");
            lblTitle.Text = Localization.Translate("Messenger_NewConversation");

            var switchParticipantsList = _factory.Create<SwitchProxy>("MessengerWindow.grpNewConversation.swtParticipantsList@");
            switchParticipantsList.CurrentIndex = 0;

            var scrollParticipants = _factory.Create<ScrollGroupProxy>("MessengerWindow.grpNewConversation.scrParticipants@");
            scrollParticipants.ScrollToEnd();
        }

        /// <summary>
        /// Selector that projects the tuple to its Item1.
        /// </summary>
        private static long NewConversationChannelIdTupleSelector(Tuple<long, string> e)
        {
            return e.Item1;
        }

        /// <summary>
        /// The selection is cleared even when no channel has the id, and in that case the view does
        /// not change.
        /// </summary>
        private void ParticipantSelectorChannelEntryClick(long channelId)
        {
            m_NewConversationSelectedPlayer.Clear();
            var channel = m_Channels.FirstOrDefault(c => c.Id == channelId);

            if (channel != null)
            {
                CurrentChannel = channel;
                SwitchToView(EView.Channel);
            }
        }

        /// <summary>
        /// Sets the create-conversation button's Enabled to false.
        /// </summary>
        private static void NewConversationShowCreateChannelButton(ProxyFactory _factory)
        {
            var createButton = _factory.Create<ButtonProxy>("MessengerWindow.grpNewConversation.btnCreateConversation@");
            createButton.Enabled = false;
        }

        /// <summary>
        /// Selector that projects the tuple to its Item2.
        /// </summary>
        private static string NewConversationNameTupleSelector(Tuple<long, string> e)
        {
            return e.Item2;
        }

        /// <summary>
        /// Selector that projects interaction data to its interaction time.
        /// </summary>
        private static DateTime InteractionDataInteractionTimeSelector1(InteractionData d)
        {
            return d.InteractionTime;
        }

        /// <summary>
        /// Fills the recent list of the new-conversation view. It works like the contacts lists,
        /// except the default row's selection switch starts at index 1.
        /// </summary>
        private void NewConversationInitRecent(ProxyFactory _factory)
        {
            var vlbRecent = _factory.Create<VirtualListBoxProxy>("MessengerWindow.grpNewConversation.vlbRecent@");
            vlbRecent.ItemCount = m_NewConversationRecentInteractionData.Length;

            var lblName = vlbRecent.GetDefaultItem<LabelProxy>("lblPlayerName");
            lblName.Text = "";

            var switchCheckTemp = vlbRecent.GetDefaultItem <SwitchProxy>("swtSelection");
            switchCheckTemp.CurrentIndex =  1;

            NewConversationSetPlayerInfoRecent(vlbRecent, 0, m_NewConversationRecentInteractionData.Length);

            var swtRecent = _factory.Create<SwitchProxy>("MessengerWindow.grpNewConversation@swtRecent");
            swtRecent.CurrentIndex = m_NewConversationRecentInteractionData.Length > 0 ? 1 : 0;
        }
        #endregion
        #region ChannelOptions View
        /// <summary>
        /// Configures the rename keyboard. Its MaxTextLength uses the same ChannelMaxNameLength
        /// that truncates the restored name in the confirmation handler.
        /// </summary>
        private static void ChannelViewShowChannelOptionsTextbox(ProxyFactory _factory)
        {
            var textboxChannelName = _factory.Create<TextBoxProxy>("MessengerWindow.grpOptions.txtChannelName.txtText@");
            textboxChannelName.ActionButtonType = KeyboardActionButtonType.Send;
            textboxChannelName.ActionButtonText = Localization.Translate("Messenger_KeyboardSendButton");
            textboxChannelName.KeyboardType = KeyboardType.Default;
            textboxChannelName.MaxTextLength = MessengerConfig.ChannelMaxNameLength;
        }

        /// <summary>
        /// Sets the rename switch back to index 0.
        /// </summary>
        private static void ChannelViewChannelOptionsSetName(ProxyFactory _factory)
        {
            var renameSwitch = _factory.Create<SwitchProxy>("MessengerWindow.grpOptions.txtChannelName.swtButton@");
            renameSwitch.CurrentIndex = 0;
        }

        /// <summary>
        /// On a true result, the manager is asked to leave CurrentChannel. The view returns to the
        /// channel list only when the manager invokes the completion delegate.
        /// </summary>
        private void LeaveChannelConfirmed(bool result)
        {
            if (result)
            {
                m_MessengerManager.LeaveChannel(CurrentChannel.Id, delegate ()
                {
                    SwitchToView(EView.ChannelList);
                });
            }
        }
        #endregion

        #region Popups

        /// <summary>
        /// This is a substring test, so "lstItems" would also match; ContextMenuButtonEvent
        /// therefore searches only the part of the path after ".Item".
        /// </summary>
        private static bool IsItemPathSegment(string s)
        {
            return s.Contains("Item");
        }
        #endregion

        /// <summary>
        /// Clears static state. The sort table stays null until ResetGlobals runs, so SortChannels
        /// cannot be used in between.
        /// </summary>
        public static void Reset()
        {
            s_bTooltipInitialized = false;
            m_dChannelSortPriority = null;
            OwnPlayerName = null;
            OwnPlayerId = 0L;
            s_UsedUITemplates = null;
        }

        public static void ResetGlobals()
        {
            // The UI template list is rebuilt empty rather than left null.
            MessengerWindow.s_UsedUITemplates = new string[]
            {
            };
            // Lower numbers sort first: the global channel (system messages), then story, then
            // invitations, with all other types tied at 10.
            m_dChannelSortPriority = new Dictionary<EChannelType, int>
            {
                {
                    EChannelType.Global,
                    1
                },
                {
                    EChannelType.Story,
                    2
                },
                {
                    EChannelType.AllianceInvitationChannel,
                    4
                },
                {
                    EChannelType.AllianceChannel,
                    10
                },
                {
                    EChannelType.GroupChannel,
                    10
                },
                {
                    EChannelType.CombatReportChannel,
                    10
                },
                {
                    EChannelType.ConversationChannel,
                    10
                },
                {
                    EChannelType.AllianceOfficerChannel,
                    10
                }
            };
            // Makes the next tooltip run its initialization again.
            s_bTooltipInitialized = false;
        }

        /// <summary>
        /// Each call raises the shared ResetCounter by one. The attribute asks the runtime not to
        /// inline or optimize this method.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public static void stamp()
        {
            Frontend.VersionManager.ResetCounter++;
        }
    }
}
