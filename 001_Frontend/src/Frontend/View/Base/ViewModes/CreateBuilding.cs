/*
 * Runs the base-view mode for placing a new building. It picks a starting grid cell and shows a
 * draggable preview effect whose decal marks whether the spot is valid. The final position goes
 * through two confirmation steps before the player's base is asked to create the building. Init
 * registers the mode as an achievement data provider and calls UpdateBuilding, which builds the
 * preview and opens the confirmation context window. Down, Move and Up let the user grab and drag
 * the preview, while CheckAutoScroll pans the camera near screen edges and OnCameraPositionChanged
 * re-runs CheckMousePosition as it pans. Grid Y is kept negated in the Z of Vector3 positions and
 * read back as (X, -Z). The panning driver and its PositionChanged subscription are torn down
 * together in Up, Cancel, Pause and Dispose.
 */
#region Using Statements

using System;

using GameState;

using GameStaticData;


using SyraLin.Localization;
using SyraLin.Math;

using Frontend.Achievements;
using Frontend.Data;
using Frontend.DataExtensions;
using Frontend.ExtensionMethods;
using Frontend.UI;
using Frontend.View.Base.Effects;
using Frontend.View.Base.VisEntities;
using Frontend.View.Camera;

#endregion

namespace Frontend.View.Base.ViewModes
{
    public class CreateBuilding : ViewMode<EModeType, BaseView>, Achievements.StepConditions.IAchievementDataProviderBaseBuildingPlacementState
    {
        #region Constructor, DeSerialization, Dispose

        /// <summary>
        /// Only stores the arguments; the preview and confirmation window are not created until
        /// Init supplies the view and calls UpdateBuilding.
        /// </summary>
        public CreateBuilding(int _mdBuildingId, long _premiumSpendingLimit, bool _bConstructionMovable) : base(EModeType.CreateBuilding)
        {
            m_MDBuildingId             = _mdBuildingId;
            PremiumSpendingLimit       = _premiumSpendingLimit;
            m_bConstructionMovable     = _bConstructionMovable;            
        }

        public override void Init(BaseView _view)
        {
            base.Init(_view);

            // Registration comes before UpdateBuilding, so this mode is already registered when
            // UpdateBuilding calls UpdateCurrentAchievement.
            AchievementController.Instance.RegisterDataProvider(this);

            UpdateBuilding(m_MDBuildingId);
        }

        /// <summary>
        /// Releases what the mode acquired: the achievement registration, the preview effect, the
        /// panning driver with its PositionChanged handler, and the confirmation window opened by
        /// UpdateBuilding.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            AchievementController.Instance.DeregisterDataProvider(this);

            if (m_Effect != null)
            {
                m_Effect.Dispose();
                m_Effect = null;
            }

            if (m_CameraDriverPanning != null)
            {
                // The handler is removed before the driver stops, so a later camera move cannot
                // call CheckMousePosition after the effect has been disposed.
                View.Camera.PositionChanged -= OnCameraPositionChanged;

                m_CameraDriverPanning.Stop();
                m_CameraDriverPanning = null;
            }

