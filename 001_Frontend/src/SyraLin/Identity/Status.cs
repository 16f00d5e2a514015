namespace SyraLin.Identity
{
    /// <summary>
    /// Represents service status.
    /// </summary>
    public enum Status
    {
        /// <summary>
        /// The service is not logged.
        /// </summary>
        LoggedOut,

        /// <summary>
        /// The service is logged in.
        /// </summary>
        LoggedIn,

        /// <summary>
        /// The service is connecting / awaits login.
        /// </summary>
        Connecting
    }
}
