/*
 * Shows a highlight decal on the terrain and ties the effect's lifetime to it: when the decal
 * disposes itself after fading, the effect disposes too, and disposing the effect first detaches
 * and disposes the decal.
 */
using Frontend.Data;
using SyraLin.Math;
using Frontend.View.Combat.VisEntities;

namespace Frontend.View.Combat.Effects
{
    public class LaneHighlightEffect : ViewEffect<CombatView>
    {
        // ------------------------------------------------------------------------
        public LaneHighlightEffect(CombatView _view, Vector3 _positionWorld)
            : base(_view)
        {
            // The cell lights up and fades out; the effect ends together with its decal.
            m_Decal = new TerrainDecalSystem.TerrainDecal(_view.MainDecalSystem, _view, _positionWorld, GameStaticData.MDMain.Instance.Combat.Icons.LaneHighlight, TerrainDecalSystem.TerrainDecalSortOrder.Top);
            m_Decal.AddEffect(new TerrainDecalSystem.Effects.FadeEffect(1f, 0f, 0.5f) { DestroyDecal = true });
            m_Decal.Disposed += OnLaneDisposed;
        }
        // ------------------------------------------------------------------------
        private void OnLaneDisposed(TerrainDecalSystem.TerrainDecal _decal)
        {
            // Cleared first so Dispose does not dispose the decal that is already going away.
            m_Decal = null;
            this.Dispose();
        }
        // ------------------------------------------------------------------------
        public override void Dispose()
        {
            if (m_Decal != null)
            {
                // Unsubscribing before disposing keeps the decal's Disposed event from calling
                // back into this effect while it is being torn down.
                m_Decal.Disposed -= OnLaneDisposed;
                m_Decal.Dispose();
                m_Decal = null;
            }

            base.Dispose();
        }
        private TerrainDecalSystem.TerrainDecal m_Decal;

    }
}
