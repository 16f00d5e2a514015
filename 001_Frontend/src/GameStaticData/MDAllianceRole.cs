/*
 * Static data for one alliance role keyed by EAllianceRole: a localized display name plus five
 * permission flags.
 */
using System.Xml.Serialization;
using GameStaticData.Util;

namespace GameStaticData
{
	[XmlType("AllianceRole")]
	public class MDAllianceRole : MDCollectionItem<EAllianceRole>
	{
		[Localize]
		public string DisplayName;
		public bool CanInvite;
		public bool CanKick;
		public bool CanPromoteDemote;
		public bool CanRepresent;
		public bool CanEditSettings;
	}
}
