/*
 * Internal callback receiving an Android key code and its key event.
 */
using Android.Views;

namespace SyraLin.Display.OpenGLES2.Android
{
    internal delegate void KeyEventHandler(Keycode keyCode, KeyEvent e);
}
