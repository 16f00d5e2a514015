/*
 * Holds a client-side copy of a point of interest whose six scalar fields mirror a
 * GameState.Shadow.POI. Internal SetX methods assign and report change. ISync.Sync pulls all six
 * fields back from the shadow once m_SyncCounter reaches zero and reports whether any of them
 * differed.
 */
using System;
using GameState.Shadow;
using SyraLin.Network;


namespace GameState
{
    /// <summary>
    /// Has no collections, arrays or public setters. Reads go through explicit IPOI members, and
    /// writes go through the internal setters.
    /// </summary>
    public class POI 
        : IPOIChangeable
    {
        private long m_Id;

        private short m_MDId;

        private uint m_Position;

        private byte m_Level;

        private byte m_Type;

        private long m_AllianceId;


        private GameState.Shadow.POI m_ShadowObject;

        private int m_SyncCounter;

        /// <summary>
        /// A private delegate field rather than a public event, so it cannot be attached to from
        /// outside this class.
        /// </summary>
        private Change OnChange;

        public POI(GameState.Shadow.POI shadow)
        {
            m_ShadowObject = shadow;
        }

        public GameState.Shadow.POI Shadow
        {
            get { return m_ShadowObject; }
        }


        /// <summary>
        /// Compare-and-assign: SetLevel(2) on a level-2 POI returns false and writes nothing; any
        /// other value is stored and returns true.
        /// </summary>
        internal bool SetId(long value)
        {
            if(m_Id == value)
                return false;
            m_Id = value;
            return true;
        }

        long IPOI.Id
        {
            get { return m_Id; }
        }

        internal bool SetMDId(short value)
        {
            if(m_MDId == value)
                return false;
            m_MDId = value;
            return true;
        }

        short IPOI.MDId
        {
            get { return m_MDId; }
        }

        internal bool SetPosition(uint value)
        {
            if(m_Position == value)
                return false;
            m_Position = value;
            return true;
        }

        uint IPOI.Position
        {
            get { return m_Position; }
        }

        internal bool SetLevel(byte value)
        {
            if(m_Level == value)
                return false;
            m_Level = value;
            return true;
        }

        byte IPOI.Level
        {
            get { return m_Level; }
        }

        internal bool SetType(byte value)
        {
            if(m_Type == value)
                return false;
            m_Type = value;
            return true;
        }

        byte IPOI.Type
        {
            get { return m_Type; }
        }

        internal bool SetAllianceId(long value)
        {
            if(m_AllianceId == value)
                return false;
            m_AllianceId = value;
            return true;
        }

        long IPOI.AllianceId
        {
            get { return m_AllianceId; }
        }


        /// <summary>
        /// True only while the counter is zero.
        /// </summary>
        internal bool CanSync
        {
            get
            {
                return m_SyncCounter == 0;
            }
        }

        internal void FireChange(ChangeReason reason)
        {
            // Reads the field once so the null test and the call use the same delegate.
            var oldOnChange = OnChange;
            if(oldOnChange != null)
                oldOnChange(reason);
        }

        void SyraLin.Network.ISync.FireChange(ChangeReason reason)
        {
            this.FireChange(reason);
        }


        /// <summary>
        /// Each call removes one pending count and returns false until the counter lands on zero.
        /// Only then are the six fields compared.
        /// </summary>
        bool SyraLin.Network.ISync.Sync()
        {
            m_SyncCounter--;
            if (m_SyncCounter != 0)
                return false;


            bool isDirty = false;

            // The shadow value replaces the local one whenever they differ, and any single
            // replacement makes the result true.
            if (m_Id != ((IPOI) m_ShadowObject).Id)
            {
                m_Id = ((IPOI) m_ShadowObject).Id;
                isDirty = true;
            }

            if (m_MDId != ((IPOI) m_ShadowObject).MDId)
            {
                m_MDId = ((IPOI) m_ShadowObject).MDId;
                isDirty = true;
            }

            if (m_Position != ((IPOI) m_ShadowObject).Position)
            {
                m_Position = ((IPOI) m_ShadowObject).Position;
                isDirty = true;
            }

            if (m_Level != ((IPOI) m_ShadowObject).Level)
            {
                m_Level = ((IPOI) m_ShadowObject).Level;
                isDirty = true;
            }

            if (m_Type != ((IPOI) m_ShadowObject).Type)
            {
                m_Type = ((IPOI) m_ShadowObject).Type;
                isDirty = true;
            }

            if (m_AllianceId != ((IPOI) m_ShadowObject).AllianceId)
            {
                m_AllianceId = ((IPOI) m_ShadowObject).AllianceId;
                isDirty = true;
            }

            return isDirty;
        }
    }
}
