/*
 * Collects the static decals submitted for a frame and draws them in batches over the terrain.
 * AddStaticDecal fills m_ActiveStaticDecals, and Draw sorts them by order and texture. Draw then
 * groups neighbours sharing a texture until a streaming buffer would overflow, and DrawDecals
 * copies each group's geometry into one dynamic draw. Both decal lists are cleared at the end of
 * every Draw. The layout from CreateVertexLayout must match the geometry the terrain writes
 * through GenerateDecal.
 */
using System;
using System.Collections.Generic;
using SyraLin.Display;
using SyraLin.Draw;
using SyraLin.Math;

namespace SyraLin.Terrain
{
	public partial class DecalSystem : Node, IDrawable
	{
		internal static void VersionChangeReset()
		{
			// No static state to put back.
		}

		private List<StaticDecal> m_ActiveStaticDecals;
		private List<DynamicDecal> m_ActiveDynamicDecals;
		private IDataSignature m_VertexSignature;
		private DecalInstanceDataElement[] m_CustomElements;
		private int m_VertexStride;
		
		private IMaterial m_Material;
		
		private ITerrainSystem m_Terrain;
		
		public struct DecalInstanceDataElement
		{
			public string Name;
			public Format Format;
			
			public DecalInstanceDataElement(string name, Format format)
			{
				this.Name = name;
				this.Format = format;
			}
		}
		
		/// <summary>
		/// Custom elements are cloned, so later changes to the caller's array do not alter the
		/// layout; with finalConstructor false, UpdatePositionAndVolume is not called here.
		/// </summary>
		public DecalSystem(SyraLin.Draw.Scene scene, ITerrainSystem terrain, DecalInstanceDataElement[] customElements = null, bool finalConstructor = true) : base(scene, null, false)
		{
			m_ActiveStaticDecals = new List<StaticDecal>();
			m_ActiveDynamicDecals = new List<DynamicDecal>();
			m_Terrain = terrain;
			
			if (customElements != null)
				this.m_CustomElements = (DecalInstanceDataElement[])customElements.Clone();
			CreateVertexLayout();
			
			if (finalConstructor)
				UpdatePositionAndVolume();
		}
		
		public void Dispose()
		{
			// When Frontend.Version.UseOldVersion is set, only DisposeOldVersion runs and
			// m_Terrain stays assigned.
			if (Frontend.Version.UseOldVersion)
			{
				DisposeOldVersion();
				return;
			}
			
			m_Terrain = null;
		}
		
		public void DisposeOldVersion()
		{
		}
		
		/// <summary>
		/// The layout holds 12 bytes of position, 8 of texcoord, 16 of texture limits and 4 of
		/// colour, then 4 bytes per custom element whatever its Format. Example: two custom
		/// elements give a stride of 40 + 8 = 48 bytes.
		/// </summary>
		protected void CreateVertexLayout()
		{
			IDevice device = ((SyraLin.Draw.Scene)m_Scene).Device;
			
			// x,y,z / u,v / u1,v1,u2,v2 / color.
			DataSignatureElement[] vertexElements = new DataSignatureElement[4 + (m_CustomElements != null ? m_CustomElements.Length : 0)];
			
			int address = 0;
			vertexElements[0].Name = "POSITION";
			vertexElements[0].Offset = address;
			vertexElements[0].Format = Format.R32G32B32_Float;
			address += 12;
			
			vertexElements[1].Name = "TEXCOORD";
			vertexElements[1].Offset = address;
			vertexElements[1].Format = Format.R32G32_Float;
			address += 8;
			
			vertexElements[2].Name = "TEXLIMIT";
			vertexElements[2].Offset = address;
			vertexElements[2].Format = Format.R32G32B32A32_Float;
			address += 16;
			
			vertexElements[3].Name = "COLOR";
			vertexElements[3].Offset = address;
			vertexElements[3].Format = Format.R8G8B8A8_UNorm;
			address += 4;
			
			if (m_CustomElements != null)
			{
				for (int i = 0; i < m_CustomElements.Length; i++)
				{
					vertexElements[4 + i].Name = m_CustomElements[i].Name;
					vertexElements[4 + i].Offset = address;
					vertexElements[4 + i].Format = m_CustomElements[i].Format;
					address += 4;
				}
			}
			m_VertexStride = address;
			
			m_VertexSignature = device.CreateDataSignature(vertexElements, address);
		}
		
		public IMaterial DecalMaterial { set { m_Material = value;} }
		
		/// <summary>
		/// The node volume is the bounding box of the whole terrain.
		/// </summary>
		protected override BoundingBox CalculateNodeVolume()
		{
			return m_Terrain.GetBoundingBox();
		}

		protected override void CollectNodeDrawables(NodeList list, int contextId)
		{
			list.AddDrawable(this, this, contextId, m_SortOrder);
		}
		
