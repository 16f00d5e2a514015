/*
 * Ties the effect's lifetime to a fading terrain decal: when the decal disposes itself, the effect
 * follows, and disposing the effect first detaches and disposes the decal.
 */
using Frontend.Data;
using Frontend.View.Combat.VisEntities;
using Frontend.View.TerrainDecalSystem;
using SyraLin.Draw;
using SyraLin.Math;

namespace Frontend.View.Combat.Effects
{
    public class UnitPlayOutInvalidEffect : ViewEffect<CombatView>
    {
        private TerrainDecal m_Decal;

        public UnitPlayOutInvalidEffect(CombatView _view, Vector3 _positionWorld)
            : base(_view)
        {
            // A cross on the cell where the unit could not be placed, fading out.
            m_Decal = new TerrainDecal(_view.MainDecalSystem, _view, _positionWorld, GameStaticData.MDMain.Instance.Combat.Icons.LaneHighlightCross, TerrainDecalSortOrder.Top);
            m_Decal.AddEffect(new TerrainDecalSystem.Effects.FadeEffect(1f, 0f, 0.5f) { DestroyDecal = true });
            m_Decal.Disposed += OnArrowDisposed;
        }

        private void OnArrowDisposed(TerrainDecal _decal)
        {
            // Cleared before Dispose so the decal that is already disposing is not disposed a
            // second time.
            m_Decal = null;
            Dispose();
        }

        public override void Dispose()
        {
            if (m_Decal != null)
            {
                // Detach first so the decal's Disposed event cannot call back into this effect.
                m_Decal.Disposed -= OnArrowDisposed;
                m_Decal.Dispose();
                m_Decal = null;
            }

            base.Dispose();
        }
    }
}
