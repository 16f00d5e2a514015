/*
 * Marks an emitter as a base emitter or an emitted emitter template.
 */
namespace SyraLin.StatefullParticle
{
	public enum EEmitterType
	{
		BaseEmitter,
		EmittedEmitterTemplate,
	}
}
