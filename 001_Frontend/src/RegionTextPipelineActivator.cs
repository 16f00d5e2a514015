using SyraLin.Display;
using SyraLin.Display.OpenGLES2;


/// <summary>
/// Activates the IRegionText pipeline.
/// When you see compile errors for this class, you need to rebuild the project using the Build command.
/// </summary>
public static class RegionTextPipelineActivator
{
	/// <summary>
	/// Registers the region text factory for every device API through the default case.
	/// </summary>
	public static void Activte(IDevice device)
	{
        switch (device.DeviceAPI)
        {
			default                                     : device.RegisterPipelineConfiguration(new RegionTextFactory()); break;
        }
    }
}
