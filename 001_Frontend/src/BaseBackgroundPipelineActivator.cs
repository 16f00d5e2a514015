using SyraLin.Display;


/// <summary>
/// Activates the IBaseBackground pipeline.
/// When you see compile errors for this class, you need to rebuild the project using the Build command.
/// </summary>
public static class BaseBackgroundPipelineActivator
{
	/// <summary>
	/// Registers the factory for every device API; the switch has only a default case.
	/// </summary>
	public static void Activte(IDevice device)
	{
        switch (device.DeviceAPI)
        {
			// One factory instance per registration holds the compiled shaders for all its
			// instances.
			default                                     : device.RegisterPipelineConfiguration(new BaseBackgroundFactory()); break;
        }
    }
}
