using Android.Runtime;

namespace Com.Beldarex
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.beldarex']/interface[@name='TJConnectListener']"
	[global::Android.Runtime.Register ("com/beldarex/TJConnectListener", "", "Com.Beldarex.ITJConnectListenerInvoker")]
	public interface ITJConnectListener : global::Android.Runtime.IJavaObject {

		// Metadata.xml XPath method reference: path="/api/package[@name='com.beldarex']/interface[@name='TJConnectListener']/method[@name='onConnectFailure' and count(parameter)=0]"
		[Register ("onConnectFailure", "()V", "GetOnConnectFailureHandler:Com.Beldarex.ITJConnectListenerInvoker, Beldarex.Net")]
		void OnConnectFailure ();

		// Metadata.xml XPath method reference: path="/api/package[@name='com.beldarex']/interface[@name='TJConnectListener']/method[@name='onConnectSuccess' and count(parameter)=0]"
		[Register ("onConnectSuccess", "()V", "GetOnConnectSuccessHandler:Com.Beldarex.ITJConnectListenerInvoker, Beldarex.Net")]
		void OnConnectSuccess ();

	} // com.beldarex.TJConnectListener
}
