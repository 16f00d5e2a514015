/*
 * Exposes the measured width and height of text after layout.
 */
namespace Magma.NUI
{
    public interface ILayoutedText
    {
        float Width { get; }
        float Height { get; }
    }
}
