/*
 * Wraps Java objects that implement four listener interfaces so managed code can call their
 * methods through JNI, and lets Java callbacks reach managed implementations. Each invoker class
 * checks a raw handle against the interface's Java class, then keeps a global reference to the
 * object's own runtime class. Method IDs are looked up on that class on first use and cached per
 * instance. Outgoing calls pack their arguments into a stack-allocated JValue array; string
 * arguments become temporary Java strings that are deleted after the call. Incoming calls go
 * through static n_ methods, which the Get…Handler methods wrap in delegates once and then cache;
 * each n_ method resolves the managed peer and forwards the call.
 */
using System;
using Android.Runtime;

namespace Com.Beldarex {
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.beldarex']/interface[@name='TJPlacementListener']"
	[Register ("com/beldarex/TJPlacementListener", DoNotGenerateAcw=true)]
	internal class ITJPlacementListenerInvoker : global::Java.Lang.Object, global::Com.Beldarex.ITJPlacementListener {

		/// <summary>
		/// Resolved once, when the type is first used, and shared by all instances; Validate tests
		/// every handle against this interface class.
		/// </summary>
		static IntPtr java_class_ref = JNIEnv.FindClass ("com/beldarex/TJPlacementListener");

		/// <summary>
		/// Global reference to the wrapped object's concrete runtime class, not the interface.
		/// Method IDs are resolved against it, and Dispose deletes it.
		/// </summary>
		IntPtr class_ref;

		/// <summary>
		/// Maps a raw handle to its managed peer; transfer states whether the caller's JNI
		/// reference is taken over or left with the caller.
		/// </summary>
		public static global::Com.Beldarex.ITJPlacementListener GetObject (IntPtr handle, JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<global::Com.Beldarex.ITJPlacementListener> (handle, transfer);
		}

		/// <summary>
		/// Runs inside the base-constructor argument, so it executes before the peer takes
		/// ownership of the handle. A handle whose object does not implement the interface throws
		/// InvalidCastException naming the actual class and the interface, and no wrapper is built.
		/// </summary>
		static IntPtr Validate (IntPtr handle)
		{
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
						JNIEnv.GetClassNameFromInstance (handle), "com.beldarex.TJPlacementListener"));
			return handle;
		}

		/// <summary>
		/// Zeroing class_ref after the delete makes a second Dispose skip the delete instead of
		/// freeing the same global reference twice; the base class then handles the object handle
		/// itself.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (this.class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		/// <summary>
		/// GetObjectClass returns a local reference, which stops being valid when the current
		/// native frame returns. The class is therefore promoted to a global reference for the
		/// wrapper's lifetime, and the local one is deleted at once.
		/// </summary>
		public ITJPlacementListenerInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
			this.class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}

		/// <summary>
		/// Gives the base Java.Lang.Object the wrapped object's runtime class and this invoker type
		/// as the class and type used for its own JNI work.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return this.class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (ITJPlacementListenerInvoker); }
		}

		/// <summary>
		/// Static so a single delegate serves every instance; holding it in a field keeps it
		/// reachable after it has been handed out.
		/// </summary>
		static Delegate cb_onContentDismiss_Lcom_beldarex_TJPlacement_;
#pragma warning disable 0169
		/// <summary>
		/// Creates the wrapping delegate for n_OnContentDismiss on the first request only; later
		/// requests return the cached delegate.
		/// </summary>
		static Delegate GetOnContentDismiss_Lcom_beldarex_TJPlacement_Handler ()
		{
			if (cb_onContentDismiss_Lcom_beldarex_TJPlacement_ == null)
				cb_onContentDismiss_Lcom_beldarex_TJPlacement_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_OnContentDismiss_Lcom_beldarex_TJPlacement_);
			return cb_onContentDismiss_Lcom_beldarex_TJPlacement_;
		}

		/// <summary>
		/// Entry point for calls arriving from Java. The this-handle and the placement handle are
		/// turned into managed objects with DoNotTransfer, so the JNI references stay owned by the
		/// caller. The call is then dispatched through the interface to whichever managed type
		/// implements it.
		/// </summary>
		static void n_OnContentDismiss_Lcom_beldarex_TJPlacement_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Beldarex.ITJPlacementListener __this = global::Java.Lang.Object.GetObject<global::Com.Beldarex.ITJPlacementListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Beldarex.TJPlacement p0 = global::Java.Lang.Object.GetObject<global::Com.Beldarex.TJPlacement> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.OnContentDismiss (p0);
		}
