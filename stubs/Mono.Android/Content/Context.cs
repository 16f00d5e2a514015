// Stand-in for Android.Content: Context/ContextWrapper (folders under the run folder, system
// services, starting activities and services), Intent with extras, SharedPreferences kept in a
// file, clipboard, service connections.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;

namespace Android.Content
{
	public enum FileCreationMode { Private = 0, WorldReadable = 1, WorldWriteable = 2, Append = 32768 }

	[Flags]
	public enum Bind { AutoCreate = 1 }

	[Flags]
	public enum ActivityFlags
	{
		NewTask = 0x10000000,
		SingleTop = 0x20000000,
		ClearTop = 0x04000000,
		BroughtToFront = 0x00400000,
	}

	public enum IntentUriType { None = 0, Scheme = 1 }

	public abstract class Context : Java.Lang.Object
	{
		public const string ActivityService = "activity";
		public const string AlarmService = "alarm";
		public const string ClipboardService = "clipboard";
		public const string ConnectivityService = "connectivity";
		public const string DownloadService = "download";
		public const string InputMethodService = "input_method";
		public const string NotificationService = "notification";
		public const string WindowService = "window";

		protected Context() { }
		protected Context(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public abstract string PackageName { get; }
		public abstract Java.Lang.Object GetSystemService(string name);
		public abstract ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode);
		public abstract Context ApplicationContext { get; }
		public abstract Resources Resources { get; }
		public abstract PackageManager PackageManager { get; }
		public abstract ContentResolver ContentResolver { get; }
		public abstract AssetManager Assets { get; }
		public abstract Java.IO.File FilesDir { get; }
		public abstract Java.IO.File GetExternalFilesDir(string type);
		public abstract string PackageResourcePath { get; }
		public abstract void StartActivity(Intent intent);
		public abstract ComponentName StartService(Intent service);
		public abstract bool BindService(Intent service, IServiceConnection conn, Bind flags);
		public abstract void UnbindService(IServiceConnection conn);
	}

	/// <summary>The process-wide state behind every context: package, folders, services.</summary>
	internal static class ContextImpl
	{
		internal static string PackageName = "com.app";
		static readonly Dictionary<string, Java.Lang.Object> s_Services = new Dictionary<string, Java.Lang.Object>();
		static readonly Dictionary<string, SharedPreferences> s_Prefs = new Dictionary<string, SharedPreferences>();
		internal static readonly Resources Resources = new Resources();
		internal static readonly PackageManager PackageManager = new PackageManager();
		internal static readonly ContentResolver ContentResolver = new ContentResolver();
		internal static readonly AssetManager Assets = new AssetManager();

		internal static string DataDir { get { return Path.Combine(Android.OS.Environment.Root, "data", PackageName); } }

		internal static Java.Lang.Object GetSystemService(string name)
		{
			lock (s_Services) {
				Java.Lang.Object s;
				if (!s_Services.TryGetValue(name, out s)) {
					switch (name) {
					case Context.ActivityService: s = new ActivityManager(); break;
					case Context.AlarmService: s = new AlarmManager(); break;
					case Context.ClipboardService: s = new ClipboardManager(); break;
					case Context.ConnectivityService: s = new Android.Net.ConnectivityManager(); break;
					case Context.DownloadService: s = new DownloadManager(); break;
					case Context.InputMethodService: s = new Android.Views.InputMethods.InputMethodManager(); break;
					case Context.NotificationService: s = new NotificationManager(); break;
					case Context.WindowService: s = new Android.Views.WindowManagerImpl(); break;
					default: return null;
					}
					s_Services[name] = s;
				}
				return s;
			}
		}

		internal static ISharedPreferences GetSharedPreferences(string name)
		{
			lock (s_Prefs) {
				SharedPreferences p;
				if (!s_Prefs.TryGetValue(name, out p))
					s_Prefs[name] = p = new SharedPreferences(Path.Combine(DataDir, "shared_prefs", name + ".xml"));
				return p;
			}
		}
	}

	public class ContextWrapper : Context
	{
		/// <summary>
		/// Every member below answers from the process-wide ContextImpl and never uses this base
		/// context, unlike Android's ContextWrapper, which hands each call on to its base.
		/// </summary>
		Context m_Base;

