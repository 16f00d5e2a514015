// Stand-in for Google Play Services (Android.Gms.*): this device has no Play Services, so API
// clients fail to connect with SERVICE_MISSING (no resolution), sign-in stays logged out, token
// and advertising-id requests fail as they do without the services.
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.Gms.Common
{
	public class GooglePlayServicesNotAvailableException : Java.Lang.Exception
	{
		public GooglePlayServicesNotAvailableException(int errorCode) : base("Google Play services not available") { ErrorCode = errorCode; }
		public int ErrorCode { get; private set; }
	}

	public class ConnectionResult : Java.Lang.Object
	{
		public const int ServiceMissing = 1;
		public const int SignInRequired = 4;

		public ConnectionResult(int statusCode, PendingIntent pendingIntent) { ErrorCode = statusCode; Resolution = pendingIntent; }
		public int ErrorCode { get; private set; }
		public PendingIntent Resolution { get; private set; }
		public bool HasResolution { get { return Resolution != null; } }
	}

	public interface IGooglePlayServicesClientOnConnectionFailedListener : IJavaObject
	{
		void OnConnectionFailed(ConnectionResult result);
	}
}

namespace Android.Gms.Common.Apis
{
	using Android.Gms.Common;

	public sealed class Api : Java.Lang.Object
	{
		internal Api(string name) { Name = name; }
		internal string Name { get; private set; }
	}

	public sealed class Scope : Java.Lang.Object
	{
		internal Scope(string uri) { Uri = uri; }
		internal string Uri { get; private set; }
	}

	public interface IGoogleApiClientConnectionCallbacks : IJavaObject
	{
		void OnConnected(Bundle connectionHint);
		void OnConnectionSuspended(int cause);
	}

	public interface IGoogleApiClientOnConnectionFailedListener : IJavaObject
	{
		void OnConnectionFailed(ConnectionResult result);
	}

	public interface IGoogleApiClient : IJavaObject
	{
		void Connect();
		void Disconnect();
		bool IsConnected { get; }
		bool IsConnecting { get; }
	}

	public class GoogleApiClientBuilder : Java.Lang.Object
	{
		readonly Client m_Client = new Client();

		public GoogleApiClientBuilder(Context context) { }
		public GoogleApiClientBuilder AddApi(Api api) { return this; }
		public GoogleApiClientBuilder AddScope(Scope scope) { return this; }
		public GoogleApiClientBuilder AddConnectionCallbacks(IGoogleApiClientConnectionCallbacks listener) { m_Client.Callbacks = listener; return this; }
		public GoogleApiClientBuilder AddOnConnectionFailedListener(IGoogleApiClientOnConnectionFailedListener listener) { m_Client.Failed = listener; return this; }
		public IGoogleApiClient Build() { return m_Client; }

		/// <summary>A connection attempt ends on the main looper with SERVICE_MISSING.</summary>
		sealed class Client : Java.Lang.Object, IGoogleApiClient
		{
			internal IGoogleApiClientConnectionCallbacks Callbacks;
			internal IGoogleApiClientOnConnectionFailedListener Failed;

			public bool IsConnected { get { return false; } }
			public bool IsConnecting { get; private set; }

			public void Connect()
			{
				if (IsConnecting)
					return;
				IsConnecting = true;
				new Handler(Looper.MainLooper).Post(() => {
					IsConnecting = false;
					if (Failed != null)
						Failed.OnConnectionFailed(new ConnectionResult(ConnectionResult.ServiceMissing, null));
				});
			}

			public void Disconnect() { IsConnecting = false; }
		}
	}
}

namespace Android.Gms.Auth
{
	public class GoogleAuthException : Java.Lang.Exception
	{
		public GoogleAuthException(string message) : base(message) { }
	}

	public class UserRecoverableAuthException : GoogleAuthException
	{
		public UserRecoverableAuthException(string message) : base(message) { }
	}

	public static class GoogleAuthUtil
	{
		public static string GetToken(Context context, string accountName, string scope)
		{
			throw new GoogleAuthException("GooglePlayServicesNotAvailable");
		}
	}
}

namespace Android.Gms.Ads.Identifier
{
	public static class AdvertisingIdClient
	{
		public static Info GetAdvertisingIdInfo(Context context)
		{
			throw new Android.Gms.Common.GooglePlayServicesNotAvailableException(1);
		}

		public class Info : Java.Lang.Object
		{
			public string Id { get; internal set; }
		}
	}
}

namespace Android.Gms.Games
{
	using Android.Gms.Common.Apis;
	using Android.Gms.Games.Achievement;
	using Android.Gms.Games.LeaderBoard;

	public interface IPlayer : IJavaObject
	{
		string DisplayName { get; }
	}

	public interface IPlayers : IJavaObject
	{
		IPlayer GetCurrentPlayer(IGoogleApiClient client);
	}

	/// <summary>The Games API; every call needs a connected client, which this device never has.</summary>
	public static class GamesClass
	{
		public static Api Api { get; } = new Api("Games.API");
		public static Scope ScopeGames { get; } = new Scope("https://www.googleapis.com/auth/games");
		public static IAchievements Achievements { get; } = new Games();
		public static ILeaderboards Leaderboards { get; } = new Games();
		public static IPlayers Players { get; } = new Games();

		internal static void Check(IGoogleApiClient client)
		{
			if (client == null || !client.IsConnected)
				throw new Java.Lang.IllegalStateException("GoogleApiClient is not connected yet.");
		}

		public static string GetCurrentAccountName(IGoogleApiClient client) { Check(client); return null; }
		public static void SignOut(IGoogleApiClient client) { Check(client); }

		sealed class Games : Java.Lang.Object, IAchievements, ILeaderboards, IPlayers
		{
			public Intent GetAchievementsIntent(IGoogleApiClient client) { Check(client); return null; }
			public void SetSteps(IGoogleApiClient client, string id, int numSteps) { Check(client); }
			public void Unlock(IGoogleApiClient client, string id) { Check(client); }
			public Intent GetLeaderboardIntent(IGoogleApiClient client, string leaderboardId) { Check(client); return null; }
			public void SubmitScore(IGoogleApiClient client, string leaderboardId, long score) { Check(client); }
			public IPlayer GetCurrentPlayer(IGoogleApiClient client) { Check(client); return null; }
		}
	}
}

namespace Android.Gms.Games.Achievement
{
	using Android.Gms.Common.Apis;

	public interface IAchievements : IJavaObject
	{
		Intent GetAchievementsIntent(IGoogleApiClient client);
		void SetSteps(IGoogleApiClient client, string id, int numSteps);
		void Unlock(IGoogleApiClient client, string id);
	}
}

namespace Android.Gms.Games.LeaderBoard
{
	using Android.Gms.Common.Apis;

	public interface ILeaderboards : IJavaObject
	{
		Intent GetLeaderboardIntent(IGoogleApiClient client, string leaderboardId);
		void SubmitScore(IGoogleApiClient client, string leaderboardId, long score);
	}
}
