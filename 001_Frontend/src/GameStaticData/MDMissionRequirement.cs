/*
 * Base for mission requirements. Each subclass passes its EMissionRequirement to the protected
 * constructor, and that tag is kept out of XML.
 */
namespace GameStaticData {
public class MDMissionRequirement
{
    [global::System.Xml.Serialization.XmlIgnoreAttribute()]
    public EMissionRequirement  MissionRequirement;
    
    
    protected MDMissionRequirement(EMissionRequirement _eMissionRequirement)
    {
        MissionRequirement = _eMissionRequirement;
    }
}
}//namespace GameStaticData
