using System.Collections.Generic;
using System.ComponentModel;
using Magma.NUI.Theme;


namespace Magma.NUI.Proxy
{
	/// <summary>
	/// Proxy of list box node.
	/// </summary>
    public class ListBoxProxy : GroupProxy
    {
		/// <summary>
		/// Initializes a new instance of the <see cref="ListBoxProxy"/> class.
		/// </summary>
		/// <param name="_proxyFactory">The ProxyFactory the returned instancec will reside.</param>
		/// <param name="nodePath">The HOT location of the proxy node.</param>
		internal ListBoxProxy(ProxyFactory _proxyFactory, string nodePath) : base(_proxyFactory, nodePath, NodeType.ListBox)
		{ }

		/// <summary>
		/// Sets the children.
		/// </summary>
		/// <value>The children.</value>
		public List<ListBoxChild> Children
		{
			set
			{
				// The list reference itself is queued, so changing the list before the factory
				// sends may change what is sent.
				this.SetProperty("Children", value);
			}
		}

		/// <summary>
		/// Scrolls to child.
		/// </summary>
		/// <param name="_iChildIndex">Index of the child.</param>
		[Browsable(false)]
		public void ScrollToChild(int _iChildIndex)
		{
			// A method is used here instead of a property, so scrolling is queued as a one-off
			// command under its own key.
			this.SetProperty("ScrollToChild", _iChildIndex);
		}
    }
}
