/*
 * Manages one bar of a unit bar window: bar id 0 or 1 selects the list box node lstBar0 or lstBar1
 * under the parent window, and any other id fails when indexing the path array. m_aButton holds
 * the button objects in the same order as the list box children, so a position is both a list
 * index and a slot in the UI. CreateButtonListBox builds that list and its UI in one update; Clear
 * empties both. Visibility and HideAllButtonsExcept drive each button's Visible flag.
 */
using System.Collections.Generic;
using Magma.NUI;
using Magma.NUI.Proxy;
using System.Linq;

namespace Frontend.UI.Windows.Combat.UnitBarWindow
{
    public class BarControl
    {
        /// <summary>
        /// None and PartiallyVisible are stored only as state; Visible and Hidden are the values
        /// that push visibility to every button.
        /// </summary>
        public enum EBarVisibility
        {
            None,
            Visible,
            Hidden,
            PartiallyVisible
        }

        /// <summary>
        /// Indexed by m_iBarId to build this bar's list box path.
        /// </summary>
        readonly private string[] NODE_PATHS_BARS = new string[] { "lstBar0", "lstBar1" };
        private UnitBarWindow m_wndParent;
        private List<UnitBarButtonBaseClass> m_aButton = new List<UnitBarButtonBaseClass>();
        private EBarVisibility m_eBarVisibility = EBarVisibility.None;
        private int m_iBarId;

        public BarControl(UnitBarWindow _wndParent, int _iBarId)
        {
            m_wndParent = _wndParent;
            m_iBarId = _iBarId;
        }

        /// <summary>
        /// Clears each button before dropping it, then empties the list box children so the UI
        /// matches the empty list.
        /// </summary>
        public void Clear()
        {
            foreach (UnitBarButtonBaseClass button in m_aButton)
            {
                button.Clear();
            }
            m_aButton.Clear();
            NuiManager.Instance.SendUpdate(_factory =>
            {
                ListBoxProxy list = _factory.Create<ListBoxProxy>(string.Format("{0}.{1}@", m_wndParent.Name, NODE_PATHS_BARS[m_iBarId]));
                list.Children = new List<ListBoxChild>();
            });
        }

        /// <summary>
        /// Creates the horizontal listbox for this bar
        /// </summary>        
        /// <param name="_aButtonData">List with the initialization data of the buttons</param>
        public void CreateButtonListBox(List<ButtonInitializeData> _aButtonData)
        {
            // Each data entry is stamped with this bar's id, its index and a display level from
            // the parent before its button is built, so a button knows its slot when it creates
            // its UI.
            int iButtonPosition;
            for (iButtonPosition = 0; iButtonPosition < _aButtonData.Count; iButtonPosition++)
            {
                ButtonInitializeData data = _aButtonData[iButtonPosition];
                data.iBarId = m_iBarId;
                data.iButtonPosition = iButtonPosition;
                data.iLevel = m_wndParent.GetDisplayLevelForButton(data);
                m_aButton.Add(UnitBarButtonBaseClass.CreateData(data, ListLayoutPath, m_wndParent, false));
            }

            string sNodeFullPath = ListLayoutPath;
            NuiManager.Instance.SendUpdate(_factory =>
            {
                ListBoxProxy list = _factory.Create<ListBoxProxy>(string.Format("{0}@", sNodeFullPath));

                List<System.Tuple<ListBoxChild, System.Action<ProxyFactory>>> buttons = new List<System.Tuple<ListBoxChild, System.Action<ProxyFactory>>>();
                // Reads m_aButton[0..Count-1] by data index, so the bar is expected to be empty
                // (for example after Clear) before this runs. Children are assigned before each
                // button's setup action runs on the same factory, so those actions address
                // elements that already exist.
                for (int i = 0; i < _aButtonData.Count; i++)
                {
                    buttons.Add(m_aButton[i].CreateUIElement());
                }

                List<ListBoxChild> children = new List<ListBoxChild>();
                children.AddRange(from t in buttons select t.Item1);
                list.Children = children;

                foreach (System.Tuple<ListBoxChild, System.Action<ProxyFactory>> t in buttons)
                {
                    t.Item2.Invoke(_factory);
                }
            });

            // Runs after the layout update has been queued.
            foreach (var button in m_aButton)
            {
                button.OnLayoutCreated();
            }
        }

