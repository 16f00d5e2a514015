namespace Magma.NUI.Proxy
{
    /// <summary>
    /// Proxy of pie node.
    /// </summary>
    public class PieProxy : BitmapProxy //Pie
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PieProxy"/> class.
        /// </summary>
        /// <param name="_proxyFactory">The ProxyFactory the returned instancec will reside.</param>
        /// <param name="nodePath">The HOT location of the proxy node.</param>
        internal PieProxy(ProxyFactory _proxyFactory, string nodePath) : base(_proxyFactory, nodePath, NodeType.Pie)
        {}
    }
}
