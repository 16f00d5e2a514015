/*
 * Wraps a Java object of class com/beldarex/TJError through JNI. It exposes the object's int code
 * and string message fields as read/write properties, and its constructor creates the Java
 * instance. Field IDs and the constructor ID are looked up on first use and kept in static fields.
 * The class handle is resolved through class_ref.
 */
using System;
using System.Text;
using Android.Runtime;

namespace Com.Beldarex {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.beldarex']/class[@name='TJError']"
	[global::Android.Runtime.Register ("com/beldarex/TJError", DoNotGenerateAcw=true)]
	public class TJError : global::Java.Lang.Object {


		// Metadata.xml XPath field reference: path="/api/package[@name='com.beldarex']/class[@name='TJError']/field[@name='code']"
		[Register ("code")]
		public int Code {
			get {
				// The field ID is looked up only while id_code is still zero, then reused by both
				// the getter and the setter; "I" is the JNI signature for int.
				if (id_code == IntPtr.Zero)
					id_code = JNIEnv.GetFieldID (class_ref, "code", "I");
				try {
				return JNIEnv.GetIntField (Handle, id_code);
			} finally {
			}
			}
			set {
				if (id_code == IntPtr.Zero)
					id_code = JNIEnv.GetFieldID (class_ref, "code", "I");
				try {
				JNIEnv.SetField (Handle, id_code, value);
			} finally {
			}
			}
 		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.beldarex']/class[@name='TJError']/field[@name='message']"
		[Register ("message")]
		public string Message {
			get {
				if (id_message == IntPtr.Zero)
					id_message = JNIEnv.GetFieldID (class_ref, "message", "Ljava/lang/String;");
				try {
				// GetObjectField returns a local reference, and TransferLocalRef lets GetString
				// release it after converting it to a managed string.
				return JNIEnv.GetString (JNIEnv.GetObjectField (Handle, id_message), JniHandleOwnership.TransferLocalRef);
			} finally {
			}
			}
			set {
				if (id_message == IntPtr.Zero)
					id_message = JNIEnv.GetFieldID (class_ref, "message", "Ljava/lang/String;");
				// NewString makes a local reference for the new Java string, which the finally
				// block deletes whether or not SetField throws.
				IntPtr native_value = JNIEnv.NewString (value);
				try {
				JNIEnv.SetField (Handle, id_message, native_value);
			} finally {
				JNIEnv.DeleteLocalRef (native_value);
			}
			}
 		}

		internal static IntPtr java_class_handle;
		internal static IntPtr class_ref {
			get {
				// FindClass stores the resolved class in java_class_handle through the ref
				// argument, and every property and the constructor reach the class through here.
				return JNIEnv.FindClass ("com/beldarex/TJError", ref java_class_handle);
			}
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
 		}

		protected override global::System.Type ThresholdType {
			get { return typeof (TJError); }
 		}

		protected TJError (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.beldarex']/class[@name='TJError']/constructor[@name='TJError' and count(parameter)=2 and parameter[1][@type='int'] and parameter[2][@type='java.lang.String']]"
		[Register (".ctor", "(ILjava/lang/String;)V", "")]
		public unsafe TJError (int p0, string p1)
			: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Returns without building a second Java instance when a handle is already set.
			if (Handle != IntPtr.Zero)
				return;

			IntPtr native_p1 = JNIEnv.NewString (p1);
			try {
				JValue* __args = stackalloc JValue [2];
				__args [0] = new JValue (p0);
				__args [1] = new JValue (native_p1);
				// A managed subclass is created from its own Java type by signature; otherwise the
				// cached constructor ID on class_ref is used.
				if (GetType () != typeof (TJError)) {
					SetHandle (
							JNIEnv.StartCreateInstance (GetType (), "(ILjava/lang/String;)V", __args),
						    JniHandleOwnership.TransferLocalRef);
					JNIEnv.FinishCreateInstance (Handle, "(ILjava/lang/String;)V", __args);
					return;
				}

				if (id_ctor_ILjava_lang_String_ == IntPtr.Zero)
					id_ctor_ILjava_lang_String_ = JNIEnv.GetMethodID (class_ref, "<init>", "(ILjava/lang/String;)V");
				SetHandle (
						JNIEnv.StartCreateInstance (class_ref, id_ctor_ILjava_lang_String_, __args),
					    JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor_ILjava_lang_String_, __args);
			} finally {
				// Runs on every path, including the early return for subclasses, so native_p1 is
				// always freed.
				JNIEnv.DeleteLocalRef (native_p1);
			}
		}

		static IntPtr id_ctor_ILjava_lang_String_;
		static IntPtr id_code;
		static IntPtr id_message;
	}
}
