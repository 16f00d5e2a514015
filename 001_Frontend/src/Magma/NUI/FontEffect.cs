/*
 * A plain value struct pairing two floats, Outline and Spacing.
 */
namespace Magma.NUI
{
	public struct FontEffect
	{
		public float Outline;
		public float Spacing;
	}
}
