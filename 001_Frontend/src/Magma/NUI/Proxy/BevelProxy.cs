namespace Magma.NUI.Proxy
{
    /// <summary>
    /// Proxy of bevel node.
    /// </summary>
    public class BevelProxy : BitmapProxy //Bevel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BevelProxy"/> class.
        /// </summary>
        /// <param name="_proxyFactory">The ProxyFactory the returned instancec will reside.</param>
        /// <param name="nodePath">The HOT location of the proxy node.</param>
        internal BevelProxy(ProxyFactory _proxyFactory, string nodePath) : base(_proxyFactory, nodePath, NodeType.Bevel)
        {}
    }
}
