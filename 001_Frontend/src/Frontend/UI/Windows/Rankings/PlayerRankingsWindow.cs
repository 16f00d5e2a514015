/*
 * Shows the player ranking table on top of RankingsWindowBase, backed by a PlayerModel that sorts
 * by TotalPower by default. Open refreshes two fields, the primary identity type and whether its
 * provider is logged in, before it updates the leaderboard switch and hands over to the base Open.
 * UpdateLeaderBoardButton and OnClickLeaderboard both read those fields, so they hold the state
 * captured at the last Open. Clicks go to alliance rankings, a jump to the own row, or the
 * platform leaderboard, and any other click passes to the base. UpdateVisibleTableRows fills the
 * on-screen rows from the model and shows a loading state for rows that are not available yet.
 */
using System;
using Frontend.Data;
using Frontend.UI.Util;
using Frontend.UI.Windows.AccountLinking;
using Frontend.UI.Windows.Alliance;
using Frontend.UI.Windows.Main;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SyraLin.Identity;
using SyraLin.Localization;
using SyraLin.Util;
using SimulationShared;

namespace Frontend.UI.Windows.Rankings
{
    public class PlayerRankingsWindow : RankingsWindowBase<GameStateServer.PlayerRankingResultEntry>
    {
        /// <summary>
        /// Primary identity type captured on each Open; it picks the leaderboard switch index and
        /// the provider that OnClickLeaderboard asks for.
        /// </summary>
        private IdentityType m_eIdentityType;
        private EDeviceContext m_eDeviceContext;
        /// <summary>
        /// Reset to false on every Open and set true only when a provider exists for the identity
        /// type and reports Status.LoggedIn.
        /// </summary>
        private bool m_bAccountConnected;

        /// <summary>
        /// The layout path must match the one that PreloadElements registers, so that the preloaded
        /// template is the one this window uses.
        /// </summary>
        public PlayerRankingsWindow(MainUI _mainUI) :
                base(_mainUI, "GUI/Rankings/PlayerRankingsWindow.raw.nui")
        {
        }

        #region Preloading

        /// <summary>
        /// Registers this window's layout with the tracker so it can be loaded before the first
        /// Open.
        /// </summary>
        public static void PreloadElements(PreloadTracker _tracker)
        {
            AddTemplate(_tracker, "GUI/Rankings/PlayerRankingsWindow.raw.nui");
        }

        #endregion

        #region Methods

        /// <summary>
        /// Initialize runs only while m_bInitialized is false. The identity fields are refreshed
        /// before UpdateLeaderBoardButton reads them, and base.Open comes last.
        /// </summary>
        public override void Open(long _iFocusId, Action _btnBackCallback = null)
        {
            if (!m_bInitialized)
            {
                Initialize();
            }

            m_bAccountConnected = false;
            m_eIdentityType = IdentityControl.PrimaryIdentityType;

            // An Unknown identity skips the provider lookup, so the account stays marked as not
            // connected.
            if (m_eIdentityType != IdentityType.Unknown)
            {
                var provider = IdentityManager.GetProvider(m_eIdentityType);
                if ((provider != null) && (provider.Status == Status.LoggedIn))
                {
                    m_bAccountConnected = true;
                }
            }

            UpdateLeaderBoardButton();

            base.Open(_iFocusId, _btnBackCallback);
        }

        /// <summary>
        /// Column ids come from EPlayerRankingType, which OnTableDataCellClicked casts back. The
        /// model must exist before base.Initialize runs.
        /// </summary>
        protected override void Initialize()
        {
            // define the way we want to sort the table
            SetTableColumns(typeof(EPlayerRankingType));

            // set default values
            m_DataModel = new Frontend.Data.Rankings.PlayerModel();
            m_DataModel.DefaultSortColumn = (int)EPlayerRankingType.TotalPower;

            // call parent
            base.Initialize();
        }

        /// <summary>
        /// The switch update is sent through NuiManager.SendUpdate. When Version.UseOldVersion is
        /// set, the legacy method, which looks at the connection flag, does the work instead.
        /// </summary>
        private void UpdateLeaderBoardButton()
        {
            NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
                {
                    if(Version.UseOldVersion){UpdateLeaderBoardButtonLegacy(factory);return;}
                    var swtLeaderBoardButton = factory.Create<SwitchProxy>(Name + "@" + "swtLeaderBoardButton");
                    swtLeaderBoardButton.CurrentIndex = 0;

                    // Index 0 is kept for every other identity type. GooglePlayGames gives index 1
                    // and iosGameCenter gives 2, whether or not the account is connected.
                    if ((m_eIdentityType == IdentityType.GooglePlayGames) || (m_eIdentityType == IdentityType.iosGameCenter))
                    {
                        swtLeaderBoardButton.CurrentIndex = (m_eIdentityType == IdentityType.GooglePlayGames) ? 1 : 2;
                    }
                });
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Each case marks the click as handled; only unmatched source names reach
        /// base.OnControlClicked.
        /// </summary>
        protected override void OnControlClicked(EventProperties _eventProperties)
        {
            bool handled = true;

            switch (_eventProperties.SourceName)
            {
                case "btnAllianceRankings":
                    OnClickBtnAllianceRankings();
                    break;
                case "btnMyself":
                    OnClickBtnMyself();
                    break;
                // Both buttons run the same handler with the identity type stored at Open, not one
                // derived from which button was pressed.
                case "btnLeaderBoardGooglePlay":
                case "btnLeaderBoardGameCenter":
                    OnClickLeaderboard(m_eIdentityType);
                    break;
                default:
                    handled = false;
                    break;
            }

            if (!handled)
            {
                base.OnControlClicked(_eventProperties);
            }
        }

