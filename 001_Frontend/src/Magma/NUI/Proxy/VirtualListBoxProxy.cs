namespace Magma.NUI.Proxy
{
    /// <summary>
    /// Proxy of virtual list box node
    /// </summary>
    public class VirtualListBoxProxy : GroupProxy
    {
        /// <summary>
        /// This proxy adds no settable properties. Only the common ones it inherits can be set.
        /// </summary>
        internal VirtualListBoxProxy(ProxyFactory _proxyFactory, string nodePath) : base(_proxyFactory, nodePath, NodeType.VirtualListBox)
        {}
    }
}