#pragma warning restore 0169

		/// <summary>
		/// Zero until the first call; it is per instance because it is resolved against this
		/// instance's class_ref.
		/// </summary>
		IntPtr id_onContentDismiss_Lcom_beldarex_TJPlacement_;
		/// <summary>
		/// Calls the Java method on the wrapped object. On first use it looks the method up by name
		/// and JNI signature, one TJPlacement argument and a void return, then passes p0 as the
		/// only JValue.
		/// </summary>
		public unsafe void OnContentDismiss (global::Com.Beldarex.TJPlacement p0)
		{
			if (id_onContentDismiss_Lcom_beldarex_TJPlacement_ == IntPtr.Zero)
				id_onContentDismiss_Lcom_beldarex_TJPlacement_ = JNIEnv.GetMethodID (class_ref, "onContentDismiss", "(Lcom/beldarex/TJPlacement;)V");
			// The buffer length must equal the parameter count in the signature; here that is one
			// slot for the placement.
			JValue *__args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_onContentDismiss_Lcom_beldarex_TJPlacement_, __args);
		}

		static Delegate cb_onContentReady_Lcom_beldarex_TJPlacement_;
#pragma warning disable 0169
		/// <summary>
		/// Same lazy, cached delegate as for onContentDismiss, here wrapping n_OnContentReady.
		/// </summary>
		static Delegate GetOnContentReady_Lcom_beldarex_TJPlacement_Handler ()
		{
			if (cb_onContentReady_Lcom_beldarex_TJPlacement_ == null)
				cb_onContentReady_Lcom_beldarex_TJPlacement_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_OnContentReady_Lcom_beldarex_TJPlacement_);
			return cb_onContentReady_Lcom_beldarex_TJPlacement_;
		}

		/// <summary>
		/// Resolves the managed listener and placement without taking ownership of the caller's
		/// references, then forwards to OnContentReady.
		/// </summary>
		static void n_OnContentReady_Lcom_beldarex_TJPlacement_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Beldarex.ITJPlacementListener __this = global::Java.Lang.Object.GetObject<global::Com.Beldarex.ITJPlacementListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Beldarex.TJPlacement p0 = global::Java.Lang.Object.GetObject<global::Com.Beldarex.TJPlacement> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.OnContentReady (p0);
		}
#pragma warning restore 0169

		IntPtr id_onContentReady_Lcom_beldarex_TJPlacement_;
		/// <summary>
		/// Same lookup-then-call pattern as OnContentDismiss, using the onContentReady method ID
		/// cached in the field above.
		/// </summary>
		public unsafe void OnContentReady (global::Com.Beldarex.TJPlacement p0)
		{
			if (id_onContentReady_Lcom_beldarex_TJPlacement_ == IntPtr.Zero)
				id_onContentReady_Lcom_beldarex_TJPlacement_ = JNIEnv.GetMethodID (class_ref, "onContentReady", "(Lcom/beldarex/TJPlacement;)V");
			JValue *__args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_onContentReady_Lcom_beldarex_TJPlacement_, __args);
		}

		static Delegate cb_onContentShow_Lcom_beldarex_TJPlacement_;
#pragma warning disable 0169
		/// <summary>
		/// Wraps n_OnContentShow once; the delegate type has three IntPtr parameters: environment,
		/// this, placement.
		/// </summary>
		static Delegate GetOnContentShow_Lcom_beldarex_TJPlacement_Handler ()
		{
			if (cb_onContentShow_Lcom_beldarex_TJPlacement_ == null)
				cb_onContentShow_Lcom_beldarex_TJPlacement_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_OnContentShow_Lcom_beldarex_TJPlacement_);
			return cb_onContentShow_Lcom_beldarex_TJPlacement_;
		}

		/// <summary>
		/// Incoming onContentShow: both handles are borrowed with DoNotTransfer, and the placement
		/// is passed through unchanged.
		/// </summary>
		static void n_OnContentShow_Lcom_beldarex_TJPlacement_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Beldarex.ITJPlacementListener __this = global::Java.Lang.Object.GetObject<global::Com.Beldarex.ITJPlacementListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Beldarex.TJPlacement p0 = global::Java.Lang.Object.GetObject<global::Com.Beldarex.TJPlacement> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.OnContentShow (p0);
		}
#pragma warning restore 0169

		IntPtr id_onContentShow_Lcom_beldarex_TJPlacement_;
		/// <summary>
		/// Looks up onContentShow with the one-placement signature on first use, then calls it with
		/// a single JValue.
		/// </summary>
		public unsafe void OnContentShow (global::Com.Beldarex.TJPlacement p0)
		{
			if (id_onContentShow_Lcom_beldarex_TJPlacement_ == IntPtr.Zero)
				id_onContentShow_Lcom_beldarex_TJPlacement_ = JNIEnv.GetMethodID (class_ref, "onContentShow", "(Lcom/beldarex/TJPlacement;)V");
			JValue *__args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_onContentShow_Lcom_beldarex_TJPlacement_, __args);
		}

		static Delegate cb_onPurchaseRequest_Lcom_beldarex_TJPlacement_Lcom_beldarex_TJActionRequest_Ljava_lang_String_;
