/*
 * Holds a pair of integer X and Y offsets read as XML attributes.
 */
using System;
using System.Xml.Serialization;

namespace GameStaticData
{
    [XmlType("NewbieBossData")]
    public class MDNewbieBossData
    {
        [XmlAttribute]
        public Int32 OffsetX;

        [XmlAttribute]
        public Int32 OffsetY;
    }
}
