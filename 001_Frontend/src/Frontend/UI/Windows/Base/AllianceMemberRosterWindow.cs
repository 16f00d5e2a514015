/*
 * Shows a popup roster of an alliance's members as a sortable virtual list, with a member-count
 * title and one row of labels per member. Open subscribes to the alliance's and each member's
 * change events and stores a deferred LINQ ordering of the members. Every change event,
 * sort-header click or reopen goes through UpdateAndSortListBy, which stores the sort key and
 * schedules a full redraw through NuiManager.SendUpdate. The redraw runs Update or UpdateOld
 * depending on Version.UseOldVersion. Visible-items events refill the rows and record the shown
 * index range, which the selection-clearing and player-click code use to decide which rows'
 * selection switches to touch.
 */
using System;
using System.Linq;
using GameState;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SyraLin.Localization;
using SyraLin.Network;
using SyraLin.Util;
using SimulationShared.Support;

namespace Frontend.UI.Windows.Base
{
    /// <summary>
    /// Roster popup for one alliance; it takes part in the back-button controller so the hardware
    /// back key behaves like the in-window back button.
    /// </summary>
    public class AllianceMemberRosterWindow : Window<MainUI>, Frontend.UI.Windows.IBtnBackBehaviour
    {
        /// <summary>
        /// Alliance whose members are listed; set by Open and used by every later redraw, sort and
        /// event unsubscription, so Open must run before anything else.
        /// </summary>
        private IAlliance m_Alliance;
        /// <summary>
        /// Number of entries in AllMembers, recounted on every redraw; it sets both the list's
        /// ItemCount and the first argument of the title.
        /// </summary>
        private int m_iMemberCount;
        /// <summary>
        /// Called after closing through the back button or the btnBack click; may be null, so every
        /// call is guarded.
        /// </summary>
        private System.Action m_BtnBackCallback;
        /// <summary>
        /// Index range last reported as visible by the list, stored as (StartIndex, StartIndex +
        /// Count) and tested inclusively at both ends. For example StartIndex 5 and Count 10 give
        /// (5, 15), so rows 5 through 15 are touched. Before the first visible-items event it is
        /// (0, 0), which covers only row 0.
        /// </summary>
        private Tuple<int, int> m_ShownMemberInterval = new Tuple<int, int> (0, 0);
        /// <summary>
        /// LastAlive is the key bound to the btnSortByLastSeen header.
        /// </summary>
        private enum ESortBy { Role, Name, Level, Rank, SentSupport, LastAlive };

        /// <summary>
        /// Deferred OrderBy query over AllMembers, not a copied list: each foreach sorts the
        /// alliance's current members again, so row indices always follow the current sort order.
        /// </summary>
        private System.Collections.Generic.IEnumerable<IAllianceMember> m_SortedAllianceMembers;
        /// <summary>
        /// Sort key that change events reuse when they re-sort; Open resets it to Role.
        /// </summary>
        private ESortBy m_CurrentSortBy;
        
        /// <summary>
        /// Loads the roster layout on the Popup2 window layer.
        /// </summary>
        public AllianceMemberRosterWindow(MainUI _mainUI)
            : base(_mainUI, "GUI/Alliance/AllianceMemberRosterWindow.raw.nui", EWindowLayer.Popup2, "")
        {
        }
        
        #region -- PUBLIC ------
        
        /// <summary>
        /// Registers the same layout file the constructor uses, so it can be loaded before the
        /// window is first shown.
        /// </summary>
        public static void PreloadElements(PreloadTracker _tracker)
        {
            AddTemplate(_tracker, "GUI/Alliance/AllianceMemberRosterWindow.raw.nui");
        }
        
