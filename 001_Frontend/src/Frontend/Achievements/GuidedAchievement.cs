/*
 * Runs one guided achievement as an ordered list of steps built from static data, and keeps one
 * step active while the player's achievement record changes. Start picks the first step, or the
 * last one when the achievement is already collectable, subscribes to the record's OnChange and
 * disables the buttons listed in the static data; Stop deactivates the step, re-enables those
 * buttons and closes the guide window. CheckCurrentStepConditions moves forward or falls back
 * through the steps. OnAchievementObjectChanged jumps to the last step once the controller's
 * active achievement turns Completed. Showing the window on completion can be held back until
 * SetDeferredConditionTrue reports the configured condition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Frontend.Data;
using GameState;
using SyraLin.Network;

namespace Frontend.Achievements
{
    public class GuidedAchievement
    {
        GameStaticData.MDGuidedAchievement m_MDGAvm;

        /// <summary>
        /// Player-side record for AchievementId; most methods look it up again by id before use,
        /// and it is null when the player's list has no entry for the id.
        /// </summary>
        IPlayerAchievement m_AchievementObject;
        /// <summary>
        /// One step per entry of CompletionSteps, in the same order; the last entry is the step
        /// that ActivateRewardStep, OnAchievementObjectChanged and IsInLastStep treat as the final
        /// one.
        /// </summary>
        List<AchievementStep> m_Steps;

        AchievementStep m_CurrentStep;
        /// <summary>
        /// Position of m_CurrentStep in m_Steps, set by Start, CheckCurrentStepConditions and
        /// ActivateRewardStep; OnAchievementObjectChanged changes m_CurrentStep without touching
        /// this index.
        /// </summary>
        int m_iCurrentStepIndex;
        
        bool m_bIsActive;
        
        /// <summary>
        /// Set true in the constructor and gates the extra window opening in Start.
        /// </summary>
        bool m_bShowGuide;
        
        /// <summary>
        /// Remembers a step change made while the UI was suppressed, so that a later unsuppressed
        /// CheckCurrentStepConditions call still refreshes the window; cleared after that refresh.
        /// </summary>
        bool m_bUpdatePending;
        bool m_bIntroAlreadyShown;
        /// <summary>
        /// Flags set by SetDeferredConditionTrue and never reset here; only the three keys filled
        /// in the constructor exist, so reading any other enum value through the indexer throws
        /// KeyNotFoundException.
        /// </summary>
        Dictionary<GameStaticData.MDGuidedAchievement.EDeferredCondition, bool> m_dDeferredConditions = new Dictionary<GameStaticData.MDGuidedAchievement.EDeferredCondition, bool>();
        /// <summary>
        /// True once completion has been seen but the window waits for m_MDGAvm.DeferredCondition;
        /// cleared when the window opens from this state.
        /// </summary>
        bool m_IsInDeferredWaitState;

        public GameStaticData.EAchievement AchievementId { get; private set; }

        public AchievementStep CurrentStep { get { return m_CurrentStep; } }

        public int CurrentStepIndex { get { return m_iCurrentStepIndex; } }

        public GameStaticData.MDGuidedAchievement MDGAvm { get{return m_MDGAvm;} }

        /// <summary>
        /// Looks up the record only when none is cached, so it can still return null if the
        /// player's list lacks the id.
        /// </summary>
        public GameState.IPlayerAchievement AchievementObject
        {
            get
            {
                if (m_AchievementObject == null)
                {
                    m_AchievementObject = Frontend.Data.DataManager.OwnPlayer.AchievementsList.AllAchievements.FirstOrDefault(a => a.AchievementId == (int)AchievementId);
                }
                return m_AchievementObject;
            }
        }
        
        /// <summary>
        /// ReAttachEventHandler looks the record up again by id, so the passed _avmObj is replaced
        /// at once by the looked-up record, or by null if none matches.
        /// </summary>
        public GuidedAchievement(GameStaticData.MDGuidedAchievement _mdGAvm, IPlayerAchievement _avmObj)
        {
            m_MDGAvm = _mdGAvm;
            AchievementId = _mdGAvm.Id;
            m_AchievementObject = _avmObj;
            m_bIntroAlreadyShown = false;
            ReAttachEventHandler();
            
            m_bShowGuide = true;

            m_Steps = new List<AchievementStep>();
            // Each step gets a back reference to this object.
            foreach(GameStaticData.MDGuidedAchievementStep step in m_MDGAvm.CompletionSteps)
            {
                m_Steps.Add(new AchievementStep(step, this));
            }

            m_dDeferredConditions[GameStaticData.MDGuidedAchievement.EDeferredCondition.BuildingLevelUpWindowClosed] 	= false;
            m_dDeferredConditions[GameStaticData.MDGuidedAchievement.EDeferredCondition.TechLevelUpWindowClosed] = false;
            m_dDeferredConditions[GameStaticData.MDGuidedAchievement.EDeferredCondition.CombatResultClosed] 	= false;
            
        }
        
        /// <summary>
        /// Runs two independent checks on every change: if the guide is globally disabled and this
        /// achievement is Completed, it re-enables the guide and asks the controller to start the
        /// next one; if this is the controller's current active achievement and it is Completed, it
        /// switches to the last step and tries to show the window.
        /// </summary>
        void OnAchievementObjectChanged(ChangeReason reason)
        {
            var ctrl = AchievementController.Instance;
            m_AchievementObject = Frontend.Data.DataManager.OwnPlayer.AchievementsList.AllAchievements.FirstOrDefault(a => a.AchievementId == (int)AchievementId);

            // activate next achievement after collect
            if (!ctrl.AchievementsEnabled && m_AchievementObject != null && m_AchievementObject.State == (int)SimulationShared.EAchievementState.Completed)
            {
                ctrl.SetAchievementGuideEnabled(true);
                ctrl.CheckStartNextAvailableGuidedAchievement(false);
            }
            if (ctrl.CurrentActiveAchievement != null && m_AchievementObject != null && m_AchievementObject.AchievementId == (int)ctrl.CurrentActiveAchievement.AchievementId && m_AchievementObject.State == (int)SimulationShared.EAchievementState.Completed)
            {
                // activate last step
                if (m_CurrentStep != null)
                {
                    m_CurrentStep.Deactivate();
                }

                // Needs at least one step, because Last() throws InvalidOperationException on an
                // empty list.
                m_CurrentStep = m_Steps.Last();
                if (m_CurrentStep != null)
                {
                    m_CurrentStep.Activate();
                }

                CheckShowAchievementGuideWindow(m_CurrentStep);
            }
            
        }

        /// <summary>
        /// Stores a signal only once and only after the achievement is Completed; a signal that
        /// arrives earlier is dropped, not kept for later.
        /// </summary>
        public void SetDeferredConditionTrue(GameStaticData.MDGuidedAchievement.EDeferredCondition _condition)
        {
            if (!m_dDeferredConditions[_condition] && CanCollectGuide())
            {
                m_dDeferredConditions[_condition] = true;

                CheckShowAchievementGuideWindow(m_CurrentStep);
            }
        }

        /// <summary>
        /// With _bStartedCollectable the window opens at once as collectable. Otherwise it returns
        /// if the achievement is not Completed; if Completed it opens for Normal behaviour, or when
        /// the condition is BuildingLevelUpWindowClosed and the own base is not in view, and in any
        /// other case it enters the wait state. Example: behaviour deferred, condition
        /// CombatResultClosed. The first call sets the wait state, then
        /// SetDeferredConditionTrue(CombatResultClosed) sets the flag and calls back here, which
        /// opens the window and leaves the wait state.
        /// </summary>
        void CheckShowAchievementGuideWindow(AchievementStep _step, bool _bStartedCollectable = false)
        {
            if (!_bStartedCollectable)
            {
                bool bCanCollect = CanCollectGuide();
                // wait for certain condition if it is not set yet
                if (!m_IsInDeferredWaitState)
                {
                    if (bCanCollect)
                    {
                        // do not wait for deferred event
                        if (m_MDGAvm.DeferredBehaviour == GameStaticData.MDGuidedAchievement.EDeferredBehaviour.Normal)
                        {
                            Application.Instance.MainUI.OpenAchievementGuideWindow(_step, bCanCollect);
                        }
                        // wait for deferred event
                        else
                        {
                            // show now because the own main base is not in view
                            if (m_MDGAvm.DeferredCondition == GameStaticData.MDGuidedAchievement.EDeferredCondition.BuildingLevelUpWindowClosed 
                                && !(Application.Instance.CurrentViewType == Frontend.View.EViewType.Base && Application.Instance.BaseView.IsOwnPlayerBase)
                                )
                            {
                                Application.Instance.MainUI.OpenAchievementGuideWindow(_step, bCanCollect);
                            }
                            // wait for custom deferred event
                            else
                            {
                                m_IsInDeferredWaitState = true;
                            }
                        }
                    }
                    // not collectable: wait for certain condition to show window
                    else
                    {
                        return;
                    }
                }
                // continue waiting state
                else
                {
                    // bCanCollect passed along is the Completed state read at this call, not at
                    // the time waiting began.
                    if (m_dDeferredConditions[m_MDGAvm.DeferredCondition])
                    {
                        Application.Instance.MainUI.OpenAchievementGuideWindow(_step, bCanCollect);
                        m_IsInDeferredWaitState = false;
                    }
                    else
                    {
                        return;
                    }
                }
            }
            // reopen window because e.g. building level up starts
            else
            {
                Application.Instance.MainUI.OpenAchievementGuideWindow(_step, true);
            }
        }

        /// <summary>
        /// Subscribes each time, but picks a step only when none is current, so a second call keeps
        /// the running step while the buttons are still disabled again.
        /// </summary>
        public void Start(bool _bIsCollectable = false)
        {
            m_AchievementObject = Frontend.Data.DataManager.OwnPlayer.AchievementsList.AllAchievements.FirstOrDefault(a => a.AchievementId == (int)AchievementId);
            if (m_AchievementObject != null)
            {
                // Removing before adding keeps a single subscription however often Start or
                // ReAttachEventHandler run.
                m_AchievementObject.OnChange -= OnAchievementObjectChanged;
                m_AchievementObject.OnChange += OnAchievementObjectChanged;
            }

            if (m_CurrentStep == null && m_Steps.Count > 0)
            {
                // Example: with 4 steps a collectable start uses index 3, otherwise index 0.
                m_iCurrentStepIndex = _bIsCollectable ? m_Steps.Count-1 : 0;
                m_CurrentStep = m_Steps[m_iCurrentStepIndex];
                m_bIsActive = true;
                if (m_bShowGuide)
                {
                    Application.Instance.MainUI.OpenAchievementGuideWindow(m_CurrentStep, _bIsCollectable);
                    CheckShowAchievementGuideWindow(m_CurrentStep, _bIsCollectable);
                }
                CheckShowAchievementGuideWindow(m_CurrentStep, _bIsCollectable);
                // Evaluating at once lets an achievement reloaded mid-progress move straight to
                // the step its conditions already meet.
                CheckCurrentStepConditions(); // check conditions at very first start or if later if achievement reload with state active
            }

            // disable gui elements defined in achievement static data:
            SetUIElementsEnabledState(false);
        }

        /// <summary>
        /// Sends one NUI update that sets Enabled on a button proxy for each name in
        /// DisabledButtons; Start passes false and Stop passes true.
        /// </summary>
        void SetUIElementsEnabledState(bool _bEnabled)
        {
            Magma.NUI.NuiManager.Instance.SendUpdate(_factory =>
            {   
                // disable buttons
                foreach (var button in m_MDGAvm.DisabledButtons)
                {
                    var buttonProxy = _factory.Create<Magma.NUI.Proxy.ButtonProxy>(button);
                    buttonProxy.Enabled = _bEnabled;
                }
            });
        }
        
        public void ReAttachEventHandler()
        {
            m_AchievementObject = Frontend.Data.DataManager.OwnPlayer.AchievementsList.AllAchievements.FirstOrDefault(a => a.AchievementId == (int)AchievementId);
            if (m_AchievementObject != null)
            {
                m_AchievementObject.OnChange -= OnAchievementObjectChanged;
                m_AchievementObject.OnChange += OnAchievementObjectChanged;
            }
        }

        /// <summary>
        /// Unsubscribes from the record found by id at the time of this call.
        /// </summary>
        public void DetachEventHandler()
        {
            m_AchievementObject = Frontend.Data.DataManager.OwnPlayer.AchievementsList.AllAchievements.FirstOrDefault(a => a.AchievementId == (int)AchievementId);
            if (m_AchievementObject != null)
            {
                m_AchievementObject.OnChange -= OnAchievementObjectChanged;
            }
        }

        /// <summary>
        /// Deactivates and clears the step before re-enabling the buttons and closing the window;
        /// after this IsInLastStep returns false and Start picks a step again.
        /// </summary>
        public void Stop()
        {
            m_bIsActive = false;
            if (m_CurrentStep != null)
            {
                m_CurrentStep.Deactivate();
                m_CurrentStep = null;
            }    
            // activate all GUI elements after achievement ends.
            SetUIElementsEnabledState(true);

            Application.Instance.MainUI.CloseAchievementGuideWindow();
        }

        /// <summary>
        /// Loops while the step changes. If the current step's completed conditions hold and the UI
        /// is not suppressed, the index moves forward, clamped to the last step. If the stay
        /// conditions fail, it falls back by the step's FallbackBehaviour: one back, to 0, or to
        /// FallbackTargetStep when that is in range, then clamps to 0 or more. Several steps can
        /// pass in one call. The return value is whether the window update ran.
        /// </summary>
        public bool CheckCurrentStepConditions(bool _bForceUpdate = false)
        {
            bool bNextStep = false;
            bool bStepFallback = false;

            bool bUpdate = false;
            bool bUISuppress = false;
            if (m_CurrentStep != null)
            {
                AchievementStep oldStep = m_CurrentStep;

                // iIteration counts actual step changes; for example, with 3 steps maxIterations
                // is 4, so the check at the start of the pass after the fifth change stops the
                // achievement and returns false.
                int maxIterations = m_Steps.Count+1;
                int iIteration = 0;
                // check if last step was seen for max. one time (bUISuppress == false) and condition for next step true
                do
                {
                    // loop detected: stop the achievement if more step changes than steps happen in one check
                    if (iIteration > maxIterations)
                    {
                        AchievementController.Instance.StopCurrentAchievement();
                        return false;
                    }
                    bNextStep = false;
                    bStepFallback = false;

                    // check for next step
                    if (m_CurrentStep.CheckCompletedContitionsTrue(out bUISuppress))
                    {
                        // move to next step only if UI is not suppressed
                        if (!bUISuppress)
                        {
                            m_iCurrentStepIndex++;
                            // On the last step a met condition leaves the index unchanged, and the
                            // equality check below then ends the loop.
                            m_iCurrentStepIndex = Math.Min(m_Steps.Count - 1, m_iCurrentStepIndex);
                            bNextStep = true;
                        }
                    }
                    // fallback if conditions are not fulfilled anymore
                    else if (!m_CurrentStep.CheckStayConditionsTrue() && !bUISuppress)
                    {
                        // fallback step by step
                        if (m_CurrentStep.MDStep.FallbackBehaviour == GameStaticData.MDGuidedAchievementStep.EFallbackBehaviour.OneStepBack)
                        {
                            // Going one back from index 0 gives -1, which the Math.Max below turns
                            // back into 0.
                            m_iCurrentStepIndex--;
                        }
                        // restart
                        else if (m_CurrentStep.MDStep.FallbackBehaviour == GameStaticData.MDGuidedAchievementStep.EFallbackBehaviour.Restart)
                        {
                            m_iCurrentStepIndex = 0;
                        }
                        else if (0 <= m_CurrentStep.MDStep.FallbackTargetStep && m_CurrentStep.MDStep.FallbackTargetStep < m_Steps.Count)
                        {
                            m_iCurrentStepIndex = m_CurrentStep.MDStep.FallbackTargetStep;
                        }
                        bStepFallback = true;

                        // adjust step to min. first step
                        m_iCurrentStepIndex = Math.Max(0, m_iCurrentStepIndex);
                        bNextStep = true;
                    }

                    // step was changed
                    if (bNextStep)
                    {
                        // Ends the loop when the chosen index is already current, as with the
                        // clamp at the last step or a fallback that lands on the same step;
                        // without it the loop would repeat until the iteration guard stopped the
                        // achievement.
                        if (m_CurrentStep == m_Steps[m_iCurrentStepIndex]) // handling for paralleled conditions for next step
                        {
                            break;
                        }
                        m_CurrentStep = m_Steps[m_iCurrentStepIndex];
                        bUpdate = true;
                        // A change made under suppression is carried forward in m_bUpdatePending
                        // instead of being shown now.
                        m_bUpdatePending |= bUISuppress;
                        // show intro text of the very first step
                        if (!bStepFallback && m_CurrentStep.MDStep.Visuals.InstructionTexts.Count > 0 && !IsInLastStep() && m_iCurrentStepIndex == 0 && m_bIntroAlreadyShown)
                        {
                            Application.Instance.MainUI.OpenAchievementGuideWindow(m_CurrentStep);
                            if (m_iCurrentStepIndex == 0)
                            {
                                m_bIntroAlreadyShown = true;
                            }
                        }

                        iIteration++;
                    }
                } while (bNextStep);

                // deactivate old step
                if (oldStep != m_CurrentStep)
                {
                    oldStep.Deactivate();
                }
                // activate current step
                if (!m_CurrentStep.IsActive)
                {
                    m_CurrentStep.Activate();
                }
            }

            // handling for suppressed UI on achievement guide panel
            if (bUpdate && bUISuppress)
            {
                bUpdate = false;
            }
            else if (m_bUpdatePending && !bUISuppress)
            {
                bUpdate = true;
            }

            // update view if conditions changed and ui not suppressed
            if (bUpdate || (_bForceUpdate && !bUISuppress))
            {
                bool bIsCollectable = CanCollectGuide();
                if (bIsCollectable)
                {
                    CheckShowAchievementGuideWindow(m_CurrentStep);
                }
                else if (m_CurrentStep.MDStep.Visuals.InstructionTexts.Count > 0 && !IsInLastStep())
                {
                    if (bUpdate)
                    {
                        Application.Instance.MainUI.OpenAchievementGuideWindow(m_CurrentStep, bIsCollectable);
                    }
                }
                m_bUpdatePending = false;
            }
            return bUpdate;
        }
        
        /// <summary>
        /// True only when a player and a matching record exist and the record is Running; it also
        /// refreshes the cached record.
        /// </summary>
        public bool CanStartGuide()
        {
            if (Frontend.Data.DataManager.OwnPlayer != null)
            {
                m_AchievementObject = Frontend.Data.DataManager.OwnPlayer.AchievementsList.AllAchievements.FirstOrDefault(a => a.AchievementId == (int)AchievementId);
                if (m_AchievementObject != null)
                {
                    return m_AchievementObject.State == (int)SimulationShared.EAchievementState.Running;
                }
            }
            
            return false;
        }
        
        /// <summary>
        /// Jumps straight to the last step and returns false if already there; it calls Deactivate
        /// on m_CurrentStep directly, so a step must be current, and it leaves the window and the
        /// deferred state untouched.
        /// </summary>
        public bool ActivateRewardStep()
        {
            if (m_iCurrentStepIndex == m_Steps.Count-1)
            {
                return false;
            }
            
            m_iCurrentStepIndex = m_Steps.Count-1;
            
            var oldStep = m_CurrentStep;
            oldStep.Deactivate();
            
            var newStep = m_Steps[m_iCurrentStepIndex];
            newStep.Activate();
            m_CurrentStep = newStep;
            
            return true;
        }

        /// <summary>
        /// Each part of the player, list and achievements chain is null-checked before the lookup;
        /// the result is true only for the Completed state, and the cached record is refreshed as a
        /// side effect.
        /// </summary>
        public bool CanCollectGuide()
        {
            if (Frontend.Data.DataManager.OwnPlayer != null && Frontend.Data.DataManager.OwnPlayer.AchievementsList != null && Frontend.Data.DataManager.OwnPlayer.AchievementsList.AllAchievements != null)
            {
                m_AchievementObject = Frontend.Data.DataManager.OwnPlayer.AchievementsList.AllAchievements.FirstOrDefault(a => a.AchievementId == (int)AchievementId);
                if (m_AchievementObject != null)
                {
                    return m_AchievementObject.State == (int)SimulationShared.EAchievementState.Completed;
                }
            }
            return false;
        }

        /// <summary>
        /// Same lookup as CanCollectGuide, but true only for the Collected state.
        /// </summary>
        public bool IsRewardCollected()
        {
            if (Frontend.Data.DataManager.OwnPlayer != null && Frontend.Data.DataManager.OwnPlayer.AchievementsList != null && Frontend.Data.DataManager.OwnPlayer.AchievementsList.AllAchievements != null)
            {
                m_AchievementObject = Frontend.Data.DataManager.OwnPlayer.AchievementsList.AllAchievements.FirstOrDefault(a => a.AchievementId == (int)AchievementId);
                if (m_AchievementObject != null)
                {
                    return m_AchievementObject.State == (int)SimulationShared.EAchievementState.Collected;
                }
            }
            return false;
        }
        
        /// <summary>
        /// False whenever no step is current, as before Start or after Stop.
        /// </summary>
        public bool IsInLastStep()
        {
            return m_CurrentStep != null && m_CurrentStep == m_Steps[m_Steps.Count-1];
        }
    }
}
