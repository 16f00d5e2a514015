/*
 * Popup that lists the players who sent support to a target base, fetched from the game-state
 * server and sortable by score or by name. Open stores the target and both players, hooks the
 * click and visible-items handlers, and registers for the back button. It then resets the lists
 * and opens the window, requests the supporters and sets the title. The server reply reaches
 * OnGetSupporterData, which rebuilds the raw list and re-sorts it into the list that rows and
 * click indexes are resolved against. Clicking a known supporter closes the window and opens that
 * player's base information, with a callback that reopens this window from the stored arguments.
 * Close unhooks everything and cancels a pending request.
 */
namespace Frontend.UI.Windows.Support
{
    using Frontend.Data;
    using Frontend.Helper;
    using Frontend.UI.Util;
    using Frontend.View;
    using GameState;
    using Magma.NUI;
    using Magma.NUI.Events;
    using Magma.NUI.Proxy;
    using SyraLin.Localization;
    using SyraLin.Network;
    using SyraLin.Util;
    using SimulationShared.Combat;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class SupporterListWindow : Window<UI>, IBtnBackBehaviour
    {
        /// <summary>
        /// The order actually displayed; row indexes from the list box and from clicks refer to
        /// this list, never to m_aSupporters.
        /// </summary>
        private List<Supporter> m_aSortedSupporters;
        /// <summary>
        /// Supporters exactly as built from the last successful server reply, left unsorted so
        /// either sort can be rebuilt from it.
        /// </summary>
        private List<Supporter> m_aSupporters;
        private ESortBy m_eCurrentSortBy;
        /// <summary>
        /// Both loaded-group controllers are created once, on the first CreateWindowObjects;
        /// UpdateTitle and OnGetSupporterData need them to exist.
        /// </summary>
        private Frontend.UI.Util.LoadedGroupController m_lgSupporterList;
        private Frontend.UI.Util.LoadedGroupController m_lgWindowTitle;
        /// <summary>
        /// Guards against rebuilding the controllers when the same instance is opened again.
        /// </summary>
        private bool m_bGroupControllersInitialised;
        /// <summary>
        /// These stored Open arguments let the item-click callback reopen the window exactly as it
        /// was.
        /// </summary>
        private long m_iTargetBaseId;
        private CombatSetup.ETargetType m_eTargetType;
        private string m_sWindowTitle;
        private IPlayer m_sourcePlayer;
        private IPlayer m_targetPlayer;
        private Action m_BackBtnCallback;
        /// <summary>
        /// Handle of the in-flight supporters request. The begin delegate sets it and the end
        /// delegate clears it, so Close can cancel only a request that is still pending.
        /// </summary>
        private ICancelableAssyncResult m_CommandSupportGetSupporters;
        private Frontend.View.EViewType m_eViewType;

        /// <summary>
        /// Both constructors use the same template and layer and differ only in the view type they
        /// record.
        /// </summary>
        public SupporterListWindow(RegionUI _UI) : base(_UI, "GUI/Support/SupporterListWindow.raw.nui", EWindowLayer.Popup2, "", true)
        {
            this.m_aSupporters = new List<Supporter>();
            this.m_aSortedSupporters = new List<Supporter>();
            this.ViewType = Frontend.View.EViewType.Region;
        }

        public SupporterListWindow(BaseUI _UI) : base(_UI, "GUI/Support/SupporterListWindow.raw.nui", EWindowLayer.Popup2, "", true)
        {
            this.m_aSupporters = new List<Supporter>();
            this.m_aSortedSupporters = new List<Supporter>();
            this.ViewType = Frontend.View.EViewType.Base;
        }

        /// <summary>
        /// Resets the window for a fresh open: sets up or re-arms the loading indicators, then
        /// empties both lists and pushes an empty list box so no rows from a previous open remain.
        /// </summary>
        private void CreateWindowObjects()
        {
            NuiManager.Instance.SendUpdate(delegate (ProxyFactory factory) {
                SwitchProxy proxy = factory.Create<SwitchProxy>(base.Name + "@swtTitle");
                // On the first call the controllers are only created; on later calls the existing
                // ones are switched back to their loading state.
                if (!this.m_bGroupControllersInitialised)
                {
                    this.m_lgWindowTitle = new Frontend.UI.Util.LoadedGroupController(Frontend.UI.Util.LoadedGroupController.ELoadedGroupControllerType.Label, factory, base.Name + "@winPopup.lgTitle", base.Name + "@winPopup.lblTitle");
                    this.m_lgSupporterList = new Frontend.UI.Util.LoadedGroupController(LoadedGroupController.ELoadedGroupControllerType.Custom, factory, base.Name + "@lgSupporterList", null);
                    this.m_bGroupControllersInitialised = true;
                }
                else
                {
                    this.m_lgSupporterList.ShowLoadingState(true, factory);
                    this.m_lgWindowTitle.ShowLoadingState(true, factory);
                }
                // Always returns the title switch to its first state on each open.
                proxy.CurrentIndex = 0;
            });
            // Cleared before UpdateSupporterListItems so the list box gets ItemCount 0 until new
            // data arrives.
            this.m_aSortedSupporters.Clear();
            this.m_aSupporters.Clear();
            this.UpdateSupporterListItems();
        }

        public static void PreloadElements(PreloadTracker _tracker)
        {
            Window<UI>.AddTemplate(_tracker, "GUI/Support/SupporterListWindow.raw.nui", false);
        }

        /// <summary>
        /// Needs m_lgWindowTitle, so it must follow CreateWindowObjects, as Open ensures. It also
        /// ends the title's loading state.
        /// </summary>
        public void UpdateTitle(string _sWindowTitle)
        {
            NuiManager.Instance.SendUpdate(delegate (ProxyFactory factory) {
                this.m_lgWindowTitle.SetText(_sWindowTitle, factory);
                this.m_lgWindowTitle.ShowLoadingState(false, factory);
            });
        }

        /// <summary>
        /// Visibility is decided from the stored source and target players, not from the
        /// parameters, so Open must set them first. When allowed, it issues an asynchronous request
        /// whose end delegate feeds OnGetSupporterData; otherwise it shows an explanatory label.
        /// </summary>
        public void UpdateSupporterList(long _targetBaseId, CombatSetup.ETargetType _targetType)
        {
            DataManager.BeginCommand beginMethod = null;
            DataManager.EndCommand endMethod = null;
            Action<ProxyFactory> action = null;
            bool bShowSupporters = true;
            // Without a target player the list is never requested.
            if (this.m_targetPlayer == null)
            {
                bShowSupporters = false;
            }
            else
            {
                // A source player with no alliance (id 0) may only see their own base. Otherwise
                // both players must share the alliance, so alliances 5 and 5 show the list while 5
                // and 6 hide it. The source player is read here, so it must be non-null whenever a
                // target player is given.
                bShowSupporters = (this.m_sourcePlayer.AllianceId == 0L) ? (this.m_sourcePlayer.PlayerId == this.m_targetPlayer.PlayerId) : (this.m_sourcePlayer.AllianceId == this.m_targetPlayer.AllianceId);
            }
            NuiManager.Instance.SendUpdate(delegate (ProxyFactory factory) {
                // Switch index 0 shows the rank columns and index 1 hides them.
                factory.Create<SwitchProxy>(this.Name + "@swtRankVisibility").CurrentIndex = bShowSupporters ? 0 : 1;
            });
            if (bShowSupporters)
            {
                if (beginMethod == null)
                {
                    beginMethod = delegate (AsyncCallback a) {
                        // Keeps the async handle so Close can cancel it. The target type travels
                        // to the channel as a byte.
                        this.m_CommandSupportGetSupporters = DataManager.GameStateChannel.BeginSupportGetSupporters(_targetBaseId, (byte) _targetType, a, null);
                    };
                }
                if (endMethod == null)
                {
                    endMethod = delegate (IAsyncResult a) {
                        // The handle is cleared before the result is handled, so a Close triggered
                        // from the result path does not cancel a finished request.
                        GameStateServer.SupportersResult b = DataManager.GameStateChannel.EndSupportGetSupporters(a);
                        this.m_CommandSupportGetSupporters = null;
                        this.OnGetSupporterData(b);
                    };
                }
                DataManager.GameStateCommand(beginMethod, endMethod);
            }
            else
            {
                if (action == null)
                {
                    // Text comes from the localisation table under the different-alliance key.
                    action = delegate (ProxyFactory factory) {
                        factory.Create<LabelProxy>(this.Name + "@lblSupporterListViewInfo").Text = Localization.Translate("SupporterListViewErrorDifferentAlliance");
                    };
                }
                NuiManager.Instance.SendUpdate(action);
            }
        }

        /// <summary>
        /// Records the choice so a later server reply is sorted the same way. It builds a new
        /// sorted list from m_aSupporters and redraws all rows.
        /// </summary>
        private void SortAndUpdateList(ESortBy _eSortby)
        {
            this.m_eCurrentSortBy = _eSortby;
            switch (this.m_eCurrentSortBy)
            {
                case ESortBy.SupportScore:
                    // Highest score first, with equal scores ordered by name. Scores 30 "B", 30
                    // "A" and 50 "C" come out as C, A, B.
                    this.m_aSortedSupporters = Enumerable.ToList(Enumerable.ThenBy(Enumerable.OrderByDescending(this.m_aSupporters, delegate (Supporter s) {
                        return s.SupportScore;
                    }), delegate (Supporter s) {
                        return s.PlayerName;
                    }));
                    break;

                case ESortBy.Name:
                    // Sorts by player name only, ascending, with the default string comparer.
                    this.m_aSortedSupporters = Enumerable.ToList<Supporter>(Enumerable.OrderBy<Supporter, string>(this.m_aSupporters, delegate (Supporter s) {
                        return s.PlayerName;
                    }));
                    break;
            }
            this.UpdateSupporterListItems();
        }

        /// <summary>
        /// Replies that arrive after the window has closed are ignored.
        /// </summary>
        public void OnGetSupporterData(GameStateServer.SupportersResult _supportersResult)
        {
            Action<ProxyFactory> action = null;
            if (base.IsOpen)
            {
                // A non-zero command result keeps the previous list, which is empty after a fresh
                // open. The list is still re-sorted and its loading state cleared, so the window
                // shows an empty list rather than a spinner.
                if (_supportersResult.CommandResult == 0)
                {
                    this.m_aSupporters.Clear();
                    foreach (GameStateServer.SupportersResultEntry entry in _supportersResult.Supporters)
                    {
                        this.m_aSupporters.Add(new Supporter(entry.SupportScore, entry.PlayerId, entry.AllianceId, entry.PlayerName, entry.AllianceName));
                    }
                }
                // Reapplies the current sort, which Open resets to SupportScore.
                this.SortAndUpdateList(this.m_eCurrentSortBy);
                NuiManager instance = NuiManager.Instance;
                if (action == null)
                {
                    action = delegate (ProxyFactory factory) {
                        this.m_lgSupporterList.ShowLoadingState(false, factory);
                    };
                }
                instance.SendUpdate(action);
            }
        }

        /// <summary>
        /// The callback runs before Close, so it sees the window's stored state intact.
        /// </summary>
        void IBtnBackBehaviour.OnBtnBackPressed()
        {
            if (this.m_BackBtnCallback != null)
            {
                this.m_BackBtnCallback();
            }
            this.Close();
        }

        /// <summary>
        /// Dispatches on the clicked control's name; btnSelection is the per-row control inside the
        /// list items.
        /// </summary>
        private void OnButtonClicked(EventProperties _eventProperties)
        {
            if (_eventProperties.SourceName == "btnClose")
            {
                this.Close();
            }
            if (_eventProperties.SourceName == "btnBack")
            {
                if (this.m_BackBtnCallback != null)
                {
                    this.m_BackBtnCallback();
                }
                this.Close();
                return;
            }
            if (_eventProperties.SourceName == "btnSortBySentSupport")
            {
                this.SortAndUpdateList(ESortBy.SupportScore);
                return;
            }
            if (_eventProperties.SourceName == "btnSortBySender")
            {
                this.SortAndUpdateList(ESortBy.Name);
                return;
            }
            if (_eventProperties.SourceName == "btnSelection")
            {
                this.OnItemClicked(_eventProperties);
            }
        }

        /// <summary>
        /// Rows whose index cannot be resolved, and unknown-origin rows (player id 0 or -1), do
        /// nothing.
        /// </summary>
        private void OnItemClicked(EventProperties _eventProperties)
        {
            int index = this.ParseClickedItemIndex(_eventProperties.SourcePath);
            // Returns null for -1 or any index beyond the sorted list, which the check below
            // relies on.
            Supporter supporter = this.m_aSortedSupporters.ElementAtOrDefault<Supporter>(index);
            if ((supporter != null) && (supporter.PlayerId > 0L))
            {
                // Closing first unhooks the handlers and cancels any pending request before the
                // other view takes over.
                this.Close();
                // The callback reopens this window with the saved arguments. That re-fetches the
                // list and resets the sort to support score.
                Application.Instance.RegionView.UI.OpenBaseInformationFromPlayer(supporter.PlayerId, delegate {
                    this.Open(this.m_iTargetBaseId, this.m_eTargetType, this.m_sWindowTitle, this.m_sourcePlayer, this.m_targetPlayer, this.m_BackBtnCallback);
                });
            }
        }

        /// <summary>
        /// Redraws every row whenever the list box reports a change in its visible items.
        /// </summary>
        private void OnVisibleItemsChanged(EventProperties _eventProperties)
        {
            this.UpdateSupporterListItems();
        }

        /// <summary>
        /// The order matters: handlers and stored fields first, then a reset of the list state,
        /// then base.Open. Only after that come the request and the title, which depend on the
        /// controllers CreateWindowObjects creates.
        /// </summary>
        public void Open(long _targetBaseId, CombatSetup.ETargetType _targetType, string _sWindowTitle, IPlayer _sourcePlayer, IPlayer _targetPlayer, Action _backBtnCallback)
        {
            this.m_BackBtnCallback = _backBtnCallback;
            this.m_eCurrentSortBy = ESortBy.SupportScore;
            this.m_iTargetBaseId = _targetBaseId;
            this.m_eTargetType = _targetType;
            this.m_sWindowTitle = _sWindowTitle;
            this.m_sourcePlayer = _sourcePlayer;
            this.m_targetPlayer = _targetPlayer;
            // Assigning rather than adding means repeated Opens replace the handlers instead of
            // stacking them; Close sets both back to null.
            base.EventHandlers[EventType.ControlClicked] = new NuiEventHandler(this.OnButtonClicked);
            base.EventHandlers[EventType.VisibleItemsChanged] = new NuiEventHandler(this.OnVisibleItemsChanged);
            BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);
            this.CreateWindowObjects();
            base.Open(false);
            this.UpdateSupporterList(_targetBaseId, _targetType);
            this.UpdateTitle(_sWindowTitle);
        }

