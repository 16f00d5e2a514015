/*
 * Base class for frontend windows that each wrap a NUI window built from a preloaded template. The
 * constructor derives the window name from the template file and looks up a shared cache entry by
 * name and layer. It creates the NUI window only when no entry exists and counts references, and
 * Dispose destroys the NUI window when the last reference goes. AddTemplate must register a
 * template before a window using it is constructed, because GetTemplate throws for unknown paths.
 * Open, OpenHidden and OpenModal install lifecycle handlers that drive WindowState and the
 * WindowStateChanged event, and OnWindowClosed removes them again. Show and Hide keep IsHidden in
 * step with the NUI visibility calls.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SyraLin.Math;
using SyraLin.UI;
using SyraLin.Util;

#endregion

namespace Frontend.UI.Windows
{
    public abstract class Window<T> : IWindow
        where T : UI
    {
        private Magma.NUI.Window m_NUIWindow;

        /// <summary>
        /// Control paths the guided force click currently allows;
        /// TrySetAchievementForceClickEnabledState matches highlight values against them.
        /// </summary>
        protected List<string> m_aAchievementForceClickPaths;
        private bool m_bIsunderGuideForceClick;
        private EWindowLayer m_eLayer;
        private EWindowState m_eWindowState = EWindowState.None;

        public Window(T _ui, string _file, EWindowLayer _eLayer, string _sPostfix = "", bool _bConsumeBubbleEvents = true)
        {
            m_eLayer = _eLayer;
            // For example, "GUI/AccountLinking/AccountLinkConfirmationWindow.raw.nui" with an
            // empty postfix yields "AccountLinkConfirmationWindow".
            Name = Path.GetFileName(_file).Replace(".raw.nui", "") + _sPostfix;
            // Instances with the same name and layer share one NUI window, and with it one
            // EventHandlers dictionary.
            NuiWindowCache.NUIWindowEntry entry =
                NuiWindowCache.s_NuiWindows.FirstOrDefault(e => e.Name.Equals(Name) && e.Layer == m_eLayer);
            if (entry == null)
            {
                entry = new NuiWindowCache.NUIWindowEntry { Name = Name, Layer = m_eLayer };
                // The "DATA:" prefix matches the key AddTemplate stores; an unregistered template
                // makes GetTemplate throw here.
                entry.Window = GetTemplate("DATA:" + _file)
                    .CreateAndAdd(_sPostfix, null, (int)m_eLayer, _bConsumeBubbleEvents);
                NuiWindowCache.s_NuiWindows.Add(entry);
            }

            m_NUIWindow = entry.Window;
            // Incremented for the creating instance too, so the count equals the number of live
            // wrappers.
            entry.ReferenceCount++;
            UI = _ui;
            IsOpen = false;
            // A new window starts closed and hidden, which is the state Show requires once IsOpen
            // is set.
            IsHidden = true;
            UI.AttachWindow(this);
        }

        public event Changed<EWindowState, EWindowState> WindowStateChanged;

        public virtual void Dispose()
        {
            IsOpen = false;
            UI.DetachWindow(this);
            NuiWindowCache.NUIWindowEntry entry =
                NuiWindowCache.s_NuiWindows.FirstOrDefault(e => e.Name.Equals(Name) && e.Layer == m_eLayer);
            if (entry != null)
            {
                entry.ReferenceCount--;
                // At zero the entry leaves the cache, so the next constructor with this name and
                // layer builds a fresh NUI window.
                if (entry.ReferenceCount == 0)
                {
                    entry.Window = null;
                    NuiWindowCache.s_NuiWindows.Remove(entry);
                    NuiManager.Instance.DestroyWindow(m_NUIWindow);
                }
            }
        }

        public virtual void OnCameraZoomFactorChanged()
        {
        }

        public virtual void OnCameraPositionChanged()
        {
        }

        public virtual void OnNextFrame(float _deltaTime)
        {
        }

        public virtual void OnUIUpdateTick()
        {
        }

        protected void Open(bool _deferred = false)
        {
            // Opening an already open window, or one without a NUI window, is a no-op.
            if (IsOpen || m_NUIWindow == null)
                return;

            // Reinstalled on every open because OnWindowClosed clears these four handlers.
            EventHandlers[EventType.WindowOpening] = OnWindowOpening;
            EventHandlers[EventType.WindowOpened] = OnWindowOpened;
            EventHandlers[EventType.WindowClosing] = OnWindowClosing;
            EventHandlers[EventType.WindowClosed] = OnWindowClosed;

            IsOpen = true;
            // IsOpen is set first because Show returns early for a window that is not open.
            Show(false, _deferred);
        }

        protected void OpenHidden(bool _deferred = false)
        {
            if (IsOpen || m_NUIWindow == null)
                return;

            EventHandlers[EventType.WindowOpening] = OnWindowOpening;
            EventHandlers[EventType.WindowOpened] = OnWindowOpened;
            EventHandlers[EventType.WindowClosing] = OnWindowClosing;
            EventHandlers[EventType.WindowClosed] = OnWindowClosed;

            IsOpen = true;
            // Marks the window open but leaves it invisible; a later Show makes it visible.
            IsHidden = true;
        }

        protected void OpenModal(bool _deferred = false)
        {
            if (IsOpen || m_NUIWindow == null)
                return;

            EventHandlers[EventType.WindowOpening] = OnWindowOpening;
            EventHandlers[EventType.WindowOpened] = OnWindowOpened;
            EventHandlers[EventType.WindowClosing] = OnWindowClosing;
            EventHandlers[EventType.WindowClosed] = OnWindowClosed;

            IsOpen = true;
            Show(true, _deferred);
        }

        protected void Close(bool _deferred = false)
        {
            if (!IsOpen || m_NUIWindow == null)
                return;

            // Hide runs before IsOpen is cleared because Hide returns early for a closed window.
            Hide(_deferred);

            IsOpen = false;
        }

        protected void Show(bool _modal = false, bool _deferred = false)
        {
            // Only an open, currently hidden window is shown, so repeated calls do nothing.
            if (!IsOpen || !IsHidden || m_NUIWindow == null)
                return;

            if (_deferred)
                NuiManager.Instance.ShowWindowDeferred(m_NUIWindow, _modal);
            else
                NuiManager.Instance.ShowWindow(m_NUIWindow, _modal);

            // Modal windows are also raised by name so they sit above the other windows.
            if (_modal)
                BringToFront();

            IsHidden = false;
        }

        protected void Hide(bool _deferred = false)
        {
            if (!IsOpen || IsHidden || m_NUIWindow == null)
                return;

            if (_deferred)
                NuiManager.Instance.HideWindowDeferred(m_NUIWindow);
            else
                NuiManager.Instance.HideWindow(m_NUIWindow);

            IsHidden = true;
        }

        public void BringToFront()
        {
            NuiManager.Instance.BringToFrontWindow(Name);
        }

        public void SendToBack()
        {
            NuiManager.Instance.SendToBackWindow(Name);
        }

        public void SetTranslationNoRelayout(Vector2 _screen)
        {
            m_NUIWindow.SetTranslationNoRelayout(_screen);
        }

        /// <summary>
        /// Keys carry the "DATA:" prefix. A persistent registration moves an existing normal entry
        /// into the persistent map. A normal registration is skipped when either map already holds
        /// the key, so duplicate calls are no-ops.
        /// </summary>
        protected static void AddTemplate(PreloadTracker _tracker, string _path, bool _bPersistent = false)
        {
            string key = "DATA:" + _path;
            if (_bPersistent)
            {
                if (!WindowTemplateCache.m_TemplatesPersistent.ContainsKey(key))
                {
                    if (WindowTemplateCache.m_Templates.ContainsKey(key))
                        WindowTemplateCache.m_Templates.Remove(key);

                    WindowTemplateCache.m_TemplatesPersistent.Add(key, new NodeTemplate(_tracker, key, null));
                }
            }
            else
            {
                if (!WindowTemplateCache.m_Templates.ContainsKey(key) &&
                    !WindowTemplateCache.m_TemplatesPersistent.ContainsKey(key))
                {
                    WindowTemplateCache.m_Templates.Add(key, new NodeTemplate(_tracker, key, null));
                }
            }
        }

        protected NodeTemplate GetTemplate(string _dataPath)
        {
            NodeTemplate template;
            // The persistent map is checked first, then the normal map; if neither holds the path,
            // or the normal map is null, an exception names the path.
            if (!WindowTemplateCache.m_TemplatesPersistent.TryGetValue(_dataPath, out template))
            {
                if (WindowTemplateCache.m_Templates == null || !WindowTemplateCache.m_Templates.TryGetValue(_dataPath, out template))
                    throw new Exception(string.Format("UI template not found: {0}", _dataPath));
            }

            return template;
        }

        private void OnWindowOpening(EventProperties eventProperties)
        {
            WindowState = EWindowState.Opening;
        }

        private void OnWindowOpened(EventProperties eventProperties)
        {
            WindowState = EWindowState.Opened;
        }

        private void OnWindowClosing(EventProperties eventProperties)
        {
            WindowState = EWindowState.Closing;
        }

        private void OnWindowClosed(EventProperties eventProperties)
        {
            WindowState = EWindowState.Closed;

            // Clearing the handlers leaves no lifecycle callbacks on the shared NUI window until
            // the next Open installs them again.
            EventHandlers[EventType.WindowOpening] = null;
            EventHandlers[EventType.WindowOpened] = null;
            EventHandlers[EventType.WindowClosing] = null;
            EventHandlers[EventType.WindowClosed] = null;
        }

        #region IWindow Members

        /// <summary>
        ///     The window's current state.
        /// </summary>
        protected EWindowState WindowState
        {
            get { return m_eWindowState; }

            private set
            {
                // The event fires only on a real change, with the old state first and the new
                // state second.
                if (m_eWindowState == value)
                    return;

                EWindowState o = m_eWindowState;
                m_eWindowState = value;

                if (WindowStateChanged != null)
                    WindowStateChanged.Invoke(o, m_eWindowState);
            }
        }

        /// <summary>
        ///     Whether the window is open (after opening process has completed).
        /// </summary>
        public bool IsOpen { get; private set; }

        /// <summary>
        ///     Whether the window is open, but currently hidden.
        /// </summary>
        public bool IsHidden { get; private set; }

        /// <summary>
        ///     The window's event handlers.
        /// </summary>
        protected Dictionary<EventType, NuiEventHandler> EventHandlers
        {
            // Reads from the shared NUI window, so changes affect every wrapper cached under the
            // same name and layer.
            get { return m_NUIWindow.EventHandlers; }
        }

        /// <summary>
        ///     The window's name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        ///     The UI class that manages the window.
        /// </summary>
        public T UI { get; private set; }

        #endregion

        #region Achievement ForceClick

        /// <summary>
        /// Keys are comma-separated control paths relative to the window name; values are
        /// substrings looked for in force-click paths.
        /// </summary>
        private Dictionary<string, string> m_dAchievementHighlightMap;
        protected Dictionary<string, string> AchievementHighlightMap { get { return m_dAchievementHighlightMap; } set { m_dAchievementHighlightMap = value; } }
        protected bool IsUnderGuideForceClick { get { return m_bIsunderGuideForceClick; } set { m_bIsunderGuideForceClick = value; } }
        protected virtual void TrySetAchievementForceClickEnabledState(bool _bForceEnableIfNoForceClick = false)
        {
            if (m_bIsunderGuideForceClick && (m_aAchievementForceClickPaths != null) && (m_aAchievementForceClickPaths.Count > 0))
            {
                foreach (var kvp in m_dAchievementHighlightMap)
                {
                    // Check if any of ForceClickPaths fit this.
                    var bEnabled = false;
                    foreach (var sForceClickPath in m_aAchievementForceClickPaths)
                    {
                        // An empty or null value never matches, so that entry's buttons are
                        // disabled while force click is active.
                        if (!string.IsNullOrEmpty(kvp.Value))
                        {
                            if (sForceClickPath.Contains(kvp.Value))
                            {
                                // Still enabled.
                                bEnabled = true;
                                break;
                            }
                        }
                    }

                    // Enabled or disable them.
                    NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
                    {
                        foreach (var kvpNames in kvp.Key.Split(','))
                        {
                            // Each key part is trimmed and appended to Name to form the full
                            // control path.
                            var btn = factory.Create<ButtonProxy>(Name + kvpNames.Trim());
                            btn.Enabled = bEnabled;
                        }
                    });
                }
            }
            else
            {
                // Enable all.
                if (_bForceEnableIfNoForceClick)
                {
                    // Entries are enabled regardless of their values, undoing any earlier
                    // disabling.
                    foreach (var kvp in m_dAchievementHighlightMap)
                    {
                        NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
                        {
                            foreach (var kvpNames in kvp.Key.Split(','))
                            {
                                var btn = factory.Create<ButtonProxy>(Name + kvpNames.Trim());
                                btn.Enabled = true;
                            }
                        });
                    }
                }
            }
        }

        #endregion
    }
}
