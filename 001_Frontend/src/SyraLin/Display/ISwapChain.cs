using System;

namespace SyraLin.Display
{
    /// <summary>
    /// Raised with the swap chain, for example through OnReady.
    /// </summary>
    public delegate void SwapChainEvent(ISwapChain swapChain);

    /// <summary>
    /// Per-frame update callback, called with the swap chain and the context to draw with.
    /// </summary>
    public delegate void UpdateSwapChain(ISwapChain swapChain, IDeviceContext context);

    /// <summary>
    /// Interface for a viewport of current rendering context. Viewport defines area, in which NUI can draw.
    /// </summary>
    public interface ISwapChain : IDisposable
    {
        /// <summary>
        /// Platform view object the swap chain presents into. The type depends on the backend.
        /// </summary>
        object DisplayControl { get; }
        IDevice Device { get; }
        /// <summary>
        /// Sets the interval between updates.
        /// </summary>
        void SetUpdateInterval(int interval);
        /// <summary>
        /// factor scales the display brightness.
        /// </summary>
        void SetBrightness(float factor);
        void SetKeepLightOn(bool value);
        void SetUpdateHandler(UpdateSwapChain handler);
        event SwapChainEvent OnReady;

        /// <summary>
        /// Defines the width of the viewport, in backend dependent units.
        /// </summary>
        int Width { get; }
        /// <summary>
        /// Defines the height of the viewport, in backend dependent units.
        /// </summary>
        int Height { get; }
        /// <summary>
        /// Width and Height are pixels. Divide by DPI to get inches, for example 1080 / 480 = 2.25.
        /// </summary>
        float HorizontalDPI { get; }
        float VerticalDPI { get; }

        /// <summary>
        /// Targets for IDeviceContext.SetRenderTarget and SetDepthStencil.
        /// </summary>
        ITexture BackBufferTexture { get; }
        ITexture DepthStencilTexture { get; }
    }
}
