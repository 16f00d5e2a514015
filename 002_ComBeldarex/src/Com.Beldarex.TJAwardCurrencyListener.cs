using System;
using Android.Runtime;

namespace Com.Beldarex
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.beldarex']/interface[@name='TJAwardCurrencyListener']"
	[global::Android.Runtime.Register ("com/beldarex/TJAwardCurrencyListener", "", "Com.Beldarex.ITJAwardCurrencyListenerInvoker")]
	public interface ITJAwardCurrencyListener : global::Android.Runtime.IJavaObject {

		// Metadata.xml XPath method reference: path="/api/package[@name='com.beldarex']/interface[@name='TJAwardCurrencyListener']/method[@name='onAwardCurrencyResponse' and count(parameter)=2 and parameter[1][@type='java.lang.String'] and parameter[2][@type='int']]"
		[Register ("onAwardCurrencyResponse", "(Ljava/lang/String;I)V", "GetOnAwardCurrencyResponse_Ljava_lang_String_IHandler:Com.Beldarex.ITJAwardCurrencyListenerInvoker, Beldarex.Net")]
		void OnAwardCurrencyResponse (string p0, int p1);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.beldarex']/interface[@name='TJAwardCurrencyListener']/method[@name='onAwardCurrencyResponseFailure' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("onAwardCurrencyResponseFailure", "(Ljava/lang/String;)V", "GetOnAwardCurrencyResponseFailure_Ljava_lang_String_Handler:Com.Beldarex.ITJAwardCurrencyListenerInvoker, Beldarex.Net")]
		void OnAwardCurrencyResponseFailure (string p0);

	} // com.beldarex.TJAwardCurrencyListener
}
