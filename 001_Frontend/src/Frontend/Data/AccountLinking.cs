/*
 * Runs the account-linking step of the client's onboarding. It uses the last played game, the
 * logged-in identity providers and the accounts and player servers held by DataManager to decide
 * whether to link the device (anonymous) account to a provider account, ask the player first, or
 * move straight on to server selection. ProcessOnBoardStep is the entry point: it sets Status to
 * Busy, and each branch ends either in ProcessOnboardStepDone, which advances onboarding and
 * returns Status to Idle, or in a popup whose callback carries the flow on. Link requests go out
 * together, and the static pending and failed counters collect their replies so the finishing step
 * runs once, when the last reply arrives. LinkDeviceViaCode links through a temporary code that
 * GenerateLinkCode requests, and all state is static, so Reset, ClearStaticState and the
 * VersionChange hooks bring it back to a start state.
 */
using System;
using System.Collections.Generic;
using SyraLin.Identity;
using Frontend.UI;
using Frontend.UI.Windows.AccountLinking;
using SyraLin.Network;
using SyraLin.Localization;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace Frontend.Data
{
	public static class AccountLinking
	{
		/// <summary>
		/// Reset puts Status at Idle rather than the enum default None; without this,
		/// ProcessOnBoardStep and LinkDeviceViaCode would return at once because both only start
		/// from Idle.
		/// </summary>
		static AccountLinking()
		{
			Reset();
		}

		/// <summary>
		/// None is the default and what ClearStaticState sets, Idle allows a flow to start, Busy
		/// marks a flow in progress, and CreateNewPlayer is set after a successful prestart request
		/// so the next ProcessOnBoardStep goes straight to server selection.
		/// </summary>
		public enum ELinkingStatus
		{
			None,
			Idle,
			Busy,
			CreateNewPlayer = 4
		}

		/// <summary>
		/// Reported through OpenAccountLinkFailWindow and through the callback of
		/// LinkDeviceViaCode.
		/// </summary>
		public enum EError
		{
			None,
			LinkAccountsServerRequestFailed,
			RequestLinkCodeFailed,
			VerifyLinkCodeFailed
		}

#region - init + cleanup -

		/// <summary>
		/// Returns Status to Idle and clears the startup-linked provider and both request counters;
		/// it leaves m_bLinkConfirmationBlocked and CurrentlyUsedProvider as they are.
		/// </summary>
		public static void Reset ()
		{
			Status = AccountLinking.ELinkingStatus.Idle;
			s_eProviderLinkedDuringStartup = IdentityType.Unknown;
			s_iNumPendingAccountLinkRequests = 0;
			s_iNumFailedAccountLinkRequests = 0;
		}
#endregion

#region - onboard -

		/// <summary>
		/// Decision table: with no last played game, a logged-in provider that has saves gets the
		/// confirmation popup, one without saves is linked directly, and no provider finishes the
		/// step. If the last game used the device account, an already linked device finishes;
		/// otherwise the same checks apply, with the popup skipped once the player has declined it.
		/// If the last game used a provider, that provider being logged in finishes the step;
		/// otherwise a popup asks the player to connect it.
		/// </summary>
		public static void ProcessOnBoardStep ()
		{
			// Checked before the intro view and Idle checks, so after BeginCreateNewPlayer
			// succeeds the next call moves on to server selection while Status stays
			// CreateNewPlayer.
			if (Status == AccountLinking.ELinkingStatus.CreateNewPlayer)
			{
				DataManager.SetOnboardStatus(OnboardStep.SelectServer);
				return;
			}

			// Without an intro view, or while a flow is not Idle, the call does nothing, so
			// repeated calls during a pending request or open popup start no second flow.
			if (Application.Instance.IntroView == null)
			{
				return;
			}
			else if (Status != AccountLinking.ELinkingStatus.Idle)
			{
				return;
			}

			// Set before branching, so re-entry is blocked until a branch calls
			// ProcessOnboardStepDone or Reset.
			Status = AccountLinking.ELinkingStatus.Busy;

			if (IsFirstSession())
			{
				if (IsAnyProviderLoggedIn())
				{
					if (HasLoggedInProviderAnySavedGames())
					{
						OpenLinkDeviceConfirmationPopup();
					}
					else
					{
						LinkAccounts();
					}
				}
				else
				{
					ProcessOnboardStepDone();
				}
			}
			else if (WasLastSessionPlayedWithDeviceAccount())
			{
				if (IsDeviceAccountLinkedToAnyProvider())
				{
					ProcessOnboardStepDone();
				}
				else
				{
					if (IsAnyProviderLoggedIn())
					{
						if (HasLoggedInProviderAnySavedGames())
						{
							// The refusal stored through LinkConfirmationBlocked on the last
							// played game keeps the popup from being shown again.
							if (!SuppresLinkDeviceConfirmation())
							{
								OpenLinkDeviceConfirmationPopup();
							}
							else
							{
								ProcessOnboardStepDone();
							}
						}
						else
						{
							LinkAccounts();
						}
					}
					else
					{
						ProcessOnboardStepDone();
					}
				}
			}
			else
			{
				if (IsAnyProviderLoggedIn())
				{
					if (IsProviderOfLastSessionLoggedIn())
					{
						ProcessOnboardStepDone();
					}
					else
					{
						// A provider is logged in, but not the one (same type and ID) used in the
						// last session.
						OpenLastSessionProviderNotOnlinePopup();
					}
				}
				else
				{
					ProcessOnboardStepDone();
				}
			}
		}

		/// <summary>
		/// Common exit for the branches that need no further action: advances onboarding to server
		/// selection and releases the Busy status.
		/// </summary>
		private static void ProcessOnboardStepDone ()
		{
			DataManager.SetOnboardStatus(OnboardStep.SelectServer);
			Status = ELinkingStatus.Idle;
		}
#endregion

#region - onboard helper -

		/// <summary>
		/// Sends one linkaccounts request per provider account that the device account does not
		/// already hold, passing the anonymous token and the account's token in the URL. Example:
		/// the device account's Federated has one entry of type X; accounts are the device account,
		/// one type-X account and one type-Y account, so only the Y account is requested.
		/// </summary>
		private static void LinkAccounts () {
			Account[] accounts = DataManager.Accounts;
			// Linking needs the device account plus at least one provider account; with fewer than
			// two accounts, or no anonymous account, this finishes the onboarding step without
			// linking.
			if (accounts == null || accounts.Length < 2) {
				ProcessOnboardStepDone();
				return;
			}
			
			Account anonymousAccount = DataManager.GetAnonymousAccount();
			if (anonymousAccount == null) {
				ProcessOnboardStepDone();
				return;
			}

			//save type of provider which was used to link device; in the next session the currentlyUsed
			//provider needs to be set to the same as it was in this session
			List<IIdentityProvider> loggedInProviders = IdentityManager.GetLoggedInProviders();
			foreach (var item in loggedInProviders) {
				if (item.Type != IdentityType.Anonymous) {
					s_eProviderLinkedDuringStartup = item.Type;
					break;
				}
			}

			// Collected first so that the pending counter can be set to the full count before any
			// request is sent.
			List<string> apiFunctionCalls = new List<string>();
			for (int i = 0; i < accounts.Length; i++) {
				//the anonymous account is the device login, which we don't need to link again
				if (accounts[i].Type != IdentityType.Anonymous) {
					bool needsToBeLinked = true;
					//and there is no used in the request to link an account which is already connected to this device
					if (anonymousAccount.Federated != null) {
						foreach (var item in anonymousAccount.Federated) {
							if (item.Id == accounts[i].Id) {
								needsToBeLinked = false;
								break;
							}
							//account cannot be linked if anonymous account already has same type of provider attached
							if (item.Type == accounts[i].Type) {
								needsToBeLinked = false;
								break;
							}
						}
					}
					if (needsToBeLinked) {
						string apiFunctionToLinkAccounts = string.Format("{0}/1/linkaccounts/{1}/{2}/{3}",
						                                                 SyraLin.Config.ConfigManager.GetValue<string>("Server", "Portal", "https://portal.example/Portal/Service.svc"),
						                                                 "wotan-prod",
						                                                 anonymousAccount.Token,
						                                                 accounts[i].Token);
						apiFunctionCalls.Add(apiFunctionToLinkAccounts);
					}
				}
			}

			// Counters are set before sending so each reply decrements from the full count.
			// Example: three requests with one failing take pending 3→2→1→0 and failed to 1, and
			// the last reply calls OnAccountLinkRequestsDone, which opens the fail window. With
			// nothing to link, the step finishes at once.
			s_iNumFailedAccountLinkRequests = 0;
			s_iNumPendingAccountLinkRequests = apiFunctionCalls.Count;
			if (s_iNumPendingAccountLinkRequests > 0) {
				foreach (var apiCall in apiFunctionCalls) {
					string apiFunction = apiCall;
					// The link request carries everything in its URL, so the body is empty.
					byte[] requestBody = new byte[0];
					CommunicationManager.SendRequest(apiFunction, requestBody,
					                                 (result, error) => {
						//failed
						if (error != null) {
							s_iNumFailedAccountLinkRequests += 1;
						}
						
						s_iNumPendingAccountLinkRequests -= 1;
						if (s_iNumPendingAccountLinkRequests <= 0) {
							OnAccountLinkRequestsDone();
						}
					});
				}
			} else {
				ProcessOnboardStepDone();
			}
		}

		/// <summary>
		/// Stores in ForceServer the index of the first player server whose AccountId is the device
		/// account's ID; with no match ForceServer is left unchanged.
		/// </summary>
		private static void SetDeviceAccountForceServer () {
			long accountId = DataManager.GetAnonymousAccountId();
			int numPlayerServers = DataManager.PlayerServers.Length;
			for (int i = 0; i < numPlayerServers; ++i) {
				if (DataManager.PlayerServers[i].AccountId == accountId) {
					DataManager.ForceServer = i;
					break;
				}
			}
		}

		/// <summary>
		/// The texts depend on whether this is the first session; the player's answer returns
		/// through OnAccountLinkPopupConfirmed.
		/// </summary>
		private static void OpenLinkDeviceConfirmationPopup () {
			string providerName = GetLoggedInProviderPlayerDisplayName ();
			string loggedInProviderDisplayedText = GetTranslatedProviderDisplayName(IdentityControl.PrimaryIdentityType);

			string mesageHeadline;
			string messageBody;
			string buttonTextYes;
			string buttonTextNo;

			if (IsFirstSession())
			{
				mesageHeadline = Localization.Translate("Link device? (NewGame)");
				messageBody = Localization.TranslateFormat ("Link device account to provider? (Start New Game)", providerName, loggedInProviderDisplayedText);
				buttonTextYes = Localization.Translate("No (NewGame)");
				buttonTextNo = Localization.Translate("Yes (NewGame)");
			}
			else
			{
				mesageHeadline = Localization.Translate("Link device?");
				messageBody = Localization.TranslateFormat ("Link device account to provider?", providerName, loggedInProviderDisplayedText);
				buttonTextYes = Localization.Translate("Confirm link");
				buttonTextNo = Localization.Translate("Decline link");
			}

			AccountLinkConfirmationContext confirmationPopupContext = new AccountLinkConfirmationContext
			(
				OnAccountLinkPopupConfirmed,
				mesageHeadline,
				messageBody, 
				buttonTextYes,
				buttonTextNo,
				false
			);
			Application.Instance.IntroView.UI.OpenAccountLinkConfirmationWindow(confirmationPopupContext);
		}

		/// <summary>
		/// A single-button popup: the second button text is null, and its callback ignores the bool
		/// it receives.
		/// </summary>
		private static void OpenLastSessionProviderNotOnlinePopup () {
			string mesageHeadline = Localization.TranslateFormat("Last session provider not online");
			string messageBody = Localization.TranslateFormat("Connect to provider", GetLastSessionProviderPlayerDisplayName(), GetLoggedInProviderPlayerDisplayName(), GetTranslatedProviderDisplayName(IdentityControl.PrimaryIdentityType));
			string buttonText = Localization.Translate("Connect");

			AccountLinkConfirmationContext confirmationPopupContext = new AccountLinkConfirmationContext
				(
					OnLastSessionProviderNotOnlineConfirmationPopupConfirmed,
					mesageHeadline,
					messageBody, 
					buttonText,
					null,
					false
				);
			Application.Instance.IntroView.UI.OpenAccountLinkConfirmationWindow(confirmationPopupContext);
		}

		/// <summary>
		/// Starts a new game on the device account: among player servers whose Uri starts with
		/// "wss" it picks the lowest ServerId and sends a prestart request for the anonymous
		/// account token with an empty JSON object as body. Example: servers with IDs 7 (wss), 3
		/// (other scheme) and 5 (wss) give 5.
		/// </summary>
		private static void BeginCreateNewPlayer()
		{
			string anonymousAccountToken = DataManager.GetAnonymousAccountToken();
			string requestDataJson = "{}";

			// -1 marks that no candidate server was found; long.MaxValue as the starting minimum
			// lets the first candidate always win.
			long iServerId = -1;
			if (DataManager.PlayerServers != null &&
			    DataManager.PlayerServers.Length >= 1)
			{
				long iMinServerId = long.MaxValue;
				for(int i = 0; i < DataManager.PlayerServers.Length; i++)
				{
					PlayerServer kServer = DataManager.PlayerServers[i];
					if(kServer.Uri != null && kServer.Uri.StartsWith("wss") && kServer.ServerId < iMinServerId)
					{
						iMinServerId = kServer.ServerId;
						iServerId = iMinServerId;
					}
				}
			}

			if (iServerId != -1)
			{
				string url = string.Format("{0}/1/activeshards/{1}/{2}/Prestart/{3}", SyraLin.Config.ConfigManager.GetValue<string>("Server", "Portal", "https://portal.example/Portal/Service.svc"), "wotan-prod", iServerId, anonymousAccountToken);
				CommunicationManager.SendRequest(url, Encoding.UTF8.GetBytes(requestDataJson), (result, error) =>
				{
					// On failure the onboarding step is reset and Status returns to Idle.
					if (result != null && error == null)
					{
						// switch to next
						Status = ELinkingStatus.CreateNewPlayer;
						DataManager.LoadAnotherGame("", iServerId, "", DataManager.GetAnonymousAccountId(), 0);
					}
					else
					{
						DataManager.SetOnboardStatus(OnboardStep.Start);
						Reset();
					}
				});
			}
			else
			{
				// No usable server: onboarding goes back to requesting the server list and Status
				// returns to Idle.
				DataManager.SetOnboardStatus(OnboardStep.RequestServerList);
				Reset();
			}
		}

		/// <summary>
		/// Confirmed links the accounts. Declining in a first session starts a new game on the
		/// device account. Declining later stores the refusal, points ForceServer at the device
		/// account's game and finishes the step.
		/// </summary>
		private static void OnAccountLinkPopupConfirmed(bool _bConfirmed)
		{
			Application.Instance.IntroView.UI.CloseAccountLinkConfirmationWindow();

			if (_bConfirmed)
			{
				LinkAccounts();
			}
			else
			{
				if (IsFirstSession())
				{
					BeginCreateNewPlayer();
				}
				else
				{
					LinkConfirmationBlocked = true;
					SetDeviceAccountForceServer();
					ProcessOnboardStepDone();
				}
			}
		}

		/// <summary>
		/// Routes by the logged-in provider's number of saves: none starts a new game, more than
		/// one opens server selection, and exactly one selects that server and goes on to request a
		/// socket. If that server's index cannot be found, the step finishes normally.
		/// </summary>
		private static void OnLastSessionProviderNotOnlineConfirmationPopupConfirmed(bool _bConfirmed)
		{
			Application.Instance.IntroView.UI.CloseAccountLinkConfirmationWindow();
			int iNumSavedGames = GetLoggedInProviderSavedGamesCount();
			if (iNumSavedGames == 0)
			{
				BeginCreateNewPlayer();
			}
			else if (iNumSavedGames > 1)
			{
				Reset();
				DataManager.SetOnboardStatus(OnboardStep.WaitForServerSelection);
			}
			else
			{
				int loggedInProviderServerIndex = GetLoggedInProviderServerIndex();
				if (loggedInProviderServerIndex != -1)
				{
					DataManager.SelectedServer = loggedInProviderServerIndex;
					DataManager.SetOnboardStatus(OnboardStep.RequestSocket);
					Reset();
				}
				else
				{
					ProcessOnboardStepDone();
				}
			}
		}

		/// <summary>
		/// Called by the last link reply. Any failure opens the fail window, whose callback
		/// finishes the step; on success a provider with more than one save waits for the player's
		/// server choice.
		/// </summary>
		private static void OnAccountLinkRequestsDone()
		{
			if (s_iNumFailedAccountLinkRequests > 0)
			{
				Application.Instance.IntroView.UI.OpenAccountLinkFailWindow(EError.LinkAccountsServerRequestFailed, null, () => ProcessOnboardStepDone());
			}
			else
			{
				if (GetLoggedInProviderSavedGamesCount() > 1) {
					Reset();
					DataManager.SetOnboardStatus(OnboardStep.WaitForServerSelection);
				} else {
					ProcessOnboardStepDone();
				}
			}
		}
#endregion //onboard helper

		/// <summary>
		/// Undoes the flow when the player backs out of the load game window: closes the popup,
		/// returns Status to Idle and closes the socket.
		/// </summary>
		public static void OnSelectLoadGameWindowBackButtonClicked()
		{
			Application.Instance.IntroView.UI.CloseAccountLinkConfirmationWindow();
			Reset();
			DataManager.CloseSocket();
		}

		/// <summary>
		/// A session counts as the first when DataManager holds no last played game.
		/// </summary>
		private static bool IsFirstSession()
		{
			bool bFirstSession = DataManager.LastPlayedGame == null;
			return bFirstSession;
		}

		private static bool WasLastSessionPlayedWithDeviceAccount()
		{
			bool playedWithAnonymousAccount = false;
			if (DataManager.LastPlayedGame != null)
			{
				playedWithAnonymousAccount = DataManager.LastPlayedGame.IdentityType == IdentityType.Anonymous;
			}

			return playedWithAnonymousAccount;
		}

		/// <summary>
		/// Unknown and Anonymous providers do not count as logged-in providers.
		/// </summary>
		private static bool IsAnyProviderLoggedIn()
		{
			bool loggedIn = false;

			List<IIdentityProvider> loggedInProviders = IdentityManager.GetLoggedInProviders();
			foreach (var item in loggedInProviders) {
				if (item.Type != IdentityType.Unknown && item.Type != IdentityType.Anonymous) {
					loggedIn = true;
					break;
				}
			}

			return loggedIn;
		}

		/// <summary>
		/// Reads the refusal stored on the last played game; false when there is none.
		/// </summary>
		private static bool SuppresLinkDeviceConfirmation()
		{
			bool isBlocked = false;
			if (DataManager.LastPlayedGame != null)
			{
				isBlocked = DataManager.LastPlayedGame.AccountLinkBlockConfirmation;
			}

			return isBlocked;
		}

		/// <summary>
		/// Empty string when there is no last game or no stored name.
		/// </summary>
		private static string GetLastSessionProviderPlayerDisplayName()
		{
			string lastSessionProviderName = "";

			if (DataManager.LastPlayedGame != null && !string.IsNullOrEmpty(DataManager.LastPlayedGame.ProviderDisplayPlayerName))
			{
				lastSessionProviderName = DataManager.LastPlayedGame.ProviderDisplayPlayerName;
			}

			return lastSessionProviderName;
		}

		/// <summary>
		/// Display name of the first logged-in provider that is neither Anonymous nor Unknown;
		/// empty string when there is none.
		/// </summary>
		private static string GetLoggedInProviderPlayerDisplayName()
		{
			string loggedInProvider = "";
			List<IIdentityProvider> loggedInProviders = IdentityManager.GetLoggedInProviders();

			foreach (var item in loggedInProviders)
			{
				if (item.Type != IdentityType.Anonymous && item.Type != IdentityType.Unknown)
				{
					loggedInProvider = item.PlayerDisplayName;
					break;
				}
			}

			return loggedInProvider;
		}

		/// <summary>
		/// For each real logged-in provider, takes the accounts of the same type and counts player
		/// servers whose AccountId matches any of their federated IDs. Example: a provider account
		/// with federated IDs 10 and 11 and servers with AccountIds 10, 11 and 11 gives 3. The
		/// count is 0 when there are no player servers.
		/// </summary>
		private static int GetLoggedInProviderSavedGamesCount()
		{
			int iNumSavedGames = 0;

			if(DataManager.PlayerServers != null && DataManager.PlayerServers.Length > 0)
			{
				List<IIdentityProvider> loggedInProviders = IdentityManager.GetLoggedInProviders();

				foreach(var provider in loggedInProviders)
				{
					if(provider.Type != IdentityType.Anonymous && provider.Type != IdentityType.Unknown)
					{
						Account[] accounts = DataManager.Accounts;
						List<Account> providerAccounts = accounts.Where(q => q.Type == provider.Type).ToList();
						foreach (var providerAccount in providerAccounts)
						{
							if (providerAccount.Federated != null && providerAccount.Federated.Length > 0)
							{
								foreach (var federatedAccount in providerAccount.Federated)
								{
									iNumSavedGames += DataManager.PlayerServers.Count(q => q.AccountId == federatedAccount.Id);
								}
							}
						}
					}
				}
			}
			
			return iNumSavedGames;
		}

		/// <summary>
		/// Searches in the same order as GetLoggedInProviderSavedGamesCount and returns a server
		/// index whose AccountId matches a federated ID, or -1 when none matches or there are no
		/// player servers.
		/// </summary>
		private static int GetLoggedInProviderServerIndex()
		{
			int iServerIndex = -1;

			if (DataManager.PlayerServers != null && DataManager.PlayerServers.Length > 0)
			{
				List<IIdentityProvider> loggedInProviders = IdentityManager.GetLoggedInProviders();

				foreach (var provider in loggedInProviders)
				{
					if (provider.Type != IdentityType.Anonymous && provider.Type != IdentityType.Unknown)
					{
						Account[] accounts = DataManager.Accounts;
						List<Account> providerAccounts = accounts.Where(q => q.Type == provider.Type).ToList();
						foreach (var providerAccount in providerAccounts)
						{
							if (providerAccount.Federated != null && providerAccount.Federated.Length > 0)
							{
								foreach (var federatedAccount in providerAccount.Federated)
								{
									int numPlayerServers = DataManager.PlayerServers.Length;
									for(int i = 0; i < numPlayerServers; ++i)
									{
										if (DataManager.PlayerServers[i].AccountId == federatedAccount.Id)
										{
											iServerIndex = i;
										}

										// Once an index is set, this check and the two below leave
										// the server, federated and account loops.
										if(iServerIndex != -1)
										{
											break;
										}
									}

									if (iServerIndex != -1)
									{
										break;
									}
								}
							}

							if(iServerIndex != -1)
							{
								break;
							}
						}
					}
				}
			}

			return iServerIndex;
		}

		/// <summary>
		/// True when at least one player server belongs to the logged-in provider's federated
		/// accounts.
		/// </summary>
		private static bool HasLoggedInProviderAnySavedGames()
		{
			bool hasSavedGames = GetLoggedInProviderSavedGamesCount() > 0;
			return hasSavedGames;
		}

		/// <summary>
		/// True when the first anonymous account in DataManager.Accounts has a federated entry of
		/// any non-anonymous type.
		/// </summary>
		public static bool IsDeviceAccountLinkedToAnyProvider()
		{
			bool linked = false;

			var anonymousAccount = DataManager.Accounts.FirstOrDefault(q => q.Type == IdentityType.Anonymous);

			if (anonymousAccount != null && anonymousAccount.Federated != null && anonymousAccount.Federated.Any(q => q.Type != IdentityType.Anonymous))
			{
				linked = true;
			}

			return linked;
		}

		/// <summary>
		/// Both the provider type and the provider ID must match those stored with the last played
		/// game; a last game played anonymously or with an Unknown type gives false.
		/// </summary>
		public static bool IsProviderOfLastSessionLoggedIn()
		{
			bool isLastSessionProviderLoggedIn = false;

			LastPlayedGame lastPlayedGame = DataManager.LastPlayedGame;
			if (lastPlayedGame != null && lastPlayedGame.IdentityType != IdentityType.Unknown && lastPlayedGame.IdentityType != IdentityType.Anonymous)
			{
				List<IIdentityProvider> loggedInProviders = IdentityManager.GetLoggedInProviders();
				if (loggedInProviders != null)
				{
					foreach (var provider in loggedInProviders)
					{
						if (provider.Type == lastPlayedGame.IdentityType && provider.ID == lastPlayedGame.ProviderId)
						{
							isLastSessionProviderLoggedIn = true;
						}
					}
				}
			}

			return isLastSessionProviderLoggedIn;
		}

		/// <summary>
		/// Does nothing when no provider is registered for the type.
		/// </summary>
		public static void LaunchExternalProviderLoginApplication (IdentityType _eIdentityType)
		{
			IIdentityProvider provider = IdentityManager.GetProvider(_eIdentityType);
			if (provider != null)
			{
				provider.ShowLoginUI();
			}
		}

#region - helper -

		/// <summary>
		/// Types without a case here give an empty string.
		/// </summary>
		public static string GetTranslatedProviderDisplayName (IdentityType _eIdentityType)
		{
			switch (_eIdentityType)
			{
				case IdentityType.iosGameCenter:
					return Localization.Translate("iosGameCenter");
				case IdentityType.GooglePlus:
					return Localization.Translate("GooglePlus");
				case IdentityType.GooglePlayGames:
					return Localization.Translate("GooglePlayGames");
				case IdentityType.Anonymous:
					return Localization.Translate("AnonymousProvider");
			}

			return "";
		}
		
		/// <summary>
		/// Order of precedence: the provider recorded while linking at startup, then the provider
		/// of a non-anonymous account with this ID, then the provider of an account that lists this
		/// ID among its federated entries, and finally the anonymous provider. Example: ID 42 found
		/// only as a federated entry of a type-X account selects the type-X provider. -1 means no
		/// ID was given.
		/// </summary>
		public static void UpdateCurrentlyUsedIdentityProvider(long _iAccountId)
		{
			//when the player is linking accounts, the first anonymous account gets added to an empty account.
			//The provider, which is actually used, is returned as anonymous (GetProvider(IdentityType.Anonymous)).
			//This causes problems. The upper account on the select load game window cannot be initialized with the right data.
			//For this reason s_eProviderLinkedDuringStartup is used to remember the provider type, which was used to login at this point.
			//In the next session (CBT-R2) we need to show the same provider and player name at the dropdown button
			IIdentityProvider provider = IdentityManager.GetProvider(IdentityType.Anonymous);
			if (s_eProviderLinkedDuringStartup != IdentityType.Unknown)
			{
				provider = IdentityManager.GetProvider(s_eProviderLinkedDuringStartup);
			}
			//the _iAccountId is the primary account ID, of the according provider (provider_level == 0)
			else if (_iAccountId != -1)
			{
				var accountFoundById = DataManager.Accounts.FirstOrDefault(q => q.Id == _iAccountId);
				//if we find an account with this signature, we get the type and search for the provider
				if (accountFoundById != null && accountFoundById.Type != IdentityType.Anonymous)
				{
					provider = IdentityManager.GetProvider(accountFoundById.Type);
				}
				//if it is not a primary account, we need to search all accounts and its federated accounts to find a match
				else
				{
					foreach (var account in DataManager.Accounts)
					{
						// The account whose own ID matches was already handled above, so only
						// other real provider accounts with federated entries are searched.
						if (account.Id != _iAccountId &&
							account.Type != IdentityType.Anonymous &&
							account.Type != IdentityType.Unknown &&
							account.Federated != null &&
							account.Federated.Length > 0)
						{
							foreach (var federatedAccount in account.Federated)
							{
								if (federatedAccount.Id == _iAccountId)
								{
									provider = IdentityManager.GetProvider(account.Type);
									break;
								}
							}
						}
					}
				}
			}

			CurrentlyUsedProvider = provider;
		}
#endregion

#region - getter / setter -

		/// <summary>
		/// Written by UpdateCurrentlyUsedIdentityProvider and cleared by ClearStaticState; the
		/// public setter also lets other code replace it.
		/// </summary>
		private static IIdentityProvider s_CurrentlyUsedProvider;
		public static IIdentityProvider CurrentlyUsedProvider
		{
			get
			{ 
				return s_CurrentlyUsedProvider;
			}

			set
			{
				s_CurrentlyUsedProvider = value;
			}
		}

		/// <summary>
		/// Empty string when no provider is set.
		/// </summary>
		public static string CurrentlyUsedProviderDisplayPlayerName
		{
			get
			{
				string displayName = "";

				if (CurrentlyUsedProvider != null)
				{
					displayName = CurrentlyUsedProvider.PlayerDisplayName;
				}

				return displayName;
			}
		}

		/// <summary>
		/// Unknown when no provider is set.
		/// </summary>
		public static IdentityType CurrentlyUsedProviderType
		{
			get
			{
				IdentityType type = IdentityType.Unknown;

				if (CurrentlyUsedProvider != null)
				{
					type = CurrentlyUsedProvider.Type;
				}

				return type;
			}
		}

		/// <summary>
		/// Empty string when no provider is set.
		/// </summary>
		public static string CurrentlyUsedProviderID
		{
			get
			{
				string currentProviderId = "";
				if (CurrentlyUsedProvider != null)
				{
					currentProviderId = CurrentlyUsedProvider.ID;
				}

				return currentProviderId;
			}
		}

		private static ELinkingStatus s_eStatus;
		/// <summary>
		/// Only this class can change the status; setting the same value again returns early.
		/// </summary>
		public static ELinkingStatus Status
		{
			get
			{
				return s_eStatus;
			}

			private set
			{
				if (s_eStatus == value)
				{
					return;
				}
				
				s_eStatus = value;
			}
		}


/// <summary>
/// The link confirmation if blocked.
/// </summary>
		private static bool? m_bLinkConfirmationBlocked;

		/// <summary>
		/// Once set, the in-memory value wins; until then the getter reads the refusal stored on
		/// the last played game. The setter also writes that refusal to DataManager.LastPlayedGame,
		/// so it needs a last played game to exist, which holds on its only call here, a declined
		/// popup outside the first session.
		/// </summary>
		public static bool LinkConfirmationBlocked
		{
			get
			{
				if (m_bLinkConfirmationBlocked.HasValue)
				{
					return m_bLinkConfirmationBlocked.Value;
				}
				else
				{
					return SuppresLinkDeviceConfirmation();
				}
			}

			set
			{
				m_bLinkConfirmationBlocked = value;
				DataManager.LastPlayedGame.AccountLinkBlockConfirmation = value;
			}
		}
		
		/// <summary>
		/// Unknown means no provider was linked during startup; read by
		/// UpdateCurrentlyUsedIdentityProvider.
		/// </summary>
		private static IdentityType s_eProviderLinkedDuringStartup;
		/// <summary>
		/// Shared by LinkAccounts and LinkDeviceViaCode; each sets it to its batch size before
		/// sending and its replies count it down to zero.
		/// </summary>
		private static int s_iNumPendingAccountLinkRequests;
		private static int s_iNumFailedAccountLinkRequests;
		#endregion //getter / setter

		#region link via temp code ui
		/// <summary>
		/// Posts the provider's type name and token as JSON to the tempcode endpoint and turns the
		/// reply into an Account whose Token comes from the "auth_token" field. The callback gets
		/// null when no provider is registered, the request fails or the reply cannot be parsed.
		/// Status is not touched.
		/// </summary>
		public static void GenerateLinkCode (IdentityType _type, Action<Account> _callback) {
			IIdentityProvider provider = IdentityManager.GetProvider (_type);
			if (provider == null) {
				_callback (null);
				return;
			}
			
			LinkCodeRequestBody requestBody = new LinkCodeRequestBody ();
			requestBody.identity.provider = IdentityManager.GetTypeName (provider.Type);
			requestBody.identity.token = provider.Token;
			
			// Newtonsoft serializes public fields by default, so the body has the shape
			// {"identity":{"provider":...,"token":...}}.
			var jsonObj = JsonConvert.SerializeObject (requestBody);
			
			string apiFunction = string.Format("{0}/1/tempcode/{1}",
			                                   SyraLin.Config.ConfigManager.GetValue<string>("Server", "Portal", "https://portal.example/Portal/Service.svc"),
			                                   "wotan-prod");
			
			EError eError = EError.None;
			
			CommunicationManager.SendRequest(apiFunction, System.Text.Encoding.UTF8.GetBytes(jsonObj), (result, error) => {
				Account primaryAccount = null;
				if (result != null && error == null) {
					try {
						string r = System.Text.Encoding.UTF8.GetString(result, 0, result.Length);
						
						JObject o = JObject.Parse (r);
						primaryAccount = o.ToObject<Account> ();
						primaryAccount.Token = (string)o["auth_token"];
					}
					catch (Exception) {
						eError = EError.RequestLinkCodeFailed;
					}
				} else {
					eError = EError.RequestLinkCodeFailed;
				}
				
				if (eError == EError.None) {
					_callback (primaryAccount);
				} else {
					_callback (null);
				}
			});
		}

		/// <summary>
		/// Links the device account using a temporary code: a TempCode provider and the anonymous
		/// provider are passed to RequestAccounts, and every non-anonymous account returned is
		/// linked to the anonymous account's token. It only starts from Idle and returns without
		/// calling the callback otherwise, or when no anonymous provider exists. The callback gets
		/// LinkAccountsServerRequestFailed when any link request failed and None when all
		/// succeeded.
		/// </summary>
		public static void LinkDeviceViaCode (string _sLinkCode, Action<EError, string> _callback) {
			if (Status != AccountLinking.ELinkingStatus.Idle) {
				return;
			}
			Reset();
			Status = AccountLinking.ELinkingStatus.Busy;

			IIdentityProvider provider = IdentityManager.GetProvider(IdentityType.Anonymous);
			if (provider == null)
			{
				Status = AccountLinking.ELinkingStatus.Idle;
				return;
			}

			//Second provider is a temporary construct.
			TempCode tempCode = new TempCode(_sLinkCode);

			List<IIdentityProvider> providers = new List<IIdentityProvider>();
			providers.Add(tempCode);
			providers.Add(provider);

			EError eError = EError.None;

			IdentityManager.RequestAccounts((accounts, requestAccountsException) => {
				// Linking needs a pair, so at least two accounts must come back, one of them the
				// anonymous account whose token the links are made to.
				if (accounts != null && accounts.Length > 1 && requestAccountsException == null) {
					Account primaryAccount = accounts.FirstOrDefault(q => q.Type == IdentityType.Anonymous);

					if (primaryAccount == null) {
						eError = EError.VerifyLinkCodeFailed;
					}
					else
					{
						if (eError == EError.None)
						{
							// account linking could be managed by AccountManager, but so far we don't 
							// sync the account list at any time, thus there's no way to avoid sending multiple requests
							List<string> apiFunctionCalls = new List<string>();
							foreach (var item in accounts.Where(q=>q.Type != IdentityType.Anonymous)) {
								string apiFunctionLink = string.Format("{0}/1/linkaccounts/{1}/{2}/{3}",
								                                       SyraLin.Config.ConfigManager.GetValue<string>("Server", "Portal", "https://portal.example/Portal/Service.svc"),
								                                       "wotan-prod",
								                                       primaryAccount.Token,
								                                       item.Token);
								apiFunctionCalls.Add(apiFunctionLink);
							}

							s_iNumFailedAccountLinkRequests = 0;
							s_iNumPendingAccountLinkRequests = apiFunctionCalls.Count;
							if (s_iNumPendingAccountLinkRequests > 0) {
								foreach (var apiCall in apiFunctionCalls) {
									string apiFunction = apiCall;
									byte[] requestBody = new byte[0];
									CommunicationManager.SendRequest(apiFunction, requestBody,
									                                 (result, linkAccountsError) => {
										//failed
										if (linkAccountsError != null) {
											s_iNumFailedAccountLinkRequests += 1;
										}
										
										s_iNumPendingAccountLinkRequests -= 1;
										if (s_iNumPendingAccountLinkRequests <= 0) {
											Status = AccountLinking.ELinkingStatus.Idle;
											_callback (s_iNumFailedAccountLinkRequests > 0 ? EError.LinkAccountsServerRequestFailed : eError, null);
										}
									});
								}
							}
						}
					}
				} else {
					// The code could not be verified: the account request failed, threw, or
					// returned fewer than two accounts.
					eError = EError.VerifyLinkCodeFailed;
				}

				// eError is captured by the link callbacks too, but it is only ever None when
				// requests were sent, so those callbacks report failure from the failed request
				// count instead.
				if (eError != EError.None) {
					// The exception's message is handed to the callback so the caller can show it.
					if (requestAccountsException != null) {
						_callback (eError, requestAccountsException.Message);
					} else {
						_callback (eError, null);
					}
					Status = AccountLinking.ELinkingStatus.Idle;
				}
			}, providers);
		}
		#endregion link via temp code ui

		#region link via temp code data
		/// <summary>
		/// Request body for GenerateLinkCode; identity is a struct field of a class, so its members
		/// can be assigned directly through requestBody.identity.
		/// </summary>
		private class LinkCodeRequestBody {
			public IdentityData identity = new IdentityData();

			public struct IdentityData {
				public string provider;
				public string token;
			}
		}
		#endregion link via temp code data

		/// <summary>
		/// Sets Status to None, not Idle, so ProcessOnBoardStep and LinkDeviceViaCode do nothing
		/// until Reset runs; m_bLinkConfirmationBlocked is not cleared here.
		/// </summary>
		public static void ClearStaticState () {
			s_eProviderLinkedDuringStartup = IdentityType.Unknown;
			s_iNumPendingAccountLinkRequests = 0;
			s_iNumFailedAccountLinkRequests = 0;
			s_eStatus = ELinkingStatus.None;
			s_CurrentlyUsedProvider = null;
		}
		/// <summary>
		/// Clearing the in-memory flag makes LinkConfirmationBlocked read the value stored on the
		/// last played game again; Reset then returns Status to Idle.
		/// </summary>
		public static void ResetLinkConfirmationState () {
			m_bLinkConfirmationBlocked = null;
			Reset ();
		}
		/// <summary>
		/// NoInlining and NoOptimization keep this as a separate call compiled without
		/// optimization.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
		public static void IncrementResetCounter () {
			VersionManager.ResetCounter++;
		}

		/// <summary>
		/// Holder of AccountLinking's cached delegates for VersionManager; nothing is kept in source form.
		/// </summary>
		internal static class StaticState
		{
			/// <summary>
			/// No static state: nothing to clear on a version change.
			/// </summary>
			internal static void VersionChangeReset()
			{
			}
		}

		/// <summary>
		/// Clears the static state and leaves Status at None until VersionChangeRestart or another
		/// Reset sets Idle.
		/// </summary>
		internal static void VersionChangeReset()
		{
			ClearStaticState();
		}

		/// <summary>
		/// Clears the in-memory refusal and returns Status to Idle.
		/// </summary>
		internal static void VersionChangeRestart()
		{
			ResetLinkConfirmationState();
		}

		/// <summary>
		/// Only increments VersionManager.ResetCounter through IncrementResetCounter.
		/// </summary>
		internal static void VersionChangeInit()
		{
			IncrementResetCounter();
		}
	}
}