        /// <summary>
        /// Prepares and shows the roster. The click callback after a base-information window also
        /// calls it again to reopen the roster with the same alliance and back callback.
        /// </summary>
        public void Open(IAlliance _alliance, System.Action _btnBackCallback)
        {
            Frontend.Helper.BtnBackController.Instance.RegisterBtnBackBehaviourWindow (this);

            // Route control clicks and list-scroll notifications from the layout to this window's
            // handlers.
            EventHandlers[EventType.ControlClicked] = OnButtonClicked;
            EventHandlers[EventType.VisibleItemsChanged] = OnVisibleItemsChanged;
            m_Alliance = _alliance;
            m_BtnBackCallback = _btnBackCallback;
            
            // Counts the members while subscribing to each one; Update counts them again, so this
            // value is only a starting figure.
            m_iMemberCount = 0;
            m_CurrentSortBy = ESortBy.Role;

            // Any alliance or member change re-sorts with the current key and redraws; Close
            // removes the same subscriptions.
            m_Alliance.OnChange += OnAllianceChanged;

            foreach (IAllianceMember member in m_Alliance.AllMembers)
            {
                ++m_iMemberCount;
                member.OnChange += OnMemberChanged;
            }

            // The sorted sequence has to exist before the window opens, because the redraw and the
            // visible-items handler both enumerate it.
            this.UpdateAndSortListBy (this.m_CurrentSortBy);

            Open(false);
        }

        /// <summary>
        /// Keeps the current sort key, so a change redraws the list without switching columns.
        /// </summary>
        private void OnAllianceChanged(ChangeReason reason)
        {
            UpdateAndSortListBy (this.m_CurrentSortBy);
        }

        private void OnMemberChanged(ChangeReason reason)
        {
            UpdateAndSortListBy (this.m_CurrentSortBy);
        }
        

        /// <summary>
        /// Does nothing when the window is not open, so calling Close twice neither deregisters the
        /// back-button behaviour nor unsubscribes events twice.
        /// </summary>
        public void Close()
        {
            if(!IsOpen)
                return;
            
            Frontend.Helper.BtnBackController.Instance.DeregisterBtnBackBehaviourWindow (this);
            
            m_Alliance.OnChange -= OnAllianceChanged;

            // Unsubscribes from the members AllMembers holds at this moment, mirroring the loop in
            // Open.
            foreach (IAllianceMember member in m_Alliance.AllMembers)
            {
                member.OnChange -= OnMemberChanged;
            }
            
            Close(true);
        }

