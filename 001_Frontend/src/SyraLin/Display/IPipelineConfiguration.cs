namespace SyraLin.Display
{
    /// <summary>
    /// Pipeline configuration for device context, currently limited access through DeviceContext
    /// </summary>
    public interface IPipelineConfiguration
    {
        /// <summary>
        /// Slot lookups by name. Cache the returned slot and pass it to SetParameter instead of
        /// looking it up again.
        /// </summary>
        int GetTextureSlot(string name);
        int GetParameterSlot(string name);

        /// <summary>
        /// Small inline parameter which can be used for model view or color parameters.
        /// This is generally very fast to access and can be used to reduce ResourceCBs.
        /// </summary>
        void SetParameter(int slot, object value);
    }
}
