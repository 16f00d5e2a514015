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

        private void OnArrowDisposed(TerrainDecal _decal)
        {
            m_Decal = null;
            Dispose();
        }

        public override void Dispose()
        {
            if (m_Decal != null)
            {
                m_Decal.Dispose();
                m_Decal = null;
            }

            base.Dispose();
        }
    }
}
