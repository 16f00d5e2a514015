// Stand-in for Android.Views' view tree: View and ViewGroup holding children with layout params,
// measure/layout passes run by the window on the main looper, touch dispatch by hit test, focus,
// key delivery to the focused view, and the window (decor view, display, window manager).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
	/// <summary>
	/// The view tree is kept in managed fields. Any RequestLayout from an attached view reaches its
	/// Window, which coalesces requests into one posted pass. That pass measures the decor view at
	/// the display size and lays it out from the origin. Touches descend by hit test, with
	/// coordinates offset into each child.
	/// </summary>
	[Flags]
	public enum GravityFlags
	{
		NoGravity = 0, Left = 3, Right = 5, Top = 48, Bottom = 80,
		CenterHorizontal = 1, CenterVertical = 16, Center = 17,
	}

	public enum MeasureSpecMode { Unspecified = 0, AtMost = int.MinValue, Exactly = 0x40000000 }

	[Flags]
	public enum SystemUiFlags
	{
		Visible = 0, LowProfile = 1, HideNavigation = 2, Fullscreen = 4, LayoutStable = 256,
		LayoutHideNavigation = 512, LayoutFullscreen = 1024, Immersive = 2048, ImmersiveSticky = 4096,
	}

	[Flags]
	public enum StatusBarVisibility { Visible = 0, Hidden = 1 }

	public interface IViewParent : IJavaObject { }

	public class View : Java.Lang.Object
	{
		internal ViewGroup m_Parent;
		internal Window m_Window;
		int m_Left, m_Top, m_Right, m_Bottom, m_MeasuredWidth, m_MeasuredHeight;
		ViewGroup.LayoutParams m_LayoutParams;
		static Handler s_Handler;

		public View(Context context) { Context = context; }

		public Context Context { get; private set; }
		public IViewParent Parent { get { return m_Parent; } }
		/// <summary>
		/// This returns one shared main-looper handler even while the view is detached, unlike
		/// Android, where View.Handler is null until the view is attached to a window.
		/// </summary>
		public Handler Handler { get { return s_Handler ?? (s_Handler = new Handler(Looper.MainLooper)); } }
		public IBinder WindowToken { get { return m_Window; } }

		public bool Focusable { get; set; }
		public bool FocusableInTouchMode { get; set; }
		public bool Clickable { get; set; }
		public bool LongClickable { get; set; }
		/// <summary>
		/// KeepScreenOn is only stored and nothing here keeps the screen on, unlike Android, where
		/// a visible view with this set holds the screen awake.
		/// </summary>
		public bool KeepScreenOn { get; set; }
		public StatusBarVisibility SystemUiVisibility { get; set; }

		public event EventHandler Click;
		public event EventHandler<FocusChangeEventArgs> FocusChange;
		public event EventHandler<LayoutChangeEventArgs> LayoutChange;

		/// <summary>
		/// Both background setters have empty bodies and the view keeps no background, unlike
		/// Android, which draws the given color or drawable behind the content.
		/// </summary>
		public void SetBackgroundColor(Color color) { }
		public void SetBackgroundDrawable(Android.Graphics.Drawables.Drawable d) { }
		public int PaddingLeft, PaddingTop, PaddingRight, PaddingBottom;
		public void SetPadding(int left, int top, int right, int bottom) { PaddingLeft = left; PaddingTop = top; PaddingRight = right; PaddingBottom = bottom; RequestLayout(); }

		#region layout
		public ViewGroup.LayoutParams LayoutParameters
		{
			get { return m_LayoutParams; }
			set { m_LayoutParams = value; RequestLayout(); }
		}

		public int Left { get { return m_Left; } }
		public int Top { get { return m_Top; } }
		public int Width { get { return m_Right - m_Left; } }
		public int Height { get { return m_Bottom - m_Top; } }
		public int MeasuredWidth { get { return m_MeasuredWidth; } }
		public int MeasuredHeight { get { return m_MeasuredHeight; } }

		public void Measure(int widthMeasureSpec, int heightMeasureSpec) { OnMeasure(widthMeasureSpec, heightMeasureSpec); }

		protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			SetMeasuredDimension(DefaultSize(ContentWidth, widthMeasureSpec), DefaultSize(ContentHeight, heightMeasureSpec));
		}

		/// <summary>The size the view wants for its content (text views override it).</summary>
		internal virtual int ContentWidth { get { return PaddingLeft + PaddingRight; } }
		internal virtual int ContentHeight { get { return PaddingTop + PaddingBottom; } }

		static int DefaultSize(int size, int spec)
		{
			switch (MeasureSpec.GetMode(spec)) {
			case MeasureSpecMode.Exactly: return MeasureSpec.GetSize(spec);
			case MeasureSpecMode.AtMost: return Math.Min(size, MeasureSpec.GetSize(spec));
			default: return size;
			}
		}

		protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
		{
			m_MeasuredWidth = measuredWidth;
			m_MeasuredHeight = measuredHeight;
		}

		public void Layout(int l, int t, int r, int b)
		{
			int ol = m_Left, ot = m_Top, or = m_Right, ob = m_Bottom;
			bool changed = l != ol || t != ot || r != or || b != ob;
			m_Left = l; m_Top = t; m_Right = r; m_Bottom = b;
			if (changed && (r - l != or - ol || b - t != ob - ot))
				OnSizeChanged(r - l, b - t, or - ol, ob - ot);
			OnLayout(changed, l, t, r, b);
			var h = LayoutChange;
			if (h != null)
				h(this, new LayoutChangeEventArgs(l, t, r, b, ol, ot, or, ob));
		}

		protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }
		protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh) { }

		/// <summary>Asks the window for a new measure and layout pass.</summary>
		public void RequestLayout()
		{
			if (m_Window != null)
				m_Window.ScheduleTraversal();
		}

		public void ForceLayout() { RequestLayout(); }
		/// <summary>
		/// Invalidate schedules a full measure and layout pass here, whereas Android only marks the
		/// view for redrawing.
		/// </summary>
		public void Invalidate() { RequestLayout(); }

		public void BringToFront()
		{
			if (m_Parent != null)
				m_Parent.MoveToFront(this);
		}

		/// <summary>
		/// This fills the whole display, unlike Android, which leaves out areas covered by the
		/// status bar, navigation bar or soft keyboard.
		/// </summary>
		public void GetWindowVisibleDisplayFrame(Rect outRect)
		{
			var d = Display.Default;
			outRect.Set(0, 0, d.Width, d.Height);
		}
		#endregion

		#region window attach
		internal virtual void Attach(Window window)
		{
			m_Window = window;
			OnAttachedToWindow();
		}

		internal virtual void Detach()
		{
			if (m_Window != null && m_Window.m_Focused == this)
				m_Window.SetFocus(null);
			m_Window = null;
			OnDetachedFromWindow();
		}

		protected virtual void OnAttachedToWindow() { }
		protected virtual void OnDetachedFromWindow() { }
		#endregion

		#region input
		public bool RequestFocus()
		{
			if (!Focusable || m_Window == null)
				return false;
			m_Window.SetFocus(this);
			return true;
		}

		internal void RaiseFocusChange(bool hasFocus)
		{
			var h = FocusChange;
			if (h != null)
				h(this, new FocusChangeEventArgs(hasFocus));
		}

		public virtual bool DispatchTouchEvent(MotionEvent e) { return OnTouchEvent(e); }

		/// <summary>A clickable view consumes the gesture and clicks when it is lifted inside it.</summary>
		public virtual bool OnTouchEvent(MotionEvent e)
		{
			if (!Clickable)
				return false;
			if (e.ActionMasked == MotionEventActions.Up && e.GetX() >= 0 && e.GetY() >= 0 && e.GetX() < Width && e.GetY() < Height)
				PerformClick();
			return true;
		}

		public bool PerformClick()
		{
			var h = Click;
			if (h == null)
				return false;
			h(this, EventArgs.Empty);
			return true;
		}

		public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e) { return false; }
		public virtual bool OnKeyUp(Keycode keyCode, KeyEvent e) { return false; }
		#endregion

		public void StartAnimation(Android.Views.Animations.Animation animation) { animation.Start(this); }

		public class FocusChangeEventArgs : EventArgs
		{
			public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }
			public bool HasFocus { get; private set; }
		}

		public class LayoutChangeEventArgs : EventArgs
		{
			public LayoutChangeEventArgs(int l, int t, int r, int b, int ol, int ot, int or, int ob)
			{
				Left = l; Top = t; Right = r; Bottom = b; OldLeft = ol; OldTop = ot; OldRight = or; OldBottom = ob;
			}
			public int Left { get; private set; }
			public int Top { get; private set; }
			public int Right { get; private set; }
			public int Bottom { get; private set; }
			public int OldLeft { get; private set; }
			public int OldTop { get; private set; }
			public int OldRight { get; private set; }
			public int OldBottom { get; private set; }
		}

		public static class MeasureSpec
		{
			public static int MakeMeasureSpec(int size, MeasureSpecMode mode) { return (size & 0x3fffffff) | (int)mode; }
			public static int GetSize(int measureSpec) { return measureSpec & 0x3fffffff; }
			public static MeasureSpecMode GetMode(int measureSpec) { return (MeasureSpecMode)(measureSpec & unchecked((int)0xc0000000)); }
		}
	}

	/// <summary>Holds children in z-order (last on top) and lays them out like a FrameLayout:
	/// each child sized by its layout params and placed by gravity and margins.</summary>
	public class ViewGroup : View, IViewParent
	{
		readonly List<View> m_Children = new List<View>();
		View m_TouchTarget;

		public ViewGroup(Context context) : base(context) { }

		public int ChildCount { get { return m_Children.Count; } }
		public View GetChildAt(int index) { return m_Children[index]; }
		internal IEnumerable<View> Children { get { return m_Children; } }

		public void AddView(View child) { AddView(child, -1, child.LayoutParameters ?? new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent)); }
		public void AddView(View child, LayoutParams lp) { AddView(child, -1, lp); }

		public void AddView(View child, int index, LayoutParams lp)
		{
			if (child.m_Parent != null)
				throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
			child.m_Parent = this;
			m_Children.Insert(index < 0 ? m_Children.Count : index, child);
			child.LayoutParameters = lp;
			if (m_Window != null)
				child.Attach(m_Window);
			RequestLayout();
		}

		public void RemoveView(View view)
		{
			if (!m_Children.Remove(view))
				return;
			if (m_TouchTarget == view)
				m_TouchTarget = null;
			view.m_Parent = null;
			if (view.m_Window != null)
				view.Detach();
			RequestLayout();
		}

		public void RemoveAllViews()
		{
			foreach (var c in m_Children.ToArray())
				RemoveView(c);
		}

		public void UpdateViewLayout(View view, LayoutParams lp) { view.LayoutParameters = lp; }

		internal void MoveToFront(View child)
		{
			if (m_Children.Remove(child))
				m_Children.Add(child);
			RequestLayout();
		}

		internal override void Attach(Window window)
		{
			base.Attach(window);
			foreach (var c in m_Children.ToArray())
				c.Attach(window);
		}

		internal override void Detach()
		{
			foreach (var c in m_Children.ToArray())
				c.Detach();
			base.Detach();
		}

		static int ChildSpec(int parentSize, int margins, int lpSize)
		{
			if (lpSize == LayoutParams.MatchParent)
				return MeasureSpec.MakeMeasureSpec(Math.Max(0, parentSize - margins), MeasureSpecMode.Exactly);
			if (lpSize == LayoutParams.WrapContent)
				return MeasureSpec.MakeMeasureSpec(Math.Max(0, parentSize - margins), MeasureSpecMode.AtMost);
			return MeasureSpec.MakeMeasureSpec(lpSize, MeasureSpecMode.Exactly);
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			int w = MeasureSpec.GetSize(widthMeasureSpec), h = MeasureSpec.GetSize(heightMeasureSpec);
			int maxW = 0, maxH = 0;
			foreach (var c in m_Children) {
				var lp = c.LayoutParameters;
				var m = lp as MarginLayoutParams;
				int mx = m == null ? 0 : m.LeftMargin + m.RightMargin, my = m == null ? 0 : m.TopMargin + m.BottomMargin;
				c.Measure(ChildSpec(w, mx, lp.Width), ChildSpec(h, my, lp.Height));
				maxW = Math.Max(maxW, c.MeasuredWidth + mx);
				maxH = Math.Max(maxH, c.MeasuredHeight + my);
			}
			SetMeasuredDimension(MeasureSpec.GetMode(widthMeasureSpec) == MeasureSpecMode.Exactly ? w : Math.Min(maxW, w == 0 ? maxW : w),
				MeasureSpec.GetMode(heightMeasureSpec) == MeasureSpecMode.Exactly ? h : Math.Min(maxH, h == 0 ? maxH : h));
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			int w = r - l, h = b - t;
			foreach (var c in m_Children.ToArray()) {
				var m = c.LayoutParameters as MarginLayoutParams;
				var g = c.LayoutParameters is Android.Widget.FrameLayout.LayoutParams ? ((Android.Widget.FrameLayout.LayoutParams)c.LayoutParameters).Gravity : GravityFlags.NoGravity;
				int ml = m == null ? 0 : m.LeftMargin, mt = m == null ? 0 : m.TopMargin, mr = m == null ? 0 : m.RightMargin, mb = m == null ? 0 : m.BottomMargin;
				int cw = c.MeasuredWidth, ch = c.MeasuredHeight, x, y;
				var hg = (int)g & 7;
				if (hg == (int)GravityFlags.CenterHorizontal) x = (w - cw) / 2 + ml - mr;
				else if (hg == (int)GravityFlags.Right) x = w - cw - mr;
				else x = ml;
				var vg = (int)g & 0x70;
				if (vg == (int)GravityFlags.CenterVertical) y = (h - ch) / 2 + mt - mb;
				else if (vg == (int)GravityFlags.Bottom) y = h - ch - mb;
				else y = mt;
				c.Layout(x, y, x + cw, y + ch);
			}
		}

		/// <summary>Offers the gesture to the top-most child under its first point; the child that
		/// takes the down event gets the rest of the gesture.</summary>
		public override bool DispatchTouchEvent(MotionEvent e)
		{
			if (e.ActionMasked == MotionEventActions.Down) {
				m_TouchTarget = null;
				for (int i = m_Children.Count - 1; i >= 0; i--) {
					var c = m_Children[i];
					if (e.GetX() < c.Left || e.GetY() < c.Top || e.GetX() >= c.Left + c.Width || e.GetY() >= c.Top + c.Height)
						continue;
					if (c.DispatchTouchEvent(e.Offset(-c.Left, -c.Top))) {
						m_TouchTarget = c;
						return true;
					}
				}
				return OnTouchEvent(e);
			}
			var target = m_TouchTarget;
			if (e.ActionMasked == MotionEventActions.Up || e.ActionMasked == MotionEventActions.Cancel)
				m_TouchTarget = null;
			return target != null ? target.DispatchTouchEvent(e.Offset(-target.Left, -target.Top)) : OnTouchEvent(e);
		}

		internal View FindKeyTarget()
		{
			for (int i = m_Children.Count - 1; i >= 0; i--) {
				var c = m_Children[i];
				var g = c as ViewGroup;
				var found = g != null ? g.FindKeyTarget() : (c.Focusable ? c : null);
				if (found != null)
					return found;
			}
			return Focusable ? this : null;
		}

		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1;
			public const int FillParent = -1;
			public const int WrapContent = -2;

			public LayoutParams(int width, int height) { Width = width; Height = height; }
			public int Width { get; set; }
			public int Height { get; set; }
		}

		public class MarginLayoutParams : LayoutParams
		{
			public MarginLayoutParams(int width, int height) : base(width, height) { }
			public int LeftMargin { get; set; }
			public int TopMargin { get; set; }
			public int RightMargin { get; set; }
			public int BottomMargin { get; set; }
		}
	}

	public class Display : Java.Lang.Object
	{
		/// <summary>The screen: $ANDROID_SCREEN as WIDTHxHEIGHT, else 1280x720, at 160 dpi.</summary>
		internal static readonly Display Default = new Display();

		Display()
		{
			Width = 1280;
			Height = 720;
			var s = System.Environment.GetEnvironmentVariable("ANDROID_SCREEN");
			if (!string.IsNullOrEmpty(s)) {
				var p = s.Split('x');
				Width = int.Parse(p[0]);
				Height = int.Parse(p[1]);
			}
		}

		public int Width { get; private set; }
		public int Height { get; private set; }

		public void GetMetrics(DisplayMetrics outMetrics)
		{
			outMetrics.WidthPixels = Width;
			outMetrics.HeightPixels = Height;
			// Only size and dpi are set and Density and DensityDpi are left as they were, unlike
			// Android, which fills them for the display.
			outMetrics.Xdpi = outMetrics.Ydpi = 160f;
		}

		public void GetRealMetrics(DisplayMetrics outMetrics) { GetMetrics(outMetrics); }
		public void GetRealSize(Point outSize) { outSize.X = Width; outSize.Y = Height; }
	}

	public interface IWindowManager : IJavaObject
	{
		Display DefaultDisplay { get; }
	}

	internal sealed class WindowManagerImpl : Java.Lang.Object, IWindowManager
	{
		public Display DefaultDisplay { get { return Display.Default; } }
	}

	public class WindowManagerLayoutParams : ViewGroup.LayoutParams
	{
		public WindowManagerLayoutParams() : base(MatchParent, MatchParent) { ScreenBrightness = -1f; }
		public float ScreenBrightness { get; set; }
	}

	/// <summary>An activity's window: the decor view filling the display, its focus, and the
	/// measure/layout pass it schedules on the main looper.</summary>
	public class Window : Java.Lang.Object, IBinder
	{
		readonly Android.Widget.FrameLayout m_Decor;
		internal View m_Focused;
		bool m_TraversalScheduled;
		WindowManagerLayoutParams m_Attributes = new WindowManagerLayoutParams();

		internal Window(Context context)
		{
			m_Decor = new Android.Widget.FrameLayout(context);
			m_Decor.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
			m_Decor.Attach(this);
		}

		public View DecorView { get { return m_Decor; } }
		public View CurrentFocus { get { return m_Focused; } }
		/// <summary>
		/// The setter only stores the params, so ScreenBrightness has no effect, unlike Android's
		/// Window.Attributes, which applies the new attributes to the window.
		/// </summary>
		public WindowManagerLayoutParams Attributes { get { return m_Attributes; } set { m_Attributes = value; } }
		/// <summary>
		/// This has an empty body and the window keeps no background, unlike Android, which draws
		/// the drawable behind the decor view.
		/// </summary>
		public void SetBackgroundDrawable(Android.Graphics.Drawables.Drawable drawable) { }

		internal void SetContentView(View view)
		{
			m_Decor.RemoveAllViews();
			m_Decor.AddView(view, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
		}

		internal void ScheduleTraversal()
		{
			if (m_TraversalScheduled)
				return;
			m_TraversalScheduled = true;
			m_Decor.Handler.Post(() => {
				m_TraversalScheduled = false;
				var d = Display.Default;
				m_Decor.Measure(View.MeasureSpec.MakeMeasureSpec(d.Width, MeasureSpecMode.Exactly), View.MeasureSpec.MakeMeasureSpec(d.Height, MeasureSpecMode.Exactly));
				m_Decor.Layout(0, 0, d.Width, d.Height);
			});
		}

		internal void SetFocus(View view)
		{
			var old = m_Focused;
			if (old == view)
				return;
			m_Focused = view;
			if (old != null)
				old.RaiseFocusChange(false);
			if (view != null)
				view.RaiseFocusChange(true);
		}

		/// <summary>Delivers a touch event in window coordinates.</summary>
		public bool DispatchTouchEvent(MotionEvent e) { return m_Decor.DispatchTouchEvent(e); }

		/// <summary>Delivers a key to the focused view, else to the top-most focusable view.</summary>
		public bool DispatchKeyEvent(KeyEvent e)
		{
			// An Enter press goes first to Android.App.Dialog.PressButton and stops there when
			// that returns true, before any view sees the key. Android's window gives the key to
			// the focused view first.
			if (e.KeyCode == Keycode.Enter && e.Action == KeyEventActions.Down && Android.App.Dialog.PressButton())
				return true;
			var target = m_Focused ?? m_Decor.FindKeyTarget();
			if (target == null)
				return false;
			var text = target as Android.Widget.TextView;
			if (text != null && e.Action == KeyEventActions.Down && text.OnEditorKey(e))
				return true;
			return e.Action == KeyEventActions.Down ? target.OnKeyDown(e.KeyCode, e) : target.OnKeyUp(e.KeyCode, e);
		}
	}
}
