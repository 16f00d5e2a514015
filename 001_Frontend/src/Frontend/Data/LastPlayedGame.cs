using SyraLin.Identity;

namespace Frontend.Data
{
	/// <summary>
	/// Plain record of the last played game, kept for saving and display.
	/// </summary>
	public class LastPlayedGame
	{
		public string ServerName; // just for saving & display purpose, not to be used for logic
		public long ServerId; // just for saving purpose, not to be used for logic
		public string PlayerName; // just for saving & display purpose, not to be used for logic
		public long AccountId; // just for saving purpose, not to be used for logic
		public string ProviderDisplayPlayerName; // just for saving & display purpose, not to be used for logic
		public IdentityType IdentityType; // just for saving purpose, not to be used for logic
		public string ProviderId; // just for saving purpose, not to be used for logic
	    public bool AccountLinkBlockConfirmation; // just for saving purpose, not to be used for logic

	    /// <summary>
	    /// Lists every field, for logging.
	    /// </summary>
	    public override string ToString()
		{
			return string.Format(
				"ServerName: {0}, ServerId: {1}, PlayerName: {2}, AccountId: {3}, "+
				"ProviderDisplayPlayerName: {4}, IdentityType: {5}, ProviderId: {6}, AccountLinkBlockConfirmation: {7}",
				ServerName, ServerId,
				PlayerName, AccountId,
				ProviderDisplayPlayerName, IdentityType, ProviderId, AccountLinkBlockConfirmation);
		}
	}
}
