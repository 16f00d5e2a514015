using System;
using Android.Runtime;

namespace Com.Beldarex
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.beldarex']/interface[@name='TJEarnedCurrencyListener']"
	[global::Android.Runtime.Register ("com/beldarex/TJEarnedCurrencyListener", "", "Com.Beldarex.ITJEarnedCurrencyListenerInvoker")]
	public interface ITJEarnedCurrencyListener : global::Android.Runtime.IJavaObject {

		// Metadata.xml XPath method reference: path="/api/package[@name='com.beldarex']/interface[@name='TJEarnedCurrencyListener']/method[@name='onEarnedCurrency' and count(parameter)=2 and parameter[1][@type='java.lang.String'] and parameter[2][@type='int']]"
		[Register ("onEarnedCurrency", "(Ljava/lang/String;I)V", "GetOnEarnedCurrency_Ljava_lang_String_IHandler:Com.Beldarex.ITJEarnedCurrencyListenerInvoker, Beldarex.Net")]
		void OnEarnedCurrency (string p0, int p1);

	} // com.beldarex.TJEarnedCurrencyListener
}
