// Stand-in for Android.Content.Res: Resources (drawables from the app's Resources/drawable folder,
// looked up through its Resource.Drawable ids), AssetManager over the assets folder, Configuration.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Runtime;

namespace Android.Content.Res
{
	public class Configuration : Java.Lang.Object
	{
	}

	public class Resources : Java.Lang.Object
	{
		/// <summary>The app's resource folder (Resources/ beside the manifest); the host sets it.</summary>
		public static string Folder = "Resources";

		public Android.Util.DisplayMetrics DisplayMetrics
		{
			get {
				var m = new Android.Util.DisplayMetrics();
				Android.Views.Display.Default.GetMetrics(m);
				return m;
			}
		}

		/// <summary>The file of a drawable id: the constant of that value in a Resource.Drawable class
		/// of the loaded assemblies names Resources/drawable/&lt;name&gt;.png.</summary>
		internal string DrawablePath(int id)
		{
			foreach (var asm in AppDomain.CurrentDomain.GetAssemblies()) {
				Type[] types;
				try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
				foreach (var t in types) {
					if (t.Name != "Drawable" || t.DeclaringType == null || t.DeclaringType.Name != "Resource")
						continue;
					var f = t.GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(x => x.IsLiteral && (int)x.GetRawConstantValue() == id);
					if (f != null)
						return Path.Combine(Folder, "drawable", f.Name + ".png");
				}
			}
			throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
		}

		public class NotFoundException : Android.Util.AndroidException
		{
			public NotFoundException(string message) : base(message) { }
		}
	}

	public class AssetFileDescriptor : Java.Lang.Object
	{
		internal AssetFileDescriptor(string file) { FileName = file; Length = new FileInfo(file).Length; }
		internal string FileName { get; private set; }
		public long StartOffset { get { return 0; } }
		public long Length { get; private set; }
	}

	/// <summary>The package's assets: files of a folder ($ANDROID_ASSETS, else Assets/ beside the manifest).</summary>
	public class AssetManager : Java.Lang.Object
	{
		public static string DefaultFolder = "Assets";

		internal string Folder
		{
			get {
				var f = System.Environment.GetEnvironmentVariable("ANDROID_ASSETS");
				return Path.GetFullPath(string.IsNullOrEmpty(f) ? DefaultFolder : f);
			}
		}

		public AssetFileDescriptor OpenFd(string fileName)
		{
			var path = Path.Combine(Folder, fileName);
			if (!File.Exists(path))
				throw new Java.IO.FileNotFoundException(fileName);
			return new AssetFileDescriptor(path);
		}

	}
}
