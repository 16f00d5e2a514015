/*
 * Draws the ground marker for a tactical weapon strike. Play creates a scene node at the world
 * position and stacks two or three shadowless terrain decals on it, chosen by weapon type. Each
 * decal is sized to the weapon's range and given timed scale, rotation, fade or texture effects.
 * Every decal ends with a fade whose DestroyDecal flag is set and whose start argument is the
 * scene time plus one second. Dispose disposes the decals collected in m_Decals, then removes the
 * node, and nulls both so a second Dispose does nothing.
 */
using System;
using System.Collections.Generic;
using SyraLin.Math;
using Frontend.View.TerrainDecalSystem;
using Frontend.View.TerrainDecalSystem.Effects;
using GameStaticData;


namespace Frontend.View.Combat.Effects
{
  public class TacticlaWeaponPlayOutEffect : ViewEffect<CombatView>
  {
    /// <summary>
    /// Parent node for all decals of one play; it is created in Play, so it stays null until Play
    /// runs and Dispose then skips it.
    /// </summary>
    private SyraLin.Draw.Node m_Node;
    /// <summary>
    /// Every decal Play creates, kept so Dispose can release them; Dispose sets it to null.
    /// </summary>
    private List<TerrainDecal> m_Decals = new List<TerrainDecal>();

    public TacticlaWeaponPlayOutEffect(CombatView _view)
      : base(_view)
    {
    }

