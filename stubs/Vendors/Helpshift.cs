// Stand-in for the Helpshift SDK binding (Com.Helpshift): customer support without a support server; FAQ requests are logged.
using System;
using System.Collections;

namespace Com.Helpshift
{
	public static class Helpshift
	{
		public static class ENABLE_CONTACT_US
		{
			public static Java.Lang.Object Always { get; } = new Java.Lang.Integer(0);
			public static Java.Lang.Object Never { get; } = new Java.Lang.Integer(1);
			public static Java.Lang.Object AfterViewingFaqs { get; } = new Java.Lang.Integer(2);
		}

		static string s_UserIdentifier;

		public static void install(global::Android.App.Application application, string apiKey, string domainName, string appId)
		{
			Console.WriteLine("[Helpshift] installed for {0}, no support server", domainName);
		}

		public static void setUserIdentifier(string userIdentifier) { s_UserIdentifier = userIdentifier; }

		public static void showFAQs(global::Android.App.Activity activity) { showFAQs(activity, null); }

		public static void showFAQs(global::Android.App.Activity activity, IDictionary config)
		{
			Console.WriteLine("[Helpshift] FAQs requested by user {0} ({1} options), none to show", s_UserIdentifier, config != null ? config.Count : 0);
		}

		/// <summary>Unread support messages: none arrive without a server.</summary>
		public static int notificationCount { get { return 0; } }
	}
}
