using SyraLin.Display;


/// <summary>
/// Activates the IRegionNewGround pipeline.
/// When you see compile errors for this class, you need to rebuild the project using the Build command.
/// </summary>
public static class RegionNewGroundPipelineActivator
{
	/// <summary>
	/// Registers the region new ground factory for every device API through the default case.
	/// </summary>
	public static void Activte(IDevice device)
	{
        switch (device.DeviceAPI)
        {
			default                                     : device.RegisterPipelineConfiguration(new RegionNewGroundFactory()); break;
        }
    }
}