        /// <summary>
        /// Redraws the whole window inside a NUI update batch: ownership switches, title, member
        /// count, the next support-reset date, every row and the sort-header highlights.
        /// </summary>
        private void Update(ProxyFactory _factory)
        {
            if (Version.UseOldVersion)
            {
                UpdateOld (_factory);
                return;
            }

            // Stays false when there is no own player, which hides the sent-support figures.
            bool bIsOwnAlliance = false;
            var currentPlayer = Frontend.Data.DataManager.OwnPlayer;
            if (currentPlayer != null) {
                bIsOwnAlliance = currentPlayer.AllianceId == m_Alliance.Id;
            }

            m_iMemberCount = 0;
            foreach (IAllianceMember member in m_Alliance.AllMembers)
            {
                ++m_iMemberCount;
            }

            SwitchProxy ownAllianceSwitch = _factory.Create<SwitchProxy> (this.Name + "@swtOwnAlliance");
            // Switch index 0 is used for the player's own alliance and 1 for any other.
            ownAllianceSwitch.CurrentIndex = bIsOwnAlliance ? 0 : 1;

            SwitchProxy backButtonSwitch = _factory.Create<SwitchProxy> (this.Name + "@swtBackButton");
            backButtonSwitch.CurrentIndex = 1;                        // Close-Button

            // Title
            LabelProxy memberCountLbl = _factory.Create<LabelProxy> (string.Format("{0}@lblMemberCount", this.Name));
            // The title gets the current member count and the static-data member limit as two
            // formatted numbers; with 12 members and a limit of 50 the arguments are 12 and 50.
            memberCountLbl.Text = Localization.TranslateFormat ("MembersCountXofY",
                                                                Frontend.UI.Util.Numbers.Format (this.m_iMemberCount),
                                                                Frontend.UI.Util.Numbers.Format (GameStaticData.MDMain.Instance.Globals.AllianceMemberLimit));
            
            LabelProxy lblWindowHeader = _factory.Create<LabelProxy> (string.Format("{0}@lblWindowHeader", this.Name));
            lblWindowHeader.Text = Localization.TranslateFormat ("Members of AllianceName", m_Alliance.Name);
            
            VirtualListBoxProxy allianceListProxy = _factory.Create<VirtualListBoxProxy> (this.Name + "@ListAllianceItems");
            // The virtual list gets one item per member, matching the number of rows the loop
            // below fills.
            allianceListProxy.ItemCount = m_iMemberCount;

            SwitchProxy lastSeenSwitch = _factory.Create<SwitchProxy> (this.Name + "@swtLastSeen");
            lastSeenSwitch.CurrentIndex = Frontend.Data.DataManager.OwnPlayer.AllianceId == m_Alliance.Id ? 0 : 1;

            LabelProxy nextDateLabel = _factory.Create<LabelProxy> (this.Name + "@lblNextResetDate");
            // The reset date comes from SupportHelper in UTC and is shown in local time in short
            // date-time form.
            nextDateLabel.Text = Localization.TranslateFormat ("SupportResetNextDate", 
                                                               Frontend.UI.Util.Time.FormatDateTimeShort (SupportHelper.GetNextSupportResetDateUTC().ToLocalTime()));

            // List
            int i = 0;
            // Rows are filled in sorted order, so row i is the i-th member of the current
            // ordering.
            foreach(IAllianceMember member in this.m_SortedAllianceMembers)
            {
                LabelProxy idLbl = allianceListProxy.GetItem<LabelProxy>(i, "lblId");
                // The id column shows the 1-based position in the current ordering, so it changes
                // when the sort key changes.
                idLbl.Text = Frontend.UI.Util.Numbers.Format (i+1);
                
                LabelProxy roleLbl = allianceListProxy.GetItem<LabelProxy>(i, "lblRole");
                roleLbl.Text = Frontend.DataExtensions.AllianceMemberExtensions.GetLocalizedRole(member);
                
                LabelProxy playerNameLbl = allianceListProxy.GetItem<LabelProxy>(i, "lblPlayerName");
                playerNameLbl.Text = member.PlayerName;
                
                LabelProxy levelLbl = allianceListProxy.GetItem<LabelProxy>(i, "lblLevel");
                levelLbl.Text = Frontend.UI.Util.Numbers.Format((int)member.PlayerLevel);
                
                LabelProxy rankLbl = allianceListProxy.GetItem<LabelProxy>(i, "lblRank");
                rankLbl.Text = Frontend.UI.Util.Numbers.Format(member.Rank);

                LabelProxy lastSeenLbl = allianceListProxy.GetItem<LabelProxy>(i, "lblLastSeen");
                // Online members show a translated text instead of an interval; others show the
                // time from LastSeen until the current UTC time.
                lastSeenLbl.Text = member.Online ? Localization.Translate ("Online_Now") : Frontend.UI.Util.Time.FormatInterval (member.LastSeen, DateTime.UtcNow);

                LabelProxy sentSupportLbl = allianceListProxy.GetItem<LabelProxy>(i, "lblSentSupport");
                // Support scores appear only for the viewer's own alliance; other alliances get an
                // empty label.
                sentSupportLbl.Text = bIsOwnAlliance ? member.SupportScore.ToString() : "";

                SwitchProxy selectedProxy = allianceListProxy.GetItem<SwitchProxy>(i, "swtIsSelected");
                // A full redraw removes any row highlight left from an earlier click.
                selectedProxy.CurrentIndex = 0;

                SwitchProxy cellularProxy = allianceListProxy.GetItem<SwitchProxy>(i, "swtLastSeen");
                cellularProxy.CurrentIndex = Frontend.Data.DataManager.OwnPlayer.AllianceId == m_Alliance.Id ? 0 : 1;

                ++i;
            }

            // Exactly one header switch gets index 1, the one matching m_CurrentSortBy; all the
            // others get 0.
            SwitchProxy nameSortSwitch = _factory.Create<SwitchProxy> (this.@Name + ".btnSortByName@swtTableHeaderSelected");
            nameSortSwitch.CurrentIndex = m_CurrentSortBy == ESortBy.Name ? 1 : 0;
            nameSortSwitch = _factory.Create<SwitchProxy> (this.@Name + ".btnSortByRole@swtTableHeaderSelected");
            nameSortSwitch.CurrentIndex = m_CurrentSortBy == ESortBy.Role ? 1 : 0;
            nameSortSwitch = _factory.Create<SwitchProxy> (this.@Name + ".btnSortByLevel@swtTableHeaderSelected");
            nameSortSwitch.CurrentIndex = m_CurrentSortBy == ESortBy.Level ? 1 : 0;
            nameSortSwitch = _factory.Create<SwitchProxy> (this.@Name + ".btnSortByRank@swtTableHeaderSelected");
            nameSortSwitch.CurrentIndex = m_CurrentSortBy == ESortBy.Rank ? 1 : 0;
            nameSortSwitch = _factory.Create<SwitchProxy> (this.@Name + ".btnSortBySentSupport@swtTableHeaderSelected");
            nameSortSwitch.CurrentIndex = m_CurrentSortBy == ESortBy.SentSupport ? 1 : 0;
            nameSortSwitch = _factory.Create<SwitchProxy> (this.@Name + ".btnSortByLastSeen@swtTableHeaderSelected");
            nameSortSwitch.CurrentIndex = m_CurrentSortBy == ESortBy.LastAlive ? 1 : 0;
        }

