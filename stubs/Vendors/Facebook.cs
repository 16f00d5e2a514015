// Stand-in for the Facebook SDK binding (Xamarin.Facebook): app events that are not sent; sign-in is not offered.
using System;

namespace Xamarin.Facebook
{
	public static class FacebookSdk
	{
		public static void SdkInitialize(global::Android.Content.Context applicationContext) { Console.WriteLine("[Facebook] SDK started, nothing is sent"); }
	}
}

namespace Xamarin.Facebook.AppEvents
{
	public static class AppEventsLogger
	{
		public static void ActivateApp(global::Android.Content.Context context, string applicationId) { Console.WriteLine("[Facebook] app activated"); }
		public static void DeactivateApp(global::Android.Content.Context context, string applicationId) { Console.WriteLine("[Facebook] app deactivated"); }
		public static void OnContextStop() { }
	}
}
