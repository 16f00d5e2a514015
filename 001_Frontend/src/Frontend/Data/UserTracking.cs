using System;
using System.Collections.Generic;
using Frontend.DataExtensions;
using SyraLin.Config;

namespace Frontend.Data
{
    /// <summary>
    /// Funnel tracking of the start and onboarding (start, hardware, pak download, player creation,
    /// onboarding steps, intro story, first game transition, error screens). Reports are BI events
    /// on the game channel; the ones made before the channel is up wait and go out once it is.
    /// The player's headquarters level goes to the Beldarex tracker as the user level.
    /// </summary>
    public static class UserTracking
    {
        private static List<List<string>> s_Pending = new List<List<string>>();
        private const OnboardStep NoStep = (OnboardStep)(-1);
        private static int s_LastUserLevel = -1;
        private static OnboardStep s_LastOnboardStep = NoStep;

        public static void ReportStart()
        {
            Report("start", "app", Version.Build.ToString());
        }

        /// <summary>
        /// The intro story test group follows the device id (IntroView plays the new intro when
        /// the first byte is odd).
        /// </summary>
        public static void ReportIntroStoryABTest()
        {
            string deviceId = SystemConfiguration.DeviceId;
            if (string.IsNullOrEmpty(deviceId))
                return;
            bool newIntro = (new Guid(deviceId).ToByteArray()[0] & 1) == 1;
            Report("intro_story", "ab_test", newIntro ? "new" : "old");
        }

        public static void ReportHardware(bool _bScaledDown, SyraLin.Display.IDevice _device)
        {
            Report("hardware", _device != null ? _device.DeviceInfo : "", _bScaledDown ? "scaled_down" : "full");
        }

        public static void ReportPakDownloadStart(long _size)
        {
            Report("pak_download", "start", _size.ToString());
        }

        public static void ReportPakDownloadEnd(long _size, long _durationMs)
        {
            Report("pak_download", "end", _size + ";" + _durationMs);
        }

        public static void ReportCarrierDownloadUI()
        {
            Report("ui", "carrier_download", null);
        }

        public static void ReportDiskFullUI()
        {
            Report("ui", "disk_full", null);
        }

        public static void ReportAccountConflictUI()
        {
            Report("ui", "account_conflict", null);
        }

        public static void ReportPlayerCreationStart()
        {
            Report("player_creation", "start", null);
        }

        public static void ReportPlayerCreationEnd(long _durationMs)
        {
            Report("player_creation", "end", _durationMs.ToString());
        }

        /// <summary>
        /// Only a change of step is reported, not every repeat of the same one.
        /// </summary>
        public static void ReportOnboardStep(OnboardStep _step)
        {
            if (_step == s_LastOnboardStep)
                return;
            s_LastOnboardStep = _step;
            Report("onboarding", "step", _step.ToString());
        }

        public static void ReportIntroStory(int _iIndex)
        {
            Report("intro_story", "page", _iIndex.ToString());
        }

        public static void ReportFirstGameTransition()
        {
            Report("first_game_transition", null, null);
        }

        /// <summary>
        /// Called when the own base or the game data changed: sends waiting reports if the channel
        /// is up now, and passes a new headquarters level on as the user level.
        /// </summary>
        public static void UpdatePlayerBase()
        {
            Flush();
            if (DataManager.OwnPrimaryBase == null)
                return;
            int level = DataManager.OwnPrimaryBase.GetHeadquartersLevel();
            if (level != s_LastUserLevel)
            {
                s_LastUserLevel = level;
                SyraLin.Tracking.Beldarex.TrackUserLevel(level);
            }
        }

        /// <summary>
        /// On logout the tracked player is gone: its level and the last step are forgotten; reports
        /// not sent yet still go out with the next session.
        /// </summary>
        public static void Reset()
        {
            s_LastUserLevel = -1;
            s_LastOnboardStep = NoStep;
        }

        private static void Report(string _type, string _subType, string _selection)
        {
            lock (s_Pending)
            {
                s_Pending.Add(new List<string>() { "event", "funnel", "type", _type, "sub_type", _subType ?? "", "selection", _selection ?? "" });
            }
            Flush();
        }

        private static void Flush()
        {
            if (!DataManager.IsConnected)
                return;
            List<List<string>> send;
            lock (s_Pending)
            {
                send = new List<List<string>>(s_Pending);
                s_Pending.Clear();
            }
            foreach (List<string> parameters in send)
                DataManager.GenerateBIEvent(parameters);
        }

        /// <summary>
        /// A version change starts tracking over: nothing pending, no level or step seen.
        /// </summary>
        internal static void VersionChangeReset()
        {
            s_Pending = new List<List<string>>();
            s_LastUserLevel = -1;
            s_LastOnboardStep = NoStep;
        }

        internal static void VersionChangeRestart()
        {
        }

        internal static void VersionChangeInit()
        {
        }
    }
}
