/*
 * Extension methods on INPCUnit look up a unit's static data in MDMain through MDUnitId, as an
 * MDUnit or a matching MDBuilding. From that data they derive rendering data by upgrade level and
 * set index: grid center offsets, picking boxes, meshes and shadow decals. A lookup that finds no
 * static data falls back to Vector3.Zero, an empty list or null. GetMesh passes the base's
 * repair-adjusted health ratio in to choose the mesh state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameState;
using GameStaticData;
using SyraLin.Math;


namespace Frontend.DataExtensions
{
	public static class NpcUnitExtensions
	{
		public static Vector3 GetGridCenterOffset(	this INPCUnit _building )
		{
			MDBuilding mdBuilding =  MDMain.Instance.Buildings.FirstOrDefault(  b => b.Unit == ( EUnitType )_building.MDUnitId );
			if( mdBuilding != null )
			{
				// The offset is half the footprint on x and z, so a 2x1 building gives (1, 0,
				// 0.5). Unlisted shapes fall through to zero.
				switch( mdBuilding.Shape )
				{
					case EBuildingShape.Square_1x1:
						return new Vector3( 0.5f, 0.0f, 0.5f );

					case EBuildingShape.Square_1x2:
						return new Vector3( 0.5f, 0.0f, 1.0f );

					case EBuildingShape.Square_2x1:
						return new Vector3( 1.0f, 0.0f, 0.5f );

					case EBuildingShape.Square_2x2:
						return new Vector3( 1.0f, 0.0f, 1.0f );
				}
			}
			return Vector3.Zero;
		}

		public static List<MDPickingBox> GetPickingBoxes( this INPCUnit _building, int _setIndex )
		{
			MDBuilding mdBuilding = MDMain.Instance.Buildings.FirstOrDefault( b => b.Unit == ( EUnitType )_building.MDUnitId );
			if( mdBuilding != null )
				return mdBuilding.GetPickingBoxSet( _building.UpgradeLevel, _setIndex );

			return new List<MDPickingBox>();
		}

		public static MDMeshInfo GetMesh( this INPCUnit _building, INPCBase _base, EAssetType _type, int _setIndex )
		{
			MDUnit mdUnit = MDMain.Instance.Units.GetByKey( ( EUnitType )_building.MDUnitId );
			if( mdUnit != null )
				return mdUnit.GetMesh( _building.UpgradeLevel, _type, MDAssetReference.GetMeshState( _base.GetUnitHealthRatio( _building ) ), _setIndex );

			return null;
		}

		public static String GetMeshShadowDecal(	this INPCUnit _unit, EDirection _direction, int _setIndex )
		{
			MDUnit mdUnit = MDMain.Instance.Units.GetByKey( ( EUnitType )_unit.MDUnitId );
			if( mdUnit != null )
			{
				MDAssetShadowDecals decalSet =  mdUnit.GetShadowDecals( _unit.UpgradeLevel, _setIndex );
				if( decalSet != null )
				{
					// Any direction other than the four handled cases returns null.
					switch( _direction )
					{
						case EDirection.Up:
							return decalSet.Up;
							
						case EDirection.Down:
							return decalSet.Down;
						
						case EDirection.Left:
							return decalSet.Left;
						
						case EDirection.Right:
							return decalSet.Right;
					}
				}
			}
			return null;
		}

		public static MDUnit GetMDUnit( this INPCUnit _unit )
		{
			return MDMain.Instance.Units.GetByKey( ( EUnitType )_unit.MDUnitId );
		}

		public static MDBuilding GetAccordingMDBuilding( this INPCUnit _unit )
		{
			MDUnit mdUnit = MDMain.Instance.Units.GetByKey( ( EUnitType )_unit.MDUnitId );
			if( mdUnit != null )
			{
				// The first building whose Unit equals this unit's id is returned.
				return MDMain.Instance.Buildings.FirstOrDefault( b => b.Unit == mdUnit.Id );
			}

			return null;
		}
    }
}
