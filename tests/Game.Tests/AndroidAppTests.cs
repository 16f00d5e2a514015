// StartActivity's disk check on the Android stand-in, started the way stubs/AndroidHost starts the app.
// The premium shop's purchases through IAPManager and the Play billing stand-in.
// A local notification shown by its alarm and opened by a tap.
// The Play services stand-ins: GCM registration and push through GcmService; the Google
// Play Games sign-in of the project's identity provider and the account link it allows.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using AndroidApp;
using Newtonsoft.Json.Linq;
using SyraLin.IAP;
using Push = SyraLin.Notification;
using Xunit;

namespace Game.Tests
{
	/// <summary>Tests that change process-wide static state run alone.</summary>
	[CollectionDefinition(Name, DisableParallelization = true)]
	public class StaticStateCollection
	{
		public const string Name = "static state";
	}

	[Collection(StaticStateCollection.Name)]
	public class AndroidAppTests
	{
		const string c_Package = "com.syralin.androidapp";
		const UnixFileMode c_ReadOnly = UnixFileMode.UserRead | UnixFileMode.UserExecute | UnixFileMode.GroupRead | UnixFileMode.GroupExecute | UnixFileMode.OtherRead | UnixFileMode.OtherExecute;
		const UnixFileMode c_Writable = c_ReadOnly | UnixFileMode.UserWrite;

		static T OnMain<T>(Func<T> f)
		{
			T result = default(T);
			using (var done = new ManualResetEventSlim()) {
				new Handler(Looper.MainLooper).Post(() => { try { result = f(); } finally { done.Set(); } });
				Assert.True(done.Wait(10000), "main looper stalled");
			}
			return result;
		}

		/// <summary>The error StartActivity shows, or the class of the activity on top when none.</summary>
		static string Screen()
		{
			return OnMain(() => {
				Activity top = ActivityThread.Top;
				var start = top as StartActivity;
				if (start == null)
					return top == null ? null : top.GetType().Name;
				var flags = BindingFlags.Instance | BindingFlags.NonPublic;
				if (typeof(StartActivity).GetField("m_ErrorDialog", flags).GetValue(start) == null)
					return "StartActivity";
				return typeof(StartActivity).GetField("m_ErrorStatus", flags).GetValue(start).ToString();
			});
		}

		/// <summary>StartActivity retries once a second; waits until it shows the expected state.</summary>
		static void WaitFor(string expected)
		{
			string seen = null;
			for (int i = 0; i < 100 && (seen = Screen()) != expected; i++)
				Thread.Sleep(100);
			Assert.Equal(expected, seen);
		}

		/// <summary>The main thread of the process, running its looper (as AndroidHost does).</summary>
		static void StartMainLooper()
		{
			using (var ready = new ManualResetEventSlim()) {
				new Thread(() => { Looper.PrepareMainLooper(); ready.Set(); Looper.Loop(); }) { IsBackground = true, Name = "main" }.Start();
				ready.Wait();
			}
		}

		/// <summary>Waits up to 10 s for a state the billing jobs (thread pool) and the main looper reach.</summary>
		static void WaitUntil(Func<bool> reached, string what)
		{
			bool done = false;
			for (int i = 0; i < 100 && !(done = reached()); i++)
				Thread.Sleep(100);
			Assert.True(done, what);
		}

		/// <summary>The game's SyraLin application as IAPManager uses it: app-thread actions and activity result handlers.</summary>
		sealed class BillingGame : SyraLin.Application.Application
		{
			public override void BeginInit(SyraLin.Display.IDevice device) { }
			public override void BeforeFirstFrame(SyraLin.Display.ISwapChain swapChain) { }
			public override void NextFrame(SyraLin.Display.ISwapChain swapChain, SyraLin.Display.IDeviceContext context) { }
		}

		/// <summary>The game activity's part: its results go to the application's handlers (MainActivity, VersionControl).</summary>
		sealed class BillingActivity : Activity
		{
			protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
			{
				SyraLin.Application.Application.Current.ActivityOnActivityResult(requestCode, resultCode, data);
			}
		}

