namespace Magma.NUI.Proxy
{
    /// <summary>
    /// Proxy of choice node.
    /// </summary>
    public class ChoiceProxy : ButtonProxy
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ChoiceProxy"/> class.
        /// </summary>
        /// <param name="_proxyFactory">The ProxyFactory the returned instancec will reside.</param>
        /// <param name="nodePath">The HOT location of the proxy node.</param>
        internal ChoiceProxy(ProxyFactory _proxyFactory, string nodePath) : base(_proxyFactory, nodePath, NodeType.Choice)
        { }
    }
}
