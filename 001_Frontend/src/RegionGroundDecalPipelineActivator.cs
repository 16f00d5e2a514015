using SyraLin.Display;


/// <summary>
/// Activates the IRegionGroundDecal pipeline.
/// When you see compile errors for this class, you need to rebuild the project using the Build command.
/// </summary>
public static class RegionGroundDecalPipelineActivator
{
	/// <summary>
	/// Registers the region ground decal factory for every device API through the default case.
	/// </summary>
	public static void Activte(IDevice device)
	{
        switch (device.DeviceAPI)
        {
			default                                     : device.RegisterPipelineConfiguration(new RegionGroundDecalFactory()); break;
        }
    }
}
