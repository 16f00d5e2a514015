using System;

namespace SyraLin.Identity
{
    /// <summary>
    /// Provider for a one-off code supplied by the caller; it counts as logged in whether or not a
    /// token is set.
    /// </summary>
    public class TempCode : IIdentityProvider
    {
        private string m_Token;

        /// <summary>
        /// Creates a new instance of the TempCode Class
        /// </summary>
        /// <param name="_sToken"></param>
        public TempCode(string _sToken = null)
        {
            // A null token is accepted; RequestAccounts still includes this provider and sends
            // "token":"".
            Token = _sToken;
        }

        /// <summary>
        /// Returns the identity type
        /// </summary>
        public IdentityType Type
        {
            get { return IdentityType.TempCode; }
        }

        /// <summary>
        /// Always returns LoggedIn
        /// </summary>
        public Status Status
        {
            // Because of this, RequestAccounts always includes every registered TempCode.
            get { return Status.LoggedIn; }
        }

        /// <summary>
        /// Always returns true
        /// </summary>
        /// <returns></returns>
        public bool Login()
        {
            return true;
        }

        /// <summary>
        /// Always returns true
        /// </summary>
        /// <returns></returns>
        public bool Logout()
        {
            return true;
        }

        /// <summary>
        /// IS NOT SUPPORTED!
        /// </summary>
        public void ShowLoginUI()
        {
            // Callers going through IIdentityProvider have to avoid this on TempCode.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns/sets the token
        /// </summary>
        public string Token { get { return m_Token; } set { m_Token = value; } }

        /// <summary>
        /// Returns the token
        /// </summary>
        public string ID { get { return m_Token; } }

        /// <summary>
        /// Always returns null
        /// </summary>
        public string PlayerDisplayName
        {
            get { return null; }
        }
    }
}
