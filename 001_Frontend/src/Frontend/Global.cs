using System.Collections.Generic;
using SyraLin.Identity;

namespace Frontend
{
    /// <summary>
    /// Build-wide constants: the preferences file name, the push sender id and the vendor SDK keys
    /// (placeholders for this build; the SDK stand-ins accept any non-empty value).
    /// </summary>
    public static class Global
    {
        public const string c_PreferencesKey = "Frontend.Preferences";
        public const bool c_DisableSSLVerification = false;

        public const string c_SenderId = "000000000000";
        public const string c_FBAppId = "fb-app-id";
        public const string c_HockeyAppKey = "hockeyapp-key";
        public const string c_XamarinInsightsAppKey = "insights-key";
        public const string c_AdjustAppToken = "adjust-token";
        public const string c_AdjustAppToken_Install = "adjust-install";
        public const string c_ChartBoostAppId = "chartboost-app-id";
        public const string c_ChartBoostAppSignature = "chartboost-signature";
        public const string c_BeldaRexAppId = "beldarex-app-id";
        public const string c_HelpshiftAppKey = "helpshift-key";
        public const string c_HelpshiftDomainName = "helpshift.local";
        public const string c_HelpshiftAppId = "helpshift-app-id";

        /// <summary>
        /// The score leaderboard of each identity provider that has one.
        /// </summary>
        public static readonly Dictionary<IdentityType, string> m_LeaderboardId = new Dictionary<IdentityType, string>()
        {
            { IdentityType.GooglePlayGames, "leaderboard-score" }
        };

        /// <summary>
        /// No static state: nothing to clear on a version change.
        /// </summary>
        internal static void VersionChangeReset()
        {
        }

        internal static void VersionChangeRestart()
        {
        }

        internal static void VersionChangeInit()
        {
        }
    }
}
