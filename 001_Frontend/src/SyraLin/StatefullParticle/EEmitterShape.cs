namespace SyraLin.StatefullParticle
{
	/// <summary>
	/// The volume inside which new particles are spawned.
	/// </summary>
	public enum EEmitterShape
	{
		Box,
		SolidSphere,
		HollowSphere,
		Ring,
		// Emitter's names: a point emits from a random offset in the unit cube, a sphere from its
		// surface.
		Point = Box,
		Sphere = HollowSphere
	}
}
