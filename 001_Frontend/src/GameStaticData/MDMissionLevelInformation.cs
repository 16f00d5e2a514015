/*
 * Holds one mission level's reward resource and its recover costs keyed by resource type. Both are
 * null unless the data sets them, so callers must handle a missing reward or cost collection.
 */
namespace GameStaticData {
[global::System.Xml.Serialization.XmlTypeAttribute("MissionLevelInformation")]
public class MDMissionLevelInformation : MDIntCollectionItem
{
    [global::System.ComponentModel.DefaultValueAttribute(null)]
    public MDResourceAmount                            RewardResource;

    [global::System.ComponentModel.DefaultValueAttribute(null)]
    public MDCollection<EResourceType, MDResourceAmount> RecoverCosts;

    public MDMissionLevelInformation()
    {}
}
}//namespace GameStaticData