#pragma warning disable 0169
		/// <summary>
		/// The delegate type has five IntPtr parameters: environment, this, and one handle for each
		/// of the three object arguments, the string included.
		/// </summary>
		static Delegate GetOnPurchaseRequest_Lcom_beldarex_TJPlacement_Lcom_beldarex_TJActionRequest_Ljava_lang_String_Handler ()
		{
			if (cb_onPurchaseRequest_Lcom_beldarex_TJPlacement_Lcom_beldarex_TJActionRequest_Ljava_lang_String_ == null)
				cb_onPurchaseRequest_Lcom_beldarex_TJPlacement_Lcom_beldarex_TJActionRequest_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr>) n_OnPurchaseRequest_Lcom_beldarex_TJPlacement_Lcom_beldarex_TJActionRequest_Ljava_lang_String_);
			return cb_onPurchaseRequest_Lcom_beldarex_TJPlacement_Lcom_beldarex_TJActionRequest_Ljava_lang_String_;
		}

		/// <summary>
		/// The string argument arrives as a Java string handle and is copied into a managed string
		/// with GetString under DoNotTransfer, so the caller keeps its local reference. The two
		/// object handles are resolved as peers in the same way.
		/// </summary>
		static void n_OnPurchaseRequest_Lcom_beldarex_TJPlacement_Lcom_beldarex_TJActionRequest_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1, IntPtr native_p2)
		{
			global::Com.Beldarex.ITJPlacementListener __this = global::Java.Lang.Object.GetObject<global::Com.Beldarex.ITJPlacementListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Beldarex.TJPlacement p0 = global::Java.Lang.Object.GetObject<global::Com.Beldarex.TJPlacement> (native_p0, JniHandleOwnership.DoNotTransfer);
			global::Com.Beldarex.ITJActionRequest p1 = global::Java.Lang.Object.GetObject<global::Com.Beldarex.ITJActionRequest> (native_p1, JniHandleOwnership.DoNotTransfer);
			string p2 = JNIEnv.GetString (native_p2, JniHandleOwnership.DoNotTransfer);
			__this.OnPurchaseRequest (p0, p1, p2);
		}
#pragma warning restore 0169

		IntPtr id_onPurchaseRequest_Lcom_beldarex_TJPlacement_Lcom_beldarex_TJActionRequest_Ljava_lang_String_;
		/// <summary>
		/// The string is the only argument that needs a temporary Java object. NewString makes a
		/// local reference for it, which is passed as the third JValue in the signature's order
		/// (placement, request, string).
		/// </summary>
		public unsafe void OnPurchaseRequest (global::Com.Beldarex.TJPlacement p0, global::Com.Beldarex.ITJActionRequest p1, string p2)
		{
			if (id_onPurchaseRequest_Lcom_beldarex_TJPlacement_Lcom_beldarex_TJActionRequest_Ljava_lang_String_ == IntPtr.Zero)
				id_onPurchaseRequest_Lcom_beldarex_TJPlacement_Lcom_beldarex_TJActionRequest_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "onPurchaseRequest", "(Lcom/beldarex/TJPlacement;Lcom/beldarex/TJActionRequest;Ljava/lang/String;)V");
			IntPtr native_p2 = JNIEnv.NewString (p2);
			JValue *__args = stackalloc JValue [3];
			__args [0] = new JValue (p0);
			__args [1] = new JValue (p1);
			__args [2] = new JValue (native_p2);
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_onPurchaseRequest_Lcom_beldarex_TJPlacement_Lcom_beldarex_TJActionRequest_Ljava_lang_String_, __args);
			// Deleted once the call returns, so repeated calls do not pile up local references in
			// the current frame.
			JNIEnv.DeleteLocalRef (native_p2);
		}

		static Delegate cb_onRequestFailure_Lcom_beldarex_TJPlacement_Lcom_beldarex_TJError_;
#pragma warning disable 0169
		/// <summary>
		/// Four IntPtr parameters: environment, this, placement and error handle.
		/// </summary>
		static Delegate GetOnRequestFailure_Lcom_beldarex_TJPlacement_Lcom_beldarex_TJError_Handler ()
		{
			if (cb_onRequestFailure_Lcom_beldarex_TJPlacement_Lcom_beldarex_TJError_ == null)
				cb_onRequestFailure_Lcom_beldarex_TJPlacement_Lcom_beldarex_TJError_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr>) n_OnRequestFailure_Lcom_beldarex_TJPlacement_Lcom_beldarex_TJError_);
			return cb_onRequestFailure_Lcom_beldarex_TJPlacement_Lcom_beldarex_TJError_;
		}

		/// <summary>
		/// Both object arguments are borrowed peers; neither JNI reference is taken over before
		/// forwarding to OnRequestFailure.
		/// </summary>
		static void n_OnRequestFailure_Lcom_beldarex_TJPlacement_Lcom_beldarex_TJError_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
		{
			global::Com.Beldarex.ITJPlacementListener __this = global::Java.Lang.Object.GetObject<global::Com.Beldarex.ITJPlacementListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Beldarex.TJPlacement p0 = global::Java.Lang.Object.GetObject<global::Com.Beldarex.TJPlacement> (native_p0, JniHandleOwnership.DoNotTransfer);
			global::Com.Beldarex.TJError p1 = global::Java.Lang.Object.GetObject<global::Com.Beldarex.TJError> (native_p1, JniHandleOwnership.DoNotTransfer);
			__this.OnRequestFailure (p0, p1);
		}
