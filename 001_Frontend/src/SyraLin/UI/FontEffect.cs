using SyraLin.Display;

namespace SyraLin.UI {
  public struct FontEffect {
    /// <summary>
    /// The width is measured in pixels.
    /// </summary>
    public float Outline; //width of outline in pixel
    public float Spacing;
  }
}
