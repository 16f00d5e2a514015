using SyraLin.Display;
using SyraLin.Draw;


/// <summary>
/// factory used to create new instances of this material type
/// </summary>
public class WOTDefaultMaterialFactory : IMaterialFactory 
{
    //--Methods-------------------------

    // creates new instance of material
    public IMaterial Create(IDevice device)
    {
        // Each call returns a new material with its own pipeline configuration.
        return new WOTDefault(device);
    }

    // material name
    public string Name { get { return "WOTDefault"; } }
}
