/*
 * Swap chain settings; the constructor sets one sample, other fields keep defaults.
 */
namespace SyraLin.Display
{
	public class SwapChainDescription
	{
		public object Parent;
		public int Width;
		public int Height;
		public int SampleCount;
		public bool AutoResize;

		public SwapChainDescription()
		{
			this.SampleCount = 1;
		}
	}
}
