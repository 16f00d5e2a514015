/*
 * Shows the alliance ranking table on top of the generic rankings window. Initialize registers the
 * alliance columns and leaves two of them out of sorting. It creates an AllianceModel that starts
 * sorted by total power and binds the handler for clicks on disabled controls. Open enables the
 * own-alliance button only for players in an alliance, then hands over to the base Open. Clicks on
 * this window's own buttons are handled here and all other clicks go to the base.
 * UpdateVisibleTableRows writes each visible row from the model's cached row data or shows its
 * loading state.
 */
using Frontend.Data;
using Frontend.Data.Rankings;
using Frontend.UI.Windows.Main;
using Frontend.UI.Util;
using SyraLin.Localization;
using SyraLin.Util;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SimulationShared;
using System;
using GameStateServer;

namespace Frontend.UI.Windows.Rankings
{
	public class AllianceRankingsWindow: RankingsWindowBase<AllianceRankingResultEntry>
	{
		public AllianceRankingsWindow(MainUI _mainUI) :
				base(_mainUI, "GUI/Rankings/AllianceRankingsWindow.raw.nui")
		{
		}

		public static void PreloadElements(PreloadTracker _tracker)
		{
			Window<MainUI>.AddTemplate(_tracker, "GUI/Rankings/AllianceRankingsWindow.raw.nui", false);
		}

		public override void Open(long _iFocusId, Action _btnBackCallback = null)
		{
			// Initialize runs lazily on the first Open and must come before base.Open, which reads
			// m_DataModel without a null check.
			if (!m_bInitialized)
			{
				Initialize();
			}

			NuiManager.Instance.SendUpdate(
				(ProxyFactory factory) =>
				{
					// An AllianceId of 0 or less disables the button. Clicks on it then arrive as
					// ControlDisabledClicked events and show the error text instead.
					factory.Create<ButtonProxy>(string.Format("{0}@btnMyAlliance", Name)).Enabled = Frontend.Data.DataManager.OwnPlayer.AllianceId > 0;
				}
			);

			base.Open(_iFocusId, _btnBackCallback);
		}

		protected override void Initialize()
		{
			// define the way we want to sort the table
			int[] aiInvalidForSorting = new int[] { (int)EAllianceRankingType.FortsCurrent, (int)EAllianceRankingType.AveragePower };
			// FortsCurrent and AveragePower are left out of the column lookup, so buttons named
			// after them resolve to no column id in the base.
			SetTableColumns(typeof(EAllianceRankingType), aiInvalidForSorting);

			// set default values
			m_DataModel = new AllianceModel();
			// The model must exist before base.Initialize and Open run, because both rely on it.
			// The disabled-click handler bound next is the only path to the not-in-alliance
			// message.
			m_DataModel.DefaultSortColumn = (int)EAllianceRankingType.TotalPower;

			// bind event handlers
			EventHandlers[Magma.NUI.Events.EventType.ControlDisabledClicked] = OnControlDisabledClicked;

			// call parent
			base.Initialize();
		}

		protected override void OnControlClicked(EventProperties _eventProperties)
		{
			// Only the two alliance-specific buttons are consumed here. Close, back, jump-to-top,
			// header and cell clicks fall through to the base handler.
			bool bHandled = true;
			switch (_eventProperties.SourceName)
			{
				case "btnPlayerRankings":
					OnClickBtnPlayerRankings();
					break;
				case "btnMyAlliance":
					OnClickBtnMyAlliance();
					break;
				default:
					bHandled = false;
					break;
			}

			if (!bHandled)
			{
				base.OnControlClicked(_eventProperties);
			}
		}

		protected override void OnTableDataCellClicked(int _iRowId, int _iColumnId, float _fScreenX, float _fScreenY)
		{
			AllianceRankingResultEntry allianceRankingResultEntry = m_DataModel.GetRowData(_iRowId);
			if (allianceRankingResultEntry != null)
			{
				string sToolTipHeading = null;
				string sToolTipBodyText = null;
				// The column id can be cast back to the enum because SetTableColumns stores each
				// enum member's integer value as its column id.
				EAllianceRankingType eRankingType = (EAllianceRankingType) _iColumnId;
				switch (eRankingType)
				{
					case EAllianceRankingType.AllianceName:
						// The name column opens the alliance window instead of a tooltip and
						// leaves both texts null.
						Application.Instance.MainUI.OpenAllianceInformationWindow(allianceRankingResultEntry.Id);
						break;
					case EAllianceRankingType.AveragePower:
						sToolTipHeading = Localization.Translate("TT Title AveragePower AllianceRanking");
						sToolTipBodyText = Localization.Translate("TT Description AveragePower AllianceRanking");
						break;
					case EAllianceRankingType.FortsCurrent:
						sToolTipHeading = Localization.Translate("TT Title FortsCurrent AllianceRanking");
						sToolTipBodyText = Localization.Translate("TT Description FortsCurrent AllianceRanking");
						break;
					case EAllianceRankingType.MemberCount:
						sToolTipHeading = Localization.Translate("TT Title MemberCount AllianceRanking");
						sToolTipBodyText = Localization.Translate("TT Description MemberCount AllianceRanking");
						break;
					case EAllianceRankingType.TotalPower:
						sToolTipHeading = Localization.Translate("TT Title TotalPower AllianceRanking");
						sToolTipBodyText = Localization.Translate("TT Description TotalPower AllianceRanking");
						break;
				}

				// A tooltip opens only when both texts were set, so unlisted columns and the name
				// column show nothing.
				if (sToolTipHeading != null && sToolTipBodyText != null)
				{
					// The coordinates arrive as offsets from the window centre, as computed in the
					// base click handler.
					Application.Instance.MainUI.OpenBasicToolTip(EBasicToolTipType.Description, _fScreenX, _fScreenY, sToolTipHeading, sToolTipBodyText, EBasicToolTipPosition.Top);
				}
			}
		}

