/*
 * While enabled, spawns a bird at random times. Each bird flies between two random points just
 * outside the view's bounding box. OnNextFrame compares the scene timer with a stored absolute
 * creation time and schedules the next one after each spawn. It also holds a static helper that
 * forces a bases sync.
 */
using System;
using SyraLin.Math;

using Frontend.ExtensionMethods;
using Frontend.View.Base.Effects.Flocs;

namespace Frontend.View.Base {

    public class FlocController {

        #region Members

        private bool m_bIsEnabled;
        private BaseView m_View;
        private Random m_Rnd;
        private float m_CreationTime;

        #endregion

        #region Constructor

        public FlocController(BaseView _view) {
            m_View = _view;
            m_Rnd = new Random();
            m_CreationTime = 0;

            IsEnabled = false;
        }
        #endregion

        #region Methods

        public void OnNextFrame(float _deltaTime) {
            if (!IsEnabled) { return; }

            // check create floc
            if(m_View.Scene.Timer.Time - m_CreationTime >= 0) {
                CreateFloc();
                ResetCreationTime();
            }
        }

        /// <summary>
        /// The cached base _iBaseId is an invalid cache entry (its owner's alliance changed under
        /// it): the world syncs its bases from the server's state again, so the base is set up
        /// anew the next time it is shown.
        /// </summary>
        public static void SetupForInvalidBase(GameState.IWorld _world, long _iBaseId) {
            // The sync runs only when GetBases returns non-null. The cast requires that the world
            // passed in is a GameState.World.
            if (_world.GetBases(_iBaseId) != null) {
                ((GameState.World)_world).ForceBasesSync();
            }
        }
        #endregion

        #region Creation

        private void CreateFloc() {
            Vector3 start, end;
            GetRandomStartEndScreenPositions(out start, out end); 
            Bird.Create(m_View, start, end, m_Rnd);
        }

        private void ResetCreationTime() {
            m_CreationTime = m_View.Scene.Timer.Time + m_Rnd.NextInRange(5f, 50f);
        }

        private void GetRandomStartEndScreenPositions(out Vector3 _start, out Vector3 _end) {
            _start = GetRandomPosition();
            _end = GetRandomPosition();

            // Re-picks the end point at most five times while the two points are closer than 50
            // units (squared 2500). After that, a close pair is kept.
            int n = 5;
            while (Vector3.DistanceSquared(_start, _end) < 2500f) {
                _end = GetRandomPosition();
                if (--n == 0) { return; }
            }
        }

        private Vector3 GetRandomPosition() {
            Vector3 pos = new Vector3();
            // The offset is in [-15, 15). With Min.X 0 and Max.X 100, an offset of -4 gives X -4
            // and 6 gives 106. Y stays 0.
            var xOffset = (float)(m_Rnd.NextDouble() * 30 - 15);
            if (xOffset < 0)    { pos.X = m_View.SceneBoundingBox.Min.X + xOffset; }
            else                { pos.X = m_View.SceneBoundingBox.Max.X + xOffset; }

            var zOffset = (float)(m_Rnd.NextDouble() * 30 - 15);
            if (zOffset < 0)    { pos.Z = m_View.SceneBoundingBox.Min.Z + zOffset; }
            else                { pos.Z = m_View.SceneBoundingBox.Max.Z + zOffset; }

            return pos;
        }
        #endregion

        #region Properties

        public bool IsEnabled {
            get {
                return m_bIsEnabled;
            }
            set {
                if (m_bIsEnabled == value) { return; }

                m_bIsEnabled = value;

                // Only a creation time already passed is redrawn, so enabling spawns no bird at
                // once, and a pending future time is kept.
                if (m_bIsEnabled && m_CreationTime < m_View.Scene.Timer.Time) {
                    ResetCreationTime();
                }
            }
        }

        #endregion
    }
}
