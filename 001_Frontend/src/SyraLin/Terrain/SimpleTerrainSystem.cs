/*
 * Builds flat ground meshes on a grid whose cell edges come from the two position arrays,
 * splitting it into blocks of at most 128 by 128 cells that each get their own vertex buffer,
 * index buffer and scene node. GenerateVisuals drives GenerateTile for every block. The tile array
 * is the state that DestroyVisuals and the device-reset handlers walk: buffers are disposed before
 * a reset and each block is rebuilt afterwards. Offset, Material and the colour texture area are
 * read only while blocks are built, so changing them takes effect at the next GenerateVisuals or
 * reset. GenerateDecal reads the same grid to produce world-space decal geometry whose triangle
 * diagonals match the terrain's.
 */
using System;
using System.Linq;
using SyraLin.Control;
using SyraLin.Display;
using SyraLin.Draw.Components;
using SyraLin.Draw;
using SyraLin.Math;
using SyraLin.Draw.Mesh;
using SyraLin.ToolSupport.Draw;
namespace SyraLin.Terrain
{
	public class SimpleTerrainSystem : ITerrainSystem
	{
		protected SyraLin.Draw.Scene m_Scene;
		/// <summary>
		/// Number of grid cells along X, one fewer than the X positions; m_Height does the same for
		/// Y.
		/// </summary>
		int m_Width;
		int m_Height;
		/// <summary>
		/// Grid line coordinates: cell x spans m_XPos[x] to m_XPos[x + 1], and these values become
		/// the local X and Z of the mesh.
		/// </summary>
		float[] m_XPos;
		float[] m_YPos;
		/// <summary>
		/// Per-cell atlas code indexed [x, y]; a negative value leaves that cell without geometry.
		/// </summary>
		int[,] m_TextureTiles;
		IMaterial m_Material;
		Tile[,] m_Tiles;
		/// <summary>
		/// The atlas is treated as 16 by 16 equal cells in UV space.
		/// </summary>
		float m_TextureTileSizeX = 1.0f / 16;
		float m_TextureTileSizeY = 1.0f / 16;
		Vector3 m_Offset;
		/// <summary>
		/// XY holds the origin and ZW the size of the colour texture region; the default covers the
		/// whole texture.
		/// </summary>
		Vector4 m_ColorUV = new Vector4(0, 0, 1, 1);
		Vector2[] m_LightUV = new Vector2[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 0), new Vector2(1, 1) };
		/// <summary>
		/// A block spans at most 128 cells per side; 128 * 128 cells with four unshared vertices
		/// each gives 65536 vertices, so the largest index, 65535, still fits the 16-bit index
		/// format.
		/// </summary>
		int m_TileSizeX = 128 -1;
		int m_TileSizeY = 128 -1;
		int m_iSortOrder = 1;

		/// <summary>
		/// n positions per axis give n - 1 cells; the reset handlers are hooked here so GPU buffers
		/// can be rebuilt after a device reset.
		/// </summary>
		public SimpleTerrainSystem(SyraLin.Draw.Scene scene, float[] positionsX, float[] positionsY)
		{
			m_Scene = scene;
			m_Width = positionsX.Length - 1;
			m_Height = positionsY.Length - 1;
			m_XPos = positionsX;
			m_YPos = positionsY;

			scene.Device.OnBeforeReset += BeforeDeviceReset;
			scene.Device.OnAfterReset += AfterDeviceReset;

		}

		/// <summary>
		/// Takes two corners and stores origin plus size, e.g. (0.5, 0, 1, 0.5) becomes (0.5, 0,
		/// 0.5, 0.5).
		/// </summary>
		public void SetColorTextureArea(float x1, float y1, float x2, float y2)
		{
			m_ColorUV = new Vector4(x1, y1, x2-x1, y2-y1);
		}

		public Vector3 Offset { set { m_Offset = value; } }
		public IMaterial Material { set { m_Material = value; } }
		
