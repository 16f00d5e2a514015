/*
 * Has no fields; it only gives the Row XML name a type with a parameterless constructor.
 */
namespace GameStaticData {
[global::System.Xml.Serialization.XmlTypeAttribute("Row")]
public class MDNPCBaseLayoutRow
{
    public MDNPCBaseLayoutRow()
    {}
}
}//namespace GameStaticData
