/*
 * Runs the interactive view mode in which the player drags or taps their own base to a new grid
 * cell, previews the move, and sends it to the server. Init detaches the base's visual, puts a
 * placeholder mesh at the start cell, starts a MoveBaseEffect and opens the move windows. Each
 * pointer change of m_CurrentBaseGridPosition then refreshes the move costs, the server-computed
 * HP boost, the validity check and a trail effect from start to target. Confirmation runs through
 * SubmitMoveBase, optional long-distance and missing-resource windows, and MoveBaseFinish, whose
 * server result either pops the mode or keeps it open with an error. Pause, Cancel and Dispose
 * reattach the base, stop or dispose the effects and show the windows Init hid; the class also
 * answers guided-achievement queries about the move.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyraLin.Draw;
using SyraLin.Math;
using Frontend.View.Region.VisEntities;
using Frontend.Achievements;
using Frontend.ExtensionMethods;
using Frontend.Achievements.StepConditions;
using Frontend.View.Camera;

using SimulationShared;
using SyraLin.Input;
using Frontend.UI;
using Frontend.Data;
using SyraLin.Scene.Action;
using GameStaticData;
using Frontend.View.Region.Effects;
using GameState;
using Frontend.View.Region.Effects.Actions;
using Frontend.DataExtensions;
using Frontend.UI.Util;



using SyraLin.Network;
using Time = Frontend.UI.Util.Time;
using Localization = SyraLin.Localization;

namespace Frontend.View.Region.ViewModes
{
    /// <summary>
    /// View mode that owns the whole move-base interaction; it also listens to the start cell so it
    /// can rebind the base visual, and it serves as an achievement data provider while registered
    /// between Init and Dispose.
    /// </summary>
    public class MoveBase : ViewMode<EModeType, RegionView>, ICellListener, IAchievementDataProviderRegionMoveBase
    {
        #region Members

        /// <summary>
        /// When false, EvaluateMoveTarget and CheckOkAction accept any target; the Cheat setter
        /// turns it off together with cheat mode.
        /// </summary>
        private bool m_bEnableFrontendChecks = true;

        /// <summary>
        /// True only while a drag that began on the effect mesh in Down is in progress; Move
        /// ignores pointer motion otherwise, and Up clears it.
        /// </summary>
        private bool m_MoveState;
        /// <summary>
        /// Set only when the server answers Success; reported to achievements through BaseMoved.
        /// </summary>
        private bool m_bBaseMoved;
        /// <summary>
        /// Visual of the base being moved; it is detached while the mode runs, dropped by
        /// CellRemoved and rebound by CellAdded, so every use checks it for null.
        /// </summary>
        private VisEntities.VisBase m_VisBase;
        /// <summary>
        /// Records whether the current trail was built as two segments, so MoveTrail can tell when
        /// the start cell's visibility has changed and the trail must be rebuilt.
        /// </summary>
        private bool m_TrailIsSplitted;
        /// <summary>
        /// Shared animation phase of the trail effects, kept in the range 0 up to (not including) 1
        /// by the modulo in Update and UpdateTrail.
        /// </summary>
        private float m_TrailProgress;
        private VisEffect m_TrailSource;
        private VisEffect m_TrailTarget;
        /// <summary>
        /// Scene nodes that anchor the trail: the source and target nodes sit at the move's ends,
        /// and the "2" nodes are the inner split points used only when the trail is split.
        /// </summary>
        private Node m_TrailSourceNode;
        private Node m_TrailSourceNode2;
        private Node m_TrailTargetNode;
        private Node m_TrailTargetNode2;
        /// <summary>
        /// Effect that shows the base mesh at the candidate cell; it can outlive Dispose while its
        /// stop animation runs, see m_bDisposeMoveEffect.
        /// </summary>
        private Effects.MoveBaseEffect m_MoveEffect;
        /// <summary>
        /// Placeholder mesh left at the start position; CellAdded checks it to decide whether a
        /// rebound base visual must be detached again.
        /// </summary>
        private VisModifyableMesh<RegionView> m_MoveBasePlaceHolder;
        /// <summary>
        /// Result of the most recent EvaluateMoveTarget call; SubmitMoveBase picks the error text
        /// from it and CheckOkAction enables the Ok button only when it is Valid.
        /// </summary>
        private EMoveErrorCode m_eCurrentMoveErrorCode;
        /// <summary>
        /// Speedup resource cost for the current target, recomputed by UpdateMoveCosts; 0 in cheat
        /// mode.
        /// </summary>
        private double m_fCurrentSpeedupCost;
        /// <summary>
        /// Cooldown value computed by UpdateMoveCosts for the current target; 0 when the move is
        /// short enough or the HQ level is below the configured minimum, and a positive value
        /// triggers the long-distance confirmation.
        /// </summary>
        private long m_CurrentCooldownSteps;
        /// <summary>
        /// Game-state record of the moved base, read for the attack, respawn and cooldown checks
        /// and for the player id in the cheat command; it can stay null until OnGetBasesState
        /// answers.
        /// </summary>
        private GameState.IBase m_BaseData;
        private bool m_bCheatModeOn;
        private IntVector2 m_CurrentBaseGridPosition;
        /// <summary>
        /// Defense boost for the target cell returned by the server; null from Down until
        /// UpdateHPBoost's answer arrives, and passed to the UI as-is.
        /// </summary>
        private double? m_fHPBoost = null;
        private Vector3 m_StartPositionWorld;
        private IntVector2 m_StartPositionGrid;
        /// <summary>
        /// When set, Resume pops this mode right away instead of continuing it.
        /// </summary>
        private bool m_PopViewModeOnResume;
        private long m_BaseId;
        private MDMeshInfo m_MeshInfo;
        /// <summary>
        /// Level of the target field from the server's defense-boost answer; reset to 0 on each
        /// press, so the level check in EvaluateMoveTarget passes until the answer arrives.
        /// </summary>
        private int m_iTargetFieldLevel;
        /// <summary>
        /// Tells OnAfterStopMoveEffect whether to dispose the effect once its stop animation ends;
        /// Up clears it so the effect can be reused, while Pause and a deferred Dispose set it.
        /// </summary>
        private bool m_bDisposeMoveEffect;
        /// <summary>
        /// Pending server move request; while it is non-null and not completed, new confirmations
        /// are refused and MoveBaseFinish sends nothing.
        /// </summary>
        private ICancelableAssyncResult m_CommandBaseMove;
        /// <summary>
        /// Pointer position stored when auto-scroll begins, replayed on every camera move so the
        /// target follows the cell under a stationary pointer.
        /// </summary>
        private Vector2 m_LastMousePositionBeforAutoScroll;
        private VisCameraDriverScrolling m_CameraDriverPanning;
        /// <summary>
        /// Set once the player has committed to a move and a server request was started; lets the
        /// achievement query report CanMove even if the target no longer validates.
        /// </summary>
        private bool m_bMoveConfirmed;

        #endregion

        #region Lifecycle

        /// <summary>
        /// Captures the base id, start cell, start world position and mesh from the visual before
        /// Init detaches it, so they stay available after m_VisBase is dropped.
        /// </summary>
        public MoveBase(VisEntities.VisBase _visBase)
            : base(EModeType.MoveBase)
        {
            m_VisBase = _visBase;
            m_BaseId = _visBase.Id;
            m_StartPositionGrid = _visBase.PositionGrid;
            m_StartPositionWorld = _visBase.PositionWorld;
            m_MeshInfo = _visBase.GetMesh();
        }

        public override void Init(RegionView _view)
        {
            base.Init(_view);


            // Watches the start cell so that if the base visual is removed and recreated there,
            // CellAdded can rebind and detach it again.
            View.AddCellListener(m_StartPositionGrid, this);

            // The placeholder uses the base's own mesh and skeleton; the three color-transfer
            // vectors scale one channel each by the same factor.
            m_MoveBasePlaceHolder = new VisModifyableMesh<RegionView>(View, m_StartPositionWorld);
            m_MoveBasePlaceHolder.SetMesh(m_MeshInfo.FileName, m_MeshInfo.SkeletonFileName);
            m_MoveBasePlaceHolder.SetMeshParameter(CRCs.EnableColorTransfer, true);
            m_MoveBasePlaceHolder.SetMeshParameter(CRCs.ColorTransferRed, new Vector4(0.235294117647059f, 0, 0, 0));
            m_MoveBasePlaceHolder.SetMeshParameter(CRCs.ColorTransferGreen, new Vector4(0, 0.235294117647059f,0,0));
            m_MoveBasePlaceHolder.SetMeshParameter(CRCs.ColorTransferBlue, new Vector4(0,0,0.235294117647059f,0));
            m_bMoveConfirmed = false;
            // Flags the visual as moving before detaching it; the achievement query checks
            // IsInMoveState on the selected entity.
            m_VisBase.IsInMoveState = true;

            m_VisBase.Detach();

            m_fHPBoost = null;
            m_iTargetFieldLevel = 0;

            // The target begins at the start cell, so cost and cooldown computed below start from
            // a distance of zero.
            m_CurrentBaseGridPosition = m_StartPositionGrid;
            // Starting as ErrorOccupiedField keeps CheckOkAction false until EvaluateMoveTarget
            // has run and found a valid cell.
            m_eCurrentMoveErrorCode = EMoveErrorCode.ErrorOccupiedField;

            m_MoveEffect = new Frontend.View.Region.Effects.MoveBaseEffect(View, m_MeshInfo);
            View.AddViewEffect(m_MoveEffect, 0f);
            // The effect starts at the base's current position and shows the invalid decal until a
            // valid target is found.
            m_MoveEffect.Start(m_StartPositionWorld);
            m_MoveEffect.SetValidDecal(false);

            // Uses cached base data when present and subscribes to its changes, so an incoming
            // attack or respawn cancels the move; otherwise the data is requested and only stored
            // when it arrives.
            m_BaseData = DataManager.World.GetBases(m_BaseId);
            if (m_BaseData != null)
            {
                m_BaseData.OnChange += OnBaseChanged;
            }
            else
            {
                GameState.GameStateAccess.GetBasesState(m_BaseId, false, OnGetBasesState);
            }

            // The context menu calls back into OnConfirmationClicked for Ok and Cancel,
            // CheckOkAction to enable Ok, and CheckSpeedupResources for affordability.
            View.UI.OpenMoveBaseContextMenuWindow(m_MoveEffect.Mesh, OnConfirmationClicked, CheckOkAction, CheckSpeedupResources);
            View.UI.OpenMoveBaseInfoWindow();

            // Cost first, then the asynchronous HP boost request, then the labels; the labels are
            // redrawn again when the boost arrives.
            UpdateMoveCosts();
            UpdateHPBoost();
            UpdateUI();

            // Must be registered before UpdateCurrentAchievement so the controller can query
            // GetMoveBaseState for this mode.
            AchievementController.Instance.RegisterDataProvider(this);

            AchievementController.Instance.UpdateCurrentAchievement();

            // Clears the guide's confirmation flag; only a Success answer in CheckServerResponse
            // sets it again.
            Application.Instance.RegionView.MoveGuideMoveConfirmed = false;

            // The main window and super-weapon bar stay hidden for the lifetime of the mode and
            // are shown again in Dispose.
            Application.Instance.MainUI.MainWindow.Hide();
            View.UI.SuperWeaponBarWindow.Hide();
        }

        public override void Dispose()
        {
            // Undoes Init's registrations in reverse: achievement provider, cell listener, windows
            // and base data subscription.
            AchievementController.Instance.DeregisterDataProvider(this);

            View.RemoveCellListener(m_StartPositionGrid, this);

            View.UI.CloseMoveBaseContextMenuWindow();
            View.UI.CloseMoveBaseInfoWindow();

            if (m_BaseData != null)
            {
                m_BaseData.OnChange -= OnBaseChanged;
                m_BaseData = null;
            }

            if (m_MoveEffect != null)
            {
                // If a stop animation is running, disposing now would cut it off, so disposal is
                // deferred to OnAfterStopMoveEffect through the flag.
                if (m_MoveEffect.IsStopping)
                {
                    m_bDisposeMoveEffect = true;
                }
                else
                {
                    m_MoveEffect.Dispose();
                    m_MoveEffect = null;
                }
            }

            if (m_MoveBasePlaceHolder != null)
            {
                m_MoveBasePlaceHolder.Dispose();
                m_MoveBasePlaceHolder = null;
            }

            // Clears the move flag on the visual but does not reattach it; Pause, Cancel and
            // failed server answers handle reattaching.
            if (m_VisBase != null)
            {
                m_VisBase.IsInMoveState = false;
                m_VisBase = null;
            }

            View.SelectedEntity = null;

            // Stops auto-scroll panning and unhooks the camera callback, so the camera no longer
            // drives CheckMousePosition after the mode ends.
            if (m_CameraDriverPanning != null)
            {
                View.Camera.PositionChanged -= OnCameraPositionChanged;
                m_CameraDriverPanning.Stop();
                m_CameraDriverPanning = null;
            }

            // Cancels a move request still in flight, so its end callback does not act on a
            // disposed mode.
            if(m_CommandBaseMove != null)
            {
                m_CommandBaseMove.Cancel();
                m_CommandBaseMove = null;
            }

            DisposeTrail();

            Application.Instance.MainUI.MainWindow.Show();
            View.UI.SuperWeaponBarWindow.Show();

            base.Dispose();
        }

        /// <summary>
        /// Pausing for camera drag or scale keeps the move running; any other mode taking over
        /// reverts the preview and pops this mode.
        /// </summary>
        public override void Pause(EModeType _type)
        {
            base.Pause(_type);

            // Panning is always stopped first, since the pushed mode now owns the camera and
            // input.
            if (m_CameraDriverPanning != null)
            {
                View.Camera.PositionChanged -= OnCameraPositionChanged;
                m_CameraDriverPanning.Stop();
                m_CameraDriverPanning = null;
            }

            if (_type == EModeType.CameraDrag || _type == EModeType.CameraScale)
                return;

            if (m_MoveEffect != null)
            {
                // Sends the effect back to the start with a valid decal and disposes it once its
                // stop animation finishes.
                m_MoveEffect.SetValidDecal(true);
                m_MoveEffect.SetPosition(m_StartPositionWorld);
                m_bDisposeMoveEffect = true;
                m_MoveEffect.Stop(null, OnAfterStopMoveEffect);
            }

            if (m_VisBase != null)
            {
                m_VisBase.Attach();
            }

            // Pops with false here, unlike the true used by Cancel and on success.
            View.PopViewMode(this, false);
        }

        public override void Resume()
        {
            base.Resume();

            if (m_PopViewModeOnResume)
            {
                View.PopViewMode(this, true);
            }
        }

        #endregion

        #region Main Loop

        /// <summary>
        /// Advances the trail phase by 0.3 per second and wraps it, e.g. 0.9 plus 0.3 times 0.5
        /// seconds gives 1.05, which wraps to 0.05; a full cycle takes about 3.3 seconds.
        /// </summary>
        public override void Update(float _deltaTime)
        {
            m_TrailProgress = (m_TrailProgress + 0.3f * _deltaTime) % 1f;
        }

        /// <summary>
        /// Re-validates each tick because neighbours, attacks and cooldowns can change while the
        /// pointer stays still; the decal follows the result.
        /// </summary>
        public override void UpdateTick()
        {
            if (m_MoveEffect == null)
                return;

            if (EvaluateMoveTarget(m_CurrentBaseGridPosition))
            {
                m_MoveEffect.SetValidDecal(true);
            }
            else
            {
                m_MoveEffect.SetValidDecal(false);
            }
        }

        #endregion

        #region Input

        /// <summary>
        /// Pressing disables NUI input until Up and clears the boost and field level, so the level
        /// check passes until UpdateHPBoost's new answer arrives.
        /// </summary>
        public override bool Down(Event _e)
        {
            Application.Instance.NUIInputEventsEnabled = false;
            m_fHPBoost = null;
            m_iTargetFieldLevel = 0;
            UpdateHPBoost();

            Ray ray = View.GetScreenToWorldRay(_e.X, _e.Y);
            // A drag starts only if the ray hits the effect mesh's picking box; a press elsewhere
            // returns false and is handled in Up as a tap.
            if (m_MoveEffect.Mesh.PickingBoxVolume.Intersects(ray))
            {
                View.GetWorldPositionFromRay(ray);

                m_MoveState = true;
                // Syncs the target cell with where the effect mesh actually is, and restarts the
                // effect there in case it was stopping.
                m_CurrentBaseGridPosition = View.ConvertToGridPosition(m_MoveEffect.Mesh.PositionWorld);

                m_MoveEffect.Start(m_MoveEffect.Mesh.PositionWorld);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Handles both the end of a drag and a tap: a tap that is not a drag moves the target
        /// straight to the tapped cell, while a tap on the current cell returns false and leaves
        /// all state unchanged.
        /// </summary>
        public override bool Up(Event _e)
        {
            Application.Instance.NUIInputEventsEnabled = true;
            if (!m_MoveState)
            {
                Ray ray = View.GetScreenToWorldRay(_e.X, _e.Y);
                // Uses the first cell the ray hits; the height of that point is kept below so the
                // effect sits on the terrain.
                Vector3 target = View.GetCellsFromRay(ray).FirstOrDefault();
                IntVector2 pos = View.ConvertToGridPosition(target);
                if (pos != m_CurrentBaseGridPosition)
                {
                    m_CurrentBaseGridPosition = pos;
                    //base effect target
                    Vector3 newTargetPosition = pos.ToVector3X0Y() * View.GridResolution2D + View.GridResolutionHalf2D;
                    newTargetPosition.Y = target.Y;
                    MoveTrail(m_CurrentBaseGridPosition, newTargetPosition);

                    // Picks how to bring the effect to the new cell based on its current phase:
                    // restart it if it is stopping, move it if it is running, start it if it is
                    // idle.
                    if (m_MoveEffect.IsStopping)
                    {
                        // stop already started - reverse new stop effect before just
                        m_MoveEffect.Start(newTargetPosition);
                        m_MoveEffect.SetPosition(newTargetPosition);
                    }
                    else if (m_MoveEffect.IsStarted)
                    {
                        m_MoveEffect.SetPosition(newTargetPosition);
                    }
                    else
                    {
                        m_MoveEffect.Start(newTargetPosition);
                    }

                    UpdateMoveCosts();
                    UpdateHPBoost();
                    UpdateUI();

                    // A valid tapped cell immediately plays the stop animation with disposal
                    // turned off, so the effect stays available for further moves.
                    if (EvaluateMoveTarget(m_CurrentBaseGridPosition))
                    {
                        m_MoveEffect.SetValidDecal(true);
                        m_bDisposeMoveEffect = false;
                        m_MoveEffect.Stop(null, OnAfterStopMoveEffect);
                    }
                    else
                    {
                        m_MoveEffect.SetValidDecal(false);
                    }
                    AchievementController.Instance.UpdateCurrentAchievement();
                }
                else
                {
                    return false;
                }
            }

            m_MoveState = false;

            // On drag release the effect settles with its stop animation only if the final cell is
            // valid; an invalid cell leaves it running with the invalid decal.
            if (EvaluateMoveTarget(m_CurrentBaseGridPosition))
            {
                m_bDisposeMoveEffect = false;
                m_MoveEffect.Stop(null, OnAfterStopMoveEffect);
            }

            // Releasing the pointer ends any edge auto-scroll started during the drag.
            if (m_CameraDriverPanning != null)
            {
                View.Camera.PositionChanged -= OnCameraPositionChanged;
                m_CameraDriverPanning.Stop();
                m_CameraDriverPanning = null;
            }

            return true;
        }

        /// <summary>
        /// Pointer motion matters only during a drag; it updates the target cell and then the edge
        /// auto-scroll.
        /// </summary>
        public override bool Move(Event _e)
        {
            if (!m_MoveState)
            {
                return false;
            }
            CheckMousePosition(_e.X, _e.Y);
            CheckAutoScroll(_e);
            return true;
        }

        /// <summary>
        /// Pans the camera while the pointer is within 80 pixels of a viewport edge, with full
        /// speed in the outer 40 pixels and falling to zero at the inner 80-pixel mark.
        /// </summary>
        private void CheckAutoScroll(Event _e)
        {
            float width = Application.Instance.ViewportWidth;
            float height = Application.Instance.ViewportHeight;

            float velocityFactor = 1f;
            Vector3 scrollDirection = Vector3.Zero;

            if (_e.X < 80f)
            {
                // At the left edge the scale is inverted, e.g. x equal to 60 gives a scale of (60
                // minus 40) divided by 40, which is 0.5, so the factor is 0.5, while any x at or
                // below 40 gives a factor of 1.
                velocityFactor = 1f - CalculateAutoScrollScale(_e.X, 40f, 80f);
                scrollDirection.X = -1f;
            }
            else if (_e.X > width - 80f)
            {
                // At the right edge the scale rises toward the border, e.g. 20 pixels from the
                // edge gives a factor of 1 and 60 pixels from the edge gives 0.5.
                velocityFactor = CalculateAutoScrollScale(_e.X, width - 80f, width - 40f);
                scrollDirection.X = 1f;
            }
            else
            {
                scrollDirection.X = 0f;
            }

            // The vertical test runs after the horizontal one, so in a corner the vertical factor
            // replaces the horizontal one while both direction components remain set.
            if (_e.Y < 80f)
            {
                velocityFactor = 1f - CalculateAutoScrollScale(_e.Y, 40f, 80f);
                // Near the top the camera moves toward positive Z, and near the bottom toward
                // negative Z.
                scrollDirection.Z = 1f;
            }
            else if (_e.Y > height - 80f)
            {
                velocityFactor = CalculateAutoScrollScale(_e.Y, height - 80f, height - 40f);
                scrollDirection.Z = -1;
            }
            else
            {
                scrollDirection.Z = 0f;
            }

            if (scrollDirection.Z != 0f || scrollDirection.X != 0f)
            {
                // The first edge contact creates the scrolling driver and records the pointer;
                // later moves only update its velocity and direction.
                if (m_CameraDriverPanning == null)
                {
                    m_LastMousePositionBeforAutoScroll = new Vector2(_e.X, _e.Y);
                    m_CameraDriverPanning = new VisCameraDriverScrolling(scrollDirection, new Vector3(0.95f, 0f, 0.95f) * velocityFactor);
                    View.Camera.PositionChanged += OnCameraPositionChanged;
                    // The driver is added with float.MinValue as its second argument.
                    View.Camera.AddDriver(m_CameraDriverPanning, float.MinValue);
                }
                else
                {
                    m_CameraDriverPanning.Velocity = new Vector3(0.95f, 0f, 0.95f) * velocityFactor;
                    m_CameraDriverPanning.Direction = scrollDirection;
                }
            }
            else if (m_CameraDriverPanning != null)
            {
                View.Camera.PositionChanged -= OnCameraPositionChanged;
                m_CameraDriverPanning.Stop();
                m_CameraDriverPanning = null;
            }
        }

        /// <summary>
        /// Maps value into 0 to 1 across the range from min to max after clamping, e.g. value 90
        /// with min 40 and max 80 is clamped to 80 and gives 1.
        /// </summary>
        private float CalculateAutoScrollScale(float value, float min, float max)
        {
            return (MathTools.Clamp(value, min, max) - min) / (max - min);
        }

        /// <summary>
        /// Drag-time counterpart of Up's tap handling: it only repositions the effect, without
        /// starting or stopping it, and then refreshes the costs, the boost, the labels and the
        /// decal.
        /// </summary>
        private void CheckMousePosition(float _x, float _y)
        {
            Ray ray = View.GetScreenToWorldRay(_x, _y);
            Vector3 target = View.GetCellsFromRay(ray).FirstOrDefault();
            IntVector2 pos = View.ConvertToGridPosition(target);
            if (pos != m_CurrentBaseGridPosition)
            {
                m_CurrentBaseGridPosition = pos;
                //base effect target
                Vector3 newTargetPosition = pos.ToVector3X0Y() * View.GridResolution2D + View.GridResolutionHalf2D;
                newTargetPosition.Y = target.Y;
                MoveTrail(m_CurrentBaseGridPosition, newTargetPosition);

                m_MoveEffect.SetPosition(newTargetPosition);

                UpdateMoveCosts();
                UpdateHPBoost();
                UpdateUI();

                if (EvaluateMoveTarget(m_CurrentBaseGridPosition))
                {
                    m_MoveEffect.SetValidDecal(true);
                }
                else
                {
                    m_MoveEffect.SetValidDecal(false);
                }
            }
        }

        /// <summary>
        /// While the camera pans under a pointer that does not move, the world cell under it
        /// changes, so the recorded pointer position is re-checked on every camera move.
        /// </summary>
        private void OnCameraPositionChanged()
        {
            CheckMousePosition(m_LastMousePositionBeforAutoScroll.X, m_LastMousePositionBeforAutoScroll.Y);
        }



        #endregion

        #region public

        /// <summary>
        /// Sends the effect back to the start, reattaches the base visual and pops the mode; it is
        /// used by the Cancel button, by an attack or respawn on the base, and by the view.
        /// </summary>
        public override void Cancel()
        {
            if (m_MoveEffect != null)
            {
                m_MoveEffect.Cancel(m_StartPositionWorld);
            }

            if (m_VisBase != null)
            {
                m_VisBase.Attach();
            }

            View.PopViewMode(this,true);
        }

        #endregion

        #region UI Callbacks

        /// <summary>
        /// Aborts the move when the base gets an incoming attack or is respawned; only the attack
        /// case shows a message.
        /// </summary>
        private void OnBaseChanged(SyraLin.Network.ChangeReason reason)
        {
            if (m_BaseData != null)
            {
                if (m_BaseData.IncomingAttackId > 0 || m_BaseData.IsRespawned)
                {
                    if (m_BaseData.IncomingAttackId > 0)
                        Application.Instance.MainUI.ShowFadingErrorText(Localization.Localization.Translate("MoveBaseCancelledBaseUnderAttack"), "CodeRed");

                    Cancel();
                    View.UI.CloseMoveBaseContextMenuWindow();
                }
            }
        }

        /// <summary>
        /// Ok is refused while an earlier move request is still pending; Cancel leaves the mode.
        /// </summary>
        private void OnConfirmationClicked(bool _confirmed)
        {
            if (_confirmed)
            {
                // wait for the last request before present new confirmation window
                if(m_CommandBaseMove != null && !m_CommandBaseMove.IsCompleted)
                {
                    Application.Instance.MainUI.ShowFadingErrorText(Localization.Localization.Translate("MoveBaseErrorWaitingForServerResponse"), "CodeRed");
                    return;
                }

                SubmitMoveBase();
            }
            else
            {
                Cancel();
            }
        }

        /// <summary>
        /// In normal mode it validates the target, asks for long-distance confirmation when a
        /// cooldown would apply, and then pays or asks about missing resources; in cheat mode it
        /// sends a server cheat command instead.
        /// </summary>
        public void SubmitMoveBase()
        {
            if (!m_bCheatModeOn)
            {
                if (EvaluateMoveTarget(m_CurrentBaseGridPosition))
                {
                    // The long-distance window receives the cooldown and both cells; only a
                    // positive answer continues, and a negative one leaves the mode open.
                    if (m_CurrentCooldownSteps > 0)
                    {
                        View.UI.OpenLongDistanceMoveConfirmationWindow(m_CurrentCooldownSteps, m_CurrentBaseGridPosition, m_StartPositionGrid, (bool result) =>
                            {
                                if (result == true)
                                {
                                    MoveOrOpenResourceConfirmationWindow();
                                }
                            }
                        );
                    }
                    else
                        MoveOrOpenResourceConfirmationWindow();
                }
                else
                {
                    // EvaluateMoveTarget has just set the error code for this target, so the
                    // message matches the failed check; water and off-field share one text, and a
                    // code without a case shows nothing.
                    switch (m_eCurrentMoveErrorCode)
                    {
                        case EMoveErrorCode.ErrorTargetPosIsWater:
                        case EMoveErrorCode.ErrorNotPlayableField:
                            Application.Instance.MainUI.ShowFadingErrorText(Localization.Localization.Translate("MoveBaseErrorNotPlayableField"), "CodeRed");
                            break;
                        case EMoveErrorCode.ErrorWrongAlliance:
                            Application.Instance.MainUI.ShowFadingErrorText(Localization.Localization.Translate("MoveBaseErrorWrongAlliance"), "CodeRed");
                            break;
                        case EMoveErrorCode.ErrorNeighboringBase:
                            Application.Instance.MainUI.ShowFadingErrorText(Localization.Localization.Translate("MoveBaseErrorNeighboringBase"), "CodeRed");
                            break;
                        case EMoveErrorCode.ErrorBaseUnderAttack:
                            Application.Instance.MainUI.ShowFadingErrorText(Localization.Localization.Translate("MoveBaseErrorBaseUnderAttack"), "CodeRed");
                            break;
                        case EMoveErrorCode.ErrorStillInCooldown:
                            // The cooldown message shows the player's remaining move cooldown in
                            // seconds, truncated to a whole number.
                            Application.Instance.MainUI.ShowFadingErrorText(Localization.Localization.TranslateFormat("MoveBaseErrorBaseStillInCoolwown",
                                Time.FormatSeconds((int)DataManager.OwnPlayer.GetRemainingMoveCooldownInSeconds(), true, true)), "CodeRed");
                            break;
                        case EMoveErrorCode.ErrorOccupiedField:
                            Application.Instance.MainUI.ShowFadingErrorText(Localization.Localization.Translate("MoveBaseErrorOccupiedField"), "CodeRed");
                            break;
                        case EMoveErrorCode.ErrorPlayerLevelTooHigh:
                            // The level message names the protection end level from static data.
                            Application.Instance.MainUI.ShowFadingErrorText(Localization.Localization.TranslateFormat("MoveBaseErrorLevelTooHighUntilLevelX",
                                GameStaticData.MDMain.Instance.Base.ProtectionEndLevel), "CodeRed");
                            break;
                        case EMoveErrorCode.ErrorForceMoveByGuide:
                            Application.Instance.MainUI.ShowFadingErrorText(Localization.Localization.Translate("ErrorForceMoveByGuide"), "CodeRed");
                            break;
                    }
                }

            }
            else
            {
                // Cheat mode moves the base through a cheat server command built from the player
                // id and target coordinates, skipping all cost and validity handling, and closes
                // the mode when the server returns.
                string strCommand = string.Format("Cheat PlayerBaseMove {0} {1} {2}", m_BaseData.PlayerId, m_CurrentBaseGridPosition.X, m_CurrentBaseGridPosition.Y);

                DataManager.GameStateChannel.BeginServerCommand(strCommand, iAsyncResult =>
                    {
                        DataManager.GameStateChannel.EndServerCommand(iAsyncResult);
                        View.PopViewMode(this, true);
                        View.UI.CloseMoveBaseContextMenuWindow();
                    },
                    null
                );
            }
        }

        /// <summary>
        /// Called when the missing-resource window closes; _premiumCosts is the premium amount
        /// accepted to cover the gap and becomes the spending limit of the move.
        /// </summary>
        private void OnMissingResourceConfirmationWindowClicked(bool _result, long _premiumCosts)
        {
            if (_result)
            {
                m_bMoveConfirmed = true;
                MoveBaseFinish(result => CheckServerResponse(result), _premiumCosts);
            }

        }

        /// <summary>
        /// With enough speedup resource the move is sent with a premium limit of 0; otherwise the
        /// missing-resource window offers to pay the difference in premium currency.
        /// </summary>
        private void MoveOrOpenResourceConfirmationWindow()
        {
            if (CheckSpeedupResources())
            {
                m_bMoveConfirmed = true;
                MoveBaseFinish(result => CheckServerResponse(result), 0);
            }
            else
            {
                // The window receives the speedup cost and HQ level so it can price the gap, plus
                // localized title and body texts and the shop-redirect texts.
                View.UI.OpenMissingResourceConfirmationWindow(OnMissingResourceConfirmationWindowClicked,
                    EResourceType.SpeedupResource,
                    m_fCurrentSpeedupCost,
                    (int)DataManager.OwnPlayer.GetMainBase().PlayerHqLevel,
                    Localization.Localization.TranslateFormat("MoveBaseMissingSpeedupWindowTitle",
                        Localization.Localization.DynamicTranslate(MDResourceType.GetDisplayName(EResourceType.Premium))),
                    Localization.Localization.TranslateFormat("MoveBaseMissingSpeedupWindowBody",
                        Localization.Localization.Translate("SpeedupName"),
                        Localization.Localization.DynamicTranslate(MDResourceType.GetDisplayName(EResourceType.Premium))),
                    Localization.Localization.Translate("MoveBaseMissingResourcesConfirmationWindowTitleGotoShop"),
                    Localization.Localization.Translate("MoveBaseMissingResourcesConfirmationWindowMessageGotoShop"));
            }
        }

        /// <summary>
        /// Sends the move through DataManager.GameStateCommand: the begin callback deducts the
        /// speedup cost locally and starts the server request, and the end callback reads the
        /// result, reports it and clears the pending request.
        /// </summary>
        private void MoveBaseFinish(System.Action<ESimulationErrorCode> _callback, long _premiumSpendingLimit)
        {
            DataManager.BeginCommand iBeginCallback =
               (iAsyncResult) =>
               {
                   // The cost is removed from the local player before the server answers, using
                   // the same spending limit that goes to the server.
                   Frontend.DataExtensions.PlayerExtensions.RemoveResources(DataManager.OwnPlayer,
                       new MDCollection<EResourceType, MDResourceAmount>()
                       {
                           new MDResourceAmount() 
                           { 
                               Id = EResourceType.SpeedupResource, 
                               Amount = m_fCurrentSpeedupCost }
                       },
                       DataManager.OwnPlayer.GetMainBase().PlayerHqLevel,
                       _premiumSpendingLimit);


                   // Stores the request so that Dispose can cancel it and so that further
                   // confirmations are blocked while it runs.
                   m_CommandBaseMove = DataManager.GameStateChannel.BeginBaseMove(m_CurrentBaseGridPosition.X, m_CurrentBaseGridPosition.Y, _premiumSpendingLimit, iAsyncResult, null);
               };

            DataManager.EndCommand iEndCallback =
                (iAsyncResult) =>
                {
                    ESimulationErrorCode eResult =
                        (ESimulationErrorCode)DataManager.GameStateChannel.EndBaseMove(iAsyncResult);

                    _callback(eResult);
                    m_CommandBaseMove = null;
                };

            // If a request is already pending, nothing is sent and _callback is never called for
            // this attempt.
            if (m_CommandBaseMove == null)
            {
                DataManager.GameStateCommand(iBeginCallback, iEndCallback);
            }
        }

        /// <summary>
        /// Success finishes the mode; a spending-limit answer or a refused cell reattaches the base
        /// visual and shows an error while the mode stays open; any other code is ignored.
        /// </summary>
        private void CheckServerResponse(ESimulationErrorCode _simResult)
        {
            switch (_simResult)
            {
                case ESimulationErrorCode.Success:
                    m_bBaseMoved = true;
                    Application.Instance.RegionView.MoveGuideMoveConfirmed = true;
                    // Passing true after the success flags are set lets achievements see the
                    // completed move before the mode is popped.
                    AchievementController.Instance.UpdateCurrentAchievement(true);
                    View.PopViewMode(this,true);
                    View.UI.CloseMoveBaseContextMenuWindow();
                    break;
                case ESimulationErrorCode.SpendingLimitReached:
                    if (m_VisBase != null)
                    {
                        m_VisBase.Attach();
                    }
                    Application.Instance.MainUI.ShowFadingErrorText(Localization.Localization.Translate("MoveBaseErrorSpendingLimitReached"), "CodeRed");
                    break;
                case ESimulationErrorCode.Fail:
                case ESimulationErrorCode.CantMoveBaseThere:
                    if (m_VisBase != null)
                    {
                        m_VisBase.Attach();
                    }
                    Application.Instance.MainUI.ShowFadingErrorText(Localization.Localization.Translate("MoveBaseErrorCantMoveBaseHere"), "CodeRed");
                    break;
            }
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Recomputes the speedup cost and cooldown for the distance between the start cell and the
        /// current target; cheat mode zeroes both.
        /// </summary>
        private void UpdateMoveCosts()
        {
            if (m_bCheatModeOn)
            {
                m_fCurrentSpeedupCost = 0;
                m_CurrentCooldownSteps = 0;
                return;
            }

            double distance = IntVector2.GetDistance(m_CurrentBaseGridPosition, m_StartPositionGrid);

            // Below that tutorial progress value the cost is a fixed tutorial cost; afterwards it
            // comes from the per-field cost of the player's tech level and the distance.
            if (DataManager.OwnPlayer.FTUEProgress < 4401)
                m_fCurrentSpeedupCost = GameStaticData.MDMain.Instance.FTUE.BaseMoveCost;
            else
            {
                MDPlayerTechLevel mDPlayerTechLevel = DataManager.OwnPlayer.GetMDTechLevel();

                m_fCurrentSpeedupCost = SimCalculation.CalculateBaseMoveCost(mDPlayerTechLevel.BaseMoveSpeedUpCostPerField, distance);
            }

            // A cooldown applies only above the threshold distance and at or above the minimum HQ
            // level; it is distance times 600, clamped to the configured bounds, e.g. a distance
            // of 10 with bounds 3600 and 86400 gives 6000.
            if (distance > DataManager.World.WorldConfig.PlayerBaseMoveCoolDownThresholdDistance && 
                DataManager.OwnPlayer.GetMainBase().PlayerHqLevel >= DataManager.World.WorldConfig.PlayerBaseMoveCoolDownMinLevel)
                m_CurrentCooldownSteps = (long)Math.Max((double)DataManager.World.WorldConfig.PlayerBaseMoveCoolDownSecondsMin, Math.Min(distance * 600, (double)DataManager.World.WorldConfig.PlayerBaseMoveCoolDownSecondsMax));
            else
                m_CurrentCooldownSteps = 0;
        }

        /// <summary>
        /// Refreshes the move labels with the cost, the cooldown, whether the player can pay,
        /// whether the player's own move cooldown has run out, the target coordinates and the
        /// possibly null HP boost.
        /// </summary>
        private void UpdateUI()
        {
            View.UI.UpdateMoveBaseLabels(m_fCurrentSpeedupCost, m_CurrentCooldownSteps, CheckSpeedupResources(), DataManager.OwnPlayer.GetRemainingMoveCooldownInSeconds() == 0,
                m_CurrentBaseGridPosition.X, m_CurrentBaseGridPosition.Y, m_fHPBoost);
        }

        private bool CheckOkAction()
        {
            // This achievement requires user input which is okay button (to move base) - so the next AchievementCheck can be commited only
            // immediately before we validate movement calculations.
            AchievementController.Instance.UpdateCurrentAchievement();

            // A pending move request keeps Ok disabled regardless of the target.
            if (m_CommandBaseMove != null && !m_CommandBaseMove.IsCompleted)
                return false;

            if (!m_bEnableFrontendChecks)
            {
                return true;
            }
            else if(m_bCheatModeOn)
            { 
                return (m_BaseData != null);
            }
            else
            {
                return (m_eCurrentMoveErrorCode == EMoveErrorCode.Valid);
            }
        }

        /// <summary>
        /// Callback for the asynchronous base lookup in Init; it stores the data for later checks
        /// without subscribing to its changes.
        /// </summary>
        private void OnGetBasesState(GameState.IBase _baseData)
        {
            m_BaseData = _baseData;
        }

        /// <summary>
        /// True when the player holds at least the current cost in speedup resource, e.g. 120 held
        /// against a cost of 100; false when there is no own player.
        /// </summary>
        public bool CheckSpeedupResources()
        {
            return (DataManager.OwnPlayer != null) 
                ? DataManager.OwnPlayer.GetResourceInfo(EResourceType.SpeedupResource).Value.BaseValue >= m_fCurrentSpeedupCost
                : false;
        }

        /// <summary>
        /// Like CheckSpeedupResources, but a shortfall may be covered by premium currency: the
        /// missing amount is priced through the exchange table at the HQ level and compared with
        /// spendable premium currency.
        /// </summary>
        public bool CheckSpeedupResourcesWithDiamonds()
        {
            if (DataManager.OwnPlayer != null)
            {
                // Check enough speedup
                double playerSpeedup = DataManager.OwnPlayer.GetResourceInfo(EResourceType.SpeedupResource).Value.BaseValue;
                if (playerSpeedup >= this.m_fCurrentSpeedupCost)
                    return true;

                // Check diamond
                double missing = m_fCurrentSpeedupCost - playerSpeedup;
                // Only the missing part is converted, e.g. a cost of 100 with 70 held prices 30
                // units of speedup resource.
                long requiredPremiumCurrency = GameStaticData.MDMain.Instance.Exchange.GetPremiumCostForResource(GameStaticData.EResourceType.SpeedupResource, missing
                    , DataManager.OwnPlayer.GetMainBase().PlayerHqLevel);
                long playerDiamond = DataManager.User.Inventory.GetSpendablePremiumCurrency();
                if (playerDiamond >= requiredPremiumCurrency)
                    return true;

                return false;
            }
            return false;
        }


        /// <summary>
        /// Runs the placement rules in a fixed order and stops at the first failure, storing its
        /// code in m_eCurrentMoveErrorCode; callers read that code afterwards, so every call also
        /// updates what SubmitMoveBase and CheckOkAction see.
        /// </summary>
        public bool EvaluateMoveTarget(IntVector2 _pos)
        {
            // Version.UseOldVersion switches to OldEvaluateMoveTarget, which differs only in the
            // ruin types it treats as free.
            if (Version.UseOldVersion)
                return OldEvaluateMoveTarget(_pos);

            m_eCurrentMoveErrorCode = EMoveErrorCode.Valid;

            if (!m_bEnableFrontendChecks)
                return true;

            // While a guided move tutorial runs, only the cell stored in the player's tutorial
            // block coordinates for that step is accepted.
            if (AchievementController.Instance.IsGuidedAchievementRunning(GameStaticData.EAchievement.TutMoveBase) &&
                m_CurrentBaseGridPosition != new IntVector2(DataManager.OwnPlayer.FTUE.BlockCoord[1]))
            {
                m_eCurrentMoveErrorCode = EMoveErrorCode.ErrorForceMoveByGuide;
                return false;
            }
            if (AchievementController.Instance.IsGuidedAchievementRunning(GameStaticData.EAchievement.TutMoveBase2) &&
                m_CurrentBaseGridPosition != new IntVector2(DataManager.OwnPlayer.FTUE.BlockCoord[2]))
            {
                m_eCurrentMoveErrorCode = EMoveErrorCode.ErrorForceMoveByGuide;
                return false;
            }

            if (View.IsWater(_pos.X, _pos.Y))
            {
                m_eCurrentMoveErrorCode = EMoveErrorCode.ErrorTargetPosIsWater;
                return false;
            }

            // Cells outside the playfield or still under fog of war count as not playable.
            if (!View.IsPlayfield(_pos.X, _pos.Y) || DataManager.OwnerMap.HasFOW(_pos.X, _pos.Y))
            {
                m_eCurrentMoveErrorCode = EMoveErrorCode.ErrorNotPlayableField;
                return false;
            }

            // The target must be a newbie field or lie inside alliance territory.
            if (!View.IsNewbieField(_pos) && !View.IsAllianceTerritory(_pos))
            {
                m_eCurrentMoveErrorCode = EMoveErrorCode.ErrorWrongAlliance;
                return false;
            }

            VisEntity entity = View.GetVisEntityAtGridPosition(_pos);
            if (entity != null)
            {
                // Special handling for own camp, which should allow us to move to this field 
                VisBlocker nbt = entity as VisBlocker;
                bool bOwnCamp = nbt != null && nbt.OwnerPlayerId == DataManager.OwnPlayer.PlayerId; // use OwnerPlayerId because GetOwnerAllianceId() return 0 if _VisBase.IsLoading == true
                
                // An occupied cell is acceptable when it holds the player's own blocker camp, a
                // placeholder, or one of the listed camp ruin types; any other entity makes it an
                // occupied field.
                if (!bOwnCamp && !(entity is VisPlaceholder))
                {
                    if (entity is VisRuin && ((entity as VisRuin).RuinType == RegionMapSector.ERuinType.RuinGrindCamp || (entity as VisRuin).RuinType == RegionMapSector.ERuinType.RuinProgressCamp || (entity as VisRuin).RuinType == RegionMapSector.ERuinType.RuinItemCamp || (entity as VisRuin).RuinType == RegionMapSector.ERuinType.RuinSpeedupCamp))
                    {
        
                    }
                    else
                    {
                        m_eCurrentMoveErrorCode = EMoveErrorCode.ErrorOccupiedField;
                        return false;
                    }
                }
            }

            // Cells bordering another base are rejected.
            if (View.GridPositionHasNeighbors(_pos))
            {
                m_eCurrentMoveErrorCode = EMoveErrorCode.ErrorNeighboringBase;
                return false;
            }

            if (m_BaseData != null)
            {
                if (m_BaseData.IncomingAttackId > 0)
                {
                    m_eCurrentMoveErrorCode = EMoveErrorCode.ErrorBaseUnderAttack;
                    return false;
                }

                // The move cooldown matters only if this move would itself cost cooldown and the
                // base's cooldown end step is still after the current server step.
                if (m_CurrentCooldownSteps > 0 && m_BaseData.MoveCoolDownEndStep > DataManager.GetCurrentServerStep())
                {
                    m_eCurrentMoveErrorCode = EMoveErrorCode.ErrorStillInCooldown;
                    return false;
                }
            }

            // A protected main base may not move to a field above level 15; m_iTargetFieldLevel
            // comes from the server through UpdateHPBoost.
            if (DataManager.OwnPlayer != null && DataManager.OwnPlayer.GetMainBase().IsProtected && m_iTargetFieldLevel > 15)
            {
                m_eCurrentMoveErrorCode = EMoveErrorCode.ErrorPlayerLevelTooHigh;
                return false;
            }

            return (m_eCurrentMoveErrorCode == EMoveErrorCode.Valid);
        }

        /// <summary>
        /// Asks the server for the defense boost of the current target cell; the answer's first
        /// value becomes the HP boost and the second the target field level, after which validity
        /// and the labels are refreshed.
        /// </summary>
        private void UpdateHPBoost()
        {
            DataManager.GameStateCommand(
                (iAsyncResult) =>
                {
                    DataManager.GameStateChannel.BeginCalcDefenseBoost(m_CurrentBaseGridPosition.X, m_CurrentBaseGridPosition.Y, iAsyncResult, null);
                },
                (iAsyncResult) =>
                {
                    GameStateServer.CommandResultWithDouble cResult = DataManager.GameStateChannel.EndCalcDefenseBoost(iAsyncResult);
                    m_fHPBoost = cResult.fResult1;
                    m_iTargetFieldLevel = (int)cResult.fResult2;

                    // Skips the refresh when View is no longer set by the time the answer arrives.
                    if (View != null)
                    {
                        EvaluateMoveTarget(m_CurrentBaseGridPosition);
                        UpdateUI();
                    }
                }
            );
        }

        /// <summary>
        /// Callback for the effect's stop animation; it disposes the effect only when a pause or
        /// dispose asked for it, and otherwise keeps it for the next move.
        /// </summary>
        private void OnAfterStopMoveEffect()
        {
            if (m_bDisposeMoveEffect)
            {
                m_MoveEffect.Dispose();
                m_MoveEffect = null;
            }
        }

        #endregion


        #region Interfaces

        /// <summary>
        /// Rebinds the base visual when an entity of base type with the moved base's id appears on
        /// the watched start cell, and detaches it again while the placeholder is shown, so the
        /// base does not reappear at its old spot.
        /// </summary>
        public void CellAdded(Cell _cell)
        {
            if (m_VisBase == null)
            {
                if (_cell.VisEntity != null && _cell.VisEntity.Type == EEntityType.Base && ((_cell.VisEntity as VisEntities.VisBase).Id == m_BaseId))
                {
                    m_VisBase = _cell.VisEntity as VisEntities.VisBase;

                    if (m_MoveBasePlaceHolder != null)
                    {
                        m_VisBase.Detach();
                    }
                }
            }
        }

        /// <summary>
        /// Drops the visual reference on any removal from the watched cell, so later code skips
        /// reattaching it.
        /// </summary>
        public void CellRemoved(Cell _cell)
        {
            m_VisBase = null;
        }

        /// <summary>
        /// Owner changes on the start cell do not affect the move.
        /// </summary>
        public void CellOwnerChanged(Cell _cell)
        {
        }

        #endregion


        #region Trail

        /// <summary>
        /// Builds the trail effect from the start position to the target cell; when the start cell
        /// is not visible the trail is split into two short segments, one leaving the start and one
        /// arriving at the target.
        /// </summary>
        private void CreateTrail(IntVector2 _targetGridPosition)
        {
            if (Version.UseOldVersion)
            {
                OldCreateTrail(_targetGridPosition);
                return;
            }

            m_TrailIsSplitted = !View.IsGridFieldVisible(m_StartPositionGrid);

            // Trail effect, texture and normal texture all come from the static MoveBaseTrail
            // action data.
            MDActionTrail mDActionTrail = GameStaticData.MDMain.Instance.Region.Actions.MoveBaseTrail;
            Vector3 sourcePosition = m_StartPositionWorld;
            Vector3 targetPosition = View.ConvertGridPositionToWorldPosition(_targetGridPosition);

            // The same offset value is passed to every trail effect.
            int offset = 326000;


            m_TrailSourceNode = new Node(View.Scene, null, true);
            m_TrailSourceNode.SetLocalCoordinates(new CoordinateSystem(Matrix.FromTranslation(sourcePosition)));
            // The callback action on the source node advances m_TrailProgress each scene update,
            // and the controlled perform phases read it back through GetTrailProgress.
            m_TrailSourceNode.AddAction(new CallbackAction(UpdateTrail));

            m_TrailTargetNode = new Node(View.Scene, null, true);
            m_TrailTargetNode.SetLocalCoordinates(new CoordinateSystem(Matrix.FromTranslation(targetPosition)));

            if (m_TrailIsSplitted)
            {
                // The source segment ends c_MaxDistance cells from the start toward the target,
                // e.g. with c_MaxDistance 5 and a grid X resolution of 10 the split point is 50
                // units from the start along that direction.
                Vector3 splitPositionSource = sourcePosition + (targetPosition - sourcePosition).Normalized * (Frontend.View.Region.Effects.Actions.TrailActionEffect.c_MaxDistance * View.GridResolution.X);
                IntVector2 splitGridPositionSource = View.ConvertToGridPosition(splitPositionSource);

                // Each segment's height offset is computed from the grid cells at its two ends.
                float offsetYSource = TrailActionEffect.GetHeight(View, m_StartPositionGrid, splitGridPositionSource);

                m_TrailSourceNode2 = new Node(View.Scene, null, true);
                m_TrailSourceNode2.SetLocalCoordinates(new CoordinateSystem(Matrix.FromTranslation(splitPositionSource)));

                m_TrailSource = new VisEffect(View.Scene, View.SoundScene, mDActionTrail.Effect, new List<SyraLin.Scene.Node>() { m_TrailSourceNode, m_TrailSourceNode2 }, offset);
                m_TrailSource.SetEffectParameter(TrailActionEffect.c_CRCTrail, CRCs.EffectParameter.TextruePath, VisEffect.EParameterType.String, "DATA:" + mDActionTrail.Texture);
                m_TrailSource.SetEffectParameter(TrailActionEffect.c_CRCTrail, CRCs.EffectParameter.NormalTextruePath, VisEffect.EParameterType.String, "DATA:" + mDActionTrail.NormalTexture);
                m_TrailSource.SetEffectParameter(TrailActionEffect.c_CRCTrailShadow, CRCs.EffectParameter.TextruePath, VisEffect.EParameterType.String, "DATA:" + mDActionTrail.Texture);
                m_TrailSource.SetEffectParameter(TrailActionEffect.c_CRCTrail, CRCs.EffectParameter.OffsetY, VisEffect.EParameterType.Single, offsetYSource);
                m_TrailSource.SetEffectParameter(TrailActionEffect.c_CRCTrailShadow, CRCs.EffectParameter.OffsetY, VisEffect.EParameterType.Single, offsetYSource);
                // Split segments use the second and third prepare and perform phases, while an
                // unsplit trail uses the plain ones.
                m_TrailSource.SchedulePhase(CRCs.Effect.PhasePrepare2, 1);
                m_TrailSource.SchedulePhaseControlled(CRCs.Effect.PhasePerform2, GetTrailProgress, 1);

                // The target segment starts the same distance back from the target, measured along
                // the same direction.
                Vector3 splitPositionTarget = targetPosition - (targetPosition - sourcePosition).Normalized * (Frontend.View.Region.Effects.Actions.TrailActionEffect.c_MaxDistance * View.GridResolution.X);
                IntVector2 splitGridPositionTarget = View.ConvertToGridPosition(splitPositionTarget);

                float offsetYTarget = TrailActionEffect.GetHeight(View, splitGridPositionTarget, _targetGridPosition);

                m_TrailTargetNode2 = new Node(View.Scene, null, true);
                m_TrailTargetNode2.SetLocalCoordinates(new CoordinateSystem(Matrix.FromTranslation(splitPositionTarget)));

                m_TrailTarget = new VisEffect(View.Scene, View.SoundScene, mDActionTrail.Effect, new List<SyraLin.Scene.Node>() { m_TrailTargetNode2, m_TrailTargetNode }, offset);
                m_TrailTarget.SetEffectParameter(TrailActionEffect.c_CRCTrail, CRCs.EffectParameter.TextruePath, VisEffect.EParameterType.String, "DATA:" + mDActionTrail.Texture);
                m_TrailTarget.SetEffectParameter(TrailActionEffect.c_CRCTrail, CRCs.EffectParameter.NormalTextruePath, VisEffect.EParameterType.String, "DATA:" + mDActionTrail.NormalTexture);
                m_TrailTarget.SetEffectParameter(TrailActionEffect.c_CRCTrailShadow, CRCs.EffectParameter.TextruePath, VisEffect.EParameterType.String, "DATA:" + mDActionTrail.Texture);
                m_TrailTarget.SetEffectParameter(TrailActionEffect.c_CRCTrail, CRCs.EffectParameter.OffsetY, VisEffect.EParameterType.Single, offsetYTarget);
                m_TrailTarget.SetEffectParameter(TrailActionEffect.c_CRCTrailShadow, CRCs.EffectParameter.OffsetY, VisEffect.EParameterType.Single, offsetYTarget);
                m_TrailTarget.SchedulePhase(CRCs.Effect.PhasePrepare3, 1);
                m_TrailTarget.SchedulePhaseControlled(CRCs.Effect.PhasePerform3, GetTrailProgress, 1);

                // Set color
                uint color = GameStaticData.MDMain.Instance.Colors.GetColorByAssetType(EAssetType.Player1); 
                Vector4 colorVector = GameStaticData.MDMain.Instance.Colors.ConvertColor(color);
                m_TrailSource.SetEffectParameter(TrailActionEffect.c_CRCTrail, CRCs.EffectParameter.Color, VisEffect.EParameterType.Vector4, colorVector);
                m_TrailTarget.SetEffectParameter(TrailActionEffect.c_CRCTrail, CRCs.EffectParameter.Color, VisEffect.EParameterType.Vector4, colorVector);
            }
            else
            {
                // Unsplit: a single effect spans the source and target nodes, with one height
                // offset for the whole span.
                float offsetY = TrailActionEffect.GetHeight(View, m_StartPositionGrid, _targetGridPosition);

                m_TrailSource = new VisEffect(View.Scene, View.SoundScene, mDActionTrail.Effect, new List<SyraLin.Scene.Node>() { m_TrailSourceNode, m_TrailTargetNode }, offset);
                m_TrailSource.SetEffectParameter(TrailActionEffect.c_CRCTrail, CRCs.EffectParameter.TextruePath, VisEffect.EParameterType.String, "DATA:" + mDActionTrail.Texture);
                m_TrailSource.SetEffectParameter(TrailActionEffect.c_CRCTrail, CRCs.EffectParameter.NormalTextruePath, VisEffect.EParameterType.String, "DATA:" + mDActionTrail.NormalTexture);
                m_TrailSource.SetEffectParameter(TrailActionEffect.c_CRCTrailShadow, CRCs.EffectParameter.TextruePath, VisEffect.EParameterType.String, "DATA:" + mDActionTrail.Texture);
                m_TrailSource.SetEffectParameter(TrailActionEffect.c_CRCTrail, CRCs.EffectParameter.OffsetY, VisEffect.EParameterType.Single, offsetY);
                m_TrailSource.SetEffectParameter(TrailActionEffect.c_CRCTrailShadow, CRCs.EffectParameter.OffsetY, VisEffect.EParameterType.Single, offsetY);
                m_TrailSource.SchedulePhase(CRCs.Effect.PhasePrepare, 1);
                m_TrailSource.SchedulePhaseControlled(CRCs.Effect.PhasePerform, GetTrailProgress, 1);

                // Set color
                {
                    uint color = GameStaticData.MDMain.Instance.Colors.GetColorByAssetType(EAssetType.Player1);
                    Vector4 colorVector = GameStaticData.MDMain.Instance.Colors.ConvertColor(color);
                    m_TrailSource.SetEffectParameter(TrailActionEffect.c_CRCTrail, CRCs.EffectParameter.Color, VisEffect.EParameterType.Vector4, colorVector);
                }
            }
        }

        /// <summary>
        /// Tears down effects and scene nodes and clears every reference; each member is checked,
        /// so calling it with no trail present does nothing and CreateTrail can then start fresh.
        /// </summary>
        private void DisposeTrail()
        {
            if (m_TrailSource != null)
            {
                m_TrailSource.Dispose();
                m_TrailSource = null;
            }
            if (m_TrailSourceNode != null)
            {
                m_TrailSourceNode.RemoveFromScene();
                m_TrailSourceNode = null;
            }
            if (m_TrailSourceNode2 != null)
            {
                m_TrailSourceNode2.RemoveFromScene();
                m_TrailSourceNode2 = null;
            }
            if (m_TrailTarget != null)
            {
                m_TrailTarget.Dispose();
                m_TrailTarget = null;
            }
            if (m_TrailTargetNode != null)
            {
                m_TrailTargetNode.RemoveFromScene();
                m_TrailTargetNode = null;
            }
            if (m_TrailTargetNode2 != null)
            {
                m_TrailTargetNode2.RemoveFromScene();
                m_TrailTargetNode2 = null;
            }
        }

        /// <summary>
        /// Keeps the trail following the target: it rebuilds the trail when none exists or when the
        /// start cell's visibility no longer matches the split state, and otherwise moves the end
        /// and split nodes and updates the height offsets.
        /// </summary>
        private void MoveTrail(IntVector2 _targetGridPosition, Vector3 _targetPosition)
        {
            bool splitted = !View.IsGridFieldVisible(m_StartPositionGrid);
            if (m_TrailSource == null || (splitted && !m_TrailIsSplitted) || (!splitted && m_TrailIsSplitted))
            {
                DisposeTrail();
                CreateTrail(_targetGridPosition);
            }

            // CreateTrail places the target node at the cell's converted world position; here it
            // is moved to _targetPosition, which carries the terrain height of the picked point.
            m_TrailTargetNode.SetLocalCoordinates(new CoordinateSystem(Matrix.FromTranslation(_targetPosition)));

            if (m_TrailIsSplitted)
            {
                // The split points are recomputed the same way as in CreateTrail, using the new
                // target position.
                Vector3 splitPositionSource = m_StartPositionWorld + (_targetPosition - m_StartPositionWorld).Normalized * (TrailActionEffect.c_MaxDistance * View.GridResolution.X);
                IntVector2 splitGridPositionSource = View.ConvertToGridPosition(splitPositionSource);
                m_TrailSourceNode2.SetLocalCoordinates(new CoordinateSystem(Matrix.FromTranslation(splitPositionSource)));

                float offsetYSource = TrailActionEffect.GetHeight(View, m_StartPositionGrid, splitGridPositionSource);
                if (m_TrailSource != null)
                {
                    m_TrailSource.SetEffectParameter(TrailActionEffect.c_CRCTrail, CRCs.EffectParameter.OffsetY, VisEffect.EParameterType.Single, offsetYSource);
                    m_TrailSource.SetEffectParameter(TrailActionEffect.c_CRCTrailShadow, CRCs.EffectParameter.OffsetY, VisEffect.EParameterType.Single, offsetYSource);
                }

                Vector3 splitPositionTarget = _targetPosition - (_targetPosition - m_StartPositionWorld).Normalized * (TrailActionEffect.c_MaxDistance * View.GridResolution.X);
                IntVector2 splitGridPositionTarget = View.ConvertToGridPosition(splitPositionTarget);
                m_TrailTargetNode2.SetLocalCoordinates(new CoordinateSystem(Matrix.FromTranslation(splitPositionTarget)));

                float offsetYTarget = TrailActionEffect.GetHeight(View, splitGridPositionTarget, _targetGridPosition);
                if (m_TrailTarget != null)
                {
                    m_TrailTarget.SetEffectParameter(TrailActionEffect.c_CRCTrail, CRCs.EffectParameter.OffsetY, VisEffect.EParameterType.Single, offsetYTarget);
                    m_TrailTarget.SetEffectParameter(TrailActionEffect.c_CRCTrailShadow, CRCs.EffectParameter.OffsetY, VisEffect.EParameterType.Single, offsetYTarget);
                }
            }
            else
            {
                // Unsplit: a single height offset spans from the start cell to the target cell.
                float offsetY = TrailActionEffect.GetHeight(View, m_StartPositionGrid, _targetGridPosition);
                if (m_TrailSource != null)
                {
                    m_TrailSource.SetEffectParameter(TrailActionEffect.c_CRCTrail, CRCs.EffectParameter.OffsetY, VisEffect.EParameterType.Single, offsetY);
                    m_TrailSource.SetEffectParameter(TrailActionEffect.c_CRCTrailShadow, CRCs.EffectParameter.OffsetY, VisEffect.EParameterType.Single, offsetY);
                }
            }
        }

        /// <summary>
        /// Called through the source node's callback action with the scene timer's delta; it
        /// applies the same 0.3-per-second wrap as Update.
        /// </summary>
        private void UpdateTrail()
        {
            m_TrailProgress = (m_TrailProgress + 0.3f * View.Scene.Timer.Delta) % 1f;
        }

        /// <summary>
        /// Supplies the current phase to the controlled perform phases of the trail effects.
        /// </summary>
        private float GetTrailProgress()
        {
            return m_TrailProgress;
        }

        #endregion


        #region Achievement

        /// <summary>
        /// Reports move state for a guided-achievement condition: while the own base is selected in
        /// move state, and the condition does not ask about a future move, it reports the live
        /// target; otherwise it searches for any cell that could take the base.
        /// </summary>
        GameStaticData.MDGuidedAchievementStepConditionRegionMoveBase IAchievementDataProviderRegionMoveBase.GetMoveBaseState(GameStaticData.MDGuidedAchievementStepConditionRegionMoveBase _condition)
        {
            GameStaticData.MDGuidedAchievementStepConditionRegionMoveBase regionMoveBaseState =
                new GameStaticData.MDGuidedAchievementStepConditionRegionMoveBase();
            regionMoveBaseState.CanMove = false;

            IBase baseData = DataManager.OwnPlayer.GetMainBase();
            if (baseData != null)
            {
                VisBase visBase = View.SelectedEntity as VisBase;
                if (visBase != null && visBase.IsOwnBase && visBase.IsInMoveState && !_condition.CheckFutureMove)
                {
                    // The target counts as movable if it currently validates or if a move was
                    // already confirmed, so a target that stops validating after confirmation does
                    // not reset the condition.
                    regionMoveBaseState.CanMove = EvaluateMoveTarget(CurrentBaseGridPosition) || m_bMoveConfirmed;
                    regionMoveBaseState.MoveDistance = IntVector2.GetDistance(CurrentBaseGridPosition, this.StartPositionGrid);

                    regionMoveBaseState.BaseMoved = BaseMoved;
                    regionMoveBaseState.BaseAtDifferentCoordThanAtStart = BaseAtDifferentCoordThanAtStart;

                    // Affordability follows the condition: NoCheck is always affordable,
                    // HasResources needs enough speedup resource, and HasDiamonds also accepts
                    // premium currency.
                    switch (_condition.ResourcesCheck)
                    {
                        case GameStaticData.EResourcesCheck.NoCheck:
                            regionMoveBaseState.PlayerCanAffordMove = true;
                            break;
                        case GameStaticData.EResourcesCheck.HasResources:
                            regionMoveBaseState.PlayerCanAffordMove = CheckSpeedupResources();
                            break;
                        case GameStaticData.EResourcesCheck.HasDiamonds:
                            regionMoveBaseState.PlayerCanAffordMove = CheckSpeedupResourcesWithDiamonds();
                            break;
                    }
                }
                else
                {
                    IntVector2 basePosition = new IntVector2(baseData.Position);

                    MDPlayerTechLevel mDPlayerTechLevel = DataManager.OwnPlayer.GetMDTechLevel();

                    // Search next to ally towers and thus search the whole alliance area
                    IEnumerable<IntVector2> posList = SimulationShared.RadialSearch.GetSortedPositions(10, basePosition + new IntVector2(_condition.RadiusMax/2, 0));


                    regionMoveBaseState.PlayerCanAffordMove = false;
                    foreach (IntVector2 location in posList)
                    {
                        double fDistanceToBase = IntVector2.GetDistance(basePosition, location);

                        // Affordability here uses the cost of the current move target, so it is
                        // the same for every candidate; with NoCheck it stays true.
                        bool bPlayerCanAfford = true;
                        switch (_condition.ResourcesCheck)
                        {
                            case GameStaticData.EResourcesCheck.HasResources:
                                bPlayerCanAfford = CheckSpeedupResources();
                                break;
                            case GameStaticData.EResourcesCheck.HasDiamonds:
                                bPlayerCanAfford = CheckSpeedupResourcesWithDiamonds();
                                break;
                        }


                        // A candidate must be affordable, lie between RadiusMin and RadiusMax from
                        // the base, be land inside the playfield, be a newbie field or alliance
                        // territory, be empty and have no neighbouring base; the first match sets
                        // both flags and ends the search.
                        if (bPlayerCanAfford && fDistanceToBase >= _condition.RadiusMin && fDistanceToBase <= _condition.RadiusMax && !View.IsWater(location.X, location.Y) && View.IsPlayfield(location.X, location.Y))
                        {
                            if (View.IsNewbieField(location) || View.IsAllianceTerritory(location))
                            {
                                if (View.GetVisEntityAtGridPosition(location) == null && !View.GridPositionHasNeighbors(location))
                                {
                                    regionMoveBaseState.PlayerCanAffordMove = true;
                                    regionMoveBaseState.CanMove = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }


            return regionMoveBaseState;
        }

        #endregion


        #region Properties
        
        /// <summary>
        /// Write-only switch: enabling cheat mode also disables the frontend checks, and
        /// UpdateMoveCosts then reports zero cost and cooldown.
        /// </summary>
        public bool Cheat
        {
            set
            {
                m_bCheatModeOn = value;
                m_bEnableFrontendChecks = !m_bCheatModeOn;
            }
        }

        public IntVector2 CurrentBaseGridPosition
        {
            get
            {
                return m_CurrentBaseGridPosition;
            }
        }

        public IntVector2 StartPositionGrid
        {
            get
            {
                return m_StartPositionGrid;
            }
        }

        public bool BaseMoved
        {
            get
            {
                return m_bBaseMoved;
            }
        }

        /// <summary>
        /// True whenever the target cell differs from the start cell, whether or not any move was
        /// sent.
        /// </summary>
        public bool BaseAtDifferentCoordThanAtStart
        {
            get
            {
                return m_CurrentBaseGridPosition != m_StartPositionGrid;
            }
        }


        #endregion

        #region Old Implementation

        /// <summary>
        /// Same ordered checks and error codes as EvaluateMoveTarget, except that the ruin
        /// exemption covers only the grind, progress and speedup camp types.
        /// </summary>
        public bool OldEvaluateMoveTarget(IntVector2 _pos)
        {
            m_eCurrentMoveErrorCode = EMoveErrorCode.Valid;

            if (!m_bEnableFrontendChecks)
                return true;


            if (AchievementController.Instance.IsGuidedAchievementRunning(GameStaticData.EAchievement.TutMoveBase) &&
                m_CurrentBaseGridPosition != new IntVector2(DataManager.OwnPlayer.FTUE.BlockCoord[1]))
            {
                m_eCurrentMoveErrorCode = EMoveErrorCode.ErrorForceMoveByGuide;
                return false;
            }
            if (AchievementController.Instance.IsGuidedAchievementRunning(GameStaticData.EAchievement.TutMoveBase2) &&
                m_CurrentBaseGridPosition != new IntVector2(DataManager.OwnPlayer.FTUE.BlockCoord[2]))
            {
                m_eCurrentMoveErrorCode = EMoveErrorCode.ErrorForceMoveByGuide;
                return false;
            }

            if (View.IsWater(_pos.X, _pos.Y))
            {
                m_eCurrentMoveErrorCode = EMoveErrorCode.ErrorTargetPosIsWater;
                return false;
            }

            if (!View.IsPlayfield(_pos.X, _pos.Y) || DataManager.OwnerMap.HasFOW(_pos.X, _pos.Y))
            {
                m_eCurrentMoveErrorCode = EMoveErrorCode.ErrorNotPlayableField;
                return false;
            }

            if (!View.IsNewbieField(_pos) && !View.IsAllianceTerritory(_pos))
            {
                m_eCurrentMoveErrorCode = EMoveErrorCode.ErrorWrongAlliance;
                return false;
            }

            VisEntity entity = View.GetVisEntityAtGridPosition(_pos);
            if (entity != null)
            {
                // Special handling for own camp, which should allow us to move to this field 
                VisBlocker nbt = entity as VisBlocker;
                bool bOwnCamp = nbt != null && nbt.OwnerPlayerId == DataManager.OwnPlayer.PlayerId; // use OwnerPlayerId because GetOwnerAllianceId() return 0 if _VisBase.IsLoading == true
                
                if (!bOwnCamp && !(entity is VisPlaceholder))
                {
                    if (entity is VisRuin && ((entity as VisRuin).RuinType == RegionMapSector.ERuinType.RuinGrindCamp || (entity as VisRuin).RuinType == RegionMapSector.ERuinType.RuinProgressCamp || (entity as VisRuin).RuinType == RegionMapSector.ERuinType.RuinSpeedupCamp))
                    {
        
                    }
                    else
                    {
                        m_eCurrentMoveErrorCode = EMoveErrorCode.ErrorOccupiedField;
                        return false;
                    }
                }
            }

            if (View.GridPositionHasNeighbors(_pos))
            {
                m_eCurrentMoveErrorCode = EMoveErrorCode.ErrorNeighboringBase;
                return false;
            }

            if (m_BaseData != null)
            {
                if (m_BaseData.IncomingAttackId > 0)
                {
                    m_eCurrentMoveErrorCode = EMoveErrorCode.ErrorBaseUnderAttack;
                    return false;
                }

                if (m_CurrentCooldownSteps > 0 && m_BaseData.MoveCoolDownEndStep > DataManager.GetCurrentServerStep())
                {
                    m_eCurrentMoveErrorCode = EMoveErrorCode.ErrorStillInCooldown;
                    return false;
                }
            }

            if (DataManager.OwnPlayer != null && DataManager.OwnPlayer.GetMainBase().IsProtected && m_iTargetFieldLevel > 15)
            {
                m_eCurrentMoveErrorCode = EMoveErrorCode.ErrorPlayerLevelTooHigh;
                return false;
            }

            return (m_eCurrentMoveErrorCode == EMoveErrorCode.Valid);
        }

        /// <summary>
        /// Builds the trail nodes and effects in the same split and unsplit layout as CreateTrail,
        /// with the same phases, offsets and height computations.
        /// </summary>
        private void OldCreateTrail(IntVector2 _targetGridPosition)
        {
            m_TrailIsSplitted = !View.IsGridFieldVisible(m_StartPositionGrid);

            MDActionTrail mDActionTrail = GameStaticData.MDMain.Instance.Region.Actions.MoveBaseTrail;
            Vector3 sourcePosition = m_StartPositionWorld;
            Vector3 targetPosition = View.ConvertGridPositionToWorldPosition(_targetGridPosition);

            int offset = 326000;


            m_TrailSourceNode = new Node(View.Scene, null, true);
            m_TrailSourceNode.SetLocalCoordinates(new CoordinateSystem(Matrix.FromTranslation(sourcePosition)));
            m_TrailSourceNode.AddAction(new CallbackAction(UpdateTrail));

            m_TrailTargetNode = new Node(View.Scene, null, true);
            m_TrailTargetNode.SetLocalCoordinates(new CoordinateSystem(Matrix.FromTranslation(targetPosition)));

            if (m_TrailIsSplitted)
            {
                Vector3 splitPositionSource = sourcePosition + (targetPosition - sourcePosition).Normalized * (TrailActionEffect.c_MaxDistance * View.GridResolution.X);
                IntVector2 splitGridPositionSource = View.ConvertToGridPosition(splitPositionSource);

                float offsetYSource = TrailActionEffect.GetHeight(View, m_StartPositionGrid, splitGridPositionSource);

                m_TrailSourceNode2 = new Node(View.Scene, null, true);
                m_TrailSourceNode2.SetLocalCoordinates(new CoordinateSystem(Matrix.FromTranslation(splitPositionSource)));

                m_TrailSource = new VisEffect(View.Scene, View.SoundScene, mDActionTrail.Effect, new List<SyraLin.Scene.Node>() { m_TrailSourceNode, m_TrailSourceNode2 }, offset);
                m_TrailSource.SetEffectParameter(TrailActionEffect.c_CRCTrail, CRCs.EffectParameter.TextruePath, VisEffect.EParameterType.String, "DATA:" + mDActionTrail.Texture);
                m_TrailSource.SetEffectParameter(TrailActionEffect.c_CRCTrail, CRCs.EffectParameter.NormalTextruePath, VisEffect.EParameterType.String, "DATA:" + mDActionTrail.NormalTexture);
                m_TrailSource.SetEffectParameter(TrailActionEffect.c_CRCTrailShadow, CRCs.EffectParameter.TextruePath, VisEffect.EParameterType.String, "DATA:" + mDActionTrail.Texture);
                m_TrailSource.SetEffectParameter(TrailActionEffect.c_CRCTrail, CRCs.EffectParameter.OffsetY, VisEffect.EParameterType.Single, offsetYSource);
                m_TrailSource.SetEffectParameter(TrailActionEffect.c_CRCTrailShadow, CRCs.EffectParameter.OffsetY, VisEffect.EParameterType.Single, offsetYSource);
                m_TrailSource.SchedulePhase(CRCs.Effect.PhasePrepare2, 1);
                m_TrailSource.SchedulePhaseControlled(CRCs.Effect.PhasePerform2, GetTrailProgress, 1);

                Vector3 splitPositionTarget = targetPosition - (targetPosition - sourcePosition).Normalized * (TrailActionEffect.c_MaxDistance * View.GridResolution.X);
                IntVector2 splitGridPositionTarget = View.ConvertToGridPosition(splitPositionTarget);

                float offsetYTarget = TrailActionEffect.GetHeight(View, splitGridPositionTarget, _targetGridPosition);

                m_TrailTargetNode2 = new Node(View.Scene, null, true);
                m_TrailTargetNode2.SetLocalCoordinates(new CoordinateSystem(Matrix.FromTranslation(splitPositionTarget)));

                m_TrailTarget = new VisEffect(View.Scene, View.SoundScene, mDActionTrail.Effect, new List<SyraLin.Scene.Node>() { m_TrailTargetNode2, m_TrailTargetNode }, offset);
                m_TrailTarget.SetEffectParameter(TrailActionEffect.c_CRCTrail, CRCs.EffectParameter.TextruePath, VisEffect.EParameterType.String, "DATA:" + mDActionTrail.Texture);
                m_TrailTarget.SetEffectParameter(TrailActionEffect.c_CRCTrail, CRCs.EffectParameter.NormalTextruePath, VisEffect.EParameterType.String, "DATA:" + mDActionTrail.NormalTexture);
                m_TrailTarget.SetEffectParameter(TrailActionEffect.c_CRCTrailShadow, CRCs.EffectParameter.TextruePath, VisEffect.EParameterType.String, "DATA:" + mDActionTrail.Texture);
                m_TrailTarget.SetEffectParameter(TrailActionEffect.c_CRCTrail, CRCs.EffectParameter.OffsetY, VisEffect.EParameterType.Single, offsetYTarget);
                m_TrailTarget.SetEffectParameter(TrailActionEffect.c_CRCTrailShadow, CRCs.EffectParameter.OffsetY, VisEffect.EParameterType.Single, offsetYTarget);
                m_TrailTarget.SchedulePhase(CRCs.Effect.PhasePrepare3, 1);
                m_TrailTarget.SchedulePhaseControlled(CRCs.Effect.PhasePerform3, GetTrailProgress, 1);

                uint color = GameStaticData.MDMain.Instance.Colors.GetColorByAssetType(EAssetType.Player1);
                GameStaticData.MDMain.Instance.Colors.ConvertColor(color);
            }
            else
            {
                float offsetY = TrailActionEffect.GetHeight(View, m_StartPositionGrid, _targetGridPosition);

                m_TrailSource = new VisEffect(View.Scene, View.SoundScene, mDActionTrail.Effect, new List<SyraLin.Scene.Node>() { m_TrailSourceNode, m_TrailTargetNode }, offset);
                m_TrailSource.SetEffectParameter(TrailActionEffect.c_CRCTrail, CRCs.EffectParameter.TextruePath, VisEffect.EParameterType.String, "DATA:" + mDActionTrail.Texture);
                m_TrailSource.SetEffectParameter(TrailActionEffect.c_CRCTrail, CRCs.EffectParameter.NormalTextruePath, VisEffect.EParameterType.String, "DATA:" + mDActionTrail.NormalTexture);
                m_TrailSource.SetEffectParameter(TrailActionEffect.c_CRCTrailShadow, CRCs.EffectParameter.TextruePath, VisEffect.EParameterType.String, "DATA:" + mDActionTrail.Texture);
                m_TrailSource.SetEffectParameter(TrailActionEffect.c_CRCTrail, CRCs.EffectParameter.OffsetY, VisEffect.EParameterType.Single, offsetY);
                m_TrailSource.SetEffectParameter(TrailActionEffect.c_CRCTrailShadow, CRCs.EffectParameter.OffsetY, VisEffect.EParameterType.Single, offsetY);
                m_TrailSource.SchedulePhase(CRCs.Effect.PhasePrepare, 1);
                m_TrailSource.SchedulePhaseControlled(CRCs.Effect.PhasePerform, GetTrailProgress, 1);

                // Set color
                {
                    uint color = GameStaticData.MDMain.Instance.Colors.GetColorByAssetType(EAssetType.Player1);
                    Vector4 colorVector = GameStaticData.MDMain.Instance.Colors.ConvertColor(color);
                    m_TrailSource.SetEffectParameter(TrailActionEffect.c_CRCTrail, CRCs.EffectParameter.Color, VisEffect.EParameterType.Vector4, colorVector);
                }
            }
        }


        #endregion

    }
}
