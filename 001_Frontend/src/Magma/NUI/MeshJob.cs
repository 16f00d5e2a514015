/*
 * A 3D drawing job that carries one mesh to draw.
 */
using Magma.Shared;
using SyraLin.Math;

namespace Magma.NUI
{
    public class MeshJob: Job3D
    {
        public IMesh Mesh;
    }

}
