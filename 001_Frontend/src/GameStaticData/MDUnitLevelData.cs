/*
 * Holds one level of a unit type's XML-loaded stats: hitpoints, research time, a loot reward, and
 * build and research resource costs, each cost collection grouped by resource type.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace GameStaticData
{
    [XmlType("UnitLevelData")]
    public class MDUnitLevelData : MDIntCollectionItem
    {
        //
        // Accessors

        /// <summary>
        /// hitpoints of the unit type
        /// </summary>
        [DefaultValue(0.0)]
        public double Hitpoints;

        /// <summary>
        /// The initializer and DefaultValue both hold -1. When the element is left out of the XML,
        /// the field keeps -1.
        /// </summary>
        [DefaultValue(-1)]
        public int ResearchTimeSeconds = -1;

        public MDResourceAmount LootReward;

        public MDCollection<EResourceType, MDResourceAmount> BuildResourceRequirements = new MDCollection<EResourceType, MDResourceAmount>();
        public MDCollection<EResourceType, MDResourceAmount> ResearchResourceRequirements = new MDCollection<EResourceType, MDResourceAmount>();
    }
}
