using SyraLin.Display;


/// <summary>
/// Activates the IWOTDefault pipeline.
/// When you see compile errors for this class, you need to rebuild the project using the Build command.
/// </summary>
public static class WOTDefaultPipelineActivator
{
	/// <summary>
	/// Registers the factory that the name "WOTDefault" in the material constructor must resolve
	/// to.
	/// </summary>
	public static void Activte(IDevice device)
	{
        switch (device.DeviceAPI)
        {
			default                                     : device.RegisterPipelineConfiguration(new WOTDefaultFactory()); break;
        }
    }
}