		public void Draw(uint renderPassKey, IDeviceContext deviceContext, IInstanceData[] instanceData, CoordinateSystem position)
		{
			// nothing to do if no decals were rendered.
			if (m_ActiveStaticDecals.Count == 0)
			{
				m_ActiveStaticDecals.Clear();
				m_ActiveDynamicDecals.Clear();
				return;
			}
			
			// sort based on texture.
			m_ActiveStaticDecals.Sort(delegate(StaticDecal a, StaticDecal b) {
			                          	if (a.DecalOrder == b.DecalOrder)
			                          		return a.DecalTexture.GetHashCode().CompareTo(b.DecalTexture.GetHashCode());
			                          	return a.DecalOrder - b.DecalOrder;
			                          });
			
			// build and draw each mesh.
			
			// merge 2 or more decals into the same draw call.
			int i = 1;
			
			// start with blocks of same texture.
			int blockStart = 0;
			m_ActiveStaticDecals[0].EnsureGeometry();
			ITexture blockTexture = m_ActiveStaticDecals[0].DecalTexture;
			int blockVertexCount = m_ActiveStaticDecals[0].VertexCount;
			int blockIndexCount = m_ActiveStaticDecals[0].IndexCount;
			int blockVertexSize = blockVertexCount * VertexStride;
			
			// Caps the indices per batch at the streaming index buffer's capacity in ushorts, and
			// at no more than 65534.
			int indexBufferSize = Main.StreamingIndexBufferSize / sizeof(ushort);
			indexBufferSize = System.Math.Min(65534, indexBufferSize);
			
			deviceContext.SetPrimitiveTopology(PrimitiveTopology.TriangleList);
			
			for (; i < m_ActiveStaticDecals.Count; i++)
			{
				StaticDecal decal = m_ActiveStaticDecals[i];
				decal.EnsureGeometry();
				
				int vertexCount = decal.VertexCount;
				int indexCount = decal.IndexCount;
				int vertexSize = vertexCount * VertexStride;
				
				// A decal starts a new batch when its texture differs, or when adding it would
				// exceed the index limit or the streaming vertex buffer's byte size. Example:
				// textures T1, T1, T2 give batches [0,2) and [2,3).
				if (decal.DecalTexture != blockTexture
				    || (blockIndexCount + indexCount) > indexBufferSize
				    || (blockVertexSize + vertexSize) > Main.StreamingVertexBufferSize)
				{
					// texture changed, draw stuff.
					DrawDecals(renderPassKey, deviceContext, instanceData, blockStart, i, blockVertexCount, blockIndexCount);
					
					blockTexture = decal.DecalTexture;
					blockStart = i;
					blockVertexCount = vertexCount;
					blockIndexCount = indexCount;
					blockVertexSize = vertexSize;
				}
				else
				{
					blockVertexCount += vertexCount;
					blockIndexCount += indexCount;
					blockVertexSize += vertexSize;
				}
			}
			
			// After the loop i equals the list count, so this draws the last open batch.
			DrawDecals(renderPassKey, deviceContext, instanceData, blockStart, i, blockVertexCount, blockIndexCount);
			
			m_ActiveStaticDecals.Clear();
			m_ActiveDynamicDecals.Clear();
		}
		
		public BoundingBox BoundingBox { get { return m_Terrain.GetBoundingBox(); } }
		
		private static readonly uint s_DecalMapTag = SyraLin.Math.Base.Crc32.FromString("DecalMap");

		/// <summary>
		/// Draws the static decals [start, end), which share one texture, as one dynamic draw:
		/// their vertices are copied one after the other and their indices shifted to match.
		/// </summary>
		private unsafe void DrawDecals(uint renderPassKey, IDeviceContext deviceContext, IInstanceData[] instanceData, int start, int end, int vertexCount, int indexCount)
		{
			if (m_Material == null || indexCount == 0)
				return;

			// The slot is found by the CRC32 of "DecalMap"; a material without that slot is still
			// applied.
			int slot = m_Material.GetTextureSlotByHash(s_DecalMapTag);
			if (slot != -1)
				m_Material.SetTexture(slot, m_ActiveStaticDecals[start].DecalTexture);
			if (!m_Material.Apply(renderPassKey, deviceContext, instanceData, CoordinateSystem.Origin))
				return;

			IntPtr vertexData, indexData;
			// Each decal's vertices follow the previous ones, and its indices get vertexOffset as
			// their base. Example: after a 4-vertex, 6-index decal, the next decal writes from
			// byte 4 × stride and index 6, with base 4.
			deviceContext.BeginDrawDynamic(m_VertexSignature, vertexCount, Format.R16_UInt, indexCount, out vertexData, out indexData);
			ushort* indices = (ushort*)indexData;
			int vertexOffset = 0;
			for (int i = start; i < end; ++i)
			{
				StaticDecal decal = m_ActiveStaticDecals[i];
				decal.CopyGeometry(vertexData + vertexOffset * m_VertexStride, indices, (ushort)vertexOffset);
				indices += decal.IndexCount;
				vertexOffset += decal.VertexCount;
			}
			deviceContext.EndDrawDynamic();
		}

		internal void AddDynamicDecal(DynamicDecal decal)
		{
			m_ActiveDynamicDecals.Add(decal);
		}
		
		internal void AddStaticDecal(StaticDecal decal)
		{
			if (decal.DecalTexture == null)
				return; // means we need to load texture info, skip it.
			
			m_ActiveStaticDecals.Add(decal);
		}

		internal void GenerateDecal(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4, Vector4 textureRange, uint color, uint[] instanceData, out byte[] vertices, out ushort[] indices)
		{
			// Instance data is limited to the number of custom elements, matching the 4-byte slots
			// in the vertex layout.
			m_Terrain.GenerateDecal(p1, p2, p3, p4, textureRange, color, instanceData, m_CustomElements == null ? 0 : m_CustomElements.Length, out vertices, out indices);
		}
		
		internal int VertexStride { get { return m_VertexStride; } }
	}
}
