namespace SyraLin.Display
{
    /// <summary>
    /// Texture sampler state created by IDevice.CreateSampler and attached through ITexture.Sampler.
    /// </summary>
    public interface ISampler
    {
    }
}
