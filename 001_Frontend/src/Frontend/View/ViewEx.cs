/*
 * Adds a stack of view modes to a view, where the last list entry is the active mode. Pushing
 * pauses the active mode and initialises the new one with this view. Popping the top mode disposes
 * it and resumes the one below.
 */
using System.Collections.Generic;


namespace Frontend.View
{
    public abstract class ViewEx<R, S, T> : View
        where R : ViewMode<S, T>
        where S : struct
        where T : View
    {
        private List<R> m_ViewModeStack = new List<R>();

        #region public methods

        public void PushViewMode(R newMode)
        {
            if (ViewMode != null)
            {
                ViewMode.Pause(newMode.Type);
            }
            // Casting through object throws InvalidCastException if this view isn't actually a T.
            newMode.Init((T)(object)this);
            m_ViewModeStack.Add((R)newMode);
        }

        public void PopViewMode(R mode, bool _bResumeNext = true)
        {
            if (m_ViewModeStack.Count > 0)
            {
                // IndexOf returns -1 for a mode that isn't on the stack, which also counts as not
                // on top, so that mode is disposed but nothing is resumed.
                bool bWasNotOnTop = m_ViewModeStack.IndexOf(mode) < m_ViewModeStack.Count - 1;
                m_ViewModeStack.Remove(mode);
                mode.Dispose();
                if (bWasNotOnTop)
                {
                    return;
                }
            }
            if (_bResumeNext && ViewMode != null)
            {
                ViewMode.Resume();
            }
        }

        public void ClearViewModes()
        {
            if (ViewMode != null)
            {
                // Only the top mode is cancelled; every mode, top included, is then disposed.
                ViewMode.Cancel();
            }
            foreach (R mode in m_ViewModeStack)
            {
                mode.Dispose();
            }

            m_ViewModeStack.Clear();
        }
        #endregion

        #region properties

        public R ViewMode
        {
            get
            {
                if (m_ViewModeStack.Count > 0)
                {
                    return m_ViewModeStack[m_ViewModeStack.Count - 1];
                }

                return default(R);
            }
        }
        #endregion
    }
}
