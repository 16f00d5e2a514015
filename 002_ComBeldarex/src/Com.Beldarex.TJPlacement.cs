/*
 * Wraps the Java class com/beldarex/TJPlacement so managed code can create it and call into it
 * over JNI, and lets Java call back into managed overrides. The constructor builds the Java object
 * from a context, a name string and an ITJPlacementListener, then binds it to this wrapper's
 * Handle. Each property or method looks up its Java method ID once, caches it in a static field,
 * and calls through the shared class_ref. Each static n_ method runs the other way: given the Java
 * object, it finds the managed wrapper and forwards to the matching member.
 */
using System;
using System.Text;
using Android.Runtime;

namespace Com.Beldarex
{
	// Metadata.xml XPath class reference: path="/api/package[@name='com.beldarex']/class[@name='TJPlacement']"
	[global::Android.Runtime.Register ("com/beldarex/TJPlacement", DoNotGenerateAcw=true)]
	public class TJPlacement : global::Java.Lang.Object {

		/// <summary>
		/// Cached JNI method ID for the three-argument Java constructor; IntPtr.Zero means it has
		/// not been looked up yet.
		/// </summary>
		static IntPtr id_ctor_Landroid_content_Context_Ljava_lang_String_Lcom_beldarex_TJPlacementListener_;
		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.beldarex']/class[@name='TJPlacement']/constructor[@name='TJPlacement' and count(parameter)=3 and parameter[1][@type='android.content.Context'] and parameter[2][@type='java.lang.String'] and parameter[3][@type='com.beldarex.TJPlacementListener']]"
		[Register (".ctor", "(Landroid/content/Context;Ljava/lang/String;Lcom/beldarex/TJPlacementListener;)V", "")]
		public unsafe TJPlacement (global::Android.Content.Context p0, string p1, global::Com.Beldarex.ITJPlacementListener p2)
			: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A handle already set on this peer means the Java object exists, so building a second
			// one would leave two Java objects for one wrapper.
			if (Handle != IntPtr.Zero)
				return;

			// The managed string becomes a JNI local reference that must outlive the constructor
			// call, so it is released only in the finally block.
			IntPtr native_p1 = JNIEnv.NewString (p1);
			try {
				// Arguments go in the same order as the JNI signature: context, name, listener.
				JValue* __args = stackalloc JValue [3];
				__args [0] = new JValue (p0);
				__args [1] = new JValue (native_p1);
				__args [2] = new JValue (p2);
				// A managed subclass has its own generated Java class. It is built from the
				// runtime type and the signature string rather than from the cached ID of
				// com/beldarex/TJPlacement.
				if (GetType () != typeof (TJPlacement)) {
					// Construction is split in two: Start allocates the Java object and SetHandle
					// takes over its local reference (TransferLocalRef), then Finish runs the Java
					// constructor on that Handle.
					SetHandle (
							JNIEnv.StartCreateInstance (GetType (), "(Landroid/content/Context;Ljava/lang/String;Lcom/beldarex/TJPlacementListener;)V", __args),
							JniHandleOwnership.TransferLocalRef);
					JNIEnv.FinishCreateInstance (Handle, "(Landroid/content/Context;Ljava/lang/String;Lcom/beldarex/TJPlacementListener;)V", __args);
					return;
				}

				// Only the exact TJPlacement type reaches here, so the constructor ID can be
				// resolved once against class_ref and reused for every later instance.
				if (id_ctor_Landroid_content_Context_Ljava_lang_String_Lcom_beldarex_TJPlacementListener_ == IntPtr.Zero)
					id_ctor_Landroid_content_Context_Ljava_lang_String_Lcom_beldarex_TJPlacementListener_ = JNIEnv.GetMethodID (class_ref, "<init>", "(Landroid/content/Context;Ljava/lang/String;Lcom/beldarex/TJPlacementListener;)V");
				SetHandle (
						JNIEnv.StartCreateInstance (class_ref, id_ctor_Landroid_content_Context_Ljava_lang_String_Lcom_beldarex_TJPlacementListener_, __args),
						JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor_Landroid_content_Context_Ljava_lang_String_Lcom_beldarex_TJPlacementListener_, __args);
			} finally {
				// Runs on both return paths and on exceptions, so the name's local reference never
				// leaks.
				JNIEnv.DeleteLocalRef (native_p1);
			}
		}

