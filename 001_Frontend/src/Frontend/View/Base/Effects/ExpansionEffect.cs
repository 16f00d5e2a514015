/*
 * Plays the base expansion cutscene, then reloads the base view at the next terrain level. The
 * constructor plans a timed line of explosions along the left and top edges of the current area,
 * stores the camera pose and opens the cinematic window. From there control runs through events:
 * the opened transition gives the camera a tracking shot, and the closed transition starts that
 * shot and arms the explosion clock that OnNextFrame reads. A later opened-transition report of
 * false opens the loading window. When loading ends the view is reactivated, and once it reports
 * loaded, decals mark the new area's edges, the camera pose is put back and the effect disposes
 * itself.
 */
using System;
using System.Collections.Generic;
using GameStaticData;
using SyraLin.Draw;
using SyraLin.Localization;
using SyraLin.Math;
using SyraLin.Scene;
using Magma.NUI;
using Frontend.View.Camera;
using Frontend.View.Combat;
using Frontend.View.TerrainDecalSystem;
using Frontend.View.TerrainDecalSystem.Effects;
using Frontend.ExtensionMethods;
using Frontend.UI.Windows;

namespace Frontend.View.Base.Effects
{
    public class ExpansionEffect : ViewEffect<BaseView>
    {
        /// <summary>
        /// The two phases; OnNextFrame picks one at random for each explosion.
        /// </summary>
        private uint[] m_Phases;
        private int m_NextBaseTerrainLevel;
        private Vector3 m_CameraInitialDirection;
        private Vector3 m_CameraInitialPosition;
        private SortOrderPool m_SortPool;
        private List<VisEffect> m_ExplosionEffects = new List<VisEffect>();
        /// <summary>
        /// Pending explosions as (delay in seconds after m_ExplosisonStartTime, world position,
        /// effect asset); each entry is removed once it has been spawned.
        /// </summary>
        private List<Tuple<float, Vector3, string>> m_Explosions = new List<Tuple<float, Vector3, string>>();
        /// <summary>
        /// Scene time from which the explosion delays count. The start value of -1 (any value not
        /// above zero) keeps OnNextFrame from spawning anything until OnCinematicWindowClosed sets
        /// it.
        /// </summary>
        private float m_ExplosisonStartTime = -1;
        private MDBaseGround m_NextGround;
        private MDBaseGround m_CurrGround;
        private MDBaseArea m_CurrArea;
        private MDBaseArea m_NextArea;
        private Vector3 m_CameraInitialUpVector;
        private EBaseGroundType m_eBaseGroundType;
        private VisCameraDriverTrackingShot m_VisCameraDriverTrackingShot;

