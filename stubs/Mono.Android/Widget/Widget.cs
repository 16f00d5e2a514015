// Stand-in for Android.Widget: FrameLayout/RelativeLayout with their layout params, TextView/
// EditText/Button (text, filters, editor action; sized from text length and size), ImageView,
// ProgressBar, VideoView (no video decoder here: playback completes at once), Toast (printed).
using System;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context) { }

		public new class LayoutParams : ViewGroup.MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			public LayoutParams(int width, int height, GravityFlags gravity) : base(width, height) { Gravity = gravity; }
			public GravityFlags Gravity { get; set; }
		}
	}

	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout(Context context) : base(context) { }

		public new class LayoutParams : ViewGroup.MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			public bool AlignWithParent { get; set; }
		}
	}

	public class TextView : View
	{
		string m_Text = "";
		IInputFilter[] m_Filters = new IInputFilter[0];
		float m_TextSize = 16f;

		public TextView(Context context) : base(context) { }

		public string Text { get { return m_Text; } }
		public float TextSize { get { return m_TextSize; } }
		public GravityFlags Gravity { get; set; }
		public ImeAction ImeOptions { get; set; }
		public InputTypes InputType { get; set; }
		internal string ImeActionLabel { get; private set; }
		internal bool SingleLine { get; private set; }

		public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;
		public event EventHandler<EditorActionEventArgs> EditorAction;

		public int Length() { return m_Text.Length; }
		public void SetFilters(IInputFilter[] filters) { m_Filters = filters ?? new IInputFilter[0]; }
		public void SetImeActionLabel(string label, ImeAction actionId) { ImeActionLabel = label; }
		public void SetIncludeFontPadding(bool includepad) { }
		public void SetSingleLine(bool singleLine) { SingleLine = singleLine; }
		/// <summary>
		/// The colour is ignored in this stub, unlike Android, which draws the text in it.
		/// </summary>
		public void SetTextColor(Color color) { }
		/// <summary>
		/// The unit argument is ignored and the size is stored as given, unlike Android, which
		/// converts it from the unit (such as sp) to pixels.
		/// </summary>
		public void SetTextSize(ComplexUnitType unit, float size) { m_TextSize = size; RequestLayout(); }

		public void SetText(string text, BufferType type)
		{
			m_Text = text ?? "";
			RaiseAfterTextChanged();
		}

		void RaiseAfterTextChanged()
		{
			var h = AfterTextChanged;
			if (h != null)
				h(this, new AfterTextChangedEventArgs(m_Text));
			RequestLayout();
		}

		/// <summary>Typed text (host input): passed through the filters and appended.</summary>
		public void Type(string text)
		{
			foreach (var f in m_Filters) {
				var r = f.Filter(text, m_Text, m_Text.Length, m_Text.Length);
				if (r != null) text = r;
			}
			if (text.Length == 0)
				return;
			m_Text += text;
			RaiseAfterTextChanged();
		}

		/// <summary>Enter runs the editor action of a single-line field; Del removes the last character.</summary>
		internal virtual bool OnEditorKey(KeyEvent e)
		{
			if (e.KeyCode == Keycode.Enter && EditorAction != null) {
				var a = (ImeAction)((int)ImeOptions & 0xff);
				EditorAction(this, new EditorActionEventArgs(a == 0 ? ImeAction.Done : a, e));
				return true;
			}
			if (e.KeyCode == Keycode.Del && this is EditText) {
				if (m_Text.Length > 0) {
					m_Text = m_Text.Substring(0, m_Text.Length - 1);
					RaiseAfterTextChanged();
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// The width is estimated rather than measured from a font: 10 characters at size 16 give
		/// ceil(10 × 16 × 0.6) = 96 plus padding, and empty text counts as one character.
		/// </summary>
		internal override int ContentWidth { get { return PaddingLeft + PaddingRight + (int)Math.Ceiling(Math.Max(1, m_Text.Length) * m_TextSize * 0.6f); } }
		internal override int ContentHeight { get { return PaddingTop + PaddingBottom + (int)Math.Ceiling(m_TextSize * 1.2f); } }

		public enum BufferType { Normal = 0, Spannable = 1, Editable = 2 }

		public class EditorActionEventArgs : EventArgs
		{
			public EditorActionEventArgs(ImeAction actionId, KeyEvent e) { ActionId = actionId; Event = e; }
			public ImeAction ActionId { get; private set; }
			public KeyEvent Event { get; private set; }
			public bool Handled { get; set; }
		}
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context) { Focusable = true; FocusableInTouchMode = true; Clickable = true; }
		public int SelectionEnd { get; private set; }
		public void SetSelection(int index) { SelectionEnd = index; }
	}

	public class Button : TextView
	{
		public Button(Context context) : base(context) { Clickable = true; Focusable = true; SetPadding(16, 8, 16, 8); }
	}

	public class ImageView : View
	{
		Bitmap m_Bitmap;
		public ImageView(Context context) : base(context) { }

		public void SetImageBitmap(Bitmap bm) { m_Bitmap = bm; RequestLayout(); }
		public void SetScaleType(ScaleType scaleType) { Scale = scaleType; }
		internal ScaleType Scale { get; private set; }

		internal override int ContentWidth { get { return m_Bitmap == null ? 0 : m_Bitmap.Width; } }
		internal override int ContentHeight { get { return m_Bitmap == null ? 0 : m_Bitmap.Height; } }

		public sealed class ScaleType : Java.Lang.Object
		{
			ScaleType(string name) { Name = name; }
			public string Name { get; private set; }
			public static ScaleType FitXy { get; } = new ScaleType("FIT_XY");
			public static ScaleType FitCenter { get; } = new ScaleType("FIT_CENTER");
		}
	}

	public class ProgressBar : View
	{
		int m_Progress;
		public ProgressBar(Context context) : base(context) { Max = 100; }
		/// <summary>
		/// The attrs and defStyleAttr arguments are ignored here.
		/// </summary>
		public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context) { Max = 100; }
		public int Max { get; set; }
		public int Progress { get { return m_Progress; } set { m_Progress = Math.Max(0, Math.Min(Max, value)); } }
	}

	public class VideoView : SurfaceView
	{
		Android.Net.Uri m_Uri;

		public VideoView(Context context) : base(context) { }

		public event EventHandler Completion;

		public void SetVideoURI(Android.Net.Uri uri) { m_Uri = uri; }

		/// <summary>No video decoder in this stand-in: the clip is reported and completes right away.</summary>
		public void Start()
		{
			Console.WriteLine("I/VideoView: play {0}", m_Uri);
			Handler.Post(() => {
				var h = Completion;
				if (h != null)
					h(this, EventArgs.Empty);
			});
		}
	}

	public enum ToastLength { Short = 0, Long = 1 }

	public class Toast : Java.Lang.Object
	{
		readonly string m_Text;
		Toast(string text) { m_Text = text; }
		/// <summary>
		/// The context and duration are ignored, and Show only prints the text to the console,
		/// unlike Android, which shows it on screen.
		/// </summary>
		public static Toast MakeText(Context context, string text, ToastLength duration) { return new Toast(text); }
		public void Show() { Console.WriteLine("I/Toast: {0}", m_Text); }
	}
}
