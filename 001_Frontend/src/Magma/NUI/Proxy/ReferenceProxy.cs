namespace Magma.NUI.Proxy
{
    /// <summary>
    /// Proxy of reference node.
    /// </summary>
    public class ReferenceProxy : GroupProxy //Reference
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReferenceProxy"/> class.
        /// </summary>
        /// <param name="_proxyFactory">The ProxyFactory the returned instancec will reside.</param>
        /// <param name="nodePath">The HOT location of the proxy node.</param>
        internal ReferenceProxy(ProxyFactory _proxyFactory, string nodePath) : base(_proxyFactory, nodePath, NodeType.Reference)
        {}
    }
}
