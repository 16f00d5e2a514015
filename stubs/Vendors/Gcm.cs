// Stand-in for the Xamarin GCM client component (Gcm.Client) on a device with Google Play services
// (Android.Gms.Common.GooglePlayServicesDevice): registering asks Play services for the app's
// registration id (made from the device's instance id, the package and the sender ids), which it
// broadcasts to the app's receiver of the REGISTRATION action (the manifest's) on the main looper;
// push messages reach the app's receiver of the RECEIVE action the same way (the host's `push` line).
using System;
using System.Security.Cryptography;
using System.Text;
using Android.App;
using Android.Gms.Common;

namespace Gcm.Client
{
	public static class Constants
	{
		public const string INTENT_FROM_GCM_MESSAGE = "com.google.android.c2dm.intent.RECEIVE";
		public const string INTENT_FROM_GCM_REGISTRATION_CALLBACK = "com.google.android.c2dm.intent.REGISTRATION";
		public const string INTENT_FROM_GCM_LIBRARY_RETRY = "com.google.android.gcm.intent.RETRY";
		public const string PERMISSION_GCM_INTENTS = "com.google.android.c2dm.permission.SEND";
		public const string EXTRA_REGISTRATION_ID = "registration_id";
		public const string EXTRA_UNREGISTERED = "unregistered";
		public const string EXTRA_ERROR = "error";
	}

	public static class GcmClient
	{
		/// <summary>Throws unless the device has Google Play services to deliver push messages.</summary>
		public static void CheckDevice(global::Android.Content.Context context)
		{
			if (!GooglePlayServicesDevice.Installed)
				throw new InvalidOperationException("Device does not have package " + GooglePlayServicesDevice.Package);
		}

		/// <summary>Throws unless the app's manifest has a receiver for GCM's messages and registrations.</summary>
		public static void CheckManifest(global::Android.Content.Context context)
		{
			foreach (string action in new[] { Constants.INTENT_FROM_GCM_MESSAGE, Constants.INTENT_FROM_GCM_REGISTRATION_CALLBACK })
				if (!ActivityThread.HasReceiver(action))
					throw new InvalidOperationException("No receiver allowed to receive " + action);
		}

		/// <summary>Play services answers with the app's registration id, broadcast to its receiver.</summary>
		public static void Register(global::Android.Content.Context context, params string[] senderIds)
		{
			CheckDevice(context);
			byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(GooglePlayServicesDevice.InstanceId + " " + context.PackageName + " " + string.Join(",", senderIds)));
			string id = "APA91b" + Convert.ToBase64String(hash).TrimEnd('=').Replace('+', '-').Replace('/', '_');
			var intent = new global::Android.Content.Intent(Constants.INTENT_FROM_GCM_REGISTRATION_CALLBACK).AddCategory(context.PackageName);
			Console.WriteLine("I/GCM: registered {0} for senders {1}: {2}", context.PackageName, string.Join(",", senderIds), id);
			ActivityThread.SendBroadcast(intent.PutExtra(Constants.EXTRA_REGISTRATION_ID, id));
		}
	}

	/// <summary>Hands every GCM intent it receives to the service T.</summary>
	public abstract class GcmBroadcastReceiverBase<T> : global::Android.Content.BroadcastReceiver where T : GcmServiceBase
	{
		public override void OnReceive(global::Android.Content.Context context, global::Android.Content.Intent intent)
		{
			intent.ComponentType = typeof(T);
			context.StartService(intent);
		}
	}

	/// <summary>Dispatches the GCM intents it is started with to the On* handlers.</summary>
	public abstract class GcmServiceBase : global::Android.App.Service
	{
		protected string[] SenderIds { get; private set; }

		protected GcmServiceBase(params string[] senderIds) { SenderIds = senderIds; }

		public override global::Android.OS.IBinder OnBind(global::Android.Content.Intent intent) { return null; }

		public override global::Android.App.StartCommandResult OnStartCommand(global::Android.Content.Intent intent, global::Android.App.StartCommandFlags flags, int startId)
		{
			switch (intent.Action)
			{
				case Constants.INTENT_FROM_GCM_MESSAGE:
					OnMessage(this, intent);
					break;
				case Constants.INTENT_FROM_GCM_REGISTRATION_CALLBACK:
					string error = intent.GetStringExtra(Constants.EXTRA_ERROR);
					if (error != null)
					{
						if (!OnRecoverableError(this, error))
							OnError(this, error);
					}
					else if (intent.GetStringExtra(Constants.EXTRA_UNREGISTERED) != null)
						OnUnRegistered(this, intent.GetStringExtra(Constants.EXTRA_UNREGISTERED));
					else
						OnRegistered(this, intent.GetStringExtra(Constants.EXTRA_REGISTRATION_ID));
					break;
			}
			return global::Android.App.StartCommandResult.NotSticky;
		}

		protected abstract void OnMessage(global::Android.Content.Context context, global::Android.Content.Intent intent);
		protected abstract void OnError(global::Android.Content.Context context, string errorId);
		protected abstract void OnRegistered(global::Android.Content.Context context, string registrationId);
		protected abstract void OnUnRegistered(global::Android.Content.Context context, string registrationId);
		protected virtual bool OnRecoverableError(global::Android.Content.Context context, string errorId) { return true; }
	}
}
