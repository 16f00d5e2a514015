// Stand-in for the HockeyApp SDK binding: crash traces are written to the log, nothing is uploaded; no updates are offered.
using System;

namespace HockeyApp
{
	public class CrashManagerListener
	{
		public virtual string UserID { get { return null; } }
		public virtual string Description { get { return null; } }
		public virtual bool ShouldAutoUploadCrashes() { return false; }
	}

	public static class CrashManager
	{
		internal static CrashManagerListener s_Listener;

		public static void Register(global::Android.Content.Context context, string appIdentifier) { Register(context, appIdentifier, null); }

		/// <summary>
		/// Only keeps the listener, and a null one leaves the earlier in place; HockeyApp's own
		/// Register also finds crash traces saved by earlier runs and sends them or asks to.
		/// </summary>
		public static void Register(global::Android.Content.Context context, string appIdentifier, CrashManagerListener listener)
		{
			s_Listener = listener ?? s_Listener;
		}
	}

	public static class TraceWriter
	{
		static CrashManagerListener s_Listener;

		public static void Initialize() { Initialize(null); }
		public static void Initialize(CrashManagerListener listener) { s_Listener = listener ?? CrashManager.s_Listener; }

		public static void WriteTrace(object exception) { WriteTrace(exception, true); }

		public static void WriteTrace(object exception, bool isFatal)
		{
			CrashManagerListener listener = s_Listener ?? CrashManager.s_Listener;
			Console.Error.WriteLine("[HockeyApp] {0} trace{1}: {2}", isFatal ? "crash" : "handled",
				listener != null && !string.IsNullOrEmpty(listener.UserID) ? " of user " + listener.UserID : "", exception);
		}
	}

	public static class Tracking
	{
		public static void StartUsage(global::Android.App.Activity activity) { }
		public static void StopUsage(global::Android.App.Activity activity) { }
	}

	public static class UpdateManager
	{
		/// <summary>Checks for a newer build: there is no update server, so none is offered.</summary>
		public static void Register(global::Android.App.Activity activity, string appIdentifier) { }
	}
}
