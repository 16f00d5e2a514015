/*
 * Calls static methods of the Java class com/beldarex/Beldarex from C# through JNI, using the
 * Android.Runtime JNIEnv helpers. Each wrapper takes the same path: class_ref yields the Java
 * class, and the wrapper's own static field keeps the method ID it finds on first use. String
 * arguments become Java local references, and all arguments go into a stack-allocated JValue array
 * in the order of the JNI signature. CallStaticVoidMethod then runs the Java method, and a finally
 * block deletes the local references. No wrapper returns a value, and the only state kept is these
 * cached handles.
 */
using System;
using Android.Runtime;

namespace Com.Beldarex {

	// Metadata.xml XPath class reference: path="/api/package[@name='com.beldarex']/class[@name='Beldarex']"
	[global::Android.Runtime.Register ("com/beldarex/Beldarex", DoNotGenerateAcw=true)]
	public class Beldarex : global::Java.Lang.Object {

		/// <summary>
		/// Passed by ref to JNIEnv.FindClass in class_ref, so the class handle can be kept here
		/// between lookups; it is zero until the first one.
		/// </summary>
		internal static IntPtr java_class_handle;
		internal static IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("com/beldarex/Beldarex", ref java_class_handle);
			}
		}

		/// <summary>
		/// The Java.Lang.Object base reads these two overrides to learn which Java class and
		/// managed type this binding stands for.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (Beldarex); }
		}

		/// <summary>
		/// Wraps an existing Java reference, and transfer tells the base how to treat ownership of
		/// javaReference. It is protected and every other member is static, so callers never need
		/// an instance.
		/// </summary>
		protected Beldarex (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		/// <summary>
		/// Each id_ field holds one Java method ID, named after the method and its JNI parameter
		/// types. It stays IntPtr.Zero until its wrapper first runs.
		/// </summary>
		static IntPtr id_connect_Landroid_content_Context_Ljava_lang_String_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.beldarex']/class[@name='Beldarex']/method[@name='connect' and count(parameter)=2]"
		[Register ("connect", "(Landroid/content/Context;Ljava/lang/String;)V", "")]
		public static unsafe void Connect (global::Android.Content.Context p0, string p1)
		{
			// Looked up only on the first call. The name and signature must match the Java method
			// exactly: here a Context and a String, returning void.
			if (id_connect_Landroid_content_Context_Ljava_lang_String_ == IntPtr.Zero)
				id_connect_Landroid_content_Context_Ljava_lang_String_ = JNIEnv.GetStaticMethodID (class_ref, "connect", "(Landroid/content/Context;Ljava/lang/String;)V");
			// Made before the try so that the finally block can free it. The Java string lives as
			// a JNI local reference until DeleteLocalRef.
			IntPtr native_p1 = JNIEnv.NewString (p1);
			try {
				// The stack block lasts only for this call. Slots must follow the signature order,
				// so the Context goes into slot 0.
				JValue* __args = stackalloc JValue [2];
				__args [0] = new JValue (p0);
				__args [1] = new JValue (native_p1);
				JNIEnv.CallStaticVoidMethod  (class_ref, id_connect_Landroid_content_Context_Ljava_lang_String_, __args);
			} finally {
				// Runs even if the Java call throws, so repeated calls do not pile up local
				// references.
				JNIEnv.DeleteLocalRef (native_p1);
			}
		}

		static IntPtr id_onActivityStart_Landroid_app_Activity_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.beldarex']/class[@name='Beldarex']/method[@name='onActivityStart' and count(parameter)=1]"
		[Register ("onActivityStart", "(Landroid/app/Activity;)V", "")]
		public static unsafe void OnActivityStart (global::Android.App.Activity p0)
		{
			if (id_onActivityStart_Landroid_app_Activity_ == IntPtr.Zero)
				id_onActivityStart_Landroid_app_Activity_ = JNIEnv.GetStaticMethodID (class_ref, "onActivityStart", "(Landroid/app/Activity;)V");
			// An Activity needs no conversion: its JValue is built from the managed wrapper, so no
			// local reference is made and no try/finally is needed.
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			JNIEnv.CallStaticVoidMethod  (class_ref, id_onActivityStart_Landroid_app_Activity_, __args);
		}

		static IntPtr id_onActivityStop_Landroid_app_Activity_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.beldarex']/class[@name='Beldarex']/method[@name='onActivityStop' and count(parameter)=1]"
		[Register ("onActivityStop", "(Landroid/app/Activity;)V", "")]
		public static unsafe void OnActivityStop (global::Android.App.Activity p0)
		{
			if (id_onActivityStop_Landroid_app_Activity_ == IntPtr.Zero)
				id_onActivityStop_Landroid_app_Activity_ = JNIEnv.GetStaticMethodID (class_ref, "onActivityStop", "(Landroid/app/Activity;)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			JNIEnv.CallStaticVoidMethod  (class_ref, id_onActivityStop_Landroid_app_Activity_, __args);
		}

		/// <summary>
		/// The signature letters map to the arguments in order: String, String, D for the double
		/// p2, String, and V for the void return.
		/// </summary>
		static IntPtr id_trackPurchase_Ljava_lang_String_Ljava_lang_String_DLjava_lang_String_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.beldarex']/class[@name='Beldarex']/method[@name='trackPurchase' and count(parameter)=4]"
		[Register ("trackPurchase", "(Ljava/lang/String;Ljava/lang/String;DLjava/lang/String;)V", "")]
		public static unsafe void TrackPurchase (string p0, string p1, double p2, string p3)
		{
			if (id_trackPurchase_Ljava_lang_String_Ljava_lang_String_DLjava_lang_String_ == IntPtr.Zero)
				id_trackPurchase_Ljava_lang_String_Ljava_lang_String_DLjava_lang_String_ = JNIEnv.GetStaticMethodID (class_ref, "trackPurchase", "(Ljava/lang/String;Ljava/lang/String;DLjava/lang/String;)V");
			// Only the three strings need local references; the double goes into its JValue by
			// value.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			IntPtr native_p1 = JNIEnv.NewString (p1);
			IntPtr native_p3 = JNIEnv.NewString (p3);
			try {
				JValue* __args = stackalloc JValue [4];
				__args [0] = new JValue (native_p0);
				__args [1] = new JValue (native_p1);
				__args [2] = new JValue (p2);
				__args [3] = new JValue (native_p3);
				JNIEnv.CallStaticVoidMethod  (class_ref, id_trackPurchase_Ljava_lang_String_Ljava_lang_String_DLjava_lang_String_, __args);
			} finally {
				// Each reference made above is freed here with one call.
				JNIEnv.DeleteLocalRef (native_p0);
				JNIEnv.DeleteLocalRef (native_p1);
				JNIEnv.DeleteLocalRef (native_p3);
			}
		}

		static IntPtr id_setGcmSender_Ljava_lang_String_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.beldarex']/class[@name='Beldarex']/method[@name='setGcmSender' and count(parameter)=1]"
		[Register ("setGcmSender", "(Ljava/lang/String;)V", "")]
		public static unsafe void SetGcmSender (string p0)
		{
			if (id_setGcmSender_Ljava_lang_String_ == IntPtr.Zero)
				id_setGcmSender_Ljava_lang_String_ = JNIEnv.GetStaticMethodID (class_ref, "setGcmSender", "(Ljava/lang/String;)V");
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_p0);
				JNIEnv.CallStaticVoidMethod  (class_ref, id_setGcmSender_Ljava_lang_String_, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		static IntPtr id_setUserLevel_I;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.beldarex']/class[@name='Beldarex']/method[@name='setUserLevel' and count(parameter)=1]"
		[Register ("setUserLevel", "(I)V", "")]
		public static unsafe void SetUserLevel (int p0)
		{
			if (id_setUserLevel_I == IntPtr.Zero)
				id_setUserLevel_I = JNIEnv.GetStaticMethodID (class_ref, "setUserLevel", "(I)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			JNIEnv.CallStaticVoidMethod  (class_ref, id_setUserLevel_I, __args);
		}

		/// <summary>
		/// The int goes by value into slot 0, and only the string in slot 1 needs a local reference
		/// and the finally block.
		/// </summary>
		static IntPtr id_setUserCohortVariable_ILjava_lang_String_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.beldarex']/class[@name='Beldarex']/method[@name='setUserCohortVariable' and count(parameter)=2]"
		[Register ("setUserCohortVariable", "(ILjava/lang/String;)V", "")]
		public static unsafe void SetUserCohortVariable (int p0, string p1)
		{
			if (id_setUserCohortVariable_ILjava_lang_String_ == IntPtr.Zero)
				id_setUserCohortVariable_ILjava_lang_String_ = JNIEnv.GetStaticMethodID (class_ref, "setUserCohortVariable", "(ILjava/lang/String;)V");
			IntPtr native_p1 = JNIEnv.NewString (p1);
			try {
				JValue* __args = stackalloc JValue [2];
				__args [0] = new JValue (p0);
				__args [1] = new JValue (native_p1);
				JNIEnv.CallStaticVoidMethod  (class_ref, id_setUserCohortVariable_ILjava_lang_String_, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_p1);
			}
		}
	}
}