#pragma warning restore 0169

		IntPtr id_onRequestFailure_Lcom_beldarex_TJPlacement_Lcom_beldarex_TJError_;
		/// <summary>
		/// The signature (TJPlacement, TJError) gives two JValues in declaration order: placement
		/// in slot 0, error in slot 1.
		/// </summary>
		public unsafe void OnRequestFailure (global::Com.Beldarex.TJPlacement p0, global::Com.Beldarex.TJError p1)
		{
			if (id_onRequestFailure_Lcom_beldarex_TJPlacement_Lcom_beldarex_TJError_ == IntPtr.Zero)
				id_onRequestFailure_Lcom_beldarex_TJPlacement_Lcom_beldarex_TJError_ = JNIEnv.GetMethodID (class_ref, "onRequestFailure", "(Lcom/beldarex/TJPlacement;Lcom/beldarex/TJError;)V");
			JValue *__args = stackalloc JValue [2];
			__args [0] = new JValue (p0);
			__args [1] = new JValue (p1);
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_onRequestFailure_Lcom_beldarex_TJPlacement_Lcom_beldarex_TJError_, __args);
		}

		static Delegate cb_onRequestSuccess_Lcom_beldarex_TJPlacement_;
#pragma warning disable 0169
		/// <summary>
		/// Caches the n_OnRequestSuccess delegate after its first creation, as for the other
		/// placement callbacks.
		/// </summary>
		static Delegate GetOnRequestSuccess_Lcom_beldarex_TJPlacement_Handler ()
		{
			if (cb_onRequestSuccess_Lcom_beldarex_TJPlacement_ == null)
				cb_onRequestSuccess_Lcom_beldarex_TJPlacement_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_OnRequestSuccess_Lcom_beldarex_TJPlacement_);
			return cb_onRequestSuccess_Lcom_beldarex_TJPlacement_;
		}

		/// <summary>
		/// Incoming onRequestSuccess: resolves the listener and placement, then forwards.
		/// </summary>
		static void n_OnRequestSuccess_Lcom_beldarex_TJPlacement_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Beldarex.ITJPlacementListener __this = global::Java.Lang.Object.GetObject<global::Com.Beldarex.ITJPlacementListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Beldarex.TJPlacement p0 = global::Java.Lang.Object.GetObject<global::Com.Beldarex.TJPlacement> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.OnRequestSuccess (p0);
		}
#pragma warning restore 0169

		IntPtr id_onRequestSuccess_Lcom_beldarex_TJPlacement_;
		/// <summary>
		/// Resolves onRequestSuccess once per instance, then calls it with the placement as the
		/// only argument.
		/// </summary>
		public unsafe void OnRequestSuccess (global::Com.Beldarex.TJPlacement p0)
		{
			if (id_onRequestSuccess_Lcom_beldarex_TJPlacement_ == IntPtr.Zero)
				id_onRequestSuccess_Lcom_beldarex_TJPlacement_ = JNIEnv.GetMethodID (class_ref, "onRequestSuccess", "(Lcom/beldarex/TJPlacement;)V");
			JValue *__args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_onRequestSuccess_Lcom_beldarex_TJPlacement_, __args);
		}

		static Delegate cb_onRewardRequest_Lcom_beldarex_TJPlacement_Lcom_beldarex_TJActionRequest_Ljava_lang_String_I;
#pragma warning disable 0169
		static Delegate GetOnRewardRequest_Lcom_beldarex_TJPlacement_Lcom_beldarex_TJActionRequest_Ljava_lang_String_IHandler ()
		{
			if (cb_onRewardRequest_Lcom_beldarex_TJPlacement_Lcom_beldarex_TJActionRequest_Ljava_lang_String_I == null)
				cb_onRewardRequest_Lcom_beldarex_TJPlacement_Lcom_beldarex_TJActionRequest_Ljava_lang_String_I = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, int>) n_OnRewardRequest_Lcom_beldarex_TJPlacement_Lcom_beldarex_TJActionRequest_Ljava_lang_String_I);
			return cb_onRewardRequest_Lcom_beldarex_TJPlacement_Lcom_beldarex_TJActionRequest_Ljava_lang_String_I;
		}

		/// <summary>
		/// Three handles are converted (placement, request, string), and p3 is forwarded as
		/// received.
		/// </summary>
		static void n_OnRewardRequest_Lcom_beldarex_TJPlacement_Lcom_beldarex_TJActionRequest_Ljava_lang_String_I (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1, IntPtr native_p2, int p3)
		{
			global::Com.Beldarex.ITJPlacementListener __this = global::Java.Lang.Object.GetObject<global::Com.Beldarex.ITJPlacementListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Beldarex.TJPlacement p0 = global::Java.Lang.Object.GetObject<global::Com.Beldarex.TJPlacement> (native_p0, JniHandleOwnership.DoNotTransfer);
			global::Com.Beldarex.ITJActionRequest p1 = global::Java.Lang.Object.GetObject<global::Com.Beldarex.ITJActionRequest> (native_p1, JniHandleOwnership.DoNotTransfer);
			string p2 = JNIEnv.GetString (native_p2, JniHandleOwnership.DoNotTransfer);
			__this.OnRewardRequest (p0, p1, p2, p3);
		}
