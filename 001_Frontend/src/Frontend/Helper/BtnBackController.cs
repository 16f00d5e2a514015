using System.Collections.Generic;
using Frontend.UI.Windows;

namespace Frontend.Helper
{
    /// <summary>
    /// Stack of the open windows that handle the hardware back button. A window registers when it
    /// opens and deregisters when it closes; the back button goes to the window registered last.
    /// </summary>
    public class BtnBackController
    {
        #region Singleton
        private static BtnBackController s_Instance = new BtnBackController();

        public static BtnBackController Instance
        {
            get { return s_Instance; }
        }
        #endregion

        private List<IBtnBackBehaviour> m_Windows = new List<IBtnBackBehaviour>();

        /// <summary>
        /// Puts the window on top. A window that is already registered moves to the top, so it is
        /// never asked twice.
        /// </summary>
        public void RegisterBtnBackBehaviourWindow(IBtnBackBehaviour _window)
        {
            if (_window == null)
                return;
            m_Windows.Remove(_window);
            m_Windows.Add(_window);
        }

        public void DeregisterBtnBackBehaviourWindow(IBtnBackBehaviour _window)
        {
            m_Windows.Remove(_window);
        }

        /// <summary>
        /// Hands the back button to the top window. Returns false when no window handles it, so
        /// the event goes on to the UI and the view.
        /// </summary>
        public bool HandleBtnBack(SyraLin.Input.Event _e)
        {
            if (m_Windows.Count == 0)
                return false;
            // The handler usually closes the window, which deregisters it while we are here.
            m_Windows[m_Windows.Count - 1].OnBtnBackPressed();
            return true;
        }

        /// <summary>
        /// A version change starts with no window registered.
        /// </summary>
        internal static void VersionChangeReset()
        {
            s_Instance = new BtnBackController();
        }

        internal static void VersionChangeRestart()
        {
        }

        internal static void VersionChangeInit()
        {
        }
    }
}