		/// <summary>
		/// Block count per axis rounds up, e.g. 300 cells / 127 gives 3 blocks.
		/// </summary>
		public void GenerateVisuals()
		{
			DestroyVisuals();
			
			int w = (int)System.Math.Ceiling((float)m_Width / m_TileSizeX);
			int h = (int)System.Math.Ceiling((float)m_Height / m_TileSizeX);
			m_Tiles = new Tile[w, h];
			
			for(int y = 0; y < h; ++y)
				for(int x = 0; x < w; ++x)
					GenerateTile(x, y);
		}

		/// <summary>
		/// Fills and uploads one block's buffers, then creates its node or reuses the existing one;
		/// both GenerateVisuals and AfterDeviceReset call it.
		/// </summary>
		unsafe void GenerateTile(int tx, int ty)
		{
			int tsx = tx * m_TileSizeX;
			int tsy = ty * m_TileSizeY;
			// Clamped at the grid edge, e.g. block 2 of 300 cells starts at 254 and gets min(46,
			// 128) = 46 cells.
			int tw = System.Math.Min(m_Width - tsx, m_TileSizeX + 1);
			int th = System.Math.Min(m_Height - tsy, m_TileSizeY + 1);

			var dev = m_Scene.Device;

			DataSignatureElement[] elements = new DataSignatureElement[3];
			int stride = 0;
			// Each vertex is 28 bytes: position (12), colour UV (8) and shadow UV (8).
			elements[0].Name = "POSITION"; elements[0].Offset = stride; elements[0].Format = SyraLin.Display.Format.R32G32B32_Float; stride += 12;
			elements[1].Name = "TEXCOORD"; elements[1].Offset = stride; elements[1].Format = SyraLin.Display.Format.R32G32_Float; stride += 8;
			elements[2].Name = "TEXCOORD2"; elements[2].Offset = stride; elements[2].Format = SyraLin.Display.Format.R32G32_Float; stride += 8;
			var dataSignature = dev.CreateDataSignature(elements, stride);

			SyraLin.Display.BufferDescription vertexDesc = new SyraLin.Display.BufferDescription();
			// Four vertices per cell with none shared, sized for every cell even when some are
			// later skipped.
			vertexDesc.ByteWidth = tw * th * 4 * stride;
			vertexDesc.BindFlags = SyraLin.Display.Bind.VertexBuffer;
			vertexDesc.Usage = SyraLin.Display.Usage.Default;
			var vertexBuffer = dev.CreateBuffer(vertexDesc);
			vertexBuffer.SetDataSiganture(dataSignature);
			byte[] vertexData = new byte[vertexDesc.ByteWidth];
			
			ushort[] indexData = new ushort[tw * th * 6];
			
			SyraLin.Display.BufferDescription indexDesc = new SyraLin.Display.BufferDescription();
			indexDesc.ByteWidth = indexData.Length * 2;
			indexDesc.BindFlags = SyraLin.Display.Bind.IndexBuffer;
			indexDesc.Usage = SyraLin.Display.Usage.Default;
			DataSignatureElement[] indexElements = new DataSignatureElement[1];
			indexElements[0].Name = "Index"; indexElements[0].Offset = 0; indexElements[0].Format = SyraLin.Display.Format.R16_UInt;
			var indexSignature = dev.CreateDataSignature(indexElements, 2);
			var indexBuffer = dev.CreateBuffer(indexDesc);
			indexBuffer.SetDataSiganture(indexSignature);

			// m_Tiles holds structs, but assigning through the array element changes the stored
			// entry in place.
			m_Tiles[tx, ty].m_VertexBuffer = vertexBuffer;
			m_Tiles[tx, ty].m_IndexBuffer = indexBuffer;

			// Spans used to normalise positions; with descending positions they are negative, and
			// the first line still maps to 0 and the last to 1.
			float xRange = m_XPos[m_XPos.Length - 1] - m_XPos[0];
			float yRange = m_YPos[m_YPos.Length - 1] - m_YPos[0];

			// vertex data
			fixed (byte* pD = vertexData)
			{
				float* fD = (float*)pD;
				int id = 0;
				Vector2[] colPos = new Vector2[4];
				Vector2[] shadPos = new Vector2[4];

				if (m_TextureTiles != null)
				{
					for (int y = tsy; y < tsy + th; ++y)
					{
						for (int x = tsx; x < tsx + tw; ++x)
						{
							// Bits 0-7 hold the atlas column, 8-15 the row, 16-17 a quarter-turn
							// count, and bits 20 and 21 flips. For example, 0x0203 gives column 3,
							// row 2, so U spans 0.1875-0.25 and V spans 0.125-0.1875.
							int tile = m_TextureTiles[x, y];
							if (tile < 0)
								continue;

							int tileX = tile & 0xff;
							int tileY = (tile >> 8) & 0xff;
							float cx = tileX * m_TextureTileSizeX;
							float cx2 = cx + m_TextureTileSizeX;
							float cy = tileY * m_TextureTileSizeY;
							float cy2 = cy + m_TextureTileSizeY;
							// The corners go around the quad as (x,y), (x+1,y), (x+1,y+1),
							// (x,y+1), so shifting the array by one rotates the image a quarter
							// turn.
							colPos[0] = new Vector2(cx, cy);
							colPos[1] = new Vector2(cx2, cy);
							colPos[2] = new Vector2(cx2, cy2);
							colPos[3] = new Vector2(cx, cy2);

							int flags = (tile >> 16) & 3;
							// Case 1 gives each corner the previous corner's UV, case 2 swaps
							// opposite corners (a half turn), and case 3 shifts the other way.
							switch (flags)
							{
								case 1: { var pt = colPos[3]; colPos[3] = colPos[2]; colPos[2] = colPos[1]; colPos[1] = colPos[0]; colPos[0] = pt; } break;
								case 2: { var pt = colPos[2]; colPos[2] = colPos[0]; colPos[0] = pt; pt = colPos[1]; colPos[1] = colPos[3]; colPos[3] = pt; } break;
								case 3: { var pt = colPos[0]; colPos[0] = colPos[1]; colPos[1] = colPos[2]; colPos[2] = colPos[3]; colPos[3] = pt; } break;
							}

							// Applied after rotation: bit 20 swaps corners 0 and 3 and corners 1
							// and 2, mirroring along y; bit 21 swaps 0 and 1 and 2 and 3,
							// mirroring along x.
							if (((tile >> 20) & 1) != 0)
							{
								var pt = colPos[3]; colPos[3] = colPos[0]; colPos[0] = pt;
								pt = colPos[1]; colPos[1] = colPos[2]; colPos[2] = pt;
							}
							if (((tile >> 21) & 1) != 0)
							{
								var pt = colPos[3]; colPos[3] = colPos[2]; colPos[2] = pt;
								pt = colPos[1]; colPos[1] = colPos[0]; colPos[0] = pt;
							}

							// Position normalised over the whole grid rather than the block, so
							// one texture stretches across all blocks.
							shadPos[0] = new Vector2((m_XPos[x] - m_XPos[0]) / xRange, (m_YPos[y] - m_YPos[0]) / yRange);
							shadPos[1] = new Vector2((m_XPos[x + 1] - m_XPos[0]) / xRange, (m_YPos[y] - m_YPos[0]) / yRange);
							shadPos[2] = new Vector2((m_XPos[x + 1] - m_XPos[0]) / xRange, (m_YPos[y + 1] - m_YPos[0]) / yRange);
							shadPos[3] = new Vector2((m_XPos[x] - m_XPos[0]) / xRange, (m_YPos[y + 1] - m_YPos[0]) / yRange);

							// Corners are written in the order 0, 1, 3, 2, i.e. (x,y), (x+1,y),
							// (x,y+1), (x+1,y+1), which the index pattern below relies on; height
							// is always 0.
							fD[id++] = m_XPos[x];
							fD[id++] = 0;
							fD[id++] = m_YPos[y];
							fD[id++] = colPos[0].X;
							fD[id++] = colPos[0].Y;
							fD[id++] = shadPos[0].X;
							fD[id++] = shadPos[0].Y;

							fD[id++] = m_XPos[x + 1];
							fD[id++] = 0;
							fD[id++] = m_YPos[y];
							fD[id++] = colPos[1].X;
							fD[id++] = colPos[1].Y;
							fD[id++] = shadPos[1].X;
							fD[id++] = shadPos[1].Y;

							fD[id++] = m_XPos[x];
							fD[id++] = 0;
							fD[id++] = m_YPos[y + 1];
							fD[id++] = colPos[3].X;
							fD[id++] = colPos[3].Y;
							fD[id++] = shadPos[3].X;
							fD[id++] = shadPos[3].Y;

							fD[id++] = m_XPos[x + 1];
							fD[id++] = 0;
							fD[id++] = m_YPos[y + 1];
							fD[id++] = colPos[2].X;
							fD[id++] = colPos[2].Y;
							fD[id++] = shadPos[2].X;
							fD[id++] = shadPos[2].Y;
						}
					}
				}
				else
				{
					for (int y = tsy; y < tsy + th; ++y)
					{
						for (int x = tsx; x < tsx + tw; ++x)
						{
							shadPos[0] = new Vector2((m_XPos[x] - m_XPos[0]) / xRange, (m_YPos[y] - m_YPos[0]) / yRange);
							shadPos[1] = new Vector2((m_XPos[x + 1] - m_XPos[0]) / xRange, (m_YPos[y] - m_YPos[0]) / yRange);
							shadPos[2] = new Vector2((m_XPos[x + 1] - m_XPos[0]) / xRange, (m_YPos[y + 1] - m_YPos[0]) / yRange);
							shadPos[3] = new Vector2((m_XPos[x] - m_XPos[0]) / xRange, (m_YPos[y + 1] - m_YPos[0]) / yRange);

							// The colour UV maps the normalised position into the chosen area,
							// e.g. origin (0.5, 0) and size (0.5, 0.5) turn (1, 1) into (1, 0.5).
							colPos[0] = m_ColorUV.XY + shadPos[0] * m_ColorUV.ZW;
							colPos[1] = m_ColorUV.XY + shadPos[1] * m_ColorUV.ZW;
							colPos[2] = m_ColorUV.XY + shadPos[2] * m_ColorUV.ZW;
							colPos[3] = m_ColorUV.XY + shadPos[3] * m_ColorUV.ZW;

							fD[id++] = m_XPos[x];
							fD[id++] = 0;
							fD[id++] = m_YPos[y];
							fD[id++] = colPos[0].X;
							fD[id++] = colPos[0].Y;
							fD[id++] = shadPos[0].X;
							fD[id++] = shadPos[0].Y;

							fD[id++] = m_XPos[x + 1];
							fD[id++] = 0;
							fD[id++] = m_YPos[y];
							fD[id++] = colPos[1].X;
							fD[id++] = colPos[1].Y;
							fD[id++] = shadPos[1].X;
							fD[id++] = shadPos[1].Y;

							fD[id++] = m_XPos[x];
							fD[id++] = 0;
							fD[id++] = m_YPos[y + 1];
							fD[id++] = colPos[3].X;
							fD[id++] = colPos[3].Y;
							fD[id++] = shadPos[3].X;
							fD[id++] = shadPos[3].Y;

							fD[id++] = m_XPos[x + 1];
							fD[id++] = 0;
							fD[id++] = m_YPos[y + 1];
							fD[id++] = colPos[2].X;
							fD[id++] = colPos[2].Y;
							fD[id++] = shadPos[2].X;
							fD[id++] = shadPos[2].Y;

						}
					}
				}


				dev.DirectContext.UpdateResource<byte>(vertexBuffer, 0, vertexData.Length, vertexData, 0);
			}
			

			// index data
			int ii = 0;
			// Index of the current quad's first vertex; it advances only for emitted cells,
			// matching how the vertex loop packed them.
			int ssx = 0;
			
			for(int y = tsy; y < tsy + th; ++y)
				for(int x = tsx; x < tsx + tw; ++x)
				{
					// Without atlas codes every cell counts as present; the skip test is the same
					// as in the vertex loop, so ssx stays aligned with the packed vertices.
					int tex = m_TextureTiles != null ? m_TextureTiles[x, y] : int.MaxValue;
					if (tex < 0)
						continue;

					// Checkerboard choice of diagonal: with local vertices a, b, c, d in written
					// order, true splits along a-d and false along b-c. Parity uses absolute cell
					// indices, so the pattern continues across block borders.
					bool quadDivision = ((x % 2) != (y % 2));
					indexData[ii + 0] = (ushort)(ssx);
					indexData[ii + 1] = (ushort)(ssx + 1);
					indexData[ii + 2] = (ushort)(quadDivision ? ssx + 3 : ssx + 2);
					indexData[ii + 3] = (ushort)(quadDivision ? ssx : ssx + 1);
					indexData[ii + 4] = (ushort)(ssx + 3);
					indexData[ii + 5] = (ushort)(ssx + 2);
					ii += 6;
					ssx += 4;
				}

			// Upload the index buffer to the GPU
			dev.DirectContext.UpdateResource<ushort>(indexBuffer, 0, indexData.Length * 2, indexData , 0);
			
			// The box spans the whole grid at height 0 in local space, not just this block;
			// Min/Max allows descending arrays.
			var min = System.Math.Min(m_XPos[0], m_XPos[m_XPos.Length -1]);
			var max = System.Math.Max(m_XPos[0], m_XPos[m_XPos.Length -1]);
			var min2 = System.Math.Min(m_YPos[0], m_YPos[m_YPos.Length - 1]);
			var max2 = System.Math.Max(m_YPos[0], m_YPos[m_YPos.Length - 1]);
			var bb = new BoundingBox(new Vector3(min, 0.0f, min2), new Vector3(max, 0.0f, max2));
			
			// Passing ii as the index count draws only emitted cells and leaves the rest of the
			// index buffer unused.
			var mesh = new Mesh(vertexBuffer, indexBuffer, m_Material, ii, bb, SyraLin.Display.PrimitiveTopology.TriangleList);
			
			
			// After a device reset the node still exists, so only its mesh is replaced.
			if (m_Tiles[tx, ty].m_GroundNode == null)
				m_Tiles[tx, ty].m_GroundNode = new DrawableNode(m_Scene, mesh, null, true);
			else
				m_Tiles[tx, ty].m_GroundNode.SetDrawable(mesh);
				
			m_Tiles[tx, ty].m_GroundNode.SortOrder = m_iSortOrder;

			// The offset becomes the node's translation rather than being baked into the vertices.
			m_Tiles[tx, ty].m_GroundNode.SetLocalCoordinates(new CoordinateSystem(Matrix.FromTranslation(m_Offset.X, m_Offset.Y, m_Offset.Z)));
		}

