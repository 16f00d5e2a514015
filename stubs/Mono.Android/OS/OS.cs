// Stand-in for Android.OS: Build, Bundle, Environment (storage under the run folder), StatFs (the
// real disk), Process (thread ids and priorities), IBinder/IInterface.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Android.Runtime;

namespace Android.OS
{
	/// <summary>
	/// Gives a fixed build identity, an in-memory Bundle, storage folders under $ANDROID_DATA or
	/// ./android, and uses libc's statvfs, gettid, getpriority and setpriority for disk space and
	/// thread priorities.
	/// </summary>
	public enum BuildVersionCodes
	{
		JellyBean = 16,
		JellyBeanMr1 = 17,
		JellyBeanMr2 = 18,
		Kitkat = 19,
		Lollipop = 21,
		M = 23,
	}

	public static class Build
	{
		public static string Manufacturer { get { return "Linux"; } }
		public static string Model { get { return "AndroidHost"; } }
		public static string Fingerprint { get { return "linux/" + RuntimeInformation.OSDescription; } }

		public static class VERSION
		{
			/// <summary>
			/// Fixed at API 23 whatever the host runs.
			/// </summary>
			public static BuildVersionCodes SdkInt { get { return BuildVersionCodes.M; } }
			public static string Release { get { return "6.0"; } }
		}
	}

	public sealed class Bundle : Java.Lang.Object
	{
		readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();

		public Bundle() { }

		public bool ContainsKey(string key) { return m_Values.ContainsKey(key); }

		public Java.Lang.Object Get(string key)
		{
			object v;
			if (!m_Values.TryGetValue(key, out v) || v == null)
				return null;
			if (v is int) return new Java.Lang.Integer((int)v);
			if (v is bool) return new Java.Lang.Boolean((bool)v);
			if (v is string) return new Java.Lang.String((string)v);
			return v as Java.Lang.Object;
		}

		public int GetInt(string key, int defaultValue) { object v; return m_Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue; }
		public bool GetBoolean(string key, bool defaultValue) { object v; return m_Values.TryGetValue(key, out v) && v is bool ? (bool)v : defaultValue; }
		public string GetString(string key) { object v; m_Values.TryGetValue(key, out v); return v as string; }
		public Java.Lang.Object GetParcelable(string key) { object v; m_Values.TryGetValue(key, out v); return v as Java.Lang.Object; }
		public IList<string> GetStringArrayList(string key) { object v; m_Values.TryGetValue(key, out v); return v as IList<string>; }

		public void PutInt(string key, int value) { m_Values[key] = value; }
		public void PutBoolean(string key, bool value) { m_Values[key] = value; }
		public void PutString(string key, string value) { m_Values[key] = value; }
		public void PutParcelable(string key, Java.Lang.Object value) { m_Values[key] = value; }
		public void PutStringArrayList(string key, IList<string> value) { m_Values[key] = value == null ? null : new List<string>(value); }
		public ICollection<string> KeySet() { return m_Values.Keys; }
	}

	public static class Environment
	{
		public static string DirectoryDocuments { get { return "Documents"; } }

		/// <summary>The folder of the run that stands for the device storage: $ANDROID_DATA, else ./android.</summary>
		internal static string Root
		{
			get {
				var root = System.Environment.GetEnvironmentVariable("ANDROID_DATA");
				return Path.GetFullPath(string.IsNullOrEmpty(root) ? "android" : root);
			}
		}

		internal static Java.IO.File Dir(string path)
		{
			// Creates the folder, which Android's Environment does not; callers there must make it
			// themselves.
			Directory.CreateDirectory(path);
			return new Java.IO.File(path);
		}

		public static Java.IO.File ExternalStorageDirectory { get { return Dir(Path.Combine(Root, "sdcard")); } }

		public static Java.IO.File GetExternalStoragePublicDirectory(string type)
		{
			return Dir(Path.Combine(Root, "sdcard", type));
		}
	}

	/// <summary>File system statistics of the volume holding a path (statvfs).</summary>
	public class StatFs : Java.Lang.Object
	{
		[StructLayout(LayoutKind.Sequential)]
		struct statvfs_t
		{
			public ulong f_bsize, f_frsize, f_blocks, f_bfree, f_bavail, f_files, f_ffree, f_favail, f_fsid, f_flag, f_namemax;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)] public int[] spare;
		}

		[DllImport("libc", SetLastError = true)]
		static extern int statvfs(string path, out statvfs_t buf);

		statvfs_t m_Stat;

		public StatFs(string path) { Restat(path); }

		public void Restat(string path)
		{
			if (statvfs(path, out m_Stat) != 0)
				throw new ArgumentException("Invalid path: " + path);
		}

		public int BlockSize { get { return (int)m_Stat.f_frsize; } }
		public long BlockSizeLong { get { return (long)m_Stat.f_frsize; } }
		public int AvailableBlocks { get { return (int)Math.Min(int.MaxValue, m_Stat.f_bavail); } }
		public long AvailableBlocksLong { get { return (long)m_Stat.f_bavail; } }
		public long AvailableBytes { get { return (long)(m_Stat.f_bavail * m_Stat.f_frsize); } }
	}

	public enum ThreadPriority
	{
		Lowest = 19,
		Background = 10,
		Default = 0,
		Display = -4,
		UrgentDisplay = -8,
		Audio = -16,
		UrgentAudio = -19,
	}

	public static class Process
	{
		[DllImport("libc", SetLastError = true)] static extern int gettid();
		[DllImport("libc", SetLastError = true)] static extern int getpriority(int which, int who);
		[DllImport("libc", SetLastError = true)] static extern int setpriority(int which, int who, int prio);

		public static int MyTid() { return gettid(); }

		/// <summary>The nice value of a thread (-20 highest .. 19 lowest).</summary>
		public static int GetThreadPriority(int tid) { return getpriority(0, tid); }

		/// <summary>Sets the calling thread's nice value; raising priority needs privileges, so a refusal leaves it as it was, as on Android.</summary>
		public static void SetThreadPriority(ThreadPriority priority)
		{
			// A refusal is only logged here; Android's setThreadPriority throws a
			// SecurityException instead.
			if (setpriority(0, gettid(), (int)priority) != 0)
				Console.WriteLine("W/Process: setpriority({0}) refused (errno {1})", (int)priority, Marshal.GetLastWin32Error());
		}
	}

	public interface IBinder : IJavaObject { }

	public interface IInterface : IJavaObject { }
}
