/*
 * Floating overlay that follows one world object, typically a building, in the base or combat
 * view. It projects the object's world position plus an offset to screen pixels, and moves its
 * group whenever the object or the camera moves. For resource buildings and nuclear power plants
 * in the player's own base, it works out a collect state on every UI tick and after each
 * collection event. From that state it picks the collect bubble texture, and after a failed
 * collection it dims the icon for five seconds. Open attaches the position, collection and
 * achievement handlers, and Close and Dispose detach them; the remaining setters drive the health
 * bar, target marker, fuel rod and research widgets through NuiManager updates.
 */
#region Using

using System;
using System.Linq;
using GameStaticData;
using Frontend.Achievements;
using Frontend.Data;
using Frontend.DataExtensions;
using Frontend.UI.Util;
using Frontend.UI.Windows.Shared;
using Frontend.View;
using Frontend.View.Base.VisEntities;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using GameState;
using SyraLin.Math;
using SystemMath = System.Math;
using Time = Frontend.UI.Util.Time;
using Localization = SyraLin.Localization;


#endregion

namespace Frontend.UI.Windows.Base
{
	public abstract class BaseEntityInformationHUD : Window<UI>, IEntityInformationHUD
	{
		#region Member Variables

		/// <summary>
		/// Inserted between the window name and the control path of the collect bubble controls.
		/// </summary>
		string m_sEntityGroupName = "";
		bool m_bHealthbarVisible;
		/// <summary>
		/// Last ratio passed to SetHealthRatio; the bar is shown only while it lies strictly
		/// between 0 and 1.
		/// </summary>
		float m_HealthRatio = 1.0f;
		bool m_bCollectResourcesVisible;
		bool m_bFuelRodButtonVisible;
		int m_iUpgradeAvailableCount;
		Vector3 m_Offset = Vector3.Zero;
		/// <summary>
		/// Last computed collect state; it is compared with each new state to decide whether the
		/// texture must change, and it also selects the texture suffix.
		/// </summary>
		EBuildingCollectResourceState m_eCollectState;
		/// <summary>
		/// Server step at which a failed collection began dimming the icon; 0 means no dimming is
		/// active.
		/// </summary>
		long m_iTransparencyStep;
		/// <summary>
		/// Incremented for each collection event that matches this building; while it is 0 the
		/// storage-full timer never shows.
		/// </summary>
		int m_iBuildingCollectedCount;
		VisObject m_VisObject;
		/// <summary>
		/// Cached so that the setter can skip updates when the value has not changed.
		/// </summary>
		EPreferedTargetMarkerHUDStatus m_eTargetMarkerVisibleStatus;
		/// <summary>
		/// Set by Open; it limits the per-tick collect polling to the player's own base.
		/// </summary>
		private bool m_bIsOwnBase;
		/// <summary>
		/// Whether the timer was shown on the previous tick, so that the entrance animation plays
		/// only when the timer goes from hidden to shown.
		/// </summary>
		private bool m_bStorageFullTimerVisible;

		#endregion

		#region Constructor/Destructor

		/// <summary>
		/// The object is stored without being checked, and Open dereferences it, so it must be
		/// non-null before Open is called.
		/// </summary>
		public BaseEntityInformationHUD(UI _ui, string _sNUIFile, VisObject visObject, Vector3 _offset, string _sPostfix) : base(_ui, _sNUIFile, EWindowLayer.GameOverlay, _sPostfix, true)
		{
			m_VisObject = visObject;
			m_Offset = _offset;
			EventHandlers[Magma.NUI.Events.EventType.ControlClicked] = OnButtonClicked;

		}

		public override void Dispose()
		{
			base.Dispose();

			if(m_VisObject != null)
			{
				m_VisObject.PositionWorldChanged -= OnPositionWorldChanged;
			}
			m_VisObject = null;
			// Detached unconditionally, because removing a handler that was never added is
			// harmless for a C# event.
			BaseExtensions.BuildingCollected -= OnBuildingCollected;
		}

