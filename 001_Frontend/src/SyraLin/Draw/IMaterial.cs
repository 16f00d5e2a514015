using SyraLin.Display;
using SyraLin.Math;

namespace SyraLin.Draw
{
    public interface IMaterial
    {
        /// <returns>False when pipeline is is invalid</returns>
        bool Apply(uint renderPassKey, IDeviceContext deviceContext, IInstanceData[] instanceData, CoordinateSystem position);

        /// <summary>
        /// Slots come from GetTextureSlotByHash.
        /// </summary>
        void SetTexture(int slot, ITexture texture);

        /// <summary>
        /// tag is a hash. The value is boxed.
        /// </summary>
        void SetByHashId(uint tag, object value);

        int GetTextureSlotByHash(uint tag);

        /// <summary>
        /// Creates fully independent copy of itself. Should be called from main thread as
        /// it may need to create new resources! Resources passed in input should be still
        /// usable in clone - such as the device, textures and mesh.
        /// </summary>
        IMaterial Clone(ResourceManager manager);
    }
}
