/*
 * Pages a server-side ranking list into a client cache of 20-row blocks keyed by block index,
 * holding at most 10 blocks and evicting the one accessed longest ago. GetRowData serves cached
 * rows or starts a fetch through the virtual RequestData. AllianceModel and PlayerModel override
 * it to call the game-state channel; their callbacks set TotalRowCount, write rows through
 * SetRowData and then call OnDataFetched, or OnBlockDataRequestFailed on an error code, which
 * clears the block's pending mark. A positive FocusId sends a separate one-row request whose
 * answer only sets FocusRowIndex. Nothing is requested while Active is false, and changing the
 * sort column empties the cache and, when active, fetches block 0 again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Frontend.Data.Rankings
{
    /*
     * This class provides an interface to retrieve data from a paged leaderboard.
     * 
     * A leaderboard is comprised of a list of ranking entries with a data structure defined by the generic type T. To avoid the need to
     * buffer the entire list of data in the client we implement a simple caching system that downloads pages of a fixed size (_iBlockSize).
     * 
     * Calls to GetRowData observe the following rules:
     * 
     *  - If the page for the requested row has been cached: return the cached data
     *  - If the page for the requested row has not been cached: request the page data from the server and return nothing
     *  
     * The DataChanged event will be called when the requested data becomes available.
     */
    public class Model<T>
    {
        /// <summary>
        /// Raised from OnDataFetched once a fetched page is in the cache, and only while Active is
        /// true.
        /// </summary>
        public event Action DataChanged;
        /// <summary>
        /// Raised by SetSortColumn only when the column really changes and the model is Active.
        /// </summary>
        public event Action SortColumnChanged;
        /// <summary>
        /// Raised only when FocusRowIndex changes to a non-negative value; resets to -1 stay
        /// silent.
        /// </summary>
        public event Action FocusRowIndexChanged;

        /// <summary>
        /// Rows per cached block and rows per page request; row r lives in block r / 20 at slot r %
        /// 20, e.g. row 47 is block 2, slot 7.
        /// </summary>
        protected const int _iBlockSize = 20;
        /// <summary>
        /// Upper bound on cached blocks; SetRowData evicts until the count is back at or below
        /// this.
        /// </summary>
        private const int _iMaxCacheSize = 10;

        // The reported number of rows in the leaderboard.
        public int TotalRowCount
        {
            get { return m_iTotalRowCount; }
            set {
                if (m_iTotalRowCount != value)
                {
                    // When the count grows from a value that is not a multiple of the block size,
                    // the last block was only partly filled and now has more rows, so it is
                    // dropped to be fetched again. Example: going from 45 to 50 rows gives 45 % 20
                    // = 5, so block 45 / 20 = 2 (rows 40..59) is removed. Growing from 40 or from
                    // 0 drops nothing.
                    if( m_iTotalRowCount > 0 && value > m_iTotalRowCount && (m_iTotalRowCount % _iBlockSize) != 0)
                    {
                        int lastBlockId = m_iTotalRowCount / _iBlockSize;
                        m_Cache.Remove( lastBlockId ); // Drop our cache of the last block, we know it must have grown since we know there are now more rows.
                    }

                    m_iTotalRowCount = value;
                }
            }
        }

        public bool Active { get; set; }

        // When positive, the model requests the row index of the given entry (usually the currently logged-in player or alliance)
        // and reports it via FocusRowIndex.
        public long FocusId 
        {
            get { return m_iFocusId; }
            set {
                if( m_iFocusId != value )
                {
                    m_iFocusId = value;
                    // A non-positive value only records that no row is focused; a positive id
                    // first resets the old row index so no stale index remains, then asks the
                    // server for the entry's position.
                    if( m_iFocusId > 0 )
                    {
                        FocusRowIndex = -1;
                        RequestFocusedData();
                    }
                }
            }
        }

        public int FocusRowIndex
        {
            get { return m_iFocusRowIndex; }
            protected set
            {
                if( m_iFocusRowIndex != value )
                {
                    m_iFocusRowIndex = value;
                    if( m_iFocusRowIndex >= 0 && FocusRowIndexChanged != null)
                    {
                        FocusRowIndexChanged();
                    }
                }
            }
        }

        public int NumCacheBlocks
        {
            get { return m_Cache.Count; }
        }

        public int DefaultSortColumn { get; set; }

        public T GetRowData(int _iRowIndex)
        {
            // Stays default(T) both for an uncached block and for a slot in a cached block that
            // was never written.
            T data = default(T);
            int iBlockIndex = _iRowIndex / _iBlockSize;

            Block block;
            if (m_Cache.TryGetValue(iBlockIndex, out block))
            {
                int iBlockLocalRowId = _iRowIndex % _iBlockSize;

                // Refreshing the access time on each read is what makes the eviction in SetRowData
                // drop the blocks read least recently.
                block.TimeLastAccessed = DateTime.UtcNow;
                data = block.GetRowData(iBlockLocalRowId);
            }
            else
            {
                // The pending list stops repeated calls for rows of the same uncached block from
                // sending duplicate requests; the mark is removed by OnDataFetched or
                // OnBlockDataRequestFailed.
                if (!m_BlocksPendingFetch.Contains(iBlockIndex))
                {
                    RequestBlockData(iBlockIndex);
                }
            }

            return data;
        }

        public void SetRowData(int _iRowIndex, T _data)
        {
            int iBlockIndex = _iRowIndex / _iBlockSize;
            Block block;

            if (!m_Cache.TryGetValue(iBlockIndex, out block))
            {
                block = new Block();
                m_Cache[iBlockIndex] = block;

                // Eviction runs only when a new block is added: all blocks are ordered by last
                // access and the earliest is removed until at most 10 remain.
                while (m_Cache.Count > _iMaxCacheSize)
                {
                    var llruEntry = m_Cache.OrderBy((q) => { return q.Value.TimeLastAccessed; }).First();
                    m_Cache.Remove(llruEntry.Key);
                }
            }

            int iBlockLocalRowId = _iRowIndex % _iBlockSize;
            block.SetRowData(_data, iBlockLocalRowId);

            block.TimeLastAccessed = DateTime.UtcNow;
        }

        public void Reload()
        {
            // Re-requests the focus position when a focus id is set, otherwise the first page;
            // cached blocks are kept, and as on every request path nothing is sent while inactive.
            if (m_iFocusId > 0)
            {
                RequestFocusedData();
            }
            else
            {
                RequestBlockData(0);
            }
        }

        public void ClearCache()
        {
            // Clearing the pending list as well means the next GetRowData for any block sends a
            // fresh request. FocusRowIndex = -1 raises no event, and FocusId goes through its
            // setter, which sends nothing for -1.
            m_Cache.Clear();
            m_BlocksPendingFetch.Clear();
            FocusRowIndex = -1;
            TotalRowCount = 0;
            FocusId = -1L;
        }

        public void SetSortColumn(int _iColumnId)
        {
            if (m_iSortColumn != _iColumnId)
            {
                m_iSortColumn = _iColumnId;
                // ClearCache also resets TotalRowCount, FocusRowIndex and FocusId, so rows cached
                // under the old ordering are not served.
                ClearCache();
                if (Active)
                {
                    if (m_iFocusId > 0)
                    {
                        RequestFocusedData();
                    }
                    else
                    {
                        RequestBlockData(0);
                    }

                    if (SortColumnChanged != null)
                    {
                        SortColumnChanged();
                    }
                }
            }
        }

        public int GetSortColumn()
        {
            return m_iSortColumn;
        }

        public void ResetSortColumn()
        {
            SetSortColumn(DefaultSortColumn);
        }

        private void RequestBlockData(int _iBlockIndex)
        {
            if (Active)
            {
                m_BlocksPendingFetch.Add(_iBlockIndex);
                // Block index to first row: block 3 asks from row 60. A focus id of 0 marks this
                // as a page request, which the overrides size at 20 rows.
                RequestData((_iBlockIndex * _iBlockSize), 0);
            }
        }

        protected void OnBlockDataRequestFailed(int _iBlockIndex)
        {
            // Lets the next GetRowData for this block request it again.
            m_BlocksPendingFetch.Remove(_iBlockIndex);
        }

        private void RequestFocusedData()
        {
            if( Active )
            {
                // First index 0 with a positive focus id makes the overrides ask for a single row
                // and report its index as FocusRowIndex rather than cache it.
                RequestData(0, m_iFocusId);
            }
        }

        //NOTE: implementations are responsible for calling OnDataFetched after loading block data
        protected virtual void RequestData(int _iFirstIndex, long _iFocusId)
        {
        }

        protected void OnDataFetched(int _iBlockIndex)
        {
            if( Active == false )
            {
                return;
            }

            m_BlocksPendingFetch.Remove(_iBlockIndex);
            if (DataChanged != null)
            {
                DataChanged();
            }
        }

        /// <summary>
        /// One page of rows: a fixed 20-slot array plus the time it was last read or written, which
        /// drives eviction.
        /// </summary>
        private class Block
        {
            public T[] Data;
            public DateTime TimeLastAccessed;

            public Block()
            {
                Data = new T[_iBlockSize];
                TimeLastAccessed = DateTime.UtcNow;
            }

            public T GetRowData(int _iBlockLocalRowId)
            {
                return Data[_iBlockLocalRowId];
            }

            public void SetRowData(T _data, int _iBlockLocalRowId)
            {
                Data[_iBlockLocalRowId] = _data;
            }
        }
        /// <summary>
        /// Block index to cached block; only SetRowData adds entries.
        /// </summary>
        private Dictionary<int, Block> m_Cache = new Dictionary<int, Block>();
        /// <summary>
        /// Block indices with a request outstanding, added only while Active.
        /// </summary>
        private List<int> m_BlocksPendingFetch = new List<int>();
        private int m_iTotalRowCount;
        protected int m_iSortColumn;
        private long m_iFocusId = -1; //indicates that the "Focus" row is not actively being focused
        private int m_iFocusRowIndex = -1; //indication of the row to focus
    }

    /// <summary>
    /// Fetches alliance rankings through the game-state channel; in the callback TotalRowCount is
    /// set first, then rows are written, then OnDataFetched is called.
    /// </summary>
    public class AllianceModel : Model<GameStateServer.AllianceRankingResultEntry>
    {
        protected override void RequestData(int _iFirstIndex, long _iFocusId)
        {
            DataManager.GameStateCommand(delegate(AsyncCallback a)
            {
                DataManager.GameStateChannel.BeginGetAllianceRankings(
                    m_iSortColumn,
                    _iFocusId,
                    _iFirstIndex,
                    _iFocusId > 0 ? 1 : _iBlockSize,
                    a,
                    null);
            },
            delegate(IAsyncResult a)
            {
                GameStateServer.AllianceRankingResult result = DataManager.GameStateChannel.EndGetAllianceRankings(a);

                SimulationShared.ESimulationErrorCode eErrorCode = (SimulationShared.ESimulationErrorCode)result.CommandResult;
                if (eErrorCode == SimulationShared.ESimulationErrorCode.Success)
                {
                    // Set before writing rows so the setter can drop a stale partial last block
                    // first; in the other order the fresh rows would be written into that block
                    // and then removed with it.
                    TotalRowCount = result.TotalCount;

                    int iFirstIndex = result.FirstIndex;

                    // For a focus request the returned FirstIndex is the focused entry's row and
                    // becomes FocusRowIndex; nothing is cached and no DataChanged is raised.
                    if (_iFocusId > 0)
                    {
                        FocusRowIndex = iFirstIndex;
                    }
                    else
                    {
                        if (TotalRowCount > 0)
                        { // Update our cache with the new data!
                            // Rows are placed from the server's FirstIndex, not the requested one:
                            // 20 rankings starting at 40 fill rows 40..59, all of block 2.
                            int iLastIndex = iFirstIndex + result.Rankings.Length - 1;

                            for( int i = iFirstIndex, j = 0; i <= iLastIndex; ++i, ++j )
                            {
                                SetRowData(i, result.Rankings[j]);
                            }
                        }
                        else
                        {
                            // An empty leaderboard still gets block 0 cached with null slots, so
                            // GetRowData(0) finds it and does not request it again.
                            SetRowData(0, null);
                        }

                        // The block reported as done comes from the returned first index; 45 would
                        // give block 2.
                        int iBlockIndex = iFirstIndex / _iBlockSize;
                        OnDataFetched(iBlockIndex);
                    }
                }
                else
                {
                    // A failed focus request leaves nothing to undo; a failed page request clears
                    // the pending mark of the block that was asked for, so it can be retried.
                    if (_iFocusId <= 0)
                    {
                        int iBlockIndex = _iFirstIndex / _iBlockSize;
                        OnBlockDataRequestFailed(iBlockIndex);
                    }
                }
            });
        }
    }

    /// <summary>
    /// Same flow as AllianceModel, against the player ranking call and its entry type.
    /// </summary>
    public class PlayerModel : Model<GameStateServer.PlayerRankingResultEntry>
    {
        protected override void RequestData(int _iFirstIndex, long _iFocusId)
        {
            DataManager.GameStateCommand(delegate(AsyncCallback a)
            {
                DataManager.GameStateChannel.BeginGetPlayerRankings(
                    m_iSortColumn,
                    _iFocusId,
                    _iFirstIndex,
                    _iFocusId > 0 ? 1 : _iBlockSize,
                    a,
                    null);
            },
            delegate(IAsyncResult a)
            {
                GameStateServer.PlayerRankingResult result = DataManager.GameStateChannel.EndGetPlayerRankings(a);

                SimulationShared.ESimulationErrorCode eErrorCode = (SimulationShared.ESimulationErrorCode)result.CommandResult;
                if (eErrorCode == SimulationShared.ESimulationErrorCode.Success)
                {
                    TotalRowCount = result.TotalCount;

                    int iFirstIndex = result.FirstIndex;
                    if (_iFocusId > 0)
                    {
                        FocusRowIndex = iFirstIndex;
                    }
                    else
                    {
                        if (TotalRowCount > 0)
                        { // Update our cache with the new data!
                            int iLastIndex = iFirstIndex + result.Rankings.Length - 1;

                            for( int i = iFirstIndex, j = 0; i <= iLastIndex; ++i, ++j )
                            {
                                SetRowData(i, result.Rankings[j]);
                            }
                        }
                        else
                        {
                            SetRowData(0, null);
                        }

                        int iBlockIndex = iFirstIndex / _iBlockSize;
                        OnDataFetched(iBlockIndex);
                    }
                }
                else
                {
                    if (_iFocusId <= 0)
                    {
                        int iBlockIndex = _iFirstIndex / _iBlockSize;
                        OnBlockDataRequestFailed(iBlockIndex);
                    }
                }
            });
        }
    }
}
