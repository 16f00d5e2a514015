/*
 * Render paths: plain forward, forward with shadows, or forward with post effects.
 */
namespace Frontend
{
	public enum RenderMode
	{
		Forward,
		ForwardShadow,
		ForwardPostFX
	}
}
