// Stand-in for Javax.Microedition.Khronos.Egl/Opengles (the EGL10 API GLSurfaceView hands to its
// config chooser), implemented over Debian Mesa's libEGL.so.1 by P/Invoke on the surfaceless
// platform (EGL_PLATFORM=surfaceless; the window surface is a pbuffer).
using System;
using System.Runtime.InteropServices;
using Android.Runtime;

namespace Javax.Microedition.Khronos.Egl
{
	public class EGLDisplay : Java.Lang.Object
	{
		internal EGLDisplay(IntPtr native) { Native = native; }
		internal IntPtr Native { get; private set; }
	}

	public class EGLConfig : Java.Lang.Object
	{
		internal EGLConfig(IntPtr native) { Native = native; }
		internal IntPtr Native { get; private set; }
	}

	/// <summary>
	/// This interface holds only the two config queries, while Android's EGL10 also declares the
	/// display, context and surface calls such as EglInitialize and EglCreateContext; here those
	/// exist only as internal P/Invokes of NativeEgl.
	/// </summary>
	public interface IEGL10 : IJavaObject
	{
		bool EglGetConfigs(EGLDisplay display, EGLConfig[] configs, int configSize, int[] numConfig);
		bool EglGetConfigAttrib(EGLDisplay display, EGLConfig config, int attribute, int[] value);
	}

	public static class EGL10
	{
		public const int EglAlphaSize = 0x3021;
		public const int EglBlueSize = 0x3022;
		public const int EglGreenSize = 0x3023;
		public const int EglRedSize = 0x3024;
		public const int EglDepthSize = 0x3025;
		public const int EglStencilSize = 0x3026;
		public const int EglSamples = 0x3031;
		public const int EglSampleBuffers = 0x3032;
		public const int EglRenderableType = 0x3040;
		public const int EglNone = 0x3038;
	}

	/// <summary>The native EGL calls, and the EGL10 object handed to config choosers.</summary>
	internal sealed class NativeEgl : Java.Lang.Object, IEGL10
	{
		const string Lib = "libEGL.so.1";
		internal const int EGL_PLATFORM_SURFACELESS_MESA = 0x31DD, EGL_OPENGL_ES_API = 0x30A0, EGL_WIDTH = 0x3057, EGL_HEIGHT = 0x3056,
			EGL_CONTEXT_CLIENT_VERSION = 0x3098, EGL_NONE = 0x3038;

		[DllImport("libc")] static extern int setenv(string name, string value, int overwrite);
		[DllImport(Lib)] internal static extern IntPtr eglGetPlatformDisplay(int platform, IntPtr nativeDisplay, IntPtr[] attribs);
		[DllImport(Lib)] internal static extern bool eglInitialize(IntPtr dpy, out int major, out int minor);
		[DllImport(Lib)] internal static extern bool eglGetConfigs(IntPtr dpy, [Out] IntPtr[] configs, int size, out int num);
		[DllImport(Lib)] internal static extern bool eglGetConfigAttrib(IntPtr dpy, IntPtr config, int attribute, out int value);
		[DllImport(Lib)] internal static extern bool eglBindAPI(int api);
		[DllImport(Lib)] internal static extern IntPtr eglCreateContext(IntPtr dpy, IntPtr config, IntPtr share, int[] attribs);
		[DllImport(Lib)] internal static extern IntPtr eglCreatePbufferSurface(IntPtr dpy, IntPtr config, int[] attribs);
		[DllImport(Lib)] internal static extern bool eglDestroySurface(IntPtr dpy, IntPtr surface);
		[DllImport(Lib)] internal static extern bool eglDestroyContext(IntPtr dpy, IntPtr ctx);
		[DllImport(Lib)] internal static extern bool eglMakeCurrent(IntPtr dpy, IntPtr draw, IntPtr read, IntPtr ctx);
		[DllImport(Lib)] internal static extern bool eglSwapBuffers(IntPtr dpy, IntPtr surface);
		[DllImport(Lib)] internal static extern int eglGetError();

		static IntPtr s_Display;

		/// <summary>The surfaceless display, initialised once.</summary>
		internal static IntPtr Display
		{
			get {
				if (s_Display == IntPtr.Zero) {
					setenv("EGL_PLATFORM", "surfaceless", 0);
					var d = eglGetPlatformDisplay(EGL_PLATFORM_SURFACELESS_MESA, IntPtr.Zero, null);
					int major, minor;
					if (d == IntPtr.Zero || !eglInitialize(d, out major, out minor))
						throw new InvalidOperationException("eglInitialize failed: 0x" + eglGetError().ToString("x"));
					s_Display = d;
				}
				return s_Display;
			}
		}

		public bool EglGetConfigs(EGLDisplay display, EGLConfig[] configs, int configSize, int[] numConfig)
		{
			var native = configs == null ? null : new IntPtr[configSize];
			int n;
			if (!eglGetConfigs(display.Native, native, native == null ? 0 : configSize, out n))
				return false;
			if (numConfig != null)
				numConfig[0] = n;
			if (configs != null)
				for (int i = 0; i < n && i < configSize; i++)
					configs[i] = new EGLConfig(native[i]);
			return true;
		}

		public bool EglGetConfigAttrib(EGLDisplay display, EGLConfig config, int attribute, int[] value)
		{
			int v;
			if (!eglGetConfigAttrib(display.Native, config.Native, attribute, out v))
				return false;
			value[0] = v;
			return true;
		}
	}
}

namespace Javax.Microedition.Khronos.Opengles
{
	/// <summary>The GL10 object handed to renderers; GL calls go through OpenTK.</summary>
	public interface IGL10 : IJavaObject { }

	internal sealed class GL10 : Java.Lang.Object, IGL10 { }
}
