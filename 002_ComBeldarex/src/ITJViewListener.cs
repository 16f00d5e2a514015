using Android.Runtime;

namespace Com.Beldarex {
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.beldarex']/interface[@name='TJViewListener']"
	[Register ("com/beldarex/TJViewListener", "", "Com.Beldarex.ITJViewListenerInvoker")]
	public interface ITJViewListener : IJavaObject {

		// Metadata.xml XPath method reference: path="/api/package[@name='com.beldarex']/interface[@name='TJViewListener']/method[@name='onViewDidClose' and count(parameter)=1 and parameter[1][@type='int']]"
		[Register ("onViewDidClose", "(I)V", "GetOnViewDidClose_IHandler:Com.Beldarex.ITJViewListenerInvoker, Beldarex.Net")]
		void OnViewDidClose (int p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.beldarex']/interface[@name='TJViewListener']/method[@name='onViewDidOpen' and count(parameter)=1 and parameter[1][@type='int']]"
		[Register ("onViewDidOpen", "(I)V", "GetOnViewDidOpen_IHandler:Com.Beldarex.ITJViewListenerInvoker, Beldarex.Net")]
		void OnViewDidOpen (int p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.beldarex']/interface[@name='TJViewListener']/method[@name='onViewWillClose' and count(parameter)=1 and parameter[1][@type='int']]"
		[Register ("onViewWillClose", "(I)V", "GetOnViewWillClose_IHandler:Com.Beldarex.ITJViewListenerInvoker, Beldarex.Net")]
		void OnViewWillClose (int p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.beldarex']/interface[@name='TJViewListener']/method[@name='onViewWillOpen' and count(parameter)=1 and parameter[1][@type='int']]"
		[Register ("onViewWillOpen", "(I)V", "GetOnViewWillOpen_IHandler:Com.Beldarex.ITJViewListenerInvoker, Beldarex.Net")]
		void OnViewWillOpen (int p0);

	}
}