        /// <summary>
        /// Same as the btnBack click: close first, then hand control to the caller's callback if
        /// one was given.
        /// </summary>
        void Frontend.UI.Windows.IBtnBackBehaviour.OnBtnBackPressed ()
        {
            Close ();

            if (m_BtnBackCallback != null)
            {
                m_BtnBackCallback();
            }
        }

        #endregion
        
        #region -- INTERNAL ------

        /// <summary>
        /// Renderer used when Version.UseOldVersion is set; it fills the same elements as Update
        /// through the row-label and sort-header helpers, but does not set the next support-reset
        /// date label.
        /// </summary>
        private void UpdateOld(ProxyFactory _factory)
        {
            bool bIsOwnAlliance = false;
            var currentPlayer = Frontend.Data.DataManager.OwnPlayer;
            if (currentPlayer != null) {
                bIsOwnAlliance = currentPlayer.AllianceId == m_Alliance.Id;
            }

            // Recounted on each redraw so the title and ItemCount follow members who joined or
            // left.
            m_iMemberCount = 0;
            foreach (IAllianceMember member in m_Alliance.AllMembers)
            {
                ++m_iMemberCount;
            }

            SwitchProxy ownAllianceSwitch = _factory.Create<SwitchProxy> (this.Name + "@swtOwnAlliance");
            ownAllianceSwitch.CurrentIndex = bIsOwnAlliance ? 0 : 1;

            SwitchProxy backButtonSwitch = _factory.Create<SwitchProxy> (this.Name + "@swtBackButton");
            backButtonSwitch.CurrentIndex = 1;

            // Title
            LabelProxy memberCountLbl = _factory.Create<LabelProxy> (string.Format("{0}@lblMemberCount", this.Name));
            memberCountLbl.Text = Localization.TranslateFormat ("MembersCountXofY",
                                                                Frontend.UI.Util.Numbers.Format (this.m_iMemberCount),
                                                                Frontend.UI.Util.Numbers.Format (GameStaticData.MDMain.Instance.Globals.AllianceMemberLimit));

            LabelProxy headerLbl = _factory.Create<LabelProxy> (string.Format("{0}@lblWindowHeader", this.Name));
            headerLbl.Text = Localization.TranslateFormat ("Members of AllianceName", m_Alliance.Name);

            VirtualListBoxProxy memberListProxy = _factory.Create<VirtualListBoxProxy> (this.Name + "@ListAllianceItems");
            memberListProxy.ItemCount = m_iMemberCount;

            SwitchProxy headerLastSeenSwitch = _factory.Create<SwitchProxy> (this.Name + "@swtLastSeen");
            headerLastSeenSwitch.CurrentIndex = Frontend.Data.DataManager.OwnPlayer.AllianceId == m_Alliance.Id ? 0 : 1;

            // List
            int index = 0;
            foreach(IAllianceMember member in this.m_SortedAllianceMembers)
            {
                // Each row is addressed by its position in the sorted sequence; the helper fetches
                // the named label of that list item.
                allianceRowLabel(memberListProxy, index, "lblId").Text = Frontend.UI.Util.Numbers.Format (index+1);
                allianceRowLabel(memberListProxy, index, "lblRole").Text = Frontend.DataExtensions.AllianceMemberExtensions.GetLocalizedRole(member);
                allianceRowLabel(memberListProxy, index, "lblPlayerName").Text = member.PlayerName;
                allianceRowLabel(memberListProxy, index, "lblLevel").Text = Frontend.UI.Util.Numbers.Format((int)member.PlayerLevel);
                allianceRowLabel(memberListProxy, index, "lblRank").Text = Frontend.UI.Util.Numbers.Format(member.Rank);
                allianceRowLabel(memberListProxy, index, "lblLastSeen").Text = member.Online
                    ? Localization.Translate ("Online_Now")
                    : Frontend.UI.Util.Time.FormatInterval (member.LastSeen, DateTime.UtcNow);
                allianceRowLabel(memberListProxy, index, "lblSentSupport").Text = bIsOwnAlliance ? member.SupportScore.ToString() : "";

                // Selection highlight is cleared on every row during a full redraw.
                memberListProxy.GetItem<SwitchProxy>(index, "swtIsSelected").CurrentIndex = 0;
                memberListProxy.GetItem<SwitchProxy>(index, "swtLastSeen").CurrentIndex =
                    Frontend.Data.DataManager.OwnPlayer.AllianceId == m_Alliance.Id ? 0 : 1;

                ++index;
            }

            // Each call sets its header switch to 1 only when its key equals m_CurrentSortBy, so
            // just one header shows as selected.
            SetSortHeader(_factory, "btnSortByName", ESortBy.Name);
            SetSortHeader(_factory, "btnSortByRole", ESortBy.Role);
            SetSortHeader(_factory, "btnSortByLevel", ESortBy.Level);
            SetSortHeader(_factory, "btnSortByRank", ESortBy.Rank);
            SetSortHeader(_factory, "btnSortBySentSupport", ESortBy.SentSupport);
            SetSortHeader(_factory, "btnSortByLastSeen", ESortBy.LastAlive);
        }

