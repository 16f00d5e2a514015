/*
 * Shows an account-linking failure popup on the intro UI. Open stores the error kind and optional
 * callback, registers the window with the back-button controller, opens it, and fills the
 * description label. UpdateLayout picks a translated text for the error kind. Two of its three
 * cases insert the translated display name of the primary identity provider. The close button and
 * the back key both go through Close, which deregisters, closes the window and then runs the
 * callback if one was given.
 */
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SyraLin.Util;
using SyraLin.Localization;
using Frontend.Helper;

namespace Frontend.UI.Windows.AccountLinking
{
    public class ConnectDevicesFailWindow : Window<IntroUI>, IBtnBackBehaviour
    {
        private System.Action m_callback;
        private Frontend.Data.AccountLinking.EError m_eError;
        private string m_sErrorMsg;

        public ConnectDevicesFailWindow(IntroUI _UI)
            : base(_UI, "GUI/AccountLinking/ConnectDevicesFailWindow.raw.nui", EWindowLayer.SystemInformation)
        {
            this.EventHandlers[Magma.NUI.Events.EventType.ControlClicked] = OnControlClicked;
        }

        public static void PreloadElements(PreloadTracker _tracker)
        {
            Window<IntroUI>.AddTemplate(_tracker, "GUI/AccountLinking/ConnectDevicesFailWindow.raw.nui");
        }

        /// <summary>
        /// The fields must be set before UpdateLayout, because it reads m_eError to choose the
        /// text. A null callback is allowed and simply skipped on close.
        /// </summary>
        public void Open(Frontend.Data.AccountLinking.EError _eError, string _sErrorMsg = null, System.Action _callback = null)
        {
            // register btn back behaviour
            BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);

            m_eError = _eError;
            m_sErrorMsg = _sErrorMsg;
            m_callback = _callback;

            base.Open(false);
            UpdateLayout();
        }

        /// <summary>
        /// Close(false) resolves to the inherited bool overload, not to this method. The callback
        /// runs only after deregistration and closing, so it sees this window already gone.
        /// </summary>
        private void Close()
        {
            // deregister btn back behaviour
            BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);

            Close(false);
            if (m_callback != null)
            {
                m_callback();
            }
        }

        void IBtnBackBehaviour.OnBtnBackPressed()
        {
            Close();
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
            }
        }

        private void UpdateLayout()
        {
            // If m_eError matches none of the cases, the text stays empty and the label is
            // cleared.
            string sWindowDescription = "";

            switch (m_eError)
            {
                case Frontend.Data.AccountLinking.EError.LinkAccountsServerRequestFailed:
                    {
                        sWindowDescription = Localization.TranslateFormat("Link accounts server request failed", Frontend.Data.AccountLinking.GetTranslatedProviderDisplayName(IdentityControl.PrimaryIdentityType));
                        break;
                    }

                case Frontend.Data.AccountLinking.EError.RequestLinkCodeFailed:
                    {
                        sWindowDescription = Localization.Translate("Request Link Code Failed");
                        break;
                    }

                case Frontend.Data.AccountLinking.EError.VerifyLinkCodeFailed:
                    {
                        sWindowDescription = Localization.TranslateFormat("Verify Link Code Failed", Frontend.Data.AccountLinking.GetTranslatedProviderDisplayName(IdentityControl.PrimaryIdentityType));
                        break;
                    }
            }

            NuiManager.Instance.SendUpdate(factory =>
            {
                // The label is addressed as the window Name followed by "@lblDescription".
                LabelProxy lblDescription = factory.Create<LabelProxy>(string.Format("{0}@lblDescription", Name));
                lblDescription.Text = sWindowDescription;
            });
        }
    }
}
