/*
 * Drives one step of a guided achievement, built from a static step definition and its owning
 * GuidedAchievement. Activate marks the step active, runs the step's configured on-enter action
 * (once per instance when the definition asks for that), turns on arrow and animation highlights
 * for fully qualified NUI paths, and sends a BI event; Deactivate reverses those highlights. The
 * context-menu arrow methods act only on highlights whose path starts with one of the two
 * context-menu window names, and queue their NUI updates through Application.EnqueueAction.
 * Completion and stay checks treat the definition's condition groups as an OR of ANDs, evaluating
 * each condition through StepCondition.CheckStepConditionTrue.
 */
using Frontend.Data;
using Frontend.DataExtensions;
using Magma.NUI;

namespace Frontend.Achievements
{
	public class AchievementStep
	{
		private GuidedAchievement m_Achievement;
		private GameStaticData.MDGuidedAchievementStep m_mdStep;
		/// <summary>
		/// Stays true across later Activate calls on the same instance, which is what keeps a
		/// do-once action from repeating. It is set only after the action switch finishes, so an
		/// early return from inside the switch leaves it false.
		/// </summary>
		private bool m_BActionOnEnterStepExecuted;

		public AchievementStep(GameStaticData.MDGuidedAchievementStep _mdAvmStep, GuidedAchievement _achievemnt)
		{
			m_Achievement = _achievemnt;
			m_mdStep = _mdAvmStep;
			// A new step starts inactive with its on-enter action not yet run; only Activate and
			// ActivateOldVersion set IsActive to true.
			IsActive = false;
			m_BActionOnEnterStepExecuted = false;
		}

