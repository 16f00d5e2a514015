/*
 * Internal callback that receives a single Android MotionEvent.
 */
using Android.Views;

namespace SyraLin.Display.OpenGLES2.Android
{
    internal delegate void MotionEventHandler(MotionEvent e);
}
