/*
 * Draws the ground marker for a tactical weapon as layered terrain decals on one scene node, with
 * tint, size and animations chosen per weapon type. All decals share that node, so Move drags them
 * together to the world point under a screen position. FadeOut swaps each decal's fade for a fade
 * to zero that destroys the decal, and it registers the effect with the view. OnDecalDisposed then
 * counts those disposals until the last one triggers Dispose, which disposes the remaining decals
 * and removes the node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyraLin.Math;
using SyraLin.Scene;
using Frontend.View.TerrainDecalSystem;
using Frontend.View.TerrainDecalSystem.Effects;
using SyraLin.Draw;

namespace Frontend.View.Combat.Effects
{
	public class TacticalWeaponDropEffect : ViewEffect<CombatView>
	{
		/// <summary>
		/// Every decal created for the weapon; FadeOut and OnDecalDisposed both rely on this list
		/// staying fixed after construction.
		/// </summary>
		List<TerrainDecal> m_Decals = new List<TerrainDecal>();
        /// <summary>
        /// How many decals have reported Disposed since FadeOut; once it equals m_Decals.Count all
        /// of them are gone.
        /// </summary>
        int m_DisposedDecalCount;
        SyraLin.Draw.Node m_Node;

		public TacticalWeaponDropEffect(CombatView _view, GameStaticData.ETacticalWeapon _weapon) : base(_view)
		{
            // Created without a parent link, so Move places it directly in world coordinates.
            m_Node = new SyraLin.Draw.Node(_view.Scene, null, true);

            // The weapon's data comes from the global static data by key; its Range sets the
            // marker size.
            GameStaticData.MDTacticalWeapon tacticalWeapon = GameStaticData.MDMain.Instance.TacticalWeapons.GetByKey(_weapon);

            // Half a grid cell on X and Z, scaled by twice the range: a half extent of 5 and a
            // range of 3 give a rectangle from -30 to 30 on both axes, which is range cells each
            // way from the node.
            Vector4 size = new Vector4(-_view.GridResolutionHalf2D.X, -_view.GridResolutionHalf2D.Z, 
                                        _view.GridResolutionHalf2D.X, _view.GridResolutionHalf2D.Z) * (float)tacticalWeapon.Range * 2;


			// Weapon types without a case add no decals, leaving only the empty node.
			switch (_weapon)
			{
               
				// Three red layers. The first two rotate in opposite directions, each starting
				// half a second after the current timer time, and each gets a ScaleEffect between
				// 1.3 times the size and the size. The third layer fades and scales from 0.8 times
				// the size.
				case GameStaticData.ETacticalWeapon.TWDamageSmall:
                    {
                        Vector4 color = new Vector4(0.8f, 0.0f, 0.0f, 1.0f);
                        TerrainDecal decal = new TerrainDecal(_view.MainDecalSystem, _view, m_Node, GameStaticData.MDMain.Instance.Combat.Icons.TacticalWeaponAirstrike1, TerrainDecalSortOrder.Bottom, false);
                        decal.SetInstanceData(TerrainDecal.InstanceDataNoShadow);
                        decal.Size = size;
                        decal.Color = color;
                        decal.AddEffect(new ScaleEffect(decal.Size * 1.3f, decal.Size, 0.5f, float.MinValue, 1));
                        decal.AddEffect(new RotationEffect(0, (float)Math.PI * 2.0f, 4, _view.Scene.Timer.Time + 0.5f, uint.MaxValue));
                        m_Decals.Add(decal);

                        decal = new TerrainDecal(_view.MainDecalSystem, _view, m_Node, GameStaticData.MDMain.Instance.Combat.Icons.TacticalWeaponAirstrike2, TerrainDecalSortOrder.Bottom, false);
                        decal.SetInstanceData(TerrainDecal.InstanceDataNoShadow);
                        decal.Size = size;
                        decal.Color = color;
                        decal.AddEffect(new ScaleEffect(decal.Size * 1.3f, decal.Size, 0.5f, float.MinValue, 1));
                        decal.AddEffect(new RotationEffect(0, (float)Math.PI * -2.0f, 4, _view.Scene.Timer.Time + 0.5f, uint.MaxValue));
                        m_Decals.Add(decal);

                        decal = new TerrainDecal(_view.MainDecalSystem, _view, m_Node, GameStaticData.MDMain.Instance.Combat.Icons.TacticalWeaponAirstrike3, TerrainDecalSortOrder.Bottom, false);
                        decal.SetInstanceData(TerrainDecal.InstanceDataNoShadow);
                        decal.Size = size;
                        decal.Color = color;
                        decal.AddEffect(new FadeEffect(0.3f, 1.0f, 2.0f, float.MinValue, uint.MaxValue));
                        decal.AddEffect(new ScaleEffect(decal.Size * 0.8f, decal.Size, 2.0f, float.MinValue, uint.MaxValue));
                        m_Decals.Add(decal);
                    }
					break;
                // Two red layers: one rotates in the negative direction, the other scales between
                // 0.6 times the size and the size while fading between 0.3 and 1.
                case GameStaticData.ETacticalWeapon.TWDamageLarge:
                    {
                        Vector4 color = new Vector4(0.8f, 0.0f, 0.0f, 1.0f);
                        TerrainDecal decal = new TerrainDecal(_view.MainDecalSystem, _view, m_Node, GameStaticData.MDMain.Instance.Combat.Icons.TacticalWeaponMissile1, TerrainDecalSortOrder.Bottom, false);
                        decal.SetInstanceData(TerrainDecal.InstanceDataNoShadow);
                        decal.Size = size;
                        decal.Color = color;
                        decal.AddEffect(new RotationEffect(0, (float)Math.PI * -2.0f, 8, 0.5f, uint.MaxValue));
                        m_Decals.Add(decal);

                        decal = new TerrainDecal(_view.MainDecalSystem, _view, m_Node, GameStaticData.MDMain.Instance.Combat.Icons.TacticalWeaponMissile2, TerrainDecalSortOrder.Bottom, false);
                        decal.SetInstanceData(TerrainDecal.InstanceDataNoShadow);
                        decal.Size = size;
                        decal.Color = color;
                        decal.AddEffect(new ScaleEffect(decal.Size * 0.6f, decal.Size, 2, float.MinValue, uint.MaxValue));
                        decal.AddEffect(new FadeEffect(0.3f, 1.0f, 2, float.MinValue, uint.MaxValue));
                        m_Decals.Add(decal);
                    }
                    break;
                // Three green layers: the first two stay at a fixed opacity of 0.6 with no
                // effects, and only the third fades, over duration.
                case GameStaticData.ETacticalWeapon.TWHeal:
                    {
                        float duration = 1f;

                        Vector4 color = new Vector4(0, 1, 0, 1);
                        TerrainDecal decal = new TerrainDecal(_view.MainDecalSystem, _view, m_Node, GameStaticData.MDMain.Instance.Combat.Icons.TacticalWeaponHeal1, TerrainDecalSortOrder.Bottom, false);
                        decal.SetInstanceData(TerrainDecal.InstanceDataNoShadow);
                        decal.Size = size;
                        decal.Color = color;
                        decal.Opacity = 0.6f;
                        m_Decals.Add(decal);

                        decal = new TerrainDecal(_view.MainDecalSystem, _view, m_Node, GameStaticData.MDMain.Instance.Combat.Icons.TacticalWeaponHeal2, TerrainDecalSortOrder.Bottom, false);
                        decal.SetInstanceData(TerrainDecal.InstanceDataNoShadow);
                        decal.Size = size;
                        decal.Color = color;
                        decal.Opacity = 0.6f;
                        m_Decals.Add(decal);

                        decal = new TerrainDecal(_view.MainDecalSystem, _view, m_Node, GameStaticData.MDMain.Instance.Combat.Icons.TacticalWeaponHeal3, TerrainDecalSortOrder.Bottom, false);
                        decal.SetInstanceData(TerrainDecal.InstanceDataNoShadow);
                        decal.Size = size;
                        decal.Color = color;
                        decal.AddEffect(new FadeEffect(0.3f, 1.0f, duration, float.MinValue, uint.MaxValue));
                        m_Decals.Add(decal);
                    }
                    break;
                // Blue layers: a static EMP image fading between 0.3 and 1, under a second layer
                // fading between 0.3 and 0.6.
                case GameStaticData.ETacticalWeapon.TWDisable:
                    {
                        Vector4 color = new Vector4(0, 0, 0.8f, 1);

                        TerrainDecal decal = new TerrainDecal(_view.MainDecalSystem, _view, m_Node, GameStaticData.MDMain.Instance.Combat.Icons.TacticalWeaponEMP4, TerrainDecalSortOrder.Bottom, false);
                        decal.SetInstanceData(TerrainDecal.InstanceDataNoShadow);
                        decal.Size = size;
                        decal.Color = color;
                        decal.AddEffect(new FadeEffect(0.3f, 1.0f, 1f, float.MinValue, uint.MaxValue));
                        m_Decals.Add(decal);

                        // Same extent as the other layer. Its texture cycles through the three
                        // EMP images every 0.25 s.
                        decal = new TerrainDecal(_view.MainDecalSystem, _view, m_Node, GameStaticData.MDMain.Instance.Combat.Icons.TacticalWeaponEMP1, TerrainDecalSortOrder.Bottom, false);
                        decal.SetInstanceData(TerrainDecal.InstanceDataNoShadow);
                        decal.Size = size;
                        decal.Color = color;
                        decal.AddEffect(new FadeEffect(0.3f, 0.6f, 1f, float.MinValue, uint.MaxValue));
                        decal.AddEffect(new TextureEffect(new string[] { GameStaticData.MDMain.Instance.Combat.Icons.TacticalWeaponEMP1, GameStaticData.MDMain.Instance.Combat.Icons.TacticalWeaponEMP2, GameStaticData.MDMain.Instance.Combat.Icons.TacticalWeaponEMP3 }, 0.25f, float.MinValue, uint.MaxValue));
                        m_Decals.Add(decal);
                    }
                    break;

			}

		}

		/// <summary>
		/// Disposes the decals first, then removes the node they hang on; both fields are nulled,
		/// so a later call skips these steps.
		/// </summary>
		public override void Dispose()
		{
			if (m_Decals != null)
			{
				foreach (TerrainDecal decal in m_Decals)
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

            base.Dispose();
		}

		/// <summary>
		/// Starts fading out every decal over _delay. Existing fade effects are cleared first so
		/// only the new one drives opacity. The new fade starts from each decal's current opacity
		/// and has DestroyDecal set, so each decal disposes itself when it ends. AddViewEffect then
		/// registers this object with the view.
		/// </summary>
		public void FadeOut(float _delay)
		{
            foreach(TerrainDecal decal in m_Decals)
            {
                // Subscribed here rather than at creation, so only disposals that happen after
                // FadeOut are counted.
                decal.Disposed += OnDecalDisposed;
                decal.ClearEffectType(ETerrainDecalEffectType.Fade);
                decal.AddEffect(new FadeEffect(decal.Opacity, 0.0f, _delay, float.MinValue, 1) { DestroyDecal = true });
            }

            View.AddViewEffect(this, 0);
		}

        /// <summary>
        /// Unsubscribes first so each decal is counted once; with three decals, the third call
        /// raises the count to 3 and disposes the whole effect.
        /// </summary>
        void OnDecalDisposed(TerrainDecal _decal)
        {
            _decal.Disposed -= OnDecalDisposed;

            ++m_DisposedDecalCount;

            if (m_DisposedDecalCount == m_Decals.Count)
            {
                Dispose();
            }

        }

        public void Move(Vector2 _screenPosition)
        {
            // A ray is cast from the screen position, and GetWorldPositionFromRay turns it into
            // the world point the marker node moves to.
            Ray ray = View.GetScreenToWorldRay(_screenPosition);
            Vector3 virtualPoint = View.GetWorldPositionFromRay(ray);


            m_Node.SetWorldCoordinates(new CoordinateSystem(Matrix.FromTranslation(virtualPoint)));
        }

	}
}
