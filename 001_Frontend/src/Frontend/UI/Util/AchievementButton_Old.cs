/*
 * Holds the alternative button behaviour that the main methods switch to when
 * Version.UseOldVersion is set, working on the same queue, flag and timestamp fields. OnTick_old
 * serves only the achievement queue. UpdateUI_old takes the unread count for EAchievementTab.None
 * instead of the mission tab enum. The bubble, reward and effect updates send the same proxy
 * states as the main path.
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
        #region Helper Methods

        /// <summary>
        /// Same timing as OnTick: a bubble stays for over 3000 ms, then the next achievement needs
        /// over 1000 ms after the slide-out. The mission queue is not read here.
        /// </summary>
        public void OnTick_old()
        {
            if(!m_bButtonVisible || Application.Instance.MainUI.IsAchievementGuideWindowOpen())
                return;

            DateTime currentTime = DateTime.UtcNow;

            if(m_bBubbleVisible)
            {
                TimeSpan timeDelta = currentTime - m_CheckDate;

                if(timeDelta.TotalMilliseconds > 3000.0)
                {
                    // Goes through SlideOutBubble, which forwards to SlideOutBubble_old while the
                    // old flag is set.
                    SlideOutBubble();
                    m_CheckDate = DateTime.UtcNow;
                }
            }
            else
            {//Display achievement progress bubbles
                if((currentTime - m_CheckDate).TotalMilliseconds > 1000.0)
                {
                    if(m_aAchievements.Count > 0)
                    {
                        lock(m_aAchievements)
                        {
                            // ShowAchievement is shared with the main path. The entry is removed
                            // even if it yields no bubble, and the restamp delays the next attempt
                            // by another second.
                            ShowAchievement(m_aAchievements[0]);

                            m_aAchievements.RemoveAt(0);
                            m_CheckDate = DateTime.UtcNow;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same reward priority and proxy writes as UpdateUI; only the tab used for the unread
        /// count string differs.
        /// </summary>
        public void UpdateUI_old()
        {
            string _unreadCount = AchievementController.Instance.GetNewAchievementCountString(EAchievementTab.None);

            List<EResourceType> collectableRewards = AchievementController.Instance.CollectableRewards;
            EResourceType _resource = EResourceType.None;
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
                    // XP selects index 4; other types use their enum value minus one, so a value
                    // of 3 selects index 2.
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
        /// Restarts the collectable animation at Custom0Begin on every call;
        /// PlaySingleCollectableEffect forwards here under the old flag.
        /// </summary>
        private void PlaySingleCollectableEffect_old()
        {
            NuiManager.Instance.SendUpdate(
            factory =>
            {
                AnimationProxy animAchievement = factory.Create<AnimationProxy>(Name + ".swtAchievementsBtnVisible.aniAchievementsCollectable@");
                animAchievement.CurrentState = new AnimationProxy.State { StartTrack = EAnimationTrack.None,
                                                                          NextTrack = EAnimationTrack.Custom0Begin };
            });
        }

        /// <summary>
        /// Same unlock gate, state filter and AchievementId de-duplication as
        /// TryAddAchievementToQueue, re-sorting whenever the queue holds more than one entry.
        /// </summary>
        private void TryAddAchievementToQueue_old(GameState.IPlayerAchievement _avm)
        {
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
        /// Sets both labels and starts the slide-in in one update. The flag it sets makes
        /// ShowAchievement refuse further bubbles until SlideOutBubble_old or ResetBubble clears
        /// it.
        /// </summary>
        private void SlideInBubble_old(string _sTitle, string _sDescription)
        {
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
        /// Requests the Custom1 slide-out pair and clears the visible flag at once; OnTick_old then
        /// restamps m_CheckDate to start the one-second gap.
        /// </summary>
        private void SlideOutBubble_old()
        {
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
    }
}
