/*
 * Describes researchable technologies loaded through XmlSerializer. Each MDTech holds data for
 * each level, listing prerequisite techs and resource costs. Each prerequisite is an
 * MDTechRequirement that references a tech and a level.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace GameStaticData
{
    [XmlType("TechLevelData")]
    public class MDTechLevelData : MDIntCollectionItem
    {
        public List<MDTechRequirement> TechRequirements = new List<MDTechRequirement>();
        
        public MDCollection<EResourceType, MDResourceAmount> ResearchResourceRequirements = new MDCollection<EResourceType, MDResourceAmount>();
    }

    [XmlType("Tech")]
    public class MDTech : MDIntCollectionItem
    {
        public MDCollection<MDTechLevelData> LevelInformation = new MDCollection<MDTechLevelData>();
    }

    [XmlType("TechRequirement")]
    public class MDTechRequirement : MDReference<MDTech>
    {
        /// <summary>
        /// Written as an XML attribute and left out when it equals 0.
        /// </summary>
        [XmlAttribute, DefaultValue(0)]
        public int Level;
    }
}