        public ExpansionEffect(BaseView _view, int _currBaseTerrainLevel, int _nextBaseTerrainLevel, EBaseGroundType _type)
            : base(_view)
        {
            var Time = View.Scene.Timer.Time;
            m_Phases = new uint[] { CRCs.Effect.PhasePrepare, CRCs.Effect.PhasePerform };
            m_NextBaseTerrainLevel = _nextBaseTerrainLevel;
            m_eBaseGroundType = _type;
            m_CurrArea = MDMain.Instance.Base.Areas.GetById(_currBaseTerrainLevel);
            // The ground is looked up by area width and by the distance from the area's top row Y1
            // to the base's full height BaseSizeY.
            m_CurrGround = MDMain.Instance.Base.GetBaseGround(m_CurrArea.Width, (MDMain.Instance.Base.BaseSizeY - m_CurrArea.Y1));
            m_NextArea = MDMain.Instance.Base.Areas.GetById(_nextBaseTerrainLevel);
            m_NextGround = MDMain.Instance.Base.GetBaseGround(m_NextArea.Width, (MDMain.Instance.Base.BaseSizeY - m_NextArea.Y1));

            // Corner cell where both explosion lines start: the area's top-left corner moved back
            // by the rubble margins.
            Vector2 position = new Vector2(m_CurrArea.X1, m_CurrArea.Y1) - new Vector2(m_CurrArea.RubbleAreaLeft, m_CurrArea.RubbleAreaTop);
            Vector2 max = new Vector2(m_CurrGround.GroundWidth - 2, m_CurrGround.GroundHeight - 1);

            var explosionAsset = MDMain.Instance.Base.Effects.ExpansionExplosion;
            var interval = 0.15f;
            var startWaitTimeFrame = 0f;

            // Left edge: one explosion per row going down (negative Z), 0.15 s apart. With
            // GroundHeight 5, max.Y is 4, so j runs 0..4 and gives five explosions at 0, 0.15,
            // 0.3, 0.45 and 0.6 s.
            for (int j = 0; j <= max.Y; j++) {
                var timeOffset = (float)j * interval;
                m_Explosions.Add(new Tuple<float, Vector3, string>(timeOffset + startWaitTimeFrame, new Vector3(position.X, 0, -(position.Y + j)) * View.GridResolution, MDMain.Instance.Base.Effects.ExpansionExplosion));
            }
            // Top edge: one explosion per column going right, with the same spacing. i = 0 puts a
            // second explosion on the corner at time 0, next to the one from j = 0.
            for (int i = 0; i <= max.X; i++) {
                var timeOffset = (float)i * interval;
                m_Explosions.Add(new Tuple<float, Vector3, string>(timeOffset + startWaitTimeFrame, new Vector3(position.X + i, 0, -(position.Y)) * View.GridResolution, MDMain.Instance.Base.Effects.ExpansionExplosion));
            }

            m_SortPool = new SortOrderPool(10, 300);

            // This pose is restored in OnViewLoaded and in Dispose, after the tracking shot has
            // moved the camera.
            m_CameraInitialPosition = View.Camera.Position;
            m_CameraInitialDirection = View.Camera.Direction;
            m_CameraInitialUpVector = View.Camera.Up;

            // Both handlers are hooked before Open so no transition report is missed.
            Application.Instance.MainUI.CinematicWindow.TransitionOpened += OnCinematicWindowOpened;
            Application.Instance.MainUI.CinematicWindow.TransitionClosed += OnCinematicWindowClosed;
            Application.Instance.MainUI.CinematicWindow.Open(Localization.Translate("BaseExpansionIntroText"), "IconUnlockBaseExpansion");
        }

        public override void Dispose() {
            // Dispose is reached from OnViewLoaded and may also be called by the owner; the guard
            // keeps teardown from running twice.
            if (IsDisposed) {
                return;
            }

            View.Camera.FreeMode = false;

            Application.Instance.InputEventsEnabled = true;

            m_SortPool = null;

            if (m_ExplosionEffects != null) {
                foreach (var effect in m_ExplosionEffects) {
                    effect.Dispose();
                }
                m_ExplosionEffects = null;
            }
            if (m_Explosions != null) {
                m_Explosions = null;
            }
            // Every window layer except Cinematic is reset to colour (1,1,1,1) with a zero second
            // vector.
            foreach (EWindowLayer layer in Enum.GetValues(typeof(EWindowLayer))) {
                if (layer == EWindowLayer.Cinematic) {
                    continue;
                } else {
                    NuiManager.Instance.SetLayerColor((int)layer, new Vector4(1,1,1,1), Vector4.Zero);
                }
            }

            // Removing handlers that were never added, such as LoadingFinished when loading never
            // began, is harmless for C# events.
            Application.Instance.MainUI.CinematicWindow.TransitionOpened -= OnCinematicWindowOpened;
            Application.Instance.MainUI.CinematicWindow.TransitionClosed -= OnCinematicWindowClosed;
            View.UI.BaseExpansionTransitionWindow.LoadingFinished -= OnBaseExpansionTransitionWindowLoadingFinished;
            View.ViewLoaded -= OnViewLoaded;

            // A tracking shot that is still alive means the cutscene was cut short. Its Disposed
            // handler is removed before Dispose so OnCameraTrackDisposed does not run in the
            // middle of this teardown. The camera pose is then put back and the cinematic window
            // closed here instead.
            if (m_VisCameraDriverTrackingShot != null) {
                m_VisCameraDriverTrackingShot.Disposed -= OnCameraTrackDisposed;
                m_VisCameraDriverTrackingShot.Dispose();
                m_VisCameraDriverTrackingShot = null;
                View.Camera.Direction = m_CameraInitialDirection;
                View.Camera.Up = m_CameraInitialUpVector;
                View.Camera.Position = m_CameraInitialPosition;
                Application.Instance.MainUI.CinematicWindow.Close();
            }

            base.Dispose();
        }