		/// <summary>IAPManager bound to the Play billing stand-in on a main looper; buys the product and
		/// returns the inventory once its purchase has left the screen.</summary>
		static IInventoryItem Buy(string product)
		{
			StartMainLooper();
			PlayBilling.InAppBillingService.Install();
			new BillingGame();
			try {
				OnMain(() => { IAPManager.InitStaticState(); IAPManager.Init(new BillingActivity()); return 0; });
				OnMain(() => 0);   // the bind's connection, posted by BindService, has run
				IAPManager.SetProducts(new[] { product });
				IAPManager.UpdateCatalogItems();
				WaitUntil(() => IAPManager.Catalog.Any(), "the store's product details");
				ICatalogItem item = IAPManager.Catalog.Single();
				Assert.Equal(product, item.ProductId);
				item.Buy();
				WaitUntil(() => IAPManager.Inventory.Any(i => i.HasFailed || i.IsReadyToConsume), "the purchase's answer");
				return IAPManager.Inventory.Single();
			} finally {
				OnMain(() => { Looper.MainLooper.Quit(); return 0; });
			}
		}

		[Fact]
		public void PremiumPurchaseEndsUnpaid()
		{
			IInventoryItem bought = Buy("premium_small");
			Assert.True(bought.HasFailed);
			Assert.False(bought.IsReadyToConsume);   // nothing for the app to send as IAPTransaction
			IAPManager.ClearStaticState();
			IAPManager.InitStaticState();
		}

		[Fact]
		public void PaidPurchaseIsOwnedUntilConsumed()
		{
			PlayBilling.InAppBillingService.SetPaid("premium_large");
			IInventoryItem bought = Buy("premium_large");
			Assert.True(bought.IsReadyToConsume);
			Assert.Contains("premium_large", bought.Receipt);
			StartMainLooper();
			try {
				bought.Consume();
				WaitUntil(() => !IAPManager.Inventory.Any(), "the consumed purchase leaves the inventory");
			} finally {
				OnMain(() => { Looper.MainLooper.Quit(); return 0; });
				IAPManager.ClearStaticState();
				IAPManager.InitStaticState();
			}
		}

		/// <summary>The activity a local notification opens: it keeps the target its intent carries.</summary>
		sealed class NotifiedActivity : Activity
		{
			internal static string s_Target;

			protected override void OnCreate(Bundle savedInstanceState)
			{
				s_Target = Intent.GetStringExtra("Target");
			}
		}

		[Fact]
		public void LocalNotificationShowsWhenDueAndItsTapOpensTheTarget()
		{
			OnDevice(() => {
				var shade = OnMain(() => {
					var app = new Android.App.Application();
					Push.NotificationManager.Init(app, typeof(NotifiedActivity), new string[0], "Game");
					Push.NotificationManager.AddLocalNotification(DateTime.Now.AddSeconds(1), "Upgrade finished", null, false, "wotan:base", 1);
					return (Android.App.NotificationManager)app.GetSystemService(Context.NotificationService);
				});
				Assert.False(OnMain(() => shade.Tap(null)), "shown before its time");
				WaitUntil(() => OnMain(() => shade.Tap(null)), "the notification is shown when its alarm goes off");
				WaitUntil(() => NotifiedActivity.s_Target == "wotan:base", "the tap starts the activity with its target");
			});
		}

		/// <summary>A device folder for the stand-in (removed after the action), with Play services installed.</summary>
		static void OnDevice(Action action)
		{
			string root = Path.Combine(Path.GetTempPath(), "android-" + Guid.NewGuid().ToString("N"));
			System.Environment.SetEnvironmentVariable("ANDROID_DATA", root);
			Android.Gms.Common.GooglePlayServicesDevice.Install();
			StartMainLooper();
			try {
				action();
			} finally {
				OnMain(() => { var top = ActivityThread.Top; if (top != null) top.Finish(); return 0; });
				OnMain(() => { Looper.MainLooper.Quit(); return 0; });
				System.Environment.SetEnvironmentVariable("ANDROID_DATA", null);
				if (Directory.Exists(root))
					Directory.Delete(root, true);
			}
		}

