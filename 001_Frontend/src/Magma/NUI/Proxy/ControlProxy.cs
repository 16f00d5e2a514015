namespace Magma.NUI.Proxy
{
    /// <summary>
    /// Base proxy of control nodes.
    /// </summary>
    public abstract class ControlProxy : GroupProxy
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ControlProxy"/> class.
        /// </summary>
        /// <param name="_proxyFactory">The ProxyFactory the returned instancec will reside.</param>
        /// <param name="nodePath">The HOT location of the proxy node.</param>
        /// <param name="_nodeType">Type of the node.</param>
        internal ControlProxy(ProxyFactory _proxyFactory, string nodePath, NodeType _nodeType) : base(_proxyFactory, nodePath, _nodeType)
        {
        }

        /// <summary>
        /// Sets a value indicating whether this control is enabled.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        public bool Enabled
        {
            set
            {
                // The value is only queued under the key "Enabled". Controls derived from this
                // class all share this key.
                this.SetProperty("Enabled", value);
            }
        }
    }
}
