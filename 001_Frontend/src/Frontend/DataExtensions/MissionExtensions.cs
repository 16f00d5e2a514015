/*
 * Extension methods on IPlayerMission that classify a mission using its master-data entry in
 * MDMain.Instance.Missions, matched by IdMDMission, build its localized texts, and send
 * reward-collect and recover commands. The mission state is stored as an int and cast to
 * EMissionState for comparisons. Both command methods wrap a Begin/End pair on
 * DataManager.GameStateChannel in DataManager.GameStateCommand and pass the resulting
 * ESimulationErrorCode to an optional callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameState;
using GameStaticData;
using SyraLin.Localization;
using SimulationShared;
using Frontend.Data;

namespace Frontend.DataExtensions
{
    public static class MissionExtensions
	{
		#region Static Functions

        /// <summary>
        /// Only daily missions qualify, and only the first condition's max progress is checked. A
        /// Running mission whose Progress equals that maximum counts as inactive. Otherwise a
        /// mission is active if it started before now (UTC) and is Completed or Running. Example:
        /// with a maximum of 5, a Running mission at 5 gives false, and one at 3 gives true.
        /// </summary>
        public static bool IsActiveDaily(this IPlayerMission _mission)
        {
            if(_mission != null)
            {
                var mdMission = MDMain.Instance.Missions.FirstOrDefault(el => el.Id == _mission.IdMDMission);

                if(mdMission != null && mdMission.CycleType == ECycleType.Daily)
                {
                    var iMaxProgress = mdMission.Conditions[0].GetMaxProgress();
                    var iCurrenProgreess = _mission.Progress;

                    var state = (EMissionState)_mission.State;
                    if (state == EMissionState.Running && iMaxProgress == iCurrenProgreess)
                    {
                        return false;
                    }

                    return DateTime.UtcNow > _mission.DateStarted 
                        && (state == EMissionState.Completed || state == EMissionState.Running);
                }
            }

            return false;
        }

        /// <summary>
        /// A Missed state counts only for daily missions; non-daily or unknown missions give false.
        /// </summary>
        public static bool IsMissedDaily(this IPlayerMission _mission)
        {
            if (_mission != null)
            {
                var mdMission = MDMain.Instance.Missions.FirstOrDefault(el => el.Id == _mission.IdMDMission);

                if (mdMission != null && mdMission.CycleType == ECycleType.Daily)
                {
                    var state = (EMissionState)_mission.State;
                    return state == EMissionState.Missed;
                }
            }

            return false;
        }

        public static bool IsCompleted(this IPlayerMission _mission)
        {
            return _mission != null && _mission.State == (int)EMissionState.Completed;
        }

        /// <summary>
        /// Always returns three strings in the order title, current description, hint. Each stays
        /// empty unless the mission, its master data, the own player and the mission line all exist
        /// and the line is FortsConqueredPlayerBasedLevel.
        /// </summary>
        public static List<string> GetLocalizedMissionTexts(this IPlayerMission _mission)
        {
            List<string> titleDescription = new List<string>();

            string description = string.Empty;
            string descriptionCurrently = string.Empty;
            string descriptionHint = string.Empty;

            if (_mission != null)
            {
                var mdMission = MDMain.Instance.Missions.FirstOrDefault(el => el.Id == _mission.IdMDMission);
                if (mdMission != null && DataManager.OwnPlayer != null)
                {
                    var mdMissionLine = MDMain.Instance.MissionLines.FirstOrDefault(el => el.Id == mdMission.MissionLine);

                    if (mdMissionLine != null)
                    {
                        if (mdMission.MissionLine == EMissionLine.FortsConqueredPlayerBasedLevel)
                        {
                            var fortsConquered = (MDMissionConditionFortsConquered)mdMission.Conditions.FirstOrDefault(
                                c => c.Condition == EMissionCondition.FortsConquered);

                            // An amount of 1 or less takes the singular noun; larger amounts take
                            // the plural.
                            string amount = fortsConquered.Amount > 1 ? Localization.Translate("Forts") : Localization.Translate("Fort");

                            // Title keys run in reverse of the amount: 1 uses Title3 and 3 uses
                            // Title1. Any other amount falls back to the mission line's
                            // DisplayName.
                            switch (fortsConquered.Amount)
                            {
                                case 1:
                                    description = Localization.Translate("FortsConqueredPlayerBasedLevelTitle3");
                                    break;
                                case 2:
                                    description = Localization.Translate("FortsConqueredPlayerBasedLevelTitle2");
                                    break;
                                case 3:
                                    description = Localization.Translate("FortsConqueredPlayerBasedLevelTitle1");
                                    break;
                                default:
                                    description = Localization.DynamicTranslate(mdMissionLine.DisplayName);
                                    break;
                            }

                            // The target HQ level is HQLevelStart + StartLevelOffset; for example,
                            // a start of 10 and an offset of 2 gives 12.
                            descriptionCurrently = Localization.DynamicTranslateFormat(mdMissionLine.Description, fortsConquered.Amount, amount, _mission.HQLevelStart + fortsConquered.StartLevelOffset);

                            // The reset time is stored in DateTime binary form and is converted to
                            // local time so the hint can show it in short-time ("t") format.
                            var missionResetTime = DateTime.FromBinary(DataManager.World.WorldConfig.MissionResetTime);
                            var localMissionResetTime = missionResetTime.ToLocalTime();

                            descriptionHint = Localization.DynamicTranslateFormat(mdMissionLine.DescriptionLong, fortsConquered.Amount, amount, _mission.HQLevelStart + fortsConquered.StartLevelOffset, localMissionResetTime.ToString("t"));
                    }
                    }
                }
            }

            titleDescription.Add(description);
            titleDescription.Add(descriptionCurrently);
            titleDescription.Add(descriptionHint);

            return titleDescription;
        }

        /// <summary>
        /// A null mission sends nothing, and the callback is not called.
        /// </summary>
        public static void CollectReward(this IPlayerMission _mission, Action<ESimulationErrorCode> _callback = null)
        {
            if (_mission != null)
            {
                DataManager.GameStateCommand(
                    _iep =>
                    {
                        DataManager.GameStateChannel.BeginPlayerMissionRewardCollect(_mission.Id, _iep, null);
                    },
                    _iar =>
                    {
                        var errorCode = (ESimulationErrorCode)DataManager.GameStateChannel.EndPlayerMissionRewardCollect(_iar);

                        if (_callback != null)
                        {
                            _callback(errorCode);
                        }
                    });
            }
        }

        /// <summary>
        /// Sends a recover command only for a Missed mission, passing _iPremiumSpendingLimit along
        /// unchanged. Any other state sends nothing and leaves the callback uncalled.
        /// </summary>
        public static void Reactivate(this IPlayerMission _mission, int _iPremiumSpendingLimit, Action<ESimulationErrorCode> _callback = null)
        {
            if (_mission != null && _mission.State == (int)EMissionState.Missed)
            {
                DataManager.GameStateCommand(
                    _iep =>
                    {
                        DataManager.GameStateChannel.BeginPlayerMissionRecover(_mission.Id, _iPremiumSpendingLimit, _iep, null);
                    },
                    _iar =>
                    {
                        var errorCode = (ESimulationErrorCode)DataManager.GameStateChannel.EndPlayerMissionRecover(_iar);

                        if (_callback != null)
                        {
                            _callback(errorCode);
                        }
                    });
            }
        }
        #endregion

        /// <summary>
        /// No static state: nothing to clear on a version change.
        /// </summary>
        internal static void VersionChangeReset()
        {
        }
    }
}
