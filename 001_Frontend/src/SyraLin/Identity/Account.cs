using System;

namespace SyraLin.Identity
{
	/// <summary>
	/// Plain data holder with no checks. Token, Federated, Language and Country may be null and Id
	/// may be 0 until they are filled in. Federated may hold several entries of the same
	/// IdentityType.
	/// </summary>
	public class Account
    {
	    /// <summary>
	    /// An unique identifier based on network.
	    /// For forwards compatiblity, please may not change for the life of the application.
	    /// Each network application id will have its own seperate list of userids.
	    /// 
	    /// For example usernames in facebook are unique to the application not globally across all applications.
	    /// Doesn't apply if no identity is established to simply leave null/unset.
	    /// It should match the id of the identity associated with it ie. if the token is google play games id will
	    /// be that player's id string.
	    /// </summary>
		public string Token;
		/// <summary>
		/// A non-unique identifier that increases every time you create an account in the system.
		/// For forwards compatiblity, please do not change for the life of the application.
		/// </summary>
		public long Id;
		/// <summary>
		/// Set of accounts that includes other infomation. This allows merging of networks if linking is enabled.
		/// May contain multiple tokens for same type or network of different types.
		/// 
		/// Editing this list is not recommended unless linking settings in administration panel is enabled.
		/// </summary>
		public FederatedAccount [] Federated;
		/// <summary>
		/// Type of network,  each network or web based identity have an unique id. Both may not be in use.
		/// Editing type is not recommended unless linking is enabled in online admin panel.
		/// </summary>
        public IdentityType Type;
        /// <summary>
        /// Localization in browserish format of the language used. ONLY used for information or display purposes.
        /// ie. things like default selected language at a ad banner.
        /// 
        /// This parameter is editable and reflects the users account profile setting.
        /// 
        /// Can be used to localizedly record leaderboard scores / information.
        /// </summary>
        public string Language;

        /// <summary>
        /// Location of incoming account, based on incoming ip (and this world), each incoming account add will have the information filled in.
        /// Should be the 2 lettered country code in Caps
        /// </summary>
        public string Country;
	}

}
