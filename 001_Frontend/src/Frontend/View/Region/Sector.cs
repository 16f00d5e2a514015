/*
 * Manages one square block of region cells: its ground mesh and material, its owner colours and
 * borders, and the Cell objects placed on it. The constructor registers the block with the owner,
 * region and region-action data maps and asks the view for geometry. CreateGround fills the view's
 * mapped buffers and publishes the job, and UpdateRealGround later turns that job into a scene
 * node. After that, each OnNextFrame scrolls clouds and water, runs the territory blend, and keeps
 * m_Cells in step with the region map, raising the cell events. Owner colours and borders are kept
 * as a current half and an old half, which are uploaded together through the view's owner slot.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Frontend.Data;
using SyraLin.Display;
using SyraLin.Draw;
using SyraLin.Draw.Components;
using SyraLin.Draw.Mesh;
using SyraLin.Math;
using Frontend.DataExtensions;

namespace Frontend.View.Region
{
	/// <summary>
	/// One instance per sector coordinate (m_X, m_Y). Per-cell arrays are row-major, so index i
	/// stands for local cell (i % Size, i / Size).
	/// </summary>
	public class Sector
	{
		/// <summary>
		/// Cells per sector edge (see RegionView.RegionSectorSize).
		/// </summary>
		public static int Size
		{
			get { return RegionView.RegionSectorSize; }
		}

		/// <summary>
		/// The bool argument is initAssets. It is true on the first cell sync after construction
		/// and after an extended-asset toggle, when m_RegionDataVersion was int.MinValue.
		/// </summary>
		public event Changed<Cell,bool> CellAdded;
		public event Changed<Cell> CellOwnerChanged;
		public event Changed<Cell> CellRemoved;
		public event Changed<Cell> CellChanged;

		/// <summary>
		/// None waits for owner data. Init fades out over a fixed time and then enters Sync. Sync
		/// waits for the blink wave to start falling. WaitNew and WaitOld then alternate at the
		/// wave's turning points to refresh the old and the current owner data.
		/// </summary>
		enum BlendPhase
		{
			None,
			Init,
			Sync,
			WaitOld,
			WaitNew
		}

		/// <summary>
		/// Frame of the last OnNextFrame. Dispose sets it to int.MinValue, and IsDisposed tests for
		/// that value.
		/// </summary>
		private int m_LastFrame = -1;

		private RegionView m_View;
		private int m_X;
		private int m_Y;

		/// <summary>
		/// A value of float.MinValue means not yet set. m_fDataValidTime records the first frame
		/// time at which the region and owner data were both ready.
		/// </summary>
		private float m_fVisibleArea = float.MinValue;
		private float m_fDataValidTime = float.MinValue;
		/// <summary>
		/// A value of int.MinValue forces a cell resync with initAssets true. UpdateCurrentOwner
		/// sets it to 0 when fog-of-war changes, which forces a resync without the init flag.
		/// </summary>
		private int m_RegionDataVersion = int.MinValue;
		/// <summary>
		/// A value of int.MinValue means no owner slot is held. UpdateTerritoryChange only runs
		/// while a slot is held.
		/// </summary>
		private int m_OwnerMapSlot = int.MinValue;
		private Vector4 m_OwnerTexturePositions;
		private float m_LastOwnerTexturePosition = float.MinValue;

		private RegionView.GroundGeometryJob m_GroundJob;
		private Node m_GroundNode;
		private bool m_HasExtendedAssets = false; 
		/// <summary>
		/// Per cell, the number of upcoming UpdateOldOwner calls during which the old copy stays
		/// frozen.
		/// </summary>
		private int[] m_OwnerChangeCounter = new int[RegionView.RegionSectorSize*RegionView.RegionSectorSize];
		/// <summary>
		/// Holds the current colours in [0, count) and the old colours in [count, 2*count).
		/// m_Borders uses the same layout.
		/// </summary>
		private uint[] m_OwnerColors = new uint[2*RegionView.RegionSectorSize*RegionView.RegionSectorSize];
		private byte[] m_Borders = new byte[2*RegionView.RegionSectorSize*RegionView.RegionSectorSize];
		/// <summary>
		/// Four floats per cell: the current low and high border nibbles with their flags, then the
		/// old low and high nibbles.
		/// </summary>
		private float[] m_BorderTypes = new float[2*RegionView.RegionSectorSize*RegionView.RegionSectorSize*2];
		private RegionNewGround m_GroundMaterial;
		private BlendPhase m_BlendPhase = BlendPhase.None;
		private float[] m_Height;
		private Vector3[] m_Orientation;
		private float m_WaterFactor;
		private float[] m_LandCoverFactor;
		private bool[] m_HasOwnerTint = new bool[RegionView.RegionSectorSize*RegionView.RegionSectorSize];
		private bool[] m_HasFOW = new bool[RegionView.RegionSectorSize*RegionView.RegionSectorSize];
		private Cell[] m_Cells = new Cell[RegionView.RegionSectorSize*RegionView.RegionSectorSize];

		public Cell[] Cells
		{
			get { return m_Cells; }
		}

		/// <summary>
		/// Filled from the ground job result. A non-zero entry turns an otherwise empty cell into a
		/// placeholder element.
		/// </summary>
		GameStaticData.ERegionPlaceholderType[] m_PlaceHolders;

		BoundingBox[] m_CellBoundingBoxes;

		public Sector (RegionView _view, int _x, int _y)
		{
			m_View = _view;

			m_X = _x;
			m_Y = _y;

			// The owner map is indexed in units of 32 cells and the region maps in units of 16.
			// For a first cell at 48, the owner index is 48/32 = 1 and the region index is 48/16 =
			// 3. Dispose removes the same indices.
			int x = (m_X * RegionView.RegionSectorSize) / 32;
			int y = (m_Y * RegionView.RegionSectorSize) / 32;
			DataManager.OwnerMap.AddSector( x, y, 0 );

			x = (m_X * RegionView.RegionSectorSize) / 16;
			y = (m_Y * RegionView.RegionSectorSize) / 16;
			DataManager.RegionMap.AddSector( x, y );

			x = (m_X * RegionView.RegionSectorSize) / 16;
			y = (m_Y * RegionView.RegionSectorSize) / 16;
			DataManager.RegionActionMap.AddSector( x, y );

			for( int i=0; i<m_OwnerColors.Length; ++i )
			{
				// Every current and old entry starts at this colour until UpdateCurrentOwner reads
				// real owners.
				m_OwnerColors[ i ] = 0xe07f7f7f;
			}
	
			// The geometry comes back through CreateGround. It only becomes drawable after
			// UpdateRealGround.
			m_View.RequestSectorGeometry(this);

			m_GroundMaterial = (RegionNewGround)MaterialFactory.CreateMaterial( 
													m_View.Scene.Device, 
													"RegionNewGround" );
			SetGroundTextureScaleAndOffset();
			// Set step height
			m_GroundMaterial.StepHeight = m_View.Generator.HeightStep;
			m_GroundMaterial.MinOwnerTint = m_View.m_TerrainTintFactor;

			var reg = GameStaticData.MDMain.Instance.Region;
			m_GroundMaterial.FOWParameter = new Vector2( reg.FOWScale, reg.FOWOffset );
			var water = reg.Water;
			m_GroundMaterial.WaterParameter1 = new Vector4( 
				water.CoastRangeScale,
				water.Coast,
				water.CoastScale,
				water.CoastMax );

			m_GroundMaterial.WaterParameter2 = new Vector4(
				water.Min,
				water.Scale,
				0,
				0);

			// Each box runs from height zero up to the terrain level, plus the view's
			// GridResolution2D offset. GetCellsFromRay tests against these boxes.
			m_CellBoundingBoxes = new BoundingBox[m_Cells.Length];
			for (Int32 i = 0; i < m_Cells.Length; ++i)
			{
				var cellPos = new IntVector2(m_X * RegionView.RegionSectorSize + i % RegionView.RegionSectorSize, m_Y * RegionView.RegionSectorSize + i / RegionView.RegionSectorSize);
				var worldPosition = new Vector3(cellPos.X, 0.0f, cellPos.Y) * m_View.GridResolution;
				worldPosition.Y = m_View.GetTerrainLevel(cellPos.X, cellPos.Y);
				m_CellBoundingBoxes[i] = new BoundingBox(worldPosition - new Vector3(0.0f, worldPosition.Y, 0.0f),
													 	 worldPosition + m_View.GridResolution2D);
			}

			// set material params
			UpdateCurrentOwner(0);
			UpdateBorderTypes();
			m_GroundMaterial.BorderType = m_BorderTypes;
		}

		/// <summary>
		/// Each offset snaps the sector's world origin down to a multiple of the repeat length, so
		/// adjacent sectors sample the texture seamlessly. For example, x = 70 with res.X = 32
		/// gives floor(2.19) * 32 = 64, so the offset is -64. The z and w components turn world
		/// units into UV.
		/// </summary>
		public void SetGroundTextureScaleAndOffset()
		{
			float x = (m_X * RegionView.RegionSectorSize) * m_View.GridResolution.X;
			float y = (m_Y * RegionView.RegionSectorSize) * m_View.GridResolution.Z;
			Vector2 res = m_View.GroundTextureRepeat * m_View.GridResolution.XZ;
			m_GroundMaterial.GroundTextureScaleAndOffset =
				new Vector4(-(float)Math.Floor(x/res.X) * res.X,
							-(float)Math.Floor(y/res.Y) * res.Y,
							1.0f / res.X,
							1.0f / res.Y);

			// The cloud values set here are replaced every frame by UpdateCloudPosition, which
			// uses a repeat of 20 cells.
			res = new Vector2( 5, 5 ) * m_View.GridResolution.XZ;
			m_GroundMaterial.CloudTextureScaleAndOffset =
				new Vector4(-(float)Math.Floor(x/res.X) * res.X,
							-(float)Math.Floor(y/res.Y) * res.Y,
							1.0f / res.X,
							1.0f / res.Y);
		}

		/// <summary>
		/// Writes vertices and indices straight into the buffers mapped for the job. The job is
		/// then published with Interlocked.Exchange, and UpdateRealGround picks it up later.
		/// </summary>
		internal unsafe void CreateGround(RegionView.GroundGeometryJob job)
		{
			job.m_Result = m_View.Generator.FillSectorGeometry( 
											m_X,
											m_Y,
											(byte*)job.m_MappedVertexBuffer.Memory, 
											(ushort*)job.m_MappedIndexBuffer.Memory );

			Interlocked.Exchange( ref m_GroundJob, job );
		}

		/// <summary>
		/// Returns false while the job is still pending and true once the node exists. Allocating
		/// the owner slot here is what enables UpdateTerritoryChange in OnNextFrame.
		/// </summary>
		internal bool UpdateRealGround()
		{
			if( m_GroundNode != null )
				return true;

			if( m_GroundJob == null )
				return false;

			m_OwnerMapSlot = m_View.AllocSectorOwnerSlot(out m_OwnerTexturePositions);

			// position of the texture
			m_GroundMaterial.OwnerSampleOffset = 0.25f;			// no wandering
			m_GroundMaterial.OwnerSamplePositions = m_OwnerTexturePositions;

			// The buffers must be unmapped before the mesh uses them. Nulling the mapped
			// references keeps ReleaseGround from unmapping them a second time.
			m_View.Scene.Device.DirectContext.UnmapBuffer( m_GroundJob.m_MappedIndexBuffer );
			m_GroundJob.m_MappedIndexBuffer = null;
			m_View.Scene.Device.DirectContext.UnmapBuffer( m_GroundJob.m_MappedVertexBuffer );
			m_GroundJob.m_MappedVertexBuffer = null;

			Mesh mesh = new Mesh(
							m_GroundJob.m_VertexBuffer,
							m_GroundJob.m_IndexBuffer,
							m_GroundMaterial,
							m_GroundJob.m_Result.IndexCount,
							m_GroundJob.m_Result.BoudingBox,
							PrimitiveTopology.TriangleList );

			m_GroundNode = new DrawableNode(
				m_View.Scene,
				mesh,
				null,
				true );
			// Mesh vertices are local to the sector, so the node is moved to the sector's world
			// origin.
			var m = new CoordinateSystem(Matrix.FromTranslation(m_X * RegionView.RegionSectorSize * m_View.GridResolution.X, 0, m_Y * RegionView.RegionSectorSize * m_View.GridResolution.Z));
			m_GroundNode.SetLocalCoordinates( m );
			m_GroundNode.SortOrder = 100;

			// These arrays stay null until this point, so HasHeights, GetHeight and GetOrientation
			// depend on this step having run.
			m_Height = m_GroundJob.m_Result.m_Height;
			m_Orientation = m_GroundJob.m_Result.m_Orientation;
			m_WaterFactor = m_GroundJob.m_Result.m_WaterFactor;
			m_LandCoverFactor = m_GroundJob.m_Result.m_LandCoverFactor;
			m_PlaceHolders = m_GroundJob.m_Result.m_PlaceHolders;

			return true;
		}

		public bool IsReady
		{
			// Readiness needs the ground node and all three data maps to be loaded at the sector's
			// first cell.
			get { return m_GroundNode != null && 
						 DataManager.RegionMap.IsReady( m_X * RegionView.RegionSectorSize, m_Y * RegionView.RegionSectorSize ) && 
						 DataManager.OwnerMap.IsReady( m_X * RegionView.RegionSectorSize, m_Y * RegionView.RegionSectorSize, 0 ) &&
						 DataManager.RegionActionMap.IsReady( m_X * RegionView.RegionSectorSize, m_Y * RegionView.RegionSectorSize );
					}
		}

		public bool HasHeights { get { return m_Height != null; } }

		public float WaterFactor { get { return m_WaterFactor; } }
		public float[] LandCoverFactor { get { return m_LandCoverFactor; } }

		public bool HasUpdatedThisFrame
		{
			get { return m_LastFrame == m_View.Scene.CurrentFrame; }
		}

		/// <summary>
		/// Projects the four ground corners at height zero and takes their screen bounding box. The
		/// result is a priority score. A sector with any on-screen overlap scores at least 100000,
		/// plus 10000 times its visible fraction, plus up to 1 more for being near the centre when
		/// fully visible. A sector with no overlap scores 100 to 300.
		/// </summary>
		internal void UpdateVisibleArea()
		{
			float sizeX = RegionView.RegionSectorSize * m_View.GridResolution.X;
			float sizeY = RegionView.RegionSectorSize * m_View.GridResolution.Z;

			float x = m_X * sizeX;
			float y = m_Y * sizeY;

			Vector2 p0 = m_View.ConvertWorldToScreen( new Vector3( x, 0, y ), false );
			Vector2 p1 = m_View.ConvertWorldToScreen( new Vector3( x + sizeX, 0, y ), false );
			Vector2 p2 = m_View.ConvertWorldToScreen( new Vector3( x, 0, y + sizeY ), false );
			Vector2 p3 = m_View.ConvertWorldToScreen( new Vector3( x + sizeX, 0, y + sizeY ), false );

			Vector2 min = Vector2.Min( Vector2.Min( p0, p1 ), Vector2.Min( p2, p3) );
			Vector2 max = Vector2.Max( Vector2.Max( p0, p1 ), Vector2.Max( p2, p3) );

			float hei = Application.Instance.ViewportHeight;
			float wid = Application.Instance.ViewportWidth;

			// Shifting by half the viewport moves the projected coordinates into the range
			// 0..width and 0..height.
			min.X += wid / 2;
			max.X += wid / 2;
			min.Y += hei / 2;
			max.Y += hei / 2;

			float visibleX = 0;
			// Because && binds before ||, this is true when the box lies fully inside the width or
			// covers all of it. In the partial case, min.X = -50 and max.X = 150 gives 150/200 =
			// 0.75.
			if( min.X >= 0 && max.X <= wid || min.X <= 0 && max.X >= wid )
				visibleX = 1.0f;
			else if( min.X < 0 && max.X > 0 )
				visibleX = max.X / (max.X - min.X);
			else if( min.X < wid && max.X > wid )
				visibleX = (wid - min.X)/(max.X - min.X);

			float visibleY = 0;
			if( min.Y >= 0 && max.Y <= hei || min.Y <= 0 && max.Y >= hei )
				visibleY = 1.0f;
			else if( min.Y < 0 && max.Y > 0 )
				visibleY = max.Y / (max.Y - min.Y);
			else if( min.Y < hei && max.Y > hei )
				visibleY = (hei - min.Y)/(max.Y - min.Y);

			float val = 0f;
			float visibleRateXY = visibleX * visibleY;
			if( visibleRateXY > 0 )
			{
				val += 100000f +  10000f * (visibleX * visibleY);
				if( visibleRateXY >= 1 )
				{
					float centerX = min.X + ((max.X - min.X) / 2);
					float centerY = min.Y + ((max.Y - min.Y) / 2);

					float distanceCenterX = Math.Abs(wid / 2 - centerX) / wid;
					float distanceCenterY = Math.Abs(hei / 2 - centerY) / hei;
					float distanceToCenter = distanceCenterX * distanceCenterX + distanceCenterY * distanceCenterY;

					val += (1f-distanceToCenter);
				}
			}
			else
				val += 100 + 100 * visibleX + 100 * visibleY;

			m_fVisibleArea = val;
		}

		/// <summary>
		/// Binds the shared view textures to the ground material. The texture passed in goes to
		/// slot 1.
		/// </summary>
		internal void UpdateOwnerMap( ITexture texture )
		{
			m_GroundMaterial.SetTexture( 0, m_View.GroundAtlas );
			m_GroundMaterial.SetTexture( 1, texture );
			m_GroundMaterial.SetTexture( 2, m_View.GroundBorders );
			m_GroundMaterial.SetTexture( 3, m_View.GroundBordersHistory );
			m_GroundMaterial.SetTexture( 4, m_View.m_Clouds );
			m_GroundMaterial.SetFOWMaskMap( m_View.FOWMask );
			m_GroundMaterial.SetRoadsMap( m_View.Roads );
			m_GroundMaterial.SetWaterMap( m_View.WaterMap );
			m_GroundMaterial.SetWaterColorMap( m_View.WaterColor );
		}

		/// <summary>
		/// The x and y arguments scroll the cloud layer. Subtracting x % res makes the scroll wrap
		/// every res world units instead of growing without bound.
		/// </summary>
		internal void UpdateCloudPosition( float x, float y )
		{
			Vector2 res = 4 * m_View.GroundTextureRepeat * m_View.GridResolution.XZ;
			
			float posX =  m_X * RegionView.RegionSectorSize * m_View.GridResolution.X;
			float posY = m_Y * RegionView.RegionSectorSize * m_View.GridResolution.Z;
			
			res = new Vector2( 20, 20 ) * m_View.GridResolution.XZ;
			m_GroundMaterial.CloudTextureScaleAndOffset =
				new Vector4(-(float)Math.Floor(posX/res.X) * res.X - x%res.X,
							-(float)Math.Floor(posY/res.Y) * res.Y - y%res.Y,
							1.0f / res.X,
							1.0f / res.Y);
		}

		/// <summary>
		/// Offsets each water layer by the view's current scroll position, with the same origin
		/// snapping as the ground texture. Each layer's repeat comes from static region data.
		/// </summary>
		internal void UpdateWaterPosition()
		{
			float posX =  m_X * RegionView.RegionSectorSize * m_View.GridResolution.X;
			float posY = m_Y * RegionView.RegionSectorSize * m_View.GridResolution.Z;

			var water = GameStaticData.MDMain.Instance.Region.Water;

			Vector2 res;

			res = m_View.GridResolution.XZ * water.Layer1Repeat;
			var uv = m_View.WaterLayer1Pos;
			m_GroundMaterial.WaterTextureScaleAndOffset1 =
				new Vector4(-(float)Math.Floor(posX/res.X) * res.X - uv.X%res.X,
							-(float)Math.Floor(posY/res.Y) * res.Y - uv.Y%res.Y,
							1.0f / res.X,
							1.0f / res.Y);

			res = m_View.GridResolution.XZ * water.Layer2Repeat;
			uv = m_View.WaterLayer2Pos;
			m_GroundMaterial.WaterTextureScaleAndOffset2 =
				new Vector4(-(float)Math.Floor(posX/res.X) * res.X - uv.X%res.X,
							-(float)Math.Floor(posY/res.Y) * res.Y - uv.Y%res.Y,
							1.0f / res.X,
							1.0f / res.Y);
		}

		public float VisibleArea
		{
			get { return m_fVisibleArea; }
			set { m_fVisibleArea = value; }
		}

		/// <summary>
		/// Marks the sector disposed and undoes the constructor's data-map registration. Each cell
		/// raises CellRemoved before it is disposed. The bounding boxes are emptied, so
		/// GetCellsFromRay returns an empty list.
		/// </summary>
		public void Dispose()
		{
			m_LastFrame = int.MinValue;

			int x = (m_X * RegionView.RegionSectorSize) / 32;
			int y = (m_Y * RegionView.RegionSectorSize) / 32;
			DataManager.OwnerMap.RemoveSector( x, y, 0 );

			x = (m_X * RegionView.RegionSectorSize) / 16;
			y = (m_Y * RegionView.RegionSectorSize) / 16;
			DataManager.RegionMap.RemoveSector( x, y );

			x = (m_X * RegionView.RegionSectorSize) / 16;
			y = (m_Y * RegionView.RegionSectorSize) / 16;
			DataManager.RegionActionMap.RemoveSector( x, y );

			for( int i = 0; i < m_Cells.Length; ++i )
			{
				if( m_Cells[i] != null )
				{
					if( CellRemoved != null )
						CellRemoved( m_Cells[ i ] );
					m_Cells[i].Dispose();
					m_Cells[i] = null;
				}
			}

			
			m_CellBoundingBoxes = new BoundingBox[]{};

			ReleaseGround();
		}

		/// <summary>
		/// Each step is guarded and resets its field, so repeated calls are harmless. Buffers are
		/// unmapped only when the job finished but UpdateRealGround never ran.
		/// </summary>
		public void ReleaseGround()
		{
			if( m_OwnerMapSlot != int.MinValue )
			{
				m_View.FreeSectorOwnerSlot( m_OwnerMapSlot );
				m_OwnerMapSlot = int.MinValue;
			}

			if( m_GroundNode != null )
			{
				m_GroundNode.RemoveFromScene();
				m_GroundNode = null;
			}

			if( m_GroundJob != null )
			{
				if( m_GroundJob.m_MappedIndexBuffer != null )
				{
					m_View.Scene.Device.DirectContext.UnmapBuffer( m_GroundJob.m_MappedIndexBuffer );
					m_GroundJob.m_MappedIndexBuffer = null;
				}

				if( m_GroundJob.m_MappedVertexBuffer != null )
				{
					m_View.Scene.Device.DirectContext.UnmapBuffer( m_GroundJob.m_MappedVertexBuffer );
					m_GroundJob.m_MappedVertexBuffer = null;
				}

				if( m_GroundJob.m_IndexBuffer != null )
				{
					m_View.ReleaseIndexBuffer( m_GroundJob.m_IndexBuffer );
				}

				if( m_GroundJob.m_VertexBuffer != null )
				{
					m_View.ReleaseVertexBuffer( m_GroundJob.m_VertexBuffer );
				}

				m_GroundJob = null;
			}
		}

		public bool IsDisposed { get { return m_LastFrame == int.MinValue; } }


		/// <summary>
		/// Cloud and water scrolling run even before the ground exists. Everything else waits until
		/// the node is built and both the region data and the owner data are ready.
		/// </summary>
		internal void OnNextFrame(float _deltaTime)
		{
			m_LastFrame = m_View.Scene.CurrentFrame;

			float speed = 5;
			UpdateCloudPosition(
				1.44f * m_View.Scene.Timer.Time * speed,
				m_View.Scene.Timer.Time * speed);
			UpdateWaterPosition();

			if( m_GroundNode == null )
				return;

			RegionMapSector regionSector = DataManager.RegionMap.GetSector( m_X * RegionView.RegionSectorSize / 16, m_Y * RegionView.RegionSectorSize / 16 );

			if( regionSector == null )
				return;
			if( !regionSector.IsReady )
				return;
			if( !DataManager.OwnerMap.IsReady( m_X * RegionView.RegionSectorSize, m_Y * RegionView.RegionSectorSize, 0 ) )
				return;

			if( m_fDataValidTime == float.MinValue )
				m_fDataValidTime = m_View.Scene.Timer.Time;

			if( m_OwnerMapSlot != int.MinValue )
			{
				UpdateTerritoryChange();
			}

			// Toggling extended assets resets the version to int.MinValue, which forces a full
			// resync with initAssets true.
			if( m_HasExtendedAssets != DataManager.OwnPlayer.HasExtendedAssets() )
			{
				m_HasExtendedAssets = DataManager.OwnPlayer.HasExtendedAssets();
				m_RegionDataVersion = int.MinValue;
			}

			// A full cell walk happens only when the region data version differs. Otherwise only
			// the cells' per-frame updates run, in the loop at the end.
			if( m_RegionDataVersion != regionSector.Version )
			{
				bool initAssets = m_RegionDataVersion == int.MinValue;
				m_RegionDataVersion = regionSector.Version;
				// The sector's offset inside its 16-cell region sector. For a first cell at 24,
				// the offset is 24 % 16 = 8, so local cell 0 reads element 8 of region sector 1.
				int regionX = (m_X * RegionView.RegionSectorSize) % 16;
				int regionY = (m_Y * RegionView.RegionSectorSize) % 16;
				int x = 0;
				int y = 0;
				for( int i = 0; i < m_Cells.Length; ++i )
				{
					long id;
					string ownerId;
					uint type;
					long pointsPerHour;
					long updateTimeStamp;
					RegionMapSector.ElementType et = regionSector.GetElement(
																x + regionX,
																y + regionY,
																out id, out ownerId, out type, out pointsPerHour, out updateTimeStamp );

					RegionMapSector.ExtendedData extendedData = regionSector.GetExtendedData( x + regionX, y  + regionY ); 

					// m_PlaceHolders is always set here, because the method returned earlier
					// unless UpdateRealGround had built the node.
					if( et == RegionMapSector.ElementType.None && m_PlaceHolders[i] != 0 )
					{
						et = RegionMapSector.ElementType.Placeholder;
						type = (uint)m_PlaceHolders[i];
					}

					// Under fog-of-war only POI elements stay visible. Without extended assets
					// only Base, POI, Ruin and Blocker stay, and any other element counts as
					// empty.
					if( et != RegionMapSector.ElementType.None )
					{
						if( m_HasFOW[i] && !IsVisibleInFOW(et) )
							et = RegionMapSector.ElementType.None;
						if( !m_HasExtendedAssets && !IsBaseAsset(et) )
							et = RegionMapSector.ElementType.None;
					}

					if( et == RegionMapSector.ElementType.None )
					{
						if( m_Cells[i] != null )
						{
							if( CellRemoved != null )
								CellRemoved( m_Cells[ i ] );
							m_Cells[i].Dispose();
							m_Cells[i] = null;
						}
					}
					else if( m_Cells[ i ] == null )
					{
						int posX = (m_X * RegionView.RegionSectorSize) + x;
						int posY = (m_Y * RegionView.RegionSectorSize) + y;
						m_Cells[ i ] = new Cell( m_View, posX, posY, et, id, pointsPerHour, ownerId, type, extendedData, initAssets, updateTimeStamp, m_HasFOW[i] );

						if( CellAdded != null)
							CellAdded( m_Cells[ i ], initAssets );
					}
					else
					{
						// Update Cell if an update is necessary
						bool isCellNewWithinUpdate = m_Cells[i].IsUpdate(m_View, et, id, pointsPerHour, ownerId, type, extendedData, initAssets, updateTimeStamp);

						if(isCellNewWithinUpdate)
						{
							if(m_Cells[i].Update(m_View, et, id, pointsPerHour, ownerId, type, extendedData, initAssets, updateTimeStamp))
								if(CellChanged != null)
									CellChanged(m_Cells[i]);
						}
						else
						{
							if(CellRemoved != null)
								CellRemoved(m_Cells[i]);
							m_Cells[i].Update(m_View, et, id, pointsPerHour, ownerId, type, extendedData, initAssets, updateTimeStamp);
								
							if(CellAdded != null)
								CellAdded(m_Cells[i], initAssets);
						}

					}

					// All cells must be called anyway to keep up with their blending progress
					if( m_Cells[i] != null )
						m_Cells[i].OnNextFrame(_deltaTime);

					// Advances x and y in row-major order to match index i.
					x++;
					if( x == RegionView.RegionSectorSize )
					{
						y++;
						x = 0;
					}
				}

				// The walk above has already ticked every surviving cell, so returning skips a
				// second tick.
				return;
			}

			for( int i = 0; i < m_Cells.Length; ++i )
			{
				if( m_Cells[ i ] != null )
					m_Cells[ i ].OnNextFrame(_deltaTime);
			}
		}

		protected bool IsVisibleInFOW( RegionMapSector.ElementType type )
		{
			switch( type )
			{
				case RegionMapSector.ElementType.POI :
					return true;
			}

			return false;
		}

		protected bool IsBaseAsset( RegionMapSector.ElementType type )
		{
			switch( type )
			{
				case RegionMapSector.ElementType.Base :
				case RegionMapSector.ElementType.POI :
				case RegionMapSector.ElementType.Ruin :
				case RegionMapSector.ElementType.Blocker :
					return true;
			}

			return false;
		}

		public void OnUIUpdateTick()
		{
			for( int i = 0; i < m_Cells.Length; ++i )
			{
				if( m_Cells[ i ] != null )
					m_Cells[ i ].OnUIUpdateTick();
			}
		}


		/// <summary>
		/// Builds a one-second triangle wave. Time % 1 is mapped to [-1, 1) and then made absolute,
		/// so it falls from 1 to 0 and rises back. For example, t = 0.25 gives 0.25*2 - 1 = -0.5,
		/// so the value is 0.5. The phases swap the current and old owner data at the wave's
		/// turning points.
		/// </summary>
		private void UpdateTerritoryChange()
		{
			float transitionTime = 0.5f;
			float blinkTime = 1;

			float blendTime = ( m_View.Scene.Timer.Time % blinkTime ) / blinkTime;
			blendTime *= 2;
			blendTime -= 1;
			float absTimeValue = Math.Abs(blendTime);

			switch( m_BlendPhase )
			{
				case BlendPhase.None :
					if( DataManager.OwnerMap.IsReady( m_X * RegionView.RegionSectorSize, m_Y * RegionView.RegionSectorSize, 0 ) )
					{
						m_BlendPhase = BlendPhase.Sync;				
						if( UpdateCurrentOwner(0) )
						{
							UpdateOldOwner();
							UpdateOwnerMap();
						}
						absTimeValue = 1;
					}
				break;
				case BlendPhase.Init :
					float timePassed = m_View.Scene.Timer.Time - m_fDataValidTime;
					if( timePassed > transitionTime )
					{
						//finish blend
						absTimeValue = 0;
						m_BlendPhase = BlendPhase.Sync;
						if( UpdateOldOwner() )
							UpdateOwnerMap();
					}
					else
					{
						absTimeValue = 1 - timePassed / transitionTime;
					}
				break;

				case BlendPhase.Sync:
					// In Sync the output stays 0 and the wave value is tracked here. The tracking
					// after the switch is skipped for this phase.
					if( absTimeValue < m_LastOwnerTexturePosition )
					{
						m_BlendPhase = BlendPhase.WaitNew;
					}
					m_LastOwnerTexturePosition = absTimeValue;
					absTimeValue = 0;
				break;
				case BlendPhase.WaitNew:
					// The wave has passed its minimum, so the old half takes the current values
					// before the wave starts rising.
					if( absTimeValue > m_LastOwnerTexturePosition )
					{
						if( UpdateOldOwner() )
						{
							UpdateOwnerMap();
						}
						m_BlendPhase = BlendPhase.WaitOld;
					}
				break;
				case BlendPhase.WaitOld :
					// The wave has wrapped past its peak, so fresh owner data is read. Cells whose
					// colour or borders change are held for 5 old-copy updates.
					if( absTimeValue < m_LastOwnerTexturePosition )
					{
						if( UpdateCurrentOwner(5) )
						{
							UpdateOwnerMap();
						}

						m_BlendPhase = BlendPhase.WaitNew;
					}
				break; 
			}
					
			
			// The sample offset ranges from 0.25 to 0.75 as absTimeValue goes from 0 to 1.
			m_GroundMaterial.OwnerSampleOffset = ( 0.5f + absTimeValue ) / 2;
			m_GroundMaterial.BorderBlendFactor = absTimeValue;
			if( m_BlendPhase != BlendPhase.Sync )
				m_LastOwnerTexturePosition = absTimeValue;
			m_GroundMaterial.ShowBorders = !DataManager.OwnerMap.IsFOWActive;
		}

		/// <summary>
		/// Copies the current half into the old half for every cell except those with a pending
		/// counter, which are decremented and skipped. In WaitNew this runs once per blink cycle,
		/// so a counter of 5 holds a cell's old value for five cycles. Returns whether anything was
		/// copied.
		/// </summary>
		private bool UpdateOldOwner()
		{
			bool changed = false;

			int count = RegionView.RegionSectorSize * RegionView.RegionSectorSize;
			for( int i = 0; i < count; ++i )
			{
				if( m_OwnerChangeCounter[ i ] > 0 )
				{
					m_OwnerChangeCounter[ i ] -= 1;
					continue;
				}

				if( m_OwnerColors[ count + i ] != m_OwnerColors[ i ] )
				{
					m_OwnerColors[ count + i ] = m_OwnerColors[ i ];
					changed = true;
				}

				if( m_Borders[ count + i ] != m_Borders[ i ] )
				{
					m_Borders[ count + i ] = m_Borders[ i ];
					changed = true;
				}
			}

			return changed;
		}

		/// <summary>
		/// Reads owner, borders, change flag and fog-of-war for each cell. The colour comes from
		/// the view, and the change flag forces alpha to 0xff. Cells are told about colour and fog
		/// changes. Returns whether anything differed, which decides whether the slot is
		/// re-uploaded.
		/// </summary>
		private bool UpdateCurrentOwner(int changeCounter)
		{
			bool changed = false;

			OwnerMap omapData = DataManager.OwnerMap;

			int x = 0;
			int y = 0;
			int cx = m_X * RegionView.RegionSectorSize;
			int cy = m_Y * RegionView.RegionSectorSize;
			for( int i = 0; i < RegionView.RegionSectorSize*RegionView.RegionSectorSize; ++i )
			{
				long owner = omapData.GetOwner( cx + x, cy + y, 0 );
				int borders = omapData.GetBorders( cx + x, cy + y, 0 );
				bool updated = omapData.HasChanged( cx + x, cy + y, 0 );
				bool hasFOW = omapData.HasFOW( cx + x, cy + y, 0 );
				Boolean hasOwnerTint;
				uint color = m_View.GetColorForOwner( owner, out hasOwnerTint );
				++x;
				if( x == RegionView.RegionSectorSize )
				{
					++y;
					x = 0;
				}

				if( updated )
					color |= 0xff000000;

				if( m_OwnerColors[ i ] != color )
				{
					if( m_Cells[i] != null )
					{
						m_Cells[ i ].UpdateOwner( owner, color );
						if( CellOwnerChanged != null )
							CellOwnerChanged( m_Cells[ i ] );
					}

					// set change counter
					if( ( m_OwnerColors[ i ] & 0x00ffffff ) == ( color & 0x00ffffff ) )
						m_OwnerChangeCounter[ i ] = 0;	// transition from enthrall to fow / no status -> no counter-blend
					else
						m_OwnerChangeCounter[ i ] = changeCounter;

					m_OwnerColors[ i ] = color;
					changed = true;
				}

				if( m_Borders[ i ] != borders )
				{
					m_Borders[ i ] = ( byte )borders;
					changed = true;
					m_OwnerChangeCounter[ i ] = changeCounter;
				}

				if( m_HasOwnerTint[i] != hasOwnerTint )
				{
					m_HasOwnerTint[i] = hasOwnerTint;
					changed = true;
				}

				if( m_HasFOW[i] != hasFOW )
				{
					m_HasFOW[i] = hasFOW;
					changed = true;
					// A value of 0 is not int.MinValue, so a cell resync caused by a fog change
					// passes initAssets false.
					m_RegionDataVersion = 0;
					if( m_Cells[i] != null )
						m_Cells[i].UpdateFOW(hasFOW);
				}
			}

			return changed;
		}

		/// <summary>
		/// After six leading zeros, each cell writes its current colour and then its old colour,
		/// each at a stride of 3, leaving the entries in between at zero. Cell 0 lands at indices 6
		/// and 9, and cell 1 at 12 and 15. The 390-entry buffer holds up to 64 cells.
		/// </summary>
		private void UpdateOwnerMap()
		{
			uint[] data = new uint[ 2*65*3 ];

			int counter = 0;
			int count = RegionView.RegionSectorSize * RegionView.RegionSectorSize;
			data[ counter++ ] = 0;
			data[ counter++ ] = 0;
			data[ counter++ ] = 0;
			data[ counter++ ] = 0;
			data[ counter++ ] = 0;
			data[ counter++ ] = 0;
			for( int i = 0; i < count; ++i )
			{
				data[ counter ] = m_OwnerColors[ i ];
				counter += 3;
				data[ counter ] = m_OwnerColors[ i + count];
				counter += 3;
			}

			UpdateBorderTypes();
			m_View.UpdateOwnerSlot( m_OwnerMapSlot, data );
		}

		/// <summary>
		/// Splits each border byte into its low and high nibble and scales each by 1/16 plus
		/// 1/1024. The current entries add 1.0 for owner tint or fog-of-war, so the integer part
		/// carries the flag. For example, 0x35 with tint gives 5/16 + 1/1024 + 1 = 1.3134765625 and
		/// 3/16 + 1/1024 = 0.1884765625.
		/// </summary>
		private void UpdateBorderTypes()
		{
			int count = RegionView.RegionSectorSize*RegionView.RegionSectorSize;
			float borderStep = 1.0f / 16.0f;
			float stepOffset = (1.0f / 1024.0f);

			for( int i = 0; i < count; ++i )
			{
				int borders = m_Borders[ i ];
				int borderW = borders & 0xf;
				int borderWS = borders >> 4;

				m_BorderTypes[ i*4 + 0 ] = borderW * borderStep + stepOffset + (m_HasOwnerTint[i]?1:0);
				m_BorderTypes[ i*4 + 1 ] = borderWS * borderStep + stepOffset + (m_HasFOW[i]?1:0);

 				borders = m_Borders[ i + count ];
                borderW = borders & 0xf;
				borderWS = borders >> 4;

				m_BorderTypes[ i*4 + 2 ] = borderW * borderStep + stepOffset;
				m_BorderTypes[ i*4 + 3 ] = borderWS * borderStep + stepOffset;
			}
		}

		/// <summary>
		/// Returns true only when OnNextFrame has not run during the current frame, the opposite of
		/// HasUpdatedThisFrame.
		/// </summary>
		public bool Cleanup()
		{
			if( m_LastFrame == m_View.Scene.CurrentFrame )
				return false;

			return true;
		}

		/// <summary>
		/// Returns the top centre of every cell box the ray hits, in box order rather than by
		/// distance.
		/// </summary>
		public List<Vector3> GetCellsFromRay( Ray _ray )
		{
			var cellsHit = new List<Vector3>();

			foreach (var box in m_CellBoundingBoxes)
			{
				if (box.Intersects(_ray))
					cellsHit.Add(box.Center + new Vector3(0.0f, box.Extents.Y, 0.0f));
			}

			return cellsHit;
		}

		/// <summary>
		/// Takes local row-major coordinates and is only valid once HasHeights is true.
		/// GetOrientation has the same rule.
		/// </summary>
		internal float GetHeight(int x, int y)
		{
			return m_Height[(y * RegionView.RegionSectorSize) + x];
		}

		internal Vector3 GetOrientation(int x, int y)
		{
			return m_Orientation[(y * RegionView.RegionSectorSize) + x];
		}

		/// <summary>
		/// Pushes the view's current tint factor to the material again after it changes.
		/// </summary>
		internal void UpdateTerrainTint()
		{
			if (m_GroundMaterial != null)
				m_GroundMaterial.MinOwnerTint = m_View.m_TerrainTintFactor;
		}
	}
}
