/*
 * Holds one byte array tied to a shadow object, exposing both publicly, with the same sync counter
 * and OnChange plumbing as the sibling classes. Its Sync copies nothing from the shadow.
 */
namespace GameState
{
    using System;
    using SyraLin.Network;

    public class ShopCatalog
        : IShopCatalogChangeable, IShopCatalog, ISync
    {
        public ShopCatalog(Shadow.ShopCatalog shadow)
        {
            m_ShadowObject = shadow;
        }

        public Shadow.ShopCatalog Shadow
        {
            get
            {
                return m_ShadowObject;
            }
        }

        #region ShopData

        /// <summary>
        /// Stores a private copy of the input, so later edits to the caller's array do not leak in;
        /// null clears the data. It returns true on every call, with no equality check.
        /// </summary>
        internal bool SetShopData(Byte[] value)
        {
            m_ShopData = value != null ? (Byte[])value.Clone() : null;
            return true;
        }

        private Byte[] m_ShopData;

        /// <summary>
        /// Hands out the stored array itself, so a caller who writes into it alters this object's
        /// data.
        /// </summary>
        public Byte[] ShopData
        {
            get
            {
                return m_ShopData;
            }
        }

        #endregion

        private GameState.Shadow.ShopCatalog m_ShadowObject;
        internal bool CanSync
        {
            get
            { return this.m_SyncCounter == 0; }
        }

        public event SyraLin.Network.Change OnChange;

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
        bool ISync.Sync()
        {
			--this.m_SyncCounter;
            if (this.m_SyncCounter != 0)
            {
                return false;
            }

            // With nothing compared, a call that brings the counter to zero still returns false.
            var changes = false;

            return changes;
        }
    } // class ShopCatalog
} // namespace GameState