        /// <summary>
        /// Returns the label with the given name inside the list item at the given index.
        /// </summary>
        private static LabelProxy allianceRowLabel(VirtualListBoxProxy _list, int _index, string _name)
        {
            return _list.GetItem<LabelProxy>(_index, _name);
        }

        /// <summary>
        /// Builds the switch path from the window name, the header button name and the fixed switch
        /// name, e.g. "btnSortByRank" addresses Name + ".btnSortByRank@swtTableHeaderSelected".
        /// </summary>
        private void SetSortHeader(ProxyFactory _factory, string _buttonName, ESortBy _sortBy)
        {
            SwitchProxy headerSwitch = _factory.Create<SwitchProxy> (this.Name + "." + _buttonName + "@swtTableHeaderSelected");
            headerSwitch.CurrentIndex = m_CurrentSortBy == _sortBy ? 1 : 0;
        }
        
        /// <summary>
        /// Clears every visible selection before dispatching on the source control name, so any
        /// click, including a sort click, removes an earlier highlight. Names not listed here are
        /// ignored.
        /// </summary>
        private void OnButtonClicked(EventProperties _eventProperties)
        {
            ClearItemClickedState ();
            if (_eventProperties.SourceName == "btnClose") 
            {
                Close ();
            }
            else if (_eventProperties.SourceName == "btnTD_PlayerName") {
                // Only the player-name button in a row selects a member; other row clicks fall
                // through.
                OnItemClicked (_eventProperties);
            }
            else if (_eventProperties.SourceName == "btnBack") 
            {
                // Closes before calling back, in the same order as the back-button handler.
                Close ();
                if (m_BtnBackCallback != null)
                {
                    m_BtnBackCallback();
                }
            }
            else if (_eventProperties.SourceName == "btnSortByRole") 
            {
                this.UpdateAndSortListBy (ESortBy.Role);
            }
            else if (_eventProperties.SourceName == "btnSortByName") 
            {
                this.UpdateAndSortListBy (ESortBy.Name);
            }
            else if (_eventProperties.SourceName == "btnSortByLevel") 
            {
                this.UpdateAndSortListBy (ESortBy.Level);
            }
            else if (_eventProperties.SourceName == "btnSortByRank") 
            {
                this.UpdateAndSortListBy (ESortBy.Rank);
            }
            else if (_eventProperties.SourceName == "btnSortBySentSupport") 
            {
                this.UpdateAndSortListBy (ESortBy.SentSupport);
            }
            else if (_eventProperties.SourceName == "btnSortByLastSeen") 
            {
                this.UpdateAndSortListBy (ESortBy.LastAlive);
            }
        }

