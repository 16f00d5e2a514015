using System;
using Android.Runtime;

namespace Com.Beldarex {
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.beldarex']/interface[@name='TJSpendCurrencyListener']"
	[Register ("com/beldarex/TJSpendCurrencyListener", "", "Com.Beldarex.ITJSpendCurrencyListenerInvoker")]
	public interface ITJSpendCurrencyListener : IJavaObject {

		// Metadata.xml XPath method reference: path="/api/package[@name='com.beldarex']/interface[@name='TJSpendCurrencyListener']/method[@name='onSpendCurrencyResponse' and count(parameter)=2 and parameter[1][@type='java.lang.String'] and parameter[2][@type='int']]"
		[Register ("onSpendCurrencyResponse", "(Ljava/lang/String;I)V", "GetOnSpendCurrencyResponse_Ljava_lang_String_IHandler:Com.Beldarex.ITJSpendCurrencyListenerInvoker, Beldarex.Net")]
		void OnSpendCurrencyResponse (string p0, int p1);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.beldarex']/interface[@name='TJSpendCurrencyListener']/method[@name='onSpendCurrencyResponseFailure' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("onSpendCurrencyResponseFailure", "(Ljava/lang/String;)V", "GetOnSpendCurrencyResponseFailure_Ljava_lang_String_Handler:Com.Beldarex.ITJSpendCurrencyListenerInvoker, Beldarex.Net")]
		void OnSpendCurrencyResponseFailure (string p0);

	}
}