        /// <summary>
        /// A row that has no data yet is ignored. The column id is cast to EPlayerRankingType:
        /// PlayerName opens base information for the row's player id, three columns set tooltip
        /// texts, and any other column does nothing.
        /// </summary>
        protected override void OnTableDataCellClicked(int _iRowId, int _iColumnId, float _fScreenX, float _fScreenY)
        {
            var playerRankingResultEntry = m_DataModel.GetRowData(_iRowId);
            if (playerRankingResultEntry != null)
            {
                string titleText = null;
                string descriptionText = null;
                switch ((EPlayerRankingType)_iColumnId)
                {
                    case EPlayerRankingType.PlayerName:
                        Application.Instance.RegionView.UI.OpenBaseInformationFromPlayer(playerRankingResultEntry.Id);
                        break;
                    case EPlayerRankingType.TotalPower:
                        titleText = Localization.Translate("TT Title TotalPower PlayerRanking");
                        descriptionText = Localization.Translate("TT Description TotalPower PlayerRanking");
                        break;
                    case EPlayerRankingType.TechLevel:
                        titleText = Localization.Translate("TT Title TechLevel PlayerRanking");
                        descriptionText = Localization.Translate("TT Description TechLevel PlayerRanking");
                        break;
                    case EPlayerRankingType.DistanceToWashington:
                        titleText = Localization.Translate("TT Title DistanceToWashington PlayerRanking");
                        descriptionText = Localization.Translate("TT Description DistanceToWashington PlayerRanking");
                        break;
                }

                // Both texts stay null for PlayerName and for unmatched columns, so only the three
                // stat columns open a tooltip.
                if ((titleText != null) && (descriptionText != null))
                {
                    Application.Instance.MainUI.OpenBasicToolTip(EBasicToolTipType.Description, _fScreenX, _fScreenY, titleText, descriptionText, EBasicToolTipPosition.Top);
                }
            }
        }

        /// <summary>
        /// The first press sets FocusId to the own player. A later press, once the focus is already
        /// the own player and FocusRowIndex is 0 or more, scrolls to that row. If FocusRowIndex is
        /// still -1, FocusId is just set again.
        /// </summary>
        private void OnClickBtnMyself()
        {
            long iOwnPlayerId = DataManager.OwnPlayer.PlayerId;
            if ((m_DataModel.FocusId == iOwnPlayerId) && (m_DataModel.FocusRowIndex >= 0))
            {
                ScrollToRowIndex(m_DataModel.FocusRowIndex);
            }
            else
            {
                m_DataModel.FocusId = iOwnPlayerId;
            }
        }

        /// <summary>
        /// Closes this window with true, then opens the alliance rankings focused on the own
        /// alliance and passes the same back callback on.
        /// </summary>
        private void OnClickBtnAllianceRankings()
        {
            Close(true);
            Application.Instance.MainUI.OpenRankingsWindow(Frontend.Data.Rankings.ERankingType.Alliance, DataManager.OwnPlayer.AllianceId, m_btnBackCallback);
        }

        /// <summary>
        /// When connected, the provider must implement ILeaderboardProvider and its Type must have
        /// an id in Global.m_LeaderboardId; otherwise the method returns quietly. When not
        /// connected, the window closes before the login application launches.
        /// </summary>
        private void OnClickLeaderboard(IdentityType _eIdentityType)
        {
            if(Version.UseOldVersion){ShowLeaderboardLegacy(_eIdentityType);return;}
            if (m_bAccountConnected)
            {
                var provider = IdentityManager.GetProvider(_eIdentityType);
                var leaderboardProvider = provider as ILeaderboardProvider;

                if (leaderboardProvider == null)
                {
                    return;
                }

                string leaderboardId;
                if (!Global.m_LeaderboardId.TryGetValue(provider.Type, out leaderboardId))
                {
                    return;
                }

                leaderboardProvider.Show(leaderboardId);
            }
            else
            {
                // When not connected, the login app is launched except in the ConnectToOther
                // context, where the click does nothing.
                if (m_eDeviceContext != EDeviceContext.ConnectToOther)
                {
                    Close();
                    Frontend.Data.AccountLinking.LaunchExternalProviderLoginApplication(m_eIdentityType);
                }
            }
        }