            Application.Instance.MainUI.CloseConfirmationContextWindow();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Selects the building metadata, picks a start cell and rebuilds the preview and
        /// confirmation window from scratch; when Version.UseOldVersion is set the work goes to
        /// UpdateBuilding_old instead.
        /// </summary>
        public void UpdateBuilding(int _mdBuildingId)
        {
            if (Version.UseOldVersion)
            {
                UpdateBuilding_old(_mdBuildingId);
                return;
            }

            m_MDBuildingId         = _mdBuildingId;
            MDBuilding _mdBuilding = MDMain.Instance.Buildings.GetById(m_MDBuildingId);
            
            // When the id is unknown to MDMain, Shape and m_ShapeOffset keep their previous
            // values.
            if (_mdBuilding != null)
            {
                Shape                  = _mdBuilding.Shape;
                IntVector2 _shapeOffset = VisBuilding.GetShapeOffset(_mdBuilding.Shape);

                m_ShapeOffset          = new Vector3(_shapeOffset.X, 0, _shapeOffset.Y);
            }

            // Any preview from an earlier call is disposed first, so calling UpdateBuilding again
            // to switch buildings leaves a single effect in the view.
            if (m_Effect != null)
            {
                m_Effect.Dispose();
                m_Effect = null;
            }

            IntVector2? _newGridPosition = View.GetFreeBuildingGridPosition(_mdBuilding);

            Action _callback = null;

            // With no free cell, the preview goes to the middle of the build area and the window
            // gets a callback that shows the no-free-slot error. Example: BottomLeft.X 0 and
            // BottomRight.X 20 give X 10; TopLeft.Y 4 and BottomLeft.Y 24 give Y 4 + 10 + 2 = 16,
            // truncated to int.
            if ( _newGridPosition == null )
            {
                BoundingRect _rect     = View.CurrentBuildAreaRect;
                _newGridPosition       = new IntVector2((int)(_rect.BottomLeft.X+(View.CurrentBuildAreaRect.BottomRight.X - View.CurrentBuildAreaRect.BottomLeft.X) / 2), 
                                                     (int)(Math.Abs(View.CurrentBuildAreaRect.TopLeft.Y) + (Math.Abs(View.CurrentBuildAreaRect.BottomLeft.Y) - Math.Abs(View.CurrentBuildAreaRect.TopLeft.Y)) / 2 + 2));

                _callback = delegate
                {
                    Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("CreateBuildingNoFreeSlotsLeft"), "CodeRed");
                };                
            }

            if ( _newGridPosition != null )
            {
                // Grid Y is stored negated in Z. The grab offset is reset because no drag is in
                // progress yet.
                m_CurrentBuildingGridPosition = new Vector3(_newGridPosition.Value.X, 0, -_newGridPosition.Value.Y);
                m_CurrentGridPositionOffset   = Vector3.Zero;

                // When the cell is off screen, a focus driver moves the camera onto the footprint
                // centre at the middle of the viewport.
                if (!View.IsGridPositionVisible(new IntVector2((int)m_CurrentBuildingGridPosition.X, (int)m_CurrentBuildingGridPosition.Z)))
                {
                    // The footprint centre is the anchor cell plus half the shape offset, scaled
                    // by GridResolution; anchor (5,0,-3) with offset (2,0,2) and resolution 1
                    // gives (6,0,-4).
                    View.Camera.AddDriver(new VisCameraDriverFocusPosition((m_CurrentBuildingGridPosition + new Vector3(m_ShapeOffset.X, 0, -m_ShapeOffset.Z) / 2) * View.GridResolution,
                                                                           new Vector2(Application.Instance.ViewportWidth / 2f, Application.Instance.ViewportHeight / 2f), 1f), float.MinValue);
                }

                // The effect is added to the view before it is given the building and its start
                // position. Stop follows Start directly, and Down starts it again when the preview
                // is grabbed.
                m_Effect        = new CreateBuildingEffect(View);
                View.AddViewEffect(m_Effect, 0);
                m_Effect.UpdateBuilding(_mdBuildingId);
                m_Effect.Start((m_CurrentBuildingGridPosition + new Vector3(m_ShapeOffset.X, 0, -m_ShapeOffset.Z) / 2) * View.GridResolution);
                m_Effect.Stop();
                
                // The resource on the anchor cell is detached while the preview sits on it; Down
                // and a cancelled confirmation attach it again.
                VisResource _resource       = View.GetResourceOnGridCoord((int)m_CurrentBuildingGridPosition.X, (int)-m_CurrentBuildingGridPosition.Z);
                if (_resource != null)
                {
                    _resource.Detach();
                }
                
                // The validity predicate reads the fields when invoked, so it reflects wherever
                // the preview has been dragged since the window opened.
                Application.Instance.MainUI.OpenConfirmationContextWindow( m_Effect,
                                                                           OnConfirmationClicked,
                                                                           () => View.CanPlaceBuilding(new IntVector2((int)m_CurrentBuildingGridPosition.X, (int)-m_CurrentBuildingGridPosition.Z),
                                                                           Shape, -1, m_MDBuildingId),
                                                                           null,
                                                                           _callback );
                AchievementController.Instance.UpdateCurrentAchievement(false);
            }
            
