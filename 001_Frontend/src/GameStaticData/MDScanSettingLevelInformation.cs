/*
 * Lists one scan level's resource costs, keyed by resource type. The collection starts empty, so a
 * level with no costs reads as empty.
 */
namespace GameStaticData {
[global::System.Xml.Serialization.XmlTypeAttribute("ScanSettingLevelInformation")]
public class MDScanSettingLevelInformation : MDIntCollectionItem
{
    public MDCollection<EResourceType, MDResourceAmount> ResourceCosts = new MDCollection<EResourceType, MDResourceAmount>();
    
    public MDScanSettingLevelInformation()
    {}
}
}//namespace GameStaticData
