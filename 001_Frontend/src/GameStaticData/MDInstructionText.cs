/*
 * Holds one localized instruction line, keyed by int, and the guide character who speaks it.
 */
namespace GameStaticData {
[global::System.Xml.Serialization.XmlTypeAttribute("InstructionText")]
public class MDInstructionText : MDIntCollectionItem
{
    /// <summary>
    /// DefaultValue("") only stops the serializer from writing an empty string. With no
    /// initializer, a new instance holds null.
    /// </summary>
    [global::System.ComponentModel.DefaultValueAttribute("")]
    [Localize()]
    public string                   Instruction;
    
    [global::System.ComponentModel.DefaultValueAttribute(EGuideCharacter.Mentor)]
    public EGuideCharacter          Character = EGuideCharacter.Mentor;
    
    public enum EGuideCharacter
    {
        Mentor,
        AssaultSquad,
        Grenadier,
        Nemesis,
    }
    
    public MDInstructionText()
    {
    }
}
}//namespace GameStaticData