		/// <summary>
		/// Setting m_Tiles to null also turns the reset handlers into no-ops until GenerateVisuals
		/// runs again.
		/// </summary>
		public void DestroyVisuals()
		{
			if (m_Tiles != null)
			{
				for (int y = 0; y < m_Tiles.GetLength(1); ++y)
					for (int x = 0; x < m_Tiles.GetLength(0); ++x)
					{
						// Called through the array element, so the struct fields it clears stay
						// cleared.
						m_Tiles[x, y].DestroyVisuals();
					}
				m_Tiles = null;
			}
		}

		/// <summary>
		/// World-space extent of the grid plus offset, flat at the offset's Y.
		/// </summary>
		public BoundingBox GetBoundingBox()
		{
			float z1 = System.Math.Min(m_XPos[0], m_XPos[m_XPos.Length - 1]);
			float z2 = System.Math.Max(m_XPos[0], m_XPos[m_XPos.Length - 1]);
			float x1 = System.Math.Min(m_YPos[0], m_YPos[m_YPos.Length - 1]);
			float x2 = System.Math.Max(m_YPos[0], m_YPos[m_YPos.Length - 1]);

			return new BoundingBox(new Vector3(m_Offset.X + z1, m_Offset.Y, m_Offset.Z + x1), new Vector3(m_Offset.X + z2, m_Offset.Y, m_Offset.Z + x2));
		}

