/*
 * Generic base for ranking windows that binds a Model<T> to a virtual list box named
 * ListRankingsTable. SetTableColumns maps enum member names to column ids, so buttons named
 * "btnTH_"+name pick the sort column and "btnTD_"+name report cell clicks. Open subscribes to the
 * model, sets its focus, shows the sort highlight, and either scrolls to the top or reloads. Close
 * unsubscribes, clears the cache and resets focus and sort order. List scrolling and every model
 * event lead to UpdateVisibleTableRows, which subclasses override to fill rows. A subclass must
 * set m_DataModel and call SetTableColumns before the first Open.
 */
using Frontend.Data;
using Frontend.Data.Rankings;
using Frontend.Helper;
using Frontend.UI.Util;
using Frontend.UI.Windows.Main;
using SyraLin.Localization;
using SyraLin.Math;
using SyraLin.Util;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using System.Collections.Generic;
using System.Linq;
using System;


namespace Frontend.UI.Windows.Rankings
{
	public class RankingsWindowBase<T>: Window<MainUI>, IBtnBackBehaviour
	{
		/// <summary>
		/// Assigned by the subclass. Open and the click and lookup helpers dereference it, and
		/// m_LookupColumns, without null checks.
		/// </summary>
		protected Model<T> m_DataModel = null;
		/// <summary>
		/// Maps column name to column id. Ignored columns are absent, so their buttons resolve to
		/// -1.
		/// </summary>
		private Dictionary<string, int> m_LookupColumns;
		/// <summary>
		/// Screen bounds of this window, refreshed on SizeChanged. Click positions are turned into
		/// offsets from its centre.
		/// </summary>
		private BoundingRect m_Rect;

		//	btnBack callback
		protected Action m_btnBackCallback = null;

		// information about the rows currently displayed in the listbox
		protected int m_iVisibleRowsStartIndex = 0;
		/// <summary>
		/// Inclusive index range of the visible rows, as last reported by the list box.
		/// </summary>
		protected int m_iVisibleRowsEndIndex = 0;

		protected bool m_bInitialized = false;

		public RankingsWindowBase(MainUI _mainUI, string _sLayoutFile) :
				base(_mainUI, _sLayoutFile, EWindowLayer.Shop, "")
		{
			// SizeChanged is bound in the constructor so m_Rect tracks the window before
			// Initialize binds the other handlers.
			EventHandlers[EventType.SizeChanged]           = OnSizeChanged;
		}

		public virtual void Open(long _iFocusId, Action _btnBackCallback = null)
		{
			BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);

			//	set close callback
			m_btnBackCallback = _btnBackCallback;

			NuiManager.Instance.SendUpdate(
				(ProxyFactory _factory) =>
				{
					_factory.Create<SwitchProxy>(Name, "@swtBackButton").CurrentIndex = m_btnBackCallback != null ? 1 : 0;
				}
			);

			// (re-)listen for model events
			if (m_DataModel != null)
			{
				// Removing before attaching keeps a repeated Open from subscribing the handlers
				// twice.
				RemoveModelListeners();
				AttachModelListeners();
				m_DataModel.Active  = true;
				m_DataModel.FocusId = _iFocusId;
			}

			// adjust the table header highlighting to the current sorting order
			int iColumnId = m_DataModel.GetSortColumn();
			ShowSortColumn(iColumnId);

			// if no focus element (this is true for initial open and triggered search),
			// reload data for default sort. otherwise, the data is likely already
			// cached so a reload would be useless.
			if (_iFocusId <= 0)
			{
				if (m_iVisibleRowsStartIndex != 0)
				{
					ScrollToRowIndex(0);
				}
				else
				{
					m_DataModel.Reload();
				}
			}

			// show the red close button...
			Application.Instance.Messenger.ShowCloseButtonX(true);

			// ...and show the window
			Open(false);
		}

		public void Close()
		{
			// Listeners are removed before ClearCache and the focus and sort resets, so model
			// events raised during those calls no longer reach this window.
			BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);

			// stop listening for model events
			if (m_DataModel != null)
			{
				RemoveModelListeners();
				m_DataModel.Active = false;
				m_DataModel.ClearCache();
				// FocusId -1 and the default sort column give the next Open a fresh start.
				m_DataModel.FocusId = -1;
				m_DataModel.ResetSortColumn();
			}

			// disable close button
			Application.Instance.Messenger.ShowCloseButtonX(false);

