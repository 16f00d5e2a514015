/*
 * Defines one mission, keyed by int: its line, alliance targeting, enabled flag, sort order, cycle
 * type, and lists of requirements, conditions and per-level information. The three lists have no
 * initializers, so each is null unless the XML supplies it.
 */
using System.Collections.Generic;

namespace GameStaticData {
[global::System.Xml.Serialization.XmlTypeAttribute("Mission")]
public class MDMission : MDIntCollectionItem
{
    public EMissionLine             MissionLine;
    
    [global::System.ComponentModel.DefaultValueAttribute(false)]
    public bool                     IsTargetAlliance = false;

    [global::System.ComponentModel.DefaultValueAttribute(true)]
    public bool                     IsEnabled = true;
    
    [global::System.ComponentModel.DefaultValueAttribute(0)]
    public int                      UISortOrder;

    [global::System.ComponentModel.DefaultValueAttribute(ECycleType.Daily)]
    public ECycleType               CycleType = ECycleType.Daily;
    
    public List<MDMissionRequirement> Requirements;
    
    public List<MDMissionCondition> Conditions;
    
    public MDCollection<MDMissionLevelInformation> MissionLevelInformations;
    
    public MDMission()
    {
    }
}
}//namespace GameStaticData
