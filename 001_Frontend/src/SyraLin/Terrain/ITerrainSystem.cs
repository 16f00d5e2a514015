/*
 * Terrain bounds, and decal meshes built from four corner points, a texture range, a colour and
 * instance data. The mesh is returned as vertex bytes and 16-bit indices.
 */
using System;
using SyraLin.Math;

namespace SyraLin.Terrain
{
	public interface ITerrainSystem
	{
		BoundingBox GetBoundingBox();

		void GenerateDecal(Vector2 p1,
								  Vector2 p2,
								  Vector2 p3,
								  Vector2 p4,
								  Vector4 textureRange,
								  UInt32 color,
								  UInt32[] instanceData,
								  Int32 maxInstanceDataSlots,
								  out byte[] vertices,
								  out UInt16[] indices);
	}
}
