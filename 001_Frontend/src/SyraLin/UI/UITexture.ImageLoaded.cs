/*
 * Callback for a loaded image, with its texture and its x, y, width and height.
 */
using SyraLin.Storage;
using SyraLin.Display;
using SyraLin.Math;

namespace SyraLin.UI {
  internal delegate void ImageLoaded(UITexture texture, float x, float y, float width, float height);
}