		private void OnControlDisabledClicked(EventProperties _eventProperties)
		{
			switch (_eventProperties.SourceName)
			{
				case "btnMyAlliance":
					Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("You are not member of an alliance yet"), "CodeRed");
					break;
			}
		}

		private void OnClickBtnMyAlliance()
		{
			long iOwnAllianceId = Frontend.Data.DataManager.OwnPlayer.AllianceId;
			// If the focus is already on the own alliance and its row is known, a plain scroll is
			// enough. Otherwise setting FocusId hands the lookup to the model, and the base
			// OnFocusRowIndexChanged handler does the scrolling.
			if (m_DataModel.FocusId == iOwnAllianceId && m_DataModel.FocusRowIndex >= 0)
			{
				ScrollToRowIndex(m_DataModel.FocusRowIndex);
			}
			else
			{
				m_DataModel.FocusId = iOwnAllianceId;
			}
		}

		private void OnClickBtnPlayerRankings()
		{
			// The back callback is passed on, so the player rankings window keeps the same back
			// target. That window opens focused on the own player.
			Close(true);
			Application.Instance.MainUI.OpenRankingsWindow(ERankingType.Player, Frontend.Data.DataManager.OwnPlayer.PlayerId, m_btnBackCallback);
		}

		protected override void UpdateVisibleTableRows()
		{
			NuiManager.Instance.SendUpdate(
				(ProxyFactory factory) =>
				{
					// update item count, show / hide loading text
					if (m_DataModel.NumCacheBlocks > 0)
					{
						// The item count and switch are updated only once the model holds at least
						// one cache block.
						SetListBoxItemCount(m_DataModel.TotalRowCount);
						SwitchProxy swtLoading = factory.Create<SwitchProxy>(string.Format("{0}@swtFetchingData", Name));
						swtLoading.CurrentIndex = 1;
					}

					// update table rows
					VirtualListBoxProxy proxyList = factory.Create<VirtualListBoxProxy>(string.Format("{0}@ListRankingsTable", Name));
					// The end index is inclusive because the base stores StartIndex + Count - 1.
					for (int i=m_iVisibleRowsStartIndex; i <= m_iVisibleRowsEndIndex; i++)
					{
						AllianceRankingResultEntry itemData = m_DataModel.GetRowData(i);
						SwitchProxy swtLoading = proxyList.GetItem<SwitchProxy>(i, "swtLoading");
						// A null row means that row is not cached yet, so its loading switch is
						// set to index 1 until a later data change redraws it.
						if (itemData != null)
						{
							swtLoading.CurrentIndex = 0;

							// set highlight visibility
							//     current highlight is basic focus color. when hovering, we switch to "hover color" instead.
							SwitchProxy swtIsSelected = proxyList.GetItem<SwitchProxy>(i, "swtIsSelected");
							// Only the row at the model's FocusRowIndex gets switch index 1. A
							// FocusRowIndex of -1 therefore highlights no row.
							swtIsSelected.CurrentIndex = i == m_DataModel.FocusRowIndex ? 1 : 0;

							// update table cell texts
							LabelProxy lblRank = proxyList.GetItem<LabelProxy>(i, "lblRank");
							lblRank.Text = itemData.Rank.ToString();

							LabelProxy lblAllianceName = proxyList.GetItem<LabelProxy>(i, "lblAllianceName");
							lblAllianceName.Text = itemData.AllianceName;

							LabelProxy lblMemberCount = proxyList.GetItem<LabelProxy>(i, "lblMemberCount");
							lblMemberCount.Text = itemData.MemberCount.ToString();

							LabelProxy lblTotalPower = proxyList.GetItem<LabelProxy>(i, "lblTotalPower");
							lblTotalPower.Text = Numbers.FormatAbbreviated(itemData.TotalPower, 99999999L);

							LabelProxy lblAveragePower = proxyList.GetItem<LabelProxy>(i, "lblAveragePower");
							// The zero-member guard avoids a division by zero and shows "0". For
							// example, a total power of 900 with 3 members shows 300.
							lblAveragePower.Text = itemData.MemberCount > 0 ? Numbers.FormatAbbreviated(itemData.TotalPower / itemData.MemberCount, 99999999L) : "0";

							LabelProxy lblFortsCurrent = proxyList.GetItem<LabelProxy>(i, "lblFortsCurrent");
							lblFortsCurrent.Text = Numbers.FormatAbbreviated(itemData.FortsCurrent, 99999L);
						}
						else
						{
							swtLoading.CurrentIndex = 1;
						}
					}
				}
			);

			// The base version is empty, so this call adds nothing today.
			base.UpdateVisibleTableRows();
		}
	}
}
