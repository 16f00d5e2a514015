/*
 * Filters an array of servers by language and region, then returns the matches ordered by name,
 * language or region. Servers with an empty Language or Region are always dropped. A server passes
 * the language test when the requested language is empty, matches exactly, or shares its first two
 * characters. It passes the region test when the requested region is "World" or matches ignoring
 * case.
 */
using System.Collections.Generic;
using System.Linq;
using Frontend.Data;

namespace Frontend.UI.Windows.Options
{
	public static class WorldBrowserHelper
	{
		public enum EServerSorting
		{
			Server,
			Language,
			Region
		}

		public static PlayerServer[] FilterServers(PlayerServer[] _aPlayerServer, string _sLanguageName, string _sRegionName, EServerSorting _eSortBy)
		{
			// Only the first two characters are compared later, so "en-US" also matches a server
			// set to "en-GB". Substring(0, 2) needs at least two characters here and in each
			// server's Language, or it throws ArgumentOutOfRangeException.
			string sDefaultLocaleLanguage = string.IsNullOrEmpty(_sLanguageName) ? "" : _sLanguageName.Substring(0, 2);


			List<PlayerServer> lPlayerServer = new List<PlayerServer>();
			for (int i = 0; i < _aPlayerServer.Length; i++)
			{
				if (!string.IsNullOrEmpty(_aPlayerServer[i].Language) && !string.IsNullOrEmpty(_aPlayerServer[i].Region))
				{

					string sLanguage = _aPlayerServer[i].Language.Substring(0, 2);
					if ("" == sDefaultLocaleLanguage || _aPlayerServer[i].Language == _sLanguageName || sLanguage == sDefaultLocaleLanguage)
					{
						// "World" is compared with exact case, while any other region name is
						// compared ignoring case.
						if ("World" == _sRegionName || _aPlayerServer[i].Region.Equals(_sRegionName, System.StringComparison.OrdinalIgnoreCase))
						{
							lPlayerServer.Add(_aPlayerServer[i]);
						}
					}
				}
			}

			PlayerServer[] aPlayerServer = null;
			// An _eSortBy outside the three named cases leaves the result null. OrderBy is stable,
			// so servers with equal keys keep their filtered order.
			switch (_eSortBy)
			{
				case EServerSorting.Language:
					aPlayerServer = lPlayerServer.OrderBy(s => s.Language).ToArray();
					break;

				case EServerSorting.Region:
					aPlayerServer = lPlayerServer.OrderBy(s => s.Region).ToArray();
					break;

				case EServerSorting.Server:
					aPlayerServer = lPlayerServer.OrderBy(s => s.Name).ToArray();
					break;

			}
			return aPlayerServer;
		}

		/// <summary>
		/// No static state: nothing to clear on a version change.
		/// </summary>
		internal static void VersionChangeReset()
		{
		}
	}
}
