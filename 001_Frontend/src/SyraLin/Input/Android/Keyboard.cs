/*
 * Turns Android key events from the GL view into engine keyboard events, and forwards text-input
 * dialog calls to KeyboardUI. The constructor sets up KeyboardUI and makes the view focusable;
 * Attach subscribes to the view's key-down and key-up events, and Detach removes those
 * subscriptions. Each key is mapped to a Keys value, its modifier bits are OR'd in, and the result
 * is queued with InputManager. Dialog and scale calls all go to the static KeyboardUI, so every
 * instance shares one dialog.
 */
using Android.Views;
using SyraLin.Display.OpenGLES2.Android;
using Android.Content;
using Android.Views.InputMethods;
using Android.Widget;
using SyraLin.Display;
using SyraLin.Display.OpenGLES2;
using Android.OS;
using Magma.NUI;

namespace SyraLin.Input.Android
{
    public class Keyboard : ISource, ISoftKeyboard, IInputDialog
    {
        private SyraLin.Display.OpenGLES2.Android.GLView m_View;
        private Context m_Context;
        private InputMethodManager m_Imm;

        public Keyboard(object root, Context context, ViewGroup uicontainer, float scaleX, float scaleY)
        {
            KeyboardUI.Init(uicontainer, context, scaleX, scaleY);

            // root must be the Android GLView; any other object makes this cast throw
            // InvalidCastException.
            m_View = (SyraLin.Display.OpenGLES2.Android.GLView) root;
            m_Context = context;
            m_Imm = (InputMethodManager) m_Context.GetSystemService ("input_method");
            // Android delivers key events to the focused view, so without these settings the key
            // handlers would not fire.
            m_View.Focusable = true;
            m_View.FocusableInTouchMode = true;
        }

		public void SetScale(float scaleX, float scaleY)
		{
			KeyboardUI.SetScale(scaleX, scaleY);
		}

        /// <summary>
        /// Each Attach adds one more subscription, so calls must pair with Detach, or each key is
        /// queued once per extra Attach.
        /// </summary>
        public void Attach()
        {
            m_View.OnKeyDownEvent += OnKeyDown;
            m_View.OnKeyUpEvent += OnKeyUp;
        }
        public void Detach()
        {
            m_View.OnKeyDownEvent -= OnKeyDown;
            m_View.OnKeyUpEvent -= OnKeyUp;
        }

        /// <summary>
        /// There is nothing to poll here; events are pushed from the view's handlers.
        /// </summary>
        public void Update()
        {
        }

        private void OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            int intkey = (int)TranslateKey(e.KeyCode);
            intkey |= GetKeys(e);

            // Action 0 marks a press and 1 marks a release (see OnKeyUp); the timestamp is
            // milliseconds of system uptime.
            SyraLin.Input.InputManager.AddEvent(new SyraLin.Input.Event (SyraLin.Input.InputType.Keyboard, 
                0, 0.0f, 0.0f, 0.0f, intkey, SystemClock.UptimeMillis()));
        }
        private void OnKeyUp(Keycode keyCode, KeyEvent e)
        {
            int intkey = (int)TranslateKey(e.KeyCode);
            intkey |= GetKeys(e);

            SyraLin.Input.InputManager.AddEvent(new SyraLin.Input.Event (SyraLin.Input.InputType.Keyboard, 
                1, 0.0f, 0.0f, 0.0f, intkey, SystemClock.UptimeMillis()));
        }

        /// <summary>
        /// Modifier flags sit above the key value: Shift sets 65536 (bit 16) and Alt sets 262144
        /// (bit 18), so Shift+A yields Keys.A | 65536.
        /// </summary>
        private int GetKeys(KeyEvent e)
        {
            int intkeys = 0;

            if (e.IsShiftPressed)
            {
                intkeys |= 65536;
            }
            if (e.IsAltPressed)
            {
                intkeys |= 262144;
            }

            return intkeys;
        }

        private Keys TranslateKey(Keycode code)
        {
            switch (code)
            {
			case Keycode.A:
				return Keys.A;
			case Keycode.B:
				return Keys.B;
			case Keycode.C:
				return Keys.C;
			case Keycode.D:
				return Keys.D;
			case Keycode.E:
				return Keys.E;
			case Keycode.F:
				return Keys.F;
			case Keycode.G:
				return Keys.G;
			case Keycode.H:
				return Keys.H;
			case Keycode.I:
				return Keys.I;
			case Keycode.J:
				return Keys.J;
			case Keycode.K:
				return Keys.K;
			case Keycode.L:
				return Keys.L;
			case Keycode.M:
				return Keys.M;
			case Keycode.N:
				return Keys.N;
			case Keycode.O:
				return Keys.O;
			case Keycode.P:
				return Keys.P;
			case Keycode.Q:
				return Keys.Q;
			case Keycode.R:
				return Keys.R;
			case Keycode.S:
				return Keys.S;
			case Keycode.T:
				return Keys.T;
			case Keycode.U:
				return Keys.U;
			case Keycode.V:
				return Keys.V;
			case Keycode.W:
				return Keys.W;
			case Keycode.X:
				return Keys.X;
			case Keycode.Y:
				return Keys.Y;
			case Keycode.Z:
				return Keys.Z;
			case Keycode.Space:
				return Keys.Space;
			case Keycode.Enter:
				return Keys.Enter;
			case Keycode.Num0:
				return Keys.D0;
			case Keycode.Num1:
				return Keys.D1;
			case Keycode.Num2:
				return Keys.D2;
			case Keycode.Num3:
				return Keys.D3;
			case Keycode.Num4:
				return Keys.D4;
			case Keycode.Num5:
				return Keys.D5;
			case Keycode.Num6:
				return Keys.D6;
			case Keycode.Num7:
				return Keys.D7;
			case Keycode.Num8:
				return Keys.D8;
			case Keycode.Num9:
				return Keys.D9;
            }

            // Keys without a case are cast unchanged, so their Keys value is the raw Android
            // keycode number.
            return (Keys)code;
        }
		
		void IInputDialog.Show (string title, string message, string currentValue, bool singleLine, int maxTextLength, KeyboardType keyboardType, KeyboardActionButtonType buttonType, string buttonText, UiLocationHint uiLocationHint, IInputResult result)
		{
            KeyboardUI.Show(title, message, currentValue, singleLine, maxTextLength, keyboardType, buttonType, buttonText, uiLocationHint, result);
		}

		void IInputDialog.Cancel ()
		{
            KeyboardUI.Cancel();
		}

		void IInputDialog.MoveInputDialog(UiLocationHint uiLocationHint)
		{
			KeyboardUI.MoveInputDialog(uiLocationHint);
		}

		bool IInputDialog.IsOpen
		{
			get
			{
				return KeyboardUI.IsOpen;
			}
		}
	}
}
