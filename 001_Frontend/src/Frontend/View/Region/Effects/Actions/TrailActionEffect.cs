/*
 * Draws a trail effect between an action's source and target cells and is the base for the action
 * effects that add meshes on top. The constructor anchors a scene node at each end. Where an
 * entity stands, the node follows a locator on it; otherwise the node sits at the cell's world
 * position and the object listens to that cell, so CellAdded and CellRemoved can move the node
 * later. Long actions are split into two short trail pieces, one at each end. OnNextFrame advances
 * a looping progress that drives the perform phase, and Dispose plays the impact phase before
 * tearing the pieces down.
 */
namespace Frontend.View.Region.Effects.Actions {
    using System;
    using System.Collections.Generic;
    using Frontend.View.Region.VisEntities;
    using SyraLin.Draw;
    using SyraLin.Math;
    using SyraLin.Math.Base;

    public class TrailActionEffect : ViewEffect<RegionView>, ICellListener {
        public static readonly uint c_CRCTrail = Crc32.FromString("Trail");
        public static readonly uint c_CRCTrailShadow = Crc32.FromString("TrailShadow");
        public static readonly uint c_CRCLocator = Crc32.FromString("stc_arrow_loc");
        /// <summary>
        /// Grid distance at or below which GetHeight uses the small-distance minimum height.
        /// </summary>
        public static readonly float c_SmallDistance = 3f;
        /// <summary>
        /// Length in grid steps of each trail piece when the trail is split.
        /// </summary>
        public static readonly float c_MaxDistance = 10f;
        /// <summary>
        /// Extra cells beyond c_MaxDistance a trail must span before it is split; with
        /// c_MaxDistance this gives a threshold of 13.
        /// </summary>
        public static readonly float c_MinFreeFields = 3f;
        protected GameStaticData.EAssetType m_AssetType;
        /// <summary>
        /// True when source and target are more than 13 grid steps apart. The trail is then drawn
        /// as two 10-step pieces, one leaving the source and one reaching the target, with nothing
        /// drawn between them.
        /// </summary>
        protected bool IsSplitted { get; private set; }
        /// <summary>
        /// Height GetHeight computed for the whole trail or, when split, for the source piece.
        /// </summary>
        protected float m_TrailHeightSource;
        /// <summary>
        /// Height of the target piece; set only when the trail is split.
        /// </summary>
        protected float m_TrailHeightTarget;
        protected ActionManager.ActionContainer m_Action;
        /// <summary>
        /// End nodes at the source and target cells. They follow the entity locator when an entity
        /// exists there, and the cell listener callbacks re-anchor them.
        /// </summary>
        private SyraLin.Scene.Node m_SourceNode;
        /// <summary>
        /// Free ends of the split pieces, fixed in world space at the 10-step points.
        /// </summary>
        private SyraLin.Scene.Node m_SourceNode2;
        private SyraLin.Scene.Node m_TargetNode;
        private SyraLin.Scene.Node m_TargetNode2;
        private VisEffect m_EffectSource;
        private VisEffect m_EffectTarget;
        /// <summary>
        /// Looping 0..1 progress that the controlled perform phases read through GetProgress.
        /// </summary>
        private float m_Progress;
        private float m_Speed;
        public TrailActionEffect(RegionView _view, ActionManager.ActionContainer _action, GameStaticData.MDActionTrail _mdTrail, Int32 _baseSortOrder) : base(_view) {
            m_Action = _action;
            m_Speed = _mdTrail.Speed;
            // When source and target are the same cell, no nodes or effects are created and
            // CheckColor is not called here.
            if (_action.SourcePosition != _action.TargetPosition) {
                Vector3 sourcePosition = View.ConvertGridPositionToWorldPosition(m_Action.SourcePosition);
                Vector3 targetPosition = View.ConvertGridPositionToWorldPosition(m_Action.TargetPosition);
                m_SourceNode = new Node(View.Scene, null, true);
                // If an entity stands on the source cell, the node follows its locator. Otherwise
                // the node sits at the cell's world position and the listener waits for an entity
                // to appear.
                VisEntity visEntity = View.GetVisEntityAtGridPosition(m_Action.SourcePosition);
                if (visEntity != null) {
                    m_SourceNode.SetWorldCoordinates(new LocatorNodeLink(visEntity.MeshNode, c_CRCLocator));
                }
                else {
                    View.AddCellListener(m_Action.SourcePosition, this);
                    m_SourceNode.SetLocalCoordinates(new CoordinateSystem(Matrix.FromTranslation(sourcePosition)));
                }
                m_TargetNode = new Node(View.Scene, null, true);
                VisEntity visEntity2 = View.GetVisEntityAtGridPosition(m_Action.TargetPosition);
                if (visEntity2 != null) {
                    m_TargetNode.SetWorldCoordinates(new LocatorNodeLink(visEntity2.MeshNode, c_CRCLocator));
                }
                else {
                    View.AddCellListener(m_Action.TargetPosition, this);
                    m_TargetNode.SetLocalCoordinates(new CoordinateSystem(Matrix.FromTranslation(targetPosition)));
                }
                // Example: a grid distance of 14 exceeds 10 + 3 and splits the trail; 13 does not.
                IsSplitted = IntVector2.GetDistance(m_Action.SourcePosition, m_Action.TargetPosition) > c_MaxDistance + c_MinFreeFields;
                if (IsSplitted) {
                    // Point c_MaxDistance grid steps from the source toward the target. The source
                    // piece ends here, and its height is measured over the cells up to it.
                    Vector3 _position = sourcePosition + (targetPosition - sourcePosition).Normalized * (c_MaxDistance * View.GridResolution.X);
                    IntVector2 _end = View.ConvertToGridPosition(_position);
                    m_TrailHeightSource = GetHeight(View, m_Action.SourcePosition, _end);
                    m_SourceNode2 = new Node(View.Scene, null, true);
                    m_SourceNode2.SetLocalCoordinates(new CoordinateSystem(Matrix.FromTranslation(_position)));
                    // The sort order is offset by action id, so trails of different actions get
                    // different values; for base 328000 and action id 3 it is 328030.
                    m_EffectSource = new VisEffect(View.Scene, View.SoundScene, _mdTrail.Effect, new List<SyraLin.Scene.Node> { m_SourceNode, m_SourceNode2 }, _baseSortOrder + m_Action.Id * 10, false);
                    m_EffectSource.SetEffectParameter(c_CRCTrail, CRCs.EffectParameter.TextruePath, VisEffect.EParameterType.String, "DATA:" + _mdTrail.Texture);
                    m_EffectSource.SetEffectParameter(c_CRCTrail, CRCs.EffectParameter.NormalTextruePath, VisEffect.EParameterType.String, "DATA:" + _mdTrail.NormalTexture);
                    m_EffectSource.SetEffectParameter(c_CRCTrailShadow, CRCs.EffectParameter.TextruePath, VisEffect.EParameterType.String, "DATA:" + _mdTrail.Texture);
                    m_EffectSource.SetEffectParameter(c_CRCTrail, CRCs.EffectParameter.OffsetY, VisEffect.EParameterType.Single, m_TrailHeightSource);
                    m_EffectSource.SetEffectParameter(c_CRCTrailShadow, CRCs.EffectParameter.OffsetY, VisEffect.EParameterType.Single, m_TrailHeightSource);
                    // Split pieces use their own numbered phases, 2 for the source piece and 3 for
                    // the target piece; the unsplit trail uses the plain ones.
                    m_EffectSource.SchedulePhase(CRCs.Effect.PhasePrepare2, 1);
                    m_EffectSource.SchedulePhaseControlled(CRCs.Effect.PhasePerform2, GetProgress, 1);
                    // Mirror point c_MaxDistance grid steps back from the target, where the target
                    // piece begins.
                    Vector3 _position2 = targetPosition - (targetPosition - sourcePosition).Normalized * (c_MaxDistance * View.GridResolution.X);
                    IntVector2 _end2 = View.ConvertToGridPosition(_position2);
                    m_TrailHeightTarget = GetHeight(View, _end2, m_Action.TargetPosition);
                    m_TargetNode2 = new Node(View.Scene, null, true);
                    m_TargetNode2.SetLocalCoordinates(new CoordinateSystem(Matrix.FromTranslation(_position2)));
                    m_EffectTarget = new VisEffect(View.Scene, View.SoundScene, _mdTrail.Effect, new List<SyraLin.Scene.Node> { m_TargetNode2, m_TargetNode }, _baseSortOrder + m_Action.Id * 10, false);
                    m_EffectTarget.SetEffectParameter(c_CRCTrail, CRCs.EffectParameter.TextruePath, VisEffect.EParameterType.String, "DATA:" + _mdTrail.Texture);
                    m_EffectTarget.SetEffectParameter(c_CRCTrail, CRCs.EffectParameter.NormalTextruePath, VisEffect.EParameterType.String, "DATA:" + _mdTrail.NormalTexture);
                    m_EffectTarget.SetEffectParameter(c_CRCTrailShadow, CRCs.EffectParameter.TextruePath, VisEffect.EParameterType.String, "DATA:" + _mdTrail.Texture);
                    m_EffectTarget.SetEffectParameter(c_CRCTrail, CRCs.EffectParameter.OffsetY, VisEffect.EParameterType.Single, m_TrailHeightTarget);
                    m_EffectTarget.SetEffectParameter(c_CRCTrailShadow, CRCs.EffectParameter.OffsetY, VisEffect.EParameterType.Single, m_TrailHeightTarget);
                    m_EffectTarget.SchedulePhase(CRCs.Effect.PhasePrepare3, 1);
                    m_EffectTarget.SchedulePhaseControlled(CRCs.Effect.PhasePerform3, GetProgress, 1);
                }
                else {
                    // An unsplit trail is one effect spanning both end nodes, with a single height
                    // for the whole span.
                    m_TrailHeightSource = GetHeight(View, m_Action.SourcePosition, m_Action.TargetPosition);
                    m_EffectSource = new VisEffect(View.Scene, View.SoundScene, _mdTrail.Effect, new List<SyraLin.Scene.Node> { m_SourceNode, m_TargetNode }, _baseSortOrder + m_Action.Id * 10, false);
                    m_EffectSource.SetEffectParameter(c_CRCTrail, CRCs.EffectParameter.TextruePath, VisEffect.EParameterType.String, "DATA:" + _mdTrail.Texture);
                    m_EffectSource.SetEffectParameter(c_CRCTrail, CRCs.EffectParameter.NormalTextruePath, VisEffect.EParameterType.String, "DATA:" + _mdTrail.NormalTexture);
                    m_EffectSource.SetEffectParameter(c_CRCTrailShadow, CRCs.EffectParameter.TextruePath, VisEffect.EParameterType.String, "DATA:" + _mdTrail.Texture);
                    m_EffectSource.SetEffectParameter(c_CRCTrail, CRCs.EffectParameter.OffsetY, VisEffect.EParameterType.Single, m_TrailHeightSource);
                    m_EffectSource.SetEffectParameter(c_CRCTrailShadow, CRCs.EffectParameter.OffsetY, VisEffect.EParameterType.Single, m_TrailHeightSource);
                    m_EffectSource.SchedulePhase(CRCs.Effect.PhasePrepare, 1);
                    m_EffectSource.SchedulePhaseControlled(CRCs.Effect.PhasePerform, GetProgress, 1);
                }
                // Virtual call: a derived class's CheckColor override runs here, before that
                // class's own constructor has created its meshes.
                CheckColor();
            }
        }
        #region IDisposable

