/*
 * Sends crash and warning reports to HockeyApp and Xamarin Insights. InitHockeyApp registers the
 * HockeyApp crash manager with a callback that supplies the user id stored by ReportUser, and
 * hooks the Android, AppDomain and task-scheduler unhandled-exception events to write traces.
 * ReportWarning reports to whichever of the two services is initialized, so HockeyApp gets
 * warnings only after InitHockeyApp has run.
 */
using System;
using Android.Content;
using System.Collections;
using System.Collections.Generic;
using Android.Runtime;
using SyraLin.Base;

namespace SyraLin.Diagnostic
{
	public static class DebugManager
	{
		/// <summary>
		/// UserID reads s_UserId each time it is asked for, so a later ReportUser call is reflected
		/// in crash reports; the description is always empty.
		/// </summary>
		private class HACrashCallback : HockeyApp.CrashManagerListener
		{
			public override string UserID
			{
				get
				{
					return s_UserId;
				}
			}

			public override string Description
			{
				get
				{
					return String.Empty;
				}
			}
		}

		static HACrashCallback s_haCrash;

		static bool s_HockeyappInit = false;
		static string s_UserId = String.Empty;
		static Dictionary<string, string> s_AdditionalUserData;
		/// <summary>
		/// Set only for the length of one trace write in ReportWarning, then cleared back to null.
		/// </summary>
		static IDictionary s_AdditionalCrashData;

		public static void InitHockeyApp(Context context, string key)
		{
			s_haCrash = new HACrashCallback();

			HockeyApp.CrashManager.Register(context, key, s_haCrash);
			HockeyApp.TraceWriter.Initialize(s_haCrash);

			// Add custom Unhandled Exception Handlers
			Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser += (sender, args) => 
				{
					HockeyApp.TraceWriter.WriteTrace(args.Exception);
					// Setting Handled tells the Android runtime the exception was dealt with once
					// the trace is written.
					args.Handled = true;
				};

			AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
				{
					HockeyApp.TraceWriter.WriteTrace(args.ExceptionObject);
				};

			// Needed for swallowed task exceptions
			System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (sender, args) =>
				{
					HockeyApp.TraceWriter.WriteTrace(args.Exception);
				};

			// Set last, so IsHockeyAppInitialized is true only after registration and all three
			// handlers are in place.
			s_HockeyappInit = true;
		}

		public static bool IsHockeyAppInitialized
		{
			get
			{
				return s_HockeyappInit;
			}
		}

		[MergerForceUpdate]
		public static void ReportWarning(Exception e, IDictionary extraData = null)
		{
			if (Xamarin.Insights.IsInitialized)
			{
				if (null != extraData)
				{
					Xamarin.Insights.Report(e, extraData, Xamarin.Insights.Severity.Warning);
				}
				else
				{
					Xamarin.Insights.Report(e, Xamarin.Insights.Severity.Warning);
				}
			}

			if (s_HockeyappInit)
			{
				s_AdditionalCrashData = extraData;
				HockeyApp.TraceWriter.WriteTrace(e, false);
				s_AdditionalCrashData = null;
			}
		}

		[MergerForceUpdate]
		public static void ReportUser(string id, IDictionary<string, string> additionalData)
		{
			if (Xamarin.Insights.IsInitialized)
			{
				Xamarin.Insights.Identify(id, additionalData);
			}

			s_UserId = id;
			// Copies additionalData; a null argument makes the Dictionary constructor throw, after
			// s_UserId has already been changed.
			s_AdditionalUserData = new Dictionary<string, string>(additionalData);
		}

		[MergerCustomReset]
		internal static void Reset()
		{
		}
	}
}