		/// <summary>
		/// Covers the decal's bounding rectangle with grid-aligned quads in world XZ and returns
		/// arrays without uploading anything. Texture coordinates follow an affine map: p1 goes to
		/// (X,Y), p2 to (Z,Y) and p3 to (X,W) of textureRange. p4 only widens the bounds.
		/// </summary>
		public unsafe void GenerateDecal(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4, Vector4 textureRange, uint color, uint[] instanceData, int maxInstanceDataSlots, out byte[] vertices, out ushort[] indices)
		{
			vertices = null;
			indices = null;

			float xmin = System.Math.Min(textureRange.X, textureRange.Z);
			float ymin = System.Math.Min(textureRange.Y, textureRange.W);
			float xmax = System.Math.Max(textureRange.X, textureRange.Z);
			float ymax = System.Math.Max(textureRange.Y, textureRange.W);

			var minXZ = Vector2.Min(Vector2.Min(p1, p2), Vector2.Min(p3, p4));
			var maxXZ = Vector2.Max(Vector2.Max(p1, p2), Vector2.Max(p3, p4));

			float xRangeTex = textureRange.Z - textureRange.X;
			float yRangeTex = textureRange.W - textureRange.Y;

			float minX = minXZ.X;
			float minZ = minXZ.Y;
			float maxX = maxXZ.X;
			float maxZ = maxXZ.Y;

			// The reciprocal of the cross product of p2-p1 and p3-p1, so p1, p2 and p3 must not be
			// collinear. The four terms form the inverse 2x2 matrix that turns p1 + i(p2-p1) +
			// j(p3-p1) back into (i, j); p2 yields (1, 0).
			float triAreaI = 1.0f / ((p2.X - p1.X) * (p3.Y - p1.Y) - (p3.X - p1.X) * (p2.Y - p1.Y));
			float di1 =  (p3.Y - p1.Y) * triAreaI;
			float dj1 = -(p3.X - p1.X) * triAreaI;
			float di2 = -(p2.Y - p1.Y) * triAreaI;
			float dj2 =  (p2.X - p1.X) * triAreaI;

			float f;
			int minTileIdxX = 0;
			f = minX - m_Offset.X;
			// Finds the cell holding minX, capped at the last cell, assuming ascending X. With
			// positions {0,1,2,3}, minX 1.5 and maxX 2.5, min is 1, max is 3 and tilesX is 2.
			for (; f > m_XPos[minTileIdxX + 1] && minTileIdxX < m_XPos.Length - 2; ++minTileIdxX) ;
			int maxTileIdxX = 0;
			f = maxX - m_Offset.X;
			// First grid line at or beyond maxX, capped at the last line.
			for (; f > m_XPos[maxTileIdxX] && maxTileIdxX < m_XPos.Length - 1; ++maxTileIdxX) ;

			// Z (i) tile idx
			int maxTileIdxZ = 0;
			f = minZ - m_Offset.Z;
			// The Z searches compare with <, so Y positions are expected to descend; the larger
			// index therefore comes from minZ.
			for (; f < m_YPos[maxTileIdxZ] && maxTileIdxZ < m_YPos.Length - 1; ++maxTileIdxZ) ;
			int minTileIdxZ = 0;
			f = maxZ - m_Offset.Z;
			for (; f < m_YPos[minTileIdxZ + 1] && minTileIdxZ < m_YPos.Length - 2; ++minTileIdxZ) ;

			int tilesX = maxTileIdxX - minTileIdxX;
			int tilesZ = maxTileIdxZ - minTileIdxZ;

			int numVertices = (tilesX + 1) * (tilesZ + 1);
			int numIndices = tilesX * tilesZ * 2 * 3;

			// position + texCoord + color
			int numInstDataSlots = System.Math.Min(maxInstanceDataSlots, instanceData != null ? instanceData.Length : 0);
			// Stride is 40 bytes plus 4 per instance slot, with the slot count clamped to both the
			// limit and the array length.
			vertices = new byte[numVertices * (10 * 4 + numInstDataSlots * 4)];
			indices = new ushort[numIndices];
			fixed (byte* fd = vertices)
			{
				float* fD = (float*)fd;
				uint* fDu = (uint*)fd;
				int vid = 0;
				for (int z = minTileIdxZ; z <= maxTileIdxZ; ++z)
					for (int x = minTileIdxX; x <= maxTileIdxX; ++x)
					{
						// Vertices sit on grid lines in rows of tilesX + 1, in world space
						// including the offset.
						fD[vid + 0] = m_XPos[x] + m_Offset.X;
						fD[vid + 1] = m_Offset.Y;
						fD[vid + 2] = m_YPos[z] + m_Offset.Z;

						float relX = (m_XPos[x] + m_Offset.X - p1.X);
						float relZ = (m_YPos[z] + m_Offset.Z - p1.Y);

						// (i, j) is scaled into the texture range; vertices outside the decal get
						// coordinates beyond it.
						fD[vid + 3] = (relX * di1 + relZ * dj1) * xRangeTex + textureRange.X;
						fD[vid + 4] = (relX * di2 + relZ * dj2) * yRangeTex + textureRange.Y;

						// Sorted bounds are stored in every vertex whatever the corner order in
						// textureRange.
						fD[vid + 5] = xmin;
						fD[vid + 6] = ymin;
						fD[vid + 7] = xmax;
						fD[vid + 8] = ymax;

						// The packed colour goes into the tenth slot through the uint view of the
						// same memory.
						fDu[vid + 9] = color;

						vid += 10;

						// The same instance values are copied into every vertex.
						for (int i = 0; i < numInstDataSlots; ++i)
							fDu[vid + i] = instanceData[i];
						vid += numInstDataSlots;
					}
			}
			{
				int ii = 0;
				for (int z = 0; z < tilesZ; ++z)
					for (int x = 0; x < tilesX; ++x)
					{
						// Row-major indices: tl is (x,z), tr is (x+1,z), and bl and br sit one row
						// of tilesX + 1 below.
						ushort tl = (ushort)(z * (tilesX + 1) + x);
						ushort tr = (ushort)(tl + 1);
						ushort bl = (ushort)(tl + (tilesX + 1));
						ushort br = (ushort)(tr + (tilesX + 1));

						// Triangulate following the same flipping system as the terrain
						bool quadDivision = ((x + minTileIdxX) % 2) != ((z + minTileIdxZ) % 2);

						indices[ii++] = tl;
						indices[ii++] = tr;
						indices[ii++] = quadDivision ? br : bl;
						indices[ii++] = quadDivision ? tl : tr;
						indices[ii++] = br;
						indices[ii++] = bl;
					}

			}
			

		}
		
