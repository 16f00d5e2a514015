/*
 * Builds and draws a textured ribbon along a polyline of 3D points, one quad of four vertices per
 * segment. SetPath sizes the GPU vertex and index buffers from the point count. In WorldXZ mode it
 * then rebuilds the geometry straight away. In Camera mode the rebuild happens on every Draw,
 * using the camera position read from instance data. The half-width is thickness times a scale
 * curve sampled along the path, and a reversed copy of the indices lets the ribbon be drawn from
 * both faces. Vertex and index signatures and a wrap sampler are static; the first constructor
 * creates them, and the reset methods clear the flag so the next constructor recreates them.
 */
using SyraLin.Display;
using SyraLin.Display.Pipeline;
using SyraLin.Geometry;
using SyraLin.Math;
using SyraLin.Math.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Frontend;

namespace SyraLin.Draw
{
    /// <summary>
    /// Draws nothing until SetPath has been given at least two points, because buffers are created
    /// only there.
    /// </summary>
    public class TrailDrawable : IDrawable
    {
        /// <summary>
        /// Clears every static, including the registration flag, so the next constructor rebuilds
        /// the signatures and sampler; the camera tag stays 0 until ResetFields recomputes it.
        /// </summary>
        [SyraLin.Base.MergerCustomReset]
        internal static void VersionChangeReset()
        {
            ResetStatics();
        }

        /// <summary>
        /// Clears only the registration flag and recomputes the camera tag; existing signatures and
        /// sampler remain until the next constructor replaces them.
        /// </summary>
        internal static void VersionChangeRestart()
        {
            ResetFields();
        }

        /// <summary>
        /// Increments Frontend.VersionManager.ResetCounter through set_EBlendModeset_value_full,
        /// then does the same work as VersionChangeRestart.
        /// </summary>
        internal static void VersionChangeInit()
        {
            set_EBlendModeset_value_full();
            ResetFields();
        }

        /// <summary>
        /// Shared by all instances: the first constructor to find it false activates the trail
        /// pipeline and builds the signatures and sampler with its own device, and later instances
        /// reuse them whatever device they receive.
        /// </summary>
        private static bool s_bPipelineIsRegistered = false;
        private static IDataSignature s_VertexSignature,
            s_IndexSignature;
        private static ISampler s_Sampler;

        /// <summary>
        /// Used in Draw to find the camera position slot in instanceData[1]; being the CRC32 of the
        /// name, it has to match the tag under which that data is stored.
        /// </summary>
        private static uint s_CameraBaseTag = Crc32.FromString("CameraPosition");

        /// <summary>
        /// Sequential layout keeps these fields in the order the constructor's signature offsets
        /// (0, 12, 28, 40) assume; adding, removing or reordering a field needs those offsets
        /// changed too.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct Vertex
        {
            public Vector3 Position;
            public Vector4 Tangent;
            public Vector3 Normal;
            /// <summary>
            /// Holds (u, 1 - v, side index) as built by CreateVertex; when a quad's diagonals
            /// intersect, UpdatePath rewrites it to (u·q, side·q, q).
            /// </summary>
            public Vector3 TexCoords;
        }

        /// <summary>
        /// WorldXZ widens the ribbon across a fixed up vector, giving a horizontal side vector;
        /// Camera widens it across the direction to the camera so it faces the viewer, and is
        /// rebuilt each draw.
        /// </summary>
        public enum EAlignMode
        {
            WorldXZ,
            Camera
        }

        private IBuffer m_VertexBuffer;
        private IBuffer m_IndexBuffer;
        private Trail m_Material;
        private BoundingBox m_BoundingBox = BoundingBox.Empty;

        /// <summary>
        /// Compared with the count a new path needs, so buffers are recreated only when the point
        /// count changes. Starting at 0 also matches paths of zero or one point, so those never
        /// create buffers.
        /// </summary>
        private int m_iVertexCount;
        private Vertex[] m_aVertexData;
        /// <summary>
        /// Twice m_iIndexCount long: the first half holds the front triangles, the second half the
        /// same triangles with reversed winding.
        /// </summary>
        private ushort[] m_aIndexData;
        private int m_iVertexByteWidth, m_iIndexByteWidth;
        private float[] m_aScaleSamples;
        private float m_fThickness = 1.0f;
        private EAlignMode m_eAlignMode = EAlignMode.WorldXZ;
        /// <summary>
        /// Up vector in WorldXZ mode; in Camera mode Draw overwrites it with the camera position,
        /// so its meaning follows m_eAlignMode.
        /// </summary>
        private Vector3 m_RefVector = new Vector3(0.0f, 1.0f, 0.0f);
        private Vector3[] m_aPath;
        private bool m_bTwoSided = true;
        private IDevice m_Device;
        /// <summary>
        /// Index count for one face only; Draw doubles it when two-sided.
        /// </summary>
        private int m_iIndexCount;
        /// <summary>
        /// Twist of each side vector about the local path direction, in radians as passed to Sin
        /// and Cos.
        /// </summary>
        private float m_fRotationAngle;
        /// <summary>
        /// Turn of the whole ribbon about its start-to-end axis, applied through vertexMatrix in
        /// the rebuild.
        /// </summary>
        private float m_fOuterRotationAngle;

