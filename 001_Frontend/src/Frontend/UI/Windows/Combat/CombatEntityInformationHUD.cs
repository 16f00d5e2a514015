/*
 * Draws a screen-space overlay that follows one visual object in the combat world. The overlay
 * shows a health bar tinted by the object's combat side and a target marker with fade animations.
 * Open subscribes to the object's world-position event, tints the bar and places the overlay;
 * camera zoom, camera movement and position events then re-project it through UpdatePosition. Bar
 * and marker changes are queued through NuiManager.SendUpdate as proxies looked up under this
 * window's Name. Close and Dispose remove the position handler that Open adds.
 */
using Frontend.View.Combat.VisEntities;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SyraLin.Math;
using Frontend.UI.Windows.Shared;
using Frontend.UI.Util;
using Frontend.View;
using System;

namespace Frontend.UI.Windows.Combat
{
	public class CombatEntityInformationHUD : Window<Frontend.UI.UI>, IEntityInformationHUD
	{
		private bool 					m_bHealthbarVisible = false;
		/// <summary>
		/// The health lambda reads this field rather than the argument, so it uses whatever ratio
		/// the field holds when the queued update runs.
		/// </summary>
		private float					m_HealthRatio = 1;
		private Frontend.View.VisObject m_VisObject;
		private Vector3					m_Offset = Vector3.Zero;
		/// <summary>
		/// Starts as Hidden, so setting TargetMarkerVisibleStatus to Hidden first sends nothing
		/// because of the equal-value early return.
		/// </summary>
		private EPreferedTargetMarkerHUDStatus m_eTargetMarkerVisibleStatus = EPreferedTargetMarkerHUDStatus.Hidden;
		/// <summary>
		/// Stored by Open so that IsHealthbarVisible can reopen a closed HUD with the same flag.
		/// </summary>
		private bool m_bIsOwnBase = false;

		public CombatEntityInformationHUD (Frontend.UI.UI _ui, VisObject visObject, Vector3 _offset, string _sPostfix)
		: base (_ui, "GUI/HUDs/CombatHUD.raw.nui", EWindowLayer.GameOverlay, _sPostfix)
		{
			m_VisObject = visObject;
			m_Offset = _offset;
			EventHandlers[EventType.ControlClicked] = OnButtonClicked;
		}

		public override void Dispose ()
		{
			base.Dispose ();
			// The null check lets Dispose run after the object reference has already been cleared
			// below.
			if (m_VisObject != null)
			{
				m_VisObject.PositionWorldChanged -= OnPositionWorldChanged;
			}
			m_VisObject = null;
		}

		public static void PreloadElements (SyraLin.Util.PreloadTracker _tracker)
		{
			AddTemplate (_tracker, "GUI/HUDs/CombatHUD.raw.nui", true);
		}

		public void Open(bool _bIsOwnBase)
		{
			base.Open(false);
			m_bIsOwnBase = _bIsOwnBase;
			// Subscribing here rather than in the constructor pairs with the removals in Close and
			// Dispose.
			m_VisObject.PositionWorldChanged += OnPositionWorldChanged;
			SetHealthbarTexture ();
			UpdatePosition();
			SendToBack();
		}

		public void Close()
		{
			if (m_VisObject != null)
			{
				m_VisObject.PositionWorldChanged -= OnPositionWorldChanged;
			}
			Close(false);
		}

		public void Show ()
		{
			Show(false, false);
		}

		public void Hide()
		{
			Hide(false);
		}

		public void UpdatePosition()
		{
			// Position and camera events can arrive while the HUD is closed; they are ignored
			// then.
			if (!IsOpen)
			{
				return;
			}

			Vector2 positionScreen = Vector2.Zero;
			// Only a CombatUI has a View to project with; under any other UI the translation is
			// left unchanged.
			if (UI is CombatUI)
			{
				positionScreen = (UI as CombatUI).View.ConvertWorldToScreen((m_VisObject.PositionWorld + m_Offset));
			}
			else
			{
				return;
			}
			
			SetTranslationNoRelayout(positionScreen);
		}

		public void SetHealthbarTexture()
		{
			if(UI is CombatUI)
			{
				// Neutral is the default, so objects that are neither VisUnit nor VisUnitFormation
				// get the defender tint, as Defense units do; an Offense unit gets
				// AssetTypeAttacker.
				GameStaticData.ECombatSide unitSide = GameStaticData.ECombatSide.Neutral;
				if(m_VisObject is VisUnit)
				{
					unitSide = (m_VisObject as VisUnit).CombatEntity.MDUnit.Side;
				}
				else if(m_VisObject is VisUnitFormation)
				{
					unitSide = (m_VisObject as VisUnitFormation).CombatEntity.MDUnit.Side;
				}
				
				GameStaticData.EAssetType eAssetType = GameStaticData.EAssetType.None;
				
				switch(unitSide)
				{
					case GameStaticData.ECombatSide.Offense:
						eAssetType = ((UI as CombatUI).View.AssetTypeAttacker);
						break;
					case GameStaticData.ECombatSide.Defense:
					case GameStaticData.ECombatSide.Neutral:
						eAssetType = ((UI as CombatUI).View.AssetTypeDefender);
						break;
				}
				
				CombatUI cui = (CombatUI)UI;
				// The colour is computed outside the queued lambda, so the lambda only captures
				// the finished string.
				string sColor = NUIColors.ConvertAssetTypeToColor(eAssetType);
				
				NuiManager.Instance.SendUpdate((factory) =>
				{
					BitmapProxy bmpHealthbarInlay = factory.Create<BitmapProxy>(Name + "@bmpHealthbarInlay");
					bmpHealthbarInlay.Color = sColor;
				});
			}
		}

