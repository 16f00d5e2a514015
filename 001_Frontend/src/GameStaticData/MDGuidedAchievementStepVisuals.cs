/*
 * Pairs a display name with instruction texts. The collection starts empty, while DisplayName
 * stays null unless the data sets it.
 */
namespace GameStaticData {
[global::System.Xml.Serialization.XmlTypeAttribute("GuidedAchievementStepVisuals")]
public class MDGuidedAchievementStepVisuals
{
    public string DisplayName;

    public MDCollection<MDInstructionText> InstructionTexts = new MDCollection<MDInstructionText>();

    public MDGuidedAchievementStepVisuals()
    {
    }
}
}//namespace GameStaticData
