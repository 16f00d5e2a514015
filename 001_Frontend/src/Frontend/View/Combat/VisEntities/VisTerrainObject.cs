/*
 * Gives a terrain-object unit its visuals from static terrain data chosen by unit type.
 * InitVisuals builds a looping effect and a ground decal on the entity node when their names are
 * set. Attach and Detach pass on to both of them. Disposal or dying releases both, and dying also
 * hands the shadow decal to a fade effect.
 */
using System;

using SyraLin.Math;
using SimulationShared.Combat;
using GameStaticData;
using SyraLin.Scene;
using SyraLin.Draw;

using Frontend.View.TerrainDecalSystem;
using Frontend.View.TerrainDecalSystem.Effects;
using SyraLin.Sound;


namespace Frontend.View.Combat.VisEntities
{

	public class VisTerrainObject : VisUnit
	{

		private VisEffect m_Effect;
		private TerrainDecal m_Decal;


		public VisTerrainObject(CombatView _view, CombatEntity _combatEntity): base(_view,_combatEntity, Vector3.Zero)
		{
			
		}

		public override void DisposeVisuals()
		{
			if(m_Effect!=null)
			{
				m_Effect.Dispose();
				m_Effect=null;
			}
			if(m_Decal!=null)
			{
				m_Decal.Dispose();
				m_Decal=null;
			}
			base.DisposeVisuals();
		}

		public override void InitVisuals()
		{
			base.InitVisuals();

			MDTerrainObject _mdObject=null;
			// Only NeutTerrainMud maps to data; any other type leaves _mdObject null, so the
			// object gets no effect and no decal.
			switch(CombatEntity.MDUnit.Type)
			{

				case EUnitType.NeutTerrainMud: _mdObject=MDMain.Instance.Base.Mud; break; 
			}
			if(_mdObject!=null)
			{
				if(!string.IsNullOrEmpty(_mdObject.Effect))
				{
					// The guard makes a repeated InitVisuals call reuse the existing effect
					// instead of building a second one.
					if(m_Effect==null)
					{
						m_Effect=new VisEffect(View.Scene,View.SoundScene, _mdObject.Effect, Node, 0, false);
						m_Effect.SchedulePhase(CRCs.Effect.PhasePrepare,int.MaxValue, 0, 0);
					}
				}
				if(!string.IsNullOrEmpty(_mdObject.Decal))
				{
					m_Decal=new TerrainDecal(View.MainDecalSystem,View,Node, _mdObject.Decal,TerrainDecalSortOrder.Ground,false);
					m_Decal.SetInstanceData(TerrainDecal.InstanceDataShadow);
				}
			}
		}
		public override void Attach()
		{
			base.Attach();
			if(m_Effect!=null)
			{
				m_Effect.Attach();
			}
			if(m_Decal!=null)
			{
				m_Decal.Attach();
			}
		}
		public override void Detach()
		{
			base.Detach();
			if(m_Effect!=null)
			{
				m_Effect.Detach();
			}
			if(m_Decal!=null)
			{
				m_Decal.Detach();
			}
		}
		protected override void PrepareDie()
		{
			if(m_Effect!=null)
			{
				m_Effect.Dispose();
				m_Effect=null;
			}
			if(m_Decal!=null)
			{
				m_Decal.Dispose();
				m_Decal=null;
			}
			if(m_ShadowDecal!=null)
			{
				// DestroyDecal makes the fade remove the decal itself; the field is cleared so
				// later cleanup does not reach it again.
				m_ShadowDecal.AddEffect(new FadeEffect(1, 0, 0.2f) { DestroyDecal = true });
				m_ShadowDecal=null;
			}
			base.PrepareDie();
		}
	}
}