        /// <summary>
        /// A value of true means the cinematic window has opened. The camera is then freed and
        /// given a tracking shot along the current area's expansion track, offset from the max
        /// corner of the current build area (Z negated, scaled to world units). A value of false
        /// opens the loading window with the next ground's visual for the chosen ground type.
        /// </summary>
        private void OnCinematicWindowOpened(bool _bisOpeneing) {
            if (_bisOpeneing) {
                View.Camera.FreeMode = true;
                m_VisCameraDriverTrackingShot = new VisCameraDriverTrackingShot(m_CurrArea.ExpansionCameraTrack, View.CurrentBuildAreaRect.Max.ToVector3X0Y(new Vector3(1f, 1f, -1f)) * View.GridResolution);
                m_VisCameraDriverTrackingShot.Disposed += OnCameraTrackDisposed;
                // The driver is added with priority float.MinValue; it is only started later, in
                // OnCinematicWindowClosed.
                View.Camera.AddDriver(m_VisCameraDriverTrackingShot, float.MinValue);
            } else {
                View.UI.BaseExpansionTransitionWindow.LoadingFinished += OnBaseExpansionTransitionWindowLoadingFinished;
                View.UI.BaseExpansionTransitionWindow.Open(m_NextGround.Visuals.GetByKey(m_eBaseGroundType));
            }
        }

        private void OnCinematicWindowClosed(bool _bisOpeneing) {
            if (_bisOpeneing) {
                // Starts the tracking shot with 2 and arms the explosions to begin 2 s of scene
                // time later.
                m_VisCameraDriverTrackingShot.Start(2f);
                m_ExplosisonStartTime = View.Scene.Timer.Time + 2f;
            }
        }

        /// <summary>
        /// When the tracking shot ends on its own, the cinematic window is closed and the reference
        /// dropped, so Dispose does not touch the disposed driver.
        /// </summary>
        private void OnCameraTrackDisposed() {
            Application.Instance.MainUI.CinematicWindow.Close();
            m_VisCameraDriverTrackingShot.Disposed -= OnCameraTrackDisposed;
            m_VisCameraDriverTrackingShot = null;
        }

        private void OnBaseExpansionTransitionWindowLoadingFinished() {
            // One-shot handler: it unsubscribes itself first.
            View.UI.BaseExpansionTransitionWindow.LoadingFinished -= OnBaseExpansionTransitionWindowLoadingFinished;

            View.ViewLoaded += OnViewLoaded;
            // Reactivates the same base with the same mode and type, with the final flag set to
            // true. ViewLoaded is hooked before Activate so a load that completes during the call
            // is still seen.
            View.Activate(new BaseViewParameter(View.Mode, View.CurrentBaseId, View.CurrentBaseType, true));
        }

        private void OnViewLoaded() {
            View.ViewLoaded -= OnViewLoaded;
            View.UI.BaseExpansionTransitionWindow.Close();

            // Decals are created only after the reloaded view reports loaded, using its current
            // decal system.
            CreateNewAreaEffect();

            View.Camera.Direction = m_CameraInitialDirection;
            View.Camera.Up = m_CameraInitialUpVector;
            View.Camera.Position = m_CameraInitialPosition;

            // Ends the effect; Dispose also turns camera free mode off and re-enables input
            // events.
            Dispose();
        }