            // Sets the initial decal from the same placement check the predicate uses, converting
            // the anchor back with (X, -Z).
            if ( View.CanPlaceBuilding(new IntVector2((int)m_CurrentBuildingGridPosition.X,(int)-m_CurrentBuildingGridPosition.Z), m_Shape, -1, m_MDBuildingId) )
            {
                m_Effect.SetValidDecal(true);
            }
            else
            {
                m_Effect.SetValidDecal(false);
            }
        }

        /// <summary>
        /// Runs the same steps as UpdateBuilding, but opens the confirmation window without the
        /// no-free-slot callback, so the fallback cell is used without an error text.
        /// </summary>
        public void UpdateBuilding_old( int _mdBuildingId )
        {
            m_MDBuildingId         = _mdBuildingId;
            MDBuilding _mdBuilding = MDMain.Instance.Buildings.GetById(m_MDBuildingId);
            
            if (_mdBuilding != null)
            {
                Shape                  = _mdBuilding.Shape;
                IntVector2 _shapeOffset = VisBuilding.GetShapeOffset(_mdBuilding.Shape);

                m_ShapeOffset          = new Vector3(_shapeOffset.X, 0, _shapeOffset.Y);
            }

            if (m_Effect != null)
            {
                m_Effect.Dispose();
                m_Effect = null;
            }

            IntVector2? _newGridPosition = View.GetFreeBuildingGridPosition(_mdBuilding);

            if (_newGridPosition == null)
            {
                BoundingRect _rect     = View.CurrentBuildAreaRect;
                // Same centre-of-build-area fallback as in UpdateBuilding.
                _newGridPosition       = new IntVector2((int)(_rect.BottomLeft.X+(View.CurrentBuildAreaRect.BottomRight.X - View.CurrentBuildAreaRect.BottomLeft.X) / 2), 
                                                     (int)(Math.Abs(View.CurrentBuildAreaRect.TopLeft.Y) + (Math.Abs(View.CurrentBuildAreaRect.BottomLeft.Y) - Math.Abs(View.CurrentBuildAreaRect.TopLeft.Y)) / 2 + 2));                
            }

            if (_newGridPosition != null)
            {
                m_CurrentBuildingGridPosition = new Vector3(_newGridPosition.Value.X, 0, -_newGridPosition.Value.Y);
                m_CurrentGridPositionOffset   = Vector3.Zero;

                if (!View.IsGridPositionVisible(new IntVector2((int)m_CurrentBuildingGridPosition.X, (int)m_CurrentBuildingGridPosition.Z)))
                {
                    View.Camera.AddDriver(new VisCameraDriverFocusPosition((m_CurrentBuildingGridPosition + new Vector3(m_ShapeOffset.X, 0, -m_ShapeOffset.Z) / 2) * View.GridResolution,
                                                                           new Vector2(Application.Instance.ViewportWidth / 2f, Application.Instance.ViewportHeight / 2f), 1f), float.MinValue);
                }

                m_Effect        = new CreateBuildingEffect(View);
                View.AddViewEffect(m_Effect, 0);
                m_Effect.UpdateBuilding(_mdBuildingId);
                m_Effect.Start((m_CurrentBuildingGridPosition + new Vector3(m_ShapeOffset.X, 0, -m_ShapeOffset.Z) / 2) * View.GridResolution);
                m_Effect.Stop();
                
                VisResource _resource       = View.GetResourceOnGridCoord((int)m_CurrentBuildingGridPosition.X, (int)-m_CurrentBuildingGridPosition.Z);
                if (_resource != null)
                {
                    _resource.Detach();
                }
                
                // The delegate re-evaluates placement with the current fields each time the window
                // invokes it.
                Application.Instance.MainUI.OpenConfirmationContextWindow(m_Effect, OnConfirmationClicked, delegate(){ return View.CanPlaceBuilding(new IntVector2((int)m_CurrentBuildingGridPosition.X, (int)-m_CurrentBuildingGridPosition.Z), Shape, -1, m_MDBuildingId); }, null);
                AchievementController.Instance.UpdateCurrentAchievement(false);
            }
            
            if (View.CanPlaceBuilding(new IntVector2((int)m_CurrentBuildingGridPosition.X,(int)-m_CurrentBuildingGridPosition.Z), m_Shape, -1, m_MDBuildingId))
            {
                m_Effect.SetValidDecal(true);
            }
            else
            {
                m_Effect.SetValidDecal(false);
            }
        }