		/// <summary>
		/// Disposes the buffers and detaches the meshes but keeps the nodes and m_Tiles, so
		/// AfterDeviceReset can rebuild into the same nodes.
		/// </summary>
		protected void BeforeDeviceReset(IDevice device)
		{
			if (m_Tiles == null)
				return;
				
			for (int y = 0; y < m_Tiles.GetLength(1); ++y)
				for (int x = 0; x < m_Tiles.GetLength(0); ++x)
				{
					m_Tiles[x, y].m_IndexBuffer.Dispose();
					m_Tiles[x, y].m_IndexBuffer = null;
					m_Tiles[x, y].m_VertexBuffer.Dispose();
					m_Tiles[x, y].m_VertexBuffer = null;
					m_Tiles[x, y].m_GroundNode.SetDrawable(null);
				}
		}
		/// <summary>
		/// Rebuilds each block with the current offset and material.
		/// </summary>
		protected void AfterDeviceReset(IDevice device)
		{
			if (m_Tiles == null)
				return;

			for (int y = 0; y < m_Tiles.GetLength(1); ++y)
				for (int x = 0; x < m_Tiles.GetLength(0); ++x)
					GenerateTile(x, y);
		}

		/// <summary>
		/// Per-block resources, stored by value in m_Tiles and changed in place.
		/// </summary>
		private struct Tile
		{
			public IBuffer m_VertexBuffer;
			public IBuffer m_IndexBuffer;
			public DrawableNode m_GroundNode;

			/// <summary>
			/// Null checks let it run on blocks whose buffers BeforeDeviceReset already released;
			/// the node leaves the scene before the buffers are disposed.
			/// </summary>
			internal void DestroyVisuals()
			{
				if (m_GroundNode != null)
				{
					m_GroundNode.RemoveFromScene();
					m_GroundNode = null;
				}
				if (m_VertexBuffer != null)
				{
					m_VertexBuffer.Dispose();
					m_VertexBuffer = null;
				}
				if (m_IndexBuffer != null)
				{
					m_IndexBuffer.Dispose();
					m_IndexBuffer = null;
				}
			}
		}
	}
}