        /// <summary>
        /// Registers the shared state once per static reset. Then gives this instance its own
        /// material with white color and a flat scale curve.
        /// </summary>
        public TrailDrawable(IDevice _device)
        {
            m_Device = _device;
            if (!s_bPipelineIsRegistered)
            {
                s_bPipelineIsRegistered = true;
                TrailPipelineActivator.Activte(_device);
                DataSignatureElement[] aSignatureElements = new DataSignatureElement[] 
                {
                    new DataSignatureElement
                    {
                        Name = "POSITION",
                        Format = Format.R32G32B32_Float,
                        Offset = 0
                    },
                    new DataSignatureElement
                    {
                        Name = "TANGENT",
                        Format = Format.R32G32B32A32_Float,
                        Offset = 12
                    },
                    new DataSignatureElement
                    {
                        Name = "NORMAL",
                        Format = Format.R32G32B32_Float,
                        Offset = 28
                    },
                    new DataSignatureElement
                    {
                        Name = "TEXCOORD",
                        Format = Format.R32G32B32_Float,
                        Offset = 40
                    } 
                };
                // Stride comes from the marshalled size of Vertex, the same expression SetPath
                // uses for buffer stride and byte width.
                s_VertexSignature = _device.CreateDataSignature(aSignatureElements, Marshal.SizeOf(typeof(Vertex)));

                aSignatureElements = new DataSignatureElement[]
                {
                    new DataSignatureElement
                    {
                        Name = "Index",
                        Offset = 0,
                        Format = Format.R16_UInt
                    }
                };
                // Two-byte stride matches the ushort index array and the R16_UInt format.
                s_IndexSignature = _device.CreateDataSignature(aSignatureElements, 2);

                // Wrap on every axis lets coordinates beyond 0..1 repeat the texture, such as u
                // values up to the half path length over thickness; this sampler goes on every
                // texture this class loads or receives.
                var description = SamplerDescription.CreateDefault();
                description.AddressU = AddressMode.Wrap;
                description.AddressV = AddressMode.Wrap;
                description.AddressW = AddressMode.Wrap;
                s_Sampler = m_Device.CreateSampler(description);
            }
            m_Material = new Trail(_device);
            m_Material.Color = Vector4.One;
            // Every sample 1, so the half-width equals m_fThickness along the whole path.
            m_aScaleSamples = new float[32];
            for (int i = 0; i < 32; i++)
            {
                m_aScaleSamples[i] = 1.0f;
            }
        }

        /// <summary>
        /// Does nothing while no buffer exists, which is the case until SetPath has had two or more
        /// points.
        /// </summary>
        public void Draw(uint renderPassKey, IDeviceContext deviceContext, IInstanceData[] instanceData, CoordinateSystem position)
        {
            if (m_VertexBuffer != null)
            {
                // Camera mode needs instanceData to have at least two entries, the second holding
                // a Vector3 under s_CameraBaseTag. The ribbon is rebuilt and uploaded on every
                // call, before the material can reject the pass.
                if (m_eAlignMode == EAlignMode.Camera)
                {
                    int iTagIndex = instanceData[1].GetSlotByTag(s_CameraBaseTag);
                    m_RefVector = (Vector3)instanceData[1].GetValue(iTagIndex);
                    UpdatePath();
                }
                // If the material declines this render pass, nothing is bound or drawn.
                if (!m_Material.Apply(renderPassKey, deviceContext, instanceData, position))
                    return;
                deviceContext.SetPrimitiveTopology(PrimitiveTopology.TriangleList);
                deviceContext.SetVertexBuffer(0, m_VertexBuffer);
                deviceContext.SetIndexBuffer(m_IndexBuffer);
                // Two-sided drawing covers both halves of the index buffer, the second being the
                // reversed triangles, so the ribbon shows from either face.
                if (m_bTwoSided)
                    deviceContext.DrawIndexed(m_iIndexCount * 2, 0, 0);
                else
                    deviceContext.DrawIndexed(m_iIndexCount, 0, 0);
            }
        }

        /// <summary>
        /// Changes only the material's model matrix; vertex data and BoundingBox stay in path
        /// space.
        /// </summary>
        public CoordinateSystem LocalCoordinates
        {
            set
            {
                m_Material.Model = value.Matrix;
            }
        }