        /// <summary>
        /// Shows just the given button and hides all other buttons in this bar
        /// </summary>
        /// <param name="_iButtonPosition">The position of the button which should be shown</param>
        public void HideAllButtonsExcept(int _iButtonPosition)
        {
            // A bar with zero or one button is left as it is and its Visibility does not change.
            // For example, with 3 buttons and position 1, buttons 0 and 2 are hidden; an
            // out-of-range position hides all of them.
            int iButtonCount = m_aButton.Count;
            if (iButtonCount > 1)
            {
                for (int i = 0; i < iButtonCount; i++)
                {
                    if (i == _iButtonPosition)
                    {
                        m_aButton[i].Visible = true;
                    }
                    else
                    {
                        m_aButton[i].Visible = false;
                    }
                }
                Visibility = EBarVisibility.PartiallyVisible;
            }
        }

        public UnitBarButtonBaseClass GetButtonByPosition(int _iPosition)
        {
            return m_aButton[_iPosition];
        }

        /// <summary>
        /// The position must already exist in the list, which throws otherwise. The button is
        /// re-addressed to this bar and slot, resized and laid out; every type except a reorder
        /// frame is then marked opened.
        /// </summary>
        public void SetButtonAtPosition(int _iButtonPosition, UnitBarButtonBaseClass _button)
        {
            m_aButton[_iButtonPosition] = _button;
            _button.UpdateIdentifier(ListLayoutPath, m_iBarId, _iButtonPosition);
            _button.FireSizeChange();
            _button.OnLayoutCreated();
            if (_button.Type != EUnitBarButtonItemType.ReorderButtonFrame)
            {
                _button.IsOpened = true;
            }
        }

        public List<UnitBarButtonBaseClass> Buttons
        {
            get
            {
                return m_aButton;
            }
        }

        public EBarVisibility Visibility
        {
            get
            {
                return m_eBarVisibility;
            }
            set
            {
                // Setting the same value again is ignored, so buttons changed individually are not
                // reset.
                if (m_eBarVisibility == value)
                {
                    return;
                }
                m_eBarVisibility = value;

                bool? isVisible = null;
                switch (m_eBarVisibility)
                {
                    case EBarVisibility.Visible:
                        isVisible = true;
                        break;
                    case EBarVisibility.Hidden:
                        isVisible = false;
                        break;
                }
                if (isVisible != null)
                {
                    foreach (var button in m_aButton)
                    {
                        //Don't show reorder frames in ReorderMode
                        if (button.Type == EUnitBarButtonItemType.ReorderButtonFrame && (bool)isVisible == true &&
                            m_wndParent.AllowReorderFramesShown == false)
                        {
                            button.Visible = false;
                        }
                        else
                        {
                            button.Visible = isVisible.Value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For a parent named "W" and bar 1 this gives "W.lstBar1"; Clear and CreateButtonListBox
        /// append "@" to address the list box itself.
        /// </summary>
        public string ListLayoutPath
        {
            get
            {
                return string.Format("{0}.{1}", m_wndParent.Name, NODE_PATHS_BARS[m_iBarId]);
            }
        }

        /// <summary>
        /// Holder of BarControl's cached delegates for VersionManager; nothing is kept in source form.
        /// </summary>
        internal static class StaticState
        {
            /// <summary>
            /// No static state: nothing to clear on a version change.
            /// </summary>
            internal static void VersionChangeReset()
            {
            }
        }
    }
}
