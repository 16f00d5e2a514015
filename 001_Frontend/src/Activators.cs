/*
 * Registers five render pipeline kinds with a display device: billboards, stateful particles,
 * stateless particles, trails and UI meshes. Each static class has one Activte method that builds
 * its factory and passes it to the device through RegisterPipelineConfiguration.
 */
using SyraLin.Display.OpenGLES2;
using SyraLin.Display.OpenGLES2.StatelessParticles;

public static class BillboardPipelineActivator
{
    public static void Activte(SyraLin.Display.IDevice device)
    {
        var deviceAPI = device.DeviceAPI;

        // A new factory is made on every call and given to the device. These classes hold no
        // state, so nothing here records whether a device already has this pipeline.
        var factory = new BillboardFactory();

        device.RegisterPipelineConfiguration(factory);
    }
}

public static class StatefullParticlePipelineActivator
{
    public static void Activte(SyraLin.Display.IDevice device)
    {
        var deviceAPI = device.DeviceAPI;

        var factory = new StatefullParticleFactory();

        device.RegisterPipelineConfiguration(factory);
    }
}

public static class StatelessParticlePipelineActivator
{
    public static void Activte(SyraLin.Display.IDevice device)
    {
        var deviceAPI = device.DeviceAPI;

        var factory = new StatelessParticleFactory();

        device.RegisterPipelineConfiguration(factory);
    }
}

public static class TrailPipelineActivator
{
    public static void Activte(SyraLin.Display.IDevice device)
    {
        var deviceAPI = device.DeviceAPI;

        var factory = new TrailFactory();

        device.RegisterPipelineConfiguration(factory);
    }
}

public static class UIMeshPipelineActivator
{
    public static void Activte(SyraLin.Display.IDevice device)
    {
        var deviceAPI = device.DeviceAPI;

        var factory = new UIMeshFactory();

        device.RegisterPipelineConfiguration(factory);
    }
}
