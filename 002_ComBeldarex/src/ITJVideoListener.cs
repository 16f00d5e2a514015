using Android.Runtime;

namespace Com.Beldarex {
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.beldarex']/interface[@name='TJVideoListener']"
	[Register ("com/beldarex/TJVideoListener", "", "Com.Beldarex.ITJVideoListenerInvoker")]
	public interface ITJVideoListener : IJavaObject {

		// Metadata.xml XPath method reference: path="/api/package[@name='com.beldarex']/interface[@name='TJVideoListener']/method[@name='onVideoComplete' and count(parameter)=0]"
		[Register ("onVideoComplete", "()V", "GetOnVideoCompleteHandler:Com.Beldarex.ITJVideoListenerInvoker, Beldarex.Net")]
		void OnVideoComplete ();

		// Metadata.xml XPath method reference: path="/api/package[@name='com.beldarex']/interface[@name='TJVideoListener']/method[@name='onVideoError' and count(parameter)=1 and parameter[1][@type='int']]"
		[Register ("onVideoError", "(I)V", "GetOnVideoError_IHandler:Com.Beldarex.ITJVideoListenerInvoker, Beldarex.Net")]
		void OnVideoError (int p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.beldarex']/interface[@name='TJVideoListener']/method[@name='onVideoStart' and count(parameter)=0]"
		[Register ("onVideoStart", "()V", "GetOnVideoStartHandler:Com.Beldarex.ITJVideoListenerInvoker, Beldarex.Net")]
		void OnVideoStart ();

	}
}