        /// <summary>
        /// Bounds of the vertex positions from the last completed rebuild, without the model
        /// matrix; Empty until then, and left as is when a rebuild returns early.
        /// </summary>
        public BoundingBox BoundingBox
        {
            get { return m_BoundingBox; }
        }

        /// <summary>
        /// Yields (node, side) pairs, four per segment: both sides of its start node, then both of
        /// its end node. Interior nodes appear twice, once per neighbouring segment, so each
        /// segment owns its quad. For 3 points this gives 8 pairs; for fewer than 2, none.
        /// </summary>
        private static IEnumerable<Tuple<int, int>> GetVertices(int _iPathLength)
        {
            for (int iNode = 0; iNode < _iPathLength - 1; iNode++)
            {
                yield return new Tuple<int, int>(iNode, 0);
                yield return new Tuple<int, int>(iNode, 1);
                yield return new Tuple<int, int>(iNode + 1, 0);
                yield return new Tuple<int, int>(iNode + 1, 1);
            }
        }

        /// <summary>
        /// Two triangles per quad over the four consecutive vertices at base b: (b, b+1, b+2) and
        /// (b+2, b+1, b+3). For 3 points that is 12 indices over vertices 0..7.
        /// </summary>
        private static IEnumerable<int> GetIndices(int _iPathLength)
        {
            for (int iIndex = 0; iIndex < (_iPathLength - 1) * 4; iIndex += 4)
            {
                yield return iIndex;
                yield return iIndex + 1;
                yield return iIndex + 2;
                yield return iIndex + 2;
                yield return iIndex + 1;
                yield return iIndex + 3;
            }
        }

        /// <summary>
        /// Keeps a reference to the caller's array, not a copy, so later edits to it show up at the
        /// next rebuild.
        /// </summary>
        public void SetPath(Vector3[] _path)
        {
            m_aPath = _path;
            // Counting runs both generators; for 3 points iVertexCount is 8 and iIndexCount 12.
            int iVertexCount = GetVertices(_path.Length).Count();
            int iIndexCount = GetIndices(_path.Length).Count();
            // Both counts depend only on the point count, so the index sizes change in step with
            // the vertex count checked here.
            if (m_iVertexCount != iVertexCount)
            {
                m_aVertexData = new Vertex[iVertexCount];
                // Room for the reversed copy used for two-sided drawing: 24 ushorts for 3 points.
                m_aIndexData = new ushort[iIndexCount * 2];
                if (m_VertexBuffer != null)
                {
                    m_VertexBuffer.Dispose();
                    m_IndexBuffer.Dispose();
                }
                m_iVertexByteWidth = Marshal.SizeOf(typeof(Vertex)) * iVertexCount;
                // 2 bytes per ushort × index count × 2 halves, so 48 bytes for 3 points.
                m_iIndexByteWidth = 2 * iIndexCount * 2;
                var vertexDescription = new BufferDescription()
                {
                    BindFlags = Bind.VertexBuffer,
                    ByteWidth = m_iVertexByteWidth,
                    CPUAccessFlags = CPUAccess.None,
                    MiscFlags = ResourceMisc.None,
                    StructureByteStride = Marshal.SizeOf(typeof(Vertex)),
                    Usage = Usage.Default
                };
                var indexDescription = new BufferDescription()
                {
                    BindFlags = Bind.IndexBuffer,
                    CPUAccessFlags = CPUAccess.None,
                    MiscFlags = ResourceMisc.None,
                    StructureByteStride = sizeof(ushort),
                    Usage = Usage.Default
                };
                // Default usage with no CPU access; contents arrive only through UpdateResource
                // during a rebuild.
                m_VertexBuffer = m_Device.CreateBuffer(vertexDescription);
                m_VertexBuffer.SetDataSiganture(s_VertexSignature);

                indexDescription.ByteWidth = m_iIndexByteWidth;
                m_IndexBuffer = m_Device.CreateBuffer(indexDescription);
                m_IndexBuffer.SetDataSiganture(s_IndexSignature);

                m_iVertexCount = iVertexCount;
                m_iIndexCount = iIndexCount;
            }
            // In Camera mode the first build waits for Draw, which supplies the camera position.
            if (m_eAlignMode == EAlignMode.WorldXZ && m_VertexBuffer != null)
                UpdatePath();
        }