        private int ParseClickedItemIndex(string path)
        {
            // If ".Item" is absent, IndexOf returns -1 and the +1 makes the search start at the
            // beginning of the whole path.
            string str = path.Substring(path.IndexOf(".Item") + 1);
            string str2 = Enumerable.FirstOrDefault<string>(str.Split(new char[] { '.' }), delegate (string s) {
                return s.Contains("Item");
            });
            if (str2 != null)
            {
                // Convert.ToInt32 throws FormatException if the segment is not digits after its
                // first four characters.
                return Convert.ToInt32(str2.Substring(4));
            }
            return -1;
        }

        /// <summary>
        /// Handlers are removed and the back-button registration dropped before the window closes,
        /// so no further events reach this instance.
        /// </summary>
        public void Close()
        {
            base.EventHandlers[EventType.ControlClicked] = null;
            base.EventHandlers[EventType.VisibleItemsChanged] = null;
            BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
            // Cancels a request still in flight. OnGetSupporterData also ignores replies once
            // IsOpen is false.
            if (this.m_CommandSupportGetSupporters != null)
            {
                this.m_CommandSupportGetSupporters.Cancel();
                this.m_CommandSupportGetSupporters = null;
            }
            base.Close(false);
        }

        /// <summary>
        /// Writes every row of the sorted list, not just the visible ones, on each call. The item
        /// count is set first so each row index below exists.
        /// </summary>
        private void UpdateSupporterListItems()
        {
            NuiManager.Instance.SendUpdate(delegate (ProxyFactory factory) {
                string str;
                VirtualListBoxProxy proxy = factory.Create<VirtualListBoxProxy>(this.Name + "@ListSupporterItems");
                proxy.ItemCount = this.m_aSortedSupporters.Count;
                int index = 0;
                foreach (Supporter supporter in this.m_aSortedSupporters)
                {
                    str = "";
                    // TextColor takes a style name. Each supporter's state picks the style for
                    // both the name and the alliance labels.
                    switch (supporter.State)
                    {
                        case ESupporterState.OtherAlliance:
                            str = "SupporterOtherAlliance";
                            break;

                        case ESupporterState.OwnAlliance:
                            str = "SupporterOwnAlliance";
                            break;

                        case ESupporterState.Unknown:
                            str = "SupporterUnknownOrigin";
                            break;

                        // State None, left by player ids below -1, is drawn with the
                        // other-alliance style.
                        default:
                            str = "SupporterOtherAlliance";
                            break;
                    }
                    LabelProxy proxy2 = proxy.GetItem<LabelProxy>(index, "lblSupportSent");
                    proxy2.Text = supporter.SupportScore.ToString();
                    proxy2 = proxy.GetItem<LabelProxy>(index, "lblSupporter");
                    proxy2.Text = supporter.PlayerName;
                    proxy2.TextColor = str;
                    proxy2 = proxy.GetItem<LabelProxy>(index, "lblAllianceName");
                    proxy2.Text = supporter.AllianceName;
                    proxy2.TextColor = str;
                    // Marks the row of the local player with the switch's second state.
                    proxy.GetItem<SwitchProxy>(index, "swtIsSelected").CurrentIndex = (supporter.PlayerId == DataManager.OwnPlayer.PlayerId) ? 1 : 0;
                    index++;
                }
            });
        }

