/*
 * Exposes a name; IDevice.RegisterPipelineConfiguration accepts instances of this interface.
 */
namespace SyraLin.Display
{
    public interface IPipelineFactory
    {
        string Name { get; }
    }
}
