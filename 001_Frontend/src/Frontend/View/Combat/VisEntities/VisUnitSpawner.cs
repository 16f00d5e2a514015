/*
 * Shows a spawn hatch at the entity's position as a ground decal only. It has no mesh, and its Die
 * does nothing, so the decal remains until its visuals are disposed.
 */
using Frontend.View.TerrainDecalSystem;
using SyraLin.Math;

namespace Frontend.View.Combat.VisEntities
{
	public class VisUnitSpawner : VisUnit
	{
		private TerrainDecal m_Decal;

		/// <summary>
		/// Unlike the other unit types here, it positions itself and builds its visuals in the
		/// constructor.
		/// </summary>
		public VisUnitSpawner(CombatView _view, SimulationShared.Combat.CombatEntity _combatEntity) : base(_view, _combatEntity, Vector3.Zero, false)
		{
			this.SetPosition(this.View.ConvertSimulationPositionToWorldPosition(this.CombatEntity.Position));
			this.InitVisuals();
		}

		public override void InitVisuals()
		{
			GameStaticData.MDTerrainObject spawnHatch = GameStaticData.MDMain.Instance.Base.SpawnHatch;
			// The decal is created only when the spawn hatch data names one.
			if (!string.IsNullOrEmpty(spawnHatch.Decal))
			{
				this.m_Decal = new TerrainDecal(this.View.MainDecalSystem, this.View, this.Node, spawnHatch.Decal, TerrainDecalSortOrder.Ground, false);
				this.m_Decal.SetInstanceData(TerrainDecal.InstanceDataShadow);
			}
		}

		protected override GameStaticData.MDMeshInfo GetMeshInfo()
		{
			return null;
		}

		public override void DisposeVisuals()
		{
			if (this.m_Decal != null)
			{
				this.m_Decal.Dispose();
				this.m_Decal = null;
			}
			base.DisposeVisuals();
		}

		public override void Die(float _timeOffset = 0f)
		{
		}
	}
}