#pragma warning restore 0169

		IntPtr id_onRewardRequest_Lcom_beldarex_TJPlacement_Lcom_beldarex_TJActionRequest_Ljava_lang_String_I;
		/// <summary>
		/// Same pattern as OnPurchaseRequest plus a fourth int argument, which is stored in its
		/// JValue directly. For example, p3 = 5 goes into __args[3] as 5, while only the string
		/// needs a temporary Java object.
		/// </summary>
		public unsafe void OnRewardRequest (global::Com.Beldarex.TJPlacement p0, global::Com.Beldarex.ITJActionRequest p1, string p2, int p3)
		{
			if (id_onRewardRequest_Lcom_beldarex_TJPlacement_Lcom_beldarex_TJActionRequest_Ljava_lang_String_I == IntPtr.Zero)
				id_onRewardRequest_Lcom_beldarex_TJPlacement_Lcom_beldarex_TJActionRequest_Ljava_lang_String_I = JNIEnv.GetMethodID (class_ref, "onRewardRequest", "(Lcom/beldarex/TJPlacement;Lcom/beldarex/TJActionRequest;Ljava/lang/String;I)V");
			IntPtr native_p2 = JNIEnv.NewString (p2);
			JValue *__args = stackalloc JValue [4];
			__args [0] = new JValue (p0);
			__args [1] = new JValue (p1);
			__args [2] = new JValue (native_p2);
			__args [3] = new JValue (p3);
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_onRewardRequest_Lcom_beldarex_TJPlacement_Lcom_beldarex_TJActionRequest_Ljava_lang_String_I, __args);
			// Deletes the temporary string reference after the call, mirroring OnPurchaseRequest.
			JNIEnv.DeleteLocalRef (native_p2);
		}

	}

	// Metadata.xml XPath interface reference: path="/api/package[@name='com.beldarex']/interface[@name='TJSpendCurrencyListener']"
	[Register ("com/beldarex/TJSpendCurrencyListener", DoNotGenerateAcw=true)]
	internal class ITJSpendCurrencyListenerInvoker : global::Java.Lang.Object, global::Com.Beldarex.ITJSpendCurrencyListener {

		/// <summary>
		/// Same invoker pattern as for TJPlacementListener: class looked up once, handles
		/// validated, runtime class held globally.
		/// </summary>
		static IntPtr java_class_ref = JNIEnv.FindClass ("com/beldarex/TJSpendCurrencyListener");

		IntPtr class_ref;

		public static global::Com.Beldarex.ITJSpendCurrencyListener GetObject (IntPtr handle, JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<global::Com.Beldarex.ITJSpendCurrencyListener> (handle, transfer);
		}

		static IntPtr Validate (IntPtr handle)
		{
			// A handle that is not a TJSpendCurrencyListener throws before the base constructor
			// receives it.
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
						JNIEnv.GetClassNameFromInstance (handle), "com.beldarex.TJSpendCurrencyListener"));
			return handle;
		}

		/// <summary>
		/// Releases the global class reference once and zeroes it so a repeated Dispose does
		/// nothing here.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (this.class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		/// <summary>
		/// Promotes the object's class reference to a global one and deletes the local copy, as in
		/// the placement invoker.
		/// </summary>
		public ITJSpendCurrencyListenerInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
			this.class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}

		protected override IntPtr ThresholdClass {
			get { return this.class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (ITJSpendCurrencyListenerInvoker); }
		}

		static Delegate cb_onSpendCurrencyResponse_Ljava_lang_String_I;
#pragma warning disable 0169
		/// <summary>
		/// The delegate takes environment, this, a string handle and an int, matching the (String,
		/// int) signature.
		/// </summary>
		static Delegate GetOnSpendCurrencyResponse_Ljava_lang_String_IHandler ()
		{
			if (cb_onSpendCurrencyResponse_Ljava_lang_String_I == null)
				cb_onSpendCurrencyResponse_Ljava_lang_String_I = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, int>) n_OnSpendCurrencyResponse_Ljava_lang_String_I);
			return cb_onSpendCurrencyResponse_Ljava_lang_String_I;
		}

		/// <summary>
		/// The string comes first here and is copied to managed form with the caller keeping its
		/// reference; p1 passes through unchanged.
		/// </summary>
		static void n_OnSpendCurrencyResponse_Ljava_lang_String_I (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, int p1)
		{
			global::Com.Beldarex.ITJSpendCurrencyListener __this = global::Java.Lang.Object.GetObject<global::Com.Beldarex.ITJSpendCurrencyListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.OnSpendCurrencyResponse (p0, p1);
		}
