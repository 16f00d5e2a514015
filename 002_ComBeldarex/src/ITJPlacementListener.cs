using System;
using Android.Runtime;

namespace Com.Beldarex {
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.beldarex']/interface[@name='TJPlacementListener']"
	[Register ("com/beldarex/TJPlacementListener", "", "Com.Beldarex.ITJPlacementListenerInvoker")]
	public interface ITJPlacementListener : IJavaObject {

		// Metadata.xml XPath method reference: path="/api/package[@name='com.beldarex']/interface[@name='TJPlacementListener']/method[@name='onContentDismiss' and count(parameter)=1 and parameter[1][@type='com.beldarex.TJPlacement']]"
		[Register ("onContentDismiss", "(Lcom/beldarex/TJPlacement;)V", "GetOnContentDismiss_Lcom_beldarex_TJPlacement_Handler:Com.Beldarex.ITJPlacementListenerInvoker, Beldarex.Net")]
		void OnContentDismiss (global::Com.Beldarex.TJPlacement p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.beldarex']/interface[@name='TJPlacementListener']/method[@name='onContentReady' and count(parameter)=1 and parameter[1][@type='com.beldarex.TJPlacement']]"
		[Register ("onContentReady", "(Lcom/beldarex/TJPlacement;)V", "GetOnContentReady_Lcom_beldarex_TJPlacement_Handler:Com.Beldarex.ITJPlacementListenerInvoker, Beldarex.Net")]
		void OnContentReady (global::Com.Beldarex.TJPlacement p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.beldarex']/interface[@name='TJPlacementListener']/method[@name='onContentShow' and count(parameter)=1 and parameter[1][@type='com.beldarex.TJPlacement']]"
		[Register ("onContentShow", "(Lcom/beldarex/TJPlacement;)V", "GetOnContentShow_Lcom_beldarex_TJPlacement_Handler:Com.Beldarex.ITJPlacementListenerInvoker, Beldarex.Net")]
		void OnContentShow (global::Com.Beldarex.TJPlacement p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.beldarex']/interface[@name='TJPlacementListener']/method[@name='onPurchaseRequest' and count(parameter)=3 and parameter[1][@type='com.beldarex.TJPlacement'] and parameter[2][@type='com.beldarex.TJActionRequest'] and parameter[3][@type='java.lang.String']]"
		[Register ("onPurchaseRequest", "(Lcom/beldarex/TJPlacement;Lcom/beldarex/TJActionRequest;Ljava/lang/String;)V", "GetOnPurchaseRequest_Lcom_beldarex_TJPlacement_Lcom_beldarex_TJActionRequest_Ljava_lang_String_Handler:Com.Beldarex.ITJPlacementListenerInvoker, Beldarex.Net")]
		void OnPurchaseRequest (global::Com.Beldarex.TJPlacement p0, global::Com.Beldarex.ITJActionRequest p1, string p2);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.beldarex']/interface[@name='TJPlacementListener']/method[@name='onRequestFailure' and count(parameter)=2 and parameter[1][@type='com.beldarex.TJPlacement'] and parameter[2][@type='com.beldarex.TJError']]"
		[Register ("onRequestFailure", "(Lcom/beldarex/TJPlacement;Lcom/beldarex/TJError;)V", "GetOnRequestFailure_Lcom_beldarex_TJPlacement_Lcom_beldarex_TJError_Handler:Com.Beldarex.ITJPlacementListenerInvoker, Beldarex.Net")]
		void OnRequestFailure (global::Com.Beldarex.TJPlacement p0, global::Com.Beldarex.TJError p1);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.beldarex']/interface[@name='TJPlacementListener']/method[@name='onRequestSuccess' and count(parameter)=1 and parameter[1][@type='com.beldarex.TJPlacement']]"
		[Register ("onRequestSuccess", "(Lcom/beldarex/TJPlacement;)V", "GetOnRequestSuccess_Lcom_beldarex_TJPlacement_Handler:Com.Beldarex.ITJPlacementListenerInvoker, Beldarex.Net")]
		void OnRequestSuccess (global::Com.Beldarex.TJPlacement p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.beldarex']/interface[@name='TJPlacementListener']/method[@name='onRewardRequest' and count(parameter)=4 and parameter[1][@type='com.beldarex.TJPlacement'] and parameter[2][@type='com.beldarex.TJActionRequest'] and parameter[3][@type='java.lang.String'] and parameter[4][@type='int']]"
		[Register ("onRewardRequest", "(Lcom/beldarex/TJPlacement;Lcom/beldarex/TJActionRequest;Ljava/lang/String;I)V", "GetOnRewardRequest_Lcom_beldarex_TJPlacement_Lcom_beldarex_TJActionRequest_Ljava_lang_String_IHandler:Com.Beldarex.ITJPlacementListenerInvoker, Beldarex.Net")]
		void OnRewardRequest (global::Com.Beldarex.TJPlacement p0, global::Com.Beldarex.ITJActionRequest p1, string p2, int p3);

	}
}
