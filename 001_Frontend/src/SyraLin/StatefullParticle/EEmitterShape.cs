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
		Ring
	}
}
