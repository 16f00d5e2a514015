// Stand-in for the Xamarin GCM client component (Gcm.Client): a device without Google Play services, so push registration fails.
using System;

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
		/// <summary>Throws: this device has no Google Play services to deliver push messages.</summary>
		public static void CheckDevice(global::Android.Content.Context context)
		{
			throw new InvalidOperationException("Device does not have Google Play services (GCM)");
		}

		public static void CheckManifest(global::Android.Content.Context context) { }

		public static void Register(global::Android.Content.Context context, params string[] senderIds)
		{
			CheckDevice(context);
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
