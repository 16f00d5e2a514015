/*
 * Registers a BATCHUIFactory pipeline configuration on the given device.
 */
using SyraLin.Display;

public static class BatchUIPipelineActivator
{
    public static void Activte(IDevice device)
    {
        var api = device.DeviceAPI;
        device.RegisterPipelineConfiguration(new BATCHUIFactory());
    }
}