		public void Activate()
		{
            // The Version.UseOldVersion flag sends the whole activation to ActivateOldVersion, and
            // nothing below runs in that case.
            if (Version.UseOldVersion)
            {
                ActivateOldVersion();
                return;
            }

			// IsActive is set before the on-enter action, so it is already true even if the action
			// returns early.
			IsActive = true;

			// With no owning achievement the step is only flagged active: no action, no highlights
			// and no BI event.
			if (m_Achievement != null)
			{
				// This reads as "not (do-once and already run)": a repeatable action runs on every
				// activation, and a do-once action runs only while m_BActionOnEnterStepExecuted is
				// still false.
				if ((m_mdStep.ActionOnEnterStepDoOnce && !m_BActionOnEnterStepExecuted) 
                    || !m_mdStep.ActionOnEnterStepDoOnce)
				{
					switch(m_mdStep.ActionOnEnterStep)
					{
                        case GameStaticData.MDGuidedAchievementStep.EActionOnEnterStep.ForceFinishCurrentGuide:
                            // The achievement is marked solved only while its guide cannot yet be
                            // collected, so a guide already collectable is left alone.
                            if(!m_Achievement.CanCollectGuide()) 
                                DataManager.OwnPlayer.SetAchievementSolved((int)m_Achievement.AchievementId, null);
						    break;

                        case GameStaticData.MDGuidedAchievementStep.EActionOnEnterStep.FinishAllFreeSpeedupConstrutions:
                            {
                                DataManager.OwnPlayer.GetMainBase().FinishAllFreeSpeedupConstrutions();
                            }
						    break;

                        case GameStaticData.MDGuidedAchievementStep.EActionOnEnterStep.TriggerGuidedCounterAttack2:
                            // Free constructions are finished first, and the counter attack is
                            // triggered only in the completion callback. When not connected,
                            // nothing happens for this case, though the action is still recorded
                            // as run.
                            if(DataManager.IsConnected)
                            {
                                var currentBase = DataManager.OwnPlayer.GetMainBase();
                                currentBase.FinishAllFreeSpeedupConstrutions(() =>
                                {
                                    DataManager.OwnPlayer.TriggerGuidedCounterAttack(m_Achievement.AchievementId);
                                 });
                            }
						    break;
	
						case GameStaticData.MDGuidedAchievementStep.EActionOnEnterStep.TriggerGuidedCounterAttack1:
					    case GameStaticData.MDGuidedAchievementStep.EActionOnEnterStep.TriggerGuidedCounterAttack3:
                            // Both of these actions share one path, triggering the counter attack
                            // at once, and only while connected.
                            if(DataManager.IsConnected) DataManager.OwnPlayer.TriggerGuidedCounterAttack(m_Achievement.AchievementId);
						    break;

                        case GameStaticData.MDGuidedAchievementStep.EActionOnEnterStep.SetMoveBaseZoom:
                        {
                            float fAdditionalZoom = 0.0f;

                            // The camera move applies only in the region view; in any other view
                            // this case does nothing and activation continues.
                            if (Application.Instance.CurrentViewType == View.EViewType.Region)
                            {
                                int iBlockCoord = 0;

                                // Bubble 0 targets BlockCoord[1] with no extra zoom, and bubble 1
                                // targets BlockCoord[2] with 0.2 extra zoom.
                                switch (Data.DataManager.OwnPlayer.FTUE.CurrentBubble)
                                {
                                    case 0:
                                        iBlockCoord = Data.DataManager.OwnPlayer.FTUE.BlockCoord[1];
                                        break;
                                    case 1:
                                        iBlockCoord = Data.DataManager.OwnPlayer.FTUE.BlockCoord[2];
                                        fAdditionalZoom = 0.2f;
                                        break;
                                    default:
                                        // This return leaves Activate itself, so the do-once flag,
                                        // highlights and BI event are all skipped for any other
                                        // bubble value.
                                        return;
                                }

                                SyraLin.Math.Vector3 kFocusPosition;
                                float fZoomFactor;

                                // The focus is computed to fit both the primary base position and
                                // the target block. When that fails, the view centres on the block
                                // alone with a fixed zoom of 0.7, so for bubble 1 the result is
                                // 0.7 + 0.2 = 0.9.
                                if (!Application.Instance.RegionView.CalculateCameraFocusForGridPositions(
                                    new System.Collections.Generic.List<SyraLin.Math.IntVector2> { new SyraLin.Math.IntVector2(Frontend.Data.DataManager.OwnPrimaryBase.Position), new SyraLin.Math.IntVector2(iBlockCoord) }, out kFocusPosition, out fZoomFactor))
                                {
                                    kFocusPosition = Application.Instance.RegionView.ConvertGridPositionToWorldPosition(new SyraLin.Math.IntVector2(iBlockCoord));
                                    fZoomFactor = 0.7f;
                                }

                                fZoomFactor += fAdditionalZoom;

                                Application.Instance.RegionView.CenterViewOnWorldPosition(
                                        kFocusPosition);
                                Application.Instance.RegionView.Camera.AddDriver(new View.Camera.VisCameraDriverZoom(1.0f, fZoomFactor, 1.0f));
                            }
                        }
                            break;

					case GameStaticData.MDGuidedAchievementStep.EActionOnEnterStep.UpdateAchievements:
						DataManager.OwnPlayer.PlayerUpdateAchievements();
						break;
					}

					// Recorded even when the switch matched no case, so a do-once step with an
					// unlisted action is also treated as done.
					m_BActionOnEnterStepExecuted = true;
				}

				// The cheat flag suppresses only the visual highlights; the BI event below is
				// still sent.
				if (!AchievementController.Instance.CheatHideGuideHighlights)
				{
					NuiManager.Instance.SendUpdate(_factory =>
						{
							// Only UIElement highlights of the FullQualifiedNUIElement kind are
							// touched; every other highlight type is skipped.
							foreach (var StepHighlight in m_mdStep.Highlights.Highlights)
							{
								if (StepHighlight.HighlightType == GameStaticData.EGuidedAchievementHighlightType.UIElement)
								{
									var uiHighlight = (GameStaticData.MDGuidedAchievementHighlightUIElement)StepHighlight;

									if (uiHighlight.UIElement == GameStaticData.MDGuidedAchievementHighlightUIElement.EUIElement.FullQualifiedNUIElement)
									{
										// A path ending in "." or "@" already ends with its
										// separator, so the switch name is appended directly.
										// Otherwise a "." is inserted: "Win.btn" becomes
										// "Win.btn.swtArrowVisible", and "Win." becomes
										// "Win.swtArrowVisible".
										if (uiHighlight.NUIPath.EndsWith(".") || uiHighlight.NUIPath.EndsWith("@"))
										{
											string Token = "";
											var ArrowVisibleSwitchProxy = _factory.Create<Magma.NUI.Proxy.SwitchProxy>(uiHighlight.NUIPath + Token + "swtArrowVisible");
											ArrowVisibleSwitchProxy.CurrentIndex = 1; // show the arrows

											var animation = _factory.Create<Magma.NUI.Proxy.AnimationProxy>(uiHighlight.NUIPath);

											// Going from None into Custom0Begin starts the
											// highlight animation on the element itself;
											// Deactivate sets the reverse pair.
											animation.CurrentState = new Magma.NUI.Proxy.AnimationProxy.State()
											{
												StartTrack = Magma.NUI.Proxy.EAnimationTrack.None,
												NextTrack = Magma.NUI.Proxy.EAnimationTrack.Custom0Begin
											};
										}
										else
										{
											string Token = ".";
											var ArrowVisibleSwitchProxy = _factory.Create<Magma.NUI.Proxy.SwitchProxy>(uiHighlight.NUIPath + Token + "swtArrowVisible");
											ArrowVisibleSwitchProxy.CurrentIndex = 1; // show the arrows

											var animation = _factory.Create<Magma.NUI.Proxy.AnimationProxy>(uiHighlight.NUIPath);

											animation.CurrentState = new Magma.NUI.Proxy.AnimationProxy.State()
											{
												StartTrack = Magma.NUI.Proxy.EAnimationTrack.None,
												NextTrack = Magma.NUI.Proxy.EAnimationTrack.Custom0Begin
											};
										}
									}
								}
							}
						});
				}

				// When the step has no display name, a fixed placeholder name is sent instead, so
				// the event always carries a step name.
				AchievementController.Instance.GenerateAchievementBIEvent(m_Achievement.AchievementId, m_mdStep.Visuals.DisplayName != null ? m_mdStep.Visuals.DisplayName : "FTUE_REWORK_NoStepNameYet");
			}
		}