        /// <summary>
        /// No per-frame work: the preview moves only through input events and the camera
        /// PositionChanged event.
        /// </summary>
        public  override void    Update       ( float _deltaTime )
        {
        }

        public  override void    UpdateTick   (                  )
        {
        }

        /// <summary>
        /// Ends a drag and re-enables UI input events. If the final cell is valid, it stops the
        /// effect and detaches the resource there. Auto-scroll panning is torn down whether or not
        /// a drag was active, and the event is always reported as handled.
        /// </summary>
        public  override bool    Up           ( SyraLin.Input.Event _e   )
        {
            Application.Instance.NUIInputEventsEnabled = true;

            if (IsDown)
            {
                if (View.CanPlaceBuilding(new IntVector2((int)m_CurrentBuildingGridPosition.X,(int)-m_CurrentBuildingGridPosition.Z), m_Shape, -1, m_MDBuildingId))
                {
                    m_Effect.Stop();
                    
                    VisResource _resource = View.GetResourceOnGridCoord((int)m_CurrentBuildingGridPosition.X, (int)-m_CurrentBuildingGridPosition.Z);
                    if (_resource != null)
                    {
                        _resource.Detach();
                    }
                }

                IsDown = false;
            }

            if (m_CameraDriverPanning != null)
            {
                View.Camera.PositionChanged -= OnCameraPositionChanged;

                m_CameraDriverPanning.Stop();
                m_CameraDriverPanning = null;
            }

            return true;
        }

        /// <summary>
        /// UI input events stay disabled while the pointer is held. A drag starts only when the
        /// pointer ray hits the preview; other presses are still reported as handled.
        /// </summary>
        public  override bool    Down         ( SyraLin.Input.Event _e   )
        {
            Application.Instance.NUIInputEventsEnabled = false;
            
            Ray      _ray         = View.GetScreenToWorldRay(_e.X, _e.Y);
            Vector3  _pointCamera = View.GetWorldPositionFromRay(_ray, 0);
            if (m_Effect.Intersects(_ray))
            {
                // The anchor is recovered from the effect's world position minus half the shape
                // offset. The grab offset keeps the tapped point under the pointer: anchor
                // (10,0,-5) tapped at grid (11,0,-6) gives offset (-1,0,1), so a later pointer at
                // (14,0,-8) puts the anchor at (13,0,-7).
                m_CurrentBuildingGridPosition    = View.ConvertToGridPosition(m_Effect.PositionWorld - new Vector3(m_ShapeOffset.X, 0, -m_ShapeOffset.Z) / 2*View.GridResolution).ToVector3X0Y();                
                m_CurrentGridPositionOffset      = m_CurrentBuildingGridPosition - View.ConvertToGridPosition(_pointCamera).ToVector3X0Y();

                VisResource _resource = View.GetResourceOnGridCoord((int)m_CurrentBuildingGridPosition.X, (int)-m_CurrentBuildingGridPosition.Z);
                if (_resource != null)
                {
                    // The resource under the picked-up anchor is attached again while the preview
                    // is being dragged.
                    _resource.Attach();
                }

                m_Effect.Start((m_CurrentBuildingGridPosition+ new Vector3(m_ShapeOffset.X, 0, -m_ShapeOffset.Z) / 2) * View.GridResolution);                
                
                if (View.CanPlaceBuilding(new IntVector2((int)m_CurrentBuildingGridPosition.X, (int)-m_CurrentBuildingGridPosition.Z), m_Shape, -1, m_MDBuildingId))
                {
                    m_Effect.SetValidDecal(true);
                }
                else
                {
                    m_Effect.SetValidDecal(false);
                }

                IsDown = true;
            }

            return true;
        }