        /// <summary>
        /// When the model has cache blocks, the list is resized to TotalRowCount and
        /// swtFetchingData is switched. The visible rows are then filled, and
        /// base.UpdateVisibleTableRows runs after the update is sent.
        /// </summary>
        protected override void UpdateVisibleTableRows()
        {
            NuiManager.Instance.SendUpdate(delegate (ProxyFactory factory)
                {
                    if (m_DataModel.NumCacheBlocks > 0)
                    {
                        SetListBoxItemCount(m_DataModel.TotalRowCount);

                        var swtFetchingData = factory.Create<SwitchProxy>(String.Format("{0}@" + "swtFetchingData", Name));
                        swtFetchingData.CurrentIndex = 1;  // Show "fetching data" label
                    }

                    var listBox = factory.Create<VirtualListBoxProxy>(String.Format("{0}@" + "ListRankingsTable", Name));
                    // Both start and end indexes are inclusive; for example, 10 to 14 fills five
                    // rows.
                    for (int i = m_iVisibleRowsStartIndex; i <= m_iVisibleRowsEndIndex; ++i)
                    {
                        var rankingsEntry = m_DataModel.GetRowData(i);
                        var swtLoading = listBox.GetItem<SwitchProxy>(i, "swtLoading");
                        // Rows that have data show their content with swtLoading at 0, and rows
                        // without data switch swtLoading to 1.
                        if (rankingsEntry != null)
                        {
                            swtLoading.CurrentIndex = 0;
                            var swtIsSelected = listBox.GetItem<SwitchProxy>(i, "swtIsSelected");
                            // Only the row at FocusRowIndex gets the selected look.
                            swtIsSelected.CurrentIndex = (i == m_DataModel.FocusRowIndex) ? 1 : 0;
                            var lblRank = listBox.GetItem<LabelProxy>(i, "lblRank");
                            lblRank.Text = rankingsEntry.Rank.FormatAbbreviated(99999);
                            var lblPlayerName = listBox.GetItem<LabelProxy>(i, "lblPlayerName");
                            // A null or empty player name is replaced by the localized "Concealed
                            // Newbie Name" text.
                            lblPlayerName.Text = string.IsNullOrEmpty(rankingsEntry.PlayerName) ? Localization.Translate("Concealed Newbie Name") : rankingsEntry.PlayerName;
                            var lblAllianceName = listBox.GetItem<LabelProxy>(i, "lblAllianceName");
                            lblAllianceName.Text = rankingsEntry.AllianceName;
                            var lblTotalPower = listBox.GetItem<LabelProxy>(i, "lblTotalPower");
                            lblTotalPower.Text = rankingsEntry.TotalPower.FormatAbbreviated(99999999);
                            var lblTechLevel = listBox.GetItem<LabelProxy>(i, "lblTechLevel");
                            lblTechLevel.Text = rankingsEntry.HQLevel.ToString();
                            var lblDistanceToWashington = listBox.GetItem<LabelProxy>(i, "lblDistanceToWashington");
                            lblDistanceToWashington.Text = rankingsEntry.DistanceToWashington.FormatDistance(_bUppercaseUnit: true);
                        }
                        else
                        {
                            swtLoading.CurrentIndex = 1;
                        }

                    } // for
                }); // NuiManager.SendUpdate
            base.UpdateVisibleTableRows();
        }
        #endregion
        /// <summary>
        /// Same lookup as the connected branch of OnClickLeaderboard, but with no check of
        /// m_bAccountConnected, so it runs whenever the provider and leaderboard id are found.
        /// </summary>
        private void ShowLeaderboardLegacy(IdentityType _eIdentityType)
        {
            var provider = IdentityManager.GetProvider(_eIdentityType);
            var leaderboardProvider = provider as ILeaderboardProvider;
            if (leaderboardProvider == null)
            {
                return;
            }
            string leaderboardId;
            if (!Global.m_LeaderboardId.TryGetValue(provider.Type, out leaderboardId))
            {
                return;
            }
            leaderboardProvider.Show(leaderboardId);
        }
        /// <summary>
        /// Index 0 unless the account is connected. When connected, GooglePlayGames gives 1 and any
        /// other identity type gives 2.
        /// </summary>
        private void UpdateLeaderBoardButtonLegacy(ProxyFactory factory)
        {
            var swtLeaderBoardButton = factory.Create<SwitchProxy>(Name + "@" + "swtLeaderBoardButton");
            swtLeaderBoardButton.CurrentIndex = 0;
            if (m_bAccountConnected)
            {
                swtLeaderBoardButton.CurrentIndex = (m_eIdentityType == IdentityType.GooglePlayGames) ? 1 : 2;
            }
        }
    }
}
