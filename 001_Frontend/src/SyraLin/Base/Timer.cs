/*
 * Provides two ITimer clocks measured in seconds. Timer advances only when Step is called. Each
 * step turns the milliseconds elapsed since the previous step into a scaled delta and adds it to
 * the running time. Pausing freezes the clock, and resuming restarts the measurement so the paused
 * gap is not counted. SubTimer reads time relative to a master timer passed in from outside and
 * keeps an offset in m_RefTime whose meaning depends on its mode. Its Step advances the master
 * itself, so every other user of that master sees the change.
 */
using System;
namespace SyraLin.Base
{
    public class Timer : ITimer
    {
        protected float m_Time = 0;
        protected float m_Delta = 0;
        protected int m_LastStep;

        protected float m_Scale = 1.0f;
        protected bool m_Pause = false;
        
        /// <summary>
        /// When nonzero, this value replaces the measured delta, so each step adds the same amount
        /// before scaling.
        /// </summary>
        protected float m_ConstDelta = 0;
        
        protected bool m_FirstStep = true;

        public void Step()
        {
            // do not update at all if paused
            if (m_Pause)
            {
                m_Delta = 0.0f;
                return;
            }

            int iNow = System.Environment.TickCount;

            // On the first step after construction, Reset or Resume, the last step is set to now,
            // so the measured delta is zero rather than the whole gap since the last real step.
            if (m_FirstStep)
            {
                m_LastStep = iNow;
                m_FirstStep = false;
            }

            float Delta;
            if (m_ConstDelta != 0.0f)
            {
                Delta = m_ConstDelta;
            }
            else
            {
                // Int subtraction stays correct across a wrap of the tick count in unchecked
                // arithmetic. For example, 16 ms gives 0.016 s, which a scale of 0.5 turns into
                // 0.008.
                int msDelta = iNow - m_LastStep;
                Delta = (msDelta / 1000.0f);
            }
            
            Delta *= m_Scale;

            m_LastStep = iNow;
            m_Delta = Delta;
            m_Time += Delta;
        }

        public void SetTime(float time)
        {
            // Delta becomes the jump itself, so setting 10 when the time is 4 gives a delta of 6.
            m_Delta = time - m_Time;
            m_Time = time;
        }

        public float Time { get { return m_Time; } }
        public float Delta { get { return m_Delta; } }

        public float GetTime()
        {
            return m_Time;
        }

        public void Reset()
        {
            m_Time = 0.0f;
            m_Delta = 0.0f;
            m_FirstStep = true;
        }


        public void Pause()
        {
            m_Pause = true;
        }

        public void Resume()
        {
            m_FirstStep = true;
            m_Pause = false;
        }

        public float Scale { get { return m_Scale; } set { m_Scale = value; } }
    }

    public class SubTimer : ITimer
    {
        protected enum Mode
        {
            Run,
            Stop,
            Pause
        }

        public SubTimer(ITimer masterTimer)
        {
            m_MasterTimer = masterTimer;
            m_Mode = Mode.Run;
            m_RefTime = masterTimer.Time;
        }
        
        public float Time { get { return GetTime(); } }
        public float Delta { get { return GetDelta(); } }

        /// <summary>
        /// While running, m_RefTime holds the master time at start; while paused, it holds the
        /// frozen elapsed time. For example, a master at 10 with reference 4 reads 6.
        /// </summary>
        public float GetTime()
        {
            switch (m_Mode)
            {
                case Mode.Run:
                    return m_MasterTimer.Time - m_RefTime;
                case Mode.Stop:
                    return 0.0f;
                case Mode.Pause:
                    return m_RefTime;
            }

            throw new NotSupportedException();
        }
        
        public float GetDelta()
        {
            switch (m_Mode)
            {
                case Mode.Run:
                    return m_MasterTimer.Delta;
                case Mode.Stop:
                    return 0.0f;
                case Mode.Pause:
                    return 0.0f;
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Only a running sub-timer steps the master, and every running sub-timer sharing that
        /// master sees the advance.
        /// </summary>
        public void Step()
        {
            switch (m_Mode)
            {
                case Mode.Run:
                    m_MasterTimer.Step();
                    break;
                case Mode.Stop:   
                    break;
                case Mode.Pause:
                    break;
                default:
                    return;
            }
        }

        public void Start()
        {
            switch (m_Mode)
            {
                case Mode.Run:
                   break;
                case Mode.Stop:
                    // Restarting from Stop takes the master's current time as reference, so
                    // elapsed time begins at zero.
                    m_RefTime = m_MasterTimer.Time;
                    break;
                case Mode.Pause:
                    // Converts the stored elapsed time back into a reference. Paused at 6 and
                    // started again with the master at 15 gives 9, so the time reads 6 again and
                    // continues from there.
                    m_RefTime = m_MasterTimer.Time - m_RefTime;
                    break;
            }

            m_Mode = Mode.Run;
        }

        public void Pause()
        {
            switch (m_Mode)
            {
                case Mode.Run:
                    m_RefTime = Time;
                    break;
                case Mode.Stop:
                    // Pausing from Stop freezes the time at zero.
                    m_RefTime = 0;
                    break;
                case Mode.Pause:
                    break;
            }

            m_Mode = Mode.Pause;
        }



        protected ITimer m_MasterTimer;
        protected float m_RefTime;
        protected Mode m_Mode;
    }
}
