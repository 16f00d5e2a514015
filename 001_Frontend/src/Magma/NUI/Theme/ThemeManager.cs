/*
 * Singleton that holds an ordered collection of themes and resolves names to colors, fonts,
 * texture paths, alignments, flags, sounds and template nodes. Every lookup searches from the last
 * theme to the first, so a later theme overrides an earlier one that uses the same name. A lookup
 * that misses returns a default and reports the name to s_LastReferenceCheckedNode when that node
 * is set. Changing the Themes collection calls RefreshThemes. In Tool mode, that call enqueues a
 * single RefreshThemesAction on NuiManager, which runs ThemeUpdate on every template node and on
 * the root window.
 */
using System.Xml.Schema;
using System.Xml.Serialization;
using Newtonsoft.Json;
using System;
using Magma.NUI.Theme;
using SyraLin.Math;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Drawing;

namespace Magma.NUI.Theme
{
    public class ThemeManager
    {
        /// <summary>
        /// Holds the singleton instance of the <see cref="ThemeManager"/> class if
        /// the <see cref="Instance"/> property was called at least once.
        /// </summary>
        static private ThemeManager s_Instance = null;
        /// <summary>
        /// Gets the singleton <see cref="ThemeManager"/> instance.
        /// </summary>
        static public ThemeManager Instance
        {
            get
            {
                // Created lazily on first read; after ResetStatics, the next read builds a fresh
                // manager with an empty Themes collection.
                if (s_Instance == null) s_Instance = new ThemeManager();
                return s_Instance;
            }
        }

        // holds all custom themes
        public ObservableCollection<Theme> Themes;
        /// <summary>
        /// Set while RefreshThemesAction runs, so that refresh requests raised during the update
        /// return at once.
        /// </summary>
        private bool m_bRefreshingThemes = false;

        /// <summary>
        /// Raised at the end of RefreshThemesAction; the event below is raised when a refresh is
        /// enqueued.
        /// </summary>
        private event EventHandler OnThemesRefreshed;
        private event EventHandler OnThemesRefreshEnqueued;

        /// <summary>
        /// Determines if a refresh-themes action is currently enqueued
        /// </summary>
        private bool m_bIsRefreshThemesEnqueued = false;
        /// <summary>
        /// When true, RefreshThemes returns without doing anything.
        /// </summary>
        internal bool PreventThemeRefresh { get; private set; }

        public ThemeManager()
        {
            Themes = new ObservableCollection<Theme>();
            Themes.CollectionChanged += new NotifyCollectionChangedEventHandler(ThemesCollectionChanged);
        }

        /// <summary>
        /// Any add, remove or replace in Themes requests a refresh.
        /// </summary>
        private void ThemesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RefreshThemes();
        }
        
        /// <summary>
        /// This node is always set before a node is trying to resolve a reference and
        /// automatically reset every update.
        /// </summary>
        static public Node s_LastReferenceCheckedNode = null;

        /// <summary>
        /// Refreshes the themes using the NuiManager and updates each UI template theme references.
        /// </summary>
        public void RefreshThemes()
        {
            // Outside Tool mode this method returns without enqueuing anything.
            if (PreventThemeRefresh)
                return;

            // currently refreshing
            if (m_bRefreshingThemes)
                return;
            
            if (NuiManager.s_eMode == NuiManager.EMode.Tool)
            {
                // refresh is already enqueued in window
                if (m_bIsRefreshThemesEnqueued)
                    return;

                if (OnThemesRefreshEnqueued != null)
                    OnThemesRefreshEnqueued(this, EventArgs.Empty);

                // enqueue refresh theme action so root window is triggered
                NuiManager.Instance.EnqueueAction(RefreshThemesAction);
                // The flag keeps any further requests from enqueuing a second action before the
                // first one runs.
                m_bIsRefreshThemesEnqueued = true;
            }
        }

