/*
 * Maps a building shape key to a ruin asset and a decal file.
 */
using System.Xml.Serialization;

namespace GameStaticData
{
    [XmlType("Ruin")]
    public class MDCombatRuin : MDCollectionItem<EBuildingShape>
    {
        public MDAssetReferenceSimple Asset;

        [ExternalFileReference]
        public string Decal;
    }
}
