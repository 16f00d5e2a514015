/*
 * Shows a modal message with OK and close buttons on the system-information layer and passes the
 * user's choice to a stored callback. Open registers the window for back-button handling and
 * routes control clicks to OnButtonClicked. It then fills the title and message labels in one NUI
 * update and opens the window modally. Every exit goes through the private Close, which undoes
 * both hooks. OK reports true; the close button, the back button and ForceClose report false;
 * CloseNoCallback closes without reporting.
 */
using System;
using Frontend.Helper;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SyraLin.Util;

namespace Frontend.UI.Windows
{
    public class MessageConfirmationWindow<T> : Window<T>, IBtnBackBehaviour where T : Frontend.UI.UI
    {
        /// <summary>
        /// Replaced on each Open, so reopening the window redirects the result to the newest
        /// caller.
        /// </summary>
        Action<bool> m_Callback;

        public MessageConfirmationWindow(T _UI)
            : base(
                _UI,
                "GUI/MessageConfirmationWindow.raw.nui",
                EWindowLayer.SystemInformation, "", true)
        {
        }

        public static void PreloadElements(PreloadTracker _tracker)
        {
            AddTemplate(_tracker, "GUI/MessageConfirmationWindow.raw.nui", false);
        }

        public void Open(string _title, string _message, Action<bool> _callback)
        {
            //register button back
            BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);
            // Assigned through the indexer, so a repeated Open replaces the handler rather than
            // adding a second one.
            EventHandlers[EventType.ControlClicked] = OnButtonClicked;

            NuiManager.Instance.SendUpdate(factory =>
            {
                LabelProxy lblTitle = factory.Create<LabelProxy>(Name + "@lblTitle");
                lblTitle.Text = _title;

                LabelProxy lblMessage = factory.Create<LabelProxy>(Name + "@lblMessage");
                lblMessage.Text = _message;
            }
            );
            m_Callback = _callback;
            OpenModal(false);
        }

        /// <summary>
        /// Closes without reporting a result, for callers that dismiss the window themselves.
        /// </summary>
        public void CloseNoCallback()
        {
            if (IsOpen)
            {
                Close();
            }
        }

        public void ForceClose()
        {
            if (IsOpen)
            {
                // Closes before reporting, so a callback that reopens the window registers again
                // after the old registration was removed.
                Close();
                m_Callback(false);
            }
        }

        // Implement interface IBtnBackBehaviour
        void IBtnBackBehaviour.OnBtnBackPressed()
        {
            Close();
            m_Callback(false);
        }

        private void OnButtonClicked(EventProperties _eventProperties)
        {
            switch (_eventProperties.SourceName)
            {
                case "btnOk":
                    {
                        Close();
                        m_Callback(true);
                    }
                    break;
                case "btnClose":
                    {
                        Close();
                        m_Callback(false);
                    }
                    break;
            }
        }

        /// <summary>
        /// Removing the back-button registration and the click handler here stops a closed window
        /// from reacting to later clicks or back presses.
        /// </summary>
        private void Close()
        {
            BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
            EventHandlers[EventType.ControlClicked] = null;
            Close(false);
        }

    }
}
