using System;
using System.Linq;

namespace SyraLin.Identity
{
    /// <summary>
    /// Represents service identity provider / 3rd party components that provide identification of the current player / account.
    /// </summary>
    public interface IIdentityProvider
    {
        /// <summary>
        /// Reports the service type.
        /// </summary>
        IdentityType Type { get; }

        /// <summary>
        /// Reports the service status.
        /// </summary>
        Status Status { get; }

        /// <summary>
        /// Requests login using the service. The method can show a native (platform specific UI).
        /// </summary>
        /// <returns><c>true</c> if the login has been processed with no immediate error; otherwise <c>false</c>.</returns>
        bool Login();

        /// <summary>
        /// Requests logout from the service.
        /// </summary>
        /// <returns><c>true</c> if the logout has been processed with no immediate error; otherwise <c>false</c>.</returns>
        bool Logout();

        /// <summary>
        /// Requests native platform to display login UI.
        /// </summary>
        void ShowLoginUI();

        /// <summary>
        /// Reports current user access token (if provided).
        /// </summary>
        string Token { get; }

        /// <summary>
        /// Reports current user ID within the service.
        /// </summary>
        string ID { get; }

        /// <summary>
        /// Reports current user display name within the service.
        /// </summary>
        string PlayerDisplayName { get; }
    }
}
