/*
 * Adds an arrow decal at the play-out position to the lane highlight, with a fade from 1 to 0 set
 * to destroy it; Dispose removes the arrow if it still exists, then lets the base clean up.
 */
using SyraLin.Math;
using Frontend.View.TerrainDecalSystem;
using SimulationShared.Combat;



namespace Frontend.View.Combat.Effects
{
  public class UnitPlayOutEffect : LaneHighlightEffect
  {
    private TerrainDecal m_Decal;

    /// <summary>
    /// The lane highlight plus an arrow on the cell the unit is played out on.
    /// </summary>
    public UnitPlayOutEffect(CombatView _view, Vector3 _positionWorld)
      : base(_view, _positionWorld)
    {
      m_Decal = new TerrainDecal(_view.MainDecalSystem, _view, _positionWorld, GameStaticData.MDMain.Instance.Combat.Icons.LaneHighlightArrow, TerrainDecalSortOrder.Top);
      m_Decal.AddEffect(new TerrainDecalSystem.Effects.FadeEffect(1f, 0f, 0.5f) { DestroyDecal = true });
      // Clears the field when the decal goes away on its own, so Dispose does not dispose it
      // again.
      m_Decal.Disposed += (TerrainDecal _decal) => { m_Decal = null; };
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
