// Stand-in for Android.Views' input types: MotionEvent, KeyEvent/Keycode, GestureDetector and
// ScaleGestureDetector (detecting taps, double taps, long presses, scrolls and pinches from the
// events on the main looper), Android.Views.Animations and Android.Views.InputMethods.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.Views
{
	/// <summary>
	/// Input types are built from plain fields: MotionEvent keeps per-pointer arrays, and Offset
	/// copies them shifted into a child's coordinates. GestureDetector times long presses and tap
	/// confirmation with delayed posts on the main looper. ScaleGestureDetector recomputes focus
	/// and span on each event and keeps the previous span until the listener's OnScale returns
	/// true.
	/// </summary>
	public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3, PointerDown = 5, PointerUp = 6, Mask = 255 }

	public sealed class MotionEvent : Java.Lang.Object
	{
		readonly float[] m_X, m_Y;
		readonly int[] m_Ids;

		MotionEvent(long downTime, long eventTime, MotionEventActions action, int actionIndex, float[] x, float[] y, int[] ids)
		{
			DownTime = downTime; EventTime = eventTime; ActionMasked = action; ActionIndex = actionIndex;
			m_X = x; m_Y = y; m_Ids = ids;
		}

		/// <summary>A single-pointer event (pointer id 0).</summary>
		public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
		{
			return new MotionEvent(downTime, eventTime, action, 0, new[] { x }, new[] { y }, new[] { 0 });
		}

		/// <summary>A multi-pointer event; actionIndex names the pointer that went down or up.</summary>
		public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, int actionIndex, float[] x, float[] y)
		{
			var ids = new int[x.Length];
			for (int i = 0; i < ids.Length; i++) ids[i] = i;
			return new MotionEvent(downTime, eventTime, action, actionIndex, x, y, ids);
		}

		internal MotionEvent Offset(float dx, float dy)
		{
			var x = (float[])m_X.Clone();
			var y = (float[])m_Y.Clone();
			for (int i = 0; i < x.Length; i++) { x[i] += dx; y[i] += dy; }
			return new MotionEvent(DownTime, EventTime, ActionMasked, ActionIndex, x, y, m_Ids);
		}

		public long DownTime { get; private set; }
		public long EventTime { get; private set; }
		public MotionEventActions ActionMasked { get; private set; }
		public MotionEventActions Action { get { return ActionMasked | (MotionEventActions)(ActionIndex << 8); } }
		public int ActionIndex { get; private set; }
		public int PointerCount { get { return m_X.Length; } }
		/// <summary>
		/// Pressure is always 1 in this stub, whereas Android reports the pressure the device
		/// measured for the pointer.
		/// </summary>
		public float Pressure { get { return 1f; } }
		public float GetX() { return m_X[0]; }
		public float GetY() { return m_Y[0]; }
		public float GetX(int pointerIndex) { return m_X[pointerIndex]; }
		public float GetY(int pointerIndex) { return m_Y[pointerIndex]; }
		public int GetPointerId(int pointerIndex) { return m_Ids[pointerIndex]; }
		public float GetPressure(int pointerIndex) { return 1f; }
	}

	public enum KeyEventActions { Down = 0, Up = 1 }

	public enum Keycode
	{
		Unknown = 0, Back = 4,
		Num0 = 7, Num1 = 8, Num2 = 9, Num3 = 10, Num4 = 11, Num5 = 12, Num6 = 13, Num7 = 14, Num8 = 15, Num9 = 16,
		DpadUp = 19, DpadDown = 20, DpadLeft = 21, DpadRight = 22,
		A = 29, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Comma = 55, Period = 56, AltLeft = 57, ShiftLeft = 59, Tab = 61, Space = 62, Enter = 66, Del = 67,
		Minus = 69, Equals = 70, Slash = 76, Menu = 82, Escape = 111, ForwardDel = 112,
	}

	[Flags]
	public enum MetaKeyStates { None = 0, AltOn = 2, ShiftOn = 1 }

	public sealed class KeyEvent : Java.Lang.Object
	{
		public KeyEvent(KeyEventActions action, Keycode code) : this(action, code, MetaKeyStates.None) { }

		public KeyEvent(KeyEventActions action, Keycode code, MetaKeyStates meta)
		{
			Action = action; KeyCode = code; MetaState = meta; EventTime = SystemClock.UptimeMillis();
		}

		public KeyEventActions Action { get; private set; }
		public Keycode KeyCode { get; private set; }
		public MetaKeyStates MetaState { get; private set; }
		public long EventTime { get; private set; }
		public bool IsShiftPressed { get { return (MetaState & MetaKeyStates.ShiftOn) != 0; } }
		public bool IsAltPressed { get { return (MetaState & MetaKeyStates.AltOn) != 0; } }
	}

	/// <summary>Single-pointer gestures: down, tap confirmed after the double-tap timeout, double tap,
	/// long press after 500 ms without moving, and scrolls once the pointer moved past the touch slop.</summary>
	public class GestureDetector : Java.Lang.Object
	{
		/// <summary>
		/// TouchSlop is in raw pixels here, whereas Android scales its touch slop by screen
		/// density.
		/// </summary>
		const int TouchSlop = 8, LongPressTimeout = 500, DoubleTapTimeout = 300;

		/// <summary>
		/// Android's OnGestureListener also has OnShowPress and OnFling. This interface lacks both,
		/// so the detector never reports a press preview or a fling.
		/// </summary>
		public interface IOnGestureListener : IJavaObject
		{
			bool OnDown(MotionEvent e);
			bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);
			void OnLongPress(MotionEvent e);
			bool OnSingleTapUp(MotionEvent e);
		}

		public interface IOnDoubleTapListener : IJavaObject
		{
			bool OnSingleTapConfirmed(MotionEvent e);
			bool OnDoubleTap(MotionEvent e);
		}

		public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener, IOnDoubleTapListener
		{
			public virtual bool OnDown(MotionEvent e) { return false; }
			public virtual bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY) { return false; }
			public virtual void OnLongPress(MotionEvent e) { }
			public virtual bool OnSingleTapUp(MotionEvent e) { return false; }
			public virtual bool OnSingleTapConfirmed(MotionEvent e) { return false; }
			public virtual bool OnDoubleTap(MotionEvent e) { return false; }
		}

		readonly IOnGestureListener m_Listener;
		readonly Handler m_Handler = new Handler(Looper.MainLooper);
		MotionEvent m_Down, m_PreviousUp;
		float m_LastX, m_LastY;
		bool m_Scrolling, m_InLongPress, m_StillDown, m_TapPending;
		Action m_LongPress, m_TapConfirm;

		public GestureDetector(Context context, IOnGestureListener listener) { m_Listener = listener; }

		/// <summary>
		/// This defaults to false here, so no long press fires until it is set to true, unlike
		/// Android's GestureDetector, where long press is enabled by default.
		/// </summary>
		public bool IsLongpressEnabled { get; set; }

		IOnDoubleTapListener DoubleTap { get { return m_Listener as IOnDoubleTapListener; } }

		public bool OnTouchEvent(MotionEvent e)
		{
			switch (e.ActionMasked) {
			case MotionEventActions.Down:
				bool handled = false;
				if (m_TapPending && m_PreviousUp != null && e.EventTime - m_PreviousUp.EventTime <= DoubleTapTimeout && DoubleTap != null) {
					m_Handler.RemoveCallbacks(m_TapConfirm);
					m_TapPending = false;
					handled = DoubleTap.OnDoubleTap(e);
				}
				m_Down = e; m_LastX = e.GetX(); m_LastY = e.GetY();
				m_Scrolling = m_InLongPress = false; m_StillDown = true;
				if (IsLongpressEnabled) {
					var down = e;
					m_LongPress = () => { if (m_StillDown && !m_Scrolling) { m_InLongPress = true; m_Listener.OnLongPress(down); } };
					m_Handler.PostDelayed(m_LongPress, LongPressTimeout);
				}
				return m_Listener.OnDown(e) | handled;
			case MotionEventActions.Move:
				if (m_Down == null)
					return false;
				float dx = m_LastX - e.GetX(), dy = m_LastY - e.GetY();
				if (!m_Scrolling) {
					if (Math.Abs(e.GetX() - m_Down.GetX()) <= TouchSlop && Math.Abs(e.GetY() - m_Down.GetY()) <= TouchSlop)
						return false;
					m_Scrolling = true;
					m_Handler.RemoveCallbacks(m_LongPress);
				}
				m_LastX = e.GetX(); m_LastY = e.GetY();
				return m_Listener.OnScroll(m_Down, e, dx, dy);
			case MotionEventActions.Up:
				m_StillDown = false;
				m_Handler.RemoveCallbacks(m_LongPress);
				bool r = false;
				if (!m_Scrolling && !m_InLongPress && m_Down != null) {
					r = m_Listener.OnSingleTapUp(e);
					if (DoubleTap != null && !m_TapPending) {
						var down = m_Down;
						m_TapPending = true;
						m_TapConfirm = () => { m_TapPending = false; DoubleTap.OnSingleTapConfirmed(down); };
						m_Handler.PostDelayed(m_TapConfirm, DoubleTapTimeout);
					} else
						m_TapPending = false;
				}
				m_PreviousUp = e;
				return r;
			case MotionEventActions.Cancel:
				m_StillDown = false; m_TapPending = false;
				m_Handler.RemoveCallbacks(m_LongPress);
				m_Handler.RemoveCallbacks(m_TapConfirm);
				return false;
			}
			return false;
		}
	}

	/// <summary>Pinches from two or more pointers: focus is their centre, the factor the change of their spread.</summary>
	public class ScaleGestureDetector : Java.Lang.Object
	{
		public interface IOnScaleGestureListener : IJavaObject
		{
			bool OnScaleBegin(ScaleGestureDetector detector);
			bool OnScale(ScaleGestureDetector detector);
			void OnScaleEnd(ScaleGestureDetector detector);
		}

		public class SimpleOnScaleGestureListener : Java.Lang.Object, IOnScaleGestureListener
		{
			public virtual bool OnScaleBegin(ScaleGestureDetector detector) { return true; }
			public virtual bool OnScale(ScaleGestureDetector detector) { return false; }
			public virtual void OnScaleEnd(ScaleGestureDetector detector) { }
		}

		readonly IOnScaleGestureListener m_Listener;
		bool m_InProgress;
		float m_PrevSpan, m_Span;

		public ScaleGestureDetector(Context context, IOnScaleGestureListener listener) { m_Listener = listener; }

		public float FocusX { get; private set; }
		public float FocusY { get; private set; }
		public long EventTime { get; private set; }
		public float ScaleFactor { get { return m_PrevSpan > 0 ? m_Span / m_PrevSpan : 1f; } }
		public bool IsInProgress { get { return m_InProgress; } }

		public bool OnTouchEvent(MotionEvent e)
		{
			EventTime = e.EventTime;
			var a = e.ActionMasked;
			bool ending = a == MotionEventActions.Up || a == MotionEventActions.Cancel || a == MotionEventActions.PointerUp && e.PointerCount <= 2;
			if (e.PointerCount < 2 || ending) {
				if (m_InProgress) {
					m_Listener.OnScaleEnd(this);
					m_InProgress = false;
				}
				return true;
			}
			float sx = 0, sy = 0;
			for (int i = 0; i < e.PointerCount; i++) { sx += e.GetX(i); sy += e.GetY(i); }
			FocusX = sx / e.PointerCount; FocusY = sy / e.PointerCount;
			float span = 0;
			for (int i = 0; i < e.PointerCount; i++)
				span += (float)Math.Sqrt((e.GetX(i) - FocusX) * (e.GetX(i) - FocusX) + (e.GetY(i) - FocusY) * (e.GetY(i) - FocusY));
			span = span / e.PointerCount * 2;
			if (!m_InProgress) {
				m_PrevSpan = m_Span = span;
				m_InProgress = m_Listener.OnScaleBegin(this);
			} else {
				m_PrevSpan = m_Span;
				m_Span = span;
				if (m_Listener.OnScale(this))
					m_PrevSpan = m_Span;
			}
			return true;
		}
	}

	public interface ISurfaceHolder : IJavaObject
	{
		void SetFixedSize(int width, int height);
		void SetSizeFromLayout();
	}

	/// <summary>A view with its own drawing surface, sized by the layout unless fixed through its holder.</summary>
	public class SurfaceView : View
	{
		readonly Holder_ m_Holder;
		int m_FixedW, m_FixedH;

		public SurfaceView(Context context) : base(context) { m_Holder = new Holder_(this); }

		public ISurfaceHolder Holder { get { return m_Holder; } }

		internal int SurfaceWidth { get { return m_FixedW > 0 ? m_FixedW : Width; } }
		internal int SurfaceHeight { get { return m_FixedH > 0 ? m_FixedH : Height; } }

		/// <summary>The surface got a new size (layout or holder).</summary>
		internal virtual void OnSurfaceSize() { }

		protected override void OnSizeChanged(int w, int h, int oldw, int oldh) { OnSurfaceSize(); }

		sealed class Holder_ : Java.Lang.Object, ISurfaceHolder
		{
			readonly SurfaceView m_View;
			internal Holder_(SurfaceView view) { m_View = view; }
			public void SetFixedSize(int width, int height) { m_View.m_FixedW = width; m_View.m_FixedH = height; m_View.OnSurfaceSize(); }
			public void SetSizeFromLayout() { m_View.m_FixedW = m_View.m_FixedH = 0; m_View.OnSurfaceSize(); }
		}
	}
}