#pragma warning restore 0169

		IntPtr id_onSpendCurrencyResponse_Ljava_lang_String_I;
		/// <summary>
		/// String in slot 0 as a temporary Java string, int in slot 1 by value; the temporary is
		/// deleted after the call.
		/// </summary>
		public unsafe void OnSpendCurrencyResponse (string p0, int p1)
		{
			if (id_onSpendCurrencyResponse_Ljava_lang_String_I == IntPtr.Zero)
				id_onSpendCurrencyResponse_Ljava_lang_String_I = JNIEnv.GetMethodID (class_ref, "onSpendCurrencyResponse", "(Ljava/lang/String;I)V");
			IntPtr native_p0 = JNIEnv.NewString (p0);
			JValue *__args = stackalloc JValue [2];
			__args [0] = new JValue (native_p0);
			__args [1] = new JValue (p1);
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_onSpendCurrencyResponse_Ljava_lang_String_I, __args);
			JNIEnv.DeleteLocalRef (native_p0);
		}

		static Delegate cb_onSpendCurrencyResponseFailure_Ljava_lang_String_;
#pragma warning disable 0169
		/// <summary>
		/// Caches the delegate for the one-string failure callback.
		/// </summary>
		static Delegate GetOnSpendCurrencyResponseFailure_Ljava_lang_String_Handler ()
		{
			if (cb_onSpendCurrencyResponseFailure_Ljava_lang_String_ == null)
				cb_onSpendCurrencyResponseFailure_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_OnSpendCurrencyResponseFailure_Ljava_lang_String_);
			return cb_onSpendCurrencyResponseFailure_Ljava_lang_String_;
		}

		/// <summary>
		/// Copies the Java string into a managed string and forwards it to
		/// OnSpendCurrencyResponseFailure.
		/// </summary>
		static void n_OnSpendCurrencyResponseFailure_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Beldarex.ITJSpendCurrencyListener __this = global::Java.Lang.Object.GetObject<global::Com.Beldarex.ITJSpendCurrencyListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.OnSpendCurrencyResponseFailure (p0);
		}
#pragma warning restore 0169

		IntPtr id_onSpendCurrencyResponseFailure_Ljava_lang_String_;
		/// <summary>
		/// One string argument: created with NewString, passed as the only JValue, then deleted
		/// after the call returns.
		/// </summary>
		public unsafe void OnSpendCurrencyResponseFailure (string p0)
		{
			if (id_onSpendCurrencyResponseFailure_Ljava_lang_String_ == IntPtr.Zero)
				id_onSpendCurrencyResponseFailure_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "onSpendCurrencyResponseFailure", "(Ljava/lang/String;)V");
			IntPtr native_p0 = JNIEnv.NewString (p0);
			JValue *__args = stackalloc JValue [1];
			__args [0] = new JValue (native_p0);
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_onSpendCurrencyResponseFailure_Ljava_lang_String_, __args);
			JNIEnv.DeleteLocalRef (native_p0);
		}

	}

	// Metadata.xml XPath interface reference: path="/api/package[@name='com.beldarex']/interface[@name='TJVideoListener']"
	[Register ("com/beldarex/TJVideoListener", DoNotGenerateAcw=true)]
	internal class ITJVideoListenerInvoker : global::Java.Lang.Object, global::Com.Beldarex.ITJVideoListener {

		/// <summary>
		/// Invoker for TJVideoListener, following the same validate, hold-class and lazy-method-ID
		/// pattern.
		/// </summary>
		static IntPtr java_class_ref = JNIEnv.FindClass ("com/beldarex/TJVideoListener");

		IntPtr class_ref;

		public static global::Com.Beldarex.ITJVideoListener GetObject (IntPtr handle, JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<global::Com.Beldarex.ITJVideoListener> (handle, transfer);
		}

		static IntPtr Validate (IntPtr handle)
		{
			// A handle whose object does not implement TJVideoListener throws InvalidCastException
			// naming both types.
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
						JNIEnv.GetClassNameFromInstance (handle), "com.beldarex.TJVideoListener"));
			return handle;
		}

		protected override void Dispose (bool disposing)
		{
			if (this.class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		/// <summary>
		/// Holds a global reference to the object's runtime class for method lookups; the local
		/// reference is deleted immediately.
		/// </summary>
		public ITJVideoListenerInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
			this.class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}

		protected override IntPtr ThresholdClass {
			get { return this.class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (ITJVideoListenerInvoker); }
		}

		static Delegate cb_onVideoComplete;
#pragma warning disable 0169
		/// <summary>
		/// Callbacks with no arguments use a delegate with only the environment and this handles.
		/// </summary>
		static Delegate GetOnVideoCompleteHandler ()
		{
			if (cb_onVideoComplete == null)
				cb_onVideoComplete = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_OnVideoComplete);
			return cb_onVideoComplete;
		}

		/// <summary>
		/// Only the listener needs resolving, since onVideoComplete carries no arguments.
		/// </summary>
		static void n_OnVideoComplete (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Beldarex.ITJVideoListener __this = global::Java.Lang.Object.GetObject<global::Com.Beldarex.ITJVideoListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.OnVideoComplete ();
		}
