namespace SyraLin.Display
{
    /// <summary>
    /// Device adapter
    /// </summary>
    public interface IAdapter
    {
        /// <summary>
        /// Instantiate render device, which can be used to create swap chains and texture resources
        /// </summary>
        IDevice CreateDevice();
    }
}
