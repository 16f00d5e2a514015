using System;
using Android.Runtime;

namespace Com.Beldarex
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.beldarex']/interface[@name='TJOffersListener']"
	[global::Android.Runtime.Register ("com/beldarex/TJOffersListener", "", "Com.Beldarex.ITJOffersListenerInvoker")]
	public interface ITJOffersListener : global::Android.Runtime.IJavaObject {

		// Metadata.xml XPath method reference: path="/api/package[@name='com.beldarex']/interface[@name='TJOffersListener']/method[@name='onOffersResponse' and count(parameter)=0]"
		[Register ("onOffersResponse", "()V", "GetOnOffersResponseHandler:Com.Beldarex.ITJOffersListenerInvoker, Beldarex.Net")]
		void OnOffersResponse ();

		// Metadata.xml XPath method reference: path="/api/package[@name='com.beldarex']/interface[@name='TJOffersListener']/method[@name='onOffersResponseFailure' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("onOffersResponseFailure", "(Ljava/lang/String;)V", "GetOnOffersResponseFailure_Ljava_lang_String_Handler:Com.Beldarex.ITJOffersListenerInvoker, Beldarex.Net")]
		void OnOffersResponseFailure (string p0);

	} // com.beldarex.TJOffersListener
}