        /// <summary>
        /// Ignores moves unless a drag began on the preview. With m_bConstructionMovable false, a
        /// drag is still reported as handled but neither moves the preview nor scrolls.
        /// </summary>
        public override bool     Move ( SyraLin.Input.Event _e   )
        {
            if (IsDown == false)
            {
                return false;
            }

            if (m_bConstructionMovable)
            {
                CheckMousePosition(_e.X, _e.Y);
                CheckAutoScroll(_e);
            }
            
            return true;
        }

        /// <summary>
        /// Pans the camera while the pointer is within 80 pixels of a viewport edge, with a speed
        /// factor that ramps between the 40- and 80-pixel lines. Example: left edge x 60 gives 1 -
        /// (60-40)/40 = 0.5, and x at or below 40 gives 1. Right edge with width 1000 and x 950
        /// gives (950-920)/40 = 0.75.
        /// </summary>
        private void           CheckAutoScroll(SyraLin.Input.Event _e)
        {
            float _windowWidth  = Application.Instance.ViewportWidth;
            float _windowHeight = Application.Instance.ViewportHeight;

            float _autoScrollScale = 1;
            Vector3 _scrollDirection = Vector3.Zero;

            if (_e.X < 80)
            {
                _autoScrollScale  = 1f - CalculateAutoScrollScale(_e.X, 40, 80);
                _scrollDirection.X = -1;
            }
            else if (_e.X > _windowWidth - 80)
            {
                _autoScrollScale  = CalculateAutoScrollScale(_e.X, _windowWidth - 80, _windowWidth - 40);
                _scrollDirection.X = 1;
            }
            else
            {
                _scrollDirection.X = 0;
            }

            // When both axes are in a margin, this vertical result overwrites the horizontal
            // scale, so corner speed follows the Y distance only. The top edge sets Z to +1 and
            // the bottom edge sets Z to -1.
            if (_e.Y < 80)
            {
                _autoScrollScale  = 1f - CalculateAutoScrollScale(_e.Y, 40, 80);
                _scrollDirection.Z = 1;
            }
            else if (_e.Y > _windowHeight - 80)
            {
                _autoScrollScale  = CalculateAutoScrollScale(_e.Y, _windowHeight - 80, _windowHeight - 40);
                _scrollDirection.Z = -1;
            }
            else
            {
                _scrollDirection.Z = 0;
            }

            // One driver is reused: it is created and subscribed on first entry into a margin,
            // then only its velocity and direction change. The pointer position is saved each time
            // for OnCameraPositionChanged.
            if (_scrollDirection.Z != 0 || _scrollDirection.X != 0)
            {
                if (m_CameraDriverPanning == null)
                {
                    m_LastMousePositionBeforAutoScroll = new Vector2(_e.X, _e.Y);
                    m_CameraDriverPanning = new VisCameraDriverScrolling(_scrollDirection, new Vector3(0.95f, 0, 0.95f) * _autoScrollScale);
                    View.Camera.PositionChanged += OnCameraPositionChanged;
                    View.Camera.AddDriver(m_CameraDriverPanning, float.MinValue);
                }
                else
                {
                    m_LastMousePositionBeforAutoScroll = new Vector2(_e.X, _e.Y);
                    m_CameraDriverPanning.Velocity     = new Vector3(0.95f, 0, 0.95f) * _autoScrollScale;
                    m_CameraDriverPanning.Direction    = _scrollDirection;
                }
            }
            else
            {
                // Leaving every margin stops and unsubscribes the driver, so the camera halts at
                // once.
                if (m_CameraDriverPanning != null)
                {
                    View.Camera.PositionChanged -= OnCameraPositionChanged;

                    m_CameraDriverPanning.Stop();
                    m_CameraDriverPanning = null;
                }
            }
        }

