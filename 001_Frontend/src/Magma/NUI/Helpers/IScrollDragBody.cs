/*
 * Exposes a settable offset with read-only lower and upper limits.
 */
namespace Magma.NUI.Helpers
{
    public interface IScrollDragBody
    {
        float Offset { get; set; }
        float OffsetMin { get; }
        float OffsetMax { get; }
    }
}