        /// <summary>
        /// Rebuilds all vertices and indices from m_aPath and uploads them. Every degenerate check
        /// below returns at once, skipping the upload and the BoundingBox update, so the buffers
        /// keep their previous contents.
        /// </summary>
        private void UpdatePath()
        {
			// When Frontend.Version.UseOldVersion is set, UpdatePathOld does the whole rebuild
			// instead.
			if (Frontend.Version.UseOldVersion)
			{
				UpdatePathOld();
				return;
			}

            Vector3 direction;
            Vector3 boundsMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            Vector3 boundsMax = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            float fPathLength = 0.0f;
            for (int i = 0; i < m_aPath.Length - 1; i++)
                fPathLength += Vector3.Distance(m_aPath[i + 1], m_aPath[i]);
            // Half the total polyline length: points (0,0,0), (4,0,0), (4,3,0) give 7, halved to
            // 3.5.
            fPathLength *= 0.5f;

            // With thickness 0.5 that example gives 7. The same ratio is the largest u written to
            // the vertices.
            m_Material.TrailWidth = fPathLength / m_fThickness;

            Vector3 moveVector = m_aPath[m_aPath.Length - 1] - m_aPath[0];
            Matrix vertexMatrix = Matrix.Identity;
            // Skipped when start and end nearly coincide, since the rotation axis would be
            // undefined; vertexMatrix then stays identity.
            if (moveVector.Length() > 1e-8f)
            {
                // Moves the first point to the origin, rotates about the normalized start-to-end
                // direction by m_fOuterRotationAngle and moves back, turning the ribbon about the
                // axis through its first point.
                vertexMatrix = Matrix.FromTranslation(-m_aPath[0]);
                vertexMatrix *= Matrix.FromQuaternion(Quaternion.FromAxisAngle(moveVector.Normalized, m_fOuterRotationAngle));
                vertexMatrix *= Matrix.FromTranslation(m_aPath[0]);
            }
            int iVertex = 0;
            foreach (var tuple in GetVertices(m_aPath.Length))
            {
                int iPiece = tuple.Item1;
                // End nodes take a one-sided difference, interior nodes the central difference of
                // their neighbours. A node shared by two quads thus gets the same direction, scale
                // and side vector in both, and the quads meet without a gap.
                if (iPiece == 0)
                    direction = m_aPath[iPiece + 1] - m_aPath[iPiece];
                else if (iPiece == m_aPath.Length - 1)
                    direction = m_aPath[iPiece] - m_aPath[iPiece - 1];
                else
                    direction = m_aPath[iPiece + 1] - m_aPath[iPiece - 1];
                if (direction.Length() <= 1e-8f)
                    return;
                direction = direction.Normalized;
                // Maps the node's fraction along the path onto the sample array and interpolates:
                // with 5 points and 32 samples, node 2 gives 0.5·31 = 15.5, blending samples 15
                // and 16 equally. The last node gives 31, where Min keeps the second index at 31.
                float scaleSamplePosition = (float)iPiece / (float)(m_aPath.Length - 1) * (m_aScaleSamples.Length - 1);
                int iSamplePosition = (int)scaleSamplePosition;
                float fScale = MathTools.Lerp(m_aScaleSamples[iSamplePosition], m_aScaleSamples[System.Math.Min(iSamplePosition + 1, m_aScaleSamples.Length - 1)], scaleSamplePosition - iSamplePosition);

                Vector3 exCrossTower = Vector3.Zero;
                Vector3 ex;
                if (m_eAlignMode == EAlignMode.Camera)
                {
                    Vector3 dirToCamera = m_RefVector - m_aPath[iPiece];
                    if (dirToCamera.Length() <= 1e-8f)
                        return;
                    // Side vector perpendicular to both the view ray and the path, so the ribbon
                    // is widened across the screen.
                    ex = Vector3.Cross(dirToCamera.Normalized, direction);
                }
                else
                {
                    if (m_RefVector.Length() <= 1e-8f)
                        return;
                    // With the default up vector (0,1,0) this side vector is horizontal.
                    ex = Vector3.Cross(m_RefVector.Normalized, direction);
                }
                // Zero when the path runs parallel to the reference direction, such as straight up
                // in WorldXZ, which ends the whole rebuild.
                if (ex.Length() <= 1e-8f)
                    return;
                ex = ex.Normalized;

                // Rotates ex about direction with Rodrigues' formula. Since ex is already
                // perpendicular to direction, the dot term is near zero and ex simply turns within
                // the plane normal to the path.
                if (m_fRotationAngle != 0.0f)
                {
                    float sin = (float)System.Math.Sin(m_fRotationAngle);
                    float cos = (float)System.Math.Cos(m_fRotationAngle);
                    Vector3 sHat = Vector3.Cross(direction, ex);
                    float tHat = Vector3.Dot(direction, ex);
                    ex = ex * cos + sHat * sin + direction * tHat * (1.0f - cos);
                }

                // Keeps the unflipped side vector for tangent and normal, so both sides of a node
                // share them.
                exCrossTower = ex;
                if (tuple.Item2 == 1)
                    ex *= -1.0f;

                // Side 0 gives -fScale and side 1 +fScale; after CreateVertex flips v these become
                // 1 + fScale and 1 - fScale, so 2 and 0 for a scale of 1.
                float fSideTowards = fScale * (tuple.Item2 * 2 - 1);

                // Offset from the node is m_fThickness·fScale on each side: thickness 1 and scale
                // 0.5 put the edges 0.5 either way, one unit apart.
                Vector3 position = m_aPath[iPiece] + ex * m_fThickness * fScale;
                position = Vector3.Transform(position, vertexMatrix);

                // Path direction × side vector is perpendicular to the ribbon's surface.
                Vector3 vNormal = Vector3.Cross(direction, exCrossTower);
                if (vNormal.Length() <= 1e-8f)
                    return;
                vNormal.Normalize();
                // u grows linearly with node index rather than with distance, from 0 at the first
                // node to fPathLength / m_fThickness at the last.
                m_aVertexData[iVertex++] = CreateVertex(position, -exCrossTower,
                    vNormal,
                    (float)iPiece / (float)(m_aPath.Length - 1) * fPathLength / m_fThickness,
                    fSideTowards,
                    (int)tuple.Item2, ref boundsMin, ref boundsMax);
            }
            iVertex = 0;
            foreach (int iUnsortedIndex in GetIndices(m_aPath.Length))
            {
                // Narrowed to 16 bits to match the R16_UInt index signature.
                ushort index = (ushort)iUnsortedIndex;
                m_aIndexData[iVertex] = index;
                ++iVertex;
            }
            iVertex = 0;
            // Copies each triangle into the second half with first and last index swapped,
            // reversing its winding: (b, b+1, b+2) becomes (b+2, b+1, b) and (b+2, b+1, b+3)
            // becomes (b+3, b+1, b+2).
            for (; iVertex < m_iIndexCount; iVertex += 6)
            {
                m_aIndexData[m_iIndexCount + iVertex] = m_aIndexData[iVertex + 2];
                m_aIndexData[m_iIndexCount + iVertex + 1] = m_aIndexData[iVertex + 1];
                m_aIndexData[m_iIndexCount + iVertex + 2] = m_aIndexData[iVertex];
                m_aIndexData[m_iIndexCount + iVertex + 3] = m_aIndexData[iVertex + 5];
                m_aIndexData[m_iIndexCount + iVertex + 4] = m_aIndexData[iVertex + 4];
                m_aIndexData[m_iIndexCount + iVertex + 5] = m_aIndexData[iVertex + 3];
            }

            iVertex = 0;

            // In each quad, vertices 0..3 are start side 0, start side 1, end side 0, end side 1.
            // The diagonals v1–v2 and v3–v0 are intersected using texture XY as 2D points.
            for (; iVertex < m_aVertexData.Length; iVertex += 4)
            {
                Vector2 x0 = m_aVertexData[iVertex + 1].TexCoords.XY;
                Vector2 x1 = m_aVertexData[iVertex + 3].TexCoords.XY;
                Vector2 u0 = m_aVertexData[iVertex + 2].TexCoords.XY;
                Vector2 u1 = m_aVertexData[iVertex].TexCoords.XY;
                Vector2? result = Intersection.LineSegmentIntersect(x0, u0, x1, u1);
                // Without an intersection the quad keeps (u, 1 - v, side) as written by
                // CreateVertex.
                if (result != null)
                {
                    Vector2 intersect = result.Value;
                    float fdLeftUp = Vector2.Distance(x0, intersect);
                    float fdRightDown = Vector2.Distance(x1, intersect);

                    float fdRightUp = Vector2.Distance(u0, intersect);
                    float fdLeftDown = Vector2.Distance(u1, intersect);

                    // Each corner gets q = (its own distance to the intersection + the opposite
                    // corner's) / the opposite corner's, and becomes (u·q, side·q, q). Dividing
                    // the first two by the third after interpolation gives a mapping that follows
                    // the quad's shape. For a parallelogram the diagonals bisect each other, so
                    // every q is 2 and the mapping is unchanged.
                    m_aVertexData[iVertex].TexCoords = new Vector3(m_aVertexData[iVertex].TexCoords.XZ, 1.0f) * (fdLeftDown + fdRightDown) / fdRightDown;
                    m_aVertexData[iVertex + 1].TexCoords = new Vector3(m_aVertexData[iVertex + 1].TexCoords.XZ, 1.0f) * (fdLeftUp + fdRightUp) / fdRightUp;
                    m_aVertexData[iVertex + 2].TexCoords = new Vector3(m_aVertexData[iVertex + 2].TexCoords.XZ, 1.0f) * (fdRightUp + fdLeftUp) / fdLeftUp;
                    m_aVertexData[iVertex + 3].TexCoords = new Vector3(m_aVertexData[iVertex + 3].TexCoords.XZ, 1.0f) * (fdRightDown + fdLeftDown) / fdLeftDown;
                }
            }
            // Upload sizes are the byte widths computed in SetPath, which match these arrays
            // because both are set in the same branch.
            m_Device.DirectContext.UpdateResource(m_VertexBuffer, 0, m_iVertexByteWidth, m_aVertexData);
            m_Device.DirectContext.UpdateResource(m_IndexBuffer, 0, m_iIndexByteWidth, m_aIndexData);
            // Bounds are the transformed positions gathered by CreateVertex.
            m_BoundingBox = new BoundingBox(boundsMin, boundsMax);
        }


/// <summary>
/// Same rebuild as UpdatePath, except that any non-zero start-to-end length enables the outer
/// rotation, and the normal is normalized without a degenerate check.
/// </summary>
private void UpdatePathOld()
{
    Vector3 direction;
    Vector3 boundsMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
    Vector3 boundsMax = new Vector3(float.MinValue, float.MinValue, float.MinValue);
    float fPathLength = 0.0f;
    for (int i = 0; i < m_aPath.Length - 1; i++)
        fPathLength += Vector3.Distance(m_aPath[i + 1], m_aPath[i]);
    fPathLength *= 0.5f;

    m_Material.TrailWidth = fPathLength / m_fThickness;

    Vector3 moveVector = m_aPath[m_aPath.Length - 1] - m_aPath[0];
    Matrix vertexMatrix = Matrix.Identity;
    if (moveVector.Length() > 0.0f)
    {
        vertexMatrix = Matrix.FromTranslation(-m_aPath[0]);
        vertexMatrix *= Matrix.FromQuaternion(Quaternion.FromAxisAngle(moveVector.Normalized, m_fOuterRotationAngle));
        vertexMatrix *= Matrix.FromTranslation(m_aPath[0]);
    }
    int iVertex = 0;
    // Direction, scale sampling, side vector and twist follow the same rules as in UpdatePath.
    foreach (var tuple in GetVertices(m_aPath.Length))
    {
        int iPiece = tuple.Item1;
        if (iPiece == 0)
            direction = m_aPath[iPiece + 1] - m_aPath[iPiece];
        else if (iPiece == m_aPath.Length - 1)
            direction = m_aPath[iPiece] - m_aPath[iPiece - 1];
        else
            direction = m_aPath[iPiece + 1] - m_aPath[iPiece - 1];
        if (direction.Length() <= 1e-8f)
            return;
        direction = direction.Normalized;
        float scaleSamplePosition = (float)iPiece / (float)(m_aPath.Length - 1) * (m_aScaleSamples.Length - 1);
        int iSamplePosition = (int)scaleSamplePosition;
        float fScale = MathTools.Lerp(m_aScaleSamples[iSamplePosition], m_aScaleSamples[System.Math.Min(iSamplePosition + 1, m_aScaleSamples.Length - 1)], scaleSamplePosition - iSamplePosition);

        Vector3 exCrossTower = Vector3.Zero;
        Vector3 ex;
        if (m_eAlignMode == EAlignMode.Camera)
        {
            Vector3 dirToCamera = m_RefVector - m_aPath[iPiece];
            if (dirToCamera.Length() <= 1e-8f)
                return;
            ex = Vector3.Cross(dirToCamera.Normalized, direction);
        }
        else
        {
            if (m_RefVector.Length() <= 1e-8f)
                return;
            ex = Vector3.Cross(m_RefVector.Normalized, direction);
        }
        if (ex.Length() <= 1e-8f)
            return;
        ex = ex.Normalized;

        if (m_fRotationAngle != 0.0f)
        {
            float sin = (float)System.Math.Sin(m_fRotationAngle);
            float cos = (float)System.Math.Cos(m_fRotationAngle);
            Vector3 sHat = Vector3.Cross(direction, ex);
            float tHat = Vector3.Dot(direction, ex);
            ex = ex * cos + sHat * sin + direction * tHat * (1.0f - cos);
        }

        exCrossTower = ex;
        if (tuple.Item2 == 1)
            ex *= -1.0f;

        float fSideTowards = fScale * (tuple.Item2 * 2 - 1);

        Vector3 position = m_aPath[iPiece] + ex * m_fThickness * fScale;
        position = Vector3.Transform(position, vertexMatrix);

        Vector3 vNormal = Vector3.Cross(direction, exCrossTower).Normalized;
        m_aVertexData[iVertex++] = CreateVertex(position, -exCrossTower,
            vNormal,
            (float)iPiece / (float)(m_aPath.Length - 1) * fPathLength / m_fThickness,
            fSideTowards,
            (int)tuple.Item2, ref boundsMin, ref boundsMax);
    }
    iVertex = 0;
    foreach (int iUnsortedIndex in GetIndices(m_aPath.Length))
    {
        ushort index = (ushort)iUnsortedIndex;
        m_aIndexData[iVertex] = index;
        ++iVertex;
    }
    iVertex = 0;
    // Builds the reversed-winding second half exactly as UpdatePath does.
    for (; iVertex < m_iIndexCount; iVertex += 6)
    {
        m_aIndexData[m_iIndexCount + iVertex] = m_aIndexData[iVertex + 2];
        m_aIndexData[m_iIndexCount + iVertex + 1] = m_aIndexData[iVertex + 1];
        m_aIndexData[m_iIndexCount + iVertex + 2] = m_aIndexData[iVertex];
        m_aIndexData[m_iIndexCount + iVertex + 3] = m_aIndexData[iVertex + 5];
        m_aIndexData[m_iIndexCount + iVertex + 4] = m_aIndexData[iVertex + 4];
        m_aIndexData[m_iIndexCount + iVertex + 5] = m_aIndexData[iVertex + 3];
    }

    iVertex = 0;

    for (; iVertex < m_aVertexData.Length; iVertex += 4)
    {
        Vector2 x0 = m_aVertexData[iVertex + 1].TexCoords.XY;
        Vector2 x1 = m_aVertexData[iVertex + 3].TexCoords.XY;
        Vector2 u0 = m_aVertexData[iVertex + 2].TexCoords.XY;
        Vector2 u1 = m_aVertexData[iVertex].TexCoords.XY;
        Vector2? result = Intersection.LineSegmentIntersect(x0, u0, x1, u1);
        if (result != null)
        {
            Vector2 intersect = result.Value;
            float fdLeftUp = Vector2.Distance(x0, intersect);
            float fdRightDown = Vector2.Distance(x1, intersect);

            float fdRightUp = Vector2.Distance(u0, intersect);
            float fdLeftDown = Vector2.Distance(u1, intersect);

            m_aVertexData[iVertex].TexCoords = new Vector3(m_aVertexData[iVertex].TexCoords.XZ, 1.0f) * (fdLeftDown + fdRightDown) / fdRightDown;
            m_aVertexData[iVertex + 1].TexCoords = new Vector3(m_aVertexData[iVertex + 1].TexCoords.XZ, 1.0f) * (fdLeftUp + fdRightUp) / fdRightUp;
            m_aVertexData[iVertex + 2].TexCoords = new Vector3(m_aVertexData[iVertex + 2].TexCoords.XZ, 1.0f) * (fdRightUp + fdLeftUp) / fdLeftUp;
            m_aVertexData[iVertex + 3].TexCoords = new Vector3(m_aVertexData[iVertex + 3].TexCoords.XZ, 1.0f) * (fdRightDown + fdLeftDown) / fdLeftDown;
        }
    }
    m_Device.DirectContext.UpdateResource(m_VertexBuffer, 0, m_iVertexByteWidth, m_aVertexData);
    m_Device.DirectContext.UpdateResource(m_IndexBuffer, 0, m_iIndexByteWidth, m_aIndexData);
    m_BoundingBox = new BoundingBox(boundsMin, boundsMax);
}