		public ContextWrapper() { }
		public ContextWrapper(Context baseContext) { m_Base = baseContext; }
		public ContextWrapper(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		protected void AttachBaseContext(Context baseContext) { m_Base = baseContext; }
		public Context BaseContext { get { return m_Base; } }

		public override string PackageName { get { return ContextImpl.PackageName; } }
		public override Java.Lang.Object GetSystemService(string name) { return ContextImpl.GetSystemService(name); }
		/// <summary>
		/// The mode is ignored, so each name gives the same object whatever the mode, where Android
		/// throws a SecurityException for the world-readable and world-writeable modes from API 24
		/// on.
		/// </summary>
		public override ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) { return ContextImpl.GetSharedPreferences(name); }
		public override Context ApplicationContext { get { return (Context)Android.App.Application.Current ?? this; } }
		public override Resources Resources { get { return ContextImpl.Resources; } }
		public override PackageManager PackageManager { get { return ContextImpl.PackageManager; } }
		public override ContentResolver ContentResolver { get { return ContextImpl.ContentResolver; } }
		public override AssetManager Assets { get { return ContextImpl.Assets; } }
		public override Java.IO.File FilesDir { get { return Android.OS.Environment.Dir(Path.Combine(ContextImpl.DataDir, "files")); } }
		public override string PackageResourcePath { get { return ContextImpl.Assets.Folder; } }

		public override Java.IO.File GetExternalFilesDir(string type)
		{
			var dir = Path.Combine(Android.OS.Environment.Root, "sdcard", "Android", "data", ContextImpl.PackageName, "files");
			return Android.OS.Environment.Dir(type == null ? dir : Path.Combine(dir, type));
		}

		public override void StartActivity(Intent intent) { ActivityThread.StartActivity(this, intent, -1); }
		public override ComponentName StartService(Intent service) { return ActivityThread.StartService(this, service); }

		public override bool BindService(Intent service, IServiceConnection conn, Bind flags)
		{
			// The flags are not passed on, so the service is created and bound even without
			// AutoCreate, where Android creates a service that is not yet running only when
			// AutoCreate is set.
			return ActivityThread.BindService(this, service, conn);
		}

		/// <summary>
		/// Only the connection record is dropped: the service gets no unbind or destroy call, and a
		/// connection that was never bound is ignored, where Android calls onUnbind, destroys the
		/// service when nothing else keeps it, and throws IllegalArgumentException for an unknown
		/// connection.
		/// </summary>
		public override void UnbindService(IServiceConnection conn) { ActivityThread.UnbindService(conn); }
	}

	public class ContextThemeWrapper : ContextWrapper
	{
	}

	public sealed class ComponentName : Java.Lang.Object
	{
		public ComponentName(string pkg, string cls) { PackageName = pkg; ClassName = cls; }
		public string PackageName { get; private set; }
		public string ClassName { get; private set; }
	}

	public interface IServiceConnection : IJavaObject
	{
		void OnServiceConnected(ComponentName name, IBinder service);
		void OnServiceDisconnected(ComponentName name);
	}

	public class ContentResolver : Java.Lang.Object
	{
	}

	public class Intent : Java.Lang.Object
	{
		public const string ActionMain = "android.intent.action.MAIN";
		public const string ActionView = "android.intent.action.VIEW";
		public const string CategoryHome = "android.intent.category.HOME";
		public const string CategoryLauncher = "android.intent.category.LAUNCHER";

		Bundle m_Extras;
		readonly List<string> m_Categories = new List<string>();

		public Intent() { }
		public Intent(string action) { Action = action; }
		public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
		public Intent(Context packageContext, Type type) { ComponentType = type; }
		public Intent(Context packageContext, Java.Lang.Class type) { ComponentType = type.Type; }

		/// <summary>The managed class of an explicit intent.</summary>
		public Type ComponentType { get; set; }
		public string Action { get; private set; }
		public Android.Net.Uri Data { get; private set; }
		public string Package { get; private set; }
		public ActivityFlags Flags { get; private set; }
		public ICollection<string> Categories { get { return m_Categories; } }
		public Bundle Extras { get { return m_Extras; } }

