/*
 * Shows a scan decal on the terrain around a position. It plays the scan sound once, fades the
 * decal in, and spins it through full turns _scanCount times. Each rotation value is passed on
 * through OnSetValue. When the rotation finishes, a fade-out destroys the decal, and the decal's
 * disposal disposes this effect.
 */
namespace Frontend.View.Region.Effects
{
  using Frontend.View.TerrainDecalSystem;
  using Frontend.View.TerrainDecalSystem.Effects;
  using Frontend.Sound;
  using GameStaticData;
  using SyraLin.Math;
  using SyraLin.Scene;
  using SyraLin.Terrain;

  public class ItemScanEffect : ViewEffect<RegionView>
  {
    private RotationEffect m_RotationEffect;
    private TerrainDecal m_Decal;

    public event Changed<float> OnSetValue;

    public ItemScanEffect(RegionView _view, DecalSystem _system, Vector3 _position, int _range, uint _scanCount) :
      base(_view)
    {
      m_Decal = new TerrainDecal(_system, _view, _position, MDMain.Instance.Region.Textures.ScanTexture,
        TerrainDecalSortOrder.Top, false);
      // Spans _range grid cells each way on X and Z: range 3 with a cell size of 10 gives the
      // rectangle -30 to 30.
      m_Decal.Size = new Vector4(-1f, -1f, 1f, 1f) *
        new Vector4(View.GridResolution.X, View.GridResolution.Z, View.GridResolution.X, View.GridResolution.Z) * _range;

      m_Decal.AddEffect(new FadeEffect(0f, 0.8f, 0.5f, float.MinValue, 1));

      Application.Instance.PlaySoundOnce(AudioEvents.ui_region_scan);
      m_RotationEffect = new RotationEffect(0, MathHelper.TwoPi, 5, float.MinValue, _scanCount);
      m_RotationEffect.Finished += new Changed<TerrainDecalEffect>(OnFinished);
      m_RotationEffect.OnSetValue += new Changed<float>(OnValueSet);
      m_Decal.AddEffect(m_RotationEffect);

      m_Decal.Disposed += new Changed<TerrainDecal>(OnDecalDisposed);
    }

    private void OnDecalDisposed(TerrainDecal _param)
    {
      if (!IsDisposed)
        Dispose();
    }

    private void OnFinished(TerrainDecalEffect _effect)
    {
      // Unhooks first so this handler runs only once before the fade-out is queued.
      _effect.Finished -= OnFinished;

      m_Decal.AddEffect(new FadeEffect(0.8f, 0f, 0.5f, float.MinValue, 1)
      {
        DestroyDecal = true
      });
    }

    private void OnValueSet(float _fValue)
    {
      if (OnSetValue != null)
        OnSetValue(_fValue);
    }

    public override void Dispose()
    {
      base.Dispose();
      if (m_Decal != null)
      {
        // Unhooked before disposing the decal, so OnDecalDisposed does not call back into this
        // method.
        m_Decal.Disposed -= OnDecalDisposed;
        m_Decal.Dispose();
        m_Decal = null;
      }
      if (m_RotationEffect != null)
      {
        m_RotationEffect.Finished -= OnFinished;
        m_RotationEffect = null;
      }
    }
  }
}
