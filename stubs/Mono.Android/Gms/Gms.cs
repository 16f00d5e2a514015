// Stand-in for Google Play services (Android.Gms.*) on a device that has them (the host installs
// them) with one Google account signed in on the device ($ANDROID_ACCOUNT, else <login name>@gmail.com).
// An API client connects (its callbacks on the main looper) once that account has signed in to the
// game; before that a connection fails with SIGN_IN_REQUIRED, whose resolution is Play Games' sign-in
// screen (one account: it signs in at once and answers RESULT_OK). The Games API gives the account's
// name, player and token, keeps the scores and achievements the game reports, and its leaderboard and
// achievements screens are activities of the Play services package that print what they show. Play
// services' own data (the games signed in, the advertising and instance ids) lies in the device folder
// (data/com.google.android.gms). Without Play services installed a connection fails with SERVICE_MISSING.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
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

	/// <summary>Play services as installed on this device: the device's Google account, the games it
	/// has signed in to and the ids Play services keeps.</summary>
	public static class GooglePlayServicesDevice
	{
		public const string Package = "com.google.android.gms";
		public const string ActionSignIn = "com.google.android.gms.games.SIGN_IN";
		public const string ActionLeaderboard = "com.google.android.gms.games.VIEW_LEADERBOARD_SCORES";
		public const string ActionAchievements = "com.google.android.gms.games.VIEW_ACHIEVEMENTS";
		public const string ExtraGame = "com.google.android.gms.games.GAME_PACKAGE_NAME";
		public const string ExtraLeaderboard = "com.google.android.gms.games.LEADERBOARD_ID";
		static readonly object s_Lock = new object();

		public static bool Installed { get; private set; }

		/// <summary>Installs Play services on the device (host): its Play Games screens.</summary>
		public static void Install()
		{
			foreach (string action in new[] { ActionSignIn, ActionLeaderboard, ActionAchievements })
				ActivityThread.PackageActivities[Package + "/" + action] = typeof(Games.GamesClass.GamesActivity);
			Installed = true;
		}

		/// <summary>The Google account signed in on the device.</summary>
		public static string Account
		{
			get {
				string account = System.Environment.GetEnvironmentVariable("ANDROID_ACCOUNT");
				return string.IsNullOrEmpty(account) ? System.Environment.UserName.ToLowerInvariant() + "@gmail.com" : account;
			}
		}

		static string DataFile(string name)
		{
			string dir = Path.Combine(Android.OS.Environment.Root, "data", Package);
			Directory.CreateDirectory(dir);
			return Path.Combine(dir, name);
		}

		/// <summary>A random id Play services makes once for the device and keeps.</summary>
		static string Kept(string name)
		{
			lock (s_Lock) {
				string file = DataFile(name);
				if (!File.Exists(file))
					File.WriteAllText(file, Guid.NewGuid().ToString());
				return File.ReadAllText(file);
			}
		}

		public static string AdvertisingId { get { return Kept("advertising_id"); } }
		public static string InstanceId { get { return Kept("instance_id"); } }

		/// <summary>The games the device's accounts have signed in to: lines "package account".</summary>
		static List<string> SignedIn()
		{
			string file = DataFile("games_signed_in");
			return File.Exists(file) ? File.ReadAllLines(file).ToList() : new List<string>();
		}

		public static bool IsSignedIn(string game)
		{
			lock (s_Lock)
				return SignedIn().Contains(game + " " + Account);
		}

		/// <summary>The device's account signs in to the game (or out of it).</summary>
		public static void SignIn(string game, bool signedIn)
		{
			lock (s_Lock) {
				List<string> games = SignedIn();
				games.Remove(game + " " + Account);
				if (signedIn)
					games.Add(game + " " + Account);
				File.WriteAllLines(DataFile("games_signed_in"), games);
			}
		}

		/// <summary>An intent of Play services' package for the game.</summary>
		internal static Intent GamesIntent(string action)
		{
			return new Intent(action).SetPackage(Package).PutExtra(ExtraGame, ContextImpl.PackageName);
		}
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

		public GoogleApiClientBuilder(Context context) { m_Client.Context = context; }
		public GoogleApiClientBuilder AddApi(Api api) { return this; }
		public GoogleApiClientBuilder AddScope(Scope scope) { return this; }
		public GoogleApiClientBuilder AddConnectionCallbacks(IGoogleApiClientConnectionCallbacks listener) { m_Client.Callbacks = listener; return this; }
		public GoogleApiClientBuilder AddOnConnectionFailedListener(IGoogleApiClientOnConnectionFailedListener listener) { m_Client.Failed = listener; return this; }
		public IGoogleApiClient Build() { return m_Client; }

		/// <summary>A connection attempt ends on the main looper: connected once the device's account has
		/// signed in to the game, else SIGN_IN_REQUIRED with the sign-in screen as its resolution.</summary>
		sealed class Client : Java.Lang.Object, IGoogleApiClient
		{
			internal Context Context;
			internal IGoogleApiClientConnectionCallbacks Callbacks;
			internal IGoogleApiClientOnConnectionFailedListener Failed;

			public bool IsConnected { get; private set; }
			public bool IsConnecting { get; private set; }

			public void Connect()
			{
				if (IsConnecting || IsConnected)
					return;
				IsConnecting = true;
				new Handler(Looper.MainLooper).Post(() => {
					if (!IsConnecting)
						return;
					IsConnecting = false;
					if (GooglePlayServicesDevice.Installed && GooglePlayServicesDevice.IsSignedIn(ContextImpl.PackageName)) {
						IsConnected = true;
						if (Callbacks != null)
							Callbacks.OnConnected(null);
					} else if (Failed != null)
						Failed.OnConnectionFailed(GooglePlayServicesDevice.Installed
							? new ConnectionResult(ConnectionResult.SignInRequired, PendingIntent.GetActivity(Context, 0, GooglePlayServicesDevice.GamesIntent(GooglePlayServicesDevice.ActionSignIn), PendingIntentFlags.UpdateCurrent))
							: new ConnectionResult(ConnectionResult.ServiceMissing, null));
				});
			}

			public void Disconnect() { IsConnecting = false; IsConnected = false; }
		}
	}
}