        /// <summary>
        /// Write-only; the constructors use it to record which view opened the window.
        /// </summary>
        private Frontend.View.EViewType ViewType
        {
            set
            {
                this.m_eViewType = value;
            }
        }

        /// <summary>
        /// One display row, built from a server entry. It resolves the name shown, the alliance
        /// name and the colour state.
        /// </summary>
        private class Supporter
        {
            public int SupportScore;
            public long PlayerId;
            public long AllianceId;
            public string PlayerName;
            public string AllianceName;
            public SupporterListWindow.ESupporterState State;

            public Supporter(int _iScore, long _iPlayerId, long _iAllianceId, string _sPlayerName, string _sAllianceName)
            {
                this.SupportScore = _iScore;
                this.PlayerId = _iPlayerId;
                this.AllianceId = _iAllianceId;
                // Real players have positive ids; 0 and -1 mark unknown origin, and any other
                // value leaves the names null and the state None.
                if (this.PlayerId > 0L)
                {
                    // A null name gives an empty string even for the local player, because this
                    // test comes before the own-player test.
                    if (_sPlayerName == null)
                    {
                        this.PlayerName = "";
                    }
                    else if (this.PlayerId == DataManager.OwnPlayer.PlayerId)
                    {
                        this.PlayerName = Localization.Translate("SupporterNameOwnPlayer");
                        this.State = SupporterListWindow.ESupporterState.OwnAlliance;
                    }
                    else
                    {
                        this.PlayerName = _sPlayerName;
                    }
                    // State is always replaced here by the alliance comparison. A player outside
                    // any alliance (id 0) therefore counts as OwnAlliance when the local player
                    // also has alliance 0.
                    this.State = (_iAllianceId == DataManager.OwnPlayer.AllianceId) ? SupporterListWindow.ESupporterState.OwnAlliance : SupporterListWindow.ESupporterState.OtherAlliance;
                    this.AllianceName = _sAllianceName ?? "";
                }
                else if (this.PlayerId == 0L)
                {
                    // Unknown senders get a localised placeholder name and no alliance name.
                    this.PlayerName = Localization.Translate("UnknownOrigin");
                    this.AllianceName = "";
                    this.State = SupporterListWindow.ESupporterState.Unknown;
                }
                else if (this.PlayerId == -1L)
                {
                    this.PlayerName = Localization.Translate("UnknownOrigin");
                    this.AllianceName = "";
                    this.State = SupporterListWindow.ESupporterState.Unknown;
                }
            }
        }

        /// <summary>
        /// SupportScore is the default value, and Open also sets it explicitly.
        /// </summary>
        private enum ESortBy
        {
            SupportScore,
            Name
        }

        /// <summary>
        /// None is the default and is only kept for player ids that match no branch of the
        /// Supporter constructor.
        /// </summary>
        private enum ESupporterState
        {
            None,
            OwnAlliance,
            Unknown,
            OtherAlliance
        }

        /// <summary>
        /// No static state: nothing to clear on a version change.
        /// </summary>
        internal static void VersionChangeReset()
        {
        }
    }
}