        /// <summary>
        /// Same sequence as Activate, except that the three counter-attack actions are triggered
        /// without checking DataManager.IsConnected. Called directly, it does not consult
        /// Version.UseOldVersion.
        /// </summary>
        public void ActivateOldVersion()
		{
			IsActive = true;

			if (m_Achievement != null)
			{
				if ((m_mdStep.ActionOnEnterStepDoOnce && !m_BActionOnEnterStepExecuted) 
                    || !m_mdStep.ActionOnEnterStepDoOnce)
				{
					switch(m_mdStep.ActionOnEnterStep)
					{
                        case GameStaticData.MDGuidedAchievementStep.EActionOnEnterStep.ForceFinishCurrentGuide:
                            if(!m_Achievement.CanCollectGuide()) 
                                DataManager.OwnPlayer.SetAchievementSolved((int)m_Achievement.AchievementId, null);
						    break;

                        case GameStaticData.MDGuidedAchievementStep.EActionOnEnterStep.FinishAllFreeSpeedupConstrutions:
                            {
                                DataManager.OwnPlayer.GetMainBase().FinishAllFreeSpeedupConstrutions();
                            }
						    break;

                        case GameStaticData.MDGuidedAchievementStep.EActionOnEnterStep.TriggerGuidedCounterAttack2:
                            // The counter attack is triggered from the completion callback of
                            // finishing the free constructions, as in Activate.
                            var currentBase = DataManager.OwnPlayer.GetMainBase();
                            currentBase.FinishAllFreeSpeedupConstrutions(() =>
                            {
                                DataManager.OwnPlayer.TriggerGuidedCounterAttack(m_Achievement.AchievementId);
                            });
						    break;
	
						case GameStaticData.MDGuidedAchievementStep.EActionOnEnterStep.TriggerGuidedCounterAttack1:
					    case GameStaticData.MDGuidedAchievementStep.EActionOnEnterStep.TriggerGuidedCounterAttack3:
                            DataManager.OwnPlayer.TriggerGuidedCounterAttack(m_Achievement.AchievementId);
						    break;

                        case GameStaticData.MDGuidedAchievementStep.EActionOnEnterStep.SetMoveBaseZoom:
                        {
                            float fAdditionalZoom = 0.0f;

                            if (Application.Instance.CurrentViewType == View.EViewType.Region)
                            {
                                int iBlockCoord = 0;

                                switch (Data.DataManager.OwnPlayer.FTUE.CurrentBubble)
                                {
                                    case 0:
                                        iBlockCoord = Data.DataManager.OwnPlayer.FTUE.BlockCoord[1];
                                        break;
                                    case 1:
                                        iBlockCoord = Data.DataManager.OwnPlayer.FTUE.BlockCoord[2];
                                        fAdditionalZoom = 0.2f;
                                        break;
                                    default:
                                        // As in Activate, this leaves the method and skips the
                                        // do-once flag, the highlights and the BI event.
                                        return;
                                }

                                SyraLin.Math.Vector3 kFocusPosition;
                                float fZoomFactor;

                                if (!Application.Instance.RegionView.CalculateCameraFocusForGridPositions(
                                    new System.Collections.Generic.List<SyraLin.Math.IntVector2> { new SyraLin.Math.IntVector2(Frontend.Data.DataManager.OwnPrimaryBase.Position), new SyraLin.Math.IntVector2(iBlockCoord) }, out kFocusPosition, out fZoomFactor))
                                {
                                    kFocusPosition = Application.Instance.RegionView.ConvertGridPositionToWorldPosition(new SyraLin.Math.IntVector2(iBlockCoord));
                                    fZoomFactor = 0.7f;
                                }

                                fZoomFactor += fAdditionalZoom;

                                Application.Instance.RegionView.CenterViewOnWorldPosition(
                                        kFocusPosition);
                                Application.Instance.RegionView.Camera.AddDriver(new View.Camera.VisCameraDriverZoom(1.0f, fZoomFactor, 1.0f));
                            }
                        }
                            break;

					case GameStaticData.MDGuidedAchievementStep.EActionOnEnterStep.UpdateAchievements:
						DataManager.OwnPlayer.PlayerUpdateAchievements();
						break;
					}

					m_BActionOnEnterStepExecuted = true;
				}

				if (!AchievementController.Instance.CheatHideGuideHighlights)
				{
					NuiManager.Instance.SendUpdate(_factory =>
						{
							foreach (var StepHighlight in m_mdStep.Highlights.Highlights)
							{
								if (StepHighlight.HighlightType == GameStaticData.EGuidedAchievementHighlightType.UIElement)
								{
									var uiHighlight = (GameStaticData.MDGuidedAchievementHighlightUIElement)StepHighlight;

									if (uiHighlight.UIElement == GameStaticData.MDGuidedAchievementHighlightUIElement.EUIElement.FullQualifiedNUIElement)
									{
										if (uiHighlight.NUIPath.EndsWith(".") || uiHighlight.NUIPath.EndsWith("@"))
										{
											string Token = "";
											var ArrowVisibleSwitchProxy = _factory.Create<Magma.NUI.Proxy.SwitchProxy>(uiHighlight.NUIPath + Token + "swtArrowVisible");
											ArrowVisibleSwitchProxy.CurrentIndex = 1; // show the arrows

											var animation = _factory.Create<Magma.NUI.Proxy.AnimationProxy>(uiHighlight.NUIPath);

											animation.CurrentState = new Magma.NUI.Proxy.AnimationProxy.State()
											{
												StartTrack = Magma.NUI.Proxy.EAnimationTrack.None,
												NextTrack = Magma.NUI.Proxy.EAnimationTrack.Custom0Begin
											};
										}
										else
										{
											string Token = ".";
											var ArrowVisibleSwitchProxy = _factory.Create<Magma.NUI.Proxy.SwitchProxy>(uiHighlight.NUIPath + Token + "swtArrowVisible");
											ArrowVisibleSwitchProxy.CurrentIndex = 1; // show the arrows

											var animation = _factory.Create<Magma.NUI.Proxy.AnimationProxy>(uiHighlight.NUIPath);

											animation.CurrentState = new Magma.NUI.Proxy.AnimationProxy.State()
											{
												StartTrack = Magma.NUI.Proxy.EAnimationTrack.None,
												NextTrack = Magma.NUI.Proxy.EAnimationTrack.Custom0Begin
											};
										}
									}
								}
							}
						});
				}

				AchievementController.Instance.GenerateAchievementBIEvent(m_Achievement.AchievementId, m_mdStep.Visuals.DisplayName != null ? m_mdStep.Visuals.DisplayName : "FTUE_REWORK_NoStepNameYet");
			}
		}

