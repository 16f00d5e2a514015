/*
 * Wraps a .NET event handler in an object that receives earned-currency callbacks. The constructor
 * creates the Java peer object and keeps the sender. Each OnEarnedCurrency call packs its string
 * and integer into event arguments and passes them to Handler.
 */
using System;
using Android.Runtime;

namespace Com.Beldarex
{
	[global::Android.Runtime.RegisterAttribute ("mono/com/beldarex/TJEarnedCurrencyListenerImplementor")]
	internal sealed class ITJEarnedCurrencyListenerImplementor : global::Java.Lang.Object, global::Com.Beldarex.ITJEarnedCurrencyListener {
		object sender;

		public ITJEarnedCurrencyListenerImplementor (object sender)
			: base (
				global::Android.Runtime.JNIEnv.StartCreateInstance ("mono/com/beldarex/TJEarnedCurrencyListenerImplementor", "()V"),
				global::Android.Runtime.JniHandleOwnership.TransferLocalRef)
		{
			global::Android.Runtime.JNIEnv.FinishCreateInstance (Handle, "()V");
			this.sender = sender;
		}

		public EventHandler<TJEarnedCurrencyEventArgs> Handler;

		public void OnEarnedCurrency (string p0, int p1)
		{
			// Copying to a local first means a handler detached after the null check cannot make
			// the call fail.
			var __h = Handler;
			if (__h != null)
				__h (sender, new TJEarnedCurrencyEventArgs (p0, p1));
		}

		/// <summary>
		/// True when no handler is attached.
		/// </summary>
		internal static bool __IsEmpty (ITJEarnedCurrencyListenerImplementor value)
		{
			return value.Handler == null;
		}
	}
}