namespace Android.Gms.Auth
{
	using Android.Gms.Common;

	public class GoogleAuthException : Java.Lang.Exception
	{
		public GoogleAuthException(string message) : base(message) { }
	}

	public class UserRecoverableAuthException : GoogleAuthException
	{
		public UserRecoverableAuthException(string message) : base(message) { }
		/// <summary>The consent screen that resolves the error (null here: no consent screen).</summary>
		public Android.Content.Intent Intent { get; set; }
	}

	public static class GoogleAuthUtil
	{
		/// <summary>The OAuth token of the device's account for the scope, once it has signed in to the
		/// game (the same token for the same account and scope on every device).</summary>
		public static string GetToken(Context context, string accountName, string scope)
		{
			if (!GooglePlayServicesDevice.Installed)
				throw new GoogleAuthException("GooglePlayServicesNotAvailable");
			if (accountName != GooglePlayServicesDevice.Account)
				throw new GoogleAuthException("BadUsername");
			if (!GooglePlayServicesDevice.IsSignedIn(context.PackageName))
				throw new UserRecoverableAuthException("NeedPermission");
			byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(accountName + " " + scope));
			return "ya29." + Convert.ToHexString(hash, 0, 20).ToLowerInvariant();
		}
	}
}

namespace Android.Gms.Ads.Identifier
{
	using Android.Gms.Common;

	public static class AdvertisingIdClient
	{
		public static Info GetAdvertisingIdInfo(Context context)
		{
			if (!GooglePlayServicesDevice.Installed)
				throw new GooglePlayServicesNotAvailableException(ConnectionResult.ServiceMissing);
			return new Info { Id = GooglePlayServicesDevice.AdvertisingId };
		}

		public class Info : Java.Lang.Object
		{
			public string Id { get; internal set; }
		}
	}
}

namespace Android.Gms.Games
{
	using Android.Gms.Common;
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

	/// <summary>The Games API of the signed-in account; every call needs a connected client.</summary>
	public static class GamesClass
	{
		static readonly Games s_Games = new Games();

		public static Api Api { get; } = new Api("Games.API");
		public static Scope ScopeGames { get; } = new Scope("https://www.googleapis.com/auth/games");
		public static IAchievements Achievements { get { return s_Games; } }
		public static ILeaderboards Leaderboards { get { return s_Games; } }
		public static IPlayers Players { get { return s_Games; } }

