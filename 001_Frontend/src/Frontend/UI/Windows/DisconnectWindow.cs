/*
 * Shows a system-information window whose only handled control, btnDisconnect, closes the data
 * socket through DataManager. The click handler is set in the constructor, so it stays in place
 * for the window's whole lifetime rather than per open. Open and Close only forward to the base
 * window.
 */
using Frontend.Data;
using SyraLin.Util;
using Frontend.UI;
using Magma.NUI;
using Magma.NUI.Events;

namespace Frontend.UI.Windows
{
#region DisconnectWindow
    internal class DisconnectWindow : Window<IntroUI>
    {
        public DisconnectWindow (IntroUI _UI) : base (_UI, @"GUI/DisconnectWindow.raw.nui", EWindowLayer.SystemInformation, string.Empty, true)
        {
            EventHandlers[EventType.ControlClicked] = OnButtonClicked;
        }

        public static void PreloadElements (SyraLin.Util.PreloadTracker _tracker)
        {
            AddTemplate(_tracker, @"GUI/DisconnectWindow.raw.nui");
        }

        public void Open ()
        {
            Open(false);
        }

        public void Close()
        {
            Close(true);
        }

        private void OnButtonClicked (EventProperties _eventProperties)
        {
            switch (_eventProperties.SourceName)
            {
                case "btnDisconnect":
                {
                    // The window does not close itself here.
                    DataManager.CloseSocket();
                    break;
                }
            }
        }
    }
#endregion
}
