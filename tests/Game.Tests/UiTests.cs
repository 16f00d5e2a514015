// The UI draws what the windows hold, the base shows its buildings; the base camera looks down.
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Frontend.View.Camera;
using GameStaticData;
using Magma.NUI;
using Magma.NUI.Events;
using SyraLin.Math;
using Xunit;

namespace Game.Tests
{
	[Collection(StaticStateCollection.Name)]
	public class UiTests
	{
		static string DataFolder([CallerFilePath] string source = null)
		{
			return Path.Combine(Path.GetDirectoryName(source), "..", "..", "data");
		}

		// As Application sets up the interface (a 1280 x 720 screen, the root window's origin at its centre) and
		// Window<T> opens a template's window.
		static Window OpenTemplate(params string[] path)
		{
			NuiManager nui = NuiManager.Instance;
			nui.DeviceWidth = 1280;
			nui.DeviceHeight = 720;
			nui.RootWindow.DesiredWidth = new Measure { Count = 1280, Unit = Unit.Pixel };
			nui.RootWindow.DesiredHeight = new Measure { Count = 720, Unit = Unit.Pixel };
			nui.RootWindow.TranslationX = new Measure { Count = 640, Unit = Unit.Pixel };
			nui.RootWindow.TranslationY = new Measure { Count = 360, Unit = Unit.Pixel };
			Window window;
			using (var reader = new BinaryReader(File.OpenRead(Path.Combine(DataFolder(), "GUI", Path.Combine(path)))))
				window = (Window)Node.Load(reader);
			window.Initialize();
			nui.AddWindow(window, 5);
			window.Show();
			nui.LayoutForceFullUpdate();
			nui.Update();
			return window;
		}

		class CountingNode : Group
		{
			public int Draws;

			public override bool Draw(ref Matrix3x2 _nodeToScreenMatrixParent, ref Vector4 _color, ref Vector4 _colorAdditive, ref Matrix3x2 _nodeToClipMatrixParent, ref Matrix3x2 _clipMatrix, ref BoundingRect _clipRect, IDrawContext _context)
			{
				Draws++;
				return true;
			}
		}

		// A window is a Group: its Draw goes through Group.DrawGroup to each child.
		[Fact]
		public void GroupDrawsItsChildren()
		{
			var child = new CountingNode();
			// As the templates write a node: opaque white.
			var group = new Group { Color = new Magma.NUI.Theme.ThemeReferenceColor { Value = System.Drawing.Color.White } };
			group.ChildAdd(child);
			group.Initialize();
			Assert.True(DrawOnScreen(group));
			Assert.Equal(1, child.Draws);
		}

		// A switch draws the child it shows; once its children are removed (as a proxy's Children list does) it shows
		// none (it kept drawing the removed child).
		[Fact]
		public void SwitchDrawsNoRemovedChild()
		{
			var child = new CountingNode();
			var group = new Switch { Color = new Magma.NUI.Theme.ThemeReferenceColor { Value = System.Drawing.Color.White } };
			group.ChildAdd(child);
			group.Initialize();
			group.ChildRemoveAt(0);
			DrawOnScreen(group);
			Assert.Equal(0, child.Draws);
		}

		// Draws a node on the 1280 x 720 screen, from the top left, opaque white.
		static bool DrawOnScreen(Group group)
		{
			Matrix3x2 identity = Matrix3x2.Identity, clipMatrix = Matrix3x2.Identity, screen = Matrix3x2.Identity;
			Vector4 color = Vector4.One, additive = Vector4.Zero;
			var clip = new BoundingRect(new Vector2(-1, -1), new Vector2(1281, 721));
			return group.Draw(ref screen, ref color, ref additive, ref identity, ref clipMatrix, ref clip, null);
		}

		// A window whose open and close tracks play for 50 ms.
		class TransitionWindow : Window
		{
			public override int GetLastDrawAnimationKeyframe(Magma.NUI.Animation.AnimationState from, Magma.NUI.Animation.AnimationState to)
			{
				return 50;
			}
		}