        /// <summary>
        /// Maps value linearly onto 0..1 over [min, max] after clamping; (60, 40, 80) gives 0.5 and
        /// (100, 40, 80) gives 1. Both callers pass a 40-pixel span, so the divisor is never zero.
        /// </summary>
        private float CalculateAutoScrollScale(float value, float min, float max)
        {
            float posClamped  = MathTools.Clamp(value, min, max);
            float autoScale   = (posClamped - min) / (max - min);
            return autoScale;
        }

        /// <summary>
        /// Projects the pointer onto the ground plane at height 0, converts it to a grid cell, adds
        /// the grab offset and clamps so the footprint stays inside the build area. The X upper
        /// bound is Max.X - 1 - (offset.X - 1) = Max.X - offset.X; Max.X 20 with offset 2 gives 18.
        /// Z is negated to clamp against the area's Y range and then negated back.
        /// </summary>
        private void CheckMousePosition(float _x, float _y)
        {
            Ray     _ray         = View.GetScreenToWorldRay(_x, _y);
            Vector3 _pointCamera = View.GetWorldPositionFromRay(_ray, 0);
            Vector3 _tappedWorldPosition = View.ConvertToGridPosition(_pointCamera).ToVector3X0Y();           

            Vector3 _tappedGrid = _tappedWorldPosition + m_CurrentGridPositionOffset;

            _tappedGrid.X = MathTools.Clamp(_tappedGrid.X, View.CurrentBuildAreaRect.Min.X, View.CurrentBuildAreaRect.Max.X - 1 - (m_ShapeOffset.X - 1));
            _tappedGrid.Z = -MathTools.Clamp(-_tappedGrid.Z, View.CurrentBuildAreaRect.Min.Y, View.CurrentBuildAreaRect.Max.Y - 1 - (m_ShapeOffset.Z - 1));
                                
            // The effect moves and the decal is re-evaluated only when the cell changes, so
            // repeated calls within one cell, as from camera events, run no placement check.
            if (_tappedGrid != m_CurrentBuildingGridPosition)
            {
                m_CurrentBuildingGridPosition    = _tappedGrid;
                Vector3 _currentGridPositionWorld = (_tappedGrid + new Vector3(m_ShapeOffset.X, 0, -m_ShapeOffset.Z) / 2) * View.GridResolution;

                m_Effect.SetPosition(_currentGridPositionWorld);

                if (View.CanPlaceBuilding(new IntVector2((int)m_CurrentBuildingGridPosition.X, (int)-m_CurrentBuildingGridPosition.Z), m_Shape, -1, m_MDBuildingId))
                {
                    m_Effect.SetValidDecal(true);
                }
                else
                {
                    m_Effect.SetValidDecal(false);
                }
            }
        }

        /// <summary>
        /// Fires on each camera move during auto-scroll and replays the last pointer position, so
        /// the preview follows the ground scrolling beneath a still pointer.
        /// </summary>
        private void OnCameraPositionChanged()
        {
           CheckMousePosition(m_LastMousePositionBeforAutoScroll.X, m_LastMousePositionBeforAutoScroll.Y);
        }

