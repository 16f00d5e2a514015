using System;
using System.Linq;

namespace Magma.NUI.Proxy
{
    /// <summary>
    /// Proxy of bitmap node.
    /// </summary>
    public class BitmapProxy : VisualProxy //Bitmap
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BitmapProxy"/> class.
        /// </summary>
        /// <param name="_proxyFactory">The ProxyFactory the returned instancec will reside.</param>
        /// <param name="nodePath">The HOT location of the proxy node.</param>
        internal BitmapProxy(ProxyFactory _proxyFactory, string nodePath) : base(_proxyFactory, nodePath, NodeType.Bitmap)
        {}

        /// <summary>
        /// Initializes a new instance of the <see cref="BitmapProxy"/> class. as a child class
        /// </summary>
        /// <param name="_proxyFactory">The ProxyFactory the returned instancec will reside.</param>
        /// <param name="nodePath">The HOT location of the proxy node.</param>
        /// <param name="_nodeType">Type of the _node.</param>
        internal BitmapProxy(ProxyFactory _proxyFactory, string nodePath, NodeType _nodeType = NodeType.Bitmap) : base(_proxyFactory, nodePath, _nodeType)
        {}
        
        /// <summary>
        /// Sets the texture from a file
        /// </summary>
        /// <value>The texture's file name.</value>
        public string Texture
        {
            set
            {
                // The file name is queued as given and is not checked here.
                this.SetProperty("Texture", value);
            }
        }

        /// <summary>
        /// Sets the width of the texture
        /// </summary>
        /// <value>The width.</value>
        public TextureMeasure TextureWidth
        {
            set
            {
                // Like every proxy setter, this only records the value. Nothing reaches the node
                // until the factory sends its pending proxies.
                this.SetProperty("TextureWidth", value);
            }
        }
    }
}
