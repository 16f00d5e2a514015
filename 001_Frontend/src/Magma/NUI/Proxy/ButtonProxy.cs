namespace Magma.NUI.Proxy
{
    /// <summary>
    /// Proxy of button node.
    /// </summary>
    public class ButtonProxy : ControlProxy
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ButtonProxy"/> class.
        /// </summary>
        /// <param name="_proxyFactory">The ProxyFactory the returned instancec will reside.</param>
        /// <param name="nodePath">The HOT location of the proxy node.</param>
        internal ButtonProxy(ProxyFactory _proxyFactory, string nodePath) : base(_proxyFactory, nodePath, NodeType.Button)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ButtonProxy"/> class for child type.
        /// </summary>
        /// <param name="_proxyFactory">The ProxyFactory the returned instancec will reside.</param>
        /// <param name="nodePath">The path of node.</param>
        /// <param name="_nodeType">Node type of childs</param>
        internal ButtonProxy(ProxyFactory _proxyFactory, string nodePath, NodeType _nodeType = NodeType.Button) : base(_proxyFactory, nodePath, _nodeType)
        {
        }
    }
}
