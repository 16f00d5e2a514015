/*
 * Gives a diamond Amount per resource type key. The default of 1 matches the field's initializer.
 */
namespace GameStaticData {
[global::System.Xml.Serialization.XmlTypeAttribute("ResourceRecoverDiamondCost")]
public class MDResourceRecoverDiamondCost : MDCollectionItem<EResourceType>
{
    [global::System.ComponentModel.DefaultValueAttribute(1)]
    public int Amount = 1;
    
    public MDResourceRecoverDiamondCost()
    {}
}
}//namespace GameStaticData