        /// <summary>
        /// Stores the key, replaces the deferred ordering and schedules a full redraw. Every
        /// ordering except Name breaks ties by ascending player name.
        /// </summary>
        private void UpdateAndSortListBy(ESortBy _eSortBy)
        {
            this.m_CurrentSortBy = _eSortBy;
            switch (_eSortBy) 
            {
            case ESortBy.Role:
                // Higher role values come first, e.g. two members with equal role appear in
                // alphabetical name order.
                this.m_SortedAllianceMembers = m_Alliance.AllMembers.OrderByDescending(m => m.Role).ThenBy(m => m.PlayerName);
                break;
            case ESortBy.Name:
                this.m_SortedAllianceMembers =  m_Alliance.AllMembers.OrderBy(m => m.PlayerName);
                break;
            case ESortBy.Level:
                this.m_SortedAllianceMembers = m_Alliance.AllMembers.OrderByDescending(m => m.PlayerLevel).ThenBy(m => m.PlayerName);
                break;
            case ESortBy.Rank:
                // Rank is the one numeric column sorted ascending, so the lowest rank value comes
                // first.
                this.m_SortedAllianceMembers = m_Alliance.AllMembers.OrderBy(m => m.Rank).ThenBy(m => m.PlayerName);
                break;
            case ESortBy.SentSupport:
                this.m_SortedAllianceMembers = m_Alliance.AllMembers.OrderByDescending(m => m.SupportScore).ThenBy(m => m.PlayerName);
                break;
            case ESortBy.LastAlive:
                // Online members are keyed as the current UTC time, so they sort ahead of any
                // offline member. For example an online member and one last seen an hour ago
                // compare as now against now minus one hour, and the online one goes first;
                // offline members follow from most to least recently seen.
                this.m_SortedAllianceMembers = m_Alliance.AllMembers.OrderByDescending(m => m.Online ? DateTime.UtcNow : m.LastSeen).ThenBy(m => m.PlayerName);
                break;
            }


            // The redraw is sent as a NUI update callback, which receives the proxy factory used
            // to address the layout elements.
            NuiManager.Instance.SendUpdate((factory) =>
                {
                    this.Update(factory);
                }
            );
        }

        /// <summary>
        /// Sets the selection switch to 0 on each row inside the stored visible range; rows outside
        /// it are skipped. Runs before every click dispatch and again when the member options popup
        /// reports back.
        /// </summary>
        private void ClearItemClickedState()
        {
            NuiManager.Instance.SendUpdate((factory) =>
                {
                    VirtualListBoxProxy allianceListProxy = factory.Create<VirtualListBoxProxy> (this.Name + "@ListAllianceItems");

                    int i = 0;
                    foreach(IAllianceMember member in this.m_SortedAllianceMembers)
                    {
                        if(i >= m_ShownMemberInterval.Item1 && i <= m_ShownMemberInterval.Item2)
                        {
                            SwitchProxy selectedSwitch = allianceListProxy.GetItem<SwitchProxy>(i, "swtIsSelected");
                            selectedSwitch.CurrentIndex = 0;
                        }

                        ++i;
                    }
                }
            );
        }