		// A listener that hides the window when it has opened (shows it when it has closed) starts the window's next
		// transition (it stayed Opened, then Closed, the transition it started lost).
		[Fact]
		public void WindowReversedWhenItsTransitionEndsTakesTheNewTransition()
		{
			var window = new TransitionWindow();
			window.EventHandlers[EventType.WindowOpened] = e => window.Hide();
			window.EventHandlers[EventType.WindowClosed] = e => window.Show();
			try
			{
				NuiManager.Instance.Update();
				window.Show();
				System.Threading.Thread.Sleep(100);
				NuiManager.Instance.Update();
				Assert.True(window.IsClosing());
				System.Threading.Thread.Sleep(100);
				NuiManager.Instance.Update();
				Assert.True(window.IsOpeningState());
			}
			finally
			{
				window.Dispose();
				NuiManager.Reset();
			}
		}

		// A control gaining and losing focus fires the events of its state: an enabled one ControlFocus and ControlBlur
		// (its blur fired ControlDisabledBlur), a disabled one ControlDisabledFocus and ControlDisabledBlur (it fired
		// ControlFocus, and ControlDisabledFocus on its blur).
		[Fact]
		public void ControlFocusAndBlurFireTheEventsOfItsState()
		{
			var focusEvents = new[] { EventType.ControlFocus, EventType.ControlBlur, EventType.ControlDisabledFocus, EventType.ControlDisabledBlur };
			var fired = new List<EventType>();
			var window = new Window();
			var slider = new Slider();
			window.ChildAdd(slider);
			foreach (EventType type in focusEvents)
				window.EventHandlers[type] = e => fired.Add(e.EventType);
			try
			{
				NuiManager.Instance.FocusedControlGroup = slider;
				NuiManager.Instance.FocusedControlGroup = null;
				slider.Enabled = false;
				NuiManager.Instance.FocusedControlGroup = slider;
				NuiManager.Instance.FocusedControlGroup = null;
				Assert.Equal(focusEvents, fired);
			}
			finally
			{
				NuiManager.Reset();
			}
		}

		// A copied flow has an alignment of its own: aligning the copy's rows leaves the original's (they shared one).
		[Fact]
		public void CopiedFlowHasItsOwnAlignment()
		{
			var flow = new Magma.NUI.Layout.Flow();
			var copy = (Magma.NUI.Layout.Flow)flow.DeepCopy();
			copy.HorizontalAlignment.Value = ETextAlignment.Right;
			Assert.Equal(ETextAlignment.Left, flow.HorizontalAlignment.Value);
		}

		// A slider record of a template (as data-gen writes one, without children) with a knob a fifth of its track
		// keeps that knob size (it read the knob size as an Int32 and came to 1, the knob filling the track).
		[Fact]
		public void SliderLoadsAFractionalKnobSize()
		{
			var stream = new MemoryStream();
			var w = new BinaryWriter(stream);
			System.Action anim = () => { w.Write(1); w.Write(0); };            // an animation without tracks
			System.Action<float> measure = v => { w.Write(v); w.Write((byte)1); };
			System.Action<int> color = argb => { w.Write(0); w.Write(false); w.Write(argb); };
			w.Write(0); w.Write((int)NodeType.Slider); w.Write(0);
			measure(0); anim(); measure(0); anim();                              // translation
			w.Write(1f); w.Write(1f); anim(); w.Write(0f); anim();               // scale, rotation
			color(-1); anim(); w.Write(0); w.Write(false); w.Write(0f); w.Write(0f); // colour, alignment anchor
			w.Write("sldKnob"); w.Write(0f); anim(); w.Write(false); w.Write(false); // name, grid weight, no desired size
			for (int i = 0; i < 4; i++) measure(0);                              // margins
			w.Write(0f); w.Write(0f); anim(); anim(); w.Write(false); w.Write(false); w.Write(false);
			color(0); anim(); w.Write(false); w.Write("");
			w.Write(18); w.Write(true); w.Write(5); w.Write(0); w.Write(false); w.Write(0); // group: stacked, no children
			w.Write(0); w.Write(true);                                           // control: enabled
			w.Write(0); w.Write(""); w.Write(""); w.Write(""); w.Write(0); w.Write(100); w.Write(40); w.Write(0.2f);
			stream.Position = 0;
			try
			{
				var slider = (Slider)Node.Load(new BinaryReader(stream));
				Assert.Equal(40, slider.Value);
				Assert.Equal(0.2f, slider.KnobSize);
			}
			finally
			{
				NuiManager.Reset();
			}
		}

