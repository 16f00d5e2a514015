/*
 * Lets the player drag one placed building to a new grid cell. Init records the start cell and
 * world position and starts the move effect. Down on the building enters move state and stores
 * where it was grabbed. Move re-places the effect on each cell change and scrolls the camera near
 * screen edges, and camera movement from that scrolling re-runs placement from the last finger
 * position. Up either commits a valid spot or leaves the mode active for another drag. Tapping
 * away, Pause and Cancel all return the effect to the start position.
 */
using Frontend.Achievements;
using Frontend.Achievements.StepConditions;
using Frontend.Data;
using Frontend.DataExtensions;
using Frontend.ExtensionMethods;
using Frontend.UI.Windows.Base;
using Frontend.View.Base.Effects;
using Frontend.View.Base.VisEntities;
using Frontend.View.Camera;
using GameStaticData;
using SyraLin.Camera;
using SyraLin.Input;
using SyraLin.Math;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Frontend.View.Base.ViewModes
{
	public class MoveBuilding : ViewMode<EModeType, BaseView>, IAchievementDataProviderBaseBuildingPlacementState
	{
		private MoveBuildingEffect m_MoveEffect;

		private VisBuilding m_VisBuilding;

		private Vector3 m_StartPositionWorld;

		private IntVector2 m_StartPositionGrid;

		/// <summary>
		/// Current corner cell stored as (x, 0, -y): Z holds the negated grid Y, so Up and
		/// CheckMousePosition negate it back before calling CanPlaceBuilding.
		/// </summary>
		private Vector3 m_CurrentBuildingGridPosition;

		/// <summary>
		/// Grid-space vector from the cursor cell to the building's corner cell at the moment of
		/// the press. It is added to every later cursor cell so the building keeps its position
		/// relative to the finger.
		/// </summary>
		private Vector3 m_CurrentGridPositionOffset;

		private bool m_MoveState;

		/// <summary>
		/// Set when the effect's stop callback finds another mode on top, so that Resume pops this
		/// mode later.
		/// </summary>
		private bool m_PopViewModeOnResume;

		private Vector2 m_LastMousePositionBeforAutoScroll;

		private VisCameraDriverScrolling m_CameraDriverPanning;

		private VisBuilding VisBuilding
		{
			get
			{
				return m_VisBuilding;
			}
			set
			{
				m_VisBuilding = value;
			}
		}

		/// <summary>
		/// Turning move state on closes the context window, the construction or research progress
		/// bar and the information HUD, so none of them hang over the dragged building.
		/// ShowBuildingIcons brings them back after the effect stops. Turning it off changes
		/// nothing else.
		/// </summary>
		private bool MoveState
		{
			get
			{
				return m_MoveState;
			}
			set
			{
				m_MoveState = value;
				if (m_MoveState)
				{
					base.View.UI.CloseContextWindow(false);
					GameState.IBuilding building = VisBuilding.BuildingObject;
					GameState.IBase gameBase = Application.Instance.BaseView.GameBase;
					if (gameBase != null)
					{
						// A BuildStartStep other than -1 closes the construction bar. Otherwise
						// only offense or defense research buildings close their level-up bar.
						if (building.BuildStartStep != -1L)
						{
							base.View.UI.CloseBuildingConstructionProgressBar(VisBuilding);
						}
						else if (building.IsOffenseResearch() || building.IsDefenseResearch())
						{
							ELevelUpResearchType type = building.IsOffenseResearch() ? ELevelUpResearchType.Offense : ELevelUpResearchType.Defense;
							UnitLevelUpProgressBar unitLevelUpProgressBar = base.View.UI.GetUnitLevelUpProgressBar(type);
							if (unitLevelUpProgressBar.IsOpen)
							{
								unitLevelUpProgressBar.Close();
							}
						}
					}
					base.View.UI.HideBuildingInformationHUD(VisBuilding);
				}
			}
		}

		public MoveBuilding(VisBuilding _visBuilding)
			: base(EModeType.Move)
		{
			VisBuilding = _visBuilding;
		}

		public override void Init(BaseView _view)
		{
			base.Init(_view);
			// Registering lets achievement steps query GetBaseBuildingPlacementState while this
			// mode is alive. Dispose deregisters it.
			AchievementController.Instance.RegisterDataProvider(this);
			base.View.SelectedEntity = null;
			base.View.DetachAchievementGuideHighlightAtPosition(VisBuilding.PositionWorld);
			m_StartPositionGrid = new IntVector2(VisBuilding.BuildingObject.Coord);
			m_StartPositionWorld = VisBuilding.PositionWorld;
			// StartMove hands back the effect that all later positioning, decal and stop calls go
			// through.
			m_MoveEffect = VisBuilding.StartMove();
		}

		public override void Dispose()
		{
			// Down turns NUI input off, and the mode can end before Up runs, so input is switched
			// back on here as well.
			Application.Instance.NUIInputEventsEnabled = true;
			AchievementController.Instance.DeregisterDataProvider(this);
			AchievementController.Instance.UpdateCurrentAchievement(false);
			// The guide highlight detached in Init comes back only if the building ended on its
			// start cell.
			if (m_VisBuilding.PositionGrid == m_StartPositionGrid)
			{
				base.View.AttachAchievementGuideHighlightAtPosition(m_StartPositionWorld);
			}
			// An effect that is already stopping ends the move in its own callback, so it is left
			// alone here.
			if (m_MoveEffect != null && !m_MoveEffect.IsStopping)
			{
				if (!VisBuilding.IsDisposed)
				{
					VisBuilding.StopMove();
				}
				m_MoveEffect = null;
			}
			if (m_CameraDriverPanning != null)
			{
				base.View.Camera.PositionChanged -= OnCameraPositionChanged;
				m_CameraDriverPanning.Stop();
				m_CameraDriverPanning = null;
			}
		}

		public override void Pause(EModeType _type)
		{
			base.Pause(_type);
			if (m_CameraDriverPanning != null)
			{
				base.View.Camera.PositionChanged -= OnCameraPositionChanged;
				m_CameraDriverPanning.Stop();
				m_CameraDriverPanning = null;
			}
			// Pausing for None or CameraScale keeps the move alive. Any other mode aborts it: the
			// effect snaps back to the start with a valid decal, and this mode pops itself.
			if (_type != EModeType.None && _type != EModeType.CameraScale)
			{
				if (m_MoveEffect != null)
				{
					m_MoveEffect.SetValidDecal(true);
					m_MoveEffect.SetPosition(m_StartPositionWorld);
					m_MoveEffect.Stop(null, delegate
					{
						ShowBuildingIcons();
						VisBuilding.StopMove();
						m_MoveEffect = null;
					});
				}
				base.View.PopViewMode(this, false);
			}
		}

		public override void Resume()
		{
			base.Resume();
			if (m_PopViewModeOnResume)
			{
				base.View.PopViewMode(this, true);
			}
		}

		public override void Update(float deltaTime)
		{
		}

		public override void UpdateTick()
		{
		}

		public override bool Down(Event _e)
		{
			// NUI events stay off from the press until Up or Dispose.
			Application.Instance.NUIInputEventsEnabled = false;
			List<VisBuilding> hitBuildings = base.View.GetHitBuildings(_e);
			// Presses that miss the moved building return false and start no drag.
			if (hitBuildings.Contains(VisBuilding))
			{
				Ray screenToWorldRay = base.View.GetScreenToWorldRay(_e.X, _e.Y, false);
				Vector3 worldPositionFromRay = base.View.GetWorldPositionFromRay(screenToWorldRay, 0f);
				MoveState = true;
				m_CurrentBuildingGridPosition = MathExtensionMethods.ToVector3X0Y(VisBuilding.PositionGrid, new Vector3(1f, 1f, -1f));
				// Example: a building at cell (10, 5) is stored as (10, 0, -5). A press on cell
				// (11, 6) gives an offset of (-1, 0, 1). If the cursor later reaches cell (15, 8),
				// the building goes to cell (14, 7).
				m_CurrentGridPositionOffset = m_CurrentBuildingGridPosition - base.View.ConvertToGridPosition(worldPositionFromRay).ToVector3X0Y();
				m_MoveEffect.Start(VisBuilding.PositionWorld);
				return true;
			}
			return false;
		}

		public override bool Up(Event _event)
		{
			Application.Instance.NUIInputEventsEnabled = true;
            // A release without a drag that lands off the building aborts the move with the
            // snap-back animation. A release on the building returns false and keeps the mode.
            if (!MoveState)
            {
                List<VisBuilding> hitBuildings = base.View.GetHitBuildings(_event);
                if (!hitBuildings.Contains(VisBuilding))
                {
                    base.View.SelectedEntity = null;
                    if (m_MoveEffect != null && m_MoveEffect.IsStarted)
                    {
                        m_MoveEffect.SetValidDecal(true);
                        m_MoveEffect.SetPosition(m_StartPositionWorld);
                        m_MoveEffect.Stop(null, delegate
                        {
                            ShowBuildingIcons();
                            VisBuilding.StopMove();
                            m_MoveEffect = null;
                        });
                    }
                    base.View.PopViewMode(this, true);
                    return true;
                }
                return false;
            }
            MoveState = false;
			GameState.IBuilding buildingObject = VisBuilding.BuildingObject;
			// On an invalid spot, nothing is committed and the mode stays active so the player can
			// drag again. Only the scroll driver below is stopped.
			if (base.View.CanPlaceBuilding(new IntVector2((int)m_CurrentBuildingGridPosition.X, -(int)m_CurrentBuildingGridPosition.Z), VisBuilding.Shape, buildingObject.Id, buildingObject.MDBuildingId))
			{
				// Game state is told about the move only when the cell differs from the start
				// cell.
				if (m_VisBuilding.PositionGrid != m_StartPositionGrid)
				{
                    DataManager.OwnPlayer.GetBase(base.View.CurrentBaseId).BuildingMove(m_VisBuilding.BuildingObject, m_VisBuilding.PositionGrid, null);
				}
				// The first callback pops this mode if it is still current, or defers the pop to
				// Resume. The second restores the icons unless the building is busy, then ends the
				// move on the building.
				m_MoveEffect.Stop(delegate
				{
					if (base.View.ViewMode == this)
					{
						base.View.PopViewMode(this, true);
					}
					else
					{
						m_PopViewModeOnResume = true;
					}
				}, delegate
				{
				    if (!buildingObject.IsBusy())
				    {
				        ShowBuildingIcons();
				    }
				    VisBuilding.StopMove();
				    m_MoveEffect = null;
				});
				base.View.PopViewMode(this, true);
			}
		    // The edge-scroll driver is stopped whether or not the spot was valid.
		    if (m_CameraDriverPanning != null) {
                base.View.Camera.PositionChanged -= OnCameraPositionChanged;
                m_CameraDriverPanning.Stop();
                m_CameraDriverPanning = null;
            }
            return true;
        }

		public override bool Move(Event _e)
		{
			// Moves are ignored until Down has grabbed the building.
			if (!MoveState)
			{
				return false;
			}
			CheckMousePosition(_e.X, _e.Y);
			CheckAutoScroll(_e);
			return true;
		}

		/// <summary>
		/// An 80-pixel band along each screen edge scrolls the camera, with a speed scale that
		/// reaches 1 within 40 px of the edge. Example on the left: x=60 gives 1 - (60-40)/40 =
		/// 0.5, and x=20 clamps to 40 and gives 1. When both bands apply, the vertical one sets the
		/// scale. Top scrolls +Z, bottom -Z.
		/// </summary>
		private void CheckAutoScroll(Event _e)
		{
			float viewportWidth = Application.Instance.ViewportWidth;
			float viewportHeight = Application.Instance.ViewportHeight;
			float scrollScale = 1f;
			Vector3 direction = Vector3.Zero;
			if (_e.X < 80f)
			{
				scrollScale = 1f - CalculateAutoScrollScale(_e.X, 40f, 80f);
				direction.X = -1f;
			}
			else if (_e.X > viewportWidth - 80f)
			{
				scrollScale = CalculateAutoScrollScale(_e.X, viewportWidth - 80f, viewportWidth - 40f);
				direction.X = 1f;
			}
			else
			{
				direction.X = 0f;
			}
			if (_e.Y < 80f)
			{
				scrollScale = 1f - CalculateAutoScrollScale(_e.Y, 40f, 80f);
				direction.Z = 1f;
			}
			else if (_e.Y > viewportHeight - 80f)
			{
				scrollScale = CalculateAutoScrollScale(_e.Y, viewportHeight - 80f, viewportHeight - 40f);
				direction.Z = -1f;
			}
			else
			{
				direction.Z = 0f;
			}
			if (direction.Z != 0f || direction.X != 0f)
			{
				// The first move into a band creates the driver and subscribes to camera moves.
				// Later moves only update its velocity and direction.
				if (m_CameraDriverPanning == null)
				{
					// The finger position is stored on every move in an edge band. Camera updates
					// re-place the building from this point until scrolling stops.
					m_LastMousePositionBeforAutoScroll = new Vector2(_e.X, _e.Y);
					m_CameraDriverPanning = new VisCameraDriverScrolling(direction, new Vector3(0.95f, 0f, 0.95f) * scrollScale);
					base.View.Camera.PositionChanged += OnCameraPositionChanged;
					base.View.Camera.AddDriver(m_CameraDriverPanning, float.MinValue);
				}
				else
				{
					m_LastMousePositionBeforAutoScroll = new Vector2(_e.X, _e.Y);
					m_CameraDriverPanning.Velocity = new Vector3(0.95f, 0f, 0.95f) * scrollScale;
					m_CameraDriverPanning.Direction = direction;
				}
			}
			else if (m_CameraDriverPanning != null)
			{
				base.View.Camera.PositionChanged -= OnCameraPositionChanged;
				m_CameraDriverPanning.Stop();
				m_CameraDriverPanning = null;
			}
		}

		/// <summary>
		/// Maps value linearly onto 0..1 across [min, max]. Callers always pass a 40-pixel range,
		/// so the divisor is never zero.
		/// </summary>
		private float CalculateAutoScrollScale(float value, float min, float max)
		{
			return (MathTools.Clamp(value, min, max) - min) / (max - min);
		}

		private void CheckMousePosition(float _x, float _y)
		{
			Ray screenToWorldRay = base.View.GetScreenToWorldRay(_x, _y, false);
			Vector3 worldPositionFromRay = base.View.GetWorldPositionFromRay(screenToWorldRay, 0f);
			Vector3 cursorGridPosition = base.View.ConvertToGridPosition(worldPositionFromRay).ToVector3X0Y();
			Vector3 buildingGridPosition = cursorGridPosition + m_CurrentGridPositionOffset;
			// The clamp keeps the whole footprint inside the build area. Example: Max.X 40 and
			// width 3 allow corners up to 40 - 1 - 2 = 37. Y is clamped on -Z and negated back.
			buildingGridPosition.X = MathTools.Clamp(buildingGridPosition.X, base.View.CurrentBuildAreaRect.Min.X, base.View.CurrentBuildAreaRect.Max.X - 1f - (float)(VisBuilding.ShapeWidth - 1));
			buildingGridPosition.Z = 0f - MathTools.Clamp(0f - buildingGridPosition.Z, base.View.CurrentBuildAreaRect.Min.Y, base.View.CurrentBuildAreaRect.Max.Y - 1f - (float)(VisBuilding.ShapeHeight - 1));
			// The effect position and decal colour change only when the corner cell changes.
			if (buildingGridPosition != m_CurrentBuildingGridPosition)
			{
				m_CurrentBuildingGridPosition = buildingGridPosition;
				// The effect sits at the footprint centre. Example: corner (10, 0, -5) with a 3x2
				// shape gives (11.5, 0, -6), times GridResolution.
				Vector3 position = (buildingGridPosition + new Vector3(VisBuilding.ShapeWidth, 0f, -VisBuilding.ShapeHeight) / 2f) * base.View.GridResolution;
				m_MoveEffect.SetPosition(position);
                    if (base.View.CanPlaceBuilding(new IntVector2((int)buildingGridPosition.X, (int)(0f - buildingGridPosition.Z)), VisBuilding.Shape, VisBuilding.BuildingObject.Id, VisBuilding.BuildingObject.MDBuildingId))
                    {
                        m_MoveEffect.SetValidDecal(true);
                    }
                    else
                    {
                        m_MoveEffect.SetValidDecal(false);
                    }
			}
		}

		private void OnCameraPositionChanged()
		{
			// Scrolling changes which world point lies under the stored screen position, so
			// placement is recomputed even though the finger did not move.
			CheckMousePosition(m_LastMousePositionBeforAutoScroll.X, m_LastMousePositionBeforAutoScroll.Y);
		}

		public override void Cancel()
		{
			if (m_MoveEffect != null)
			{
				// Cancel snaps the effect back through Cancel rather than Stop, so no icon restore
				// runs here.
				m_MoveEffect.Cancel(m_StartPositionWorld);
			}
			base.View.PopViewMode(this, true);
		}

		/// <summary>
		/// Undoes what MoveState hid: the info HUD, the collect icon for resource buildings, the
		/// research bars, the construction progress bar and the upgrade availability checks.
		/// </summary>
		private void ShowBuildingIcons()
		{
			GameState.IBuilding building = VisBuilding.BuildingObject;
			base.View.UI.ShowBuildingInformationHUD(VisBuilding);
			if (building.IsResourceBuilding())
			{
				base.View.UI.ShowBuildingCollectResourceIcon(VisBuilding);
			}
			if (building.IsOffenseResearch() || building.IsDefenseResearch())
			{
				ELevelUpResearchType type = building.IsOffenseResearch() ? ELevelUpResearchType.Offense : ELevelUpResearchType.Defense;
				base.View.CheckUnitUpgradeProgressBars(type);
				base.View.UI.CheckResearchUpgradeAvailable();
			}
			base.View.UI.ShowBuildingConstructionProgressBar(null);
			base.View.CheckBuildingUpgradesAvailable();
		}

		/// <summary>
		/// Tells achievement conditions that a building with this MDBuildingId is being moved
		/// rather than newly placed.
		/// </summary>
		MDGuidedAchievementStepConditionBaseBuildingPlacementState IAchievementDataProviderBaseBuildingPlacementState.GetBaseBuildingPlacementState()
		{
			return new MDGuidedAchievementStepConditionBaseBuildingPlacementState
			{
				PlacementMode = MDGuidedAchievementStepConditionBaseBuildingPlacementState.EPlacementMode.Move,
				MDBuildingId = VisBuilding.BuildingObject.MDBuildingId
			};
		}
	}
}