        private void RefreshThemesAction()
        {
            if (NuiManager.s_eMode == NuiManager.EMode.Tool)
            {
                // Cleared first, so that a refresh requested during this update can enqueue a new
                // action.
                m_bIsRefreshThemesEnqueued = false;
            }

            // return if already refreshing
            if (m_bRefreshingThemes)
                return;

            // defensive barrier for refreshes
            m_bRefreshingThemes = true;

            // apply to all UITemplates
            foreach (var theme in Themes)
            {
                // Template nodes are updated first and the root window after them.
                foreach (var templateNode in theme.UITemplateNodes.Values)
                {
                    templateNode.ThemeUpdate();
                }
            }

            // update root window
            var nuiManager = NuiManager.Instance;
            if(nuiManager != null && nuiManager.RootWindow != null)
            {
                nuiManager.RootWindow.ThemeUpdate();
            }

            // inform listeners
            if (OnThemesRefreshed != null)
                OnThemesRefreshed(this, EventArgs.Empty);

            // Only after this reset can a later RefreshThemesAction do its work again.
            m_bRefreshingThemes = false;
        }

        internal System.Drawing.Color GetColorByName(string name)
        {
            // Opaque white is the result when no theme defines the name.
            Color result = System.Drawing.Color.FromArgb(255, 255, 255, 255);
            bool bFound = false;
            // The search runs from the last theme backwards, so the most recently added theme
            // wins.
            for (int i = Themes.Count - 1; i >= 0; i--)
            {
                Theme t = Themes[i];
                Color value;
                if (t.Colors.TryGetValue(name, out value))
                {
                    result = value;
                    bFound = true;
                    break;
                }
            }

            if (s_LastReferenceCheckedNode != null && !bFound)
            {
                s_LastReferenceCheckedNode.MissingReference(string.Format("Color: {0}", name));
            }

            return result;
        }

        public string GetTexturePath(string name)
        {
            string result = string.Empty;

            for (int i = Themes.Count - 1; i >= 0; i--)
            {
                Theme t = Themes[i];
                if (t.TextureTemplates.TryGetValue(name, out result))
                {
                    // Example: a BasePath of "Themes/Base" and an entry of "icons/star.png" give
                    // "Themes/Base/icons/star.png".
                    return t.BasePath + "/" + result;
                }
            }

            if (s_LastReferenceCheckedNode != null)
            {
                s_LastReferenceCheckedNode.MissingReference(string.Format("Texture path: {0}", name));
            }

            // Null tells callers such as CreateTextLayouter to leave the image out.
            return null;
        }

        internal Font GetFontByName(string name)
        {
            Font result = null;

            for (int i = Themes.Count - 1; i >= 0; i--)
			{
				Theme t = Themes[i];
                // The search stops at the first theme that has the name, counting from the back;
                // null is returned when none has it.
                if (result == null && t.Fonts.TryGetValue(name, out result))
				{
					break;
				}
			}

            if (s_LastReferenceCheckedNode != null && result == null)
            {
                s_LastReferenceCheckedNode.MissingReference(string.Format("Font: {0}", name));
            }

            return result;
        }

		internal Vector2 GetAlignmentByName(string name)
		{
			// A missing alignment gives the center point (0.5, 0.5).
			Vector2 result = new Vector2 (0.5f, 0.5f);
			bool bFound = false;
			for (int i = Themes.Count - 1; i >= 0; i--)
			{
				Theme t = Themes[i];
				Vector2 value;
				if (t.Alignments.TryGetValue(name, out value))
				{
					result = value;
					bFound = true;
					break;
				}
			}

            if (s_LastReferenceCheckedNode != null && !bFound)
            {
                s_LastReferenceCheckedNode.MissingReference(string.Format("Alignment: {0}", name));
            }

			return result;
		}

