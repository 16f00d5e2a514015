/*
 * Names one client language four ways. MDGlobals matches entries by Locale or ShortName and
 * returns their NativeName or EnglishName.
 */
namespace GameStaticData {
[global::System.Xml.Serialization.XmlTypeAttribute("ClientLanguage")]
public class MDClientLanguage
{
    public string Locale;

    public string ShortName;
    
    [Localize]
    public string EnglishName;
    
    public string NativeName;
    
    public MDClientLanguage()
    {}
}
}//namespace GameStaticData
