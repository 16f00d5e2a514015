/*
 * Adds no fields; its key is an EBuildingShape held by the base class.
 */
namespace GameStaticData {
[global::System.Xml.Serialization.XmlTypeAttribute("GuideEffect")]
public class MDGuideEffectPaths : MDCollectionItem<EBuildingShape>
{
    public MDGuideEffectPaths()
    {
    }
}
}//namespace GameStaticData
