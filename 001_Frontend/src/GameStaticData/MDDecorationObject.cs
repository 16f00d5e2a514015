/*
 * Decoration entry with an int id, a decoration type and a mesh reference.
 */
using System.Xml.Serialization;

namespace GameStaticData
{
	[XmlType("DecorationObject")]
	public class MDDecorationObject : MDIntCollectionItem
	{
		public EDecorationType DecorationType;
		public MDAssetReference Mesh;
    }
}