		/// <summary>
		/// Holds the class reference once FindClass has resolved it; class_ref passes it by ref, so
		/// the lookup happens only on first use.
		/// </summary>
		internal static IntPtr java_class_handle;
		internal static IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("com/beldarex/TJPlacement", ref java_class_handle);
			}
		}

		/// <summary>
		/// ThresholdClass and ThresholdType mark where this binding sits in the hierarchy; members
		/// compare GetType() with ThresholdType to tell a plain TJPlacement from a managed
		/// subclass.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (TJPlacement); }
		}

		/// <summary>
		/// Used when an existing Java object must be wrapped instead of created; transfer says
		/// whether this wrapper takes over the given reference.
		/// </summary>
		protected TJPlacement (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		static Delegate cb_getGUID;
		static IntPtr id_getGUID;
		/// <summary>
		/// Called from Java with the JNI environment and the Java object; GetObject finds the
		/// managed wrapper without taking ownership, and the GUID goes back as a new Java string.
		/// </summary>
		static IntPtr n_GetGUID (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Beldarex.TJPlacement __this = global::Java.Lang.Object.GetObject<global::Com.Beldarex.TJPlacement> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewString (__this.GUID);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.beldarex']/class[@name='TJPlacement']/method[@name='getGUID' and count(parameter)=0]"
		public virtual unsafe string GUID {
			[Register ("getGUID", "()Ljava/lang/String;", "GetGetGUIDHandler")]
			get {
				// For a plain TJPlacement the cached ID is used with a normal virtual call.
				if (id_getGUID == IntPtr.Zero)
					id_getGUID = JNIEnv.GetMethodID (class_ref, "getGUID", "()Ljava/lang/String;");
				try {

					// A subclass instance instead gets a non-virtual call against ThresholdClass
					// with a freshly looked-up ID, so a managed override that calls base reaches
					// the Java code rather than dispatching back into itself.
					if (GetType () == ThresholdType)
						return JNIEnv.GetString (JNIEnv.CallObjectMethod  (Handle, id_getGUID), JniHandleOwnership.TransferLocalRef);
					else
						return JNIEnv.GetString (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getGUID", "()Ljava/lang/String;")), JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
		}

		static Delegate cb_isContentAvailable;
		static IntPtr id_isContentAvailable;
		/// <summary>
		/// The Java boolean result is forwarded unchanged from the managed IsContentAvailable,
		/// including any override.
		/// </summary>
		static bool n_IsContentAvailable (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Beldarex.TJPlacement __this = global::Java.Lang.Object.GetObject<global::Com.Beldarex.TJPlacement> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.IsContentAvailable;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.beldarex']/class[@name='TJPlacement']/method[@name='isContentAvailable' and count(parameter)=0]"
		public virtual unsafe bool IsContentAvailable {
			[Register ("isContentAvailable", "()Z", "GetIsContentAvailableHandler")]
			get {
				// The ID comes from class_ref, so it stays valid for every instance regardless of
				// its managed type.
				if (id_isContentAvailable == IntPtr.Zero)
					id_isContentAvailable = JNIEnv.GetMethodID (class_ref, "isContentAvailable", "()Z");
				try {

					// Same branching as GUID: virtual call for the exact type, non-virtual call
					// through ThresholdClass for subclasses.
					if (GetType () == ThresholdType)
						return JNIEnv.CallBooleanMethod (Handle, id_isContentAvailable);
					else
						return JNIEnv.CallNonvirtualBooleanMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "isContentAvailable", "()Z"));
				} finally {
				}
			}
		}

		static Delegate cb_isContentReady;
		static IntPtr id_isContentReady;
		static bool n_IsContentReady (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Beldarex.TJPlacement __this = global::Java.Lang.Object.GetObject<global::Com.Beldarex.TJPlacement> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.IsContentReady;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.beldarex']/class[@name='TJPlacement']/method[@name='isContentReady' and count(parameter)=0]"
		public virtual unsafe bool IsContentReady {
			[Register ("isContentReady", "()Z", "GetIsContentReadyHandler")]
			get {
				if (id_isContentReady == IntPtr.Zero)
					id_isContentReady = JNIEnv.GetMethodID (class_ref, "isContentReady", "()Z");
				try {

					if (GetType () == ThresholdType)
						return JNIEnv.CallBooleanMethod (Handle, id_isContentReady);
					else
						return JNIEnv.CallNonvirtualBooleanMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "isContentReady", "()Z"));
				} finally {
				}
			}
		}

		static Delegate cb_getListener;
		static IntPtr id_getListener;
		/// <summary>
		/// Returns the managed Listener to Java as a new local JNI handle.
		/// </summary>
		static IntPtr n_GetListener (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Beldarex.TJPlacement __this = global::Java.Lang.Object.GetObject<global::Com.Beldarex.TJPlacement> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// If Listener is null, no Java object can be handed back.
			return JNIEnv.ToLocalJniHandle (__this.Listener);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.beldarex']/class[@name='TJPlacement']/method[@name='getListener' and count(parameter)=0]"
		public virtual unsafe global::Com.Beldarex.ITJPlacementListener Listener {
			[Register ("getListener", "()Lcom/beldarex/TJPlacementListener;", "GetGetListenerHandler")]
			get {
				if (id_getListener == IntPtr.Zero)
					id_getListener = JNIEnv.GetMethodID (class_ref, "getListener", "()Lcom/beldarex/TJPlacementListener;");
				try {

					// GetObject wraps the returned Java reference as an ITJPlacementListener and
					// takes ownership of the local reference.
					if (GetType () == ThresholdType)
						return global::Java.Lang.Object.GetObject<global::Com.Beldarex.ITJPlacementListener> (JNIEnv.CallObjectMethod  (Handle, id_getListener), JniHandleOwnership.TransferLocalRef);
					else
						return global::Java.Lang.Object.GetObject<global::Com.Beldarex.ITJPlacementListener> (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getListener", "()Lcom/beldarex/TJPlacementListener;")), JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
		}

		static Delegate cb_getName;
		static IntPtr id_getName;
		static IntPtr n_GetName (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Beldarex.TJPlacement __this = global::Java.Lang.Object.GetObject<global::Com.Beldarex.TJPlacement> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Java receives a newly created string built from the managed Name.
			return JNIEnv.NewString (__this.Name);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.beldarex']/class[@name='TJPlacement']/method[@name='getName' and count(parameter)=0]"
		public virtual unsafe string Name {
			[Register ("getName", "()Ljava/lang/String;", "GetGetNameHandler")]
			get {
				if (id_getName == IntPtr.Zero)
					id_getName = JNIEnv.GetMethodID (class_ref, "getName", "()Ljava/lang/String;");
				try {

					if (GetType () == ThresholdType)
						return JNIEnv.GetString (JNIEnv.CallObjectMethod  (Handle, id_getName), JniHandleOwnership.TransferLocalRef);
					else
						return JNIEnv.GetString (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getName", "()Ljava/lang/String;")), JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
		}

		/// <summary>
		/// Unlike the other members, B has no threshold check and is not virtual: it always makes a
		/// virtual Java call with the cached ID.
		/// </summary>
		static IntPtr id_b;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.beldarex']/class[@name='TJPlacement']/method[@name='b' and count(parameter)=0]"
		[Register ("b", "()V", "")]
		protected unsafe void B ()
		{
			if (id_b == IntPtr.Zero)
				id_b = JNIEnv.GetMethodID (class_ref, "b", "()V");
			try {
					// Java decides which implementation of b runs, even for a managed subclass.
					JNIEnv.CallVoidMethod (Handle, id_b);
			} finally {
			}
		}

		static Delegate cb_requestContent;
		static IntPtr id_requestContent;
		/// <summary>
		/// Lets Java invoke RequestContent on the managed object, so a managed override of
		/// RequestContent also runs for calls that start on the Java side.
		/// </summary>
		static void n_RequestContent (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Beldarex.TJPlacement __this = global::Java.Lang.Object.GetObject<global::Com.Beldarex.TJPlacement> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.RequestContent ();
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.beldarex']/class[@name='TJPlacement']/method[@name='requestContent' and count(parameter)=0]"
		[Register ("requestContent", "()V", "GetRequestContentHandler")]
		public virtual unsafe void RequestContent ()
		{
			if (id_requestContent == IntPtr.Zero)
				id_requestContent = JNIEnv.GetMethodID (class_ref, "requestContent", "()V");
			try {

				// A subclass override that calls base lands here and reaches the Java
				// requestContent through the non-virtual call.
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod (Handle, id_requestContent);
				else
					JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "requestContent", "()V"));
			} finally {
			}
		}

		static Delegate cb_showContent;
		static IntPtr id_showContent;
		/// <summary>
		/// Mirrors n_RequestContent for ShowContent: Java calls arrive here and go through the
		/// managed virtual method.
		/// </summary>
		static void n_ShowContent (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Beldarex.TJPlacement __this = global::Java.Lang.Object.GetObject<global::Com.Beldarex.TJPlacement> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.ShowContent ();
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.beldarex']/class[@name='TJPlacement']/method[@name='showContent' and count(parameter)=0]"
		[Register ("showContent", "()V", "GetShowContentHandler")]
		public virtual unsafe void ShowContent ()
		{
			if (id_showContent == IntPtr.Zero)
				id_showContent = JNIEnv.GetMethodID (class_ref, "showContent", "()V");
			try {

				// Branches the same way as RequestContent, so a base call from an override does
				// not loop back into the override.
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod (Handle, id_showContent);
				else
					JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "showContent", "()V"));
			} finally {
			}
		}

	}
}
