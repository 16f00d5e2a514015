// The SyraLin GLES2 display (Adapter, Device, SwapChain, GLView) on the stand-ins: Mesa's
// libGLESv2/libEGL, surfaceless, a pbuffer as window surface.
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Android.App;
using Android.OS;
using OpenTK.Graphics.ES20;
using SyraLin.Display;
using Xunit;

namespace Game.Tests
{
	[Collection(StaticStateCollection.Name)]
	public class DisplayTests
	{
		[DllImport("libGLESv2.so.2")] static extern void glReadPixels(int x, int y, int width, int height, int format, int type, byte[] pixels);

		/// <summary>The GLView registers itself with the current SyraLin application.</summary>
		class App : SyraLin.Application.Application
		{
			public override void BeginInit(IDevice device) { }
			public override void BeforeFirstFrame(ISwapChain swapChain) { }
			public override void NextFrame(ISwapChain swapChain, IDeviceContext context) { }
		}

		static DisplayTests()
		{
			// "EGL.so" of the engine's own P/Invokes is Mesa's libEGL.so.1, as in stubs/AndroidHost.
			try {
				NativeLibrary.SetDllImportResolver(typeof(IDevice).Assembly, (lib, a, path) =>
					lib == "EGL.so" ? NativeLibrary.Load("libEGL.so.1") : IntPtr.Zero);
			} catch (InvalidOperationException) {
			}
		}

		// The swap chain's first frame sets the device up; the update handler then compiles shaders,
		// links a program, clears the back buffer (as the frontend's "@Backbuffer" target) and reads
		// a pixel of it back.
		[Fact]
		public void DeviceCompilesShadersAndClearsAFrame()
		{
			using (var ready = new ManualResetEventSlim()) {
				new Thread(() => { Looper.PrepareMainLooper(); ready.Set(); Looper.Loop(); }) { IsBackground = true, Name = "main" }.Start();
				ready.Wait();
			}
			// A rejected VersionManager switch (VersionSwitchTests) leaves the engine's statics reset;
			// this puts them back as the static constructor and VersionChangeInit do.
			Main.CookieResetPreDocument();
			new App();
			var activity = new Activity();
			var device = (SyraLin.Display.OpenGLES2.Device)Main.PrimaryAdapter.CreateDevice();
			ISwapChain swapChain = device.CreateSwapChain(new SwapChainDescription { Parent = activity, Width = 64, Height = 32 });
			int goodStatus = -1, badStatus = -1, linkStatus = -1, program = 0;
			var pixel = new byte[4];
			Exception error = null;
			EventHandler<Android.Runtime.RaiseThrowableEventArgs> raiser = (s, e) => { error = error ?? e.Exception; e.Handled = true; };
			Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser += raiser;
			using (var done = new ManualResetEventSlim()) {
				swapChain.SetUpdateHandler((sc, context) => {
					if (done.IsSet)
						return;
					try {
						int vs = device.CreateShader(All.VertexShader, "attribute vec4 p; void main() { gl_Position = p; }");
						int fs = device.CreateShader(All.FragmentShader, "precision mediump float; void main() { gl_FragColor = vec4(1.0); }");
						int bad = device.CreateShader(All.FragmentShader, "void main() { gl_FragColor = undefined; }");
						GL.GetShader(vs, All.CompileStatus, out goodStatus);
						GL.GetShader(bad, All.CompileStatus, out badStatus);
						program = device.CreateProgramm(vs, fs);
						GL.GetProgram(program, All.LinkStatus, out linkStatus);
						context.SetRenderTarget(0, sc.BackBufferTexture, 0);
						context.SetDepthStencil(sc.DepthStencilTexture, 0);
						context.ClearBackbuffer(0f, 1f, 0f, 1f);
						glReadPixels(10, 10, 1, 1, (int)All.Rgba, (int)All.UnsignedByte, pixel);
					} catch (Exception e) {
						error = e;
					}
					done.Set();
				});
				var view = (Android.Views.View)swapChain.DisplayControl;
				activity.SetContentView(view);
				bool drawn = done.Wait(20000);
				((Android.Views.ViewGroup)view.Parent).RemoveView(view);
				new Handler(Looper.MainLooper).Post(() => Looper.MainLooper.Quit());
				Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser -= raiser;
				Assert.Null(error);
				Assert.True(drawn, "no frame drawn");
			}
			Assert.Equal(64, swapChain.Width);
			Assert.StartsWith("OpenGL ES 3", device.DriverInfo);
			Assert.EndsWith("/ES3_0", device.DriverInfo);
			Assert.Equal(1, goodStatus);
			Assert.Equal(0, badStatus);
			Assert.Equal(1, linkStatus);
			Assert.NotEqual(0, program);
			Assert.Equal(new byte[] { 0, 255, 0, 255 }, pixel);
		}
	}
}
