/*
 * One render step, run with a renderer, a swap chain and a device context.
 */
namespace SyraLin.Render
{
	public interface IStep
	{
		void Execute(Renderer rendere, Display.ISwapChain swapChain, Display.IDeviceContext context);
	}
}
