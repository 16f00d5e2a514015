using System.Xml.Serialization;

namespace GameStaticData
{
    [XmlType("UnitBlockingDefinition")]
    public class MDUnitBlockingDefinition : MDIntCollectionItem, IXmlConvertable
    {
        /// <summary>
        /// block rectangle/circle width in centi units (cui)
        /// </summary>
        public double BlockWidth;

        /// <summary>
        /// block rectangle height in centi units (cui)
        /// </summary>
        public double BlockHeight; // height in third-person perspective = Y coordinate in cui

        /// <summary>
        /// Not read from XML; it is derived along with the integer width and height below.
        /// </summary>
        [XmlIgnore] public long IntBlockRadius; // internal
        [XmlIgnore] public long IntBlockWidth; // internal
        [XmlIgnore] public long IntBlockHeight; // internal
    }

    [XmlType("UnitBlockingDefinitionReference")]
    public class MDUnitBlockingDefinitionReference : MDReference<MDUnitBlockingDefinition>
    {
        // no additional properties
    }
}
