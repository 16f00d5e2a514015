using SyraLin.Math;
using Frontend.View.TerrainDecalSystem;
using SimulationShared.Combat;



namespace Frontend.View.Combat.Effects
{
  public class UnitPlayOutEffect : LaneHighlightEffect
  {
    private TerrainDecal m_Decal;

    /// <summary>
    /// Releases the decal before the base class cleans up its own resources.
    /// </summary>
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
