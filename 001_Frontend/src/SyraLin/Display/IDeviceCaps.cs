namespace SyraLin.Display
{
    /// <summary>
    /// Device capabilities for current chip generation
    /// </summary>
    public interface IDeviceCaps
    {
        /// <summary>
        /// Max texture width/height for current device
        /// </summary>
        int MaxTextureSize { get; }
    }
}