        public override void Dispose() {
            // A repeated Dispose does nothing.
            if (IsDisposed) {
                return;
            }
            if (View != null) {
                View.RemoveCellListener(m_Action.SourcePosition, this);
                View.RemoveCellListener(m_Action.TargetPosition, this);
            }
            // Each piece plays its impact phase first and is torn down in the phase callback, so
            // the impact finishes before its nodes leave the scene. A piece without an effect is
            // torn down at once.
            if (IsSplitted) {
                if (m_EffectSource != null) { m_EffectSource.PlayPhase(CRCs.Effect.PhaseImpact2, 0f, 0f, _bIsRollback => DisposeSource()); }
                else { DisposeSource(); }
                if (m_EffectTarget != null) { m_EffectTarget.PlayPhase(CRCs.Effect.PhaseImpact3, 0f, 0f, _bIsRollback => DisposeTarget()); }
                else { DisposeTarget(); }
            }
            else {
                // The single unsplit effect spans both end nodes, so its one callback tears down
                // both sides.
                if (m_EffectSource != null) { m_EffectSource.PlayPhase(CRCs.Effect.PhaseImpact, 0f, 0f, _bIsRollback => { DisposeSource(); DisposeTarget(); }); }
                else { DisposeSource(); DisposeTarget(); }
            }
            base.Dispose();
        }