		// GCM through the manifest's receiver (registered as AndroidHost does): the registration id
		// reaches the push token request (DataManager's SetPushToken), a message's extras reach
		// GcmService, whose notification's tap opens the message's target.
		[Fact]
		public void PushTokenAndMessageReachTheGame()
		{
			OnDevice(() => {
				var game = new BillingGame();
				string token = null;
				var shade = OnMain(() => {
					var app = new Android.App.Application();
					foreach (string action in new[] { Gcm.Client.Constants.INTENT_FROM_GCM_MESSAGE, Gcm.Client.Constants.INTENT_FROM_GCM_REGISTRATION_CALLBACK })
						ActivityThread.RegisterReceiver(typeof(Push.GcmBroadcastReceiver), action, new[] { app.PackageName });
					Push.NotificationManager.Init(app, typeof(NotifiedActivity), new[] { "42" }, "Game");
					Push.NotificationManager.RequestPushToken((type, id) => token = type + " " + id);
					return (Android.App.NotificationManager)app.GetSystemService(Context.NotificationService);
				});
				WaitUntil(() => { game.ExecuteAppActions(false); return token != null; }, "the registration id");
				Assert.StartsWith("Google APA91b", token);

				var push = new Intent(Gcm.Client.Constants.INTENT_FROM_GCM_MESSAGE).AddCategory(Android.App.Application.Context.PackageName);
				Assert.True(ActivityThread.SendBroadcast(push.PutExtra("msg", "Base attacked").PutExtra("target", "wotan:region")));
				WaitUntil(() => OnMain(() => shade.Tap(null)), "the push's notification");
				WaitUntil(() => NotifiedActivity.s_Target == "wotan:region", "the tap opens the push's target");
			});
		}

		// Inbox-style pushes of one group list the group's messages in one notification, repeats
		// included; after a restart of the process (Init restores the saved groups) the next push
		// adds its line to the same list, in order.
		[Fact]
		public void InboxGroupKeepsItsLinesAcrossARestart()
		{
			var flags = BindingFlags.Instance | BindingFlags.NonPublic;
			var groups = (System.Collections.IDictionary)typeof(Push.NotificationManager).GetField("s_InboxGroups", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
			OnDevice(() => {
				var app = OnMain(() => new Android.App.Application());
				Action<string> push = msg => OnMain(() => { Push.NotificationManager.ShowPushNotification(app, msg, null, false, null, -1, "chat", "inbox"); return 0; });
				try {
					OnMain(() => { Push.NotificationManager.Init(app, typeof(NotifiedActivity), new string[0], "Game"); return 0; });
					push("Base attacked");
					push("Unit ready");
					push("Base attacked");
					groups.Clear();   // a new process: only what Init restores
					OnMain(() => { Push.NotificationManager.Init(app, typeof(NotifiedActivity), new string[0], "Game"); return 0; });
					push("Unit ready");
					var shade = (Android.App.NotificationManager)app.GetSystemService(Context.NotificationService);
					var shown = (System.Collections.IDictionary)shade.GetType().GetField("m_Shown", flags).GetValue(shade);
					var notification = shown[shade.GetType().GetField("m_Last", flags).GetValue(shade)];
					Assert.Equal(new[] { "Base attacked", "Unit ready", "Base attacked", "Unit ready" }, (System.Collections.Generic.IList<string>)notification.GetType().GetField("Lines", flags).GetValue(notification));
				} finally {
					groups.Clear();
				}
			});
		}

		// Connect devices with Google: the project's GooglePlayGames provider logs in through Play
		// Games' sign-in screen and gives the account's token; linked to a device with a game, the
		// Google account takes that game, and a second device linked to it plays it.
		[Fact]
		public void GoogleAccountLinksASecondDevice()
		{
			string token = null;
			OnDevice(() => {
				var game = new BillingGame();
				var google = OnMain(() => {
					SyraLin.Application.Application.SetMainActivity(new BillingActivity());
					var provider = new SyraLin.Identity.GooglePlayGames();
					game.ActivityOnCreate();
					game.ActivityOnStart();
					return provider;
				});
				WaitUntil(() => OnMain(() => google.Status) == SyraLin.Identity.Status.LoggedOut, "not signed in to the game yet");
				OnMain(() => google.Login());
				WaitUntil(() => OnMain(() => google.Status) == SyraLin.Identity.Status.LoggedIn, "the sign-in");
				token = google.Token;
			});
			using (var a = new GameServerTests.Connection())
			using (var b = new GameServerTests.Connection(a.Server))
			{
				a.CreatePlayer("Alice");
				a.Pump(() => a.Connected.Count == 2);
				string portal = "http://127.0.0.1:" + a.Server.Port;
				string account = (string)JObject.Parse(SocialTests.Post(portal + "/2/accounts/IDENTITY_CLIENT_ID?clientVersion=68470",
					"{\"identities\":[{\"provider\":\"googleplaygames\", \"token\":\"" + token + "\"}]}"))["accounts"][0]["auth_token"];
				SocialTests.Post(portal + "/1/linkaccounts/wotan-prod/" + a.Token + "/" + account, "");
				SocialTests.Post(portal + "/1/linkaccounts/wotan-prod/" + b.Token + "/" + account, "");
				using (var again = new GameServerTests.Connection(a.Server, b.Identity))
					Assert.Equal(a.Connected[1], again.Connected[0]);
			}
		}

		/// <summary>003_AndroidApp beside this test's sources.</summary>
		static string AppFolder([CallerFilePath] string source = null)
		{
			return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(source), "..", "..", "003_AndroidApp"));
		}