		const string SystemFontPath = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";

		// A UI render with DejaVu Sans loaded as a system font, as Application loads DroidSans.ttf (its glyphs come
		// from FreeType; nothing is drawn).
		static SyraLin.UI.UIRender SystemFontRender()
		{
			SyraLin.Display.Main.CookieResetPreDocument();
			var render = new SyraLin.UI.UIRender(SyraLin.Display.Main.PrimaryAdapter.CreateDevice(), false);
			render.SetFontResolution(160, 160);
			render.LoadSystemFont(SystemFontPath, null);
			return render;
		}

		// As TextRenderer asks for a system font (by its name, without the "sys:" the render keeps it under) for each
		// text: a second request for the same font, size and effect gets the font made for the first (each request made
		// a new font, with glyphs of its own).
		[Fact]
		public void SystemFontAskedForTwiceIsMadeOnce()
		{
			SyraLin.UI.UIRender render = SystemFontRender();
			SyraLin.UI.IFont first = null, second = null;
			render.CreateFont(true, SystemFontPath, 12, new SyraLin.UI.FontEffect(), font => first = font);
			render.CreateFont(true, SystemFontPath, 12, new SyraLin.UI.FontEffect(), font => second = font);
			Assert.NotNull(first);
			Assert.Same(first, second);
		}

		// Text with a character outside the basic plane (U+1F468, which the font draws as its missing-glyph box, as it
		// draws U+E000), a variation selector or a zero-width joiner wraps at every width as the same glyphs written
		// in basic-plane characters alone (the layouter's text kept both chars of the pair, the selector and the
		// joiner, so its wraps tested the wrong characters for spaces).
		[Theory]
		[InlineData("\uE000", "\U0001F468")]
		[InlineData("\u2764", "\u2764\uFE0F")]
		[InlineData("\u2764\u2764", "\u2764\u200D\u2764")]
		public void TextWrapsAsTheGlyphsItShows(string glyphs, string text)
		{
			SyraLin.UI.UIRender render = SystemFontRender();
			SyraLin.UI.IFont font = null;
			render.CreateFont(true, SystemFontPath, 12, new SyraLin.UI.FontEffect(), f => font = f);
			System.Func<string, float, float> height = (words, width) =>
			{
				var layouter = new SyraLin.UI.TextLayouter(render);
				layouter.AddText(font, words + " aa bb cc dd ee ff", Vector4.One, Vector4.One);
				layouter.Finish();
				var box = new BoundingRect(Vector2.Zero, new Vector2(width, 1000));
				return ((ILayoutedText)layouter.Layout(box, ETextAlignment.Left, 0, true)).Height;
			};
			for (float width = 20; width < 300; width++)
				Assert.Equal(height(glyphs, width), height(text, width));
		}

		// Stands for the UI render's device context and keeps the x and y of each vertex it is given to draw.
		public class DrawRecorder : DispatchProxy
		{
			public List<Vector2> Vertices = new List<Vector2>();

			protected override object Invoke(MethodInfo method, object[] args)
			{
				if (method.Name == "Draw" && args.Length == 3)
					for (int i = 0; i < (int)args[1]; i++)
						Vertices.Add(new Vector2(System.BitConverter.ToSingle((byte[])args[2], i * 36), System.BitConverter.ToSingle((byte[])args[2], i * 36 + 4)));
				return null;
			}
		}

		// The vertices the render draws for what draw() hands it, its last batch drawn too.
		static List<Vector2> Drawn(SyraLin.UI.UIRender render, System.Action draw)
		{
			var flags = BindingFlags.NonPublic | BindingFlags.Instance;
			var context = DispatchProxy.Create<SyraLin.Display.IDeviceContext, DrawRecorder>();
			typeof(SyraLin.UI.UIRender).GetField("m_Context", flags).SetValue(render, context);
			draw();
			typeof(SyraLin.UI.UIRender).GetMethod("FlushCache", flags).Invoke(render, null);
			return ((DrawRecorder)(object)context).Vertices;
		}