        /// <summary>
        /// Builds one vertex and widens the running bounds by its position; the tangent gets w = 1
        /// and v is stored as 1 - v.
        /// </summary>
        private Vertex CreateVertex(Vector3 _position, Vector3 _tangent, Vector3 _normal, float _u, float _v, float _w, ref Vector3 _minPos, ref Vector3 _maxPos)
        {
            _minPos = Vector3.Min(_position, _minPos);
            _maxPos = Vector3.Max(_position, _maxPos);
            return new Vertex
            {
                Position = _position,
                Tangent = new Vector4(_tangent, 1.0f),
                Normal = _normal,
                TexCoords = new Vector3(_u, 1.0f - _v, _w)
            };
        }

        /// <summary>
        /// Clears the diffuse texture at once, so the material has none until ResourceManager
        /// invokes the callback, which gives the loaded texture the shared wrap sampler.
        /// </summary>
        public void SetTexture(string path, ResourceManager resManager)
        {
            m_Material.SetTexture(null);
            resManager.LoadTexture(
                path,
                delegate(ITexture _texture, object _context)
                {
                    _texture.Sampler = s_Sampler;
                    m_Material.SetTexture(_texture);
                },
                0);
        }

        /// <summary>
        /// Same pattern as SetTexture, for the normal map.
        /// </summary>
        public void SetNormalTexture(string path, ResourceManager resManager)
        {
            m_Material.SetNormalTexture(null);
            resManager.LoadTexture(
                path,
                delegate(ITexture _texture, object _context)
                {
                    _texture.Sampler = s_Sampler;
                    m_Material.SetNormalTexture(_texture);
                },
                0);
        }

