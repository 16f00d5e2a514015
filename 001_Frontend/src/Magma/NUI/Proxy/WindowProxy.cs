using System.ComponentModel;


namespace Magma.NUI.Proxy
{
	/// <summary>
	/// Proxy of window node.
	/// </summary>
    public class WindowProxy : GroupProxy
    {
		/// <summary>
		/// Initializes a new instance of the <see cref="WindowProxy"/> class.
		/// </summary>
		/// <param name="_proxyFactory">The ProxyFactory the returned instancec will reside.</param>
		/// <param name="nodePath">The HOT location of the proxy node.</param>
		internal WindowProxy(ProxyFactory _proxyFactory, string nodePath)
			: base(_proxyFactory, nodePath, NodeType.Window)
		{
		}

		/// <summary>
		/// Sets a value indicating whether this instance is opened.
		/// </summary>
		/// <value><c>true</c> if this instance is opened; otherwise, <c>false</c>.</value>
		[Browsable(false)]
		public bool IsOpened
		{
			set
			{
				// This property can only be set. The open state cannot be read back from the
				// proxy.
				this.SetProperty("IsOpened", value);
			}
		}

		/// <summary>
		/// Sends the size changed event.
		/// </summary>
		public void SendSizeChangedEvent()
		{
			// The size-changed event is queued as a command with an empty payload.
			this.SetProperty("SendSizeChangedEvent", "");
		}
    }
}