namespace Android.Views.Animations
{
	public abstract class Animation : Java.Lang.Object
	{
		public long Duration { get; set; }
		public event EventHandler<AnimationEndEventArgs> AnimationEnd;

		/// <summary>Runs for Duration on the main looper, then reports its end.</summary>
		internal void Start(View view)
		{
			view.Handler.PostDelayed(() => {
				var h = AnimationEnd;
				if (h != null)
					h(this, new AnimationEndEventArgs(this));
			}, Duration);
		}

		public class AnimationEndEventArgs : EventArgs
		{
			public AnimationEndEventArgs(Animation animation) { Animation = animation; }
			public Animation Animation { get; private set; }
		}
	}

	public class AlphaAnimation : Animation
	{
		public AlphaAnimation(float fromAlpha, float toAlpha) { FromAlpha = fromAlpha; ToAlpha = toAlpha; }
		public float FromAlpha { get; private set; }
		public float ToAlpha { get; private set; }
	}
}

namespace Android.Views.InputMethods
{
	[Flags]
	public enum ImeAction { None = 1, Go = 2, Search = 3, Send = 4, Next = 5, Done = 6, ImeFlagNoFullscreen = 0x2000000, ImeFlagNoExtractUi = 0x10000000 }

	[Flags]
	public enum ShowFlags { Implicit = 1, Forced = 2 }

	[Flags]
	public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1 }

	/// <summary>The soft keyboard: the host's "text" input goes to the focused text view while it is shown.</summary>
	public class InputMethodManager : Java.Lang.Object
	{
		public bool IsActive { get; private set; }

		public bool ShowSoftInput(View view, ShowFlags flags)
		{
			IsActive = true;
			Console.WriteLine("I/InputMethodManager: soft keyboard shown");
			return true;
		}

		public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags)
		{
			IsActive = false;
			Console.WriteLine("I/InputMethodManager: soft keyboard hidden");
			return true;
		}
	}
}
