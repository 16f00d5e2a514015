/*
 * Three-float vector whose field order, x then y then z, matches FMOD.
 */
namespace FMOD
{
	public struct VECTOR
	{
		public float x;
		public float y;
		public float z;
	}
}