		[Fact]
		public void StartActivityChecksTheDiskUntilItMayStartMainActivity()
		{
			// Device storage of the stand-in: the four config folder candidates, all read-only.
			string root = Path.Combine(Path.GetTempPath(), "android-" + Guid.NewGuid().ToString("N"));
			string sdcard = Path.Combine(root, "sdcard");
			string external = Path.Combine(sdcard, "Android", "data", c_Package, "files");
			string files = Path.Combine(root, "data", c_Package, "files");
			string[] candidates = { sdcard, Path.Combine(sdcard, "Documents"), external, files };
			foreach (string dir in candidates)
				Directory.CreateDirectory(dir);
			foreach (string dir in candidates)
				File.SetUnixFileMode(dir, c_ReadOnly);
			System.Environment.SetEnvironmentVariable("ANDROID_DATA", root);

			Exception crash = null;
			EventHandler<RaiseThrowableEventArgs> raiser = (s, e) => { crash = crash ?? e.Exception; e.Handled = true; };
			AndroidEnvironment.UnhandledExceptionRaiser += raiser;
			StartMainLooper();
			string resources = Android.Content.Res.Resources.Folder, assets = Android.Content.Res.AssetManager.DefaultFolder;
			try {
				// As AndroidHost sets up from the manifest: the app's folders and MainActivity's launch mode.
				string app = AppFolder();
				Android.Content.Res.Resources.Folder = Path.Combine(app, "Resources");
				Android.Content.Res.AssetManager.DefaultFolder = Path.Combine(app, "Assets");
				ActivityThread.LaunchModes[typeof(MainActivity)] = LaunchMode.SingleTask;
				OnMain(() => {
					var application = ActivityThread.CreateApplication(typeof(App), c_Package);
					var intent = new Intent(application, typeof(StartActivity)).SetAction(Intent.ActionMain).AddCategory(Intent.CategoryLauncher).SetFlags(ActivityFlags.NewTask);
					application.StartActivity(intent);
					return 0;
				});

				// 1. No writable folder: the error stays up and the check repeats.
				WaitFor("NoConfigFolder");

				// 2. The internal files folder is a volume with no free space (devpts reports 0 bytes).
				Directory.Delete(files);
				Directory.CreateSymbolicLink(files, "/dev/pts");
				WaitFor("DiskFull");

				// 3. The app's external folder on the real disk becomes writable: StartActivity starts
				// MainActivity and finishes (Top skips a finishing activity).
				File.SetUnixFileMode(external, c_Writable);
				WaitFor("MainActivity");
				Assert.Null(crash);
			} finally {
				// The app's own teardown: the top activity finishes, then the main looper ends.
				OnMain(() => { var top = ActivityThread.Top; if (top != null) top.Finish(); return 0; });
				OnMain(() => { Looper.MainLooper.Quit(); return 0; });
				AndroidEnvironment.UnhandledExceptionRaiser -= raiser;
				System.Environment.SetEnvironmentVariable("ANDROID_DATA", null);
				Android.Content.Res.Resources.Folder = resources;
				Android.Content.Res.AssetManager.DefaultFolder = assets;
				foreach (string dir in candidates)
					if (new DirectoryInfo(dir).LinkTarget == null)
						File.SetUnixFileMode(dir, c_Writable);
				Directory.Delete(root, true);
			}
		}
	}
}