		#endregion
		#region Public Methods

		/// <summary>
		/// Opens the window and attaches the handlers, then pushes the initial collect, health bar
		/// and position state.
		/// </summary>
		public void Open(bool _bIsOwnBase)
		{
			base.Open(false);
			m_bIsOwnBase = _bIsOwnBase;
			// Added here and removed in Close and Dispose, so every Open should be matched by one
			// of them.
			m_VisObject.PositionWorldChanged += OnPositionWorldChanged;
			if(m_bIsOwnBase == true)
			{
				if(ShallShowResourceIcon())
				{
					BaseExtensions.BuildingCollected += OnBuildingCollected;
					// Runs before SetCollectIconTexture so that the texture suffix is picked from
					// a fresh state; the texture is then set even when the state did not change.
					UpdateCollectState();
					SetCollectIconTexture();
					UpdateCollectIcon();
				}
			}
			SetHealthbarTexture();
			UpdateLevelState();
			UpdatePosition();
			SendToBack();

			// The achievement listener is attached only at an early FTUE progress (0 or 1), where
			// the grind collect tutorial highlight may apply.
			if (DataManager.OwnPlayer.FTUEProgress <= 1)
			{
				AchievementController.Instance.CurrentAchievementChanged += OnCurrentAchievementChanged;
			}
		}

		/// <summary>
		/// Mirrors Open: it detaches the handlers and then closes the window last.
		/// </summary>
		public void Close()
		{
			AchievementController.Instance.CurrentAchievementChanged -= OnCurrentAchievementChanged;

			if(m_VisObject != null)
			{
				m_VisObject.PositionWorldChanged -= OnPositionWorldChanged;
			}

			if(ShallShowResourceIcon())
			{
				BaseExtensions.BuildingCollected -= OnBuildingCollected;   
			}
			Close(false);
		}

		public void Show()
		{
			Show(false, false);
		}

		public void Hide()
		{
			Hide(false);
		}

		/// <summary>
		/// Adds the offset to the object's world position, converts the result to screen
		/// coordinates with the current view, and moves grpHUD by that many pixels. For a UI that
		/// is neither BaseUI nor CombatUI, the HUD stays where it is.
		/// </summary>
		public void UpdatePosition()
		{
			if (!IsOpen)
				return;

			Vector2 screen = Vector2.Zero;
			if(UI is BaseUI)
			{
				screen = (UI as BaseUI).View.ConvertWorldToScreen(m_VisObject.PositionWorld + m_Offset, false);
			}
			else if(UI is CombatUI)
			{
				screen = (UI as CombatUI).View.ConvertWorldToScreen(m_VisObject.PositionWorld + m_Offset, false);
			}
			else
			{
				return;
			}

			NuiManager.Instance.SendUpdate(factory =>
			{
				GroupProxy hud = factory.Create<GroupProxy>(Name + ".grpHUD@");

				hud.TranslationX = new Measure{ Count = screen.X, Unit = Unit.Pixel };
				hud.TranslationY = new Measure{ Count = screen.Y, Unit = Unit.Pixel };
			} );
		}

		public void SetHealthbarTexture()
		{
			string sColor = NUIColors.ConvertAssetTypeToColor((UI as BaseUI).View.AssetType);

			NuiManager.Instance.SendUpdate(factory =>
			{
				BevelProxy bevel = factory.Create<BevelProxy>(Name + "@swtHealthbarVisible.sliderHealthBar.sliderConstructionProgress.bvlFront");
				bevel.Color = sColor;
			} );
		}