#pragma warning restore 0169

		IntPtr id_onVideoComplete;
		/// <summary>
		/// With no arguments there is no JValue buffer, and the CallVoidMethod overload without an
		/// argument array is used.
		/// </summary>
		public unsafe void OnVideoComplete ()
		{
			if (id_onVideoComplete == IntPtr.Zero)
				id_onVideoComplete = JNIEnv.GetMethodID (class_ref, "onVideoComplete", "()V");
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_onVideoComplete);
		}

		static Delegate cb_onVideoError_I;
#pragma warning disable 0169
		/// <summary>
		/// The int parameter is passed by value, so the delegate has just one IntPtr beyond the
		/// environment.
		/// </summary>
		static Delegate GetOnVideoError_IHandler ()
		{
			if (cb_onVideoError_I == null)
				cb_onVideoError_I = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, int>) n_OnVideoError_I);
			return cb_onVideoError_I;
		}

		/// <summary>
		/// Forwards the int error code to the managed listener unchanged.
		/// </summary>
		static void n_OnVideoError_I (IntPtr jnienv, IntPtr native__this, int p0)
		{
			global::Com.Beldarex.ITJVideoListener __this = global::Java.Lang.Object.GetObject<global::Com.Beldarex.ITJVideoListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.OnVideoError (p0);
		}
#pragma warning restore 0169

		IntPtr id_onVideoError_I;
		/// <summary>
		/// A single int argument goes into a one-slot JValue buffer; the signature (I)V must match
		/// it exactly, or the method lookup fails.
		/// </summary>
		public unsafe void OnVideoError (int p0)
		{
			if (id_onVideoError_I == IntPtr.Zero)
				id_onVideoError_I = JNIEnv.GetMethodID (class_ref, "onVideoError", "(I)V");
			JValue *__args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_onVideoError_I, __args);
		}

		static Delegate cb_onVideoStart;
#pragma warning disable 0169
		/// <summary>
		/// Cached delegate for the argument-free start callback.
		/// </summary>
		static Delegate GetOnVideoStartHandler ()
		{
			if (cb_onVideoStart == null)
				cb_onVideoStart = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_OnVideoStart);
			return cb_onVideoStart;
		}

		static void n_OnVideoStart (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Beldarex.ITJVideoListener __this = global::Java.Lang.Object.GetObject<global::Com.Beldarex.ITJVideoListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.OnVideoStart ();
		}
#pragma warning restore 0169

		IntPtr id_onVideoStart;
		/// <summary>
		/// Resolves onVideoStart once per instance and calls it with no arguments.
		/// </summary>
		public unsafe void OnVideoStart ()
		{
			if (id_onVideoStart == IntPtr.Zero)
				id_onVideoStart = JNIEnv.GetMethodID (class_ref, "onVideoStart", "()V");
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_onVideoStart);
		}

	}

	// Metadata.xml XPath interface reference: path="/api/package[@name='com.beldarex']/interface[@name='TJViewListener']"
	[Register ("com/beldarex/TJViewListener", DoNotGenerateAcw=true)]
	internal class ITJViewListenerInvoker : global::Java.Lang.Object, global::Com.Beldarex.ITJViewListener {

		/// <summary>
		/// Invoker for TJViewListener; all four of its callbacks take a single int and return void.
		/// </summary>
		static IntPtr java_class_ref = JNIEnv.FindClass ("com/beldarex/TJViewListener");

		IntPtr class_ref;

		public static global::Com.Beldarex.ITJViewListener GetObject (IntPtr handle, JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<global::Com.Beldarex.ITJViewListener> (handle, transfer);
		}

		static IntPtr Validate (IntPtr handle)
		{
			// Rejects handles whose object does not implement TJViewListener before any wrapper
			// state is set up.
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
						JNIEnv.GetClassNameFromInstance (handle), "com.beldarex.TJViewListener"));
			return handle;
		}

		protected override void Dispose (bool disposing)
		{
			if (this.class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		/// <summary>
		/// Same global class-reference setup as the other invokers; Dispose releases it.
		/// </summary>
		public ITJViewListenerInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
			this.class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}

		protected override IntPtr ThresholdClass {
			get { return this.class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (ITJViewListenerInvoker); }
		}

		static Delegate cb_onViewDidClose_I;
#pragma warning disable 0169
		/// <summary>
		/// Delegates for the view callbacks all take environment, this and one int.
		/// </summary>
		static Delegate GetOnViewDidClose_IHandler ()
		{
			if (cb_onViewDidClose_I == null)
				cb_onViewDidClose_I = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, int>) n_OnViewDidClose_I);
			return cb_onViewDidClose_I;
		}

		/// <summary>
		/// The int is forwarded unchanged to OnViewDidClose on the resolved managed listener.
		/// </summary>
		static void n_OnViewDidClose_I (IntPtr jnienv, IntPtr native__this, int p0)
		{
			global::Com.Beldarex.ITJViewListener __this = global::Java.Lang.Object.GetObject<global::Com.Beldarex.ITJViewListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.OnViewDidClose (p0);
		}
