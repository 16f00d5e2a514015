/*
 * Shows a popup list of choices and reports the picked one through a callback. Open stores the
 * title, item names, localize flag and callback, registers the back-button handler and pushes
 * every row to the list box. Each visible-items change repeats that full refresh. Clicking a row
 * passes the row's untranslated name to the callback and closes the popup, while the close and
 * back buttons close it without calling the callback.
 */
using SyraLin.Util;
namespace Frontend.UI.Windows
{
    public class FilterPopupWindow : Window<MainUI>, IBtnBackBehaviour
    {
      
        private string m_sTitle;
        private string[] m_ItemNames;
        private System.Action<string> m_OnClickCallback;
        private bool m_bLocalize;

        public FilterPopupWindow(MainUI _UI)
            : base (_UI, "GUI/Options/FilterPopupWindow.raw.nui", EWindowLayer.Popup1)
        {
            // Handlers are set once here, so they serve every later Open of this instance.
            EventHandlers[Magma.NUI.Events.EventType.ControlClicked] = OnButtonClicked;
            EventHandlers[Magma.NUI.Events.EventType.VisibleItemsChanged] = OnVisibleItemsChanged;
        }

        public static void PreloadElements(PreloadTracker _tracker)
        {
            AddTemplate(_tracker, "GUI/Options/FilterPopupWindow.raw.nui", false);
        }

        public void Open(string _sTitle, string[] _ItemNames, bool _bLocalize, System.Action<string> _onClickCallback)
        {
            // Register Back-Button-Behaviour
            Frontend.Helper.BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);
            m_sTitle = _sTitle;
            m_ItemNames = _ItemNames;
            m_OnClickCallback = _onClickCallback;
            m_bLocalize = _bLocalize;
            UpdateItemsList(m_bLocalize);
            Open(true);
        }

        private void UpdateItemsList(bool _bLocalize)
        {
            Magma.NUI.NuiManager.Instance.SendUpdate((_factory) =>
            {
                var lblTitle =_factory.Create<Magma.NUI.Proxy.LabelProxy>(Name + "@lblTitle");
                lblTitle.Text = m_sTitle;

                var gridBoxProxy = _factory.Create<Magma.NUI.Proxy.VirtualListBoxProxy>(Name + "@PopupItems");
                // Every row is written on each call, not only the visible ones, and an empty array
                // gives zero items.
                gridBoxProxy.ItemCount = m_ItemNames.Length;
                for(int i = 0; i < m_ItemNames.Length; i++)
                {
                    string sItemName = m_ItemNames[i];

                    var lblText = gridBoxProxy.GetItem<Magma.NUI.Proxy.LabelProxy>(i, "lblText");
                    if (_bLocalize)
                    {
                        // Only the label is translated; the button tag below keeps the raw name.
                        lblText.Text = SyraLin.Localization.Localization.DynamicTranslate(sItemName);
                    }
                    else
                    {
                        lblText.Text = sItemName;
                    }
                    var btn = gridBoxProxy.GetItem<Magma.NUI.Proxy.ButtonProxy>(i, "button");
                    // The raw name is stored in the tag so OnButtonClicked can hand it to the
                    // callback unchanged, even when labels are localized.
                    btn.Tag = sItemName;
                }
            });
        }

        private void OnVisibleItemsChanged(Magma.NUI.Events.EventProperties _eventProperties)
        {
            UpdateItemsList(m_bLocalize);
        }

        private void Close()
        {
            // Deregister Back-Button-Behaviour
            Frontend.Helper.BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
            Close(false);
        }

        void IBtnBackBehaviour.OnBtnBackPressed()
        {
            Close();
        }

        private void OnButtonClicked(Magma.NUI.Events.EventProperties _eventProperties)
        {
            if (_eventProperties.SourceName == "btnClose")
            {
                Close();
            }
            else if (_eventProperties.SourceName == "button")
            {
                var buttonData = (Magma.NUI.Events.ButtonEventData)_eventProperties.Data;
				// The callback runs before Close, while the popup is still registered for the back
				// button.
				m_OnClickCallback.Invoke(buttonData.Tag);
                Close();
            }
        }  
    }
}
