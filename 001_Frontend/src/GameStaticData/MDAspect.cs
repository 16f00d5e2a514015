/*
 * Aspect value keyed by EAspectType; Value, IsPercentage and CalculationGroup are omitted from XML
 * while zero or false.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace GameStaticData
{
	[XmlType("Aspect")]
	public class MDAspect : MDCollectionItem<EAspectType>
	{
		[DefaultValue(0d)]
		public double Value;
		[DefaultValue(false)]
		public bool IsPercentage;
		[DefaultValue(0)]
		public int CalculationGroup;
	}
}
