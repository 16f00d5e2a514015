/*
 * Handles Android notifications: GcmService receives push registrations and messages through
 * Gcm.Client, and NotificationAlertService posts local notifications when an alarm starts it. A
 * registration token goes to NotificationManager.DispatchToken. A push may carry a "msg" to
 * display and a "command" to dispatch, and both can happen for one push.
 */
using System;
using Android.Content;
using Android.App;
using Gcm.Client;
using SyraLin.Math.Base;
using ME.Leolin.Shortcutbadger;

namespace SyraLin.Notification
{
	[BroadcastReceiver(Permission = Gcm.Client.Constants.PERMISSION_GCM_INTENTS)]
	[IntentFilter(new string[] { Gcm.Client.Constants.INTENT_FROM_GCM_MESSAGE }, Categories = new string[] { "@PACKAGE_NAME@" })]
	[IntentFilter(new string[] { Gcm.Client.Constants.INTENT_FROM_GCM_REGISTRATION_CALLBACK }, Categories = new string[] { "@PACKAGE_NAME@" })]
	[IntentFilter(new string[] { Gcm.Client.Constants.INTENT_FROM_GCM_LIBRARY_RETRY }, Categories = new string[] { "@PACKAGE_NAME@" })]
	public class GcmBroadcastReceiver : GcmBroadcastReceiverBase<GcmService>
	{
		// The GcmService constructor reads this, so it must be set before the service is created.
		public static string[] SENDER_IDS;

		internal static void VersionChangeReset ()
		{
		}
	}

	[Service]
	public class GcmService : GcmServiceBase
	{

		public GcmService () : base (GcmBroadcastReceiver.SENDER_IDS)
		{
		}

		protected override void OnRegistered (Context context, string registrationId)
		{
			NotificationManager.DispatchToken(registrationId);
		}

		protected override void OnUnRegistered (Context context, string registrationId)
		{
		}

		protected override void OnMessage (Context context, Intent intent)
		{
			string msg = null;
			string sound = null;
			bool vibrate = false;
			string target = null;
			string group = null;
			string style = null;
			// -1 means no badge value was sent.
			int badge = -1;
			string command = null;

			if (intent != null && intent.Extras != null)
			{                
				msg = intent.GetStringExtra("msg");
				sound = intent.GetStringExtra("sound");

				var str = intent.GetStringExtra("vibrate");
				if (!String.IsNullOrEmpty(str))
				{
					// Anything other than "true" or "false" (case-insensitive) leaves vibrate
					// false.
					Boolean.TryParse(str, out vibrate);
				}
				target = intent.GetStringExtra("target");
				group = intent.GetStringExtra("group");
				style = intent.GetStringExtra("style");
				str = intent.GetStringExtra("badge");
				// TryParse sets badge to 0 when it fails, so the badge is read again as an int
				// extra; a string "3" and an integer 3 both give 3.
				if (!Int32.TryParse(str, out badge))
					badge = intent.GetIntExtra("badge", -1);
				command = intent.GetStringExtra("command");
			}

			if (!String.IsNullOrEmpty(msg))
			{
				// With no message text nothing is shown, even when a badge was sent.
				NotificationManager.ShowPushNotification(context, msg, sound, vibrate, target, badge, group, style);
			}

			if (!String.IsNullOrEmpty(command))
			{
				NotificationManager.DispatchPushCommand(command);
			}
		}

		protected override bool OnRecoverableError (Context context, string errorId)
		{
			Console.WriteLine(errorId);

			return true;
		}

		protected override void OnError (Context context, string errorId)
		{
			Console.WriteLine(errorId);
		}
	}

	[Service]
	class NotificationAlertService : Service
	{
		/// <summary>
		/// Started only, never bound.
		/// </summary>
		public override Android.OS.IBinder OnBind (Intent intent)
		{
			return null;
		}

		/// <summary>
		/// The alarm set by NotificationManager.AddLocalNotification starts this service when its
		/// time comes: it posts the notification the extras describe. Tapping it starts the launch
		/// intent of ContentIntentUri, which carries its own copy of the target.
		/// </summary>
		public override StartCommandResult OnStartCommand (Intent intent, StartCommandFlags flags, int startId)
		{
			if (intent != null && intent.Extras != null)
			{
				string text = intent.GetStringExtra("Text");
				string sound = intent.GetStringExtra("Sound");
				string contentIntentUri = intent.GetStringExtra("ContentIntentUri");
				int badge = intent.GetIntExtra("Badge", -1);

				var builder = new Android.Support.V4.App.NotificationCompat.Builder(this);
				builder.SetContentTitle(intent.GetStringExtra("Title")).SetSmallIcon(intent.GetIntExtra("SmallIcon", 0)).SetContentText(text).SetAutoCancel(true);

				if (sound == "default")
					builder.SetSound(Android.Provider.Settings.System.DefaultNotificationUri);
				else if (!String.IsNullOrEmpty(sound))
					builder.SetSound(Android.Net.Uri.Parse("android.resource://" + PackageName + sound));

				if (intent.GetBooleanExtra("Vibrate", false))
					builder.SetVibrate(new long[] { 0, 200, 200, 200 });

				// As for pushes, the request code and the id come from the text, so each text
				// keeps its own notification and launch intent.
				if (!String.IsNullOrEmpty(contentIntentUri))
				{
					Intent ni = Intent.ParseUri(contentIntentUri, IntentUriType.Scheme);
					builder.SetContentIntent(PendingIntent.GetActivity(this, (int)Crc32.FromString(text), ni, PendingIntentFlags.UpdateCurrent));
				}

				var notificationManager = (Android.App.NotificationManager)GetSystemService(NotificationService);
				notificationManager.Notify((int)Crc32.FromString(text), builder.Build());

				// A negative badge leaves the launcher badge as it is; ShortcutBadger errors are
				// ignored, so the notification still stands.
				if (badge >= 0)
				{
					try
					{
						ShortcutBadger.SetBadge(this, badge);
					}
					catch (Exception)
					{
					}
				}
			}

			// One notification per start; NotSticky keeps the system from restarting the service
			// with no intent.
			StopSelf ();
			return StartCommandResult.NotSticky;
		}

		public override void OnDestroy ()
		{
			base.OnDestroy ();
		}
	}
}
