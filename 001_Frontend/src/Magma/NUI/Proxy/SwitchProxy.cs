namespace Magma.NUI.Proxy
{
	/// <summary>
	/// Proxy of switch node.
	/// </summary>
    public class SwitchProxy : GroupProxy
    {
		/// <summary>
		/// Initializes a new instance of the <see cref="SwitchProxy"/> class.
		/// </summary>
		/// <param name="_proxyFactory">The ProxyFactory the returned instancec will reside.</param>
		/// <param name="nodePath">The HOT location of the proxy node.</param>
		internal SwitchProxy(ProxyFactory _proxyFactory, string nodePath)
			: base(_proxyFactory, nodePath, NodeType.Switch)
		{
		}

		/// <summary>
		/// Sets the current index.
		/// </summary>
		/// <value>The current index.</value>
		public int CurrentIndex
		{
			set
			{
				// The index is queued without a range check against the switch's children.
				this.SetProperty("CurrentIndex", value);
			}
		}

		/// <summary>
		/// Sets the current index by child name.
		/// </summary>
		/// <param name="_name">The name.</param>
		public void SetCurrentIndexByChildName(string _name)
		{
			// Selection by child name goes under its own key, so it can be queued beside an index
			// change.
			this.SetProperty("SetCurrentIndexByChildName", _name);
		}

		/// <summary>
		/// Shows the page: the child group named "grp" + the page name.
		/// </summary>
		/// <param name="_page">The page name.</param>
		public void SetPage(string _page)
		{
			SetCurrentIndexByChildName("grp" + _page);
		}
    }
}
