/*
 * Builds a row of tab buttons under one list box node and tracks which button is selected. Tabs
 * are registered with AddTab before Init. Init sends one UI update that creates the list box, lays
 * out every button, selects the first tab and initialises each button. Clicks forwarded from the
 * parent window are matched to a tab id by node path and button name. SetActiveTab then moves the
 * selection, refreshes all button layouts and raises ActiveTabChanged with the new id.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;

#endregion

namespace Frontend.UI.Components
{
    public class TabBar
    {
        public event Changed<int> ActiveTabChanged;

        private readonly List<TabButton> m_aTabButton;
        private TabButton m_ActiveTabButton;
        private readonly string m_sFullNodePath;

        /// <param name="_sParentNodePath">eg RxCanvas.Frame.FixedContent</param>
        public TabBar(string _sParentNodePath)
        {
            // The bar always lives in a child node named lstTabBar. This full path is given to
            // every button and is matched against click sources.
            m_sFullNodePath = string.Format("{0}.{1}", _sParentNodePath, "lstTabBar");
            m_aTabButton = new List<TabButton>();
        }

        public void AddTab(int _iId, string _sTitle, int _iButtonWidth = 100, int _iButtonMarginLeft = 0)
        {
            m_aTabButton.Add(new TabButton(_sTitle, m_sFullNodePath, _iId, _iButtonWidth, _iButtonMarginLeft));
        }

        /// <summary>
        /// Adds through AddTab without any check and returns true in every case.
        /// </summary>
        public bool TryAddTab(int _iId, string _sTitle, int _iButtonWidth = 100, int _iButtonMarginLeft = 0)
        {
            AddTab(_iId, _sTitle, _iButtonWidth, _iButtonMarginLeft);
            return true;
        }

        public void Init()
        {
            // All proxies are created in one update, and the list box children are assigned before
            // each tab's follow-up action runs on the same factory.
            NuiManager.Instance.SendUpdate(factory =>
            {
                var lstTab = factory.Create<ListBoxProxy>(m_sFullNodePath + "@");

                var TabLayouts = new List<Tuple<ListBoxChild, Action<ProxyFactory>>>();

                foreach (TabButton tab in m_aTabButton)
                {
                    TabLayouts.Add(tab.CreateLayout());
                }

                var colList = new List<ListBoxChild>();
                colList.AddRange(TabLayouts.Select(t => t.Item1));
                lstTab.Children = colList;

                foreach (Tuple<ListBoxChild, Action<ProxyFactory>> tabLayout in TabLayouts)
                {
                    tabLayout.Item2(factory);
                }

                // The first tab is selected through the property setter rather than SetActiveTab,
                // so ActiveTabChanged is not raised during Init.
                if (m_aTabButton.Count > 0) { ActiveTabButton = m_aTabButton[0]; }

                foreach (TabButton eachTab in m_aTabButton)
                {
                    eachTab.Init();
                    eachTab.UpdateLayout();
                }
            });
        }

        public TabButton GetButtonById(int _iId)
        {
            return m_aTabButton.FirstOrDefault(q => q.Id == _iId);
        }

        /// <summary>
        /// Send an EventProperties to the tabBar, if it processes it we return true, otherwise false
        /// </summary>
        public bool OnParentWindowControlClicked(EventProperties _eventProperties)
        {
            bool consumed = false;
            int newIndex;
            // Consumes the event when the source lies under the bar's path and its name parses as
            // an integer, e.g. the name "2" selects the tab with id 2. The event counts as
            // consumed even if no tab has that id or that tab is already active.
            if (_eventProperties.SourcePath.StartsWith(m_sFullNodePath) &&
                int.TryParse(_eventProperties.SourceName, out newIndex))
            {
                SetActiveTab(newIndex);
                consumed = true;
            }
            return consumed;
        }

        public void SetActiveTab(int _iButtonId)
        {
            // Unknown ids and the tab that is already active are ignored, so listeners hear only
            // real changes.
            TabButton newTab = m_aTabButton.FirstOrDefault(q => q.Id == _iButtonId);
            if (newTab != null && newTab != ActiveTabButton)
            {
                ActiveTabButton = newTab;
                UpdateLayout();
                if (null != ActiveTabChanged)
                {
                    ActiveTabChanged(ActiveTabId);
                }
            }
        }

        public int ActiveTabId
        {
            get
            {
                // Returns -1 when no tab is active, e.g. before Init or when no tabs were added.
                int iActiveId = -1;
                if (ActiveTabButton != null)
                {
                    iActiveId = ActiveTabButton.Id;
                }
                return iActiveId;
            }
        }

        private TabButton ActiveTabButton
        {
            get { return m_ActiveTabButton; }
            set
            {
                // Deselects the old button before selecting the new one, so this setter leaves at
                // most one button marked as selected.
                if (m_ActiveTabButton == value)
                {
                    return;
                }

                if (m_ActiveTabButton != null)
                {
                    m_ActiveTabButton.IsSelected = false;
                }

                if (value != null)
                {
                    value.IsSelected = true;
                }

                m_ActiveTabButton = value;
            }
        }

        private void UpdateLayout()
        {
            foreach (TabButton tabButton in m_aTabButton)
            {
                tabButton.UpdateLayout();
            }
        }

        /// <summary>
        /// No static state: nothing to clear on a version change.
        /// </summary>
        internal static void VersionChangeReset()
        {
        }
    }
}
