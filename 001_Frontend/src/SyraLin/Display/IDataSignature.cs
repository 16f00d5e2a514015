namespace SyraLin.Display
{
    /// <summary>
    /// Vertex input layout created by IDevice.CreateDataSignature; the device implementation
    /// (OpenGLES2.DataSignature) holds the elements and the stride.
    /// </summary>
    public interface IDataSignature
    {
    }
}
