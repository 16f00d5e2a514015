// Stand-in for the Java side of the offer-wall SDK (com.beldarex.*) that 002_ComBeldarex binds:
// reached only through JNIEnv. Connecting succeeds; placements are requested and shown with no
// content (the request succeeds, nothing is available); no currency is earned.
using System;
using Android.OS;
using Android.Runtime;

namespace Android.Runtime.Sdk
{
	/// <summary>
	/// These Java classes are answered in managed code through JNIEnv. A placement's requestContent
	/// posts to the main looper, then calls onRequestFailure or onRequestSuccess on the listener's
	/// Java object and passes the placement's Self handle. showContent only logs, and the setters
	/// only store values.
	/// </summary>
	[JavaClass("com/beldarex/Beldarex")]
	internal static class BeldarexSdk
	{
		internal static volatile bool Connected;
		static string s_GcmSender;
		static int s_UserLevel;
		static readonly string[] s_Cohorts = new string[6];

		static void connect(object context, string appKey)
		{
			Connected = true;
			Console.WriteLine("I/Beldarex: connected, app key {0}", appKey);
		}

		static void onActivityStart(object activity) { Console.WriteLine("I/Beldarex: activity start {0}", activity); }
		static void onActivityStop(object activity) { Console.WriteLine("I/Beldarex: activity stop {0}", activity); }
		static void setGcmSender(string senderId) { s_GcmSender = senderId; }
		static void setUserLevel(int level) { s_UserLevel = level; }

		static void setUserCohortVariable(int index, string value)
		{
			if (index >= 1 && index <= 5)
				s_Cohorts[index] = value;
		}

		static void trackPurchase(string productId, string currencyCode, double price, string campaignId)
		{
			Console.WriteLine("I/Beldarex: purchase {0} {1} {2} {3}", productId, price, currencyCode, campaignId);
		}
	}

	[JavaClass("com/beldarex/TJError")]
	internal sealed class TJErrorSdk
	{
		internal int code;
		internal IntPtr message;

		TJErrorSdk(int code, string message)
		{
			this.code = code;
			this.message = JNIEnv.NewString(message);
		}
	}

	/// <summary>A placement: requests answer on the main looper, through the listener's Java methods.</summary>
	[JavaClass("com/beldarex/TJPlacement")]
	internal sealed class TJPlacementSdk : IJavaSide
	{
		readonly string m_Name;
		readonly IntPtr m_Listener;
		readonly string m_Guid = Guid.NewGuid().ToString();
		bool m_Requested;

		public IntPtr Self { get; set; }

		TJPlacementSdk(object context, string name, IntPtr listener)
		{
			m_Name = name;
			m_Listener = listener;
		}

		string getGUID() { return m_Guid; }
		string getName() { return m_Name; }
		IntPtr getListener() { return m_Listener; }
		bool isContentAvailable() { return false; }
		bool isContentReady() { return false; }
		void b() { m_Requested = false; }

		unsafe void Callback(string method, string sig, IntPtr arg)
		{
			if (m_Listener == IntPtr.Zero)
				return;
			var cls = JNIEnv.GetObjectClass(m_Listener);
			var args = stackalloc JValue[2];
			args[0] = new JValue(Self);
			args[1] = new JValue(arg);
			JNIEnv.CallVoidMethod(m_Listener, JNIEnv.GetMethodID(cls, method, sig), args);
			JNIEnv.DeleteLocalRef(cls);
		}

		void requestContent()
		{
			new Handler(Looper.MainLooper).Post(() => {
				if (!BeldarexSdk.Connected) {
					var err = JNIEnv.StartCreateInstance("com/beldarex/TJError", "(ILjava/lang/String;)V");
					var msg = JNIEnv.NewString("SDK not connected");
					JNIEnv.FinishCreateInstance(err, "(ILjava/lang/String;)V", new JValue(-1), new JValue(msg));
					Callback("onRequestFailure", "(Lcom/beldarex/TJPlacement;Lcom/beldarex/TJError;)V", err);
					JNIEnv.DeleteLocalRef(msg);
					JNIEnv.DeleteLocalRef(err);
					return;
				}
				m_Requested = true;
				Console.WriteLine("I/Beldarex: placement {0} requested: no content", m_Name);
				Callback("onRequestSuccess", "(Lcom/beldarex/TJPlacement;)V", IntPtr.Zero);
			});
		}

		void showContent()
		{
			Console.WriteLine("I/Beldarex: placement {0} show: {1}", m_Name, m_Requested ? "no content available" : "not requested");
		}
	}
}
