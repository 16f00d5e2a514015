/*
 * Holds static login state for the identity providers. Init registers the Google Play Games
 * provider, starts an anonymous login and reads the cached force-login flag. CheckIdentity is then
 * polled to see whether at least one provider is logged in. The VersionChange methods reset this
 * state through ClearState or ResetState, or raise a shared reset counter.
 */
using System;
using System.Runtime.CompilerServices;
using SyraLin.Identity;
using Android.OS;
using Android.Support.V4.App;
using SyraLin.Config;
using Frontend;

namespace Frontend
{
	public static class IdentityControl
	{
		public static void Init ()
		{
			string lang = SystemConfiguration.SystemCulture.Name;
			
			IdentityManager.SetLanguage(lang);
			IdentityManager.AddProvider(new GooglePlayGames());
			
			s_PrimaryIdentityType = IdentityType.GooglePlayGames;
			s_ForcePrimaryLogin = false;
			s_RemeberForceLogin = true;
			IdentityManager.GetProvider(IdentityType.Anonymous).Login();

			// 这里只是获取上次是否进行强制登入的缓存
			s_ForcePrimaryLogin = ConfigManager.GetValue<bool>("Identity", "AskLogin", s_ForcePrimaryLogin);
		}

		public static bool CheckIdentity()
		{
			int loginCount = 0; 
			// Returns false as soon as it reaches a provider that is still connecting. It also
			// returns false right after starting a forced login of the primary provider, and it
			// clears the flag then, so that login is tried once. Otherwise it counts logged-in
			// providers. For example, with the anonymous provider logged in, the primary not, and
			// no force flag, it returns true.
			foreach(IIdentityProvider provider in IdentityManager.Provider)
			{
				if(provider.Status == Status.Connecting)
				{
					return false;
				}
				if(provider.Status != Status.LoggedIn)
				{
					if(provider.Type == s_PrimaryIdentityType &&
						s_ForcePrimaryLogin)
					{
						if(s_RemeberForceLogin)
						{
							ConfigManager.SetValue("clientConfig", "Identity", "AskLogin", false);
						}
						s_ForcePrimaryLogin = false;
						provider.Login();
						return false;
					}
				}
				else
				{
					++loginCount;
				}
			}
			
			return loginCount > 0;
		}

		public static void RequestAccounts(IdentityManager.AccountResult result)
		{
			IdentityManager.RequestAccounts(result, null);
		}
		
		public static IdentityType PrimaryIdentityType
		{
			get
			{
				return s_PrimaryIdentityType;
			}
		}

		private static IdentityType s_PrimaryIdentityType = IdentityType.Anonymous;
		private static bool s_ForcePrimaryLogin = false;
		private static bool s_RemeberForceLogin = false;

		public static void ClearState()
		{
			// ClearState leaves the primary type Unknown, while ResetState below restores
			// Anonymous.
			s_RemeberForceLogin = false;
			s_ForcePrimaryLogin = false;
			s_PrimaryIdentityType = IdentityType.Unknown;
		}

		public static void ResetState()
		{
			s_PrimaryIdentityType = IdentityType.Anonymous;
			s_ForcePrimaryLogin = false;
			s_RemeberForceLogin = false;
		}

		[MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
		public static void IncrementResetCounter()
		{
			VersionManager.ResetCounter++;
		}

		internal static void VersionChangeReset()
		{
			ClearState();
		}

		internal static void VersionChangeRestart()
		{
			ResetState();
		}

		internal static void VersionChangeInit()
		{
			IncrementResetCounter();
		}
	}
}
