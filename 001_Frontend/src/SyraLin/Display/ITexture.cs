namespace SyraLin.Display
{
    /// <summary>
    /// Texture resource. Allows writing and reading of staging textures, attaching samplers and updating regions.
    /// </summary>
    public interface ITexture2D : ITexture
    {
        /// <summary>
        /// Recreates the texture from a new description.
        /// </summary>
        void Reset(Texture2DDescription description);
    }

    public interface ITexture : IResource
    {
        /// <summary>
        /// Write-only. Sets the sampler used when this texture is sampled.
        /// </summary>
        ISampler Sampler { set; }

        /// <summary>
        /// The handler is called after a reset to restore the texture's contents.
        /// </summary>
        void SetAutoResetHandler(AfterReset handler);
    } 
}
