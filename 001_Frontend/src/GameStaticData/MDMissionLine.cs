/*
 * Describes one mission line keyed by EMissionLine: localized display texts, two icons and an icon
 * type that defaults to Icon.
 */
namespace GameStaticData {
[global::System.Xml.Serialization.XmlTypeAttribute("MissionLine")]
public class MDMissionLine : MDCollectionItem<EMissionLine>
{
    [Localize]
    public string                   DisplayName;

    [Localize]
    public string                   Description;
    
    /// <summary>
    /// DescriptionLong defaults to null. Progress declares "" as its default but has no
    /// initializer, so both start as null on a new instance.
    /// </summary>
    [global::System.ComponentModel.DefaultValueAttribute(null)]
    [Localize()]
    public string                   DescriptionLong;
    
    [global::System.ComponentModel.DefaultValueAttribute("")]
    [Localize()]
    public string                   Progress;

    public string                   Icon;

    public string                   IconCompleted;

    [global::System.ComponentModel.DefaultValueAttribute(EAchievementIconType.Icon)]
    public EAchievementIconType     IconType = EAchievementIconType.Icon;
    
    public MDMissionLine()
    {}
}
}//namespace GameStaticData