		internal static void Check(IGoogleApiClient client)
		{
			if (client == null || !client.IsConnected)
				throw new Java.Lang.IllegalStateException("GoogleApiClient is not connected yet.");
		}

		public static string GetCurrentAccountName(IGoogleApiClient client) { Check(client); return GooglePlayServicesDevice.Account; }

		/// <summary>The account signs out of the game: the next connection asks for the sign-in again.</summary>
		public static void SignOut(IGoogleApiClient client) { Check(client); GooglePlayServicesDevice.SignIn(ContextImpl.PackageName, false); }

		/// <summary>The account's player: its name is the account's name.</summary>
		sealed class Player : Java.Lang.Object, IPlayer
		{
			public string DisplayName { get { string a = GooglePlayServicesDevice.Account; return a.Contains('@') ? a.Substring(0, a.IndexOf('@')) : a; } }
		}

		/// <summary>The account's best score on each leaderboard and its achievements (steps; unlocked: -1).</summary>
		sealed class Games : Java.Lang.Object, IAchievements, ILeaderboards, IPlayers
		{
			internal readonly Dictionary<string, long> Scores = new Dictionary<string, long>();
			internal readonly Dictionary<string, int> Steps = new Dictionary<string, int>();

			public Intent GetAchievementsIntent(IGoogleApiClient client) { Check(client); return GooglePlayServicesDevice.GamesIntent(GooglePlayServicesDevice.ActionAchievements); }

			public void SetSteps(IGoogleApiClient client, string id, int numSteps)
			{
				Check(client);
				lock (Steps)
					if (!Steps.TryGetValue(id, out int steps) || steps >= 0 && steps < numSteps)
						Steps[id] = numSteps;
			}

			public void Unlock(IGoogleApiClient client, string id) { Check(client); lock (Steps) Steps[id] = -1; }

			public Intent GetLeaderboardIntent(IGoogleApiClient client, string leaderboardId)
			{
				Check(client);
				return GooglePlayServicesDevice.GamesIntent(GooglePlayServicesDevice.ActionLeaderboard).PutExtra(GooglePlayServicesDevice.ExtraLeaderboard, leaderboardId);
			}

			public void SubmitScore(IGoogleApiClient client, string leaderboardId, long score)
			{
				Check(client);
				lock (Scores)
					if (!Scores.TryGetValue(leaderboardId, out long best) || best < score)
						Scores[leaderboardId] = score;
			}

			public IPlayer GetCurrentPlayer(IGoogleApiClient client) { Check(client); return new Player(); }
		}

		/// <summary>Play Games' screens: the sign-in screen signs the device's account in to the calling
		/// game and answers RESULT_OK at once; the leaderboard and achievements screens print their
		/// intent and what they show (the account's best score, its achievements) and stay until back.</summary>
		public class GamesActivity : Activity
		{
			protected override void OnCreate(Bundle savedInstanceState)
			{
				base.OnCreate(savedInstanceState);
				string game = Intent.GetStringExtra(GooglePlayServicesDevice.ExtraGame);
				if (Intent.Action == GooglePlayServicesDevice.ActionSignIn) {
					GooglePlayServicesDevice.SignIn(game, true);
					Console.WriteLine("I/PlayGames: {0} signed in to {1}", GooglePlayServicesDevice.Account, game);
					SetResult(Result.Ok, null);
					Finish();
					return;
				}
				Console.WriteLine("I/PlayGames: START {0} pkg={1} {2}", Intent.Action, Intent.Package, Intent.ToUri(IntentUriType.None));
				string player = new Player().DisplayName;
				if (Intent.Action == GooglePlayServicesDevice.ActionLeaderboard) {
					string id = Intent.GetStringExtra(GooglePlayServicesDevice.ExtraLeaderboard);
					lock (s_Games.Scores)
						Console.WriteLine("I/PlayGames: leaderboard {0}: {1} {2}", id, player, s_Games.Scores.TryGetValue(id, out long best) ? best.ToString() : "(no score)");
				} else
					lock (s_Games.Steps)
						Console.WriteLine("I/PlayGames: achievements of {0}: {1}", player, s_Games.Steps.Count == 0 ? "(none)"
							: string.Join(", ", s_Games.Steps.Select(a => a.Key + (a.Value < 0 ? " unlocked" : " " + a.Value + " steps"))));
			}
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
