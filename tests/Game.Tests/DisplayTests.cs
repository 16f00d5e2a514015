// The SyraLin GLES2 display (Adapter, Device, SwapChain, GLView) on the stand-ins: Mesa's
// libGLESv2/libEGL, surfaceless, a pbuffer as window surface.
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Android.App;
using Android.OS;
using OpenTK.Graphics.ES20;
using SyraLin.Display;
using SyraLin.Math;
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
			SyraLin.Display.OpenGLES2.Device device = null;
			ISwapChain swapChain = null;
			int goodStatus = -1, badStatus = -1, linkStatus = -1, program = 0;
			var pixel = new byte[4];
			OnGLFrame((dev, sc, context) => {
				device = dev;
				swapChain = sc;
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
			});
			Assert.Equal(64, swapChain.Width);
			Assert.StartsWith("OpenGL ES 3", device.DriverInfo);
			Assert.EndsWith("/ES3_0", device.DriverInfo);
			Assert.Equal(1, goodStatus);
			Assert.Equal(0, badStatus);
			Assert.Equal(1, linkStatus);
			Assert.NotEqual(0, program);
			Assert.Equal(new byte[] { 0, 255, 0, 255 }, pixel);
		}

		/// <summary>Runs one frame on the GL thread of a new device (64 x 32) and fails on any
		/// exception of it.</summary>
		static void OnGLFrame(Action<SyraLin.Display.OpenGLES2.Device, ISwapChain, IDeviceContext> frame)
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
			Exception error = null;
			EventHandler<Android.Runtime.RaiseThrowableEventArgs> raiser = (s, e) => { error = error ?? e.Exception; e.Handled = true; };
			Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser += raiser;
			using (var done = new ManualResetEventSlim()) {
				swapChain.SetUpdateHandler((sc, context) => {
					if (done.IsSet)
						return;
					try {
						frame(device, sc, context);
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
		}

		/// <summary>A render target texture of the post FX passes, filled with rgba rows, the first at v = 0.</summary>
		static ITexture2D PostFXTexture(SyraLin.Display.OpenGLES2.Device device, IDeviceContext context, int width, int height, byte[] rgba)
		{
			ITexture2D texture = device.CreateTexture2D(new Texture2DDescription { Width = width, Height = height, MipLevels = 1, ArraySize = 1,
				Format = Format.R8G8B8A8_UNorm, Usage = Usage.Default, BindFlags = Bind.ShaderResource | Bind.RenderTarget });
			if (rgba != null)
				context.UpdateResource(texture, 0, rgba.Length, rgba);
			return texture;
		}

		static byte[] ReadPixels(int width, int height)
		{
			var pixels = new byte[width * height * 4];
			glReadPixels(0, 0, width, height, (int)All.Rgba, (int)All.UnsignedByte, pixels);
			return pixels;
		}

		// The frontend's post FX renderer: "PostDownfilter" draws a quarter-size copy of the
		// scene, averaging four taps PixelOffset (2 source pixels) around each pixel. A source
		// 16 wide, black left of x = 8 and white from it, gives 0, 1/4, 3/4 and 1 across 4 pixels.
		[Fact]
		public void PostDownfilterAveragesTapsPixelOffsetApart()
		{
			byte[] pixels = null;
			OnGLFrame((device, sc, context) => {
				PostDownfilterPipelineActivator.Activte(device);
				var source = new byte[16 * 4 * 4];
				for (int i = 0; i < source.Length; i += 4) {
					byte v = (byte)((i / 4) % 16 < 8 ? 0 : 255);
					source[i] = source[i + 1] = source[i + 2] = v;
					source[i + 3] = 255;
				}
				ITexture2D sourceMap = PostFXTexture(device, context, 16, 4, source);
				ITexture2D target = PostFXTexture(device, context, 4, 1, null);
				var downfilter = (IPostDownfilter)device.CreatePipelineConfiguration("PostDownfilter");
				downfilter.SourceMap = sourceMap;
				downfilter.PixelOffset = new SyraLin.Math.Vector2(2f / 16, 2f / 4);
				context.SetRenderTarget(0, target, 0);
				context.SetDepthStencil(null, 0);
				new SyraLin.Render.ViewportStep(0f, 0f, 4, 1, 0f, 1f).Execute(null, sc, context);
				new SyraLin.Render.ClearStep(new SyraLin.Math.Vector4(0f, 0f, 1f, 0f)).Execute(null, sc, context);
				// as the scene drawn before it leaves it
				context.SetPrimitiveTopology(PrimitiveTopology.TriangleList);
				new SyraLin.Render.ProcessingStep(downfilter).Execute(null, sc, context);
				pixels = ReadPixels(4, 1);
			});
			int[] expected = { 0, 64, 191, 255 };
			for (int x = 0; x < 4; x++) {
				Assert.InRange(pixels[x * 4], expected[x] - 2, expected[x] + 2);
				Assert.Equal(pixels[x * 4], pixels[x * 4 + 2]);
				Assert.Equal(255, pixels[x * 4 + 3]);
			}
		}

		// "PostComposition" draws the scene copy (a render target: its first row is the top of the
		// screen) to the back buffer and adds the blurred copy onto it.
		[Fact]
		public void PostCompositionAddsTheBlurToTheSceneUpright()
		{
			byte[] pixels = null;
			OnGLFrame((device, sc, context) => {
				PostCompositionPipelineActivator.Activte(device);
				var source = new byte[4 * 4 * 4];
				var blur = new byte[source.Length];
				for (int i = 0; i < source.Length; i += 4) {
					// red 200 in the top row (the texture's first), 100 below; blue from the blur
					source[i] = (byte)(i < 16 ? 200 : 100);
					source[i + 3] = 255;
					blur[i + 2] = 60;
					blur[i + 3] = 255;
				}
				var composition = (IPostComposition)device.CreatePipelineConfiguration("PostComposition");
				composition.SourceMap = PostFXTexture(device, context, 4, 4, source);
				composition.BlurMap = PostFXTexture(device, context, 4, 4, blur);
				context.SetRenderTarget(0, sc.BackBufferTexture, 0);
				context.SetDepthStencil(sc.DepthStencilTexture, 0);
				new SyraLin.Render.ViewportStep(0f, 0f, sc.Width, sc.Height, 0f, 1f).Execute(null, sc, context);
				new SyraLin.Render.ClearStep(new SyraLin.Math.Vector4(0f, 1f, 0f, 1f)).Execute(null, sc, context);
				context.SetPrimitiveTopology(PrimitiveTopology.TriangleList);
				new SyraLin.Render.ProcessingStep(composition).Execute(null, sc, context);
				pixels = ReadPixels(64, 32);
			});
			// glReadPixels gives the bottom row first: row 0 is the bottom of the screen
			Assert.Equal(new byte[] { 100, 0, 60, 255 }, pixels.AsSpan((2 * 64 + 32) * 4, 4).ToArray());
			Assert.Equal(new byte[] { 200, 0, 60, 255 }, pixels.AsSpan((29 * 64 + 32) * 4, 4).ToArray());
		}

		// A trail between two still nodes, aligned to the camera: raising OffsetY lifts the middle of
		// its arc at the next update, and the ribbon drawn then reaches that height.
		[Fact]
		public void TrailInCameraAlignModeRebuildsItsArcForANewOffsetY()
		{
			BoundingBox before = BoundingBox.Empty, after = BoundingBox.Empty;
			OnGLFrame((device, sc, context) => {
				var scene = new SyraLin.Draw.Scene(device, new BoundingBox(new Vector3(-50f, -50f, -50f), new Vector3(50f, 50f, 50f)));
				var source = new SyraLin.Draw.Node(scene);
				source.SetWorldCoordinates(new CoordinateSystem(Matrix.FromTranslation(-10f, 0f, 0f)));
				var trail = new SyraLin.Draw.Components.Trail(scene);
				trail.SetWorldCoordinates(new CoordinateSystem(Matrix.FromTranslation(10f, 0f, 0f)));
				trail.AlignMode = SyraLin.Draw.TrailDrawable.EAlignMode.Camera;
				trail.Tessellation = 1;
				trail.ReferenceSource = source;
				var camera = new SyraLin.Draw.Node(scene);
				camera.SetInstanceData(SyraLin.Math.Base.Crc32.FromString("CameraPosition"), new Vector3(0f, 0f, 30f));
				var drawable = (SyraLin.Draw.TrailDrawable)typeof(SyraLin.Draw.Components.Trail)
					.GetField("m_TrailDrawable", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(trail);
				Action frame = () => {
					scene.NextFrame();
					trail.Update();
					drawable.Draw(0, context, new SyraLin.Draw.IInstanceData[] { trail, camera }, trail.WorldCoordinates);
				};
				frame();
				frame();
				before = drawable.BoundingBox;
				trail.OffsetY = 4f;
				frame();
				after = drawable.BoundingBox;
			});
			Assert.True(before.Max.Y < 2f, before.ToString());
			Assert.True(after.Max.Y > 4f, after.ToString());
		}
	}
}
