using System;

namespace SyraLin.Identity
{
    /// <summary>
    /// Represents federated third-party account.
    /// </summary>
    public struct FederatedAccount
    {
        /// <summary>
        /// Represents ID provided by associated IDP.
        /// </summary>
        public long Id;

        /// <summary>
        /// Represents type of associated IDP.
        /// </summary>
        public IdentityType Type;
    }
}
