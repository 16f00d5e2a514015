// Stand-in for the Chartboost SDK binding (Com.Chartboost.Sdk): an ad network that shows no ads.
using System;

namespace Com.Chartboost.Sdk
{
	public static class Chartboost
	{
		static global::Android.App.Activity s_Activity;

		public static void StartWithAppId(global::Android.App.Activity activity, string appId, string appSignature)
		{
			s_Activity = activity;
			Console.WriteLine("[Chartboost] started, no ads are shown");
		}

		public static void OnStart(global::Android.App.Activity activity) { s_Activity = activity; }
		public static void OnResume(global::Android.App.Activity activity) { s_Activity = activity; }
		public static void OnPause(global::Android.App.Activity activity) { }
		public static void OnStop(global::Android.App.Activity activity) { }

		public static void OnDestroy(global::Android.App.Activity activity)
		{
			if (s_Activity == activity)
				s_Activity = null;
		}

		/// <summary>True only when an ad on screen took the back press; no ad is ever shown.</summary>
		public static bool OnBackPressed() { return false; }
	}
}
