// Stand-in for the Adjust SDK binding (Com.Adjust.Sdk): attribution tracking that sends nothing; events are logged.
using System;

namespace Com.Adjust.Sdk
{
	public class AdjustConfig
	{
		/// <summary>
		/// The context argument is ignored in this stub, while the Adjust SDK keeps it for its
		/// running tracker.
		/// </summary>
		public AdjustConfig(global::Android.Content.Context context, string appToken, string environment)
		{
			AppToken = appToken;
			Environment = environment;
		}

		public string AppToken { get; private set; }
		public string Environment { get; private set; }
	}

	public class AdjustEvent
	{
		public AdjustEvent(string eventToken) { EventToken = eventToken; }

		public string EventToken { get; private set; }
		public double? Revenue { get; private set; }
		public string Currency { get; private set; }

		public void SetRevenue(double revenue, string currency)
		{
			Revenue = revenue;
			Currency = currency;
		}
	}

	public static class Adjust
	{
		static AdjustConfig s_Config;
		static bool s_Paused;

		public static void OnCreate(AdjustConfig config)
		{
			s_Config = config;
			Console.WriteLine("[Adjust] started ({0}), nothing is sent", config.Environment);
		}

		public static void OnPause() { s_Paused = true; }
		public static void OnResume() { s_Paused = false; }

		/// <summary>Events before OnCreate are dropped, as the SDK does when not started.</summary>
		public static void TrackEvent(AdjustEvent adjustEvent)
		{
			if (s_Config == null)
			{
				Console.WriteLine("[Adjust] not started, event {0} dropped", adjustEvent.EventToken);
				return;
			}
			Console.WriteLine("[Adjust] event {0}{1}{2}", adjustEvent.EventToken,
				adjustEvent.Revenue.HasValue ? string.Format(" revenue {0} {1}", adjustEvent.Revenue, adjustEvent.Currency) : "",
				s_Paused ? " (paused)" : "");
		}
	}
}
