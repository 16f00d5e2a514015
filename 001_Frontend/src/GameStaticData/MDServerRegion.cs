/*
 * Keys a server region by int and holds the localized Name that GetServerRegions returns.
 */
namespace GameStaticData {
[global::System.Xml.Serialization.XmlTypeAttribute("ServerRegion")]
public class MDServerRegion : MDCollectionItem<int>
{
    [Localize]
    public string Name;
    
    public MDServerRegion()
    {
    }
}
}//namespace GameStaticData
