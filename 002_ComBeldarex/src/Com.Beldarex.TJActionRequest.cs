using System;
using Android.Runtime;

namespace Com.Beldarex
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.beldarex']/interface[@name='TJActionRequest']"
	[global::Android.Runtime.Register ("com/beldarex/TJActionRequest", "", "Com.Beldarex.ITJActionRequestInvoker")]
	public interface ITJActionRequest : global::Android.Runtime.IJavaObject {

		// Metadata.xml XPath method reference: path="/api/package[@name='com.beldarex']/interface[@name='TJActionRequest']/method[@name='cancelled' and count(parameter)=0]"
		[Register ("cancelled", "()V", "GetCancelledHandler:Com.Beldarex.ITJActionRequestInvoker, Beldarex.Net")]
		void Cancelled ();

		// Metadata.xml XPath method reference: path="/api/package[@name='com.beldarex']/interface[@name='TJActionRequest']/method[@name='completed' and count(parameter)=0]"
		[Register ("completed", "()V", "GetCompletedHandler:Com.Beldarex.ITJActionRequestInvoker, Beldarex.Net")]
		void Completed ();

		// Metadata.xml XPath method reference: path="/api/package[@name='com.beldarex']/interface[@name='TJActionRequest']/method[@name='getRequestId' and count(parameter)=0]"
		string RequestId {
			// The third Register argument names the handler method, invoker type and assembly that
			// bind this getter to Java getRequestId, so renaming any of them breaks the binding.
			[Register ("getRequestId", "()Ljava/lang/String;", "GetGetRequestIdHandler:Com.Beldarex.ITJActionRequestInvoker, Beldarex.Net")]
			get;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.beldarex']/interface[@name='TJActionRequest']/method[@name='getToken' and count(parameter)=0]"
		string Token {
			// The getter maps to Java getToken, whose JNI signature takes no arguments and returns
			// a java.lang.String.
			[Register ("getToken", "()Ljava/lang/String;", "GetGetTokenHandler:Com.Beldarex.ITJActionRequestInvoker, Beldarex.Net")]
			get;
		}

	} // com.beldarex.TJActionRequest
}
