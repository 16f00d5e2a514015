/*
 * Shows a modal confirmation dialog whose title, message and button labels come from an
 * AccountLinkConfirmationContext, and reports the user's answer through the context's
 * ChoiceCallback. Open registers the window for back-button handling, stores the context, opens
 * the window modally and then fills the NUI labels and switches from the context. Close undoes the
 * registration and hides the window. The context's WindowCloseable flag decides whether the close
 * button and the back button may dismiss the dialog without an answer.
 */
#region Using Directives

using Frontend.Helper;
using Magma.NUI.Events;
using SyraLin.Util;
using Magma.NUI.Proxy;
using Magma.NUI;

#endregion

namespace Frontend.UI.Windows.AccountLinking
{
    public class AccountLinkConfirmationWindow : Window<IntroUI>, IBtnBackBehaviour
    {
        /// <summary>
        /// Set by Open and read by the click handlers, the back handler and UpdateLayout, so Open
        /// must run before any of them.
        /// </summary>
        private AccountLinkConfirmationContext m_Context;
        
        public AccountLinkConfirmationWindow(IntroUI _UI)
            : base(_UI, "GUI/AccountLinking/AccountLinkConfirmationWindow.raw.nui", EWindowLayer.SystemInformation, "")
        {
            // EventHandlers belongs to the cached NUI window, so this assignment replaces any
            // click handler already installed on that window.
            EventHandlers[EventType.ControlClicked] = OnControlClicked;
        }
        
        public static void PreloadElements(PreloadTracker _tracker)
        {
            AddTemplate(_tracker, "GUI/AccountLinking/AccountLinkConfirmationWindow.raw.nui");
        }
        
        public void Open(AccountLinkConfirmationContext _context)
        {
            BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);
            
            m_Context = _context;            
            
            // OpenModal(true) shows the window through the deferred path and brings it to front.
            OpenModal(true);
            // Must come after m_Context is assigned, because the layout update reads every label
            // from it.
            UpdateLayout();
        }
        
        public void Close()
        {
            BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
            // The bool argument selects the inherited protected Close, which hides immediately
            // instead of deferred.
            Close(false);
        }

        void IBtnBackBehaviour.OnBtnBackPressed()
        {
            // A non-closeable dialog ignores the back button, so the user has to pick confirm or
            // decline.
            if (m_Context.WindowCloseable)
            {
                Close();
            }
        }

        private void OnControlClicked(EventProperties _eventProperties)
        {            
            switch (_eventProperties.SourceName)
            {
                case "btnConfirm":
                    {
                        // The callback runs before Close, while the window is still open.
                        m_Context.ChoiceCallback.Invoke(true);                        
                        Close();
                        break;
                    }
                
                case "btnDecline":
                    {
                        m_Context.ChoiceCallback.Invoke(false);
                        Close();
                        break;
                    }

                // Dismisses without invoking ChoiceCallback, so the caller receives no answer in
                // this case.
                case "btnClose":
                    {
                        if (m_Context.WindowCloseable)
                        {
                            Close();
                        }
                        break;
                    }
            }
        }
        
        private void UpdateLayout()
        {
            NuiManager.Instance.SendUpdate(factory =>
            {
                LabelProxy txtTitle = factory.Create<LabelProxy>(string.Format("{0}@lblTitle", Name));
                txtTitle.Text = m_Context.Title;

                LabelProxy txtMessage = factory.Create<LabelProxy>(string.Format("{0}@lblMessage", Name));
                txtMessage.Text = m_Context.Message;
                
                LabelProxy txtButtonConfirmText = factory.Create<LabelProxy>(string.Format("{0}@btnConfirm.lblText", Name));
                txtButtonConfirmText.Text = m_Context.LabelConfirm;

                SwitchProxy swtButtons = factory.Create<SwitchProxy>(string.Format("{0}@swtButtons", Name));
                // With no decline label the switch shows index 0; otherwise the decline label is
                // filled and index 1 is shown.
                if(m_Context.LabelDecline == null)
                {
                    swtButtons.CurrentIndex = 0;
                }
                else
                {
                    LabelProxy txtButtonDeclineText = factory.Create<LabelProxy>(string.Format("{0}@btnDecline.lblText", Name));
                    txtButtonDeclineText.Text = m_Context.LabelDecline;
                
                    swtButtons.CurrentIndex = 1;
                }
                
                SwitchProxy swtCloseButton = factory.Create<SwitchProxy>(Name + "@swtCloseButton");
                // Closeable maps to index 0, non-closeable to index 1.
                swtCloseButton.CurrentIndex = m_Context.WindowCloseable ? 0 : 1;
            });
        }
    }
}