		public Intent SetAction(string action) { Action = action; return this; }
		public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
		public Intent SetPackage(string packageName) { Package = packageName; return this; }
		public Intent AddCategory(string category) { m_Categories.Add(category); return this; }
		public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
		public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }

		Bundle Ext { get { return m_Extras ?? (m_Extras = new Bundle()); } }
		public Intent PutExtra(string name, string value) { Ext.PutString(name, value); return this; }
		public Intent PutExtra(string name, int value) { Ext.PutInt(name, value); return this; }
		public Intent PutExtra(string name, bool value) { Ext.PutBoolean(name, value); return this; }
		public string GetStringExtra(string name) { return m_Extras == null ? null : m_Extras.GetString(name); }
		public int GetIntExtra(string name, int defaultValue) { return m_Extras == null ? defaultValue : m_Extras.GetInt(name, defaultValue); }
		public bool GetBooleanExtra(string name, bool defaultValue) { return m_Extras == null ? defaultValue : m_Extras.GetBoolean(name, defaultValue); }

		/// <summary>The component that would handle this intent: the explicit class, else an
		/// activity of the manifest whose filter names the action (null when none does).</summary>
		public ComponentName ResolveActivity(PackageManager pm)
		{
			var t = ComponentType ?? ActivityThread.ResolveAction(this);
			return t == null ? null : new ComponentName(ContextImpl.PackageName, t.FullName);
		}

		/// <summary>
		/// Package and Flags are not written, unlike Android's toUri, which adds package= and
		/// launchFlags= entries, so ParseUri gives them back unset.
		/// </summary>
		public string ToUri(IntentUriType flags)
		{
			var parts = new List<string>();
			if (Action != null) parts.Add("action=" + Action);
			foreach (var c in m_Categories) parts.Add("category=" + c);
			if (ComponentType != null) parts.Add("component=" + ContextImpl.PackageName + "/" + ComponentType.FullName);
			if (m_Extras != null)
				foreach (var k in m_Extras.KeySet()) {
					var v = m_Extras.Get(k);
					parts.Add((v is Java.Lang.Integer ? "i." : v is Java.Lang.Boolean ? "B." : "S.") + k + "=" + Uri.EscapeDataString(v.ToString()));
				}
			return (Data != null ? Data.ToString() : "") + "#Intent;" + string.Join(";", parts) + ";end";
		}

