namespace SyraLin.UI
{
    /// <summary>
    /// Engine side of laid-out text (implemented by LayoutedText), made by TextLayouter.Layout and
    /// drawn by UIRender.DrawText.
    /// </summary>
    public interface ILayoutedText
    {
    }
}
