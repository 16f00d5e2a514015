using Frontend.Data;
using SyraLin.Math;
using Frontend.View.Combat.VisEntities;

namespace Frontend.View.Combat.Effects
{
    public class LaneHighlightEffect : ViewEffect<CombatView>
    {
        // ------------------------------------------------------------------------
        private void OnLaneDisposed(TerrainDecalSystem.TerrainDecal _decal)
        {
            m_Decal = null;
            this.Dispose();
        }
        // ------------------------------------------------------------------------
        public override void Dispose()
        {
            if (m_Decal != null)
            {
                m_Decal.Dispose();
                m_Decal = null;
            }

            base.Dispose();
        }
        private TerrainDecalSystem.TerrainDecal m_Decal;

    }
}
