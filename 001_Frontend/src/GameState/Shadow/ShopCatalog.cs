/*
 * Keeps the last shop data byte block received from the server and passes it on to a paired
 * GameState.ShopCatalog client object created in the constructor. ParseUpdateData reads tagged
 * fields until a zero tag and stores the payload here. When the client object allows syncing, it
 * pushes the payload to that object. If that push changed the client object, the object is added
 * once to the caller's change set when the terminator arrives.
 */
using System.Collections.Generic;
using System.IO;
using GameState.Shadow;
using SyraLin.Network;

namespace GameState.Shadow
{
    public class ShopCatalog : IShopCatalog
    {
        /// <summary>
        /// Null after a negative length prefix. Otherwise a fresh array that replaces the previous
        /// one on every shop data update, with no comparison against the old bytes.
        /// </summary>
        private byte[] m_ShopData;

        private GameState.ShopCatalog m_ClientObject;

        public ShopCatalog()
        {
            m_ClientObject = new GameState.ShopCatalog(this);
        }

        public GameState.ShopCatalog ClientObject
        {
            get
            {
                return m_ClientObject;
            }
        }



        /// <summary>
        /// The stream is a run of uint32 tags, each followed by its payload and ended by tag 0. The
        /// caller may pass null for changedObjects to parse without collecting changes.
        /// </summary>
        internal void ParseUpdateData(BinaryReader reader, HashSet<ISync> changedObjects)
        {
            var changed = false;
            // read until NULL-terminate
            while (true)
            {
                var nextField = reader.ReadUInt32();
                switch (nextField)
                {
                    case 0: // NULL terminate
                        if (changed && changedObjects != null)
                        {
                            changedObjects.Add(m_ClientObject);
                        }
                        return;
                    case 707262415: //shop_data
                        var shopDataLength = reader.ReadInt32();
                        // A length prefix of 3 reads the next three bytes one by one. A prefix of
                        // 0 gives an empty array. Any negative prefix sets the data to null and
                        // reads no further bytes for this tag.
                        if (shopDataLength >= 0)
                            {
                                m_ShopData = new byte[shopDataLength];
                                for (int index = 0; index < shopDataLength; ++index)
                                {
                                    m_ShopData[index] = reader.ReadByte();
                                }
                            }
                            else
                            {
                                m_ShopData = null;
                            }
                        if (null != m_ClientObject)
                        {
                            if (m_ClientObject.CanSync)
                            {
                                // When CanSync is false the new bytes are still kept here, but the
                                // client object is not told and the tag does not count as a
                                // change.
                                changed |= m_ClientObject.SetShopData(m_ShopData);
                            }
                        }
                        break;
                }
            }
        }

        public byte[] ShopData
        {
            get
            {
                return m_ShopData;
            }
        }
        /**
         * Notifies client about object change
         */
        public event Change OnChange;
    }
}
