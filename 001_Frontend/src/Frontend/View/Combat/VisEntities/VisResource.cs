/*
 * Displays a neutral resource entity at its simulation position, choosing its look
 * deterministically from its grid cell. InitVisuals seeds a random generator from the cell index
 * and, for power resources, picks a progression-field terrain object. It then sets the mesh, an
 * effect and a shadow decal from that terrain object. Attach, Detach and DisposeVisuals call the
 * base class first, then forward to whichever of the effect and decal exist.
 */
using Frontend.View;
using Frontend.View.Combat.VisEntities;
using Frontend.View.TerrainDecalSystem;
using SyraLin.Base;
using SyraLin.Math;
using SyraLin.Scene;
using SimulationShared.Combat;
using SimulationShared.Combat.Math;
using GameStaticData;

namespace Frontend.View.Combat.VisEntities
{
	public class VisResource : VisEntity
	{
		private VisEffect m_Effect;
		private TerrainDecal m_Decal;

		private CombatEntity m_CombatEntity;
		public VisResource(CombatView _view, CombatEntity _combatEntity)  : base(EEntityType.Resource, _view)
		{
			// The footprint size comes from the unit's static data.
			ShapeWidth = (float)_combatEntity.MDUnit.ShapeWidth;
			ShapeHeight = (float)_combatEntity.MDUnit.ShapeHeight;
			
			m_CombatEntity = _combatEntity;
			SetPosition(View.ConvertSimulationPositionToWorldPosition(m_CombatEntity.Position));
			
			InitVisuals();
		}

		public override void Dispose()
		{
			m_CombatEntity = null;
			base.Dispose();
		}

		public override void DisposeVisuals()
		{
			base.DisposeVisuals();
			if (m_Effect != null)
			{
				m_Effect.Dispose();
				m_Effect = null;
			}
			
			if (m_Decal != null)
				m_Decal.Dispose();
		}

		public override void InitVisuals()
		{
			IntVector2 gridPosition = View.ConvertToGridPosition(PositionWorld);
			// Seed is row times terrain width plus column, so a cell always picks the same object.
			// Example: X 3, Y 2 and width 100 give seed 203.
			IntRandom random = new IntRandom((ulong)(gridPosition.Y * View.TerrainSizeX + gridPosition.X));
	
			MDTerrainObject terrainObject = null;
			switch (m_CombatEntity.MDUnit.Type)
			{
				case EUnitType.NeutResourcePower:
					// A random index into the progression-field list chooses this resource's
					// terrain object.
					terrainObject = MDMain.Instance.Base.ProgressionField[random.Next(MDMain.Instance.Base.ProgressionField.Length)];
					break;
			}
			
			MDMeshInfo mdMeshInfo;
			if (terrainObject.Mesh != null && terrainObject.Mesh.TryGetMeshByAssetType(EAssetType.None, EMeshState.Default, out mdMeshInfo))
			{
				SetMesh(mdMeshInfo);
			}
			
			// The null check stops a second effect from being created if InitVisuals runs while
			// one exists.
			if (!string.IsNullOrEmpty(terrainObject.Effect) && m_Effect == null)
			{
				m_Effect = new VisEffect(View.Scene, View.SoundScene, terrainObject.Effect, Node, 0, false);
				// The effect is held in its prepare phase, with int.MaxValue as the phase count.
				m_Effect.SchedulePhase(CRCs.Effect.PhasePrepare, int.MaxValue, 0.0f, 0.0f, null);
			}
			
			if (!string.IsNullOrEmpty(terrainObject.Decal))
			{
				// The decal sits on the entity's node at terrain sort order and uses shadow
				// instance data.
				m_Decal = new TerrainDecal(View.MainDecalSystem, View, Node, terrainObject.Decal, TerrainDecalSortOrder.Terrain, false);
				m_Decal.SetInstanceData(TerrainDecal.InstanceDataShadow);
			}
		}

		public override void Attach()
		{
			base.Attach();
			if (m_Effect != null)
				m_Effect.Attach();
			if (m_Decal != null)
				m_Decal.Attach();
		}

		public override void Detach()
		{
			base.Detach();
			if (m_Effect != null)
				m_Effect.Detach();
			if (m_Decal != null)
				m_Decal.Detach();
		}
	}
}
