// Stand-in for Android.Opengl.GLSurfaceView: a real render thread that makes an EGL context
// (Mesa, surfaceless, a pbuffer of the view's size as window surface) and drives the renderer's
// OnSurfaceCreated/OnSurfaceChanged/OnDrawFrame, runs queued events, pauses and resumes; it can
// read a drawn frame back into a PNG file (glReadPixels) for the host's screencap.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Threading;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Javax.Microedition.Khronos.Egl;
using Javax.Microedition.Khronos.Opengles;

namespace Android.Opengl
{
	public enum Rendermode { WhenDirty = 0, Continuously = 1 }

	public class GLSurfaceView : SurfaceView
	{
		public interface IRenderer : IJavaObject
		{
			void OnSurfaceCreated(IGL10 gl, EGLConfig config);
			void OnSurfaceChanged(IGL10 gl, int width, int height);
			void OnDrawFrame(IGL10 gl);
		}

		public interface IEGLConfigChooser : IJavaObject
		{
			EGLConfig ChooseConfig(IEGL10 egl, EGLDisplay display);
		}

		[DllImport("libGLESv2.so.2")] static extern void glReadPixels(int x, int y, int width, int height, int format, int type, byte[] pixels);

		readonly object m_Lock = new object();
		readonly Queue<Action> m_Events = new Queue<Action>();
		readonly List<Capture> m_Captures = new List<Capture>();
		IRenderer m_Renderer;
		IEGLConfigChooser m_Chooser;
		int m_ClientVersion = 1, m_Width, m_Height;
		bool m_Paused, m_Attached, m_SizeChanged, m_Exit, m_RenderRequested;
		Thread m_Thread;
		IntPtr m_Context, m_Surface, m_Config;

		class Capture { public string File; public bool Done, Ok; }

		public GLSurfaceView(Context context) : base(context) { RenderMode = Rendermode.Continuously; }

		public bool PreserveEGLContextOnPause { get; set; }
		public Rendermode RenderMode { get; set; }

		public void SetEGLContextClientVersion(int version) { m_ClientVersion = version; }
		public void SetEGLConfigChooser(IEGLConfigChooser chooser) { m_Chooser = chooser; }

		public void SetRenderer(IRenderer renderer)
		{
			if (m_Thread != null)
				throw new Java.Lang.IllegalStateException("setRenderer has already been called for this instance.");
			m_Renderer = renderer;
			StartThread();
		}

		void StartThread()
		{
			m_Thread = new Thread(RenderLoop) { Name = "GLThread", IsBackground = true };
			m_Thread.Start();
		}

		void Signal(Action change)
		{
			lock (m_Lock) {
				change();
				Monitor.PulseAll(m_Lock);
			}
		}

		public virtual void OnPause() { Signal(() => m_Paused = true); }
		public virtual void OnResume() { Signal(() => m_Paused = false); }
		public void QueueEvent(Action r) { Signal(() => m_Events.Enqueue(r)); }
		public void RequestRender() { Signal(() => m_RenderRequested = true); }

		/// <summary>A view attached again after a detach gets a new render thread, as on Android.</summary>
		protected override void OnAttachedToWindow()
		{
			Thread old = null;
			Signal(() => {
				m_Attached = true;
				if (m_Exit)
					old = m_Thread;
			});
			if (old != null) {
				old.Join();
				m_Exit = false;
				StartThread();
			}
		}

		/// <summary>Detaching ends the render thread and releases its EGL context.</summary>
		protected override void OnDetachedFromWindow() { Signal(() => { m_Attached = false; m_Exit = m_Thread != null; }); }

		internal override void OnSurfaceSize()
		{
			Signal(() => {
				if (m_Width != SurfaceWidth || m_Height != SurfaceHeight) {
					m_Width = SurfaceWidth;
					m_Height = SurfaceHeight;
					m_SizeChanged = true;
				}
			});
		}

