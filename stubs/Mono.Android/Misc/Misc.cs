// Stand-in for the small Android namespaces the code calls: Android.Net (Uri, ConnectivityManager
// reporting the network up), Android.Util (Log to stdout, DisplayMetrics), Android.Text,
// Android.Provider (Settings.System), Android (Resource.Attribute), Android.Support.V4.App
// (NotificationCompat building a Notification).
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Runtime;

namespace Android.Net
{
	public class Uri : Java.Lang.Object
	{
		readonly string m_Value;
		Uri(string value) { m_Value = value; }
		public static Uri Parse(string uriString) { return new Uri(uriString); }
		/// <summary>
		/// This takes everything before the first ':', while Android stops at a '/', '?' or '#' and
		/// then reports no scheme (null); for example, "a/b:c" has the scheme "a/b" here.
		/// </summary>
		public string Scheme { get { int i = m_Value.IndexOf(':'); return i < 0 ? null : m_Value.Substring(0, i); } }
		public override string ToString() { return m_Value; }
	}

	public enum ConnectivityType { Mobile = 0, Wifi = 1, Ethernet = 9 }

	public class NetworkInfo : Java.Lang.Object
	{
		public bool IsAvailable { get { return true; } }
		public bool IsConnected { get { return true; } }
		public ConnectivityType Type { get { return ConnectivityType.Ethernet; } }
	}

	/// <summary>The host's network is taken as up (wired, unmetered).</summary>
	public class ConnectivityManager : Java.Lang.Object
	{
		public NetworkInfo ActiveNetworkInfo { get { return new NetworkInfo(); } }
		public bool IsActiveNetworkMetered { get { return false; } }
	}
}

namespace Android.Util
{
	public class AndroidException : Java.Lang.Exception
	{
		public AndroidException() { }
		public AndroidException(string message) : base(message) { }
	}

	public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2 }

	public class DisplayMetrics : Java.Lang.Object
	{
		public int WidthPixels { get; set; }
		public int HeightPixels { get; set; }
		public float Xdpi { get; set; }
		public float Ydpi { get; set; }
	}

	/// <summary>Writes log lines to standard output as "P/tag: message".</summary>
	public static class Log
	{
		static int Write(string p, string tag, string msg) { Console.WriteLine("{0}/{1}: {2}", p, tag, msg); return msg.Length; }
		public static int Verbose(string tag, string msg) { return Write("V", tag, msg); }
		public static int Debug(string tag, string msg) { return Write("D", tag, msg); }
		public static int Info(string tag, string msg) { return Write("I", tag, msg); }
		public static int Warn(string tag, string msg) { return Write("W", tag, msg); }
		public static int Error(string tag, string msg) { return Write("E", tag, msg); }
	}

	public interface IAttributeSet : IJavaObject { }
}

namespace Android.Text
{
	[Flags]
	public enum InputTypes
	{
		ClassText = 1,
		ClassNumber = 2,
		TextVariationWebEmailAddress = 0xd0,
		TextFlagNoSuggestions = 0x80000,
	}

	public interface IInputFilter : IJavaObject
	{
		/// <summary>The text to insert instead of source (null keeps it) when it replaces dest[dstart..dend).</summary>
		string Filter(string source, string dest, int dstart, int dend);
	}

	public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
	{
		readonly int m_Max;
		public InputFilterLengthFilter(int max) { m_Max = max; }

		public string Filter(string source, string dest, int dstart, int dend)
		{
			int keep = m_Max - (dest.Length - (dend - dstart));
			if (keep <= 0) return "";
			// Android's LengthFilter also drops one more char rather than split a surrogate pair,
			// which this stub does not; for example, with max 5, dest "abcd", dstart = dend = 4
			// and source "xyz", keep is 1, so the result is "x".
			return keep >= source.Length ? null : source.Substring(0, keep);
		}
	}

	public class AfterTextChangedEventArgs : EventArgs
	{
		public AfterTextChangedEventArgs(string editable) { Editable = editable; }
		public string Editable { get; private set; }
	}
}

namespace Android.Provider
{
	public static class Settings
	{
		public class SettingNotFoundException : Android.Util.AndroidException
		{
			public SettingNotFoundException(string name) : base(name) { }
		}

		public static class System
		{
			public const string ScreenBrightness = "screen_brightness";
			public const string ScreenBrightnessMode = "screen_brightness_mode";

			public static Android.Net.Uri DefaultNotificationUri { get { return Android.Net.Uri.Parse("content://settings/system/notification_sound"); } }

			/// <summary>Manual brightness at full level: the values a device with no sensor reports.</summary>
			public static int GetInt(ContentResolver cr, string name)
			{
				switch (name) {
				case ScreenBrightness: return 255;
				case ScreenBrightnessMode: return (int)Android.Provider.ScreenBrightness.ModeManual;
				}
				throw new SettingNotFoundException(name);
			}
		}
	}

	public enum ScreenBrightness { ModeManual = 0, ModeAutomatic = 1 }
}

namespace Android
{
	public static class Resource
	{
		public static class Attribute
		{
			public const int ProgressBarStyleHorizontal = 16842872;
		}
	}
}

namespace Android.Support.V4.App
{
	public static class NotificationCompat
	{
		public abstract class Style : Java.Lang.Object
		{
			internal readonly List<string> Lines = new List<string>();
			internal string Summary;
		}

		public class InboxStyle : Style
		{
			public InboxStyle() { }
			public InboxStyle AddLine(string cs) { Lines.Add(cs); return this; }
			public InboxStyle SetSummaryText(string cs) { Summary = cs; return this; }
		}

		public class Builder : Java.Lang.Object
		{
			string m_Title, m_Text;
			Style m_Style;
			PendingIntent m_ContentIntent;
			bool m_AutoCancel;

			public Builder(Context context) { }
			public Builder SetAutoCancel(bool autoCancel) { m_AutoCancel = autoCancel; return this; }
			public Builder SetContentIntent(PendingIntent intent) { m_ContentIntent = intent; return this; }
			public Builder SetContentText(string text) { m_Text = text; return this; }
			public Builder SetContentTitle(string title) { m_Title = title; return this; }
			public Builder SetSmallIcon(int icon) { return this; }
			public Builder SetSound(Android.Net.Uri sound) { return this; }
			public Builder SetStyle(Style style) { m_Style = style; return this; }
			public Builder SetVibrate(long[] pattern) { return this; }

			public Notification Build()
			{
				// Text becomes the style's summary when one is set, whereas Android keeps the
				// content text and shows the summary below the inbox lines; the icon, sound and
				// vibration pattern given to the builder are not passed on.
				return new Notification { Title = m_Title, Text = m_Style != null && m_Style.Summary != null ? m_Style.Summary : m_Text, Lines = m_Style == null ? null : m_Style.Lines,
					ContentIntent = m_ContentIntent, AutoCancel = m_AutoCancel };
			}
		}
	}
}