        /// <summary>
        /// Sets the shared sampler on the caller's texture object itself before passing it to the
        /// material.
        /// </summary>
        public ITexture2D ParamTexture
        {
            set 
            {
                value.Sampler = s_Sampler;
                m_Material.SetParamTexture(value); 
            }
        }

        /// <summary>
        /// This and the TwoSided, Thickness, RotationAngle and OuterRotationAngle setters change
        /// only fields read during a rebuild, so they take effect at the next SetPath in WorldXZ
        /// mode, or the next Draw in Camera mode. The array is kept by reference.
        /// </summary>
        public float[] ScaleSamples { set { m_aScaleSamples = value; } }
        public bool EnableLight { set { m_Material.Light = value; } }
        public bool DepthWrite { set { m_Material.DepthWrite = value; } }
        public bool DepthTestEnabled { set { m_Material.DepthTestEnabled = value; } }
        public bool TwoSided { set { m_bTwoSided = value; } }
        public float Thickness { set { m_fThickness = value; } }
        /// <summary>
        /// Switching to WorldXZ restores the up vector that Camera mode overwrote; neither switch
        /// rebuilds, so in WorldXZ SetPath has to be called again.
        /// </summary>
        public EAlignMode AlignMode
        {
            internal get { return m_eAlignMode; }
            set
            {
                m_eAlignMode = value;
                if (m_eAlignMode == EAlignMode.WorldXZ)
                    m_RefVector = new Vector3(0.0f, 1.0f, 0.0f);
            }
        }
        public float RangeStart { set { m_Material.RangeStart = value; } }
        public float RangeEnd { set { m_Material.RangeEnd = value; } }
        public float FadeStart { set { m_Material.FadeStart = value; } }
        public float FadeEnd { set { m_Material.FadeEnd = value; } }

