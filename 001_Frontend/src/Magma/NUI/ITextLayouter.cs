using System;
using SyraLin.Math;

namespace Magma.NUI
{
    /// <summary>
    /// Used <see cref="MagmaEngine.Math.Vector4"/> as color struct. Each channel values has to be in rang 0.0 - 1.0
    /// </summary>
   public interface ITextLayouter
   {
       /// <summary>
       /// Text is queued and later laid out by Layout. Colors follow the 0 to 1 per-channel rule
       /// stated above.
       /// </summary>
       void AddText(IFont font, string text, Vector4 color1, Vector4 color2 );
       void AddNewLine();
       void Finish();
        void AddImage(IBrush brush);
      /// <summary>
      /// With _bMeasureOnly the result is useful for its Width and Height.
      /// </summary>
      ILayoutedText Layout(BoundingRect _rect, ETextAlignment _eHorizontalAlignment, float _fVerticalAlignment, bool _bMeasureOnly);

       float LineSpacing { set; }
       float ImageHeight { set; }
       int MaxLines { set; }

       bool IsReady { get; }
       bool IsFinished { get; }
    }
}
