// Stand-in for Android.App's dialogs and system services: AlertDialog (prints its text),
// ActivityManager, AlarmManager (alarms fire on the main looper), PendingIntent, notifications
// (printed; the host taps one to send its content intent), DownloadManager (HTTP downloads on the
// thread pool).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;

namespace Android.App
{
	#region dialogs
	public class Dialog : Java.Lang.Object
	{
		internal string m_Title, m_Message, m_Neutral;
		internal EventHandler<DialogClickEventArgs> m_NeutralHandler;
		bool m_Showing;
		static Dialog s_Top;

		public void Show()
		{
			m_Showing = true;
			s_Top = this;
			Console.WriteLine("I/Dialog: [{0}] {1}{2}", m_Title, m_Message, m_Neutral == null ? "" : " [" + m_Neutral + "]");
		}

		public void Dismiss()
		{
			if (m_Showing)
				Console.WriteLine("I/Dialog: [{0}] dismissed", m_Title);
			m_Showing = false;
			if (s_Top == this)
				s_Top = null;
		}

		/// <summary>The dialog on top has the key focus on its button: Enter presses it.</summary>
		internal static bool PressButton()
		{
			var d = s_Top;
			if (d == null || d.m_NeutralHandler == null)
				return false;
			d.m_NeutralHandler(d, new DialogClickEventArgs(-3));
			return true;
		}
	}

	public class AlertDialog : Dialog
	{
		public class Builder : Java.Lang.Object
		{
			readonly AlertDialog m_Dialog = new AlertDialog();
			/// <summary>
			/// The context is ignored here, and SetIcon drops its id, unlike Android, which themes
			/// the dialog from the context and shows the icon.
			/// </summary>
			public Builder(Context context) { }
			public Builder SetTitle(string title) { m_Dialog.m_Title = title; return this; }
			public Builder SetMessage(string message) { m_Dialog.m_Message = message; return this; }
			public Builder SetIcon(int iconId) { return this; }
			public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { m_Dialog.m_Neutral = text; m_Dialog.m_NeutralHandler = handler; return this; }
			/// <summary>
			/// Create returns the one dialog this builder filled, so a second call gives the same
			/// object, unlike Android, which builds a new dialog on each call.
			/// </summary>
			public AlertDialog Create() { return m_Dialog; }
		}
	}
	#endregion

	public class ActivityManager : Java.Lang.Object
	{
		public static ActivityManager FromContext(Context context) { return (ActivityManager)context.GetSystemService(Context.ActivityService); }

		/// <summary>
		/// A default ConfigurationInfo is made on each read, unlike Android, which fills it from
		/// the device's configuration.
		/// </summary>
		public ConfigurationInfo DeviceConfigurationInfo { get { return new ConfigurationInfo(); } }

		/// <summary>Total memory from /proc/meminfo.</summary>
		public void GetMemoryInfo(MemoryInfo outInfo)
		{
			foreach (var line in File.ReadLines("/proc/meminfo")) {
				var p = line.Split(new[] { ' ', ':' }, StringSplitOptions.RemoveEmptyEntries);
				if (p[0] == "MemTotal") outInfo.TotalMem = long.Parse(p[1]) * 1024;
				if (p[0] == "MemAvailable") outInfo.AvailMem = long.Parse(p[1]) * 1024;
			}
		}

		public class MemoryInfo : Java.Lang.Object
		{
			public long TotalMem { get; internal set; }
			public long AvailMem { get; internal set; }
		}
	}

	public enum AlarmType { Rtc = 1, RtcWakeup = 0 }

	[Flags]
	public enum PendingIntentFlags { NoCreate = 0x20000000, CancelCurrent = 0x10000000, UpdateCurrent = 0x08000000, OneShot = 0x40000000 }

	/// <summary>An intent kept to be sent later; equal when kind, request code and intent target match.</summary>
	public sealed class PendingIntent : Java.Lang.Object
	{
		internal const int KindActivity = 1, KindService = 2;
		static readonly List<PendingIntent> s_Live = new List<PendingIntent>();

		internal int Kind;
		internal int RequestCode;
		internal Intent Intent;
		internal Context Context;

		public IntentSender IntentSender { get { return new IntentSender(this); } }

		static string Key(Intent i) { return (i.ComponentType == null ? "" : i.ComponentType.FullName) + "|" + i.Action + "|" + i.Data; }

