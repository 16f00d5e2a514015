/*
 * Draws a ruin on the grid. It uses a mesh and ground decal taken from the combat ruin data for
 * its shape, a quarter-turn rotation derived from the grid position, and a picking box.
 * InitVisuals detaches any resource on the ruin's cell, and DisposeVisuals attaches that resource
 * again.
 */
using System;
using SyraLin.Math;
using Frontend.View;

namespace Frontend.View.Base.VisEntities
{
	/// <summary>
	/// VisRuin
	/// </summary>
	public class VisRuin : VisEntity
	{
		#region Members

		private TerrainDecalSystem.TerrainDecal m_GroundDecal = null;

		#endregion

		#region Construction

		/// <summary>
		/// CTor
		/// </summary>
		/// <param name="_view">View-Reference</param>
		/// <param name="_shape">Ruin-Shape</param>
		/// <param name="_positionGrid">GridLocation</param>
		public VisRuin(BaseView _view, GameStaticData.EBuildingShape _shape, IntVector2 _positionGrid)
			: base(EEntityType.Ruin, _view, _positionGrid)
		{
			this.Shape = _shape;

			// Every shape covers one cell except Square_2x2, which covers two by two.
			this.ShapeWidth = 1;
			this.ShapeHeight = 1;
			if (this.Shape == GameStaticData.EBuildingShape.Square_2x2)
			{
				this.ShapeWidth = 2;
				this.ShapeHeight = 2;
			}

			this.UpdatePosition();

			this.InitVisuals();
		}

		#endregion

		//////////////////////////////////////////////////////////////////////////

		public override void DisposeVisuals()
		{
			if (m_GroundDecal != null)
			{
				m_GroundDecal.Dispose();
			}

			// make sure building has attached.
			var visResource = this.View.GetResourceOnGridCoord(this.PositionGrid);
			if (visResource != null)
				visResource.Attach();

			base.DisposeVisuals();
		}

		public override void InitVisuals()
		{
			base.InitVisuals();

			GameStaticData.MDCombatRuin data = GameStaticData.MDMain.Instance.Combat.Ruins.GetByKey(this.Shape);
			if (data != null)
			{
				this.SetMesh(data.Asset.Mesh);
			}

			if (data != null && string.IsNullOrEmpty(data.Decal) == false)
			{
				m_GroundDecal = new TerrainDecalSystem.TerrainDecal(this.View.MainDecalSystem, this.View, this.MeshNode, data.Decal, TerrainDecalSystem.TerrainDecalSortOrder.Ground);
				// The decal rectangle spans from minus to plus the footprint times half the grid
				// resolution; for example, a 2x2 ruin with half-resolution 0.5 on X and Z gets
				// (-1,-1,1,1).
				m_GroundDecal.Size = new Vector4(-this.ShapeWidth, -this.ShapeHeight, this.ShapeWidth, this.ShapeHeight) *
									 new Vector4(this.View.GridResolutionHalf2D.X, this.View.GridResolutionHalf2D.Z, this.View.GridResolutionHalf2D.X, this.View.GridResolutionHalf2D.Z);
				m_GroundDecal.SetInstanceData(TerrainDecalSystem.TerrainDecal.InstanceDataShadow);
			}

			// create rotation field based on grid position
			IntVector2 posGrid = this.View.ConvertToGridPosition(this.PositionWorld);
			// The grid index modulo 4 picks one of four Y rotations in steps of Pi/2; for example,
			// index 7 gives 3, a three-quarter turn.
			var gridNumber = posGrid.ToInt() % 4;

			this.Node.SetLocalCoordinates(new SyraLin.Math.CoordinateSystem(Matrix.FromRotationY(gridNumber * MathTools.Pi / 2)));

			this.CreatePickingBox(new Vector3(this.ShapeWidth, 1, this.ShapeHeight) * this.View.GridResolution);

			// hide resource
			var visResource = this.View.GetResourceOnGridCoord(this.PositionGrid);
			if (visResource != null)
				visResource.Detach();
		}

		#region Properties

		public GameStaticData.EBuildingShape Shape { get; set; }

		#endregion
	}
}
