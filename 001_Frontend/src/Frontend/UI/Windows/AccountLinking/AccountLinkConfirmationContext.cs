/*
 * Carries the texts, the choice callback and the closeable flag for an account link confirmation
 * dialog; all values are set once in the constructor and exposed read-only.
 */
using System;

namespace Frontend.UI.Windows.AccountLinking
{
    public class AccountLinkConfirmationContext
    {
        /// <summary>
        /// Receives the user's choice as a bool; nothing here rejects null.
        /// </summary>
        private Action<bool>    m_ChoiceCallback                    = null;
        private string          m_sTitle                            = "";
        private string          m_sMessage                          = "";
        private string          m_sLabelConfirm                     = "";
        private string          m_sLabelDecline                     = "";
        private bool            m_bWindowCloseable                  = false;

        /// <summary>
        /// _sLabelDecline defaults to null, which replaces the field's empty-string default, so
        /// readers of LabelDecline must allow for null; the window is not closeable unless asked.
        /// </summary>
        public AccountLinkConfirmationContext(Action<bool> _ChoiceCallback, string _sTitle, string _sMessage, string _sLabelConfirm, string _sLabelDecline = null, bool _bWindowCloseable = false)
        {
            m_ChoiceCallback = _ChoiceCallback;
            m_sTitle = _sTitle;
            m_sMessage = _sMessage;
            m_sLabelConfirm = _sLabelConfirm;
            m_sLabelDecline = _sLabelDecline;
            m_bWindowCloseable = _bWindowCloseable;
        }

        public Action<bool> ChoiceCallback                               { get { return m_ChoiceCallback; } }
        public string       Title                                        { get { return m_sTitle; } }
        public string       Message                                      { get { return m_sMessage; } }
        public string       LabelConfirm                                 { get { return m_sLabelConfirm; } }
        public string       LabelDecline                                 { get { return m_sLabelDecline; } }
        public bool         WindowCloseable                              { get { return m_bWindowCloseable; } }
    }
}