		// As TextNode draws a base's name in the region: centred text whose glyphs lie in several glyph atlases (of
		// 48 x 48 pixels here) moves as a whole, every vertex as far from the left-aligned text's as the last (only
		// the vertices of the last atlas were moved).
		[Fact]
		public void CentredTextOverTwoGlyphAtlasesMovesAsAWhole()
		{
			SyraLin.UI.UIRender render = SystemFontRender();
			render.SetGlyphTextureSize(48);
			SyraLin.UI.IFont font = null;
			render.CreateFont(true, SystemFontPath, 12, new SyraLin.UI.FontEffect(), f => font = f);
			List<Vector2> left = Drawn(render, () => render.DrawText(font, "abcdefgh", 0, 0, Matrix.Identity, 0, 0));
			List<Vector2> centred = Drawn(render, () => render.DrawText(font, "abcdefgh", 0, 0, Matrix.Identity, 0, 0, SyraLin.UI.UIRender.TextAlign.Center));
			Assert.Equal(48, centred.Count);
			for (int i = 0; i < centred.Count; i++)
				Assert.Equal(left[47].X - centred[47].X, left[i].X - centred[i].X);
		}

		// An image pie from 12 to 3 o'clock over a rectangle at the origin is fanned from the centre over the top
		// middle, the top right corner and the right middle (its break angles were taken from the origin: the top
		// right corner's lay at 3 o'clock, and the top left corner, at the origin itself, threw).
		[Fact]
		public void ImagePieOfAQuarterReachesTheRightMiddle()
		{
			SyraLin.UI.UIRender render = SystemFontRender();
			var flags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
			var brush = RuntimeHelpers.GetUninitializedObject(typeof(SyraLin.UI.UIRender).Assembly.GetType("SyraLin.UI.ImageBrush"));
			var texture = System.Activator.CreateInstance(typeof(SyraLin.UI.UIRender).Assembly.GetType("SyraLin.UI.UITexture"), flags, null, new object[] { null, null, 1, 1 }, null);
			brush.GetType().GetField("m_Texture", flags).SetValue(brush, texture);
			List<Vector2> drawn = Drawn(render, () => render.DrawPie((SyraLin.UI.IBrush)brush, Matrix.Identity, Vector4.One, Vector4.Zero, 0, 0, 100, 100, 0, (float)System.Math.PI / 2));
			Assert.Equal(new[] { new Vector2(50, 50), new Vector2(50, 0), new Vector2(100, 0), new Vector2(50, 50), new Vector2(100, 0), new Vector2(100, 50) }, drawn);
		}

		// As Application sets up the interface (a 1280 x 720 screen, the root window's origin at its centre) and
		// Window<T> opens MainWindow's template: the window lies at the top left of the screen, as wide as the screen.
		[Fact]
		public void MainWindowLiesAtTheTopLeftOfTheScreen()
		{
			Window window = OpenTemplate("Main", "MainWindow.raw.nui");
			try
			{
				Matrix3x2 toScreen = window.GetNodeToScreenMatrix();
				Vector2 topLeft = Matrix3x2.TransformPoint(toScreen, window.LayoutedRect.Min);
				Vector2 bottomRight = Matrix3x2.TransformPoint(toScreen, window.LayoutedRect.Max);
				Assert.Equal(0f, topLeft.X, 1);
				Assert.Equal(0f, topLeft.Y, 1);
				Assert.Equal(1280f, bottomRight.X, 1);
				Assert.InRange(bottomRight.Y, 1f, 720f);
			}
			finally
			{
				NuiManager.Reset();
			}
		}

		// As BaseView builds its camera (pitch 30..60 degrees, heights 10..50, default 30): at the default zoom it
		// looks down at the ground, not along it.
		[Fact]
		public void BaseCameraLooksDownAtItsPitch()
		{
			var margin = new VisCamera.RectMargin { Top = 3, Left = 3, Bottom = 3, Right = 3 };
			var camera = new VisCamera(null, BoundingBox.Empty, margin, MathTools.DegreesToRadians(30), MathTools.DegreesToRadians(60),
				MathTools.DegreesToRadians(60), 30, 10, 50, 50, false);
			camera.SetDefaultZoom();
			Assert.True(camera.PitchEnabled);
			Assert.Equal(-0.7071f, camera.Direction.Y, 3);
		}

