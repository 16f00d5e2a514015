/*
 * Holds commerce data: the starter pack item id and two purchase lists with integer ids. One list
 * holds storage items with resource and coolant amounts, price, level requirement and icons. The
 * other holds additional builder items with amount, price and level requirement.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace GameStaticData
{
    [XmlType("ResourceBuildingStorageItem")]
    public class MDResourceBuildingStorageItem : MDIntCollectionItem
    {
        [Localize]
        public String DisplayName;

        public Int32 Amount;
        public Int32 CoolantStorage;
        public Int32 Price;

        [DefaultValue(0)]
        public Int32 LevelRequirement;

        public String Icon;
        public String CoolantIcon;
    }

    [XmlType("AdditionalBuilderItem")]
    public class MDItemAdditionalBuilder : MDIntCollectionItem
    {
        public Int32 Amount;
        public Int32 Price;

        [DefaultValue(0)]
        public Int32 LevelRequirement;
    }

    [XmlType("Commerce")]
    public class MDCommerce
    {
        /// <summary>
        /// The initializer matches the serializer default, so the id is only written when it
        /// differs from StarterPack.
        /// </summary>
        [DefaultValue("StarterPack")]
        public String StarterPackItemId = "StarterPack";
        public MDCollection<MDResourceBuildingStorageItem> ResourceBuildingStorageItems = new MDCollection<MDResourceBuildingStorageItem>();
        public MDCollection<MDItemAdditionalBuilder> ItemAdditionalBuilder = new MDCollection<MDItemAdditionalBuilder>();
    }
}
