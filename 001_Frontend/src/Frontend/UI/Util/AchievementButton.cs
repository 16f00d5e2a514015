/*
 * Drives an on-screen achievements button and its pop-up bubble by sending proxy updates through
 * NuiManager, addressing each UI element by the button's Name plus a fixed suffix. Achievement and
 * mission change events are filtered, then deduplicated or sorted into two queues. OnTick is
 * called repeatedly. It pops at most one entry per queue once more than a second has passed since
 * the last bubble change, slides it in as a bubble, and slides the bubble out after three seconds.
 * UpdateUI refreshes the unread counter and the collectable-reward indicator from
 * AchievementController. Several entry points check Version.UseOldVersion and hand over to their
 * _old counterparts in the other part of this partial class, which use the same fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Frontend.Achievements;
using Frontend.DataExtensions;
using Frontend.UI.Windows.Achievements;
using GameStaticData;
using Magma.NUI;
using Magma.NUI.Proxy;
using SyraLin.Localization;
using SimulationShared;
using Frontend.Achievements;
using SyraLin.Scene;
using Frontend.Data;

namespace Frontend.UI.Util
{
    public partial class AchievementButton
    {
        private string m_Name;
        /// <summary>
        /// Set only by ShowButton and HideButton; while false, OnTick does nothing and queued items
        /// wait.
        /// </summary>
        private bool m_bButtonVisible;
        /// <summary>
        /// True from SlideInBubble until SlideOutBubble or ResetBubble; ShowAchievement and
        /// ShowMission return without showing anything while it is set.
        /// </summary>
        private bool m_bBubbleVisible;
        /// <summary>
        /// Pending achievement bubbles, kept free of duplicate AchievementId values and re-sorted
        /// by AchievementsWindow.SortAchievements on insert; index 0 is shown next. Adds and
        /// removals lock on the list itself.
        /// </summary>
        private List<GameState.IPlayerAchievement> m_aAchievements;
        /// <summary>
        /// Pending mission bubbles, re-sorted by AchievementsWindow.SortDailyMissions on insert;
        /// unlike achievements, the same mission can be queued more than once.
        /// </summary>
        private List<GameState.IPlayerMission> m_aDailyMissions;
        /// <summary>
        /// UTC time of the last bubble change that OnTick measures against: a bubble stays for over
        /// 3000 ms, and over 1000 ms must pass before the next one. The default value is never
        /// compared while the button is hidden, because OnTick returns first.
        /// </summary>
        private DateTime m_CheckDate = new DateTime();

        /// <summary>
        /// The name must match the UI element prefix, since every proxy path is built from it.
        /// </summary>
        public AchievementButton(string _sName)
        {
            m_Name = _sName;
            m_aAchievements = new List<GameState.IPlayerAchievement>();
            m_aDailyMissions = new List<GameState.IPlayerMission>();
        }

        #region Properties

        public string Name
        {
            get { return m_Name; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Sends the bubble animation to Custom0Begin and clears the visible flag at once, so the
        /// next queued item may appear after the usual one-second gap. It sends its own update
        /// through NuiManager rather than using a caller's factory.
        /// </summary>
        public void ResetBubble()
        {
            NuiManager.Instance.SendUpdate(factory =>
            {
                factory.Create<AnimationProxy>(Name + "@aniAchievementBubble").CurrentState = new AnimationProxy.State { StartTrack = EAnimationTrack.None,
                                                                                                                         NextTrack = EAnimationTrack.Custom0Begin };
            });

            m_bBubbleVisible = false;
        }

        /// <summary>
        /// Only the first call after a hide flips the visibility switch. Restamping m_CheckDate
        /// here makes the first bubble wait more than a second after the button appears.
        /// </summary>
        public void ShowButton(ProxyFactory _factory)
        {
            if(!m_bButtonVisible)
            {
                SwitchProxy button = _factory.Create<SwitchProxy>(Name + ".swtAchievementsBtnVisible@");
                button.CurrentIndex = 1;

                m_bButtonVisible = true;
                m_CheckDate = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Switch index 0 hides the button, and the bubble is reset so it is not left showing.
        /// Queued items stay in their lists.
        /// </summary>
        public void HideButton(ProxyFactory _factory)
        {
            if(m_bButtonVisible)
            {
                SwitchProxy proxy = _factory.Create<SwitchProxy>(Name + ".swtAchievementsBtnVisible@");
                proxy.CurrentIndex = 0;

                ResetBubble();
                m_bButtonVisible = false;
            }
        }

        /// <summary>
        /// Timing trace: a bubble slid in at t=0 slides out on the first tick after t=3000 ms,
        /// which also restamps m_CheckDate. The next queued item then appears on the first tick
        /// after roughly t=4000 ms. Nothing advances while the achievement guide window is open.
        /// </summary>
        public void OnTick()
        {
            if (Version.UseOldVersion)
            {
                OnTick_old();
                return;
            }

            if(!m_bButtonVisible || Application.Instance.MainUI.IsAchievementGuideWindowOpen())
                return;

            DateTime currentTime = DateTime.UtcNow;

            if(m_bBubbleVisible)
            {
                TimeSpan timeDelta = currentTime - m_CheckDate;

                if(timeDelta.TotalMilliseconds > 3000.0)
                {
                    SlideOutBubble();
                    m_CheckDate = DateTime.UtcNow;
                }
            }
            else
            {//Display achievement progress and new mission bubbles
                // Both queues can be served in the same tick, and each pop restamps m_CheckDate.
                // An entry is removed even when the Show call returns without sliding in a bubble,
                // so entries that yield no text are dropped rather than retried.
                if((currentTime - m_CheckDate).TotalMilliseconds > 1000.0)
                {
                    // The lock covers reading index 0 and removing it, the same list that
                    // TryAddAchievementToQueue adds to under lock.
                    if(m_aAchievements.Count > 0)
                    {
                        lock(m_aAchievements)
                        {
                            ShowAchievement(m_aAchievements[0]);

                            m_aAchievements.RemoveAt(0);
                            m_CheckDate = DateTime.UtcNow;
                        }
                    }
                    if(m_aDailyMissions.Count > 0)
                    {
                        lock(m_aDailyMissions)
                        {
                            ShowMission(m_aDailyMissions[0]);

                            m_aDailyMissions.RemoveAt(0);
                            m_CheckDate = DateTime.UtcNow;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An empty or null unread string sets the counter switch to 0 and plays the Custom1 pair
        /// on the main animation; any other string shows the count and plays Custom0.
        /// </summary>
        public void UpdateUI()
        {
            if (Version.UseOldVersion)
            {
                UpdateUI_old();
                return;
            }

            string _unreadCount = AchievementController.Instance.GetNewAchievementCountString(Frontend.UI.Windows.Achievements.EMissionTab.None);

            List<EResourceType> collectableRewards = AchievementController.Instance.CollectableRewards;
            EResourceType _resource = EResourceType.None;
            // Picks one reward type to display by fixed priority: XP, then ProgressResource,
            // Premium, SpeedupResource, GrindResource. A list holding only other types leaves
            // _resource at None, so no collectable state is shown.
            if(collectableRewards.Count > 0)
            {
                if(collectableRewards.Contains(EResourceType.XP))
                    _resource = EResourceType.XP;
                else if(collectableRewards.Contains(EResourceType.ProgressResource))
                    _resource = EResourceType.ProgressResource;
                else if (collectableRewards.Contains(EResourceType.Premium))
                    _resource = EResourceType.Premium;
                else if (collectableRewards.Contains(EResourceType.SpeedupResource))
                    _resource = EResourceType.SpeedupResource;
                else if (collectableRewards.Contains(EResourceType.GrindResource))
                    _resource = EResourceType.GrindResource;
            }

            NuiManager.Instance.SendUpdate(
            factory =>
            {
                SwitchProxy button = factory.Create<SwitchProxy>(Name + ".swtAchievementsBtnVisible.swtAchievementsUnseenCount@");
                button.CurrentIndex = string.IsNullOrEmpty(_unreadCount) ? 0 : 1;

                button = factory.Create<SwitchProxy>(Name + ".swtAchievementsBtnVisible.swtAchievementCollectable@");
                button.CurrentIndex = _resource == EResourceType.None ? 0 : 1;

                LabelProxy label = factory.Create<LabelProxy>(Name + ".swtAchievementsBtnVisible@lblUnreadAchievements");
                label.Text = _unreadCount;

                AnimationProxy animAchievement = factory.Create<AnimationProxy>(Name + ".swtAchievementsBtnVisible.aniAchievementsCollectable@");
                if(_resource != EResourceType.None)
                {
                    animAchievement.CurrentState = new AnimationProxy.State { StartTrack = EAnimationTrack.None,
                                                                              NextTrack = EAnimationTrack.Custom1Begin };

                    SwitchProxy switchProxy = factory.Create<SwitchProxy>(Name + "@swtCollectAchievementReward");
                    // XP maps to switch index 4. Any other chosen type uses its enum value minus
                    // one; for example, a type whose value is 2 selects index 1.
                    switchProxy.CurrentIndex = _resource == EResourceType.XP ? 4 : (int)_resource - 1;
                }
                else
                {
                    animAchievement.CurrentState = new AnimationProxy.State { StartTrack = EAnimationTrack.Custom0Begin,
                                                                              NextTrack = EAnimationTrack.None };
                }

                animAchievement = factory.Create<AnimationProxy>(Name + ".swtAchievementsBtnVisible.aniAchievements@");
                if(!string.IsNullOrEmpty(_unreadCount))
                {
                    animAchievement.CurrentState = new AnimationProxy.State { StartTrack = EAnimationTrack.None,
                                                                              NextTrack = EAnimationTrack.Custom0Begin };
                }
                else
                {
                    animAchievement.CurrentState = new AnimationProxy.State { StartTrack = EAnimationTrack.Custom1Begin,
                                                                              NextTrack = EAnimationTrack.Custom1End };
                }
            });
        }

        /// <summary>
        /// If we would play this already, we would have to reset it anyway because there is no indicator for repeated playing anyway.
        /// </summary>
        public void PlayRecoverableEffect()
        {
            NuiManager.Instance.SendUpdate(
            factory =>
            {
                AnimationProxy animAchievement = factory.Create<AnimationProxy>(Name + ".swtAchievementsBtnVisible.aniAchievements@");
                animAchievement.CurrentState = new AnimationProxy.State { StartTrack = EAnimationTrack.None,
                                                                          NextTrack = EAnimationTrack.Custom1Begin };
            });
        }

        /// <summary>
        /// Achievements whose master data is marked hidden produce neither effect nor bubble. One
        /// with no master data entry still reaches the queue, and ShowAchievement later skips it.
        /// </summary>
        public void OnAchievementChanged(GameState.IPlayerAchievement _avm)
        {
            MDAchievement mdAchievement = GameStaticData.MDMain.Instance.Achievements.GetByKey((EAchievement)_avm.AchievementId);

            if (mdAchievement != null && mdAchievement.IsHidden)
                return;
            // Completed plays the collectable pulse right away, separately from the bubble that
            // OnTick shows later.
            if(_avm.State == (int)SimulationShared.EAchievementState.Completed)
                PlaySingleCollectableEffect();

            TryAddAchievementToQueue(_avm);
        }

        /// <summary>
        /// Unlike achievements, missions are not checked against master data here.
        /// </summary>
        public void OnMissionChanged(GameState.IPlayerMission _mission)
        {
            if(_mission.State == (int)SimulationShared.EMissionState.Completed)
                PlaySingleCollectableEffect();

            TryAddMissionToQueue(_mission);
        }

        public void OnMissionAdded(GameState.IPlayerMission _mission)
        {
            TryAddMissionToQueue(_mission);
        }

        public void OnMissionRemoved(GameState.IPlayerMission _mission)
        {
        }
        #endregion

        #region Helper Methods

        /// <summary>
        /// If we would play this already, we would have to reset it anyway because there is no indicator for repeated playing anyway.
        /// </summary>
        private void PlaySingleCollectableEffect()
        {
            if (Version.UseOldVersion)
            {
                PlaySingleCollectableEffect_old();
                return;
            }

            NuiManager.Instance.SendUpdate(
            factory =>
            {
                AnimationProxy animAchievement = factory.Create<AnimationProxy>(Name + ".swtAchievementsBtnVisible.aniAchievementsCollectable@");
                animAchievement.CurrentState = new AnimationProxy.State { StartTrack = EAnimationTrack.None,
                                                                          NextTrack = EAnimationTrack.Custom0Begin };
            });
        }

        /// <summary>
        /// Missions are queued only once the achievement button is unlocked for the own player;
        /// earlier events are discarded, not held back.
        /// </summary>
        private void TryAddMissionToQueue(GameState.IPlayerMission _mission)
        {

            if (DataManager.OwnPlayer != null && DataManager.OwnPlayer.HasFTUEComponentUnlocked(EUIUnlockableComponents.AchievementButton))
            {
                lock(m_aDailyMissions)
                {
                    m_aDailyMissions.Add(_mission);
                    if(m_aDailyMissions.Count > 1)
                        AchievementsWindow.SortDailyMissions(m_aDailyMissions);
                }
            }
        }

        /// <summary>
        /// Uses the same unlock gate as missions. Hidden and Collected states are never queued. For
        /// other states, the first queued entry for an AchievementId wins, and later updates for
        /// that id are dropped until it has been shown.
        /// </summary>
        private void TryAddAchievementToQueue(GameState.IPlayerAchievement _avm)
        {
            if (Version.UseOldVersion)
            {
                TryAddAchievementToQueue_old(_avm);
                return;
            }

            if (DataManager.OwnPlayer != null && DataManager.OwnPlayer.HasFTUEComponentUnlocked(EUIUnlockableComponents.AchievementButton))
            {
                switch ((EAchievementState)_avm.State)
                {
                    case EAchievementState.Hidden:
                    case EAchievementState.Collected:
                        return;
                    default:
                        lock(m_aAchievements)
                        {
                            if(!m_aAchievements.Any(el => el.AchievementId == _avm.AchievementId))
                            {
                                m_aAchievements.Add(_avm);
                                if(m_aAchievements.Count > 1)
                                    AchievementsWindow.SortAchievements(m_aAchievements);
                            }
                        }
                        return;
                }
            }
        }

        /// <summary>
        /// Bubble text depends on the mission state. Completed and never-progressed missions show a
        /// fixed title with the second localized text. Otherwise the first text is the title, and
        /// the description is progress over the first condition's maximum; for example, 3 and 10
        /// with no line-specific format become Avm_XofY formatted with 3 and 10. No sound is played
        /// here.
        /// </summary>
        private void ShowMission(GameState.IPlayerMission _mission)
        {
            if(m_bBubbleVisible)
                return;

            MDMission mdMission = GameStaticData.MDMain.Instance.Missions.FirstOrDefault(el => el.Id == _mission.IdMDMission);
            MDMissionLine line = GameStaticData.MDMain.Instance.MissionLines.FirstOrDefault(el => el.Id == mdMission.MissionLine);

            List<string> texts = _mission.GetLocalizedMissionTexts();

            string sTitle = "";
            string sDescription = "";

            bool missionComplete = _mission.State == (int)EMissionState.Completed;
            if(missionComplete)
            {
                sTitle = Localization.Translate("AvmMissionCompleted");
                sDescription = texts[1];
            }
            else if(_mission.Progress == 0)
            {
                sTitle = Localization.Translate("Avm_NewMission");
                sDescription = texts[1];
            }
            else
            {
                sTitle = texts[0];
                long maxProgress = mdMission.Conditions[0].GetMaxProgress();
                long progress = _mission.Progress;

                // A mission line with its own Progress key uses that key as a dynamic format;
                // otherwise the shared Avm_XofY format is used.
                if(String.IsNullOrEmpty(line.Progress))
                    sDescription = Localization.TranslateFormat("Avm_XofY", Numbers.Format(progress), Numbers.Format(maxProgress));
                else
                    sDescription = Localization.DynamicTranslateFormat(line.Progress, Numbers.Format(progress), Numbers.Format(maxProgress));
            }
            SlideInBubble(sTitle, sDescription);
        }

        /// <summary>
        /// Only Running and Completed states produce a bubble; any other state, or an id missing
        /// from master data, returns silently.
        /// </summary>
        private void ShowAchievement(GameState.IPlayerAchievement _avm)
        {
            if(m_bBubbleVisible)
                return;

            MDAchievement achievementData = GameStaticData.MDMain.Instance.Achievements.GetByKey((EAchievement)_avm.AchievementId);
            if(achievementData == null)
                return;

            switch((EAchievementState)_avm.State)
            {
                case EAchievementState.Running:
                    {
                        string sTitle = "";
                        string sDescription = "";

                        // CompletionOffset shifts both the shown progress and the maximum. For
                        // example, Progress 3 with offset 2 and a first-condition maximum of 10
                        // shows 5 of 12, while Progress 0 with offset 0 counts as new and shows
                        // only the name.
                        if(_avm.Progress + achievementData.Visuals.CompletionOffset == 0)
                        {
                            sTitle = Localization.Translate("Avm_NewAchievement");
                            sDescription = Localization.DynamicTranslate(achievementData.Visuals.DisplayName);
                        }
                        else
                        {
                            // Only the first condition of the first completion condition set feeds
                            // the displayed maximum.
                            MDAchievementCondition cond = achievementData.CompletionConditions[0].Conditions[0];
                            long maxProgress = cond.GetMaxProgress() + achievementData.Visuals.CompletionOffset;
                            long progress = _avm.Progress + achievementData.Visuals.CompletionOffset;

                            sTitle = Localization.DynamicTranslate(achievementData.Visuals.DisplayName);

                            // Normal shows progress of maximum, and OnlyCurrentValue shows only
                            // the offset progress. Any other ProgressType leaves the description
                            // empty, so no bubble follows.
                            if(achievementData.ProgressType == EProgressType.Normal)
                            {
                                if(String.IsNullOrEmpty(achievementData.Visuals.Progress))
                                    sDescription = Localization.TranslateFormat("Avm_XofY", Numbers.Format(progress), Numbers.Format(maxProgress));
                                else
                                    sDescription = Localization.DynamicTranslateFormat(achievementData.Visuals.Progress, Numbers.Format(progress), Numbers.Format(maxProgress));
                            }
                            else if(achievementData.ProgressType == EProgressType.OnlyCurrentValue)
                            {
                                sTitle = Localization.DynamicTranslate(achievementData.Visuals.DisplayName);
                                sDescription = progress.ToString();
                            }
                        }

                        // When either text is empty, both the sound and the bubble are skipped,
                        // leaving m_bBubbleVisible false.
                        if(String.IsNullOrEmpty(sTitle) || String.IsNullOrEmpty(sDescription))
                            return;
                        else
                        {
                            Application.Instance.PlaySoundOnce(Frontend.Sound.AudioEvents.ui_mission_received, null);
                            SlideInBubble(sTitle, sDescription);
                        }
                    }
                    return;
                case EAchievementState.Completed:
                    {
                        Application.Instance.PlaySoundOnce(Frontend.Sound.AudioEvents.ui_mission_completed, null);

                        SlideInBubble(Localization.Translate("Avm_Completed"), Localization.DynamicTranslate(achievementData.Visuals.DisplayName));                
                    }
                    return;
            }
        }

        /// <summary>
        /// Starts the slide-in and sets both labels in one update. Marking the bubble visible is
        /// what starts OnTick's three-second display timer.
        /// </summary>
        private void SlideInBubble(string _sTitle, string _sDescription)
        {
            if (Version.UseOldVersion)
            {
                SlideInBubble_old(_sTitle, _sDescription);
                return;
            }

            NuiManager.Instance.SendUpdate(
                factory =>
                {
                    AnimationProxy anim = factory.Create<AnimationProxy>(Name + "@aniAchievementBubble");
                    anim.CurrentState = new AnimationProxy.State { StartTrack = EAnimationTrack.Custom0Begin,
                                                                   NextTrack = EAnimationTrack.Custom0End };
                    LabelProxy label = factory.Create<LabelProxy>(Name + "@lblAchievementBubbleTitle");
                    label.Text = _sTitle;

                    label = factory.Create<LabelProxy>(Name + "@lblAchievementBubbleText");
                    label.Text = _sDescription;
                });

            m_bBubbleVisible = true;
        }

        /// <summary>
        /// Requests the Custom1 slide-out pair and clears the flag. The caller restamps
        /// m_CheckDate, so the one-second gap before the next bubble starts from here.
        /// </summary>
        private void SlideOutBubble()
        {
            if (Version.UseOldVersion)
            {
                SlideOutBubble_old();
                return;
            }

            NuiManager.Instance.SendUpdate(
                factory =>
                {
                    AnimationProxy anim = factory.Create<AnimationProxy>(Name + "@aniAchievementBubble");
                    anim.CurrentState = new AnimationProxy.State { StartTrack = EAnimationTrack.Custom1Begin,
                                                                   NextTrack = EAnimationTrack.Custom1End };
                });

            m_bBubbleVisible = false;
        }

        #endregion

        #region SignalHandlers
        public void OnCurrentAchievementChanged()
        {
        }

        #endregion
    }
}
