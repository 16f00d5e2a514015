using Frontend.Controller;
using Frontend.Controller.Messages;
using Frontend.Data;
using Frontend.Networking;
using Frontend.View.Combat.VisEntities;
using Frontend.View.Movement;
using Frontend.View.TerrainDecalSystem;
using MagmaEngine.Components.Animation;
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