        public enum EBlendMode
        {
            Alpha,
            Additive
        }

        public enum ETextureMapping
        {
            Stretch,
            Bevel,
            Tile
        }

        public enum ETextureClipMode
        {
            Clip,
            Shrink
        }

        /// <summary>
        /// Enums are passed as ordinals (Stretch 0, Bevel 1, Tile 2; Clip 0, Shrink 1), so
        /// reordering members changes what the material receives.
        /// </summary>
        public ETextureMapping TextureMapping { set { m_Material.TextureMapping = (int)value; } }
        public ETextureClipMode TextureClipMode { set { m_Material.TextureClipMode = (int)value; } }
        public Vector4 Color { set { m_Material.Color = value; } }
        public Vector4 TextureSplits { set { m_Material.TextureSplits = value; } }
        public float TextureOffset { set { m_Material.TextureOffset = value; } }
        public float AlphaTest { set { m_Material.AlphaTest = value; } }

        public float RotationAngle { set { m_fRotationAngle = value; } }
        public float OuterRotationAngle { set { m_fOuterRotationAngle = value; } }

        /// <summary>
        /// Additive sums source and destination with factor one for color and alpha. Alpha blends
        /// color by source alpha and writes only the source alpha, since the destination alpha
        /// factor is zero. Any other value leaves the blend state unchanged.
        /// </summary>
        public EBlendMode BlendMode
        {
            set 
            {
                switch (value)
                {
                    case EBlendMode.Additive:
                        m_Material.BlendOperation = BlendFunction.Add;
                        m_Material.SourceBlend = BlendSource.One;
                        m_Material.DestinationBlend = BlendSource.One;
                        m_Material.DestinationBlendAlpha = BlendSource.One;
                        m_Material.SourceBlendAlpha = BlendSource.One;
                        break;
                    case EBlendMode.Alpha:
                        m_Material.BlendOperation = BlendFunction.Add;
                        m_Material.SourceBlend = BlendSource.SourceAlpha;
                        m_Material.DestinationBlend = BlendSource.OneMinusSourceAlpha;
                        m_Material.DestinationBlendAlpha = BlendSource.Zero;
                        m_Material.SourceBlendAlpha = BlendSource.One;
                        break;
                    default:
                        break;
                }
            } 
        }



	/// <summary>
	/// Sets the camera tag to 0; Draw in Camera mode looks up that value until ResetFields restores
	/// it.
	/// </summary>
	public static void ResetStatics()
	{
		s_Sampler = null;
		s_CameraBaseTag = 0;
		s_IndexSignature = null;
		s_VertexSignature = null;
		s_bPipelineIsRegistered = false;
	}


	/// <summary>
	/// Leaves existing signatures and sampler assigned; the next constructor replaces them because
	/// the flag is false.
	/// </summary>
	public static void ResetFields()
	{
		TrailDrawable.s_bPipelineIsRegistered = false;
		TrailDrawable.s_CameraBaseTag = Crc32.FromString("CameraPosition");
	}


	/// <summary>
	/// The attribute keeps the runtime from inlining or optimizing this method, so it remains a
	/// distinct call that increments the counter.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
	public static void set_EBlendModeset_value_full()
	{
		Frontend.VersionManager.ResetCounter ++;
	}


    }
}