		// As the cheat window's movie camera queues its free-mode moves: a queue disposed (the camera's drivers
		// cleared) while such a move still waits, never initialised, disposes it without a camera to reset.
		[Fact]
		public void CameraQueueDisposesAWaitingFreeModeMove()
		{
			var queue = new VisCameraDriverQueue();
			queue.AddCameraDriver(new VisCameraDriverMove(Vector3.Zero, Vector3.One, 1f, 0f, 0f, true));
			queue.Dispose();
			Assert.True(queue.IsDisposed);
		}

		// As VisBuilding.GetMesh: every building of the shipped master data has a mesh in its unit's asset set, a
		// file with a vertex stream (so it shows, and UpdateMesh makes its picking box).
		[Fact]
		public void EveryBuildingHasAMesh()
		{
			string data = DataFolder();
			MDMain previous = MDMain.Instance;
			using (var reader = new BinaryReader(File.OpenRead(Path.Combine(data, "Binary", "MasterData.bin"))))
				MDMain.Instance = MDLoader.Load(reader);
			try
			{
				foreach (MDBuilding building in MDMain.Instance.Buildings)
				{
					MDMeshInfo mesh = building.GetMesh(1, EAssetType.Player1, EMeshState.Default, 0);
					Assert.NotNull(mesh);
					// LoadedMesh: header, version, vertex stream count
					using (var meshReader = new BinaryReader(File.OpenRead(Path.Combine(data, mesh.FileName))))
					{
						meshReader.ReadInt32();
						Assert.True(meshReader.ReadInt32() >= 2 && meshReader.ReadInt32() > 0, mesh.FileName);
					}
				}
			}
			finally
			{
				MDMain.Instance = previous;
			}
		}

		// BuildingInformationWindow reads a research building's points storage of each level without a check (the
		// defence research's info window threw NullReferenceException, crash trap restart).
		[Fact]
		public void EveryResearchBuildingLevelHoldsItsPointsStorage()
		{
			using (var reader = new BinaryReader(File.OpenRead(Path.Combine(DataFolder(), "Binary", "MasterData.bin"))))
				foreach (MDBuilding building in MDLoader.Load(reader).Buildings)
					if (building.IsOffenseResearch() || building.IsDefenseResearch())
						foreach (MDBuildingLevelData level in building.LevelInformation)
							Assert.NotNull(level.Aspects.GetByKey(building.IsOffenseResearch() ? EAspectType.CommandPointStorage : EAspectType.SupportPointStorage));
		}

		// As ConfirmationContextWindow.UpdatePosition and BaseEntityInformationHUD.UpdatePosition: the group the code
		// moves to the building carries the window's buttons there (the HUD's research button stood outside its group).
		[Theory]
		[InlineData("ConfirmationContextWindow", "grpConfirmationContextWindow", "btnOk")]
		[InlineData("HUDs/DefaultHUD", "grpHUD", "btnResearchIcon")]
		public void WindowPlacedAtABuildingStandsWhereTheCodeMovesIt(string template, string group, string button)
		{
			Window window = OpenTemplate((template + ".raw.nui").Split('/'));
			string name = Path.GetFileName(template);
			try
			{
				Node ok = NuiManager.Instance.GetNodes(name + "@" + button)[0];
				Vector2 before = Matrix3x2.TransformPoint(ok.GetNodeToScreenMatrix(), ok.LayoutedRect.Min);
				NuiManager.Instance.SendUpdate(factory =>
				{
					var moved = factory.Create<Magma.NUI.Proxy.GroupProxy>(name + "." + group + "@");
					moved.TranslationX = new Measure { Count = 300, Unit = Unit.Pixel };
					moved.TranslationY = new Measure { Count = 200, Unit = Unit.Pixel };
				});
				NuiManager.Instance.Update();
				NuiManager.Instance.LayoutForceFullUpdate();
				NuiManager.Instance.Update();
				Vector2 after = Matrix3x2.TransformPoint(ok.GetNodeToScreenMatrix(), ok.LayoutedRect.Min);
				Assert.Equal(300f, after.X - before.X, 1);
				Assert.Equal(200f, after.Y - before.Y, 1);
			}
			finally
			{
				NuiManager.Reset();
			}
		}
	}
}
