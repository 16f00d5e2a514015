/*
 * Wraps a Java object that implements com/beldarex/TJOffersListener so managed code can call its
 * two callbacks, and turns Java calls to those callbacks into managed ones. The constructor checks
 * the handle's type and then holds a global reference to the object's class. The instance methods
 * use that class to look up and cache method IDs before calling through JNI. The static n_ methods
 * take calls coming in from Java, find the managed object for the handle, and forward the call to
 * it.
 */
using System;

using Android.Runtime;

namespace Com.Beldarex
{
	[global::Android.Runtime.RegisterAttribute ("com/beldarex/TJOffersListener", DoNotGenerateAcw=true)]
	internal class ITJOffersListenerInvoker : global::Java.Lang.Object, global::Com.Beldarex.ITJOffersListener {
		/// <summary>
		/// Looked up once per type and used only to check whether incoming handles are instances of
		/// the interface.
		/// </summary>
		static IntPtr java_class_ref = JNIEnv.FindClass ("com/beldarex/TJOffersListener");

		/// <summary>
		/// A global reference, because a local reference would stop being valid once the
		/// constructor returns; Dispose releases it.
		/// </summary>
		global::System.IntPtr class_ref;

		public static new global::Com.Beldarex.ITJOffersListener GetObject (global::System.IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<global::Com.Beldarex.ITJOffersListener> (handle, transfer);
		}

		/// <summary>
		/// Runs inside the base constructor call, so a handle of the wrong type throws before any
		/// wrapper is built.
		/// </summary>
		static IntPtr Validate (IntPtr handle)
		{
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
						JNIEnv.GetClassNameFromInstance (handle), "com.beldarex.TJOffersListener"));
			return handle;
		}

		protected override void Dispose (bool disposing)
		{
			if (this.class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (this.class_ref);
			// Zeroing the field means a second Dispose does not delete the same global reference
			// twice.
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		public ITJOffersListenerInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
			this.class_ref = JNIEnv.NewGlobalRef (local_ref);
			// The local reference is no longer needed once the global one exists.
			JNIEnv.DeleteLocalRef (local_ref);
		}

		protected override IntPtr ThresholdClass {
			get { return this.class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (ITJOffersListenerInvoker); }
		}

		static Delegate cb_onOffersResponse;
#pragma warning disable 0169
		static Delegate GetOnOffersResponseHandler ()
		{
			// The delegate is made on first request and reused after that.
			if (cb_onOffersResponse == null)
				cb_onOffersResponse = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_OnOffersResponse);
			return cb_onOffersResponse;
		}

		static void n_OnOffersResponse (IntPtr jnienv, IntPtr native__this)
		{
			// DoNotTransfer leaves ownership of the incoming handle with the caller.
			global::Com.Beldarex.ITJOffersListener __this = global::Java.Lang.Object.GetObject<global::Com.Beldarex.ITJOffersListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.OnOffersResponse ();
		}
#pragma warning restore 0169

		IntPtr id_onOffersResponse;
		public void OnOffersResponse ()
		{
			// The method ID is resolved against the object's class on the first call and cached
			// for this instance.
			if (id_onOffersResponse == IntPtr.Zero)
				id_onOffersResponse = JNIEnv.GetMethodID (class_ref, "onOffersResponse", "()V");
			JNIEnv.CallVoidMethod (((Java.Lang.Object) this).Handle, id_onOffersResponse);
		}

		static Delegate cb_onOffersResponseFailure_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetOnOffersResponseFailure_Ljava_lang_String_Handler ()
		{
			if (cb_onOffersResponseFailure_Ljava_lang_String_ == null)
				cb_onOffersResponseFailure_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_OnOffersResponseFailure_Ljava_lang_String_);
			return cb_onOffersResponseFailure_Ljava_lang_String_;
		}

		static void n_OnOffersResponseFailure_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Beldarex.ITJOffersListener __this = global::Java.Lang.Object.GetObject<global::Com.Beldarex.ITJOffersListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.OnOffersResponseFailure (p0);
		}
#pragma warning restore 0169

		IntPtr id_onOffersResponseFailure_Ljava_lang_String_;
		public unsafe void OnOffersResponseFailure (string p0)
		{
			if (id_onOffersResponseFailure_Ljava_lang_String_ == IntPtr.Zero)
				id_onOffersResponseFailure_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "onOffersResponseFailure", "(Ljava/lang/String;)V");
			// The managed string becomes a Java local reference, which is passed as the single
			// JValue argument and deleted after the call.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (native_p0);
			JNIEnv.CallVoidMethod (((Java.Lang.Object) this).Handle, id_onOffersResponseFailure_Ljava_lang_String_, __args);
			JNIEnv.DeleteLocalRef (native_p0);
		}
	}
}