        /// <summary>
        /// Highlights the clicked row and then either opens the member options popup or closes the
        /// roster and shows the clicked player's base information.
        /// </summary>
        private void OnItemClicked(EventProperties _eventProperties)
        {
            // Returns -1 when the path has no item segment, and then no row matches below.
            int clickedIndex = ParseClickedItemIndex (_eventProperties.SourcePath);
            IAllianceMember selectedMember = null;
            // Looked up before the update so that the role check below can read the viewer's own
            // membership.
            IAllianceMember ownMember = Frontend.DataExtensions.PlayerExtensions.GetAllianceMemberObject(Frontend.Data.DataManager.OwnPlayer);
            
            // Clears the selection on each visible row and sets it only on the row whose index
            // matches the click, recording that member. The later branches act on selectedMember
            // only when this callback has set it.
            NuiManager.Instance.SendUpdate((factory) =>
                {
                    VirtualListBoxProxy allianceListProxy = factory.Create<VirtualListBoxProxy> (this.Name + "@ListAllianceItems");
                    
                    int i = 0;
                    foreach(IAllianceMember member in this.m_SortedAllianceMembers)
                    {
                        if(i >= m_ShownMemberInterval.Item1 && i <= m_ShownMemberInterval.Item2)
                        {
                            SwitchProxy selectedProxy = allianceListProxy.GetItem<SwitchProxy>(i, "swtIsSelected");
                            selectedProxy.CurrentIndex = 0;

                            if(i == clickedIndex)
                            {
                                selectedMember = member;
                                selectedProxy.CurrentIndex = 1;
                            }
                        }
                        
                        ++i;
                    }
                }
            );
            
            bool bIsOwnAlliance = m_Alliance.Id == Frontend.Data.DataManager.OwnPlayer.AllianceId;
            // The options popup is offered only when the roster is the viewer's own alliance and
            // the viewer's role value is at least 2; any other viewer gets the base-information
            // path.
            if (bIsOwnAlliance && ownMember != null && ownMember.Role >= 2) 
            {
                if(selectedMember != null)
                {
                    this.UI.OpenAllianceMemberRosterOptionsPopupWindow(m_Alliance, ownMember, selectedMember, this.m_BtnBackCallback, 
                                                                       delegate(bool result) { 
                        // After the popup reports back the highlight is cleared; a true result
                        // re-sorts with the current key and a false result closes the roster.
                        ClearItemClickedState(); 
                        if(result)
                        {
                            UpdateAndSortListBy(this.m_CurrentSortBy);
                        }
                        else 
                        {
                            Close();
                        }                   
                    }
                    );
                }
            }
            else
            {
                // Closes the roster first; the base-information window's callback calls Open
                // again, which re-registers the back-button behaviour and the event subscriptions.
                Close ();
                if(selectedMember != null)
                {
                    Application.Instance.RegionView.UI.OpenBaseInformationFromPlayer(selectedMember.PlayerId, delegate()  
                        {
                            this.Open(m_Alliance, this.m_BtnBackCallback);
                        }
                    );
                }
            }
        }

        /// <summary>
        /// Extracts the list item index from a control path. For "W.List.Item12.btnTD_PlayerName"
        /// the text after ".Item"'s dot is "Item12.btnTD_PlayerName", split on dots, the first
        /// segment containing "Item" is "Item12", and the digits after the four letters give 12.
        /// </summary>
        private int ParseClickedItemIndex(string path)
        {
            // If ".Item" is absent, IndexOf gives -1, so the whole path is split instead.
            string[] itemSegments = path.Substring(path.IndexOf(".Item")+1).Split( new Char [] {'.'});

            string itemSegment = itemSegments.FirstOrDefault(s => s.Contains("Item"));
            if (itemSegment != null) 
            {       
                // Convert.ToInt32 throws a FormatException when the characters after "Item" are
                // not a number.
                int clickedIndex = Convert.ToInt32(itemSegment.Substring(4));
                return clickedIndex;
            }

            return -1;
        }

