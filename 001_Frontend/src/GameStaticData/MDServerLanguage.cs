/*
 * Pairs a ShortName with a localized Name, which MDGlobals uses when no client language shares
 * that ShortName.
 */
namespace GameStaticData {
[global::System.Xml.Serialization.XmlTypeAttribute("ServerLanguage")]
public class MDServerLanguage
{
    public string ShortName;
    
    [Localize]
    public string Name;
    
    public MDServerLanguage()
    {}
}
}//namespace GameStaticData