        #endregion

        /// <summary>
        /// Disposes the source effect and removes its nodes from the scene. Each field is nulled
        /// after release, so a repeat call does nothing.
        /// </summary>
        private void DisposeSource() {
            if (m_EffectSource != null) {
                m_EffectSource.Dispose();
                m_EffectSource = null;
            }
            if (m_SourceNode != null) {
                m_SourceNode.RemoveFromScene();
                m_SourceNode = null;
            }
            if (m_SourceNode2 != null) {
                m_SourceNode2.RemoveFromScene();
                m_SourceNode2 = null;
            }
        }

        private void DisposeTarget() {
            if (m_EffectTarget != null) {
                m_EffectTarget.Dispose();
                m_EffectTarget = null;
            }
            if (m_TargetNode != null) {
                m_TargetNode.RemoveFromScene();
                m_TargetNode = null;
            }
            if (m_TargetNode2 != null) {
                m_TargetNode2.RemoveFromScene();
                m_TargetNode2 = null;
            }
        }

        #region IViewEffect

        public override void OnNextFrame(Single _deltaTime) {
            base.OnNextFrame(_deltaTime);
            // Wraps into 0..1 so the perform phase loops. Example: at speed 0.5, progress 0.98 and
            // a frame of 0.1 give 1.03, which is stored as 0.03.
            m_Progress = (m_Progress + m_Speed * _deltaTime) % 1f;
        }
        #endregion

