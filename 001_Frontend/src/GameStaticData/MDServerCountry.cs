/*
 * Keys a server country by string and holds an int RegionId.
 */
namespace GameStaticData {
[global::System.Xml.Serialization.XmlTypeAttribute("ServerCountry")]
public class MDServerCountry : MDCollectionItem<string>
{
    public int RegionId;
    
    public MDServerCountry()
    {
    }
}
}//namespace GameStaticData