		static PendingIntent Get(int kind, Context context, int requestCode, Intent intent, PendingIntentFlags flags)
		{
			lock (s_Live) {
				// Matching compares only component type, action and data, unlike Android, which
				// also compares MIME type, package and categories. OneShot is ignored, while
				// Android lets such an intent be sent only once.
				var found = s_Live.FirstOrDefault(p => p.Kind == kind && p.RequestCode == requestCode && Key(p.Intent) == Key(intent));
				if ((flags & PendingIntentFlags.NoCreate) != 0)
					return found;
				if (found != null && (flags & PendingIntentFlags.CancelCurrent) != 0) {
					s_Live.Remove(found);
					found = null;
				}
				if (found != null) {
					if ((flags & PendingIntentFlags.UpdateCurrent) != 0)
						found.Intent = intent;
					return found;
				}
				var p2 = new PendingIntent { Kind = kind, RequestCode = requestCode, Intent = intent, Context = context };
				s_Live.Add(p2);
				return p2;
			}
		}

		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) { return Get(KindActivity, context, requestCode, intent, flags); }
		public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags) { return Get(KindService, context, requestCode, intent, flags); }

		public void Send()
		{
			if (Kind == KindActivity)
				Context.StartActivity(Intent);
			else
				Context.StartService(Intent);
		}
	}

	/// <summary>Alarms kept in a list and sent on the main looper when due (wall-clock milliseconds).</summary>
	public class AlarmManager : Java.Lang.Object
	{
		readonly Dictionary<PendingIntent, Action> m_Alarms = new Dictionary<PendingIntent, Action>();

		/// <summary>
		/// The alarm type is ignored, so RTC and RTC_WAKEUP behave alike, unlike Android, where
		/// only a wakeup alarm wakes a sleeping device.
		/// </summary>
		public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
		{
			Cancel(operation);
			long delay = Math.Max(0, triggerAtMillis - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
			Action fire = null;
			fire = () => {
				lock (m_Alarms) {
					Action cur;
					if (!m_Alarms.TryGetValue(operation, out cur) || cur != fire)
						return;
					m_Alarms.Remove(operation);
				}
				operation.Send();
			};
			lock (m_Alarms)
				m_Alarms[operation] = fire;
			new Handler(Looper.MainLooper).PostDelayed(fire, delay);
		}

		public void Cancel(PendingIntent operation)
		{
			lock (m_Alarms)
				m_Alarms.Remove(operation);
		}
	}

	public class Notification : Java.Lang.Object
	{
		internal string Title, Text;
		internal IList<string> Lines;
		internal PendingIntent ContentIntent;
		internal bool AutoCancel;
	}

	/// <summary>Keeps the posted notifications and prints each one; the user (the host) taps one by id.</summary>
	public class NotificationManager : Java.Lang.Object
	{
		readonly Dictionary<int, Notification> m_Shown = new Dictionary<int, Notification>();
		int m_Last;

		public void Notify(int id, Notification notification)
		{
			lock (m_Shown) {
				m_Shown[id] = notification;
				m_Last = id;
			}
			Console.WriteLine("I/Notification: #{0} {1}: {2}", id, notification.Title, notification.Text);
		}

		public void CancelAll() { lock (m_Shown) m_Shown.Clear(); }

		/// <summary>A tap on a shown notification (the last one posted when id is null) sends its
		/// content intent and, with auto-cancel, removes it; false when there is none.</summary>
		public bool Tap(int? id)
		{
			Notification n = null;
			lock (m_Shown) {
				int key = id ?? m_Last;
				if (m_Shown.TryGetValue(key, out n) && n.AutoCancel)
					m_Shown.Remove(key);
			}
			if (n == null)
				return false;
			Console.WriteLine("I/Notification: tapped {0}: {1}", n.Title, n.Text);
			if (n.ContentIntent != null)
				n.ContentIntent.Send();
			return true;
		}
	}

	#region downloads
	[Flags]
	public enum DownloadNetwork { Mobile = 1, Wifi = 2 }

	public enum DownloadVisibility { Visible = 0, VisibleNotifyCompleted = 1, Hidden = 2 }

	public enum DownloadStatus { Pending = 1, Running = 2, Paused = 4, Successful = 8, Failed = 16, Unknown = 0 }

	public enum DownloadPausedReason { WaitingToRetry = 1, WaitingForNetwork = 2, QueuedForWifi = 3, Unknown = 4 }

	/// <summary>Downloads each request over HTTP on the thread pool into its destination file.</summary>
	public class DownloadManager : Java.Lang.Object
	{
		public const string ColumnId = "_id";
		public const string ColumnUri = "uri";
		public const string ColumnStatus = "status";
		public const string ColumnReason = "reason";
		public const string ColumnBytesSoFar = "bytes_so_far";
		public const string ColumnLocalFilename = "local_filename";

		static readonly HttpClient s_Http = new HttpClient();
		readonly Dictionary<long, Job> m_Jobs = new Dictionary<long, Job>();
		long m_NextId = 1;

		class Job
		{
			public long Id; public string Uri; public string File; public volatile DownloadStatus Status = DownloadStatus.Pending;
			public int Reason; public long Bytes; public CancellationTokenSource Cancel = new CancellationTokenSource();
		}

		public long Enqueue(Request request)
		{
			Job job;
			lock (m_Jobs) {
				job = new Job { Id = m_NextId++, Uri = request.m_Uri.ToString(), File = request.m_Destination };
				m_Jobs[job.Id] = job;
			}
			ThreadPool.QueueUserWorkItem(async _ => {
				try {
					job.Status = DownloadStatus.Running;
					using (var resp = await s_Http.GetAsync(job.Uri, HttpCompletionOption.ResponseHeadersRead, job.Cancel.Token)) {
						if (!resp.IsSuccessStatusCode) {
							job.Reason = (int)resp.StatusCode;
							job.Status = DownloadStatus.Failed;
							return;
						}
						Directory.CreateDirectory(Path.GetDirectoryName(job.File));
						using (var src = await resp.Content.ReadAsStreamAsync())
						using (var dst = File.Create(job.File)) {
							var buf = new byte[65536];
							int n;
							while ((n = await src.ReadAsync(buf, 0, buf.Length, job.Cancel.Token)) > 0) {
								dst.Write(buf, 0, n);
								Interlocked.Add(ref job.Bytes, n);
							}
						}
					}
					job.Status = DownloadStatus.Successful;
				} catch (Exception) {
					job.Reason = 1000;
					job.Status = DownloadStatus.Failed;
				}
			});
			return job.Id;
		}

		public Android.Database.ICursor InvokeQuery(Query query)
		{
			var rows = new List<Dictionary<string, object>>();
			lock (m_Jobs)
				foreach (var j in m_Jobs.Values)
					rows.Add(new Dictionary<string, object> {
						{ ColumnId, j.Id }, { ColumnUri, j.Uri }, { ColumnStatus, (int)j.Status }, { ColumnReason, j.Reason },
						{ ColumnBytesSoFar, Interlocked.Read(ref j.Bytes) }, { ColumnLocalFilename, j.File } });
			return new Android.Database.ListCursor(new[] { ColumnId, ColumnUri, ColumnStatus, ColumnReason, ColumnBytesSoFar, ColumnLocalFilename }, rows);
		}

		/// <summary>Cancels the downloads and deletes their files; returns how many were removed.</summary>
		public int Remove(params long[] ids)
		{
			int n = 0;
			lock (m_Jobs)
				foreach (var id in ids) {
					Job j;
					if (!m_Jobs.TryGetValue(id, out j))
						continue;
					j.Cancel.Cancel();
					m_Jobs.Remove(id);
					// A completed download keeps its file here, unlike Android, which deletes the
					// downloaded file, partial or complete, on removal.
					if (j.Status != DownloadStatus.Successful && File.Exists(j.File))
						File.Delete(j.File);
					n++;
				}
			return n;
		}

		public class Query : Java.Lang.Object
		{
		}

		public class Request : Java.Lang.Object
		{
			internal readonly Android.Net.Uri m_Uri;
			internal string m_Destination;

			public Request(Android.Net.Uri uri) { m_Uri = uri; }
			/// <summary>
			/// These setters, down to AllowScanningByMediaScanner, store nothing, unlike Android,
			/// which shows the title and description in the download's notification, limits network
			/// types and metered use, and applies visibility and scanning.
			/// </summary>
			public Request SetTitle(string title) { return this; }
			public Request SetDescription(string description) { return this; }
			public Request SetAllowedNetworkTypes(DownloadNetwork flags) { return this; }
			public Request SetAllowedOverMetered(bool allow) { return this; }
			public Request SetNotificationVisibility(DownloadVisibility visibility) { return this; }
			public Request SetVisibleInDownloadsUi(bool isVisible) { return this; }
			public void AllowScanningByMediaScanner() { }

			public Request SetDestinationInExternalFilesDir(Context context, string dirType, string subPath)
			{
				m_Destination = Path.Combine(context.GetExternalFilesDir(dirType).Path, subPath);
				return this;
			}
		}
	}
	#endregion
}

