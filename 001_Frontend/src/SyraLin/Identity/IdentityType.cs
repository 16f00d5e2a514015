namespace SyraLin.Identity
{
    /// <summary>
    /// Represents various types of identity providers.
    /// </summary>
    public enum IdentityType
    {
        /// <summary>
        /// Unspecified or unknown. 
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Anonymous (device based) login.
        /// </summary>
        Anonymous = 1,

        /// <summary>
        /// Facebook ID.
        /// </summary>
        Facebook = 2,

        /// <summary>
        /// Google + 
        /// </summary>
        GooglePlus = 3,

        /// <summary>
        /// Google Play Games.
        /// </summary>
        GooglePlayGames = 4,

        /// <summary>
        /// iOS Game Center
        /// </summary>
        iosGameCenter = 5,

        /// <summary>
        /// eMail based ID.
        /// </summary>
        Email = 6,

        /// <summary>
        /// Terminal based ID.
        /// </summary>
        TempCode = 7
    }
}
