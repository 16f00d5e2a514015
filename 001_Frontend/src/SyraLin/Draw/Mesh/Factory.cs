/*
 * Builds a one-triangle mesh in code: the three points, fixed texcoords and one face normal go
 * into a single interleaved, immutable vertex buffer with a matching data signature. The points'
 * component-wise min and max give the bounding box, and the result is a Mesh without an index
 * buffer that is ready at once.
 */
using SyraLin.Display;
using SyraLin.Math;

namespace SyraLin.Draw.Mesh
{
    /// <summary>
    /// Builds simple meshes in code.
    /// </summary>
    public static class Factory
    {
        /// <summary>
        /// Each vertex is 8 floats (32 bytes): position at byte 0, texcoord at byte 12, normal at
        /// byte 20. The stride 8 * 4 passed to CreateDataSignature must agree with these offsets.
        /// </summary>
        private static readonly DataSignatureElement[] s_VertexElements = new DataSignatureElement[]
        {
            new DataSignatureElement{Name = "POSITION", Format = Format.R32G32B32_Float, Offset = 0},
            new DataSignatureElement{Name = "TEXCOORD", Format = Format.R32G32_Float, Offset = 3 * 4},
            new DataSignatureElement{Name = "NORMAL", Format = Format.R32G32B32_Float, Offset = 5 * 4},
        };

        /// <summary>
        /// One triangle through points[0..2] (position, texcoord, face normal per vertex), drawn
        /// without index buffer.
        /// </summary>
        public static Mesh CreateTriangle(IDevice device, Vector3[] points, IMaterial material)
        {
            // The winding of the points sets the normal's direction: (0,0,0), (1,0,0), (0,1,0)
            // give (0,0,1), and swapping the last two points gives (0,0,-1).
            Vector3 normal = Vector3.Normalize(Vector3.Cross(points[1] - points[0], points[2] - points[0]));
            // Texcoords (0,0), (1,0) and (0,1) for vertices 0, 1 and 2.
            float[] uv = { 0, 0, 1, 0, 0, 1 };
            float[] data = new float[3 * 8];
            for (int i = 0; i < 3; ++i)
            {
                int o = i * 8;
                data[o + 0] = points[i].X;
                data[o + 1] = points[i].Y;
                data[o + 2] = points[i].Z;
                data[o + 3] = uv[i * 2];
                data[o + 4] = uv[i * 2 + 1];
                data[o + 5] = normal.X;
                data[o + 6] = normal.Y;
                data[o + 7] = normal.Z;
            }

            BufferDescription description = new BufferDescription();
            // 3 vertices * 8 floats * 4 bytes = 96 bytes.
            description.ByteWidth = data.Length * 4;
            description.BindFlags = Bind.VertexBuffer;
            description.Usage = Usage.Immutable;
            IBuffer vertexBuffer = device.CreateBuffer<float>(description, data);
            vertexBuffer.SetDataSiganture(device.CreateDataSignature(s_VertexElements, 8 * 4));

            BoundingBox box = new BoundingBox(Vector3.Min(Vector3.Min(points[0], points[1]), points[2]), Vector3.Max(Vector3.Max(points[0], points[1]), points[2]));
            return new Mesh(vertexBuffer, null, material, 3, box, PrimitiveTopology.TriangleList);
        }
    }
}