		/// <summary>
		/// Undoes the highlights Activate turns on for the same paths. It is not gated by the cheat
		/// flag or by a null achievement, and it does not reset the do-once flag, so a do-once
		/// action will not run again on reactivation.
		/// </summary>
		public void Deactivate()
		{
			IsActive = false;

			//
			// disable the nui elements we explicitly set to be visible
			//
			NuiManager.Instance.SendUpdate(_factory =>
				{
					foreach (var StepHighlight in m_mdStep.Highlights.Highlights)
					{
						if (StepHighlight.HighlightType == GameStaticData.EGuidedAchievementHighlightType.UIElement)
						{
							var uiHighlight = (GameStaticData.MDGuidedAchievementHighlightUIElement)StepHighlight;

							if (uiHighlight.UIElement == GameStaticData.MDGuidedAchievementHighlightUIElement.EUIElement.FullQualifiedNUIElement)
							{
								var animation = _factory.Create<Magma.NUI.Proxy.AnimationProxy>(uiHighlight.NUIPath);

								// Custom0Begin to None is the reverse of the transition Activate
								// sets.
								animation.CurrentState = new Magma.NUI.Proxy.AnimationProxy.State()
								{
									StartTrack = Magma.NUI.Proxy.EAnimationTrack.Custom0Begin,
									NextTrack = Magma.NUI.Proxy.EAnimationTrack.None
								};

								// Uses the same separator rule as Activate, so the switch path
								// matches the one that was shown.
								if (uiHighlight.NUIPath.EndsWith(".") || uiHighlight.NUIPath.EndsWith("@"))
								{
									string Token = "";
									var ArrowVisibleSwitchProxy = _factory.Create<Magma.NUI.Proxy.SwitchProxy>(uiHighlight.NUIPath + Token + "swtArrowVisible");
									ArrowVisibleSwitchProxy.CurrentIndex = 0; // hide the arrows
								}
								else
								{
									string Token = ".";
									var ArrowVisibleSwitchProxy = _factory.Create<Magma.NUI.Proxy.SwitchProxy>(uiHighlight.NUIPath + Token + "swtArrowVisible");
									ArrowVisibleSwitchProxy.CurrentIndex = 0; // hide the arrows
								}
							}
						}
					}
				});
		}