        /// <summary>
        /// Touches only the panning driver and its handler; the preview effect and the confirmation
        /// window are left as they are.
        /// </summary>
        public override void Cancel()
        {
            if (m_CameraDriverPanning != null)
            {
                View.Camera.PositionChanged -= OnCameraPositionChanged;

                m_CameraDriverPanning.Stop();
                m_CameraDriverPanning = null;
            }
        }

        /// <summary>
        /// On true, a second confirmation window opens; its answer decides whether BuildingCreate
        /// is called at the anchor (X, -Z) with the spending limit that window reports, and the
        /// mode is popped either way. On false, the resource is attached again, a cancel effect
        /// plays at the preview and the mode is popped. Every path returns true.
        /// </summary>
        private bool OnConfirmationClicked(bool _result)
        {
            if (Version.UseOldVersion)
                return OnConfirmationClicked_old(_result);

            if ( _result )
            {
                View.UI.OpenBuildingCreateConfirmationWindow( m_MDBuildingId, ( bool result, long premiumSpendingLimit ) =>
                {
                    if ( result )
                    {
                        IBase _base = DataManager.OwnPlayer.GetBase( View.CurrentBaseId );
                        _base.BuildingCreate( m_MDBuildingId, new IntVector2( (int)m_CurrentBuildingGridPosition.X,(int)-m_CurrentBuildingGridPosition.Z ), premiumSpendingLimit, null );
                    }

                    View.PopViewMode( this, true );
                } );

                // The preview is deselected at once, but the mode stays on the stack until the
                // second window answers.
                if ( m_Effect != null )
                {
                    m_Effect.DeselectEntity();
                }
            }
            else
            {
                VisResource _resource = View.GetResourceOnGridCoord((int)m_CurrentBuildingGridPosition.X, (int)-m_CurrentBuildingGridPosition.Z);
                if (_resource != null)
                {
                    _resource.Attach();
                }

                // The cancel effect is looked up by building shape, placed at the preview's world
                // position and sorted with the Cancel order for the anchor cell; its prepare phase
                // is then scheduled.
                MDBuildingEffectPaths _mdEffectPath     = MDMain.Instance.Base.BuildingEffects.GetByKey(Shape);
                VisEffect             _constructionCanceled = new VisEffect(View.Scene, View.SoundScene, _mdEffectPath.ConstructionCanceled, m_Effect.PositionWorld, View.GetSortOrderBaseEffect((int)m_CurrentBuildingGridPosition.X, -(int)m_CurrentBuildingGridPosition.Z, EBaseEffectSortOrder.Cancel), false, false, false);
                _constructionCanceled.SchedulePhase(CRCs.Effect.PhasePrepare, 1);

                View.PopViewMode( this, true );
            }

            return true;
        }
       
        /// <summary>
        /// Performs the same steps as OnConfirmationClicked; it is reached from there when
        /// Version.UseOldVersion is set.
        /// </summary>
        bool OnConfirmationClicked_old(bool _result)
        {
            if ( _result )
            {
                View.UI.OpenBuildingCreateConfirmationWindow( m_MDBuildingId, ( bool result, long premiumSpendingLimit ) =>
                {
                    if ( result )
                    {
                        IBase _base = DataManager.OwnPlayer.GetBase( View.CurrentBaseId );
                        _base.BuildingCreate( m_MDBuildingId, new IntVector2( (int)m_CurrentBuildingGridPosition.X,(int)-m_CurrentBuildingGridPosition.Z ), premiumSpendingLimit, null );
                    }

                    View.PopViewMode( this, true );
                } );

                if ( m_Effect != null )
                {
                    m_Effect.DeselectEntity();
                }
            }
            else
            {
                VisResource _resource = View.GetResourceOnGridCoord((int)m_CurrentBuildingGridPosition.X, (int)-m_CurrentBuildingGridPosition.Z);
                if (_resource != null)
                {
                    _resource.Attach();
                }

                MDBuildingEffectPaths _mdEffectPath     = MDMain.Instance.Base.BuildingEffects.GetByKey(Shape);
                VisEffect             _constructionCanceled = new VisEffect(View.Scene, View.SoundScene, _mdEffectPath.ConstructionCanceled, m_Effect.PositionWorld, View.GetSortOrderBaseEffect((int)m_CurrentBuildingGridPosition.X, -(int)m_CurrentBuildingGridPosition.Z, EBaseEffectSortOrder.Cancel), false, false, false);
                _constructionCanceled.SchedulePhase(CRCs.Effect.PhasePrepare, 1);

                View.PopViewMode( this, true );
            }

            return true;
        }        

