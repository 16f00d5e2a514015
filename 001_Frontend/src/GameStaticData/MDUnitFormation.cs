/*
 * Lists position offsets for one formation type. XmlArrayItem writes each entry as an Offset
 * element inside the Offsets element, and the list starts empty.
 */
using System.Collections.Generic;

namespace GameStaticData {
[global::System.Xml.Serialization.XmlTypeAttribute("UnitFormation")]
public class MDUnitFormation : MDCollectionItem<EUnitFormationType>
{
    [global::System.Xml.Serialization.XmlArrayItemAttribute("Offset")]
    public List<GameStaticData.Util.MDVector3> Offsets = new List<GameStaticData.Util.MDVector3>();
    
    public MDUnitFormation()
    {
    }
}
}//namespace GameStaticData