		/// <summary>
		/// Hides the arrow only for context-menu highlights, deferring the NUI update through
		/// Application.EnqueueAction instead of sending it immediately.
		/// </summary>
		public void HideContextMenuArrow()
		{
			foreach (var StepHighlight in m_mdStep.Highlights.Highlights)
			{
				if (StepHighlight.HighlightType == GameStaticData.EGuidedAchievementHighlightType.UIElement)
				{
					// uiHighlight is declared inside the loop body, so each queued lambda captures
					// its own highlight, not the last one in the list.
					var uiHighlight = (GameStaticData.MDGuidedAchievementHighlightUIElement)StepHighlight;
					{
						if (uiHighlight.UIElement == GameStaticData.MDGuidedAchievementHighlightUIElement.EUIElement.FullQualifiedNUIElement)
						{
							if (uiHighlight.NUIPath.StartsWith("BuildingContextMenuWindow") || uiHighlight.NUIPath.StartsWith("RegionContextMenuWindow"))
							{
								Application.Instance.EnqueueAction(() => 
									{
										NuiManager.Instance.SendUpdate(_factory =>
											{
												// The switch path comes from renaming the animation
												// widget in place, for example
												// "BuildingContextMenuWindow.x.aniTutorialButton"
												// becomes
												// "BuildingContextMenuWindow.x.swtArrowVisible".
												string Widget = uiHighlight.NUIPath.Replace("aniTutorialButton", "swtArrowVisible");
												var ArrowVisibleSwitchProxy = _factory.Create<Magma.NUI.Proxy.SwitchProxy>(Widget);
												ArrowVisibleSwitchProxy.CurrentIndex = 0; // hide the arrow
											});
									});
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Sets the arrow switch's Rotation to iAngle for each context-menu highlight, using the
		/// same path rewrite and the same deferred update as HideContextMenuArrow.
		/// </summary>
		public void RotateContextMenuArrow(int iAngle)
		{
			foreach (var StepHighlight in m_mdStep.Highlights.Highlights)
			{
				if (StepHighlight.HighlightType == GameStaticData.EGuidedAchievementHighlightType.UIElement)
				{
					var uiHighlight = (GameStaticData.MDGuidedAchievementHighlightUIElement)StepHighlight;
					{
						if (uiHighlight.UIElement == GameStaticData.MDGuidedAchievementHighlightUIElement.EUIElement.FullQualifiedNUIElement)
						{
							if (uiHighlight.NUIPath.StartsWith("BuildingContextMenuWindow") || uiHighlight.NUIPath.StartsWith("RegionContextMenuWindow"))
							{
								Application.Instance.EnqueueAction(() => 
									{
										NuiManager.Instance.SendUpdate(_factory =>
											{
												string Widget = uiHighlight.NUIPath.Replace("aniTutorialButton", "swtArrowVisible");
												var ArrowVisibleSwitchProxy = _factory.Create<Magma.NUI.Proxy.SwitchProxy>(Widget);
												ArrowVisibleSwitchProxy.Rotation = iAngle;
											});
									});
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Counterpart of HideContextMenuArrow: it sets the switch index to 1 instead of 0, with
		/// the same filter, path rewrite and deferral.
		/// </summary>
		public void ShowContextMenuArrow()
		{
			foreach (var StepHighlight in m_mdStep.Highlights.Highlights)
			{
				if (StepHighlight.HighlightType == GameStaticData.EGuidedAchievementHighlightType.UIElement)
				{
					var uiHighlight = (GameStaticData.MDGuidedAchievementHighlightUIElement)StepHighlight;
					{
						if (uiHighlight.UIElement == GameStaticData.MDGuidedAchievementHighlightUIElement.EUIElement.FullQualifiedNUIElement)
						{
							if (uiHighlight.NUIPath.StartsWith("BuildingContextMenuWindow") || uiHighlight.NUIPath.StartsWith("RegionContextMenuWindow"))
							{
								Application.Instance.EnqueueAction(() =>
								{									
									NuiManager.Instance.SendUpdate(_factory =>
									{
										string Widget = uiHighlight.NUIPath.Replace("aniTutorialButton", "swtArrowVisible");
										var ArrowVisibleSwitchProxy = _factory.Create<Magma.NUI.Proxy.SwitchProxy>(Widget);
										ArrowVisibleSwitchProxy.CurrentIndex = 1; // show the arrow
									});
								});
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Uses the same filter as the three context-menu arrow methods and returns at the first
		/// match. An empty highlight list gives false.
		/// </summary>
		public bool HasContextMenuHighlight()
		{
			foreach (var StepHighlight in m_mdStep.Highlights.Highlights)
			{
				if (StepHighlight.HighlightType == GameStaticData.EGuidedAchievementHighlightType.UIElement)
				{
					var uiHighlight = (GameStaticData.MDGuidedAchievementHighlightUIElement)StepHighlight;

					if (uiHighlight.UIElement == GameStaticData.MDGuidedAchievementHighlightUIElement.EUIElement.FullQualifiedNUIElement)
					{
						if (uiHighlight.NUIPath.StartsWith("BuildingContextMenuWindow") || uiHighlight.NUIPath.StartsWith("RegionContextMenuWindow"))
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		public GameStaticData.MDGuidedAchievementStep MDStep
		{
			get
			{
				return m_mdStep;
			}
		}

		public GuidedAchievement Achievement
		{
			get
			{
				return m_Achievement;
			}
		}

		/// <summary>
		/// True from Activate until Deactivate; only this class changes it.
		/// </summary>
		public bool IsActive
		{
			get;
			private set;
		}

		/// <summary>
		/// Returns true when at least one condition group has all of its conditions true. An empty
		/// group counts as true, and a step with no groups returns false. The out flag is true if
		/// any condition checked reported a pending async answer.
		/// </summary>
		public bool CheckCompletedContitionsTrue(out bool _bAwaitingAsyncResponse)
		{
			_bAwaitingAsyncResponse = false;

			//
			// check each condition group
			// it is a logical or
			//
			bool bOne = false;

			// Example: groups {A, B} and {C}, with A false. A fails and B is skipped, then C is
			// checked; if C is true, the result is true and any later groups are not checked.
			foreach (var condgroup in m_mdStep.StepCompletionConditions)
			{
				bool bAnd = true;
				//
				// iterate over conditions inside one group
				// its a logical and
				//
				foreach (var cond in condgroup.Steps)
				{
					bool bAsync = false;
					// Starting from true and breaking on the first false gives a short-circuit
					// AND, so conditions after a failing one are never evaluated.
					bAnd &= Achievements.StepCondition.CheckStepConditionTrue(cond, out bAsync);
					// Only conditions actually evaluated can set the async flag, because of the
					// short-circuit breaks.
					_bAwaitingAsyncResponse |= bAsync;

					if (!bAnd)
						break;
				}

				bOne |= bAnd;

				// The first fully satisfied group ends the search, giving a short-circuit OR over
				// the groups.
				if (bOne)
					break;
			}

			return bOne;
		}

		/// <summary>
		/// Uses the same OR-of-AND evaluation over the stay conditions, passing true as the extra
		/// argument to CheckStepConditionTrue. With no stay groups it returns false.
		/// </summary>
		public bool CheckStayConditionsTrue()
		{
			//
			// check each condition group
			// it is a logical or
			//
			bool bOne = false;
			// The async flag is required by the call's out parameter, but its value is never read
			// or returned here.
			bool bAsync = false;

			foreach (var condgroup in m_mdStep.StepStayConditions)
			{
				bool bAnd = true;
				//
				// iterate over conditions inside one group
				// its a logical and
				//
				foreach (var cond in condgroup.Steps)
				{
					// The first false condition ends this group's check, as in
					// CheckCompletedContitionsTrue.
					bAnd &= Achievements.StepCondition.CheckStepConditionTrue(cond, out bAsync, true);

					if (!bAnd)
						break;
				}

				bOne |= bAnd;

				// The first group whose conditions all hold ends the loop, and the result is true.
				if (bOne)
					break;
			}

			return bOne;
		}
	}
}