		/// <summary>Writes the next drawn frame to a PNG file; false when no frame came within the timeout.</summary>
		public bool Screencap(string file, int timeoutMs)
		{
			var c = new Capture { File = file };
			lock (m_Lock) {
				m_Captures.Add(c);
				m_RenderRequested = true;
				Monitor.PulseAll(m_Lock);
				var end = Environment.TickCount64 + timeoutMs;
				while (!c.Done && Environment.TickCount64 < end)
					Monitor.Wait(m_Lock, (int)Math.Max(1, end - Environment.TickCount64));
				m_Captures.Remove(c);
				return c.Ok;
			}
		}

		bool Ready { get { return !m_Paused && m_Attached && m_Width > 0 && m_Height > 0; } }

		void RenderLoop()
		{
			var gl = new GL10();
			long nextFrame = 0;
			try {
				while (true) {
					Action ev = null;
					bool sizeChanged, draw;
					int w, h;
					lock (m_Lock) {
						while (!(Ready && (m_SizeChanged || m_Events.Count > 0 || RenderMode == Rendermode.Continuously || m_RenderRequested || m_Context == IntPtr.Zero))) {
							if (m_Exit) {
								if (m_Context != IntPtr.Zero)
									ReleaseEgl();
								return;
							}
							if (m_Context != IntPtr.Zero && (!m_Attached || m_Paused && !PreserveEGLContextOnPause))
								ReleaseEgl();
							Monitor.Wait(m_Lock);
						}
						if (m_Events.Count > 0)
							ev = m_Events.Dequeue();
						sizeChanged = m_SizeChanged;
						m_SizeChanged = false;
						w = m_Width; h = m_Height;
						draw = RenderMode == Rendermode.Continuously || m_RenderRequested;
						m_RenderRequested = false;
					}
					if (m_Context == IntPtr.Zero) {
						CreateEgl(w, h);
						m_Renderer.OnSurfaceCreated(gl, new EGLConfig(m_Config));
						sizeChanged = true;
					} else if (sizeChanged)
						CreateSurface(w, h);
					if (sizeChanged)
						m_Renderer.OnSurfaceChanged(gl, w, h);
					if (ev != null) {
						ev();
						continue;
					}
					if (!draw)
						continue;
					long wait = nextFrame - Environment.TickCount64;
					if (wait > 0)
						Thread.Sleep((int)wait);
					nextFrame = Environment.TickCount64 + 16;
					m_Renderer.OnDrawFrame(gl);
					TakeCaptures(w, h);
					NativeEgl.eglSwapBuffers(NativeEgl.Display, m_Surface);
				}
			} catch (Exception e) {
				Console.WriteLine("E/GLThread: " + e);
				if (!AndroidEnvironment.RaiseThrowable(e))
					throw;
			}
		}

		void CreateEgl(int w, int h)
		{
			var dpy = NativeEgl.Display;
			EGLConfig config = m_Chooser != null ? m_Chooser.ChooseConfig(new NativeEgl(), new EGLDisplay(dpy)) : null;
			if (config == null) {
				var all = new IntPtr[1];
				int n;
				NativeEgl.eglGetConfigs(dpy, all, 1, out n);
				config = new EGLConfig(all[0]);
			}
			m_Config = config.Native;
			NativeEgl.eglBindAPI(NativeEgl.EGL_OPENGL_ES_API);
			m_Context = NativeEgl.eglCreateContext(dpy, m_Config, IntPtr.Zero, new[] { NativeEgl.EGL_CONTEXT_CLIENT_VERSION, m_ClientVersion, NativeEgl.EGL_NONE });
			if (m_Context == IntPtr.Zero)
				throw new InvalidOperationException("eglCreateContext failed: 0x" + NativeEgl.eglGetError().ToString("x"));
			CreateSurface(w, h);
		}