			// close the window
			Close(false);
		}

		#region ExtendedBaseClass
		protected virtual void Initialize()
		{
			// window events
			EventHandlers[EventType.ControlClicked]        = OnControlClicked;
			// The list starts with zero items until the model reports data.
			EventHandlers[EventType.VisibleItemsChanged]   = OnVisibleItemsChanged;

			// set dummy item count
			SetListBoxItemCount(0);

			// finish
			m_bInitialized = true;
		}

		void IBtnBackBehaviour.OnBtnBackPressed()
		{
			// Without a callback the back key does nothing. With one, the window closes before the
			// callback runs.
			if (m_btnBackCallback != null)
			{
				Close();
				m_btnBackCallback();
			}
		}

		protected virtual void OnControlClicked(EventProperties _eventProperties)
		{
			string sButtonName = _eventProperties.SourceName;

			// Fixed buttons return at once. Any other name is tried first as a table header, then
			// as a table data cell.
			switch (sButtonName)
			{
				case "btnClose":
					Close();
					return;
				
				case "btnJumpToTop":
					ScrollToRowIndex(0);
					return;
				case "btnBack":
					Close();
					if (m_btnBackCallback != null)
					{
						m_btnBackCallback();	
					}
					return;
			}

			bool bHandled = false;

			// check if a table header was clicked to switch the sorting column
			if (!bHandled)
			{
				// A header click only changes the model's sort column. The highlight and rows
				// update when SortColumnChanged fires.
				int iColumnIndex = GetColumnIndexViaTableHeaderButton(sButtonName);
				if (iColumnIndex != -1)
				{
					m_DataModel.SetSortColumn(iColumnIndex);
					bHandled = true;
				}
			}

			// check if a table data cell was clicked
			if (!bHandled)
			{
				int iColumnIndex = GetColumnIndexViaTableDataButton(sButtonName);
				if (iColumnIndex != -1)
				{
					// A data button outside a list item (row index -1) is ignored.
					int iRowIndex = GetRowIndexFromEvent(_eventProperties);
					if (iRowIndex != -1)
					{
						ButtonEventData buttonEventData = (ButtonEventData) _eventProperties.Data;
						// Gives an offset from the window centre; for example, a click at X 700
						// with the centre at X 500 gives 200.
						float fScreenX = buttonEventData.X - m_Rect.Center.X;    // x_absolute_screen - x_screen_center
						float fScreenY = buttonEventData.Y - m_Rect.Center.Y;    // y_absolute_screen - y_screen_center

						OnTableDataCellClicked(iRowIndex, iColumnIndex, fScreenX, fScreenY);
					}
				}
			}
		}

		protected virtual void OnTableDataCellClicked(int _iRowId, int _iColumnId, float _fScreenX, float _fScreenY)
		{
		}

		private void OnVisibleItemsChanged(EventProperties _eventProperties)
		{
			ListBoxVisibleItemsEventData data = (ListBoxVisibleItemsEventData) _eventProperties.Data;
			m_iVisibleRowsStartIndex = data.StartIndex;
			// For StartIndex 10 and Count 5 the end is 14. A Count of 0 makes the end smaller than
			// the start, so no row is updated.
			m_iVisibleRowsEndIndex = data.StartIndex + data.Count - 1;

			UpdateVisibleTableRows();
		}

		private void OnDataChanged()
		{
			UpdateVisibleTableRows();
		}

		private void OnSortColumnChanged()
		{
			int iColumnId = m_DataModel.GetSortColumn();
			ShowSortColumn(iColumnId);
			UpdateVisibleTableRows();
		}

		private void OnFocusRowIndexChanged()
		{
			SetListBoxItemCount(m_DataModel.TotalRowCount);
			ScrollToRowIndex(m_DataModel.FocusRowIndex);
			UpdateVisibleTableRows();
		}

		private void ShowSortColumn(int _iColumnId)
		{
			// Ids without a lookup entry return null and leave the header highlight unchanged.
			string sButtonName = GetColumnHeaderButtonLayoutNameViaColumnIndex(_iColumnId);
			if (sButtonName != null)
			{
				NuiManager.Instance.SendUpdate(
					(ProxyFactory factory) =>
					{
						// disable highlighting for all columns
						factory.Create<SwitchProxy>(string.Format("{0}@swtTableHeaderSelected", Name)).CurrentIndex = 0;

						// enable highlighting for the selected column
						SwitchProxy swtHighlight = factory.Create<SwitchProxy>(string.Format("{0}@{1}.swtTableHeaderSelected", Name, sButtonName));
						swtHighlight.CurrentIndex = 1;
					}
				);
			}
		}

		protected virtual void UpdateVisibleTableRows()
		{
		}

		// To be called in derived classes:
		//     SetTableColumns(typeof(ESearchDataType), new int[]{(int) ESearchDataType.SomethingNotNecessaryToSort});
		protected void SetTableColumns(Type _e, int[] _aiIgnoredColumnId = null)
		{
			// Rebuilt on every call. EAllianceRankingType.TotalPower, for example, becomes key
			// "TotalPower" and matches "btnTH_TotalPower" and "btnTD_TotalPower".
			m_LookupColumns = new Dictionary<string, int>();
			var values = Enum.GetValues(_e);
			foreach (var value in values)
			{
				string sColumnName = value.ToString();
				// Unboxing to int works only for enums whose underlying type is int. Any other
				// underlying type throws InvalidCastException.
				int iColumnId = (int) value;

				if (_aiIgnoredColumnId == null || !_aiIgnoredColumnId.Contains(iColumnId))
				{
					m_LookupColumns[sColumnName] = iColumnId;
				}
			}
		}

		private int GetRowIndexFromEvent(EventProperties _eventProperties)
		{
			int iRowIndex = -1;

			// extract row index from the event sourcename. we expect and index string in following notation:
			//     ....Item13
			string[] asTokens = _eventProperties.SourcePath.Split('.');
			// The fourth dot-separated token of the source path must be "Item" plus a number. For
			// example, "A.B.C.Item13.btnTD_Rank" gives row 13.
			if (asTokens.Length > 3)
			{
				string sRowToken = asTokens[3];
				if (sRowToken.StartsWith("Item"))
				{
					string sItemIndex = sRowToken.Substring("Item".Length);
					// A failed parse still ends in -1 below, even though TryParse has set
					// iRowIndex to 0.
					if (int.TryParse(sItemIndex, out iRowIndex))
					{
						return iRowIndex;
					}
				}
			}

			// no row index found or item was not clickable!
			return -1;
		}

		private int GetColumnIndexViaTableDataButton(string _sTableDataButtonName)
		{
			const string C_TABLE_DATA_BUTTON_PREFIX = "btnTD_";

			int iColumnIndex = -1;
			if (_sTableDataButtonName.StartsWith(C_TABLE_DATA_BUTTON_PREFIX))
			{
				string sColumnName = _sTableDataButtonName.Substring(C_TABLE_DATA_BUTTON_PREFIX.Length);
				// A name missing from the lookup returns -1, not the 0 that TryGetValue leaves
				// behind.
				if (m_LookupColumns.TryGetValue(sColumnName, out iColumnIndex))
				{
					return iColumnIndex;
				}
			}

			return -1;
		}

		private int GetColumnIndexViaTableHeaderButton(string _sTableHeaderButtonName)
		{
			const string C_TABLE_HEADER_BUTTON_PREFIX = "btnTH_";

			int iColumnIndex = -1;
			if (_sTableHeaderButtonName.StartsWith(C_TABLE_HEADER_BUTTON_PREFIX))
			{
				string sColumnName = _sTableHeaderButtonName.Substring(C_TABLE_HEADER_BUTTON_PREFIX.Length);
				if (m_LookupColumns.TryGetValue(sColumnName, out iColumnIndex))
				{
					return iColumnIndex;
				}
			}

			return -1;
		}

		private string GetColumnHeaderButtonLayoutNameViaColumnIndex(int _iColumnIndex)
		{
			string sTableHeaderButtonName = null;
			// The loop does not stop early, so when several names share an id the last one wins.
			foreach (var pair in m_LookupColumns)
			{
				if (pair.Value == _iColumnIndex)
				{
					sTableHeaderButtonName = "btnTH_" + pair.Key;
				}
			}

			return sTableHeaderButtonName;
		}

		protected void ScrollToRowIndex(int _iRowIndex)
		{
			NuiManager.Instance.SendUpdate(
				(ProxyFactory factory) =>
				{
					VirtualListBoxProxy proxyListBox = factory.Create<VirtualListBoxProxy>(Name + "@ListRankingsTable");
					// The scroll is queued as a UI update rather than applied at once.
					proxyListBox.ScrollToItem(_iRowIndex);
				}
			);
		}

		protected void SetListBoxItemCount(int _iItemCount)
		{
			NuiManager.Instance.SendUpdate(
				(ProxyFactory factory) =>
				{
					VirtualListBoxProxy proxyListBox = factory.Create<VirtualListBoxProxy>(Name + "@ListRankingsTable");
					proxyListBox.ItemCount = _iItemCount;
				}
			);
		}

		private void OnSizeChanged(EventProperties _eventProperties)
		{
			// SizeChanged events from child controls are ignored; only this window's own size is
			// used.
			if (_eventProperties.SourceName == Name)
			{
				WindowSizeEventData eventData = (WindowSizeEventData) _eventProperties.Data;
				// Turns the window's local bounds into screen space with the node-to-screen
				// matrix.
				m_Rect = Matrix3x2.TransformRect(eventData.NodeToScreenMatrix, eventData.BoundingRectLocal);
			}
		}

		private void AttachModelListeners()
		{
			// All three model events end in UpdateVisibleTableRows, directly or after a sort or
			// scroll update.
			m_DataModel.DataChanged	        += OnDataChanged;
			m_DataModel.SortColumnChanged   += OnSortColumnChanged;
			m_DataModel.FocusRowIndexChanged   += OnFocusRowIndexChanged;
		}

		private void RemoveModelListeners()
		{
			m_DataModel.DataChanged	        -= OnDataChanged;
			m_DataModel.SortColumnChanged   -= OnSortColumnChanged;
			m_DataModel.FocusRowIndexChanged   -= OnFocusRowIndexChanged;
		}
		#endregion
	}
}
