/*
 * Shows the popup after devices were linked, with a label asking whether to keep playing under the
 * own player's name. The load-game button closes it, opens the account options window and, through
 * that window's callback, the connect-devices window in the ConnectionSuccess context. The close
 * and continue buttons and the back key only close it. Open and Close register and deregister the
 * window with the back-button controller.
 */
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SyraLin.Util;
using SyraLin.Localization;
using Frontend.Data;

namespace Frontend.UI.Windows.AccountLinking
{
    public class ConnectDevicesSuccessWindow : Window<MainUI>, IBtnBackBehaviour
    {
        public ConnectDevicesSuccessWindow(MainUI _UI)
            : base(_UI, "GUI/AccountLinking/ConnectDevicesSuccessWindow.raw.nui", EWindowLayer.Popup2)
        {
            this.EventHandlers[Magma.NUI.Events.EventType.ControlClicked] = OnControlClicked;
        }

        public static void PreloadElements(PreloadTracker _tracker)
        {
            Window<MainUI>.AddTemplate(_tracker, "GUI/AccountLinking/ConnectDevicesSuccessWindow.raw.nui");
        }

        public void Open()
        {
            // register btn back behaviour
            Frontend.Helper.BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);

            Open(false);
            UpdateLayout();
        }

        private void Close()
        {
            // deregister btn back behaviour
            Frontend.Helper.BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);

            Close(false);
        }

        void IBtnBackBehaviour.OnBtnBackPressed()
        {
            Close();
        }

        private void OnControlClicked(EventProperties _eventProperties)
        {
            switch (_eventProperties.SourceName)
            {
                case "btnLoadGame":
                    {
                        Close();

                        // MainUI is read once into a local, so the callback uses the same instance
                        // when it runs later.
                        MainUI Ui = Application.Instance.MainUI;
                        Ui.OpenAccountOptionsWindow(() =>
                        {
                            Ui.OpenConnectDevicesWindow(EDeviceContext.ConnectionSuccess, null);
                        });

                        break;
                    }
                // Both buttons share the same behavior: they close the window and nothing more.
                case "btnClose":
                case "btnContinue":
                    {
                        Close();
                        break;
                    }
            }
        }

        private void UpdateLayout()
        {
            // Without an own player, an empty name is inserted into the translated text.
            string sPlayerName = "";
            if (DataManager.OwnPlayer != null)
            {
                sPlayerName = DataManager.OwnPlayer.Name;
            }
            
            string sDescriptionContinue = Localization.TranslateFormat("Do you want to continue playing as PlayerName?", sPlayerName);

            NuiManager.Instance.SendUpdate(factory =>
            {
                LabelProxy lblDescriptionContinue = factory.Create<LabelProxy>(string.Format("{0}@lblDescriptionContinue", Name));
                lblDescriptionContinue.Text = sDescriptionContinue;
            });
        }
    }
}
