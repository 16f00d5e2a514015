/*
 * Lets the player pick which kind of device to link from the main UI. Each device button closes
 * this window and opens the connect-devices window with a matching EDeviceContext and a null
 * second argument. The back button and the back key both return to the global options window,
 * while the close button only closes. Open registers with the back-button controller and Close
 * deregisters, so every exit path that goes through Close keeps that registration balanced.
 * UpdateLayout sets one switch per device type to show or hide its option.
 */
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SyraLin.Util;
using SyraLin.Localization;

namespace Frontend.UI.Windows.AccountLinking
{
    public class ConnectDevicesSelectionWindow : Window<MainUI>, IBtnBackBehaviour
    {
        public ConnectDevicesSelectionWindow(MainUI _UI)
            : base(_UI, "GUI/AccountLinking/ConnectDevicesSelectionWindow.raw.nui", EWindowLayer.Popup2)
        {
            this.EventHandlers[Magma.NUI.Events.EventType.ControlClicked] = OnControlClicked;
        }

        public static void PreloadElements(PreloadTracker _tracker)
        {
            Window<MainUI>.AddTemplate(_tracker, "GUI/AccountLinking/ConnectDevicesSelectionWindow.raw.nui");
        }

        public void Open()
        {
            // register btn back behaviour
            Frontend.Helper.BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);

            Open(false);
            UpdateLayout();
        }

        /// <summary>
        /// Public here, so other code can close this window directly. Every click path calls it
        /// before opening the next window.
        /// </summary>
        public void Close()
        {
            // deregister btn back behaviour
            Frontend.Helper.BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);

            Close(false);
        }

        /// <summary>
        /// The back key behaves like btnBack, not like btnClose: it also reopens the global
        /// options.
        /// </summary>
        void IBtnBackBehaviour.OnBtnBackPressed()
        {
            Close();
            Application.Instance.MainUI.OpenGlobalOptionsWindow();
        }

        private void OnControlClicked(EventProperties _eventProperties)
        {
            switch (_eventProperties.SourceName)
            {
                case "btnClose":
                    {
                        Close();
                        break;
                    }
                case "btnBack":
                    {
                        Close();
                        Application.Instance.MainUI.OpenGlobalOptionsWindow();
                        break;
                    }
                // Each device button differs only in the EDeviceContext it passes on.
                case "btnOtherDevices":
                    {
                        Close();
                        Application.Instance.MainUI.OpenConnectDevicesWindow(EDeviceContext.ConnectToOther, null);
                        break;
                    }
                case "btnAppleDevices":
                    {
                        Close();
                        Application.Instance.MainUI.OpenConnectDevicesWindow(EDeviceContext.ConnectToApple, null);
                        break;
                    }
                case "btnAndroidDevices":
                    {
                        Close();
                        Application.Instance.MainUI.OpenConnectDevicesWindow(EDeviceContext.ConnectToAndroid, null);
                        break;
                    }
            }
        }

        /// <summary>
        /// Each switch gets index 0 when its option is shown and 1 otherwise.
        /// </summary>
        private void UpdateLayout()
        {
            bool bShowAppleDevices = true;
            bool bShowAndroidDevices = true;

            // Feature blocking until feature is fully implemented.
            {
                // This block runs unconditionally, so the Apple switch always ends at index 1 and
                // the Android switch at 0.
                bShowAppleDevices = false;
            }


            NuiManager.Instance.SendUpdate(factory =>
            {
                SwitchProxy Device_1 = factory.Create<SwitchProxy>(string.Format("{0}@swtAppleDevices", Name));
                Device_1.CurrentIndex = bShowAppleDevices ? 0 : 1;

                SwitchProxy Device_2 = factory.Create<SwitchProxy>(string.Format("{0}@swtAndroidDevices", Name));
                Device_2.CurrentIndex = bShowAndroidDevices ? 0 : 1;
            });
        }
    }
}
