/*
 * Plays the prepare phase of a named effect on an entity's grid and mesh nodes. The effect
 * disposes itself once that phase completes.
 */
using Frontend.View.Region.VisEntities;
using SyraLin.Scene;
using System.Collections.Generic;

namespace Frontend.View.Region.Effects
{
  public class SpawnEffect : ViewEffect<RegionView>
  {
    private VisEntity m_VisEntity;
    private VisEffect m_Effect;

    public SpawnEffect(RegionView _view, VisEntity _visEntity, string _effect)
      : base(_view)
    {
      m_VisEntity = _visEntity;

      if (m_Effect == null)
      {
        List<Node> nodes = new List<Node>() { m_VisEntity.GridNode, _visEntity.MeshNode };
        m_Effect = new VisEffect(View.Scene, View.SoundScene, _effect, nodes, 5000, false);
      }

      m_Effect.PlayPhase(CRCs.Effect.PhasePrepare, 0f, 0f, _bRollback =>
      {
        Dispose();
      });
    }

    public override void Dispose()
    {
      // Only drops the reference; the entity itself is not disposed here.
      m_VisEntity = null;
      if (m_Effect != null)
        m_Effect.Dispose();
      m_Effect = null;

      base.Dispose();
    }
  }
}