    public void Play(Vector3 _worldPosition, ETacticalWeapon _weapon)
    {
      // A fresh node placed by a pure translation, so the symmetric decal sizes below centre every
      // layer on _worldPosition.
      m_Node = new SyraLin.Draw.Node(View.Scene, null, true);
      m_Node.SetLocalCoordinates(new SyraLin.Math.CoordinateSystem(SyraLin.Math.Matrix.FromTranslation(_worldPosition)));

      // Static weapon data; only its Range is used here.
      var weapon = MDMain.Instance.TacticalWeapons.GetByKey(_weapon);

      // Half a grid cell per side, scaled by twice the range, gives a square reaching Range cells
      // each way from the centre. Example: GridResolutionHalf2D X and Z of 5 with Range 2 give
      // (-20, -20, 20, 20), a 40-unit square of four 10-unit cells.
      Vector4 size = new Vector4(-View.GridResolutionHalf2D.X, -View.GridResolutionHalf2D.Z, View.GridResolutionHalf2D.X, View.GridResolutionHalf2D.Z) * (float)weapon.Range * 2f;

      // Weapons not listed here create no decals and leave only the empty node.
      switch (_weapon)
      {
        case ETacticalWeapon.TWDamageSmall:
          Vector4 color1 = new Vector4(0.8f, 0, 0, 1);
          TerrainDecal d1 = new TerrainDecal(View.MainDecalSystem, View, m_Node, MDMain.Instance.Combat.Icons.TacticalWeaponAirstrike1, TerrainDecalSortOrder.Bottom, false);
          d1.SetInstanceData(TerrainDecal.InstanceDataNoShadow);
          d1.Size = size;
          d1.Color = color1;
          // The scale effect is given 1.3 times the footprint first and the footprint second, so
          // the layer starts oversized and ends at the range square.
          d1.AddEffect(new ScaleEffect(d1.Size * 1.3f, d1.Size, 0.5f));
          // One full turn from 0 to 2 pi, with a start argument half a second after now; d2 uses
          // -2 pi so the two layers turn in opposite directions.
          d1.AddEffect(new RotationEffect(0f, (float)System.Math.PI * 2f, 4f, View.Scene.Timer.Time + 0.5f));
          // Fades from 1 to 0 starting one second after now; DestroyDecal lets the effect remove
          // the decal on its own, apart from Dispose.
          d1.AddEffect(new FadeEffect(1f, 0f, 1f, View.Scene.Timer.Time + 1f) { DestroyDecal = true });
          m_Decals.Add(d1);

          TerrainDecal d2 = new TerrainDecal(View.MainDecalSystem, View, m_Node, MDMain.Instance.Combat.Icons.TacticalWeaponAirstrike2, TerrainDecalSortOrder.Bottom, false);
          d2.SetInstanceData(TerrainDecal.InstanceDataNoShadow);
          d2.Size = size;
          d2.Color = color1;
          d2.AddEffect(new ScaleEffect(d2.Size * 1.3f, d2.Size, 0.5f));
          d2.AddEffect(new RotationEffect(0f, -(float)System.Math.PI * 2f, 4f, View.Scene.Timer.Time + 0.5f));
          d2.AddEffect(new FadeEffect(1f, 0f, 1f, View.Scene.Timer.Time + 1f) { DestroyDecal = true });
          m_Decals.Add(d2);

          TerrainDecal d3 = new TerrainDecal(View.MainDecalSystem, View, m_Node, MDMain.Instance.Combat.Icons.TacticalWeaponAirstrike3, TerrainDecalSortOrder.Bottom, false);
          d3.SetInstanceData(TerrainDecal.InstanceDataNoShadow);
          d3.Size = size;
          d3.Color = color1;
          // The top layer fades from 0.3 to 1 and gets a scale effect from 0.8 times the
          // footprint, with float.MinValue and uint.MaxValue as further arguments.
          d3.AddEffect(new FadeEffect(0.3f, 1f, 1f));
          d3.AddEffect(new ScaleEffect(d3.Size * 0.8f, d3.Size, 2, float.MinValue, uint.MaxValue));
          d3.AddEffect(new FadeEffect(1f, 0f, 1f, View.Scene.Timer.Time + 1f) { DestroyDecal = true });
          m_Decals.Add(d3);
          break;
        case ETacticalWeapon.TWDamageLarge:
          Vector4 color2 = new Vector4(0.8f, 0, 0, 1);
          TerrainDecal d4 = new TerrainDecal(View.MainDecalSystem, View, m_Node, MDMain.Instance.Combat.Icons.TacticalWeaponMissile1, TerrainDecalSortOrder.Bottom, false);
          d4.SetInstanceData(TerrainDecal.InstanceDataNoShadow);
          d4.Size = size;
          d4.Color = color2;
          d4.AddEffect(new RotationEffect(0f, -(float)System.Math.PI * 2f, 8, 0.5f, uint.MaxValue));
          d4.AddEffect(new FadeEffect(1f, 0f, 1f, View.Scene.Timer.Time + 1f) { DestroyDecal = true });
          m_Decals.Add(d4);

          TerrainDecal d5 = new TerrainDecal(View.MainDecalSystem, View, m_Node, MDMain.Instance.Combat.Icons.TacticalWeaponMissile2, TerrainDecalSortOrder.Bottom, false);
          d5.SetInstanceData(TerrainDecal.InstanceDataNoShadow);
          d5.Size = size;
          d5.Color = color2;
          d5.AddEffect(new ScaleEffect(d5.Size * 0.6f, d5.Size, 2));
          d5.AddEffect(new FadeEffect(0.3f, 1f, 1f));
          d5.AddEffect(new FadeEffect(1f, 0f, 1f, View.Scene.Timer.Time + 1f) { DestroyDecal = true });
          m_Decals.Add(d5);
          break;
        case ETacticalWeapon.TWHeal:
          Vector4 color3 = new Vector4(0f, 1f, 0f, 1f);

          TerrainDecal d6 = new TerrainDecal(View.MainDecalSystem, View, m_Node, MDMain.Instance.Combat.Icons.TacticalWeaponHeal1, TerrainDecalSortOrder.Bottom, false);
          d6.SetInstanceData(TerrainDecal.InstanceDataNoShadow);
          d6.Size = size;
          d6.Color = color3;
          // The heal layers start at opacity 0.6, and their final fade starts from 0.6 to match
          // this opacity.
          d6.Opacity = 0.6f;
          d6.AddEffect(new FadeEffect(0.6f, 0f, 1f, View.Scene.Timer.Time + 1f) { DestroyDecal = true });
          m_Decals.Add(d6);
          
          TerrainDecal d7 = new TerrainDecal(View.MainDecalSystem, View, m_Node, MDMain.Instance.Combat.Icons.TacticalWeaponHeal2, TerrainDecalSortOrder.Bottom, false);
          d7.SetInstanceData(TerrainDecal.InstanceDataNoShadow);
          d7.Size = size;
          d7.Color = color3;
          d7.Opacity = 0.6f;
          d7.AddEffect(new FadeEffect(0.6f, 0f, 1f, View.Scene.Timer.Time + 1f) { DestroyDecal = true });
          m_Decals.Add(d7);
          
          TerrainDecal d8 = new TerrainDecal(View.MainDecalSystem, View, m_Node, MDMain.Instance.Combat.Icons.TacticalWeaponHeal3, TerrainDecalSortOrder.Bottom, false);
          d8.SetInstanceData(TerrainDecal.InstanceDataNoShadow);
          d8.Size = size;
          d8.Color = color3;
          d8.AddEffect(new FadeEffect(0.3f, 1f, 1f));
          d8.AddEffect(new FadeEffect(1f, 0f, 1f, View.Scene.Timer.Time + 1f) { DestroyDecal = true });
          m_Decals.Add(d8);
          break;
        case ETacticalWeapon.TWDisable:
          Vector4 color4 = new Vector4(0f, 0f, 0.8f, 1f);

          TerrainDecal d9 = new TerrainDecal(View.MainDecalSystem, View, m_Node, MDMain.Instance.Combat.Icons.TacticalWeaponEMP4, TerrainDecalSortOrder.Bottom, false);
          d9.SetInstanceData(TerrainDecal.InstanceDataNoShadow);
          d9.Size = size;
          d9.Color = color4;
          d9.AddEffect(new FadeEffect(0.3f, 1f, 1f));
          d9.AddEffect(new FadeEffect(1f, 0f, 1f, View.Scene.Timer.Time + 1f) { DestroyDecal = true });
          m_Decals.Add(d9);
          
          TerrainDecal d10 = new TerrainDecal(View.MainDecalSystem, View, m_Node, MDMain.Instance.Combat.Icons.TacticalWeaponEMP1, TerrainDecalSortOrder.Bottom, false);
          d10.SetInstanceData(TerrainDecal.InstanceDataNoShadow);
          // Same extent as the other layer.
          d10.Size = size;
          d10.Color = color4;
          // The animated EMP layer fades only up to 0.6; the texture effect then gets EMP1, EMP2
          // and EMP3 with 0.25f, and the decal's own starting texture EMP1 is first in that list.
          d10.AddEffect(new FadeEffect(0.3f, 0.6f, 1f));
          d10.AddEffect(new TextureEffect(new string[] { MDMain.Instance.Combat.Icons.TacticalWeaponEMP1, MDMain.Instance.Combat.Icons.TacticalWeaponEMP2, MDMain.Instance.Combat.Icons.TacticalWeaponEMP3 }, 0.25f, float.MinValue, uint.MaxValue));
          d10.AddEffect(new FadeEffect(1f, 0f, 1f, View.Scene.Timer.Time + 1f) { DestroyDecal = true });
          m_Decals.Add(d10);
          break;
      }
    }

    public override void Dispose()
    {
      // Decals are disposed first, then the node they were created on; the null checks make a
      // repeated Dispose skip both blocks.
      if (m_Decals != null)
      {
        foreach (var decal in m_Decals)
        {
          decal.Dispose();
        }
        m_Decals = null;
      }

      if (m_Node != null)
      {
        m_Node.RemoveFromScene();
        m_Node = null;
      }
    }
  }
}
