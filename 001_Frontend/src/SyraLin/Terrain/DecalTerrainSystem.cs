/*
 * Generates a flat textured quad for a decal and reports the box given at construction as its
 * bounds. The quad is the axis-aligned rectangle around the four points. Its texture coordinates
 * come from the affine map that sends p1, p2 and p3 to (X,Y), (Z,Y) and (X,W) of the range. The
 * vertices follow the 40-byte-plus-slots layout that DecalSystem builds.
 */
using System;
using SyraLin.Math;

namespace SyraLin.Terrain
{
	public class DecalTerrainSystem : ITerrainSystem
	{
		private BoundingBox m_BoundingBox;
		private float m_Height;
		
		public DecalTerrainSystem(BoundingBox box)
		{
			m_BoundingBox = box;
		}
		
		public BoundingBox GetBoundingBox()
		{
			return m_BoundingBox;
		}
		
		public void GenerateDecal(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4, Vector4 textureRange, uint color, uint[] instanceData, int maxInstanceDataSlots, out byte[] vertices, out ushort[] indices)
		{
			vertices = null;
			indices = null;
			
			float tu1 = System.Math.Min(textureRange.X, textureRange.Z);
			float tv1 = System.Math.Min(textureRange.Y, textureRange.W);
			float tu2 = System.Math.Max(textureRange.X, textureRange.Z);
			float tv2 = System.Math.Max(textureRange.Y, textureRange.W);
			
			Vector2 min = Vector2.Min(Vector2.Min(p1, p2), Vector2.Min(p3, p4));
			Vector2 max = Vector2.Max(Vector2.Max(p1, p2), Vector2.Max(p3, p4));
			
			// convert from world to texture space with regions.
			float tuScale = textureRange.Z - textureRange.X;
			float tvScale = textureRange.W - textureRange.Y;
			
			float x1 = min.X;
			float y1 = min.Y;
			float x2 = max.X;
			float y2 = max.Y;
			
			// position to texture
			float determinant = (p2.X - p1.X) * (p3.Y - p1.Y) - (p3.X - p1.X) * (p2.Y - p1.Y);
			
			float ax = (p3.Y - p1.Y) / determinant;
			float bx = -(p3.X - p1.X) / determinant;
			float ay = -(p2.Y - p1.Y) / determinant;
			float by = (p2.X - p1.X) / determinant;
			
			int vertexCount = 4;
			
			// extra data per vtx.
			int instanceDataW = System.Math.Min(maxInstanceDataSlots, instanceData != null ? instanceData.Length : 0);
			
			// Each vertex holds 10 four-byte values plus one uint per slot; two slots give 48
			// bytes per vertex, 192 in all.
			vertices = new byte[vertexCount * (10 * 4 + instanceDataW * 4)];
			
			// x,y,z (float,float,float) / u,v (float, float) / u1,v1,u2,v2 (float,float,float,float).
			float[] xList = new float[2];
			float[] yList = new float[2];
			
			xList[0] = x1;
			xList[1] = x2;
			yList[0] = y1;
			yList[1] = y2;
			
			unsafe
			{
				fixed (byte* pVertices = vertices)
				{
					float* dVertices = (float*)pVertices;
					uint* uVertices = (uint*)pVertices;
					
					int q = 0;
					
					// Corners are written as (x1,y1), (x2,y1), (x1,y2), (x2,y2), indices 0 to 3.
					// The Vector2 Y becomes world Z, and every vertex has height m_Height.
					for (int i = 0; i <= 1; i++)
					{
						float y = yList[i];
						for (int j = 0; j <= 1; j++)
						{
							float x = xList[j];
							
							dVertices[q + 0] = x;
							dVertices[q + 1] = m_Height;
							dVertices[q + 2] = y;
							
							float xa = xList[j] - p1.X;
							float ya = yList[i] - p1.Y;
							
							dVertices[q + 3] = (xa * ax + ya * bx) * tuScale + textureRange.X;
							dVertices[q + 4] = (xa * ay + ya * by) * tvScale + textureRange.Y;
							
							// The sorted texture range is stored in every vertex as its texture
							// limits.
							dVertices[q + 5] = tu1;
							dVertices[q + 6] = tv1;
							
							dVertices[q + 7] = tu2;
							dVertices[q + 8] = tv2;
							
							uVertices[q + 9] = color;
							
							q += 10;
							
							for (int d = 0; d < instanceDataW; d++)
							{
								uVertices[q + d] = instanceData[d];
							}
							
							q += instanceDataW;
						}
					}
				}
			}
			
			// we know what indexes to setup because quad doesn't have overlapping texture regions.
			indices = new ushort[6];
			indices[0] = 0;
			indices[1] = 2;
			indices[2] = 1;
			
			indices[3] = 1;
			indices[4] = 2;
			indices[5] = 3;
		}
	}
}