        /// <summary>
        /// Handles list scrolling: inside an update batch it refills the text and last-seen switch
        /// of every row in sorted order and stores the newly visible range for the selection code.
        /// It leaves the selection switches as they are.
        /// </summary>
        private void OnVisibleItemsChanged(EventProperties _eventProperties)
        {
            bool bIsOwnAlliance = false;
            var currentPlayer = Frontend.Data.DataManager.OwnPlayer;
            if (currentPlayer != null) {
                bIsOwnAlliance = currentPlayer.AllianceId == m_Alliance.Id;
            }

            NuiManager.Instance.SendUpdate((factory) =>
                {
                    VirtualListBoxProxy allianceListProxy = factory.Create<VirtualListBoxProxy> (this.Name + "@ListAllianceItems");
                
                    // The event payload is read as the list's visible-items data, which supplies
                    // StartIndex and Count.
                    ListBoxVisibleItemsEventData data = (ListBoxVisibleItemsEventData)_eventProperties.Data;
                
                    int i = 0;
                    foreach(IAllianceMember member in this.m_SortedAllianceMembers)
                    {
                        LabelProxy idLbl = allianceListProxy.GetItem<LabelProxy>(i, "lblId");
                        idLbl.Text = Frontend.UI.Util.Numbers.Format (i+1);
                        
                        LabelProxy roleLbl = allianceListProxy.GetItem<LabelProxy>(i, "lblRole");
                        roleLbl.Text = Frontend.DataExtensions.AllianceMemberExtensions.GetLocalizedRole(member);
                        
                        LabelProxy playerNameLbl = allianceListProxy.GetItem<LabelProxy>(i, "lblPlayerName");
                        playerNameLbl.Text = member.PlayerName;
                        
                        LabelProxy levelLbl = allianceListProxy.GetItem<LabelProxy>(i, "lblLevel");
                        levelLbl.Text = Frontend.UI.Util.Numbers.Format((int)member.PlayerLevel);
                        
                        LabelProxy rankLbl = allianceListProxy.GetItem<LabelProxy>(i, "lblRank");
                        rankLbl.Text = Frontend.UI.Util.Numbers.Format(member.Rank);
                        
						LabelProxy sentSupportLbl = allianceListProxy.GetItem<LabelProxy>(i, "lblSentSupport");
						sentSupportLbl.Text = bIsOwnAlliance ? member.SupportScore.ToString() : "";

						LabelProxy lastSeenLbl = allianceListProxy.GetItem<LabelProxy>(i, "lblLastSeen");
                        // Online members here show the "AllianceMemberOnline" text, a different
                        // translation key from the one the full redraw uses.
                        lastSeenLbl.Text = member.Online ? Localization.Translate ("AllianceMemberOnline") : Frontend.UI.Util.Time.FormatInterval (member.LastSeen, DateTime.UtcNow);

                        SwitchProxy cellularProxy = allianceListProxy.GetItem<SwitchProxy>(i, "swtLastSeen");
                        cellularProxy.CurrentIndex = Frontend.Data.DataManager.OwnPlayer.AllianceId == m_Alliance.Id ? 0 : 1;

                        ++i;
                    }
                    
                    // Stored after the rows are written, as (StartIndex, StartIndex + Count), and
                    // read by the selection code on later clicks.
                    this.m_ShownMemberInterval = new Tuple<int,int>(data.StartIndex, data.StartIndex + data.Count);
                }
            );
        }
        
        #endregion // private

        /// <summary>
        /// No static state: nothing to clear on a version change.
        /// </summary>
        internal static void VersionChangeReset()
        {
        }
    }
}