        #region TrailActionEffect

        /// <summary>
        /// Colours the trail from the asset type of the acting player and alliance. It stores that
        /// type in m_AssetType, which derived overrides use to pick their meshes, so they call this
        /// base first.
        /// </summary>
        public virtual void CheckColor() {
            m_AssetType = View.GetAssetType(m_Action.SourcePlayerId, m_Action.SourceAllianceId);
            UInt32 _color = GameStaticData.MDMain.Instance.Colors.GetColorByAssetType(m_AssetType);
            Vector4 _color2 = GameStaticData.MDMain.Instance.Colors.ConvertColor(_color);
            if (m_EffectSource != null) { m_EffectSource.SetEffectParameter(c_CRCTrail, CRCs.EffectParameter.Color, VisEffect.EParameterType.Vector4, _color2); }
            if (m_EffectTarget != null) { m_EffectTarget.SetEffectParameter(c_CRCTrail, CRCs.EffectParameter.Color, VisEffect.EParameterType.Vector4, _color2); }
        }

        /// <summary>
        /// Returns the trail height above the lower end cell's terrain. Extra clearance is added
        /// only when the highest terrain between the cells rises above the higher end; that
        /// clearance is clamped between the minimum and TrailMaxHeight, both scaled by the grid
        /// height step. Every other case returns the scaled minimum. Example: levels 2 and 2,
        /// highest point 5, minimum 1, maximum 4 and step 1 give clamp(3, 1, 4) = 3.
        /// </summary>
        public static Single GetHeight(RegionView _view, IntVector2 _start, IntVector2 _end) {
            Single _levelSource = _view.GetTerrainLevel(_start);
            Single _levelTarget = _view.GetTerrainLevel(_end);
            Single _minHeight = GameStaticData.MDMain.Instance.Region.Actions.TrailMinHeight;
            // Trails of 3 grid steps or fewer use a separate minimum.
            if (IntVector2.GetDistance(_start, _end) <= c_SmallDistance) { _minHeight = GameStaticData.MDMain.Instance.Region.Actions.TrailMinHeightSmallDistance; }
            Single _maxHeight = _view.GetMaxHeightBetweenGridFields(_start, _end);
            if (_levelSource == _levelTarget) {
                if (_maxHeight > _levelTarget) { return MathTools.Clamp(_maxHeight - _levelSource, _minHeight * _view.GridResolution.Y, GameStaticData.MDMain.Instance.Region.Actions.TrailMaxHeight * _view.GridResolution.Y); }
            }
            else {
                if (_levelSource < _levelTarget) {
                    if (_maxHeight > _levelTarget) { return MathTools.Clamp(_maxHeight - _levelSource, _minHeight * _view.GridResolution.Y, GameStaticData.MDMain.Instance.Region.Actions.TrailMaxHeight * _view.GridResolution.Y); }
                }
                else {
                    if (_levelSource > _levelTarget) { if (_maxHeight > _levelSource) { return MathTools.Clamp(_maxHeight - _levelTarget, _minHeight * _view.GridResolution.Y, GameStaticData.MDMain.Instance.Region.Actions.TrailMaxHeight * _view.GridResolution.Y); } }
                }
            }
            return _minHeight * _view.GridResolution.Y;
        }
        #endregion