        /// <summary>
        /// Stops panning when another mode takes over, so the camera does not keep scrolling and
        /// PositionChanged does not move the preview while paused.
        /// </summary>
        public override void Pause(EModeType _newType)
        {
            base.Pause(_newType);

            if (m_CameraDriverPanning != null)
            {
                View.Camera.PositionChanged -= OnCameraPositionChanged;

                m_CameraDriverPanning.Stop();
                m_CameraDriverPanning = null;
            }
        }
        
        /// <summary>
        /// Reports placement mode New together with the building id currently selected.
        /// </summary>
        GameStaticData.MDGuidedAchievementStepConditionBaseBuildingPlacementState Achievements.StepConditions.IAchievementDataProviderBaseBuildingPlacementState.GetBaseBuildingPlacementState()
        {
            return new MDGuidedAchievementStepConditionBaseBuildingPlacementState{PlacementMode = MDGuidedAchievementStepConditionBaseBuildingPlacementState.EPlacementMode.New, MDBuildingId = m_MDBuildingId};
        }

        #endregion

        #region Variables

        /// <summary>
        /// The draggable preview, replaced on each UpdateBuilding call and disposed in Dispose.
        /// </summary>
        private CreateBuildingEffect    m_Effect;

        /// <summary>
        /// True only between a Down that hit the preview and the next Up.
        /// </summary>
        private bool                    m_IsDown                            = false;
        private long                    m_PremiumSpendingLimit              = 0;
        
        /// <summary>
        /// Anchor cell of the footprint, with grid Y stored negated in Z.
        /// </summary>
        private Vector3                 m_CurrentBuildingGridPosition;
        /// <summary>
        /// Anchor minus the pointer's cell at Down; adding it to each later pointer cell keeps the
        /// preview from jumping to the pointer.
        /// </summary>
        private Vector3                 m_CurrentGridPositionOffset;

        /// <summary>
        /// Shape offset from VisBuilding.GetShapeOffset with its Y in Z. Half of it locates the
        /// footprint centre, and the full value sets the clamp bounds.
        /// </summary>
        private Vector3                 m_ShapeOffset;
        private EBuildingShape          m_Shape;

        private int                     m_MDBuildingId;

        /// <summary>
        /// The constructor always assigns this, so the initializer value never survives.
        /// </summary>
        private readonly bool           m_bConstructionMovable = true;

        /// <summary>
        /// Pointer position at the latest auto-scroll update, replayed by OnCameraPositionChanged.
        /// </summary>
        private Vector2                 m_LastMousePositionBeforAutoScroll;
        /// <summary>
        /// Non-null exactly while auto-scroll panning is active and OnCameraPositionChanged is
        /// subscribed; every path that clears it also unsubscribes.
        /// </summary>
        private VisCameraDriverScrolling    m_CameraDriverPanning;

        #endregion

        #region Properties

        private bool IsDown
        {
            get { return m_IsDown; }
            set { m_IsDown = value; }
        }
      
        private EBuildingShape Shape
        {
            get { return m_Shape; }
            set { m_Shape = value; }
        }

        private long PremiumSpendingLimit
        {
            set { m_PremiumSpendingLimit = value; }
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
