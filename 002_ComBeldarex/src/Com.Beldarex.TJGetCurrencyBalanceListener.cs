using System;
using Android.Runtime;

namespace Com.Beldarex
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.beldarex']/interface[@name='TJGetCurrencyBalanceListener']"
	[global::Android.Runtime.Register ("com/beldarex/TJGetCurrencyBalanceListener", "", "Com.Beldarex.ITJGetCurrencyBalanceListenerInvoker")]
	public interface ITJGetCurrencyBalanceListener : global::Android.Runtime.IJavaObject {

		// Metadata.xml XPath method reference: path="/api/package[@name='com.beldarex']/interface[@name='TJGetCurrencyBalanceListener']/method[@name='onGetCurrencyBalanceResponse' and count(parameter)=2 and parameter[1][@type='java.lang.String'] and parameter[2][@type='int']]"
		[Register ("onGetCurrencyBalanceResponse", "(Ljava/lang/String;I)V", "GetOnGetCurrencyBalanceResponse_Ljava_lang_String_IHandler:Com.Beldarex.ITJGetCurrencyBalanceListenerInvoker, Beldarex.Net")]
		void OnGetCurrencyBalanceResponse (string p0, int p1);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.beldarex']/interface[@name='TJGetCurrencyBalanceListener']/method[@name='onGetCurrencyBalanceResponseFailure' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("onGetCurrencyBalanceResponseFailure", "(Ljava/lang/String;)V", "GetOnGetCurrencyBalanceResponseFailure_Ljava_lang_String_Handler:Com.Beldarex.ITJGetCurrencyBalanceListenerInvoker, Beldarex.Net")]
		void OnGetCurrencyBalanceResponseFailure (string p0);

	} // com.beldarex.TJGetCurrencyBalanceListener
}