        #region ICellListener

        /// <summary>
        /// An entity has appeared on an end cell, so the matching node is re-anchored to its
        /// locator and the trail follows the entity. Cells without an entity or mesh node are
        /// ignored.
        /// </summary>
        public void CellAdded(Cell _cell) {
            if (_cell.VisEntity == null || _cell.VisEntity.MeshNode == null) { return; }
            if (_cell.PositionGrid == m_Action.SourcePosition) {
                m_SourceNode.SetWorldCoordinates(new LocatorNodeLink(_cell.VisEntity.MeshNode, c_CRCLocator));
            }
            else {
                if (_cell.PositionGrid == m_Action.TargetPosition) { m_TargetNode.SetWorldCoordinates(new LocatorNodeLink(_cell.VisEntity.MeshNode, c_CRCLocator)); }
            }
        }

        /// <summary>
        /// The entity has left an end cell, so the matching node falls back to the cell's fixed
        /// world position.
        /// </summary>
        public void CellRemoved(Cell _cell) {
            if (_cell.PositionGrid == m_Action.SourcePosition) {
                m_SourceNode.SetLocalCoordinates(new CoordinateSystem(Matrix.FromTranslation(View.ConvertGridPositionToWorldPosition(_cell.PositionGrid))));
            }
            else {
                if (_cell.PositionGrid == m_Action.TargetPosition) { m_TargetNode.SetLocalCoordinates(new CoordinateSystem(Matrix.FromTranslation(View.ConvertGridPositionToWorldPosition(_cell.PositionGrid)))); }
            }
        }

        public void CellOwnerChanged(Cell _cell) {
        }

        #endregion

        #region Callbacks

        private Single GetProgress() {
            return m_Progress;
        }

        #endregion

        /// <summary>
        /// No static state: nothing to clear on a version change.
        /// </summary>
        internal static void VersionChangeReset()
        {
        }

        internal static void VersionChangeRestart()
        {
        }

        internal static void VersionChangeInit()
        {
        }
    }
}