		/// <summary>Reads back an intent written by ToUri (an explicit class must be one of the app's).</summary>
		public static Intent ParseUri(string uri, IntentUriType flags)
		{
			int hash = uri.IndexOf("#Intent;", StringComparison.Ordinal);
			if (hash < 0)
				return new Intent(ActionView, Android.Net.Uri.Parse(uri));
			var intent = new Intent();
			if (hash > 0)
				intent.Data = Android.Net.Uri.Parse(uri.Substring(0, hash));
			foreach (var part in uri.Substring(hash + 8).Split(';')) {
				int eq = part.IndexOf('=');
				if (eq < 0)
					continue;
				string key = part.Substring(0, eq), value = Uri.UnescapeDataString(part.Substring(eq + 1));
				if (key == "action") intent.Action = value;
				else if (key == "category") intent.m_Categories.Add(value);
				else if (key == "component") intent.ComponentType = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(value.Substring(value.IndexOf('/') + 1))).FirstOrDefault(t => t != null);
				else if (key.StartsWith("i.")) intent.PutExtra(key.Substring(2), int.Parse(value));
				else if (key.StartsWith("B.")) intent.PutExtra(key.Substring(2), value == "true");
				else if (key.StartsWith("S.")) intent.PutExtra(key.Substring(2), value);
			}
			return intent;
		}
	}

	public class IntentSender : Java.Lang.Object
	{
		internal IntentSender(PendingIntent owner) { Owner = owner; }
		internal PendingIntent Owner { get; private set; }

		public class SendIntentException : Android.Util.AndroidException
		{
			public SendIntentException() { }
			public SendIntentException(string message) : base(message) { }
		}
	}

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which) { Which = which; }
		public int Which { get; private set; }
	}

	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		public abstract void OnReceive(Context context, Intent intent);
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class BroadcastReceiverAttribute : Attribute
	{
		public string Permission { get; set; }
		public bool Enabled { get; set; }
		public bool Exported { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions) { Actions = actions; }
		public string[] Actions { get; private set; }
		public string[] Categories { get; set; }
	}

	#region SharedPreferences
	public interface ISharedPreferences : IJavaObject
	{
		ISharedPreferencesEditor Edit();
		bool GetBoolean(string key, bool defValue);
		int GetInt(string key, int defValue);
		string GetString(string key, string defValue);
		ICollection<string> GetStringSet(string key, ICollection<string> defValues);
	}

	public interface ISharedPreferencesEditor : IJavaObject
	{
		bool Commit();
		ISharedPreferencesEditor PutBoolean(string key, bool value);
		ISharedPreferencesEditor PutInt(string key, int value);
		ISharedPreferencesEditor PutString(string key, string value);
		ISharedPreferencesEditor PutStringSet(string key, ICollection<string> values);
		ISharedPreferencesEditor Remove(string key);
	}

	/// <summary>Preferences in an XML file (the shared_prefs layout): boolean, int, string and set entries.</summary>
	internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
	{
		readonly string m_File;
		readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();

		internal SharedPreferences(string file)
		{
			m_File = file;
			if (!File.Exists(file))
				return;
			foreach (var e in XDocument.Load(file).Root.Elements()) {
				var key = (string)e.Attribute("name");
				switch (e.Name.LocalName) {
				case "boolean": m_Values[key] = (bool)e.Attribute("value"); break;
				case "int": m_Values[key] = (int)e.Attribute("value"); break;
				case "string": m_Values[key] = e.Value; break;
				case "set": m_Values[key] = new HashSet<string>(e.Elements("string").Select(x => x.Value)); break;
				}
			}
		}

		T Get<T>(string key, T defValue)
		{
			lock (m_Values) {
				object v;
				// A stored value of another type gives the default here, where Android throws a
				// ClassCastException.
				return m_Values.TryGetValue(key, out v) && v is T ? (T)v : defValue;
			}
		}

		public bool GetBoolean(string key, bool defValue) { return Get(key, defValue); }
		public int GetInt(string key, int defValue) { return Get(key, defValue); }
		public string GetString(string key, string defValue) { return Get(key, defValue); }
		public ICollection<string> GetStringSet(string key, ICollection<string> defValues)
		{
			var s = Get<HashSet<string>>(key, null);
			return s == null ? defValues : new HashSet<string>(s);
		}

		public ISharedPreferencesEditor Edit() { return new Editor(this); }

		void Apply(Dictionary<string, object> changes)
		{
			lock (m_Values) {
				foreach (var c in changes)
					if (c.Value == null) m_Values.Remove(c.Key); else m_Values[c.Key] = c.Value;
				var root = new XElement("map");
				foreach (var v in m_Values) {
					if (v.Value is bool) root.Add(new XElement("boolean", new XAttribute("name", v.Key), new XAttribute("value", (bool)v.Value ? "true" : "false")));
					else if (v.Value is int) root.Add(new XElement("int", new XAttribute("name", v.Key), new XAttribute("value", v.Value)));
					else if (v.Value is string) root.Add(new XElement("string", new XAttribute("name", v.Key), (string)v.Value));
					else root.Add(new XElement("set", new XAttribute("name", v.Key), ((HashSet<string>)v.Value).Select(x => new XElement("string", x))));
				}
				Directory.CreateDirectory(Path.GetDirectoryName(m_File));
				// Written whole, then moved over the old file, as Android commits (a process ending mid-write leaves the old file, not an empty one).
				new XDocument(root).Save(m_File + ".new");
				File.Move(m_File + ".new", m_File, true);
			}
		}

		sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
		{
			readonly SharedPreferences m_Owner;
			readonly Dictionary<string, object> m_Changes = new Dictionary<string, object>();
			internal Editor(SharedPreferences owner) { m_Owner = owner; }

			public ISharedPreferencesEditor PutBoolean(string key, bool value) { m_Changes[key] = value; return this; }
			public ISharedPreferencesEditor PutInt(string key, int value) { m_Changes[key] = value; return this; }
			public ISharedPreferencesEditor PutString(string key, string value) { m_Changes[key] = value; return this; }
			public ISharedPreferencesEditor PutStringSet(string key, ICollection<string> values) { m_Changes[key] = values == null ? null : new HashSet<string>(values); return this; }
			public ISharedPreferencesEditor Remove(string key) { m_Changes[key] = null; return this; }
			/// <summary>
			/// Returns true or throws when the file cannot be written, where Android's commit
			/// returns false on a failed write.
			/// </summary>
			public bool Commit() { m_Owner.Apply(m_Changes); m_Changes.Clear(); return true; }
		}
	}
	#endregion

	#region clipboard
	public class ClipDescription : Java.Lang.Object
	{
		readonly string[] m_Types;
		internal ClipDescription(params string[] types) { m_Types = types; }
		public bool HasMimeType(string mimeType) { return m_Types.Contains(mimeType); }
	}

	public class ClipData : Java.Lang.Object
	{
		readonly List<Item> m_Items = new List<Item>();
		internal ClipDescription Description { get; private set; }

		ClipData(ClipDescription description, Item item) { Description = description; m_Items.Add(item); }

		public static ClipData NewPlainText(string label, string text) { return new ClipData(new ClipDescription("text/plain"), new Item(text)); }
		public Item GetItemAt(int index) { return m_Items[index]; }

		public class Item : Java.Lang.Object
		{
			public Item(string text) { Text = text; }
			public string Text { get; private set; }
		}
	}

	public class ClipboardManager : Java.Lang.Object
	{
		ClipData m_Clip;
		public ClipData PrimaryClip { get { return m_Clip; } set { m_Clip = value; } }
		public bool HasPrimaryClip { get { return m_Clip != null; } }
		public ClipDescription PrimaryClipDescription { get { return m_Clip == null ? null : m_Clip.Description; } }
	}
	#endregion
}

