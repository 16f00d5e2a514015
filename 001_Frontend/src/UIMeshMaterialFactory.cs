/*
 * Builds a UIMesh material for a device and reports its name as "UIMesh".
 */
using SyraLin;
using SyraLin.Base;
using SyraLin.Display;
using SyraLin.Draw;


public class UIMeshMaterialFactory : IMaterialFactory
{
    public IMaterial Create(IDevice device)
    {
        return new UIMesh(device);
    }
    public string Name
    {
        get { return "UIMesh"; }
    }
}
