namespace Magma.NUI.Proxy
{
	/// <summary>
	/// Proxy of slider node.
	/// </summary>
    public class SliderProxy : GroupProxy
    {
		/// <summary>
		/// Initializes a new instance of the <see cref="SliderProxy"/> class.
		/// </summary>
		/// <param name="_proxyFactory">The ProxyFactory the returned instancec will reside.</param>
		/// <param name="nodePath">The HOT location of the proxy node.</param>
		internal SliderProxy(ProxyFactory _proxyFactory, string nodePath)
			: base(_proxyFactory, nodePath, NodeType.Slider)
		{
		}

		/// <summary>
		/// Sets the value.
		/// </summary>
		/// <value>The value.</value>
		public int Value
		{
			set
			{
				// The value is queued alone. No check against Maximum is made here.
				this.SetProperty("Value", value);
			}
		}

		/// <summary>
		/// Sets the maximum.
		/// </summary>
		/// <value>The maximum.</value>
		public int Maximum
		{
			set
			{
				this.SetProperty("Maximum", value);
			}
		}
    }
}