namespace Android.Content.PM
{
	[Flags]
	public enum PackageInfoFlags { Activities = 1, MetaData = 128 }

	[Flags]
	public enum ConfigChanges { Orientation = 0x80, KeyboardHidden = 0x20, ScreenLayout = 0x100, ScreenSize = 0x400 }

	public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }

	public class ApplicationInfo : Java.Lang.Object
	{
		public string PackageName { get; internal set; }
		internal string Label;
	}

	public class PackageInfo : Java.Lang.Object
	{
		public string PackageName { get; internal set; }
		public string VersionName { get; internal set; }
	}

	public class ConfigurationInfo : Java.Lang.Object
	{
		/// <summary>Mesa's surfaceless EGL gives OpenGL ES 3.x: major version in the upper 16 bits.</summary>
		public int ReqGlEsVersion { get { return 0x30000; } }
	}

	public class ResolveInfo : Java.Lang.Object
	{
	}

	public class NameNotFoundException : Android.Util.AndroidException
	{
		public NameNotFoundException(string name) : base(name) { }
	}

	/// <summary>Knows the one installed package: the app of the manifest the host read.</summary>
	public class PackageManager : Java.Lang.Object
	{
		public static string Label = "App";
		public static string VersionName = "1.0";

		public ApplicationInfo GetApplicationInfo(string packageName, PackageInfoFlags flags)
		{
			if (packageName != ContextImpl.PackageName)
				throw new NameNotFoundException(packageName);
			return new ApplicationInfo { PackageName = packageName, Label = Label };
		}

		public string GetApplicationLabel(ApplicationInfo info) { return info.Label; }

		public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
		{
			if (packageName != ContextImpl.PackageName)
				throw new NameNotFoundException(packageName);
			return new PackageInfo { PackageName = packageName, VersionName = VersionName };
		}

		/// <summary>This app's own explicit services and the services of other packages the host provides for the action (of the package, when set).</summary>
		public IList<ResolveInfo> QueryIntentServices(Intent intent, PackageInfoFlags flags)
		{
			var r = new List<ResolveInfo>();
			if (intent.ComponentType != null || ActivityThread.PackageServices.Keys.Any(k => k == (intent.Package ?? k.Substring(0, k.IndexOf('/'))) + "/" + intent.Action))
				r.Add(new ResolveInfo());
			return r;
		}
	}
}
