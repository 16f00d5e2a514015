/*
 * Contract exposing a readiness flag plus integer Width and Height.
 */
namespace Magma.NUI
{
    public interface IBrush
    {
		bool IsReady { get; }

		int Width { get; }
		int Height { get; }
    }
}
