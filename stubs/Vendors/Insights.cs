// Stand-in for Xamarin.Insights (crash and warning reports): reports are logged, nothing is sent; no crash reports are stored.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin
{
	public static class Insights
	{
		public enum Severity { Warning, Error, Critical }

		public static bool IsInitialized { get; private set; }

		/// <summary>Raised at start when crash reports of an earlier run wait; this device stores none.</summary>
		public static event EventHandler<bool> HasPendingCrashReport;

		public static void Initialize(string apiKey, global::Android.Content.Context appContext, bool ensureJavaCrashReports = true)
		{
			IsInitialized = true;
		}

		public static Task PurgePendingCrashReports() { return Task.CompletedTask; }

		public static void Identify(string uniqueIdentifier, IDictionary<string, string> table)
		{
			Console.WriteLine("[Insights] user {0}", uniqueIdentifier);
		}

		public static void Report(Exception exception, Severity warningLevel) { Report(exception, null, warningLevel); }

		public static void Report(Exception exception, IDictionary extraData, Severity warningLevel)
		{
			Console.WriteLine("[Insights] {0}: {1}{2}", warningLevel, exception, extraData != null ? string.Format(" ({0} extra)", extraData.Count) : "");
		}
	}
}
