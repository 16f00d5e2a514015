/*
 * Shows a ruin on the combat grid: a mesh and optional ground decal taken from the ruin data for
 * its shape. The ruin is turned by a multiple of a quarter turn derived from its grid cell. While
 * the ruin exists, the resource visual at the same position is detached; disposing the ruin
 * attaches it again.
 */
using SyraLin.Math;
using Frontend.Data;
using Frontend.View.TerrainDecalSystem;

namespace Frontend.View.Combat.VisEntities
{
	public class VisRuin : VisEntity
	{
		TerrainDecal m_GroundDecal;
		
		public VisRuin( CombatView _view, GameStaticData.EBuildingShape _shape, Vector3 _positionWorld)
			: base( EEntityType.Ruin, _view )
		{
			Shape = _shape;			

			// Every shape other than Square_2x2 is treated as a single cell.
			ShapeWidth = 1f;
			ShapeHeight = 1f;

			if( Shape == GameStaticData.EBuildingShape.Square_2x2 ) {
				ShapeWidth = 2f;
				ShapeHeight = 2f;
			}

			// PositionWorld must be set before InitVisuals, which uses it for the rotation seed
			// and the resource lookup.
			PositionWorld = _positionWorld;

			InitVisuals();
		}
		
		public override void DisposeVisuals()
		{
			if( m_GroundDecal != null ) {
				m_GroundDecal.Dispose();
			}

			if(View != null)
			{
				VisResource visResource = View.GetResourceByPosition(PositionWorld);
				
				if(visResource != null)
				{
					visResource.Attach();
				}
			}
				
			base.DisposeVisuals();
		}

		public override void InitVisuals()
		{
			base.InitVisuals();

			GameStaticData.MDCombatRuin mDRuin = GameStaticData.MDMain.Instance.Combat.Ruins.GetByKey(Shape);

			if(mDRuin != null)
			{
				SetMesh( mDRuin.Asset.Mesh );
			}

			if( mDRuin != null && !string.IsNullOrEmpty( mDRuin.Decal ) ) {
				m_GroundDecal = new TerrainDecal( View.MainDecalSystem, View, MeshNode, mDRuin.Decal, TerrainDecalSortOrder.Ground, false );
				// The decal covers the footprint: shape size times half a grid step on each side
				// of the mesh node.
				m_GroundDecal.Size = new Vector4( -ShapeWidth, -ShapeHeight, ShapeWidth, ShapeHeight ) * new Vector4( View.GridResolutionHalf2D.X, View.GridResolutionHalf2D.Z, View.GridResolutionHalf2D.X, View.GridResolutionHalf2D.Z );
				m_GroundDecal.SetInstanceData( TerrainDecal.InstanceDataShadow );
			}
			
			// get rundom rotation by using the ruin grid node as seed..
			IntVector2 gridNode = View.ConvertToGridPosition(PositionWorld);
			// The same cell always yields the same rotation, so a rebuilt ruin keeps its
			// orientation.
			int iRnd = gridNode.ToInt() % 4;
			
			Node.SetLocalCoordinates(new CoordinateSystem(Matrix.FromRotationY(iRnd * MathTools.PIOverTwo)));

			//mark the underlying resource as not existing anymore..
			VisResource visResource = View.GetResourceByPosition(PositionWorld);
			if(visResource != null)
			{
				visResource.Detach();
			}
			
		}
	}
}