        /// <summary>
        /// Marks the new area's top and left edges with one decal per cell. The top row runs x from
        /// X1 to X1 + GroundWidth inclusive, so a GroundWidth of 6 gives 7 decals, each centred at
        /// (x + 0.5, -(Y1 + 0.5)).
        /// </summary>
        private void CreateNewAreaEffect() {
            var symbol = MDMain.Instance.Base.Icons.ExpansionNewFieldDecal;
            var currTime = View.Scene.Timer.Time;
            for (var x = m_NextArea.X1; x <= m_NextArea.X1 + m_NextGround.GroundWidth; x++) {
                TerrainDecal decal = new TerrainDecal(View.MainDecalSystem, View, ((new Vector3(0.5f, 0, -0.5f)) + new Vector3(x, 0, -m_NextArea.Y1)) * View.GridResolution, symbol, TerrainDecalSortOrder.Top, false);
                decal.SetInstanceData(TerrainDecal.InstanceDataNoShadow);
                // Half a grid cell on each side, so each decal covers exactly one cell.
                decal.Size = new Vector4(-1, -1, 1, 1) * (new Vector4(View.GridResolution.X, View.GridResolution.Z, View.GridResolution.X, View.GridResolution.Z) / 2f);
                // Both fades start at the same time; the second one destroys the decal when it
                // finishes.
                decal.AddEffect(new FadeEffect(new float[] { 0f, 0.3f }, 1f, currTime, 1));
                decal.AddEffect(new FadeEffect(new float[] { 0.3f, 1f }, 1f, currTime, 8) { DestroyDecal = true });
            }
            // Left column: y runs from Y1 to Y1 + GroundHeight inclusive, with centres at (X1 +
            // 0.5, -(y + 0.5)). These decals are rotated by -π/2 relative to the top-row decals.
            for (var y = m_NextArea.Y1; y <= m_NextArea.Y1 + m_NextGround.GroundHeight; y++) {
                TerrainDecal decal = new TerrainDecal(View.MainDecalSystem, View, ((new Vector3(0, 0, -0.5f)) + new Vector3(m_NextArea.X1 + 0.5f, 0, -y)) * View.GridResolution, symbol, TerrainDecalSortOrder.Top, false);
                decal.SetInstanceData(TerrainDecal.InstanceDataNoShadow);
                decal.Rotation = -MathTools.Pi / 2;
                decal.Size = new Vector4(-1, -1, 1, 1) * (new Vector4(View.GridResolution.X, View.GridResolution.Z, View.GridResolution.X, View.GridResolution.Z) / 2f);
                decal.AddEffect(new FadeEffect(new float[] { 0f, 0.3f }, 1f, currTime, 1));
                decal.AddEffect(new FadeEffect(new float[] { 0.3f, 1f }, 1f, currTime, 8) { DestroyDecal = true });
            }
        }

        public override void OnNextFrame(float _deltaTime) {
            base.OnNextFrame(_deltaTime);

            float Time = View.Scene.Timer.Time;

            // Nothing spawns before the clock is armed. Walking the list backwards lets RemoveAt
            // drop an entry without skipping the next one. Each due entry becomes a VisEffect on a
            // fresh node at its position, with a sort order from the pool and a random phase.
            if (m_ExplosisonStartTime > 0 && Time >= m_ExplosisonStartTime) {
                for (int i = m_Explosions.Count - 1; i >= 0; --i) {
                    if (m_ExplosisonStartTime + m_Explosions[i].Item1 <= Time) {
                        var node = new SyraLin.Draw.Node(View.Scene, null);
                        node.SetLocalCoordinates(new CoordinateSystem(Matrix.FromTranslation(m_Explosions[i].Item2)));
                        var visEffect = new VisEffect(View.Scene, View.SoundScene, m_Explosions[i].Item3, node, m_SortPool.GetNextFreeSortOrder());
                        visEffect.SchedulePhase(m_Phases[View.RND.Next(m_Phases.Length)]);
                        m_ExplosionEffects.Add(visEffect);
                        m_Explosions.RemoveAt(i);
                    }
                }
            }
        }
    }
}
