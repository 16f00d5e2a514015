/*
 * Keeps a rolling in-memory log of timestamped messages, capped at MessageLimit entries, and sends
 * each new message either to the console or to the intro view's log window. Log is the single
 * entry point, and LogFormat formats its arguments and then forwards to it. Buffer exposes the
 * same queue that Log fills. Release sets the queue to null and Reset creates a new one, so Reset
 * has to run before Log is used again after Release; the VersionChange hooks route to these two.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Frontend.Data
{
    public static class LogManager
    {
        #region Singleton
        private static Queue<string> s_aMsg = new Queue<string>();
        #endregion

        public static void Log(string _sMsg)
        {
            // The stamp uses the local clock as HH:mm:ss, so "hi" logged at 14:05:09 becomes
            // "14:05:09> hi".
            _sMsg = string.Format("{0:HH:mm:ss}> {1}", DateTime.Now.ToLocalTime(), _sMsg);

            s_aMsg.Enqueue(_sMsg);
            // The oldest entries are dropped first, so after the 129th call the queue again holds
            // only the latest 128.
            while (s_aMsg.Count > MessageLimit)
                s_aMsg.Dequeue();

            Frontend.Application app = Frontend.Application.Instance;
            // With no application or no intro view, the message goes to the console only and no
            // window is touched.
            if (app == null || app.IntroView == null)
            {
                Console.WriteLine(_sMsg);
                return;
            }

            Frontend.UI.Windows.Intro.LogWindow   win = app.IntroView.UI.LogWindow;
            if (!win.IsOpen)
            {
                // A closed window opens only when auto-open is on and the user did not close it
                // themselves; a window that is already open is only laid out again.
                if (OpenLogOnNewMessage == true && win.ClosedByUser == false)
                    win.Open();
            }
            else
            {
                win.UpdateLayout(false);
            }
        }
        
        public static void LogFormat(string _sMsg, params object[] _aParam)
        {
            Log(string.Format(_sMsg, _aParam));
        }

        public static Queue<string> Buffer
        {
            get
            {
                return s_aMsg;
            }
        }

        public static void Clear()
        {
            s_aMsg.Clear();
        }

        public static int MessageLimit 
        {
            get
            {
                return 128;
            }
        }
        public static bool OpenLogOnNewMessage { get; set; }

        public static void Release()
        {
            OpenLogOnNewMessage = false;
            s_aMsg = null;
        }

        public static void Reset()
        {
            s_aMsg = new Queue<string>();
            OpenLogOnNewMessage = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public static void IncrementResetCounter()
        {
            VersionManager.ResetCounter++;
        }

        internal static void VersionChangeReset()
        {
            Release();
        }

        internal static void VersionChangeRestart()
        {
            Reset();
        }

        internal static void VersionChangeInit()
        {
            IncrementResetCounter();
        }
    }
}
