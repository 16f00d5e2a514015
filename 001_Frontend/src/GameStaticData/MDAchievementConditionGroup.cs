/*
 * Groups achievement conditions; the list starts empty, not null, when the XML gives none.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GameStaticData
{
	[XmlType("ConditionGroup")]
	public class MDAchievementConditionGroup
	{
		public List<MDAchievementCondition> Conditions = new List<MDAchievementCondition>();
	}
}
