using System;
using System.Globalization;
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

        /// <summary>
        /// Sets the shown part of the texture as "x|y|width|height" in texture pixels.
        /// </summary>
        /// <value>The rect, for example "0|0|70|70".</value>
        public string TextureUvRect
        {
            set
            {
                // Queued as the bitmap's own offset and size keys, each in pixel units.
                float[] rect = value.Split('|').Select(_s => float.Parse(_s, CultureInfo.InvariantCulture)).ToArray();
                this.SetProperty("OffsetX", new TextureMeasure { Unit = TextureUnit.Pixel, Count = rect[0] });
                this.SetProperty("OffsetY", new TextureMeasure { Unit = TextureUnit.Pixel, Count = rect[1] });
                this.SetProperty("TextureWidth", new TextureMeasure { Unit = TextureUnit.Pixel, Count = rect[2] });
                this.SetProperty("TextureHeight", new TextureMeasure { Unit = TextureUnit.Pixel, Count = rect[3] });
            }
        }
    }
}
