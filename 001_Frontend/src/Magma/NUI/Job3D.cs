using Magma.Shared;
using SyraLin.Math;

namespace Magma.NUI
{
    /// <summary>
    /// Common drawing state for a 3D job: transforms, camera, 2D placement and clipping, colours
    /// and lighting.
    /// </summary>
    public abstract class Job3D
    {
        public Matrix Position;                                     // the world position of the object
        public Matrix LocalTransform;                               // the justification offset of the object

        public Vector3 CameraPosition;
        public Vector3 CameraDirection;
        public Vector3 CameraUp;
        public float CameraFov;

        public float X;                                             // the horizontal position in 2D space
        public float Y;                                             // the vertical position in 2D space
        public float Width;                                         // the width
        public float Height;                                        // the height
        public bool ClipToBounds;                                   // if true, all drawing for this control and child controls will be confined to the control bounds

        // Colors
        public Vector4 Color;                                           // the multiplicative color
        public Vector4 ColorAdditive;                                   // additive color

        // Faction
        public Vector3? ColorFaction;

        public Vector3 AmbientLightColor;
        public Vector3 DiffuseLightColor;
        public Vector3 DiffuseLightDirection;
    }

}
