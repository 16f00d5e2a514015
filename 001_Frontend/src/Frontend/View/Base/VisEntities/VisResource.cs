/*
 * Draws a one-cell resource field whose kind comes from its entity type. The constructor maps the
 * type to a resource kind before calling InitVisuals. InitVisuals picks one variant from that
 * kind's terrain object list, using a random generator seeded by the cell index, so a given cell
 * always shows the same variant. It then sets the mesh, shadow, picking box, looping effect and
 * decal. DisposeVisuals frees the effect and decal, Attach and Detach pass through to them, and
 * CheckBuilding hides every field except speedup fields while a building covers the cell.
 */
using System;
using GameStaticData;
using SyraLin.Draw;
using SyraLin.Math;

namespace Frontend.View.Base.VisEntities
{
	/// <summary>
	/// VisResource
	/// </summary>
	public class VisResource : VisEntity
	{
		#region Construction

		public VisResource(BaseView _view, SyraLin.Math.IntVector2 _positionGrid, EEntityType _type)
			: base(_type, _view, _positionGrid)
		{
			this.ShapeWidth = 1;
			this.ShapeHeight = 1;

			this.UpdatePosition();

			// Entity types other than these three leave m_eResourceType at its default value.
			switch (_type)
			{
				case EEntityType.RessourceSpeedup:
					m_eResourceType = GameStaticData.EResourceType.SpeedupResource;
					break;

				case EEntityType.RessourceGrind:
					m_eResourceType = GameStaticData.EResourceType.GrindResource;
					break;

				case EEntityType.RessourceProgress:
					m_eResourceType = GameStaticData.EResourceType.ProgressResource;
					break;
			}

			this.InitVisuals();
		}

		#endregion

		#region Public methods

		public override void InitVisuals()
		{
			base.InitVisuals();

			// The seed is the row-major cell index; for example, with TerrainSizeX 40, cell (3,2)
			// seeds 2*40+3 = 83.
			SimulationShared.Combat.Math.IntRandom random = new SimulationShared.Combat.Math.IntRandom((ulong)(this.PositionGrid.Y * this.View.TerrainSizeX + this.PositionGrid.X));
			MDTerrainObject data = null;
			switch (m_eResourceType)
			{
				case GameStaticData.EResourceType.SpeedupResource:
					data = GameStaticData.MDMain.Instance.Base.SpeedupField[random.Next(GameStaticData.MDMain.Instance.Base.SpeedupField.Length)];
					break;

				case GameStaticData.EResourceType.GrindResource:
					data = GameStaticData.MDMain.Instance.Base.GrindingField[random.Next(GameStaticData.MDMain.Instance.Base.GrindingField.Length)];
					break;

				case GameStaticData.EResourceType.ProgressResource:
					data = GameStaticData.MDMain.Instance.Base.ProgressionField[random.Next(GameStaticData.MDMain.Instance.Base.ProgressionField.Length)];
					break;
			}

			if (data.Mesh != null)
			{
				GameStaticData.MDMeshInfo meshInfo;
				if (data.Mesh.TryGetMeshByAssetType(EAssetType.None, EMeshState.Default, out meshInfo))
					this.SetMesh(meshInfo);

				// Create Shadow
				if (string.IsNullOrEmpty(data.Mesh.ShadowDecals.Up) == false)
				{
					this.SetShadow(data.Mesh.ShadowDecals.Up, data.Mesh.Scale.X, data.Mesh.Scale.Z);
				}

				// Picking boxes from the mesh data are used when there are any. Otherwise, as in
				// the case with no mesh, one box covers the shape's cells at height 1, scaled by
				// grid resolution.
				if (data.Mesh.PickingBoxSet.Count > 0)
				{
					this.CreatePickingBox(data.Mesh.PickingBoxSet);
				}
				else
				{
					this.CreatePickingBox(new Vector3(this.ShapeWidth, 1, this.ShapeHeight) * this.View.GridResolution);
				}
			}
			else
			{
				this.CreatePickingBox(new Vector3(this.ShapeWidth, 1, this.ShapeHeight) * this.View.GridResolution);
			}

			if (string.IsNullOrEmpty(data.Effect) == false
			&& m_ResourceEffect == null)
			{
				m_ResourceEffect = new VisEffect(this.View.Scene, this.View.SoundScene, data.Effect, this.Node, 0);

				// Int32.MaxValue repeats keep the prepare phase looping.
				m_ResourceEffect.SchedulePhase(CRCs.Effect.PhasePrepare, Int32.MaxValue, 0.0f );
			}

			// Create Shadow
			if (string.IsNullOrEmpty(data.Decal) == false)
			{
				m_Decal = new TerrainDecalSystem.TerrainDecal(this.View.MainDecalSystem, this.View, this.Node, data.Decal, TerrainDecalSystem.TerrainDecalSortOrder.Terrain);
				m_Decal.SetInstanceData(TerrainDecalSystem.TerrainDecal.InstanceDataShadow);
			}
		}

		/////////////////////////////////////////////////////////////////////////////////

		public override void DisposeVisuals()
		{
			base.DisposeVisuals();

			if (m_ResourceEffect != null)
			{
				m_ResourceEffect.Dispose();
				m_ResourceEffect = null;
			}

			if (m_Decal != null)
			{
				m_Decal.Dispose();
				m_Decal = null;
			}
		}

		public override void Attach()
		{
			base.Attach();

			if (m_ResourceEffect != null)
			{
				m_ResourceEffect.Attach();
			}

			if (m_Decal != null)
			{
				m_Decal.Attach();
			}
		}

		/////////////////////////////////////////////////////////////////////////////////

		public override void Detach()
		{
			base.Detach();

			if (m_ResourceEffect != null)
			{
				m_ResourceEffect.Detach();
			}

			if (m_Decal != null)
			{
				m_Decal.Detach();
			}
		}

		/////////////////////////////////////////////////////////////////////////////////

		public void CheckBuilding()
		{
			// Speedup fields are never hidden or re-shown by this check.
			if( m_eResourceType == GameStaticData.EResourceType.SpeedupResource )
				return;
			
			// Detaches the field while a building covers its cell and attaches it again once the
			// cell is free.
			VisBuilding visBuilding = this.View.VisBuildingGetAtCoord(this.PositionGrid);
			if(visBuilding != null )
				this.Detach();
			else
				this.Attach();
		}

		public GameStaticData.EResourceType ResourceType
		{
			get{ return m_eResourceType; }
		}

		#endregion

		#region Variables

		/// <summary>
		/// Set in the constructor before InitVisuals reads it to choose the variant list.
		/// </summary>
		private GameStaticData.EResourceType m_eResourceType;
		private TerrainDecalSystem.TerrainDecal m_Decal = null;
		private VisEffect m_ResourceEffect = null;

		#endregion
	}
}
