/*
 * Keeps one news window per newsroom and opens the one matching a clip, falling back to the KBL
 * window when the clip's newsroom has none. Image changes raised by an open window are forwarded
 * to the view, and deactivation closes open windows and detaches that forwarding.
 */
using System.Collections.Generic;
using Frontend.Data.Story;
using Frontend.View;
using Frontend.UI.Windows.News;
using SyraLin.Math;
using SyraLin.Util;

namespace Frontend.UI
{
    public class NewsUI : UI<NewsView>
    {
        private Dictionary<GameStaticData.ENewsroom, NewsWindow> m_dNewsWindows;

        public NewsUI(NewsView _view)
            : base(_view)
        {
            m_dNewsWindows = new Dictionary<GameStaticData.ENewsroom, NewsWindow>();
            // Only KBL gets a window here, so every other newsroom takes the fallback path in
            // OpenNewsWindow.
            m_dNewsWindows.Add(GameStaticData.ENewsroom.KBL, new NewsWindow(this));
        }

        public static void PreloadElements(PreloadTracker _tracker)
        {
            NewsWindow.PreloadElements(_tracker);
        }

        protected override void DeactiveInternal()
        {
            foreach (KeyValuePair<GameStaticData.ENewsroom, NewsWindow> kvpWindow in m_dNewsWindows)
            {
                if (kvpWindow.Value.IsOpen)
                    kvpWindow.Value.Close();
                // Unsubscribes every window, open or not, pairing with the subscription made when
                // each window was opened.
                kvpWindow.Value.NewsImageChanged -= OnNewsImageChanged;
            }

            base.DeactiveInternal();
        }

        public void OpenNewsWindow(NewsClip _clip, List<string> _localizedClipTexts, EViewType _ePreviousViewType, ViewParameter _previousVievParameter)
        {
            NewsWindow currentWindow = null;
            if (m_dNewsWindows.TryGetValue(_clip.NewsRoom, out currentWindow))
            {
                if (!currentWindow.IsOpen)
                {
                    // Subscribing before Open lets any image change the window raises while
                    // opening reach the view.
                    currentWindow.NewsImageChanged += OnNewsImageChanged;
                    currentWindow.Open(_clip, _localizedClipTexts, _ePreviousViewType, _previousVievParameter);
                }
            }
            else
            {
                // Relies on the KBL entry added in the constructor; without it currentWindow stays
                // null here.
                m_dNewsWindows.TryGetValue(GameStaticData.ENewsroom.KBL, out currentWindow);
                if (!currentWindow.IsOpen)
                {
                    currentWindow.NewsImageChanged += OnNewsImageChanged;
                    currentWindow.Open(_clip, _localizedClipTexts, _ePreviousViewType, _previousVievParameter);
                }
            }
        }

        private void OnNewsImageChanged(string _texture, IntVector2? _gridPos)
        {
            View.SetNewsImage(_texture, _gridPos);
        }
    }
}
