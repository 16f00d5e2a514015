using System;

namespace SyraLin.Display
{
    /// <summary>
    /// Library available rendering solutions
    /// </summary>
    public enum DeviceAPI
    {
        /// <summary>
        /// The rendering backend behind the device.
        /// </summary>
        DirectX11,
        OpenGLES,
        Metal
    }

    /// <summary>
    /// Device related event handler
    /// </summary>
    public delegate void DeviceEvent(IDevice device);

    /// <summary>
    /// Resource creation and performing rendering events
    /// </summary>
    public interface IDevice
    {
        /// <summary>
        /// Pipelines registered here are lost on Reset and must be registered again from the reset
        /// callbacks.
        /// </summary>
        bool RegisterPipelineConfiguration(IPipelineFactory pipeline);

        /// <summary>
        /// Looks a pipeline up by the factory's Name.
        /// </summary>
        bool HasPipeline(string name);

        /// <summary>
        /// Tells whether the registered pipelines are ready to use.
        /// </summary>
        bool PipelinesReady { get; }

        string DriverInfo { get; }

        string DeviceInfo { get; }

        /// <summary>
        /// Type of extensions based device
        /// </summary>
        DeviceAPI DeviceAPI { get; }
        /// <summary>
        /// Device capabilities
        /// </summary>
        IDeviceCaps Caps { get; }
        /// <summary>
        /// Destroys all device resources and recreate them from scratch.
        /// Be aware that all Map are no longer usable and needs new Map call.
        /// All users of this need to be notified via CleanupResources, which should
        /// call Device.RegisterPipelineConfiguration() to re-register created pipelines.
        /// </summary>
        void Reset();
        /// <summary>
        /// Creates a new swap chain instance.
        /// </summary>
        /// <param name="description"></param>
        /// <returns></returns>
        ISwapChain CreateSwapChain (SwapChainDescription description);
        /// <summary>
        /// Creates new buffer instance, which can be used as Vertex Buffer or as custom buffer in shaders
        /// </summary>
        /// <param name="description">Description of the buffer</param>
        IBuffer CreateBuffer(BufferDescription description);
        /// <summary>
        /// Creates new buffer from data in an array
        /// </summary>
        /// <param name="description">Buffer description</param>
        /// <param name="data">Array of data</param>
        /// <param name="dataOffset">Offset in bytes (optional)</param>
        /// <returns>Buffer resource</returns>
        IBuffer CreateBuffer<T>(BufferDescription description, T[] data = null, int dataOffset = 0) where T : struct;
        /// <summary>
        /// Creates new buffer from pointer data
        /// </summary>
        /// <param name="description">Buffer description</param>
        /// <param name="data">Data pointer</param>
        /// <returns>Buffer resource</returns>
        IBuffer CreateBuffer(BufferDescription description, IntPtr data);
        /// <summary>
        /// Creates new texture instance
        /// </summary>
        /// <param name="description">Texture description</param>
        ITexture2D CreateTexture2D (Texture2DDescription description);
        /// <summary>
        /// Creates 1x1 mipmap texture with empty data. Works for texture atlases only and will raise exception otherwise
        /// </summary>
        /// <returns></returns>
        ITexture2D CreateTexture2D();
        /// <summary>
        /// Creates a sampler instance which can be used for shader custom input linking
        /// </summary>
        ISampler CreateSampler(SamplerDescription description);
        /// <summary>
        /// Allows creation of custom pipeline without HLSL injection.
        /// Usefull for reusing common state combinations or dynamically set full shaders into pipeline.
        /// </summary>
        IPipelineConfiguration CreatePipelineConfiguration(string name);
        /// <summary>
        /// Creates a signature which is used to describe vertex buffer structure.
        /// </summary>
        /// <param name="elements">Array of formatted buffer elements</param>
        /// <param name="stride">The size of each element, including padding</param>
        IDataSignature CreateDataSignature(DataSignatureElement[] elements, int stride);
        /// <summary>
        /// Access to device GPU access. Immediate context can also defer commands
        /// </summary>
        IDeviceContext DirectContext { get; }
        /// <summary>
        /// name is a compression format name, checked against what the device supports.
        /// </summary>
        bool IsCompressionSupported(string name);

        /// <summary>
        /// Called BEFORE resources will reenumerate and recheck device capabilities
        /// you want to dispose all public cached resources such as textures  here to
        /// avoid creation of invalidated resources.
        /// </summary>
        event DeviceEvent OnBeforeReset;

        /// <summary>
        /// Called AFTER resources will reenumerate and recheck device capabilities
        /// and you are suposed to recrete or reload all resources. This is also
        /// init callback after resource is created at least once.
        /// </summary>
        event DeviceEvent OnAfterReset;
    }
}
