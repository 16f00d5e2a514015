using OpenTK.Graphics.ES20;

namespace SyraLin.Display.OpenGLES2
{
    /// <summary>
    /// Caps are read from the device on each access, not cached here.
    /// </summary>
    internal class DeviceCaps : IDeviceCaps
    {
        #region Fields & constructors

        private Device m_Device;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceCaps"/> class.
        /// </summary>
        /// <param name="device">The device.</param>
        public DeviceCaps(Device device)
        {
            m_Device = device;
        }

        #endregion

        #region IDeviceCaps Members

        /// <summary>
        /// Gets the maximal width and height of a texture.
        /// </summary>
        /// <value>The maximal width and height of a texture.</value>
        public int MaxTextureSize
        {
            get { return m_Device.MaxTextureSize; }
        }

        #endregion
    }
}