namespace Android.Database
{
	public interface ICursor : IJavaObject
	{
		bool MoveToNext();
		int GetColumnIndex(string columnName);
		int GetInt(int columnIndex);
		long GetLong(int columnIndex);
		string GetString(int columnIndex);
		void Close();
	}

	/// <summary>A cursor over rows held in memory.</summary>
	internal sealed class ListCursor : Java.Lang.Object, ICursor
	{
		readonly string[] m_Columns;
		readonly List<Dictionary<string, object>> m_Rows;
		int m_Pos = -1;

		internal ListCursor(string[] columns, List<Dictionary<string, object>> rows) { m_Columns = columns; m_Rows = rows; }

		public bool MoveToNext() { return ++m_Pos < m_Rows.Count; }
		public int GetColumnIndex(string columnName) { return Array.IndexOf(m_Columns, columnName); }
		public int GetInt(int columnIndex) { return Convert.ToInt32(m_Rows[m_Pos][m_Columns[columnIndex]]); }
		public long GetLong(int columnIndex) { return Convert.ToInt64(m_Rows[m_Pos][m_Columns[columnIndex]]); }
		public string GetString(int columnIndex) { return Convert.ToString(m_Rows[m_Pos][m_Columns[columnIndex]]); }
		public void Close() { m_Rows.Clear(); }
	}
}
