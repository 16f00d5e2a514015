/*
 * Aggregates a completion flag, four child objects taken from the shadow's nodes at construction,
 * and six keyed collections: shop catalogs, players, bases, NPC bases, alliances and POIs. Each
 * collection is edited through Insert and Remove and marked dirty by its Force...Sync method.
 * Sync, once the counter reaches zero, refreshes Complete from the shadow, passes each dirty
 * collection to the matching shadow Sync method and clears that collection's mark. Readers use the
 * public lookups or the IWorld view.
 */
namespace GameState
{
    using System;
    using System.Collections.Generic;
    using SyraLin.Network;

    public class World
        : IWorldChangeable, IWorld, ISync
    {
        /// <summary>
        /// The four children are the ClientObject of the shadow's own nodes, so this world and the
        /// shadow share those instances. The shadow must already hold all four nodes when this
        /// runs, and these fields are not reassigned anywhere else in the class.
        /// </summary>
        public World(Shadow.World shadow)
        {
            m_ShadowObject = shadow;
            m_ServerInfo = shadow.GetServerInfoNode().ClientObject;
            m_Time = shadow.GetTimeNode().ClientObject;
            m_WorldConfig = shadow.GetWorldConfigNode().ClientObject;
            m_StoryEventHelper = shadow.GetStoryEventHelperNode().ClientObject;
        }

        #region Complete

        /// <summary>
        /// Reports true only when the flag flips, such as false to true; repeating the stored value
        /// returns false.
        /// </summary>
        internal bool SetComplete(bool value)
        {
            if (m_Complete == value)
            {
                return false;
            }

            m_Complete = value;
            return true;
        }

        private bool m_Complete;

        bool IWorld.Complete
        {
            get
            {
                return m_Complete;
            }
        }

        #endregion

        #region ServerInfo

        private ServerInfo m_ServerInfo;

        IServerInfo IWorld.ServerInfo
        {
            get
            {
                return m_ServerInfo;
            }
        }

        #endregion

        #region Time

        private Time m_Time;

        ITime IWorld.Time
        {
            get
            {
                return m_Time;
            }
        }

        #endregion

        #region WorldConfig

        private WorldConfig m_WorldConfig;

        IWorldConfig IWorld.WorldConfig
        {
            get
            {
                return m_WorldConfig;
            }
        }

        #endregion

        #region StoryEventHelper

        private StoryEventHelper m_StoryEventHelper;

        IStoryEventHelper IWorld.StoryEventHelper
        {
            get
            {
                return m_StoryEventHelper;
            }
        }

        #endregion

        #region ShopCatalogs

        /// <summary>
        /// Keyed by Int32, unlike the other collections, which use Int64. The indexer replaces any
        /// existing entry at the same index.
        /// </summary>
        internal void InsertShopCatalogs(Int32 index, ShopCatalog element)
        {
            m_ShopCatalogs[index] = element;
        }

        /// <summary>
        /// An index that is absent is ignored.
        /// </summary>
        internal void RemoveShopCatalogs(Int32 index)
        {
            m_ShopCatalogs.Remove(index);
        }

        /// <summary>
        /// Only sets the dirty flag. Nothing reaches the shadow until a Sync call brings the
        /// counter to zero.
        /// </summary>
        internal void ForceShopCatalogsSync()
        {
            m_SyncShopCatalogs = true;
        }

        private Dictionary<Int32, ShopCatalog> m_ShopCatalogs = new Dictionary<int, ShopCatalog>();

        private bool m_SyncShopCatalogs;

        /// <summary>
        /// Returns null instead of throwing for a missing index; the IWorld overload below forwards
        /// here.
        /// </summary>
        public ShopCatalog GetShopCatalogs(Int32 index)
        {
            ShopCatalog value;
            if (m_ShopCatalogs.TryGetValue(index, out value))
            {
                return value;
            }

            return null;
        }

        IShopCatalog IWorld.GetShopCatalogs(Int32 index)
        {
            return this.GetShopCatalogs(index);
        }

        #endregion

        #region Players

        /// <summary>
        /// Replaces any existing player at the same index instead of throwing.
        /// </summary>
        internal void InsertPlayers(Int64 index, Player element)
        {
            m_Players[index] = element;
        }

        internal void RemovePlayers(Int64 index)
        {
            m_Players.Remove(index);
        }

        internal void ForcePlayersSync()
        {
            m_SyncPlayers = true;
        }

        private Dictionary<Int64, Player> m_Players = new Dictionary<long, Player>();

        private bool m_SyncPlayers;

        public Player GetPlayers(Int64 index)
        {
            Player value;
            if (m_Players.TryGetValue(index, out value))
            {
                return value;
            }

            return null;
        }

        /// <summary>
        /// Exposes the live dictionary values, so inserting or removing players during enumeration
        /// throws InvalidOperationException.
        /// </summary>
        IEnumerable<IPlayer> IWorld.AllPlayers
        {
            get
            {
                return m_Players.Values;
            }
        }

        #endregion

        #region Bases

        internal void InsertBases(Int64 index, Base element)
        {
            m_Bases[index] = element;
        }

        internal void RemoveBases(Int64 index)
        {
            m_Bases.Remove(index);
        }

        /// <summary>
        /// The base, NPC base, alliance and POI sections below follow the same Insert, Remove,
        /// Force and Get pattern, each with its own flag.
        /// </summary>
        internal void ForceBasesSync()
        {
            m_SyncBases = true;
        }

        private Dictionary<Int64, Base> m_Bases = new Dictionary<long, Base>();

        private bool m_SyncBases;

        public Base GetBases(Int64 index)
        {
            Base value;
            if (m_Bases.TryGetValue(index, out value))
            {
                return value;
            }

            return null;
        }

        IBase IWorld.GetBases(Int64 index)
        {
            return this.GetBases(index);
        }

        #endregion

        #region NPCBases

        internal void InsertNPCBases(Int64 index, NPCBase element)
        {
            m_NPCBases[index] = element;
        }

        internal void RemoveNPCBases(Int64 index)
        {
            m_NPCBases.Remove(index);
        }

        internal void ForceNPCBasesSync()
        {
            m_SyncNPCBases = true;
        }

        private Dictionary<Int64, NPCBase> m_NPCBases = new Dictionary<long, NPCBase>();

        private bool m_SyncNPCBases;

        public NPCBase GetNPCBases(Int64 index)
        {
            NPCBase value;
            if (m_NPCBases.TryGetValue(index, out value))
            {
                return value;
            }

            return null;
        }

        INPCBase IWorld.GetNPCBases(Int64 index)
        {
            return this.GetNPCBases(index);
        }

        #endregion

        #region Alliances

        internal void InsertAlliances(Int64 index, Alliance element)
        {
            m_Alliances[index] = element;
        }

        internal void RemoveAlliances(Int64 index)
        {
            m_Alliances.Remove(index);
        }

        internal void ForceAlliancesSync()
        {
            m_SyncAlliances = true;
        }

        private Dictionary<Int64, Alliance> m_Alliances = new Dictionary<long, Alliance>();

        private bool m_SyncAlliances;

        public Alliance GetAlliances(Int64 index)
        {
            Alliance value;
            if (m_Alliances.TryGetValue(index, out value))
            {
                return value;
            }

            return null;
        }

        IAlliance IWorld.GetAlliances(Int64 index)
        {
            return this.GetAlliances(index);
        }

        #endregion

        #region POIs

        internal void InsertPOIs(Int64 index, POI element)
        {
            m_POIs[index] = element;
        }

        internal void RemovePOIs(Int64 index)
        {
            m_POIs.Remove(index);
        }

        internal void ForcePOIsSync()
        {
            m_SyncPOIs = true;
        }

        private Dictionary<Int64, POI> m_POIs = new Dictionary<long, POI>();

        private bool m_SyncPOIs;

        public POI GetPOIs(Int64 index)
        {
            POI value;
            if (m_POIs.TryGetValue(index, out value))
            {
                return value;
            }

            return null;
        }

        #endregion

        private GameState.Shadow.World m_ShadowObject;
        internal bool CanSync
        {
            get
            { return this.m_SyncCounter == 0; }
        }

        private event SyraLin.Network.Change OnChange;

        internal void FireChange(SyraLin.Network.ChangeReason reason)
        {
            if (this.OnChange != null)
            {
                this.OnChange(reason);
            }
        }

        void ISync.FireChange(SyraLin.Network.ChangeReason reason)
        {
            this.FireChange(reason);
        }

		private Int32 m_SyncCounter;
        /// <summary>
        /// Decrements first and proceeds only when the result is exactly zero. A counter of 1
        /// becomes 0 and syncs; 3 becomes 2 and returns false with every dirty flag left set.
        /// </summary>
        bool ISync.Sync()
        {
			--this.m_SyncCounter;
            if (this.m_SyncCounter != 0)
            {
                return false;
            }

            var changes = false;

            // Complete is the only scalar copied here; this method does not call Sync on the four
            // children.
            if (m_Complete != ((IWorld)m_ShadowObject).Complete)
            {
                m_Complete = ((IWorld)m_ShadowObject).Complete;
                changes = true;
            }

            // The |= form always evaluates the shadow call, so every dirty collection is
            // reconciled even after an earlier one already reported a change. Each flag is cleared
            // only after its call returns, so an exception leaves that flag and any later flags
            // set.
            if (m_SyncShopCatalogs)
            {
                changes |= m_ShadowObject.SyncShopCatalogs(m_ShopCatalogs);
                m_SyncShopCatalogs = false;
            }

            if (m_SyncPlayers)
            {
                changes |= m_ShadowObject.SyncPlayers(m_Players);
                m_SyncPlayers = false;
            }

            if (m_SyncBases)
            {
                changes |= m_ShadowObject.SyncBases(m_Bases);
                m_SyncBases = false;
            }

            if (m_SyncNPCBases)
            {
                changes |= m_ShadowObject.SyncNPCBases(m_NPCBases);
                m_SyncNPCBases = false;
            }

            if (m_SyncAlliances)
            {
                changes |= m_ShadowObject.SyncAlliances(m_Alliances);
                m_SyncAlliances = false;
            }

            if (m_SyncPOIs)
            {
                changes |= m_ShadowObject.SyncPOIs(m_POIs);
                m_SyncPOIs = false;
            }

            // True if Complete moved or any reconciled collection's shadow call returned true.
            return changes;
        }
    } // class World
} // namespace GameState