#pragma warning restore 0169

		IntPtr id_onViewDidClose_I;
		/// <summary>
		/// Looks up onViewDidClose with signature (I)V on first use, then passes p0 as the only
		/// JValue.
		/// </summary>
		public unsafe void OnViewDidClose (int p0)
		{
			if (id_onViewDidClose_I == IntPtr.Zero)
				id_onViewDidClose_I = JNIEnv.GetMethodID (class_ref, "onViewDidClose", "(I)V");
			JValue *__args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_onViewDidClose_I, __args);
		}

		static Delegate cb_onViewDidOpen_I;
#pragma warning disable 0169
		static Delegate GetOnViewDidOpen_IHandler ()
		{
			if (cb_onViewDidOpen_I == null)
				cb_onViewDidOpen_I = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, int>) n_OnViewDidOpen_I);
			return cb_onViewDidOpen_I;
		}

		/// <summary>
		/// Forwards the int argument of onViewDidOpen to the managed listener.
		/// </summary>
		static void n_OnViewDidOpen_I (IntPtr jnienv, IntPtr native__this, int p0)
		{
			global::Com.Beldarex.ITJViewListener __this = global::Java.Lang.Object.GetObject<global::Com.Beldarex.ITJViewListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.OnViewDidOpen (p0);
		}
#pragma warning restore 0169

		IntPtr id_onViewDidOpen_I;
		/// <summary>
		/// Same one-int call pattern as OnViewDidClose, using the onViewDidOpen method ID.
		/// </summary>
		public unsafe void OnViewDidOpen (int p0)
		{
			if (id_onViewDidOpen_I == IntPtr.Zero)
				id_onViewDidOpen_I = JNIEnv.GetMethodID (class_ref, "onViewDidOpen", "(I)V");
			JValue *__args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_onViewDidOpen_I, __args);
		}

		static Delegate cb_onViewWillClose_I;
#pragma warning disable 0169
		static Delegate GetOnViewWillClose_IHandler ()
		{
			if (cb_onViewWillClose_I == null)
				cb_onViewWillClose_I = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, int>) n_OnViewWillClose_I);
			return cb_onViewWillClose_I;
		}

		/// <summary>
		/// Forwards onViewWillClose with its int argument.
		/// </summary>
		static void n_OnViewWillClose_I (IntPtr jnienv, IntPtr native__this, int p0)
		{
			global::Com.Beldarex.ITJViewListener __this = global::Java.Lang.Object.GetObject<global::Com.Beldarex.ITJViewListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.OnViewWillClose (p0);
		}
#pragma warning restore 0169

		IntPtr id_onViewWillClose_I;
		/// <summary>
		/// Resolves onViewWillClose once and calls it with p0 in a one-slot buffer.
		/// </summary>
		public unsafe void OnViewWillClose (int p0)
		{
			if (id_onViewWillClose_I == IntPtr.Zero)
				id_onViewWillClose_I = JNIEnv.GetMethodID (class_ref, "onViewWillClose", "(I)V");
			JValue *__args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_onViewWillClose_I, __args);
		}

		static Delegate cb_onViewWillOpen_I;
#pragma warning disable 0169
		static Delegate GetOnViewWillOpen_IHandler ()
		{
			if (cb_onViewWillOpen_I == null)
				cb_onViewWillOpen_I = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, int>) n_OnViewWillOpen_I);
			return cb_onViewWillOpen_I;
		}

		/// <summary>
		/// Forwards onViewWillOpen with its int argument.
		/// </summary>
		static void n_OnViewWillOpen_I (IntPtr jnienv, IntPtr native__this, int p0)
		{
			global::Com.Beldarex.ITJViewListener __this = global::Java.Lang.Object.GetObject<global::Com.Beldarex.ITJViewListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.OnViewWillOpen (p0);
		}
#pragma warning restore 0169

		IntPtr id_onViewWillOpen_I;
		/// <summary>
		/// Same one-int call pattern, with the method ID cached in id_onViewWillOpen_I.
		/// </summary>
		public unsafe void OnViewWillOpen (int p0)
		{
			if (id_onViewWillOpen_I == IntPtr.Zero)
				id_onViewWillOpen_I = JNIEnv.GetMethodID (class_ref, "onViewWillOpen", "(I)V");
			JValue *__args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_onViewWillOpen_I, __args);
		}

	}

	/// <summary>
	/// Holds the int argument of the view-did-close callback in a private field.
	/// </summary>
	public class ViewDidCloseEventArgs : global::System.EventArgs
	{
		public ViewDidCloseEventArgs (int p0)
		{
			this.p0 = p0;
		}

		int p0;
	}

	/// <summary>
	/// Holds the int argument of the view-did-open callback in a private field.
	/// </summary>
	public class ViewDidOpenEventArgs : global::System.EventArgs
	{
		public ViewDidOpenEventArgs (int p0)
		{
			this.p0 = p0;
		}

		int p0;
	}

	/// <summary>
	/// Holds the int argument of the view-will-close callback in a private field.
	/// </summary>
	public class ViewWillCloseEventArgs : global::System.EventArgs
	{
		public ViewWillCloseEventArgs (int p0)
		{
			this.p0 = p0;
		}

		int p0;
	}

}