		/// <summary>
		/// Shows the bar only for a partly damaged ratio. For example, 0.5 gives the value 50, and
		/// 0.004 truncates to 0 but is raised to 1 so the bar never looks empty. A ratio of 0, 1 or
		/// outside that range leaves index 0, which hides the bar.
		/// </summary>
		public void SetHealthRatio(float _fRatio)
		{
			m_HealthRatio = _fRatio;

			NuiManager.Instance.SendUpdate(factory =>
			{
				SwitchProxy swtHealthbarVisible = factory.Create<SwitchProxy>(Name + "@swtHealthbarVisible");
				// The index is reset first so that any ratio failing the check hides the bar in
				// the same update.
				swtHealthbarVisible.CurrentIndex = 0;

				if ( m_HealthRatio > 0f && m_HealthRatio < 1f )
				{
					swtHealthbarVisible.CurrentIndex = 1;
					factory.Create<SliderProxy>(Name + "@swtHealthbarVisible.sliderHealthBar.sliderConstructionProgress").Value = SystemMath.Max(1,(int)(m_HealthRatio * 100.0f));
				}

			} );
		}

		public bool IsInFullState()
		{
			return m_eCollectState == EBuildingCollectResourceState.GlobalFull;
		}

		/// <summary>
		/// True during the five seconds of server steps after a failed collection; for example,
		/// with the dimming started at step s, it stays true until the current step reaches s plus
		/// the steps for 5 seconds.
		/// </summary>
		public bool IsTransparent()
		{
			return m_iTransparencyStep > 0 && DataManager.GetCurrentServerStep() - m_iTransparencyStep < DataManager.GetStepsForSeconds(5);
		}

