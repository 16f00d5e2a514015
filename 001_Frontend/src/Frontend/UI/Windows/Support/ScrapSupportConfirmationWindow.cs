/*
 * Shows a modal confirmation popup whose answer, ScrapSingle, ScrapAll or Cancel, goes to the
 * callback passed to Open. Open attaches the click handler and back-button handling before showing
 * the window modally. A click on a named control or a back press closes the window first and then
 * calls the callback, with Cancel for unknown names and the back button.
 */
using System;
using Magma.NUI.Events;
using Frontend.UI.Windows.Base;
using SyraLin.Localization;
using SyraLin.Util;
using Magma.NUI.Proxy;
using Magma.NUI;
using Frontend.Helper;

namespace Frontend.UI.Windows.Support
{
    public class ScrapSupportConfirmationWindow : Window<UI>, IBtnBackBehaviour
    {
        #region Members

        /// <summary>
        /// Set by Open; when it is null, the choice is dropped after the window closes.
        /// </summary>
        private Action<SupportMenuWindow.EScrapCommand> m_callback;


        #endregion


        #region Constructor + Init

        /// <summary>
        /// Both constructors load the same template on the same popup layer and differ only in the
        /// UI type they take.
        /// </summary>
        public ScrapSupportConfirmationWindow(RegionUI _UI)
            : base(
                _UI, "GUI/Support/ScrapSupportConfirmationWindow.raw.nui",
                EWindowLayer.Popup2, "",
                true)
        {}

        public ScrapSupportConfirmationWindow(BaseUI _UI)
            : base(
                _UI, "GUI/Support/ScrapSupportConfirmationWindow.raw.nui",
                EWindowLayer.Popup2, "",
                true)
        {}

        public static void PreloadElements(PreloadTracker _tracker)
        {
            AddTemplate(_tracker, "GUI/Support/ScrapSupportConfirmationWindow.raw.nui");
        }

        #endregion


        #region External interface

        public void Open(Action<SupportMenuWindow.EScrapCommand> _callback)
        {
            EventHandlers[EventType.ControlClicked] = OnButtonClicked;
            BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);

            m_callback = _callback;

            OpenModal();
        }

        public void Close()
        {
            // Makes repeated Close calls harmless, so the back-button deregistration and handler
            // reset happen at most once per open.
            if (!IsOpen)
            {
                return;
            }

            base.Close();

            // unregister window for back-button handling
			BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);

            EventHandlers[EventType.ControlClicked] = null;
        }

        #endregion

        #region IBtnBackBehaviour implementation

        void IBtnBackBehaviour.OnBtnBackPressed()
        {
			// The window is already closed when the callback runs.
			Close();

            if (m_callback != null)
            {
			    m_callback(SupportMenuWindow.EScrapCommand.Cancel);
            }
        }

        #endregion

        #region Script state handling

        private void OnButtonClicked(EventProperties _eventProperties)
        {
            // Cancel is the default, so any control name not matched below also cancels.
            var command = SupportMenuWindow.EScrapCommand.Cancel;

            // Clicks without a source name are ignored and leave the window open.
            if (string.IsNullOrEmpty(_eventProperties.SourceName))
            {
                return;
            }

            if (_eventProperties.SourceName == "btnClose")
            {
                command = SupportMenuWindow.EScrapCommand.Cancel;
            }
            else if (_eventProperties.SourceName == "btnCancel")
            {
                command = SupportMenuWindow.EScrapCommand.Cancel;
            }
            else if (_eventProperties.SourceName == "btnScrapAll")
            {
                command = SupportMenuWindow.EScrapCommand.ScrapAll;
            }
            else if (_eventProperties.SourceName == "btnScrap")
            {
                command = SupportMenuWindow.EScrapCommand.ScrapSingle;
            }

            // Closing happens before the callback, as in the back-button path.
            Close();

            if (m_callback != null)
            {
			    m_callback(command);
            }
        }

        #endregion
    }
}
