/*
 * Named factory that creates an IMaterial for a given device.
 */
using SyraLin.Display;

namespace SyraLin.Draw
{
    public interface IMaterialFactory
    {
        IMaterial Create(IDevice device);

        string Name { get; }
    }
}
