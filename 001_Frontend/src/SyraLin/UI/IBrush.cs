/*
 * Brush kinds, and a UI brush that reports whether it is ready.
 */
namespace SyraLin.UI {
  internal enum BrushType {
    Unknown, Color, Image, SubImage
  }

  public interface IBrush : Magma.NUI.IBrush {
    bool IsReady { get; }
  }

}
