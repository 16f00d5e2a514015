/*
 * Holds seven values (name, id, mode, start date, start step, maintenance start date and a preprod
 * flag) and refreshes them from a paired shadow object. Each Set method writes one field and
 * reports whether the stored value actually changed. ISync.Sync decrements a sync counter and,
 * when the counter lands on zero, copies every field that differs from the shadow, returning
 * whether any did. Readers see the values only through the explicit IServerInfo properties, and
 * OnChange reaches listeners whenever FireChange is called with a reason.
 */
namespace GameState
{
    using System;
    using SyraLin.Network;

    public class ServerInfo
        : IServerInfoChangeable, IServerInfo, ISync
    {
        /// <summary>
        /// The shadow is kept as the source that Sync reads from. Until a setter or Sync fills
        /// them, the fields hold their defaults: a null name, zero numbers, false and
        /// DateTime.MinValue.
        /// </summary>
        public ServerInfo(Shadow.ServerInfo shadow)
        {
            m_ShadowObject = shadow;
        }

        #region Name

        /// <summary>
        /// Returns false when the new name equals the stored one, so callers can skip change
        /// notifications. String == compares by content, so a different but equal string is not a
        /// change, and null matches null.
        /// </summary>
        internal bool SetName(String value)
        {
            if (m_Name == value)
            {
                return false;
            }

            m_Name = value;
            return true;
        }

        private String m_Name;

        String IServerInfo.Name
        {
            get
            {
                return m_Name;
            }
        }

        #endregion

        #region Id

        /// <summary>
        /// Uses the same compare-then-store rule as SetName: storing 5 over 5 returns false, while
        /// 6 over 5 stores 6 and returns true.
        /// </summary>
        internal bool SetId(Int64 value)
        {
            if (m_Id == value)
            {
                return false;
            }

            m_Id = value;
            return true;
        }

        private Int64 m_Id;

        Int64 IServerInfo.Id
        {
            get
            {
                return m_Id;
            }
        }

        #endregion

        #region Mode

        internal bool SetMode(Byte value)
        {
            if (m_Mode == value)
            {
                return false;
            }

            m_Mode = value;
            return true;
        }

        private Byte m_Mode;

        Byte IServerInfo.Mode
        {
            get
            {
                return m_Mode;
            }
        }

        #endregion

        #region StartDate

        /// <summary>
        /// DateTime == compares ticks only. A value that differs only in Kind, such as UTC versus
        /// local, therefore counts as equal, and the old value with its old Kind stays stored.
        /// </summary>
        internal bool SetStartDate(DateTime value)
        {
            if (m_StartDate == value)
            {
                return false;
            }

            m_StartDate = value;
            return true;
        }

        private DateTime m_StartDate;

        DateTime IServerInfo.StartDate
        {
            get
            {
                return m_StartDate;
            }
        }

        #endregion

        #region StartStep

        internal bool SetStartStep(Int64 value)
        {
            if (m_StartStep == value)
            {
                return false;
            }

            m_StartStep = value;
            return true;
        }

        private Int64 m_StartStep;

        Int64 IServerInfo.StartStep
        {
            get
            {
                return m_StartStep;
            }
        }

        #endregion

        #region MaintenanceStartDate

        internal bool SetMaintenanceStartDate(DateTime value)
        {
            if (m_MaintenanceStartDate == value)
            {
                return false;
            }

            m_MaintenanceStartDate = value;
            return true;
        }

        private DateTime m_MaintenanceStartDate;

        DateTime IServerInfo.MaintenanceStartDate
        {
            get
            {
                return m_MaintenanceStartDate;
            }
        }

        #endregion

        #region IsPreprodWorld

        /// <summary>
        /// Only a real flip counts: setting true over false returns true, and setting true a second
        /// time returns false.
        /// </summary>
        internal bool SetIsPreprodWorld(bool value)
        {
            if (m_IsPreprodWorld == value)
            {
                return false;
            }

            m_IsPreprodWorld = value;
            return true;
        }

        private bool m_IsPreprodWorld;

        bool IServerInfo.IsPreprodWorld
        {
            get
            {
                return m_IsPreprodWorld;
            }
        }

        #endregion

        /// <summary>
        /// Sync reads each field of this shadow through its IServerInfo view, so the shadow must
        /// implement that interface or the cast throws InvalidCastException.
        /// </summary>
        private GameState.Shadow.ServerInfo m_ShadowObject;
        /// <summary>
        /// True only while the counter is exactly zero. Sync decrements before it tests, so it
        /// copies when it finds the counter at 1.
        /// </summary>
        internal bool CanSync
        {
            get
            { return this.m_SyncCounter == 0; }
        }

        public event SyraLin.Network.Change OnChange;

        /// <summary>
        /// Invokes every subscribed handler with the reason; with no subscribers, the null check
        /// makes this a no-op. Setters and Sync only report change, so raising this event is left
        /// to their callers.
        /// </summary>
        internal void FireChange(SyraLin.Network.ChangeReason reason)
        {
            if (this.OnChange != null)
            {
                this.OnChange(reason);
            }
        }

        /// <summary>
        /// Lets ISync callers reach the same notification path that internal code uses.
        /// </summary>
        void ISync.FireChange(SyraLin.Network.ChangeReason reason)
        {
            this.FireChange(reason);
        }

		private Int32 m_SyncCounter;
        /// <summary>
        /// Decrements first and continues only when the result is exactly zero. A counter of 1
        /// becomes 0 and copies; a counter of 2 becomes 1 and returns false with every field
        /// untouched.
        /// </summary>
        bool ISync.Sync()
        {
			--this.m_SyncCounter;
            if (this.m_SyncCounter != 0)
            {
                return false;
            }

            // Each block below compares a field with the shadow's value, overwrites the field when
            // they differ and sets changes. Every block runs, so the result is true if at least
            // one of the seven fields moved.
            var changes = false;

            if (m_Name != ((IServerInfo)m_ShadowObject).Name)
            {
                m_Name = ((IServerInfo)m_ShadowObject).Name;
                changes = true;
            }

            if (m_Id != ((IServerInfo)m_ShadowObject).Id)
            {
                m_Id = ((IServerInfo)m_ShadowObject).Id;
                changes = true;
            }

            if (m_Mode != ((IServerInfo)m_ShadowObject).Mode)
            {
                m_Mode = ((IServerInfo)m_ShadowObject).Mode;
                changes = true;
            }

            if (m_StartDate != ((IServerInfo)m_ShadowObject).StartDate)
            {
                m_StartDate = ((IServerInfo)m_ShadowObject).StartDate;
                changes = true;
            }

            if (m_StartStep != ((IServerInfo)m_ShadowObject).StartStep)
            {
                m_StartStep = ((IServerInfo)m_ShadowObject).StartStep;
                changes = true;
            }

            if (m_MaintenanceStartDate != ((IServerInfo)m_ShadowObject).MaintenanceStartDate)
            {
                m_MaintenanceStartDate = ((IServerInfo)m_ShadowObject).MaintenanceStartDate;
                changes = true;
            }

            if (m_IsPreprodWorld != ((IServerInfo)m_ShadowObject).IsPreprodWorld)
            {
                m_IsPreprodWorld = ((IServerInfo)m_ShadowObject).IsPreprodWorld;
                changes = true;
            }

            return changes;
        }
    } // class ServerInfo
} // namespace GameState
