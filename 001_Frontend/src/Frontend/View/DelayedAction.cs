/*
 * Runs a callback once when an ITimer reaches a due time set at construction (current time plus
 * delay). The constructor already checks once, and Update must be polled until it returns false,
 * which it does after firing or after Dispose.
 */
using System;
using System.Linq;
using SyraLin.Base;

namespace Frontend.View
{
    public class DelayedAction
    {
        public DelayedAction(ITimer _timer, Single _delay, Action _callback)
        {
            m_Timer = _timer;
            m_Callback = _callback;
            m_ExecutionTime = (m_Timer.Time + _delay);

            Update();
        }

        public void Dispose()
        {
            m_Timer = null;
            m_Callback = null;
        }

        public Boolean Update()
        {
            if (m_Timer == null) 
            { 
                return false; 
            }

            if (m_ExecutionTime <= m_Timer.Time)
            {
                m_Callback();
                Dispose();
                return false; //remove from list
            }
            return true;
        }

        private ITimer m_Timer;
        private float m_ExecutionTime;
        private Action m_Callback;
    }
}