		public void SetHealthRatio(float _fRatio)
		{
			m_HealthRatio = _fRatio;
			
			NuiManager.Instance.SendUpdate((factory) =>
			{
				BitmapProxy bmpHealthbarInlay = factory.Create<BitmapProxy>(Name + "@bmpHealthbarInlay");
				BevelProxy bmpHealthbarBgr = factory.Create<BevelProxy>(Name + "@bmpHealthbarBgr");

				//Set healthbar scale value
                bmpHealthbarInlay.Scale = new Vector2(Math.Max(0.05f, m_HealthRatio), 1);

				// The bar also hides at full health: a ratio of 1 hides both parts, 0.5 shows
				// both, and 0.02 shows both with the inlay scaled up to the 0.05 minimum.
				if (m_HealthRatio <= 0.0f || m_HealthRatio >= 1.0f)
				{
					//no health... no healthbar!
					bmpHealthbarInlay.Visible = false;
					bmpHealthbarBgr.Visible = false;
				}
				else
				{
					bmpHealthbarInlay.Visible = true;
					bmpHealthbarBgr.Visible = true;
				}
			});
		}

		/**
		 * The Unit Information on the combat HUD was clicked
		 */
		public void OnButtonClicked(EventProperties _eventProperties)
		{

		}

		public override void OnUIUpdateTick()
		{
		}

		/// <summary>
		/// The screen position depends on the camera, so zoom and pan both re-project the world
		/// point.
		/// </summary>
		public override void OnCameraZoomFactorChanged()
		{
			base.OnCameraZoomFactorChanged ();
			UpdatePosition();
		}

		public override void OnCameraPositionChanged()
		{
			base.OnCameraPositionChanged ();
			UpdatePosition();
		}

		public void OnPositionWorldChanged()
		{
			UpdatePosition();
		}

		public bool IsHealthbarVisible
		{
			set
			{
                // Setting true on a closed HUD opens it first, which also subscribes and positions
                // it; setting false never closes it.
                if (value && !IsOpen)
                {
                    Open(m_bIsOwnBase);
                }

				m_bHealthbarVisible = value;

				NuiManager.Instance.SendUpdate((factory) =>
                {
                    SwitchProxy swtHealthbarVisible = factory.Create<SwitchProxy>(Name + ".swtHealthbarVisible@");
                    // Index 1 selects the visible child, 0 the hidden one.
                    swtHealthbarVisible.CurrentIndex = m_bHealthbarVisible ? 1 : 0;
                });
			}
		}
		
		public EPreferedTargetMarkerHUDStatus TargetMarkerVisibleStatus
		{
			set
			{
				// Assigning the same status again returns early, so a running marker animation is
				// not restarted.
				if (m_eTargetMarkerVisibleStatus == value)
					return;

				m_eTargetMarkerVisibleStatus = value;
				// Every status except Hidden keeps index 1. For example, FadeOutCombat gives index
				// 1 and animates from Custom0Begin to Custom0End.
				int iSwitchIndex = 1;
                EAnimationTrack? eStartTrack = null;
				EAnimationTrack? eEndTrack = null;

				switch (m_eTargetMarkerVisibleStatus)
				{
                    case EPreferedTargetMarkerHUDStatus.Hidden:
						iSwitchIndex = 0;
						break;
                    case EPreferedTargetMarkerHUDStatus.Visible:
                        eStartTrack = EAnimationTrack.None;
                        eEndTrack = EAnimationTrack.Custom1Begin;
						break;
                    case EPreferedTargetMarkerHUDStatus.FadeInCombat:
                        eStartTrack = EAnimationTrack.None;
						eEndTrack = EAnimationTrack.Custom0Begin;
						break;
                    case EPreferedTargetMarkerHUDStatus.FadeOutCombat:
                        eStartTrack = EAnimationTrack.Custom0Begin;
						eEndTrack = EAnimationTrack.Custom0End;
						break;
				}

				NuiManager.Instance.SendUpdate((factory) =>
				{
					SwitchProxy swtTargetMarkerVisible = factory.Create<SwitchProxy>(String.Format("{0}.swtTargetMarkerVisible@", Name));
					swtTargetMarkerVisible.CurrentIndex = iSwitchIndex;

					// Hidden leaves both tracks null, so it only switches the marker off and sends
					// no animation state.
					if (eStartTrack.HasValue && eEndTrack.HasValue)
					{
						AnimationProxy aniTargetMarker = factory.Create<AnimationProxy>(string.Format("{0}.aniTargetMarker@", Name));
						aniTargetMarker.CurrentState = new AnimationProxy.State()
						{
							StartTrack = eStartTrack.Value,
							NextTrack = eEndTrack.Value
						};
					}
				});
			}
		}
	}
}
