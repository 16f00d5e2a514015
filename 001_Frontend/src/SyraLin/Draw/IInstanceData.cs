namespace SyraLin.Draw
{
    /// <summary>
    /// Used for passing global and FX related instance data to mesh Draw command
    /// </summary>
    public interface IInstanceData
    {
        /// <summary>
        /// Values are stored boxed by slot. Resolve the slot once through GetSlotByTag and reuse
        /// it.
        /// </summary>
        object GetValue(int slot);
        void SetValue(int slot, object value);

        int GetSlotByTag(uint tag);
    }
}
