/*
 * Turns the three callbacks of ITJVideoListener into .NET-style event calls.
 * ITJVideoListenerImplementor is a Java-backed object whose callback methods each invoke an
 * optional handler field with the stored sender. VideoErrorEventArgs carries the integer error
 * argument to handlers.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Beldarex {
	[global::Android.Runtime.Register ("mono/com/beldarex/TJVideoListenerImplementor")]
	sealed class ITJVideoListenerImplementor : global::Java.Lang.Object, ITJVideoListener {
		object sender;

		public ITJVideoListenerImplementor (object sender) :
			base (JNIEnv.StartCreateInstance ("mono/com/beldarex/TJVideoListenerImplementor", "()V"), JniHandleOwnership.TransferLocalRef)
		{
			// Second half of the two-step Java construction: the base constructor starts the
			// instance and this finishes it on the now-valid handle, before the sender is stored.
			JNIEnv.FinishCreateInstance (((global::Java.Lang.Object) this).Handle, "()V");
			this.sender = sender;
		}

		public EventHandler OnVideoCompleteHandler;

		public void OnVideoComplete ()
		{
			// Reading the field into a local before the null check means that if the handler is
			// cleared in between, the call still uses a non-null delegate.
			var h = OnVideoCompleteHandler;
			if (h != null)
				h (sender, new EventArgs ());
		}

		public EventHandler<VideoErrorEventArgs> OnVideoErrorHandler;

		public void OnVideoError (int _p0)
		{
			var h = OnVideoErrorHandler;
			if (h != null)
				h (sender, new VideoErrorEventArgs (_p0));
		}

		public EventHandler OnVideoStartHandler;

		public void OnVideoStart ()
		{
			var h = OnVideoStartHandler;
			if (h != null)
				h (sender, new EventArgs ());
		}

		/// <summary>
		/// True only when none of the three handler fields has a subscriber.
		/// </summary>
		internal static bool __IsEmpty (ITJVideoListenerImplementor value)
		{
			return value.OnVideoCompleteHandler == null && value.OnVideoErrorHandler == null && value.OnVideoStartHandler == null;
		}
	}

	public class VideoErrorEventArgs : EventArgs {
		public VideoErrorEventArgs (int p0)
		{
			this.p0 = p0;
		}

		int p0;

		public int P0 {
			get { return p0; }
		}
	}
}
