/*
 * Links one base ground type to its scene parameters in the XML data.
 */
using GameStaticData.Util;
using System.Xml.Serialization;

namespace GameStaticData
{
	[XmlType("BaseGroundSceneParameter")]
	public class MDBaseGroundSceneParameter : MDCollectionItem<EBaseGroundType>
	{
		public SceneParameter SceneParameter;
	}
}