		/// <summary>
		/// The error text is shown only when no dimming is active, so repeated taps within the five
		/// seconds do not stack messages; each call restarts the five second window, however.
		/// </summary>
		public void ShowCollectionFailure()
		{
			if(ShallShowResourceIcon())
			{
				if(!IsTransparent())
				{
					VisBuilding visBuilding = m_VisObject as VisBuilding;
					string sResourceType = "";
					var type = visBuilding.BuildingObject.GetResourceProductionType();
					switch(type)
					{
					case EResourceType.GrindResource: sResourceType = Localization.Localization.TranslateFormat("GrindStorageName"); break;
					case EResourceType.ProgressResource: sResourceType = Localization.Localization.TranslateFormat("ProgressStorageName"); break;
					case EResourceType.SpeedupResource: sResourceType = Localization.Localization.TranslateFormat("SpeedUpStorageName"); break;
					}

					string strMessage = Localization.Localization.TranslateFormat("GlobalStorageFullUpgradeStorageName", sResourceType);

					Application.Instance.MainUI.ShowFadingErrorText(strMessage, "CodeRed");
				}

				m_iTransparencyStep = DataManager.GetCurrentServerStep();
				SwitchTransparencyState(true);
			}	
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Index 1 shows the dimmed icon variant and index 0 the normal one.
		/// </summary>
		private void SwitchTransparencyState(bool bOn)
		{
			NuiManager.Instance.SendUpdate(factory =>
				{
					SwitchProxy swtResourceIconState = factory.Create<SwitchProxy>(Name + "@ResourceIconSwitch");
					swtResourceIconState.CurrentIndex = bOn ? 1 : 0;
				});
		}

		/// <summary>
		/// Writes the same texture to the normal and the dimmed bitmap, so switching the
		/// transparency state changes only the look and not the resource shown.
		/// </summary>
		private void SetCollectIconTexture()
		{
			if(ShallShowResourceIcon())
			{
				VisBuilding visBuilding = m_VisObject as VisBuilding;
				NuiManager.Instance.SendUpdate(factory =>
					{
						SwitchProxy swtShowCollectBubble = factory.Create<SwitchProxy>(Name + m_sEntityGroupName + "@swtShowCollectBubble");
						swtShowCollectBubble.CurrentIndex = 1;

						string sTexture = GetAppropriateCollectIconTextureName();
						EResourceType resourceType = visBuilding.BuildingObject.GetResourceProductionType();

						BitmapProxy brpResourceIcon = factory.Create<BitmapProxy>(Name + m_sEntityGroupName + "@ResourceIcon");
						BitmapProxy brpResourceIconTransparent = factory.Create<BitmapProxy>(Name + m_sEntityGroupName + "@ResourceIconTransparent");

						brpResourceIcon.Texture = sTexture;
						brpResourceIconTransparent.Texture = sTexture;
					});
			}
		}


		/// <summary>
		/// The bubble is shown only for a building whose build has not started or has finished
		/// (BuildStartStep is -1), with no construction running, a collectable state, and the
		/// building not being moved.
		/// </summary>
		private void UpdateCollectIcon()
		{
			if(ShallShowResourceIcon())
			{
				VisBuilding visBuilding = m_VisObject as VisBuilding;
				IBase _base = DataManager.OwnPlayer.GetBase((UI as BaseUI).View.CurrentBaseId);
				bool bShowIcon = true;
				bShowIcon = bShowIcon && visBuilding.BuildingObject.BuildStartStep == -1;
				bShowIcon = bShowIcon && visBuilding.BuildingObject.IsConstructionRunning == false;
				bShowIcon = bShowIcon && m_eCollectState != EBuildingCollectResourceState.NotCollectable;
				bShowIcon = bShowIcon && !visBuilding.IsInMoveState;
				
				NuiManager.Instance.SendUpdate(factory =>
					{
						SwitchProxy swtShowCollectBubble = factory.Create<SwitchProxy>(Name + m_sEntityGroupName + ".swtShowCollectBubble@");
						swtShowCollectBubble.CurrentIndex = bShowIcon ? 1 : 0;
					});

				// The exact complement of IsTransparent once the dimming has started: after five
				// seconds the icon is restored and the step is cleared.
				if(m_iTransparencyStep > 0 && DataManager.GetCurrentServerStep() - m_iTransparencyStep >= DataManager.GetStepsForSeconds(5))
				{
					SwitchTransparencyState(false);
					m_iTransparencyStep = 0;
				}
			}
		}

		/// <summary>
		/// After a collection, the state is queried with the cooldown ignored. The building then
		/// keeps ignoring the cooldown only while the global storage is full, so later ticks report
		/// the full state right away instead of waiting for the cooldown.
		/// </summary>
		private void UpdateCollectState(bool _bJustCollected = false)
		{
			if(ShallShowResourceIcon())
			{
				VisBuilding visBuilding = m_VisObject as VisBuilding;
				EBuildingCollectResourceState newCollectState = EBuildingCollectResourceState.NotCollectable;
				if(_bJustCollected == true)
				{
					newCollectState = visBuilding.BuildingObject.GetBuildingCollectResourceState(DataManager.OwnPlayer, visBuilding.LastCollectionTime, true);
					visBuilding.IgnoreCollectionCooldown = newCollectState == EBuildingCollectResourceState.GlobalFull;
				}
				else
				{
					newCollectState = visBuilding.BuildingObject.GetBuildingCollectResourceState(DataManager.OwnPlayer, visBuilding.LastCollectionTime, visBuilding.IgnoreCollectionCooldown);
				}

				bool bUpdateTexture = m_eCollectState != newCollectState;
				m_eCollectState = newCollectState;

				// A NotCollectable state keeps the old texture, because the bubble is hidden
				// anyway by UpdateCollectIcon.
				if(newCollectState != EBuildingCollectResourceState.NotCollectable)
				{
					if(bUpdateTexture == true)
					{
						SetCollectIconTexture();		
					}
				}
			}
		}

		private void OnCurrentAchievementChanged()
		{
			CheckShowGuideHighlight();
		}

		/// <summary>
		/// Applies only to buildings whose master data produces the grind resource. While the
		/// current achievement highlights the grind collect icon, it plays the tutorial animation
		/// and shows the arrow; otherwise it rewinds the animation and hides the arrow.
		/// </summary>
		private void CheckShowGuideHighlight()
		{
			VisBuilding visBuilding = m_VisObject as VisBuilding;
			if (visBuilding != null && visBuilding.BuildingObject != null)
			{
				var mdBuilding = MDMain.Instance.Buildings.GetById(visBuilding.BuildingObject.MDBuildingId);
				if (mdBuilding != null && mdBuilding.GetResourceProductionType() == EResourceType.GrindResource )
				{
					bool bSHowGuideHighlight = AchievementController.Instance.GetCurrentUIHighlights().Any(h => h.UIElement == MDGuidedAchievementHighlightUIElement.EUIElement.ResourceCollectIconGrind);
					NuiManager.Instance.SendUpdate( factory =>
					{
						AnimationProxy aniResourceCollectIcon = factory.Create<AnimationProxy>(Name + ".grpHUD.btnAniCollectResources@aniTutorialButton");
						if (bSHowGuideHighlight == true)
						{
							aniResourceCollectIcon.CurrentState = new AnimationProxy.State()
							{
								StartTrack = EAnimationTrack.None,
								NextTrack = EAnimationTrack.Custom0Begin,
							};
						}
						else
						{
							aniResourceCollectIcon.CurrentState = new AnimationProxy.State()
							{
								StartTrack = EAnimationTrack.Custom0Begin,
								NextTrack = EAnimationTrack.None,
							};
						}

						SwitchProxy swtArrow = factory.Create<SwitchProxy>(Name + ".grpHUD.btnAniCollectResources@swtArrowVisible");
						swtArrow.CurrentIndex = bSHowGuideHighlight == true ? 1 : 0;
					});
				}
			}
		}

		/// <summary>
		/// Shows the time until storage is full for about two seconds after the latest collection.
		/// For example, with a collection at step s, the timer stays on while the seconds for (now
		/// − s) are at most 2, and only once at least one collection event has been seen.
		/// </summary>
		private void UpdateStorageFullTimer()
		{
			var visBuilding = m_VisObject as VisBuilding;
			bool bShowTimeUntilStorageFull = false;
			if (m_iBuildingCollectedCount > 0)
			{
				var stepNow = DataManager.GetCurrentServerStep();
				if(DataManager.GetSecondsForSteps(stepNow - visBuilding.LastCollectionTime) <= 2)
				{
					bShowTimeUntilStorageFull = true;
				}
			}

			NuiManager.Instance.SendUpdate( factory =>
				{
					SwitchProxy swtTimeUntilStorageFull = factory.Create<SwitchProxy>( string.Format( "{0}@swtTimeUntilStorageFull", Name ));
					if (bShowTimeUntilStorageFull == true)
					{
						swtTimeUntilStorageFull.CurrentIndex = 1;
						factory.Create<LabelProxy>(Name + "@lblTimeUntilStorageFull").Text = Localization.Localization.TranslateFormat("Storage full in: <timer>", 
							Time.FormatSecondsFull(visBuilding.BuildingObject.GetTimeUntilStorageFullSeconds(), false));
						if (m_bStorageFullTimerVisible == false)
						{
							AnimationProxy aniTimeUntilStorageFull = factory.Create<AnimationProxy>( string.Format( "{0}.aniTimeUntilStorageFull@", Name ) );
							aniTimeUntilStorageFull.CurrentState = new AnimationProxy.State()
								{
									StartTrack = EAnimationTrack.None,
									NextTrack = EAnimationTrack.Custom0Begin,
								};
						}
					}
					else
					{
						swtTimeUntilStorageFull.CurrentIndex = 0;
					}
				} );
				
			// Stored after the update has been queued, so the closure above still sees the value
			// from the previous tick when deciding on the animation.
			m_bStorageFullTimerVisible = bShowTimeUntilStorageFull;
		}

		/// <summary>
		/// Builds the base name from the resource type and then adds a suffix from the state: 1
		/// while neither storage is full, 2 when only the local storage is full, and 3 when the
		/// global storage is full. For example, a progress building with a full local storage gives
		/// IconCollectProgressState2, and NotCollectable keeps the bare name.
		/// </summary>
		private string GetAppropriateCollectIconTextureName()
		{
			string sTexture = "IconMissing";
			if(ShallShowResourceIcon())
			{
				VisBuilding visBuilding = m_VisObject as VisBuilding;
				EResourceType eResourceType = visBuilding.BuildingObject.GetResourceProductionType();
				switch(eResourceType)
				{
				case EResourceType.GrindResource: sTexture = "IconCollectGrindingState"; break;
				case EResourceType.ProgressResource: sTexture = "IconCollectProgressState"; break;
				case EResourceType.SpeedupResource: sTexture = "IconCollectSpeedUpState"; break;
				}
				switch (m_eCollectState)
				{
				case EBuildingCollectResourceState.NotCollectable: // nothing to do
					break;
				case EBuildingCollectResourceState.LocalNotFullGlobalNotFull:
					sTexture += "1";
					break;
				case EBuildingCollectResourceState.LocalFullGlobalNotFull:
					sTexture += "2";
					break;
				case EBuildingCollectResourceState.GlobalFull:
					sTexture += "3";
					break;
				default:
					sTexture = "IconMissing";
					break;
				}
			}
			return sTexture;
		}

		/// <summary>
		/// Only the collection of this HUD's own building counts, which is checked by reference
		/// equality with the building object.
		/// </summary>
		private void OnBuildingCollected(IBase _base, IBuilding _building, double _amountCollected)
		{
			if(m_VisObject is VisBuilding)
			{
				VisBuilding visBuilding = m_VisObject as VisBuilding;
				if(visBuilding.BuildingObject == _building)
				{
					UpdateCollectState(true);
					UpdateCollectIcon();
					++m_iBuildingCollectedCount;
				}
			}
		}

		/// <summary>
		/// Guard used by most of the collect logic: it is true only for a VisBuilding with a
		/// building object that is a resource building or a nuclear power plant.
		/// </summary>
		private bool ShallShowResourceIcon()
		{
			if(m_VisObject is VisBuilding)
			{
				VisBuilding visBuilding = m_VisObject as VisBuilding;
				if(visBuilding.BuildingObject != null)
				{
					return visBuilding.BuildingObject.IsResourceBuilding() || visBuilding.BuildingObject.IsNuclearPowerPlant();
				}
			}
			return false;
		}

		public void UpdateLevelState()
		{
		}

		/// <summary>
		/// Sorts clicks by substring matches on the source control name.
		/// </summary>
		public void OnButtonClicked(EventProperties _eventProperties)
		{
			if(_eventProperties.SourceName.Contains("btnResourceIcon"))
			{
				// Collect taps are ignored while the window is closed or hidden, or while the icon
				// is dimmed after a failure.
				if((IsOpen && !IsHidden && !IsTransparent()))
				{
					if(IsInFullState())
					{
						// player has to pick up resources from a full storage -> but there is no storage left to pick up resources
						ShowCollectionFailure();
					}
					else
					{
						VisBuilding visBuilding = m_VisObject as VisBuilding;
						IBase _base = DataManager.OwnPlayer.GetBase(Application.Instance.BaseView.CurrentBaseId);
						// The collection goes through the own player's base for the base view's
						// current id.
						_base.BuildingCollect(visBuilding.BuildingObject, null);
					}
				}
			}
			else if(_eventProperties.SourceName.Contains("btnResearchIcon") && UI is BaseUI)
			{
				// Open Unit level up or Building level up window (depends on resource type)
				BaseUI ui = UI as BaseUI;
				VisBuilding visBuilding = m_VisObject as VisBuilding;
				// Research types other than defense and offense open no window.
				if(visBuilding.BuildingObject.IsDefenseResearch())
				{
					ui.OpenUnitLevelUpWindow(ELevelUpResearchType.Defense);
				}
				else if(visBuilding.BuildingObject.IsOffenseResearch())
				{
					ui.OpenUnitLevelUpWindow(ELevelUpResearchType.Offense);
				}
			}
			else if(_eventProperties.SourceName.Contains("btnFuelRod"))
			{
				if(m_VisObject is VisBuilding && UI is BaseUI)
				{
					(UI as BaseUI).OpenUseFuelRodInformationWindow();
				}
			}
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Polled every UI tick because collect state depends on elapsed server time, not only on
		/// events. As in Open, only the player's own base has collect bubbles.
		/// </summary>
		public override void OnUIUpdateTick()
		{
			if(m_bIsOwnBase == true && ShallShowResourceIcon())
			{
				UpdateCollectState(false);
				UpdateCollectIcon();
				UpdateStorageFullTimer();
			}
		}
	
		/// <summary>
		/// The screen position depends on the camera, so the HUD is projected again after every
		/// zoom change.
		/// </summary>
		public override void OnCameraZoomFactorChanged()
		{
			base.OnCameraZoomFactorChanged();
			UpdatePosition();
		}

		/// <summary>
		/// Projected again for the same reason after the camera moves.
		/// </summary>
		public override void OnCameraPositionChanged()
		{
			base.OnCameraPositionChanged();
			UpdatePosition();
		}

		/// <summary>
		/// Attached in Open, so the HUD follows the object when it moves in the world.
		/// </summary>
		public void OnPositionWorldChanged()
		{
			UpdatePosition();
		}

		#endregion

		#region IBuildingInformationHUD implementation

		/// <summary>
		/// Write-only, and unlike the other setters it sends an update even when the value has not
		/// changed.
		/// </summary>
		public bool IsHealthbarVisible
		{
			set
			{
				m_bHealthbarVisible = value;
				NuiManager.Instance.SendUpdate(factory =>
					{
						SwitchProxy swtTargetMarkerVisible = factory.Create<SwitchProxy>(Name + ".swtHealthbarVisible@");
						swtTargetMarkerVisible.CurrentIndex = m_bHealthbarVisible ? 1 : 0;
					} );
			}
		}

		/// <summary>
		/// A Visible status shows the marker and plays its animation again. A Hidden status hides
		/// the marker. Any other status is cached but changes no control.
		/// </summary>
		public EPreferedTargetMarkerHUDStatus TargetMarkerVisibleStatus
		{
			set
			{
				if(m_eTargetMarkerVisibleStatus == value)
				{
					return;
				}
				m_eTargetMarkerVisibleStatus = value;
				NuiManager.Instance.SendUpdate(factory =>
					{
						AnimationProxy aniTargetMarker = factory.Create<AnimationProxy>(string.Format("{0}.aniTargetMarker@", Name));
						SwitchProxy swtTargetMarkerVisible = factory.Create<SwitchProxy>(string.Format("{0}.swtTargetMarkerVisible@", Name));
						switch(m_eTargetMarkerVisibleStatus)
						{
						case EPreferedTargetMarkerHUDStatus.Hidden:
							swtTargetMarkerVisible.CurrentIndex = 0;
							break;
						case EPreferedTargetMarkerHUDStatus.Visible:
							swtTargetMarkerVisible.CurrentIndex = 1;
							aniTargetMarker.CurrentState = new AnimationProxy.State()
								{
									StartTrack = EAnimationTrack.None,
									NextTrack = EAnimationTrack.Custom0Begin,
								};
							break;
						}
					} );
			}
		}

		/// <summary>
		/// For a nuclear power plant, showing the collect bubble hides the fuel rod bubble;
		/// SetFuelRodButtonVisible does the reverse, so at most one of the two is left visible by
		/// these calls. The guide highlight is checked again because it belongs to the collect
		/// button.
		/// </summary>
		public bool IsCollectResourcesVisible
		{
			get
			{
				return m_bCollectResourcesVisible;
			}
			set
			{
				if(m_bCollectResourcesVisible == value)
				{
					return;
				}

				m_bCollectResourcesVisible = value;

				if(m_VisObject is VisBuilding)
				{
					VisBuilding visBuilding = m_VisObject as VisBuilding;
					NuiManager.Instance.SendUpdate(factory =>
						{
							SwitchProxy swtShowCollectBubble = factory.Create<SwitchProxy>(Name + m_sEntityGroupName + ".swtCollectResourcesVisible@");
							swtShowCollectBubble.CurrentIndex = m_bCollectResourcesVisible ? 1 : 0;

							if(visBuilding.BuildingObject.IsNuclearPowerPlant() && m_bCollectResourcesVisible == true)
							{
								swtShowCollectBubble = factory.Create<SwitchProxy>(Name + m_sEntityGroupName + ".swtFuelRodAvailableVisible@");
								swtShowCollectBubble.CurrentIndex = 0;
							}
						});

					CheckShowGuideHighlight();
				}
			}
		}

		/// <summary>
		/// Sends an update on every call, without a change check. A positive amount selects the
		/// available state and writes the counter, while zero or less selects the empty state.
		/// </summary>
		public void SetFuelRodButtonVisible(bool _bVisible, int _iAmount)
		{
			m_bFuelRodButtonVisible = _bVisible;
			NuiManager.Instance.SendUpdate(factory =>
				{
					SwitchProxy swtShowCollectBubble = factory.Create<SwitchProxy>(Name + ".swtFuelRodAvailableVisible@");
					swtShowCollectBubble.CurrentIndex = m_bFuelRodButtonVisible ? 1 : 0;

					SwitchProxy swtCounter = factory.Create<SwitchProxy>( string.Format( "{0}.swtFuelRodCounterVisible@", Name ) );
					swtCounter.CurrentIndex = m_bFuelRodButtonVisible ? 1 : 0;

					if(m_bFuelRodButtonVisible)
					{
						swtShowCollectBubble = factory.Create<SwitchProxy>(Name + m_sEntityGroupName + ".swtCollectResourcesVisible@");
						swtShowCollectBubble.CurrentIndex = 0;

						swtShowCollectBubble = factory.Create<SwitchProxy>(Name + ".swtFuelRodAvailableState@");
						if(_iAmount > 0)
						{
							swtShowCollectBubble.CurrentIndex = 1;
							LabelProxy lblCounter = factory.Create<LabelProxy>(string.Format("{0}.lblFuelRodCounter@", Name));
							lblCounter.Text = _iAmount.ToString();
						}
						else
						{
							swtShowCollectBubble.CurrentIndex = 0;
						}
					}

				});
		}

		/// <summary>
		/// The switch index is 0 for none, 2 for defense research and 1 otherwise. For example, a
		/// count of 3 on a defense research building gives index 2 and a counter reading "3".
		/// </summary>
		public int UpgradeAvailableCount
		{
			set
			{
				if(m_iUpgradeAvailableCount == value)
				{
					return;
				}

				m_iUpgradeAvailableCount = value;

				int idx = 0;
				if(m_iUpgradeAvailableCount > 0)
				{
					VisBuilding visBuilding = m_VisObject as VisBuilding;
					if(visBuilding != null)
					{
						idx = (visBuilding.BuildingObject.IsDefenseResearch()) ? 2 : 1;
					}
				}

				NuiManager.Instance.SendUpdate(factory =>
					{
						SwitchProxy swtResearchVisible = factory.Create<SwitchProxy>(Name + ".swtResearchVisible@");
						swtResearchVisible.CurrentIndex = idx;
						SwitchProxy swtCounter = factory.Create<SwitchProxy>( string.Format( "{0}.swtResearchCounterVisible@", Name ) );
						if(m_iUpgradeAvailableCount > 0)
						{
							swtCounter.CurrentIndex = 1;
							LabelProxy lblCounter = factory.Create<LabelProxy>(string.Format("{0}.lblResearchCounter@", Name));
							lblCounter.Text = m_iUpgradeAvailableCount.ToString();
						}
						else
						{
							swtCounter.CurrentIndex = 0;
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
