/*
 * Describes one scan setting keyed by EScanSetting: the item it uses, localized texts that default
 * to null, and per-level information keyed by int.
 */
namespace GameStaticData {
[global::System.Xml.Serialization.XmlTypeAttribute("ScanSetting")]
public class MDScanSetting : MDCollectionItem<EScanSetting>
{
    public MDItemReference Item;

    [global::System.ComponentModel.DefaultValueAttribute(null)]
    [Localize]
    public string DisplayName;

    [global::System.ComponentModel.DefaultValueAttribute(null)]
    [Localize()]
    public string ButtonText;

    [global::System.ComponentModel.DefaultValueAttribute(null)]
    [Localize()]
    public string SaleText;

    [global::System.ComponentModel.DefaultValueAttribute(null)]
    [Localize()]
    public string Description;

    [global::System.ComponentModel.DefaultValueAttribute(null)]
    [Localize()]
    public string DescriptionShort;
    
    /// <summary>
    /// Starts as an empty collection, so an entry with no levels reads as empty rather than null.
    /// </summary>
    public MDCollection<MDScanSettingLevelInformation> LevelInformation = new MDCollection<MDScanSettingLevelInformation>();
    
    public MDScanSetting()
    {}
}
}//namespace GameStaticData
