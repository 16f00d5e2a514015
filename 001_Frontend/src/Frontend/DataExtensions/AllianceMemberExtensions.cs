/*
 * Maps an alliance member's numeric role to its localized display name, and returns an empty
 * string for any role that is not Leader, Member, Officer or Recruit.
 */
using Frontend;
using SyraLin.Localization;

namespace Frontend.DataExtensions
{
	public static class AllianceMemberExtensions
	{
		public static string GetLocalizedRole(this GameState.IAllianceMember _member)
		{
			// Stays empty when no case matches, so callers receive "" rather than null.
			string result = "";
			switch ((GameStaticData.EAllianceRole)_member.Role)
			{
			case GameStaticData.EAllianceRole.Leader:
				result = Localization.Translate("roleleader");
				break;
			case GameStaticData.EAllianceRole.Member:
				result = Localization.Translate("rolemember");
				break;
			case GameStaticData.EAllianceRole.Officer:
				result = Localization.Translate("roleofficer");
				break;
			case GameStaticData.EAllianceRole.Recruit:
				result = Localization.Translate("rolerecruit");
				break;
			}
			return result;
		}
	}
}
