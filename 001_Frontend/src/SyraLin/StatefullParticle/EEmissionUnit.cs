/*
 * Unit that particle emission is measured in: seconds or meters.
 */
namespace SyraLin.StatefullParticle
{
	public enum EEmissionUnit
	{
		Seconds,
		Meters
	}
}
