// Stand-in for Android.App's Application and Activity with the activity manager's part: an
// activity stack on the main looper that creates activities by class, drives their lifecycle
// (OnCreate/OnStart/OnResume/OnPause/OnStop/OnDestroy), delivers results and new intents, and
// delivers broadcasts to the receivers the manifest declares.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
	public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

	public class Application : ContextWrapper
	{
		internal static Application Current;
		static SynchronizationContext s_Sync;

		public Application() { Current = this; }
		public Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { Current = this; }

		public static Context Context { get { return Current; } }

		/// <summary>Posts to and sends through the main looper.</summary>
		public static SynchronizationContext SynchronizationContext { get { return s_Sync ?? (s_Sync = new LooperSynchronizationContext()); } }

		public virtual void OnCreate() { }
		public virtual void OnLowMemory() { }

		sealed class LooperSynchronizationContext : SynchronizationContext
		{
			public override void Post(SendOrPostCallback d, object state) { new Handler(Looper.MainLooper).Post(() => d(state)); }

			public override void Send(SendOrPostCallback d, object state)
			{
				if (Looper.MyLooper() == Looper.MainLooper) {
					d(state);
					return;
				}
				using (var done = new ManualResetEventSlim()) {
					Exception error = null;
					new Handler(Looper.MainLooper).Post(() => { try { d(state); } catch (Exception e) { error = e; } finally { done.Set(); } });
					done.Wait();
					if (error != null)
						throw error;
				}
			}
		}
	}

	public class Activity : ContextThemeWrapper
	{
		internal Intent m_Intent;
		internal Window m_Window;
		internal bool m_Finishing, m_Resumed, m_Started, m_Destroyed;
		internal Activity m_ResultTo;
		internal int m_RequestCode = -1;
		internal Result m_ResultCode = Result.Canceled;
		internal Intent m_ResultData;

		public Activity() { }

		public Intent Intent { get { return m_Intent; } set { m_Intent = value; } }
		public Application Application { get { return Application.Current; } }
		public Window Window { get { return m_Window ?? (m_Window = new Window(this)); } }
		public IWindowManager WindowManager { get { return (IWindowManager)GetSystemService(WindowService); } }

		protected virtual void OnCreate(Bundle savedInstanceState) { }
		protected virtual void OnStart() { }
		protected virtual void OnRestart() { }
		protected virtual void OnResume() { }
		protected virtual void OnPause() { }
		protected virtual void OnStop() { }
		protected virtual void OnDestroy() { }
		protected virtual void OnNewIntent(Intent intent) { }
		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
		public virtual void OnBackPressed() { Finish(); }
		public virtual void OnLowMemory() { }
		public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }
		public virtual void OnWindowFocusChanged(bool hasFocus) { }

		#region called by the activity thread
		internal void PerformCreate(Bundle state) { OnCreate(state); }
		internal void PerformStart() { m_Started = true; OnStart(); }
		internal void PerformRestart() { OnRestart(); }
		internal void PerformResume() { m_Resumed = true; OnResume(); OnWindowFocusChanged(true); }
		internal void PerformPause() { m_Resumed = false; OnWindowFocusChanged(false); OnPause(); }
		internal void PerformStop() { m_Started = false; OnStop(); }
		internal void PerformDestroy() { m_Destroyed = true; OnDestroy(); }
		internal void PerformNewIntent(Intent intent) { OnNewIntent(intent); }
		internal void PerformResult(int requestCode, Result resultCode, Intent data) { OnActivityResult(requestCode, resultCode, data); }
		internal void PerformLowMemory() { OnLowMemory(); }
		#endregion

		public void SetContentView(View view) { Window.SetContentView(view); }

		public void RunOnUiThread(Action action)
		{
			if (Looper.MyLooper() == Looper.MainLooper)
				action();
			else
				new Handler(Looper.MainLooper).Post(action);
		}

		public void Finish() { ActivityThread.Finish(this); }
		public bool IsFinishing { get { return m_Finishing; } }
		public void SetResult(Result resultCode, Intent data) { m_ResultCode = resultCode; m_ResultData = data; }
		public bool MoveTaskToBack(bool nonRoot) { ActivityThread.Background(); return true; }

		/// <summary>Transitions are not animated here; the call only has to be accepted.</summary>
		public void OverridePendingTransition(int enterAnim, int exitAnim) { }

		public void StartActivityForResult(Intent intent, int requestCode) { ActivityThread.StartActivity(this, intent, requestCode); }

		public void StartIntentSenderForResult(IntentSender intent, int requestCode, Intent fillInIntent, int flagsMask, int flagsValues, int extraFlags)
		{
			var target = intent.Owner.Intent;
			if (intent.Owner.Kind == PendingIntent.KindActivity)
				ActivityThread.StartActivity(this, target, requestCode);
			else
				throw new IntentSender.SendIntentException("not an activity intent");
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Icon { get; set; }
		public string Theme { get; set; }
		public bool MainLauncher { get; set; }
		public bool HardwareAccelerated { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
		public LaunchMode LaunchMode { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ApplicationAttribute : Attribute
	{
		public bool Debuggable { get; set; }
		public string Label { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ServiceAttribute : Attribute
	{
		public bool Exported { get; set; }
	}

	/// <summary>The activity manager and the main thread's activity records, all run on the main looper.</summary>
	public static class ActivityThread
	{
		static readonly List<Activity> s_Stack = new List<Activity>();
		static readonly Dictionary<IServiceConnection, Service> s_Bound = new Dictionary<IServiceConnection, Service>();
		static readonly Dictionary<Type, Service> s_Services = new Dictionary<Type, Service>();
		static bool s_Foreground = true;

		/// <summary>Activity classes of the manifest by intent action (filled by the host).</summary>
		public static readonly Dictionary<string, Type> ActionActivities = new Dictionary<string, Type>();

		/// <summary>Services of other packages on the device, by package and intent action
		/// ("package/action"); the host fills it with the system apps it stands in for.</summary>
		public static readonly Dictionary<string, Type> PackageServices = new Dictionary<string, Type>();

		/// <summary>Activities of other packages on the device, by package and intent action
		/// ("package/action"); the host fills it with the system apps it stands in for.</summary>
		public static readonly Dictionary<string, Type> PackageActivities = new Dictionary<string, Type>();

		/// <summary>The manifest's broadcast receivers: each intent filter's action and categories (filled by the host).</summary>
		static readonly List<Tuple<Type, string, string[]>> s_Receivers = new List<Tuple<Type, string, string[]>>();

		/// <summary>Launch modes the manifest gives activity classes (filled by the host).</summary>
		public static readonly Dictionary<Type, LaunchMode> LaunchModes = new Dictionary<Type, LaunchMode>();

		/// <summary>Raised when the last activity is gone (the host then ends the run).</summary>
		public static event Action AllFinished;

		public static Activity Top { get { return s_Stack.LastOrDefault(a => !a.m_Finishing); } }

		static void Post(Action a) { new Handler(Looper.MainLooper).Post(a); }

		internal static Type ResolveAction(Intent intent)
		{
			Type t;
			if (intent.Action != null && intent.Package != null && intent.Package != ContextImpl.PackageName)
				return PackageActivities.TryGetValue(intent.Package + "/" + intent.Action, out t) ? t : null;
			return intent.Action != null && ActionActivities.TryGetValue(intent.Action, out t) ? t : null;
		}

		/// <summary>A receiver of the manifest with one of its intent filters (host).</summary>
		public static void RegisterReceiver(Type receiver, string action, IEnumerable<string> categories)
		{
			lock (s_Receivers)
				s_Receivers.Add(Tuple.Create(receiver, action, categories.ToArray()));
		}

		static List<Type> Receivers(Intent intent)
		{
			lock (s_Receivers)
				return s_Receivers.Where(r => r.Item2 == intent.Action && intent.Categories.All(r.Item3.Contains)).Select(r => r.Item1).Distinct().ToList();
		}

		/// <summary>Whether a receiver of the manifest takes the action (with the package's category).</summary>
		public static bool HasReceiver(string action)
		{
			return Receivers(new Intent(action).AddCategory(ContextImpl.PackageName)).Count > 0;
		}

		/// <summary>Sends a broadcast to the manifest's receivers whose filter matches it (each a new
		/// receiver object, on the main looper); false when none does.</summary>
		public static bool SendBroadcast(Intent intent)
		{
			List<Type> receivers = Receivers(intent);
			foreach (Type type in receivers)
				Post(() => ((BroadcastReceiver)Activator.CreateInstance(type)).OnReceive(Application.Context, intent));
			return receivers.Count > 0;
		}

		/// <summary>Creates the application object and calls its OnCreate (host, main thread).</summary>
		public static Application CreateApplication(Type type, string packageName)
		{
			ContextImpl.PackageName = packageName;
			var ctor = type.GetConstructor(new[] { typeof(IntPtr), typeof(JniHandleOwnership) });
			var app = ctor != null ? (Application)ctor.Invoke(new object[] { JNIEnv.AllocPeer(type), JniHandleOwnership.TransferLocalRef }) : (Application)Activator.CreateInstance(type);
			app.OnCreate();
			return app;
		}

		/// <summary>Starts an activity as an explicit intent or a manifest action names it. The home
		/// screen intent sends the app to the background.</summary>
		public static void StartActivity(Context from, Intent intent, int requestCode)
		{
			if (intent.Categories.Contains(Intent.CategoryHome)) {
				Post(Background);
				return;
			}
			var type = intent.ComponentType ?? ResolveAction(intent);
			if (type == null)
				throw new ActivityNotFoundException("No Activity found to handle " + intent.ToUri(IntentUriType.None));
			Post(() => Launch(type, intent, from as Activity, requestCode));
		}

		static void Launch(Type type, Intent intent, Activity caller, int requestCode)
		{
			var attr = type.GetCustomAttribute<ActivityAttribute>();
			LaunchMode mode;
			if (!LaunchModes.TryGetValue(type, out mode))
				mode = attr != null ? attr.LaunchMode : LaunchMode.Multiple;
			var single = mode != LaunchMode.Multiple || (intent.Flags & (ActivityFlags.SingleTop | ActivityFlags.BroughtToFront)) != 0;
			var existing = single ? s_Stack.LastOrDefault(a => a.GetType() == type && !a.m_Finishing) : null;
			var prev = s_Stack.LastOrDefault();
			// a started activity brings the app to the front (e.g. a tapped notification)
			s_Foreground = true;
			if (existing != null && existing == prev) {
				if (existing.m_Resumed)
					existing.PerformPause();
				existing.PerformNewIntent(intent);
				if (!existing.m_Started) {
					existing.PerformRestart();
					existing.PerformStart();
				}
				existing.PerformResume();
				return;
			}
			if (prev != null && prev.m_Resumed)
				prev.PerformPause();
			if (existing != null) {
				s_Stack.Remove(existing);
				s_Stack.Add(existing);
				existing.PerformNewIntent(intent);
				existing.PerformRestart();
				existing.PerformStart();
				existing.PerformResume();
			} else {
				var a = (Activity)Activator.CreateInstance(type);
				a.m_Intent = intent;
				a.m_ResultTo = requestCode >= 0 ? caller : null;
				a.m_RequestCode = requestCode;
				s_Stack.Add(a);
				a.PerformCreate(null);
				if (!a.m_Finishing) {
					a.PerformStart();
					if (s_Foreground)
						a.PerformResume();
				}
			}
			if (prev != null && !prev.m_Finishing && prev.m_Started)
				prev.PerformStop();
		}

		internal static void Finish(Activity a)
		{
			if (a.m_Finishing)
				return;
			a.m_Finishing = true;
			Post(() => {
				bool wasTop = s_Stack.LastOrDefault() == a;
				if (a.m_Resumed)
					a.PerformPause();
				s_Stack.Remove(a);
				var next = Top;
				if (wasTop && next != null && s_Foreground) {
					if (!next.m_Started) {
						next.PerformRestart();
						next.PerformStart();
					}
					if (a.m_ResultTo == next)
						next.PerformResult(a.m_RequestCode, a.m_ResultCode, a.m_ResultData);
					next.PerformResume();
				} else if (a.m_ResultTo != null)
					a.m_ResultTo.PerformResult(a.m_RequestCode, a.m_ResultCode, a.m_ResultData);
				if (a.m_Started)
					a.PerformStop();
				a.PerformDestroy();
				if (s_Stack.Count == 0 && AllFinished != null)
					AllFinished();
			});
		}

		/// <summary>The app leaves the screen: the top activity pauses and stops.</summary>
		public static void Background()
		{
			s_Foreground = false;
			var top = Top;
			if (top == null)
				return;
			if (top.m_Resumed)
				top.PerformPause();
			if (top.m_Started)
				top.PerformStop();
		}

		/// <summary>The app comes back: the top activity restarts and resumes.</summary>
		public static void Foreground()
		{
			s_Foreground = true;
			var top = Top;
			if (top == null)
				return;
			if (!top.m_Started) {
				top.PerformRestart();
				top.PerformStart();
			}
			if (!top.m_Resumed)
				top.PerformResume();
		}

		public static void BackPressed()
		{
			var top = Top;
			if (top != null)
				top.OnBackPressed();
		}

		public static void LowMemory()
		{
			if (Application.Current != null)
				Application.Current.OnLowMemory();
			foreach (var a in s_Stack.ToArray())
				a.PerformLowMemory();
		}

		internal static ComponentName StartService(Context from, Intent intent)
		{
			if (intent.ComponentType == null)
				return null;
			Post(() => {
				var s = ServiceFor(intent.ComponentType);
				s.OnStartCommand(intent, 0, 1);
			});
			return new ComponentName(ContextImpl.PackageName, intent.ComponentType.FullName);
		}

		static Service ServiceFor(Type type)
		{
			Service s;
			if (!s_Services.TryGetValue(type, out s)) {
				s_Services[type] = s = (Service)Activator.CreateInstance(type, true);
				s.OnCreate();
			}
			return s;
		}

		internal static void StopService(Service s)
		{
			Post(() => {
				if (s_Services.Remove(s.GetType()))
					s.OnDestroy();
			});
		}

		/// <summary>The service of another package an implicit intent names by its package and action.</summary>
		internal static Type ResolveService(Intent intent)
		{
			Type t;
			return intent.Package != null && intent.Action != null && PackageServices.TryGetValue(intent.Package + "/" + intent.Action, out t) ? t : null;
		}

		/// <summary>Binds one of this app's services, or a service of another package the host provides.</summary>
		internal static bool BindService(Context from, Intent intent, IServiceConnection conn)
		{
			var type = intent.ComponentType ?? ResolveService(intent);
			if (type == null)
				return false;
			Post(() => {
				var s = ServiceFor(type);
				s_Bound[conn] = s;
				conn.OnServiceConnected(new ComponentName(intent.Package ?? ContextImpl.PackageName, type.FullName), s.OnBind(intent));
			});
			return true;
		}

		internal static void UnbindService(IServiceConnection conn)
		{
			s_Bound.Remove(conn);
		}
	}

	public class ActivityNotFoundException : Android.Util.AndroidException
	{
		public ActivityNotFoundException(string message) : base(message) { }
	}

	public abstract class Service : ContextWrapper
	{
		public virtual void OnCreate() { }
		public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) { return StartCommandResult.NotSticky; }
		public abstract IBinder OnBind(Intent intent);
		public virtual void OnDestroy() { }
		public void StopSelf() { ActivityThread.StopService(this); }
	}

	public enum StartCommandResult { NotSticky = 2, Sticky = 1 }

	[Flags]
	public enum StartCommandFlags { Redelivery = 1, Retry = 2 }
}
