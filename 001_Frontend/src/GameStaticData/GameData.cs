using System.ComponentModel;
using System.Xml.Serialization;
using GameStaticData;
using Magma;

namespace GameStaticData
{
	/// <summary>
	/// XmlType sets the element name used in serialized XML to "BaseTypeData" instead of the class
	/// name.
	/// </summary>
	[XmlType("BaseTypeData")]
	public class MDNPCBaseTypeData :
		MDCollectionItem<ENPCBaseType>
	{
		/// <summary>
		/// Min and max give the range for the share of hotspots left out.
		/// </summary>
		public int OmittedHotspotsPercentMin;
		public int OmittedHotspotsPercentMax;

		public int ProximityTypeCrampedPercent;
		public int ProximityTypeClosePercent;

		/// <summary>
		/// DefaultValue tells XmlSerializer to skip writing the field when it equals 25; it does
		/// not set the field, so the initializer gives it that same value.
		/// </summary>
		[DefaultValue(25)]
		public int SelectFromTopValidPositionsPercent = 25;

		[DefaultValue(180)]
		public int CampDespawnAttackedSeconds = 180;

		[DefaultValue(75)]
		public int CampDespawnDamagePercent = 75;

		[DefaultValue(3600)]
		public int CampDespawnSeconds = 3600;

		public MDCollection<EHotspotType, MDHotspot> Hotspots;

		public MDCollection<MDNPCLevelData> Levels;
	}

	public struct MDPreload
	{
		public string Path;
		public EPreloadType LoadType;
	}
}
