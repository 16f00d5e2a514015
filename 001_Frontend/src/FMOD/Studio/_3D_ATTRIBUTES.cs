/*
 * Position, velocity, forward and up vectors for FMOD 3D placement, in that field order.
 */
namespace FMOD.Studio
{
	public struct _3D_ATTRIBUTES
	{
		public VECTOR position;
		public VECTOR velocity;
		public VECTOR forward;
		public VECTOR up;
	}
}