        internal ETextAlignment GetTextAlignmentByName(string name)
        {
            // Missing names are reported to the last checked node, if one is set.
            ETextAlignment result = ETextAlignment.Left;
            bool bFound = false;
            for (int i = Themes.Count - 1; i >= 0; i--)
            {
                Theme t = Themes[i];
                if (t.TextAlignments.TryGetValue(name, out result))
                {
                    bFound = true;
                    break;
                }
            }

            if (s_LastReferenceCheckedNode != null && !bFound)
            {
                s_LastReferenceCheckedNode.MissingReference(string.Format("Text alignment: {0}", name));
            }

            return result;
        }

		internal bool GetFlagByName(string name)
		{
			// A missing flag reads as false.
			bool result = false;
			bool bFound = false;
			for (int i = Themes.Count - 1; i >= 0; i--)
			{
				Theme t = Themes[i];
				if (t.Flags.TryGetValue(name, out result))
				{
					bFound = true;
					break;
				}
			}

            if (s_LastReferenceCheckedNode != null && !bFound)
            {
                s_LastReferenceCheckedNode.MissingReference(string.Format("Flag: {0}", name));
            }

			return result;
		}

        internal Node GetReferenceNodeByName(string name)
        {
			// Locks on the manager itself around the search and the copy.
			lock (this)
			{
                bool bFound = false;
                Node result = null;
                for (int i = Themes.Count - 1; i >= 0; i--)
                {
                    Theme t = Themes[i];

                    // Nodes are matched by Node.Name, not by dictionary key; the first match in
                    // the latest theme is used.
                    foreach (var node in t.UITemplateNodes.Values)
                    {
                        if (node.Name == name)
                        {
                            result = node;
                            bFound = true;
                            break;
                        }
                    }

                    if (bFound)
                        break;
                }

                if (result == null)
                {
                    if (s_LastReferenceCheckedNode != null)
                    {
                        s_LastReferenceCheckedNode.MissingReference(string.Format("Reference node: {0}", name));
                    }

                    return null;
                }
                else
                {
                    // Game mode builds the result with ReferenceClone and any other mode with
                    // DeepCopy; Initialize is then called on that result before it is returned.
                    if (NuiManager.s_eMode == NuiManager.EMode.Game)
                    {
                        // create reference copy
                        result = result.ReferenceClone();
                    }
                    else
                    {
                        // create deep copy
                        result = result.DeepCopy();
                    }

                    result.Initialize();
                    return result;
                }
			}
        }

        internal Sound GetSoundByName(string name)
        {
            // Null is returned when no theme has the sound.
            Sound result = null;

            for (int i = Themes.Count - 1; i >= 0; i--)
            {
                Theme t = Themes[i];
                if (t.Sounds.TryGetValue(name, out result))
                {
                    break;
                }
            }

            if (s_LastReferenceCheckedNode != null && result == null)
            {
                s_LastReferenceCheckedNode.MissingReference(string.Format("Sound: {0}", name));
            }

            return result;
        }

        /// <summary>
        /// Resets the static state of the <see cref="ThemeManager"/>.
        /// </summary>
        public static void ResetStatics()
        {
            // Clears both statics, so the next Instance read builds a new manager with no themes.
            s_LastReferenceCheckedNode = null;
            s_Instance = null;
        }

        /// <summary>
        /// Called by Frontend.VersionManager on a build switch: the static fields get their
        /// initial values.
        /// </summary>
        internal static void VersionChangeReset()
        {
            ResetStatics();
        }

        /// <summary>
        /// Nothing to rebuild: there is no static constructor and the instance is created on the
        /// first Instance read.
        /// </summary>
        internal static void VersionChangeRestart()
        {
        }

        /// <summary>
        /// Nothing to initialize, for the same reason as the restart hook above.
        /// </summary>
        internal static void VersionChangeInit()
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
        public static void IncrementResetCounter()
        {
            // The MethodImpl flags keep the runtime from inlining or optimizing this method, so
            // each call performs the increment as a separate call.
            Frontend.VersionManager.ResetCounter++;
        }
    }
}
