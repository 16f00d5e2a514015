/*
 * Keeps the frontend's view of two kinds of game data current: the player's item counts, and the
 * region actions visible on the world map. PlayerInventory caches item id to amount and rebuilds
 * that cache by comparing it with either the running combat simulation or the player's own items;
 * each refresh is triggered by player, item or combat-controller events and ends with at most one
 * InventoryChanged. RegionActionMap splits the map into 16 by 16 tile sectors, queues subscribe
 * and unsubscribe requests for them and sends those requests in batches on Tick. It decodes sector
 * packets into RegionActionMapSector instances, which add and remove reference-counted
 * RegionAction entries.
 */
namespace Frontend.Data
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Frontend;
    using GameStaticData;
    
    /// <summary>
    /// Cached inventory keyed by static item id, holding the current amount per id.
    /// </summary>
    public class PlayerInventory
    {
        public event System.Action InventoryChanged;
        
        private System.Action<int> ItemAdded;
        private System.Action<int> ItemRemoved;
        private System.Action<int> ItemAmountChanged;
        /// <summary>
        /// Item id to amount; an id is present only while its amount is nonzero in the source the
        /// last refresh read.
        /// </summary>
        private System.Collections.Generic.Dictionary<int, int> m_LookupItems;
        private GameState.IPlayer m_OwnPlayer;
        private Frontend.Data.CombatController m_CombatController;
        
        public PlayerInventory()
        {
            m_LookupItems = new System.Collections.Generic.Dictionary<int, int>();
        }
        
        /// <summary>
        /// Returns 0 for an id that isn't cached, because TryGetValue leaves the out value at its
        /// default.
        /// </summary>
        public int GetAmountItemsById(int _iMDId)
        {
            int iAmount;
            m_LookupItems.TryGetValue(_iMDId, out iAmount);
            return iAmount;
        }
        
        /// <summary>
        /// Looks up each cached id in the static item data, drops ids that have no entry there, and
        /// orders the rest by their UIOrder value.
        /// </summary>
        public System.Collections.Generic.List<int> GetAllItemsSorted()
        {
            MDCollection <MDItem>mCol = GameStaticData.MDMain.Instance.Items;
            return m_LookupItems.Keys.Select(q => new { Item = mCol.GetById(q) }).Where(r => r.Item != null).OrderBy(r => r.Item.UIOrder).Select(r => r.Item.Id).ToList();
        }
        
        /// <summary>
        /// Returns the live dictionary itself, so callers see later refreshes and any change they
        /// make alters the cache.
        /// </summary>
        public System.Collections.Generic.Dictionary<int, int> GetAllItems()
        {
            return m_LookupItems;
        }
        
        public int GetAmountUniqueItems()
        {
            return m_LookupItems.Count;
        }
        
        public int GetTotalAmountItems()
        {
            int iTotalAmount = 0;
            foreach (System.Collections.Generic.KeyValuePair <int, int>kvp in m_LookupItems)
            {
                iTotalAmount += kvp.Value;
            }
            return iTotalAmount;
        }
        
        public bool HasItem(int _iMDId)
        {
            return m_LookupItems.ContainsKey(_iMDId);
        }
        
        /// <summary>
        /// Subscribes only when the current player differs from the stored one, so repeated calls
        /// with the same player don't add a second handler; each call still refreshes.
        /// </summary>
        public void Init()
        {
            if (m_OwnPlayer != Frontend.Data.DataManager.OwnPlayer)
            {
                m_OwnPlayer = Frontend.Data.DataManager.OwnPlayer;
                m_OwnPlayer.OnChange += OnPlayerChange;
            }
            UpdateInventory();
        }
        
        public void OnItemUsed()
        {
            UpdateInventory();
        }
        
        /// <summary>
        /// Rebuilds the cache from the combat simulation when a controller is set, otherwise from
        /// the player's items. Removals and amount changes are gathered in lists and applied only
        /// after the loops over m_LookupItems, because changing a Dictionary while enumerating it
        /// throws InvalidOperationException.
        /// </summary>
        private void UpdateInventory()
        {
            bool bChanged = false;
            System.Collections.Generic.List<int> oldItemList = new System.Collections.Generic.List<int>();
            System.Collections.Generic.List <System.Tuple<int, int>>itemAmountChanged = new System.Collections.Generic.List <System.Tuple<int, int>>();
            // While a controller is set, the player's own items are ignored; if that controller is
            // Idle or Ending, or has no simulation setup items, the cache is left as it was.
            if (m_CombatController != null)
            {
                if ((m_CombatController.State != Frontend.Data.CombatController.EControllerState.Ending) && (m_CombatController.State != Frontend.Data.CombatController.EControllerState.Idle) && (m_CombatController.Simulation != null) && (m_CombatController.Simulation.Setup.Items != null))
                {
                    // Checks each cached id against the combat setup: an id missing from the setup
                    // is dropped, and otherwise the remaining amount is the setup amount minus the
                    // uses recorded so far.
                    foreach (System.Collections.Generic.KeyValuePair <int, int>kvp in m_LookupItems)
                    {
                        short iAmount;
                        int iItemId = kvp.Key;
                        if (!m_CombatController.Simulation.Setup.Items.TryGetValue((short)iItemId, out iAmount))
                        {
                            oldItemList.Add(iItemId);
                            continue;
                        }
                        byte iUsedAmount;
                        if (m_CombatController.Simulation.ItemUseAmount.TryGetValue((short)iItemId, out iUsedAmount))
                        {
                            iAmount -= iUsedAmount;
                        }
                        // Example: a setup amount of 5 and 2 uses give 3, so a cached 5 becomes 3.
                        // With 5 uses the result is 0 and the id is removed instead.
                        if (iAmount != kvp.Value)
                        {
                            if (iAmount == 0)
                            {
                                oldItemList.Add(iItemId);
                            }
                            else
                            {
                                itemAmountChanged.Add(new System.Tuple<int, int>(iItemId, iAmount));
                            }
                        }
                    }
                    // Adds setup items not yet cached that still have uses left. When an item has
                    // no use record, iUsed stays 0 and the full setup amount is cached.
                    foreach (System.Collections.Generic.KeyValuePair <short, short>kvp in m_CombatController.Simulation.Setup.Items)
                    {
                        int iItemId = kvp.Key;
                        byte iUsed;
                        if (!m_CombatController.Simulation.ItemUseAmount.TryGetValue((short)iItemId, out iUsed) || (iUsed < kvp.Value))
                        {
                            if (!m_LookupItems.ContainsKey(iItemId))
                            {
                                bChanged = true;
                                m_LookupItems[iItemId] = kvp.Value - iUsed;
                                if (ItemAdded != null)
                                {
                                    ItemAdded(iItemId);
                                }
                            }
                        }
                    }
                }
            }
            else if (m_OwnPlayer != null)
            {
                // Out of combat, an id is dropped once the player no longer owns an item with that
                // id, and its amount is updated when the player's amount differs.
                foreach (System.Collections.Generic.KeyValuePair <int, int>kvp in m_LookupItems)
                {
                    int iItemId = kvp.Key;
                    GameState.IItem item = m_OwnPlayer.AllItems.FirstOrDefault(q => q.MDItemId == iItemId);
                    if (item == null)
                    {
                        oldItemList.Add(iItemId);
                    }
                    else
                    {
                        if (item.Amount != m_LookupItems[iItemId])
                        {
                            itemAmountChanged.Add(new System.Tuple<int, int>(iItemId, item.Amount));
                        }
                    }
                }
                // Items that are new to the cache also get an OnItemChange handler, so a later
                // change to their amount triggers a refresh.
                foreach (GameState.IItem playerItem in m_OwnPlayer.AllItems)
                {
                    if (!m_LookupItems.ContainsKey(playerItem.MDItemId))
                    {
                        bChanged = true;
                        m_LookupItems[playerItem.MDItemId] = playerItem.Amount;
                        playerItem.OnChange += OnItemChange;
                        if (ItemAdded != null)
                        {
                            ItemAdded(playerItem.MDItemId);
                        }
                    }
                }
            }
            // Removals are applied before amount updates. An id only goes into one of the two
            // lists, so the order doesn't change the result.
            foreach (int iItemId in oldItemList)
            {
                bChanged = true;
                m_LookupItems.Remove(iItemId);
                if (ItemRemoved != null)
                {
                    ItemRemoved(iItemId);
                }
            }
            foreach (System.Tuple <int, int>kvp in itemAmountChanged)
            {
                int iItemId = kvp.Item1;
                m_LookupItems[iItemId] = kvp.Item2;
                bChanged = true;
                if (ItemAmountChanged != null)
                {
                    ItemAmountChanged(iItemId);
                }
            }
            // Fires once per refresh, however many items changed, and only if at least one add,
            // removal or amount change happened.
            if (bChanged && (InventoryChanged != null))
            {
                InventoryChanged();
            }
        }
        
        /// <summary>
        /// Moves the subscription to the new player when DataManager's player has been replaced, so
        /// events from the old player stop reaching this cache.
        /// </summary>
        private void OnPlayerChange(SyraLin.Network.ChangeReason reason)
        {
            if ((m_OwnPlayer != null) && (DataManager.OwnPlayer != null) && (m_OwnPlayer != DataManager.OwnPlayer))
            {
                m_OwnPlayer.OnChange -= OnPlayerChange;
                m_OwnPlayer = DataManager.OwnPlayer;
                m_OwnPlayer.OnChange += OnPlayerChange;
            }
            UpdateInventory();
        }
        
        private void OnItemChange(SyraLin.Network.ChangeReason _reason)
        {
            UpdateInventory();
        }
        
        private void OnCombatControllerStateChanged(CombatController.EControllerState _eOldState, CombatController.EControllerState _eNewState)
        {
            UpdateInventory();
        }
        
        /// <summary>
        /// Moves the state-change subscription from the old controller to the new one and then
        /// refreshes right away. Setting null switches the source back to the player's own items.
        /// </summary>
        public Frontend.Data.CombatController CombatController
        {
            set
            {
                if (m_CombatController != null)
                {
                    m_CombatController.ControllerStateChanged -= OnCombatControllerStateChanged;
                }
                m_CombatController = value;
                if (m_CombatController != null)
                {
                    m_CombatController.ControllerStateChanged += OnCombatControllerStateChanged;
                }
                UpdateInventory();
            }
        }

        /// <summary>
        /// No static state: nothing to clear on a version change.
        /// </summary>
        internal static void VersionChangeReset()
        {
        }
    }
    
    /// <summary>
    /// One action between a source and a target tile. It is shared by every sector that lists its
    /// id, and the reference count starts at 1 for the sector that created it.
    /// </summary>
    public class RegionAction
    {
        private int m_Id;
        private long m_StartStep;
        private RegionActiontype m_ActionType;
        private int m_SourceX;
        private int m_SourceY;
        private int m_TargetX;
        private int m_TargetY;
        private long m_SourcePlayerId;
        private long m_SourceAllianceId;
        private int m_RefCounter = 1;
        
        public int Id
        {
            get
            {
                return m_Id;
            }
        }
        
        public long StartStep
        {
            get
            {
                return m_StartStep;
            }
        }
        
        public RegionActiontype ActionType
        {
            get
            {
                return m_ActionType;
            }
        }
        
        public int SourceX
        {
            get
            {
                return m_SourceX;
            }
        }
        
        public int SourceY
        {
            get
            {
                return m_SourceY;
            }
        }
        
        public int TargetX
        {
            get
            {
                return m_TargetX;
            }
        }
        
        public int TargetY
        {
            get
            {
                return m_TargetY;
            }
        }
        
        public long SourcePlayerId
        {
            get
            {
                return m_SourcePlayerId;
            }
        }
        
        public long SourceAllianceId
        {
            get
            {
                return m_SourceAllianceId;
            }
        }
        
        public RegionAction(int id, long startStep, RegionActiontype actionType, int sourceX, int sourceY, int targetX, int targetY, long playerId, long allianceId)
        {
            m_Id = id;
            m_StartStep = startStep;
            m_ActionType = actionType;
            m_SourceX = sourceX;
            m_SourceY = sourceY;
            m_TargetX = targetX;
            m_TargetY = targetY;
            m_SourcePlayerId = playerId;
            m_SourceAllianceId = allianceId;
        }
        
        /// <summary>
        /// Each call must be matched by a ReleaseRef; RegionActionMap drops the action when the
        /// count returns to 0.
        /// </summary>
        public int AddRef()
        {
            return ++m_RefCounter;
        }
        
        public int ReleaseRef()
        {
            return --m_RefCounter;
        }
    }
    
    /// <summary>
    /// Sector-based tracker of region actions. Sectors are subscribed through AddSector and
    /// RemoveSector, the queued requests go out on Tick, and the server data that comes back is fed
    /// to Update.
    /// </summary>
    public class RegionActionMap
    {
        public delegate void Action(RegionAction action);
        
        public event RegionActionMap.Action OnNewAction;
        
        public event RegionActionMap.Action OnRemoveAction;
        
        private RegionActionMapSector[,] m_Sectors;
        private int m_Width;
        private int m_Height;
        private System.Collections.Generic.Dictionary<int, RegionAction> m_Actions = new System.Collections.Generic.Dictionary<int, RegionAction>();
        /// <summary>
        /// Queued sector requests. The top bit set means subscribe and clear means unsubscribe, y
        /// sits in bits 16 and up, and x in the low bits. Example: x=3, y=2 gives 0x80020003 to
        /// subscribe and 0x00020003 to unsubscribe.
        /// </summary>
        private System.Collections.Generic.List<uint> m_ChangeCache = new System.Collections.Generic.List<uint>();
        
        public RegionActionMap()
        {
        }
        
        /// <summary>
        /// Builds the sector grid only once until Reset clears it. Example: a 1000 by 600 map gives
        /// ceil(62.5)=63 by ceil(37.5)=38 sectors.
        /// </summary>
        public void Init()
        {
            if (m_Sectors == null)
            {
                m_Width = Frontend.Data.DataManager.StaticWorldMap.Width;
                m_Height = Frontend.Data.DataManager.StaticWorldMap.Height;
                int iSectionCountX = (int)System.Math.Ceiling((float)m_Width / 16f);
                int iSectionCountY = (int)System.Math.Ceiling((float)m_Height / 16f);
                m_Sectors = new RegionActionMapSector[iSectionCountX, iSectionCountY];
            }
        }
        
        /// <summary>
        /// Copies the queue and clears it before the async call, so requests added meanwhile go
        /// into the next batch.
        /// </summary>
        public void Tick()
        {
            if (m_ChangeCache.Count > 0)
            {
                uint[] aChanges = m_ChangeCache.ToArray();
                m_ChangeCache.Clear();
                DataManager.GameStateChannel.BeginBatchRegionActionMapTracker(aChanges, state =>
                {
                    DataManager.GameStateChannel.EndBatchRegionActionMapTracker(state);
                }
                , null);
            }
        }
        
        /// <summary>
        /// Drops the grid and all actions without raising OnRemoveAction. Init must be called again
        /// before sectors can be used.
        /// </summary>
        public void Reset()
        {
            m_Sectors = null;
            m_ChangeCache.Clear();
            m_Actions.Clear();
        }
        
        /// <summary>
        /// Reads framed chunks. Each starts with a big-endian 16-bit length; if its top bit is set,
        /// the chunk is LZ4 compressed and a second 16-bit value gives its inflated size. Example:
        /// bytes 0x80 0x10 mean 16 compressed bytes. A truncated header or body stops parsing and
        /// keeps the chunks already applied.
        /// </summary>
        public void Update(byte[] data)
        {
            int iOffset = 0;
            while (iOffset < data.Length)
            {
                if (data.Length - iOffset < 2)
                {
                    break;
                }
                int iLength = ((data[iOffset + 1]) | ((data[iOffset] << 8)));
                iOffset += 2;
                if ((iLength & 0x8000) != 0)
                {
                    iLength &= 32767;
                    if (data.Length - iOffset < 2)
                    {
                        break;
                    }
                    int iInflatedLength = ((data[iOffset + 1]) | ((data[iOffset] << 8)));
                    iOffset += 2;
                    if (iLength > data.Length - iOffset)
                    {
                        break;
                    }
                    byte[] aInflatedData = LZ4n.LZ4Codec.Decode32(data, iOffset, iLength, iInflatedLength);
                    ParseSectorData(aInflatedData, 0, aInflatedData.Length);
                }
                else
                {
                    if (iLength > data.Length - iOffset)
                    {
                        break;
                    }
                    ParseSectorData(data, iOffset, iLength);
                }
                iOffset += iLength;
            }
        }
        
        /// <summary>
        /// The chunk starts with the sector x and y as 8 bits each, then a bit that picks a full
        /// snapshot or a delta. Data for a sector that isn't subscribed or is out of range is
        /// ignored.
        /// </summary>
        private void ParseSectorData(byte[] data, int offset, int size)
        {
            bool bFullBlock = false;
            int iBlockX = -1;
            int iBlockY = -1;
            System.IO.MemoryStream stream = new System.IO.MemoryStream(data, offset, size);
            Magma.Math.Base.BitReader reader = new Magma.Math.Base.BitReader(stream);
            iBlockX = reader.ReadLSB(8);
            iBlockY = reader.ReadLSB(8);
            if (m_Sectors == null)
            {
                return;
            }
            if ((iBlockX < 0) || (iBlockX >= m_Sectors.GetLength(0)) || (iBlockY < 0) || (iBlockY >= m_Sectors.GetLength(1)))
            {
                return;
            }
            if (m_Sectors[iBlockX, iBlockY] == null)
            {
                return;
            }
            bFullBlock = reader.ReadBit();
            if (bFullBlock)
            {
                m_Sectors[iBlockX, iBlockY].DecodeFullBlock(this, reader);
            }
            else
            {
                m_Sectors[iBlockX, iBlockY].DecodeDeltaBlock(this, reader);
            }
        }
        
        /// <summary>
        /// Reference-counts subscriptions per sector. A new sector starts at 1 and queues a
        /// subscribe request; an existing one only queues one again when its count goes from 0 to
        /// 1.
        /// </summary>
        public void AddSector(int x, int y)
        {
            if (m_Sectors == null)
            {
                return;
            }
            if ((x < 0) || (x >= m_Sectors.GetLength(0)) || (y < 0) || (y >= m_Sectors.GetLength(1)))
            {
                return;
            }
            if (m_Sectors[x, y] == null)
            {
                m_Sectors[x, y] = new RegionActionMapSector();
                m_ChangeCache.Add((uint)(int.MinValue | (y << 16) | x));
            }
            else
            {
                m_Sectors[x, y].Counter++;
                if (m_Sectors[x, y].Counter == 1)
                {
                    m_ChangeCache.Add((uint)(int.MinValue | (y << 16) | x));
                }
            }
        }
        
        /// <summary>
        /// When the count reaches 0, it queues an unsubscribe, releases every action the sector
        /// held and frees the slot.
        /// </summary>
        public void RemoveSector(int x, int y)
        {
            if (m_Sectors == null)
            {
                return;
            }
            if ((x < 0) || (x >= m_Sectors.GetLength(0)) || (y < 0) || (y >= m_Sectors.GetLength(1)))
            {
                return;
            }
            if (m_Sectors[x, y] == null)
            {
                return;
            }
            m_Sectors[x, y].Counter--;
            if (m_Sectors[x, y].Counter == 0)
            {
                m_ChangeCache.Add((uint)((y << 16) | x));
                m_Sectors[x, y].Dispose(this);
                m_Sectors[x, y] = null;
            }
        }
        
        /// <summary>
        /// Coordinates are in tiles. Positions outside the map count as ready, and a sector that
        /// isn't subscribed counts as not ready. It indexes m_Sectors directly, so Init must have
        /// run.
        /// </summary>
        public bool IsReady(int x, int y)
        {
            if ((x < 0) || (x >= m_Width) || (y < 0) || (y >= m_Height))
            {
                return true;
            }
            int iSectorX = x / 16;
            int iSectorY = y / 16;
            if (m_Sectors[iSectorX, iSectorY] == null)
            {
                return false;
            }
            return m_Sectors[iSectorX, iSectorY].IsReady;
        }
        
        /// <summary>
        /// All fields are read even when the id already exists, so the reader stays aligned with
        /// the next record; a known id only gains a reference and raises no event. Coordinates use
        /// 12 bits for x (0 to 4095) and 11 bits for y (0 to 2047).
        /// </summary>
        internal void AddAction(int id, Magma.Math.Base.BitReader reader)
        {
            int iActionType = reader.ReadLSB(2);
            int iSourceX = reader.ReadLSB(12);
            int iSourceY = reader.ReadLSB(11);
            int iTargetX = reader.ReadLSB(12);
            int iTargetY = reader.ReadLSB(11);
            long iStartStep = ReadStep(reader);
            long iAttackingPlayer = ReadId(reader);
            long iAttackingAlliance = ReadId(reader);
            RegionAction action;
            if (m_Actions.TryGetValue(id, out action))
            {
                action.AddRef();
                return;
            }
            action = new RegionAction(id, iStartStep, ((RegionActiontype)iActionType), iSourceX, iSourceY, iTargetX, iTargetY, iAttackingPlayer, iAttackingAlliance);
            m_Actions.Add(id, action);
            if (OnNewAction != null)
            {
                OnNewAction(action);
            }
        }
        
        /// <summary>
        /// Raises OnRemoveAction only when the last reference goes; unknown ids are ignored.
        /// </summary>
        internal void RemoveAction(int id)
        {
            RegionAction action;
            if (m_Actions.TryGetValue(id, out action))
            {
                if (action.ReleaseRef() == 0)
                {
                    m_Actions.Remove(id);
                    if (OnRemoveAction != null)
                    {
                        OnRemoveAction(action);
                    }
                }
            }
        }
        
        /// <summary>
        /// Variable-length id: 16 bits, then 8 more bits each time a continuation bit is set.
        /// Example: 0x1234, then bit 1 and 0x05, then bit 0, gives 0x051234.
        /// </summary>
        private long ReadId(Magma.Math.Base.BitReader reader)
        {
            long uId = reader.ReadLSB(16);
            int iShift = 16;
            while (reader.ReadBit())
            {
                uId |= ((long)reader.ReadLSB(8) << iShift);
                iShift += 8;
            }
            return uId;
        }
        
        /// <summary>
        /// Same scheme as ReadId but with 4-bit continuation groups. Example: 0xFFFF, bit 1, 0x3,
        /// bit 0 gives 0x3FFFF.
        /// </summary>
        private long ReadStep(Magma.Math.Base.BitReader reader)
        {
            long step = reader.ReadLSB(16);
            int bitCount = 16;
            while (reader.ReadBit())
            {
                step |= ((long)reader.ReadLSB(4) << bitCount);
                bitCount += 4;
            }
            return step;
        }

        /// <summary>
        /// No static state: nothing to clear on a version change.
        /// </summary>
        internal static void VersionChangeReset()
        {
        }
    }
    
    /// <summary>
    /// Holds the action ids last decoded for one sector, a subscription count kept by
    /// RegionActionMap, and a version that counts the blocks decoded.
    /// </summary>
    public class RegionActionMapSector
    {
        private int m_Version;
        private int m_Counter = 1;
        private System.Collections.Generic.HashSet<int> m_ActionIds = new System.Collections.Generic.HashSet<int>();
        
        public RegionActionMapSector()
        {
        }
        
        /// <summary>
        /// Releases one map reference per held id; actions still listed by other sectors survive.
        /// </summary>
        public void Dispose(RegionActionMap map)
        {
            foreach (int uId in m_ActionIds)
            {
                map.RemoveAction(uId);
            }
        }
        
        public int Counter
        {
            get
            {
                return m_Counter;
            }
            set
            {
                m_Counter = value;
            }
        }
        
        /// <summary>
        /// False until the first full or delta block has been decoded.
        /// </summary>
        public bool IsReady
        {
            get
            {
                return m_Version > 0;
            }
        }
        
        /// <summary>
        /// Replaces the whole id set. New ids are added before the old set is released, so an id in
        /// both sets goes up and then back down and never fires remove and new events. An id of 0
        /// ends the list.
        /// </summary>
        internal void DecodeFullBlock(RegionActionMap map, Magma.Math.Base.BitReader reader)
        {
            System.Collections.Generic.HashSet <int>oldIds = m_ActionIds;
            m_ActionIds = new System.Collections.Generic.HashSet<int>();
            while (true)
            {
                int id = ReadId(reader);
                if (id == 0)
                {
                    break;
                }
                else
                {
                    ReadData(map, id, reader);
                }
            }
            foreach (int id in oldIds)
            {
                map.RemoveAction(id);
            }
            m_Version++;
        }
        
        /// <summary>
        /// Opcodes are 2 bits: 0 ends the block and bumps the version, 1 adds an action and 2
        /// removes one.
        /// </summary>
        public void DecodeDeltaBlock(RegionActionMap map, Magma.Math.Base.BitReader reader)
        {
            while (true)
            {
                int iOpcode = reader.ReadLSB(2);
                int uId;
                int uRemoveId;
                switch (iOpcode)
                {
                    case 0:
                    {
                        m_Version++;
                        return;
                    }
                    
                    case 1:
                    {
                        uId = ReadId(reader);
                        ReadData(map, uId, reader);
                        break;
                    }
                    
                    case 2:
                    {
                        uRemoveId = ReadId(reader);
                        this.Remove(map, uRemoveId);
                        break;
                    }
                }
            }
        }
        
        /// <summary>
        /// Same variable-length format as RegionActionMap.ReadId, but returned as an int.
        /// </summary>
        private int ReadId(Magma.Math.Base.BitReader reader)
        {
            int uId = reader.ReadLSB(16);
            int iShift = 16;
            while (reader.ReadBit())
            {
                uId |= (reader.ReadLSB(8) << iShift);
                iShift += 8;
            }
            return uId;
        }
        
        /// <summary>
        /// The map reads the action fields, so this must run right after the id is read from the
        /// same reader.
        /// </summary>
        private void ReadData(RegionActionMap map, int id, Magma.Math.Base.BitReader reader)
        {
            map.AddAction(id, reader);
            m_ActionIds.Add(id);
        }
        
        private void Remove(RegionActionMap map, int id)
        {
            map.RemoveAction(id);
            m_ActionIds.Remove(id);
        }
    }
}
