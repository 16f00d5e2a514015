/*
 * Keeps a static snapshot of device facts: memory, screen size and DPI, device name, OS string,
 * CPU line, SDK level, Play services version and advertising ID. SetAndroidContext gathers them
 * from an activity, and read-only properties expose them. The static constructor and Reinitialize
 * reset the fields to placeholders (memory -1, zero vectors, empty strings), while Clear sets them
 * to null and zero instead. Frontend.Version.UseOldVersion routes both setup and reset to legacy
 * paths that leave the SDK level and Play services version untouched. The advertising ID arrives
 * later from a thread-pool thread, and device ID and culture are set by separate calls.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using SyraLin.Math;

namespace SyraLin.Config
{
    public static class SystemConfiguration
    {
        [SyraLin.Base.MergerCustomReset]
        internal static void VersionChangeReset()
        {
            Clear();
        }

        internal static void VersionChangeRestart()
        {
            Reinitialize();
        }

        /// <summary>
        /// The reset counter is bumped before the fields return to their placeholders.
        /// </summary>
        internal static void VersionChangeInit()
        {
            IncrementResetCounter();
            Reinitialize();
        }


        /// <summary>
        /// Set by SetAndroidContext and read by GetMemorySize on SDK 16 and above, so it must be
        /// assigned before that call.
        /// </summary>
        private static Android.Content.Context m_Context;
		private static long m_MemorySize;
        private static Vector2 m_ScreenSize;
        private static Vector2 m_ScreenDPI;
        private static string m_DeviceName;
        private static string m_DeviceId;
        private static string m_OSString;
        private static Platform m_Platform;
        private static string m_CPUInfo;
        private static CultureInfo m_SystemCulture;
        private static AdvertiserIdType m_AdvertiserIdType;
        private static string m_AdvertiserId;
        private static int m_AndroidSDKLevel;
        private static string m_PlayServicesVersion;

		public static void SetAndroidContext(Android.App.Activity activity)
		{
            if (Frontend.Version.UseOldVersion)
            {
                SetAndroidContextLegacy(activity);
                return;
            }

			// The context is assigned first because GetMemorySize reads m_Context.
			m_Context = activity;
			m_MemorySize = GetMemorySize();
			Android.Views.Display display = activity.WindowManager.DefaultDisplay;
			if ((int)Android.OS.Build.VERSION.SdkInt >= 13)
			{
				Android.Graphics.Point ti_size = new Android.Graphics.Point();
				display.GetRealSize(ti_size);
				m_ScreenSize = new Vector2(ti_size.X, ti_size.Y);
			}
			else
			{
				m_ScreenSize = new Vector2(display.Width, display.Height);
			}
			Android.Util.DisplayMetrics metrics = activity.Resources.DisplayMetrics;
			m_ScreenDPI = new Vector2(metrics.Xdpi, metrics.Ydpi);
			string manufacturer = Android.OS.Build.Manufacturer;
			string model = Android.OS.Build.Model;
			// The manufacturer is prefixed unless the model already starts with it, ignoring case.
			// For example, manufacturer "Acme" and model "Phone X" give "Acme Phone X", while
			// model "ACME Phone" stays as it is.
			if (!model.StartsWith(manufacturer, true, CultureInfo.InvariantCulture))
			{
				model = manufacturer+' '+model;
			}
			m_DeviceName = model;
			// For example, release "10" with fingerprint F gives "10 (F)".
			m_OSString = string.Format("{0} ({1})", Android.OS.Build.VERSION.Release, Android.OS.Build.Fingerprint);
			m_Platform = Platform.Android;
			m_CPUInfo = GetCPUInfo();
			m_AndroidSDKLevel = (int)Android.OS.Build.VERSION.SdkInt;
			
			// The version is looked up by package name. Any exception, such as the package being
			// absent, leaves m_PlayServicesVersion at its earlier value, which is null after a
			// reset.
			try {
				Android.Content.PM.PackageInfo packageinfo = activity.PackageManager.GetPackageInfo( "com.google.android.gms", 0 );
				if ( packageinfo != null )
				{
					m_PlayServicesVersion = packageinfo.VersionName;
				}
			} catch (Exception exception) {}

			// The lookup runs on a pool thread, so this method returns at once. AdvertiserId and
			// AdvertiserIdType keep their earlier values until that work finishes.
			ThreadPool.UnsafeQueueUserWorkItem(delegate(object o) { GetAdvertisingId(activity); }, null);
		}

		/// <summary>
		/// Gathers the same facts as the non-legacy path, except the SDK level and Play services
		/// version, which it does not set.
		/// </summary>
		public static void SetAndroidContextLegacy(Android.App.Activity activity)
		{
            m_Context = activity;
            m_MemorySize = GetMemorySize();
            Android.Views.Display display = activity.WindowManager.DefaultDisplay;
            if ((int)Android.OS.Build.VERSION.SdkInt >= 13)
            {
                Android.Graphics.Point ti_size = new Android.Graphics.Point();
                display.GetRealSize(ti_size);
                m_ScreenSize = new Vector2(ti_size.X, ti_size.Y);
            }
            else
            {
                m_ScreenSize = new Vector2(display.Width, display.Height);
            }
            Android.Util.DisplayMetrics metrics = activity.Resources.DisplayMetrics;
            m_ScreenDPI = new Vector2(metrics.Xdpi, metrics.Ydpi);
            string manufacturer = Android.OS.Build.Manufacturer;
            string model = Android.OS.Build.Model;
            if (!model.StartsWith(manufacturer, true, CultureInfo.InvariantCulture))
            {
                model = manufacturer + ' ' + model;
            }
            m_DeviceName = model;
            m_OSString = string.Format("{0} ({1})", Android.OS.Build.VERSION.Release, Android.OS.Build.Fingerprint);
            m_Platform = Platform.Android;
            m_CPUInfo = GetCPUInfo();
            ThreadPool.UnsafeQueueUserWorkItem(delegate (object o) { GetAdvertisingId(activity); }, null);
		}

		/// <summary>
		/// The type becomes GooglePlay only for a non-empty ID; an empty ID with no exception
		/// leaves the type unchanged. Any exception sets the type to None and the ID to empty.
		/// </summary>
		public static void GetAdvertisingId(Android.App.Activity activity)
		{
			try {
				Android.Gms.Ads.Identifier.AdvertisingIdClient.Info info = Android.Gms.Ads.Identifier.AdvertisingIdClient.GetAdvertisingIdInfo( activity );
				m_AdvertiserId = info.Id;
				if (!string.IsNullOrEmpty( m_AdvertiserId ))
				{
					m_AdvertiserIdType = AdvertiserIdType.GooglePlay;
				}
			} catch (Exception exception) {
				m_AdvertiserIdType = AdvertiserIdType.None;
				m_AdvertiserId = string.Empty;
			}
		}

		/// <summary>
		/// On SDK 16 and above the total memory in bytes comes from ActivityManager. Otherwise only
		/// the first line of /proc/meminfo is read. For "MemTotal:   2048000 kB", the text between
		/// the 9-character label and the 2-character unit parses, with whitespace allowed, to
		/// 2048000, giving 2097152000 bytes. A line that does not match or parse returns 0.
		/// </summary>
		private static long GetMemorySize()
		{
			if ((int)Android.OS.Build.VERSION.SdkInt >= 16)
			{
				Android.App.ActivityManager.MemoryInfo mi = new Android.App.ActivityManager.MemoryInfo();
				Android.App.ActivityManager activityManager = Android.App.ActivityManager.FromContext(m_Context);
				activityManager.GetMemoryInfo(mi);
				return mi.TotalMem;
			}
			else
			{
				using (System.IO.StreamReader reader = new System.IO.StreamReader("/proc/meminfo"))
				{
					string line = reader.ReadLine();
					if (line.StartsWith("MemTotal:") && line.EndsWith("kB"))
					{
						string value = line.Substring(9, line.Length-9-2);
						long ret;
						if (long.TryParse(value, out ret))
						{
							return ret * 1024;
						}
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// Runs cat on /proc/cpuinfo, collects the output in 1024-byte reads and returns the first
		/// line without its first 12 characters. Any exception, including a first line shorter than
		/// 12 characters, returns "Error".
		/// </summary>
		private static string GetCPUInfo()
		{
			string ret;
			try
			{
				Java.Lang.ProcessBuilder cmd = new Java.Lang.ProcessBuilder(new string[] { "/system/bin/cat", "/proc/cpuinfo" });
				// Error output is merged into the same stream, so it is read like normal output.
				cmd.RedirectErrorStream(true);
				Java.Lang.Process process = cmd.Start();
				System.IO.Stream inputStream = process.InputStream;
				byte[] nBuffer = new byte[1024];
				System.Text.StringBuilder strBuild = new System.Text.StringBuilder();
				int nLen = 0;
				do
				{
					nLen = inputStream.Read(nBuffer, 0, nBuffer.Length);
					if (nLen > 0)
					{
						string strBuff = System.Text.Encoding.Default.GetString(nBuffer);
						strBuild.Append(strBuff);
					}
				}
				while (nLen > 0);
				inputStream.Close();
				string[] strArray = strBuild.ToString().Split('\n');
				ret = strArray[0].Substring(12);
			}
			catch (Exception ex)
			{
				ret = "Error";
			}
			return ret;
		}

		/// <summary>
		/// Reads -1 after the constructor or Reinitialize, and 0 after Clear or when /proc/meminfo
		/// cannot be parsed.
		/// </summary>
		public static long PhysicalMemorySize { get { return m_MemorySize; } }

		public static Vector2 ScreenSize { get { return m_ScreenSize; } }

        public static Vector2 ScreenDPI { get { return m_ScreenDPI; } }

        public static string Devicename { get { return m_DeviceName; } }

        public static string OSString { get { return m_OSString; } }

        public static Platform Platform { get { return m_Platform; } }

        public static string DeviceId { get { return m_DeviceId; } }

        public static string CPUInfo { get { return m_CPUInfo; } }

        public static AdvertiserIdType AdvertiserIdType { get { return m_AdvertiserIdType; } }
        public static string AdvertiserId { get { return m_AdvertiserId; } }

        public static CultureInfo SystemCulture { get { return m_SystemCulture; } }

		public static int AndroidSDKLevel { get { return m_AndroidSDKLevel; } }
		
		public static string PlayServicesVersion { get { return m_PlayServicesVersion; } }
		
		/// <summary>
		/// This is the only place the device ID is set, and every reset path clears it.
		/// </summary>
		public static void SetDeviceId(string id)
        {
            m_DeviceId = id;
        }

        /// <summary>
        /// Captures the calling thread's current culture at the time of the call. Only Clear resets
        /// it; Reinitialize and the legacy defaults leave it alone.
        /// </summary>
        public static void InitSystemCulture()
        {
            m_SystemCulture = CultureInfo.CurrentCulture;
        }

        /// <summary>
        /// Runs once before the class is first used, reading UseOldVersion at that moment.
        /// </summary>
        static SystemConfiguration()
        {
            if (Frontend.Version.UseOldVersion)
            {
                InitLegacyDefaults();
                return;
            }

            m_MemorySize = -1;
			m_ScreenSize = Vector2.Zero;
			m_ScreenDPI = Vector2.Zero;
			m_DeviceName = String.Empty;
			m_DeviceId = String.Empty;
			m_OSString = String.Empty;
			m_Platform = Platform.Unknown;
			m_CPUInfo = String.Empty;
			m_AdvertiserIdType = AdvertiserIdType.None;
			m_AdvertiserId = String.Empty;
		    m_AndroidSDKLevel = 0;
		    m_PlayServicesVersion = null;
		}

        /// <summary>
        /// Omits the SDK level and Play services version, so those keep whatever values they had.
        /// </summary>
        private static void InitLegacyDefaults()
        {
            m_MemorySize = -1;
            m_ScreenSize = Vector2.Zero;
            m_ScreenDPI = Vector2.Zero;
            m_DeviceName = String.Empty;
            m_DeviceId = String.Empty;
            m_OSString = String.Empty;
            m_Platform = Platform.Unknown;
            m_CPUInfo = String.Empty;
            m_AdvertiserIdType = AdvertiserIdType.None;
            m_AdvertiserId = String.Empty;
        }

        /// <summary>
        /// Uses null and zero where the other resets use empty strings and -1. It is the only reset
        /// that drops the context and culture, and it leaves screen size and DPI as they were.
        /// </summary>
        public static void Clear()
        {
            m_PlayServicesVersion = null;
            m_AndroidSDKLevel = 0;
            m_AdvertiserId = null;
            m_AdvertiserIdType = AdvertiserIdType.None;
            m_SystemCulture = null;
            m_CPUInfo = null;
            m_Platform = Platform.Unknown;
            m_OSString = null;
            m_DeviceId = null;
            m_DeviceName = null;
            m_MemorySize = 0;
            m_Context = null;
        }

        /// <summary>
        /// Matches the non-legacy static constructor, and leaves the context and culture unchanged.
        /// </summary>
        public static void Reinitialize()
        {
            if (Frontend.Version.UseOldVersion)
            {
                InitLegacyDefaults();
                return;
            }

            m_MemorySize = -1;
            m_ScreenSize = Vector2.Zero;
            m_ScreenDPI = Vector2.Zero;
            m_DeviceName = String.Empty;
            m_DeviceId = String.Empty;
            m_OSString = String.Empty;
            m_Platform = Platform.Unknown;
            m_CPUInfo = String.Empty;
            m_AdvertiserIdType = AdvertiserIdType.None;
            m_AdvertiserId = String.Empty;
            m_AndroidSDKLevel = 0;
            m_PlayServicesVersion = null;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
        public static void IncrementResetCounter()
        {
            Frontend.VersionManager.ResetCounter += 1;
        }
    }

}
