/*
 * Mirrors two timing values, an Int32 interval and a DateTime for step zero, from a shadow object.
 * Setters store a value only when it differs and report whether they did. Sync, once its decrement
 * brings the counter to zero, copies both values from the shadow's ITime view and returns true if
 * either changed.
 */
namespace GameState
{
    using System;
    using SyraLin.Network;

    public class Time
        : ITimeChangeable, ITime, ISync
    {
        public Time(Shadow.Time shadow)
        {
            m_ShadowObject = shadow;
        }

        #region Interval

        /// <summary>
        /// Returns false for a repeated value: 30 then 30 returns false, while 30 then 60 stores 60
        /// and returns true.
        /// </summary>
        internal bool SetInterval(Int32 value)
        {
            if (m_Interval == value)
            {
                return false;
            }

            m_Interval = value;
            return true;
        }

        private Int32 m_Interval;

        Int32 ITime.Interval
        {
            get
            {
                return m_Interval;
            }
        }

        #endregion

        #region ZeroStepTime

        /// <summary>
        /// DateTime == compares ticks only, so a value that differs only in Kind is treated as
        /// unchanged and not stored.
        /// </summary>
        internal bool SetZeroStepTime(DateTime value)
        {
            if (m_ZeroStepTime == value)
            {
                return false;
            }

            m_ZeroStepTime = value;
            return true;
        }

        private DateTime m_ZeroStepTime;

        DateTime ITime.ZeroStepTime
        {
            get
            {
                return m_ZeroStepTime;
            }
        }

        #endregion

        private GameState.Shadow.Time m_ShadowObject;
        internal bool CanSync
        {
            get
            { return this.m_SyncCounter == 0; }
        }

        /// <summary>
        /// The event is private, so only code inside this class can attach handlers; FireChange
        /// still checks for none.
        /// </summary>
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
        bool ISync.Sync()
        {
			// Decrements first: 1 becomes 0 and copies, while any other starting value returns
			// false with both fields untouched.
			--this.m_SyncCounter;
            if (this.m_SyncCounter != 0)
            {
                return false;
            }

            // Both comparisons always run, so the result is true if either value moved.
            var changes = false;

            if (m_Interval != ((ITime)m_ShadowObject).Interval)
            {
                m_Interval = ((ITime)m_ShadowObject).Interval;
                changes = true;
            }

            if (m_ZeroStepTime != ((ITime)m_ShadowObject).ZeroStepTime)
            {
                m_ZeroStepTime = ((ITime)m_ShadowObject).ZeroStepTime;
                changes = true;
            }

            return changes;
        }
    } // class Time
} // namespace GameState