		void CreateSurface(int w, int h)
		{
			var dpy = NativeEgl.Display;
			var old = m_Surface;
			m_Surface = NativeEgl.eglCreatePbufferSurface(dpy, m_Config, new[] { NativeEgl.EGL_WIDTH, w, NativeEgl.EGL_HEIGHT, h, NativeEgl.EGL_NONE });
			if (m_Surface == IntPtr.Zero || !NativeEgl.eglMakeCurrent(dpy, m_Surface, m_Surface, m_Context))
				throw new InvalidOperationException("EGL pbuffer surface failed: 0x" + NativeEgl.eglGetError().ToString("x"));
			if (old != IntPtr.Zero)
				NativeEgl.eglDestroySurface(dpy, old);
		}

		void ReleaseEgl()
		{
			var dpy = NativeEgl.Display;
			NativeEgl.eglMakeCurrent(dpy, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
			NativeEgl.eglDestroySurface(dpy, m_Surface);
			NativeEgl.eglDestroyContext(dpy, m_Context);
			m_Surface = m_Context = IntPtr.Zero;
		}

		void TakeCaptures(int w, int h)
		{
			List<Capture> todo;
			lock (m_Lock)
				todo = new List<Capture>(m_Captures);
			if (todo.Count == 0)
				return;
			var px = new byte[w * h * 4];
			glReadPixels(0, 0, w, h, 0x1908 /* GL_RGBA */, 0x1401 /* GL_UNSIGNED_BYTE */, px);
			// A window's surface is opaque on screen: the frame's alpha is not shown, so the capture drops it.
			for (int i = 3; i < px.Length; i += 4)
				px[i] = 255;
			foreach (var c in todo) {
				bool ok;
				try { WritePng(c.File, w, h, px); ok = true; } catch (IOException e) { Console.WriteLine("E/GLThread: screencap " + e.Message); ok = false; }
				lock (m_Lock) {
					c.Ok = ok;
					c.Done = true;
					Monitor.PulseAll(m_Lock);
				}
			}
		}

		#region PNG
		static uint[] s_Crc;

		static uint Crc(byte[] data, int start, int count, uint crc = 0xffffffff)
		{
			if (s_Crc == null) {
				var t = new uint[256];
				for (uint n = 0; n < 256; n++) {
					uint c = n;
					for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xedb88320 ^ (c >> 1) : c >> 1;
					t[n] = c;
				}
				s_Crc = t;
			}
			for (int i = start; i < start + count; i++)
				crc = s_Crc[(crc ^ data[i]) & 0xff] ^ (crc >> 8);
			return crc;
		}

		static void Chunk(Stream s, string type, byte[] data)
		{
			var buf = new byte[data.Length + 4];
			for (int i = 0; i < 4; i++) buf[i] = (byte)type[i];
			Buffer.BlockCopy(data, 0, buf, 4, data.Length);
			var len = BitConverter.GetBytes(data.Length);
			var crc = BitConverter.GetBytes(Crc(buf, 0, buf.Length) ^ 0xffffffff);
			if (BitConverter.IsLittleEndian) { Array.Reverse(len); Array.Reverse(crc); }
			s.Write(len, 0, 4);
			s.Write(buf, 0, buf.Length);
			s.Write(crc, 0, 4);
		}

		/// <summary>RGBA rows bottom-up (GL order) written as a top-down 8-bit RGBA PNG.</summary>
		internal static void WritePng(string file, int w, int h, byte[] rgba)
		{
			var ihdr = new byte[] { (byte)(w >> 24), (byte)(w >> 16), (byte)(w >> 8), (byte)w, (byte)(h >> 24), (byte)(h >> 16), (byte)(h >> 8), (byte)h, 8, 6, 0, 0, 0 };
			var raw = new MemoryStream();
			using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
				for (int y = h - 1; y >= 0; y--) {
					z.WriteByte(0);
					z.Write(rgba, y * w * 4, w * 4);
				}
			using (var f = File.Create(file)) {
				f.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
				Chunk(f, "IHDR", ihdr);
				Chunk(f, "IDAT", raw.ToArray());
				Chunk(f, "IEND", new byte[0]);
			}
		}
		#endregion
	}
}
