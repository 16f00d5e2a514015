/*
 * Builds renderable terrain meshes and per-cell game data for square sectors of a tile map, and
 * also builds decal meshes that follow the same surface. FillSectorGeometry borrows a pooled
 * Instance. Its Init reads packed map words through ITerrainAccess, smooths heights and water with
 * a 4 × 4 cubic filter onto a grid of three sub-points per cell, picks ground types and normals,
 * and derives road tiles from extended-data bits. The Instance then writes unshared triangles into
 * the caller's vertex and index memory, computes height, normal, water, land-cover and placeholder
 * summaries, and goes back to the pool. The random table, road tables and pools are static, shared
 * by every generator, and can be released and rebuilt through the version-change methods.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Collections.Generic;

namespace Frontend.View
{
    public partial class TerrainGeneratorNew :SyraLin.Terrain.ITerrainSystem
	{
		#region Data

		/// <summary>
		/// Result of FillSectorGeometry for one sector. VertexDataSize is in bytes (vertex count
		/// times the 52-byte stride) and IndexCount is in ushorts. The per-cell arrays are
		/// row-major with index j * RegionSectorSize + i.
		/// </summary>
		public class SectorGeometryInfo
		{
			public int VertexDataSize;
			public int IndexCount;
			/// <summary>
			/// Built in sector-local space from (0, minHeight, 0). X and Z are not offset by the
			/// sector position, which matches the sector-local vertex positions.
			/// </summary>
			public SyraLin.Math.BoundingBox BoudingBox;

			// Game data
			public float[] m_Height;
			public SyraLin.Math.Vector3[] m_Orientation;
			/// <summary>
			/// Mean of the sub-point water bytes over the sector, scaled to the range 0 to 1.
			/// </summary>
			public float m_WaterFactor;
			/// <summary>
			/// Sixteen fractions, one per 4-bit land-cover code; together they sum to about 1.
			/// </summary>
			public float[] m_LandCoverFactor;
			/// <summary>
			/// One entry per cell. Cells that don't qualify keep the enum's default value.
			/// </summary>
			public GameStaticData.ERegionPlaceholderType[] m_PlaceHolders;
		}

        /// <summary>
        /// Forwards every query to the static world map held by the data manager and keeps no state
        /// of its own.
        /// </summary>
        public class WorldMapAccess : TerrainGeneratorNew.ITerrainAccess
        {
            public uint GetData(int x, int y)
            {
                return Frontend.Data.DataManager.StaticWorldMap.GetData(x, y);
            }

            public byte GetExtendedData(int x, int y)
            {
                return Frontend.Data.DataManager.StaticWorldMap.GetExtendedData(x, y);
            }

            public int GetWidth()
            {
                return Frontend.Data.DataManager.StaticWorldMap.Width;
            }

            public int GetHeight()
            {
                return Frontend.Data.DataManager.StaticWorldMap.Height;
            }
        }

        /// <summary>
        /// Source of the packed per-cell map words. As read here, bits 0–9 of GetData are a height
        /// level, bit 10 is a water flag and bits 11–14 are a land-cover code, while bit 0 of
        /// GetExtendedData feeds the road mask. Callers ask for cells up to three beyond a sector's
        /// edge, so at the map border the coordinates may be negative or past the width and height.
        /// </summary>
        public interface ITerrainAccess
        {
            uint GetData(int x, int y);
            byte GetExtendedData(int x, int y);
            int GetWidth();
            int GetHeight();
        }

        /// <summary>
        /// Pooled index arrays with a minimum size. ResetStaticData recreates them with 5000 and
        /// ReleaseStaticData sets them to null.
        /// </summary>
        static Stack<ushort[]> s_IndexBuffers = new Stack<ushort[]>();
        static int s_IndexBufferMinSize = 5000;
        static Stack<byte[]> s_VertexBuffers = new Stack<byte[]>();
        static int s_VertexBufferMinSize = 256000;

		/// <summary>
		/// Pool of reusable Instance objects, guarded by locking on the stack itself. After
		/// ReleaseStaticData sets it to null, AllocInstance and FreeInstance throw until
		/// ResetStaticData creates a new stack.
		/// </summary>
		static Stack<Instance> s_Instances = new Stack<Instance>();

		/// <summary>
		/// 1000 non-negative pseudo-random ints filled by the static constructor.
		/// GetRandomValueForPosition XORs two of them, so the same coordinates always give the same
		/// value.
		/// </summary>
		static int[] m_RandomValues = new int[1000];

		#endregion
		#region Methods

		/// <summary>
		/// Hashes a cell position to a repeatable non-negative int. Both coordinates are made
		/// non-negative and reduced modulo the table length, then the two entries are XORed; for
		/// example, x = -1234 and y = 5 read entries 234 and 5. Moving 1000 cells along either axis
		/// gives the same value, and swapping x and y does too.
		/// </summary>
		public static int GetRandomValueForPosition(int x, int y)
		{
			// With the old-version flag the sign fold below is skipped; see
			// GetRandomValueForPosition_Old.
			if (Version.UseOldVersion)
			{
				return GetRandomValueForPosition_Old(x, y);
			}
			
			x = x < 0 ? x * -1 : x;
			y = y < 0 ? y * -1 : y;
			int n = m_RandomValues[x % m_RandomValues.Length];
			n = n ^ m_RandomValues[y % m_RandomValues.Length];
			return n;
		}

        /// <summary>
        /// Fills the table from a fixed seed. ResetStaticData repeats these steps with the same
        /// seed, so the table it builds matches this one.
        /// </summary>
        static TerrainGeneratorNew()
        {
			m_RandomValues = new int[1000];
            Random rnd = new Random(372917739);
            for (int i = 0; i < m_RandomValues.Length; i++)
			{
				m_RandomValues[i] = rnd.Next();
			}
		}

		/// <summary>
		/// Fixed at (1,1,1); FillSectorGeometry reads it through Scale when sizing a sector's
		/// bounding box.
		/// </summary>
		SyraLin.Math.Vector3 m_Scale = new SyraLin.Math.Vector3(1,1,1);
        View m_View;
        ITerrainAccess m_Access;

        /// <summary>
        /// Creates the ground material and both data signatures on the view's device, then fills
        /// the land-cover translation table. Field initializers run first, so the material starts
        /// with the default height step of 1.
        /// </summary>
        public TerrainGeneratorNew(View view, ITerrainAccess access)
        {
            m_View = view;
            m_Access = access;

            CreateMaterial();
            CreateVertexLayout();

            // Laid out as four rows of four, index = row * 4 + column. Instance.Init indexes it
            // with the 4-bit land-cover code from bits 11–14 of the map word, so it must keep 16
            // entries. Entries 5 and 6 also serve as the slope and water overrides.
            m_GroundTypeTranslate = new byte[16];
            m_GroundTypeTranslate[0 + 0] = (byte)EGroundType.Ground_Sand;
            m_GroundTypeTranslate[0 + 1] = (byte)EGroundType.Ground_Mud;
            m_GroundTypeTranslate[0 + 2] = (byte)EGroundType.Ground_Gravel;
            m_GroundTypeTranslate[0 + 3] = (byte)EGroundType.Ground_Cobble;
            m_GroundTypeTranslate[4 + 0] = (byte)EGroundType.Ground_Dust;
            m_GroundTypeTranslate[4 + 1] = (byte)EGroundType.Ground_RoughDust;
            m_GroundTypeTranslate[4 + 2] = (byte)EGroundType.Ground_Asphalt;
            m_GroundTypeTranslate[4 + 3] = (byte)EGroundType.Ground_Concrete;
            m_GroundTypeTranslate[8 + 0] = (byte)EGroundType.Ground_Pebbles;
            m_GroundTypeTranslate[8 + 1] = (byte)EGroundType.Ground_Rocky;
            m_GroundTypeTranslate[8 + 2] = (byte)EGroundType.Ground_Rock;
            m_GroundTypeTranslate[8 + 3] = (byte)EGroundType.Ground_Boulders;
            m_GroundTypeTranslate[12 + 0] = (byte)EGroundType.Ground_Lava;
            m_GroundTypeTranslate[12 + 1] = (byte)EGroundType.Ground_VolcanicArt;
            m_GroundTypeTranslate[12 + 2] = (byte)EGroundType.Ground_VolcanicRock;
            m_GroundTypeTranslate[12 + 3] = (byte)EGroundType.Ground_VolcanicShard;
        }
		public SyraLin.Math.Vector3 Scale{ get{ return m_Scale ;}}
		SyraLin.Math.Vector2 m_BaseGridSize;
		public SyraLin.Math.Vector2 BaseGridSize
		{
			set{ m_BaseGridSize = value;}
		}
		/// <summary>
		/// World size of one map cell. Instance.Init divides X and Z by pointsPerGrid to space the
		/// sub-points.
		/// </summary>
		public SyraLin.Math.Vector3 GridSize
		{
			get{ return m_View.GridResolution; }
		}

		SyraLin.Draw.IMaterial m_TerrainMaterial;
		SyraLin.Display.IDataSignature m_TerrainVertexLayout;
        int m_TerrainVertexStride;
        SyraLin.Display.IDataSignature m_IndexLayout;
		/// <summary>
		/// Both signatures are created in the constructor through CreateVertexLayout, so they exist
		/// before any sector is filled.
		/// </summary>
		public SyraLin.Display.IDataSignature VertexDataSignature { get { return m_TerrainVertexLayout; } }
        public SyraLin.Display.IDataSignature IndexDataSignature { get { return m_IndexLayout; } }

        /// <summary>
        /// Produces one sector's mesh and game data. Init must run first, because every write and
        /// calculation reads the edge grid and road table it fills. The caller's buffers must hold
        /// VertexDataSize bytes and IndexCount ushorts; for a sector size of 8 that is 24 × 24
        /// sub-quads × 6 = 3456 vertices (179 712 bytes) and 3456 indices. The returned arrays are
        /// newly created, so nothing in the result refers to the pooled instance.
        /// </summary>
        public unsafe SectorGeometryInfo FillSectorGeometry(int x, int y, byte* pVertexData, ushort* pIndexData)
        {
            Instance instance = AllocInstance();
            instance.Init(this, x, y);
            SectorGeometryInfo sectorGeometryInfo = new SectorGeometryInfo();
            // WriteVertexData returns a vertex count; multiplying by the 52-byte stride gives
            // bytes.
            sectorGeometryInfo.VertexDataSize = instance.WriteVertexData(this, pVertexData) * m_TerrainVertexStride;
            sectorGeometryInfo.IndexCount = instance.WriteIndexData(this, pIndexData, pVertexData);

            // Game Data
            sectorGeometryInfo.m_Height = instance.CalculateGridHeight(out var minHeight, out var maxHeight);
            sectorGeometryInfo.m_Orientation = instance.CalculateGridOrientation();
            sectorGeometryInfo.m_WaterFactor = instance.CalculateWaterFactor();
            sectorGeometryInfo.m_LandCoverFactor = instance.CalculateLandCoverFactor();
            sectorGeometryInfo.m_PlaceHolders = instance.CalculatePlaceholders();

            // BoundingBox
            SyraLin.Math.Vector3 boundingBoxSize = new SyraLin.Math.Vector3(RegionView.RegionSectorSize * m_View.GridResolution.X * Scale.X, maxHeight, RegionView.RegionSectorSize * m_View.GridResolution.Z * Scale.Z);
            // The box starts at the lowest cell height. The second vector takes the sector's width
            // and depth (cells × cell size × scale), with maxHeight as its Y.
            SyraLin.Math.BoundingBox boundingBox = new SyraLin.Math.BoundingBox(new SyraLin.Math.Vector3(0, minHeight, 0), boundingBoxSize);
            sectorGeometryInfo.BoudingBox = boundingBox;
            // If an earlier step throws, this is skipped and the instance is not returned. A later
            // AllocInstance simply creates a new one when the pool is empty.
            FreeInstance(instance);
            return sectorGeometryInfo;
        }

		/// <summary>
		/// Creates the ground material on the scene's device and copies the current height step
		/// into it; later changes go through the HeightStep setter. Texture scale is 1/36 on both
		/// axes with zero offset.
		/// </summary>
		protected void CreateMaterial()
		{
			RegionNewGround material = (RegionNewGround)SyraLin.Draw.MaterialFactory.CreateMaterial(m_View.Scene.Device, "RegionNewGround");
			material.StepHeight = m_HeightStep;
			material.GroundTextureScaleAndOffset = new SyraLin.Math.Vector4(0.0f, 0.0f, 1.0f / 36.0f, 1.0f / 36.0f);
			m_TerrainMaterial = material;
		}
		
		/// <summary>
		/// Describes the 52-byte vertex that WriteVertexData writes as TerrainVertexRoads. The
		/// offsets are 0, 12, 20, 24, 28, 40 and 44 for position, texture coordinates, ground
		/// types, ground weights, normal, border and roads. Any change here needs the same change
		/// to that struct, whose Pack = 1 layout must match byte for byte.
		/// </summary>
		protected void CreateVertexLayout()
		{
			var vertexLayout = new SyraLin.Display.DataSignatureElement[7];
			int offset = 0;
			vertexLayout[0].Name = "POSITION";
			vertexLayout[0].Offset = offset;
			vertexLayout[0].Format = SyraLin.Display.Format.R32G32B32_Float;
			offset += 3 * 4;
			vertexLayout[1].Name = "TEXCOORDS";
			vertexLayout[1].Offset = offset;
			vertexLayout[1].Format = SyraLin.Display.Format.R32G32B32_Float;
			offset += 2 * 4;
			vertexLayout[2].Name = "GROUNDTYPE";
			vertexLayout[2].Offset = offset;
			vertexLayout[2].Format = SyraLin.Display.Format.R8G8B8A8_UInt;
			offset += 1 * 4;
			vertexLayout[3].Name = "GROUNDWEIGHT";
			vertexLayout[3].Offset = offset;
			vertexLayout[3].Format = SyraLin.Display.Format.R8G8B8A8_UNorm;
			offset += 1 * 4;
			vertexLayout[4].Name = "NORMAL";
			vertexLayout[4].Offset = offset;
			vertexLayout[4].Format = SyraLin.Display.Format.R32G32B32_Float;
			offset += 3 * 4;
			vertexLayout[5].Name = "BORDER";
			vertexLayout[5].Offset = offset;
			vertexLayout[5].Format = SyraLin.Display.Format.R8G8B8A8_UNorm;
			offset += 1 * 4;
			vertexLayout[6].Name = "ROADS";
			vertexLayout[6].Offset = offset;
			vertexLayout[6].Format = SyraLin.Display.Format.R32G32_Float;
			offset += 2 * 4;
			// The running offset ends at 52, which becomes the stride both for the signature and
			// for FillSectorGeometry's byte count.
			m_TerrainVertexStride = offset;
            m_TerrainVertexLayout = m_View.Scene.Device.CreateDataSignature(vertexLayout, m_TerrainVertexStride);

			var indexLayout = new SyraLin.Display.DataSignatureElement[1];
            indexLayout[0].Name = "Index";
            indexLayout[0].Offset = 0;
            indexLayout[0].Format = SyraLin.Display.Format.R16_UInt;
            m_IndexLayout = m_View.Scene.Device.CreateDataSignature(indexLayout, 2);
        }
		/// <summary>
		/// Hands out a pooled instance, or a new one when the pool is empty. The lock serializes
		/// pool access from concurrent callers; each instance is used by one caller between
		/// AllocInstance and FreeInstance.
		/// </summary>
		static Instance AllocInstance()
		{
			lock(s_Instances)
			{
				if (s_Instances.Count == 0)
				{
					return new Instance();
				}
				return s_Instances.Pop();
			}
		}
		/// <summary>
		/// Returns an instance for reuse. Its arrays keep the last sector's data until the next
		/// Init overwrites them.
		/// </summary>
		static void FreeInstance(Instance instance)
		{
			lock (s_Instances)
			{
				s_Instances.Push(instance);
			}
		}

		#endregion

		/// <summary>
		/// Box for the whole map starting at the origin. Width and depth are map cells times cell
		/// size, and the height is a fixed 1000 height steps.
		/// </summary>
		SyraLin.Math.BoundingBox SyraLin.Terrain.ITerrainSystem.GetBoundingBox()
		{
			SyraLin.Math.Vector3 boundingBoxSize = GridSize;
			return new SyraLin.Math.BoundingBox(new SyraLin.Math.Vector3(0,0,0), new SyraLin.Math.Vector3(m_Access.GetWidth() * boundingBoxSize.X, 1000 * HeightStep, m_Access.GetHeight() * boundingBoxSize.Z));
		}
		/// <summary>
		/// Builds a decal mesh that follows the terrain: a grid with three vertices per map cell
		/// covering the axis-aligned bounds of the four corners. Heights come from the same cubic
		/// filter over the map's height levels. Texture coordinates map p1, p2 and p3 onto the
		/// texture range. Each vertex holds ten 4-byte values (position, uv, range limits, color)
		/// followed by up to maxInstanceDataSlots copied instance words. Indices are 16-bit, so the
		/// vertex count must stay at or below 65 536.
		/// </summary>
		void SyraLin.Terrain.ITerrainSystem.GenerateDecal(SyraLin.Math.Vector2 p1, SyraLin.Math.Vector2 p2, SyraLin.Math.Vector2 p3, SyraLin.Math.Vector2 p4, SyraLin.Math.Vector4 textureRange, uint color, uint[] instanceData, int maxInstanceDataSlots, out byte[] vertices, out ushort[] indices)
		{
			vertices = null;
			indices = null;

			// Sorted corners of the texture range. Every vertex stores them as limits, whatever
			// order textureRange uses.
			float s1 = Math.Min(textureRange.X, textureRange.Z);
			float t1 = Math.Min(textureRange.Y, textureRange.W);
			float s2 = Math.Max(textureRange.X, textureRange.Z);
			float t2 = Math.Max(textureRange.Y, textureRange.W);

			// Calculate Size
			var minPoint = SyraLin.Math.Vector2.Min(SyraLin.Math.Vector2.Min(p1, p2), SyraLin.Math.Vector2.Min(p3, p4));
			var maxPoint = SyraLin.Math.Vector2.Max(SyraLin.Math.Vector2.Max(p1, p2), SyraLin.Math.Vector2.Max(p3, p4));

			// Signed texture extents; a reversed range (Z < X) mirrors the mapping. The bounds
			// above are the only place p4 is used.
			float tsx = textureRange.Z - textureRange.X;
			float tsy = textureRange.W - textureRange.Y;

			// Inverse of matrix.
			float x1 = minPoint.X;
			float y1 = minPoint.Y;
			float x2 = maxPoint.X;
			float y2 = maxPoint.Y;
			// a, b, c and d form the inverse of the 2 × 2 matrix whose columns are p2 - p1 and p3
			// - p1. A point's offset from p1 therefore maps to (u, v), with p1 → (0,0), p2 → (1,0)
			// and p3 → (0,1). For example, p1 = (0,0), p2 = (4,0) and p3 = (0,2) give det = 8, a =
			// 0.25, b = c = 0 and d = 0.5, so (2,1) maps to (0.5, 0.5). Collinear p1, p2 and p3
			// give det = 0 and infinite or NaN coordinates.
			float det = ((p2.X - p1.X) * (p3.Y - p1.Y) - (p3.X - p1.X) * (p2.Y - p1.Y));
			float a = (p3.Y - p1.Y) / det;
			float b = -(p3.X - p1.X) / det;
			float c = -(p2.Y - p1.Y) / det;
			float d = (p2.X - p1.X) / det;

			// Calculate itterator
			float nx = m_View.GridResolution.X / 3.0f;
			float ny = m_View.GridResolution.Z / 3.0f;
			int xstart = (int)Math.Floor(x1 / nx);
			int xend = (int)Math.Ceiling(x2 / nx);
			int ystart = (int)Math.Floor(y1 / ny);
			int yend = (int)Math.Ceiling(y2 / ny);
			int csx = xend - xstart;
			int csy = yend - ystart;
			// Each direction has one more vertex than squares, and each square takes six indices.
			int vertextCount = (csx + 1) * (csy + 1);
			int indexCount = csx * csy * 2 * 3;

			// Get instance data
			int instDataLength = Math.Min(maxInstanceDataSlots, instanceData != null ? instanceData.Length : 0);

			// Allocate buffers
			vertices = new byte[(vertextCount) * (10 * 4 + instDataLength * 4)];
			// The byte buffer above holds (10 + instDataLength) × 4 bytes per vertex, matching the
			// ten values plus instance words written below.
			indices = new ushort[(indexCount)]; // 2 * 3 vertices per block

			// Get terrain heights
			int txs = (int)Math.Floor(x1 / m_View.GridResolution.X);
			int txe = (int)Math.Ceiling(x2 / m_View.GridResolution.X);
			int tys = (int)Math.Floor(y1 / m_View.GridResolution.Z);
			int tye = (int)Math.Ceiling(y2 / m_View.GridResolution.Z);
			int ttsx = txe - txs;
			int ttsy = tye - tys;
			// grids[i, j] holds cell (txs + i - 3, tys + j - 3). The filter reads indices ix to ix
			// + 3 with ix from 1 to ttsx + 1, which stays inside the ttsx + 5 columns.
			var grids = new float[ttsx + 5, ttsy + 5];
			for (int j = 0; j < ttsy + 5; j++)
			{
				for (int i = 0; i < ttsx + 5; i++)
				{
					uint data = m_Access.GetData(txs + i - 3, tys + j - 3);
					// Same height decoding as Instance.Init: the low 10 bits times 10, minus 200,
					// so a raw 25 gives 50. These values skip Init's layer rounding, and the water
					// and land-cover bits are ignored.
					grids[i, j] = (short)((data & 0x3FF) * 10) - 200/*meta version*/;
				}
			}
			// Sub-vertex offset of xstart from the first whole cell. i - xstart + hgdx equals i -
			// 3 * txs, the vertex index counted from that cell's corner.
			int hgdx = xstart - txs * 3;
			int hgdy = ystart - tys * 3;

			unsafe
			{
				fixed (byte* pData = vertices)
				{
					float* pSingle = (float*)pData;
					uint* pUint = (uint*)pData;

					// Create vertex buffer
					int to = 0;
					// One vertex step in cell units.
					float heightI = 1 / 3.0f;
					for (int j = ystart; j <= yend; j++)
					{
						for (int i = xstart; i <= xend; i++)
						{
							// World position of the vertex. Vertex index 3 * txs lands exactly on
							// the corner of cell txs.
							float _x = i * nx;
							float _z = j * ny;

							// Calculate positian
							SyraLin.Math.Vector2 p = new SyraLin.Math.Vector2(0.5f + heightI * (i - xstart + hgdx), 0.5f + heightI * (j - ystart + hgdy));
							float px = (float)Math.Floor(p.X - 0.5f);
							float py = (float)Math.Floor(p.Y - 0.5f);
							SyraLin.Math.Vector2 t = new SyraLin.Math.Vector2(Math.Abs(p.X - px), Math.Abs(p.Y - py));
							SyraLin.Math.Vector2 tSq = t * t;
							SyraLin.Math.Vector2 t3 = tSq * t;
							SyraLin.Math.Vector2 c0 = tSq - 0.5f * (t3 + t);
							SyraLin.Math.Vector2 c1 = 1.5f * t3 - 2.5f * tSq + SyraLin.Math.Vector2.One;
							SyraLin.Math.Vector2 c2 = 0.5f * (t3 - tSq);
							SyraLin.Math.Vector2 c3 = SyraLin.Math.Vector2.One - c0 - c1 - c2;

							int ix = (int)px + 1;
							int iy = (int)py + 1;
							float h =
								grids[ix + 0, iy + 0] * c0.X * c0.Y + grids[ix + 1, iy + 0] * c1.X * c0.Y + grids[ix + 2, iy + 0] * c3.X * c0.Y + grids[ix + 3, iy + 0] * c2.X * c0.Y +
								grids[ix + 0, iy + 1] * c0.X * c1.Y + grids[ix + 1, iy + 1] * c1.X * c1.Y + grids[ix + 2, iy + 1] * c3.X * c1.Y + grids[ix + 3, iy + 1] * c2.X * c1.Y +
								grids[ix + 0, iy + 2] * c0.X * c3.Y + grids[ix + 1, iy + 2] * c1.X * c3.Y + grids[ix + 2, iy + 2] * c3.X * c3.Y + grids[ix + 3, iy + 2] * c2.X * c3.Y +
								grids[ix + 0, iy + 3] * c0.X * c2.Y + grids[ix + 1, iy + 3] * c1.X * c2.Y + grids[ix + 2, iy + 3] * c3.X * c2.Y + grids[ix + 3, iy + 3] * c2.X * c2.Y;


							// Position
							pSingle[to + 0] = _x;
							// Raised by 10 height units above the filtered surface, then scaled by
							// HeightStep.
							pSingle[to + 1] = (h + 10) * HeightStep;
							pSingle[to + 2] = _z;

							// texture
							float rx = _x - p1.X;
							float rz = _z - p1.Y;
							// u and v from the inverse matrix, stretched across the texture range:
							// p1 lands on (X, Y), p2 on (Z, Y) and p3 on (X, W).
							pSingle[to + 3] = (rx * a + rz * b) * tsx + textureRange.X;
							pSingle[to + 4] = (rx * c + rz * d) * tsy + textureRange.Y;

							// limits
							pSingle[to + 5] = s1;
							pSingle[to + 6] = t1;
							pSingle[to + 7] = s2;
							pSingle[to + 8] = t2;

							// color
							pUint[to + 9] = color;

							// to counts 4-byte slots, not bytes: ten fixed values, then the
							// instance words.
							to += 10;

							// instance data
							for (int k = 0; k < instDataLength; k++)
							{
								pUint[to + k] = instanceData[k];
							}
							to += instDataLength;
						}
					}
				}
			}

			// Create index buffer
			int ti = 0;
			for (int j = 0; j < csy; j++)
			{
				for (int i = 0; i < csx; i++)
				{
					// Quad corners: i0 is top-left, i1 is to its right, i2 is one row down and i3
					// is diagonal. Rows hold csx + 1 vertices.
					ushort i0 = (ushort)(j * (csx + 1) + i + 0);
					ushort i1 = (ushort)(i0 + 1);
					ushort i2 = (ushort)(i0 + csx + 1);
					ushort i3 = (ushort)(i1 + csx + 1);
					// The diagonal alternates in a checkerboard keyed to the absolute vertex
					// position (i + xstart, j + ystart), so a square's split does not depend on
					// where the decal starts. Without flip the triangles are (i0, i2, i1) and (i1,
					// i2, i3), sharing the i1–i2 diagonal. With flip they are (i0, i3, i1) and
					// (i0, i2, i3), sharing i0–i3.
					bool flip = ((i + xstart) % 2 != (j + ystart) % 2);
					indices[ti + 0] = i0;
					indices[ti + 1] = flip ? i3 : i2;
					indices[ti + 2] = i1;
					indices[ti + 3] = flip ? i0 : i1;
					indices[ti + 4] = i2;
					indices[ti + 5] = i3;
					ti += 6;
				}
			}
		}

        #region Generate Vertex Data
        /// <summary>
        /// One sub-point of a sector's edge grid. Point is sector-local, with Y already scaled by
        /// HeightStep. Init zeroes PointRnd, and it is added to X and Z when vertices are written.
        /// Water and HeightWeight are 0–255 bytes from the filtered fields.
        /// </summary>
        struct EdgeData
        {
            public SyraLin.Math.Vector3 Point;
            public SyraLin.Math.Vector3 Nrm;
            public byte GroundType;
            public byte HeightWeight;
            public byte Water;
			public SyraLin.Math.Vector2 PointRnd;
        }

        /// <summary>
        /// Memory image of one vertex as written into the caller's buffer: 52 bytes with Pack = 1,
        /// laid out field for field like CreateVertexLayout (GT0–GT3 at 20, GW0–GW3 at 24, NX at
        /// 28, BS–R2 at 40, RoadsS at 44).
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        struct TerrainVertexRoads
        {
            public float X;
            public float Y;
            public float Z;
            public float S;
            public float T;
            public byte GT0;
            public byte GT1;
            public byte GT2;
            public byte GT3;
            public byte GW0;
            public byte GW1;
            public byte GW2;
            public byte GW3;
            public float NX;
            public float NY;
            public float NZ;
            public byte BS;
            public byte BT;
            public byte R1;
            public byte R2;
            public float RoadsS;
            public float RoadsT;
        }

        internal partial class Instance
        {
            SyraLin.Math.Base.RandomMarsagliaMWC s_RandomGenerator = new SyraLin.Math.Base.RandomMarsagliaMWC();

            /// <summary>
            /// Sub-points per cell along each axis, set to 3 by InitStaticData. Array sizes in the
            /// constructor and every loop depend on it; an instance created while it is 0 gets a 3
            /// × 3 edge grid.
            /// </summary>
            static int pointsPerGrid;
            /// <summary>
            /// Side is RegionSectorSize * pointsPerGrid + 3. Indices 1 and side - 2 are the
            /// sector's two edges. Indices 0 and side - 1 exist only so those edges can get
            /// normals.
            /// </summary>
            EdgeData[,] m_Edges;
			/// <summary>
			/// Road tile per cell, row-major j * RegionSectorSize + i. The low byte is the tile
			/// number, and bits 8–10 choose one of the eight stepping cases in WriteVertexData. A
			/// value of 0xFFFF is handled separately and gives every vertex of that cell road
			/// coordinates (1, 1).
			/// </summary>
			ushort[] m_Roads;
			/// <summary>
			/// Per-cell fields with a 3-cell margin on each side. Init reads map cell x *
			/// RegionSectorSize - 3 + i into slot i, so slot 3 is the sector's first cell.
			/// </summary>
			private float[,] m_HeightLevels = new float[RegionView.RegionSectorSize + 6, RegionView.RegionSectorSize + 6];
			private float[,] m_Water = new float[RegionView.RegionSectorSize + 6, RegionView.RegionSectorSize + 6];
			private float[,] m_HeightWeights = new float[RegionView.RegionSectorSize + 6, RegionView.RegionSectorSize + 6];
			private byte[,] m_LandCover = new byte[RegionView.RegionSectorSize + 6, RegionView.RegionSectorSize + 6];
			private byte[,] m_ExtData = new byte[RegionView.RegionSectorSize + 6, RegionView.RegionSectorSize + 6];
            /// <summary>
            /// Height quantum for Init's rounding of positive levels; InitStaticData sets it to
            /// 1.0.
            /// </summary>
            static float Layerheight;
			/// <summary>
			/// 512 entries, indexed by the 9-bit road neighbourhood built at the end of Init.
			/// </summary>
			static ushort[] roadmask;
			/// <summary>
			/// roadReplace[n] lists the tiles that may replace tile n, with n itself first.
			/// roadReplace3s and roadReplace2s hold first tiles of three- and two-cell runs, which
			/// then take consecutive numbers.
			/// </summary>
			static byte[][] roadReplace;
			static byte[] roadReplace3s;
			static byte[] roadReplace2s;
            /// <summary>
            /// World offset of the sector's corner. It is added only when computing ground texture
            /// coordinates, so texture repeats continue across sector seams while positions stay
            /// local.
            /// </summary>
            float m_XOffset;
            float m_ZOffset;

			static Instance()
			{
				// The old build fills the same road tables.
				if (Version.UseOldVersion)
				{
					InitStaticData();
					return;
				}

				InitStaticData();
			}

			/// <summary>
			/// Fills the road tables (the static constructor and a version change run it).
			/// </summary>
			public static void InitStaticData()
			{
				// Three sub-points per cell per axis. The divisor of 16 in CalculateGridHeight
				// assumes this value.
				pointsPerGrid = 3;
				Layerheight = 1.0f;
				roadmask = new ushort[]
				{
					65535, 65535, 65535, 65535, 65535, 65535, 65535, 65535, 65535, 65535, 16, 65535, 65535, 65535, 16, 65535,
					65535, 65535, 784, 784, 65535, 65535, 65535, 65535, 65535, 65535, 15, 784, 65535, 65535, 16, 65535,
					65535, 65535, 65535, 65535, 65535, 65535, 65535, 65535, 65535, 65535, 16, 65535, 65535, 65535, 16, 65535,
					65535, 65535, 784, 784, 65535, 65535, 65535, 65535, 65535, 65535, 15, 784, 65535, 65535, 16, 65535,
					65535, 65535, 65535, 65535, 65535, 65535, 65535, 65535, 1040, 1040, 271, 1040, 1040, 1040, 271, 1040,
					528, 528, 1551, 1551, 528, 528, 528, 528, 1039, 1039, 13, 526, 1039, 1039, 1038, 1039,
					65535, 65535, 65535, 65535, 65535, 65535, 65535, 65535, 65535, 65535, 16, 65535, 65535, 65535, 16, 65535,
					528, 528, 1551, 1551, 528, 528, 528, 528, 528, 528, 782, 1551, 528, 528, 17, 528,
					65535, 65535, 65535, 65535, 65535, 65535, 65535, 65535, 65535, 65535, 16, 65535, 65535, 65535, 16, 65535,
					65535, 65535, 784, 784, 65535, 65535, 65535, 65535, 65535, 65535, 15, 784, 65535, 65535, 16, 65535,
					65535, 65535, 65535, 65535, 65535, 65535, 65535, 65535, 65535, 65535, 16, 65535, 65535, 65535, 16, 65535,
					65535, 65535, 784, 784, 65535, 65535, 65535, 65535, 65535, 65535, 15, 784, 65535, 65535, 16, 65535,
					65535, 65535, 65535, 65535, 65535, 65535, 65535, 65535, 1040, 1040, 271, 1040, 1040, 1040, 271, 1040,
					65535, 65535, 784, 784, 65535, 65535, 65535, 65535, 1040, 1040, 14, 785, 1040, 1040, 271, 1040,
					65535, 65535, 65535, 65535, 65535, 65535, 65535, 65535, 65535, 65535, 16, 65535, 65535, 65535, 16, 65535,
					65535, 65535, 784, 784, 65535, 65535, 65535, 65535, 65535, 65535, 15, 784, 65535, 65535, 16, 65535,
					65535, 1792, 769, 769, 1280, 770, 1, 769, 1793, 257, 1795, 1795, 4, 4, 1795, 1795,
					1537, 772, 1283, 1283, 1537, 772, 1283, 1283, 5, 5, 774, 774, 5, 5, 6, 774,
					1024, 1794, 1796, 1796, 1799, 1800, 1796, 1796, 1793, 1793, 3, 3, 4, 4, 1795, 1795,
					516, 1033, 1546, 1546, 516, 1033, 1546, 1546, 5, 5, 774, 774, 5, 5, 774, 774,
					1025, 260, 1797, 1797, 1540, 1801, 1797, 1797, 1027, 1027, 1798, 262, 1802, 522, 262, 262,
					1539, 1290, 1542, 1542, 515, 1034, 1542, 1542, 1030, 518, 1803, 1547, 1030, 1030, 1035, 1035,
					513, 260, 1797, 1797, 1540, 1289, 1797, 1797, 1027, 1027, 1798, 1798, 1802, 522, 262, 262,
					1539, 1290, 1286, 1542, 1539, 1290, 1286, 1542, 518, 518, 1291, 1547, 1030, 518, 1291, 1547,
					1536, 1287, 1284, 1284, 1538, 1288, 1284, 1284, 1028, 1028, 778, 778, 777, 521, 266, 266,
					1281, 772, 771, 1283, 1537, 772, 771, 1283, 5, 5, 6, 6, 5, 5, 6, 6,
					1026, 1032, 1545, 1545, 1544, 1804, 265, 1545, 1028, 1028, 778, 778, 777, 777, 778, 778,
					516, 9, 10, 1546, 516, 1033, 10, 1546, 5, 5, 774, 774, 5, 5, 6, 774,
					1025, 260, 1797, 1797, 1540, 1801, 1797, 1797, 259, 1027, 1798, 1798, 1802, 1802, 1798, 262,
					1539, 1290, 1286, 1542, 515, 1034, 1542, 1542, 1030, 518, 1803, 1803, 1030, 1030, 1803, 1035,
					1025, 260, 1797, 1797, 1540, 1801, 1797, 1797, 259, 1027, 1798, 1798, 1802, 1802, 1798, 1798,
					1539, 1290, 1286, 1286, 1539, 1290, 1286, 1542, 1030, 518, 779, 1291, 1030, 1030, 1803, 1803
				};

				roadReplace = new byte[13][];
				roadReplace[0] = new byte[] { 0, 22 };
				roadReplace[1] = new byte[] { 1, 23 };
				roadReplace[2] = new byte[] { 2, 18, 57 };
				roadReplace[3] = new byte[] { 3, 56, 63 };
				roadReplace[4] = new byte[] { 4, 35, 42 };
				roadReplace[5] = new byte[] { 5, 32, 38 };
				roadReplace[6] = new byte[] { 6, 24, 29 };
				roadReplace[7] = new byte[] { 7, 36, 40, 61 };
				roadReplace[8] = new byte[] { 8, 37 };
				roadReplace[9] = new byte[] { 9, 25 };
				roadReplace[10] = new byte[] { 10, 45 };
				roadReplace[11] = new byte[] { 11, 50 };
				roadReplace[12] = new byte[] { 12, 28 };
				roadReplace3s = new byte[] { 19, 51, 58 };
				roadReplace2s = new byte[] { 30, 43, 48 };
			}

			/// <summary>
			/// Sizes the arrays from RegionSectorSize and the current pointsPerGrid. Pooled
			/// instances keep these sizes, so they must still fit when Init runs later.
			/// </summary>
			public Instance()
            {
                int side = RegionView.RegionSectorSize * pointsPerGrid + 1 + 2;
                m_Edges = new EdgeData[side, side];
				m_Roads = new ushort[RegionView.RegionSectorSize * RegionView.RegionSectorSize];
			}

			/// <summary>
			/// Loads one sector into the instance in a fixed order, and each step reads what the
			/// earlier ones wrote. First map cells go into the margin fields, then filtered
			/// sub-point heights and water are computed. Next comes majority land cover translated
			/// to ground types, then slope and water overrides with normals, and finally the road
			/// table and its replacements. x and y are sector coordinates; pxoffset sits two cells
			/// before the sector, and the reads subtract one more.
			/// </summary>
			public void Init(TerrainGeneratorNew generator, int x, int y)
			{
				int pxoffset = x * RegionView.RegionSectorSize - 2;
				int pyoffset = y * RegionView.RegionSectorSize - 2;
				m_XOffset = x * RegionView.RegionSectorSize * generator.m_View.GridResolution.X;
				m_ZOffset = y * RegionView.RegionSectorSize * generator.m_View.GridResolution.Z;

				// Load grid
				var access = generator.m_Access;
				// Decodes each map word: height = low 10 bits × 10 - 200 (a raw 25 gives 50),
				// water = bit 10 and land cover = bits 11–14.
				for (int j = 0; j < RegionView.RegionSectorSize + 6; j++)
				{
					for (int i = 0; i < RegionView.RegionSectorSize + 6; i++)
					{
						m_ExtData[i, j] = access.GetExtendedData(pxoffset + i - 1, pyoffset + j - 1);
						uint ld = access.GetData(pxoffset + i - 1, pyoffset + j - 1);
						m_HeightLevels[i, j] = (short)((ld & 0x3fF) * 10) - 200/*meta version*/;
						m_Water[i, j] = ((ld & 0x400) != 0) ? 1 : 0;
						// Positive heights are floored to a multiple of Layerheight but never drop
						// to 0; zero and negative heights are kept as read.
						if (m_HeightLevels[i, j] > 0)
						{
							m_HeightLevels[i, j] = (float)Math.Floor(m_HeightLevels[i, j] / Layerheight);
							m_HeightLevels[i, j] = m_HeightLevels[i, j] == 0 ? 1 : m_HeightLevels[i, j];
							m_HeightLevels[i, j] *= Layerheight;
						}
						m_HeightWeights[i, j] = 0;

						byte lc = (byte)((ld >> 11) & 0xF);
						m_LandCover[i, j] = lc;
					}
				}

				// Create edges
				int side = RegionView.RegionSectorSize * pointsPerGrid + 1 + 2;
				// Sub-point spacing: a third of a cell when pointsPerGrid is 3.
				float dx = generator.GridSize.X / pointsPerGrid;
				float dy = generator.GridSize.Z / pointsPerGrid;
				float si = 1.0f / pointsPerGrid;
				for (int j = 0; j < side; j++)
				{
					for (int i = 0; i < side; i++)
					{
						// Calculate positian
						SyraLin.Math.Vector2 p = new SyraLin.Math.Vector2(0.5f + si * (i - 1), 0.5f + si * (j - 1));
						// Same Catmull-Rom filter as GenerateDecal. For edge i = 1, p = 0.5, px =
						// 0, ix = 1 and t = 0.5, so the height is the midpoint of slots 2 and 3,
						// the corner between the sector's first cell and the one before it. Across
						// one cell, t steps through 0.5, 0.833 and 1.167 before px advances.
						float px = (float)Math.Floor(p.X - 0.5f);
						float py = (float)Math.Floor(p.Y - 0.5f);
						SyraLin.Math.Vector2 t = new SyraLin.Math.Vector2(Math.Abs(p.X - px), Math.Abs(p.Y - py));
						SyraLin.Math.Vector2 t2 = t * t;
						SyraLin.Math.Vector2 t3 = t2 * t;
						SyraLin.Math.Vector2 c0 = t2 - 0.5f * (t3 + t);
						SyraLin.Math.Vector2 c1 = 1.5f * t3 - 2.5f * t2 + SyraLin.Math.Vector2.One;
						SyraLin.Math.Vector2 c2 = 0.5f * (t3 - t2);						
						SyraLin.Math.Vector2 c3 = SyraLin.Math.Vector2.One - c0 - c1 - c2;

						int ix = (int)px + 1;
						int iy = (int)py + 1;

						float h = 
							m_HeightLevels[ix + 0, iy + 0] * c0.X * c0.Y + m_HeightLevels[ix + 1, iy + 0] * c1.X * c0.Y + m_HeightLevels[ix + 2, iy + 0] * c3.X * c0.Y + m_HeightLevels[ix + 3, iy + 0] * c2.X * c0.Y +
							m_HeightLevels[ix + 0, iy + 1] * c0.X * c1.Y + m_HeightLevels[ix + 1, iy + 1] * c1.X * c1.Y + m_HeightLevels[ix + 2, iy + 1] * c3.X * c1.Y + m_HeightLevels[ix + 3, iy + 1] * c2.X * c1.Y +
							m_HeightLevels[ix + 0, iy + 2] * c0.X * c3.Y + m_HeightLevels[ix + 1, iy + 2] * c1.X * c3.Y + m_HeightLevels[ix + 2, iy + 2] * c3.X * c3.Y + m_HeightLevels[ix + 3, iy + 2] * c2.X * c3.Y +
							m_HeightLevels[ix + 0, iy + 3] * c0.X * c2.Y + m_HeightLevels[ix + 1, iy + 3] * c1.X * c2.Y + m_HeightLevels[ix + 2, iy + 3] * c3.X * c2.Y + m_HeightLevels[ix + 3, iy + 3] * c2.X * c2.Y;
						// The offset is zero here, so written vertex positions equal Point.
						m_Edges[i, j].PointRnd.X = 0.0f;
						m_Edges[i, j].PointRnd.Y = 0.0f;

						// Positions are sector-local: edge 1 sits at 0 and edge side - 2 at the
						// sector's far side.
						m_Edges[i, j].Point.X = (i - 1) * dx;
						m_Edges[i, j].Point.Y = h * generator.HeightStep;
						m_Edges[i, j].Point.Z = (j - 1) * dy;

						float w = m_Water[ix + 0, iy + 0] * c0.X * c0.Y + m_Water[ix + 1, iy + 0] * c1.X * c0.Y + m_Water[ix + 2, iy + 0] * c3.X * c0.Y + m_Water[ix + 3, iy + 0] * c2.X * c0.Y +
							m_Water[ix + 0, iy + 1] * c0.X * c1.Y + m_Water[ix + 1, iy + 1] * c1.X * c1.Y + m_Water[ix + 2, iy + 1] * c3.X * c1.Y + m_Water[ix + 3, iy + 1] * c2.X * c1.Y +
							m_Water[ix + 0, iy + 2] * c0.X * c3.Y + m_Water[ix + 1, iy + 2] * c1.X * c3.Y + m_Water[ix + 2, iy + 2] * c3.X * c3.Y + m_Water[ix + 3, iy + 2] * c2.X * c3.Y +
							m_Water[ix + 0, iy + 3] * c0.X * c2.Y + m_Water[ix + 1, iy + 3] * c1.X * c2.Y + m_Water[ix + 2, iy + 3] * c3.X * c2.Y + m_Water[ix + 3, iy + 3] * c2.X * c2.Y;
						// The negative filter weights can push the result outside 0 to 1, so it is
						// clamped before scaling to a byte. For example, a sub-point midway
						// between a water cell and a dry cell, with water before and dry after,
						// gives 0.5 and so 127.
						int wih = (int)(w * 255);
						wih = (wih < 0) ? 0 : wih;
						wih = (wih > 255) ? 255 : wih;
						m_Edges[i, j].Water = (byte)wih;


						float hw =
							m_HeightWeights[ix + 0, iy + 0] * c0.X * c0.Y + m_HeightWeights[ix + 1, iy + 0] * c1.X * c0.Y + m_HeightWeights[ix + 2, iy + 0] * c3.X * c0.Y + m_HeightWeights[ix + 3, iy + 0] * c2.X * c0.Y +
							m_HeightWeights[ix + 0, iy + 1] * c0.X * c1.Y + m_HeightWeights[ix + 1, iy + 1] * c1.X * c1.Y + m_HeightWeights[ix + 2, iy + 1] * c3.X * c1.Y + m_HeightWeights[ix + 3, iy + 1] * c2.X * c1.Y +
							m_HeightWeights[ix + 0, iy + 2] * c0.X * c3.Y + m_HeightWeights[ix + 1, iy + 2] * c1.X * c3.Y + m_HeightWeights[ix + 2, iy + 2] * c3.X * c3.Y + m_HeightWeights[ix + 3, iy + 2] * c2.X * c3.Y +
							m_HeightWeights[ix + 0, iy + 3] * c0.X * c2.Y + m_HeightWeights[ix + 1, iy + 3] * c1.X * c2.Y + m_HeightWeights[ix + 2, iy + 3] * c3.X * c2.Y + m_HeightWeights[ix + 3, iy + 3] * c2.X * c2.Y;
						m_Edges[i, j].HeightWeight = (byte)Math.Max(0, Math.Min(255, (int)(hw * 255)));
					}
				}

				// 30 × 30 land-cover grid at sub-point resolution, where 255 means no data. The
				// loop below fills a 10 × 10 block of cells starting one cell before the sector,
				// three slots per cell per axis.
				byte[,] dmdbls = new byte[30, 30];
				for (int k = 0; k < dmdbls.GetLength(1); k++)
				{
					for (int l = 0; l < dmdbls.GetLength(0); l++)
					{
						dmdbls[l, k] = 255;
					}
				}

				for (int j = 0; j < 10; j++)
				{
					for (int i = 0; i < 10; i++)
					{
						uint ld = access.GetData(pxoffset + j + 1, pyoffset + i + 1);
						byte lc = (byte)((ld >> 11) & 0xF);
						for (int a = 0; a < pointsPerGrid; a++)
						{
							for (int n = 0; n < pointsPerGrid; n++)
							{
								dmdbls[j * pointsPerGrid + a, i * pointsPerGrid + n] = lc;
							}
						}
					}
				}

				// Each edge takes the most frequent land-cover code in the 3 × 3 slots around
				// dmdbls[i + 1, j + 1], ignoring 255, and that code is translated to a ground
				// type. Only a strictly larger count replaces the choice, so ties go to the lower
				// code. For example, four slots of code 2 and five of code 7 give 7.
				for (int j = 0; j < m_Edges.GetLength(1); j++)
				{
					for (int i = 0; i < m_Edges.GetLength(0); i++)
					{
						byte cdmdb = dmdbls[i + 1, j + 1];
						int[] dmcount = new int[20];
						for (int k = -1; k < 2; k++)
						{
							for (int l = -1; l < 2; l++)
							{
								var nx = i + k + 1;
								var ny = j + l + 1;
								if (nx >= 0 && nx < dmdbls.GetLength(0) && ny >= 0 && ny < dmdbls.GetLength(1))
								{
									if (dmdbls[nx, ny] != 255)
									{
										dmcount[dmdbls[nx, ny]]++;
									}
								}
							}
						}
						int maxcount = 0;
						for (int l = 0; l < dmcount.Length; l++)
						{
							if (dmcount[l] > maxcount)
							{
								maxcount = dmcount[l];
								cdmdb = (byte)l;
							}
						}
						m_Edges[i, j].GroundType = generator.m_GroundTypeTranslate[cdmdb];
					}
				}

				// Entries 5 and 6 of the translation table serve as the steep-slope and water
				// ground types.
				byte rockgt = generator.m_GroundTypeTranslate[5];
				byte watergt = generator.m_GroundTypeTranslate[6];
				// Border edges are skipped because they lack four neighbours. Their normals are
				// never read, since the vertex writer and the game-data methods stay within
				// indices 1 to side - 2.
				for (int j = 1; j < m_Edges.GetLength(1) - 1; j++)
				{
					for (int i = 1; i < m_Edges.GetLength(0) - 1; i++)
					{
						float dh1 = Math.Abs(m_Edges[i, j].Point.Y - m_Edges[i, j-1].Point.Y);
						float dh2 = Math.Abs(m_Edges[i, j].Point.Y - m_Edges[i, j+1].Point.Y);
						float dh3 = Math.Abs(m_Edges[i, j].Point.Y - m_Edges[i-1, j].Point.Y);
						float dh4 = Math.Abs(m_Edges[i, j].Point.Y - m_Edges[i+1, j].Point.Y);
						float dh = Math.Max(Math.Max(dh1, dh2), Math.Max(dh3, dh4));
						// A rise of 0.45 or more, already scaled by HeightStep, to any of the four
						// neighbours selects the slope type. Water is tested afterwards, so it
						// wins when both apply.
						if (dh >= 0.45f)
						{
							m_Edges[i, j].GroundType = rockgt;
						}
						if (m_Edges[i, j].Water > 0)
						{
							m_Edges[i, j].GroundType = watergt;
						}

						m_Edges[i, j].Nrm = CalculateNormal(ref m_Edges[i, j].Point, ref m_Edges[i, j - 1].Point, ref m_Edges[i, j + 1].Point, ref m_Edges[i - 1, j].Point, ref m_Edges[i + 1, j].Point);
					}
				}

				// Packs bit 0 of the extended data of the cell and its eight neighbours into a
				// 9-bit index. Bits 0–2 are row j - 1 from i - 1 to i + 1, bits 3 and 4 are i - 1
				// and i + 1 on row j, bits 5–7 are row j + 1, and bit 8 is the cell itself. For
				// example, the cell plus its i + 1 neighbour gives 256 + 16 = 272.
				for (int j = 0; j < RegionView.RegionSectorSize; j++)
				{
					for (int i = 0; i < RegionView.RegionSectorSize; i++)
					{
						int ext = 0;
						ext |= m_ExtData[i + 2, j + 2] & 1;
						ext |= (m_ExtData[i + 3, j + 2] & 1) << 1;
						ext |= (m_ExtData[i + 4, j + 2] & 1) << 2;
						ext |= (m_ExtData[i + 2, j + 3] & 1) << 3;
						ext |= (m_ExtData[i + 4, j + 3] & 1) << 4;
						ext |= (m_ExtData[i + 2, j + 4] & 1) << 5;
						ext |= (m_ExtData[i + 3, j + 4] & 1) << 6;
						ext |= (m_ExtData[i + 4, j + 4] & 1) << 7;
						ext |= (m_ExtData[i + 3, j + 3] & 1) << 8;

						m_Roads[j * RegionView.RegionSectorSize + i] = roadmask[ext];
					}
				}
				// Runs after the mask lookup because the replacements match tile numbers that the
				// lookup produced. sx and sy are the map position two cells before the sector.
				ReplaceRoadElements(pxoffset, pyoffset);
			}

			/// <summary>
			/// Rewrites runs of repeated road tiles into multi-cell pieces, then swaps tiles 0–12
			/// for variants. Every choice comes from GetRandomValueForPosition, so a given map
			/// position always gets the same piece.
			/// </summary>
			private void ReplaceRoadElements(int sx, int sy)
			{
				// The last row and column never start a run, so ci + 1 and ci + RegionSectorSize
				// stay inside the array.
				for (int j = 0; j < RegionView.RegionSectorSize - 1; j++)
				{
					for (int i = 0; i < RegionView.RegionSectorSize - 1; i++)
					{
						int ci = j * RegionView.RegionSectorSize + i;
						// A horizontal run of tile 5 is tested before a vertical one. Three in a
						// row take roadReplace3s[(rnd >> 1) % 3] and the next two numbers; two
						// take a roadReplace2s entry and the next number. The high byte is kept,
						// so base 19 writes 19, 20 and 21.
						if ((m_Roads[ci] & 0xFF) == 5)
						{
							if ((m_Roads[ci + 1] & 0xFF) == 5)
							{
								int rnd = GetRandomValueForPosition(sx + i, sy + j);
								if (i < RegionView.RegionSectorSize - 2 && (m_Roads[ci + 2] & 0xFF) == 5)
								{
									byte obj = roadReplace3s[(rnd >> 1) % roadReplace3s.Length];
									m_Roads[ci] = (ushort)((m_Roads[ci] & 0xFF00) | obj);
									m_Roads[ci + 1] = (ushort)((m_Roads[ci + 1] & 0xFF00) | (obj + 1));
									m_Roads[ci + 2] = (ushort)((m_Roads[ci + 2] & 0xFF00) | (obj + 2));
								}
								else
								{
									byte obj = roadReplace2s[(rnd >> 1) % roadReplace2s.Length];
									m_Roads[ci] = (ushort)((m_Roads[ci] & 0xFF00) | obj);
									m_Roads[ci + 1] = (ushort)((m_Roads[ci + 1] & 0xFF00) | (obj + 1));
								}
							}
							else if ((m_Roads[ci + RegionView.RegionSectorSize] & 0xFF) == 5)
							{
								int rnd = GetRandomValueForPosition(sx + i, sy + j);
								if (j < RegionView.RegionSectorSize - 2 && (m_Roads[ci + RegionView.RegionSectorSize * 2] & 0xFF) == 5)
								{
									byte obj = roadReplace3s[(rnd >> 1) % roadReplace3s.Length];
									m_Roads[ci] = (ushort)((m_Roads[ci] & 0xFF00) | obj);
									m_Roads[ci + RegionView.RegionSectorSize] = (ushort)((m_Roads[ci + RegionView.RegionSectorSize] & 0xFF00) | (obj + 1));
									m_Roads[ci + RegionView.RegionSectorSize * 2] = (ushort)((m_Roads[ci + RegionView.RegionSectorSize * 2] & 0xFF00) | (obj + 2));
								}
								else
								{
									byte obj = roadReplace2s[(rnd >> 1) % roadReplace2s.Length];
									m_Roads[ci] = (ushort)((m_Roads[ci] & 0xFF00) | obj);
									m_Roads[ci + RegionView.RegionSectorSize] = (ushort)((m_Roads[ci + RegionView.RegionSectorSize] & 0xFF00) | (obj + 1));
								}
							}
						}
						else if (
							((m_Roads[ci] & 0xFF) == 7) && ((m_Roads[ci + RegionView.RegionSectorSize + 1] & 0xFF) == 7) &&
							((m_Roads[ci + RegionView.RegionSectorSize] & 0xFF) == 16) && ((m_Roads[ci + 1] & 0xFF) == 16))
						{
							// Tile 7 on the diagonal, with 16 on the other two corners of the 2 ×
							// 2 block, becomes a diagonal piece with high byte 4. A three-step
							// diagonal takes tiles based on 27 and sets two side cells to 0xFFFF;
							// otherwise a two-step piece based on 39 is written.
							int rnd = GetRandomValueForPosition(sx + i, sy + j);
							if (
								(j < RegionView.RegionSectorSize - 2) && (i < RegionView.RegionSectorSize - 2) &&
								((m_Roads[ci + RegionView.RegionSectorSize * 2 + 2] & 0xFF) == 7) && ((m_Roads[ci + RegionView.RegionSectorSize * 2 + 1] & 0xFF) == 16) &&
								((m_Roads[ci + RegionView.RegionSectorSize + 2] & 0xFF) == 16) && ((m_Roads[ci + 1]  & 0xFF) == 16))
							{
								byte roady = 27;
								m_Roads[ci] = (ushort)(0x0400 | (roady + 14));
								m_Roads[ci + RegionView.RegionSectorSize + 1] = (ushort)(0x0400 | (roady + 7));
								m_Roads[ci + RegionView.RegionSectorSize * 2 + 2] = (ushort)(0x0400 | (roady));
								m_Roads[ci + 1] = (ushort)(0xFFFF);
								m_Roads[ci + RegionView.RegionSectorSize + 2] = (ushort)(0xFFFF);
								m_Roads[ci + RegionView.RegionSectorSize * 2 + 1] = (ushort)(0x0400 | (roady - 1));
								m_Roads[ci + RegionView.RegionSectorSize] = (ushort)(0x0400 | (roady + 7 - 1));
							}
							else if (rnd % 1 == 0)
							{
								byte roady = 39;
								m_Roads[ci + RegionView.RegionSectorSize + 1] = (ushort)(0x0400 | (roady));
								m_Roads[ci] = (ushort)(0x0400 | (roady + 7));
								m_Roads[ci + 1] = (ushort)(0x0400 | (roady + 8));
								m_Roads[ci + RegionView.RegionSectorSize] = (ushort)(0xFFFF);
							}
							else
							{
								byte roady = 55;
								m_Roads[ci + RegionView.RegionSectorSize + 1] = (ushort)(0x0400 | (roady));
								m_Roads[ci] = (ushort)(0x0400 | (roady + 7));
								m_Roads[ci + 1] = (ushort)(0xFFFF);
								m_Roads[ci + RegionView.RegionSectorSize] = (ushort)(0x0400 | (roady - 1));
							}
						}
					}
				}

				// Randomize
				for (int i = 0; i < m_Roads.Length; i++)
				{
					// Tiles 0–12 are swapped for a member of their set at index rnd % set length;
					// tile 7, for example, has four choices. 0xFFFF and the multi-cell pieces
					// above have low bytes over 12, so they are left as they are.
					int ccx = m_Roads[i] & 0xFF;
					if (ccx <= 12)
					{
						byte[] replSet = roadReplace[ccx];
						int rnd = GetRandomValueForPosition(sx + i % RegionView.RegionSectorSize, sy + i / RegionView.RegionSectorSize);
						ccx = replSet[rnd % replSet.Length];
						m_Roads[i] = (ushort)((m_Roads[i] & 0xFF00) | ccx);
					}
				}
			}

            /// <summary>
            /// Writes two unshared triangles (six vertices) for each of the (3 · RegionSectorSize)²
            /// sub-quads and returns the vertex count. When (i, j) and (i + 1, j + 1) have the same
            /// ground type the quad is split along that diagonal, otherwise along the other one.
            /// GT0–GT2 carry the triangle's three corner types, and each vertex puts 255 in the GW
            /// slot that holds its own type, so interpolated weights give each corner's share. GT3
            /// carries the cell number dmrn.
            /// </summary>
            unsafe internal int WriteVertexData(TerrainGeneratorNew generator, byte* pData)
            {
				// Ground texture repeat
				var gtRepeat = Application.Instance.RegionView.GroundTextureRepeat;
				// One ground texture repeat spans gtRepeat cells.
				float gtux = gtRepeat * generator.m_View.GridResolution.X;
				float gtuz = gtRepeat * generator.m_View.GridResolution.Z;

				int vertexCount = 0;
				TerrainVertexRoads* vertices = (TerrainVertexRoads*)pData;
				byte dmrn = 0;
				for (int j = 1; j < m_Edges.GetLength(1) - 2; j++) 
                {
                    for (int i = 1; i < m_Edges.GetLength(0) - 2; i++)
                    {
						// Cell of the quad within the sector. dmrn = cdby * 8 + cdis + 1 goes into
						// GT3, and dmrn - 1 indexes m_Roads.
						int cdby = ((j - 1) / pointsPerGrid);
						int cdis = ((i - 1) / pointsPerGrid);
						dmrn = (byte)((cdby * 8) + cdis + 1);
						
						// Ground texture coordinates are world position modulo one repeat. If the
						// far corner wrapped to a smaller value it becomes 1 - u2, so 0 becomes 1.
						// v is flipped, with the same test done before the flip: v1 = 0.2 and v2 =
						// 0.3 give 0.8 and 0.7, while v1 = 0.9 and v2 = 0.0 give 0.1 and 0.
						float u1 = (m_XOffset + m_Edges[i + 0, j + 0].Point.X) / gtux % 1.0f;
                        float v1 = (m_ZOffset + m_Edges[i + 0, j + 0].Point.Z) / gtuz % 1.0f;
						float u2 = (m_XOffset + m_Edges[i + 1, j + 1].Point.X) / gtux % 1.0f;
                        float v2 = (m_ZOffset + m_Edges[i + 1, j + 1].Point.Z) / gtuz % 1.0f;
						if (u2 < u1)
						{
							u2 = 1.0f - u2;
						}
						if (v2 > v1)
						{
							v2 = 1.0f - v2;
						}
						v1 = 1.0f - v1;
						// Coordinates exactly on 0 or 1 are pulled inward by 1/2048.
						if (u2 == 1)
						{
							u2 -= 1.0f / (1024 * 2);
						}
						if (u1 == 0)
						{
							u1 += 1.0f / (1024 * 2);
						}
						if (v1 == 1)
						{
							v1 -= 1.0f / (1024 * 2);
						}
						if (v2 == 0)
						{
							v2 += 1.0f / (1024 * 2);
						}


                        // Position inside one cell, from 0 to 1, scaled to a byte for the border
                        // channel. A far corner that lands on the next cell's 0 becomes 1. For
                        // example, a cell width of 6 and X = 4 give 0.667, so 170.
                        float uv_s1 = (m_Edges[i, j].Point.X % generator.m_View.GridResolution.X) / generator.m_View.GridResolution.X;
                        float uv_s2 = (m_Edges[i + 1, j + 1].Point.X % generator.m_View.GridResolution.X) / generator.m_View.GridResolution.X;
                        float uv_t1 = (m_Edges[i, j].Point.Z % generator.m_View.GridResolution.Z) / generator.m_View.GridResolution.Z;
                        float uv_t2 = (m_Edges[i + 1, j + 1].Point.Z % generator.m_View.GridResolution.Z) / generator.m_View.GridResolution.Z;
                        if (uv_s2 < uv_s1)
                        {
                            uv_s2 = 1.0f - uv_s2;
                        }
                        if (uv_t2 < uv_t1)
                        {
                            uv_t2 = 1.0f - uv_t2;
                        }

                        byte bord_s1 = (byte)Math.Max(0, Math.Min(255, (int)(uv_s1 * 255)));
                        byte bord_t1 = (byte)Math.Max(0, Math.Min(255, (int)(uv_t1 * 255)));
                        byte bord_s2 = (byte)Math.Max(0, Math.Min(255, (int)(uv_s2 * 255)));
                        byte bord_t2 = (byte)Math.Max(0, Math.Min(255, (int)(uv_t2 * 255)));

                        // Road atlas lookup. Bits 0–2 and 3–5 pick an eighth along S and T, inset
                        // by 1/512, and bits 8–10 pick one of eight ways to step across that
                        // eighth. p is one sub-point step, (1/8 - 1/256) / 3. Cases that start
                        // from the far side add three steps and then step back.
                        ushort road = m_Roads[dmrn - 1];
						float rx1, rx2, rxh, rxw, ry1, ry2, ryh, ryw;
						if (road == 0xFFFF)
						{
							rx1 = 1;
							ry1 = 1;
							rxh = 0;
							ryw = 0;
							rxw = 0;
							ryh = 0;
						}
						else
						{
							int rt = (road >> 8) & 0x7;
							rx1 = ((road >> 0) & 0x7) / 8.0f + (1.0f / 512.0f);
							ry1 = ((road >> 3) & 0x7) / 8.0f + (1.0f / 512.0f);
							float p = (1 / 8.0f - 1 / 256.0f) / pointsPerGrid;
							rxh = 0;
							rxw = 0;
							ryh = 0;
							ryw = 0;
							switch (rt)
							{
								case 0:
									rxw = p;
									ryh = p;
									break;
								case 1:
									rx1 = rx1 + pointsPerGrid * p;
									rxh = -p;
									ryw = p;
									break;
								case 2:
									rx1 = rx1 + pointsPerGrid * p;
									ry1 = ry1 + pointsPerGrid * p;
									rxw = -p;
									ryh = -p;
									break;
								case 3:
									rx1 = rx1 + pointsPerGrid * p;
									rxw = -p;
									ryh = p;
									break;
								case 4:
									ry1 = ry1 + pointsPerGrid * p;
									rxw = p;
									ryh = -p;
									break;
								case 5:
									ry1 = ry1 + pointsPerGrid * p;
									rxh = p;
									ryw = -p;
									break;
								case 6:
									rx1 = rx1 + pointsPerGrid * p;
									ry1 = ry1 + pointsPerGrid * p;
									rxh = -p;
									ryw = -p;
									break;
								case 7:
									rxh = p;
									ryw = p;
									break;
							}
						}

						// ri and rk are the sub-point row and column inside the cell, from 0 to 2.
						// The corners x11, x12 (next row), x21 (next column) and x22 follow from
						// the chosen steps. For example, case 0 with ri = 2 and rk = 1 gives x11 =
						// rx1 + p and y11 = ry1 + 2p.
						int ri = j - cdby * 3 - 1;
						int rk = i - cdis * 3 - 1;
						float x11 = rx1 + ri * rxh + rk * rxw;
						float x12 = x11 + rxh;
						float x21 = x11 + rxw;
						float x22 = x21 + rxh;
						float y11 = ry1 + ri * ryh + rk * ryw;
						float y12 = y11 + ryh;
						float y21 = y11 + ryw;
						float y22 = y21 + ryh;

						// Same type at both ends of the (i, j)–(i + 1, j + 1) diagonal gives
						// triangles (00, 11, 10) and (01, 11, 00).
						if (m_Edges[i, j].GroundType == m_Edges[i + 1, j + 1].GroundType)
						{
							byte groundType0 = m_Edges[i + 0, j + 0].GroundType;
							byte groundType1 = m_Edges[i + 1, j + 0].GroundType;
							byte groundType2 = m_Edges[i + 1, j + 1].GroundType;

							var edge = m_Edges[i + 0, j + 0];
							vertices->X = edge.Point.X + edge.PointRnd.X;
							vertices->Z = edge.Point.Z + edge.PointRnd.Y;
							vertices->Y = edge.Point.Y;
							vertices->S = u1;
							vertices->T = v1;
							vertices->GT0 = groundType0;
							vertices->GT1 = groundType1;
							vertices->GT2 = groundType2;
							vertices->GT3 = dmrn;
							vertices->GW0 = 255;
							vertices->GW1 = 0;
							vertices->GW2 = 0;
							vertices->GW3 = edge.HeightWeight;
							vertices->NX = edge.Nrm.X;
							vertices->NY = edge.Nrm.Y;
							vertices->NZ = edge.Nrm.Z;
							vertices->BS = bord_s1;
							vertices->BT = bord_t1;
							vertices->R1 = edge.Water;
							vertices->R2 = 0;
							vertices->RoadsS = x11;
							vertices->RoadsT = y11;
							vertices++;

							edge = m_Edges[i + 1, j + 1];
							vertices->X = edge.Point.X + edge.PointRnd.X;
							vertices->Z = edge.Point.Z + edge.PointRnd.Y;
							vertices->Y = edge.Point.Y;
							vertices->S = u2;
							vertices->T = v2;
							vertices->GT0 = groundType0;
							vertices->GT1 = groundType1;
							vertices->GT2 = groundType2;
							vertices->GT3 = dmrn;
							vertices->GW0 = 0;
							vertices->GW1 = 0;
							vertices->GW2 = 255;
							vertices->GW3 = edge.HeightWeight;
							vertices->NX = edge.Nrm.X;
							vertices->NY = edge.Nrm.Y;
							vertices->NZ = edge.Nrm.Z;
							vertices->BS = bord_s2;
							vertices->BT = bord_t2;
							vertices->R1 = edge.Water;
							vertices->R2 = 0;
							vertices->RoadsS = x22;
							vertices->RoadsT = y22;
							vertices++;

							edge = m_Edges[i + 1, j + 0];
							vertices->X = edge.Point.X + edge.PointRnd.X;
							vertices->Z = edge.Point.Z + edge.PointRnd.Y;
							vertices->Y = edge.Point.Y;
							vertices->S = u2;
							vertices->T = v1;
							vertices->GT0 = groundType0;
							vertices->GT1 = groundType1;
							vertices->GT2 = groundType2;
							vertices->GT3 = dmrn;
							vertices->GW0 = 0;
							vertices->GW1 = 255;
							vertices->GW2 = 0;
							vertices->GW3 = edge.HeightWeight;
							vertices->NX = edge.Nrm.X;
							vertices->NY = edge.Nrm.Y;
							vertices->NZ = edge.Nrm.Z;
							vertices->BS = bord_s2;
							vertices->BT = bord_t1;
							vertices->R1 = edge.Water;
							vertices->R2 = 0;
							vertices->RoadsS = x21;
							vertices->RoadsT = y21;
							vertices++;

							// The second triangle reloads its corner types, so GW1 on (i, j) now
							// points at that vertex's own type in slot 1.
							groundType0 = m_Edges[i + 0, j + 1].GroundType;
							groundType1 = m_Edges[i + 0, j + 0].GroundType;
							groundType2 = m_Edges[i + 1, j + 1].GroundType;

							edge = m_Edges[i + 0, j + 1];
							vertices->X = edge.Point.X + edge.PointRnd.X;
							vertices->Z = edge.Point.Z + edge.PointRnd.Y;
							vertices->Y = edge.Point.Y;
							vertices->S = u1;
							vertices->T = v2;
							vertices->GT0 = groundType0;
							vertices->GT1 = groundType1;
							vertices->GT2 = groundType2;
							vertices->GT3 = dmrn;
							vertices->GW0 = 255;
							vertices->GW1 = 0;
							vertices->GW2 = 0;
							vertices->GW3 = edge.HeightWeight;
							vertices->NX = edge.Nrm.X;
							vertices->NY = edge.Nrm.Y;
							vertices->NZ = edge.Nrm.Z;
							vertices->BS = bord_s1;
							vertices->BT = bord_t2;
							vertices->R1 = edge.Water;
							vertices->R2 = 0;
							vertices->RoadsS = x12;
							vertices->RoadsT = y12;
							vertices++;

							edge = m_Edges[i + 1, j + 1];
							vertices->X = edge.Point.X + edge.PointRnd.X;
							vertices->Z = edge.Point.Z + edge.PointRnd.Y;
							vertices->Y = edge.Point.Y;
							vertices->S = u2;
							vertices->T = v2;
							vertices->GT0 = groundType0;
							vertices->GT1 = groundType1;
							vertices->GT2 = groundType2;
							vertices->GT3 = dmrn;
							vertices->GW0 = 0;
							vertices->GW1 = 0;
							vertices->GW2 = 255;
							vertices->GW3 = edge.HeightWeight;
							vertices->NX = edge.Nrm.X;
							vertices->NY = edge.Nrm.Y;
							vertices->NZ = edge.Nrm.Z;
							vertices->BS = bord_s2;
							vertices->BT = bord_t2;
							vertices->R1 = edge.Water;
							vertices->R2 = 0;
							vertices->RoadsS = x22;
							vertices->RoadsT = y22;
							vertices++;

							edge = m_Edges[i + 0, j + 0];
							vertices->X = edge.Point.X + edge.PointRnd.X;
							vertices->Z = edge.Point.Z + edge.PointRnd.Y;
							vertices->Y = edge.Point.Y;
							vertices->S = u1;
							vertices->T = v1;
							vertices->GT0 = groundType0;
							vertices->GT1 = groundType1;
							vertices->GT2 = groundType2;
							vertices->GT3 = dmrn;
							vertices->GW0 = 0;
							vertices->GW1 = 255;
							vertices->GW2 = 0;
							vertices->GW3 = edge.HeightWeight;
							vertices->NX = edge.Nrm.X;
							vertices->NY = edge.Nrm.Y;
							vertices->NZ = edge.Nrm.Z;
							vertices->BS = bord_s1;
							vertices->BT = bord_t1;
							vertices->R1 = edge.Water;
							vertices->R2 = 0;
							vertices->RoadsS = x11;
							vertices->RoadsT = y11;
							vertices++;
						}
						else
						{
							// Split along the (i + 1, j)–(i, j + 1) diagonal: triangles (00, 01,
							// 10) and (11, 10, 01).
							byte groundType0 = m_Edges[i + 0, j + 0].GroundType;
							byte groundType1 = m_Edges[i + 1, j + 0].GroundType;
							byte groundType2 = m_Edges[i + 0, j + 1].GroundType;

							var edge = m_Edges[i + 0, j + 0];
							vertices->X = edge.Point.X + edge.PointRnd.X;
							vertices->Z = edge.Point.Z + edge.PointRnd.Y;
							vertices->Y = edge.Point.Y;
							vertices->S = u1;
							vertices->T = v1;
							vertices->GT0 = groundType0;
							vertices->GT1 = groundType1;
							vertices->GT2 = groundType2;
							vertices->GT3 = dmrn;
							vertices->GW0 = 255;
							vertices->GW1 = 0;
							vertices->GW2 = 0;
							vertices->GW3 = edge.HeightWeight;
							vertices->NX = edge.Nrm.X;
							vertices->NY = edge.Nrm.Y;
							vertices->NZ = edge.Nrm.Z;
							vertices->BS = bord_s1;
							vertices->BT = bord_t1;
							vertices->R1 = edge.Water;
							vertices->R2 = 0;
							vertices->RoadsS = x11;
							vertices->RoadsT = y11;
							vertices++;
							
							edge = m_Edges[i + 0, j + 1];
							vertices->X = edge.Point.X + edge.PointRnd.X;
							vertices->Z = edge.Point.Z + edge.PointRnd.Y;
							vertices->Y = edge.Point.Y;
							vertices->S = u1;
							vertices->T = v2;
							vertices->GT0 = groundType0;
							vertices->GT1 = groundType1;
							vertices->GT2 = groundType2;
							vertices->GT3 = dmrn;
							vertices->GW0 = 0;
							vertices->GW1 = 0;
							vertices->GW2 = 255;
							vertices->GW3 = edge.HeightWeight;
							vertices->NX = edge.Nrm.X;
							vertices->NY = edge.Nrm.Y;
							vertices->NZ = edge.Nrm.Z;
							vertices->BS = bord_s1;
							vertices->BT = bord_t2;
							vertices->R1 = edge.Water;
							vertices->R2 = 0;
							vertices->RoadsS = x12;
							vertices->RoadsT = y12;
							vertices++;
							
							edge = m_Edges[i + 1, j + 0];
							vertices->X = edge.Point.X + edge.PointRnd.X;
							vertices->Z = edge.Point.Z + edge.PointRnd.Y;
							vertices->Y = edge.Point.Y;
							vertices->S = u2;
							vertices->T = v1;
							vertices->GT0 = groundType0;
							vertices->GT1 = groundType1;
							vertices->GT2 = groundType2;
							vertices->GT3 = dmrn;
							vertices->GW0 = 0;
							vertices->GW1 = 255;
							vertices->GW2 = 0;
							vertices->GW3 = edge.HeightWeight;
							vertices->NX = edge.Nrm.X;
							vertices->NY = edge.Nrm.Y;
							vertices->NZ = edge.Nrm.Z;
							vertices->BS = bord_s2;
							vertices->BT = bord_t1;
							vertices->R1 = edge.Water;
							vertices->R2 = 0;
							vertices->RoadsS = x21;
							vertices->RoadsT = y21;
							vertices++;

							groundType0 = m_Edges[i + 1, j + 1].GroundType;
							groundType1 = m_Edges[i + 0, j + 1].GroundType;
							groundType2 = m_Edges[i + 1, j + 0].GroundType;

							edge = m_Edges[i + 1, j + 1];
							vertices->X = edge.Point.X + edge.PointRnd.X;
							vertices->Z = edge.Point.Z + edge.PointRnd.Y;
							vertices->Y = edge.Point.Y;
							vertices->S = u2;
							vertices->T = v2;
							vertices->GT0 = groundType0;
							vertices->GT1 = groundType1;
							vertices->GT2 = groundType2;
							vertices->GT3 = dmrn;
							vertices->GW0 = 255;
							vertices->GW1 = 0;
							vertices->GW2 = 0;
							vertices->GW3 = edge.HeightWeight;
							vertices->NX = edge.Nrm.X;
							vertices->NY = edge.Nrm.Y;
							vertices->NZ = edge.Nrm.Z;
							vertices->BS = bord_s2;
							vertices->BT = bord_t2;
							vertices->R1 = edge.Water;
							vertices->R2 = 0;
							vertices->RoadsS = x22;
							vertices->RoadsT = y22;
							vertices++;
							
							edge = m_Edges[i + 1, j + 0];
							vertices->X = edge.Point.X + edge.PointRnd.X;
							vertices->Z = edge.Point.Z + edge.PointRnd.Y;
							vertices->Y = edge.Point.Y;
							vertices->S = u2;
							vertices->T = v1;
							vertices->GT0 = groundType0;
							vertices->GT1 = groundType1;
							vertices->GT2 = groundType2;
							vertices->GT3 = dmrn;
							vertices->GW0 = 0;
							vertices->GW1 = 0;
							vertices->GW2 = 255;
							vertices->GW3 = edge.HeightWeight;
							vertices->NX = edge.Nrm.X;
							vertices->NY = edge.Nrm.Y;
							vertices->NZ = edge.Nrm.Z;
							vertices->BS = bord_s2;
							vertices->BT = bord_t1;
							vertices->R1 = edge.Water;
							vertices->R2 = 0;
							vertices->RoadsS = x21;
							vertices->RoadsT = y21;
							vertices++;
							
							edge = m_Edges[i + 0, j + 1];
							vertices->X = edge.Point.X + edge.PointRnd.X;
							vertices->Z = edge.Point.Z + edge.PointRnd.Y;
							vertices->Y = edge.Point.Y;
							vertices->S = u1;
							vertices->T = v2;
							vertices->GT0 = groundType0;
							vertices->GT1 = groundType1;
							vertices->GT2 = groundType2;
							vertices->GT3 = dmrn;
							vertices->GW0 = 0;
							vertices->GW1 = 255;
							vertices->GW2 = 0;
							vertices->GW3 = edge.HeightWeight;
							vertices->NX = edge.Nrm.X;
							vertices->NY = edge.Nrm.Y;
							vertices->NZ = edge.Nrm.Z;
							vertices->BS = bord_s1;
							vertices->BT = bord_t2;
							vertices->R1 = edge.Water;
							vertices->R2 = 0;
							vertices->RoadsS = x12;
							vertices->RoadsT = y12;
							vertices++;
						}
                        // Six vertices per quad give 6 · (3 · RegionSectorSize)² in total, and
                        // that must fit 16-bit indices.
                        vertexCount += 6;
                    }
                }

                return vertexCount;
            }

			/// <summary>
			/// Averages the normals of the four triangles between the centre and its neighbours.
			/// Each cross product is normalized first, so every quadrant counts equally regardless
			/// of edge length. On flat ground, vU = (0, 0, -d) and vL = (-d, 0, 0) give (0, d², 0),
			/// pointing up.
			/// </summary>
			SyraLin.Math.Vector3 CalculateNormal(ref SyraLin.Math.Vector3 _center, ref SyraLin.Math.Vector3 _up, ref SyraLin.Math.Vector3 _down, ref SyraLin.Math.Vector3 _left, ref SyraLin.Math.Vector3 _right)
			{
                SyraLin.Math.Vector3 vU = _up - _center;
				SyraLin.Math.Vector3 vD = _down - _center;
				SyraLin.Math.Vector3 vL = _left - _center;
				SyraLin.Math.Vector3 vR = _right - _center;

				SyraLin.Math.Vector3 n1 = SyraLin.Math.Vector3.Normalize(SyraLin.Math.Vector3.Cross(vU, vL));
				SyraLin.Math.Vector3 n2 = SyraLin.Math.Vector3.Normalize(SyraLin.Math.Vector3.Cross(vL, vD));
				SyraLin.Math.Vector3 n3 = SyraLin.Math.Vector3.Normalize(SyraLin.Math.Vector3.Cross(vD, vR));
				SyraLin.Math.Vector3 n4 = SyraLin.Math.Vector3.Normalize(SyraLin.Math.Vector3.Cross(vR, vU));

				SyraLin.Math.Vector3 n = SyraLin.Math.Vector3.Normalize((n1 + n2 + n3 + n4) / 4);

				return n;
			}

			#region WriteIndexData
			/// <summary>
			/// Indices simply count 0, 1, 2 and onward, because WriteVertexData emits every
			/// triangle's vertices separately and in order. The loop bounds must match its quad
			/// loops so that the count equals the vertex count.
			/// </summary>
			unsafe internal int WriteIndexData(TerrainGeneratorNew generator, ushort* pIndexData, byte* pVertexData)
            {
                int offset = 0;
                int current = 0;
                int size = RegionView.RegionSectorSize * pointsPerGrid;

                for (int j = 0; j < size; j++)
                {
                    for (int i = 0; i < size; i++)
                    {
                        pIndexData[offset + 0] = (ushort)(current);
                        pIndexData[offset + 1] = (ushort)(current + 1);
                        pIndexData[offset + 2] = (ushort)(current + 2);
                        pIndexData[offset + 3] = (ushort)(current + 3);
                        pIndexData[offset + 4] = (ushort)(current + 4);
                        pIndexData[offset + 5] = (ushort)(current + 5);
                        offset += 6;
                        current += 6;
                    }
                }

                return offset;
            }
			#endregion
			#endregion

            #region GameData
            // Game Data
            internal float[] CalculateGridHeight(out float minHeight, out float maxHeight)
            {
                // Each cell samples the 4 × 4 sub-points on and inside its corners and stores
                // their mean plus a tenth of their spread. For example, half at 2 and half at 4
                // give 3 + 0.2 = 3.2. The divisor 16 equals (pointsPerGrid + 1)² when
                // pointsPerGrid is 3. The min and max over all cells size the bounding box.
                minHeight = float.MaxValue;
                maxHeight = float.MinValue;

                float[] grids = new float[RegionView.RegionSectorSize * RegionView.RegionSectorSize];

                int n = 0;
                for (int j = 0; j < RegionView.RegionSectorSize; j++)
                {
                    for (int i = 0; i < RegionView.RegionSectorSize; i++)
                    {
                        float vmax = float.MinValue;
                        float vmin = float.MaxValue;
                        float vsum = 0.0f;

                        for (int a = 0; a <= pointsPerGrid; a++)
                        {
                            for (int b = 0; b <= pointsPerGrid; b++)
                            {
                                float vy = m_Edges[1 + i * pointsPerGrid + a, 1 + j * pointsPerGrid + b].Point.Y;
                                vmax = vy > vmax ? vy : vmax;
                                vmin = vy < vmin ? vy : vmin;
                                vsum += vy;
                            }
                        }

                        float v = (vsum / (4 * 4)) + (vmax - vmin) * 0.1f;
                        minHeight = v < minHeight ? v : minHeight;
                        maxHeight = v > maxHeight ? v : maxHeight;

                        grids[n] = v;
                        n++;
                    }
                }

                return grids;
            }

            /// <summary>
            /// Sums the normals of the same 16 sub-points per cell and normalizes the sum, giving
            /// one direction per cell in row-major order.
            /// </summary>
            internal SyraLin.Math.Vector3[] CalculateGridOrientation()
            {
                SyraLin.Math.Vector3[] normalValues = new SyraLin.Math.Vector3[RegionView.RegionSectorSize * RegionView.RegionSectorSize];
                int n = 0;
                for (int j = 0; j < RegionView.RegionSectorSize; j++)
                {
                    for (int i = 0; i < RegionView.RegionSectorSize; i++)
                    {
                        var v = SyraLin.Math.Vector3.Zero;

                        for (int a = 0; a <= pointsPerGrid; a++)
                        {
                            for (int b = 0; b <= pointsPerGrid; b++)
                            {
                                v += m_Edges[1 + i * pointsPerGrid + a, 1 + j * pointsPerGrid + b].Nrm;
                            }
                        }
                        v.Normalize();
                        normalValues[n] = v;
                        n++;
                    }
                }
                return normalValues;
            }

            /// <summary>
            /// Average water byte over the sector's (3 · RegionSectorSize)² sub-points starting at
            /// edge 1, scaled to 0 to 1. For example, half of them at 255 and the rest at 0 give
            /// 0.5.
            /// </summary>
            internal float CalculateWaterFactor()
            {
                float water = 0.0f;
                int size = RegionView.RegionSectorSize * pointsPerGrid;

                for (int j = 0; j < size; j++)
                {
                    for (int i = 0; i < size; i++)
                    {
                        water += m_Edges[1 + i, 1 + j].Water / 255.0f;
                    }
                }

                return water / (size * size);
            }

            /// <summary>
            /// Histogram of land-cover codes over the sector's cells, each cell adding 1 /
            /// RegionSectorSize². The codes come from four bits, so the 16 bins cover all of them,
            /// and slot i + 3 is the cell itself because of the margin.
            /// </summary>
            internal float[] CalculateLandCoverFactor()
            {
                float[] landCoverfactors = new float[16];

                float landCoverFactor = (1.0f / (RegionView.RegionSectorSize * RegionView.RegionSectorSize));

                for (int j = 0; j < RegionView.RegionSectorSize; j++)
                {
                    for (int i = 0; i < RegionView.RegionSectorSize; i++)
                    {
                        landCoverfactors[m_LandCover[i + 3, j + 3]] += landCoverFactor;
                    }
                }

                return landCoverfactors;
            }

            /// <summary>
            /// Classifies each dry cell whose land-cover code is 14 by how many code-14 cells
            /// surround it. A cell counts as wet if any of its 16 corner sub-points has water, and
            /// the outer loop stops once one is found. dx3 counts the 8 neighbours, dx5 adds the 16
            /// cells at distance 2 (at most 24), and dx7 adds the 24 at distance 3 (at most 48).
            /// All reads stay inside the 3-cell margin.
            /// </summary>
            internal GameStaticData.ERegionPlaceholderType[] CalculatePlaceholders()
            {
                GameStaticData.ERegionPlaceholderType[] result = new GameStaticData.ERegionPlaceholderType[RegionView.RegionSectorSize * RegionView.RegionSectorSize];

                for (int j = 0; j < RegionView.RegionSectorSize; j++)
                {
                    for (int i = 0; i < RegionView.RegionSectorSize; i++)
                    {
                        bool isWater = false;
                        for (int il = 0; il <= pointsPerGrid && !isWater; il++)
                        {
                            for (int jl = 0; jl <= pointsPerGrid; jl++)
                            {
                                if (m_Edges[1 + i * pointsPerGrid + il, 1 + j * pointsPerGrid + jl].Water > 0)
                                {
                                    isWater = true;
                                    break;
                                }
                            }
                        }

                        if (!isWater && m_LandCover[i + 3, j + 3] == 14)
                        {
                            int dx = 0;
                            dx += m_LandCover[i + 2, j + 2] == 14 ? 1 : 0;
                            dx += m_LandCover[i + 3, j + 2] == 14 ? 1 : 0;
                            dx += m_LandCover[i + 4, j + 2] == 14 ? 1 : 0;
                            dx += m_LandCover[i + 2, j + 3] == 14 ? 1 : 0;
                            dx += m_LandCover[i + 4, j + 3] == 14 ? 1 : 0;
                            dx += m_LandCover[i + 2, j + 4] == 14 ? 1 : 0;
                            dx += m_LandCover[i + 3, j + 4] == 14 ? 1 : 0;
                            dx += m_LandCover[i + 4, j + 4] == 14 ? 1 : 0;
                            int dx3 = dx;
                            for (int l = 1; l < 6; l++)
                            {
                                dx += m_LandCover[i + l, j + 1] == 14 ? 1 : 0;
                                dx += m_LandCover[i + l, j + 5] == 14 ? 1 : 0;
                            }
                            for (int l = 2; l < 5; l++)
                            {
                                dx += m_LandCover[i + 1, j + l] == 14 ? 1 : 0;
                                dx += m_LandCover[i + 5, j + l] == 14 ? 1 : 0;
                            }
                            int dx5 = dx;
                            for (int l = 0; l < 7; l++)
                            {
                                dx += m_LandCover[i + l, j + 0] == 14 ? 1 : 0;
                                dx += m_LandCover[i + l, j + 6] == 14 ? 1 : 0;
                            }
                            for (int l = 1; l < 6; l++)
                            {
                                dx += m_LandCover[i + 0, j + l] == 14 ? 1 : 0;
                                dx += m_LandCover[i + 6, j + l] == 14 ? 1 : 0;
                            }
                            int dx7 = dx;
                            // The first check that matches decides, the widest ring first.
                            if (dx7 >= 24)
                            {
                                // A solid block gives dx3 = 8, dx5 = 24 and dx7 = 48, so it
                                // becomes City. Because dx5 = 24 forces dx7 ≥ 24, a cell that also
                                // fails Town has dx5 ≤ 8, and dx3 then picks Country (0–4) or
                                // Industry (5–8). Every qualifying cell therefore gets one of the
                                // four types; for example, dx3 = 3 with nothing further out gives
                                // Country.
                                result[j * RegionView.RegionSectorSize + i] = GameStaticData.ERegionPlaceholderType.City;
                            }
                            else if (dx5 >= 9 && dx5 <= 23)
                            {
                                result[j * RegionView.RegionSectorSize + i] = GameStaticData.ERegionPlaceholderType.Town;
                            }
                            else if (dx3 <= 4)
                            {
                                result[j * RegionView.RegionSectorSize + i] = GameStaticData.ERegionPlaceholderType.Country;
                            }
                            else if (dx3 >= 5 && dx3 <= 8)
                            {
                                result[j * RegionView.RegionSectorSize + i] = GameStaticData.ERegionPlaceholderType.Industry;
                            }
                        }
                    }
                }

                return result;
            }
            #endregion

			/// <summary>
			/// Clears the road tables and sets pointsPerGrid and Layerheight to 0. InitStaticData,
			/// reached through VersionChangeRestart, must run before any Instance is constructed or
			/// initialized again.
			/// </summary>
			public static void ReleaseStaticData()
			{
				roadReplace2s = null;
				roadReplace3s = null;
				roadReplace = null;
				roadmask = null;
				Layerheight = 0;
				pointsPerGrid = 0;
			}

			/// <summary>
			/// NoInlining and NoOptimization keep this a separate, unoptimized call; it only
			/// increments the shared reset counter.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
			public static void IncrementResetCounter() { VersionManager.ResetCounter++; }

            /// <summary>
            /// Reset clears the tables, Restart rebuilds them through InitStaticData, and Init only
            /// increments the counter.
            /// </summary>
            internal static void VersionChangeReset()
            {
                ReleaseStaticData();
            }

            internal static void VersionChangeRestart()
            {
                InitStaticData();
            }

            internal static void VersionChangeInit()
            {
                IncrementResetCounter();
            }
        }

		/// <summary>
		/// Scale from height levels to world Y, read by Init and GenerateDecal. Setting it also
		/// updates the material once CreateMaterial has run, but sectors already written keep their
		/// old heights.
		/// </summary>
		public float HeightStep
		{
			get
			{
				return m_HeightStep;
			}
			set
			{
				m_HeightStep = value;
				if (m_TerrainMaterial != null)
				{
					((RegionNewGround)m_TerrainMaterial).StepHeight = value;
				}
			}
		}

        protected float m_HeightStep = 1;

		/// <summary>
		/// Filled by the constructor; Instance.Init reads it by land-cover code.
		/// </summary>
		public byte[] m_GroundTypeTranslate;

		int m_RandomSeed;
		public int RandomSeed
		{
			set { m_RandomSeed = value; }
		}

        /// <summary>
        /// Same as GetRandomValueForPosition without the sign fold, so x and y are used as given.
        /// In C# a negative operand gives a negative remainder, which is not a valid index, so
        /// callers must pass non-negative values.
        /// </summary>
        public static int GetRandomValueForPosition_Old(int x, int y)
        {
			int n = m_RandomValues[x % m_RandomValues.Length];
			n = n ^ m_RandomValues[y % m_RandomValues.Length];
			return n;
        }
		/// <summary>
		/// Drops the shared pools and the random table. GetRandomValueForPosition and the pool
		/// methods throw until ResetStaticData runs.
		/// </summary>
		public static void ReleaseStaticData() { m_RandomValues = null; s_Instances = null; s_VertexBufferMinSize = 0; s_VertexBuffers = null; s_IndexBufferMinSize = 0; s_IndexBuffers = null; }
		/// <summary>
		/// Recreates the pools with their default minimum sizes and refills the random table from
		/// the static constructor's seed, so hashed positions come out as they did before the
		/// release.
		/// </summary>
		public static void ResetStaticData()
		{
			s_IndexBuffers = new System.Collections.Generic.Stack<ushort[]>();
			s_IndexBufferMinSize = 5000;
			s_VertexBuffers = new System.Collections.Generic.Stack<byte[]>();
			s_VertexBufferMinSize = 256000;
			s_Instances = new System.Collections.Generic.Stack<Instance>();
			m_RandomValues = new int[1000];
			Random rnd = new Random(372917739);
			for (int i = 0; i < m_RandomValues.Length; i++)
			{
				m_RandomValues[i] = rnd.Next();
			}
		}
		/// <summary>
		/// Same increment as Instance.IncrementResetCounter, kept as a separate, unoptimized call.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
		public static void IncrementResetCounter() { VersionManager.ResetCounter++; }

        /// <summary>
        /// These hooks mirror Instance's: Reset releases, Restart rebuilds through ResetStaticData,
        /// and Init increments the counter.
        /// </summary>
        internal static void VersionChangeReset()
        {
            ReleaseStaticData();
        }

        internal static void VersionChangeRestart()
        {
            ResetStaticData();
        }

        internal static void VersionChangeInit()
        {
            IncrementResetCounter();
        }
    }
}
