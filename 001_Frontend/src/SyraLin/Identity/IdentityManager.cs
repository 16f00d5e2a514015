/*
 * Keeps a static registry of identity providers and the portal settings, and uses them to fetch
 * the player's accounts from the portal. Init stores the portal URL, app name and build version,
 * and registers an anonymous provider. It must run before RequestAccounts, which builds the
 * request URL from those fields. RequestAccounts serializes every logged-in provider into a JSON
 * body and posts it through CommunicationManager. It then parses the reply into Account objects,
 * which it returns through the callback. The version-change hooks clear or rebuild this shared
 * static state, and InitializeDefaults recreates the provider list that ResetState nulls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using SyraLin.Network;

namespace SyraLin.Identity
{
	public static class IdentityManager
	{
		/// <summary>
		/// Clears every static field through ResetState, which leaves the provider list null until
		/// InitializeDefaults runs again.
		/// </summary>
		[SyraLin.Base.MergerCustomReset]
		internal static void VersionChangeReset()
		{
			ResetState();
		}

		internal static void VersionChangeRestart()
		{
			InitializeDefaults();
		}

		/// <summary>
		/// Bumps the shared reset counter, then rebuilds an empty provider list and an empty
		/// language. Unlike Init, it registers no anonymous provider, and it leaves the portal URL,
		/// app name and build version untouched.
		/// </summary>
		internal static void VersionChangeInit()
		{
			IncrementResetCounter();
			InitializeDefaults();
		}

		public delegate void AccountResult(Account[] accounts, Exception error);

		/// <summary>
		/// These fields are shared by every caller: Init fills them, SetLanguage sets the language,
		/// and ResetState nulls them all.
		/// </summary>
		static Anonymous m_Anonymous = null;
		static List<IIdentityProvider> s_Provider = null;
		static String s_PortalUrl;
		static String s_AppName;
		static int s_BuildVersion;
        static string s_Language = string.Empty;

        static IdentityManager()
        {
            s_Provider = new List<IIdentityProvider>();
        }
        /// <summary>
        /// Setup the Identity manager.
        /// </summary>
        /// <param name="_sPortalURL">_s portal UR.</param>
        /// <param name="_sAppName">_s app name.</param>
        /// <param name="_iClientBuildVersion">_i client build version.</param>
        public static void Init(string _sPortalURL, string _sAppName, int _iClientBuildVersion)
        {
            // Each call appends a fresh Anonymous provider, so calling Init twice leaves two
            // anonymous entries in the list, while the Anonymous property returns only the newer
            // one.
            s_PortalUrl = _sPortalURL;
            s_AppName = _sAppName;
            s_BuildVersion = _iClientBuildVersion;

            m_Anonymous = new Anonymous();
            s_Provider.Add(m_Anonymous);
        }

        /// <summary>
        /// Access the anonymous identity provider.
        /// </summary>
        /// <value>The anonymous.</value>
		public static Anonymous Anonymous
		{
			get
			{
				return m_Anonymous;
			}
		}

        /// <summary>
        /// Adds a specific identity provider.
        /// </summary>
        /// <param name="provider">Provider.</param>
		public static void AddProvider(IIdentityProvider provider)
		{
			s_Provider.Add (provider);
		}

        /// <summary>
        /// Access all existing identity providers.
        /// </summary>
        /// <value>The provider.</value>
		public static List<IIdentityProvider> Provider
		{
			get
			{
				// Returns the live list rather than a copy, so a caller that adds or removes
				// entries changes the registry itself.
				return s_Provider;
			}
		}

        /// <summary>
        /// Returns the identity provider with the specified type.
        /// </summary>
        /// <returns>The provider.</returns>
        /// <param name="type">Type.</param>
		public static IIdentityProvider GetProvider ( IdentityType type )
		{
			// A linear scan that returns the first match in registration order; if a type is
			// registered more than once, the later entries are never returned, and null means none
			// is registered.
			foreach (IIdentityProvider provider in s_Provider) 
			{
				if(provider.Type == type)
					return provider;
			}
			return null;
		}

        /// <summary>
        /// Returns all identity providers with status "LoggedIn".
        /// </summary>
        /// <returns>The logged in providers.</returns>
		public static List<IIdentityProvider> GetLoggedInProviders()
		{
            return Provider.Where(q => q.Status == Status.LoggedIn).ToList();    
		}

        /// <summary>
        /// Sends the identities of all logged in providers to the portal and
        /// returns the player accounts related to them.
        /// </summary>
        /// <param name="callback">Callback.</param>
        /// <param name="_providers">Providers.</param>
		public static void RequestAccounts(AccountResult callback, List<IIdentityProvider> _providers = null)
		{
			// Null means every registered provider; of these, only providers whose Status is
			// LoggedIn are serialized below.
			if (_providers == null) 
			{
				_providers = s_Provider;
			}

			StringBuilder builder = new StringBuilder();
			int count = 0;

			builder.Append ("{\"identities\":[");
			foreach (IIdentityProvider i in _providers) 
			{
				if(i.Status == Status.LoggedIn)
				{
					if(count > 0)
						builder.Append (",");
					string type = GetTypeName(i.Type);
					// For an anonymous provider with token T this appends {"provider":"anonymous",
					// "token":"T"}. A type that GetTypeName does not name gives an empty provider
					// string, because Format writes null as empty. The token is inserted as-is.
					builder.AppendFormat ("{{\"provider\":\"{0}\", \"token\":\"{1}\"}}",type, i.Token);
					count++;
				}
			}

			// With no logged-in provider, no request is sent and the callback gets two nulls,
			// which callers must tell apart from a failed request that carries an error.
			if (count == 0) 
			{
				if(callback != null)
					callback (null, null);
				return;
			}

			builder.Append ("]");
            builder.AppendFormat(",\"language\":\"{0}\"", s_Language);
            builder.AppendFormat(",\"client_type\":\"{0}\"", SyraLin.Config.SystemConfiguration.Platform.ToString().ToLower());
            builder.Append("}");

			// Example: portal P, app A and build 12 give P/2/accounts/A?clientVersion=12.
			string url = String.Format("{0}/2/accounts/{1}?clientVersion={2}", s_PortalUrl, s_AppName, s_BuildVersion);
			byte[] bytes = UTF8Encoding.UTF8.GetBytes (builder.ToString());

			// Runs when the response arrives. Null bytes or an error go straight to callback(null,
			// error), so error can be null when only the result is missing.
			CommunicationManager.SendRequest (url, bytes, (byte[] result, Exception error) => {
				if(result == null || error != null)
				{
					if(callback != null)
						callback(null, error);
					return;
				}

				// Any parse or cast failure, such as a missing "accounts" array or a non-numeric
				// "id", is caught and passed to the callback as the error, with no partial list.
				try
				{
				String response = UTF8Encoding.UTF8.GetString(result);
				JObject o = JObject.Parse(response);

				List<Account> accountList = new List<Account>();

				foreach (JToken acc in o["accounts"].Children())
				{
					Account account = new Account();
					account.Id = (long)acc["id"];
					account.Token = (String)acc["auth_token"];
					account.Country = (String)acc["country"];
					account.Language = (String)acc["language"];

						account.Type = TranslateType((String)acc["type"]);

                    // get the federated ids, if present
						var federatedAccounts = (acc["federated"] as JArray);
						// Federated stays unset when the field is absent; otherwise the array is
						// sized to the JSON count and filled in order.
						if(federatedAccounts != null)
						{
							account.Federated = new FederatedAccount[federatedAccounts.Count];

							int federatedCount = 0;
							foreach (JToken federated in federatedAccounts)
							{
								account.Federated[federatedCount].Id = (long)federated["id"];
								account.Federated[federatedCount].Type = TranslateType((String)federated["type"]);
								federatedCount++;
							}
						}
		
						accountList.Add(account);
				}

				if(callback != null)
					callback(accountList.ToArray(), null);
				}
				catch(Exception e)
				{
					if(callback != null)
						callback(null, e);
				}
			});
		}

		/// <summary>
		/// Upper-cases before matching, so "googlePlus" and "GOOGLEPLUS" both map. Email, Facebook
		/// and TempCode names fall through to Unknown, and a null type throws inside the parser's
		/// try block.
		/// </summary>
		static IdentityType TranslateType(string type)
		{
			switch(type.ToUpper())
			{
			case "ANONYMOUS":
				return IdentityType.Anonymous;
			case "GOOGLEPLUS":
				return IdentityType.GooglePlus;
			case "GOOGLEPLAYGAMES":
				return IdentityType.GooglePlayGames;
			case "IOSGAMECENTER":
				return IdentityType.iosGameCenter;
            }
			
            return IdentityType.Unknown;
		}

        /// <summary>
        /// Returns the display name for the selected login provider.
        /// </summary>
        /// <returns>The type name.</returns>
        /// <param name="type">Type.</param>
		public static String GetTypeName(IdentityType type)
		{
			// Inverse of TranslateType for the types it names, giving the lower-case names sent as
			// "provider"; Unknown returns null.
			switch (type) 
			{
			case IdentityType.Anonymous:
				return "anonymous";
			case IdentityType.Email:
				return "email";
			case IdentityType.Facebook:
				return "facebook";
			case IdentityType.GooglePlus:
				return "googleplus";
			case IdentityType.GooglePlayGames:
				return "googleplaygames";
			case IdentityType.iosGameCenter:
				return "iosgamecenter";
			case IdentityType.TempCode:
				return "tempcode";
			}
			return null;
		}

        public static void SetLanguage(string language)
        {
            s_Language = language;
        }

        /// <summary>
        /// Afterwards the provider list is null, so GetProvider, AddProvider and RequestAccounts
        /// throw until InitializeDefaults recreates it.
        /// </summary>
        public static void ResetState()
        {
            s_Language = null;
            s_BuildVersion = 0;
            s_AppName = null;
            s_PortalUrl = null;
            s_Provider = null;
            m_Anonymous = null;
        }

        public static void InitializeDefaults()
        {
            s_Provider = new List<IIdentityProvider>();
            s_Language = string.Empty;
        }

        /// <summary>
        /// NoInlining and NoOptimization keep this increment as a separate, unoptimized call.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
        public static void IncrementResetCounter()
        {
            Frontend.VersionManager.ResetCounter++;
        }
	}
}
