/*
 * Maps a string key, held by the base class, to one EUnitType.
 */
namespace GameStaticData {
[global::System.Xml.Serialization.XmlTypeAttribute("NPCBaseLayoutTranslation")]
public class MDNPCBaseLayoutTranslation : MDCollectionItem<string>
{
    public EUnitType UnitType;
    
    public MDNPCBaseLayoutTranslation()
    {}
}
}//namespace GameStaticData
